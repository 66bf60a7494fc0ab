/*
 * Implements a three-step import wizard inside a drawer. Step 1 queries upstream outbound bills
 * page by page and lets the user select one bill. Step 2 matches that bill's trace codes to local
 * goods and a supplier, with manual, quick-add and swap-confirmation paths. Step 3 converts the
 * matches into receiving or purchase-in detail rows, hands them to the parent through
 * OnImportConfirmed, and then shows the imported codes for scanner verification. Shared fields
 * carry state between steps, and CurrentStep decides which hand-written render block is built.
 * Callers must open the drawer with OpenAsync, which checks the platform configuration and resets
 * all step state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;
using Ant = AntDesign;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 码上放心导入追溯码组件 — 3 步向导式
    /// Step 1: 选择上游出库单
    /// Step 2: 商品匹配（关键步骤）
    /// Step 3: 导入到入库单/收货单后复核追溯码
    /// </summary>
    public class TraceCodeImportDrawer : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Raised once for each confirm that reaches the conversion step. The result carries the
        /// matched supplier id and name, plus either TakeoverDetails or BuyinDetails depending on
        /// ImportTargetType. The wizard switches to step 3 only if this callback returns without
        /// throwing.
        /// </summary>
        [Parameter] public EventCallback<TraceCodeImportResult> OnImportConfirmed { get; set; }

        /// <summary>导入目标类型: buyin=采购入库, takeover=不采接收</summary>
        [Parameter] public string ImportTargetType { get; set; } = "takeover";

        /// <summary>
        /// Injected services. TraceImportService does the querying, matching, mapping persistence
        /// and detail conversion. This component only holds UI state and decides the order in which
        /// those calls happen.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private Dals.GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private AppMessageService MessageService { get; set; }
        [Inject] private TraceCodeImportService TraceImportService { get; set; }
        [Inject] private AliHealthBlazorApiService AliHealthApi { get; set; }

        // 3 步向导
        private int CurrentStep = 1;
        /// <summary>
        /// Header labels passed to DrawerStepsHeader. Their order lines up with the values 1, 2 and
        /// 3 that CurrentStep takes.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> StepDefs = new()
        {
            "选择出库单", "商品匹配", "追溯码确认"
        };

        // Step 1
        private DateTime? vStartDate = DateTime.Now.AddDays(-30);
        /// <summary>
        /// Together with the start date above, this defaults the bill query to the last 30 days. If
        /// the user clears either picker, LoadBillsAsync puts the same defaults back at query time.
        /// </summary>
        private DateTime? vEndDate = DateTime.Now;
        /// <summary>
        /// Bill-code and status filters. In the status radio group, an empty string means all
        /// statuses, "1" means pending and "2" means confirmed.
        /// </summary>
        private string vBillCode = "";
        private string vStatus = "";
        /// <summary>
        /// Holds only the rows of the current page. Selection is stored in each row's IsChecked
        /// flag, so loading another page replaces the list and the earlier selection with it.
        /// </summary>
        private List<UpOutBillRow> BillRows = new();
        /// <summary>
        /// PageIndex is 1-based. The service fills in TotalCount after each load, and TotalPages
        /// and the pager bar are derived from it.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = 20, TotalCount = 0 };

        // Step 2
        private List<TraceCodeMatchItem> MatchItems = new();
        /// <summary>
        /// An empty id means no supplier is known. While it is empty, the confirm-import button
        /// stays disabled. On import, this value goes both into the result and into the created
        /// main DTO.
        /// </summary>
        private string MatchedSupplierId = "";     // 匹配后的供货商ID
        private string MatchedSupplierName = "";   // 匹配后的供货商名称
        /// <summary>
        /// Set only when MatchSupplierAsync returns an error. It drives the red tag and the two
        /// quick-fix links, which appear only while MatchedSupplierName is empty.
        /// </summary>
        private string SupplierMatchError = "";    // 供货商匹配失败的原因

        // Step 3 — 导入结果复核
        private List<TraceCodeDetailItem> VerifyItems = new();
        /// <summary>
        /// Keyed by trace code. The value is a list because the same code can arrive on several
        /// entities. It lets verification flags set on the flat rows be written back to every
        /// entity that carries that code.
        /// </summary>
        private Dictionary<string, List<TradeMoncodeEntity>> VerifyEntityMap = new();

        // 当前单据的发货方信息（供货商快捷补充用）
        private string CurrentFromEntName = string.Empty;
        /// <summary>
        /// Sender name and reference id of the selected bill, captured when step 2 starts. They are
        /// only used to prefill the supplier quick-fix modal.
        /// </summary>
        private string CurrentFromRefUserId = string.Empty;

        /// <summary>
        /// Besides showing the drawer, this flag gates the scanner listener in OnAfterRenderAsync.
        /// Setting it to false stops the listener on the next render.
        /// </summary>
        private bool DrawerVisible { get; set; }
        /// <summary>
        /// Each busy flag drives a spinner or the Loading state of a button. Each is set before its
        /// await and cleared in a finally block.
        /// </summary>
        private bool QueryLoading { get; set; }
        private bool MatchLoading { get; set; }
        private bool Importing { get; set; }
        /// <summary>
        /// Number of imported detail rows, set by BuildVerifyItems. Rows without any trace codes
        /// are counted too.
        /// </summary>
        private int ImportedGoodsCount { get; set; }

        // 手动匹配商品选择器
        private GoodsDrawerSelect UcGoodsDrawerSelect;
        /// <summary>
        /// The match row whose selector is open. Set on the click and cleared as soon as the
        /// selection callback takes it.
        /// </summary>
        private TraceCodeMatchItem ManualMatchTarget = null; // 正在手动匹配的条目

        // 快捷新增商品弹层
        private GoodsQuickAddModal UcGoodsQuickAddModal;
        /// <summary>
        /// The match row waiting for the quick-add modal to save. OnQuickAddGoodsCreated binds the
        /// new goods to it and then clears it.
        /// </summary>
        private TraceCodeMatchItem QuickAddTarget = null; // 正在快捷新增的条目

        // 快捷处理供货商弹层（新增 / 匹配）
        private SupplierQuickAddModal UcSupplierQuickAddModal;

        // 更换商品二次确认弹层
        private DICodeSwapConfirmModal UcSwapConfirmModal;
        /// <summary>
        /// These three fields are set together just before the swap-confirm modal opens and cleared
        /// together on confirm or cancel. OnSwapPolicyConfirmed does nothing unless all three are
        /// present.
        /// </summary>
        private TraceCodeMatchItem? SwapPendingItem = null;
        private GoodsBaseinfoDto? SwapPendingNewGoods = null;
        private Guid? SwapPendingOldGoodsId = null;

        /// <summary>
        /// 已选单据的发货企业名称
        /// </summary>
        private string SelectedFromEntName => BillRows.FirstOrDefault(r => r.IsChecked)?.FromEntName ?? "";

        /// <summary>
        /// 打开抽屉
        /// </summary>
        public async Task OpenAsync()
        {
            // 未配置开放平台凭证时，拒绝打开抽屉
            var (ok, hint) = AliHealthApi.ValidateConfig();
            // ValidateConfig returns a flag and a hint. When the flag is false, the hint is shown
            // as a warning and the drawer stays closed with its old state untouched.
            if (!ok)
            {
                await MessageService.Warning(hint);
                return;
            }

            // The drawer becomes visible, the wizard returns to step 1 and every step's data is
            // cleared. InvokeAsync runs StateHasChanged on the renderer's context, so a parent can
            // call this from any of its own handlers.
            DrawerVisible = true;
            CurrentStep = 1;
            ResetAll();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Restores the filters, pager, bill rows, match rows, verify data and supplier result to
        /// their initial values. The sender fields, targets and swap-pending fields are not touched
        /// here. Each of them is written again before it is next read.
        /// </summary>
        private void ResetAll()
        {
            vStartDate = DateTime.Now.AddDays(-30);
            vEndDate = DateTime.Now;
            vBillCode = "";
            vStatus = "";
            BillRows = new();
            // A fresh pager object is created, so the page size also goes back to 20.
            vPagerInfo = new() { PageIndex = 1, PageSize = 20, TotalCount = 0 };
            MatchItems = new();
            VerifyItems = new();
            VerifyEntityMap = new();
            ImportedGoodsCount = 0;
            MatchedSupplierId = "";
            MatchedSupplierName = "";
            SupplierMatchError = "";
        }

        #region Step 1 - 选择上游出库单逻辑



        /// <summary>
        /// Only hides the drawer, and all data stays in memory until the next OpenAsync. Because
        /// DrawerVisible becomes false, the next render also stops the scanner listener if it was
        /// running.
        /// </summary>
        private void OnCloseClick()
        {
            DrawerVisible = false;
        }

        /// <summary>
        /// Step 2 → 返回 Step 1 重新选单
        /// </summary>
        private void OnStepBackClick()
        {
            // Goes back with BillRows and their checked flags intact, so the user can change the
            // selection. MatchItems is rebuilt the next time the user presses next.
            CurrentStep = 1;
        }

        /// <summary>
        /// 查询上游出库单（用户点击查询时调用，重置到第1页）
        /// </summary>
        private async Task OnQueryBillsClick()
        {
            // Resets to page 1 because changed filters can shrink the result below the current
            // page. Only an explicit query asks for the empty-result hint; paging and page-size
            // changes load silently.
            vPagerInfo.PageIndex = 1;
            await LoadBillsAsync(showEmptyHint: true);
        }

        /// <summary>
        /// 带分页的数据加载逻辑
        /// </summary>
        private async Task LoadBillsAsync(bool showEmptyHint = false)
        {
            try
            {
                // The flag is rendered before the await, so the query button spins and the loading
                // overlay covers the table while the service call runs.
                QueryLoading = true;
                StateHasChanged();

                // The service returns rows, total count and an error text. A null date falls back
                // to the same 30-day defaults the fields start with.
                var (bills, count, error) = await TraceImportService.QueryUpOutBillsAsync(
                    vStartDate ?? DateTime.Now.AddDays(-30), vEndDate ?? DateTime.Now, vBillCode, vStatus,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize);

                // On a reported error the previous BillRows and TotalCount are kept. The finally
                // block still clears the loading state.
                if (error != null)
                {
                    await MessageService.Error(error);
                    return;
                }
                // A null row list is treated as an empty page.
                BillRows = bills ?? new List<UpOutBillRow>();
                vPagerInfo.TotalCount = count;

                // The hint appears only when showEmptyHint is true and the page is empty. Example:
                // a query with no match shows the info message, while clicking to an empty page
                // does not.
                if (showEmptyHint && BillRows.Count == 0)
                {
                    await MessageService.Info("未查询到上游出库单据");
                }
            }
            catch (Exception ex)
            {
                await MessageService.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // Runs on success, on a reported error and on an exception, so the spinner never
                // stays on.
                QueryLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 翻页（首页/上一页/页码/下一页/末页）
        /// </summary>
        private async Task ChangePageAsync(int page)
        {
            // TotalPages is at least 1, so the clamp bounds are always valid. With 5 pages, page 0
            // becomes 1 and page 9 becomes 5. If the result equals the current page, for example
            // "previous" on page 1, nothing reloads. LoadBillsAsync reads PageIndex, which is why
            // the index is set before the call.
            var target = Math.Clamp(page, 1, TotalPages);
            if (target == vPagerInfo.PageIndex) return;
            vPagerInfo.PageIndex = target; // 改动后再加载，不能加载完再改
            await LoadBillsAsync();
        }

        private async Task OnPageSizeChanged(int value)
        {
            // Ignores non-positive or unchanged sizes. Otherwise it returns to page 1, because the
            // old index can lie beyond the new page count. Example: page 4 of size 20 does not
            // exist once the size is 100 and there are 90 rows.
            if (value <= 0 || value == vPagerInfo.PageSize) return;
            vPagerInfo.PageSize = value;
            vPagerInfo.PageIndex = 1;
            await LoadBillsAsync();
        }

        /// <summary>
        /// Builds the page buttons, where null stands for an ellipsis. Up to 7 pages are all
        /// listed. Otherwise the first and last page are always shown, plus a window of three
        /// around the current page. Example with 10 pages: current 5 gives 1,…,4,5,6,…,10; current
        /// 2 gives 1,2,3,4,…,10; current 9 gives 1,…,7,8,9,10.
        /// </summary>
        private IEnumerable<int?> GetVisiblePages()
        {
            var total = TotalPages;
            if (total <= 7) return Enumerable.Range(1, total).Select(x => (int?)x);
            var cur = Math.Clamp(vPagerInfo.PageIndex, 1, total);
            var pages = new List<int?> { 1 };
            int start, end;
            if (cur <= 3) { start = 2; end = 4; }
            else if (cur >= total - 2) { start = total - 3; end = total - 1; }
            else { start = cur - 1; end = cur + 1; }
            if (start > 2) pages.Add(null);
            for (int i = start; i <= end; i++) pages.Add(i);
            if (end < total - 1) pages.Add(null);
            pages.Add(total);
            return pages;
        }

        /// <summary>
        /// Ceiling of TotalCount divided by PageSize, with a minimum of 1. Example: 45 rows at 20
        /// per page gives ceil(2.25) = 3 pages. Zero rows, or a non-positive size, gives 1.
        /// </summary>
        private int TotalPages => vPagerInfo.PageSize > 0 ? Math.Max(1, (int)Math.Ceiling((double)vPagerInfo.TotalCount / vPagerInfo.PageSize)) : 1;

        /// <summary>
        /// 行选择变化：按单据号整单选中/取消
        /// </summary>
        private void OnRowChecked(UpOutBillRow row, bool isChecked)
        {
            // Checking a row selects every row of the same bill code on the current page and
            // unchecks all other rows, so a selection never spans two bills. Unchecking clears
            // every row of that bill. Only rows in BillRows, that is the current page, are
            // affected.
            var billCode = row.BillCode;
            if (isChecked)
            {
                // 只允许全选中同一单据号的所有明细行
                foreach (var r in BillRows)
                {
                    r.IsChecked = (r.BillCode == billCode);
                }
            }
            else
            {
                // 取消时，取消同一单据号的所有明细行
                foreach (var r in BillRows.Where(r => r.BillCode == billCode))
                {
                    r.IsChecked = false;
                }
            }
            StateHasChanged();
        }
        #endregion

        #region Step 2 - 商品匹配逻辑

        /// <summary>
        /// 下一步: 匹配追溯码到商品（每次只处理一个单据号）
        /// </summary>
        private async Task OnNextToMatchClick()
        {
            // The selection is read from the row flags set by OnRowChecked.
            var selectedBills = BillRows.Where(r => r.IsChecked).ToList();
            if (selectedBills.Count == 0)
            {
                await MessageService.Warning("请选择要导入的单据");
                return;
            }

            // 检查是否都是同一个单据（支持多明细行，不支持多单据）
            var uniqueBillCount = selectedBills.Select(b => b.BillCode).Distinct().Count();
            // The single-bill rule is checked again here, so it holds no matter how the flags were
            // set.
            if (uniqueBillCount > 1)
            {
                await MessageService.Warning("每次只允许导入一个单据号");
                return;
            }

            // 进入商品匹配步骤
            CurrentStep = 2;
            // The wizard has already switched to step 2. The spinner is rendered before the awaits
            // so it replaces the match table while the service calls run.
            MatchLoading = true;
            StateHasChanged();

            try
            {
                // 记录当前单据的发货方信息
                var firstBill = selectedBills[0];
                // All selected rows share one bill code, so the first row stands for the bill. Its
                // sender name and reference id are kept for the supplier quick-fix modal.
                CurrentFromEntName = firstBill.FromEntName ?? string.Empty;
                CurrentFromRefUserId = firstBill.FromRefUserId ?? string.Empty;

                // 供货商匹配（失败不阻塞后续商品匹配）
                var (supplierId, supplierName, supplierError) =
                    await TraceImportService.MatchSupplierAsync(
                        firstBill.FromEntName, firstBill.FromRefUserId);
                // A failed supplier match is recorded but does not stop goods matching. The empty
                // id keeps the confirm button disabled until the user fixes the supplier through
                // the quick-fix links.
                if (supplierError != null)
                {
                    SupplierMatchError = supplierError;
                    MatchedSupplierId = "";
                    MatchedSupplierName = "";
                }
                else
                {
                    // On success, any earlier error text is cleared, so the green supplier tag is
                    // shown instead of the red one.
                    MatchedSupplierId = supplierId;
                    MatchedSupplierName = supplierName;
                    SupplierMatchError = "";
                }

                // 载入出库单明细并匹配追溯码
                var (matchItems, _, matchError) = await TraceImportService.LoadBillAndMatchAsync(
                    firstBill.BillCode, firstBill.FromRefUserId, firstBill.ToRefUserId);

                // On a reported error the match list is emptied and the method returns. The
                // finally block still clears the spinner. The middle tuple element from
                // LoadBillAndMatchAsync is not used.
                if (matchError != null)
                {
                    await MessageService.Error(matchError);
                    MatchItems = new();
                    return;
                }

                // A null list from the service is treated as empty, so the table shows its empty
                // text.
                MatchItems = matchItems ?? new();
            }
            catch (Exception ex)
            {
                // An exception is only reported. The drawer stays on step 2 and MatchItems keeps
                // whatever it held before the call.
                await MessageService.Error("匹配失败: " + ex.Message);
            }
            finally
            {
                // Cleared on every path, so the table or the error state replaces the spinner.
                MatchLoading = false;
                StateHasChanged();
            }
        }


        /// <summary>
        /// 手动匹配商品 —— 弹商品选择抽屉，允许用户搜自己的商品库
        /// </summary>
        private async Task OnManualMatchClick(TraceCodeMatchItem item)
        {
            // The row is remembered before the selector opens, because the selection comes back
            // later through OnManualGoodsSelected with only the goods. The search keyword is the
            // approval number, or the generic name if there is none.
            ManualMatchTarget = item;
            // 优先用批准文号搜索，没有则用通用名
            var keyword = !string.IsNullOrWhiteSpace(item.ApprovalNo) ? item.ApprovalNo : item.PhysicName;
            // The reference exists only after the selector has rendered once. Until then, nothing
            // opens and the target just stays set.
            if (UcGoodsDrawerSelect != null)
            {
                await UcGoodsDrawerSelect.OpenAsync(keyword);
            }
        }

        /// <summary>
        /// 在商品资料界面选中商品后回调 — 核心验证逻辑
        /// 验证流程：
        ///   1. 若当前追溯码尚无映射商品，或目标商品与已映射商品相同 → 直接接受
        ///   2. 否则查出原商品的其他 DI 码绑定
        ///   3. 若没有其他绑定 → 直接接受切换（仅单码）
        ///   4. 若有 → 弹 SwapConfirmModal，让用户决定换货策略
        /// </summary>
        /// <param name="goods">用户选中的商品</param>
        /// <remarks>
        /// 这里必须把 ManualMatchTarget 局部捕获到本地变量：
        /// await 任何 IO 后它可能已被后一次点击覆盖，会导致商品被赋到错误的行上。
        /// </remarks>
        private async Task OnManualGoodsSelected(GoodsBaseinfoDto goods)
        {
            // Ignores a callback that has no pending row or no goods, for example a selection made
            // without first clicking a row.
            if (ManualMatchTarget == null || goods == null) return;

            var item = ManualMatchTarget;
            ManualMatchTarget = null; // 立即清零，避免下一次点击的 ManualMatchTarget 被错误覆盖

            // ========== 步骤 1：查出当前追溯码行的现有匹配商品 ==========
            // 尚无映射，或选的就是原来的同一个商品，无需校验
            var oldGoodsId = await Task.Run(() =>
                TraceImportService.GetCurrentMappingGoodsId(item.TraceCode, item.CodeLevel));
            // The current mapping for this trace code and code level is looked up with the
            // synchronous call run inside Task.Run. If there is no mapping, or the chosen goods is
            // the one already mapped, the match is accepted with no swap policy and no previous
            // goods id.
            if (!oldGoodsId.HasValue || oldGoodsId.Value == goods.Id)
            {
                // SetManualMatch attaches the goods to the row. The policy and previous id are
                // then reset, so a swap choice made earlier on this row does not carry over.
                TraceImportService.SetManualMatch(item, goods);
                item.SwapPolicy = DICodeSwapPolicy.None;
                item.PreviousGoodsId = null;
                await MessageService.Success($"已匹配商品: {goods.GoodName}");
                await InvokeAsync(StateHasChanged);
                return;
            }

            // ========== 步骤 2：查出原商品已绑定的其他 DI 码明细 ==========
            var otherDICodes = await Task.Run(() =>
                TraceImportService.GetOtherDICodesForGoods(oldGoodsId.Value, item.TraceCode));

            // ========== 步骤 3：无冲突场景 → 直接接受切换 ==========
            if (otherDICodes.Count == 0)
            {
                // The old goods has no other DI-code bindings, so the swap affects only this code.
                // SingleOnly is recorded together with the old goods id, so the import knows which
                // binding is being replaced.
                TraceImportService.SetManualMatch(item, goods);
                item.SwapPolicy = DICodeSwapPolicy.SingleOnly;
                item.PreviousGoodsId = oldGoodsId;
                await MessageService.Success($"已切换到: {goods.GoodName}");
                await InvokeAsync(StateHasChanged);
                return;
            }

            // ========== 步骤 4：存在冲突 → 呈现 UI 弹窗让用户决策 ==========
            // 旧商品的存根 DTO：查不到时用占位名称兜底
            var oldGoods = (await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoById(oldGoodsId.Value)))?.Adapt<GoodsBaseinfoDto>();
            // The old goods is loaded and mapped to a DTO with Mapster's Adapt. If it cannot be
            // found, a placeholder with the old id is built, so the confirm modal can still show
            // both sides.
            if (oldGoods == null)
            {
                oldGoods = new GoodsBaseinfoDto
                {
                    Id = oldGoodsId.Value,
                    GoodCode = "?",
                    GoodName = "(未知商品)",
                };
            }

            // The pending data is stored before the modal opens, because the modal's confirm and
            // cancel callbacks receive only the policy or nothing at all.
            SwapPendingItem = item;
            SwapPendingNewGoods = goods;
            SwapPendingOldGoodsId = oldGoodsId;

            // If the modal has not rendered yet, nothing opens. The pending fields stay set and
            // the row keeps its old match.
            if (UcSwapConfirmModal != null)
            {
                // The modal receives the code, its level, both goods and the other DI codes bound
                // to the old goods, so the user can choose a policy.
                await UcSwapConfirmModal.OpenAsync(item.TraceCode, item.CodeLevel, oldGoods, goods, otherDICodes);
            }
        }

        /// <summary>
        /// 用户在 SwapConfirmModal 里做出最终决策 —— 应用到当前追溯码行
        /// </summary>
        /// <param name="policy">用户选择的策略</param>
        /// <remarks>
        /// 从 SwapPendingItem 取回开窗时正在操作的那一行再改写。
        /// </remarks>
        private async Task OnSwapPolicyConfirmed(DICodeSwapPolicy policy)
        {
            // Acts only when all three pending fields are present. A repeated confirm after they
            // were cleared does nothing.
            if (SwapPendingItem == null || SwapPendingNewGoods == null || !SwapPendingOldGoodsId.HasValue)
                return;

            // The pending values are copied to locals and then cleared, so a new selection can
            // start with an empty pending state.
            var item = SwapPendingItem;
            var goods = SwapPendingNewGoods;
            var oldGoodsId = SwapPendingOldGoodsId.Value;

            SwapPendingItem = null;
            SwapPendingNewGoods = null;
            SwapPendingOldGoodsId = null;

            // The chosen policy and the old goods id are stored on the row, for use when the
            // mappings are persisted and the details converted.
            TraceImportService.SetManualMatch(item, goods);
            item.SwapPolicy = policy;
            item.PreviousGoodsId = oldGoodsId;

            // Only ClearOldGoods produces the longer message, which warns that all DI bindings of
            // the old goods will be cleared at import.
            var msg = policy == DICodeSwapPolicy.ClearOldGoods
                ? $"已切换到 {goods.GoodName}，将在导入时清空原商品所有 DI 绑定"
                : $"已切换到 {goods.GoodName}";
            await MessageService.Success(msg);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 用户在 SwapConfirmModal 里选择"取消"—— 什么都不做，保留原匹配状态（取消换货）
        /// </summary>
        private Task OnSwapCancelled()
        {
            // Only the pending state is dropped. The row keeps its earlier match, because
            // SetManualMatch is never called before the modal's confirmation.
            SwapPendingItem = null;
            SwapPendingNewGoods = null;
            SwapPendingOldGoodsId = null;
            // Completed synchronously, since there is nothing to await.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 快捷新增商品 —— 品名/商品名预填追溯码品名，弹层供用户确认保存，
        /// 保存后回调 OnQuickAddGoodsCreated 把新商品绑定到当前匹配行
        /// </summary>
        private async Task OnQuickAddClick(TraceCodeMatchItem item)
        {
            // 无批准文号则无法快捷新增
            if (string.IsNullOrWhiteSpace(item.ApprovalNo))
            {
                // The same rule makes the render show a disabled add link for rows without an
                // approval number. This check also covers any other way of reaching the handler.
                await MessageService.Warning("追溯码无批准文号，无法快捷新增，请改用[选择]在商品资料里挑选");
                return;
            }
            // The row is remembered for the creation callback, which receives only the new goods.
            QuickAddTarget = item;
            if (UcGoodsQuickAddModal != null)
            {
                // RowIndex is the 1-based position of the row in MatchItems. For example, the
                // third row gives 3. The goods name prefers the product name and falls back to the
                // generic name.
                await UcGoodsQuickAddModal.OpenAsync(new GoodsQuickAddModal.QuickAddPrefillData
                {
                    RowIndex = MatchItems.IndexOf(item) + 1,
                    // 品名优先用 payload 的 prodName（真实商品名），兜底用通用名 physicName
                    GoodName = !string.IsNullOrWhiteSpace(item.ProdName) ? item.ProdName : item.PhysicName,
                    ProductName = item.PhysicName,
                    ApprovalNo = item.ApprovalNo,
                    BatchNo = item.ProduceBatchNo,
                    PackageSpec = item.PackageSpec,
                    Manufacturer = item.ProductEntName,
                });
            }
        }

        /// <summary>
        /// 快捷新增商品成功回调 —— 把新商品绑定到当前匹配行并刷新表格
        /// </summary>
        private async Task OnQuickAddGoodsCreated(GoodsBaseinfoDto goods)
        {
            // The newly created goods is bound straight to the pending row. The mapping-conflict
            // lookup done in OnManualGoodsSelected does not run here, and the row's swap fields
            // are left as they were.
            if (QuickAddTarget != null && goods != null)
            {
                TraceImportService.SetManualMatch(QuickAddTarget, goods);
                // The target is cleared only after a successful binding. A null goods leaves it
                // pending.
                QuickAddTarget = null;
                await InvokeAsync(StateHasChanged); // 刷新匹配表格显示新商品
            }
        }

        /// <summary>
        /// 修补供货商（异常提示条的「新增 / 匹配」按钮）—— 强制指定模式弹快捷 Modal
        /// </summary>
        private async Task OnSupplierQuickFixClick(SupplierQuickAddModal.ForcedModeType forcedMode)
        {
            // The sender name is captured when step 2 starts. If the bill had none, the modal
            // cannot be prefilled, so the user is only warned.
            if (string.IsNullOrWhiteSpace(CurrentFromEntName))
            {
                await MessageService.Warning("发货企业名称为空，无法快捷补充供货商");
                return;
            }
            if (UcSupplierQuickAddModal != null)
            {
                // ForcedMode comes from the two links next to the red supplier tag: CreateNew for
                // the add link and UpdateRefEntId for the match link.
                await UcSupplierQuickAddModal.OpenAsync(new SupplierQuickAddModal.SupplierQuickPrefillData
                {
                    FromEntName = CurrentFromEntName,
                    FromRefUserId = CurrentFromRefUserId,
                    ForcedMode = forcedMode,
                });
            }
        }

        /// <summary>
        /// 供货商快捷新增 / 更新后回调 —— 把匹配结果同步到追溯码导入组件，
        /// 导入时直接用这个 SupplierId，无需再走一遍匹配逻辑
        /// </summary>
        private async Task OnSupplierQuickAddSaved(SupplierDto supplier)
        {
            // The saved supplier replaces the matched supplier, and the error is cleared so the
            // red tag and links disappear. If every row also has goods, the confirm button becomes
            // enabled.
            if (supplier == null) return;
            MatchedSupplierId = supplier.Id.ToString();
            MatchedSupplierName = supplier.SupplierName;
            SupplierMatchError = string.Empty;
            await InvokeAsync(StateHasChanged);
        }
        #endregion

        #region Step 3 - 根据选择结果进行导入并做结果总览

        /// <summary>
        /// 确认导入 — 根据导入目标类型转换为入库明细或收货明细
        /// </summary>
        private async Task OnConfirmImportClick()
        {
            try
            {
                // The button shows its loading state while persistence and conversion run.
                Importing = true;
                StateHasChanged();

                // 导入前先落库追溯码↔商品映射
                // 持久化失败不影响本次入库导入（仅提示警告）
                try
                {
                    // Code-to-goods mappings, including swap policies, are saved before
                    // conversion, with the synchronous call run inside Task.Run. A failure only
                    // produces a warning and the import continues.
                    await Task.Run(() => TraceImportService.PersistGoodsDICodeMappings(MatchItems));
                }
                catch (Exception ex)
                {
                    await MessageService.Warning("追溯码-商品对照关系保存失败（不影响本次入库）：" + ex.Message);
                }

                // The supplier id and name go into the result. The id is also set on the main DTO
                // used for conversion.
                var result = new TraceCodeImportResult
                {
                    SupplierId = MatchedSupplierId,
                    SupplierName = MatchedSupplierName,
                };

                // Only the exact value "takeover" produces receiving details. Any other value,
                // including "buyin", produces purchase-in details.
                if (ImportTargetType == "takeover")
                {
                    // 不采接收 — 转换为收货单明细
                    var takeoverMainDto = ModelCreator.Create<TakeoverMainDto>();
                    // ModelCreator builds a fresh main DTO. It is given the supplier id before the
                    // match rows are converted against it.
                    takeoverMainDto.SupplierId = MatchedSupplierId;
                    result.TakeoverDetails = TraceImportService.ConvertToTakeoverDetails(MatchItems, takeoverMainDto);
                }
                else
                {
                    // 采购入库 — 转换为采购入库明细
                    var buyinMainDto = ModelCreator.Create<BuyinMainDto>();
                    buyinMainDto.SupplierId = MatchedSupplierId;
                    // Only one of the two detail lists is filled, and BuildVerifyItems reads
                    // whichever one is present.
                    result.BuyinDetails = TraceImportService.ConvertToBuyinDetails(MatchItems, buyinMainDto);
                }

                // 回调父组件
                await OnImportConfirmed.InvokeAsync(result);

                // 导入成功 → 切到追溯码确认视图
                BuildVerifyItems(result);
                // Step 3 is shown only after the parent callback has returned and the verify rows
                // are built. If the parent throws, the catch reports it and the drawer stays on
                // step 2. The success message uses ImportedGoodsCount, which BuildVerifyItems has
                // just set.
                CurrentStep = 3;
                await MessageService.Success($"已导入 {ImportedGoodsCount} 种商品，请扫码复核实物追溯码");
            }
            catch (Exception ex)
            {
                // Errors from conversion or from the parent callback end up here. The mapping
                // persistence above has already run by then.
                await MessageService.Error("导入失败: " + ex.Message);
            }
            finally
            {
                // Cleared on every path, so the button can be pressed again.
                Importing = false;
                StateHasChanged();
            }
        }
        /// <summary>
        /// 从导入结果构建追溯码确认视图的扁平追溯码列表
        /// </summary>
        private void BuildVerifyItems(TraceCodeImportResult result)
        {
            // Rebuilds both collections from scratch, so repeated imports do not pile up rows.
            VerifyItems = new();
            VerifyEntityMap = new();

            // 从入库/收货明细的 MonCodeList 收集追溯码
            var allGoods = new List<(string GoodName, List<TradeMoncodeEntity>? MonCodeList)>();
            // Both detail lists are gathered into one list. The display name falls back from
            // GoodName to GoodCode to an empty string.
            if (result?.TakeoverDetails != null)
                foreach (var d in result.TakeoverDetails)
                    allGoods.Add((d.GoodName ?? d.GoodCode ?? string.Empty, d.MonCodeList));
            if (result?.BuyinDetails != null)
                foreach (var d in result.BuyinDetails)
                    allGoods.Add((d.GoodName ?? d.GoodCode ?? string.Empty, d.MonCodeList));

            // Counts detail rows before filtering, so rows with no codes still count as imported
            // goods.
            ImportedGoodsCount = allGoods.Count;

            foreach (var (goodName, monCodes) in allGoods)
            {
                // Detail rows with no code list add no verify rows.
                if (monCodes == null) continue;
                foreach (var moncodeEntity in monCodes)
                {
                    // Code is preferred and MonCode is the fallback. Entities with neither are
                    // skipped entirely.
                    var code = moncodeEntity.Code ?? moncodeEntity.MonCode ?? string.Empty;
                    if (string.IsNullOrEmpty(code)) continue;

                    // The verified state starts from the entity's IsVerify, so codes that are
                    // already verified show as done.
                    VerifyItems.Add(new TraceCodeDetailItem
                    {
                        Code = code,
                        GoodName = goodName,
                        BatchNo = moncodeEntity.BatchNo ?? string.Empty,
                        CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(moncodeEntity.CodeLevel),
                        IsVerified = moncodeEntity.IsVerify,
                    });

                    // 一码多条：同一追溯码可能对应多条 entity
                    if (!VerifyEntityMap.TryGetValue(code, out var entities))
                    {
                        // The first entity seen for a code creates the list. Later entities with
                        // the same code are added to it. Example: code X on two details gives two
                        // verify rows and a list of two entities.
                        entities = new List<TradeMoncodeEntity>();
                        VerifyEntityMap[code] = entities;
                    }
                    entities.Add(moncodeEntity);
                }
            }
        }

        /// <summary>
        /// 复核区数据有变（扫码命中 / 手动核销 / 删除）→ 把核验状态同步回缓存的 entity。
        /// 这些 entity 与导入结果共用同一实例，此处无需再调 DAL。
        /// </summary>
        private async Task OnVerifyWorkspaceChanged()
        {
            // Writes each row's IsVerified to every entity that shares its code. When a code has
            // several rows, the last row in the list decides the final value for all of them.
            foreach (var item in VerifyItems)
            {
                if (VerifyEntityMap.TryGetValue(item.Code, out var entities))
                {
                    foreach (var entity in entities)
                        entity.IsVerify = item.IsVerified;
                }
            }
            // Re-renders so the verified row styles, status tags and footer counts update.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 完成复核 —— 关闭抽屉并提示核验进度
        /// </summary>
        private async Task OnFinishClick()
        {
            // Counts are taken before hiding the drawer. The summary appears only when there were
            // codes. The hidden state also stops the scanner on the next render.
            var total = VerifyItems.Count;
            var verified = VerifyItems.Count(c => c.IsVerified);
            DrawerVisible = false;
            if (total > 0)
                await MessageService.Success($"导入完成，已核验 {verified}/{total} 个追溯码");
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 追溯码表格行样式：已核验行加高亮样式，待核验无样式
        /// </summary>
        private string? SetVerifyRowClass(TraceCodeDetailItem item)
            => item is { IsVerified: true } ? "trace-row-verified" : null;
        #endregion

        #region 扫码枪接入（JS 全局监听 → 组件原生处理）

        /// <summary>
        /// Records whether the JS listener was successfully started, so start and stop are each
        /// called only once per display of step 3.
        /// </summary>
        private bool ScannerStarted; // 本次打开已启动（抽屉关闭时复位）

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // 追溯码确认界面就绪 → 启动 JS 全局扫码枪监听；离开该界面则停止
            var showVerify = DrawerVisible && CurrentStep == 3;
            // The listener starts only while the drawer is visible on step 3. If the JS call
            // fails, the flag stays false and the next render tries again.
            if (showVerify && !ScannerStarted)
            {
                try
                {
                    // Calls the start function of the global jalvanorTraceCodeScanner JS object.
                    await JSRuntime.InvokeVoidAsync("jalvanorTraceCodeScanner.start");
                    ScannerStarted = true;
                }
                catch { }
            }
            else if (!showVerify && ScannerStarted)
            {
                // Leaving step 3 or closing the drawer stops a running listener.
                await StopGlobalScannerAsync();
            }
        }

        private async Task StopGlobalScannerAsync()
        {
            // Returns early when nothing was started, so dispose and repeated renders do not call
            // stop twice.
            if (!ScannerStarted) return;
            try { await JSRuntime.InvokeVoidAsync("jalvanorTraceCodeScanner.stop"); }
            catch { }
            // Reset even when the JS stop call throws, so a later return to step 3 starts the
            // listener again.
            ScannerStarted = false;
        }

        /// <summary>
        /// Stops the listener when the component is removed, for example while step 3 is still
        /// open.
        /// </summary>
        public async ValueTask DisposeAsync()
            => await StopGlobalScannerAsync();

        #endregion

        #region 布局

        /// <summary>
        /// Builds the markup by hand. Sequence numbers are fixed per call site, so the diff stays
        /// stable. The drawer body renders one step block picked by CurrentStep. The four child
        /// pickers and modals are rendered outside the drawer on every pass, so their references
        /// are always captured.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Ant.Drawer>(0);
            // The title is a single space passed through the OneOf cast. DrawerStepsHeader renders
            // the visible title.
            builder.AddAttribute(1, "Title", (OneOf<RenderFragment, string>)" ");
            builder.AddAttribute(2, "Visible", DrawerVisible);
            // Fixed 1240-pixel width, opening from the right.
            builder.AddAttribute(3, "Width", 1240);
            builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, OnCloseClick));
            builder.AddAttribute(5, "Placement", "right");
            // Neither the built-in close icon nor a mask click closes the drawer. Closing happens
            // only through the header's close action or the finish button.
            builder.AddAttribute(6, "Closable", false);
            builder.AddAttribute(7, "MaskClosable", false);
            builder.AddAttribute(8, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%; background:#fff;");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                // The header shows the step labels and current step. Its back button appears only
                // on step 2, where it returns to bill selection.
                content.OpenComponent<DrawerStepsHeader>(10);
                content.AddAttribute(11, "Title", "码上放心导入");
                content.AddAttribute(12, "Steps", StepDefs);
                content.AddAttribute(13, "Current", CurrentStep);
                content.AddAttribute(14, "ShowBack", CurrentStep == 2);
                content.AddAttribute(15, "BackText", "重选单据");
                content.AddAttribute(16, "OnBackClick", EventCallback.Factory.Create(this, OnStepBackClick));
                content.AddAttribute(17, "OnCloseClick", EventCallback.Factory.Create(this, OnCloseClick));
                content.CloseComponent();

                // CurrentStep is always 1, 2 or 3, so exactly one of these blocks renders.
                if (CurrentStep == 1)
                {
                    BuildBillStep(content);
                }
                if (CurrentStep == 2)
                {
                    BuildMatchStep(content);
                }
                if (CurrentStep == 3)
                {
                    BuildVerifyStep(content);
                }
            }));
            builder.CloseComponent();

            // The shared CSS is emitted as raw markup next to the drawer on every render.
            builder.AddMarkupContent(571, DrawerStyles);

            // Single-pick goods selector. Its selection goes to OnManualGoodsSelected, which uses
            // ManualMatchTarget to find the row.
            builder.OpenComponent<GoodsDrawerSelect>(572);
            builder.AddAttribute(573, "Mode", GoodsDrawerSelect.PickMode.Single);
            builder.AddAttribute(574, "OnGoodsSelected", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnManualGoodsSelected));
            // The reference is filled after the first render. Until then, the null checks in the
            // click handlers skip opening.
            builder.AddComponentReferenceCapture(575, value => UcGoodsDrawerSelect = (GoodsDrawerSelect)value);
            builder.CloseComponent();

            // Quick-add modal. A saved goods comes back through OnQuickAddGoodsCreated.
            builder.OpenComponent<GoodsQuickAddModal>(577);
            builder.AddAttribute(578, "OnGoodsCreated", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnQuickAddGoodsCreated));
            builder.AddComponentReferenceCapture(579, value => UcGoodsQuickAddModal = (GoodsQuickAddModal)value);
            builder.CloseComponent();

            // Supplier modal. A saved supplier replaces the matched supplier through
            // OnSupplierQuickAddSaved.
            builder.OpenComponent<SupplierQuickAddModal>(581);
            builder.AddAttribute(582, "OnSupplierSaved", EventCallback.Factory.Create<SupplierDto>(this, OnSupplierQuickAddSaved));
            builder.AddComponentReferenceCapture(583, value => UcSupplierQuickAddModal = (SupplierQuickAddModal)value);
            builder.CloseComponent();

            // Swap-confirm modal. Its two callbacks consume or discard the swap-pending fields.
            builder.OpenComponent<DICodeSwapConfirmModal>(585);
            builder.AddAttribute(586, "OnConfirmed", EventCallback.Factory.Create<DICodeSwapPolicy>(this, OnSwapPolicyConfirmed));
            builder.AddAttribute(587, "OnCancelled", EventCallback.Factory.Create(this, OnSwapCancelled));
            builder.AddComponentReferenceCapture(588, value => UcSwapConfirmModal = (DICodeSwapConfirmModal)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Step 1：查询条件 + 上游出库单表格 + 分页 + 下一步
        /// </summary>
        private void BuildBillStep(RenderTreeBuilder content)
        {
            // Step 1 layout: a filter row, the bill table with a loading overlay, the custom pager
            // bar and, when rows are selected, a footer with the next button.
            content.OpenElement(18, "div");
            content.AddAttribute(19, "class", "trace-step-body");

            content.OpenElement(20, "div");
            content.AddAttribute(21, "class", "trace-step-filter");
            content.OpenElement(22, "div");
            content.AddAttribute(23, "style", "display: flex; gap: 12px; align-items: center; flex-wrap: nowrap;");
            content.AddMarkupContent(24, "<span style=\"white-space:nowrap;\">时间范围:</span>");

            // Each date picker writes back through its ValueChanged lambda. Nothing reloads until
            // the user queries.
            content.OpenComponent<EditableDatePicker<DateTime?>>(25);
            content.AddAttribute(26, "Style", "width: 140px");
            content.AddAttribute(27, "Format", "yyyy-MM-dd");
            content.AddAttribute(28, "Value", vStartDate);
            content.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartDate = value));
            content.CloseComponent();

            content.AddMarkupContent(31, "<span>~</span>");

            content.OpenComponent<EditableDatePicker<DateTime?>>(32);
            content.AddAttribute(33, "Style", "width: 140px");
            content.AddAttribute(34, "Format", "yyyy-MM-dd");
            content.AddAttribute(35, "Value", vEndDate);
            content.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            content.CloseComponent();

            content.AddMarkupContent(38, "<span style=\"white-space:nowrap; margin-left:8px;\">单据号:</span>");

            // Pressing Enter runs the same query as the button, starting again at page 1.
            content.OpenComponent<Ant.Input<string>>(39);
            content.AddAttribute(40, "Placeholder", "输入单据号");
            content.AddAttribute(41, "Style", "width: 160px");
            content.AddAttribute(42, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnQueryBillsClick));
            content.AddAttribute(43, "Value", vBillCode);
            content.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillCode = value));
            content.AddAttribute(45, "ValueExpression", (Expression<Func<string>>)(() => vBillCode));
            content.CloseComponent();

            content.AddMarkupContent(47, "<span style=\"white-space:nowrap; margin-left:8px;\">状态:</span>");

            // The radio values match the status codes sent to the service: empty for all, "1"
            // pending, "2" confirmed.
            content.OpenComponent<Ant.RadioGroup<string>>(48);
            content.AddAttribute(49, "ButtonStyle", Ant.RadioButtonStyle.Solid);
            content.AddAttribute(50, "Class", "audit-status-radio");
            content.AddAttribute(51, "Value", vStatus);
            content.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vStatus = value));
            content.AddAttribute(53, "ValueExpression", (Expression<Func<string>>)(() => vStatus));
            content.AddAttribute(54, "ChildContent", (RenderFragment)(radios =>
            {
                // Each radio uses five sequence numbers, from its start to start+4, so the calls
                // are placed 6 apart.
                AddStatusRadio(radios, 55, "", "全部");
                AddStatusRadio(radios, 61, "1", "待确认");
                AddStatusRadio(radios, 67, "2", "已确认");
            }));
            content.CloseComponent();

            // The query button shows its loading state from QueryLoading while a load runs.
            content.OpenComponent<Ant.Button>(73);
            content.AddAttribute(74, "Type", "primary");
            content.AddAttribute(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnQueryBillsClick));
            content.AddAttribute(76, "Loading", QueryLoading);
            content.AddAttribute(77, "Icon", "search");
            content.AddAttribute(78, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(79, "查询")));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(81, "div");
            content.AddAttribute(82, "class", "trace-step-table-area");
            // Built-in pagination, toolbar and buttons are switched off. Paging is handled by the
            // custom bar below, and the table only shows the current BillRows.
            content.OpenComponent<BB.Table<UpOutBillRow>>(83);
            content.AddAttribute(84, "Items", (IEnumerable<UpOutBillRow>)BillRows);
            content.AddAttribute(85, "IsBordered", true);
            content.AddAttribute(86, "ShowEmpty", true);
            content.AddAttribute(87, "EmptyText", "请设置时间范围后点击查询");
            content.AddAttribute(88, "IsMultipleSelect", false);
            content.AddAttribute(89, "ShowToolbar", false);
            content.AddAttribute(90, "ShowSearch", false);
            content.AddAttribute(91, "ShowExtendButtons", false);
            content.AddAttribute(92, "ShowDefaultButtons", false);
            content.AddAttribute(93, "IsPagination", false);
            content.AddAttribute(94, "ScrollMode", BB.ScrollMode.Virtual);
            content.AddAttribute(95, "Height", (int?)0);
            content.AddAttribute(96, "style", "height: 100%;");
            content.AddAttribute(97, "TableColumns", (RenderFragment<UpOutBillRow>)(context => columns =>
            {
                // Checkbox column. A change goes to OnRowChecked instead of the bound field, so
                // the whole bill is toggled and other bills are cleared.
                AddTableColumn<UpOutBillRow, bool>(columns, 98, "", 50,
                    context.IsChecked, value => context.IsChecked = value, () => context.IsChecked,
                    align: BB.Alignment.Center,
                    template: item => cell =>
                    {
                        cell.OpenComponent<Ant.Checkbox>(0);
                        cell.AddAttribute(1, "Checked", item.Row.IsChecked);
                        cell.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => OnRowChecked(item.Row, v)));
                        cell.CloseComponent();
                    });
                // Plain text columns. Each passes the row's getter, setter and expression, as
                // AddTableColumn requires.
                AddTableColumn<UpOutBillRow, string>(columns, 110, "单据号", 160,
                    context.BillCode, value => context.BillCode = value, () => context.BillCode);
                AddTableColumn<UpOutBillRow, string>(columns, 120, "药品名称", 180,
                    context.PhysicName, value => context.PhysicName = value, () => context.PhysicName);
                AddTableColumn<UpOutBillRow, string>(columns, 130, "批号", 100,
                    context.ProduceBatchNo, value => context.ProduceBatchNo = value, () => context.ProduceBatchNo);
                AddTableColumn<UpOutBillRow, string>(columns, 140, "数量", 70,
                    context.CodeCount, value => context.CodeCount = value, () => context.CodeCount,
                    align: BB.Alignment.Right);
                AddTableColumn<UpOutBillRow, string>(columns, 150, "出库时间", 100,
                    context.BillTime, value => context.BillTime = value, () => context.BillTime);
                // A status of "2" shows a green confirmed tag. Any other value shows a gold
                // pending tag.
                AddTableColumn<UpOutBillRow, string>(columns, 160, "状态", 80,
                    context.Status, value => context.Status = value, () => context.Status,
                    template: item => cell =>
                    {
                        cell.OpenComponent<Ant.Tag>(0);
                        cell.AddAttribute(1, "Color", item.Row.Status == "2" ? "green" : "gold");
                        cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag =>
                            tag.AddContent(3, item.Row.Status == "2" ? "已确认" : "待确认")));
                        cell.CloseComponent();
                    });
            }));
            content.CloseComponent();
            // The overlay is drawn inside the table area only while a load runs.
            if (QueryLoading)
            {
                content.AddMarkupContent(157, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                            <span>正在查询上游单据...</span></div></div>");
            }
            content.CloseElement();

            // 分页栏
            content.OpenElement(159, "div");
            // Custom pager: first/previous, numbered pages with ellipses, next/last, a summary,
            // and a page-size picker.
            content.AddAttribute(160, "class", "drawer-pager-bar");
            content.OpenElement(161, "div");
            content.AddAttribute(162, "class", "drawer-pager-main");
            content.OpenElement(163, "div");
            content.AddAttribute(164, "class", "drawer-pager-nav");

            // First and previous are disabled on page 1. ChangePageAsync would ignore those clicks
            // anyway, because of its clamp.
            AddPagerButton(content, 165, "首页", vPagerInfo.PageIndex <= 1, () => ChangePageAsync(1));
            AddPagerButton(content, 172, "上一页", vPagerInfo.PageIndex <= 1, () => ChangePageAsync(vPagerInfo.PageIndex - 1));
            // Renders the list from GetVisiblePages. Numbers become buttons, with the current page
            // marked active, and nulls become ellipses.
            foreach (var visiblePage in GetVisiblePages())
            {
                if (visiblePage.HasValue)
                {
                    // Copied to a local inside the loop, so each button's lambda keeps its own
                    // page number.
                    var pg = visiblePage.Value;
                    content.OpenElement(178, "button");
                    content.AddAttribute(179, "type", "button");
                    content.AddAttribute(180, "class", "drawer-page-btn " + (pg == vPagerInfo.PageIndex ? "active" : ""));
                    content.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(pg)));
                    content.AddContent(182, pg);
                    content.CloseElement();
                }
                else
                {
                    content.AddMarkupContent(183, "<span class=\"drawer-page-ellipsis\">...</span>");
                }
            }
            // Next and last are disabled on the final page, as computed by TotalPages.
            AddPagerButton(content, 184, "下一页", vPagerInfo.PageIndex >= TotalPages, () => ChangePageAsync(vPagerInfo.PageIndex + 1));
            AddPagerButton(content, 191, "末页", vPagerInfo.PageIndex >= TotalPages, () => ChangePageAsync(TotalPages));
            content.CloseElement();

            // Shows the total row count and the page count.
            content.OpenElement(198, "span");
            content.AddAttribute(199, "class", "drawer-pager-info");
            content.AddMarkupContent(200, "共");
            content.AddContent(201, vPagerInfo.TotalCount);
            content.AddMarkupContent(202, "条，");
            content.AddContent(203, TotalPages);
            content.AddMarkupContent(204, "页");
            content.CloseElement();

            content.AddMarkupContent(206, "<span class=\"drawer-pager-label\">每页</span>");
            // Page sizes of 20, 30, 50 and 100. A change goes to OnPageSizeChanged, which returns
            // to page 1.
            content.OpenComponent<Ant.Select<int, int>>(207);
            content.AddAttribute(208, "Value", vPagerInfo.PageSize);
            content.AddAttribute(209, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
            content.AddAttribute(210, "Style", "width: 90px;");
            content.AddAttribute(211, "Size", "small");
            content.AddAttribute(212, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(213, "AntDesign.SelectOptions");
                AddPageSizeOption(options, 214, 20);
                AddPageSizeOption(options, 218, 30);
                AddPageSizeOption(options, 222, 50);
                AddPageSizeOption(options, 226, 100);
                options.CloseElement();
            }));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            // The footer appears only while some row is checked. It shows the selected bill's
            // sender and the number of selected detail rows.
            if (BillRows.Any(r => r.IsChecked))
            {
                content.OpenElement(229, "div");
                content.AddAttribute(230, "class", "trace-step-footer trace-step-footer-success");
                content.OpenElement(231, "span");
                content.OpenComponent<Ant.Icon>(232);
                content.AddAttribute(233, "Type", "shop");
                content.AddAttribute(234, "Theme", "outline");
                content.AddAttribute(235, "Style", "color:#52c41a; margin-right:6px;");
                content.CloseComponent();
                content.AddMarkupContent(236, " 发货企业: ");
                content.OpenElement(237, "b");
                content.AddContent(238, SelectedFromEntName);
                content.CloseElement();
                content.AddMarkupContent(239, " &nbsp; 已选 ");
                content.OpenElement(240, "b");
                content.AddContent(241, BillRows.Count(r => r.IsChecked));
                content.CloseElement();
                content.AddMarkupContent(242, " 条商品");
                content.CloseElement();

                content.OpenComponent<Ant.Button>(244);
                content.AddAttribute(245, "Type", "primary");
                content.AddAttribute(246, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextToMatchClick));
                content.AddAttribute(247, "Icon", "arrow-right");
                content.AddAttribute(248, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(249, "下一步: 匹配商品")));
                content.CloseComponent();
                content.CloseElement();
            }
            content.CloseElement();
        }

        /// <summary>
        /// Step 2：供货商匹配结果 + 商品匹配表格 + 确认导入
        /// </summary>
        private void BuildMatchStep(RenderTreeBuilder content)
        {
            // Step 2 layout: a supplier header, then either a spinner or the match table with its
            // footer and the import button.
            content.OpenElement(250, "div");
            content.AddAttribute(251, "class", "trace-step-body");

            content.OpenElement(252, "div");
            content.AddAttribute(253, "class", "trace-step-filter");
            content.AddAttribute(254, "style", "display: flex; align-items: center; gap: 8px; min-height: 28px;");
            content.OpenElement(255, "span");
            content.AddAttribute(256, "style", "font-weight:600;");
            content.OpenComponent<Ant.Icon>(257);
            content.AddAttribute(258, "Type", "shop");
            content.AddAttribute(259, "Theme", "outline");
            content.AddAttribute(260, "Style", "color:#1677ff; margin-right:6px;");
            content.CloseComponent();
            content.AddMarkupContent(261, "对照结果");
            content.CloseElement();
            // A green tag when a supplier was matched. Otherwise, a red tag with the two quick-fix
            // links when there is an error. When both are empty, for example after an exception,
            // neither is shown.
            if (!string.IsNullOrEmpty(MatchedSupplierName))
            {
                content.OpenComponent<Ant.Tag>(262);
                content.AddAttribute(263, "Color", "green");
                content.AddAttribute(264, "ChildContent", (RenderFragment)(tag =>
                {
                    tag.OpenComponent<Ant.Icon>(265);
                    tag.AddAttribute(266, "Type", "check-circle");
                    tag.AddAttribute(267, "Theme", "outline");
                    tag.CloseComponent();
                    tag.AddMarkupContent(268, " 供货商: ");
                    tag.AddContent(269, MatchedSupplierName);
                }));
                content.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(SupplierMatchError))
            {
                content.OpenComponent<Ant.Tag>(270);
                content.AddAttribute(271, "Color", "red");
                content.AddAttribute(272, "ChildContent", (RenderFragment)(tag =>
                {
                    tag.OpenComponent<Ant.Icon>(273);
                    tag.AddAttribute(274, "Type", "warning");
                    tag.AddAttribute(275, "Theme", "outline");
                    tag.CloseComponent();
                    tag.AddContent(276, " ");
                    tag.AddContent(277, SupplierMatchError);
                }));
                content.CloseComponent();

                // The add link opens the supplier modal in create-new mode.
                content.OpenElement(279, "a");
                content.AddAttribute(280, "class", "btn-action-add");
                content.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnSupplierQuickFixClick(SupplierQuickAddModal.ForcedModeType.CreateNew)));
                content.AddMarkupContent(282, "立即新增");
                content.CloseElement();

                // The match link opens the supplier modal in the mode that updates an existing
                // supplier's reference id.
                content.OpenElement(284, "a");
                content.AddAttribute(285, "class", "btn-action-edit");
                content.AddAttribute(286, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnSupplierQuickFixClick(SupplierQuickAddModal.ForcedModeType.UpdateRefEntId)));
                content.AddMarkupContent(287, "立即匹配");
                content.CloseElement();
            }
            content.CloseElement();

            // The spinner replaces the table and footer while OnNextToMatchClick is running.
            if (MatchLoading)
            {
                content.OpenElement(288, "div");
                content.AddAttribute(289, "class", "trace-step-table-area");
                content.AddAttribute(290, "style", "display: flex; align-items: center; justify-content: center;");
                content.OpenComponent<Ant.Spin>(291);
                content.AddAttribute(292, "Tip", "正在匹配商品追溯码...");
                content.CloseComponent();
                content.CloseElement();
            }
            else
            {
                content.OpenElement(293, "div");
                content.AddAttribute(294, "class", "trace-step-table-area");
                content.OpenComponent<BB.Table<TraceCodeMatchItem>>(295);
                content.AddAttribute(296, "Items", (IEnumerable<TraceCodeMatchItem>)MatchItems);
                content.AddAttribute(297, "IsBordered", true);
                content.AddAttribute(298, "ShowEmpty", true);
                content.AddAttribute(299, "EmptyText", "无药品信息");
                content.AddAttribute(300, "IsMultipleSelect", false);
                content.AddAttribute(301, "ShowToolbar", false);
                content.AddAttribute(302, "ShowSearch", false);
                content.AddAttribute(303, "ShowExtendButtons", false);
                content.AddAttribute(304, "ShowDefaultButtons", false);
                content.AddAttribute(305, "IsPagination", false);
                content.AddAttribute(306, "ScrollMode", BB.ScrollMode.Virtual);
                content.AddAttribute(307, "Height", (int?)0);
                content.AddAttribute(308, "style", "height: 100%;");
                content.AddAttribute(309, "TableColumns", (RenderFragment<TraceCodeMatchItem>)(context => columns =>
                {
                    // The row number is computed from the row's position in MatchItems, not read
                    // from its RowIndex field.
                    AddTableColumn<TraceCodeMatchItem, int>(columns, 310, "序号", 55,
                        context.RowIndex, value => context.RowIndex = value, () => context.RowIndex,
                        align: BB.Alignment.Center,
                        template: item => cell => cell.AddContent(0, MatchItems.IndexOf(item.Row) + 1));
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 320, "药品名称(平台)", 150,
                        context.PhysicName, value => context.PhysicName = value, () => context.PhysicName);
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 330, "批准文号", 140,
                        context.ApprovalNo, value => context.ApprovalNo = value, () => context.ApprovalNo);
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 340, "批号", 100,
                        context.ProduceBatchNo, value => context.ProduceBatchNo = value, () => context.ProduceBatchNo);
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 350, "包装规格", 140,
                        context.PackageSpec, value => context.PackageSpec = value, () => context.PackageSpec);
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 360, "数量", 70,
                        context.CodeCount, value => context.CodeCount = value, () => context.CodeCount,
                        align: BB.Alignment.Right);
                    // Tag colour follows the status text: green for assigned, gold for
                    // approximate, orange for duplicates, and red for anything else, including
                    // unmatched.
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 370, "匹配状态", 100,
                        context.MatchStatus, value => context.MatchStatus = value, () => context.MatchStatus,
                        template: item => cell =>
                        {
                            var color = item.Row.MatchStatus switch
                            {
                                "已赋码" => "green",
                                "近似匹配" => "gold",
                                "存在重复项" => "orange",
                                _ => "red"
                            };
                            cell.OpenComponent<Ant.Tag>(0);
                            cell.AddAttribute(1, "Color", color);
                            cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, item.Row.MatchStatus)));
                            cell.CloseComponent();
                        });
                    // Shows the matched local goods as a code tag followed by its name. A dash
                    // marks a row with no goods yet.
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 380, "本地商品", 220,
                        context.MatchedGoodsName, value => context.MatchedGoodsName = value, () => context.MatchedGoodsName,
                        template: item => cell =>
                        {
                            if (item.Row.MatchedGoods != null)
                            {
                                cell.OpenComponent<Ant.Tag>(0);
                                cell.AddAttribute(1, "Color", "blue");
                                cell.AddAttribute(2, "Style", "margin-right: 6px;");
                                cell.AddAttribute(3, "ChildContent", (RenderFragment)(tag => tag.AddContent(4, item.Row.MatchedGoods.GoodCode)));
                                cell.CloseComponent();
                                cell.AddContent(5, item.Row.MatchedGoods.GoodName);
                                return;
                            }
                            cell.AddMarkupContent(6, "<span style=\"color:#bfbfbf;\">—</span>");
                        });
                    // A fixed action column. The pick link reads "选择" for an unmatched row and
                    // "换货" for a matched row. The add link is a disabled placeholder when the row
                    // lacks an approval number, the same rule OnQuickAddClick enforces.
                    AddTableColumn<TraceCodeMatchItem, string>(columns, 390, "操作", 135,
                        context.Actions, value => context.Actions = value, () => context.Actions,
                        align: BB.Alignment.Center, isFixed: true,
                        template: item => cell =>
                        {
                            cell.OpenElement(0, "div");
                            cell.AddAttribute(1, "class", "action-btns");
                            cell.OpenElement(2, "a");
                            cell.AddAttribute(3, "class", "btn-action-edit");
                            cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnManualMatchClick(item.Row)));
                            cell.AddContent(5, item.Row.MatchedGoods == null ? "选择" : "换货");
                            cell.CloseElement();
                            if (string.IsNullOrWhiteSpace(item.Row.ApprovalNo))
                            {
                                cell.AddMarkupContent(6, "<a class=\"btn-action-add-disabled\" title=\"追溯码无批准文号，无法快捷新增\">新增</a>");
                            }
                            else
                            {
                                cell.OpenElement(7, "a");
                                cell.AddAttribute(8, "class", "btn-action-add");
                                cell.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnQuickAddClick(item.Row)));
                                cell.AddMarkupContent(10, "新增");
                                cell.CloseElement();
                            }
                            cell.CloseElement();
                        });
                }));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(403, "div");
                content.AddAttribute(404, "class", "trace-step-footer");
                // An unmatched row has no MatchedGoods. The unmatched warning takes priority over
                // the approximate-match notice, which appears only when every row has goods.
                var unmatchedCount = MatchItems.Count(m => m.MatchedGoods == null);
                var approxCount = MatchItems.Count(m => m.MatchStatus == "近似匹配");
                if (unmatchedCount > 0)
                {
                    content.OpenElement(405, "span");
                    content.AddAttribute(406, "style", "color: #ff4d4f;");
                    content.OpenComponent<Ant.Icon>(407);
                    content.AddAttribute(408, "Type", "warning");
                    content.AddAttribute(409, "Theme", "outline");
                    content.CloseComponent();
                    content.AddMarkupContent(410, " 未赋码 ");
                    content.AddContent(411, unmatchedCount);
                    content.AddMarkupContent(412, " 项，请手动选择对应商品");
                    content.CloseElement();
                }
                else if (approxCount > 0)
                {
                    content.OpenElement(413, "span");
                    content.AddAttribute(414, "style", "color: #d48806;");
                    content.OpenComponent<Ant.Icon>(415);
                    content.AddAttribute(416, "Type", "exclamation-circle");
                    content.AddAttribute(417, "Theme", "outline");
                    content.CloseComponent();
                    content.AddMarkupContent(418, " 全部已匹配，其中 ");
                    content.AddContent(419, approxCount);
                    content.AddMarkupContent(420, " 项通过\"批准文号+包装规格\"近似匹配，建议复核");
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(421, "span");
                    content.AddAttribute(422, "style", "color: #52c41a;");
                    content.OpenComponent<Ant.Icon>(423);
                    content.AddAttribute(424, "Type", "check-circle");
                    content.AddAttribute(425, "Theme", "outline");
                    content.CloseComponent();
                    content.AddMarkupContent(426, " 全部商品已匹配");
                    content.CloseElement();
                }
                content.OpenComponent<Ant.Button>(427);
                content.AddAttribute(428, "Type", "primary");
                content.AddAttribute(429, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmImportClick));
                content.AddAttribute(430, "Loading", Importing);
                // Disabled while any row is unmatched or no supplier id is known. Example: one
                // unmatched row keeps it disabled even after a supplier has been fixed.
                content.AddAttribute(431, "Disabled", unmatchedCount > 0 || string.IsNullOrEmpty(MatchedSupplierId));
                content.AddAttribute(432, "Icon", "import");
                content.AddAttribute(433, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(434, "确认导入到");
                    // The button names the target, receiving or inbound, using the same "takeover"
                    // test as OnConfirmImportClick.
                    text.AddContent(435, ImportTargetType == "takeover" ? "收货单" : "入库单");
                }));
                content.CloseComponent();
                content.CloseElement();
            }
            content.CloseElement();
        }

        /// <summary>
        /// Step 3：导入结果提示 + 追溯码表格 + 扫码复核区 + 完成
        /// </summary>
        private void BuildVerifyStep(RenderTreeBuilder content)
        {
            // Step 3 layout: a summary banner, the code table beside the verify workspace, and a
            // footer with counts and the finish button.
            content.OpenElement(436, "div");
            content.AddAttribute(437, "class", "trace-step-body");

            content.OpenElement(438, "div");
            content.AddAttribute(439, "class", "trace-verify-banner");
            content.OpenComponent<Ant.Icon>(440);
            content.AddAttribute(441, "Type", "check-circle");
            content.AddAttribute(442, "Theme", "outline");
            content.AddAttribute(443, "Style", "color:#389e0d; flex-shrink:0;");
            content.CloseComponent();
            content.OpenElement(445, "span");
            content.AddMarkupContent(446, "已导入 ");
            content.OpenElement(447, "b");
            content.AddContent(448, ImportedGoodsCount);
            content.CloseElement();
            content.AddMarkupContent(449, " 种商品、");
            content.OpenElement(450, "b");
            content.AddContent(451, VerifyItems.Count);
            content.CloseElement();
            // The banner reports ImportedGoodsCount and the number of verify rows built from the
            // import result.
            content.AddMarkupContent(452, " 个追溯码。\r\n                    用扫码枪逐盒扫描完成实物复核；也可直接点「完成」，之后在单据明细的追溯码里随时继续核验。");
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(454, "div");
            content.AddAttribute(455, "style", "flex:1; min-height:0; display:flex; gap:16px;");
            content.OpenElement(456, "div");
            content.AddAttribute(457, "style", "flex:1; min-width:0; display:flex; flex-direction:column;");
            content.OpenComponent<BB.Table<TraceCodeDetailItem>>(458);
            content.AddAttribute(459, "Items", (IEnumerable<TraceCodeDetailItem>)VerifyItems);
            content.AddAttribute(460, "IsBordered", true);
            content.AddAttribute(461, "ShowEmpty", true);
            content.AddAttribute(462, "EmptyText", "本次导入没有追溯码");
            content.AddAttribute(463, "IsMultipleSelect", false);
            content.AddAttribute(464, "ShowToolbar", false);
            content.AddAttribute(465, "ShowSearch", false);
            content.AddAttribute(466, "ShowExtendButtons", false);
            content.AddAttribute(467, "ShowDefaultButtons", false);
            content.AddAttribute(468, "IsPagination", false);
            content.AddAttribute(469, "ScrollMode", BB.ScrollMode.Virtual);
            content.AddAttribute(470, "Height", (int?)0);
            content.AddAttribute(471, "style", "height: 100%;");
            // Verified rows get the highlight class from SetVerifyRowClass.
            content.AddAttribute(472, "SetRowClassFormatter", new Func<TraceCodeDetailItem, string?>(SetVerifyRowClass));
            content.AddAttribute(473, "TableColumns", (RenderFragment<TraceCodeDetailItem>)(context => columns =>
            {
                // The row number comes from the row's position in VerifyItems. Verified rows also
                // get a green check icon.
                AddTableColumn<TraceCodeDetailItem, int>(columns, 474, "序号", 55,
                    context.RowIndex, value => context.RowIndex = value, () => context.RowIndex,
                    template: item => cell =>
                    {
                        if (item.Row.IsVerified)
                        {
                            cell.OpenElement(0, "span");
                            cell.AddAttribute(1, "style", "display:inline-flex; align-items:center; gap:4px;");
                            cell.OpenComponent<Ant.Icon>(2);
                            cell.AddAttribute(3, "Type", "check-circle");
                            cell.AddAttribute(4, "Theme", "fill");
                            cell.AddAttribute(5, "Style", "color:#52c41a; font-size:14px;");
                            cell.CloseComponent();
                            cell.AddContent(6, VerifyItems.IndexOf(item.Row) + 1);
                            cell.CloseElement();
                            return;
                        }
                        cell.AddContent(7, VerifyItems.IndexOf(item.Row) + 1);
                    });
                AddTableColumn<TraceCodeDetailItem, string>(columns, 490, "追溯码", 220,
                    context.Code, value => context.Code = value, () => context.Code);
                AddTableColumn<TraceCodeDetailItem, string>(columns, 500, "药品名称", 150,
                    context.GoodName, value => context.GoodName = value, () => context.GoodName);
                AddTableColumn<TraceCodeDetailItem, string>(columns, 510, "批号", 90,
                    context.BatchNo, value => context.BatchNo = value, () => context.BatchNo);
                AddTableColumn<TraceCodeDetailItem, string>(columns, 520, "码级别", 70,
                    context.CodeLevelText, value => context.CodeLevelText = value, () => context.CodeLevelText);
                // A green tag for verified rows and a plain tag for pending rows.
                AddTableColumn<TraceCodeDetailItem, bool>(columns, 530, "核验状态", 90,
                    context.IsVerified, value => context.IsVerified = value, () => context.IsVerified,
                    template: item => cell =>
                    {
                        if (item.Row.IsVerified)
                        {
                            cell.OpenComponent<Ant.Tag>(0);
                            cell.AddAttribute(1, "Color", "green");
                            cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(3, "已核验")));
                            cell.CloseComponent();
                            return;
                        }
                        cell.OpenComponent<Ant.Tag>(4);
                        cell.AddAttribute(5, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(6, "待核验")));
                        cell.CloseComponent();
                    });
            }));
            content.CloseComponent();
            content.CloseElement();

            // The workspace gets the VerifyItems list itself. When it reports a change,
            // OnVerifyWorkspaceChanged copies the rows' flags to the cached entities.
            content.OpenComponent<TraceCodeVerifyWorkspace>(534);
            content.AddAttribute(535, "Codes", VerifyItems);
            content.AddAttribute(536, "OnChanged", EventCallback.Factory.Create(this, OnVerifyWorkspaceChanged));
            content.CloseComponent();
            content.CloseElement();

            // Footer counts of total and verified codes, recomputed on each render.
            content.OpenElement(538, "div");
            content.AddAttribute(539, "class", "trace-step-footer");
            content.OpenElement(540, "span");
            content.AddAttribute(541, "style", "font-size: 13px; color: #595959;");
            content.AddMarkupContent(542, "追溯码总数: ");
            content.OpenElement(543, "b");
            content.AddContent(544, VerifyItems.Count);
            content.CloseElement();
            content.OpenElement(546, "span");
            content.AddAttribute(547, "style", "margin-left: 16px;");
            content.AddMarkupContent(548, "已核验: ");
            content.OpenElement(549, "b");
            content.AddAttribute(550, "style", "color:#52c41a;");
            content.AddContent(551, VerifyItems.Count(c => c.IsVerified));
            content.CloseElement();
            content.AddContent(552, " / ");
            content.AddContent(553, VerifyItems.Count);
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(555, "div");
            content.AddAttribute(556, "style", "display:flex; gap:8px; align-items:center;");
            // All() is true on an empty list, so the count check keeps the all-verified tag hidden
            // when no codes were imported.
            if (VerifyItems.Count > 0 && VerifyItems.All(c => c.IsVerified))
            {
                content.OpenComponent<Ant.Tag>(557);
                content.AddAttribute(558, "Color", "green");
                content.AddAttribute(559, "ChildContent", (RenderFragment)(tag =>
                {
                    tag.OpenComponent<Ant.Icon>(560);
                    tag.AddAttribute(561, "Type", "check-circle");
                    tag.AddAttribute(562, "Theme", "outline");
                    tag.CloseComponent();
                    tag.AddMarkupContent(563, " 全部核验通过");
                }));
                content.CloseComponent();
            }
            // The finish button is always enabled, so the user can close before every code is
            // verified.
            content.OpenComponent<Ant.Button>(564);
            content.AddAttribute(565, "Type", "primary");
            content.AddAttribute(566, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFinishClick));
            content.AddAttribute(567, "Icon", "check");
            content.AddAttribute(568, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(569, "完成")));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }

        /// <summary>
        /// Uses the five sequence numbers from start to start+4. The label fragment takes the last
        /// one.
        /// </summary>
        private static void AddStatusRadio(RenderTreeBuilder builder, int sequence, string value, string text)
        {
            builder.OpenComponent<Ant.Radio<string>>(sequence);
            builder.AddAttribute(sequence + 1, "RadioButton", true);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(sequence + 4, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence to sequence+5, which is why callers space their buttons 7 apart, as in
        /// 165, 172, 184 and 191.
        /// </summary>
        private void AddPagerButton(RenderTreeBuilder builder, int sequence, string text, bool disabled, Func<Task> onClick)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "type", "button");
            builder.AddAttribute(sequence + 2, "class", "drawer-page-btn");
            builder.AddAttribute(sequence + 3, "disabled", disabled);
            builder.AddAttribute(sequence + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(sequence + 5, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence to sequence+2. Callers space the options 4 apart.
        /// </summary>
        private static void AddPageSizeOption(RenderTreeBuilder builder, int sequence, int size)
        {
            builder.OpenComponent<Ant.SelectOption<int, int>>(sequence);
            builder.AddAttribute(sequence + 1, "Value", size);
            builder.AddAttribute(sequence + 2, "Label", size + "条");
            builder.CloseComponent();
        }

        /// <summary>
        /// Each optional attribute keeps its fixed offset whether or not it is emitted, so the
        /// sequence numbers do not shift between renders. The setter is wrapped as an
        /// EventCallback. A column spans up to sequence+8, which is why callers step by 10.
        /// </summary>
        private void AddTableColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            BB.Alignment? align = null, bool isFixed = false,
            RenderFragment<BB.TableColumnContext<TItem, TType>>? template = null)
        {
            builder.OpenComponent<BB.TableColumn<TItem, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            if (align.HasValue)
                builder.AddAttribute(sequence + 3, "Align", align);
            if (isFixed)
                builder.AddAttribute(sequence + 4, "Fixed", true);
            builder.AddAttribute(sequence + 5, "Field", field);
            builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
            builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
            if (template != null)
                builder.AddAttribute(sequence + 8, "Template", template);
            builder.CloseComponent();
        }

        /// <summary>
        /// CSS for the step layout, pager buttons and action links used by the step builders. It is
        /// emitted once per render as a raw style block.
        /// </summary>
        private const string DrawerStyles = @"<style>
    .trace-verify-banner {
        flex-shrink: 0;
        display: flex;
        align-items: flex-start;
        gap: 8px;
        padding: 10px 14px;
        background: #f6ffed;
        border: 1px solid #b7eb8f;
        border-radius: 6px;
        margin-bottom: 12px;
        color: #389e0d;
        font-size: 13px;
        line-height: 1.6;
    }
    .trace-step-body {
        flex: 1;
        display: flex;
        flex-direction: column;
        min-height: 0;
        padding: 16px 24px 16px;
    }
    .trace-step-filter {
        flex-shrink: 0;
        margin-bottom: 12px;
    }
    .trace-step-table-area {
        flex: 1;
        min-height: 0;
        position: relative;
        display: flex;
        flex-direction: column;
    }
    .trace-step-footer {
        flex-shrink: 0;
        margin-top: 12px;
        display: flex;
        justify-content: space-between;
        align-items: center;
    }
    .trace-step-footer-success {
        padding: 8px 12px;
        background: #f6ffed;
        border: 1px solid #b7eb8f;
        border-radius: 6px;
    }
    .drawer-pager-bar {
        flex-shrink: 0;
        padding: 8px 0;
        border-top: 1px solid #f0f0f0;
        margin-top: 8px;
    }
    .drawer-pager-main {
        display: flex;
        align-items: center;
        gap: 8px;
        flex-wrap: nowrap;
    }
    .drawer-pager-nav {
        display: flex;
        align-items: center;
        gap: 2px;
    }
    .drawer-page-btn {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-width: 28px;
        height: 28px;
        padding: 0 6px;
        border: 1px solid #d9d9d9;
        border-radius: 4px;
        background: #fff;
        font-size: 12px;
        color: #595959;
        cursor: pointer;
        transition: all 0.15s;
        white-space: nowrap;
    }
    .drawer-page-btn:hover:not(:disabled):not(.active) {
        color: #1677ff;
        border-color: #1677ff;
    }
    .drawer-page-btn.active {
        color: #fff;
        background: #1677ff;
        border-color: #1677ff;
    }
    .drawer-page-btn:disabled {
        color: #d9d9d9;
        cursor: not-allowed;
        background: #f5f5f5;
    }
    .drawer-page-ellipsis {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 28px;
        height: 28px;
        font-size: 12px;
        color: #bfbfbf;
    }
    .drawer-pager-info {
        font-size: 12px;
        color: #8c8c8c;
        white-space: nowrap;
        margin-left: 4px;
    }
    .drawer-pager-label {
        font-size: 12px;
        color: #8c8c8c;
        white-space: nowrap;
    }

    /* 操作列""新增""按钮（绿色调，形态与""选择""一致：带边框+背景） */
    .btn-action-add {
        display: inline-flex;
        align-items: center;
        padding: 2px 8px;
        font-size: 12px;
        color: #52c41a;
        background: #f6ffed;
        border: 1px solid #b7eb8f;
        border-radius: 4px;
        cursor: pointer;
        font-weight: 500;
        transition: all 0.15s ease;
    }
    .btn-action-add:hover {
        background: #52c41a;
        border-color: #52c41a;
        color: #fff;
    }
    .btn-action-add-disabled {
        display: inline-flex;
        align-items: center;
        padding: 2px 8px;
        font-size: 12px;
        color: #bfbfbf;
        background: #fafafa;
        border: 1px solid #d9d9d9;
        border-radius: 4px;
        cursor: not-allowed;
        font-weight: 500;
    }
</style>
";

        #endregion
    }
}
