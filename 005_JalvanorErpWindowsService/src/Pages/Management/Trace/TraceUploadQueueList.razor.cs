/*
 * Shows the upload queue for the current user's tenant as a filterable, paged table and lets the
 * user start uploads, either for the whole queue or for one row's bill. The filter values, the
 * paging state and the four status totals are fields on the component, bound two-way to the search
 * controls. Searching, resetting, changing dates, changing page and each upload that gets past its
 * guards all end in BindingDataSource. That method asks the upload processor to refresh bill
 * statuses, then loads one page of rows and the status counts. The static TypeInference class
 * opens the typed input and column components with a fixed attribute order.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace {
    /// <summary>
    /// Routable page at the upload-queue management path. Its state lives in the private fields
    /// below and is only changed by the bound controls and the handler methods. Each handler writes
    /// the filters or the pager first and then reloads through BindingDataSource.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/trace/upload-queue")]
    public class TraceUploadQueueList : Microsoft.AspNetCore.Components.ComponentBase {
        /// <summary>
        /// True only while BindingDataSource runs, set at its start and cleared in its finally
        /// block. The table slot shows the spinner overlay while it holds.
        /// </summary>
        private bool Loading;
        /// <summary>
        /// Start of the date range sent to GetPagedAsync. The DateRangePicker binds it, and
        /// OnInitializedAsync and OnResetClick both fill it from DateInitService.GetMonthStart.
        /// </summary>
        private System.Nullable<System.DateTime> vStartDate;
        /// <summary>
        /// End of the date range, bound like vStartDate and filled from DateInitService.GetTodayEnd
        /// on init and on reset.
        /// </summary>
        private System.Nullable<System.DateTime> vEndDate;
        /// <summary>
        /// Status totals from GetStatusCounts. The header shows Item1 to Item4 next to the labels
        /// pending, processing, success and failed, in that order. It stays (0,0,0,0) until the
        /// first load finishes and keeps its old value if a load throws before it is reassigned.
        /// </summary>
        private System.ValueTuple<int, int, int, int> Counts;
        /// <summary>
        /// Bill-code filter text, bound to the first Input. It is sent to the query as an empty
        /// string when null.
        /// </summary>
        private string vBillCode = string.Empty;
        /// <summary>
        /// Trace-code filter text, bound to the second Input and null-coalesced to an empty string
        /// in the same way.
        /// </summary>
        private string vTraceCode = string.Empty;
        /// <summary>
        /// Status filter holding one of the four codes offered by the status Select (pending,
        /// processing, success, failed), or empty. Those codes are the same strings the status
        /// column's switch matches on.
        /// </summary>
        private string vStatus = string.Empty;
        /// <summary>
        /// Order-type filter. It starts at the enum value -1, which is none of the five options the
        /// Select offers, and OnResetClick puts back that same -1. The value is passed to
        /// GetPagedAsync unchanged.
        /// </summary>
        private Jalvanor.Erp.Models.Common.Enums.OrderType vOrderType = unchecked((Jalvanor.Erp.Models.Common.Enums.OrderType)(-1));
        /// <summary>
        /// Rows for the current page. BindingDataSource replaces the whole list rather than editing
        /// it and substitutes an empty list when the DAL returns null, so the table's Items is
        /// never null.
        /// </summary>
        private System.Collections.Generic.List<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity> TableData = new System.Collections.Generic.List<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity>();
        /// <summary>
        /// Pager state shared with ListPagePagination. PageIndex starts at 1 and PageSize at
        /// PagerInfo.DefaultListPageSize. Total is overwritten after every successful query, and
        /// search and reset put PageIndex back to 1.
        /// </summary>
        private Jalvanor.Erp.Windows.Service.Shared.AppPagination vPagerInfo = new Jalvanor.Erp.Windows.Service.Shared.AppPagination { PageIndex = 1, PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize, Total = 0 };
        /// <summary>
        /// Message service injected by the container. It shows the success, warning and error
        /// toasts from the load and upload handlers.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; }
        /// <summary>
        /// Supplies TenantId, which every DAL and processor call on this page receives as its
        /// tenant argument.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; }
        /// <summary>
        /// Upload processor used for three things: refreshing bill statuses before each load,
        /// checking the master upload switch, and running whole-queue or single-bill uploads.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Windows.Service.Services.AliHealth.TraceUploadProcessor TraceUploadProcessor { get; set; }
        /// <summary>
        /// Data access for the queue. It provides the paged query, the status counts and the reset
        /// of failed rows to pending before a manual run.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Jalvanor.Erp.Dals.TraceUploadQueueDal TraceUploadQueueDal { get; set; }
        /// <summary>
        /// Builds the page inside a FrameContainer. A ListPageLayout gets four slots: search
        /// controls, counts and the manual-upload button, the table with its loading overlay, and
        /// the pager. The integer passed with each call is the renderer's diff key for that spot in
        /// the tree. It must stay fixed for that position, or the diff will match up the wrong
        /// nodes.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // Outer frame of the page. Everything else on the page goes into its ChildContent.
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Static page title markup. It is emitted once as raw markup and is not bound to
                // any field.
                __builder2.AddMarkupContent(2, "<div class=\"page-title\">上报队列查询</div>\r\n    ");
                // Layout component that receives the SearchContent, ButtonContent, TableContent
                // and PaginationContent fragments defined below.
                __builder2.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(3);
                __builder2.AddAttribute(4, "SearchContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(5, "div");
                    __builder3.AddAttribute(6, "class", "flex gap-4 flex-wrap items-center");
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(7);
                    // Any change to the date range triggers OnSearchClick. That handler resets to
                    // page 1 and reloads, so a new range never keeps a stale page index.
                    __builder3.AddAttribute(8, "OnChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnSearchClick)));
                    __builder3.AddAttribute(9, "StartValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(vStartDate));
                    // Two-way binding: the picker writes the chosen start date back into
                    // vStartDate. EndValueChanged below does the same for vEndDate.
                    __builder3.AddAttribute(10, "StartValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vStartDate = __value, vStartDate))));
                    __builder3.AddAttribute(11, "EndValue", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(vEndDate));
                    __builder3.AddAttribute(12, "EndValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vEndDate = __value, vEndDate))));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(13, "\r\n                ");
                    // Bill-code text box, bound two-way to vBillCode through the CreateInput_0
                    // helper. Typing alone does not reload; the query runs when a search is
                    // triggered.
                    __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateInput_0<System.String>(__builder3, 14, 15, "单据号", 16, "width: 180px;", 17, this.vBillCode, 18, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vBillCode = __value, vBillCode)), 19, () => vBillCode);
                    __builder3.AddMarkupContent(20, "\r\n                ");
                    // Trace-code text box, bound to vTraceCode through CreateInput_1. It has the
                    // same shape as the bill-code box and differs only in placeholder and width.
                    __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateInput_1<System.String>(__builder3, 21, 22, "追溯码", 23, "width: 200px;", 24, this.vTraceCode, 25, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vTraceCode = __value, vTraceCode)), 26, () => vTraceCode);
                    __builder3.AddMarkupContent(27, "\r\n                ");
                    // Clearable status dropdown bound to vStatus. The option values must match the
                    // status strings stored on the rows, because the same literals drive the
                    // status column's colored tags.
                    __builder3.OpenComponent<AntDesign.Select<System.String, System.String>>(28);
                    __builder3.AddAttribute(29, "Placeholder", "状态");
                    __builder3.AddAttribute(30, "Style", "width: 130px;");
                    __builder3.AddAttribute(31, "AllowClear", true);
                    __builder3.AddAttribute(32, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(vStatus));
                    __builder3.AddAttribute(33, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vStatus = __value, vStatus))));
                    __builder3.AddAttribute(34, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => vStatus));
                    __builder3.AddAttribute(35, "SelectOptions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.SelectOption<System.String, System.String>>(36);
                        // Status code sent to the query when this option is picked. The status
                        // column's switch checks for this same pending literal.
                        __builder4.AddAttribute(37, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("pending"));
                        __builder4.AddAttribute(38, "Label", "待上报");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(39, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<System.String, System.String>>(40);
                        __builder4.AddAttribute(41, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("processing"));
                        __builder4.AddAttribute(42, "Label", "处理中");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(43, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<System.String, System.String>>(44);
                        __builder4.AddAttribute(45, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("success"));
                        __builder4.AddAttribute(46, "Label", "成功");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(47, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<System.String, System.String>>(48);
                        __builder4.AddAttribute(49, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("failed"));
                        __builder4.AddAttribute(50, "Label", "失败");
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(51, "\r\n                ");
                    // Clearable dropdown bound to vOrderType. It offers only the five order types
                    // that OrderTypeText also translates.
                    __builder3.OpenComponent<AntDesign.Select<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(52);
                    __builder3.AddAttribute(53, "Placeholder", "单据类型");
                    __builder3.AddAttribute(54, "Style", "width: 140px;");
                    __builder3.AddAttribute(55, "AllowClear", true);
                    __builder3.AddAttribute(56, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(vOrderType));
                    __builder3.AddAttribute(57, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Jalvanor.Erp.Models.Common.Enums.OrderType>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Jalvanor.Erp.Models.Common.Enums.OrderType>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vOrderType = __value, vOrderType))));
                    __builder3.AddAttribute(58, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<Jalvanor.Erp.Models.Common.Enums.OrderType>>>(() => vOrderType));
                    __builder3.AddAttribute(59, "SelectOptions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.SelectOption<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(60);
                        // First order-type option, Out_Sales. The number in each label is display
                        // text only; the bound value is the enum member itself.
                        __builder4.AddAttribute(61, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Sales));
                        __builder4.AddAttribute(62, "Label", "销售(321)");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(63, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(64);
                        __builder4.AddAttribute(65, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(Jalvanor.Erp.Models.Common.Enums.OrderType.In_SalesReturn));
                        __builder4.AddAttribute(66, "Label", "销售退入(116)");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(67, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(68);
                        __builder4.AddAttribute(69, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(Jalvanor.Erp.Models.Common.Enums.OrderType.In_Purchase));
                        __builder4.AddAttribute(70, "Label", "采购入库(102)");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(71, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(72);
                        __builder4.AddAttribute(73, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Purchase));
                        __builder4.AddAttribute(74, "Label", "采购退出(202)");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(75, "\r\n                        ");
                        __builder4.OpenComponent<AntDesign.SelectOption<Jalvanor.Erp.Models.Common.Enums.OrderType, Jalvanor.Erp.Models.Common.Enums.OrderType>>(76);
                        __builder4.AddAttribute(77, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Jalvanor.Erp.Models.Common.Enums.OrderType>(Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Destroy));
                        __builder4.AddAttribute(78, "Label", "销毁(205)");
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(79, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(80);
                    __builder3.AddAttribute(81, "Type", "primary");
                    // Search button. Like the date picker, it goes through OnSearchClick, so it
                    // also returns to page 1 before reloading.
                    __builder3.AddAttribute(82, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSearchClick)));
                    __builder3.AddAttribute(83, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(84, "查询");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(85, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(86);
                    // Reset button. OnResetClick restores every filter and the date range to their
                    // startup values, then reloads from page 1.
                    __builder3.AddAttribute(87, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnResetClick)));
                    __builder3.AddAttribute(88, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(89, "重置");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                // Header strip showing the four status totals from Counts and the manual-upload
                // button. The totals only change when BindingDataSource reassigns Counts.
                __builder2.AddAttribute(90, "ButtonContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(91, "div");
                    __builder3.AddAttribute(92, "class", "flex gap-3 items-center");
                    __builder3.OpenElement(93, "span");
                    __builder3.AddAttribute(94, "class", "text-slate-500");
                    __builder3.AddMarkupContent(95, "待上报 ");
                    __builder3.OpenElement(96, "b");
                    __builder3.AddAttribute(97, "style", "color:#1677ff");
                    // Item1 goes next to the pending label, Item2 processing, Item3 success and
                    // Item4 failed. This order must match the tuple returned by GetStatusCounts.
                    __builder3.AddContent(98, Counts.Item1);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(99, "\r\n                ");
                    __builder3.OpenElement(100, "span");
                    __builder3.AddAttribute(101, "class", "text-slate-500");
                    __builder3.AddMarkupContent(102, "处理中 ");
                    __builder3.OpenElement(103, "b");
                    __builder3.AddAttribute(104, "style", "color:#722ed1");
                    __builder3.AddContent(105, Counts.Item2);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(106, "\r\n                ");
                    __builder3.OpenElement(107, "span");
                    __builder3.AddAttribute(108, "class", "text-slate-500");
                    __builder3.AddMarkupContent(109, "成功 ");
                    __builder3.OpenElement(110, "b");
                    __builder3.AddAttribute(111, "style", "color:#52c41a");
                    __builder3.AddContent(112, Counts.Item3);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(113, "\r\n                ");
                    __builder3.OpenElement(114, "span");
                    __builder3.AddAttribute(115, "class", "text-slate-500");
                    __builder3.AddMarkupContent(116, "失败 ");
                    __builder3.OpenElement(117, "b");
                    __builder3.AddAttribute(118, "style", "color:#fa541c");
                    __builder3.AddContent(119, Counts.Item4);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(120, "\r\n                ");
                    // The manual upload runs only after the user confirms this popup. The prompt
                    // says pending and failed records are both attempted; on the code side,
                    // OnManualUploadClick first resets failed rows to pending.
                    __builder3.OpenComponent<AntDesign.Popconfirm>(121);
                    __builder3.AddAttribute(122, "Title", "立即执行一次上报？待上报 + 失败 的记录会一并尝试上传（遵循类型开关与起始时间）。");
                    // Confirmation calls OnManualUploadClick. That handler checks the master
                    // switch itself and returns early with a warning when it is off.
                    __builder3.AddAttribute(123, "OnConfirm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnManualUploadClick)));
                    __builder3.AddAttribute(124, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<AntDesign.Button>(125);
                        __builder4.AddAttribute(126, "Type", "primary");
                        __builder4.AddAttribute(127, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(128, "手动执行上报");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(129, "TableContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Table over TableData. Paging happens outside it in ListPagePagination, so
                    // the table only ever holds one page of rows.
                    __builder3.OpenComponent<BootstrapBlazor.Components.Table<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity>>(130);
                    __builder3.AddAttribute(131, "ColumnMinWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(260));
                    __builder3.AddAttribute(132, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity>>(TableData));
                    __builder3.AddAttribute(133, "IsBordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddAttribute(134, "ShowEmpty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddAttribute(135, "EmptyText", "未查询到相关数据");
                    __builder3.AddAttribute(136, "IsMultipleSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder3.AddAttribute(137, "ShowToolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder3.AddAttribute(138, "ShowSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder3.AddAttribute(139, "ShowExtendButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder3.AddAttribute(140, "ShowDefaultButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    // The table's own pager is off. vPagerInfo and the server query do the paging
                    // instead.
                    __builder3.AddAttribute(141, "IsPagination", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder3.AddAttribute(142, "ClickToSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    // Virtual scrolling inside a fixed height of 600 with rows of height 42. Only
                    // the visible rows of the current page are rendered.
                    __builder3.AddAttribute(143, "ScrollMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BootstrapBlazor.Components.ScrollMode>(BootstrapBlazor.Components.ScrollMode.Virtual));
                    __builder3.AddAttribute(144, "RowHeight", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Single>(42f));
                    __builder3.AddAttribute(145, "Height", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(600));
                    // Column definitions. The context row is bound into each column's Field, and
                    // the column's Template decides what each cell shows.
                    __builder3.AddAttribute(146, "TableColumns", (Microsoft.AspNetCore.Components.RenderFragment<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity>)((context) => (__builder4) => {
                        // Enqueue time column, typed as nullable DateTime, with a custom cell
                        // template.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_2<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.Nullable<System.DateTime>>(__builder4, 147, 148, "入队时间", 149, 160, 150, BootstrapBlazor.Components.Alignment.Center, 151, context.CreationTime, 152, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.CreationTime = __value, context.CreationTime)), 153, () => context.CreationTime, 154, 
                        (item) => (__builder5) => {
                            __builder5.OpenElement(155, "span");
                            __builder5.AddAttribute(156, "class", "cell-datetime");
                            // A null CreationTime shows a dash. Otherwise the value is formatted
                            // with the yyyy-MM-dd HH:mm:ss pattern, a 24-hour clock to the second.
                            __builder5.AddContent(157, item.Row.CreationTime.HasValue ? item.Row.CreationTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "-");
                            __builder5.CloseElement();
                        }
                        );
                        __builder4.AddMarkupContent(158, "\r\n                    ");
                        // Order type column. Its cell is a tag whose text comes from
                        // OrderTypeText, so unknown enum values still show their raw ToString
                        // form.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_3<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, Jalvanor.Erp.Models.Common.Enums.OrderType>(__builder4, 159, 160, "单据类型", 161, 100, 162, BootstrapBlazor.Components.Alignment.Center, 163, context.OrderType, 164, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Jalvanor.Erp.Models.Common.Enums.OrderType>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.OrderType = __value, context.OrderType)), 165, () => context.OrderType, 166, 
                        (item) => (__builder5) => {
                            __builder5.OpenComponent<AntDesign.Tag>(167);
                            __builder5.AddAttribute(168, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(169, OrderTypeText(item.Row.OrderType));
                            }));
                            __builder5.CloseComponent();
                        }
                        );
                        __builder4.AddMarkupContent(170, "\r\n                    ");
                        // Upload interface column, shown as a blue tag with the text from
                        // UploadTypeText.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_4<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 171, 172, "上报接口", 173, 100, 174, BootstrapBlazor.Components.Alignment.Center, 175, context.UploadType, 176, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.UploadType = __value, context.UploadType)), 177, () => context.UploadType, 178, 
                        (item) => (__builder5) => {
                            __builder5.OpenComponent<AntDesign.Tag>(179);
                            __builder5.AddAttribute(180, "Color", "blue");
                            __builder5.AddAttribute(181, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(182, UploadTypeText(item.Row.UploadType));
                            }));
                            __builder5.CloseComponent();
                        }
                        );
                        __builder4.AddMarkupContent(183, "\r\n                    ");
                        // Plain bill-code column with no template, so the cell shows the field
                        // value as it is.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_5<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 184, 185, "单据号", 186, 180, 187, context.BillCode, 188, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.BillCode = __value, context.BillCode)), 189, () => context.BillCode);
                        __builder4.AddMarkupContent(190, "\r\n                    ");
                        // Goods code column, plain text with no template.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_6<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 191, 192, "商品编码", 193, 110, 194, context.GoodCode, 195, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.GoodCode = __value, context.GoodCode)), 196, () => context.GoodCode);
                        __builder4.AddMarkupContent(197, "\r\n                    ");
                        // Batch number column, plain text with no template.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_7<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 198, 199, "批号", 200, 110, 201, context.BatchNo, 202, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.BatchNo = __value, context.BatchNo)), 203, () => context.BatchNo);
                        __builder4.AddMarkupContent(204, "\r\n                    ");
                        // Trace code column, plain text with no template.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_8<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 205, 206, "追溯码", 207, 190, 208, context.TraceCode, 209, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.TraceCode = __value, context.TraceCode)), 210, () => context.TraceCode);
                        __builder4.AddMarkupContent(211, "\r\n                    ");
                        // Status column. Its template turns the stored status string into a
                        // colored tag.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_9<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 212, 213, "状态", 214, 90, 215, BootstrapBlazor.Components.Alignment.Center, 216, context.UploadStatus, 217, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.UploadStatus = __value, context.UploadStatus)), 218, () => context.UploadStatus, 219, 
                        (item) => (__builder5) => {
                            // Each of the four known codes gets a fixed color and label: pending
                            // gets the default color, processing purple, success green and failed
                            // red. This is an exact, case-sensitive string match.
                            switch (item.Row.UploadStatus) {
                                case "pending":
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(220);
                                    __builder5.AddAttribute(221, "Color", "default");
                                    __builder5.AddAttribute(222, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(223, "待上报");
                                    }));
                                    __builder5.CloseComponent();
                                    break;
                                }
                                case "processing":
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(224);
                                    __builder5.AddAttribute(225, "Color", "purple");
                                    __builder5.AddAttribute(226, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(227, "处理中");
                                    }));
                                    __builder5.CloseComponent();
                                    break;
                                }
                                case "success":
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(228);
                                    __builder5.AddAttribute(229, "Color", "green");
                                    __builder5.AddAttribute(230, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(231, "成功");
                                    }));
                                    __builder5.CloseComponent();
                                    break;
                                }
                                case "failed":
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(232);
                                    __builder5.AddAttribute(233, "Color", "red");
                                    __builder5.AddAttribute(234, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(235, "失败");
                                    }));
                                    __builder5.CloseComponent();
                                    break;
                                }
                                // Any other status string, including null, falls through to a
                                // plain tag that shows the raw value as it is.
                                default:
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(236);
                                    __builder5.AddAttribute(237, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddContent(238, item.Row.UploadStatus);
                                    }));
                                    __builder5.CloseComponent();
                                    break;
                                }
                            }
                        }
                        );
                        __builder4.AddMarkupContent(239, "\r\n                    ");
                        // Result or error message column. Its template colors the text and
                        // substitutes a dash for an empty message.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_10<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 240, 241, "结果 / 错误信息", 242, context.UploadResult, 243, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.UploadResult = __value, context.UploadResult)), 244, () => context.UploadResult, 245, 
                        (item) => (__builder5) => {
                            __builder5.OpenElement(246, "span");
                            // Failed rows are shown in the same orange-red used for the failed
                            // total in the header; every other status is grey.
                            __builder5.AddAttribute(247, "style", "color:" + (item.Row.UploadStatus == "failed" ? "#fa541c" : "#999"));
                            // Both null and empty UploadResult display a dash.
                            __builder5.AddContent(248, string.IsNullOrEmpty(item.Row.UploadResult) ? "-" : item.Row.UploadResult);
                            __builder5.CloseElement();
                        }
                        );
                        __builder4.AddMarkupContent(249, "\r\n                    ");
                        // Action column. Its Field is bound to the row Id and it is marked
                        // sortable. The cell holds the per-row upload link.
                        __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList.TypeInference.CreateTableColumn_11<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity, System.String>(__builder4, 250, 251, "操作", 252, 100, 253, BootstrapBlazor.Components.Alignment.Center, 254, true, 255, context.Id, 256, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Id = __value, context.Id)), 257, () => context.Id, 258, 
                        (item) => (__builder5) => {
                            __builder5.OpenComponent<AntDesign.Popconfirm>(259);
                            __builder5.AddAttribute(260, "Title", "立即上报该单据（整单全部追溯码一起上传）？");
                            // The lambda captures this cell's row, so confirming passes exactly
                            // that entity to OnUploadRowClick.
                            __builder5.AddAttribute(261, "OnConfirm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnUploadRowClick(item.Row))));
                            __builder5.AddAttribute(262, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.OpenElement(263, "a");
                                __builder6.AddAttribute(264, "class", "btn-action-edit");
                                // preventDefault stops the anchor's default click action, so the
                                // click only opens the Popconfirm.
                                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder6, 265, "onclick", true);
                                __builder6.AddMarkupContent(266, "上报");
                                __builder6.CloseElement();
                            }));
                            __builder5.CloseComponent();
                        }
                        );
                    }));
                    __builder3.CloseComponent();
                    // While Loading is true, an overlay with a spinner is drawn after the table,
                    // inside the table slot.
                    if (Loading) {
                        __builder3.AddMarkupContent(267, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                    }
                }));
                // Pager bound to vPagerInfo. PageIndex and PageSize are written back into the same
                // object that BindingDataSource reads from.
                __builder2.AddAttribute(268, "PaginationContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPagePagination>(269);
                    __builder3.AddAttribute(270, "Total", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(vPagerInfo.Total));
                    // A page change reloads through BindingDataSource directly. Unlike search, it
                    // keeps the index the pager chose instead of forcing page 1.
                    __builder3.AddAttribute(271, "OnPageChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, BindingDataSource)));
                    __builder3.AddAttribute(272, "PageIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(vPagerInfo.PageIndex));
                    // Writes the selected page into vPagerInfo.PageIndex. PageSizeChanged below
                    // does the same for PageSize.
                    __builder3.AddAttribute(273, "PageIndexChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Int32>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Int32>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageIndex = __value, vPagerInfo.PageIndex))));
                    __builder3.AddAttribute(274, "PageSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(vPagerInfo.PageSize));
                    __builder3.AddAttribute(275, "PageSizeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Int32>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Int32>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vPagerInfo.PageSize = __value, vPagerInfo.PageSize))));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        /// <summary>
        /// Sets the default date range from DateInitService and then runs the first load.
        /// OnResetClick uses the same two default calls, so reset matches the startup state.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializedAsync() {
            vStartDate = Jalvanor.Erp.Windows.Service.Services.DateInitService.GetMonthStart();
            vEndDate = Jalvanor.Erp.Windows.Service.Services.DateInitService.GetTodayEnd();
            // Awaiting here lets the first render happen while data loads, with Loading already
            // true, so the overlay appears.
            await BindingDataSource();
        }
        /// <summary>
        /// Loads one page plus the totals for the current filters. The steps run in this order:
        /// refresh bill statuses, query the page, store the rows and Total, then fetch the counts.
        /// An exception at any step after the refresh shows an error toast and leaves the fields
        /// not yet reassigned at their previous values.
        /// </summary>
        private async System.Threading.Tasks.Task BindingDataSource() {
            // Set before the first await, so any render during the load shows the overlay.
            Loading = true;
            try {
                try {
                    // The bill-status refresh has its own empty catch. A failure there is dropped
                    // silently and the page query still runs.
                    await TraceUploadProcessor.UpdateBillStatusAsync(CurrentUser.TenantId);
                }
                catch {
                }
                // Text filters are null-coalesced to empty strings. The order type, dates, page
                // index and page size go through as they are. Item1 of the result is the row list
                // and Item2 the total count.
                var resp = await TraceUploadQueueDal.GetPagedAsync(CurrentUser.TenantId, vStatus ?? string.Empty, vOrderType, vBillCode ?? string.Empty, vTraceCode ?? string.Empty, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize);
                // A null list from the DAL becomes an empty list, so the table shows its empty
                // text instead of failing.
                TableData = resp.Item1 ?? new System.Collections.Generic.List<Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity>();
                // The total from the query is cast to int for the pager's Total.
                vPagerInfo.Total = (int)resp.Item2;
                // GetStatusCounts is synchronous. Running it through Task.Run keeps the
                // component's context free while it executes. It is fetched after the page, so a
                // failure here keeps the new rows but the old totals.
                Counts = await System.Threading.Tasks.Task.Run(() => TraceUploadQueueDal.GetStatusCounts(CurrentUser.TenantId));
            }
            catch (System.Exception ex) {
                await Message.Error("加载上报队列失败：" + ex.Message);
            }
            finally {
                // Clears the flag even on failure, so the overlay can never stay up after a load
                // ends.
                Loading = false;
            }
        }
        /// <summary>
        /// Shared by the search button and the date picker's change event. Jumping to page 1 keeps
        /// a new, smaller result set from being requested at an index past its end.
        /// </summary>
        private async System.Threading.Tasks.Task OnSearchClick() {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            // Requests a render once the reload has finished, so the new rows and totals are
            // drawn.
            StateHasChanged();
        }
        /// <summary>
        /// Restores the startup filter state and reloads. The text and status filters are emptied,
        /// the order type goes back to -1, and the dates are recomputed by DateInitService.
        /// </summary>
        private async System.Threading.Tasks.Task OnResetClick() {
            vBillCode = string.Empty;
            vTraceCode = string.Empty;
            vStatus = string.Empty;
            // Same -1 value as the field initializer, so after a reset the order-type dropdown
            // matches its initial state.
            vOrderType = unchecked((Jalvanor.Erp.Models.Common.Enums.OrderType)(-1));
            vStartDate = Jalvanor.Erp.Windows.Service.Services.DateInitService.GetMonthStart();
            vEndDate = Jalvanor.Erp.Windows.Service.Services.DateInitService.GetTodayEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }
        /// <summary>
        /// Runs one upload over the whole queue for the tenant. If the master switch is off, it
        /// only warns and returns without touching the queue. Otherwise failed rows are first put
        /// back to pending, UploadAllBillAsync runs, and the summary is shown before the list
        /// reloads. An exception at any step shows an error toast and skips the reload.
        /// </summary>
        private async System.Threading.Tasks.Task OnManualUploadClick() {
            try {
                // Checked before anything changes, so with the switch off no failed rows are reset
                // and no upload is attempted.
                if (!TraceUploadProcessor.IsUploadEnabled()) {
                    await Message.Warning("码上放心上报总开关未开启，请先到「码上放心设置 → 上报设置」开启后再执行。");
                    return;
                }
                // 将失败的记录重置为待上报，确保下一次上传周期能够再次尝试并包含失败的条目
                await System.Threading.Tasks.Task.Run(() => TraceUploadQueueDal.ResetFailedToPending(CurrentUser.TenantId));
                // The upload starts only after ResetFailedToPending has finished, so the failed
                // rows just reset are already pending when it begins.
                var result = await TraceUploadProcessor.UploadAllBillAsync(CurrentUser.TenantId);
                // The toast shows the Summary text returned by the processor, appended to a fixed
                // prefix.
                await Message.Success("已执行一次上报：" + result.Summary);
                // Reloads so the table statuses and header totals reflect the upload that just
                // ran.
                await BindingDataSource();
                StateHasChanged();
            }
            catch (System.Exception ex) {
                await Message.Error("执行上报失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Uploads the bill that one row belongs to, identified by its BillCode. Rows without a
        /// bill code and the master switch being off both end with a warning before any call is
        /// made. After a successful upload, the summary is shown and the list reloads.
        /// </summary>
        private async System.Threading.Tasks.Task OnUploadRowClick(Jalvanor.Erp.Models.Entites.TraceUploadQueueEntity row) {
            try {
                // Checked first: a null, empty or whitespace-only bill code stops here, before the
                // switch check or any upload.
                if (string.IsNullOrWhiteSpace(row.BillCode)) {
                    await Message.Warning("该行无单据号，无法上报。");
                    return;
                }
                // Same master-switch check as the manual run, with the same warning text.
                if (!TraceUploadProcessor.IsUploadEnabled()) {
                    await Message.Warning("码上放心上报总开关未开启，请先到「码上放心设置 → 上报设置」开启后再执行。");
                    return;
                }
                // Only the bill code and tenant are passed, so every queued row that shares this
                // BillCode is covered by the call, not just the clicked row.
                var result = await TraceUploadProcessor.UploadOneBillAsync(row.BillCode!, CurrentUser.TenantId);
                await Message.Success("已上报单据 " + row.BillCode + "：" + result.Summary);
                await BindingDataSource();
                StateHasChanged();
            }
            catch (System.Exception ex) {
                await Message.Error("上报失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Maps the five order types offered in the filter to their display names. Any other value
        /// falls back to the enum's ToString. The undefined value -1 therefore renders as the text
        /// -1.
        /// </summary>
        private static string OrderTypeText(Jalvanor.Erp.Models.Common.Enums.OrderType t) =>
            t switch {
                Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Sales => "销售",
                Jalvanor.Erp.Models.Common.Enums.OrderType.In_SalesReturn => "销售退入",
                Jalvanor.Erp.Models.Common.Enums.OrderType.In_Purchase => "采购入库",
                Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Purchase => "采购退出",
                Jalvanor.Erp.Models.Common.Enums.OrderType.Out_Destroy => "销毁",
                _ => t.ToString()
            };
        /// <summary>
        /// Maps the two known interface codes, Retail and InOutBill, to display names. A null or
        /// empty code becomes a dash, and any other string is shown as it is. A null input takes
        /// the discard branch, where IsNullOrEmpty turns it into the dash.
        /// </summary>
        private static string UploadTypeText(string uploadType) =>
            uploadType switch {
                "Retail" => "零售",
                "InOutBill" => "出入库",
                _ => string.IsNullOrEmpty(uploadType) ? "-" : uploadType
            };
    }
}
namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceUploadQueueList {
    #pragma warning disable 1591
    /// <summary>
    /// Static helpers used by BuildRenderTree. Each one opens a typed component, with TValue
    /// inferred from the value argument, and adds its attributes in a fixed order under
    /// caller-supplied diff keys. Each key has to stay paired with the same attribute on every
    /// render.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens an AntDesign Input of TValue and sets Placeholder, Style, Value, ValueChanged and
        /// ValueExpression. BuildRenderTree uses it for the bill-code box.
        /// </summary>
        public static void CreateInput_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        // The component type is closed over TValue here, so the caller does not need to name the
        // input's type argument.
        __builder.OpenComponent<global::AntDesign.Input<TValue>>(seq);
        __builder.AddAttribute(__seq0, "Placeholder", __arg0);
        __builder.AddAttribute(__seq1, "Style", __arg1);
        __builder.AddAttribute(__seq2, "Value", __arg2);
        __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
        __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateInput_0. BuildRenderTree uses it for the trace-code box.
        /// </summary>
        public static void CreateInput_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        __builder.OpenComponent<global::AntDesign.Input<TValue>>(seq);
        __builder.AddAttribute(__seq0, "Placeholder", __arg0);
        __builder.AddAttribute(__seq1, "Style", __arg1);
        __builder.AddAttribute(__seq2, "Value", __arg2);
        __builder.AddAttribute(__seq3, "ValueChanged", __arg3);
        __builder.AddAttribute(__seq4, "ValueExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Column helper with Text, Field, its change callback and expression, and a Template, but
        /// no Width or Align. BuildRenderTree uses it for the result message column.
        /// </summary>
        public static void CreateTableColumn_10<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg4)
        {
        // Opens a BootstrapBlazor TableColumn closed over the row type TItem and the field type
        // TValue.
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Field", __arg1);
        __builder.AddAttribute(__seq2, "FieldChanged", __arg2);
        __builder.AddAttribute(__seq3, "FieldExpression", __arg3);
        __builder.AddAttribute(__seq4, "Template", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Column helper that adds a Sortable flag after Width and Align. BuildRenderTree uses it
        /// for the action column, with the row Id as its field.
        /// </summary>
        public static void CreateTableColumn_11<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, global::System.Boolean __arg3, int __seq4, TValue __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg5, int __seq6, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg6, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg7)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Align", __arg2);
        // The boolean from the caller becomes the column's Sortable attribute; the action column
        // passes true.
        __builder.AddAttribute(__seq3, "Sortable", __arg3);
        __builder.AddAttribute(__seq4, "Field", __arg4);
        __builder.AddAttribute(__seq5, "FieldChanged", __arg5);
        __builder.AddAttribute(__seq6, "FieldExpression", __arg6);
        __builder.AddAttribute(__seq7, "Template", __arg7);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Column helper for the enqueue-time column. Width and Align are passed as object, and the
        /// Field parameter is typed directly as nullable DateTime rather than TValue.
        /// </summary>
        public static void CreateTableColumn_2<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, global::System.Nullable<global::System.DateTime> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg6)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Align", __arg2);
        // The nullable DateTime value is added as the column's Field, in the position TValue holds
        // in the other helpers.
        __builder.AddAttribute(__seq3, "Field", __arg3);
        __builder.AddAttribute(__seq4, "FieldChanged", __arg4);
        __builder.AddAttribute(__seq5, "FieldExpression", __arg5);
        __builder.AddAttribute(__seq6, "Template", __arg6);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Column helper with Width, Align, a TValue field binding and a Template. BuildRenderTree
        /// uses it for the order type column.
        /// </summary>
        public static void CreateTableColumn_3<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg6)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Align", __arg2);
        __builder.AddAttribute(__seq3, "Field", __arg3);
        __builder.AddAttribute(__seq4, "FieldChanged", __arg4);
        __builder.AddAttribute(__seq5, "FieldExpression", __arg5);
        __builder.AddAttribute(__seq6, "Template", __arg6);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same parameter shape as CreateTableColumn_3. BuildRenderTree uses it for the upload
        /// interface column.
        /// </summary>
        public static void CreateTableColumn_4<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg6)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Align", __arg2);
        __builder.AddAttribute(__seq3, "Field", __arg3);
        __builder.AddAttribute(__seq4, "FieldChanged", __arg4);
        __builder.AddAttribute(__seq5, "FieldExpression", __arg5);
        __builder.AddAttribute(__seq6, "Template", __arg6);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Column helper with Text, Width and the field binding, but no Align or Template, so the
        /// cell shows the raw field value. BuildRenderTree uses it for the bill code column.
        /// </summary>
        public static void CreateTableColumn_5<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Field", __arg2);
        __builder.AddAttribute(__seq3, "FieldChanged", __arg3);
        __builder.AddAttribute(__seq4, "FieldExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateTableColumn_5. BuildRenderTree uses it for the goods code column.
        /// </summary>
        public static void CreateTableColumn_6<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Field", __arg2);
        __builder.AddAttribute(__seq3, "FieldChanged", __arg3);
        __builder.AddAttribute(__seq4, "FieldExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateTableColumn_5. BuildRenderTree uses it for the batch number column.
        /// </summary>
        public static void CreateTableColumn_7<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Field", __arg2);
        __builder.AddAttribute(__seq3, "FieldChanged", __arg3);
        __builder.AddAttribute(__seq4, "FieldExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateTableColumn_5. BuildRenderTree uses it for the trace code column.
        /// </summary>
        public static void CreateTableColumn_8<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Field", __arg2);
        __builder.AddAttribute(__seq3, "FieldChanged", __arg3);
        __builder.AddAttribute(__seq4, "FieldExpression", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateTableColumn_3. BuildRenderTree uses it for the status column, whose
        /// template picks the colored tag.
        /// </summary>
        public static void CreateTableColumn_9<TItem, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<TItem, TValue>> __arg6)
        {
        __builder.OpenComponent<global::BootstrapBlazor.Components.TableColumn<TItem, TValue>>(seq);
        __builder.AddAttribute(__seq0, "Text", __arg0);
        __builder.AddAttribute(__seq1, "Width", __arg1);
        __builder.AddAttribute(__seq2, "Align", __arg2);
        __builder.AddAttribute(__seq3, "Field", __arg3);
        __builder.AddAttribute(__seq4, "FieldChanged", __arg4);
        __builder.AddAttribute(__seq5, "FieldExpression", __arg5);
        __builder.AddAttribute(__seq6, "Template", __arg6);
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 1591
}
