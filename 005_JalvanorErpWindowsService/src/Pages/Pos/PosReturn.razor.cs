/*
 * Runs the point-of-sale return screen as a three-step flow tracked by CurrentStep: search for a
 * sale, choose quantities on its lines, then show the completed return with a countdown back to
 * the main page. Selecting an order starts several background loads that fill in state as they
 * finish and re-render through InvokeAsync(StateHasChanged): already-returned quantities, the
 * order's returnable trace codes and its YbBill log. Confirming waits for the returned-quantity
 * load first. It then checks that typed quantities agree with scanned trace codes and refuses
 * orders matched by IsYbOrder. Only then does it hand the order and rows to ReturnService and,
 * when settings ask, print a receipt through the WebView bridge. Rendering is gated by
 * ShouldRender, which compares a set of displayed values with the Prev* snapshot taken in
 * OnAfterRender, so any newly displayed state must be added to both methods.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

[Layout(typeof(PosLayout))]
[Route("/pos/return")]
[Route("/pos/return/{PrefilledOrderNo}")]
public partial class PosReturn : ComponentBase, IDisposable
{
    [Inject] ICurrentUser CurrentUser { get; set; }

    [Inject]
    private PosTraceUploadService TraceUploadService { get; set; }

    [Inject]
    private PosReturnService ReturnService { get; set; }

    [Inject] private TradeSaleDal SaleDal { get; set; }

    [Inject] private Jalvanor.Erp.Blls.SaleBll SaleBll { get; set; }

    [Inject] private Jalvanor.Erp.Dals.TradeMoncodeDal TradeMoncodeDal { get; set; }

    [Inject] private ModelCreatorService ModelCreator { get; set; }

    [Inject] private NavigationManager Navigation { get; set; }

    [Inject] private WebViewBridgeService BridgeService { get; set; }

    [Inject] private PosSettingsService PosSettings { get; set; }

    /// <summary>
    /// 接收从收银主页回车预填充的销售单号；带此参数时自动执行搜索。
    /// </summary>
    [Parameter]
    public string? PrefilledOrderNo { get; set; }
    [Inject]
    private TradeHomeDal TradeHomeDal { get; set; }
    [Inject] private Jalvanor.Erp.Models.Common.Interfaces.ISystemContext SystemContext { get; set; }
    [Inject] private Jalvanor.Erp.Dals.Medical.YbBillLogDal BillLogDal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    /// <summary>
    /// Search text sent as the order-number keyword; trimmed at search time, and an empty value
    /// lists every sale in the chosen date range.
    /// </summary>
    private string vSearchKeyword = string.Empty;
    private string vDateRange = "today"; // 查询时间范围：today/3days/7days/30days/all
    /// <summary>
    /// Chosen return reason; the value "其他" additionally requires vReturnReasonOther to be filled
    /// before confirming and is replaced by that text when submitting and printing.
    /// </summary>
    private string vReturnReason = string.Empty;
    private string vReturnReasonOther = string.Empty;
    private string SearchError = string.Empty;
    private string ReturnError = string.Empty;
    private string PrintReceiptError = string.Empty;
    /// <summary>
    /// Order number of the sale being returned, kept alongside SelectedOrder and cleared with it by
    /// OnBackToSearchClick.
    /// </summary>
    private string SelectedOrderNo = string.Empty;
    /// <summary>
    /// Number assigned by ReturnService to the created return order, printed on the receipt.
    /// </summary>
    private string ReturnOrderNo = string.Empty;
    private ElementReference SearchInputRef;
    private ElementReference WrapperRef;
    /// <summary>
    /// Pending load of already-returned quantities for the selected order; OnConfirmReturnClick
    /// awaits it so submission never uses quantities the load is about to overwrite.
    /// </summary>
    private Task? ReturnedQtyLoadTask;
    /// <summary>
    /// Seconds left before leaving the completed screen; StartCountdown overwrites it from
    /// settings, so this starting value only matters before the first return.
    /// </summary>
    private int vCountdown = 5;
    /// <summary>
    /// One-second timer driving vCountdown; disposed on navigation away and in Dispose so it stops
    /// ticking after the page is gone.
    /// </summary>
    private System.Threading.Timer? CountdownTimer;

    // 退货不一致警告弹窗状态
    private bool MismatchModalVisible;
    private List<MismatchRow> MismatchDetails = new();
    private bool MismatchCanContinue;
    private bool BypassMismatchCheck; // 用户确认继续后再次提交时跳过校验

    // 扫码退货相关（基于原销售单追溯码池）
    private string vScanCode = string.Empty;            // 扫码输入框绑定值
    private string ScanMessage = string.Empty;          // 上次扫码结果提示
    private string ScanMessageCss = "rts-scan-info";    // 提示条样式：info / success / error

    // 原销售单可退追溯码池（MonCode → 码记录）
    private Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity> SourceCodeMap = new();

    private bool PickerVisible;                         // 追溯码追溯池弹窗开关

    private ElementReference ScanInputRef;

    private enum ReturnStep
    {
        SearchOrder,
        SelectItems,
        Completed
    }

    /// <summary>
    /// Drives which step the markup shows and how OnGlobalKeyDown interprets keys.
    /// </summary>
    private ReturnStep CurrentStep = ReturnStep.SearchOrder;
    private bool IsSearching;
    private bool Submitting;
    private bool PrintingReturn;

    private List<Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto> SearchResults = new();
    private List<Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto> RecentSales = new();
    private Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto? SelectedOrder;
    private List<ReturnItemViewModel> ReturnItems = new();
    private List<RefundMethodItem> RefundBreakdown = new();
    private string ElecRefundMessage = string.Empty;
    private bool ElecRefundOk;

    // 今日退货统计（首屏显示，提示员工已退）
    private int TodayReturnCount;
    private decimal TodayReturnAmount;

    // 值固定为元组（累计退货笔数, 累计退货金额），用于判断原单是否已全部退货
    private Dictionary<string, (int Count, decimal Amount)> ReturnStatusMap = new();

    /// <summary>
    /// Counts rows with a positive quantity, not units; two rows returning 3 and 1 give 2 here and
    /// 4 in TotalReturnQty.
    /// </summary>
    private int ReturnItemCount => ReturnItems.Count(r => r.ReturnQty > 0);
    private int TotalReturnQty => ReturnItems.Where(r => r.ReturnQty > 0).Sum(r => r.ReturnQty);
    /// <summary>
    /// Refund is price times quantity over selected rows, e.g. 2 × 12.50 + 1 × 8.00 = 33.00; the
    /// actual refund split comes back from ReturnService in RefundBreakdown.
    /// </summary>
    private decimal TotalRefundAmount => ReturnItems.Where(r => r.ReturnQty > 0).Sum(r => r.Price * r.ReturnQty);
    /// <summary>
    /// Needs at least one selected row, a non-YbBill order and a reason, plus the free-text reason
    /// when "其他" is chosen.
    /// </summary>
    private bool CanConfirmReturn => ReturnItemCount > 0 && !IsYbOrder && !string.IsNullOrWhiteSpace(vReturnReason)
                                      && (vReturnReason != "其他" || !string.IsNullOrWhiteSpace(vReturnReasonOther));

    /// <summary>
    /// Rows with nothing left to return count as selected, so an order whose line of 3 was already
    /// fully returned still reads as all selected when the other rows are chosen; an empty list is
    /// never all selected.
    /// </summary>
    private bool IsAllSelected => ReturnItems.Count > 0 && ReturnItems.All(r => r.ReturnQty > 0 || r.OriginalQty - r.AlreadyReturnedQty <= 0);

    // 医保单据识别：原单含 PayType=3 或有 YbPayAmt>0 视为医保单；日志已到 YbBillLog 缓存
    private Jalvanor.Erp.Models.YiBao.SdkDto.YbBillLog? YbBill;
    private bool YbBillLoading;
    private string YbBillLoadError = string.Empty;
    /// <summary>
    /// Prev* fields hold the values seen at the last render; ShouldRender compares against them and
    /// OnAfterRender refreshes them.
    /// </summary>
    private ReturnStep PrevStep;
    private bool PrevIsSearching;
    private bool PrevSubmitting;
    private bool PrevPrintingReturn;
    /// <summary>
    /// Starts at -1 so it cannot equal any countdown value before the first snapshot is taken.
    /// </summary>
    private int PrevCountdownVal = -1;
    private int PrevSearchCount;
    private int PrevRecentCount;
    private string PrevSearchError = string.Empty;
    private string PrevReturnError = string.Empty;
    private string PrevPrintReceiptError = string.Empty;
    private int PrevTodayReturnCount;
    private decimal PrevTodayReturnAmount;
    private int PrevReturnItemCount;
    private int PrevTotalReturnQty;
    private decimal PrevTotalRefundAmount;
    private string PrevReturnReason = string.Empty;
    private string PrevReturnReasonOther = string.Empty;
    private string PrevDateRange = "today";
    private int PrevReturnStatusMapCount;
    private bool PrevYbBillLoading;
    private string PrevYbBillLoadError = string.Empty;
    private bool PrevIsYbOrder;
    private string PrevYbBillSetlId = string.Empty;
    /// <summary>
    /// Starts at -1 so it differs from any real code count until OnAfterRender stores the first
    /// snapshot.
    /// </summary>
    private int PrevSourceCodeMapCount = -1;
    private string PrevScanMessage = string.Empty;
    private int PrevTotalScannedCodeCount;
    private bool PrevPickerVisible;
    private bool PrevMismatchModalVisible;
    private bool PrevMismatchCanContinue;
    private int PrevMismatchDetailCount;
    private string PrevElecRefundMessage = string.Empty;

    /// <summary>
    /// The two loaders are started without being awaited, so a prefilled order number is searched
    /// while they still run; each loader re-renders itself when its data arrives.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadTodayReturnSummary();
        LoadRecentSales();

        // A prefilled order number goes through the normal search, so a single match is selected
        // automatically and the screen jumps straight to item selection.
        if (!string.IsNullOrWhiteSpace(PrefilledOrderNo))
        {
            vSearchKeyword = PrefilledOrderNo;
            await OnSearchClick();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is set only after the first render, because the input element does not exist in
        // the browser before then.
        if (firstRender)
        {
            try { await SearchInputRef.FocusAsync(); }
            catch { /* element may not be rendered yet */ }
        }
    }

    /// <summary>
    /// 后台异步加载今日退货汇总。
    /// fire-and-forget：内部自保护，失败静默降级。
    /// </summary>
    private async Task LoadTodayReturnSummary()
    {
        // The query runs on a worker thread and the result is applied via InvokeAsync, since this
        // task is not awaited by the caller; any exception leaves the counters at zero.
        try
        {
            var (count, amount) = await Task.Run(() => TradeHomeDal.GetTodayReturnSummary());
            TodayReturnCount = count;
            TodayReturnAmount = amount;
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // 静默降级：汇总条不显示
        }
    }

    /// <summary>
    /// 加载今日最近销售单
    /// </summary>
    private async Task LoadRecentSales()
    {
        // Lists at most 5 sales from midnight today up to midnight tomorrow, with an empty keyword
        // so no order-number filter applies.
        try
        {
            var param = ModelCreator.Create<Jalvanor.Erp.Models.Params.Common.BaseGetParam>();
            param.Keyword = string.Empty;
            param.PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 5 };
            param.StartTime = DateTime.Now.Date;
            param.EndTime = DateTime.Now.Date.AddDays(1);

            var result = await Task.Run(() => SaleBll.GetSaleinfoList(param));
            RecentSales = result?.Values ?? new List<Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto>();
            await InvokeAsync(StateHasChanged);

            // 加载退货状态后异步执行（不阻塞主 UI 渲染）
            if (RecentSales.Count > 0)
            {
                // Return badges are loaded after the list has been rendered, so the list shows
                // first and the badges appear when the status query completes.
                _ = LoadReturnStatusForResults(RecentSales);
            }
        }
        catch
        {
            // 静默失败
        }
    }

    /// <summary>
    /// 查询搜索结果中每笔订单是否有退货记录（per-row 退货状态徽标）
    /// </summary>
    private async Task LoadReturnStatusForResults(List<Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto> orders)
    {
        // Orders with an empty number are skipped; results are merged into ReturnStatusMap and
        // existing entries are never removed, so statuses from earlier searches and the recent
        // list accumulate.
        try
        {
            var orderNos = orders.Select(o => o.OrderNo).Where(n => !string.IsNullOrEmpty(n)).ToList();
            var statusMap = await Task.Run(() => SaleDal.GetReturnStatusByOriginalOrders(orderNos));
            foreach (var kv in statusMap)
            {
                ReturnStatusMap[kv.Key] = kv.Value;
            }
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // 静默失败，不影响主流程
        }
    }

    /// <summary>
    /// Typing clears a previous search error so the message does not stay beside new input.
    /// </summary>
    private void OnSearchInput(ChangeEventArgs e)
    {
        vSearchKeyword = e.Value?.ToString() ?? string.Empty;
        SearchError = string.Empty;
    }

    /// <summary>
    /// Enter searches and Escape leaves the page; other keys are ignored here.
    /// </summary>
    private async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnSearchClick();
        else if (e.Key == "Escape") OnBackClick();
    }

    /// <summary>
    /// IsSearching is set and rendered before the query so the UI can show progress; the finally
    /// block always clears it, including on the early return when nothing is found.
    /// </summary>
    private async Task OnSearchClick()
    {
        SearchError = string.Empty;
        IsSearching = true;
        StateHasChanged();

        try
        {
            // 按日期范围 + 关键词查询：空关键词在限定时间段内返回全部销售单；
            // 有关键词则在时间范围内做单号模糊匹配
            var param = ModelCreator.Create<Jalvanor.Erp.Models.Params.Common.BaseGetParam>();
            param.Keyword = vSearchKeyword?.Trim() ?? string.Empty;
            param.PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 20 };
            var now = DateTime.Now;
            // The end bound is midnight tomorrow, so all of today is included; with "3days" the
            // start is midnight three days ago, covering four calendar days.
            param.EndTime = now.Date.AddDays(1);
            // Any range value not listed, such as "all", falls back to DateTime.MinValue and
            // removes the lower bound; at most 20 results are returned either way.
            param.StartTime = vDateRange switch
            {
                "today" => now.Date,
                "3days" => now.Date.AddDays(-3),
                "7days" => now.Date.AddDays(-7),
                "30days" => now.Date.AddDays(-30),
                _ => DateTime.MinValue
            };

            var result = await Task.Run(() => SaleBll.GetSaleinfoList(param));
            SearchResults = result?.Values ?? new List<Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto>();

            // The empty-result message depends on whether a keyword was typed, telling the cashier
            // whether the range or the order number found nothing.
            if (SearchResults.Count == 0)
            {
                SearchError = string.IsNullOrWhiteSpace(param.Keyword)
                    ? "未找到该时间范围内的销售记录"
                    : $"未找到单号包含 \"{param.Keyword}\" 的销售记录";
                return;
            }

            // 加载退货状态（per-row 标记哪些单已退过）
            await LoadReturnStatusForResults(SearchResults);

            // Exactly one match is selected automatically; this runs after the return statuses are
            // loaded, so the fully-returned check in OnSelectOrderClick sees current data.
            if (SearchResults.Count == 1)
            {
                OnSelectOrderClick(SearchResults[0]);
            }
        }
        catch (Exception ex)
        {
            SearchError = $"查询失败: {ex.Message}";
        }
        finally
        {
            IsSearching = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the return grid from the sale's detail lines with every quantity preset to the full
    /// original quantity, then starts the background loads that correct those quantities and fill
    /// the trace-code pool and YbBill state.
    /// </summary>
    private void OnSelectOrderClick(Jalvanor.Erp.Models.Dtos.SaleSearchInfoDto? order)
    {
        // An order is refused only when its cumulative returned amount reaches its total: with
        // TotalAmt 100, a returned amount of 100 blocks it while 60 still allows a partial return.
        if (order == null) return;

        // 全单已退时禁止二次退货（避免超额退款）；已退部分但未全退的允许继续
        if (ReturnStatusMap.TryGetValue(order.OrderNo, out var stat) && stat.Amount >= order.TotalAmt)
        {
            SearchError = $"单号 {order.OrderNo} 已全部退货，不能再退。";
            StateHasChanged();
            return;
        }

        // YbBill and its error are reset before the new load starts so IsYbOrder and the notice
        // never reflect the previously selected order.
        SelectedOrder = order;
        SelectedOrderNo = order.OrderNo;
        YbBill = null;
        YbBillLoadError = string.Empty;
        _ = LoadYbBillLogAsync(order.OrderNo);
        ReturnItems = (order.Details ?? new List<Jalvanor.Erp.Models.Dtos.SaleListDto>()).Select(d => new ReturnItemViewModel
        {
            GoodCode = d.GoodCode,
            GoodName = d.GoodName,
            Spec = d.Spec,
            BatchNo = d.BatchNo,
            Price = d.Price,
            OriginalQty = d.Quantity,
            AlreadyReturnedQty = 0,
            ReturnQty = d.Quantity,
            CostPrice = d.CostPrice,
            SupplierId = d.SupplierId,
            MftDate = d.MftDate,
            UsefulDate = d.UsefulDate,
            TradingUnit = d.TradingUnit,
            // 构建退货上报所需的 GoodsBaseinfoEntity
            GoodsBaseinfo = d.Adapt<Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity>(),
            // 从销售时的 Remark 中提取追溯码（退货上报必需）
            TraceCode = PosTraceUploadService.ExtractTraceCode(d.Remark) ?? string.Empty
        }).ToList();

        // 防止快速选择+确认时，LoadAlreadyReturnedQty 异步回写覆盖用户操作
        ReturnedQtyLoadTask = LoadAlreadyReturnedQty(order.OrderNo);
        // 异步加载原销售单追溯码池，用于扫码退货（不阻塞主 UI）
        _ = LoadSourceCodeMapAsync(order.OrderNo);
        // The step changes immediately, so the grid shows full quantities until
        // LoadAlreadyReturnedQty replaces them.
        CurrentStep = ReturnStep.SelectItems;
        StateHasChanged();
    }

    /// <summary>
    /// 异步加载原销售单下所有可退追溯码，并过滤掉已退/已销毁的码。
    /// 不阻塞 UI；查询异常时静默降级为不允许扫码。
    /// </summary>
    private async Task LoadSourceCodeMapAsync(string? originalOrderNo)
    {
        // The pool maps each trace code to its sale record; an empty map means scanning rejects
        // every code and the picker refuses to open.
        try
        {
            if (string.IsNullOrEmpty(originalOrderNo))
            {
                SourceCodeMap = new Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
                return;
            }
            var tid = CurrentUser.TenantId;
            var allCodes = await Task.Run(() => TradeMoncodeDal.GetMonCodesByOrderNo(tid, originalOrderNo!));
            // Each early exit replaces the map with an empty one, so codes from a previously
            // selected order cannot remain scannable.
            if (allCodes == null || allCodes.Count == 0)
            {
                SourceCodeMap = new Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
                await InvokeAsync(StateHasChanged);
                return;
            }
            // 仅保留 XS 已审核的码（销售产出的码）
            var xsCodes = allCodes
                .Where(c => c != null
                    && c.OrderType == Jalvanor.Erp.Models.Common.Enums.OrderType.XS
                    && c.AuditStatus == Jalvanor.Erp.Models.Common.Enums.AuditStatus.Audit
                    && !string.IsNullOrEmpty(c.MonCode))
                .ToList();
            if (xsCodes.Count == 0)
            {
                SourceCodeMap = new Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
                await InvokeAsync(StateHasChanged);
                return;
            }
            // 批量判定当前占用状态：map 中 LastOperationType=XT/XJ 视为已退/已销毁
            var monCodes = xsCodes.Select(c => c.MonCode!).Distinct().ToList();
            // Codes whose last operation is a return or destruction are removed; the remaining
            // records are grouped by code and the first record of each group is kept, so duplicate
            // rows for one code collapse to a single entry.
            var occupiedSet = await Task.Run(() => GetOccupiedCodes(tid, monCodes));
            SourceCodeMap = xsCodes
                .Where(c => !occupiedSet.Contains(c.MonCode!))
                .GroupBy(c => c.MonCode!)
                .ToDictionary(g => g.Key, g => g.First());
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // 查询 / 映射表异常不应吞掉搜索结果；记录日志后降级为禁用扫码
            try { Console.Error.WriteLine($"[PosReturn] LoadSourceCodeMapAsync: {ex}"); } catch { }
            SourceCodeMap = new Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
        }
    }

    /// <summary>
    /// Runs one mapping lookup per code on the calling thread, which is why the caller wraps it in
    /// Task.Run; if any lookup throws, an empty set is returned and no code is treated as occupied.
    /// </summary>
    private HashSet<string> GetOccupiedCodes(string tenantId, List<string> monCodes)
    {
        try
        {
            var result = new HashSet<string>();
            foreach (var code in monCodes)
            {
                var map = TradeMoncodeDal.GetMapByMonCode(tenantId, code);
                if (map != null && (map.LastOperationType == Jalvanor.Erp.Models.Common.Enums.OrderType.XT
                    || map.LastOperationType == Jalvanor.Erp.Models.Common.Enums.OrderType.XJ))
                {
                    result.Add(code);
                }
            }
            return result;
        }
        catch
        {
            return new HashSet<string>();
        }
    }

    /// <summary>
    /// 处理扫码退货输入框的键盘事件（Enter 提交扫描）。
    /// </summary>
    private async Task OnScanInputKeyDown(KeyboardEventArgs e)
    {
        // Only Enter submits, so a scanner that ends each code with Enter adds one code per scan.
        if (e == null) return;
        if (e.Key != "Enter") return;
        await ProcessScanCodeAsync();
    }

    /// <summary>
    /// Validates a scanned code against the order's returnable pool and adds it to the matching
    /// grid row, raising that row's quantity when the scan count exceeds it; focus goes back to the
    /// scan box after every outcome so scanning can continue.
    /// </summary>
    private async Task ProcessScanCodeAsync()
    {
        var code = (vScanCode ?? string.Empty).Trim();
        // The box is cleared before validation, so even a rejected code leaves it empty for the
        // next scan.
        vScanCode = string.Empty;    // 自动清空输入以便连续扫描
        if (string.IsNullOrEmpty(code))
        {
            await InvokeAsync(StateHasChanged);
            return;
        }

        // FR-003：原销售单有追溯码池校验（必须在原销售单可退码集合内）
        if (!SourceCodeMap.TryGetValue(code, out var sourceCode))
        {
            SetScanMessage($"码不在原销售单可退范围（或已退/已销毁）：{code}", "error");
            await InvokeAsync(StateHasChanged);
            try { await ScanInputRef.FocusAsync(); } catch { }
            return;
        }

        // FR-004：匹配未退款项（grid 中需存在该 goodCode+batchNo）
        var item = ReturnItems.FirstOrDefault(r =>
            r.GoodCode == sourceCode.GoodCode && r.BatchNo == sourceCode.BatchNo);
        if (item == null)
        {
            SetScanMessage($"码对应商品不在退货列表：{code}", "error");
            await InvokeAsync(StateHasChanged);
            try { await ScanInputRef.FocusAsync(); } catch { }
            return;
        }

        // FR-005：同一 MonCode 不可重复追加到同一行
        if (item.ScannedCodes != null && item.ScannedCodes.Any(c => c.MonCode == code))
        {
            SetScanMessage($"该码已扫描：{code}", "info");
            await InvokeAsync(StateHasChanged);
            try { await ScanInputRef.FocusAsync(); } catch { }
            return;
        }

        // FR-006/007：追加到 ScannedCodes + 数量同步加 1
        item.ScannedCodes ??= new List<Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
        item.ScannedCodes.Add(sourceCode);
        // Quantity only grows: with ReturnQty 2 a third scanned code makes it 3, but with
        // ReturnQty 5 and one code scanned it stays 5; the difference is caught later by the
        // mismatch check.
        item.ReturnQty = Math.Max(item.ReturnQty, item.ScannedCodes.Count);

        SetScanMessage($"已添加：{code} → {item.GoodName}（已扫 {item.ScannedCodes.Count} 个）", "success");
        await InvokeAsync(StateHasChanged);
        try { await ScanInputRef.FocusAsync(); } catch { }
    }

    /// <summary>
    /// Any type other than "success" or "error" falls back to the info style.
    /// </summary>
    private void SetScanMessage(string text, string type)
    {
        ScanMessage = text;
        // FR-001：配套 .rts-scan-msg 基类
        ScanMessageCss = type switch
        {
            "success" => "rts-scan-success",
            "error" => "rts-scan-error",
            _ => "rts-scan-info"
        };
    }

    // ===== FR-025~036：弹窗选择（TD-006 抽组件）=====

    private void OnOpenPickerClick()
    {
        // Opening is refused while the pool is empty or still loading, with an info message
        // instead.
        if (SourceCodeMap == null || SourceCodeMap.Count == 0)
        {
            SetScanMessage("当前销售单暂无可退追溯码", "info");
            return;
        }
        PickerVisible = true;
    }

    private void OnClosePicker()
    {
        PickerVisible = false;
    }

    /// <summary>
    /// 组件选择确认后的回调——组件已经把选中码写进 ReturnItems.ScannedCodes，
    /// 这里只需要重渲染 + 设置扫码提示。
    /// </summary>
    private void OnPickerConfirmed()
    {
        // Totals codes across all rows rather than just the newly picked ones, e.g. 2 codes on one
        // row and 3 on another report 5.
        var totalScanned = ReturnItems.Sum(r => r.ScannedCodes?.Count ?? 0);
        SetScanMessage($"已应用清单选择：共 {totalScanned} 个码", "success");
    }

    // ===== FR-033~042：退货数量与扫码数一致性检查 =====

    private void OnMismatchCancelClick()
    {
        // Clearing the bypass here means the next confirm runs the quantity-versus-scan check
        // again.
        MismatchModalVisible = false;
        BypassMismatchCheck = false;
    }

    /// <summary>
    /// Resubmits with the check skipped; it does nothing when a row was over-scanned, because
    /// MismatchCanContinue is false then.
    /// </summary>
    private async Task OnMismatchContinueClick()
    {
        if (!MismatchCanContinue) return;
        MismatchModalVisible = false;
        BypassMismatchCheck = true;
        await OnConfirmReturnClick();
    }

    /// <summary>
    /// 异步加载原收款单的医保结算记录（用于 2103 撤销结算）。
    /// 优先查 YbBillLog（落库主源）；查询失败/无记录时给 UI 兜底说明。
    /// </summary>
    private async Task LoadYbBillLogAsync(string? saleNo)
    {
        // Rendering before the query lets the UI show the detection state while the log is fetched
        // on a worker thread.
        YbBillLoading = true;
        await InvokeAsync(StateHasChanged); // 先让 UI 显示「正在识别」
        try
        {
            var log = await Task.Run(() => BillLogDal.GetBySaleNo(saleNo));
            if (log != null)
            {
                YbBill = log;
                return;
            }

            // When no log exists but the order's pay type or YbPayAmt marks it, an explanatory
            // error is set now so the cashier sees it on selection instead of at confirm; orders
            // without those markers get no message.
            YbBill = null;
            // 业务判定 && DB 也无缓存：明确提示，避免退货点「确认」时才冷不丁报错
            if (SelectedOrder != null && (SelectedOrder.PayType == Jalvanor.Erp.Models.Common.Enums.PayType.Medical || SelectedOrder.YbPayAmt > 0))
            {
                YbBillLoadError = "未找到原结算记录，无法走 2103 撤销。可能原因：医保结算未落库、原单已被冲正、或已退款。可到「医保服务 → 冲正记录」检查后续处理。";
            }
        }
        catch (Exception ex)
        {
            YbBillLoadError = "加载原医保结算失败: " + ex.Message;
        }
        finally
        {
            YbBillLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// 加载原始订单已退货的数量并更新可退数量
    /// </summary>
    private async Task LoadAlreadyReturnedQty(string? originalOrderNo)
    {
        // Looks up returned quantities keyed by goods code and batch number joined with an
        // underscore, then recomputes every row's ReturnQty, replacing any value set before the
        // load finished.
        try
        {
            var returnedMap = await Task.Run(() => SaleDal.GetReturnedQtyByOriginalOrder(originalOrderNo!));

            foreach (var item in ReturnItems)
            {
                var key = $"{item.GoodCode}_{item.BatchNo}";
                if (returnedMap != null && returnedMap.TryGetValue(key, out var alreadyQty))
                {
                    item.AlreadyReturnedQty = alreadyQty;
                }
                // 可退数量 = 原始数量 - 已退数量
                var canReturn = item.OriginalQty - item.AlreadyReturnedQty;
                item.ReturnQty = canReturn > 0 ? canReturn : 0;
            }
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // 静默失败
        }
    }

    /// <summary>
    /// If every returnable row is selected, all quantities drop to zero; otherwise each row with
    /// remaining stock gets its full remaining quantity, overwriting any partial amount typed
    /// earlier.
    /// </summary>
    private void OnToggleSelectAllClick()
    {
        if (IsAllSelected)
        {
            foreach (var item in ReturnItems) item.ReturnQty = 0;
        }
        else
        {
            foreach (var item in ReturnItems)
            {
                var canReturn = item.OriginalQty - item.AlreadyReturnedQty;
                if (canReturn > 0) item.ReturnQty = canReturn;
            }
        }
    }

    /// <summary>
    /// Submitting guards against double submission from both the button and the Enter key handler.
    /// </summary>
    private async Task OnConfirmReturnClick()
    {
        if (!CanConfirmReturn || Submitting) return;

        ReturnError = string.Empty;
        Submitting = true;
        StateHasChanged();

        try
        {
            // 等待已退数量加载完成，避免超额退款
            if (ReturnedQtyLoadTask != null)
            {
                await ReturnedQtyLoadTask;
            }

            // FR-038：数量与扫码数一致性检查
            // TD-007 注意：__AnonymousType 需本地化，禁止跨方法传递，统一用命名 MismatchRow
            if (!BypassMismatchCheck)
            {
                var mismatch = ReturnItems
                    .Where(r => r.ReturnQty > 0
                                && r.ScannedCodes != null
                                && r.ScannedCodes.Count > 0
                                && r.ScannedCodes.Count != r.ReturnQty)
                    .Select(r => new MismatchRow
                    {
                        GoodName = r.GoodName,
                        ScannedCount = r.ScannedCodes!.Count,
                        ReturnQty = r.ReturnQty,
                        IsOverScanned = r.ScannedCodes.Count > r.ReturnQty
                    })
                    .ToList();

                if (mismatch.Count > 0)
                {
                    MismatchDetails = mismatch;
                    // Under-scanning can be overridden but over-scanning cannot: ReturnQty 3 with
                    // 2 codes allows continuing, while 4 codes blocks it.
                    MismatchCanContinue = mismatch.All(m => !m.IsOverScanned);
                    MismatchModalVisible = true;
                    // Leaving here keeps BypassMismatchCheck false; the finally block still clears
                    // Submitting so the dialog's continue button can resubmit.
                    return;
                }
            }
            // Reset right after the check so the bypass applies to a single submission only.
            BypassMismatchCheck = false; // 单次有效

            // FR-038：退货不支持 PayType=3 医保单（退款需调医保中心 2103 撤销结算）
            if (IsYbOrder)
            {
                ReturnError = "医保单据请到「退费 → 医保退货/冲正」操作执行，常规退货页不处理医保退费。";
                return;
            }

            var reasonText = vReturnReason == "其他" ? vReturnReasonOther : vReturnReason;

            // NF-009：退货事务 + 电子支付退款
            var result = await ReturnService.CreateReturnOrderAsync(SelectedOrder!, ReturnItems, reasonText);
            // On success the result's breakdown and electronic-refund status are kept for the
            // completed screen and receipt; a failed electronic refund still completes the return
            // but raises a visible warning.
            if (result.Success)
            {
                ReturnOrderNo = result.ReturnOrderNo;
                RefundBreakdown = result.RefundBreakdown;
                ElecRefundMessage = result.ElecRefundMessage;
                ElecRefundOk = result.ElecRefundOk;
                // NF-009：电子支付退款失败时业务侧必须可见告警
                if (!string.IsNullOrEmpty(ElecRefundMessage) && !ElecRefundOk)
                {
                    Message.Warning(ElecRefundMessage);
                }
                CurrentStep = ReturnStep.Completed;
                StartCountdown();

                // The receipt prints in the background so the completed screen and countdown
                // appear without waiting for the printer.
                if (PosSettings.Current.AutoPrintReturnReceipt)
                {
                    _ = AutoPrintReturnReceipt();
                }
            }
            else
            {
                // A result that reports failure without throwing gets a generic retry message.
                ReturnError = "退货失败，请稍后重试";
            }
        }
        catch (Exception ex)
        {
            ReturnError = $"退货失败: {ex.Message}";
        }
        finally
        {
            Submitting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 判定当前销售单是否为医保单据。
    /// 任一条件成立即视为医保：① PayType=3（收银员显式选的医保单）② YbPayAmt>0（医保支付金额）。
    /// 退货单据带有「医保退费（2103）」入口，但常规退货页不处理医保退费，必须引导
    /// 员工到「医保退货/冲正」专用页并先调 2103 撤销结算。
    /// </summary>
    private bool IsYbOrder => SelectedOrder != null &&
        (YbBill != null // 日志表查到该单的结算记录 = 一定是医保单（最高优先级，绕开业务字段差异）
         || SelectedOrder.PayType == Jalvanor.Erp.Models.Common.Enums.PayType.Medical
         || SelectedOrder.YbPayAmt > 0);

    /// <summary>
    /// Leaves for the main POS page without touching this page's state.
    /// </summary>
    private void OnBackClick()
    {
        Navigation.NavigateTo("/pos/main");
    }

    /// <summary>
    /// Clears everything tied to the selected order, including scan state, mismatch dialog and
    /// YbBill context, so the next selection starts fresh; SearchResults is kept so the previous
    /// list is still shown.
    /// </summary>
    private void OnBackToSearchClick()
    {
        CurrentStep = ReturnStep.SearchOrder;
        SelectedOrder = null;
        SelectedOrderNo = string.Empty;
        ReturnItems.Clear();
        vReturnReason = string.Empty;
        vReturnReasonOther = string.Empty;
        ReturnError = string.Empty;
        // 重置客户端扫码状态
        vScanCode = string.Empty;
        ScanMessage = string.Empty;
        SourceCodeMap = new Dictionary<string, Jalvanor.Erp.Models.Entites.TradeMoncodeEntity>();
        PickerVisible = false;
        MismatchModalVisible = false;
        MismatchCanContinue = false;
        MismatchDetails = new List<MismatchRow>();
        BypassMismatchCheck = false;
        // 同时清医保上下文，下一次退货重新加载
        YbBill = null;
        YbBillLoadError = string.Empty;
        YbBillLoading = false;
    }

    /// <summary>
    /// The timer is disposed before navigating so it cannot fire a second navigation afterwards.
    /// </summary>
    private void OnNewCustomerClick()
    {
        CountdownTimer?.Dispose();
        Navigation.NavigateTo("/pos/main");
    }

    private async Task OnGlobalKeyDown(KeyboardEventArgs e)
    {
        // On the completed screen any key returns to the main page at once, cutting the countdown
        // short.
        if (CurrentStep == ReturnStep.Completed)
        {
            CountdownTimer?.Dispose();
            Navigation.NavigateTo("/pos/main");
            return;
        }

        switch (e.Key)
        {
            case "Escape":
                // Escape steps back one level: from item selection to search, and from search off
                // the page.
                if (CurrentStep == ReturnStep.SelectItems) OnBackToSearchClick();
                else OnBackClick();
                break;
            case "F2":
                if (CurrentStep == ReturnStep.SearchOrder)
                {
                    try { await SearchInputRef.FocusAsync(); }
                    catch { }
                }
                break;
            case "Enter":
                // Enter confirms only when the button itself would be enabled and no submission is
                // running.
                if (CurrentStep == ReturnStep.SelectItems && CanConfirmReturn && !Submitting)
                    await OnConfirmReturnClick();
                break;
            // Only Ctrl with A toggles selection; a plain A key is ignored so typing in inputs is
            // unaffected.
            case "a" or "A":
                // Ctrl+A：全选退货（SelectItems 步骤）
                if (e.CtrlKey && CurrentStep == ReturnStep.SelectItems)
                {
                    OnToggleSelectAllClick();
                }
                break;
        }
    }

    /// <summary>
    /// The timer first fires after one second and then every second, so AutoReturnSeconds of 5
    /// navigates after about five ticks; a value of 0 becomes -1 on the first tick and navigates
    /// after one second.
    /// </summary>
    private void StartCountdown()
    {
        vCountdown = PosSettings.Current.AutoReturnSeconds;
        // The callback runs on a thread-pool thread, so navigation and re-rendering are marshalled
        // through InvokeAsync.
        CountdownTimer = new System.Threading.Timer(async _ =>
        {
            vCountdown--;
            if (vCountdown <= 0)
            {
                CountdownTimer?.Dispose();
                await InvokeAsync(() => Navigation.NavigateTo("/pos/main"));
            }
            else
            {
                await InvokeAsync(StateHasChanged);
            }
        }, null, 1000, 1000);
    }

    /// <summary>
    /// PrintingReturn stops a manual click and the automatic print from running at the same time.
    /// </summary>
    private async Task OnPrintReturnReceiptClick()
    {
        if (PrintingReturn) return;

        PrintingReturn = true;
        StateHasChanged();

        try
        {
            var reasonText = vReturnReason == "其他" ? vReturnReasonOther : vReturnReason;

            // 收集所有有效追溯码：优先用每行扫码弹窗已选的 ScannedCodes（多码）；
            // 回退到 TraceCode（单码/无弹窗选择），避免小票漏出
            var allTraceCodes = new List<string>();
            foreach (var item in ReturnItems.Where(r => r.ReturnQty > 0))
            {
                if (item.ScannedCodes != null && item.ScannedCodes.Count > 0)
                    allTraceCodes.AddRange(item.ScannedCodes
                        .Where(c => c != null && !string.IsNullOrWhiteSpace(c.MonCode))
                        .Select(c => c.MonCode!));
                else if (!string.IsNullOrWhiteSpace(item.TraceCode))
                    allTraceCodes.Add(item.TraceCode);
            }
            // 去重（一行可能既有弹窗码又有回退码）
            var distinctTraceCodes = allTraceCodes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();

            // FR-046：小票底部追溯码独立一块（逐行换行）
            var traceCodesText = distinctTraceCodes.Count > 0
                ? "追溯码：\r\n" + string.Join("\r\n", distinctTraceCodes)
                : string.Empty;

            // The full store name is preferred, falling back to the short name and finally to an
            // empty string.
            var storeName = SystemContext.EntpInfo?.EntpName;
            if (string.IsNullOrWhiteSpace(storeName))
                storeName = SystemContext.EntpInfo?.EntpNameSimple ?? string.Empty;

            var printInput = new Jalvanor.Erp.Models.WebBridge.PrintReturnReceiptInput
            {
                ReturnOrderNo = ReturnOrderNo,
                OriginalOrderNo = SelectedOrder?.OrderNo ?? string.Empty,
                ReturnReason = reasonText,
                CashierName = CurrentUser.UserName ?? "收银员",
                ReturnTime = DateTime.Now,
                TotalRefund = TotalRefundAmount,
                StoreName = storeName,
                PrinterName = PosSettings.Current.ReturnReceiptPrinter ?? string.Empty,
                TraceCodesText = traceCodesText,
                Items = ReturnItems.Where(r => r.ReturnQty > 0).Select(r => new Jalvanor.Erp.Models.WebBridge.ReturnReceiptItemDto
                {
                    GoodName = r.GoodName,
                    Spec = r.Spec,
                    BatchNo = r.BatchNo,
                    UsefulDate = r.UsefulDate == default ? string.Empty : r.UsefulDate.ToString("yyyy-MM-dd"),
                    Qty = r.ReturnQty,
                    Price = r.Price,
                    Amount = r.Price * r.ReturnQty
                }).ToList(),
                RefundMethods = RefundBreakdown.Select(r => new Jalvanor.Erp.Models.WebBridge.ReturnReceiptRefundDto
                {
                    Name = r.Name,
                    Amount = r.Amount
                }).ToList()
            };

            // The print call is made through the WebView bridge; any exception sets a message
            // telling the cashier to retry with the print button.
            await BridgeService.CallAsync<Jalvanor.Erp.Models.WebBridge.PrintReturnReceiptResult>(
                Jalvanor.Erp.Models.WebBridge.BridgeActions.PrintReturnReceipt, printInput);
        }
        catch
        {
            PrintReceiptError = "小票打印失败，请检查打印机连接后点击「打印退货小票」重试";
        }
        finally
        {
            PrintingReturn = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The short delay lets the completed screen render before printing starts.
    /// </summary>
    private async Task AutoPrintReturnReceipt()
    {
        await Task.Delay(500);
        await OnPrintReturnReceiptClick();
    }

    /// <summary>
    /// Rendering happens only when one of the listed values differs from its last snapshot, so
    /// StateHasChanged after changing any other field does not by itself redraw the page.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (CurrentStep != PrevStep
            || IsSearching != PrevIsSearching
            || Submitting != PrevSubmitting
            || PrintingReturn != PrevPrintingReturn
            || vCountdown != PrevCountdownVal
            || SearchResults.Count != PrevSearchCount
            || RecentSales.Count != PrevRecentCount
            || SearchError != PrevSearchError
            || ReturnError != PrevReturnError
            || PrintReceiptError != PrevPrintReceiptError
            || TodayReturnCount != PrevTodayReturnCount
            || TodayReturnAmount != PrevTodayReturnAmount
            || ReturnItemCount != PrevReturnItemCount
            || TotalReturnQty != PrevTotalReturnQty
            || TotalRefundAmount != PrevTotalRefundAmount
            || vReturnReason != PrevReturnReason
            || vReturnReasonOther != PrevReturnReasonOther
            || vDateRange != PrevDateRange
            || ReturnStatusMap.Count != PrevReturnStatusMapCount
            || YbBillLoading != PrevYbBillLoading
            || YbBillLoadError != PrevYbBillLoadError
            || IsYbOrder != PrevIsYbOrder
            || (YbBill?.setl_id ?? string.Empty) != PrevYbBillSetlId
            || (SourceCodeMap?.Count ?? 0) != PrevSourceCodeMapCount
            || ScanMessage != PrevScanMessage
            || TotalScannedCodeCount != PrevTotalScannedCodeCount
            || PickerVisible != PrevPickerVisible
            || MismatchModalVisible != PrevMismatchModalVisible
            || MismatchCanContinue != PrevMismatchCanContinue
            || MismatchDetails.Count != PrevMismatchDetailCount
            || ElecRefundMessage != PrevElecRefundMessage)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the values just rendered so the next ShouldRender can tell whether anything visible
    /// has changed.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        PrevStep = CurrentStep;
        PrevIsSearching = IsSearching;
        PrevSubmitting = Submitting;
        PrevPrintingReturn = PrintingReturn;
        PrevCountdownVal = vCountdown;
        PrevSearchCount = SearchResults.Count;
        PrevRecentCount = RecentSales.Count;
        PrevSearchError = SearchError;
        PrevReturnError = ReturnError;
        PrevPrintReceiptError = PrintReceiptError;
        PrevTodayReturnCount = TodayReturnCount;
        PrevTodayReturnAmount = TodayReturnAmount;
        PrevReturnItemCount = ReturnItemCount;
        PrevTotalReturnQty = TotalReturnQty;
        PrevTotalRefundAmount = TotalRefundAmount;
        PrevReturnReason = vReturnReason;
        PrevReturnReasonOther = vReturnReasonOther;
        PrevDateRange = vDateRange;
        PrevReturnStatusMapCount = ReturnStatusMap.Count;
        PrevYbBillLoading = YbBillLoading;
        PrevYbBillLoadError = YbBillLoadError;
        PrevIsYbOrder = IsYbOrder;
        PrevYbBillSetlId = YbBill?.setl_id ?? string.Empty;
        PrevSourceCodeMapCount = SourceCodeMap?.Count ?? 0;
        PrevScanMessage = ScanMessage;
        PrevTotalScannedCodeCount = TotalScannedCodeCount;
        PrevPickerVisible = PickerVisible;
        PrevMismatchModalVisible = MismatchModalVisible;
        PrevMismatchCanContinue = MismatchCanContinue;
        PrevMismatchDetailCount = MismatchDetails.Count;
        PrevElecRefundMessage = ElecRefundMessage;
    }

    /// <summary>
    /// Stops the countdown timer if the page is left before it reaches zero.
    /// </summary>
    public void Dispose()
    {
        CountdownTimer?.Dispose();
    }

    /// <summary>
    /// True once a search has produced results or an error, distinguishing an untouched search
    /// screen from an empty result.
    /// </summary>
    private bool HasSearched => SearchResults.Count > 0 || !string.IsNullOrEmpty(SearchError);

    private bool HasSourceTraceCodes => SourceCodeMap != null && SourceCodeMap.Count > 0;
    private int SourceTraceCodeCount => SourceCodeMap?.Count ?? 0;
    /// <summary>
    /// Sums codes across all rows; also used by ShouldRender to detect new scans.
    /// </summary>
    private int TotalScannedCodeCount => ReturnItems.Sum(r => r.ScannedCodes?.Count ?? 0);

    /// <summary>
    /// 退货不一致警告弹窗的明细行（用于「退货数量 vs 扫码数」差异展示）。
    /// TD-007：禁止 __AnonymousType 跨方法传递，统一用命名类。
    /// </summary>
    private class MismatchRow
    {
        public string GoodName { get; set; } = string.Empty;
        /// <summary>
        /// Compared against ReturnQty; IsOverScanned is set when it is larger, which disables
        /// continuing in the dialog.
        /// </summary>
        public int ScannedCount { get; set; }
        public int ReturnQty { get; set; }
        public bool IsOverScanned { get; set; }
    }
}
