/*
 * Backs the reconciliation-detail and clearing tabs of the settlement center page. A summary row's
 * detail comparison is fetched once through the medical-insurance SDK (Mingxi, then
 * BuildDetailCompare) and cached on the row. It is shown by setting DetailViewRow and
 * ReconDetailView, and SetDetailProofAsync writes manual proof states to the database and mirrors
 * them onto that same row. The clearing half lists pending groups from ReconDal, submits or undoes
 * a clearing application through the SDK and then reloads the pending list, queries check results
 * by year-month, and pages completed records in memory. SDK calls run on Task.Run and report
 * failure through Output.Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Newtonsoft.Json.Linq;
using Jalvanor.Erp.Medical.Abstractions.SDK;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public partial class YbSettlementCenterPage
{
    #region 对总账行：对明细

    /// <summary>
    /// Fetches detail only while DetailLoaded is false; RowDetailLoading stops a second click
    /// during the SDK call. On an error or exception the method returns before switching views, so
    /// DetailLoaded stays false and the next click retries.
    /// </summary>
    private async Task OnReconcileRowDetailClick(ReconRowVm row)
    {
        if (row.RowDetailLoading) return;
        if (!CurrentUser.IsAuthenticated)
        {
            await Message.Warning("当前未登录，无法调用医保中心"); return;
        }
        if (!row.DetailLoaded)
        {
            row.RowDetailLoading = true;
            // Renders the loading state before the slow call starts, because StateHasChanged would
            // otherwise only run after the await completes.
            await InvokeAsync(StateHasChanged);
            try
            {
                var err = await Mingxi(row);
                if (!string.IsNullOrEmpty(err)) { await Message.Error("对明细失败：" + err); return; }
            }
            catch (Exception ex) { await Message.Error("对明细失败：" + ex.Message); return; }
            finally { row.RowDetailLoading = false; await InvokeAsync(StateHasChanged); }
        }
        // 切换到行内详细对比视图
        DetailViewRow = row;
        ReconDetailView = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears the ticked detail items before leaving, because the row keeps its cached
    /// DetailCompare and reopening it would otherwise show the old selection.
    /// </summary>
    private void OnBackToSummaryClick()
    {
        if (DetailViewRow != null)
            foreach (var d in DetailViewRow.DetailCompare) d.Selected = false;
        ReconDetailView = false;
        DetailViewRow = null;
    }

    // 按对比状态给明细行着色
    private string ReconDetailRowClass(ReconDetailVm r) => r.MatchState switch
    {
        1 => "recon-drow-ok",
        2 => "recon-drow-bad",
        _ => "recon-drow-missing"
    };

    /// <summary>
    /// Both handlers share SetDetailProofAsync and differ only in the target state.
    /// </summary>
    private Task OnSetProofedClick() => SetDetailProofAsync(true);
    private Task OnSetUnproofedClick() => SetDetailProofAsync(false);

    /// <summary>
    /// 手动确认/取消：按所勾选明细行对应的本地主键，把 YB_PROOF_STATE 置为已对平(2)/未对平(0)，
    /// 并据此刷新本地行的对比状态。确认时 stmt_rslt 置为 "0"，取消时清空 stmt_rslt，不改金额。
    /// 仅本地记录存在的行可操作（HasLocal）。
    /// </summary>
    private async Task SetDetailProofAsync(bool toProofed)
    {
        if (DetailViewRow == null) return;
        // The full ticked set is kept apart from the usable subset so the skipped count can be
        // reported and every ticked box can be cleared afterwards.
        var selected = DetailViewRow.DetailCompare.Where(x => x.Selected).ToList();
        if (selected.Count == 0)
        {
            await Message.Warning("请先勾选要处理的明细行。");
            return;
        }
        // Platform-only rows have HasLocal false, so they are dropped even when they carry an ID.
        var picked = selected.Where(x => x.HasLocal && !string.IsNullOrWhiteSpace(x.LocalId)).ToList();
        if (picked.Count == 0)
        {
            await Message.Warning("勾选的行均无本地记录（「本地无」行无法设置），请改选有本地记录的行。");
            return;
        }
        try
        {
            var ids = picked.Select(x => x.LocalId).ToList();
            // The database state and the in-memory MatchState use different scales: confirming
            // writes 2 with stmt "0" and shows MatchState 1 (matched), while cancelling writes 0
            // with an empty stmt and shows MatchState 2 (mismatch), not 0.
            int state = toProofed ? 2 : 0;
            string stmt = toProofed ? "0" : string.Empty;
            // The database write runs before any in-memory change, so if it throws, the catch
            // reports the error and the view keeps its previous state.
            await Task.Run(() => BillLogDal.BatchSetProofState(ids, state, stmt));

            // 同步内存状态：本地行对比状态 + 勾选解除
            var idSet = new HashSet<string>(ids);
            foreach (var d in picked)
            {
                d.MatchState = toProofed ? 1 : 2;
                d.StmtRslt = stmt;
            }
            // Bill logs are matched by the string form of their Id, the same form MapEntityToDto
            // puts into ID and BuildDetailCompare copies into LocalId.
            foreach (var log in DetailViewRow.BillLogs)
            {
                if (idSet.Contains(log.Id.ToString()))
                {
                    log.YbProofState = state;
                    log.stmt_rslt = stmt;
                }
            }
            foreach (var d in selected) d.Selected = false;
            // A new list instance is assigned so the bound component sees a changed reference and
            // re-renders.
            DetailViewRow.DetailCompare = DetailViewRow.DetailCompare.ToList(); // 触发 Tabs 重绘
            // Example: 5 rows ticked, 3 with a local record, gives "3 rows set" plus a note that 2
            // were skipped.
            var skipped = selected.Count - picked.Count;
            await Message.Success($"已将 {picked.Count} 行设置为{(toProofed ? "已对平" : "未对平")}" + (skipped > 0 ? $"（另 {skipped} 行无本地记录已跳过）" : "") + "。");
        }
        catch (Exception ex) { await Message.Error("设置失败：" + ex.Message); }
        // Runs after both success and failure; the earlier warning paths return without it.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A null stmt_rslt counts as balanced, as do "0" and "E"; any other value, including an empty
    /// string, counts as unbalanced.
    /// </summary>
    private static bool IsUnbalanced(ReconRowVm r) => r.StmtRslt != null && r.StmtRslt != "0" && r.StmtRslt != "E";

    #endregion

    #region 查询总账内容

    /// <summary>
    /// Returns the SDK's error text, or an empty string on success. When the page filters are null,
    /// the query range falls back to month start through today's end, and the row's local bill logs
    /// go out as the request's bill-log list.
    /// </summary>
    private async Task<string> Mingxi(ReconRowVm row)
    {
        var output = new SiInterfaceParameter();
        output.Input.infno = "3202";
        output.Input.sign_no = CurrentUser.SignNo;
        output.Input.insutype = row.Insutype ?? string.Empty;
        output.TimeRange.StartTime = ReconStartDate ?? DateInitService.GetMonthStart();
        output.TimeRange.EndTime = ReconEndDate ?? DateInitService.GetTodayEnd();
        output.Settlement.ClrType = row.ClrType ?? string.Empty;
        output.Person.SBJBJG = row.SetlOptins ?? string.Empty;
        output.Output.YbBillLog = row.BillLogs.Select(MapEntityToDto).ToList();
        // The parameter is passed by ref, so the lambda works on the local variable, and the
        // result is read back from it afterwards.
        await Task.Run(() => Si.GetDetailItem(ref output));
        if (!string.IsNullOrEmpty(output.Output.Error)) return output.Output.Error;
        // A null result list still produces an empty comparison and marks the row as loaded.
        BuildDetailCompare(row, output.Output.YbBillLog ?? new List<YbBillLog>());
        return string.Empty;
    }

    /// <summary>
    /// Turns each returned bill log into a comparison item. Proof state 9 marks a platform-only
    /// record with no local amounts. Otherwise local amounts are parsed and stmt_rslt decides the
    /// state: "0" gives matched (1), any other non-empty value gives mismatch (2), and empty gives
    /// local-only (0) with HasCenter false.
    /// </summary>
    private void BuildDetailCompare(ReconRowVm row, List<YbBillLog> resultList)
    {
        var items = new List<ReconDetailVm>();
        foreach (var b in resultList)
        {
            var item = new ReconDetailVm
            {
                SetlId = b.setl_id ?? "",
                MdtrtId = b.mdtrt_id ?? "",
                PsnNo = b.psn_no ?? "",
                PsnName = b.psn_name ?? "",
                LocalId = b.ID ?? "",
                MedinsSetlId = b.medins_setl_id ?? "",
                RefdSetlFlag = b.refd_setl_flag,
                StmtRslt = b.stmt_rslt ?? "",
                Memo = b.memo ?? "",
            };
            if (b.YbProofState == 9)
            {
                // 平台有、本地无
                item.HasLocal = false;
                item.HasCenter = true;
                item.MatchState = 9;
            }
            else
            {
                item.HasLocal = true;
                item.LocalMedfee = ParseDec(b.medfee_sumamt);
                item.LocalFund = ParseDec(b.fund_pay_sumamt);
                item.LocalAcct = ParseDec(b.acct_pay);
                item.LocalCash = ParseDec(b.cash_payamt);
                // Only the exact string "0" counts as matched; whitespace or any other code falls
                // into the mismatch branch.
                if (b.stmt_rslt == "0") { item.HasCenter = true; item.MatchState = 1; }
                else if (!string.IsNullOrEmpty(b.stmt_rslt)) { item.HasCenter = true; item.MatchState = 2; }
                else { item.HasCenter = false; item.MatchState = 0; }
            }
            items.Add(item);
        }
        // 按对比状态排序
        row.DetailCompare = items
            .OrderBy(x => x.MatchState switch
            {
                9 => 0,                                  // 平台有、本地无
                2 => 1,                                  // 金额不符
                0 => 2,                                  // 本地有、医保无
                1 => 3,                                  // 匹配
                _ => 4,
            }).ToList();
        // Set last, so the flag is only true once DetailCompare holds the rebuilt list.
        row.DetailLoaded = true;
    }

    /// <summary>
    /// Shows the local amount always, and the center amount and difference only when loaded; the
    /// difference gets the ok class only at exactly zero. Sequence numbers are fixed constants, as
    /// Blazor's render-tree diffing expects.
    /// </summary>
    private RenderFragment RenderCmp(decimal local, decimal center, decimal diff, bool loaded) => builder =>
    {
        builder.OpenElement(0, "div"); builder.AddAttribute(1, "class", "recon-cmp");
        builder.OpenElement(2, "span"); builder.AddAttribute(3, "class", "recon-local"); builder.AddContent(4, local.ToString("N2")); builder.CloseElement();
        if (loaded)
        {
            builder.OpenElement(5, "span"); builder.AddAttribute(6, "class", "recon-center"); builder.AddContent(7, center.ToString("N2")); builder.CloseElement();
            builder.OpenElement(8, "span"); builder.AddAttribute(9, "class", diff == 0m ? "recon-diff-ok" : "recon-diff-bad"); builder.AddContent(10, diff.ToString("N2")); builder.CloseElement();
        }
        builder.CloseElement();
    };

    #endregion

    #region 打印

    /// <summary>
    /// Prints the whole page through the browser dialog, and only once summary data exists.
    /// </summary>
    private async Task OnPrintReconciliationClick()
    {
        if (!ReconSummaryData.Any()) { await Message.Warning("请先查询总账"); return; }
        await JsRuntime.InvokeVoidAsync("window.print");
    }

    #endregion

    #region 辅助方法

    /// <summary>
    /// Replaces nulls with empty strings, amounts with "0" and the refund flag with 0, so the SDK
    /// and ParseDec get no nulls; Id becomes the string key later used as LocalId.
    /// </summary>
    private static YbBillLog MapEntityToDto(YbBillLogEntity e) => new()
    {
        ID = e.Id.ToString(), SaleNo = e.SaleNo ?? string.Empty, SettlementNumber = e.SettlementNumber ?? string.Empty,
        setl_id = e.setl_id ?? string.Empty, mdtrt_id = e.mdtrt_id ?? string.Empty, psn_no = e.psn_no ?? string.Empty, psn_name = e.psn_name ?? string.Empty,
        medfee_sumamt = e.medfee_sumamt ?? "0", fund_pay_sumamt = e.fund_pay_sumamt ?? "0", acct_pay = e.acct_pay ?? "0", cash_payamt = e.cash_payamt ?? "0",
        medins_setl_id = e.medins_setl_id ?? string.Empty, refd_setl_flag = e.refd_setl_flag ?? 0,
        insutype = e.insutype ?? string.Empty, clr_type = e.clr_type ?? string.Empty, clr_optins = e.clr_optins ?? string.Empty,
        insuplc_admdvs = e.insuplc_admdvs ?? string.Empty, setl_time = e.setl_time ?? string.Empty, med_type = e.med_type ?? string.Empty,
        psn_type = e.psn_type ?? string.Empty, cert_no = e.cert_no ?? string.Empty,
    };

    /// <summary>
    /// Unlisted codes are returned unchanged, and an empty code gives an empty name.
    /// </summary>
    private static string GetInsutypeName(string code) => code switch
    {
        "310" => "职工基本医疗保险", "390" => "城乡居民基本医疗保险", "320" => "公务员医疗补助",
        "330" => "大额医疗费用补助", "340" => "离休人员医疗保障", "392" => "城乡居民大病医疗保险",
        "510" => "生育保险", "410" => "长期照护保险", "" => "", _ => code,
    };

    #endregion

    #region 医保清算（Tab6/7）

    /// <summary>
    /// Groups unsettled local records by clearing type for the pending tab. When the setting is
    /// null, the area prefix is the first four characters of the configured area code, or "0000".
    /// </summary>
    private async Task LoadPending()
    {
        PendingLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var admvsPrefix = SystemContext.Settings.CountryMdtrtareaAdmvs?.Substring(0, 4) ?? "0000";
            var pendingStart = PendingStartDate ?? DateInitService.GetMonthStart();
            var pendingEnd = PendingEndDate ?? DateInitService.GetTodayEnd();
            // A null result becomes an empty table rather than an error.
            var groups = await Task.Run(() => ReconDal.ListPendingGroupedByClrType(pendingStart, pendingEnd, admvsPrefix));
            // Setlym comes from the start date alone, even when the range spans several months.
            PendingTableData = (groups ?? new()).Select(g => new YbPendingSettleRow
            {
                ClrType = g.ClrType,
                ClrTypeName = GetClrTypeName(g.ClrType),
                Setlym = pendingStart.ToString("yyyyMM"),
                Psntime = g.Psntime,
                MedfeeSumamt = g.MedfeeSumamt,
                FundAppySum = g.FundAppySum,
                AcctPay = g.AcctPay,
                CashPayamt = g.CashPayamt,
            }).ToList();
        }
        catch (Exception ex) { await Message.Error("查询失败: " + ex.Message); }
        finally { PendingLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Submits the first selected pending group after confirmation. A failed Convert.ToDecimal or
    /// Convert.ToInt32 is swallowed, so TotalAmt or TotalCount keeps its default rather than
    /// aborting the request.
    /// </summary>
    private async Task OnSubmitApplyClick()
    {
        var selected = PendingSelectedRows?.FirstOrDefault();
        if (selected == null) { await Message.Warning("请先选择一条记录"); return; }

        var confirmed = await ModalService.ConfirmAsync(new()
        {
            Title = "确认操作",
            Content = "确认提交清算申请?",
            OkText = "确定",
            CancelText = "取消",
        });
        if (!confirmed) return;

        try
        {
            PendingLoading = true;
            await InvokeAsync(StateHasChanged);

            var output = new SiInterfaceParameter();
            output.Input.infno = "3301";
            output.Input.sign_no = CurrentUser.SignNo;
            output.Settlement.ClrType = selected.ClrType ?? string.Empty;
            output.TimeRange.StartTime = PendingStartDate ?? DateInitService.GetMonthStart();
            output.TimeRange.EndTime = PendingEndDate ?? DateInitService.GetTodayEnd();
            try { output.Settlement.TotalAmt = Convert.ToDecimal(selected.MedfeeSumamt); } catch { /* MedfeeSumamt 为空或非数字时保留默认值 */ }
            try { output.Settlement.TotalCount = Convert.ToInt32(selected.Psntime); } catch { /* Psntime 为空或非整数时保留默认值 */ }
            // The application (Post_3203 and the stored row) reads the group's totals from the bill logs and its count
            // from recordCounts: the group's figures are handed on under those names.
            output.Output.recordCounts = selected.Psntime;
            // The four group totals travel as strings in a single bill-log entry.
            output.Output.YbBillLog = new() { new YbBillLog { medfee_sumamt = selected.MedfeeSumamt.ToString(), fund_pay_sumamt = selected.FundAppySum.ToString(), acct_pay = selected.AcctPay.ToString(), cash_payamt = selected.CashPayamt.ToString() } };

            await Task.Run(() => Si.LiquidationApplication(ref output));
            if (!string.IsNullOrEmpty(output.Output.Error))
            {
                await Message.Error("清算申请失败: " + output.Output.Error);
                return;
            }
            await Message.Success("清算申请提交成功");
            // Reloads so the pending table reflects the submission; the error path returns before
            // this, and finally still clears the loading flag.
            await LoadPending();
        }
        catch (Exception ex) { await Message.Error("清算申请失败: " + ex.Message); }
        finally { PendingLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Undo sends only the clearing type and date range, with no amounts or counts.
    /// </summary>
    private async Task OnUndoApplyClick()
    {
        var selected = PendingSelectedRows?.FirstOrDefault();
        if (selected == null) { await Message.Warning("请先选择一条记录"); return; }

        var confirmed = await ModalService.ConfirmAsync(new()
        {
            Title = "确认操作",
            Content = "确认撤销清算?",
            OkText = "确定",
            CancelText = "取消",
        });
        if (!confirmed) return;

        try
        {
            PendingLoading = true;
            await InvokeAsync(StateHasChanged);

            var output = new SiInterfaceParameter();
            output.Input.infno = "3302";
            output.Input.sign_no = CurrentUser.SignNo;
            output.Settlement.ClrType = selected.ClrType ?? string.Empty;
            output.TimeRange.StartTime = PendingStartDate ?? DateInitService.GetMonthStart();
            output.TimeRange.EndTime = PendingEndDate ?? DateInitService.GetTodayEnd();

            await Task.Run(() => Si.LiquidationApplicationUndo(ref output));
            if (!string.IsNullOrEmpty(output.Output.Error))
            {
                await Message.Error("撤销清算失败: " + output.Output.Error);
                return;
            }
            await Message.Success("撤销清算成功");
            await LoadPending();
        }
        catch (Exception ex) { await Message.Error("撤销清算失败: " + ex.Message); }
        finally { PendingLoading = false; await InvokeAsync(StateHasChanged); }
    }

    private async Task LoadCheckResult()
    {
        // Checked before the loading flag is set, so an empty year-month leaves no spinner behind.
        if (string.IsNullOrWhiteSpace(CheckYearMonth)) { await Message.Warning("请输入清算年月"); return; }
        CheckLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Sits inside try so that finally still resets CheckLoading on this early return.
            if (!CurrentUser.IsAuthenticated) { await Message.Warning("当前未登录，无法调用医保中心"); return; }
            var output = new SiInterfaceParameter();
            output.Input.infno = "3305";
            output.Input.sign_no = CurrentUser.SignNo;
            output.Input.YearMonth = CheckYearMonth ?? string.Empty;
            output.Settlement.ClrType = CheckClrType ?? string.Empty;
            await Task.Run(() => Si.LiquidationCheckResult(ref output));
            if (!string.IsNullOrEmpty(output.Output.Error)) { await Message.Error("查询失败: " + output.Output.Error); return; }
            // The table is reset before parsing, so a parse failure or a non-array result leaves
            // it empty.
            CheckTableData = new();
            if (output.Output.listObject != null || output.Output.Obj != null)
            {
                try
                {
                    // listObject takes precedence over Obj; serializing to JSON and reparsing
                    // accepts either shape, and a non-array token gives null through the as cast.
                    var jarr = JToken.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(output.Output.listObject ?? output.Output.Obj)) as JArray;
                    if (jarr != null) CheckTableData = jarr.Select(x => new YbCheckResultRow
                    {
                        Setlym = x["setlym"]?.ToString() ?? "",
                        FundAppySum = x["fund_appy_sum"]?.ToString() ?? "0",
                    }).ToList();
                }
                catch { await Message.Warning("数据解析异常，请检查返回格式"); }
            }
        }
        catch (Exception ex) { await Message.Error("查询失败: " + ex.Message); }
        finally { CheckLoading = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// Loads completed records for the chosen location type, stores them all, and shows one page.
    /// </summary>
    private async Task LoadCompleted()
    {
        CompletedLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var admvsPrefix = SystemContext.Settings.CountryMdtrtareaAdmvs?.Substring(0, 4) ?? "0000";
            var completedStart = CompletedStartDate ?? DateInitService.GetMonthStart();
            var completedEnd = CompletedEndDate ?? DateInitService.GetTodayEnd();
            List<YbBillLogEntity> data;
            // "nonlocal" filters by the area prefix; any other value filters by the selected
            // insurance type.
            if (CompletedLocationType == "nonlocal")
                data = await Task.Run(() => ReconDal.ListCompletedNonLocal(completedStart, completedEnd, admvsPrefix));
            else
                data = await Task.Run(() => ReconDal.ListCompletedLocal(completedStart, completedEnd, CompletedInsutype));
            CompletedAllData = data ?? new();
            // The total is set from the full list before slicing, so the pager counts all rows,
            // not the current page.
            CompletedPagerInfo.TotalCount = CompletedAllData.Count;
            ApplyCompletedPagination();
        }
        catch (Exception ex) { await Message.Error("查询失败: " + ex.Message); }
        finally { CompletedLoading = false; await InvokeAsync(StateHasChanged); }
    }

    private void ApplyCompletedPagination()
    {
        // Example: PageIndex 3 and PageSize 20 give skip 40 and show rows 41 to 60; a skip past
        // the end gives an empty page.
        var skip = (CompletedPagerInfo.PageIndex - 1) * CompletedPagerInfo.PageSize;
        CompletedTableData = CompletedAllData.Skip(skip).Take(CompletedPagerInfo.PageSize).ToList();
    }

    /// <summary>
    /// Re-slices the cached list without querying the database again.
    /// </summary>
    private Task OnCompletedPageChanged()
    {
        ApplyCompletedPagination();
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Both totals are recomputed from BillAllData through ParseDec on every read.
    /// </summary>
    private decimal TotalMedfee => BillAllData.Sum(x => ParseDec(x.medfee_sumamt));
    private decimal TotalFundPay => BillAllData.Sum(x => ParseDec(x.fund_pay_sumamt));

    #endregion
}
