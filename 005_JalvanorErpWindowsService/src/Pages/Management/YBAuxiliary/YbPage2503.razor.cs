/*
 * Backs a Blazor page that files and withdraws outpatient special-disease records for one person
 * number and keeps a local copy of each filing. The form fields feed OnRegisterClick, which calls
 * the medical insurance service twice in order: a 1101 call whose output supplies the insurance
 * type, then a 2503 call that returns a serial number stored with the new local row. OnCancelClick
 * sends a 2504 call with a selected row's serial number before deleting that row locally, while
 * OnDeleteClick removes only the local row after confirmation. Each successful change reloads the
 * table through BindingDataSource, and the Loading and Submitting flags wrap the work and are
 * pushed to the view with StateHasChanged.
 */
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json.Linq;
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 2503 门诊特殊病种备案.
/// 两阶段处理：第一阶段判断人员属性，第二阶段提交病种/主诊医师/备案时间.
/// </summary>
public partial class YbPage2503 : ComponentBase
{
   /// <summary>
   /// The properties are null-forgiven because the framework injects them before OnInitializedAsync
   /// runs.
   /// </summary>
   [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private Yb2503Dal Yb2503Dal { get; set; } = null!;
    [Inject] private IMedicalSiService Si { get; set; } = null!;
    [Inject] private ModalService ModalService { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// vPsnNo is both the search key for the table and the person sent with every service call made
    /// from the form; strings start empty, yet the calls below still guard them with ??
    /// string.Empty.
    /// </summary>
    private string vPsnNo = "";
    private string vDiseCode = "";
    private string vDiseName = "";
    private string vInsuplcAdmdvs = "";
    /// <summary>
    /// Both dates default to today and are sent and stored as yyyy-MM-dd; a cleared date becomes an
    /// empty string, e.g. a null vBegnDate yields "" for the begin date.
    /// </summary>
    private DateTime? vBegnDate = DateTime.Today;
    private DateTime? vUpdtDate = DateTime.Today;
    private string vDoctorName = "";
    private string vDiseBigName = "";
    private string vDiseSmallName = "";
    private string vDiseBigCode = "";

    /// <summary>
    /// TableData is replaced as a whole on each load; cancel and delete read only the first entry
    /// of SelectedRows, so further selected rows are ignored.
    /// </summary>
    private List<Yb2503Entity> TableData = new();
    private List<Yb2503Entity> SelectedRows = new();
    /// <summary>
    /// Loading covers table loads; Submitting covers the service calls in register and cancel, but
    /// not the local-only delete.
    /// </summary>
    private bool Loading = false;
    private bool Submitting = false;

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// 绑定数据源（按人员编号查询备案历史）.
    /// </summary>
    private async Task BindingDataSource()
    {
        // The flag is rendered before the query starts, and finally resets it even when the query
        // throws, so the table cannot stay in the loading state.
        Loading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The DAL call is synchronous, so it runs off the UI thread. An empty vPsnNo is passed
            // through as given, both on first load and on search; no pager, so every match is listed.
            var (rows, _) = await Task.Run(() => Yb2503Dal.GetList(vPsnNo, null));
            TableData = rows;
        }
        catch (Exception ex)
        {
            // On failure TableData keeps the rows from the previous successful load, since it is
            // assigned only after GetList returns.
            await Message.Error($"加载备案列表失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnSearchClick()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// 选择病种：此处简化为提示用户前往「门诊慢特病种目录」页面挑选，
    /// 之后再将病种编码手动回填到本页。
    /// </summary>
    private async Task OnPickDiseaseClick()
    {
        await Message.Info("请在 门诊慢特病种目录查询 页面选择病种编码后手动填入");
    }

    /// <summary>
    /// 备案：先验证人员信息，再向医保中心备案并保存到本地.
    /// </summary>
    private async Task OnRegisterClick()
    {
        // The checks run in this order and stop at the first failure, before Submitting is set, so
        // a rejected form never shows the busy state; the sign-in number is required by both
        // service calls.
        if (string.IsNullOrWhiteSpace(vPsnNo)) { await Message.Warning("人员编号不能为空"); return; }
        if (string.IsNullOrWhiteSpace(vDiseCode)) { await Message.Warning("请先选择或填入病种编码"); return; }
        if (string.IsNullOrWhiteSpace(CurrentUser.SignNo)) { await Message.Warning("请先去签到！"); return; }

        Submitting = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // 第一阶段：判断人员属性
            var validatePara = new SiInterfaceParameter();
            validatePara.Input.infno = "1101";
            validatePara.Input.sign_no = CurrentUser.SignNo;
            validatePara.Input.insuplc_admdvs = vInsuplcAdmdvs ?? string.Empty;
            validatePara.Person.PersonalCode = vPsnNo ?? string.Empty;
            // The parameter is passed by ref inside Task.Run, so the service fills
            // validatePara.Output on a worker thread and the await makes it readable here; a
            // non-empty Output.Error ends the method before any filing is attempted.
            await Task.Run(() => Si.GetRemainAmount(ref validatePara));
            if (!string.IsNullOrEmpty(validatePara.Output.Error))
            {
                await Message.Error($"人员信息验证失败: {validatePara.Output.Error}");
                return;
            }
            // The insurance type is taken from insuinfo first; if that is empty, the raw
            // Output.Obj is turned into JSON and its top-level insutype key is read, and any error
            // there is swallowed, leaving an empty insutype that is still saved.
            var insutype = validatePara.Output.insuinfo?.insutype ?? string.Empty;
            if (string.IsNullOrEmpty(insutype) && validatePara.Output.Obj is not null)
            {
                try
                {
                    var ob = JObject.FromObject(validatePara.Output.Obj);
                    insutype = ob["insutype"]?.ToString() ?? string.Empty;
                }
                catch { /* ignore */ }
            }

            // 构造病种实体（从选中/填入的值）
            var dise = new Yb1309Entity
            {
                opsp_dise_code = vDiseCode ?? string.Empty,
                opsp_dise_name = vDiseName ?? string.Empty,
                opsp_dise_bigname = vDiseBigName ?? string.Empty,
                opsp_dise_smallname = vDiseSmallName ?? string.Empty,
                opsp_dise_bigcode = vDiseBigCode ?? string.Empty,
                admdvs = vInsuplcAdmdvs ?? string.Empty
            };

            // 第二阶段：执行备案
            var regPara = new SiInterfaceParameter();
            regPara.Input.infno = "2503";
            regPara.Input.sign_no = CurrentUser.SignNo;
            regPara.Input.insuplc_admdvs = vInsuplcAdmdvs ?? string.Empty;
            regPara.Person.PersonalCode = vPsnNo ?? string.Empty;
            // The doctor name travels to the service only through Staff.DocName.
            regPara.Staff.DocName = vDoctorName ?? string.Empty;

            // vUpdtDate feeds the hosp_ide_date argument and column, and vBegnDate the begin date;
            // the same formatted strings are written to the local row.
            var hospIdeDate = vUpdtDate?.ToString("yyyy-MM-dd") ?? string.Empty;
            var begnDate = vBegnDate?.ToString("yyyy-MM-dd") ?? string.Empty;

            string trtDclaDetlSn = string.Empty;
            // The returned serial number is captured through the lambda, and a null result becomes
            // an empty string, which later makes OnCancelClick refuse this row.
            await Task.Run(() => trtDclaDetlSn = Si.GetManBingRegister(ref regPara, dise, hospIdeDate, begnDate) ?? string.Empty);
            if (!string.IsNullOrEmpty(regPara.Output.Error))
            {
                await Message.Error($"备案失败: {regPara.Output.Error}");
                return;
            }

            // 本地入库
            var newEntity = new Yb2503Entity
            {
                ID = Guid.NewGuid().ToString(),
                psn_no = vPsnNo,
                trt_dcla_detl_sn = trtDclaDetlSn,
                insutype = insutype,
                opsp_dise_code = vDiseCode,
                opsp_dise_bigname = vDiseBigName,
                opsp_dise_smallname = vDiseSmallName,
                hosp_ide_date = vUpdtDate?.ToString("yyyy-MM-dd") ?? "",
                diag_dr_codg = "",
                diag_dr_name = vDoctorName,
                begndate = vBegnDate?.ToString("yyyy-MM-dd") ?? "",
                opsp_dise_name = vDiseName,
                opsp_dise_bigcode = vDiseBigCode,
                admdvs = vInsuplcAdmdvs,
            };
            // The local row gets a new GUID as ID, the serial number from the filing and the
            // insurance type from the first call, with diag_dr_codg left empty; more than zero
            // affected rows counts as success, otherwise the filing exists at the service but not
            // locally.
            var ok = await Task.Run(() => Yb2503Dal.Insert(newEntity) > 0);
            if (ok)
            {
                await Message.Success("备案成功！");
                // ClearForm keeps vPsnNo, the doctor and the dates, so the reload right after it
                // lists the same person's records, including the new one.
                ClearForm();
                await BindingDataSource();
            }
            else
            {
                await Message.Error("备案信息保存到本地失败");
            }
        }
        catch (WebViewBridgeNotAvailableException)
        {
            await Message.Warning("该功能需要在客户端执行（需调用本地医保接口DLL）");
        }
        catch (Exception ex)
        {
            await Message.Error($"备案失败: {ex.Message}");
        }
        finally
        {
            Submitting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// 撤销：向医保中心撤销备案并删除本地记录.
    /// </summary>
    private async Task OnCancelClick()
    {
        // Cancel uses the selected row's own admdvs and psn_no rather than the form fields, so
        // whatever is typed in the form does not affect it.
        var selected = SelectedRows.FirstOrDefault();
        if (selected is null) { await Message.Warning("请先选中一条备案记录"); return; }
        if (string.IsNullOrWhiteSpace(selected.trt_dcla_detl_sn)) { await Message.Warning("该记录没有备案流水号，无法撤销"); return; }
        if (string.IsNullOrWhiteSpace(CurrentUser.SignNo)) { await Message.Warning("请先去签到！"); return; }

        Submitting = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var cancelPara = new SiInterfaceParameter();
            cancelPara.Input.infno = "2504";
            cancelPara.Input.sign_no = CurrentUser.SignNo;
            cancelPara.Input.insuplc_admdvs = selected.admdvs ?? string.Empty;
            cancelPara.Person.PersonalCode = selected.psn_no ?? string.Empty;
            // The local row is deleted only after the service reports no error; an error leaves it
            // in place and in the table.
            await Task.Run(() => Si.GetManBingCancel(ref cancelPara, selected.trt_dcla_detl_sn));
            if (!string.IsNullOrEmpty(cancelPara.Output.Error))
            {
                await Message.Error($"撤销失败: {cancelPara.Output.Error}");
                return;
            }
            // A delete that affects zero rows shows no message and skips the reload.
            var ok = await Task.Run(() => Yb2503Dal.DeleteById(selected.ID) > 0);
            if (ok)
            {
                await Message.Success("撤销成功！");
                await BindingDataSource();
            }
        }
        catch (WebViewBridgeNotAvailableException)
        { await Message.Warning("该功能需要在客户端执行（需调用本地医保接口DLL）"); }
        catch (Exception ex)
        { await Message.Error($"撤销失败: {ex.Message}"); }
        finally
        {
            Submitting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnDeleteClick()
    {
        var selected = SelectedRows.FirstOrDefault();
        if (selected is null) { await Message.Warning("请先选中一条备案记录"); return; }
        // Confirmation is awaited before any work, and declining returns with nothing changed;
        // this path touches only the local database and sets neither flag.
        var confirmed = await  ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确认要删除该备案记录吗？（仅删除本地记录，不撤销医保中心备案）"
        });
        if (!confirmed) return;

        try
        {
            var ok = await Task.Run(() => Yb2503Dal.DeleteById(selected.ID) > 0);
            if (ok)
            {
                await Message.Success("删除成功！");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("删除失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Resets only the disease fields and the region code.
    /// </summary>
    private void ClearForm()
    {
        vDiseCode = ""; vDiseName = ""; vDiseBigName = ""; vDiseSmallName = ""; vDiseBigCode = "";
        vInsuplcAdmdvs = "";
    }
}
