/*
 * Small result shapes for trace-code handling. One holds per-order total and verified counts, one
 * holds the tallies a mobile save returns plus whether its order was found, and one holds an
 * uploaded code with its goods id and batch.
 */
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    public class MoncodeOrderStatDto
    {
        public string OrderNo { get; set; } = string.Empty;
        public int Total { get; set; }
        public int Verified { get; set; }
    }

    public class MobileTraceCodeSaveResult
    {
        public bool OrderFound { get; set; }
        public int ReceivedCount { get; set; }
        public int SavedCount { get; set; }
        public int FailedCount { get; set; }
        public int DuplicateCount { get; set; }
    }

    public class MobileTraceCodeUploadItem
    {
        public Guid GoodId { get; set; }
        public string BatchNo { get; set; } = string.Empty;
        public string TraceCode { get; set; } = string.Empty;
    }
}
