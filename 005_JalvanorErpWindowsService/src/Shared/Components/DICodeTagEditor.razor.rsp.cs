/*
 * Renders a list of DI code mappings as clickable tags inside an input box, with a modal dialog
 * for adding or editing one entry together with its package level, package quantity and optional
 * spec text. Typing a code and pressing Enter (or clicking the add button) appends it straight
 * away as level 1 with quantity 1. The add button on an empty input instead opens the modal for a
 * new entry, and clicking a tag opens the modal pre-filled for that tag's index. Each change is
 * made in place on the Items list the parent passed in, then reported through ItemsChanged with
 * that same list. EditingIndex and the vEdit fields hold the dialog's draft between opening it and
 * OnModalOk or OnModalCancel, and the TypeInference helpers build the AntDesign inputs inside the
 * dialog.
 */
namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::AntDesign;
    public class DICodeTagEditor : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits the markup on every render from the current field and parameter values. The first
        /// numeric argument of each builder call is a fixed position that the renderer uses to
        /// match elements between renders, so those numbers must stay constant literals and unique
        /// within the method rather than being computed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "di-tag-editor");
            // The header row, with its label and the count summary, appears only when a Label is
            // supplied; with an empty Label the summary is hidden even when tags exist.
            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "di-tag-header");
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "di-tag-label");
                __builder.AddContent(6, Label);
                __builder.CloseElement();
                // The count summary is shown only when at least one item exists, so an empty list
                // shows just the label.
                if (Items != null && Items.Count > 0)
                {
                    __builder.OpenElement(7, "span");
                    __builder.AddAttribute(8, "class", "di-tag-summary");
                    __builder.AddMarkupContent(9, "共 ");
                    __builder.AddContent(10, Items.Count);
                    __builder.AddMarkupContent(11, " 个标识码");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(12, "div");
            // Builds the class list from two flags. For example, a focused, enabled box gets
            // "di-tag-input-box focused " with a trailing space; the spaces are harmless in a
            // class attribute.
            __builder.AddAttribute(13, "class", "di-tag-input-box " + (IsFocused ? "focused" : "") + " " + (Disabled ? "disabled" : ""));
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "di-tag-input-content");
            if (Items != null && Items.Count > 0)
            {
                // Each tag shows the code, the level name, a separator dot and the quantity. For
                // example, PackageLevel 2 with PackageQty 10 renders the level-2 name followed by
                // "·10".
                foreach (var item in Items)
                {
                    // The index is copied into a local before the lambdas below capture it, so
                    // each tag's click and close handlers act on that tag's own position in the
                    // list.
                    var idx = Items.IndexOf(item);
                    __builder.OpenElement(16, "span");
                    __builder.AddAttribute(17, "class", "di-tag");
                    // Clicking anywhere on the tag body opens the modal in edit mode for this
                    // index through OnEditTagClick.
                    __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 23 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                      () => OnEditTagClick(idx)

#line default
#line hidden
#nullable disable
                    ));
                    __builder.OpenElement(19, "span");
                    __builder.AddAttribute(20, "class", "di-tag-code");
                    __builder.AddContent(21, item.DICode);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(22, "\r\n                        ");
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "class", "di-tag-meta");
                    __builder.AddContent(25, LevelText(item.PackageLevel));
                    __builder.AddMarkupContent(26, "·");
                    __builder.AddContent(27, item.PackageQty);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(28, "\r\n                        ");
                    __builder.OpenElement(29, "span");
                    __builder.AddAttribute(30, "class", "di-tag-close");
                    // Stops the close button's click from bubbling up to the tag's own onclick;
                    // without it, removing a tag would also try to open the editor for the same
                    // index.
                    __builder.AddEventStopPropagationAttribute(31, "onclick", true);
                    __builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 27 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                                      () => OnRemoveTagClick(idx)

#line default
#line hidden
#nullable disable
                    ));
                    __builder.AddAttribute(33, "title", "删除");
                    __builder.AddMarkupContent(34, "×");
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 30 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                }

