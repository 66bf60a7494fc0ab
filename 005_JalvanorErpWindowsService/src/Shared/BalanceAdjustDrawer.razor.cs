/*
 * A Blazor drawer, built by hand with a RenderTreeBuilder, that lets an operator raise, lower or
 * set one member's cash balance and record the change. When the parent makes it visible with a
 * MemberId that differs from the loaded member, LoadMember fetches that member and seeds the
 * preview fields from its Balance. The mode pills, quick-amount cards and number input all set
 * InputAmount and then call RecalcAmount, which derives TotalAmt and AfterAmt from PreAmt.
 * Rendering reads those fields to draw the before/after preview and to enable the save button.
 * OnSaveClick validates, asks for confirmation, sends one system-type balance record to MemberDal,
 * raises OnAdjusted, then closes; closing clears all state and reports false through
 * VisibleChanged.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// Holds all form and preview state in private fields. Every handler mutates those fields and
/// relies on the next render to reflect them.
/// </summary>
public class BalanceAdjustDrawer : ComponentBase
{
    /// <summary>
    /// ModelCreator builds both the record DTO and its create parameter in OnSaveClick. MemberDal
    /// is used for loading the member and for saving, and each call is wrapped in Task.Run.
    /// </summary>
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private MemberDal MemberDal { get; set; } = null!;

    // ==================== 快速金额 & 调整原因选项 ====================

    private static readonly decimal[] QuickAmounts = new decimal[] { 50, 100, 200, 500 };
    /// <summary>
    /// Clicking one of these reasons copies its text into Remark, so the required remark can be
    /// filled by a single click.
    /// </summary>
    private static readonly string[] ReasonOptions = new string[] { "系统补偿", "活动返利", "纠错调整", "退款退余额", "其他" };

    /// <summary>
    /// Visible and VisibleChanged form a two-way binding pair. The component never writes Visible
    /// itself; it only reports false when it closes.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    /// <summary>
    /// Guid.Empty makes the drawer body render as an empty div with no load attempt.
    /// </summary>
    [Parameter] public Guid MemberId { get; set; }
    [Parameter] public EventCallback OnAdjusted { get; set; }

    /// <summary>
    /// Null both before the first load and after every close. A loaded member whose Id matches
    /// MemberId stops OnParametersSetAsync from fetching again.
    /// </summary>
    private MemberDto? Member;

    private string DrawerTitle => Member != null
        ? $"余额调整 - {Member.MemberName}"
        : "余额调整";

    /// <summary>
    /// Feeds the save button's Loading state; it is true only across the save call and is reset in
    /// a finally block.
    /// </summary>
    private bool Saving = false;
    private int AdjustMode = 0; // 0=增加, 1=减少, 2=指定金额
    private decimal InputAmount = 0;
    /// <summary>
    /// Highlights the matching quick-amount card. It is null whenever the typed amount is not one
    /// of QuickAmounts.
    /// </summary>
    private decimal? SelectedQuickAmt;
    /// <summary>
    /// Only drives the highlight on the reason pills; Remark is the text that gets saved.
    /// </summary>
    private string SelectedReason = "";
    private string Remark = "";

    // 预览值
    private decimal PreAmt = 0;
    /// <summary>
    /// TotalAmt is the signed change, PreAmt is the balance captured at load time, and AfterAmt is
    /// the previewed result. The save writes these exact values without re-reading the stored
    /// balance.
    /// </summary>
    private decimal TotalAmt = 0;
    private decimal AfterAmt = 0;

    // ==================== 界面 ====================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Drawer>(0);
        // The explicit OneOf cast makes the value match the type of Drawer's Title parameter.
        // DrawerTitle is re-evaluated on each render, so the member name appears once loading
        // finishes.
        builder.AddAttribute(1, "Title", (OneOf<RenderFragment, string>)DrawerTitle);
        builder.AddAttribute(2, "Width", (object)520);
        builder.AddAttribute(3, "Visible", Visible);
        // Routing the drawer's own close action through OnCloseClick means closing by the mask or
        // the X also clears the form.
        builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, OnCloseClick));
        builder.AddAttribute(5, "Placement", "right");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderDrawerBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one of three states. With no MemberId the body is empty; with a MemberId but no
    /// loaded Member it shows a spinner; once Member is loaded it shows the full form. Sequence
    /// numbers are fixed per source position, so loop iterations reuse the same numbers.
    /// </summary>
    private void RenderDrawerBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "adjust-drawer-body");

        if (MemberId != Guid.Empty)
        {
            if (Member != null)
            {
                // 会员信息卡片
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "adjust-drawer-member-card balance");

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "adjust-drawer-member-info");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "adjust-drawer-member-avatar");
                // The avatar shows the first character of the name. A null name makes the
                // comparison false, so null and empty names both show "?".
                builder.AddContent(15, Member.MemberName?.Length > 0 ? Member.MemberName[0].ToString() : "?");
                builder.CloseElement();
                builder.AddMarkupContent(16, "\n");
                builder.OpenElement(17, "div");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "adjust-drawer-member-name");
                builder.AddContent(20, Member.MemberName);
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "adjust-drawer-member-code");
                builder.AddContent(24, Member.MemberCode);
                builder.AddMarkupContent(25, " · ");
                builder.AddContent(26, GetLevelName(Member.MemberLevel));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(27, "\n");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "adjust-drawer-member-assets");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "adjust-drawer-member-asset");
                builder.AddMarkupContent(32, "<span class=\"adjust-drawer-member-asset-label\">当前余额</span>\n");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "adjust-drawer-member-asset-value");
                builder.AddMarkupContent(35, "¥");
                // N2 gives two decimals with group separators under the current culture, so 1234.5
                // becomes "1,234.50".
                builder.AddContent(36, Member.Balance.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(37, "\n");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "adjust-drawer-member-asset");
                builder.AddMarkupContent(40, "<span class=\"adjust-drawer-member-asset-label\">赠送余额</span>\n");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "adjust-drawer-member-asset-value");
                builder.AddAttribute(43, "style", "opacity:0.8;");
                builder.AddMarkupContent(44, "¥");
                builder.AddContent(45, Member.GiftBalance.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // 调整方式
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "adjust-drawer-section");
                builder.AddMarkupContent(48, "<div class=\"adjust-drawer-section-title\">调整方式</div>\n");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "member-pill-group");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "member-pill-btn " + (AdjustMode == 0 ? "active" : ""));
                // Each lambda passes a constant mode. SetAdjustMode then resets the amount entry
                // before recalculating.
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(0)));
                builder.AddMarkupContent(54, "增加余额");
                builder.CloseElement();
                builder.AddMarkupContent(55, "\n");
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "member-pill-btn danger " + (AdjustMode == 1 ? "active" : ""));
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(1)));
                builder.AddMarkupContent(59, "减少余额");
                builder.CloseElement();
                builder.AddMarkupContent(60, "\n");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "member-pill-btn " + (AdjustMode == 2 ? "active" : ""));
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(2)));
                builder.AddMarkupContent(64, "设为指定金额");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // 快捷金额
                if (AdjustMode != 2)
                {
                    // Quick amounts are hidden in set-to mode because the cards stand for deltas,
                    // not target balances. The sign prefix only mirrors the current mode; the
                    // stored InputAmount is always positive.
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "adjust-drawer-section");
                    builder.AddMarkupContent(67, "<div class=\"adjust-drawer-section-title\">快捷金额</div>\n");
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "recharge-quick-amounts");
                    foreach (var amt in QuickAmounts)
                    {
                        builder.OpenElement(70, "div");
                        builder.AddAttribute(71, "class", "recharge-amount-card " + (SelectedQuickAmt == amt ? "active" : ""));
                        // A foreach variable is fresh on each iteration, so each card's callback
                        // captures its own amount.
                        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectQuickAmt(amt)));
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "recharge-amount-value");
                        builder.AddContent(75, AdjustMode == 1 ? "-" : "+");
                        builder.AddContent(76, amt);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // 自定义金额
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "adjust-drawer-section");
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "adjust-drawer-section-title");
                builder.AddContent(81, AdjustMode == 2 ? "设为金额" : "自定义金额");
                builder.CloseElement();
                builder.AddMarkupContent(82, "\n");
                // Both OnChange and ValueChanged are wired. ValueChanged only stores the value,
                // while OnChange goes through OnInputAmountChanged, which also syncs the
                // quick-card highlight and recalculates the preview. Min 0 keeps the typed amount
                // non-negative because the sign comes from the mode.
                builder.OpenComponent<InputNumber<decimal>>(83);
                builder.AddAttribute(84, "Min", 0m);
                builder.AddAttribute(85, "Step", 1m);
                builder.AddAttribute(86, "Style", "width:100%;");
                builder.AddAttribute(87, "OnChange", EventCallback.Factory.Create<decimal>(this, OnInputAmountChanged));
                builder.AddAttribute(88, "PlaceHolder", "请输入金额");
                builder.AddAttribute(89, "Value", InputAmount);
                builder.AddAttribute(90, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => InputAmount = value));
                builder.AddAttribute(91, "ValueExpression", (Expression<Func<decimal>>)(() => InputAmount));
                builder.CloseComponent();
                builder.CloseElement();

                // 调整预览
                if (TotalAmt != 0 || AdjustMode == 2)
                {
                    // In set-to mode the preview shows even when the target equals the current
                    // balance. In the other two modes it appears only once there is a nonzero
                    // change.
                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "adjust-drawer-preview");

                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "adjust-drawer-preview-item");
                    builder.AddMarkupContent(96, "<div class=\"adjust-drawer-preview-label\">调整前</div>\n");
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "adjust-drawer-preview-value");
                    builder.AddMarkupContent(99, "¥");
                    builder.AddContent(100, PreAmt.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(101, "\n");

                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "adjust-drawer-preview-arrow");
                    builder.OpenComponent<Icon>(104);
                    builder.AddAttribute(105, "Type", "arrow-right");
                    builder.AddAttribute(106, "Theme", "outline");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(107, "\n");

                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "adjust-drawer-preview-item");
                    builder.AddMarkupContent(110, "<div class=\"adjust-drawer-preview-label\">调整后</div>\n");
                    builder.OpenElement(111, "div");
                    // The colour class compares after against before, so equal amounts get no
                    // colour.
                    builder.AddAttribute(112, "class", "adjust-drawer-preview-value " + (AfterAmt > PreAmt ? "increase" : AfterAmt < PreAmt ? "decrease" : ""));
                    builder.AddMarkupContent(113, "\n¥");
                    builder.AddContent(114, AfterAmt.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(115, "\n");

                    builder.OpenElement(116, "div");
                    builder.AddAttribute(117, "class", "adjust-drawer-preview-item change");
                    builder.AddMarkupContent(118, "<div class=\"adjust-drawer-preview-label\">变化</div>\n");
                    builder.OpenElement(119, "div");
                    builder.AddAttribute(120, "class", "adjust-drawer-preview-value " + (TotalAmt > 0 ? "increase" : TotalAmt < 0 ? "decrease" : ""));
                    // A plus sign is added only for zero or positive changes; negatives rely on
                    // N2's own minus. A change of 50 renders as "+¥50.00", while -30 renders as
                    // "¥-30.00".
                    builder.AddContent(121, TotalAmt >= 0 ? "+" : "");
                    builder.AddMarkupContent(122, "¥");
                    builder.AddContent(123, TotalAmt.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // 调整原因
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "adjust-drawer-section");
                builder.AddMarkupContent(126, "<div class=\"adjust-drawer-section-title\">调整原因</div>\n");
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "member-pill-group");
                builder.AddAttribute(129, "style", "margin-bottom:12px;");
                foreach (var reason in ReasonOptions)
                {
                    builder.OpenElement(130, "div");
                    builder.AddAttribute(131, "class", "member-pill-btn " + (SelectedReason == reason ? "active" : ""));
                    builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectReason(reason)));
                    builder.AddContent(133, reason);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(134, "\n");
                // Picking a reason pill overwrites anything typed here. Editing afterwards keeps
                // the pill highlighted even though the text no longer matches it.
                builder.OpenComponent<TextArea>(135);
                builder.AddAttribute(136, "Rows", 2u);
                builder.AddAttribute(137, "Placeholder", "请输入详细调整原因（必填）");
                builder.AddAttribute(138, "Style", "width:100%;");
                builder.AddAttribute(139, "Value", Remark);
                builder.AddAttribute(140, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Remark = value));
                builder.AddAttribute(141, "ValueExpression", (Expression<Func<string>>)(() => Remark));
                builder.CloseComponent();
                builder.CloseElement();

                // 底部按钮
                builder.OpenElement(142, "div");
                builder.AddAttribute(143, "class", "adjust-drawer-footer");
                builder.OpenComponent<Button>(144);
                builder.AddAttribute(145, "Type", "primary");
                builder.AddAttribute(146, "Danger", true);
                builder.AddAttribute(147, "Block", true);
                builder.AddAttribute(148, "Loading", Saving);
                builder.AddAttribute(149, "Size", "large");
                // Disabled only when there is no change in increase or decrease mode. In set-to
                // mode the button stays enabled, and a zero change is instead rejected with a
                // warning in OnSaveClick.
                builder.AddAttribute(150, "Disabled", TotalAmt == 0 && AdjustMode != 2);
                builder.AddAttribute(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                builder.AddAttribute(152, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(153, "\n确认调整余额\n")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Shown while MemberId is set but Member is still null. It also stays up if the
                // load found no entity or threw an error.
                builder.OpenElement(154, "div");
                builder.AddAttribute(155, "style", "display:flex;align-items:center;justify-content:center;height:200px;");
                builder.OpenComponent<Spin>(156);
                builder.AddAttribute(157, "Size", "large");
                builder.AddAttribute(158, "Tip", "加载会员信息...");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Reloads when the drawer is visible and either nothing is loaded or a different member was
    /// requested. Because close clears Member, reopening for the same member fetches a fresh
    /// balance.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Visible && MemberId != Guid.Empty && (Member == null || Member.Id != MemberId))
        {
            await LoadMember();
        }
    }

    // ==================== 加载数据 ====================

    private async Task LoadMember()
    {
        try
        {
            // The data call runs on a thread-pool thread. If no entity comes back, Member stays
            // null and the spinner keeps showing.
            var entity = await Task.Run(() => MemberDal.GetMemberEntityById(MemberId));
            if (entity != null)
            {
                // Only Balance seeds the preview; GiftBalance is displayed but never enters the
                // calculation. A reload resets the change to zero, but it leaves the mode and
                // input as they were.
                Member = entity.Adapt<MemberDto>();
                PreAmt = Member.Balance;
                AfterAmt = PreAmt;
                TotalAmt = 0;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载会员信息失败: " + ex.Message);
        }
    }

    // ==================== 调整逻辑 ====================

    private void SetAdjustMode(int mode)
    {
        // Clearing the input stops a delta from being reused as a target. For example, 50 entered
        // in increase mode would otherwise become "set to 50" after switching to mode 2.
        AdjustMode = mode;
        InputAmount = 0;
        SelectedQuickAmt = null;
        RecalcAmount();
    }

    private void SelectQuickAmt(decimal amt)
    {
        SelectedQuickAmt = amt;
        InputAmount = amt;
        RecalcAmount();
    }

    private void OnInputAmountChanged(decimal value)
    {
        InputAmount = value;
        // Typing 100 highlights the 100 card, while typing 120 clears the highlight.
        SelectedQuickAmt = QuickAmounts.Contains(value) ? value : null;
        RecalcAmount();
    }

    private void RecalcAmount()
    {
        switch (AdjustMode)
        {
            case 0: // 增加
                // With a balance of 200 and an input of 50, TotalAmt is 50 and AfterAmt is 250.
                TotalAmt = InputAmount;
                AfterAmt = PreAmt + InputAmount;
                break;
            case 1: // 减少
                // In decrease mode the preview balance is clamped at zero, and TotalAmt follows the
                // clamped balance, so with a balance of 30 and an input of 50 the record gets
                // PreAmt 30, TotalAmt -30, AfterAmt 0.
                AfterAmt = Math.Max(0, PreAmt - InputAmount);
                TotalAmt = AfterAmt - PreAmt;
                break;
            case 2: // 指定金额
                AfterAmt = InputAmount;
                // With a balance of 200 and a target of 150, AfterAmt is 150 and TotalAmt is -50.
                // A target of 0 therefore records the whole balance as the change.
                TotalAmt = InputAmount - PreAmt;
                break;
        }
    }

    private void SelectReason(string reason)
    {
        // Copying the reason into Remark satisfies the required-remark check in OnSaveClick.
        SelectedReason = reason;
        Remark = reason;
    }

    // ==================== 保存 ====================

    private async Task OnSaveClick()
    {
        // Guards against a click before loading has finished.
        if (Member == null) return;

        // This also catches set-to mode when the target equals the current balance, since the
        // button is not disabled in that case.
        if (TotalAmt == 0)
        {
            await Message.Warning("请输入调整金额");
            return;
        }

        if (string.IsNullOrWhiteSpace(Remark))
        {
            await Message.Warning("请填写调整原因");
            return;
        }

        // The dialog result decides the flow; cancelling leaves every field as it was.
        var confirmed = await Message.ConfirmAsync($"确认要调整会员「{Member.MemberName}」的余额吗？", "余额调整", "确认调整", "取消", "danger");
        if (!confirmed) return;

        Saving = true;
        try
        {
            // The record is filled from the preview fields computed at load and edit time, not
            // from a fresh read of the member.
            var recordDto = ModelCreator.Create<MemberBalanceRecordDto>();
            recordDto.MemberId = Member.Id;
            recordDto.MemberCode = Member.MemberCode;
            recordDto.MemberName = Member.MemberName;
            recordDto.PreAmt = PreAmt;
            recordDto.TotalAmt = TotalAmt;
            recordDto.AfterAmt = AfterAmt;
            recordDto.ChangeType = ChargeRecordType.Sys; // 系统调整
            recordDto.Remark = Remark;

            var createParam = ModelCreator.Create<CreateMemberBalanceRecordParam>();
            createParam.Model = recordDto;

            // The data call returns a bool. False yields a generic failure message, while a thrown
            // exception shows its own message.
            var result = await Task.Run(() => MemberDal.CreateMemberBalanceRecord(createParam));

            if (result)
            {
                await Message.Success("余额调整成功");
                // The parent is notified before the drawer closes, so it can refresh while the
                // dialog state is still intact.
                await OnAdjusted.InvokeAsync();
                await OnCloseClick();
            }
            else
            {
                await Message.Error("余额调整失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("余额调整失败: " + ex.Message);
        }
        finally
        {
            // Runs on success, on a false result and on an exception, so the button never stays in
            // its loading state.
            Saving = false;
        }
    }

    /// <summary>
    /// Clears every form and preview field, including Member, so the next open always reloads. It
    /// then asks the parent to set Visible to false through the binding callback.
    /// </summary>
    private async Task OnCloseClick()
    {
        Member = null;
        AdjustMode = 0;
        InputAmount = 0;
        SelectedQuickAmt = null;
        SelectedReason = "";
        Remark = "";
        PreAmt = 0;
        TotalAmt = 0;
        AfterAmt = 0;

        await VisibleChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Any level outside 1 to 3, including 0 and negative values, falls through to the default
    /// name.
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
}
