/*
 * Lets an operator adjust one member's points balance from a side drawer. When the drawer is
 * visible with a non-empty member id, OnParametersSetAsync loads the member through MemberDal and
 * sets the before, after and change values. The mode buttons, quick-point cards and number input
 * all pass through RecalcPoints, which works out the preview and the values later saved.
 * OnSaveClick validates the input, asks for confirmation, builds an adjustment record, sends it to
 * MemberDal.ChangeMemberIntegral, raises OnAdjusted and closes. OnCloseClick clears all state and
 * reports false through VisibleChanged, so the next opening reloads the member.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    public class IntegralAdjustDrawer : ComponentBase
    {
        /// <summary>
        /// Services supplied by dependency injection: ModelCreator builds the record and parameter
        /// objects, Message shows toasts and the confirm dialog, and MemberDal reads the member and
        /// writes the change.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private Dals.MemberDal MemberDal { get; set; }

        /// <summary>
        /// Visible and VisibleChanged form a two-way binding with the parent. The component never
        /// assigns Visible itself; it only asks the parent to hide it by raising
        /// VisibleChanged(false) in OnCloseClick.
        /// </summary>
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        /// <summary>
        /// Guid.Empty means no member is selected. Nothing is loaded, and the drawer body stays
        /// empty rather than showing the spinner.
        /// </summary>
        [Parameter] public Guid MemberId { get; set; }
        /// <summary>
        /// Raised only after a successful save, before the drawer closes, so the parent can refresh
        /// its own data.
        /// </summary>
        [Parameter] public EventCallback OnAdjusted { get; set; }

        /// <summary>
        /// Null means not loaded yet, and the markup shows the spinner. Its Id is also compared
        /// with MemberId to decide whether a reload is needed. OnCloseClick sets it back to null.
        /// </summary>
        private MemberDto Member = null;
        /// <summary>
        /// True while the save call is running; it drives the confirm button's Loading state.
        /// </summary>
        private bool Saving = false;

        // 调整方式
        private int AdjustMode = 0;
        /// <summary>
        /// Its meaning depends on AdjustMode: the amount to add in mode 0, the amount to subtract
        /// in mode 1, or the target balance in mode 2.
        /// </summary>
        private decimal InputPoints = 0;
        /// <summary>
        /// The quick card to highlight. It is null when the current input is not one of
        /// QuickPoints.
        /// </summary>
        private decimal? SelectedQuickPts = null;

        /// <summary>
        /// Preset amounts shown as quick cards in add and subtract modes.
        /// </summary>
        private static readonly decimal[] QuickPoints = { 100, 200, 500, 1000 };

        // 计算结果
        private decimal PreIntegral;
        /// <summary>
        /// The balance that will be saved. OnSaveClick checks it and uses it to derive the stored
        /// change.
        /// </summary>
        private decimal AfterIntegral;
        /// <summary>
        /// Used for the preview and to enable or disable the button. The saved record does not read
        /// it; its change is recomputed from AfterIntegral - PreIntegral.
        /// </summary>
        private decimal ChangeIntegral;

        // 原因
        private string SelectedReason = "";
        /// <summary>
        /// The text that is validated and saved as the record's remark. Choosing a reason pill
        /// overwrites it.
        /// </summary>
        private string Remark = "";
        /// <summary>
        /// Preset reasons shown as pills. Picking one copies its text into Remark.
        /// </summary>
        private static readonly string[] ReasonOptions = { "系统补偿", "活动奖励", "消费纠错", "其他" };

        /// <summary>
        /// Shows the plain title until a member is loaded, then appends the member's name.
        /// </summary>
        private string DrawerTitle => Member == null ? "积分调整" : "积分调整 - " + Member.MemberName;

        /// <summary>
        /// Runs every time parameters are set. It reloads only when the drawer is visible and no
        /// member is loaded, or when the loaded member's Id differs from MemberId. An unrelated
        /// re-render therefore does not query again or reset the balance figures.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Visible && MemberId != Guid.Empty)
            {
                if (Member == null || Member.Id != MemberId)
                {
                    await LoadMember();
                }
            }
        }

        private async Task LoadMember()
        {
            try
            {
                // Task.Run moves the synchronous DAL call off the calling thread while the
                // component awaits it.
                var entity = await Task.Run(() => MemberDal.GetMemberEntityById(MemberId));
                // If no entity comes back, Member stays null and the spinner keeps showing.
                if (entity != null)
                {
                    Member = entity.Adapt<MemberDto>();
                    // Sets the baseline from the stored balance. With the change at zero, the
                    // preview stays hidden and the button stays disabled until an amount is
                    // entered in add or subtract mode.
                    PreIntegral = Member.CurrIntegral;
                    AfterIntegral = PreIntegral;
                    ChangeIntegral = 0;
                }
            }
            catch (Exception ex)
            {
                // On failure, Member keeps its previous value, which is null on first open, so the
                // spinner remains and only the error toast explains why.
                await Message.Error("加载会员信息失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Switching modes clears the input, so an amount typed for one mode is not reused as the
        /// target in another. For example, entering mode 2 with the input at 0 gives AfterIntegral
        /// 0 and ChangeIntegral -PreIntegral, which the preview shows.
        /// </summary>
        private void SetAdjustMode(int mode)
        {
            AdjustMode = mode;
            InputPoints = 0;
            SelectedQuickPts = null;
            RecalcPoints();
        }

        /// <summary>
        /// A quick card sets the input to its value and marks itself as selected.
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
            // Typing a value equal to a preset relights that card. For example, typing 500
            // highlights the 500 card, and 450 clears the highlight.
            SelectedQuickPts = QuickPoints.Contains(value) ? value : null;
            RecalcPoints();
        }

        /// <summary>
        /// Worked example with PreIntegral 300 and input 500. Mode 0 gives change +500 and after
        /// 800. Mode 1 gives change -500 and after Math.Max(0, -200) = 0. Mode 2 gives after 500
        /// and change +200. Any other mode value leaves the figures unchanged.
        /// </summary>
        private void RecalcPoints()
        {
            switch (AdjustMode)
            {
                case 0:
                    ChangeIntegral = InputPoints;
                    AfterIntegral = PreIntegral + InputPoints;
                    break;
                case 1:
                    ChangeIntegral = -InputPoints;
                    // The after value is clamped at zero while ChangeIntegral keeps the full
                    // negative input. In that case the preview's change can differ from the saved
                    // one, for example -500 shown against -300 recorded.
                    AfterIntegral = Math.Max(0, PreIntegral - InputPoints);
                    break;
                case 2:
                    AfterIntegral = InputPoints;
                    ChangeIntegral = InputPoints - PreIntegral;
                    break;
            }
        }

        /// <summary>
        /// Replaces the whole remark with the reason's text; the user can then edit it in the text
        /// area.
        /// </summary>
        private void SelectReason(string reason)
        {
            SelectedReason = reason;
            Remark = reason;
        }

        /// <summary>
        /// F0 formats both balances as whole numbers in the prompt. An empty string is returned
        /// when no member is loaded.
        /// </summary>
        private string GetConfirmMessage()
        {
            if (Member == null) return "";
            return $"确认将 {Member.MemberName} 的积分从 {PreIntegral:F0} 调整为 {AfterIntegral:F0}？";
        }

        /// <summary>
        /// The checks run in order: member loaded, non-negative result, an actual change, non-blank
        /// remark, then user confirmation. Each failure shows a warning or simply returns, leaving
        /// every input as it was.
        /// </summary>
        private async Task OnSaveClick()
        {
            if (Member == null) return;

            if (AfterIntegral < 0)
            {
                await Message.Warning("调整后积分不能小于0");
                return;
            }

            // Catches a mode-2 target equal to the current balance, and a subtraction from a zero
            // balance that clamps back to zero.
            if (AfterIntegral == PreIntegral)
            {
                await Message.Warning("积分未发生变化");
                return;
            }

            // Whitespace-only text counts as empty, so a reason is required before saving.
            if (string.IsNullOrWhiteSpace(Remark))
            {
                await Message.Warning("请填写调整原因");
                return;
            }

            // If the user cancels the confirmation, the method returns without saving anything.
            if (!await Message.ConfirmAsync(GetConfirmMessage(), "积分调整", "确认调整", "取消", "danger"))
                return;

            // Set before the awaited save so the button shows loading; the finally block resets it
            // whether the save succeeds, fails or throws.
            Saving = true;
            try
            {
                var record = ModelCreator.Create<MemberIntegralRecordDto>();
                record.MemberId = Member.Id;
                record.MemberCode = Member.MemberCode;
                record.MemberName = Member.MemberName;
                record.PreIntegral = PreIntegral;
                record.AfterIntegral = AfterIntegral;
                // Derived from the two balances rather than ChangeIntegral, so a clamped decrease
                // records the real difference. For example, 300 → 0 is stored as -300.
                record.ChangeIntegral = AfterIntegral - PreIntegral;
                record.ChangeType = IntegralRecordType.Adjustment;
                // Local machine time is recorded as the business time of the adjustment.
                record.BusiOrderTime = DateTime.Now;
                record.Remark = Remark;

                var param = ModelCreator.Create<CreateMemberIntegralRecordParam>();
                param.Model = record;

                // A false result shows an error and leaves the drawer open with the inputs intact
                // for a retry.
                var result = await Task.Run(() => MemberDal.ChangeMemberIntegral(param));
                if (result)
                {
                    await Message.Success("积分调整成功");
                    // The parent is notified before the drawer closes, so it can reload its data
                    // while this component resets.
                    await OnAdjusted.InvokeAsync();
                    await OnCloseClick();
                }
                else
                {
                    await Message.Error("积分调整失败");
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or saving is shown as an error toast; the drawer
                // stays open.
                await Message.Error("积分调整失败: " + ex.Message);
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Also wired to the Drawer's own OnClose, so closing by any route clears every field.
        /// Because Member is set to null, the next opening fetches a fresh balance instead of
        /// reusing a stale one.
        /// </summary>
        private async Task OnCloseClick()
        {
            Member = null;
            AdjustMode = 0;
            InputPoints = 0;
            SelectedQuickPts = null;
            SelectedReason = "";
            Remark = "";
            PreIntegral = 0;
            AfterIntegral = 0;
            ChangeIntegral = 0;
            await VisibleChanged.InvokeAsync(false);
        }

        /// <summary>
        /// Levels 1 to 3 get their own labels; any other value, including 0 or negatives, falls to
        /// the default label.
        /// </summary>
        private string GetLevelName(int level) => level switch
        {
            1 => "银卡会员",
            2 => "金卡会员",
            3 => "铂金会员",
            _ => "普通会员"
        };

        /// <summary>
        /// Renders a right-hand Drawer. Its body is empty when MemberId is Guid.Empty, shows a
        /// spinner while Member is null, and otherwise shows the member card, mode pills, quick
        /// cards, amount input, preview, reason section and confirm button. The first argument of
        /// each builder call is a fixed sequence number that Blazor's diffing uses to match frames
        /// between renders, so it must stay constant for each position, including inside loops.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Drawer>(0);
            __builder.AddAttribute(1, "Title", (OneOf.OneOf<Microsoft.AspNetCore.Components.RenderFragment, string>)DrawerTitle);
            __builder.AddAttribute(2, "Width", 520);
            __builder.AddAttribute(3, "Visible", Visible);
            // Closing the drawer through its own close control goes through OnCloseClick, so state
            // is reset and the parent is told to hide it.
            __builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, OnCloseClick));
            __builder.AddAttribute(5, "Placement", "right");
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "adjust-drawer-body");

                if (MemberId != Guid.Empty)
                {
                    if (Member != null)
                    {
                        // 顶部会员信息卡片
                        __builder2.OpenElement(9, "div");
                        __builder2.AddAttribute(10, "class", "adjust-drawer-member-card integral");
                        __builder2.OpenElement(11, "div");
                        __builder2.AddAttribute(12, "class", "adjust-drawer-member-info");
                        /* avatar */
                        __builder2.OpenElement(13, "div");
                        __builder2.AddAttribute(14, "class", "adjust-drawer-member-avatar");
                        // The avatar shows the first character of the name, or "?" when the name
                        // is null or empty.
                        __builder2.AddContent(15, Member.MemberName?.Length > 0 ? Member.MemberName[0].ToString() : "?");
                        __builder2.CloseElement();
                        /* info */
                        __builder2.AddMarkupContent(16, "\r\n                        ");
                        __builder2.OpenElement(17, "div");
                        __builder2.OpenElement(18, "div");
                        __builder2.AddAttribute(19, "class", "adjust-drawer-member-name");
                        __builder2.AddContent(20, Member.MemberName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(21, "\r\n                            ");
                        __builder2.OpenElement(22, "div");
                        __builder2.AddAttribute(23, "class", "adjust-drawer-member-code");
                        __builder2.AddContent(24, Member.MemberCode);
                        __builder2.AddMarkupContent(25, " · ");
                        __builder2.AddContent(26, GetLevelName(Member.MemberLevel));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        /* info */
                        __builder2.CloseElement();
                        /* info row */
                        __builder2.AddMarkupContent(27, "\r\n                    ");
                        __builder2.OpenElement(28, "div");
                        __builder2.AddAttribute(29, "class", "adjust-drawer-member-asset");
                        __builder2.AddMarkupContent(30, "<span class=\"adjust-drawer-member-asset-label\">当前积分</span>\r\n                        ");
                        __builder2.OpenElement(31, "span");
                        __builder2.AddAttribute(32, "class", "adjust-drawer-member-asset-value");
                        // Shows the stored balance from Member rather than PreIntegral; both are
                        // equal once LoadMember has run.
                        __builder2.AddContent(33, Member.CurrIntegral.ToString("F0"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        /* asset */
                        __builder2.CloseElement();
                        /* card */

                        // 调整方式
                        __builder2.OpenElement(34, "div");
                        __builder2.AddAttribute(35, "class", "adjust-drawer-section");
                        __builder2.AddMarkupContent(36, "<div class=\"adjust-drawer-section-title\">调整方式</div>\r\n                    ");
                        __builder2.OpenElement(37, "div");
                        __builder2.AddAttribute(38, "class", "member-pill-group");
                        /* 增加积分 */
                        __builder2.OpenElement(39, "div");
                        __builder2.AddAttribute(40, "class", "member-pill-btn " + (AdjustMode == 0 ? "active" : ""));
                        __builder2.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(0)));
                        __builder2.AddMarkupContent(42, "增加积分");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(43, "\r\n                        ");
                        /* 减少积分 */
                        __builder2.OpenElement(44, "div");
                        __builder2.AddAttribute(45, "class", "member-pill-btn danger " + (AdjustMode == 1 ? "active" : ""));
                        __builder2.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(1)));
                        __builder2.AddMarkupContent(47, "减少积分");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(48, "\r\n                        ");
                        /* 设为指定值 */
                        __builder2.OpenElement(49, "div");
                        __builder2.AddAttribute(50, "class", "member-pill-btn " + (AdjustMode == 2 ? "active" : ""));
                        __builder2.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAdjustMode(2)));
                        __builder2.AddMarkupContent(52, "设为指定值");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        /* group */
                        __builder2.CloseElement();
                        /* section */

                        // 快捷积分（仅增加/减少模式显示）
                        if (AdjustMode != 2)
                        {
                            // Quick cards appear only in add and subtract modes; set-to-value mode
                            // uses the number input alone.
                            __builder2.OpenElement(53, "div");
                            __builder2.AddAttribute(54, "class", "adjust-drawer-section");
                            __builder2.AddMarkupContent(55, "<div class=\"adjust-drawer-section-title\">快捷积分</div>\r\n                        ");
                            __builder2.OpenElement(56, "div");
                            __builder2.AddAttribute(57, "class", "recharge-quick-amounts");
                            foreach (var pts in QuickPoints)
                            {
                                __builder2.OpenElement(58, "div");
                                __builder2.AddAttribute(59, "class", "recharge-amount-card " + (SelectedQuickPts == pts ? "active" : ""));
                                // Each lambda captures that iteration's pts, because a foreach
                                // variable is scoped to each iteration, so every card passes its
                                // own amount.
                                __builder2.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectQuickPts(pts)));
                                __builder2.OpenElement(61, "div");
                                __builder2.AddAttribute(62, "class", "recharge-amount-value");
                                // The sign shown only reflects the current mode; the value passed
                                // to SelectQuickPts is always the positive preset.
                                __builder2.AddContent(63, AdjustMode == 1 ? "-" : "+");
                                __builder2.AddContent(64, pts);
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            /* quick-amounts */
                            __builder2.CloseElement();
                            /* section */
                        }

                        // 积分数值输入
                        __builder2.OpenElement(65, "div");
                        __builder2.AddAttribute(66, "class", "adjust-drawer-section");
                        __builder2.OpenElement(67, "div");
                        __builder2.AddAttribute(68, "class", "adjust-drawer-section-title");
                        __builder2.AddContent(69, AdjustMode == 2 ? "设为积分" : "自定义积分");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(70, "\r\n                    ");
                        // Min 0 and Step 1 keep typed amounts at zero or above, since the mode
                        // itself supplies the direction.
                        __builder2.OpenComponent<InputNumber<decimal>>(71);
                        __builder2.AddAttribute(72, "Min", 0m);
                        __builder2.AddAttribute(73, "Step", 1m);
                        __builder2.AddAttribute(74, "Style", "width:100%;");
                        // OnChange calls OnInputPointsChanged, which stores the value, syncs the
                        // quick-card highlight and recalculates. The ValueChanged binding below
                        // only copies the value into InputPoints.
                        __builder2.AddAttribute(75, "OnChange", EventCallback.Factory.Create<decimal>(this, OnInputPointsChanged));
                        __builder2.AddAttribute(76, "PlaceHolder", "请输入积分数");
                        __builder2.AddAttribute(77, "Value", InputPoints);
                        __builder2.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<decimal>(this, __value=> InputPoints = __value));
                        __builder2.AddAttribute(79, "ValueExpression", (System.Linq.Expressions.Expression<Func<decimal>>)(() => InputPoints));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                        /* section */

                        // 积分预览
                        if (ChangeIntegral != 0 || AdjustMode == 2)
                        {
                            // Shown whenever there is a change, and always in mode 2, so a target
                            // equal to the current balance still shows a zero change.
                            __builder2.OpenElement(80, "div");
                            __builder2.AddAttribute(81, "class", "adjust-drawer-preview");
                            __builder2.OpenElement(82, "div");
                            __builder2.AddAttribute(83, "class", "adjust-drawer-preview-item");
                            __builder2.AddMarkupContent(84, "<div class=\"adjust-drawer-preview-label\">调整前</div>\r\n                            ");
                            __builder2.OpenElement(85, "div");
                            __builder2.AddAttribute(86, "class", "adjust-drawer-preview-value");
                            __builder2.AddContent(87, PreIntegral.ToString("F0"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(88, "\r\n                        ");
                            __builder2.OpenElement(89, "div");
                            __builder2.AddAttribute(90, "class", "adjust-drawer-preview-arrow");
                            __builder2.OpenComponent<Icon>(91);
                            __builder2.AddAttribute(92, "Type", "arrow-right");
                            __builder2.AddAttribute(93, "Theme", "outline");
                            __builder2.CloseComponent();
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(94, "\r\n                        ");
                            __builder2.OpenElement(95, "div");
                            __builder2.AddAttribute(96, "class", "adjust-drawer-preview-item");
                            __builder2.AddMarkupContent(97, "<div class=\"adjust-drawer-preview-label\">调整后</div>\r\n                            ");
                            __builder2.OpenElement(98, "div");
                            // The after value is styled as an increase or decrease by comparing it
                            // with the before value; equal values get no extra class.
                            __builder2.AddAttribute(99, "class", "adjust-drawer-preview-value " + (AfterIntegral > PreIntegral ? "increase" : (AfterIntegral < PreIntegral ? "decrease" : "")));
                            __builder2.AddContent(100, AfterIntegral.ToString("F0"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(101, "\r\n                        ");
                            __builder2.OpenElement(102, "div");
                            __builder2.AddAttribute(103, "class", "adjust-drawer-preview-item change");
                            __builder2.AddMarkupContent(104, "<div class=\"adjust-drawer-preview-label\">变化</div>\r\n                            ");
                            __builder2.OpenElement(105, "div");
                            __builder2.AddAttribute(106, "class", "adjust-drawer-preview-value " + (ChangeIntegral > 0 ? "increase" : (ChangeIntegral < 0 ? "decrease" : "")));
                            // "+" is added for zero or positive changes. F0 already includes the
                            // minus sign for negatives, so e.g. -500 is not written twice.
                            __builder2.AddContent(107, (ChangeIntegral >= 0 ? "+" : ""));
                            __builder2.AddContent(108, ChangeIntegral.ToString("F0"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            /* preview */
                        }

                        // 调整原因
                        __builder2.OpenElement(109, "div");
                        __builder2.AddAttribute(110, "class", "adjust-drawer-section");
                        __builder2.AddMarkupContent(111, "<div class=\"adjust-drawer-section-title\">调整原因</div>\r\n                    ");
                        __builder2.OpenElement(112, "div");
                        __builder2.AddAttribute(113, "class", "member-pill-group");
                        __builder2.AddAttribute(114, "style", "margin-bottom:12px;");
                        foreach (var reason in ReasonOptions)
                        {
                            __builder2.OpenElement(115, "div");
                            __builder2.AddAttribute(116, "class", "member-pill-btn " + (SelectedReason == reason ? "active" : ""));
                            // Each pill captures its own reason string per iteration and copies it
                            // into both SelectedReason and Remark.
                            __builder2.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectReason(reason)));
                            __builder2.AddContent(118, reason);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        /* group */
                        __builder2.AddMarkupContent(119, "\r\n                    ");
                        __builder2.OpenComponent<TextArea>(120);
                        __builder2.AddAttribute(121, "Rows", 2u);
                        __builder2.AddAttribute(122, "Placeholder", "请输入详细调整原因（必填）");
                        __builder2.AddAttribute(123, "Style", "width:100%;");
                        __builder2.AddAttribute(124, "Value", Remark);
                        // Typing in the text area writes straight into Remark, so the validation
                        // in OnSaveClick sees edited text as well as picked reasons.
                        __builder2.AddAttribute(125, "ValueChanged", EventCallback.Factory.CreateInferred(this, __value=> Remark = __value, Remark));
                        __builder2.AddAttribute(126, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => Remark));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                        /* section */

                        // 底部确认按钮
                        __builder2.OpenElement(127, "div");
                        __builder2.AddAttribute(128, "class", "adjust-drawer-footer");
                        __builder2.OpenComponent<Button>(129);
                        __builder2.AddAttribute(130, "Type", "primary");
                        __builder2.AddAttribute(131, "Danger", true);
                        __builder2.AddAttribute(132, "Block", true);
                        // Saving shows the spinner on the button for as long as the save call is
                        // running.
                        __builder2.AddAttribute(133, "Loading", Saving);
                        __builder2.AddAttribute(134, "Size", "large");
                        // Disabled when there is no change outside mode 2. In mode 2 the button
                        // stays enabled, and OnSaveClick's unchanged check rejects a target equal
                        // to the current balance.
                        __builder2.AddAttribute(135, "Disabled", ChangeIntegral == 0 && AdjustMode != 2);
                        __builder2.AddAttribute(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                        __builder2.AddAttribute(137, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.AddMarkupContent(138, "\r\n                        确认调整积分\r\n                    ");
                        }));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                    else
                    {
                        // 加载中
                        __builder2.OpenElement(139, "div");
                        // Shown for the whole time Member is null, including after a failed or
                        // empty load.
                        __builder2.AddAttribute(140, "style", "display:flex;align-items:center;justify-content:center;height:200px;");
                        __builder2.OpenComponent<Spin>(141);
                        __builder2.AddAttribute(142, "Size", "large");
                        __builder2.AddAttribute(143, "Tip", "加载会员信息...");
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                }

                __builder2.CloseElement();
                /* body */
            }));
            __builder.CloseComponent();
        }
    }
}
