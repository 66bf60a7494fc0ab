/*
 * Renders a page for adjusting one member's points balance, built by hand as a Blazor render tree
 * with AntDesign components. When the route carries a member id, OnInitializedAsync loads the
 * member through MemberDal and copies the current points into formModel as both the before and
 * after values. The mode pills, quick-amount cards and number input all write AdjustMode,
 * InputPoints and SelectedQuickPts, then call RecalcPoints, which derives formModel.ChangeIntegral
 * and AfterIntegral for the preview. OnSaveClick validates that state, asks for confirmation,
 * builds a MemberIntegralRecordDto and passes it to MemberDal.ChangeMemberIntegral, then returns
 * to the member list on success.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

/// <summary>
/// With the id-less route, or with an empty guid, no load runs, so member stays null: the page
/// shows only the spinner and the save button stays disabled.
/// </summary>
[Route("/management/member/reset-integral")]
[Route("/management/member/reset-integral/{MemberId:guid}")]
public class MemberResetIntegral : ComponentBase
{
    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private MemberDal MemberDal { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Parameter]
    public Guid? MemberId { get; set; }

    /// <summary>
    /// Null until a load succeeds; the main column, the sidebar member card and the save button all
    /// depend on it.
    /// </summary>
    private MemberDto? member;
    /// <summary>
    /// Set only for the duration of the save call; it drives the spinner on the confirm button.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Holds the working copy of the adjustment: PreIntegral is the snapshot taken at load,
    /// AfterIntegral and ChangeIntegral are written by RecalcPoints, and Remark is bound to the
    /// reason text area.
    /// </summary>
    private IntegralFormModel formModel = new();

    /// <summary>
    /// 操作模式：0=增加, 1=减少, 2=设为固定值
    /// </summary>
    private int AdjustMode;

    /// <summary>
    /// 用户输入的积分值
    /// </summary>
    private decimal InputPoints;

    /// <summary>
    /// 选中的快捷积分
    /// </summary>
    private decimal? SelectedQuickPts;

    /// <summary>
    /// Preset amounts for the add and subtract modes; OnInputPointsChanged also uses this list to
    /// decide which card to highlight.
    /// </summary>
    private static readonly decimal[] QuickPoints = { 100m, 200m, 500m, 1000m };
    private static readonly string[] ReasonOptions = { "系统补偿", "活动奖励", "消费纠错", "其他" };
    /// <summary>
    /// Only marks which reason pill is highlighted; editing the text area afterwards does not clear
    /// it.
    /// </summary>
    private string SelectedReason = ""; // 用于快捷调整原因选择标记

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match each source position
    /// between renders; the top bar uses 4–27, the body 29–34, the main column 35–145 and the
    /// sidebar 147–216, so new markup needs numbers that do not collide with these ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenElement(2, "div");
            page.AddAttribute(3, "class", "member-op-page");
            BuildTopBar(page);
            page.OpenElement(29, "div");
            page.AddAttribute(30, "class", "member-op-body");
            page.OpenElement(31, "div");
            page.AddAttribute(32, "class", "member-op-centered");
            page.OpenElement(33, "div");
            page.AddAttribute(34, "class", "member-op-layout");
            BuildMainColumn(page);
            BuildSidebar(page);
            // These four closes match, innermost first, the layout, centered, body and page divs
            // opened above.
            page.CloseElement();
            page.CloseElement();
            page.CloseElement();
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildTopBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "member-op-topbar");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "member-op-topbar-inner");
        builder.AddMarkupContent(8, "<div class=\"member-op-topbar-left\"><span class=\"member-op-topbar-title\">积分调整</span> <span class=\"member-op-topbar-subtitle\">调整会员积分数量，请谨慎操作</span></div>");
        builder.OpenComponent<Space>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(space =>
        {
            space.OpenComponent<SpaceItem>(11);
            space.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Button>(13);
                item.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                item.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(16, "返回")));
                item.CloseComponent();
            }));
            space.CloseComponent();
            space.OpenComponent<SpaceItem>(18);
            space.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Button>(20);
                item.AddAttribute(21, "Danger", true);
                item.AddAttribute(22, "Type", "primary");
                // Shows the spinner while OnSaveClick is talking to MemberDal.
                item.AddAttribute(23, "Loading", loading);
                // Disabled until a member is loaded, which also covers the not-found and
                // load-error cases.
                item.AddAttribute(24, "Disabled", member == null);
                item.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                item.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "确认调整")));
                item.CloseComponent();
            }));
            space.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildMainColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "member-op-main");
        if (member != null)
        {
            // 当前积分
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "member-balance-hero integral");
            builder.AddMarkupContent(39, "<div class=\"member-balance-hero-label\">当前积分</div>");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "member-balance-hero-value");
            // "F0" shows the balance rounded to a whole number, so fractional points are hidden
            // here and in the other displays that use it.
            builder.AddContent(42, member.CurrIntegral.ToString("F0"));
            builder.AddMarkupContent(43, " ");
            builder.AddMarkupContent(44, "<span class=\"member-balance-hero-unit\">PTS</span>");
            builder.CloseElement();
            builder.CloseElement();

            // 调整方式
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "member-op-card");
            builder.AddMarkupContent(47, "<div class=\"member-op-card-header\">调整方式</div>");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "member-op-card-body");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "member-pill-group");
            builder.AddAttribute(52, "style", "margin-bottom:20px;");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "member-pill-btn " + (AdjustMode == 0 ? "active" : ""));
            // Every pill goes through SetAdjustMode, which also clears the entered amount and the
            // quick selection.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(0)));
            builder.AddContent(56, "增加积分");
            builder.CloseElement();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "member-pill-btn danger " + (AdjustMode == 1 ? "active" : ""));
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(1)));
            builder.AddContent(61, "减少积分");
            builder.CloseElement();
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "member-pill-btn " + (AdjustMode == 2 ? "active" : ""));
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(2)));
            builder.AddContent(66, "设为指定积分");
            builder.CloseElement();
            builder.CloseElement();

            // Quick amounts only make sense as a delta, so they are hidden in the set-to-value
            // mode (2).
            if (AdjustMode != 2)
            {
                builder.AddMarkupContent(67, "<label class=\"search-label\">快捷积分</label>");
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "recharge-quick-amounts");
                builder.AddAttribute(70, "style", "margin-bottom:16px;");
                foreach (var pts in QuickPoints)
                {
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "recharge-amount-card " + (SelectedQuickPts == pts ? "active" : ""));
                    // The foreach variable is a new variable on each pass, so every card's lambda
                    // passes its own amount.
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectQuickPts(pts)));
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "recharge-amount-value");
                    // The sign is only display; the stored InputPoints stays positive, and
                    // RecalcPoints applies the direction from AdjustMode.
                    builder.AddContent(76, AdjustMode == 1 ? "-" : "+");
                    builder.AddContent(77, pts);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(78, "label");
            builder.AddAttribute(79, "class", "search-label");
            builder.AddContent(80, AdjustMode == 2 ? "设为积分" : "自定义积分");
            builder.CloseElement();
            // Min 0 keeps the input non-negative; direction comes from the mode, not the sign.
            // ValueChanged keeps InputPoints bound, while OnChange routes through
            // OnInputPointsChanged so the quick highlight and preview are recomputed.
            builder.OpenComponent<InputNumber<decimal>>(82);
            builder.AddAttribute(83, "Min", 0m);
            builder.AddAttribute(84, "Step", 1m);
            builder.AddAttribute(85, "Style", "width:100%;");
            builder.AddAttribute(86, "OnChange", EventCallback.Factory.Create<decimal>(this, OnInputPointsChanged));
            builder.AddAttribute(87, "Value", InputPoints);
            builder.AddAttribute(88, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => InputPoints = value));
            builder.AddAttribute(89, "ValueExpression", (Expression<Func<decimal>>)(() => InputPoints));
            builder.CloseComponent();
            // Closes the card body and card opened for the adjustment-mode section.
            builder.CloseElement();
            builder.CloseElement();

            // 调整预览
            if (formModel.ChangeIntegral != 0 || AdjustMode == 2)
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "member-op-card");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "member-op-card-body");
                builder.AddAttribute(94, "style", "padding-top:20px;");
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "member-adjust-preview");

                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "member-adjust-preview-item");
                builder.AddMarkupContent(99, "<div class=\"member-adjust-preview-label\">调整前</div>");
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "member-adjust-preview-value");
                builder.AddContent(102, formModel.PreIntegral.ToString("F0"));
                builder.AddMarkupContent(103, " 分");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(105, "<div class=\"member-adjust-preview-arrow\">→</div>");

                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "member-adjust-preview-item");
                builder.AddMarkupContent(108, "<div class=\"member-adjust-preview-label\">调整后</div>");
                builder.OpenElement(109, "div");
                // The after value is coloured by comparing it to the before value, not by the
                // mode, so a clamped subtraction still shows as a decrease.
                builder.AddAttribute(110, "class", "member-adjust-preview-value " + (formModel.AfterIntegral > formModel.PreIntegral ? "increase" : formModel.AfterIntegral < formModel.PreIntegral ? "decrease" : ""));
                builder.AddContent(111, formModel.AfterIntegral.ToString("F0"));
                builder.AddMarkupContent(112, " 分");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "member-adjust-preview-item");
                builder.AddAttribute(116, "style", "flex:0.6;");
                builder.AddMarkupContent(117, "<div class=\"member-adjust-preview-label\">变化</div>");
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "member-adjust-preview-value " + (formModel.ChangeIntegral > 0 ? "increase" : formModel.ChangeIntegral < 0 ? "decrease" : ""));
                // A plus sign is added for zero and positive deltas; negative values already carry
                // a minus from ToString.
                builder.AddContent(120, formModel.ChangeIntegral >= 0 ? "+" : "");
                builder.AddContent(121, formModel.ChangeIntegral.ToString("F0"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // 调整原因
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "member-op-card");
            builder.AddMarkupContent(124, "<div class=\"member-op-card-header\">调整原因</div>");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "member-op-card-body");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "member-pill-group");
            builder.AddAttribute(129, "style", "margin-bottom:16px;");
            // The same sequence numbers repeat on each pass of this loop; no keys are set, so
            // pills are matched by position.
            foreach (var reason in ReasonOptions)
            {
                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "member-pill-btn " + (SelectedReason == reason ? "active" : ""));
                // Choosing a reason overwrites formModel.Remark with the option text, replacing
                // anything already typed.
                builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectReason(reason)));
                builder.AddContent(133, reason);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenComponent<TextArea>(135);
            builder.AddAttribute(136, "Rows", 3u);
            builder.AddAttribute(137, "Placeholder", "请输入详细调整原因（必填）");
            // The text area and the reason pills share formModel.Remark, which OnSaveClick
            // requires to be non-blank.
            builder.AddAttribute(138, "Value", formModel.Remark);
            builder.AddAttribute(139, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Remark = value));
            builder.AddAttribute(140, "ValueExpression", (Expression<Func<string>>)(() => formModel.Remark));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Also what is shown when the member was not found or the load threw, since both leave
            // member null.
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
            builder.OpenComponent<Spin>(143);
            builder.AddAttribute(144, "Size", "large");
            builder.AddAttribute(145, "Tip", "加载会员信息...");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "member-op-sidebar");
        // Only the member card depends on the loaded member; the notice card below is rendered in
        // every state.
        if (member != null)
        {
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "member-op-card");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "member-sidebar-info");

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "style", "display:flex;align-items:center;justify-content:space-between;margin-bottom:4px;");
            builder.OpenElement(155, "span");
            builder.AddAttribute(156, "class", "member-sidebar-name");
            builder.AddContent(157, member.MemberName);
            builder.CloseElement();
            builder.OpenElement(159, "span");
            // GetLevelClass and GetLevelName share the same level numbers, so tag colour and tag
            // text stay in step.
            builder.AddAttribute(160, "class", "member-level-tag " + GetLevelClass(member.MemberLevel));
            builder.AddContent(161, GetLevelName(member.MemberLevel));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "member-sidebar-code");
            builder.AddContent(165, "编号：");
            builder.AddContent(166, member.MemberCode);
            builder.CloseElement();

            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "member-sidebar-row");
            builder.AddMarkupContent(170, "<span class=\"member-sidebar-row-label\">当前积分</span>");
            builder.OpenElement(171, "span");
            builder.AddAttribute(172, "class", "member-sidebar-row-value text-primary-purple");
            builder.AddAttribute(173, "style", "font-weight:700;");
            builder.AddContent(174, member.CurrIntegral.ToString("F0"));
            builder.AddMarkupContent(175, " 分");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "member-sidebar-row");
            builder.AddMarkupContent(179, "<span class=\"member-sidebar-row-label\">累计积分</span>");
            builder.OpenElement(180, "span");
            builder.AddAttribute(181, "class", "member-sidebar-row-value");
            builder.AddContent(182, member.TotalIntegral.ToString("F0"));
            builder.AddMarkupContent(183, " 分");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(185, "div");
            builder.AddAttribute(186, "class", "member-sidebar-row");
            builder.AddMarkupContent(187, "<span class=\"member-sidebar-row-label\">已兑积分</span>");
            builder.OpenElement(188, "span");
            builder.AddAttribute(189, "class", "member-sidebar-row-value");
            builder.AddContent(190, member.UsedIntegral.ToString("F0"));
            builder.AddMarkupContent(191, " 分");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "member-sidebar-row");
            builder.AddMarkupContent(195, "<span class=\"member-sidebar-row-label\">当前余额</span>");
            builder.OpenElement(196, "span");
            builder.AddAttribute(197, "class", "member-sidebar-row-value");
            builder.AddMarkupContent(198, "¥ ");
            builder.AddContent(199, member.Balance.ToString("F2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "member-sidebar-row");
            builder.AddMarkupContent(203, "<span class=\"member-sidebar-row-label\">手机号</span>");
            builder.OpenElement(204, "span");
            builder.AddAttribute(205, "class", "member-sidebar-row-value");
            // A null or empty phone is shown as a dash.
            builder.AddContent(206, string.IsNullOrEmpty(member.Phone) ? "-" : member.Phone);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // 操作提醒
        builder.OpenElement(207, "div");
        builder.AddAttribute(208, "class", "member-notice-card");
        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "member-notice-card-title");
        builder.OpenComponent<Icon>(211);
        builder.AddAttribute(212, "Type", "warning");
        builder.AddAttribute(213, "Theme", "fill");
        builder.CloseComponent();
        builder.AddMarkupContent(214, " 操作提醒");
        builder.CloseElement();
        builder.AddMarkupContent(216, "<ul><li>积分调整将立即生效</li><li>调整后积分不能为负数</li><li>请务必填写详细的调整原因</li><li>调整记录可在会员详情中查看</li></ul>");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A missing id or Guid.Empty skips loading entirely.
        if (MemberId.HasValue && MemberId.Value != Guid.Empty)
        {
            await LoadMemberById(MemberId.Value);
        }
    }

    private async Task LoadMemberById(Guid memberId)
    {
        try
        {
            // The DAL call is synchronous, so Task.Run moves it onto a thread-pool thread and the
            // await keeps the render thread free.
            var entity = await Task.Run(() => MemberDal.GetMemberEntityById(memberId));
            // Mapster's Adapt maps the entity to the DTO the page renders.
            member = entity != null ? entity.Adapt<MemberDto>() : null;
            if (member != null)
            {
                formModel.MemberCode = member.MemberCode;
                formModel.MemberName = member.MemberName;
                // Before and after both start at the current balance with a zero delta, so an
                // untouched form fails the "unchanged" check in OnSaveClick.
                formModel.PreIntegral = member.CurrIntegral;
                formModel.AfterIntegral = member.CurrIntegral;
                formModel.ChangeIntegral = 0;
            }
            else
            {
                // Not finding the member leaves member null, so the page keeps its spinner and the
                // save button stays disabled.
                await Message.Warning("未找到该会员信息");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the DAL or the mapping is reported by message; member keeps its
            // previous value.
            await Message.Error("加载会员信息失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Clearing the input on every mode switch keeps an amount entered for one mode from carrying
    /// into another. Example with PreIntegral 300: switching to mode 0 gives After 300 and Change
    /// 0; switching to mode 2 gives After 0 and Change −300.
    /// </summary>
    private void SetAdjustMode(int mode)
    {
        AdjustMode = mode;
        InputPoints = 0;
        SelectedQuickPts = null;
        RecalcPoints();
    }

    /// <summary>
    /// Picking a card copies its amount into the input, so the input box and the card stay in
    /// agreement.
    /// </summary>
    private void SelectQuickPts(decimal pts)
    {
        SelectedQuickPts = pts;
        InputPoints = pts;
        RecalcPoints();
    }

    private void OnInputPointsChanged(decimal value)
    {
        InputPoints = value;
        // An exact match re-highlights the matching card: typing 500 marks the 500 card, typing
        // 250 clears the highlight.
        SelectedQuickPts = QuickPoints.Contains(value) ? value : null;
        RecalcPoints();
    }

    /// <summary>
    /// Derives the preview from PreIntegral, InputPoints and AdjustMode. Example with PreIntegral
    /// 300: mode 0 with 200 gives Change 200, After 500; mode 1 with 500 gives Change −500, After
    /// 0; mode 2 with 120 gives After 120, Change −180. AdjustMode is only ever set to 0, 1 or 2 by
    /// SetAdjustMode; any other value leaves formModel as it was.
    /// </summary>
    private void RecalcPoints()
    {
        switch (AdjustMode)
        {
            case 0: // 增加
                formModel.ChangeIntegral = InputPoints;
                formModel.AfterIntegral = formModel.PreIntegral + InputPoints;
                break;
            case 1: // 减少
                formModel.ChangeIntegral = -InputPoints;
                // Subtraction is clamped at zero, so After never goes negative in this mode, while
                // ChangeIntegral still holds the full entered amount for the preview.
                formModel.AfterIntegral = Math.Max(0, formModel.PreIntegral - InputPoints);
                break;
            case 2: // 设为固定值
                formModel.AfterIntegral = InputPoints;
                // In this mode the delta is whatever moves the balance to the target, and it can
                // be negative.
                formModel.ChangeIntegral = InputPoints - formModel.PreIntegral;
                break;
        }
    }

    private void SelectReason(string reason)
    {
        // Keeps the highlight and the remark text in step when a reason pill is chosen.
        SelectedReason = reason;
        formModel.Remark = reason;
    }

    private string GetConfirmMessage()
    {
        // OnSaveClick checks for a null member before calling this, so that branch is not reached
        // from the save flow.
        if (member == null) return "请先选择会员";
        // The prompt shows the final balance (AfterIntegral), not the delta.
        return $"是否确认将会员{formModel.MemberName}({formModel.MemberCode})的积分调整为【{formModel.AfterIntegral}】？";
    }

    /// <summary>
    /// Validation runs in a fixed order (member loaded, non-negative result, real change, non-blank
    /// remark); then comes user confirmation, and only then the loading flag and the DAL call, so a
    /// rejected or cancelled save never touches the database.
    /// </summary>
    private async Task OnSaveClick()
    {
        if (member == null)
        {
            await Message.Warning("请先选择会员");
            return;
        }

        // A guard for a negative result; the input minimum and the subtraction clamp keep the UI
        // from producing one while PreIntegral is non-negative.
        if (formModel.AfterIntegral < 0)
        {
            await Message.Warning("调整后积分不能小于0");
            return;
        }

        // Rejects a no-op, which includes subtracting from a zero balance, because the clamp keeps
        // After at 0.
        if (formModel.AfterIntegral == formModel.PreIntegral)
        {
            await Message.Warning("调整后积分不能与调整前积分相同");
            return;
        }

        // Whitespace-only remarks are rejected, not just empty ones.
        if (string.IsNullOrWhiteSpace(formModel.Remark))
        {
            await Message.Warning("请填写调整原因");
            return;
        }

        // Returning false, the cancel case, ends the save with nothing changed.
        if (!await Message.ConfirmAsync(GetConfirmMessage(), "积分调整", "确认调整", "取消", "danger"))
        {
            return;
        }

        // The spinner appears at the next render, which Blazor performs when the handler yields at
        // the awaited Task.Run below.
        loading = true;

        try
        {
            var model = ModelCreator.Create<MemberIntegralRecordDto>();
            model.MemberId = member.Id;
            model.MemberCode = member.MemberCode;
            model.MemberName = member.MemberName;
            model.PreIntegral = formModel.PreIntegral;
            model.AfterIntegral = formModel.AfterIntegral;
            // The stored delta is recomputed from the final values, not copied from
            // formModel.ChangeIntegral. With a clamped subtraction (300 minus 500), the preview
            // showed −500 but the record gets −300.
            model.ChangeIntegral = formModel.AfterIntegral - formModel.PreIntegral;
            model.ChangeType = IntegralRecordType.Adjust; // 后台调整
            // Uses the local machine time.
            model.BusiOrderTime = DateTime.Now;
            model.Remark = formModel.Remark;

            var param = ModelCreator.Create<CreateMemberIntegralRecordParam>();
            param.Model = model;

            // The DAL returns a bool. False keeps the user on the page with an error; an exception
            // is caught below with its message shown.
            var success = await Task.Run(() => MemberDal.ChangeMemberIntegral(param));
            if (success)
            {
                await Message.Success("积分调整成功");
                // Leaves the page only on success, so after a failure the form values stay in
                // place for a retry.
                Navigation.NavigateTo("/management/member", replace: false, forceLoad: false);
            }
            else
            {
                await Message.Error("积分调整失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"积分调整失败: {ex.Message}");
        }
        finally
        {
            // Runs on success, failure and exception alike, so the button never stays stuck in its
            // loading state.
            loading = false;
        }
    }

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/member", replace: false, forceLoad: false);
    }

    /// <summary>
    /// Levels 1–3 have names; every other value, including 0 or negative, falls to the default
    /// tier.
    /// </summary>
    private string GetLevelName(int level)
    {
        return level switch
        {
            1 => "银卡会员",
            2 => "金卡会员",
            3 => "铂金会员",
            _ => "普通会员"
        };
    }

    /// <summary>
    /// Uses the same level numbers as GetLevelName, returning the CSS class for the tag.
    /// </summary>
    private string GetLevelClass(int level)
    {
        return level switch
        {
            1 => "level-silver",
            2 => "level-gold",
            3 => "level-platinum",
            _ => "level-normal"
        };
    }

    /// <summary>
    /// Page-local state for one adjustment; it is filled by LoadMemberById, updated by RecalcPoints
    /// and SelectReason, and read by OnSaveClick when building the record.
    /// </summary>
    private class IntegralFormModel
    {
        public string MemberCode { get; set; } = "";
        public string MemberName { get; set; } = "";
        public decimal PreIntegral { get; set; }
        public decimal ChangeIntegral { get; set; }
        public decimal AfterIntegral { get; set; }
        public string Remark { get; set; } = "";
    }
}
