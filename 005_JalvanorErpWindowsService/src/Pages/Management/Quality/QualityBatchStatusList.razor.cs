/*
 * Blazor page that lists goods batches in pages, filtered by keyword, supplier and a date range,
 * and lets the user switch a batch's sale status after a confirmation dialog. On first load it
 * sets default dates, fills the supplier dropdown, then queries the table. Searching, paging and
 * status changes all go back through BindingDataSource, which reads the shared filter fields and
 * vPagerInfo and writes TableData, the total count and the Loading flag.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>批次禁售</summary>
[Microsoft.AspNetCore.Components.Route("/management/quality/batch-status")]
public partial class QualityBatchStatusList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private GoodsBatchDal GoodsBatchDal { get; set; } = default!;
    [Inject] private SupplierDal SupplierDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private bool vMultiSelect = false;
    private List<GoodsBatchDto> TableData = new();
    private List<GoodsBatchDto> SelectedRows = new();
    private string vKeyword = "";
    private BootstrapBlazor.Components.Table<GoodsBatchDto> dgvList = default!;
    private AppPagination vPagerInfo = new AppPagination
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    // Query parameters
    private string? vSupplierId;
    private DateTime? vStartTime;
    private DateTime? vEndTime;

    // Loading state
    private bool Loading = false;

    // Dropdown data
    private List<SupplierSelectItem> SupplierList { get; set; } = new();

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await LoadSupplierList();
        await BindingDataSource();
    }

    private async Task LoadSupplierList()
    {
        try
        {
            var param = ModelCreator.Create<GetSupplierParam>();
            // One page of up to 9999 rows, so the dropdown gets the suppliers in a single call.
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
            var result = await Task.Run(() => SupplierDal.GetSupplierList(param));
            // A null result or Values gives an empty list; any exception is swallowed and leaves
            // SupplierList as it was.
            SupplierList = result?.Values?.Select(s => new SupplierSelectItem { Id = s.Id.ToString(), SupplierName = s.SupplierName }).ToList() ?? new();
        }
        catch { }
    }

    private async Task BindingDataSource()
    {
        try
        {
            // Setting Loading and re-rendering before the await lets the loading state show during
            // the query; the finally block clears it even when the query throws.
            Loading = true;
            StateHasChanged();

            var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
            // Blank or whitespace input becomes null so that filter is not applied.
            param.Keyword = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword;
            param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
            param.StartTime = vStartTime;
            // Moves the end bound to midnight of the following day, so an end value of day 5 at
            // 14:30 becomes day 6 at 00:00 and later times on day 5 still fall before the bound.
            param.EndTime = vEndTime?.Date.AddDays(1);
            param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };

            // Task.Run moves the synchronous data-access call off the render thread.
            var result = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));
            TableData = result?.Values ?? new();
            // A missing result or count gives a total of 0.
            vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    private async Task OnSearchClick()
    {
        // Back to page 1 because the new filters may produce fewer pages than the current index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnStatusChange(GoodsBatchDto item, bool newStatus)
    {
        var actionText = newStatus ? "启用" : "禁售";
        var confirm = await Message.ConfirmAsync(
            $"确定要{actionText}该商品批次吗？",
            actionText + "确认",
            "确认" + actionText, "取消",
            newStatus ? "primary" : "danger");

        // Cancelling leaves the batch untouched and skips the reload.
        if (!confirm) return;

        try
        {
            var input = ModelCreator.Create<UpdateBatchStatusParam>();
            input.Status = newStatus;
            input.Id = item.Id;
            await Task.Run(() => GoodsBatchDal.UpdateGoodBatchStatus(input));
            await Message.Success(newStatus ? "启用成功" : "禁售成功");
            // Reloads the current page so the table shows the stored status.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("操作失败: " + ex.Message);
        }
    }

    private Task OnPrint() => Task.CompletedTask;

    /// <summary>
    /// Id is kept as a string so it matches the string vSupplierId bound to the dropdown.
    /// </summary>
    private class SupplierSelectItem
    {
        public string Id { get; set; } = null!;
        public string SupplierName { get; set; } = null!;
    }
}
