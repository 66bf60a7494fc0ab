/*
 * Shows a paged list of defective-drug records filtered by keyword and a date range. Each load
 * sends the current filter and page to QualityViewDal on a worker thread, then maps the returned
 * rows into the table and updates the pager total. Search and reset both go back to page 1 before
 * reloading. Add and edit go to the edit page, while delete asks for confirmation, soft-deletes
 * the record and then reloads the list.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 不合格药品档案列表
/// </summary>
[Route("/management/quality/defective-drug")]
public partial class QualityDefectiveDrugList
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
    [Inject] private ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    private string vKeyword = "";
    
    /// <summary>
    /// Paging state is shared by every load; PageIndex starts at 1, and TotalCount is replaced
    /// after each successful query.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    private List<GspReceivingInspectionDto> tableData = new();
    private List<GspReceivingInspectionDto> SelectedRows = new();
    private bool vMultiSelect;
    private bool loading;

    private DateTime? vStartDate;
    private DateTime? vEndDate;

    protected override async Task OnInitializedAsync()
    {
        // The default dates are set before the first load, so the first query already uses the
        // default range.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();

        await BindingDataSource();
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            // The DAL call is synchronous, so it runs in Task.Run; it returns the rows for one
            // page and the total count of matching records.
            var (list, totalCount) = await Task.Run(() =>
                QualityViewDal.GetDefectiveDrugList(
                    vKeyword,
                    vStartDate,
                    vEndDate,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize));

            // A null list becomes an empty table instead of a null reference.
            tableData = list?.Adapt<List<GspReceivingInspectionDto>>() ?? new();
            vPagerInfo.TotalCount = (int)totalCount;
        }
        catch (Exception ex)
        {
            // On failure the previous rows and total stay on screen.
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // Runs in finally so a failed query still clears the loading state.
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Goes back to page 1 because the new filter may give fewer pages; for example, page 5 of
        // a result that now has 2 pages would show empty.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/quality/edit/defective-drug");
    }

    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/defective-drug/{id}");
    }

    private async Task OnDeleteClick(Guid id)
    {
        var confirm = await Modal.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确定要删除这条记录吗？",
            OkText = "确定",
            CancelText = "取消"
        });

        // A cancelled dialog leaves the data unchanged.
        if (!confirm) return;

        try
        {
            await Task.Run(() =>
                QualityViewDal.SoftDelete("GspReceivingInspection", id));
            // Reloads after the delete so the row and the pager total update before the success
            // message shows.
            await BindingDataSource();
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
