/*
 * Renders a read-only, virtual-scrolling table of chronic-drug fee detail rows from
 * ChronicTableData, and loads a person's monthly cumulative info through SI interface 5206 into
 * CumTableData. RenderChronicDrugTable builds the table in code with the render tree builder and
 * emits each column through CreateTableColumn. It adds a loading overlay after the table while
 * ChronicLoading is set. LoadCumulative checks the person number and month, then sets CumLoading
 * and re-renders. It runs the Si query on a thread-pool thread, turns the untyped result list into
 * cuminfo rows and stores the record count on CumPagerInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205;
using feedetail = Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public partial class YbPosTradeArchivePage : ComponentBase
{

    /// <summary>
    /// Sequence numbers 0–15 are literal constants so Blazor's diff can match frames between
    /// renders; they must not be computed or reused for a different attribute.
    /// </summary>
    private RenderFragment RenderChronicDrugTable() => builder =>
    {
        builder.OpenComponent<Table<feedetail>>(0);
        builder.AddAttribute(1, "Items", ChronicTableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", false);
        builder.AddAttribute(6, "ShowToolbar", false);       // 隐藏工具栏
        builder.AddAttribute(7, "ShowSearch", false);        // 隐藏搜索按钮
        builder.AddAttribute(8, "ShowExtendButtons", false); // 隐藏扩展按钮
        builder.AddAttribute(9, "ShowDefaultButtons", false);// 隐藏默认按钮
        // Built-in paging is off, so the table shows all of ChronicTableData; ChronicPagerInfo is
        // used here for the row-number offset.
        builder.AddAttribute(10, "IsPagination", false);     // 关闭表格内置分页
        builder.AddAttribute(11, "ClickToSelect", true);     // 点击行选中而非编辑
        // Virtual scrolling with a fixed 600 height keeps the rows scrolling inside the table's
        // own box instead of being paged.
        builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(13, "Height", 600);

        // The table calls this template with a row as context; each column binds that row's field
        // value, setter and expression.
        builder.AddAttribute(14, "TableColumns", new RenderFragment<feedetail>(context => b =>
        {
            // This column binds feedetl_sn like the next one but shows a computed number instead:
            // list position + 1 + (PageIndex - 1) * PageSize, so the third row with PageIndex 2
            // and PageSize 50 shows 2 + 1 + 50 = 53.
            CreateTableColumn<feedetail, string>(b, field: context.feedetl_sn, text: "序号", width: 60, alignment: Alignment.Center, valueChanged: __value => context.feedetl_sn = __value, valueExpression: () => context.feedetl_sn, template: item => b =>
            {
                b.AddContent(0, ChronicTableData.IndexOf(item.Row) + 1 + (ChronicPagerInfo.PageIndex - 1) * ChronicPagerInfo.PageSize);
            });

            CreateTableColumn<feedetail, string>(b, field: context.feedetl_sn, text: "费用明细流水号", width: 160, valueChanged: __value => context.feedetl_sn = __value, valueExpression: () => context.feedetl_sn);
            CreateTableColumn<feedetail, string>(b, field: context.rx_drord_no, text: "处方医嘱号", width: 140, valueChanged: __value => context.rx_drord_no = __value, valueExpression: () => context.rx_drord_no);
            CreateTableColumn<feedetail, string>(b, field: context.fixmedins_code, text: "定点医药机构编号", width: 160, valueChanged: __value => context.fixmedins_code = __value, valueExpression: () => context.fixmedins_code);
            CreateTableColumn<feedetail, string>(b, field: context.fixmedins_name, text: "定点医药机构名称", width: 200, valueChanged: __value => context.fixmedins_name = __value, valueExpression: () => context.fixmedins_name);
            CreateTableColumn<feedetail, string>(b, field: context.psn_no, text: "人员编号", width: 140, valueChanged: __value => context.psn_no = __value, valueExpression: () => context.psn_no);
            CreateTableColumn<feedetail, string>(b, field: context.med_type, text: "医疗类别", width: 100, valueChanged: __value => context.med_type = __value, valueExpression: () => context.med_type);
            CreateTableColumn<feedetail, string>(b, field: context.fee_ocur_time, text: "费用发生时间", width: 160, valueChanged: __value => context.fee_ocur_time = __value, valueExpression: () => context.fee_ocur_time);
            // Quantity and price are bound as strings, so right alignment only changes layout; no
            // numeric formatting is applied.
            CreateTableColumn<feedetail, string>(b, field: context.cnt, text: "数量", width: 80, alignment: Alignment.Right, valueChanged: __value => context.cnt = __value, valueExpression: () => context.cnt);
            CreateTableColumn<feedetail, string>(b, field: context.pric, text: "单价", width: 100, alignment: Alignment.Right, valueChanged: __value => context.pric = __value, valueExpression: () => context.pric);
            CreateTableColumn<feedetail, string>(b, field: context.chrgitm_lv, text: "收费项目等级", width: 120, valueChanged: __value => context.chrgitm_lv = __value, valueExpression: () => context.chrgitm_lv);
            CreateTableColumn<feedetail, string>(b, field: context.hilist_code, text: "医保目录编码", width: 140, valueChanged: __value => context.hilist_code = __value, valueExpression: () => context.hilist_code);
            CreateTableColumn<feedetail, string>(b, field: context.hilist_name, text: "医保目录名称", width: 180, valueChanged: __value => context.hilist_name = __value, valueExpression: () => context.hilist_name);
            CreateTableColumn<feedetail, string>(b, field: context.prodname, text: "商品名称", width: 180, valueChanged: __value => context.prodname = __value, valueExpression: () => context.prodname);
            CreateTableColumn<feedetail, string>(b, field: context.spec, text: "规格", width: 120, valueChanged: __value => context.spec = __value, valueExpression: () => context.spec);
            CreateTableColumn<feedetail, string>(b, field: context.dosform_name, text: "剂型名称", width: 120, valueChanged: __value => context.dosform_name = __value, valueExpression: () => context.dosform_name);
            // The four flag columns keep the raw string bound to the field but display whatever
            // YesNoTag returns for that row's flag.
            CreateTableColumn<feedetail, string>(b, field: context.lmt_used_flag, text: "限制使用", width: 100, valueChanged: __value => context.lmt_used_flag = __value, valueExpression: () => context.lmt_used_flag, template: item => b =>
            {
                b.AddContent(0, YesNoTag(item.Row.lmt_used_flag));
            });
            CreateTableColumn<feedetail, string>(b, field: context.bas_medn_flag, text: "基本药物", width: 100, valueChanged: __value => context.bas_medn_flag = __value, valueExpression: () => context.bas_medn_flag, template: item => b =>
            {
                b.AddContent(0, YesNoTag(item.Row.bas_medn_flag));
            });
            CreateTableColumn<feedetail, string>(b, field: context.hi_nego_drug_flag, text: "谈判药品", width: 100, valueChanged: __value => context.hi_nego_drug_flag = __value, valueExpression: () => context.hi_nego_drug_flag, template: item => b =>
            {
                b.AddContent(0, YesNoTag(item.Row.hi_nego_drug_flag));
            });
            CreateTableColumn<feedetail, string>(b, field: context.chld_medc_flag, text: "儿童用药", width: 100, valueChanged: __value => context.chld_medc_flag = __value, valueExpression: () => context.chld_medc_flag, template: item => b =>
            {
                b.AddContent(0, YesNoTag(item.Row.chld_medc_flag));
            });
        }));

        builder.CloseComponent();
        // The overlay is added after CloseComponent as a sibling of the table and is emitted only
        // while ChronicLoading is true.
        if (ChronicLoading)
            builder.AddMarkupContent(15, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
    };

    /// <summary>
    /// 向表格添加一列（绑定字段、标题、宽度、对齐方式与可选模板）
    /// </summary>
    private void CreateTableColumn<TItem, TType>(RenderTreeBuilder builder, TType field, string text, int width, Action<TType> valueChanged, Expression<Func<TType>> valueExpression, Alignment? alignment = null, RenderFragment<TableColumnContext<TItem, TType>>? template = null)
    {
        // TItem is the row type and TType the bound field type; fixed sequence numbers let the
        // optional Align (3) and Template (7) attributes be skipped without shifting the others.
        builder.OpenComponent<TableColumn<TItem, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        // Width is cast to int? so the attribute value is a nullable int rather than a plain int.
        builder.AddAttribute(2, "Width", (int?)width);
        if (alignment.HasValue)
            builder.AddAttribute(3, "Align", alignment.Value);
        builder.AddAttribute(4, "Field", field);
        // valueChanged is wrapped in an EventCallback tied to this component, so a raised change
        // runs in this page's context.
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, valueChanged));
        // FieldExpression hands the column the member access for the field, alongside the value
        // passed as Field.
        builder.AddAttribute(6, "FieldExpression", valueExpression);
        if (template != null)
            builder.AddAttribute(7, "Template", template);
        builder.CloseComponent();
    }

    /// <summary>
    /// 加载累计信息（5206） — 使用 SiInterfaceParameter + AppMessageService
    /// </summary>
    private async Task LoadCumulative()
    {
        // Both checks return before CumLoading is set, so a rejected request never shows the
        // loading state.
        if (string.IsNullOrWhiteSpace(vPersonalCode))
        {
            await Message.Warning("人员编号不能为空");
            return;
        }

        if (vYearMonthDate == null)
        {
            await Message.Warning("请选择年月");
            return;
        }

        // The flag is set and a render is pushed before the query so the page shows loading while
        // it runs.
        CumLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "5206";
            para.Input.sign_no = CurrentUser.SignNo;
            // Paging values come from CumPagerInfo, so PageIndex must be set before calling to
            // fetch another page.
            para.Query.page_num = CumPagerInfo.PageIndex;
            para.Query.page_size = CumPagerInfo.PageSize;
            para.Person.PersonalCode = vPersonalCode?.Trim() ?? string.Empty;
            // The month is sent in yyyyMM form, four year digits followed by a two-digit month.
            para.Input.YearMonth = vYearMonthDate.Value.ToString("yyyyMM");

            // para is passed by ref to the Si call inside Task.Run, so the blocking call runs off
            // the render thread; its results are read from para.Output after the await.
            await Task.Run(() => Si.PsnAccumulativeInfoquery(ref para));

            // On a reported error the method returns early; finally still clears CumLoading, and
            // CumTableData and TotalCount keep their previous values.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error($"查询失败: {para.Output.Error}");
                return;
            }

            if ((List<object>)para.Output.listObject != null)
            {
                // The result list holds untyped objects; serializing and deserializing it maps
                // their properties onto cuminfo by JSON name, and a null result becomes an empty
                // list.
                var json = JsonConvert.SerializeObject((List<object>)para.Output.listObject);
                CumTableData = JsonConvert.DeserializeObject<List<cuminfo>>(json) ?? new();
            }
            else
            {
                CumTableData = new();
            }

            // TotalCount takes the service's recordCounts, which the pager uses for the page count
            // rather than the size of the returned list.
            CumPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex)
        {
            // An exception only shows its message; the previously loaded rows and count stay in
            // place.
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // This runs on the early error return as well, so the loading state is always cleared
            // once the query has started.
            CumLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
