/*
 * A generic picker that shows the selected entity's text in an input-styled trigger and opens an
 * AntD dropdown listing paged search results in a consumer-templated table. Searches go through
 * the OnSearchAsync callback: typing is debounced, and each load is numbered so that only the
 * newest response is applied. Choosing a row or clearing writes the key back through ValueChanged
 * and raises OnSelected. An incoming Value with no matching item is looked up once through
 * ResolveSelectedAsync. Whenever the open state changes after a render, the component registers or
 * unregisters with entitySelectInterop, which calls CloseFromJs to close the panel.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 实体选择（EntitySelect）：
    /// 触发框（输入框样式）→ 浮层 + 实时防抖检索 + <c>&lt;table&gt;</c> 自渲染 → 「共 N 条」条数 → Bootstrap 风页码翻页。
    /// 浮层采用 AntD <c>&lt;Dropdown&gt;</c>（portal 到 body），点击外部关闭由 JS 互操作回调 <see cref="CloseFromJs"/> 处理。
    /// </summary>
    public partial class EntitySelect<TItem> : ComponentBase, IDisposable where TItem : class
    {
        /// <summary>当前选中值（主键字符串），双向绑定 <c>@bind-Value</c></summary>
        [Parameter] public string? Value { get; set; }

        [Parameter] public EventCallback<string?> ValueChanged { get; set; }

        /// <summary>从条目取主键字符串</summary>
        [Parameter, EditorRequired] public Func<TItem, string?> ValueField { get; set; } = null!;

        /// <summary>从条目取展示文本</summary>
        [Parameter, EditorRequired] public Func<TItem, string?> TextField { get; set; } = null!;

        /// <summary>统一检索回调（请求：关键词 + 页码 + 每页条数；响应：总数 + 分页数据）</summary>
        [Parameter, EditorRequired]
        public Func<EntitySelectQuery, Task<EntitySelectResult<TItem>>> OnSearchAsync { get; set; } = null!;

        /// <summary>
        /// 选中值补名回调：外部传入 Value 但无对应选中项时，组件据此主键换取选中项回显。可选。
        /// </summary>
        [Parameter] public Func<string, Task<TItem?>>? ResolveSelectedAsync { get; set; }

        /// <summary>用户选中或清除时触发（参数为选中条目）</summary>
        [Parameter] public EventCallback<TItem?> OnSelected { get; set; }

        /// <summary>表格 <c>&lt;colgroup&gt;</c> 内容（消费者注入）</summary>
        [Parameter] public RenderFragment? ColGroup { get; set; }

        /// <summary>表头 <c>&lt;tr&gt;</c> 内容（消费者注入）</summary>
        [Parameter] public RenderFragment? HeaderRow { get; set; }

        /// <summary>行模板（消费者注入，组件逐行输出）</summary>
        [Parameter] public RenderFragment<EntityRowContext<TItem>>? RowTemplate { get; set; }

        /// <summary>触发框占位提示</summary>
        [Parameter] public string Placeholder { get; set; } = "请选择";

        /// <summary>触发框禁用态</summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>检索条件输入框占位提示</summary>
        [Parameter] public string SearchPlaceholder { get; set; } = "输入关键词检索";

        /// <summary>选中值支持清除按钮</summary>
        [Parameter] public bool AllowClear { get; set; } = true;

        /// <summary>下拉面板宽度（px）</summary>
        [Parameter] public int DropdownWidth { get; set; } = 520;

        /// <summary>下拉面板内表格区固定高度（px）</summary>
        [Parameter] public int DropdownHeight { get; set; } = 320;

        /// <summary>每页条数</summary>
        [Parameter] public int PageSize { get; set; } = 10;

        /// <summary>防抖毫秒（默认 250ms）</summary>
        [Parameter] public int DebounceMs { get; set; } = 250;

        /// <summary>有搜索框（请求「无搜索框」变体时传 false）</summary>
        [Parameter] public bool ShowTopSearch { get; set; } = true;

        private ElementReference TriggerInputRef;
        private ElementReference ControlRef;
        /// <summary>
        /// LastIsOpen is the open state last synced to JS, so OnAfterRenderAsync makes an interop
        /// call only when IsOpen has changed since then.
        /// </summary>
        private bool IsOpen;
        private bool LastIsOpen;
        private TItem? SelectedItem;
        private int Total;
        private bool Loading;
        /// <summary>
        /// Incremented by every LoadAsync call; a response whose number no longer matches is
        /// dropped.
        /// </summary>
        private int LoadSeq;
        private CancellationTokenSource? DebounceCts;
        private DotNetObjectReference<EntitySelect<TItem>>? SelfRef;

        private string? Keyword = string.Empty;
        /// <summary>
        /// The last key passed to ResolveSelectedAsync, so the same Value is never resolved twice,
        /// even when the resolver returned null.
        /// </summary>
        private string? LastResolvedValue = string.Empty;
        private List<TItem> Items = new();
        private int PageIndex = 1;
        /// <summary>
        /// -1 means no keyboard highlight; otherwise it indexes Items on the current page.
        /// </summary>
        private int ActiveIndex = -1;

        private readonly Trigger[] ClickTriggers = { AntDesign.Trigger.Click };
        /// <summary>
        /// A per-instance key, so the JS side can register and unregister each picker separately.
        /// </summary>
        private readonly string ComponentId = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Rounds up, and is at least 1 so the pager and GotoPage clamping still work with no
        /// results: Total 25 with PageSize 10 gives 3, and Total 0 gives 1.
        /// </summary>
        private int TotalPages => Total > 0 ? (int)Math.Ceiling((double)Total / PageSize) : 1;

        /// <summary>分页器可见页码</summary>
        private IEnumerable<int> PageNumbers
        {
            get
            {
                var total = TotalPages;
                // The window holds up to seven pages around the current one, shifted back near the
                // end. With 20 pages and PageIndex 10 it shows 7–13; with PageIndex 19, end is
                // capped at 20 and start moves back to 14.
                var start = Math.Max(1, PageIndex - 3);
                var end = Math.Min(total, start + 6);
                start = Math.Max(1, end - 6);
                for (var p = start; p <= end; p++) yield return p;
            }
        }

        /// <summary>触发框文本：打开时展示检索词，关闭时展示选中文本</summary>
        private string? CurrentInputText => IsOpen ? Keyword : SelectedItem is null ? string.Empty : TextField(SelectedItem);

        private string RowCssClass(int idx, TItem item)
        {
            var active = idx == ActiveIndex;
            // Rows are matched to the selection by key string, not by reference, so an item
            // reloaded on another page still shows as selected.
            var selected = SelectedItem is not null && ValueField(SelectedItem) == ValueField(item);
            // Gives "es-active ", "es-selected", both, or an empty string.
            return (active ? "es-active " : string.Empty) + (selected ? "es-selected" : string.Empty);
        }

        protected override void OnInitialized()
        {
            SelfRef = DotNetObjectReference.Create(this);
        }

        // 外部传入的 Value 与当前选中项不一致时，通过 ResolveSelectedAsync 换取选中项回显
        protected override async Task OnParametersSetAsync()
        {
            if (string.IsNullOrEmpty(Value))
            {
                SelectedItem = null;
                LastResolvedValue = string.Empty;
            }
            else if (SelectedItem is null || ValueField(SelectedItem) != Value)
            {
                if (Value != LastResolvedValue && ResolveSelectedAsync != null)
                {
                    LastResolvedValue = Value;
                    SelectedItem = await ResolveSelectedAsync(Value);
                }
            }
        }

        // 浮层显隐变更时注册/解绑「点击外部关闭」
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Fires on every render, including the first, but does nothing unless the open state
            // has changed.
            if (IsOpen == LastIsOpen) return;
            LastIsOpen = IsOpen;
            try
            {
                if (IsOpen)
                {
                    // Passes the instance key, the .NET reference used for the CloseFromJs
                    // callback, and the control element.
                    await JS.InvokeVoidAsync("entitySelectInterop.register", ComponentId,
                        SelfRef, ControlRef);
                }
                else
                {
                    await JS.InvokeVoidAsync("entitySelectInterop.unregister", ComponentId);
                }
            }
            catch (Exception)
            {
                // JS 互操作失败忽略
            }
        }

        /// <summary>JS 侧「点击外部关闭」回调</summary>
        [JSInvokable]
        public async Task CloseFromJs()
        {
            if (!IsOpen) return;
            CloseDropdown();
            // A call from JS does not trigger a render by itself, so the closed state is pushed to
            // the UI here.
            await InvokeAsync(StateHasChanged);
        }

        // ===================== 事件处理 =====================

        private async Task OnTriggerInput(ChangeEventArgs e)
        {
            Keyword = e.Value?.ToString() ?? string.Empty;
            // Typing in the trigger opens the panel but does not load right away; the first load
            // comes after the debounce.
            if (!IsOpen)
            {
                IsOpen = true;
            }
            PageIndex = 1;
            ActiveIndex = -1;
            // Any change of keyword restarts from page 1 with no highlight, because the old page
            // and index no longer fit the new results.
            await SearchDebouncedAsync();
        }

        private async Task OnTopSearchInput(ChangeEventArgs e)
        {
            Keyword = e.Value?.ToString() ?? string.Empty;
            PageIndex = 1;
            ActiveIndex = -1;
            await SearchDebouncedAsync();
        }

        private async Task OnVisibleChange(bool visible)
        {
            IsOpen = visible;
            ActiveIndex = -1;
            // Opening through the dropdown resets the keyword and loads immediately, without
            // debounce; closing only clears the keyword.
            if (visible)
            {
                Keyword = string.Empty;
                PageIndex = 1;
                await LoadAsync();
            }
            else
            {
                Keyword = string.Empty;
            }
        }

        /// <summary>关闭下拉面板</summary>
        private void CloseDropdown()
        {
            IsOpen = false;
            Keyword = string.Empty;
            ActiveIndex = -1;
        }

        private async Task SearchDebouncedAsync()
        {
            // Each keystroke cancels the pending delay. With 250 ms, keys at 0 ms and 100 ms
            // cancel the first wait, and a single load runs at about 350 ms.
            DebounceCts?.Cancel();
            var cts = new CancellationTokenSource();
            DebounceCts = cts;
            try
            {
                await Task.Delay(DebounceMs, cts.Token);
                await LoadAsync();
            }
            catch (OperationCanceledException)
            {
                // 防抖取消
            }
        }

        private async Task LoadAsync()
        {
            var seq = ++LoadSeq;
            // The keyword is captured before any await, so the request uses the text as it was
            // when the load started.
            var keyword = Keyword ?? string.Empty;
            Loading = true;
            // Renders the loading state before the search callback is awaited.
            await InvokeAsync(StateHasChanged);
            List<TItem> items;
            int total;
            try
            {
                var result = await OnSearchAsync(new EntitySelectQuery { Keyword = keyword, PageIndex = PageIndex, PageSize = PageSize });
                items = result?.Items ?? new List<TItem>();
                total = result?.Total ?? 0;
            }
            catch
            {
                // A failing search callback is shown as an empty result with a total of 0.
                items = new List<TItem>();
                total = 0;
            }
            // When a slower earlier request returns after a newer one, its number is lower than
            // LoadSeq, so it cannot overwrite the newer results. The newer load also resets
            // Loading.
            if (seq != LoadSeq) return; // 丢弃过期响应
            Items = items;
            Total = total;
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }

        private async Task GotoPage(int pg)
        {
            var total = TotalPages;
            // Clamped to 1..TotalPages: page 0 becomes 1, and page 9 of 3 becomes 3. Asking for
            // the current page does not reload.
            pg = Math.Min(total, Math.Max(1, pg));
            if (pg == PageIndex) return;
            PageIndex = pg;
            ActiveIndex = -1;
            await LoadAsync();
        }

        private async Task OnRowClick(TItem item)
        {
            SelectedItem = item;
            IsOpen = false;
            Keyword = string.Empty;
            ActiveIndex = -1;
            var id = ValueField(item);
            // Records the chosen key, so the Value that comes back from the parent is not sent to
            // ResolveSelectedAsync.
            LastResolvedValue = id; // 用户选中后不再触发 ResolveSelectedAsync
            if (Value != id)
            {
                // Value is set locally before ValueChanged, so the trigger is already correct if
                // the parent does not re-render.
                Value = id;
                await ValueChanged.InvokeAsync(Value);
            }
            await OnSelected.InvokeAsync(item);
        }

        private async Task OnClearClick()
        {
            SelectedItem = null;
            Keyword = string.Empty;
            LastResolvedValue = string.Empty;
            // ValueChanged fires only when a key was set, but OnSelected is always raised with
            // null.
            if (Value != null)
            {
                Value = null;
                await ValueChanged.InvokeAsync(null);
            }
            await OnSelected.InvokeAsync(default);
        }

        // ↑/↓ 移动高亮（不立即选中），Enter 选中高亮条目，Esc 关闭。
        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            if (!IsOpen)
            {
                // While closed, only ArrowDown or Enter opens the panel; this loads page 1 with an
                // empty keyword and no highlight.
                if (e.Key == "ArrowDown" || e.Key == "Enter")
                {
                    IsOpen = true;
                    Keyword = string.Empty;
                    PageIndex = 1;
                    ActiveIndex = -1;
                    await LoadAsync();
                }
                return;
            }

            switch (e.Key)
            {
                case "ArrowDown":
                    // The first ArrowDown highlights row 0, and later presses stop at the last row
                    // of the current page.
                    if (Items.Count > 0) ActiveIndex = ActiveIndex < 0 ? 0 : Math.Min(ActiveIndex + 1, Items.Count - 1);
                    break;
                case "ArrowUp":
                    // From no highlight or from row 0, ArrowUp settles on row 0.
                    if (Items.Count > 0) ActiveIndex = ActiveIndex > 0 ? ActiveIndex - 1 : 0;
                    break;
                case "Enter":
                    // Enter does nothing until a row is highlighted and its index is still within
                    // the loaded page.
                    if (ActiveIndex >= 0 && ActiveIndex < Items.Count) await OnRowClick(Items[ActiveIndex]);
                    break;
                case "Escape":
                    CloseDropdown();
                    break;
            }
        }

        public void Dispose()
        {
            // Stops any pending debounce, so no load starts after disposal.
            DebounceCts?.Cancel();
            try
            {
                // The returned task is discarded, so the catch only covers exceptions thrown
                // synchronously by the call.
                _ = JS.InvokeVoidAsync("entitySelectInterop.unregister", ComponentId);
            }
            catch
            {
                // 忽略
            }
            // Disposed last, after the unregister call has been issued.
            SelfRef?.Dispose();
        }
    }
}
