/*
 * Provides a Blazor page where a goods item is picked from a searchable, filterable, paged list
 * and its reference images are added, deleted, re-extracted or synced from the cloud for image
 * recognition. The render methods only read page state, and the event handlers change it:
 * SwitchFilter/SearchGoods/pagination go through LoadGoodsList, and SelectGood fills ImageFiles
 * for the right-hand panel. Uploading, deleting, retraining and syncing each change stored images,
 * feature rows or attachments, then call RefreshCounts and LoadImageFiles so the pills,
 * "registered" tags and thumbnails match the data again. The in-memory recognition index is
 * updated by one AddToIndex per upload, or rebuilt from every feature row of the tenant after a
 * delete or retrain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    [Route("/management/goods/image-register")]
    public class GoodsImageRegister : ComponentBase
    {
        /// <summary>
        /// Each service is set by dependency injection before OnInitializedAsync runs; the default!
        /// initialiser only silences nullable warnings and never reaches the code as a value.
        /// </summary>
        [Inject] private Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Windows.Service.Services.FileStorage.IFileStorageService FileStorage { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Windows.Service.Services.WebViewBridgeService BridgeService { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Windows.Service.Services.ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Windows.Service.Services.GoodsImageSyncService ImageSyncService { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Windows.Service.Services.ImageRecognitionService ImageRecognitionService { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Dals.GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Dals.GoodsImageFeatureDal GoodsImageFeatureDal { get; set; } = default!;
        [Inject] private AntDesign.ConfirmService ConfirmService { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Appended after the FrameContainer in BuildRenderTree, so the pill classes apply to the
        /// buttons made by RenderFilterPill; the active class is added when vFilterMode equals the
        /// pill's mode.
        /// </summary>
        private const string PageStyle = @"<style>
    .img-reg-pill {
        padding: 6px 16px;
        border-radius: 20px;
        border: 1px solid #d9d9d9;
        background: #fff;
        color: #666;
        cursor: pointer;
        font-size: 13px;
        transition: all 0.2s;
    }
    .img-reg-pill:hover {
        color: #1890ff;
        border-color: #1890ff;
    }
    .img-reg-pill.active {
        background: #1890ff;
        color: #fff;
        border-color: #1890ff;
    }
</style>";

        private string vKeyword = "";
        /// <summary>
        /// Spinner text shared by upload and retrain; both overwrite it per file and set it back to
        /// this default in their finally blocks.
        /// </summary>
        private string ProcessingTip = "正在处理...";

        /// <summary>
        /// Starts on page 1; search and filter changes reset PageIndex to 1, and TotalCount is
        /// overwritten by each LoadGoodsList result.
        /// </summary>
        private Jalvanor.Erp.Models.PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        /// <summary>
        /// Replaced as a whole on each successful load, never edited in place.
        /// </summary>
        private List<Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity> GoodsList = new();
        /// <summary>
        /// Paths of the selected item's stored images as returned by GetGoodImageFiles; an empty
        /// list disables the retrain button and shows the empty-state text.
        /// </summary>
        private List<string> ImageFiles = new();

        /// <summary>左侧筛选模式 0=全部 1=已注册 2=未注册</summary>
        private int vFilterMode = 0;

        /// <summary>已注册商品编码集合（按当前租户缓存）</summary>
        private HashSet<string> RegisteredGoodCodes = new();

        /// <summary>
        /// Each flag drives the Loading state of one button: Searching for search, Retraining for
        /// retrain, SyncingFromAdmin for "get images"; Processing shows the spinner.
        /// </summary>
        private bool Searching = false;
        private bool Processing = false;
        private bool Retraining = false;
        private bool SyncingFromAdmin = false;
        /// <summary>
        /// Compared by GoodCode, not by reference, so the highlight survives a reload of GoodsList
        /// that makes new entity instances.
        /// </summary>
        private Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity? SelectedGood;

        // ==================== 顶部统计 ====================
        private long vTotalAll = 0;
        /// <summary>
        /// Both derived in RefreshCounts from the registered-code set and the unfiltered total.
        /// </summary>
        private int vRegisteredCount = 0;
        private int vUnregisteredCount = 0;

        /// <summary>
        /// The page content is passed as ChildContent so FrameContainer wraps it; the style block
        /// sits outside that wrapper at sequence 2.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPageContent);
            builder.CloseComponent();
            builder.AddMarkupContent(2, PageStyle);
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// each helper uses its own number range (10s, 40s, 100s, 200s) so they don't overlap
        /// inside this builder.
        /// </summary>
        private void RenderPageContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"page-title\">商品图像注册</div>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "p-6");

            // 顶部筛选 pill
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "display:flex; gap:8px; margin-bottom:16px;");
            // Each pill shows its cached count, e.g. "(120)", from the last RefreshCounts, not
            // from the current list page.
            RenderFilterPill(builder, 0, "全部", vTotalAll);
            RenderFilterPill(builder, 1, "已注册图像商品", vRegisteredCount);
            RenderFilterPill(builder, 2, "未注册图像商品", vUnregisteredCount);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "layout-2col");
            builder.AddAttribute(22, "style", "flex:1; min-height:0;");
            RenderGoodsPanel(builder);
            RenderImagePanel(builder);
            builder.CloseElement();

            RenderPagination(builder);
            builder.CloseElement();
        }

        private void RenderFilterPill(RenderTreeBuilder builder, int mode, string label, long count)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "img-reg-pill " + (vFilterMode == mode ? "active" : ""));
            // The lambda captures this call's mode, so each of the three pills switches to its own
            // filter.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchFilter(mode)));
            builder.AddContent(13, $"{label} ({count})");
            builder.CloseElement();
        }

        private void RenderGoodsPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "ui-card");
            builder.AddAttribute(42, "style", "display:flex; flex-direction:column; min-height:0;");
            builder.AddMarkupContent(43, "<h4 class=\"ui-card-header\">选择商品</h4>");

            // 搜索栏
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "style", "display:flex; gap:8px; margin-bottom:16px;");
            builder.OpenComponent<AntDesign.Input<string>>(46);
            builder.AddAttribute(47, "Placeholder", "输入商品名称或编码搜索");
            builder.AddAttribute(48, "Style", "flex:1;");
            builder.AddAttribute(49, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchGoods));
            // Value, ValueChanged and ValueExpression together bind the input to vKeyword; the
            // keyword is only applied to the query when Enter or the button triggers SearchGoods.
            builder.AddAttribute(50, "Value", vKeyword);
            builder.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            builder.AddAttribute(52, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();
            builder.OpenComponent<AntDesign.Button>(53);
            builder.AddAttribute(54, "Type", "primary");
            builder.AddAttribute(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchGoods));
            builder.AddAttribute(56, "Loading", Searching);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(b => b.AddContent(0, "搜索")));
            builder.CloseComponent();
            builder.CloseElement();

            // 商品列表
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "style", "flex:1; min-height:0; overflow-y:auto; border:1px solid #f0f0f0; border-radius:4px;");
            // With an empty list, or after a failed load that left the previous list in place,
            // this branch decides between rows and the empty text.
            if (GoodsList.Any())
            {
                foreach (var good in GoodsList)
                {
                    var isSelected = SelectedGood?.GoodCode == good.GoodCode;
                    // A null code is looked up as the empty string; the tag reflects the set
                    // cached by RefreshCounts, not the item's own data.
                    var isRegistered = RegisteredGoodCodes.Contains(good.GoodCode ?? "");

                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "style", "padding:10px 14px; border-bottom:1px solid #f0f0f0; cursor:pointer; background:" + (isSelected ? "#e6f7ff" : "#fff") + ";");
                    // The loop variable is captured per iteration, so each row selects its own
                    // entity.
                    builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGood(good)));

                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "style", "display:flex; align-items:center; gap:6px;");
                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "style", "font-weight:bold;");
                    builder.AddContent(67, good.GoodName);
                    builder.CloseElement();
                    if (isRegistered)
                    {
                        builder.OpenComponent<AntDesign.Tag>(68);
                        builder.AddAttribute(69, "Color", "green");
                        builder.AddAttribute(70, "Style", "font-size:11px; line-height:1.2; padding:0 4px;");
                        builder.AddAttribute(71, "ChildContent", (RenderFragment)(b => b.AddContent(0, "已注册")));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();

                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "style", "font-size:12px; color:#999;");
                    builder.AddContent(74, $"{good.GoodCode} | {good.PackageSpec} | {good.Factory}");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(75, "<div style=\"text-align:center; padding:60px 20px; color:#bbb;\">暂无商品数据</div>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderImagePanel(RenderTreeBuilder builder)
        {
            // Read once into a local so the nested RenderFragment lambdas below use the same item
            // for this whole render.
            var selected = SelectedGood;

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "ui-card");
            builder.AddAttribute(102, "style", "display:flex; flex-direction:column; min-height:0;");

            // 标题栏
            builder.OpenElement(103, "h4");
            builder.AddAttribute(104, "class", "ui-card-header");
            builder.AddAttribute(105, "style", "display:flex; justify-content:space-between; align-items:center;");
            builder.OpenElement(106, "span");
            builder.AddContent(107, "上传图片");
            if (selected != null)
            {
                builder.OpenComponent<AntDesign.Tag>(108);
                builder.AddAttribute(109, "Color", "blue");
                builder.AddAttribute(110, "Style", "margin-left:8px;");
                builder.AddAttribute(111, "ChildContent", (RenderFragment)(b => b.AddContent(0, selected.GoodName)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            if (selected != null)
            {
                builder.OpenComponent<PermView>(112);
                builder.AddAttribute(113, "Action", "Add");
                builder.AddAttribute(114, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<AntDesign.Button>(0);
                    b.AddAttribute(1, "Size", "small");
                    b.AddAttribute(2, "Type", "primary");
                    b.AddAttribute(3, "Icon", AntDesign.IconType.Outline.CloudDownload);
                    b.AddAttribute(4, "Loading", SyncingFromAdmin);
                    b.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncFromAdminClick));
                    // Disabled when the approval number is blank; OnSyncFromAdminClick checks the
                    // same condition again before calling the sync service.
                    b.AddAttribute(6, "Disabled", string.IsNullOrWhiteSpace(selected.Aprvno));
                    b.AddAttribute(7, "ChildContent", (RenderFragment)(b2 => b2.AddContent(0, "获取图片")));
                    b.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (selected == null)
            {
                builder.AddMarkupContent(115, "<div style=\"flex:1; display:flex; align-items:center; justify-content:center; color:#bbb; min-height:300px;\">请在左侧选择一个商品</div>");
            }
            else
            {
                // 上传区域
                builder.OpenComponent<PermView>(116);
                builder.AddAttribute(117, "Action", "Add");
                builder.AddAttribute(118, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenElement(0, "div");
                    b.AddAttribute(1, "style", "margin-bottom:16px;");
                    b.OpenElement(2, "div");
                    // Clicking the drop zone opens the native file dialog through the bridge
                    // rather than a browser file input.
                    b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAndUploadClick));
                    b.AddAttribute(4, "class", "upload-zone");
                    b.AddMarkupContent(5, "<div style=\"font-size:24px; color:#999; margin-bottom:8px;\">+</div>");
                    b.AddMarkupContent(6, "<div style=\"color:#666;\">点击选择图片文件</div>");
                    b.CloseElement();
                    b.AddMarkupContent(7, "<div style=\"font-size:12px; color:#999; margin-top:8px;\">支持 JPG/PNG 格式，可多选，建议拍摄3-5张不同角度的照片；或点击右上角\"获取图片\"按批准文号从云端一键同步。</div>");
                    b.CloseElement();
                }));
                builder.CloseComponent();

                // Processing is set by both upload and retrain, so the same spinner and tip serve
                // both.
                if (Processing)
                {
                    builder.OpenElement(119, "div");
                    builder.AddAttribute(120, "style", "text-align:center; padding:20px;");
                    builder.OpenComponent<AntDesign.Spin>(121);
                    builder.AddAttribute(122, "Tip", ProcessingTip);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // 已注册图片
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "style", "flex:1; overflow-y:auto;");
                if (ImageFiles.Any())
                {
                    builder.OpenElement(125, "h5");
                    builder.AddAttribute(126, "style", "margin-top:8px;");
                    builder.AddContent(127, $"已注册 ({ImageFiles.Count} 张)");
                    builder.CloseElement();

                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "style", "display:flex; flex-wrap:wrap; gap:10px; margin-top:8px;");
                    foreach (var imagePath in ImageFiles)
                    {
                        var fileName = Path.GetFileName(imagePath);
                        // Thumbnails are addressed by item code and file name only, not by full
                        // path; the file name is URL-escaped, e.g. "front view.jpg" becomes
                        // "front%20view.jpg".
                        var thumbUrl = "/ai-thumb/" + selected.GoodCode + "/" + Uri.EscapeDataString(fileName);

                        builder.OpenElement(130, "div");
                        builder.AddAttribute(131, "style", "position:relative; width:110px; border:1px solid #e8e8e8; border-radius:6px; overflow:hidden;");
                        builder.OpenElement(132, "img");
                        builder.AddAttribute(133, "src", thumbUrl);
                        builder.AddAttribute(134, "alt", fileName);
                        builder.AddAttribute(135, "loading", "lazy");
                        builder.AddAttribute(136, "style", "width:110px; height:90px; object-fit:cover; display:block;");
                        // Clearing onerror after swapping in the placeholder stops a loop if the
                        // placeholder itself fails to load.
                        builder.AddAttribute(137, "onerror", "this.src='/images/placeholder.svg'; this.onerror=null;");
                        builder.CloseElement();

                        builder.OpenElement(138, "div");
                        builder.AddAttribute(139, "style", "padding:4px 6px; text-align:center;");
                        builder.OpenComponent<PermView>(140);
                        builder.AddAttribute(141, "Action", "Delete");
                        builder.AddAttribute(142, "ChildContent", (RenderFragment)(b =>
                        {
                            b.OpenElement(0, "a");
                            b.AddAttribute(1, "class", "btn-action-delete");
                            b.AddAttribute(2, "style", "font-size:12px;");
                            // The full stored path is passed, because DeleteImage matches feature
                            // rows and attachments by that exact path string.
                            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteImage(imagePath)));
                            b.AddContent(4, "删除");
                            b.CloseElement();
                        }));
                        builder.CloseComponent();
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(143, "<div style=\"text-align:center; padding:30px; color:#bbb;\">暂无已注册图片</div>");
                }
                builder.CloseElement();

                // 重新训练
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "style", "border-top:1px solid #e8e8e8; margin-top:16px; padding-top:16px; display:flex; justify-content:flex-end;");
                builder.OpenComponent<AntDesign.Button>(146);
                builder.AddAttribute(147, "Danger", true);
                builder.AddAttribute(148, "Loading", Retraining);
                builder.AddAttribute(149, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetrainClick));
                // Retraining re-reads images from local storage, so there is nothing to retrain
                // when none are listed.
                builder.AddAttribute(150, "Disabled", !ImageFiles.Any());
                builder.AddAttribute(151, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重新训练")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderPagination(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "style", "margin-top:12px;");
            builder.OpenComponent<ListPagePagination>(202);
            // TotalCount is a long narrowed to int for the pager component.
            builder.AddAttribute(203, "Total", (int)vPagerInfo.TotalCount);
            // A page change reloads with whatever PageIndex and PageSize the two Changed callbacks
            // below have stored.
            builder.AddAttribute(204, "OnPageChanged", EventCallback.Factory.Create(this, LoadGoodsList));
            builder.AddAttribute(205, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(206, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(207, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(208, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters: the tenant's feature index is loaded first, then RefreshCounts builds the
        /// registered-code set, which LoadGoodsList passes to the query for filtering and tags. Any
        /// failure stops the remaining steps and shows one error message.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // 启动时确保当前租户特征索引已加载
                await Task.Run(() => ImageRecognitionService.EnsureIndexLoaded(GoodsImageFeatureDal, CurrentUser.TenantId));
                await RefreshCounts();
                await LoadGoodsList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 初始化失败: {ex}");
                await Message.Error("页面初始化失败: " + ex.Message);
            }
        }

        /// <summary>刷新上方统计和“已注册”缓存</summary>
        private async Task RefreshCounts()
        {
            // Failures are only logged, so the page keeps the previous counts and code set instead
            // of showing an error.
            try
            {
                // The set is replaced, not merged, so codes of items whose features were all
                // deleted drop out of it.
                RegisteredGoodCodes = await Task.Run(() => GoodsImageFeatureDal.GetRegisteredGoodCodeSet(CurrentUser.TenantId));
                vRegisteredCount = RegisteredGoodCodes.Count;

                // 全部商品总数：按“全部”模式查询一条，取总数
                var totalPair = await Task.Run(() => GoodsBaseinfoDal.GetGoodsPagedForImageRegister("", 0, RegisteredGoodCodes, 1, 1));
                vTotalAll = totalPair.Item2;
                // For example, total 120 and 30 registered codes gives 90; if the set held more
                // codes than the total, the clamp keeps the count at 0 instead of negative.
                vUnregisteredCount = Math.Max(0, (int)vTotalAll - vRegisteredCount);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 刷新统计失败: {ex}");
            }
        }

        private async Task LoadGoodsList()
        {
            // Turns on the search button spinner; the finally block turns it off even when the
            // query throws.
            Searching = true;
            try
            {
                // Field values are copied into locals before Task.Run, so the background query
                // uses the keyword, filter, code set and page that applied when the load started.
                var kw = vKeyword;
                var mode = vFilterMode;
                var regCodes = RegisteredGoodCodes;
                var pi = vPagerInfo.PageIndex;
                var ps = vPagerInfo.PageSize;

                var (list, total) = await Task.Run(() =>
                    GoodsBaseinfoDal.GetGoodsPagedForImageRegister(kw, mode, regCodes, pi, ps));
                GoodsList = list;
                vPagerInfo.TotalCount = total;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 加载商品列表失败: {ex}");
                await Message.Error("加载失败: " + ex.Message);
            }
            finally
            {
                Searching = false;
            }
        }

        private async Task SearchGoods()
        {
            // A new keyword may have fewer pages than the current index, so search always starts
            // from page 1.
            vPagerInfo.PageIndex = 1;
            await LoadGoodsList();
        }

        /// <summary>切换顶部筛选 pill</summary>
        private async Task SwitchFilter(int mode)
        {
            vFilterMode = mode;
            // Same as search: the filtered result set restarts at page 1.
            vPagerInfo.PageIndex = 1;
            await LoadGoodsList();
        }

        private async Task SelectGood(Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity good)
        {
            try
            {
                // Selection is set before the files load, so the right panel switches to the new
                // item even if reading its images fails.
                SelectedGood = good;
                await Task.Run(() => LoadImageFiles());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 选择商品失败: {ex}");
                await Message.Error("加载图片失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs through Task.Run from every caller; any read error leaves an empty list instead of
        /// throwing, so the panel shows no images rather than stale ones.
        /// </summary>
        private void LoadImageFiles()
        {
            if (SelectedGood == null)
            {
                ImageFiles = new List<string>();
                return;
            }

            try
            {
                ImageFiles = ImageRecognitionService.GetGoodImageFiles(SelectedGood.GoodCode);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 读取图片目录失败: {ex}");
                ImageFiles = new List<string>();
            }
        }

        /// <summary>
        /// For each chosen file: extract a feature vector, save a copy through the recognition
        /// service, store the original under a new storage key, add a feature row and index entry,
        /// then insert an attachment row. Counts and thumbnails are refreshed once after the loop.
        /// </summary>
        private async Task OnSelectAndUploadClick()
        {
            if (SelectedGood == null) return;

            try
            {
                var result = await BridgeService.CallAsync<Jalvanor.Erp.Models.WebBridge.ImageFileDialogResult>(
                    Jalvanor.Erp.Models.WebBridge.BridgeActions.OpenImageFileDialog,
                    new Jalvanor.Erp.Models.WebBridge.ImageFileDialogInput { Title = "选择商品图片", MultiSelect = true });

                // A cancelled dialog or an empty selection returns before Processing is set, so no
                // spinner flashes.
                if (result == null || result.FilePaths == null || !result.FilePaths.Any())
                    return;

                Processing = true;
                // StateHasChanged plus the one-millisecond delay below yields to the renderer so
                // the spinner and per-file tip show while the work runs.
                StateHasChanged();

                var successCount = 0;
                var totalFiles = result.FilePaths.Count;
                // Code and name are captured before the loop so every file is registered to the
                // item selected when upload began.
                var goodCode = SelectedGood.GoodCode;
                var goodName = SelectedGood.GoodName;

                foreach (var filePath in result.FilePaths)
                {
                    // Incremented before each file is handled, so the tip reads e.g. "(2/5)" while
                    // the second file is processed.
                    successCount++;
                    ProcessingTip = $"正在提取特征向量 ({successCount}/{totalFiles})...";
                    StateHasChanged();
                    await Task.Delay(1);

                    var currentPath = filePath;
                    var currentFileName = Path.GetFileName(filePath);
                    var extension = Path.GetExtension(currentFileName)?.ToLowerInvariant() ?? "";
                    // Example: code G001 and file "a.JPG" give extension ".jpg" and key
                    // "goods-images/G001/<new guid>.jpg"; the guid keeps repeated uploads of the
                    // same name apart.
                    var storageKey = $"goods-images/{goodCode}/{Guid.NewGuid()}{extension}";
                    // 提取特征向量
                    var (featureVector, savedPath, fileSize) = await Task.Run(() =>
                    {
                        // Each consumer gets its own FileStream, so every read starts at position
                        // 0 regardless of how far the previous consumer read.
                        using var fs1 = new FileStream(currentPath, FileMode.Open, FileAccess.Read);
                        var fv = ImageRecognitionService.ExtractFeature(fs1);

                        // 保存图片文件
                        using var fs2 = new FileStream(currentPath, FileMode.Open, FileAccess.Read);
                        var sp = ImageRecognitionService.SaveImageFile(goodCode, currentFileName, fs2);

                        // 取文件大小与流（用独立 FileStream 读，避免影响其他流）
                        long fsize;
                        using (var fsInfo = new FileStream(currentPath, FileMode.Open, FileAccess.Read))
                        {
                            // The length comes from the same stream that is then passed to
                            // FileStorage.Save.
                            fsize = fsInfo.Length;

                            // 原图写入文件存储对应 storageKey
                            FileStorage.Save(storageKey, currentFileName, fsInfo);
                        }

                        return (fv, sp, fsize);
                    });

                    // 创建实体
                    var entity = ModelCreator.Create<Jalvanor.Erp.Models.Entites.GoodsImageFeatureEntity>();
                    entity.GoodCode = goodCode;
                    entity.GoodName = goodName;
                    // The vector is stored as JSON text in the feature row.
                    entity.FeatureVector = System.Text.Json.JsonSerializer.Serialize(featureVector);
                    // The path returned by SaveImageFile is what later matches the image in
                    // DeleteImage.
                    entity.ImagePath = savedPath;

                    // 存入数据库
                    await Task.Run(() => GoodsImageFeatureDal.AddFeature(entity));

                    // 加入内存索引
                    ImageRecognitionService.AddToIndex(entity);

                    // 创建附件记录
                    var attachment = ModelCreator.Create<Jalvanor.Erp.Models.Entites.AttachmentEntity>();
                    // The same BusiName literal and LocalFileUrl are the keys DeleteImage uses to
                    // find and remove this attachment.
                    attachment.BusiName = "商品图库";
                    attachment.BusiId = goodCode;
                    attachment.BusiOrderNo = goodCode;
                    attachment.FileName = currentFileName;
                    attachment.Extension = extension;
                    attachment.LocalFileName = Path.GetFileName(savedPath);
                    attachment.LocalFileUrl = savedPath;
                    attachment.StorageKey = storageKey;
                    attachment.FileSize = fileSize;
                    // Any extension not listed, e.g. ".webp" or an empty one, is recorded as
                    // image/jpeg.
                    attachment.ContentType = extension switch
                    {
                        ".png" => "image/png",
                        ".jpg" or ".jpeg" => "image/jpeg",
                        ".bmp" => "image/bmp",
                        ".gif" => "image/gif",
                        _ => "image/jpeg"
                    };

                    // An exception on any file jumps to the outer catch: files handled before it
                    // stay stored and indexed, but counts and thumbnails are not refreshed and no
                    // success message is shown.
                    var attachCapture = attachment;
                    await Task.Run(() =>
                        Jalvanor.Erp.Dals.OrmDb.Instance.Fsql.Insert(attachCapture).ExecuteAffrows()
                    );
                }

                await RefreshCounts();
                await Task.Run(() => LoadImageFiles());
                await Message.Success($"成功注册 {successCount} 张图片");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 注册失败: {ex}");
                await Message.Error("注册失败: " + ex.Message);
            }
            finally
            {
                // Both are reset here; the render after the handler finishes hides the spinner.
                Processing = false;
                ProcessingTip = "正在处理...";
            }
        }

        /// <summary>
        /// Removes the stored image file, the first feature row of this item whose ImagePath equals
        /// the given path, and every gallery attachment with that local path along with its stored
        /// object; the tenant's whole index is then reloaded.
        /// </summary>
        private async Task DeleteImage(string imagePath)
        {
            if (SelectedGood == null) return;

            // Nothing is touched unless the user confirms.
            if (!await Message.ConfirmDeleteAsync("确定删除此图片？", "确认删除")) return;

            try
            {
                var goodCode = SelectedGood.GoodCode;
                await Task.Run(() =>
                {
                    // 删除文件
                    ImageRecognitionService.DeleteImageFile(imagePath);

                    // 删除数据库记录
                    var feature = GoodsImageFeatureDal.GetFeaturesByGoodCode(CurrentUser.TenantId, goodCode)
                        .FirstOrDefault(f => f.ImagePath == imagePath);
                    if (feature != null)
                    {
                        GoodsImageFeatureDal.DeleteFeature(feature.Id);
                    }

                    // 清理附件记录 + 对象存储文件
                    var atts = Jalvanor.Erp.Dals.OrmDb.Instance.Fsql
                        .Select<Jalvanor.Erp.Models.Entites.AttachmentEntity>()
                        .Where(a => a.BusiName == "商品图库" && a.LocalFileUrl == imagePath)
                        .ToList();
                    foreach (var att in atts)
                    {
                        // Attachments without a storage key only have their database row deleted.
                        if (!string.IsNullOrWhiteSpace(att.StorageKey))
                        {
                            FileStorage.Delete(att.StorageKey);
                        }
                        Jalvanor.Erp.Dals.OrmDb.Instance.Fsql.Delete<Jalvanor.Erp.Models.Entites.AttachmentEntity>()
                            .Where(a => a.Id == att.Id).ExecuteAffrows();
                    }
                });

                // 重新加载索引（确保删除后内存索引同步）
                var updatedFeatures = await Task.Run(() => GoodsImageFeatureDal.GetAllFeatures(CurrentUser.TenantId));
                ImageRecognitionService.LoadIndex(updatedFeatures);

                await RefreshCounts();
                await Task.Run(() => LoadImageFiles());
                await Message.Success("已删除");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 删除失败: {ex}");
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces every feature row of the selected item with vectors re-extracted from its
        /// locally stored images; a failing image is logged and skipped while the rest continue.
        /// </summary>
        private async Task OnRetrainClick()
        {
            if (SelectedGood == null || !ImageFiles.Any()) return;

            var confirmResult = await ConfirmService.Show(
                $"确定要重新训练「{SelectedGood.GoodName}」吗？将删除现有特征并从 {ImageFiles.Count} 张图片重新提取。",
                "重新训练确认",
                AntDesign.ConfirmButtons.YesNo,
                AntDesign.ConfirmIcon.Question);
            // Any answer other than Yes, including closing the dialog, cancels.
            if (confirmResult != AntDesign.ConfirmResult.Yes) return;

            Retraining = true;
            StateHasChanged();

            try
            {
                var goodCode = SelectedGood.GoodCode;
                var goodName = SelectedGood.GoodName;

                // 先删除该商品的所有特征
                await Task.Run(() => GoodsImageFeatureDal.DeleteByGoodCode(CurrentUser.TenantId, goodCode));

                // 读取该商品在本地保存的所有图片
                var localFiles = await Task.Run(() => ImageRecognitionService.GetGoodImageFiles(goodCode));
                var processedCount = 0;
                var successCount = 0;
                foreach (var filePath in localFiles)
                {
                    try
                    {
                        processedCount++;
                        ProcessingTip = $"重新训练 ({processedCount}/{localFiles.Count})...";
                        // Set on each iteration so the shared spinner shows the retrain progress
                        // tip.
                        Processing = true;
                        StateHasChanged();
                        await Task.Delay(1);

                        // 从本地路径流提取特征
                        var currentPath = filePath;
                        var (featureVector, _) = await Task.Run(() =>
                        {
                            using var fs = new FileStream(currentPath, FileMode.Open, FileAccess.Read);
                            var fv = ImageRecognitionService.ExtractFeature(fs);
                            return (fv, 0);
                        });

                        // 创建实体
                        var entity = ModelCreator.Create<Jalvanor.Erp.Models.Entites.GoodsImageFeatureEntity>();
                        entity.GoodCode = goodCode;
                        entity.GoodName = goodName;
                        entity.FeatureVector = JsonSerializer.Serialize(featureVector);
                        // The local path from GetGoodImageFiles is stored unchanged, so it matches
                        // the thumbnails' delete paths.
                        entity.ImagePath = filePath;

                        // 存入数据库
                        await Task.Run(() => GoodsImageFeatureDal.AddFeature(entity));
                        // Counted only after the row is stored; with five images and one failure
                        // the message reads 4/5.
                        successCount++;
                    }
                    catch (Exception exImg)
                    {
                        // 单张处理失败，记录但继续
                        Console.WriteLine("[GoodsImageRegister] 重新训练图片失败 " + filePath + ": " + exImg.Message);
                    }
                }

                // 重新加载索引
                var allFeatures = await Task.Run(() => GoodsImageFeatureDal.GetAllFeatures(CurrentUser.TenantId));
                // New rows are not added to the index one by one; this rebuild from all tenant
                // features makes them active.
                ImageRecognitionService.LoadIndex(allFeatures);

                await RefreshCounts();
                await Task.Run(() => LoadImageFiles());
                await Message.Success($"重新训练完成，成功处理 {successCount}/{localFiles.Count} 张图片");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 重新训练失败: {ex}");
                await Message.Error("重新训练失败: " + ex.Message);
            }
            finally
            {
                // All three are cleared together so neither the retrain button nor the spinner
                // stays in a loading state after a failure.
                Retraining = false;
                Processing = false;
                ProcessingTip = "正在处理...";
            }
        }

        /// <summary>按批准文号从云端同步该商品图片并入库</summary>
        private async Task OnSyncFromAdminClick()
        {
            if (SelectedGood == null) return;
            if (string.IsNullOrWhiteSpace(SelectedGood.Aprvno))
            {
                await Message.Warning("该商品未填写批准文号，无法获取图片");
                return;
            }

            SyncingFromAdmin = true;
            try
            {
                var result = await ImageSyncService.SyncImagesByApprovalAsync(
                    SelectedGood.GoodCode,
                    SelectedGood.Aprvno);

                // When no match is found, counts and thumbnails are not refreshed; the finally
                // block still clears the loading flag.
                if (!result.Matched)
                {
                    await Message.Warning(result.Message);
                    return;
                }

                // 刷新统计和缩略图
                await RefreshCounts();
                await Task.Run(() => LoadImageFiles());

                await Message.Success(result.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GoodsImageRegister] 从Admin同步图片失败: {ex}");
                await Message.Error("同步图片失败: " + ex.Message);
            }
            finally
            {
                SyncingFromAdmin = false;
            }
        }
    }
}
