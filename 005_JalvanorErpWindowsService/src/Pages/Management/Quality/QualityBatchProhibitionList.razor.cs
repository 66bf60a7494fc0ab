/*
 * Lists goods batches one page at a time and lets a user switch a batch between enabled and
 * prohibited from sale, with every switch requiring a written reason. The page is built in C#
 * through BuildRenderTree instead of Razor markup, with a FrameContainer holding the page and an
 * AntDesign modal beside it. OnInitializedAsync, the search button and the pager all go through
 * BindingDataSource, which queries GoodsBatchDal and replaces TableData. A row's action link calls
 * OnBatchStatusChange, which stores the row and target status in the pending fields and opens the
 * modal. OnReasonModalOk then reads those fields, so the modal must be opened through
 * OnBatchStatusChange.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/batch-prohibition")]
public class QualityBatchProhibitionList : ComponentBase
{
    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject]
    private GoodsBatchDal GoodsBatchDal { get; set; } = null!;
    [Inject]
    private AppMessageService Message { get; set; } = null!;
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Holds only the rows of the current page; the row-number column derives its value from each
    /// row's position in this list.
    /// </summary>
    private List<GoodsBatchDto> TableData { get; set; } = [];
    private bool vMultiSelect = false;
    private BootstrapBlazor.Components.Table<GoodsBatchDto>? dgvList;
    private List<GoodsBatchDto> SelectedRows = new();
    /// <summary>
    /// Page index and size are changed by the pager and the search button; TotalCount is
    /// overwritten by each successful query.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageSize = PagerInfo.DefaultListPageSize };
    private string vKeyword = "";
    /// <summary>
    /// While true, BuildTableContent draws a loading overlay over the table.
    /// </summary>
    private bool Loading = false;
    // 禁售/解禁原因弹窗
    private bool vReasonModalVisible = false;
    private string vStatusReason = "";
    private string vReasonError = "";
    private bool vStatusSaving = false;
    /// <summary>
    /// The status about to be written: true means enable, false means prohibit. It also picks the
    /// modal title, OK text, OK button type, label and placeholder.
    /// </summary>
    private bool vPendingStatus = false;
    /// <summary>
    /// Null until a row's action link is clicked; OnReasonModalOk then only closes the modal.
    /// </summary>
    private GoodsBatchDto? vPendingItem;

    /// <summary>
    /// The modal is always in the render tree and only toggled through Visible. Each attribute
    /// keeps a fixed sequence number so Blazor's diff matches the same frames on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Modal>(2);
        builder.AddAttribute(3, "Title", vPendingStatus ? "解禁确认" : "禁售确认");
        builder.AddAttribute(4, "Visible", vReasonModalVisible);
        // Cancel only hides the modal. The stale reason and error are cleared the next time
        // OnBatchStatusChange opens it.
        builder.AddAttribute(5, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => { vReasonModalVisible = false; }));
        builder.AddAttribute(6, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnReasonModalOk));
        // Attributes added through the builder are not converted to the parameter's type, so the
        // string is boxed as the nullable OneOf type the modal declares.
        builder.AddAttribute(7, "OkText", (object)(OneOf<string, RenderFragment>?)(vPendingStatus ? "确认解禁" : "确认禁售"));
        builder.AddAttribute(8, "OkType", vPendingStatus ? "primary" : "danger");
        builder.AddAttribute(9, "ConfirmLoading", vStatusSaving);
        builder.AddAttribute(10, "MaskClosable", false);
        // Same reason as OkText: 480 is boxed as the OneOf width type, not as a plain double.
        builder.AddAttribute(11, "Width", (object)(OneOf<string, double>)480d);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildReasonModalContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"page-title\">批次启禁售</div>");

        builder.OpenComponent<GspTipBanner>(1);
        builder.AddAttribute(2, "Title", "GSP 第八十七条 / 《药品管理法》第九十八条");
        builder.AddAttribute(3, "Text", "发现质量问题、近效期或药品召回时, 应当按 GSP 第八十七条 <strong>存放于标志明显的专用场所, 并有效隔离, 不得销售</strong>。《药品管理法》(2019修订) 第九十八条规定 <strong>禁止生产、销售、使用假药、劣药</strong>。问题排除/召回处置完成后才能解除禁售。");
        builder.AddAttribute(4, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
        builder.AddAttribute(5, "SourceText", "GSP 原文");
        builder.CloseComponent();

        builder.OpenComponent<ListPageLayout>(6);
        builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
        builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        builder.AddAttribute(9, "SearchContent", (RenderFragment)BuildSearchContent);
        // The button area holds only a colour legend: red marks prohibited batches and green marks
        // enabled ones.
        builder.AddAttribute(10, "ButtonContent", (RenderFragment)(b =>
            b.AddMarkupContent(0, "<div style=\"padding: 4px 0;\"><span style=\"color: gray;\">●</span>&nbsp;&nbsp;禁售状态说明：(<span style=\"color: red;\">红色：<b>禁售</b>；</span><span style=\"color: green;\">绿色：<b>正常启用</b></span>)</div>")));
        builder.AddAttribute(11, "TableContent", (RenderFragment)BuildTableContent);
        builder.AddAttribute(12, "PaginationContent", (RenderFragment)BuildPaginationContent);
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

        builder.OpenComponent<AntDesign.Input<string>>(2);
        builder.AddAttribute(3, "Placeholder", "请输入查询条件");
        builder.AddAttribute(4, "Style", "width:200px;");
        builder.AddAttribute(5, "Value", vKeyword);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { vKeyword = v; }));
        // ValueExpression is passed alongside Value and ValueChanged to complete the two-way
        // binding the input expects.
        builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(8);
        builder.AddAttribute(9, "Type", "primary");
        builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<GoodsBatchDto>>(0);
        // Passes the current list reference. After BindingDataSource assigns a new list, the next
        // render hands the table the new page.
        builder.AddAttribute(1, "Items", (IEnumerable<GoodsBatchDto>)TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // The table's own pagination is off because paging is done by the query and
        // ListPagePagination.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling relies on the fixed 42-pixel row height to size the list.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsBatchDto>>(this, v => { SelectedRows = v; }));
        builder.AddAttribute(16, "TableColumns", (RenderFragment<GoodsBatchDto>)(context => b => BuildColumns(b, context)));
        // Keeps a reference to the rendered table in dgvList.
        builder.AddComponentReferenceCapture(17, r => dgvList = (BootstrapBlazor.Components.Table<GoodsBatchDto>)r);
        builder.CloseComponent();

        // The overlay is a sibling after the table and appears while the awaited query in
        // BindingDataSource is running.
        if (Loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    private void BuildColumns(RenderTreeBuilder builder, GoodsBatchDto context)
    {
        // Row number is the index in TableData plus one, offset by the rows on earlier pages. For
        // example, the third row on page 3 with size 20 gives 2 + 1 + 40 = 43. IndexOf returns the
        // first matching element.
        AddColumn(builder, 0, "序号", 60, Alignment.Center, context.Id, v => context.Id = v, () => context.Id,
            item => b => b.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        // Status true renders a green "enabled" tag; false renders a red "prohibited" tag.
        AddColumn(builder, 1, "禁售", 80, Alignment.Center, context.Status, v => context.Status = v, () => context.Status,
            item => b =>
            {
                b.OpenComponent<AntDesign.Tag>(0);
                b.AddAttribute(1, "Color", item.Row.Status ? "green" : "red");
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.Row.Status ? "启用" : "禁售")));
                b.CloseComponent();
            });

        AddColumn(builder, 2, "商品编号", 120, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
        AddColumn(builder, 3, "商品名称", 200, null, context.GoodName, v => context.GoodName = v, () => context.GoodName);
        AddColumn(builder, 4, "生产批号", 130, null, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);

        AddColumn(builder, 5, "是否拆零", 90, Alignment.Center, context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
            item => b => b.AddContent(0, item.Row.IsChaiLing ? "是" : "否"));

        // Both date columns are formatted as yyyy-MM-dd.
        AddColumn(builder, 6, "生产日期", 130, null, context.MftDate, v => context.MftDate = v, () => context.MftDate,
            item => b => b.AddContent(0, item.Row.MftDate.ToString("yyyy-MM-dd")));

        AddColumn(builder, 7, "有效期", 130, null, context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
            item => b => b.AddContent(0, item.Row.UsefulDate.ToString("yyyy-MM-dd")));

        AddColumn(builder, 8, "生产厂家", 270, null, context.Factory, v => context.Factory = v, () => context.Factory);
        AddColumn(builder, 9, "批准文号", 200, null, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
        AddColumn(builder, 10, "规格", 270, null, context.Spec, v => context.Spec = v, () => context.Spec);
        AddColumn(builder, 11, "批次库存数量", 120, Alignment.Right, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity);

        // The action column is bound to Id only to satisfy AddColumn's typed field parameter; the
        // template supplies everything shown. It is the only column marked fixed.
        AddColumn(builder, 12, "操作", 80, null, context.Id, v => context.Id = v, () => context.Id,
            item => b =>
            {
                // The target status is the opposite of the current one, so the link always offers
                // a toggle. A prohibited row gets an "enable" link in edit style, and an enabled
                // row gets a "prohibit" link in delete style.
                var enable = !item.Row.Status;
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "action-btns");
                // The link is rendered as the child content of PermView with Action "Edit".
                b.OpenComponent<PermView>(2);
                b.AddAttribute(3, "Action", "Edit");
                b.AddAttribute(4, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenElement(0, "a");
                    c.AddAttribute(1, "class", enable ? "btn-action-edit" : "btn-action-delete");
                    // Each row's lambda captures its own row and target status, so the modal opens
                    // for the clicked batch.
                    c.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchStatusChange(item.Row, enable)));
                    c.AddContent(3, enable ? "启用" : "禁售");
                    c.CloseElement();
                }));
                b.CloseComponent();
                b.CloseElement();
            },
            isFixed: true);
    }

    /// <summary>
    /// Each column is wrapped in its own region, so the fixed inner sequence numbers 0 to 8 do not
    /// clash between columns; the sequence argument numbers only the region. Align, Fixed and
    /// Template are added only when given, so otherwise the column keeps its defaults.
    /// </summary>
    private void AddColumn<TField>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
        TField field, Action<TField> fieldChanged, Expression<Func<TField>> fieldExpression,
        RenderFragment<TableColumnContext<GoodsBatchDto, TField>>? template = null, bool isFixed = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<GoodsBatchDto, TField>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        if (align != null)
        {
            builder.AddAttribute(3, "Align", align);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
        // The factory wraps the plain setter action as an EventCallback of the field type,
        // matching the column's FieldChanged parameter.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The pager writes its index and size back into vPagerInfo through the two Changed callbacks.
    /// OnPageChanged then reloads through BindingDataSource, which reads those values.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageIndex = v; }));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageSize = v; }));
        builder.CloseComponent();
    }

    private void BuildReasonModalContent(RenderTreeBuilder builder)
    {
        // The batch summary (name, code, lot number and a split-pack marker) appears only when a
        // row is pending.
        if (vPendingItem != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-bottom:12px; color:#475569; font-size:13px; line-height:1.7;");
            builder.AddMarkupContent(2, "商品：");
            builder.OpenElement(3, "b");
            builder.AddContent(4, vPendingItem.GoodName);
            builder.CloseElement();
            builder.AddMarkupContent(5, "（");
            builder.AddContent(6, vPendingItem.GoodCode);
            builder.AddMarkupContent(7, "）<br>批号：");
            builder.OpenElement(8, "b");
            builder.AddContent(9, vPendingItem.BatchNo);
            builder.CloseElement();
            builder.AddContent(10, vPendingItem.IsChaiLing ? "（拆零）" : "");
            builder.CloseElement();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "style", "margin-bottom:6px;");
        builder.AddMarkupContent(13, "<span style=\"color:#ff4d4f;\">*</span> ");
        builder.AddContent(14, vPendingStatus ? "解禁原因" : "禁售原因");
        builder.CloseElement();

        builder.OpenComponent<AntDesign.TextArea>(15);
        builder.AddAttribute(16, "Rows", 3u);
        // The reason is capped at 500 characters by the text area.
        builder.AddAttribute(17, "MaxLength", 500);
        builder.AddAttribute(18, "Placeholder", vPendingStatus ? "如：质量问题已排除 / 召回处置完成" : "如：发现质量问题 / 近效期 / 药品召回");
        builder.AddAttribute(19, "Value", vStatusReason);
        builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { vStatusReason = v; }));
        builder.AddAttribute(21, "ValueExpression", (Expression<Func<string>>)(() => vStatusReason));
        builder.CloseComponent();

        // The error line shows only after OnReasonModalOk rejected a blank reason;
        // OnBatchStatusChange clears it.
        if (!string.IsNullOrEmpty(vReasonError))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "style", "color:#ff4d4f; font-size:12px; margin-top:6px;");
            builder.AddContent(24, vReasonError);
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// Loads one page into TableData and the total count. If the query returns null, the previous
    /// rows and total are kept. Any exception becomes an error message, and Loading is reset in
    /// finally either way.
    /// </summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
            // A blank or whitespace keyword is sent as null rather than as the raw text.
            param.Keyword = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword;
            // The query gets a new PagerInfo carrying only index and size, separate from
            // vPagerInfo.
            param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
            // The synchronous DAL call runs through Task.Run, so the handler awaits it instead of
            // blocking.
            var result = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));
            if (result != null)
            {
                TableData = result.Values ?? [];
                vPagerInfo.TotalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new search starts from page 1, because the narrowed result may have fewer pages than
        // the page currently shown.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnBatchStatusChange(GoodsBatchDto item, bool newStatus)
    {
        // Stores what the modal will act on and clears the reason and error left from any earlier
        // use.
        vPendingItem = item;
        vPendingStatus = newStatus;
        vStatusReason = "";
        vReasonError = "";
        vReasonModalVisible = true;
    }

    /// <summary>禁售/解禁原因弹窗确认（GSP 要求留痕）</summary>
    private async Task OnReasonModalOk()
    {
        // Without a pending row there is nothing to update, so the modal just closes.
        if (vPendingItem == null)
        {
            vReasonModalVisible = false;
            return;
        }
        // A blank or whitespace reason keeps the modal open and shows the error instead of saving.
        if (string.IsNullOrWhiteSpace(vStatusReason))
        {
            vReasonError = "请填写" + (vPendingStatus ? "解禁" : "禁售") + "原因（GSP 留痕必填）";
            return;
        }
        // Drives the modal's ConfirmLoading spinner until the finally block resets it.
        vStatusSaving = true;
        try
        {
            var statusParam = ModelCreator.Create<UpdateBatchStatusParam>();
            statusParam.Status = vPendingStatus;
            statusParam.Id = vPendingItem.Id;
            // The reason is trimmed before saving; the blank check above has already ruled out an
            // all-whitespace reason.
            statusParam.Reason = vStatusReason.Trim();
            await Task.Run(() => GoodsBatchDal.UpdateGoodBatchStatus(statusParam));
            // The modal closes only after the update returns. If the update throws, it stays open
            // with the reason intact and an error message is shown.
            vReasonModalVisible = false;
            await Message.Success(vPendingStatus ? "启用成功" : "禁售成功");
            // Reloads the current page so the row shows its new status tag and action link.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("操作失败: " + ex.Message);
        }
        finally
        {
            vStatusSaving = false;
        }
    }

    private Task OnPrint() => Task.CompletedTask;
}
