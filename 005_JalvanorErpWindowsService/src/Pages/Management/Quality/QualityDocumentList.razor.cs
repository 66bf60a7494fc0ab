/*
 * Lists RTF quality-document templates from a Resources/QualityFiles folder under the application
 * base directory, and previews the selected one as HTML converted with RtfPipe. Selecting a file
 * fills OriginalHtml and PreviewHtml. Applying variables always rebuilds PreviewHtml from
 * OriginalHtml, so repeated applies never stack values. Reset restores both the form defaults and
 * the unmodified preview. Download and print hand off to JavaScript functions on the page, and
 * download sends the RTF file bytes from disk, not the substituted preview.
 */
using System.Text.RegularExpressions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

partial class QualityDocumentList
{
    [Inject]
    private ISystemContext SystemContext { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private AppMessageService Message { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    private TemplateFileInfo SelectedFile;
    private bool IsLoadingContent;
    private bool VariablesApplied;

    /// <summary>
    /// Rebuilt by LoadTemplateFiles, and each entry's FullPath is what selection and download later
    /// read from.
    /// </summary>
    private List<TemplateFileInfo> TemplateFiles = new List<TemplateFileInfo>();
    private string PreviewHtml = "";
    private string OriginalHtml = "";
    private string PreviewError = "";

    /// <summary>
    /// Form-bound values; the defaults here are reassigned verbatim by OnResetVariablesClick, so
    /// both places must be kept in step.
    /// </summary>
    private string vEntpName = "";
    private string vVersion = "V1.0";
    private string vDraftDept = "质量管理部";
    private string vDrafter = "";
    private string vReviewer = "";
    private string vApprover = "";
    private DateTime? vDraftDate = DateTime.Now;
    private DateTime? vApproveDate = DateTime.Now;
    private DateTime? vExecuteDate = DateTime.Now;

    private string QualityFilesDir = "";

    protected override void OnInitialized()
    {
        // Resolved against the application base directory rather than the process working
        // directory.
        QualityFilesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "QualityFiles");
        LoadTemplateFiles();
        try
        {
            // Any failure reading the enterprise info leaves the name empty, which
            // OnApplyVariablesClick later rejects with a warning.
            vEntpName = SystemContext.EntpInfo?.EntpName ?? "";
        }
        catch
        {
            vEntpName = "";
        }
    }

    private void LoadTemplateFiles()
    {
        TemplateFiles.Clear();
        if (!Directory.Exists(QualityFilesDir))
        {
            return;
        }

        // Names sort as text, not as numbers, so "10.x" comes before "2.x".
        var files = Directory.GetFiles(QualityFilesDir, "*.rtf")
            .OrderBy(f => Path.GetFileName(f))
            .ToList();

        int index = 1;
        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            var displayName = Path.GetFileNameWithoutExtension(fileName);
            // 提取序号
            var dotIndex = displayName.IndexOf('.');
            string prefix = "";
            // A numeric-style prefix is only taken when the first dot sits at position 1 or 2:
            // "03.Procedure" gives Index "03" and DisplayName "Procedure", while "Manual.v2" (dot
            // at 6) keeps its full name and gets the running index.
            if (dotIndex > 0 && dotIndex <= 2)
            {
                prefix = displayName[..dotIndex];
                displayName = displayName[(dotIndex + 1)..];
            }
            else
            {
                prefix = index.ToString();
            }

            TemplateFiles.Add(new TemplateFileInfo
            {
                Index = prefix,
                FileName = fileName,
                DisplayName = displayName,
                FullPath = file
            });
            // The counter advances for every file, so a fallback index reflects the file's
            // position in the sorted list.
            index++;
        }
    }

    private async Task OnSelectFileClick(TemplateFileInfo file)
    {
        // Clicking the already-selected file does nothing, which also keeps any applied
        // substitutions in its preview.
        if (SelectedFile?.FileName == file.FileName) return;

        SelectedFile = file;
        VariablesApplied = false;
        PreviewError = "";
        PreviewHtml = "";
        OriginalHtml = "";
        IsLoadingContent = true;
        // Renders the cleared preview and loading state before the conversion is awaited.
        StateHasChanged();

        try
        {
            // Conversion runs on a thread-pool thread so the render thread stays responsive.
            var html = await Task.Run(() =>
            {
                using var stream = File.OpenRead(file.FullPath);
                return RtfPipe.Rtf.ToHtml(stream);
            });

            OriginalHtml = html;
            PreviewHtml = html;
        }
        catch (Exception ex)
        {
            PreviewError = "加载文档失败: " + ex.Message;
        }
        finally
        {
            IsLoadingContent = false;
        }
    }

