/*
 * Code-behind for the import-batch history list: it keeps filter fields and paging state, and
 * loads a page of batch summaries through ImportService.GetBatchListAsync. That loader runs on
 * first render, on search, on reset and after a revert completes. Row actions go to the import or
 * detail routes, or open the revert modal.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort;

/// <summary>
/// 导入历史列表页
/// </summary>
public partial class DataPortHistoryPage
{
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private DataImportService ImportService { get; set; }

    private string? VTargetType;
    private DateTime? VStartDate;
    private DateTime? VEndDate;
    private string? VKeyword = string.Empty;

    private List<DataImportBatchSummaryDto> TableData = new();

    /// <summary>
    /// Paging state shared by every load; PageIndex and PageSize go to the service, and TotalCount
    /// is filled from its returned count.
    /// </summary>
    PagerInfo vPagerInfo = new PagerInfo() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
    private RevertBatchModal? UcRevertModal;

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // If the service throws, TableData and TotalCount keep their previous values and only an
        // error message is shown.
        try
        {
            (var list, var count) = await ImportService.GetBatchListAsync(
                VTargetType, VKeyword, VStartDate, VEndDate,
                vPagerInfo.PageIndex, vPagerInfo.PageSize);
            TableData = list;
            vPagerInfo.TotalCount = count;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载失败：{ex.Message}");
        }
    }

    private async Task OnSearchClick()
    {
        // Search goes back to page 1 so the new filter's results start at the first page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Reset clears all four filters and the page index before reloading, so the list shows the
        // unfiltered first page.
        VTargetType = null;
        VKeyword = string.Empty;
        VStartDate = null;
        VEndDate = null;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 跳转到导入页面
    /// </summary>
    private void OnGoToImportClick()
    {
        Navigation.NavigateTo("/management/data-port/import");
    }

    /// <summary>
    /// 点击查看详情
    /// </summary>
    private void OnViewDetailClick(string batchId)
    {
        Navigation.NavigateTo($"/management/data-port/history/{batchId}");
    }

    /// <summary>
    /// 是否可撤销：成功数 + 覆盖数 - 已撤销数 > 0
    /// </summary>
    private static bool CanRevert(DataImportBatchSummaryDto row)
        => row.SuccessCount + row.OverwriteCount - row.RevertedCount > 0;

    /// <summary>
    /// 点击撤销按钮：弹出确认框
    /// </summary>
    private async Task OnRevertClick(DataImportBatchSummaryDto row)
    {
        // The modal reference is null until the component has rendered, so the click does nothing
        // in that case.
        if (UcRevertModal == null) return;
        await UcRevertModal.OpenAsync(row.BatchId, row.FileName);
    }

    /// <summary>
    /// 撤销成功后，刷新当前页批次列表
    /// </summary>
    private async Task OnReverted()
    {
        // Reloads with the current filters and PageIndex, so the user stays on the same page.
        await BindingDataSource();
    }

    /// <summary>
    /// Unrecognized strategy codes are shown unchanged.
    /// </summary>
    private static string StrategyText(string s) => s switch
    {
        "Skip" => "跳过",
        "Overwrite" => "覆盖",
        "AbortAll" => "整批中止",
        _ => s
    };
}