#line default
#line hidden
#nullable disable
            }
            __builder.OpenElement(35, "input");
            __builder.AddAttribute(36, "type", "text");
            __builder.AddAttribute(37, "class", "di-tag-input");
            // The text box shows vNewDICode, and oninput below writes it back on each keystroke,
            // so Enter and the add button always see the text as currently typed.
            __builder.AddAttribute(38, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 35 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                           vNewDICode

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(39, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
#line 36 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                    OnInputChanged

#line default
#line hidden
#nullable disable
            ));
            // Enter adds the typed code; Backspace on an empty box removes the last tag (see
            // OnInputKeyDown).
            __builder.AddAttribute(40, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, 
#nullable restore
#line 37 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                      OnInputKeyDown

#line default
#line hidden
#nullable disable
            ));
            // Focus and blur only toggle IsFocused, which drives the "focused" class on the
            // surrounding box.
            __builder.AddAttribute(41, "onfocus", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, 
#nullable restore
#line 38 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                   OnInputFocus

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(42, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, 
#nullable restore
#line 39 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                  OnInputBlur

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(43, "placeholder", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 40 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                           PlaceholderText

#line default
#line hidden
#nullable disable
            ));
            // Because the value is a bool, a false Disabled leaves the attribute out, so the input
            // stays editable.
            __builder.AddAttribute(44, "disabled", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 41 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                Disabled

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\r\n        ");
            __builder.OpenElement(46, "button");
            __builder.AddAttribute(47, "type", "button");
            __builder.AddAttribute(48, "class", "di-tag-add-btn");
            // Runs the same path as pressing Enter: an empty input opens the modal, while typed
            // text is added directly as a level-1 tag.
            __builder.AddAttribute(49, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 45 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                            OnAddInlineClick

#line default
#line hidden
#nullable disable
            ));
            // Cancelling the mousedown default keeps the browser from moving focus to the button,
            // so the text input does not blur (and lose its focused styling) when the button is
            // pressed.
            __builder.AddEventPreventDefaultAttribute(50, "onmousedown", true);
            __builder.AddAttribute(51, "disabled", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 47 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                    Disabled

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(52, "title", "添加追溯码");
            __builder.AddMarkupContent(53, @"<span class=""di-tag-add-btn-plus"">+</span>
            ");
            __builder.AddMarkupContent(54, @"<span class=""di-tag-add-btn-text"">添加</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\r\n\r\n");
            // Visible only follows ModalVisible; the dialog is opened and closed solely by the
            // handlers setting that field. The title and OK text switch between edit and add
            // wording on whether EditingIndex is 0 or more.
            __builder.OpenComponent<global::AntDesign.Modal>(56);
            __builder.AddAttribute(57, "Title", 
#nullable restore
#line 72 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                 EditingIndex >= 0 ? "编辑追溯码标识码" : "新增追溯码标识码"

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(58, "Visible", 
#nullable restore
#line 73 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                  ModalVisible

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(59, "OnCancel", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 74 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                       OnModalCancel

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(60, "OnOk", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 75 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
               OnModalOk

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(61, "OkText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<global::System.String, Microsoft.AspNetCore.Components.RenderFragment>?>(
#nullable restore
#line 76 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                 EditingIndex >= 0 ? "保存修改" : "确认添加"

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(62, "CancelText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<global::System.String, Microsoft.AspNetCore.Components.RenderFragment>?>("取消"));
            __builder.AddAttribute(63, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::OneOf.OneOf<global::System.String, global::System.Double>>(520d));
            __builder.AddAttribute(64, "WrapClassName", "di-modal-wrap");
            // The dialog body is laid out in this order: an error banner, the DI code input, the
            // three level pills, then quantity and spec side by side.
            __builder.AddAttribute(65, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(66, "div");
                __builder2.AddAttribute(67, "class", "di-modal-body");
                // The banner appears only while vEditError holds a message; OnModalOk sets that
                // message when validation fails, and opening, cancelling or a successful OK clears
                // it.
                if (!string.IsNullOrEmpty(vEditError))
                {
                    __builder2.OpenElement(68, "div");
                    __builder2.AddAttribute(69, "class", "di-modal-error-banner");
                    __builder2.AddMarkupContent(70, "<span class=\"di-modal-error-icon\">!</span>\r\n                ");
                    __builder2.OpenElement(71, "span");
                    __builder2.AddAttribute(72, "class", "di-modal-error-text");
                    __builder2.AddContent(73, vEditError);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(74, "div");
                __builder2.AddAttribute(75, "class", "di-modal-section");
                __builder2.AddMarkupContent(76, @"<div class=""di-modal-section-label"">
                DI 标识码<span class=""di-modal-required"">*</span></div>
            ");
                // The DI code input is limited to 40 characters, has a clear button, and is
                // two-way bound: its ValueChanged callback assigns the typed text to vEditDICode.
                __Blazor.Jalvanor.Erp.Windows.Service.Shared.Components.DICodeTagEditor.TypeInference.CreateAntDesign_Input_0(__builder2, 77, 78, "如 08712345 (前 7 位 GS1 公司前缀) 或 20 位完整 GTIN", 79, 40, 80, true, 81, vEditDICode, 82, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vEditDICode = __value, vEditDICode)), 83, () => vEditDICode);
                __builder2.AddMarkupContent(84, "\r\n            ");
                __builder2.AddMarkupContent(85, @"<div class=""di-modal-section-hint"">用于扫码反查商品和批次，建议输入完整 GTIN / UDI-DI</div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(86, "\r\n\r\n        ");
                __builder2.OpenElement(87, "div");
                __builder2.AddAttribute(88, "class", "di-modal-section");
                __builder2.AddMarkupContent(89, @"<div class=""di-modal-section-label"">包装等级</div>
            ");
                __builder2.OpenElement(90, "div");
                __builder2.AddAttribute(91, "class", "di-modal-pill-group");
                __builder2.OpenElement(92, "button");
                __builder2.AddAttribute(93, "type", "button");
                // Each pill gets the "active" class when vEditLevel equals its level, and clicking
                // it sets vEditLevel to that level, so exactly one of levels 1, 2 and 3 is
                // highlighted at a time.
                __builder2.AddAttribute(94, "class", "di-modal-pill " + (vEditLevel == 1 ? "active" : ""));
                __builder2.AddAttribute(95, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 101 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                             () => vEditLevel = 1

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddMarkupContent(96, "<span class=\"di-modal-pill-dot di-modal-pill-dot--lv1\"></span>\r\n                    ");
                __builder2.AddMarkupContent(97, "<span class=\"di-modal-pill-text\">小盒</span>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(98, "\r\n                ");
                __builder2.OpenElement(99, "button");
                __builder2.AddAttribute(100, "type", "button");
                __builder2.AddAttribute(101, "class", "di-modal-pill " + (vEditLevel == 2 ? "active" : ""));
                __builder2.AddAttribute(102, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 105 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                             () => vEditLevel = 2

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddMarkupContent(103, "<span class=\"di-modal-pill-dot di-modal-pill-dot--lv2\"></span>\r\n                    ");
                __builder2.AddMarkupContent(104, "<span class=\"di-modal-pill-text\">中箱</span>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(105, "\r\n                ");
                __builder2.OpenElement(106, "button");
                __builder2.AddAttribute(107, "type", "button");
                __builder2.AddAttribute(108, "class", "di-modal-pill " + (vEditLevel == 3 ? "active" : ""));
                __builder2.AddAttribute(109, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 109 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                             () => vEditLevel = 3

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddMarkupContent(110, "<span class=\"di-modal-pill-dot di-modal-pill-dot--lv3\"></span>\r\n                    ");
                __builder2.AddMarkupContent(111, "<span class=\"di-modal-pill-text\">大箱</span>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(112, "\r\n\r\n        ");
                __builder2.OpenElement(113, "div");
                __builder2.AddAttribute(114, "class", "di-modal-section-row");
                __builder2.OpenElement(115, "div");
                __builder2.AddAttribute(116, "class", "di-modal-section");
                __builder2.AddMarkupContent(117, "<div class=\"di-modal-section-label\">包装数量</div>\r\n                ");
                // The number box is bound to vEditQty with a range of 1 to 999999. TValue is
                // inferred as int from vEditQty, so the component is InputNumber of int.
                __Blazor.Jalvanor.Erp.Windows.Service.Shared.Components.DICodeTagEditor.TypeInference.CreateAntDesign_InputNumber_1(__builder2, 118, 119, 1, 120, 999999, 121, "width:100%;", 122, 
#nullable restore
#line 116 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                             vEditQty

#line default
#line hidden
#nullable disable
                , 123, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vEditQty = __value, vEditQty)), 124, () => vEditQty);
                __builder2.AddMarkupContent(125, "\r\n                ");
                __builder2.AddMarkupContent(126, @"<div class=""di-modal-section-hint"">该包装含多少个最小单位（小盒一般 1，中箱/大箱按实际填）</div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(127, "\r\n            ");
                __builder2.OpenElement(128, "div");
                __builder2.AddAttribute(129, "class", "di-modal-section");
                __builder2.AddMarkupContent(130, @"<div class=""di-modal-section-label"">规格描述<span class=""di-modal-optional"">（可选）</span></div>
                ");
                // The optional spec input is limited to 64 characters and bound to vEditSpec. Its
                // hint says the spec is only a note and takes no part in scan calculations.
                __Blazor.Jalvanor.Erp.Windows.Service.Shared.Components.DICodeTagEditor.TypeInference.CreateAntDesign_Input_2(__builder2, 131, 132, "例：10 盒 / 箱", 133, 64, 134, 
#nullable restore
#line 120 "D:\Projects\Jalvanor.Erp.Windows.Service\Shared\Components\DICodeTagEditor.razor"
                                                       vEditSpec

#line default
#line hidden
#nullable disable
                , 135, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vEditSpec = __value, vEditSpec)), 136, () => vEditSpec);
                __builder2.AddMarkupContent(137, "\r\n                ");
                __builder2.AddMarkupContent(138, @"<div class=""di-modal-section-hint"">仅作备注，不参与扫码计算</div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(139, "\r\n");
            // The stylesheet is written out with every instance of the component. The
            // .di-modal-wrap rules reach into the AntDesign modal parts through the WrapClassName
            // set on the Modal above.
            __builder.AddMarkupContent(140, @"<style>
    /* ========== 主体编辑器 ========== */
    .di-tag-editor {
        display: flex;
        flex-direction: column;
        align-items: stretch;
        gap: 8px;
        width: 100%;
    }
    .di-tag-header {
        display: flex;
        align-items: baseline;
        gap: 10px;
        line-height: 22px;
    }
    .di-tag-label {
        color: rgba(0, 0, 0, 0.88);
        font-size: 14px;
        font-weight: 400;
    }
    .di-tag-summary {
        color: #8c8c8c;
        font-size: 12px;
    }

    .di-tag-input-box {
        width: 100%;
        display: flex;
        align-items: stretch;
        min-height: 36px;
        background: #fff;
        border: 1px solid #d9d9d9;
        border-radius: 8px;
        transition: border-color 0.2s, box-shadow 0.2s;
        cursor: text;
        overflow: hidden;
    }
    .di-tag-input-box:hover {
        border-color: #4096ff;
    }
    .di-tag-input-box.focused {
        border-color: #1677ff;
        box-shadow: 0 0 0 2px rgba(5, 145, 255, 0.1);
    }
    .di-tag-input-box.disabled,
    .di-tag-input-box.disabled:hover {
        background: #f5f5f5;
        border-color: #d9d9d9;
        cursor: not-allowed;
        box-shadow: none;
    }
    .di-tag-input-content {
        flex: 1 1 0;
        min-width: 0;
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 4px 6px;
        padding: 4px 8px;
    }
    .di-tag-input {
        flex: 1 1 100px;
        min-width: 100px;
        border: none;
        outline: none;
        background: transparent;
        font-size: 14px;
        line-height: 22px;
        height: 26px;
        padding: 0 2px;
        color: rgba(0, 0, 0, 0.88);
    }
    .di-tag-input:disabled {
        cursor: not-allowed;
        color: rgba(0, 0, 0, 0.25);
    }
    .di-tag-input::placeholder {
        color: #bfbfbf;
    }
    .di-tag {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        padding: 0 2px 0 10px;
        background: #f0f5ff;
        border: 1px solid #adc6ff;
        border-radius: 12px;
        font-size: 12px;
        line-height: 22px;
        height: 24px;
        cursor: pointer;
        transition: all 0.15s;
        user-select: none;
        white-space: nowrap;
    }
    .di-tag:hover {
        border-color: #1677ff;
        background: #e6f0ff;
    }
    .di-tag-code {
        font-family: Consolas, 'Courier New', monospace;
        font-weight: 600;
        color: #1d39c4;
    }
    .di-tag-meta {
        color: #8c8c8c;
        font-size: 11px;
    }
    .di-tag-close {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 16px;
        height: 16px;
        border-radius: 50%;
        color: #8c8c8c;
        font-size: 13px;
        line-height: 1;
        margin-left: 2px;
    }
    .di-tag-close:hover {
        background: #ff4d4f;
        color: #fff;
    }

    /* 内嵌""添加""按钮 */
    .di-tag-add-btn {
        flex: 0 0 auto;
        display: inline-flex;
        align-items: center;
        gap: 4px;
        padding: 0 14px;
        border: none;
        border-left: 1px solid #f0f0f0;
        background: #fafafa;
        color: #1677ff;
        font-size: 13px;
        font-weight: 500;
        line-height: 1;
        cursor: pointer;
        transition: background 0.15s, color 0.15s;
    }
    .di-tag-add-btn:hover:not(:disabled) {
        background: #e6f0ff;
        color: #0958d9;
    }
    .di-tag-add-btn:active:not(:disabled) {
        background: #bae0ff;
    }
    .di-tag-add-btn:disabled {
        cursor: not-allowed;
        color: rgba(0, 0, 0, 0.25);
    }
    .di-tag-input-box.disabled .di-tag-add-btn {
        background: #f5f5f5;
        color: rgba(0, 0, 0, 0.25);
    }
    .di-tag-add-btn-plus {
        font-size: 16px;
        line-height: 1;
        font-weight: 400;
    }

    /* ========== Modal 美化 ========== */
    .di-modal-wrap .ant-modal-content {
        border-radius: 14px;
        overflow: hidden;
        box-shadow: 0 12px 40px rgba(0, 0, 0, 0.12);
    }
    .di-modal-wrap .ant-modal-header {
        padding: 18px 24px;
        border-bottom: 1px solid #f0f0f0;
    }
    .di-modal-wrap .ant-modal-title {
        font-size: 16px;
        font-weight: 600;
        color: rgba(0, 0, 0, 0.88);
    }
    .di-modal-wrap .ant-modal-body {
        padding: 20px 24px 8px;
    }
    .di-modal-wrap .ant-modal-footer {
        padding: 12px 24px 18px;
        border-top: 1px solid #f0f0f0;
    }
    .di-modal-wrap .ant-modal-footer .ant-btn {
        border-radius: 8px;
        height: 36px;
        padding: 0 18px;
        font-weight: 500;
    }

    .di-modal-body {
        display: flex;
        flex-direction: column;
        gap: 18px;
    }
    .di-modal-section {
        display: flex;
        flex-direction: column;
        gap: 6px;
    }
    .di-modal-section-row {
        display: grid;
        grid-template-columns: 1fr 1fr;
        gap: 16px;
    }
    .di-modal-section-label {
        font-size: 13px;
        font-weight: 500;
        color: rgba(0, 0, 0, 0.78);
        display: flex;
        align-items: center;
        gap: 4px;
    }
    .di-modal-required {
        color: #ff4d4f;
        font-weight: 600;
        margin-left: 2px;
    }
    .di-modal-optional {
        color: #bfbfbf;
        font-size: 12px;
        font-weight: 400;
    }
    .di-modal-section-hint {
        color: #8c8c8c;
        font-size: 12px;
        line-height: 1.5;
    }

    /* 错误条幅 */
    .di-modal-error-banner {
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 10px 14px;
        background: #fff2f0;
        border: 1px solid #ffccc7;
        border-radius: 8px;
    }
    .di-modal-error-icon {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 20px;
        height: 20px;
        border-radius: 50%;
        background: #ff4d4f;
        color: #fff;
        font-size: 12px;
        font-weight: 700;
        flex: 0 0 20px;
    }
    .di-modal-error-text {
        color: #cf1322;
        font-size: 13px;
        line-height: 1.5;
    }

    /* Pill 包装等级 */
    .di-modal-pill-group {
        display: inline-flex;
        gap: 8px;
        flex-wrap: wrap;
    }
    .di-modal-pill {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        height: 36px;
        padding: 0 18px;
        min-width: 84px;
        background: #fff;
        border: 1px solid #d9d9d9;
        border-radius: 999px;
        color: #595959;
        font-size: 13px;
        font-weight: 500;
        cursor: pointer;
        transition: all 0.2s;
        justify-content: center;
    }
    .di-modal-pill:hover:not(.active) {
        border-color: #4096ff;
        color: #1677ff;
        background: #f5faff;
    }
    .di-modal-pill.active {
        background: #1677ff;
        border-color: #1677ff;
        color: #fff;
        box-shadow: 0 4px 10px rgba(22, 119, 255, 0.22);
    }
    .di-modal-pill-dot {
        width: 8px;
        height: 8px;
        border-radius: 50%;
        flex: 0 0 8px;
    }
    .di-modal-pill-dot--lv1 { background: #1677ff; }
    .di-modal-pill-dot--lv2 { background: #52c41a; }
    .di-modal-pill-dot--lv3 { background: #fa8c16; }
    .di-modal-pill.active .di-modal-pill-dot {
        background: rgba(255, 255, 255, 0.95);
    }
</style>");
        }
        #pragma warning restore 1998

        /// <summary>
        /// Set by the input's focus and blur handlers; it only affects the box's CSS class.
        /// </summary>
        private bool IsFocused;
        /// <summary>
        /// Bound to the Modal's Visible parameter; set to true when the dialog opens, and set to
        /// false only by a cancel or a successful OK.
        /// </summary>
        private bool ModalVisible;

        /// <summary>
        /// Raised after each change to Items, with the same list instance that was changed, so a
        /// parent using two-way binding receives its own list back.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.ParameterAttribute()]
        public EventCallback<List<Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto>> ItemsChanged { get; set; }

        /// <summary>
        /// When true, the inline add, key, tag-click and remove handlers return without doing
        /// anything, and the input and button render disabled.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.ParameterAttribute()]
        public bool Disabled { get; set; }

        /// <summary>
        /// The list is changed in place by the handlers, so the parent's list object is the one
        /// that changes. A null value is replaced with an empty list before anything is added to
        /// it.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.ParameterAttribute()]
        public List<Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto> Items { get; set; } = new List<Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto>();

        [global::Microsoft.AspNetCore.Components.ParameterAttribute()]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Text currently typed in the inline input; cleared after an inline add, or after an
        /// inline duplicate is skipped.
        /// </summary>
        private string vNewDICode = string.Empty;
        /// <summary>
        /// Position of the item being edited in the modal, or -1 for a new entry. It is set when
        /// the dialog opens and used by OnModalOk to choose between updating in place and
        /// appending, and to leave the edited item out of the duplicate check.
        /// </summary>
        private int EditingIndex = -1;
        /// <summary>
        /// These are the dialog's draft values. They are copied into an item only when OnModalOk
        /// passes validation, so cancelling leaves Items untouched.
        /// </summary>
        private string vEditDICode = string.Empty;
        private int vEditLevel = 1;
        private int vEditQty = 1;
        private string vEditSpec = string.Empty;
        private string vEditError = string.Empty;

        /// <summary>
        /// Shows the prompt only on an enabled, empty editor; once a tag exists, or when disabled,
        /// the placeholder is blank.
        /// </summary>
        private string PlaceholderText
        {
            get
            {
                if (Disabled)
                    return string.Empty;
                if (Items != null && Items.Count > 0)
                    return string.Empty;
                return "输入 DI 标识码后回车添加";
            }
        }

        /// <summary>
        /// Maps levels 1, 2 and 3 to their package names. Any other value falls back to "L" plus
        /// the number, so 4 gives "L4" and 0 gives "L0".
        /// </summary>
        private static string LevelText(int level) => level switch
        {
            1 => "小盒",
            2 => "中箱",
            3 => "大箱",
            _ => $"L{level}"
        };

        /// <summary>
        /// Skips the call when the parent bound no handler, so an unbound editor still changes the
        /// list but raises nothing.
        /// </summary>
        private async Task NotifyChanged()
        {
            if (ItemsChanged.HasDelegate)
                await ItemsChanged.InvokeAsync(Items);
        }

        /// <summary>
        /// A null event value becomes an empty string, so vNewDICode is never null after typing.
        /// </summary>
        private void OnInputChanged(ChangeEventArgs e)
        {
            vNewDICode = e.Value?.ToString() ?? string.Empty;
        }

        private void OnInputFocus()
        {
            IsFocused = true;
        }

        private void OnInputBlur()
        {
            IsFocused = false;
        }

        /// <summary>
        /// Enter goes through the same path as the add button. Backspace removes the last tag only
        /// when the input text is empty, so the key still deletes characters while there is text.
        /// For example, with tags [A, B] and an empty box, Backspace leaves [A] and raises
        /// ItemsChanged.
        /// </summary>
        private async Task OnInputKeyDown(KeyboardEventArgs e)
        {
            if (Disabled)
                return;
            if (e.Key == "Enter")
            {
                await OnAddInlineClick();
            }
            else if (e.Key == "Backspace" && string.IsNullOrEmpty(vNewDICode) && Items != null && Items.Count > 0)
            {
                Items.RemoveAt(Items.Count - 1);
                await NotifyChanged();
            }
        }

        /// <summary>
        /// The typed text is trimmed first, so "  0871  " is stored as "0871", and input of only
        /// spaces counts as empty.
        /// </summary>
        private async Task OnAddInlineClick()
        {
            if (Disabled)
                return;
            var di = (vNewDICode ?? string.Empty).Trim();
            // With no text, the draft fields are reset to a new entry (index -1, level 1, quantity
            // 1) and the modal opens. Resetting EditingIndex here matters because a previous edit
            // leaves it pointing at an item.
            if (di.Length == 0)
            {
                EditingIndex = -1;
                vEditDICode = string.Empty;
                vEditLevel = 1;
                vEditQty = 1;
                vEditSpec = string.Empty;
                vEditError = string.Empty;
                ModalVisible = true;
                return;
            }
            if (Items == null)
                Items = new List<Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto>();
            // Inline adds are always level 1, so the duplicate check compares only against level-1
            // items, trimmed and case-insensitive. For example, typing "abc" when "ABC " exists at
            // level 1 just clears the input and raises nothing, while an "ABC" held only at level
            // 2 does not block the add.
            if (Items.Any(x => string.Equals(x.DICode?.Trim(), di, StringComparison.OrdinalIgnoreCase) && x.PackageLevel == 1))
            {
                vNewDICode = string.Empty;
                return;
            }
            // The inline entry always gets level 1, quantity 1 and an empty spec; the modal is the
            // only way to set other values.
            Items.Add(new Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto
            {
                DICode = di,
                PackageLevel = 1,
                PackageQty = 1,
                PackageSpec = string.Empty
            });
            vNewDICode = string.Empty;
            await NotifyChanged();
        }

        /// <summary>
        /// Copies the item at the index into the draft fields and opens the dialog. A level or
        /// quantity of zero or below is shown as 1, so an item with PackageQty 0 opens with 1 and
        /// is saved as 1 if OK is pressed. An index outside the list is ignored.
        /// </summary>
        private void OnEditTagClick(int index)
        {
            if (Disabled)
                return;
            if (Items == null || index < 0 || index >= Items.Count)
                return;
            var item = Items[index];
            EditingIndex = index;
            vEditDICode = item.DICode ?? string.Empty;
            vEditLevel = item.PackageLevel <= 0 ? 1 : item.PackageLevel;
            vEditQty = item.PackageQty <= 0 ? 1 : item.PackageQty;
            vEditSpec = item.PackageSpec ?? string.Empty;
            vEditError = string.Empty;
            ModalVisible = true;
        }

        /// <summary>
        /// Removes the tag at the given position and raises ItemsChanged; an index outside the list
        /// does nothing.
        /// </summary>
        private async Task OnRemoveTagClick(int index)
        {
            if (Disabled)
                return;
            if (Items == null || index < 0 || index >= Items.Count)
                return;
            Items.RemoveAt(index);
            await NotifyChanged();
        }

        /// <summary>
        /// Closes the dialog and clears any error. The draft values and EditingIndex stay as they
        /// were, since each way of opening the dialog sets them again.
        /// </summary>
        private void OnModalCancel()
        {
            ModalVisible = false;
            vEditError = string.Empty;
        }

        /// <summary>
        /// Checks are made in a fixed order: empty code, then level outside 1..3, then quantity
        /// below 1, then duplicates. The first failure sets vEditError and returns with the dialog
        /// still open and Items unchanged.
        /// </summary>
        private async Task OnModalOk()
        {
            var di = (vEditDICode ?? string.Empty).Trim();
            if (di.Length == 0)
            {
                vEditError = "DI 标识码不能为空";
                return;
            }
            if (vEditLevel < 1 || vEditLevel > 3)
            {
                vEditError = "包装等级必须是 1/2/3";
                return;
            }
            if (vEditQty < 1)
            {
                vEditError = "包装数量必须 ≥ 1";
                return;
            }
            if (Items == null)
                Items = new List<Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto>();
            // Another entry counts as a duplicate when it has the same trimmed code
            // (case-insensitive) and the same level, and it is not the entry being edited. For
            // example, with [A at level 1, A at level 2] and index 1 open, changing its level to 1
            // matches index 0 and is rejected; saving it unchanged at level 2 is accepted because
            // its own index is skipped.
            var duplicate = Items
                .Select((x, i) => new { x, i })
                .FirstOrDefault(t => t.i != EditingIndex
                    && string.Equals(t.x.DICode?.Trim(), di, StringComparison.OrdinalIgnoreCase)
                    && t.x.PackageLevel == vEditLevel);
            if (duplicate != null)
            {
                vEditError = "该 DI 码 + 包装等级 [" + LevelText(vEditLevel) + "] 已存在";
                return;
            }
            // In edit mode the existing item's properties are overwritten in place. If
            // EditingIndex is -1, or no longer falls inside the list, the entry is appended as a
            // new item instead.
            if (EditingIndex >= 0 && EditingIndex < Items.Count)
            {
                Items[EditingIndex].DICode = di;
                Items[EditingIndex].PackageLevel = vEditLevel;
                Items[EditingIndex].PackageQty = vEditQty;
                Items[EditingIndex].PackageSpec = vEditSpec ?? string.Empty;
            }
            else
            {
                Items.Add(new Jalvanor.Erp.Models.Dtos.GoodsDICodeMappingItemDto
                {
                    DICode = di,
                    PackageLevel = vEditLevel,
                    PackageQty = vEditQty,
                    PackageSpec = vEditSpec ?? string.Empty
                });
            }
            // The dialog closes and the error clears before the parent is notified, so the next
            // render shows the closed state.
            ModalVisible = false;
            vEditError = string.Empty;
            await NotifyChanged();
        }
    }
}
namespace __Blazor.Jalvanor.Erp.Windows.Service.Shared.Components.DICodeTagEditor
{
    #line hidden
    /// <summary>
    /// Helpers that open one AntDesign component each and set its attributes from the values and
    /// positions passed in, so a generic component's type argument can be taken from the bound
    /// value.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Builds the string Input used for the DI code: placeholder, max length, clear button,
        /// then the value with its change callback and value expression.
        /// </summary>
        public static void CreateAntDesign_Input_0(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, global::System.String __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<global::System.String> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> __arg5)
        {
        __builder.OpenComponent<global::AntDesign.Input<global::System.String>>(seq);
        __builder.AddAttribute(__seq0, "Placeholder", __arg0);
        __builder.AddAttribute(__seq1, "MaxLength", __arg1);
        __builder.AddAttribute(__seq2, "AllowClear", __arg2);
        __builder.AddAttribute(__seq3, "Value", __arg3);
        __builder.AddAttribute(__seq4, "ValueChanged", __arg4);
        __builder.AddAttribute(__seq5, "ValueExpression", __arg5);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds an InputNumber whose TValue comes from the bound value, with min, max, style and
        /// two-way binding; the editor passes an int.
        /// </summary>
        public static void CreateAntDesign_InputNumber_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.String __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
        __builder.OpenComponent<global::AntDesign.InputNumber<TValue>>(seq);
        __builder.AddAttribute(__seq0, "Min", __arg0);
        __builder.AddAttribute(__seq1, "Max", __arg1);
        __builder.AddAttribute(__seq2, "Style", __arg2);
        __builder.AddAttribute(__seq3, "Value", __arg3);
        __builder.AddAttribute(__seq4, "ValueChanged", __arg4);
        __builder.AddAttribute(__seq5, "ValueExpression", __arg5);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the string Input for the spec field: the same as the DI code input but without
        /// the clear button.
        /// </summary>
        public static void CreateAntDesign_Input_2(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.String __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::System.String> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> __arg4)
        {
        __builder.OpenComponent<global::AntDesign.Input<global::System.String>>(seq);
        __builder.AddAttribute(__seq0, "Placeholder", __arg0);
        __builder.AddAttribute(__seq1, "MaxLength", __arg1);
        __builder.AddAttribute(__seq2, "Value", __arg2);
        __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
        __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
