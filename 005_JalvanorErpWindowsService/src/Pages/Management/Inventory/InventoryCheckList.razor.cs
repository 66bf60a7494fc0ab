// 盘点管理：盘点单列表，新建（全盘 / 临时清点）、进入盘点或审核、取消
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

[Route("/management/inventory/check")]
public partial class InventoryCheckList
{
    /// <summary>
    /// DateInit supplies the default date window, used both for the first load and when the filter
    /// is reset.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private ConfirmService ConfirmSvc { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private InventoryApiDal InventoryApiDal { get; set; }

    /// <summary>
    /// Holds only the current page of check orders; BindingDataSource replaces it on each load and
    /// substitutes an empty list when the DAL returns null, so the table never binds to null.
    /// </summary>
    private List<TradeInventoryMainEntity> tableData { get; set; } = [];
    private bool Loading;
    private string vKeyword;
    private DateTime? vStartDate;
    private DateTime? vEndDate;

    /// <summary>
    /// Shared paging state: search and reset put PageIndex back to 1 before reloading, and
    /// BindingDataSource overwrites Total with the count the query returns.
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
        // The first load runs only after the default dates are set, so it uses the same window a
        // reset would.
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // The DAL call runs on a thread-pool thread; keyword, date range and paging are passed
            // through unchanged as the filter.
            var (list, total) = await Task.Run(() => InventoryApiDal.GetCheckList(vKeyword, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize));
            tableData = list ?? [];
            // The count returned by the query is cast to int for the pager.
            vPagerInfo.Total = (int)total;
        }
        catch (Exception ex)
        {
            // On failure the previous rows and Total are left as they were; only the error text is
            // shown.
            await Message.Error("加载盘点单失败: " + ex.Message);
        }
        finally
        {
            // Cleared in finally so the loading indicator stops whether the query succeeded or
            // threw.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returning to page 1 keeps a new filter from asking for a page past its results, e.g.
        // page 5 when the new filter now matches only two pages.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Reset clears the keyword and restores the default dates, then reloads from page 1.
        vKeyword = null;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>未审核通过、未取消的盘点单还可盘点、审核或取消。</summary>
    private static bool IsOpen(TradeInventoryMainEntity row) =>
        row.AuditStatus != AuditStatus.Approved && row.InventoryStatus != InventoryStatus.Cancelled;

    /// <summary>未审核、未取消的盘点单的盘点进度；网页保存只记已盘明细数（TotalCountedItems）、不改状态，未开始的单已有盘过的明细即为盘点中。</summary>
    private static string StatusName(TradeInventoryMainEntity row) =>
        (row.InventoryStatus == InventoryStatus.Draft && row.TotalCountedItems > 0 ? InventoryStatus.Counting : row.InventoryStatus) switch
    {
        InventoryStatus.Draft => "未开始",
        InventoryStatus.Counting => "盘点中",
        InventoryStatus.Locked => "暂停",
        InventoryStatus.Submitted => "盘点结束",
        InventoryStatus.WaitingRecount => "待复盘",
        var status => status.ToString()
    };

    /// <summary>全盘按现有库存的批次展开明细；临时清点不展开，在盘点页逐个添加批次。</summary>
    private async Task OnCreateClick(string inventoryType)
    {
        try
        {
            // CreateCheck gets the type chosen by the button and null as its second argument; the
            // returned id opens the new order straight in edit mode.
            var id = await Task.Run(() => InventoryApiDal.CreateCheck(inventoryType, null));
            Navigation.NavigateTo($"/management/inventory/check-edit/{id}?mode=edit");
        }
        catch (Exception ex)
        {
            await Message.Error("新建盘点单失败: " + ex.Message);
        }
    }

    /// <summary>mode: edit 录入实盘，audit 审核，空为查看（InventoryCheckEdit 读取）。</summary>
    private void OnOpenClick(TradeInventoryMainEntity row, string mode)
    {
        // A null mode yields the bare URL with no query string; any other value is appended as
        // ?mode=.
        Navigation.NavigateTo($"/management/inventory/check-edit/{row.Id}" + (mode == null ? "" : "?mode=" + mode));
    }

    private async Task OnCancelClick(TradeInventoryMainEntity row)
    {
        // Any answer other than Yes returns without touching the DAL.
        if (await ConfirmSvc.Show($"确定要取消盘点单【{row.OrderNo}】？取消后将无法恢复。", "取消盘点", ConfirmButtons.YesNo) != ConfirmResult.Yes) return;
        try
        {
            await Task.Run(() => InventoryApiDal.CancelCheck(row.Id));
            await Message.Success("已取消盘点单");
            // Reloads only after a successful cancel, so the row shows its new status; a failed
            // cancel leaves the list as it was.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("取消失败: " + ex.Message);
        }
    }
}
