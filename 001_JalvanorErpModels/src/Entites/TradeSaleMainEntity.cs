/*
 * Maps the header of a sale order: the order type and number that override BaseTradeMainEntity,
 * order-level totals, the split of payment among cash, electronic, member card and the Yb fields,
 * the people involved, customer details and return links. It stores values only, and no total is
 * computed here from the detail lines or from other fields, so the code that saves an order must
 * keep them consistent with the TradeSaleListEntity rows of the same OrderNo. Names such as
 * CashierName and PromoterName are ignored by the mapper and exist only in memory.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 销售单主表
    /// </summary>
    [Table(Name = "qwx_trd_salemain")]
    public class TradeSaleMainEntity : BaseTradeMainEntity
    {
        /// <summary>
        /// Overrides the base property to default new sale orders to OrderType.XS and to store the
        /// enum as its int value; renumbering the enum would change what existing rows mean.
        /// </summary>
        [Description("单据类型")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public override OrderType OrderType { get; set; } = OrderType.XS;
        /// <summary>
        /// Overridden to give the column a varchar(64) type and an empty-string default; SaleNo
        /// below reads this same value.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public override string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// Marked Obsolete, so any use raises a compiler warning; the attribute's message points to
        /// OrderTime instead, while the column is still mapped.
        /// </summary>
        [Obsolete("无效字段请使用OrderTime替代")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime SaleTime { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalSaleAmt { get; set; }

        /// <summary>
        /// Starts at 100 on new orders, matching the default on each detail line.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal OrderDiscountRate { get; set; } = 100;

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal DiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalDiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalDueAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MolingAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal OrderDiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalCostAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal GrossProfit { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal CommissionAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ElecTransactionNo { get; set; } = string.Empty;

        /// <summary>
        /// Cash received and change handed back are stored as two separate amounts; nothing here
        /// derives one from the other.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("收银金额")]
        public decimal CashPayAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("找零金额")]
        public decimal ChangeAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("聚合支付金额")]
        public decimal ElecPayAmt { get; set; }
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string MemberNo { get; set; } = string.Empty;

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MemberCardPayAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MemberPointsDeductAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MemberPointsAddAmt { get; set; }

        [Column(DbType = "varchar(60)", IsNullable = true)]
        public string YbSetlId { get; set; } = string.Empty;
        [Column(DbType = "varchar(60)", IsNullable = true)]
        public string YbMdtrtId { get; set; } = string.Empty;
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal YbPayAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("个人支付金额")]
        public decimal YbPerPayAmt { get; set; }
        /// <summary>
        /// The tinyint(1) columns hold these booleans as 0 or 1.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool IsYbSettlement { get; set; }
        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("发送方报文ID")]
        public string MsgID { get; set; }
        [Column(DbType = "varchar(60)", IsNullable = true)]
        public string YbPsnNo { get; set; }
        /// <summary>
        /// Stored in a tinyint(4) column as a plain int with no enum, so the meaning of each value
        /// is set by the code that writes it.
        /// </summary>
        [Column(DbType = "tinyint(4)", IsNullable = true)]
        public int YbProofState { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PromotionId { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string CashierId { get; set; } = string.Empty;
        /// <summary>
        /// IsIgnore takes priority, so the DbType given here has no effect and the name is never
        /// saved; only CashierId persists.
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        public string CashierName { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string PromoterId { get; set; } = string.Empty;
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        public string PromoterName { get; set; } = string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ReturnOrderNo { get; set; } = string.Empty;

        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool IsReturned { get; set; }

        [Column(DbType = "varchar(50)", IsNullable = true)]
        public string RxNo { get; set; } = string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string CustomerName { get; set; } = string.Empty;
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string CustomerMobile { get; set; } = string.Empty;
        [Column(DbType = "varchar(24)", IsNullable = true)]
        public string CustomerIdCard { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string PosCode { get; set; } = string.Empty;

        /// <summary>
        /// SaleType and PayType are kept as int columns, so their stored numbers depend on the enum
        /// values staying fixed.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("销售方式")]
        public SaleType SaleType { get; set; }

        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("支付类型")]
        public PayType PayType { get; set; }

        [Column(DbType = "varchar(512)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// Read-only alias for OrderNo that the mapper ignores and that cannot be assigned; it lets
        /// code use the SaleNo name, which TradeSaleMainPaymentEntity also uses for its sale
        /// number.
        /// </summary>
        [Column(DbType = "varchar(40)", IsIgnore = true, IsNullable = true)]
        [Description("销售单号")]
        public string SaleNo { get { return OrderNo; } }
    }
}
