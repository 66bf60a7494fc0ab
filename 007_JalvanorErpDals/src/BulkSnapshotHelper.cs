using System.Collections.Generic;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Splits large stock-count postings into batches that each run in their own short
    /// transaction.
    /// </summary>
    public static class BulkSnapshotHelper
    {
        /// <summary>
        /// Timeout of one batch transaction, the same 3 minutes as the command timeout set for the
        /// approval.
        /// </summary>
        public const int SINGLE_TRANSACTION_TIMEOUT_SECONDS = 180;

        /// <summary>
        /// Consecutive slices of at most batchSize items, in the original order.
        /// </summary>
        public static List<List<T>> SplitInto<T>(List<T> items, int batchSize)
        {
            var batches = new List<List<T>>();
            for (int i = 0; i < items.Count; i += batchSize)
            {
                batches.Add(items.GetRange(i, System.Math.Min(batchSize, items.Count - i)));
            }
            return batches;
        }
    }
}
