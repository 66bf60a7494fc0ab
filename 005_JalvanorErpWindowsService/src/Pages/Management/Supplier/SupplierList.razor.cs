/*
 * Renders the supplier list page at /management/supplier. A FrameContainer wraps a ListPageLayout
 * whose search, button, table and pagination slots are filled here, and an export drawer follows
 * it. Each interactive piece writes back into state held by the other part of the class (keyword,
 * selection mode, selected rows, pager and export visibility), and the handlers there reload
 * TableData, which this render reads again. Table columns are emitted through AddTableColumn,
 * which places each column's attribute sequence numbers at fixed offsets from a base value. The
 * Add, Export, Edit and Delete controls sit inside PermView with an action name; the Detail link
 * does not.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using BootstrapBlazor.Components;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Jalvanor.Erp.Windows.Service.Shared.DataPort;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
#pragma warning disable 1591
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/supplier")]
    public partial class SupplierList : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each render reads TableData, Loading, vMultiSelect, SelectedRows, vPagerInfo and the
        /// export fields afresh, so the page updates by changing those and re-rendering.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(2, "<div class=\"page-title\">供货商信息管理</div>\r\n    ");
                __builder2.OpenComponent<ListPageLayout>(3);
                // The layout's selection-mode toggle is stored here and reaches the table as
                // IsMultipleSelect.
                __builder2.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                __builder2.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                __builder2.AddAttribute(6, "SearchContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(7, "div");
                    __builder3.AddAttribute(8, "class", "flex gap-4 flex-wrap");
                    __builder3.OpenComponent<BootstrapInput<string>>(9);
                    __builder3.AddAttribute(10, "PlaceHolder", "请输入查询条件...");
                    __builder3.AddAttribute(11, "style", "flex: 1; min-width: 200px;");
                    // Two-way binding writes vKeyword as the input changes, but nothing reloads
                    // until Search or Reset is clicked.
                    __builder3.AddAttribute(12, "Value", vKeyword);
                    __builder3.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => vKeyword = __value));
                    __builder3.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(15, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(16);
                    __builder3.AddAttribute(17, "Type", "primary");
                    // Search and Reset both set page 1 before loading, through OnSearchClick and
                    // OnResetClick.
                    __builder3.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
                    __builder3.AddAttribute(19, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddMarkupContent(20, "查询")));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\r\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(22);
                    __builder3.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
                    __builder3.AddAttribute(24, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddMarkupContent(25, "重置")));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(26, "ButtonContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(27, "div");
                    __builder3.AddAttribute(28, "class", "flex justify-start");
                    __builder3.AddAttribute(29, "style", "gap: 8px;");
                    // PermView receives the action name "Add" and wraps the add button; Export,
                    // Edit and Delete follow the same pattern.
                    __builder3.OpenComponent<PermView>(30);
                    __builder3.AddAttribute(31, "Action", "Add");
                    __builder3.AddAttribute(32, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<AntDesign.Button>(33);
                        __builder4.AddAttribute(34, "Type", "primary");
                        __builder4.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                        __builder4.AddAttribute(36, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<AntDesign.Icon>(37);
                            __builder5.AddAttribute(38, "Type", "plus");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(39, " 新增\r\n                ");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(40, "\r\n                ");
                    __builder3.OpenComponent<PermView>(41);
                    __builder3.AddAttribute(42, "Action", "Export");
                    __builder3.AddAttribute(43, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<AntDesign.Button>(44);
                        __builder4.AddAttribute(45, "Icon", "export");
                        // Opens the drawer declared at the end of the render; OnExportClick fills
                        // the field list first.
                        __builder4.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
                        __builder4.AddAttribute(47, "ChildContent", (RenderFragment)(__builder5 => __builder5.AddMarkupContent(48, "导出")));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(49, "TableContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Table<SupplierDto>>(50);
                    // The table shows only the rows already loaded. Its own pagination, toolbar,
                    // search and default buttons are turned off, and paging comes from
                    // ListPagePagination together with the server query.
                    __builder3.AddAttribute(51, "ColumnMinWidth", (int?)180);
                    __builder3.AddAttribute(52, "Items", TableData);
                    __builder3.AddAttribute(53, "IsBordered", true);
                    __builder3.AddAttribute(54, "ShowEmpty", true);
                    __builder3.AddAttribute(55, "EmptyText", "未查询到相关数据");
                    __builder3.AddAttribute(56, "IsMultipleSelect", vMultiSelect);
                    __builder3.AddAttribute(57, "ShowToolbar", false);
                    __builder3.AddAttribute(58, "ShowSearch", false);
                    __builder3.AddAttribute(59, "ShowExtendButtons", false);
                    __builder3.AddAttribute(60, "ShowDefaultButtons", false);
                    __builder3.AddAttribute(61, "IsPagination", false);
                    __builder3.AddAttribute(62, "ClickToSelect", true);
                    // Virtual scrolling is given a fixed row height of 42.
                    __builder3.AddAttribute(63, "ScrollMode", ScrollMode.Virtual);
                    __builder3.AddAttribute(64, "RowHeight", 42f);
                    // Selected rows are bound both ways, and the same list is passed to the export
                    // drawer, so rows checked here are available for export.
                    __builder3.AddAttribute(65, "SelectedRows", SelectedRows);
                    __builder3.AddAttribute(66, "SelectedRowsChanged", EventCallback.Factory.Create<List<SupplierDto>>(this, __value => SelectedRows = __value));
                    // Columns are defined by a template over one row context. The context lambdas
                    // give each column its field type and binding expression.
                    __builder3.AddAttribute(67, "TableColumns", (RenderFragment<SupplierDto>)(context => __builder4 =>
                    {
                        // The row number adds the page offset to the position within TableData.
                        // For example, on page 3 with size 20, the fifth row (index 4) shows 4 + 1
                        // + 2 × 20 = 45.
                        AddTableColumn(__builder4, 100, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                            item => __builder5 => __builder5.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                            Alignment.Center);
                        AddTableColumn(__builder4, 110, "供货商编号", 120, context.SupplierCode, v => context.SupplierCode = v, () => context.SupplierCode);
                        AddTableColumn(__builder4, 120, "供货单位名称", null, context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
                        AddTableColumn(__builder4, 130, "供货单位地址", 200, context.CompanyRegisterAddress, v => context.CompanyRegisterAddress = v, () => context.CompanyRegisterAddress);
                        AddTableColumn(__builder4, 140, "供货单位简码", 120, context.SupplierDoCode, v => context.SupplierDoCode = v, () => context.SupplierDoCode);
                        AddTableColumn(__builder4, 150, "统一社会信用代码", 180, context.CocialCreditCode, v => context.CocialCreditCode = v, () => context.CocialCreditCode);
                        AddTableColumn(__builder4, 160, "联系人(业务员)", 120, context.ContactSalesperson, v => context.ContactSalesperson = v, () => context.ContactSalesperson);
                        AddTableColumn(__builder4, 170, "联系方式", 120, context.SalespersonContactMethod, v => context.SalespersonContactMethod = v, () => context.SalespersonContactMethod);
                        // The nullable modification time shows as yyyy-MM-dd, or as a dash when it
                        // is null.
                        AddTableColumn(__builder4, 180, "更新时间", 120, context.LastModificationTime, v => context.LastModificationTime = v, () => context.LastModificationTime,
                            item => __builder5 => __builder5.AddContent(0, item.Row.LastModificationTime?.ToString("yyyy-MM-dd") ?? "-"));
                        AddTableColumn(__builder4, 190, "备注", 150, context.Remark, v => context.Remark = v, () => context.Remark);
                        // Tag colour and text come from GetStatusColor and GetStatusText; a status
                        // they do not list gets the default colour and the fallback text.
                        AddTableColumn(__builder4, 200, "资料状态", 90, context.DataStatus, v => context.DataStatus = v, () => context.DataStatus,
                            item => __builder5 =>
                            {
                                __builder5.OpenComponent<AntDesign.Tag>(0);
                                __builder5.AddAttribute(1, "Color", GetStatusColor(item.Row.DataStatus));
                                __builder5.AddAttribute(2, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(3, GetStatusText(item.Row.DataStatus))));
                                __builder5.CloseComponent();
                            });
                        // This column, like the action column and the row-number column, binds to
                        // Id only to fill the column's field parameters; what it shows comes from
                        // the template.
                        AddTableColumn(__builder4, 210, "资质状态", 120, context.Id, v => context.Id = v, () => context.Id,
                            item => __builder5 =>
                            {
                                // Recomputed on each render of the row against the current clock.
                                var (status, summary) = GetQualificationStatus(item.Row);
                                // Each branch uses its own sequence numbers (0, 4, 8 and 12), so
                                // the diff treats a change of branch as different content and does
                                // not reuse the old frames.
                                if (status == "expired")
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(0);
                                    __builder5.AddAttribute(1, "Color", "red");
                                    __builder5.AddAttribute(2, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(3, summary)));
                                    __builder5.CloseComponent();
                                }
                                else if (status == "expiring")
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(4);
                                    __builder5.AddAttribute(5, "Color", "orange");
                                    __builder5.AddAttribute(6, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddContent(7, summary)));
                                    __builder5.CloseComponent();
                                }
                                else if (status == "normal")
                                {
                                    __builder5.OpenComponent<AntDesign.Tag>(8);
                                    __builder5.AddAttribute(9, "Color", "green");
                                    // Normal shows a fixed label instead of the summary, whose
                                    // text for this case is the same.
                                    __builder5.AddAttribute(10, "ChildContent", (RenderFragment)(__builder6 => __builder6.AddMarkupContent(11, "正常")));
                                    __builder5.CloseComponent();
                                }
                                else
                                {
                                    // The "none" case has no tag, only a grey dash.
                                    __builder5.AddMarkupContent(12, "<span style=\"color: #999;\">-</span>");
                                }
                            });
                        AddTableColumn(__builder4, 220, "操作", 160, context.Id, v => context.Id = v, () => context.Id,
                            item => __builder5 =>
                            {
                                __builder5.OpenElement(0, "div");
                                __builder5.AddAttribute(1, "class", "action-btns");
                                __builder5.OpenComponent<PermView>(2);
                                __builder5.AddAttribute(3, "Action", "Edit");
                                __builder5.AddAttribute(4, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenElement(5, "a");
                                    __builder6.AddAttribute(6, "class", "btn-action-edit");
                                    // Each handler captures item.Row, so the click acts on the row
                                    // the link was rendered for.
                                    __builder6.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                                    __builder6.AddMarkupContent(8, "编辑");
                                    __builder6.CloseElement();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(9, "\r\n                                ");
                                // The detail link sits outside any PermView wrapper.
                                __builder5.OpenElement(10, "a");
                                __builder5.AddAttribute(11, "class", "btn-action-detail");
                                __builder5.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                                __builder5.AddMarkupContent(13, "详情");
                                __builder5.CloseElement();
                                __builder5.AddMarkupContent(14, "\r\n                                ");
                                __builder5.OpenComponent<PermView>(15);
                                __builder5.AddAttribute(16, "Action", "Delete");
                                __builder5.AddAttribute(17, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenElement(18, "a");
                                    __builder6.AddAttribute(19, "class", "btn-action-delete");
                                    __builder6.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                                    __builder6.AddMarkupContent(21, "删除");
                                    __builder6.CloseElement();
                                }));
                                __builder5.CloseComponent();
                                __builder5.CloseElement();
                            },
                            isFixed: true);
                    }));
                    // Keeps the rendered Table instance in dgvList.
                    __builder3.AddComponentReferenceCapture(68, __value => dgvList = (Table<SupplierDto>)__value);
                    __builder3.CloseComponent();
                    // The overlay is rendered in the same slot after the table, and only while
                    // Loading is true.
                    if (Loading)
                    {
                        __builder3.AddMarkupContent(69, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                    }
                }));
                __builder2.AddAttribute(70, "PaginationContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<ListPagePagination>(71);
                    // The pager's total count is cast to int for the pagination component.
                    __builder3.AddAttribute(72, "Total", (int)vPagerInfo.TotalCount);
                    // A page change runs BindingDataSource, which sends the shared vPagerInfo as
                    // the query's pager.
                    __builder3.AddAttribute(73, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
                    __builder3.AddAttribute(74, "PageIndex", vPagerInfo.PageIndex);
                    // Page index and size changes are written straight into vPagerInfo, the object
                    // the next load sends.
                    __builder3.AddAttribute(75, "PageIndexChanged", EventCallback.Factory.Create<int>(this, __value => vPagerInfo.PageIndex = __value));
                    __builder3.AddAttribute(76, "PageSize", vPagerInfo.PageSize);
                    __builder3.AddAttribute(77, "PageSizeChanged", EventCallback.Factory.Create<int>(this, __value => vPagerInfo.PageSize = __value));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(78, "\r\n\r\n");
            __builder.OpenComponent<DataPortExportDrawer<SupplierDto>>(79);
            __builder.AddAttribute(80, "Title", "导出供货商资料");
            __builder.AddAttribute(81, "FileNameBase", "供货商资料");
            // The drawer gets three data sources: the current page's rows, the checked rows, and a
            // delegate that loads all suppliers.
            __builder.AddAttribute(82, "CurrentData", TableData);
            __builder.AddAttribute(83, "SelectedRows", SelectedRows);
            __builder.AddAttribute(84, "AllDataLoader", new Func<Task<List<SupplierDto>>>(LoadAllSuppliersForExport));
            // ExportFields stays empty until the first export click fills it.
            __builder.AddAttribute(85, "Fields", ExportFields);
            __builder.AddAttribute(86, "Visible", ExportVisible);
            __builder.AddAttribute(87, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => ExportVisible = __value));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        /// <summary>
        /// Each column uses sequence numbers from its base to base + 8, and callers space bases by
        /// 10 (100, 110, … 220), so the ranges never overlap. Optional attributes keep their
        /// offsets even when skipped; for example, base 100 puts the column at 100, Width at 102
        /// and Template at 108, so frames line up across renders.
        /// </summary>
        private void AddTableColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<SupplierDto, TType>> template = null,
            Alignment? align = null, bool isFixed = false)
        {
            builder.OpenComponent<TableColumn<SupplierDto, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            if (width.HasValue)
                builder.AddAttribute(sequence + 2, "Width", width);
            if (align.HasValue)
                builder.AddAttribute(sequence + 3, "Align", align);
            if (isFixed)
                builder.AddAttribute(sequence + 4, "Fixed", true);
            builder.AddAttribute(sequence + 5, "Field", field);
            // The setter is wrapped as FieldChanged, giving the table a way to write a value back
            // into the row.
            builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
            // Without a template, the column shows the bound field's value.
            if (template != null)
                builder.AddAttribute(sequence + 8, "Template", template);
            builder.CloseComponent();
        }

        #nullable enable
        /// <summary>
        /// Supplies the export field metadata, requested for the "Supplier" entity.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.DataPort.DataImportService DpImportService { get; set; } = default!;
        #nullable disable

        #nullable enable
        /// <summary>
        /// Creates the GetSupplierParam instance used by each query.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.ModelCreatorService ModelCreator { get; set; } = default!;
        #nullable disable

        #nullable enable
        /// <summary>
        /// Lists and soft-deletes suppliers; every call to it here runs inside Task.Run.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Dals.SupplierDal SupplierDal { get; set; } = default!;
        #nullable disable

        #nullable enable
        /// <summary>
        /// Shows the success and error messages and the delete confirmation.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; } = default!;
        #nullable disable

        #nullable enable
        /// <summary>
        /// Used for the add, edit and detail routes, with both navigation flags passed as false.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
