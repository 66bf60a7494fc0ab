/*
 * Queries the drug-trace service for failed codes in partially processed bills and shows them as a
 * paged, numbered table. Users can filter by bill code, code and error code. Search and page
 * changes both go through LoadDataAsync: search first resets to page 1, while a page change keeps
 * the page the pager has set. LoadDataAsync keeps the raw JSON and error text of each call for
 * display. Reset clears the filters and results locally without calling the service.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Top.Api.Request;
using Top.Api.Response;
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

/// <summary>
/// 部分处理成功单据 - 查询配置失败码明细
/// API: LsydListbillprocesspartsuccess
/// </summary>
public partial class TraceListBillProcessPartSuccess
{
    /// <summary>
    /// A flattened result row with null fields mapped to empty strings; Index is 1-based and counts
    /// across pages, not within the page.
    /// </summary>
    private class FailCodeRow
    {
        public int Index { get; set; }
        public string Code { get; set; } = "";
        public string ErrorCode { get; set; } = "";
        public string ErrorCodeDesc { get; set; } = "";
        public string ProcessStatusReasonDesc { get; set; } = "";
        public string LastProcessDateDesc { get; set; } = "";
    }

    [Inject]
    private AliHealthBlazorApiService ApiService { get; set; } = default!;

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    // ─── 查询参数 ───
    private string vBillCode = "";
    private string vCode = "";
    private string vErrorCode = "";

    // ─── 结果 ───
    private List<FailCodeRow> vRows = new();
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    private bool vLoading;
    private bool vResultShown;
    private string? vRawJson;
    private string? vError;

    /// <summary>
    /// Example: 45 records at 20 per page gives ceil(2.25) = 3 pages. Zero records, or a page size
    /// of 0, still gives 1 page.
    /// </summary>
    private int TotalPages => vPagerInfo.PageSize > 0
        ? Math.Max(1, (int)Math.Ceiling((double)vPagerInfo.TotalCount / vPagerInfo.PageSize))
        : 1;

    private async Task OnSearchClick()
    {
        // New filters restart at page 1, so an old page index cannot point beyond the new result
        // set.
        vPagerInfo.PageIndex = 1;
        await LoadDataAsync();
    }

    private async Task OnPageChanged()
    {
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        // Stops before any state is cleared, so earlier results stay on screen.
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
        // Re-renders now so the loading state and cleared table appear before the call is awaited.
        StateHasChanged();

        try
        {
            // Blank filters are sent as null to leave them unset; other filters are trimmed.
            var request = new AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessRequest
            {
                RefEntId = ApiService.RefEntId,
                Page = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize,
                BillCode = string.IsNullOrWhiteSpace(vBillCode) ? null : vBillCode.Trim(),
                Code = string.IsNullOrWhiteSpace(vCode) ? null : vCode.Trim(),
                ErrorCode = string.IsNullOrWhiteSpace(vErrorCode) ? null : vErrorCode.Trim()
            };

            var (response, rawJson, error) = await ApiService.ExecuteAsync<AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessResponse>(request);
            vRawJson = rawJson;
            vError = error;

            // Three kinds of failure are checked in turn: a transport or service error, a missing
            // response, and a response flagged as unsuccessful. Each one returns early, but the
            // finally block still ends loading.
            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            if (response == null)
            {
                vError = "接口未返回响应";
                await Message.Error(vError);
                return;
            }

            if (!response.ResponseSuccess)
            {
                vError = $"{response.MsgCode}：{response.MsgInfo}";
                await Message.Error(vError);
                return;
            }

            var model = response.Model;
            // A null model or result list yields an empty table rather than an exception.
            var items = model?.Result ?? new List<AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessResponse.BillProcessPartSuccessExcelDTODomain>();

            // Example: page 3 with size 20 gives startIdx 40, so the rows are numbered 41 to 60.
            var startIdx = (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize;
            vRows = items.Select((m, idx) => new FailCodeRow
            {
                Index = startIdx + idx + 1,
                Code = m.Code ?? "",
                ErrorCode = m.ErrorCode ?? "",
                ErrorCodeDesc = m.ErrorCodeDesc ?? "",
                ProcessStatusReasonDesc = m.ProcessStatusReasonDesc ?? "",
                LastProcessDateDesc = m.LastProcessDateDesc ?? ""
            }).ToList();

            // A missing total count is treated as 0, which gives TotalPages 1.
            vPagerInfo.TotalCount = model?.TotalNum ?? 0;

            vResultShown = true;
        }
        catch (Exception ex)
        {
            vError = ex.Message;
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            // Runs on the early returns as well, so the loading flag is always cleared.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Resets only local state; no request is sent until the next search.
    /// </summary>
    private void OnResetClick()
    {
        vBillCode = "";
        vCode = "";
        vErrorCode = "";
        vPagerInfo.PageIndex = 1;
        vPagerInfo.PageSize = PagerInfo.DefaultListPageSize;
        vPagerInfo.TotalCount = 0;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
    }
}
