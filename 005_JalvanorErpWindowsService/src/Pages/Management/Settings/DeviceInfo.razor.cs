/*
 * Renders a management page that shows a snapshot of the host machine, the operating system,
 * process memory and garbage-collector counters, and the fixed disks. The page is built by hand
 * with RenderTreeBuilder instead of Razor markup. The Load methods read Environment, GC,
 * RuntimeInformation and DriveInfo on initialization and again on each refresh, and store
 * formatted strings in the v-prefixed fields and the DriveInfos list. BuildRenderTree reads only
 * those stored values: it nests four cards inside a FrameContainer, fills each card with a row
 * builder, and wraps each helper's output in a region so the helper can number its frames from
 * zero. The copy button turns the same stored values into plain text and sends it to the browser
 * clipboard through JS interop.
 */
using AntDesign;
using AntDesign.Internal;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using OneOf.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// A routable component that overrides BuildRenderTree directly, so the methods below write every
/// frame, attribute and sequence number themselves.
/// </summary>
[Route("/management/settings/device")]
public class DeviceInfo : ComponentBase
{
    /// <summary>
    /// Used only to call the browser clipboard API when copying.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Shows the success and error toasts for loading, refreshing and copying.
    /// </summary>
    [Inject]
    private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// Each snapshot field is written by one Load method and read by both the row builders and the
    /// copy handler, so the page and the copied text come from the same load. Strings start empty,
    /// so a render before loading shows blank values.
    /// </summary>
    private string vDeviceName = "";
    private int vProcessorCount;
    private string vTotalRAM = "";
    private string vSystemType = "";
    private string vOsEdition = "";
    private string vOsVersion = "";
    private string vOsBuild = "";
    private string vDotnetRuntime = "";
    private string vWorkingSetMB = "";
    /// <summary>
    /// Working set as a percentage of the memory the GC reports as available. It picks the badge
    /// colour and stays 0 when that total is unknown.
    /// </summary>
    private double vWorkingSetPct;
    private string vGcMemory = "";
    private int vGcGen0;
    private int vGcGen1;
    private int vGcGen2;
    private string vUptime = "";
    /// <summary>
    /// LoadDiskInfo rebuilds this list in place. An empty list makes the disk card show a
    /// placeholder.
    /// </summary>
    private List<DriveInfoModel> DriveInfos = new();

    /// <summary>
    /// These inline SVG icons are inserted as raw markup into the top bar and the card headers.
    /// </summary>
    private const string TopBarIcon =
        "<svg viewBox=\"0 0 20 20\" width=\"20\" height=\"20\" fill=\"#1677ff\"><path fill-rule=\"evenodd\" d=\"M2 5a2 2 0 012-2h12a2 2 0 012 2v10a2 2 0 01-2 2H4a2 2 0 01-2-2V5zm3.293 1.293a1 1 0 011.414 0l3 3a1 1 0 010 1.414l-3 3a1 1 0 01-1.414-1.414L7.586 10 5.293 7.707a1 1 0 010-1.414zM11 12a1 1 0 100 2h3a1 1 0 100-2h-3z\" clip-rule=\"evenodd\"></path></svg>";

    private const string ServerIcon =
        "<svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M2 5a2 2 0 012-2h12a2 2 0 012 2v2a2 2 0 01-2 2H4a2 2 0 01-2-2V5zm14 1a1 1 0 11-2 0 1 1 0 012 0zM2 13a2 2 0 012-2h12a2 2 0 012 2v2a2 2 0 01-2 2H4a2 2 0 01-2-2v-2zm14 1a1 1 0 11-2 0 1 1 0 012 0z\" clip-rule=\"evenodd\"></path></svg>";

    private const string OsIcon =
        "<svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M3 5a2 2 0 012-2h10a2 2 0 012 2v8a2 2 0 01-2 2h-2.22l.123.489.804.804A1 1 0 0113 18H7a1 1 0 01-.707-1.707l.804-.804L7.22 15H5a2 2 0 01-2-2V5zm5.771 7H5V5h10v7H8.771z\" clip-rule=\"evenodd\"></path></svg>";

    private const string RuntimeIcon =
        "<svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M12 7a1 1 0 110-2h5a1 1 0 011 1v5a1 1 0 11-2 0V8.414l-4.293 4.293a1 1 0 01-1.414 0L8 10.414l-4.293 4.293a1 1 0 01-1.414-1.414l5-5a1 1 0 011.414 0L11 10.586 14.586 7H12z\" clip-rule=\"evenodd\"></path></svg>";

