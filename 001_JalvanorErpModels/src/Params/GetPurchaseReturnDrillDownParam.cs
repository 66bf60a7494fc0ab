using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 采购退货「点量/点金字段」联动穿透查询参数。
    /// </summary>
    public class GetPurchaseReturnDrillDownParam : BaseParam
    {
        /// <summary>起始日期（含），为空即全部历史。</summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 结束日期（含），为空即至今。
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 供应商筛选；为空则不过滤。
        /// </summary>
        public string? SupplierId { get; set; }

        /// <summary>
        /// 商品筛选。
        /// </summary>
        public string? GoodCode { get; set; }

        /// <summary>是否只统计已审核单。默认 true。</summary>
        public bool OnlyAudited { get; set; } = true;

        /// <summary>
        /// 返回行数上限。默认 200（保护大查询/防止前端假死）。
        /// </summary>
        public int Limit { get; set; } = 200;
    }
}
