/*
 * Batch request for ABC classes: each entry pairs a good code with a class string such as A, B or
 * C. Details starts as an empty list, and every string starts empty, not null.
 */
using System.Collections.Generic;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 批量更新商品ABC分类参数
    /// </summary>
    public class UpdateGoodsAbcClsficationParamInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// ABC分类（A/B/C等）
        /// </summary>
        public string AbcClsfication { get; set; } = string.Empty;
    }

    public class UpdateGoodsAbcClsficationParam : BaseParam
    {
        /// <summary>
        /// ABC分类明细列表
        /// </summary>
        public List<UpdateGoodsAbcClsficationParamInfo> Details { get; set; } = new();
    }
}
