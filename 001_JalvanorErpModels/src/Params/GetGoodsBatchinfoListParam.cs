using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Batch query; GoodTypes is a public field, not a property.
    /// </summary>
    public class GetGoodsBatchinfoListParam : BaseGetParam
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodName { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        public string BatchNo { get; set; }

        /// <summary>
        /// 厂家
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 供货商Id（为空不筛选）
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string Aprvno { get; set; }

        /// <summary>
        /// 有效期起始
        /// </summary>
        public DateTime UsefulDateStart { get; set; }

        /// <summary>
        /// 有效期结束
        /// </summary>
        public DateTime UsefulDateEnd { get; set; }

        /// <summary>
        /// 商品分类Id
        /// </summary>
        public string GoodsCategoryId { get; set; }

        /// <summary>
        /// 药品类型
        /// </summary>
        public GoodsType GoodType { get; set; } = GoodsType.All;

        /// <summary>
        /// 0库存和负库存是否包含在列表中
        /// </summary>
        public bool ContainsZeroAndNegative { get; set; }

        /// <summary>
        /// 是否限制商品类型
        /// </summary>
        public bool LimitGoodTypes { get; set; }

        /// <summary>
        /// 追溯码
        /// </summary>
        public string TraceCode { get; set; }

        /// <summary>
        /// 拆零商品类型
        /// </summary>
        public bool ContainsChailing { get; set; } = true;

        /// <summary>
        /// 药品类型集合
        /// </summary>
        public List<GoodsType> GoodTypes = new List<GoodsType>();


    }
}
