/*
 * Delete request carrying the single member Guid Id to remove.
 */
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteMemberParam : BaseParam
    {
        public Guid Id { get; set; }
    }
}
