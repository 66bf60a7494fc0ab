/*
 * Coordinates data import into target objects chosen by a target-type key, each served by a
 * provider from the registry. An upload is read into memory, hashed and parsed, or a source table
 * is queried, and either way a ParseResult comes back with a heuristic column-to-field mapping.
 * ExecuteAsync then hands the rows, mapping and strategy to the provider and writes one record per
 * row result, in chunks, under a new batch id. Those records drive batch history, the revert
 * preview and the revert itself, which deletes target rows by their ResultId. Mapping templates
 * are stored locally, listed from a cloud API, and exported or imported as JSON files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals.DataPort;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.AdminService;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort
{
    /// <summary>
    /// 数据导入总协调
    /// </summary>
    public class DataImportService
    {
        /// <summary>
        /// Resolves the provider for a target-type key; every field lookup, import, state check and
        /// delete goes through the provider it returns.
        /// </summary>
        private readonly DataPortProviderRegistry Registry;
        /// <summary>
        /// Reads and writes the per-row import records that make up a batch; used for the
        /// duplicate-file check, history queries and revert bookkeeping.
        /// </summary>
        private readonly DataImportRecordDal RecordDal;
        private readonly DataImportMappingTemplateDal TemplateDal;
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// 源数据 SQL 直查服务（用于「数据导入 → 获取数据源」）。
        /// </summary>
        private readonly DataSourceManagerService DataSourceManager;

        /// <summary>
        /// 云端模板集合 API。
        /// </summary>
        private readonly CloudImportTemplateApi CloudTemplateApi;

        /// <summary>
        /// Stores the six collaborators as given; no work happens until a method is called.
        /// </summary>
        public DataImportService(
            DataPortProviderRegistry registry,
            DataImportRecordDal recordDal,
            DataImportMappingTemplateDal templateDal,
            ICurrentUser currentUser,
            DataSourceManagerService dataSourceManager,
            CloudImportTemplateApi cloudTemplateApi)
        {
            Registry = registry;
            RecordDal = recordDal;
            TemplateDal = templateDal;
            CurrentUser = currentUser;
            DataSourceManager = dataSourceManager;
            CloudTemplateApi = cloudTemplateApi;
        }

        /// <summary>获取目标对象的可导入字段列表</summary>
        public List<ImportFieldMeta> GetFieldMetadata(string targetType)
        {
            // The same list seeds AutoMapColumns and supplies the field names used to probe an
            // imported template's mapping.
            return Registry.GetImportProvider(targetType).GetFieldMetadata();
        }

        /// <summary>行级筛选元数据（导入前可选条件）</summary>
        public List<ImportRowFilterMeta> GetRowFilters(string targetType)
        {
            return Registry.GetImportProvider(targetType).GetRowFilters();
        }

        /// <summary>构建并返回模板字节</summary>
        public byte[] BuildTemplate(string targetType)
        {
            var provider = Registry.GetImportProvider(targetType);
            // Both the sheet title and the columns come from the provider, so the template follows
            // the provider's field metadata.
            return ExcelHelper.BuildTemplate(provider.DisplayName, provider.GetFieldMetadata());
        }

        /// <summary>
        /// 解析 Excel 文件流 → ParseResult（不落库，纯内存计算）
        /// </summary>
        /// <param name="excelStream">上传的 Excel 文件流</param>
        /// <param name="targetType">目标对象类型</param>
        /// <param name="fileName">文件名（决定 .xls / .xlsx 格式）</param>
        /// <param name="ct">取消令牌</param>
        public async Task<ParseResult> ParseAsync(Stream excelStream, string targetType, string fileName = null, CancellationToken ct = default)
        {
            // 先把流读完，再算 hash
            using var ms = new MemoryStream();
            // The upload is buffered in full so that it can be read twice, once by the hash and
            // once by the parser.
            await excelStream.CopyToAsync(ms, ct);
            ms.Position = 0;
            long fileSize = ms.Length;
            // ExecuteAsync stores req.FileHash on every record of a batch, and
            // HasFileImportedAsync below looks this value up among those records.
            var fileHash = ComputeSha256(ms);
            // ComputeHash reads to the end of the stream, so without this rewind ParseExcel would
            // start at the end and see no data.
            ms.Position = 0;

            var (headers, rows) = ExcelHelper.ParseExcel(ms, fileName);

            var fields = Registry.GetImportProvider(targetType).GetFieldMetadata();
            // The suggested mapping is only returned to the caller; ExecuteAsync maps with
            // req.Mapping, not with this result.
            var autoMap = AutoMapColumns(headers, fields);

            // IsDuplicateFile only reports an earlier import with the same hash; nothing here
            // stops the same file from being imported again.
            return new ParseResult
            {
                Headers = headers,
                Rows = rows,
                FileHash = fileHash,
                FileSize = fileSize,
                IsDuplicateFile = await RecordDal.HasFileImportedAsync(fileHash),
                AutoMapping = autoMap
            };
        }

        /// <summary>启发式列名匹配（显示名 / 别名 / 字段名 大小写不敏感）</summary>
        private static FieldMapping AutoMapColumns(List<string> headers, List<ImportFieldMeta> fields)
        {
            // Builds a case-insensitive lookup from display names, aliases and field names to
            // field names, then walks the headers in order and gives each still-unmapped field the
            // first header that matches.
            var result = new FieldMapping();

            // 索引：别名 → fieldName
            var aliasIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in fields)
            {
                // Display names are written unconditionally, so a later field's display name takes
                // over an entry with the same text, while aliases and field names below never
                // replace an existing entry; on a clash a display name therefore wins.
                aliasIndex[f.DisplayName] = f.FieldName;
                if (f.Aliases != null)
                {
                    foreach (var alias in f.Aliases)
                    {
                        if (!aliasIndex.ContainsKey(alias))
                        {
                            aliasIndex[alias] = f.FieldName;
                        }
                    }
                }
                // A field's own name is added only when no earlier display name or alias already
                // uses that text.
                if (!aliasIndex.ContainsKey(f.FieldName))
                {
                    aliasIndex[f.FieldName] = f.FieldName;
                }
            }

            // 所有字段初始映射到 ""（忽略）
            foreach (var f in fields)
            {
                // Every field starts at the empty string, meaning unmapped; this also guarantees
                // that the TryGetValue below finds every field name the lookup can return.
                result.FieldToColumn[f.FieldName] = string.Empty;
            }

            // 列名匹配：去 '*' 后匹配
            foreach (var h in headers)
            {
                // Leading asterisks and spaces are removed before lookup, so a header such as
                // "*Customer Name" matches the display name "Customer Name".
                var trimmed = h.TrimStart('*', ' ').Trim();
                if (aliasIndex.TryGetValue(trimmed, out var fieldName))
                {
                    // Only an empty slot is filled, so when two headers resolve to the same field
                    // the leftmost one keeps it; headers that match nothing are simply ignored.
                    if (result.FieldToColumn.TryGetValue(fieldName, out var current) && string.IsNullOrEmpty(current))
                    {
                        result.FieldToColumn[fieldName] = h;  // 保留原始带 '*' 列名
                    }
                }
            }

            return result;
        }

        private static string ComputeSha256(Stream s)
        {
            // Rewinds before hashing so the result never depends on where the caller left the
            // stream.
            s.Position = 0;
            using var sha = SHA256.Create();
            // ToHexString yields uppercase, so the result is lowered: the 32 hash bytes become a
            // 64-character lowercase hex string.
            return Convert.ToHexString(sha.ComputeHash(s)).ToLowerInvariant();
        }

        /// <summary>
        /// 执行导入（落库 + 写批次记录）
        /// </summary>
        public async Task<ImportBatchResult> ExecuteAsync(ImportRequest req, IProgress<ImportProgress> progress = null, CancellationToken ct = default)
        {
            // Resolved outside the try, so a failed provider lookup propagates to the caller
            // instead of becoming a failed batch.
            var provider = Registry.GetImportProvider(req.TargetType);
            // A fresh id on every call ties all records of this run together; the preview, revert
            // and history queries look records up by it.
            var batchId = Guid.NewGuid().ToString();
            // Taken before the provider runs and stored as BatchStartTime on every record, while
            // CreationTime uses a second timestamp taken after the provider returns.
            var startTime = DateTime.Now;

            ImportBatchResult result;
            try
            {
                // The provider writes the target data and returns the row results; the BatchId it
                // sets, if any, is replaced with this run's id.
                result = await provider.ImportRowsAsync(req.Rows, req.Mapping, req.Strategy, req.RowFilters, progress, ct);
                result.BatchId = batchId;
            }
            catch (Exception ex)
            {
                // A provider exception does not propagate: every input row is reported as a
                // SystemError carrying the exception message, with row indexes counting from 2
                // (input row 0 becomes 2, row 1 becomes 3), so records are still written below.
                result = new ImportBatchResult
                {
                    BatchId = batchId,
                    Status = "Failed",
                    TotalCount = req.Rows.Count,
                    AbortReason = ex.Message,
                    Rows = req.Rows.Select((r, i) => new ImportRowResult
                    {
                        RowIndex = i + 2,
                        Status = ImportRowStatus.Failed,
                        RawData = r,
                        ErrorType = "SystemError",
                        ErrorMessage = ex.Message
                    }).ToList(),
                    FailedCount = req.Rows.Count
                };
            }

            // 批量落库：2000 行/批
            var creatorId = CurrentUser.Id?.ToString() ?? string.Empty;
            // Missing user values are stored as empty strings rather than null.
            var creatorName = CurrentUser.UserName ?? string.Empty;
            var tenantId = CurrentUser.TenantId ?? string.Empty;
            // One timestamp for the whole save, so all records of a batch share the same
            // CreationTime and LastModificationTime.
            var nowTime = DateTime.Now;
            var rows = result.Rows;
            const int chunkSize = 2000;

            // For 4500 rows the loop runs at offsets 0, 2000 and 4000, writes 2000, 2000 and 500
            // records and reports Done as 2000, 4000 and 4500; an empty result writes nothing and
            // reports no progress.
            for (int offset = 0; offset < rows.Count; offset += chunkSize)
            {
                var take = Math.Min(chunkSize, rows.Count - offset);
                var records = new List<DataImportRecordEntity>(take);
                for (int i = offset; i < offset + take; i++)
                {
                    var row = rows[i];
                    // Each record carries its row outcome plus the batch-wide request context, so
                    // any single record describes its batch; PreviewRevertBatchAsync reads
                    // TargetType from the first record it gets.
                    records.Add(new DataImportRecordEntity
                    {
                        TenantId = tenantId,
                        CreatorId = creatorId,
                        CreatorName = creatorName,
                        CreationTime = nowTime,
                        LastModifierId = creatorId,
                        LastModificationTime = nowTime,
                        BatchId = batchId,
                        RowIndex = row.RowIndex,
                        // 行级状态枚举转字符串写库
                        Status = row.Status.ToString(),
                        // 成功行不保存原始数据
                        RawDataJson = row.Status == ImportRowStatus.Success ? string.Empty : SafeSerialize(row.RawData),
                        ResultId = row.ResultId ?? string.Empty,
                        ErrorType = row.ErrorType ?? string.Empty,
                        ErrorMessage = row.ErrorMessage ?? string.Empty,
                        TargetType = req.TargetType,
                        FileName = req.FileName,
                        FileSize = req.FileSize,
                        FileHash = req.FileHash,
                        ConflictStrategy = req.Strategy.ToString(),
                        BatchStartTime = startTime,
                        MappingTemplateId = req.TemplateId?.ToString() ?? string.Empty,
                        // 空值兜底
                        SourceType = string.IsNullOrEmpty(req.SourceType) ? "File" : req.SourceType,
                        DataSourceId = req.DataSourceId?.ToString() ?? string.Empty,
                        DataSourceSql = TruncateSql(req.DataSourceSql, 2000)
                    });
                }
                // Each chunk is a separate insert; an exception here leaves the method, skipping
                // the remaining chunks, the template bump and the return.
                await RecordDal.InsertBatchAsync(records);
                // 报告的 Done 不超过 rows.Count
                progress?.Report(new ImportProgress
                {
                    Done = Math.Min(offset + chunkSize, rows.Count),
                    Total = rows.Count,
                    Phase = "保存明细中"
                });
            }

            // 明细已落库，释放 RawData 内存
            foreach (var r in rows) r.RawData = null;

            // 使用了模板 → 模板使用次数 +1
            if (req.TemplateId.HasValue && req.TemplateId.Value != Guid.Empty)
            {
                // Runs after the records are saved and regardless of the batch status, so a failed
                // import still counts as a use of the template.
                await TemplateDal.BumpUseCountAsync(req.TemplateId.Value);
            }

            // 导入完成后强制回收并压缩 LOH
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            // The compaction mode reverts to default after the next full collection, so the
            // setting above applies to this forced, blocking, compacting generation-2 collection,
            // which runs at the end of every import.
            GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);

            // The returned row results already have RawData cleared.
            return result;
        }

        /// <summary>
        /// A row whose data cannot be serialized is stored as an empty JSON object instead of
        /// failing the save.
        /// </summary>
        private static string SafeSerialize(Dictionary<string, string> data)
        {
            try { return Newtonsoft.Json.JsonConvert.SerializeObject(data); }
            catch { return "{}"; }
        }

        /// <summary>超长 SQL 截断</summary>
        private static string TruncateSql(string sql, int max)
        {
            // With max 2000, a 2500-character query keeps its first 2000 characters; null and
            // empty both become the empty string.
            if (string.IsNullOrEmpty(sql)) return string.Empty;
            return sql.Length <= max ? sql : sql.Substring(0, max);
        }

        #region 源数据库 SQL 直查导入

        /// <summary>
        /// 直接从已配置数据源的「源数据表」拉一份数据，返回与 <see cref="ParseAsync"/> 同形的 ParseResult。
        /// <para>约定</para>
        /// <para>· 走 <see cref="DataSourceManagerService.RunSelectAllAsync"/>；</para>
        /// <para>· 与 Excel 解析后形态统一，下游 ExecuteAsync / Mapping / Strategy / BatchResult 不用改；</para>
        /// <para>· 自动按列名 启发式匹配 目标对象的字段映射；</para>
        /// <para>· 返回 FileHash = "" + FileSize = 0 + IsDuplicateFile = false。</para>
        /// </summary>
        public async Task<ParseResult> ParseFromTableAsync(string targetType, Guid dataSourceId, string tableName, int maxRows = 500_000, CancellationToken ct = default)
        {
            // The three checks run before any query, so a bad target, an empty data-source id or a
            // blank table name never reaches the source database.
            if (!Registry.HasImportProvider(targetType))
            {
                throw new InvalidOperationException($"不支持的导入对象: {targetType}");
            }
            if (dataSourceId == Guid.Empty)
            {
                throw new InvalidOperationException("未选择数据源");
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new InvalidOperationException("未选择源数据表");
            }

            // maxRows is handed to RunSelectAllAsync unchanged; the Truncated flag and message it
            // returns are passed through to the caller below.
            var queryResult = await DataSourceManager.RunSelectAllAsync(dataSourceId, tableName, maxRows, ct);

            var fields = Registry.GetImportProvider(targetType).GetFieldMetadata();
            // Table column names go through the same heuristic as Excel headers, so a column named
            // like a field's display name, alias or field name is mapped automatically.
            var autoMap = AutoMapColumns(queryResult.Headers, fields);

            // ColumnComments falls back to an empty case-insensitive dictionary, so callers never
            // receive null for it.
            return new ParseResult
            {
                Headers = queryResult.Headers,
                Rows = queryResult.Rows,
                FileHash = string.Empty,
                FileSize = 0,
                IsDuplicateFile = false,
                AutoMapping = autoMap,
                // 透传截断标记 / 列注释
                Truncated = queryResult.Truncated,
                TruncatedMessage = queryResult.TruncatedMessage,
                ColumnComments = queryResult.ColumnComments ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };
        }

        #endregion

        #region 撤销批次

        /// <summary>
        /// 撤销前预检：
        /// 1. 拉本批次仍有效的成功行的 ResultId
        /// 2. 调 Provider.CheckRowsAsync 反查目标表，得到「未改动 / 已改动 / 已不存在」状态
        /// 3. 返回预检报告 + 候选行明细，供前端展示
        /// </summary>
        public async Task<RevertBatchPreviewDto> PreviewRevertBatchAsync(string batchId)
        {
            if (string.IsNullOrWhiteSpace(batchId))
            {
                throw new InvalidOperationException("批次 Id 不能为空");
            }

            // Loads the batch's records; the first one supplies TargetType, which ExecuteAsync
            // writes identically on every record of a batch.
            var allRows = await RecordDal.GetBatchRowsAsync(batchId, null);
            if (allRows == null || allRows.Count == 0)
            {
                throw new InvalidOperationException($"批次不存在或无权访问 (BatchId={batchId})");
            }
            var targetType = allRows[0].TargetType;

            // Candidates are the successful rows the DAL still counts as active; only these enter
            // the state check and can be reverted.
            var activeRows = await RecordDal.GetActiveSuccessRowsByBatchAsync(batchId);

            // Overwritten rows are counted but never become candidates; the revert message reports
            // them as unable to roll back.
            var overwriteCount = allRows.Count(r => r.Status == "Overwritten");

            var preview = new RevertBatchPreviewDto
            {
                BatchId = batchId,
                TargetType = targetType,
                CandidateCount = activeRows.Count,
                OverwriteCount = overwriteCount
            };

            // With no candidates the preview returns here with zero state counts, so a batch whose
            // provider is no longer registered can still be previewed.
            if (activeRows.Count == 0)
            {
                return preview;
            }

            if (!Registry.HasImportProvider(targetType))
            {
                throw new InvalidOperationException($"未找到 TargetType={targetType} 的 Provider，无法预检");
            }

            var provider = Registry.GetImportProvider(targetType);
            var ids = activeRows.Select(r => r.ResultId).ToList();
            // The provider reports a state per ResultId; ToDictionary throws if it returns the
            // same ResultId twice.
            var checkResults = await provider.CheckRowsAsync(ids);
            var checkDict = checkResults.ToDictionary(c => c.ResultId);

            foreach (var row in activeRows)
            {
                // A ResultId missing from the provider's answer counts as Orphan. A state other
                // than Unchanged, Changed or Orphan still gets a row but adds to none of the three
                // counters.
                var state = checkDict.TryGetValue(row.ResultId, out var c)
                    ? c.State
                    : "Orphan";
                switch (state)
                {
                    case "Unchanged": preview.UnchangedCount++; break;
                    case "Changed": preview.ChangedCount++; break;
                    case "Orphan": preview.OrphanCount++; break;
                }
                // Both timestamps are null for a row the provider did not report.
                preview.Rows.Add(new RevertBatchPreviewRow
                {
                    RecordId = row.Id,
                    RowIndex = row.RowIndex,
                    ResultId = row.ResultId,
                    State = state,
                    CreationTime = checkDict.TryGetValue(row.ResultId, out var ck1) ? ck1.CreationTime : null,
                    LastModificationTime = checkDict.TryGetValue(row.ResultId, out var ck2) ? ck2.LastModificationTime : null
                });
            }

            return preview;
        }

        /// <summary>
        /// 执行批次撤销。逐行校验并物理删除。
        /// 跳过 Changed 行（除非强制模式）、覆盖行；Orphan 行（目标表已不存在）只标记不删除。
        /// </summary>
        public async Task<RevertBatchResult> RevertBatchAsync(RevertBatchParam param)
        {
            if (param == null) throw new ArgumentNullException(nameof(param));
            if (string.IsNullOrWhiteSpace(param.BatchId))
            {
                throw new InvalidOperationException("批次 Id 不能为空");
            }

            // Any mode other than Manual, empty or unknown included, behaves like Auto in the
            // filters below.
            var mode = string.IsNullOrEmpty(param.Mode) ? "Auto" : param.Mode;

            // Recomputed on every call, so the decision uses the target table's state at the
            // moment of the revert.
            var preview = await PreviewRevertBatchAsync(param.BatchId);

            var result = new RevertBatchResult
            {
                SkippedOverwriteCount = preview.OverwriteCount
            };

            if (preview.CandidateCount == 0)
            {
                result.Message = "本批次无可撤销的成功行";
                return result;
            }

            // 按模式归类要处理的行：Unchanged / Orphan 两种模式都处理，强制模式额外处理已修改行
            var rowsToProcess = preview.Rows
                .Where(r => r.State == "Unchanged"
                    || r.State == "Orphan"
                    || (r.State == "Changed" && mode == "Manual"))
                .ToList();

            // Example: 6 Unchanged, 3 Changed and 1 Orphan candidates give 7 rows to process and 3
            // skipped in Auto, but 10 to process and none skipped in Manual.
            result.SkippedChangedCount = preview.Rows.Count(r => r.State == "Changed" && mode != "Manual");
            result.OrphanCount = preview.Rows.Count(r => r.State == "Orphan");

            // Reached when every candidate is Changed in Auto mode, or carries a state no filter
            // accepts; nothing is deleted or marked.
            if (rowsToProcess.Count == 0)
            {
                result.Message = $"无可删除行（{preview.ChangedCount} 行已被改动，请用强制模式）";
                return result;
            }

            // 执行 Provider 物理删除
            var resultIds = rowsToProcess
                .Where(r => r.State != "Orphan")  // 已不存在的行不需物理删除
                .Select(r => r.ResultId)
                .ToList();

            // Continuing the example, Auto sends the 6 Unchanged ids and Manual the 9 non-orphan
            // ids; deleted is the count the provider returns.
            int deleted = 0;
            if (resultIds.Count > 0)
            {
                var provider = Registry.GetImportProvider(preview.TargetType);
                try
                {
                    // A delete failure is rethrown with the original as inner exception before any
                    // record is marked, so the records stay unmarked.
                    deleted = await provider.PhysicalDeleteByIdsAsync(resultIds);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"物理删除失败（可能因数据已被其他单据引用）：{ex.Message}", ex);
                }
            }
            result.DeletedCount = deleted;

            // 标记 record 行已撤销
            var recordIds = rowsToProcess.Select(r => r.RecordId).ToList();
            // Marks every processed record, orphans included, with the mode and the caller's
            // reason; this runs only after the deletion returned.
            await RecordDal.MarkRowsRevertedAsync(recordIds, mode, param.Reason);

            result.Message = mode == "Manual"
                ? $"撤销完成（强制模式）：删除 {deleted} 行 / 失踪 {result.OrphanCount} 行 / 跳过 {result.SkippedOverwriteCount} 覆盖行"
                : $"撤销完成：删除 {deleted} 行未改动数据 / 跳过 {result.SkippedChangedCount} 已修改行 / {result.OrphanCount} 行已不存在 / {result.SkippedOverwriteCount} 覆盖行无法回滚";
            return result;
        }

        #endregion

        #region 批次历史 / 增量导入页查询

        /// <summary>
        /// Thin pass-throughs to the record and template stores; paging and filtering happen there.
        /// </summary>
        public Task<(List<DataImportBatchSummaryDto> Items, long Total)> GetBatchListAsync(string targetType, string keyword, DateTime? startDate, DateTime? endDate, int pageIndex, int pageSize)
            => RecordDal.GetBatchListAsync(targetType, keyword, startDate, endDate, pageIndex, pageSize);

        public Task<List<DataImportRecordDto>> GetBatchRowsAsync(string batchId, string statusFilter)
            => RecordDal.GetBatchRowsAsync(batchId, statusFilter);

        public Task<DataImportBatchSummaryDto> GetBatchSummaryAsync(string batchId)
            => RecordDal.GetBatchSummaryAsync(batchId);

        public Task<List<DataImportMappingTemplateDto>> GetTemplatesAsync(string targetType)
            => TemplateDal.GetByTargetAsync(targetType);

        /// <summary>
        /// 拉取导入模板集合（本地 DB）。
        /// </summary>
        public async Task<List<DataImportMappingTemplateDto>> GetImportTemplatesAsync(string targetType)
        {
            // Returns the same data as GetTemplatesAsync.
            return await TemplateDal.GetByTargetAsync(targetType);
        }

        /// <summary>
        /// 拉取云端模板集合。
        /// </summary>
        public async Task<List<DataImportMappingTemplateDto>> GetCloudTemplatesAsync(string targetType)
        {
            // Cloud entries are reshaped into the local DTO and flagged IsCloud, never default and
            // with a zero use count; nothing is written locally.
            var items = await CloudTemplateApi.GetTemplatesAsync(targetType);
            // An Id that does not parse as a Guid gets a new random one on every call, so such a
            // template's id differs between two listings.
            return items.Select(c => new DataImportMappingTemplateDto
            {
                Id = Guid.TryParse(c.Id, out var g) ? g : Guid.NewGuid(),
                TemplateName = c.TemplateName ?? string.Empty,
                TargetType = c.TargetType ?? string.Empty,
                MappingJson = c.MappingJson ?? string.Empty,
                Remark = c.Remark ?? string.Empty,
                IsDefault = false,
                IsCloud = true,
                UseCount = 0,
                CreatorName = "云端模板"
            }).ToList();
        }

        /// <summary>
        /// SaveAsync returns the template's id; ImportTemplateAsync returns that value as the new
        /// template's id.
        /// </summary>
        public Task<Guid> SaveTemplateAsync(DataImportMappingTemplateDto input)
            => TemplateDal.SaveAsync(input);

        public Task<int> DeleteTemplateAsync(Guid id)
            => TemplateDal.DeleteAsync(id);

        /// <summary>导出模板为 JSON 字节流（可发到其他实例导入）</summary>
        public async Task<(byte[] Bytes, string FileName)?> ExportTemplateAsync(Guid templateId)
        {
            // Returns null for an unknown id, so the caller can tell a missing template from an
            // export.
            var t = await TemplateDal.GetByIdAsync(templateId);
            if (t == null) return null;

            // Kind is the marker ImportTemplateAsync requires; Version and ExportTime are written
            // but not checked on import.
            var payload = new TemplateExportPayload
            {
                Kind = "qwx_data_import_mapping_template",
                Version = 1,
                ExportTime = DateTime.Now,
                TemplateName = t.TemplateName,
                TargetType = t.TargetType,
                MappingJson = t.MappingJson,
                Remark = t.Remark,
                IsDefault = t.IsDefault
            };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.Indented);
            // Encoding.UTF8.GetBytes emits no byte-order mark, so the file starts directly with
            // the JSON.
            var bytes = System.Text.Encoding.UTF8.GetBytes(json);
            var safeName = SanitizeFileName(t.TemplateName);
            // The name carries a timestamp to the second, so repeated exports of one template get
            // distinct file names.
            var fileName = $"映射模板-{safeName}-{DateTime.Now:yyyyMMdd-HHmmss}.json";
            return (bytes, fileName);
        }

        /// <summary>
        /// 从 JSON 流导入模板。
        /// 校验 kind / 必填字段 / TargetType 是否已注册；
        /// 名称冲突时自动添加「（导入 时间）」后缀（不覆盖本地已有模板）。
        /// 返回新建的模板 Id。
        /// </summary>
        public async Task<Guid> ImportTemplateAsync(Stream jsonStream)
        {
            // Disposing the StreamReader at the end of this method also closes the caller's
            // stream.
            using var reader = new StreamReader(jsonStream, System.Text.Encoding.UTF8);
            var json = await reader.ReadToEndAsync();

            TemplateExportPayload payload;
            try
            {
                payload = Newtonsoft.Json.JsonConvert.DeserializeObject<TemplateExportPayload>(json);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("模板文件 JSON 解析失败：" + ex.Message);
            }
            // Checks run in this order and the first failure throws; TargetType must have a
            // registered provider before the mapping is probed, because the probe needs that
            // provider's field names.
            if (payload == null) throw new InvalidOperationException("模板文件内容为空");
            if (payload.Kind != "qwx_data_import_mapping_template")
                throw new InvalidOperationException($"模板文件类型不匹配（kind={payload.Kind}）");
            if (string.IsNullOrWhiteSpace(payload.TemplateName))
                throw new InvalidOperationException("模板名称为空");
            if (string.IsNullOrWhiteSpace(payload.TargetType))
                throw new InvalidOperationException("模板 TargetType 为空");
            if (!Registry.HasImportProvider(payload.TargetType))
                throw new InvalidOperationException($"不支持的 TargetType: {payload.TargetType}");
            if (string.IsNullOrWhiteSpace(payload.MappingJson))
                throw new InvalidOperationException("模板映射内容为空");

            // MappingJson 校验为合法 JSON 字典
            try
            {
                // The mapping must read as a mapping in either format GetFullMapping knows (the flat
                // field-to-column dictionary or the fieldToColumn/fieldDefaults object the wizard
                // saves). Malformed JSON and a non-object are reported as a format error.
                var probe = new DataImportMappingTemplateDto { MappingJson = payload.MappingJson }
                    .GetFullMapping(GetFieldMetadata(payload.TargetType).Select(f => f.FieldName).ToList());
                if (probe == null) throw new InvalidOperationException("映射 JSON 不是字典");
            }
            catch (Exception ex)
            {
                // The null-probe exception is thrown inside the try, so it also lands here and
                // gets the format-error prefix.
                throw new InvalidOperationException("映射 JSON 格式错误：" + ex.Message);
            }

            // 名称去重：已存在则追加后缀
            var existed = await TemplateDal.GetByTargetAsync(payload.TargetType);
            var name = payload.TemplateName.Trim();
            if (existed.Any(x => string.Equals(x.TemplateName, name, StringComparison.OrdinalIgnoreCase)))
            {
                name = $"{name}（导入 {DateTime.Now:MM-dd HH:mm}）";
            }

            // The DTO is built without an Id; the payload's IsDefault, Version and ExportTime are
            // not carried over.
            var input = new DataImportMappingTemplateDto
            {
                TemplateName = name,
                TargetType = payload.TargetType,
                MappingJson = payload.MappingJson,
                Remark = string.IsNullOrEmpty(payload.Remark) ? "（从文件导入）" : payload.Remark,
                IsDefault = false  // 导入的模板不自动设为默认
            };
            return await TemplateDal.SaveAsync(input);
        }

        private static string SanitizeFileName(string name)
        {
            // Every character the platform rejects in file names becomes '_'; a null or empty name
            // becomes "template".
            if (string.IsNullOrEmpty(name)) return "template";
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        /// <summary>导入模板 JSON 导出格式（写死 kind / version 做校验）</summary>
        public class TemplateExportPayload
        {
            /// <summary>固定值 qwx_data_import_mapping_template，用于识别文件类型</summary>
            public string Kind { get; set; } = string.Empty;

            /// <summary>格式版本（当前为 1）</summary>
            public int Version { get; set; }

            /// <summary>
            /// ImportTemplateAsync copies only TemplateName, TargetType, MappingJson and Remark
            /// from these into a new template.
            /// </summary>
            public DateTime ExportTime { get; set; }
            public string TemplateName { get; set; } = string.Empty;
            public string TargetType { get; set; } = string.Empty;
            public string MappingJson { get; set; } = string.Empty;
            public string Remark { get; set; } = string.Empty;
            public bool IsDefault { get; set; }
        }

        #endregion

        #region 中间类型

        /// <summary>
        /// Shared result of the Excel and table paths, so mapping and execution need not know where
        /// the rows came from; each row is a dictionary keyed by column name.
        /// </summary>
        public class ParseResult
        {
            public List<string> Headers { get; set; } = new();
            public List<Dictionary<string, string>> Rows { get; set; } = new();
            public string FileHash { get; set; } = string.Empty;
            /// <summary>
            /// Zero, with an empty hash, marks a table read.
            /// </summary>
            public long FileSize { get; set; }
            public bool IsDuplicateFile { get; set; }
            public FieldMapping AutoMapping { get; set; } = new();

            /// <summary>源库 SQL 查询是否被截断</summary>
            public bool Truncated { get; set; }

            /// <summary>截断提示</summary>
            public string TruncatedMessage { get; set; } = string.Empty;

            /// <summary>列注释（列名 → 注释），用于前端 tooltip 显示语义</summary>
            public Dictionary<string, string> ColumnComments { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Everything ExecuteAsync needs: Rows, Mapping, Strategy and RowFilters go to the
        /// provider, and the remaining values are copied onto every record of the batch.
        /// </summary>
        public class ImportRequest
        {
            public string TargetType { get; set; } = string.Empty;
            public string FileName { get; set; } = string.Empty;
            public long FileSize { get; set; }
            public string FileHash { get; set; } = string.Empty;
            public List<string> Headers { get; set; } = new();
            public List<Dictionary<string, string>> Rows { get; set; } = new();
            public FieldMapping Mapping { get; set; } = new();
            public ImportConflictStrategy Strategy { get; set; }
            /// <summary>
            /// Keys are compared without case; the dictionary is handed to the provider as is.
            /// </summary>
            public Dictionary<string, bool> RowFilters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Null or Guid.Empty means no template: no use count is bumped and the record stores
            /// an empty id.
            /// </summary>
            public Guid? TemplateId { get; set; }

            // 数据源信息（写入 DataImportRecordEntity）
            public string SourceType { get; set; } = "File"; // File / DataSource
            /// <summary>
            /// Stored as text on each record, empty when null; DataSourceSql is cut to its first
            /// 2000 characters there.
            /// </summary>
            public Guid? DataSourceId { get; set; }
            public string DataSourceSql { get; set; } = string.Empty;
        }

        #endregion
    }
}
