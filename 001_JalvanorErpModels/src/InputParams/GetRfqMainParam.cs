/*
 * Query filters for RFQ main records: order number, applicant and an optional status.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.InputParams
{
    public class GetRfqMainParam : BaseGetParam
    {
        public string OrderNo { get; set; }
        public string ApplicantId { get; set; }
        /// <summary>
        /// Nullable, so an unset status stays distinct from every enum value.
        /// </summary>
        public RfqStatus? RfqStatus { get; set; }
    }
}
