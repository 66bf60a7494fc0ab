/*
 * Maps one line of a purchase request-for-quotation to the qwx_trd_rfqlist table through FreeSql
 * attributes. Lines belong to a header by sharing OrderNo. Each line holds the requested quantity,
 * pricing, batch dates and the quote chosen for it. Quantity and RequestQuantity are backed by one
 * value.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("采购询价单明细"), Table(Name = "qwx_trd_rfqlist")]
    public class TradeRfqListEntity : Base.BaseEntity, ITradeGoodsBatchDetail
    {
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a new line has a non-null goods code before it is
        /// assigned.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// Has no field of its own: reads and writes go through RequestQuantity, so setting
        /// Quantity to 5 makes RequestQuantity 5 and the two always match.
        /// </summary>
        [Description("数量（需求数量）")]
        [Column(IsNullable = true)]
        public int Quantity { get => RequestQuantity; set => RequestQuantity = value; }

        [Description("单价")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal Price { get; set; }

        /// <summary>
        /// With no DbType, this column takes FreeSql's default decimal type instead of the
        /// decimal(26,4) given to Price and CostPrice.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        [Description("单位")]
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string Unit { get; set; } = string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// Both dates default to today at midnight local time when the object is built. The string
        /// columns MftDateEx and UsefulDateEx are stored separately and are not derived from these
        /// values.
        /// </summary>
        [Description("生产日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        [Description("有效期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }

        [Description("需求数量")]
        [Column(IsNullable = true)]
        public int RequestQuantity { get; set; }

        /// <summary>
        /// Stored as text of up to 64 characters. A quote's Guid Id is stored as varchar(36), so
        /// the selected quote Id fits here in its string form.
        /// </summary>
        [Description("选中的报价Id")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string SelectedQuoteId { get; set; }

        [Description("最佳报价供应商Id")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string BestOfferSupplierId { get; set; }
    }
}
