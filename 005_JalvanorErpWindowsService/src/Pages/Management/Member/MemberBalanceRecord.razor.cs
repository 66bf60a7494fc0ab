/*
 * Code-behind for a Blazor page that lists member balance change records, filtered by keyword,
 * change type and date range, with paging. On initialization it fills the date range with the
 * defaults from DateInitService, loads the first page, and then runs the overridable OnInit hook.
 * Each load builds a query parameter from the current filter and pager state, runs the data-layer
 * query on a background task, and stores the rows and total count. Search and reset both go back
 * to page 1 before reloading, and reset also restores the default filters. The small switch
 * helpers turn enum values into tag colours and display text.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

/// <summary>
/// 会员余额充值消费记录
/// </summary>
public partial class MemberBalanceRecord
{
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private MemberDal MemberDal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Passed unchanged into the query as its member filter.
    /// </summary>
    [Parameter] public Guid? MemberId { get; set; }

    private List<MemberBalanceRecordDto> SelectedRows = new();
    private bool vMultiSelect = false;
    private string vKeyword = "";
    private int? vChangeType = null;
    private DateTime? vStartDate = null;
    private DateTime? vEndDate = null;
    private List<MemberBalanceRecordDto> TableData = new();
    private bool Loading = false;
    /// <summary>
    /// PageIndex starts at 1, and TotalCount is overwritten after every load.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0,
    };

    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
        // Runs after the first load, so an override already sees the loaded TableData and total
        // count.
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
            await Message.Error($"加载数据失败: {ex.Message}");
        }
    }

    protected virtual Task OnInit() => Task.CompletedTask;

    private async Task LoadData()
    {
        // Loading is cleared in the finally block, so the busy state also ends when the query
        // throws.
        Loading = true;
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
            // Task.Run moves the synchronous data-layer call off the calling thread.
            var result = await Task.Run(() => MemberDal.GetBalanceRecordListView(param));
            // A null result leaves an empty table and a total of 0 rather than the previous page's
            // data.
            TableData = result?.Values ?? new List<MemberBalanceRecordDto>();
            vPagerInfo.TotalCount = result?.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    private string GetTypeColor(ChargeRecordType type)
    {
        return type switch
        {
            ChargeRecordType.充值 => "green",
            ChargeRecordType.消费 => "blue",
            ChargeRecordType.人工调整 => "orange",
            ChargeRecordType.系统 => "default",
            _ => "default"
        };
    }

    private string GetTypeText(ChargeRecordType type)
    {
        return type switch
        {
            ChargeRecordType.充值 => "充值",
            ChargeRecordType.消费 => "消费",
            ChargeRecordType.人工调整 => "人工调整",
            ChargeRecordType.系统 => "系统",
            _ => "未知"
        };
    }

    private string GetPayTypeText(PayType? payType)
    {
        return payType switch
        {
            PayType.现金 => "现金",
            PayType.收款码 => "收款码",
            PayType.银行卡 => "银行卡",
            PayType.会员卡 => "会员卡",
            PayType.医保 => "医保",
            PayType.其它 => "其它",
            _ => "-"
        };
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 keeps the index valid when the new filter returns fewer pages.
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vChangeType = null;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private Task OnPrint() => Task.CompletedTask;
}
