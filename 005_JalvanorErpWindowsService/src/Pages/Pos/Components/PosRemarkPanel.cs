/*
 * Renders a remark label and a free-text input. The text is kept locally while the user types and
 * is handed to the parent only when the input loses focus. OnParametersSet copies the parent's
 * CustomText into the local text only when that parameter value changes. ShouldRender redraws only
 * when the local text differs from what was last rendered. OnAfterRender then records the rendered
 * text for the next comparison.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public class PosRemarkPanel : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "checkout-remark pos-card");
            builder.AddMarkupContent(2,
                "<span class=\"remark-label\">" +
                "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-secondary)\" stroke-width=\"2\">" +
                "<path d=\"M14 2H6a2 2 0 00-2 2v16a2 2 0 002 2h12a2 2 0 002-2V8z\"></path>" +
                "<polyline points=\"14 2 14 8 20 8\"></polyline>" +
                "<line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\"></line>" +
                "<line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\"></line></svg>" +
                "\n        备注\n    </span>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "text");
            builder.AddAttribute(5, "class", "pos-input remark-input");
            builder.AddAttribute(6, "placeholder", "如需备注请输入，例如：需要发票 / 代购 / 急用...");
            builder.AddAttribute(7, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnInputFocus));
            builder.AddAttribute(8, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddAttribute(9, "autocomplete", "new-password");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(_text));
            // Each keystroke updates only the local copy of the text; the parent hears of it in OnBlur.
            builder.AddAttribute(11, "oninput", EventCallback.Factory.CreateBinder(this, value => _text = value, _text));
            // Tells the renderer that the oninput binder updates the value attribute, so the
            // stored value keeps step with what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public HashSet<string> ActiveTags { get; set; } = new();

        [Parameter]
        public bool ShowInput { get; set; }

        [Parameter]
        public string CustomText { get; set; } = string.Empty;

        [Parameter]
        public EventCallback<string> OnToggleTag { get; set; }

        [Parameter]
        public EventCallback<string> OnCustomTextChanged { get; set; }

        [Parameter]
        public EventCallback OnInputFocus { get; set; }

        [Parameter]
        public EventCallback OnInputBlur { get; set; }

        private async Task OnBlur()
        {
            // The text is pushed before the blur notice, so a parent handling OnInputBlur already
            // has the latest text.
            await OnCustomTextChanged.InvokeAsync(_text);
            await OnInputBlur.InvokeAsync();
        }

        private string _prevText = string.Empty;

        private string _text = string.Empty;

        private string _lastParamText = string.Empty;

        protected override void OnParametersSet()
        {
            // The check compares against the last value received, not against _text, so a parent
            // re-render that passes the same CustomText does not overwrite unsent typing. Example:
            // the parent passes "发票", the user types more, and the parent re-renders with "发票";
            // the typed text stays.
            if (CustomText != _lastParamText)
            {
                _text = CustomText;
                _lastParamText = CustomText;
            }
        }

        protected override bool ShouldRender()
        {
            // Blazor performs the first render regardless. After that, parameter updates that
            // leave _text unchanged draw nothing.
            if (_text != _prevText)
            {
                return true;
            }
            return false;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            _prevText = _text;
        }
    }
}
