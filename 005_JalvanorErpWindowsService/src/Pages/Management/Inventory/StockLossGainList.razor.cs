// 损益管理（报损单/报溢单）列表页面
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

[Route("/management/inventory/lossgain")]
public partial class StockLossGainList
{
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private InventoryApiDal InventoryApiDal { get; set; }

    /// <summary>
    /// Both codes go to every list query as the allowed types; they are also the route segments
    /// used by the add-loss (SY) and add-gain (BY) buttons.
    /// </summary>
    private static readonly string[] LossGainTypes = ["SY", "BY"];

    private List<StockLossListDto> SelectedRows { get; set; } = [];
    private bool vMultiSelect;

    private List<StockLossListDto> tableData { get; set; } = [];
    private Table<StockLossListDto> dgvList;
    private bool Loading;

    private string vKeyword;
    private string vType;
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    /// <summary>
    /// 99 is both the starting value and the value restored on reset for the audit-status filter
    /// passed to the query.
    /// </summary>
    private int vAuditStatus = 99;

    /// <summary>
    /// PageIndex starts at 1; Total is overwritten after each successful query.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0,
    };

    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Sends all current filters and the paging state in one query, then replaces the table rows
    /// and the total.
    /// </summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // Task.Run moves the data-access call off the calling thread; null keyword and type
            // are sent as empty strings.
            var (list, total) = await Task.Run(() =>
                InventoryApiDal.GetStockLossList(
                    vKeyword ?? "",
                    vType ?? "",
                    vStartDate,
                    vEndDate,
                    vAuditStatus,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize,
                    LossGainTypes
                )
            );
            // A null list becomes an empty one, so the table always has a collection to bind.
            tableData = list ?? [];
            vPagerInfo.Total = (int)total;
        }
        catch (Exception ex)
        {
            // On failure the previous rows and total stay as they were, and only the message is
            // shown.
            await Message.Error("加载损益管理数据失败: " + ex.Message);
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator is always cleared.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new filter can shrink the total, so the search goes back to page 1.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword = null;
        vType = null;
        vAuditStatus = 99;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddLossClick()
    {
        Navigation.NavigateTo("/management/inventory/lossgain/edit/SY");
    }

    private void OnAddGainClick()
    {
        Navigation.NavigateTo("/management/inventory/lossgain/edit/BY");
    }

    private void OnEditClick(StockLossListDto row)
    {
        // The row's type code picks the editor route, and the id loads that record.
        Navigation.NavigateTo($"/management/inventory/lossgain/edit/{row.Trdype}?id={row.Id}");
    }

    private void OnDetailClick(StockLossListDto row)
    {
        // Same editor route as for editing, with readonly=1 added.
        Navigation.NavigateTo($"/management/inventory/lossgain/edit/{row.Trdype}?id={row.Id}&readonly=1");
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
