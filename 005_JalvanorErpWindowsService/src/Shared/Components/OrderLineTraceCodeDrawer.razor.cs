/*
 * Backs a drawer that lists the trace codes recorded for one order line. ShowAsync stores the
 * line's details, opens the drawer with empty lists, renders once, and then awaits LoadCodesAsync.
 * LoadCodesAsync fetches the codes through the data-access class and builds VerifiedCodes from
 * them. The title and the three counts are computed from these fields each time they are read. The
 * usage button navigates away using the order number, or the goods code if there is no order
 * number.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class OrderLineTraceCodeDrawer : ComponentBase
{
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;

    [Inject]
    private TradeMoncodeDal TradeMoncodeDal { get; set; } = null!;

    private bool Visible;
    private bool Loading;

    private OrderType CurrentOrderType = (OrderType)(-1);
    private string CurrentOrderNo = string.Empty;
    private string CurrentListId = string.Empty;
    private string CurrentGoodCode = string.Empty;
    private string CurrentGoodName = string.Empty;
    private string CurrentSpec = string.Empty;
    private string CurrentFactory = string.Empty;
    private string CurrentBatchNo = string.Empty;
    private int CurrentQuantity;
    private bool CurrentIsChaiLing;

    private List<TradeMoncodeEntity> CodeList = [];
    /// <summary>
    /// 已复核追溯码集合（MonCode）。
    /// 用于在表格中解析"上游（父级）已复核"状态，前端本地查找，避免额外数据库查询。
    /// </summary>
    private HashSet<string> VerifiedCodes = [];

    private (string Color, string Text) OrderTypeStyle => TraceCodePageHelpers.GetOrderTypeStyle(CurrentOrderType);

    /// <summary>
    /// Each count rescans CodeList on every read, so they stay current after any reload;
    /// ChaiLingCount plus IntactCount always equals CodeList.Count.
    /// </summary>
    private int VerifyCount => CodeList.Count(c => c.IsVerify);
    private int ChaiLingCount => CodeList.Count(c => c.IsChaiLing);
    private int IntactCount => CodeList.Count(c => !c.IsChaiLing);

    private string DrawerTitle
    {
        get
        {
            // Prefers the goods name and falls back to the code. For example, with an empty name,
            // code "A1" and batch "B2", the title becomes "明细追溯码 · A1 · 批号 B2".
            var name = string.IsNullOrEmpty(CurrentGoodName) ? CurrentGoodCode : CurrentGoodName;
            if (string.IsNullOrEmpty(name))
            {
                return "明细追溯码";
            }

            return string.IsNullOrEmpty(CurrentBatchNo) ? $"明细追溯码 · {name}" : $"明细追溯码 · {name} · 批号 {CurrentBatchNo}";
        }
    }

    public async Task ShowAsync(
        OrderType orderType,
        string orderNo,
        string listId,
        string goodCode,
        string goodName,
        string spec,
        string factory,
        string batchNo,
        int quantity,
        bool isChaiLing)
    {
        CurrentOrderType = orderType;
        // Null arguments become empty strings, so the later IsNullOrWhiteSpace checks and the
        // title building never meet null.
        CurrentOrderNo = orderNo ?? string.Empty;
        CurrentListId = listId ?? string.Empty;
        CurrentGoodCode = goodCode ?? string.Empty;
        CurrentGoodName = goodName ?? string.Empty;
        CurrentSpec = spec ?? string.Empty;
        CurrentFactory = factory ?? string.Empty;
        CurrentBatchNo = batchNo ?? string.Empty;
        CurrentQuantity = quantity;
        CurrentIsChaiLing = isChaiLing;

        Visible = true;
        // Clears the previous line's codes before rendering, so the drawer never shows stale rows
        // while the new query runs.
        CodeList = [];
        VerifiedCodes = [];
        StateHasChanged();

        await LoadCodesAsync();
    }

    private async Task LoadCodesAsync()
    {
        // Without both the order number and the line id there is nothing to query; the lists stay
        // empty and the loading flag is never raised.
        if (string.IsNullOrWhiteSpace(CurrentOrderNo) || string.IsNullOrWhiteSpace(CurrentListId))
        {
            CodeList = [];
            VerifiedCodes = [];
            return;
        }

        try
        {
            Loading = true;
            StateHasChanged();

            // Copies the fields into locals first, so the background lambda works with this call's
            // values even if the fields change before it runs.
            var tid = CurrentUser.TenantId;
            var orderNo = CurrentOrderNo;
            var listId = CurrentListId;

            // The data-access call is synchronous, so it runs on a pool thread to keep the render
            // thread free.
            CodeList = await Task.Run(() => TradeMoncodeDal.GetMonCodesByListId(tid, orderNo, listId));

            // 用于"上游（父级）已复核"状态：将所有已复核的 MonCode 收集成一个 HashSet，
            // 后续 Tag 渲染时直接做 O(1) 查找，避免 N+1 数据库调用
            VerifiedCodes = CodeList
                .Where(c => c.IsVerify && !string.IsNullOrEmpty(c.MonCode))
                .Select(c => c.MonCode)
                .ToHashSet();
        }
        catch (Exception ex)
        {
            // On failure the error is shown and both collections are emptied, so the counts read
            // zero instead of partial data.
            await Message.Error($"加载追溯码失败: {ex.Message}");
            CodeList = [];
            VerifiedCodes = [];
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    private void OnCloseClick()
    {
        Visible = false;
    }

    private void OnViewUsageClick()
    {
        // The keyword is escaped so that spaces or '&' in it cannot break the query string.
        var keyword = !string.IsNullOrWhiteSpace(CurrentOrderNo) ? CurrentOrderNo : CurrentGoodCode;
        if (string.IsNullOrWhiteSpace(keyword))
        {
            return;
        }

        Nav.NavigateTo($"/management/inventory/trace-code-usage?keyword={Uri.EscapeDataString(keyword)}", replace: false);
    }
}
