/*
 * Auto purchase order request: a purchaser ID plus replenishment suggestion items, which start as
 * an empty list.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class GenerateAutoPurchaseOrderParam : BaseParam
    {
        public string PurchaserId { get; set; }
        public List<ReplenishmentSuggestionDto> Items { get; set; } = new List<ReplenishmentSuggestionDto>();
    }
}
