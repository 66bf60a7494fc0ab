/*
 * Create request that wraps one SysDepartmentDto as Model on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateSysDepartmentParam : BaseParam
    {
        public SysDepartmentDto Model { get; set; }
    }
}
