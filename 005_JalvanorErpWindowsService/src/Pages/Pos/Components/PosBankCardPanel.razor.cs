/*
 * Renders a display-only bank card checkout panel built by hand with RenderTreeBuilder, showing
 * the amount still payable, a two-step instruction and a warning. Fixed fragments are constant
 * markup strings. The only dynamic value is the RemainingPayable parameter, which is formatted
 * once and shown twice. The panel has no event handlers or state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 结账银行卡支付面板（纯展示）：待收金额、"去银行卡收款机 → 回系统确认收款"两步指引。
    /// 不与刷卡机联机，故无取消/超时/重发前端逻辑；与微信/支付宝外部扫码保持同一 UI 模式。
    /// 到账确认由下方"确认收款"按钮触发，不在本组件内。
    /// </summary>
    public class PosBankCardPanel : ComponentBase
    {
        /// <summary>样式隔离作用域标记</summary>
        private const string ScopeId = "b-kvezauskqg";

        /// <summary>
        /// These constants are inserted as raw markup, so each tag carries the scope attribute
        /// literally; if ScopeId changes, these strings must be edited too or scoped CSS stops
        /// matching them.
        /// </summary>
        private const string HeaderMarkup =
            "<div class=\"bankcard-header\" b-kvezauskqg><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" b-kvezauskqg><rect x=\"1\" y=\"5\" width=\"22\" height=\"14\" rx=\"2\" b-kvezauskqg></rect>\r\n            <line x1=\"1\" y1=\"10\" x2=\"23\" y2=\"10\" b-kvezauskqg></line></svg>\r\n        <span b-kvezauskqg>银行卡支付</span></div>\r\n\r\n    ";

        private const string AmountLabelMarkup =
            "<span class=\"external-pay-amount-label\" b-kvezauskqg>待收金额</span>\r\n        ";

        private const string StepOneNoMarkup =
            "<span class=\"step-no\" b-kvezauskqg>1</span>\r\n            ";

        private const string StepTwoMarkup =
            "<div class=\"external-pay-step\" b-kvezauskqg><span class=\"step-no\" b-kvezauskqg>2</span>\r\n            <span b-kvezauskqg>核对到账金额无误后，点击下方<strong b-kvezauskqg>\"确认收款\"</strong>完成订单</span></div>";

        private const string WarnMarkup =
            "<div class=\"external-pay-warn\" b-kvezauskqg>\r\n        银行卡不支持部分收款，须一次收足全额；系统不与刷卡机联机，请务必核对实际到账金额。\r\n    </div>";

        /// <summary>待收金额（父级传入剩余待收）</summary>
        [Parameter]
        public decimal RemainingPayable { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals rising from 0 to 36, one per call site, because the
        /// renderer diffs frames by them; a new frame should get its own unique number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // "N2" uses the current culture, e.g. 1234.5 gives "1,234.50" under an en-US culture.
            // The same text feeds both the amount line and step one, so they always match.
            var amountText = RemainingPayable.ToString("N2");

            // 面板容器
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "checkout-bankcard pos-card pay-panel-bankcard");
            builder.AddAttribute(2, "id", "panel-bankcard");
            builder.AddAttribute(3, "role", "tabpanel");
            builder.AddAttribute(4, "aria-label", "银行卡支付");
            // A name-only attribute renders with no value; this is the marker the scoped CSS
            // selectors match.
            builder.AddAttribute(5, ScopeId);
            builder.AddMarkupContent(6, HeaderMarkup);

            // 待收金额
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "external-pay-amount");
            builder.AddAttribute(9, "role", "status");
            builder.AddAttribute(10, "aria-live", "polite");
            builder.AddAttribute(11, ScopeId);
            builder.AddMarkupContent(12, AmountLabelMarkup);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "external-pay-amount-value");
            builder.AddAttribute(15, ScopeId);
            builder.AddMarkupContent(16, "¥");
            // AddContent HTML-encodes the amount, unlike the AddMarkupContent calls, which insert
            // raw HTML.
            builder.AddContent(17, amountText);
            builder.CloseElement();
            builder.CloseElement();
            // Whitespace fragments like this only reproduce source spacing between elements.
            builder.AddMarkupContent(18, "\r\n\r\n    ");

            // 两步指引
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "external-pay-steps");
            builder.AddAttribute(21, ScopeId);

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "external-pay-step");
            builder.AddAttribute(24, ScopeId);
            builder.AddMarkupContent(25, StepOneNoMarkup);
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, ScopeId);
            builder.AddMarkupContent(28, "请在银行卡收款机上");
            builder.OpenElement(29, "strong");
            builder.AddAttribute(30, ScopeId);
            builder.AddMarkupContent(31, "完成收款 ¥");
            builder.AddContent(32, amountText);
            // Closes strong, then span, then the step-one div, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33, "\r\n        ");
            builder.AddMarkupContent(34, StepTwoMarkup);
            // Closes the steps container, so step two sits inside it.
            builder.CloseElement();

            // 提示
            builder.AddMarkupContent(35, "\r\n\r\n    ");
            builder.AddMarkupContent(36, WarnMarkup);
            // Closes the panel div, keeping the warning inside the panel.
            builder.CloseElement();
        }
    }
}
