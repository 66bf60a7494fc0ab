/*
 * Drives the point-of-sale checkout page. On initialization it sends signed-out users to the login
 * page, makes sure the shared session holds an open transaction, and subscribes to the
 * trace-upload, dialog and search services. It also starts timers for the quick-void card and the
 * idle lock, and counts notification badges in the background. ShouldRender compares a snapshot of
 * every displayed value with its current value and renders only when one differs, so any new
 * displayed state must be added to both the comparison and the copy below it. Keyboard handlers
 * map function keys to actions and move the cart selection. A chosen search row is re-read from
 * the database before it goes into the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    public partial class PosMain : ComponentBase, IDisposable
    {
        // ==========================================
        // 服务注入
        // ==========================================

        [Inject] private PosSaleSessionService Session { get; set; }
        [Inject] private PosSecondScreenService ScreenService { get; set; }
        [Inject] private GoodsBaseinfoDal GoodsDal { get; set; }
        [Inject] private TradeSaleDal SaleDal { get; set; }
        [Inject] private MemberDal MemberDal { get; set; }
        [Inject] private PromotionDal PromotionDal { get; set; }
        [Inject] private TradeHomeDal TradeHomeDal { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private WebViewBridgeService BridgeService { get; set; }
        [Inject] private PosDrugInteractionService DrugInteractionService { get; set; }
        [Inject] private PosCartService CartService { get; set; }
        [Inject] private PosSearchService SearchService { get; set; }
        [Inject] private PosTraceUploadService TraceUploadService { get; set; }
        [Inject] private PosShiftNotesService ShiftNotesService { get; set; }
        [Inject] private PosSettingsService PosSettingsSvc { get; set; }
        [Inject] private PosDialogCoordinator Dialogs { get; set; }
        [Inject] private IPosTerminalContext PosTerminalContext { get; set; }
        [Inject] private AppMessageService Message { get; set; }

        /// <summary>
        /// Stays null until the right panel component reference has been assigned by a render, so
        /// callers must handle null.
        /// </summary>
        private PosRelatedGoods UcRelatedGoods => UcRightPanel?.UcRelatedGoods;

        // ==========================================
        // 页面状态
        // ==========================================
        private bool NeedScrollToSelected;
        private bool IsSecondScreenOn;
        private ElementReference WrapperRef;
        private ElementReference SearchInputRef;
        private PosRightPanel UcRightPanel;
        private bool IsEditingQty;
        private bool IsEditingPrice;
        /// <summary>
        /// ShouldRender compares this counter, so changing it forces a render even when no other
        /// compared value has changed.
        /// </summary>
        private int DataVersion;
        private bool ShowNumpad;
        private PosNumpad.NumpadMode NumpadMode;
        private bool ShowMemberSearch;
        private bool ShowQuickRegister;
        private bool ShowRecharge;
        private bool ShowHangOrderList;
        private bool ShowRelatedGoods;
        private SlidePanel ActiveSlidePanel;
        private int BrowseTotalCount;
        private const int BrowsePageSize = 10;
        private bool IsChaiLingMode;
        private PosToast UcToast;
        private PosRecentSales UcRecentSales;
        private bool ShowCashierSwitch;
        private bool ShowShortcutHelp;
        private bool PendingCompletionToast;
        private bool PromotionViewLoading;
        private List<PromotionMainDto> ActivePromotions;
        private bool StockAlertLoading;
        private List<PosLowStockItemDto> StockAlertItems;
        private int NotifLowStockCount;
        private int NotifNearExpiryCount;
        private bool NotifCountsLoaded;
        private bool ShowClearCartConfirm;
        private ShiftNotesData PendingShiftNotes;
        private bool ShowQuickVoidCard;
        /// <summary>
        /// Runs once, 60 seconds after a recent completed sale is detected in OnInitializedAsync,
        /// to hide the quick-void card.
        /// </summary>
        private Timer QuickVoidTimer;
        /// <summary>
        /// Ticks every 30 seconds from initialization and navigates to the lock page after the
        /// configured idle time.
        /// </summary>
        private Timer IdleLockTimer;
        private string PendingTraceCode;
        private bool ShowTcmFormulaDrawer;

        // ==========================================
        // 重渲染优化快照
        // ==========================================
        // -1: the first render (the finished sale's lines, while OnInitializedAsync starts the next) is not snapshotted.
        private int SnapDetailCount = -1;
        private bool SnapIsEditingQty;
        private bool SnapIsEditingPrice;
        private bool SnapShowMemberSearch;
        private bool SnapShowQuickRegister;
        private bool SnapShowRecharge;
        private bool SnapShowHangOrderList;
        private bool SnapShowCashierSwitch;
        private bool SnapShowShortcutHelp;
        private int SnapDialogsVersion;
        private bool SnapShowNumpad;
        private SlidePanel SnapActiveSlidePanel;
        private bool SnapShowRelatedGoods;
        private string SnapMemberName;
        private decimal SnapMemberBalance;
        private decimal SnapMemberIntegral;
        private decimal SnapTotalDueAmount;
        private decimal SnapMemberSavings;
        private int SnapTracePending;
        private int SnapTraceSuccess;
        private int SnapTraceFailed;
        private bool SnapHasShiftNotes;
        private bool SnapShowQuickVoidCard;
        private int SnapDataVersion;
        private bool SnapIsSecondScreenOn;
        private bool SnapShowDropdown;
        private bool SnapIsSearching;
        private int SnapSearchResultsCount;
        private GoodsType? SnapActiveCategory;
        private bool SnapIsChaiLingMode;
        private bool SnapPromotionViewLoading;
        private bool SnapStockAlertLoading;
        private int SnapNotifLowStockCount;
        private int SnapNotifNearExpiryCount;
        private bool SnapNotifCountsLoaded;
        private bool SnapShowClearCartConfirm;

        /// <summary>
        /// Renders only when at least one compared value differs from the copy taken at the last
        /// render. Lists are compared by count only, with -1 standing for null, so a null list and
        /// an empty list are told apart. A list replaced by another of the same length does not
        /// cause a render on its own. Service callbacks that call StateHasChanged also pass through
        /// this check.
        /// </summary>
        protected override bool ShouldRender()
        {
            if (SnapDetailCount == Session.Details.Count
                && SnapSelectedIndex == SelectedIndex
                && SnapIsEditingQty == IsEditingQty
                && SnapIsEditingPrice == IsEditingPrice
                && SnapEditingIndex == EditingIndex
                && SnapDataVersion == DataVersion
                && SnapShowMemberSearch == ShowMemberSearch
                && SnapPendingMemberSearchKeyword == PendingMemberSearchKeyword
                && SnapShowQuickRegister == ShowQuickRegister
                && SnapShowRecharge == ShowRecharge
                && SnapShowHangOrderList == ShowHangOrderList
                && SnapShowCashierSwitch == ShowCashierSwitch
                && SnapShowShortcutHelp == ShowShortcutHelp
                && SnapDialogsVersion == Dialogs.Version
                && SnapShowNumpad == ShowNumpad
                && SnapActiveSlidePanel == ActiveSlidePanel
                && SnapShowRelatedGoods == ShowRelatedGoods
                && SnapMemberName == Session.Member?.MemberName
                && SnapMemberBalance == (Session.Member?.Balance ?? 0)
                && SnapMemberIntegral == (Session.Member?.CurrIntegral ?? 0)
                && SnapTotalDueAmount == Session.TotalDueAmount
                && SnapMemberSavings == MemberSavings
                && SnapTracePending == TraceUploadService.PendingCount
                && SnapTraceSuccess == TraceUploadService.SuccessCount
                && SnapTraceFailed == TraceUploadService.FailedCount
                && SnapHasShiftNotes == (PendingShiftNotes != null)
                && SnapShowQuickVoidCard == ShowQuickVoidCard
                && SnapTraceScanTargetIndex == TraceScanTargetIndex
                && SnapShowDropdown == SearchService.ShowDropdown
                && SnapIsSearching == SearchService.IsSearching
                && SnapSearchResultsCount == SearchService.Results.Count
                && SnapSearchKeyword == SearchService.Keyword
                && SnapSearchModalTitle == SearchModalTitle
                && SnapActiveCategory == SearchService.ActiveCategory
                && SnapIsChaiLingMode == IsChaiLingMode
                && SnapIsSecondScreenOn == IsSecondScreenOn
                && SnapPromotionViewLoading == PromotionViewLoading
                && SnapActivePromotionsCount == (ActivePromotions?.Count ?? -1)
                && SnapStockAlertLoading == StockAlertLoading
                && SnapStockAlertItemsCount == (StockAlertItems?.Count ?? -1)
                && SnapNotifLowStockCount == NotifLowStockCount
                && SnapNotifNearExpiryCount == NotifNearExpiryCount
                && SnapNotifCountsLoaded == NotifCountsLoaded
                && SnapShowClearCartConfirm == ShowClearCartConfirm
                && SnapSearchNoResultReason == SearchNoResultReason)
            {
                // Nothing visible has changed, so this render pass is skipped.
                return false;
            }

            // The copy is refreshed before returning true, so the next call compares against what
            // this render shows.
            SnapDetailCount = Session.Details.Count;
            SnapSelectedIndex = SelectedIndex;
            SnapIsEditingQty = IsEditingQty;
            SnapIsEditingPrice = IsEditingPrice;
            SnapEditingIndex = EditingIndex;
            SnapShowMemberSearch = ShowMemberSearch;
            SnapPendingMemberSearchKeyword = PendingMemberSearchKeyword;
            SnapShowQuickRegister = ShowQuickRegister;
            SnapShowRecharge = ShowRecharge;
            SnapShowHangOrderList = ShowHangOrderList;
            SnapShowCashierSwitch = ShowCashierSwitch;
            SnapShowShortcutHelp = ShowShortcutHelp;
            SnapDialogsVersion = Dialogs.Version;
            SnapShowNumpad = ShowNumpad;
            SnapActiveSlidePanel = ActiveSlidePanel;
            SnapShowRelatedGoods = ShowRelatedGoods;
            SnapMemberName = Session.Member?.MemberName;
            SnapMemberBalance = Session.Member?.Balance ?? 0;
            SnapMemberIntegral = Session.Member?.CurrIntegral ?? 0;
            SnapTotalDueAmount = Session.TotalDueAmount;
            SnapMemberSavings = MemberSavings;
            SnapTracePending = TraceUploadService.PendingCount;
            SnapTraceSuccess = TraceUploadService.SuccessCount;
            SnapTraceFailed = TraceUploadService.FailedCount;
            SnapHasShiftNotes = PendingShiftNotes != null;
            SnapShowQuickVoidCard = ShowQuickVoidCard;
            SnapDataVersion = DataVersion;
            SnapTraceScanTargetIndex = TraceScanTargetIndex;
            SnapShowDropdown = SearchService.ShowDropdown;
            SnapIsSearching = SearchService.IsSearching;
            SnapSearchResultsCount = SearchService.Results.Count;
            SnapSearchKeyword = SearchService.Keyword;
            SnapSearchModalTitle = SearchModalTitle;
            SnapActiveCategory = SearchService.ActiveCategory;
            SnapIsChaiLingMode = IsChaiLingMode;
            SnapIsSecondScreenOn = IsSecondScreenOn;
            SnapPromotionViewLoading = PromotionViewLoading;
            SnapActivePromotionsCount = ActivePromotions?.Count ?? -1;
            SnapStockAlertLoading = StockAlertLoading;
            SnapStockAlertItemsCount = StockAlertItems?.Count ?? -1;
            SnapNotifLowStockCount = NotifLowStockCount;
            SnapNotifNearExpiryCount = NotifNearExpiryCount;
            SnapNotifCountsLoaded = NotifCountsLoaded;
            SnapShowClearCartConfirm = ShowClearCartConfirm;
            SnapSearchNoResultReason = SearchNoResultReason;

            return true;
        }

        // 会员省钱显示
        private decimal MemberSavings
        {
            get
            {
                // Without a member, or with an empty cart, there is nothing to save. Otherwise the
                // saving is the sum of (SalePrice - Price) × Quantity; for example, SalePrice
                // 12.50, Price 10.00 and Quantity 2 give 5.00.
                if (Session.Member == null || Session.Details.Count == 0) return 0;
                return Session.Details.Sum(d => (d.SalePrice - d.Price) * (decimal)d.Quantity);
            }
        }

        // ==========================================
        // 生命周期方法
        // ==========================================

        protected override async Task OnInitializedAsync()
        {
            // Returns before any subscription or timer is set up, so a redirected page leaves
            // nothing running.
            if (!CurrentUser.IsAuthenticated)
            {
                Navigation.NavigateTo("/pos/login", false);
                return;
            }

            // 确保存在新交易
            if (Session.Main == null || Session.IsCompleted || Session.IsPersisted)
            {
                // An in-progress cart in the session is kept. A completed or already persisted
                // order is replaced by a blank one, so coming back after a sale starts fresh.
                await Session.NewTransactionAsync();
            }

            // 订阅追溯上报状态变化
            TraceUploadService.OnStatusChanged += OnTraceStatusChanged;
            Dialogs.OnStateChanged += OnDialogsStateChanged;
            SearchService.OnStateChanged += OnSearchStateChanged;

            // 交班前未确认的备注
            PendingShiftNotes = ShiftNotesService.GetPendingNotes();

            // 上一单完成后60s撤销提示（Session 存放完成时间与单号）
            if (!string.IsNullOrEmpty(Session.LastCompletedOrderNo)
                && (DateTime.Now - Session.LastCompletedTime).TotalSeconds < 60)
            {
                // The card shows only while the last completion is under 60 seconds old. Because
                // the timer always waits a full 60 seconds, a sale finished 50 seconds ago keeps
                // its card for about another minute.
                ShowQuickVoidCard = true;
                // OnAfterRenderAsync consumes this flag once the toast component reference exists.
                PendingCompletionToast = true;
                QuickVoidTimer = new Timer(async _ =>
                {
                    ShowQuickVoidCard = false;
                    QuickVoidTimer?.Dispose();
                    // The timer callback runs on a thread-pool thread, so the render is marshalled
                    // through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }, null, 60000, Timeout.Infinite);
            }

            // 副屏：先同步空闲态，再按设置决定是否拉起
            await SyncSecondScreenIdleAsync();
            if (!Session.SecondScreenAutoInitDone)
            {
                // The flag is set before the call, so later visits to the page in the same session
                // do not start the second screen again. That call is not awaited, so
                // initialization goes on without waiting for it.
                Session.SecondScreenAutoInitDone = true;
                InitSecondScreenIfEnabledAsync();
            }
            else
            {
                // On later visits, the on/off indicator is restored from the session.
                IsSecondScreenOn = Session.SecondScreenOn;
            }

            // 启动无操作锁屏定时器（每30秒检查一次）
            IdleLockTimer = new Timer(async _ =>
            {
                // The setting is read on every tick, so a change takes effect without restarting
                // the timer, and 0 or less turns locking off. With 5 minutes set, the lock comes
                // at the first check at or after 5 minutes of inactivity, so up to 30 seconds
                // late.
                var autoLockMinutes = PosSettingsSvc.Current.AutoLockMinutes;
                if (autoLockMinutes > 0 && (DateTime.Now - LastActivityTime).TotalMinutes >= autoLockMinutes)
                {
                    // The timer is disposed before navigating, so it does not fire again while the
                    // page is leaving.
                    IdleLockTimer?.Dispose();
                    await InvokeAsync(() => Navigation.NavigateTo("/pos/lock", false));
                }
            }, null, 30000, 30000);

            // 通知角标后台补算（不阻塞首屏），只计数
            _ = Task.Run(() => LoadNotificationCountsAsync());
        }

        // 库存预警/临期数量，供"消息中心"标签角标回显（仅计数）
        private async Task LoadNotificationCountsAsync()
        {
            try
            {
                var tenantId = CurrentUser.TenantId;
                var lowStock = TradeHomeDal.GetPosLowStockItems(tenantId, 50);
                // A null result counts as zero.
                NotifLowStockCount = lowStock?.Count ?? 0;
                NotifNearExpiryCount = await Task.Run(() =>
                    GoodsDal.CountNearExpiryGoods(tenantId, 90));
            }
            catch { /* 角标为辅助信息，失败不影响收银 */ }
            // Set even after a failure, so the badges show whatever counts were assigned before
            // it, and zero where nothing was.
            NotifCountsLoaded = true;
            await InvokeAsync(StateHasChanged);
        }

        // 追溯上报状态回调
        private void OnTraceStatusChanged()
        {
            // The returned task is not awaited; the catch only covers exceptions thrown while
            // scheduling.
            try { InvokeAsync(StateHasChanged); } catch { }
        }

        // 弹窗状态变更回调
        private void OnDialogsStateChanged()
        {
            try { InvokeAsync(StateHasChanged); } catch { }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // 首次渲染后自动聚焦搜索框
                try
                {
                    // Focusing on the first render lets a scanner or keyboard type straight into
                    // the search box.
                    await SearchInputRef.FocusAsync();
                }
                catch
                {
                    // 因为检测不到 ref 组件的内容，所以这里就忽略这报出来的异常
                }
            }

            // 上一单完成后待弹 toast
            if (PendingCompletionToast && UcToast != null)
            {
                // The flag is cleared first, so the toast appears once even though this method
                // runs after every render.
                PendingCompletionToast = false;
                // For example, a payable of 128.5, change of 21.5 and 3 lines give "交易完成 ¥128.50
                // 找零 ¥21.50  (3种)"; the change part is left out when the change is zero. The N2
                // format follows the current culture.
                var msg = $"交易完成 ¥{Session.LastCompletedPayable:N2}";
                if (Session.LastCompletedChange > 0) msg += $"  找零 ¥{Session.LastCompletedChange:N2}";
                msg += $"  ({Session.LastCompletedItemCount}种)";
                UcToast.Success(msg, 5000);
            }

            // 选中项切换后自动滚动到可见区域
            if (NeedScrollToSelected && SelectedIndex >= 0)
            {
                // Cleared before the script runs, so a failed scroll is not retried on every
                // render. CSS nth-child counts from 1, hence SelectedIndex + 1.
                NeedScrollToSelected = false;
                try
                {
                    await JS.InvokeVoidAsync("eval",
                        $"document.querySelector('.pos-grid-body .pos-item:nth-child({SelectedIndex + 1})')?.scrollIntoView({{block:'nearest',behavior:'smooth'}})");
                }
                catch { }
            }
        }

        // 搜索服务状态变更回调
        private void OnSearchStateChanged()
        {
            try { InvokeAsync(StateHasChanged); } catch { }
        }

        // ==========================================
        // 搜索与快捷键
        // ==========================================

        // 搜索框输入变化：同步关键字并收起"无结果"提示
        private void OnSearchInputChange(ChangeEventArgs e)
        {
            // A null value becomes an empty keyword.
            var keyword = e.Value?.ToString() ?? string.Empty;
            SearchService.Keyword = keyword;
            if (SearchService.ShowNoResults)
            {
                // Editing the keyword hides a stale "no results" notice from the previous search.
                SearchService.ShowNoResults = false;
            }
        }

        // 全局快捷键
        private async Task OnGlobalKeyDown(KeyboardEventArgs e)
        {
            // Every key press counts as activity for the idle lock check.
            LastActivityTime = DateTime.Now;
            switch (e.Key)
            {
                case "F1":
                    OnToggleShortcutHelpClick();
                    break;
                case "F2":
                    OnFindMemberClick();
                    break;
                case "F3":
                    OnShowPrescriptionClick();
                    break;
                case "F4":
                    await OnOpenCashDrawerClick();
                    break;
                case "F6":
                    OnShowRecentSalesClick();
                    break;
                case "F7":
                    OnOrderDiscountClick();
                    break;
                case "F9":
                    await OnHangOrderClick();
                    break;
                case "F10":
                    OnShowHangListClick();
                    break;
                case "F11":
                    OnShiftClick();
                    break;
                case "F12":
                    OnLockClick();
                    break;
                case "Escape":
                    await OnEscapeKeyClick();
                    break;
                case "Insert":
                    await RestoreFocusToSearch();
                    break;
            }
        }

        // 搜索框按键：提交搜索、上下切换明细、删除选中行及快捷键
        private async Task OnSearchKeyDown(KeyboardEventArgs e)
        {
            // This handler repeats the global function-key mapping and adds keys that only make
            // sense in the search box.
            LastActivityTime = DateTime.Now;
            switch (e.Key)
            {
                case "Enter":
                    // While the result dropdown is open, Enter does not start a new search here.
                    if (!SearchService.ShowDropdown)
                    {
                        await OnSubmitSearchClick();
                    }
                    break;
                case "ArrowDown":
                    if (!SearchService.ShowDropdown && Session.Details.Count > 0)
                    {
                        // Wraps to the top: with 3 lines, index 2 goes to 0, and no selection (-1)
                        // goes to 0 as well.
                        SelectedIndex = (SelectedIndex + 1) % Session.Details.Count;
                        NeedScrollToSelected = true;
                    }
                    break;
                case "ArrowUp":
                    if (!SearchService.ShowDropdown && Session.Details.Count > 0)
                    {
                        // Wraps to the bottom: index 0 or no selection (-1) moves to the last
                        // line.
                        SelectedIndex = SelectedIndex <= 0 ? Session.Details.Count - 1 : SelectedIndex - 1;
                        NeedScrollToSelected = true;
                    }
                    break;
                case "Insert":
                    await RestoreFocusToSearch();
                    break;
                case "Escape":
                    await OnEscapeKeyClick();
                    break;
                case "F1":
                    OnToggleShortcutHelpClick();
                    break;
                case "F2":
                    OnFindMemberClick();
                    break;
                case "F3":
                    OnShowPrescriptionClick();
                    break;
                case "F4":
                    await OnOpenCashDrawerClick();
                    break;
                case "F6":
                    OnShowRecentSalesClick();
                    break;
                case "F7":
                    OnOrderDiscountClick();
                    break;
                case "F9":
                    await OnHangOrderClick();
                    break;
                case "F10":
                    OnShowHangListClick();
                    break;
                case "F11":
                    OnShiftClick();
                    break;
                case "F12":
                    OnLockClick();
                    break;
                case "Delete":
                    // 搜索框为空时删除选中明细
                    if (string.IsNullOrWhiteSpace(SearchService.Keyword)
                        && SelectedIndex >= 0 && SelectedIndex < Session.Details.Count)
                    {
                        // Only with an empty keyword, so Delete still deletes text while the
                        // cashier is typing. The bounds check keeps a stale index from removing
                        // the wrong line.
                        await OnRemoveDetailClick(SelectedIndex);
                    }
                    break;
            }
        }

        // 选中搜索结果中的批次行
        private async Task OnSearchSelectClick(PosSellableBatchDto batchRow)
        {
            // The search is cleared and rendered before the slower cart add, so the dropdown
            // closes at once.
            SearchService.ClearSearch();
            StateHasChanged();
            await AddBatchRowToCart(batchRow);
            try
            {
                // Focus returns to the search box for the next scan; a failure to focus is
                // ignored.
                await SearchInputRef.FocusAsync();
            }
            catch { }
        }

        // 按批次行重新读取商品与批次后加入购物车
        private async Task AddBatchRowToCart(PosSellableBatchDto batchRow)
        {
            // A null row is ignored with no message.
            if (batchRow == null) return;
            try
            {
                // The goods are looked up again by code on a worker thread, because the search row
                // may be stale by the time it is chosen.
                var goods = await Task.Run(() => GoodsDal.GetByGoodCode(batchRow.GoodCode));
                if (goods == null)
                {
                    await Message.Error("商品已不存在: [" + batchRow.GoodCode + "]");
                    return;
                }

                // The batch is re-read by id. A null result means it can no longer be sold, and
                // the cashier is asked to pick again.
                var batch = await Task.Run(() => CartService.GetBatchById(batchRow.BatchId));
                if (batch == null)
                {
                    await Message.Error("批次已不可用: [" + batchRow.BatchNo + "]，请重新选择");
                    return;
                }

                // Only goods and a batch that were both found again reach the cart.
                await AddGoodsToCart(goods, batch);
            }
            catch (Exception ex)
            {
                // Any failure plays the error sound before showing the message, and the cart is
                // left as it was.
                await PlayAudioAsync("error");
                await Message.Error("商品添加失败: " + ex.Message);
            }
        }
    }
}
