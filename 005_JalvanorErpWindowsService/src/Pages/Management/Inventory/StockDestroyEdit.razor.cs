/*
 * Runs a Blazor page that creates, edits or shows an inventory destruction order: a header
 * (StockDestroyMainDto) plus detail rows (StockDestroyListDto), one row per goods batch with its
 * traceability codes (TradeMoncodeEntity). On startup the query string is parsed first. The page
 * then either loads an existing order by OrderNo or builds a fresh header, and when fromWarning is
 * present it pre-fills rows from the warning list. Rows are added through a paged batch picker,
 * where each batch can be opened in a code panel to choose codes; those choices stay in
 * BatchCodeSelection until ConfirmAddBatches turns the picked batches into rows. Quantity edits
 * are capped at stock and re-priced, and SaveAsync validates, stamps tenant data, then stores a
 * draft or saves with an audit status before returning to the list page.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    /// <summary>
    /// 销毁单编辑
    /// </summary>
    [Route("/management/inventory/destroy/edit")]
    [Route("/management/inventory/destroy/edit/{OrderNo}")]
    public partial class StockDestroyEdit
    {
        /// <summary>
        /// Route value from the second route template; its presence alone switches the page into
        /// edit mode through IsEdit.
        /// </summary>
        [Parameter] public string OrderNo { get; set; }

        /// <summary>
        /// Header being edited; replaced wholesale by LoadOrder or by the new-order initializer, so
        /// other code must not hold on to an earlier instance.
        /// </summary>
        private StockDestroyMainDto OrdMain = new();
        /// <summary>
        /// Detail rows; duplicates by GoodCode, BatchNo and IsChaiLing are kept out by
        /// ConfirmAddBatches, and TotalAmount sums this list.
        /// </summary>
        private List<StockDestroyListDto> OrdList = new();
        private bool IsEdit => !string.IsNullOrEmpty(OrderNo);
        /// <summary>
        /// Set only from the query string (readonly=1); GetPageTitle checks it before IsEdit.
        /// </summary>
        private bool IsReadonly;
        /// <summary>
        /// Re-entry guard for SaveAsync, so a second click during an await is ignored.
        /// </summary>
        private bool Saving;

        private DateTime? vOrderTime;

        #region 批次选择弹窗

        /// <summary>
        /// Picker filter inputs; each reload trims them and sends them as the server-side query.
        /// </summary>
        private bool BatchPickerVisible;
        private string vPickerKeyword = "";
        private string vPickerBatchNo = "";
        private string vPickerFactory = "";
        // 过期筛选：all / expired / near
        private string vPickerExpireFilter = "all";
        // 分页器
        private PagerInfo vPickerPagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 };
        // 批次列表加载中
        private bool PickerLoading;
        /// <summary>
        /// Current page of batches after the client-side expiry filter; PickerSelected holds
        /// batches confirmed in the code panel and survives page changes until the picker is
        /// reopened.
        /// </summary>
        private List<GoodsBatchDto> PickerBatches = new();
        private List<GoodsBatchDto> PickerSelected = new();
        
        // 批次追溯码选择: 批次Key → 选中的追溯码列表（添加时带入明细 MonCodeList）
        private Dictionary<string, List<TradeMoncodeEntity>> BatchCodeSelection = new();
        /// <summary>
        /// Re-entry guard for ConfirmAddBatches, which awaits code loading inside its loop.
        /// </summary>
        private bool ConfirmAdding;
        // 关联面板中的可销毁码及勾选状态
        private List<DestroyCodeItem> CodePanelCodes = new();
        /// <summary>
        /// Scan box text; it is cleared on every Enter, open and close so a scanner never appends
        /// to a previous code.
        /// </summary>
        private string vPanelScanCode = "";
        private string PanelScanMsg;
        private string PanelScanClass = "";
        /// <summary>
        /// Component reference used to move focus back to the scan box after each scan.
        /// </summary>
        private Input<string> PanelScanInputRef;
        private bool CodePanelLoading;
        /// <summary>
        /// Drives the "N/M" counter shown after a successful scan.
        /// </summary>
        private int PanelCheckedCount => CodePanelCodes.Count(c => c.Checked);
        /// <summary>
        /// Rounded share of checked codes, guarded so an empty list gives 0 instead of dividing by
        /// zero; for example 2 of 3 checked gives 66.67, which rounds to 67.
        /// </summary>
        private int PanelPercent => CodePanelCodes.Count == 0 ? 0 : (int)Math.Round(PanelCheckedCount * 100.0 / CodePanelCodes.Count);
        /// <summary>
        /// Batch whose codes are open in the panel; null means the panel is closed, which also
        /// shrinks the drawer width.
        /// </summary>
        private GoodsBatchDto CodePanelBatch;
        /// <summary>
        /// Derived from CodePanelBatch, so it must be read before CloseCodePanel clears that batch.
        /// </summary>
        private string CodePanelBatchKey => CodePanelBatch == null ? "" : BuildBatchKey(CodePanelBatch.GoodCode, CodePanelBatch.BatchNo, CodePanelBatch.IsChaiLing);
        // 关联追溯码浮层宽度：有批次在关联时扩到 1520
        private int PickerDrawerWidth => CodePanelBatch == null ? 1080 : 1520;
        
        // 过期筛选选项（近效期 = 0~90 天）
        private readonly (string Val, string Label, string Color)[] ExpireFilterOptions = new[]
        {
            ("all",     "全部",     "#1890ff"),
            ("expired", "已过期",   "#ff4d4f"),
            ("near",    "近效期",   "#fa8c16"),
        };
        
        // 明细行追溯码预览弹窗
        private bool CodePreviewVisible;
        /// <summary>
        /// Holds the same row object that sits in OrdList, so saving the preview edits that row in
        /// place.
        /// </summary>
        private StockDestroyListDto CodePreviewTarget;
        private List<CodePreviewItem> CodePreviewItems = new();
        private bool vIncludeZeroStock = false;  // 筛选框：包含 0 库存（默认隐藏）
        private string CodePreviewTitle => CodePreviewTarget != null ? $"追溯码预览 - {CodePreviewTarget.GoodName} ({CodePreviewTarget.BatchNo})" : "追溯码预览";

        #endregion

        #region 跨页带入（预警 → 销毁）

        /// <summary>
        /// Cross-page values read from the query string; FromWarning decides whether the new-order
        /// path auto-loads warning batches.
        /// </summary>
        private string FromWarning;          // 预警分类：near/expired
        private string FromWarningTag;        // 顶部提示标签文字
        /// <summary>
        /// Default window of 3 months, used when monthDiff is missing or not an integer.
        /// </summary>
        private int FromWarningMonthDiff = 3;
        private string FromWarningGoodName = "";
        private string FromWarningBatchNo = "";
        private string FromWarningFactory = "";

        #endregion

        #region 顶部选项候选

        /// <summary>
        /// Choices for the reason field; the warning path sets DestroyReason to the first or second
        /// entry.
        /// </summary>
        private readonly string[] DestroyReasonOptions = new[]
        {
            "已过期", "近效期清库", "破损/包装受损", "质量不合格",
            "厂家召回", "GSP 抽检不合格", "存储不当变质", "其他"
        };

        private readonly string[] DestroyMethodOptions = new[]
        {
            "焚烧", "化学销毁", "委托第三方销毁", "破坏性丢弃", "其他"
        };

        #endregion

        /// <summary>
        /// Query parameters must be parsed first, because BindingDataSource reads FromWarning to
        /// decide on auto-loading.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ParseQueryParams();
            await BindingDataSource();
        }

        private void ParseQueryParams()
        {
            // Reads the query part of the absolute current URI, since the route templates carry
            // only OrderNo.
            var qs = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(
                Navigation.ToAbsoluteUri(Navigation.Uri).Query);

            // Only the exact value "1" turns on read-only; any other value leaves it off.
            if (qs.TryGetValue("readonly", out var ro) && ro == "1") IsReadonly = true;
            if (qs.TryGetValue("fromWarning", out var fw)) FromWarning = fw.ToString();
            // A non-numeric monthDiff is ignored and the default of 3 stays.
            if (qs.TryGetValue("monthDiff", out var md) && int.TryParse(md.ToString(), out int mdInt))
                FromWarningMonthDiff = mdInt;
            if (qs.TryGetValue("goodName", out var gn)) FromWarningGoodName = gn.ToString();
            if (qs.TryGetValue("batchNo", out var bn)) FromWarningBatchNo = bn.ToString();
            if (qs.TryGetValue("factory", out var fc)) FromWarningFactory = fc.ToString();
        }

        /// <summary>
        /// Any exception from building or loading is shown as an error message, leaving whatever
        /// state was already assigned.
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                if (IsEdit)
                {
                    await LoadOrder();
                }
                else
                {
                    // The store manager and auditor default to the logged-in user; the order
                    // number and order time are filled right after.
                    OrdMain = new StockDestroyMainDto
                    {
                        Id = Guid.NewGuid(),
                        OrderType = OrderType.StockDestroy,
                        OrderTime = DateTime.Now,
                        StoreManagerId = CurrentUser.Id.ToString(),       // 库管员默认当前登录人
                        AuditorId = CurrentUser.Id.ToString(),            // 审核员默认当前登录人
                        DestroyReason = "",
                        DestroyMethod = "",
                        DestroyLocation = "",
                        SupplierId = string.Empty,
                        AuditRemark = string.Empty,
                        SourceTag = "manual"
                    };
                    // Number generated on the client; see CreateOrderNoLocal for its format.
                    OrdMain.OrderNo = CreateOrderNoLocal();
                    // Copies the time into the bound date field; SaveAsync copies it back into the
                    // header.
                    vOrderTime = OrdMain.OrderTime;

                    // 携带预警参数时，自动批量加载
                    if (!string.IsNullOrEmpty(FromWarning))
                    {
                        // Records the source, for example "warning:expired", in place of "manual".
                        OrdMain.SourceTag = "warning:" + FromWarning;
                        // Any FromWarning value other than "expired" is treated as near-expiry.
                        OrdMain.DestroyReason = FromWarning == "expired" ? "已过期" : "近效期清库";
                        // Rows are loaded before the banner text is set, so a load failure still
                        // leaves the tag in place.
                        await AutoLoadFromWarning();
                        // For example, near-expiry with monthDiff=6 shows "近效期预警 (6 个月内)".
                        FromWarningTag = FromWarning == "expired"
                            ? "过期预警"
                            : $"近效期预警 ({FromWarningMonthDiff} 个月内)";
                    }
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载失败: " + ex.Message);
            }
        }

        /// <summary>跨页带入预警批次（近效期/过期）到销毁明细</summary>
        private async Task AutoLoadFromWarning()
        {
            try
            {
                // Requests page 1 with a size of 100000 so the whole warning list comes back in
                // one call; the blocking call runs on the thread pool.
                var (total, expires) = await Task.Run(() =>
                    InventoryApiDal.GetWarningList(
                        FromWarning,
                        FromWarningGoodName,
                        FromWarningFactory,
                        FromWarningBatchNo,
                        "",
                        FromWarningMonthDiff,
                        1, 100000));

                // expires 是 object 列表，需要反序列化
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // The list arrives as untyped objects, so it is round-tripped through JSON;
                // case-insensitive matching maps differently cased property names onto
                // WarningExpireSnapshot.
                var jsonStr = System.Text.Json.JsonSerializer.Serialize(expires);
                var arr = System.Text.Json.JsonSerializer.Deserialize<List<WarningExpireSnapshot>>(jsonStr, options)
                          ?? new List<WarningExpireSnapshot>();
                // Rows are added one by one, so an exception part way through keeps the rows
                // already added.
                foreach (var w in arr)
                {
                    OrdList.Add(BuildDetailFromWarning(w));
                }
            }
            catch (Exception ex)
            {
                await Message.Error("自动加载预警批次失败：" + ex.Message);
            }
        }

        /// <summary>从预警快照构建销毁明细</summary>
        private StockDestroyListDto BuildDetailFromWarning(WarningExpireSnapshot w)
        {
            // Missing dates become DateTime.MinValue; the unit goes into Unit or ChaiLingUnit
            // depending on IsChaiLing, while TradingUnit always takes GoodsUnit.
            var detail = new StockDestroyListDto
            {
                Id = Guid.NewGuid(),
                GoodCode = w.GoodCode,
                GoodName = w.GoodName,
                BatchNo = w.BatchNo,
                Factory = w.Factory,
                PackageSpec = w.PackageSpec,
                MftDate = w.MftDate ?? DateTime.MinValue,
                UsefulDate = w.UsefulDate ?? DateTime.MinValue,
                IsChaiLing = w.IsChaiLing,
                CostPrice = w.CostPrice,
                Price = w.CostPrice,
                Unit = w.IsChaiLing ? string.Empty : w.GoodsUnit,
                ChaiLingUnit = w.IsChaiLing ? w.GoodsUnit : string.Empty,
                TradingUnit = w.GoodsUnit,
                // 整包装/拆零库存分别填入
                CurrentStockQuantity = w.IsChaiLing ? 0 : (int)w.StockQuantity,
                CurrentChaiLingStockQuantity = w.IsChaiLing ? (int)w.StockQuantity : 0,
                // 默认销毁数量等于当前库存（用户可手动调小）
                Quantity = (int)Math.Max(1, w.StockQuantity),
                TotalAmt = w.CostPrice * (int)Math.Max(1, w.StockQuantity),
            };
            // Quantity is the stock truncated to an int with a floor of 1; for example a stock of
            // 12.7 gives 12, and a stock of 0 gives 1, with TotalAmt equal to CostPrice times that
            // quantity.
            return detail;
        }

        /// <summary>
        /// Loads header and details by tenant and OrderNo on the thread pool.
        /// </summary>
        private async Task LoadOrder()
        {
            try
            {
                var dto = await Task.Run(() =>
                    DestroyDal.GetStockDestroyByOrderNo(CurrentUser.TenantId, OrderNo));

                // When nothing is found the default empty header stays and only a warning is
                // shown.
                if (dto == null)
                {
                    await Message.Warning("未找到销毁单 " + OrderNo);
                    return;
                }

                OrdMain = dto.Main;
                // A null detail list is replaced by an empty one, so later Count, Any and Sum
                // calls never see null.
                OrdList = dto.Details ?? new List<StockDestroyListDto>();
                vOrderTime = OrdMain.OrderTime;
            }
            catch (Exception ex)
            {
                await Message.Error("加载销毁单失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Produces "XH" followed by the 14-digit local time (yyyyMMddHHmmss) and four random
        /// digits between 1000 and 9998, 20 characters in total.
        /// </summary>
        private string CreateOrderNoLocal()
        {
            var random = new Random();
            var randomFourDigits = random.Next(1000, 9999);
            return $"XH{DateTime.Now:yyyyMMddHHmmss}{randomFourDigits}";
        }

        /// <summary>
        /// Number of batches with a stored code choice, including batches confirmed with zero codes
        /// checked.
        /// </summary>
        private int AssociatedBatchCount => BatchCodeSelection.Count;

        #region 批次追溯码关联（打开弹窗时按批次关联）

        /// <summary>打开批次选择弹窗（重置选择、关联与筛选条件后加载第 1 页）</summary>
        private async Task OpenBatchPicker()
        {
            // Code choices from any earlier opening are discarded here, so associations only last
            // for one picker session.
            BatchPickerVisible = true;
            PickerSelected.Clear();
            PickerBatches.Clear();
            BatchCodeSelection.Clear();
            CloseCodePanel();
            vPickerKeyword = "";
            vPickerBatchNo = "";
            vPickerFactory = "";
            vPickerExpireFilter = "all";
            vIncludeZeroStock = false;
            vPickerPagerInfo.PageIndex = 1;
            // TotalCount is reset so the pager shows a single page until the first load returns.
            vPickerPagerInfo.TotalCount = 0;
            await LoadPickerBatches();
        }

        /// <summary>追溯码批次唯一 Key</summary>
        private static string BuildBatchKey(string goodCode, string batchNo, bool isChaiLing)
        {
            // For example, goods "G1", batch "B2" with IsChaiLing true gives "G1|B2|C"; the same
            // batch with IsChaiLing false gives "G1|B2|P", a separate key.
            return $"{goodCode}|{batchNo}|{(isChaiLing ? "C" : "P")}";
        }

        /// <summary>该批次是否已设置过关联追溯码</summary>
        private bool IsBatchAssociated(GoodsBatchDto b)
        {
            // Used by the picker to mark batches that already have a code choice.
            return BatchCodeSelection.ContainsKey(BuildBatchKey(b.GoodCode, b.BatchNo, b.IsChaiLing));
        }

        /// <summary>重置弹窗筛选条件</summary>
        private async Task ResetPickerFilter()
        {
            // Same reset as OpenBatchPicker minus the selections, so picked and associated batches
            // survive a filter reset.
            vPickerKeyword = "";
            vPickerBatchNo = "";
            vPickerFactory = "";
            vPickerExpireFilter = "all";
            vIncludeZeroStock = false;
            vPickerPagerInfo.PageIndex = 1;
            await LoadPickerBatches();
        }

        /// <summary>切换过期筛选（自动重查第 1 页）</summary>
        private async Task OnExpireFilterClick(string val)
        {
            // Every filter change goes back to page 1, since the old page index may not exist
            // under the new filter.
            vPickerExpireFilter = val;
            vPickerPagerInfo.PageIndex = 1;
            await LoadPickerBatches();
        }

        /// <summary>主搜索按钮点击</summary>
        private async Task OnPickerSearchClick()
        {
            vPickerPagerInfo.PageIndex = 1;
            await LoadPickerBatches();
        }

        /// <summary>切换"包含 0 库存"状态</summary>
        private async Task OnToggleIncludeZeroStock()
        {
            // Flips the flag that becomes ContainsZeroAndNegative in the next request.
            vIncludeZeroStock = !vIncludeZeroStock;
            vPickerPagerInfo.PageIndex = 1;
            await LoadPickerBatches();
        }

        // ---- 分页 ----
        private int PickerTotalPages => vPickerPagerInfo.PageSize > 0
            ? Math.Max(1, (int)Math.Ceiling((double)vPickerPagerInfo.TotalCount / vPickerPagerInfo.PageSize))
            : 1;

        private async Task ChangePickerPageAsync(int page)
        {
            // Out-of-range requests are clamped, for example page 0 becomes 1, and asking for the
            // current page does not reload.
            var target = Math.Clamp(page, 1, PickerTotalPages);
            if (target == vPickerPagerInfo.PageIndex) return;
            vPickerPagerInfo.PageIndex = target;
            await LoadPickerBatches();
        }

        private async Task OnPickerPageSizeChanged(int size)
        {
            // Zero, negative or unchanged sizes are ignored; a real change restarts at page 1.
            if (size <= 0 || size == vPickerPagerInfo.PageSize) return;
            vPickerPagerInfo.PageSize = size;
            vPickerPagerInfo.PageIndex = 1;
            await LoadPickerBatches();
        }

        /// <summary>分页按钮码表逻辑（首页 [省略] 前 2 后 2 [省略] 末页）</summary>
        private IEnumerable<int?> GetVisiblePickerPages()
        {
            // Up to 7 pages are all shown; beyond that the first and last pages stay fixed around
            // a window of three, with null standing for a gap.
            int total = PickerTotalPages;
            if (total <= 7) return Enumerable.Range(1, total).Select(x => (int?)x);
            // Trace with 10 pages: page 2 gives 1,2,3,4,gap,10; page 5 gives 1,gap,4,5,6,gap,10;
            // page 9 gives 1,gap,7,8,9,10.
            int c = Math.Clamp(vPickerPagerInfo.PageIndex, 1, total);
            var list = new List<int?> { 1 };
            int s, e;
            if (c <= 3) { s = 2; e = 4; }
            else if (c >= total - 2) { s = total - 3; e = total - 1; }
            else { s = c - 1; e = c + 1; }
            if (s > 2) list.Add(null);
            for (int i = s; i <= e; i++) list.Add(i);
            if (e < total - 1) list.Add(null);
            list.Add(total);
            return list;
        }

        /// <summary>加载批次选择弹窗列表（服务端分页，过期筛选在当前页上过滤）</summary>
        private async Task LoadPickerBatches()
        {
            // Renders the loading state before the awaited query.
            PickerLoading = true;
            StateHasChanged();
            try
            {
                // IsChaiLing batches are always requested; zero or negative stock is included only
                // when the toggle is on.
                var param = new GetGoodsBatchinfoListParam
                {
                    TenantId = CurrentUser.TenantId,
                    GoodName = vPickerKeyword?.Trim() ?? "",
                    BatchNo = vPickerBatchNo?.Trim() ?? "",
                    Factory = vPickerFactory?.Trim() ?? "",
                    ContainsChailing = true,
                    ContainsZeroAndNegative = vIncludeZeroStock,   // 筛选控制 0 库存可见性
                    PagerInfo = new PagerInfo
                    {
                        PageIndex = vPickerPagerInfo.PageIndex,
                        PageSize = vPickerPagerInfo.PageSize
                    }
                };
                // The trimmed keyword is sent both as GoodName and, when non-empty, as Keyword.
                if (!string.IsNullOrEmpty(vPickerKeyword)) param.Keyword = vPickerKeyword.Trim();

                // A null page result is treated as an empty list with a total of 0.
                var page = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));
                var list = page?.Values ?? new List<GoodsBatchDto>();

                // 回写分页信息（驱动分页条）
                vPickerPagerInfo.TotalCount = page?.TotalCount ?? 0;

                // The expiry filter runs after server paging, so a page may show fewer than
                // PageSize rows while the page count still comes from the unfiltered TotalCount.
                if (vPickerExpireFilter == "expired")
                {
                    // Unset dates (DateTime.MinValue) are excluded; only dates strictly before
                    // today count as expired.
                    list = list.Where(b => b.UsefulDate != DateTime.MinValue && b.UsefulDate < DateTime.Today).ToList();
                }
                else if (vPickerExpireFilter == "near")
                {
                    // 「近效期」= 今天起 3 个月内
                    list = list.Where(b => b.UsefulDate >= DateTime.Today && b.UsefulDate <= DateTime.Today.AddMonths(3)).ToList();
                }

                // Ascending by expiry date, so unset MinValue dates sort first under "all",
                // followed by the earliest expiry.
                PickerBatches = list
                    .OrderBy(b => b.UsefulDate)  // 已过期 + 近效期在前
                    .ToList();
            }
            catch (Exception ex)
            {
                await Message.Error("加载批次失败: " + ex.Message);
            }
            finally
            {
                // Cleared in finally so a failed load does not leave the spinner on.
                PickerLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 弹出批次级追溯码关联浮层：
        /// 拉取本批次可销毁码，有草稿沿草稿勾选、否则默认全选；支持扫码勾选 / 全选 / 清空 / 取消
        /// </summary>
        private async Task OnAssociateCodesClick(GoodsBatchDto batch)
        {
            // The panel state is reset before the load so the previous batch's codes and scan
            // messages never show for the new one.
            CodePanelBatch = batch;
            CodePanelCodes = new List<DestroyCodeItem>();
            vPanelScanCode = "";  // 每次打开关联面板时重置扫码框内容
            PanelScanMsg = null;
            PanelScanClass = "";
            CodePanelLoading = true;
            StateHasChanged();
            try
            {
                // ① 拉服务器可销毁码
                List<TradeMoncodeEntity> serverCodes = null;
                try
                {
                    // Keyed by GoodCode, BatchNo and IsChaiLing, the same triple BuildBatchKey
                    // uses.
                    serverCodes = await LoadBatchMonCodesAsync(batch.GoodCode, batch.BatchNo, batch.IsChaiLing);
                    // ② 草稿状态
                    var key = BuildBatchKey(batch.GoodCode, batch.BatchNo, batch.IsChaiLing);
                    // Null means no stored choice; a non-null set holds the MonCodes chosen
                    // earlier for this batch.
                    HashSet<string> prior = null;
                    if (BatchCodeSelection.TryGetValue(key, out var draftCodes))
                        prior = new HashSet<string>(draftCodes.Select(c => c.MonCode));

                    // ③ 初始勾选：有草稿 → 沿草稿；无草稿 → 默认全选
                    CodePanelCodes = serverCodes.Select(c => new DestroyCodeItem
                    {
                        Code = c,
                        Checked = prior == null || prior.Contains(c.MonCode)
                    }).ToList();
                }
                catch (Exception ex)
                {
                    await Message.Error("加载追溯码失败: " + ex.Message);
                }
            }
            finally
            {
                CodePanelLoading = false;
                StateHasChanged();
            }

            // Yields so the panel renders and the input reference exists before focusing; focus
            // errors are ignored.
            await Task.Yield();
            try { if (PanelScanInputRef != null) await PanelScanInputRef.Focus(); } catch { }
        }

        /// <summary>浮层内全选 / 取消全选追溯码</summary>
        private void OnPanelToggleAll(bool check)
        {
            // Mutates the shared items in place; the counter and percentage are derived and follow
            // automatically.
            foreach (var c in CodePanelCodes)
                c.Checked = check;
        }

        /// <summary>关闭浮层（清空扫码框，避免重开时残留上次内容）</summary>
        private void CloseCodePanel()
        {
            // Clearing CodePanelBatch is what closes the panel and shrinks the drawer.
            CodePanelBatch = null;
            CodePanelCodes = new List<DestroyCodeItem>();
            vPanelScanCode = "";  // 取消/确认都会调本方法 → 清扫码框
            PanelScanMsg = null;
            PanelScanClass = "";
        }

        /// <summary>浮层内扫描框回车：勾选/校验对应码</summary>
        private async Task OnPanelScanEnter()
        {
            // The box is cleared before the lookup so the next scan starts empty whatever the
            // outcome.
            var code = (vPanelScanCode ?? "").Trim();
            vPanelScanCode = "";
            if (string.IsNullOrEmpty(code)) return;

            // Matches the exact trimmed MonCode against this batch's list; an unknown code gives
            // an error, an already checked code gives a warning, and anything else gets checked.
            var item = CodePanelCodes.FirstOrDefault(c => c.Code.MonCode == code);
            if (item == null)
            {
                PanelScanMsg = "该码不在本批次可销毁码列表中：" + code;
                PanelScanClass = "error";
            }
            else if (item.Checked)
            {
                PanelScanMsg = "该码已关联：" + code;
                PanelScanClass = "warn";
            }
            else
            {
                item.Checked = true;
                PanelScanMsg = $"✓ 已关联（已选 {PanelCheckedCount}/{CodePanelCodes.Count}）";
                PanelScanClass = "success";
            }

            // Yields and refocuses the scan box so a handheld scanner can keep scanning without a
            // click.
            await Task.Yield();
            try { if (PanelScanInputRef != null) await PanelScanInputRef.Focus(); } catch { }
        }

        /// <summary>
        /// 浮层确认（"确定关联 (N)"）：
        /// ① 把本批次当前勾选的码写入 BatchCodeSelection（覆盖本批次 key）
        /// ② 把该批次加入 PickerSelected
        /// </summary>
        private void OnPanelConfirmClick()
        {
            // Ignored when no panel is open.
            if (CodePanelBatch == null) return;
            // Replaces this batch's choice with the checked codes; an empty list is still stored,
            // so the batch counts as associated with no codes.
            BatchCodeSelection[CodePanelBatchKey] = CodePanelCodes
                .Where(c => c.Checked).Select(c => c.Code).ToList();
            // Batches are compared by Id so confirming the same batch twice adds it only once.
            if (!PickerSelected.Any(b => b.Id == CodePanelBatch.Id))
                PickerSelected.Add(CodePanelBatch);
            // Must run after the key is used, because closing clears CodePanelBatch and with it
            // CodePanelBatchKey.
            CloseCodePanel();
        }

        /// <summary>确认添加：把选中的批次加入 OrdList（未关联的批次按全部可销毁码带入）</summary>
        private async Task ConfirmAddBatches()
        {
            if (ConfirmAdding) return;
            ConfirmAdding = true;
            try
            {
                int added = 0, skipped = 0;
                // Iterates a copy of PickerSelected, so the loop is unaffected if the selection
                // changes during the awaits.
                foreach (var b in PickerSelected.ToList())
                {
                    // A batch already present as a row with the same goods, batch and IsChaiLing
                    // is skipped and counted.
                    if (OrdList.Any(d => d.GoodCode == b.GoodCode && d.BatchNo == b.BatchNo && d.IsChaiLing == b.IsChaiLing))
                    {
                        skipped++;
                        continue;
                    }

                    // TradingUnit is ChaiLingUnit for IsChaiLing batches and Unit otherwise; stock
                    // goes into only one of the two stock fields, the one CalcDetailAmount and
                    // ValidateBeforeSave use as the cap.
                    var detail = new StockDestroyListDto
                    {
                        Id = Guid.NewGuid(),
                        GoodCode = b.GoodCode,
                        GoodName = b.GoodName,
                        BatchNo = b.BatchNo,
                        Factory = b.Factory,
                        Spec = b.Spec,
                        PackageSpec = b.PackageSpec,
                        MftDate = b.MftDate,
                        UsefulDate = b.UsefulDate,
                        IsChaiLing = b.IsChaiLing,
                        Unit = b.Unit,
                        ChaiLingUnit = b.ChaiLingUnit,
                        TradingUnit = b.IsChaiLing ? b.ChaiLingUnit : b.Unit,
                        CostPrice = b.CostPrice,
                        Price = b.CostPrice,
                        // 整包装/拆零库存分别填入，用于销毁数量的库存上限校验
                        CurrentStockQuantity = b.IsChaiLing ? 0 : b.StockQuantity,
                        CurrentChaiLingStockQuantity = b.IsChaiLing ? b.StockQuantity : 0,
                        SupplierId = string.Empty,
                    };

                    // 追溯码：优先取已关联的追溯码
                    var key = BuildBatchKey(b.GoodCode, b.BatchNo, b.IsChaiLing);
                    List<TradeMoncodeEntity> codes;
                    if (BatchCodeSelection.TryGetValue(key, out var selected))
                    {
                        // Copies the stored list so the row does not share it with
                        // BatchCodeSelection.
                        codes = selected.ToList();
                    }
                    else
                    {
                        // 未关联时直接查库取全部可销毁码
                        codes = await LoadBatchMonCodesAsync(b.GoodCode, b.BatchNo, b.IsChaiLing);
                    }

                    detail.MonCodeList = codes;
                    // Quantity = 码数量
                    detail.Quantity = codes.Count;
                    detail.TotalAmt = detail.Price * detail.Quantity;

                    OrdList.Add(detail);
                    added++;
                }

                // Closes the picker and drops all code choices; PickerSelected is cleared on the
                // next open.
                BatchPickerVisible = false;
                BatchCodeSelection.Clear();
                CloseCodePanel();
                if (skipped > 0)
                    await Message.Warning($"已添加 {added} 个批次，{skipped} 个批次因重复被跳过");
                // Re-renders so the new rows show, whether or not a warning was shown.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await Message.Error("加入明细失败: " + ex.Message);
            }
            finally
            {
                // Released in finally so a failure does not block later confirmations.
                ConfirmAdding = false;
            }
        }

        /// <summary>取批次可销毁追溯码（失败返回空列表）</summary>
        private async Task<List<TradeMoncodeEntity>> LoadBatchMonCodesAsync(string goodCode, string batchNo, bool isChaiLing)
        {
            try
            {
                return await Task.Run(() =>
                    MoncodeDal.GetAvailableCodesForDestroy(CurrentUser.TenantId, goodCode, batchNo, isChaiLing));
            }
            catch
            {
                // Any error is swallowed into an empty list, so callers see the same result as a
                // batch with no destroyable codes.
                return new List<TradeMoncodeEntity>();
            }
        }
        #endregion

        /// <summary>打开明细行追溯码预览弹窗（可取消勾选）</summary>
        private void OpenCodePreview(StockDestroyListDto target)
        {
            CodePreviewTarget = target;
            // A row without codes gives an empty preview; every item starts checked and marked as
            // not scanned.
            CodePreviewItems = (target.MonCodeList ?? new List<TradeMoncodeEntity>()).Select(c => new CodePreviewItem
            {
                Code = c,
                Checked = true,
                IsScanned = false
            }).ToList();
            CodePreviewVisible = true;
        }

        /// <summary>保存追溯码预览弹窗的改动（仅更新运行态 MonCodeList，不持久化到数据库）</summary>
        private async Task OnCodePreviewSaveAsync()
        {
            if (CodePreviewTarget != null)
            {
                // Only the row's code list changes; Quantity and TotalAmt keep their values.
                CodePreviewTarget.MonCodeList = CodePreviewItems
                    .Where(i => i.Checked)
                    .Select(i => i.Code)
                    .ToList();
            }
            CodePreviewVisible = false;
            // No async work is done; returning a completed task keeps the async signature.
            await Task.CompletedTask;
        }

        #region 行内修改（数量 → 自动重算金额）

        /// <summary>销毁数量改动后重算金额；并按库存上限做软校验（拆零场景用拆零库存校验）</summary>
        private void CalcDetailAmount(StockDestroyListDto d)
        {
            // 上限 = 当前库存
            var maxQty = d.IsChaiLing ? d.CurrentChaiLingStockQuantity : d.CurrentStockQuantity;
            // A cap of 0 or less means no limit is applied; for example with stock 10, an entry of
            // 15 is reduced to 10 and a warning is shown.
            if (maxQty > 0 && d.Quantity > maxQty)
            {
                d.Quantity = maxQty;
                Message.WarningBar($"商品「{d.GoodName}」批号 {d.BatchNo} 的销毁数量已限制为当前库存 {maxQty}");
            }
            // The row amount is recalculated after capping, then the header total is re-summed
            // from all rows.
            d.TotalAmt = d.Price * d.Quantity;
            OrdMain.TotalAmt = TotalAmount;
            StateHasChanged();
        }

        private void OnRemoveDetailClick(StockDestroyListDto item)
        {
            // Removes by reference and keeps the header total in step with the remaining rows.
            OrdList.Remove(item);
            OrdMain.TotalAmt = TotalAmount;
            StateHasChanged();
        }
        #endregion

        #region 保存 & 审核

        private async Task OnSaveClick()
        {
            // A null status means save as a draft without auditing.
            await SaveAsync(null);
        }

        private async Task OnSaveAndAuditClick(AuditStatus targetStatus)
        {
            // Passes the chosen audit status, approved or rejected, through to SaveAsync.
            await SaveAsync(targetStatus);
        }

        /// <summary>保存并按目标审核状态执行；auditStatus=null 仅暂存，否则调 SaveAndAuditStockDestroyAsync</summary>
        private async Task SaveAsync(AuditStatus? auditStatus)
        {
            // Validation runs before Saving is set, so a failed check never leaves the guard on.
            if (Saving) return;
            if (!ValidateBeforeSave()) return;

            Saving = true;
            try
            {
                // 把录入日期应用到 Main
                OrdMain.OrderTime = vOrderTime ?? OrdMain.OrderTime;
                // The total is recomputed from the rows rather than trusting the last inline edit.
                OrdMain.TotalAmt = TotalAmount;
                OrdMain.TenantId = CurrentUser.TenantId;

                // 同步主表租户到明细
                foreach (var d in OrdList)
                {
                    d.TenantId = CurrentUser.TenantId;
                    // Rows without a TradingUnit fall back to ChaiLingUnit or Unit by IsChaiLing,
                    // the same rule used when adding batches.
                    if (string.IsNullOrEmpty(d.TradingUnit))
                        d.TradingUnit = d.IsChaiLing ? d.ChaiLingUnit : d.Unit;
                }

                // Carries the live header and row objects, not copies, together with creator
                // details.
                var param = new CreateStockDestroyParam
                {
                    TenantId = CurrentUser.TenantId,
                    CreatorId = CurrentUser.Id.ToString(),
                    CreatorName = CurrentUser.UserName ?? "",
                    Info = new StockDestroyInfoDto { Main = OrdMain, Details = OrdList }
                };

                if (auditStatus.HasValue)
                {
                    // Only approval needs an auditor; returning here still runs finally, which
                    // clears Saving.
                    if (auditStatus.Value == AuditStatus.Audited && string.IsNullOrEmpty(OrdMain.AuditorId))
                    {
                        await Message.Warning("审核通过前请先选择审核员");
                        return;
                    }

                    // Saves and audits in one call; the success message states that approval
                    // deducts stock and cannot be reversed, while rejection leaves stock
                    // unchanged.
                    await Task.Run(() =>
                        DestroyDal.SaveAndAuditStockDestroyAsync(param, auditStatus.Value));

                    await Message.Success(auditStatus.Value == AuditStatus.Audited
                        ? "审核通过，库存已扣减（销毁单已生效，不可反审核）"
                        : "已标记审核拒绝（库存未变动）");
                }
                else
                {
                    // Draft path: stored without deducting stock.
                    await Task.Run(() => DestroyDal.SaveStockDestroyOrderAsync(param));
                    await Message.Success("销毁单已保存（暂存状态，未扣减库存）");
                }

                // Navigates back only after a successful save; on error the user stays on the page
                // with their edits.
                Navigation.NavigateTo("/management/inventory/destroy", false, false);
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
            finally
            {
                Saving = false;
            }
        }

        private bool ValidateBeforeSave()
        {
            // Checks run in order and stop at the first failure: at least one row, then a reason,
            // then each row's quantity and stock cap.
            if (OrdList.Count == 0)
            {
                Message.Warning("请至少添加一个销毁批次");
                return false;
            }
            if (string.IsNullOrWhiteSpace(OrdMain.DestroyReason))
            {
                Message.Warning("请选择销毁原因");
                return false;
            }
            foreach (var d in OrdList)
            {
                // Catches rows with Quantity 0, such as batches added with no codes.
                if (d.Quantity <= 0)
                {
                    Message.Warning($"商品「{d.GoodName}」批号 {d.BatchNo} 的销毁数量必须大于 0");
                    return false;
                }
                // 整包装/拆零分别校验库存上限
                var maxQty = d.IsChaiLing ? d.CurrentChaiLingStockQuantity : d.CurrentStockQuantity;
                // Same cap rule as CalcDetailAmount, where a cap of 0 or less means unlimited;
                // here the save is refused rather than the value clamped.
                if (maxQty > 0 && d.Quantity > maxQty)
                {
                    Message.Warning($"商品「{d.GoodName}」批号 {d.BatchNo} 销毁数量超过当前库存 {maxQty}");
                    return false;
                }
            }
            return true;
        }
        #endregion

        private void OnBackClick()
        {
            Navigation.NavigateTo("/management/inventory/destroy", false, false);
        }

        /// <summary>页面顶部标题（新增 / 编辑 / 详情）</summary>
        private string GetPageTitle()
        {
            // Read-only takes priority, so an existing order opened with readonly=1 shows the
            // details title.
            if (IsReadonly) return "销毁单详情";
            if (!IsEdit) return "新增销毁单";
            return "编辑销毁单";
        }

        // 销毁单总金额 = Σ 明细金额
        private decimal TotalAmount => OrdList?.Sum(d => d.TotalAmt) ?? 0M;
        
        /// <summary>关联面板中单个可销毁追溯码及其勾选状态</summary>
        private class DestroyCodeItem
        {
            /// <summary>
            /// Points to a code returned by the server; Checked starts true, so new items default
            /// to checked.
            /// </summary>
            public TradeMoncodeEntity Code { get; set; }
            /// <summary>用户是否勾选关联</summary>
            public bool Checked { get; set; } = true;
        }

        /// <summary>追溯码预览弹窗中的项（IsScanned 区分扫码/自动来源）</summary>
        private class CodePreviewItem
        {
            public TradeMoncodeEntity Code { get; set; }
            /// <summary>
            /// Unchecking and then saving the preview removes the code from the row.
            /// </summary>
            public bool Checked { get; set; } = true;
            /// <summary>
            /// Always set to false by OpenCodePreview.
            /// </summary>
            public bool IsScanned { get; set; }
        }

        /// <summary>预警快照</summary>
        private class WarningExpireSnapshot
        {
            /// <summary>
            /// Names match the warning payload case-insensitively; properties missing from the
            /// payload keep these defaults.
            /// </summary>
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public string BatchNo { get; set; } = "";
            public string Factory { get; set; } = "";
            public string PackageSpec { get; set; } = "";
            public DateTime? MftDate { get; set; }
            public DateTime? UsefulDate { get; set; }
            /// <summary>
            /// Decimal stock, truncated to int when rows are built from it.
            /// </summary>
            public decimal StockQuantity { get; set; }
            public string GoodsUnit { get; set; } = "";
            public bool IsChaiLing { get; set; }
            public decimal CostPrice { get; set; }
        }
    }
}
