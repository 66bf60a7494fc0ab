/*
 * Create request that wraps one SysRoleDto as Model on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateSysRoleParam : BaseParam
    {
        public SysRoleDto Model { get; set; }
    }
}
