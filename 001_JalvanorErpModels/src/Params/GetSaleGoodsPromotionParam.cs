using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 销售-商品促销规则查询参数（用于销售点促销执行）
    /// </summary>
    public class GetSaleGoodsPromotionParam : BaseParam
    {
        /// <summary>商品编码</summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>商品批号（可能带前缀"批:"，SQL内部自动处理）</summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>销售数量</summary>
        public int Quantity { get; set; }

        /// <summary>商品单价（零售价）</summary>
        public decimal UnitPrice { get; set; }

        /// <summary>订单金额</summary>
        public decimal OrderAmount { get; set; }

        /// <summary>订单日期（默认当天）</summary>
        public DateTime OrderTime { get; set; } = DateTime.Now;

        /// <summary>是否会员订单</summary>
        public bool IsMember { get; set; }
    }
}
