/*
 * Shows the upload queue held by YbUploadQueueDal as a filtered, paged table, with per-status
 * counts, a button that runs one full upload pass and a per-row upload action. BuildRenderTree
 * hands four fragment builders to ListPageLayout. Those builders read the shared filter fields,
 * TableData, Counts and vPagerInfo, and their input callbacks write back into the same fields.
 * Every reload goes through BindingDataSource, which queries one page and then the counts. Search,
 * reset and the upload handlers first adjust the filters or queue state, then reload, then call
 * StateHasChanged so the new data is drawn.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataCollection;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Medical
{
    [Route("/management/medical/report-queue")]
    public class YbReportQueueList : ComponentBase
    {
        [Inject]
        private AppMessageService Message { get; set; } = null!;

        [Inject]
        private IMedicalDataCollectionService MedicalDataCollection { get; set; } = null!;

        [Inject]
        private YbUploadQueueDal YbUploadQueueDal { get; set; } = null!;

        /// <summary>
        /// Passed only to the status-count and reset-failed calls, not to GetPagedAsync, so the
        /// counts and the listed rows can cover different record sets.
        /// </summary>
        private const string AreaCode = "HLJ";

        /// <summary>
        /// True only while BindingDataSource runs; BuildTableContent draws a spinner overlay over
        /// the grid while it is set.
        /// </summary>
        private bool Loading;

        /// <summary>
        /// Replaced as a whole on each successful load and never null, because a null result
        /// becomes an empty list.
        /// </summary>
        private List<YbUploadQueueEntity> TableData = [];

        /// <summary>
        /// Filter fields below are written by the search inputs' change callbacks and read by
        /// BindingDataSource; empty strings, NONE and the month-start/today-end dates are the
        /// values restored by reset.
        /// </summary>
        private string vBillCode = string.Empty;
        private string vStatus = string.Empty;
        private YbReportType vReportType = YbReportType.NONE;
        private DateTime? vStartDate;
        private DateTime? vEndDate;

        /// <summary>
        /// PageIndex is 1-based. Total is overwritten from the query result and only drives the
        /// pager display.
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0,
        };

        /// <summary>
        /// Filled by a separate call after the page query, so if that query throws, the previous
        /// counts stay on screen.
        /// </summary>
        private (int Pending, int Processing, int Success, int Failed) Counts;

        /// <summary>
        /// Sequence numbers in these builders are fixed literals so Blazor's diff can match frames
        /// between renders; a computed or reused number in the same scope would break that
        /// matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">进销存上报队列</div>");
                frame.OpenComponent<ListPageLayout>(3);
                // Each section is a separate RenderFragment, so each builder starts its own
                // sequence numbering at 0 without clashing with this one.
                frame.AddAttribute(4, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(5, "ButtonContent", (RenderFragment)BuildButtonContent);
                frame.AddAttribute(6, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(7, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

            b.OpenComponent<Shared.Components.DateRangePicker>(2);
            // Any change to the date range runs a full search at once (page reset to 1), while the
            // Start/End callbacks only store the picked values.
            b.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            b.AddAttribute(4, "StartValue", vStartDate);
            b.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
            b.AddAttribute(6, "EndValue", vEndDate);
            b.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Input<string>>(8);
            b.AddAttribute(9, "Placeholder", "单据号");
            b.AddAttribute(10, "Style", "width: 180px;");
            b.AddAttribute(11, "Value", vBillCode);
            b.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vBillCode = v));
            // Value, ValueChanged and ValueExpression together are what @bind-Value would emit;
            // the input component needs the expression to identify the bound field.
            b.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vBillCode));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Select<string, string>>(14);
            b.AddAttribute(15, "Placeholder", "状态");
            b.AddAttribute(16, "Style", "width: 130px;");
            b.AddAttribute(17, "AllowClear", true);
            b.AddAttribute(18, "Value", vStatus);
            // Clearing the select can write null here, which is why BindingDataSource falls back
            // to an empty string.
            b.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vStatus = v));
            b.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => vStatus));
            b.AddAttribute(21, "SelectOptions", (RenderFragment)(options =>
            {
                // These option values must match the status strings handled in the table's status
                // switch and the "failed" color check, or rows render as raw, uncolored text.
                AddOption(options, "pending", "待上报");
                AddOption(options, "processing", "处理中");
                AddOption(options, "success", "成功");
                AddOption(options, "failed", "失败");
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Select<YbReportType, YbReportType>>(22);
            b.AddAttribute(23, "Placeholder", "报文类型");
            b.AddAttribute(24, "Style", "width: 150px;");
            b.AddAttribute(25, "AllowClear", true);
            // NONE has no option below and acts as the "no type chosen" value that reset restores.
            b.AddAttribute(26, "Value", vReportType);
            b.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<YbReportType>(this, v => vReportType = v));
            b.AddAttribute(28, "ValueExpression", (Expression<Func<YbReportType>>)(() => vReportType));
            b.AddAttribute(29, "SelectOptions", (RenderFragment)(options =>
            {
                AddOption(options, YbReportType.PURCHASER, "采购购进(3503)");
                AddOption(options, YbReportType.PURCHASE_RETURN, "采购退出(3504)");
                AddOption(options, YbReportType.SALER, "销售(3505)");
                AddOption(options, YbReportType.SALRE_RETURN, "销售退入(3506)");
                AddOption(options, YbReportType.CHANGE, "库存变更(3502)");
                AddOption(options, YbReportType.FEE_DETAIL, "费用明细(4201)");
                AddOption(options, YbReportType.INVENTORY, "盘存(3501)");
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(30);
            b.AddAttribute(31, "Type", "primary");
            // Same handler as the date picker, so a manual search also returns to page 1.
            b.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            b.AddAttribute(33, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(34, "查询")));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(35);
            b.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            b.AddAttribute(37, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(38, "重置")));
            b.CloseComponent();

            b.CloseElement();
        }

        private void BuildButtonContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "flex gap-3 items-center");
            // Each AddCount call gets its own outer sequence number and opens a region, so the
            // identical inner numbers 0–5 never collide between calls.
            AddCount(b, 2, "待上报 ", "#1677ff", Counts.Pending);
            AddCount(b, 3, "处理中 ", "#722ed1", Counts.Processing);
            AddCount(b, 4, "成功 ", "#52c41a", Counts.Success);
            AddCount(b, 5, "失败 ", "#fa541c", Counts.Failed);

            // The button has no click handler of its own; the upload runs only from the
            // Popconfirm's OnConfirm.
            b.OpenComponent<AntDesign.Popconfirm>(6);
            b.AddAttribute(7, "Title", "立即执行一次上报？待上报 + 失败 的记录会一并尝试上传（遵循类型开关与起始时间）。");
            b.AddAttribute(8, "OnConfirm", EventCallback.Factory.Create<MouseEventArgs>(this, OnManualUploadClick));
            b.AddAttribute(9, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<AntDesign.Button>(10);
                c.AddAttribute(11, "Type", "primary");
                c.AddAttribute(12, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(13, "手动执行上报")));
                c.CloseComponent();
            }));
            b.CloseComponent();

            b.CloseElement();
        }

        private void BuildTableContent(RenderTreeBuilder b)
        {
            // Built-in paging, toolbar and buttons are off because paging is server-side through
            // ListPagePagination. The grid only shows the current page, virtual-scrolled at a 42px
            // row height inside 600px.
            b.OpenComponent<BB.Table<YbUploadQueueEntity>>(0);
            b.AddAttribute(1, "ColumnMinWidth", 320);
            b.AddAttribute(2, "Items", TableData);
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
            b.AddAttribute(13, "ScrollMode", BB.ScrollMode.Virtual);
            b.AddAttribute(14, "RowHeight", 42f);
            b.AddAttribute(15, "Height", 600);
            // For each row context, every column gets the row's value, a setter and an expression,
            // mirroring @bind-Field; a template, when given, replaces the default cell text.
            b.AddAttribute(16, "TableColumns", (RenderFragment<YbUploadQueueEntity>)(context => columns =>
            {
                AddColumn(columns, 0, "入队时间", 160, BB.Alignment.Center,
                    context.CreationTime, v => context.CreationTime = v, () => context.CreationTime,
                    item => cell =>
                    {
                        cell.OpenElement(0, "span");
                        cell.AddAttribute(1, "class", "cell-datetime");
                        // CreationTime is always formatted, while ReportTime below is nullable and
                        // shows "-" when unset.
                        cell.AddContent(2, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        cell.CloseElement();
                    });

                AddColumn(columns, 1, "单据类型", 100, BB.Alignment.Center,
                    context.OrderType, v => context.OrderType = v, () => context.OrderType,
                    item => cell => RenderTag(cell, null, OrderTypeText(item.Row.OrderType)));

                AddColumn(columns, 2, "报文类型", 130, BB.Alignment.Center,
                    context.ReportType, v => context.ReportType = v, () => context.ReportType,
                    item => cell => RenderTag(cell, "blue", ReportTypeText(item.Row.ReportType)));

                AddColumn(columns, 3, "单据号", 180, null,
                    context.BillCode, v => context.BillCode = v, () => context.BillCode);

                AddColumn(columns, 4, "状态", 90, BB.Alignment.Center,
                    context.UploadStatus, v => context.UploadStatus = v, () => context.UploadStatus,
                    item => cell =>
                    {
                        // Statuses outside the four known strings fall to the default branch,
                        // shown as their raw text in an uncolored tag.
                        switch (item.Row.UploadStatus)
                        {
                            case "pending":
                                RenderTag(cell, "default", "待上报");
                                break;
                            case "processing":
                                RenderTag(cell, "purple", "处理中");
                                break;
                            case "success":
                                RenderTag(cell, "green", "成功");
                                break;
                            case "failed":
                                RenderTag(cell, "red", "失败");
                                break;
                            default:
                                RenderTag(cell, null, item.Row.UploadStatus);
                                break;
                        }
                    });

                AddColumn(columns, 5, "重试", 70, BB.Alignment.Center,
                    context.RetryCount, v => context.RetryCount = v, () => context.RetryCount,
                    item => cell => cell.AddContent(0, item.Row.RetryCount.GetValueOrDefault()));

                AddColumn(columns, 6, "上报时间", 160, BB.Alignment.Center,
                    context.ReportTime, v => context.ReportTime = v, () => context.ReportTime,
                    item => cell =>
                    {
                        cell.OpenElement(0, "span");
                        cell.AddAttribute(1, "class", "cell-datetime");
                        cell.AddContent(2, item.Row.ReportTime.HasValue ? item.Row.ReportTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "-");
                        cell.CloseElement();
                    });

                AddColumn(columns, 7, "结果 / 错误信息", null, null,
                    context.ErrorMsg, v => context.ErrorMsg = v, () => context.ErrorMsg,
                    item => cell =>
                    {
                        cell.OpenElement(0, "span");
                        // Red only for failed rows; every other status gets grey, even when an
                        // error message is present.
                        cell.AddAttribute(1, "style", "color:" + (item.Row.UploadStatus == "failed" ? "#fa541c" : "#999"));
                        cell.AddContent(2, string.IsNullOrEmpty(item.Row.ErrorMsg) ? "-" : item.Row.ErrorMsg);
                        cell.CloseElement();
                    });

                // Bound to Id only to satisfy the column's generic field; the template replaces
                // the display with the upload action, and isFixed pins the column.
                AddColumn(columns, 8, "操作", 90, BB.Alignment.Center,
                    context.Id, v => context.Id = v, () => context.Id,
                    item => cell =>
                    {
                        cell.OpenComponent<AntDesign.Popconfirm>(0);
                        cell.AddAttribute(1, "Title", "立即上报该记录（绕过类型开关与起始时间）？");
                        // The lambda captures this cell's row, so the confirm always uploads the
                        // record it was rendered for.
                        cell.AddAttribute(2, "OnConfirm", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUploadRowClick(item.Row)));
                        cell.AddAttribute(3, "ChildContent", (RenderFragment)(link =>
                        {
                            link.OpenElement(4, "a");
                            link.AddAttribute(5, "class", "btn-action-edit");
                            // Blocks the anchor's default navigation so the click only opens the
                            // Popconfirm.
                            link.AddEventPreventDefaultAttribute(6, "onclick", true);
                            link.AddContent(7, "上报");
                            link.CloseElement();
                        }));
                        cell.CloseComponent();
                    },
                    isFixed: true);
            }));
            b.CloseComponent();

            if (Loading)
            {
                // Added after the table with its own sequence number, so it overlays the grid
                // without changing the table's frames.
                b.AddMarkupContent(17, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        private void BuildPaginationContent(RenderTreeBuilder b)
        {
            b.OpenComponent<ListPagePagination>(0);
            b.AddAttribute(1, "Total", vPagerInfo.Total);
            // The reload reads vPagerInfo.PageIndex and PageSize, so it uses whatever values the
            // two Changed callbacks below have stored by the time it runs.
            b.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            b.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            b.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            b.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            b.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            b.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // 默认日期范围：当月1号到当天
            vStartDate = DateInitService.GetMonthStart();
            vEndDate = DateInitService.GetTodayEnd();
            // First load runs with the default date range and every other filter empty.
            await BindingDataSource();
        }

        /// <summary>
        /// Queries one page with the current filters, then the status counts. OrderType is always
        /// NONE here because the page has no order-type filter. On error, the message is shown and
        /// TableData, Total and Counts keep their earlier values. The method never calls
        /// StateHasChanged itself, so the calling handlers do it.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                var (items, total) = await YbUploadQueueDal.GetPagedAsync(
                    vStatus ?? string.Empty,
                    OrderType.NONE,
                    vReportType,
                    vBillCode ?? string.Empty,
                    vStartDate,
                    vEndDate,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize);

                TableData = items ?? [];
                // The DAL total is narrowed to int for the pager.
                vPagerInfo.Total = (int)total;
                // Runs only if the page query succeeded; a failure there skips the count refresh
                // entirely.
                Counts = await YbUploadQueueDal.GetStatusCountsAsync(AreaCode);
            }
            catch (Exception exc)
            {
                await Message.Error($"加载上报队列失败：{exc.Message}");
            }
            finally
            {
                Loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Changed filters can shrink the result, so staying on, say, page 5 of a now 2-page
            // result would show nothing; the search always restarts at page 1.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        private async Task OnResetClick()
        {
            vBillCode = string.Empty;
            vStatus = string.Empty;
            vReportType = YbReportType.NONE;
            // Same defaults as OnInitializedAsync, so reset returns the page to its first-load
            // state.
            vStartDate = DateInitService.GetMonthStart();
            vEndDate = DateInitService.GetTodayEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        /// <summary>进销存上报-手动执行：失败记录重置为待上报后立即执行一次上报。</summary>
        private async Task OnManualUploadClick()
        {
            try
            {
                // Failed rows are moved back to pending first, so the following upload pass picks
                // them up together with the existing pending rows.
                await YbUploadQueueDal.ResetAllFailedToPendingAsync(AreaCode);
                var r = await MedicalDataCollection.AutoUploadAsync(true);
                // A skipped run is shown as a warning rather than an error, and the list is still
                // reloaded.
                if (r.Skipped)
                {
                    await Message.Warning(r.Message);
                }
                else
                {
                    await Message.Success($"已执行一次上报：{r.Message}");
                }
                await BindingDataSource();
                StateHasChanged();
            }
            catch (Exception exc)
            {
                await Message.Error($"执行上报失败：{exc.Message}");
            }
        }

        /// <summary>进销存上报-单条上报。</summary>
        private async Task OnUploadRowClick(YbUploadQueueEntity row)
        {
            try
            {
                // Uploads by Id only; the row's other fields are not sent from here.
                var r = await MedicalDataCollection.ReportSingleAsync(row.Id);
                if (r.Skipped)
                {
                    await Message.Warning(r.Message);
                }
                else
                {
                    await Message.Success(r.Message);
                }
                await BindingDataSource();
                StateHasChanged();
            }
            catch (Exception exc)
            {
                await Message.Error($"上报失败：{exc.Message}");
            }
        }

        /// <summary>
        /// Values not listed fall back to the enum name, and NONE shows a dash.
        /// </summary>
        private static string OrderTypeText(OrderType t) => t switch
        {
            OrderType.PUR => "采购入库",
            OrderType.PURM => "采购退出",
            OrderType.SAL => "销售",
            OrderType.SALM => "销售退入",
            OrderType.NONE => "—",
            _ => t.ToString(),
        };

        /// <summary>
        /// Same fallback as OrderTypeText: values not listed show their enum name.
        /// </summary>
        private static string ReportTypeText(YbReportType t) => t switch
        {
            YbReportType.PURCHASER => "采购购进",
            YbReportType.PURCHASE_RETURN => "采购退出",
            YbReportType.SALER => "销售",
            YbReportType.SALRE_RETURN => "销售退入",
            YbReportType.CHANGE => "库存变更",
            YbReportType.FEE_DETAIL => "费用明细",
            YbReportType.INVENTORY => "盘存",
            _ => t.ToString(),
        };

        /// <summary>
        /// The value type serves as both item and value type of the option, matching the
        /// Select&lt;T, T&gt; instances above.
        /// </summary>
        private static void AddOption<TValue>(RenderTreeBuilder b, TValue value, string label)
        {
            b.OpenComponent<AntDesign.SelectOption<TValue, TValue>>(0);
            b.AddAttribute(1, "Value", value);
            b.AddAttribute(2, "Label", label);
            b.CloseComponent();
        }

        private static void AddCount(RenderTreeBuilder b, int seq, string label, string color, int count)
        {
            // The region gives this span its own sequence scope. For example, a call with seq 2
            // and count 7 renders the label "待上报 " followed by a bold, colored 7.
            b.OpenRegion(seq);
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "text-slate-500");
            b.AddContent(2, label);
            b.OpenElement(3, "b");
            b.AddAttribute(4, "style", "color:" + color);
            b.AddContent(5, count);
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        private static void RenderTag(RenderTreeBuilder b, string? color, string? text)
        {
            b.OpenComponent<AntDesign.Tag>(0);
            // With no color attribute the Tag uses its default look, as for order-type tags and
            // unknown statuses.
            if (color != null)
            {
                b.AddAttribute(1, "Color", color);
            }
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(3, text)));
            b.CloseComponent();
        }

        /// <summary>
        /// Wraps one TableColumn in a region keyed by seq, so every column can reuse inner numbers
        /// 0–8. Width, Align, Fixed and Template are added only when supplied; without a template,
        /// as for the bill-code column, the table shows the field value itself.
        /// </summary>
        private void AddColumn<TType>(
            RenderTreeBuilder b,
            int seq,
            string text,
            int? width,
            BB.Alignment? align,
            TType field,
            Action<TType> setField,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<BB.TableColumnContext<YbUploadQueueEntity, TType>>? template = null,
            bool isFixed = false)
        {
            b.OpenRegion(seq);
            b.OpenComponent<BB.TableColumn<YbUploadQueueEntity, TType>>(0);
            b.AddAttribute(1, "Text", text);
            if (width.HasValue)
            {
                b.AddAttribute(2, "Width", width.Value);
            }
            if (align.HasValue)
            {
                b.AddAttribute(3, "Align", align.Value);
            }
            if (isFixed)
            {
                b.AddAttribute(4, "Fixed", true);
            }
            b.AddAttribute(5, "Field", field);
            // Turns the plain setter into an EventCallback bound to this component, matching what
            // @bind-Field would produce.
            b.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setField));
            b.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                b.AddAttribute(8, "Template", template);
            }
            b.CloseComponent();
            b.CloseRegion();
        }
    }
}
