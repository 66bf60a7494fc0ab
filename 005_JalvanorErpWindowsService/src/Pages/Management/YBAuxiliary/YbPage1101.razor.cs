/*
 * Runs a Blazor page that looks up one person by code through IMedicalSiService and shows the
 * result. OnSearchClick sends infno 1101 and fills BaseInfo, InsuList and IdetList from the JSON
 * in PsnInfo_Response. OnTreatmentCheckClick sends infno 2001 and maps the returned list into
 * TreatmentItem rows with readable type and fund names. Both use vPersonalCode and
 * CurrentUser.SignNo, run the synchronous service call on a worker thread, and clear their loading
 * flag in finally so the page re-renders on success, error or early return. OnResetClick clears
 * the input and every result.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public partial class YbPage1101 : ComponentBase
{
    /// <summary>
    /// Busy flag for the 1101 search only; TreatmentLoading is kept apart so each button shows its
    /// own progress.
    /// </summary>
    private bool Loading;
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject]
    private IMedicalSiService Si { get; set; } = null!;
    [Inject]
    private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// Bound input read by both queries, so a treatment check uses whatever code is currently
    /// typed.
    /// </summary>
    private string vPersonalCode = "";
    private baseinfo? BaseInfo;
    private List<insuinfo>? InsuList;
    private List<idetinfo>? IdetList;

    // 2001 - 待遇享受检查
    private bool TreatmentLoading;
    private bool ShowTreatmentTable;
    /// <summary>
    /// Display names for fund pay type codes in the 2001 result rows, read only through
    /// GetFundPayTypeName.
    /// </summary>
    private static readonly Dictionary<string, string> FundPayTypeMap = new()
    {
        { "310100", "城镇职工基本医疗保险统筹基金" },
        { "310200", "城镇职工基本医疗保险个人账户基金" },
        { "320100", "公务员医疗补助基金" },
        { "330100", "大额医疗费用补助基金" },
        { "340100", "离休人员医疗保障基金" },
        { "350100", "一至六级残疾军人医疗补助基金" },
        { "390100", "城乡居民基本医疗保险基金" },
        { "390200", "城乡居民大病医疗保险基金" },
        { "610100", "医疗救助基金" }
    };
    private static readonly Dictionary<string, string> TrtChkTypeMap = new()
    {
        { "01", "基金项检查" },
        { "99", "其他检查" }
    };
    /// <summary>
    /// Empty or null codes show as blank. An unknown code shows as itself, e.g. "999999" is
    /// displayed as "999999". 390100 and 390200 map to distinct fund names.
    /// </summary>
    private static string GetFundPayTypeName(string? code) => string.IsNullOrEmpty(code) ? "" : FundPayTypeMap.GetValueOrDefault(code, code);
    /// <summary>
    /// Same fallback as the fund name: null or "" gives "", "99" gives its name, an unmapped "02"
    /// stays "02".
    /// </summary>
    private static string GetTrtChkTypeName(string? code) => string.IsNullOrEmpty(code) ? "" : TrtChkTypeMap.GetValueOrDefault(code, code);
    private List<TreatmentItem> TreatmentData = [];
    /// <summary>
    /// One display row per trtinfo. Each raw code is kept beside its looked-up name, and every null
    /// field becomes "" before binding.
    /// </summary>
    private class TreatmentItem
    {
        public string PsnNo { get; set; } = "";
        public string TrtChkType { get; set; } = "";
        public string TrtChkTypeName { get; set; } = "";
        public string FundPayType { get; set; } = "";
        public string FundPayTypeName { get; set; } = "";
        public string TrtEnjymntFlag { get; set; } = "";
        public string Begndate { get; set; } = "";
        public string Enddate { get; set; } = "";
        public string TrtChkRslt { get; set; } = "";
    }

    private async Task OnSearchClick()
    {
        // Checked before any state changes, so an empty code leaves earlier results on screen.
        if (string.IsNullOrEmpty(vPersonalCode))
        {
            await Message.Warning("请输入人员编号");
            return;
        }

        Loading = true;
        // Earlier results are cleared and rendered away before the call, so a failed search never
        // shows the previous person.
        BaseInfo = null;
        InsuList = null;
        IdetList = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            SiInterfaceParameter para = new();
            para.Input.infno = "1101";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Person.PersonalCode = vPersonalCode ?? string.Empty;
            // The service fills para by ref and is synchronous. Task.Run keeps it off the render
            // thread, and para.Output is read only after the await.
            await Task.Run(() => Si.GetRemainAmount(ref para));

            // A non-empty Error takes precedence over any response payload. The return still runs
            // the finally block.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }

            // 解析人员信息 JSON
            if (!string.IsNullOrEmpty(para.Output.PsnInfo_Response))
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<DtoResult_1101>(para.Output.PsnInfo_Response);
                    if (result != null)
                    {
                        BaseInfo = result.baseinfo;
                        InsuList = result.insuinfo;
                        IdetList = result.idetinfo;
                    }
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnTreatmentCheckClick()
    {
        TreatmentLoading = true;
        // Hides the old table while loading. It shows again only once mapping completes at the end
        // of the try block.
        ShowTreatmentTable = false;
        await InvokeAsync(StateHasChanged);

        try
        {
            SiInterfaceParameter para = new();
            para.Input.infno = "2001";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Person.PersonalCode = vPersonalCode ?? string.Empty;
            await Task.Run(() => Si.GetOperatorList(ref para));

            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("待遇检查失败: " + para.Output.Error);
                return;
            }

            List<trtinfo> rawItems;
            if (para.Output.listObject != null)
            {
                // listObject is turned into List<trtinfo> by a JSON round trip, whatever type it
                // holds; a null result becomes an empty list.
                rawItems = JsonConvert.DeserializeObject<List<trtinfo>>(JsonConvert.SerializeObject(para.Output.listObject)) ?? [];
            }
            else
            {
                rawItems = [];
            }

            TreatmentData = rawItems.Select(x => new TreatmentItem
            {
                PsnNo = x.psn_no ?? "",
                TrtChkType = x.trt_chk_type ?? "",
                TrtChkTypeName = GetTrtChkTypeName(x.trt_chk_type),
                FundPayType = x.fund_pay_type ?? "",
                FundPayTypeName = GetFundPayTypeName(x.fund_pay_type),
                TrtEnjymntFlag = x.trt_enjymnt_flag ?? "",
                Begndate = x.begndate ?? "",
                Enddate = x.enddate ?? "",
                TrtChkRslt = x.trt_chk_rslt ?? ""
            }).ToList();
            ShowTreatmentTable = true;
        }
        catch (Exception ex)
        {
            await Message.Error("待遇检查失败: " + ex.Message);
        }
        finally
        {
            TreatmentLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Blazor re-renders after this synchronous handler returns. The loading flags are left as they
    /// are.
    /// </summary>
    private void OnResetClick()
    {
        vPersonalCode = "";
        BaseInfo = null;
        InsuList = null;
        IdetList = null;
        TreatmentData = [];
        ShowTreatmentTable = false;
    }
}
