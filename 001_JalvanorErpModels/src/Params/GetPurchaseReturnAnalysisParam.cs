using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 采购退货「日报与偏差」页查询参数。
    /// </summary>
    public class GetPurchaseReturnAnalysisParam : BaseParam
    {
        /// <summary>起始日期（含），为空即全部历史。</summary>
        public DateTime? StartTime { get; set; }

        /// <summary>结束日期（含），为空即至今。</summary>
        public DateTime? EndTime { get; set; }

        /// <summary>供应商ID过滤，为空即全部供应商。</summary>
        public string? SupplierId { get; set; }

        /// <summary>是否只统计已审核单。默认 true。</summary>
        public bool OnlyAudited { get; set; } = true;

        /// <summary>返回 TOP N 商品（按金额倒排）。</summary>
        public int GoodsTopN { get; set; } = 20;

        /// <summary>返回 TOP N 供应商（按金额倒排）。</summary>
        public int SupplierTopN { get; set; } = 10;
    }
}
