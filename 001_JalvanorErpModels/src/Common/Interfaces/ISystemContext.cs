using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Tenant, system info, registered enterprise and settings of the running installation.
    /// </summary>
    public interface ISystemContext
    {
        string TenantId { get; }
        SystemInfoDto SystemInfo { get; }
        RegEntpInfoDto? EntpInfo { get; }
        CommonGlobalSystemSetting Settings { get; }
        void RefreshSettings();
        void RefreshEntpInfo();
    }
}
