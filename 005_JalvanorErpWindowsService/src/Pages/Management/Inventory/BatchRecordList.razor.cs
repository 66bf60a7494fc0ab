/*
 * A Blazor page that lists goods batch change records, filtered by keyword and date range and
 * split into pages. On first load it sets the date range from DateInitService and fetches the
 * first page. Search and reset both go back to page 1 before fetching again. BindingDataSource
 * reads the filter fields and vPagerInfo, runs the DAL query, and stores the rows in TableData and
 * the total in vPagerInfo. GetGoodTypeColor gives each goods type a tag colour.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

public partial class BatchRecordList : ComponentBase
{
    // ====== 注入 ======
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private GoodsBatchRecordDal GoodsBatchRecordDal { get; set; }

    // ====== 私有字段 ======
    private bool vMultiSelect = false;
    private Table<GoodsBatchRecordDto> dgvList;
    private List<GoodsBatchRecordDto> SelectedRows = [];
    private bool Loading;
    private string vKeyword = "";
    private DateTime? vStartDate = null;
    private DateTime? vEndDate = null;
    private List<GoodsBatchRecordDto> TableData = new();
    /// <summary>
    /// Sends the page index and size with each query and receives the total count back from the
    /// result.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    // ====== 生命周期 ======
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    // ====== Private 方法 ======
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var input = ModelCreator.Create<GetGoodsBatchRecordParam>();
            // A null keyword is sent as an empty string.
            input.Keyword = vKeyword ?? "";
            input.StartTime = vStartDate;
            input.EndTime = vEndDate;
            // Only the index and size are copied into the request, because Total is an output.
            input.PagerInfo = new PagerInfo
            {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            // The DAL call runs on the thread pool, so the component awaits it and its thread is
            // not blocked.
            var list = await Task.Run(() =>
                GoodsBatchRecordDal.GetGoodsBatchChangeRecordList(input)
            );

            // If the result is null, the previous rows and total stay as they were.
            if (list is not null)
            {
                TableData = list.Values ?? new List<GoodsBatchRecordDto>();
                vPagerInfo.Total = (int)list.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // The error is shown as a message and not rethrown, so the table keeps its last loaded
            // data.
            await Message.Error($"加载批次变更记录失败: {ex.Message}");
        }
        finally
        {
            // This runs on success or failure, so Loading never stays true.
            Loading = false;
        }
    }

    /// <summary>
    /// 查询按钮点击
    /// </summary>
    private async Task OnSearchClick()
    {
        // A new filter can give fewer pages, so the search starts again from the first one.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    /// <summary>
    /// 重置按钮点击
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    /// <summary>
    /// 根据商品类型获取对应的 Ant Design Tag 颜色
    /// </summary>
    private string GetGoodTypeColor(GoodsType? goodType)
    {
        // A null or unlisted goods type falls through to "default".
        return goodType switch
        {
            GoodsType.Drug => "blue",
            GoodsType.ZhongChengYao => "green",
            GoodsType.HuaXueYuanLiao => "cyan",
            GoodsType.HuaWei => "lime",
            GoodsType.XiaoHaoPin => "purple",
            GoodsType.JianCeShaoJi => "orange",
            GoodsType.YongMingshenshanBaoCai => "gold",
            GoodsType.JianCeShiJi => "magenta",
            GoodsType.YongMingShenShanShiJi => "geekblue",
            GoodsType.TeShu => "volcano",
            GoodsType.Qita => "default",
            _ => "default"
        };
    }

    /// <summary>
    /// 打印按钮点击
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
