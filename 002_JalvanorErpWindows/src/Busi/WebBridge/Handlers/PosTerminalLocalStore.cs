/*
 * Keeps this machine's POS identity in one RegistryConfig entry: a generated device GUID and the
 * last bound POS terminal id. It also reads the Windows MachineGuid. Every method catches all
 * exceptions and returns an empty string or does nothing. Callers must therefore treat an empty
 * value as "unknown" and fall back to the login flow.
 */
using System;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS 终端本机持久化：设备唯一 GUID（首次生成后保存在本机）+ 已绑定的 POS 终端号。
    ///
    /// 关闭并重新打开「开单台」时：
    /// 1) DeviceUniqueId 恒定，开单台无需再登录；
    /// 2) 若之前已登录并绑定了 POS 终端号，开单台直接按该号打开，避免选择菜单。
    /// </summary>
    public static class PosTerminalLocalStore
    {
        /// <summary>
        /// This name keys the registry entry. GetCachedPosId and SaveCachedPosId repeat it as a
        /// literal, so all of them must change together or reads and writes will land in different
        /// entries.
        /// </summary>
        private const string ConfigName = "PosDeviceLocal";

        /// <summary>
        /// 读取本机唯一标识（Windows 机器 GUID）。无法读取时返回空字符串，由调用方走登录流程。
        /// </summary>
        public static string GetMachineGuid()
        {
            try
            {
                // The 64-bit registry view is opened explicitly so that a 32-bit process still
                // reads the real Cryptography key instead of the redirected WOW6432Node branch.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    // A missing key or a non-string value both produce an empty string.
                    return key?.GetValue("MachineGuid") as string ?? string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 读取本机设备 GUID；尚未生成时新建并保存。失败时返回空字符串。
        /// </summary>
        public static string GetOrCreateDeviceGuid()
        {
            try
            {
                var config = new Jalvanor.Erp.CommonUtils.RegistryConfig<PosDeviceLocalConfig>(ConfigName).Value;
                if (config != null && !string.IsNullOrWhiteSpace(config.DeviceGuid))
                {
                    return config.DeviceGuid;
                }
                config = config ?? new PosDeviceLocalConfig();
                // Format "N" gives 32 hex digits without hyphens.
                config.DeviceGuid = Guid.NewGuid().ToString("N");
                // The loaded instance is modified rather than replaced, so any CachedPosId it
                // already held is written back unchanged.
                new Jalvanor.Erp.CommonUtils.RegistryConfig<PosDeviceLocalConfig>(config, ConfigName).Save();
                return config.DeviceGuid;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 已经登录/选择过终端后保存的 POS 终端号。
        /// </summary>
        public static string GetCachedPosId()
        {
            try
            {
                // A missing entry gives a null config, which maps to an empty id meaning "not
                // bound yet".
                var config = new Jalvanor.Erp.CommonUtils.RegistryConfig<PosDeviceLocalConfig>("PosDeviceLocal").Value;
                return config?.CachedPosId ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 保存本机 POS 终端号（登录后调用）。
        /// </summary>
        public static void SaveCachedPosId(string posId)
        {
            try
            {
                // This is a read-modify-write, so the stored DeviceGuid survives. If no GUID
                // exists yet, one is created here, so saving a POS id also fixes the device
                // identity.
                var config = new Jalvanor.Erp.CommonUtils.RegistryConfig<PosDeviceLocalConfig>("PosDeviceLocal").Value ?? new PosDeviceLocalConfig();
                // A null posId is stored as empty, which clears the binding.
                config.CachedPosId = posId ?? string.Empty;
                if (string.IsNullOrWhiteSpace(config.DeviceGuid))
                {
                    config.DeviceGuid = Guid.NewGuid().ToString("N");
                }
                new Jalvanor.Erp.CommonUtils.RegistryConfig<PosDeviceLocalConfig>(config, "PosDeviceLocal").Save();
            }
            catch
            {
                // 忽略保存失败；当前会话仍以登录结果为准
            }
        }
    }
}
