/*
 * Renders a two-tab page: one tab signs the logged-in operator in to and out of the
 * medical-insurance service, the other lists pharmacists and submits attendance for a selected
 * one. The page loads the operator's stored sign state on start, and loads the pharmacist list
 * only when its tab is first opened or searched. The sign number lives in two places: vSignNo for
 * display and CurrentUser.SignNo for calls. Sign-in writes both, sign-out clears both, and
 * attendance reads CurrentUser.SignNo. Blocking service and data calls run through Task.Run, and
 * each handler reports failure through the message service instead of throwing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// The tree is built by hand in BuildRenderTree, so the sequence numbers passed to the builder must
/// stay fixed per source position for Blazor's diffing to match old and new frames.
/// </summary>
[Route("/management/yb/login-logout")]
public class YbPage9001 : ComponentBase
{
    [Inject] private YbAttenLogDal AttenLogDal { get; set; } = null!;
    [Inject] private YbSignInDal YbSignInDal { get; set; } = null!;
    [Inject] private SysUserAccountDal SysUserAccountDal { get; set; } = null!;
    [Inject] private IMedicalSiService Si { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// Only "signin" selects the sign-in card. Any other value renders the pharmacist tab, so the
    /// two tab strings must match the literals used in BuildRenderTree and OnTabClick.
    /// </summary>
    private string ActiveTab = "signin";
    private string vSignNo = "";
    private string vLoginName = "";
    private string vUserName = "";
    /// <summary>
    /// Drives which of the two sign buttons is enabled and whether the sign number is shown. It is
    /// set from the stored sign number on load and changed only after a successful sign-in or
    /// sign-out.
    /// </summary>
    private bool IsSignedIn = false;
    /// <summary>
    /// One flag serves both sign buttons, so both show a spinner while either call runs.
    /// </summary>
    private bool SignInLoading = false;

    // ========== 药师考勤 ==========
    private string vPharmacistKeyword = "";
    private List<YbAttenLogDal.PharmacistRow> PharmacistList = new();
    /// <summary>
    /// The table is single-select, so at most one row is expected here. The attendance handler
    /// reads only the first entry.
    /// </summary>
    private List<YbAttenLogDal.PharmacistRow> PharmacistSelectedRows = new();
    private bool PharmacistLoading = false;
    private bool PharmacistSubmitting = false;
    /// <summary>
    /// Set only after a successful load, so a failed load is retried the next time the pharmacist
    /// tab is opened.
    /// </summary>
    private bool PharmacistLoaded = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tab bar and the active tab's body go inside FrameContainer's ChildContent. The style
        // block is emitted after it as a sibling.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(2, "<div class=\"page-title\">签到及药师考勤</div>");
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "yb-tab-bar");
            content.OpenElement(5, "button");
            // The active class is recomputed on every render from ActiveTab, so the highlighted
            // tab follows OnTabClick without extra state.
            content.AddAttribute(6, "class", "yb-tab-btn " + (ActiveTab == "signin" ? "active" : ""));
            content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTabClick("signin")));
            content.AddMarkupContent(8, "医保签到/签退");
            content.CloseElement();
            content.OpenElement(10, "button");
            content.AddAttribute(11, "class", "yb-tab-btn " + (ActiveTab == "pharmacist" ? "active" : ""));
            content.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTabClick("pharmacist")));
            content.AddMarkupContent(13, "药师考勤");
            content.CloseElement();
            content.CloseElement();

            // The two branches use disjoint sequence ranges (14–59 and 60–166), so switching tabs
            // replaces one subtree with the other rather than diffing unrelated frames against
            // each other.
            if (ActiveTab == "signin")
            {
                RenderSignInStage(content);
            }
            else
            {
                RenderPharmacistList(content);
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(168, "<style>\n    .yb-tab-bar {\n        display: flex;\n        gap: 4px;\n        padding: 8px 16px;\n        border-bottom: 1px solid #e2e8f0;\n    }\n    .yb-tab-btn {\n        padding: 6px 16px;\n        border-radius: 6px;\n        font-size: 13px;\n        font-weight: 500;\n        cursor: pointer;\n        transition: all 0.2s;\n        border: none;\n        background: #f1f5f9;\n        color: #475569;\n    }\n    .yb-tab-btn:hover {\n        background: #e2e8f0;\n    }\n    .yb-tab-btn.active {\n        background: #2563eb;\n        color: white;\n    }\n\n    /* 签到舞台：在内容区剩余高度内整体水平+垂直居中 */\n    .yb-signin-stage {\n        flex: 1;\n        min-height: 0;\n        display: flex;\n        align-items: center;\n        justify-content: center;\n        padding: 24px;\n        overflow: auto;\n    }\n\n    .yb-signin-card {\n        width: 100%;\n        max-width: 420px;\n        background: #fff;\n        border: 1px solid #eef0f4;\n        border-radius: 20px;\n        box-shadow: 0 12px 40px rgba(15, 23, 42, 0.08);\n        padding: 40px 36px 32px;\n        text-align: center;\n    }\n\n    .yb-signin-icon {\n        width: 72px;\n        height: 72px;\n        margin: 0 auto 18px;\n        border-radius: 50%;\n        display: flex;\n        align-items: center;\n        justify-content: center;\n    }\n    .yb-signin-icon .material-symbols-outlined {\n        font-size: 38px;\n    }\n    .yb-signin-icon.on {\n        background: #e7f7ee;\n        color: #16a34a;\n    }\n    .yb-signin-icon.off {\n        background: #eef2ff;\n        color: #2563eb;\n    }\n\n    .yb-signin-card-title {\n        font-size: 20px;\n        font-weight: 700;\n        color: #1e293b;\n        margin-bottom: 6px;\n    }\n    .yb-signin-card-sub {\n        font-size: 13px;\n        color: #94a3b8;\n        margin-bottom: 24px;\n    }\n\n    .yb-signin-operator {\n        display: inline-flex;\n        align-items: center;\n        gap: 8px;\n        background: #f8fafc;\n        border: 1px solid #f1f5f9;\n        border-radius: 999px;\n        padding: 8px 18px;\n        margin-bottom: 26px;\n        font-size: 14px;\n        color: #475569;\n    }\n    .yb-signin-operator .material-symbols-outlined {\n        font-size: 18px;\n        color: #94a3b8;\n    }\n\n    .yb-signin-status-label {\n        font-size: 13px;\n        color: #94a3b8;\n        margin-bottom: 12px;\n    }\n\n    .yb-signin-badge {\n        display: inline-flex;\n        align-items: center;\n        gap: 8px;\n        font-size: 16px;\n        font-weight: 600;\n        padding: 8px 22px;\n        border-radius: 999px;\n    }\n    .yb-signin-badge .dot {\n        width: 8px;\n        height: 8px;\n        border-radius: 50%;\n        background: currentColor;\n    }\n    .yb-signin-badge.on {\n        background: #e7f7ee;\n        color: #16a34a;\n    }\n    .yb-signin-badge.off {\n        background: #f1f5f9;\n        color: #64748b;\n    }\n\n    .yb-signin-no {\n        font-size: 13px;\n        color: #64748b;\n        margin-top: 14px;\n    }\n    .yb-signin-no b {\n        color: #1e293b;\n        font-weight: 600;\n    }\n\n    .yb-signin-actions {\n        display: flex;\n        gap: 12px;\n        margin-top: 28px;\n    }\n</style>");
    }

    /// <summary>
    /// Builds the centred sign-in card: the status icon, the operator name, a signed or unsigned
    /// badge, the sign number when one exists, and the two action buttons.
    /// </summary>
    private void RenderSignInStage(RenderTreeBuilder builder)
    {
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "yb-signin-stage");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "yb-signin-card");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "yb-signin-icon " + (IsSignedIn ? "on" : "off"));
        builder.AddMarkupContent(20, "<span class=\"material-symbols-outlined\">health_and_safety</span>");
        builder.CloseElement();
        builder.AddMarkupContent(22, "<div class=\"yb-signin-card-title\">医保签到 / 签退</div>");
        builder.AddMarkupContent(23, "<div class=\"yb-signin-card-sub\">每日开展医保业务前，请先完成医保签到</div>");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "yb-signin-operator");
        builder.AddMarkupContent(26, "<span class=\"material-symbols-outlined\">badge</span>");
        builder.OpenElement(27, "span");
        builder.AddContent(28, vLoginName);
        // The separator is added only when a user name exists. For example, login "op01" with an
        // empty user name shows just "op01".
        builder.AddContent(29, string.IsNullOrEmpty(vUserName) ? "" : " · " + vUserName);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(31, "<div class=\"yb-signin-status-label\">当前状态</div>");
        if (IsSignedIn)
        {
            builder.AddMarkupContent(32, "<div class=\"yb-signin-badge on\"><span class=\"dot\"></span>已签到</div>");
        }
        else
        {
            builder.AddMarkupContent(33, "<div class=\"yb-signin-badge off\"><span class=\"dot\"></span>未签到</div>");
        }

        // Both conditions are needed. Right after load, IsSignedIn comes from a non-empty stored
        // number, but the guard also keeps an empty number from showing an empty label.
        if (IsSignedIn && !string.IsNullOrEmpty(vSignNo))
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "yb-signin-no");
            builder.AddMarkupContent(36, "签到号：");
            builder.OpenElement(37, "b");
            builder.AddContent(38, vSignNo);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "yb-signin-actions");
        builder.OpenComponent<AntDesign.Button>(41);
        builder.AddAttribute(42, "Type", "primary");
        builder.AddAttribute(43, "Size", "large");
        builder.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSignInClick));
        // The sign-in and sign-out buttons are disabled in opposite states, so only the action
        // matching the current state can be clicked.
        builder.AddAttribute(45, "Disabled", IsSignedIn);
        builder.AddAttribute(46, "Loading", SignInLoading);
        builder.AddAttribute(47, "Style", "flex:1;height:46px;border-radius:10px;font-size:15px;");
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(49, "医保签到")));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(51);
        builder.AddAttribute(52, "Danger", true);
        builder.AddAttribute(53, "Size", "large");
        builder.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSignOutClick));
        builder.AddAttribute(55, "Disabled", !IsSignedIn);
        builder.AddAttribute(56, "Loading", SignInLoading);
        builder.AddAttribute(57, "Style", "flex:1;height:46px;border-radius:10px;font-size:15px;");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(59, "医保签退")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Fills ListPageLayout's three slots: search inputs, the attendance button, and the table with
    /// its loading overlay.
    /// </summary>
    private void RenderPharmacistList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPageLayout>(60);
        builder.AddAttribute(61, "SearchContent", (RenderFragment)(search =>
        {
            search.OpenElement(62, "div");
            search.AddAttribute(63, "class", "search-field");
            search.AddMarkupContent(64, "<span class=\"search-field-label\">药师姓名:</span>");
            search.OpenComponent<AntDesign.Input<string>>(65);
            search.AddAttribute(66, "Placeholder", "请输入药师姓名");
            search.AddAttribute(67, "Style", "width: 200px;");
            search.AddAttribute(68, "Value", vPharmacistKeyword);
            // Two-way binding for the keyword. Typing only updates the field; the list reloads
            // only on search or reset.
            search.AddAttribute(69, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vPharmacistKeyword = value));
            search.AddAttribute(70, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => vPharmacistKeyword));
            search.CloseComponent();
            search.CloseElement();
            search.OpenComponent<AntDesign.Button>(72);
            search.AddAttribute(73, "Type", "primary");
            search.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            search.AddAttribute(75, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(76, "查询")));
            search.CloseComponent();
            search.OpenComponent<AntDesign.Button>(78);
            search.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            search.AddAttribute(80, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(81, "重置")));
            search.CloseComponent();
        }));
        builder.AddAttribute(82, "ButtonContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<AntDesign.Button>(83);
            buttons.AddAttribute(84, "Type", "primary");
            buttons.AddAttribute(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAttendanceClick));
            buttons.AddAttribute(86, "Ghost", true);
            buttons.AddAttribute(87, "Loading", PharmacistSubmitting);
            buttons.AddAttribute(88, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(89, "考勤签到")));
            buttons.CloseComponent();
        }));
        builder.AddAttribute(90, "TableContent", (RenderFragment)(table =>
        {
            table.OpenComponent<BootstrapBlazor.Components.Table<YbAttenLogDal.PharmacistRow>>(91);
            // The list is passed as-is. Each load assigns a new list, which is what makes the
            // table see new data.
            table.AddAttribute(92, "Items", (IEnumerable<YbAttenLogDal.PharmacistRow>)PharmacistList);
            table.AddAttribute(93, "IsBordered", true);
            table.AddAttribute(94, "ShowEmpty", true);
            table.AddAttribute(95, "EmptyText", "未查询到相关数据");
            // Single-select with ClickToSelect means clicking a row selects it.
            // SelectedRowsChanged writes the selection back so OnAttendanceClick can read it.
            table.AddAttribute(96, "IsMultipleSelect", false);
            table.AddAttribute(97, "ShowToolbar", false);
            table.AddAttribute(98, "ShowSearch", false);
            table.AddAttribute(99, "ShowExtendButtons", false);
            table.AddAttribute(100, "ShowDefaultButtons", false);
            table.AddAttribute(101, "IsPagination", false);
            table.AddAttribute(102, "ClickToSelect", true);
            // Virtual scrolling needs the fixed height given next. Pagination is off, so every
            // loaded row lives in one scrolling table.
            table.AddAttribute(103, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            table.AddAttribute(104, "Height", (int?)600);
            table.AddAttribute(105, "SelectedRows", PharmacistSelectedRows);
            table.AddAttribute(106, "SelectedRowsChanged", EventCallback.Factory.Create<List<YbAttenLogDal.PharmacistRow>>(this, value => PharmacistSelectedRows = value));
            table.AddAttribute(107, "TableColumns", (RenderFragment<YbAttenLogDal.PharmacistRow>)(context => columns =>
            {
                columns.OpenComponent<BootstrapBlazor.Components.TableColumn<YbAttenLogDal.PharmacistRow, string>>(108);
                columns.AddAttribute(109, "Text", "序号");
                columns.AddAttribute(110, "Width", (int?)60);
                columns.AddAttribute(111, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
                // The serial column binds to LoginName only to satisfy TableColumn's field
                // parameters. Its Template replaces the displayed value.
                columns.AddAttribute(112, "Field", context.LoginName);
                columns.AddAttribute(113, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.LoginName = value));
                columns.AddAttribute(114, "FieldExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => context.LoginName));
                columns.AddAttribute(115, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<YbAttenLogDal.PharmacistRow, string>>)(item => cell =>
                {
                    // The row number comes from the row's position in the list plus one. For
                    // example, the first row gives IndexOf 0, shown as 1. A row not found in the
                    // list would show 0.
                    cell.AddContent(116, PharmacistList.IndexOf(item.Row) + 1);
                }));
                columns.CloseComponent();

                // Each helper call gets a start sequence seven apart, matching the span
                // RenderColumn would use without a region. OpenRegion inside the helper makes its
                // own numbering local anyway.
                RenderColumn(columns, 118, "登录名", 120, context.LoginName, value => context.LoginName = value, () => context.LoginName);
                RenderColumn(columns, 125, "姓名", 120, context.UserName, value => context.UserName = value, () => context.UserName);
                RenderColumn(columns, 132, "电话", 140, context.Phone, value => context.Phone = value, () => context.Phone);
                RenderColumn(columns, 139, "身份证号", 180, context.IDCardNo, value => context.IDCardNo = value, () => context.IDCardNo);
                RenderColumn(columns, 146, "医保药师代码", 160, context.YBPharmacistCode, value => context.YBPharmacistCode = value, () => context.YBPharmacistCode);
                RenderColumn(columns, 153, "注册证号", 160, context.PharmacistRegistNo, value => context.PharmacistRegistNo = value, () => context.PharmacistRegistNo);
                RenderColumn(columns, 160, "岗位", 100, context.Post, value => context.Post = value, () => context.Post);
            }));
            table.CloseComponent();

            if (PharmacistLoading)
            {
                table.AddMarkupContent(166, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\n                            <span>数据加载中...</span></div></div>");
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one bound text column. The setter and expression let TableColumn read and write the
    /// given PharmacistRow property.
    /// </summary>
    private void RenderColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value,
        Action<string> setter, System.Linq.Expressions.Expression<Func<string>> expression)
    {
        // The region scopes the fixed sequence numbers 0–5 below, so calling this helper several
        // times with the same inner numbers does not confuse diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<YbAttenLogDal.PharmacistRow, string>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        builder.AddAttribute(3, "Field", value);
        builder.AddAttribute(4, "FieldChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.AddAttribute(5, "FieldExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Only the sign state is loaded at start. The pharmacist list waits until its tab is opened.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadUserInfo();
    }

    private async Task OnTabClick(string tab)
    {
        // Clicking the tab that is already active does nothing, which avoids a reload.
        if (ActiveTab == tab) return;
        ActiveTab = tab;
        // After a successful first load, returning to this tab keeps the existing list. Search or
        // reset is needed to refresh it.
        if (tab == "pharmacist" && !PharmacistLoaded)
        {
            await LoadPharmacists();
        }
    }

    // ==================== 签到 / 签退 ====================

    private async Task LoadUserInfo()
    {
        try
        {
            // An unauthenticated user leaves every field at its default, so the card shows no name
            // and an unsigned state.
            if (!CurrentUser.IsAuthenticated)
                return;

            // The data access call is synchronous, so it runs on the thread pool to keep the
            // circuit responsive. A missing user Id is passed as an empty Guid.
            var user = await Task.Run(() => SysUserAccountDal.GetCurrentUser(CurrentUser.Id ?? Guid.Empty, CurrentUser.TenantId));
            if (user != null)
            {
                vLoginName = CurrentUser.LoginName ?? "";
                vUserName = user.UserName ?? "";
                vSignNo = user.SignNo ?? "";
                // The signed state is inferred from the stored sign number alone. For example, a
                // stored "" gives IsSignedIn false and enables only the sign-in button.
                IsSignedIn = !string.IsNullOrEmpty(user.SignNo);
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载用户信息失败: " + ex.Message);
        }
    }

    /// <summary>
    /// 签到：调用 Medical Service 的 Login(1901)，失败则显示错误，不进行任何数据更新。
    /// </summary>
    private async Task OnSignInClick()
    {
        try
        {
            // An EventCallback handler re-renders when it first yields and again when it finishes,
            // so the spinner appears once the first await is pending. The finally block below
            // clears it on every exit path.
            SignInLoading = true;

            if (!CurrentUser.IsAuthenticated)
            {
                await Message.Warning("当前未登录，请先登录系统用户");
                return;
            }

            // The request carries only the interface number. The service is expected to fill in
            // Output and return the sign number.
            var para = new SiInterfaceParameter();
            para.Input.infno = "1901";

            string signNo = string.Empty;
            // The lambda captures para, so ref passes the captured variable itself. Whatever
            // Si.Login writes into para, including a replaced instance, is what the error check
            // below reads.
            await Task.Run(() => { signNo = Si.Login(ref para); });

            // The error is checked first, so a sign number returned together with an error is
            // discarded and nothing changes.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("医保签到失败: " + para.Output.Error);
                return;
            }

            // An empty result with no error is still treated as failure, so IsSignedIn never
            // becomes true without a number to sign out with.
            if (string.IsNullOrEmpty(signNo))
            {
                await Message.Error("医保签到未返回 sign_no，请检查医保网关配置");
                return;
            }

            vSignNo = signNo;
            // Sign-out and attendance read the number from CurrentUser, so it must be set here as
            // well as in the display field.
            CurrentUser.SignNo = signNo;
            IsSignedIn = true;

            await Message.Success("签到成功！");
        }
        catch (Exception ex)
        {
            await Message.Error("签到失败: " + ex.Message);
        }
        finally
        {
            SignInLoading = false;
        }
    }

    /// <summary>
    /// 签退：调用 Medical Service 的 LoginOff(9001)，失败则显示错误，不进行任何数据更新。
    /// </summary>
    private async Task OnSignOutClick()
    {
        try
        {
            SignInLoading = true;

            if (!CurrentUser.IsAuthenticated)
            {
                await Message.Warning("当前未登录");
                return;
            }

            var para = new SiInterfaceParameter();
            para.Input.infno = "9001";
            // The number sent is the one held on CurrentUser, set by a sign-in on this page or
            // elsewhere.
            para.Input.sign_no = CurrentUser.SignNo;

            await Task.Run(() => { Si.Logout(ref para); });

            // On error the handler returns before clearing anything, so the page keeps showing the
            // signed-in state and number.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
               await Message.Error("医保签退失败: " + para.Output.Error);
                return;
            }

            // The in-memory number is cleared before the stored one. If the data call throws, the
            // catch reports it while vSignNo is already empty and IsSignedIn stays true, keeping
            // the sign-out button enabled.
            vSignNo = "";
            CurrentUser.SignNo = "";
            // Writes empty values for the operator identified by UserCode. That stored number is
            // what LoadUserInfo reads to decide the signed state on the next load.
            await Task.Run(() => YbSignInDal.UpdateSignInfo(CurrentUser.UserCode, "", ""));
            IsSignedIn = false;
            await Message.Success("签退成功！");
        }
        catch (Exception ex)
        {
            await Message.Error("签退失败: " + ex.Message);
        }
        finally
        {
            SignInLoading = false;
        }
    }

    // ==================== 药师考勤 ====================

    private async Task LoadPharmacists()
    {
        // The explicit render shows the overlay before the data call starts. InvokeAsync is used
        // because this method is reached from several handlers.
        PharmacistLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // The current keyword filters the query. An empty keyword, as after reset, is passed
            // through unchanged.
            PharmacistList = await Task.Run(() => AttenLogDal.ListPharmacists(vPharmacistKeyword));
            PharmacistLoaded = true;
        }
        catch (Exception ex)
        {
            await Message.Error("加载药师列表失败: " + ex.Message);
        }
        finally
        {
            // Runs on success and failure alike. On failure the previous list stays in place and
            // only the overlay is removed.
            PharmacistLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnSearchClick()
    {
        await LoadPharmacists();
    }

    private async Task OnResetClick()
    {
        // The keyword is cleared before reloading, so the bound input empties and the query runs
        // with no filter.
        vPharmacistKeyword = "";
        await LoadPharmacists();
    }

    /// <summary>
    /// 考勤签到：把选中药师作为 Person 信息，调用 FaceHisCallAtten 做远程考勤。
    /// psn_cert_type 固定为 "01"（身份证），sign_no 使用当前已登录的操作员签到号。
    /// </summary>
    private async Task OnAttendanceClick()
    {
        // A null selection list and an empty one both end up here, and only the first selected row
        // is used.
        var selected = PharmacistSelectedRows?.FirstOrDefault();
        if (selected is null)
        {
            await Message.Warning("请先选中一条药师记录");
            return;
        }

        // This is checked after selection but before the submitting flag, so a warning here leaves
        // the button state untouched.
        if (!CurrentUser.IsAuthenticated)
        {
            await Message.Warning("当前未登录，无法调用医保中心");
            return;
        }

        // A render is forced so the button spinner appears before the service call blocks on the
        // thread pool.
        PharmacistSubmitting = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "FACEHIS";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Input.psn_cert_type = "01";
            // Missing identity fields are sent as empty strings rather than nulls. The service
            // decides whether empty values are acceptable.
            para.Input.certno = selected.IDCardNo ?? string.Empty;
            para.Person.Name = selected.UserName ?? string.Empty;
            para.Person.PersonalCode = selected.YBPharmacistCode ?? string.Empty;

            // As with sign-in, ref passes the captured para, so the Output read below is whatever
            // the service left in it.
            await Task.Run(() => Si.FaceHisCallAtten(ref para));

            // Success is judged only by an empty Output.Error. Nothing on the page changes on
            // either outcome besides the message.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("考勤失败: " + para.Output.Error);
                return;
            }

            await Message.Success("考勤成功！");
        }
        catch (Exception ex)
        {
            await Message.Error("考勤失败: " + ex.Message);
        }
        finally
        {
            // Cleared in finally so the attendance button is re-enabled after an error, an
            // exception or success.
            PharmacistSubmitting = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
