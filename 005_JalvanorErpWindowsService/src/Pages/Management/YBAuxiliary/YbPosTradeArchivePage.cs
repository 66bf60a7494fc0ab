/*
 * Renders, in code rather than Razor markup, a bordered BootstrapBlazor table of mdtrtinfo visit
 * records with virtual scrolling, one text column per record field and an optional loading
 * overlay. RenderVisitTable builds the table from VisitTableData, and its column fragment calls
 * AddVisitColumn once per field. Each call emits a TableColumn bound through the current value, a
 * setter callback and a property expression. VisitTableData, VisitPagerInfo, VisitLoading and
 * YesNoTag live in the other part of this partial class. Warning 1591 (missing XML doc) is
 * suppressed until the matching restore at the end.
 */
#pragma warning disable 1591

using System;
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPosTradeArchivePage : ComponentBase
    {

        /// <summary>
        /// The returned fragment runs on every render, so any change to VisitTableData or
        /// VisitLoading shows up the next time the component re-renders.
        /// </summary>
        private RenderFragment RenderVisitTable() => builder =>
        {
            // Sequence numbers 0 to 15 are literal constants that Blazor uses to diff render
            // trees, so each must stay unique and unchanged within this fragment.
            builder.OpenComponent<Table<mdtrtinfo>>(0);
            builder.AddAttribute(1, "Items", VisitTableData);
            builder.AddAttribute(2, "IsBordered", true);
            builder.AddAttribute(3, "ShowEmpty", true);
            builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(5, "IsMultipleSelect", false);
            builder.AddAttribute(6, "ShowToolbar", false);
            builder.AddAttribute(7, "ShowSearch", false);
            builder.AddAttribute(8, "ShowExtendButtons", false);
            builder.AddAttribute(9, "ShowDefaultButtons", false);
            // Pagination is off and rows scroll virtually inside a fixed 600-pixel-high table
            // area.
            builder.AddAttribute(10, "IsPagination", false);
            builder.AddAttribute(11, "ClickToSelect", true);
            builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(13, "Height", (int?)600);
            builder.AddAttribute(14, "TableColumns", (RenderFragment<mdtrtinfo>)(context => columns =>
            {
                // The row number is IndexOf + 1 + (PageIndex - 1) * PageSize, so the third row
                // (index 2) with PageIndex 2 and PageSize 20 shows 2 + 1 + 20 = 23. IndexOf scans
                // the list for every cell and yields -1 for a row it cannot find, which gives just
                // the page offset. The column still binds mdtrt_id only because AddVisitColumn
                // requires a field.
                AddVisitColumn(columns, "序号", 60, context.mdtrt_id, v => context.mdtrt_id = v, () => context.mdtrt_id,
                    item => cell => cell.AddContent(0, VisitTableData.IndexOf(item.Row) + 1 + (VisitPagerInfo.PageIndex - 1) * VisitPagerInfo.PageSize),
                    Alignment.Center);
                AddVisitColumn(columns, "就诊ID", 180, context.mdtrt_id, v => context.mdtrt_id = v, () => context.mdtrt_id);
                AddVisitColumn(columns, "人员编号", 140, context.psn_no, v => context.psn_no = v, () => context.psn_no);
                AddVisitColumn(columns, "人员姓名", 120, context.psn_name, v => context.psn_name = v, () => context.psn_name);
                AddVisitColumn(columns, "性别", 80, context.gend, v => context.gend = v, () => context.gend);
                AddVisitColumn(columns, "年龄", 80, context.age, v => context.age = v, () => context.age);
                AddVisitColumn(columns, "险种类型", 120, context.insutype, v => context.insutype = v, () => context.insutype);
                AddVisitColumn(columns, "人员类别", 120, context.psn_type, v => context.psn_type = v, () => context.psn_type);
                AddVisitColumn(columns, "医疗类别", 120, context.med_type, v => context.med_type = v, () => context.med_type);
                AddVisitColumn(columns, "就诊凭证类型", 140, context.mdtrt_cert_type, v => context.mdtrt_cert_type = v, () => context.mdtrt_cert_type);
                AddVisitColumn(columns, "开始时间", 160, context.begntime, v => context.begntime = v, () => context.begntime);
                AddVisitColumn(columns, "结束时间", 160, context.endtime, v => context.endtime = v, () => context.endtime);
                AddVisitColumn(columns, "住院/门诊号", 160, context.ipt_otp_no, v => context.ipt_otp_no = v, () => context.ipt_otp_no);
                AddVisitColumn(columns, "病历号", 140, context.medrcdno, v => context.medrcdno = v, () => context.medrcdno);
                AddVisitColumn(columns, "主治医生编码", 140, context.atddr_no, v => context.atddr_no = v, () => context.atddr_no);
                AddVisitColumn(columns, "主诊医师姓名", 120, context.chfpdr_name, v => context.chfpdr_name = v, () => context.chfpdr_name);
                AddVisitColumn(columns, "入院科室编码", 140, context.adm_dept_codg, v => context.adm_dept_codg = v, () => context.adm_dept_codg);
                AddVisitColumn(columns, "入院科室名称", 160, context.adm_dept_name, v => context.adm_dept_name = v, () => context.adm_dept_name);
                AddVisitColumn(columns, "出院主诊断代码", 160, context.dscg_maindiag_code, v => context.dscg_maindiag_code = v, () => context.dscg_maindiag_code);
                AddVisitColumn(columns, "出院主诊断名称", 180, context.dscg_maindiag_name, v => context.dscg_maindiag_name = v, () => context.dscg_maindiag_name);
                AddVisitColumn(columns, "在院状态", 100, context.inhosp_stas, v => context.inhosp_stas = v, () => context.inhosp_stas);
                AddVisitColumn(columns, "住院天数", 100, context.ipt_days, v => context.ipt_days = v, () => context.ipt_days);
                // The flag columns show YesNoTag's rendering of the stored string in place of the
                // raw value.
                AddVisitColumn(columns, "医疗救助对象", 120, context.maf_psn_flag, v => context.maf_psn_flag = v, () => context.maf_psn_flag,
                    item => cell => cell.AddContent(0, YesNoTag(item.Row.maf_psn_flag)));
                AddVisitColumn(columns, "公务员标志", 120, context.cvlserv_flag, v => context.cvlserv_flag = v, () => context.cvlserv_flag,
                    item => cell => cell.AddContent(0, YesNoTag(item.Row.cvlserv_flag)));
                AddVisitColumn(columns, "灵活就业标志", 120, context.flxempe_flag, v => context.flxempe_flag = v, () => context.flxempe_flag,
                    item => cell => cell.AddContent(0, YesNoTag(item.Row.flxempe_flag)));
                AddVisitColumn(columns, "新生儿标志", 120, context.nwb_flag, v => context.nwb_flag = v, () => context.nwb_flag,
                    item => cell => cell.AddContent(0, YesNoTag(item.Row.nwb_flag)));
                AddVisitColumn(columns, "经办人", 120, context.opter_name, v => context.opter_name = v, () => context.opter_name);
                AddVisitColumn(columns, "经办时间", 160, context.opt_time, v => context.opt_time = v, () => context.opt_time);
                AddVisitColumn(columns, "备注", 200, context.memo, v => context.memo = v, () => context.memo);
            }));
            builder.CloseComponent();
            // The overlay is added after the table closes, so it is a sibling element rather than
            // table content, and it appears only while VisitLoading is true.
            if (VisitLoading)
            {
                builder.AddMarkupContent(15, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        };

        /// <summary>
        /// The value, setValue and valueExpression arguments must all refer to the same string
        /// property. Every bound property is string-typed, because each setter is an
        /// Action&lt;string&gt;.
        /// </summary>
        private void AddVisitColumn(RenderTreeBuilder builder, string text, int width, string value, Action<string> setValue,
            Expression<Func<string>> valueExpression,
            RenderFragment<TableColumnContext<mdtrtinfo, string>> template = null,
            Alignment? align = null)
        {
            builder.OpenComponent<TableColumn<mdtrtinfo, string>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // Align is set only when a value is given, so other columns keep the table's default
            // alignment; the skipped sequence number is harmless.
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", value);
            // Creating the callback with this as receiver makes the page re-render after an edit
            // pushes the new value back into the row.
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(6, "FieldExpression", valueExpression);
            // When a template is given it replaces the default text display of the bound field,
            // while the binding stays in place.
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
        }
    }
}

#pragma warning restore 1591
