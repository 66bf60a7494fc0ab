/*
 * Builds the settlement ledger grid of YbPosTradeArchivePage in C# as a RenderFragment rather than
 * as Razor markup. SettleIsStandard picks one of two BootstrapBlazor tables. One is bound to
 * SettleStandardData of setlinfo rows. The other is bound to SettleHljData of setlinfo_15203 rows
 * and adds a data-source tag and a fixed action column. Both tables declare all their columns
 * through the local AddColumn helper and draw status badges through AddTag, and amounts are shown
 * via the page's FormatAmount. Rows not marked local offer a link that passes the row to
 * OnAppendToLocalClick, and SettleLoading adds a spinner overlay after whichever table is shown.
 */
using System;
using System.Linq.Expressions;

using BootstrapBlazor.Components;

using Jalvanor.Erp.Models.YiBao.SdkDto;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 收付费档案查询台账维护页面
/// </summary>
public partial class YbPosTradeArchivePage
{
    #region 结算台账表格渲染

    /// <summary>
    /// 渲染结算台账表格（标准医疗与本地补充两种列定义）
    /// </summary>
    private RenderFragment RenderSettlementTable()
    {
        // Emits one TableColumn for a row type TItem and a bound property of type TField. field,
        // fieldChanged and fieldExpression give the column its value, a setter and the expression
        // that identifies the property. template, when given, replaces the default cell text with
        // custom content. Callers pass a distinct sequence per column so the renderer can tell
        // columns apart between renders.
        void AddColumn<TItem, TField>(RenderTreeBuilder builder, int sequence, string text, int width,
            Alignment? align, TField field, Action<TField> fieldChanged, Expression<Func<TField>> fieldExpression,
            RenderFragment<TableColumnContext<TItem, TField>> template = null, bool isFixed = false)
        {
            // The region gives each column its own sequence scope, so the numbers 0 to 8 below can
            // repeat for every column without clashing in the render tree diff.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<TItem, TField>>(0);
            builder.AddAttribute(1, "Text", text);
            // The width is cast to int? so the boxed attribute value fits the column's nullable
            // Width parameter.
            builder.AddAttribute(2, "Width", (int?)width);
            // Fixed and Align are written only when requested, which leaves the table's own
            // defaults in place for the other columns.
            if (isFixed)
            {
                builder.AddAttribute(3, "Fixed", true);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(4, "Align", align);
            }
            builder.AddAttribute(5, "Field", field);
            // Binding the callback to this makes the page the receiver, so the page re-renders
            // after a cell value is set through the column.
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            // Without a template the column shows the bound field's value; with one, the template
            // draws the cell, as in the index, amount and tag columns.
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        // Renders an AntDesign Tag in the given colour with plain text as its only child. It is
        // wrapped in a region for the same reason as AddColumn, so the if and else branches below
        // can each pass a small sequence number.
        void AddTag(RenderTreeBuilder builder, int sequence, string color, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Tag>(0);
            builder.AddAttribute(1, "Color", color);
            // ChildContent must be a RenderFragment, so the text is wrapped in a fragment that
            // writes it as a single content node.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        // The returned fragment is evaluated on each render of the page, so switching
        // SettleIsStandard or replacing the data lists takes effect at the next render.
        return __builder =>
        {
            // The two branches use separate sequence ranges, 0 to 14 here and 20 to 34 below. This
            // keeps the diff from matching a Table<setlinfo> against a Table<setlinfo_15203> when
            // the mode flips.
            if (SettleIsStandard)
            {
                __builder.OpenComponent<BootstrapBlazor.Components.Table<setlinfo>>(0);
                __builder.AddAttribute(1, "Items", SettleStandardData);
                __builder.AddAttribute(2, "IsBordered", true);
                __builder.AddAttribute(3, "ShowEmpty", true);
                __builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
                __builder.AddAttribute(5, "IsMultipleSelect", false);
                __builder.AddAttribute(6, "ShowToolbar", false);
                __builder.AddAttribute(7, "ShowSearch", false);
                __builder.AddAttribute(8, "ShowExtendButtons", false);
                __builder.AddAttribute(9, "ShowDefaultButtons", false);
                __builder.AddAttribute(10, "IsPagination", false);
                __builder.AddAttribute(11, "ClickToSelect", true);
                // Virtual scrolling with a fixed 600 pixel height and no pagination renders only
                // the visible rows of the full list.
                __builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
                __builder.AddAttribute(13, "Height", (int?)600);
                // TableColumns is a template over one row context. The lambdas below close over
                // context only to give each column its type and bound property, while cell
                // templates read the actual row from item.Row.
                __builder.AddAttribute(14, "TableColumns", (RenderFragment<setlinfo>)(context => columns =>
                {
                    // The index column is bound to setl_id only to satisfy the column's field
                    // parameters. Its cell shows the row's position plus one. For the third row
                    // IndexOf returns 2, so the cell shows 3. A row that IndexOf cannot find would
                    // show 0, and rows that compare equal all show the position of the first
                    // match.
                    AddColumn<setlinfo, string>(columns, 0, "序号", 60, Alignment.Center,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id,
                        item => cell => cell.AddContent(0, SettleStandardData.IndexOf(item.Row) + 1));

                    AddColumn<setlinfo, string>(columns, 1, "结算ID", 180, null,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id);

                    AddColumn<setlinfo, string>(columns, 2, "就诊ID", 180, null,
                        context.mdtrt_id, v => context.mdtrt_id = v, () => context.mdtrt_id);

                    AddColumn<setlinfo, string>(columns, 3, "人员编号", 140, null,
                        context.psn_no, v => context.psn_no = v, () => context.psn_no);

                    AddColumn<setlinfo, string>(columns, 4, "人员姓名", 120, null,
                        context.psn_name, v => context.psn_name = v, () => context.psn_name);

                    AddColumn<setlinfo, string>(columns, 5, "性别", 80, null,
                        context.gend, v => context.gend = v, () => context.gend);

                    AddColumn<setlinfo, string>(columns, 6, "年龄", 80, null,
                        context.age, v => context.age = v, () => context.age);

                    AddColumn<setlinfo, string>(columns, 7, "险种类型", 120, null,
                        context.insutype, v => context.insutype = v, () => context.insutype);

                    AddColumn<setlinfo, string>(columns, 8, "医疗类别", 120, null,
                        context.med_type, v => context.med_type = v, () => context.med_type);

                    AddColumn<setlinfo, string>(columns, 9, "清算类别", 120, null,
                        context.clr_type, v => context.clr_type = v, () => context.clr_type);

                    AddColumn<setlinfo, string>(columns, 10, "结算时间", 160, null,
                        context.setl_time, v => context.setl_time = v, () => context.setl_time);

                    // Amount columns are typed decimal and right-aligned, and their cells show
                    // FormatAmount's text instead of the raw decimal.
                    AddColumn<setlinfo, decimal>(columns, 11, "医疗费总额", 120, Alignment.Right,
                        context.medfee_sumamt, v => context.medfee_sumamt = v, () => context.medfee_sumamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.medfee_sumamt)));

                    AddColumn<setlinfo, decimal>(columns, 12, "基金支付总额", 130, Alignment.Right,
                        context.fund_pay_sumamt, v => context.fund_pay_sumamt = v, () => context.fund_pay_sumamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.fund_pay_sumamt)));

                    AddColumn<setlinfo, decimal>(columns, 13, "个人支付金额", 120, Alignment.Right,
                        context.psn_pay, v => context.psn_pay = v, () => context.psn_pay,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.psn_pay)));

                    AddColumn<setlinfo, decimal>(columns, 14, "个人账户支出", 130, Alignment.Right,
                        context.acct_pay, v => context.acct_pay = v, () => context.acct_pay,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.acct_pay)));

