/*
 * Tracks scan-based verification of the trace codes a host component supplies in Codes. It marks
 * matching items verified, keeps a deduplicated tally of scanned codes that are not in the list,
 * and shows a coloured feedback message for each outcome. Scanning, one-click pass and reset all
 * change the shared Codes items in place. They notify the host through OnChanged only when
 * verification state actually changes, and then request a re-render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class TraceCodeVerifyWorkspace
{

    /// <summary>需要核验的追溯码详情列表（宿主把查询结果灌进来）</summary>
    [Parameter] public List<TraceCodeDetailItem> Codes { get; set; } = new();

    /// <summary>发生核验状态变化时（扫码命中/一键通过/重置）触发，宿主可用来刷新外部按钮文案、禁用态等</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>外部扫码框内部维护的扫描码（双向不需要，仅组件自身输入）</summary>
    private string vScanCode = "";

    /// <summary>扫码反馈消息</summary>
    private string ScanMessage = "";
    /// <summary>
    /// These three colours are set together by SetScanResult from its type argument; any other type
    /// leaves the previous colours in place.
    /// </summary>
    private string ScanMessageBg = "";
    private string ScanMessageBorder = "";
    private string ScanMessageColor = "";

    /// <summary>列表外扫描的码（单据列表里没维护也要记下来）</summary>
    private List<TraceCodeUnknownCode> UnknownCodes = new();

    /// <summary>宿主可注入的额外按钮（RenderFragment），用于复用组件里宿主独有的逻辑（如快捷附码随附按钮）</summary>
    [Parameter] public RenderFragment ExtraActions { get; set; }

    /// <summary>核验完成百分比（供进度条/统计用）</summary>
    private int VerifyPercent => Codes.Count > 0 ? (int)Math.Round(Codes.Count(c => c.IsVerified) * 100.0 / Codes.Count) : 0;

    private async Task OnScanEnter()
    {
        if (string.IsNullOrWhiteSpace(vScanCode)) return;
        // The input is trimmed and then cleared before matching, so the next scan starts on an
        // empty box whatever the result.
        var scanCode = vScanCode.Trim();
        vScanCode = "";

        // Matching is exact and case-sensitive on the trimmed code; the first list item with that
        // code is used.
        var match = Codes.FirstOrDefault(c => c.Code == scanCode);
        if (match != null)
        {
            if (match.IsVerified)
            {
                SetScanResult($"该码已核验过：{match.GoodName}", "warning");
            }
            else
            {
                match.IsVerified = true;
                // The count is taken after marking, so with 3 of 5 already verified the message
                // reads (4/5).
                var verifiedCount = Codes.Count(c => c.IsVerified);
                SetScanResult($"✅ 核验通过 ({verifiedCount}/{Codes.Count})：{match.GoodName}", "success");
                await OnChanged.InvokeAsync();
            }
        }
        else
        {
            // A repeated unknown code only raises its count and shows a warning. A new one is
            // stored with its local scan time and shown as an error.
            var unknown = UnknownCodes.FirstOrDefault(u => u.Code == scanCode);
            if (unknown != null)
            {
                unknown.Count++;
                SetScanResult($"⚠️ 列表外码（已扫 {unknown.Count} 次）", "warning");
            }
            else
            {
                UnknownCodes.Add(new TraceCodeUnknownCode { Code = scanCode, ScannedAt = DateTime.Now });
                SetScanResult("⚠️ 该码不在当前单据列表中", "error");
            }
        }

        await InvokeAsync(StateHasChanged);
    }


    private async Task OnResetVerifyClick()
    {
        // Reset clears the message text but not its colours, and always notifies the host.
        foreach (var d in Codes) d.IsVerified = false;
        UnknownCodes = new List<TraceCodeUnknownCode>();
        ScanMessage = "";
        await OnChanged.InvokeAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnPassAllClick()
    {
        // An empty list returns without notifying the host or re-rendering.
        if (Codes.Count == 0) return;
        var passedCount = 0;
        foreach (var d in Codes)
        {
            if (!d.IsVerified)
            {
                d.IsVerified = true;
                passedCount++;
            }
        }
        // If every code was already verified, the message stays as it was and the host is not
        // notified. With 5 codes and 2 verified, passedCount is 3 and the message ends (5/5).
        if (passedCount > 0)
        {
            SetScanResult($"✅ 已一键通过 {passedCount} 条追溯码 ({Codes.Count}/{Codes.Count})", "success");
            await OnChanged.InvokeAsync();
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnRemoveUnknownCodeClick(string code)
    {
        // This removes every unknown entry with that code.
        UnknownCodes.RemoveAll(u => u.Code == code);
        await InvokeAsync(StateHasChanged);
    }

    private void SetScanResult(string msg, string type)
    {
        ScanMessage = msg;
        switch (type)
        {
            case "success":
                ScanMessageBg = "#f6ffed"; ScanMessageBorder = "#b7eb8f"; ScanMessageColor = "#389e0d";
                break;
            case "warning":
                ScanMessageBg = "#fffbe6"; ScanMessageBorder = "#ffe58f"; ScanMessageColor = "#d48806";
                break;
            case "error":
                ScanMessageBg = "#fff2f0"; ScanMessageBorder = "#ffccc7"; ScanMessageColor = "#cf1322";
                break;
        }
    }
}
