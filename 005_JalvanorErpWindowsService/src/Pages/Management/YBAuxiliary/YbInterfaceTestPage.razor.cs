/*
 * Blazor page for running three kinds of medical insurance gateway calls by hand: a free-form call
 * by interface number with JSON input, a settlement cancellation (2103) and a transaction reversal
 * (2601). Each button handler checks its required fields. It then passes a closure over the bound
 * fields to RunAsync, which runs the synchronous service call on a thread-pool thread and writes
 * the returned text or the exception into vResultJson. The sign number is prefilled from the
 * current user on initialization and passed to all three calls.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 医保网关调用测试页。
/// 用于手工测试网关接口，自动补齐当前签到号 sign_no。
/// </summary>
[Route("/management/yb/interface-test")]
public partial class YbInterfaceTestPage : ComponentBase
{
    /// <summary>
    /// 当前选中的 Tab Key
    /// </summary>
    private string ActiveTab = "input";

    /// <summary>
    /// 签到号（留空则使用当前登录签到号）
    /// </summary>
    private string vSignNo = "";

    /// <summary>
    /// 返回结果
    /// </summary>
    private string vResultJson = "";

    // ---------- 明文 JSON 调用 ----------
    /// <summary>
    /// 接口编号
    /// </summary>
    private string vInfno = "";

    /// <summary>
    /// 参保地（选填）
    /// </summary>
    private string vInsuplcInput = "";

    /// <summary>
    /// 明文 input JSON
    /// </summary>
    private string vInputJson = "";

    // ---------- 撤销结算模式 ----------
    private string vSetlId = "";
    /// <summary>
    /// Only vSetlId is checked before a 2103 call; these fields are passed as entered, even when
    /// blank.
    /// </summary>
    private string vMdtrtId = "";
    private string vPsnNo2103 = "";
    private string vInsuplc2103 = "";

    // ---------- 冲正模式 ----------
    private string vOinfno = "";
    private string vOmsgid = "";
    private string vPsnNo2601 = "";
    private string vInsuplc2601 = "";

    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;

    [Inject]
    private IMedicalSiService Si { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// 是否正在调用（控制按钮 Loading）
    /// </summary>
    private bool Loading;

    protected override void OnInitialized()
    {
        // If the user or its sign number is null, the field starts empty instead of throwing, and
        // a value can still be typed in.
        vSignNo = CurrentUser?.SignNo ?? "";
    }

    private void OnTabChanged(string key)
    {
        ActiveTab = key;
    }

    /// <summary>
    /// 明文 JSON 调用
    /// </summary>
    private async Task OnInputCallClick()
    {
        if (string.IsNullOrWhiteSpace(vInfno))
        {
            await Message.Warning("请输入接口编号 (infno)");
            return;
        }

        // Empty input is sent unchanged. Non-blank text must parse as a JSON object, so an array
        // such as [1] is rejected here too.
        if (!string.IsNullOrWhiteSpace(vInputJson))
        {
            try
            {
                JObject.Parse(vInputJson.Trim());
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                await Message.Error("input JSON 格式错误: " + ex.Message);
                return;
            }
        }

        // The untrimmed vInputJson is sent, so any surrounding whitespace reaches the service; the
        // trim above only affected validation.
        await RunAsync(() => Si.DebugPostByInput(
            vInfno,
            vInputJson,
            vInsuplcInput,
            vSignNo));
    }

    /// <summary>
    /// 撤销结算（2103）
    /// </summary>
    private async Task On2103CallClick()
    {
        if (string.IsNullOrWhiteSpace(vSetlId))
        {
            await Message.Warning("请输入结算ID (setl_id)");
            return;
        }

        await RunAsync(() => Si.DebugCancelSettlement2103(
            vSetlId,
            vMdtrtId,
            vPsnNo2103,
            vInsuplc2103,
            vSignNo));
    }

    /// <summary>
    /// 交易冲正（2601）
    /// </summary>
    private async Task On2601CallClick()
    {
        // Both original-message fields are required, while person number and insured place may
        // stay blank.
        if (string.IsNullOrWhiteSpace(vOinfno) || string.IsNullOrWhiteSpace(vOmsgid))
        {
            await Message.Warning("请输入原信息编号 (oinfno) 和原消息ID (omsgid)");
            return;
        }

        await RunAsync(() => Si.DebugReverseTransaction2601(
            vOinfno,
            vOmsgid,
            vPsnNo2601,
            vInsuplc2601,
            vSignNo));
    }

    /// <summary>
    /// 统一接口调用
    /// </summary>
    private async Task RunAsync(Func<string> call)
    {
        // Clearing the old result and rerendering before the call shows the loading state right
        // away.
        Loading = true;
        vResultJson = "";
        await InvokeAsync(StateHasChanged);

        try
        {
            // Task.Run keeps the blocking call off the render thread; a null result is shown as
            // placeholder text.
            var result = await Task.Run(call);
            vResultJson = result ?? "(无返回内容)";
        }
        catch (Exception ex)
        {
            // Exceptions are written into the result box instead of propagating, so a failed call
            // does not break the page.
            vResultJson = "// 调用异常:\n" + ex.ToString();
        }
        finally
        {
            // The finally block clears the loading state even after an exception.
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
