/*
 * Decides multi-merchant mode once from QWX_SAAS and returns that cached answer on every call. On
 * Windows the answer is always false.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanor.Erp.Models.Common
{
    /// <summary>
    /// SaaS 多商户模式检测：Linux 上通过环境变量 `QWX_SAAS=1`（或 true/yes/on）开启。
    ///
    /// **注意：SaaS ≠ 演示（Demo）模式**。Demo 与 SaaS 两个开关互相独立。
    ///
    /// **Windows = 永远专业模式（即使设了 QWX_SAAS 也不生效）**。
    /// </summary>
    public static class SaasModeDetector
    {
        public const string EnvName = "QWX_SAAS";

        // 启动期一次性探测，后续永远不变（环境变量在进程生命周期里不变）
        private static readonly bool Cached = Detect();

        /// <summary>
        /// Returns the value computed when the class was initialized, so changing QWX_SAAS after
        /// the class is first touched has no effect.
        /// </summary>
        public static bool IsMultiMerchant() => Cached;

        private static bool Detect()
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
            // Parsed the same way as DemoModeDetector: trimmed, then an exact "1" or a
            // case-insensitive true, yes or on. Anything else, such as "0" or "enabled", gives
            // false.
            v = v.Trim();
            return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("on", StringComparison.OrdinalIgnoreCase);
        }
    }
}
