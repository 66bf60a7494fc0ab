/*
 * Shows a centered, keyboard-driven panel for picking one batch out of several candidates for the
 * same goods. A parent either binds IsVisible and Candidates or calls ShowAsync, which loads the
 * list, highlights the first row and moves focus to the panel so its keydown handler gets arrow,
 * Enter and Escape keys. SelectedIndex is the only selection state. Enter or a row click goes
 * through Confirm, which hides the panel, reports false through IsVisibleChanged and then passes
 * the batch to OnSelected. Escape goes through Cancel, which raises OnCancelled instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory
{
    public class BatchNoLotFlow : ComponentBase
    {
        /// <summary>
        /// Added as raw markup, so it is not encoded and must stay well-formed HTML.
        /// </summary>
        private const string HintMarkup = "<div class=\"blf-hint\"><kbd class=\"blf-kbd\">↑↓</kbd>选 <kbd class=\"blf-kbd\">Enter</kbd>确认 <kbd class=\"blf-kbd\">Esc</kbd>取消\r\n            </div>";

        /// <summary>
        /// Emitted on every render, visible or not; the panel is fixed at the viewport center with
        /// z-index 1001, and its list scrolls once the rows exceed 60% of the viewport height.
        /// </summary>
        private const string FlowStyle = @"<style>
    .batch-lot-flow {
        /* V3.2: 垂直居中 + 加宽 + 更明显的边框 */
        position: fixed; left: 50%; top: 50%; transform: translate(-50%, -50%);
        width: 720px; max-height: 60vh;
        background: #fff; border: 2px solid #1677ff; border-radius: 12px;
        box-shadow: 0 24px 56px rgba(22,119,255,0.18), 0 0 0 6px rgba(22,119,255,0.06);
        z-index: 1001; outline: none;
        display: flex; flex-direction: column;
        overflow: hidden;
    }
    /* 头部：商品名为主，快捷键提示为辅 */
    .blf-header {
        padding: 14px 18px;
        border-bottom: 1px solid #f0f0f0;
        display: flex; justify-content: space-between; align-items: flex-start;
        gap: 16px;
        background: #fafbfc;
    }
    .blf-header-main { flex: 1; min-width: 0; }
    .blf-good {
        font-size: 16px; font-weight: 600; color: #1a1a2e;
        line-height: 1.3;
        overflow: hidden; text-overflow: ellipsis; white-space: nowrap;
    }
    .blf-sub  { font-size: 12px; color: #8c8c8c; margin-top: 4px; }
    .blf-hint { display: inline-flex; align-items: center; gap: 4px; font-size: 11px; color: #595959; white-space: nowrap; }
    .blf-kbd  {
        padding: 1px 6px; background: #fff; border: 1px solid #d9d9d9; border-bottom-width: 2px;
        border-radius: 4px; font-size: 11px; font-family: Consolas, monospace; color: #262626;
        margin-right: 2px;
    }
    /* 候选列表 */
    .blf-list { overflow-y: auto; padding: 4px 0; }
    .blf-row {
        display: flex; align-items: center; gap: 14px;
        padding: 12px 18px; cursor: pointer;
        border-left: 3px solid transparent;
        transition: background 0.12s;
    }
    .blf-row + .blf-row { border-top: 1px solid #f5f5f5; }
    .blf-row:hover { background: #fafbfc; }
    .blf-row.active {
        background: #e6f4ff;
        border-left-color: #1677ff;
    }
    .blf-idx {
        display: inline-flex; flex-shrink: 0;
        width: 24px; height: 24px;
        background: #f0f0f0; color: #595959;
        border-radius: 50%;
        align-items: center; justify-content: center;
        font-size: 12px; font-weight: 600;
    }
    .blf-row.active .blf-idx { background: #1677ff; color: #fff; }
    /* 信息列：批号 + 效期堆叠 */
    .blf-info { flex: 1; min-width: 0; }
    .blf-batch-line { display: flex; align-items: center; gap: 8px; }
    .blf-batch {
        font-weight: 600; font-family: Consolas, monospace;
        font-size: 14px; color: #262626;
    }
    .blf-expiry { font-size: 12px; color: #8c8c8c; margin-top: 2px; }
    .blf-chaling {
        padding: 1px 6px; border-radius: 8px;
        background: #fff7e6; color: #d46b08; border: 1px solid #ffd591;
        font-size: 11px; line-height: 1.4;
    }
    /* 库存数字：视觉焦点 */
    .blf-stock-box { text-align: right; flex-shrink: 0; }
    .blf-stock-label { font-size: 11px; color: #8c8c8c; }
    .blf-stock-num {
        font-size: 20px; font-weight: 700; color: #1677ff;
        line-height: 1.2;
        font-variant-numeric: tabular-nums;
    }
</style>";

        /// <summary>
        /// Zero-based index of the highlighted row; only ShowAsync resets it, and both the active
        /// row class and the Enter key read it.
        /// </summary>
        private int SelectedIndex;
        /// <summary>
        /// Assigned by the element reference capture while the visible panel renders, and left at
        /// its default until then; both focus calls discard any exception from focusing it.
        /// </summary>
        private ElementReference PanelRef;

        /// <summary>
        /// Paired with IsVisibleChanged so a parent can bind it two-way; ShowAsync, Confirm and
        /// Cancel also set it directly.
        /// </summary>
        [Parameter]
        public bool IsVisible { get; set; }

        [Parameter]
        public EventCallback<bool> IsVisibleChanged { get; set; }

        [Parameter]
        public EventCallback<GoodsBatchDto> OnSelected { get; set; }

        [Parameter]
        public EventCallback OnCancelled { get; set; }

        /// <summary>
        /// Rows in display order; the header takes the goods name from the first entry, and the
        /// numbers shown are 1-based positions in this list.
        /// </summary>
        [Parameter]
        public List<GoodsBatchDto> Candidates { get; set; } = new List<GoodsBatchDto>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When hidden, only the style block renders, so nothing is captured into PanelRef.
            if (IsVisible)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "batch-lot-flow");
                // Key events reach this handler only while focus is on the panel or inside it, and
                // tabindex 0 is what makes the div focusable.
                builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                builder.AddAttribute(3, "tabindex", "0");
                builder.AddElementReferenceCapture(4, value => PanelRef = value);

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "blf-header");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "blf-header-main");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "blf-good");
                // The null-conditional leaves the title empty for an empty list instead of
                // throwing.
                builder.AddContent(11, Candidates.FirstOrDefault()?.GoodName);
                builder.CloseElement();
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "blf-sub");
                builder.AddContent(14, "扫到 ");
                builder.AddContent(15, Candidates.Count);
                builder.AddContent(16, " 个批次，请选择具体批次");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(17, HintMarkup);
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "blf-list");
                for (int i = 0; i < Candidates.Count; i++)
                {
                    // Copy of the counter so each click lambda keeps its own row; capturing i
                    // itself would give every handler the value after the loop, Candidates.Count,
                    // which Confirm rejects.
                    var idx = i;
                    var c = Candidates[idx];
                    // Every row reuses sequence numbers 20 to 44, which is how Blazor expects
                    // repeated content in a loop to be numbered.
                    builder.OpenElement(20, "div");
                    // Only the row at SelectedIndex gets the active class, e.g. with 3 rows and
                    // SelectedIndex 1 the second row is highlighted.
                    builder.AddAttribute(21, "class", "blf-row " + (idx == SelectedIndex ? "active" : ""));
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Confirm(idx)));

                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "blf-idx");
                    builder.AddContent(25, idx + 1);
                    builder.CloseElement();

                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "blf-info");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "blf-batch-line");
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "blf-batch");
                    builder.AddContent(32, "批号 ");
                    builder.AddContent(33, c.BatchNo);
                    builder.CloseElement();
                    if (c.IsChaiLing)
                    {
                        builder.AddMarkupContent(34, "<span class=\"blf-chaling\">拆零</span>");
                    }
                    builder.CloseElement();
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "blf-expiry");
                    builder.AddContent(37, "效期 ");
                    builder.AddContent(38, c.UsefulDate.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "blf-stock-box");
                    builder.AddMarkupContent(41, "<div class=\"blf-stock-label\">账面库存</div>");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "blf-stock-num");
                    builder.AddContent(44, c.StockQuantity);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            // Sits outside the visibility check at its own sequence number, so the style is
            // present whether or not the panel shows.
            builder.AddMarkupContent(45, FlowStyle);
        }

        /// <summary>
        /// Focuses only on the first render and only if the panel starts visible; later openings
        /// rely on ShowAsync to move focus.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (IsVisible && firstRender)
            {
                try
                {
                    await PanelRef.FocusAsync();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A null list becomes empty, the highlight returns to the first row, the parent is told
        /// the panel is visible, and a render is queued. The 50 ms pause yields so that render can
        /// run and the capture can assign PanelRef before FocusAsync uses it.
        /// </summary>
        public async Task ShowAsync(List<GoodsBatchDto> candidates)
        {
            Candidates = candidates ?? new List<GoodsBatchDto>();
            SelectedIndex = 0;
            IsVisible = true;
            await IsVisibleChanged.InvokeAsync(true);
            StateHasChanged();
            await Task.Delay(50);
            try
            {
                await PanelRef.FocusAsync();
            }
            catch
            {
            }
        }

        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            // Ignoring keys on an empty list also keeps the modulo below from dividing by zero.
            if (!IsVisible || Candidates.Count == 0)
            {
                return;
            }
            switch (e.Key)
            {
                case "ArrowDown":
                    // Wraps from the last row to the first: with 3 rows, index 2 becomes (2 + 1) %
                    // 3 = 0.
                    SelectedIndex = (SelectedIndex + 1) % Candidates.Count;
                    break;
                case "ArrowUp":
                    // Adding Count before the modulo keeps the result non-negative: with 3 rows,
                    // index 0 becomes (0 - 1 + 3) % 3 = 2.
                    SelectedIndex = (SelectedIndex - 1 + Candidates.Count) % Candidates.Count;
                    break;
                case "Enter":
                    await Confirm(SelectedIndex);
                    break;
                case "Escape":
                    await Cancel();
                    break;
            }
        }

        /// <summary>
        /// Shared by Enter and row clicks; an index outside the list does nothing. The batch is
        /// read before hiding, then IsVisibleChanged(false) runs before OnSelected receives it.
        /// </summary>
        private async Task Confirm(int idx)
        {
            if (idx < 0 || idx >= Candidates.Count)
            {
                return;
            }
            var picked = Candidates[idx];
            IsVisible = false;
            await IsVisibleChanged.InvokeAsync(false);
            await OnSelected.InvokeAsync(picked);
        }

        /// <summary>
        /// Uses the same order as Confirm, hiding and reporting false first, but passes no batch.
        /// </summary>
        private async Task Cancel()
        {
            IsVisible = false;
            await IsVisibleChanged.InvokeAsync(false);
            await OnCancelled.InvokeAsync();
        }
    }
}
