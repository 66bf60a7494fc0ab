/*
 * Shows a paged, filterable list of RFQ records in a Blazor page. Filter fields and the pager feed
 * BindingDataSource, which builds a GetRfqMainParam, queries TradeRfqDal on a worker thread, and
 * replaces TableData and the total count. Search and reset go back to page one before reloading.
 * Cancel and PO generation each ask for confirmation first. After success, cancel reloads the
 * list, and PO generation either opens the new order or reloads. The static helpers map status and
 * urgency enums to display text and tag colours.
 */
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.Rfq;

[Route("/management/purchase/rfq")]
public partial class RfqList
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private ModalService ModalService { get; set; } = null!;
    [Inject] private TradeRfqDal Rfq { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    private string? vKeyword = "";
    private string? vOrderNo = "";
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Any value of zero or more is cast straight to RfqStatus and sent as a filter, so it must
    /// match an enum value.
    /// </summary>
    private int vFilterStatus = -1; // -1=全部

    /// <summary>
    /// Replaced as a whole on each successful load and kept unchanged when a load fails.
    /// </summary>
    private List<RfqMainDto> TableData = new();
    private List<RfqMainDto> SelectedRows = new();
    /// <summary>
    /// PageIndex is one-based, and Total is overwritten from the query's TotalCount after each
    /// load.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    // ── 表格列宽根据操作按钮动态调整 ─────────────────────────
    private bool loading;

    /// <summary>
    /// Chooses the action column width from the statuses on the current page. Any Selected row
    /// gives 180. Otherwise any row not Generated or Cancelled gives 120, and an empty page or one
    /// with only those two statuses gives 80. For example, rows of Draft and Cancelled give 120.
    /// </summary>
    private int ActionColWidth
    {
        get
        {
            bool hasFinished = false, hasNonEmpty = false;
            foreach (var item in TableData)
            {
                switch (item.RfqStatus)
                {
                    case RfqStatus.Selected:
                        hasFinished = true;
                        break;
                    case RfqStatus.Generated:
                    case RfqStatus.Cancelled:
                        break;
                    default:
                        hasNonEmpty = true;
                        break;
                }
            }

            return !hasFinished
                ? !hasNonEmpty ? 80 : 120
                : 180;
        }
    }

    /// <summary>
    /// Starts from the same default date range that OnResetClick restores.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        try
        {
            // Requests a render and waits briefly before the query runs, so the loading flag
            // reaches the UI first.
            loading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);

            var param = ModelCreator.Create<GetRfqMainParam>();
            // A blank or whitespace order number becomes null, so no order filter is sent.
            param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
            param.StartTime = vStartTime;
            // Moves the end bound to the following midnight, so an end value on day D at 14:00 is
            // sent as day D+1 at 00:00.
            param.EndTime = vEndTime?.Date.AddDays(1);
            param.PagerInfo = new PagerInfo
            {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            if (vFilterStatus >= 0) param.RfqStatus = (RfqStatus)vFilterStatus;

            // Task.Run keeps the data-access call off the render thread, and a null result yields
            // an empty table with a total of zero.
            var result = await Task.Run(() => Rfq.GetRfqMainList(param));
            TableData = result?.Values ?? new List<RfqMainDto>();
            vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returning to page one keeps the new filter from landing on a page index past its
        // results.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vOrderNo = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        // Setting the status back to -1 drops the status filter on the next load.
        vFilterStatus = -1;
        vPagerInfo.PageIndex = 1;
        await InvokeAsync(StateHasChanged);
        await BindingDataSource();
    }

    private void OnAddClick() => NavigationManager.NavigateTo("/management/purchase/rfq/edit");

    private void OnEditClick(RfqMainDto item) =>
        NavigationManager.NavigateTo($"/management/purchase/rfq/edit/{item.OrderNo}");

    private void OnDetailClick(RfqMainDto item) =>
        NavigationManager.NavigateTo($"/management/purchase/rfq/edit/{item.OrderNo}?readonly=1");

    private async Task OnCancelClick(RfqMainDto item)
    {
        // Returns without any change when the user declines.
        if (!await Message.ConfirmAsync($"确定要取消询价单【{item.OrderNo}】吗？",
                "取消询价单", "确认取消", "取消", "danger")) return;
        try
        {
            var param = ModelCreator.Create<BaseParam>();
            // The order number is taken as non-null here, while the edit and detail links only
            // interpolate it.
            await Task.Run(() => Rfq.CancelRfqAsync(param, item.OrderNo!));
            await Message.Success("已取消");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("取消失败: " + ex.Message);
        }
    }

    private async Task OnGeneratePoClick(RfqMainDto item)
    {
        try
        {
            var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
            {
                Title = "生成采购订单",
                Content = $"确定要根据询价单 {item.OrderNo} 的选定结果生成采购订单吗？\r\n（如涉及多供应商将生成多个PO）",
                OkText = "确定",
                CancelText = "取消",
                Centered = true
            });
            if (!confirmed) return;

            var param = ModelCreator.Create<GeneratePoFromRfqParam>();
            param.OrderNo = item.OrderNo;
            // Returns the number of the first order generated, and the success message is shown
            // even when that number is empty.
            var firstPoNo = await Task.Run(() => Rfq.GeneratePoFromRfqAsync(param));
            await Message.Success($"已生成采购订单：{firstPoNo}");
            // A non-empty number opens that order's edit page, and an empty one stays here and
            // reloads the list.
            if (!string.IsNullOrEmpty(firstPoNo))
                NavigationManager.NavigateTo($"/management/purchase/edit/{firstPoNo}");
            else
                await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("生成失败: " + ex.Message);
        }
    }

    // ── 状态辅助 ─────────────────────────────────────────
    private static string RfqStatusText(RfqStatus s) => s switch
    {
        RfqStatus.Draft => "草稿",
        RfqStatus.Issued => "已发出",
        RfqStatus.Collecting => "报价中",
        RfqStatus.Selected => "已选定供货商",
        RfqStatus.Generated => "已生成PO",
        RfqStatus.Cancelled => "已取消",
        _ => s.ToString()
    };

    /// <summary>
    /// Any status not listed falls back to the default tag colour, just as the text helper falls
    /// back to the enum name.
    /// </summary>
    private static string RfqStatusColor(RfqStatus s) => s switch
    {
        RfqStatus.Draft => "default",
        RfqStatus.Issued => "blue",
        RfqStatus.Collecting => "cyan",
        RfqStatus.Selected => "gold",
        RfqStatus.Generated => "green",
        RfqStatus.Cancelled => "red",
        _ => "default"
    };

    private static string UrgencyText(Urgency u) => u switch
    {
        Urgency.Low => "低",
        Urgency.Standard => "标准",
        Urgency.Urgent => "紧急",
        _ => u.ToString()
    };

    /// <summary>
    /// Unlisted urgencies use the default colour, and UrgencyText shows their enum name.
    /// </summary>
    private static string UrgencyColor(Urgency u) => u switch
    {
        Urgency.Low => "default",
        Urgency.Standard => "blue",
        Urgency.Urgent => "red",
        _ => "default"
    };
}
