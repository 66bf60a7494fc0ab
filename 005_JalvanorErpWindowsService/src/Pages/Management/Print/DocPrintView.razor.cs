/*
 * Loads everything needed to print one or more documents of a module, then shows them for browser
 * printing. OnInitialized reads the query parameters, looks up the module, loads its print config
 * and either a single sample order or the orders named in orderNos. Any exception becomes
 * ErrorText and leaves Loaded false. After the first render, a script sets the page title, and the
 * parent window's title when embedded, so the print dialog suggests DocTitle as the file name.
 * PrintScript repeats that, prints, then restores the parent's stored title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Print;

/// <summary>
/// 新版单据打印浏览页：按模块读取单据配置与单据数据（或样例数据），逐张渲染后供浏览器打印。
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/management/print/doc-view")]
public partial class DocPrintView : ComponentBase
{
    private const string ToolbarCss = "\nbody{margin:0;}\n/* 打印视图是静态成品：电路断线（打印对话框长开的必然结果）不影响任何功能，\n   Blazor 重连遮罩在这里只会吓人 + 挡住打印按钮，隐藏 */\n#components-reconnect-modal{display:none !important;}\n.doc-stage{background:#525659;padding:24px 0;min-height:100vh;}\n.doc-toolbar{position:fixed;top:14px;right:20px;z-index:50;display:flex;gap:10px;}\n.doc-tb-btn{padding:8px 22px;border-radius:6px;border:1px solid #d9d9d9;background:#fff;cursor:pointer;font-size:14px;}\n.doc-tb-btn:hover{border-color:#1677ff;color:#1677ff;}\n.doc-tb-primary{background:#1677ff;border-color:#1677ff;color:#fff;}\n.doc-tb-primary:hover{background:#3c8dff;color:#fff;}\n.doc-tb-err-hint{align-self:center;color:#ff7875;font-size:13px;}\n.doc-error{max-width:560px;margin:120px auto;background:#fff;border-radius:8px;padding:28px 32px;}\n.doc-error-title{font-size:16px;font-weight:700;color:#cf1322;margin-bottom:10px;}\n.doc-error-text{font-size:13.5px;color:#333;line-height:1.7;word-break:break-all;}\n.doc-loading{color:#eee;text-align:center;padding-top:120px;font-size:14px;}\n";

    /// <summary>
    /// Becomes true only when OnInitialized finishes with no exception; otherwise ErrorText carries
    /// the message.
    /// </summary>
    private bool Loaded;

    [Parameter]
    [SupplyParameterFromQuery(Name = "module")]
    public string? Module { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "orderNos")]
    public string? OrderNosRaw { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "sample")]
    public string? SampleRaw { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "embed")]
    public string? EmbedRaw { get; set; }

    private bool IsSample => IsTruthy(SampleRaw);

    private bool IsEmbed => IsTruthy(EmbedRaw);

    /// <summary>
    /// Only "1" or any casing of "true" counts, with no trimming: "TRUE" is true, while " 1" and
    /// "yes" are false.
    /// </summary>
    private static bool IsTruthy(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return false;
        return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;

    [Inject]
    private DocumentPrintDataService DataService { get; set; } = null!;

    [Inject]
    private DocumentTemplateBll TemplateBll { get; set; } = null!;

    private DocumentConfigDto Cfg = new();
    private DocModuleDef ModuleDef = new();
    private List<DocOrderData> Orders = new();
    private string ErrorText = string.Empty;
    private string PrintTime = string.Empty;
    private string DocTitle = string.Empty;

    protected override void OnInitialized()
    {
        // 页面渲染一来就定下 年月日 时分 打印时间
        PrintTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        try
        {
            // Trimming makes a whitespace-only module behave like a missing one and raise the same
            // error.
            var key = (Module ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException("缺少模块参数（module）");
            }

            // An unknown key yields null, which becomes an error naming the key.
            ModuleDef = DocumentModuleCatalog.Get(key)
                ?? throw new InvalidOperationException($"模块「{key}」尚未接入新版单据打印");

            // 打印对话框的默认文件名 = 模块 + 当前时间
            DocTitle = $"{ModuleDef.ModuleKey}_{DateTime.Now:yyyyMMddHHmmss}";

            Cfg = TemplateBll.GetConfig(key);

            // Sample mode ignores orderNos completely and renders one generated order.
            if (IsSample)
            {
                Orders = new List<DocOrderData> { DocumentModuleCatalog.BuildSample(ModuleDef) };
            }
            else
            {
                // For example, "A01, ,A02,," splits to "A01", " ", "A02", trims to "A01", "",
                // "A02", and filters to [A01, A02]. Duplicates are kept, and a missing parameter
                // passes an empty list to Load.
                var orderNos = (OrderNosRaw ?? string.Empty)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .Where(x => x.Length > 0)
                    .ToList();
                Orders = DataService.Load(key, orderNos);
            }

            // Set last, so a failure in GetConfig or Load still leaves Loaded false even though
            // ModuleDef or Cfg may already be filled.
            Loaded = true;
        }
        catch (Exception ex)
        {
            // Only the message is kept for display; the stack trace is dropped.
            ErrorText = ex.Message;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // DocTitle stays empty only when the module is missing or unknown. A later failure in
        // loading still has a title and still runs the script.
        if (!firstRender || string.IsNullOrEmpty(DocTitle)) return;
        // A JS failure is swallowed, so the page keeps its default title and the error never
        // reaches the rendered page.
        try
        {
            // 打印对话框默认文件名 = 当前页面的标题。
            // 本页可能被 iframe 内嵌，此时同时改写外层窗口的标题。
            await JS.InvokeVoidAsync("eval", BuildTitleAssignScript());
        }
        catch
        {
        }
    }

    /// <summary>
    /// 把本页 document.title 设为 DocTitle；被内嵌时同时改写外层窗口标题，并记下外层原标题以便恢复。
    /// </summary>
    private string BuildTitleAssignScript()
    {
        // Quotes are stripped so the title cannot close the JS string literal, e.g. "A'B" becomes
        // "AB".
        var safeTitle = DocTitle.Replace("'", string.Empty);
        // The parent's original title is saved only when no value is stored yet. Running this on
        // first render and again at print time therefore cannot overwrite the original with
        // DocTitle.
        return
            $"(function(){{var t='{safeTitle}';" +
            "try{document.title=t;}catch(e){}" +
            "try{if(window.parent&&window.parent!==window){" +
            "if(!window.__qwxOldParentTitle){window.__qwxOldParentTitle=window.parent.document.title;}" +
            "window.parent.document.title=t;}}catch(e){}})();";
    }

    /// <summary>
    /// Restores the parent title only if one was stored, then clears it so the next print records
    /// the original again.
    /// </summary>
    private string PrintScript
    {
        get
        {
            // 打印结束后恢复外层窗口的原标题
            var restoreScript = "try{if(window.parent&&window.parent!==window&&window.__qwxOldParentTitle){" +
                                "window.parent.document.title=window.__qwxOldParentTitle;" +
                                "window.__qwxOldParentTitle=null;}}catch(e){}";
            return BuildTitleAssignScript() + "window.print();" + restoreScript;
        }
    }

    private string PageRule
    {
        get
        {
            // "a4l" maps to A4 landscape and "a5p" to A5 portrait; any other value, including
            // null, falls back to A4 portrait. Margin is zero, so spacing comes from the page
            // content.
            var size = Cfg.Paper switch
            {
                "a4l" => "A4 landscape",
                "a5p" => "A5 portrait",
                _ => "A4 portrait"
            };
            return $"@page{{size:{size};margin:0;}}";
        }
    }
}
