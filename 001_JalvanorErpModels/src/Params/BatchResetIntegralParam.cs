/*
 * Batch integral reset request; Records starts as an empty list, so it is never null by default.
 */
using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class BatchResetIntegralParam : BaseParam
    {
        public List<MemberIntegralRecordDto> Records { get; set; } = new List<MemberIntegralRecordDto>();
    }
}
