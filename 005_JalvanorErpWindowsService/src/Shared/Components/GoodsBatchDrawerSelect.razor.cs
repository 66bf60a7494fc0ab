/*
 * A Blazor drawer for picking goods batches: it loads one page of batches from GoodsBatchDal, then
 * narrows that page in memory with expiry and stock chips. OpenAsync resets the keyword, category
 * and paging, then loads. Category clicks, search and page changes set the page index and reload
 * through LoadData, which stores the page in rawData and rebuilds tableData through
 * ApplyClientFilters. Picking a row in Single mode invokes OnBatchSelected and closes the drawer;
 * in Continuous mode it invokes OnBatchAdded and stays open. Pager helpers derive the page count
 * and a compact page list with null gaps.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 商品批次抽屉选择，支持连续添加与单选
/// 使用方式：_dlps.OpenAsync();
///           OnBatchSelected="OnBatchSelected"（单选回调）
/// </summary>
public partial class GoodsBatchDrawerSelect : ComponentBase
{
    #region Injections
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    [Inject]
    private AppMessageService Message { get; set; }

    [Inject]
    private GoodsBatchDal GoodsBatchDal { get; set; }
    #endregion

    #region Fields
    private bool visible = false;
    private string vKeyword = "";
    /// <summary>
    /// Holds a categoryList Value. "All" means LoadData sends no type filter.
    /// </summary>
    private string vGoodType = "All";
    private string vExpiryFilter = "";  // "" | "3m" | "6m" | "expired"
    private string vStockFilter = "";   // "" | "zero" | "negative"
    private bool loading = false;

    // 数据
    private List<GoodsBatchDto> rawData = new();
    /// <summary>
    /// What the table shows: rawData after the expiry and stock chips. The chips only narrow the
    /// current page, so TotalCount still counts the server result.
    /// </summary>
    private List<GoodsBatchDto> tableData = new();
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = 20, TotalCount = 0 };

    // 商品类型 — 静态缓存, 只定义一次（含中文名称）
    record CategoryItem(string Value, string Label, string Icon);
    /// <summary>
    /// Every Value except "All" must match a GoodsType member name, or LoadData's TryParse fails
    /// and the query runs without a type filter.
    /// </summary>
    private static readonly List<CategoryItem> categoryList = new()
    {
        new("All",              "全部",   "📦"),
        new("XiYao",            "西药",   "💊"),
        new("ZhongChengYao",    "中成药", "🌿"),
        new("ZhongYaoYinPian",  "中药饮片","🌱"),
        new("ZhongCaoYao",      "中草药", "🍃"),
        new("YiLiaoQiXie",      "医疗器械","🏥"),
        new("BaoJianPin",       "保健品", "💪"),
        new("ShiPin",           "食品",   "🍎"),
        new("HuaZhuangPin",     "化妆品", "💄"),
        new("YiLiaoFuWu",       "医疗服务","🩺"),
        new("XiaoDuYongPin",   "消毒用品","🧴"),
        new("QiTa",             "其他",   "📋"),
    };
    #endregion

    #region Parameters
    /// <summary>
    /// 模式：Continuous=连续批量添加（对话框场景）；Single=单选后关闭（入库单场景, 默认）
    /// </summary>
    [Parameter]
    public PickMode Mode { get; set; } = PickMode.Single;

    /// <summary>模式枚举（连续添加 / 单选）</summary>
    public enum PickMode
    {
        Continuous = 0,
        Single = 1
    }

    /// <summary>抽屉标题</summary>
    [Parameter]
    public string Title { get; set; } = "选择批次";

    /// <summary>
    /// 已添加的批次键集合。批次键 = 商品编码 + 批号 + 拆零。
    /// 由调用方维护此集合，组件只负责状态展示。
    /// </summary>
    [Parameter]
    public HashSet<string> AddedBatchKeys { get; set; } = new();

    /// <summary>仅显示有库存（StockQuantity &gt; 0）的批次（默认 true）</summary>
    [Parameter]
    public bool OnlyWithStock { get; set; } = true;

    /// <summary>添加批次回调（连续多选模式），数据库操作由调用方处理</summary>
    [Parameter]
    public EventCallback<GoodsBatchDto> OnBatchAdded { get; set; }

    /// <summary>选择后回调（单选模式）</summary>
    [Parameter]
    public EventCallback<GoodsBatchDto> OnBatchSelected { get; set; }

    /// <summary>批次键（全局唯一）</summary>
    public static string BuildBatchKey(string goodCode, string batchNo, bool isChaiLing)
        => $"{goodCode}|{batchNo}|{(isChaiLing ? 1 : 0)}".ToUpperInvariant();
    #endregion

    #region Filter Chips
    private void SetExpiryFilter(string v)
    {
        // Clicking the chip that is already active clears it back to "" (no filter).
        vExpiryFilter = vExpiryFilter == v ? "" : v; // 点击已选中的则取消
        ApplyClientFilters();
    }

    private void SetStockFilter(string v)
    {
        vStockFilter = vStockFilter == v ? "" : v;
        ApplyClientFilters();
    }

    private void ApplyClientFilters()
    {
        // Filtering always restarts from rawData, so switching chips never stacks on an earlier
        // result. Example: with "3m", a batch expiring today (0 days) or in 89 days is kept and
        // one in 90 days is dropped; "expired" keeps only dates before today.
        IEnumerable<GoodsBatchDto> list = rawData;

        // 效期筛选
        if (vExpiryFilter == "3m")
            list = list.Where(x => (x.UsefulDate - DateTime.Today).TotalDays >= 0 && (x.UsefulDate - DateTime.Today).TotalDays < 90);
        else if (vExpiryFilter == "6m")
            list = list.Where(x => (x.UsefulDate - DateTime.Today).TotalDays >= 0 && (x.UsefulDate - DateTime.Today).TotalDays < 180);
        else if (vExpiryFilter == "expired")
            list = list.Where(x => x.UsefulDate < DateTime.Today);

        // 库存筛选
        if (vStockFilter == "zero")
            list = list.Where(x => x.StockQuantity == 0);
        else if (vStockFilter == "negative")
            list = list.Where(x => x.StockQuantity < 0);

        // Materialized so the lazy Where chain is evaluated once, not on every render.
        tableData = list.ToList();
        StateHasChanged();
    }
    #endregion

    #region Lifecycle
    public async Task OpenAsync()
    {
        // The stock and expiry chips are not reset here, so they still apply to the new data.
        visible = true;
        // 每次打开重置关键字、类型与分页
        vKeyword = "";
        vGoodType = "All";
        vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20, TotalCount = 0 };
        await LoadData();
    }
    #endregion

    #region Toolbar Handlers
    private async Task OnCategoryClick(string value)
    {
        vGoodType = value;
        // A new category changes the result set, so the old page index may be out of range. Paging
        // restarts at 1.
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private async Task SearchData()
    {
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }
    #endregion

    #region Data Loading
    private async Task LoadData()
    {
        loading = true;
        StateHasChanged();

        try
        {
            var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
            param.Keyword = vKeyword;
            param.PagerInfo = vPagerInfo;

            // Unknown names fall through silently and leave GoodType unset.
            if (vGoodType != "All" && Enum.TryParse<GoodsType>(vGoodType, out var goodType))
            {
                param.GoodType = goodType;
            }


            // The synchronous DAL call runs on a thread-pool thread so the UI can render the
            // loading state meanwhile.
            var result = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));

            // On a null result, the previous rawData, TotalCount and table are kept unchanged.
            if (result != null)
            {
                rawData = result.Values ?? new();
                vPagerInfo.TotalCount = result.TotalCount;
                ApplyClientFilters(); // 客户端过滤库存/效期
            }
        }
        catch (Exception ex)
        {
            // Failures are only reported; the finally block still clears loading.
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            loading = false;
            StateHasChanged();
        }
    }
    #endregion

    #region 添加批次（连续添加）
    private async Task OnAddBatchClick(GoodsBatchDto batch)
    {
        // 单选模式：选择即关闭抽屉 + 回调
        if (Mode == PickMode.Single)
        {
            // The caller's callback finishes before the drawer closes.
            await OnBatchSelected.InvokeAsync(batch);
            visible = false;
            StateHasChanged();
            return;
        }

        // 连续多选模式（对话框场景）
        await OnBatchAdded.InvokeAsync(batch);
        // In this mode the drawer stays open so several batches can be added in a row.
        await Message.Success($"已添加: {batch.GoodName} / {batch.BatchNo}");
        StateHasChanged();
    }
    #endregion

    #region Pagination
    private async Task OnPageSizeChanged(int value)
    {
        vPagerInfo.PageSize = value;
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    private int TotalPages
    {
        get
        {
            // Example: TotalCount 45 with PageSize 20 gives ceiling(2.25) = 3 pages. TotalCount 0
            // still gives 1 page, so page 1 is always valid.
            if (vPagerInfo.PageSize > 0)
                return Math.Max(1, (int)Math.Ceiling((double)vPagerInfo.TotalCount / vPagerInfo.PageSize));
            return 1;
        }
    }

    private async Task ChangePageAsync(int page)
    {
        // Out-of-range requests snap to the first or last page. Asking for the current page skips
        // the reload.
        int target = Math.Clamp(page, 1, TotalPages);
        if (target == vPagerInfo.PageIndex)
            return;

        vPagerInfo.PageIndex = target;
        await LoadData();
    }

    /// <summary>
    /// Returns page numbers with null as an ellipsis gap. Example with 10 pages: current 5 gives 1,
    /// null, 4, 5, 6, null, 10; current 2 gives 1, 2, 3, 4, null, 10; current 9 gives 1, null, 7,
    /// 8, 9, 10.
    /// </summary>
    private IEnumerable<int?> GetVisiblePages()
    {
        if (TotalPages <= 7)
            return Enumerable.Range(1, TotalPages).Select(x => (int?)x);

        int current = Math.Clamp(vPagerInfo.PageIndex, 1, TotalPages);
        var pages = new List<int?> { 1 };
        int start, end;

        if (current <= 3)
        {
            start = 2; end = 4;
        }
        else if (current >= TotalPages - 2)
        {
            start = TotalPages - 3; end = TotalPages - 1;
        }
        else
        {
            start = current - 1; end = current + 1;
        }

        // A gap is added only when pages are actually skipped between 1 and start. The same holds
        // for the gap after end.
        if (start > 2)
            pages.Add(null);

        for (int p = start; p <= end; p++)
            pages.Add(p);

        if (end < TotalPages - 1)
            pages.Add(null);

        pages.Add(TotalPages);
        return pages;
    }
    #endregion
}
