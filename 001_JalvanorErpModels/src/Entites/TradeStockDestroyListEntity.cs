/*
 * Maps one line of a stock-destroy order, naming the batch and quantity to remove along with
 * snapshots of its prices, dates and original supplier. It implements ITradeGoodsBatchDetail like
 * the sale detail line and shares most of its field names, but it stores only values and computes
 * no amount.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 销毁出库单子表（销毁出库明细）
    /// </summary>
    [Description("销毁出库单明细")]
    [Table(Name = "qwx_trd_stockdestroylist")]
    public class TradeStockDestroyListEntity : BaseEntity, ITradeGoodsBatchDetail
    {
        [Description("单据编号")]
        [Column(DbType = "varchar(36)")]
        public string OrderNo { get; set; } = string.Empty;

        [Description("商品编码")]
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        [Description("批号")]
        [Column(DbType = "varchar(36)")]
        public string BatchNo { get; set; } = string.Empty;

        [Description("交易单位")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string TradingUnit { get; set; } = string.Empty;

        [Description("生产日期文本")]
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string MftDateEx { get; set; } = string.Empty;

        [Description("有效期文本")]
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string UsefulDateEx { get; set; } = string.Empty;

        [Description("批次原供应商Id（仅作快照）")]
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string SupplierId { get; set; } = string.Empty;

        [Description("是否拆零（false=销毁整包装库存 / true=销毁拆零库存）")]
        [Column(IsNullable = true)]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// Has no Column attribute, so its column type and nullability follow the mapper's
        /// defaults; its description requires a positive count.
        /// </summary>
        [Description("销毁数量（正值，CreateGoodsBatchRecord 内部会按 XH 取反扣减）")]
        public int Quantity { get; set; }

        [Description("单价（销毁成本价快照）")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal Price { get; set; }

        /// <summary>
        /// Described as quantity times cost price, for example 3 units at 12.5000 give 37.5000;
        /// whoever writes the row must keep it in step with Quantity and the cost price.
        /// </summary>
        [Description("销毁金额（数量 × 成本价）")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalAmt { get; set; }

        [Description("批次成本价（快照）")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// No default is set, so an unassigned date stays DateTime.MinValue, unlike the sale line,
        /// which defaults to today.
        /// </summary>
        [Description("生产日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime MftDate { get; set; }

        [Description("有效期至")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime UsefulDate { get; set; }

        /// <summary>
        /// Optional; the empty-string default means an unset reason reads as empty, not null.
        /// </summary>
        [Description("行级销毁原因（可选，未填则继承主单）")]
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string DetailReason { get; set; } = string.Empty;

        [Description("行号")]
        [Column(IsNullable = true)]
        public int Index { get; set; }
    }
}
