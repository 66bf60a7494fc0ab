/*
 * Code-behind for a Blazor purchase page that compares what one good has cost across different
 * suppliers. On start it loads a summary list of goods bought within the last vMonths months. It
 * then selects the first good that passes the keyword filter and loads that good's per-supplier
 * detail into CompareDetails, which the derived price figures read. The keyword filter runs in
 * memory over Goods and only triggers a reload when it hides the selected good.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>供货商比价：同一商品在多个供货商之间的历史采购价格对比</summary>
public partial class SupplierCompare
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private TradeBuyinDal TradeBuyinDal { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private AppMessageService MessageService { get; set; } = null!;

    // 查询条件
    private string vKeyword = "";
    /// <summary>
    /// Look-back window in months, shared by both queries. With 12 the range runs from the same day
    /// a year ago up to the start of tomorrow.
    /// </summary>
    private int vMonths = 12;
    private GoodsType vGoodType = GoodsType.All;

    // 数据
    private List<SupplierCompareGoodSummaryDto> Goods = [];
    /// <summary>
    /// The first entry is taken as the recommended supplier, so ordering comes from the data layer.
    /// When the list is empty, the min and max figures fall back to 0.
    /// </summary>
    private List<SupplierCompareDetailDto> CompareDetails = [];

    // 加载状态
    private bool LoadingList;
    private bool LoadingDetail;

    // 当前选中
    private string? SelectedGoodCode;
    private SupplierCompareGoodSummaryDto? SelectedGood;

    // ==================== 派生属性 ====================

    /// <summary>按关键字过滤后的商品列表</summary>
    private List<SupplierCompareGoodSummaryDto> FilteredGoods =>
        string.IsNullOrWhiteSpace(vKeyword)
            ? Goods
            : Goods.Where(g =>
                (g.GoodName?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false)
                || (g.GoodCode?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false))
              .ToList();

    /// <summary>推荐供货商（按最新价升序第一个）</summary>
    private SupplierCompareDetailDto? BestSupplier =>
        CompareDetails.Count > 0 ? CompareDetails[0] : null;

    /// <summary>所有供货商中的最低价</summary>
    private decimal MinOfMin => CompareDetails.Count == 0 ? 0 : CompareDetails.Min(d => d.MinPrice);

    /// <summary>所有供货商中的最高价</summary>
    private decimal MaxOfMax => CompareDetails.Count == 0 ? 0 : CompareDetails.Max(d => d.MaxPrice);

    /// <summary>所有供货商中最高价与最低价的价差</summary>
    private decimal MaxMinDiff => MaxOfMax - MinOfMin;

    // ==================== 生命周期 ====================

    protected override async Task OnInitializedAsync()
    {
        await LoadGoodListAsync();
    }

    // ==================== 数据加载 ====================

    private async Task LoadGoodListAsync()
    {
        try
        {
            LoadingList = true;
            StateHasChanged();

            // Using the start of tomorrow as the end bound keeps records dated today inside the
            // range.
            var endTime = DateTime.Today.AddDays(1);
            var startTime = DateTime.Today.AddMonths(-vMonths);
            var tenantId = CurrentUser.TenantId;
            // The query inputs are copied into locals first, so the thread-pool lambda uses the
            // values that were current when the load began.
            var goodType = vGoodType;
            Goods = await Task.Run(() =>
                TradeBuyinDal.GetSupplierCompareGoodSummaryList(tenantId, startTime, endTime, goodType));

            // 自动选中过滤后的第一个商品
            if (Goods.Count > 0)
            {
                // A keyword matching nothing leaves FilteredGoods empty, so the first unfiltered
                // good is selected instead.
                var firstMulti = FilteredGoods.FirstOrDefault() ?? Goods[0];
                await OnGoodSelected(firstMulti);
            }
            else
            {
                SelectedGoodCode = null;
                SelectedGood = null;
                // With no goods, any selection and details from an earlier load are dropped.
                CompareDetails.Clear();
            }
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载商品列表失败: " + ex.Message);
        }
        finally
        {
            LoadingList = false;
            StateHasChanged();
        }
    }

    /// <summary>搜索关键字变化回调</summary>
    private void OnGoodSearch(string value)
    {
        vKeyword = value;
        // The selection is replaced only when the filter hides it. If nothing matches, the old
        // selection and its details stay.
        if (SelectedGoodCode != null && !FilteredGoods.Any(g => g.GoodCode == SelectedGoodCode))
        {
            var first = FilteredGoods.FirstOrDefault();
            // This call is fire-and-forget, and its failures are reported by the catch inside
            // OnGoodSelected.
            if (first != null) _ = OnGoodSelected(first);
        }
        StateHasChanged();
    }

    /// <summary>点击商品 → 加载该商品在所有供货商下的比价详情</summary>
    private async Task OnGoodSelected(SupplierCompareGoodSummaryDto? good)
    {
        if (good == null) return;
        SelectedGoodCode = good.GoodCode;
        SelectedGood = good;
        // Details are cleared before loading so the figures never show the previous good's prices.
        // If the load fails, they stay empty.
        CompareDetails.Clear();

        try
        {
            LoadingDetail = true;
            StateHasChanged();

            var endTime = DateTime.Today.AddDays(1);
            var startTime = DateTime.Today.AddMonths(-vMonths);
            var tenantId = CurrentUser.TenantId;
            var code = good.GoodCode;
            CompareDetails = await Task.Run(() =>
                TradeBuyinDal.GetSupplierCompareDetail(tenantId, startTime, endTime, code));
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载比价详情失败: " + ex.Message);
        }
        finally
        {
            LoadingDetail = false;
            StateHasChanged();
        }
    }

    // ==================== 辅助方法 ====================

    /// <summary>将日期格式化为"X天前"形式</summary>
    private string FormatDaysAgo(DateTime time)
    {
        // Any future date gives a value of 0 or less and reads as today. Months count as 30 days
        // and years as 365: 45 days gives 1 month, 400 days gives 1 year.
        var days = (int)(DateTime.Today - time.Date).TotalDays;
        if (days <= 0) return "今天";
        if (days == 1) return "昨天";
        if (days < 30) return $"{days} 天前";
        if (days < 365) return $"{days / 30} 个月前";
        return $"{days / 365} 年前";
    }

    /// <summary>根据稳定性评分返回颜色</summary>
    private string GetStabilityColor(int score)
    {
        // Bands are checked from the top down. A score of 85 takes the first colour, 59 the third,
        // and anything below 40 (negatives included) the last.
        if (score >= 80) return "#52c41a";
        if (score >= 60) return "#1677ff";
        if (score >= 40) return "#fa8c16";
        return "#ff4d4f";
    }
}
