/*
 * Shows a page for adjusting one member's balance and saves the change as a balance record. When
 * the route carries a member id, OnInitializedAsync loads that member once and copies the balance
 * into formModel as the starting point. The mode pills, quick-amount cards and number input all
 * lead into RecalcAmount. RecalcAmount keeps formModel's change amount and resulting balance in
 * step with the chosen mode, and the render tree reads those two values for the preview.
 * OnSaveClick checks for a member, a non-zero change and a remark, asks for confirmation, then
 * sends the record and returns to the member list on success.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

/// <summary>
/// The first route leaves MemberId null, so nothing is loaded. The second route binds MemberId, and
/// the guid constraint means only a well-formed guid matches it.
/// </summary>
[Route("/management/member/reset-balance")]
[Route("/management/member/reset-balance/{MemberId:guid}")]
public class MemberResetBalance : ComponentBase
{
    /// <summary>
    /// Supplies the record and parameter objects that OnSaveClick fills in before calling
    /// MemberDal.
    /// </summary>
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private MemberDal MemberDal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Set from the second route. OnInitializedAsync ignores null and Guid.Empty, so in those cases
    /// member stays null.
    /// </summary>
    [Parameter] public Guid? MemberId { get; set; }

    /// <summary>
    /// Stays null until a load succeeds. While it is null, the main column shows a spinner, the
    /// sidebar info card is hidden and the confirm button is disabled.
    /// </summary>
    private MemberDto member;
    /// <summary>
    /// Holds the values that are sent on save. PreAmt is fixed at load time. TotalAmt and AfterAmt
    /// are rewritten only by RecalcAmount, and in every mode AfterAmt equals PreAmt plus TotalAmt.
    /// </summary>
    private BalanceAdjustForm formModel = new();
    private bool loading = false;
    /// <summary>
    /// 0 adds InputAmount, 1 subtracts it, and 2 sets the balance to InputAmount. Any other value
    /// would leave RecalcAmount doing nothing.
    /// </summary>
    private int AdjustMode = 0;
    /// <summary>
    /// Always a magnitude, never signed. The number input's Min of 0 keeps it non-negative, and the
    /// mode decides which direction it is applied.
    /// </summary>
    private decimal InputAmount = 0;
    /// <summary>
    /// Used only to highlight a quick-amount card. It is null when the typed amount matches none of
    /// QuickAmounts or after a mode switch.
    /// </summary>
    private decimal? SelectedQuickAmt;

    private static readonly decimal[] QuickAmounts = { 50, 100, 200, 500 };
    /// <summary>
    /// Each entry becomes a reason pill. Picking one copies its text into formModel.Remark, and
    /// that text is what the save check looks at.
    /// </summary>
    private static readonly string[] ReasonOptions = { "系统补偿", "活动返利", "纠错调整", "退款退余额", "其他" };
    /// <summary>
    /// Only drives which reason pill is highlighted. Editing the text area afterwards does not
    /// clear it.
    /// </summary>
    private string SelectedReason = "";

    /// <summary>
    /// Mirrors the fields of the balance record that OnSaveClick builds, so saving is a
    /// field-by-field copy.
    /// </summary>
    private class BalanceAdjustForm
    {
        public Guid MemberId { get; set; }
        public string? MemberCode { get; set; } = "";
        public string? MemberName { get; set; } = "";
        public decimal PreAmt { get; set; }
        public decimal TotalAmt { get; set; }
        public decimal AfterAmt { get; set; }
        public string? Remark { get; set; } = "";
    }

    /// <summary>
    /// The render tree is built by hand. Each sequence number is tied to a fixed source position,
    /// and loop bodies reuse the same numbers on every pass, which is how Blazor matches items
    /// between renders. The layout is a top bar with back and confirm buttons, then a body with a
    /// main column and a sidebar.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenElement(2, "div");
            page.AddAttribute(3, "class", "member-op-page");

            // top bar
            page.OpenElement(4, "div");
            page.AddAttribute(5, "class", "member-op-topbar");
            page.OpenElement(6, "div");
            page.AddAttribute(7, "class", "member-op-topbar-inner");
            page.AddMarkupContent(8, "<div class=\"member-op-topbar-left\"><span class=\"member-op-topbar-title\">余额调整</span>\r\n                    <span class=\"member-op-topbar-subtitle\">调整会员账户余额，请谨慎操作</span></div>");
            page.OpenComponent<Space>(9);
            page.AddAttribute(10, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<SpaceItem>(11);
                space.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(13);
                    item.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                    item.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(16, "返回")));
                    item.CloseComponent();
                }));
                space.CloseComponent();
                space.OpenComponent<SpaceItem>(17);
                space.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(19);
                    item.AddAttribute(20, "Danger", true);
                    item.AddAttribute(21, "Type", "primary");
                    // Driven by the loading flag that OnSaveClick raises around the save call.
                    item.AddAttribute(22, "Loading", loading);
                    // Blocks saving until a member has been loaded. OnSaveClick repeats the same
                    // check.
                    item.AddAttribute(23, "Disabled", member == null);
                    item.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    item.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(26, "确认调整")));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }));
            page.CloseComponent();
            page.CloseElement();
            page.CloseElement();

            // body
            page.OpenElement(27, "div");
            page.AddAttribute(28, "class", "member-op-body");
            page.OpenElement(29, "div");
            page.AddAttribute(30, "class", "member-op-centered");
            page.OpenElement(31, "div");
            page.AddAttribute(32, "class", "member-op-layout");

            page.OpenElement(33, "div");
            page.AddAttribute(34, "class", "member-op-main");
            // Only a loaded member shows the balance, mode, amount, preview and reason sections.
            // Otherwise the else branch shows a loading spinner.
            if (member != null)
            {
                // current balance
                page.OpenElement(35, "div");
                page.AddAttribute(36, "class", "member-balance-hero");
                page.AddMarkupContent(37, "<div class=\"member-balance-hero-label\">当前余额</div>");
                page.OpenElement(38, "div");
                page.AddAttribute(39, "class", "member-balance-hero-value");
                page.AddMarkupContent(40, "\r\n                                    ¥ ");
                // Shows the balance captured at load time, not a live value.
                page.AddContent(41, formModel.PreAmt.ToString("F2"));
                page.CloseElement();
                page.CloseElement();

                // adjust mode
                page.OpenElement(42, "div");
                page.AddAttribute(43, "class", "member-op-card");
                page.AddMarkupContent(44, "<div class=\"member-op-card-header\">调整方式</div>");
                page.OpenElement(45, "div");
                page.AddAttribute(46, "class", "member-op-card-body");
                page.OpenElement(47, "div");
                page.AddAttribute(48, "class", "member-pill-group");
                page.AddAttribute(49, "style", "margin-bottom:20px;");
                page.OpenElement(50, "div");
                page.AddAttribute(51, "class", "member-pill-btn " + (AdjustMode == 0 ? "active" : ""));
                // Each pill passes its own constant mode to SetAdjustMode, which also resets the
                // amount and the quick selection.
                page.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(0)));
                page.AddMarkupContent(53, "增加余额");
                page.CloseElement();
                page.OpenElement(54, "div");
                page.AddAttribute(55, "class", "member-pill-btn danger " + (AdjustMode == 1 ? "active" : ""));
                page.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(1)));
                page.AddMarkupContent(57, "减少余额");
                page.CloseElement();
                page.OpenElement(58, "div");
                page.AddAttribute(59, "class", "member-pill-btn " + (AdjustMode == 2 ? "active" : ""));
                page.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(2)));
                page.AddMarkupContent(61, "设为指定金额");
                page.CloseElement();
                page.CloseElement();

                // Quick amounts only make sense as a relative change, so they are hidden in
                // set-to-amount mode.
                if (AdjustMode != 2)
                {
                    page.AddMarkupContent(62, "<label class=\"search-label\">快捷金额</label>");
                    page.OpenElement(63, "div");
                    page.AddAttribute(64, "class", "recharge-quick-amounts");
                    page.AddAttribute(65, "style", "margin-bottom:16px;");
                    foreach (var amt in QuickAmounts)
                    {
                        page.OpenElement(66, "div");
                        page.AddAttribute(67, "class", "recharge-amount-card " + (SelectedQuickAmt == amt ? "active" : ""));
                        // The foreach variable is captured per iteration, so each card's handler
                        // receives its own amount.
                        page.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectQuickAmt(amt)));
                        page.OpenElement(69, "div");
                        page.AddAttribute(70, "class", "recharge-amount-value");
                        // The sign is for display only. The amount stays positive, and
                        // RecalcAmount applies the direction based on AdjustMode.
                        page.AddContent(71, AdjustMode == 1 ? "-" : "+");
                        page.AddContent(72, amt);
                        page.CloseElement();
                        page.CloseElement();
                    }
                    page.CloseElement();
                }

                page.OpenElement(73, "label");
                page.AddAttribute(74, "class", "search-label");
                // The label switches between a target amount and a custom change amount, depending
                // on the mode.
                page.AddContent(75, AdjustMode == 2 ? "设为金额" : "自定义金额");
                page.CloseElement();
                page.OpenComponent<InputNumber<decimal>>(76);
                page.AddAttribute(77, "Min", 0m);
                page.AddAttribute(78, "Step", 1m);
                page.AddAttribute(79, "Style", "width:100%;");
                // OnChange goes through OnInputAmountChanged so the quick-card highlight and the
                // preview stay in sync. ValueChanged below only stores the value.
                page.AddAttribute(80, "OnChange", EventCallback.Factory.Create<decimal>(this, OnInputAmountChanged));
                page.AddAttribute(81, "Value", InputAmount);
                page.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => InputAmount = value));
                page.AddAttribute(83, "ValueExpression", (Expression<Func<decimal>>)(() => InputAmount));
                page.CloseComponent();
                page.CloseElement();
                page.CloseElement();

                // preview
                if (formModel.TotalAmt != 0 || AdjustMode == 2)
                {
                    page.OpenElement(84, "div");
                    page.AddAttribute(85, "class", "member-op-card");
                    page.OpenElement(86, "div");
                    page.AddAttribute(87, "class", "member-op-card-body");
                    page.AddAttribute(88, "style", "padding-top:20px;");
                    page.OpenElement(89, "div");
                    page.AddAttribute(90, "class", "member-adjust-preview");

                    page.OpenElement(91, "div");
                    page.AddAttribute(92, "class", "member-adjust-preview-item");
                    page.AddMarkupContent(93, "<div class=\"member-adjust-preview-label\">调整前</div>");
                    page.OpenElement(94, "div");
                    page.AddAttribute(95, "class", "member-adjust-preview-value");
                    page.AddMarkupContent(96, "¥ ");
                    page.AddContent(97, formModel.PreAmt.ToString("F2"));
                    page.CloseElement();
                    page.CloseElement();

                    page.AddMarkupContent(98, "<div class=\"member-adjust-preview-arrow\">→</div>");

                    page.OpenElement(99, "div");
                    page.AddAttribute(100, "class", "member-adjust-preview-item");
                    page.AddMarkupContent(101, "<div class=\"member-adjust-preview-label\">调整后</div>");
                    page.OpenElement(102, "div");
                    // Colors the resulting balance by comparing it with the starting balance, not
                    // by looking at the mode.
                    page.AddAttribute(103, "class", "member-adjust-preview-value " + (formModel.AfterAmt > formModel.PreAmt ? "increase" : formModel.AfterAmt < formModel.PreAmt ? "decrease" : ""));
                    page.AddMarkupContent(104, "\r\n                                                    ¥ ");
                    page.AddContent(105, formModel.AfterAmt.ToString("F2"));
                    page.CloseElement();
                    page.CloseElement();

                    page.OpenElement(106, "div");
                    page.AddAttribute(107, "class", "member-adjust-preview-item");
                    page.AddAttribute(108, "style", "flex:0.6;");
                    page.AddMarkupContent(109, "<div class=\"member-adjust-preview-label\">变化</div>");
                    page.OpenElement(110, "div");
                    page.AddAttribute(111, "class", "member-adjust-preview-value " + (formModel.TotalAmt > 0 ? "increase" : formModel.TotalAmt < 0 ? "decrease" : ""));
                    // A plus sign is added for zero or positive changes. Negative values already
                    // carry a minus from ToString, so -70 prints as "-70.00".
                    page.AddContent(112, formModel.TotalAmt >= 0 ? "+" : "");
                    page.AddContent(113, formModel.TotalAmt.ToString("F2"));
                    page.CloseElement();
                    page.CloseElement();

                    page.CloseElement();
                    page.CloseElement();
                    page.CloseElement();
                }

                // reason
                page.OpenElement(114, "div");
                page.AddAttribute(115, "class", "member-op-card");
                page.AddMarkupContent(116, "<div class=\"member-op-card-header\">调整原因</div>");
                page.OpenElement(117, "div");
                page.AddAttribute(118, "class", "member-op-card-body");
                page.OpenElement(119, "div");
                page.AddAttribute(120, "class", "member-pill-group");
                page.AddAttribute(121, "style", "margin-bottom:16px;");
                // The remark can come from a pill or from typing. Clicking a pill overwrites any
                // text already typed in the box.
                foreach (var reason in ReasonOptions)
                {
                    page.OpenElement(122, "div");
                    page.AddAttribute(123, "class", "member-pill-btn " + (SelectedReason == reason ? "active" : ""));
                    page.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectReason(reason)));
                    page.AddContent(125, reason);
                    page.CloseElement();
                }
                page.CloseElement();
                page.OpenComponent<TextArea>(126);
                page.AddAttribute(127, "Rows", 3u);
                page.AddAttribute(128, "Placeholder", "请输入详细调整原因（必填）");
                // Two-way binding on formModel.Remark, which is the field OnSaveClick requires to
                // be non-blank.
                page.AddAttribute(129, "Value", formModel.Remark);
                page.AddAttribute(130, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Remark = value));
                page.AddAttribute(131, "ValueExpression", (Expression<Func<string>>)(() => formModel.Remark));
                page.CloseComponent();
                page.CloseElement();
                page.CloseElement();
            }
            else
            {
                page.OpenElement(132, "div");
                page.AddAttribute(133, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
                page.OpenComponent<Spin>(134);
                page.AddAttribute(135, "Size", "large");
                page.AddAttribute(136, "Tip", "加载会员信息...");
                page.CloseComponent();
                page.CloseElement();
            }
            page.CloseElement();

            // sidebar
            page.OpenElement(137, "div");
            page.AddAttribute(138, "class", "member-op-sidebar");
            if (member != null)
            {
                page.OpenElement(139, "div");
                page.AddAttribute(140, "class", "member-op-card");
                page.OpenElement(141, "div");
                page.AddAttribute(142, "class", "member-sidebar-info");

                page.OpenElement(143, "div");
                page.AddAttribute(144, "style", "display:flex;align-items:center;justify-content:space-between;margin-bottom:4px;");
                page.OpenElement(145, "span");
                page.AddAttribute(146, "class", "member-sidebar-name");
                page.AddContent(147, member.MemberName);
                page.CloseElement();
                page.OpenElement(148, "span");
                // Level class and level name come from the two switch helpers at the end of the
                // class, which share the same level numbers.
                page.AddAttribute(149, "class", "member-level-tag " + GetLevelClass(member.MemberLevel));
                page.AddContent(150, GetLevelName(member.MemberLevel));
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(151, "div");
                page.AddAttribute(152, "class", "member-sidebar-code");
                page.AddMarkupContent(153, "编号：");
                page.AddContent(154, member.MemberCode);
                page.CloseElement();

                page.OpenElement(155, "div");
                page.AddAttribute(156, "class", "member-sidebar-row");
                page.AddMarkupContent(157, "<span class=\"member-sidebar-row-label\">当前余额</span>");
                page.OpenElement(158, "span");
                page.AddAttribute(159, "class", "member-sidebar-row-value text-primary");
                page.AddAttribute(160, "style", "font-weight:700;");
                page.AddMarkupContent(161, "¥ ");
                // Reads the mapped DTO, while the hero and preview read formModel.PreAmt. Both
                // come from the same load.
                page.AddContent(162, member.Balance.ToString("F2"));
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(163, "div");
                page.AddAttribute(164, "class", "member-sidebar-row");
                page.AddMarkupContent(165, "<span class=\"member-sidebar-row-label\">赠送余额</span>");
                page.OpenElement(166, "span");
                page.AddAttribute(167, "class", "member-sidebar-row-value");
                page.AddMarkupContent(168, "¥ ");
                page.AddContent(169, member.GiftBalance.ToString("F2"));
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(170, "div");
                page.AddAttribute(171, "class", "member-sidebar-row");
                page.AddMarkupContent(172, "<span class=\"member-sidebar-row-label\">当前积分</span>");
                page.OpenElement(173, "span");
                page.AddAttribute(174, "class", "member-sidebar-row-value");
                // Points are shown as a whole number with F0 formatting.
                page.AddContent(175, member.CurrIntegral.ToString("F0"));
                page.AddMarkupContent(176, " 分");
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(177, "div");
                page.AddAttribute(178, "class", "member-sidebar-row");
                page.AddMarkupContent(179, "<span class=\"member-sidebar-row-label\">手机号</span>");
                page.OpenElement(180, "span");
                page.AddAttribute(181, "class", "member-sidebar-row-value");
                // An empty or null phone number is shown as a dash.
                page.AddContent(182, string.IsNullOrEmpty(member.Phone) ? "-" : member.Phone);
                page.CloseElement();
                page.CloseElement();

                page.CloseElement();
                page.CloseElement();
            }

            // The notice card sits outside the member check, so it renders even while the member
            // is loading.
            page.OpenElement(183, "div");
            page.AddAttribute(184, "class", "member-notice-card");
            page.OpenElement(185, "div");
            page.AddAttribute(186, "class", "member-notice-card-title");
            page.OpenComponent<Icon>(187);
            page.AddAttribute(188, "Type", "warning");
            page.AddAttribute(189, "Theme", "fill");
            page.CloseComponent();
            page.AddMarkupContent(190, " 操作提醒\r\n                            ");
            page.CloseElement();
            page.AddMarkupContent(191, "<ul><li>余额调整将立即生效，请确认金额无误</li>\r\n                                <li>调整记录将永久保存，可在会员详情中查看</li>\r\n                                <li>请务必填写详细的调整原因</li></ul>");
            page.CloseElement();
            page.CloseElement();

            page.CloseElement();
            page.CloseElement();
            page.CloseElement();
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Without a usable id nothing is loaded, and the page keeps showing the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (MemberId.HasValue && MemberId.Value != Guid.Empty)
        {
            await LoadMemberById(MemberId.Value);
        }
    }

    /// <summary>
    /// Loads the member and seeds formModel so that the preview starts at zero change. A null
    /// entity leaves member null. An exception is reported through the message service instead of
    /// escaping from initialization.
    /// </summary>
    private async Task LoadMemberById(Guid memberId)
    {
        try
        {
            // Task.Run moves the data-access call onto a thread-pool thread, and the lifecycle
            // awaits it there.
            var entity = await Task.Run(() => MemberDal.GetMemberEntityById(memberId));
            if (entity != null)
            {
                // Mapster maps the entity into the DTO that the sidebar displays.
                member = entity.Adapt<MemberDto>();
                formModel.MemberId = entity.Id;
                formModel.MemberCode = entity.MemberCode;
                formModel.MemberName = entity.MemberName;
                formModel.PreAmt = entity.Balance;
                // Starts with no change, so the preview stays hidden until an amount is chosen in
                // add or subtract mode.
                formModel.TotalAmt = 0;
                formModel.AfterAmt = entity.Balance;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载会员信息失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Clears the amount and the quick selection on every mode switch, so a value chosen for one
    /// mode is never reused under a different meaning. It then recalculates.
    /// </summary>
    private void SetAdjustMode(int mode)
    {
        AdjustMode = mode;
        InputAmount = 0;
        SelectedQuickAmt = null;
        RecalcAmount();
    }

    /// <summary>
    /// Makes the card's value the current amount, so the number input shows it, and then
    /// recalculates.
    /// </summary>
    private void SelectQuickAmt(decimal amt)
    {
        SelectedQuickAmt = amt;
        InputAmount = amt;
        RecalcAmount();
    }

    private void OnInputAmountChanged(decimal value)
    {
        InputAmount = value;
        // Re-highlights a card when the typed amount equals one of the quick amounts. For example,
        // typing 200 lights the 200 card, and 150 clears the highlight.
        SelectedQuickAmt = QuickAmounts.Contains(value) ? value : null;
        RecalcAmount();
    }

    /// <summary>
    /// Recalculates the change and the resulting balance from PreAmt, InputAmount and AdjustMode.
    /// It is the only place that keeps AfterAmt equal to PreAmt plus TotalAmt.
    /// </summary>
    private void RecalcAmount()
    {
        switch (AdjustMode)
        {
            case 0: // 增加
                // Example: balance 120 and input 50 give a change of +50 and a result of 170.
                formModel.TotalAmt = InputAmount;
                formModel.AfterAmt = formModel.PreAmt + InputAmount;
                break;
            case 1: // 减少
                // The result is clamped at zero and the change is derived from it. With balance 80
                // and input 100, the result is 0 and the change is -80, not -100.
                formModel.AfterAmt = Math.Max(0, formModel.PreAmt - InputAmount);
                formModel.TotalAmt = formModel.AfterAmt - formModel.PreAmt;
                break;
            case 2: // 设为
                // Example: balance 120 and target 50 give a change of -70. A target equal to the
                // balance gives zero, which OnSaveClick rejects.
                formModel.AfterAmt = InputAmount;
                formModel.TotalAmt = InputAmount - formModel.PreAmt;
                break;
        }
    }

    /// <summary>
    /// Sets both the highlight and the remark text. The remark is the value that is saved.
    /// </summary>
    private void SelectReason(string reason)
    {
        SelectedReason = reason;
        formModel.Remark = reason;
    }

    /// <summary>
    /// The checks run in order and each failure warns and returns: member loaded, non-zero change,
    /// non-blank remark. Only then does it ask for confirmation and send the record.
    /// </summary>
    private async Task OnSaveClick()
    {
        if (formModel.MemberId == Guid.Empty || member == null)
        {
            await Message.Warning("请先选择会员");
            return;
        }
        // Rejects no-op adjustments. For example, subtracting from a zero balance clamps to a
        // change of 0 and is refused here.
        if (formModel.TotalAmt == 0)
        {
            await Message.Warning("请输入调整金额");
            return;
        }
        if (string.IsNullOrWhiteSpace(formModel.Remark))
        {
            await Message.Warning("请填写调整原因");
            return;
        }

        // Declining the confirmation returns before loading is set, so nothing changes.
        var confirm = await Message.ConfirmAsync(
            $"确认要调整会员「{member.MemberName}」的余额吗？",
            "余额调整",
            "确认调整",
            "取消",
            "danger");
        if (!confirm) return;

        // Turns the confirm button into its loading state for the duration of the save.
        loading = true;
        try
        {
            var model = ModelCreator.Create<MemberBalanceRecordDto>();
            model.MemberId = formModel.MemberId;
            model.MemberCode = formModel.MemberCode;
            model.MemberName = formModel.MemberName;
            model.PreAmt = formModel.PreAmt;
            model.TotalAmt = formModel.TotalAmt;
            model.AfterAmt = formModel.AfterAmt;
            // Tags the record with the Operate change type, which separates these adjustments from
            // other balance records.
            model.ChangeType = Jalvanor.Erp.Models.Common.Enums.ChargeRecordType.Operate;
            model.Remark = formModel.Remark;

            var param = ModelCreator.Create<CreateMemberBalanceRecordParam>();
            param.Model = model;

            // The save result is a boolean. A false result and a thrown exception both show an
            // error and keep the form as it is for another try.
            var ok = await Task.Run(() => MemberDal.CreateMemberBalanceRecord(param));
            if (ok)
            {
                await Message.Success("余额调整成功");
                // Goes to the member list without a full page reload and adds a normal history
                // entry.
                Navigation.NavigateTo("/management/member", false, false);
            }
            else
            {
                await Message.Error("调整失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("调整失败: " + ex.Message);
        }
        finally
        {
            // Runs on every path after confirmation, so the button never stays stuck in the
            // loading state.
            loading = false;
        }
    }

    private void OnBackClick()
    {
        // Returns to the member list without saving. Nothing entered on the page is kept.
        Navigation.NavigateTo("/management/member", false, false);
    }

    /// <summary>
    /// Levels 1 to 3 get named tiers, and any other number falls through to the default name.
    /// </summary>
    private string GetLevelName(int level) => level switch
    {
        1 => "银卡会员",
        2 => "金卡会员",
        3 => "铂金会员",
        _ => "普通会员"
    };

    /// <summary>
    /// Uses the same level numbers as GetLevelName, so the tag's CSS class and its text always
    /// match.
    /// </summary>
    private string GetLevelClass(int level) => level switch
    {
        1 => "level-silver",
        2 => "level-gold",
        3 => "level-platinum",
        _ => "level-normal"
    };
}
