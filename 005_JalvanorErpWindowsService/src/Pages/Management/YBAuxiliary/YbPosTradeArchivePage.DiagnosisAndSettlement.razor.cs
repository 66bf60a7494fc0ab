/*
 * Part of a Blazor page that queries the medical insurance centre for one person's diagnosis
 * records and settlement records, and draws the diagnosis results as a BootstrapBlazor table built
 * in code. Both loaders follow the same path. They check the entered person, visit and settlement
 * numbers, raise a loading flag and re-render, then fill an SiInterfaceParameter and run the query
 * on a worker thread. They read para.Output, turn its untyped rows into typed lists through a JSON
 * round trip, and clear the flag in a finally block. In local mode, settlement rows from the
 * centre are merged with local card-swipe records by matching the settlement id against the record
 * number.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.Abstractions.SDK.Context;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Medical;
using Jalvanor.Erp.Windows.Service.Services.Medical.HeiLongJiang;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 医保管理 / 就诊及结算管理（实时调用医保）：选项 A 为地方 15203，并合并本地刷卡记录；选项 B 为标准 5203（须同时填就诊与结算编号，调用医保中心，不写本地刷卡表）。
/// </summary>
public partial class YbPosTradeArchivePage : ComponentBase
{

    private async Task LoadDiagnosis()
    {
        // Both the person number and the visit number are required; each failed check shows a
        // warning and returns before the loading flag is set, so the overlay never appears.
        if (string.IsNullOrWhiteSpace(vPersonalCode))
        {
            await Message.Warning("请输入人员编号");
            return;
        }

        if (string.IsNullOrWhiteSpace(vHospitalNumber))
        {
            await Message.Warning("请输入就诊编号");
            return;
        }

        // Re-rendering here makes the loading overlay in RenderDiagnosisTable visible before the
        // slow query starts.
        DiagnosisLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "5202";
            para.Input.sign_no = CurrentUser.SignNo;
            // The current pager's page index and size go to the centre, so only that page of rows
            // comes back.
            para.Query.page_num = DiagnosisPagerInfo.PageIndex;
            para.Query.page_size = DiagnosisPagerInfo.PageSize;
            para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
            para.Settlement.HospitalNumber = vHospitalNumber?.Trim() ?? string.Empty;

            // DiagnosisInfoQuery runs on a worker thread so the call to the insurance centre does
            // not block the render thread; results and errors come back through para.Output.
            await Task.Run(() => Si.DiagnosisInfoQuery(ref para));

            // A non-empty error text means the query failed; the early return still passes through
            // finally, which clears the loading flag.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }

            if (para.Output.listObject != null)
            {
                // Serializing and then deserializing converts whatever object type listObject
                // holds into typed diseinfo rows; a null result becomes an empty list so the table
                // shows its empty text.
                var json = JsonConvert.SerializeObject(para.Output.listObject);
                DiagnosisTableData = JsonConvert.DeserializeObject<List<diseinfo>>(json) ?? new List<diseinfo>();
            }
            else
            {
                DiagnosisTableData = new List<diseinfo>();
            }

            // The total count comes from the centre's record count, not from the number of rows on
            // this page.
            DiagnosisPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            DiagnosisLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Adds one TableColumn for a diseinfo string field. Field, FieldChanged and FieldExpression
    /// are passed together as the column's value binding. Align and Template are only added when
    /// given, so a call without them gets the column's defaults and shows the raw field text.
    /// </summary>
    private void AddDiagnosisColumn(
        RenderTreeBuilder rb,
        string text,
        int width,
        Alignment? align,
        string value,
        Action<string> setter,
        Expression<Func<string>> expression,
        RenderFragment<TableColumnContext<diseinfo, string>> template = null)
    {
        rb.OpenComponent<TableColumn<diseinfo, string>>(0);
        rb.AddAttribute(1, "Text", text);
        rb.AddAttribute(2, "Width", (int?)width);
        if (align.HasValue)
        {
            rb.AddAttribute(3, "Align", align.Value);
        }
        rb.AddAttribute(4, "Field", value);
        rb.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, setter));
        rb.AddAttribute(6, "FieldExpression", expression);
        if (template != null)
        {
            rb.AddAttribute(7, "Template", template);
        }
        rb.CloseComponent();
    }

    /// <summary>
    /// Builds the diagnosis table from DiagnosisTableData, with toolbar, search, buttons and
    /// built-in pagination turned off, plus a spinner overlay while DiagnosisLoading is true.
    /// </summary>
    private RenderFragment RenderDiagnosisTable() => builder =>
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<diseinfo>>(1000);

        builder.AddAttribute(1001, nameof(BootstrapBlazor.Components.Table<diseinfo>.Items),
            DiagnosisTableData);
        builder.AddAttribute(1002, nameof(BootstrapBlazor.Components.Table<diseinfo>.IsBordered), true);
        builder.AddAttribute(1003, nameof(BootstrapBlazor.Components.Table<diseinfo>.ShowEmpty), true);
        builder.AddAttribute(1004, nameof(BootstrapBlazor.Components.Table<diseinfo>.EmptyText), "未查询到相关数据");
        builder.AddAttribute(1005, nameof(BootstrapBlazor.Components.Table<diseinfo>.IsMultipleSelect), false);
        builder.AddAttribute(1006, nameof(BootstrapBlazor.Components.Table<diseinfo>.ShowToolbar), false);
        builder.AddAttribute(1007, nameof(BootstrapBlazor.Components.Table<diseinfo>.ShowSearch), false);
        builder.AddAttribute(1008, nameof(BootstrapBlazor.Components.Table<diseinfo>.ShowExtendButtons), false);
        builder.AddAttribute(1009, nameof(BootstrapBlazor.Components.Table<diseinfo>.ShowDefaultButtons), false);
        builder.AddAttribute(1010, nameof(BootstrapBlazor.Components.Table<diseinfo>.IsPagination), false);
        builder.AddAttribute(1011, nameof(BootstrapBlazor.Components.Table<diseinfo>.ClickToSelect), true);
        builder.AddAttribute(1012, nameof(BootstrapBlazor.Components.Table<diseinfo>.ScrollMode),
            BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(1013, nameof(BootstrapBlazor.Components.Table<diseinfo>.Height), 600);

        // The column fragment receives one row as context; every getter and setter lambda below
        // closes over that row.
        builder.AddAttribute(1014, nameof(BootstrapBlazor.Components.Table<diseinfo>.TableColumns),
            (RenderFragment<diseinfo>)(context => rb =>
            {
                AddDiagnosisColumn(rb, "序号", 60, Alignment.Center,
                    context.diag_info_id,
                    __value => context.diag_info_id = __value,
                    () => context.diag_info_id,
                    item => rb2 =>
                    {
                        // The row number continues across pages: the row's index on this page,
                        // plus one, plus the rows on earlier pages. With PageIndex 2, PageSize 20
                        // and index 0, it shows 1 + 20 = 21.
                        rb2.AddContent(0, DiagnosisTableData.IndexOf(item.Row) + 1 + (DiagnosisPagerInfo.PageIndex - 1) * DiagnosisPagerInfo.PageSize);
                    });
                rb.AddMarkupContent(1200, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断信息ID", 160, null,
                    context.diag_info_id,
                    __value => context.diag_info_id = __value,
                    () => context.diag_info_id);
                rb.AddMarkupContent(1201, "\r\n                ");
                AddDiagnosisColumn(rb, "就诊ID", 180, null,
                    context.mdtrt_id,
                    __value => context.mdtrt_id = __value,
                    () => context.mdtrt_id);
                rb.AddMarkupContent(1202, "\r\n                ");
                AddDiagnosisColumn(rb, "人员编号", 140, null,
                    context.psn_no,
                    __value => context.psn_no = __value,
                    () => context.psn_no);
                rb.AddMarkupContent(1203, "\r\n                ");
                AddDiagnosisColumn(rb, "出入院诊断类别", 140, null,
                    context.inout_diag_type,
                    __value => context.inout_diag_type = __value,
                    () => context.inout_diag_type);
                rb.AddMarkupContent(1204, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断类别", 100, null,
                    context.diag_type,
                    __value => context.diag_type = __value,
                    () => context.diag_type);
                rb.AddMarkupContent(1205, "\r\n                ");
                AddDiagnosisColumn(rb, "主诊断标志", 100, null,
                    context.maindiag_flag,
                    __value => context.maindiag_flag = __value,
                    () => context.maindiag_flag,
                    item => rb2 =>
                    {
                        // The main-diagnosis flag is shown through YesNoTag rather than as its raw
                        // value.
                        rb2.AddContent(0, YesNoTag(item.Row.maindiag_flag));
                    });
                rb.AddMarkupContent(1206, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断排序号", 120, null,
                    context.diag_srt_no,
                    __value => context.diag_srt_no = __value,
                    () => context.diag_srt_no);
                rb.AddMarkupContent(1207, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断代码", 140, null,
                    context.diag_code,
                    __value => context.diag_code = __value,
                    () => context.diag_code);
                rb.AddMarkupContent(1208, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断名称", 200, null,
                    context.diag_name,
                    __value => context.diag_name = __value,
                    () => context.diag_name);
                rb.AddMarkupContent(1209, "\r\n                ");
                AddDiagnosisColumn(rb, "入院病情", 120, null,
                    context.adm_cond,
                    __value => context.adm_cond = __value,
                    () => context.adm_cond);
                rb.AddMarkupContent(1210, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断科室", 140, null,
                    context.diag_dept,
                    __value => context.diag_dept = __value,
                    () => context.diag_dept);
                rb.AddMarkupContent(1211, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断医生编码", 140, null,
                    context.dise_dor_no,
                    __value => context.dise_dor_no = __value,
                    () => context.dise_dor_no);
                rb.AddMarkupContent(1212, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断医生姓名", 120, null,
                    context.dise_dor_name,
                    __value => context.dise_dor_name = __value,
                    () => context.dise_dor_name);
                rb.AddMarkupContent(1213, "\r\n                ");
                AddDiagnosisColumn(rb, "诊断时间", 160, null,
                    context.diag_time,
                    __value => context.diag_time = __value,
                    () => context.diag_time);
                rb.AddMarkupContent(1214, "\r\n                ");
                AddDiagnosisColumn(rb, "经办人姓名", 120, null,
                    context.opter_name,
                    __value => context.opter_name = __value,
                    () => context.opter_name);
                rb.AddMarkupContent(1215, "\r\n                ");
                AddDiagnosisColumn(rb, "经办时间", 160, null,
                    context.opt_time,
                    __value => context.opt_time = __value,
                    () => context.opt_time);
            }));

        builder.CloseComponent();

        // The overlay is added after the table as a sibling element, and only while loading.
        if (DiagnosisLoading)
        {
            builder.AddMarkupContent(1500, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    };

    /// <summary>
    /// Loads settlement rows in one of two modes chosen by SettleIsStandard. Each mode fills its
    /// own list and empties the other, so only the chosen mode's table has rows.
    /// </summary>
    private async Task LoadSettlement()
    {
        if (string.IsNullOrWhiteSpace(vPersonalCode))
        {
            await Message.Warning("请输入人员编号");
            return;
        }

        // Standard mode also needs the visit and settlement numbers; local mode needs only the
        // person number.
        if (SettleIsStandard)
        {
            if (string.IsNullOrWhiteSpace(vHospitalNumber))
            {
                await Message.Warning("请输入就诊编号");
                return;
            }
            if (string.IsNullOrWhiteSpace(vSettlementNumber))
            {
                await Message.Warning("请输入结算编号");
                return;
            }
        }

        SettleLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // This login check sits inside the try block, so its early return still resets
            // SettleLoading in finally.
            if (!CurrentUser.IsAuthenticated)
            {
                await Message.Warning("当前未登录，无法调用医保中心");
                return;
            }

            var para = new SiInterfaceParameter();
            // Standard mode uses 5203 and local mode uses 15203, as the page description states;
            // Billing.IsStandard carries the same choice.
            para.Input.infno = SettleIsStandard ? "5203" : "15203";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
            para.Settlement.HospitalNumber = vHospitalNumber?.Trim() ?? string.Empty;
            // The settlement number is sent only in standard mode; in local mode it is blanked
            // even if the field holds a value.
            para.Settlement.SettlementNumber = SettleIsStandard ? (vSettlementNumber?.Trim() ?? string.Empty) : string.Empty;
            para.Billing.IsStandard = SettleIsStandard;

            await Task.Run(() => Si.SettlementInfoQuery(ref para));

            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }

            if (SettleIsStandard)
            {
                // Standard results may arrive as a single object, a list, or both; the parser
                // collects them all.
                SettleStandardData = ParseSettlementRowsStandard(para.Output.Obj, para.Output.listObject);
                SettleHljData = new List<setlinfo_15203>();
            }
            else
            {
                SettleHljData = new List<setlinfo_15203>();
                if (para.Output.listObject != null)
                {
                    var json = JsonConvert.SerializeObject(para.Output.listObject);
                    SettleHljData = JsonConvert.DeserializeObject<List<setlinfo_15203>>(json) ?? new List<setlinfo_15203>();
                    // Rows from the centre start as not local; the merge below marks the ones that
                    // match a local record.
                    foreach (var clt in SettleHljData)
                        clt.IsLocal = false;
                }
                // A failure while merging local records only warns, so the centre rows already
                // loaded stay on screen.
                try
                {
                    var records = BillLogDal.ListByPsnNo(
                        vPersonalCode?.Trim() ?? string.Empty, null, null);

                    // GroupBy keeps the first record for each record number, so duplicate numbers
                    // cannot make ToDictionary throw. Records without a number are left out.
                    var localByMedicalRecordNumber = records
                        .Where(r => !string.IsNullOrEmpty(r.MedicalRecordNumber))
                        .GroupBy(r => r.MedicalRecordNumber)
                        .ToDictionary(g => g.Key, g => g.First());

                    // A centre row counts as local when its settlement id equals a local record's
                    // MedicalRecordNumber.
                    foreach (var clt in SettleHljData)
                    {
                        var setlId = ((setlinfo)clt).setl_id;
                        if (!string.IsNullOrEmpty(setlId) &&
                            localByMedicalRecordNumber.ContainsKey(setlId))
                        {
                            clt.IsLocal = true;
                        }
                    }

                    var centerSetlIds = new HashSet<string>(
                        SettleHljData.Where(c => !string.IsNullOrWhiteSpace(c.setl_id))
                            .Select(c => c.setl_id));

                    // Local records are appended when they have no record number or no centre row
                    // carries that number. Example: centre ids S1 and S2, local records S1, S3 and
                    // one blank. S1 is flagged on the centre row, while S3 and the blank record
                    // are mapped and added as extra rows.
                    var localRows = records
                        .Where(r => string.IsNullOrEmpty(r.MedicalRecordNumber)
                            || !centerSetlIds.Contains(r.MedicalRecordNumber))
                        .Select(HljSettlement15203Mapper.FromBillLogEntity)
                        .ToList();

                    // Appending happens after all flags are set, so the added local rows are never
                    // checked against the dictionary.
                    SettleHljData.AddRange(localRows);
                }
                catch (Exception ex)
                {
                    await Message.Warning("合并本地刷卡记录失败: " + ex.Message);
                }

                SettleStandardData = new List<setlinfo>();
            }
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            SettleLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Builds standard settlement rows from obj, treated as one row, followed by the items of list.
    /// Each part is converted through JSON, and rows that deserialize to null are skipped.
    /// </summary>
    private static List<setlinfo> ParseSettlementRowsStandard(object obj, object list)
    {
        var rows = new List<setlinfo>();
        try
        {
            if (obj != null)
            {
                var row = JsonConvert.DeserializeObject<setlinfo>(JsonConvert.SerializeObject(obj));
                if (row != null)
                    rows.Add(row);
            }
            if (list != null)
            {
                // A list that does not serialize to a JSON array yields null here and adds no
                // rows.
                var arr = JToken.Parse(JsonConvert.SerializeObject(list)) as JArray;
                if (arr != null)
                {
                    foreach (var jt in arr)
                    {
                        var row = jt.ToObject<setlinfo>();
                        if (row != null)
                            rows.Add(row);
                    }
                }
            }
        }
        catch
        {
        }
        // Any exception during parsing is caught above, so the method returns whatever rows it
        // collected before the failure, possibly none.
        return rows;
    }



}
