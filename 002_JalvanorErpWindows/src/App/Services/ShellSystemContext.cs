/*
 * Wraps the shell system-info DTO as an IShellContext. During construction it also copies the
 * auto-update setting into the launcher.json file that sits beside the executable.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Windows.App.Services
{
    /// <summary>
    /// Shell 系统上下文实现
    /// </summary>
    public class ShellSystemContext : IShellContext
    {
        public ShellSystemContext(ShellSystemInfoDto dto)
        {
            // dto must be non-null; dereferencing it here happens outside any try.
            TenantId = dto.TenantId;
            SystemInfo = dto.SystemInfo;
            Settings = dto.Settings;
            // Runs on every construction, but the file is rewritten only when the stored value
            // differs.
            SyncAutoUpdateToLauncherConfig(Settings);
        }

        public string TenantId { get; }
        public SystemInfoDto SystemInfo { get; }
        public CommonGlobalSystemSetting Settings { get; }

        /// <summary>
        /// 把 Shell 设置里的「自动更新」开关（IsAutoUpdateNew）落盘到 Launcher 读取的
        /// launcher.json（AutoUpdate 字段）。
        ///
        /// 只在取值真的变化时才写盘；文件缺失或读写失败一律静默跳过。
        /// </summary>
        private static void SyncAutoUpdateToLauncherConfig(CommonGlobalSystemSetting settings)
        {
            try
            {
                if (settings == null) return;

                var desired = settings.IsAutoUpdateNew;
                var configPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "launcher.json");
                if (!File.Exists(configPath)) return;

                var root = JObject.Parse(File.ReadAllText(configPath));
                // A missing AutoUpdate key casts to null and never equals the bool, so the key is
                // added. A non-boolean value makes the cast throw, and the sync is skipped
                // silently.
                if ((bool?)root["AutoUpdate"] == desired) return;

                root["AutoUpdate"] = desired;
                // The whole file is re-serialized with indentation, so its original formatting is
                // not kept.
                File.WriteAllText(configPath, root.ToString(Newtonsoft.Json.Formatting.Indented));
            }
            catch (System.Exception)
            {
                // 配置落盘失败不阻断系统设置。
            }
        }
    }
}
