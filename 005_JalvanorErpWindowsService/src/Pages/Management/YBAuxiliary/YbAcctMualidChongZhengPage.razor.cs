/*
 * A management page that lists pending rows from YbBillLogDal in a virtualized table without
 * paging, and gives each row a link that runs a reversal against the injected Si service. Loading
 * happens on first initialization and when the refresh button is clicked. A reversal checks the
 * row's setlId and mdtrtId and the current login, then calls Login and AcctMulaidBindReversal in
 * turn on one shared SiInterfaceParameter. It stops at the first non-empty Output.Error and
 * reloads the list after a success. The Loading and Reversing flags drive the button spinner and a
 * full overlay; each is set before its work and cleared in a finally block, with a re-render
 * through InvokeAsync(StateHasChanged).
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    /// <summary>
    /// 管理端 - 医保辅助功能 - 账户共济结算冲正页面
    /// 页面加载自动查询待冲正列表，进行冲正操作
    /// </summary>
    [Route("/management/yb/acct-mualid-chongzheng")]
    public class YbAcctMualidChongZhengPage : ComponentBase
    {
        /// <summary>
        /// Dependency injection fills the injected properties before OnInitializedAsync runs, so
        /// the null! initializers only silence nullability warnings.
        /// </summary>
        [Inject]
        private YbBillLogDal YbBillLogDal { get; set; } = null!;

        [Inject]
        private IMedicalSiService Si { get; set; } = null!;

        [Inject]
        private ICurrentUser CurrentUser { get; set; } = null!;

        [Inject]
        private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// LoadData replaces this list as a whole rather than editing it, so a failed load leaves
        /// the previous rows on screen.
        /// </summary>
        private List<YbAcctMualidCallLogEntity> TableData = new();
        private bool Loading;
        /// <summary>
        /// Reversing stays true for the whole reversal, including the reload that follows a
        /// success.
        /// </summary>
        private bool Reversing;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">账户共济结算冲正</div>\n    ");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "ButtonContent", (RenderFragment)RenderButtons);
                frame.AddAttribute(5, "TableContent", (RenderFragment)RenderTable);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Button>(0);
            builder.AddAttribute(1, "Type", "primary");
            // The Loading value is passed so the button shows its own spinner while a load is
            // running.
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadData));
            builder.AddAttribute(3, "Loading", Loading);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(5, "刷新待冲正列表")));
            builder.CloseComponent();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<YbAcctMualidCallLogEntity>>(0);
            builder.AddAttribute(1, "ColumnMinWidth", (int?)220);
            builder.AddAttribute(2, "Items", (IEnumerable<YbAcctMualidCallLogEntity>)TableData);
            builder.AddAttribute(3, "IsStriped", true);
            builder.AddAttribute(4, "IsBordered", true);
            builder.AddAttribute(5, "ShowEmpty", true);
            builder.AddAttribute(6, "EmptyText", "暂无待冲正的账户共济代支结算");
            builder.AddAttribute(7, "IsMultipleSelect", false);
            builder.AddAttribute(8, "ShowToolbar", false);
            builder.AddAttribute(9, "ShowSearch", false);
            builder.AddAttribute(10, "ShowExtendButtons", false);
            builder.AddAttribute(11, "ShowDefaultButtons", false);
            builder.AddAttribute(12, "IsPagination", false);
            builder.AddAttribute(13, "ClickToSelect", true);
            builder.AddAttribute(14, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(15, "Height", (int?)600);
            // The fragment runs once per row, so each setter writes back into that row's entity
            // object.
            builder.AddAttribute(16, "TableColumns", (RenderFragment<YbAcctMualidCallLogEntity>)(context => columns =>
            {
                // Only this column gets a fixed width (190); the others pass null, so RenderColumn
                // adds no Width attribute.
                RenderColumn(columns, 17, "结算时间", 190, context.setltime, v => context.setltime = v, () => context.setltime);
                RenderColumn(columns, 18, "就诊ID", null, context.mdtrtId, v => context.mdtrtId = v, () => context.mdtrtId);
                RenderColumn(columns, 19, "结算ID", null, context.setlId, v => context.setlId = v, () => context.setlId);

                columns.OpenComponent<TableColumn<YbAcctMualidCallLogEntity, string>>(20);
                columns.AddAttribute(21, "Text", "操作");
                columns.AddAttribute(22, "Width", (int?)110);
                columns.AddAttribute(23, "Fixed", true);
                // The action column binds to Id only so that Field and FieldExpression have
                // values; the template below renders a link and never shows Id.
                columns.AddAttribute(24, "Field", context.Id);
                columns.AddAttribute(25, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.Id = v));
                columns.AddAttribute(26, "FieldExpression", (Expression<Func<string>>)(() => context.Id));
                columns.AddAttribute(27, "Template", (RenderFragment<TableColumnContext<YbAcctMualidCallLogEntity, string>>)(item => action =>
                {
                    action.OpenElement(28, "div");
                    action.AddAttribute(29, "class", "action-btns");
                    action.OpenElement(30, "a");
                    action.AddAttribute(31, "class", "btn-action-delete");
                    // item.Row is nullable, and OnReversalClick handles the null case.
                    action.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReversalClick(item.Row)));
                    action.AddMarkupContent(33, "账户代支冲正");
                    action.CloseElement();
                    action.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();

            // The overlay covers the table while either flag is set. When both are set, as during
            // the reload after a successful reversal, the text shows the reversing message.
            if (Loading || Reversing)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "dx-grid-loading-overlay");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "dx-grid-loading-box");
                builder.AddMarkupContent(38, "<div class=\"dx-grid-loading-spinner\"></div>\n                        ");
                builder.OpenElement(39, "span");
                builder.AddContent(40, Reversing ? "正在冲正..." : "数据加载中...");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Each column is told apart by the caller's sequence number, so the attribute sequence
        /// numbers inside can stay fixed at 100–104.
        /// </summary>
        private void RenderColumn(RenderTreeBuilder builder, int sequence, string text, int? width, string value,
            Action<string> setter, Expression<Func<string>> expression)
        {
            builder.OpenComponent<TableColumn<YbAcctMualidCallLogEntity, string>>(sequence);
            builder.AddAttribute(100, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(101, "Width", width);
            }
            builder.AddAttribute(102, "Field", value);
            builder.AddAttribute(103, "FieldChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.AddAttribute(104, "FieldExpression", expression);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            // The flag is set and a render is forced before the query starts, so the overlay
            // appears while the query runs.
            Loading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                // Task.Run moves the synchronous DAL call off the rendering context; the awaited
                // result then replaces TableData.
                TableData = await Task.Run(() => YbBillLogDal.ListAcctMualidCallLogPending());
            }
            catch (Exception ex)
            {
                await Message.Error("加载待冲正列表失败: " + ex.Message);
            }
            finally
            {
                // This runs on success and on failure alike, so the overlay and button spinner
                // always clear.
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task OnReversalClick(YbAcctMualidCallLogEntity? item)
        {
            // No service call is made for a null row, or for a setlId or mdtrtId that is empty or
            // only whitespace; for example, "  " counts as missing.
            if (item == null || string.IsNullOrWhiteSpace(item.setlId) || string.IsNullOrWhiteSpace(item.mdtrtId))
            {
                await Message.Warning("冲正信息缺失（就诊ID / 结算ID）");
                return;
            }
            if (!CurrentUser.IsAuthenticated)
            {
                await Message.Warning("当前未登录，无法调用医保中心");
                return;
            }

            Reversing = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // The same parameter object is passed by ref to both calls. Each call may replace
                // it, and the fields set after Login are read by the reversal call.
                var para = new SiInterfaceParameter();
                await Task.Run(() => ((ISiInterfaceUtility)Si).Login(ref para));
                // A non-empty Output.Error counts as failure. The return still passes through
                // finally, so Reversing is cleared.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("医保签到失败: " + para.Output.Error);
                    return;
                }

                // Surrounding spaces are trimmed before sending; for example, " 123 " becomes
                // "123".
                para.SettlementNumber = item.setlId.Trim();
                para.HospitalNumber = item.mdtrtId.Trim();
                await Task.Run(() => Si.AcctMulaidBindReversal(ref para));
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("账户代支结算冲正失败: " + para.Output.Error);
                    return;
                }

                await Message.Success("账户代支结算冲正成功！");
                // The list is reloaded so the reversed row can drop out if the DAL no longer
                // reports it as pending.
                await LoadData();
            }
            catch (Exception ex)
            {
                // This catches exceptions thrown by either call or by the reload; errors reported
                // through Output.Error are handled above instead.
                await Message.Error("冲正失败: " + ex.Message);
            }
            finally
            {
                Reversing = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
