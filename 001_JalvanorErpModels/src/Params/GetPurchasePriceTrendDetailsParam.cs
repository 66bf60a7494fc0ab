/*
 * Asks for one good's purchase price trend. By default the window runs from six months before
 * today to midnight at the start of tomorrow, so all of today falls inside it.
 */
using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetPurchasePriceTrendDetailsParam : BaseParam
    {
        /// <summary>需要查看单价趋势的商品编码</summary>
        public string GoodCode { get; set; } = string.Empty;
        /// <summary>开始时间</summary>
        public DateTime StartTime { get; set; } = DateTime.Today.AddMonths(-6);
        /// <summary>结束时间</summary>
        public DateTime EndTime { get; set; } = DateTime.Today.AddDays(1);
    }
}
