/*
 * Contract for one import target. It describes the target's fields and row filters, imports mapped
 * rows under a conflict strategy with optional progress and cancellation, and checks or physically
 * deletes imported rows by result id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Jalvanor.Erp.Models.Common.DataPort;

namespace Jalvanor.Erp.Dals.DataPort
{
    /// <summary>
    /// 导入 Provider：按 TargetType 注册，实现见 <see cref="DataImportProviderBase{TEntity}"/>。
    /// </summary>
    public interface IDataImportProvider
    {
        string TargetType { get; }
        string DisplayName { get; }

        List<ImportFieldMeta> GetFieldMetadata();
        List<ImportRowFilterMeta> GetRowFilters();
        /// <summary>
        /// mappedRows holds one dictionary per source row; rowFilters and progress default to null.
        /// </summary>
        Task<ImportBatchResult> ImportRowsAsync(List<Dictionary<string, string>> mappedRows, FieldMapping mapping, ImportConflictStrategy strategy, Dictionary<string, bool> rowFilters = null, IProgress<ImportProgress> progress = null, CancellationToken ct = default);
        Task<List<RowCheckResult>> CheckRowsAsync(List<string> resultIds);
        Task<int> PhysicalDeleteByIdsAsync(List<string> resultIds);
    }
}
