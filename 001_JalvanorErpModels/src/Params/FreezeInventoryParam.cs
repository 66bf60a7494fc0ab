/*
 * Names the count sheet to freeze, with optional category and location filters and a freeze policy
 * that defaults to FreezePolicyEnum.WholeStore when left unset.
 */
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 冻结参数
    /// </summary>
    public class FreezeInventoryParam : BaseParam
    {
        [Description("盘点主单Id")]
        public Guid MainId { get; set; }

        [Description("分类过滤")]
        public string? CategoryFilter { get; set; }

        [Description("货位前缀列表")]
        public string? LocationFilter { get; set; }

        [Description("冻结策略")]
        public FreezePolicyEnum Policy { get; set; } = FreezePolicyEnum.WholeStore;
    }
}
