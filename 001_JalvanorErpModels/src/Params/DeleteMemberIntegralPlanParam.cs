/*
 * Delete request for integral plans; Ids starts as an empty list of Guid keys.
 */
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteMemberIntegralPlanParam : BaseDeleteParam
    {
        public List<Guid> Ids { get; set; } = new List<Guid>();
    }
}