    private async Task OnApplyVariablesClick()
    {
        // Nothing to substitute until a document has loaded successfully.
        if (SelectedFile == null || string.IsNullOrEmpty(OriginalHtml)) return;

        if (string.IsNullOrWhiteSpace(vEntpName))
        {
            await Message.Warning("请输入药店名称");
            return;
        }

        // Always starts from the unmodified conversion, so a second apply replaces values instead
        // of adding to them.
        var html = OriginalHtml;
        var drug = vEntpName ?? "";

        // 替换 {变量名} 占位符
        html = html.Replace("{药店名称}", drug);
        // The company and enterprise placeholders both take the store name.
        html = html.Replace("{公司名称}", drug);
        html = html.Replace("{企业名称}", drug);
        html = html.Replace("{版号}", vVersion ?? "");
        html = html.Replace("{版本号}", vVersion ?? "");
        html = html.Replace("{起草部门}", vDraftDept ?? "");
        html = html.Replace("{起草人}", vDrafter ?? "");
        html = html.Replace("{审阅人}", vReviewer ?? "");
        html = html.Replace("{批准人}", vApprover ?? "");
        // A cleared date becomes an empty string.
        html = html.Replace("{起草日期}", vDraftDate?.ToString("yyyy-MM-dd") ?? "");
        html = html.Replace("{批准日期}", vApproveDate?.ToString("yyyy-MM-dd") ?? "");
        html = html.Replace("{执行日期}", vExecuteDate?.ToString("yyyy-MM-dd") ?? "");
        html = html.Replace("{创建时间}", DateTime.Now.ToString("yyyy-MM-dd"));

        // 直接替换文档中的固定文本
        html = html.Replace("您的药店名称", drug);

        // 在标签冒号后注入值
        html = InjectAfterLabel(html, "起草部门", vDraftDept);
        html = InjectAfterLabel(html, "起草人", vDrafter);
        html = InjectAfterLabel(html, "审阅人", vReviewer);
        html = InjectAfterLabel(html, "审核人", vReviewer); // 修订页的审核人 = 审阅人
        html = InjectAfterLabel(html, "批准人", vApprover);
        html = InjectAfterLabel(html, "起草日期", vDraftDate?.ToString("yyyy-MM-dd"));
        html = InjectAfterLabel(html, "批准日期", vApproveDate?.ToString("yyyy-MM-dd"));
        html = InjectAfterLabel(html, "执行日期", vExecuteDate?.ToString("yyyy-MM-dd"));
        html = InjectAfterLabel(html, "版号", vVersion);
        html = InjectAfterLabel(html, "版本号", vVersion); // 质量手册用"版本号"
        PreviewHtml = html;

        VariablesApplied = true;
        await Message.Success("变量替换完成");
    }

    /// <summary>
    /// 在 "label：" 或 "label:" 后面直接注入值
    /// </summary>
    private string InjectAfterLabel(string html, string label, string value)
    {
        // Blank values leave the label cell and the next cell untouched.
        if (string.IsNullOrWhiteSpace(value)) return html;

        // RTF→HTML 产出的是 <td>label：</td><td ...>value</td>
        // 需要在第二个 <td> 的开始标签后注入值，而不是在 </td> 之后
        var escapedLabel = Regex.Escape(label);
        // 匹配: label + ：+ </td>\s*<td(\s[^>]*)?>
        var pattern = escapedLabel + @"[：:]\s*</td>\s*<td([^>]*)>";
        // The colon is rewritten as full-width and the whitespace between cells is dropped; $1
        // keeps the second cell's attributes. Each "$" in the value is doubled, so a value "A$1"
        // is inserted literally rather than read as a group reference. For example, "起草人:</td> <td
        // class=\"c\">" becomes "起草人：</td><td class=\"c\">Li".
        var replacement = label + "：</td><td$1>" + Regex.Replace(value, @"\$", "$$$$");
        // Every occurrence of the label is filled, and the value is placed ahead of whatever the
        // cell already held.
        return Regex.Replace(html, pattern, replacement);
    }

    private void OnResetVariablesClick()
    {
        try
        {
            vEntpName = SystemContext.EntpInfo?.EntpName ?? "";
        }
        catch
        {
            vEntpName = "";
        }
        vVersion = "V1.0";
        vDraftDept = "质量管理部";
        vDrafter = "";
        vReviewer = "";
        vApprover = "";
        vDraftDate = DateTime.Now;
        vApproveDate = DateTime.Now;
        vExecuteDate = DateTime.Now;

        // Without a loaded document only the form fields are reset.
        if (!string.IsNullOrEmpty(OriginalHtml))
        {
            PreviewHtml = OriginalHtml;
            VariablesApplied = false;
        }
    }

    private async Task OnDownloadClick()
    {
        if (SelectedFile == null) return;
        try
        {
            // Reads the template from disk, so the downloaded file never contains the substituted
            // values.
            var bytes = await Task.Run(() => File.ReadAllBytes(SelectedFile.FullPath));
            var base64 = Convert.ToBase64String(bytes);
            var fileName = SelectedFile.FileName;
            // Requires a qualityDocDownload function to be defined in the page's JavaScript.
            await JS.InvokeVoidAsync("qualityDocDownload", base64, fileName);
        }
        catch (Exception ex)
        {
            await Message.Error("下载失败: " + ex.Message);
        }
    }

    private async Task OnPrintClick()
    {
        // Printing needs a rendered preview, substituted or not.
        if (SelectedFile == null || string.IsNullOrEmpty(PreviewHtml)) return;
        try
        {
            await JS.InvokeVoidAsync("qualityDocPrint");
        }
        catch (Exception ex)
        {
            await Message.Error("打印失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Per-file list entry: Index and DisplayName are derived from the file name, and FullPath is
    /// the absolute path used for loading and download.
    /// </summary>
    private class TemplateFileInfo
    {
        public string Index { get; set; } = "";
        public string FileName { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string FullPath { get; set; } = "";
    }
}
