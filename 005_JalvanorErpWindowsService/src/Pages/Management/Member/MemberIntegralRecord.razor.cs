/*
 * Code-behind for a page that lists member integral records, filtered by keyword, optional route
 * member id, change type and date range, and shown one page at a time. Initialization sets the
 * default date range, then loads, then runs the OnInit hook. Search and reset both return to page
 * 1 and call LoadData. LoadData builds a query from the filter fields and the shared pager, runs
 * the DAL call off the render thread, and replaces the rows and total count. Helpers map each
 * record type to a tag color and label.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

[Route("/management/member/integral-record")]
[Route("/management/member/integral-record/{MemberId:guid}")]
public partial class MemberIntegralRecord
{
    [Inject]
    DateInitService DateInit { get; set; } = null!;
    [Inject]
    MemberDal MemberDal { get; set; } = null!;
    [Inject]
    AppMessageService Message { get; set; } = null!;
    [Inject]
    NavigationManager Navigation { get; set; } = null!;
    /// <summary>
    /// Filled from the second route; without it the query is sent with a null MemberId.
    /// </summary>
    [Parameter]
    public Guid? MemberId { get; set; }
    private List<MemberIntegralRecordDto> SelectedRows = [];
    private string vKeyword = "";
    private bool vMultiSelect = false;
    private int? vChangeType = null;
    private DateTime? vStartDate = null;
    private DateTime? vEndDate = null;
    private List<MemberIntegralRecordDto> tableData = [];
    /// <summary>
    /// Pager shared by every load; PageIndex starts at 1, and TotalCount is overwritten from each
    /// query result.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    private bool loading = false;
    protected override async Task OnInitializedAsync()
    {
        // Defaults are set before the first load so the initial query already uses the default
        // date range.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
        // Virtual hook that runs only after the first data load has finished.
        await OnInit();
    }
    protected async Task BindingDataSource()
    {
        try
        {
            await LoadData();
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
    }
    protected virtual Task OnInit() => Task.CompletedTask;
    #region 数据加载
    private async Task LoadData()
    {
        loading = true;
        try
        {
            var param = new MemberRecordListParam
            {
                Keyword = vKeyword,
                MemberId = MemberId,
                ChangeType = vChangeType,
                StartDate = vStartDate,
                EndDate = vEndDate,
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize,
            };
            // The DAL call is synchronous, so Task.Run keeps it off the UI thread while loading is
            // true.
            var res = await Task.Run(() =>
            {
                return MemberDal.GetIntegralRecordListView(param);
            });
            // A null result clears the table and zeroes the count instead of leaving the previous
            // page's rows.
            tableData = res?.Values ?? new List<MemberIntegralRecordDto>();
            vPagerInfo.TotalCount = res?.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so the loading flag never stays set after an
            // error.
            loading = false;
        }
    }
    #endregion
    #region 辅助方法
    private string GetTypeColor(IntegralRecordType type)
    {
        // Any unlisted value gets "default", the same color as System.
        return type switch
        {
            IntegralRecordType.Recharge => "green",
            IntegralRecordType.Consume => "blue",
            IntegralRecordType.Manual => "orange",
            IntegralRecordType.System => "default",
            _ => "default"
        };
    }
    private string GetTypeText(IntegralRecordType type)
    {
        return type switch
        {
            IntegralRecordType.Recharge => "充值获得",
            IntegralRecordType.Consume => "消费获得",
            IntegralRecordType.Manual => "人工调整",
            IntegralRecordType.System => "系统",
            _ => "未知"
        };
    }
    #endregion
    #region 事件处理
    private async Task OnSearchClick()
    {
        // A new filter may yield fewer pages than the current index, so paging restarts at 1.
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }
    private async Task OnResetClick()
    {
        vKeyword = "";
        vChangeType = null;
        // The dates go back to the defaults rather than null, so a reset repeats the first load's
        // filters for the same MemberId.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
    #endregion
}
