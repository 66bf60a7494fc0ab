/*
 * Request and result shapes for inventory counts (盘点). CreateInventoryParam wraps an
 * InventoryInfoDto. AuditInventoryParam adds an audit status and reads its sheet number, auditor
 * and audit time from Info.Main, so those values always follow Info and cannot be set on their
 * own. ExpandStockParam carries a sheet id, a count type, optional category, location and
 * cycle-day filters, and a batch size for the expand step. ExpandResultDto reports the rows
 * expanded and goods skipped, plus warnings that list the suppliers and stock found for one good
 * and batch.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateInventoryParam : BaseParam
    {
        public InventoryInfoDto Info { get; set; }
    }
    public class AuditInventoryParam : CreateInventoryParam
    {
        [Description("审核状态")]
        public AuditStatus AuditStatus { get; set; }

        // The caller puts the sheet's number and the auditor (current user, time) on Info.Main.
        [Description("单据编号")]
        public string OrderNo => Info?.Main?.OrderNo;

        /// <summary>
        /// If Info or Info.Main is null, this returns null and does not throw, and the same holds
        /// for the name and number getters.
        /// </summary>
        [Description("审核人Id")]
        public string LoginStaffId => Info?.Main?.AuditorId;

        [Description("审核人")]
        public string LoginStaffName => Info?.Main?.AuditorName;

        /// <summary>
        /// If Info, Main or its AuditTime is null, this falls back to DateTime.Now, which is
        /// evaluated again on every read, so two reads can differ.
        /// </summary>
        [Description("审核时间")]
        public DateTime AuditTime => Info?.Main?.AuditTime ?? DateTime.Now;
    }
    /// <summary>
    /// 盘点核心版 · 扩 Stock 参数
    /// </summary>
    public class ExpandStockParam : BaseParam
    {
        [Description("盘点单主键")]
        public Guid MainId { get; set; }

        [Description("盘点类型")]
        public InventoryTypeEnum InventoryType { get; set; }

        [Description("分类过滤")]
        public string? CategoryFilter { get; set; }

        [Description("分区过滤")]
        public string? LocationFilter { get; set; }

        [Description("循环阈值天数")]
        public int? CycleThresholdDays { get; set; }

        /// <summary>
        /// A caller that doesn't set BatchSize gets 500.
        /// </summary>
        [Description("每批 Insert 数量")]
        public int BatchSize { get; set; } = 500;
    }

    /// <summary>
    /// 盘点核心版 · 扩 Stock 结果
    /// </summary>
    public class ExpandResultDto
    {
        public Guid MainId { get; set; }
        public int ExpandedRows { get; set; }
        public int SkippedGoods { get; set; }
        public string? Message { get; set; }
        public List<MultiSupplierBatchWarning> MultiSupplierWarnings { get; set; } = new();
    }

    /// <summary>
    /// 多供应商同批次警示
    /// </summary>
    public class MultiSupplierBatchWarning
    {
        public bool IsChaiLing { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public List<SupplierCandidate> Suppliers { get; set; } = new();
    }

    public class SupplierCandidate
    {
        public string SupplierId { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public int StockQuantity { get; set; }
        public decimal CostPrice { get; set; }
    }
}
