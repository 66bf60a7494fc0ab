/*
 * Holds the process-wide read-only flag and its reason as two volatile static fields, plus an
 * exception for writes attempted while the flag is set.
 */
using System;

namespace Jalvanor.Erp.Models.Common
{
    /// <summary>只读管控 - 全局状态</summary>
    public static class LicenseEnforcementState
    {
        /// <summary>
        /// With volatile, a write from one thread is seen by readers on other threads, but setting
        /// the flag and the reason are two separate writes.
        /// </summary>
        public static volatile bool IsReadOnly = false;
        public static volatile string ReadOnlyReason = string.Empty;
    }

    /// <summary>只读模式下试图写入时抛出</summary>
    public class LicenseReadOnlyException : Exception
    {
        public LicenseReadOnlyException()
            : base("授权已到期, 系统当前为只读模式, 暂不能保存。请前往「系统设置 → 软件激活」激活后继续。")
        {
        }

        public LicenseReadOnlyException(string message) : base(message)
        {
        }
    }
}
