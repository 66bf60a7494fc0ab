/*
 * Shows a modal panel for breaking a goods batch's whole-package stock into loose units, and
 * builds its markup by hand with a RenderTreeBuilder. When the parent sets Visible, the parameter
 * handler loads the checker list and the first page of batches. When it is cleared, all working
 * state is reset. The user searches and pages through batches, picks one, sets a whole-package
 * quantity clamped to stock, chooses a second user as checker, and submits. The business-layer
 * calls run on thread-pool threads; their results switch the panel to a success view or fill in an
 * error message, and ShouldRender re-renders only when a tracked snapshot of fields changes.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// The parent owns visibility: the component never assigns Visible itself, and only asks to be
/// closed through OnClose.
/// </summary>
public class PosChaiLingQuick : ComponentBase
{
    /// <summary>
    /// Drives both state and output. True triggers the one-time loads in OnParametersSetAsync,
    /// false clears the form through ResetAll, and BuildRenderTree emits nothing while it is false.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// Invoked by the header close button, the footer button and the Escape key, but OnCloseClick
    /// ignores all of them while a submission is running.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// UserCode identifies the operator: it is filtered out of the checker options and compared
    /// against the chosen checker in CanSubmit.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private SysUserAccountDal UserDal { get; set; }
    [Inject] private GoodsChaiLingBll ChaiLingBll { get; set; }

    /// <summary>
    /// True while a page query runs; it disables the search and pager buttons and hides the
    /// empty-list message so it does not flash during loading.
    /// </summary>
    private bool Loading;
    /// <summary>
    /// Updated from the search input on every keystroke. Blank or whitespace means no filter;
    /// otherwise the value is trimmed before the query.
    /// </summary>
    private string vKeyword = string.Empty;
    /// <summary>
    /// Null before the first load and after a reset, and an empty list after a load that found
    /// nothing or failed. The picker treats both as empty, but ShouldRender counts null as -1.
    /// </summary>
    private List<GoodsBatchDto> SearchResults;
    private GoodsBatchDto SelectedBatch;
    /// <summary>
    /// One-based page number. It changes only after a page loads successfully, so a failed load
    /// leaves the previous page number in place.
    /// </summary>
    private int vPageIndex = 1;
    private const int PageSize = 10;
    private long TotalCount;
    /// <summary>
    /// Example: 23 batches with PageSize 10 gives Ceiling(2.3) = 3 pages, and 0 or fewer batches
    /// gives 0 pages, which disables the next button.
    /// </summary>
    private int TotalPages => TotalCount > 0 ? (int)Math.Ceiling((double)TotalCount / PageSize) : 0;

    /// <summary>
    /// Makes the first page load only once per opening. ResetAll clears it, so the next time the
    /// panel is shown, page 1 is queried again.
    /// </summary>
    private bool AutoLoadDone;

    /// <summary>
    /// Whole packages to split. SetQuantity keeps it between 0 and the selected batch's
    /// StockQuantity.
    /// </summary>
    private int vQuantity;
    /// <summary>
    /// Derived by SetQuantity as vQuantity times the batch's ChaiLingRate. It is shown in the
    /// formula and success text but not passed to CreateChaiLing.
    /// </summary>
    private int vChaiLingQuantity;
    /// <summary>
    /// User code of the chosen checker; the empty placeholder option sets it back to empty, which
    /// keeps CanSubmit false.
    /// </summary>
    private string vCheckerId = string.Empty;
    private string vRemark = string.Empty;

    /// <summary>
    /// Filled once by LoadCheckersAsync and not cleared by ResetAll, so the list survives closing
    /// and reopening unless it came back empty.
    /// </summary>
    private List<CheckerOption> CheckerOptions = new();

    /// <summary>
    /// Set for the duration of the CreateChaiLing call; it blocks a second submit and disables both
    /// footer buttons.
    /// </summary>
    private bool Submitting;
    /// <summary>
    /// Set after a successful result; it switches the body to the success view and blocks any
    /// further submit until ResetAll runs.
    /// </summary>
    private bool Submitted;
    private string SuccessMessage = string.Empty;
    private string ErrorMessage = string.Empty;

    /// <summary>
    /// Option for the checker select: Id is the user code sent as the option value, UserName is the
    /// visible text.
    /// </summary>
    private class CheckerOption
    {
        public string Id { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Unit labels for the selected batch, with fixed fallbacks when the batch has none;
    /// RenderBatchRow uses its own fallback text for the whole-package unit.
    /// </summary>
    private string DispUnit => !string.IsNullOrEmpty(SelectedBatch?.Unit) ? SelectedBatch.Unit : "盒";
    private string DispChaiLingUnit => !string.IsNullOrEmpty(SelectedBatch?.ChaiLingUnit) ? SelectedBatch.ChaiLingUnit : "粒";

    /// <summary>
    /// Example: a batch with StockQuantity 4, vQuantity 2 and a checker other than the current user
    /// allows submit. vQuantity 0 or 5, no checker, or the operator's own code does not.
    /// </summary>
    private bool CanSubmit =>
        SelectedBatch != null
        && vQuantity > 0
        && vQuantity <= (SelectedBatch.StockQuantity)
        && !string.IsNullOrEmpty(vCheckerId)
        && vCheckerId != CurrentUser.UserCode;

    /// <summary>
    /// Runs on every parameter update from the parent, not only on the first one, so each branch
    /// guards against repeating its work.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Visible)
        {
            // The checker list is re-requested on each parameter update while it is still empty,
            // including after a failed load.
            if (CheckerOptions.Count == 0) await LoadCheckersAsync();
            if (!AutoLoadDone)
            {
                AutoLoadDone = true;
                await LoadPageAsync(1);
            }
        }
        else
        {
            ResetAll();
        }
    }

    /// <summary>
    /// Loads the selectable checkers from the cashier list, dropping entries without a user code
    /// and the current operator, so the operator cannot appear as their own checker.
    /// </summary>
    private async Task LoadCheckersAsync()
    {
        try
        {
            // The data-access call is synchronous, so it is moved onto a thread-pool thread to
            // avoid blocking the render thread while it runs.
            var users = await Task.Run(() => UserDal.GetPosCashierList());
            CheckerOptions = users
                .Where(u => !string.IsNullOrEmpty(u.UserCode) && u.UserCode != CurrentUser.UserCode)
                .Select(u => new CheckerOption { Id = u.UserCode ?? string.Empty, UserName = u.UserName ?? string.Empty })
                .ToList();
        }
        catch
        {
            // A failure leaves no checkers to choose; vCheckerId then stays empty and CanSubmit
            // stays false, so nothing can be submitted.
            CheckerOptions = new List<CheckerOption>();
        }
    }

    /// <summary>
    /// Returns every working field to its initial state when the panel is hidden, including
    /// AutoLoadDone so that the next opening reloads page 1. CheckerOptions and the render snapshot
    /// are kept.
    /// </summary>
    private void ResetAll()
    {
        vKeyword = string.Empty;
        Loading = false;
        SearchResults = null;
        SelectedBatch = null;
        vPageIndex = 1;
        TotalCount = 0;
        AutoLoadDone = false;
        vQuantity = 0;
        vChaiLingQuantity = 0;
        vCheckerId = string.Empty;
        vRemark = string.Empty;
        Submitting = false;
        Submitted = false;
        SuccessMessage = string.Empty;
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Enter in the search box runs a fresh search from page 1; Escape requests closing through the
    /// same path as the close buttons.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnSearchClick();
        else if (e.Key == "Escape") await OnCloseClick();
    }

    private Task OnSearchClick() => LoadPageAsync(1);

    /// <summary>
    /// The guard repeats the pager's disabled rule, so a stray click on page 1 does nothing.
    /// </summary>
    private Task OnPrevPageClick()
    {
        if (vPageIndex <= 1) return Task.CompletedTask;
        return LoadPageAsync(vPageIndex - 1);
    }

    /// <summary>
    /// The guard stops paging past TotalPages; when TotalPages is 0, any page index is already at
    /// or past the end.
    /// </summary>
    private Task OnNextPageClick()
    {
        if (vPageIndex >= TotalPages) return Task.CompletedTask;
        return LoadPageAsync(vPageIndex + 1);
    }

    /// <summary>
    /// Queries one page of batches using the current keyword, then stores the rows, the total count
    /// across all pages and the page number. A failure is shown as an error with an empty list.
    /// </summary>
    private async Task LoadPageAsync(int page)
    {
        ErrorMessage = string.Empty;
        Loading = true;
        // Renders immediately so the loading state is visible before the awaited query begins.
        StateHasChanged();
        try
        {
            // Example: "  abc " becomes "abc", and "   " becomes null, which the query receives as
            // no filter.
            var kw = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword.Trim();
            // The business call runs on a thread-pool thread and returns the page's rows together
            // with the total count across all pages.
            var (list, total) = await Task.Run(() => ChaiLingBll.GetSellableChaiLingPagedBatches(kw, page, PageSize));
            SearchResults = list ?? new List<GoodsBatchDto>();
            TotalCount = total;
            vPageIndex = page;
        }
        catch (Exception ex)
        {
            // The exception text is shown to the user; TotalCount 0 also turns TotalPages to 0,
            // which hides the pager.
            ErrorMessage = "加载失败: " + ex.Message;
            SearchResults = new List<GoodsBatchDto>();
            TotalCount = 0;
        }
        finally
        {
            // Runs on success and failure alike, so the buttons are always re-enabled and the
            // final state is rendered.
            Loading = false;
            StateHasChanged();
        }
    }


    /// <summary>
    /// Quantities are cleared because the new batch may have less stock or a different rate. The
    /// chosen checker and the remark are kept.
    /// </summary>
    private void OnPickBatchClick(GoodsBatchDto b)
    {
        SelectedBatch = b;
        vQuantity = 0;
        vChaiLingQuantity = 0;
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Returns to the batch picker while keeping the last search results, page, checker and remark.
    /// </summary>
    private void OnResetBatchClick()
    {
        SelectedBatch = null;
        vQuantity = 0;
        vChaiLingQuantity = 0;
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Text that is not an integer (for example an empty box while typing) is ignored and leaves
    /// the previous quantity unchanged.
    /// </summary>
    private void OnQuantityInput(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var n)) SetQuantity(n);
    }

    /// <summary>
    /// Clamps the requested count to the range 0 to StockQuantity and recomputes the loose
    /// quantity. Example: stock 3, rate 10, request 5 gives vQuantity 3 and vChaiLingQuantity 30. A
    /// request of -1 gives 0. With no batch, max is 0, so the result is always 0.
    /// </summary>
    private void SetQuantity(int n)
    {
        var max = SelectedBatch?.StockQuantity ?? 0;
        vQuantity = Math.Max(0, Math.Min(n, max));
        // A missing rate counts as 0, which makes the loose quantity 0 whatever the whole-package
        // count is.
        vChaiLingQuantity = vQuantity * (SelectedBatch?.ChaiLingRate ?? 0) > 0
            ? vQuantity * (SelectedBatch?.ChaiLingRate ?? 0)
            : 0;
    }

    private void OnCheckerChange(ChangeEventArgs e) => vCheckerId = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Sends the split to the business layer once. It refuses while a submission is running or
    /// after a success, and reports the result in the success view or the error line.
    /// </summary>
    private async Task OnSubmitClick()
    {
        // Repeats the button's disabled rule, because the handler can still be reached while a
        // render is pending.
        if (!CanSubmit || Submitting || Submitted) return;
        if (vCheckerId == CurrentUser.UserCode)
        {
            ErrorMessage = "分拆人与复核人不能为同一人（GSP 双人复核）";
            return;
        }

        Submitting = true;
        ErrorMessage = string.Empty;
        // Renders the "submitting" state and disabled buttons before the awaited call starts.
        StateHasChanged();

        try
        {
            // The batch keys, quantities, units and user codes are copied to locals, so the call
            // and the success message use the values present when the click happened.
            string goodCode = SelectedBatch.GoodCode;
            string batchNo = SelectedBatch.BatchNo;
            int qty = vQuantity;
            int chlQty = vChaiLingQuantity;
            string unit = DispUnit;
            string clUnit = DispChaiLingUnit;
            string operId = CurrentUser.UserCode ?? string.Empty;
            string checkId = vCheckerId;

            // Only the whole-package quantity is sent, with the current local time, the operator
            // and checker codes, and the remark; the loose quantity is not an argument.
            var result = await Task.Run(() => ChaiLingBll.CreateChaiLing(
                goodCode, batchNo, DateTime.Now,
                qty,
                operId,
                string.Empty,
                checkId,
                string.Empty,
                vRemark ?? string.Empty
            ));

            // Submitted stays false on a failed result, so the user can correct the input and
            // submit again.
            if (result.Success)
            {
                Submitted = true;
                SuccessMessage = $"整包装减少 {qty} {unit}，拆零库存增加 {chlQty} {clUnit}";
            }
            else
            {
                // Uses the business layer's message when there is one, otherwise a fixed fallback
                // text.
                ErrorMessage = result.Msg ?? "拆零失败";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = "提交异常: " + ex.Message;
        }
        finally
        {
            // Always clears Submitting and renders, so the buttons come back after a failure or an
            // exception.
            Submitting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only asks the parent to close; the state is reset when the parent later passes Visible
    /// false.
    /// </summary>
    private async Task OnCloseClick()
    {
        if (Submitting) return;
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// A batch is flagged when its expiry date is today or later and no more than three months
    /// away. Example: expiring in two months is flagged; expiring in four months or already expired
    /// is not. DateTime.MinValue counts as no date.
    /// </summary>
    private bool IsNearExpiry(GoodsBatchDto? b)
    {
        if (b == null || b.UsefulDate == DateTime.MinValue) return false;
        if (b.UsefulDate < DateTime.Now) return false;
        return b.UsefulDate <= DateTime.Now.AddMonths(3);
    }

    /// <summary>
    /// Snapshot of the fields last rendered, compared in ShouldRender. The -1 starting values
    /// differ from any count of zero or more, so the first comparison reports a change.
    /// </summary>
    private string SnapKeyword = string.Empty;
    private int SnapSearchResultsCount = -1;
    private string SnapCheckerId = string.Empty;
    private string SnapRemark = string.Empty;
    private string SnapError = string.Empty;
    private int SnapCheckerOptionsCount = -1;
    private long SnapTotalCount = -1;

    /// <summary>
    /// Returns true only when a tracked field differs from the snapshot, and then updates the
    /// snapshot. Lists are compared by count, and the batch by its code and batch number, so a
    /// change that leaves every tracked value equal does not re-render on its own.
    /// </summary>
    protected override bool ShouldRender()
    {
        // Identifies the selected batch by good code and batch number, so picking a different row
        // with the same values counts as no change.
        var selBatchId = SelectedBatch == null ? null : SelectedBatch.GoodCode + ":" + SelectedBatch.BatchNo;
        if (SnapVisible != Visible
            || SnapLoading != Loading
            || SnapSubmitting != Submitting
            || SnapSubmitted != Submitted
            || SnapKeyword != vKeyword
            || SnapSearchResultsCount != (SearchResults?.Count ?? -1)
            || SnapSelectedBatchId != selBatchId
            || SnapQuantity != vQuantity
            || SnapCheckerId != vCheckerId
            || SnapRemark != vRemark
            || SnapError != ErrorMessage
            || SnapCheckerOptionsCount != CheckerOptions.Count
            || SnapPageIndex != vPageIndex
            || SnapTotalCount != TotalCount)
        {
            // The snapshot is updated only here, so it always matches the most recent render this
            // method allowed.
            SnapVisible = Visible;
            SnapLoading = Loading;
            SnapSubmitting = Submitting;
            SnapSubmitted = Submitted;
            SnapKeyword = vKeyword;
            SnapSearchResultsCount = SearchResults?.Count ?? -1;
            SnapSelectedBatchId = selBatchId;
            SnapQuantity = vQuantity;
            SnapCheckerId = vCheckerId;
            SnapRemark = vRemark;
            SnapError = ErrorMessage;
            SnapCheckerOptionsCount = CheckerOptions.Count;
            SnapPageIndex = vPageIndex;
            SnapTotalCount = TotalCount;
            return true;
        }
        return false;
    }

    private bool SnapVisible, SnapLoading;
    private bool SnapSubmitting, SnapSubmitted;
    private string? SnapSelectedBatchId;
    private int SnapQuantity;
    private int SnapPageIndex;

    /// <summary>
    /// Attribute added to every element, and written literally inside each markup string, so the
    /// scoped stylesheet rules apply to this markup.
    /// </summary>
    private const string Scope = "b-aty2rcculf";

    /// <summary>
    /// Builds the overlay, the panel, the header, a body chosen by state, an optional error line
    /// and the footer. Sequence numbers are fixed per call site and distinct across the helper
    /// methods, so any new element needs its own unused, constant numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted while hidden, so the helper methods can assume the panel is open.
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pcl-overlay");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pcl-panel pos-animate-slide-in");
        // Stops clicks inside the panel from propagating to the overlay element around it.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "商品拆零");
        builder.AddAttribute(10, Scope);

        RenderHeader(builder);
        builder.AddMarkupContent(21, "\n");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pcl-body");
        builder.AddAttribute(24, Scope);

        // Priority order: the success view wins over everything, then the picker when no batch is
        // chosen, otherwise the selected-batch form.
        if (Submitted) RenderSuccess(builder);
        else if (SelectedBatch == null) RenderBatchPicker(builder);
        else RenderSelectedBatch(builder);

        // The error line appears below whichever body view is active, so load and submit errors
        // share one place.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(337, "div");
            builder.AddAttribute(338, "class", "pcl-error");
            builder.AddAttribute(339, Scope);
            builder.AddContent(340, ErrorMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(341, "\n");

        RenderFooter(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Title markup is static and emitted as one literal block; only the close button carries a
    /// handler.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pcl-header");
        builder.AddAttribute(13, Scope);
        builder.AddMarkupContent(14,
            "<h3 class=\"pcl-title\" b-aty2rcculf><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#8a5cf6\" stroke-width=\"2\" aria-hidden=\"true\" b-aty2rcculf>"
            + "<path d=\"M21 16V8a2 2 0 00-1-1.73l-7-4a2 2 0 00-2 0l-7 4A2 2 0 003 8v8a2 2 0 001 1.73l7 4a2 2 0 002 0l7-4A2 2 0 0021 16z\" b-aty2rcculf></path>\n"
            + "<polyline points=\"3.27 6.96 12 12.01 20.73 6.96\" b-aty2rcculf></polyline>\n"
            + "<line x1=\"12\" y1=\"22.08\" x2=\"12\" y2=\"12\" b-aty2rcculf></line></svg>\n商品拆零\n</h3>\n");

        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "pcl-close");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(18, "aria-label", "关闭");
        builder.AddAttribute(19, Scope);
        builder.AddMarkupContent(20,
            "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-aty2rcculf>"
            + "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-aty2rcculf></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-aty2rcculf></line></svg>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the check icon, a heading and SuccessMessage, which OnSubmitClick composed from the
    /// submitted quantities and units.
    /// </summary>
    private void RenderSuccess(RenderTreeBuilder builder)
    {
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "pcl-success pos-animate-in");
        builder.AddAttribute(27, Scope);
        builder.AddMarkupContent(28,
            "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-aty2rcculf>"
            + "<circle cx=\"12\" cy=\"12\" r=\"10\" b-aty2rcculf></circle>\n"
            + "<polyline points=\"8 12 11 15 16 9\" b-aty2rcculf></polyline></svg>\n");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, Scope);
        builder.AddMarkupContent(31, "<strong b-aty2rcculf>拆零成功</strong>\n");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, Scope);
        builder.AddContent(34, SuccessMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Search row plus the result list. The empty message is suppressed while loading, and the
    /// pager appears only when there is more than one page.
    /// </summary>
    private void RenderBatchPicker(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "pcl-section");
        builder.AddAttribute(37, Scope);
        builder.AddMarkupContent(38, "<div class=\"pcl-section-title\" b-aty2rcculf>① 可拆零批次</div>\n");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "pcl-search-row");
        builder.AddAttribute(41, Scope);

        builder.OpenElement(42, "input");
        builder.AddAttribute(43, "class", "pos-input pos-input-lg pcl-search-input");
        builder.AddAttribute(44, "type", "text");
        builder.AddAttribute(45, "placeholder", "过滤：商品编码/名称/拼音/批号（可选，回车搜索）");
        builder.AddAttribute(46, "value", vKeyword);
        // Updates the keyword only; the search runs on Enter or the search button, not while
        // typing.
        builder.AddAttribute(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { vKeyword = e.Value?.ToString() ?? string.Empty; }));
        builder.AddAttribute(48, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(49, "autocomplete", "new-password");
        builder.AddAttribute(50, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(51, "\n");

        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "pos-btn pos-btn-primary");
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(55, "disabled", Loading);
        builder.AddAttribute(56, Scope);
        builder.AddContent(57, Loading ? "查询中..." : "搜索");
        builder.CloseElement();

        builder.CloseElement();

        if (SearchResults == null || SearchResults.Count == 0)
        {
            if (!Loading)
            {
                builder.AddMarkupContent(58,
                    "<div class=\"pcl-empty\" b-aty2rcculf><span b-aty2rcculf>暂无可拆零批次</span>\n"
                    + "<small b-aty2rcculf>仅显示有库存且未过期的允许拆零批次</small></div>");
            }
        }
        else
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "pcl-result-hint");
            builder.AddAttribute(61, Scope);
            builder.AddMarkupContent(62, "共 ");
            // Shows the total across all pages from the last query, not the number of rows on this
            // page.
            builder.AddContent(63, TotalCount);
            builder.AddMarkupContent(64, " 个可拆零批次（按效期升序）");
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n");

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "pcl-batch-list");
            builder.AddAttribute(68, Scope);
            // Each row reuses the same sequence numbers, which Blazor allows for elements emitted
            // repeatedly inside a loop.
            foreach (var b in SearchResults)
            {
                RenderBatchRow(builder, b);
            }
            builder.CloseElement();

            if (TotalPages > 1)
            {
                RenderPager(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one clickable batch: name with an optional near-expiry pill, code, spec and batch
    /// number, then both stock figures and the split rate.
    /// </summary>
    private void RenderBatchRow(RenderTreeBuilder builder, GoodsBatchDto b)
    {
        var near = IsNearExpiry(b);
        var rowClass = near ? "near" : string.Empty;
        var unit = string.IsNullOrEmpty(b.Unit) ? "件" : b.Unit;
        var clUnit = string.IsNullOrEmpty(b.ChaiLingUnit) ? "粒" : b.ChaiLingUnit;

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "pcl-batch-row " + rowClass);
        // The lambda captures this row's batch, so a click selects exactly the row that was
        // rendered.
        builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPickBatchClick(b)));
        builder.AddAttribute(72, Scope);

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "pcl-batch-row-name");
        builder.AddAttribute(75, Scope);
        builder.AddContent(76, b.GoodName);
        if (near)
        {
            builder.AddMarkupContent(77, "<span class=\"pcl-pill pcl-pill-warn\" b-aty2rcculf>近效期</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n");

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "pcl-batch-row-meta");
        builder.AddAttribute(81, Scope);
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, Scope);
        builder.AddContent(84, b.GoodCode);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(b.Spec))
        {
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, Scope);
            builder.AddMarkupContent(87, "· ");
            builder.AddContent(88, b.Spec);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(b.BatchNo))
        {
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, Scope);
            builder.AddMarkupContent(91, "· 批号 ");
            builder.AddContent(92, b.BatchNo);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n");

        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "pcl-batch-row-stock");
        builder.AddAttribute(96, Scope);

        builder.OpenElement(97, "span");
        builder.AddAttribute(98, Scope);
        builder.AddMarkupContent(99, "整包装 ");
        builder.OpenElement(100, "strong");
        builder.AddAttribute(101, Scope);
        builder.AddContent(102, b.StockQuantity);
        builder.CloseElement();
        builder.AddContent(103, " ");
        builder.AddContent(104, unit);
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");

        builder.OpenElement(106, "span");
        builder.AddAttribute(107, Scope);
        builder.AddMarkupContent(108, "拆零 ");
        builder.OpenElement(109, "strong");
        builder.AddAttribute(110, Scope);
        builder.AddContent(111, b.ChaiLingStockQuantity);
        builder.CloseElement();
        builder.AddContent(112, " ");
        builder.AddContent(113, clUnit);
        builder.CloseElement();
        builder.AddMarkupContent(114, "\n");

        builder.OpenElement(115, "span");
        builder.AddAttribute(116, Scope);
        builder.AddMarkupContent(117, "拆零比 1:");
        // A missing rate is displayed as 0, matching how SetQuantity treats it.
        builder.AddContent(118, b.ChaiLingRate.GetValueOrDefault());
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Previous and next buttons around a "page x of y" label; both buttons are also disabled while
    /// a load is running.
    /// </summary>
    private void RenderPager(RenderTreeBuilder builder)
    {
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "pcl-pager");
        builder.AddAttribute(121, Scope);

        builder.OpenElement(122, "button");
        builder.AddAttribute(123, "class", "pcl-pager-btn");
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrevPageClick));
        builder.AddAttribute(125, "disabled", vPageIndex <= 1 || Loading);
        builder.AddAttribute(126, Scope);
        builder.AddMarkupContent(127, "‹ 上一页");
        builder.CloseElement();
        builder.AddMarkupContent(128, "\n");

        builder.OpenElement(129, "span");
        builder.AddAttribute(130, "class", "pcl-pager-info");
        builder.AddAttribute(131, Scope);
        builder.AddMarkupContent(132, "第 ");
        builder.AddContent(133, vPageIndex);
        builder.AddContent(134, " / ");
        builder.AddContent(135, TotalPages);
        builder.AddMarkupContent(136, " 页");
        builder.CloseElement();
        builder.AddMarkupContent(137, "\n");

        builder.OpenElement(138, "button");
        builder.AddAttribute(139, "class", "pcl-pager-btn");
        builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextPageClick));
        builder.AddAttribute(141, "disabled", vPageIndex >= TotalPages || Loading);
        builder.AddAttribute(142, Scope);
        builder.AddMarkupContent(143, "下一页 ›");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Called only when SelectedBatch is set, so it dereferences the batch without null checks; it
    /// also appends the quantity and checker sections.
    /// </summary>
    private void RenderSelectedBatch(RenderTreeBuilder builder)
    {
        // Selected batch
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "pcl-section");
        builder.AddAttribute(146, Scope);

        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "pcl-section-title-row");
        builder.AddAttribute(149, Scope);
        builder.AddMarkupContent(150, "<span class=\"pcl-section-title\" b-aty2rcculf>② 已选批次</span>\n");
        builder.OpenElement(151, "button");
        builder.AddAttribute(152, "class", "pcl-text-btn");
        builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetBatchClick));
        builder.AddAttribute(154, Scope);
        builder.AddMarkupContent(155, "← 重选");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(156, "\n");

        builder.OpenElement(157, "div");
        builder.AddAttribute(158, "class", "pcl-selected-batch");
        builder.AddAttribute(159, Scope);

        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "pcl-sel-name");
        builder.AddAttribute(162, Scope);
        builder.AddContent(163, SelectedBatch.GoodName);
        builder.CloseElement();
        builder.AddMarkupContent(164, "\n");

        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "pcl-sel-meta");
        builder.AddAttribute(167, Scope);
        builder.AddContent(168, SelectedBatch.GoodCode);
        if (!string.IsNullOrEmpty(SelectedBatch.Spec))
        {
            builder.OpenElement(169, "span");
            builder.AddAttribute(170, Scope);
            builder.AddMarkupContent(171, "· ");
            builder.AddContent(172, SelectedBatch.Spec);
            builder.CloseElement();
        }
        builder.AddMarkupContent(173, " · 批号 ");
        builder.AddContent(174, SelectedBatch.BatchNo);
        builder.AddMarkupContent(175, "\n· 有效期至 ");
        // DateTime.MinValue is shown as a dash instead of a formatted date.
        builder.AddContent(176, SelectedBatch.UsefulDate == DateTime.MinValue ? "-" : SelectedBatch.UsefulDate.ToString("yyyy-MM-dd"));
        builder.CloseElement();
        builder.AddMarkupContent(177, "\n");

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "pcl-sel-stock-grid");
        builder.AddAttribute(180, Scope);

        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "pcl-sel-stock-item");
        builder.AddAttribute(183, Scope);
        builder.AddMarkupContent(184, "<span class=\"pcl-sel-stock-label\" b-aty2rcculf>整包装库存</span>\n");
        builder.OpenElement(185, "span");
        builder.AddAttribute(186, "class", "pcl-sel-stock-value");
        builder.AddAttribute(187, Scope);
        builder.AddContent(188, SelectedBatch.StockQuantity);
        builder.AddContent(189, " ");
        builder.AddContent(190, DispUnit);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(191, "\n");

        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "pcl-sel-stock-item");
        builder.AddAttribute(194, Scope);
        builder.AddMarkupContent(195, "<span class=\"pcl-sel-stock-label\" b-aty2rcculf>拆零库存</span>\n");
        builder.OpenElement(196, "span");
        builder.AddAttribute(197, "class", "pcl-sel-stock-value");
        builder.AddAttribute(198, Scope);
        builder.AddContent(199, SelectedBatch.ChaiLingStockQuantity);
        builder.AddContent(200, " ");
        builder.AddContent(201, DispChaiLingUnit);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(202, "\n");

        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "pcl-sel-stock-item");
        builder.AddAttribute(205, Scope);
        builder.AddMarkupContent(206, "<span class=\"pcl-sel-stock-label\" b-aty2rcculf>拆零比</span>\n");
        builder.OpenElement(207, "span");
        builder.AddAttribute(208, "class", "pcl-sel-stock-value");
        builder.AddAttribute(209, Scope);
        builder.AddContent(210, "1:");
        builder.AddContent(211, SelectedBatch.ChaiLingRate.GetValueOrDefault());
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        RenderQuantitySection(builder);
        RenderCheckSection(builder);
    }

    /// <summary>
    /// Step buttons, a number input, quick-pick buttons and a formula line, all of which go through
    /// SetQuantity and its clamping.
    /// </summary>
    private void RenderQuantitySection(RenderTreeBuilder builder)
    {
        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "pcl-section");
        builder.AddAttribute(214, Scope);
        builder.AddMarkupContent(215, "<div class=\"pcl-section-title\" b-aty2rcculf>③ 拆零数量</div>\n");

        builder.OpenElement(216, "div");
        builder.AddAttribute(217, "class", "pcl-qty-row");
        builder.AddAttribute(218, Scope);

        builder.OpenElement(219, "button");
        builder.AddAttribute(220, "class", "pcl-qty-step");
        // Minus and plus pass vQuantity ± 1 to SetQuantity, which keeps the value in range even if
        // a disabled state is stale.
        builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(vQuantity - 1)));
        builder.AddAttribute(222, "disabled", vQuantity <= 0);
        builder.AddAttribute(223, Scope);
        builder.AddMarkupContent(224, "−");
        builder.CloseElement();
        builder.AddMarkupContent(225, "\n");

        builder.OpenElement(226, "input");
        builder.AddAttribute(227, "class", "pos-input pos-input-lg pcl-qty-input");
        builder.AddAttribute(228, "type", "number");
        builder.AddAttribute(229, "min", "0");
        // The browser min and max only guide the spinner; SetQuantity still clamps whatever value
        // is typed.
        builder.AddAttribute(230, "max", (object)SelectedBatch.StockQuantity);
        builder.AddAttribute(231, "value", (object)vQuantity);
        builder.AddAttribute(232, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnQuantityInput));
        builder.AddAttribute(233, "autocomplete", "new-password");
        builder.AddAttribute(234, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(235, "\n");

        builder.OpenElement(236, "span");
        builder.AddAttribute(237, "class", "pcl-qty-unit");
        builder.AddAttribute(238, Scope);
        builder.AddContent(239, DispUnit);
        builder.CloseElement();
        builder.AddMarkupContent(240, "\n");

        builder.OpenElement(241, "button");
        builder.AddAttribute(242, "class", "pcl-qty-step");
        builder.AddAttribute(243, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(vQuantity + 1)));
        builder.AddAttribute(244, "disabled", vQuantity >= SelectedBatch.StockQuantity);
        builder.AddAttribute(245, Scope);
        builder.AddContent(246, "+");
        builder.CloseElement();
        builder.AddMarkupContent(247, "\n");

        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "pcl-qty-quick");
        builder.AddAttribute(250, Scope);

        // Quick picks are clamped as well. Example: with stock 3, the "5" button sets 3.
        builder.OpenElement(251, "button");
        builder.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(1)));
        builder.AddAttribute(253, Scope);
        builder.AddContent(254, "1");
        builder.CloseElement();
        builder.AddMarkupContent(255, "\n");

        builder.OpenElement(256, "button");
        builder.AddAttribute(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(2)));
        builder.AddAttribute(258, Scope);
        builder.AddContent(259, "2");
        builder.CloseElement();
        builder.AddMarkupContent(260, "\n");

        builder.OpenElement(261, "button");
        builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(5)));
        builder.AddAttribute(263, Scope);
        builder.AddContent(264, "5");
        builder.CloseElement();

        // The "all" button is offered only when there is stock to split.
        if (SelectedBatch.StockQuantity > 0)
        {
            builder.OpenElement(265, "button");
            builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetQuantity(SelectedBatch.StockQuantity)));
            builder.AddAttribute(267, Scope);
            builder.AddMarkupContent(268, "全部");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The formula appears once a positive quantity is set. Example: 2 × 10 = 20.
        if (vQuantity > 0)
        {
            builder.OpenElement(269, "div");
            builder.AddAttribute(270, "class", "pcl-formula");
            builder.AddAttribute(271, Scope);
            builder.OpenElement(272, "strong");
            builder.AddAttribute(273, Scope);
            builder.AddContent(274, vQuantity);
            builder.CloseElement();
            builder.AddContent(275, " ");
            builder.AddContent(276, DispUnit);
            builder.AddMarkupContent(277, " × ");
            builder.OpenElement(278, "strong");
            builder.AddAttribute(279, Scope);
            builder.AddContent(280, SelectedBatch.ChaiLingRate.GetValueOrDefault());
            builder.CloseElement();
            builder.AddContent(281, " = ");
            builder.OpenElement(282, "strong");
            builder.AddAttribute(283, "class", "pcl-formula-result");
            builder.AddAttribute(284, Scope);
            builder.AddContent(285, vChaiLingQuantity);
            builder.CloseElement();
            builder.AddContent(286, " ");
            builder.AddContent(287, DispChaiLingUnit);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the operator (read-only, from the current user), the required checker select and an
    /// optional remark.
    /// </summary>
    private void RenderCheckSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(288, "div");
        builder.AddAttribute(289, "class", "pcl-section");
        builder.AddAttribute(290, Scope);
        builder.AddMarkupContent(291, "<div class=\"pcl-section-title\" b-aty2rcculf>④ GSP 双人复核 <small b-aty2rcculf>分拆人 ≠ 复核人</small></div>\n");

        builder.OpenElement(292, "div");
        builder.AddAttribute(293, "class", "pcl-grid");
        builder.AddAttribute(294, Scope);

        builder.OpenElement(295, "div");
        builder.AddAttribute(296, "class", "pcl-field");
        builder.AddAttribute(297, Scope);
        builder.AddMarkupContent(298, "<label b-aty2rcculf>分拆人</label>\n");
        builder.OpenElement(299, "input");
        builder.AddAttribute(300, "class", "pos-input");
        builder.AddAttribute(301, "type", "text");
        builder.AddAttribute(302, "disabled", "disabled");
        builder.AddAttribute(303, "value", CurrentUser.UserName ?? "(当前收银员)");
        builder.AddAttribute(304, "autocomplete", "new-password");
        builder.AddAttribute(305, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(306, "\n");

        builder.OpenElement(307, "div");
        builder.AddAttribute(308, "class", "pcl-field");
        builder.AddAttribute(309, Scope);
        builder.AddMarkupContent(310, "<label b-aty2rcculf>复核人 <span class=\"pcl-required\" b-aty2rcculf>*</span></label>\n");
        builder.OpenElement(311, "select");
        builder.AddAttribute(312, "class", "pos-input");
        builder.AddAttribute(313, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckerChange));
        builder.AddAttribute(314, Scope);
        // The empty-valued first option lets the user clear the choice, which sets vCheckerId to
        // empty.
        builder.OpenElement(315, "option");
        builder.AddAttribute(316, "value");
        builder.AddAttribute(317, Scope);
        builder.AddMarkupContent(318, "-- 请选择 --");
        builder.CloseElement();
        foreach (var option in CheckerOptions)
        {
            builder.OpenElement(319, "option");
            builder.AddAttribute(320, "value", option.Id);
            // Each option's selected flag follows vCheckerId, so the choice survives re-renders.
            builder.AddAttribute(321, "selected", vCheckerId == option.Id);
            builder.AddAttribute(322, Scope);
            builder.AddContent(323, option.UserName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(324, "\n");

        builder.OpenElement(325, "div");
        builder.AddAttribute(326, "class", "pcl-field pcl-field-full");
        builder.AddAttribute(327, Scope);
        builder.AddMarkupContent(328, "<label b-aty2rcculf>备注</label>\n");
        builder.OpenElement(329, "input");
        builder.AddAttribute(330, "class", "pos-input");
        builder.AddAttribute(331, "type", "text");
        builder.AddAttribute(332, "placeholder", "选填");
        builder.AddAttribute(333, "value", vRemark);
        // Updates the remark on each keystroke; it is sent with CreateChaiLing on submit.
        builder.AddAttribute(334, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { vRemark = e.Value?.ToString() ?? string.Empty; }));
        builder.AddAttribute(335, "autocomplete", "new-password");
        builder.AddAttribute(336, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The cancel/close button is disabled during submission and changes its label after success.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(342, "div");
        builder.AddAttribute(343, "class", "pcl-footer");
        builder.AddAttribute(344, Scope);

        builder.OpenElement(345, "button");
        builder.AddAttribute(346, "class", "pos-btn pos-btn-ghost pos-btn-lg");
        builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(348, "disabled", Submitting);
        builder.AddAttribute(349, Scope);
        builder.AddContent(350, Submitted ? "关闭" : "取消");
        builder.CloseElement();

        // The confirm button exists only for a chosen batch that has not yet been submitted, and
        // it is disabled until CanSubmit holds.
        if (SelectedBatch != null && !Submitted)
        {
            builder.OpenElement(351, "button");
            builder.AddAttribute(352, "class", "pos-btn pos-btn-green pos-btn-lg pcl-confirm");
            builder.AddAttribute(353, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClick));
            builder.AddAttribute(354, "disabled", !CanSubmit || Submitting);
            builder.AddAttribute(355, Scope);
            if (Submitting)
                builder.AddMarkupContent(356, "<span b-aty2rcculf>提交中...</span>");
            else
                builder.AddMarkupContent(357, "<span b-aty2rcculf>确认拆零</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
