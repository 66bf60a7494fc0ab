/*
 * Create request that wraps one SaleInfoDto on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateSaleinfoParam : BaseParam
    {
        public SaleInfoDto SaleInfo { get; set; }
    }
}
