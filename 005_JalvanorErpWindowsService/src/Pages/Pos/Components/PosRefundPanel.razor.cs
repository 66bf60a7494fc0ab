/*
 * Renders the cashier's refund overlay with a hand-built render tree that has two tabs. The return
 * tab lists medical insurance settlement records in a date range and runs a whole-order return on
 * a chosen record. The reversal tab lists call-log records, fills a reversal form from a selected
 * row and submits that form to the medical insurance service. Opening the panel loads the return
 * tab, and each tab loads once on its first visit, then again on demand or after a successful
 * operation. Each destructive action takes two steps: a button sets pending state and shows a
 * confirm dialog, and the dialog's confirm handler does the work behind a busy flag. Data calls
 * run through Task.Run, with a loading flag set before and cleared after, and StateHasChanged
 * around them so progress shows.
 */
using System.Globalization;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 收银台退费面板：Tab1 医保退货（按时间范围列出结算记录→整单退货）；Tab2 医保冲正（列出交易记录→选中→单据冲正）。
    /// 从收银台"退费"按钮打开。
    /// </summary>
    public class PosRefundPanel : ComponentBase
    {
        /// <summary>
        /// Scope attribute added to every element the builder opens, so that isolated CSS selectors
        /// match them; the raw markup strings repeat the same literal by hand, so the constant and
        /// every literal must stay identical.
        /// </summary>
        private const string CssScope = "b-qt5gi48tiy";

        [Inject] private PosReturnService PosReturnService { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
        /// <summary>
        /// Used both to list settlement records for the return tab and, on row selection in the
        /// reversal tab, to look up the insurance area by the row's Omsgid.
        /// </summary>
        [Inject] private YbBillLogDal BillLogDal { get; set; } = null!;
        [Inject] private YbCallLogDal CallLogDal { get; set; } = null!;
        /// <summary>
        /// Performs the reversal call itself; the request goes in and the result comes back through
        /// the same parameter object.
        /// </summary>
        [Inject] private IMedicalSiService Si { get; set; } = null!;

        /// <summary>
        /// When false, BuildRenderTree emits nothing but all field state is kept;
        /// OnParametersSetAsync watches the false-to-true edge to trigger the first load.
        /// </summary>
        [Parameter] public bool Visible { get; set; }

        /// <summary>关闭面板（由父组件收起）。</summary>
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Only notifies the parent; the panel stays on screen until the parent passes Visible =
        /// false.
        /// </summary>
        private async Task OnCloseClick()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>当前选中 Tab："return" 医保退货 / "reversal" 医保冲正</summary>
        private string ActiveTab = "return";

        /// <summary>冲正 Tab 列表数据（YbcalllogEntity）</summary>
        private List<YbcalllogEntity> ReversalRows = new();

        /// <summary>冲正 Tab 当前选中行。</summary>
        private YbcalllogEntity? SelectedRow;
        /// <summary>
        /// Passed to ListForReversal to pick pending-only or all records; it is changed only by the
        /// segment buttons, and each change reloads at once.
        /// </summary>
        private bool ShowAll;
        /// <summary>
        /// While true, the reversal query button is disabled and the table body shows a placeholder
        /// instead of rows.
        /// </summary>
        private bool Loading;
        /// <summary>
        /// Busy guard for the reversal call: re-entry into OnConfirmReversal returns at once, and
        /// the dialog cannot be cancelled mid-call.
        /// </summary>
        private bool Reversing;
        /// <summary>
        /// Set only after a load succeeds, so a failed load is tried again the next time the tab is
        /// opened.
        /// </summary>
        private bool ReversalLoaded;
        private bool ConfirmVisible;

        // 冲正表单绑定字段
        private string vPsnNo = string.Empty;
        /// <summary>
        /// Default transaction code, restored after each successful reversal and used when a
        /// selected row has a blank Oinfno.
        /// </summary>
        private string vOinfno = "2102";
        private string vOmsgid = string.Empty;
        /// <summary>
        /// The only optional form field: it may stay empty and is sent as an empty string after
        /// trimming.
        /// </summary>
        private string vInsuplc = string.Empty;

        /// <summary>
        /// Runs on every parameter update, so PrevVisible remembers the last seen Visible to react
        /// only to edges. If the parent re-renders while the panel is open, both are true and
        /// nothing loads. Closing clears PrevVisible, so the next open reloads. ActiveTab survives
        /// a close, so a panel reopened on the reversal tab does not reload anything here.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Visible && !PrevVisible)
            {
                PrevVisible = true;
                // 默认打开时直接查询退货 Tab
                if (ActiveTab == "return")
                    await LoadReturnRecords();
            }
            else if (!Visible && PrevVisible)
            {
                PrevVisible = false;
            }
        }

        /// <summary>
        /// Loads only if no return query has ever succeeded; otherwise it shows the cached
        /// RetRecords until the user presses query.
        /// </summary>
        private async Task OnSwitchReturnTab()
        {
            ActiveTab = "return";
            if (!RetLoaded)
                await LoadReturnRecords();
        }

        // ===================== 医保退货 Tab =====================

        private bool PrevVisible;
        private bool RetLoading;
        private bool RetLoaded;
        /// <summary>
        /// Both defaults are computed when the component instance is created (first of that month
        /// through that day), not each time the panel opens.
        /// </summary>
        private DateTime vRetStart = new(DateTime.Now.Year, DateTime.Now.Month, 1);
        private DateTime vRetEnd = DateTime.Today;
        private List<YbBillLogEntity> RetRecords = new();

        // ---- 退货确认弹窗 ----
        private YbBillLogEntity? PendingReturnRow;
        private bool ReturnConfirmVisible;
        private bool Returning;

        /// <summary>
        /// Queries the half-open window [start date, end date + 1 day), so the whole end day is
        /// included. For example, picking day D as the end gives `to` = midnight of D+1. Any time
        /// part of either picked value is dropped by .Date. On failure RetRecords keeps its
        /// previous contents and RetLoaded is not set.
        /// </summary>
        private async Task LoadReturnRecords()
        {
            RetLoading = true;
            // Renders once before the await so the "querying" placeholder and the disabled button
            // appear; this is needed because the method is also called from lifecycle and other
            // handlers, not only from a click.
            await InvokeAsync(StateHasChanged);
            try
            {
                var from = vRetStart.Date;
                var to = vRetEnd.Date.AddDays(1);
                // The DAL call is synchronous, so it is moved to the thread pool to keep the
                // render thread free; a null result is stored as an empty list.
                var list = await Task.Run(() => BillLogDal.ListBillDetail(from, to));
                RetRecords = list ?? new();
                RetLoaded = true;
            }
            catch (Exception ex)
            {
                await Message.Error("查询医保结算记录失败：" + ex.Message);
            }
            finally
            {
                // Clearing the flag in finally means a failed query still re-enables the query
                // button.
                RetLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 点击退货按钮 → 弹确认窗（展示该单据的完整信息）。
        /// </summary>
        private void OnReturnRowClick(YbBillLogEntity r)
        {
            // Rows without a SaleNo are ignored, because the return service is keyed only on
            // SaleNo.
            if (r is null || string.IsNullOrWhiteSpace(r.SaleNo)) return;
            PendingReturnRow = r;
            ReturnConfirmVisible = true;
        }

        private void OnReturnConfirmCancel()
        {
            // Ignored while a return is running, so the dialog and its pending row cannot vanish
            // under the in-flight call; the button is also disabled then.
            if (Returning) return;
            ReturnConfirmVisible = false;
            PendingReturnRow = null;
        }

        private async Task OnConfirmReturn()
        {
            // Guards against a double submit, since the confirm button only becomes disabled after
            // the next render.
            if (Returning) return;
            var r = PendingReturnRow;
            // A dialog with no usable pending row just closes, without calling the service.
            if (r is null || string.IsNullOrWhiteSpace(r.SaleNo))
            {
                ReturnConfirmVisible = false;
                return;
            }

            Returning = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // 整单退货：该笔结算调 2103 撤销 + 生成退货单 + 回退库存
                var res = await PosReturnService.ReturnMedicalWholeOrderAsync(r.SaleNo, "医保整单退货");
                // On failure the dialog stays open with its pending row, so the user can retry or
                // cancel; finally still clears Returning.
                if (res is null || !res.Success)
                {
                    await Message.Error("医保退货失败：" + (res?.ErrorMessage ?? "未知错误"));
                    return;
                }

                // The dialog closes before the reload, and the reload makes the returned row show
                // as refunded, assuming the DAL then reports refd_setl_flag = 1.
                ReturnConfirmVisible = false;
                PendingReturnRow = null;
                await Message.Success("退货成功，退货单号 " + res.ReturnOrderNo);
                await LoadReturnRecords();
            }
            catch (Exception ex)
            {
                await Message.Error("医保退货异常：" + ex.Message);
            }
            finally
            {
                Returning = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>金额格式化</summary>
        private static string Money(string? s)
        {
            // Parses with the current culture; "N2" gives group separators and two decimals, so
            // "1234.5" becomes "1,234.50" under a culture using comma and period. Null or empty
            // gives "0.00", and unparsable text is returned unchanged.
            if (decimal.TryParse(s, out var d)) return d.ToString("N2");
            return string.IsNullOrEmpty(s) ? "0.00" : s;
        }

        /// <summary>
        /// Same lazy pattern as the return tab: it loads only until one load succeeds, after which
        /// the cached rows are shown.
        /// </summary>
        private async Task OnSwitchReversalTab()
        {
            ActiveTab = "reversal";
            if (!ReversalLoaded)
                await LoadReversal();
        }

        /// <summary>
        /// Reloads even when the value is unchanged; SelectedRow and the form fields are kept.
        /// </summary>
        private async Task OnToggleShowAll(bool all)
        {
            ShowAll = all;
            await LoadReversal();
        }

        /// <summary>
        /// 查询可冲正的 YbCallLog 记录（默认待冲正；可切换全部）
        /// </summary>
        private async Task LoadReversal()
        {
            Loading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var list = await Task.Run(() => CallLogDal.ListForReversal(ShowAll));
                ReversalRows = list ?? new();
                ReversalLoaded = true;
            }
            catch (Exception ex)
            {
                await Message.Error("查询可冲正记录失败：" + ex.Message);
            }
            finally
            {
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 选中一行 → 回填冲正表单。交易编号(Oinfno)/消息ID(Omsgid)/人员编号(PsnNo) 直接从 YbCallLog 读出，
        /// 省去手录；insuplc_admdvs(参保区划) 靠反查 YbBillLog 自动取，反查不到留空由用户补。
        /// </summary>
        private void OnSelectRow(YbcalllogEntity r)
        {
            // Overwrites all four form fields from the row, discarding any manual edits. The bill
            // lookup runs synchronously inside the click handler. If it throws or finds no bill,
            // the area is left empty for the user to fill in.
            SelectedRow = r;
            vPsnNo = r.PsnNo ?? string.Empty;
            vOinfno = string.IsNullOrWhiteSpace(r.Oinfno) ? "2102" : r.Oinfno!;
            vOmsgid = r.Omsgid ?? string.Empty;
            // 用 Omsgid 反查该次结算的 insuplc_admdvs 作为参保区划
            try
            {
                // The row's Omsgid is used as the settlement ID key; a null Omsgid is passed
                // through as-is, and any exception is caught just below.
                var bill = BillLogDal.GetByMedinsSetlId(r.Omsgid);
                vInsuplc = bill?.insuplc_admdvs ?? string.Empty;
            }
            catch { vInsuplc = string.Empty; }
        }

        private async Task OnReversalClick()
        {
            // Checks the form values, which may have been edited by hand, not the selected row;
            // the insurance area is the only field allowed to be blank.
            if (string.IsNullOrWhiteSpace(vOinfno)
                || string.IsNullOrWhiteSpace(vOmsgid)
                || string.IsNullOrWhiteSpace(vPsnNo))
            {
                await Message.Warning("交易编号、发送报文ID、人员编号都是必填项");
                return;
            }
            // The sign-in number is required because it is copied into the request's input in
            // OnConfirmReversal.
            if (string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                await Message.Warning("未完成医保签到，请先在收银主页执行医保签到后再冲正");
                return;
            }
            // Only opens the confirm dialog; nothing is sent until OnConfirmReversal runs.
            ConfirmVisible = true;
        }

        private void OnConfirmCancel()
        {
            // Cancel is ignored while a reversal is running, because that dialog's cancel button
            // is not disabled.
            if (Reversing) return;
            ConfirmVisible = false;
        }

        private async Task OnConfirmReversal()
        {
            // Guards against a second click landing before the re-render disables the confirm
            // button.
            if (Reversing) return;
            Reversing = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // The request is built from the trimmed form fields, not from SelectedRow, so
                // whatever the user typed is what gets sent.
                var para = new SiInterfaceParameter
                {
                    infno = vOinfno.Trim(),
                    MSGID = vOmsgid.Trim(),
                    PersonalCode = vPsnNo.Trim(),
                    // 参保区划来自调用 2101 入参 insuplc_admdvs。
                    // 选中行时已从 YbBillLog 反查回填；用户改了 Omsgid 时允许手动修正。
                    insuplc_admdvs = vInsuplc?.Trim() ?? string.Empty,
                    Input = { sign_no = CurrentUser.SignNo!, }
                };
                // The lambda captures the local para, so the by-ref call updates that same
                // variable, and the result is read from para.Output afterwards.
                await Task.Run(() => Si.ReversalTransaction(ref para));
                // A non-empty Output.Error counts as failure: the dialog stays open and the form
                // is left intact for a retry.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("冲正失败：" + para.Output.Error);
                    return;
                }
                // 业务冲正成功后把本条 YbCallLog 标记为已处理(State=2)，下次列表就不再显示。
                // 这是本地状态回写，不影响已返回给后续逻辑的 SI 结果。
                try { await Task.Run(() => CallLogDal.UpdateState(vOmsgid.Trim(), 2)); } catch { /* 本地状态回写失败不影响冲正成功提示 */ }
                ConfirmVisible = false;
                await Message.Success("冲正成功");
                // 清表单
                vPsnNo = vOmsgid = string.Empty;
                vInsuplc = string.Empty;
                vOinfno = "2102";
                SelectedRow = null;
                // In the default pending-only view, this reload drops the record just marked State
                // = 2.
                await LoadReversal();
            }
            catch (Exception ex)
            {
                await Message.Error("冲正异常：" + ex.Message);
            }
            finally
            {
                // Cleared in finally so that both the error path and the success path re-enable
                // the buttons.
                Reversing = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 1 and 2 map to labels, while null or any other value shows a dash; the row's CSS class
        /// uses GetValueOrDefault, so a null State gives "rf-state-0".
        /// </summary>
        private static string StateText(int? s) => s switch { 1 => "待冲正", 2 => "已处理", _ => "—" };

        // ---- 退费面板渲染 ----

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emits no frames when hidden; the fields keep their values for the next open.
            if (!Visible) return;

            // Sequence numbers are fixed literals at each call site so the diff can match frames
            // across renders; they must not be computed at run time.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-overlay");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rf-panel pos-animate-in");
            // Clicks inside the panel stop here and do not propagate to the overlay or further up.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "aria-modal", "true");
            builder.AddAttribute(8, "aria-label", "退费");
            builder.AddAttribute(9, CssScope);

            RenderHeader(builder);
            RenderTabs(builder);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rf-body");
            builder.AddAttribute(12, CssScope);
            if (ActiveTab == "return")
                RenderReturnTab(builder);
            else
                RenderReversalTab(builder);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The dialogs are added after the overlay closes, as its siblings, so they come after
            // it in document order.
            if (ConfirmVisible)
                RenderReversalConfirm(builder);

            // Needs both the flag and the row; the row is passed in so the dialog renders the same
            // instance OnConfirmReturn will use.
            if (ReturnConfirmVisible && PendingReturnRow is not null)
                RenderReturnConfirm(builder, PendingReturnRow);
        }

        /// <summary>
        /// The title and icon are static markup; only the close button carries a handler.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-header");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3,
                "<h3 class=\"rf-title\" b-qt5gi48tiy>"
                + "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" aria-hidden=\"true\" b-qt5gi48tiy>"
                + "<path d=\"M3 12a9 9 0 1 0 9-9 9.75 9.75 0 0 0-6.74 2.74L3 8\" b-qt5gi48tiy></path><path d=\"M3 3v5h5\" b-qt5gi48tiy></path></svg>"
                + " 退费 </h3> ");

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "pos-btn pos-btn-ghost rf-close");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            builder.AddAttribute(7, "aria-label", "关闭");
            builder.AddAttribute(8, CssScope);
            builder.AddMarkupContent(9,
                "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-qt5gi48tiy>"
                + "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-qt5gi48tiy></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-qt5gi48tiy></line></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each tab's class is "rf-tab " plus "active" when it is current; clicking a tab may
        /// trigger that tab's first load.
        /// </summary>
        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-tabs");
            builder.AddAttribute(2, "role", "tablist");
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "rf-tab " + (ActiveTab == "return" ? "active" : ""));
            builder.AddAttribute(6, "role", "tab");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchReturnTab));
            builder.AddAttribute(8, CssScope);
            builder.AddMarkupContent(9, "医保退货");
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "rf-tab " + (ActiveTab == "reversal" ? "active" : ""));
            builder.AddAttribute(13, "role", "tab");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchReversalTab));
            builder.AddAttribute(15, CssScope);
            builder.AddMarkupContent(16, "医保冲正");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Toolbar, table and footer for settlement records; it shares the "rf-reversal" container
        /// class with the reversal tab.
        /// </summary>
        private void RenderReturnTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-reversal");
            builder.AddAttribute(2, CssScope);

            // 工具栏：日期范围 + 查询
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rf-toolbar");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "rf-date-group");
            builder.AddAttribute(8, CssScope);
            // The date inputs write straight to vRetStart and vRetEnd; no query runs until the
            // query button is pressed.
            RenderDateField(builder, "开始", vRetStart, value => vRetStart = value);
            builder.AddMarkupContent(9, " ");
            RenderDateField(builder, "结束", vRetEnd, value => vRetEnd = value);
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "pos-btn pos-btn-primary rf-query-btn");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReturnRecords));
            builder.AddAttribute(14, "disabled", RetLoading);
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, RetLoading ? "查询中…" : "查询");
            builder.CloseElement();

            builder.CloseElement();

            // 结算记录表
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "rf-table-wrap");
            builder.AddAttribute(19, CssScope);
            builder.OpenElement(20, "table");
            builder.AddAttribute(21, "class", "rf-table");
            builder.AddAttribute(22, CssScope);
            builder.AddMarkupContent(23,
                "<thead b-qt5gi48tiy><tr b-qt5gi48tiy>"
                + "<th b-qt5gi48tiy>时间</th><th b-qt5gi48tiy>姓名</th><th b-qt5gi48tiy>人员编号</th>"
                + "<th class=\"ta-r\" b-qt5gi48tiy>医疗费</th><th b-qt5gi48tiy>状态</th><th class=\"ta-c\" b-qt5gi48tiy>操作</th>"
                + "</tr></thead>");

            builder.OpenElement(24, "tbody");
            builder.AddAttribute(25, CssScope);
            // The loading placeholder takes precedence, so stale records are hidden during a
            // reload.
            if (RetLoading)
            {
                builder.AddMarkupContent(26, "<tr b-qt5gi48tiy><td colspan=\"6\" class=\"rf-empty\" b-qt5gi48tiy>查询中…</td></tr>");
            }
            else if (RetRecords.Count == 0)
            {
                builder.AddMarkupContent(27, "<tr b-qt5gi48tiy><td colspan=\"6\" class=\"rf-empty\" b-qt5gi48tiy>该时间范围内无医保结算记录</td></tr>");
            }
            else
            {
                foreach (var r in RetRecords)
                {
                    // Only a flag equal to 1 counts as refunded; any other value, including 0,
                    // renders as returnable with an active button.
                    var refunded = r.refd_setl_flag == 1;

                    builder.OpenElement(28, "tr");
                    builder.AddAttribute(29, CssScope);

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, CssScope);
                    builder.AddContent(32, r.setl_time);
                    builder.CloseElement();

                    builder.OpenElement(33, "td");
                    builder.AddAttribute(34, CssScope);
                    builder.AddContent(35, r.psn_name);
                    builder.CloseElement();

                    builder.OpenElement(36, "td");
                    builder.AddAttribute(37, "class", "rf-msgid");
                    builder.AddAttribute(38, "title", r.psn_no);
                    builder.AddAttribute(39, CssScope);
                    builder.AddContent(40, r.psn_no);
                    builder.CloseElement();

                    builder.OpenElement(41, "td");
                    builder.AddAttribute(42, "class", "ta-r");
                    builder.AddAttribute(43, CssScope);
                    builder.AddContent(44, Money(r.medfee_sumamt));
                    builder.CloseElement();

                    builder.OpenElement(45, "td");
                    builder.AddAttribute(46, CssScope);
                    if (refunded)
                        builder.AddMarkupContent(47, "<span class=\"rf-state rf-state-2\" b-qt5gi48tiy>已退</span>");
                    else
                        builder.AddMarkupContent(48, "<span class=\"rf-state rf-state-1\" b-qt5gi48tiy>可退</span>");
                    builder.CloseElement();

                    builder.OpenElement(49, "td");
                    builder.AddAttribute(50, "class", "ta-c");
                    builder.AddAttribute(51, CssScope);
                    if (refunded)
                    {
                        builder.AddMarkupContent(52, "<button class=\"rf-row-btn\" disabled b-qt5gi48tiy>已退</button>");
                    }
                    else
                    {
                        builder.OpenElement(53, "button");
                        builder.AddAttribute(54, "class", "rf-row-btn rf-row-btn-danger");
                        // Each foreach iteration has its own r, so each button's lambda opens the
                        // confirm dialog for its own row.
                        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReturnRowClick(r)));
                        builder.AddAttribute(56, CssScope);
                        builder.AddMarkupContent(57, "退货");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Counts the current list, which during a reload is still the previous result. For
            // example, 5 records with 2 flagged gives "共 5 条（可退 3 条 / 已退 2 条）".
            if (RetRecords.Count > 0)
            {
                var returned = RetRecords.Count(x => x.refd_setl_flag == 1);
                var returnable = RetRecords.Count - returned;
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "rf-rec-foot");
                builder.AddAttribute(60, CssScope);
                builder.AddContent(61, $"共 {RetRecords.Count} 条（可退 {returnable} 条 / 已退 {returned} 条）");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderDateField(RenderTreeBuilder builder, string label, DateTime value, Action<DateTime> setter)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-date");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, "<label b-qt5gi48tiy>" + label + "</label>");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "autocomplete", "off");
            builder.AddAttribute(6, "type", "date");
            builder.AddAttribute(7, "class", "rf-date-input");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Toolbar with the pending/all segment, the call-log table, and the editable reversal form
        /// whose fields feed OnReversalClick.
        /// </summary>
        private void RenderReversalTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-reversal");
            builder.AddAttribute(2, CssScope);

            // 工具栏：待冲正/全部 + 查询
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rf-toolbar");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "rf-seg");
            builder.AddAttribute(8, CssScope);

            builder.OpenElement(9, "button");
            // The highlight follows ShowAll, so it always shows which filter the last toggle
            // requested.
            builder.AddAttribute(10, "class", "rf-seg-btn " + (ShowAll ? "" : "active"));
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleShowAll(false)));
            builder.AddAttribute(12, CssScope);
            builder.AddMarkupContent(13, "待冲正");
            builder.CloseElement();

            builder.AddMarkupContent(14, " ");

            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "rf-seg-btn " + (ShowAll ? "active" : ""));
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleShowAll(true)));
            builder.AddAttribute(18, CssScope);
            builder.AddMarkupContent(19, "全部");
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(20, " ");

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "pos-btn pos-btn-primary rf-query-btn");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReversal));
            builder.AddAttribute(24, "disabled", Loading);
            builder.AddAttribute(25, CssScope);
            builder.AddContent(26, Loading ? "查询中…" : "查询");
            builder.CloseElement();

            builder.CloseElement();

            // 交易记录表
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "rf-table-wrap");
            builder.AddAttribute(29, CssScope);
            builder.OpenElement(30, "table");
            builder.AddAttribute(31, "class", "rf-table");
            builder.AddAttribute(32, CssScope);
            builder.AddMarkupContent(33,
                "<thead b-qt5gi48tiy><tr b-qt5gi48tiy>"
                + "<th b-qt5gi48tiy>人员编号</th><th b-qt5gi48tiy>交易编号</th><th b-qt5gi48tiy>发送报文ID</th>"
                + "<th class=\"ta-r\" b-qt5gi48tiy>金额</th><th b-qt5gi48tiy>时间</th><th b-qt5gi48tiy>状态</th>"
                + "</tr></thead>");

            builder.OpenElement(34, "tbody");
            builder.AddAttribute(35, CssScope);
            if (Loading)
            {
                builder.AddMarkupContent(36, "<tr b-qt5gi48tiy><td colspan=\"6\" class=\"rf-empty\" b-qt5gi48tiy>查询中…</td></tr>");
            }
            else if (ReversalRows.Count == 0)
            {
                builder.AddMarkupContent(37, "<tr b-qt5gi48tiy><td colspan=\"6\" class=\"rf-empty\" b-qt5gi48tiy>未查询到可冲正记录</td></tr>");
            }
            else
            {
                foreach (var r in ReversalRows)
                {
                    builder.OpenElement(38, "tr");
                    // Highlighting uses reference identity, so SelectedRow matches only the same
                    // instance, not an equal record from a later load.
                    builder.AddAttribute(39, "class", ReferenceEquals(SelectedRow, r) ? "selected" : "");
                    // Clicking anywhere on the row fills the form below via OnSelectRow.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectRow(r)));
                    builder.AddAttribute(41, CssScope);

                    builder.OpenElement(42, "td");
                    builder.AddAttribute(43, "title", r.PsnNo);
                    builder.AddAttribute(44, CssScope);
                    builder.AddContent(45, r.PsnNo);
                    builder.CloseElement();

                    builder.OpenElement(46, "td");
                    builder.AddAttribute(47, CssScope);
                    builder.AddContent(48, r.Oinfno);
                    builder.CloseElement();

                    builder.OpenElement(49, "td");
                    builder.AddAttribute(50, "class", "rf-msgid");
                    builder.AddAttribute(51, "title", r.Omsgid);
                    builder.AddAttribute(52, CssScope);
                    builder.AddContent(53, r.Omsgid);
                    builder.CloseElement();

                    builder.OpenElement(54, "td");
                    builder.AddAttribute(55, "class", "ta-r");
                    builder.AddAttribute(56, CssScope);
                    builder.AddContent(57, r.Pric);
                    builder.CloseElement();

                    builder.OpenElement(58, "td");
                    builder.AddAttribute(59, CssScope);
                    builder.AddContent(60, r.Time);
                    builder.CloseElement();

                    builder.OpenElement(61, "td");
                    builder.AddAttribute(62, CssScope);
                    builder.OpenElement(63, "span");
                    // The suffix follows the numeric state (0 for null), pairing with the
                    // "rf-state-1" and "rf-state-2" classes the return tab also uses.
                    builder.AddAttribute(64, "class", "rf-state rf-state-" + r.State.GetValueOrDefault());
                    builder.AddAttribute(65, CssScope);
                    builder.AddContent(66, StateText(r.State));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // 单据冲正表单
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "rf-form");
            builder.AddAttribute(69, CssScope);
            builder.AddMarkupContent(70, "<div class=\"rf-form-title\" b-qt5gi48tiy>单据冲正</div> ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "rf-form-grid");
            builder.AddAttribute(73, CssScope);
            // Each field writes back through its setter on change, and OnConfirmReversal sends
            // these values as edited.
            RenderTextField(builder, "人员编号", "psn_no", vPsnNo, value => vPsnNo = value);
            builder.AddMarkupContent(74, " ");
            RenderTextField(builder, "交易编号", "原信息编号 (2102)", vOinfno, value => vOinfno = value);
            builder.AddMarkupContent(75, " ");
            RenderTextField(builder, "发送报文ID", "原消息ID (omsgid)", vOmsgid, value => vOmsgid = value);
            builder.AddMarkupContent(76, " ");
            RenderTextField(builder, "参保区划", "insuplc_admdvs（可空）", vInsuplc, value => vInsuplc = value);
            builder.CloseElement();

            builder.AddMarkupContent(77, " ");

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "pos-btn pos-btn-danger pos-btn-lg rf-do-btn");
            // Disabled only while a reversal runs; field checks happen in OnReversalClick, not
            // here.
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReversalClick));
            builder.AddAttribute(81, "disabled", Reversing);
            builder.AddAttribute(82, CssScope);
            builder.AddContent(83, Reversing ? "冲正中…" : "冲 正");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// String version of the hand-written bind: the setter fires on "change", so the field
        /// updates when the input commits (blur or Enter), not on each keystroke. The label is
        /// inserted into markup without encoding, so only fixed literals should be passed.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, string label, string placeholder, string value, Action<string> setter)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-fi");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, "<label b-qt5gi48tiy>" + label + "</label>");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "autocomplete", "off");
            builder.AddAttribute(6, "class", "rf-input");
            builder.AddAttribute(7, "placeholder", placeholder);
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the message ID currently in the form; confirm is disabled while Reversing, and
        /// cancel relies on OnConfirmCancel's guard.
        /// </summary>
        private void RenderReversalConfirm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-confirm-overlay pos-animate-in");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rf-confirm-dialog pos-animate-scale");
            builder.AddAttribute(5, "role", "alertdialog");
            builder.AddAttribute(6, "aria-modal", "true");
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            builder.AddAttribute(8, CssScope);

            builder.AddMarkupContent(9,
                "<div class=\"rf-confirm-icon\" b-qt5gi48tiy>"
                + "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red, #e54848)\" stroke-width=\"2\" b-qt5gi48tiy>"
                + "<path d=\"M10.29 3.86 1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\" b-qt5gi48tiy></path>"
                + "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-qt5gi48tiy></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-qt5gi48tiy></line>"
                + "</svg></div> ");
            builder.AddMarkupContent(10, "<div class=\"rf-confirm-title\" b-qt5gi48tiy>确认执行医保冲正？</div> ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "rf-confirm-body");
            builder.AddAttribute(13, CssScope);
            builder.AddMarkupContent(14, " 将对原消息ID ");
            builder.OpenElement(15, "b");
            builder.AddAttribute(16, CssScope);
            // AddContent encodes its text, unlike the surrounding markup strings, so a typed
            // message ID cannot inject markup.
            builder.AddContent(17, vOmsgid);
            builder.CloseElement();
            builder.AddMarkupContent(18, " 执行交易冲正（2601）。<br b-qt5gi48tiy> ");
            builder.AddMarkupContent(19, "<span class=\"rf-confirm-warn\" b-qt5gi48tiy>此操作直接作用于医保中心，<b b-qt5gi48tiy>不可回滚</b>，请核实信息无误。</span>");
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "rf-confirm-actions");
            builder.AddAttribute(22, CssScope);

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "pos-btn pos-btn-ghost pos-btn-lg");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmCancel));
            builder.AddAttribute(26, CssScope);
            builder.AddMarkupContent(27, "取消");
            builder.CloseElement();

            builder.AddMarkupContent(28, " ");

            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "pos-btn pos-btn-danger pos-btn-lg");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmReversal));
            builder.AddAttribute(32, "disabled", Reversing);
            builder.AddAttribute(33, CssScope);
            builder.AddContent(34, Reversing ? "冲正中…" : "确认冲正");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the pending row's details through RenderInfoRow, with the amount passed through
        /// Money and a "¥" prefix; both buttons are disabled while Returning.
        /// </summary>
        private void RenderReturnConfirm(RenderTreeBuilder builder, YbBillLogEntity row)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-confirm-overlay pos-animate-in");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rf-confirm-dialog pos-animate-scale");
            builder.AddAttribute(5, "role", "alertdialog");
            builder.AddAttribute(6, "aria-modal", "true");
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            builder.AddAttribute(8, CssScope);

            builder.AddMarkupContent(9,
                "<div class=\"rf-confirm-icon\" b-qt5gi48tiy>"
                + "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red, #e54848)\" stroke-width=\"2\" b-qt5gi48tiy>"
                + "<path d=\"M3 12a9 9 0 1 0 9-9 9.75 9.75 0 0 0-6.74 2.74L3 8\" b-qt5gi48tiy></path><path d=\"M3 3v5h5\" b-qt5gi48tiy></path>"
                + "</svg></div> ");
            builder.AddMarkupContent(10, "<div class=\"rf-confirm-title\" b-qt5gi48tiy>确认医保整单退货？</div> ");

            // 单据信息
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "rf-confirm-info");
            builder.AddAttribute(13, CssScope);
            RenderInfoRow(builder, "姓名", "rf-ci-value", row.psn_name);
            RenderInfoRow(builder, "人员编号", "rf-ci-value", row.psn_no);
            RenderInfoRow(builder, "医疗费", "rf-ci-value rf-ci-amt", "¥" + Money(row.medfee_sumamt));
            RenderInfoRow(builder, "结算ID", "rf-ci-value rf-ci-mono", row.setl_id);
            RenderInfoRow(builder, "就诊号", "rf-ci-value rf-ci-mono", row.mdtrt_id);
            RenderInfoRow(builder, "结算时间", "rf-ci-value", row.setl_time);
            RenderInfoRow(builder, "销售单号", "rf-ci-value rf-ci-mono", row.SaleNo);
            builder.CloseElement();

            builder.AddMarkupContent(14,
                " <div class=\"rf-confirm-body\" b-qt5gi48tiy>"
                + " 将对该笔结算执行<b b-qt5gi48tiy>整单退货</b>：调用医保中心 <b b-qt5gi48tiy>2103 撤销结算</b> + 生成退货单 + 回退库存。<br b-qt5gi48tiy> "
                + "<span class=\"rf-confirm-warn\" b-qt5gi48tiy>医保协议只能整单撤销、<b b-qt5gi48tiy>不可回滚</b>，请核实信息无误。</span></div> ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "rf-confirm-actions");
            builder.AddAttribute(17, CssScope);

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "pos-btn pos-btn-ghost pos-btn-lg");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReturnConfirmCancel));
            builder.AddAttribute(21, "disabled", Returning);
            builder.AddAttribute(22, CssScope);
            builder.AddMarkupContent(23, "取消");
            builder.CloseElement();

            builder.AddMarkupContent(24, " ");

            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "pos-btn pos-btn-danger pos-btn-lg");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmReturn));
            builder.AddAttribute(28, "disabled", Returning);
            builder.AddAttribute(29, CssScope);
            builder.AddContent(30, Returning ? "退货中…" : "确认退货");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it reads only the parameters and the constant. The label goes into raw
        /// markup unencoded, while value goes through AddContent, which encodes text and renders
        /// null as nothing.
        /// </summary>
        private static void RenderInfoRow(RenderTreeBuilder builder, string label, string valueClass, object? value)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rf-confirm-info-row");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, "<span class=\"rf-ci-label\" b-qt5gi48tiy>" + label + "</span>");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", valueClass);
            builder.AddAttribute(6, CssScope);
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
