/*
 * Submitting a count sheet and setting up a recount. SubmitInventoryParam names the sheet and a
 * skip policy that defaults to SkipPolicyEnum.Skipped. SubmitInventoryResult returns the resulting
 * status and the diff and skipped row counts. It also holds an optional recount child's id and
 * number, which may be null. RecountOptions describes the recount sheet: its id, parent, scope,
 * optional amount threshold and owner, and hand-picked detail ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 提交盘点参数
    /// </summary>
    public class SubmitInventoryParam : BaseParam
    {
        [Description("盘点主单Id")]
        public Guid MainId { get; set; }

        [Description("漏盘处理策略")]
        public SkipPolicyEnum SkipPolicy { get; set; } = SkipPolicyEnum.Skipped;
    }

    /// <summary>
    /// 盘点核心版 · 提交盘点结果
    /// </summary>
    public class SubmitInventoryResult
    {
        public InventoryStatus InventoryStatus { get; set; }
        public int DiffRows { get; set; }
        public int SkippedRows { get; set; }
        public Guid? RecountChildId { get; set; }
        public string? RecountChildOrderNo { get; set; }
    }

    /// <summary>
    /// 盘点核心版 · 复盘参数（填 Inventory 独有字段）
    /// </summary>
    public class RecountOptions : BaseParam
    {
        [Description("盘点单Id")]
        public Guid Id { get; set; }

        [Description("操作人Id")]
        public Guid? UserId { get; set; }

        [Description("父单Id")]
        public Guid ParentId { get; set; }

        /// <summary>
        /// ScopeRule is a plain string that defaults to "Diff", and nothing in this class limits
        /// its values.
        /// </summary>
        [Description("复盘范围")]
        public string ScopeRule { get; set; } = "Diff";

        [Description("金额阈值")]
        public decimal? AmountThreshold { get; set; }

        [Description("复盘人Id")]
        public string? RecountOwnerId { get; set; }

        [Description("手工指定明细Id")]
        public List<Guid> ManualDetailIds { get; set; } = new();
    }
}
