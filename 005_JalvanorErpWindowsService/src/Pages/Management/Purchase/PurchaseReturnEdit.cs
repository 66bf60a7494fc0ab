/*
 * Runs a Blazor page that creates, edits or shows a purchase return order as a two-step flow. In
 * step one, it queries returnable goods receipts through TradeBuyinDal, using supplier, date
 * range, order number, "only unreturned" and paging filters. "Next" copies the chosen receipt's
 * header fields into OrdMain and loads that receipt's returnable lines and trace-code cache. In
 * step two, the user picks source lines on the left and moves them into SelectedDetails on the
 * right, with trace codes fetched per line or preloaded for a bulk add. Most handlers wrap their
 * work in RunSafe, and data-access calls run inside Task.Run after the tenant id is read on the
 * calling side.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Jalvanor.Erp.Windows.Service.Services;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    /// <summary>
    /// 采购退货单新增/编辑页。
    /// 头部来源：必须从一张【已审核的采购入库单】出发；
    /// 明细来源：该入库单下尚未退完的入库明细。
    /// </summary>
    public partial class PurchaseReturnEdit : ComponentBase
    {
        #region 注入

        /// <summary>
        /// A non-empty value switches the page to edit mode, which skips step one on init and loads
        /// the existing order instead.
        /// </summary>
        [Parameter] public string? OrderNo { get; set; }

        private bool IsEdit => !string.IsNullOrEmpty(OrderNo);

        /// <summary>
        /// Set only by ParseQueryParams; nothing here turns it back to false, and it takes
        /// precedence in the page title.
        /// </summary>
        private bool IsReadonly;

        /// <summary>错误边界组件，用于"重置页面"按钮</summary>
        private ErrorBoundary? UcErrorBoundary;

        /// <summary>全局异常兜底，避免 UI 事件里的异常直接冒泡成 UnhandledException</summary>
        private async Task RunSafe(Func<Task> action, string errorPrefix = "操作失败")
        {
            // Any exception from the action is logged and shown, then swallowed, so the returned
            // Task always completes normally and callers cannot tell that a failure happened.
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                // Logging and the message each sit in their own try, so a failure in one cannot
                // escape the catch or block the other.
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] {errorPrefix}: {ex}"); } catch { }
                try { await Message.Error($"{errorPrefix}：{ex.Message}"); } catch { }
            }
            finally
            {
                // Re-renders after success, failure or an early return inside the action alike.
                try { StateHasChanged(); } catch { }
            }
        }

        /// <summary>
        /// 错误边界的恢复按钮回调：用户在边界显示出来后点击“重置页面”，
        /// 这里既清理边界自身的状态，又回到默认的「选入库单」步骤并清空脏数据，
        /// 避免用户继续在残缺数据上操作导致再次抛错。
        /// </summary>
        private void OnRecoverBoundaryClick()
        {
            try
            {
                // Recover clears the boundary's error state so its child content renders again;
                // the step reset that follows decides which content that is.
                UcErrorBoundary?.Recover();
                CurrentStep = 1;          // 强制回到选入库单
                SelectedDetails.Clear();
                RightSelected.Clear();
                // OrdMain / vOrderTime 保留可能已存在的部分字段，仅在后续重选入库单时覆盖
                StateHasChanged();
            }
            catch { }
        }
        #endregion

        #region 状态

        // ============================ 第一步：入库单选择 ============================
        private BuyinReturnableMainDto? SelectedBuyin => SelectedBuyinRows.FirstOrDefault();

        /// <summary>
        /// Flag read by the view while LoadSrcBuyin is running.
        /// </summary>
        private bool LoadingBuyin = false;
        /// <summary>
        /// The step-one filters below are read by LoadSrcBuyin on every query and reset by
        /// OnResetFilterClick.
        /// </summary>
        private string? SrcSupplierId;
        private DateTime? SrcStartDate;
        private DateTime? SrcEndDate;
        private string? SrcOrderNo;
        /// <summary>是否仅显示「还有可退余量」的入库单（后端按 SUM(RtnQuantity) &lt; BuyQuantity 过滤）。</summary>
        private bool SrcOnlyUnreturned;

        // ============================ 第二步：可退明细（源单） ============================
        private string LeftKeyword = string.Empty;

        /// <summary>按左侧关键字过滤后的可退明细。</summary>
        private List<BuyinReturnableDetailDto> FilteredAvailable
        {
            get
            {
                // Returns the AvailableDetails instance itself when the keyword is blank,
                // otherwise a new filtered list.
                try
                {
                    if (AvailableDetails == null) return new();
                    if (string.IsNullOrWhiteSpace(LeftKeyword)) return AvailableDetails;

                    // The match is case-insensitive on GoodCode or BatchNo, with nulls treated as
                    // empty; for example, " ab " trims to "ab" and matches GoodCode "XAB1".
                    var kw = LeftKeyword.Trim();
                    return AvailableDetails
                        .Where(d => (d.GoodCode ?? string.Empty).Contains(kw, StringComparison.OrdinalIgnoreCase) ||
                                    (d.BatchNo ?? string.Empty).Contains(kw, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                }
                catch
                {
                    // Any failure yields an empty list, so rendering the left table does not
                    // throw.
                    return new();
                }
            }
        }

        /// <summary>
        /// 退货金额合计：已选退货明细金额之和。
        /// </summary>
        private decimal TotalAmount => SelectedDetails.Sum(d => d.TotalAmt);

        #endregion
        /// <summary>
        /// 「全部加入」按钮点击事件。
        /// 弹窗提示用户确认后，把所有可选明细一次性加入退货列表。
        /// 已在退货列表中的项跳过；未选中任何行时也能一键整单加入。
        /// </summary>
        private Task OnMoveAllToRightClick() => RunSafe(async () =>
        {
            // 1) 收集当前可加入的候选项：可退余量大于 0 且尚未加入退货
            var candidates = AvailableDetails
                .Where(a => !a.IsFullyReturned && !IsAlreadyAdded(a))
                .ToList();

            // Stops before the confirm dialog when nothing is left to add.
            if (candidates.Count == 0)
            {
                await Message.Info("没有待加入的商品。");
                return;
            }

            // 2) 弹窗二次确认，防止误触
            bool confirm = await ModalService.ConfirmAsync(new ConfirmOptions
            {
                Title = "全部加入",
                Content = $"将 {candidates.Count} 项可加入的商品全部加入退货，退货数量默认为可退余量、有追溯码的自动全选，是否继续？",
                OkText = "确定",
                CancelText = "取消",
                Centered = true
            });
            // Cancelling leaves both lists and the left selection untouched.
            if (!confirm) return;

            // 3) 预先加载所有可选项的追溯码，避免逐个 AddToRightAsync
            Dictionary<string, List<TradeMoncodeEntity>> codesByList =
                await PreloadAvailableCodesByListAsync();

            // 4) 批量加入
            foreach (var src in candidates)
            {
                // Each candidate receives the shared ListId-to-codes dictionary; a line is missing
                // from it if preloading stopped on an exception.
                AddToRight(src, codesByList);
            }

            // The left selection is cleared only after every candidate has been processed.
            LeftSelected.Clear();
        }, "全部加入失败");

        /// <summary>某条源单明细是否已在退货列表中。</summary>
        private bool IsAlreadyAdded(BuyinReturnableDetailDto? src) =>
            src != null && SelectedDetails.Any(d => d.SourceBuyinListId == src.Id.ToString());

        /// <summary>返回某条源单明细在退货列表中的累计数量（一个源单可被拆行多次加入）。</summary>
        private int GetAllocatedQty(BuyinReturnableDetailDto? src) =>
            src == null ? 0 : SelectedDetails
                .Where(d => d.SourceBuyinListId == src.Id.ToString())
                .Sum(d => d.RtnoutQuantity);

        #region 生命周期

        /// <summary>
        /// Readonly wins over edit and new, so an edit URL with readonly=1 shows the details title.
        /// </summary>
        private string GetPageTitle()
        {
            if (IsReadonly) return "采购退货单详情";
            if (!IsEdit) return "新增采购退货单";
            return "编辑采购退货单";
        }

        protected override async Task OnInitializedAsync() => await RunSafe(async () =>
        {
            // Runs in order: the query flag, then the reason dictionary, then either the existing
            // order or a fresh header. Because RunSafe wraps the whole sequence, an exception
            // stops the remaining steps.
            ParseQueryParams();
            await LoadDictionaries();

            if (IsEdit)
            {
                // 编辑态：直接加载已存在的退货单
                CurrentStep = 2;
                // Edit mode starts directly on step two and never runs the receipt search.
                await LoadOrder();
            }
            else
            {
                // 新增态：进入时就需要头部，方便用户筛选入库单
                OrdMain = (await ModelCreator.CreateOrderMainAsync<RtnoutMainDto>(OrderType.PurchaseReturn))!;
                // The new header takes the current user as return operator and starts with no
                // auditor.
                OrdMain.RtnOperatorId = CurrentUser.Id.ToString();
                OrdMain.AuditorId = string.Empty;
                // The nullable text fields are coalesced to empty strings.
                OrdMain.ReturnRsn ??= string.Empty;
                OrdMain.Remark ??= string.Empty;
                OrdMain.BuyinOrderNo ??= string.Empty;
                OrdMain.SupplierId ??= string.Empty;
                OrdMain.SupplierName ??= string.Empty;
                // Copies the order time into the separately bound vOrderTime value.
                vOrderTime = OrdMain.OrderTime;
                // 默认日期范围为近 3 个月
                SrcStartDate = DateTime.Today.AddMonths(-3);
                // The end of today: for a run on the 10th, the end is the 10th at 23:59:59, and
                // the start is midnight three months earlier.
                SrcEndDate = DateTime.Today.Date.AddDays(1).AddSeconds(-1);
                // Loads the first page of receipts so step one is populated on open.
                await LoadSrcBuyin();
            }
        }, "初始化失败");

        private void ParseQueryParams()
        {
            // Reads the query string of the page's current absolute URI.
            var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);

            // Only the exact value "1" makes the page readonly.
            if (query.TryGetValue("readonly", out var ro) && ro == "1")
                IsReadonly = true;
        }

        private async Task LoadDictionaries()
        {
            // tenantProvider 在 UI 线程上 sync 解析，进后台线程后就会在 AsyncLocal 里取不到
            string tid = CurrentUser.TenantId;
            // A null result becomes an empty list, so the reason dropdown always has a source.
            var rsn = await Task.Run(() => DatalibDal.GetDatalibByType(tid, ConstDefinition.DatalibRtnRsn));
            DictRtnRsn = rsn ?? new();
        }

        /// <summary>
        /// 查询按钮：重拉可退入库单。
        /// </summary>
        private Task OnSearchBuyinClick() => RunSafe(LoadSrcBuyin, "查询入库单失败");

        /// <summary>
        /// 直接操作 Checkbox 勾选「只看未退完」的同时需要重拉入库单。
        /// </summary>
        private Task OnOnlyUnreturnedChanged(bool _) => RunSafe(LoadSrcBuyin, "切换筛选失败");
        #endregion

        #region 第一步：入库单选择

        /// <summary>
        /// The loading flag is set and a render is forced before the query, so the indicator shows
        /// while the background call runs.
        /// </summary>
        private async Task LoadSrcBuyin()
        {
            LoadingBuyin = true;
            StateHasChanged();
            try
            {
                var param = ModelCreator.Create<GetReturnableBuyinParam>();
                param.SupplierId = SrcSupplierId;
                param.StartTime = SrcStartDate;
                param.EndTime = SrcEndDate;
                param.OrderNo = SrcOrderNo;
                param.OnlyUnreturned = SrcOnlyUnreturned;
                // The current SrcPagerInfo is passed along, so the query returns only the
                // requested page.
                param.PagerInfo = SrcPagerInfo;

                var rs = await Task.Run(() => TradeBuyinDal.GetReturnableBuyinList(param));
                // A null result clears the list and sets the total to 0.
                SrcBuyinList = rs?.Values ?? new();
                SrcPagerInfo.TotalCount = rs?.TotalCount ?? 0;
            }
            finally
            {
                // Exceptions still propagate to the caller after the flag resets; when the call
                // goes through RunSafe, that wrapper performs the re-render.
                LoadingBuyin = false;
            }
        }

        /// <summary>
        /// 「重置筛选」按钮：清空供应商、单据号，日期恢复为近 3 个月，并重新查询。
        /// </summary>
        private Task OnResetFilterClick() => RunSafe(async () =>
        {
            SrcSupplierId = null;
            SrcStartDate = DateTime.Today.AddMonths(-3);
            SrcEndDate = DateTime.Today.Date.AddDays(1).AddSeconds(-1);
            SrcOrderNo = null;
            SrcOnlyUnreturned = false;
            // Returns to page 1 so the new filter does not ask for a page beyond its results.
            SrcPagerInfo.PageIndex = 1;
            await LoadSrcBuyin();
        }, "重置筛选失败");

        /// <summary>
        /// 步骤一的「下一步」：把选中的入库单冻结到头部，并切换到明细步骤
        /// </summary>
        private Task OnNextStepClick() => RunSafe(async () =>
        {
            // SelectedBuyin is the first selected row only; any other selected rows are ignored.
            if (SelectedBuyin == null)
            {
                await Message.Warning("请选择一张入库单作为退货源。");
                return;
            }

            // A fully returned receipt can still be opened after confirmation, for viewing its
            // lines.
            if (SelectedBuyin.IsFullyReturned)
            {
                bool goon = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "提示",
                    Content = $"入库单【{SelectedBuyin!.OrderNo}】已全部退完，是否仍要查看明细？",
                    OkText = "确定",
                    CancelText = "取消",
                    Centered = true,
                });
                if (!goon) return;
            }

            // The header must be copied first because LoadAvailableDetails reads
            // OrdMain.BuyinOrderNo. The step changes last, so if loading throws, the page stays on
            // step one.
            ApplySelectedBuyinToMain();
            await LoadAvailableDetails();
            CurrentStep = 2;
        }, "切换到下一步失败");

        /// <summary>
        /// 步骤二的「上一步」：退回到入库单选择，但需要提示用户已选明细将被清空
        /// </summary>
        private Task OnPrevStepClick() => RunSafe(async () =>
        {
            // Returns with no prompt when nothing has been added yet.
            if (SelectedDetails.Count > 0)
            {
                bool goon = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "确认返回",
                    Content = "返回第一步会清空当前已选的退货商品，是否继续？",
                    OkText = "返回",
                    CancelText = "取消",
                    Centered = true,
                });
                if (!goon) return;

                // Both the lines and their right-side selection are cleared, but the header keeps
                // the old receipt's fields until another receipt is applied.
                SelectedDetails.Clear();
                RightSelected.Clear();
            }
            CurrentStep = 1;
        }, "返回上一步失败");

        /// <summary>
        /// 把当前选中的入库单复制到退货单头部。
        /// </summary>
        private void ApplySelectedBuyinToMain()
        {
            // With no selection, the header is left as it is.
            if (SelectedBuyin == null) return;

            // Records the source receipt number, which later detail and trace-code queries key on.
            OrdMain.BuyinOrderNo = SelectedBuyin.OrderNo;
            // 头部供应商取自入库单
            OrdMain.SupplierId = SelectedBuyin.SupplierId;
            OrdMain.SupplierName = SelectedBuyin.SupplierName;
            OrdMain.PurchaserId = SelectedBuyin.PurchaserId;
            OrdMain.PurchaserName = SelectedBuyin.PurchaserName;
            OrdMain.TakeoverId = SelectedBuyin.TakeoverId;
            OrdMain.StoreManagerId = SelectedBuyin.StoreManagerId;
            OrdMain.PurchaseOrderNo = SelectedBuyin.PurchaseOrderNo;
            OrdMain.TakeoverOrderNo = SelectedBuyin.TakeoverOrderNo;
        }

        #endregion
        #region 第二步：明细（左右列表）

        private async Task LoadAvailableDetails()
        {
            // With no source receipt, both the detail list and the trace cache are emptied.
            if (string.IsNullOrEmpty(OrdMain.BuyinOrderNo))
            {
                AvailableDetails = new();
                SourceListIdsWithTrace = [];
                return;
            }

            var pm = ModelCreator.Create<GetReturnableBuyinDetailParam>();
            pm.BuyinOrderNo = OrdMain.BuyinOrderNo;
            // The receipt number is the only criterion set on the parameter.
            var list = await Task.Run(() => TradeBuyinDal.GetReturnableDetailsByOrderNo(pm));
            AvailableDetails = list ?? new();

            // The trace cache is refreshed after every detail reload, so the left trace column
            // matches the loaded receipt.
            await RefreshSourceTraceCacheAsync();
        }

        /// <summary>
        /// 把左侧选中的一条可退明细加入右侧退货列表。
        /// </summary>
        private Task OnMoveSelectedToRightClick() => RunSafe(async () =>
        {
            // Asks the user to pick a left-hand line first when nothing is selected.
            if (LeftSelected.Count == 0)
            {
                await Message.Warning("请先点击选中左侧要退货的商品。");
                return;
            }

            // Only the first selected left row is moved.
            var src = LeftSelected.FirstOrDefault();
            if (src == null) return;

            // Refuses a line with no returnable quantity left.
            if (src.IsFullyReturned)
            {
                await Message.Warning("该商品已全部退完，无法再加入退货。");
                return;
            }

            // Refuses a source line that is already on the right, so one add creates at most one
            // row per source line.
            if (IsAlreadyAdded(src))
            {
                await Message.Info("该商品已在本单退货中，请在右侧直接修改数量。");
                return;
            }

            // The left selection is cleared only after a successful add.
            await AddToRightAsync(src);
            LeftSelected.Clear();
        }, "加入退货失败");

        /// <summary>
        /// 查询单条源单明细的可退追溯码后加入右侧退货列表。
        /// </summary>
        private async Task AddToRightAsync(BuyinReturnableDetailDto src)
        {
            // Returns early on a null source line.
            if (src == null) return;

            // Session and header values are captured before Task.Run; the tenant is read on the
            // calling side, as the other loaders note.
            string tenantId = CurrentUser.TenantId;
            string buyinNo = OrdMain.BuyinOrderNo ?? string.Empty;
            string listId = src.Id.ToString();
            // The current return order number is passed, empty when OrderNo is null.
            string rtnNo = OrdMain.OrderNo ?? string.Empty;

            List<TradeMoncodeEntity> codes = await Task.Run(() =>
                TradeMoncodeDal.GetAvailableCodesForRtnout(
                    tenantId, buyinNo, listId,
                    src.GoodCode ?? string.Empty,
                    src.BatchNo ?? string.Empty,
                    rtnNo)) ?? new List<TradeMoncodeEntity>();

            // Wraps the codes in a single-entry dictionary so both the single add and the bulk add
            // share AddToRight.
            AddToRight(src, new() { [listId] = codes });
        }

        /// <summary>
        /// 逐条预加载多个源单明细的可退追溯码，供「全部加入」使用。
        /// 返回 ListId → 追溯码列表的字典。
        /// 任意一条明细查询失败则返回已查到的部分，不抛出。
        /// </summary>
        private async Task<Dictionary<string, List<TradeMoncodeEntity>>> PreloadAvailableCodesByListAsync()
        {
            // The caller always receives a dictionary, empty or partial on failure.
            var result = new Dictionary<string, List<TradeMoncodeEntity>>();
            try
            {
                // Returns an empty dictionary when no source receipt is set.
                if (string.IsNullOrEmpty(OrdMain?.BuyinOrderNo))
                {
                    return result;
                }

                // 提前抓取会话字段，进后台线程后 CurrentUser.TenantId 会在 AsyncLocal 里取不到
                string tenantId = CurrentUser.TenantId;
                string buyinNo = OrdMain.BuyinOrderNo;
                string rtnNo = OrdMain.OrderNo ?? string.Empty;

                // Queries every line that is not fully returned, including lines already on the
                // right.
                foreach (var src in AvailableDetails.Where(a => !a.IsFullyReturned))
                {
                    string lid = src.Id.ToString();
                    // Skips repeated source Ids so each ListId is queried once.
                    if (result.ContainsKey(lid)) continue;

                    var codes = await Task.Run(() =>
                        TradeMoncodeDal.GetAvailableCodesForRtnout(
                            tenantId, buyinNo, lid,
                            src.GoodCode ?? string.Empty,
                            src.BatchNo ?? string.Empty,
                            rtnNo)) ?? new List<TradeMoncodeEntity>();

                    // A null result is stored as an empty list, so every visited ListId has an
                    // entry.
                    result[lid] = codes;
                }
            }
            catch (Exception ex)
            {
                // The exception ends the loop, but the entries collected so far are still
                // returned.
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] PreloadAvailableCodesByListAsync: {ex}"); } catch { }
            }

            return result;
        }

        /// <summary>
        /// 拉取源单的追溯码，把已审核的采购入库追溯码所在的 ListId 缓存到 <see cref="SourceListIdsWithTrace"/>，
        /// 用于左侧「追溯」列仅显示「有」或「无」。
        /// </summary>
        private async Task RefreshSourceTraceCacheAsync()
        {
            try
            {
                // Without a source receipt, the cache is emptied so every line shows no trace.
                var src = OrdMain?.BuyinOrderNo;
                if (string.IsNullOrEmpty(src))
                {
                    SourceListIdsWithTrace = [];
                    return;
                }

                // 会话字段必须在进入 Task.Run 前解析
                string tid = CurrentUser.TenantId;
                // Fetches every trace code of the receipt in one call, rather than one call per
                // line.
                var codes = await Task.Run(() => TradeMoncodeDal.GetMonCodesByOrderNo(tid, src));

                // Keeps only purchase-type, approved codes with a ListId. The HashSet collapses
                // many codes on one line into a single entry, which makes SourceHasTrace a simple
                // lookup.
                SourceListIdsWithTrace = new HashSet<string>(
                    (codes ?? [])
                        .Where(c => c != null && c.OrderType == OrderType.Purchase &&
                                    c.AuditStatus == AuditStatus.Approved &&
                                    !string.IsNullOrEmpty(c.ListId))
                        .Select(c => c!.ListId!));
            }
            catch (Exception ex)
            {
                try { Console.Error.WriteLine($"[PurchaseReturnEdit] RefreshSourceTraceCacheAsync: {ex}"); } catch { }
                // On failure, the cache is reset rather than left stale from a previous receipt.
                SourceListIdsWithTrace = [];
            }
        }

        /// <summary>
        /// 源单中该入库明细（按 ListId）是否有追溯码（即左侧显示「有」）。
        /// </summary>
        private bool SourceHasTrace(string? sourceBuyinListId) =>
            !string.IsNullOrEmpty(sourceBuyinListId) && SourceListIdsWithTrace.Contains(sourceBuyinListId);


        #endregion
    }
}