                    AddColumn<setlinfo, decimal>(columns, 15, "现金支付金额", 120, Alignment.Right,
                        context.cash_payamt, v => context.cash_payamt = v, () => context.cash_payamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.cash_payamt)));

                    AddColumn<setlinfo, decimal>(columns, 16, "余额", 110, Alignment.Right,
                        context.balc, v => context.balc = v, () => context.balc,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.balc)));

                    AddColumn<setlinfo, string>(columns, 17, "退费结算", 100, null,
                        context.refd_setl_flag, v => context.refd_setl_flag = v, () => context.refd_setl_flag,
                        item => cell =>
                        {
                            // Only the exact string "1" counts as refunded. Any other value,
                            // including null or an empty string, is shown as the green normal tag.
                            if (item.Row.refd_setl_flag == "1")
                            {
                                // The two branches pass different sequences, 0 and 1, because
                                // Blazor expects distinct sequence numbers for distinct source
                                // positions even when only one is ever emitted.
                                AddTag(cell, 0, "red", "已退费");
                            }
                            else
                            {
                                AddTag(cell, 1, "green", "正常");
                            }
                        });

                    AddColumn<setlinfo, string>(columns, 18, "发票号", 140, null,
                        context.invono, v => context.invono = v, () => context.invono);

                    AddColumn<setlinfo, string>(columns, 19, "经办人", 120, null,
                        context.opter_name, v => context.opter_name = v, () => context.opter_name);

                    AddColumn<setlinfo, string>(columns, 20, "经办时间", 160, null,
                        context.opt_time, v => context.opt_time = v, () => context.opt_time);
                }));
                __builder.CloseComponent();
            }
            else
            {
                // Starting at 20 keeps this component's sequence apart from the standard table's,
                // as explained at the branch above.
                __builder.OpenComponent<BootstrapBlazor.Components.Table<setlinfo_15203>>(20);
                __builder.AddAttribute(21, "Items", SettleHljData);
                __builder.AddAttribute(22, "IsBordered", true);
                __builder.AddAttribute(23, "ShowEmpty", true);
                __builder.AddAttribute(24, "EmptyText", "未查询到相关数据");
                __builder.AddAttribute(25, "IsMultipleSelect", false);
                __builder.AddAttribute(26, "ShowToolbar", false);
                __builder.AddAttribute(27, "ShowSearch", false);
                __builder.AddAttribute(28, "ShowExtendButtons", false);
                __builder.AddAttribute(29, "ShowDefaultButtons", false);
                __builder.AddAttribute(30, "IsPagination", false);
                __builder.AddAttribute(31, "ClickToSelect", true);
                __builder.AddAttribute(32, "ScrollMode", ScrollMode.Virtual);
                __builder.AddAttribute(33, "Height", (int?)600);
                __builder.AddAttribute(34, "TableColumns", (RenderFragment<setlinfo_15203>)(context => columns =>
                {
                    // This column numbers rows by position in SettleHljData, the list bound to
                    // this table, in the same way as the standard table's index column.
                    AddColumn<setlinfo_15203, string>(columns, 0, "序号", 60, Alignment.Center,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id,
                        item => cell => cell.AddContent(0, SettleHljData.IndexOf(item.Row) + 1));

                    // This column is typed bool to match IsLocal. true shows a blue local tag, and
                    // false shows an orange tag naming the insurance centre as the source.
                    AddColumn<setlinfo_15203, bool>(columns, 1, "数据来源", 100, null,
                        context.IsLocal, v => context.IsLocal = v, () => context.IsLocal,
                        item => cell =>
                        {
                            if (item.Row.IsLocal)
                            {
                                AddTag(cell, 0, "blue", "本地");
                            }
                            else
                            {
                                AddTag(cell, 1, "orange", "医保中心");
                            }
                        });

                    AddColumn<setlinfo_15203, string>(columns, 2, "结算ID", 180, null,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id);

                    AddColumn<setlinfo_15203, string>(columns, 3, "就诊ID", 180, null,
                        context.mdtrt_id, v => context.mdtrt_id = v, () => context.mdtrt_id);

                    AddColumn<setlinfo_15203, string>(columns, 4, "人员编号", 140, null,
                        context.psn_no, v => context.psn_no = v, () => context.psn_no);

                    AddColumn<setlinfo_15203, string>(columns, 5, "人员姓名", 120, null,
                        context.psn_name, v => context.psn_name = v, () => context.psn_name);

                    AddColumn<setlinfo_15203, string>(columns, 6, "险种类型", 120, null,
                        context.insutype, v => context.insutype = v, () => context.insutype);

                    AddColumn<setlinfo_15203, string>(columns, 7, "医疗类别", 120, null,
                        context.med_type, v => context.med_type = v, () => context.med_type);

                    AddColumn<setlinfo_15203, string>(columns, 8, "清算类别", 120, null,
                        context.clr_type, v => context.clr_type = v, () => context.clr_type);

                    AddColumn<setlinfo_15203, string>(columns, 9, "结算时间", 160, null,
                        context.setl_time, v => context.setl_time = v, () => context.setl_time);

                    // The amount columns here mirror the standard table, but their sequences are
                    // shifted down by one. That is because this table lacks the gender, age and
                    // invoice columns and inserts the data-source column at position 1.
                    AddColumn<setlinfo_15203, decimal>(columns, 10, "医疗费总额", 120, Alignment.Right,
                        context.medfee_sumamt, v => context.medfee_sumamt = v, () => context.medfee_sumamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.medfee_sumamt)));

                    AddColumn<setlinfo_15203, decimal>(columns, 11, "基金支付总额", 130, Alignment.Right,
                        context.fund_pay_sumamt, v => context.fund_pay_sumamt = v, () => context.fund_pay_sumamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.fund_pay_sumamt)));

                    AddColumn<setlinfo_15203, decimal>(columns, 12, "个人支付金额", 120, Alignment.Right,
                        context.psn_pay, v => context.psn_pay = v, () => context.psn_pay,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.psn_pay)));

                    AddColumn<setlinfo_15203, decimal>(columns, 13, "个人账户支出", 130, Alignment.Right,
                        context.acct_pay, v => context.acct_pay = v, () => context.acct_pay,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.acct_pay)));

                    AddColumn<setlinfo_15203, decimal>(columns, 14, "现金支付金额", 120, Alignment.Right,
                        context.cash_payamt, v => context.cash_payamt = v, () => context.cash_payamt,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.cash_payamt)));

                    AddColumn<setlinfo_15203, decimal>(columns, 15, "余额", 110, Alignment.Right,
                        context.balc, v => context.balc = v, () => context.balc,
                        item => cell => cell.AddContent(0, FormatAmount(item.Row.balc)));

                    // The same refund rule applies here: only "1" renders as refunded.
                    AddColumn<setlinfo_15203, string>(columns, 16, "退费结算", 100, null,
                        context.refd_setl_flag, v => context.refd_setl_flag = v, () => context.refd_setl_flag,
                        item => cell =>
                        {
                            if (item.Row.refd_setl_flag == "1")
                            {
                                AddTag(cell, 0, "red", "已退费");
                            }
                            else
                            {
                                AddTag(cell, 1, "green", "正常");
                            }
                        });

                    AddColumn<setlinfo_15203, string>(columns, 17, "经办人", 120, null,
                        context.opter_name, v => context.opter_name = v, () => context.opter_name);

                    AddColumn<setlinfo_15203, string>(columns, 18, "经办时间", 160, null,
                        context.opt_time, v => context.opt_time = v, () => context.opt_time);

                    // The action column reuses setl_id as its bound field only to satisfy
                    // AddColumn. It is the one column passed isFixed, so it stays pinned while the
                    // rest scroll horizontally.
                    AddColumn<setlinfo_15203, string>(columns, 19, "操作", 100, Alignment.Center,
                        context.setl_id, v => context.setl_id = v, () => context.setl_id,
                        item => cell =>
                        {
                            // Rows already marked local get a passive tag instead of the link, so
                            // OnAppendToLocalClick is only reachable for rows with IsLocal false.
                            if (item.Row.IsLocal)
                            {
                                AddTag(cell, 0, "default", "已在本地");
                            }
                            else
                            {
                                cell.OpenElement(1, "a");
                                cell.AddAttribute(2, "class", "btn-action-edit");
                                // The lambda captures item.Row, so the click handler receives the
                                // exact row object shown in this cell rather than the shared
                                // column context.
                                cell.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAppendToLocalClick(item.Row)));
                                // Preventing the default click action keeps the anchor from doing
                                // any browser navigation, so the click only runs the callback.
                                cell.AddEventPreventDefaultAttribute(4, "onclick", true);
                                cell.AddContent(5, "补充到本地");
                                cell.CloseElement();
                            }
                        },
                        isFixed: true);
                }));
                __builder.CloseComponent();
            }

            // The overlay is written after the table inside the same fragment and uses sequence
            // 40, outside both table ranges. That keeps the overlay's position in the render tree
            // stable whichever table is shown.
            if (SettleLoading)
            {
                __builder.AddMarkupContent(40, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        };
    }

    #endregion
}
