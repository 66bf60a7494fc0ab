/*
 * Renders a generic export drawer and turns its choices into a downloaded file. The parent passes
 * the current page rows, optional selected rows, field metadata and an optional loader for all
 * data. The user's scope, format and field set live in private state. On export, the scope picks
 * the rows, and DataExportService turns the rows and chosen fields into bytes. A data-URL anchor
 * built through JS interop then downloads the bytes.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared.DataPort;

/// <summary>
/// 导出抽屉：字段多选 + （current/selected/all）范围 + 格式（xlsx/csv）
/// </summary>
public partial class DataPortExportDrawer<TItem> where TItem : class
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private DataExportService ExportService { get; set; } = default!;

    // ========== 参数 ==========

    /// <summary>抽屉可见性</summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>抽屉可见性变化回调</summary>
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>抽屉标题</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>导出文件名前缀</summary>
    [Parameter] public string FileNameBase { get; set; } = "导出数据";

    /// <summary>当前页数据（由父组件传入）</summary>
    [Parameter] public List<TItem> CurrentData { get; set; } = new();

    /// <summary>选中元素数据（可选）</summary>
    [Parameter] public List<TItem>? SelectedRows { get; set; }

    /// <summary>字段元数据</summary>
    [Parameter] public List<ImportFieldMeta> Fields { get; set; } = new();

    /// <summary>获取完整数据的加载委托（用作全部导出）</summary>
    [Parameter] public Func<Task<List<TItem>>>? AllDataLoader { get; set; }

    // ========== 状态 ==========

    private string Scope = "current"; // current/selected/all
    /// <summary>
    /// Only the exact value "csv" picks CSV; any other value goes down the Excel branch.
    /// </summary>
    private string Format = "xlsx";
    /// <summary>
    /// Holds FieldName values. Show and OnParametersSet refill it with every field only while it is
    /// empty.
    /// </summary>
    private HashSet<string> SelectedFields = new();
    private bool Exporting;

    private int CurrentDataCount => CurrentData?.Count ?? 0;

    /// <summary>显示抽屉（由 Grid 调用）</summary>
    public void Show()
    {
        // Sets Visible directly without raising VisibleChanged, so a parent binding is not told
        // about the open.
        Visible = true;
        // 默认全选
        if (SelectedFields.Count == 0 && Fields.Count > 0)
            SelectedFields = new HashSet<string>(Fields.Select(f => f.FieldName));
        StateHasChanged();
    }

    /// <summary>参数变化时也同步</summary>
    protected override void OnParametersSet()
    {
        // Because it refills only an empty set, a partial selection survives parameter updates,
        // but an emptied set comes back as all fields.
        if (SelectedFields.Count == 0 && Fields.Count > 0)
            SelectedFields = new HashSet<string>(Fields.Select(f => f.FieldName));
    }

    private async Task OnDrawerClose()
    {
        Visible = false;
        await VisibleChanged.InvokeAsync(false);
    }

    private void OnSelectAllClick()
    {
        SelectedFields = new HashSet<string>(Fields.Select(f => f.FieldName));
    }

    private void OnSelectNoneClick()
    {
        SelectedFields = new HashSet<string>();
    }

    private void OnSelectRequiredClick()
    {
        // Keeps fields flagged as required or as a business key, or both.
        SelectedFields = new HashSet<string>(Fields.Where(f => f.IsRequired || f.IsBusinessKey).Select(f => f.FieldName));
    }

    private void OnFieldToggle(string fieldName, bool checkedValue)
    {
        if (checkedValue) SelectedFields.Add(fieldName);
        else SelectedFields.Remove(fieldName);
    }

    private async Task OnExportClick()
    {
        // Stops before any data is loaded.
        if (SelectedFields.Count == 0)
        {
            await Message.Warning("至少选择一个字段");
            return;
        }

        // Renders the busy state before the awaits below run.
        Exporting = true;
        StateHasChanged();

        try
        {
            // 1. 收集导出数据
            List<TItem> dataToExport;
            switch (Scope)
            {
                case "selected":
                    // A null SelectedRows becomes an empty list, which the count check below
                    // reports as no data.
                    dataToExport = SelectedRows ?? new List<TItem>();
                    break;
                case "all":
                    // Returning here, like the other early returns in the try, still runs the
                    // finally block that clears Exporting.
                    if (AllDataLoader == null)
                    {
                        await Message.Error("当前列表页不支持导出全部数据");
                        return;
                    }
                    dataToExport = await AllDataLoader();
                    break;
                case "current":
                default:
                    // Any unrecognised Scope value falls back to the current page rows.
                    dataToExport = CurrentData;
                    break;
            }

            // The drawer stays open so the user can change scope.
            if (dataToExport.Count == 0)
            {
                await Message.Warning("没有可导出的数据");
                return;
            }

            // 2. 导出字节流
            byte[] bytes;
            string filename;
            if (Format == "csv")
            {
                bytes = ExportService.ExportToCsv(dataToExport, Fields, SelectedFields);
                // The name is the base, the local date as eight digits, then the local time as six
                // digits, joined by dashes.
                filename = $"{FileNameBase}-{DateTime.Now:yyyyMMdd-HHmmss}.csv";
            }
            else
            {
                bytes = ExportService.ExportToExcel(FileNameBase, dataToExport, Fields, SelectedFields);
                filename = $"{FileNameBase}-{DateTime.Now:yyyyMMdd-HHmmss}.xlsx";
            }

            // 3. 触发下载
            var base64 = Convert.ToBase64String(bytes);
            var mimeType = Format == "csv"
                ? "text/csv;charset=utf-8"
                : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // JSON serialisation turns the name into a quoted, escaped string literal that can be
            // placed directly in the script.
            var filenameLiteral = System.Text.Json.JsonSerializer.Serialize(filename);
            // Creates an anchor with a data URL and a download attribute, then clicks it to start
            // the browser download.
            var script = $@"(function(){{var a=document.createElement('a');a.href='data:{mimeType};base64,{base64}';a.download={filenameLiteral};a.click();}})()";
            await JS.InvokeVoidAsync("eval", script);

            // The count is the number of rows exported, not the number of fields.
            await Message.Success($"导出 {dataToExport.Count} 条记录");

            // 关闭抽屉
            await OnDrawerClose();
        }
        catch (Exception ex)
        {
            // On failure the drawer stays open and only the exception message is shown.
            await Message.Error("导出失败：" + ex.Message);
        }
        finally
        {
            Exporting = false;
            StateHasChanged();
        }
    }
}
