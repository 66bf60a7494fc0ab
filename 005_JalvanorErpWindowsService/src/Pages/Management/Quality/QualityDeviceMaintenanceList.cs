/*
 * Shows device maintenance records in a paged table, filtered by keyword and date range and loaded
 * through QualityViewDal on a background task. Initialization sets the default range and loads the
 * first page. Searching returns to page 1 and reloads. Deleting asks for confirmation,
 * soft-deletes the record, then reloads. Add and edit go to a separate edit route.
 * BindingDataSource alone fills tableData and the pager total.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/device-maintenance")]
    public partial class QualityDeviceMaintenanceList
    {
        [Inject]
        private DateInitService DateInit { get; set; }
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private QualityViewDal QualityViewDal { get; set; }
        [Inject]
        private AppMessageService Message { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }

        private List<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto> tableData = new List<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto>();
        private List<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto> SelectedRows = new List<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto>();
        private bool vMultiSelect = false;
        private Jalvanor.Erp.Models.PagerInfo vPagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize };
        private Table<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto> dgvList;
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        private string vKeyword = "";
        private bool loading = false;

        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            // The range ends at the last second of today: for date D, AddDays(1) gives midnight of
            // D+1 and AddSeconds(-1) gives 23:59:59 on D.
            vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // The DAL call runs on a background task. Item1 holds the page's rows and Item2
                // the total count across all pages.
                var dataList = await Task.Run(() =>
                    QualityViewDal.GetDeviceMaintenanceList(vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // A null row list becomes an empty list, so the table still gets a collection.
                tableData = dataList.Item1 ?? new List<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto>();
                vPagerInfo.TotalCount = (int)dataList.Item2;
            }
            catch (Exception ex)
            {
                // On failure, tableData and TotalCount keep their earlier values.
                await Message.Error($"加载数据失败: {ex.Message}");
            }
            finally
            {
                // Runs after both success and failure, so loading is always cleared.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new filter may yield fewer pages than the current index, so the search starts at
            // page 1.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/edit/device-maintenance");
        }

        private void OnEditByIdClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/edit/device-maintenance/{id}");
        }

        private async Task OnDeleteByIdClick(Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto row)
        {
            // The message names the device only when DeviceName is not blank or whitespace.
            var msg = !string.IsNullOrWhiteSpace(row.DeviceName)
                ? $"确定要删除「{row.DeviceName}」的养护记录吗？"
                : "确定要删除这条记录吗？";
            if (!await Message.ConfirmDeleteAsync(msg, "确认删除"))
            {
                return;
            }

            try
            {
                // The record is soft-deleted by table name and Id. The reload runs only if this
                // succeeds.
                await Task.Run(() => QualityViewDal.SoftDelete("GspDeviceMaintenance", row.Id));
                await Message.Success("删除成功");
                await BindingDataSource();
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
}
