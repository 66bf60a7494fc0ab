/*
 * Serves the promotion list page and runs it from a set of private fields: filter values, paging
 * state, the loaded rows, the grid selection and a loading flag. Loading, searching, resetting and
 * paging all reload through BindingDataSource, as do a successful enable/disable or delete.
 * BindingDataSource asks PromotionDal for one filtered page and replaces TableData and the total
 * count. The grid paints those rows with a computed status, a type tag and per-row action links,
 * while ListPagePagination writes page index and size back into vPagerInfo and triggers a reload.
 * Creating and editing happen on separate type-specific pages reached through NavigationManager.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Common.Interfaces;
    using Jalvanor.Erp.Models.Params;
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Windows.Service.Shared;

    /// <summary>
    /// The route is the list path. The fallback arms of OnAddClick and OnEditClick navigate back to
    /// this same path.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/management/promotion")]
    public class PromotionList : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Builds the page as nested render fragments handed to ListPageLayout inside
        /// FrameContainer: SearchContent holds the filters, ButtonContent the create menu,
        /// TableContent the grid and loading overlay, and PaginationContent the pager. The integer
        /// passed to every Open/Add call is a sequence number the renderer uses to match one render
        /// against the next, so inserted markup needs fresh numbers and an existing number must not
        /// be reused for a different element. Every value here is read from fields at render time,
        /// so field changes only show after the next render.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            // Everything the page shows sits inside the layout component; this page only supplies
            // the fragments and callbacks the layout places.
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(2);
                // The layout reports its selection-mode switch through this callback. The value
                // lands in vMultiSelect, which the grid reads as IsMultipleSelect, so flipping it
                // switches the grid between single and multiple selection on the next render.
                __builder2.AddAttribute(3, "OnSelectionModeChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v)));
                __builder2.AddAttribute(4, "OnPrint", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnPrint)));
                // Filter bar: keyword input, type select, status select, and the search and reset
                // buttons, laid out as a wrapping flex row.
                __builder2.AddAttribute(5, "SearchContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenElement(6, "div");
                    __builder3.AddAttribute(7, "style", "display: flex; gap: 16px; flex-wrap: wrap;");
                    __builder3.OpenComponent<global::AntDesign.Input<string>>(8);
                    __builder3.AddAttribute(9, "Placeholder", "请输入促销名称");
                    __builder3.AddAttribute(10, "Style", "flex:1;");
                    // Two-way binding on vKeyword. Typing only updates the field; no query runs
                    // until OnSearchClick reads vKeyword when the search button is pressed.
                    __builder3.AddAttribute(11, "Value", vKeyword);
                    __builder3.AddAttribute(12, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.String>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vKeyword = __value, vKeyword)));
                    __builder3.AddAttribute(13, "ValueExpression", (global::System.Linq.Expressions.Expression<global::System.Func<string>>)(() => vKeyword));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(14, "\r\n                    ");
                    // The type filter works on nullable ints rather than the enum, matching the
                    // int? that BindingDataSource passes to GetPromotionMainList. Each option
                    // casts a PromotionType member to int, so the selected value is the enum's
                    // numeric value.
                    __builder3.OpenComponent<global::AntDesign.Select<System.Nullable<int>, System.Nullable<int>>>(15);
                    __builder3.AddAttribute(16, "Placeholder", (object)("全部类型"));
                    __builder3.AddAttribute(17, "Style", (object)("width:160px;"));
                    // Reads vPromotionType on every render, so OnResetClick setting it to null
                    // shows the all-types option again after the reload renders.
                    __builder3.AddAttribute(18, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(vPromotionType));
                    __builder3.AddAttribute(19, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<int>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<int>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPromotionType = __value, vPromotionType))));
                    __builder3.AddAttribute(20, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<int>>>>(() => vPromotionType));
                    __builder3.AddAttribute(21, "SelectOptions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(22);
                        // The all-types option carries null. That is vPromotionType's initial
                        // value and the one OnResetClick restores.
                        __builder4.AddAttribute(23, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(default(int?)));
                        __builder4.AddAttribute(24, "Label", (object)("全部类型"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(25, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(26);
                        // The option order here (single offer, single discount, single gift, order
                        // discount, order gift, combo) matches the create menu. A new
                        // PromotionType member needs its own option added here to become
                        // filterable.
                        __builder4.AddAttribute(27, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.SingleSpecialOffer));
                        __builder4.AddAttribute(28, "Label", (object)("单商品特价"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(29, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(30);
                        __builder4.AddAttribute(31, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.SingleDiscount));
                        __builder4.AddAttribute(32, "Label", (object)("单商品满减"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(33, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(34);
                        __builder4.AddAttribute(35, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.SingleGift));
                        __builder4.AddAttribute(36, "Label", (object)("单商品满赠"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(37, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(38);
                        __builder4.AddAttribute(39, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.OrderDiscount));
                        __builder4.AddAttribute(40, "Label", (object)("整单满减"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(41, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(42);
                        __builder4.AddAttribute(43, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.OrderGift));
                        __builder4.AddAttribute(44, "Label", (object)("整单满赠"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(45, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.Nullable<int>, System.Nullable<int>>>(46);
                        __builder4.AddAttribute(47, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>((int?)(int)PromotionType.Combo));
                        __builder4.AddAttribute(48, "Label", (object)("组合促销"));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(49, "\r\n                    ");
                    // The status filter works on plain strings. The three non-empty option values
                    // are exactly the strings GetStatus returns for the status column, so filter
                    // and column use one vocabulary.
                    __builder3.OpenComponent<global::AntDesign.Select<System.String, System.String>>(50);
                    __builder3.AddAttribute(51, "Placeholder", (object)("全部状态"));
                    __builder3.AddAttribute(52, "Style", (object)("width:120px;"));
                    __builder3.AddAttribute(53, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(vStatus));
                    __builder3.AddAttribute(54, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.String>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vStatus = __value, vStatus))));
                    __builder3.AddAttribute(55, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>>>(() => vStatus));
                    __builder3.AddAttribute(56, "SelectOptions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.String, System.String>>(57);
                        // The first option carries the empty string, which is also vStatus's
                        // initial value and what OnResetClick restores.
                        __builder4.AddAttribute(58, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(""));
                        __builder4.AddAttribute(59, "Label", (object)("全部状态"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(60, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.String, System.String>>(61);
                        __builder4.AddAttribute(62, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("active"));
                        __builder4.AddAttribute(63, "Label", (object)("进行中"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(64, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.String, System.String>>(65);
                        __builder4.AddAttribute(66, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("pending"));
                        __builder4.AddAttribute(67, "Label", (object)("未开始"));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(68, "\r\n                            ");
                        __builder4.OpenComponent<global::AntDesign.SelectOption<System.String, System.String>>(69);
                        __builder4.AddAttribute(70, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("expired"));
                        __builder4.AddAttribute(71, "Label", (object)("已过期"));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(72, "\r\n                    ");
                    __builder3.OpenComponent<global::AntDesign.Button>(73);
                    __builder3.AddAttribute(74, "Type", (object)("primary"));
                    // The search button runs OnSearchClick, which moves back to page one before
                    // reloading with the current filter values.
                    __builder3.AddAttribute(75, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSearchClick)));
                    __builder3.AddAttribute(76, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(77, "查询");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(78, "\r\n                    ");
                    __builder3.OpenComponent<global::AntDesign.Button>(79);
                    // The reset button runs OnResetClick, which clears every filter and reloads.
                    __builder3.AddAttribute(80, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnResetClick)));
                    __builder3.AddAttribute(81, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(82, "重置");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                // Create area: a dropdown whose menu has one entry per promotion type. The primary
                // button inside ChildContent has no click handler of its own; it only opens the
                // menu.
                __builder2.AddAttribute(83, "ButtonContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenElement(84, "div");
                    __builder3.AddAttribute(85, "style", "display: flex; justify-content: flex-end; gap: 8px;");
                    __builder3.OpenComponent<global::AntDesign.Dropdown>(86);
                    __builder3.AddAttribute(87, "Overlay", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::AntDesign.Menu>(88);
                        __builder4.AddAttribute(89, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(90);
                            // Each menu item captures a constant PromotionType in its lambda.
                            // Adding a type needs a new item here and a new arm in OnAddClick,
                            // otherwise the switch falls back to the list path.
                            __builder5.AddAttribute(91, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.SingleSpecialOffer))));
                            __builder5.AddAttribute(92, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(93, "单商品特价");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(94, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(95);
                            __builder5.AddAttribute(96, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.SingleDiscount))));
                            __builder5.AddAttribute(97, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(98, "单商品满减");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(99, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(100);
                            __builder5.AddAttribute(101, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.SingleGift))));
                            __builder5.AddAttribute(102, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(103, "单商品满赠");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(104, "\r\n                                ");
                            // Dividers split the menu into single-product types, whole-order types
                            // and the combo type; they carry no behaviour.
                            __builder5.OpenComponent<global::AntDesign.MenuDivider>(105);
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(106, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(107);
                            __builder5.AddAttribute(108, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.OrderDiscount))));
                            __builder5.AddAttribute(109, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(110, "整单满减");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(111, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(112);
                            __builder5.AddAttribute(113, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.OrderGift))));
                            __builder5.AddAttribute(114, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(115, "整单满赠");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(116, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuDivider>(117);
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(118, "\r\n                                ");
                            __builder5.OpenComponent<global::AntDesign.MenuItem>(119);
                            __builder5.AddAttribute(120, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAddClick(PromotionType.Combo))));
                            __builder5.AddAttribute(121, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddMarkupContent(122, "组合促销");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    // The button shows a plus icon before the label and a down arrow after it,
                    // marking it as a menu opener.
                    __builder3.AddAttribute(123, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::AntDesign.Button>(124);
                        __builder4.AddAttribute(125, "Type", (object)("primary"));
                        __builder4.AddAttribute(126, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<global::AntDesign.Icon>(127);
                            __builder5.AddAttribute(128, "Type", (object)("plus"));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(129, " 新增促销方案 ");
                            __builder5.OpenComponent<global::AntDesign.Icon>(130);
                            __builder5.AddAttribute(131, "Type", (object)("down"));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                // The grid and, while Loading is true, an overlay drawn after it inside the same
                // fragment.
                __builder2.AddAttribute(132, "TableContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // BootstrapBlazor grid over PromotionMainDto rows with a 180 minute-width
                    // default per column. Columns that set Width override it.
                    __builder3.OpenComponent<global::BootstrapBlazor.Components.Table<PromotionMainDto>>(133);
                    __builder3.AddAttribute(134, "ColumnMinWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(180));
                    // Items is TableData, so each reload that assigns a new list replaces
                    // everything the grid shows.
                    __builder3.AddAttribute(135, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<PromotionMainDto>>(TableData));
                    __builder3.AddAttribute(136, "IsBordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    __builder3.AddAttribute(137, "ShowEmpty", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    __builder3.AddAttribute(138, "EmptyText", (object)("未查询到相关数据"));
                    // Multiple selection follows the layout's selection-mode switch through
                    // vMultiSelect.
                    __builder3.AddAttribute(139, "IsMultipleSelect", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(vMultiSelect));
                    // The grid's own toolbar, search, extend buttons and default buttons are
                    // turned off; searching and actions live in the layout fragments and the
                    // per-row links instead.
                    __builder3.AddAttribute(140, "ShowToolbar", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(false));
                    __builder3.AddAttribute(141, "ShowSearch", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(false));
                    __builder3.AddAttribute(142, "ShowExtendButtons", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(false));
                    __builder3.AddAttribute(143, "ShowDefaultButtons", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(false));
                    // The grid's built-in paging is off because paging is server side: TableData
                    // holds one page and ListPagePagination drives page changes.
                    __builder3.AddAttribute(144, "IsPagination", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(false));
                    __builder3.AddAttribute(145, "ClickToSelect", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    // Virtual scrolling is given a RowHeight of 42 to size the rows it renders.
                    __builder3.AddAttribute(146, "ScrollMode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BootstrapBlazor.Components.ScrollMode>(global::BootstrapBlazor.Components.ScrollMode.Virtual));
                    __builder3.AddAttribute(147, "RowHeight", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Single>(42));
                    // SelectedRows is two-way bound. The grid writes its selection into the field
                    // through SelectedRowsChanged and reads it back on the next render.
                    __builder3.AddAttribute(148, "SelectedRows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<PromotionMainDto>>(SelectedRows));
                    __builder3.AddAttribute(149, "SelectedRowsChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.List<PromotionMainDto>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Collections.Generic.List<PromotionMainDto>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedRows = __value, SelectedRows))));
                    // Column definitions form a template over a row context. Each
                    // Field/FieldExpression pair names the property a column is tied to, and each
                    // FieldChanged lambda writes an edited value back into that row object.
                    __builder3.AddAttribute(150, "TableColumns", (global::Microsoft.AspNetCore.Components.RenderFragment<PromotionMainDto>)((context) => (__builder4) =>
                    {
                        // The first column is tied to Id only so it has a field; its Template
                        // ignores Id and prints a running number.
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, Guid>>(151);
                        __builder4.AddAttribute(152, "Text", "序号");
                        __builder4.AddAttribute(153, "Width", (int?)60);
                        __builder4.AddAttribute(154, "Align", global::BootstrapBlazor.Components.Alignment.Center);
                        __builder4.AddAttribute(155, "Field", context.Id);
                        __builder4.AddAttribute(156, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id));
                        __builder4.AddAttribute(157, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<Guid>>)(() => context.Id));
                        __builder4.AddAttribute(158, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, Guid>>)((item) => (__builder5) => {
                            // The number continues across pages: the row's position in TableData
                            // plus one, plus the rows on earlier pages. With PageIndex 3, PageSize
                            // 20 and the third row (index 2): 2 + 1 + (3 − 1) × 20 = 43. The
                            // offset uses the vPagerInfo values as they are when the cell renders.
                            __builder5.AddContent(159, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(160, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, string>>(161);
                        __builder4.AddAttribute(162, "Text", "单号");
                        __builder4.AddAttribute(163, "Field", context.OrderNo);
                        __builder4.AddAttribute(164, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.OrderNo = __value, context.OrderNo));
                        __builder4.AddAttribute(165, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<string>>)(() => context.OrderNo));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(166, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, string>>(167);
                        __builder4.AddAttribute(168, "Text", "促销名称");
                        __builder4.AddAttribute(169, "Field", context.PromotionName);
                        __builder4.AddAttribute(170, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PromotionName = __value, context.PromotionName));
                        __builder4.AddAttribute(171, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<string>>)(() => context.PromotionName));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(172, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, PromotionType>>(173);
                        __builder4.AddAttribute(174, "Text", "促销类型");
                        __builder4.AddAttribute(175, "Width", (int?)120);
                        __builder4.AddAttribute(176, "Field", context.PromotionType);
                        __builder4.AddAttribute(177, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PromotionType = __value, context.PromotionType));
                        __builder4.AddAttribute(178, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<PromotionType>>)(() => context.PromotionType));
                        // The type cell is an AntDesign tag coloured by GetTypeColor and labelled
                        // by GetTypeName. Both have fallback arms, so a type missing from their
                        // switches still renders.
                        __builder4.AddAttribute(179, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, PromotionType>>)((item) => (__builder5) => {
                            __builder5.OpenComponent<global::AntDesign.Tag>(180);
                            __builder5.AddAttribute(181, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(GetTypeColor(item.Row.PromotionType)));
                            __builder5.AddAttribute(182, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                            {
                                __builder6.AddContent(183, GetTypeName(item.Row.PromotionType));
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(184, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, DateTime>>(185);
                        __builder4.AddAttribute(186, "Text", "开始日期");
                        __builder4.AddAttribute(187, "Width", (int?)110);
                        __builder4.AddAttribute(188, "Field", context.StartDate);
                        __builder4.AddAttribute(189, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.StartDate = __value, context.StartDate));
                        __builder4.AddAttribute(190, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<DateTime>>)(() => context.StartDate));
                        __builder4.AddAttribute(191, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, DateTime>>)((item) => (__builder5) => {
                            // Start dates show as year-month-day only; any time part of StartDate
                            // is not displayed.
                            __builder5.AddContent(192, item.Row.StartDate.ToString("yyyy-MM-dd"));
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(193, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, DateTime>>(194);
                        __builder4.AddAttribute(195, "Text", "结束日期");
                        __builder4.AddAttribute(196, "Width", (int?)110);
                        __builder4.AddAttribute(197, "Field", context.EndDate);
                        __builder4.AddAttribute(198, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.EndDate = __value, context.EndDate));
                        __builder4.AddAttribute(199, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<DateTime>>)(() => context.EndDate));
                        __builder4.AddAttribute(200, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, DateTime>>)((item) => (__builder5) => {
                            // Open-ended rows (IsAllDate) show a fixed label instead of EndDate.
                            // This matches GetStatus, which never marks such rows expired whatever
                            // their EndDate holds.
                            __builder5.AddContent(201, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd"));
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(202, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, decimal>>(203);
                        __builder4.AddAttribute(204, "Text", "起价金额");
                        __builder4.AddAttribute(205, "Width", (int?)100);
                        __builder4.AddAttribute(206, "Field", context.TotalPrice);
                        __builder4.AddAttribute(207, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.TotalPrice = __value, context.TotalPrice));
                        __builder4.AddAttribute(208, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<decimal>>)(() => context.TotalPrice));
                        __builder4.AddAttribute(209, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, decimal>>)((item) => (__builder5) => {
                            // Only positive amounts are formatted; zero or a negative value shows
                            // a dash. N2 applies the current culture's digit grouping and two
                            // decimals, so 1234.5 prints as ¥1,234.50 under a culture that groups
                            // with commas.
                            __builder5.AddContent(210, item.Row.TotalPrice > 0m ? $"¥{item.Row.TotalPrice:N2}" : "-");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(211, "\r\n                        ");
                        // Status is not a stored field. The column borrows Id as its field, and
                        // the template computes the label from the row's dates.
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, Guid>>(212);
                        __builder4.AddAttribute(213, "Text", "状态");
                        __builder4.AddAttribute(214, "Width", (int?)90);
                        __builder4.AddAttribute(215, "Field", context.Id);
                        __builder4.AddAttribute(216, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id));
                        __builder4.AddAttribute(217, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<Guid>>)(() => context.Id));
                        __builder4.AddAttribute(218, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, Guid>>)((item) => (__builder5) => {
                            // GetStatus returns only "active", "pending" or "expired". The first
                            // two get their own coloured tags, and the final else branch renders
                            // the expired tag.
                            var status = GetStatus(item.Row);
                            if (status == "active")
                            {
                                __builder5.OpenComponent<global::AntDesign.Tag>(219);
                                __builder5.AddAttribute(220, "Color", (object)("green"));
                                __builder5.AddAttribute(221, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(222, "进行中");
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            else if (status == "pending")
                            {
                                __builder5.OpenComponent<global::AntDesign.Tag>(223);
                                __builder5.AddAttribute(224, "Color", (object)("gold"));
                                __builder5.AddAttribute(225, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(226, "未开始");
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            else
                            {
                                __builder5.OpenComponent<global::AntDesign.Tag>(227);
                                __builder5.AddAttribute(228, "Color", (object)("default"));
                                __builder5.AddAttribute(229, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(230, "已过期");
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(231, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, bool>>(232);
                        __builder4.AddAttribute(233, "Text", "执行");
                        __builder4.AddAttribute(234, "Width", (int?)70);
                        __builder4.AddAttribute(235, "Field", context.IsExecute);
                        __builder4.AddAttribute(236, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsExecute = __value, context.IsExecute));
                        __builder4.AddAttribute(237, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<bool>>)(() => context.IsExecute));
                        __builder4.AddAttribute(238, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, bool>>)((item) => (__builder5) => {
                            // The execution flag shows as a green or default tag. The same flag
                            // also picks the toggle link's text and decides in OnDeleteClick
                            // whether deletion is refused.
                            if (item.Row.IsExecute)
                            {
                                __builder5.OpenComponent<global::AntDesign.Tag>(239);
                                __builder5.AddAttribute(240, "Color", (object)("green"));
                                __builder5.AddAttribute(241, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(242, "已启用");
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            else
                            {
                                __builder5.OpenComponent<global::AntDesign.Tag>(243);
                                __builder5.AddAttribute(244, "Color", (object)("default"));
                                __builder5.AddAttribute(245, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(246, "未启用");
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(247, "\r\n                        ");
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, string>>(248);
                        __builder4.AddAttribute(249, "Text", "操作人");
                        __builder4.AddAttribute(250, "Width", (int?)80);
                        __builder4.AddAttribute(251, "Field", context.OperatorName);
                        __builder4.AddAttribute(252, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.OperatorName = __value, context.OperatorName));
                        __builder4.AddAttribute(253, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<string>>)(() => context.OperatorName));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(254, "\r\n                        ");
                        // The actions column is Fixed, so the links stay in place while the other
                        // columns scroll. Like the status column, it borrows Id as its field.
                        __builder4.OpenComponent<global::BootstrapBlazor.Components.TableColumn<PromotionMainDto, Guid>>(255);
                        __builder4.AddAttribute(256, "Text", "操作");
                        __builder4.AddAttribute(257, "Width", (int?)170);
                        __builder4.AddAttribute(258, "Fixed", true);
                        __builder4.AddAttribute(259, "Field", context.Id);
                        __builder4.AddAttribute(260, "FieldChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id));
                        __builder4.AddAttribute(261, "FieldExpression", (global::System.Linq.Expressions.Expression<global::System.Func<Guid>>)(() => context.Id));
                        __builder4.AddAttribute(262, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, Guid>>)((item) => (__builder5) => {
                            __builder5.OpenElement(263, "div");
                            __builder5.AddAttribute(264, "class", "action-btns");
                            __builder5.OpenElement(265, "a");
                            __builder5.AddAttribute(266, "class", "btn-action-edit");
                            // Each link's lambda captures item.Row, the row object from the render
                            // that drew it, and hands it to the handler. The handlers read
                            // OrderNo, PromotionType and IsExecute from that object.
                            __builder5.AddAttribute(267, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEditClick(item.Row)));
                            __builder5.AddMarkupContent(268, "编辑");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(269, "\r\n                                    ");
                            __builder5.OpenElement(270, "a");
                            __builder5.AddAttribute(271, "class", "btn-action-edit");
                            __builder5.AddAttribute(272, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnToggleExecClick(item.Row)));
                            // The link text flips with IsExecute: a running promotion offers the
                            // disable action, a stopped one the enable action. OnToggleExecClick
                            // sends the opposite of the current flag either way.
                            __builder5.AddContent(273, item.Row.IsExecute ? "禁用" : "启用");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(274, "\r\n                                    ");
                            __builder5.OpenElement(275, "a");
                            __builder5.AddAttribute(276, "class", "btn-action-delete");
                            // The delete link always shows. OnDeleteClick itself refuses running
                            // promotions and asks for confirmation before deleting.
                            __builder5.AddAttribute(277, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                            __builder5.AddMarkupContent(278, "删除");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    // The overlay appears only while Loading is true. Loading is set and cleared
                    // only in BindingDataSource.
                    if (Loading)
                    {
                        __builder3.AddMarkupContent(279, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                            <span>数据加载中...</span></div></div>");
                    }
                }
                ));
                // The pager area sits below the grid in the layout.
                __builder2.AddAttribute(280, "PaginationContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::Jalvanor.Erp.Windows.Service.Shared.ListPagePagination>(281);
                    // Total comes from the last successful load. Until the first load finishes it
                    // is 0 from the initializer.
                    __builder3.AddAttribute(282, "Total", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Int32>(vPagerInfo.Total));
                    // OnPageChanged runs BindingDataSource, which reads PageIndex and PageSize
                    // from vPagerInfo. The reload therefore uses whatever values the pager's
                    // two-way bindings have written by then.
                    __builder3.AddAttribute(283, "OnPageChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, BindingDataSource)));
                    __builder3.AddAttribute(284, "PageIndex", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Int32>(vPagerInfo.PageIndex));
                    // PageIndex and PageSize are two-way bound straight into the shared vPagerInfo
                    // object. That object also feeds the query and the number column.
                    __builder3.AddAttribute(285, "PageIndexChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Int32>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageIndex = __value, vPagerInfo.PageIndex))));
                    __builder3.AddAttribute(286, "PageSize", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Int32>(vPagerInfo.PageSize));
                    __builder3.AddAttribute(287, "PageSizeChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Int32>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageSize = __value, vPagerInfo.PageSize))));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Supplies TenantId for the exec-status parameter built in OnToggleExecClick.
        /// </summary>
        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        /// <summary>
        /// Data access for listing, enabling/disabling and deleting promotions. Each call here is
        /// run through Task.Run and awaited.
        /// </summary>
        [Inject]
        private PromotionDal PromotionDal { get; set; }

        [Inject]
        private global::AntDesign.ModalService Modal { get; set; }

        /// <summary>
        /// Shows the success, warning and error messages and the delete confirmation that
        /// OnDeleteClick awaits.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; }

        /// <summary>
        /// Used by OnAddClick and OnEditClick to move to the type-specific create and edit pages.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Written only by the layout's selection-mode callback. It starts false, so the grid opens
        /// without multiple selection.
        /// </summary>
        private bool vMultiSelect;
        /// <summary>
        /// Type filter as a nullable int. Null means no type filter and is both the initial value
        /// and the reset value.
        /// </summary>
        private int? vPromotionType;
        /// <summary>
        /// True only while BindingDataSource is waiting on the DAL. It decides whether TableContent
        /// draws the overlay.
        /// </summary>
        private bool Loading;
        /// <summary>
        /// Rows selected in the grid. It starts empty and is replaced by the grid through its
        /// SelectedRowsChanged callback.
        /// </summary>
        private List<PromotionMainDto> SelectedRows = new List<PromotionMainDto>();
        /// <summary>
        /// Keyword passed to the DAL on every load. It is cleared by reset and starts empty.
        /// </summary>
        private string vKeyword = "";
        /// <summary>
        /// Status filter passed to the DAL on every load, using the same strings as the status
        /// select's option values.
        /// </summary>
        private string vStatus = "";
        /// <summary>
        /// The current page of rows. It starts as an empty list for the first render and is
        /// replaced on each successful load; BindingDataSource substitutes an empty list for a null
        /// result, so it never becomes null.
        /// </summary>
        private List<PromotionMainDto> TableData = new List<PromotionMainDto>();
        /// <summary>
        /// Paging state shared by the query, the number column and the pager. It starts at page 1
        /// with the default list page size and Total 0, and Total is overwritten by each successful
        /// load.
        /// </summary>
        private AppPagination vPagerInfo = new AppPagination { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };

        /// <summary>
        /// The first load happens during initialization. Because BindingDataSource awaits Task.Run,
        /// the page renders once before the data arrives, with an empty TableData and the loading
        /// overlay showing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await OnLoad();
        }

        /// <summary>
        /// Loads the first page and only then runs OnInit, so OnInit sees TableData already filled,
        /// or left as it was if the load failed.
        /// </summary>
        private async Task OnLoad()
        {
            await BindingDataSource();
            OnInit();
        }

        /// <summary>
        /// The central reload. It passes keyword, type filter, status filter, page index and page
        /// size to GetPromotionMainList, then puts the result's first item into TableData and its
        /// second into vPagerInfo.Total. On any exception it shows an error carrying the exception
        /// text and leaves TableData and Total unchanged. Loading is cleared in every case.
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                // Set before the DAL call, so the render that happens while the await is pending
                // shows the overlay.
                Loading = true;
                // Task.Run moves the DAL call off the calling thread. Awaiting it lets the
                // component render with Loading still true while the query runs.
                var result = await Task.Run(() => PromotionDal.GetPromotionMainList(vKeyword, vPromotionType, vStatus, vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // A null list becomes an empty list, so the grid and the IndexOf in the number
                // column always have a list to work on.
                TableData = result.Item1 ?? new List<PromotionMainDto>();
                // The second item becomes the pager's Total through an explicit cast to int.
                vPagerInfo.Total = (int)result.Item2;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown after the prefix; the grid keeps showing the
                // previous page's rows.
                await Message.Error("加载失败: " + ex.Message);
            }
            finally
            {
                // Cleared in finally, so a failed load never leaves the overlay showing.
                Loading = false;
            }
        }

        private void OnInit()
        {
        }

        /// <summary>
        /// Moves to page 1 before reloading, so new filter values start from their first page
        /// instead of the page the user was on.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores every filter to its initial value (keyword and status empty, type null) and
        /// returns to page 1 before reloading. PageSize is kept.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = "";
            vPromotionType = null;
            vStatus = "";
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Opens the create page for the chosen type. These routes carry no order number, unlike
        /// the edit routes; a type not listed falls back to this list page.
        /// </summary>
        private void OnAddClick(PromotionType type)
        {
            var url = type switch
            {
                PromotionType.SingleSpecialOffer => "/management/promotion/single-special-edit",
                PromotionType.SingleDiscount => "/management/promotion/single-discount-edit",
                PromotionType.SingleGift => "/management/promotion/single-gift-edit",
                PromotionType.OrderDiscount => "/management/promotion/order-discount-edit",
                PromotionType.OrderGift => "/management/promotion/order-gift-edit",
                PromotionType.Combo => "/management/promotion/combo-edit",
                _ => "/management/promotion"
            };
            // With forceLoad false the navigation stays within the running app, and with replace
            // false it adds a history entry, so going back returns to this list.
            Navigation.NavigateTo(url, false, false);
        }

        /// <summary>
        /// Opens the edit page for the row's type with its OrderNo appended as the last path
        /// segment. For example, a Combo row with OrderNo X goes to
        /// /management/promotion/combo-edit/X. The route set mirrors OnAddClick, so the two
        /// switches need to stay in step when a type is added.
        /// </summary>
        private void OnEditClick(PromotionMainDto item)
        {
            var url = item.PromotionType switch
            {
                PromotionType.SingleSpecialOffer => "/management/promotion/single-special-edit/" + item.OrderNo,
                PromotionType.SingleDiscount => "/management/promotion/single-discount-edit/" + item.OrderNo,
                PromotionType.SingleGift => "/management/promotion/single-gift-edit/" + item.OrderNo,
                PromotionType.OrderDiscount => "/management/promotion/order-discount-edit/" + item.OrderNo,
                PromotionType.OrderGift => "/management/promotion/order-gift-edit/" + item.OrderNo,
                PromotionType.Combo => "/management/promotion/combo-edit/" + item.OrderNo,
                _ => "/management/promotion"
            };
            Navigation.NavigateTo(url, false, false);
        }

        /// <summary>
        /// Flips a row's execution flag on the server. The parameter carries the tenant, OrderNo,
        /// PromotionType and the negated IsExecute, so a running promotion is sent false and a
        /// stopped one true. After the DAL call succeeds it shows a message and reloads; any
        /// failure shows the exception message and skips the reload.
        /// </summary>
        private async Task OnToggleExecClick(PromotionMainDto item)
        {
            try
            {
                var param = new SetPromotionExecStatusParam
                {
                    TenantId = CurrentUser.TenantId,
                    OrderNo = item.OrderNo,
                    PromotionType = item.PromotionType,
                    IsExecute = !item.IsExecute
                };
                await Task.Run(() => PromotionDal.ExecPromotion(param));
                // item still holds the flag from before the toggle, so a row that was running
                // reports the disabled message and a stopped row reports the enabled one.
                await Message.Success(item.IsExecute ? "已禁用" : "已启用");
                // The reload replaces TableData with fresh rows, which is how the tag and link
                // text change; item itself is not modified here.
                await BindingDataSource();
                // Requests a render straight after the reload so the new rows show.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await Message.Error(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a promotion after two guards: a running one is refused with a warning, and the
        /// user must confirm a dialog naming the promotion. Only then is DeletePromotion called,
        /// followed by a success message and a reload. An exception from any awaited step, the
        /// confirmation included, shows an error with the failure prefix.
        /// </summary>
        private async Task OnDeleteClick(PromotionMainDto item)
        {
            try
            {
                // Uses IsExecute from the last load. A running promotion has to be disabled
                // through the toggle link before this page will delete it.
                if (item.IsExecute)
                {
                    await Message.Warning("方案正在执行中，请先禁用后再删除");
                    return;
                }
                // If the user declines, the method returns with no message and no reload.
                if (!await Message.ConfirmDeleteAsync("确定删除促销方案「" + item.PromotionName + "」？", "确认删除"))
                {
                    return;
                }
                // The delete is keyed by OrderNo together with PromotionType, taken from the row
                // object the link captured.
                await Task.Run(() => PromotionDal.DeletePromotion(item.OrderNo, item.PromotionType));
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Derives the status label from the row's dates against DateTime.Today, checking expiry
        /// first. A row with IsAllDate set never expires. A row whose EndDate is before today is
        /// expired even if its StartDate is still ahead; otherwise a StartDate after today means
        /// pending, and anything else is active. Example: with StartDate two days ahead and EndDate
        /// yesterday, the first check already returns expired.
        /// </summary>
        private string GetStatus(PromotionMainDto item)
        {
            // Strict comparison: an EndDate falling on today is not before today's midnight, so
            // the row stays active through its last day.
            if (!item.IsAllDate && item.EndDate < DateTime.Today)
            {
                return "expired";
            }
            // DateTime.Today is midnight, so a StartDate later on today still counts as pending
            // until tomorrow, while one exactly at today's midnight counts as started.
            if (item.StartDate > DateTime.Today)
            {
                return "pending";
            }
            return "active";
        }

        /// <summary>
        /// Label for the type column, using the same texts as the filter options and the create
        /// menu. A value not listed shows its enum name through ToString.
        /// </summary>
        private string GetTypeName(PromotionType type)
        {
            return type switch
            {
                PromotionType.SingleSpecialOffer => "单商品特价",
                PromotionType.SingleDiscount => "单商品满减",
                PromotionType.SingleGift => "单商品满赠",
                PromotionType.Combo => "组合促销",
                PromotionType.OrderDiscount => "整单满减",
                PromotionType.OrderGift => "整单满赠",
                _ => type.ToString()
            };
        }

        /// <summary>
        /// Tag colour per type. Single gift and order gift both map to blue, so only the label
        /// tells them apart in the grid; unlisted values get the default colour.
        /// </summary>
        private string GetTypeColor(PromotionType type)
        {
            return type switch
            {
                PromotionType.SingleSpecialOffer => "pink",
                PromotionType.SingleDiscount => "orange",
                PromotionType.SingleGift => "blue",
                PromotionType.Combo => "cyan",
                PromotionType.OrderDiscount => "purple",
                PromotionType.OrderGift => "blue",
                _ => "default"
            };
        }

        /// <summary>
        /// Bound to ListPageLayout's OnPrint callback; it returns an already completed task.
        /// </summary>
        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
