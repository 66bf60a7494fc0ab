/*
 * Code-behind for the purchase plan page: it loads replenishment suggestions that need ordering,
 * lets the user tick goods and edit planned quantities, then sends them to the DAL to create
 * purchase orders. Ticked items and edited quantities sit in two dictionaries keyed by GoodCode.
 * Reloading the table replaces only TableData, so ticks made on other pages remain. Generation
 * copies each ticked item with its planned quantity, drops non-positive quantities, shows a
 * confirmation with a predicted order count, then calls the DAL. On success it clears both
 * dictionaries and navigates to the purchase order page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 采购计划页面 - 选择商品并批量生成采购订单
/// 流程：查看补货建议 → 这里确认采购 → 一键生成采购单 → 去采购订单页审核
/// </summary>
public partial class PurchasePlanList
{
    #region 注入

    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ReplenishmentDal ReplenishmentDal { get; set; }
    [Inject] private ModalService ModalService { get; set; }
    [Inject] private Services.AppMessageService Message { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    #endregion

    #region 数据

    /// <summary>
    /// Holds only the current page of suggestions and is replaced on every load, unlike the
    /// selection dictionaries.
    /// </summary>
    private List<ReplenishmentSuggestionDto> TableData = new();
    private ReplenishmentSuggestionStatsDto Stats = new();

    // 已勾选的商品（GoodCode => 建议项）
    private Dictionary<string, ReplenishmentSuggestionDto> SelectedItems = new();
    // 已设置的采购数量（GoodCode => qty），用户可编辑
    private Dictionary<string, int> PlannedQtyMap = new();

    /// <summary>
    /// These filter values and the pager are passed unchanged to the DAL query on each load; the
    /// lead time stays at 3 days because no code here changes it.
    /// </summary>
    private string vUrgencyFilter = "all";
    private string vKeyword = "";
    private int vLeadTimeDays = 3;
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    private bool Loading = false;
    private bool Generating = false;

    /// <summary>
    /// 已选商品的采购总金额预估
    /// </summary>
    private decimal SelectedTotalAmount =>
        SelectedItems.Values.Sum(s => GetPlannedQty(s) * s.LastBuyinPrice);

    #endregion

    #region 初始化

    protected override async Task OnInitializedAsync()
    {
        vUrgencyFilter = "all";
        await BindingDataSource();
    }

    /// <summary>
    /// 加载补货建议列表（采购计划页默认只看 Critical + Warning，不显示充足的商品，更聚焦）
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            // The flag is set and a render is forced first, and the short delay gives the loading
            // state a chance to paint before the query runs.
            Loading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);

            // The DAL query is called synchronously inside Task.Run, so the await yields while it
            // runs.
            var result = await Task.Run(() =>
            {
                return ReplenishmentDal.GetReplenishmentSuggestionsPaged(
                    tenantId: CurrentUser.TenantId,
                    leadTimeDays: vLeadTimeDays,
                    urgencyFilter: vUrgencyFilter,
                    keyword: vKeyword,
                    onlyNeedOrder: true,
                    pager: vPagerInfo);
            });

            TableData = result.PageData;
            Stats = result.Stats;
            vPagerInfo.TotalCount = result.TotalCount;
        }
        catch (Exception ex)
        {
            await Message.Error("加载补货建议失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    #endregion

    #region 搜索 & 筛选

    private async Task OnSearchClick()
    {
        // Changing filters changes the total count, so the page resets to the first one before
        // reloading rather than keeping a page index that may no longer exist.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    #endregion

    #region 数量编辑

    private int GetPlannedQty(ReplenishmentSuggestionDto item)
    {
        // An edited quantity wins over the suggestion. With SuggestedOrderQty 20 and no edit the
        // result is 20; after an edit to 0 it is 0.
        return PlannedQtyMap.TryGetValue(item.GoodCode, out var qty) ? qty : item.SuggestedOrderQty;
    }

    private void SetPlannedQty(ReplenishmentSuggestionDto item, int qty)
    {
        // No range check is done here; zero or negative quantities are filtered out only when
        // orders are generated.
        PlannedQtyMap[item.GoodCode] = qty;
        StateHasChanged();
    }

    #endregion

    #region 选择（使用 GoodCode 作为主键，跨分页保持）

    private void OnRowChecked(ReplenishmentSuggestionDto item, bool isChecked)
    {
        if (isChecked)
        {
            // Stores the row object from the page that is showing now, and later reloads do not
            // refresh it.
            SelectedItems[item.GoodCode] = item;
            // 首次选中时设置默认采购数量
            if (!PlannedQtyMap.ContainsKey(item.GoodCode))
            {
                PlannedQtyMap[item.GoodCode] = item.SuggestedOrderQty;
            }
        }
        else
        {
            SelectedItems.Remove(item.GoodCode);
        }
        StateHasChanged();
    }

    private void OnSelectAllPageClick()
    {
        // Adds only the rows on the current page, and selections from other pages stay as they
        // are.
        foreach (var item in TableData)
        {
            SelectedItems[item.GoodCode] = item;
            if (!PlannedQtyMap.ContainsKey(item.GoodCode))
            {
                PlannedQtyMap[item.GoodCode] = item.SuggestedOrderQty;
            }
        }
        StateHasChanged();
    }

    private void OnClearAllSelectionClick()
    {
        // Planned quantities are kept, so a later re-selection brings back any earlier edits.
        SelectedItems.Clear();
        StateHasChanged();
    }

    #endregion

    #region 一键生成采购订单

    private async Task OnGeneratePurchaseOrderClick()
    {
        if (SelectedItems.Count == 0)
        {
            await Message.Warning("请勾选要采购的商品");
            return;
        }

        // 组装生成参数
        var items = SelectedItems.Values
            .Select(s =>
            {
                // A fresh DTO carries the planned quantity in SuggestedOrderQty, so the stored
                // suggestion objects are left unchanged.
                var qty = GetPlannedQty(s);
                return new ReplenishmentSuggestionDto
                {
                    GoodCode = s.GoodCode,
                    GoodName = s.GoodName,
                    Spec = s.Spec,
                    Unit = s.Unit,
                    LastBuyinPrice = s.LastBuyinPrice,
                    LastSupplierId = s.LastSupplierId,
                    LastSupplierName = s.LastSupplierName,
                    SuggestedOrderQty = qty // 使用计划数量覆盖
                };
            })
            .Where(x => x.SuggestedOrderQty > 0)
            .ToList();

        if (items.Count == 0)
        {
            await Message.Warning("已选商品的计划数量都为 0，无法生成采购单");
            return;
        }

        // 有供应商的按供应商分组，无供应商的合并一张
        var withSupplier = items.Where(s => !string.IsNullOrEmpty(s.LastSupplierId)).ToList();
        var noSupplier = items.Where(s => string.IsNullOrEmpty(s.LastSupplierId)).ToList();
        // For example, two items from supplier A, one from supplier B and two with no supplier
        // give 2 + 1 = 3 orders. This figure is only a preview for the dialog; the success message
        // reports the DAL's CreatedCount.
        int orderCount = withSupplier.GroupBy(s => s.LastSupplierId).Count() + (noSupplier.Count > 0 ? 1 : 0);

        var content = $"将按上次供货商分组，生成 {orderCount} 张采购订单（共 {items.Count} 个品种）";
        if (noSupplier.Count > 0)
            content += $"，其中 {noSupplier.Count} 个商品无历史供货商，将合并为一张";

        var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认生成采购订单",
            Content = content,
            OkText = "确定生成",
            CancelText = "取消",
            Centered = true
        });

        if (!confirmed) return;

        try
        {
            Generating = true;
            StateHasChanged();

            // The purchaser ID is sent as the string form of the current user's Id.
            var param = new GenerateAutoPurchaseOrderParam
            {
                TenantId = CurrentUser.TenantId,
                PurchaserId = CurrentUser.Id.ToString(),
                Items = items
            };

            var result = await ReplenishmentDal.GenerateAutoPurchaseOrdersAsync(param);

            await Message.Success($"已成功生成 {result.CreatedCount} 张采购订单！请到采购订单页面审核");

            // 清空选择
            SelectedItems.Clear();
            // Both dictionaries are cleared only on success; if generation throws, the selections
            // stay so the user can retry.
            PlannedQtyMap.Clear();

            // 跳转到采购订单页
            NavigationManager.NavigateTo("/management/purchase", false, false);
        }
        catch (Exception ex)
        {
            await Message.Error("生成失败: " + ex.Message);
        }
        finally
        {
            // Reset in finally so the generate button state clears whether the call succeeds or
            // fails.
            Generating = false;
        }
    }

    #endregion
}
