/*
 * Shows one trace bill's detail in a drawer, loading it from the AliHealth API when the drawer is
 * visible and the bill code is new. OnParametersSetAsync decides when to load or reset, and
 * LoadDetailAsync builds the request, maps each failure to LoadError and stores the result in
 * Model. Loading, LoadError and Model are the state the markup renders, with the two counts
 * derived from Model. Closing only notifies the parent; the reset happens once Visible comes back
 * false.
 */
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public partial class TraceBillDetailDrawer : ComponentBase
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        [Parameter] public string BillCode { get; set; }
        [Parameter] public string AuthRefUserId { get; set; }

        [Inject] private AliHealthBlazorApiService ApiService { get; set; }
        [Inject] private AppMessageService Message { get; set; }

        /// <summary>
        /// Holds the bill code last requested, so later parameter updates for the same code don't
        /// reload; null means nothing is loaded.
        /// </summary>
        private string LastLoadedBillCode;
        private bool Loading;
        private string LoadError;

        private AlibabaAlihealthDrugLsydSearchbillDetailResponse.BillInOutDetailDtoDomain Model;

        private int DrugCount => Model?.BillChkInOutDetailListDTOList?.Count ?? 0;
        private int TraceCodeCount => Model?.Codes?.Count ?? 0;

        protected override async Task OnParametersSetAsync()
        {
            // 打开时按 BillCode 加载
            if (Visible && !string.IsNullOrWhiteSpace(BillCode) && BillCode != LastLoadedBillCode)
            {
                // Set before the await, so a parameter update arriving mid-load with the same code
                // doesn't start a second request.
                LastLoadedBillCode = BillCode;
                await LoadDetailAsync();
            }

            // 关闭时清空
            if (!Visible && LastLoadedBillCode != null)
            {
                // Clearing this means reopening the drawer with the same bill loads it again.
                LastLoadedBillCode = null;
                Model = null;
                LoadError = null;
            }
        }

        private async Task LoadDetailAsync()
        {
            if (string.IsNullOrWhiteSpace(BillCode)) return;
            // Returns before Loading is set, so the error shows without a spinner or request.
            if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
            {
                LoadError = "请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId";
                return;
            }

            Loading = true;
            LoadError = null;
            Model = null;
            // Renders the loading state now, before the await yields.
            StateHasChanged();

            try
            {
                var request = new Top.Api.Request.AlibabaAlihealthDrugLsydSearchbillDetailRequest
                {
                    RefEntId = ApiService.RefEntId,
                    BillCode = BillCode,
                    AuthRefUserId = AuthRefUserId,
                    ShowCode = "1"
                };

                // A non-null error wins over any response; the middle tuple value is ignored.
                var (resp, _, error) = await ApiService
                    .ExecuteAsync<AlibabaAlihealthDrugLsydSearchbillDetailResponse>(request);

                if (error != null)
                {
                    LoadError = error;
                    return;
                }

                if (resp == null || resp.Result == null)
                {
                    LoadError = "接口返回 Result 为空";
                    return;
                }

                if (!resp.Result.ResponseSuccess)
                {
                    LoadError = $"{resp.Result.MsgCode}：{resp.Result.MsgInfo}";
                    return;
                }

                Model = resp.Result.Model;
            }
            catch (Exception ex)
            {
                LoadError = ex.Message;
            }
            finally
            {
                // Runs on the early returns inside try as well, so Loading is always cleared and
                // the result rendered.
                Loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Calls the loader directly, bypassing the LastLoadedBillCode check, so the same bill is
        /// fetched again.
        /// </summary>
        private async Task OnReloadClick()
        {
            await LoadDetailAsync();
        }

        private async Task OnCloseInner()
        {
            if (VisibleChanged.HasDelegate)
                await VisibleChanged.InvokeAsync(false);
        }
    }
}
