/*
 * Runs the tab switching, search and reset handlers and the total-reconciliation workflow for the
 * settlement center page. Local bill logs for the chosen date range are loaded off the UI thread
 * and normalized. They are then grouped into summary rows by clearing type, insurance type and
 * institution. A row's "对总账" action runs in a fixed order: confirm, then interface 3201 through
 * ZongZhang (which writes the center's totals into the row), then a session snapshot, then a
 * message. Rows, the loaded DataList and ReconBatchNo are shared state, so the summary must be
 * built by LoadReconciliation before any row action.
 */
using AntDesign;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.Abstractions.SDK.Context;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbSettlementCenterPage : ComponentBase
    {
        private string TabCls(string key) => ActiveTab == key ? "sp-tab-btn active" : "sp-tab-btn";

        /// <summary>
        /// A tab loads its data only the first time it is opened, while its list is still empty.
        /// Switching back to a tab keeps the old data, and only the search button reloads it.
        /// </summary>
        private async Task OnSwitchTab(string tab)
        {
            if (ActiveTab == tab) return;
            ActiveTab = tab;
            switch (tab)
            {
                case "reconciliation":
                    // The reconciliation tab checks the summary rows rather than DataList, so an
                    // empty grouping result causes a reload on every visit.
                    if (ReconSummaryData.Count == 0) await LoadReconciliation();
                    break;
                case "pending":
                    if (PendingTableData.Count == 0) await LoadPending();
                    break;
                case "completed":
                    if (CompletedAllData.Count == 0) await LoadCompleted();
                    break;
                case "bill-detail":
                    if (BillAllData.Count == 0) await LoadBillDetail();
                    break;
                case "settlement":
                    if (SettleTableData.Count == 0) await LoadSettlement();
                    break;
                case "recon-log":
                    if (LogTableData.Count == 0) await LoadReconLog();
                    break;
            }
        }

        /// <summary>
        /// Search always reloads the active tab. Paged tabs go back to page 1 first, so a narrower
        /// filter does not open on a page past the new last page.
        /// </summary>
        private async Task OnSearchClick()
        {
            switch (ActiveTab)
            {
                case "reconciliation":  await LoadReconciliation(); break;
                case "pending":         await LoadPending(); break;
                case "check-result":    await LoadCheckResult(); break;
                case "completed":       CompletedPagerInfo.PageIndex = 1; await LoadCompleted(); break;
                case "bill-detail":     BillPagerInfo.PageIndex = 1; await LoadBillDetail(); break;
                case "settlement":      SettlePagerInfo.PageIndex = 1; await LoadSettlement(); break;
                case "recon-log":       await LoadReconLog(); break;
            }
        }

        /// <summary>
        /// Only the completed, bill-detail and settlement tabs have reset behaviour; on any other
        /// tab this does nothing. Each reset restores the filters, sets the range from month start
        /// to the end of today, returns to page 1 and reloads.
        /// </summary>
        private async Task OnResetClick()
        {
            switch (ActiveTab)
            {
                case "completed":
                    CompletedInsutype = ""; CompletedLocationType = "local";
                    CompletedStartDate = DateInitService.GetMonthStart();
                    CompletedEndDate   = DateInitService.GetTodayEnd();
                    CompletedPagerInfo.PageIndex = 1; await LoadCompleted();
                    break;
                case "bill-detail":
                    BillInsutype = ""; BillClrType = "";
                    BillStartDate = DateInitService.GetMonthStart();
                    BillEndDate   = DateInitService.GetTodayEnd();
                    BillPagerInfo.PageIndex = 1; await LoadBillDetail();
                    break;
                case "settlement":
                    SettleStartDate = DateInitService.GetMonthStart();
                    SettleEndDate   = DateInitService.GetTodayEnd();
                    SettleInsutype = ""; SettlePsnNo = "";
                    SettlePagerInfo.PageIndex = 1; await LoadSettlement();
                    break;
            }
        }

        /// <summary>
        /// Null, empty or unparseable amounts count as 0, so a bad field adds nothing to a sum
        /// instead of throwing.
        /// </summary>
        private static decimal ParseDec(string s) =>
            decimal.TryParse(s, out var d) ? d : 0m;

        /// <summary>
        /// Known clearing codes map to a label, and any other code is shown as it is, with null
        /// shown as an empty string.
        /// </summary>
        private string GetClrTypeName(string clrType) => clrType switch
        {
            "11" => "门诊",
            "21" => "住院",
            "41" => "药店购药",
            _    => clrType ?? "",
        };

        private string GetClrTypeColor(string clrType) => clrType switch
        {
            "11" => "blue",
            "21" => "green",
            "41" => "orange",
            _    => "default",
        };

        /// <summary>
        /// This table also covers codes "51" and "99" and uses its own label for "41", so the
        /// labels can differ from GetClrTypeName for the same code.
        /// </summary>
        private (string Name, string Color) GetClrTypeDisplay(string clrType) => clrType switch
        {
            "11" => ("门诊", "blue"),
            "21" => ("住院", "green"),
            "41" => ("药店", "orange"),
            "51" => ("暂缓结算", "purple"),
            "99" => ("其他", "default"),
            _    => (clrType ?? "", "default"),
        };

        /// <summary>
        /// Null is treated as state 0. Any state outside 0–3, including 9, gets a red tag, and
        /// states with no label show their number: state 5 gives a red tag reading "5".
        /// </summary>
        private RenderFragment RenderProofState(int? state) => builder =>
        {
            int s = state ?? 0;
            string color = s switch { 0 => "default", 1 => "green", 2 => "blue", 3 => "orange", _ => "red" };
            string label = s switch
            {
                0 => "未对账",
                1 => "已对平",
                2 => "人工对平",
                3 => "已冲正",
                9 => "本地不存在",
                _ => s.ToString()
            };
            builder.OpenComponent<Tag>(0);
            builder.AddAttribute(1, "Color", color);
            // The tag's content is passed as a nested fragment, because Tag takes its text through
            // ChildContent and not as a plain attribute.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, label)));
            builder.CloseComponent();
        };

        private string ReconPillCls(bool active) => active ? "recon-pill active" : "recon-pill";

        /// <summary>
        /// 黑龙江省对账页统一用真实 clr_optins：协议机构 230100，其余 230199。
        /// </summary>
        private void NormalizeHljClrOptins(List<YbBillLogEntity> bills)
        {
            // This normalization runs only when the configured area code starts with "23"; in
            // every other case the bills are left untouched.
            if (!(SystemContext.Settings.CountryMdtrtareaAdmvs ?? string.Empty).StartsWith("23"))
                return;
            if (bills.Count == 0)
                return;

            // Only refund bills (refd_setl_flag == 1) that have an mdtrt_id are looked up, and
            // each id is queried once.
            var ids = bills
                .Where(b => b.refd_setl_flag == 1 && !string.IsNullOrEmpty(b.mdtrt_id))
                .Select(b => b.mdtrt_id)
                .Distinct()
                .ToList();
            if (ids.Count > 0)
            {
                // A visit id that matches two or more returned rows is dropped. That way a refund
                // copies clr_optins and insuplc_admdvs only from a single, unambiguous match, and
                // otherwise keeps its own values.
                var cancelByMdtrt = ReconDal.GetBillsByMdtrtIds(ids, 0)
                    .GroupBy(x => x.mdtrt_id)
                    .Where(g => g.Count() == 1)
                    .ToDictionary(g => g.Key, g => g.First());
                foreach (var d in bills)
                {
                    if (d.refd_setl_flag != 1 || d.mdtrt_id == null)
                        continue;
                    if (cancelByMdtrt.TryGetValue(d.mdtrt_id, out var org))
                    {
                        d.clr_optins = org.clr_optins;
                        d.insuplc_admdvs = org.insuplc_admdvs;
                    }
                }
            }

            // This pass runs after the copy so that inherited values are also folded. Every bill
            // ends up as exactly "230100" or "230199", with null and any other value becoming
            // "230199".
            foreach (var d in bills)
                d.clr_optins = d.clr_optins == "230100"
                    ? "230100"
                    : "230199";
        }
        private async Task InitDataList()
        {
            // The start is cut to midnight and the end is pushed to 23:59:59 of the chosen end
            // day. This way the whole last day is included whatever time the picker held.
            DateTime reconStart = (ReconStartDate ?? DateInitService.GetMonthStart()).Date;
            DateTime endInclusive = ((ReconEndDate ?? DateInitService.GetTodayEnd()).Date).AddDays(1).AddSeconds(-1);
            // The query and normalization run on a worker thread. A null result becomes an empty
            // list, so GetData never groups over null.
            var rt = await Task.Run(() =>
            {
                var list = ReconDal.ListBillLogsForReconciliation(reconStart, endInclusive, string.Empty, false) ?? new List<YbBillLogEntity>();
                NormalizeHljClrOptins(list);
                return list;
            });
            DataList = rt;
        }
        private void GetData()
        {
            // Each dimension whose toggle is off contributes an empty string to the key, which
            // merges all rows across that dimension.
            var defaultSetlOptins = SystemContext.Settings.CountryMdtrtareaAdmvs ?? string.Empty;
            ReconSummaryData = DataList
                .GroupBy(r =>
                {
                    var rowSetl = GroupBySetlOptins
                        ? (string.IsNullOrEmpty(r.clr_optins) ? defaultSetlOptins : r.clr_optins)
                        : string.Empty;
                    // Institution "230100" ignores insurance type. For example, two bills with
                    // clearing type 11 and insurance types A and B form one row under 230100, but
                    // two rows under 230199.
                    var isFull = rowSetl == "230100";
                    var ct = GroupByClrType ? (r.clr_type ?? string.Empty) : string.Empty;
                    var ins = GroupByInsutype && !isFull ? (r.insutype ?? string.Empty) : string.Empty;
                    return (ClrType: ct, Insutype: ins, SetlOptins: rowSetl);
                })
                .Select(g => BuildSummaryRow(g.Key.ClrType, g.Key.Insutype, g.Key.SetlOptins, g.ToList()))
                .ToList();
        }

        /// <summary>由本地流水草表构造一行(清算类别×险种×机构),供列表与对账会话汇总复用。不含医保侧字段。</summary>
        private ReconRowVm BuildSummaryRow(string clrType, string insutype, string setlOptins, List<YbBillLogEntity> bills)
        {
            var defaultSetlOptins = SystemContext.Settings.CountryMdtrtareaAdmvs ?? string.Empty;
            bool isFull = setlOptins == "230100";
            return new ReconRowVm
            {
                ClrType          = clrType,
                ClrTypeName      = GetClrTypeName(clrType),
                Insutype         = insutype,
                InsutypeName     = isFull ? "全部险种" : GetInsutypeName(insutype),
                SetlOptins       = string.IsNullOrEmpty(setlOptins) ? defaultSetlOptins : setlOptins,
                FixmedinsSetlCnt = bills.Count,
                MedfeeSumamt     = bills.Sum(r => ParseDec(r.medfee_sumamt)),
                FundPaySumamt    = bills.Sum(r => ParseDec(r.fund_pay_sumamt)),
                AcctPay          = bills.Sum(r => ParseDec(r.acct_pay)),
                CashPayamt       = bills.Sum(r => ParseDec(r.cash_payamt)),
                StmtRslt         = null,
                StmtRsltDscr     = string.Empty,
                AlreadyProofed   = bills.All(r => r.YbProofState == 1 || r.YbProofState == 2),
                ProofedCount     = bills.Count(r => r.YbProofState == 1 || r.YbProofState == 2),
                BillLogs         = bills
            };
        }
        private async Task LoadReconciliation()
        {
            // The loading flag is rendered before the query starts so the spinner appears, and
            // finally always clears it, even after an error.
            ReconLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                await InitDataList();   // 查询本地明细 DataList
                GetData();              // 由 DataList 构建初始汇总行
                // A fresh batch number is made for each load and shared by every session that row
                // actions write until the next load.
                ReconBatchNo = $"RC-{DateTime.Now:yyyyMMddHHmmss}";
            }
            catch (Exception ex) { await Message.Error("查询失败: " + ex.Message); }
            finally { ReconLoading = false; await InvokeAsync(StateHasChanged); }
        }

        /// <summary>对账页「查询总账」：重新加载本地对账汇总。</summary>
        private Task OnQueryTotalClick() => LoadReconciliation();

        /// <summary>本行「对总账」:对该组订单上报总账,对账后对账结果即时写入行中。</summary>
        private async Task OnReconcileRowTotalClick(ReconRowVm row)
        {
            // The login check and the confirmation run before the loading flag is set. Cancelling
            // therefore leaves the row unchanged and sends no request.
            if (!CurrentUser.IsAuthenticated) { await Message.Warning("当前未登录，无法调用医保中心"); return; }
            if (!await ConfirmReconcileTotalAsync(row)) return;
            row.RowTotalLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var err = await ZongZhang(row);
                // The session is written before the error check so that failed calls, with
                // StmtRslt "E", are recorded too. If ZongZhang never set StmtRslt, nothing is
                // written.
                await WriteReconSessionForRowAsync(row);
                if (!string.IsNullOrEmpty(err))
                {
                    await Message.Error($"[{row.ClrTypeName}/{row.InsutypeName}] 对总账失败：{err}");
                    return;
                }
                // Only result "0" counts as balanced; any other value, including an empty one,
                // gets the drill-down warning.
                if (row.StmtRslt == "0")
                {
                    await Message.Success($"该组对账平账，已自动标记 {row.ProofedCount} 笔对平。可重新「查询总账」确认待对账已收敛。");
                }
                else
                {
                    await Message.Warning("该组对账不平，请点本行「对明细」下钻，对比本地与医保逐笔差异。");
                }
            }
            finally
            {
                row.RowTotalLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>「对总账」前置确认弹窗，列出该组对账范围，避免静默发起医保请求。</summary>
        private async Task<bool> ConfirmReconcileTotalAsync(ReconRowVm row)
        {
            // The dialog figures are recomputed from the row's bills instead of read from the
            // row's cached totals. A null bill list shows a count of 0 and zero amounts.
            var bl = row.BillLogs ?? new List<YbBillLogEntity>();
            int cnt = bl.Count;
            decimal medfee = bl.Sum(b => ParseDec(b.medfee_sumamt));
            decimal fund = bl.Sum(b => ParseDec(b.fund_pay_sumamt));
            decimal acct = bl.Sum(b => ParseDec(b.acct_pay));
            // Field values go through Esc before being put into the raw markup this dialog renders.
            var clr = string.IsNullOrEmpty(row.ClrTypeName) ? "" : " · " + Esc(row.ClrTypeName);
            var hz = string.IsNullOrEmpty(row.Insutype) ? "" : "<span style='background:#f6ffed;color:#389e0d;border:1px solid #d9f7be;border-radius:4px;padding:1px 8px;'>险种 " + Esc(row.Insutype) + "</span>";
            var html = "<div style='font-size:13px;color:#262626;'>"
                     + "<div style='display:flex;flex-wrap:wrap;gap:6px;margin-bottom:14px;'>"
                     + "<span style='background:#f0f5ff;color:#2f54eb;border:1px solid #d6e4ff;border-radius:4px;padding:1px 8px;'>清算类别 " + Esc(row.ClrType) + clr + "</span>"
                     + hz
                     + "<span style='background:#fff7e6;color:#d46b08;border:1px solid #ffe7ba;border-radius:4px;padding:1px 8px;'>机构 " + Esc(row.SetlOptins) + "</span>"
                     + "</div>"
                     + $"<div style='color:#8c8c8c;margin-bottom:12px;'>对账区间　{ReconStartDate:yyyy-MM-dd} ~ {ReconEndDate:yyyy-MM-dd}</div>"
                     + "<div style='background:#fafafa;border:1px solid #f0f0f0;border-radius:8px;padding:2px 14px;'>"
                     + CmpRow("交易笔数", cnt.ToString(), false, false)
                     + CmpRow("医疗费总额", "¥" + medfee.ToString("N2"), true, true)
                     + CmpRow("基金支付总额", "¥" + fund.ToString("N2"), false, true)
                     + CmpRow("个人账户支付", "¥" + acct.ToString("N2"), true, true)
                     + "</div>"
                     + "<div style='margin-top:12px;color:#bfbfbf;font-size:12px;line-height:1.6;'>以上为本组将上报医保中心的清算汇总，确认无误后点「确定」发起对总账。</div>"
                     + "</div>";
            RenderFragment content = builder => builder.AddContent(0, (MarkupString)html);
            // Returns true only when the user presses OK, and the caller stops on any other
            // outcome.
            return await ModalService.ConfirmAsync(new ConfirmOptions
            {
                Title = "对总账信息确认",
                Centered = true,
                Width = 460,
                Content = content,
                OkText = "确定",
                CancelText = "取消"
            });
        }

        /// <summary>
        /// 用单一清算类别 + 险种发起总账对账（接口 3201）：用医保服务器返回的总汇总与本地对比。
        /// 返回错误文本；仅更新传入行，不影响其它行。
        /// </summary>
        private async Task<string> ZongZhang(ReconRowVm row)
        {
            try
            {
                // The request carries the row's group key (insurance type, clearing type,
                // institution), the date range and the row's bills mapped to DTOs. The outcome is
                // read back from para.Output after the call.
                var para = new SiInterfaceParameter();
                para.Input.infno = "3201";
                para.Input.sign_no = CurrentUser.SignNo;
                para.Input.insutype = row.Insutype ?? string.Empty;   // 取本组险种
                para.TimeRange.StartTime = ReconStartDate ?? DateInitService.GetMonthStart();
                para.TimeRange.EndTime = ReconEndDate ?? DateInitService.GetTodayEnd();
                para.Settlement.ClrType = row.ClrType ?? string.Empty;
                para.Person.SBJBJG = row.SetlOptins ?? string.Empty;
                para.Output.YbBillLog = row.BillLogs.Select(MapEntityToDto).ToList();

                // The call runs on a worker thread so the UI stays responsive while waiting for
                // the center.
                await Task.Run(() =>
                {
                    Si.GetReconciliationPrice(ref para);
                });

                // An error text marks the row "E" and is returned, and the center totals are left
                // as they were.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    row.StmtRslt = "E";
                    row.StmtRsltDscr = para.Output.Error;
                    return para.Output.Error;
                }

                // Only the first entry is used. If there is no list or it is empty, the row is not
                // changed and an empty string is returned, so StmtRslt keeps its earlier value.
                if (para.Output.Obj is List<stmtinfo> stmts && stmts.Count > 0)
                {
                    var s = stmts[0];
                    row.StmtRslt = s.stmt_rslt ?? string.Empty;
                    row.StmtRsltDscr = s.stmt_rslt_dscr ?? string.Empty;
                    row.CenterLoaded = true;
                    // These casts require the returned entry to be a DtoParam_3201. If it is not,
                    // the cast throws and the catch below reports it as an "E" result.
                    row.CenterCnt = ((DtoParam_3201)s).fixmedins_setl_cnt;
                    row.CenterMedfeeSumamt = ((DtoParam_3201)s).medfee_sumamt;
                    row.CenterFundPaySumamt = ((DtoParam_3201)s).fund_pay_sumamt;
                    row.CenterAcctPay = ((DtoParam_3201)s).acct_pay;
                    row.CenterCashPayamt = s.cash_payamt;
                    // A non-empty institution code from the center replaces the row's own code,
                    // and that is the value the session records.
                    if (!string.IsNullOrEmpty(s.setl_optins))
                        row.SetlOptins = s.setl_optins;

                    // 医保返回对账平衡 → 自动将该组所有订单标记为「已对平」
                    if (row.StmtRslt == "0")
                    {
                        // Ids are the bills' Id values as strings, and only bills with an mdtrt_id
                        // are sent to be marked.
                        var ids = row.BillLogs.Where(r => !string.IsNullOrEmpty(r.mdtrt_id)).Select(r => r.Id.ToString()).ToList();
                        int count = await Task.Run(() => BillLogDal.BatchMarkProofed(ids));
                        // ProofedCount takes the count returned by BatchMarkProofed rather than the
                        // number of bills. Bills without an mdtrt_id are not sent but are still
                        // shown locally as state 1.
                        row.ProofedCount = count;
                        foreach (var b in row.BillLogs)
                            b.YbProofState = 1; // 即时显示为已对平
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the marking step, turns into an "E" row and a
                // returned message, so the caller's finally still clears the loading flag.
                row.StmtRslt = "E";
                row.StmtRsltDscr = ex.Message;
                return ex.Message;
            }
        }

        /// <summary>
        /// 对账留痕：将某组对账快照写入 YbReconSessionEntity 并落库。
        /// </summary>
        private async Task WriteReconSessionForRowAsync(ReconRowVm row)
        {
            // Null means the row was never reconciled, so there is no snapshot to store.
            if (row.StmtRslt == null) return;

            var session = new YbReconSessionEntity
            {
                ReconBatchNo   = string.IsNullOrEmpty(ReconBatchNo) ? $"RC-{DateTime.Now:yyyyMMddHHmmss}" : ReconBatchNo,
                BegnDate       = ReconStartDate ?? DateInitService.GetMonthStart(),
                EndDate        = ReconEndDate   ?? DateInitService.GetTodayEnd(),
                ClrType        = row.ClrType,
                ClrTypeName    = row.ClrTypeName,
                Insutype       = row.Insutype,
                InsutypeName   = row.InsutypeName,
                SetlOptins     = row.SetlOptins,
                LocalCnt       = row.FixmedinsSetlCnt,
                LocalMedfee    = row.MedfeeSumamt,
                LocalFund      = row.FundPaySumamt,
                LocalAcct      = row.AcctPay,
                LocalCash      = row.CashPayamt,
                CenterCnt      = row.CenterCnt,
                CenterMedfee   = row.CenterMedfeeSumamt,
                CenterFund     = row.CenterFundPaySumamt,
                CenterAcct     = row.CenterAcctPay,
                CenterCash     = row.CenterCashPayamt,
                StmtRslt       = row.StmtRslt ?? "",
                StmtRsltDscr   = row.StmtRsltDscr,
                ProofedCount   = row.ProofedCount
            };

            try
            {
                // Insert failures are only written to the console and never reach the user, so the
                // reconciliation result already shown is not undone.
                await Task.Run(() => ReconSessionDal.InsertBatch(new List<YbReconSessionEntity> { session }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("[对账留痕失败] " + ex.Message);
            }
        }
    }
}
