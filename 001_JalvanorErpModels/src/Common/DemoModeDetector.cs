/*
 * Decides demo mode from the QWX_DEMO environment variable and returns false on Windows before
 * reading it.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanor.Erp.Models.Common
{
    /// <summary>
    /// 演示系统检测：Linux 上通过环境变量 `QWX_DEMO=1`（或 true/yes/on）开启。
    ///
    /// - 未设置环境变量 `QWX_DEMO`（或赋其它值）时不是演示模式。
    /// - **Windows = 专业模式（永远如此，即使设了 QWX_DEMO 也不生效）**。
    /// </summary>
    public static class DemoModeDetector
    {
        public const string EnvName = "QWX_DEMO";

        /// <summary>
        /// Reads the variable again on every call, unlike SaasModeDetector, so a value changed
        /// in-process with Environment.SetEnvironmentVariable takes effect on the next call.
        /// </summary>
        public static bool IsDemo()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }
            string v = Environment.GetEnvironmentVariable(EnvName);
            if (string.IsNullOrWhiteSpace(v))
            {
                return false;
            }

            // The value is trimmed first, so " yes " counts. "1" must match exactly while true,
            // yes and on ignore case, so "TRUE" passes but "01" fails.
            v = v.Trim();
            return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("on", StringComparison.OrdinalIgnoreCase);
        }
    }
}
