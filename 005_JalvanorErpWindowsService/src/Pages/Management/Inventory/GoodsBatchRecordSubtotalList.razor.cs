/*
 * Renders a page that lists, for each goods row, the batch movements over a date range: purchases,
 * purchase returns, sales, sales returns, stocktake gains and losses, destruction, and opening,
 * closing and current stock, each as a quantity and usually an amount. The filters live in fields:
 * dates, keyword and the show-zero-change switch. BindingDataSource copies them and the pager
 * state into a BaseGetParam and passes that, with the switch, to
 * GoodsBatchDal.GetGoodBatchRecordSubtotal. The result's Values replace TableData and its
 * TotalCount drives the pager. Search, reset, date changes and the switch set vPagerInfo.PageIndex
 * back to 1 before reloading, while the pager's own callback reloads at whatever page it bound.
 * The TypeInference helpers open the generic Input and TableColumn components, taking the value
 * type from each bound field.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Dtos.Base;
    using AntDesign.TableModels;
    using BootstrapBlazor.Components;


    /// <summary>
    /// 商品批次记录小计列表
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/inventory/batch-record-subtotal")]
    public class GoodsBatchRecordSubtotalList : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// 商品批次记录小计-显示零变更开关
        /// </summary>
        private bool vShowZeroChange = false;

        /// <summary>
        /// 是否多选模式
        /// </summary>
        private bool vMultiSelect;

        /// <summary>
        /// Builds the whole page as one FrameContainer holding a ListPageLayout, whose three slots
        /// are filled here. SearchContent holds the filter bar, TableContent holds the grid and
        /// loading overlay, and PaginationContent holds the pager. Every attribute value is read
        /// from the component's fields at render time. Changing a field therefore shows on screen
        /// only after the next render, which EventCallback handlers and StateHasChanged trigger.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddMarkupContent(2, "<div class=\"page-title\">批次变更汇总</div>\r\n    ");
                __builder2.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(3);
                // The layout reports its selection-mode toggle here. Storing it in vMultiSelect is
                // enough to switch the table's IsMultipleSelect on the next render, because the
                // callback is created with this component as receiver and so re-renders it.
                __builder2.AddAttribute(4, "OnSelectionModeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, new System.Action<bool>((v) => { vMultiSelect = v; } ))));
                // The layout's print action is wired to OnPrint. The callback takes no arguments
                // and is awaited as a Task.
                __builder2.AddAttribute(5, "OnPrint", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(OnPrint))));
                __builder2.AddAttribute(6, "SearchContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenElement(7, "div");
                    __builder3.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(9);
                    // Any change in the date range runs the same handler as the search button.
                    // Picking dates therefore reloads immediately from page 1, unlike typing a
                    // keyword, which waits for the button.
                    __builder3.AddAttribute(10, "OnChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(OnSearchClick))));
                    __builder3.AddAttribute(11, "StartValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(vStartDate));
                    // StartValue and StartValueChanged form a two-way binding, so the picker
                    // writes the chosen start date straight into vStartDate. BindingDataSource
                    // later copies vStartDate into the query's StartTime.
                    __builder3.AddAttribute(12, "StartValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vStartDate = __value, vStartDate))));
                    __builder3.AddAttribute(13, "EndValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(vEndDate));
                    // Same two-way binding for the end of the range, feeding EndTime. Either date
                    // may be null, and the null is passed to the query as it is.
                    __builder3.AddAttribute(14, "EndValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vEndDate = __value, vEndDate))));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(15, "\r\n            ");
                    // Keyword box bound two-way to vKeyword through TypeInference.CreateInput_0,
                    // which infers string from vKeyword. Its ValueChanged only stores the text and
                    // does not reload. A new keyword takes effect on the next search, date change,
                    // toggle, page change or reset.
                    __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateInput_0(__builder3, 16, 17, "请输入商品名称/编码", 18, "width: 240px;", 19, vKeyword, 20, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vKeyword = __value, vKeyword)), 21, () => vKeyword);
                    __builder3.AddMarkupContent(22, "\r\n            ");
                    __builder3.OpenElement(23, "div");
                    __builder3.AddAttribute(24, "class", "flex items-center gap-2");
                    __builder3.OpenComponent<AntDesign.Switch>(25);
                    // The switch is not bound with a plain setter. Checked shows vShowZeroChange,
                    // and CheckedChanged routes through OnShowZeroChangeToggled, so flipping it
                    // stores the value and reloads from page 1 in one step.
                    __builder3.AddAttribute(26, "Checked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(vShowZeroChange));
                    __builder3.AddAttribute(27, "CheckedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, new System.Func<bool, System.Threading.Tasks.Task>(OnShowZeroChangeToggled))));
                    __builder3.AddAttribute(28, "Size", "small");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(29, "\r\n                ");
                    __builder3.AddMarkupContent(30, "<span class=\"text-sm text-slate-600\">显示零变更商品</span>");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(31, "\r\n            ");
                    __builder3.OpenComponent<AntDesign.Button>(32);
                    __builder3.AddAttribute(33, "Type", "primary");
                    // Search button: OnSearchClick resets to page 1, reloads with the current
                    // filters and forces a render.
                    __builder3.AddAttribute(34, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(OnSearchClick))));
                    __builder3.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(36, "查询");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(37, "\r\n            ");
                    __builder3.OpenComponent<AntDesign.Button>(38);
                    // Reset button: OnResetClick restores the default filters, turns the switch
                    // off and reloads page 1. The page size chosen in the pager is kept.
                    __builder3.AddAttribute(39, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(OnResetClick))));
                    __builder3.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddMarkupContent(41, "重置");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(42, "TableContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // Grid over GoodsBatchRecordSubtotalDto rows. Items is TableData, which
                    // BindingDataSource replaces with each fetched page. Because the list is
                    // replaced rather than mutated, the table sees a new reference on the next
                    // render.
                    __builder3.OpenComponent<BootstrapBlazor.Components.Table<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>>(43);
                    __builder3.AddAttribute(44, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>>(TableData));
                    __builder3.AddAttribute(45, "IsBordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // With ShowEmpty on, an empty TableData shows EmptyText instead of an empty
                    // grid. This happens before the first load finishes and when the query returns
                    // no Values.
                    __builder3.AddAttribute(46, "ShowEmpty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddAttribute(47, "EmptyText", "未查询到相关数据");
                    // Multi-select follows the layout's selection mode through vMultiSelect.
                    // Selected rows flow back through the SelectedRows binding below.
                    __builder3.AddAttribute(48, "IsMultipleSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(vMultiSelect));
                    __builder3.AddAttribute(49, "ShowToolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(50, "ShowSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(51, "ShowExtendButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(52, "ShowDefaultButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    // The table's own paging is off. Only the current server page is in TableData,
                    // and ListPagePagination in PaginationContent asks for other pages.
                    __builder3.AddAttribute(53, "IsPagination", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.AddAttribute(54, "ClickToSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // Virtual scrolling renders only the visible rows, using the fixed RowHeight
                    // of 42 to work out row positions. Cell templates that grew taller than that
                    // height would misalign the scrolled rows.
                    __builder3.AddAttribute(55, "ScrollMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BootstrapBlazor.Components.ScrollMode>(BootstrapBlazor.Components.ScrollMode.Virtual));
                    __builder3.AddAttribute(56, "RowHeight", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<float>(42f));
                    __builder3.AddAttribute(57, "SelectedRows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>>(SelectedRows));
                    // Two-way binding of the selection. The table writes its current selection
                    // into SelectedRows, and ClickToSelect lets a click anywhere on a row select
                    // it.
                    __builder3.AddAttribute(58, "SelectedRowsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedRows = __value, SelectedRows))));
                    // Column definitions for the grid. context is a row-typed instance the table
                    // supplies, and each column binds Field, FieldChanged and FieldExpression to
                    // one of its properties. The expression tells the column which DTO property it
                    // represents, while Template decides what the cell shows.
                    __builder3.AddAttribute(59, "TableColumns", (Microsoft.AspNetCore.Components.RenderFragment<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>)((context) => (__builder4) =>
                    {
                        // The first column binds Id but displays a running row number across pages
                        // instead. The number is the row's position in TableData, plus one, plus
                        // the rows on earlier pages. Example: PageIndex 3, PageSize 20, row at
                        // index 4 gives 4 + 1 + (3 − 1) × 20 = 45.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_1<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, System.Guid>(__builder4, 60, null, 61, "序号", 62, new System.Nullable<int>(60), 63, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 64, context.Id, 65, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id), 66, () => context.Id, 67, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, System.Guid>>)((item) => (__builder5) => { __builder5.AddContent(68, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize); }));
                        __builder4.AddMarkupContent(69, "\r\n                ");
                        // Goods code column, 130 wide, shown inside a styled span. A null GoodCode
                        // renders as empty text, with no dash fallback.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_2<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>(__builder4, 70, null, 71, "商品编码", 72, new System.Nullable<int>(130), 73, context.GoodCode, 74, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.GoodCode = __value, context.GoodCode), 75, () => context.GoodCode, 76, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(77, "span");
                            __builder5.AddAttribute(78, "class", "cell-good-code");
                            __builder5.AddContent(79, item.Row.GoodCode);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(80, "\r\n                ");
                        // Goods name column, 200 wide. The name itself, and a tag right after it,
                        // are laid out inline in the same cell.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_3<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>(__builder4, 81, null, 82, "商品名称", 83, new System.Nullable<int>(200), 84, context.GoodName, 85, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.GoodName = __value, context.GoodName), 86, () => context.GoodName, 87, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(88, "span");
                            __builder5.AddAttribute(89, "class", "cell-goods-name");
                            // A null name shows "-" so the cell is never blank. The same ?? "-"
                            // fallback is used for factory, package spec and unit.
                            __builder5.AddContent(90, item.Row.GoodName ?? "-");
                            __builder5.CloseElement();
                            // Rows whose IsChaiLing flag is true get an extra 拆零 tag after the
                            // name. Other rows show the name alone.
                            if (item.Row.IsChaiLing)
                            {
                                __builder5.AddMarkupContent(91, "<span class=\"cell-chailing-tag\">拆零</span>");
                            }
                        }));
                        __builder4.AddMarkupContent(92, "\r\n                ");
                        // Factory column, 300 wide, the widest in the grid. It has a dash fallback
                        // for null.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_4<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>(__builder4, 93, null, 94, "生产厂家", 95, new System.Nullable<int>(300), 96, context.Factory, 97, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Factory = __value, context.Factory), 98, () => context.Factory, 99, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(100, "span");
                            __builder5.AddAttribute(101, "class", "cell-factory");
                            __builder5.AddContent(102, item.Row.Factory ?? "-");
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(103, "\r\n                ");
                        // Package spec column, 200 wide, with a dash fallback for null.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_5<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>(__builder4, 104, null, 105, "包装规格", 106, new System.Nullable<int>(200), 107, context.PackageSpec, 108, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PackageSpec = __value, context.PackageSpec), 109, () => context.PackageSpec, 110, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(111, "span");
                            __builder5.AddAttribute(112, "class", "cell-spec");
                            __builder5.AddContent(113, item.Row.PackageSpec ?? "-");
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(114, "\r\n                ");
                        // Unit column, 100 wide, rendered muted. It has a dash fallback for null.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_6<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>(__builder4, 115, null, 116, "单位", 117, new System.Nullable<int>(100), 118, context.GoodsUnit, 119, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.GoodsUnit = __value, context.GoodsUnit), 120, () => context.GoodsUnit, 121, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, string>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(122, "span");
                            __builder5.AddAttribute(123, "class", "cell-muted");
                            __builder5.AddContent(124, item.Row.GoodsUnit ?? "-");
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(125, "\r\n                ");
                        // From here on, every quantity and amount column is centred and passes an
                        // Alignment, so it goes through the Column helper with an alignment pair.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_7<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 126, null, 127, "购进数量", 128, new System.Nullable<int>(100), 129, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 130, context.BuyQuantity, 131, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.BuyQuantity = __value, context.BuyQuantity), 132, () => context.BuyQuantity, 133, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(134, "span");
                            // Purchases add stock, so any positive quantity gets the positive
                            // style. Zero and negative values both fall back to the zero style.
                            __builder5.AddAttribute(135, "class", item.Row.BuyQuantity > 0 ? "cell-qty-pos" : "cell-qty-zero");
                            __builder5.AddContent(136, item.Row.BuyQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(137, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_8<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 138, null, 139, "购进金额", 140, new System.Nullable<int>(100), 141, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 142, context.BuyTotalAmt, 143, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.BuyTotalAmt = __value, context.BuyTotalAmt), 144, () => context.BuyTotalAmt, 145, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(146, "span");
                            // Amounts are prefixed with ¥ and formatted with N2 under the current
                            // culture. For example, 1234.5 shows as ¥1,234.50. Only amounts above
                            // 0m get the positive style.
                            __builder5.AddAttribute(147, "class", item.Row.BuyTotalAmt > 0m ? "cell-amt-pos" : "cell-qty-zero");
                            __builder5.AddMarkupContent(148, "¥");
                            __builder5.AddContent(149, item.Row.BuyTotalAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(150, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_9<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 151, null, 152, "购进退出数量", 153, new System.Nullable<int>(100), 154, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 155, context.RtnOutQuantity, 156, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RtnOutQuantity = __value, context.RtnOutQuantity), 157, () => context.RtnOutQuantity, 158, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(159, "span");
                            // A purchase-return quantity removes stock, so a positive value is
                            // styled as negative movement. Zero or below uses the zero style.
                            __builder5.AddAttribute(160, "class", item.Row.RtnOutQuantity > 0 ? "cell-qty-neg" : "cell-qty-zero");
                            __builder5.AddContent(161, item.Row.RtnOutQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(162, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_10<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 163, null, 164, "购进退出金额", 165, new System.Nullable<int>(100), 166, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 167, context.RtnOutTotalAmt, 168, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RtnOutTotalAmt = __value, context.RtnOutTotalAmt), 169, () => context.RtnOutTotalAmt, 170, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(171, "span");
                            // Purchase-return amount follows the same rule: above 0m gets the
                            // negative style, otherwise the zero style, with the ¥ prefix and N2
                            // formatting.
                            __builder5.AddAttribute(172, "class", item.Row.RtnOutTotalAmt > 0m ? "cell-amt-neg" : "cell-qty-zero");
                            __builder5.AddMarkupContent(173, "¥");
                            __builder5.AddContent(174, item.Row.RtnOutTotalAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(175, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_11<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 176, null, 177, "销售数量", 178, new System.Nullable<int>(100), 179, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 180, context.SaleQuantity, 181, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.SaleQuantity = __value, context.SaleQuantity), 182, () => context.SaleQuantity, 183, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(184, "span");
                            // Sales remove stock, so positive sale quantities get the negative
                            // style, the same as purchase returns.
                            __builder5.AddAttribute(185, "class", item.Row.SaleQuantity > 0 ? "cell-qty-neg" : "cell-qty-zero");
                            __builder5.AddContent(186, item.Row.SaleQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(187, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_12<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 188, null, 189, "销售金额", 190, new System.Nullable<int>(100), 191, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 192, context.SaleTotalAmt, 193, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.SaleTotalAmt = __value, context.SaleTotalAmt), 194, () => context.SaleTotalAmt, 195, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(196, "span");
                            // Sale amount: positive values get the negative amount style. A value
                            // of 0 shows as ¥0.00 in the zero style.
                            __builder5.AddAttribute(197, "class", item.Row.SaleTotalAmt > 0m ? "cell-amt-neg" : "cell-qty-zero");
                            __builder5.AddMarkupContent(198, "¥");
                            __builder5.AddContent(199, item.Row.SaleTotalAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(200, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_13<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 201, null, 202, "销售退回数量", 203, new System.Nullable<int>(100), 204, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 205, context.RtnInQuantity, 206, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RtnInQuantity = __value, context.RtnInQuantity), 207, () => context.RtnInQuantity, 208, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(209, "span");
                            // Sales returns bring stock back, so positive quantities get the
                            // positive style, matching purchases.
                            __builder5.AddAttribute(210, "class", item.Row.RtnInQuantity > 0 ? "cell-qty-pos" : "cell-qty-zero");
                            __builder5.AddContent(211, item.Row.RtnInQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(212, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_14<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 213, null, 214, "销售退回金额", 215, new System.Nullable<int>(100), 216, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 217, context.RtnInTotalAmt, 218, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.RtnInTotalAmt = __value, context.RtnInTotalAmt), 219, () => context.RtnInTotalAmt, 220, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(221, "span");
                            // Sales-return amount is styled like the purchase amount: above 0m is
                            // positive, otherwise zero.
                            __builder5.AddAttribute(222, "class", item.Row.RtnInTotalAmt > 0m ? "cell-amt-pos" : "cell-qty-zero");
                            __builder5.AddMarkupContent(223, "¥");
                            __builder5.AddContent(224, item.Row.RtnInTotalAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(225, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_15<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 226, null, 227, "盘点/损益数量", 228, new System.Nullable<int>(110), 229, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 230, context.LoQuantity, 231, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.LoQuantity = __value, context.LoQuantity), 232, () => context.LoQuantity, 233, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            // Stocktake and loss quantity can be either sign, so this column picks
                            // among three styles instead of two. Values above 0 are positive,
                            // values below 0 are negative, and 0 is zero.
                            int _loQty = item.Row.LoQuantity;
                            string _loQtyClass = _loQty > 0 ? "cell-qty-pos" : _loQty < 0 ? "cell-qty-neg" : "cell-qty-zero";
                            __builder5.OpenElement(234, "span");
                            __builder5.AddAttribute(235, "class", _loQtyClass);
                            // Only gains get an explicit "+". The minus of a loss comes from the
                            // number itself. So 5 shows as +5, −3 as -3, and 0 as 0.
                            __builder5.AddContent(236, _loQty > 0 ? "+" : "");
                            __builder5.AddContent(237, _loQty);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(238, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_16<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 239, null, 240, "盘点/损益金额", 241, new System.Nullable<int>(110), 242, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 243, context.LoTotalAmt, 244, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.LoTotalAmt = __value, context.LoTotalAmt), 245, () => context.LoTotalAmt, 246, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            decimal _loAmt = item.Row.LoTotalAmt;
                            // The matching amount uses the same three-way choice, with no added
                            // plus sign. A loss of 12 shows as ¥-12.00 in the negative amount
                            // style.
                            string _loAmtClass = _loAmt > 0 ? "cell-amt-pos" : _loAmt < 0 ? "cell-amt-neg" : "cell-qty-zero";
                            __builder5.OpenElement(247, "span");
                            __builder5.AddAttribute(248, "class", _loAmtClass);
                            __builder5.AddMarkupContent(249, "¥");
                            __builder5.AddContent(250, _loAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(251, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_17<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 252, null, 253, "销毁数量", 254, new System.Nullable<int>(100), 255, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 256, context.XhQuantity, 257, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.XhQuantity = __value, context.XhQuantity), 258, () => context.XhQuantity, 259, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            int _xhQty = item.Row.XhQuantity;
                            // Destruction quantity is styled as negative movement whenever it is
                            // non-zero, whatever its sign. Only an exact 0 gets the zero style.
                            string _xhQtyClass2 = _xhQty != 0 ? "cell-qty-neg" : "cell-qty-zero";
                            __builder5.OpenElement(260, "span");
                            __builder5.AddAttribute(261, "class", _xhQtyClass2);
                            __builder5.AddContent(262, _xhQty);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(263, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_18<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>(__builder4, 264, null, 265, "销毁金额", 266, new System.Nullable<int>(100), 267, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 268, context.XhTotalAmt, 269, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.XhTotalAmt = __value, context.XhTotalAmt), 270, () => context.XhTotalAmt, 271, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, decimal>>)((item) => (__builder5) =>
                        {
                            decimal _xhAmt = item.Row.XhTotalAmt;
                            // Destruction amount uses the same non-zero test. 0m shows as ¥0.00 in
                            // the zero style, and any other value in the negative amount style.
                            string _xhAmtClass = _xhAmt != 0 ? "cell-amt-neg" : "cell-qty-zero";
                            __builder5.OpenElement(272, "span");
                            __builder5.AddAttribute(273, "class", _xhAmtClass);
                            __builder5.AddMarkupContent(274, "¥");
                            __builder5.AddContent(275, _xhAmt.ToString("N2"));
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(276, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_19<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 277, null, 278, "期初库存数量", 279, new System.Nullable<int>(120), 280, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 281, context.FirstStockQuantity, 282, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.FirstStockQuantity = __value, context.FirstStockQuantity), 283, () => context.FirstStockQuantity, 284, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(285, "span");
                            // Opening and closing stock use a single fixed style with no sign
                            // colouring, since they are balances rather than movements.
                            __builder5.AddAttribute(286, "class", "cell-qty");
                            __builder5.AddContent(287, item.Row.FirstStockQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(288, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_20<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 289, null, 290, "期末库存数量", 291, new System.Nullable<int>(120), 292, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 293, context.LastStockQuantity, 294, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.LastStockQuantity = __value, context.LastStockQuantity), 295, () => context.LastStockQuantity, 296, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(297, "span");
                            __builder5.AddAttribute(298, "class", "cell-qty");
                            __builder5.AddContent(299, item.Row.LastStockQuantity);
                            __builder5.CloseElement();
                        }));
                        __builder4.AddMarkupContent(300, "\r\n                ");
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList.TypeInference.CreateTableColumn_21<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>(__builder4, 301, null, 302, "当前库存", 303, new System.Nullable<int>(120), 304, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<BootstrapBlazor.Components.Alignment>>(BootstrapBlazor.Components.Alignment.Center), 305, context.StockQuantity, 306, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.StockQuantity = __value, context.StockQuantity), 307, () => context.StockQuantity, 308, (Microsoft.AspNetCore.Components.RenderFragment<BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto, int>>)((item) => (__builder5) =>
                        {
                            __builder5.OpenElement(309, "span");
                            // Current stock gets three styles: positive, a warning style for
                            // negative stock, and zero. So −2 is flagged as a warning, not as
                            // ordinary outgoing movement.
                            __builder5.AddAttribute(310, "class", item.Row.StockQuantity > 0 ? "cell-qty-pos" : item.Row.StockQuantity < 0 ? "cell-qty-warn" : "cell-qty-zero");
                            __builder5.AddContent(311, item.Row.StockQuantity);
                            __builder5.CloseElement();
                        }));
                    }));
                    // Stores the rendered table instance in dgvList once the component exists. The
                    // field stays null until the first render has finished.
                    __builder3.AddComponentReferenceCapture(312, (__value) => { dgvList = (global::BootstrapBlazor.Components.Table<Jalvanor.Erp.Models.Dtos.GoodsBatchRecordSubtotalDto>)__value; });
                    __builder3.CloseComponent();
                    // While Loading is true, an overlay with a spinner is drawn after the table in
                    // the same slot. It appears only if a render happens between BindingDataSource
                    // setting the flag and clearing it.
                    if (Loading)
                    {
                        __builder3.AddMarkupContent(313, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                    <span>数据加载中...</span></div></div>");
                    }
                }));
                __builder2.AddAttribute(314, "PaginationContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // Pager for the server-side pages. Total comes from the last query's
                    // TotalCount, and index and size are bound two-way to vPagerInfo.
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPagePagination>(315);
                    __builder3.AddAttribute(316, "Total", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(vPagerInfo.Total));
                    // A page or size change reloads through BindingDataSource without resetting
                    // the index. BindingDataSource reads vPagerInfo, so the bound PageIndex and
                    // PageSize must be written before this callback fires.
                    __builder3.AddAttribute(317, "OnPageChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(BindingDataSource))));
                    __builder3.AddAttribute(318, "PageIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(vPagerInfo.PageIndex));
                    // Two-way binding for the current page. The pager writes the chosen index into
                    // vPagerInfo.PageIndex, and the same field is used for row numbering.
                    __builder3.AddAttribute(319, "PageIndexChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageIndex = __value, vPagerInfo.PageIndex))));
                    __builder3.AddAttribute(320, "PageSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(vPagerInfo.PageSize));
                    // Two-way binding for the page size. The value persists across searches and
                    // resets, because no handler here writes PageSize.
                    __builder3.AddAttribute(321, "PageSizeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageSize = __value, vPagerInfo.PageSize))));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        /// <summary>
        /// Handles the show-zero-change switch. The value must be stored before reloading, because
        /// BindingDataSource passes vShowZeroChange to the data layer.
        /// </summary>
        private async System.Threading.Tasks.Task OnShowZeroChangeToggled(bool value)
        {
            vShowZeroChange = value;
            // Changing the filter changes how many rows exist, so paging restarts at 1. For
            // example, a page 5 that existed with zero-change rows shown may not exist once they
            // are hidden.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        #region 属性



        /// <summary>
        /// 日期封装
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Windows.Service.Services.DateInitService DateInit { get; set; } 

        /// <summary>
        /// Builds the query parameter object used by BindingDataSource, through
        /// Create&lt;BaseGetParam&gt;.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Windows.Service.Services.ModelCreatorService ModelCreator { get; set; } 

        /// <summary>
        /// Shows the error message when a load fails.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; } 

        /// <summary>
        /// Data access for batch records. Its GetGoodBatchRecordSubtotal supplies every row on this
        /// page.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Dals.GoodsBatchDal GoodsBatchDal { get; set; } 


        /// <summary>
        /// 获取或设置多选行集合
        /// </summary>
        List<GoodsBatchRecordSubtotalDto> SelectedRows { get; set; } = new List<GoodsBatchRecordSubtotalDto>();

        /// <summary>
        /// Keyword filter text. It starts empty, and OnResetClick sets it back to empty.
        /// BindingDataSource sends "" in place of null.
        /// </summary>
        string vKeyword = "";

        /// <summary>
        /// 表格数据源
        /// </summary>
        List<GoodsBatchRecordSubtotalDto> TableData = new List<GoodsBatchRecordSubtotalDto>();

        /// <summary>
        /// Pager state shared by the table's row numbering, the pager component and the query. It
        /// starts at page 1 with the shared default list page size and a total of 0 until the first
        /// load.
        /// </summary>
        private Jalvanor.Erp.Windows.Service.Shared.AppPagination vPagerInfo = new Jalvanor.Erp.Windows.Service.Shared.AppPagination{ PageIndex = 1, PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize, Total = 0};

        /// <summary>
        /// 开始日期
        /// </summary>
        private DateTime? vStartDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        private DateTime? vEndDate { get; set; }
        
        #endregion

        #region 控件引用

        /// <summary>
        /// 表格控件
        /// </summary>
        private BootstrapBlazor.Components.Table<GoodsBatchRecordSubtotalDto>? dgvList;

        /// <summary>
        /// 数据加载中状态，为 true 时显示遮罩
        /// </summary>
        private bool Loading = false;
        #endregion
        #region 方法

        /// <summary>
        /// On first load, the date range is set from DateInit's defaults before the first query, so
        /// that query is already filtered by date. The page index is already 1 from the field
        /// initialiser.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            this.vStartDate = DateInit.GetDefaultStart();
            this.vEndDate = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// 绑定数据源
        /// </summary>
        /// <returns></returns>
        private async Task BindingDataSource()
        {
            // Raised before the fetch so that the overlay can show. In event handlers, Blazor
            // renders when the handler first yields, which here is the await on Task.Run.
            Loading = true;
            try
            {
                // Builds a fresh parameter for each call from the current filter and pager fields.
                // Nothing from an earlier query is reused.
                var input = ModelCreator.Create<Models.Params.Common.BaseGetParam>();
                input.Keyword = vKeyword ?? "";
                input.StartTime = vStartDate;
                input.EndTime = vEndDate;
                // The query's PagerInfo is a new object copied from vPagerInfo. Later pager
                // changes do not alter a request already made.
                input.PagerInfo = new Models.PagerInfo()
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                // Runs the data-layer call on the thread pool and awaits it. The component's
                // handler yields during the query, so the overlay can render. The switch value
                // goes as a separate argument beside the parameter object.
                var result = await Task.Run(() => GoodsBatchDal.GetGoodBatchRecordSubtotal(input, vShowZeroChange));

                // A null result leaves TableData and the total as they were. The page then keeps
                // showing the previous rows.
                if (result != null)
                {
                    // Replaces the rows with this page's Values. A null Values becomes an empty
                    // list, so the table shows its empty text instead of failing.
                    TableData = result.Values ?? new List<GoodsBatchRecordSubtotalDto>();
                    // Total row count across all pages, cast to int for the pager. Only this
                    // count, not TableData.Count, decides how many pages the pager offers.
                    vPagerInfo.Total = (int)result.TotalCount;
                }
            }
            catch (Exception ex)
            {
                // Any failure in building the query or fetching is reported with the exception
                // message appended. The existing rows stay on screen.
                await Message.Error("加载批次记录小计失败: " + ex.Message);
            }
            finally
            {
                // Cleared in finally, so the overlay is removed whether the load succeeded,
                // returned null or threw.
                Loading = false;
            }
        }

        /// <summary>
        /// 查询按钮
        /// </summary>
        /// <returns></returns>
        private async Task OnSearchClick()
        {
            // A new search always starts from the first page. For example, a keyword that matches
            // only 10 rows would show nothing if the old page index were 3.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            // Requests one more render after the load. Loading has just been cleared and TableData
            // replaced.
            StateHasChanged();
        }

        /// <summary>
        /// 重置按钮
        /// </summary>
        private async Task OnResetClick()
        {
            // Restores every filter to its starting state: empty keyword and the DateInit default
            // dates.
            vKeyword = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            // The switch goes off directly, without OnShowZeroChangeToggled, since the reload
            // below already covers it.
            vShowZeroChange = false;
            // Back to page 1. Page size stays as the user last chose it.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        /// <summary>
        /// 打印
        /// </summary>
        private Task OnPrint()
        {
            // Completes at once. Because the callback is created with this component as receiver,
            // invoking it still triggers a re-render.
            return Task.CompletedTask;
        }

        #endregion

    }
}

namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.GoodsBatchRecordSubtotalList
{
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::System.Linq.Expressions;
    using global::BootstrapBlazor.Components;
    #pragma warning disable 1591
    /// <summary>
    /// Helpers that open the generic components of GoodsBatchRecordSubtotalList (the keyword Input, the table columns);
    /// TValue is inferred from the bound value. The unused argument after seq stands for the table's rows.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens an AntDesign Input of TValue and sets placeholder, inline style and the Value,
        /// ValueChanged and ValueExpression trio that makes the binding two-way. The page calls it
        /// with vKeyword, so TValue is string. Each attribute takes its sequence number from the
        /// caller, keeping the numbers fixed per call site, which Blazor's diffing relies on.
        /// </summary>
        public static void CreateInput_0<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, string __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
        {
            __builder.OpenComponent<global::AntDesign.Input<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Placeholder", __arg0);
            __builder.AddAttribute(__seq1, "style", __arg1);
            __builder.AddAttribute(__seq2, "Value", __arg2);
            __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
            __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Column for the row-number column. Unlike the name-like columns, it carries an alignment,
        /// so it passes its Align sequence number and value to Column as a pair.
        /// </summary>
        public static void CreateTableColumn_1<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Column without alignment, used for goods code. It passes null for the alignment pair, so
        /// Column sets no Align attribute.
        /// </summary>
        public static void CreateTableColumn_2<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// Same no-alignment form, used for the goods name column.
        /// </summary>
        public static void CreateTableColumn_3<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// Same no-alignment form, used for the factory column.
        /// </summary>
        public static void CreateTableColumn_4<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// Same no-alignment form, used for the package spec column.
        /// </summary>
        public static void CreateTableColumn_5<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// Same no-alignment form, used for the unit column.
        /// </summary>
        public static void CreateTableColumn_6<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4, int __seq5, RenderFragment<TableColumnContext<TItem, TValue>> __arg5)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, null, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);

        /// <summary>
        /// Aligned form, used for purchase quantity. Columns 7 through 21 all have this same
        /// signature and differ only in the call site that uses them.
        /// </summary>
        public static void CreateTableColumn_7<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for purchase amount, with TValue decimal taken from BuyTotalAmt.
        /// </summary>
        public static void CreateTableColumn_8<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for purchase-return quantity, with TValue int.
        /// </summary>
        public static void CreateTableColumn_9<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for purchase-return amount.
        /// </summary>
        public static void CreateTableColumn_10<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for sale quantity.
        /// </summary>
        public static void CreateTableColumn_11<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for sale amount.
        /// </summary>
        public static void CreateTableColumn_12<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for sales-return quantity.
        /// </summary>
        public static void CreateTableColumn_13<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for sales-return amount.
        /// </summary>
        public static void CreateTableColumn_14<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for stocktake and loss quantity.
        /// </summary>
        public static void CreateTableColumn_15<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for stocktake and loss amount.
        /// </summary>
        public static void CreateTableColumn_16<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for destruction quantity.
        /// </summary>
        public static void CreateTableColumn_17<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for destruction amount.
        /// </summary>
        public static void CreateTableColumn_18<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for opening stock quantity.
        /// </summary>
        public static void CreateTableColumn_19<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for closing stock quantity.
        /// </summary>
        public static void CreateTableColumn_20<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Aligned form for current stock, the last column.
        /// </summary>
        public static void CreateTableColumn_21<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int? __arg1, int __seq2, Alignment? __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
            => Column(__builder, seq, __seq0, __arg0, __seq1, __arg1, (__seq2, __arg2), __seq3, __arg3, __seq4, __arg4, __seq5, __arg5, __seq6, __arg6);

        /// <summary>
        /// Shared body for every column helper. It opens a BootstrapBlazor TableColumn of TItem and
        /// TValue and sets header text, width, optional alignment, the bound field with its change
        /// callback and expression, and the cell template. Each attribute uses the sequence number
        /// the caller passed, so the same helper can serve columns at different positions without
        /// their sequences colliding.
        /// </summary>
        private static void Column<TItem, TValue>(RenderTreeBuilder __builder, int seq, int textSeq, string text, int widthSeq, int? width, (int, Alignment?)? align, int fieldSeq, TValue field, int changedSeq, EventCallback<TValue> changed, int exprSeq, Expression<Func<TValue>> expr, int templateSeq, RenderFragment<TableColumnContext<TItem, TValue>> template)
        {
            // TItem is the row type and TValue is the bound property's type. For example, the
            // row-number column is TableColumn of GoodsBatchRecordSubtotalDto and Guid, even
            // though its template shows an int.
            __builder.OpenComponent<TableColumn<TItem, TValue>>(seq);
            __builder.AddAttribute(textSeq, "Text", text);
            // Width is passed as a nullable int. Every call on this page supplies a value, from 60
            // to 300.
            __builder.AddAttribute(widthSeq, "Width", width);
            // Align is added only when the pair deconstructs, using the pair's own sequence
            // number. Callers that passed null for the pair get no Align attribute, so the table's
            // default alignment applies.
            if (align is var (als, al)) __builder.AddAttribute(als, "Align", al);
            // Field, FieldChanged and FieldExpression must be set together. The expression names
            // the DTO property the column represents, while Field gives its current value.
            __builder.AddAttribute(fieldSeq, "Field", field);
            __builder.AddAttribute(changedSeq, "FieldChanged", changed);
            __builder.AddAttribute(exprSeq, "FieldExpression", expr);
            // The template receives the column context, whose Row is the DTO. Every cell's text
            // and CSS class on this page is chosen in these templates, not from Field.
            __builder.AddAttribute(templateSeq, "Template", template);
            __builder.CloseComponent();
        }
    }
    #pragma warning restore 1591
}
