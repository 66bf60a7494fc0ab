/*
 * A Blazor drawer, with its render tree built by hand, that records a balance top-up for one
 * member. It shows the balances passed in by the parent and collects an amount from quick cards or
 * a custom input, plus a gift amount, pay type and remark. FinalAmount drives the summary, the
 * button label and the saved record. On confirm it writes one balance record through MemberDal,
 * raises OnRecharged, then resets the form and raises VisibleChanged(false). The parent owns
 * visibility, because this component never assigns Visible itself.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    public class RechargeDrawer : ComponentBase
    {
        /// <summary>
        /// Meant for two-way binding with VisibleChanged: closing only raises
        /// VisibleChanged(false), so the drawer hides only once the parent feeds false back in.
        /// </summary>
        [Parameter]
        public bool Visible { get; set; }
        [Parameter]
        public EventCallback<bool> VisibleChanged { get; set; }

        [Parameter]
        public Guid MemberId { get; set; }
        [Parameter]
        public string MemberName { get; set; } = "";
        /// <summary>
        /// Used as PreAmt and as the base of the after-balance figure. GiftBalance below is only
        /// displayed and takes no part in any sum.
        /// </summary>
        [Parameter]
        public decimal CurrentBalance { get; set; }
        [Parameter]
        public decimal GiftBalance { get; set; }
        /// <summary>
        /// Raised after a successful write and before the form resets, so the parent can reload
        /// balances while the drawer is still open.
        /// </summary>
        [Parameter]
        public EventCallback OnRecharged { get; set; }

        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private AppMessageService Message { get; set; }
        [Inject]
        private MemberDal MemberDal { get; set; }

        /// <summary>
        /// Clicking one of these cards sets both SelectedAmount and CustomAmount to that value.
        /// </summary>
        private decimal[] QuickAmounts = new[] { 100m, 200m, 300m, 500m, 1000m, 2000m };
        /// <summary>
        /// Null means the custom input decides FinalAmount. A value marks the card whose amount
        /// equals it as active.
        /// </summary>
        private decimal? SelectedAmount;
        private decimal CustomAmount = 0;
        private decimal GiftAmount = 0;
        private PayType RechargePayType = PayType.Cash;
        private string RechargeRemark = "";
        /// <summary>
        /// Bound to the confirm button's Loading state while the record is being written.
        /// </summary>
        private bool Saving;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Drawer>(0);
            // The title is cast to the OneOf union type that the Drawer's Title attribute
            // receives. A plain string is not used here.
            builder.AddAttribute(1, "Title", (OneOf<RenderFragment, string>)("会员充值 - " + MemberName));
            builder.AddAttribute(2, "Width", 480);
            builder.AddAttribute(3, "Visible", Visible);
            builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, OnCloseClick));
            builder.AddAttribute(5, "Placement", "right");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(7, "div");
                body.AddAttribute(8, "class", "recharge-drawer-body");

                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "recharge-balance-card");
                body.OpenElement(11, "div");
                body.AddAttribute(12, "class", "recharge-balance-row");
                body.AddMarkupContent(13, "<span class=\"recharge-balance-label\">当前余额</span>");
                body.OpenElement(14, "span");
                body.AddAttribute(15, "class", "recharge-balance-value");
                body.AddMarkupContent(16, "¥");
                // "N2" gives two decimals with group separators in the current culture, e.g.
                // 1234.5 becomes 1,234.50.
                body.AddContent(17, CurrentBalance.ToString("N2"));
                body.CloseElement();
                body.CloseElement();
                body.OpenElement(18, "div");
                body.AddAttribute(19, "class", "recharge-balance-row");
                body.AddMarkupContent(20, "<span class=\"recharge-balance-label\">赠送余额</span>");
                body.OpenElement(21, "span");
                body.AddAttribute(22, "class", "recharge-balance-value");
                body.AddAttribute(23, "style", "color:#faad14;");
                body.AddMarkupContent(24, "¥");
                body.AddContent(25, GiftBalance.ToString("N2"));
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                body.AddMarkupContent(26, "<div class=\"recharge-section-title\">选择充值金额</div>");
                body.OpenElement(27, "div");
                body.AddAttribute(28, "class", "recharge-quick-amounts");
                // Every card reuses sequence numbers 29 to 35, so the renderer matches cards by
                // their position in the array.
                foreach (var amt in QuickAmounts)
                {
                    body.OpenElement(29, "div");
                    // A card gets the "active" class only when SelectedAmount equals its amount
                    // exactly.
                    body.AddAttribute(30, "class", "recharge-amount-card " + (SelectedAmount == amt ? "active" : ""));
                    // Each foreach iteration has its own amt variable, so each card's handler
                    // passes its own amount.
                    body.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAmount(amt)));
                    body.OpenElement(32, "div");
                    body.AddAttribute(33, "class", "recharge-amount-value");
                    body.AddMarkupContent(34, "¥");
                    body.AddContent(35, (object)amt);
                    body.CloseElement();
                    body.CloseElement();
                }
                body.CloseElement();

                body.AddMarkupContent(36, "<div class=\"recharge-section-title\" style=\"margin-top:16px;\">或输入自定义金额</div>");
                // Typing raises both OnChange, which clears the selection, and ValueChanged, which
                // stores the value. Both handlers assign the same CustomAmount.
                body.OpenComponent<InputNumber<decimal>>(37);
                body.AddAttribute(38, "Min", 0m);
                body.AddAttribute(39, "Max", 100000m);
                body.AddAttribute(40, "PlaceHolder", "请输入充值金额");
                body.AddAttribute(41, "Style", "width:100%;");
                body.AddAttribute(42, "OnChange", EventCallback.Factory.Create<decimal>(this, OnCustomAmountChange));
                body.AddAttribute(43, "Value", CustomAmount);
                body.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { CustomAmount = value; }));
                body.AddAttribute(45, "ValueExpression", (Expression<Func<decimal>>)(() => CustomAmount));
                body.CloseComponent();

                body.AddMarkupContent(46, "<div class=\"recharge-section-title\" style=\"margin-top:16px;\">赠送金额</div>");
                // The gift input has no Max. GiftAmount is added to the totals independently of
                // FinalAmount.
                body.OpenComponent<InputNumber<decimal>>(47);
                body.AddAttribute(48, "Min", 0m);
                body.AddAttribute(49, "PlaceHolder", "赠送金额（可选）");
                body.AddAttribute(50, "Style", "width:100%;");
                body.AddAttribute(51, "Value", GiftAmount);
                body.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { GiftAmount = value; }));
                body.AddAttribute(53, "ValueExpression", (Expression<Func<decimal>>)(() => GiftAmount));
                body.CloseComponent();

                body.AddMarkupContent(54, "<div class=\"recharge-section-title\" style=\"margin-top:16px;\">支付方式</div>");
                body.OpenComponent<Select<PayType, PayType>>(55);
                body.AddAttribute(56, "Style", "width:100%;");
                body.AddAttribute(57, "Value", RechargePayType);
                body.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<PayType>(this, value => { RechargePayType = value; }));
                body.AddAttribute(59, "ValueExpression", (Expression<Func<PayType>>)(() => RechargePayType));
                body.AddAttribute(60, "SelectOptions", (RenderFragment)(options =>
                {
                    options.OpenComponent<SelectOption<PayType, PayType>>(61);
                    options.AddAttribute(62, "Value", PayType.Cash);
                    options.AddAttribute(63, "Label", "现金");
                    options.CloseComponent();
                    options.OpenComponent<SelectOption<PayType, PayType>>(64);
                    options.AddAttribute(65, "Value", PayType.QrCode);
                    options.AddAttribute(66, "Label", "收款码");
                    options.CloseComponent();
                    options.OpenComponent<SelectOption<PayType, PayType>>(67);
                    options.AddAttribute(68, "Value", PayType.BankCard);
                    options.AddAttribute(69, "Label", "银行卡");
                    options.CloseComponent();
                }));
                body.CloseComponent();

                body.AddMarkupContent(70, "<div class=\"recharge-section-title\" style=\"margin-top:16px;\">备注</div>");
                body.OpenComponent<TextArea>(71);
                body.AddAttribute(72, "Rows", 2u);
                body.AddAttribute(73, "Placeholder", "充值备注（可选）");
                body.AddAttribute(74, "Style", "width:100%;");
                body.AddAttribute(75, "Value", RechargeRemark);
                body.AddAttribute(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { RechargeRemark = value; }));
                body.AddAttribute(77, "ValueExpression", (Expression<Func<string>>)(() => RechargeRemark));
                body.CloseComponent();

                body.OpenElement(78, "div");
                body.AddAttribute(79, "class", "recharge-summary");
                body.OpenElement(80, "div");
                body.AddAttribute(81, "class", "recharge-summary-row");
                body.AddMarkupContent(82, "<span>充值金额</span>");
                body.OpenElement(83, "span");
                body.AddAttribute(84, "style", "font-weight:600;");
                body.AddMarkupContent(85, "¥");
                body.AddContent(86, FinalAmount.ToString("N2"));
                body.CloseElement();
                body.CloseElement();
                body.OpenElement(87, "div");
                body.AddAttribute(88, "class", "recharge-summary-row");
                body.AddMarkupContent(89, "<span>赠送金额</span>");
                body.OpenElement(90, "span");
                body.AddAttribute(91, "style", "color:#52c41a;");
                body.AddMarkupContent(92, "+¥");
                body.AddContent(93, GiftAmount.ToString("N2"));
                body.CloseElement();
                body.CloseElement();
                body.OpenElement(94, "div");
                body.AddAttribute(95, "class", "recharge-summary-row recharge-summary-total");
                body.AddMarkupContent(96, "<span>充值后余额</span>");
                body.OpenElement(97, "span");
                body.AddAttribute(98, "style", "color:#1677ff;font-size:18px;font-weight:700;");
                body.AddMarkupContent(99, "¥");
                // Same formula as AfterAmt in the saved record. For example, balance 50 with a 200
                // recharge and a 20 gift shows 270.00.
                body.AddContent(100, (CurrentBalance + FinalAmount + GiftAmount).ToString("N2"));
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                body.OpenComponent<Button>(101);
                body.AddAttribute(102, "Type", "primary");
                body.AddAttribute(103, "Block", true);
                body.AddAttribute(104, "Loading", Saving);
                body.AddAttribute(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRechargeClick));
                body.AddAttribute(106, "Style", "margin-top:20px;height:44px;font-size:15px;");
                body.AddAttribute(107, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(108, "确认充值 ¥");
                    content.AddContent(109, FinalAmount.ToString("N2"));
                }));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Copying the amount into CustomAmount makes the custom input show the chosen card's
        /// value. FinalAmount still reads SelectedAmount first.
        /// </summary>
        private void SelectAmount(decimal amt)
        {
            SelectedAmount = amt;
            CustomAmount = amt;
        }

        /// <summary>
        /// Clearing the selection lets FinalAmount fall back to the typed value. For example,
        /// picking 500 and then typing 350 gives FinalAmount 350, and no card stays active.
        /// </summary>
        private void OnCustomAmountChange(decimal val)
        {
            SelectedAmount = null;
            CustomAmount = val;
        }

        /// <summary>
        /// SelectedAmount wins whenever it is set. Otherwise the custom input value is used.
        /// </summary>
        private decimal FinalAmount => SelectedAmount ?? CustomAmount;

        private async Task OnRechargeClick()
        {
            // Only the recharge amount is checked. A gift of 50 with FinalAmount 0 is rejected,
            // and no record is written.
            if (FinalAmount <= 0)
            {
                await Message.Warning("请输入有效的充值金额");
                return;
            }
            // For an async handler, Blazor re-renders at the first awaited yield, which shows the
            // button as loading during the write.
            Saving = true;
            try
            {
                var param = ModelCreator.Create<CreateMemberBalanceRecordParam>();
                // With balance 50, recharge 200 and gift 20, this gives TotalAmt 220 and AfterAmt
                // 270. TradeTime is local time.
                param.Model = new MemberBalanceRecordDto
                {
                    MemberId = MemberId,
                    MemberName = MemberName,
                    RechargeAmt = FinalAmount,
                    GiftAmt = GiftAmount,
                    TotalAmt = FinalAmount + GiftAmount,
                    PreAmt = CurrentBalance,
                    AfterAmt = CurrentBalance + FinalAmount + GiftAmount,
                    Remark = RechargeRemark,
                    TradeTime = DateTime.Now,
                    ChangeType = ChargeRecordType.Recharge,
                    PayType = RechargePayType,
                };
                // The DAL call runs on a thread-pool thread and its return value is discarded. Any
                // exception it throws surfaces at this await and reaches the catch below.
                await Task.Run(() => MemberDal.CreateMemberBalanceRecord(param));
                // The success message shows first, then the parent is notified, and only after
                // that is the form reset and closed.
                await Message.Success("充值成功！");
                await OnRecharged.InvokeAsync();
                await OnCloseClick();
            }
            catch (Exception ex)
            {
                // On failure the inputs are kept and the drawer stays open, so the user can retry
                // with the same values.
                await Message.Error("充值失败: " + ex.Message);
            }
            finally
            {
                // Runs on both paths, so the button leaves its loading state once the handler
                // finishes and the component re-renders.
                Saving = false;
            }
        }

        /// <summary>
        /// Serves both the drawer's own close event and the path after a successful recharge.
        /// Saving is left untouched.
        /// </summary>
        private async Task OnCloseClick()
        {
            // Resetting the inputs before notifying the parent means the drawer opens with default
            // values next time.
            SelectedAmount = null;
            CustomAmount = 0;
            GiftAmount = 0;
            RechargeRemark = "";
            RechargePayType = PayType.Cash;
            // If no handler is bound, this completes without effect, and the drawer stays as the
            // parent's Visible value says.
            await VisibleChanged.InvokeAsync(false);
        }
    }
}
