/*
 * Lists trace-code map records on a Blazor page at the route given below, with filtering and
 * paging. Private fields hold the filter values (keyword, goods type, last operation type, date
 * range) and the pager state. BindingDataSource copies these fields into a query object, runs the
 * data-access query, and replaces the table rows and the total count. It runs once at
 * initialization, then on search or reset, each of which first moves the pager back to page 1.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

[Route("/management/inventory/trace-code")]
public partial class TraceCodeMapList : ComponentBase
{
    [Inject]
    private DateInitService DateInit { get; set; } = null!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private TradeMoncodeDal TradeMoncodeDal { get; set; } = null!;

    private List<TraceCodeMapListDto> SelectedRows = new();
    private bool vMultiSelect;
    private string vKeyword = "";
    private List<TraceCodeMapListDto> TableData = new();
    private Shared.AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
    private bool Loading;

    private int? vGoodType;
    private int? vLastOpType;
    private DateTime? vStartDate;
    private DateTime? vEndDate;

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {

            var input = ModelCreator.Create<GetTraceCodeParam>();
            input.Keyword = vKeyword ?? "";
            input.StartTime = vStartDate;
            input.EndTime = vEndDate;
            // Nullable ints become nullable enums, so an unset filter stays null rather than
            // becoming the enum's zero value.
            input.GoodType = vGoodType.HasValue ? (GoodsType)vGoodType.Value : null;
            input.LastOperationType = vLastOpType.HasValue ? (OrderType)vLastOpType.Value : null;
            input.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };

            var result = await Task.Run(() => TradeMoncodeDal.GetTraceCodeMapList(input));

            // On a null result, the previous rows and total are left as they were.
            if (result != null)
            {
                TableData = result.Values ?? new List<TraceCodeMapListDto>();
                // TotalCount is narrowed to int for the pager.
                vPagerInfo.Total = (int)result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载追溯码数据失败: " + ex.Message);
        }
        finally
        {
            // Clearing the flag in finally keeps the loading state from sticking after a failed
            // query.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Restarting at page 1 keeps a narrower filter from asking for a page that no longer
        // exists.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    private async Task OnResetClick()
    {
        // Every filter is cleared before reloading, so the query runs unfiltered.
        vKeyword = "";
        vGoodType = null;
        vLastOpType = null;
        vStartDate = null;
        vEndDate = null;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    private string GetGoodTypeColor(GoodsType? goodType)
    {
        return TraceCodePageHelpers.GetGoodTypeColor(goodType);
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
