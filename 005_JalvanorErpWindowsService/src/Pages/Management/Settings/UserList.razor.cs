/*
 * Renders an employee account list page with filters, a paged table and per-row actions, and
 * handles those actions. The render methods read page state from fields that the event handlers
 * and data-loading methods update. On start, roles are loaded before users, because user rows get
 * their role names by looking up role ids in the role dictionary that the role load fills.
 * Searching resets to page one and reloads. Row actions call the data layer off the render thread
 * and reload the list after a state change or deletion succeeds.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// The page has no markup template: it builds its whole UI in code through BuildRenderTree and the
/// Build*Content methods, each of which is passed to the layout as a render fragment.
/// </summary>
[Route("/management/settings/user")]
public class UserList : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private SysRoleDal SysRoleDal { get; set; }
    [Inject] private SysUserAccountDal SysUserAccountDal { get; set; }
    [Inject] private ConfirmService ConfirmService { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Filter state bound two-way to the search inputs; it is read only when BindingDataSource
    /// runs, so changing a filter does nothing until a search or a page change.
    /// </summary>
    string vKeyword = "";
    Guid? vRoleFilter = null;
    /// <summary>
    /// Status filter: "" means all, "1" enabled and "0" disabled; BindingDataSource maps these
    /// values to null, true and false.
    /// </summary>
    string vStatusFilter = "";

    /// <summary>
    /// Rows of the current page only; it is replaced as a whole by each successful load, and the
    /// serial-number column uses positions in this list.
    /// </summary>
    List<UserAccountDto> TableData = new List<UserAccountDto>();
    List<UserAccountDto> SelectedRows = new();

    /// <summary>
    /// Shared paging state: the pagination control writes PageIndex and PageSize into it, the query
    /// sends it to the data layer, and TotalCount is copied back from each result.
    /// </summary>
    PagerInfo vPagerInfo = new PagerInfo()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    /// <summary>
    /// Active roles for the current tenant; they feed the role filter dropdown and are the source
    /// of RoleDict.
    /// </summary>
    List<SysRoleDto> AllRoles = new();
    /// <summary>
    /// Maps a lower-cased role id string to its role name, so that the comma-separated RoleIds of
    /// each user can be turned into display names.
    /// </summary>
    Dictionary<string, string> RoleDict = new();
    /// <summary>
    /// Avatar background palette of 10 colors; GetAvatarColor picks an entry by the name's hash
    /// modulo its length.
    /// </summary>
    static readonly string[] AvatarColors = new[]
    {
        "#1677ff", "#13c2c2", "#52c41a", "#eb2f96", "#722ed1",
        "#fa8c16", "#2f54eb", "#f5222d", "#a0d911", "#faad14"
    };

    /// <summary>
    /// Tag colors are chosen by the position of a role within a user's list, not by the role
    /// itself, so the same role can appear in different colors on different rows.
    /// </summary>
    static readonly string[] RoleTagColors = new[]
    {
        "blue", "cyan", "green", "purple", "geekblue",
        "magenta", "orange", "volcano", "gold", "lime"
    };

    /// <summary>
    /// True while BindingDataSource runs; BuildTableContent then draws a semi-transparent overlay
    /// over the table.
    /// </summary>
    bool Loading = false;

    /// <summary>
    /// Page-scoped CSS, emitted as raw markup ahead of the frame on every render; the overlay rule
    /// positions itself against the relative div that wraps the table.
    /// </summary>
    const string PageStyle = @"<style>
    /* ===== Avatar Circle ===== */
    .user-avatar {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 32px;
        height: 32px;
        border-radius: 50%;
        color: #fff;
        font-size: 14px;
        font-weight: 600;
        flex-shrink: 0;
        letter-spacing: 0;
    }

    .user-name-cell {
        display: flex;
        align-items: center;
        gap: 10px;
    }

    .user-name-text {
        font-weight: 500;
        color: #1a1a2e;
    }

    /* ===== Role Tags ===== */
    .role-tags {
        display: flex;
        flex-wrap: wrap;
        gap: 4px;
    }

    /* ===== Access Icons ===== */
    .access-icon-yes {
        color: #52c41a;
        font-size: 16px;
    }

    .access-icon-no {
        color: #d9d9d9;
        font-size: 16px;
    }

    /* ===== Action Buttons ===== */
    .action-btns {
        display: flex;
        align-items: center;
        gap: 4px;
    }

    .action-btns a {
        padding: 2px 8px;
        font-size: 13px;
        cursor: pointer;
        border-radius: 4px;
        transition: all 0.2s;
        text-decoration: none;
    }

    /* ===== Loading Overlay ===== */
    .user-loading-overlay {
        position: absolute;
        inset: 0;
        background: rgba(255, 255, 255, 0.7);
        display: flex;
        align-items: center;
        justify-content: center;
        z-index: 10;
        backdrop-filter: blur(1px);
    }

    .user-loading-box {
        display: flex;
        align-items: center;
        gap: 10px;
        background: #fff;
        padding: 12px 24px;
        border-radius: 8px;
        box-shadow: 0 2px 8px rgba(0, 0, 0, 0.1);
        font-size: 14px;
        color: #666;
    }

    .user-loading-spinner {
        width: 20px;
        height: 20px;
        border: 2px solid #e8e8e8;
        border-top-color: #1677ff;
        border-radius: 50%;
        animation: user-spin 0.8s linear infinite;
    }

    @keyframes user-spin {
        to { transform: rotate(360deg); }
    }

    /* ===== Search Filters ===== */
    .user-search-bar {
        display: flex;
        gap: 12px;
        flex-wrap: wrap;
        align-items: center;
    }

    .user-filter-item {
        display: flex;
        align-items: center;
        gap: 6px;
        white-space: nowrap;
    }

    .user-filter-label {
        font-size: 13px;
        color: #666;
    }

    /* ===== Stats Bar ===== */
    .user-stats-bar {
        display: flex;
        align-items: center;
        gap: 16px;
        padding: 0 4px;
        font-size: 13px;
        color: #999;
    }

    .user-stats-bar .stat-num {
        font-weight: 600;
        color: #1677ff;
    }
