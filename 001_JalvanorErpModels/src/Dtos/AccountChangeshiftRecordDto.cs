/*
 * Holds one cashier shift handover: the time window, register and cashier, sale and return counts,
 * and totals split into cash and non-cash, plus the shift's cash and difference amounts with a
 * reason text. Because the table attribute sets DisableSyncStructure, FreeSql will not create or
 * alter a table from this type. The nullable amounts start at zero rather than null, and
 * ChangeShiftsType starts at false. As a result, a freshly built record reads as an unhandled
 * shift with nothing recorded.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 交班记录Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class AccountChangeshiftRecordDto : BaseDto
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        [Description("开始时间")]
        public DateTime? BeginDate { get; set; }
        /// <summary>
        /// 收银机ID
        /// </summary>
        [Description("收银机ID")]
        public int? CashID { get; set; }
        /// <summary>
        /// 收银员ID
        /// </summary>
        [Description("收银员ID")]
        public Guid CashierId { get; set; }
        /// <summary>
        /// 差异原因
        /// </summary>
        [Description("差异原因")]
        public string DifReason { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Description("结束时间")]
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// 记录时间
        /// </summary>
        [Description("记录时间")]
        public DateTime? RecordDate { get; set; }
        /// <summary>
        /// 销售单数量
        /// </summary>
        [Description("销售单数量")]
        public int SaleCount { get; set; }
        /// <summary>
        /// 退货单数量
        /// </summary>
        [Description("退货单数量")]
        public int ReturnInCount { get; set; }

        /// <summary>
        /// IsIgnore keeps this out of the FreeSql column mapping, so no query fills it and no
        /// insert or update writes it. It stays null unless code sets it on the instance.
        /// </summary>
        [Column(IsIgnore = true)]
        public string CashierName { get; set; }

        /// <summary>
        /// Like CashierName, this is unmapped and only carries a value that code assigns after the
        /// record is built.
        /// </summary>
        [Column(IsIgnore = true)]
        public string CashierCode { get; set; }
        /// <summary>
        /// 款台编号
        /// </summary>
        [Description("款台编号")]
        public string PosCode { get; set; } = string.Empty;
        /// <summary>
        /// 交班状态
        /// </summary>
        [Description("交班状态")]
        public bool? ChangeShiftsType { get; set; } = false;
        /// <summary>
        /// 交班现金总金额
        /// </summary>
        [Description("交班现金总金额")]
        public decimal? ShiftCashAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 交班差异总金额
        /// </summary>
        [Description("交班差异总金额")]
        public decimal? ShiftDifferentAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 销售总金额
        /// </summary>
        [Description("销售总金额")]
        public decimal? TotalSaleAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 销售金额非现金金额
        /// </summary>
        [Description("销售金额非现金金额")]
        public decimal? TotalCardSaleAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 销售金额现金金额
        /// </summary>
        [Description("销售金额现金金额")]
        public decimal? TotalCashSaleAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 总退货金额
        /// </summary>
        [Description("总退货金额")]
        public decimal? TotalRtnInAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 退货现金金额
        /// </summary>
        [Description("退货现金金额")]
        public decimal? TotalCashRtnInAmt { get; set; } = 0.0000m;
        /// <summary>
        /// 退货非现金金额
        /// </summary>
        [Description("退货非现金金额")]
        public decimal? TotalCardRtnInAmt { get; set; } = 0.0000m;
    }
}
