/*
 * Stores one row per stock change on a goods batch tied to a trade document line, carrying that
 * line's order number, order type, row index and detail id. Alongside these it keeps the batch's
 * quantity, price, dates and supplier, plus quantity and cost values before and after the change
 * so they can be shown side by side. It implements ITradeGoodsBatchDetail and IOrderDetailEntity,
 * so it can be passed wherever those batch-detail and order-detail shapes are expected. The index
 * over OrderType, GoodCode, BatchNo and TenantId is not unique, so one batch can collect many
 * records. SupplierName is ignored by FreeSql and never stored. Production and expiry dates exist
 * both as text (MftDateEx, UsefulDateEx) and as datetime columns, the latter defaulting to today's
 * date. OrderTime defaults to DateTime.MinValue until set.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;
using k = Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 批次变更记录 - 前端需求型表，用于可视化展示值的变化。
    /// </summary>
    [Description("商品批次库存变更记录")]
    [Table(Name = "qwx_goods_batch_changerecord")]
    [Index("uk_batchno", "OrderType, GoodCode, BatchNo, TenantId", false)]
    public class GoodsBatchChangeRecordEntity : k.BaseEntity, ITradeGoodsBatchDetail, IOrderDetailEntity
    {
        /// <summary>
        /// The key is a Guid held as a varchar(36) string through MapType, which fits the
        /// 36-character hyphenated Guid text. Because the initializer calls Guid.NewGuid, every new
        /// instance already has its own key before insert, and this override carries the
        /// primary-key mapping for this table.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        [Description("主键ID")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Unlike several text fields here, GoodCode has no initializer, so it is null until
        /// assigned. It is one of the indexed columns and is sized to 36 characters.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        ///  生产批号
        /// </summary>		
        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Column(IsNullable = true)]
        [Description("数量")]
        public int Quantity { get; set; }

        /// <summary>
        /// 购进/销售单价
        /// </summary>		
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        [Description("单价")]
        public decimal Price { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary>
        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [Description("成本价格")]
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 购进/销售单位
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 生产日期
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [Column(IsNullable = true, DbType = "datetime")]
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 有效期
        /// </summary>
        [Column(IsNullable = true, DbType = "datetime")]
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 供货商Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 供货商名称
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("供货商名称")]
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 订单时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("订单时间")]
        public DateTime OrderTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 行号
        /// </summary>
        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Column(IsNullable = true, MapType = typeof(int))]
        [Description("订单类型")]
        public OrderType OrderType { get; set; }

        /// <summary>
        /// 订单明细Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("订单明细Id")]
        public Guid OrderListId { get; set; }

        /// <summary>
        /// 变更前数量
        /// </summary>
        [Column(IsNullable = true)]
        [Description("变更前数量")]
        public int PreQuantity { get; set; }

        /// <summary>
        /// 变更后数量
        /// </summary>
        [Column(IsNullable = true)]
        [Description("变更后数量")]
        public int AfterQuantity { get; set; }

        /// <summary>
        /// 变更前成本单价
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        [Description("变更前成本单价")]
        public virtual decimal PreCostPrice { get; set; }

        /// <summary>
        /// 变更后成本单价
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        [Description("变更后成本单价")]
        public virtual decimal AfterCostPrice { get; set; }

        /// <summary>
        /// 变更前成本总价
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        [Description("变更前成本合计金额")]
        public virtual decimal PreCostTotalAmt { get; set; }

        /// <summary>
        /// 变更后成本总价
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(26,4)")]
        [Description("变更后成本合计金额")]
        public virtual decimal AfterCostTotalAmt { get; set; }
    }
}
