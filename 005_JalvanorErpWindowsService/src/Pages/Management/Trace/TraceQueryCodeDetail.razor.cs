/*
 * Code-behind for a Blazor page that looks up trace codes. The user types codes separated by
 * commas or line breaks. The page validates the count and the configured RefEntId, sends every
 * code in one code-detail request through the injected API service, and flattens each returned
 * model into a table row. ViewMode switches between the list, detail and relation views. The
 * detail and relation handlers take their data from the selected row, and both search and reset
 * return the page to the list view.
 */
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Top.Api.Request;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

public partial class TraceQueryCodeDetail : ComponentBase
{
    [Inject] private AliHealthBlazorApiService ApiService { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    private string vCodes = "";
    private bool vLoading;
    private bool vResultShown;
    private string? vRawJson;
    private string? vError;
    private List<CodeRow> vRows = new();

    private ViewState ViewMode = ViewState.List;
    private AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse.CodeFullInfoDtoDomain? DetailModel;
    private string? RelationCode;
    private string CurrentCode = "";

    /// <summary>
    /// Splits on ASCII comma, full-width comma, CR and LF, and counts the non-blank pieces. For
    /// example, "A,B\r\nC" gives A, B and C, so the count is 3. The empty piece between \r and \n
    /// is dropped, and a whitespace-only piece such as " " is not counted.
    /// </summary>
    private int CodeCount
    {
        get
        {
            if (string.IsNullOrWhiteSpace(vCodes)) return 0;
            return vCodes.Split(new[] { ',', '，', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                         .Count(c => !string.IsNullOrWhiteSpace(c));
        }
    }

    private async Task OnSearchClick()
    {
        if (string.IsNullOrWhiteSpace(vCodes))
        {
            await Message.Warning("请输入至少一个追溯码");
            return;
        }
        // CodeCount is recomputed on every access, so the message re-splits the input.
        if (CodeCount > 1000)
        {
            await Message.Warning($"码数量 {CodeCount} 超过 1000 上限");
            return;
        }
        // Stops before building any request when RefEntId is blank.
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // Clears the previous result and renders right away so the loading state shows before the
        // await.
        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        ViewMode = ViewState.List;
        StateHasChanged();

        try
        {
            // Uses the same separators as CodeCount but trims each piece, so " A ，B\n" becomes
            // "A,B".
            var codesParam = string.Join(",",
                vCodes.Split(new[] { ',', '，', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                      .Select(c => c.Trim())
                      .Where(c => !string.IsNullOrEmpty(c)));

            var request = new AlibabaAlihealthDrugtraceTopLsydQueryCodedetailRequest
            {
                RefEntId = ApiService.RefEntId,
                Codes = codesParam,
            };

            // The raw JSON and the error are stored before they are checked, so they stay
            // available for display on failure paths too.
            var (response, rawJson, error) = await ApiService.ExecuteAsync(request);
            vRawJson = rawJson;
            vError = error;

            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            // When the result is missing or not successful, the error text is MsgCode and MsgInfo
            // joined by a full-width colon; null parts concatenate as empty.
            if (response?.Result == null || !response.Result.ResponseSuccess)
            {
                vError = response?.Result?.MsgCode + "：" + response?.Result?.MsgInfo;
                await Message.Error(vError);
                return;
            }

            // Null Models counts as empty, so a successful call with no models still shows an
            // empty table.
            var models = response.Result.Models ?? new List<AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse.CodeFullInfoDtoDomain>();
            vRows = models.Select((m, idx) =>
            {
                // Only the first produce-info entry supplies the batch and expiry; without one,
                // both stay empty.
                var firstProduce = m.CodeProduceInfoDTO?.ProduceInfoList is { Count: > 0 } pl
                    ? pl[0]
                    : null;
                // Index is the 1-based position in the response, and any missing nested value
                // becomes "".
                return new CodeRow
                {
                    Index = idx + 1,
                    Code = m.Code ?? "",
                    PackageLevel = m.PackageLevel ?? "",
                    PhysicName = m.DrugEntBaseDTO?.PhysicName ?? "",
                    ApprovalLicenceNo = m.DrugEntBaseDTO?.ApprovalLicenceNo ?? "",
                    PkgSpecCrit = m.DrugEntBaseDTO?.PkgSpecCrit ?? "",
                    ProduceEntName = m.PUserEntDTO?.EntName ?? "",
                    CodeStatus = m.CodeStatusTypeDTO?.CodeStatus ?? "",
                    BatchNo = firstProduce?.BatchNo ?? "",
                    ExpireDate = firstProduce?.ExpireDate ?? "",
                    Model = m,
                };
            }).ToList();

            vResultShown = true;
        }
        catch (Exception ex)
        {
            // The exception message is kept for display as well as shown in the popup.
            vError = ex.Message;
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            // Runs on the early returns too, so loading is always cleared and the page re-renders.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Leaves DetailModel, RelationCode and CurrentCode as they were.
    /// </summary>
    private void OnResetClick()
    {
        vCodes = "";
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        ViewMode = ViewState.List;
    }

    private void OnViewDetail(CodeRow row)
    {
        // The detail view reads the full response model carried on the row.
        DetailModel = row.Model;
        CurrentCode = row.Code;
        ViewMode = ViewState.Detail;
    }

    private void OnViewRelation(CodeRow row)
    {
        // The relation view gets only the code string; DetailModel is not touched.
        RelationCode = row.Code;
        CurrentCode = row.Code;
        ViewMode = ViewState.Relation;
    }

    private void OnBackToList()
    {
        ViewMode = ViewState.List;
    }

    /// <summary>
    /// Maps single-letter status codes to a label and a tag color. Any other non-blank value is
    /// shown as-is in gray, and a null or blank value gets a fixed placeholder label.
    /// </summary>
    private static (string Text, string Color) MapStatus(string? s) => s switch
    {
        "A" => ("已激活", "green"),
        "I" => ("已核注", "blue"),
        "O" => ("已核销", "orange"),
        "X" => ("已销毁", "red"),
        "N" => ("已停用", "gray"),
        "C" => ("已注销", "red"),
        "E" => ("码不存在", "gray"),
        "B" => ("申请未激活", "gold"),
        _ => (string.IsNullOrWhiteSpace(s) ? "未知" : s!, "gray"),
    };

    private enum ViewState { List, Detail, Relation }

    /// <summary>
    /// One flattened table row; Model keeps the whole response object for the detail view.
    /// </summary>
    private class CodeRow
    {
        public int Index { get; set; }
        public string Code { get; set; } = "";
        public string PackageLevel { get; set; } = "";
        public string PhysicName { get; set; } = "";
        public string ApprovalLicenceNo { get; set; } = "";
        public string PkgSpecCrit { get; set; } = "";
        public string ProduceEntName { get; set; } = "";
        public string CodeStatus { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public string ExpireDate { get; set; } = "";
        public AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse.CodeFullInfoDtoDomain? Model { get; set; }
    }
}
