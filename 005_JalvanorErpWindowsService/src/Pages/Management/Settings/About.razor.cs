using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// Makes the component routable at this path, so it renders as a page without being placed in
    /// another component.
    /// </summary>
    [Route("/management/settings/about")]
    public class About : ComponentBase
    {
        /// <summary>
        /// Filled by dependency injection before OnInitialized runs. LoadAboutInfo depends on this,
        /// because it reports errors through Message during initialization.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; }

        /// <summary>
        /// Each display field starts as an empty string, not null. If LoadAboutInfo throws partway
        /// through, any field not yet assigned renders as blank text.
        /// </summary>
        private string vAppVersion = "";
        private string vBuildDate = "";
        private string vDotnetVersion = "";
        private string vOsDescription = "";
        private string vArchitecture = "";
        private string vCopyright = "";

        /// <summary>
        /// Sequence numbers are fixed literals per call site so the diffing algorithm can match
        /// frames between renders. They only need to increase within one builder, which is why gaps
        /// and out-of-order values across separate fragments are allowed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "关于系统");
            // The method group becomes a RenderFragment that FrameContainer invokes when it
            // renders its child content. Sequence numbers 3–81 inside it belong to that fragment's
            // own builder.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
            builder.AddMarkupContent(82, "\r\n\r\n");
            // Emits PageStyle as raw markup after the container. The rules are global, not scoped,
            // and are present only while this page is in the DOM.
            builder.AddMarkupContent(83, PageStyle);
        }

        private void BuildPageContent(RenderTreeBuilder content)
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "about-page");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "about-centered");

            // 品牌区
            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "about-brand");
            // Static HTML goes through AddMarkupContent, which inserts it unencoded. The runtime
            // values below use AddContent, which HTML-encodes them.
            content.AddMarkupContent(9,
                "<div class=\"about-brand-name\"><img src=\"images/logo.png\" alt=\"恒达\" class=\"about-brand-logo\">\r\n" +
                "<span>恒达收银系统-单体药店GSP版</span></div>\r\n");
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "about-brand-badges");
            content.OpenElement(12, "span");
            content.AddAttribute(13, "class", "about-badge about-badge-primary");
            // The same vAppVersion value appears here as a badge and again in the key/value card.
            content.AddContent(14, vAppVersion);
            content.CloseElement();
            content.AddMarkupContent(15, "\r\n");
            content.OpenElement(16, "span");
            content.AddAttribute(17, "class", "about-badge about-badge-subtle");
            content.AddContent(18, vBuildDate);
            content.CloseElement();
            content.AddMarkupContent(19, "\r\n");
            content.OpenElement(20, "span");
            content.AddAttribute(21, "class", "about-badge about-badge-dot");
            content.AddContent(22, ".NET ");
            // Two adjacent text frames display as one label, ".NET " followed by the runtime
            // version string.
            content.AddContent(23, vDotnetVersion);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(24, "\r\n");
            content.AddMarkupContent(25, "<div class=\"about-brand-slogan\">专业单体药店GSP管理 · 智能收银解决方案</div>");
            content.CloseElement();
            content.AddMarkupContent(26, "\r\n");

            // 系统信息
            content.OpenElement(27, "div");
            content.AddAttribute(28, "class", "about-card");
            content.AddMarkupContent(29,
                "<div class=\"about-card-header\"><svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\" class=\"about-card-icon\">" +
                "<path d=\"M3 4a1 1 0 011-1h12a1 1 0 011 1v2a1 1 0 01-1 1H4a1 1 0 01-1-1V4zm0 6a1 1 0 011-1h12a1 1 0 011 1v2a1 1 0 01-1 1H4a1 1 0 01-1-1v-2zm0 6a1 1 0 011-1h12a1 1 0 011 1v2a1 1 0 01-1 1H4a1 1 0 01-1-1v-2z\"></path></svg>\r\n" +
                "<span>系统信息</span></div>\r\n");
            // The table holds five label/value rows: version, build date, runtime, OS and
            // architecture. CSS adds a top border only between adjacent rows.
            content.OpenElement(30, "div");
            content.AddAttribute(31, "class", "about-kv-table");

            content.OpenElement(32, "div");
            content.AddAttribute(33, "class", "about-kv-row");
            content.AddMarkupContent(34, "<span class=\"about-kv-label\">软件版本</span>\r\n");
            content.OpenElement(35, "span");
            content.AddAttribute(36, "class", "about-kv-value");
            content.AddContent(37, vAppVersion);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(38, "\r\n");

            content.OpenElement(39, "div");
            content.AddAttribute(40, "class", "about-kv-row");
            content.AddMarkupContent(41, "<span class=\"about-kv-label\">构建日期</span>\r\n");
            content.OpenElement(42, "span");
            content.AddAttribute(43, "class", "about-kv-value");
            content.AddContent(44, vBuildDate);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(45, "\r\n");

            content.OpenElement(46, "div");
            content.AddAttribute(47, "class", "about-kv-row");
            content.AddMarkupContent(48, "<span class=\"about-kv-label\">运行环境</span>\r\n");
            content.OpenElement(49, "span");
            content.AddAttribute(50, "class", "about-kv-value");
            content.AddContent(51, ".NET ");
            content.AddContent(52, vDotnetVersion);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(53, "\r\n");

            content.OpenElement(54, "div");
            content.AddAttribute(55, "class", "about-kv-row");
            content.AddMarkupContent(56, "<span class=\"about-kv-label\">操作系统</span>\r\n");
            content.OpenElement(57, "span");
            content.AddAttribute(58, "class", "about-kv-value");
            content.AddContent(59, vOsDescription);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(60, "\r\n");

            content.OpenElement(61, "div");
            content.AddAttribute(62, "class", "about-kv-row");
            content.AddMarkupContent(63, "<span class=\"about-kv-label\">系统架构</span>\r\n");
            content.OpenElement(64, "span");
            content.AddAttribute(65, "class", "about-kv-value");
            content.AddContent(66, vArchitecture);
            content.CloseElement();
            content.CloseElement();

            // The first close ends the key/value table and the second ends the system-information
            // card opened at sequence 27.
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(67, "\r\n");

            // 技术栈
            content.AddMarkupContent(68,
                "<div class=\"about-card\"><div class=\"about-card-header\"><svg viewBox=\"0 0 20 20\" width=\"18\" height=\"18\" fill=\"currentColor\" class=\"about-card-icon\">" +
                "<path fill-rule=\"evenodd\" d=\"M12.316 3.051a1 1 0 01.633 1.265l-4 12a1 1 0 11-1.898-.632l4-12a1 1 0 011.265-.633zM5.707 6.293a1 1 0 010 1.414L3.414 10l2.293 2.293a1 1 0 01-1.414 1.414l-3-3a1 1 0 010-1.414l3-3a1 1 0 011.414 0zm8.586 0a1 1 0 011.414 0l3 3a1 1 0 010 1.414l-3 3a1 1 0 01-1.414-1.414L16.586 10l-2.293-2.293a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>\r\n" +
                "<span>技术栈</span></div>\r\n" +
                "<div class=\"about-deps-grid\"><span class=\"about-dep about-dep-blue\">FreeSql</span>\r\n" +
                "<span class=\"about-dep about-dep-cyan\">AntDesign Blazor</span>\r\n" +
                "<span class=\"about-dep about-dep-purple\">Bootstrap Blazor</span>\r\n" +
                "<span class=\"about-dep about-dep-orange\">Quartz.NET</span>\r\n" +
                "<span class=\"about-dep about-dep-green\">Mapster</span>\r\n" +
                "<span class=\"about-dep about-dep-red\">Serilog</span>\r\n" +
                "<span class=\"about-dep about-dep-yellow\">RestSharp</span>\r\n" +
                "<span class=\"about-dep about-dep-pink\">Newtonsoft.Json</span>\r\n" +
                "<span class=\"about-dep about-dep-teal\">ClosedXML</span>\r\n" +
                "<span class=\"about-dep about-dep-indigo\">QuestPDF</span></div>\r\n" +
                "<div class=\"about-deps-note\">-- 鸣谢以上开源项目 --</div></div>\r\n");

            // 操作按钮
            content.OpenElement(69, "div");
            content.AddAttribute(70, "class", "about-actions");
            content.OpenComponent<Button>(71);
            // Using this component as the receiver means Blazor calls StateHasChanged on it after
            // the async handler completes.
            content.AddAttribute(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenWebsiteClick));
            // The button's label comes from a separate fragment whose sequence numbers are 74–77.
            // That is why the next frame in this builder jumps from 73 to 78.
            content.AddAttribute(73, "ChildContent", (RenderFragment)BuildWebsiteButtonContent);
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(78, "\r\n");

            // 版权
            content.OpenElement(79, "div");
            content.AddAttribute(80, "class", "about-copyright");
            content.AddContent(81, vCopyright);
            content.CloseElement();

            // Closes the about-centered wrapper and then the outer about-page div, both opened at
            // the start of this method.
            content.CloseElement();
            content.CloseElement();
        }

        private void BuildWebsiteButtonContent(RenderTreeBuilder buttonContent)
        {
            // AntDesign Icon picks its glyph from the Type and Theme string parameters. The text
            // after it becomes the button caption.
            buttonContent.OpenComponent<Icon>(74);
            buttonContent.AddAttribute(75, "Type", "global");
            buttonContent.AddAttribute(76, "Theme", "outline");
            buttonContent.CloseComponent();
            buttonContent.AddMarkupContent(77, " 官方网站\r\n");
        }

        /// <summary>
        /// Verbatim string injected as a raw style element. Class names here must match the literal
        /// class strings used in BuildPageContent and in the static markup blocks.
        /// </summary>
        private const string PageStyle = @"<style>
    .about-page {
        height: 100%;
        overflow-y: auto;
        background: #f7f8fa;
    }
    .about-centered {
        max-width: 700px;
        margin: 0 auto;
        padding: 40px 24px 60px;
    }

    /* Brand Hero */
    .about-brand {
        text-align: center;
        margin-bottom: 32px;
    }
    .about-brand-name {
        display: inline-flex;
        align-items: center;
        gap: 12px;
        font-size: 28px;
        font-weight: 700;
        color: #1a1a2e;
        letter-spacing: 1px;
        margin-bottom: 12px;
    }
    .about-brand-logo {
        width: 36px;
        height: 36px;
        object-fit: contain;
        flex-shrink: 0;
    }
    .about-brand-badges {
        display: flex;
        justify-content: center;
        gap: 8px;
        flex-wrap: wrap;
        margin-bottom: 10px;
    }
    .about-badge {
        display: inline-block;
        padding: 3px 12px;
        border-radius: 12px;
        font-size: 12px;
        font-weight: 500;
        line-height: 1.6;
    }
    .about-badge-primary {
        background: #e6f4ff;
        color: #1677ff;
        border: 1px solid #91caff;
    }
    .about-badge-subtle {
        background: #f0f5ff;
        color: #597ef7;
        border: 1px solid #d6e4ff;
    }
    .about-badge-dot {
        background: #f6ffed;
        color: #52c41a;
        border: 1px solid #b7eb8f;
    }
    .about-brand-slogan {
        color: #8c8c8c;
        font-size: 14px;
        margin-top: 4px;
    }

    /* Cards */
    .about-card {
        background: #fff;
        border: 1px solid #f0f0f0;
        border-radius: 10px;
        padding: 0;
        margin-bottom: 16px;
        overflow: hidden;
    }
    .about-card-header {
        display: flex;
        align-items: center;
        gap: 8px;
        padding: 14px 20px;
        font-size: 15px;
        font-weight: 600;
        color: #1f1f1f;
        border-bottom: 1px solid #f5f5f5;
    }
    .about-card-icon {
        color: #1677ff;
        flex-shrink: 0;
    }

    /* Key-Value Table */
    .about-kv-table {
        padding: 4px 0;
    }
    .about-kv-row {
        display: flex;
        align-items: center;
        justify-content: space-between;
        padding: 11px 20px;
        transition: background 0.15s;
    }
    .about-kv-row:hover {
        background: #fafafa;
    }
    .about-kv-row + .about-kv-row {
        border-top: 1px solid #fafafa;
    }
    .about-kv-label {
        font-size: 13px;
        color: #8c8c8c;
    }
    .about-kv-value {
        font-size: 13px;
        color: #262626;
        font-weight: 500;
        text-align: right;
        max-width: 60%;
        word-break: break-all;
    }

    /* Dependencies Grid */
    .about-deps-grid {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        padding: 16px 20px 8px;
    }
    .about-dep {
        display: inline-flex;
        align-items: center;
        padding: 5px 14px;
        border-radius: 6px;
        font-size: 13px;
        font-weight: 500;
        letter-spacing: 0.2px;
    }
    .about-dep-blue    { background: #e6f4ff; color: #1677ff; }
    .about-dep-cyan    { background: #e6fffb; color: #13c2c2; }
    .about-dep-purple  { background: #f9f0ff; color: #722ed1; }
    .about-dep-orange  { background: #fff7e6; color: #fa8c16; }
    .about-dep-green   { background: #f6ffed; color: #52c41a; }
    .about-dep-red     { background: #fff1f0; color: #f5222d; }
    .about-dep-yellow  { background: #fffbe6; color: #d48806; }
    .about-dep-pink    { background: #fff0f6; color: #eb2f96; }
    .about-dep-teal    { background: #e6fffb; color: #08979c; }
    .about-dep-indigo  { background: #f0f5ff; color: #2f54eb; }

    .about-deps-note {
        text-align: center;
        padding: 8px 20px 16px;
        color: #bfbfbf;
        font-size: 12px;
    }

    /* Actions */
    .about-actions {
        display: flex;
        justify-content: center;
        gap: 12px;
        margin: 28px 0 20px;
    }

    /* Copyright */
    .about-copyright {
        text-align: center;
        font-size: 12px;
        color: #bfbfbf;
        padding-top: 8px;
    }
</style>";

        /// <summary>
        /// Runs synchronously before the first render, so the fields already hold their values when
        /// BuildRenderTree first reads them. No explicit re-render is needed.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadAboutInfo();
        }

        private void LoadAboutInfo()
        {
            // The outer catch covers the version, runtime, OS and architecture steps. A failure
            // there skips every later assignment, leaving those fields empty.
            try
            {
                // 1. 获取应用版本（优先 Assembly 版本号，兜底硬编码）
                var vAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                vAppVersion = vAssemblyVersion != null
                    ? $"v{vAssemblyVersion.Major}.{vAssemblyVersion.Minor}.{vAssemblyVersion.Build}"
                    : "v1.0.0";

                // 2. .NET 环境版本
                vDotnetVersion = Environment.Version.ToString();

                // 3. 操作系统描述
                vOsDescription = RuntimeInformation.OSDescription;

                // 4. 系统架构
                vArchitecture = Environment.Is64BitOperatingSystem
                    ? "64-bit (" + (Environment.Is64BitProcess ? "x64" : "x86") + " process)"
                    : "32-bit";

                // 5. 构建日期（通过程序集文件创建时间估算）
                try
                {
                    // Location can be an empty string when the assembly has no file on disk, such
                    // as when it is loaded from a bundle. In that case today's date is used.
                    var vAssemblyLocation = Assembly.GetExecutingAssembly().Location;
                    if (!string.IsNullOrEmpty(vAssemblyLocation))
                    {
                        var vFileInfo = new System.IO.FileInfo(vAssemblyLocation);
                        // CreationTime is local time formatted as year-month-day. It reflects when
                        // the file was created on this machine, so copying or reinstalling the
                        // file changes it.
                        vBuildDate = vFileInfo.CreationTime.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        vBuildDate = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                }
                catch
                {
                    vBuildDate = DateTime.Now.ToString("yyyy-MM-dd");
                }

                // 6. 版权信息
                var vYear = DateTime.Now.Year;
                // The start year is fixed and the end year is the current local year, so the range
                // advances automatically each year.
                vCopyright = $"© 2020-{vYear} Hengda Software Co., Ltd. All rights reserved.";
            }
            catch (Exception ex)
            {
                // The message shows only the exception text. Nothing is rethrown, so the page
                // still renders with whatever fields were filled.
                Message.Error("初始化失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Does not open a browser. It only shows an informational message containing the site
        /// address for the user to visit manually.
        /// </summary>
        private async Task OnOpenWebsiteClick()
        {
            try
            {
                await Message.Info("请在浏览器中访问: https://www.vendor.example");
            }
            catch (Exception ex)
            {
                // Any exception from showing the info message is reported through the same
                // service's Error call instead of propagating to the event dispatcher.
                await Message.Error("操作失败: " + ex.Message);
            }
        }
    }
}
