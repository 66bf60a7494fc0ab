using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Nullable supplier and type mean no filter on those fields.
    /// </summary>
    public class GetGoodsFirstApvtableParam : BaseGetParam
    {
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }

        /// <summary>
        /// 是否仅药品
        /// </summary>
        public bool IsYaoPinOnly { get; set; } = true;

        /// <summary>
        /// 供应商ID
        /// </summary>
        public Guid? SupplierId { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public GoodsType? GoodType { get; set; }
    }
}
