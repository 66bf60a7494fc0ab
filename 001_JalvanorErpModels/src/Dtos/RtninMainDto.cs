/*
 * Holds the header of a TR-type trade order for FreeSql mapping and transfer. It carries order
 * totals, the split of payment among cash, aggregated, member card, points and Yb amounts,
 * settlement identifiers, customer and staff references, and review state. These fields are added
 * to those inherited from BaseTradeMainDto. Apart from initial values and one read-only alias, the
 * class has no logic.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// DisableSyncStructure stops FreeSql's CodeFirst from creating or altering a table from this
    /// type, so adding a property here changes no schema.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RtninMainDto : BaseTradeMainDto
    {
        /// <summary>
        /// 无效字段，请使用OrderTime替代
        /// </summary>
        [Obsolete("无效字段请使用OrderTime替代")]
        public DateTime SaleTime { get; set; }

        /// <summary>
        /// Overrides the inherited order type so that a new instance starts as TR without the
        /// caller setting it.
        /// </summary>
        [Description("单据类型")] public override OrderType OrderType { get; set; } = OrderType.TR;
        public decimal TotalSaleAmt { get; set; }
        public virtual string OrderNo { get; set; } = string.Empty;
        /// <summary>
        /// Read-only alias of OrderNo. IsIgnore keeps FreeSql from mapping it, so the number is
        /// stored only under OrderNo, and reading SaleNo always returns whatever OrderNo holds.
        /// </summary>
        [Description("销售单号")][Column(IsIgnore = true)] public string SaleNo => OrderNo;
        /// <summary>
        /// Starts at 100, while every other amount here starts at 0.
        /// </summary>
        public decimal OrderDiscountRate { get; set; } = 100m;
        public decimal DiscountAmt { get; set; }
        public decimal TotalDiscountAmt { get; set; }
        public decimal TotalDueAmt { get; set; }
        public decimal TotalAmt { get; set; }
        public decimal MolingAmt { get; set; }
        public decimal OrderDiscountAmt { get; set; }
        public decimal TotalCostAmt { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal CommissionAmt { get; set; }
        [Description("收银金额")] public decimal CashPayAmt { get; set; }
        [Description("找零金额")] public decimal ChangeAmt { get; set; }
        [Description("聚合支付金额")] public decimal ElecPayAmt { get; set; }
        public string ElecTransactionNo { get; set; } = string.Empty;
        public decimal MemberCardPayAmt { get; set; }
        public decimal MemberPointsDeductAmt { get; set; }
        public decimal MemberPointsAddAmt { get; set; }
        public string MemberNo { get; set; } = string.Empty;
        public decimal YbPayAmt { get; set; }
        [Description("个人支付金额")] public decimal YbPerPayAmt { get; set; }
        public bool IsYbSettlement { get; set; }
        /// <summary>
        /// Unlike the string fields set to string.Empty, this field starts as null. So do YbPsnNo,
        /// InvoiceNo, BillFileNo, ClientID, ClientName and the operator, saler and inspector
        /// fields, so readers must handle both null and empty.
        /// </summary>
        [Description("发送方报文ID")] public string MsgID { get; set; }
        public string YbSetlId { get; set; } = string.Empty;
        public string YbMdtrtId { get; set; } = string.Empty;
        public string YbPsnNo { get; set; }
        public int YbProofState { get; set; }
        public string PromotionId { get; set; } = string.Empty;
        [Description("发票号")] public string InvoiceNo { get; set; }
        [Description("票据归档号")] public string BillFileNo { get; set; }
        [Description("客户ID")] public string ClientID { get; set; }
        [Description("客户")] public string ClientName { get; set; }
        public string CashierId { get; set; } = string.Empty;
        /// <summary>
        /// This is not a mapped column, so FreeSql neither reads nor writes it, and it stays empty
        /// unless code fills it after a query. CashierId holds the stored value, and PromoterName
        /// below follows the same pattern with PromoterId.
        /// </summary>
        [Column(IsIgnore = true)] public string CashierName { get; set; } = string.Empty;
        public string PromoterId { get; set; } = string.Empty;
        [Column(IsIgnore = true)] public string PromoterName { get; set; } = string.Empty;

        [Description("操作员编码")] public string OperCode { get; set; }
        [Description("操作员姓名")] public string OperName { get; set; }
        [Description("操作时间")] public DateTime OperTime { get; set; }
        [Description("销售方式")] public SaleType SaleType { get; set; }
        [Description("支付类型")] public PayType PayType { get; set; }
        [Description("销售员编码")] public string SalerCode { get; set; }
        [Description("销售员姓名")] public string SalerName { get; set; }
        [Description("检验员ID")] public string InspectorID { get; set; }
        [Description("检验员")] public string InspectorName { get; set; }
        public string ReturnOrderNo { get; set; } = string.Empty;
        public string RxNo { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string CustomerMobile { get; set; } = string.Empty;
        public string CustomerIdCard { get; set; } = string.Empty;
        [Description("审核状态")] public int ChkState { get; set; }
        public string PosCode { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        public bool IsReturned { get; set; }
    }
}
