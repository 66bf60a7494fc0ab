/*
 * Query for inventory correction records, optionally narrowed by a nullable CorrectionType.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetInventoryCorrectionRecordParam : BaseGetParam
    {
        public InventoryCorrectionType? CorrectionType { get; set; }
    }
}
