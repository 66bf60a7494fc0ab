/*
 * Imports rows of column-mapped spreadsheet data into entities of one type, and can later check or
 * undo those imports by their result ids. ImportRowsAsync first parses every row in memory into
 * either an entity or a Failed result. Under Overwrite it then handles rows one at a time, looking
 * up each business key and updating or inserting. Under Skip and Abort it preloads existing keys
 * in OR-combined batches, sorts rows into skipped, duplicate or insertable, and inserts in chunks
 * with a per-row retry. Subclasses supply the field metadata, the key filter expression and
 * optional hooks. Every branch ends in Recount, which derives the counts and status from
 * result.Rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Dals.DataPort
{
    /// <summary>
    /// 导入 Provider 抽象基类（框架核心）。
    /// TEntity 要求 BaseEntity。
    /// </summary>
    public abstract class DataImportProviderBase<TEntity> : IDataImportProvider
        where TEntity : BaseEntity, new()
    {
        /// <summary>泛型 repo，注入即可。</summary>
        protected readonly IRepositoryBase<TEntity> Repo;

        protected DataImportProviderBase(IRepositoryBase<TEntity> repo)
        {
            // Fails at construction, so every later use of Repo can assume a non-null repository.
            Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        }

        // ---- 子类必须声明 ----
        public abstract string TargetType { get; }
        /// <summary>
        /// Subclass identity and permission strings; nothing in this class reads them.
        /// </summary>
        public abstract string DisplayName { get; }
        public abstract string ImportPermissionCode { get; }
        public abstract string ExportPermissionCode { get; }

        /// <summary>字段元数据清单。
        /// 通用引擎依赖 ImportFieldMeta.IsBusinessKey 判定是否参与业务键比对。</summary>
        public abstract List<ImportFieldMeta> GetFieldMetadata();

        /// <summary>子类必须实现，把一条候选 Entity 转换为"业务键近似表达式"（通用排重用）。</summary>
        protected abstract Expression<Func<TEntity, bool>> BuildBusinessKeyFilter(TEntity candidate);

        /// <summary>行过滤开关清单（默认无）。</summary>
        public virtual List<ImportRowFilterMeta> GetRowFilters()
        {
            // A new empty list on each call, so by default no row filter switches are offered.
            return new List<ImportRowFilterMeta>();
        }

        /// <summary>
        /// 业务过滤钩子：写入前每行调用。返回非 null 表示跳过。开关由 rowFilters 字典注入。
        /// </summary>
        protected virtual string GetFilterSkipReason(
            TEntity entity,
            FieldMapping mapping,
            Dictionary<string, bool> rowFilters)
        {
            // The default never skips a row; subclasses return a reason string to mark a row
            // Skipped with ErrorType BusinessRule.
            return null;
        }

        protected static bool IsFilterEnabled(Dictionary<string, bool> rowFilters, string key)
        {
            // A null dictionary or a missing key counts as switched off, so a subclass only sees
            // true when the caller explicitly enabled that key.
            return rowFilters != null && rowFilters.TryGetValue(key, out var enabled) && enabled;
        }

        /// <summary>业务键为空判定钩子：返回 true 时该行不参与业务键判重与已有记录查找。
        /// 由子类按自身主键语义判定。</summary>
        protected virtual bool IsBusinessKeyEmpty(TEntity candidate) => false;

        /// <summary>Excel 行 → Entity 解析成功后的子类钩子（默认空操作）。
        /// 抛 CellParseException 则该行整体 Failed。</summary>
        protected virtual void PostParseHook(TEntity entity, Dictionary<string, string> rawRow) { }

        /// <summary>自动生成字段的值生成器（默认不支持，子类按需重写）。
        /// 参数 fieldName：字段名（与 FieldMapping.FieldToColumn 语义一致）；
        /// 参数 reservedInBatch：本批次内已生成的值。
        /// 返回值必须非空，会被写入 Entity 对应属性。</summary>
        protected virtual string GenerateBusinessKey(string fieldName, HashSet<string> reservedInBatch)
            => throw new NotSupportedException($"Provider {GetType().Name} 未实现字段「{fieldName}」的自动生成规则，请在 Provider 中重写 GenerateBusinessKey");

        public virtual async Task<ImportBatchResult> ImportRowsAsync(
            List<Dictionary<string, string>> mappedRows,
            FieldMapping mapping,
            ImportConflictStrategy strategy,
            Dictionary<string, bool> rowFilters = null,
            IProgress<ImportProgress> progress = null,
            CancellationToken ct = default)
        {
            // Field metadata is fetched once per batch; fieldByName is case-insensitive, so
            // mapping keys like "code" match a field named "Code".
            var fields = GetFieldMetadata();
            var fieldByName = fields.ToDictionary(f => f.FieldName, f => f, StringComparer.OrdinalIgnoreCase);
            var bizKeyFields = fields.Where(f => f.IsBusinessKey).ToList();
            // The business-key fields keep their metadata order, and ComputeBusinessKey relies on
            // that order to build the same key for file rows and loaded rows.
            var propMap = GetPropMap(typeof(TEntity));
            var total = mappedRows.Count;

            // "Processing" is only a placeholder; Recount or the abort branch always overwrites it
            // before the method returns.
            var result = new ImportBatchResult { Status = "Processing", TotalCount = total };

            // 自动生成字段的批次内已生成值集
            var autoGenReserved = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            // Pre-creates one shared set per field mapped to the auto-generate marker, so every
            // row in this batch sees the values generated for earlier rows.
            foreach (var kv in mapping.FieldToColumn)
            {
                if (string.Equals(kv.Value, "$$AUTO_GENERATE$$", StringComparison.Ordinal))
                    autoGenReserved[kv.Key] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            // ============================================================
            // 解析 + 校验阶段：Excel 行 → Entity（纯内存）。每 2048 行回报一次进度。
            // rowIndex: 1 = 表头, 2 起为数据行
            // ============================================================
            var parsed = new List<(int rowIndex, Dictionary<string, string> raw, TEntity entity, ImportRowResult preFail)>(total);
            // Starts at 2 because row 1 is the header; e.g. the third entry of mappedRows gets
            // rowIndex 4.
            int rowIndex = 2;
            int scanned = 0;
            foreach (var row in mappedRows)
            {
                // Cancellation is checked outside the try, so it propagates out of the method
                // instead of turning into a Failed row.
                ct.ThrowIfCancellationRequested();
                try
                {
                    // A CellParseException from ParseRow or PostParseHook keeps its own ErrorType;
                    // any other exception is recorded as SystemError. Either way the row keeps its
                    // slot in parsed with a null entity.
                    var entity = ParseRow(row, mapping, fields, fieldByName, autoGenReserved);
                    PostParseHook(entity, row); // 子类拓展钩子（异常 → 整行 Failed）
                    parsed.Add((rowIndex, row, entity, null));
                }
                catch (CellParseException cex)
                {
                    parsed.Add((rowIndex, row, null, new ImportRowResult
                    {
                        RowIndex = rowIndex, Status = ImportRowStatus.Failed, RawData = row,
                        ErrorType = cex.ErrorType, ErrorMessage = cex.Message
                    }));
                }
                catch (Exception ex)
                {
                    parsed.Add((rowIndex, row, null, new ImportRowResult
                    {
                        RowIndex = rowIndex, Status = ImportRowStatus.Failed, RawData = row,
                        ErrorType = "SystemError", ErrorMessage = ex.Message
                    }));
                }
                rowIndex++;
                // Subtraction binds tighter than &, so this is scanned & 2047 and reports at 2048,
                // 4096 and so on. A final partial block of fewer than 2048 rows is not reported
                // here.
                if ((++scanned & ProgressEveryRows - 1) == 0)
                    progress?.Report(new ImportProgress { Done = scanned, Total = total, Phase = "校验中" });
            }

            // ============================================================
            // 覆盖分支：逐行 FirstAsync + Update/Insert
            // ============================================================
            if (strategy == ImportConflictStrategy.Overwrite)
            {
                // Overwrite takes its own per-row path and never uses the preload or in-file
                // duplicate set below.
                await ImportRowsOverwritePerRowAsync(parsed, result, mapping, rowFilters, progress, total, ct).ConfigureAwait(false);
                Recount(result);
                return result;
            }

            // ============================================================
            // Skip/Abort 分支：
            //   1) 过滤掉预解析失败的行
            //   2) 用候选实体批量预加载"预存在业务键集合"
            //   3) 按候选顺序将每行分类为 Skip / Abort / Duplicate / Success
            //   4) 批量 Insert 可入库的
            // ============================================================
            progress?.Report(new ImportProgress { Done = 0, Total = total, Phase = "去重中" });

            // Only parsed rows with a non-empty key are queried. Rows that the filter hook drops
            // later are still part of this preload.
            var candidates = parsed
                .Where(p => p.entity != null && !IsBusinessKeyEmpty(p.entity))
                .Select(p => p.entity)
                .ToList();
            // The preloaded set holds keys recomputed from stored records, so membership is
            // decided by ComputeBusinessKey rather than by the shape of the filter expression.
            var preExisting = await PreloadExistingKeysAsync(candidates, bizKeyFields, propMap, ct).ConfigureAwait(false);

            // Keys seen so far in this file; HashSet.Add returns false on the second occurrence of
            // a key.
            var batches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var toInsert = new List<(int rowIndex, Dictionary<string, string> raw, TEntity entity)>();
            var abortTriggered = false;
            var abortRowIndex = 0;

            foreach (var p in parsed)
            {
                // Rows that failed parsing are carried over unchanged and never reach the filter
                // or the key checks.
                if (p.preFail != null) { result.Rows.Add(p.preFail); continue; }

                var e = p.entity;
                // 业务规则过滤（如仅导入有效数据）：优先于业务键判重，保证统计口径和错误语义确定
                string filterReason = GetFilterSkipReason(e, mapping, rowFilters);
                if (filterReason != null)
                {
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Skipped, RawData = p.raw,
                        ErrorType = "BusinessRule", ErrorMessage = filterReason,
                    });
                    continue;
                }

                // 业务键为空时不参与判重，直接入库
                bool keyEmpty = IsBusinessKeyEmpty(e);
                string key = keyEmpty ? string.Empty : ComputeBusinessKey(e, bizKeyFields, propMap);
                // Under Skip this row is simply reported as a duplicate. Under Abort only the
                // first hit's row index is kept, and classification continues so the loop
                // finishes.
                if (!keyEmpty && preExisting.Contains(key))
                {
                    if (strategy == ImportConflictStrategy.Abort && !abortTriggered)
                    {
                        abortTriggered = true;
                        abortRowIndex = p.rowIndex;
                        // 记录本行；循环结束后统一回填成 Skipped
                    }
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Skipped, RawData = p.raw,
                        ErrorType = "Duplicate", ErrorMessage = "业务键已存在，已按策略跳过"
                    });
                    continue;
                }

                // 文件内业务键重复：同一文件里相同业务键出现两次，只入库第一条；
                // 后续重复项在 result 里标 Duplicate/Skipped
                if (!keyEmpty && !batches.Add(key))
                {
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Skipped, RawData = p.raw,
                        ErrorType = "Duplicate", ErrorMessage = "本次文件内业务键重复，已跳过后出现的行"
                    });
                    continue;
                }

                // Rows with an empty key bypass both duplicate checks and are always queued for
                // insert.
                toInsert.Add((p.rowIndex, p.raw, e));
            }

            // Nothing has been written yet at this point, so aborting only rewrites the report.
            if (strategy == ImportConflictStrategy.Abort && abortTriggered)
            {
                result.Status = "Aborted";
                result.AbortReason = $"第 {abortRowIndex} 行业务键已存在，按【整批中止】策略放弃所有数据";
                // Rebuilds Rows from scratch. Every row that parsed, including ones skipped by the
                // filter or queued for insert, is reported as Skipped Duplicate with the abort
                // reason; parse failures stay as they were.
                result.Rows.Clear();
                foreach (var p in parsed)
                {
                    if (p.preFail != null) { result.Rows.Add(p.preFail); continue; }
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Skipped, RawData = p.raw,
                        ErrorType = "Duplicate", ErrorMessage = "整批中止：" + result.AbortReason
                    });
                }
                Recount(result);
                return result;
            }

            // 批量 Insert：chunk 优先整体入库；若 chunk 失败，降级单条 Insert 并写进 result.Rows
            parsed.Clear();
            parsed.TrimExcess();
            // Example: total 1000 with 200 rows already classified gives toInsert 800 and a
            // starting Done of 200.
            int settled = total - toInsert.Count; // 预失败/跳过/Duplicate 行已归类
            progress?.Report(new ImportProgress { Done = settled, Total = total, Phase = "写入中" });
            // With the default InsertChunkSize of 500, 1234 rows go in chunks of 500, 500 and 234.
            // Inserted rows are appended after all rows classified earlier, so Rows is not in row
            // order.
            for (int i = 0; i < toInsert.Count; i += InsertChunkSize)
            {
                ct.ThrowIfCancellationRequested();
                var slice = toInsert.GetRange(i, Math.Min(InsertChunkSize, toInsert.Count - i));
                try
                {
                    // One call for the whole chunk. On success every row in the slice is reported
                    // Success, with its id taken from GetEntityId.
                    await Repo.InsertRangeAsync(slice.Select(s => s.entity).ToList()).ConfigureAwait(false);
                    foreach (var s in slice)
                        result.Rows.Add(new ImportRowResult
                        {
                            RowIndex = s.rowIndex, Status = ImportRowStatus.Success, RawData = s.raw,
                            ResultId = GetEntityId(s.entity)
                        });
                }
                catch (Exception)
                {
                    // 降级单条落库：整 chunk 失败时不能丢弃整批候选行——
                    // 逐行重试，真正失败的写 result.Rows 并附具体异常
                    foreach (var s in slice)
                    {
                        try
                        {
                            // Each row is retried alone, so one bad row only fails itself and the
                            // rest of the chunk can still be written.
                            await Repo.InsertAsync(s.entity).ConfigureAwait(false);
                            result.Rows.Add(new ImportRowResult
                            {
                                RowIndex = s.rowIndex, Status = ImportRowStatus.Success, RawData = s.raw,
                                ResultId = s.entity.Id.ToString()
                            });
                        }
                        catch (Exception sex)
                        {
                            result.Rows.Add(new ImportRowResult
                            {
                                RowIndex = s.rowIndex, Status = ImportRowStatus.Failed, RawData = s.raw,
                                ErrorType = "SystemError", ErrorMessage = sex.Message
                            });
                        }
                    }
                }
                // settled grows by the slice size whether rows succeeded or failed, so Done
                // reaches total after the last chunk.
                settled += slice.Count;
                progress?.Report(new ImportProgress { Done = settled, Total = total, Phase = "写入中" });
                // 释放已处理 chunk 的 Entity 引用
                for (int z = i; z < i + slice.Count; z++)
                    toInsert[z] = default;
            }

            // The counts are derived from Rows rather than tallied along the way, so every branch
            // above reports consistently.
            Recount(result);
            return result;
        }

        /// <summary>批量 INSERT 的分块行数。可被子类覆写。</summary>
        protected virtual int InsertChunkSize => 500;

        /// <summary>从已入库的 Entity 中取字符串化 Id，用于回显与前端跳转。
        /// 默认为 entity.Id.ToString()，子类可重写。</summary>
        protected virtual string GetEntityId(TEntity entity) => entity.Id.ToString();

        /// <summary>覆盖分支：逐行 FirstAsync + Update/Insert。
        /// 命中 → 覆盖；未命中 → 新建。
        /// 单行任何异常按行记 result.Rows 的 Failed，不影响其他行。</summary>
        private async Task ImportRowsOverwritePerRowAsync(
            List<(int rowIndex, Dictionary<string, string> raw, TEntity entity, ImportRowResult preFail)> parsed,
            ImportBatchResult result,
            FieldMapping mapping,
            Dictionary<string, bool> rowFilters,
            IProgress<ImportProgress> progress,
            int total,
            CancellationToken ct)
        {
            // Counts rows that have been handled in this branch and is used only for progress
            // reporting.
            int settled = 0;
            foreach (var p in parsed)
            {
                ct.ThrowIfCancellationRequested();
                // Parse failures still count toward settled, so Done covers every row.
                if (p.preFail != null) { result.Rows.Add(p.preFail); settled++; continue; }

                var entity = p.entity;
                // 过滤钩子统一走 result.Rows 的 Skipped 语义
                string filterReason = GetFilterSkipReason(entity, mapping, rowFilters);
                if (filterReason != null)
                {
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Skipped, RawData = p.raw,
                        ErrorType = "BusinessRule", ErrorMessage = filterReason,
                    });
                    settled++;
                    continue;
                }

                try
                {
                    // This branch keeps no in-file key set. Each row is checked only against what
                    // FirstAsync returns at that moment.
                    TEntity existing = null;
                    // 业务键为空时不查已有记录，直接新建
                    if (!IsBusinessKeyEmpty(entity))
                        existing = await Repo.FirstAsync(BuildBusinessKeyFilter(entity)).ConfigureAwait(false);

                    if (existing != null)
                    {
                        // Copies the key and creation audit fields from the stored record. The
                        // update therefore targets that record and keeps its original creation
                        // data, while every other mapped property comes from the file.
                        entity.Id = existing.Id;
                        entity.CreationTime = existing.CreationTime;
                        entity.CreatorId = existing.CreatorId;
                        entity.CreatorName = existing.CreatorName;
                        await Repo.UpdateAsync(entity).ConfigureAwait(false);
                        result.Rows.Add(new ImportRowResult
                        {
                            RowIndex = p.rowIndex, Status = ImportRowStatus.Overwritten, RawData = p.raw,
                            ResultId = GetEntityId(entity)
                        });
                    }
                    else
                    {
                        await Repo.InsertAsync(entity).ConfigureAwait(false);
                        result.Rows.Add(new ImportRowResult
                        {
                            RowIndex = p.rowIndex, Status = ImportRowStatus.Success, RawData = p.raw,
                            ResultId = GetEntityId(entity)
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup, update or insert marks only this row Failed,
                    // and the loop moves on.
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.rowIndex, Status = ImportRowStatus.Failed, RawData = p.raw,
                        ErrorType = "SystemError", ErrorMessage = ex.Message
                    });
                }
                // 0x1FF is 511, so progress is reported every 512 rows here, independently of
                // ProgressEveryRows.
                if ((++settled & 0x1FF) == 0)
                    progress?.Report(new ImportProgress { Done = settled, Total = total, Phase = "写入中" });
            }
        }

        // 注意：ProgressEveryRows 必须是 2 的幂——循环内取模用位与（& (ProgressEveryRows - 1)）
        private const int ProgressEveryRows = 2048;

        /// <summary>按业务键事先批量查"已存在"的键。
        /// 策略：候选按 100 条/批拆块，为每条候选生成业务键表达式，用
        /// 或（OR）合并后查询，再按业务键重算拼成 HashSet 返回。
        /// </summary>
        protected virtual async Task<HashSet<string>> PreloadExistingKeysAsync(
            List<TEntity> candidates,
            List<ImportFieldMeta> bizKeyFields,
            Dictionary<string, PropertyInfo> propMap,
            CancellationToken ct)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // With no candidates or no business-key fields, nothing is queried and no row counts
            // as pre-existing.
            if (candidates.Count == 0 || bizKeyFields.Count == 0) return result;

            // Example: 250 candidates produce three queries, OR-ing 100, 100 and 50 key filters.
            const int batch = 100; // 每批 OR chain 长度
            for (int i = 0; i < candidates.Count; i += batch)
            {
                ct.ThrowIfCancellationRequested();
                var keyFilters = candidates.GetRange(i, Math.Min(batch, candidates.Count - i))
                    .Select(BuildBusinessKeyFilter).ToList();
                var combined = OrCombine(keyFilters);
                // OrCombine only returns null for an empty list, which a non-empty slice does not
                // produce.
                if (combined == null) continue;

                // Uses the ORM directly with the cancellation token. Every matching record's key
                // is recomputed, so extra rows matched by an approximate filter only add keys that
                // no candidate shares.
                var co = await Repo.Orm.Select<TEntity>().Where(combined).ToListAsync(ct).ConfigureAwait(false);
                foreach (var e in co)
                    result.Add(ComputeBusinessKey(e, bizKeyFields, propMap));
            }
            return result;
        }

        /// <summary>按业务键字段计算复合业务键（用于本次批内去重）。
        /// 将属性值的 ToString（null 为空串）按固定的字段顺序拼成字符串作为键；预加载集合也用此函数重算，两边同源。</summary>
        protected virtual string ComputeBusinessKey(TEntity entity, List<ImportFieldMeta> bizKeyFields, Dictionary<string, PropertyInfo> propMap)
        {
            var sb = new StringBuilder();
            foreach (var f in bizKeyFields)
            {
                // A key field without a writable property still adds its separator below, so the
                // positions of later fields stay fixed.
                if (propMap.TryGetValue(f.FieldName, out var prop))
                {
                    var v = prop.GetValue(entity);
                    sb.Append(v?.ToString() ?? string.Empty);
                }
                sb.Append('\u0001'); // 字段分隔符，防止拼接歧义（如 "AB"+"C" vs "A"+"BC"）
            }
            return sb.ToString();
        }

        /// <summary>将多个 Lambda 条件做 OR 合并；入参必须是同类型单参数的 Lambda。</summary>
        private static System.Linq.Expressions.Expression<Func<TEntity, bool>> OrCombine(IReadOnlyList<System.Linq.Expressions.Expression<Func<TEntity, bool>>> exprs)
        {
            // A null or empty list gives null, which the caller treats as "nothing to query".
            if (exprs == null || exprs.Count == 0) return null;
            // All bodies are rewritten onto this one parameter. Otherwise the combined lambda
            // would refer to each source lambda's own parameter, which is not bound in the result.
            var param = System.Linq.Expressions.Expression.Parameter(typeof(TEntity), "x");
            System.Linq.Expressions.Expression body = null;
            foreach (var ex in exprs)
            {
                var replaced = new ParameterReplacer(ex.Parameters[0], param).Visit(ex.Body);
                // Builds a left-nested chain; three filters f1, f2, f3 become ((f1 || f2) || f3).
                body = body == null ? replaced : System.Linq.Expressions.Expression.OrElse(body, replaced);
            }
            return System.Linq.Expressions.Expression.Lambda<Func<TEntity, bool>>(body, param);
        }

        /// <summary>
        /// Swaps one specific ParameterExpression instance for another and leaves every other node,
        /// including other parameters, untouched.
        /// </summary>
        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;
            public ParameterReplacer(ParameterExpression from, ParameterExpression to) { _from = from; _to = to; }
            protected override System.Linq.Expressions.Expression VisitParameter(ParameterExpression node)
                => node == _from ? _to : base.VisitParameter(node);
        }

        /// <summary>从 result.Rows 重算 4 个计数——多处分支会批量改写 Status，
        /// 集中一处重算更安全。</summary>
        private static void Recount(ImportBatchResult result)
        {
            // Each count is a separate pass over Rows. A row is counted under exactly one status.
            result.SuccessCount = result.Rows.Count(r => r.Status == ImportRowStatus.Success);
            result.OverwriteCount = result.Rows.Count(r => r.Status == ImportRowStatus.Overwritten);
            result.SkippedCount = result.Rows.Count(r => r.Status == ImportRowStatus.Skipped);
            result.FailedCount = result.Rows.Count(r => r.Status == ImportRowStatus.Failed);
            // An aborted batch keeps its status. Otherwise: all rows failed (with at least one
            // row) gives Failed; no failed and no skipped rows gives Success, even when some were
            // overwritten; anything else gives PartialSuccess. An empty batch therefore ends as
            // Success.
            if (result.Status != "Aborted")
            {
                if (result.FailedCount == result.TotalCount && result.TotalCount > 0)
                    result.Status = "Failed";
                else if (result.FailedCount == 0 && result.SkippedCount == 0)
                    result.Status = "Success";
                else
                    result.Status = "PartialSuccess";
            }
        }

        /// <summary>无变化判定阈值（秒）：CreationTime 与 LastModificationTime 差值绝对值 ≤ 阈值视为无变化。</summary>
        protected virtual int UnchangedThresholdSeconds => 2;

        /// <summary>回查前端传入的导入结果行是否未变化。
        /// 判定依据为 CreationTime 与 LastModificationTime 差值绝对值 ≤ UnchangedThresholdSeconds。
        /// 响应的 creationTime/lastModificationTime 供前端对比。</summary>
        public virtual async Task<List<RowCheckResult>> CheckRowsAsync(List<string> resultIds)
        {
            // Ids that are not valid Guids are left out of the query but still appear below as
            // Orphan, so the output keeps the input's order and length.
            if (resultIds == null || resultIds.Count == 0) return new List<RowCheckResult>();

            var validIds = new List<Guid>(resultIds.Count);
            foreach (var id in resultIds)
                if (Guid.TryParse(id, out var g)) validIds.Add(g);
            if (validIds.Count == 0) return new List<RowCheckResult>();

            // 显式禁用全局过滤，使已软删的行也能查到并判为 Orphan
            var found = await Repo.Orm.Select<TEntity>()
                .DisableGlobalFilter()
                .Where(x => validIds.Contains(x.Id))
                .ToListAsync().ConfigureAwait(false);

            // Keyed by Id so each requested id is looked up directly.
            var found_map = found.ToDictionary(e => e.Id);

            var threshold = UnchangedThresholdSeconds;
            var results = new List<RowCheckResult>(resultIds.Count);
            foreach (var id in resultIds)
            {
                // An id that does not parse, or that matched no stored record, is reported as
                // Orphan.
                if (!Guid.TryParse(id, out var gid) || !found_map.TryGetValue(gid, out var entity))
                {
                    results.Add(new RowCheckResult { ResultId = id, State = "Orphan" });
                    continue;
                }
                // 已软删的行业务语义上视为已删除
                if (entity.IsDeleted)
                {
                    results.Add(new RowCheckResult { ResultId = id, State = "Orphan" }); continue;
                }
                // A record never modified uses CreationTime here, giving a span of 0. Example with
                // the default threshold of 2: modified 1.5 s after creation is Unchanged, modified
                // 5 s after is Changed.
                var diff = entity.LastModificationTime ?? entity.CreationTime;
                var span = Math.Abs((diff - entity.CreationTime).TotalSeconds);
                results.Add(new RowCheckResult
                {
                    ResultId = id,
                    State = span <= threshold ? "Unchanged" : "Changed",
                    CreationTime = entity.CreationTime,
                    LastModificationTime = entity.LastModificationTime
                });
            }
            return results;
        }

        /// <summary>导入失败回补的核心动作：物理删除指定 resultIds 记录。
        /// 严格校验为合法 Guid 的 resultId 才删除；全部非法或空列表直接返回 0（不打 DB）。
        /// 返回实际删除的行数。</summary>
        public virtual async Task<int> PhysicalDeleteByIdsAsync(List<string> resultIds)
        {
            // Invalid ids are dropped without error; the caller learns how many were deleted only
            // from the returned count.
            if (resultIds == null || resultIds.Count == 0) return 0;
            var validIds = new List<Guid>(resultIds.Count);
            foreach (var id in resultIds)
                if (Guid.TryParse(id, out var g)) validIds.Add(g);
            if (validIds.Count == 0) return 0;
            // 用 DisableGlobalFilter 取消全局条件，使已软删的记录也能被物理删除。
            return await Repo.Orm.Delete<TEntity>()
                .DisableGlobalFilter()
                .Where(x => validIds.Contains(x.Id))
                .ExecuteAffrowsAsync().ConfigureAwait(false);
        }

        // 类型→属性映射缓存：避免逐行反射
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> PropCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// One lock guards both the lookup and the build, so two threads never build or store the
        /// same map concurrently.
        /// </summary>
        private static readonly object PropCacheLock = new object();
        /// <summary>缓存类型的公开可写属性映射：同名属性取继承深度最大（最派生）的声明。</summary>
        protected static Dictionary<string, PropertyInfo> GetPropMap(Type type)
        {
            // Only public writable instance properties are kept. Because names are grouped
            // ignoring case, "code" and "Code" would collapse into one entry.
            lock (PropCacheLock)
            {
                if (!PropCache.TryGetValue(type, out var map))
                {
                    // 不能直接 ToDictionary：派生类隐藏基类属性时会出现同名属性，导致重复键。
                    // 按 Name 分组后取声明深度最大的（最派生）版本。
                    map = type
                        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanWrite)
                        .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.OrderByDescending(p => InheritanceDepth(p.DeclaringType)).First(), StringComparer.OrdinalIgnoreCase);
                    // Each type's map is built once and reused for every row and every later
                    // batch.
                    PropCache[type] = map;
                }
                return map;
            }
        }
        /// <summary>
        /// Counts the type itself and each base type up to object; object alone gives 1. A deeper
        /// declaring type means a more derived declaration.
        /// </summary>
        private static int InheritanceDepth(Type t) { int d = 0; while (t != null) { d++; t = t.BaseType; } return d; }

        /// <summary>
        /// ExcelColumn → Entity 解析：未在 mapping 中出现的列视为忽略（不报警），
        /// 冗余 Excel 字段不会导致导入失败。
        /// </summary>
        protected virtual TEntity ParseRow(
            Dictionary<string, string> row,
            FieldMapping mapping,
            List<ImportFieldMeta> fields,
            Dictionary<string, ImportFieldMeta> fieldByName,
            Dictionary<string, HashSet<string>> autoGenReserved)
        {
            // Properties that are not assigned below keep whatever new TEntity() gave them.
            var entity = new TEntity();
            var propMap = GetPropMap(typeof(TEntity));

            // 1. 必填完整性校验
            foreach (var f in fields.Where(f => f.IsRequired))
            {
                // 自动生成：校验跳过，值由后续赋值阶段生成（生成器抛异常则整行 Failed）
                if (mapping.IsAutoGenerate(f.FieldName)) continue;
                // 使用默认值：校验跳过 + 禁用检查 + 默认值非空检查
                if (mapping.IsUseDefault(f.FieldName))
                {
                    // The default-value checks run here, so a required field fails before any
                    // property is set for the row.
                    if (f.DisallowDefaultValue)
                        throw new CellParseException("BusinessRule", $"必填字段「{f.DisplayName}」不允许使用默认值，必须映射到源数据列");
                    if (string.IsNullOrWhiteSpace(mapping.GetDefaultText(f.FieldName)))
                        throw new CellParseException("RequiredMissing", $"必填字段「{f.DisplayName}」配置为使用默认值，但默认值未填写");
                    continue;
                }
                if (!mapping.FieldToColumn.TryGetValue(f.FieldName, out var col) || string.IsNullOrEmpty(col))
                    throw new CellParseException("RequiredMissing", $"必填字段「{f.DisplayName}」未在文件中映射");
                // A column that is mapped but absent from the row reads as null and counts as
                // empty.
                row.TryGetValue(col, out var raw);
                if (string.IsNullOrWhiteSpace(raw))
                    throw new CellParseException("RequiredMissing", $"必填字段「{f.DisplayName}」(列「{col}」) 不能为空");
            }

            // 2. 类型转换 + 属性赋值
            foreach (var kv in mapping.FieldToColumn)
            {
                var fieldName = kv.Key;
                var column = kv.Value;
                // A field mapped to a blank column is ignored. Fields without metadata or without
                // a writable property are ignored as well.
                if (string.IsNullOrWhiteSpace(column)) continue; // 忽略该字段
                if (!fieldByName.TryGetValue(fieldName, out var meta)) continue;
                if (!propMap.TryGetValue(fieldName, out var prop)) continue;

                if (string.Equals(column, "$$AUTO_GENERATE$$", StringComparison.Ordinal))
                {
                    if (!meta.SupportsAutoGenerate)
                        throw new CellParseException("BusinessRule", $"字段「{meta.DisplayName}」不支持自动生成");
                    // Normally pre-created by ImportRowsAsync; created here only if this is called
                    // with a map that lacks the field.
                    if (!autoGenReserved.TryGetValue(fieldName, out var reserved))
                    {
                        reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        autoGenReserved[fieldName] = reserved;
                    }
                    // The generator sees every value already handed out in this batch. Each new
                    // value is added after it is checked to be non-blank.
                    var generated = GenerateBusinessKey(fieldName, reserved);
                    if (string.IsNullOrWhiteSpace(generated))
                        throw new CellParseException("SystemError", $"字段「{meta.DisplayName}」自动生成失败：返回空值");
                    reserved.Add(generated);
                    prop.SetValue(entity, generated);
                    continue;
                }

                if (string.Equals(column, "$$DEFAULT$$", StringComparison.Ordinal))
                {
                    if (meta.DisallowDefaultValue)
                        throw new CellParseException("BusinessRule", $"字段「{meta.DisplayName}」不允许使用默认值，必须映射到源数据列");
                    // Default text is parsed with the field's metadata but without the column's
                    // value map.
                    var defaultParsed = CellValueConverter.Parse(mapping.GetDefaultText(fieldName), meta, null);
                    // Skips assigning null to a non-nullable value type, which SetValue would
                    // reject. Such a property keeps its type's default value instead.
                    if (defaultParsed != null || !prop.PropertyType.IsValueType || Nullable.GetUnderlyingType(prop.PropertyType) != null)
                        prop.SetValue(entity, defaultParsed);
                    continue;
                }

                row.TryGetValue(column, out var raw);
                // Raw cell text is converted with the field's value map for this mapping; the same
                // null rule applies below.
                var parsed = CellValueConverter.Parse(raw, meta, mapping.GetValueMap(fieldName));
                if (parsed != null || !prop.PropertyType.IsValueType || Nullable.GetUnderlyingType(prop.PropertyType) != null)
                    prop.SetValue(entity, parsed);
            }

            return entity;
        }
    }
}
