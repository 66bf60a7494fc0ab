/*
 * Runs the cashier page's unified search. It first tries a trace-code fast path that can add goods
 * directly. Otherwise it may swap a DI code for the matched code and queries sellable batches. An
 * exact single hit goes straight into the cart; any other result fills the paged dropdown. The
 * SearchService flags (IsSearching, ShowDropdown, Results, HighlightIndex, ShowNoResults) are the
 * state this method shares with the page. PendingTraceCode is set only around the cart add.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// POS 连锁统一收银页。
/// </summary>
[Layout(typeof(PosLayout))]
public partial class PosMain : ComponentBase, IDisposable
{
    /// <summary>
    /// The trace, DI and exact-hit auto-add shortcuts apply only when autoAddIfExact is true and
    /// pageIndex is 1. Other calls just browse the requested page.
    /// </summary>
    private async Task RunUnifiedSearchAsync(int pageIndex, bool autoAddIfExact)
    {
        // Rejects a second call while one is running, since IsSearching stays true until the
        // finally block resets it.
        if (SearchService.IsSearching) return;
        // 下拉已经打开且为 autoAdd 调用时短路
        if (SearchService.ShowDropdown && autoAddIfExact) return;

        // A null keyword becomes empty, which makes hasCriteria false and disables every
        // keyword-based shortcut below.
        var keyword = SearchService.Keyword?.Trim() ?? string.Empty;
        var cat = SearchService.ActiveCategory;
        var hasCriteria = !string.IsNullOrEmpty(keyword);
        SearchService.ShowNoResults = false;
        // Set before StateHasChanged so the busy state renders during the awaits. The finally
        // block resets it on every exit, including the early returns.
        SearchService.IsSearching = true;
        StateHasChanged();
        try
        {
            // ===== 追溯码专属快速路径 =====
            // 仅限 autoAdd 入口的第一页查询；
            // 调用 <see cref="PosCartService.TryMatchTraceCodeAsync"/>，
            // 返回 null 时落到普通关键词搜索分支。
            if (autoAddIfExact && pageIndex == 1 && hasCriteria
                && PosCartService.IsLikelyTraceCode(keyword))
            {
                // A null result means no mapping was found, so control falls through to the DI
                // check and the normal query.
                var traceMatch = await CartService.TryMatchTraceCodeAsync(keyword);
                if (traceMatch != null)
                {
                    // 有警告信息时：先播放 scanFail 提示音，再弹窗让药师确认；
                    // 无警告信息时直接加购。
                    if (!string.IsNullOrEmpty(traceMatch.WarningMessage))
                    {
                        // Severity is derived from the warning text before the sound and is passed
                        // to the confirmation dialog.
                        var severity = ClassifyTraceCodeSeverity(traceMatch.WarningMessage);
                        // An audio failure is swallowed so the confirmation dialog still appears.
                        try { await PlayAudioAsync("scanFail"); } catch { }

                        var confirmed = await Dialogs.PromptTraceCodeAlertAsync(
                            goodName: traceMatch.Goods?.GoodName ?? string.Empty,
                            traceCode: traceMatch.TraceCode ?? string.Empty,
                            batchNo: traceMatch.BatchNo ?? string.Empty,
                            warningMessage: traceMatch.WarningMessage,
                            severity: severity);

                        if (!confirmed)
                        {
                            // 取消 → 清空搜索框停留当前页，让药师手动核对
                            SearchService.ClearSearch();
                            // A focus failure is ignored. The return leaves the cart unchanged.
                            try { await SearchInputRef.FocusAsync(); } catch { }
                            return;
                        }
                    }

                    // PendingTraceCode holds the matched code only while AddGoodsToCart runs and
                    // is cleared right after.
                    PendingTraceCode = traceMatch.TraceCode;
                    await AddGoodsToCart(traceMatch.Goods!);
                    PendingTraceCode = null;
                    SearchService.ClearSearch();

                    // Long codes are shortened for the toast. A 20-character code shows its first
                    // 8 characters, "…", then its last 4. Codes of 12 characters or fewer are
                    // shown whole.
                    var traceCodeDisplay = traceMatch.TraceCode.Length > 12
                        ? traceMatch.TraceCode[..8] + "…" + traceMatch.TraceCode[^4..]
                        : traceMatch.TraceCode;
                    var batchDisplay = string.IsNullOrEmpty(traceMatch.BatchNo) ? string.Empty : $"（批号 {traceMatch.BatchNo}）";
                    UcToast?.Success($"✓ 追溯码已识别 [{traceCodeDisplay}] → {traceMatch.Goods!.GoodName}{batchDisplay}，结算后自动上报",
                        durationMs: 3000);
                    return;
                }

                // 追溯码未匹配 → 提示药师并降级走关键词搜索
                UcToast?.Warning($"追溯码未匹配到商品映射，尝试普通搜索…", durationMs: 2000);
            }

            // This only selects toast wording later; it is true when a DI code was matched and the
            // keyword was replaced.
            var dicCodeAutoAdded = false;
            if (autoAddIfExact && pageIndex == 1 && hasCriteria
                && PosCartService.IsLikelyDICode(keyword))
            {
                var matchedCode = await CartService.TryMatchDICodeAsync(keyword);
                if (!string.IsNullOrEmpty(matchedCode))
                {
                    // The matched code replaces the typed keyword, so the query and the modal
                    // title both use it.
                    keyword = matchedCode;
                    dicCodeAutoAdded = true;
                }
            }

            // TryExactBarcodeFirst follows the same autoAdd-and-page-1 rule as the shortcuts
            // above.
            var outcome = await SaleDal.QuerySellableBatchesAsync(new PosSellableBatchQuery
            {
                Keyword = keyword,
                Category = cat,
                IsChaiLing = IsChaiLingMode,
                PageIndex = pageIndex,
                PageSize = BrowsePageSize,
                TryExactBarcodeFirst = autoAddIfExact && pageIndex == 1
            });
            // 命中唯一精确匹配 → 直接加入购物车
            if (autoAddIfExact && pageIndex == 1 && outcome.IsExactSingleHit && outcome.Items.Count == 1)
            {
                // 直接从 outcome.Items[0] 取批次行
                await AddBatchRowToCart(outcome.Items[0]);
                SearchService.ClearSearch();
                var okMsg = dicCodeAutoAdded ? "✓ DI 码已识别，已添加: " + outcome.Items[0].GoodName : "已添加: " + outcome.Items[0].GoodName;
                UcToast?.Success(okMsg, durationMs: 1500);
            }
            else
            {
                // The DI code matched but the hit was not a single exact one, so the first row's
                // name is reported while the dropdown opens.
                if (dicCodeAutoAdded && outcome.Items.Count > 0)
                {
                    UcToast?.Success("✓ DI 码已识别 → " + outcome.Items[0].GoodName, durationMs: 2000);
                }
                else if (dicCodeAutoAdded && outcome.TotalCount == 0)
                {
                    UcToast?.Warning("DI 码已匹配商品，但当前无可售批次（库存为 0 / 过期 / 停用）", durationMs: 2500);
                }
                BrowseTotalCount = outcome.TotalCount;
                // Example: TotalCount 45 with BrowsePageSize 20 gives ceil(2.25) = 3 pages. Zero
                // results still count as one page.
                var totalPages = outcome.TotalCount == 0
                    ? 1
                    : (int)Math.Ceiling(outcome.TotalCount / (double)BrowsePageSize);
                // Clamps the returned page into 1..totalPages. For example, page 5 with 3 pages
                // becomes 3, and page 0 becomes 1.
                var safePage = outcome.PageIndex > totalPages ? totalPages : outcome.PageIndex;
                BrowsePageIndex = safePage < 1 ? 1 : safePage;
                SearchService.Results = outcome.Items;
                // Highlights the first row, or uses -1 when the page is empty.
                SearchService.HighlightIndex = outcome.Items.Count > 0 ? 0 : -1;
                SearchService.ShowDropdown = true;
                SearchService.ShowNoResults = outcome.TotalCount == 0;
                SearchNoResultReason = outcome.NoResultReason ?? string.Empty;
                SearchModalTitle = BuildSearchModalTitle(keyword, cat, outcome.TotalCount);

                // 有搜索条件但无结果时播放 scanFail 提示音
                if (outcome.TotalCount == 0 && hasCriteria)
                {
                    // Unlike the guarded call earlier, a failure here reaches the catch block and
                    // shows an error toast.
                    await PlayAudioAsync("scanFail");
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the trace lookup, query or cart add ends up as a toast with the
            // exception message.
            UcToast?.Error($"搜索出错: {ex.Message}", durationMs: 3000);
        }
        finally
        {
            SearchService.IsSearching = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Lists the ten kinds of slide-out panel, with None as its own value.
    /// </summary>
    private enum SlidePanel { None, RecentSales, Promotions, MedicalQuery, Refund, StockAlert, MemberHistory, IntegralExchange, ChaiLingQuick, ShortageRegister }
}
