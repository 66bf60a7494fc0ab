using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 销售单，主表
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SaleMainDto : BaseTradeMainDto
    {
        /// <summary>
        /// 销售方式
        /// </summary>
        [Description("销售方式")]
        public SaleType SaleType { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        [Description("支付类型")]
        public PayType PayType { get; set; }
        /// <summary>
        /// 支付宝微信扫码支付订单号
        /// </summary>
        public string ElecTransactionNo { get; set; } = string.Empty;

        /// <summary>
        /// 会员号
        /// </summary>
        public string MemberNo { get; set; } = string.Empty;
        /// <summary>
        /// 医保结算Id  发送方交易流水号
        /// </summary>
        public string YbSetlId { get; set; } = string.Empty;
        /// <summary>
        /// 本地业务ID
        /// </summary>
        public string YbMdtrtId { get; set; } = string.Empty;
        /// <summary>
        /// 销售该单时，用户选择的促销活动Id \n临时字段
        /// </summary>
        public string PromotionId { get; set; } = string.Empty;
        /// <summary>
        /// 收银员ID
        /// </summary>
        public string CashierId { get; set; } = string.Empty;
        /// <summary>
        /// 收银员姓名
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        public string CashierName { get; set; } = string.Empty;
        /// <summary>
        /// 促销员ID
        /// </summary>
        public string PromoterId { get; set; } = string.Empty;
        /// <summary>
        /// 促销员姓名
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        public string PromoterName { get; set; } = string.Empty;


        /// <summary>
        /// 销售单号
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("销售单号")]
        public string SaleNo { get => OrderNo; }
        /// <summary>
        /// Marked obsolete, so every reference produces a compiler warning. Read OrderTime instead,
        /// because nothing shown here keeps the two values in step.
        /// </summary>
        [Obsolete("无效字段请使用OrderTime替代")]
        public DateTime SaleTime { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        [Description("单据类型")]
        public override OrderType OrderType { get; set; } = OrderType.XS;
        /// <summary>
        /// 单据编号
        /// </summary>
        public override string OrderNo { get; set; } = string.Empty;
        /// <summary>
        /// 退单号（仅当 OrderType == ST 或 RegularOrderType == ST 时有效）
        /// </summary>
        public string ReturnOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 处方笺号
        /// </summary>
        public string RxNo { get; set; } = string.Empty;
        /// <summary>
        /// 整单折扣率
        /// </summary>
        public decimal OrderDiscountRate { get; set; } = 100;

        /// <summary>
        /// 客户实际所得优惠
        /// </summary>
        public decimal TotalSaleAmt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal DiscountAmt { get; set; }
        /// <summary>
        /// 总优惠金额（含折扣、优惠券等所有优惠合计）
        /// </summary>
        public decimal TotalDiscountAmt { get; set; }
        /// <summary>
        /// 总应付金额（优惠后，实收之前）
        /// </summary>
        public decimal TotalDueAmt { get; set; }
        /// <summary>
        /// 总金额 销售金额减去优惠金额
        /// </summary>
        public decimal TotalAmt { get; set; }
        /// <summary>
        /// 抹零金额
        /// </summary>
        public decimal MolingAmt { get; set; }
        /// <summary>
        /// 订单折扣金额
        /// </summary>
        public decimal OrderDiscountAmt { get; set; }
        /// <summary>
        /// 成本总金额
        /// </summary>
        public decimal TotalCostAmt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal GrossProfit { get; set; }

        /// <summary>
        /// 业务员提成金额
        /// </summary>
        public decimal CommissionAmt { get; set; }




        /// <summary>
        /// 客户姓名
        /// </summary>
        public string CustomerName { get; set; } = string.Empty;
        /// <summary>
        /// 手机号码
        /// </summary>
        public string CustomerMobile { get; set; } = string.Empty;
        /// <summary>
        /// 身份证号
        /// </summary>
        public string CustomerIdCard { get; set; } = string.Empty;
        /// <summary>
        /// 收银机号
        /// </summary>
        public string PosCode { get; set; } = string.Empty;
        /// <summary>
        /// 销售单备注
        /// </summary>
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// 收银金额
        /// </summary>
        [Description("收银金额")]
        public decimal CashPayAmt { get; set; }
        /// <summary>
        /// 找零金额
        /// </summary>
        [Description("找零金额")]
        public decimal ChangeAmt { get; set; }
        /// <summary>
        /// 聚合支付金额（支付宝、微信、京东）
        /// </summary>
        [Description("聚合支付金额")]
        public decimal ElecPayAmt { get; set; }
        /// <summary>
        /// 会员卡扣款金额
        /// </summary>
        public decimal MemberCardPayAmt { get; set; }
        /// <summary>
        /// 会员积分扣款金额
        /// </summary>
        public decimal MemberPointsDeductAmt { get; set; }
        /// <summary>
        /// 会员积分增加金额
        /// </summary>
        public decimal MemberPointsAddAmt { get; set; }
        /// <summary>
        /// 医保支付金额
        /// </summary>
        public decimal YbPayAmt { get; set; }
        /// <summary>
        /// 个人支付金额
        /// </summary>
        [Description("个人支付金额")]
        public decimal YbPerPayAmt { get; set; }
        /// <summary>
        /// Set when this sale was settled through medical insurance. YbPayAmt and YbPerPayAmt only
        /// carry meaning when this flag is true.
        /// </summary>
        public bool IsYbSettlement { get; set; }
        /// <summary>
        /// 医保交易流水号：对码要的时间戳（格式：yyyyMMddHHmmssfff）
        /// </summary>
        [Description("发送方报文ID")]
        public string MsgID { get; set; }
        /// <summary>
        /// 医保人员编号：唯一标记特定人员，如：社保号。医疗保险制度下，参保人的唯一标识。
        /// </summary>
        public string? YbPsnNo { get; set; }

        /// <summary>
        /// 医保凭证状态 ，用于记录医保所传消息的ProofState(0 发起 1 成功 2 失败)
        /// </summary>
        public int YbProofState { get; set; }
        /// <summary>
        /// 是否退单 ，true表示整笔单据已退货；false或null表示正常状态
        /// 用于标识整张销售单是否已被全部退货，退货后操作员可以打印退货单但无法再次退货
        /// </summary>
        public bool IsReturned { get; set; }
    }

    /// <summary>
    /// 销售订单支付表,销售订单单据(如果是退货的话也是当前订单数据)支付后生成
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SaleMainPaymentDto
    {
        /// <summary>
        /// 主键，UUID
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 销售单号（对应 SaleMainEntity.OrderNo）
        /// </summary>
        [Description("销售单号")]
        public string SaleNo { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        [Description("支付类型")]
        public PayType PayType { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        [Description("支付金额")]
        public decimal PayAmt { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        [Description("支付时间")]
        public DateTime PayTime { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        [Description("操作员编码")]
        public string OperCode { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        [Description("操作员姓名")]
        public string OperName { get; set; }

        /// <summary>
        /// 备注，如刷卡手机号、流水批号、支付宝单号等
        /// </summary>
        [Description("备注")]
        public string Remark { get; set; }
    }

    /// <summary>
    /// 订单促销明细
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SaleOrderPromotionResultDto
    {
        /// <summary>
        /// 整单类促销活动
        /// </summary>
        public List<PromotionOrderDiscountDetailDto> OrderDiscountPromotions { get; set; } = new List<PromotionOrderDiscountDetailDto>();

        /// <summary>
        /// 赠品促销活动
        /// </summary>
        public List<PromotionOrderGiftDetailDto> OrderGiftPromotions { get; set; } = new List<PromotionOrderGiftDetailDto>();



    }

    /// <summary>
    /// A sale header together with its lines, used for search results. It inherits every header
    /// field, and Details starts as an empty list rather than null.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SaleSearchInfoDto : SaleMainDto
    {
        /// <summary>
        /// Starts empty, so a sale with no lines enumerates as zero items instead of throwing.
        /// </summary>
        public List<SaleListDto> Details { get; set; } = new List<SaleListDto>();
    }
}
