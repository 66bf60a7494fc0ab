/*
 * Delete request carrying the single user account Guid Id to remove.
 */
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteUserAccountParam : BaseParam
    {
        public Guid Id { get; set; }
    }
}
