/*
 * Describes one line of a sale order as a row in the sale-detail table, carrying the goods code,
 * batch, quantities, prices and the discount, promotion and cost amounts for that line. It
 * implements ITradeGoodsBatchDetail, as the stock-destroy detail does, and holds no logic: every
 * amount is stored as given, so whatever fills the row must keep the totals consistent with
 * quantity and price. No navigation property ties it to TradeSaleMainEntity, so a line belongs to
 * an order only through an equal OrderNo value.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 销售单子表
    /// </summary>
    [Description("销售单明细")]
    [Table(Name = "qwx_trd_salelist")]
    public class TradeSaleListEntity : BaseEntity, ITradeGoodsBatchDetail
    {
        /// <summary>
        /// Every money field uses decimal(26,4), so only four decimal places survive a round trip
        /// through the database.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal SalePrice { get; set; }

        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// Not mapped to any column: it is never saved, and a loaded row keeps the empty-string
        /// default until code sets it.
        /// </summary>
        [Column(IsIgnore = true)]
        public string GoodName { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        [Column(IsNullable = true)]
        [Description("数量")]
        public int Quantity { get; set; }

        [Description("单价")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal Price { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// Defaults to the local date at construction time with the time part cut to midnight, so a
        /// row whose dates are never set saves that day rather than DateTime.MinValue.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// Text forms of the production and expiry dates, kept apart from the DateTime columns;
        /// nothing here keeps the two in step.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PromotionId { get; set; } = string.Empty;

        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalSaleAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal UITempPrice { get; set; }

        /// <summary>
        /// New lines start with a rate of 100, the same default the main order uses, instead of 0.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal OrderDiscountRate { get; set; } = 100;
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalDiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal PromotionDiscount { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal PromotionDiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal OrderDiscountAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MolingAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalCostAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal GrossProfit { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal CommissionAmt { get; set; }

        [Column(DbType = "varchar(512)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// Like GoodName, ignored by the mapper and only held in memory.
        /// </summary>
        [Column(IsIgnore = true)]
        public string Spec { get; set; } = string.Empty;
    }
}
