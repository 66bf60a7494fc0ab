/*
 * Time window for home-page trade data. Both ends are nullable, and a null EndTime stands for the
 * current time.
 */
using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetTradeHomeDataParam : BaseParam
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 截止时间，null表示当前时间
        /// </summary>
        public DateTime? EndTime { get; set; }
    }
}
