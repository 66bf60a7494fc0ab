using System;

namespace Jalvanor.Erp.Models.Common.Logging
{
    /// <summary>
    /// Application log facade: 005 LocalAppLogger writes entries to the log store, 006 AppLoggerFactory.Logger
    /// to a file for the shell.
    /// </summary>
    public interface IAppLogger
    {
        void Debug(string category, string message, string? extra = null);
        void Info(string category, string message, string? extra = null);
        void Warning(string category, string message, string? extra = null);
        void Error(string category, string message, Exception? ex = null, string? extra = null);
        void Fatal(string category, string message, Exception? ex = null, string? extra = null);
    }
}
