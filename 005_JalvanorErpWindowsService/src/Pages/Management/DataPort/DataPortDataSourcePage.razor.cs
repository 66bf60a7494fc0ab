/*
 * Holds the page's state and behaviour: injected services, the search keyword, the loaded rows, a
 * loading flag and the handlers that the render tree wires to inputs, links and the edit modal.
 * Search, reset, a completed test, a successful delete and a modal save each end by calling
 * LoadAsync, which fetches the whole list again from DsManager.
 */
using AntDesign;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort;

public partial class DataPortDataSourcePage
{
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    [Inject]
    private DataSourceManagerService DsManager { get; set; } = default!;

    private string vKeyword = string.Empty;
    private List<DataImportDataSourceDto> TableData = new();
    private bool Loading;

    /// <summary>
    /// Set by the reference capture in BuildRenderTree and null until then.
    /// </summary>
    private DataSourceEditModal? UcEditModal;

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        Loading = true;
        try
        {
            // A blank or whitespace keyword is passed as null rather than as text; if the call
            // throws, TableData keeps its previous rows and only an error message is shown.
            var list = await DsManager.GetListAsync(string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword);
            TableData = list;
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据源失败：" + ex.Message);
        }
        finally
        {
            // Reset in finally so the search button leaves its loading state even when the fetch
            // throws.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        await LoadAsync();
    }

    private async Task OnResetClick()
    {
        vKeyword = string.Empty;
        await LoadAsync();
    }

    private async Task OnNewClick()
    {
        if (UcEditModal == null) return;
        await UcEditModal.OpenForNewAsync();
    }

    private async Task OnEditClick(DataImportDataSourceDto row)
    {
        if (UcEditModal == null) return;
        await UcEditModal.OpenForEditAsync(row.Id);
    }

    private async Task OnTestClick(DataImportDataSourceDto row)
    {
        try
        {
            var result = await DsManager.TestConnectionAsync(new TestDataSourceParam { Id = row.Id });
            if (result.Ok)
            {
                // The message shows the elapsed milliseconds and appends the server version only
                // when one was returned.
                await Message.Success(
                    $"连接成功 ({result.ElapsedMs}ms){(string.IsNullOrEmpty(result.ServerVersion) ? "" : " — " + result.ServerVersion)}");
            }
            else
            {
                await Message.Error("连接失败：" + result.Message);
            }
            // The reload runs after both a passing and a failing result; an exception jumps to the
            // catch and skips it.
            await LoadAsync(); // 刷新测试状态徽标
        }
        catch (Exception ex)
        {
            await Message.Error("测试失败：" + ex.Message);
        }
    }

    private async Task OnDeleteClick(DataImportDataSourceDto row)
    {
        // Nothing is deleted unless the confirmation returns true.
        if (!await Message.ConfirmDeleteAsync($"确定删除数据源「{row.DataSourceName}」？\n删除后已使用此数据源的导入历史不受影响（只是无法再选用）。", "确认删除"))
            return;

        try
        {
            await DsManager.DeleteAsync(row.Id);
            await Message.Success("已删除");
            await LoadAsync();
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败：" + ex.Message);
        }
    }

    private async Task OnSavedFromModal()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Any type string outside the four listed gets the default colour.
    /// </summary>
    private static string DbTypeColor(string dbType) => dbType switch
    {
        "MySql" => "blue",
        "SqlServer" => "geekblue",
        "Sqlite" => "purple",
        "MsAccess" => "orange",
        _ => "default",
    };

    /// <summary>
    /// Null or any status other than Success or Failed counts as untested; StatusIcon and
    /// StatusText use the same three cases, so class, icon and text stay in step.
    /// </summary>
    private static string StatusClass(string? status) => status switch
    {
        "Success" => "ok",
        "Failed" => "failed",
        _ => "untested",
    };

    private static string StatusIcon(string? status) => status switch
    {
        "Success" => "✓",
        "Failed" => "✗",
        _ => "○",
    };

    private static string StatusText(string? status) => status switch
    {
        "Success" => "正常",
        "Failed" => "失败",
        _ => "未测试",
    };
}
