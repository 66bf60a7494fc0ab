using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Busi
{
    /// <summary>
    /// 全局数据
    /// </summary>
    public static class ManagementGlobal
    {
        /// <summary>
        /// 系统设置信息
        /// </summary>
        public static StartupSettingDto StartupSetting { get; set; } = null;
        /// <summary>
        /// 外壳引用
        /// </summary>
        public static IShellContext ShellContext { get; set; } = null;
        /// <summary>
        /// 认证Token
        /// </summary>
        public static volatile string AuthCookieValue = string.Empty;
    }
}
