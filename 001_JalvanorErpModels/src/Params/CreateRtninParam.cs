/*
 * Create request that wraps one RtninInfoDto on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateRtninParam : BaseParam
    {
        public RtninInfoDto Info { get; set; }
    }
}
