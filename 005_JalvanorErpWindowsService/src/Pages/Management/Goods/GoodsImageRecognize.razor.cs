/*
 * Implements the page at /management/goods/image-recognize, which matches a chosen goods photo
 * against the tenant's registered goods images. On first init it asks ImageRecognitionService to
 * make sure the current tenant's feature index is loaded. A click on the upload zone opens a
 * native file dialog through the bridge and reads the single chosen file off the UI thread to
 * extract a feature vector. It then ranks candidate goods and stores them in Results together with
 * the elapsed time, and the render pass draws them as colour-coded cards. Each card's button looks
 * up the goods row by code and navigates to its type-specific detail page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    [Route("/management/goods/image-recognize")]
    public class GoodsImageRecognize : ComponentBase
    {
        /// <summary>
        /// The DALs are only handed to other code or queried by goods code; this component never
        /// writes through them.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private WebViewBridgeService BridgeService { get; set; }
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }
        [Inject] private GoodsImageFeatureDal GoodsImageFeatureDal { get; set; }
        [Inject] private ImageRecognitionService ImageRecognitionService { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Recognition matches, replaced as a whole after each successful run; it is cleared at the
        /// start of a run so stale cards vanish while the spinner shows.
        /// </summary>
        private List<RecognizeResult> Results = new List<RecognizeResult>();
        /// <summary>
        /// True only between a file being chosen and the handler finishing; it switches the spinner
        /// on and hides the timing line and the empty-state hint.
        /// </summary>
        private bool Recognizing;
        /// <summary>
        /// Milliseconds spent on feature extraction plus ranking, not on the file dialog; it stays
        /// 0 until the first successful run, so the timing line is hidden until then.
        /// </summary>
        private long ElapsedMs;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(2, "<div class=\"page-title\">商品图像识别</div>\r\n    ");
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "p-6");
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "layout-2col");
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "ui-card");
                __builder2.AddMarkupContent(9, "<h4 class=\"ui-card-header\">上传商品图片</h4>\r\n\r\n                ");
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAndRecognizeClick));
                __builder2.AddAttribute(12, "class", "upload-zone");
                __builder2.AddMarkupContent(13, "<div style=\"font-size:28px; color:#1890ff; margin-bottom:8px;\">+</div>\r\n                    ");
                __builder2.AddMarkupContent(14, "<div style=\"color:#666;\">点击选择商品图片进行识别</div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(15, "\r\n                ");
                __builder2.AddMarkupContent(16, "<div style=\"font-size:12px; color:#999; margin-top:8px;\">\r\n                    拍摄或上传商品图片，系统将自动识别匹配\r\n                </div>");
                if (Recognizing)
                {
                    __builder2.OpenElement(17, "div");
                    __builder2.AddAttribute(18, "style", "text-align:center; padding:30px;");
                    __builder2.OpenComponent<Spin>(19);
                    __builder2.AddAttribute(20, "Tip", "正在识别中...");
                    __builder2.AddAttribute(21, "Size", "large");
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                // After a failed run the value from the previous successful run is still shown
                // here, because the catch path does not reset it.
                if (ElapsedMs > 0 && !Recognizing)
                {
                    __builder2.OpenElement(22, "div");
                    __builder2.AddAttribute(23, "style", "margin-top:12px; font-size:12px; color:#999;");
                    __builder2.AddMarkupContent(24, "\r\n                        推理耗时: ");
                    __builder2.AddContent(25, ElapsedMs);
                    __builder2.AddMarkupContent(26, " ms\r\n                    ");
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(27, "\r\n\r\n            \r\n            ");
                __builder2.OpenElement(28, "div");
                __builder2.AddAttribute(29, "class", "ui-card");
                __builder2.AddMarkupContent(30, "<h4 class=\"ui-card-header\">识别结果</h4>");
                // While a run is in progress Results is empty and Recognizing is true, so neither
                // branch renders and the result card shows only its header.
                if (!Results.Any() && !Recognizing)
                {
                    __builder2.AddMarkupContent(31, "<div style=\"text-align:center; padding:60px; color:#999;\">\r\n                        请在左侧上传图片进行识别\r\n                    </div>");
                }
                else if (Results.Any())
                {
                    // Each iteration gets its own r, so the detail-button lambda below captures
                    // that card's goods code rather than the last one.
                    foreach (var r in Results)
                    {
                        // 置信度分级
                        var conf = r.Similarity >= 0.85f ? "high" : (r.Similarity >= 0.7f ? "medium" : "low");
                        // Each tier maps to a background, border, tag colour and label: for
                        // example 0.9 gives the green "high" card, 0.75 the orange "medium" card
                        // and 0.5 the red "low" card.
                        var bg = conf == "high" ? "#f6ffed" : (conf == "medium" ? "#fffbe6" : "#fff2f0");
                        var border = conf == "high" ? "#b7eb8f" : (conf == "medium" ? "#ffe58f" : "#ffccc7");
                        var tagColor = conf == "high" ? "green" : (conf == "medium" ? "orange" : "red");
                        var tagText = conf == "high" ? "高置信" : (conf == "medium" ? "中置信" : "低置信");

                        __builder2.OpenElement(32, "div");
                        __builder2.AddAttribute(33, "style", "border:1px solid " + (border) + "; background:" + (bg) + "; border-radius:8px; padding:16px; margin-bottom:12px;");
                        __builder2.OpenElement(34, "div");
                        __builder2.AddAttribute(35, "style", "display:flex; justify-content:space-between; align-items:center;");
                        __builder2.OpenElement(36, "div");
                        __builder2.OpenElement(37, "div");
                        __builder2.AddAttribute(38, "style", "font-size:16px; font-weight:bold;");
                        __builder2.AddContent(39, r.GoodName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(40, "\r\n                                    ");
                        __builder2.OpenElement(41, "div");
                        __builder2.AddAttribute(42, "style", "font-size:13px; color:#666; margin-top:4px;");
                        __builder2.AddMarkupContent(43, "编码: ");
                        __builder2.AddContent(44, r.GoodCode);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(45, "\r\n                                    ");
                        __builder2.OpenElement(46, "div");
                        __builder2.AddAttribute(47, "style", "font-size:12px; color:#999; margin-top:2px;");
                        __builder2.AddMarkupContent(48, "已注册 ");
                        __builder2.AddContent(49, r.ImageCount);
                        __builder2.AddMarkupContent(50, " 张图片");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(51, "\r\n                                ");
                        __builder2.OpenElement(52, "div");
                        __builder2.AddAttribute(53, "style", "text-align:right;");
                        __builder2.OpenComponent<Tag>(54);
                        __builder2.AddAttribute(55, "Color", tagColor);
                        __builder2.AddAttribute(56, "ChildContent", (RenderFragment)((__builder3) => {
                            __builder3.AddContent(57, tagText);
                        }));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(58, "\r\n                                    ");
                        __builder2.OpenElement(59, "div");
                        __builder2.AddAttribute(60, "style", "font-size:20px; font-weight:bold; color:#1890ff; margin-top:4px;");
                        // Similarity is shown as a percentage with one decimal, e.g. 0.8734
                        // becomes "87.3".
                        __builder2.AddContent(61, (r.Similarity * 100f).ToString("F1"));
                        __builder2.AddMarkupContent(62, "%\r\n                                    ");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(63, "\r\n                            ");
                        __builder2.OpenElement(64, "div");
                        __builder2.AddAttribute(65, "style", "margin-top:12px;");
                        __builder2.OpenComponent<Button>(66);
                        __builder2.AddAttribute(67, "Size", "small");
                        __builder2.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewGoodDetailClick(r.GoodCode)));
                        __builder2.AddAttribute(69, "ChildContent", (RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(70, "\r\n                                    查看商品详情\r\n                                ");
                        }));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    // The "no matching goods" hint appears only when every returned match is in
                    // the low tier (below 0.7), even if some low-confidence cards were drawn above
                    // it.
                    if (!Results.Any(b => b.Similarity >= 0.7f))
                    {
                        __builder2.OpenElement(71, "div");
                        __builder2.AddAttribute(72, "style", "text-align:center; padding:20px; background:#fff2f0; border-radius:8px; margin-top:12px;");
                        __builder2.AddMarkupContent(73, "<div style=\"color:#ff4d4f; font-weight:bold;\">未找到匹配的商品</div>\r\n                            ");
                        __builder2.OpenElement(74, "div");
                        __builder2.AddAttribute(75, "style", "font-size:12px; color:#999; margin-top:4px;");
                        __builder2.AddMarkupContent(76, "\r\n                                建议先到 ");
                        __builder2.OpenElement(77, "a");
                        // Links to the registration page so the user can register images of the
                        // unmatched goods.
                        __builder2.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Navigation.NavigateTo("/management/goods/image-register"); }));
                        __builder2.AddMarkupContent(79, "商品图像注册");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(80, " 页面注册该商品的图片\r\n                            ");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Runs synchronously before any click can fire, so the index for CurrentUser.TenantId is
        /// requested before Recognize is ever called.
        /// </summary>
        protected override void OnInitialized()
        {
            ImageRecognitionService.EnsureIndexLoaded(GoodsImageFeatureDal, CurrentUser.TenantId);
        }

        /// <summary>
        /// Handles the whole select-and-recognize cycle; when the task completes, the event
        /// callback re-renders the component, which is what hides the spinner after the finally
        /// block clears the flag.
        /// </summary>
        private async Task OnSelectAndRecognizeClick()
        {
            try
            {
                var result = await BridgeService.CallAsync<ImageFileDialogResult>(
                    BridgeActions.OpenImageFileDialog,
                    new ImageFileDialogInput { Title = "选择商品图片进行识别", MultiSelect = false });

                // A cancelled dialog or an empty selection returns before Recognizing is set, and
                // the previous Results stay on screen.
                if (result == null || result.FilePaths == null || !result.FilePaths.Any())
                {
                    return;
                }

                Recognizing = true;
                Results.Clear();
                // An explicit render is needed here because the handler is still awaiting, and
                // without it the spinner and the cleared results would not appear until the run
                // finished.
                StateHasChanged();

                // MultiSelect is false, so only the first path is used.
                var filePath = result.FilePaths.First();

                // 后台线程执行推理
                var sw = Stopwatch.StartNew();
                // Opening the file and extracting the feature run on the thread pool to keep the
                // UI responsive; the stream is read-only and is disposed as soon as extraction
                // returns. A missing or locked file throws here and surfaces through the await
                // into the catch below.
                var feature = await Task.Run(() =>
                {
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        return ImageRecognitionService.ExtractFeature(fs);
                    }
                });

                // Ranking runs on the calling context after the awaited extraction, asking for at
                // most 5 candidates with 0.3f passed as the third argument; the stopwatch stops
                // only after this, so ElapsedMs covers both steps.
                Results = ImageRecognitionService.Recognize(feature, topK: 5, 0.3f);
                sw.Stop();
                ElapsedMs = sw.ElapsedMilliseconds;
            }
            catch (Exception ex)
            {
                // The full exception, including its stack, goes to the console, while the user
                // sees only the message text.
                Console.WriteLine($"[GoodsImageRecognize] 识别失败: {ex}");
                await Message.Error("识别失败: " + ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return and failures, so the spinner can
                // never stay stuck on.
                Recognizing = false;
            }
        }

        /// <summary>
        /// 跳转到对应类型商品的详情页（统一交给 GoodsRouteHelper）。
        /// </summary>
        private async Task OnViewGoodDetailClick(string goodCode)
        {
            // Guards against cards whose goods code is null or blank before any database lookup is
            // made.
            if (string.IsNullOrWhiteSpace(goodCode))
            {
                await Message.Warning("商品编码为空，无法跳转");
                return;
            }

            try
            {
                // The goods-code lookup runs off the UI thread; a code that no longer exists in
                // the table yields null and a warning instead of navigation.
                var goods = await Task.Run(() => GoodsBaseinfoDal.GetByGoodCode(goodCode));
                if (goods == null)
                {
                    await Message.Warning($"未找到商品编码【{goodCode}】对应的商品");
                    return;
                }

                // The route depends on both the goods type and the database id, so goods of
                // different types open different detail pages.
                var route = GoodsRouteHelper.RouteOf(goods.GoodType, goods.Id);
                Navigation.NavigateTo(route);
            }
            catch (Exception ex)
            {
                // Lookup or routing failures are reported to the user and the page stays where it
                // is.
                await Message.Error("打开商品详情失败: " + ex.Message);
            }
        }
    }
}
