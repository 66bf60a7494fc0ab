/*
 * Drives a three-tab Blazor page for the insurance trace-code batch report: listing local stock
 * batches, filing chosen ones, querying what the platform holds, and withdrawing filed reports.
 * Report rows come from two local DALs. Filing sends them through Si.MonCodeReport (infno 4301)
 * and, on success, writes one ledger row per batch through MonCodeDal. The withdraw tab lists that
 * ledger, sends chosen rows through MonCodeReportQuit (4302), then deletes them locally. Every
 * platform call needs a non-blank CurrentUser.SignNo, runs on a worker thread, passes
 * SiInterfaceParameter by ref and reads Output.Error back as the failure signal.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPage4301 : ComponentBase
    {
        #region === 依赖注入 ===
        [Inject] private YbMonCodeDal MonCodeDal { get; set; }
        [Inject] private GoodsBatchDal GoodsBatchDal { get; set; }
        [Inject] private GoodsBaseinfoYibaoDal YibaoDal { get; set; }
        [Inject] private IMedicalSiService Si { get; set; }
        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        #endregion

        #region === 页签 ===
        private string ActiveTab = "report";
        #endregion

        #region === 数据 ===
        // 报告上报
        private List<BatchReportItem> ReportTableData = new();
        /// <summary>
        /// Rows OnSubmitReportClick turns into the filed batches; an empty list stops filing with a
        /// warning before the sign-in check.
        /// </summary>
        private List<BatchReportItem> ReportSelectedRows = new();
        /// <summary>
        /// Set to this month's start and today's end on init; copied into TimeRange only when
        /// non-null, so a cleared picker leaves TimeRange's own default.
        /// </summary>
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        /// <summary>
        /// Shared by filing and withdrawal, so both show as busy while either call runs.
        /// </summary>
        private bool Submitting;
        private bool ReportLoading;

        // 报告查询
        private DateTime? vQueryStartDate = DateInitService.GetMonthStart();
        private DateTime? vQueryEndDate = DateInitService.GetTodayEnd();
        /// <summary>
        /// Sent as hilist_code; an empty value is passed through as an empty string.
        /// </summary>
        private string vQueryMedListCodg = "";
        private List<QueryResultItem> QueryTableData = new();
        private bool QueryLoading;

        // 已申报撤回
        private List<YbMonCodeDal.WithdrawRow> WithdrawTableData = new();
        private List<YbMonCodeDal.WithdrawRow> WithdrawSelectedRows = new();
        private bool WithdrawLoading;

        /// <summary>
        /// One displayed local batch. IsMonCode holds bool.ToString() text ("True"/"False"), and
        /// filing turns it back into a bool by comparing with "True".
        /// </summary>
        private class BatchReportItem
        {
            public string MedListCodg { get; set; } = "";
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public string BatchNo { get; set; } = "";
            public string Style { get; set; } = "";
            public string Factory { get; set; } = "";
            public string Unit { get; set; } = "";
            public string IsMonCode { get; set; } = "";
            public int StkQty { get; set; }
            public bool IsImport { get; set; }
        }

        /// <summary>
        /// Target of the query result mapping: the JsonProperty names must match the keys in
        /// Output.listObject, and every field, qty included, is kept as a string.
        /// </summary>
        private class QueryResultItem
        {
            [JsonProperty("trac_appy_evt_id")]
            public string TracAppyEvtId { get; set; } = "";
            [JsonProperty("med_list_codg")]
            public string MedListCodg { get; set; } = "";
            [JsonProperty("trac_code")]
            public string TracCode { get; set; } = "";
            [JsonProperty("batch_no")]
            public string BatchNo { get; set; } = "";
            [JsonProperty("qty")]
            public string Qty { get; set; } = "";
            [JsonProperty("status")]
            public string Status { get; set; } = "";
        }
        #endregion

        #region === 生命周期 ===
        /// <summary>
        /// Only the withdraw list loads on open; the report table stays empty until its query is
        /// clicked.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vEndDate = DateInitService.GetTodayEnd();
            vStartDate = DateInitService.GetMonthStart();

            // 初始化加载
            await OnWithdrawQueryClick();
        }
        #endregion

        #region === 事件处理 ===

        /// <summary>
        /// 报告查询（本地库存批次）
        /// </summary>
        private async Task OnReportQueryClick()
        {
            // The flag is set and a render forced before the DAL work, so the loading state shows
            // while the batch lists load.
            ReportLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // The local batches with stock (whole packs), each with its goods' insurance code, spec, maker and
                // unit; a goods item with a trace-code identifier (DICode) counts as trace-coded. The insurance code is
                // the goods' insurance row (GoodsBaseinfoYibaoDal, where the goods page keeps it), else the goods' own;
                // batches without one (self-pay) are not listed, as 上报 would send them with an empty med_list_codg.
                var batches = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = CurrentUser.TenantId }).Values);
                // A lookup tolerates several insurance rows for one goods code; the first one
                // wins. Example: goods A with an insurance row "X" gets "X"; goods B with no row
                // and a null batch code gets "" and is dropped. IsImport is true only when
                // IsImportedDrug is exactly true, so null counts as false.
                var ybCodes = (await Task.Run(() => YibaoDal.GetList(new BaseGetParam { TenantId = CurrentUser.TenantId }).Values)).ToLookup(y => y.GoodCode, y => y.MedicalInsuranceCode);
                ReportTableData = batches.Select(b => new BatchReportItem
                {
                    MedListCodg = (ybCodes.Contains(b.GoodCode) ? ybCodes[b.GoodCode].First() : b.MedicalInsuranceCode) ?? "", GoodCode = b.GoodCode ?? "", GoodName = b.GoodName ?? "", BatchNo = b.BatchNo ?? "",
                    Style = b.Spec ?? "", Factory = b.Factory ?? "", Unit = b.Unit ?? "", IsMonCode = (!string.IsNullOrEmpty(b.DICode)).ToString(),
                    StkQty = b.StockQuantity, IsImport = b.IsImportedDrug == true
                }).Where(r => r.MedListCodg != "").ToList();
            }
            catch (Exception ex)
            {
                // On failure ReportTableData keeps its previous rows.
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // In finally, so the loading flag clears on both success and exception.
                ReportLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 报告上报（4301接口）
        /// </summary>
        private async Task OnSubmitReportClick()
        {
            if (ReportSelectedRows == null || ReportSelectedRows.Count == 0)
            {
                await Message.Warning("请选择要上报的批次");
                return;
            }
            // Checked after the selection, so an empty selection warns first even when not signed
            // in.
            if (string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                await Message.Warning("请先去签到！");
                return;
            }

            Submitting = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var para = new SiInterfaceParameter();
                para.Input.infno = "4301";
                para.Input.sign_no = CurrentUser.SignNo;
                // The selected batches are what the report (S3801) sends.
                para.ListBatch = ReportSelectedRows.Select(r => new YbBatchReportDto
                {
                    MedicalInsuranceCode = r.MedListCodg, GoodCode = r.GoodCode, GoodName = r.GoodName, BatchNo = r.BatchNo, Style = r.Style,
                    Factory = r.Factory, Unit = r.Unit, IsMonCode = r.IsMonCode == "True", StkQty = r.StkQty, IsImport = r.IsImport
                }).ToList();

                // Same rule as the query dates: a null picker leaves TimeRange untouched.
                if (vStartDate.HasValue)
                    para.TimeRange.StartTime = vStartDate.Value;
                if (vEndDate.HasValue)
                    para.TimeRange.EndTime = vEndDate.Value;

                // para is passed by ref, so Output, Obj, ListBatch and the dates are read from
                // whatever instance the call leaves in it.
                await Task.Run(() => { Si.MonCodeReport(ref para); });

                // A non-empty error stops here: no ledger rows are written and the withdraw list
                // is not reloaded.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("上报失败: " + para.Output.Error);
                    return;
                }

                await Message.Success("申报成功！");
                // One report row per filed batch: the batch number as S3801 sent it (Post_S3801 keeps it on the
                // item), the period, and the event id the platform answered, which the withdrawal (S3802) names.
                var evtId = (para.Obj as DtoOutput_S3801)?.trac_appy_evt_id;
                // Period dates are formatted yyyy-MM-dd and ReportTime is local time to the
                // second. One GUID is created per batch, and these ids are later what
                // DeleteReports removes.
                await Task.Run(() => MonCodeDal.InsertReports(para.ListBatch.Select(b => new YbMoncodeReportEntity
                {
                    Id = Guid.NewGuid().ToString(), trac_appy_evt_id = evtId, med_list_codg = b.MedicalInsuranceCode, GoodCode = b.GoodCode, BatchNo = b.BatchNo,
                    begntime = para.StartTime.ToString("yyyy-MM-dd"), endtime = para.EndTime.ToString("yyyy-MM-dd"), ReportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                }).ToList()));
                // Reloads the ledger so the new rows can be withdrawn; ReportSelectedRows is left
                // as it was.
                await OnWithdrawQueryClick();
            }
            catch (Exception ex)
            {
                // Also reached when the local insert or reload throws after the success message
                // has been shown.
                await Message.Error("上报失败: " + ex.Message);
            }
            finally
            {
                Submitting = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 报告查询（4303接口）
        /// </summary>
        private async Task OnApiQueryClick()
        {
            // No row selection is needed for a query, only sign-in.
            if (string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                await Message.Warning("请先去签到！");
                return;
            }

            QueryLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var para = new SiInterfaceParameter();
                para.Input.infno = "4303";
                para.Input.sign_no = CurrentUser.SignNo;

                if (vQueryStartDate.HasValue)
                    para.TimeRange.StartTime = vQueryStartDate.Value;
                if (vQueryEndDate.HasValue)
                    para.TimeRange.EndTime = vQueryEndDate.Value;

                para.Query.hilist_code = vQueryMedListCodg ?? string.Empty;

                await Task.Run(() => { Si.MonCodeReportQuery(ref para); });

                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("查询失败: " + para.Output.Error);
                    return;
                }

                // The runtime type of listObject is not known here, so a JSON round trip maps it
                // onto QueryResultItem by property name; keys with no matching property are
                // ignored.
                if (para.Output.listObject != null)
                {
                    var json = JsonConvert.SerializeObject(para.Output.listObject);
                    QueryTableData = JsonConvert.DeserializeObject<List<QueryResultItem>>(json) ?? new List<QueryResultItem>();
                }
                else
                {
                    // Clears the previous results so an empty answer does not leave stale rows.
                    QueryTableData = new List<QueryResultItem>();
                }

                if (QueryTableData.Count == 0)
                {
                    await Message.Info("没有查询到数据");
                }
            }
            catch (Exception ex)
            {
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                QueryLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 加载已申报撤回列表（本地记录）
        /// </summary>
        private async Task OnWithdrawQueryClick()
        {
            WithdrawLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // On exception WithdrawTableData keeps its previous contents.
                WithdrawTableData = await Task.Run(() =>
                {
                    return MonCodeDal.ListWithdrawables();
                });
            }
            catch (Exception ex)
            {
                await Message.Error("加载已申报记录失败: " + ex.Message);
            }
            finally
            {
                WithdrawLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// 申报退出（4302接口）
        /// </summary>
        private async Task OnWithdrawClick()
        {
            // Selection is checked before sign-in, as in filing.
            if (WithdrawSelectedRows == null || WithdrawSelectedRows.Count == 0)
            {
                await Message.Warning("请选择要撤回的记录");
                return;
            }
            if (string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                await Message.Warning("请先去签到！");
                return;
            }

            Submitting = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var para = new SiInterfaceParameter();
                para.Input.infno = "4302";
                para.Input.sign_no = CurrentUser.SignNo;
                // 4302 使用 end_time 作为筛选条件
                para.TimeRange.EndTime = DateTime.Today;
                // The selected report rows are what S3802 withdraws (their code, batch number and event id as filed).
                para.ListYbMonCodeReport = WithdrawSelectedRows.Select(r => new YbMoncodeReportDto
                {
                    Id = r.Id, trac_appy_evt_id = r.TracAppyEvtId, med_list_codg = r.MedListCodg, GoodCode = r.GoodCode, BatchNo = r.BatchNo
                }).ToList();

                // As with filing, para is read back after the call for Output.Error.
                await Task.Run(() => { Si.MonCodeReportQuit(ref para); });

                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("撤回失败: " + para.Output.Error);
                    return;
                }

                await Message.Success("申报退出成功！");
                // The withdrawn rows leave the ledger, and the list is reloaded so it shows the records that
                // remain.
                var withdrawn = WithdrawSelectedRows.Select(r => r.Id).ToList();
                // The ids are captured before the selection is cleared; only rows whose remote
                // withdrawal returned no error are deleted.
                await Task.Run(() => MonCodeDal.DeleteReports(withdrawn));
                // Cleared so the deleted rows cannot be sent again by a second click.
                WithdrawSelectedRows = new();
                await OnWithdrawQueryClick();
            }
            catch (Exception ex)
            {
                await Message.Error("撤回失败: " + ex.Message);
            }
            finally
            {
                Submitting = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        #endregion
    }
}
