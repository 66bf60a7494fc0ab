using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Batch query for maintenance; MinValue dates mean no date limit.
    /// </summary>
    public class GetGoodsBatchinfoLisForGspMttParam : BaseGetParam
    {
        /// <summary>
        /// 药品类型
        /// </summary>
        public GoodsType GoodType { get; set; } = GoodsType.All;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }

        /// <summary>
        /// 是否允许多选
        /// </summary>
        public bool AllowMultipleSelect { get; set; }

        /// <summary>
        /// 允许的最低养护日期
        /// </summary>
        public DateTime LastCommonMTDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 允许的最后重大养护日期
        /// </summary>
        public DateTime LastMajorMTDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 最低有效期限制
        /// </summary>
        public DateTime MinUsefulDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 0库存和负库存是否包含在列表中
        /// </summary>
        public bool ContainsZeroAndNegative { get; set; }
    }
}
