/*
 * Create request that wraps a single DatalibDto on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateDatalibParam : BaseParam
    {
        public DatalibDto Datalib { get; set; }
    }
}
