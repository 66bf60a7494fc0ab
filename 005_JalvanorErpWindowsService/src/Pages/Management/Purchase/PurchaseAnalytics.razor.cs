/*
 * Loads purchase analytics for the current tenant over a chosen date range and exposes them to the
 * page's markup. Initialization, range changes and refresh clicks all go through LoadDataAsync,
 * which sets Loading around the query and replaces Data.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 采购数据看板（按时间段 + 趋势 + 价格波动预警）。
/// </summary>
public partial class PurchaseAnalytics : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private PurchaseAnalyticsDal PurchaseAnalyticsDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    private PurchaseAnalyticsDto? Data;
    private bool Loading;

    private DateTime? vStartTime;
    private DateTime? vEndTime;

    protected override async Task OnInitializedAsync()
    {
        // 默认本月
        var now = DateTime.Now;
        vStartTime = new DateTime(now.Year, now.Month, 1);
        // The end is the last second of today. For example, on the 15th the range runs from the
        // 1st at 00:00:00 to the 15th at 23:59:59.
        vEndTime = DateTime.Today.AddDays(1).AddSeconds(-1);
        await LoadDataAsync();
    }

    private async Task OnRangeChanged() => await LoadDataAsync();

    private async Task OnRefreshClick() => await LoadDataAsync();

    private async Task LoadDataAsync()
    {
        try
        {
            Loading = true;
            // Rendering before the query lets the loading state appear while it runs.
            StateHasChanged();
            // Copying the tenant and bounds first means the background query uses the values as
            // they were when loading began.
            var tenantId = CurrentUser.TenantId;
            var start = vStartTime;
            var end = vEndTime;
            Data = await Task.Run(() => PurchaseAnalyticsDal.GetAnalytics(tenantId, start, end));
        }
        catch (Exception ex)
        {
            // On failure Data keeps its previous value.
            await Message.Error("加载看板数据失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    private string FormatRange()
    {
        var s = vStartTime?.ToString("yyyy-MM-dd") ?? "—";
        var e = vEndTime?.ToString("yyyy-MM-dd") ?? "—";
        return $"{s} ~ {e}";
    }
}
