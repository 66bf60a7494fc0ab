/*
 * Renders poster templates to PNG. A local HTML page is loaded into headless Chromium through
 * Playwright, its window.renderPoster function is called with the template JSON and the
 * placeholder values, and the returned data URL is decoded to bytes. Both public entry points scan
 * the values with PosterComplianceService first and throw PosterComplianceException on any hit,
 * before the browser is touched. The Playwright driver and browser are created lazily under a
 * semaphore and reused, while each render opens its own page and closes it afterwards. The
 * multi-size path renders one PNG per preset in sequence and packs them into an in-memory ZIP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>多尺寸海报 ZIP 预设。</summary>
    public sealed record PosterSizePreset(string Key, string Label, int Width, int Height);

    /// <summary>门店海报多尺寸预设（一次出多个规格给门店用）。</summary>
    public static class PosterSizePresets
    {
        /// <summary>
        /// Width and Height are used as the target pixel size. The native template size always
        /// comes from the caller.
        /// </summary>
        public static readonly PosterSizePreset A4 = new("a4", "门口展架A4竖", 1240, 1754);
        public static readonly PosterSizePreset Square = new("square", "收银台方版", 1080, 1080);
        public static readonly PosterSizePreset Moments = new("moments", "朋友圈竖版", 1080, 1350);

        /// <summary>
        /// Used when RenderMultiSizeZipAsync gets null or empty sizes. The array order sets the ZIP
        /// entry order.
        /// </summary>
        public static IReadOnlyList<PosterSizePreset> All { get; } = new[] { A4, Square, Moments };
    }

    /// <summary>海报违禁词异常。</summary>
    public sealed class PosterComplianceException : Exception
    {
        /// <summary>违禁命中详情（无则为 null）。</summary>
        public IReadOnlyList<ComplianceHit>? Hits { get; }

        /// <summary>
        /// hits may be null when there is no hit detail to attach.
        /// </summary>
        public PosterComplianceException(string message, IReadOnlyList<ComplianceHit>? hits)
            : base(message)
        {
            Hits = hits;
        }
    }

    /// <summary>
    /// 海报服务端生成引擎：通过 Playwright 无头 Chromium 驱动 wwwroot/poster-render.html，
    /// 输出 PNG，或多尺寸 ZIP（给门店出图用）。
    /// 单例复用同一浏览器实例，避免反复冷启动。
    /// </summary>
    public sealed class PosterRenderService : IAsyncDisposable
    {
        private readonly ILogger<PosterRenderService> Logger;
        private readonly IWebHostEnvironment WebHostEnv;
        private readonly PosterComplianceService Compliance;

        private IPlaywright? PlaywrightInstance;
        private IBrowser? Browser;
        private bool BrowserInstallAttempted;
        private readonly SemaphoreSlim InitLock = new(1, 1);

        public PosterRenderService(
            ILogger<PosterRenderService> logger,
            IWebHostEnvironment webHostEnv,
            PosterComplianceService compliance)
        {
            Logger = logger;
            WebHostEnv = webHostEnv;
            Compliance = compliance;
        }

        /// <summary>生成单尺寸 PNG 字节流。</summary>
        public async Task<byte[]> RenderSinglePngAsync(
            string templateJson,
            IReadOnlyDictionary<string, string> values,
            int nativeWidth,
            int nativeHeight,
            int? targetWidth = null,
            int? targetHeight = null,
            CancellationToken ct = default)
        {
            EnsureCompliant(values);
            // Non-positive native sizes fall back to 800x1200. Omitted targets default to the
            // native size, so nothing is rescaled. For example, a native size of 0x0 with no
            // target renders at 800x1200.
            int nW = nativeWidth > 0 ? nativeWidth : 800;
            int nH = nativeHeight > 0 ? nativeHeight : 1200;
            int tW = targetWidth ?? nW;
            int tH = targetHeight ?? nH;
            return await RenderCoreAsync(templateJson, values, nW, nH, tW, tH, ct);
        }

        /// <summary>生成多尺寸 ZIP（每个规格 1 张 PNG，文件名 基础名_规格名.png）。</summary>
        public async Task<byte[]> RenderMultiSizeZipAsync(
            string templateJson,
            IReadOnlyDictionary<string, string> values,
            string baseName,
            int nativeWidth,
            int nativeHeight,
            IReadOnlyList<PosterSizePreset>? sizes = null,
            CancellationToken ct = default)
        {
            EnsureCompliant(values);
            // The pattern rejects both null and an empty list, so at least one preset is always
            // rendered.
            IReadOnlyList<PosterSizePreset> list = sizes is { Count: > 0 } ? sizes : PosterSizePresets.All;
            int nW = nativeWidth > 0 ? nativeWidth : 800;
            int nH = nativeHeight > 0 ? nativeHeight : 1200;
            // For example, base name "A/B" with the Square preset gives the entry "A_B_收银台方版.png",
            // because '/' is invalid on every platform.
            string safeBase = SanitizeFileName(baseName);

            using var ms = new MemoryStream();
            // leaveOpen keeps ms usable after the archive is disposed. Disposing the archive
            // writes the ZIP directory, so ToArray must run after this block closes.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach (PosterSizePreset size in list)
                {
                    ct.ThrowIfCancellationRequested();
                    // Compliance was checked once above for all sizes. Each size still loads a
                    // fresh page and renders again.
                    byte[] png = await RenderCoreAsync(templateJson, values, nW, nH, size.Width, size.Height, ct);
                    string entryName = $"{safeBase}_{SanitizeFileName(size.Label)}.png";
                    ZipArchiveEntry entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
                    using Stream es = entry.Open();
                    // The entry stream is disposed at the end of each iteration, before the next
                    // CreateEntry, because Create mode allows only one open entry at a time.
                    await es.WriteAsync(png, 0, png.Length, ct);
                }
            }
            return ms.ToArray();
        }

        /// <summary>把 { 占位符 → 展示文本 } 喂给输入模式扫描，命中违禁词就抛 PosterComplianceException。</summary>
        private void EnsureCompliant(IReadOnlyDictionary<string, string> values)
        {
            // Null or empty values skip scanning, so a template with no placeholders is never
            // blocked.
            if (values == null || values.Count == 0) return;
            // Each pair becomes one scan input, with the value first and the key second.
            var inputs = values.Select(kv => new ComplianceScanInput(kv.Value, kv.Key));
            var hits = Compliance.Scan(inputs);
            if (hits.Count == 0) return;

            // Each hit is listed with its term, category and reason, and the parts are joined with
            // Chinese semicolons. The full hit list also travels on the exception.
            var parts = hits.Select(h => $"「{h.Term.Term}」({h.Term.Category}·{h.Term.Reason})");
            var sb = new StringBuilder();
            sb.Append("检测到违禁词，已阻断出图：");
            sb.Append(string.Join("；", parts));
            sb.Append("。请修改后重试。");
            throw new PosterComplianceException(sb.ToString(), hits);
        }

        private async Task<byte[]> RenderCoreAsync(
            string templateJson,
            IReadOnlyDictionary<string, string> values,
            int nativeWidth,
            int nativeHeight,
            int targetWidth,
            int targetHeight,
            CancellationToken ct)
        {
            // Checked before any browser work, so a blank or whitespace-only template never opens
            // a page.
            if (string.IsNullOrWhiteSpace(templateJson))
                throw new InvalidOperationException("模板 JSON 为空，无法出图。");

            // Through the web root's file provider: from the build output it is the project's wwwroot (static web
            // assets), after publish the published one.
            string renderHtmlPath = WebHostEnv.WebRootFileProvider.GetFileInfo("poster-render.html").PhysicalPath ?? string.Empty;
            // A null PhysicalPath is replaced so that File.Exists fails, and the same missing-page
            // error is thrown.
            if (!File.Exists(renderHtmlPath))
                throw new InvalidOperationException("缺少渲染页 wwwroot/poster-render.html，请确认发布包完整。");

            // The absolute file URI lets Chromium load the page directly from disk.
            string fileUrl = new Uri(renderHtmlPath).AbsoluteUri;

            // The browser is shared. Each call gets its own page, so concurrent renders do not
            // share canvas state.
            IBrowser browser = await EnsureBrowserAsync(ct);
            IPage page = await browser.NewPageAsync();
            try
            {
                try
                {
                    await page.GotoAsync(fileUrl, new PageGotoOptions
                    {
                        WaitUntil = WaitUntilState.Load,
                        Timeout = 30_000
                    });

                    // Waits up to 15 s for the page scripts to define renderPoster and fabric.
                    // Without this wait the evaluate call below could run before those globals
                    // exist.
                    await page.WaitForFunctionAsync(
                        "() => typeof window.renderPoster === 'function' && typeof window.fabric !== 'undefined'",
                        null,
                        new PageWaitForFunctionOptions { Timeout = 15_000 });

                    // Values reach the page as a serialized JSON string next to the raw template
                    // JSON string. JsonOptions keeps Chinese text unescaped.
                    string valuesJson = JsonSerializer.Serialize(values, JsonOptions);
                    // The anonymous object arrives in the page as the single argument a. The
                    // awaited renderPoster result is expected to be a data URL string.
                    string dataUrl = await page.EvaluateAsync<string>(
                        @"async (a) => await window.renderPoster(a.tpl, a.val, a.nw, a.nh, a.tw, a.th)",
                        new { tpl = templateJson, val = valuesJson, nw = nativeWidth, nh = nativeHeight, tw = targetWidth, th = targetHeight });

                    return DataUrlToBytes(dataUrl);
                }
                catch (PlaywrightException ex)
                {
                    // Playwright timeouts are PlaywrightException subclasses and are wrapped here
                    // as well. Decode errors from DataUrlToBytes pass through unwrapped.
                    Logger.LogError(ex, "海报服务端出图失败（Playwright）。");
                    throw new InvalidOperationException("海报出图失败：" + ex.Message, ex);
                }
            }
            finally
            {
                // Close errors are swallowed, so they cannot replace the returned bytes or the
                // exception already in flight.
                try { await page.CloseAsync(); } catch { /* 忽略关闭异常 */ }
            }
        }

        /// <summary>懒加载浏览器，Chromium 未安装时自动尝试 `playwright install chromium`。</summary>
        private async Task<IBrowser> EnsureBrowserAsync(CancellationToken ct)
        {
            // Fast path without the lock. The check is repeated after acquiring the lock because
            // another caller may have launched the browser while this one waited.
            if (Browser is { IsConnected: true }) return Browser;
            // The wait honours ct. A cancelled wait throws before the try, so Release is not
            // called for a lock that was never taken.
            await InitLock.WaitAsync(ct);
            try
            {
                if (Browser is { IsConnected: true }) return Browser;

                try
                {
                    // Created at most once and kept even if the launch below fails, so later calls
                    // retry only the launch.
                    PlaywrightInstance ??= await Microsoft.Playwright.Playwright.CreateAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "初始化 Playwright 失败（驱动缺失？）。");
                    throw new InvalidOperationException(
                        "海报渲染引擎未就绪（Playwright 驱动缺失）。请确认发布包内包含 .playwright 驱动目录，或在服务器执行 `playwright install`。", ex);
                }

                var launchOptions = new BrowserTypeLaunchOptions
                {
                    Headless = true,
                    Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-dev-shm-usage" }
                };

                try
                {
                    Browser = await PlaywrightInstance.Chromium.LaunchAsync(launchOptions);
                }
                catch (Exception ex) when (!BrowserInstallAttempted)
                {
                    BrowserInstallAttempted = true;
                    Logger.LogWarning(ex, "Chromium 未安装，尝试自动执行 `playwright install chromium`...");
                    int exitCode;
                    try
                    {
                        // Runs the Playwright command-line entry in-process, and any non-zero exit
                        // code is treated as failure below.
                        exitCode = Microsoft.Playwright.Program.Main(new[] { "install", "chromium" });
                    }
                    catch (Exception iex)
                    {
                        Logger.LogError(iex, "自动安装 Chromium 失败。");
                        throw new InvalidOperationException(
                            "海报渲染引擎（无头浏览器 Chromium）未安装，且自动安装失败（可能离线）。请在服务器命令行执行 `playwright install chromium` 后重试。", iex);
                    }
                    if (exitCode != 0)
                    {
                        throw new InvalidOperationException(
                            $"海报渲染引擎（无头浏览器 Chromium）自动安装未成功（退出码 {exitCode}）。请在服务器命令行执行 `playwright install chromium` 后重试。");
                    }
                    // This retry sits outside any catch, so a second launch failure propagates
                    // directly to the caller.
                    Browser = await PlaywrightInstance.Chromium.LaunchAsync(launchOptions);
                }

                return Browser;
            }
            finally
            {
                InitLock.Release();
            }
        }

        private static byte[] DataUrlToBytes(string dataUrl)
        {
            if (string.IsNullOrEmpty(dataUrl))
                throw new InvalidOperationException("渲染结果为空。");
            int comma = dataUrl.IndexOf(',');
            // Everything after the first comma is treated as base64, so
            // "data:image/png;base64,AAAA" yields "AAAA". Without a comma the whole string is
            // decoded, and invalid base64 throws FormatException.
            string b64 = comma >= 0 ? dataUrl[(comma + 1)..] : dataUrl;
            return Convert.FromBase64String(b64);
        }

        private static string SanitizeFileName(string name)
        {
            // Null, empty or blank names become "poster", so every ZIP entry has a base.
            if (string.IsNullOrWhiteSpace(name)) return "poster";
            var invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sb.ToString();
        }

        public async ValueTask DisposeAsync()
        {
            // Browser disposal errors are swallowed so the driver and the lock are still disposed.
            try { if (Browser != null) await Browser.DisposeAsync(); } catch { }
            PlaywrightInstance?.Dispose();
            InitLock.Dispose();
        }

        /// <summary>
        /// Relaxed escaping leaves non-ASCII and HTML-sensitive characters as they are. The output
        /// goes to the page as an evaluate argument, not into markup.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            // 中文直出（不转义为 \uXXXX）
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
    }
}
