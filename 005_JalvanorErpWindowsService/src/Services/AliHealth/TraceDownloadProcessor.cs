/*
 * Works through a queue of parent trace codes, fetches each parent's child codes from the
 * AliHealth relation API and appends them as trade moncode rows. It then writes a status back to
 * each queue row. DownloadAllAsync reads up to 2000 pending rows and DownloadOneAsync loads one
 * row by id. Both resolve the tenant, check the download switch and push a System audit context
 * before passing rows to DoDownloadOneAsync, which updates a shared TraceDownloadRunResult. Each
 * row runs in its own DI scope, and its errors are caught there, so one failing row does not stop
 * the others.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Services.AliHealth;

/// <summary>
/// 下载子码的执行核心：同步遍历 &lt;see cref="TraceDownloadQueueEntity"/>，
/// 调阿里云平台接口（&lt;see cref="AliHealthBlazorApiService.QueryRelationAsync"/>）下载子码，
/// 写入下级流水（&lt;see cref="IMoncodeRepositoryService.AppendDownloadedChildCodesAsync"/>），
/// 并按结果（成功 Done / 无子码 NoChild / 失败重试 Pending / 无父码 Failed）回写队列行。
/// 单行下载调用 &lt;see cref="DownloadOneAsync"/>；
/// 全队列下载调用 &lt;see cref="DownloadAllAsync"/>（带节流）。
/// </summary>
public class TraceDownloadProcessor
{
    /// <summary>
    /// Scopes are created briefly for queue reads and once per processed row, so the DAL, API
    /// service and unit of work are never shared across rows.
    /// </summary>
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly ISystemContext SystemContext;
    private readonly ILogger<TraceDownloadProcessor> Logger;

    /// <summary>两次 API 调用之间的间隔（毫秒），避免触发阿里云频控</summary>
    private const int ApiPaceDelayMs = 300;

    /// <summary>
    /// Throws on a null scope factory or system context; a null logger is accepted, and every
    /// Logger use goes through the null-conditional operator.
    /// </summary>
    public TraceDownloadProcessor(IServiceScopeFactory scopeFactory, ISystemContext systemContext, ILogger<TraceDownloadProcessor> logger)
    {
        this.ScopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
        this.SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        this.Logger = logger;
    }

    /// <summary>下载总开关状态（设置项）</summary>
    public bool IsDownloadEnabled() => this.SystemContext.Settings?.TraceDownloadEnabled == true;

    /// <summary>是否全自动模式（自动触发）</summary>
    public bool IsAutoEnabled() => this.SystemContext.Settings?.TraceDownloadAutoEnabled == true;

    /// <summary>
    /// 全队列下载（按队列起始时间过滤）遍历 Pending 行。
    /// </summary>
    public async Task<TraceDownloadRunResult> DownloadAllAsync(string? tenantOverride = null)
    {
        // One result object collects counters for every row in the run; Note is set only on early
        // exits.
        var result = new TraceDownloadRunResult();
        // tenantOverride 非空时优先使用，否则沿用 SystemContext.TenantId
        string tenantId = !string.IsNullOrWhiteSpace(tenantOverride) ? tenantOverride! : this.SystemContext.TenantId;
        // Without a tenant the run stops before the download switch is even checked, so Note
        // reports the tenant problem first.
        if (string.IsNullOrWhiteSpace(tenantId))
        {
            result.Note = "无租户上下文，未发起下载。";
            return result;
        }

        if (!IsDownloadEnabled())
        {
            result.Note = "下载总开关未开启，未发起下载。";
            return result;
        }

        // The pushed audit context uses an all-zero Guid string as user id and "System" as actor;
        // it is popped when the using block ends, after every row write.
        using (AmbientAuditContext.Push(new AuditContext(Guid.Empty.ToString(), "System", tenantId)))
        {
            // A configured start time of DateTime.MinValue or earlier, or a missing setting,
            // passes null to the query instead of a time filter.
            DateTime? queueStart = this.SystemContext.Settings?.TraceDownloadStartTime is { } st && st > DateTime.MinValue ? st : null;

            List<TraceDownloadQueueEntity> rows;
            using (IServiceScope readScope = ScopeFactory.CreateScope())
            {
                TraceDownloadQueueDal dal = readScope.ServiceProvider.GetRequiredService<TraceDownloadQueueDal>();
                // A read failure is logged and returns the result with no Note, so Summary then
                // shows all counters as zero.
                try { rows = dal.GetPendingEntities(tenantId, queueStart, 2000); }
                catch (Exception ex) { Logger?.LogError(ex, "TraceDownload: 读取 pending 队列失败"); return result; }
            }

            if (rows == null || rows.Count == 0) return result;

            // 含节流：保留 300ms 间隔
            bool first = true;
            foreach (TraceDownloadQueueEntity row in rows)
            {
                // The delay runs between calls, not before the first one: 3 rows give 2 waits, 600
                // ms in total.
                if (!first) await Task.Delay(ApiPaceDelayMs);
                first = false;
                // Rows run one after another; each call has finished and written its queue status
                // before the next delay starts.
                await DoDownloadOneAsync(tenantId, row, result);
            }
            return result;
        }
    }

    /// <summary>
    /// 下载单行（「一键下载」带参数按钮）。
    /// </summary>
    public async Task<TraceDownloadRunResult> DownloadOneAsync(string id, string? tenantOverride = null)
    {
        var result = new TraceDownloadRunResult();
        string tenantId = !string.IsNullOrWhiteSpace(tenantOverride) ? tenantOverride! : this.SystemContext.TenantId;
        if (string.IsNullOrWhiteSpace(tenantId))
        {
            result.Note = "无租户上下文，未发起下载。";
            return result;
        }
        // The id is checked before the switch, so an empty id reports an invalid row even when
        // downloads are off.
        if (string.IsNullOrWhiteSpace(id))
        {
            result.Note = "该行无效，无法下载。";
            return result;
        }
        if (!IsDownloadEnabled())
        {
            result.Note = "下载总开关未开启，未发起下载。";
            return result;
        }

        using (AmbientAuditContext.Push(new AuditContext(Guid.Empty.ToString(), "System", tenantId)))
        {
            TraceDownloadQueueEntity? row;
            using (IServiceScope readScope = ScopeFactory.CreateScope())
            {
                TraceDownloadQueueDal dal = readScope.ServiceProvider.GetRequiredService<TraceDownloadQueueDal>();
                // The lookup takes the tenant too, so a row that belongs to another tenant comes
                // back null and is reported as not found.
                row = dal.GetById(id, tenantId);
            }

            if (row is null)
            {
                result.Note = $"未找到下载任务（租户 {tenantId}）。";
                return result;
            }

            await DoDownloadOneAsync(tenantId, row, result);
        }

        return result;
    }

    /// <summary>
    /// 下载单行的全部核心：拉子码 → 入库流水 → 回写队列状态。
    /// 调用方（<see cref="DownloadAllAsync"/> / <see cref="DownloadOneAsync"/>）负责租户上下文推入、开关检查与 API 节流。
    /// </summary>
    private async Task DoDownloadOneAsync(string tenantId, TraceDownloadQueueEntity row, TraceDownloadRunResult result)
    {
        // A null row counts as Skipped and gets no queue write-back, because it has no Id to
        // update.
        if (row is null) { result.Skipped++; return; }

        using (IServiceScope scope = ScopeFactory.CreateScope())
        {
            TraceDownloadQueueDal dal = scope.ServiceProvider.GetRequiredService<TraceDownloadQueueDal>();
            AliHealthBlazorApiService apiSvc = scope.ServiceProvider.GetRequiredService<AliHealthBlazorApiService>();

            // No parent code means the row is marked Failed rather than retried, since a retry has
            // nothing to query.
            if (string.IsNullOrWhiteSpace(row.ParentCode))
            {
                dal.MarkFailedById(row.Id, "该行无父码，无法下载子码");
                result.Failed++;
                return;
            }

            try
            {
                (List<Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain>? relations, string errMsg) =
                    await apiSvc.QueryRelationAsync(row.ParentCode!);

                // A non-empty error message means the API call failed: any relations are ignored
                // and the row goes back to Pending with that message.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    // 接口失败视为可重试
                    dal.MarkPendingRetryById(row.Id, errMsg);
                    result.Retried++;
                    return;
                }

                // 解析子码：取关系树内出现过的所有 CodeInfo，
                //  排除根父码本身，按 Code 去重，保留包装层级，组装成流水实体

                List<(string Code, string PackLevel)> children = new();
                // Ordinal dedupe keeps the first pack level seen. Example: parent P with codes P,
                // A(level 1), A(level 2), B gives children A(1) and B.
                System.Collections.Generic.HashSet<string> seen = new(StringComparer.Ordinal);
                if (relations != null)
                {
                    foreach (AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain dto in relations)
                    {
                        if (dto?.CodeRelationList == null) continue;
                        IEnumerable<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain> infos = dto.CodeRelationList;
                        foreach (AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain info in infos)
                        {
                            string? code = info?.Code;
                            if (string.IsNullOrWhiteSpace(code)) continue;
                            if (string.Equals(code, row.ParentCode, StringComparison.Ordinal)) continue;
                            if (seen.Add(code)) children.Add((code, info!.CodePackLevel ?? string.Empty));
                        }
                    }
                }

                // An empty child list is still marked as a success with count 0, but it is counted
                // as NoChild, not Downloaded.
                if (children.Count == 0)
                {
                    // 最小包装（无下级）或暂无关联关系
                    dal.MarkSuccessById(row.Id, 0, "无子码（最小包装或暂无关联关系）");
                    result.NoChild++;
                    return;
                }

                // Each child takes goods, batch and list from the queue row, uses its code as both
                // MonCode and Code, and has quantity 1.
                List<TradeMoncodeEntity> childMoncodes = children.Select(c => new TradeMoncodeEntity
                {
                    GoodCode = row.GoodCode, BatchNo = row.BatchNo, ListId = row.ListId,
                    MonCode = c.Code, Code = c.Code, CodeLevel = c.PackLevel,
                    Quantity = 1, ParentCode = row.ParentCode,
                }).ToList();

                IJalvanorUnitOfWork? lu = scope.ServiceProvider.GetRequiredService<IJalvanorUnitOfWork>();
                IMoncodeRepositoryService moncodeRepo = scope.ServiceProvider.GetRequiredService<IMoncodeRepositoryService>();

                // The append runs inside an explicit transaction on the scope's unit of work, so a
                // failed insert is rolled back before the row is marked.
                await lu.BeginTransactionAsync();
                int added;
                try
                {
                    // A missing BillTime falls back to the current local time. The repository
                    // returns the count it added, which is reported beside the downloaded count.
                    added = await moncodeRepo.AppendDownloadedChildCodesAsync(lu.FreeSqlUnitOfWork, tenantId, row.OrderNo, row.BillTime ?? DateTime.Now, childMoncodes);
                    await lu.CommitAsync();
                }
                catch
                {
                    // Rolls back, then rethrows to the outer catch, which returns the row to
                    // Pending.
                    await lu.RollbackAsync();
                    throw;
                }

                // The queue row is marked only after commit; the message records both the
                // downloaded child count and the added row count.
                dal.MarkSuccessById(row.Id, children.Count, $"下载子码 {children.Count} 个，新增入库流水 {added} 条");
                result.Downloaded++;
                result.ChildCodes += children.Count;
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "TraceDownload: 下载父码 {ParentCode} 子码异常", row.ParentCode!);
                // Any exception, including from the API call or the transaction, puts the row back
                // to Pending, with the exception message as the reason.
                dal.MarkPendingRetryById(row.Id, "下载异常: " + ex.Message);
                result.Retried++;
            }
        }
    }
}

/// <summary>
/// 下载结果汇总（<see cref="TraceDownloadProcessor"/>.DownloadAllAsync）。
/// </summary>
public class TraceDownloadRunResult
{
    /// <summary>成功下载父码（回写队列状态=Done）的次数</summary>
    public int Downloaded { get; set; }
    /// <summary>成功下载的子码数量（多次下载叠加）</summary>
    public int ChildCodes { get; set; }
    /// <summary>无子码（如最小包装）的次数</summary>
    public int NoChild { get; set; }
    /// <summary>本次失败回队列等待下次重试的次数（状态回 Pending）</summary>
    public int Retried { get; set; }
    /// <summary>本次因不可恢复错误而标记为失败的次数（状态是 Failed）</summary>
    public int Failed { get; set; }
    /// <summary>队列行为空导致跳过的次数</summary>
    public int Skipped { get; set; }
    /// <summary>处理说明（未下载/无租户/开关未开等）；存在时作为通知消息文本</summary>
    public string Note { get; set; } = string.Empty;

    /// <summary>汇总文本，用于通知面板显示</summary>
    public string Summary => !string.IsNullOrEmpty(Note) ? Note : $"成功 {Downloaded} 个父码、下载子码 {ChildCodes} 个；无子码 {NoChild} 个、待重试 {Retried} 个、失败 {Failed} 个";
}
