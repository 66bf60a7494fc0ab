/*
 * Lists inventory correction records, filtered by keyword, date range and correction type, one
 * page at a time. On first load the date range is set to the defaults from DateInit before the
 * query runs. Search and Reset both return to page 1 and call BindingDataSource, which builds a
 * query parameter from the filter fields, runs the DAL query and stores the rows and total count.
 * Load errors are shown through the message service.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// 库存校正记录列表页
/// </summary>
[Route("/management/inventory/correction-record")]
public partial class InventoryCorrectionRecordList : ComponentBase
{
    #region Inject

    [Inject] private DateInitService DateInit { get; set; } = null!;

    [Inject] private AppMessageService Message { get; set; } = null!;

    [Inject] private InventoryCorrectionDal InventoryCorrectionDal { get; set; } = null!;

    #endregion

    #region Fields

    private List<InventoryCorrectionRecordDto> SelectedRows = [];

    private string vKeyword = string.Empty;

    private List<InventoryCorrectionRecordDto> TableData = [];

    private bool vMultiSelect = false;

    /// <summary>
    /// Page index and size are sent with each query, and Total is written back from the result so
    /// the pager can count its pages.
    /// </summary>
    private AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };

    private bool Loading = false;

    private DateTime? vStartDate;
    private DateTime? vEndDate;
    private InventoryCorrectionType? vCorrectionType;

    #endregion

    #region Lifecycle

    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    #endregion

    #region Data

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // The current filter fields are copied into the parameter, and a null keyword is sent
            // as an empty string.
            var input = new GetInventoryCorrectionRecordParam
            {
                Keyword = vKeyword ?? string.Empty,
                StartTime = vStartDate,
                EndTime = vEndDate,
                CorrectionType = vCorrectionType,
                PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                }
            };

            // Task.Run moves the DAL query onto the thread pool.
            var pageList = await Task.Run(() => InventoryCorrectionDal.GetRecordList(input));
            // On a null result, the previous rows and total are kept.
            if (pageList is not null)
            {
                TableData = pageList.Values ?? [];
                vPagerInfo.Total = (int)pageList.TotalCount;
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"加载库存校正记录失败：{ex.Message}");
        }
        finally
        {
            // Loading is cleared on both success and failure.
            Loading = false;
        }
    }

    #endregion

    #region Event Handlers

    private async Task OnSearchClick()
    {
        // Going back to page 1 avoids asking for a page past the end of a smaller filtered result.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    private async Task OnResetClick()
    {
        vKeyword = string.Empty;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        // The correction-type selection is cleared.
        vCorrectionType = null;

        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    /// <summary>
    /// 列表打印
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    #endregion
}
