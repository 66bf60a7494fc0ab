/*
 * Shows a modal for picking an insured-region code from a searchable, paged list read through
 * YbAdmdvsDal. When Visible turns true, the selection is seeded from InitialAdmdvs and LoadAsync
 * runs. Typing, clearing and the pager buttons each reset or move PageIndex and then call
 * LoadAsync again. LoadAsync refills Results and TotalCount and sets the Loading and
 * DictNotImported flags that BuildRenderTree reads. Clicking a row only changes SelectedAdmdvs;
 * the code leaves through OnConfirm, while cancel, the close button and overlay clicks all go to
 * OnCancel. Visible is never changed here, so hiding the dialog is up to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 智慧药房 - 「参保区划」选择器弹窗。
    ///
    /// - 选中后以 OnConfirm 回调把区划编码交给上层；取消走 OnCancel。
    /// - 策略：
    ///   · 关键字为空   → 分页列出全部区划；
    ///   · 输入纯数字   → 走编码前缀匹配；
    ///   · 输入非数字   → 走名称关键字匹配。
    /// - 分页：后端 CountBy 取总数 + SearchPaged 取当页数据。
    /// - 输入防抖 250 ms 避免频繁查库。
    /// </summary>
    public class PosAdmdvsPickerModal : ComponentBase
    {
        /// <summary>
        /// Data access used by LoadAsync for the count query and the page query.
        /// </summary>
        [Inject] private YbAdmdvsDal AdmdvsDal { get; set; } = default!;

        [Parameter] public bool Visible { get; set; }
        /// <summary>
        /// Code that is pre-selected each time the dialog opens; null is treated as empty.
        /// </summary>
        [Parameter] public string InitialAdmdvs { get; set; } = string.Empty;
        [Parameter] public EventCallback<string> OnConfirm { get; set; }
        [Parameter] public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Raw text from the search box; LoadAsync trims it before deciding how to search.
        /// </summary>
        private string SearchKeyword = string.Empty;
        /// <summary>
        /// Currently highlighted code; the confirm button stays disabled while this is empty.
        /// </summary>
        private string SelectedAdmdvs = string.Empty;
        private List<YbAdmdvsEntity> Results = new();
        /// <summary>
        /// 1-based page number, reset to 1 on open, on new input and on clear.
        /// </summary>
        private int PageIndex = 1;
        /// <summary>
        /// Match count from CountBy for the current keyword; it drives the range hint, the page
        /// count and both pager guards.
        /// </summary>
        private int TotalCount = 0;
        private const int PageSize = 30;
        /// <summary>
        /// True while a query is in flight, so the body shows the spinner instead of stale rows.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// 数据库表 qwx_s_ybadmdvs 为空（未导入医保区划字典）或查询失败时显示警示条。
        /// 与「搜索无结果」区分开：前者是数据缺失，后者是关键词没匹配到。
        /// </summary>
        private bool DictNotImported = false;

        /// <summary>
        /// Source for the pending debounce delay; each keystroke cancels it and replaces it, so
        /// only the last input within 250 ms triggers a query.
        /// </summary>
        private CancellationTokenSource? DebounceCts;
        /// <summary>
        /// Visible as of the previous parameter set, used to detect the closed-to-open transition.
        /// </summary>
        private bool LastVisible = false;

        /// <summary>
        /// Renders nothing while hidden; otherwise draws an overlay holding a dialog with a header,
        /// a search row, a state-dependent body and an action bar.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (!Visible) return;

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pos-yb-modal-overlay");
            __builder.AddAttribute(2, "role", "dialog");
            __builder.AddAttribute(3, "aria-modal", "true");
            __builder.AddAttribute(4, "aria-label", "选择参保区划");
            // Clicking the dimmed overlay outside the dialog counts as cancel.
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClick));

            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "pos-yb-modal-dialog pos-yb-modal-dialog-md");
            // Stops clicks inside the dialog from bubbling to the overlay, which would otherwise
            // cancel on every row or button click.
            __builder.AddEventStopPropagationAttribute(8, "onclick", true);

            // 标题栏
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "pos-yb-modal-header");
            __builder.AddMarkupContent(11, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 10c0 7-9 13-9 13s-9-6-9-13a9 9 0 0118 0z\"></path>\n                    <circle cx=\"12\" cy=\"10\" r=\"3\"></circle></svg>\n                ");
            __builder.AddMarkupContent(12, "<h3 class=\"pos-yb-modal-title\">选择参保区划</h3>\n                ");
            __builder.OpenElement(13, "button");
            __builder.AddAttribute(14, "class", "pos-yb-modal-close");
            __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
            __builder.AddAttribute(16, "aria-label", "关闭");
            __builder.AddMarkupContent(17, "×");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n\n            ");

            // 内容区
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "pos-yb-modal-body");

            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "pos-yb-modal-search-row");
            __builder.OpenElement(23, "input");
            __builder.AddAttribute(24, "class", "pos-yb-modal-search-input");
            __builder.AddAttribute(25, "type", "text");
            __builder.AddAttribute(26, "placeholder", "输入区划名称或编码搜索");
            // The box is bound one way; SearchKeyword is updated only through OnSearchInput.
            __builder.AddAttribute(27, "value", SearchKeyword);
            __builder.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
            __builder.AddAttribute(29, "autocomplete", "new-password");
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\n                    ");
            __builder.OpenElement(31, "button");
            __builder.AddAttribute(32, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost pos-yb-modal-btn-sm");
            __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearSearch));
            // Nothing to clear when the box is already empty.
            __builder.AddAttribute(34, "disabled", string.IsNullOrEmpty(SearchKeyword));
            __builder.AddMarkupContent(35, "清除");
            __builder.CloseElement();
            __builder.CloseElement();

            // The body shows one state in priority order: missing dictionary warning, then the
            // spinner, then the no-match text, then the table. LoadAsync clears DictNotImported
            // before loading, so the spinner can still appear.
            if (DictNotImported)
            {
                __builder.AddMarkupContent(36, "<div class=\"pos-yb-modal-empty pos-yb-modal-empty-warn\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\"></path>\n                            <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line>\n                            <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>\n                        <div>医保区划字典未导入，请联系管理员先导入 <code>qwx_s_ybadmdvs</code> 字典数据。</div></div>");
            }
            else if (Loading)
            {
                __builder.AddMarkupContent(37, "<div class=\"pos-yb-modal-empty\"><span class=\"ybop-reading-spinner\"></span> 加载中...\n                    </div>");
            }
            else if (Results == null || Results.Count == 0)
            {
                __builder.AddMarkupContent(38, "<div class=\"pos-yb-modal-empty\">未找到匹配的区划记录</div>");
            }
            else
            {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "pos-yb-modal-hint");
                __builder.AddMarkupContent(41, "共 ");
                __builder.AddContent(42, TotalCount);
                __builder.AddMarkupContent(43, " 条，显示第 ");
                // First and last row numbers on this page. Example: PageIndex 2, PageSize 30,
                // TotalCount 45 gives 31 to min(60, 45), so it shows 31-45.
                __builder.AddContent(44, (PageIndex - 1) * PageSize + 1);
                __builder.AddContent(45, "-");
                __builder.AddContent(46, Math.Min(PageIndex * PageSize, TotalCount));
                __builder.AddMarkupContent(47, " 条");
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\n                    ");

                __builder.OpenElement(49, "table");
                __builder.AddAttribute(50, "class", "pos-yb-modal-table pos-yb-modal-table-selectable");
                __builder.AddMarkupContent(51, "<thead><tr><th style=\"width:40px\"></th>\n                                <th style=\"width:90px\">编码</th>\n                                <th>名称</th>\n                                <th style=\"width:80px\">级别</th></tr></thead>\n                        ");
                __builder.OpenElement(52, "tbody");
                foreach (var row in Results)
                {
                    // Marks the row whose code equals the current selection; the same flag styles
                    // the row and its radio dot.
                    var isSelected = SelectedAdmdvs == row?.ADMDVS;
                    __builder.OpenElement(53, "tr");
                    __builder.AddAttribute(54, "class", isSelected ? "pos-yb-modal-row-selected" : "");
                    // A row click only records the code; the callback re-renders the component so
                    // the highlight moves. Nothing is sent to the parent until confirm.
                    __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        SelectedAdmdvs = row?.ADMDVS ?? string.Empty;
                    }));
                    __builder.OpenElement(56, "td");
                    __builder.OpenElement(57, "span");
                    __builder.AddAttribute(58, "class", "pos-yb-modal-radio-dot " + (isSelected ? "checked" : ""));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(59, "\n                                    ");
                    __builder.OpenElement(60, "td");
                    __builder.AddAttribute(61, "class", "pos-yb-modal-mono");
                    __builder.AddContent(62, row?.ADMDVS ?? "");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(63, "\n                                    ");
                    __builder.OpenElement(64, "td");
                    __builder.AddContent(65, row?.ADMDVS_NAME ?? "");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(66, "\n                                    ");
                    __builder.OpenElement(67, "td");
                    // Shows the level name and falls back to the raw level value when the name is
                    // empty.
                    __builder.AddContent(68, string.IsNullOrEmpty(row?.ADMDVS_LV_NAME) ? row?.ADMDVS_LV : row.ADMDVS_LV_NAME);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();

                // The pager appears only when the matches do not fit on one page.
                if (TotalCount > PageSize)
                {
                    __builder.OpenElement(69, "div");
                    __builder.AddAttribute(70, "class", "pos-yb-modal-pager");
                    __builder.OpenElement(71, "button");
                    __builder.AddAttribute(72, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost pos-yb-modal-btn-sm");
                    __builder.AddAttribute(73, "disabled", PageIndex <= 1);
                    __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrevPageClick));
                    __builder.AddMarkupContent(75, "上一页");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(76, "\n                            ");
                    __builder.OpenElement(77, "span");
                    __builder.AddContent(78, PageIndex);
                    __builder.AddContent(79, " / ");
                    // Page count by ceiling division. Example: (45 + 29) / 30 = 2 pages.
                    __builder.AddContent(80, (TotalCount + PageSize - 1) / PageSize);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(81, "\n                            ");
                    __builder.OpenElement(82, "button");
                    __builder.AddAttribute(83, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost pos-yb-modal-btn-sm");
                    // Disabled on the last page. Example: page 2 with 45 matches gives 60 >= 45.
                    __builder.AddAttribute(84, "disabled", PageIndex * PageSize >= TotalCount);
                    __builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextPageClick));
                    __builder.AddMarkupContent(86, "下一页");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(87, "\n\n            ");

            // 操作栏
            __builder.OpenElement(88, "div");
            __builder.AddAttribute(89, "class", "pos-yb-modal-actions");
            __builder.OpenElement(90, "button");
            __builder.AddAttribute(91, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost");
            __builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
            __builder.AddMarkupContent(93, "取消");
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\n                ");
            __builder.OpenElement(95, "button");
            __builder.AddAttribute(96, "class", "pos-yb-modal-btn pos-yb-modal-btn-primary");
            // No confirm without a selection; OnConfirmClickAsync checks the same condition again.
            __builder.AddAttribute(97, "disabled", string.IsNullOrEmpty(SelectedAdmdvs));
            __builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
            __builder.AddMarkupContent(99, "\n                    确定选择\n                ");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Resets and reloads only on the hidden-to-visible edge, so parent re-renders while the
        /// dialog is open keep the user's keyword, page and selection.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // 由 false 变为 true（重新打开弹窗）时补刷初值 + 重新查询
            if (Visible && !LastVisible)
            {
                SelectedAdmdvs = InitialAdmdvs ?? string.Empty;
                SearchKeyword = string.Empty;
                PageIndex = 1;
                await LoadAsync();
            }
            // Recorded on every call, so a hide followed by a show is seen as a fresh open.
            LastVisible = Visible;
        }

        /// <summary>
        /// 执行查询（COUNT + 当页数据），读库放到后台线程：
        /// - SearchKeyword 空      → 全部区划分页；
        /// - SearchKeyword 纯数字  → 编码前缀；
        /// - 其他                  → 名称关键字。
        /// </summary>
        private async Task LoadAsync()
        {
            // The flags are set and StateHasChanged is called before the first await, so the
            // spinner paints before the query starts.
            Loading = true;
            DictNotImported = false;
            StateHasChanged();
            try
            {
                string nameKeyword = string.Empty;
                string codePrefix = string.Empty;
                // Decides the search mode. Empty means all rows. "3301" is all digits, so it
                // becomes a code prefix. "杭州" or mixed text such as "33a" becomes a name keyword.
                // Only one of the two filters is ever non-empty.
                var trimmed = (SearchKeyword ?? string.Empty).Trim();

                if (!string.IsNullOrEmpty(trimmed))
                {
                    // char.IsDigit also accepts other Unicode decimal digits, such as full-width
                    // ones, so those inputs go down the code-prefix path as well.
                    if (trimmed.All(char.IsDigit))
                    {
                        codePrefix = trimmed;
                    }
                    else
                    {
                        nameKeyword = trimmed;
                    }
                }

                // Both DAL calls run on a pool thread, keeping the synchronous queries off the
                // renderer's thread. The count and the page use the same filters and PageIndex.
                await Task.Run(() =>
                {
                    TotalCount = AdmdvsDal.CountBy(nameKeyword, codePrefix);
                    Results = AdmdvsDal.SearchPaged(nameKeyword, codePrefix, PageIndex, PageSize);
                });

                // 关键字为空仍无数据：区划字典未导入。
                if (string.IsNullOrEmpty(trimmed) && TotalCount == 0)
                {
                    DictNotImported = true;
                }
            }
            catch
            {
                // Any query failure is shown as the dictionary warning, and the list is emptied so
                // no stale rows or counts remain.
                DictNotImported = true;
                Results = new List<YbAdmdvsEntity>();
                TotalCount = 0;
            }
            finally
            {
                // Runs on success and on failure, so the spinner is always removed and the final
                // state is rendered.
                Loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 搜索输入：250ms 防抖 + 自动回到第 1 页。
        /// </summary>
        private async Task OnSearchInput(ChangeEventArgs e)
        {
            // The keyword is stored right away so the input and the clear button reflect it, even
            // though the query waits.
            SearchKeyword = e.Value?.ToString() ?? string.Empty;
            // Cancelling the previous token makes its pending Task.Delay throw, which ends that
            // earlier handler without a query.
            DebounceCts?.Cancel();
            DebounceCts = new CancellationTokenSource();
            var token = DebounceCts.Token;
            try
            {
                // Only input that stays unchanged for 250 ms reaches LoadAsync. Example: typing
                // "33" and then "330" within 250 ms queries only "330".
                await Task.Delay(250, token);
                if (token.IsCancellationRequested) return;
                // A new keyword can change the match count, so the page resets to 1 to stay in
                // range.
                PageIndex = 1;
                await LoadAsync();
            }
            catch (OperationCanceledException) { /* expected */ }
        }

        /// <summary>
        /// Clears the search at once, without the debounce, and reloads the full list from page 1.
        /// </summary>
        private async Task OnClearSearch()
        {
            SearchKeyword = string.Empty;
            PageIndex = 1;
            await LoadAsync();
        }

        private async Task OnPrevPageClick()
        {
            // Guard matching the disabled previous-page button, so page 1 never drops to 0.
            if (PageIndex <= 1) return;
            PageIndex--;
            await LoadAsync();
        }

        private async Task OnNextPageClick()
        {
            // Guard matching the disabled next-page button, so the index never moves past the last
            // page.
            if (PageIndex * PageSize >= TotalCount) return;
            PageIndex++;
            await LoadAsync();
        }

        private async Task OnConfirmClickAsync()
        {
            // Nothing is raised without a selection. The dialog stays open until the parent hides
            // it.
            if (string.IsNullOrEmpty(SelectedAdmdvs)) return;
            await OnConfirm.InvokeAsync(SelectedAdmdvs);
        }

        private async Task OnCancelClick()
        {
            await OnCancel.InvokeAsync();
        }

        /// <summary>
        /// Behaves the same as the cancel buttons; clicks inside the dialog never get here because
        /// propagation is stopped.
        /// </summary>
        private async Task OnOverlayClick()
        {
            await OnCancel.InvokeAsync();
        }
    }
}
