/*
 * Renders a device lookup page. The user enters a keyword and optional factory text and clicks
 * search; BindingDataSource then loads matching DeviceInfoDto rows from NhsaService into
 * tableData, which a virtual-scrolling table displays. The table reports selections back through
 * SelectedRowsChanged into SelectedRows. Confirming, by button or by double-clicking a row, sends
 * the first selected row's fields as escaped query parameters to the device edit page, and cancel
 * returns to the goods list. Paging state lives in vPagerInfo, which the search call, the pager
 * component and the row-number column all share.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods;

[Route("/management/goods/load-device")]
public class GoodsLoadDevice : ComponentBase
{
    /// <summary>
    /// Both injected services are assigned by the framework before rendering; the null! initialiser
    /// only silences nullability warnings.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// vKeyword gates every search: when it is blank or whitespace, BindingDataSource clears the
    /// table without calling the service, so vFactory alone never triggers a lookup.
    /// </summary>
    private string vKeyword = "";
    private string vFactory = "";
    /// <summary>
    /// PageIndex is 1-based here; the row-number column and the TotalCount estimate both subtract
    /// or multiply with PageSize on that basis.
    /// </summary>
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    /// <summary>
    /// Row shape for both the table and the outgoing query string; every property defaults to an
    /// empty string rather than null.
    /// </summary>
    public class DeviceInfoDto
    {
        public string DrugStdCode { get; set; } = "";
        public string RegName { get; set; } = "";
        public string ProdSpec { get; set; } = "";
        public string ProdModel { get; set; } = "";
        public string ProdentpName { get; set; } = "";
        public string Aprvno { get; set; } = "";
        public string MktStas { get; set; } = "";
        public string ProdCatName { get; set; } = "";
        public string RegValidDate { get; set; } = "";
    }

    private List<DeviceInfoDto> tableData = new();
    /// <summary>
    /// The table's SelectedRowsChanged callback replaces this list rather than mutating it; the
    /// list drives the confirm button's Disabled state and OnSelectClick.
    /// </summary>
    private List<DeviceInfoDto> SelectedRows = new();
    /// <summary>
    /// Set from ListPageLayout's OnSelectionModeChanged and passed to the table as
    /// IsMultipleSelect.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// While true, an overlay is rendered after the table; BindingDataSource sets it for the
    /// duration of the service call.
    /// </summary>
    private bool loading = false;

    /// <summary>
    /// Hand-built render tree: each call site keeps a fixed sequence number so the diff can match
    /// frames between renders, and the nested fragments are lambdas that read the current field
    /// values each time they run.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">商品加载-器械</div>\r\n    ");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)(search =>
            {
                search.OpenElement(7, "div");
                search.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");

                search.OpenComponent<AntDesign.Input<string>>(9);
                search.AddAttribute(10, "Placeholder", "请输入器械名称/批准文号/生产企业");
                search.AddAttribute(11, "Style", "flex: 1; min-width: 200px;");
                // Value, ValueChanged and ValueExpression together form two-way binding: typing
                // writes vKeyword, and the next render pushes it back as Value.
                search.AddAttribute(12, "Value", vKeyword);
                search.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
                search.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
                search.CloseComponent();

                search.OpenComponent<AntDesign.Input<string>>(16);
                search.AddAttribute(17, "Placeholder", "生产企业");
                search.AddAttribute(18, "Style", "width: 150px;");
                search.AddAttribute(19, "Value", vFactory);
                search.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vFactory = value; }));
                search.AddAttribute(21, "ValueExpression", (Expression<Func<string>>)(() => vFactory));
                search.CloseComponent();

                search.OpenComponent<AntDesign.Button>(23);
                search.AddAttribute(24, "Type", "primary");
                search.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
                search.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(27, "查询")));
                search.CloseComponent();

                search.CloseElement();
            }));
            frame.AddAttribute(28, "ButtonContent", (RenderFragment)(buttons =>
            {
                buttons.OpenElement(29, "div");
                buttons.AddAttribute(30, "class", "flex justify-start gap-2");

                buttons.OpenComponent<AntDesign.Button>(31);
                buttons.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectClick));
                // Re-evaluated on every render, so the confirm button becomes enabled once the
                // table reports a non-empty selection.
                buttons.AddAttribute(33, "Disabled", !SelectedRows.Any());
                buttons.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<AntDesign.Icon>(35);
                    content.AddAttribute(36, "Type", "check");
                    content.CloseComponent();
                    content.AddMarkupContent(37, "\r\n                    确认选择\r\n                ");
                }));
                buttons.CloseComponent();

                buttons.OpenComponent<AntDesign.Button>(39);
                buttons.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
                buttons.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<AntDesign.Icon>(42);
                    content.AddAttribute(43, "Type", "close");
                    content.CloseComponent();
                    content.AddMarkupContent(44, "\r\n                    取消\r\n                ");
                }));
                buttons.CloseComponent();

                buttons.CloseElement();
            }));
            frame.AddAttribute(45, "TableContent", (RenderFragment)(table =>
            {
                table.OpenComponent<Table<DeviceInfoDto>>(46);
                // Passes the current list reference; BindingDataSource assigns a new list instead
                // of editing this one, so the table receives a new Items value on the next render.
                table.AddAttribute(47, "Items", (IEnumerable<DeviceInfoDto>)tableData);
                table.AddAttribute(48, "IsBordered", true);
                table.AddAttribute(49, "ShowEmpty", true);
                table.AddAttribute(50, "EmptyText", "请输入查询条件搜索器械信息");
                table.AddAttribute(51, "IsMultipleSelect", vMultiSelect);
                table.AddAttribute(52, "ShowToolbar", false);
                table.AddAttribute(53, "ShowSearch", false);
                table.AddAttribute(54, "ShowExtendButtons", false);
                table.AddAttribute(55, "ShowDefaultButtons", false);
                // The table's own pagination is off; paging comes from ListPagePagination plus the
                // page arguments sent to the service.
                table.AddAttribute(56, "IsPagination", false);
                table.AddAttribute(57, "ClickToSelect", true);
                table.AddAttribute(58, "IsDoubleClickToEdit", "false");
                // Double-clicking selects that single row and confirms it immediately.
                table.AddAttribute(59, "OnDoubleClickRowCallback", new Func<DeviceInfoDto, Task>(OnRowDoubleClick));
                table.AddAttribute(60, "ScrollMode", ScrollMode.Virtual);
                table.AddAttribute(61, "Height", (int?)600);
                table.AddAttribute(62, "SelectedRows", SelectedRows);
                table.AddAttribute(63, "SelectedRowsChanged", EventCallback.Factory.Create<List<DeviceInfoDto>>(this, value => { SelectedRows = value; }));
                table.AddAttribute(64, "TableColumns", (RenderFragment<DeviceInfoDto>)(context => columns =>
                {
                    // This column is bound to DrugStdCode only to fill the column's field
                    // parameters; its template shows a running number instead: position in
                    // tableData plus one plus the rows on earlier pages. Example: the third row on
                    // page 2 with PageSize 20 gives 2 + 1 + 20 = 23.
                    AddColumn(columns, 65, "序号", 60, context.DrugStdCode, value => { context.DrugStdCode = value; }, () => context.DrugStdCode,
                        cell => cellBuilder => cellBuilder.AddContent(0, tableData.IndexOf(cell.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                        Alignment.Center);
                    AddColumn(columns, 75, "产品名称", 200, context.RegName, value => { context.RegName = value; }, () => context.RegName);
                    AddColumn(columns, 82, "规格", 120, context.ProdSpec, value => { context.ProdSpec = value; }, () => context.ProdSpec);
                    AddColumn(columns, 89, "型号", 100, context.ProdModel, value => { context.ProdModel = value; }, () => context.ProdModel);
                    AddColumn(columns, 96, "生产企业", 150, context.ProdentpName, value => { context.ProdentpName = value; }, () => context.ProdentpName);
                    AddColumn(columns, 103, "注册证号", 150, context.Aprvno, value => { context.Aprvno = value; }, () => context.Aprvno);
                    AddColumn(columns, 110, "上市状态", 80, context.MktStas, value => { context.MktStas = value; }, () => context.MktStas,
                        cell => cellBuilder =>
                        {
                            cellBuilder.OpenComponent<AntDesign.Tag>(0);
                            // The tag is green only when the status text equals the literal
                            // exactly; any other value, including empty, renders red.
                            cellBuilder.AddAttribute(1, "Color", cell.Row.MktStas == "上市" ? "green" : "red");
                            cellBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, cell.Row.MktStas)));
                            cellBuilder.CloseComponent();
                        });
                    AddColumn(columns, 122, "产品类别", 100, context.ProdCatName, value => { context.ProdCatName = value; }, () => context.ProdCatName);
                    AddColumn(columns, 129, "注册有效期", 100, context.RegValidDate, value => { context.RegValidDate = value; }, () => context.RegValidDate);
                }));
                table.CloseComponent();
                // Added after the table inside the same fragment so it layers over the table while
                // a search is running.
                if (loading)
                {
                    table.AddMarkupContent(135, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                }
            }));
            frame.AddAttribute(136, "PaginationContent", (RenderFragment)(pagination =>
            {
                pagination.OpenComponent<ListPagePagination>(137);
                pagination.AddAttribute(138, "Total", (int)vPagerInfo.TotalCount);
                pagination.AddAttribute(139, "OnPageChanged", EventCallback.Factory.Create(this, OnPageChanged));
                pagination.AddAttribute(140, "PageIndex", vPagerInfo.PageIndex);
                // These callbacks write the pager's index and size back into vPagerInfo, which
                // BindingDataSource reads when OnPageChanged reruns the search.
                pagination.AddAttribute(141, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
                pagination.AddAttribute(142, "PageSize", vPagerInfo.PageSize);
                pagination.AddAttribute(143, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
                pagination.CloseComponent();
            }));
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one TableColumn inside its own region so the inner sequence numbers 0 to 7 can repeat
    /// for every column; without OpenRegion the repeated numbers in one fragment would break frame
    /// matching. Align and Template are added only when supplied, so otherwise the column's
    /// defaults apply. setValue is wrapped as an EventCallback on this component, which also
    /// re-renders the page after an edit.
    /// </summary>
    private void AddColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value, Action<string> setValue,
        Expression<Func<string>> valueExpression, RenderFragment<TableColumnContext<DeviceInfoDto, string>>? template = null, Alignment? align = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<DeviceInfoDto, string>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        if (align != null)
        {
            builder.AddAttribute(3, "Align", align);
        }
        builder.AddAttribute(4, "Field", value);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(6, "FieldExpression", valueExpression);
        if (template != null)
        {
            builder.AddAttribute(7, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private async Task OnSearchClick()
    {
        // A new search starts from the first page; otherwise the previous page index would be sent
        // with the new criteria.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnPageChanged()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// Loads the current page into tableData and estimates TotalCount. The loading flag is set and
    /// rendered before the service await so the overlay shows during the call, and finally clears
    /// it whatever the outcome. The EventCallback that started this handler re-renders the
    /// component once it completes, which removes the overlay.
    /// </summary>
    private async Task BindingDataSource()
    {
        if (string.IsNullOrWhiteSpace(vKeyword))
        {
            tableData = new List<DeviceInfoDto>();
            vPagerInfo.TotalCount = 0;
            return;
        }

        loading = true;
        // InvokeAsync runs StateHasChanged on the renderer's context so the overlay is drawn
        // before the service call starts waiting.
        await InvokeAsync(StateHasChanged);
        try
        {
            // Sends the keyword, factory text and current page position; a null result is treated
            // the same as no rows.
            var result = await NhsaService.SearchQiXieAsync(vKeyword, vFactory, vPagerInfo.PageSize, vPagerInfo.PageIndex);
            if (result != null)
            {
                tableData = result;
                // The service returns no total, so whenever rows come back the pager is told there
                // is room beyond the current position. Example: page 1, size 20, with results
                // gives 1 * 20 + 10 = 30, which is two pages; an empty result gives 0.
                vPagerInfo.TotalCount = result.Count > 0 ? (vPagerInfo.PageIndex * vPagerInfo.PageSize + 10) : 0;
            }
            else
            {
                tableData = new List<DeviceInfoDto>();
                vPagerInfo.TotalCount = 0;
            }
        }
        catch (Exception ex)
        {
            // The error text comes from the exception message, and the rows are cleared so stale
            // results do not stay on screen.
            await Message.Error($"查询失败: {ex.Message}");
            tableData = new List<DeviceInfoDto>();
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// Replaces any selection with the double-clicked row, then starts OnSelectClick without
    /// awaiting it and hands the table an already completed task.
    /// </summary>
    private Task OnRowDoubleClick(DeviceInfoDto item)
    {
        SelectedRows = new List<DeviceInfoDto> { item };
        _ = OnSelectClick();
        return Task.CompletedTask;
    }

    private async Task OnSelectClick()
    {
        // Only the first selected row is used, even in multi-select mode; with nothing selected
        // the method shows nothing and stays on the page.
        var selected = SelectedRows.FirstOrDefault();
        if (selected != null)
        {
            await Message.Success($"已选择器械: {selected.RegName}");
            // Each value goes through Uri.EscapeDataString so spaces, ampersands and non-ASCII
            // text each stay inside a single query parameter; the ?? fallbacks send an empty value
            // for a null field.
            var queryString = $"loadFromNhsa=true" +
                $"&deviceStdCode={Uri.EscapeDataString(selected.DrugStdCode ?? "")}" +
                $"&goodName={Uri.EscapeDataString(selected.RegName ?? "")}" +
                $"&aprvno={Uri.EscapeDataString(selected.Aprvno ?? "")}" +
                $"&spec={Uri.EscapeDataString(selected.ProdSpec ?? "")}" +
                $"&model={Uri.EscapeDataString(selected.ProdModel ?? "")}" +
                $"&factory={Uri.EscapeDataString(selected.ProdentpName ?? "")}" +
                $"&prodCatName={Uri.EscapeDataString(selected.ProdCatName ?? "")}";
            // forceLoad false keeps navigation inside the running app, and replace false adds a
            // history entry so going back returns to this page.
            Navigation.NavigateTo($"/management/goods/edit-qixie?{queryString}", false, false);
        }
    }

    private void OnCancelClick()
    {
        // Returns to the goods list without a full page reload and without saving a selection.
        Navigation.NavigateTo("/management/goods", false, false);
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    public static class NhsaService
    {
        /// <summary>
        /// Waits 500 ms, then filters a fixed in-memory list, keeping rows whose RegName, Aprvno or
        /// ProdentpName contains the keyword. string.Contains compares ordinally and is
        /// case-sensitive, and matches come back in list order. Example: a keyword that appears
        /// only in one row's approval number returns just that row.
        /// </summary>
        public static async Task<List<DeviceInfoDto>> SearchQiXieAsync(string keyword, string factory, int pageSize, int pageNo)
        {
            await Task.Delay(500);
            var allData = new List<DeviceInfoDto>
            {
                new() { DrugStdCode = "Q12345678", RegName = "电子体温计", ProdSpec = "HT-001", ProdModel = "HT-001", ProdentpName = "某某医疗科技有限公司", Aprvno = "粤械注准20212345678", MktStas = "上市", ProdCatName = "Ⅱ类器械", RegValidDate = "2025-12-31" },
                new() { DrugStdCode = "Q23456789", RegName = "血压计", ProdSpec = "BP-201", ProdModel = "臂式", ProdentpName = "某某电子有限公司", Aprvno = "粤械注准20212345679", MktStas = "上市", ProdCatName = "Ⅱ类器械", RegValidDate = "2026-06-30" },
                new() { DrugStdCode = "Q34567890", RegName = "血糖仪", ProdSpec = "GT-101", ProdModel = "GT-101", ProdentpName = "某某生物科技有限公司", Aprvno = "粤械注准20212345680", MktStas = "上市", ProdCatName = "Ⅱ类器械", RegValidDate = "2025-09-30" },
                new() { DrugStdCode = "Q45678901", RegName = "医用外科口罩", ProdSpec = "17.5*9.5cm", ProdModel = "挂耳式", ProdentpName = "某某防护用品有限公司", Aprvno = "豫械注准20212140321", MktStas = "上市", ProdCatName = "Ⅱ类器械", RegValidDate = "2026-03-15" },
                new() { DrugStdCode = "Q56789012", RegName = "红外额温枪", ProdSpec = "IT-002", ProdModel = "IT-002", ProdentpName = "某某仪器有限公司", Aprvno = "粤械注准20212345681", MktStas = "上市", ProdCatName = "Ⅱ类器械", RegValidDate = "2025-11-30" }
            };

            return allData.Where(m => m.RegName.Contains(keyword) || m.Aprvno.Contains(keyword) || m.ProdentpName.Contains(keyword)).ToList();
        }
    }
}
