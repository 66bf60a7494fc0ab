/*
 * Shows a checkout panel where the selected member trades points for card balance under a chosen
 * plan. While a member is present and no plan list is loaded yet, OnParametersSetAsync fetches
 * plans through MemberDal on a worker thread, keeps only eligible Give plans sorted by
 * IntegralQty, and selects the first. The user picks a plan and a times count; the computed
 * properties turn these into the points cost, the balance gain, the upper bound and the enable
 * state. Confirming may first open a password modal, then DoExchangeAsync calls the DAL and sends
 * the cached cost and gain to the parent through OnExchanged. BuildRenderTree reads the same
 * fields on each render, so every handler's changes appear once it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 结算页"积分兑换"标签：先取会员「赠送积分」方案（PrizeMode=Give + IsAllowCheckoutDeduct=true），
    /// 输入兑换次数 → 反算扣减积分 / 增加余额，可叠加。
    /// 兑换成功后由父组件刷新会员信息并把返回的兑换余额增量通过 OnExchanged 回传，
    /// 父级可在「会员卡」标签上看到「本次兑换 +¥X」提示，引导会员用兑换到的余额支付货款。
    /// </summary>
    public partial class PosPointsPanel : ComponentBase
    {
        /// <summary>
        /// SystemContext is read only by RequiresMemberPassword. CurrentUser supplies the operator
        /// code and name written into the exchange request. MemberDal serves both the plan query
        /// and the exchange call.
        /// </summary>
        [Inject] private ISystemContext SystemContext { get; set; } = null!;
        [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
        [Inject] private MemberDal MemberDal { get; set; } = null!;

        /// <summary>会员当前选中的 MemberDto（含 CurrIntegral / Balance），由父组件传入。</summary>
        [Parameter]
        public MemberDto? Member { get; set; }

        /// <summary>单据流水（用于兑换流水 RecNo 回溯），由父组件透传（PosForm.TicketCode）。</summary>
        [Parameter]
        public string BusiOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 兑换成功后通知父级：(asyncExchangedCost 消耗积分, asyncExchangedGain 增加余额)。
        /// 父级可拿增量状态存起来显示「本次兑换 +¥X」，由会员切到「会员卡」标签实际消费。
        /// </summary>
        [Parameter]
        public EventCallback<(decimal asyncExchangedCost, decimal asyncExchangedGain)> OnExchanged { get; set; }

        /// <summary>可用的兑换方案（PrizeMode=Give 且 IsAllowCheckoutDeduct=true）。</summary>
        private List<MemberIntegralPlanDto> Plans = new();

        /// <summary>方案列表加载完成标识（驱动首次加载后自动选择第一个方案）。</summary>
        private bool PlansLoaded;

        /// <summary>选中的兑换方案（一次只选一种方案）。</summary>
        private MemberIntegralPlanDto? SelectedPlan;

        /// <summary>兑换次数（用户输入）。默认 1，最少 1，最大 = 会员积分 / 方案 IntegralQty。</summary>
        private int vTimes = 1;

        /// <summary>兑换中标识（防连点）。</summary>
        private bool Submitting;

        /// <summary>方案列表加载中标识（防重复加载）。</summary>
        private bool LoadingPlans;

        /// <summary>错误提示文本。</summary>
        private string LocalError = string.Empty;

        // 数字输入框引用（供 FocusAsync 聚焦）
        private ElementReference InputRef;

        /// <summary>
        /// 本次会派发的兑换总「扣减积分」。
        /// 计算 = 兑换次数 × 选中方案的 IntegralQty。
        /// </summary>
        private decimal TotalIntegralCost => SelectedPlan is null
            ? 0
            : vTimes * (decimal)SelectedPlan.IntegralQty;

        /// <summary>
        /// 本次会派发的兑换总「增加余额」。
        /// 计算 = 兑换次数 × 选中方案的 BlanceAmount。
        /// </summary>
        private decimal TotalBalanceGain => SelectedPlan is null
            ? 0
            : vTimes * SelectedPlan.BlanceAmount;

        /// <summary>
        /// 最大可兑换次数 = floor(会员当前积分 / 选中方案 IntegralQty)。
        /// </summary>
        private int MaxTimes
        {
            // The bound depends on both Member and SelectedPlan, so it is recomputed on every
            // read, including several times per render.
            get
            {
                // Returning 0 for a missing member or plan, or for a non-positive IntegralQty,
                // avoids a division by zero. It also makes CanExchange false and lets the render
                // show the insufficient-points text.
                if (Member is null || SelectedPlan is null || SelectedPlan.IntegralQty <= 0) return 0;

                // The integer cast truncates the quotient. For example, 1250 points with an
                // IntegralQty of 500 gives 2.5, which becomes 2.
                return (int)(Member.CurrIntegral / (decimal)SelectedPlan.IntegralQty);
            }
        }

        /// <summary>当前可否执行兑换（会员已选 + 次数合法 + 至少有一个兑换方案可选）。</summary>
        private bool CanExchange =>
            Member is not null &&
            SelectedPlan is not null &&
            vTimes >= 1 &&
            vTimes <= MaxTimes &&
            TotalIntegralCost > 0 &&
            TotalBalanceGain > 0;

        /// <summary>
        /// Runs on every parameter update from the parent. The load happens only while PlansLoaded
        /// is false. After a successful load, later updates, including a different Member, do not
        /// fetch again. After a failed load the flag stays false, so the next update retries.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // 会员一旦存在且方案尚未加载，就尝试加载（首次或会员切换）
            if (Member is not null && !PlansLoaded && !LoadingPlans)
            {
                // The LoadingPlans check above keeps a second update that arrives during this
                // await from starting a parallel load.
                await LoadPlansAsync();
            }
        }

        /// <summary>
        /// 异步加载会员赠送积分方案（兑换方案）。
        /// 筛选条件：PrizeMode = Give（赠送积分） && IsAllowCheckoutDeduct = true
        ///          && IntegralQty > 0（必须有积分消耗） && BlanceAmount > 0（必须有余额可兑换）
        ///          && 方案类型本身在有效期内（PrizeStartTime ~ PrizeEndTime 为空或覆盖当下）
        /// </summary>
        private async Task LoadPlansAsync()
        {
            // While this flag is true, the render shows the loading text in place of the plan
            // buttons. The finally block clears it even when the query throws, so the panel cannot
            // stay in the loading state.
            LoadingPlans = true;
            try
            {
                // Only the first page of up to 200 plans is requested. Plans beyond that page
                // never reach the filters below.
                var param = new MemberIntegralPlanListParam
                {
                    PageIndex = 1,
                    PageSize  = 200,
                };
                // Task.Run moves the synchronous DAL call off the component's render context, so
                // the UI can show the loading state while it runs.
                var result = await Task.Run(() => MemberDal.GetIntegralPlanListPaged(param));

                // Taking the time once makes every time-window filter compare against the same
                // instant. DateTime.MinValue on either end counts as "no bound": a plan with start
                // MinValue and an end one hour away passes, and one whose end time is already past
                // is dropped. A null result or a null Values collection falls through to an empty
                // list.
                var now = DateTime.Now;
                // ✅ 多条件筛选：
                //  1) 赠送积分（IntegralPrizeMode.Give）
                //  2) 允许收银按积分兑换余额（IsAllowCheckoutDeduct = true）
                //  3) 必须是兑换方案（IntegralQty > 0 && BlanceAmount > 0）
                //  4) 时间窗口内（空或当前处于有效区间）
                Plans = result?.Values?
                    .Where(p => p.PrizeMode == IntegralPrizeMode.Give)
                    .Where(p => p.IsAllowCheckoutDeduct)
                    .Where(p => p.IntegralQty > 0 && p.BlanceAmount > 0)
                    .Where(p => p.PrizeStartTime == DateTime.MinValue || p.PrizeStartTime <= now)
                    .Where(p => p.PrizeEndTime == DateTime.MinValue || p.PrizeEndTime >= now)
                    .OrderBy(p => p.IntegralQty)
                    .ToList()
                    ?? new List<MemberIntegralPlanDto>();

                // 首次加载后自动选中第一个方案
                SelectedPlan = Plans.FirstOrDefault();
                // The flag is set only after a successful load. An exception skips this line,
                // which makes OnParametersSetAsync try again later.
                PlansLoaded = true;
            }
            catch (Exception e)
            {
                // The message appears in the red error block. Emptying Plans makes the render show
                // the "no plan configured" hint as well, while SelectedPlan keeps whatever value
                // it had.
                LocalError = "加载积分方案失败: " + e.Message;
                Plans = new List<MemberIntegralPlanDto>();
            }
            finally
            {
                LoadingPlans = false;
            }
        }

        /// <summary>点击方案卡片：切换选中方案，并重置兑换次数（避免换方案后次数超过新方案最大值）。</summary>
        private void OnPickPlanClick(MemberIntegralPlanDto plan)
        {
            // The reset keeps vTimes inside the new plan's range. For example, 5 times on a
            // 100-point plan would exceed a 1000-point plan's limit of 1 for a member holding 1200
            // points.
            SelectedPlan = plan;
            vTimes = 1;
            LocalError = string.Empty;
        }

        private void OnTimesInput(ChangeEventArgs e)
        {
            // Empty or non-numeric input, such as a cleared field while typing, fails TryParse and
            // leaves vTimes unchanged. The next render then writes the old value back into the
            // box.
            if (int.TryParse(e.Value?.ToString(), out int n))
            {
                SetTimes(n);
            }
        }

        /// <summary>
        /// Clamps n to the range from 1 to max(1, MaxTimes). With MaxTimes 3, an input of 7 gives 3
        /// and an input of -2 gives 1. With MaxTimes 0, the bound becomes 1, so vTimes is 1 rather
        /// than 0, and CanExchange still rejects it because 1 &gt; 0.
        /// </summary>
        private void SetTimes(int n) => vTimes = Math.Max(1, Math.Min(n, Math.Max(1, MaxTimes)));

        /// <summary>
        /// 会员密码验证：是否需要（系统开启会员验证 + 会员已设置密码）。
        /// </summary>
        private bool RequiresMemberPassword(MemberDto? member)
        {
            bool enabled;
            try
            {
                // A missing context or settings object gives false through the null-conditional
                // chain. The catch below also treats any exception thrown while reading the
                // setting as "verification off".
                enabled = SystemContext?.Settings?.IsCheckVip == true;
            }
            catch
            {
                enabled = false;
            }
            // A password is requested only when the setting is on and the member has a non-blank
            // PassWord. A member with an empty or whitespace password goes straight to the
            // exchange.
            return enabled && member is not null && !string.IsNullOrWhiteSpace(member.PassWord);
        }

        // ===== 会员密码验证弹窗 =====
        private bool ShowMemberPwdModal = false;
        /// <summary>
        /// Passed to the password modal as ErrorText. It is cleared whenever the modal opens,
        /// closes or accepts a password.
        /// </summary>
        private string MemberPwdError = string.Empty;

        /// <summary>会员密码验证确认 → 校验后执行兑换；失败停留弹窗。</summary>
        private async Task OnMemberPwdConfirm(string password)
        {
            // The member can be cleared by the parent while the modal is open. In that case the
            // modal just closes without exchanging.
            if (Member is null)
            {
                ShowMemberPwdModal = false;
                return;
            }
            // string.Equals on two strings compares them ordinally and case-sensitively. On a
            // mismatch the modal stays open and shows the error.
            if (!string.Equals(password, Member.PassWord))
            {
                MemberPwdError = "会员密码错误";
                return;
            }
            ShowMemberPwdModal = false;
            MemberPwdError = string.Empty;
            // DoExchangeAsync checks Submitting and CanExchange again. If the plan or times
            // changed while the modal was open so that the exchange is no longer valid, nothing is
            // sent.
            await DoExchangeAsync();
        }

        /// <summary>会员密码验证取消。</summary>
        private void OnMemberPwdCancel()
        {
            // Closing the modal only hides it. The selected plan and times stay as they were, so
            // the user can confirm again.
            ShowMemberPwdModal = false;
            MemberPwdError = string.Empty;
        }

        /// <summary>
        /// 「确认兑换」按钮点击入口：若系统开启会员密码验证且会员有密码，
        /// 先弹密码窗口，校验通过后才执行兑换；否则直接执行。
        /// </summary>
        private async Task OnConfirmExchangeClick()
        {
            // Repeats the button's disabled condition, so a click that arrives while submitting or
            // while the input is invalid is ignored.
            if (Submitting || !CanExchange || Member is null || SelectedPlan is null) return;

            if (RequiresMemberPassword(Member))
            {
                // Any error left from an earlier attempt is cleared before the modal is shown
                // again.
                MemberPwdError = string.Empty;
                ShowMemberPwdModal = true;
                return;
            }
            await DoExchangeAsync();
        }

        /// <summary>
        /// 执行兑换：
        ///   1) 调用 Dal 时传 BusiOrderNo（= 结算单号）作为兑换流水的回溯 ID；
        ///   2) 兑换成功后重置兑换次数，并执行 OnExchanged.InvokeAsync(增量) 通知父级刷新会员身上的
        ///      CurrIntegral + Balance，父级可显示「本次兑换 +¥X」引导会员切换到会员卡标签实际消费。
        /// </summary>
        private async Task DoExchangeAsync()
        {
            // Both entry points, the direct click and the modal confirm, end here, so the guard is
            // checked again at the moment of sending.
            if (Submitting || !CanExchange || Member is null || SelectedPlan is null) return;

            LocalError = string.Empty;
            // Setting Submitting disables the confirm button and changes its label to the
            // in-progress text until the finally block resets it.
            Submitting = true;
            try
            {
                // 缓存本次兑换增量到变量，确保 async 回调用到正确的值（防止异步重算后取错）
                var asyncCost = TotalIntegralCost;
                // Both totals are derived from vTimes and SelectedPlan, and vTimes is reset to 1
                // before the callback. For example, 3 exchanges on a 500-point / ¥5 plan are
                // cached as 1500 and 15. Reading the properties after the reset would give 500 and
                // 5.
                var asyncGain = TotalBalanceGain;

                // The request carries the already multiplied totals together with the times count.
                // Null text fields are sent as empty strings.
                var param = new ExchangeIntegralToBalanceParam
                {
                    MemberId     = Member.Id,
                    IntegralCost = asyncCost,
                    BalanceGain = asyncGain,
                    PlanName     = SelectedPlan.PlanName ?? string.Empty,
                    ExchangeTimes = vTimes,
                    BusiOrderNo   = BusiOrderNo ?? string.Empty,   // ✅ 结算单号，兑换流水回溯
                    OperatorId   = CurrentUser.UserCode ?? string.Empty,
                    OperatorName = CurrentUser.UserName ?? string.Empty,
                };

                // A false result is reported as a retryable failure. An exception thrown by the
                // DAL goes to the catch block instead.
                bool aSyncOk = await Task.Run(() => MemberDal.ExchangeIntegralToBalance(param));

                if (!aSyncOk)
                {
                    // The return inside try still runs the finally block, so Submitting is
                    // cleared. vTimes is kept, so a retry sends the same count.
                    LocalError = "兑换失败，请重试";
                    return;
                }

                // ✅ 成功后重置兑换次数，通知父级刷新会员信息。
                //    父级可显示「本次兑换 +¥N」提示，
                //    兑换成功后由结算页切到「会员卡」标签用余额支付货款。
                vTimes = 1;
                // The Member shown here, with its points and balance, is not changed locally. The
                // new figures appear only when the parent passes an updated Member.
                await OnExchanged.InvokeAsync((asyncCost, asyncGain));
            }
            catch (Exception e)
            {
                // The exception message is shown in the panel's error block. Submitting is then
                // reset by the finally block.
                LocalError = "兑换失败: " + e.Message;
            }
            finally
            {
                Submitting = false;
            }
        }

        /// <summary>聚焦输入框（供父组件切换到积分标签时调用，方便扫码/键盘输入）。</summary>
        public async Task FocusAsync()
        {
            // InputRef is captured only while the times input is rendered, which requires a
            // member, loaded plans and a selected plan. Otherwise, or if the focus call fails, the
            // exception is ignored and focus does not move.
            try { await InputRef.FocusAsync(); } catch { }
        }
    }

    public partial class PosPointsPanel
    {
        /// <summary>
        /// Builds the panel from component state. With no member it shows only a prompt. With a
        /// member it shows the member's summary, followed by the loading text, the no-plan hint, or
        /// the plan buttons with the times input, summary and confirm area. The error block is
        /// shown only in the member branch. The password modal sits outside the panel and is always
        /// part of the tree, with visibility set by Visible.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "checkout-points pos-card pay-panel-points");
            __builder.AddAttribute(2, "id", "panel-points");
            __builder.AddAttribute(3, "role", "tabpanel");
            __builder.AddAttribute(4, "aria-label", "积分兑换");
            __builder.AddAttribute(5, "b-gdsi20pqm7");
            __builder.AddMarkupContent(6, "<div class=\"points-header\" b-gdsi20pqm7><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" b-gdsi20pqm7><polygon points=\"12 2 15.09 8.26 22 9.27 17 14.14 18.18 21.02 12 17.77 5.82 21.02 7 14.14 2 9.27 8.91 8.26 12 2\" b-gdsi20pqm7></polygon></svg>\r\n        <span b-gdsi20pqm7>积分兑换</span></div>");

            // With no Member, OnParametersSetAsync does not load plans either, so this prompt is
            // the panel's whole content.
            if (Member == null)
            {
                __builder.AddMarkupContent(7, "<div class=\"points-info\" b-gdsi20pqm7><div class=\"points-info-row\" b-gdsi20pqm7><span b-gdsi20pqm7>请先选择会员后再使用积分兑换</span></div></div>");
            }
            else
            {
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "points-info");
                __builder.AddAttribute(10, "b-gdsi20pqm7");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "points-info-row");
                __builder.AddAttribute(13, "b-gdsi20pqm7");
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "b-gdsi20pqm7");
                __builder.AddMarkupContent(16, "会员: ");
                __builder.AddContent(17, Member.MemberName);
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                ");
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "b-gdsi20pqm7");
                __builder.AddMarkupContent(21, "可用积分: ");
                __builder.OpenElement(22, "strong");
                __builder.AddAttribute(23, "class", "points-highlight");
                __builder.AddAttribute(24, "b-gdsi20pqm7");
                // N0 shows the points as a whole number with group separators. Member.Balance
                // below uses N2 for two decimals.
                __builder.AddContent(25, Member.CurrIntegral.ToString("N0"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\r\n            ");
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "class", "points-info-row");
                __builder.AddAttribute(29, "b-gdsi20pqm7");
                __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "b-gdsi20pqm7");
                __builder.AddMarkupContent(32, "会员卡余额: ¥");
                __builder.AddContent(33, Member.Balance.ToString("N2"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                // The loading flag is tested before Plans.Count, so the list that is still empty
                // during the first load shows the loading text rather than the no-plan hint.
                if (LoadingPlans)
                {
                    __builder.AddMarkupContent(34, "<div class=\"points-info\" b-gdsi20pqm7><div class=\"points-info-row\" b-gdsi20pqm7><span b-gdsi20pqm7>加载积分方案中...</span></div></div>");
                }
                else if (Plans.Count == 0)
                {
                    __builder.AddMarkupContent(35, "<div class=\"points-info\" b-gdsi20pqm7><div class=\"points-info-row\" b-gdsi20pqm7><span b-gdsi20pqm7>未配置可在结算时使用的积分兑换方案</span></div>\r\n                <div class=\"points-info-row\" b-gdsi20pqm7><span style=\"font-size:12px; opacity:.75;\" b-gdsi20pqm7>请在管理端「会员资料 → 积分方案」中创建「兑换现金」方案并开启「允许结算时自动抵扣」</span></div></div>");
                }
                else
                {
                    __builder.OpenElement(36, "div");
                    __builder.AddAttribute(37, "class", "points-input-area");
                    __builder.AddAttribute(38, "b-gdsi20pqm7");
                    __builder.AddMarkupContent(39, "<label class=\"points-input-label\" b-gdsi20pqm7>兑换方案</label>\r\n                ");
                    __builder.OpenElement(40, "div");
                    __builder.AddAttribute(41, "class", "points-quick-btns");
                    __builder.AddAttribute(42, "style", "flex-wrap:wrap;");
                    __builder.AddAttribute(43, "b-gdsi20pqm7");
                    // Each foreach iteration has its own plan variable, so every button's lambda
                    // passes its own plan to OnPickPlanClick.
                    foreach (var plan in Plans)
                    {
                        __builder.OpenElement(44, "button");
                        // The highlight compares Ids rather than object references, so a plan
                        // equal in Id to SelectedPlan is highlighted.
                        __builder.AddAttribute(45, "class", "pos-btn " + (SelectedPlan?.Id == plan.Id ? "pos-btn-primary" : "pos-btn-ghost"));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(46, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this,
                        (Action)(() =>
                        {
                            OnPickPlanClick(plan);
                        })));
                        __builder.AddAttribute(47, "b-gdsi20pqm7");
                        __builder.AddContent(48, plan.IntegralQty.ToString("N0"));
                        __builder.AddMarkupContent(49, "分 = ¥");
                        __builder.AddContent(50, plan.BlanceAmount.ToString("N2"));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();

                    if (SelectedPlan != null)
                    {
                        __builder.OpenElement(51, "div");
                        __builder.AddAttribute(52, "class", "points-input-area");
                        __builder.AddAttribute(53, "b-gdsi20pqm7");
                        __builder.OpenElement(54, "label");
                        __builder.AddAttribute(55, "class", "points-input-label");
                        __builder.AddAttribute(56, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(57, "兑换次数（最多 ");
                        __builder.AddContent(58, MaxTimes);
                        __builder.AddMarkupContent(59, " 次）");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(60, "\r\n                    ");
                        __builder.OpenElement(61, "input");
                        __builder.AddAttribute(62, "type", "number");
                        __builder.AddAttribute(63, "class", "pos-input pos-input-lg");
                        // The value is bound one way. OnTimesInput parses and clamps each input,
                        // and the clamped vTimes is written back on the next render.
                        __builder.AddAttribute(64, "value", vTimes);
                        __builder.AddAttribute(65, "min", "1");
                        // When the member cannot afford one exchange, max becomes 0 while min
                        // stays 1. The confirm button is replaced by the insufficient-points
                        // notice in that case.
                        __builder.AddAttribute(66, "max", MaxTimes);
                        __builder.AddAttribute(67, "step", "1");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(68, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new Action<Microsoft.AspNetCore.Components.ChangeEventArgs>(OnTimesInput))));
                        __builder.AddAttribute(69, "autocomplete", "new-password");
                        __builder.AddAttribute(70, "b-gdsi20pqm7");
                        // Stores the element reference that FocusAsync uses. It is replaced every
                        // time the input is rendered again.
                        __builder.AddElementReferenceCapture(71, (Action<Microsoft.AspNetCore.Components.ElementReference>)(__value => InputRef = __value));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(72, "\r\n                    ");
                        __builder.OpenElement(73, "div");
                        __builder.AddAttribute(74, "class", "points-quick-btns");
                        __builder.AddAttribute(75, "b-gdsi20pqm7");
                        // The fill-max button appears only when more than one exchange is
                        // possible, because at a limit of 1 the default count already equals it.
                        if (MaxTimes > 1)
                        {
                            __builder.OpenElement(76, "button");
                            __builder.AddAttribute(77, "class", "pos-btn pos-btn-ghost");
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(78, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this,
                            (Action)(() =>
                            {
                                SetTimes(MaxTimes);
                            })));
                            __builder.AddAttribute(79, "b-gdsi20pqm7");
                            __builder.AddMarkupContent(80, "\r\n                                兑换最多 (");
                            __builder.AddContent(81, MaxTimes);
                            __builder.AddMarkupContent(82, " 次)\r\n                            ");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(83, "div");
                        __builder.AddAttribute(84, "class", "points-deduct-summary pos-animate-in");
                        __builder.AddAttribute(85, "b-gdsi20pqm7");
                        __builder.OpenElement(86, "span");
                        __builder.AddAttribute(87, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(88, "消耗 ");
                        __builder.OpenElement(89, "strong");
                        __builder.AddAttribute(90, "b-gdsi20pqm7");
                        // The summary updates on every render from vTimes × plan values. For
                        // example, 3 times on a 200-point / ¥2 plan shows 600 points and +¥6.00.
                        __builder.AddContent(91, TotalIntegralCost.ToString("N0"));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(92, " 积分");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(93, "\r\n                    ");
                        __builder.OpenElement(94, "span");
                        __builder.AddAttribute(95, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(96, "增加余额 ");
                        __builder.OpenElement(97, "strong");
                        __builder.AddAttribute(98, "class", "points-money");
                        __builder.AddAttribute(99, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(100, "+¥");
                        __builder.AddContent(101, TotalBalanceGain.ToString("N2"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(102, "\r\n                ");
                        __builder.OpenElement(103, "div");
                        __builder.AddAttribute(104, "class", "points-info");
                        __builder.AddAttribute(105, "b-gdsi20pqm7");
                        __builder.OpenElement(106, "div");
                        __builder.AddAttribute(107, "class", "points-info-row");
                        __builder.AddAttribute(108, "b-gdsi20pqm7");
                        __builder.OpenElement(109, "span");
                        __builder.AddAttribute(110, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(111, "兑换后积分: ");
                        // The preview subtracts the current total from the member's points. For
                        // example, 1250 points minus 2 × 500 shows 250. The balance line adds the
                        // gain in the same way, so ¥10.00 plus 2 × ¥5 shows ¥20.00.
                        __builder.AddContent(112, (Member.CurrIntegral - TotalIntegralCost).ToString("N0"));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(113, "\r\n                        ");
                        __builder.OpenElement(114, "span");
                        __builder.AddAttribute(115, "b-gdsi20pqm7");
                        __builder.AddMarkupContent(116, "兑换后余额: ¥");
                        __builder.AddContent(117, (Member.Balance + TotalBalanceGain).ToString("N2"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();

                        // When even one exchange is beyond the member's points, the confirm button
                        // and the follow-up hint are replaced by the red insufficient-points
                        // notice.
                        if (MaxTimes < 1)
                        {
                            __builder.AddMarkupContent(118, "<div class=\"points-info\" b-gdsi20pqm7><div class=\"points-info-row\" b-gdsi20pqm7><span style=\"color:var(--pos-accent-red);\" b-gdsi20pqm7>会员积分不足，无法兑换该方案</span></div></div>");
                        }
                        else
                        {
                            __builder.OpenElement(119, "div");
                            __builder.AddAttribute(120, "class", "points-quick-btns");
                            __builder.AddAttribute(121, "b-gdsi20pqm7");
                            __builder.OpenElement(122, "button");
                            __builder.AddAttribute(123, "class", "pos-btn pos-btn-green pos-btn-lg");
                            __builder.AddAttribute(124, "style", "width:100%;");
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(125, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new Func<Task>(OnConfirmExchangeClick))));
                            // Uses the same condition that OnConfirmExchangeClick and
                            // DoExchangeAsync check, so the button state matches whether a click
                            // would act.
                            __builder.AddAttribute(126, "disabled", Submitting || !CanExchange);
                            __builder.AddAttribute(127, "b-gdsi20pqm7");
                            // The label repeats the totals with the same N0 and N2 formats as the
                            // summary, so the button states exactly what will be sent.
                            __builder.AddContent(128, Submitting ? "兑换中..." : $"确认兑换（扣 {TotalIntegralCost:N0} 积分 → +¥{TotalBalanceGain:N2} 余额）");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(129, "\r\n                    ");
                            __builder.AddMarkupContent(130, "<div class=\"points-info\" b-gdsi20pqm7><div class=\"points-info-row\" b-gdsi20pqm7><span style=\"font-size:12px; opacity:.75;\" b-gdsi20pqm7>兑换成功后余额立即到账，请切换到「会员卡」支付货款；兑换记录可在会员积分/余额流水中查询</span></div></div>");
                        }
                    }
                }

                // Sits inside the member branch, so a LocalError set while Member is null stays
                // hidden until a member is present again.
                if (!string.IsNullOrEmpty(LocalError))
                {
                    __builder.OpenElement(131, "div");
                    __builder.AddAttribute(132, "class", "points-info");
                    __builder.AddAttribute(133, "b-gdsi20pqm7");
                    __builder.OpenElement(134, "div");
                    __builder.AddAttribute(135, "class", "points-info-row");
                    __builder.AddAttribute(136, "b-gdsi20pqm7");
                    __builder.OpenElement(137, "span");
                    __builder.AddAttribute(138, "style", "color:var(--pos-accent-red);");
                    __builder.AddAttribute(139, "b-gdsi20pqm7");
                    __builder.AddContent(140, LocalError);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(141, "\r\n\r\n");
            // The modal is rendered for every state. ShowMemberPwdModal controls whether it is
            // visible, its confirm calls OnMemberPwdConfirm and its cancel calls
            // OnMemberPwdCancel. MemberName falls back to an empty string when no member is
            // selected.
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Pages.Pos.Components.PosMemberPasswordModal>(142);
            __builder.AddAttribute(143, "Visible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ShowMemberPwdModal));
            __builder.AddAttribute(144, "MemberName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Member?.MemberName ?? string.Empty));
            __builder.AddAttribute(145, "ErrorText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MemberPwdError));
            __builder.AddAttribute(146, "OnConfirm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new Func<string, Task>(OnMemberPwdConfirm)))));
            __builder.AddAttribute(147, "OnCancel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new Action(OnMemberPwdCancel)))));
            __builder.CloseComponent();
        }
    }
}
