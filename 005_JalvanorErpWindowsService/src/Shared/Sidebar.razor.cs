/*
 * Renders the application's navigation sidebar as a hand-built Blazor render tree, using the menu
 * list that AppMenuRegistry returns. OnInitialized loads the items, opens any group whose child
 * matches the current URL, and subscribes to NavigationManager.LocationChanged. Every later
 * navigation re-runs that expansion and re-renders, and Dispose removes the subscription. Items
 * the user lacks permission for are still drawn, marked as denied, and their click handlers return
 * before navigating. The collapsed or expanded state is kept locally and reported to the parent
 * through OnCollapseChanged, and the CSS is emitted as an inline style block after the sidebar
 * markup.
 */
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Shared;
/// <summary>
/// Implements IDisposable only so Dispose can detach the LocationChanged handler added in
/// OnInitialized.
/// </summary>
public class Sidebar : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
{
    [Microsoft.AspNetCore.Components.Inject]
    private Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject]
    private Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Expansion state is stored on the item objects themselves (IsExpanded), so ToggleMenu and
    /// ExpandActiveParent change these entries in place rather than keeping a separate set.
    /// </summary>
    private System.Collections.Generic.List<Jalvanor.Erp.Windows.Service.Services.AppMenuItem> MenuItems = new();

    protected override void OnInitialized()
    {
        // 从 AppMenuRegistry 构建菜单，按权限过滤在渲染时生效（点不到无权限菜单）
        MenuItems = Jalvanor.Erp.Windows.Service.Services.AppMenuRegistry.BuildMenuItems();
        // Must run after MenuItems is assigned, because it iterates that list. Running it before
        // the first render means the group holding the landing page already shows as open.
        ExpandActiveParent();
        // Paired with the unsubscribe in Dispose; without it, the NavigationManager would keep a
        // reference to this component and call it after it has gone.
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// A null or empty code means the entry needs no permission; otherwise the decision belongs to
    /// CurrentUser.HasPermission. For example, "" gives true without asking the user object.
    /// </summary>
    private bool CanAccess(string permCode) =>
        string.IsNullOrEmpty(permCode) || CurrentUser.HasPermission(permCode);

    // 无子菜单的菜单项：点击导航
    private void OnSingleClick(Jalvanor.Erp.Windows.Service.Services.AppMenuItem item)
    {
        // Denied items still receive an onclick handler when rendered, so this check is what
        // actually prevents navigation.
        if (!CanAccess(item.PermCode)) return;
        Navigate(item.Path);
    }
    // 子菜单：点击导航
    private void OnChildClick(Jalvanor.Erp.Windows.Service.Services.AppSubMenuItem child)
    {
        // Same guard for child entries, whose rendered div also always gets a click handler.
        if (!CanAccess(child.PermCode)) return;
        Navigate(child.Path);
    }
    private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
    {
        // Opens the group containing the new page. Groups the user opened by hand stay open,
        // because expansion here only ever sets true.
        ExpandActiveParent();
        // The event does not arrive through one of this component's own EventCallbacks, so Blazor
        // does not re-render on its own; without this call the active highlight would lag behind
        // the URL.
        StateHasChanged();
    }
    /// <summary>
    /// Called through an EventCallback, so Blazor re-renders after the flip without an explicit
    /// StateHasChanged.
    /// </summary>
    private void ToggleMenu(Jalvanor.Erp.Windows.Service.Services.AppMenuItem item) => item.IsExpanded = !item.IsExpanded;

    /// <summary>
    /// Lets the host layout react to the sidebar width, for example by shifting its content area;
    /// it receives the new IsCollapsed value.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback<bool> OnCollapseChanged { get; set; }
    /// <summary>
    /// Controls the container class and also which markup is emitted at all: labels, lock icons and
    /// child lists exist only while this is false.
    /// </summary>
    private bool IsCollapsed = false;
    private async System.Threading.Tasks.Task ToggleSidebar()
    {
        IsCollapsed = !IsCollapsed;
        // Invoked after the flip, so collapsing sends true and expanding sends false.
        await OnCollapseChanged.InvokeAsync(IsCollapsed);
    }

    private void ExpandActiveParent()
    {
        var uri = "/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?')[0].TrimEnd('/');
        // Groups with no children are skipped. A group is opened when any child path equals the
        // URL or is a slash-bounded prefix of it.
        foreach (var item in MenuItems)
            if (item.Children.Count > 0 && item.Children.Any(c => IsUriUnderPath(uri, c.Path))) item.IsExpanded = true;
    }

    /// <summary>
    /// Case-insensitive match on an exact path or a sub-path. "/sales/orders/42" is under
    /// "/sales/orders", but "/sales/ordersx" is not, because the prefix must be followed by "/".
    /// </summary>
    private bool IsUriUnderPath(string uri, string menuPath)
    {
        if (uri.Equals(menuPath, System.StringComparison.OrdinalIgnoreCase)) return true;
        return uri.StartsWith(menuPath + "/", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Exact match only, unlike IsUriUnderPath, so a single item or child is not highlighted on
    /// deeper sub-pages. Uses the same normalization as ExpandActiveParent, so "/Sales/Orders/" and
    /// "/sales/orders" compare equal.
    /// </summary>
    private bool IsPathActive(string path)
        => ("/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?')[0].TrimEnd('/')).Equals(path, System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the prefix rule, so a group header stays highlighted on any child page and on that
    /// child's sub-pages.
    /// </summary>
    private bool IsParentActive(Jalvanor.Erp.Windows.Service.Services.AppMenuItem item)
    {
        var uri = "/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?')[0].TrimEnd('/');
        return item.Children.Any(c => IsUriUnderPath(uri, c.Path));
    }
    private void Navigate(string path) => NavigationManager.NavigateTo(path);
    public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;

    /// <summary>
    /// Sequence numbers are hard-coded and split across the helpers in fixed ranges: 0–1, 20–22 and
    /// 72–73 here, 2–19 in the logo, 23–36 for single items, 37–57 plus 71 for groups, and 58–70
    /// for children. Blazor's diff relies on each number staying tied to one call site across
    /// renders, so any new call needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "sidebar-container " + (IsCollapsed ? "collapsed" : "expanded"));
        RenderLogo(builder);
        builder.AddMarkupContent(20, "\r\n\r\n    \r\n    ");
        builder.OpenElement(21, "nav");
        builder.AddAttribute(22, "class", "sidebar-nav");
        // Menu order is the list order. An item with zero children becomes a directly navigable
        // entry, and any other item becomes an expandable group.
        foreach (var item in MenuItems)
        {
            if (item.Children.Count == 0)
                RenderSingleItem(builder, item);
            else
                RenderGroupItem(builder, item);
        }
        // The first close ends the nav and the second ends the aside. Opens and closes must stay
        // balanced in this order or the tree is malformed.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(72, "\r\n\r\n\r\n");
        // The style block sits outside the aside as a sibling and is re-emitted on every render as
        // a constant markup frame.
        builder.AddMarkupContent(73, SidebarStyles);
    }

    private void RenderLogo(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The outer div is the logo band and the inner div holds the icon. When expanded, the
        // title text and a collapse button also sit inside the inner div.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sidebar-logo");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "logo-content");
        builder.AddMarkupContent(6, "<div class=\"logo-icon-bg\"><img src=\"images/logo.png\" alt=\"企旺星\" style=\"width:36px;height:36px;object-fit:contain;\"></div>");
        if (!IsCollapsed)
        {
            builder.AddMarkupContent(7, "<div class=\"logo-text\"><h1>企旺星</h1>\r\n                    <p>单体药店GSP管理系统</p></div>\r\n                ");
            builder.OpenElement(8, "button");
            // Both toggle buttons, this one and the rail button below, call ToggleSidebar, so only
            // one flips state per click.
            builder.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleSidebar));
            builder.AddAttribute(10, "class", "collapse-btn");
            builder.AddAttribute(11, "title", "折叠菜单");
            builder.AddAttribute(12, "aria-label", "折叠菜单");
            builder.AddMarkupContent(13, "<span class=\"material-symbols-outlined\">menu_open</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        // In collapsed mode the expand button is placed after the icon row but inside the logo
        // band, so it sits under the icon rather than beside it.
        if (IsCollapsed)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleSidebar));
            builder.AddAttribute(16, "class", "collapse-btn collapse-btn-rail");
            builder.AddAttribute(17, "title", "展开菜单");
            builder.AddAttribute(18, "aria-label", "展开菜单");
            builder.AddMarkupContent(19, "<span class=\"material-symbols-outlined\">menu</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // 无子菜单的菜单项
    private void RenderSingleItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, Jalvanor.Erp.Windows.Service.Services.AppMenuItem item)
    {
        // Both flags are computed once per render, from the current URL and the current user's
        // permissions.
        var active = IsPathActive(item.Path);
        var allowed = CanAccess(item.PermCode);
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnSingleClick(item)));
        builder.AddAttribute(25, "role", "button");
        builder.AddAttribute(26, "tabindex", "0");
        // Empty slots leave extra spaces in the class string, which browsers ignore. An active,
        // allowed item in expanded mode yields "nav-item active  " with only the two meaningful
        // classes.
        builder.AddAttribute(27, "class", "nav-item " + (active ? "active" : "") + " " + (IsCollapsed ? "collapsed-mode" : "") + " " + (allowed ? "" : "nav-denied"));
        // A denied item always shows the no-permission tooltip. An allowed item shows its name as
        // a tooltip only when collapsed, because the label span is then omitted.
        builder.AddAttribute(28, "title", allowed ? (IsCollapsed ? item.Name : "") : "无权限");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "material-symbols-outlined nav-icon");
        builder.AddContent(31, item.Icon);
        builder.CloseElement();
        if (!IsCollapsed)
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "nav-label");
            builder.AddContent(34, item.Name);
            builder.CloseElement();
        }
        // The lock icon and the active bar appear only in expanded mode. Collapsed denied items
        // rely on the nav-denied opacity alone.
        if (!allowed && !IsCollapsed)
            builder.AddMarkupContent(35, "<span class=\"material-symbols-outlined nav-lock\">lock</span>");
        if (active && !IsCollapsed)
            builder.AddMarkupContent(36, "<div class=\"active-indicator\"></div>");
        builder.CloseElement();
    }

    // 带子菜单的分组
    private void RenderGroupItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, Jalvanor.Erp.Windows.Service.Services.AppMenuItem item)
    {
        // The group is dimmed only when none of its children pass CanAccess. The header button
        // itself always stays clickable so the group can still be opened.
        var parentActive = IsParentActive(item);
        var anyAllowed = item.Children.Any(c => CanAccess(c.PermCode));
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "nav-group");
        builder.OpenElement(39, "button");
        // Clicking a group header only toggles IsExpanded. It never navigates, even when the group
        // has a single child.
        builder.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleMenu(item)));
        builder.AddAttribute(41, "class", "nav-parent " + (parentActive ? "active" : "") + " " + (IsCollapsed ? "collapsed-mode" : "") + " " + (anyAllowed ? "" : "nav-dimmed"));
        builder.AddAttribute(42, "title", IsCollapsed ? item.Name : "");
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "material-symbols-outlined nav-icon");
        builder.AddContent(45, item.Icon);
        builder.CloseElement();
        if (!IsCollapsed)
        {
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "nav-label");
            builder.AddContent(48, item.Name);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n                            ");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "material-symbols-outlined expand-icon " + (item.IsExpanded ? "rotated" : ""));
            builder.AddContent(52, "expand_more");
            builder.CloseElement();
        }
        builder.CloseElement();
        // While the sidebar is collapsed no child list is rendered, so toggling a group then
        // changes IsExpanded with no visible effect until the sidebar is expanded again.
        if (!IsCollapsed)
        {
            builder.OpenElement(53, "div");
            // Children are rendered even when the group is closed and are hidden by the collapsed
            // class, which sets max-height to 0. That lets the CSS transition animate opening and
            // closing.
            builder.AddAttribute(54, "class", "nav-children " + (item.IsExpanded ? "expanded" : "collapsed"));
            // Groups without a label get no divider header, but their items are still rendered.
            var groups = Jalvanor.Erp.Windows.Service.Services.AppMenuRegistry.GroupSubItems(item.Children);
            var index = 0;
            foreach (var group in groups)
            {
                if (group.GroupLabel != null)
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "nav-group-divider");
                    builder.AddContent(57, group.GroupLabel);
                    builder.CloseElement();
                }
                foreach (var child in group.Items)
                    RenderChildItem(builder, child);
                // A spacer goes between groups but not after the last one. With three groups,
                // spacers follow indexes 0 and 1 only.
                if (index < groups.Count - 1)
                    builder.AddMarkupContent(71, "<div class=\"nav-group-spacing\"></div>");
                index++;
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderChildItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, Jalvanor.Erp.Windows.Service.Services.AppSubMenuItem child)
    {
        // Child highlighting uses the exact-match rule, while its parent header uses the prefix
        // rule.
        var active = IsPathActive(child.Path);
        var allowed = CanAccess(child.PermCode);
        builder.OpenElement(58, "div");
        // The handler is attached even for denied children; OnChildClick performs the permission
        // check.
        builder.AddAttribute(59, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnChildClick(child)));
        builder.AddAttribute(60, "role", "button");
        builder.AddAttribute(61, "tabindex", "0");
        builder.AddAttribute(62, "class", "nav-child " + (active ? "active" : "") + " " + (allowed ? "" : "nav-denied"));
        builder.AddAttribute(63, "title", allowed ? "" : "无权限");
        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "nav-dot " + (active ? "active" : ""));
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n                                        ");
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "nav-child-label");
        builder.AddContent(69, child.Name);
        builder.CloseElement();
        // Children are rendered only in expanded mode, so unlike single items their lock icon
        // needs no collapse check.
        if (!allowed)
            builder.AddMarkupContent(70, "<span class=\"material-symbols-outlined nav-lock\">lock</span>");
        builder.CloseElement();
    }

    /// <summary>
    /// Class names here must match the strings built in the render methods. The collapsed and
    /// expanded widths (64px and 260px) are set only here, and .nav-children animates between
    /// max-height 3000px and 0. Denied entries get reduced opacity, a not-allowed cursor and a
    /// neutralized hover.
    /// </summary>
    private const string SidebarStyles = @"<style>
    .sidebar-container {
        position: fixed;
        top: 0;
        left: 0;
        height: 100vh;
        background: linear-gradient(135deg, #0f172a 0%, #1e293b 100%);
        display: flex;
        flex-direction: column;
        border-right: 1px solid #334155;
        transition: width 0.3s cubic-bezier(0.4, 0, 0.2, 1);
        width: 260px;
        z-index: 1000;
    }

    .sidebar-container.collapsed {
        width: 64px;
    }

    /* 折叠态 Logo 区：居中图标 + 展开按钮悬于下方 */
    .sidebar-container.collapsed .sidebar-logo {
        padding: 16px 8px;
    }

    .sidebar-container.collapsed .logo-content {
        justify-content: center;
        padding: 0;
    }

    .sidebar-logo {
        flex-shrink: 0;
        padding: 20px 16px;
        border-bottom: 1px solid #334155;
        background: linear-gradient(180deg, #1e293b 0%, #0f172a 100%);
    }

    .logo-content {
        display: flex;
        align-items: center;
        gap: 12px;
        padding: 8px 0;
    }

    .logo-icon-bg {
        flex-shrink: 0;
        width: 40px;
        height: 40px;
        background: white;
        border-radius: 8px;
        display: flex;
        align-items: center;
        justify-content: center;
        box-shadow: 0 4px 12px rgba(37, 99, 235, 0.25);
    }

    .logo-text {
        display: flex;
        flex-direction: column;
        gap: 2px;
    }

    .logo-text h1 {
        color: white;
        font-size: 16px;
        font-weight: 700;
        margin: 0;
        letter-spacing: -0.5px;
    }

    .logo-text p {
        color: #94a3b8;
        font-size: 12px;
        font-weight: 500;
        margin: 0;
    }

    .sidebar-nav {
        flex: 1;
        overflow-y: auto;
        overflow-x: hidden;
        padding: 8px 8px;
        display: flex;
        flex-direction: column;
        gap: 2px;
    }

    .sidebar-nav::-webkit-scrollbar {
        width: 6px !important;
        height: 6px !important;
    }

    .sidebar-nav::-webkit-scrollbar-track {
        background: transparent !important;
    }

    .sidebar-nav::-webkit-scrollbar-thumb {
        background: #475569 !important;
        border-radius: 3px !important;
        min-height: 20px;
    }

    .sidebar-nav::-webkit-scrollbar-thumb:hover {
        background: #64748b !important;
    }

    /* Firefox */
    .sidebar-nav {
        scrollbar-width: thin;
        scrollbar-color: #475569 transparent;
    }

    .nav-item,
    .nav-parent {
        display: flex;
        align-items: center;
        gap: 12px;
        padding: 10px 12px;
        color: #cbd5e1;
        background: transparent;
        border: none;
        border-radius: 8px;
        cursor: pointer;
        font-size: 14px;
        font-weight: 500;
        transition: all 0.15s ease;
        position: relative;
        width: 100%;
        text-align: left;
    }

    .nav-item.collapsed-mode,
    .nav-parent.collapsed-mode {
        justify-content: center;
        gap: 0;
    }

    .nav-item:hover,
    .nav-parent:hover {
        background: rgba(255, 255, 255, 0.08);
        color: white;
    }

    .nav-item.active,
    .nav-parent.active {
        background: rgba(37, 99, 235, 0.15);
        color: white;
    }

    .nav-item.active .active-indicator {
        position: absolute;
        left: 0;
        top: 50%;
        transform: translateY(-50%);
        width: 3px;
        height: 24px;
        background: #2563eb;
        border-radius: 0 3px 3px 0;
    }

    .nav-icon {
        flex-shrink: 0;
        font-size: 20px;
        color: inherit;
    }

    .nav-label {
        flex: 1;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    .expand-icon {
        flex-shrink: 0;
        font-size: 18px;
        color: inherit;
        transition: transform 0.3s ease;
    }

    .expand-icon.rotated {
        transform: rotate(180deg);
    }

    .nav-group {
        display: flex;
        flex-direction: column;
    }

    .nav-children {
        display: flex;
        flex-direction: column;
        gap: 2px;
        padding-left: 8px;
        padding-top: 4px;
        max-height: 3000px;
        opacity: 1;
        transition: all 0.2s ease;
    }

    .nav-children.collapsed {
        max-height: 0;
        opacity: 0;
        overflow: hidden;
        padding-left: 0;
    }

    .nav-group-divider {
        font-size: 11px;
        font-weight: 700;
        color: #64748b;
        text-transform: uppercase;
        letter-spacing: 0.5px;
        padding: 10px 12px 6px 12px;
        margin-top: 6px;
        margin-bottom: 2px;
        display: block;
    }

    .nav-group-spacing {
        height: 2px;
    }

    .nav-child {
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 8px 12px;
        color: #cbd5e1;
        border-radius: 6px;
        cursor: pointer;
        font-size: 13px;
        transition: all 0.15s ease;
        margin-left: 4px;
    }

    .nav-child:hover {
        background: rgba(255, 255, 255, 0.06);
        color: white;
    }

    .nav-child.active {
        background: rgba(37, 99, 235, 0.2);
        color: white;
        font-weight: 600;
    }

    /* 无权限菜单：置灰禁用（看得见、点不动） */
    .nav-child.nav-denied,
    .nav-item.nav-denied {
        opacity: 0.4;
        cursor: not-allowed;
    }

    .nav-child.nav-denied:hover,
    .nav-item.nav-denied:hover {
        background: transparent;
        color: #cbd5e1;
    }

    .nav-parent.nav-dimmed {
        opacity: 0.6;
    }

    .nav-lock {
        font-size: 14px;
        margin-left: auto;
        color: #64748b;
        flex-shrink: 0;
    }

    .nav-dot {
        flex-shrink: 0;
        width: 6px;
        height: 6px;
        border-radius: 50%;
        background: #64748b;
        transition: all 0.15s ease;
    }

    .nav-dot.active {
        background: #2563eb;
        width: 8px;
        height: 8px;
    }

    .nav-child-label {
        flex: 1;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    /* 折叠/展开按钮（位于顶部 Logo 区，无边框图标按钮） */
    .collapse-btn {
        flex-shrink: 0;
        width: 34px;
        height: 34px;
        margin-left: auto;
        padding: 0;
        border: none;
        background: transparent;
        border-radius: 8px;
        color: #94a3b8;
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        transition: all 0.2s ease;
    }

    .collapse-btn:hover {
        background: rgba(255, 255, 255, 0.1);
        color: white;
    }

    .collapse-btn:active {
        transform: scale(0.92);
    }

    .collapse-btn .material-symbols-outlined {
        font-size: 22px;
    }

    /* 折叠态：展开按钮居中悬于 Logo 下方 */
    .collapse-btn-rail {
        margin: 10px auto 0;
    }
</style>";
}
