/*
 * Batch balance reset request holding one TargetAmount and one Reason beside a list of member
 * records.
 */
using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class BatchResetMemberBalanceParam : BaseParam
    {
        public decimal TargetAmount { get; set; }

        /// <summary>
        /// Empty string, not null, when omitted.
        /// </summary>
        public string Reason { get; set; } = "";

        public List<MemberBalanceRecordDto> Members { get; set; } = new List<MemberBalanceRecordDto>();
    }
}
