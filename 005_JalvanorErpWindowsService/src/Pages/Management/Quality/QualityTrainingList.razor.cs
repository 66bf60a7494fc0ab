/*
 * Code-behind for a paged list of training plans, filtered by keyword and a start/end date range.
 * Each load runs the data-access query on a background task, maps the returned rows to DTOs and
 * stores the total count for the pager. Search and reset always go back to page 1 before
 * reloading. Add and edit navigate to the edit route, and delete asks for confirmation,
 * soft-deletes the row and then reloads the list.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/training")]
public partial class QualityTrainingList
{
    [Inject]
    private DateInitService DateInit { get; set; } = null!;

    [Inject]
    private QualityViewDal QualityViewDal { get; set; } = null!;

    [Inject]
    private ModalService Modal { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private List<GspTrainingPlanDto> TrainingData = new();

    private bool vMultiSelect = false;

    private List<GspTrainingPlanDto> SelectedRows = new List<GspTrainingPlanDto>();

    private string vKeyword = "";

    /// <summary>
    /// PageIndex is 1-based, and TotalCount is overwritten from the query result on every load.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo()
    {
        PageIndex = 1,
        PageSize = Erp.Models.PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    private BootstrapBlazor.Components.Table<GspTrainingPlanDto> dgvList = null!;

    private DateTime? vStartDate;

    private DateTime? vEndDate;

    private bool Loading;

    protected override async Task OnInitializedAsync()
    {
        // The default date range is set before the first load, so the initial query uses the same
        // filter as a reset.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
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

    private async Task LoadData()
    {
        // Loading stays true while the query runs, and the finally block clears it even when the
        // query throws.
        Loading = true;
        try
        {
            // Task.Run keeps the synchronous data-access call off the calling thread; the result
            // tuple holds the page rows and the total count.
            var result = await Task.Run(() =>
                QualityViewDal.GetTrainingPlanList(vKeyword, vStartDate, vEndDate,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize));
            // A null row list becomes an empty list, so the table never binds to null.
            TrainingData = result.Item1?.Adapt<List<GspTrainingPlanDto>>() ?? new List<GspTrainingPlanDto>();
            vPagerInfo.TotalCount = (int)result.Item2;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 avoids an empty page: on page 5, a new filter that matches only two
        // pages would show no rows.
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private void OnAddClick()
    {
        // With forceLoad false the navigation stays in-app, and with replace false it adds a
        // history entry.
        Navigation.NavigateTo("/management/quality/edit/training", false, false);
    }

    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/training/{id}", false, false);
    }

    private async Task OnDeleteClick(GspTrainingPlanDto row)
    {
        var msg = !string.IsNullOrWhiteSpace(row.PlanName)
            ? $"确定要删除培训计划「{row.PlanName}」吗？"
            : "确定要删除这条记录吗？";
        var confirmed = await Message.ConfirmDeleteAsync(msg, "确认删除");
        if (!confirmed) return;

        try
        {
            // LoadData catches its own errors, so this catch handles failures of the soft delete
            // itself.
            await Task.Run(() => QualityViewDal.SoftDelete("GspTrainingPlan", row.Id));
            await LoadData();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
