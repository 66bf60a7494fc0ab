/*
 * Reports trace codes from a per-tenant queue to the health platform in two stages and tracks the
 * platform's verdict. UploadAllBillAsync reads up to 2000 pending rows, groups them by bill code,
 * reloads each bill in full and hands it to DoUploadBillAsync. That method gates by order type,
 * checks the parties, the code limit and code activation, then uploads and moves the bill to
 * processing or failed. Afterwards UploadAllBillAsync, like UpdateBillStatusAsync, loads up to 200
 * processing rows, and CallbackOneBillAsync asks the platform for each bill's status, writing
 * success or failed, or leaving the row untouched when the query fails. UploadOneBillAsync runs
 * the same upload for one bill without the type gate and checks its status straight away. Each
 * entry point stops early in developer mode, in a training set or without a tenant, opens its own
 * service scope and tallies counts in a TraceUploadRunResult.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AliHealth
{
    /// <summary>
    /// 追溯码（药品码连）上报处理器：从 TraceUploadQueue 捞取待上报/待回查记录、聚合成单据、
    /// 调阿里健康 API 上报并回查单据状态。
    ///
    /// Phase 1（上报）：
    /// - 租户级开关 TraceUploadEnabled + 按单据类型分的开关 TraceUploadEnable{XS|TR|RK|TC|XH}
    /// - 开始时间 TraceUploadStartTime 过滤（早于起始时间的单据不上报）
    /// - 上限校验：零售 3500 / 入出库 10000，超限整单置 failed
    /// - 上传前码激活状态预检
    ///
    /// Phase 2（状态回查）：
    /// - 仅回查 status=processing；QueryBillStatus 失败不改队列
    /// - Success        → success
    /// - PartialSuccess → 单据置 success；调 QueryPartSuccessFailedCodes，失败码置 failed（写入失败原因）
    /// - Failed         → failed
    /// </summary>
    public class TraceUploadProcessor
    {
        /// <summary>
        /// Used to open a fresh scope for each run, so the queue DAL and the API service are
        /// resolved and disposed with that run.
        /// </summary>
        private readonly IServiceScopeFactory ScopeFactory;
        private readonly ISystemContext SystemContext;
        private readonly IDeveloperModeService DeveloperMode;
        private readonly ILogger<TraceUploadProcessor> Logger;

        /// <summary>
        /// Cap on distinct codes per bill: the retail cap applies when the mapping rule targets
        /// InoutsaleCommon and the other cap applies to every other API, so a retail bill with 3501
        /// codes is failed without any request.
        /// </summary>
        private const int RetailCodeLimit = 3500;
        private const int InOutCodeLimit = 10000;

        /// <summary>
        /// 单据间调用节流
        /// </summary>
        private const int ApiPaceDelayMs = 300;

        /// <summary>
        /// Every dependency except the logger is required; the logger may be null, which is why
        /// each log call below uses the null-conditional operator.
        /// </summary>
        public TraceUploadProcessor(IServiceScopeFactory scopeFactory, ISystemContext systemContext, IDeveloperModeService developerMode, ILogger<TraceUploadProcessor> logger)
        {
            ScopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
            DeveloperMode = developerMode ?? throw new ArgumentNullException(nameof(developerMode));
            Logger = logger;
        }

        /// <summary>
        /// Missing settings count as switched off.
        /// </summary>
        public bool IsUploadEnabled()
        {
            return SystemContext.Settings?.TraceUploadEnabled ?? false;
        }

        /// <summary>
        /// Missing settings count as switched off.
        /// </summary>
        public bool IsAutoEnabled()
        {
            return SystemContext.Settings?.TraceUploadAutoEnabled ?? false;
        }

        /// <summary>
        /// True when at least one of the five per-type switches is on; with no settings it returns
        /// false.
        /// </summary>
        public bool AnyTypeEnabled()
        {
            var s = SystemContext.Settings;
            if (s == null) return false;
            return s.TraceUploadEnableXS || s.TraceUploadEnableTR || s.TraceUploadEnableRK
                || s.TraceUploadEnableTC || s.TraceUploadEnableXH;
        }

        /// <summary>
        /// Phase 1 - 上报：处理所有待上报的码单据，随后回查 processing 单据。
        /// </summary>
        public async Task<TraceUploadRunResult> UploadAllBillAsync(string? tenantOverride = null)
        {
            var result = new TraceUploadRunResult();

            // Developer mode is tested first, so when both conditions hold the note names
            // developer mode.
            if (DeveloperMode.IsEnabled || AccountSetContext.IsTrainingSet)
            {
                var reason = DeveloperMode.IsEnabled ? "开发者模式已开启" : "当前为培训测试账套";
                result.Note = $"{reason}，未发起上报。";
                Logger?.LogInformation("追溯码上报已跳过：{Reason}。", reason);
                return result;
            }

            // A blank override falls back to the context tenant, so passing null or whitespace is
            // the same as passing nothing.
            var tenantId = string.IsNullOrWhiteSpace(tenantOverride)
                ? SystemContext.TenantId
                : tenantOverride;
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                result.Note = "无租户上下文，未发起上报。";
                return result;
            }

            if (!IsUploadEnabled())
            {
                result.Note = "上报总开关未开启，未发起上报。";
                return result;
            }

            var settings = SystemContext.Settings;
            // Maps each per-type switch to its order type; with null settings the set stays empty
            // and the type gate then skips every bill.
            var enabledTypes = new HashSet<OrderType>();
            if (settings != null)
            {
                if (settings.TraceUploadEnableXS) enabledTypes.Add(OrderType.零售订单);
                if (settings.TraceUploadEnableTR) enabledTypes.Add(OrderType.批发订单);
                if (settings.TraceUploadEnableRK) enabledTypes.Add(OrderType.入库单);
                if (settings.TraceUploadEnableTC) enabledTypes.Add(OrderType.出库单);
                if (settings.TraceUploadEnableXH) enabledTypes.Add(OrderType.销后单);
            }

            // The scope lasts until the method returns, covering both the upload stage and the
            // status stage.
            using var scope = ScopeFactory.CreateScope();
            var dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
            var api = scope.ServiceProvider.GetRequiredService<AliHealthBlazorApiService>();

            var startTime = settings?.TraceUploadStartTime;
            // An unset start time, or one equal to DateTime.MinValue, means no date filter is
            // passed to the queue read.
            DateTime? startTimeFilter = startTime != null && startTime.Value > DateTime.MinValue
                ? startTime.Value
                : null;

            // ===== 上报阶段 =====

            List<TraceUploadQueueEntity>? pendingRows = null;
            try
            {
                // At most 2000 rows are read per run; each bill found is then reloaded in full
                // before upload.
                pendingRows = dal.GetPendingEntities(tenantId, startTimeFilter, 2000);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "TraceUpload: 读取 pending 队列失败");
            }

            // A failed read leaves pendingRows null, which skips the upload stage while the status
            // stage below still runs.
            if (pendingRows != null && pendingRows.Count > 0)
            {
                var firstUpload = true;
                // Rows are grouped by bill code with null folded to empty and blank keys dropped,
                // so queue rows without a bill code are never uploaded.
                foreach (var bill in pendingRows
                             .GroupBy(r => r.BillCode ?? string.Empty)
                             .Where(g => !string.IsNullOrWhiteSpace(g.Key)))
                {
                    // 单据间短暂节流
                    if (!firstUpload) await Task.Delay(ApiPaceDelayMs);
                    firstUpload = false;

                    // The capped read may hold only part of a bill, hence the reload by code; if
                    // the reload comes back empty, the grouped rows are used instead.
                    var billRows = dal.GetBillEntities(bill.Key, tenantId);
                    if (billRows == null || billRows.Count == 0) billRows = bill.ToList();
                    // The type gate is on here, so a bill whose order type is missing from
                    // enabledTypes is counted as skipped.
                    await DoUploadBillAsync(dal, api, tenantId, bill.Key, billRows, enabledTypes, enforceTypeGate: true, result);
                }
            }

            // ===== 回查阶段 =====
            List<TraceUploadRecord>? processingRows = null;
            try
            {
                // Runs after the uploads, so bills just moved to processing are included in the
                // same run's status check, up to 200 rows.
                processingRows = dal.GetProcessingItems(tenantId, 200);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "TraceUpload: 读取 processing 队列失败");
            }

            if (processingRows != null && processingRows.Count > 0)
            {
                await CallbackProcessingAsync(dal, api, tenantId, processingRows, result);
            }

            return result;
        }

        /// <summary>
        /// 单行手动上报：走与 Phase1 相同的路径（映射/校验/上限/API/总开关），只跳过单据类型开关检查。
        /// </summary>
        public async Task<TraceUploadRunResult> UploadOneBillAsync(string billCode, string? tenantOverride = null)
        {
            var result = new TraceUploadRunResult();

            if (DeveloperMode.IsEnabled || AccountSetContext.IsTrainingSet)
            {
                var reason = DeveloperMode.IsEnabled ? "开发者模式已开启" : "当前为培训测试账套";
                result.Note = $"{reason}，未发起上报。";
                Logger?.LogInformation("追溯码单行上报已跳过：{Reason}。", reason);
                return result;
            }

            var tenantId = string.IsNullOrWhiteSpace(tenantOverride)
                ? SystemContext.TenantId
                : tenantOverride;
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                result.Note = "无租户上下文，未发起上报。";
                return result;
            }

            if (string.IsNullOrWhiteSpace(billCode))
            {
                result.Note = "该行无单据号，无法上报。";
                return result;
            }

            if (!IsUploadEnabled())
            {
                result.Note = "上报总开关未开启，未发起上报。";
                return result;
            }

            using var scope = ScopeFactory.CreateScope();
            var dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
            var api = scope.ServiceProvider.GetRequiredService<AliHealthBlazorApiService>();

            // A bill with no queue rows returns with only a note and zero counts.
            var billRows = dal.GetBillEntities(billCode, tenantId);
            if (billRows == null || billRows.Count == 0)
            {
                result.Note = $"未找到单据 {billCode} 的队列记录（租户 {tenantId}）。";
                return result;
            }

            // No type set is passed because the gate is off, so this path uploads a bill whatever
            // its per-type switch says.
            await DoUploadBillAsync(dal, api, tenantId, billCode, billRows,
                null, enforceTypeGate: false, result);

            // 手动上报后立即回查该单状态（无论成功/失败）
            await CallbackOneBillAsync(dal, api, tenantId, billCode, billRows[0].BillTime, result);

            return result;
        }

        /// <summary>
        /// Phase 2 - 状态回查：对 processing 状态的单据逐单回查。
        /// </summary>
        public async Task<TraceUploadRunResult> UpdateBillStatusAsync(string? tenantOverride = null)
        {
            var result = new TraceUploadRunResult();

            // Unlike the upload entry points, this path does not test the master upload switch, so
            // processing bills are still checked while uploading is switched off.
            if (DeveloperMode.IsEnabled)
            {
                result.Note = "开发者模式已开启，跳过状态回查。";
                return result;
            }
            if (AccountSetContext.IsTrainingSet)
            {
                result.Note = "当前为培训测试账套，跳过状态回查。";
                return result;
            }

            var tenantId = string.IsNullOrWhiteSpace(tenantOverride)
                ? SystemContext.TenantId
                : tenantOverride;
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                result.Note = "无租户上下文，跳过状态回查。";
                return result;
            }

            using var scope = ScopeFactory.CreateScope();
            var dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
            var api = scope.ServiceProvider.GetRequiredService<AliHealthBlazorApiService>();

            List<TraceUploadRecord>? processing;
            try
            {
                processing = dal.GetProcessingItems(tenantId, 200);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "TraceUpload: 读取 processing 队列失败");
                // A read failure ends the call with zero counts, whereas UploadAllBillAsync logs
                // it and carries on.
                return result;
            }

            if (processing == null || processing.Count == 0)
            {
                return result;
            }

            await CallbackProcessingAsync(dal, api, tenantId, processing, result);
            return result;
        }

        /// <summary>
        /// Phase 2 核心：按单据分组，逐单回查状态。
        /// </summary>
        private async Task CallbackProcessingAsync(
            TraceUploadQueueDal dal,
            AliHealthBlazorApiService api,
            string tenantId,
            List<TraceUploadRecord> processing,
            TraceUploadRunResult result)
        {
            // Rows with a blank bill code are dropped, and each bill is checked once using the
            // bill time of the first row in its group.
            var groups = processing
                .Where(p => !string.IsNullOrWhiteSpace(p.BillCode))
                .GroupBy(p => p.BillCode)
                .ToList();

            var first = true;
            foreach (var g in groups)
            {
                // 单据间回查节流
                if (!first) await Task.Delay(ApiPaceDelayMs);
                first = false;
                await CallbackOneBillAsync(dal, api, tenantId, g.Key, g.First().BillTime, result);
            }
        }

        // ============================================================
        // 私有：单据级上报
        // ============================================================
        private async Task DoUploadBillAsync(
            TraceUploadQueueDal dal,
            AliHealthBlazorApiService api,
            string tenantId,
            string billCode,
            List<TraceUploadQueueEntity> billRows,
            HashSet<OrderType>? enabled,
            bool enforceTypeGate,
            TraceUploadRunResult result)
        {
            // Empty input counts as skipped and writes nothing to the queue.
            if (billRows == null || billRows.Count == 0)
            {
                result.Skipped++;
                return;
            }

            // All header values (order type, parties, bill type, physic type and time) come from
            // the first row; the other rows only contribute their trace codes.
            var first = billRows[0];
            var orderType = first.OrderType;

            if (enforceTypeGate && (enabled == null || !enabled.Contains(orderType)))
            {
                result.Skipped++;
                return;
            }

            // Order types with no mapping rule are counted as skipped and keep their current queue
            // status.
            var rule = TraceUploadMapping.Get(orderType);
            if (rule == null)
            {
                result.Skipped++;
                return;
            }

            // Blank codes are dropped and duplicates removed before counting, so rows with codes
            // A, A, B and one empty code give 2 codes to upload.
            var codes = billRows
                .Select(r => r.TraceCode)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct()
                .ToList();

            // A bill with no usable code is marked failed instead of being sent.
            if (codes.Count == 0)
            {
                dal.UpdateUploadStatusByBillCode(billCode, tenantId, "failed", null, "该单无有效追溯码");
                result.Failed++;
                return;
            }

            var isRetail = rule.Api == TraceUploadApi.InoutsaleCommon;
            var fromUser = first.FromUserId ?? string.Empty;
            var toUser = first.ToUserId ?? string.Empty;

            // A missing bill type falls back to the rule's bill type, a missing physic type to 3
            // and a missing bill time to the current local time.
            int billType = first.BillType ?? (int)rule.BillType;
            int physicType = first.PhysicType ?? 3;
            DateTime billTime = first.BillTime ?? DateTime.Now;

            // Retail bills go ahead with an empty sender sent as an empty string; other types need
            // both sender and receiver, or the bill is failed with both values quoted in the
            // message.
            if (isRetail)
            {
                if (string.IsNullOrWhiteSpace(fromUser))
                {
                    fromUser = string.Empty;
                }
            }
            else if (string.IsNullOrWhiteSpace(fromUser) || string.IsNullOrWhiteSpace(toUser))
            {
                dal.UpdateUploadStatusByBillCode(
                    billCode, tenantId, "failed", null,
                    $"发货/收货企业 ent_id 缺失(from='{fromUser}', to='{toUser}')，无法上报；请在码上放心设置/供货商资料维护企业编码后重试");
                result.Failed++;
                return;
            }

            var totalCount = rule.Api == TraceUploadApi.InoutsaleCommon ? RetailCodeLimit : InOutCodeLimit;
            if (codes.Count > totalCount)
            {
                dal.UpdateUploadStatusByBillCode(
                    billCode, tenantId, "failed", null,
                    $"单据追溯码 {codes.Count} 条超过平台上限 {totalCount}，需拆单后再报");
                result.Failed++;
                return;
            }

            // ===== 上传前码激活状态预检 =====
            try
            {
                // If the precheck returns an error text or finds no inactive codes, the upload
                // goes ahead unchanged.
                var (inactiveCodes, queryError) = await api.QueryInactiveCodesAsync(codes);
                if (string.IsNullOrEmpty(queryError) && inactiveCodes != null && inactiveCodes.Count > 0)
                {
                    // Compared against the distinct code count; when every code is inactive, the
                    // bill is set back to pending with a note and counted as skipped rather than
                    // failed.
                    if (inactiveCodes.Count >= codes.Count)
                    {
                        // 整批均未激活：置回 pending 暂缓上报，下个上报周期重试。
                        dal.UpdateUploadStatusByBillCode(
                            billCode, tenantId, "pending", null,
                            $"全部 {codes.Count} 个追溯码未激活，暂缓上报（待生产企业激活后自动重试）");
                        result.Skipped++;
                        return;
                    }

                    // 部分未激活：整单照常上传，仅记录日志便于排查。
                    Logger?.LogInformation(
                        "TraceUpload: 单据 {BillCode} 有 {Inactive}/{Total} 个追溯码未激活，整单按部分解析上传",
                        billCode, inactiveCodes.Count, codes.Count);
                }
            }
            catch (Exception ex)
            {
                // 预检异常不阻断主流程。
                Logger?.LogWarning(ex, "TraceUpload: 单据 {BillCode} 码激活预检异常，跳过预检照常上传", billCode);
            }

            // Codes are sent as one comma-joined string, for example "A,B" for two codes.
            var traceCodes = string.Join(",", codes);

            try
            {
                if (isRetail)
                {
                    // The retail result is judged by the ok flag; on success the returned serial
                    // number is stored, or the bill code when no serial number came back.
                    var (ok, serialNo, errMsg) = await api.UploadRetailAsync(
                        billCode, billTime, billType, physicType, fromUser, traceCodes);
                    if (ok)
                    {
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "processing",
                            string.IsNullOrWhiteSpace(serialNo) ? billCode : serialNo);
                        result.Uploaded++;
                    }
                    else
                    {
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "failed", null, errMsg ?? "上报失败");
                        result.Failed++;
                    }
                }
                else
                {
                    // The in/out result is judged only by an empty error message, and any error
                    // text marks the bill failed with that text.
                    var (serialNo, errMsg) = await api.UploadInOutBillAsync(
                        billCode, billTime, billType, fromUser, toUser, traceCodes, physicType);
                    if (string.IsNullOrEmpty(errMsg))
                    {
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "processing",
                            string.IsNullOrWhiteSpace(serialNo) ? billCode : serialNo);
                        result.Uploaded++;
                    }
                    else
                    {
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "failed", null, errMsg);
                        result.Failed++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during either upload marks the whole bill failed and stores the
                // exception text.
                Logger?.LogError(ex, "TraceUpload: 上报单据 {BillCode} 异常", billCode);
                dal.UpdateUploadStatusByBillCode(billCode, tenantId, "failed", null, "上报异常: " + ex.Message);
                result.Failed++;
            }
        }

        /// <summary>
        /// 单单状态回查：QueryBillStatus 三态（Success / PartialSuccess / Failed），查询失败跳过。
        /// PartialSuccess 需再调 QueryPartSuccessFailedCodes，将失败码置 failed。
        /// </summary>
        private async Task CallbackOneBillAsync(
            TraceUploadQueueDal dal,
            AliHealthBlazorApiService api,
            string tenantId,
            string billCode,
            DateTime? billTime,
            TraceUploadRunResult result)
        {
            // A blank bill code returns without a query and without touching any counter.
            if (string.IsNullOrWhiteSpace(billCode)) return;

            try
            {
                var (status, statusMsg, errMsg) = await api.QueryBillStatusAsync(billCode, billTime);

                if (!string.IsNullOrEmpty(errMsg))
                {
                    // 平台异常 → 本轮跳过，保持 processing 待下轮回查。
                    return;
                }

                // A status value outside these three cases leaves the queue and the counters
                // unchanged.
                switch (status)
                {
                    case TraceBillStatus.Success:
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "success");
                        result.ConfirmedSuccess++;
                        break;

                    case TraceBillStatus.PartialSuccess:
                        // 部分成功：单据行 → success；失败码按原因分组置 failed。
                        var (failedCodes, detailErr) = await api.QueryPartSuccessFailedCodesAsync(billCode);
                        if (!string.IsNullOrEmpty(detailErr))
                        {
                            // 码级查询失败 → 跳过本单，下轮再试，不误改队列。
                            return;
                        }

                        if (failedCodes == null || failedCodes.Count == 0)
                        {
                            // 平台报部分成功但无失败码，按整单 success 处理。
                            dal.UpdateUploadStatusByBillCode(billCode, tenantId, "success");
                            result.ConfirmedSuccess++;
                            break;
                        }

                        // The whole bill is first marked success, then failed codes are
                        // overwritten to failed with one update per distinct reason; codes x and y
                        // with reason R plus z with reason S give two calls.
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "success");
                        foreach (var byReason in failedCodes.GroupBy(f => f.reason))
                        {
                            dal.UpdateCodeStatusByCodes(
                                billCode, tenantId,
                                byReason.Select(f => f.code).ToList(),
                                "failed",
                                byReason.Key);
                        }
                        // The bill counts once as a confirmed success while ConfirmedFailed grows
                        // by the number of failed codes, so that counter mixes bills and codes.
                        result.ConfirmedSuccess++;
                        result.ConfirmedFailed += failedCodes.Count;
                        break;

                    case TraceBillStatus.Failed:
                        // Stores the platform's status message, or a fixed fallback text when it
                        // is null.
                        dal.UpdateUploadStatusByBillCode(billCode, tenantId, "failed", null,
                            statusMsg ?? "平台处理失败");
                        result.ConfirmedFailed++;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the bill keeps its processing status and nothing
                // is counted.
                Logger?.LogError(ex, "TraceUpload: 回查单据 {BillCode} 异常", billCode);
            }
        }
    }

    /// <summary>
    /// 追溯码上报（药品码连）单次执行结果。
    /// </summary>
    public class TraceUploadRunResult
    {
        /// <summary>本次成功提交的单据数。</summary>
        public int Uploaded { get; set; }

        /// <summary>本次被阿里健康平台判定上报失败或字段校验失败的单据数。</summary>
        public int Failed { get; set; }

        /// <summary>因未发起请求而跳过的单据数（单据类型未开启、无映射规则、追溯码均未激活等）。</summary>
        public int Skipped { get; set; }

        /// <summary>QueryBillStatus 回查确认成功的单据数（PartialSuccess 也归入此计数）。</summary>
        public int ConfirmedSuccess { get; set; }

        /// <summary>QueryBillStatus 回查或 QueryPartSuccessFailedCodes 确认失败的单据/码合计数。</summary>
        public int ConfirmedFailed { get; set; }

        /// <summary>汇总文本（成功/失败/跳过/回查结果），用于界面提示。</summary>
        public string Summary
        {
            get
            {
                // A non-empty Note replaces the counter summary entirely, so runs that stopped
                // early report only their reason.
                if (!string.IsNullOrEmpty(Note))
                    return Note;
                return $"提交 {Uploaded} 单、失败 {Failed} 单、跳过 {Skipped} 单；" +
                       $"回查确认成功 {ConfirmedSuccess} 单、失败 {ConfirmedFailed} 单";
            }
        }

        /// <summary>未执行时的原因说明。</summary>
        public string Note { get; set; } = string.Empty;
    }
}