</style>

";

    /// <summary>
    /// Render tree sequence numbers must be fixed literals per call site so the diff can match
    /// frames between renders; the jumps (5, 68, 92, 255) leave room for the numbers used inside
    /// each fragment method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PageStyle);
        builder.OpenComponent<FrameContainer>(1);
        builder.AddAttribute(2, "ChildContent", new RenderFragment(frame =>
        {
            frame.AddMarkupContent(3, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">员工账户管理</div>\n");
            frame.OpenComponent<ListPageLayout>(4);
            // Each slot of ListPageLayout gets a method group wrapped as a RenderFragment, so
            // every render of the layout calls these methods again and reads the current field
            // values.
            frame.AddAttribute(5, "SearchContent", new RenderFragment(BuildSearchContent));
            frame.AddAttribute(68, "ButtonContent", new RenderFragment(BuildButtonContent));
            frame.AddAttribute(92, "TableContent", new RenderFragment(BuildTableContent));
            frame.AddAttribute(255, "PaginationContent", new RenderFragment(BuildPaginationContent));
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the keyword box, role dropdown, status radio group and search button; each input uses
    /// the Value/ValueChanged/ValueExpression triple that two-way binding needs.
    /// </summary>
    void BuildSearchContent(RenderTreeBuilder builder)
    {
        // Expressions that point at the fields; the AntDesign inputs need them as ValueExpression
        // to identify the bound value.
        Expression<Func<string>> keywordExpression = () => vKeyword;
        Expression<Func<Guid?>> roleFilterExpression = () => vRoleFilter;
        Expression<Func<string>> statusFilterExpression = () => vStatusFilter;

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "user-search-bar");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "user-filter-item");
        builder.AddMarkupContent(10, "<span class=\"user-filter-label\">关键词</span>\n");
        builder.OpenComponent<AntDesign.Input<string>>(11);
        builder.AddAttribute(12, "Placeholder", "编号/姓名/登录名/电话");
        builder.AddAttribute(13, "Style", "width: 220px;");
        // Pressing Enter in the keyword box runs the same search as the button; the factory
        // overload that takes a parameterless Func<Task> ignores the keyboard event args.
        builder.AddAttribute(14, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(15, "Value", vKeyword);
        builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
        builder.AddAttribute(17, "ValueExpression", keywordExpression);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "user-filter-item");
        builder.AddMarkupContent(21, "<span class=\"user-filter-label\">角色</span>\n");
        builder.OpenComponent<AntDesign.Select<Guid?, SysRoleDto>>(22);
        // The dropdown reads Id and RoleName from each SysRoleDto by property name; clearing it
        // sets vRoleFilter to null, which means all roles.
        builder.AddAttribute(23, "DataSource", AllRoles);
        builder.AddAttribute(24, "ValueName", "Id");
        builder.AddAttribute(25, "LabelName", "RoleName");
        builder.AddAttribute(26, "Placeholder", "全部角色");
        builder.AddAttribute(27, "AllowClear", true);
        builder.AddAttribute(28, "Style", "width: 160px;");
        builder.AddAttribute(29, "Value", vRoleFilter);
        builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => vRoleFilter = value));
        builder.AddAttribute(31, "ValueExpression", roleFilterExpression);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "user-filter-item");
        builder.AddMarkupContent(35, "<span class=\"user-filter-label\">状态</span>\n");
        // Solid button-style radios whose values are the status codes described at vStatusFilter.
        builder.OpenComponent<AntDesign.RadioGroup<string>>(36);
        builder.AddAttribute(37, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(38, "Class", "audit-status-radio");
        builder.AddAttribute(39, "Size", "small");
        builder.AddAttribute(40, "Value", vStatusFilter);
        builder.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vStatusFilter = value));
        builder.AddAttribute(42, "ValueExpression", statusFilterExpression);
        builder.AddAttribute(43, "ChildContent", new RenderFragment(radios =>
        {
            radios.OpenComponent<AntDesign.Radio<string>>(44);
            radios.AddAttribute(45, "RadioButton", true);
            radios.AddAttribute(46, "Value", "");
            radios.AddAttribute(47, "ChildContent", new RenderFragment(text => text.AddMarkupContent(48, "全部")));
            radios.CloseComponent();
            radios.AddMarkupContent(49, "\n");

            radios.OpenComponent<AntDesign.Radio<string>>(50);
            radios.AddAttribute(51, "RadioButton", true);
            radios.AddAttribute(52, "Value", "1");
            radios.AddAttribute(53, "ChildContent", new RenderFragment(text => text.AddMarkupContent(54, "启用")));
            radios.CloseComponent();
            radios.AddMarkupContent(55, "\n");

            radios.OpenComponent<AntDesign.Radio<string>>(56);
            radios.AddAttribute(57, "RadioButton", true);
            radios.AddAttribute(58, "Value", "0");
            radios.AddAttribute(59, "ChildContent", new RenderFragment(text => text.AddMarkupContent(60, "禁用")));
            radios.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Search button; OnSearchClick goes back to page 1 before it queries.
        builder.OpenComponent<AntDesign.Button>(62);
        builder.AddAttribute(63, "Type", "primary");
        builder.AddAttribute(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(65, "Icon", "search");
        builder.AddAttribute(66, "ChildContent", new RenderFragment(text => text.AddMarkupContent(67, "查 询")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the toolbar row, with the add button on the left and the total employee count on the
    /// right.
    /// </summary>
    void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "flex gap-2 items-center");
        builder.AddAttribute(71, "style", "justify-content: space-between; width: 100%;");

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "flex gap-2");
        // The add button is placed inside PermView with Action "Add".
        builder.OpenComponent<PermView>(74);
        builder.AddAttribute(75, "Action", "Add");
        builder.AddAttribute(76, "ChildContent", new RenderFragment(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(77);
            perm.AddAttribute(78, "Type", "primary");
            perm.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(80, "Icon", "plus");
            perm.AddAttribute(81, "ChildContent", new RenderFragment(text => text.AddMarkupContent(82, "新增员工")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "user-stats-bar");
        builder.OpenElement(86, "span");
        builder.AddMarkupContent(87, "共 ");
        builder.OpenElement(88, "span");
        builder.AddAttribute(89, "class", "stat-num");
        // Shows TotalCount from the last successful load; before the first load, or after a failed
        // one, it shows the previous value, which starts at 0.
        builder.AddContent(90, vPagerInfo.TotalCount);
        builder.CloseElement();
        builder.AddMarkupContent(91, " 名员工");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the table and, while loading, an overlay inside a relative container so the overlay
    /// covers only the table area.
    /// </summary>
    void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "style", "position: relative;");

        // The table's own paging, search, toolbar and buttons are all turned off; paging is
        // server-side through ListPagePagination and BindingDataSource.
        builder.OpenComponent<BootstrapBlazor.Components.Table<UserAccountDto>>(95);
        builder.AddAttribute(96, "ColumnMinWidth", 200);
        builder.AddAttribute(97, "Items", TableData);
        builder.AddAttribute(98, "IsBordered", true);
        builder.AddAttribute(99, "ShowEmpty", true);
        builder.AddAttribute(100, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(101, "IsMultipleSelect", false);
        builder.AddAttribute(102, "ShowToolbar", false);
        builder.AddAttribute(103, "ShowSearch", false);
        builder.AddAttribute(104, "ShowExtendButtons", false);
        builder.AddAttribute(105, "ShowDefaultButtons", false);
        builder.AddAttribute(106, "IsPagination", false);
        builder.AddAttribute(107, "ClickToSelect", true);
        // Virtual scrolling inside a fixed 600-pixel height renders only the visible rows of the
        // current page.
        builder.AddAttribute(108, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(109, "Height", 600);
        builder.AddAttribute(110, "SelectedRows", SelectedRows);
        builder.AddAttribute(111, "SelectedRowsChanged", EventCallback.Factory.Create<List<UserAccountDto>>(this, value => SelectedRows = value));
        // Column definitions are built per row context; BuildTableColumns receives the context
        // item to bind the Field values.
        builder.AddAttribute(112, "TableColumns", new RenderFragment<UserAccountDto>(context => columns => BuildTableColumns(columns, context)));
        builder.CloseComponent();

        // The overlay is shown only while Loading is true; BindingDataSource calls StateHasChanged
        // at the start so the overlay appears before the query is awaited.
        if (Loading)
        {
            builder.AddMarkupContent(254, "<div class=\"user-loading-overlay\"><div class=\"user-loading-box\"><div class=\"user-loading-spinner\"></div>\n<span>数据加载中...</span></div></div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Declares the columns: serial number, name with avatar, code, login name, role tags, type,
    /// phone, two access flags, state, and actions. Columns with a Template render custom content
    /// from item.Row, and the others show the Field value as it is.
    /// </summary>
    void BuildTableColumns(RenderTreeBuilder builder, UserAccountDto context)
    {
        // Field expressions tell each TableColumn which property of the row it represents;
        // FieldChanged writes an edited value back to that property of the context row.
        Expression<Func<Guid>> idExpression = () => context.Id;
        Expression<Func<string>> userNameExpression = () => context.UserName;
        Expression<Func<string>> userCodeExpression = () => context.UserCode;
        Expression<Func<string>> loginNameExpression = () => context.LoginName;
        Expression<Func<string>> roleNamesExpression = () => context.RoleNames;
        Expression<Func<string>> userTypeExpression = () => context.UserType;
        Expression<Func<string>> phoneExpression = () => context.Phone;
        Expression<Func<bool>> isManagementExpression = () => context.IsManagement;
        Expression<Func<bool>> isSalerExpression = () => context.IsSaler;
        Expression<Func<bool>> stateExpression = () => context.State;

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, Guid>>(113);
        builder.AddAttribute(114, "Text", "序号");
        builder.AddAttribute(115, "Width", 60);
        builder.AddAttribute(116, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(117, "Field", context.Id);
        builder.AddAttribute(118, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
        builder.AddAttribute(119, "FieldExpression", idExpression);
        builder.AddAttribute(120, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, Guid>>(item => cell =>
        {
            // Serial number across pages: index on the page plus 1 plus the rows on earlier pages.
            // For example, on page 3 with PageSize 20, the row at index 2 shows 2 + 1 + 40 = 43.
            cell.AddContent(121, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(123);
        builder.AddAttribute(124, "Text", "用户名");
        builder.AddAttribute(125, "Width", 160);
        builder.AddAttribute(126, "Field", context.UserName);
        builder.AddAttribute(127, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.UserName = value));
        builder.AddAttribute(128, "FieldExpression", userNameExpression);
        builder.AddAttribute(129, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, string>>(item => cell =>
        {
            cell.OpenElement(130, "div");
            cell.AddAttribute(131, "class", "user-name-cell");
            cell.OpenElement(132, "div");
            cell.AddAttribute(133, "class", "user-avatar");
            // Avatar color and letter both come from UserName; an empty or blank name gives the
            // first palette color and "?".
            cell.AddAttribute(134, "style", "background-color: " + GetAvatarColor(item.Row.UserName) + ";");
            cell.AddContent(135, GetAvatarChar(item.Row.UserName));
            cell.CloseElement();
            cell.OpenElement(137, "span");
            cell.AddAttribute(138, "class", "user-name-text");
            cell.AddContent(139, item.Row.UserName);
            cell.CloseElement();
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(141);
        builder.AddAttribute(142, "Text", "员工编号");
        builder.AddAttribute(143, "Width", 110);
        builder.AddAttribute(144, "Field", context.UserCode);
        builder.AddAttribute(145, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.UserCode = value));
        builder.AddAttribute(146, "FieldExpression", userCodeExpression);
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(148);
        builder.AddAttribute(149, "Text", "登录名");
        builder.AddAttribute(150, "Width", 120);
        builder.AddAttribute(151, "Field", context.LoginName);
        builder.AddAttribute(152, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.LoginName = value));
        builder.AddAttribute(153, "FieldExpression", loginNameExpression);
        builder.CloseComponent();

        // Gets no Width, unlike the other columns, so it takes the remaining space and falls back
        // to the table's ColumnMinWidth of 200.
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(155);
        builder.AddAttribute(156, "Text", "角色");
        builder.AddAttribute(157, "Field", context.RoleNames);
        builder.AddAttribute(158, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.RoleNames = value));
        builder.AddAttribute(159, "FieldExpression", roleNamesExpression);
        builder.AddAttribute(160, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, string>>(item => cell =>
        {
            cell.OpenElement(161, "div");
            cell.AddAttribute(162, "class", "role-tags");
            // RoleNames is filled by BindingDataSource from RoleIds; a blank value shows the grey
            // "unassigned" label instead of tags.
            if (!string.IsNullOrWhiteSpace(item.Row.RoleNames))
            {
                // Empty segments are dropped, so "Admin,,Sales" gives 2 tags; each name is trimmed
                // before it is shown.
                var roleNames = item.Row.RoleNames.Split(',', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < roleNames.Length; i++)
                {
                    var roleName = roleNames[i].Trim();
                    cell.OpenComponent<AntDesign.Tag>(163);
                    // The tag color cycles by position: the 1st role is blue, the 2nd cyan, and
                    // the 11th wraps back to blue.
                    cell.AddAttribute(164, "Color", GetRoleTagColor(i));
                    cell.AddAttribute(165, "ChildContent", new RenderFragment(tag => tag.AddContent(166, roleName)));
                    cell.CloseComponent();
                }
            }
            else
            {
                cell.AddMarkupContent(167, "<span style=\"color: #ccc; font-size: 12px;\">未分配</span>");
            }
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(169);
        builder.AddAttribute(170, "Text", "人员类别");
        builder.AddAttribute(171, "Width", 100);
        builder.AddAttribute(172, "Field", context.UserType);
        builder.AddAttribute(173, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.UserType = value));
        builder.AddAttribute(174, "FieldExpression", userTypeExpression);
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, string>>(176);
        builder.AddAttribute(177, "Text", "电话");
        builder.AddAttribute(178, "Width", 130);
        builder.AddAttribute(179, "Field", context.Phone);
        builder.AddAttribute(180, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Phone = value));
        builder.AddAttribute(181, "FieldExpression", phoneExpression);
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, bool>>(183);
        builder.AddAttribute(184, "Text", "管理端");
        builder.AddAttribute(185, "Width", 80);
        builder.AddAttribute(186, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(187, "Field", context.IsManagement);
        builder.AddAttribute(188, "FieldChanged", EventCallback.Factory.Create<bool>(this, value => context.IsManagement = value));
        builder.AddAttribute(189, "FieldExpression", isManagementExpression);
        builder.AddAttribute(190, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, bool>>(item => cell =>
        {
            // The management and cashier access columns show a green check mark for true and a
            // grey cross for false, using the access-icon CSS classes.
            if (item.Row.IsManagement)
            {
                cell.AddMarkupContent(191, "<span class=\"access-icon-yes\">&#10003;</span>");
            }
            else
            {
                cell.AddMarkupContent(192, "<span class=\"access-icon-no\">&#10005;</span>");
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, bool>>(194);
        builder.AddAttribute(195, "Text", "收银端");
        builder.AddAttribute(196, "Width", 80);
        builder.AddAttribute(197, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(198, "Field", context.IsSaler);
        builder.AddAttribute(199, "FieldChanged", EventCallback.Factory.Create<bool>(this, value => context.IsSaler = value));
        builder.AddAttribute(200, "FieldExpression", isSalerExpression);
        builder.AddAttribute(201, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, bool>>(item => cell =>
        {
            if (item.Row.IsSaler)
            {
                cell.AddMarkupContent(202, "<span class=\"access-icon-yes\">&#10003;</span>");
            }
            else
            {
                cell.AddMarkupContent(203, "<span class=\"access-icon-no\">&#10005;</span>");
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, bool>>(205);
        builder.AddAttribute(206, "Text", "状态");
        builder.AddAttribute(207, "Width", 80);
        builder.AddAttribute(208, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(209, "Field", context.State);
        builder.AddAttribute(210, "FieldChanged", EventCallback.Factory.Create<bool>(this, value => context.State = value));
        builder.AddAttribute(211, "FieldExpression", stateExpression);
        builder.AddAttribute(212, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, bool>>(item => cell =>
        {
            // Enabled accounts get a green tag and disabled ones a red tag, with the same labels
            // as the status filter.
            if (item.Row.State)
            {
                cell.OpenComponent<AntDesign.Tag>(213);
                cell.AddAttribute(214, "Color", "green");
                cell.AddAttribute(215, "ChildContent", new RenderFragment(tag => tag.AddMarkupContent(216, "启用")));
                cell.CloseComponent();
            }
            else
            {
                cell.OpenComponent<AntDesign.Tag>(217);
                cell.AddAttribute(218, "Color", "red");
                cell.AddAttribute(219, "ChildContent", new RenderFragment(tag => tag.AddMarkupContent(220, "禁用")));
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The actions column is bound to Id only to satisfy TableColumn; its template ignores the
        // field and builds links from item.Row.
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<UserAccountDto, Guid>>(222);
        builder.AddAttribute(223, "Text", "操作");
        builder.AddAttribute(224, "Width", 190);
        builder.AddAttribute(225, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(226, "Fixed", true);
        builder.AddAttribute(227, "Field", context.Id);
        builder.AddAttribute(228, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
        builder.AddAttribute(229, "FieldExpression", idExpression);
        builder.AddAttribute(230, "Template", new RenderFragment<BootstrapBlazor.Components.TableColumnContext<UserAccountDto, Guid>>(item => cell =>
        {
            cell.OpenElement(231, "div");
            cell.AddAttribute(232, "class", "action-btns");

            // The edit link is always rendered inside PermView with Action "Edit"; OnEditRow
            // navigates to the edit page for this row's Id.
            cell.OpenComponent<PermView>(233);
            cell.AddAttribute(234, "Action", "Edit");
            cell.AddAttribute(235, "ChildContent", new RenderFragment(perm =>
            {
                perm.OpenElement(236, "a");
                perm.AddAttribute(237, "class", "btn-action-edit");
                perm.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditRow(item.Row)));
                perm.AddMarkupContent(239, "编辑");
                perm.CloseElement();
            }));
            cell.CloseComponent();

            // For system users, reset password and delete are shown only as non-clickable spans
            // with tooltips, and no enable/disable link is rendered.
            if (item.Row.IsSystemUser)
            {
                cell.AddMarkupContent(240, "<span class=\"btn-action-disabled\" title=\"系统管理员账号不可重置密码\">重置密码</span>\n");
                cell.AddMarkupContent(241, "<span class=\"btn-action-disabled\" title=\"系统管理员账号不可删除\">删除</span>");
            }
            else
            {
                // The reset link is placed inside PermView with Action "Edit", the same action the
                // edit link uses.
                cell.OpenComponent<PermView>(246);
                cell.AddAttribute(267, "Action", "Edit");
                cell.AddAttribute(268, "ChildContent", new RenderFragment(perm =>
                {
                    perm.OpenElement(242, "a");
                    perm.AddAttribute(243, "class", "btn-action-reset");
                    perm.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnResetPassword(item.Row)));
                    perm.AddMarkupContent(245, "重置密码");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                // The toggle link is not wrapped in PermView. Its label and style follow the
                // current state: an enabled row shows "disable" with the delete style, and a
                // disabled row shows "enable" with the edit style.
                cell.OpenElement(263, "a");
                cell.AddAttribute(264, "class", item.Row.State ? "btn-action-delete" : "btn-action-edit");
                cell.AddAttribute(265, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleState(item.Row)));
                cell.AddContent(266, item.Row.State ? "禁用" : "启用");
                cell.CloseElement();

                // The delete link is placed inside PermView with Action "Delete".
                cell.OpenComponent<PermView>(247);
                cell.AddAttribute(248, "Action", "Delete");
                cell.AddAttribute(249, "ChildContent", new RenderFragment(perm =>
                {
                    perm.OpenElement(250, "a");
                    perm.AddAttribute(251, "class", "btn-action-delete");
                    perm.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteRow(item.Row)));
                    perm.AddMarkupContent(253, "删除");
                    perm.CloseElement();
                }));
                cell.CloseComponent();
            }

            cell.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Binds the pager both ways to vPagerInfo; the index and size change callbacks store the new
    /// values, and OnPageChanged then reloads with them.
    /// </summary>
    void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(256);
        // TotalCount is cast to int because the pager's Total parameter is an int.
        builder.AddAttribute(257, "Total", (int)vPagerInfo.TotalCount);
        // A page change reloads with the current filters but does not reset PageIndex, unlike a
        // new search.
        builder.AddAttribute(258, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(259, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(260, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
        builder.AddAttribute(261, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(262, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Roles must be loaded before users, because BindingDataSource resolves role names from
    /// RoleDict; if the order were swapped, every row would show as unassigned.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadRoles();
        await BindingDataSource();
    }

    /// <summary>
    /// Loads the tenant's active roles and builds RoleDict; any failure leaves both empty and shows
    /// no message, so the page still loads but has no role names or role filter options.
    /// </summary>
    async Task LoadRoles()
    {
        try
        {
            // The data-layer call is synchronous, so it runs on the thread pool to keep the render
            // thread free.
            var roles = await Task.Run(() => SysRoleDal.GetAllActiveRoles(CurrentUser.TenantId));
            AllRoles = roles ?? new List<SysRoleDto>();
            // Keys are lower-cased Guid strings so that lookups match no matter how the ids in
            // RoleIds are cased; a duplicate role Id would make ToDictionary throw, which sends
            // the method to the catch and empties both collections.
            RoleDict = AllRoles.ToDictionary(r => r.Id.ToString().ToLower(), r => r.RoleName);
        }
        catch
        {
            AllRoles = new List<SysRoleDto>();
            RoleDict = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Queries one page of users with the current filters, fills each row's RoleNames, and stores
    /// the rows and total. On failure it shows an error and keeps the previous rows. The final
    /// render after Loading is reset comes from the calling lifecycle method or event callback,
    /// because this method does not call StateHasChanged at its end.
    /// </summary>
    async Task BindingDataSource()
    {
        // Setting Loading and calling StateHasChanged before the first await is what makes the
        // overlay appear while the query is still running.
        Loading = true;
        StateHasChanged();

        try
        {
            var param = ModelCreator.Create<GetUserAccountParam>();
            // The keyword is trimmed and upper-cased before it is sent, so "  ab12 " is sent as
            // "AB12"; a null keyword stays null.
            param.KeyWord = vKeyword?.Trim().ToUpper();
            param.PagerInfo = vPagerInfo;
            param.RoleId = vRoleFilter;
            // Maps the status radio value: "1" gives true, "0" gives false, and "" or anything
            // else gives null, which means no state filter.
            param.State = vStatusFilter == "1" ? true : vStatusFilter == "0" ? false : null;

            var result = await Task.Run(() => SysUserAccountDal.GetUserAccountList(param));
            // A null result leaves TableData and TotalCount unchanged, with no message.
            if (result != null)
            {
                var rows = result.Values ?? new List<UserAccountDto>();

                foreach (var item in rows)
                {
                    // RoleIds is a comma-separated id list; each id is trimmed, lower-cased and
                    // looked up. Ids missing from RoleDict are dropped, so "id1,id2" where only
                    // id1 is known gives the name of id1 alone.
                    if (!string.IsNullOrWhiteSpace(item.RoleIds))
                    {
                        var roleNames = item.RoleIds
                            .Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(id => RoleDict.TryGetValue(id.Trim().ToLower(), out var n) ? n : null)
                            .Where(n => n != null)
                            .ToList();
                        item.RoleNames = string.Join(",", roleNames);
                    }
                    else
                    {
                        // A blank RoleIds clears RoleNames so that the role column shows the
                        // unassigned label.
                        item.RoleNames = "";
                    }
                }

                // The whole list is replaced; the serial-number column uses positions in this new
                // list.
                TableData = rows;
                vPagerInfo.TotalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // Errors are shown to the user and not rethrown, so a failed load leaves the page
            // usable with its previous data.
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Reset in finally so the overlay disappears on success, failure and a null result
            // alike.
            Loading = false;
        }
    }

    /// <summary>
    /// Shared by Enter in the keyword box and the search button; it resets to page 1 so that a
    /// narrower filter does not land beyond the last page.
    /// </summary>
    async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Navigates to the edit route without an id, which is used for adding a new employee.
    /// </summary>
    void OnAddClick()
    {
        Navigation.NavigateTo("/management/settings/user/edit");
    }

    /// <summary>
    /// Navigates to the edit route with the row's Id appended.
    /// </summary>
    void OnEditRow(UserAccountDto row)
    {
        Navigation.NavigateTo($"/management/settings/user/edit/{row.Id}");
    }

    /// <summary>
    /// After confirmation, resets the user's password to a fixed default. Only its MD5 hex digest
    /// is sent to the data layer, and the plain value is shown in the confirmation and success
    /// messages. The list is not reloaded because nothing shown in the table changes.
    /// </summary>
    async Task OnResetPassword(UserAccountDto row)
    {
        const string DefaultResetPassword = "123456";

        bool confirmed = await Message.ConfirmAsync(
            $"确认将员工「{row.UserName}」的密码重置为 {DefaultResetPassword} ？",
            "重置密码", "确认重置", "取消", "danger");
        // Cancelling the dialog returns before any data-layer call.
        if (!confirmed) return;

        try
        {
            var param = ModelCreator.Create<ResetUserPasswordParam>();
            param.Id = row.Id;
            // The data layer receives the digest produced by Md5Hash, not the plain text.
            param.NewPassword = Md5Hash(DefaultResetPassword);

            // A false return and an exception both produce an error message, with the exception
            // text added only in the second case.
            var success = await Task.Run(() => SysUserAccountDal.ResetUserPassword(param));
            if (success)
            {
                await Message.Success($"已将「{row.UserName}」的密码重置为 {DefaultResetPassword}");
            }
            else
            {
                await Message.Error("重置密码失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("重置密码失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Flips the account's enabled state without a confirmation dialog, then reloads the current
    /// page so the state tag and the toggle link's label match the stored value.
    /// </summary>
    async Task OnToggleState(UserAccountDto row)
    {
        try
        {
            var param = ModelCreator.Create<ToggleUserStateParam>();
            param.Id = row.Id;
            // The new state is the opposite of the row's current value; for example, an enabled
            // row sends State = false, and the success message then says it was disabled.
            param.State = !row.State;
            // The list is reloaded only on success; after a false return the table still shows the
            // old state.
            if (await Task.Run(() => SysUserAccountDal.ToggleUserState(param)))
            {
                await Message.Success($"已{(param.State ? "启用" : "禁用")}「{row.UserName}」");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("操作失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("操作失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Deletes an account after a delete confirmation and reloads the current page on success; if
    /// the deleted user was the only row on the last page, that page is reloaded and comes back
    /// empty.
    /// </summary>
    async Task OnDeleteRow(UserAccountDto row)
    {
        bool confirmed = await Message.ConfirmDeleteAsync($"确认删除员工「{row.UserName}」？", "确认删除");
        if (!confirmed) return;

        try
        {
            var param = ModelCreator.Create<DeleteUserAccountParam>();
            param.Id = row.Id;
            var success = await Task.Run(() => SysUserAccountDal.DeleteUserAccount(param));
            if (success)
            {
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("删除失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns the first character of the name as the avatar letter, or "?" when the name is null,
    /// empty or only whitespace.
    /// </summary>
    string GetAvatarChar(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "?";
        return name.Substring(0, 1);
    }

    /// <summary>
    /// Derives a palette color from the name's hash; the same name gives the same color within one
    /// process run, but string hashes are not required to match across runs.
    /// </summary>
    string GetAvatarColor(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return AvatarColors[0];
        // The absolute hash is taken modulo 10 to pick an index; for example, a hash of 37 picks
        // index 7.
        var hash = Math.Abs(name.GetHashCode());
        return AvatarColors[hash % AvatarColors.Length];
    }

    /// <summary>
    /// Cycles through the 10 tag colors by position, so index 12 gives RoleTagColors[2].
    /// </summary>
    string GetRoleTagColor(int index)
    {
        return RoleTagColors[index % RoleTagColors.Length];
    }

    /// <summary>
    /// Hashes the input's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 upper-case hex
    /// characters.
    /// </summary>
    static string Md5Hash(string input)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
        // BitConverter gives pairs joined by dashes, such as "0A-1B-..."; removing the dashes and
        // upper-casing gives "0A1B...". The ToUpper call keeps the uppercase form explicit.
        return System.BitConverter.ToString(hashBytes).Replace("-", "").ToUpper();
    }
}
