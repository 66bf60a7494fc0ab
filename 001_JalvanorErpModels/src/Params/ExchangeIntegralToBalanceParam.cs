/*
 * Integral-to-balance exchange request for one member, carrying plan name, cost, gain, business
 * order and operator; FreeSql structure sync is off.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class ExchangeIntegralToBalanceParam : BaseParam
    {
        /// <summary>
        /// Guid.Empty until set; every string field below starts as an empty string, not null.
        /// </summary>
        public Guid MemberId { get; set; } = Guid.Empty;
        public string PlanName { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 1 rather than 0 when omitted.
        /// </summary>
        public int ExchangeTimes { get; set; } = 1;
        public decimal IntegralCost { get; set; }
        public decimal BalanceGain { get; set; }
        public string BusiOrderNo { get; set; } = string.Empty;
        public string OperatorId { get; set; } = string.Empty;
        public string OperatorName { get; set; } = string.Empty;
    }
}
