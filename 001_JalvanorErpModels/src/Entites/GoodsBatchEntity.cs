/*
 * Maps the batch summary row for one goods code, batch number and split-sale flag. It holds latest
 * purchase and sale prices and times, cost price, purchase and sale totals, stock quantity,
 * maintenance and stock-check dates, and an enable flag. CostTotalAmt is computed on each read as
 * CostPrice times StockQuantity and never stored: a cost of 2.5000 and a stock of 40 give
 * 100.0000, and negative stock gives a negative amount. MftDate and UsefulDate default to the
 * current time but map to date columns, so only the day is kept. Fields marked IsIgnore are filled
 * by callers for display and are not restored when the row is reloaded.
 */
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;
using k = Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// The index over GoodCode, BatchNo and IsChaiLing is not unique and does not include TenantId,
    /// so the database lets the same combination appear more than once. Split and whole stock of
    /// one batch differ only by IsChaiLing.
    /// </summary>
    [Table(Name = "qwx_goods_batch")]
    [Description("批次汇总表")]
    [Index("uk_GoodCode_batchno", "GoodCode,BatchNo,IsChaiLing", IsUnique = false)]
    public class GoodsBatchEntity : k.BaseEntity
    {
        /// <summary>
        /// Goods code text, defaulting to empty rather than null and sized to 36 characters.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public virtual string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Description("是否拆零")]
        [Column(IsNullable = true)]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 购进式生产批号
        /// </summary>		
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批号")]
        public virtual string BatchNo { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>		
        [Column(DbType = "date", IsNullable = true)]
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now;

        /// <summary>
        /// 有效日期
        /// </summary>		
        [Column(DbType = "date", IsNullable = true)]
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now;

        /// <summary>
        /// 供货商Id
        /// </summary>		
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public virtual string SupplierId { get; set; }

        /// <summary>
        /// 供货商名称
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("供货商名称")]
        public string SupplierName { get; set; } = string.Empty;


        /// <summary>
        /// 批次进单价
        /// </summary>
        [Column(DbType = "decimal(12,4)", IsNullable = false)]
        [Description("最新进单价")]
        public virtual decimal LastBuyinPrice { get; set; }

        /// <summary>
        /// 批次销售单价
        /// </summary>
        [Column(DbType = "decimal(12,4)", IsNullable = false)]
        [Description("最近销售单价")]
        public decimal LastSalePrice { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [Description("成本单价")]
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        public virtual decimal CostPrice { get; set; }

        /// <summary>
        /// 批次总进货金额
        /// </summary>
        [Description("总进货金额（仅计算采购入库金额）")]
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        public virtual decimal TotalBuyinAmt { get; set; }

        /// <summary>
        /// 批次总销售额
        /// </summary>
        [Description("总销售金额（仅计算POS销售金额）")]
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        public virtual decimal TotalSaleAmt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal CostTotalAmt => CostPrice * StockQuantity;

        /// <summary>
        /// 最近购进时间
        /// </summary>
        [Description("最近购进时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LastBuyinTime { get; set; }

        /// <summary>
        /// 最近销售时间
        /// </summary>
        [Description("最近销售时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LastSaleTime { get; set; }

        /// <summary>
        /// 最近巡查养护日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最新巡查养护日期")]
        public DateTime? CommonMTDate { get; set; }

        /// <summary>
        /// 最近重点养护日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最新重点养护日期")]
        public DateTime? MajorMTDate { get; set; }

        /// <summary>
        /// 最近盘点时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最新盘点时间")]
        public DateTime? LatelyChkTime { get; set; }

        /// <summary>
        /// 日均销量
        /// </summary>
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        [Description("日均销量")]
        public decimal AvgDailySales { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        [Description("库存数量")]
        [Column(DbType = "int", IsNullable = true)]
        public virtual int StockQuantity { get; set; }

        /// <summary>
        /// Not mapped to a column, so a value set here is dropped on save and reads back as 0.
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// Split-sale price, also unmapped, so it carries no stored value between loads.
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal ChaiLingSalePrice { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否有效")]
        public bool Status { get; set; } = true;

        /// <summary>
        /// This and the next three fields are display-only, start empty, and are never written to
        /// or read from the table.
        /// </summary>
        [Column(IsIgnore = true)]
        public string GoodName { get; set; } = string.Empty;

        [Column(IsIgnore = true)]
        public string Factory { get; set; } = string.Empty;

        [Column(IsIgnore = true)]
        public string PackageSpec { get; set; } = string.Empty;

        [Column(IsIgnore = true)]
        public string GoodsUnit { get; set; } = string.Empty;

        /// <summary>
        /// Primary key stored as a varchar(36) string via MapType. Guid.NewGuid gives each new
        /// instance its key before insert.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        [Description("Id")]
        public override Guid Id { get; set; } = Guid.NewGuid();
    }
}
