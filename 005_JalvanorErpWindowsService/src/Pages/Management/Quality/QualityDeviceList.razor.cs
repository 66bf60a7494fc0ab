/*
 * Runs the device registration list page: it loads a paged list of devices for the current tenant,
 * filtered by date range and keyword, into the table. Search and reset both send the pager back to
 * page one before reloading, and a delete reloads the list once it succeeds. The query fields and
 * vPagerInfo are shared state that every load reads. Add and edit leave this page, and print hands
 * the first selected row to the desktop client.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// GSP 设备登记 - 列表页
/// </summary>
[Route("/management/quality/device-register")]
public partial class QualityDeviceList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private Dals.QualityViewDal QualityViewDal { get; set; } = null!;
    [Inject] private Dals.GspDeviceDal GspDeviceDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private WebViewBridgeService BridgeService { get; set; } = null!;

    private bool vMultiSelect;
    private List<GspDeviceDto> TableData = new();
    private BootstrapBlazor.Components.Table<GspDeviceDto> dgvList = null!;
    private List<GspDeviceDto> SelectedRows = new();
    /// <summary>
    /// The same pager object goes into each query, so a load updates its TotalCount and later loads
    /// keep its current page.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0
    };

    // 查询条件
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    private string vKeyword = "";

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        // Today's date plus one day minus one second gives 23:59:59 today, so records from all of
        // today fall inside the range.
        vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
        await BindingDataSource();
    }

    #region 数据与查询

    private async Task BindingDataSource()
    {
        try
        {
            var param = new BaseGetParam()
            {
                TenantId = CurrentUser.TenantId,
                StartTime = vStartTime,
                EndTime = vEndTime,
                Keyword = vKeyword,
                PagerInfo = vPagerInfo
            };
            // The data-access call runs on a thread-pool thread through Task.Run and is awaited
            // there.
            var result = await Task.Run(() => GspDeviceDal.GetGspDeviceList(param));
            // When the result is null, the table and total count keep their previous values.
            if (result != null)
            {
                TableData = result.Values;
                vPagerInfo.TotalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // The error is shown to the user and not rethrown, so the previous table data stays on
            // screen.
            await Message.Error("加载列表失败: " + ex.Message);
        }
    }

    private async Task OnSearchClick()
    {
        // The page goes back to 1 because a new filter can leave fewer pages than the current
        // index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    #endregion

    #region 编辑/删除
    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/quality/device-register/edit");
    }

    private void NavigateToEdit(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/device-register/edit/{id}");
    }

    private async Task OnDeleteRowClick(GspDeviceDto row)
    {
        // A blank device name falls back to a generic prompt.
        var confirmMsg = string.IsNullOrWhiteSpace(row.DeviceName)
            ? "确定要删除这条记录吗？"
            : $"确定要删除设备「{row.DeviceName}」吗？";
        var confirmed = await Message.ConfirmDeleteAsync(confirmMsg, "确认删除");
        if (!confirmed) return;

        try
        {
            // The record is soft-deleted by entity name and id, and the reload afterwards removes
            // the row and updates the total count.
            await Task.Run(() => QualityViewDal.SoftDelete("GspDevice", row.Id));
            await Message.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败: " + ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// 打印：选中的第一条记录交给桌面客户端按本模块的默认模板打印
    /// </summary>
    private async Task OnPrint()
    {
        try
        {
            // Only the first selected row is printed, even when several are selected.
            var selected = SelectedRows.FirstOrDefault();
            if (selected == null)
            {
                await Message.Warning("请先选择要打印的记录");
                return;
            }
            var input = new PrintReportInput
            {
                ModuleName = ConstDefinition.PrintTemplateModuleDeviceRegister,
                DataIds = new List<string> { selected.Id.ToString() }
            };
            // The returned result is not used, so only an exception reports a failure.
            await BridgeService.CallAsync<PrintReportResult>(BridgeActions.PrintReport, input);
        }
        catch (Exception ex)
        {
            await Message.Error($"打印失败: {ex.Message}");
        }
    }
}
