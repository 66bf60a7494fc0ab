/*
 * Asks to set every remaining detail of one count sheet to a target CountStatus, which defaults to
 * Skipped, with a reason that defaults to empty.
 */
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 批量标记未盘状态参数
    /// </summary>
    public class MarkRemainingParam : BaseParam
    {
        [Description("盘点主单Id")]
        public Guid MainId { get; set; }

        [Description("目标状态")]
        public CountStatus Target { get; set; } = CountStatus.Skipped;

        [Description("原因备注")]
        public string Reason { get; set; } = string.Empty;
    }
}
