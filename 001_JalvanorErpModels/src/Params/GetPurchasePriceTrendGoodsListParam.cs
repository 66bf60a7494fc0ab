/*
 * Filters the goods offered for a price trend by time window, keyword and goods type. Defaults are
 * set when the object is built: six months before today up to tomorrow's midnight, so all of today
 * counts, an empty keyword and GoodsType.All.
 */
using System;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetPurchasePriceTrendGoodsListParam : BaseParam
    {
        /// <summary>开始时间，默认近6月</summary>
        public DateTime StartTime { get; set; } = DateTime.Today.AddMonths(-6);
        /// <summary>结束时间，默认今天</summary>
        public DateTime EndTime { get; set; } = DateTime.Today.AddDays(1);
        /// <summary>商品编码或名称关键字模糊搜索</summary>
        public string Keyword { get; set; } = string.Empty;
        /// <summary>商品类型筛选</summary>
        public GoodsType GoodType { get; set; } = GoodsType.All;
    }
}
