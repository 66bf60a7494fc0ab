/*
 * License download request: it overrides the base TenantId and adds a MachineCode.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class DownloadLicenseFileParam : BaseParam
    {
        public override string TenantId { get; set; }

        public string MachineCode { get; set; }
    }
}
