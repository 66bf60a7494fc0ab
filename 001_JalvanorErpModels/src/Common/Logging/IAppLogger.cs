using System;

namespace Jalvanor.Erp.Models.Common.Logging
{
    /// <summary>应用日志门面</summary>
    public interface IAppLogger
    {
        void Info(string category, string message, string? extra = null);
        void Warning(string category, string message, string? extra = null);
        void Error(string category, string message, Exception? ex = null, string? extra = null);
    }
}
