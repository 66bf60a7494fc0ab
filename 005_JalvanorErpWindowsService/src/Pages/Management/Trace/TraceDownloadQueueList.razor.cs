/*
 * Shows a paged, filterable list of trace download queue entries for the current tenant, one row
 * per parent code. Every data load goes through BindingDataSource, which fetches the current page
 * and the pending, success and failed counts. Search and reset move back to page 1 before loading.
 * The bulk and per-row download actions first check the processor's download switch, then call the
 * processor and reload the list. Errors are shown as messages rather than thrown to the caller.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace
{
    /// <summary>
    /// 下载队列查询页（按父码维度）。按状态 / 入库单号 / 父码 / 时间筛选，
    /// 支持每父码手动详细 / 下载，以及失败重置待下载后手动执行一次下载。
    /// </summary>
    [Route("/management/trace/download-queue")]
    public partial class TraceDownloadQueueList : ComponentBase
    {
        #region inject

        [Inject]
        private AppMessageService Message { get; set; } = null!;

        [Inject]
        private ICurrentUser CurrentUser { get; set; } = null!;

        [Inject]
        private TraceDownloadProcessor TraceDownloadProcessor { get; set; } = null!;

        /// <summary>
        /// Data access for the queue: paged queries, status counts and resetting failed rows to
        /// pending.
        /// </summary>
        [Inject]
        private TraceDownloadQueueDal TraceDownloadQueueDal { get; set; } = null!;

        #endregion

        #region 查询条件字段

        /// <summary>
        /// 入库单号。
        /// </summary>
        private string vBillCode = string.Empty;

        /// <summary>
        /// 父码 / 中箱码。
        /// </summary>
        private string vParentCode = string.Empty;

        /// <summary>
        /// 状态筛选（pending / success / failed，空=全部）。
        /// </summary>
        private string vStatus = string.Empty;

        #endregion

        /// <summary>
        /// 当前页数据。
        /// </summary>
        private List<TraceDownloadQueueEntity> TableData = new List<TraceDownloadQueueEntity>();

        /// <summary>
        /// 分页信息。
        /// </summary>
        private AppPagination vPagerInfo = new AppPagination()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// 加载中标记。
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// 起始时间。
        /// </summary>
        private DateTime? vStartDate;

        /// <summary>
        /// 截止时间。
        /// </summary>
        private DateTime? vEndDate;

        /// <summary>
        /// 子码明细抽屉实例（ref 引用）。
        /// </summary>
        private TraceChildCodeDrawer? UcChildCodeDrawer;

        /// <summary>
        /// 队列统计（待下载 / 已下载 / 失败 件数）。
        /// </summary>
        private (int pending, int success, int failed) Counts;

        #region Init

        protected override async Task OnInitializedAsync()
        {
            // The default range runs from the start of the month to the end of today. OnResetClick
            // restores these same defaults.
            vStartDate = DateInitService.GetMonthStart();
            vEndDate = DateInitService.GetTodayEnd();
            await BindingDataSource();
        }

        #endregion

        #region 数据加载

        /// <summary>
        /// 按条件绑定下载队列数据源。
        /// </summary>
        private async Task BindingDataSource()
        {
            // Loading is set before the try block and cleared in finally, so the loading flag is
            // turned off even when the query throws.
            Loading = true;

            try
            {
                // A cleared bound field reaches the query as an empty string, never null. For
                // status, the field's comment says empty means all statuses.
                var (data, total) = await TraceDownloadQueueDal.GetPagedAsync(
                    CurrentUser.TenantId,
                    vStatus ?? string.Empty,
                    vBillCode ?? string.Empty,
                    vParentCode ?? string.Empty,
                    vStartDate,
                    vEndDate,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize);

                // A null result becomes an empty list, so the table never binds to null.
                TableData = data ?? new List<TraceDownloadQueueEntity>();
                vPagerInfo.Total = (int)total;

                // 队列统计（待下载 / 已下载 / 失败）用于摘要展示
                Counts = await Task.Run(() => TraceDownloadQueueDal.GetStatusCounts(CurrentUser.TenantId));
            }
            catch (Exception ex)
            {
                // TableData and Counts are assigned only after their own calls succeed. If the
                // status count call throws, the new page data stays but the counts keep their
                // previous values.
                await Message.Error("加载下载队列失败：" + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// 点击查询按钮。
        /// </summary>
        private async Task OnSearchClick()
        {
            // Going back to page 1 keeps new filters from asking for a page beyond the end of a
            // smaller result set.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        /// <summary>
        /// 点击重置按钮。
        /// </summary>
        private async Task OnResetClick()
        {
            // Clears every filter and restores the default date range before reloading from page
            // 1.
            vBillCode = string.Empty;
            vParentCode = string.Empty;
            vStatus = string.Empty;
            vStartDate = DateInitService.GetMonthStart();
            vEndDate = DateInitService.GetTodayEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        #endregion

        #region 手动执行下载（工具栏一个按钮：先重置失败，再下载一次）

        /// <summary>
        /// 手动执行一次下载：先把「下载失败」的父码重置回「待下载」，再立即下载一次。
        /// </summary>
        private async Task OnManualDownloadClick()
        {
            // One try block covers the switch check, the reset and the download, so a failure in
            // any step is reported as a single error message.
            try
            {
                // 总开关未开启 → 不执行下载，提示先到码上放心设置开启
                if (!TraceDownloadProcessor.IsDownloadEnabled())
                {
                    // Returning here leaves the queue untouched, so failed rows stay failed.
                    await Message.Warning("码上放心下载总开关未开启，请先到「码上放心设置 → 下载设置」开启后再执行。");
                    return;
                }

                // 1) 失败的父码重置为待下载
                await Task.Run(() => TraceDownloadQueueDal.ResetFailedToPending(CurrentUser.TenantId));

                // 2) 立即下载一次
                var result = await TraceDownloadProcessor.DownloadAllAsync(CurrentUser.TenantId);

                // 3) 刷新列表
                await Message.Success("已执行一次下载：" + result.Summary);
                // The reload comes after the success message so the table and counts show the
                // reset and downloaded rows. If the download throws, the reset may already have
                // been applied but the list is not refreshed.
                await BindingDataSource();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await Message.Error("执行下载失败：" + ex.Message);
            }
        }

        #endregion

        #region 行操作（详细 / 下载）

        /// <summary>
        /// 详细 → 打开子码明细抽屉，查看该父码下全部子码的下载结果。
        /// </summary>
        private async Task OnDetailClick(TraceDownloadQueueEntity row)
        {
            // Does nothing when there is no row or the drawer reference has not been assigned yet.
            if (row == null || UcChildCodeDrawer == null) return;

            if (string.IsNullOrWhiteSpace(row.ParentCode))
            {
                await Message.Warning("该行无父码，无法查看子码明细。");
                return;
            }

            // The drawer receives the whole row, not just its parent code.
            await UcChildCodeDrawer.ShowAsync(row);
        }

        /// <summary>
        /// 下载（手动）→ 调用 TraceDownloadProcessor.DownloadOneAsync 立即下载本父码下的子码。
        /// </summary>
        private async Task OnDownloadRowClick(TraceDownloadQueueEntity row)
        {
            try
            {
                // The parent code is checked before the download switch, so a blank row gets the
                // missing-code warning first.
                if (string.IsNullOrWhiteSpace(row.ParentCode))
                {
                    await Message.Warning("该行无父码，无法下载。");
                    return;
                }

                // 总开关未开启 → 手动下载也不执行（提示先开启）
                if (!TraceDownloadProcessor.IsDownloadEnabled())
                {
                    await Message.Warning("码上放心下载总开关未开启，请先到「码上放心设置 → 下载设置」开启后再执行。");
                    return;
                }

                // The single download is addressed by the row Id and tenant, not by the parent
                // code text.
                var result = await TraceDownloadProcessor.DownloadOneAsync(row.Id, CurrentUser.TenantId);

                await Message.Success($"已下载父码 {row.ParentCode}：{result.Summary}");

                // This reload keeps the current page index, unlike a search, so the user stays on
                // the same page.
                await BindingDataSource();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await Message.Error("下载失败：" + ex.Message);
            }
        }

        #endregion
    }
}
