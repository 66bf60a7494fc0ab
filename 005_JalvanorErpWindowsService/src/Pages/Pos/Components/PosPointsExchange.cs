/*
 * Renders a points-exchange drawer for the point-of-sale page as a Blazor component built by hand
 * with RenderTreeBuilder, taking the cashier through picking a member, picking a plan, choosing a
 * count and submitting. BuildRenderTree decides which step to draw from CurrentMember,
 * SelectedPlan and Submitted, and the event handlers change those fields. After each handler,
 * ShouldRender compares the state with its snapshot fields and re-renders only on a change.
 * OnParametersSetAsync loads plans when the drawer is visible and wipes all state when it is
 * hidden. Submission calls MemberDal on a thread-pool task to either convert points to balance or
 * write a negative points record, then updates the local member and reports it to the parent
 * through OnMemberChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 积分兑换抽屉。
///
/// 流程：
/// ① 选会员（按手机号 / 卡号 / 姓名搜索）
/// ② 选方案（列出可用方案，不足积分的方案置灰）
/// ③ 输入兑换次数 + 实时积分预览 → 提交
///
/// 兑换规则：
/// - 不联动销售单 / 库存（兑换出商品后由店员手工出库）
/// - 余额型方案直接加余额
/// - 商品 / 物品型方案只扣积分 + 记录积分流水
/// </summary>
public class PosPointsExchange : ComponentBase
{
    /// <summary>
    /// Injected services: SystemContext supplies the setting that decides whether a member password
    /// is asked for, CurrentUser fills the operator fields of each exchange, and MemberDal does the
    /// plan lookup, the member search and the points changes.
    /// </summary>
    [Inject] private ISystemContext SystemContext { get; set; } = default!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private MemberDal MemberDal { get; set; } = default!;

    /// <summary>
    /// When false, BuildRenderTree draws nothing and OnParametersSetAsync clears all working state,
    /// so each opening of the drawer starts from an empty form.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    /// <summary>初始会员（收银员可能已选过,复用）</summary>
    [Parameter] public MemberDto? Member { get; set; }
    /// <summary>
    /// Invoked after a successful exchange with the same member object whose points, and balance
    /// for balance plans, were updated locally.
    /// </summary>
    [Parameter] public EventCallback<MemberDto?> OnMemberChanged { get; set; }
    /// <summary>
    /// Raised by OnCloseClick from the header and footer buttons; this component never changes
    /// Visible itself.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// The member the exchange is for. It is seeded from Member while empty and visible, replaced
    /// by search picks, and cleared by switching member. Its CurrIntegral drives affordability,
    /// MaxExchangeTimes and the preview.
    /// </summary>
    private MemberDto? CurrentMember;
    /// <summary>
    /// Search box text. It is written on every input event and trimmed only when a search runs.
    /// </summary>
    private string vMemberKeyword = string.Empty;
    private bool MemberSearching;
    /// <summary>
    /// Set once a search has started, so the no-match message appears only after a real search and
    /// not on a fresh form. It is cleared again when a member is picked.
    /// </summary>
    private bool MemberSearchAttempted;
    private List<MemberDto> MemberSearchResults = new();

    private bool LoadingPlans;
    /// <summary>
    /// Plans inside their time window that cost more than zero points, sorted by cost ascending.
    /// LoadPlansAsync fills this list.
    /// </summary>
    private List<MemberIntegralPlanDto> Plans = new();

    private MemberIntegralPlanDto? SelectedPlan;
    /// <summary>
    /// Number of exchanges. SetExchangeTimes keeps it between 1 and MaxExchangeTimes, and picking
    /// or resetting a plan or switching member puts it back to 1.
    /// </summary>
    private int vExchangeTimes = 1;

    private bool Submitting;
    /// <summary>
    /// Becomes true only after the server call succeeds. It shows the success block, hides the
    /// confirm and switch-member buttons, and makes SubmitExchangeAsync refuse a second run.
    /// </summary>
    private bool Submitted;
    private string SuccessMessage = string.Empty;
    private string ErrorMessage = string.Empty;

    // 会员密码确认
    private bool ShowMemberPwdModal;
    /// <summary>
    /// Text shown inside the password modal after a wrong password. It is reset whenever the modal
    /// is opened, confirmed or cancelled.
    /// </summary>
    private string MemberPwdError = string.Empty;

    // ===== 界面 =====
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted while hidden, including the password modal below, so the modal can
        // only be open while the drawer is.
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-overlay");
        builder.AddAttribute(2, "role", "presentation");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pie-panel pos-animate-slide-in");
        // Stops click events inside the panel from bubbling up to the overlay element around it.
        builder.AddEventStopPropagationAttribute(5, "onclick", true);
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", "true");
        builder.AddAttribute(8, "aria-label", "积分兑换");

        // Each helper is wrapped in a region so it can number its own sequence values from 0
        // without clashing with the numbers used here.
        builder.OpenRegion(9);
        RenderHeader(builder);
        builder.CloseRegion();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pie-body");

        // The success block is drawn in addition to the member card and the selected plan, not
        // instead of them, so both stay on screen with their figures after a submit.
        if (Submitted)
        {
            builder.OpenRegion(12);
            RenderSuccess(builder);
            builder.CloseRegion();
        }

        // The step shown follows from state: with no member the search step is drawn, with a
        // member but no plan the plan grid, and with both the count and preview step.
        if (CurrentMember == null)
        {
            builder.OpenRegion(13);
            RenderMemberSearch(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(14);
            RenderMemberCard(builder, CurrentMember);
            builder.CloseRegion();

            if (SelectedPlan == null)
            {
                builder.OpenRegion(15);
                RenderPlanPicker(builder, CurrentMember);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(16);
                RenderSelectedPlan(builder, CurrentMember, SelectedPlan);
                builder.CloseRegion();
            }
        }

        // One shared error line serves all steps and sits after the step content inside the body.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "pie-error");
            builder.AddContent(19, ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenRegion(20);
        RenderFooter(builder);
        builder.CloseRegion();

        builder.CloseElement();
        builder.CloseElement();

        // The password modal sits outside the panel and stays in the tree while the drawer is
        // visible. ShowMemberPwdModal alone decides whether it shows, and its callbacks return to
        // OnMemberPwdConfirm and OnMemberPwdCancel.
        builder.OpenComponent<PosMemberPasswordModal>(21);
        builder.AddAttribute(22, "Visible", ShowMemberPwdModal);
        builder.AddAttribute(23, "MemberName", CurrentMember?.MemberName ?? string.Empty);
        builder.AddAttribute(24, "ErrorText", MemberPwdError);
        builder.AddAttribute(25, "OnConfirm", EventCallback.Factory.Create<string>(this, OnMemberPwdConfirm));
        builder.AddAttribute(26, "OnCancel", EventCallback.Factory.Create(this, OnMemberPwdCancel));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-header");
        builder.AddMarkupContent(2,
            "<h3 class=\"pie-title\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#d4a015\" stroke-width=\"2\" aria-hidden=\"true\">"
            + "<polygon points=\"12 2 15.09 8.26 22 9.27 17 14.14 18.18 21.02 12 17.77 5.82 21.02 7 14.14 2 9.27 8.91 8.26 12 2\"></polygon></svg>"
            + " 积分兑换</h3>");

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "pie-close");
        // The close button goes through OnCloseClick, which ignores the click while a submit is
        // running.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(6, "aria-label", "关闭");
        builder.AddMarkupContent(7,
            "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">"
            + "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderSuccess(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-success pos-animate-in");
        builder.AddMarkupContent(2,
            "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\">"
            + "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle><polyline points=\"8 12 11 15 16 9\"></polyline></svg>");
        builder.OpenElement(3, "div");
        builder.AddMarkupContent(4, "<strong>兑换成功</strong>");
        builder.OpenElement(5, "span");
        // SubmitExchangeAsync sets SuccessMessage together with Submitted, so the text is filled
        // whenever this block is drawn.
        builder.AddContent(6, SuccessMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMemberSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-section");
        builder.AddMarkupContent(2, "<div class=\"pie-section-title\">① 请先选择会员</div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pie-member-search-row");

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "class", "pos-input pos-input-lg pie-member-input");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "placeholder", "手机号 / 卡号 / 姓名，按回车搜索");
        builder.AddAttribute(9, "value", vMemberKeyword);
        // Only copies the text into the field; a search starts from Enter in OnMemberKeyDown or
        // from the button.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => vMemberKeyword = e.Value?.ToString() ?? string.Empty));
        builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnMemberKeyDown));
        builder.AddAttribute(12, "autocomplete", "new-password");
        builder.CloseElement();

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "pos-btn pos-btn-primary");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMemberSearchClick));
        // Disabled during a search so a second click cannot start an overlapping lookup.
        builder.AddAttribute(16, "disabled", MemberSearching);
        builder.AddContent(17, MemberSearching ? "查询中..." : "查找");
        builder.CloseElement();

        builder.CloseElement();

        // Results or the empty message appear only after a search has finished; while one runs,
        // neither is drawn.
        if (MemberSearchAttempted && !MemberSearching)
        {
            if (MemberSearchResults.Count == 0)
            {
                builder.AddMarkupContent(18, "<div class=\"pie-empty\">未找到匹配会员，请确认手机号 / 卡号 / 姓名</div>");
            }
            else
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "pie-member-list");
                // A single match never reaches this list, because OnMemberSearchClick picks it at
                // once and clears the results. The list therefore only shows two or more matches.
                foreach (var m in MemberSearchResults)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "pie-member-row");
                    // The lambda captures the foreach variable, which C# makes fresh for each
                    // iteration, so each row picks its own member.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPickMemberClick(m)));

                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "pie-member-row-name");
                    builder.AddContent(26, m.MemberName);
                    if (!string.IsNullOrEmpty(m.Phone))
                    {
                        builder.OpenElement(27, "span");
                        builder.AddAttribute(28, "class", "pie-member-phone");
                        builder.AddContent(29, m.Phone);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "pie-member-row-meta");

                    builder.OpenElement(32, "span");
                    builder.AddMarkupContent(33, "卡号 ");
                    builder.AddContent(34, m.MemberCode);
                    builder.CloseElement();

                    builder.OpenElement(35, "span");
                    builder.AddMarkupContent(36, "积分 ");
                    builder.OpenElement(37, "strong");
                    // N0 formats with group separators and no decimals; for example, 12345.6 shows
                    // as 12,346 in an English culture.
                    builder.AddContent(38, m.CurrIntegral.ToString("N0"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(39, "span");
                    builder.AddMarkupContent(40, "余额 ¥");
                    builder.AddContent(41, m.Balance.ToString("N2"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    private void RenderMemberCard(RenderTreeBuilder builder, MemberDto member)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-member-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pie-member-info");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "pie-member-name");
        builder.AddContent(6, member.MemberName);
        builder.CloseElement();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "pie-member-phone-inline");
        builder.AddContent(9, string.IsNullOrEmpty(member.Phone) ? "-" : member.Phone);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pie-member-stats");

        builder.OpenElement(12, "span");
        builder.AddMarkupContent(13, "可用积分 ");
        builder.OpenElement(14, "strong");
        builder.AddAttribute(15, "class", "pie-points");
        builder.AddContent(16, member.CurrIntegral.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "span");
        builder.AddMarkupContent(18, "余额 ¥");
        builder.AddContent(19, member.Balance.ToString("N2"));
        builder.CloseElement();

        // Switching member is hidden after a successful submit, leaving only the close button.
        if (!Submitted)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "pie-text-btn");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchMemberClick));
            builder.AddMarkupContent(23, "切换会员");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderPlanPicker(RenderTreeBuilder builder, MemberDto member)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-section");
        builder.AddMarkupContent(2, "<div class=\"pie-section-title\">② 选择兑换方案</div>");

        // Loading is checked before emptiness, so the empty hint is not flashed while the request
        // runs.
        if (LoadingPlans)
        {
            builder.AddMarkupContent(3, "<div class=\"pie-loading\">加载方案中...</div>");
        }
        else if (Plans.Count == 0)
        {
            builder.AddMarkupContent(4,
                "<div class=\"pie-empty\"><span>暂无可用兑换方案</span>"
                + "<small>请在管理端「会员资料 → 积分方案」中创建方案</small></div>");
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pie-plan-grid");
            foreach (var plan in Plans)
            {
                // IntegralQty is a float and is cast to decimal to compare with the member's
                // points. For example, 280 points against a 300-point plan gives false and greys
                // the card.
                var affordable = member.CurrIntegral >= (decimal)plan.IntegralQty;

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "pie-plan-card " + (affordable ? "" : "disabled"));
                // Unaffordable cards keep their click handler. OnPickPlanClick repeats the check
                // and only sets an error instead of selecting the plan.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPickPlanClick(plan)));

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "pie-plan-mode " + GetModeClass(plan.PrizeMode));
                builder.AddContent(12, GetModeLabel(plan.PrizeMode));
                builder.CloseElement();

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "pie-plan-name");
                builder.AddContent(15, plan.PlanName);
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "pie-plan-prize");
                builder.AddContent(18, GetPlanPrizeDesc(plan));
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "pie-plan-cost");
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "pie-plan-cost-num");
                builder.AddContent(23, plan.IntegralQty.ToString("N0"));
                builder.CloseElement();
                builder.AddMarkupContent(24, "<span class=\"pie-plan-cost-unit\">积分 / 次</span>");
                builder.CloseElement();

                if (!affordable)
                {
                    builder.AddMarkupContent(25, "<div class=\"pie-plan-warn\">积分不足</div>");
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSelectedPlan(RenderTreeBuilder builder, MemberDto member, MemberIntegralPlanDto plan)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pie-section-title-row");
        builder.AddMarkupContent(4, "<span class=\"pie-section-title\">③ 已选方案</span>");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "pie-text-btn");
        // Going back to the plan grid resets the count to 1 and clears the error.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetPlanClick));
        builder.AddMarkupContent(8, "← 重选方案");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pie-plan-selected");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pie-plan-selected-head");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "pie-plan-mode " + GetModeClass(plan.PrizeMode));
        builder.AddContent(15, GetModeLabel(plan.PrizeMode));
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "pie-plan-selected-name");
        builder.AddContent(18, plan.PlanName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "pie-plan-selected-desc");
        builder.AddContent(21, GetPlanPrizeDesc(plan));
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pie-plan-selected-cost");
        builder.AddMarkupContent(24, "每次兑换需要 ");
        builder.OpenElement(25, "strong");
        builder.AddContent(26, plan.IntegralQty.ToString("N0"));
        builder.CloseElement();
        builder.AddMarkupContent(27, " 积分");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // 兑换次数 + 预览
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "pie-section");
        builder.AddMarkupContent(30, "<div class=\"pie-section-title\">④ 兑换次数</div>");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "pie-qty-row");

        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "class", "pie-qty-step");
        // The minus button passes the count minus one through SetExchangeTimes, which never lets
        // it fall below 1. The button is also disabled at 1.
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetExchangeTimes(vExchangeTimes - 1)));
        builder.AddAttribute(36, "disabled", vExchangeTimes <= 1);
        builder.AddMarkupContent(37, "−");
        builder.CloseElement();

        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "class", "pos-input pos-input-lg pie-qty-input");
        builder.AddAttribute(40, "type", "number");
        builder.AddAttribute(41, "min", "1");
        // The max attribute gives the browser spinner its limit. Typed values are clamped again
        // through OnExchangeTimesInput and SetExchangeTimes.
        builder.AddAttribute(42, "max", MaxExchangeTimes);
        builder.AddAttribute(43, "value", vExchangeTimes);
        builder.AddAttribute(44, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnExchangeTimesInput));
        builder.AddAttribute(45, "autocomplete", "new-password");
        builder.CloseElement();

        builder.AddMarkupContent(46, "<span class=\"pie-qty-unit\">次</span>");

        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "class", "pie-qty-step");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetExchangeTimes(vExchangeTimes + 1)));
        // Disabled once the count reaches the most the member can afford; for example, 950 points
        // and a 300-point plan give 3.
        builder.AddAttribute(50, "disabled", vExchangeTimes >= MaxExchangeTimes);
        builder.AddContent(51, "+");
        builder.CloseElement();

        // The quick maximum button appears only when more than one exchange is possible.
        if (MaxExchangeTimes > 1)
        {
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "class", "pie-qty-quick");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetExchangeTimes(MaxExchangeTimes)));
            builder.AddMarkupContent(55, "最多 ");
            builder.AddContent(56, MaxExchangeTimes);
            builder.AddMarkupContent(57, " 次");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "pie-summary");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "pie-summary-row");
        builder.AddMarkupContent(62, "<span>当前可用积分</span>");
        builder.OpenElement(63, "strong");
        builder.AddContent(64, member.CurrIntegral.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "pie-summary-row");
        builder.AddMarkupContent(67, "<span>本次消耗积分</span>");
        builder.OpenElement(68, "strong");
        builder.AddAttribute(69, "class", "pie-summary-cost");
        builder.AddContent(70, "-");
        // Cost and remaining points come from the TotalIntegralCost and RemainingIntegral
        // properties, so they follow every change of count at the next render.
        builder.AddContent(71, TotalIntegralCost.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "pie-summary-row pie-summary-after");
        builder.AddMarkupContent(74, "<span>兑换后剩余</span>");
        builder.OpenElement(75, "strong");
        builder.AddContent(76, RemainingIntegral.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        // Balance plans preview the added balance; every other mode previews the item and amount
        // instead.
        if (plan.PrizeMode == IntegralPrizeMode.余额)
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "pie-summary-row pie-summary-gain");
            builder.AddMarkupContent(79, "<span>增加余额</span>");
            builder.OpenElement(80, "strong");
            builder.AddAttribute(81, "class", "pie-summary-amount");
            builder.AddMarkupContent(82, "+¥");
            builder.AddContent(83, TotalBlanceGain.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "pie-summary-row pie-summary-gain");
            builder.AddMarkupContent(86, "<span>顾客获得</span>");
            builder.OpenElement(87, "strong");
            // Goods plans name GoodName, while item plans and any other mode use PrizeName. The
            // amount is the count times the plan's per-exchange Quantity; for example, 3 × 2 gives
            // 6.
            builder.AddContent(88, plan.PrizeMode == IntegralPrizeMode.商品 ? plan.GoodName : plan.PrizeName);
            builder.AddMarkupContent(89, " × ");
            builder.AddContent(90, vExchangeTimes * plan.Quantity);
            builder.AddContent(91, " ");
            builder.AddContent(92, string.IsNullOrEmpty(plan.Unit) ? "" : plan.Unit);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The delivery reminder is shown for every non-balance plan, since those submits only
        // deduct points.
        if (plan.PrizeMode != IntegralPrizeMode.余额)
        {
            builder.AddMarkupContent(93,
                "<div class=\"pie-hint-card\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" aria-hidden=\"true\">"
                + "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle><line x1=\"12\" y1=\"16\" x2=\"12\" y2=\"12\"></line><line x1=\"12\" y1=\"8\" x2=\"12.01\" y2=\"8\"></line></svg>"
                + "<span>请确认实物已交付顾客后再点提交。本次仅扣减积分，不联动销售单与库存。</span></div>");
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pie-footer");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "pos-btn pos-btn-ghost pos-btn-lg");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        // Cancel is disabled while submitting, and its label changes to close once the exchange
        // has succeeded.
        builder.AddAttribute(5, "disabled", Submitting);
        builder.AddContent(6, Submitted ? "关闭" : "取消");
        builder.CloseElement();

        // The confirm button exists only when both a member and a plan are chosen and no exchange
        // has succeeded yet. CanSubmit also disables it when the count or the points do not fit.
        if (CurrentMember != null && SelectedPlan != null && !Submitted)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "pos-btn pos-btn-green pos-btn-lg pie-confirm");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClick));
            builder.AddAttribute(10, "disabled", !CanSubmit || Submitting);
            if (Submitting)
            {
                builder.AddMarkupContent(11, "<span>兑换中...</span>");
            }
            else
            {
                builder.OpenElement(12, "span");
                builder.AddMarkupContent(13, "确认兑换 (扣 ");
                builder.AddContent(14, TotalIntegralCost.ToString("N0"));
                builder.AddMarkupContent(15, " 积分)");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter update from the parent, not only when Visible changes, so each
        // branch must stay harmless when repeated.
        if (Visible)
        {
            // The parent's Member is adopted only while no member is chosen, so a later change of
            // the parameter does not replace a member picked inside the drawer.
            if (CurrentMember == null && Member != null) CurrentMember = Member;
            // Plans load only while the list is empty and no load is running. An empty result
            // therefore triggers another load on the next parameter update while the drawer is
            // visible.
            if (Plans.Count == 0 && !LoadingPlans) await LoadPlansAsync();
        }
        else
        {
            // Hiding clears everything, Plans included, so the next opening reloads plans and
            // starts again from member selection.
            ResetAll();
        }
    }

    private void ResetAll()
    {
        CurrentMember = null;
        vMemberKeyword = string.Empty;
        MemberSearching = false;
        MemberSearchAttempted = false;
        MemberSearchResults = new List<MemberDto>();
        Plans = new List<MemberIntegralPlanDto>();
        SelectedPlan = null;
        vExchangeTimes = 1;
        Submitting = false;
        Submitted = false;
        SuccessMessage = string.Empty;
        ErrorMessage = string.Empty;
        ShowMemberPwdModal = false;
        MemberPwdError = string.Empty;
    }

    private async Task LoadPlansAsync()
    {
        LoadingPlans = true;
        // StateHasChanged here lets the loading text render before the awaited call returns.
        StateHasChanged();
        try
        {
            var param = new MemberIntegralPlanListParam
            {
                PageIndex = 1,
                PageSize = 200
            };
            // The DAL call is synchronous, so it runs on a thread-pool task to keep the UI thread
            // free. Only the first page of up to 200 plans is requested.
            var result = await Task.Run(() => MemberDal.GetIntegralPlanListPaged(param));

            var now = DateTime.Now;
            // A start or end time equal to DateTime.MinValue counts as no limit on that side. For
            // example, a plan with start MinValue and an end before now is dropped, as is any plan
            // costing zero points or less. A null result or null Values gives an empty list.
            Plans = result?.Values?
                .Where(p => p.PrizeStartTime == DateTime.MinValue || p.PrizeStartTime <= now)
                .Where(p => p.PrizeEndTime == DateTime.MinValue || p.PrizeEndTime >= now)
                .Where(p => p.IntegralQty > 0f)
                .OrderBy(p => p.IntegralQty)
                .ToList() ?? new List<MemberIntegralPlanDto>();
        }
        catch (Exception ex)
        {
            // A load failure leaves an empty plan list and shows the message in the shared error
            // line.
            ErrorMessage = "加载方案失败: " + ex.Message;
            Plans = new List<MemberIntegralPlanDto>();
        }
        finally
        {
            // Runs on success and failure alike, so the loading flag is always cleared and the
            // outcome is rendered.
            LoadingPlans = false;
            StateHasChanged();
        }
    }

    // ===== 会员搜索 =====
    private async Task OnMemberKeyDown(KeyboardEventArgs e)
    {
        // Only the Enter key triggers a search; other keys do nothing.
        if (e.Key == "Enter") await OnMemberSearchClick();
    }

    private async Task OnMemberSearchClick()
    {
        // The keyword is trimmed, so whitespace-only input counts as empty and gets an error
        // without calling the server.
        var kw = (vMemberKeyword ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(kw))
        {
            ErrorMessage = "请输入手机号/卡号/姓名";
            return;
        }

        ErrorMessage = string.Empty;
        // MemberSearchAttempted is set before the call, but the results area stays hidden until
        // the finally block sets MemberSearching back to false.
        MemberSearching = true;
        MemberSearchAttempted = true;
        StateHasChanged();

        try
        {
            // Runs the synchronous search off the UI thread. A null list becomes empty, which
            // shows the no-match message.
            var list = await Task.Run(() => MemberDal.PosQuickSearchMember(kw));
            MemberSearchResults = list ?? new List<MemberDto>();

            // Exactly one match is picked at once, which clears the results and the keyword. The
            // finally block still runs afterwards.
            if (MemberSearchResults.Count == 1)
            {
                OnPickMemberClick(MemberSearchResults[0]);
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = "查找失败: " + ex.Message;
        }
        finally
        {
            // Always cleared, even after an exception, so the search button is enabled again.
            MemberSearching = false;
            StateHasChanged();
        }
    }

    private void OnPickMemberClick(MemberDto m)
    {
        // Choosing a member clears the search state. SelectedPlan is already null in the search
        // step, because switching member and ResetAll clear it together with the member.
        CurrentMember = m;
        MemberSearchResults = new List<MemberDto>();
        vMemberKeyword = string.Empty;
        MemberSearchAttempted = false;
        ErrorMessage = string.Empty;
    }

    private void OnSwitchMemberClick()
    {
        // Clears the plan and count along with the member, because affordability and the maximum
        // count depend on the member's points.
        CurrentMember = null;
        SelectedPlan = null;
        vExchangeTimes = 1;
        ErrorMessage = string.Empty;
    }

    // ===== 方案选择 =====
    private void OnPickPlanClick(MemberIntegralPlanDto p)
    {
        // Guards against a stale click after the member was cleared.
        if (CurrentMember == null) return;
        // Uses the same cast comparison as the grid's affordable flag. An unaffordable pick shows
        // an error and keeps the grid on screen.
        if (CurrentMember.CurrIntegral < (decimal)p.IntegralQty)
        {
            ErrorMessage = "该会员积分不足";
            return;
        }
        SelectedPlan = p;
        vExchangeTimes = 1;
        ErrorMessage = string.Empty;
    }

    private void OnResetPlanClick()
    {
        SelectedPlan = null;
        vExchangeTimes = 1;
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// 计算合计消耗积分（每次方案消耗 IntegralQty × 次数）
    /// </summary>
    private decimal TotalIntegralCost
    {
        get
        {
            if (SelectedPlan == null) return 0m;
            // Count times the per-exchange cost; for example, 3 × 300 gives 900 points. Without a
            // plan the result is 0.
            return vExchangeTimes * (decimal)SelectedPlan.IntegralQty;
        }
    }

    /// <summary>
    /// 兑换后剩余积分
    /// </summary>
    private decimal RemainingIntegral
    {
        get
        {
            if (CurrentMember == null) return 0m;
            // Member points minus the total cost; for example, 1,000 − 900 gives 100.
            return CurrentMember.CurrIntegral - TotalIntegralCost;
        }
    }

    /// <summary>
    /// 兑换增加余额（仅余额型方案）
    /// </summary>
    private decimal TotalBlanceGain =>
        SelectedPlan == null ? 0m : vExchangeTimes * SelectedPlan.BlanceAmount;

    /// <summary>
    /// 最大可兑换次数（基于当前积分 / 方案消耗）
    /// </summary>
    private int MaxExchangeTimes
    {
        get
        {
            // Falls back to 1 when there is no member, no plan or a cost that is not positive,
            // which also keeps the division below from dividing by zero.
            if (CurrentMember == null || SelectedPlan == null || SelectedPlan.IntegralQty <= 0f) return 1;
            // The int cast truncates: 950 / 300 is 3.16 and gives 3. If the member holds fewer
            // points than one exchange costs, n is 0 and Math.Max lifts it to 1, leaving
            // CanSubmit's cost check to block that case.
            var n = (int)(CurrentMember.CurrIntegral / (decimal)SelectedPlan.IntegralQty);
            return Math.Max(1, n);
        }
    }

    private void OnExchangeTimesInput(ChangeEventArgs e)
    {
        // Input that is empty or not an integer is ignored, leaving the previous count in place.
        if (int.TryParse(e.Value?.ToString(), out var n))
            SetExchangeTimes(n);
    }

    private void SetExchangeTimes(int n)
    {
        // Clamps into the range 1 to MaxExchangeTimes. With a maximum of 3, an input of 10 becomes
        // 3, and 0 or −5 become 1.
        vExchangeTimes = Math.Max(1, Math.Min(n, MaxExchangeTimes));
    }

    private bool CanSubmit
    {
        get
        {
            // Every condition must hold: a member and a plan are chosen, the count lies within 1
            // to MaxExchangeTimes, and the total cost is not above current points. OnSubmitClick
            // and SubmitExchangeAsync both check it again, so the disabled button is not the only
            // gate.
            return CurrentMember != null
                && SelectedPlan != null
                && vExchangeTimes >= 1
                && vExchangeTimes <= MaxExchangeTimes
                && TotalIntegralCost <= CurrentMember.CurrIntegral;
        }
    }

    // ===== 提交 =====
    private bool RequiresMemberPassword(MemberDto? member)
    {
        bool vip;
        // Any exception while reading the setting is treated as the check being off.
        try { vip = SystemContext?.Settings?.IsCheckVip == true; } catch { vip = false; }
        // A password is asked for only when the setting is on and the member has a non-blank
        // stored password.
        return vip && member != null && !string.IsNullOrWhiteSpace(member.PassWord);
    }

    private async Task OnMemberPwdConfirm(string password)
    {
        // With no member, the modal just closes without submitting.
        if (CurrentMember == null) { ShowMemberPwdModal = false; return; }
        // Compares the typed text with the member's stored PassWord using ordinal, case-sensitive
        // equality. On a mismatch the modal stays open and shows the error.
        if (!string.Equals(password, CurrentMember.PassWord))
        {
            MemberPwdError = "会员密码错误";
            return;
        }
        ShowMemberPwdModal = false;
        MemberPwdError = string.Empty;
        // The modal is closed before the exchange runs, and SubmitExchangeAsync repeats all of its
        // own checks.
        await SubmitExchangeAsync();
    }

    private void OnMemberPwdCancel()
    {
        ShowMemberPwdModal = false;
        MemberPwdError = string.Empty;
    }

    private async Task OnSubmitClick()
    {
        // Re-checks CanSubmit, then either opens the password modal and stops, leaving
        // OnMemberPwdConfirm to continue, or submits at once.
        if (!CanSubmit) return;
        if (CurrentMember == null || SelectedPlan == null) return;

        if (RequiresMemberPassword(CurrentMember))
        {
            MemberPwdError = string.Empty;
            ShowMemberPwdModal = true;
            return;
        }

        await SubmitExchangeAsync();
    }

    private async Task SubmitExchangeAsync()
    {
        // These guards stop a second submit while one is running or after success, including a
        // submit reached through the password modal.
        if (!CanSubmit || Submitting || Submitted) return;
        if (CurrentMember == null || SelectedPlan == null) return;

        ErrorMessage = string.Empty;
        Submitting = true;
        StateHasChanged();

        try
        {
            // cost, before and after are fixed before the server call and are used both for the
            // request and for the local update afterwards. For example, 2 exchanges of a 300-point
            // plan on 1,000 points give cost 600, before 1,000 and after 400.
            var cost = TotalIntegralCost;
            var before = CurrentMember.CurrIntegral;
            var after = before - cost;

            // ① 余额型：积分按次数兑换为余额
            if (SelectedPlan.PrizeMode == IntegralPrizeMode.余额 && SelectedPlan.BlanceAmount > 0)
            {
                // Only balance-mode plans with a positive BlanceAmount reach this branch; any
                // other balance plan falls through to the points-only branch below. For example, a
                // BlanceAmount of 10 with 2 exchanges adds 20.
                var gain = TotalBlanceGain;   // = vExchangeTimes × plan.BlanceAmount

                // A single call carries both the points cost and the balance gain, along with the
                // plan name, the count and the operator taken from CurrentUser.
                var exchangeParam = new ExchangeIntegralToBalanceParam
                {
                    MemberId = CurrentMember.Id,
                    IntegralCost = cost,
                    BalanceGain = gain,
                    PlanName = SelectedPlan.PlanName ?? string.Empty,
                    ExchangeTimes = vExchangeTimes,
                    OperatorId = CurrentUser.UserCode ?? string.Empty,
                    OperatorName = CurrentUser.UserName ?? string.Empty
                };

                // A false result stops here with an error. The local member is untouched,
                // Submitted stays false, and the finally block re-enables the buttons so the
                // cashier can retry.
                var okExchange = await Task.Run(() => MemberDal.ExchangeIntegralToBalance(exchangeParam));
                if (!okExchange)
                {
                    ErrorMessage = "兑换失败，请重试";
                    return;
                }

                // 同步本地会员数据，便于界面显示
                CurrentMember.CurrIntegral = after;
                // Used points grow by the same amount that current points lose.
                CurrentMember.UsedIntegral += cost;
                CurrentMember.Balance += gain;
            }
            else
            {
                // ② 商品 / 物品型：只扣积分（不增加余额）
                var integralMemo = $"积分兑换：{SelectedPlan.PlanName} × {vExchangeTimes}";

                // The record stores the points before and after with a negative change, for
                // example 1,000 to 400 with a change of −600. It is typed as a member exchange and
                // stamped with the local time.
                var integralRecord = new MemberIntegralRecordDto
                {
                    MemberId = CurrentMember.Id,
                    MemberCode = CurrentMember.MemberCode,
                    MemberName = CurrentMember.MemberName,
                    PreIntegral = before,
                    AfterIntegral = after,
                    ChangeIntegral = -cost,
                    ChangeType = IntegralRecordType.会员兑换,
                    Remark = integralMemo,
                    BusiOrderTime = DateTime.Now,
                    OperatorId = CurrentUser.UserCode ?? string.Empty,
                    OperatorName = CurrentUser.UserName ?? string.Empty
                };

                var integralParam = new CreateMemberIntegralRecordParam { Model = integralRecord };
                // No balance is sent on this path; only this points record is written.
                var okIntegral = await Task.Run(() => MemberDal.ChangeMemberIntegral(integralParam));
                // A failure leaves the local member and Submitted unchanged, so another attempt is
                // possible once the buttons are re-enabled.
                if (!okIntegral)
                {
                    ErrorMessage = "积分扣减失败，请重试";
                    return;
                }

                // The local copy is updated only after the server has accepted the change, which
                // keeps the card and preview in line with what was stored.
                CurrentMember.CurrIntegral = after;
                CurrentMember.UsedIntegral += cost;
            }

            // Submitted is set before the message and the parent callback, so if the callback
            // throws, the drawer still shows its success state along with the error line.
            Submitted = true;
            // The message depends on the plan mode. Goods plans name GoodName and item plans name
            // PrizeName, each with count × Quantity, and an unknown mode states only the cost.
            SuccessMessage = SelectedPlan.PrizeMode switch
            {
                IntegralPrizeMode.余额 => $"扣 {cost:N0} 积分，余额 +¥{TotalBlanceGain:N2}",
                IntegralPrizeMode.商品 => $"扣 {cost:N0} 积分，请准备 {SelectedPlan.GoodName} × {vExchangeTimes * SelectedPlan.Quantity}",
                IntegralPrizeMode.物品 => $"扣 {cost:N0} 积分，请准备 {SelectedPlan.PrizeName} × {vExchangeTimes * SelectedPlan.Quantity}",
                _ => $"扣 {cost:N0} 积分"
            };

            // 通知父级刷新会员
            await OnMemberChanged.InvokeAsync(CurrentMember);
        }
        catch (Exception ex)
        {
            ErrorMessage = "兑换异常: " + ex.Message;
        }
        finally
        {
            // Runs on success, failure and early return alike, so the footer buttons always come
            // back.
            Submitting = false;
            StateHasChanged();
        }
    }

    private async Task OnCloseClick()
    {
        // Closing is ignored while a submit runs, matching the disabled footer button.
        if (Submitting) return;
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Label for the mode badge; unknown modes get a generic label.
    /// </summary>
    private static string GetModeLabel(IntegralPrizeMode mode) => mode switch
    {
        IntegralPrizeMode.商品 => "商品",
        IntegralPrizeMode.余额 => "余额",
        IntegralPrizeMode.物品 => "物品",
        _ => "兑换"
    };

    /// <summary>
    /// CSS class for the mode badge; unknown modes get no extra class.
    /// </summary>
    private static string GetModeClass(IntegralPrizeMode mode) => mode switch
    {
        IntegralPrizeMode.商品 => "mode-goods",
        IntegralPrizeMode.余额 => "mode-blance",
        IntegralPrizeMode.物品 => "mode-other",
        _ => ""
    };

    /// <summary>
    /// One-line prize summary for the plan cards and the selected plan. Goods fall back to GoodCode
    /// when GoodName is empty, balance plans show the amount with two decimals, and unknown modes
    /// show a dash.
    /// </summary>
    private static string GetPlanPrizeDesc(MemberIntegralPlanDto p)
    {
        return p.PrizeMode switch
        {
            IntegralPrizeMode.商品 => $"{(string.IsNullOrEmpty(p.GoodName) ? p.GoodCode : p.GoodName)} × {p.Quantity}{(string.IsNullOrEmpty(p.Unit) ? "" : p.Unit)}",
            IntegralPrizeMode.余额 => $"+¥{p.BlanceAmount:N2} 余额",
            IntegralPrizeMode.物品 => $"{p.PrizeName} × {p.Quantity}{(string.IsNullOrEmpty(p.Unit) ? "" : p.Unit)}",
            _ => "-"
        };
    }

    /// <summary>
    /// Snapshot of the state at the last render; ShouldRender compares these fields with the live
    /// ones.
    /// </summary>
    private bool SnapVisible;
    private string? SnapMemberId;
    private decimal SnapMemberPoints;
    private string SnapMemberKeyword = string.Empty;
    private bool SnapMemberSearching;
    /// <summary>
    /// Both counts start at −1, and a real count is never negative, so the first ShouldRender call
    /// always sees a change.
    /// </summary>
    private int SnapMemberSearchResultsCount = -1;
    private bool SnapLoadingPlans;
    private int SnapPlansCount = -1;
    private Guid? SnapSelectedPlanId;
    private int SnapExchangeTimes;
    private bool SnapSubmitting;
    private bool SnapSubmitted;
    private string SnapError = string.Empty;
    private bool SnapShowMemberPwdModal;
    private string SnapMemberPwdError = string.Empty;

    /// <summary>
    /// Renders only when a tracked field differs from the snapshot, then stores the new values.
    /// Other state, such as SuccessMessage alone or a member's balance, does not cause a render by
    /// itself, so any new field that affects the output needs its own snapshot and comparison here.
    /// </summary>
    protected override bool ShouldRender()
    {
        // The member is tracked by Id and points rather than by reference, so a different object
        // for the same member with equal points does not count as a change.
        var memberId = CurrentMember?.Id.ToString();
        var memberPoints = CurrentMember?.CurrIntegral ?? 0m;
        var planId = SelectedPlan?.Id;
        var changed = SnapVisible != Visible
            || SnapMemberId != memberId
            || SnapMemberPoints != memberPoints
            || SnapMemberKeyword != vMemberKeyword
            || SnapMemberSearching != MemberSearching
            || SnapMemberSearchResultsCount != MemberSearchResults.Count
            || SnapLoadingPlans != LoadingPlans
            || SnapPlansCount != Plans.Count
            || SnapSelectedPlanId != planId
            || SnapExchangeTimes != vExchangeTimes
            || SnapSubmitting != Submitting
            || SnapSubmitted != Submitted
            || SnapError != ErrorMessage
            || SnapShowMemberPwdModal != ShowMemberPwdModal
            || SnapMemberPwdError != MemberPwdError;
        if (changed)
        {
            // The snapshot is refreshed only when a change was found; an unchanged call leaves it
            // as it is.
            SnapVisible = Visible; SnapMemberId = memberId; SnapMemberPoints = memberPoints;
            SnapMemberKeyword = vMemberKeyword; SnapMemberSearching = MemberSearching;
            SnapMemberSearchResultsCount = MemberSearchResults.Count;
            SnapLoadingPlans = LoadingPlans; SnapPlansCount = Plans.Count;
            SnapSelectedPlanId = planId; SnapExchangeTimes = vExchangeTimes;
            SnapSubmitting = Submitting; SnapSubmitted = Submitted;
            SnapError = ErrorMessage; SnapShowMemberPwdModal = ShowMemberPwdModal;
            SnapMemberPwdError = MemberPwdError;
        }
        return changed;
    }
}
