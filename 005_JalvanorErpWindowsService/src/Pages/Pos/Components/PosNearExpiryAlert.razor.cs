/*
 * Modal for a drug batch's expiry, drawn only while the parent sets Visible. It counts whole days
 * from today's local date to UsefulDate. Zero or fewer days marks the batch expired and offers
 * only a cancel button; otherwise the dialog shows confirm and cancel buttons and a GSP note. The
 * choice goes back through OnResult as true or false, and the dialog never hides itself, so the
 * parent must clear Visible. ShouldRender redraws only when one of the four watched parameters
 * changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 近效期/过期警告对话框 —— GSP 合规拦截
///
/// 近效期药品 (剩余 ≤ 30 天) → 需确认后方可添加
/// 过期药品 (剩余 ≤ 0 天) → 禁止销售，仅允许取消
///
/// 用法:
/// <PosNearExpiryAlert Visible="_showExpiryAlert"
///                      UsefulDate="_currentUsefulDate"
///                      GoodName="@currentGoodName"
///                      BatchNo="@currentBatchNo"
///                      OnResult="OnExpiryResult" />
/// </summary>
public class PosNearExpiryAlert : ComponentBase
{
    /// <summary>
    /// Icons are fixed markup emitted with AddMarkupContent; only the one that matches the expired
    /// state is drawn.
    /// </summary>
    private const string ExpiredIconSvg =
        "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red)\" stroke-width=\"2\">"
        + "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle>"
        + "<line x1=\"15\" y1=\"9\" x2=\"9\" y2=\"15\"></line>"
        + "<line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"15\"></line></svg>";

    private const string NearExpiryIconSvg =
        "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\">"
        + "<path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\"></path>"
        + "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line>"
        + "<line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>";

    /// <summary>是否显示警告对话框</summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>药品有效期（精确到天，小时/分秒直接舍去）</summary>
    [Parameter] public DateTime UsefulDate { get; set; }

    /// <summary>商品名称（展示用）</summary>
    [Parameter] public string GoodName { get; set; } = string.Empty;

    /// <summary>批号</summary>
    [Parameter] public string BatchNo { get; set; } = string.Empty;

    /// <summary>用户决策结果 — true: 确认添加；false: 取消</summary>
    [Parameter] public EventCallback<bool> OnResult { get; set; }

    /// <summary>
    /// Values from the last render that ShouldRender allowed; they are compared against the current
    /// parameters to decide the next redraw.
    /// </summary>
    private bool _snapVisible;
    private string _snapGoodName = string.Empty;
    private string _snapBatchNo = string.Empty;
    private DateTime _snapUsefulDate;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The hidden state renders nothing at all, not even the overlay.
        if (!Visible) return;

        // The expired flag picks the icon, the title, the buttons and whether the GSP note
        // appears.
        var expired = AlertLevel == "expired";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "expiry-alert-overlay");
        builder.AddAttribute(2, "role", "presentation");

        builder.OpenElement(3, "div");
        // The level string doubles as a CSS class on the card: expired, critical or warning.
        builder.AddAttribute(4, "class", "expiry-alert-card " + AlertLevel);
        builder.AddAttribute(5, "role", "alertdialog");
        builder.AddAttribute(6, "aria-modal", "true");
        builder.AddAttribute(7, "aria-label", "近效期药品警告");

        // 图标
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "expiry-alert-icon");
        builder.AddMarkupContent(10, expired ? ExpiredIconSvg : NearExpiryIconSvg);
        builder.CloseElement();

        // 标题
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "expiry-alert-title");
        builder.AddMarkupContent(13, expired ? "<span>药品已过期!</span>" : "<span>近效期药品提醒</span>");
        builder.CloseElement();

        // 商品名
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "expiry-alert-product");
        // GoodName goes through AddContent, so it is rendered as text, not markup.
        builder.AddContent(16, GoodName);
        builder.CloseElement();

        // 批号 / 有效期 / 剩余天数
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "expiry-alert-details");
        builder.AddContent(19, RenderDetailRow("批号", "expiry-detail-value", BatchNo));
        builder.AddContent(20, RenderDetailRow("有效期至", "expiry-detail-value expiry-date", UsefulDate.ToString("yyyy-MM-dd")));
        // Example: a UsefulDate ten days ahead gives DaysLeft 10, class days-critical and text 10
        // 天; three days past gives -3, days-expired and 已过期 3 天.
        builder.AddContent(21, RenderDetailRow("剩余天数", "expiry-detail-value " + DaysClass, DaysText));
        builder.CloseElement();

        // 操作按钮
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "expiry-alert-actions");
        // Expired batches get only the cancel action, which reports false, so the sale cannot be
        // confirmed from this dialog.
        if (expired)
        {
            builder.AddContent(24, RenderActionButton("pos-btn pos-btn-lg expiry-btn-cancel", OnCancelClick, "禁止销售 — 已过期药品不得售出"));
        }
        else
        {
            builder.AddContent(25, RenderActionButton("pos-btn pos-btn-lg expiry-btn-confirm", OnConfirmClick, "确认添加 (近效期)"));
            builder.AddContent(26, RenderActionButton("pos-btn pos-btn-lg expiry-btn-cancel", OnCancelClick, "取消"));
        }
        builder.CloseElement();

        if (!expired)
        {
            // The GSP note appears only for the near-expiry case, below the two buttons.
            builder.AddMarkupContent(27, "<div class=\"expiry-alert-gsp\">GSP 提示: 近效期药品销售需关注批号管理，优先销售近效期商品 (FEFO)</div>");
        }

        builder.CloseElement(); // expiry-alert-card
        builder.CloseElement(); // expiry-alert-overlay
    }

    /// <summary>
    /// Label and value sit in separate spans; the caller supplies the value's classes, which carry
    /// the day-count color.
    /// </summary>
    private RenderFragment RenderDetailRow(string label, string valueClass, string value) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "expiry-detail-row");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "expiry-detail-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", valueClass);
        builder.AddContent(8, value);
        builder.CloseElement();

        builder.CloseElement(); // expiry-detail-row
    };

    private RenderFragment RenderActionButton(string cssClass, Func<Task> onClick, string text) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        // Each button's handler goes through an EventCallback bound to this component, which asks
        // for a re-render after the click; ShouldRender then suppresses the redraw unless a
        // watched parameter changed.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(3, text);
        builder.CloseElement();
    };

    /// <summary>剩余天数的样式</summary>
    private string DaysClass => DaysLeft <= 0 ? "days-expired"
        : DaysLeft <= 30 ? "days-critical" : "days-warning";

    /// <summary>剩余天数的文字（已过期时显示过期天数）</summary>
    private string DaysText => DaysLeft <= 0
        ? $"已过期 {Math.Abs(DaysLeft)} 天"
        : $"{DaysLeft} 天";

    /// <summary>
    /// UsefulDate is part of the comparison, so a new date for the same name and batch redraws.
    /// The clock is absent, so the day count only advances when another watched value
    /// changes.
    /// </summary>
    protected override bool ShouldRender()
    {
        // A true result overwrites the snapshots, so it fires once per change; OnResult is not
        // compared, so a new callback alone never redraws.
        var changed = _snapVisible != Visible
            || _snapGoodName != GoodName
            || _snapBatchNo != BatchNo
            || _snapUsefulDate != UsefulDate;
        if (changed)
        {
            _snapVisible = Visible;
            _snapGoodName = GoodName;
            _snapBatchNo = BatchNo;
            _snapUsefulDate = UsefulDate;
        }
        return changed;
    }

    /// <summary>
    /// 警告级别
    ///   expired   ≤ 0 天 → 已过期（禁止销售）
    ///   critical  ≤ 30 天 → 近效期
    ///   warning   其他    → 不应弹出，保险分支
    /// </summary>
    private string AlertLevel
    {
        get
        {
            // Reads DaysLeft once so both comparisons use the same day count.
            var days = DaysLeft;
            if (days <= 0) return "expired";
            if (days <= 30) return "critical";
            return "warning";
        }
    }

    /// <summary>剩余天数（今日 00:00 与 UsefulDate 00:00 的差值，时分秒归零）</summary>
    private int DaysLeft => (UsefulDate.Date - DateTime.Now.Date).Days;

    private async Task OnConfirmClick()
    {
        // Without a bound handler the click does nothing; the dialog stays open because Visible
        // belongs to the parent.
        if (OnResult.HasDelegate) await OnResult.InvokeAsync(true);
    }

    private async Task OnCancelClick()
    {
        // Reports false both for the plain cancel button and for the expired batch's sole button.
        if (OnResult.HasDelegate) await OnResult.InvokeAsync(false);
    }
}
