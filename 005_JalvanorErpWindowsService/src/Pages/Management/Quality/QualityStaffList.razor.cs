/*
 * Backs a Blazor page with two tabs, staff training records and staff exam records, each keeping
 * its own keyword, date range, paging, loading flag, row data and selection. The starting tab
 * comes from the URL on first load, and OnTabChange switches it later; both paths go through
 * LoadCurrentTab, which loads only the active tab's list. Each list is fetched through Task.Run
 * from its data-access object, and failures are shown as error messages instead of being thrown.
 * Add and edit navigate to an edit route, while delete asks for confirmation, deletes, and then
 * reloads the list.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

public partial class QualityStaffList
{
    [Inject] private GspBodycheckDal GspBodycheckDal { get; set; }
    [Inject] private QualityViewDal QualityViewDal { get; set; }
    [Inject] private ModalService Modal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] NavigationManager Navigation { get; set; }

    /// <summary>
    /// The Path values are the page routes; the exam path contains "staff/exam", which is what
    /// OnInitializedAsync looks for to pick the starting tab.
    /// </summary>
    List<FrameContainer.TabItem> Tabs = new()
    {
        new FrameContainer.TabItem { Key = "staff-training", Name = "员工培训记录", Path = "/management/quality/staff" },
        new FrameContainer.TabItem { Key = "staff-exam", Name = "员工体检记录", Path = "/management/quality/staff/exam" },
    };
    string ActiveTab = "staff-training";

    //// staff-training 数据
    List<GspTrainingRecordDto> TrainingData = new List<GspTrainingRecordDto>();
    List<GspTrainingRecordDto> TrainingSelectedRows = new List<GspTrainingRecordDto>();

    bool vMultiSelect = false;
    bool TrainingLoading = false;
    string vTrainingKeyword = "";
    DateTime? vTrainingStartTime = null;
    DateTime? vTrainingEndTime = null;
    /// <summary>
    /// PageIndex starts at 1, and TotalCount is overwritten after every successful training load.
    /// </summary>
    PagerInfo vTrainingPagerInfo = new PagerInfo() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

    //// staff-exam 数据
    List<GspBodycheckDto> ExamData = new List<GspBodycheckDto>();
    List<GspBodycheckDto> ExamSelectedRows = new List<GspBodycheckDto>();

    bool ExamLoading = false;
    string vExamKeyword = "";
    DateTime? vExamStartTime = null;
    DateTime? vExamEndTime = null;
    PagerInfo vExamPagerInfo = new PagerInfo() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

    protected override async Task OnInitializedAsync()
    {
        // The match runs on the full URI, so any URI without "staff/exam" keeps the default
        // training tab.
        if (Navigation.Uri.Contains("staff/exam"))
        {
            ActiveTab = "staff-exam"; 
        }
        await LoadCurrentTab();
    }

    private async Task OnTabChange(string tab)
    {
        ActiveTab = tab;
        await LoadCurrentTab();
    }

    private async Task LoadCurrentTab()
    {
        // A tab key other than these two loads nothing.
        if (ActiveTab == "staff-training")
            await LoadTraining();
        else if (ActiveTab == "staff-exam")
            await LoadExam();
    }

    // ========== staff-training ==========

    private async Task LoadTraining()
    {
        TrainingLoading = true;
        try
        {
            // The query runs on a thread-pool thread and returns the rows together with a total
            // count, which is cast to int below.
            var (data, total) = await Task.Run(() =>
                QualityViewDal.GetTrainingRecordList(vTrainingKeyword, vTrainingStartTime, vTrainingEndTime, vTrainingPagerInfo.PageIndex, vTrainingPagerInfo.PageSize));
            // A null result becomes an empty list, so the table is never bound to null.
            TrainingData = data?.Adapt<List<GspTrainingRecordDto>>() ?? new List<GspTrainingRecordDto>();
            vTrainingPagerInfo.TotalCount = (int)total;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // The flag is cleared in finally, so the spinner stops even when the load fails.
            TrainingLoading = false;
        }
    }

    private async Task OnTrainingSearchClick()
    {
        // The search resets to page 1 because the new filter may have fewer pages. For example, if
        // the user is on page 5 and the new filter matches only 2 pages, keeping page 5 would show
        // an empty table.
        vTrainingPagerInfo.PageIndex = 1;
        await LoadTraining();
    }

    private void OnTrainingAddClick()
    {
        Navigation.NavigateTo($"/management/quality/edit/staff-training");
    }

    private void OnTrainingEditClick()
    {
        // Only the first selected row is edited, and nothing happens when no row is selected.
        var item = TrainingSelectedRows.FirstOrDefault();
        if (item == null) return;
        Navigation.NavigateTo($"/management/quality/edit/staff-training/{item.Id}");
    }

    private async Task OnTrainingDeleteClick()
    {
        var item = TrainingSelectedRows.FirstOrDefault();
        if (item == null) return;

        var confirmed = await Modal.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确定要删除这条记录吗？",
            OkText = "确定",
            CancelText = "取消"
        });

        if (!confirmed) return;

        try
        {
            // The delete is addressed by a table name string plus the row id.
            await Task.Run(() => QualityViewDal.SoftDelete("GspTrainingRecord", item.Id));
            // LoadTraining catches its own errors, so the success message still appears even if
            // this reload fails.
            await LoadTraining();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    // ========== staff-exam ==========

    private async Task LoadExam()
    {
        ExamLoading = true;
        try
        {
            // A new PagerInfo holding only the index and size is sent, so vExamPagerInfo itself is
            // never passed to the data-access call.
            var param = new BaseGetParam
            {
                Keyword = vExamKeyword,
                StartTime = vExamStartTime,
                EndTime = vExamEndTime,
                PagerInfo = new PagerInfo
                {
                    PageIndex = vExamPagerInfo.PageIndex,
                    PageSize = vExamPagerInfo.PageSize
                }
            };
            var result = await Task.Run(() => GspBodycheckDal.GetGspBodycheckList(param));
            // When the result is null, the list becomes empty and the total becomes 0.
            ExamData = result?.Values ?? new List<GspBodycheckDto>();
            vExamPagerInfo.TotalCount = result?.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            ExamLoading = false;
        }
    }

    private async Task OnExamSearchClick()
    {
        vExamPagerInfo.PageIndex = 1;
        await LoadExam();
    }

    private void OnExamAddClick()
    {
        Navigation.NavigateTo($"/management/quality/edit/staff-exam");
    }

    private void OnExamEditClick()
    {
        var item = ExamSelectedRows.FirstOrDefault();
        if (item == null) return;
        Navigation.NavigateTo($"/management/quality/edit/staff-exam/{item.Id}");
    }

    private async Task OnExamDeleteClick()
    {
        var item = ExamSelectedRows.FirstOrDefault();
        if (item == null) return;

        var confirmed = await Modal.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确定要删除这条记录吗？",
            OkText = "确定",
            CancelText = "取消"
        });

        if (!confirmed) return;

        try
        {
            // The delete parameter comes from ModelCreator first, and only the Id is set here.
            var deleteParam = ModelCreator.Create<BaseDeleteParam>();
            deleteParam.Id = item.Id;
            await Task.Run(() => GspBodycheckDal.Delete(deleteParam));
            await LoadExam();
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