    private const string DiskIcon =
        "<svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\"><path d=\"M2 6a2 2 0 012-2h5l2 2h5a2 2 0 012 2v6a2 2 0 01-2 2H4a2 2 0 01-2-2V6z\"></path></svg>";

    /// <summary>
    /// Page-scoped CSS, emitted as raw markup after the frame container. It defines every class the
    /// builders set, including the green, orange and red variants chosen by the percentage helpers.
    /// The grid drops to one column below 680px.
    /// </summary>
    private const string PageStyle = @"<style>
    .dev-page {
        height: 100%;
        overflow-y: auto;
        background: #f7f8fa;
    }
    .dev-centered {
        max-width: 900px;
        margin: 0 auto;
        padding: 24px 24px 48px;
    }

    /* Top bar */
    .dev-topbar {
        display: flex;
        align-items: center;
        justify-content: space-between;
        margin-bottom: 20px;
    }
    .dev-topbar-title {
        display: flex;
        align-items: center;
        gap: 8px;
        font-size: 17px;
        font-weight: 600;
        color: #1f1f1f;
    }
    .dev-topbar-actions {
        display: flex;
        gap: 8px;
    }

    /* Grid */
    .dev-grid {
        display: grid;
        grid-template-columns: repeat(2, 1fr);
        gap: 16px;
    }

