/*
 * Serves a routed Blazor page that runs six stock and trace interface queries (3508 through 3513)
 * and shows each result set in its own tab. All tabs share one set of filters: a date range, a
 * catalog code and a goods code. Each tab keeps its own result list, PagerInfo and loading flag,
 * chosen by the ActiveTab key through switch statements and the CurrentLoading and
 * CurrentPagerInfo properties. A search or page change calls the active tab's Load method, which
 * builds parameters with BuildPara, runs the blocking query on a worker thread, converts the
 * returned list into typed DTOs and stores the total count. The render tree is built by hand: tab
 * buttons, a search bar, a BootstrapBlazor table with per-tab columns and a shared pagination
 * component, all inside a list layout.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 库存追溯档案（3508-3513）
/// </summary>
[Route("/management/yb/stock-trace-archive")]
public class YbStockTraceArchivePage : ComponentBase
{
    [Inject] private Erp.Medical.Abstractions.SDK.IMedicalSiService Si { get; set; }
    /// <summary>
    /// Only SignNo is read from the current user, in BuildPara, where it is sent as sign_no on
    /// every query.
    /// </summary>
    [Inject] private Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; }
    /// <summary>
    /// Used only to show error text, either when a query's output reports an error or when the
    /// query throws.
    /// </summary>
    [Inject] private Erp.Windows.Service.Services.AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Holds one of six keys and starts on "stock". Every switch on this page and both selector
    /// properties branch on these exact strings, so a new tab needs its key added to each of them.
    /// Any other value makes the switches do nothing.
    /// </summary>
    private string ActiveTab = "stock";

    // 公共查询条件
    private DateTime? vStartTime;
    /// <summary>
    /// Both ends of the range are nullable because the picker can clear them. BuildPara falls back
    /// to the month start and today's end when either one is null.
    /// </summary>
    private DateTime? vEndTime;
    /// <summary>
    /// Sent to the service as CountryCode. An empty string is sent when the field is blank, and the
    /// value is shared by all six tabs.
    /// </summary>
    private string vMedInsCode = "";
    /// <summary>
    /// Sent as GoodCode. Like the other filters, it applies to whichever tab is queried next.
    /// </summary>
    private string vGoodCode = "";

    // 数据列表
    private List<DtoOutput_3508> StockData = new();
    /// <summary>
    /// Each tab pairs a result list with its own PagerInfo, so switching tabs keeps that tab's last
    /// rows and page position. PageIndex starts at 1 and TotalCount at 0 until a query returns.
    /// </summary>
    private PagerInfo StockPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private List<DtoOutput_3509> StockChangeData = new();
    private PagerInfo StockChangePagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private List<DtoOutput_3510> PurchaseData = new();
    private PagerInfo PurchasePagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private List<DtoOutput_3511> SalesData = new();
    private PagerInfo SalesPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private List<DtoOutput_3512> InboundTraceData = new();
    private PagerInfo InboundTracePagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private List<DtoOutput_3513> SalesTraceData = new();
    private PagerInfo SalesTracePagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    // 各标签 loading
    private bool StockLoading;
    /// <summary>
    /// There is one flag per tab, so a query running on one tab does not show the spinner on
    /// another. Each Load method sets its flag before the call and clears it in finally.
    /// </summary>
    private bool StockChangeLoading;
    private bool PurchaseLoading;
    private bool SalesLoading;
    private bool InboundTraceLoading;
    private bool SalesTraceLoading;

    /// <summary>
    /// Drives both the search button's Loading state and the overlay in RenderTables. An unknown
    /// ActiveTab reads as not loading.
    /// </summary>
    private bool CurrentLoading => ActiveTab switch
    {
        "stock" => StockLoading,
        "stock-change" => StockChangeLoading,
        "purchase" => PurchaseLoading,
        "sales" => SalesLoading,
        "inbound-trace" => InboundTraceLoading,
        "sales-trace" => SalesTraceLoading,
        _ => false
    };

    /// <summary>
    /// RenderPagination uses this property both to read and to write page state. An unknown key
    /// falls back to the stock pager, so pagination always has a pager object to work with.
    /// </summary>
    private PagerInfo CurrentPagerInfo => ActiveTab switch
    {
        "stock" => StockPagerInfo,
        "stock-change" => StockChangePagerInfo,
        "purchase" => PurchasePagerInfo,
        "sales" => SalesPagerInfo,
        "inbound-trace" => InboundTracePagerInfo,
        "sales-trace" => SalesTracePagerInfo,
        _ => StockPagerInfo
    };

    /// <summary>
    /// Sets the initial range from the start of the current month through the end of today.
    /// OnResetClick and BuildPara use the same defaults.
    /// </summary>
    protected override void OnInitialized()
    {
        vStartTime = Erp.Windows.Service.Services.DateInitService.GetMonthStart();
        vEndTime = Erp.Windows.Service.Services.DateInitService.GetTodayEnd();
    }

    /// <summary>
    /// Adds the "active" class only for the selected tab; for example, TabCls("sales") while
    /// ActiveTab is "sales" gives "sp-tab-btn active".
    /// </summary>
    private string TabCls(string key) => ActiveTab == key ? "sp-tab-btn active" : "sp-tab-btn";

    private async Task OnSwitchTab(string tab)
    {
        // Clicking the tab that is already active returns early and skips the re-render.
        if (ActiveTab == tab) return;
        ActiveTab = tab;
        // 切换标签后不自动查询，由用户点击"查询"按钮触发
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Every search first puts the active tab's pager back on page 1, so new filters never load a
    /// stale page, such as page 5 of an older, larger result. An unknown key does nothing.
    /// </summary>
    private async Task OnSearchClick()
    {
        switch (ActiveTab)
        {
            case "stock": StockPagerInfo.PageIndex = 1; await LoadStock(); break;
            case "stock-change": StockChangePagerInfo.PageIndex = 1; await LoadStockChange(); break;
            case "purchase": PurchasePagerInfo.PageIndex = 1; await LoadPurchase(); break;
            case "sales": SalesPagerInfo.PageIndex = 1; await LoadSales(); break;
            case "inbound-trace": InboundTracePagerInfo.PageIndex = 1; await LoadInboundTrace(); break;
            case "sales-trace": SalesTracePagerInfo.PageIndex = 1; await LoadSalesTrace(); break;
        }
    }

    /// <summary>
    /// Restores the shared filters to their defaults for all tabs, but clears rows and pager only
    /// for the active tab. Other tabs keep the rows from their last query, and no query is run
    /// here.
    /// </summary>
    private void OnResetClick()
    {
        vStartTime = Erp.Windows.Service.Services.DateInitService.GetMonthStart();
        vEndTime = Erp.Windows.Service.Services.DateInitService.GetTodayEnd();
        vMedInsCode = "";
        vGoodCode = "";

        switch (ActiveTab)
        {
            case "stock":
                StockData = new List<DtoOutput_3508>();
                // New PagerInfo instances replace the old ones. CurrentPagerInfo reads the field
                // on each access, so pagination picks up the new object on the next render.
                StockPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "stock-change":
                StockChangeData = new List<DtoOutput_3509>();
                StockChangePagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "purchase":
                PurchaseData = new List<DtoOutput_3510>();
                PurchasePagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "sales":
                SalesData = new List<DtoOutput_3511>();
                SalesPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "inbound-trace":
                InboundTraceData = new List<DtoOutput_3512>();
                InboundTracePagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "sales-trace":
                SalesTraceData = new List<DtoOutput_3513>();
                SalesTracePagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
        }
    }

    /// <summary>
    /// Reloads the active tab at its current PageIndex and PageSize, unlike OnSearchClick, which
    /// first resets to page 1. Serves as the pagination OnPageChanged handler.
    /// </summary>
    private async Task ReloadCurrent()
    {
        switch (ActiveTab)
        {
            case "stock": await LoadStock(); break;
            case "stock-change": await LoadStockChange(); break;
            case "purchase": await LoadPurchase(); break;
            case "sales": await LoadSales(); break;
            case "inbound-trace": await LoadInboundTrace(); break;
            case "sales-trace": await LoadSalesTrace(); break;
        }
    }

    // ---- 构建接口参数 ----
    private Erp.Medical.Abstractions.SDK.SiInterfaceParameter BuildPara(string infno, int pageIndex, int pageSize)
    {
        // Input and Query use nested object initializers, which set members on the objects the
        // SiInterfaceParameter constructor already created instead of assigning new ones, so those
        // objects must exist after construction. infno selects the interface, for example "3510"
        // from LoadPurchase, and the pager values go in as page_num and page_size.
        var para = new Erp.Medical.Abstractions.SDK.SiInterfaceParameter
        {
            Input =
            {
                infno = infno,
                sign_no = CurrentUser.SignNo
            },
            Query =
            {
                page_num = pageIndex,
                page_size = pageSize
            }
        };
        // Null dates fall back to the same month-start and today-end defaults used at startup, so
        // a cleared picker still sends a full range.
        para.TimeRange.StartTime = vStartTime ?? Erp.Windows.Service.Services.DateInitService.GetMonthStart();
        para.TimeRange.EndTime = vEndTime ?? Erp.Windows.Service.Services.DateInitService.GetTodayEnd();
        // The ?? guards stop a null written by an input component from reaching the parameter;
        // blank fields go out as empty strings.
        para.CountryCode = vMedInsCode ?? string.Empty;
        para.GoodCode = vGoodCode ?? string.Empty;
        return para;
    }

    // ---- 各查询 ----
    private async Task LoadStock()
    {
        // Sets the flag and renders before the slow call, so the spinner and the button's loading
        // state show while the query runs.
        StockLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Uses the stock pager's current page and size. OnSearchClick has already set
            // PageIndex to 1, while pagination calls keep the page the user chose.
            var para = BuildPara("3508", StockPagerInfo.PageIndex, StockPagerInfo.PageSize);
            // Task.Run moves the synchronous query onto a thread-pool thread so rendering is not
            // blocked. para is a captured local passed by ref, so whatever object the call leaves
            // in it is what the following lines read.
            await Task.Run(() => Si.StockInfoQuery(ref para));
            // A non-empty Output.Error shows a message and returns. The finally block still clears
            // the flag, and StockData and TotalCount keep their previous values.
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            // listObject is serialized and parsed again with Newtonsoft.Json to turn whatever
            // object type it holds into typed DtoOutput_3508 rows. A null listObject and a null
            // parse result both give an empty list, so the table is never handed null.
            StockData = para.Output.listObject == null ? new List<DtoOutput_3508>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3508>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3508>();
            // recordCounts is stored as the total for the pager; RenderPagination casts it to int
            // when passing it on.
            StockPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { StockLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Follows the same steps as LoadStock for interface 3509, filling StockChangeData and its own
    /// pager and loading flag.
    /// </summary>
    private async Task LoadStockChange()
    {
        StockChangeLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = BuildPara("3509", StockChangePagerInfo.PageIndex, StockChangePagerInfo.PageSize);
            // Only the service method and the DTO type differ from LoadStock. Exceptions from the
            // call or from the JSON conversion are caught and shown as messages.
            await Task.Run(() => Si.StockChangesInfoQuery(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            StockChangeData = para.Output.listObject == null ? new List<DtoOutput_3509>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3509>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3509>();
            StockChangePagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { StockChangeLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Runs interface 3510 with the purchase pager; results go to PurchaseData, and errors leave
    /// the previous rows in place.
    /// </summary>
    private async Task LoadPurchase()
    {
        PurchaseLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = BuildPara("3510", PurchasePagerInfo.PageIndex, PurchasePagerInfo.PageSize);
            await Task.Run(() => Si.BuyInfoQuery(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            PurchaseData = para.Output.listObject == null ? new List<DtoOutput_3510>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3510>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3510>();
            PurchasePagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { PurchaseLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Runs interface 3511 with the sales pager, following the same loading-flag, error and
    /// conversion steps as the other Load methods.
    /// </summary>
    private async Task LoadSales()
    {
        SalesLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = BuildPara("3511", SalesPagerInfo.PageIndex, SalesPagerInfo.PageSize);
            await Task.Run(() => Si.SellInfoQuery(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            SalesData = para.Output.listObject == null ? new List<DtoOutput_3511>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3511>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3511>();
            SalesPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { SalesLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Runs interface 3512 into InboundTraceData; the page position comes from
    /// InboundTracePagerInfo.
    /// </summary>
    private async Task LoadInboundTrace()
    {
        InboundTraceLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = BuildPara("3512", InboundTracePagerInfo.PageIndex, InboundTracePagerInfo.PageSize);
            await Task.Run(() => Si.MonCodeBuyInfoQuery(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            InboundTraceData = para.Output.listObject == null ? new List<DtoOutput_3512>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3512>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3512>();
            InboundTracePagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { InboundTraceLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Runs interface 3513 into SalesTraceData, using SalesTracePagerInfo for both the request and
    /// the returned total.
    /// </summary>
    private async Task LoadSalesTrace()
    {
        SalesTraceLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = BuildPara("3513", SalesTracePagerInfo.PageIndex, SalesTracePagerInfo.PageSize);
            await Task.Run(() => Si.MonCodeSellInfoQuery(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error)) { await Message.Error($"查询失败: {para.Output.Error}"); return; }
            SalesTraceData = para.Output.listObject == null ? new List<DtoOutput_3513>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<DtoOutput_3513>>(Newtonsoft.Json.JsonConvert.SerializeObject(para.Output.listObject)) ?? new List<DtoOutput_3513>();
            SalesTracePagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
        finally { SalesTraceLoading = false; await InvokeAsync(StateHasChanged); }
    }

    // ---- 页面布局 ----
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole page sits inside FrameContainer. Its ChildContent holds the title, the tab bar
        // and a ListPageLayout whose slots are filled by the Render methods below.
        builder.OpenComponent<Erp.Windows.Service.Shared.FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">库存追溯档案</div>");
            frame.OpenElement(3, "div");
            frame.AddAttribute(4, "class", "sp-tab-nav");
            frame.AddAttribute(5, "style", "margin: 16px 16px 0 16px;");
            // Each RenderTabButton call wraps its elements in a region, so the six calls can reuse
            // sequence numbers 0 to 4 without clashing in this parent.
            RenderTabButton(frame, "stock", "库存查询 (3508)");
            RenderTabButton(frame, "stock-change", "库存变更 (3509)");
            RenderTabButton(frame, "purchase", "采购查询 (3510)");
            RenderTabButton(frame, "sales", "销售查询 (3511)");
            RenderTabButton(frame, "inbound-trace", "入库追溯 (3512)");
            RenderTabButton(frame, "sales-trace", "销售追溯 (3513)");
            frame.CloseElement();
            frame.OpenComponent<Erp.Windows.Service.Shared.ListPageLayout>(6);
            // Method groups are passed as fragments, so they run on each render and read the
            // current field values and active tab.
            frame.AddAttribute(7, "SearchContent", (RenderFragment)RenderSearch);
            // ButtonContent gets an empty fragment because the query and reset buttons are
            // rendered inside the search slot.
            frame.AddAttribute(8, "ButtonContent", (RenderFragment)(_ => { }));
            frame.AddAttribute(9, "TableContent", (RenderFragment)RenderTables);
            frame.AddAttribute(10, "PaginationContent", (RenderFragment)RenderPagination);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTabButton(RenderTreeBuilder builder, string key, string text)
    {
        builder.OpenRegion(0);
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "class", TabCls(key));
        // The lambda captures key for each call, so each button switches to its own tab. Passing
        // this as the receiver ties the callback to this component.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSwitchTab(key)));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-field");
        builder.AddMarkupContent(2, "<span class=\"search-field-label\">时间范围:</span>");
        builder.OpenComponent<Erp.Windows.Service.Shared.Components.DateRangePicker>(3);
        // OnChanged starts a search whenever the picker reports a change, in addition to searches
        // started from the query button.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, new Func<Task>(OnSearchClick)));
        builder.AddAttribute(5, "StartValue", vStartTime);
        // Start and end values are bound both ways through these callbacks, so vStartTime and
        // vEndTime hold what the picker shows when BuildPara reads them.
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(7, "EndValue", vEndTime);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "search-field");
        builder.AddMarkupContent(11, "<span class=\"search-field-label\">目录编码:</span>");
        builder.OpenComponent<AntDesign.Input<string>>(12);
        builder.AddAttribute(13, "Placeholder", "请输入目录编码");
        builder.AddAttribute(14, "Style", "width: 160px;");
        builder.AddAttribute(15, "Value", vMedInsCode);
        builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vMedInsCode = v));
        // ValueExpression is passed along with Value and ValueChanged to name the field this input
        // edits.
        builder.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => vMedInsCode));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "search-field");
        builder.AddMarkupContent(20, "<span class=\"search-field-label\">商品编码:</span>");
        builder.OpenComponent<AntDesign.Input<string>>(21);
        builder.AddAttribute(22, "Placeholder", "请输入商品编码");
        builder.AddAttribute(23, "Style", "width: 160px;");
        builder.AddAttribute(24, "Value", vGoodCode);
        builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGoodCode = v));
        builder.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => vGoodCode));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<AntDesign.Button>(27);
        builder.AddAttribute(28, "Type", "primary");
        builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSearchClick)));
        // Loading reflects only the active tab, so the button spins just while that tab's query is
        // running.
        builder.AddAttribute(30, "Loading", CurrentLoading);
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(32);
        // Reset uses a synchronous Action. Because the callback is bound to this component, the
        // cleared filters and table show on the following render.
        builder.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnResetClick)));
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
        builder.CloseComponent();
    }

    private void RenderTables(RenderTreeBuilder builder)
    {
        // Exactly one table is rendered, for the active tab. Each column fragment receives a
        // row-model instance c and uses it only to build the field value, setter and expression
        // for AddColumn.
        if (ActiveTab == "stock")
        {
            RenderTable(builder, StockData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(StockData, StockPagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                // Counts and prices are right-aligned; columns without an align argument keep the
                // table's default alignment.
                AddColumn(b, c, "库存数量", 120, c.invCnt, v => c.invCnt = v, () => c.invCnt, BB.Alignment.Right);
                AddColumn(b, c, "数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "失效日期", 140, c.expyEnd, v => c.expyEnd = v, () => c.expyEnd);
                AddColumn(b, c, "库存日期", 140, c.invdate, v => c.invdate = v, () => c.invdate);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "供应商名称", 200, c.splerName, v => c.splerName = v, () => c.splerName);
                AddColumn(b, c, "最终交易价格", 120, c.finlTrnsPric, v => c.finlTrnsPric = v, () => c.finlTrnsPric, BB.Alignment.Right);
                // Align is passed as null so no alignment is set, and ValidFlagTemplate shows
                // valiFlag as a tag instead of raw text.
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3508>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        else if (ActiveTab == "stock-change")
        {
            RenderTable(builder, StockChangeData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(StockChangeData, StockChangePagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                // Stock-change rows add the change time and change type, and have no
                // inventory-date or final-price columns compared with the stock tab.
                AddColumn(b, c, "库存变更时间", 160, c.invChgTime, v => c.invChgTime = v, () => c.invChgTime);
                AddColumn(b, c, "库存变更类型", 120, c.invChgType, v => c.invChgType = v, () => c.invChgType);
                AddColumn(b, c, "库存数量", 120, c.invCnt, v => c.invCnt = v, () => c.invCnt, BB.Alignment.Right);
                AddColumn(b, c, "数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "失效日期", 140, c.expyEnd, v => c.expyEnd = v, () => c.expyEnd);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "供应商名称", 200, c.splerName, v => c.splerName = v, () => c.splerName);
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3509>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        else if (ActiveTab == "purchase")
        {
            RenderTable(builder, PurchaseData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(PurchaseData, PurchasePagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                AddColumn(b, c, "采购数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "最终交易价格", 120, c.finlTrnsPric, v => c.finlTrnsPric = v, () => c.finlTrnsPric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "失效日期", 140, c.expyEnd, v => c.expyEnd = v, () => c.expyEnd);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "供应商名称", 200, c.splerName, v => c.splerName = v, () => c.splerName);
                // Purchase rows add the purchase-return stock-in time, the returned quantity and
                // the creator's name.
                AddColumn(b, c, "采购退货入库时间", 160, c.purcRetnStoinTime, v => c.purcRetnStoinTime = v, () => c.purcRetnStoinTime);
                AddColumn(b, c, "采购退货数量", 120, c.purcRetnCnt, v => c.purcRetnCnt = v, () => c.purcRetnCnt, BB.Alignment.Right);
                AddColumn(b, c, "创建人姓名", 120, c.crterName, v => c.crterName = v, () => c.crterName);
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3510>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        else if (ActiveTab == "sales")
        {
            RenderTable(builder, SalesData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(SalesData, SalesPagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                // Sales rows carry the visit ID, person name and settlement ID, followed by the
                // sale quantity and price.
                AddColumn(b, c, "就诊ID", 160, c.mdtrtId, v => c.mdtrtId = v, () => c.mdtrtId);
                AddColumn(b, c, "人员姓名", 120, c.psnName, v => c.psnName = v, () => c.psnName);
                AddColumn(b, c, "结算ID", 180, c.setlId, v => c.setlId = v, () => c.setlId);
                AddColumn(b, c, "销售数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "销售退货时间", 160, c.selRetnTime, v => c.selRetnTime = v, () => c.selRetnTime);
                AddColumn(b, c, "销售退货数量", 120, c.selRetnCnt, v => c.selRetnCnt = v, () => c.selRetnCnt, BB.Alignment.Right);
                AddColumn(b, c, "机构产品销售流水号", 180, c.medinsProdSelNo, v => c.medinsProdSelNo = v, () => c.medinsProdSelNo);
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3511>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        else if (ActiveTab == "inbound-trace")
        {
            // Inbound-trace columns match the purchase tab without the expiry-date and creator
            // columns, over DtoOutput_3512 rows.
            RenderTable(builder, InboundTraceData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(InboundTraceData, InboundTracePagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                AddColumn(b, c, "入库数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "最终交易价格", 120, c.finlTrnsPric, v => c.finlTrnsPric = v, () => c.finlTrnsPric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "供应商名称", 200, c.splerName, v => c.splerName = v, () => c.splerName);
                AddColumn(b, c, "采购退货入库时间", 160, c.purcRetnStoinTime, v => c.purcRetnStoinTime = v, () => c.purcRetnStoinTime);
                AddColumn(b, c, "采购退货数量", 120, c.purcRetnCnt, v => c.purcRetnCnt = v, () => c.purcRetnCnt, BB.Alignment.Right);
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3512>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        else if (ActiveTab == "sales-trace")
        {
            // Uses the same column set as the sales tab, but over DtoOutput_3513 rows and with its
            // own pager for row numbering.
            RenderTable(builder, SalesTraceData, c => b =>
            {
                AddColumn(b, c, "序号", 60, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode, BB.Alignment.Center, IndexTemplate(SalesTraceData, SalesTracePagerInfo));
                AddColumn(b, c, "定点医药机构编码", 160, c.fixmedinsCode, v => c.fixmedinsCode = v, () => c.fixmedinsCode);
                AddColumn(b, c, "机构目录编码", 150, c.medinsListCodg, v => c.medinsListCodg = v, () => c.medinsListCodg);
                AddColumn(b, c, "医疗目录编码", 150, c.medListCodg, v => c.medListCodg = v, () => c.medListCodg);
                AddColumn(b, c, "机构目录名称", 200, c.medinsListName, v => c.medinsListName = v, () => c.medinsListName);
                AddColumn(b, c, "药品追溯码", 180, c.drugTracCodg, v => c.drugTracCodg = v, () => c.drugTracCodg);
                AddColumn(b, c, "就诊ID", 160, c.mdtrtId, v => c.mdtrtId = v, () => c.mdtrtId);
                AddColumn(b, c, "人员姓名", 120, c.psnName, v => c.psnName = v, () => c.psnName);
                AddColumn(b, c, "结算ID", 180, c.setlId, v => c.setlId = v, () => c.setlId);
                AddColumn(b, c, "销售数量", 100, c.cnt, v => c.cnt = v, () => c.cnt, BB.Alignment.Right);
                AddColumn(b, c, "单价", 100, c.pric, v => c.pric = v, () => c.pric, BB.Alignment.Right);
                AddColumn(b, c, "生产日期", 140, c.manuDate, v => c.manuDate = v, () => c.manuDate);
                AddColumn(b, c, "生产批号", 140, c.manuLotnum, v => c.manuLotnum = v, () => c.manuLotnum);
                AddColumn(b, c, "生产企业名称", 200, c.prodentpName, v => c.prodentpName = v, () => c.prodentpName);
                AddColumn(b, c, "批准文号", 160, c.aprvno, v => c.aprvno = v, () => c.aprvno);
                AddColumn(b, c, "销售退货时间", 160, c.selRetnTime, v => c.selRetnTime = v, () => c.selRetnTime);
                AddColumn(b, c, "销售退货数量", 120, c.selRetnCnt, v => c.selRetnCnt = v, () => c.selRetnCnt, BB.Alignment.Right);
                AddColumn(b, c, "机构产品销售流水号", 180, c.medinsProdSelNo, v => c.medinsProdSelNo = v, () => c.medinsProdSelNo);
                AddColumn(b, c, "有效标志", 100, c.valiFlag, v => c.valiFlag = v, () => c.valiFlag, null, ValidFlagTemplate<DtoOutput_3513>(r => r.valiFlag));
                AddColumn(b, c, "更新时间", 160, c.updtTime, v => c.updtTime = v, () => c.updtTime);
            });
        }
        // The overlay is added after the table while the active tab's query runs, so it covers
        // whatever rows were shown before.
        if (CurrentLoading)
        {
            builder.AddMarkupContent(1, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    private void RenderPagination(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Erp.Windows.Service.Shared.ListPagePagination>(0);
        // TotalCount is cast to int because that is the type passed to the pagination component
        // here.
        builder.AddAttribute(1, "Total", (int)CurrentPagerInfo.TotalCount);
        // ReloadCurrent reads PageIndex and PageSize from the tab's pager, so it relies on
        // PageIndexChanged and PageSizeChanged having stored the new values first.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(ReloadCurrent)));
        builder.AddAttribute(3, "PageIndex", CurrentPagerInfo.PageIndex);
        // These setters resolve CurrentPagerInfo when the event fires, so they update whichever
        // tab is active at that moment.
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => CurrentPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", CurrentPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => CurrentPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The table's own paging, toolbar, search and buttons are turned off because paging is done
    /// through the query parameters and ListPagePagination. Rows use virtual scrolling at a fixed
    /// height of 600.
    /// </summary>
    private void RenderTable<TItem>(RenderTreeBuilder builder, List<TItem> items, RenderFragment<TItem> columns) where TItem : class, new()
    {
        builder.OpenRegion(0);
        builder.OpenComponent<BB.Table<TItem>>(1);
        // The list is passed as it is. Each Load method assigns a new list instead of changing
        // this one, and the table receives the new instance on the next render.
        builder.AddAttribute(2, "Items", (IEnumerable<TItem>)items);
        builder.AddAttribute(3, "IsBordered", true);
        builder.AddAttribute(4, "ShowEmpty", true);
        builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(6, "IsMultipleSelect", false);
        builder.AddAttribute(7, "ShowToolbar", false);
        builder.AddAttribute(8, "ShowSearch", false);
        builder.AddAttribute(9, "ShowExtendButtons", false);
        builder.AddAttribute(10, "ShowDefaultButtons", false);
        builder.AddAttribute(11, "IsPagination", false);
        builder.AddAttribute(12, "ClickToSelect", true);
        builder.AddAttribute(13, "ScrollMode", BB.ScrollMode.Virtual);
        builder.AddAttribute(14, "Height", (int?)600);
        builder.AddAttribute(15, "TableColumns", columns);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// value, setter and expression must all come from the same property of the context row,
    /// because Field, FieldChanged and FieldExpression describe one bound field.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder builder, TItem context, string text, int width, TType value, Action<TType> setter, Expression<Func<TType>> expression,
        BB.Alignment? align = null, RenderFragment<BB.TableColumnContext<TItem, TType>> template = null) where TItem : class, new()
    {
        builder.OpenRegion(0);
        builder.OpenComponent<BB.TableColumn<TItem, TType>>(1);
        builder.AddAttribute(2, "Text", text);
        builder.AddAttribute(3, "Width", (int?)width);
        // Align and Template are added only when supplied, so omitted arguments leave the column's
        // own defaults in place instead of sending null.
        if (align.HasValue) builder.AddAttribute(4, "Align", align.Value);
        builder.AddAttribute(5, "Field", value);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(7, "FieldExpression", expression);
        if (template != null) builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Numbers rows across pages: the row's position in the current list, plus 1, plus the rows on
    /// earlier pages. On page 3 with PageSize 20, the fifth row (index 4) shows 4 + 1 + 40 = 45.
    /// </summary>
    private static RenderFragment<BB.TableColumnContext<TItem, string>> IndexTemplate<TItem>(List<TItem> data, PagerInfo pager) where TItem : class, new() =>
        item => b => b.AddContent(0, data.IndexOf(item.Row) + 1 + (pager.PageIndex - 1) * pager.PageSize);

    private static RenderFragment<BB.TableColumnContext<TItem, string>> ValidFlagTemplate<TItem>(Func<TItem, string> flag) where TItem : class, new() =>
        item => b =>
        {
            // Only the exact string "1" counts as valid and gets a green 有效 tag; any other value,
            // including null or empty, shows a default-coloured 无效 tag.
            var valid = flag(item.Row) == "1";
            b.OpenComponent<AntDesign.Tag>(0);
            b.AddAttribute(1, "Color", valid ? "green" : "default");
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, valid ? "有效" : "无效")));
            b.CloseComponent();
        };
}
