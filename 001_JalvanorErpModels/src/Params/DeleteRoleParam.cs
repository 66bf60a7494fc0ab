/*
 * Delete request carrying the single role Guid Id to remove.
 */
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteRoleParam : BaseParam
    {
        public Guid Id { get; set; }
    }
}
