/*
 * Renders a virtualized cost-detail table of DtoResult_5204 rows from CostTableData, and loads
 * chronic-disease drug records by calling Si.PsnDiseMedicalRecordsquery with interface "5205".
 * RenderCostDetailTable sets up the table, and AddCostColumn adds each column, binding it to one
 * property of the row with a value, setter and expression, plus an optional cell template.
 * LoadChronicDrug checks the person code and shows a loading state. It then runs the query off the
 * UI thread, converts the untyped result into feedetail rows and records the total count for the
 * pager.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Windows.Service;
using Jalvanor.Erp.Windows.Service.Services;
using FreeSql;
using FreeSql.Internal.CommonProvider;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Medical.Abstractions;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Jalvanor.Erp.Blls;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPosTradeArchivePage
    {
        #region 费用明细查询状态

        #region 费用明细查询表格

        /// <summary>
        /// 费用明细查询表格渲染片段
        /// </summary>
        private RenderFragment RenderCostDetailTable()
        {
            // Returns a delegate rather than markup, so the table is rebuilt from the current
            // CostTableData and CostLoading each time the fragment is rendered.
            return builder =>
            {
                builder.OpenComponent<Table<DtoResult_5204>>(0);
                builder.AddAttribute(1, "Items", (IEnumerable<DtoResult_5204>)CostTableData);
                builder.AddAttribute(2, "IsBordered", true);
                builder.AddAttribute(3, "ShowEmpty", true);
                builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
                builder.AddAttribute(5, "IsMultipleSelect", false);
                builder.AddAttribute(6, "ShowToolbar", false);
                builder.AddAttribute(7, "ShowSearch", false);
                builder.AddAttribute(8, "ShowExtendButtons", false);
                builder.AddAttribute(9, "ShowDefaultButtons", false);
                builder.AddAttribute(10, "IsPagination", false);
                builder.AddAttribute(11, "ClickToSelect", true);
                // Pagination is turned off, and rows scroll virtually inside a fixed height of
                // 600.
                builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
                builder.AddAttribute(13, "Height", (int?)600);
                // Blazor calls the TableColumns fragment with a row model as context. Each
                // column's value, setter and expression point at that model's property.
                builder.AddAttribute(14, "TableColumns", (RenderFragment<DtoResult_5204>)(context => columns =>
                {
                    // The serial column borrows feedetl_sn only as its bound field. Its template
                    // shows a number computed from the row's index in CostTableData plus the
                    // offset of earlier pages. For example, PageIndex 3, PageSize 20 and list
                    // index 4 give 4 + 1 + 40 = 45.
                    AddCostColumn(columns, "序号", 60, Alignment.Center,
                        context.feedetl_sn, v => context.feedetl_sn = v, () => context.feedetl_sn,
                        item => content => content.AddContent(0, CostTableData.IndexOf(item.Row) + 1 + (CostPagerInfo.PageIndex - 1) * CostPagerInfo.PageSize));
                    AddCostColumn(columns, "就诊ID", 160, null,
                        context.mdtrt_id, v => context.mdtrt_id = v, () => context.mdtrt_id);
                    AddCostColumn(columns, "结算ID", 160, null,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id);
                    AddCostColumn(columns, "费用明细流水号", 160, null,
                        context.feedetl_sn, v => context.feedetl_sn = v, () => context.feedetl_sn);
                    AddCostColumn(columns, "处方医嘱号", 140, null,
                        context.rx_drord_no, v => context.rx_drord_no = v, () => context.rx_drord_no);
                    AddCostColumn(columns, "医疗类别", 100, null,
                        context.med_type, v => context.med_type = v, () => context.med_type);
                    AddCostColumn(columns, "费用发生时间", 160, null,
                        context.fee_ocur_time, v => context.fee_ocur_time = v, () => context.fee_ocur_time);
                    AddCostColumn(columns, "数量", 80, Alignment.Right,
                        context.cnt, v => context.cnt = v, () => context.cnt);
                    AddCostColumn(columns, "单价", 100, Alignment.Right,
                        context.pric, v => context.pric = v, () => context.pric);
                    // The amount columns replace the raw decimal display with FormatAmount's text
                    // through a template.
                    AddCostColumn(columns, "明细金额", 120, Alignment.Right,
                        context.det_item_fee_sumamt, v => context.det_item_fee_sumamt = v, () => context.det_item_fee_sumamt,
                        item => content => content.AddContent(0, FormatAmount(item.Row.det_item_fee_sumamt)));
                    AddCostColumn(columns, "超限价金额", 120, Alignment.Right,
                        context.overlmt_amt, v => context.overlmt_amt = v, () => context.overlmt_amt,
                        item => content => content.AddContent(0, FormatAmount(item.Row.overlmt_amt)));
                    AddCostColumn(columns, "先行自付金额", 130, Alignment.Right,
                        context.preselfpay_amt, v => context.preselfpay_amt = v, () => context.preselfpay_amt,
                        item => content => content.AddContent(0, FormatAmount(item.Row.preselfpay_amt)));
                    AddCostColumn(columns, "收费项目等级", 120, null,
                        context.chrgitm_lv, v => context.chrgitm_lv = v, () => context.chrgitm_lv);
                    AddCostColumn(columns, "医保目录编码", 140, null,
                        context.hilist_code, v => context.hilist_code = v, () => context.hilist_code);
                    AddCostColumn(columns, "医保目录名称", 180, null,
                        context.hilist_name, v => context.hilist_name = v, () => context.hilist_name);
                    AddCostColumn(columns, "商品名称", 180, null,
                        context.prodname, v => context.prodname = v, () => context.prodname);
                    AddCostColumn(columns, "规格", 120, null,
                        context.spec, v => context.spec = v, () => context.spec);
                    AddCostColumn(columns, "开单医生", 120, null,
                        context.bilg_dr_name, v => context.bilg_dr_name = v, () => context.bilg_dr_name);
                    // The flag columns show the tag built by YesNoTag instead of the raw flag
                    // value.
                    AddCostColumn(columns, "限制使用", 100, null,
                        context.lmt_used_flag, v => context.lmt_used_flag = v, () => context.lmt_used_flag,
                        item => content => content.AddContent(0, YesNoTag(item.Row.lmt_used_flag)));
                    AddCostColumn(columns, "基本药物", 100, null,
                        context.bas_medn_flag, v => context.bas_medn_flag = v, () => context.bas_medn_flag,
                        item => content => content.AddContent(0, YesNoTag(item.Row.bas_medn_flag)));
                    AddCostColumn(columns, "谈判药品", 100, null,
                        context.hi_nego_drug_flag, v => context.hi_nego_drug_flag = v, () => context.hi_nego_drug_flag,
                        item => content => content.AddContent(0, YesNoTag(item.Row.hi_nego_drug_flag)));
                    AddCostColumn(columns, "儿童用药", 100, null,
                        context.chld_medc_flag, v => context.chld_medc_flag = v, () => context.chld_medc_flag,
                        item => content => content.AddContent(0, YesNoTag(item.Row.chld_medc_flag)));
                    AddCostColumn(columns, "经办人", 120, null,
                        context.opter_name, v => context.opter_name = v, () => context.opter_name);
                    AddCostColumn(columns, "经办时间", 160, null,
                        context.opt_time, v => context.opt_time = v, () => context.opt_time);
                }));
                builder.CloseComponent();

                // The overlay is a sibling emitted after the table is closed, so it only appears
                // while CostLoading is true during a render.
                if (CostLoading)
                {
                    builder.AddMarkupContent(15, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
                }
            };
        }

        /// <summary>
        /// 添加费用明细表格列
        /// </summary>
        private void AddCostColumn<TType>(RenderTreeBuilder builder, string text, int width, Alignment? align,
            TType value, Action<TType> setter, Expression<Func<TType>> expression,
            RenderFragment<TableColumnContext<DtoResult_5204, TType>>? template = null)
        {
            // Each attribute keeps a fixed sequence number. Because of that, the optional
            // attributes 3 and 7 can be skipped without shifting the others.
            builder.OpenComponent<TableColumn<DtoResult_5204, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // With a null alignment the Align attribute is omitted, and the column keeps the
            // component's default alignment.
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            // Field, FieldChanged and FieldExpression are set together as a binding triple, and
            // the column reads which member it shows from the expression.
            builder.AddAttribute(4, "Field", value);
            // Creating the callback with this as receiver means that invoking it also re-renders
            // this page.
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, setter));
            builder.AddAttribute(6, "FieldExpression", expression);
            if (template != null)
            {
                // Without a template the cell shows the bound field value as is.
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
        }

        #endregion

        #endregion

        #region 特慢病人员用药查询状态

        /// <summary>
        /// Queries one person's chronic-disease drug records for the page set in ChronicPagerInfo.
        /// The results go into ChronicTableData and the total count into ChronicPagerInfo.
        /// </summary>
        private async Task LoadChronicDrug()
        {
            // A null, empty or whitespace code only gives a warning. The loading flag is never set
            // and no query is made.
            if (string.IsNullOrWhiteSpace(vPersonalCode))
            {
                await Message.Warning("人员编号不能为空");
                return;
            }

            // The flag is set and a render is forced before the slow call, so the loading state
            // shows at once. InvokeAsync runs StateHasChanged on the renderer's context.
            ChronicLoading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                var para = new SiInterfaceParameter();
                para.Input.infno = "5205";
                para.Input.sign_no = CurrentUser.SignNo;

                // The caller must set PageIndex and PageSize before calling, because this method
                // only reads them.
                para.Query.page_num = ChronicPagerInfo.PageIndex;
                para.Query.page_size = ChronicPagerInfo.PageSize;

                para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;

                // Only a start time is sent, cut to midnight of the chosen day. When it is not
                // set, the TimeRange start is left as it was.
                if (vChronicStartTime.HasValue)
                {
                    para.TimeRange.StartTime = vChronicStartTime.Value.Date;
                }

                // The synchronous SDK call runs on a worker thread. The lambda captures para, so
                // the fields the call writes through ref are visible here after the await.
                await Task.Run(() => Si.PsnDiseMedicalRecordsquery(ref para));

                // On a reported error the method returns early, leaving ChronicTableData and
                // TotalCount unchanged. The finally block still clears the loading flag.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("查询失败: " + para.Output.Error);
                    return;
                }

                if (para.Output.listObject != null)
                {
                    // listObject has no typed shape here. A JSON round trip maps it onto the
                    // feedetail model, and a null result becomes an empty list.
                    var jsonData = JsonConvert.SerializeObject(para.Output.listObject);
                    ChronicTableData = JsonConvert.DeserializeObject<List<Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail>>(jsonData) ?? new List<Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail>();
                }
                else
                {
                    // A null list also becomes an empty list, so the rows from the previous query
                    // are not kept.
                    ChronicTableData = new List<Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail>();
                }

                // This count comes from the response and drives the pager; it is not the number of
                // rows in this page.
                ChronicPagerInfo.TotalCount = para.Output.recordCounts;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown during the JSON conversion, is shown as a
                // message. Data assigned before the failure stays in place.
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // The flag is reset and the view re-rendered in every case, including the early
                // returns.
                ChronicLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion
    }
}
