/*
 * Imports batch-inventory rows from a spreadsheet and can later physically delete the batches that
 * an import created. ImportRowsAsync runs in stages. It parses every row in memory, then loads the
 * business keys that already exist and the valid goods records for the codes in the file. It next
 * checks mapped goods names against the system names, then applies the abort strategy. Last, it
 * writes each remaining row in its own unit of work through CreateGoodsBatchRecord. Each success
 * stores the new batch Id as ResultId, and PhysicalDeleteByIdsAsync takes those Ids back to
 * reverse the goods stock and remove the purchase-inbound change records and the batches.
 */
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    /// <summary>
    /// 批次库存导入 Provider：
    /// 每行通过 <see cref="IGoodsBatchRepositoryService"/> 的 CreateGoodsBatchRecord 在独立事务中创建批次，
    /// 随后在同一事务内补写 Excel 中的其余批次字段。
    /// </summary>
    public class BatchInventoryImportProvider : DataImportProviderBase<GoodsBatchEntity>
    {
        /// <summary>
        /// Batch-creation service that receives each row's unit of work; the constructor requires
        /// it to be non-null.
        /// </summary>
        private readonly IGoodsBatchRepositoryService BatchRepo;
        /// <summary>
        /// Supplies the tenant, creator Id and creator name stamped on every created record and
        /// used to scope every query; the constructor requires it to be non-null.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// Row-filter key shared by GetRowFilters, which offers the option, and
        /// GetFilterSkipReason, which reads it; both must use the same string.
        /// </summary>
        public const string FilterKeyOnlyStockGT0 = "OnlyStockGT0";
        /// <summary>
        /// Row-filter key for the zero-cost block, shared the same way as the stock filter key
        /// above.
        /// </summary>
        public const string FilterKeyBlockZeroCost = "BlockZeroCost";

        /// <summary>
        /// Passes the generic repository to the base class; its Orm is the data access used for
        /// reads, units of work and deletes throughout.
        /// </summary>
        public BatchInventoryImportProvider(
            IRepositoryBase<GoodsBatchEntity> repo,
            IGoodsBatchRepositoryService batchRepo,
            ICurrentUser currentUser) : base(repo)
        {
            BatchRepo = batchRepo ?? throw new System.ArgumentNullException(nameof(batchRepo));
            CurrentUser = currentUser ?? throw new System.ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// Identifier and permission codes the import framework uses to select and authorize this
        /// provider.
        /// </summary>
        public override string TargetType => "BatchInventory";
        public override string DisplayName => "批次库存";
        public override string ImportPermissionCode => "DataImportBatchInventory";
        public override string ExportPermissionCode => "DataExportBatchInventory";

        /// <summary>
        /// Returns the three-part business key (goods code, batch number, split-unit flag), the
        /// same fields marked IsBusinessKey in GetFieldMetadata.
        /// </summary>
        protected override Expression<System.Func<GoodsBatchEntity, bool>> BuildBusinessKeyFilter(GoodsBatchEntity c)
        {
            // Copies the key values into locals so the expression captures plain values rather
            // than the entity instance.
            var goodCode = c.GoodCode;
            var batchNo = c.BatchNo;
            var chai = c.IsChaiLing;
            return x => x.GoodCode == goodCode && x.BatchNo == batchNo && x.IsChaiLing == chai;
        }

        /// <summary>
        /// Declares the importable columns; FieldName must match a GoodsBatchEntity property,
        /// because parsing and the business-key computation look properties up by these names.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            // The three IsBusinessKey entries must stay aligned with BuildBusinessKeyFilter; the
            // two date fields also set DisallowDefaultValue, so an unset date is not accepted as
            // valid.
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName="GoodCode", DisplayName="商品编码", IsRequired=true, IsBusinessKey=true, FieldType=typeof(string), Aliases = new List<string>{ "商品编号" } },
                new ImportFieldMeta { FieldName="GoodName", DisplayName="商品名称", FieldType=typeof(string), Aliases = new List<string>{ "商品名" }, Description="可选；填写后会校验与系统商品资料中的名称是否一致，不一致则整批中止" },
                new ImportFieldMeta { FieldName="BatchNo", DisplayName="批号", IsRequired=true, IsBusinessKey=true, FieldType=typeof(string), Aliases = new List<string>{ "批次号" } },
                new ImportFieldMeta { FieldName="IsChaiLing", DisplayName="是否拆零", IsRequired=true, IsBusinessKey=true, FieldType=typeof(bool), Description="true=拆零库存 / false=整包装库存" },
                new ImportFieldMeta { FieldName="SupplierId", DisplayName="供应商Id", FieldType=typeof(string) },
                new ImportFieldMeta { FieldName="MftDate", DisplayName="生产日期", IsRequired=true, DisallowDefaultValue=true, FieldType=typeof(System.DateTime), Example="2026-01-15" },
                new ImportFieldMeta { FieldName="UsefulDate", DisplayName="有效期", IsRequired=true, DisallowDefaultValue=true, FieldType=typeof(System.DateTime), Example="2028-01-14" },
                new ImportFieldMeta { FieldName="StockQuantity", DisplayName="库存数量", IsRequired=true, FieldType=typeof(int) },
                new ImportFieldMeta { FieldName="LastBuyinPrice", DisplayName="最新进价", FieldType=typeof(decimal), Description="用作首次入账的进价 + 加权平均成本基准；不填时取「成本单价」" },
                new ImportFieldMeta { FieldName="CostPrice", DisplayName="成本单价", FieldType=typeof(decimal), Description="移动加权平均价；不填则用「最新进价」" },
                new ImportFieldMeta { FieldName="LastBuyinTime", DisplayName="最近购进时间", FieldType=typeof(System.DateTime?) },
                new ImportFieldMeta { FieldName="LastSalePrice", DisplayName="最近销售单价", FieldType=typeof(decimal) },
                new ImportFieldMeta { FieldName="LastSaleTime", DisplayName="最近销售时间", FieldType=typeof(System.DateTime?) },
                new ImportFieldMeta { FieldName="TotalBuyinAmt", DisplayName="总进货金额", FieldType=typeof(decimal), Description="导入时由首批进货金额自动计算，用户填值会被覆盖" },
                new ImportFieldMeta { FieldName="TotalSaleAmt", DisplayName="总销售金额", FieldType=typeof(decimal) },
                new ImportFieldMeta { FieldName="CommonMTDate", DisplayName="最新巡查养护日期", FieldType=typeof(System.DateTime?) },
                new ImportFieldMeta { FieldName="MajorMTDate", DisplayName="最新重点养护日期", FieldType=typeof(System.DateTime?) },
                new ImportFieldMeta { FieldName="LatelyChkTime", DisplayName="最新盘点时间", FieldType=typeof(System.DateTime?) },
                new ImportFieldMeta { FieldName="Status", DisplayName="是否有效", FieldType=typeof(bool), Description="true=有效 / false=失效" },
            };
        }

        /// <summary>
        /// 可选的行过滤：
        ///  1) OnlyStockGT0：默认开启，跳过库存数不大于 0 的行
        ///  2) BlockZeroCost：默认开启，跳过最新进价与成本单价都为 0 的行
        /// </summary>
        public override List<ImportRowFilterMeta> GetRowFilters()
        {
            // Both options default to enabled, so a caller that sends no filter choices is
            // expected to get both checks.
            return new List<ImportRowFilterMeta>
            {
                new ImportRowFilterMeta
                {
                    // Key must equal the constant tested in GetFilterSkipReason, otherwise the
                    // option shows in the UI but has no effect.
                    Key = FilterKeyOnlyStockGT0,
                    DisplayName = "仅导入库存数 > 0 的批次",
                    Description = "勾选时跳过库存数为 0 或负数的行（这些批次不会创建库存流水）",
                    DefaultEnabled = true
                },
                new ImportRowFilterMeta
                {
                    Key = FilterKeyBlockZeroCost,
                    DisplayName = "拦截成本价为 0 的批次（强烈建议保留）",
                    Description = "「最新进价」和「成本单价」都为 0 的行将被跳过：零成本入账会让该批次的销售毛利虚高为 100%，利润类报表全链失真（ISSUE-001）。确需零成本入账请取消勾选",
                    DefaultEnabled = true
                },
            };
        }

        /// <summary>
        /// Returns null to keep the row, or a message that the caller records as a Skipped row. The
        /// stock test runs first, so a row with zero stock and zero cost reports only the stock
        /// reason.
        /// </summary>
        protected override string GetFilterSkipReason(GoodsBatchEntity entity, FieldMapping mapping, Dictionary<string, bool> rowFilters)
        {
            // 跳过库存不大于 0 的批次
            if (IsFilterEnabled(rowFilters, FilterKeyOnlyStockGT0) && entity.StockQuantity <= 0)
                return "按导入选项过滤：仅导入库存数 > 0 的批次";

            // 最新进价与成本单价都为 0 时拦截
            if (IsFilterEnabled(rowFilters, FilterKeyBlockZeroCost)
                && entity.LastBuyinPrice <= 0m
                && entity.CostPrice <= 0m)
            {
                // Both prices must be zero or below to block; for example LastBuyinPrice 0 and
                // CostPrice 8 passes, and the write stage then uses 8 as the unit price.
                return "成本价为 0 被拦截：请补填「最新进价」或「成本单价」后重新导入（零成本入账会让毛利虚高 100%、利润报表失真）；确需零成本入账请取消勾选「拦截成本价为 0 的批次」导入选项";
            }

            // Null means no enabled filter matched and the row goes on to duplicate, goods and
            // unit checks.
            return null;
        }

        public override async Task<ImportBatchResult> ImportRowsAsync(
            List<Dictionary<string, string>> mappedRows,
            FieldMapping mapping,
            ImportConflictStrategy strategy,
            Dictionary<string, bool> rowFilters = null,
            IProgress<ImportProgress> progress = null,
            System.Threading.CancellationToken ct = default)
        {
            // ---- 0) 索引字段元数据（大小写无关）----
            var fields = GetFieldMetadata();
            // Case-insensitive lookup of field metadata by name; ToDictionary would throw if two
            // fields shared a name that differs only in case.
            var fieldIndex = fields.ToDictionary(f => f.FieldName, StringComparer.OrdinalIgnoreCase);
            // Passed empty to ParseRow; no allowed-value lists are configured for this provider.
            var allowedValues = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            // TotalCount is the number of mapped rows, including rows that later fail parsing or
            // are skipped; RecountInternal compares FailedCount to it.
            int total = mappedRows.Count;
            var result = new ImportBatchResult { Status = "Processing", TotalCount = total };
            // Missing user values fall back to empty strings so the tenant filters and creator
            // fields are never null.
            string tenantId = CurrentUser.TenantId ?? string.Empty;
            string creatorId = CurrentUser.Id?.ToString() ?? string.Empty;
            string creatorName = CurrentUser.UserName ?? string.Empty;

            // ---- 1) 预解析所有行（仅内存解析，不做 IO）----
            // 每项：(Excel 行号, 原始行字典, 解析出的实体或 null, 解析失败时的结果或 null)
            var parsed = new List<(int RowIndex, Dictionary<string, string> Raw, GoodsBatchEntity Entity, ImportRowResult PreResult)>();
            {
                // Data rows start at spreadsheet row 2, so the first mapped row is reported as row
                // 2 and messages point at the real sheet line.
                int rowIndex = 2; // Excel 行号从 2 开始（1 行是表头）
                // Counts parsed rows only for progress reporting; rowIndex separately tracks the
                // sheet line.
                int pi = 0;
                // Parsing never stops the batch: each row yields either an entity or a prepared
                // Failed result, and later stages test which one is set.
                foreach (var r in mappedRows)
                {
                    // Cancellation is checked per row so a very large sheet can be stopped during
                    // parsing.
                    ct.ThrowIfCancellationRequested();
                    // Parse errors become a Failed row result carrying the exception's ErrorType;
                    // any other exception is recorded as SystemError.
                    try
                    {
                        // ParseRow comes from the base class and turns the mapped cell strings
                        // into a GoodsBatchEntity using the field metadata.
                        var entity = ParseRow(r, mapping, fields, fieldIndex, allowedValues);
                        parsed.Add((rowIndex, r, entity, null));
                    }
                    catch (CellParseException cpx)
                    {
                        // Cell-level parse errors keep their own error type so the user sees which
                        // kind of cell problem occurred.
                        parsed.Add((rowIndex, r, null, new ImportRowResult
                        {
                            RowIndex = rowIndex,
                            Status = ImportRowStatus.Failed,
                            RawData = r,
                            ErrorType = cpx.ErrorType,
                            ErrorMessage = cpx.Message
                        }));
                    }
                    catch (System.Exception ex)
                    {
                        // Unexpected exceptions are still reported per row instead of aborting the
                        // whole import.
                        parsed.Add((rowIndex, r, null, new ImportRowResult
                        {
                            RowIndex = rowIndex,
                            Status = ImportRowStatus.Failed,
                            RawData = r,
                            ErrorType = "SystemError",
                            ErrorMessage = ex.Message
                        }));
                    }
                    // Advanced in both success and failure paths so row numbers stay in step with
                    // the sheet.
                    rowIndex++;
                    // Reports progress once per 2048 rows: the mask 2047 is zero only when pi
                    // reaches 2048, 4096 and so on.
                    if (((++pi) & 2047) == 0)
                        progress?.Report(new ImportProgress { Done = pi, Total = total, Phase = "校验中" });
                }
            }

            // ---- 2) 批量预取：撞键 HashSet ----
            progress?.Report(new ImportProgress { Done = 0, Total = total, Phase = "去重中" });

            // The business-key fields (GoodCode, BatchNo, IsChaiLing) drive both the preload and
            // every duplicate check below.
            var bizKeyFields = fields.Where(f => f.IsBusinessKey).ToList();
            // Property lookup used by ComputeBusinessKey to read the key values from each entity.
            var propMap = GetPropMap(typeof(GoodsBatchEntity));

            // Only successfully parsed rows take part in key preloading and goods lookup.
            var candidateEntities = parsed
                .Where(p => p.Entity != null)
                .Select(p => p.Entity)
                .ToList();

            // Loads the keys already stored for the candidates into a set; the write stage also
            // adds each new key, so the set grows during the run.
            var existingBatchKeys = await PreloadExistingKeysAsync(candidateEntities, bizKeyFields, propMap, ct)
                .ConfigureAwait(false);

            // ---- 3) 批量预取商品资料（by tenant + codes）----
            var allCodes = candidateEntities
                .Select(e => e.GoodCode)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Goods are keyed case-insensitively, so a code typed in a different case still finds
            // its goods record in the write stage.
            var goodsByCode = new Dictionary<string, GoodsBaseinfoEntity>(StringComparer.OrdinalIgnoreCase);
            // Queries codes in slices of 500 to bound the size of the IN list; for example 1201
            // codes run as 500, 500 and 201.
            for (int ci = 0; ci < allCodes.Count; ci += 500)
            {
                ct.ThrowIfCancellationRequested();
                var codeSlice = allCodes.GetRange(ci, Math.Min(500, allCodes.Count - ci));
                // Only goods of the current tenant whose state is 有效 are loaded; codes that are
                // missing or in another state later fail the row.
                var goods = await Repo.Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId
                        && codeSlice.Contains(g.GoodCode)
                        && g.State == GoodsState.有效)
                    .ToListAsync(ct)
                    .ConfigureAwait(false);
                // If several records share a code, only the first one returned is kept.
                foreach (var g in goods)
                {
                    if (!goodsByCode.ContainsKey(g.GoodCode))
                        goodsByCode[g.GoodCode] = g;
                }
            }

            // ---- 3.5) 一致性校验：导入的「商品名称」 vs 系统商品资料 ----
            // 映射了「商品名称」列且填了值时，名称与系统不一致则整批中止；
            // 未映射该列（或为自动生成 / 默认值）时跳过整段校验。
            const string goodNameFieldKey = "GoodName";
            // The name check runs only when GoodName is mapped to a real column, not left blank or
            // set to either the auto-generate or the default marker.
            bool nameColumnActive =
                mapping.FieldToColumn.TryGetValue(goodNameFieldKey, out var gwColCheck) &&
                !string.IsNullOrWhiteSpace(gwColCheck) &&
                !string.Equals(gwColCheck, "$$AUTO_GENERATE$$", StringComparison.Ordinal) &&
                !string.Equals(gwColCheck, "$$DEFAULT$$", StringComparison.Ordinal);
            if (nameColumnActive)
            {
                // Codes and names are trimmed, so surrounding spaces in the sheet do not cause a
                // mismatch.
                var rowsWithName = parsed
                    .Where(p => p.Entity != null && !string.IsNullOrWhiteSpace(p.Entity.GoodCode) && !string.IsNullOrWhiteSpace(p.Entity.GoodName))
                    .Select(p => (RowIndex: p.RowIndex, Code: p.Entity.GoodCode.Trim(), Name: p.Entity.GoodName.Trim()))
                    .ToList();
                // If the column is mapped but every name cell is empty, no query is made and the
                // check passes.
                if (rowsWithName.Count > 0)
                {
                    // 直接查商品资料（不限状态）：编码未命中交给后续「商品不存在」校验；命中但名称不一致才中止
                    var distinctCodes = rowsWithName.Select(x => x.Code).Distinct(StringComparer.Ordinal).ToList();
                    // This query does not filter on goods state, so a name is checked even for
                    // goods the write stage will reject as unavailable.
                    var systemGoods = await Repo.Orm.Select<GoodsBaseinfoEntity>()
                        .Where(g => g.TenantId == tenantId && distinctCodes.Contains(g.GoodCode))
                        .ToListAsync().ConfigureAwait(false);
                    // Codes are matched exactly and case-sensitively here; a code in another case
                    // finds no entry and is not checked.
                    var sysNameByCode = systemGoods
                        .GroupBy(g => g.GoodCode, StringComparer.Ordinal)
                        .ToDictionary(g => g.Key, g => (g.First().GoodName ?? string.Empty).Trim(), StringComparer.Ordinal);

                    // Collects readable mismatch lines that name the sheet row, the code, the
                    // system name and the imported name.
                    var mismatches = new List<string>();
                    foreach (var (rowIdx, code, excelName) in rowsWithName)
                    {
                        // An unknown code is not a mismatch; the write stage reports it per row as
                        // missing goods.
                        if (!sysNameByCode.TryGetValue(code, out var sysName)) continue; // 编码本身不存在 → 留给后续「商品不存在」校验处理
                        if (!string.Equals(sysName, excelName, StringComparison.Ordinal))
                        {
                            // Names must match exactly after trimming, with case and full-width or
                            // half-width characters counted as different.
                            mismatches.Add($"第 {rowIdx} 行 商品编码「{code}」 系统名称「{sysName}」 ≠ 导入名称「{excelName}」");
                            // Stops after five mismatches to keep the exception message short.
                            if (mismatches.Count >= 5) break;
                        }
                    }

                    // Any mismatch aborts before the write stage, so no row of the batch is
                    // written.
                    if (mismatches.Count > 0)
                    {
                        // Thrown out of ImportRowsAsync instead of being returned as a result, so
                        // the caller gets an exception, not an ImportBatchResult.
                        throw new System.InvalidOperationException(
                            "商品编码与商品名称不一致，整批中止：\n" + string.Join("\n", mismatches));
                    }
                }
            }

            // ---- 4) 整批中止策略：任一行业务键已存在则放弃全部数据 ----
            if (strategy == ImportConflictStrategy.Abort)
            {
                // Checks only keys found in the database before this run; repeated keys inside the
                // file are not detected here.
                foreach (var p in parsed)
                {
                    ct.ThrowIfCancellationRequested();
                    // Rows that failed parsing have no entity and therefore no key.
                    if (p.Entity == null) continue; // 解析失败的行不参与撞键判定
                    var bizKey = ComputeBusinessKey(p.Entity, bizKeyFields, propMap);
                    // The first row whose key exists triggers the abort, and its row number and
                    // key appear in the reason.
                    if (existingBatchKeys.Contains(bizKey))
                    {
                        // The Aborted status is kept by RecountInternal instead of being replaced
                        // by a computed status.
                        result.Status = "Aborted";
                        result.AbortReason = $"第 {p.RowIndex} 行业务键已存在（{p.Entity.GoodCode} / {p.Entity.BatchNo} / IsChaiLing={p.Entity.IsChaiLing}），按【整批中止】策略放弃所有数据";
                        // Every row is reported: parse failures keep their Failed result and all
                        // other rows become Skipped with the abort reason.
                        foreach (var q in parsed)
                        {
                            if (q.PreResult != null)
                            {
                                result.Rows.Add(q.PreResult);
                                continue;
                            }
                            result.Rows.Add(new ImportRowResult
                            {
                                RowIndex = q.RowIndex,
                                Status = ImportRowStatus.Skipped,
                                RawData = q.Raw,
                                ErrorType = "Duplicate",
                                ErrorMessage = "整批中止：" + result.AbortReason
                            });
                        }
                        // Fills the counters; with nothing written, SuccessCount is 0.
                        RecountInternal(result);
                        // Returns before the write stage, so nothing is created when the batch is
                        // aborted.
                        return result;
                    }
                }
            }

            // ---- 5) 写入层：每行独立 uow ----
            foreach (var p in parsed)
            {
                // Cancellation stops before the next row; rows already committed stay in the
                // database.
                ct.ThrowIfCancellationRequested();
                // Reports every 256 result rows, including once at the start when no rows have
                // been recorded yet.
                if ((result.Rows.Count & 0xFF) == 0)
                    progress?.Report(new ImportProgress { Done = result.Rows.Count, Total = total, Phase = "写入中" });

                // Parse failures are carried through unchanged so the result keeps every row in
                // sheet order.
                if (p.PreResult != null)
                {
                    // The prepared Failed result from parsing is recorded as it stands, with no
                    // further checks.
                    result.Rows.Add(p.PreResult);
                    continue;
                }

                var entity = p.Entity;
                // Row filters run before the duplicate check, so a filtered row is reported as
                // Skipped with the filter message even if its key exists.
                var skipReason = GetFilterSkipReason(entity, mapping, rowFilters);
                if (skipReason != null)
                {
                    // Filter skips use the BusinessRule error type, which tells them apart from
                    // Duplicate skips.
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.RowIndex,
                        Status = ImportRowStatus.Skipped,
                        RawData = p.Raw,
                        ErrorType = "BusinessRule",
                        ErrorMessage = skipReason
                    });
                    // Filtered rows get no business key, so a later row with the same key is still
                    // imported.
                    continue;
                }

                try
                {
                    // The key is computed the same way as for the preloaded keys, so set
                    // membership means the same batch.
                    var bizKey = ComputeBusinessKey(entity, bizKeyFields, propMap);
                    // Matches keys from the database and keys of rows committed earlier in this
                    // run, so a later row repeating a key is treated as already existing.
                    if (existingBatchKeys.Contains(bizKey))
                    {
                        // Under Skip the row becomes Skipped; any other strategy that reaches
                        // here, such as overwrite, marks the row Failed.
                        if (strategy == ImportConflictStrategy.Skip)
                        {
                            result.Rows.Add(new ImportRowResult
                            {
                                RowIndex = p.RowIndex,
                                Status = ImportRowStatus.Skipped,
                                RawData = p.Raw,
                                ErrorType = "Duplicate",
                                ErrorMessage = "批次已存在，已按策略跳过"
                            });
                        }
                        else
                        {
                            // 覆盖策略不支持批次库存导入，按失败返回
                            result.Rows.Add(new ImportRowResult
                            {
                                RowIndex = p.RowIndex,
                                Status = ImportRowStatus.Failed,
                                RawData = p.Raw,
                                ErrorType = "BusinessRule",
                                ErrorMessage = "批次已存在，「覆盖已存在」策略不支持批次库存导入（语义模糊，请用「跳过已存在」或先在库存模块手动调整原批次）"
                            });
                        }
                        // A duplicate row never reaches the goods check or the write.
                        continue;
                    }

                    // A null code is looked up as an empty string, which never matches a loaded
                    // goods record, so the row fails as missing goods.
                    if (!goodsByCode.TryGetValue(entity.GoodCode ?? string.Empty, out var goods))
                    {
                        // Covers both a code that does not exist for this tenant and goods whose
                        // state is not 有效.
                        result.Rows.Add(new ImportRowResult
                        {
                            RowIndex = p.RowIndex,
                            Status = ImportRowStatus.Failed,
                            RawData = p.Raw,
                            ErrorType = "BusinessRule",
                            ErrorMessage = "商品资料不存在或状态非可用：" + entity.GoodCode
                        });
                        // Missing goods fail only this row; the import goes on with the next one.
                        continue;
                    }

                    // 整包装取商品资料的单位，拆零取拆零单位；未配置则无法导入
                    var resolvedTradingUnit = entity.IsChaiLing
                        ? (goods.ChaiLingUnit ?? string.Empty)
                        : (goods.Unit ?? string.Empty);
                    // A batch is not created without a trading unit; the message says which unit
                    // is missing.
                    if (string.IsNullOrEmpty(resolvedTradingUnit))
                    {
                        // The message names the missing split unit or whole-package unit according
                        // to the row's flag.
                        result.Rows.Add(new ImportRowResult
                        {
                            RowIndex = p.RowIndex,
                            Status = ImportRowStatus.Failed,
                            RawData = p.Raw,
                            ErrorType = "BusinessRule",
                            ErrorMessage = entity.IsChaiLing
                                ? "商品 " + entity.GoodCode + " 未配置拆零单位，无法导入拆零批次"
                                : "商品 " + entity.GoodCode + " 未配置单位，无法导入整包装批次"
                        });
                        continue;
                    }

                    // The generated Id is used both as the order Id on the main record and as the
                    // detail record's Id.
                    var orderId = System.Guid.NewGuid();
                    var now = System.DateTime.Now;
                    // The order number is DI-, a 14-digit local timestamp and the sheet row padded
                    // to four digits; for example row 7 ends in -0007.
                    var orderNo = $"DI-{now:yyyyMMddHHmmss}-{p.RowIndex:D4}";

                    // 构造主表（用 BaseTradeMainEntity 即可，orderType 由参数单独传）
                    var main = new Jalvanor.Erp.Models.Entites.Base.BaseTradeMainEntity
                    {
                        Id = orderId,
                        TenantId = tenantId,
                        OrderNo = orderNo,
                        OrderTime = now,
                        OrderType = OrderType.采购入库,
                        SupplierId = entity.SupplierId ?? string.Empty
                    };

                    // 构造明细：单价优先取最新进价，为 0 时取成本单价；TotalAmt = 单价 × 数量
                    var unitRef = entity.LastBuyinPrice != 0m ? entity.LastBuyinPrice : entity.CostPrice;
                    // Example: LastBuyinPrice 12.5, CostPrice 0, quantity 40 gives Price 12.5,
                    // CostPrice 12.5 (the fallback) and TotalAmt 500.
                    var detail = new BatchImportDetailAdapter
                    {
                        Id = orderId,
                        TenantId = tenantId,
                        CreatorId = creatorId,
                        CreatorName = creatorName,
                        CreationTime = now,
                        LastModifierId = creatorId,
                        LastModificationTime = now,
                        OrderNo = orderNo,
                        GoodCode = entity.GoodCode,
                        BatchNo = entity.BatchNo,
                        IsChaiLing = entity.IsChaiLing,
                        TradingUnit = resolvedTradingUnit,
                        Quantity = entity.StockQuantity,
                        Price = unitRef,
                        CostPrice = entity.CostPrice != 0m ? entity.CostPrice : unitRef,
                        TotalAmt = unitRef * entity.StockQuantity,
                        MftDate = entity.MftDate.Date,
                        UsefulDate = entity.UsefulDate.Date,
                        MftDateEx = string.Empty,
                        UsefulDateEx = string.Empty,
                        SupplierId = entity.SupplierId ?? string.Empty
                    };

                    // Carries only the tenant, used by CreateGoodsBatchRecord and by UseTenant on
                    // the follow-up update.
                    var initParam = new BaseParam
                    {
                        TenantId = tenantId
                    };

                    // Filled by the read after commit; stays null if that read finds no batch.
                    GoodsBatchEntity created;
                    // One unit of work per row, so a failing row rolls back only its own changes
                    // and earlier rows stay committed.
                    using (var uow = Repo.Orm.CreateUnitOfWork())
                    {
                        try
                        {
                            // Creates the batch as an approved purchase-inbound entry inside this
                            // row's unit of work.
                            BatchRepo.CreateGoodsBatchRecord<Jalvanor.Erp.Models.Entites.Base.BaseTradeMainEntity, BatchImportDetailAdapter>(
                                uow, initParam, main, detail, OrderType.采购入库, AuditStatus.已审核);

                            // 在同一事务内补写 Excel 中填了值的其余批次字段
                            var batchUpdater = uow.Orm.Update<GoodsBatchEntity>().UseTenant(initParam)
                                .Where(b => b.GoodCode == entity.GoodCode && b.BatchNo == entity.BatchNo && b.IsChaiLing == entity.IsChaiLing);
                            // Tracks whether any optional field was filled, so an update without
                            // SET clauses is not run.
                            bool anySet = false;
                            // Zero and null count as not filled, so those columns keep what
                            // CreateGoodsBatchRecord wrote.
                            if (entity.LastSalePrice != 0m)
                            {
                                batchUpdater = batchUpdater.Set(b => b.LastSalePrice, entity.LastSalePrice);
                                anySet = true;
                            }
                            if (entity.LastSaleTime.HasValue)
                            {
                                batchUpdater = batchUpdater.Set(b => b.LastSaleTime, entity.LastSaleTime);
                                anySet = true;
                            }
                            if (entity.TotalSaleAmt != 0m)
                            {
                                batchUpdater = batchUpdater.Set(b => b.TotalSaleAmt, entity.TotalSaleAmt);
                                anySet = true;
                            }
                            if (entity.CommonMTDate.HasValue)
                            {
                                batchUpdater = batchUpdater.Set(b => b.CommonMTDate, entity.CommonMTDate);
                                anySet = true;
                            }
                            if (entity.MajorMTDate.HasValue)
                            {
                                batchUpdater = batchUpdater.Set(b => b.MajorMTDate, entity.MajorMTDate);
                                anySet = true;
                            }
                            if (entity.LatelyChkTime.HasValue)
                            {
                                batchUpdater = batchUpdater.Set(b => b.LatelyChkTime, entity.LatelyChkTime);
                                anySet = true;
                            }
                            // 「是否有效」为 false 时将批次置为失效
                            if (!entity.Status)
                            {
                                batchUpdater = batchUpdater.Set(b => b.Status, false);
                                anySet = true;
                            }
                            // Excel 填了最近购进时间时补写
                            if (entity.LastBuyinTime.HasValue)
                            {
                                batchUpdater = batchUpdater.Set(b => b.LastBuyinTime, entity.LastBuyinTime);
                                anySet = true;
                            }
                            // Runs inside the same transaction as the creation, so the batch and
                            // its extra fields commit or roll back together.
                            if (anySet) batchUpdater.ExecuteAffrows();

                            // Commits before the read below, so the row is stored even if that
                            // read later throws.
                            uow.Commit();
                        }
                        catch (System.Exception)
                        {
                            // Rolls back the creation and the field update, then rethrows to the
                            // row-level catch that records SystemError.
                            uow.Rollback();
                            throw;
                        }

                        // Reads the batch by tenant and business key to get its Id for ResultId;
                        // this runs after the commit, through Repo.Orm rather than the unit of
                        // work.
                        created = await Repo.Orm.Select<GoodsBatchEntity>()
                            .Where(b => b.TenantId == tenantId && b.GoodCode == entity.GoodCode && b.BatchNo == entity.BatchNo && b.IsChaiLing == entity.IsChaiLing)
                            .FirstAsync()
                            .ConfigureAwait(false);
                    }

                    // ResultId is the batch Id as text, which PhysicalDeleteByIdsAsync later
                    // parses back to a Guid.
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.RowIndex,
                        Status = ImportRowStatus.Success,
                        RawData = p.Raw,
                        ResultId = created?.Id.ToString() ?? string.Empty
                    });
                    // Recording the key makes any later row with the same key follow the duplicate
                    // path.
                    existingBatchKeys.Add(bizKey);
                }
                catch (System.Exception ex)
                {
                    // Any exception in this row, including a rolled-back write, becomes a
                    // SystemError row and the loop goes on.
                    result.Rows.Add(new ImportRowResult
                    {
                        RowIndex = p.RowIndex,
                        Status = ImportRowStatus.Failed,
                        RawData = p.Raw,
                        ErrorType = "SystemError",
                        ErrorMessage = ex.Message
                    });
                }
            }

            // Computes counters and the final status from the collected row results.
            RecountInternal(result);
            return result;
        }

        /// <summary>
        /// 撤销（物理删除）— 按 IDs 清理导入产生的批次记录。
        /// 流程：单 uow 内 ① 逆向回写 GoodsBaseinfoEntity.StockQuantity / ChaiLingStockQuantity
        ///                  ② 清理 GoodsBatchChangeRecordEntity（OrderType=采购入库 + Code/No/IsChaiLing 匹配）
        ///                  ③ 清理 GoodsBatchCostChangeRecordEntity（同上）
        ///                  ④ 最后物理删除 GoodsBatchEntity
        /// </summary>
        public override async Task<int> PhysicalDeleteByIdsAsync(List<string> resultIds)
        {
            // Null or empty input does nothing and returns 0 without opening a unit of work.
            if (resultIds == null || resultIds.Count == 0) return 0;

            // 解析 GUID，忽略非法值
            var validIds = new List<System.Guid>(resultIds.Count);
            // Strings that are not valid GUIDs are dropped silently; if none remain, 0 is
            // returned.
            foreach (var rid in resultIds)
            {
                var ok = System.Guid.TryParse(rid, out var g);
                if (ok) validIds.Add(g);
            }
            if (validIds.Count == 0) return 0;

            // Every statement below filters by this tenant explicitly, since global filters are
            // turned off.
            string tenantId = CurrentUser.TenantId ?? string.Empty;

            // Stock reversal, record cleanup and batch deletion share one unit of work, so any
            // failure rolls all of them back.
            using (var uow = Repo.Orm.CreateUnitOfWork())
            {
                try
                {
                    // 先列出要删除的 GoodsBatchEntity（含要逆向的 StockQuantity）
                    var batches = await uow.Orm.Select<GoodsBatchEntity>()
                        .DisableGlobalFilter()
                        .Where(b => b.TenantId == tenantId && validIds.Contains(b.Id))
                        .ToListAsync().ConfigureAwait(false);

                    // Nothing matched for this tenant, so the empty unit of work is committed and
                    // 0 returned.
                    if (batches.Count == 0)
                    {
                        uow.Commit();
                        return 0;
                    }

                    // ① 按 (GoodCode, IsChaiLing) 分组逆向回写商品库存
                    foreach (var grp in batches.GroupBy(b => new { b.GoodCode, b.IsChaiLing }))
                    {
                        // Sums the batches' current stock per goods code and flag; for example two
                        // whole-package batches holding 30 and 20 take 50 off StockQuantity.
                        var totalQty = grp.Sum(b => b.StockQuantity);
                        // A zero sum needs no stock update.
                        if (totalQty == 0) continue;

                        // Whole-package batches reduce StockQuantity, and split-unit batches
                        // reduce ChaiLingStockQuantity.
                        if (!grp.Key.IsChaiLing)
                        {
                            await uow.Orm.Update<GoodsBaseinfoEntity>()
                                .DisableGlobalFilter()
                                .Set(x => x.StockQuantity - totalQty)
                                .Where(x => x.TenantId == tenantId && x.GoodCode == grp.Key.GoodCode)
                                .ExecuteAffrowsAsync()
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            await uow.Orm.Update<GoodsBaseinfoEntity>()
                                .DisableGlobalFilter()
                                .Set(x => x.ChaiLingStockQuantity - totalQty)
                                .Where(x => x.TenantId == tenantId && x.GoodCode == grp.Key.GoodCode)
                                .ExecuteAffrowsAsync()
                                .ConfigureAwait(false);
                        }
                    }

                    // ②③ 清理变动流水与成本变动流水（OrderType=采购入库 + Code/No/IsChaiLing）
                    foreach (var b in batches)
                    {
                        // Copies the key into locals so the delete expressions capture values, not
                        // the loop variable.
                        var goodCode = b.GoodCode;
                        var batchNo = b.BatchNo;
                        var chai = b.IsChaiLing;
                        // Removes every 采购入库 change record with this tenant and key, whichever
                        // order wrote it.
                        await uow.Orm.Delete<GoodsBatchChangeRecordEntity>()
                            .DisableGlobalFilter()
                            .Where(c => c.TenantId == tenantId
                                && c.OrderType == OrderType.采购入库
                                && c.GoodCode == goodCode
                                && c.BatchNo == batchNo
                                && c.IsChaiLing == chai)
                            .ExecuteAffrowsAsync()
                            .ConfigureAwait(false);

                        // Removes cost change records with the same filter as the change records
                        // above.
                        await uow.Orm.Delete<GoodsBatchCostChangeRecordEntity>()
                            .DisableGlobalFilter()
                            .Where(c => c.TenantId == tenantId
                                && c.OrderType == OrderType.采购入库
                                && c.GoodCode == goodCode
                                && c.BatchNo == batchNo
                                && c.IsChaiLing == chai)
                            .ExecuteAffrowsAsync()
                            .ConfigureAwait(false);
                    }

                    // ④ 最后物理删除 GoodsBatchEntity
                    var deleted = await uow.Orm.Delete<GoodsBatchEntity>()
                        .DisableGlobalFilter()
                        .Where(b => b.TenantId == tenantId && validIds.Contains(b.Id))
                        .ExecuteAffrowsAsync()
                        .ConfigureAwait(false);

                    // Commits only after the stock reversal, both record deletes and the batch
                    // delete have all succeeded.
                    uow.Commit();
                    // Returns the number of batch rows deleted, not the number of Ids passed in.
                    return deleted;
                }
                catch
                {
                    // Any failure undoes the stock reversal and record deletes together before
                    // rethrowing.
                    uow.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Counts row results by status and sets the overall status unless it is already Aborted.
        /// </summary>
        private static void RecountInternal(ImportBatchResult result)
        {
            result.SuccessCount = result.Rows.Count(r => r.Status == ImportRowStatus.Success);
            result.OverwriteCount = result.Rows.Count(r => r.Status == ImportRowStatus.Overwritten);
            result.SkippedCount = result.Rows.Count(r => r.Status == ImportRowStatus.Skipped);
            result.FailedCount = result.Rows.Count(r => r.Status == ImportRowStatus.Failed);
            if (result.Status != "Aborted")
            {
                // Failed only when every row failed and at least one row exists; with no failures
                // and no skips the status is Success, which includes an empty import. Example: 10
                // rows with 8 successes and 2 skips gives PartialSuccess.
                if (result.FailedCount == result.TotalCount && result.TotalCount > 0)
                    result.Status = "Failed";
                else if (result.FailedCount == 0 && result.SkippedCount == 0)
                    result.Status = "Success";
                else
                    result.Status = "PartialSuccess";
            }
        }

        /// <summary>
        /// 供 CreateGoodsBatchRecord 使用的明细适配器，实现 ITradeGoodsBatchDetail 与 IOrderDetailEntity，
        /// 仅暴露导入所需字段。
        /// </summary>
        [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
        private class BatchImportDetailAdapter : BaseEntity,
            ITradeGoodsBatchDetail,
            IOrderDetailEntity
        {
            public string OrderNo { get; set; } = string.Empty;
            /// <summary>
            /// Left at 0, since the import passes exactly one detail per order.
            /// </summary>
            public int Index { get; set; }
            public string GoodCode { get; set; } = string.Empty;
            public string BatchNo { get; set; } = string.Empty;
            public bool IsChaiLing { get; set; }
            public string TradingUnit { get; set; } = string.Empty;
            public int Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal TotalAmt { get; set; }
            public decimal CostPrice { get; set; }
            public System.DateTime MftDate { get; set; }
            public System.DateTime UsefulDate { get; set; }
            public string MftDateEx { get; set; } = string.Empty;
            public string UsefulDateEx { get; set; } = string.Empty;
            public string SupplierId { get; set; } = string.Empty;
        }
    }
}
