/*
 * Create request that wraps one RfqInfoDto on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateRfqParam : BaseParam
    {
        public RfqInfoDto Info { get; set; }
    }
}
