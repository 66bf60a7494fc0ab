/*
 * Blazor page that lists system roles in a virtual-scrolling table, with three summary cards, a
 * keyword search bar and per-row edit, enable/disable and delete actions. Every load goes through
 * BindingDataSource: it reads vKeyword and the page index and size in vPagerInfo, calls SysRoleDal
 * on a thread-pool thread, then replaces TableData and TotalCount. OnInitializedAsync runs the
 * first load. Search, reset, page changes, a toggle and a successful delete each finish by calling
 * BindingDataSource again, so the table is refreshed from the server rather than patched in place.
 * Add and edit leave the page through NavigationManager. The TypeInference class at the end opens
 * the generic BootstrapBlazor input and table-column components, taking their type arguments from
 * the values bound to them.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// Routable component at this fixed path with no route parameters; the edit page it navigates
    /// to sits under the same prefix.
    /// </summary>
    [Route("/management/settings/role")]
    public class RoleList : ComponentBase
    {
        #region 依赖注入

        /// <summary>
        /// Supplies the TenantId sent with each enable/disable call; no other member here reads it.
        /// </summary>
        [Inject]
        private ICurrentUser CurrentUser { get; set; } = default!;

        /// <summary>
        /// Creates the parameter objects sent to SysRoleDal, BaseGetParam for the list and
        /// DeleteRoleParam for deletion; their fields are filled in after creation.
        /// </summary>
        [Inject]
        private ModelCreatorService ModelCreator { get; set; } = default!;

        /// <summary>
        /// Role data access. Each call to it is wrapped in Task.Run, so it runs on a thread-pool
        /// thread and not in the component's render context.
        /// </summary>
        [Inject]
        private SysRoleDal SysRoleDal { get; set; } = default!;

        [Inject]
        private ConfirmService ConfirmService { get; set; } = default!;

        /// <summary>
        /// Shows confirmation dialogs and success or error messages. When ConfirmAsync or
        /// ConfirmDeleteAsync returns false, the calling handler returns before any data call.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; } = default!;

        /// <summary>
        /// Used only by the add and edit handlers.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        #endregion

        #region 列表渲染

        /// <summary>
        /// Builds a FrameContainer holding the title, three stat cards and a ListPageLayout, whose
        /// four slots are filled by the nested fragments below. The integer given with each
        /// Open/Add call is a fixed sequence number that the renderer uses to match frames between
        /// renders. These numbers must stay constant and unique within the method, so any inserted
        /// element needs new literal numbers, never computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            __builder.AddAttribute(1, "Title", "角色管理");
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(3, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">角色管理</div>\r\n\r\n    ");
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "style", "display: flex; gap: 16px; margin: 12px 16px 0 16px;");
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "style", "flex: 1; background: linear-gradient(135deg, #e6f7ff 0%, #bae7ff 100%); border-radius: 8px; padding: 16px 20px; display: flex; align-items: center; gap: 14px;");
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "style", "width: 40px; height: 40px; background: #1890ff; border-radius: 10px; display: flex; align-items: center; justify-content: center;");
                __builder2.OpenComponent<AntDesign.Icon>(10);
                __builder2.AddAttribute(11, "Type", "team");
                __builder2.AddAttribute(12, "Style", "color: #fff; font-size: 20px;");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(13, "\r\n            ");
                __builder2.OpenElement(14, "div");
                __builder2.AddMarkupContent(15, "<div style=\"font-size: 13px; color: #8c8c8c;\">角色总数</div>\r\n                ");
                __builder2.OpenElement(16, "div");
                __builder2.AddAttribute(17, "style", "font-size: 24px; font-weight: 600; color: #262626; line-height: 1.2;");
                // The first card shows the server-side TotalCount from the last non-null load
                // result, not the number of rows in TableData.
                __builder2.AddContent(18, vPagerInfo.TotalCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(19, "\r\n        ");
                __builder2.OpenElement(20, "div");
                __builder2.AddAttribute(21, "style", "flex: 1; background: linear-gradient(135deg, #f6ffed 0%, #d9f7be 100%); border-radius: 8px; padding: 16px 20px; display: flex; align-items: center; gap: 14px;");
                __builder2.OpenElement(22, "div");
                __builder2.AddAttribute(23, "style", "width: 40px; height: 40px; background: #52c41a; border-radius: 10px; display: flex; align-items: center; justify-content: center;");
                __builder2.OpenComponent<AntDesign.Icon>(24);
                __builder2.AddAttribute(25, "Type", "check-circle");
                __builder2.AddAttribute(26, "Style", "color: #fff; font-size: 20px;");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(27, "\r\n            ");
                __builder2.OpenElement(28, "div");
                __builder2.AddMarkupContent(29, "<div style=\"font-size: 13px; color: #8c8c8c;\">已启用</div>\r\n                ");
                __builder2.OpenElement(30, "div");
                __builder2.AddAttribute(31, "style", "font-size: 24px; font-weight: 600; color: #262626; line-height: 1.2;");
                // The second card shows ActiveCount, which counts only the rows of the page
                // currently loaded.
                __builder2.AddContent(32, ActiveCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(33, "\r\n        ");
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "style", "flex: 1; background: linear-gradient(135deg, #fff7e6 0%, #ffe7ba 100%); border-radius: 8px; padding: 16px 20px; display: flex; align-items: center; gap: 14px;");
                __builder2.OpenElement(36, "div");
                __builder2.AddAttribute(37, "style", "width: 40px; height: 40px; background: #fa8c16; border-radius: 10px; display: flex; align-items: center; justify-content: center;");
                __builder2.OpenComponent<AntDesign.Icon>(38);
                __builder2.AddAttribute(39, "Type", "lock");
                __builder2.AddAttribute(40, "Style", "color: #fff; font-size: 20px;");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(41, "\r\n            ");
                __builder2.OpenElement(42, "div");
                __builder2.AddMarkupContent(43, "<div style=\"font-size: 13px; color: #8c8c8c;\">内置角色</div>\r\n                ");
                __builder2.OpenElement(44, "div");
                __builder2.AddAttribute(45, "style", "font-size: 24px; font-weight: 600; color: #262626; line-height: 1.2;");
                // The third card shows BuiltInCount, which also counts only the rows of the loaded
                // page.
                __builder2.AddContent(46, BuiltInCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(47, "\r\n\r\n    ");
                // ListPageLayout takes four named fragments: SearchContent, ButtonContent,
                // TableContent and PaginationContent.
                __builder2.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(48);
                __builder2.AddAttribute(49, "SearchContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(50, "div");
                    __builder3.AddAttribute(51, "class", "flex gap-4 flex-wrap items-center");
                    // The keyword box is two-way bound to vKeyword through Value, ValueChanged and
                    // ValueExpression. Its OnValueChanged hook also runs OnSearchClick, so a
                    // reported value change searches from page 1 without the button being pressed.
                    // The lambda ignores its argument, and BindingDataSource reads vKeyword
                    // itself.
                    __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateBootstrapInput_0<string>(__builder3, 52, 53, "搜索角色名称或编码...", 54, "width: 260px;", 55, new Func<string, Task>(async _ => await OnSearchClick()), 56, vKeyword, 57, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vKeyword = __value, vKeyword)), 58, () => vKeyword);
                    __builder3.AddMarkupContent(59, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(60);
                    __builder3.AddAttribute(61, "Type", "primary");
                    // The search button resets to page 1 and reloads with the current keyword.
                    __builder3.AddAttribute(62, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSearchClick)));
                    __builder3.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.Icon>(64);
                        __builder4.AddAttribute(65, "Type", "search");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(66, " 查 询\r\n                ");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(67, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(68);
                    // Reset clears the keyword as well as the page index before it reloads.
                    __builder3.AddAttribute(69, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnResetClick)));
                    __builder3.AddAttribute(70, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.Icon>(71);
                        __builder4.AddAttribute(72, "Type", "reload");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(73, " 重 置\r\n                ");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(74, "ButtonContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(75, "div");
                    __builder3.AddAttribute(76, "class", "flex gap-2");
                    // The add button is wrapped in PermView with Action Add, so that component
                    // decides whether its content renders.
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(77);
                    __builder3.AddAttribute(78, "Action", "Add");
                    __builder3.AddAttribute(79, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.Button>(80);
                        __builder4.AddAttribute(81, "Type", "primary");
                        __builder4.AddAttribute(82, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnAddClick)));
                        __builder4.AddAttribute(83, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<AntDesign.Icon>(84);
                            __builder5.AddAttribute(85, "Type", "plus");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(86, " 新增角色\r\n                ");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(87, "TableContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Rows come from TableData, which BindingDataSource replaces as a whole, so
                    // the table gets a new list after each load. The table's own pagination,
                    // toolbar, search and default buttons are turned off: ListPagePagination
                    // handles paging, and row actions are links in the last column.
                    __builder3.OpenComponent<BootstrapBlazor.Components.Table<Jalvanor.Erp.Models.Dtos.SysRoleDto>>(88);
                    __builder3.AddAttribute(89, "ColumnMinWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(280));
                    __builder3.AddAttribute(90, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Jalvanor.Erp.Models.Dtos.SysRoleDto>>(TableData));
                    __builder3.AddAttribute(91, "IsBordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddAttribute(92, "ShowEmpty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddAttribute(93, "EmptyText", "未查询到相关数据");
                    __builder3.AddAttribute(94, "IsMultipleSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(95, "ShowToolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(96, "ShowSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(97, "ShowExtendButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(98, "ShowDefaultButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(99, "IsPagination", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(100, "ClickToSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // Virtual scrolling inside a fixed 600px body places rows by the declared 48px
                    // RowHeight, so row templates taller than that would throw off the positions.
                    __builder3.AddAttribute(101, "ScrollMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BootstrapBlazor.Components.ScrollMode>(BootstrapBlazor.Components.ScrollMode.Virtual));
                    __builder3.AddAttribute(102, "Height", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(600));
                    __builder3.AddAttribute(103, "RowHeight", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<float>(48f));
                    // SelectedRows is two-way bound; with ClickToSelect on and multi-select off,
                    // clicking a row makes it the selection.
                    __builder3.AddAttribute(104, "SelectedRows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.SysRoleDto>>(SelectedRows));
                    __builder3.AddAttribute(105, "SelectedRowsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.SysRoleDto>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.SysRoleDto>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedRows = __value, SelectedRows))));
                    __builder3.AddAttribute(106, "TableColumns", (Microsoft.AspNetCore.Components.RenderFragment<Jalvanor.Erp.Models.Dtos.SysRoleDto>)((context) => (__builder4) => {
                        // In the index column, Field is bound to Id only to give the column its
                        // value type. The cell template shows a running number instead.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_1<Jalvanor.Erp.Models.Dtos.SysRoleDto, System.Guid>(__builder4, 107, null, 108, "序号", 109, 70, 110, BootstrapBlazor.Components.Alignment.Center, 111, context.Id, 112, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id), 113, () => context.Id, 114, (item) => (__builder5) => {
                            __builder5.OpenElement(115, "span");
                            __builder5.AddAttribute(116, "style", "color: #8c8c8c;");
                            // Running number across pages. Example: PageIndex 3, PageSize 20 and a
                            // row at position 4 in TableData gives 4 + 1 + (3 − 1) × 20 = 45.
                            // IndexOf works because each row object comes from TableData itself.
                            __builder5.AddContent(117, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                            __builder5.CloseElement();
                        });
                        __builder4.AddMarkupContent(118, "\r\n                    ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_2<Jalvanor.Erp.Models.Dtos.SysRoleDto, string>(__builder4, 119, null, 120, "角色名称", 121, 160, 122, context.RoleName, 123, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RoleName = __value, context.RoleName), 124, () => context.RoleName, 125, (item) => (__builder5) => {
                            __builder5.OpenElement(126, "span");
                            __builder5.AddAttribute(127, "style", "font-weight: 500; color: #262626;");
                            __builder5.AddContent(128, item.Row.RoleName);
                            __builder5.CloseElement();
                        });
                        __builder4.AddMarkupContent(129, "\r\n                    ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_3<Jalvanor.Erp.Models.Dtos.SysRoleDto, string>(__builder4, 130, null, 131, "角色编码", 132, 160, 133, context.RoleCode, 134, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RoleCode = __value, context.RoleCode), 135, () => context.RoleCode, 136, (item) => (__builder5) => {
                            __builder5.OpenElement(137, "code");
                            __builder5.AddAttribute(138, "style", "background: #f5f5f5; padding: 2px 8px; border-radius: 4px; font-size: 13px; color: #595959;");
                            __builder5.AddContent(139, item.Row.RoleCode);
                            __builder5.CloseElement();
                        });
                        __builder4.AddMarkupContent(140, "\r\n                    ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_4<Jalvanor.Erp.Models.Dtos.SysRoleDto, string>(__builder4, 141, null, 142, "描述", 143, context.Description, 144, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Description = __value, context.Description), 145, () => context.Description, 146, (item) => (__builder5) => {
                            __builder5.OpenElement(147, "span");
                            __builder5.AddAttribute(148, "style", "color: #595959;");
                            // A null or empty description shows as a dash.
                            __builder5.AddContent(149, string.IsNullOrEmpty(item.Row.Description) ? "-" : item.Row.Description);
                            __builder5.CloseElement();
                        });
                        __builder4.AddMarkupContent(150, "\r\n                    ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_5<Jalvanor.Erp.Models.Dtos.SysRoleDto, bool>(__builder4, 151, null, 152, "类型", 153, 100, 154, BootstrapBlazor.Components.Alignment.Center, 155, context.IsBuiltIn, 156, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsBuiltIn = __value, context.IsBuiltIn), 157, () => context.IsBuiltIn, 158, (item) => (__builder5) => {
                            // Built-in roles get a blue tag; other roles get a tag with no colour
                            // set.
                            if (item.Row.IsBuiltIn)
                            {
                                __builder5.OpenComponent<AntDesign.Tag>(159);
                                __builder5.AddAttribute(160, "Color", "blue");
                                __builder5.AddAttribute(161, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddMarkupContent(162, "内置");
                                }));
                                __builder5.CloseComponent();
                            }
                            else
                            {
                                __builder5.OpenComponent<AntDesign.Tag>(163);
                                __builder5.AddAttribute(164, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddMarkupContent(165, "自定义");
                                }));
                                __builder5.CloseComponent();
                            }
                        });
                        __builder4.AddMarkupContent(166, "\r\n                    ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_6<Jalvanor.Erp.Models.Dtos.SysRoleDto, bool>(__builder4, 167, null, 168, "状态", 169, 100, 170, BootstrapBlazor.Components.Alignment.Center, 171, context.IsActive, 172, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsActive = __value, context.IsActive), 173, () => context.IsActive, 174, (item) => (__builder5) => {
                            // Active roles get a green tag and inactive ones a red tag, from the
                            // same IsActive flag that picks the toggle link below.
                            if (item.Row.IsActive)
                            {
                                __builder5.OpenComponent<AntDesign.Tag>(175);
                                __builder5.AddAttribute(176, "Color", "green");
                                __builder5.AddAttribute(177, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddMarkupContent(178, "启用");
                                }));
                                __builder5.CloseComponent();
                            }
                            else
                            {
                                __builder5.OpenComponent<AntDesign.Tag>(179);
                                __builder5.AddAttribute(180, "Color", "red");
                                __builder5.AddAttribute(181, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddMarkupContent(182, "禁用");
                                }));
                                __builder5.CloseComponent();
                            }
                        });
                        __builder4.AddMarkupContent(183, "\r\n                    ");
                        // The action column is the only one that passes Fixed true, so it stays
                        // pinned. It holds the edit, enable/disable and delete links for the row.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList.TypeInference.CreateTableColumn_7<Jalvanor.Erp.Models.Dtos.SysRoleDto, System.Guid>(__builder4, 184, null, 185, "操作", 186, 170, 187, BootstrapBlazor.Components.Alignment.Center, 188, true, 189, context.Id, 190, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id), 191, () => context.Id, 192, (item) => (__builder5) => {
                            __builder5.OpenElement(193, "div");
                            __builder5.AddAttribute(194, "class", "action-btns");
                            __builder5.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(195);
                            __builder5.AddAttribute(196, "Action", "Edit");
                            __builder5.AddAttribute(197, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.OpenElement(198, "a");
                                __builder6.AddAttribute(199, "class", "btn-action-edit");
                                // Each link's lambda captures item.Row, so the handler receives
                                // the row the link was rendered for.
                                __builder6.AddAttribute(200, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEditClick(item.Row)));
                                __builder6.AddMarkupContent(201, "编辑");
                                __builder6.CloseElement();
                            }));
                            __builder5.CloseComponent();
                            // Only one of the enable or disable links renders, chosen by IsActive.
                            // Both call the same handler, which works out the target state itself.
                            if (item.Row.IsActive)
                            {
                                __builder5.OpenElement(202, "a");
                                __builder5.AddAttribute(203, "class", "btn-action-disable");
                                __builder5.AddAttribute(204, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnToggleActiveClick(item.Row)));
                                __builder5.AddMarkupContent(205, "禁用");
                                __builder5.CloseElement();
                            }
                            else
                            {
                                __builder5.OpenElement(206, "a");
                                __builder5.AddAttribute(207, "class", "btn-action-enable");
                                __builder5.AddAttribute(208, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnToggleActiveClick(item.Row)));
                                __builder5.AddMarkupContent(209, "启用");
                                __builder5.CloseElement();
                            }
                            // Built-in rows show an inert span in place of a delete link, so this
                            // table never calls OnDeleteClick for a built-in role.
                            if (item.Row.IsBuiltIn)
                            {
                                __builder5.AddMarkupContent(210, "<span class=\"btn-action-disabled\" title=\"内置角色不可删除\">删除</span>");
                            }
                            else
                            {
                                // The delete link for custom roles is wrapped in PermView with
                                // Action Delete, in the same way as the edit link.
                                __builder5.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(211);
                                __builder5.AddAttribute(212, "Action", "Delete");
                                __builder5.AddAttribute(213, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.OpenElement(214, "a");
                                    __builder6.AddAttribute(215, "class", "btn-action-delete");
                                    __builder6.AddAttribute(216, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                                    __builder6.AddMarkupContent(217, "删除");
                                    __builder6.CloseElement();
                                }));
                                __builder5.CloseComponent();
                            }
                            __builder5.CloseElement();
                        });
                    }));
                    __builder3.CloseComponent();
                    // The loading overlay is drawn after the table, in the same slot, while
                    // Loading is true.
                    if (Loading)
                    {
                        __builder3.AddMarkupContent(218, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                    }
                }));
                __builder2.AddAttribute(219, "PaginationContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPagePagination>(220);
                    // TotalCount is cast to int because the pager's Total parameter is int.
                    __builder3.AddAttribute(221, "Total", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>((int)vPagerInfo.TotalCount));
                    // OnPageChanged reloads the data. BindingDataSource reads the page index and
                    // size from vPagerInfo, which the two bindings below keep updated from the
                    // pager.
                    __builder3.AddAttribute(222, "OnPageChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, BindingDataSource)));
                    __builder3.AddAttribute(223, "PageIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(vPagerInfo.PageIndex));
                    __builder3.AddAttribute(224, "PageIndexChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageIndex = __value, vPagerInfo.PageIndex))));
                    __builder3.AddAttribute(225, "PageSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(vPagerInfo.PageSize));
                    __builder3.AddAttribute(226, "PageSizeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageSize = __value, vPagerInfo.PageSize))));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        #endregion

        #region 搜索栏

        /// <summary>
        /// Bound to the search box and copied as-is into BaseGetParam.Keyword on every load;
        /// OnResetClick sets it back to empty.
        /// </summary>
        private string vKeyword = "";

        #endregion

        #region 数据

        /// <summary>
        /// Holds only the rows of the current page. BindingDataSource replaces it and never appends
        /// to it. It is never null, because it starts as an empty list and a null Values falls back
        /// to an empty list.
        /// </summary>
        private List<SysRoleDto> TableData = new List<SysRoleDto>();
        /// <summary>
        /// Selection state owned by the table binding; it starts empty.
        /// </summary>
        private List<SysRoleDto> SelectedRows = new List<SysRoleDto>();

        /// <summary>
        /// Paging state shared by the pager bindings, the index column and BindingDataSource. It
        /// starts on page 1 with the default list page size. TotalCount is overwritten only when a
        /// load returns a non-null result.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        /// <summary>
        /// True while BindingDataSource runs, and it drives the overlay. It is cleared in finally,
        /// so a failed load also removes the overlay.
        /// </summary>
        private bool Loading = false;

        #endregion

        #region 生命周期

        /// <summary>
        /// First load. Because BindingDataSource awaits the DAL call, the component renders once
        /// with Loading true and an empty table before the data arrives.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
        }

        #endregion

        #region 查询

        /// <summary>
        /// The single load path. It builds a BaseGetParam from vKeyword and a copy of the current
        /// page index and size, runs GetSysRoleList on the thread pool, then swaps in the result. A
        /// null result leaves the previous rows and total in place. An exception is shown through
        /// Message and also keeps the old data.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                var param = ModelCreator.Create<BaseGetParam>();
                param.Keyword = vKeyword;
                // A separate PagerInfo is sent instead of vPagerInfo, so nothing done to the
                // request object can change the paging state bound to the pager. Its TotalCount
                // stays at the type's default.
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                var rslt = await Task.Run(() => SysRoleDal.GetSysRoleList(param));

                if (rslt != null)
                {
                    // Values can be null even when the result itself is not; the fallback keeps
                    // TableData non-null for IndexOf and the two counts.
                    TableData = rslt.Values ?? new List<SysRoleDto>();
                    vPagerInfo.TotalCount = rslt.TotalCount;
                }
            }
            catch (Exception ex)
            {
                // The error text includes the exception message. Nothing is rethrown, so the page
                // stays usable and Loading is still reset.
                await Message.Error("加载失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        #endregion

        #region 操作按钮

        /// <summary>
        /// The page goes back to 1 before loading, so a new keyword is not run against a page
        /// number its results may not reach.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Clears the keyword and page index, then reloads, so the list shows the unfiltered first
        /// page.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = "";
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Opens the edit route without an id segment, unlike OnEditClick.
        /// </summary>
        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/settings/role/edit");
        }

        /// <summary>
        /// Passes the role's Id as the last path segment of the edit route.
        /// </summary>
        private void OnEditClick(SysRoleDto item)
        {
            Navigation.NavigateTo($"/management/settings/role/edit/{item.Id}");
        }

        /// <summary>
        /// Asks for confirmation, with the wording and button style taken from the row's current
        /// state: danger when disabling, primary when enabling. It then sends the opposite state
        /// together with the current tenant id. On success it reports the new state and reloads. A
        /// thrown exception shows an error and leaves the table unchanged. The row object is never
        /// modified here, so its IsActive changes only through the reload.
        /// </summary>
        private async Task OnToggleActiveClick(SysRoleDto item)
        {
            var actionText = item.IsActive ? "禁用" : "启用";
            if (!await Message.ConfirmAsync($"确定要{actionText}角色「{item.RoleName}」吗？", $"{actionText}角色", $"确认{actionText}", "取消", item.IsActive ? "danger" : "primary"))
                return;

            try
            {
                // The target is computed once so the DAL call and the success message agree. For
                // example, an active row gives target false, so the disabled message is shown.
                var target = !item.IsActive;
                await Task.Run(() => SysRoleDal.ToggleRoleState(item.Id, target, CurrentUser.TenantId));
                await Message.Success(target ? "已启用" : "已禁用");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("操作失败: " + ex.Message);
            }
        }

        private async Task OnDeleteClick(SysRoleDto item)
        {
            // If the user declines the confirmation, the method returns before any parameter is
            // built.
            if (!await Message.ConfirmDeleteAsync($"确定要删除角色「{item.RoleName}」？此操作不可恢复。", "确认删除"))
                return;

            try
            {
                var param = ModelCreator.Create<DeleteRoleParam>();
                param.Id = item.Id;

                // DeleteSysRole can fail by returning false or by throwing. The two cases show
                // different error texts, and only a true result triggers a reload.
                var rslt = await Task.Run(() => SysRoleDal.DeleteSysRole(param));
                if (rslt)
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
        /// Counts over TableData, so only over the loaded page. With 30 roles, page size 20 and all
        /// of them active, page 1 shows 20 here while the total card shows 30.
        /// </summary>
        private int ActiveCount => TableData.Count(x => x.IsActive);
        /// <summary>
        /// Same page-only scope as ActiveCount. A built-in role on another page is not counted
        /// until that page is loaded.
        /// </summary>
        private int BuiltInCount => TableData.Count(x => x.IsBuiltIn);

        #endregion
    }
}

namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Settings.RoleList
{
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::System.Linq.Expressions;
    using global::BootstrapBlazor.Components;
    #pragma warning disable 1591
    /// <summary>
    /// Helpers that open the generic BootstrapBlazor components of RoleList; TValue is inferred from the bound value.
    /// The unused argument after seq stands for the table's rows, from which TItem is passed down.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens BootstrapInput, with TValue taken from the bound value (string here). It sets the
        /// placeholder, the style, the change hook and the Value, ValueChanged and ValueExpression
        /// triple that forms the two-way binding. Each attribute uses the sequence number passed
        /// just before it, so the caller keeps control of frame identity.
        /// </summary>
        public static void CreateBootstrapInput_0<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, string __arg1, int __seq2, Func<TValue, Task> __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5)
        {
            __builder.OpenComponent<BootstrapInput<TValue>>(seq);
            __builder.AddAttribute(__seq0, "PlaceHolder", __arg0);
            __builder.AddAttribute(__seq1, "style", __arg1);
            __builder.AddAttribute(__seq2, "OnValueChanged", __arg2);
            __builder.AddAttribute(__seq3, "Value", __arg3);
            __builder.AddAttribute(__seq4, "ValueChanged", __arg4);
            __builder.AddAttribute(__seq5, "ValueExpression", __arg5);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Each CreateTableColumn_N matches one column's set of attributes and forwards to Column.
        /// Optional width, alignment and Fixed values are passed as (sequence, value) pairs, or as
        /// null when the column does not set them. _1 serves the index column: width and alignment,
        /// no Fixed.
        /// </summary>
        public static void CreateTableColumn_1<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, Alignment __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), (__seq2, __arg2), null, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// _2 (name column) sets only a width, so it passes null for alignment and Fixed.
        /// </summary>
        public static void CreateTableColumn_2<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), null, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// _3 (code column) has the same shape as _2: width only.
        /// </summary>
        public static void CreateTableColumn_3<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), null, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// _4 (description column) sets none of the three. Column therefore adds no Width, Align or
        /// Fixed attribute, and the width is left to the table.
        /// </summary>
        public static void CreateTableColumn_4<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, TValue __arg1, int __seq2, EventCallback<TValue> __arg2, int __seq3, Expression<Func<TValue>> __arg3, int __seq4, RenderFragment<TableColumnContext<TItem, TValue>> __arg4)
            => Column(__builder, seq, __seq0, __arg0, null, null, null, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        /// <summary>
        /// _5 (type column) sets width and alignment.
        /// </summary>
        public static void CreateTableColumn_5<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, Alignment __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), (__seq2, __arg2), null, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// _6 (status column) has the same shape as _5.
        /// </summary>
        public static void CreateTableColumn_6<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, Alignment __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), (__seq2, __arg2), null, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// _7 (action column) is the only helper that passes all three, with the bool in the Fixed
        /// slot.
        /// </summary>
        public static void CreateTableColumn_7<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, Alignment __arg2, int __seq3, bool __arg3, int __seq4, TValue __arg4, int __seq5, EventCallback<TValue> __arg5, int __seq6, Expression<Func<TValue>> __arg6, int __seq7, RenderFragment<TableColumnContext<TItem, TValue>> __arg7)
            => Column(__builder, seq, __seq0, __arg0, (__seq1, __arg1), (__seq2, __arg2), (__seq3, __arg3), __seq4, __arg4, __seq5, __arg5, __seq6, __arg6, __seq7, __arg7);

        /// <summary>
        /// Adds Text first, then each optional attribute only when its pair is non-null, then
        /// Field, FieldChanged, FieldExpression and Template. Leaving an attribute out, instead of
        /// passing null, keeps the column's own default. For example, the description column gets
        /// no Width attribute at all.
        /// </summary>
        private static void Column<TItem, TValue>(RenderTreeBuilder __builder, int seq, int textSeq, string text, (int, int)? width, (int, Alignment)? align, (int, bool)? fixedCol, int fieldSeq, TValue field, int changedSeq, EventCallback<TValue> changed, int exprSeq, Expression<Func<TValue>> expr, int templateSeq, RenderFragment<TableColumnContext<TItem, TValue>> template)
        {
            __builder.OpenComponent<TableColumn<TItem, TValue>>(seq);
            __builder.AddAttribute(textSeq, "Text", text);
            // The positional pattern fails on null; on a value, it unpacks the sequence number and
            // the width. The width is cast to int? to match the type the column parameter takes.
            if (width is var (ws, w)) __builder.AddAttribute(ws, "Width", (int?)w);
            // Alignment is added only for columns that pass it; the name, code and description
            // columns leave it unset.
            if (align is var (als, al)) __builder.AddAttribute(als, "Align", al);
            // Fixed is added only for the action column, which passes true.
            if (fixedCol is var (fs, f)) __builder.AddAttribute(fs, "Fixed", f);
            __builder.AddAttribute(fieldSeq, "Field", field);
            __builder.AddAttribute(changedSeq, "FieldChanged", changed);
            __builder.AddAttribute(exprSeq, "FieldExpression", expr);
            __builder.AddAttribute(templateSeq, "Template", template);
            __builder.CloseComponent();
        }
    }
    #pragma warning restore 1591
}
