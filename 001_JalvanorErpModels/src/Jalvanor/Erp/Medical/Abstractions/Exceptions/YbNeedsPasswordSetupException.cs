/*
 * Exception for a medical insurance account that has no PIN or password registered yet.
 */
using System;

namespace Jalvanor.Erp.Medical.Abstractions.Exceptions
{
    /// <summary>
    /// 医保账户密码未注册。
    /// </summary>
    [Serializable]
    public class YbNeedsPasswordSetupException : Exception
    {
        /// <summary>
        /// With no arguments it uses a fixed message asking for registration on the shell side
        /// first.
        /// </summary>
        public YbNeedsPasswordSetupException()
            : base("请先在壳端注册医保 PIN/密码。") { }

        public YbNeedsPasswordSetupException(string message)
            : base(message) { }

        public YbNeedsPasswordSetupException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
