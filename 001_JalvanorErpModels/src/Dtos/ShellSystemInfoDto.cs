/*
 * Bundles a tenant id with system info and global settings; the tenant id starts empty and both
 * objects start as new instances.
 */
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Models.Dtos
{
    public class ShellSystemInfoDto
    {
        public string TenantId { get; set; } = string.Empty;
        public SystemInfoDto SystemInfo { get; set; } = new SystemInfoDto();
        public CommonGlobalSystemSetting Settings { get; set; } = new CommonGlobalSystemSetting();
    }
}
