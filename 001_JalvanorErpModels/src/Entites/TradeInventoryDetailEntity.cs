/*
 * Maps one line of a stock count to qwx_trd_inventorylist, keyed by a Guid stored as 36-character
 * text. Non-unique indexes support lookups by order number, by goods code, and by goods code plus
 * batch, each within a tenant. The count difference is derived rather than stored: Quantity is
 * computed from PreQuantity and AfterQuantity and is excluded from the table. Beside the count
 * columns, a line carries scan, suspicion, signature and tolerance data, a block of stock,
 * location and costing fields, and breakage figures.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("库存盘点明细")]
    [Table(Name = "qwx_trd_inventorylist")]
    [Index("idx_orderno", "OrderNo,TenantId", false)]
    [Index("idx_GoodCode", "GoodCode,TenantId", false)]
    [Index("idx_batchno", "GoodCode,BatchNo,TenantId", false)]
    public class TradeInventoryDetailEntity : BaseEntity, IOrderDetailEntity, ITradeGoodsBatchDetail
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true, IsNullable = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }
        /// <summary>
        /// Defaults to an empty string, so a new line never has a null goods code before
        /// assignment, unlike BatchNo.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;
        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }
        /// <summary>
        /// Also defaults to an empty string, even though the column accepts NULL.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;
        /// <summary>
        /// 是否拆零
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }
        /// <summary>
        /// 业务数量 
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("盘点数量（差值）")]
        public int Quantity { get => AfterQuantity - PreQuantity; set { } }
        /// <summary>
        /// 采购单价
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("单价")]
        public decimal Price { get; set; }
        /// <summary>
        /// No DbType is set, so this column's type and scale come from FreeSql's default decimal
        /// mapping, not from the decimal(26,4) used by Price and CostPrice.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }
        /// <summary>
        /// 成本价格
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; }
        /// <summary>
        /// Both date columns default to today at midnight local time through DateTime.Now.Date. A
        /// line whose dates are never set therefore stores today's date, not NULL.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;
        /// <summary>
        /// MftDateEx and UsefulDateEx are separate text columns of up to 36 characters. Nothing
        /// here keeps them in step with the DateTime columns above.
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
        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }
        /// <summary>
        /// Round and LastModifyRound both start at 1, the same starting value as the main order's
        /// InventoryRound.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("所属轮次")]
        public int Round { get; set; } = 1;
        [Column(IsNullable = true)]
        [Description("最后修改轮次")]
        public int LastModifyRound { get; set; } = 1;

        // ============ 盘点扩展字段 ============

        [Column(IsNullable = true)]
        [Description("盘点前数量")]
        public virtual int PreQuantity { get; set; }

        /// <summary>
        /// With PreQuantity, this column gives the ignored Quantity property as AfterQuantity −
        /// PreQuantity. For example, 100 before and 96 counted yields −4, while 103 counted yields
        /// +3. Quantity's setter discards any value, so the difference can change only through
        /// these two columns. Because PreQuantity is virtual, a subclass override also changes
        /// Quantity.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("实盘数量")]
        public int AfterQuantity { get; set; }

        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("差异原因")]
        public string DiffReason { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("差异处理方式")]
        public string DiffHandleMethod { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("货位号")]
        public string LocationCode { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("仓库Id")]
        public string WarehouseId { get; set; }

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; }

        /// <summary>
        /// Stored as the enum's integer value through MapType, so reordering CountStatus members
        /// changes how saved rows read.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("盘点状态")]
        public CountStatus CountStatus { get; set; }

        /// <summary>
        /// Starts at 0 on a new line. The main order's TotalCountedItems is described as counting
        /// lines where this value is above zero.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("扫码累加次数")]
        public int ScanCount { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("追溯码")]
        public string TraceCode { get; set; }

        /// <summary>
        /// Null on a new line. ScannedAt and ScannedBy are single values, so they describe only the
        /// latest scan, not a history.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最后扫码时间")]
        public DateTime? ScannedAt { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("最后扫码操作员")]
        public string ScannedBy { get; set; }

        /// <summary>
        /// Defaults to false with no reason text. SuspectReason below is independent, and nothing
        /// here requires it when the flag is set.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否可疑")]
        public bool IsSuspect { get; set; }

        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("可疑原因")]
        public string SuspectReason { get; set; }

        /// <summary>
        /// decimal(18,4) allows fourteen integer digits and four decimals, so a tolerance such as
        /// 0.0250 is stored exactly.
        /// </summary>
        [Column(DbType = "decimal(18,4)", IsNullable = true)]
        [Description("损耗容差")]
        public decimal DiffTolerance { get; set; }

        /// <summary>
        /// Sized at 36 characters, the same width as the text form of a Guid such as this class's
        /// Id.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("签名链Id")]
        public string SignatureChainId { get; set; }

        // ============ 复盘子单沿用的行信息 ============

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("库存信息Id")]
        public string StockInfoId { get; set; }

        /// <summary>
        /// A location Id of up to 64 characters, kept separately from the LocationCode column
        /// above.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("货位Id")]
        public string WarehouseLocationId { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("规格Id")]
        public string SpecificationsId { get; set; }

        /// <summary>
        /// Unlike the non-nullable UsefulDate, this expiry time can be NULL, so the two are not
        /// interchangeable.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("失效时间")]
        public DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// Defaults to false. FreezeTime below stays null unless assigned.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否冻结")]
        public bool IsFreeze { get; set; }

        [Column(IsNullable = true)]
        [Description("冻结时间")]
        public DateTime? FreezeTime { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("项目Id")]
        public string ProID { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("原物料编码")]
        public string PreMaterialCode { get; set; }

        /// <summary>
        /// ExpectedCostPrice and ExpectedCostAmount share the decimal(26,4) scale of Price and
        /// CostPrice, and nothing here derives one from the other.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("预计成本价")]
        public decimal ExpectedCostPrice { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("预计成本金额")]
        public decimal ExpectedCostAmount { get; set; }

        /// <summary>
        /// A plain int with no enum mapping, so the column itself gives its values no names.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("成本计算状态")]
        public int CostCalcStatus { get; set; }

        [Column(IsNullable = true)]
        [Description("实际出库时间")]
        public DateTime? ActualSaleOutTime { get; set; }

        /// <summary>
        /// ActualSaleOutTime and SaleOutTs are separate nullable columns, and nothing here keeps
        /// them in step.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("出库时间戳")]
        public DateTime? SaleOutTs { get; set; }

        [Column(IsNullable = true)]
        [Description("分配日期")]
        public DateTime? AssignmentDate { get; set; }

        // ============ 复核重算（RecountActual）用 ============

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("父级商品编码")]
        public string GoodFatherCode { get; set; }

        /// <summary>
        /// BreakageQty and OtherCalc default to 0, so an unset line contributes zero through these
        /// columns.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("报损数量")]
        public int BreakageQty { get; set; }

        [Column(IsNullable = true)]
        [Description("其他计算数量")]
        public int OtherCalc { get; set; }
    }
}
