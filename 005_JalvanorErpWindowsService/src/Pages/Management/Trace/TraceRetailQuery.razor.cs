/*
 * Code-behind for a Blazor page that searches a remote retail-bill service by date range and an
 * optional bill code, then shows the results in a paged list. Search resets to page 1 and calls
 * LoadDataAsync. A page change calls it with the current pager. LoadDataAsync checks the inputs,
 * clears earlier results, builds the request from vPagerInfo, and writes back the rows, the total
 * and any error. A row's detail click records its keys for the detail view, and reset restores the
 * defaults without querying.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Top.Api.Request;
using Top.Api.Response;

using AppPagination = Jalvanor.Erp.Windows.Service.Shared.AppPagination;
using BillChkInOutDoDomain = Top.Api.Response.AlibabaAlihealthDrugLsydRetailSearchbillResponse.BillChkInOutDoDomain;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

/// <summary>
/// 码上放心 · 零售单查询（alibaba.alihealth.drug.lsyd.retail.searchbill）
/// 列出查询结果，点「详细信息」下探表体。
/// </summary>
[Route("/management/trace/retail-searchbill")]
partial class TraceRetailQuery
{
    [Inject] DateInitService DateInit { get; set; }
    [Inject] AliHealthBlazorApiService ApiService { get; set; }
    [Inject] AppMessageService Message { get; set; }

    private DateTime? vBeginDate;
    private DateTime? vEndDate;
    private string vBillCode = "";

    private bool vLoading;
    private bool vResultShown;                    // 用于控制空状态文案
    /// <summary>
    /// Set from ExecuteAsync before the error check, so it holds the raw response even when the
    /// call reports an error.
    /// </summary>
    private string vRawJson;
    private string vError;

    private long vTotal;
    private List<BillChkInOutDoDomain> vRows = new();
    /// <summary>
    /// Shared by request building, where PageIndex and PageSize become CurPage and PageSize, and by
    /// result handling, which writes Total.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
        Total = 0,
    };

    // 表体详情用
    private bool vDetailVisible;
    private string vDetailBillCode;
    private string vDetailAuthRefUserId;

    protected override void OnInitialized()
    {
        vBeginDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
    }

    private async Task OnSearchClick()
    {
        // A new search starts from the first page rather than the page of the previous result.
        vPagerInfo.PageIndex = 1;
        await LoadDataAsync();
    }

    /// <summary>
    /// Keeps the current PageIndex and reloads with whatever vPagerInfo holds.
    /// </summary>
    private async Task OnPageChanged()
    {
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        // These checks return before any state is cleared, so the previous results stay on screen.
        if (!vBeginDate.HasValue || !vEndDate.HasValue)
        {
            await Message.Warning("请选择开始日期和结束日期");
            return;
        }
        if (vBeginDate.Value > vEndDate.Value)
        {
            await Message.Warning("开始日期不能晚于结束日期");
            return;
        }

        // 若未配 RefEntId，提前拦截给出明确提示
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        // Renders the loading flag and the emptied list before the awaited call.
        StateHasChanged();

        try
        {
            var request = new AlibabaAlihealthDrugLsydRetailSearchbillRequest
            {
                RefEntId = ApiService.RefEntId,
                BeginDate = vBeginDate.Value.ToString("yyyy-MM-dd"),
                EndDate = vEndDate.Value.ToString("yyyy-MM-dd"),
                BillType = "A",
                BillCode = string.IsNullOrWhiteSpace(vBillCode) ? null : vBillCode.Trim(),
                CurPage = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            var (response, rawJson, error) = await ApiService.ExecuteAsync(request);
            vRawJson = rawJson;
            vError = error;

            // Each of the three failure paths sets vError and returns with vRows empty and
            // vResultShown false.
            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            if (response?.Result == null)
            {
                vError = "接口返回 Result 为空";
                await Message.Error(vError);
                return;
            }

            if (!response.Result.ResponseSuccess)
            {
                vError = $"{response.Result.MsgCode}：{response.Result.MsgInfo}";
                await Message.Error(vError);
                return;
            }

            // A missing Model yields a total of 0 and an empty list instead of a null reference.
            vTotal = response.Result.Model?.TotalNum ?? 0;
            vRows = response.Result.Model?.ResultList ?? new List<BillChkInOutDoDomain>();
            vPagerInfo.Total = (int)vTotal;
            vResultShown = true;
        }
        catch (Exception ex)
        {
            vError = ex.Message;
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            // Finally also runs after the early returns above, so loading is cleared on every
            // path.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only records the row's bill code and user id and opens the detail view; no query is made
    /// here.
    /// </summary>
    private void OnShowDetailClick(BillChkInOutDoDomain row)
    {
        vDetailBillCode = row.BillCode;
        vDetailAuthRefUserId = row.RefUserId;
        vDetailVisible = true;
    }

    /// <summary>
    /// Unlike search, this sends no request and leaves the detail fields as they were.
    /// </summary>
    private void OnResetClick()
    {
        vBeginDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vBillCode = "";
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        vTotal = 0;
        vPagerInfo.PageIndex = 1;
        vPagerInfo.PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize;
        vPagerInfo.Total = 0;
    }
}
