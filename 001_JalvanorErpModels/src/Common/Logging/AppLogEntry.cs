/*
 * Represents one log record as a plain mutable class. Each new instance gets a fresh GUID string
 * as Id and the local construction time as Timestamp.
 */
using System;

namespace Jalvanor.Erp.Models.Common.Logging
{
    /// <summary>单条应用日志实体</summary>
    public class AppLogEntry
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public AppLogLevel Level { get; set; }
        /// <summary>
        /// DateTime.Now is local time, not UTC, and the public setter can replace it.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public string Category { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The exception is held as text rather than an Exception object.
        /// </summary>
        public string Exception { get; set; }
        public string Source { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string TenantId { get; set; }
        public string Extra { get; set; }
    }
}