    /* Card */
    .dev-card {
        background: #fff;
        border: 1px solid #f0f0f0;
        border-radius: 10px;
        overflow: hidden;
        transition: box-shadow 0.2s;
    }
    .dev-card:hover {
        box-shadow: 0 2px 12px rgba(0,0,0,0.06);
    }
    .dev-card-header {
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 14px 18px;
        border-bottom: 1px solid #f5f5f5;
    }
    .dev-card-icon {
        width: 32px;
        height: 32px;
        border-radius: 8px;
        display: flex;
        align-items: center;
        justify-content: center;
        flex-shrink: 0;
    }
    .dev-icon-blue   { background: #e6f4ff; color: #1677ff; }
    .dev-icon-purple { background: #f9f0ff; color: #722ed1; }
    .dev-icon-green  { background: #f6ffed; color: #52c41a; }
    .dev-icon-orange { background: #fff7e6; color: #fa8c16; }

    .dev-card-title {
        font-size: 14px;
        font-weight: 600;
        color: #1f1f1f;
    }
    .dev-card-body {
        padding: 6px 0;
    }
    .dev-card-body-disk {
        padding: 12px 18px;
    }

    /* Info rows */
    .dev-info-row {
        display: flex;
        align-items: center;
        justify-content: space-between;
        padding: 10px 18px;
    }
    .dev-info-row + .dev-info-row {
        border-top: 1px solid #fafafa;
    }
    .dev-info-label {
        font-size: 13px;
        color: #8c8c8c;
        flex-shrink: 0;
    }
    .dev-info-value {
        font-size: 13px;
        color: #262626;
        font-weight: 500;
        text-align: right;
        max-width: 65%;
        word-break: break-all;
    }
    .dev-info-value-sm {
        font-size: 12px;
    }

    /* Status badge */
    .dev-status-badge {
        display: inline-block;
        padding: 2px 10px;
        border-radius: 10px;
        font-size: 12px;
        font-weight: 600;
    }
    .dev-badge-green  { background: #f6ffed; color: #52c41a; }
    .dev-badge-orange { background: #fff7e6; color: #fa8c16; }
    .dev-badge-red    { background: #fff1f0; color: #f5222d; }

    /* Disk items */
    .dev-disk-item {
        margin-bottom: 14px;
    }
    .dev-disk-item:last-child {
        margin-bottom: 0;
    }
    .dev-disk-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        margin-bottom: 6px;
    }
    .dev-disk-name {
        font-size: 13px;
        font-weight: 600;
        color: #262626;
    }
    .dev-disk-usage {
        font-size: 12px;
        color: #8c8c8c;
    }
    .dev-progress-track {
        width: 100%;
        height: 8px;
        background: #f5f5f5;
        border-radius: 4px;
        overflow: hidden;
    }
    .dev-progress-fill {
        height: 100%;
        border-radius: 4px;
        transition: width 0.4s ease;
    }
    .dev-bar-green  { background: linear-gradient(90deg, #95de64, #52c41a); }
    .dev-bar-orange { background: linear-gradient(90deg, #ffc069, #fa8c16); }
    .dev-bar-red    { background: linear-gradient(90deg, #ff7875, #f5222d); }

    .dev-disk-footer {
        display: flex;
        justify-content: space-between;
        align-items: center;
        margin-top: 4px;
    }
    .dev-disk-free {
        font-size: 12px;
        color: #bfbfbf;
    }
    .dev-disk-pct {
        font-size: 12px;
        font-weight: 600;
    }
    .dev-pct-green  { color: #52c41a; }
    .dev-pct-orange { color: #fa8c16; }
    .dev-pct-red    { color: #f5222d; }

    @media (max-width: 680px) {
        .dev-grid {
            grid-template-columns: 1fr;
        }
    }
</style>";

    /// <summary>
    /// The page body goes in as the container's ChildContent fragment, so it is built when the
    /// container renders it. The style block is a sibling added after the container.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "设备信息");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
        builder.AddMarkupContent(3, PageStyle);
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        // Two nested divs form the scrollable page and the centered column. Each OpenElement here
        // is matched by one of the three CloseElement calls at the end.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dev-page");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "dev-centered");

        // Sequence 4 becomes a region, so the top bar's inner numbering cannot collide with the
        // numbers used here.
        BuildTopBar(builder, 4);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "dev-grid");
        // Each card takes its own outer sequence. The disk card adds a second body class for its
        // padded layout.
        AddCard(builder, 7, "dev-icon-blue", ServerIcon, "服务器信息", "dev-card-body", BuildServerRows);
        AddCard(builder, 8, "dev-icon-purple", OsIcon, "操作系统", "dev-card-body", BuildOsRows);
        AddCard(builder, 9, "dev-icon-green", RuntimeIcon, "运行状态", "dev-card-body", BuildRuntimeRows);
        AddCard(builder, 10, "dev-icon-orange", DiskIcon, "磁盘空间", "dev-card-body dev-card-body-disk", BuildDiskRows);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the title and the two action buttons inside one region at the given sequence.
    /// </summary>
    private void BuildTopBar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dev-topbar");
        // The title HTML is assembled as one markup frame that embeds the constant icon SVG.
        builder.AddMarkupContent(2, $"<div class=\"dev-topbar-title\">{TopBarIcon}<span>设备信息概览</span></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dev-topbar-actions");
        AddActionButton(builder, 5, null, "reload", " 刷新信息", OnRefreshClick);
        AddActionButton(builder, 6, "primary", "copy", " 复制全部", OnCopyAllClick);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds a small AntDesign button with an outlined icon followed by text. A null type leaves the
    /// Type attribute unset, so the button keeps the library's default style, as the refresh button
    /// does.
    /// </summary>
    private void AddActionButton(RenderTreeBuilder builder, int sequence, string? type, string icon, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Button>(0);
        builder.AddAttribute(1, "Size", "small");
        if (type != null)
            builder.AddAttribute(2, "Type", type);
        // Creating the callback with this as its receiver makes Blazor re-render this component
        // after the handler's task completes.
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(0);
            content.AddAttribute(1, "Type", icon);
            content.AddAttribute(2, "Theme", "outline");
            content.CloseComponent();
            content.AddContent(3, text);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a card in its own region. The header is built by string interpolation into raw markup,
    /// so iconClass, iconSvg and title are inserted without HTML encoding. The body fragment is
    /// placed inside a div that carries bodyClass.
    /// </summary>
    private static void AddCard(RenderTreeBuilder builder, int sequence, string iconClass, string iconSvg, string title, string bodyClass, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dev-card");
        builder.AddMarkupContent(2,
            $"<div class=\"dev-card-header\"><div class=\"dev-card-icon {iconClass}\">{iconSvg}</div><span class=\"dev-card-title\">{title}</span></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", bodyClass);
        builder.AddContent(5, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The plain-text variant wraps the value in a fragment, so text rows and custom rows share one
    /// layout method.
    /// </summary>
    private static void AddInfoRow(RenderTreeBuilder builder, int sequence, string label, string value, string valueClass = "dev-info-value")
    {
        AddInfoRowContent(builder, sequence, label, valueClass, content => content.AddContent(0, value));
    }

    /// <summary>
    /// Builds one label and value row in its own region. The value fragment renders inside a span
    /// with valueClass, so callers control both its styling and its content.
    /// </summary>
    private static void AddInfoRowContent(RenderTreeBuilder builder, int sequence, string label, string valueClass, RenderFragment value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dev-info-row");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "dev-info-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", valueClass);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildServerRows(RenderTreeBuilder builder)
    {
        AddInfoRow(builder, 0, "设备名称", vDeviceName);
        AddInfoRow(builder, 1, "逻辑处理器", $"{vProcessorCount} 核");
        AddInfoRow(builder, 2, "系统内存", vTotalRAM);
        AddInfoRow(builder, 3, "系统类型", vSystemType);
    }

    private void BuildOsRows(RenderTreeBuilder builder)
    {
        // The OS description can be long, so this row uses the smaller value font.
        AddInfoRow(builder, 0, "系统版本", vOsEdition, "dev-info-value dev-info-value-sm");
        AddInfoRow(builder, 1, "版本号", vOsVersion);
        AddInfoRow(builder, 2, "内部版本", vOsBuild);
        AddInfoRow(builder, 3, ".NET 运行时", ".NET " + vDotnetRuntime);
    }

    private void BuildRuntimeRows(RenderTreeBuilder builder)
    {
        // The memory row renders a coloured badge instead of plain text. Its class comes from
        // vWorkingSetPct, so a value of 75 selects the orange badge.
        AddInfoRowContent(builder, 0, "进程内存", "dev-info-value", badge =>
        {
            badge.OpenElement(0, "span");
            badge.AddAttribute(1, "class", "dev-status-badge " + GetMemoryBadgeClass(vWorkingSetPct));
            badge.AddContent(2, vWorkingSetMB);
            badge.CloseElement();
        });
        AddInfoRow(builder, 1, "GC 托管堆", vGcMemory);
        // These counts are cumulative since the process started.
        AddInfoRow(builder, 2, "GC 回收次数", $"Gen0: {vGcGen0} / Gen1: {vGcGen1} / Gen2: {vGcGen2}");
        AddInfoRow(builder, 3, "系统运行时间", vUptime);
    }

    /// <summary>
    /// Emits one block per drive: a header with the name and used/total, a progress bar, and a
    /// footer with free space and the percentage. Every iteration reuses sequence numbers 0 to 22,
    /// so diffing matches drive blocks by their position in the list.
    /// </summary>
    private void BuildDiskRows(RenderTreeBuilder builder)
    {
        foreach (var drive in DriveInfos)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dev-disk-item");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dev-disk-header");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "dev-disk-name");
            builder.AddContent(6, drive.Name);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "dev-disk-usage");
            builder.AddContent(9, $"{drive.UsedDisplay} / {drive.TotalDisplay}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "dev-progress-track");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "dev-progress-fill " + GetDiskBarClass(drive.UsagePct));
            // The width uses the invariant culture so the CSS always gets a dot as the decimal
            // separator. For example, 75.5 becomes "width: 75.5%" even where the current culture
            // would write 75,5.
            builder.AddAttribute(14, "style", "width: " + drive.UsagePct.ToString(CultureInfo.InvariantCulture) + "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dev-disk-footer");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "dev-disk-free");
            builder.AddContent(19, "可用 " + drive.FreeDisplay);
            builder.CloseElement();
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "dev-disk-pct " + GetDiskPctClass(drive.UsagePct));
            // The label rounds to a whole percent, while the colour classes above use the
            // unrounded value.
            builder.AddContent(22, $"{drive.UsagePct:F0}%");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Sequence 23 lies above the per-drive numbers, so the placeholder frame never shares a
        // number with drive content.
        if (!DriveInfos.Any())
        {
            builder.AddMarkupContent(23, "<div style=\"color:#bfbfbf;font-size:13px;padding:8px 0;\">无可用磁盘信息</div>");
        }
    }

    /// <summary>
    /// Loads synchronously before the first render, so the first paint already shows data.
    /// </summary>
    protected override void OnInitialized()
    {
        LoadAllInfo();
    }

    /// <summary>
    /// Runs the four loaders in order inside one try. If one throws, the later ones are skipped,
    /// their fields keep their earlier values, and the exception text appears as an error toast.
    /// </summary>
    private void LoadAllInfo()
    {
        try
        {
            LoadServerInfo();
            LoadOsInfo();
            LoadRuntimeStatus();
            LoadDiskInfo();
        }
        catch (Exception ex)
        {
            Message.Error($"加载设备信息失败: {ex.Message}");
        }
    }

    private void LoadServerInfo()
    {
        vDeviceName = Environment.MachineName ?? "Unknown";
        vProcessorCount = Environment.ProcessorCount;
        // On a 64-bit OS the text also says whether this process runs as x64 or x86. A 32-bit OS
        // gets a fixed text.
        vSystemType = Environment.Is64BitOperatingSystem
            ? $"64 位操作系统, {(Environment.Is64BitProcess ? "x64" : "x86")} 进程"
            : "32 位操作系统";

        try
        {
            // TotalAvailableMemoryBytes is the memory the GC reports as available to the process.
            // A non-positive value or an exception yields "N/A". Example: 17179869184 bytes /
            // 1073741824 = "16.0 GB".
            var memInfo = GC.GetGCMemoryInfo();
            var totalBytes = memInfo.TotalAvailableMemoryBytes;
            if (totalBytes > 0)
            {
                var gb = totalBytes / (double)(1024 * 1024 * 1024);
                vTotalRAM = $"{gb:F1} GB";
            }
            else
            {
                vTotalRAM = "N/A";
            }
        }
        catch
        {
            vTotalRAM = "N/A";
        }
    }

    private void LoadOsInfo()
    {
        vOsEdition = RuntimeInformation.OSDescription;
        // Stores the full version string and, separately, only its Build component: for a version
        // a.b.c.d, vOsBuild holds c.
        vOsVersion = Environment.OSVersion.Version.ToString();
        vOsBuild = Environment.OSVersion.Version.Build.ToString();
        vDotnetRuntime = Environment.Version.ToString();
    }

    private void LoadRuntimeStatus()
    {
        // The working set in bytes is shown as whole megabytes, so 536870912 bytes / 1048576 gives
        // "512 MB".
        var workingSet = Environment.WorkingSet;
        var workingMB = workingSet / (double)(1024 * 1024);
        vWorkingSetMB = $"{workingMB:F0} MB";

        try
        {
            // The percentage uses the same GC total as LoadServerInfo. For example, 512 MB of 16
            // GB gives 3.125, which selects the green badge. A missing total leaves 0.
            var memInfo = GC.GetGCMemoryInfo();
            var totalBytes = memInfo.TotalAvailableMemoryBytes;
            vWorkingSetPct = totalBytes > 0 ? (workingSet * 100.0 / totalBytes) : 0;
        }
        catch
        {
            vWorkingSetPct = 0;
        }

        // Passing false means the call does not force a collection first, so reading it does not
        // change the generation counts below.
        var gcMem = GC.GetTotalMemory(false);
        vGcMemory = FormatBytes(gcMem);
        vGcGen0 = GC.CollectionCount(0);
        vGcGen1 = GC.CollectionCount(1);
        vGcGen2 = GC.CollectionCount(2);

        // TickCount64 is milliseconds since the system started. Example: 90061000 ms is 1 day, 1
        // hour, 1 minute and 1 second, shown as days, hours and minutes. Seconds are always
        // dropped, and the days part is omitted below one day.
        var uptime = TimeSpan.FromMilliseconds(Environment.TickCount64);
        if (uptime.Days > 0)
            vUptime = $"{uptime.Days} 天 {uptime.Hours} 小时 {uptime.Minutes} 分钟";
        else
            vUptime = $"{uptime.Hours} 小时 {uptime.Minutes} 分钟";
    }

    private void LoadDiskInfo()
    {
        // Clearing first keeps a refresh from appending a second copy of each drive.
        DriveInfos.Clear();
        // Any exception ends the scan silently and keeps the drives added before it. If none were
        // added, the card shows its placeholder.
        try
        {
            // Only ready, fixed drives are listed, because reading the size of a drive that is not
            // ready throws.
            var drives = DriveInfo.GetDrives()
                .Where(d => d.IsReady && d.DriveType == DriveType.Fixed);

            foreach (var drive in drives)
            {
                var totalBytes = drive.TotalSize;
                var freeBytes = drive.TotalFreeSpace;
                // Example: 500 GB total with 125 GB free gives 375 GB used and 75.0 percent, which
                // the helpers colour orange. A zero total gives 0 instead of dividing by zero.
                var usedBytes = totalBytes - freeBytes;
                var usagePct = totalBytes > 0 ? (usedBytes * 100.0 / totalBytes) : 0;

                // The name drops its trailing backslash, so a root such as C:\ shows as C:.
                DriveInfos.Add(new DriveInfoModel
                {
                    Name = drive.Name.TrimEnd('\\'),
                    TotalDisplay = FormatBytes(totalBytes),
                    FreeDisplay = FormatBytes(freeBytes),
                    UsedDisplay = FormatBytes(usedBytes),
                    UsagePct = usagePct
                });
            }
        }
        catch { }
    }

    /// <summary>
    /// Scales by powers of 1024 into the largest unit the value reaches and keeps one decimal. For
    /// example, 1536 gives "1.5 KB" and 1023 gives "1023 B". The long literals keep the thresholds
    /// in 64-bit arithmetic, and the decimal separator follows the current culture.
    /// </summary>
    private string FormatBytes(long bytes)
    {
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
        if (bytes >= 1024L * 1024)
            return $"{bytes / (1024.0 * 1024):F1} MB";
        if (bytes >= 1024L)
            return $"{bytes / 1024.0:F1} KB";
        return $"{bytes} B";
    }

    /// <summary>
    /// The three class helpers share the same thresholds. 90 and above is red, 70 up to below 90 is
    /// orange, and anything lower, including 0, is green. For example, 89.9 gives orange.
    /// </summary>
    private string GetMemoryBadgeClass(double pct)
    {
        if (pct >= 90) return "dev-badge-red";
        if (pct >= 70) return "dev-badge-orange";
        return "dev-badge-green";
    }

    private string GetDiskBarClass(double pct)
    {
        if (pct >= 90) return "dev-bar-red";
        if (pct >= 70) return "dev-bar-orange";
        return "dev-bar-green";
    }

    private string GetDiskPctClass(double pct)
    {
        if (pct >= 90) return "dev-pct-red";
        if (pct >= 70) return "dev-pct-orange";
        return "dev-pct-green";
    }

    /// <summary>
    /// Reloads every field, then requests a re-render before awaiting the toast so the new values
    /// appear right away. If loading fails, its error toast is shown and this success toast still
    /// follows.
    /// </summary>
    private async Task OnRefreshClick()
    {
        LoadAllInfo();
        StateHasChanged();
        await Message.Success("设备信息已刷新");
    }

    /// <summary>
    /// Copies the last loaded values rather than fresh ones. The sections mirror the cards, with
    /// one section per drive appended after the runtime block.
    /// </summary>
    private async Task OnCopyAllClick()
    {
        try
        {
            var lines = new List<string>
            {
                "===== 服务器信息 =====",
                $"设备名称: {vDeviceName}",
                $"逻辑处理器: {vProcessorCount} 核",
                $"系统内存: {vTotalRAM}",
                $"系统类型: {vSystemType}",
                "",
                "===== 操作系统 =====",
                $"系统版本: {vOsEdition}",
                $"版本号: {vOsVersion}",
                $"内部版本: {vOsBuild}",
                $".NET 运行时: .NET {vDotnetRuntime}",
                "",
                "===== 运行状态 =====",
                $"进程内存: {vWorkingSetMB}",
                $"GC 托管堆: {vGcMemory}",
                $"GC 回收次数: Gen0={vGcGen0} Gen1={vGcGen1} Gen2={vGcGen2}",
                $"系统运行时间: {vUptime}",
            };

            foreach (var drive in DriveInfos)
            {
                lines.Add("");
                lines.Add($"===== 磁盘 {drive.Name} =====");
                lines.Add($"已用/总计: {drive.UsedDisplay} / {drive.TotalDisplay}");
                lines.Add($"可用: {drive.FreeDisplay} ({drive.UsagePct:F0}% 已使用)");
            }

            // The lines are joined with "\n" only.
            var text = string.Join("\n", lines);
            // The clipboard write runs in the browser. If it rejects or interop fails, the
            // exception lands in the catch and its message is shown as an error toast.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
            await Message.Success("设备信息已复制到剪贴板");
        }
        catch (Exception ex)
        {
            await Message.Error($"复制失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Holds per-drive values formatted at load time, so rendering and copying do no arithmetic.
    /// UsagePct is a 0 to 100 percentage used for the bar width and the colour classes.
    /// </summary>
    private class DriveInfoModel
    {
        public string Name { get; set; } = "";
        public string TotalDisplay { get; set; } = "";
        public string FreeDisplay { get; set; } = "";
        public string UsedDisplay { get; set; } = "";
        public double UsagePct { get; set; }
    }
}
