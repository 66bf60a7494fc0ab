/*
 * Blazor drawer code-behind that lists the trace codes of one goods code, optionally narrowed to a
 * batch, and tallies them by their last operation type. OnParametersSetAsync decides when to
 * reload, LoadCodesAsync fills CodeList through the DAL on a background thread, and the statistic
 * properties recount CodeList on every read. The Last* fields keep state between parameter
 * updates.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 单个商品/批次的追溯码列表抽屉
/// </summary>
public partial class GoodsTraceCodeViewDrawer
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

    [Parameter] public string GoodCode { get; set; } = string.Empty;
    [Parameter] public string GoodName { get; set; } = string.Empty;
    [Parameter] public string BatchNo { get; set; } = string.Empty;
    [Parameter] public string Spec { get; set; } = string.Empty;

    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private TradeMoncodeDal TradeMoncodeDal { get; set; } = null!;

    private List<TraceCodeMapListDto> CodeList = new();
    private string LastGoodCode = string.Empty;
    private string LastBatchNo = string.Empty;

    // 状态统计
    private int StatInStock => CodeList.Count(c => c.LastOperationType == null || c.LastOperationType == OrderType.InStock);
    private int StatReturned => CodeList.Count(c => c.LastOperationType == OrderType.ReturnProduct || c.LastOperationType == OrderType.ReturnSaleOrder);
    private int StatSold => CodeList.Count(c => c.LastOperationType == OrderType.Sale || c.LastOperationType == OrderType.PosSale);
    private int StatChaiLing => CodeList.Count(c => c.LastOperationType == OrderType.ChaiLingFenBaZhuang);
    /// <summary>
    /// Other is the remainder, so any type outside the four groups lands here; e.g. 10 codes with 4
    /// in stock, 3 sold, 1 returned and 0 repackaged gives 2.
    /// </summary>
    private int StatOther => CodeList.Count - StatInStock - StatReturned - StatSold - StatChaiLing;

    private string DrawerTitle
    {
        get
        {
            // Falls back to GoodCode when GoodName is empty, and adds the batch suffix only when
            // BatchNo is set.
            if (!string.IsNullOrEmpty(BatchNo))
                return $"追溯码 · {(string.IsNullOrEmpty(GoodName) ? GoodCode : GoodName)} · 批号 {BatchNo}";
            return $"追溯码 · {(string.IsNullOrEmpty(GoodName) ? GoodCode : GoodName)}";
        }
    }

    // 记录上一次 Visible 的值，用于判断是否“刚刚被打开”
    private bool LastVisible;

    protected override async Task OnParametersSetAsync()
    {
        // 商品或批号变化时重新加载；此外抽屉每次从关闭变为打开时也重新加载一次，
        // 避免追溯码明细停留在上一次的内容。
        var shouldReload = LastGoodCode != GoodCode || LastBatchNo != BatchNo || (Visible && !LastVisible);
        // Loads only while visible; Last* values stay unchanged while hidden, so a change made
        // while closed still loads on open.
        if (Visible && shouldReload)
        {
            LastGoodCode = GoodCode;
            LastBatchNo = BatchNo;
            await LoadCodesAsync();
        }
        // Always recorded, so the closed-to-open edge triggers exactly once.
        LastVisible = Visible;
    }

    private async Task LoadCodesAsync()
    {
        // A blank goods code clears the list without querying.
        if (string.IsNullOrWhiteSpace(GoodCode))
        {
            CodeList = new();
            return;
        }

        try
        {
            var tenantId = CurrentUser.TenantId;
            CodeList = await Task.Run(() => TradeMoncodeDal.GetTraceCodesByGoodsBatch(tenantId, GoodCode, BatchNo));
        }
        catch (Exception ex)
        {
            await Message.Error($"加载追溯码失败: {ex.Message}");
            // Emptied on failure so the statistics read zero rather than stale counts.
            CodeList = new();
        }
    }

    private async Task OnCloseClick()
    {
        Visible = false;
        // Notifies the parent so a two-way binding on Visible stays in sync.
        await VisibleChanged.InvokeAsync(false);
    }

    private void OnViewUsageClick()
    {
        // Prefers the batch number as the search keyword and escapes it for the query string.
        var keyword = !string.IsNullOrEmpty(BatchNo) ? BatchNo : GoodCode;
        Nav.NavigateTo($"/management/inventory/trace-code-usage?keyword={Uri.EscapeDataString(keyword)}");
    }
}
