/*
 * Lists staff medical check records for a date range and keyword, one page at a time, and lets the
 * user add, edit or delete them. On start the default dates are set, then the first load runs.
 * Search, delete and startup all reload through BindingDataSource, which reads the filter fields
 * and vPagerInfo. Add and edit only navigate to the edit route, passing the record id when
 * editing.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/staff-medical")]
    public partial class QualityStaffMedicalList : ComponentBase
    {
        [Inject] DateInitService DateInit { get; set; }
        [Inject] GspBodycheckDal GspBodycheckDal { get; set; }
        [Inject] QualityViewDal QualityViewDal { get; set; }
        [Inject] ModalService Modal { get; set; }
        [Inject] AppMessageService Message { get; set; }
        [Inject] ModelCreatorService ModelCreator { get; set; }
        [Inject] NavigationManager Navigation { get; set; }

        private List<GspBodycheckDto> tableData = new();
        private List<GspBodycheckDto> SelectedRows = new();
        private bool vMultiSelect = false;
        private bool loading = false;
        private string vKeyword = "";
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        /// <summary>
        /// The page index and size are sent with each query, and TotalCount is written back here
        /// after each load.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // A fresh parameter is built on every call from the current filter fields. Its
                // PagerInfo is a new object that copies only the index and size.
                var param = ModelCreator.Create<BaseGetParam>();
                param.StartTime = vStartTime;
                param.EndTime = vEndTime;
                param.Keyword = vKeyword;
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };
                // Task.Run moves the synchronous DAL call onto the thread pool.
                var result = await Task.Run(() => GspBodycheckDal.GetGspBodycheckList(param));
                // A null result gives an empty table and a total of zero.
                tableData = result?.Values ?? new List<GspBodycheckDto>();
                vPagerInfo.TotalCount = result?.TotalCount ?? 0;
            }
            catch (Exception ex)
            {
                // On failure, tableData and TotalCount keep their previous values.
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                // This clears the loading flag whether the load succeeded or failed.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Going back to page one stops a stale index from outrunning a smaller result, for
            // example page 5 of a new filter that has only 2 pages.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/staff-medical/edit", false, false);
        }

        private void OnEditClick(System.Guid id)
        {
            Navigation.NavigateTo($"/management/quality/staff-medical/edit/{id}", false, false);
        }

        private async Task OnDeleteClick(GspBodycheckDto row)
        {
            // The confirmation names the user when UserName has text, and uses a generic prompt
            // otherwise.
            var msg = !string.IsNullOrWhiteSpace(row.UserName)
                ? $"确定要删除「{row.UserName}」的体检记录吗？"
                : "确定要删除该记录吗？";
            if (!await Message.ConfirmDeleteAsync(msg, "确认删除"))
                return;
            try
            {
                var deleteParam = ModelCreator.Create<BaseDeleteParam>();
                deleteParam.Id = row.Id;
                await Task.Run(() => GspBodycheckDal.Delete(deleteParam));
                // Reloading after the delete keeps the rows and total count in line with the data
                // store.
                await BindingDataSource();
                await Message.Success("删除成功");
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
