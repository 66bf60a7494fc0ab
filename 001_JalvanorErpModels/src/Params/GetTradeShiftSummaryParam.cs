using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 交班和购进汇总查询参数
    /// </summary>
    public class GetTradeShiftSummaryParam : BaseParam
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 收银员ID（可选，不传则查询当前用户）
        /// </summary>
        public string? CashierId { get; set; }

        /// <summary>
        /// 收银机号（可选）
        /// </summary>
        public string? PosCode { get; set; }
    }
}
