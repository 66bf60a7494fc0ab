/*
 * Exposes per-tenant counts for the trace upload queue to POS pages. Pending, success and failed
 * counts are cached in fields, refreshed by a timer (first after 3 s, then every 30 s) and by
 * explicit calls. Each database access opens its own DI scope to resolve TraceUploadQueueDal and
 * filters by the SystemContext tenant. Timer ticks raise OnStatusChanged only when a count
 * changed, while RefreshCounts always raises it. Timer callbacks run on thread-pool threads, so
 * subscribers may be called off the UI thread. The service also resets failed items and has a
 * static parser for trace codes in remarks.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// POS 端追溯上报状态暴露服务。
    /// 页面通过此服务查询上报队列状态、最近上报记录，以及手动重试失败项。
    /// 后台定时器每 30 秒刷新一次计数快照，避免页面高频查库。
    /// </summary>
    public class PosTraceUploadService : IDisposable
    {
        private readonly IServiceScopeFactory ScopeFactory;
        private readonly ISystemContext SystemContext;
        private readonly System.Threading.Timer RefreshTimer;

        /// <summary>
        /// Written with Interlocked.Exchange in QueryCounts and read through the properties,
        /// because timer ticks and page calls can update them at the same time.
        /// </summary>
        private int PendingCountField;
        private int SuccessCountField;
        private int FailedCountField;

        //---------------属性------------------
        /// <summary>当前待上报数量（0=全部已上报完成）</summary>
        public int PendingCount => PendingCountField;
        /// <summary>已上报成功数量</summary>
        public int SuccessCount => SuccessCountField;
        /// <summary>上报失败数量（需手动重试）</summary>
        public int FailedCount => FailedCountField;
        /// <summary>是否有待上报项（页面徽标显隐）</summary>
        public bool HasPending => PendingCountField > 0;

        /// <summary>状态变化时触发（页面需订阅后调用 InvokeAsync(StateHasChanged)）。</summary>
        public event Action? OnStatusChanged;

        /// <summary>
        /// The timer starts here, so the first query runs about 3 seconds after construction
        /// whether or not any page has subscribed.
        /// </summary>
        public PosTraceUploadService(IServiceScopeFactory scopeFactory, ISystemContext systemContext)
        {
            ScopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));

            // POS 端定时刷新队列统计：每 30 秒拉一次快照，避免高频查库
            RefreshTimer = new System.Threading.Timer(
                OnRefreshTimer, null,
                TimeSpan.FromSeconds(3),   // 启动后 3 秒首次拉取
                TimeSpan.FromSeconds(30)   // 之后每 30 秒刷新
            );
        }

        //---------------公共方法------------------

        /// <summary>手动刷新计数（页面初始化或操作后调用）。</summary>
        public void RefreshCounts()
        {
            // Notifies even when QueryCounts found no change or swallowed an error, so a caller
            // always gets one callback.
            QueryCounts();
            OnStatusChanged?.Invoke();
        }

        /// <summary>
        /// 获取最近上报的记录，在 POS 端弹窗/详情页展示。
        /// </summary>
        /// <param name="limit">返回条数（默认 20）。</param>
        public List<TraceUploadRecord> GetRecentUploads(int limit = 20)
        {
            using IServiceScope scope = ScopeFactory.CreateScope();
            TraceUploadQueueDal dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
            return dal.GetRecentUploads(SystemContext.TenantId, limit);
        }

        /// <summary>
        /// 手动触发：把所有 FAILED 状态项重置为 PENDING，等待后台重试。
        /// </summary>
        /// <returns>被重置的项数。</returns>
        public int RetryAllFailed()
        {
            using IServiceScope scope = ScopeFactory.CreateScope();
            TraceUploadQueueDal dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
            // Counts are refreshed right away, so pages see the failed count move to pending
            // without waiting up to 30 seconds for the timer.
            int resetCount = dal.ResetFailedToPending(SystemContext.TenantId);
            RefreshCounts(); // 刷新计数
            return resetCount;
        }

        /// <summary>
        /// 清除失败提示——注意：只是重新拉取计数刷新显示，
        /// 队列里的 FAILED 条目还在，不直接清队列，避免误删仍需二次处理的上报项。
        /// </summary>
        public void ClearFailedCount() => RefreshCounts();

        /// <summary>
        /// 从销售出库单备注中提取追溯码（格式："[追溯码] {code}"）。
        /// 没有追溯码或不足 16 位返回 null。
        /// </summary>
        public static string? ExtractTraceCode(string? remark)
        {
            // Only the first occurrence of the prefix is examined. For "x[追溯码] 1234567890123456
            // y", digits are scanned from just after the prefix up to the space, giving a 16-digit
            // code.
            if (string.IsNullOrEmpty(remark)) return null;
            const string prefix = "[追溯码] ";
            int idx = remark.IndexOf(prefix, StringComparison.Ordinal);
            if (idx < 0) return null;
            int start = idx + prefix.Length;
            int end = start;
            while (end < remark.Length && char.IsDigit(remark[end])) end++;
            string code = remark[start..end];
            // A run shorter than 16 digits, including zero digits when a letter follows the
            // prefix, gives null. Longer runs are returned whole.
            return code.Length >= 16 ? code : null;
        }

        //---------------私有方法------------------

        private void OnRefreshTimer(object? state)
        {
            // Idle ticks with unchanged counts stay silent, so subscribers are not re-rendered
            // every 30 seconds.
            if (QueryCounts())
                OnStatusChanged?.Invoke();
        }

        /// <summary>
        /// 从 DB 拉一份最新状态快照，更新内部计数字段。
        /// 返回 true 表示任一计数发生变化（可触发前端刷新）。
        /// </summary>
        private bool QueryCounts()
        {
            // Any exception, including a missing DAL registration or a database error, returns
            // false and leaves the previous counts as they were.
            try
            {
                using IServiceScope scope = ScopeFactory.CreateScope();
                TraceUploadQueueDal dal = scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>();
                (int pending, int done, int skipped, int failed) = dal.GetStatusCounts(SystemContext.TenantId);

                int oldPending = PendingCountField;
                int oldSuccess = SuccessCountField;
                int oldFailed  = FailedCountField;

                // 已上报成功 = DONE + SKIPPED（SKIPPED 是无需上报的系统单，属于"处理完毕"）
                int newSuccess = done + skipped;

                // Compared against the values read before the writes below, so the result reflects
                // this query's difference only.
                bool changed = pending != oldPending
                            || newSuccess != oldSuccess
                            || failed  != oldFailed;

                System.Threading.Interlocked.Exchange(ref PendingCountField, pending);
                System.Threading.Interlocked.Exchange(ref SuccessCountField, newSuccess);
                System.Threading.Interlocked.Exchange(ref FailedCountField, failed);

                return changed;
            }
            catch
            {
                // 查询失败时静默忽略（POS 端页面加载阶段 DB 可能未就绪）
                return false;
            }
        }

        public void Dispose()
        {
            // Stops future ticks. A callback that is already running may still complete.
            RefreshTimer?.Dispose();
        }
    }
}
