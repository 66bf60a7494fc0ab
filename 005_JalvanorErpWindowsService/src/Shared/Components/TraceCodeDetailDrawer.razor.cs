/*
 * Shows a drawer listing trace codes, either from a list passed in or queried from TradeMoncodeDal
 * by order and line, and can let the user mark codes as verified by scanning. Each Open method
 * resets scan input, message, selection and verify mode before showing the drawer.
 * OnAfterRenderAsync then starts or stops a global scanner on the JS side, depending on visibility
 * and whether verifying is enabled. Scans only flag items in memory. Entering verify mode
 * snapshots each code's flag so that exit can roll back, and apply either hands copies of all rows
 * to OnVerifyApplied or writes the verified codes itself. The first selected row's code drives the
 * detail and child-code lookups through AliHealthApiService, whose relations are flattened into
 * numbered ChildCodeRow entries.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Top.Api.Response;
using static Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 追溯码明细抽屉页面（右侧抽屉样式）
/// 支持两种模式：
/// 1. 查看模式：仅查看追溯码列表
/// 2. 核验模式：扫描追溯码进行核验，支持批量核验和取消核验
/// </summary>
public partial class TraceCodeDetailDrawer : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private AliHealthBlazorApiService? AliHealthApiService { get; set; }
    /// <summary>
    /// Supplies the three database loads and the fallback save of verify flags in
    /// OnApplyVerifyClick.
    /// </summary>
    [Inject] private Dals.TradeMoncodeDal? TradeMoncodeDal { get; set; }

    [Inject] private AppMessageService? MessageService { get; set; }

    // ===== 组件参数 =====

    /// <summary>是否启用核验模式（显示扫描输入框和核验操作）</summary>
    [Parameter] public bool EnableVerify { get; set; } = false;

    /// <summary>应用核验时的回调（由调用方负责写库）</summary>
    [Parameter] public EventCallback<List<TraceCodeDetailItem>> OnVerifyApplied { get; set; }

    // ===== 状态 =====
    private bool DrawerVisible = false;
    /// <summary>
    /// Replaced by every Open method, normally with the item count appended, e.g. "追溯码明细(3)".
    /// </summary>
    private string DrawerTitle = "追溯码明细";
    private List<TraceCodeDetailItem> CodeList = new();
    private List<TraceCodeDetailItem> SelectedRows = new();

    // ===== ★ 独立扫描码输入（每个抽屉实例独立，防止污染父组件）=====
    private string vScanCode = "";

    // ===== 核验操作结果提示 =====
    private string ScanMessage = "";
    /// <summary>
    /// These three colours are filled only by SetScanResult and go together with ScanMessage.
    /// </summary>
    private string ScanMessageBg = "";
    private string ScanMessageBorder = "";
    private string ScanMessageColor = "";

    // ===== 查看码详情弹窗 =====
    private bool CodeDetailVisible = false;
    private TraceCodeDetail CodeDetailResult = new();

    // ===== 查看子码弹窗 =====
    private bool ChildCodesVisible = false;
    private List<CodeRelationDtoDomain> ChildCodeList = new();

    /// <summary>
    /// Shared by the detail and child-code lookups, so both show the same loading state.
    /// </summary>
    private bool LoadingDetail = false;

    /// <summary>当前选中行的追溯码（从 SelectedRows 自动计算）</summary>
    private string SelectedCode => SelectedRows.FirstOrDefault()?.Code ?? "";
    /// <summary>
    /// 外部调用此方法打开抽屉（MonCode 列表）
    /// </summary>
    /// <param name="orderNo">当前订单号（用于核验成功后保存到 DB）</param>
    public async Task OpenFromMonCodeList(List<TradeMoncodeEntity> monCodes, string goodName = "", bool enableVerify = false, string orderNo = "")
    {
        // A null order number becomes "", and that later blocks the fallback save in
        // OnApplyVerifyClick.
        CurrentOrderNo = orderNo ?? "";
      
        // 重置所有状态（无论是否启用核验模式都必须重置，防止旧状态残留）
        VerifyMode = false;
        EnableVerify = enableVerify;

        // 构建标题：药品名称 + 追溯码数量
        DrawerTitle = !string.IsNullOrEmpty(goodName)
            ? $"{goodName} - 追溯码明细({monCodes?.Count ?? 0})"
            : $"追溯码明细({monCodes?.Count ?? 0})";

        // Code falls back to MonCode when Code is null. IsVerified copies the stored IsVerify, so
        // earlier saved verifications already show as verified. A null list gives an empty
        // CodeList and a title count of 0.
        CodeList = monCodes?.Select(m => new TraceCodeDetailItem
        {
            Code = m.Code ?? m.MonCode,
            GoodName = goodName,
            BatchNo = m.BatchNo,
            CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(m.CodeLevel),
            IsVerified = m.IsVerify
        }).ToList() ?? new List<TraceCodeDetailItem>();

        vScanCode = "";
        ScanMessage = "";
        SelectedRows = new List<TraceCodeDetailItem>();
        DrawerVisible = true;

        // Wrapped in InvokeAsync because a parent may call this from outside the component's
        // render context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 外部调用此方法打开抽屉
    /// 直接通过 orderNo + listId 从数据库查询追溯码
    /// </summary>
    public async Task OpenFromDatabaseAsync(string orderNo, string listId, string goodName = "", bool enableVerify = true)
    {
        // These assignments happen before the query, so on a load failure EnableVerify and
        // CurrentOrderNo are already changed while the drawer stays hidden.
        EnableVerify = enableVerify;

        // ★ 从数据库查询该明细的追溯码
        CurrentOrderNo = orderNo ?? "";
        // ★ 重置核验标记（从数据库加载的数据是原始状态，不是用户扫码后的状态）
        VerifyMode = false;

        // ★ 清空扫描输入框（避免上次扫描结果残留）
        vScanCode = "";
        ScanMessage = "";

        try
        {
            // The DAL query is synchronous, so Task.Run keeps it off the calling thread while the
            // handler awaits it.
            var monCodes = await Task.Run(() =>
                TradeMoncodeDal!.GetMonCodesByListId(CurrentUser.TenantId, orderNo, listId));

            DrawerTitle = !string.IsNullOrEmpty(goodName)
                ? $"{goodName} - 追溯码明细({monCodes?.Count ?? 0})"
                : $"追溯码明细({monCodes?.Count ?? 0})";

            CodeList = monCodes?.Select(m => new TraceCodeDetailItem
            {
                Code = m.Code ?? m.MonCode,
                GoodName = goodName,
                BatchNo = m.BatchNo,
                CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(m.CodeLevel),
                IsVerified = m.IsVerify

            }).ToList() ?? new List<TraceCodeDetailItem>();

            SelectedRows = new List<TraceCodeDetailItem>();
            DrawerVisible = true;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Only the message is shown here; DrawerVisible is not set, so a failed load never
            // opens the drawer.
            await MessageService!.Error("加载追溯码失败: " + ex.Message);
        }
    }

    /// <summary>
    /// 打开抽屉显示订单下所有明细的追溯码（用于抽屉工具栏按钮）
    /// </summary>
    public async Task OpenAllFromDatabaseAsync(string orderNo, bool enableVerify = true)
    {
        EnableVerify = enableVerify;
        CurrentOrderNo = orderNo ?? "";
    
        VerifyMode = false;
        vScanCode = "";
        ScanMessage = "";

        try
        {
            var monCodes = await Task.Run(() =>
                TradeMoncodeDal!.GetMonCodesByOrderNo(CurrentUser.TenantId, orderNo));

            DrawerTitle = $"追溯码明细({monCodes?.Count ?? 0})";

            // GoodName stays empty for rows spanning the whole order, so a scan success message
            // shows nothing after the colon.
            CodeList = monCodes?.Select(m => new TraceCodeDetailItem
            {
                Code = m.Code ?? m.MonCode,
                GoodName = "",
                BatchNo = m.BatchNo,
                CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(m.CodeLevel),
                IsVerified = m.IsVerify
            }).ToList() ?? new List<TraceCodeDetailItem>();

            SelectedRows = new List<TraceCodeDetailItem>();
            DrawerVisible = true;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            await MessageService!.Error("加载追溯码失败: " + ex.Message);
        }
    }

    /// <summary>
    /// 兼容旧调用方式（接受 List&lt;TraceCodeDetailItem&gt;）
    /// </summary>
    public async Task Open(List<TraceCodeDetailItem> items, string? title = null, bool enableVerify = false, string orderNo = "")
    {
        EnableVerify = enableVerify;
        CurrentOrderNo = orderNo ?? "";
      
        VerifyMode = false;
        DrawerTitle = title ?? $"追溯码明细({items?.Count ?? 0})";
        // The caller's list is kept as is rather than rebuilt, so scan marks change the caller's
        // own item objects.
        CodeList = items ?? new List<TraceCodeDetailItem>();
        vScanCode = "";
        ScanMessage = "";
        SelectedRows = new List<TraceCodeDetailItem>();
        DrawerVisible = true;
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnCloseClick()
    {
        DrawerVisible = false;
        // Stopping here, rather than waiting for the next render, releases the scanner even if no
        // render follows.
        await StopGlobalScannerAsync();
    }

    /// <summary>
    /// Runs after every render and compares the wanted scanner state with ScannerStarted, so each
    /// open or close is picked up on the render that follows it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // ★ 条件变化时启动/停止全局扫码监听
        bool shouldScan = DrawerVisible && (EnableVerify || VerifyMode);
        if (shouldScan && !ScannerStarted)
        {
            try
            {
                // If start throws, the error is swallowed and ScannerStarted stays false, so the
                // next render tries again.
                await JSRuntime.InvokeVoidAsync("jalvanorTraceCodeScanner.start");
                ScannerStarted = true;
            }
            catch { }
        }
        else if (!shouldScan && ScannerStarted)
        {
            await StopGlobalScannerAsync();
        }
    }

    /// <summary>
    /// Tracks whether the JS scanner is running; it keeps start and stop from being sent twice.
    /// </summary>
    private bool ScannerStarted = false;

    private async Task StopGlobalScannerAsync()
    {
        if (!ScannerStarted) return;
        try
        {
            await JSRuntime.InvokeVoidAsync("jalvanorTraceCodeScanner.stop");
        }
        catch { }
        // Cleared even when stop throws, so a failed stop is never retried.
        ScannerStarted = false;
    }

    public async ValueTask DisposeAsync()
    {
        await StopGlobalScannerAsync();
    }

    /// <summary>
    /// 扫码核验：扫描追溯码进行核验（只做 UI 标记，不做远程请求、不写库）。
    /// 写库仅在用户点击"应用并保存"时进行。
    /// </summary>
    private async Task OnScanVerifyClick()
    {
        // Blank input is ignored without changing the current message.
        if (string.IsNullOrWhiteSpace(vScanCode)) return;

        string scanCode = vScanCode.Trim();
        vScanCode = ""; // 清空输入框

        // 在当前列表中查找匹配的追溯码
        var matchItem = CodeList.FirstOrDefault(c => c.Code == scanCode && !c.IsVerified);
        if (matchItem != null)
        {
            // ★ 只做 UI 标记，不写库
            matchItem.IsVerified = true;

            // With 3 codes, one verified earlier, a matching scan gives "核验通过 (2/3): …".
            var verifiedCount = CodeList.Count(c => c.IsVerified);
            SetScanResult($"核验通过 ({verifiedCount}/{CodeList.Count}): {matchItem.GoodName}", "success");
        }
        else if (CodeList.Any(c => c.Code == scanCode && c.IsVerified))
        {
            SetScanResult($"该追溯码已核验过，请勿重复扫描", "warning");
        }
        else
        {
            SetScanResult($"该追溯码不在当前列表中: {scanCode}", "error");
        }

        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// type must be "success", "warning" or "error". Any other value changes the text but keeps the
    /// previous colours.
    /// </summary>
    private void SetScanResult(string msg, string type)
    {
        ScanMessage = msg;
        switch (type)
        {
            case "success":
                ScanMessageBg = "#f6ffed"; ScanMessageBorder = "#b7eb8f"; ScanMessageColor = "#389e0d";
                break;
            case "warning":
                ScanMessageBg = "#fffbe6"; ScanMessageBorder = "#ffe58f"; ScanMessageColor = "#d48806";
                break;
            case "error":
                ScanMessageBg = "#fff2f0"; ScanMessageBorder = "#ffccc7"; ScanMessageColor = "#cf1322";
                break;
        }
    }

    // ===== 查看码详情 =====
    private async Task OnViewCodeDetailClick()
    {
        // With no selected row SelectedCode is "", so the lookup is skipped.
        if (string.IsNullOrEmpty(SelectedCode)) return;

        LoadingDetail = true;
        // Rendered at once so the loading state shows before the remote call.
        StateHasChanged();
        try
        {
            var (detail, error) = await AliHealthApiService.QueryCodeDetailAsync(SelectedCode);
            // A non-empty error string counts as failure even if a detail came back; the finally
            // block still clears the loading flag.
            if (!string.IsNullOrEmpty(error))
            {
                await MessageService.Error(error);
                return;
            }
            // A null detail is replaced with an empty one so the popup always has an object to
            // bind.
            CodeDetailResult = detail ?? new TraceCodeDetail();
            CodeDetailVisible = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error("查询码详情失败: " + ex.Message);
        }
        finally
        {
            LoadingDetail = false;
            StateHasChanged();
        }
    }

    // ===== 查看子码 =====
    private async Task OnViewChildCodesClick()
    {
        if (string.IsNullOrEmpty(SelectedCode)) return;

        LoadingDetail = true;
        StateHasChanged();
        try
        {
            // Same flow as the detail lookup, but the result feeds ChildCodeRows instead of a
            // single detail.
            var (list, error) = await AliHealthApiService.QueryRelationAsync(SelectedCode);
            if (!string.IsNullOrEmpty(error))
            {
                await MessageService.Error(error);
                return;
            }
            ChildCodeList = list ?? new List<CodeRelationDtoDomain>();
            ChildCodesVisible = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error("查询子码失败: " + ex.Message);
        }
        finally
        {
            LoadingDetail = false;
            StateHasChanged();
        }
    }

    // =================================================================
    // 核验模式：批量核验 / 逐个核验
    // =================================================================

    /// <summary>进入核验模式</summary>
    private async Task OnEnterVerifyModeClick()
    {
        // Records each code's flag at entry. ToDictionary throws on a repeated or null Code, so
        // codes must be unique and non-null for verify mode.
        InitialVerifiedSnapshot = CodeList.ToDictionary(c => c.Code, c => c.IsVerified);
        VerifyMode = true;
        vScanCode = "";
        ScanMessage = "";
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>退出核验模式（取消所有未提交的核验）</summary>
    private async Task OnExitVerifyModeClick()
    {
        // Restores each listed code to its state at entry. Items missing from the snapshot keep
        // their current flag.
        foreach (var item in CodeList)
        {
            if (InitialVerifiedSnapshot.TryGetValue(item.Code, out var wasVerified))
                item.IsVerified = wasVerified;
        }
        VerifyMode = false;
        vScanCode = "";
        ScanMessage = "";
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 由 TraceCodeVerifyWorkspace 的变更回调触发，刷新本抽屉的 CodeList 标记。
    /// </summary>
    private async Task OnVerifyWorkspaceChanged()
    {
        // Items are shared by reference with the workspace, so a re-render is enough to show its
        // changes.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 应用核验并保存：将当前核验结果通过 OnVerifyApplied 回调交给调用方，
    /// 未设置回调时由本抽屉将 IsVerified=true 的追溯码写库。
    /// </summary>
    private async Task OnApplyVerifyClick()
    {
        // 收集所有已核验的追溯码
        var verifiedCodes = CodeList.Where(c => c.IsVerified).Select(c => c.Code).ToList();
        // Checks only for at least one verified code, including ones loaded as already verified.
        // If there is none, no callback runs and no save happens.
        if (verifiedCodes.Count == 0)
        {
            await MessageService.Info("当前没有需要保存的核验记录");
            return;
        }

        // Set and rendered before the save so the apply button can show progress.
        ApplyingVerify = true;
        StateHasChanged();
        try
        {
            // 优先：调用父组件注入的回调统一进行写库
            if (OnVerifyApplied.HasDelegate)
            {
                // Passes copies of every row, verified or not, so the callback sees the full list
                // without holding the drawer's own items.
                var verifiedItems = CodeList.Select(c => new TraceCodeDetailItem
                {
                    Code = c.Code,
                    GoodName = c.GoodName,
                    BatchNo = c.BatchNo,
                    CodeLevelText = c.CodeLevelText,
                    IsVerified = c.IsVerified
                }).ToList();
                await OnVerifyApplied.InvokeAsync(verifiedItems);
            }
            // 兜底：父组件未设置回调时，由本抽屉自行写库（保证 IsVerify 持久化）
            else if (!string.IsNullOrEmpty(CurrentOrderNo))
            {
                var tenantId = CurrentUser.TenantId;
                // The fallback only ever sets the flag to true for the verified codes. Codes
                // rolled back or never scanned are not written as false.
                int count = await Task.Run(() =>
                    TradeMoncodeDal!.SetVerifyStatusAsync(tenantId, CurrentOrderNo, verifiedCodes, true));
                await MessageService.Success($"核验结果已保存（{count} 条）");
            }
            else
            {
                // Returns before the snapshot refresh, so verify mode stays on. The finally block
                // still clears ApplyingVerify.
                await MessageService.Warning("调用方未接 OnVerifyApplied 回调，核验状态未持久化");
                return;
            }

            // 刷新快照并退出核验模式
            InitialVerifiedSnapshot = CodeList.ToDictionary(c => c.Code, c => c.IsVerified);
            // Leaving verify mode after a successful save lets the next render stop the scanner
            // when EnableVerify is false. After an exception the mode and old snapshot both
            // remain.
            VerifyMode = false;
            vScanCode = "";
            ScanMessage = "";
        }
        catch (Exception ex)
        {
            await MessageService.Error("应用核验失败：" + ex.Message);
        }
        finally
        {
            ApplyingVerify = false;
            StateHasChanged();
        }
    }

    // ===== 子码行视图模型 =====

    /// <summary>行样式：已核验的行使用 trace-row-verified</summary>
    private string SetRowClassFn(TraceCodeDetailItem item)
    {
        // Unverified rows get null, meaning no extra CSS class.
        if (item == null || !item.IsVerified) return null!;
        return "trace-row-verified";
    }

    /// <summary>
    /// Recomputed on every read from ChildCodeList, so it always matches the last lookup.
    /// </summary>
    private List<ChildCodeRow> ChildCodeRows
    {
        get
        {
            // Flattens each relation's code list and numbers rows across all relations. Two
            // relations with 2 and 3 codes give RowIndex 1 to 5. PackageQty is looked up by code
            // in the same relation's ProduceInfoList, and is "" when no entry matches.
            return ChildCodeList
                .SelectMany(r => (r.CodeRelationList ?? new())
                    .Select(ci => (CodeInfo: ci, ParentRel: r)))
                .Select((x, i) => new ChildCodeRow
                {
                    RowIndex = i + 1,
                    Code = x.CodeInfo.Code ?? "",
                    CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(x.CodeInfo.CodePackLevel),
                    PackageQty = x.ParentRel.ProduceInfoList?
                        .FirstOrDefault(p => p.Code == x.CodeInfo.Code)?.PkgAmount ?? "",
                    StatusText = GetCodeStatusText(x.CodeInfo.Status)
                })
                .ToList();
        }
    }

    /// <summary>
    /// Unknown status letters pass through as they are, and null becomes "".
    /// </summary>
    private static string GetCodeStatusText(string? status) => status switch
    {
        "A" => "已激活",
        "I" => "已核注",
        "O" => "已核销",
        "X" => "已销毁",
        "N" => "已停用",
        "C" => "已注销",
        "E" => "不存在",
        "B" => "未激活",
        _ => status ?? ""
    };

    /// <summary>子码行视图模型</summary>
    public class ChildCodeRow
    {
        /// <summary>
        /// Starts at 1 and counts across all relations, not within each one.
        /// </summary>
        public int RowIndex { get; set; }
        public string Code { get; set; } = "";
        public string CodeLevelText { get; set; } = "";
        public string PackageQty { get; set; } = "";
        public string StatusText { get; set; } = "";
    }

    // 核验模式标记：true = 正在核验流程中（扫码/远程核验），false = 查看模式
    // 进入核验模式时被赋值为 true，退出核验模式时重置为 false
    private bool VerifyMode = false;

    // 应用核验保存中标记
    private bool ApplyingVerify = false;

    // 当前订单号（由调用方在 OpenFromMonCodeList / OpenFromDatabaseAsync / OpenAllFromDatabaseAsync 中注入）
    private string CurrentOrderNo = "";

    // 进入核验模式前的原始核验状态快照（用于退出核验模式时回滚）
    private Dictionary<string, bool> InitialVerifiedSnapshot = new();
}
