/*
 * Shows a modal for choosing which of an original sale's returnable trace codes to send back,
 * grouped by goods code and batch number. The picker is built and pre-filled only when Visible
 * goes from false to true. At that point RebuildGroups turns SourceCodeMap into groups, and the
 * selection is seeded from codes already scanned on the return lines. The checkbox and toolbar
 * handlers change only the private Selected set, so the caller's data stays untouched until
 * confirm. Confirm (the button or Ctrl+Enter) writes the chosen codes and quantities into the
 * caller's ReturnItems in place, then raises OnConfirmed and then OnClose. Cancel, Escape and the
 * close button raise only OnClose, and the parent must clear Visible for the modal to disappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 销售退货追溯码选择模态。
///
/// 居中模态 + 按 (商品, 批次) 分组 + 多选 checkbox + 确认/取消。
/// 列出的是「原销售单全部可退追溯码」（已被退货 / 销毁占用的码不在池内）。
///
/// 用途：不扫描码也能直接从原销售追溯码池中选码退货。
///
/// 用户交互：
///   - 顶部工具栏：「全选」/「全清」/「已选 N / M 码」
///   - 每个 (商品, 批次) 一组；组内每个码一个 checkbox + 监管码显示
///   - 底部：「取消」/「确认（N 个码）」
///
/// 确认时：
///   - 每个 ReturnItemViewModel 按 (GoodCode + BatchNo) 取已勾选的码作为 ScannedCodes
///   - ReturnQty 取原值与该行码数中的较大者
/// </summary>
public class PosReturnTraceCodePicker : ComponentBase
{
    // -------------------- HTML --------------------

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Nothing renders while hidden, but Selected, Groups and TotalCodeCount keep their values.
        // They are refreshed only on the next false-to-true change of Visible.
        if (Visible)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "prt-picker-overlay");
            __builder.AddAttribute(2, "role", "presentation");
            __builder.AddAttribute(3, "b-25r9eawdds");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "prt-picker-modal");
            __builder.AddAttribute(6, "role", "dialog");
            __builder.AddAttribute(7, "aria-modal", "true");
            __builder.AddAttribute(8, "aria-label", "从原销售追溯码池选择要退的码");
            // Keyboard shortcuts are bound on the dialog container, so they work only while focus
            // is inside it. OnParametersSetAsync tries to move focus there through ModalRef.
            __builder.AddAttribute<KeyboardEventArgs>(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new Func<KeyboardEventArgs, System.Threading.Tasks.Task>(OnKeyDown)));
            // tabindex 0 lets the plain div take focus, which both FocusAsync and the onkeydown
            // handler depend on.
            __builder.AddAttribute(10, "tabindex", "0");
            __builder.AddAttribute(11, "b-25r9eawdds");
            // Fills ModalRef after each render. Before the first render it is still the default
            // reference, so the focus call can fail then.
            __builder.AddElementReferenceCapture(12, (Action<ElementReference>)(__value => ModalRef = __value));
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "prt-picker-header");
            __builder.AddAttribute(15, "b-25r9eawdds");
            __builder.AddMarkupContent(16, "<span class=\"prt-picker-title\" b-25r9eawdds><svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-25r9eawdds><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" b-25r9eawdds></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" b-25r9eawdds></rect>\n                        <rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" b-25r9eawdds></rect><rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" b-25r9eawdds></rect></svg>\n                    选择要退的追溯码\n                </span>\n                ");
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "prt-picker-subtitle");
            __builder.AddAttribute(19, "b-25r9eawdds");
            __builder.AddMarkupContent(20, "从原销售单的 ");
            // The number of entries in SourceCodeMap when the modal was last opened, not the
            // number of codes currently selected.
            __builder.AddContent(21, TotalCodeCount);
            __builder.AddMarkupContent(22, " 个可退码中勾选要退货的");
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\n                ");
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "class", "prt-picker-close");
            __builder.AddAttribute<MouseEventArgs>(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(OnCancelClick)));
            __builder.AddAttribute(28, "aria-label", "关闭");
            __builder.AddAttribute(29, "b-25r9eawdds");
            __builder.AddMarkupContent(30, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" b-25r9eawdds><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-25r9eawdds></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-25r9eawdds></line></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\n\n            ");
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "prt-picker-toolbar");
            __builder.AddAttribute(34, "b-25r9eawdds");
            __builder.OpenElement(35, "button");
            __builder.AddAttribute(36, "type", "button");
            __builder.AddAttribute(37, "class", "pos-btn pos-btn-ghost prt-toolbar-btn");
            __builder.AddAttribute<MouseEventArgs>(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(OnSelectAllClick)));
            __builder.AddAttribute(39, "title", "勾选池内全部码");
            __builder.AddAttribute(40, "b-25r9eawdds");
            __builder.AddMarkupContent(41, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-25r9eawdds><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" b-25r9eawdds></rect>\n                        <polyline points=\"9 11 12 14 22 4\" b-25r9eawdds></polyline></svg>\n                    全选\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\n                ");
            __builder.OpenElement(43, "button");
            __builder.AddAttribute(44, "type", "button");
            __builder.AddAttribute(45, "class", "pos-btn pos-btn-ghost prt-toolbar-btn");
            __builder.AddAttribute<MouseEventArgs>(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(OnClearAllClick)));
            __builder.AddAttribute(47, "title", "清空所有勾选");
            __builder.AddAttribute(48, "b-25r9eawdds");
            __builder.AddMarkupContent(49, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-25r9eawdds><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" b-25r9eawdds></rect>\n                        <line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"15\" b-25r9eawdds></line>\n                        <line x1=\"15\" y1=\"9\" x2=\"9\" y2=\"15\" b-25r9eawdds></line></svg>\n                    全清\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\n                ");
            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "prt-toolbar-stat");
            __builder.AddAttribute(53, "b-25r9eawdds");
            __builder.AddMarkupContent(54, "\n                    已选 ");
            __builder.OpenElement(55, "strong");
            __builder.AddAttribute(56, "b-25r9eawdds");
            // Counts every entry in Selected, including any code pre-selected from a return line
            // that none of the listed groups contains.
            __builder.AddContent(57, Selected.Count);
            __builder.CloseElement();
            __builder.AddContent(58, " / ");
            __builder.AddContent(59, TotalCodeCount);
            __builder.AddMarkupContent(60, " 个码\n                ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\n\n            ");
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "prt-picker-body");
            __builder.AddAttribute(64, "role", "listbox");
            __builder.AddAttribute(65, "b-25r9eawdds");
            // Groups is empty only when SourceCodeMap was null or empty at opening, because each
            // pool entry lands in some group.
            if (Groups.Count == 0)
            {
                __builder.AddMarkupContent(66, "<div class=\"prt-picker-empty\" b-25r9eawdds><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\" b-25r9eawdds><circle cx=\"12\" cy=\"12\" r=\"10\" b-25r9eawdds></circle>\n                            <line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\" b-25r9eawdds></line></svg>\n                        <p b-25r9eawdds>该销售单暂无可退追溯码</p>\n                        <p class=\"prt-picker-empty-hint\" b-25r9eawdds>所有原销售追溯码均已被退货或销毁占用</p></div>");
            }
            else
            {
                foreach (var grp in Groups)
                {
                    __builder.OpenElement(67, "div");
                    __builder.AddAttribute(68, "class", "prt-group");
                    __builder.AddAttribute(69, "b-25r9eawdds");
                    __builder.OpenElement(70, "div");
                    __builder.AddAttribute(71, "class", "prt-group-header");
                    __builder.AddAttribute(72, "b-25r9eawdds");
                    __builder.OpenElement(73, "label");
                    __builder.AddAttribute(74, "class", "prt-group-checkbox");
                    __builder.AddAttribute(75, "title", "勾选/取消本批次全部");
                    __builder.AddAttribute(76, "b-25r9eawdds");
                    __builder.OpenElement(77, "input");
                    __builder.AddAttribute(78, "type", "checkbox");
                    // The group box shows as checked only when every code in the group is
                    // selected. A partly selected group looks unchecked, and clicking it selects
                    // the whole group.
                    __builder.AddAttribute(79, "checked", IsGroupAllSelected(grp));
                    // A null ChangeEventArgs.Value is treated as unchecked before the bool cast.
                    __builder.AddAttribute<ChangeEventArgs>(80, "onchange", EventCallback.Factory.Create<ChangeEventArgs>((object)this, (Action<ChangeEventArgs>)(e => OnToggleGroupClick(grp, (bool)(e.Value ?? false)))));
                    __builder.AddAttribute(81, "b-25r9eawdds");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(82, "\n                                    <span class=\"prt-group-check-mark\" b-25r9eawdds></span>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(83, "\n                                ");
                    __builder.OpenElement(84, "span");
                    __builder.AddAttribute(85, "class", "prt-group-name");
                    __builder.AddAttribute(86, "title", grp.GoodName);
                    __builder.AddAttribute(87, "b-25r9eawdds");
                    __builder.AddContent(88, grp.GoodName);
                    __builder.CloseElement();
                    // Spec stays empty when no return line matched the group's goods code and
                    // batch, so the span is skipped.
                    if (!string.IsNullOrEmpty(grp.Spec))
                    {
                        __builder.OpenElement(89, "span");
                        __builder.AddAttribute(90, "class", "prt-group-spec");
                        __builder.AddAttribute(91, "b-25r9eawdds");
                        __builder.AddContent(92, grp.Spec);
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(93, "span");
                    __builder.AddAttribute(94, "class", "prt-group-batch");
                    __builder.AddAttribute(95, "title", "批号");
                    __builder.AddAttribute(96, "b-25r9eawdds");
                    __builder.AddMarkupContent(97, "批:");
                    // An empty batch number is shown as a dash rather than a blank label.
                    __builder.AddContent(98, string.IsNullOrEmpty(grp.BatchNo) ? "—" : grp.BatchNo);
                    __builder.CloseElement();
                    // UsefulDate stays DateTime.MinValue when no return line matched, and this
                    // check hides the expiry span in that case.
                    if (grp.UsefulDate > DateTime.MinValue)
                    {
                        // Compares against local time each time the modal renders. A date already
                        // passed gets prt-expired, a date two months ahead gets prt-near-expiry,
                        // and one four months ahead gets no extra class.
                        var isExpired = grp.UsefulDate <= DateTime.Now;
                        var isNear = !isExpired && grp.UsefulDate <= DateTime.Now.AddMonths(3);
                        __builder.OpenElement(99, "span");
                        __builder.AddAttribute(100, "class", "prt-group-expiry " + (isExpired ? "prt-expired" : isNear ? "prt-near-expiry" : ""));
                        __builder.AddAttribute(101, "title", "有效期至");
                        __builder.AddAttribute(102, "b-25r9eawdds");
                        __builder.AddMarkupContent(103, "效:");
                        __builder.AddContent(104, grp.UsefulDate.ToString("yyyy-MM-dd"));
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(105, "span");
                    __builder.AddAttribute(106, "class", "prt-group-count");
                    __builder.AddAttribute(107, "b-25r9eawdds");
                    __builder.AddMarkupContent(108, "本批次 ");
                    __builder.OpenElement(109, "strong");
                    __builder.AddAttribute(110, "b-25r9eawdds");
                    __builder.AddContent(111, grp.Codes.Count);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(112, " 个码");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(113, "\n                            ");
                    __builder.OpenElement(114, "div");
                    __builder.AddAttribute(115, "class", "prt-group-codes");
                    __builder.AddAttribute(116, "b-25r9eawdds");
                    foreach (var codeEntity in grp.Codes)
                    {
                        // The handler lambda at the onchange attribute captures this local, so
                        // each checkbox toggles its own code.
                        var monCode = codeEntity.MonCode;
                        var isSelected = Selected.Contains(monCode);
                        __builder.OpenElement(117, "label");
                        // Adds the checked class to the row so styling follows the Selected set on
                        // every re-render.
                        __builder.AddAttribute(118, "class", "prt-code-row " + (isSelected ? "prt-code-checked" : ""));
                        __builder.AddAttribute(119, "title", monCode);
                        __builder.AddAttribute(120, "b-25r9eawdds");
                        __builder.OpenElement(121, "input");
                        __builder.AddAttribute(122, "type", "checkbox");
                        __builder.AddAttribute(123, "checked", isSelected);
                        __builder.AddAttribute<ChangeEventArgs>(124, "onchange", EventCallback.Factory.Create<ChangeEventArgs>((object)this, (Action<ChangeEventArgs>)(e => OnToggleCodeClick(monCode, (bool)(e.Value ?? false)))));
                        __builder.AddAttribute(125, "b-25r9eawdds");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(126, "\n                                        <span class=\"prt-code-mark\" b-25r9eawdds></span>\n                                        ");
                        __builder.OpenElement(127, "span");
                        __builder.AddAttribute(128, "class", "prt-code-value");
                        __builder.AddAttribute(129, "b-25r9eawdds");
                        __builder.AddContent(130, monCode);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(131, "\n\n            ");
            __builder.OpenElement(132, "div");
            __builder.AddAttribute(133, "class", "prt-picker-footer");
            __builder.AddAttribute(134, "b-25r9eawdds");
            // Describes what OnConfirmClick does: codes go to the matching goods-and-batch line,
            // and the quantity never drops below the code count.
            __builder.AddMarkupContent(135, "<span class=\"prt-footer-hint\" b-25r9eawdds>\n                    确认后会按\"商品+批次\"自动归属到对应行；退货数量会自动同步到不小于勾选码数\n                </span>\n                ");
            __builder.OpenElement(136, "div");
            __builder.AddAttribute(137, "class", "prt-footer-actions");
            __builder.AddAttribute(138, "b-25r9eawdds");
            __builder.OpenElement(139, "button");
            __builder.AddAttribute(140, "type", "button");
            __builder.AddAttribute(141, "class", "pos-btn pos-btn-ghost pos-btn-lg");
            __builder.AddAttribute<MouseEventArgs>(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(OnCancelClick)));
            __builder.AddAttribute(143, "b-25r9eawdds");
            __builder.AddMarkupContent(144, "\n                        取消\n                    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(145, "\n                    ");
            __builder.OpenElement(146, "button");
            __builder.AddAttribute(147, "type", "button");
            __builder.AddAttribute(148, "class", "pos-btn pos-btn-blue pos-btn-lg");
            // Confirm runs OnConfirmClick, the same path that Ctrl+Enter takes in OnKeyDown.
            __builder.AddAttribute<MouseEventArgs>(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(OnConfirmClick)));
            __builder.AddAttribute(150, "b-25r9eawdds");
            __builder.AddMarkupContent(151, "\n                        确认（");
            __builder.AddContent(152, Selected.Count);
            __builder.AddMarkupContent(153, " 个码）\n                    ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    // -------------------- 参数 --------------------

    /// <summary>是否显示模态。</summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>原销售单全部可退码（来源 yd_trade_moncodes）。
    /// 按 MonCode 主键去重。</summary>
    [Parameter] public Dictionary<string, TradeMoncodeEntity> SourceCodeMap { get; set; } = new();

    /// <summary>当前所有退货商品行（用于按商品+批次分桶写入 ScannedCodes）。
    /// 注意：调用方传入的集合会被本组件就地写入（ScannedCodes + ReturnQty）。</summary>
    [Parameter] public List<ReturnItemViewModel> ReturnItems { get; set; } = new();

    /// <summary>取消/关闭回调（不改 ReturnItems）。</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>确认回调；在 ReturnItems 写入后触发。</summary>
    [Parameter] public EventCallback OnConfirmed { get; set; }

    // -------------------- 内部状态 --------------------

    private HashSet<string> Selected = new();
    /// <summary>
    /// Rebuilt only by RebuildGroups when the modal opens, so changes to SourceCodeMap or
    /// ReturnItems while it is open are not shown.
    /// </summary>
    private List<CodeGroup> Groups = new();
    /// <summary>
    /// Filled by the element-reference capture during rendering and used only for the focus call.
    /// </summary>
    private ElementReference ModalRef;
    /// <summary>
    /// Set in RebuildGroups from the pool size, and set to 0 for a null or empty pool.
    /// </summary>
    private int TotalCodeCount;
    /// <summary>
    /// Holds Visible from the previous parameter pass, so only the hidden-to-shown transition
    /// rebuilds groups and resets the selection.
    /// </summary>
    private bool PrevVisible;

    // -------------------- 内部类：分组为 (商品 + 批次) 维度 --------------------

    /// <summary>按 (商品 + 批次) 分组的追溯码集合。</summary>
    private class CodeGroup
    {
        /// <summary>
        /// Goods code and batch together form the group key. Both are normalised from null to empty
        /// here, but matching on confirm uses the raw entity values.
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        /// <summary>
        /// DateTime.MinValue means unknown and suppresses the expiry label.
        /// </summary>
        public DateTime UsefulDate { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Codes are kept sorted by MonCode so the list order stays stable between openings.
        /// </summary>
        public List<TradeMoncodeEntity> Codes { get; set; } = new();
    }

    // -------------------- 生命周期 --------------------

    protected override async Task OnParametersSetAsync()
    {
        // visible 由 false -> true：构建分组 + 预选已扫
        if (Visible && !PrevVisible)
        {
            // RebuildGroups reads ReturnItems for names, specs and dates, so the parent must
            // supply ReturnItems before or together with the Visible change.
            RebuildGroups();
            // 打开时把各退货行已扫的码全部预选
            Selected = ReturnItems
                .Where(r => r.ScannedCodes != null)
                .SelectMany(r => r.ScannedCodes!.Select(c => c.MonCode))
                .Where(c => !string.IsNullOrEmpty(c))
                .ToHashSet();
        }
        // Recorded after the open check, so a later parameter update while the modal is still open
        // keeps the user's current selection.
        PrevVisible = Visible;

        // 模态打开时把焦点拉到容器上（让键盘快捷键生效）
        if (Visible)
        {
            // Runs on every parameter pass while visible. Any exception is swallowed, for example
            // when ModalRef is not yet attached on the first open, so keyboard shortcuts may need
            // a click into the dialog first.
            try { await ModalRef.FocusAsync(); } catch { /* 渲染时机差可能 ref 未挂载 */ }
        }
    }

    // -------------------- 分组构建 --------------------

    /// <summary>按 (商品 + 批次) 分组原销售追溯码池。</summary>
    private void RebuildGroups()
    {
        Groups.Clear();
        // Set before the early return so the header and toolbar show 0 for an empty pool.
        TotalCodeCount = SourceCodeMap?.Count ?? 0;
        if (SourceCodeMap == null || SourceCodeMap.Count == 0)
        {
            return;
        }

        // 按 (GoodCode, BatchNo) 分桶
        var bucketByItem = SourceCodeMap.Values
            .GroupBy(c => new { GoodCode = c.GoodCode, BatchNo = c.BatchNo })
            .ToList();

        // Buckets come from an anonymous-type key compared by value, so two codes with the same
        // goods code and batch share one group. Groups appear in the order their first code is
        // enumerated from the dictionary.
        foreach (var g in bucketByItem)
        {
            // 找对应的退货商品信息（用于显示商品名 / 规格 / 有效期）
            var matchingItem = ReturnItems.FirstOrDefault(r =>
                r.GoodCode == g.Key.GoodCode &&
                r.BatchNo == g.Key.BatchNo);

            // Display data comes from the first return line whose GoodCode and BatchNo equal the
            // bucket key. GoodName falls back to the goods code, then to the placeholder, when no
            // line matches.
            Groups.Add(new CodeGroup
            {
                GoodCode = g.Key.GoodCode ?? string.Empty,
                BatchNo = g.Key.BatchNo ?? string.Empty,
                GoodName = matchingItem?.GoodName ?? g.Key.GoodCode ?? "（未知商品）",
                Spec = matchingItem?.Spec ?? string.Empty,
                UsefulDate = matchingItem?.UsefulDate ?? DateTime.MinValue,
                Codes = g.OrderBy(c => c.MonCode).ToList(),
            });
        }
    }

    /// <summary>组内是否全选（用于设置 checkbox 的 checked 属性）。</summary>
    private bool IsGroupAllSelected(CodeGroup grp)
    {
        // An empty group reports false, so its box never shows as checked. Without this, All would
        // return true for an empty list.
        if (grp.Codes.Count == 0) return false;
        return grp.Codes.All(c => Selected.Contains(c.MonCode));
    }

    // -------------------- 交互实现 --------------------

    private void OnToggleCodeClick(string monCode, bool isChecked)
    {
        // Empty codes are never added, which matches the empty-code filter used when pre-selecting
        // on open.
        if (string.IsNullOrEmpty(monCode)) return;
        if (isChecked)
        {
            Selected.Add(monCode);
        }
        else
        {
            Selected.Remove(monCode);
        }
    }

    /// <summary>
    /// Checking adds every code in the group, and unchecking removes all of them, including codes
    /// that were pre-selected from a return line.
    /// </summary>
    private void OnToggleGroupClick(CodeGroup grp, bool isChecked)
    {
        foreach (var c in grp.Codes)
        {
            if (isChecked)
            {
                Selected.Add(c.MonCode);
            }
            else
            {
                Selected.Remove(c.MonCode);
            }
        }
    }

    /// <summary>
    /// Adds every listed code. HashSet ignores duplicates, and codes already selected from outside
    /// the groups stay selected.
    /// </summary>
    private void OnSelectAllClick()
    {
        foreach (var grp in Groups)
        {
            foreach (var c in grp.Codes)
            {
                Selected.Add(c.MonCode);
            }
        }
    }

    /// <summary>
    /// Clears the whole selection, including pre-selected codes that no group lists, so the footer
    /// count drops to zero.
    /// </summary>
    private void OnClearAllClick()
    {
        Selected.Clear();
    }

    /// <summary>
    /// Walks every return line and replaces its ScannedCodes with the selected pool codes that
    /// match its goods code and batch. A line with no selected match gets an empty list, and a
    /// selected code missing from SourceCodeMap is assigned to no line.
    /// </summary>
    private async Task OnConfirmClick()
    {
        // 把 selected 集合分配到各 ReturnItem 的 ScannedCodes
        foreach (var item in ReturnItems)
        {
            item.ScannedCodes ??= new List<TradeMoncodeEntity>();

            // 取「商品+批次」下已勾选的池内码，整体替换该行的 ScannedCodes
            var itemCodes = SourceCodeMap.Values
                .Where(c => c.GoodCode == item.GoodCode &&
                            c.BatchNo == item.BatchNo &&
                            Selected.Contains(c.MonCode))
                .ToList();

            // This is a whole replacement, not a merge, so codes from the line's earlier list that
            // are no longer selected are dropped.
            item.ScannedCodes = itemCodes;
            // 同步退货数量：取 max(原 ReturnQty, 实际匹配码数)，让用户手动填大了不会被缩回；
            // 码数大于原 ReturnQty 时把 ReturnQty 拉到等于码数
            item.ReturnQty = Math.Max(item.ReturnQty, itemCodes.Count);
        }

        // OnConfirmed fires first so the parent sees the updated lines before it handles closing.
        // OnClose fires next. Visible is not changed here.
        await OnConfirmed.InvokeAsync();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Leaves ReturnItems untouched. Selection changes made in this session are discarded the next
    /// time the modal opens, because opening reseeds Selected.
    /// </summary>
    private async Task OnCancelClick()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Escape cancels and Ctrl+Enter confirms. Plain Enter and every other key do nothing.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs? e)
    {
        if (e == null) return;
        if (e.Key == "Escape") await OnCancelClick();
        else if (e.Key == "Enter" && e.CtrlKey) await OnConfirmClick();
    }
}
