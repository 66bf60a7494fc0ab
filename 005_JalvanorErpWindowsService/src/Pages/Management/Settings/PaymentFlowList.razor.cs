/*
 * Renders, entirely from code, a management page that lists payment or refund flow records page by
 * page. The list can be filtered by date range, status and keyword, and each record not yet in a
 * final state gets a requery link. A modal looks up statement files by date and type. The filter
 * fields, vFlowKind and vPagerInfo are shared state: search, reset, kind switch, paging and both
 * requery handlers all end in BindingDataSource, which builds a GetPayFlowParam from them, runs
 * the DAL query off the render thread, and replaces PayRows or RefundRows and the total count. The
 * modal keeps its own state: opening it clears BillResult, OnQueryBillClick fills it from
 * PayService, and RenderBillModalBody uses it to choose between the form alone, a file list or a
 * message alert.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using AntDesign;

using BootstrapBlazor.Components;

using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Payment;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Payment;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// 支付流水管理页面
/// 查看收款流水与退款流水,支持：状态/时间筛选、「重新查询」操作与对账单下载
/// </summary>
[Route("/management/settings/payment-flow")]
public class PaymentFlowList : ComponentBase
{
    /// <summary>
    /// Each flow kind keeps its own row list. BindingDataSource refreshes only the one matching
    /// vFlowKind, so after a switch the other list still holds whatever it last loaded until that
    /// kind is queried again.
    /// </summary>
    private List<PayTransactionEntity> PayRows = [];
    private List<PayRefundEntity> RefundRows = [];

    /// <summary>
    /// 分页信息
    /// </summary>
    private PagerInfo vPagerInfo = new() { PageSize = PagerInfo.DefaultListPageSize };

    /// <summary>
    /// 开始时间
    /// </summary>
    private DateTime? vStartTime = DateTime.Today;

    /// <summary>
    /// 结束时间
    /// </summary>
    private DateTime? vEndTime = DateTime.Today.AddDays(1).AddSeconds(-1);

    /// <summary>
    /// 交易状态筛选
    /// </summary>
    private string vTransStat = string.Empty;

    /// <summary>
    /// 搜索关键词
    /// </summary>
    private string vKeyword = string.Empty;

    /// <summary>
    /// 流水类型（收款流水 / 退款流水）
    /// </summary>
    private string vFlowKind = "pay";

    #region 对账单下载相关字段

    /// <summary>
    /// 对账单下载弹窗是否可见
    /// </summary>
    private bool vBillModalVisible;

    /// <summary>
    /// 对账单交易日期（默认查询昨天）
    /// </summary>
    private DateTime? vBillDate = DateTime.Today.AddDays(-1);

    /// <summary>
    /// 对账单类型
    /// </summary>
    private string vBillType = "TRADE_BILL";

    /// <summary>
    /// 对账单查询中状态
    /// </summary>
    private bool BillLoading;

    /// <summary>
    /// 对账单查询结果
    /// </summary>
    private HuifuBillQueryResultDto? BillResult;

    #endregion

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    /// <summary>
    /// PayService serves the per-row requery calls and the statement file lookup, while FlowDal
    /// serves the paged list queries.
    /// </summary>
    [Inject]
    private HuifuPayService PayService { get; set; } = default!;

    [Inject]
    private PayTransactionDal FlowDal { get; set; } = default!;

    /// <summary>
    /// 页面布局
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The frame holds the list page, whose four slots are filled by the local render functions
        // below. The modal is emitted after it as a sibling and is shown or hidden only through
        // vBillModalVisible.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">支付流水</div>");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(5, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(6, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(7, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Modal>(8);
        builder.AddAttribute(9, "Title", "对账单下载");
        // Visible is passed one way only: the modal closes when OnCancel clears vBillModalVisible,
        // and because MaskClosable is false, a click on the mask does not close it.
        builder.AddAttribute(10, "Visible", vBillModalVisible);
        builder.AddAttribute(11, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseBillModalClick));
        // A null Footer drops the modal's default footer buttons, so the query button inside the
        // body is the only action.
        builder.AddAttribute(12, "Footer", (object?)null);
        // The cast is required because attribute values pass through the builder as object, and an
        // implicit conversion to the OneOf parameter type is not applied to a boxed double.
        builder.AddAttribute(13, "Width", (OneOf<string, double>)640d);
        builder.AddAttribute(14, "MaskClosable", false);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderBillModalBody);
        builder.CloseComponent();

        // 搜索区域
        void RenderSearchContent(RenderTreeBuilder b)
        {
            b.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(0);
            // Any change of the date range runs a search at once, from page 1. Status and keyword
            // changes take effect only on the query button or Enter.
            b.AddAttribute(1, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            b.AddAttribute(2, "StartValue", vStartTime);
            // The Value and ValueChanged pairs are hand-written two-way binding. Without the
            // Changed callbacks, the picker's values would never reach vStartTime and vEndTime,
            // which BindingDataSource reads.
            b.AddAttribute(3, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
            b.AddAttribute(4, "EndValue", vEndTime);
            b.AddAttribute(5, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Select<string, string>>(6);
            b.AddAttribute(7, "Style", "width:130px;");
            b.AddAttribute(8, "Value", vTransStat);
            b.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vTransStat = v));
            // Value, ValueChanged and ValueExpression together are what a bind-Value directive
            // would generate. The empty-string option leaves vTransStat empty, and that empty
            // value is passed unchanged into the query parameter.
            b.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => vTransStat));
            b.AddAttribute(11, "SelectOptions", (RenderFragment)(options =>
            {
                // Option sequence numbers step by 3 because AddSelectOption uses seq, seq + 1 and
                // seq + 2, so 0, 3, 6, 9 and 12 never collide.
                AddSelectOption(options, 0, "", "全部状态");
                AddSelectOption(options, 3, "S", "成功");
                AddSelectOption(options, 6, "P", "处理中");
                AddSelectOption(options, 9, "F", "失败");
                AddSelectOption(options, 12, "U", "未知");
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Input<string>>(12);
            b.AddAttribute(13, "Placeholder", "单号 / 流水号");
            b.AddAttribute(14, "Style", "width:200px;");
            // Pressing Enter in the keyword box runs the same search as the query button, starting
            // again at page 1.
            b.AddAttribute(15, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            b.AddAttribute(16, "Value", vKeyword);
            b.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            b.AddAttribute(18, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(19);
            b.AddAttribute(20, "Type", "primary");
            b.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            b.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(23);
            // Reset restores the date, status and keyword filters and reloads, but leaves the flow
            // kind and page size as they are.
            b.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            b.AddAttribute(25, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
            b.CloseComponent();
        }

        // 按钮区域
        void RenderButtonContent(RenderTreeBuilder b)
        {
            b.OpenComponent<AntDesign.RadioGroup<string>>(0);
            b.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
            // OnChange ignores its argument and reloads using vFlowKind, so the reload relies on
            // ValueChanged having already stored the new kind.
            b.AddAttribute(2, "OnChange", EventCallback.Factory.Create<string>(this, _ => OnFlowKindChanged()));
            b.AddAttribute(3, "Value", vFlowKind);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vFlowKind = v));
            b.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => vFlowKind));
            b.AddAttribute(6, "ChildContent", (RenderFragment)(radios =>
            {
                // Radio sequence numbers step by 4 because AddRadioButton uses seq through seq +
                // 3.
                AddRadioButton(radios, 0, "pay", "收款流水");
                AddRadioButton(radios, 4, "refund", "退款流水");
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(7);
            // Opening the modal clears any earlier result but keeps the last chosen date and bill
            // type.
            b.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenBillModalClick));
            b.AddAttribute(9, "Style", "margin-left:8px;");
            b.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(0, "对账单下载")));
            b.CloseComponent();
        }

        // 表格区域
        void RenderTableContent(RenderTreeBuilder b)
        {
            // The table is chosen purely by vFlowKind: "pay" shows payment rows, and any other
            // value shows refund rows.
            if (vFlowKind == "pay")
            {
                RenderFlowTable<PayTransactionEntity>(b, PayRows, RenderPayColumns);
            }
            else
            {
                RenderFlowTable<PayRefundEntity>(b, RefundRows, RenderRefundColumns);
            }
        }

        // One generic helper draws both tables, so they share striping, the empty text, virtual
        // scrolling and the fixed 600 pixel height. The table's own pager is off because paging
        // goes through ListPagePagination and the DAL.
        void RenderFlowTable<TItem>(RenderTreeBuilder b, IEnumerable<TItem> items, RenderFragment<TItem> columns)
            where TItem : class, new()
        {
            b.OpenComponent<BootstrapBlazor.Components.Table<TItem>>(0);
            b.AddAttribute(1, "Items", items);
            b.AddAttribute(2, "IsStriped", true);
            b.AddAttribute(3, "IsBordered", true);
            b.AddAttribute(4, "ShowEmpty", true);
            b.AddAttribute(5, "EmptyText", "未查询到相关数据");
            b.AddAttribute(6, "IsMultipleSelect", false);
            b.AddAttribute(7, "ShowToolbar", false);
            b.AddAttribute(8, "ShowSearch", false);
            b.AddAttribute(9, "ShowExtendButtons", false);
            b.AddAttribute(10, "ShowDefaultButtons", false);
            b.AddAttribute(11, "IsPagination", false);
            b.AddAttribute(12, "ClickToSelect", true);
            b.AddAttribute(13, "ColumnMinWidth", (int?)180);
            b.AddAttribute(14, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            b.AddAttribute(15, "Height", (int?)600);
            b.AddAttribute(16, "TableColumns", columns);
            b.CloseComponent();
        }

        // Column sequence numbers step by 10 because AddColumn uses seq through seq + 9. For
        // example, the column at 30 takes 30 to 39, and the next starts at 40.
        RenderFragment RenderPayColumns(PayTransactionEntity context) => columns =>
        {
            AddColumn<PayTransactionEntity, DateTime>(columns, 0, "收款时间", 150, context.CreationTime,
                v => context.CreationTime = v, () => context.CreationTime, formatString: "yyyy-MM-dd HH:mm:ss");
            AddColumn<PayTransactionEntity, string>(columns, 10, "销售单号", 150, context.OrderNo,
                v => context.OrderNo = v, () => context.OrderNo);
            // The template replaces the stored channel code with the display name from
            // GetChannelName, while the bound field stays the raw code.
            AddColumn<PayTransactionEntity, string>(columns, 20, "渠道", 70, context.PayChannel,
                v => context.PayChannel = v, () => context.PayChannel,
                template: cell => content => content.AddContent(0, HuifuPayConst.GetChannelName(cell.Row.PayChannel)));
            // "N2" gives two decimals with the culture's group separator. For example, 1234.5
            // shows as 1,234.50 under an en-US style culture.
            AddColumn<PayTransactionEntity, decimal>(columns, 30, "金额", 90, context.TransAmt,
                v => context.TransAmt = v, () => context.TransAmt,
                template: cell => content => content.AddContent(0, cell.Row.TransAmt.ToString("N2")),
                align: BootstrapBlazor.Components.Alignment.Right);
            // The status cell shows a coloured tag from GetStatColor and GetStatText, plus a
            // purple tag when IsManualConfirm is set. That second tag starts at sequence 3 because
            // AddTag uses 0 to 2.
            AddColumn<PayTransactionEntity, string>(columns, 40, "状态", 110, context.TransStat,
                v => context.TransStat = v, () => context.TransStat,
                template: cell => tags =>
                {
                    AddTag(tags, 0, GetStatColor(cell.Row.TransStat), GetStatText(cell.Row.TransStat));
                    if (cell.Row.IsManualConfirm)
                    {
                        AddTag(tags, 3, "purple", "人工");
                    }
                });
            // A refunded amount that is not above zero shows "-" instead of 0.00. For example, 0
            // gives "-", and 15 gives "15.00".
            AddColumn<PayTransactionEntity, decimal>(columns, 50, "已退金额", 90, context.RefundedAmt,
                v => context.RefundedAmt = v, () => context.RefundedAmt,
                template: cell => content => content.AddContent(0, cell.Row.RefundedAmt > decimal.Zero ? cell.Row.RefundedAmt.ToString("N2") : "-"),
                align: BootstrapBlazor.Components.Alignment.Right);
            AddColumn<PayTransactionEntity, string>(columns, 60, "请求流水号", 200, context.ReqSeqId,
                v => context.ReqSeqId = v, () => context.ReqSeqId);
            AddColumn<PayTransactionEntity, string>(columns, 70, "汇付流水号", 210, context.HfSeqId,
                v => context.HfSeqId = v, () => context.HfSeqId);
            // The response column is the only one passed a null width, so no Width attribute is
            // set for it.
            AddColumn<PayTransactionEntity, string>(columns, 80, "响应信息", null, context.RespDesc,
                v => context.RespDesc = v, () => context.RespDesc);
            // The action column binds Id only to satisfy TableColumn's field parameters. Its
            // template ignores Id and draws the requery link from the row's status, and the column
            // is fixed.
            AddColumn<PayTransactionEntity, Guid>(columns, 90, "操作", 100, context.Id,
                v => context.Id = v, () => context.Id,
                template: cell => links => AddRequeryLink(links, cell.Row.TransStat, () => OnRequeryPayClick(cell.Row)),
                isFixed: true);
        };

        // Refund columns use the same step of 10. Unlike payment rows, their status cell has no
        // manual-confirm tag, and the amount shown is OrdAmt.
        RenderFragment RenderRefundColumns(PayRefundEntity context) => columns =>
        {
            AddColumn<PayRefundEntity, DateTime>(columns, 0, "退款时间", 150, context.CreationTime,
                v => context.CreationTime = v, () => context.CreationTime, formatString: "yyyy-MM-dd HH:mm:ss");
            AddColumn<PayRefundEntity, string>(columns, 10, "退货单号", 150, context.OrderNo,
                v => context.OrderNo = v, () => context.OrderNo);
            AddColumn<PayRefundEntity, string>(columns, 20, "原销售单号", 150, context.OrgOrderNo,
                v => context.OrgOrderNo = v, () => context.OrgOrderNo);
            AddColumn<PayRefundEntity, decimal>(columns, 30, "退款金额", 90, context.OrdAmt,
                v => context.OrdAmt = v, () => context.OrdAmt,
                template: cell => content => content.AddContent(0, cell.Row.OrdAmt.ToString("N2")),
                align: BootstrapBlazor.Components.Alignment.Right);
            AddColumn<PayRefundEntity, string>(columns, 40, "状态", 90, context.TransStat,
                v => context.TransStat = v, () => context.TransStat,
                template: cell => tags => AddTag(tags, 0, GetStatColor(cell.Row.TransStat), GetStatText(cell.Row.TransStat)));
            AddColumn<PayRefundEntity, string>(columns, 50, "退款流水号", 210, context.ReqSeqId,
                v => context.ReqSeqId = v, () => context.ReqSeqId);
            AddColumn<PayRefundEntity, string>(columns, 60, "响应信息", null, context.RespDesc,
                v => context.RespDesc = v, () => context.RespDesc);
            // The refund requery passes only ReqSeqId, whereas the payment requery also passes
            // ReqDate.
            AddColumn<PayRefundEntity, Guid>(columns, 70, "操作", 100, context.Id,
                v => context.Id = v, () => context.Id,
                template: cell => links => AddRequeryLink(links, cell.Row.TransStat, () => OnRequeryRefundClick(cell.Row)),
                isFixed: true);
        };

        // 分页区域
        void RenderPaginationContent(RenderTreeBuilder b)
        {
            b.OpenComponent<ListPagePagination>(0);
            // Total is the count the DAL last returned, cast from TotalCount. It keeps its
            // previous value when a load fails.
            b.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            // The Changed callbacks store PageIndex and PageSize, and OnPageChanged then reloads
            // with them, so this path relies on those callbacks running first. Unlike searches, it
            // does not reset to page 1.
            b.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            b.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            b.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            b.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            b.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            b.CloseComponent();
        }

        // 对账单下载弹窗内容
        void RenderBillModalBody(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "display:flex; gap:8px; align-items:center; margin-bottom:16px;");
            b.AddMarkupContent(2, "<span>交易日期</span>");

            // The bill date is nullable so the picker can be cleared, and OnQueryBillClick refuses
            // a null date with a warning.
            b.OpenComponent<EditableDatePicker<DateTime?>>(3);
            b.AddAttribute(4, "Style", "width:150px;");
            b.AddAttribute(5, "Value", vBillDate);
            b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vBillDate = v));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Select<string, string>>(7);
            b.AddAttribute(8, "Style", "width:150px;");
            b.AddAttribute(9, "Value", vBillType);
            b.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vBillType = v));
            b.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => vBillType));
            b.AddAttribute(12, "SelectOptions", (RenderFragment)(options =>
            {
                AddSelectOption(options, 0, "TRADE_BILL", "交易对账单");
                AddSelectOption(options, 3, "SETTLE_BILL", "结算对账单");
                AddSelectOption(options, 6, "WITHDRAWAL_BILL", "出金对账单");
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(13);
            b.AddAttribute(14, "Type", "primary");
            // BillLoading is true only while FileQueryAsync is awaited, so the button shows busy
            // during the call and the render after the handler turns it back off.
            b.AddAttribute(15, "Loading", BillLoading);
            b.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnQueryBillClick));
            b.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
            b.CloseComponent();
            b.CloseElement();

            // With no result yet, only the date, type and query row is shown. This is the state
            // right after each opening of the modal.
            if (BillResult is null)
            {
                return;
            }

            // A result with files lists them. A result with no files, whether or not Ok is set,
            // falls through to an info alert showing the result's Message.
            if (BillResult.Files.Count > 0)
            {
                b.OpenElement(18, "div");
                b.AddAttribute(19, "style", "display:flex; flex-direction:column; gap:8px;");
                // Sequence numbers 20 to 36 repeat on every pass, which is the usual loop pattern
                // in a render tree. No key is set, so entries are matched by position.
                foreach (var file in BillResult.Files)
                {
                    b.OpenElement(20, "div");
                    b.AddAttribute(21, "style", "display:flex; justify-content:space-between; align-items:center; border:1px solid var(--border-light, #d7e0dd); border-radius:6px; padding:8px 12px;");
                    b.OpenElement(22, "div");
                    b.AddAttribute(23, "style", "min-width:0;");
                    b.OpenElement(24, "div");
                    b.AddAttribute(25, "style", "word-break:break-all;");
                    b.AddContent(26, file.FileName);
                    b.CloseElement();
                    b.OpenElement(27, "div");
                    b.AddAttribute(28, "style", "color:#8c8c8c; font-size:12px;");
                    // Known bill type codes show by name, and any other code shows unchanged,
                    // because GetBillTypeName returns its input by default.
                    b.AddContent(29, GetBillTypeName(file.BillType));
                    // The task status is bracketed only when present. For example, "S" appends
                    // （已生成）, and "P", "DP" and "FP" all read 生成中; unmapped codes appear as given.
                    b.AddContent(30, string.IsNullOrEmpty(file.TaskStat) ? "" : "（" + GetTaskStatName(file.TaskStat) + "）");
                    b.CloseElement();
                    b.CloseElement();
                    // A file without a download URL is still listed, just without a link.
                    if (!string.IsNullOrEmpty(file.DownloadUrl))
                    {
                        b.OpenElement(31, "a");
                        b.AddAttribute(32, "href", file.DownloadUrl);
                        b.AddAttribute(33, "target", "_blank");
                        // With noopener and noreferrer, the new tab gets no handle to this window
                        // through window.opener and is sent no Referer header.
                        b.AddAttribute(34, "rel", "noopener noreferrer");
                        b.AddAttribute(35, "style", "flex-shrink:0; margin-left:12px;");
                        b.AddContent(36, "下载");
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
                b.AddMarkupContent(37, "<div style=\"color:#8c8c8c; font-size:12px;\">下载地址短时有效，请当场下载保存。</div>");
                b.CloseElement();
                return;
            }

            // Reached for any result without files, and the alert shows whatever Message the
            // result holds.
            b.OpenComponent<AntDesign.Alert>(38);
            b.AddAttribute(39, "Type", "info");
            b.AddAttribute(40, "Message", BillResult.Message);
            b.AddAttribute(41, "ShowIcon", (bool?)true);
            b.CloseComponent();
        }

        // Each helper takes a base sequence and adds fixed offsets, so consecutive calls must be
        // spaced by at least the widest offset plus one: 3 here, 4 for radios, 3 for tags and 10
        // for columns.
        static void AddSelectOption(RenderTreeBuilder b, int seq, string value, string label)
        {
            b.OpenComponent<AntDesign.SelectOption<string, string>>(seq);
            b.AddAttribute(seq + 1, "Value", value);
            b.AddAttribute(seq + 2, "Label", label);
            b.CloseComponent();
        }

        static void AddRadioButton(RenderTreeBuilder b, int seq, string value, string text)
        {
            b.OpenComponent<AntDesign.Radio<string>>(seq);
            b.AddAttribute(seq + 1, "RadioButton", true);
            b.AddAttribute(seq + 2, "Value", value);
            b.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            b.CloseComponent();
        }

        static void AddTag(RenderTreeBuilder b, int seq, string color, string text)
        {
            b.OpenComponent<AntDesign.Tag>(seq);
            b.AddAttribute(seq + 1, "Color", color);
            b.AddAttribute(seq + 2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            b.CloseComponent();
        }

        // The wrapper div is always emitted, so every action cell has the same structure. The link
        // appears only for non-final statuses: "P", "I", "U" or an empty status get it, while "S"
        // and "F" get an empty cell.
        void AddRequeryLink(RenderTreeBuilder b, string stat, Func<Task> onRequery)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "action-btns");
            if (!IsFinalStat(stat))
            {
                b.OpenElement(2, "a");
                b.AddAttribute(3, "class", "btn-action-detail");
                // The callback has this page as receiver, so the page re-renders after the requery
                // handler finishes.
                b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onRequery));
                b.AddContent(5, "重新查询");
                b.CloseElement();
            }
            b.CloseElement();
        }

        // Optional attributes are added only when given, each at its own fixed offset, so an
        // omitted one leaves a gap instead of shifting later attributes. Field, FieldChanged and
        // FieldExpression are always set.
        void AddColumn<TItem, TType>(RenderTreeBuilder b, int seq, string text, int? width, TType field,
            Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<TItem, TType>>? template = null,
            string? formatString = null, BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
            where TItem : class, new()
        {
            b.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, TType>>(seq);
            b.AddAttribute(seq + 1, "Text", text);
            if (width.HasValue)
            {
                b.AddAttribute(seq + 2, "Width", width.Value);
            }
            if (align.HasValue)
            {
                b.AddAttribute(seq + 3, "Align", align.Value);
            }
            if (isFixed)
            {
                b.AddAttribute(seq + 4, "Fixed", true);
            }
            if (formatString is not null)
            {
                b.AddAttribute(seq + 5, "FormatString", formatString);
            }
            b.AddAttribute(seq + 6, "Field", field);
            b.AddAttribute(seq + 7, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            b.AddAttribute(seq + 8, "FieldExpression", fieldExpression);
            if (template is not null)
            {
                b.AddAttribute(seq + 9, "Template", template);
            }
            b.CloseComponent();
        }
    }

    /// <summary>
    /// The first load uses the field defaults: today from 00:00:00 to 23:59:59, every status, no
    /// keyword, and payment flows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        try
        {
            // The parameter is rebuilt on every load from the current fields, so whatever the
            // controls last stored is exactly what is queried.
            var param = new GetPayFlowParam
            {
                StartTime = vStartTime,
                EndTime = vEndTime,
                TransStat = vTransStat,
                Keyword = vKeyword,
                PagerInfo = vPagerInfo
            };

            // Filled by the DAL through out. The synchronous DAL call runs on Task.Run so it does
            // not block the circuit's render thread.
            long total = 0;
            // Only the list for the current kind is replaced, and total comes back through the out
            // parameter of whichever page query ran.
            if (vFlowKind == "pay")
            {
                PayRows = await Task.Run(() => FlowDal.GetTransactionPage(param, out total));
            }
            else
            {
                RefundRows = await Task.Run(() => FlowDal.GetRefundPage(param, out total));
            }

            // TotalCount changes only after a successful query. After an exception, the previous
            // rows and total stay on screen.
            vPagerInfo.TotalCount = total;
        }
        catch (Exception ex)
        {
            // Errors are shown through the message service instead of being thrown, so callers
            // such as the requery handlers continue normally.
            await Message.Error($"加载支付流水失败：{ex.Message}");
        }

        // Runs on both paths, so the page redraws with the new rows, or with the unchanged old
        // ones after an error.
        StateHasChanged();
    }

    private async Task OnSearchClick()
    {
        // A new search restarts at page 1, since the old page index may lie beyond the end of the
        // new, possibly smaller, result set.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 流水类型切换时重新查询
    /// </summary>
    private async Task OnFlowKindChanged()
    {
        // Switching kinds also restarts at page 1, because the page index was reached in the other
        // kind's list.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // These match the field defaults. Adding one day and then subtracting one second gives the
        // end of today: for today at 00:00:00, the end is 23:59:59 of the same day.
        vStartTime = DateTime.Today;
        vEndTime = DateTime.Today.AddDays(1).AddSeconds(-1);
        vTransStat = string.Empty;
        vKeyword = string.Empty;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 是否终态（成功 / 失败不可再查询）
    /// </summary>
    private static bool IsFinalStat(string stat)
        => stat == "S" || stat == "F";

    /// <summary>
    /// 获取状态文本
    /// </summary>
    private static string GetStatText(string stat) => stat switch
    {
        "S" => "成功",
        "P" => "处理中",
        "I" => "处理中",
        "F" => "失败",
        _ => "未知"
    };

    /// <summary>
    /// 获取状态颜色
    /// </summary>
    private static string GetStatColor(string stat) => stat switch
    {
        "S" => "green",
        "P" => "blue",
        "I" => "blue",
        "F" => "red",
        _ => "orange"
    };

    /// <summary>
    /// 重新查询收款流水状态
    /// </summary>
    private async Task OnRequeryPayClick(PayTransactionEntity row)
    {
        try
        {
            // The payment requery needs both the request sequence id and its request date. A
            // success result confirms, and any other result shows the service's message as
            // information.
            var result = await PayService.QueryAsync(row.ReqSeqId, row.ReqDate);
            if (result.IsSuccess)
            {
                await Message.Success("该笔收款已确认成功");
            }
            else
            {
                Message.Info(result.Message);
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"查询失败：{ex.Message}");
        }

        // The list reloads after every requery, whether it succeeded, failed or threw, so the
        // status tag and action link reflect the stored record as it now stands.
        await BindingDataSource();
    }

    /// <summary>
    /// 重新查询退款流水状态
    /// </summary>
    private async Task OnRequeryRefundClick(PayRefundEntity row)
    {
        try
        {
            var result = await PayService.RefundQueryAsync(row.ReqSeqId);
            if (result.IsSuccess)
            {
                await Message.Success("该笔退款已确认成功");
            }
            else
            {
                Message.Info(result.Message);
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"查询失败：{ex.Message}");
        }

        // As for payments, the refund list reloads on every outcome, so a refund now marked S or F
        // loses its requery link.
        await BindingDataSource();
    }

    #region 对账单下载方法

    /// <summary>
    /// 打开对账单下载弹窗
    /// </summary>
    private void OnOpenBillModalClick()
    {
        // Clearing BillResult returns the modal body to its form-only state, so files from an
        // earlier query never reappear on reopening.
        BillResult = null;
        vBillModalVisible = true;
    }

    /// <summary>
    /// 关闭对账单下载弹窗
    /// </summary>
    private void OnCloseBillModalClick()
    {
        // Closing only hides the modal; BillResult stays until the next opening clears it.
        vBillModalVisible = false;
    }

    /// <summary>
    /// 查询对账单文件
    /// </summary>
    private async Task OnQueryBillClick()
    {
        // A null date stops before any call and before BillLoading is set, so the button never
        // enters its loading state.
        if (vBillDate is null)
        {
            await Message.Warning("请选择交易日期");
            return;
        }

        BillLoading = true;
        try
        {
            // BillResult is stored even when Ok is false, so the body shows either the returned
            // files or the message alert. An error toast is added only when Ok is false and
            // Message is not empty.
            BillResult = await PayService.FileQueryAsync(vBillDate.Value, vBillType);
            if (!BillResult.Ok && !string.IsNullOrEmpty(BillResult.Message))
            {
                await Message.Error(BillResult.Message);
            }
        }
        catch (Exception ex)
        {
            // On an exception, BillResult keeps its prior value, which is null right after
            // opening, so the body shows only the form.
            await Message.Error($"对账单查询失败：{ex.Message}");
        }
        finally
        {
            // The finally block returns the button to its normal state after both success and an
            // exception.
            BillLoading = false;
        }
    }

    /// <summary>
    /// 获取对账单类型名称
    /// </summary>
    private static string? GetBillTypeName(string? billType) => billType switch
    {
        "TRADE_BILL" => "交易对账单",
        "SETTLE_BILL" => "结算对账单",
        "WITHDRAWAL_BILL" => "出金对账单",
        _ => billType
    };

    /// <summary>
    /// 获取任务状态名称
    /// </summary>
    private static string? GetTaskStatName(string? taskStat) => taskStat switch
    {
        "S" => "已生成",
        "F" => "生成失败",
        "I" => "排队中",
        "P" => "生成中",
        "DP" => "生成中",
        "FP" => "生成中",
        _ => taskStat
    };

    #endregion
}
