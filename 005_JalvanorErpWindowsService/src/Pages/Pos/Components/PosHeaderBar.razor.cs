/*
 * Renders the POS top bar by building the render tree by hand. The left area holds the store name,
 * a training-set flag and a license chip, and the center shows a count of held orders. The right
 * area holds the network dot, cashier button, clock, notification bell, second-screen toggle,
 * theme choice and action buttons. Most buttons only forward a click to an EventCallback the
 * parent supplies; theme clicks go to the theme service, and the license chip opens an embedded
 * activation modal whose success callback re-runs license validation. Two System.Threading.Timers
 * update the clock and network status off the render thread and request redraws through
 * InvokeAsync, and ShouldRender drops any render where no cached display value changed.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// POS 顶部状态栏。
    /// 左: 药房名称 + 培训账套 / 授权异常提示
    /// 中: 挂单数 Badge
    /// 右: 网络状态 + 收银员 + 时间 + 通知 + 副屏 + 主题 + 功能按钮
    /// </summary>
    public class PosHeaderBar : ComponentBase, IDisposable
    {
        // ========================================================================
        // 顶部栏收银员显示 & 切换
        // ========================================================================

        /// <summary>收银员姓名（业绩归属清晰）</summary>
        private string CashierName = "收银员";

        /// <summary>
        /// Each of these callbacks is raised only by its matching click handler below, and only
        /// when the parent bound it, so an unbound one turns its button into a no-op.
        /// </summary>
        [Parameter] public EventCallback OnLock { get; set; }
        [Parameter] public EventCallback OnShift { get; set; }
        [Parameter] public EventCallback OnHelp { get; set; }

        /// <summary>切换收银员按钮回调</summary>
        [Parameter] public EventCallback OnSwitchCashier { get; set; }

        /// <summary>退出程序按钮回调</summary>
        [Parameter] public EventCallback OnExit { get; set; }
        [Parameter] public EventCallback OnDailyReport { get; set; }
        [Parameter] public EventCallback OnSettings { get; set; }

        /// <summary>副屏开关回调</summary>
        [Parameter] public EventCallback OnToggleSecondScreen { get; set; }

        /// <summary>主副屏对调回调</summary>
        [Parameter] public EventCallback OnSwapScreens { get; set; }

        /// <summary>当前副屏开启状态 — 由父组件维护并传回</summary>
        [Parameter] public bool IsSecondScreenOn { get; set; }

        /// <summary>通知铃铛中的提示点击 — 传出 actionKey</summary>
        [Parameter] public EventCallback<string> OnNotificationAction { get; set; }

        /// <summary>通知铃铛中的对码异常重试</summary>
        [Parameter] public EventCallback OnRetryTrace { get; set; }

        /// <summary>
        /// These counts are passed straight to PosNotificationBell, but ShouldRender caches only
        /// their sum. A change that keeps the total equal, such as 2 failed and 0 low stock
        /// becoming 1 and 1, does not by itself redraw this bar.
        /// </summary>
        [Parameter] public int TraceFailedCount { get; set; }
        [Parameter] public int TracePendingCount { get; set; }
        [Parameter] public int LowStockCount { get; set; }
        [Parameter] public int NearExpiryCount { get; set; }
        /// <summary>
        /// Forwarded to the bell as CountsLoaded and tracked on its own in ShouldRender.
        /// </summary>
        [Parameter] public bool NotifCountsLoaded { get; set; }

        /// <summary>
        /// Maps the network status to the status dot's CSS class; the default arm covers Checking
        /// and any other value.
        /// </summary>
        private string StatusDotClass
        {
            get
            {
                return CurrentNetStatus switch
                {
                    NetStatus.Online => "status-online",
                    NetStatus.Offline => "status-offline",
                    _ => "status-checking",
                };
            }
        }

        /// <summary>
        /// Tooltip for the same dot, chosen by the same three cases as StatusDotClass so the class
        /// and text always match.
        /// </summary>
        private string StatusTooltip
        {
            get
            {
                return CurrentNetStatus switch
                {
                    NetStatus.Online => "服务正常",
                    NetStatus.Offline => "服务器连接中断",
                    _ => "检测中...",
                };
            }
        }

        // ========================================================================
        // 顶栏定时刷新
        // ========================================================================
        // System.Threading.Timer 每 30s 更新一次 CurrentTime，心跳每 15s 检测一次；
        // 回调在后台线程执行，重绘一律经 InvokeAsync 回到组件上下文。
        // ========================================================================

        private System.Threading.Timer? TickTimer;
        /// <summary>
        /// Both timers are created in OnInitialized and disposed in Dispose; their callbacks run on
        /// thread-pool threads, not on the renderer.
        /// </summary>
        private System.Threading.Timer? HealthTimer;

        /// <summary>
        /// Seeded at construction so the first render shows a time before the tick timer fires.
        /// HH:mm only changes once a minute: ticks at 10:15:05 and 10:15:35 both give 10:15, and
        /// ShouldRender skips the second one.
        /// </summary>
        private string CurrentTime = DateTime.Now.ToString("HH:mm");
        /// <summary>
        /// Starts as Checking, but OnInitialized sets it to Online before the first render.
        /// PrevNetStatus also starts as Checking, so the first ShouldRender sees a change.
        /// </summary>
        private NetStatus CurrentNetStatus = NetStatus.Checking;

        // 授权状态 chip：由 LicenseVerifierService 校验，非正常时显示原因。
        [Inject] private Jalvanor.Erp.Windows.Service.Services.PosThemeService ThemeService { get; set; } = default!;
        /// <summary>
        /// Theme class last rendered; it is compared with ThemeService.ThemeClass in ShouldRender
        /// so the active theme button redraws after a switch.
        /// </summary>
        private string PrevThemeClass = string.Empty;
        /// <summary>
        /// Used only by RefreshLicenseHintAsync.
        /// </summary>
        [Inject] private Jalvanor.Erp.Windows.Service.Services.License.LicenseVerifierService LicenseVerifier { get; set; } = default!;

        // 药房名称：优先取 ISystemContext.SystemInfo.Name
        [Inject] private ISystemContext SystemContext { get; set; } = default!;
        /// <summary>
        /// Default store label, replaced in OnInitialized when the system info carries a non-empty
        /// name.
        /// </summary>
        private string StoreName = "企旺星药房";
        /// <summary>
        /// Empty means the license is valid or could not be checked; any non-empty text makes
        /// RenderLeft show the clickable chip.
        /// </summary>
        private string LicenseHint = string.Empty;

        // 收银员显示：走 ICurrentUser 拿当前登录用户
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        /// <summary>
        /// HangOrders.Count is read both in RenderCenter and ShouldRender. The count is read only
        /// when a render is requested; this component does not watch the session itself.
        /// </summary>
        [Inject] private PosSaleSessionService Session { get; set; } = default!;

        /// <summary>
        /// Added to every element and also written literally into every raw markup string below. If
        /// it changes, all those literals must change with it, or the scoped styles stop matching.
        /// </summary>
        private const string CssScope = "b-njgj45nwxm";
        /// <summary>
        /// Compared with ThemeService.ThemeClass to mark the active theme button, and passed to
        /// SetThemeAsync on click.
        /// </summary>
        private const string ThemeWarm = "pos-theme-warm";
        private const string ThemeTeal = "pos-theme-teal";

        /// <summary>
        /// Inline styles for the second-screen button, picked by IsSecondScreenOn. Both share size
        /// and layout and differ only in fill, text color, border, weight and shadow, so the button
        /// does not shift when toggled.
        /// </summary>
        private const string SecondScreenOnStyle = "min-width:64px; min-height:26px; padding:4px 10px; border-radius:6px; gap:5px; display:inline-flex; align-items:center; justify-content:center; cursor:pointer; font-size:12px; font-weight:700; transition:all 0.18s ease; background:linear-gradient(135deg, #16c784 0%, #0ea571 100%); color:#ffffff; border:1px solid #0ea571; box-shadow:0 2px 8px rgba(22,199,132,0.40), 0 0 0 2px rgba(22,199,132,0.22);";
        private const string SecondScreenOffStyle = "min-width:64px; min-height:26px; padding:4px 10px; border-radius:6px; gap:5px; display:inline-flex; align-items:center; justify-content:center; cursor:pointer; font-size:12px; font-weight:600; transition:all 0.18s ease; background:#ffffff; color:#6b7280; border:1px solid #d0d4dc;";

        /// <summary>
        /// Icon markup inserted raw with AddMarkupContent, so it is not escaped; each element
        /// inside carries the scope attribute literally.
        /// </summary>
        private const string UserIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-njgj45nwxm><path d=\"M20 21v-2a4 4 0 00-4-4H8a4 4 0 00-4 4v2\" b-njgj45nwxm></path><circle cx=\"12\" cy=\"7\" r=\"4\" b-njgj45nwxm></circle></svg>";
        private const string ChevronSvg = "<svg width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\" b-njgj45nwxm><polyline points=\"6 9 12 15 18 9\" b-njgj45nwxm></polyline></svg>";
        private const string SwapIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-njgj45nwxm><rect x=\"1\" y=\"4\" width=\"9\" height=\"7\" rx=\"1\" b-njgj45nwxm></rect>\n<rect x=\"14\" y=\"13\" width=\"9\" height=\"7\" rx=\"1\" b-njgj45nwxm></rect>\n<polyline points=\"10 7 14 7 12 5\" b-njgj45nwxm></polyline>\n<polyline points=\"14 7 12 9\" b-njgj45nwxm></polyline>\n<polyline points=\"14 17 10 17 12 15\" b-njgj45nwxm></polyline>\n<polyline points=\"10 17 12 19\" b-njgj45nwxm></polyline></svg>";
        private const string HelpIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\" b-njgj45nwxm></rect>\n<path d=\"M6 8h.01M10 8h.01M14 8h.01M18 8h.01M8 12h.01M12 12h.01M16 12h.01M6 16h8\" b-njgj45nwxm></path></svg>";
        private const string ReportIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><path d=\"M3 3h18v18H3z\" b-njgj45nwxm></path><path d=\"M3 9h18M9 21V9\" b-njgj45nwxm></path></svg>";
        private const string SettingsIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><circle cx=\"12\" cy=\"12\" r=\"3\" b-njgj45nwxm></circle>\n<path d=\"M19.4 15a1.65 1.65 0 00.33 1.82l.06.06a2 2 0 010 2.83 2 2 0 01-2.83 0l-.06-.06a1.65 1.65 0 00-1.82-.33 1.65 1.65 0 00-1 1.51V21a2 2 0 01-4 0v-.09A1.65 1.65 0 008 19.4a1.65 1.65 0 00-1.82.33l-.06.06a2 2 0 01-2.83 0 2 2 0 010-2.83l.06-.06a1.65 1.65 0 00.33-1.82 1.65 1.65 0 00-1.51-1H2a2 2 0 010-4h.09A1.65 1.65 0 004.6 8a1.65 1.65 0 00-.33-1.82l-.06-.06a2 2 0 010-2.83 2 2 0 012.83 0l.06.06a1.65 1.65 0 001.82.33H9a1.65 1.65 0 001-1.51V2a2 2 0 014 0v.09a1.65 1.65 0 001 1.51 1.65 1.65 0 001.82-.33l.06-.06a2 2 0 012.83 0 2 2 0 010 2.83l-.06.06a1.65 1.65 0 00-.33 1.82V9a1.65 1.65 0 001.51 1H22a2 2 0 010 4h-.09a1.65 1.65 0 00-1.51 1z\" b-njgj45nwxm></path></svg>";
        private const string ShiftIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><circle cx=\"12\" cy=\"12\" r=\"10\" b-njgj45nwxm></circle>\n<polyline points=\"12 6 12 12 16 14\" b-njgj45nwxm></polyline></svg>";
        private const string LockIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\" b-njgj45nwxm></rect>\n<path d=\"M7 11V7a5 5 0 0 1 10 0v4\" b-njgj45nwxm></path></svg>";
        private const string ExitIconSvg = "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-njgj45nwxm><path d=\"M9 21H5a2 2 0 01-2-2V5a2 2 0 012-2h4\" b-njgj45nwxm></path>\n<polyline points=\"16 17 21 12 16 7\" b-njgj45nwxm></polyline>\n<line x1=\"21\" y1=\"12\" x2=\"9\" y2=\"12\" b-njgj45nwxm></line></svg>";

        /// <summary>
        /// Local network state driving the status dot; after initialization only Online and Offline
        /// are ever assigned.
        /// </summary>
        private enum NetStatus
        {
            Online = 0,
            Checking = 1,
            Offline = 2,
        }

        // ========================================================================
        // 渲染
        // ========================================================================
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals and must stay unique and stable within this
            // method. Each sub-area renders inside its own region, so its numbering restarts at 0
            // without clashing.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-header");
            builder.AddAttribute(2, "role", "banner");
            builder.AddAttribute(3, "aria-label", "POS 顶部状态栏");
            // AddAttribute with only a name adds the scope attribute with no value.
            builder.AddAttribute(4, CssScope);

            builder.OpenRegion(5);
            RenderLeft(builder);
            builder.CloseRegion();
            builder.AddMarkupContent(6, "\n");

            builder.OpenRegion(7);
            RenderCenter(builder);
            builder.CloseRegion();
            builder.AddMarkupContent(8, "\n");

            builder.OpenRegion(9);
            RenderRight(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");

            // The activation modal is rendered as a sibling after the header div, and its
            // OnActivated callback re-validates the license.
            builder.OpenComponent<LicenseActivationModal>(11);
            builder.AddAttribute(12, "OnActivated", EventCallback.Factory.Create(this, OnLicenseActivated));
            // Captures the modal instance after it renders. Until then the reference is null, and
            // OnLicenseChipClick does nothing.
            builder.AddComponentReferenceCapture(13, value => UcLicenseModal = (LicenseActivationModal)value);
            builder.CloseComponent();
        }

        /// <summary>左侧：品牌 + 药房名称 + 培训账套标记 + 授权异常 chip</summary>
        private void RenderLeft(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-header-left");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pos-header-brand");
            builder.AddAttribute(5, CssScope);
            // Static logo markup, inserted raw.
            builder.AddMarkupContent(6, "<img src=\"images/logo.png\" alt=\"zalvovan\" class=\"pos-header-logo\" b-njgj45nwxm>\n");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "pos-header-store");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, StoreName);
            builder.CloseElement();
            builder.CloseElement();

            // The training flag is read at render time but is not among the values ShouldRender
            // compares, so a change to it alone does not redraw the bar.
            if (AccountSetContext.IsTrainingSet)
            {
                builder.AddMarkupContent(11, "<span class=\"pos-header-training\" title=\"当前为培训测试账套：练习数据不会上报监管平台，请勿录入真实经营业务\" b-njgj45nwxm>&#9888; 培训账套</span>");
            }

            // The chip appears only when validation produced a reason. Sequence numbers 12 to 22
            // stay reserved for this branch even when it is skipped.
            if (!string.IsNullOrEmpty(LicenseHint))
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "pos-header-license");
                builder.AddAttribute(14, "title", "点击输入激活码，立即延长授权");
                // Clicking opens the activation modal instead of raising a parent callback.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLicenseChipClick));
                builder.AddAttribute(16, CssScope);
                builder.AddMarkupContent(17, "<span class=\"pos-header-license-icon\" b-njgj45nwxm>🔑</span>\n");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "pos-header-license-text");
                builder.AddAttribute(20, CssScope);
                builder.AddContent(21, LicenseHint);
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n<span class=\"pos-header-license-go\" b-njgj45nwxm>立即激活</span>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>中间：挂单数 Badge</summary>
        private void RenderCenter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-header-center");
            builder.AddAttribute(2, CssScope);

            // With zero held orders the center div is still rendered but stays empty.
            int hangCount = Session.HangOrders.Count;
            if (hangCount > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "pos-header-badge pos-badge-orange pos-animate-in");
                builder.AddAttribute(5, CssScope);
                builder.AddMarkupContent(6, "<span class=\"badge-dot\" b-njgj45nwxm></span>\n");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, CssScope);
                builder.AddContent(9, "挂单 ");
                // The number is its own content frame between the two text pieces; a count of 3
                // renders as 挂单 3 笔.
                builder.AddContent(10, hangCount);
                builder.AddContent(11, " 笔");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>右侧：状态 / 收银员 / 时间 / 通知 / 副屏 / 主题 / 功能按钮</summary>
        private void RenderRight(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-header-right");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pos-header-info");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "span");
            // The class and tooltip both come from CurrentNetStatus through the two computed
            // properties.
            builder.AddAttribute(7, "class", "pos-header-status-dot " + StatusDotClass);
            builder.AddAttribute(8, "title", StatusTooltip);
            builder.AddAttribute(9, "aria-hidden", "true");
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "pos-header-user-btn");
            // Only raises OnSwitchCashier. CashierName is set once in OnInitialized and is not
            // changed by this component after a switch.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchCashierClick));
            builder.AddAttribute(15, "title", "点击切换收银员");
            // The aria-label embeds the same CashierName, so assistive tools announce the current
            // cashier.
            builder.AddAttribute(16, "aria-label", "当前收银员: " + CashierName + "，点击切换");
            builder.AddAttribute(17, CssScope);
            builder.AddMarkupContent(18, UserIconSvg + "\n");
            builder.AddContent(19, CashierName);
            builder.AddMarkupContent(20, "\n" + ChevronSvg);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n<span class=\"pos-header-divider\" b-njgj45nwxm>|</span>\n");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "pos-header-time");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, CurrentTime);
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");

            builder.OpenComponent<PosNotificationBell>(27);
            builder.AddAttribute(28, "TraceFailedCount", TraceFailedCount);
            builder.AddAttribute(29, "TracePendingCount", TracePendingCount);
            builder.AddAttribute(30, "LowStockCount", LowStockCount);
            builder.AddAttribute(31, "NearExpiryCount", NearExpiryCount);
            builder.AddAttribute(32, "CountsLoaded", NotifCountsLoaded);
            // The parent's notification callbacks are passed on to the bell, so bell actions reach
            // the parent directly.
            builder.AddAttribute(33, "OnAction", EventCallback.Factory.Create<string>(this, OnNotificationAction));
            builder.AddAttribute(34, "OnRetryTrace", EventCallback.Factory.Create(this, OnRetryTrace));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\n");

            builder.OpenRegion(36);
            RenderSecondScreenButton(builder);
            builder.CloseRegion();
            builder.AddMarkupContent(37, "\n");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "pos-header-theme");
            builder.AddAttribute(40, "role", "radiogroup");
            builder.AddAttribute(41, "aria-label", "界面主题");
            builder.AddAttribute(42, CssScope);
            // Two radio-style buttons; each is marked active by comparing its theme class with
            // ThemeService.ThemeClass.
            RenderThemeButton(builder, 43, ThemeWarm, "切换到白色主题", "pos-theme-dot-white", "白色");
            builder.AddMarkupContent(44, "\n");
            RenderThemeButton(builder, 45, ThemeTeal, "切换到蓝色主题", "pos-theme-dot-blue", "蓝色");
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n");

            // Shared class for the ghost buttons; the exit button uses its own class.
            const string ghostButton = "pos-btn pos-btn-ghost pos-header-btn";
            // Each header button gets its own region at a distinct sequence, so the helper's
            // internal numbers 0 to 5 can repeat across calls.
            RenderHeaderButton(builder, 47, ghostButton, "主副屏对调", OnSwapScreensClick, SwapIconSvg);
            builder.AddMarkupContent(48, "\n");
            RenderHeaderButton(builder, 49, ghostButton, "快捷键帮助 (F1)", OnHelpClick, HelpIconSvg);
            builder.AddMarkupContent(50, "\n");
            RenderHeaderButton(builder, 51, ghostButton, "日结报表", OnDailyReportClick, ReportIconSvg);
            builder.AddMarkupContent(52, "\n");
            RenderHeaderButton(builder, 53, ghostButton, "POS 设置", OnSettingsClick, SettingsIconSvg);
            builder.AddMarkupContent(54, "\n");
            RenderHeaderButton(builder, 55, ghostButton, "交接班", OnShiftClick, ShiftIconSvg);
            builder.AddMarkupContent(56, "\n");
            RenderHeaderButton(builder, 57, ghostButton, "锁屏 (F12)", OnLockClick, LockIconSvg);
            builder.AddMarkupContent(58, "\n");
            RenderHeaderButton(builder, 59, "pos-btn pos-btn-exit pos-header-btn", "退出程序", OnExitClick, ExitIconSvg);

            builder.CloseElement();
        }

        /// <summary>副屏开关按钮：开启时绿色高亮</summary>
        private void RenderSecondScreenButton(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            // The look follows IsSecondScreenOn from the parent. Clicking only raises
            // OnToggleSecondScreen, so the button changes only after the parent flips the value
            // and re-renders this component.
            builder.AddAttribute(1, "style", IsSecondScreenOn ? SecondScreenOnStyle : SecondScreenOffStyle);
            builder.AddAttribute(2, "title", IsSecondScreenOn ? "副屏已开启，点击关闭" : "副屏已关闭，点击开启");
            builder.AddAttribute(3, "aria-pressed", IsSecondScreenOn ? "true" : "false");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleSecondScreenClick));
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "svg");
            builder.AddAttribute(7, "width", "13");
            builder.AddAttribute(8, "height", "13");
            builder.AddAttribute(9, "viewBox", "0 0 24 24");
            builder.AddAttribute(10, "fill", "none");
            builder.AddAttribute(11, "stroke", "currentColor");
            builder.AddAttribute(12, "stroke-width", "2");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.AddAttribute(14, CssScope);
            builder.AddMarkupContent(15, "<rect x=\"2\" y=\"3\" width=\"20\" height=\"14\" rx=\"2\" b-njgj45nwxm></rect>\n<line x1=\"8\" y1=\"21\" x2=\"16\" y2=\"21\" b-njgj45nwxm></line>\n<line x1=\"12\" y1=\"17\" x2=\"12\" y2=\"21\" b-njgj45nwxm></line>");
            // The icon gets one extra line that differs by state. The two branches use distinct
            // sequence numbers, 16 and 17, so the diff treats them as different frames.
            if (IsSecondScreenOn)
            {
                builder.AddMarkupContent(16, "<line x1=\"6\" y1=\"10\" x2=\"18\" y2=\"10\" b-njgj45nwxm></line>");
            }
            else
            {
                builder.AddMarkupContent(17, "<line x1=\"5\" y1=\"6\" x2=\"19\" y2=\"14\" b-njgj45nwxm></line>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n");

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, "副屏 ");
            builder.AddContent(22, IsSecondScreenOn ? "开" : "关");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>主题单选按钮</summary>
        private void RenderThemeButton(RenderTreeBuilder builder, int sequence, string theme, string title, string dotClass, string label)
        {
            // Exact string comparison; if ThemeService.ThemeClass holds neither constant, neither
            // button is active.
            bool active = ThemeService.ThemeClass == theme;
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // An inactive button's class ends with a trailing space, which does not affect
            // selector matching.
            builder.AddAttribute(2, "class", "pos-header-theme-btn " + (active ? "active" : ""));
            builder.AddAttribute(3, "role", "radio");
            builder.AddAttribute(4, "aria-checked", active);
            builder.AddAttribute(5, "title", title);
            // The lambda captures this call's theme, so each button switches to its own theme.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnThemeSelectClick(theme)));
            builder.AddAttribute(7, CssScope);
            builder.AddMarkupContent(8, "<span class=\"pos-theme-dot " + dotClass + "\" aria-hidden=\"true\" b-njgj45nwxm></span>\n");
            // The label is concatenated into raw markup without escaping; both callers pass fixed
            // text.
            builder.AddMarkupContent(9, "<span b-njgj45nwxm>" + label + "</span>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>右侧功能图标按钮</summary>
        private void RenderHeaderButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, Func<Task> onClick, string iconMarkup)
        {
            // The region keeps the helper's internal sequence numbers separate from the caller's.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "title", title);
            // onClick takes no arguments; the factory wraps it so the MouseEventArgs is ignored.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, CssScope);
            builder.AddMarkupContent(5, iconMarkup);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>开始初始化</summary>
        protected override void OnInitialized()
        {
            // 订阅主题变更 — 主题切换后顶栏立即刷新
            ThemeService.OnThemeChanged += OnThemeStateChanged;

            // Keeps the default name when SystemInfo is missing or its name is empty.
            if (SystemContext.SystemInfo != null && !string.IsNullOrEmpty(SystemContext.SystemInfo.Name))
            {
                StoreName = SystemContext.SystemInfo.Name;
            }
            // 从 CurrentUser 拿账号名
            if (CurrentUser.IsAuthenticated)
            {
                // An unauthenticated user, or a null UserName, keeps the placeholder label.
                CashierName = CurrentUser.UserName ?? "收银员";
            }
            // A due time of zero fires the first tick at once, then every 30 seconds. The field
            // write happens on a thread-pool thread and the redraw is marshalled through
            // InvokeAsync; its task is discarded, so errors from it are not observed.
            TickTimer = new System.Threading.Timer(_ =>
            {
                CurrentTime = DateTime.Now.ToString("HH:mm");
                _ = InvokeAsync(StateHasChanged);
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(30));

            // 心跳 15s 一次，初始视为 Online
            CurrentNetStatus = NetStatus.Online;
            // The first check runs after 5 seconds, then every 15. The async lambda becomes an
            // async void timer callback, so the try blocks are what keep exceptions inside it.
            HealthTimer = new System.Threading.Timer(async _ =>
            {
                bool unreachable = false;
                try
                {
                    bool isAlive = false;
                    // isAlive is set only inside a delegate run through the component's
                    // dispatcher. If InvokeAsync completes, the status is Online; only an
                    // exception leads to Offline.
                    await InvokeAsync(() => { isAlive = true; });
                    NetStatus newStatus = isAlive ? NetStatus.Online : NetStatus.Offline;
                    // A redraw is requested only when the status actually changes.
                    if (newStatus != CurrentNetStatus)
                    {
                        CurrentNetStatus = newStatus;
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch
                {
                    unreachable = true;
                }
                // An exception from the probe moves the status to Offline once; if it is already
                // Offline nothing more happens. The inner catch swallows a failure of the redraw
                // request itself.
                if (unreachable && CurrentNetStatus != NetStatus.Offline)
                {
                    // 直接置 Offline + 强制刷新
                    CurrentNetStatus = NetStatus.Offline;
                    try { await InvokeAsync(StateHasChanged); }
                    catch { }
                }
            }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15));
        }

        // ========================================================================
        // 增量渲染优化: 重写 ShouldRender 仅在显示绑定值实际变化时返回 true。
        // ========================================================================
        private string PrevTime = string.Empty;
        /// <summary>
        /// Cached copies of displayed values, all updated together in ShouldRender.
        /// </summary>
        private NetStatus PrevNetStatus = NetStatus.Checking;
        // 缓存影响显示的状态字段，赋值统一在 ShouldRender 内完成。
        private string PrevCashierName = string.Empty;
        /// <summary>
        /// -1 differs from an all-zero total, so the first comparison reports a change even when
        /// every count is 0.
        /// </summary>
        private int PrevNotifTotal = -1;

        /// <summary>
        /// These start values match a bar with no held orders, counts not loaded and the second
        /// screen off.
        /// </summary>
        private int PrevHangCount = 0;
        private bool PrevNotifCountsLoaded = false;
        private bool PrevSecondScreenOn = false;
        // 上次渲染到顶部栏的授权异常原因
        private string PrevLicenseHint = string.Empty;

        /// <summary>
        /// Blazor calls this before every render except the first. It returns false when no tracked
        /// value differs from its cached copy; otherwise it refreshes every cache and allows the
        /// render. A displayed value missing from this list will not trigger a redraw by itself.
        /// </summary>
        protected override bool ShouldRender()
        {
            int hangCount = Session.HangOrders.Count;
            // Only the sum of the four notification counts is cached.
            int notifTotal = TraceFailedCount + TracePendingCount + LowStockCount + NearExpiryCount;
            bool timeChanged = CurrentTime != PrevTime;
            bool netChanged = CurrentNetStatus != PrevNetStatus;
            bool hangChanged = hangCount != PrevHangCount;
            bool cashierChanged = CashierName != PrevCashierName;
            bool notifChanged = notifTotal != PrevNotifTotal;
            bool countsLoadedChanged = NotifCountsLoaded != PrevNotifCountsLoaded;
            bool secondScreenChanged = IsSecondScreenOn != PrevSecondScreenOn;
            bool licenseHintChanged = LicenseHint != PrevLicenseHint;
            // 主题变化也需重绘（主题按钮选中状态）
            bool themeChanged = ThemeService.ThemeClass != PrevThemeClass;
            bool anyChanged = timeChanged || netChanged || hangChanged || cashierChanged || notifChanged || countsLoadedChanged || secondScreenChanged || licenseHintChanged || themeChanged;
            // For example, a tick at 10:15 after a render at 10:15, with nothing else changed,
            // returns false, and the timer's redraw request is dropped.
            if (!anyChanged)
            {
                return false;
            }
            // 每次通过都刷新全部缓存，保证缓存与显示一致
            PrevTime = CurrentTime;
            PrevNetStatus = CurrentNetStatus;
            PrevHangCount = hangCount;
            PrevCashierName = CashierName;
            PrevNotifTotal = notifTotal;
            PrevNotifCountsLoaded = NotifCountsLoaded;
            PrevSecondScreenOn = IsSecondScreenOn;
            PrevLicenseHint = LicenseHint;
            PrevThemeClass = ThemeService.ThemeClass;
            return true;
        }

        /// <summary>组件首次挂载时拉取授权状态 chip.</summary>
        protected override async Task OnInitializedAsync()
        {
            // If validation has to wait, the bar first renders without the chip. Once the hint is
            // set it renders again, because ShouldRender sees LicenseHint change.
            await RefreshLicenseHintAsync();
        }

        /// <summary>刷新授权状态提示文字.</summary>
        private async Task RefreshLicenseHintAsync()
        {
            try
            {
                Jalvanor.Erp.Licensing.Verifier.LicenseValidationResult result = await LicenseVerifier.ValidateAsync();
                // A null result or a Valid status clears the hint. Any other status shows its
                // Reason, or the fixed fallback text when Reason is null.
                LicenseHint = (result == null || result.Status == Jalvanor.Erp.Licensing.Verifier.LicenseValidationStatus.Valid) ? string.Empty : (result.Reason ?? "授权异常");
            }
            catch
            {
                LicenseHint = string.Empty; // 校验失败 → 静默跳过不显示 chip
            }
        }

        /// <summary>点击授权 chip → 打开激活码输入弹窗.</summary>
        private async Task OnLicenseChipClick()
        {
            // The null check covers clicks made before the modal reference is captured.
            if (UcLicenseModal != null) await UcLicenseModal.OpenAsync();
        }

        /// <summary>激活码弹窗引用.</summary>
        private LicenseActivationModal? UcLicenseModal;

        /// <summary>反馈回路: 弹窗入账成功回调，刷新顶部栏 chip 状态.</summary>
        private async Task OnLicenseActivated() => await RefreshLicenseHintAsync();

        /// <summary>
        /// Each click wrapper raises its parent callback only when one is bound; HasDelegate is
        /// false for a default EventCallback.
        /// </summary>
        private async Task OnLockClick()
        {
            if (OnLock.HasDelegate)
            {
                await OnLock.InvokeAsync();
            }
        }

        private async Task OnShiftClick()
        {
            if (OnShift.HasDelegate)
            {
                await OnShift.InvokeAsync();
            }
        }

        private async Task OnHelpClick()
        {
            if (OnHelp.HasDelegate)
            {
                await OnHelp.InvokeAsync();
            }
        }

        private async Task OnDailyReportClick()
        {
            if (OnDailyReport.HasDelegate)
            {
                await OnDailyReport.InvokeAsync();
            }
        }

        private async Task OnSettingsClick()
        {
            if (OnSettings.HasDelegate)
            {
                await OnSettings.InvokeAsync();
            }
        }

        private async Task OnExitClick()
        {
            if (OnExit.HasDelegate)
            {
                await OnExit.InvokeAsync();
            }
        }

        private async Task OnSwitchCashierClick()
        {
            if (OnSwitchCashier.HasDelegate)
            {
                await OnSwitchCashier.InvokeAsync();
            }
        }

        private async Task OnToggleSecondScreenClick()
        {
            if (OnToggleSecondScreen.HasDelegate)
            {
                await OnToggleSecondScreen.InvokeAsync();
            }
        }

        private async Task OnSwapScreensClick()
        {
            if (OnSwapScreens.HasDelegate)
            {
                await OnSwapScreens.InvokeAsync();
            }
        }

        /// <summary>主题变更回调 — 重绘顶栏</summary>
        private void OnThemeStateChanged()
        {
            // The redraw request is not awaited. The try catches only a synchronous throw from
            // InvokeAsync, not a failure of the returned task.
            try { _ = InvokeAsync(StateHasChanged); }
            catch { }
        }

        /// <summary>主题选项被点击 — 交给 ThemeService 切换</summary>
        private async Task OnThemeSelectClick(string theme)
        {
            // The service owns the new theme state. If it raises OnThemeChanged, the redraw comes
            // back through OnThemeStateChanged and the theme check in ShouldRender.
            await ThemeService.SetThemeAsync(theme);
        }

        // ========================================================================
        // Dispose 清理
        // ========================================================================
        /// <summary>Dispose — 释放 TickTimer / HealthTimer 并取消主题订阅</summary>
        public void Dispose()
        {
            // Disposing the timers stops future callbacks; a callback already running may still
            // finish and call InvokeAsync.
            TickTimer?.Dispose();
            HealthTimer?.Dispose();
            // 取消订阅 — 防止 Dispose 后仍收到 ThemeService.OnThemeChanged 回调
            ThemeService.OnThemeChanged -= OnThemeStateChanged;
        }
    }
}
