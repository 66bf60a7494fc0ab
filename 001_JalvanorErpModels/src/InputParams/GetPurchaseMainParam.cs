/*
 * Query filters for purchase main records, built on BaseGetParam.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.InputParams
{
    public class GetPurchaseMainParam : BaseGetParam
    {
        public string OrderNo { get; set; }

        public string SupplierId { get; set; }

        /// <summary>
        /// Initialised to AuditStatus.All when the caller does not set it.
        /// </summary>
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
