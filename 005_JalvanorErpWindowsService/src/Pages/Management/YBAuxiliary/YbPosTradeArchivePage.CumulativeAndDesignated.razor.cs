/*
 * Builds two read-only BootstrapBlazor tables in code and loads one of them from the medical
 * insurance service. RenderCumulativeTable shows CumTableData and RenderDesignatedTable shows
 * DesignatedTableData, and both declare their columns through AddTableColumn. LoadDesignated
 * checks the person code and application type, sets DesignatedLoading, calls
 * Si.PsnDesignatedHospitals on a worker thread, and then fills DesignatedTableData and
 * DesignatedPagerInfo.TotalCount. Each render method reads its own loading flag and pager fields,
 * so a re-render after these values change updates the overlay and the row numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPosTradeArchivePage : ComponentBase
    {

        /// <summary>
        /// Raw HTML added through AddMarkupContent, so it is inserted as markup rather than as
        /// encoded text; it is placed after a table only while that table's loading flag is true.
        /// </summary>
        private const string LoadingOverlayMarkup =
            "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>";

        /// <summary>
        /// Declares one TableColumn whose Field, FieldChanged and FieldExpression form the same
        /// triple that a Razor two-way binding produces. Width, alignment and template are added
        /// only when given, so a null leaves the table's default in place.
        /// </summary>
        private void AddTableColumn<TItem>(RenderTreeBuilder builder, int sequence, string text, int? width, Alignment? alignment,
            string value, Action<string> valueChanged, Expression<Func<string>> valueExpression,
            RenderFragment<TableColumnContext<TItem, string>> template = null)
        {
            // The region opens a fresh sequence-number scope, so the fixed numbers 0 to 7 inside
            // can repeat for every column without clashing, and the caller's sequence tells
            // columns apart when the render tree is diffed.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<TItem, string>>(0);
            builder.AddAttribute(1, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(2, "Width", width);
            }
            if (alignment.HasValue)
            {
                builder.AddAttribute(3, "Alignment", alignment);
            }
            builder.AddAttribute(4, "Field", value);
            // Creating the callback with this as receiver lets the page handle the event and
            // re-render after the field setter runs.
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(6, "FieldExpression", valueExpression);
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Pagination is off and scrolling is virtual inside a fixed 600-pixel height, so the table
        /// renders whatever CumTableData currently holds.
        /// </summary>
        private RenderFragment RenderCumulativeTable()
        {
            return builder =>
            {
                builder.OpenComponent<Table<cuminfo>>(0);
                builder.AddAttribute(1, "ColumnMinWidth", (int?)160);
                builder.AddAttribute(2, "Items", (IEnumerable<cuminfo>)CumTableData);
                builder.AddAttribute(3, "IsBordered", true);
                builder.AddAttribute(4, "ShowEmpty", true);
                builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
                builder.AddAttribute(6, "IsMultipleSelect", false);
                builder.AddAttribute(7, "ShowToolbar", false);
                builder.AddAttribute(8, "ShowSearch", false);
                builder.AddAttribute(9, "ShowExtendButtons", false);
                builder.AddAttribute(10, "ShowDefaultButtons", false);
                builder.AddAttribute(11, "IsPagination", false);
                builder.AddAttribute(12, "ClickToSelect", true);
                builder.AddAttribute(13, "ScrollMode", ScrollMode.Virtual);
                builder.AddAttribute(14, "Height", (int?)600);
                // The fragment is run per row context, and each column's getter, setter and
                // expression point at that row's property.
                builder.AddAttribute(15, "TableColumns", (RenderFragment<cuminfo>)(context => columns =>
                {
                    // The row-number column needs a bound field, so it reuses cum_type_code, but
                    // its template shows a number instead: IndexOf(row) + 1 + (PageIndex - 1) *
                    // PageSize. For example, the fifth row (index 4) on page 3 with size 20 shows
                    // 5 + 40 = 45.
                    AddTableColumn<cuminfo>(columns, 0, "序号", 60, Alignment.Center,
                        context.cum_type_code, value => context.cum_type_code = value, () => context.cum_type_code,
                        item => content => content.AddContent(0, CumTableData.IndexOf(item.Row) + 1 + (CumPagerInfo.PageIndex - 1) * CumPagerInfo.PageSize));
                    AddTableColumn<cuminfo>(columns, 1, "险种类型", 120, null,
                        context.insutype, value => context.insutype = value, () => context.insutype);
                    AddTableColumn<cuminfo>(columns, 2, "年度", 100, null,
                        context.year, value => context.year = value, () => context.year);
                    AddTableColumn<cuminfo>(columns, 3, "累计年月", 120, null,
                        context.cum_ym, value => context.cum_ym = value, () => context.cum_ym);
                    AddTableColumn<cuminfo>(columns, 4, "累计类别代码", null, null,
                        context.cum_type_code, value => context.cum_type_code = value, () => context.cum_type_code);
                    // Shows the amount through FormatAmountStr rather than the raw string,
                    // right-aligned.
                    AddTableColumn<cuminfo>(columns, 5, "累计金额", 160, Alignment.Right,
                        context.cum, value => context.cum = value, () => context.cum,
                        item => content => content.AddContent(0, FormatAmountStr(item.Row.cum)));
                }));
                builder.CloseComponent();
                // The overlay is added after CloseComponent, so it is a sibling that follows the
                // table, not a child of it.
                if (CumLoading)
                {
                    builder.AddMarkupContent(16, LoadingOverlayMarkup);
                }
            };
        }

        /// <summary>
        /// Both input checks run before the loading flag is set, so a warning returns without
        /// showing the overlay or touching the table.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDesignated()
        {
            if (string.IsNullOrWhiteSpace(vPersonalCode))
            {
                await Message.Warning("人员编号不能为空");
                return;
            }

            if (string.IsNullOrWhiteSpace(vBizAppyType))
            {
                await Message.Warning("业务申请类型不能为空");
                return;
            }

            // The flag is set and a render requested before the slow call, so the overlay is
            // visible while the request runs.
            DesignatedLoading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                var para = new Jalvanor.Erp.Medical.Abstractions.SDK.SiInterfaceParameter();

                para.Input.infno = "5302";
                para.Input.sign_no = CurrentUser.SignNo;

                // Paging comes from DesignatedPagerInfo, so the caller must set PageIndex and
                // PageSize before calling this method.
                para.Query.page_num = DesignatedPagerInfo.PageIndex;
                para.Query.page_size = DesignatedPagerInfo.PageSize;

                para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
                para.Person.PersonCategory = vBizAppyType ?? string.Empty;

                // The SDK call is synchronous and takes the parameter by ref, so it runs on the
                // thread pool to keep the UI free. The lambda captures the variable para itself,
                // so the reads below see any object the call assigns through ref.
                await Task.Run(() => { Si.PsnDesignatedHospitals(ref para); });

                // On a reported error the earlier DesignatedTableData and TotalCount stay as they
                // were; the finally block still clears the overlay.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("查询失败: " + para.Output.Error);
                    return;
                }

                if (para.Output.listObject != null)
                {
                    // Serialising and deserialising turns whatever object listObject holds into a
                    // typed List<psnfixmedin>, matched by JSON property names; a null result
                    // becomes an empty list.
                    var json = JsonConvert.SerializeObject(para.Output.listObject);
                    DesignatedTableData = JsonConvert.DeserializeObject<List<psnfixmedin>>(json) ?? new List<psnfixmedin>();
                }
                else
                {
                    DesignatedTableData = new List<psnfixmedin>();
                }

                // TotalCount is updated only when the call succeeds without an error text.
                DesignatedPagerInfo.TotalCount = para.Output.recordCounts;
            }
            catch (System.Exception e)
            {
                // An exception leaves the previous table data in place and shows only its message.
                await Message.Error("查询失败: " + e.Message);
            }
            finally
            {
                // Runs on every path, including the early return after an error, so the overlay
                // never stays on.
                DesignatedLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Same table setup as the cumulative table, but over DesignatedTableData and with a wider
        /// minimum column width of 240.
        /// </summary>
        private RenderFragment RenderDesignatedTable()
        {
            return builder =>
            {
                builder.OpenComponent<Table<psnfixmedin>>(0);
                builder.AddAttribute(1, "ColumnMinWidth", (int?)240);
                builder.AddAttribute(2, "Items", (IEnumerable<psnfixmedin>)DesignatedTableData);
                builder.AddAttribute(3, "IsBordered", true);
                builder.AddAttribute(4, "ShowEmpty", true);
                builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
                builder.AddAttribute(6, "IsMultipleSelect", false);
                builder.AddAttribute(7, "ShowToolbar", false);
                builder.AddAttribute(8, "ShowSearch", false);
                builder.AddAttribute(9, "ShowExtendButtons", false);
                builder.AddAttribute(10, "ShowDefaultButtons", false);
                builder.AddAttribute(11, "IsPagination", false);
                builder.AddAttribute(12, "ClickToSelect", true);
                builder.AddAttribute(13, "ScrollMode", ScrollMode.Virtual);
                builder.AddAttribute(14, "Height", (int?)600);
                builder.AddAttribute(15, "TableColumns", (RenderFragment<psnfixmedin>)(context => columns =>
                {
                    // Same row-number formula as the cumulative table, here offset by
                    // DesignatedPagerInfo; psn_no serves only as the required bound field.
                    AddTableColumn<psnfixmedin>(columns, 0, "序号", 60, Alignment.Center,
                        context.psn_no, value => context.psn_no = value, () => context.psn_no,
                        item => content => content.AddContent(0, DesignatedTableData.IndexOf(item.Row) + 1 + (DesignatedPagerInfo.PageIndex - 1) * DesignatedPagerInfo.PageSize));
                    AddTableColumn<psnfixmedin>(columns, 1, "人员编号", 140, null,
                        context.psn_no, value => context.psn_no = value, () => context.psn_no);
                    AddTableColumn<psnfixmedin>(columns, 2, "险种类型", 120, null,
                        context.insutype, value => context.insutype = value, () => context.insutype);
                    AddTableColumn<psnfixmedin>(columns, 3, "定点排序号", 120, null,
                        context.fix_srt_no, value => context.fix_srt_no = value, () => context.fix_srt_no);
                    AddTableColumn<psnfixmedin>(columns, 4, "定点医药机构编码", 180, null,
                        context.fixmedins_code, value => context.fixmedins_code = value, () => context.fixmedins_code);
                    // No width is given, so this column's width is left to the table.
                    AddTableColumn<psnfixmedin>(columns, 5, "定点医药机构名称", null, null,
                        context.fixmedins_name, value => context.fixmedins_name = value, () => context.fixmedins_name);
                    AddTableColumn<psnfixmedin>(columns, 6, "开始日期", 140, null,
                        context.begndate, value => context.begndate = value, () => context.begndate);
                    AddTableColumn<psnfixmedin>(columns, 7, "结束日期", 140, null,
                        context.enddate, value => context.enddate = value, () => context.enddate);
                    AddTableColumn<psnfixmedin>(columns, 8, "备注", 200, null,
                        context.memo, value => context.memo = value, () => context.memo);
                }));
                builder.CloseComponent();
                if (DesignatedLoading)
                {
                    builder.AddMarkupContent(16, LoadingOverlayMarkup);
                }
            };
        }

        /// <summary>
        /// Values supplied by Blazor dependency injection before the page renders; the code shown
        /// here uses Si, CurrentUser and Message.
        /// </summary>
        [Inject]
        InventoryApiDal InventoryApiDal { get; set; }

        [Inject]
        YbCallLogDal CallLogDal { get; set; }

        [Inject]
        YbReversalLogDal ReversalLogDal { get; set; }

        [Inject]
        YbBillLogDal BillLogDal { get; set; }

        [Inject]
        YbReconciliationDal ReconDal { get; set; }

        [Inject]
        IMedicalSiService Si { get; set; }

        [Inject]
        ICurrentUser CurrentUser { get; set; }

        [Inject]
        AntDesign.ModalService ModalService { get; set; }

        [Inject]
        AppMessageService Message { get; set; }

        [Inject]
        NavigationManager Navigation { get; set; }
    }
}
