/*
 * Requests a manual cost change for one good, batch and split-unit flag, with the new cost price,
 * a reason and an optional remark.
 */
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class ManualCostChangeParam : BaseParam
    {
        public string GoodCode { get; set; }

        public string BatchNo { get; set; }

        public bool IsChaiLing { get; set; }

        public decimal NewCostPrice { get; set; }

        public string ChangeReason { get; set; }
        public string? Remark { get; set; }
    }
}
