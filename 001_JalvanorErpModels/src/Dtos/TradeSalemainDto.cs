/*
 * Carries one POS sale order as a flat property bag on top of BaseTradeMainDto: order identity, an
 * amount breakdown, the payment split, member and insurance settlement fields, return linkage and
 * a list of detail lines. The only derived member is SaleNo, which mirrors OrderNo, and nothing
 * here validates values. Properties marked Column(IsIgnore = true) are skipped by FreeSql mapping.
 * Their values exist only on the in-memory object and must be filled by whoever builds it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 销售单(POS)
    /// </summary>
    public class TradeSalemainDto : BaseTradeMainDto
    {
        /// <summary>
        /// Overrides the base default, so a new instance is typed OrderType.XS without the caller
        /// setting it. The Description attribute supplies the display label.
        /// </summary>
        [Description("单据类型")]
        public override OrderType OrderType { get; set; } = OrderType.XS;

        /// <summary>
        /// Virtual, so a derived type can override it. It starts empty rather than null, and SaleNo
        /// reads straight from it.
        /// </summary>
        public virtual string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// Flagged obsolete, so any use compiles with a warning. Its message points callers to
        /// OrderTime instead, and nothing in this class keeps the two in step.
        /// </summary>
        [Obsolete("无效字段请使用OrderTime替代")]
        public DateTime SaleTime { get; set; }

        /// <summary>
        /// 销售单号
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("销售单号")]
        public string SaleNo => OrderNo;

        /// <summary>
        /// These totals are stored exactly as assigned; the class neither derives nor cross-checks
        /// them. The code that fills an order must keep the discount, due, cost and profit figures
        /// consistent with each other and with the detail lines.
        /// </summary>
        public decimal TotalSaleAmt { get; set; }

        public decimal DiscountAmt { get; set; }

        public decimal TotalDiscountAmt { get; set; }

        public decimal TotalDueAmt { get; set; }

        public decimal TotalAmt { get; set; }

        public decimal MolingAmt { get; set; }

        public decimal OrderDiscountAmt { get; set; }

        /// <summary>
        /// 订单折扣比例
        /// </summary>
        public decimal OrderDiscountRate { get; set; } = 100;

        public decimal TotalCostAmt { get; set; }

        public decimal GrossProfit { get; set; }

        public decimal CommissionAmt { get; set; }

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
        /// 聚合支付金额
        /// </summary>
        [Description("聚合支付金额")]
        public decimal ElecPayAmt { get; set; }

        /// <summary>
        /// 聚合支付交易单号
        /// </summary>
        public string ElecTransactionNo { get; set; } = string.Empty;

        /// <summary>
        /// 会员编号(患者号)
        /// </summary>
        public string MemberNo { get; set; } = string.Empty;

        /// <summary>
        /// 医保金支付金额
        /// </summary>
        public decimal MemberCardPayAmt { get; set; }

        /// <summary>
        /// 积分抵扣金额
        /// </summary>
        public decimal MemberPointsDeductAmt { get; set; }

        /// <summary>
        /// 积分增加金额
        /// </summary>
        public decimal MemberPointsAddAmt { get; set; }

        /// <summary>
        /// 医保结算ID
        /// </summary>
        public string YbSetlId { get; set; } = string.Empty;

        /// <summary>
        /// 医保就诊 ID
        /// </summary>
        public string YbMdtrtId { get; set; } = string.Empty;

        /// <summary>
        /// 门诊配药编号(四川是就诊ID)
        /// </summary>
        public string PromotionId { get; set; } = string.Empty;

        /// <summary>
        /// 医保统筹基金支付金额
        /// </summary>
        public decimal YbPayAmt { get; set; }

        /// <summary>
        /// 医保个人支付金额
        /// </summary>
        [Description("个人支付金额")]
        public decimal YbPerPayAmt { get; set; }

        /// <summary>
        /// 是否进行了医保结算
        /// </summary>
        public bool IsYbSettlement { get; set; }

        /// <summary>
        /// 发送方报文ID
        /// </summary>
        [Description("发送方报文ID")]
        public string MsgID { get; set; }

        /// <summary>
        /// 医保收银员ID
        /// </summary>
        public string CashierId { get; set; } = string.Empty;

        /// <summary>
        /// Not mapped to a column, so FreeSql neither reads nor writes it. The value lives only on
        /// the in-memory object and stays empty unless set explicitly.
        /// </summary>
        [Column(IsIgnore = true)]
        public string CashierName { get; set; } = string.Empty;

        /// <summary>
        /// 医保开票员ID
        /// </summary>
        public string PromoterId { get; set; } = string.Empty;

        /// <summary>
        /// Like CashierName, FreeSql ignores it and it stays empty unless assigned in memory, while
        /// PromoterId beside it is mapped.
        /// </summary>
        [Column(IsIgnore = true)]
        public string PromoterName { get; set; } = string.Empty;

        /// <summary>
        /// 医保个人编号
        /// </summary>
        public string YbPsnNo { get; set; }

        /// <summary>
        /// 医保结算凭证状态
        /// </summary>
        public int YbProofState { get; set; }

        /// <summary>
        /// 是否已退
        /// </summary>
        public bool IsReturned { get; set; }

        /// <summary>
        /// 退货关联单号
        /// </summary>
        public string ReturnOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 门诊处方单号(四川医保是开始发药凭证号)
        /// </summary>
        public string RxNo { get; set; } = string.Empty;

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
        /// 会员姓名
        /// </summary>
        public string CustomerName { get; set; } = string.Empty;

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string CustomerMobile { get; set; } = string.Empty;

        /// <summary>
        /// 会员身份证号
        /// </summary>
        public string CustomerIdCard { get; set; } = string.Empty;

        /// <summary>
        /// POS机号
        /// </summary>
        public string PosCode { get; set; } = string.Empty;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// Has no initializer, so it is null on a new instance. Code that adds or iterates detail
        /// lines must create the list or check it for null first.
        /// </summary>
        public List<SaleListDto> Detail { get; set; }
    }
}
