/*
 * Code-behind for a Blazor page that shows one data-import batch. It loads the batch summary and
 * all of its row records once at initialisation, then does status filtering and paging in memory.
 * AllRows holds every record, ApplyFilter derives TableData from it, and PagedTableData slices
 * TableData by PageIndex and PageSize. Dynamic columns come from the keys of each row's raw JSON.
 * Failed rows can be exported to an Excel workbook built with ClosedXML, which the browser
 * downloads through a script-built data URL.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort;

public partial class DataPortHistoryDetailPage
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private DataImportService ImportService { get; set; } = default!;

    /// <summary>
    /// Identifies the batch for both service calls in Load.
    /// </summary>
    [Parameter] public string BatchId { get; set; } = string.Empty;

    private DataImportBatchSummaryDto? Summary;
    // 全量行（未筛选）
    private List<DataImportRecordDto> AllRows = new();
    // 当前表格显示的行（按 StatusFilter 筛选后）
    private List<DataImportRecordDto> TableData = new();
    private string StatusFilter = "All";
    private List<string> AllRawColumns = new();
    private int PageIndex = 1;
    private int PageSize = 20;

    // 限制每页只能选 20/30/50/100（业务侧约定）
    private static readonly int[] PageSizeOptions = { 20, 30, 50, 100 };

    /// <summary>
    /// Ceiling division with a floor of one page, e.g. 45 rows at 20 per page gives ceil(2.25) = 3,
    /// and an empty table still reports 1 page.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling((double)TableData.Count / PageSize));

    /// <summary>
    /// PageIndex is 1-based, e.g. page 3 at size 20 skips 40 rows and takes up to 20.
    /// </summary>
    private IEnumerable<DataImportRecordDto> PagedTableData =>
        TableData.Skip((PageIndex - 1) * PageSize).Take(PageSize);

    private void OnFirstPage() => PageIndex = 1;
    private void OnPrevPage() { if (PageIndex > 1) PageIndex--; }
    private void OnNextPage() { if (PageIndex < TotalPages) PageIndex++; }
    private void OnLastPage() => PageIndex = TotalPages;
    /// <summary>
    /// Resets to page 1 because the old index could exceed the new page count.
    /// </summary>
    private void OnPageSizeChange(int size) { PageSize = size; PageIndex = 1; }

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        try
        {
            // The summary is fetched before the rows, so if the row call throws, Summary can
            // already be set while the old rows stay.
            Summary = await ImportService.GetBatchSummaryAsync(BatchId);
            AllRows = await ImportService.GetBatchRowsAsync(BatchId, null);
            ComputeAllRawColumns();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败：" + ex.Message);
        }
    }

    /// <summary>
    /// 从全量行里解析 rawDataJson 的所有 key（用所有行而非当前筛选的行 —— 切状态筛选时
    /// 动态列集合应该保持稳定，否则视觉跳变体验差）。
    /// </summary>
    private void ComputeAllRawColumns()
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var list = new List<string>();
        foreach (var r in AllRows)
        {
            var dict = SafeDeserialize(r.RawDataJson);
            foreach (var k in dict.Keys)
            {
                if (seen.Add(k)) list.Add(k);
            }
        }
        AllRawColumns = list;
    }

    private void ApplyFilter()
    {
        // For "All", TableData is the same list instance as AllRows, not a copy.
        TableData = StatusFilter == "All"
            ? AllRows
            : AllRows.Where(r => r.Status == StatusFilter).ToList();
        // A new filter can shrink the row count, so paging restarts at the first page.
        PageIndex = 1;
    }

    private void OnStatusFilterChange(string key)
    {
        StatusFilter = key;
        ApplyFilter();
    }

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/data-port/history");
    }

    private async Task OnDownloadFailedRowsClick()
    {
        try
        {
            // Reads from AllRows, so the export ignores the current status filter.
            var failed = AllRows.Where(r => r.Status == "Failed").ToList();
            if (failed.Count == 0)
            {
                await Message.Info("没有失败行");
                return;
            }
            // 动态列取自失败行原始数据中出现的全部 key
            var allKeysInFailed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var testData = new List<(int rowIdx, Dictionary<string, string> raw, string err, string errType)>();
            foreach (var r in failed)
            {
                var dict = SafeDeserialize(r.RawDataJson);
                foreach (var k in dict.Keys) allKeysInFailed.Add(k);
                // Null error fields become empty strings so the cells are written as blank text.
                testData.Add((r.RowIndex, dict, r.ErrorMessage ?? "", r.ErrorType ?? ""));
            }
            var dynamicCols = allKeysInFailed.ToList();

            using var ms = new MemoryStream();
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("失败行");
                ws.Cell(1, 1).Value = "Excel行号";
                ws.Cell(1, 2).Value = "错误类型";
                ws.Cell(1, 3).Value = "错误信息";
                // Three fixed columns come first, so dynamic key i lands in column 4 + i.
                for (int i = 0; i < dynamicCols.Count; i++)
                    ws.Cell(1, 4 + i).Value = dynamicCols[i];
                ws.Row(1).Style.Font.Bold = true;
                ws.Row(1).Style.Fill.BackgroundColor = XLColor.FromArgb(255, 230, 230);

                int row = 2;
                foreach (var (rowIdx, raw, err, errType) in testData)
                {
                    ws.Cell(row, 1).Value = rowIdx;
                    ws.Cell(row, 2).Value = errType;
                    ws.Cell(row, 3).Value = err;
                    for (int i = 0; i < dynamicCols.Count; i++)
                    {
                        var col = dynamicCols[i];
                        // Rows missing a key leave that cell empty instead of writing a
                        // placeholder.
                        if (raw.TryGetValue(col, out var val))
                            ws.Cell(row, 4 + i).Value = val;
                    }
                    row++;
                }
                wb.SaveAs(ms);
            }
            var bytes = ms.ToArray();
            // If Summary is null here, the null dereference is caught below and shown as a
            // download error.
            var fileName = $"导入失败行-{Summary!.FileName}-{DateTime.Now:yyyyMMdd-HHmmss}.xlsx";
            var b64 = Convert.ToBase64String(bytes);
            // The file name is escaped for the single-quoted script literal, and the whole
            // workbook travels inside the href as base64.
            var js = $"(function(){{var a=document.createElement('a');a.href='data:application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;base64,{b64}';a.download='{System.Web.HttpUtility.JavaScriptStringEncode(fileName)}';a.click();}})()";
            await JS.InvokeVoidAsync("eval", js);
            await Message.Success($"已下载 {failed.Count} 条失败行");
        }
        catch (Exception ex)
        {
            await Message.Error("下载失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Blank input, a JSON null, or any parse error all yield an empty dictionary, so such a row
    /// adds no columns and no cell values.
    /// </summary>
    private static Dictionary<string, string> SafeDeserialize(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, string>();
        try
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json)
                   ?? new Dictionary<string, string>();
        }
        catch
        {
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Values outside the three known strategies are shown as they are.
    /// </summary>
    private static string StrategyText(string s) => s switch
    {
        "Skip" => "跳过",
        "Overwrite" => "覆盖",
        "AbortAll" => "整批中止",
        _ => s
    };

    /// <summary>
    /// Re-serialises with indentation, and on a parse error returns the input unchanged so the raw
    /// text is still shown.
    /// </summary>
    private static string PrettyJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return string.Empty;
        try
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                Newtonsoft.Json.JsonConvert.DeserializeObject(json),
                Newtonsoft.Json.Formatting.Indented);
        }
        catch
        {
            return json;
        }
    }

    private List<(string Key, string Label, int Count, string Color)> StatusTabs()
    {
        // Without a loaded summary there are no counts, so no tabs are produced.
        if (Summary == null) return new();
        // The keys match the Status values that ApplyFilter compares, with "All" as the unfiltered
        // case.
        return new List<(string, string, int, string)>
        {
            ("All", "全部", Summary.TotalCount, "#1890ff"),
            ("Success", "新增成功", Summary.SuccessCount, "#52c41a"),
            ("Overwritten", "覆盖更新", Summary.OverwriteCount, "#1890ff"),
            ("Skipped", "已跳过", Summary.SkippedCount, "#8c8c8c"),
            ("Failed", "失败", Summary.FailedCount, "#f5222d"),
        };
    }
}
