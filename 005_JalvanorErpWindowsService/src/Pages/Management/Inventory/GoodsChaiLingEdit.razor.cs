/*
 * Drives a Blazor page where the user finds one goods batch and converts some of its whole-package
 * stock into split-unit stock. A search either resolves a numeric trace code straight to a batch,
 * or lists batches by keyword. Choosing a batch resets the quantities and loads up to 200 trace
 * codes for it. The whole-package quantity the user enters sets the split quantity through the
 * batch's ChaiLingRate. Submission re-checks every rule, including different operator and checker
 * users, then sends the values to the business layer on a background thread and returns to the
 * split list on success.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// 拆零新增 - 整零转换实操页
///
/// 业务场景:
/// 1. GSP 强制双人复核（分拆人 ≠ 复核人）
/// 2. 用户输入要拆的整包装数量后，自动按 ChaiLingRate 计算拆零数量
/// </summary>
[Route("/management/inventory/chailing-edit")]
public partial class GoodsChaiLingEdit : ComponentBase
{
    /// <summary>
    /// Injected services: the current user pre-fills the operator, and the business-layer object
    /// handles every search, trace-code load and create call.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private GoodsChaiLingBll Bll { get; set; }

    private string vKeyword = "";
    private bool Searching;
    private bool SearchAttempted;
    /// <summary>
    /// Null means no search has run or the keyword was cleared; after a search it is never null,
    /// even when nothing matched.
    /// </summary>
    private List<GoodsBatchDto> SearchResults;

    private GoodsBatchDto SelectedBatch;
    private List<TradeMoncodeEntity> TraceCodes = new();
    private bool TraceCodesExpanded;

    /// <summary>
    /// Whole-package quantity to split; vChaiLingQuantity is derived from it and is only updated
    /// through OnQuantityChange.
    /// </summary>
    private int vQuantity;
    private int vChaiLingQuantity;
    private string vOperatorId;
    private string vCheckerId;
    private string vRemark = "";
    private DateTime? vOrderTime = DateTime.Now;
    private bool Submitting;

    /// <summary>
    /// These fall back to default unit labels when the batch has no unit set, and the same labels
    /// are used in the success message.
    /// </summary>
    private string DispUnit => !string.IsNullOrEmpty(SelectedBatch?.Unit) ? SelectedBatch.Unit : "盒";
    private string DispChaiLingUnit => !string.IsNullOrEmpty(SelectedBatch?.ChaiLingUnit) ? SelectedBatch.ChaiLingUnit : "粒";

    /// <summary>拆零后单个单位的成本（成本按整包装计）</summary>
    private decimal ChaiLingCostPrice
    {
        get
        {
            // A missing or non-positive rate yields 0, which avoids dividing by zero. Example:
            // CostPrice 30 with rate 10 gives 3 per split unit.
            var rate = SelectedBatch?.ChaiLingRate ?? 0;
            if (rate <= 0) return 0;
            return (SelectedBatch?.CostPrice ?? 0) / rate;
        }
    }

    private string DispOrderNoPreview
    {
        get
        {
            // Only a preview number built from the chosen order time to the second; the number
            // sent to the business layer is not shown here.
            var now = vOrderTime ?? DateTime.Now;
            return "CHL" + now.ToString("yyyyMMddHHmmss");
        }
    }

    private bool CanSubmit
    {
        get
        {
            // Applies the same checks as OnSubmitClick, in the same order, so a true result means
            // submission passes local validation.
            if (SelectedBatch == null) return false;
            if (!CanChaiLing(SelectedBatch)) return false;
            if (vQuantity <= 0) return false;
            if (vQuantity > SelectedBatch.StockQuantity) return false;
            if (string.IsNullOrEmpty(vOperatorId)) return false;
            if (string.IsNullOrEmpty(vCheckerId)) return false;
            if (vOperatorId == vCheckerId) return false;
            return true;
        }
    }

    /// <summary>
    /// A batch qualifies only if it is not already a split batch, splitting is allowed, rate &gt;
    /// 0, a split unit exists, stock &gt; 0 and it is not expired.
    /// </summary>
    private bool CanChaiLing(GoodsBatchDto b)
    {
        if (b == null) return false;
        if (b.IsChaiLing) return false;
        if (!b.IsAllowChaiLing) return false;
        var rate = b.ChaiLingRate ?? 0;
        if (rate <= 0) return false;
        if (string.IsNullOrEmpty(b.ChaiLingUnit)) return false;
        if (b.StockQuantity <= 0) return false;
        return !IsExpired(b);
    }

    /// <summary>
    /// DateTime.MinValue means no expiry date, so such batches are never treated as expired or near
    /// expiry; near expiry is a window of three months ahead.
    /// </summary>
    private bool IsExpired(GoodsBatchDto b) => b != null && b.UsefulDate != DateTime.MinValue && b.UsefulDate < DateTime.Now;
    private bool IsNearExpiry(GoodsBatchDto b) =>
        b != null
        && b.UsefulDate != DateTime.MinValue
        && b.UsefulDate >= DateTime.Now
        && b.UsefulDate <= DateTime.Now.AddMonths(3);

    /// <summary>
    /// 当前批次不可拆零的原因（用于筛选结果灰色提示）。
    /// 聚合成与 CanChaiLing 一致的判定
    /// </summary>
    private string GetDisabledReason(GoodsBatchDto b)
    {
        // b must not be null. The checks mirror CanChaiLing in the same order, so the first
        // failing rule names the reason; the last line covers a batch that passes them all.
        if (b.IsChaiLing) return "已拆零批次";
        if (!b.IsAllowChaiLing) return "禁止拆零";
        var rate = b.ChaiLingRate ?? 0;
        if (rate <= 0) return "未设拆零比";
        if (string.IsNullOrEmpty(b.ChaiLingUnit)) return "未设拆零单位";
        if (b.StockQuantity <= 0) return "无库存";
        if (IsExpired(b)) return "已过期";
        return "不可拆零";
    }

    protected override void OnInitialized()
    {
        // Pre-fills the operator only; the checker must be chosen by hand so the two-person rule
        // is satisfied on purpose.
        if (!string.IsNullOrEmpty(CurrentUser?.UserCode))
            vOperatorId = CurrentUser.UserCode;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before awaiting so later renders do not steal focus again; focus
        // failures are swallowed because they only affect convenience.
        if (SelectedBatch == null && ShouldFocusSearch && SearchInputRef != null)
        {
            ShouldFocusSearch = false;
            try
            {
                await SearchInputRef.Focus();
            }
            catch
            {
                /*ignore*/
            }
        }
    }

    private AntDesign.Input<string> SearchInputRef;
    private bool ShouldFocusSearch = true;

    private async Task OnSearchClick()
    {
        if (string.IsNullOrWhiteSpace(vKeyword))
        {
            await Message.Warning("请输入搜索关键词或扫追溯码");
            return;
        }

        // SearchAttempted lets the page tell "no results" apart from "not searched yet"; Searching
        // is reset in finally even if a call throws.
        Searching = true;
        SearchAttempted = true;
        try
        {
            var kw = vKeyword.Trim();

            // 1) 优先: 像追溯码（纯数字 ≥ 16）→ 走 GetBatchByMonCode 秒定位
            if (LooksLikeTraceCode(kw))
            {
                // The lookup runs on the thread pool so the UI stays responsive. A hit selects the
                // batch and skips the keyword search entirely.
                var byCode = await Task.Run(() => Bll.GetBatchByMonCode(kw));
                if (byCode != null)
                {
                    await PickBatchInternalAsync(byCode);
                    return;
                }
                // 没找到 → 继续走批次关键词搜，给用户多一次机会
                await Message.Warning("未匹配到追溯码，将按关键词搜索批次");
            }

            // 2) 关键词搜 + 召回未绑追溯码批次（与分拆页共享 Bll 方法）
            var list = await Task.Run(() => Bll.GetChaiLingableBatchesByKeyword(kw, 50));
            SearchResults = list ?? new List<GoodsBatchDto>();
            // Clears any earlier selection so the new result list is shown, unless the
            // single-result rule below picks one again.
            SelectedBatch = null;

            // 3) 单条结果且可拆零 → 自动选中（配合回车体验）
            if (SearchResults.Count == 1 && CanChaiLing(SearchResults[0]))
            {
                await PickBatchInternalAsync(SearchResults[0]);
            }
        }
        catch (Exception ex)
        {
            await Message.Error("搜索失败: " + ex.Message);
        }
        finally
        {
            Searching = false;
        }
    }

    /// <summary>追溯码启发式: 纯数字 + 长度 ≥ 16</summary>
    private bool LooksLikeTraceCode(string s)
    {
        // Example: a string of 20 digits passes, while a 15-digit string or one containing a
        // letter or space falls through to the keyword search.
        if (string.IsNullOrEmpty(s)) return false;
        if (s.Length < 16) return false;
        foreach (var c in s)
        {
            if (!char.IsDigit(c)) return false;
        }
        return true;
    }

    private async Task OnPickBatchClick(GoodsBatchDto b)
    {
        // Blocked batches stay clickable but only show the detailed reason, so nothing is
        // selected.
        if (!CanChaiLing(b))
        {
            await Message.Warning(GetCannotChaiLingReason(b));
            return;
        }
        await PickBatchInternalAsync(b);
    }

    /// <summary>选定批次时不自动默认填数量(由用户自己输入,符合 GSP 拆零分拆后留复核的现实操作)</summary>
    private async Task PickBatchInternalAsync(GoodsBatchDto b)
    {
        SelectedBatch = b;
        vQuantity = 0;
        vChaiLingQuantity = 0;

        try
        {
            // Loads up to 200 trace codes for the batch. A failure leaves an empty list instead of
            // an error, so picking still succeeds.
            var codes = await Task.Run(() => Bll.GetMonCodesByBatch(b.GoodCode, b.BatchNo, true, limit: 200));
            TraceCodes = codes ?? new List<TradeMoncodeEntity>();
        }
        catch
        {
            TraceCodes = new List<TradeMoncodeEntity>();
        }
        // Needed because this is also reached from OnSearchClick, where the page would otherwise
        // not re-render until the search finishes.
        StateHasChanged();
    }

    /// <summary>给出"为什么当前批次不能拆零"的人话（用于点击搜索到的不可拆批次时的提示）</summary>
    private string GetCannotChaiLingReason(GoodsBatchDto b)
    {
        // A longer, actionable wording of the GetDisabledReason checks, kept in the same order.
        if (b.IsChaiLing) return "该批次本身已是拆零批次，不能再次拆零";
        if (!b.IsAllowChaiLing) return "该商品未启用拆零，请到商品资料启用";
        if (b.ChaiLingRate == null || b.ChaiLingRate <= 0) return "拆零转换比未设置（须 > 0），请到商品资料配置";
        if (string.IsNullOrEmpty(b.ChaiLingUnit)) return "拆零单位未设置，请到商品资料配置";
        if (b.StockQuantity <= 0) return "该批次整包装库存为 0，无法拆零";
        if (IsExpired(b)) return "该批次已过期，禁止拆零";
        return "该批次当前不能拆零";
    }

    private void OnResetSearchClick()
    {
        // Drops the selection but keeps the result list, and re-arms the autofocus for the search
        // box.
        SelectedBatch = null;
        TraceCodes = new List<TradeMoncodeEntity>();
        TraceCodesExpanded = false;
        vQuantity = 0;
        vChaiLingQuantity = 0;
        ShouldFocusSearch = true;
    }

    private async Task OnClearKeywordClick()
    {
        vKeyword = "";
        SearchResults = null;
        SearchAttempted = false;
        if (SearchInputRef != null)
        {
            try
            {
                await SearchInputRef.Focus();
            }
            catch
            {
                /*ignore*/
            }
        }
    }

    private void OnQuantityChange(int v)
    {
        vQuantity = v;
        var rate = SelectedBatch?.ChaiLingRate ?? 0;
        // Example: 2 packages at rate 10 gives 20 split units; without a rate the split quantity
        // stays 0.
        vChaiLingQuantity = rate > 0 ? v * rate : 0;
    }

    private void SetQuantity(int n)
    {
        var max = SelectedBatch?.StockQuantity ?? 0;
        // Clamps to the range from 0 to stock. Example: with stock 8, a request of 15 becomes 8
        // and a request of -3 becomes 0.
        var safe = Math.Max(0, Math.Min(n, max));
        OnQuantityChange(safe);
    }

    private void OnToggleTraceCodesClick() => TraceCodesExpanded = !TraceCodesExpanded;

    private async Task OnSubmitClick()
    {
        // Re-checks every CanSubmit rule and reports the first one that fails, so an invalid
        // request never reaches CreateChaiLing.
        if (SelectedBatch == null)
        {
            await Message.Warning("请先选择要拆零的批次");
            return;
        }
        if (!CanChaiLing(SelectedBatch))
        {
            await Message.Warning(GetCannotChaiLingReason(SelectedBatch));
            return;
        }
        if (vQuantity <= 0)
        {
            await Message.Warning("拆零数量须大于 0");
            return;
        }
        if (vQuantity > SelectedBatch.StockQuantity)
        {
            await Message.Warning($"拆零数量超过整包装库存 {SelectedBatch.StockQuantity}{DispUnit}");
            return;
        }
        if (string.IsNullOrEmpty(vOperatorId))
        {
            await Message.Warning("请选择分拆人");
            return;
        }
        if (string.IsNullOrEmpty(vCheckerId))
        {
            await Message.Warning("请选择复核人");
            return;
        }
        if (vOperatorId == vCheckerId)
        {
            await Message.Warning("分拆人和复核人不能为同一人 (GSP 双人复核要求)");
            return;
        }

        Submitting = true;
        try
        {
            // ⚠️ 必须先把所有 SelectedBatch / vQuantity / vChaiLingQuantity 等被读取到的值
            // 在主线程同步捕获，再交给 Task.Run 的后台线程。
            string goodCode = SelectedBatch.GoodCode;
            string batchNo = SelectedBatch.BatchNo;
            int qty = vQuantity;
            int chlQty = vChaiLingQuantity;
            string unit = DispUnit;
            string clUnit = DispChaiLingUnit;
            // A cleared order time falls back to the current time at submit.
            DateTime orderTime = vOrderTime ?? DateTime.Now;
            string operId = vOperatorId;
            string checkId = vCheckerId;
            string remark = vRemark;

            // The business layer returns success plus a message; a false result shows that
            // message, or a generic failure text if it is null.
            var (ok, msg) = await Task.Run(() => Bll.CreateChaiLing(
                goodCode, batchNo, orderTime, qty,
                operId, "", checkId, "", remark));

            if (ok)
            {
                await Message.Success($"拆零成功！整包装减少 {qty} {unit}，拆零库存增加 {chlQty} {clUnit}");
                // Returns to the split list after success without a full page reload.
                Navigation.NavigateTo("/management/inventory/chailing", forceLoad: false);
            }
            else
            {
                await Message.Error(msg ?? "拆零失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("操作失败: " + ex.Message);
        }
        finally
        {
            Submitting = false;
        }
    }

    /// <summary>
    /// Leaves without saving; nothing entered here is kept.
    /// </summary>
    private void OnBackClick() => Navigation.NavigateTo("/management/inventory/chailing", forceLoad: false);
}
