/*
 * Renders a scan card where a trace code, typed or read by a scanner, is submitted with Enter or a
 * button, checked against codes already seen, and reported to the parent. OnSubmit trims the
 * input. It flags the code as a duplicate when it is already in the parent-shared ScannedCodes set
 * or the local ScanHistory; otherwise it records the code in both. It then raises OnCodeScanned,
 * clears the box and refocuses it. BuildRenderTree reads LastWarning, ScanHistory and
 * DuplicateSet, so those fields decide what is shown after each submit, and OnClearHistory resets
 * all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory
{
    /// <summary>
    /// 追溯码扫描卡片 + 防倒卖回流药逻辑
    /// </summary>
    public class TraceCodeScanCard : ComponentBase
    {
        /// <summary>
        /// Message shown in the red warning box; null or empty hides the box.
        /// </summary>
        private string LastWarning;
        private Input<string> InputRef;
        private string vCode = string.Empty;
        /// <summary>
        /// Codes accepted as new in this card, in scan order; a duplicate is never appended a
        /// second time.
        /// </summary>
        private List<string> ScanHistory = new List<string>();
        /// <summary>
        /// Codes submitted again after first being seen; history chips whose code is in here get
        /// the "dup" style.
        /// </summary>
        private HashSet<string> DuplicateSet = new HashSet<string>();

        [Parameter]
        public EventCallback<string> OnCodeScanned { get; set; }

        /// <summary>
        /// The parent can pass its own set, and this component adds to it and clears it, so both
        /// sides see the same codes.
        /// </summary>
        [Parameter]
        public HashSet<string> ScannedCodes { get; set; } = new HashSet<string>();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "trace-scan-card");
            __builder.AddMarkupContent(2, "<div class=\"tsc-title\"><span>追溯码 / 药监码扫描</span>\r\n        <span class=\"tsc-hint\">同一单重复扫同一码会警告（防倒卖回流药）</span></div>\r\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "tsc-input-row");
            __builder.OpenComponent<Input<string>>(5);
            __builder.AddAttribute(6, "Placeholder", "扫码枪扫描或手工输入追溯码，回车提交");
            __builder.AddAttribute(7, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSubmit));
            __builder.AddAttribute(8, "Style", "flex: 1; font-family: Consolas, monospace;");
            __builder.AddAttribute(9, "Value", vCode);
            // ValueChanged and ValueExpression together give two-way binding, so vCode always
            // holds the current box text when OnSubmit reads it.
            __builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vCode = value));
            __builder.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => vCode));
            // Keeps the Input instance so OnSubmit can put the cursor back into the box after each
            // submit.
            __builder.AddComponentReferenceCapture(12, reference => InputRef = (Input<string>)reference);
            __builder.CloseComponent();
            __builder.AddMarkupContent(13, "\r\n        ");
            __builder.OpenComponent<Button>(14);
            __builder.AddAttribute(15, "Type", "primary");
            __builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmit));
            __builder.AddAttribute(17, "Icon", "scan");
            __builder.AddAttribute(18, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(19, "提交");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\r\n        ");
            __builder.OpenComponent<Button>(21);
            __builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearHistory));
            __builder.AddAttribute(23, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(24, "清空历史");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(LastWarning))
            {
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "tsc-warn");
                __builder.AddContent(27, LastWarning);
                __builder.CloseElement();
            }
            if (ScanHistory.Count > 0)
            {
                __builder.OpenElement(28, "div");
                __builder.AddAttribute(29, "class", "tsc-history");
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "tsc-history-title");
                __builder.AddMarkupContent(32, "本次已扫 ");
                __builder.AddContent(33, ScanHistory.Count);
                __builder.AddMarkupContent(34, " 个追溯码：");
                __builder.CloseElement();
                __builder.AddMarkupContent(35, "\r\n            ");
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "tsc-codes");
                // Every chip reuses sequence numbers 38 to 41; Blazor treats them as one repeated
                // block inside the loop.
                foreach (string scannedCode in ScanHistory)
                {
                    __builder.OpenElement(38, "span");
                    __builder.AddAttribute(39, "class", "tsc-code " + (DuplicateSet.Contains(scannedCode) ? "dup" : ""));
                    __builder.AddAttribute(40, "title", scannedCode);
                    // Long codes are shortened for display only, and the title attribute keeps the
                    // full text: a 25-character code shows its first 20 characters plus "…".
                    __builder.AddContent(41, scannedCode.Length > 20 ? scannedCode.Substring(0, 20) + "…" : scannedCode);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\r\n\r\n\r\n");
            __builder.AddMarkupContent(43, "<style>\r\n    .trace-scan-card { display: flex; flex-direction: column; gap: 8px; padding: 12px; background: #fafbfc; border-radius: 6px; }\r\n    .tsc-title { display: flex; justify-content: space-between; align-items: center; }\r\n    .tsc-title > span:first-child { font-weight: 600; color: #262626; }\r\n    .tsc-hint { font-size: 11px; color: #8c8c8c; }\r\n    .tsc-input-row { display: flex; gap: 6px; align-items: center; }\r\n    .tsc-warn { padding: 8px 12px; background: #fff1f0; border: 1px solid #ffa39e; color: #cf1322; border-radius: 4px; font-size: 12px; }\r\n    .tsc-history { padding: 8px; background: #fff; border: 1px solid #e8e8e8; border-radius: 4px; }\r\n    .tsc-history-title { font-size: 12px; color: #595959; margin-bottom: 6px; }\r\n    .tsc-codes { display: flex; flex-wrap: wrap; gap: 4px; max-height: 120px; overflow-y: auto; }\r\n    .tsc-code { padding: 2px 8px; background: #f0f5ff; color: #0958d9; border-radius: 10px; font-size: 11px; font-family: Consolas, monospace; }\r\n    .tsc-code.dup { background: #fff1f0; color: #cf1322; border: 1px solid #ffa39e; }\r\n</style>");
        }

        private async Task OnSubmit()
        {
            string code = (vCode ?? string.Empty).Trim();
            // Empty or whitespace-only input stops here with a warning, so OnCodeScanned is not
            // raised and the box is not cleared.
            if (string.IsNullOrEmpty(code))
            {
                LastWarning = "请输入追溯码";
                return;
            }
            // A code known only from the parent's set is not in ScanHistory, so it gets the
            // warning but no highlighted chip.
            if (ScannedCodes.Contains(code) || ScanHistory.Contains(code))
            {
                DuplicateSet.Add(code);
                LastWarning = "⚠ 警告：追溯码 " + code + " 在本单已扫过，可能是倒卖回流药，请核实！";
            }
            else
            {
                LastWarning = null;
                ScanHistory.Add(code);
                ScannedCodes.Add(code);
            }
            // Raised for duplicates as well as new codes, so the parent receives every non-empty
            // submission.
            await OnCodeScanned.InvokeAsync(code);
            vCode = string.Empty;
            StateHasChanged();
            if (InputRef != null)
            {
                try
                {
                    // Any exception from focusing is caught and ignored, so a focus failure does
                    // not end the submit after the state has already been updated.
                    await InputRef.Focus(FocusBehavior.FocusAtLast, false);
                }
                catch
                {
                }
            }
        }

        private void OnClearHistory()
        {
            ScanHistory.Clear();
            DuplicateSet.Clear();
            // Clearing the shared set as well means that any code scanned earlier is treated as
            // new on its next submit.
            ScannedCodes.Clear();
            LastWarning = null;
        }
    }
}
