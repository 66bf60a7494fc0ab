/*
 * Shows one sale order's details in an AntDesign modal: a grid of summary amounts from the main
 * order, above a BootstrapBlazor table of its line items. Callers open it through either ShowAsync
 * overload. Each overload fills CurrentOrderNo, CurrentMainOrder and DetailData, then sets Visible
 * and calls StateHasChanged. The render methods only read those fields. The data queries run
 * through Task.Run. If a call fails, the error goes to the message service and Visible is not set,
 * although fields assigned before the failure keep their new values.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 销售明细模态框
/// </summary>
public class SaleDetailModal : ComponentBase
{
    /// <summary>
    /// 消息服务
    /// </summary>
    [Inject]
    private AppMessageService Message
    {
        get; set;
    }

    /// <summary>
    /// 库存接口DAL
    /// </summary>
    [Inject]
    private InventoryApiDal InventoryApiDal
    {
        get; set;
    }

    /// <summary>
    /// 当前订单号
    /// </summary>
    private string CurrentOrderNo = "";

    /// <summary>
    /// 明细数据
    /// </summary>
    private List<TradeSaleListEntity> DetailData = new();

    /// <summary>
    /// 模态框可见性
    /// </summary>
    private bool Visible;

    /// <summary>
    /// 当前销售主单
    /// </summary>
    private TradeSaleMainEntity CurrentMainOrder;

    /// <summary>
    /// 构建界面
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, so Blazor's diffing can match the same frames
        // on every render.
        builder.OpenComponent<AntDesign.Modal>(0);
        builder.AddAttribute(1, "Title", "销售明细 - " + CurrentOrderNo);
        builder.AddAttribute(2, "Visible", Visible);
        // Cancel only clears Visible, and the loaded fields are kept. The callback is bound to
        // this component, so it re-renders after the handler runs.
        builder.AddAttribute(3, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Visible = false; }));
        // A null Footer removes the modal's default footer buttons.
        builder.AddAttribute(4, "Footer", (object)null);
        // The parameter is typed OneOf<string, double>. A plain double passed through the
        // object-typed AddAttribute would not match that type, so it is wrapped first. Here it
        // means a width of 900.
        builder.AddAttribute(5, "Width", (OneOf<string, double>)900d);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 构建模态框内容
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "min-height: 300px;");
        // The summary grid appears only when a main order is set. The string overload can leave it
        // null when its list query returns no rows.
        if (CurrentMainOrder != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "display: grid; grid-template-columns: repeat(2, 1fr); gap: 10px; padding: 16px; background: #fafafa; border-radius: 8px; margin-bottom: 16px; font-size: 13px;");
            // "N2" formats with group separators and two decimals, for example 1234.5 becomes
            // "1,234.50" under an en-US culture.
            AddSummaryItem(builder, "总优惠额", CurrentMainOrder.TotalDiscountAmt.ToString("N2"), true);
            AddSummaryItem(builder, "抹零金额", CurrentMainOrder.MolingAmt.ToString("N2"), true);
            AddSummaryItem(builder, "抹零前金额", CurrentMainOrder.TotalDueAmt.ToString("N2"), true);
            // The discount rate is a percentage, so isMoney is false and no ¥ sign is added.
            AddSummaryItem(builder, "整单折扣(%)", CurrentMainOrder.OrderDiscountRate.ToString("N2"), false);
            AddSummaryItem(builder, "整单折扣合计金额", CurrentMainOrder.OrderDiscountAmt.ToString("N2"), true);
            AddSummaryItem(builder, "成本总额", CurrentMainOrder.TotalCostAmt.ToString("N2"), true);
            AddSummaryItem(builder, "提成金额", CurrentMainOrder.CommissionAmt.ToString("N2"), true);
            AddSummaryItem(builder, "收取现金金额", CurrentMainOrder.CashPayAmt.ToString("N2"), true);
            AddSummaryItem(builder, "找零金额", CurrentMainOrder.ChangeAmt.ToString("N2"), true);
            AddSummaryItem(builder, "收款码金额", CurrentMainOrder.ElecPayAmt.ToString("N2"), true);
            AddSummaryItem(builder, "会员卡支付金额", CurrentMainOrder.MemberCardPayAmt.ToString("N2"), true);
            AddSummaryItem(builder, "会员积分抵扣金额", CurrentMainOrder.MemberPointsDeductAmt.ToString("N2"), true);
            AddSummaryItem(builder, "医保支付总额", CurrentMainOrder.YbPayAmt.ToString("N2"), true);
            AddSummaryItem(builder, "医保个人支付金额", CurrentMainOrder.YbPerPayAmt.ToString("N2"), true);
            AddSummaryItem(builder, "毛利润", CurrentMainOrder.GrossProfit.ToString("N2"), true);
            // A missing or empty member number is shown as "-".
            AddSummaryItem(builder, "会员卡号", string.IsNullOrEmpty(CurrentMainOrder.MemberNo) ? "-" : CurrentMainOrder.MemberNo, false);
            builder.CloseElement();
        }
        // Sequence numbers continue from 4 because 2 and 3 are used inside the conditional block
        // above.
        builder.OpenComponent<BootstrapBlazor.Components.Table<TradeSaleListEntity>>(4);
        builder.AddAttribute(5, "ColumnMinWidth", (int?)160);
        builder.AddAttribute(6, "Items", (IEnumerable<TradeSaleListEntity>)DetailData);
        builder.AddAttribute(7, "IsBordered", true);
        builder.AddAttribute(8, "ShowEmpty", true);
        builder.AddAttribute(9, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(10, "IsMultipleSelect", false);
        builder.AddAttribute(11, "ShowToolbar", false);
        builder.AddAttribute(12, "ShowSearch", false);
        builder.AddAttribute(13, "ShowExtendButtons", false);
        builder.AddAttribute(14, "ShowDefaultButtons", false);
        builder.AddAttribute(15, "IsPagination", false);
        builder.AddAttribute(16, "Height", (int?)400);
        // The table calls this fragment with a row. BuildColumns uses that row only to bind Field
        // and FieldExpression for each column, and the cells draw from the row context that the
        // Template receives.
        builder.AddAttribute(17, "TableColumns", (RenderFragment<TradeSaleListEntity>)(context => columnsBuilder => BuildColumns(columnsBuilder, context)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// 添加汇总项
    /// </summary>
    private static void AddSummaryItem(RenderTreeBuilder builder, string label, string value, bool isMoney)
    {
        builder.OpenElement(0, "div");
        // The label is written as raw markup, while the value below goes through AddContent as
        // text.
        builder.AddMarkupContent(1, $"<span style=\"color:#999;\">{label}：</span>");
        builder.OpenElement(2, "span");
        if (isMoney)
            builder.AddMarkupContent(3, "¥");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 构建明细表格列
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder, TradeSaleListEntity context)
    {
        // Each column gets the row's current value, a setter and an expression over the same
        // property. Its template formats the cell from item.Row.
        AddColumn(builder, 0, "商品编码", 120, null, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
            item => Cell("cell-good-code", item.Row.GoodCode));
        AddColumn(builder, 1, "商品名称", null, null, context.GoodName, value => context.GoodName = value, () => context.GoodName,
            item => Cell("cell-goods-name", item.Row.GoodName ?? "-"));
        AddColumn(builder, 2, "规格", 100, null, context.Spec, value => context.Spec = value, () => context.Spec,
            item => Cell("cell-spec", item.Row.Spec ?? "-"));
        // A blank or whitespace batch number shows a muted dash instead of a cell-batch-no span.
        AddColumn(builder, 3, "批号", 100, null, context.BatchNo, value => context.BatchNo = value, () => context.BatchNo,
            item => string.IsNullOrWhiteSpace(item.Row.BatchNo)
                ? (RenderFragment)(cellBuilder => cellBuilder.AddMarkupContent(0, "<span class=\"cell-muted\">-</span>"))
                : Cell("cell-batch-no", item.Row.BatchNo));
        // The generic parameter comes from the field, so this column is typed by Quantity's type
        // rather than string.
        AddColumn(builder, 4, "数量", 80, BootstrapBlazor.Components.Alignment.Center, context.Quantity, value => context.Quantity = value, () => context.Quantity,
            item => Cell("cell-qty", item.Row.Quantity.ToString()));
        AddColumn(builder, 5, "原价", 100, BootstrapBlazor.Components.Alignment.Center, context.SalePrice, value => context.SalePrice = value, () => context.SalePrice,
            item => Cell("cell-amt", item.Row.SalePrice.ToString("N2"), true));
        AddColumn(builder, 6, "实售单价", 100, BootstrapBlazor.Components.Alignment.Center, context.Price, value => context.Price = value, () => context.Price,
            item => Cell("cell-amt", item.Row.Price.ToString("N2"), true));
        AddColumn(builder, 7, "实收金额", 100, BootstrapBlazor.Components.Alignment.Center, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
            item => Cell("cell-amt-strong", item.Row.TotalAmt.ToString("N2"), true));
    }

    /// <summary>
    /// 添加表格列
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width, BootstrapBlazor.Components.Alignment? align,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TradeSaleListEntity, TType>> template)
    {
        // Each column gets its own region, so the 0–7 sequence numbers inside can repeat across
        // the eight calls without colliding.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<TradeSaleListEntity, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        // Width and Align are added only when given, so otherwise the column keeps its own
        // defaults.
        if (width.HasValue)
            builder.AddAttribute(2, "Width", width);
        if (align.HasValue)
            builder.AddAttribute(3, "Align", align);
        builder.AddAttribute(4, "Field", field);
        // FieldChanged writes any edited value back into the row through setField.
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setField));
        builder.AddAttribute(6, "FieldExpression", fieldExpression);
        builder.AddAttribute(7, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 单元格内容
    /// </summary>
    private static RenderFragment Cell(string cssClass, string text, bool isMoney = false) => builder =>
    {
        // Money cells get a ¥ prefix before the text, for example a SalePrice of 12.5 renders as
        // "¥12.50".
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        if (isMoney)
            builder.AddMarkupContent(2, "¥");
        builder.AddContent(3, text);
        builder.CloseElement();
    };

    /// <summary>
    /// 获取明细数据
    /// </summary>
    public async Task ShowAsync(TradeSaleMainEntity main)
    {
        try
        {
            // A null OrderNo gives an empty title suffix and an empty query argument.
            CurrentOrderNo = main.OrderNo ?? "";
            CurrentMainOrder = main;
            // The detail query runs on the thread pool and is awaited before the fields change.
            var data = await Task.Run(() =>
            {
                return InventoryApiDal.GetSaleRecordDetail(main.OrderNo ?? "");
            });
            // A null result becomes an empty list, so the table shows its empty text instead of
            // failing.
            DetailData = data ?? new List<TradeSaleListEntity>();
            Visible = true;
            // StateHasChanged is needed because ShowAsync is called from outside the component's
            // own event handlers, so no re-render would happen otherwise.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await Message.Error($"获取明细失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 根据订单号获取明细数据
    /// </summary>
    /// <param name="orderNo">订单号</param>
    public async Task ShowAsync(string orderNo)
    {
        // A blank order number returns at once, with no message and no change to the modal.
        if (string.IsNullOrWhiteSpace(orderNo))
            return;
        try
        {
            CurrentOrderNo = orderNo;
            var result = await Task.Run(() =>
            {
                // The main order is found by querying the list filtered by this order number, page
                // 1 with up to 5 rows.
                return InventoryApiDal.GetSaleRecordList(orderNo, null, null, 1, 5, "");
            });
            // 从列表中匹配对应的主单数据
            CurrentMainOrder = result.Item1?.FirstOrDefault(m => m.OrderNo == orderNo) ?? result.Item1?.FirstOrDefault();
            // The details are fetched only after the list query finishes, so the two calls run one
            // after the other.
            var data = await Task.Run(() =>
            {
                return InventoryApiDal.GetSaleRecordDetail(orderNo);
            });
            DetailData = data ?? new List<TradeSaleListEntity>();
            Visible = true;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Both overloads report failures the same way, with the exception message after a
            // fixed prefix.
            await Message.Error($"获取明细失败: {ex.Message}");
        }
    }
}
