/*
 * Lists the combo promotions of one fixed promotion type in a paged, filterable table, and lets
 * the user search, reset filters, open the add, detail and edit pages, and switch a promotion
 * between executing and disabled. Filter values and pager state live in fields. Each action that
 * changes them or the data ends by calling BindingDataSource, which builds a query from those
 * fields, runs the data-access call on a worker thread, and replaces the rows and total.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Windows.Service.Shared;
using System.Linq.Expressions;
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;
[Route("/management/promotion/combo")]
public partial class ComboList {
    [Inject]
    private DateInitService DateInit { get; set; } = default!;
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject]
    private PromotionDal PromotionDal { get; set; } = default!;
    [Inject]
    private AppMessageService Message { get; set; } = default!;
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    private bool vMultiSelect = false;
    private List<PromotionMainDto> SelectedRows = [];
    private BootstrapBlazor.Components.Table<PromotionMainDto> dgvList = default!;
    private bool Loading = false;
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    private string vKeyword = "";
    private List<PromotionMainDto> TableData = [];

    private AppPagination vPagerInfo = new() {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    /// <summary>
    /// The default date range is set before the first query, so the first list uses the same filter
    /// as after a reset.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Loading is cleared in finally, so the loading state ends even when the query throws. Errors
    /// are shown as a message and not rethrown, so the previous TableData stays on screen.
    /// </summary>
    protected async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetPromotionParam>();
            param.PromotionType = PromotionType.HybridContractCombo;
            // A cleared date picker gives null, which is sent as DateTime.MinValue rather than
            // left unset.
            param.StartTime = vStartTime ?? DateTime.MinValue;
            param.EndTime = vEndTime ?? DateTime.MinValue;
            param.Keyword = vKeyword;
            param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };

            var result = await Task.Run(() => PromotionDal.GetPromotionsList(param));

            // A null result empties the table, and the next line sets Total to 0.
            TableData = result?.Values ?? [];
            vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 keeps a narrower result from being asked for a page past its end,
        // for example page 5 when the new filter yields only 2 pages.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/promotion/combo-edit");
    }

    private void OnDetailClick(PromotionMainDto item)
    {
        Navigation.NavigateTo($"/management/promotion/combo-detail?orderNo={item.OrderNo}");
    }

    private void OnEditClick(PromotionMainDto item)
    {
        // An executing promotion must be disabled first through the toggle before it can be
        // edited.
        if (item.IsExecute)
        {
            Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。");
            return;
        }
        Navigation.NavigateTo($"/management/promotion/combo-edit/{item.OrderNo}");
    }

    private async Task OnToggleExecClick(PromotionMainDto item)
    {
        try
        {
            var statusStr = item.IsExecute ? "禁用" : "执行";
            // Sends the opposite of the row's IsExecute, so true becomes false. statusStr was
            // taken from the old value, so it names the action taken. The list is then reloaded to
            // show the stored state instead of flipping the row locally.
            await Task.Run(() => PromotionDal.ExecPromotion(new SetPromotionExecStatusParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = item.OrderNo,
                PromotionType = PromotionType.HybridContractCombo,
                IsExecute = !item.IsExecute
            }));
            await Message.Success($"已{statusStr}");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error(ex.Message);
        }
    }

    private Task OnPrint() => Task.CompletedTask;
}
