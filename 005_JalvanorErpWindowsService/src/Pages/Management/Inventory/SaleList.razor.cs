/*
 * Shows a paged list of retail sale records, filtered by date range, keyword and terminal code.
 * Initialization sets the range to today, loads the terminal list and then the first page.
 * BindingDataSource is the one load path: it shows the loading state and passes the filters and
 * paging to GetSaleRecordList. It then stores the returned rows and total. Searching resets to
 * page 1 first, and viewing a row hands it to the detail modal.
 */
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// 零售查询页
/// </summary>
public partial class SaleList
{
    [Inject]
    private DateInitService DateInit { get; set; }
    [Inject]
    private AppMessageService Message { get; set; }
    [Inject]
    private PosTerminalDal PosTerminalDal { get; set; }
    [Inject]
    private InventoryApiDal InventoryApiDal { get; set; }

    private bool vMultiSelect;
    private Table<TradeSaleMainEntity>? dgvList;
    private bool Loading;

    private List<TradeSaleMainEntity> SelectedRows = [];

    // ---------- 查询条件状态 ----------
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    private string vKeyword = "";
    private string vPosCode = "";

    // ---------- 款台 ----------
    private List<PosTerminalEntity> PosTerminals = new();

    // 表格数据（当前页）
    private List<TradeSaleMainEntity> tableData = [];

    // 分页配置
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateTime.Today;
        // Gives the last second of today: e.g. today 00:00:00 plus one day, minus one second, is
        // 23:59:59.
        vEndDate = DateTime.Today.AddDays(1).AddSeconds(-1);

        try
        {
            // If loading terminals fails, the list falls back to empty so the sales load below
            // still runs.
            PosTerminals = await Task.Run(() => PosTerminalDal.GetAll());
        }
        catch { PosTerminals = new(); }

        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        try
        {
            Loading = true;
            // Re-render before the await so the loading state shows while the call runs.
            StateHasChanged();
            // 切断 Blazor Server SynchronizationContext，接口调用不占用 UI 线程
            var (list, total) = await Task.Run(() => InventoryApiDal.GetSaleRecordList(
                vKeyword ?? "",
                vStartDate,
                vEndDate,
                vPagerInfo.PageIndex,
                vPagerInfo.PageSize,
                vPosCode ?? ""));
            // A null result becomes an empty list, so the table never binds to null.
            tableData = list ?? new List<TradeSaleMainEntity>();
            vPagerInfo.Total = (int)total;
        }
        catch (Exception ex)
        {
            // On failure the previous rows and total stay on screen.
            await Message.Error($"加载零售数据失败: {ex.Message}");
        }
        finally
        {
            // Runs in finally so a failed load never leaves the page stuck loading.
            Loading = false;
            StateHasChanged();
        }
    }

    private async Task OnSearchClick()
    {
        // Back to page 1 so new filters never request a page past the new result count.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    // ---------- 打印 ----------
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    // ===== 销售明细弹窗 =====
    private SaleDetailModal? UcSaleDetailModal;

    private async Task OnViewClick(TradeSaleMainEntity item)
    {
        // Stays null until the modal component has rendered; a click before then does nothing.
        if (UcSaleDetailModal != null)
            await UcSaleDetailModal.ShowAsync(item);
    }
}
