namespace Jalvanor.Erp.Models.Common.Logging
{
    /// <summary>
    /// 日志级别（按整数存入本地日志库）
    /// </summary>
    public enum AppLogLevel
    {
        /// <summary>调试</summary>
        Debug = 0,
        /// <summary>信息</summary>
        Information = 1,
        /// <summary>信息（同 Information）</summary>
        Info = Information,
        /// <summary>警告</summary>
        Warning = 2,
        /// <summary>错误</summary>
        Error = 3,
        /// <summary>严重</summary>
        Fatal = 4
    }
}
