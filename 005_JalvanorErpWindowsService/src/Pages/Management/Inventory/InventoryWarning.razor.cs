/*
 * Shows inventory warnings for the tab keys out, low, expired, near-expire, stock-max and
 * stock-min, with a count per key and a paged list for the active tab. The counts are fetched once
 * on init. After that, each tab switch, search, reset or page change calls BindingDataSource,
 * which sends the active tab, its filter set and the shared pager to
 * InventoryApiDal.GetWarningList. That method then converts the returned payload into one of three
 * row models, chosen by tab. Export sends the same query again without paging, writes an xlsx file
 * to the temp folder and streams it to the browser.
 */
using AntDesign;
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

[Route("/management/inventory/warning")]
public partial class InventoryWarning : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private InventoryApiDal InventoryApiDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private DownloadService Download { get; set; } = null!;

    private bool vMultiSelect = false;
    private List<WarningExpireItem> SelectedExpireRows = [];
    private List<WarningStockItem> SelectedStockRows = [];
    private List<WarningBatchStockItem> SelectedBatchRows = [];
    private BootstrapBlazor.Components.Table<WarningExpireItem>? UcExpireTable;
    private BootstrapBlazor.Components.Table<WarningStockItem>? UcStockTable;
    private BootstrapBlazor.Components.Table<WarningBatchStockItem>? UcBatchTable;

    /// <summary>
    /// Key of the current tab. It starts as "expired", so the first load lists expired batches. In
    /// BindingDataSource and the export, any key not named in the branches falls into the
    /// stock-level branch.
    /// </summary>
    private string ActiveTab = "expired";
    /// <summary>
    /// Replaced as a whole by LoadCounts. If the first load fails, every counter stays at zero.
    /// </summary>
    private WarningCountState WarningCounts = new();

    private class WarningCountState
    {
        public int Out { get; set; }
        public int Low { get; set; }
        public int StockMin { get; set; }
        public int StockMax { get; set; }
        public int Expired { get; set; }
        public int NearExpire { get; set; }
    }

    /// <summary>
    /// One pager is shared by every tab. SwitchTab, OnSearchClick and OnResetClick set PageIndex
    /// back to 1. TotalCount holds the total from the last successful fetch.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    // Filter params per tab
    private string vGoodName = "";
    private string vBatchNo = "";
    private string vFactory = "";
    /// <summary>
    /// Month window sent with every list request and export, whichever tab is active. OnResetClick
    /// restores it to 3 only on the near-expire tab.
    /// </summary>
    private int vMonthDiff = 3;

    /// <summary>
    /// Filters for the stock-max and stock-min tabs, kept apart from the fields above so each tab
    /// group keeps its own inputs across tab switches.
    /// </summary>
    private string vStockGoodName = "";
    private string vStockAprvno = "";
    private string vStockFactory = "";

    /// <summary>
    /// One list per row model. A fetch refreshes only the list for the active tab, so the other
    /// lists keep whatever an earlier tab filled in.
    /// </summary>
    private List<WarningExpireItem> ExpireData = [];
    private List<WarningStockItem> StockData = [];
    private List<WarningBatchStockItem> BatchData = [];

    /// <summary>
    /// True while BindingDataSource runs. The finally block clears it even when the fetch throws.
    /// </summary>
    private bool Loading = false;

    protected override async Task OnInitializedAsync()
    {
        // Counts load first, then the list. No shown method reloads the counts after this.
        await LoadCounts();
        await BindingDataSource();
    }

    private async Task SwitchTab(string tab)
    {
        // Clicking the tab that is already active does not fetch again.
        if (ActiveTab == tab) return;
        ActiveTab = tab;
        // Page 1 is used because the new tab's total may be smaller than the old page index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task LoadCounts()
    {
        try
        {
            // GetWarningCounts returns a six-element tuple. It runs through Task.Run on a
            // thread-pool thread and is unpacked into the six counters.
            var (Out, Low, StockMin, StockMax, Expired, NearExpire) =
                await Task.Run(() => InventoryApiDal.GetWarningCounts());
            WarningCounts = new WarningCountState
            {
                Out = Out,
                Low = Low,
                StockMin = StockMin,
                StockMax = StockMax,
                Expired = Expired,
                NearExpire = NearExpire
            };
        }
        catch (Exception ex)
        {
            // On failure the counters keep their previous values, and only the message is shown.
            await Message.Error($"加载预警统计失败: {ex.Message}");
        }
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // Stock-level tabs take the name and factory from the vStock fields, and all other
            // tabs from the general fields. The batch number and approval number are passed for
            // every tab.
            string gName = (ActiveTab == "stock-max" || ActiveTab == "stock-min") ? vStockGoodName : vGoodName;
            string fact = (ActiveTab == "stock-max" || ActiveTab == "stock-min") ? vStockFactory : vFactory;
            string batch = vBatchNo;
            string aprvno = vStockAprvno;

            // Item1 of the result is the total row count for the pager, and Item2 is the row
            // payload for this page.
            var result = await Task.Run(() => InventoryApiDal.GetWarningList(
                ActiveTab, gName, fact, batch, aprvno,
                vMonthDiff, vPagerInfo.PageIndex, vPagerInfo.PageSize));

            // Case-insensitive matching lets payload keys bind to the row properties whatever
            // their casing, for example goodCode to GoodCode.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            if (ActiveTab == "expired" || ActiveTab == "near-expire")
            {
                // Serializing Item2 and reading it back turns the payload, whatever its runtime
                // shape, into typed rows. A null result becomes an empty list.
                ExpireData = JsonSerializer.Deserialize<List<WarningExpireItem>>(
                    JsonSerializer.Serialize(result.Item2), opts) ?? [];
            }
            else if (ActiveTab == "out" || ActiveTab == "low")
            {
                BatchData = JsonSerializer.Deserialize<List<WarningBatchStockItem>>(
                    JsonSerializer.Serialize(result.Item2), opts) ?? [];
            }
            else
            {
                // Reached for stock-max, stock-min and any other key.
                StockData = JsonSerializer.Deserialize<List<WarningStockItem>>(
                    JsonSerializer.Serialize(result.Item2), opts) ?? [];
            }

            // Set only after the rows were converted. On an exception the previous total stays.
            vPagerInfo.TotalCount = result.Item1;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载预警数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // New filters can shrink the result, so the search starts again at page 1.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Clears only the filter set of the active tab group. The other group's filters stay as
        // they were.
        if (ActiveTab == "stock-max" || ActiveTab == "stock-min")
        {
            vStockGoodName = "";
            vStockAprvno = "";
            vStockFactory = "";
        }
        else
        {
            vGoodName = "";
            vBatchNo = "";
            vFactory = "";
            // On the expired, out and low tabs, vMonthDiff keeps its current value.
            if (ActiveTab == "near-expire")
                vMonthDiff = 3;
        }
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnExportClick()
    {
        try
        {
            string gName = (ActiveTab == "stock-max" || ActiveTab == "stock-min") ? vStockGoodName : vGoodName;
            string fact = (ActiveTab == "stock-max" || ActiveTab == "stock-min") ? vStockFactory : vFactory;

            // Sends the same filters as BindingDataSource but asks for page 1 with a page size of
            // 999999, so all matching rows up to that count come back in one call.
            var exportResult = await Task.Run(() => InventoryApiDal.GetWarningList(
                ActiveTab, gName, fact, vBatchNo, vStockAprvno,
                vMonthDiff, 1, 999999));

            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // The file is built on a thread-pool thread, and the worker returns the path it wrote.
            var exportPath = await Task.Run(() =>
            {
                // The default label covers stock-min and any key not listed.
                string tabName = ActiveTab switch
                {
                    "out" => "缺货",
                    "low" => "低库存批次",
                    "expired" => "过期商品",
                    "near-expire" => "近效期商品",
                    "stock-max" => "库存超限",
                    _ => "库存不足"
                };
                // The name carries a timestamp down to the second, so two exports of one tab
                // within the same second share a path.
                string filePath = Path.Combine(Path.GetTempPath(),
                    $"预警_{tabName}_{DateTime.Now:yyyyMMddHHmmss}.xlsx");

                if (ActiveTab == "expired" || ActiveTab == "near-expire")
                {
                    var items = JsonSerializer.Deserialize<List<WarningExpireItem>>(
                        JsonSerializer.Serialize(exportResult.Item2), opts) ?? [];
                    // Each anonymous-type member name becomes a header cell in ExportToExcel, so
                    // this list sets the export's column names and their order.
                    var rows = items.Select(x => new
                    {
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        批号 = x.BatchNo,
                        生产日期 = FormatDate(x.MftDate),
                        有效期至 = FormatDate(x.UsefulDate),
                        距今天数 = x.DaysToExpire,
                        生产厂家 = x.Factory,
                        包装规格 = x.PackageSpec,
                        库存 = x.StockQuantity,
                        单位 = x.GoodsUnit,
                        售价 = x.SalePrice,
                        成本 = x.CostPrice,
                        拆零 = x.IsChaiLing ? "是" : "否"
                    }).ToList();
                    ExportToExcel(rows, filePath);
                }
                else if (ActiveTab == "out" || ActiveTab == "low")
                {
                    var items = JsonSerializer.Deserialize<List<WarningBatchStockItem>>(
                        JsonSerializer.Serialize(exportResult.Item2), opts) ?? [];
                    var rows = items.Select(x => new
                    {
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        批号 = x.BatchNo,
                        生产日期 = FormatDate(x.MftDate),
                        有效期 = FormatDate(x.UsefulDate),
                        生产厂家 = x.Factory,
                        包装规格 = x.PackageSpec,
                        当前库存 = x.StockQuantity,
                        预警阈值 = x.WarningStockQuantity,
                        单位 = x.GoodsUnit,
                        售价 = x.SalePrice,
                        成本 = x.CostPrice,
                        拆零 = x.IsChaiLing ? "是" : "否"
                    }).ToList();
                    ExportToExcel(rows, filePath);
                }
                else
                {
                    var items = JsonSerializer.Deserialize<List<WarningStockItem>>(
                        JsonSerializer.Serialize(exportResult.Item2), opts) ?? [];
                    // For stock-level tabs OverStock and ShortageQty are exported as the API sent
                    // them. Nothing here computes them from the limits.
                    var rows = items.Select(x => new
                    {
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        商品分类 = x.GoodTypeName,
                        批准文号 = x.Aprvno,
                        包装规格 = x.PackageSpec,
                        生产厂家 = x.Factory,
                        单位 = x.Unit,
                        当前库存 = x.StockQuantity,
                        上限 = x.MaxStockQuantity,
                        下限 = x.MinStockQuantity,
                        超出 = x.OverStock,
                        缺口 = x.ShortageQty,
                        零售价 = x.SalePrice,
                        最近进价 = x.LastBuyinPrice,
                        药品种类 = x.Holder
                    }).ToList();
                    ExportToExcel(rows, filePath);
                }
                return filePath;
            });
            // The stream is opened only after the worker has finished writing the file, and it is
            // disposed once the download call returns.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }
            // Success is shown only after the file was written and sent to the browser; any error
            // in the worker or the download lands in the catch.
            await Message.Success("导出成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"导出失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Uses reflection. Row 1 gets the property names of T as headers, in the order GetProperties
    /// returns them, and data starts at row 2. With 3 properties and 2 items, A1:C1 hold the
    /// headers and A2:C3 the values. Each value is written as its ToString text, so numbers and
    /// prices land in the sheet as text.
    /// </summary>
    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Sheet1");
        var properties = typeof(T).GetProperties();
        for (int i = 0; i < properties.Length; i++)
        {
            worksheet.Cell(1, i + 1).Value = properties[i].Name;
        }
        for (int row = 0; row < data.Count; row++)
        {
            for (int col = 0; col < properties.Length; col++)
            {
                var value = properties[col].GetValue(data[row]);
                worksheet.Cell(row + 2, col + 1).Value = value?.ToString();
            }
        }
        workbook.SaveAs(filePath);
    }

    private string FormatDate(DateTime? d)
    {
        // Null and DateTime.MinValue both show as "-". Any other date is formatted as
        // year-month-day with no time part.
        if (d == null || d <= DateTime.MinValue)
            return "-";
        return d.Value.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Row count of the list that the active tab fills, using the same tab grouping as
    /// BindingDataSource.
    /// </summary>
    private int GetCurrentDataCount() =>
        ActiveTab switch
        {
            "expired" or "near-expire" => ExpireData.Count,
            "out" or "low" => BatchData.Count,
            _ => StockData.Count,
        };

    /// <summary>
    /// The default text covers stock-min and any unlisted key.
    /// </summary>
    private string GetEmptyText() =>
        ActiveTab switch
        {
            "out" => "暂无缺货批次",
            "low" => "暂无低库存批次",
            "expired" => "暂无过期商品",
            "near-expire" => "暂无近效期商品",
            "stock-max" => "暂无库存超限商品",
            _ => "暂无库存不足商品",
        };

    /// <summary>
    /// Hint shown with the empty text. Its default also covers stock-min.
    /// </summary>
    private string GetEmptyHint() =>
        ActiveTab switch
        {
            "out" => "所有商品批次均有库存",
            "low" => "所有批次库存均高于预警阈值",
            "expired" => "所有商品均在有效期内",
            "near-expire" => "调整有效期阈值或更换商品",
            "stock-max" => "所有商品库存均在上限以内",
            _ => "所有商品库存均高于下限",
        };

    private Task OnPrint() => Task.CompletedTask;

    private void OnQuickGenerateDestroyClick()
    {
        // Only available for expired/near-expire tabs
        if (ActiveTab != "expired" && ActiveTab != "near-expire")
            return;

        // Build query string for navigation
        var queryParams = new Dictionary<string, string?>()
        {
            ["fromWarning"] = ActiveTab,
            ["monthDiff"] = vMonthDiff.ToString(),
            ["goodName"] = vGoodName ?? "",
            ["batchNo"] = vBatchNo ?? "",
            ["factory"] = vFactory ?? ""
        };

        // AddQueryString URL-encodes each value and appends it to the destroy edit route. The
        // filters here are the expiry ones, not the vStock fields.
        var url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString("/management/inventory/destroy/edit", queryParams);
        // With forceLoad false the app navigates inside the running client. With replace false a
        // history entry is added, so Back returns to this page.
        Navigation.NavigateTo(url, forceLoad: false, replace: false);
    }

    // Row models
    private class WarningExpireItem
    {
        /// <summary>
        /// Row properties are filled by name from the payload keys, matched without regard to case.
        /// A key with no matching property is ignored, and its property keeps its default.
        /// </summary>
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public DateTime? MftDate { get; set; }
        public DateTime? UsefulDate { get; set; }
        public decimal StockQuantity { get; set; }
        public bool IsChaiLing { get; set; }
        public decimal SalePrice { get; set; }
        /// <summary>
        /// ChaiLingSalePrice is read into the row but is not among the exported columns.
        /// </summary>
        public decimal ChaiLingSalePrice { get; set; }
        public decimal CostPrice { get; set; }
        public int DaysToExpire { get; set; }
        public string Factory { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string GoodsUnit { get; set; } = "";
    }

    /// <summary>
    /// Row model for stock-max, stock-min and any other tab that reaches the default branch.
    /// </summary>
    private class WarningStockItem
    {
        public string GoodTypeName { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string Aprvno { get; set; } = "";
        public string Factory { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string Dosform { get; set; } = "";
        public string Unit { get; set; } = "";
        public decimal SalePrice { get; set; }
        public decimal StockQuantity { get; set; }
        public decimal ChaiLingStockQuantity { get; set; }
        public decimal MaxStockQuantity { get; set; }
        public decimal MinStockQuantity { get; set; }
        public decimal OverStock { get; set; }
        public decimal ShortageQty { get; set; }
        public decimal LastBuyinPrice { get; set; }
        public string Holder { get; set; } = "";
    }

    /// <summary>
    /// Row model for the out and low tabs. WarningStockQuantity is exported as the threshold column
    /// next to the current stock.
    /// </summary>
    private class WarningBatchStockItem
    {
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public DateTime? MftDate { get; set; }
        public DateTime? UsefulDate { get; set; }
        public decimal StockQuantity { get; set; }
        public decimal WarningStockQuantity { get; set; }
        public string Factory { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string GoodsUnit { get; set; } = "";
        public bool IsChaiLing { get; set; }
        public decimal SalePrice { get; set; }
        public decimal ChaiLingSalePrice { get; set; }
        public decimal CostPrice { get; set; }
    }
}
