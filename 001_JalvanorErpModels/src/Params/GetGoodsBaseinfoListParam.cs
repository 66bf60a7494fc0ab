using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Goods list query with category, type and status filters.
    /// </summary>
    public class GetGoodsBaseinfoListParam : BaseGetParam
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string Aprvno { get; set; }

        /// <summary>
        /// 厂家
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 是否包含0库存的
        /// </summary>
        public bool ContainsZeroStock { get; set; } = true;

        /// <summary>
        /// 分类Id
        /// </summary>
        public string GoodsCategoryId { get; set; }

        /// <summary>
        /// 药品类型
        /// </summary>
        public GoodsType GoodType { get; set; }

        /// <summary>
        /// 分类名称查询条件
        /// </summary>
        public string GoodsCategoryName { get; set; }

        /// <summary>
        /// 是否为“全部商品”分类
        /// </summary>
        public bool IsAllGoodsCategory { get; set; }

        /// <summary>
        /// 是否为“untyped”分类
        /// </summary>
        public bool IsNoneGoodsCategory { get; set; }

        /// <summary>
        /// 商品状态
        /// </summary>
        public GoodsStatus[] GoodsStatus { get; set; }

        /// <summary>
        /// 仅中药
        /// </summary>
        public bool ChineseHerbOnly { get; set; }

        /// <summary>
        /// 分页信息
        /// </summary>
        public override PagerInfo PagerInfo { get; set; } = new PagerInfo() { PageIndex = 1, PageSize = 20 };
    }
}
