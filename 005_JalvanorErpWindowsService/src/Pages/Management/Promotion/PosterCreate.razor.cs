/*
 * A two-step poster editor page. Step 1 loads cloud templates and groups them into gallery
 * sections. Step 2 fetches the chosen template's detail, prefills its dynamic fields from the
 * store profile and the solar-term calendar, then builds a JS canvas after the next render. Field
 * edits are pushed to the canvas key by key, and canvas changes call back into the component so
 * the values are pulled back into the same dictionaries. A promotion plan from the store database
 * can fill text slots and enable coupon groups. Preview and export take one canvas JSON snapshot,
 * block it on banned words, render it server-side and hand the bytes to the browser.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.AdminService;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;

public partial class PosterCreate
{


    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;


     /// <summary>
     /// Supplies the store's merchant profile, which ResolveStoreDefault reads to prefill name,
     /// address and phone fields.
     /// </summary>
     [Inject] private ISystemContext SystemContext { get; set; } = default!;

     [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

     [Inject] private AppMessageService Message { get; set; } = default!;

     [Inject] private PromotionDal PromotionDal { get; set; } = default!;

     [Inject] private PosterComplianceService Compliance { get; set; } = default!;

     [Inject] private PosterRenderService RenderService { get; set; } = default!;

     /// <summary>
     /// Supplies both the gallery list and, per template, the detail that carries the canvas JSON
     /// and the dynamic field definitions.
     /// </summary>
     [Inject] private CloudPosterTemplateApi CloudPosterApi { get; set; } = default!;
    
    // ===== 状态 =====
    private bool BannerExpanded = true;

    /// <summary>顶层步骤：1 指定模板（模板库），2 编辑海报（对齐 Admin 端「海报克隆」的两步做法）。</summary>
    private int vStep = 1;

    /// <summary>
    /// Holds the full unfiltered list from the last load. It is emptied when loading fails, so the
    /// gallery then shows no cards.
    /// </summary>
    private List<CloudPosterTemplateApi.CloudPosterTemplateItem> AllTemplates = new();
    /// <summary>
    /// Holds the distinct, non-blank SceneType codes of the loaded templates, sorted, for the
    /// filter tabs.
    /// </summary>
    private List<string> Scenes = new();
    /// <summary>
    /// An empty value means no filter, and FilteredTemplates then returns every template.
    /// </summary>
    private string vScene = string.Empty;
    /// <summary>
    /// Starts true so the first render shows the loading state until OnInitializedAsync completes.
    /// </summary>
    private bool Loading = true;

    /// <summary>指定的节气年份（2019-2060），用于重算节气海报的活动日期。</summary>
    private int vJieqiYear = SolarTermCalendar.IsSupported(DateTime.Now.Year)
    ? DateTime.Now.Year
    : SolarTermCalendar.SupportedYears[SolarTermCalendar.SupportedYears.Count - 1];

    /// <summary>
    /// IsJieqiTemplate compares a template's SeriesCode against this value.
    /// </summary>
    private const string JieqiSeries = "jieqi-24";
    /// <summary>
    /// Element IDs that must match the markup: the canvas host passed to PosterEditor.init, and the
    /// scroll container that FitZoomAsync measures.
    /// </summary>
    private const string CanvasElementId = "posterCreateCanvas";
    private const string CanvasScrollId = "pe2CanvasScroll";

    // 第 2 步：编辑
    private CloudPosterTemplateApi.CloudPosterTemplateItem? SelectedTemplate;    // 第 1 步选中的模板（列表项）
    /// <summary>
    /// Null whenever step 2 is not active. A detail with blank TemplateJson is rejected and never
    /// kept.
    /// </summary>
    private CloudPosterTemplateApi.CloudPosterTemplateDetail? Detail;            // 选中模板的完整内容
    /// <summary>
    /// Stops a second detail request while one is in flight, for example a double-click that
    /// follows a single click.
    /// </summary>
    private bool DetailLoading;

    /// <summary>
    /// Maps each dynamic field key to its current text. It is the source pushed to the canvas.
    /// Canvas sync and promotion filling only overwrite keys that InitFieldValues created.
    /// </summary>
    private readonly Dictionary<string, string> FieldValues = new();
    /// <summary>
    /// Tracks only fields whose FieldType is "date", and is kept in step with FieldValues whenever
    /// either side changes.
    /// </summary>
    private readonly Dictionary<string, DateTime?> DateValues = new();
    /// <summary>
    /// Holds each field's template default before store or calendar overrides. ApplyJieqiYearDate
    /// reads it to choose the date format.
    /// </summary>
    private readonly Dictionary<string, string> OriginalDefaults = new();
    /// <summary>
    /// Form sections in first-seen group order. Fields with a blank Group land in "海报内容".
    /// </summary>
    private List<KeyValuePair<string, List<CloudPosterTemplateApi.CloudDynamicField>>> GroupedFields = new();

    // 促销方案（门店 DB）
    private List<PromotionMainDto> PromoPlans = new();
    /// <summary>
    /// Holds the OrderNo of the selected plan; empty means no plan. It is reset each time a
    /// template is opened.
    /// </summary>
    private string vPromoOrderNo = string.Empty;
    private bool PromoLoading;
    /// <summary>
    /// Once true, later template openings skip reloading plans. A failed load leaves it false, so
    /// the next opening retries.
    /// </summary>
    private bool PromoLoaded;
    /// <summary>
    /// Holds at most three coupon specs from the selected plan. While it is empty, coupon insertion
    /// is disabled.
    /// </summary>
    private List<CouponSpec> CurrentCoupons = new();
    private const string CouponHeadline = "进店享更多优惠";
    /// <summary>
    /// The number of coupon groups that JS reports. It is refreshed after insert, remove and every
    /// canvas change.
    /// </summary>
    private int CouponGroupCount;

    // Canvas（Fabric.js 封装，见 wwwroot/poster-editor.js）
    private double ZoomLevel = 0.5;
    /// <summary>
    /// Created once and reused across canvas re-inits so JS can call the [JSInvokable] methods. It
    /// is released only in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<PosterCreate>? DotNetRef;
    /// <summary>
    /// Set by OnGoEditClick and consumed by OnAfterRenderAsync, because the canvas element exists
    /// only after step 2 has rendered.
    /// </summary>
    private bool CanvasInitPending;
    /// <summary>
    /// True once PosterEditor.init has succeeded, and gates most JS calls. CanvasReady additionally
    /// requires the JSON load, field push and zoom fit to have finished, and gates preview, export
    /// and coupon insertion.
    /// </summary>
    private bool CanvasInitialized;
    private bool CanvasReady;
    /// <summary>
    /// True during init, so the change callbacks fired by loadJSON and setDynamicValue do not pull
    /// half-loaded canvas values into FieldValues.
    /// </summary>
    private bool SuppressCanvasSync;
    private bool HasSelection;
    private CanvasObjectProps SelectedProps = new();

    // 导出尺寸
    private bool SizeNative = true;
    private bool SizeA4;
    private bool SizeSquare;
    private bool SizeMoments;
    /// <summary>
    /// Blocks a second preview or export while one is rendering.
    /// </summary>
    private bool Generating;

    // 预览
    private string? PreviewDataUrl;
    private bool ShowPreviewModal;

    /// <summary>
    /// Field text is already applied on the canvas through setDynamicValue, so rendering passes an
    /// empty substitution map.
    /// </summary>
    private static readonly Dictionary<string, string> EmptyRenderValues = new();

    // 模板画廊：按 SceneType 分 Tab（界面中文，值是英文编码）
    private static readonly Dictionary<string, string> SceneNames = new()
    {
        ["jieqi"] = "节气养生",
        ["member"] = "会员活动",
        ["special"] = "特价清单",
        ["festival"] = "节日促销",
        ["newproduct"] = "新品上市",
        ["other"] = "其他",
    };

    /// <summary>系列标识 → 中文名（与 PublishTemplates.cs / Admin 端画廊一致）。</summary>
    private static readonly Dictionary<string, string> SeriesNames = new()
    {
    ["jieqi-24"] = "二十四节气系列",
    ["jieri"] = "重大节日系列",
    ["dianqing-huiyuan"] = "店庆·会员日系列",
    ["dianshang"] = "电商大促系列",
    ["cuxiao-kuanghuan"] = "促销狂欢系列",
    };

    /// <summary>同系列在画廊中的固定排序（编号顺序）。</summary>
    private static readonly List<string> SeriesOrder = new()
    {
    "jieqi-24", "jieri", "dianqing-huiyuan", "dianshang", "cuxiao-kuanghuan",
    };

    /// <summary>画廊分组（对齐 Admin 端 PosterTemplateGallery 的「系列分组」）：每组为一个卡片区。
    /// 节气固定首组；其它系列按 SeriesOrder 固定顺序；无系列的模板按场景兜底。</summary>
    private sealed record GalleryGroup(string Title, string Icon, bool IsSeries, string Note,
    List<CloudPosterTemplateApi.CloudPosterTemplateItem> Items);

    /// <summary>
    /// An unknown scene code is shown as-is. Null becomes empty, which GalleryGroups turns into
    /// "其他模板".
    /// </summary>
    private static string SceneLabel(string? s) =>
    SceneNames.TryGetValue(s ?? string.Empty, out var name) ? name : (s ?? string.Empty);

    /// 当前筛选下的模板（「全部」= 全量，否则按 SceneType 过滤）
    private List<CloudPosterTemplateApi.CloudPosterTemplateItem> FilteredTemplates =>
    string.IsNullOrEmpty(vScene) ? AllTemplates : AllTemplates.Where(t => t.SceneType == vScene).ToList();

    /// <summary>把画廊模板按系列分组（节气置首，其它系列按 SeriesOrder 排序，无系列按场景兜底）。</summary>
    private List<GalleryGroup> GalleryGroups
    {
        get
        {
            // Rebuilt on every access from the current filter. Solar-term templates come first,
            // then series groups, then scene groups.
            List<GalleryGroup> groups = new();
            List<CloudPosterTemplateApi.CloudPosterTemplateItem> list = FilteredTemplates;

            // Matching by series code or by name means a solar-term template lacking SeriesCode
            // still joins this group and stays out of the other two.
            List<CloudPosterTemplateApi.CloudPosterTemplateItem> jieqi = list.Where(t => IsJieqiTemplate(t)).ToList();
            if (jieqi.Count > 0)
            {
                groups.Add(new GalleryGroup(
                    "二十四节气系列", "collections_bookmark", true,
                    $"节气日期已内置（{SolarTermCalendar.SupportedYears.First()}–{SolarTermCalendar.SupportedYears.Last()} 年），进入编辑后可切换年份",
                    jieqi));
            }

            // Known series sort by their index in SeriesOrder; unknown codes get int.MaxValue and
            // fall after them alphabetically. For example, "zzz" and "dianshang" order as
            // dianshang (index 3), then zzz.
            foreach (var g in list
                .Where(t => !IsJieqiTemplate(t) && !string.IsNullOrEmpty(t.SeriesCode))
                .GroupBy(t => t.SeriesCode)
                .OrderBy(g => { var i = SeriesOrder.IndexOf(g.Key); return i >= 0 ? i : int.MaxValue; })
                .ThenBy(g => g.Key))
            {
                // An unknown series code is titled with the raw code plus " 系列".
                groups.Add(new GalleryGroup(
                    SeriesNames.TryGetValue(g.Key, out var series) ? series : g.Key + " 系列",
                    "collections_bookmark", true, string.Empty, g.ToList()));
            }

            // Templates without a series are grouped by their Chinese scene label and ordered by
            // that label.
            foreach (var g in list
                .Where(t => !IsJieqiTemplate(t) && string.IsNullOrEmpty(t.SeriesCode))
                .GroupBy(t => SceneLabel(t.SceneType))
                .OrderBy(g => g.Key))
            {
                // An empty label, from a null or empty SceneType, is titled "其他模板".
                groups.Add(new GalleryGroup(
                    string.IsNullOrEmpty(g.Key) ? "其他模板" : g.Key, "grid_view", false, string.Empty,
                    g.ToList()));
            }
            return groups;
        }
    }

    /// <summary>当前选中模板对应的节气编码（仅节气海报返回非空，否则为空）。
    /// 优先用服务端给的 ItemCode，其次按模板名称反解。</summary>
    private string JieqiTermCode
    {
        get
        {
            if (SelectedTemplate == null)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(SelectedTemplate.ItemCode))
            {
                return SelectedTemplate.ItemCode!;
            }
            return SolarTermCalendar.ResolveTermCodeByName(SelectedTemplate.Name);
        }
    }

    /// <summary>是否节气海报：系列标识命中节气系列，或名称能反解出节气编码（兼容服务端漏带 SeriesCode）。</summary>
    private static bool IsJieqiTemplate(CloudPosterTemplateApi.CloudPosterTemplateItem t) =>
    t.SeriesCode == JieqiSeries || !string.IsNullOrEmpty(SolarTermCalendar.ResolveTermCodeByName(t.Name));

    /// <summary>下拉当前选中的促销方案（没选时为空）。</summary>
    private PromotionMainDto? SelectedPromo =>
    string.IsNullOrEmpty(vPromoOrderNo) ? null : PromoPlans.FirstOrDefault(p => p.OrderNo == vPromoOrderNo);

    /// <summary>选中画布上的优惠券组（点任意一张券即选中整组，标识「promoCoupons*」）；没选中时为空，
    /// 工具栏「移除优惠券」据此阻断（避免误删整个底板上的全部券）。</summary>
    private string? SelectedCouponGroupTag =>
    HasSelection && SelectedProps.GroupTag.StartsWith("promoCoupons", StringComparison.Ordinal) ? SelectedProps.GroupTag : null;

    /// <summary>是否可插入优惠券元素（画布就绪 + 所选方案类型有券样式）。</summary>
    private bool CanInsertCoupons => CanvasReady && CurrentCoupons.Count > 0;

    /// <summary>
    /// Checks run in order plan, coupons, canvas, so the tooltip shows only the first reason that
    /// blocks insertion.
    /// </summary>
    private string CouponInsertTitle
    {
        get
        {
            if (SelectedPromo == null)
            {
                return "先在右侧「促销方案」中选择方案，再插入优惠券元素";
            }
            if (CurrentCoupons.Count == 0)
            {
                return "当前促销类型（" + PromoTypeLabel(SelectedPromo.PromotionType) + "）暂无优惠券样式";
            }
            if (!CanvasReady)
            {
                return "画布载入中，请稍候";
            }
            return $"插入一组优惠券元素（{CurrentCoupons.Count} 张，按方案档位生成）；可多次插入，一张海报放多组";
        }
    }

    private string CouponRemoveTitle =>
    SelectedCouponGroupTag == null
    ? "先在画布上点选要移除的优惠券（点任意一张券即选中整组），再点此移除"
    : "移除画布上选中的这组优惠券";

    /// <summary>画布缩放比例的 CSS 文本（0.5 = 50%）。</summary>
    private string ZoomCss => ZoomLevel.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Falls back to 1024×1440 when there is no detail or a non-positive size. The same values
    /// drive canvas init, zoom fit, native export and preview.
    /// </summary>
    private int CanvasW => Detail == null || Detail.CanvasWidth <= 0 ? 1024 : Detail.CanvasWidth;
    private int CanvasH => Detail == null || Detail.CanvasHeight <= 0 ? 1440 : Detail.CanvasHeight;

    /// <summary>当前选中的对象是否为文本（此时才展示字号/字重/颜色/对齐等排版工具栏）。</summary>
    private bool IsTextSelected =>
    SelectedProps.Type == "textbox" || SelectedProps.Type == "text" || SelectedProps.Type == "i-text";

    // ===== 生命周期 =====
    protected override async Task OnInitializedAsync()
    {
        await LoadTemplatesAsync();
    }

    /// <summary>
    /// Runs after every render. The pending flag is cleared before awaiting, so a render that
    /// happens during init cannot start a second init.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // 进入画布编辑 UI 后，此次渲染完成才能初始化 Fabric 画布（需要目标元素已存在）。
        if (CanvasInitPending && vStep == 2 && Detail != null)
        {
            CanvasInitPending = false;
            await InitCanvasAsync();
        }
    }

    private async Task LoadTemplatesAsync()
    {
        Loading = true;
        try
        {
            // Scenes is derived from this same result, so the tabs only list scene codes that at
            // least one template uses.
            AllTemplates = await CloudPosterApi.GetListAsync(null);
            Scenes = AllTemplates.Select(t => t.SceneType).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct()
            .OrderBy(s => s).ToList();
        }
        catch (Exception ex)
        {
            AllTemplates = new();
            Scenes = new();
            // Loading is still cleared in finally, so the page leaves its loading state with an
            // empty gallery.
            await Message.Error(ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    // ===== 第 1 步：模板库 =====
    private void OnSceneClick(string scene)
    {
        vScene = scene;
    }

    private void OnTemplateCardClick(CloudPosterTemplateApi.CloudPosterTemplateItem tpl)
    {
        SelectedTemplate = tpl;
    }

    /// <summary>双击模板直接进入编辑（对齐 Admin 端 OnTemplateCardDoubleClick）。</summary>
    private async Task OnTemplateCardDblClick(CloudPosterTemplateApi.CloudPosterTemplateItem tpl)
    {
        SelectedTemplate = tpl;
        await OnGoEditClick();
    }

    /// <summary>
    /// The order matters here. Detail must be set before InitFieldValues, because
    /// ApplyJieqiYearDate returns early without it. vStep and CanvasInitPending are set last, so
    /// the next render creates the canvas host and then initializes it.
    /// </summary>
    private async Task OnGoEditClick()
    {
        if (SelectedTemplate == null || DetailLoading)
        {
            return;
        }
        DetailLoading = true;
        try
        {
            Detail = await CloudPosterApi.GetDetailAsync(SelectedTemplate.Id);
            // A template without canvas JSON cannot be loaded into the editor, so the page stays
            // on step 1.
            if (string.IsNullOrWhiteSpace(Detail.TemplateJson))
            {
                Detail = null;
                await Message.Error("该模板缺少画布数据，无法编辑，请联系管理员检查云端模板。");
                return;
            }

            InitFieldValues(Detail);
            // Clears every per-template piece of state: plan choice, coupons, preview, selection
            // and readiness.
            vPromoOrderNo = string.Empty;
            CurrentCoupons = new();
            CouponGroupCount = 0;
            PreviewDataUrl = null;
            ShowPreviewModal = false;
            HasSelection = false;
            SelectedProps = new CanvasObjectProps();
            CanvasReady = false;
            vStep = 2;
            CanvasInitPending = true;   // Render 后再初始化画布
            if (!PromoLoaded)
            {
                // 促销方案列表是门店 DB 查询，放后台执行，加载完再刷新确保下拉展示
                _ = LoadPromoPlansAsync();
            }
        }
        catch (Exception ex)
        {
            Detail = null;
            await Message.Error(ex.Message);
        }
        finally
        {
            DetailLoading = false;
        }
    }

    /// <summary>
    /// The canvas is disposed while still flagged initialized. SelectedTemplate is kept, so the
    /// same card stays selected in the gallery.
    /// </summary>
    private async Task OnBackToGalleryClick()
    {
        await DisposeCanvasAsync();
        Detail = null;
        vStep = 1;
        PreviewDataUrl = null;
        ShowPreviewModal = false;
        HasSelection = false;
    }

    // ===== Canvas 生命周期 =====
    private async Task InitCanvasAsync()
    {
        if (Detail == null)
        {
            return;
        }
        try
        {
            // ??= keeps one reference across repeated visits to step 2.
            DotNetRef ??= DotNetObjectReference.Create(this);
            SuppressCanvasSync = true;
            // Init must precede loadJSON, and the field push must follow it. This way store and
            // solar-term values overwrite the text stored in the template JSON.
            await JSRuntime.InvokeVoidAsync("PosterEditor.init", CanvasElementId, CanvasW, CanvasH, DotNetRef);
            CanvasInitialized = true;
            await JSRuntime.InvokeVoidAsync("PosterEditor.loadJSON", Detail.TemplateJson);
            foreach (KeyValuePair<string, string> kv in FieldValues)
            {
                await JSRuntime.InvokeVoidAsync("PosterEditor.setDynamicValue", kv.Key, kv.Value);
            }
            SuppressCanvasSync = false;
            await FitZoomAsync();
            // Set only after the zoom fit, so preview, export and coupon insertion stay disabled
            // during loading.
            CanvasReady = true;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // If init succeeded but a later step threw, CanvasInitialized stays true while
            // CanvasReady stays false. Undo and field pushes still reach JS, but export stays
            // disabled.
            SuppressCanvasSync = false;
            await Message.Error("画布初始化失败：" + ex.Message);
        }
    }

    private async Task DisposeCanvasAsync()
    {
        if (!CanvasInitialized)
        {
            return;
        }
        // Flags are cleared before the JS call, so the component treats the canvas as gone even if
        // the call throws.
        CanvasInitialized = false;
        CanvasReady = false;
        try
        {
            await JSRuntime.InvokeVoidAsync("PosterEditor.dispose");
        }
        catch
        {
            // 组件已断开时可能无法调用 JS，忽略
        }
    }

    /// <summary>针对单一动态字段，同步「字段框 → 画布文本」（避免全量覆盖头图/条码）。</summary>
    private async Task PushFieldToCanvasAsync(string key)
    {
        // Only keys created by InitFieldValues are pushed. Before the canvas exists the value just
        // waits in FieldValues for the init loop.
        if (!CanvasInitialized || !FieldValues.TryGetValue(key, out string? val))
        {
            return;
        }
        try
        {
            await JSRuntime.InvokeVoidAsync("PosterEditor.setDynamicValue", key, val);
        }
        catch
        {
            // 忽略
        }
    }

    /// <summary>画布 → 字段框（画布变化时调用，保持两侧一致）。</summary>
    private async Task SyncFieldValuesFromCanvasAsync()
    {
        if (!CanvasInitialized || SuppressCanvasSync)
        {
            return;
        }
        try
        {
            // Expects a JSON object mapping field keys to their current canvas text. Blank or null
            // results leave FieldValues untouched.
            string json = await JSRuntime.InvokeAsync<string>("PosterEditor.getDynamicValues");
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }
            Dictionary<string, string>? values = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (values == null)
            {
                return;
            }
            bool changed = false;
            foreach (KeyValuePair<string, string> kv in values)
            {
                // Keys that the canvas reports but the form does not know are ignored. A changed
                // date field is re-parsed, and unparseable text leaves its picker empty.
                if (FieldValues.ContainsKey(kv.Key) && FieldValues[kv.Key] != kv.Value)
                {
                    FieldValues[kv.Key] = kv.Value;
                    if (DateValues.ContainsKey(kv.Key))
                    {
                        DateValues[kv.Key] = TryParseDate(kv.Value);
                    }
                    changed = true;
                }
            }
            // 同步当前优惠券组数（加/删券可能触发，工具栏「优惠券」按钮角标据此更新）
            int groups = await JSRuntime.InvokeAsync<int>("PosterPromoElements.getGroupCount");
            if (groups != CouponGroupCount)
            {
                CouponGroupCount = groups;
                changed = true;
            }
            // Re-renders only when a field value or the coupon count actually changed, which
            // avoids a render on every canvas event.
            if (changed)
            {
                StateHasChanged();
            }
        }
        catch
        {
            // 忽略
        }
    }

    // ===== JSInvokable 回调 =====
    [JSInvokable]
    public void OnSelectionChanged(string propsJson)
    {
        try
        {
            // Case-insensitive matching lets camelCase JS property names fill the PascalCase
            // properties. Unparseable JSON falls back to "no selection".
            SelectedProps = JsonSerializer.Deserialize<CanvasObjectProps>(propsJson,
                                                                          new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? new CanvasObjectProps();
            HasSelection = true;
        }
        catch
        {
            SelectedProps = new CanvasObjectProps();
            HasSelection = false;
        }
        // Scheduled through InvokeAsync because the JS callback runs outside the renderer's
        // dispatcher.
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnSelectionCleared()
    {
        HasSelection = false;
        SelectedProps = new CanvasObjectProps();
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnCanvasChanged(string layersJson)
    {
        // The layers payload is not used. Values are read back through getDynamicValues instead.
        _ = InvokeAsync(SyncFieldValuesFromCanvasAsync);
    }

    // 批量导出进度组件无需处理
    [JSInvokable]
    public void OnBatchProgress(int current, int total)
    {
    }

    // ===== 工具 / 属性面板 =====
    private async Task OnUndoClick()
    {
        if (CanvasInitialized)
        {
            await JSRuntime.InvokeVoidAsync("PosterEditor.undo");
        }
    }

    private async Task OnRedoClick()
    {
        if (CanvasInitialized)
        {
            await JSRuntime.InvokeVoidAsync("PosterEditor.redo");
        }
    }

    private async Task OnDeleteSelectedClick()
    {
        if (CanvasInitialized)
        {
            await JSRuntime.InvokeVoidAsync("PosterEditor.deleteSelected");
        }
    }

    /// <summary>
    /// Sends the change to JS, then mirrors it into SelectedProps so the toolbar shows the new
    /// value without waiting for a selection callback. Keys outside the switch are only sent to JS.
    /// </summary>
    private async Task OnUpdatePropClick(string key, object value)
    {
        if (!CanvasInitialized)
        {
            return;
        }
        await JSRuntime.InvokeVoidAsync("PosterEditor.updateSelectedProp", key, value);
        switch (key)
        {
        case "fontSize":
            SelectedProps.FontSize = Convert.ToDouble(value);
            break;
        case "fontWeight":
            SelectedProps.FontWeight = value?.ToString() ?? "normal";
            break;
        case "fontStyle":
            SelectedProps.FontStyle = value?.ToString() ?? "normal";
            break;
        case "underline":
            // Any value that is not a bool true, including the string "true", becomes false.
            SelectedProps.Underline = value is bool u && u;
            break;
        case "textAlign":
            SelectedProps.TextAlign = value?.ToString() ?? "left";
            break;
        case "fill":
            SelectedProps.Fill = value?.ToString() ?? "#333333";
            break;
        }
    }

    /// <summary>
    /// Any key other than "fontWeight" reads FontStyle. For example, with FontWeight "bold",
    /// toggling ("fontWeight", "bold", "normal") sends "normal".
    /// </summary>
    private async Task OnToggleTextPropClick(string key, string onValue, string offValue)
    {
        string current = key == "fontWeight" ? SelectedProps.FontWeight : SelectedProps.FontStyle;
        await OnUpdatePropClick(key, current == onValue ? offValue : onValue);
    }

    private async Task OnFillColorChange(ChangeEventArgs e)
    {
        // An empty or missing color value leaves the fill unchanged.
        string? val = e.Value?.ToString();
        if (!string.IsNullOrEmpty(val))
        {
            await OnUpdatePropClick("fill", val);
        }
    }

    // ===== 缩放 =====
    /// <summary>设置缩放比例，精确到小数点后两位（用户要求）。</summary>
    private void SetZoom(double level)
    {
        // Rounds to two decimals, then clamps to 0.15–2.0. For example, 2.345 becomes 2.35 and
        // then 2.0, and 0.1 becomes 0.15.
        ZoomLevel = Math.Max(0.15, Math.Min(2.0, Math.Round(level, 2)));
    }

    private async Task OnFitToScreenClick()
    {
        await FitZoomAsync();
    }

    private async Task FitZoomAsync()
    {
        try
        {
            // Expects [width, height] of the scroll area. A missing result or a side of 80px or
            // less leaves the zoom as it was.
            double[] size = await JSRuntime.InvokeAsync<double[]>("PosterEditor.measureElement", CanvasScrollId);
            if (size != null && size.Length == 2 && size[0] > 80 && size[1] > 80)
            {
                const int pad = 48;
                // Leaves a 48px margin on each axis and takes the tighter ratio. For a 1000×800
                // area and a 1024×1440 canvas: min(952/1024 ≈ 0.93, 752/1440 ≈ 0.52) gives 0.52.
                // The fit is capped at 1.0, while SetZoom allows up to 2.0.
                double fit = Math.Min((size[0] - pad) / CanvasW, (size[1] - pad) / CanvasH);
                ZoomLevel = Math.Max(0.15, Math.Min(1.0, Math.Round(fit, 2)));
            }
        }
        catch
        {
            // 忽略
        }
        // Re-renders even when measuring failed, so the caller's state changes still show.
        StateHasChanged();
    }

    // ===== 第 2 步：编辑表单（动态字段）=====
    private void InitFieldValues(CloudPosterTemplateApi.CloudPosterTemplateDetail detail)
    {
        // All three dictionaries are rebuilt from scratch, so no values carry over from a
        // previously opened template.
        FieldValues.Clear();
        DateValues.Clear();
        OriginalDefaults.Clear();
        foreach (CloudPosterTemplateApi.CloudDynamicField f in detail.DynamicFields)
        {
            OriginalDefaults[f.Key] = f.DefaultValue ?? string.Empty;
            string storeDefault = ResolveStoreDefault(f);
            // A non-empty store value wins over the template default. Otherwise the template
            // default is used, and null becomes an empty string.
            string val = string.IsNullOrEmpty(storeDefault) ? (f.DefaultValue ?? string.Empty) : storeDefault;
            FieldValues[f.Key] = val;
            if (f.FieldType == "date")
            {
                DateValues[f.Key] = TryParseDate(val);
            }
        }
        GroupedFields = detail.DynamicFields
            .GroupBy(f => string.IsNullOrWhiteSpace(f.Group) ? "海报内容" : f.Group)
            .Select(g => new KeyValuePair<string, List<CloudPosterTemplateApi.CloudDynamicField>>(g.Key, g.ToList()))
            .ToList();
        // Runs after the defaults, so for a solar-term template the computed date overrides both
        // the store value and the template value of activity_date.
        ApplyJieqiYearDate();
    }

    private async Task OnFieldChanged(string key, string value)
    {
        // A null value is stored as an empty string, so FieldValues never holds null.
        FieldValues[key] = value ?? string.Empty;
        await PushFieldToCanvasAsync(key);
    }

    private async Task OnFieldDateChanged(string key, DateTime? date)
    {
        DateValues[key] = date;
        // Clearing the picker also blanks the text. A chosen date is written in the yyyy-MM-dd
        // form.
        FieldValues[key] = date.HasValue ? date.Value.ToString("yyyy-MM-dd") : string.Empty;
        await PushFieldToCanvasAsync(key);
    }

    // ===== 节气年份切换（选年份 → 重算该年节气海报的活动日期）=====
    private void OnJieqiYearChange(ChangeEventArgs e)
    {
        // Unparseable or unsupported years are ignored without a message. The push to the canvas
        // is not awaited.
        if (int.TryParse(e.Value?.ToString(), out int year) && SolarTermCalendar.IsSupported(year))
        {
            vJieqiYear = year;
            ApplyJieqiYearDate();
            _ = PushFieldToCanvasAsync("activity_date");
        }
    }

    /// <summary>按 <see cref="vJieqiYear"/> 重算当前节气海报的「活动日期」（年+节气档次日期）。</summary>
    private void ApplyJieqiYearDate()
    {
        if (Detail == null || SelectedTemplate == null)
        {
            return;
        }
        string termCode = JieqiTermCode;
        if (string.IsNullOrEmpty(termCode))
        {
            return;
        }
        SolarTermCalendar.TermDate? td = SolarTermCalendar.GetTermDate(vJieqiYear, termCode);
        if (td == null)
        {
            return;
        }
        string original = OriginalDefaults.TryGetValue("activity_date", out string? od) ? od : string.Empty;
        // Looks at the template's own default rather than the current value, so the format stays
        // stable across repeated year switches.
        bool longFormat = original.Contains('.');   // 模板原默认值含「.」时用长格式，否则用短格式
        string dateText = longFormat ? td.DateTextLong : td.DateText;
        // The value is written only when the template actually defines an activity_date field and
        // the calendar gave non-empty text.
        if (!string.IsNullOrEmpty(dateText) && FieldValues.ContainsKey("activity_date"))
        {
            FieldValues["activity_date"] = dateText;
        }
    }

    /// <summary>把门店商户档案带入默认动态字段值（按字段 Key/名称关键字匹配）。</summary>
    private string ResolveStoreDefault(CloudPosterTemplateApi.CloudDynamicField f)
    {
        // 门店商户信息：简称 EntpNameSimple（无则 EntpName）+ 地址 RegAddress + 联系电话 ContactPersonPhone
        Jalvanor.Erp.Models.Dtos.RegEntpInfoDto? ent = SystemContext.EntpInfo;
        if (ent == null)
        {
            return string.Empty;
        }
        // Key and label are joined and lowercased, then the rules are tried in order. "store_info"
        // is checked first because it also contains "store" and would otherwise get only the store
        // name.
        string label = ((f.Key ?? string.Empty) + "|" + (f.Label ?? string.Empty)).ToLowerInvariant();
        if (label.Contains("store_info") || label.Contains("门店信息"))
        {
            // Prefers the short name and falls back to the full name, using empty when that is
            // null too.
            string headline = string.IsNullOrWhiteSpace(ent.EntpNameSimple) ? ent.EntpName ?? string.Empty : ent.EntpNameSimple!;
            IEnumerable<string> parts = new[] { headline, ent.RegAddress, ent.ContactPersonPhone }
            .Where(s => !string.IsNullOrWhiteSpace(s));
            // Blank parts are dropped, so a missing address or phone leaves no dangling separator.
            return string.Join(" · ", parts);   // 名称 · 地址 · 电话
        }
        if (label.Contains("店名") || label.Contains("门店") || label.Contains("药店")
            || label.Contains("store") || label.Contains("shop") || label.Contains("entp"))
        {
            return string.IsNullOrWhiteSpace(ent.EntpNameSimple) ? ent.EntpName ?? string.Empty : ent.EntpNameSimple!;
        }
        if (label.Contains("地址") || label.Contains("address"))
        {
            return ent.RegAddress ?? string.Empty;
        }
        if (label.Contains("电话") || label.Contains("phone") || label.Contains("tel") || label.Contains("联系"))
        {
            return ent.ContactPersonPhone ?? string.Empty;
        }
        return string.Empty;
    }

    /// <summary>日期字段输入框解析（解析失败保持为空）。</summary>
    private static DateTime? TryParseDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        // DateTime.TryParse uses the current culture, and text that fails to parse yields null.
        return DateTime.TryParse(value, out DateTime dt) ? dt : null;
    }

    private string GetVal(string key) => FieldValues.TryGetValue(key, out string? v) ? v : string.Empty;

    private DateTime? GetDate(string key) => DateValues.TryGetValue(key, out DateTime? d) ? d : null;

    // ===== 促销方案（门店 DB）=====
    /// <summary>拉取本店未过期的促销方案。走门店 DB 查询放后台线程。</summary>
    private async Task LoadPromoPlansAsync()
    {
        // The synchronous DAL query runs on a pool thread. The result keeps plans that are
        // open-ended or end today or later, with enabled plans first and then newer start dates.
        PromoLoading = true;
        try
        {
            (List<PromotionMainDto> list, _) = await Task.Run(() =>
            PromotionDal.GetPromotionMainList(null, null, null, 1, 200));
            DateTime today = DateTime.Today;
            PromoPlans = list.Where(p => p.IsAllDate || p.EndDate >= today)
            .OrderByDescending(p => p.IsExecute).ThenByDescending(p => p.StartDate).ToList();
            PromoLoaded = true;
        }
        catch (Exception ex)
        {
            PromoPlans = new();
            await Message.Error("读取本店促销方案失败：" + ex.Message);
        }
        finally
        {
            PromoLoading = false;
            // Marshalled through InvokeAsync because this method runs fire-and-forget from
            // OnGoEditClick.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>促销类型中文名（用于下拉展示）。</summary>
    private static string PromoTypeLabel(Jalvanor.Erp.Models.Common.Enums.PromotionType type) => type switch
    {
    PromotionType.PromoSingleDirectDown => "单品特价",
    PromotionType.PromoSingleGift => "单品满赠",
    PromotionType.PromoSingleFullCut => "单品满减",
    PromotionType.PromoSingleReplace => "组合促销",
    PromotionType.PromoOrderFullCut => "整单满减",
    PromotionType.PromoOrderFullGift => "整单满赠",
    _ => "促销",
    };

    /// <summary>状态后缀（未开始/未启用）。</summary>
    private static string PromoStatusSuffix(PromotionMainDto p)
    {
        // Start date is checked first, so a future plan that is also disabled shows only "（未开始）".
        if (p.StartDate > DateTime.Today)
        {
            return "（未开始）";
        }
        if (!p.IsExecute)
        {
            return "（未启用）";
        }
        return string.Empty;
    }

    /// <summary>切换选中的促销方案 → 按方案时间 + 实际档位，一键填入可承接促销的动态字段。</summary>
    private async Task OnPromoPlanChange(ChangeEventArgs e)
    {
        vPromoOrderNo = e.Value?.ToString() ?? string.Empty;
        // Coupons are cleared before the lookup, so choosing the empty option disables coupon
        // insertion.
        CurrentCoupons = new();

        PromotionMainDto? plan = SelectedPromo;
        if (plan == null || Detail == null)
        {
            return;
        }

        PromoSlotTexts slots;
        try
        {
            // BuildPromotionSlots makes synchronous detail queries, so it runs on a pool thread.
            slots = await Task.Run(() => BuildPromotionSlots(plan));
        }
        catch (Exception ex)
        {
            await Message.Error("读取促销方案明细失败：" + ex.Message);
            return;
        }
        CurrentCoupons = slots.Coupons;   // 优惠券元素据此生成（见 OnInsertCouponsClick）

        int changed = 0;
        // Each slot tries an exact key first and then label keywords. Slots with no matching field
        // or empty text add 0. Only the first three tiers map to tier1–tier3.
        changed += await ApplyPromoTextAsync(ResolvePromoFieldKey(new[] { "promo_theme" }, new[] { "主题" }), slots.Theme);
        changed += await ApplyPromoTextAsync(ResolvePromoFieldKey(new[] { "promo_main" }, new[] { "主文案", "满减金额" }), slots.Main);
        changed += await ApplyPromoTextAsync(ResolvePromoFieldKey(new[] { "promo_sub" }, new[] { "副题", "副文案" }), slots.Sub);
        for (int i = 0; i < slots.Tiers.Count && i < 3; i++)
        {
            changed += await ApplyPromoTextAsync(ResolvePromoFieldKey(new[] { $"tier{i + 1}" }, new[] { $"档位{i + 1}" }), slots.Tiers[i]);
        }

        // Counts the fields actually written. Zero means the template has none of the slots, or
        // the plan gave no text for them.
        if (changed > 0)
        {
            await Message.Success("已把促销方案「" + plan.PromotionName + "」填入海报，可继续手动调整");
            StateHasChanged();
        }
        else
        {
            await Message.Warning("该模板没有可承接促销文案的字段（主题/主文案/副题/档位），未做修改");
        }
    }

    /// <summary>在当前模板的动态字段中查找承接促销文案的字段 Key（关键字匹配 key 或名称）。</summary>
    private string? ResolvePromoFieldKey(string[] keyProbes, string[] labelProbes)
    {
        // Exact key matches, ignoring case, take priority over label substrings. Within each pass,
        // the first field in template order wins.
        if (Detail == null)
        {
            return null;
        }
        foreach (string probe in keyProbes)
        {
            CloudPosterTemplateApi.CloudDynamicField? f = Detail.DynamicFields.FirstOrDefault(
                k => string.Equals(k.Key, probe, StringComparison.OrdinalIgnoreCase));
            if (f != null)
            {
                return f.Key;
            }
        }
        foreach (string probe in labelProbes)
        {
            CloudPosterTemplateApi.CloudDynamicField? f = Detail.DynamicFields.FirstOrDefault(
                k => (k.Label ?? string.Empty).Contains(probe, StringComparison.OrdinalIgnoreCase));
            if (f != null)
            {
                return f.Key;
            }
        }
        return null;
    }

    private async Task<int> ApplyPromoTextAsync(string? key, string text)
    {
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(text))
        {
            return 0;
        }
        // Guards against a key that exists in the template detail but was never entered into
        // FieldValues.
        if (!FieldValues.ContainsKey(key))
        {
            return 0;
        }
        FieldValues[key] = text;
        await PushFieldToCanvasAsync(key);
        return 1;
    }

    /// <summary>把促销方案转成海报文案位（主题/主文案/副题/档位）与优惠券样式：
    /// 整单满减按档位出立减/折扣券，整单满赠出赠礼券，单品特价出特价券；券最多 3 张。</summary>
    private PromoSlotTexts BuildPromotionSlots(PromotionMainDto plan)
    {
        // Runs inside Task.Run, and each DAL call here blocks that thread.
        List<string> tiers = new();
        List<CouponSpec> coupons = new();
        string main;
        switch (plan.PromotionType)
        {
        case PromotionType.PromoOrderFullCut:
            // Sorted by threshold ascending, so tier1 and the main text describe the lowest
            // threshold.
            List<PromotionOrderDiscountDetailDto> discs = PromotionDal.GetOrderDiscountDetailsByOrderNo(plan.OrderNo)
            .OrderBy(d => d.MinOrderAmount).ToList();
            foreach (PromotionOrderDiscountDetailDto d in discs)
            {
                tiers.Add(BuildTierText(d));
                // DiscountType 2 gives an amount-off coupon; any other value gives a rate coupon
                // from DiscountRate / 10. For example, threshold 300 with amount 50 yields "¥50"
                // and "满300可用", and rate 85 yields "8.5折".
                coupons.Add(d.DiscountType == 2
                ? new CouponSpec($"¥{d.DiscountAmount:0.#}", $"满{d.MinOrderAmount:0.#}可用")
                : new CouponSpec($"{d.DiscountRate / 10m:0.#}折", $"满{d.MinOrderAmount:0.#}享"));
            }
            main = tiers.Count > 0 ? tiers[0] : "整单满减";
            break;
        case PromotionType.PromoOrderFullGift:
            List<PromotionOrderGiftDetailDto> gifts = PromotionDal.GetOrderGiftDetailsByOrderNo(plan.OrderNo)
            .OrderBy(g => g.MinOrderAmount).ToList();
            // The main text names the lowest gift threshold. Without gift rows it falls back to a
            // generic line.
            main = gifts.Count > 0 ? $"满{gifts[0].MinOrderAmount:0.##}有赠礼" : "满额有礼";
            foreach (PromotionOrderGiftDetailDto g in gifts)
            {
                // 每档一行：满多少赠礼
                tiers.Add($"满{g.MinOrderAmount:0.##}赠好礼");
                coupons.Add(new CouponSpec("赠礼", $"满{g.MinOrderAmount:0.#}即赠"));
            }
            break;
        case PromotionType.PromoSingleDirectDown:
            // Only the number of special-price rows is used. One "特价" coupon is produced when
            // there is at least one.
            int specialCount = PromotionDal.GetSpecialPriceDetailsByOrderNo(plan.OrderNo).Count;
            main = specialCount > 0 ? $"{specialCount}款特价" : "特价直降";
            if (specialCount > 0)
            {
                coupons.Add(new CouponSpec("特价", $"精选{specialCount}款"));
            }
            break;
        case PromotionType.PromoSingleFullCut:
            main = "单品满减";
            break;
        case PromotionType.PromoSingleGift:
            main = "满赠好礼";
            break;
        case PromotionType.PromoSingleReplace:
            main = "组合优惠";
            break;
        default:
            main = string.Empty;
            break;
        }

        // 副题：活动时间（长期方案写「长期有效」）
        string sub = plan.IsAllDate ? "长期有效" : $"{plan.StartDate:M.d}—{plan.EndDate:M.d}";
        // Coupons are capped at three here. Tiers are not capped, but OnPromoPlanChange uses at
        // most three of them.
        return new PromoSlotTexts(plan.PromotionName ?? string.Empty, main, sub, tiers, coupons.Take(3).ToList());
    }

    /// <summary>单条档位文案：整单满减「满300减100」/「满200打8.5折」。</summary>
    private static string BuildTierText(PromotionOrderDiscountDetailDto d)
    {
        // Amount tiers use "0.##" for both numbers. For example, 300 and 100 give "满300减100", and
        // rate 85 at threshold 200 gives "满200打8.5折".
        if (d.DiscountType == 2)
        {
            return $"满{d.MinOrderAmount:0.##}减{d.DiscountAmount:0.##}";
        }
        return $"满{d.MinOrderAmount:0.##}打{d.DiscountRate / 10m:0.#}折";
    }

    /// <summary>插入一组优惠券元素（按当前选中方案的档位 <see cref="CurrentCoupons"/>，每档一张券，
    /// 标题为 <see cref="CouponHeadline"/>）。方案无可用档位时按钮禁用（见 <see cref="CanInsertCoupons"/>）；
    /// 一张海报可插入多组。</summary>
    private async Task OnInsertCouponsClick()
    {
        // Repeats the button's enabled conditions, so a stale click does nothing.
        if (!CanvasReady || CurrentCoupons.Count == 0)
        {
            return;
        }
        try
        {
            // Lowercase big/small property names are the shape sent to insertCoupons.
            string couponsJson = JsonSerializer.Serialize(
                CurrentCoupons.Select(c => new { big = c.Big, small = c.Small }));
            string? r = await JSRuntime.InvokeAsync<string>(
                "PosterPromoElements.insertCoupons", couponsJson, CouponHeadline);
            // A null or empty return is treated as "canvas not ready". Any other value counts as
            // success and refreshes the badge count.
            if (!string.IsNullOrEmpty(r))
            {
                await RefreshCouponGroupCountAsync();
                await Message.Success("已插入优惠券组（新组已选中高亮），可整组拖拽、双击改字；选中某组后点「移除」即删该组");
            }
            else
            {
                await Message.Warning("画布尚未就绪，请稍后重试");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("插入优惠券元素失败：" + ex.Message);
        }
    }

    /// <summary>移除当前选中那一组优惠券元素（只移除那一组，不误伤底板/其它券），须先点选任意一张券。</summary>
    private async Task OnRemoveCouponsClick()
    {
        // Without a selected coupon group the call is a no-op, so a removal can never target all
        // coupons on the canvas.
        string? tag = SelectedCouponGroupTag;
        if (!CanvasInitialized || tag == null)
        {
            return;
        }
        try
        {
            // The returned number is ignored, and the badge count is re-read from JS instead.
            await JSRuntime.InvokeAsync<int>("PosterPromoElements.removeCouponGroup", tag);
            await RefreshCouponGroupCountAsync();
        }
        catch
        {
            // 忽略
        }
    }
    /// <summary>
    /// Reports zero when no canvas exists. A failed JS call leaves the previous count in place.
    /// </summary>
    private async Task RefreshCouponGroupCountAsync()
    {
        if (!CanvasInitialized)
        {
            CouponGroupCount = 0;
            return;
        }
        try
        {
            int c = await JSRuntime.InvokeAsync<int>("PosterPromoElements.getGroupCount");
            CouponGroupCount = c;
        }
        catch
        {
            // 忽略
        }
    }

    // ===== 导出 =====
    /// <summary>按勾选收集导出尺寸（模板原始尺寸 + 预设尺寸）。</summary>
    private List<PosterSizePreset> CollectSizes()
    {
        // Sizes are added in the fixed order native, A4, square, moments. The native size uses the
        // current canvas dimensions.
        List<PosterSizePreset> sizes = new();
        if (SizeNative)
        {
            sizes.Add(new PosterSizePreset("native", "原始尺寸", CanvasW, CanvasH));
        }
        if (SizeA4)
        {
            sizes.Add(PosterSizePresets.A4);
        }
        if (SizeSquare)
        {
            sizes.Add(PosterSizePresets.Square);
        }
        if (SizeMoments)
        {
            sizes.Add(PosterSizePresets.Moments);
        }
        return sizes;
    }

    /// <summary>合规兜底：取当前画布 JSON → 扫描文字 → 命中违禁词则拒绝出图；否则返回可用的快照 JSON。</summary>
    private async Task<string?> GetCompliantEditedJsonAsync()
    {
        // A single snapshot is both scanned and rendered, so the exported image contains exactly
        // the text that was checked.
        string editedJson = await JSRuntime.InvokeAsync<string>("PosterEditor.toJSON");
        if (string.IsNullOrWhiteSpace(editedJson))
        {
            await Message.Error("画布尚未就绪，请稍后重试。");
            return null;
        }
        List<ComplianceHit> hits = ScanCanvasTexts(editedJson);
        if (hits.Count > 0)
        {
            // Lists each hit with its term, category and reason, joined by "；".
            string detail = string.Join("；", hits.Select(h => $"「{h.Term.Term}」({h.Term.Category}·{h.Term.Reason})"));
            await Message.Error("检测到违禁词，已阻断出图：" + detail + "。请修改海报文字后重试。");
            return null;
        }
        return editedJson;
    }

    /// <summary>从画布 JSON 抽取文字（textbox/text/i-text 的 text），交 <see cref="PosterComplianceService.Scan"/> 扫描。</summary>
    private List<ComplianceHit> ScanCanvasTexts(string templateJson)
    {
        List<ComplianceScanInput> inputs = new();
        try
        {
            using JsonDocument doc = JsonDocument.Parse(templateJson);
            // Reads only the root "objects" array. A missing array yields no inputs, and the scan
            // then returns no hits.
            if (doc.RootElement.TryGetProperty("objects", out JsonElement objects))
            {
                CollectTemplateTexts(objects, inputs);
            }
        }
        catch
        {
            return new List<ComplianceHit>();   // 解析失败不阻断出图
        }
        return Compliance.Scan(inputs).ToList();
    }

    /// <summary>
    /// Recursive walk. Elements that are not arrays, and array items that are not objects, are
    /// skipped.
    /// </summary>
    private static void CollectTemplateTexts(JsonElement array, List<ComplianceScanInput> inputs)
    {
        if (array.ValueKind != JsonValueKind.Array)
        {
            return;
        }
        foreach (JsonElement obj in array.EnumerateArray())
        {
            if (obj.ValueKind != JsonValueKind.Object)
            {
                continue;
            }
            string? type = obj.TryGetProperty("type", out JsonElement t) ? t.GetString() : null;
            if (type == "textbox" || type == "text" || type == "i-text")
            {
                if (obj.TryGetProperty("text", out JsonElement txt) && txt.ValueKind == JsonValueKind.String)
                {
                    string? text = txt.GetString();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        inputs.Add(new ComplianceScanInput(text, "海报文字"));
                    }
                }
            }
            // Recurses into any object that has an "objects" property, whatever its type, so
            // grouped text is scanned too.
            if (obj.TryGetProperty("objects", out JsonElement children))
            {
                CollectTemplateTexts(children, inputs);   // Group/ActiveSelection 子对象
            }
        }
    }

    /// <summary>预览：按模板原始尺寸把当前画布渲染成 PNG 并弹层展示。</summary>
    private async Task OnPreviewClick()
    {
        if (Detail == null || !CanvasReady || Generating)
        {
            return;
        }
        // The flag is set and a render forced before any await, so the buttons are disabled while
        // the snapshot and render run.
        Generating = true;
        StateHasChanged();
        try
        {
            string? editedJson = await GetCompliantEditedJsonAsync();
            if (editedJson == null)
            {
                return;
            }
            // The preview always renders at the template's native size, whatever export sizes are
            // checked.
            byte[] bytes = await RenderService.RenderSinglePngAsync(editedJson, EmptyRenderValues, CanvasW, CanvasH);
            PreviewDataUrl = "data:image/png;base64," + Convert.ToBase64String(bytes);
            ShowPreviewModal = true;
        }
        catch (PosterComplianceException pc)
        {
            await Message.Error(pc.Message);
        }
        catch (Exception ex)
        {
            await Message.Error("预览失败：" + ex.Message);
        }
        finally
        {
            Generating = false;
        }
    }

    private void OnClosePreviewClick()
    {
        ShowPreviewModal = false;
    }

    /// <summary>导出：单尺寸出单张 PNG，多尺寸出 ZIP。</summary>
    private async Task OnExportClick()
    {
        if (Detail == null || !CanvasReady || Generating)
        {
            return;
        }
        // Checked before Generating is set, so an empty selection only warns and never toggles the
        // busy state.
        List<PosterSizePreset> sizes = CollectSizes();
        if (sizes.Count == 0)
        {
            await Message.Warning("请在右侧「导出尺寸」中至少勾选一个尺寸");
            return;
        }
        Generating = true;
        StateHasChanged();
        try
        {
            string? editedJson = await GetCompliantEditedJsonAsync();
            if (editedJson == null)
            {
                return;
            }
            // The base name is used as the file name for both the PNG and ZIP outputs.
            string baseName = string.IsNullOrWhiteSpace(Detail.Name) ? "海报" : Detail.Name;

            if (sizes.Count == 1)
            {
                PosterSizePreset size = sizes[0];
                // Passes the source canvas size plus the target size, so the renderer scales the
                // native layout. For example, "name_原始尺寸.png" is produced for the native size.
                byte[] bytes = await RenderService.RenderSinglePngAsync(editedJson, EmptyRenderValues, CanvasW, CanvasH, size.Width, size.Height);
                await DownloadAsync($"{baseName}_{size.Label}.png", bytes, "image/png");
            }
            else
            {
                // Two or more sizes are packed into a single ZIP, rendered from the same snapshot.
                byte[] zipBytes = await RenderService.RenderMultiSizeZipAsync(editedJson, EmptyRenderValues, baseName, CanvasW, CanvasH, sizes);
                await DownloadAsync($"{baseName}.zip", zipBytes, "application/zip");
            }
            await Message.Success("出图完成，已开始下载");
        }
        catch (PosterComplianceException pc)
        {
            await Message.Error(pc.Message);
        }
        catch (Exception ex)
        {
            await Message.Error("出图失败：" + ex.Message);
        }
        finally
        {
            Generating = false;
        }
    }

    /// <summary>把字节以 Base64 交给浏览器保存为下载文件。</summary>
    private async Task DownloadAsync(string fileName, byte[] bytes, string mime)
    {
        // The whole file travels through JS interop as one base64 string.
        string base64 = Convert.ToBase64String(bytes);
        await JSRuntime.InvokeVoidAsync("PosterDownload.saveBase64", fileName, base64, mime);
    }

    // ===== 释放 =====
    public async ValueTask DisposeAsync()
    {
        // The JS canvas is torn down while the .NET reference is still valid, and the reference is
        // released afterwards.
        await DisposeCanvasAsync();
        DotNetRef?.Dispose();
        DotNetRef = null;
    }
}
