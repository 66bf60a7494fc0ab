/*
 * A drawer for picking goods: it runs paged searches on the goods table through GoodsBaseinfoDal,
 * with a keyword, a category and a page size, and shows the results. OpenAsync, the category
 * clicks, search, page size changes and page changes all update the shared keyword, category and
 * pager fields and then call LoadData. When a row is picked, Continuous mode raises OnGoodsAdded
 * and leaves the drawer open. Single mode raises OnGoodsSelected and closes the drawer.
 * ChineseHerbOnly narrows both the category choices and the query to Chinese medicine goods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public partial class GoodsDrawerSelect
    {
        /// <summary>
        /// Decides what OnAddGoodsClick does with a picked row: Continuous keeps the drawer open
        /// for more picks, and Single hands back one item and closes.
        /// </summary>
        public enum PickMode
        {
            Continuous = 0,
            Single = 1,
        }

        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private AppMessageService Message { get; set; }
        [Inject]
        private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }

        [Parameter]
        public string Title { get; set; } = "选择商品";

        [Parameter]
        public PickMode Mode { get; set; } = PickMode.Continuous;

        [Parameter]
        public HashSet<string> AddedGoodCodes { get; set; } = new();

        [Parameter]
        public EventCallback<GoodsBaseinfoDto> OnGoodsAdded { get; set; }

        [Parameter]
        public EventCallback<GoodsBaseinfoDto> OnGoodsSelected { get; set; }

        [Parameter]
        public bool ChineseHerbOnly { get; set; }

        private bool visible;
        private bool loading;
        private string vKeyword = "";
        /// <summary>
        /// Holds a CategoryItem Value: "All" is handled specially by LoadData, and any other value
        /// is parsed as a GoodsType name.
        /// </summary>
        private string vGoodType = "All";
        private List<GoodsBaseinfoDto> tableData = new();
        /// <summary>
        /// LoadData passes this same object as the query's PagerInfo and writes TotalCount back
        /// into it, so paging state and query stay in step.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = 20, TotalCount = 0 };

        record CategoryItem(string Value, string Label, string Icon);

        private static readonly List<CategoryItem> AllCategoryList = new()
        {
            new("All", "全部", "📦"),
            new("XiYao", "西药", "💊"),
            new("ZhongChengYao", "中成药", "🌿"),
            new("ZhongYaoYinPian", "中药饮片", "🌱"),
            new("ZhongCaoYao", "中草药", "🍃"),
            new("YiLiaoQiXie", "医疗器械", "🏥"),
            new("BaoJianPin", "保健品", "💪"),
            new("ShiPin", "食品", "🍎"),
            new("HuaZhuangPin", "化妆品", "💄"),
            new("YiLiaoFuWu", "医疗服务", "🩺"),
            new("XiaoDuYongPin", "消毒用品", "🧴"),
            new("QiTa", "其他", "📋"),
        };

        private static readonly List<CategoryItem> ChineseHerbCategoryList = new()
        {
            new("All", "全部中药", "🌾"),
            new("ZhongChengYao", "中成药", "🌿"),
            new("ZhongYaoYinPian", "中药饮片", "🌱"),
            new("ZhongCaoYao", "中草药", "🍃"),
        };

        /// <summary>
        /// Chosen again on each read, so changing ChineseHerbOnly switches the category list with
        /// no extra step.
        /// </summary>
        private List<CategoryItem> categoryList => ChineseHerbOnly ? ChineseHerbCategoryList : AllCategoryList;

        /// <param name="initialKeyword">面板打开后预填充的搜索关键词（如扫码后的商品编码）</param>
        public async Task OpenAsync(string? initialKeyword = null)
        {
            visible = true;
            vKeyword = initialKeyword ?? "";
            // In herb mode the drawer opens on ZhongYaoYinPian rather than the "All" category.
            vGoodType = ChineseHerbOnly ? "ZhongYaoYinPian" : "All";
            // A new pager on each open, so a page or page size from a previous session is not
            // reused.
            vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20, TotalCount = 0 };
            await LoadData();
        }

        private async Task OnCategoryClick(string value)
        {
            vGoodType = value;
            // Back to page 1, since the old page index may not exist under the new filter.
            vPagerInfo.PageIndex = 1;
            await LoadData();
        }

        private async Task SearchData()
        {
            vPagerInfo.PageIndex = 1;
            await LoadData();
        }

        private async Task LoadData()
        {
            loading = true;
            // Re-renders before the await so the loading state shows during the query.
            StateHasChanged();
            try
            {
                var param = ModelCreator.Create<GetGoodsBaseinfoListParam>();
                param.Keyword = vKeyword;
                param.PagerInfo = vPagerInfo;

                // "All" does not map to a GoodsType, so it sets a flag instead: the herb-only flag
                // in herb mode, otherwise the all-categories flag.
                if (vGoodType == "All")
                {
                    if (ChineseHerbOnly)
                    {
                        // 中药处方单的"所有的药"必须限定为中药商品
                        param.ChineseHerbOnly = true;
                    }
                    else
                    {
                        param.IsAllGoodsCategory = true;
                    }
                }
                else if (Enum.TryParse(vGoodType, out GoodsType goodsType))
                {
                    param.GoodType = goodsType;
                }

                // The DAL call is synchronous, so it runs on the thread pool to keep the UI
                // responsive.
                var result = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoListNoImage(param));
                // With a null result, the previous rows and TotalCount stay on screen.
                if (result != null)
                {
                    tableData = result.Values ?? new List<GoodsBaseinfoDto>();
                    vPagerInfo.TotalCount = (int)result.TotalCount;
                }
            }
            catch (Exception ex)
            {
                // The error is shown as a message; tableData keeps its earlier rows.
                await Message.Error("加载失败: " + ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the loading state is always cleared.
                loading = false;
                StateHasChanged();
            }
        }

        private async Task OnAddGoodsClick(GoodsBaseinfoDto goods)
        {
            if (Mode == PickMode.Single)
            {
                await OnGoodsSelected.InvokeAsync(goods);
                visible = false;
                StateHasChanged();
            }
            else
            {
                // The drawer stays open so that more goods can be added one after another.
                await OnGoodsAdded.InvokeAsync(goods);
                await Message.Success($"已添加: {goods.GoodName}");
                StateHasChanged();
            }
        }

        private async Task OnPageSizeChanged(int value)
        {
            vPagerInfo.PageSize = value;
            // A new page size changes TotalPages, so paging restarts at 1.
            vPagerInfo.PageIndex = 1;
            await LoadData();
        }

        // ==== 自定义分页逻辑 ====
        private int TotalPages => vPagerInfo.PageSize > 0
            ? Math.Max(1, (int)Math.Ceiling((double)vPagerInfo.TotalCount / vPagerInfo.PageSize))
            : 1;

        private async Task ChangePageAsync(int page)
        {
            // Example: TotalCount 45 with PageSize 20 gives TotalPages 3, so a request for page 5
            // clamps to 3. A query runs only if the page actually changes.
            var newPage = Math.Clamp(page, 1, TotalPages);
            if (newPage != vPagerInfo.PageIndex)
            {
                vPagerInfo.PageIndex = newPage;
                await LoadData();
            }
        }

        /// <summary>
        /// 生成可见页码列表（null表示省略号）
        /// </summary>
        private IEnumerable<int?> GetVisiblePages()
        {
            // Seven pages or fewer are all listed, with no ellipsis.
            if (TotalPages <= 7)
            {
                return Enumerable.Range(1, TotalPages).Select(x => (int?)x);
            }

            var current = Math.Clamp(vPagerInfo.PageIndex, 1, TotalPages);
            var pages = new List<int?>();

            // 始终显示首页
            pages.Add(1);

            // 计算中间窗口
            int windowStart, windowEnd;
            // The three-page middle window is pinned near either end. With 10 pages, current 2
            // gives 1,2,3,4,…,10; current 5 gives 1,…,4,5,6,…,10; current 9 gives 1,…,7,8,9,10.
            if (current <= 3)
            {
                windowStart = 2;
                windowEnd = 4;
            }
            else if (current >= TotalPages - 2)
            {
                windowStart = TotalPages - 3;
                windowEnd = TotalPages - 1;
            }
            else
            {
                windowStart = current - 1;
                windowEnd = current + 1;
            }

            // An ellipsis is added only when the window leaves a gap after page 1.
            if (windowStart > 2)
                pages.Add(null);

            for (int p = windowStart; p <= windowEnd; p++)
                pages.Add(p);

            // An ellipsis is added only when pages are skipped before the last page.
            if (windowEnd < TotalPages - 1)
                pages.Add(null);

            // 始终显示末页
            pages.Add(TotalPages);

            return pages;
        }
    }
}
