/*
 * Holds the POS main screen's state fields and the handlers behind its quick actions: opening the
 * cash drawer, reprinting receipts, swapping or toggling the second screen, and loading the
 * promotions and stock-alert panels. Printer, drawer and screen actions go through
 * BridgeService.CallAsync with a BridgeActions value and a typed input, then report the outcome
 * through UcToast or Message. The panel loaders first set ActiveSlidePanel and a loading flag and
 * re-render. They then run the data-access call on the thread pool and clear the flag in a finally
 * block. The second-screen state lives in both IsSecondScreenOn and Session.SecondScreenOn, and
 * the two change together only when the bridge reports success.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// POS主收银界面
/// </summary>
public partial class PosMain : ComponentBase, IDisposable
{
    /// <summary>
    /// 系统上下文
    /// </summary>
    [Inject]
    private ISystemContext SystemContext { get; set; } = null!;

    /// <summary>
    /// 当前登录用户
    /// </summary>
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;
    /// <summary>
    /// Starts at -1, which is below any valid list index.
    /// </summary>
    private int SelectedIndex = -1;
    /// <summary>
    /// Quantity and price being edited are held as text, starting at "1" and "0.00".
    /// </summary>
    private string vEditQty = "1";
    private string vEditPrice = "0.00";
    private int EditingIndex = -1;
    private string NumpadLabel = string.Empty;
    private string NumpadInitialValue = string.Empty;
    private CartInsight CartInsightData = new();
    private String SearchModalTitle = "选择商品";
    private int BrowsePageIndex = 1;
    private string ShortagePrefillName = string.Empty;
    /// <summary>
    /// 匹配不到商品时的原因提示文字
    /// </summary>
    private string SearchNoResultReason = string.Empty;
    /// <summary>
    /// Set from the local clock when the component instance is created.
    /// </summary>
    private DateTime LastActivityTime = DateTime.Now;
    /// <summary>
    /// The Snap fields start with the same defaults as their counterparts, except the two counts at
    /// -1, a value no real count can equal.
    /// </summary>
    private int SnapSelectedIndex = -1;
    private int SnapEditingIndex = -1;
    private string SnapPendingMemberSearchKeyword = string.Empty;
    private int SnapTraceScanTargetIndex = -1;
    private string SnapSearchKeyword = string.Empty;
    private string SnapSearchModalTitle = string.Empty;
    private int SnapActivePromotionsCount = -1;
    private int SnapStockAlertItemsCount = -1;
    private string SnapSearchNoResultReason = string.Empty;
    private string PendingMemberSearchKeyword = string.Empty;
    private int TraceScanTargetIndex = -1;
    private string TraceScanValue = "";

    /// <summary>
    /// 直接弹开钱箱
    /// </summary>
    private async Task OnOpenCashDrawerClick()
    {
        // The returned OpenCashDrawerResult is not read, so the failure text appears only when the
        // bridge call throws.
        try
        {
            SearchService.ShowMessage("正在弹开钱箱...", false);
            await BridgeService.CallAsync<OpenCashDrawerResult>(BridgeActions.OpenCashDrawer, new OpenCashDrawerInput());
        }
        catch
        {
            SearchService.ShowMessage("钱箱弹开失败", false);
        }
    }

    /// <summary>
    /// 打印最后单据（F12触发）
    /// </summary>
    private async Task OnQuickReprintClick()
    {
        // With no completed order recorded in the session, the method returns without any
        // feedback.
        var orderNo = Session.LastCompletedOrderNo;
        if (string.IsNullOrEmpty(orderNo))
        {
            return;
        }

        try
        {
            // The printer name is read from the current POS settings on each call, so a settings
            // change applies to the next reprint.
            var r = await BridgeService.CallAsync<PrintPosReceiptResult>(
                BridgeActions.PrintPosReceipt,
                new PrintPosReceiptInput
                {
                    OrderNo = orderNo,
                    Operation = "reprint",
                    PrinterName = PosSettingsSvc.Current.SaleReceiptPrinter
                });
            // A null bridge result ends the method with no toast or message.
            if (r is null)
            {
                return;
            }
            if (r.Printed)
            {
                UcToast?.Success($"小票已补打: {orderNo}", 3000);
            }
            else
            {
                // A blank or whitespace Error is replaced by fixed text asking to check the
                // printer connection.
                var reason = string.IsNullOrWhiteSpace(r.Error) ? "请检查打印机连接" : r.Error;
                await Message.Error($"小票补打失败：{reason}");
            }
        }
        catch { UcToast?.Warning("", 4000); }
    }

    /// <summary>
    /// 重打小票（搜索到正确单据后触发）
    /// </summary>
    private async Task OnRecentSalesReprintClick(SaleMainDto order)
    {
        try
        {
            // Same flow as the F12 reprint, but the order number comes from the order the caller
            // passes in.
            var r = await BridgeService.CallAsync<PrintPosReceiptResult>(
                BridgeActions.PrintPosReceipt,
                new PrintPosReceiptInput
                {
                    OrderNo = order.OrderNo,
                    Operation = "reprint",
                    PrinterName = PosSettingsSvc.Current.SaleReceiptPrinter
                });
            if (r is null)
            {
                return;
            }
            if (r.Printed)
            {
                UcToast?.Success($"小票已重打: {order.OrderNo}", 3000);
            }
            else
            {
                var reason = string.IsNullOrWhiteSpace(r.Error) ? "请检查打印机连接" : r.Error;
                await Message.Error($"小票重打失败：{reason}");
            }
        }
        catch { UcToast?.Warning("", 4000); }
    }

    /// <summary>
    /// 对调主副屏内容（交换器模式）
    /// </summary>
    private async Task OnSwapScreensClick()
    {
        try
        {
            var r = await BridgeService.CallAsync<SecondScreenControlResult>(
                BridgeActions.SecondScreenControl,
                new SecondScreenControlInput
                {
                    Command = SecondScreenCommand.Swap
                });
            // A null result fails the `== true` test and falls to the warning, which uses fixed
            // text when ErrorMessage is null.
            if (r?.Success == true)
            {
                UcToast?.Success("主副屏已对调", 3000);
            }
            else
            {
                UcToast?.Warning(r?.ErrorMessage ?? "对调失败", 4000);
            }
        }
        catch (Exception ex)
        {
            UcToast?.Error($"对调失败: {ex.Message}", 5000);
        }
    }
    /// <summary>
    /// 加载促销活动（按日期范围过滤）
    /// </summary>
    private async Task OnShowPromotionsClick()
    {
        // The panel and loading flag are set and rendered before the first await, so the panel
        // opens in its loading state at once.
        ActiveSlidePanel = SlidePanel.Promotions;
        PromotionViewLoading = true;
        StateHasChanged();
        try
        {
            var param = ModelCreator.Create<GetPromotionParam>();
            // Only the first page of up to 200 promotions is fetched; the date filter below runs
            // on that page alone.
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 200 };

            // Task.Run moves the synchronous data-access call off the rendering thread.
            var result = await Task.Run(() => PromotionDal.GetPromotionsList(param));
            var today = DateTime.Today;
            // Keeps promotions that are executing, have started by today, and are either all-date
            // or end today or later. Comparing .Date drops the time, so a start of today 18:00
            // still counts at 09:00. Results are sorted by newest OrderTime, and a null result
            // gives an empty list.
            ActivePromotions = result?.Values?
                .Where(p => p.IsExecute)
                .Where(p => p.StartDate.Date <= today && (p.IsAllDate || p.EndDate.Date >= today))
                .OrderByDescending(p => p.OrderTime)
                .ToList()
                ?? new List<PromotionMainDto>();
        }
        catch (Exception ex)
        {
            ActivePromotions = new();
            UcToast?.Warning($"加载促销活动失败: {ex.Message}", 4000);
        }
        finally
        {
            // Runs on success and failure alike, so the loading indicator never stays on.
            PromotionViewLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 加载库存预警
    /// </summary>
    private async Task OnShowStockAlertClick()
    {
        ActiveSlidePanel = SlidePanel.StockAlert;
        StockAlertLoading = true;
        // Clearing the list to null first stops the previous results from showing while the new
        // load runs.
        StockAlertItems = null;
        StateHasChanged();

        try
        {
            // The tenant id is read into a local before Task.Run, so the pool thread does not
            // touch CurrentUser.
            var tenantId = CurrentUser.TenantId;
            StockAlertItems = await Task.Run(() =>
                TradeHomeDal.GetPosLowStockItems(tenantId, 50));
        }
        catch
        {
            // Failure leaves an empty list rather than null once loading ends.
            StockAlertItems = new();
            UcToast?.Warning("", 4000);
        }
        finally
        {
            StockAlertLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 打开/关闭副屏
    /// </summary>
    private async Task OnToggleSecondScreenClick()
    {
        try
        {
            // The local IsSecondScreenOn flag picks the command; the close branch returns early,
            // and the finally block still re-renders.
            if (IsSecondScreenOn)
            {
                var r = await BridgeService.CallAsync<SecondScreenControlResult>(
                    BridgeActions.SecondScreenControl,
                    new SecondScreenControlInput
                    {
                        Command = SecondScreenCommand.Close
                    });
                if (r?.Success == true)
                {
                    // Both flags change only on success; a failed close leaves the screen marked
                    // as on.
                    IsSecondScreenOn = false;
                    Session.SecondScreenOn = false;
                    UcToast?.Success("", 3000);
                }
                else
                {
                    UcToast?.Warning(r?.ErrorMessage ?? "副屏关闭失败", 4000);
                }
                return;
            }

            // 开启副屏
            var openResult = await BridgeService.CallAsync<SecondScreenControlResult>(
                BridgeActions.SecondScreenControl,
                new SecondScreenControlInput
                {
                    Command = SecondScreenCommand.Open
                });
            if (openResult?.Success == true)
            {
                IsSecondScreenOn = true;
                Session.SecondScreenOn = true;
                // The ScreenCount value picks the message: 2 or more gives the plain one, and 1
                // gives the single-monitor window-mode text.
                var message = openResult.ScreenCount >= 2
                    ? "副屏已开启"
                    : "副屏已开启（单显示器窗口模式）";
                UcToast?.Success(message, 3000);
            }
            else
            {
                UcToast?.Warning(openResult?.ErrorMessage ?? "副屏开启失败", 4000);
            }
        }
        catch (Exception ex)
        {
            UcToast?.Error($"副屏控制失败: {ex.Message}", 5000);
        }
        finally
        {
            // Re-renders on every path, including the early return and exceptions.
            StateHasChanged();
        }
    }
}
