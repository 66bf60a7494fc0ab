/*
 * Create request that wraps one PurchaseInfoDto on top of BaseParam.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePurchaseParam : BaseParam
    {
        public PurchaseInfoDto Info { get; set; }
    }
}
