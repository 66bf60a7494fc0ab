/*
 * Maps the header of a stock count to qwx_trd_inventorymain, with a Guid key stored as
 * 36-character text alongside the inherited order and audit fields. Settings shape the count: its
 * type, recount trigger, blind mode, freeze policy and window, JSON filters and compliance flags.
 * Summary columns hold counts and totals, and ParentInventoryId links a header to a parent header.
 * InventoryRound starts at 1, matching the starting Round of each detail line.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("库存盘点主单")]
    [Table(Name = "qwx_trd_inventorymain")]
    [Index("uk_orderno_ordertime", "OrderNo,OrderTime,TenantId", false)]
    public class TradeInventoryMainEntity : BaseTradeMainWithAuditEntity, IAttachmentContainer
    {
        // --- 基础字段 ---

        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Overrides the base default, so a new header starts as OrderType.PD, stored as an integer
        /// through MapType.
        /// </summary>
        [Description("订单类型")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public override OrderType OrderType { get; set; } = OrderType.PD;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("盘点责任人ID")]
        public string ResponsiblePersonId { get; set; }

        /// <summary>
        /// IsIgnore keeps this name out of the table, so only the Id above is persisted.
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("盘点责任人姓名")]
        public string ResponsiblePersonName { get; set; }

        /// <summary>
        /// Both times are nullable, so a count that has not started or ended stores NULL.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("盘点开始时间")]
        public DateTime? InventoryStartTime { get; set; }

        [Column(IsNullable = true)]
        [Description("盘点结束时间")]
        public DateTime? InventoryEndTime { get; set; }

        /// <summary>
        /// The quantity total is an int, while the amount total below is decimal(26,4).
        /// </summary>
        [Column(IsNullable = true)]
        [Description("总盈亏数量")]
        public int TotalDiffQuantity { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("总盈亏金额")]
        public decimal TotalDiffAmount { get; set; }

        /// <summary>
        /// Initialized to a literal in code, so rows created through this class never start null.
        /// Filters on this column must match the exact stored string.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("盘点类型")]
        public string InventoryType { get; set; } = "全盘"; // 全盘/抽盘/分类盘点/分区盘点

        /// <summary>
        /// Stored as the enum's integer value, so reordering InventoryStatus members changes how
        /// saved rows read.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("盘点状态")]
        public InventoryStatus InventoryStatus { get; set; }

        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("备注信息")]
        public string Remark { get; set; }

        /// <summary>
        /// Progress is a plain int and status is free text of up to 32 characters. Neither has a
        /// default, so they start at 0 and null.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("异步展开进度")]
        public int ExpansionProgress { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("异步展开状态")]
        public string ExpansionStatus { get; set; }

        // --- 盘点闭环字段 ---

        [Column(IsNullable = true)]
        [Description("盘点轮次")]
        public int InventoryRound { get; set; } = 1;

        /// <summary>
        /// Defaults to the text Diff. Like InventoryType, it is compared as stored text.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("复盘触发策略")]
        public string RecountBy { get; set; } = "Diff";

        // ---- 父子关系 ----
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("父盘点单Id")]
        public string ParentInventoryId { get; set; }

        // ---- 盲盘模式 ----
        [Column(IsNullable = true)]
        [Description("是否盲盘")]
        public bool IsBlindMode { get; set; }

        // ---- 冻结机制 ----
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("冻结策略")]
        public string FreezePolicy { get; set; }  // strict/soft/none/restrict-in

        /// <summary>
        /// Both freeze bounds are nullable, so an open-ended or unused freeze window stores NULL.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("冻结起始时间")]
        public DateTime? FreezeStartTime { get; set; }

        [Column(IsNullable = true)]
        [Description("冻结结束时间")]
        public DateTime? FreezeEndTime { get; set; }

        // ---- 抽盘规则引擎 ----
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("分类盘点过滤")]
        public string CategoryFilter { get; set; }  // JSON: ["蜂蜜类"]

        /// <summary>
        /// The whole JSON text must fit in 512 characters, including brackets, quotes and commas.
        /// The two-code sample in the comment uses 17 characters, and CategoryFilter has the same
        /// limit.
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("分区盘点过滤")]
        public string LocationFilter { get; set; }  // JSON: ["A1-01","B2-03"]

        // ---- 差异统计 ----
        [Column(IsNullable = true)]
        [Description("已盘点明细数")]
        public int TotalCountedItems { get; set; }   // ScanCount > 0 的行数

        /// <summary>
        /// Defaults to 0. Like TotalCountedItems, it is a stored count that changes only when code
        /// assigns it.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("有差异明细数")]
        public int TotalDiffRows { get; set; }

        // ---- 并发控制 ----
        [Column(IsNullable = true)]
        [Description("乐观锁版本")]
        public int RowVersion { get; set; }

        // ---- GSP 合规 ----
        [Column(IsNullable = true)]
        [Description("强制追溯码盘点")]
        public bool TraceCodeRequired { get; set; }

        /// <summary>
        /// A JSON array stored as text of up to 128 characters, brackets and quotes included.
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("GSP特殊品类")]
        public string GspCategoryTag { get; set; }   // JSON: ["rx","cold"]

        // ---- 复盘汇总字段 ----
        [Column(IsNullable = true)]
        [Description("待复盘子单数")]
        public int ParentWaitingCount { get; set; }
    }
}
