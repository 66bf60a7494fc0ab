/*
 * Drives a management page that lists local sale records, card-swipe bill logs, reversal logs and
 * reversal candidates, runs reversals against the medical-insurance interface, and queries visit
 * and other archive data. ActiveTab selects which list OnSearchClick and OnResetClick act on. Tab
 * switches load a list only when its table is empty. Every loader follows the same pattern: set a
 * loading flag and re-render, run the data call through Task.Run, copy the rows and total into the
 * table and pager, then clear the flag in finally. Query fields such as vPersonalCode are shared
 * by all the archive tabs, so OnLogRowClick can prefill them.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Licensing;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.Abstractions.SDK.Context;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 管理员：POS机交易补录界面
/// 路由：/management/yb/pos-trade-archive
/// </summary>
public partial class YbPosTradeArchivePage : ComponentBase
{
    /// <summary>
    /// Tab buttons get the extra "active" class only when their key equals ActiveTab, so exactly
    /// one button is highlighted.
    /// </summary>
    private string TabCls(string key) => ActiveTab == key ? "sp-tab-btn active" : "sp-tab-btn";

    // ================= 页签切换 =================
    private async Task OnSwitchTab(string tab)
    {
        // Re-clicking the current tab returns before LogDetailView is touched, so an open
        // sale-detail view stays open.
        if (ActiveTab == tab) return;
        ActiveTab = tab;
        // 切到任一页签都先退出销售单明细视图
        LogDetailView = false;
        // Data is fetched only while a table is empty, so returning to a tab keeps its rows and
        // page. A list that came back with zero rows is queried again on every switch. Archive
        // tabs such as visit have no case here and never auto-load.
        switch (tab)
        {
            case "sale-main":
                if (SaleTableData.Count == 0) await LoadSaleMain();
                break;
            case "card-swipe-log":
                if (LogTableData.Count == 0) await LoadCardSwipeLog();
                break;
            case "reversal-log":
                if (ReversalLogTableData.Count == 0) await LoadReversalLog();
                break;
            case "reversal":
                if (ReversalTableData.Count == 0) await LoadReversal();
                break;
        }
    }

    // ================= 查询 / 重置（页顶栏） =================
    private async Task OnSearchClick()
    {
        // Each paged tab goes back to page 1 before reloading, because new criteria can shrink the
        // total below the current page. The reversal list has no pager, so it just reloads.
        if (ActiveTab == "sale-main")
        {
            SalePagerInfo.PageIndex = 1;
            await LoadSaleMain();
        }
        else if (ActiveTab == "card-swipe-log")
        {
            LogPagerInfo.PageIndex = 1;
            await LoadCardSwipeLog();
        }
        else if (ActiveTab == "reversal-log")
        {
            ReversalLogPagerInfo.PageIndex = 1;
            await LoadReversalLog();
        }
        else if (ActiveTab == "reversal")
        {
            await LoadReversal();
        }
        else if (ActiveTab == "visit")
        {
            VisitPagerInfo.PageIndex = 1;
            await LoadVisit();
        }
        else if (ActiveTab == "diagnosis")
        {
            DiagnosisPagerInfo.PageIndex = 1;
            await LoadDiagnosis();
        }
        else if (ActiveTab == "settlement")
        {
            await LoadSettlement();
        }

        else if (ActiveTab == "cost-detail")
        {
            CostPagerInfo.PageIndex = 1;
            await LoadCostDetail();
        }
        else if (ActiveTab == "chronic-drug")
        {
            ChronicPagerInfo.PageIndex = 1;
            await LoadChronicDrug();
        }
        else if (ActiveTab == "cumulative")
        {
            CumPagerInfo.PageIndex = 1;
            await LoadCumulative();
        }
        else if (ActiveTab == "designated")
        {
            DesignatedPagerInfo.PageIndex = 1;
            await LoadDesignated();
        }
    }

    /// <summary>
    /// The three local lists restore their own date range and keyword and reload at once. Every
    /// other tab, including reversal, goes to ResetArchiveSearchAsync, which clears criteria and
    /// tables but runs no query.
    /// </summary>
    private async Task OnResetClick()
    {
        if (ActiveTab == "sale-main")
        {
            SaleStartDate = DateInitService.GetMonthStart();
            SaleEndDate = DateInitService.GetTodayEnd();
            SaleKeyword = string.Empty;
            SalePagerInfo.PageIndex = 1;
            await LoadSaleMain();
        }
        else if (ActiveTab == "card-swipe-log")
        {
            LogStartDate = DateInitService.GetMonthStart();
            LogEndDate = DateInitService.GetTodayEnd();
            LogPsnNo = string.Empty;
            LogPagerInfo.PageIndex = 1;
            await LoadCardSwipeLog();
        }
        else if (ActiveTab == "reversal-log")
        {
            ReversalLogStartDate = DateInitService.GetMonthStart();
            ReversalLogEndDate = DateInitService.GetTodayEnd();
            ReversalLogPagerInfo.PageIndex = 1;
            await LoadReversalLog();
        }
        else
        {
            await ResetArchiveSearchAsync();
        }
    }

    // ================= 本地销售单 =================

    private async Task LoadSaleMain()
    {
        // The loading flag is rendered before the query starts so the spinner shows during the
        // wait. The finally block clears it even when the query throws.
        SaleLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // A cleared date picker leaves the field null. The query then falls back to the
            // DateInitService bounds without writing them back into the picker.
            var start = SaleStartDate ?? DateInitService.GetMonthStart();
            var end = SaleEndDate ?? DateInitService.GetTodayEnd();
            var (list, total) = await Task.Run(() =>
                ReconDal.ListSaleMain(start, end, SaleKeyword, SalePagerInfo.PageIndex, SalePagerInfo.PageSize));
            SaleTableData = list;
            SalePagerInfo.TotalCount = total;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            SaleLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Values other than 0 and 1 show the raw number, so a deal type of 2 displays as "2" and not
    /// as an empty cell.
    /// </summary>
    private static string GetDealTypeText(int dealType)
        => dealType switch
        {
            0 => "退货",
            1 => "销售",
            _ => dealType.ToString()
        };

    /// <summary>销售单列表的 销售方式 标签色：退货 / 销售</summary>
    private static string GetDealTypeColor(int dealType)
        => dealType switch
        {
            0 => "red",
            1 => "green",
            _ => "default"
        };

    // ================= 刷卡日志 =================

    private async Task LoadCardSwipeLog()
    {
        // Same flow as LoadSaleMain. The third argument to ListSettlementBill is passed as null,
        // so only the date range and LogPsnNo filter the bill log.
        LogLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var start = LogStartDate ?? DateInitService.GetMonthStart();
            var end = LogEndDate ?? DateInitService.GetTodayEnd();
            var (list, total) = await Task.Run(() =>
                BillLogDal.ListSettlementBill(
                    start,
                    end,
                    null,
                    LogPsnNo,
                    LogPagerInfo.PageIndex,
                    LogPagerInfo.PageSize));
            LogTableData = list;
            LogPagerInfo.TotalCount = total;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            LogLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // ---- 刷卡记录「查看明细」：切换到销售单明细视图 ----

    private int LogDetailKinds => LogDetailData.Count;

    /// <summary>
    /// The summary figures are recomputed from LogDetailData on each render. For example, rows with
    /// quantities 3 and 2 and totals 10.00 and 5.50 give 2 kinds, quantity 5 and total 15.50.
    /// </summary>
    private int LogDetailQty => LogDetailData.Sum(x => x.Quantity);

    private decimal LogDetailTotal => LogDetailData.Sum(x => x.TotalAmt);

    /// <summary>
    /// Copies the row's person number, visit id and settlement id into the shared archive query
    /// fields. The visit, diagnosis, settlement and cost tabs can then query this transaction
    /// without retyping. Nothing is loaded here.
    /// </summary>
    private async Task OnLogRowClick(YbBillLogEntity? row)
    {
        if (row is null)
        {
            return;
        }
        vPersonalCode = row.psn_no ?? string.Empty;
        vHospitalNumber = row.mdtrt_id ?? string.Empty;
        vSettlementNumber = row.setl_id ?? string.Empty;
        await Message.Success("已带入查询条件，可切换到就诊 / 诊断 / 结算 / 费用明细等页直接查询");
    }

    /// <summary>刷卡记录列「查看明细」；按刷卡记录的销售单号反查本地销售单明细。</summary>
    private async Task OnViewSaleDetailClick(YbBillLogEntity row)
    {
        // A bill log without SaleNo cannot be linked to local sale lines, so the page stays on the
        // log list.
        if (row is null || string.IsNullOrWhiteSpace(row.SaleNo))
        {
            await Message.Warning("该刷卡记录未关联本地销售单号，无法查看明细");
            return;
        }
        // The detail view is switched on before the query, so the user sees the loading state in
        // place of the log table.
        LogDetailSaleNo = row.SaleNo;
        LogDetailView = true;
        LogDetailLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The sale number is captured in a local so the background lambda uses the value from
            // this click.
            var saleNo = LogDetailSaleNo;
            var list = await Task.Run(() => InventoryApiDal.GetSaleRecordDetail(saleNo));
            // A null result becomes an empty list, so the Count-based summaries above never see
            // null.
            LogDetailData = list ?? new List<TradeSaleListEntity>();
            if (LogDetailData.Count == 0)
            {
                await Message.Info($"销售单 {saleNo} 未查询到本地销售明细（可能为纯医保结算或单号未回写）");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("查询销售明细失败: " + ex.Message);
        }
        finally
        {
            LogDetailLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clears the detail rows and sale number so the next "view detail" click starts empty and
    /// cannot show stale lines.
    /// </summary>
    private void OnBackToLogClick()
    {
        LogDetailView = false;
        LogDetailData = new List<TradeSaleListEntity>();
        LogDetailSaleNo = string.Empty;
    }

    // ================= 冲正记录 =================

    private async Task LoadReversalLog()
    {
        // Loads reversal records page by page within the chosen time range. OnInitializedAsync
        // seeds both dates, so the first load has explicit bounds.
        ReversalLogLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var start = ReversalLogStartDate ?? DateInitService.GetMonthStart();
            var end = ReversalLogEndDate ?? DateInitService.GetTodayEnd();
            var (list, total) = await Task.Run(() =>
                ReversalLogDal.ListByTimeRange(
                    start,
                    end,
                    ReversalLogPagerInfo.PageIndex,
                    ReversalLogPagerInfo.PageSize));
            ReversalLogTableData = list;
            ReversalLogPagerInfo.TotalCount = total;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            ReversalLogLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // ================= 销售冲正 =================

    private async Task LoadReversal()
    {
        ReversalLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // ReversalShowAll is passed straight to the DAL. This list is not paged, so the whole
            // result replaces the table.
            ReversalTableData = await Task.Run(() => CallLogDal.ListForReversal(ReversalShowAll));
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            ReversalLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only the first selected row is reversed, even if several rows are selected.
    /// </summary>
    private async Task OnReversalDoClick()
    {
        var selected = ReversalSelectedRows?.FirstOrDefault();
        if (selected is null)
        {
            await Message.Warning("请先选择一条记录");
            return;
        }
        // State 1 marks a row that still needs reversal. A successful reversal sets it to 2 and a
        // delete sets it to 0, so both are refused here.
        if (selected.State != 1)
        {
            await Message.Warning("该记录无需冲正");
            return;
        }
        if (!CurrentUser.IsAuthenticated)
        {
            await Message.Warning("当前未登录，无法调用医保中心");
            return;
        }

        // The operator must confirm the original message id, because a completed reversal cannot
        // be rolled back.
        var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认操作",
            Content = $"确认对消息ID [{selected.Omsgid}] 执行冲正操作? 此操作不可回滚！",
            OkText = "确定",
            CancelText = "取消",
        });
        if (!confirm) return;

        Reversing = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The original interface number and message id from the call log identify which
            // earlier transaction the insurance centre should reverse. The sign number comes from
            // the logged-in session.
            var para = new SiInterfaceParameter();
            para.infno = selected.Oinfno ?? string.Empty;
            para.MSGID = selected.Omsgid ?? string.Empty;
            para.Input.sign_no = CurrentUser.SignNo;
            para.Person.PersonalCode = selected.PsnNo ?? string.Empty;

            await Task.Run(() => Si.ReversalTransaction(ref para));
            // An interface failure comes back in Output.Error, not as an exception. The early
            // return skips the state update and the log insert, and finally still clears
            // Reversing.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("冲正失败: " + para.Output.Error);
                return;
            }

            // The row is marked 2 only after the centre reports success, so a failed call leaves
            // it at state 1 and it can be retried.
            await Task.Run(() => CallLogDal.UpdateState(selected.Omsgid, 2));

            // 新增冲正记录
            var log = new YbChongzhengLog
            {
                ID = Guid.NewGuid().ToString(),
                psn_no = selected.PsnNo ?? string.Empty,
                omsgid = selected.Omsgid ?? string.Empty,
                oinfno = selected.Oinfno ?? string.Empty,
                time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                psn_name = string.Empty,
                cert_no = string.Empty,
                setl_time = string.Empty,
                setl_id = string.Empty,
                mdtrt_id = string.Empty,
                medfee_sumamt = selected.Pric ?? string.Empty,
                fund_pay_sumamt = string.Empty,
                acct_pay = string.Empty,
                cash_payamt = string.Empty,
                psn_part_amt = string.Empty,
                psn_cash_pay = string.Empty,
                insuplc_admdvs = string.Empty,
            };
            // The insert is wrapped so that, once the reversal itself succeeded, an error writing
            // this local record does not reach the outer catch as a reversal failure.
            try
            {
                await Task.Run(() => ReversalLogDal.Insert(log));
            }
            catch { /* 冲正记录写入失败不影响主流程 */ }

            await Message.Success("冲正成功");
            await LoadReversal();
            // The reversal-log table is cleared instead of reloaded. OnSwitchTab then fetches
            // fresh rows, including this new record, the next time that tab opens.
            ReversalLogTableData = new List<YbChongzhengLogEntity>();
        }
        catch (Exception ex)
        {
            await Message.Error("冲正失败: " + ex.Message);
        }
        finally
        {
            Reversing = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Deletion is a state change to 0, not a row removal. The call log stays in the database and
    /// only its state changes.
    /// </summary>
    private async Task OnReversalDeleteClick()
    {
        var selected = ReversalSelectedRows?.FirstOrDefault();
        if (selected is null)
        {
            await Message.Warning("请先选择一条记录");
            return;
        }

        var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确认删除该冲正记录? (state=0)",
            OkText = "确定",
            CancelText = "取消",
        });
        if (!confirm) return;

        try
        {
            var ok = await Task.Run(() => CallLogDal.UpdateState(selected.Omsgid, 0));
            // UpdateState reporting false is shown as a failure without reloading, so the table
            // keeps its current rows.
            if (ok)
            {
                await Message.Success("删除成功");
                await LoadReversal();
            }
            else
            {
                await Message.Error("删除失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    // ================= 手动冲正弹框 =================

    private void OnOpenManualReversalClick()
    {
        // Each opening resets the form, so values from an earlier manual reversal are not reused.
        // The original interface number starts at "2102" and the other fields start empty.
        vManualOinfno = "2102";
        vManualOmsgid = string.Empty;
        vManualPsnNo = string.Empty;
        vManualInsuplcAdmdvs = string.Empty;
        vManualModalVisible = true;
    }

    private void OnManualReversalCancel()
    {
        // The modal cannot be closed while a manual reversal is running, so the progress state and
        // result message stay visible.
        if (ManualReversing) return;
        vManualModalVisible = false;
    }

    private async Task OnManualReversalSubmit()
    {
        // The insured area code is optional, but the interface number, message id and person
        // number are required to identify the transaction.
        if (string.IsNullOrWhiteSpace(vManualOinfno)
            || string.IsNullOrWhiteSpace(vManualOmsgid)
            || string.IsNullOrWhiteSpace(vManualPsnNo))
        {
            await Message.Warning("原信息编号、原消息ID、人员编号都是必填项");
            return;
        }
        if (!CurrentUser.IsAuthenticated)
        {
            await Message.Warning("当前未登录，无法调用医保中心");
            return;
        }

        var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认手动冲正",
            Content = $"确认对消息ID [{vManualOmsgid}] (原信息编号 {vManualOinfno}) 执行冲正? 此操作不可回滚！",
            OkText = "确定",
            CancelText = "取消",
        });
        if (!confirm) return;

        ManualReversing = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The message id and person number are trimmed before sending, because pasted values
            // often carry spaces. The interface number is sent as typed.
            var para = new SiInterfaceParameter();
            para.infno = vManualOinfno;
            para.MSGID = vManualOmsgid.Trim();
            para.PersonalCode = vManualPsnNo.Trim();
            para.Input.sign_no = CurrentUser.SignNo;
            // The insured area is set only when one was entered, so a blank field leaves the
            // parameter object's own value in place.
            if (!string.IsNullOrWhiteSpace(vManualInsuplcAdmdvs))
            {
                para.insuplc_admdvs = vManualInsuplcAdmdvs.Trim();
            }

            await Task.Run(() => Si.ReversalTransaction(ref para));
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("冲正失败: " + para.Output.Error);
                return;
            }

            // MarkManualReversed runs off the UI thread. Its bool result does not change the
            // success message that follows.
            await Task.Run<bool>(MarkManualReversed);
            await Message.Success("冲正成功");
            vManualModalVisible = false;
            await LoadReversal();
            // Cleared for the same reason as after a selected-row reversal: the reversal-log tab
            // will re-query on its next visit.
            ReversalLogTableData = new List<YbChongzhengLogEntity>();
        }
        catch (Exception ex)
        {
            await Message.Error("冲正失败: " + ex.Message);
        }
        finally
        {
            ManualReversing = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    
    /// <summary>
    /// Only the reversal-log range is seeded here. The sale, card-swipe and archive fields keep
    /// their declared defaults, and only the sale list is loaded up front.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ReversalLogEndDate = DateInitService.GetTodayEnd();
        ReversalLogStartDate = DateInitService.GetMonthStart();
        
        await LoadSaleMain();
    }

    /// <summary>管理补录列表：按当前页签重置医保侧查询条件/分页/表格</summary>
    private async Task ResetArchiveSearchAsync()
    {
        // These criteria are shared by every archive tab, so resetting on one tab also clears what
        // another tab would query with.
        vPersonalCode = string.Empty;
        vHospitalNumber = string.Empty;
        vSettlementNumber = string.Empty;
        vBeginTime = DateInitService.GetMonthStart();
        vEndTime = DateInitService.GetTodayEnd();
        // The chronic-drug start goes back three months from today, and vYearMonthDate is the
        // first day of the current month.
        vChronicStartTime = DateTime.Today.AddMonths(-3);
        vYearMonthDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        vMedType = "41";
        vBizAppyType = "01";
        // Only the active tab's table and pager are cleared. Other archive tabs keep their old
        // rows until they are searched again.
        switch (ActiveTab)
        {
            case "visit":
                VisitTableData = new List<mdtrtinfo>();
                // A new PagerInfo is created, not only PageIndex set to 1, so the total count and
                // page size also return to their defaults.
                VisitPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "diagnosis":
                DiagnosisTableData = new List<diseinfo>();
                DiagnosisPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "settlement":
                SettleStandardData = new List<setlinfo>();
                SettleHljData = new List<setlinfo_15203>();
                break;
            case "cost-detail":
                CostTableData = new List<DtoResult_5204>();
                CostPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "chronic-drug":
                ChronicTableData = new List<Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail>();
                ChronicPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "cumulative":
                CumTableData = new List<cuminfo>();
                CumPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
            case "designated":
                DesignatedTableData = new List<psnfixmedin>();
                DesignatedPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
                break;
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Builds an AntDesign Tag in code for cells holding "1" or other values. Only the exact string
    /// "1" gives a green "是" tag. Null, "0" or anything else gives a default "否" tag. The sequence
    /// numbers 0 to 2 are fixed so the renderer can diff the tag across renders.
    /// </summary>
    private RenderFragment YesNoTag(string value) => b =>
    {
        var color = value == "1" ? "green" : "default";
        var text = value == "1" ? "是" : "否";
        b.OpenComponent(0, typeof(AntDesign.Tag));
        b.AddAttribute(1, "Color", color);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(inner => inner.AddContent(0, text)));
        b.CloseComponent();
    };

    /// <summary>
    /// N2 uses the current culture. Under comma grouping, 1234.5 becomes "1,234.50".
    /// </summary>
    private string FormatAmount(decimal amount) => amount.ToString("N2");

    /// <summary>
    /// Parsable text is reformatted, so "12.3" becomes "12.30". Unparsable text such as "abc" is
    /// returned as it is, an empty string stays empty, and only null becomes "-".
    /// </summary>
    private string FormatAmountStr(string amount)
        => decimal.TryParse(amount, out var value) ? value.ToString("N2") : amount ?? "-";

    private async Task LoadVisit()
    {
        // Validation runs before VisitLoading is set, so these early returns need no cleanup.
        if (string.IsNullOrWhiteSpace(vPersonalCode))
        {
            await Message.Warning("人员编号不能为空");
            return;
        }
        if (string.IsNullOrWhiteSpace(vMedType))
        {
            await Message.Warning("医疗类别不能为空");
            return;
        }
        if (vBeginTime == null || vEndTime == null)
        {
            await Message.Warning("请选择开始时间和结束时间");
            return;
        }
        VisitLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Paging is delegated to the interface: the current page index and size go in, and the
            // returned recordCounts becomes the pager total.
            var para = new SiInterfaceParameter();
            para.Input.infno = "5201";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Query.page_num = VisitPagerInfo.PageIndex;
            para.Query.page_size = VisitPagerInfo.PageSize;
            para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
            // The start is cut to midnight and the end is pushed to the last second of its day. An
            // end picked as the 10th at 09:00 becomes 23:59:59 on the 10th, so that whole day is
            // included.
            para.TimeRange.StartTime = vBeginTime.Value.Date;
            para.TimeRange.EndTime = vEndTime.Value.Date.AddDays(1).AddSeconds(-1);
            para.Input.med_type = vMedType ?? string.Empty;

            await Task.Run(() => Si.MedicalInfoQuery(ref para));
            // As with reversals, interface errors arrive in Output.Error. Returning here keeps the
            // previous rows and total on screen.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }
            if (para.Output.listObject != null)
            {
                // listObject has no fixed element type, so it is round-tripped through JSON to get
                // typed mdtrtinfo rows. A null deserialize result becomes an empty list.
                var json = JsonConvert.SerializeObject(para.Output.listObject);
                VisitTableData = JsonConvert.DeserializeObject<List<mdtrtinfo>>(json) ?? new List<mdtrtinfo>();
            }
            else
            {
                VisitTableData = new List<mdtrtinfo>();
            }
            VisitPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            VisitLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

}
