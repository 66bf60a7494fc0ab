/*
 * Reads and writes import records, one row per imported source row, all rows of one import sharing
 * a BatchId string. Inserts go through the repository. The paged batch list loads every matching
 * row, groups them by BatchId in memory into summaries with per-status counts, then pages those
 * summaries. Other queries fetch one batch's summary or its detail rows. Revert marking stamps
 * RevertedAt, mode and reason on chosen rows, which then drop out of
 * GetActiveSuccessRowsByBatchAsync. A file-hash lookup tells whether any stored row already
 * carries a given hash.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.DataPort;

/// <summary>
/// 数据导入记录数据访问
/// </summary>
public class DataImportRecordDal
{
    /// <summary>
    /// Supplies both the repository helpers and the Orm used for ad hoc select and update queries.
    /// </summary>
    private readonly IRepositoryBase<DataImportRecordEntity> Repo;
    private readonly ICurrentUser CurrentUser;

    /// <summary>
    /// Throws ArgumentNullException at construction if either dependency is null.
    /// </summary>
    public DataImportRecordDal(IRepositoryBase<DataImportRecordEntity> repo, ICurrentUser currentUser)
    {
        Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
    }

    /// <summary>
    /// 批量插入导入记录
    /// </summary>
    public Task<int> InsertBatchAsync(List<DataImportRecordEntity> records)
    {
        // A null or empty list returns 0 without touching the database.
        if (records == null || records.Count == 0) return Task.FromResult(0);
        return Repo.InsertRangeAsync(records);
    }

    /// <summary>
    /// 查询批次列表（分页）
    /// </summary>
    public async Task<(List<DataImportBatchSummaryDto> Items, long Total)> GetBatchListAsync(
        string? targetTypeFilter,
        string? keywordFilter,
        DateTime? startDate,
        DateTime? endDate,
        int pageIndex,
        int pageSize)
    {
        var select = Repo.Orm.Select<DataImportRecordEntity>();

        // Each filter is applied only when given; null, empty or whitespace-only strings count as
        // absent.
        if (!string.IsNullOrWhiteSpace(targetTypeFilter))
            select = select.Where(x => x.TargetType == targetTypeFilter);

        if (!string.IsNullOrWhiteSpace(keywordFilter))
            select = select.Where(x => x.FileName != null && x.FileName.Contains(keywordFilter));

        if (startDate.HasValue)
            select = select.Where(x => x.BatchStartTime >= startDate.Value);

        if (endDate.HasValue)
        {
            // Makes the end date inclusive for its whole day: any time on that day becomes the
            // day's last tick, so a row started late that day is still kept.
            var endOfDay = endDate.Value.Date.AddDays(1).AddTicks(-1);
            select = select.Where(x => x.BatchStartTime <= endOfDay);
        }

        var allGroupedQuery = select
            .OrderByDescending(x => x.BatchStartTime);

        // 先取所有数据再内存聚合
        var allRecords = await allGroupedQuery.ToListAsync();
        // Every filtered row is loaded before grouping, so cost grows with the total number of
        // matching rows, not with the page size.
        var batchMap = new Dictionary<string, List<DataImportRecordEntity>>();
        foreach (var r in allRecords)
        {
            if (!batchMap.TryGetValue(r.BatchId, out var list))
            {
                list = new List<DataImportRecordEntity>();
                batchMap[r.BatchId] = list;
            }
            list.Add(r);
        }

        var allSummaries = batchMap.Select(kv =>
        {
            // The row with the lowest RowIndex supplies the batch-level fields; the empty-string
            // fallbacks apply where that row's field is null.
            var first = kv.Value.OrderBy(r => r.RowIndex).FirstOrDefault();
            // RevertedCount counts any row with RevertedAt set, whatever its status.
            return new DataImportBatchSummaryDto
            {
                BatchId = kv.Key,
                TargetType = first?.TargetType ?? string.Empty,
                FileName = first?.FileName ?? string.Empty,
                FileHash = first?.FileHash ?? string.Empty,
                ConflictStrategy = first?.ConflictStrategy ?? string.Empty,
                BatchStartTime = first?.BatchStartTime ?? DateTime.Now,
                CreatorName = first?.CreatorName ?? string.Empty,
                TotalCount = kv.Value.Count,
                SuccessCount = kv.Value.Count(r => r.Status == nameof(EnumImportStatus.Success)),
                OverwriteCount = kv.Value.Count(r => r.Status == nameof(EnumImportStatus.Overwritten)),
                SkippedCount = kv.Value.Count(r => r.Status == nameof(EnumImportStatus.Skipped)),
                FailedCount = kv.Value.Count(r => r.Status == nameof(EnumImportStatus.Failed)),
                RevertedCount = kv.Value.Count(r => r.RevertedAt != null)
            };
        })
        .OrderByDescending(x => x.BatchStartTime)
        .ToList();

        // Total is the number of batches, not rows.
        var total = allSummaries.Count;
        // pageIndex is 1-based: pageIndex 2 with pageSize 20 skips the first 20 batches and takes
        // the next 20.
        var pagedItems = allSummaries
            .Skip((pageIndex - 1) * pageSize)
            .Take(pageSize)
            .ToList();

        return (pagedItems, total);
    }

    /// <summary>
    /// 查询批次明细行（支持状态过滤）
    /// </summary>
    public async Task<List<DataImportRecordDto>> GetBatchRowsAsync(string batchId, string? statusFilter)
    {
        var select = Repo.Orm.Select<DataImportRecordEntity>()
            .Where(x => x.BatchId == batchId);

        // "All" or a blank value means no status filter; anything else must equal the stored
        // status string exactly.
        if (!string.IsNullOrWhiteSpace(statusFilter) && statusFilter != "All")
            select = select.Where(x => x.Status == statusFilter);

        // Rows come back in RowIndex order, with the projection done in the query.
        return await select
            .OrderBy(x => x.RowIndex)
            .ToListAsync(x => new DataImportRecordDto
            {
                Id = x.Id,
                BatchId = x.BatchId,
                RowIndex = x.RowIndex,
                Status = x.Status,
                RawDataJson = x.RawDataJson,
                ResultId = x.ResultId,
                ErrorType = x.ErrorType,
                ErrorMessage = x.ErrorMessage,
                TargetType = x.TargetType,
                FileName = x.FileName,
                BatchStartTime = x.BatchStartTime,
                CreationTime = x.CreationTime,
                CreatorName = x.CreatorName ?? string.Empty
            });
    }

    /// <summary>
    /// 查询批次摘要（单个批次）
    /// </summary>
    public async Task<DataImportBatchSummaryDto?> GetBatchSummaryAsync(string batchId)
    {
        // A batch with no rows yields null rather than an all-zero summary.
        var rows = await Repo.GetListAsync(x => x.BatchId == batchId);
        if (rows == null || rows.Count == 0) return null;

        // Batch-level fields come from the first row in the order the repository returns, not from
        // the lowest RowIndex as in the list query.
        var first = rows[0];
        return new DataImportBatchSummaryDto
        {
            BatchId = batchId,
            TargetType = first.TargetType,
            FileName = first.FileName,
            FileHash = first.FileHash,
            ConflictStrategy = first.ConflictStrategy,
            BatchStartTime = first.BatchStartTime,
            CreatorName = first.CreatorName ?? string.Empty,
            TotalCount = rows.Count,
            SuccessCount = rows.Count(r => r.Status == nameof(EnumImportStatus.Success)),
            OverwriteCount = rows.Count(r => r.Status == nameof(EnumImportStatus.Overwritten)),
            SkippedCount = rows.Count(r => r.Status == nameof(EnumImportStatus.Skipped)),
            FailedCount = rows.Count(r => r.Status == nameof(EnumImportStatus.Failed)),
            RevertedCount = rows.Count(r => r.RevertedAt != null)
        };
    }

    /// <summary>
    /// 获取某批次中仍有效的成功行（即RevertedAt为空）
    /// </summary>
    public Task<List<DataImportRecordEntity>> GetActiveSuccessRowsByBatchAsync(string batchId)
    {
        // Only Success rows qualify, not Overwritten ones; rows already reverted are excluded, so
        // after MarkRowsRevertedAsync a second call returns only rows still unreverted.
        return Repo.GetListAsync(x =>
            x.BatchId == batchId &&
            x.Status == nameof(EnumImportStatus.Success) &&
            x.RevertedAt == null);
    }

    /// <summary>
    /// 标记行为已回退
    /// </summary>
    public async Task<int> MarkRowsRevertedAsync(List<Guid> recordIds, string mode, string reason)
    {
        // An empty or null id list returns 0 with no update issued.
        if (recordIds == null || recordIds.Count == 0) return 0;

        // 截断 reason 至 500 字符，避免超长插入失败
        var safeReason = (reason ?? string.Empty).Length <= 500
            ? (reason ?? string.Empty)
            : reason!.Substring(0, 500);

        // One timestamp is shared by every row updated in this call; a null mode is stored as the
        // Auto name. Rows are matched by id alone, so an already reverted row gets its stamp, mode
        // and reason overwritten, and the return value is the affected row count.
        var now = DateTime.Now;
        return await Repo.Orm.Update<DataImportRecordEntity>()
            .Set(x => x.RevertedAt, now)
            .Set(x => x.RevertMode, mode ?? nameof(EnumRevertMode.Auto))
            .Set(x => x.RevertReason, safeReason)
            .Where(x => recordIds.Contains(x.Id))
            .ExecuteAffrowsAsync();
    }

    /// <summary>
    /// 判断文件是否已导入过（FileHash匹配）
    /// </summary>
    public Task<bool> HasFileImportedAsync(string fileHash)
    {
        // A blank hash reports not imported; otherwise a match on any row in any batch counts.
        if (string.IsNullOrWhiteSpace(fileHash)) return Task.FromResult(false);
        return Repo.AnyAsync(x => x.FileHash == fileHash);
    }
}
