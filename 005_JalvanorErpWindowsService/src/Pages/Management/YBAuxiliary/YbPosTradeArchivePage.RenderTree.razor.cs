/*
 * Renders a multi-tab medical-insurance card-swipe page by hand through RenderTreeBuilder calls
 * rather than Razor markup. BuildRenderTree places a frame, a manual-reversal modal and a style
 * block; the frame holds a tab strip and a ListPageLayout whose search, button, table and
 * pagination slots are each filled by a method that branches on ActiveTab. Those methods share the
 * class's state: the active tab, the card-swipe master/detail flag, per-tab loading flags, filter
 * fields and pager objects. Small helpers build inputs, tables and columns, and most of them wrap
 * their output in a region so their fixed sequence numbers stay local however often they are
 * called.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Blls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPosTradeArchivePage : ComponentBase
    {
        #region 页面布局

        /// <summary>
        /// CSS for this page only, emitted as raw markup at the end of the tree. The two keyframes
        /// give the card-swipe log list a slide in from the left and the sale detail view a slide
        /// in from the right, keyed on the yb-view-summary and yb-view-detail classes that
        /// BuildTableContent puts on its wrappers; the other classes style the detail bar and the
        /// highlighted cells of the detail table.
        /// </summary>
        private const string PageStyleMarkup = @"<style>
    /* 刷卡日志 ⇄ 销售明细：master-detail 切换滑入动画（与对账明细页风格统一） */
    @keyframes ybSlideInRight { from { transform: translateX(40px); opacity: 0; } to { transform: translateX(0); opacity: 1; } }
    @keyframes ybSlideInLeft  { from { transform: translateX(-40px); opacity: 0; } to { transform: translateX(0); opacity: 1; } }
    .yb-view-detail { animation: ybSlideInRight .3s ease; }
    .yb-view-summary { animation: ybSlideInLeft .3s ease; }
    /* 明细返回栏：返回按钮 + 销售单号标题 + 统计 chips（并入按钮行，左排） */
    .yb-detail-bar { display: flex; align-items: center; gap: 12px; flex-wrap: wrap; }
    .yb-detail-bar-title { font-weight: 600; color: #1f2937; white-space: nowrap; }
    .yb-detail-stat { display: inline-flex; align-items: baseline; gap: 4px; padding: 2px 12px; font-size: 12px; line-height: 1.7; border-radius: 12px; background: #eef0f2; color: #595959; white-space: nowrap; }
    .yb-detail-stat b { font-weight: 600; font-size: 13px; color: #1f2937; }
    .yb-detail-stat-amt { background: #e6f4ff; }
    .yb-detail-stat-amt b { color: #1677ff; }
    /* 明细表重点信息突出：商品名加重、数量蓝、实收金额红粗 */
    .yb-detail-goodsname { font-weight: 500; color: #1f2937; }
    .yb-detail-qty { font-weight: 600; color: #1677ff; }
    .yb-detail-amt { font-weight: 700; color: #cf1322; }
</style>";

        /// <summary>
        /// Tab keys and captions in display order. Each key is compared as a plain string with
        /// ActiveTab in every Build* method, so a new key needs a matching branch in each slot, or
        /// that slot renders nothing for it.
        /// </summary>
        private static readonly (string Key, string Title)[] TabNavItems =
        {
            ("sale-main", "销售主单"),
            ("card-swipe-log", "刷卡日志"),
            ("reversal-log", "冲正日志"),
            ("reversal", "冲正处理"),
            ("visit", "就诊信息"),
            ("diagnosis", "诊断信息"),
            ("settlement", "结算信息"),
            ("cost-detail", "费用明细"),
            ("chronic-drug", "慢特病用药"),
            ("cumulative", "年度累计"),
            ("designated", "定点机构"),
        };

        /// <summary>
        /// Value is the code bound to vMedType through SelectField; Label is only what the dropdown
        /// shows.
        /// </summary>
        private static readonly (string Value, string Label)[] VisitMedTypeOptions =
        {
            ("41", "41-定点药店购药"),
            ("14", "14-门诊慢特病"),
            ("9929", "9929-药店购慢特病药"),
        };

        /// <summary>
        /// Options for the designated-institution tab's vBizAppyType dropdown, with the same
        /// Value/Label split as the medical-type list.
        /// </summary>
        private static readonly (string Value, string Label)[] BizAppyTypeOptions =
        {
            ("01", "01-门诊慢特病登记"),
            ("02", "02-意外伤害登记"),
            ("03", "03-就医定点医疗机构登记"),
            ("04", "04-家庭病床登记"),
            ("05", "05-家庭医生签约登记"),
            ("06", "06-转诊转院登记"),
            ("07", "07-异地急诊住院登记"),
            ("08", "08-异地安置登记"),
            ("09", "09-特检特治登记"),
            ("10", "10-特殊药品登记"),
            ("11", "11-长期带药登记"),
            ("14", "14-账户备案登记"),
            ("15", "15-临时医疗救助资格认定"),
            ("16", "16-年度救助备案登记"),
            ("17", "17-按病种结算登记"),
            ("18", "18-无医保凭证结算备案"),
            ("19", "19-退费备案登记"),
            ("20", "20-外检外购登记"),
            ("99", "99-其他"),
        };

        /// <summary>
        /// The only two original message codes the manual reversal form offers for vManualOinfno.
        /// </summary>
        private static readonly (string Value, string Label)[] ManualOinfnoOptions =
        {
            ("2102", "2102 (门诊费用结算)"),
            ("2103", "2103 (门诊费用结算撤销)"),
        };

        /// <summary>
        /// Root of the component's render tree. Sequence numbers 0–16 here are fixed per source
        /// position, which is what Blazor's diff relies on, so they must not be renumbered by
        /// branch or at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page body goes in as FrameContainer's ChildContent; BuildFrameContent runs each
            // time the container renders that fragment.
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFrameContent);
            builder.CloseComponent();

            // 手动冲正弹窗
            builder.OpenComponent<AntDesign.Modal>(2);
            // The modal lives outside the frame so it is part of the tree on every tab;
            // vManualModalVisible alone decides whether it shows.
            builder.AddAttribute(3, "Title", "手动冲正");
            builder.AddAttribute(4, "Visible", vManualModalVisible);
            // Modal's Width parameter is typed OneOf<string, double>, so the value is wrapped to
            // that type before it is assigned.
            builder.AddAttribute(5, "Width", (OneOf<string, double>)520d);
            // Centred in the viewport.
            builder.AddAttribute(6, "Centered", true);
            // A click on the mask never closes the dialog, so typed fields are not lost by a stray
            // click.
            builder.AddAttribute(7, "MaskClosable", false);
            // While ManualReversing is true the close icon is hidden, so the dialog cannot be
            // dismissed in the middle of a submit.
            builder.AddAttribute(8, "Closable", !ManualReversing);
            // Escape is disabled on the same condition as the close icon.
            builder.AddAttribute(9, "Keyboard", !ManualReversing);
            // The same flag turns the OK button into a loading spinner.
            builder.AddAttribute(10, "ConfirmLoading", ManualReversing);
            // OK calls OnManualReversalSubmit and Cancel calls OnManualReversalCancel; the modal's
            // visibility is only changed through vManualModalVisible.
            builder.AddAttribute(11, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnManualReversalSubmit));
            builder.AddAttribute(12, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnManualReversalCancel));
            // OkText and CancelText are typed as nullable OneOf<string, RenderFragment>, so plain
            // strings are cast to that type.
            builder.AddAttribute(13, "OkText", (OneOf<string, RenderFragment>?)"提交冲正");
            builder.AddAttribute(14, "CancelText", (OneOf<string, RenderFragment>?)"取消");
            // The form fields are rendered by BuildManualReversalForm as the modal body.
            builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildManualReversalForm);
            builder.CloseComponent();

            // The style block comes last, after the modal.
            builder.AddMarkupContent(16, PageStyleMarkup);
        }

        /// <summary>
        /// Page title, then the tab strip, then the list layout with its four slot fragments.
        /// </summary>
        private void BuildFrameContent(RenderTreeBuilder builder)
        {
            // Static title markup; it is not HTML-encoded, so it must stay valid markup.
            builder.AddMarkupContent(0, "<div class=\"page-title\">医保刷卡信息</div>");

            builder.OpenElement(1, "div");
            // Plain HTML buttons styled by the sp-tab-nav class, not a tab component; the look of
            // the active tab comes only from TabCls.
            builder.AddAttribute(2, "class", "sp-tab-nav");
            builder.AddAttribute(3, "style", "margin: 16px 16px 0 16px;");
            // Every iteration reuses sequences 4–7. Blazor matches the buttons by their order,
            // which holds because TabNavItems is a fixed static array.
            foreach (var (key, title) in TabNavItems)
            {
                builder.OpenElement(4, "button");
                // TabCls(key) supplies the class string, so the button whose key equals ActiveTab
                // can be styled as active.
                builder.AddAttribute(5, "class", TabCls(key));
                // Each iteration gets its own key variable, so each button's lambda switches to
                // its own tab and not to the last one in the list.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSwitchTab(key)));
                builder.AddContent(7, title);
                builder.CloseElement();
            }
            builder.CloseElement();

            // ListPageLayout receives four method-group fragments; each is re-evaluated on render,
            // so the slots follow ActiveTab and LogDetailView without being rebuilt here.
            builder.OpenComponent<ListPageLayout>(8);
            builder.AddAttribute(9, "SearchContent", (RenderFragment)BuildSearchContent);
            builder.AddAttribute(10, "ButtonContent", (RenderFragment)BuildButtonContent);
            builder.AddAttribute(11, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(12, "PaginationContent", (RenderFragment)BuildPaginationContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Filters for the active tab. Every branch uses its own sequence numbers (0–34), so the
        /// diff treats a tab change as swapping one set of fields for another rather than patching
        /// fields across tabs.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            if (ActiveTab == "sale-main")
            {
                // The date range and keyword are written straight into the component's fields by
                // the setter lambdas; nothing runs a query until a search is started.
                AddSearchField(builder, 0, "日期范围:", DateRangeField(SaleStartDate, v => SaleStartDate = v, SaleEndDate, v => SaleEndDate = v));
                AddSearchField(builder, 1, "单据号/人员:", TextField("单据号或人员编号", "width: 200px;", SaleKeyword, v => SaleKeyword = v, () => SaleKeyword));
                AddQueryButtons(builder, 2, SaleLoading, true);
            }
            else if (ActiveTab == "card-swipe-log" && !LogDetailView)
            {
                AddSearchField(builder, 3, "时间范围:", DateRangeField(LogStartDate, v => LogStartDate = v, LogEndDate, v => LogEndDate = v));
                AddSearchField(builder, 4, "人员编号:", TextField("请输入人员编号", "width: 160px;", LogPsnNo, v => LogPsnNo = v, () => LogPsnNo));
                AddQueryButtons(builder, 5, LogLoading, true);
            }
            else if (ActiveTab == "reversal-log")
            {
                AddSearchField(builder, 6, "日期范围:", DateRangeField(ReversalLogStartDate, v => ReversalLogStartDate = v, ReversalLogEndDate, v => ReversalLogEndDate = v));
                AddQueryButtons(builder, 7, ReversalLogLoading, true);
            }
            else if (ActiveTab == "reversal")
            {
                // The reversal tab shows a radio group instead of text filters: false lists only
                // rows still to be reversed, true lists every record. It has no reset button,
                // because withReset is false.
                builder.AddContent(8, BoolRadioGroup("audit-status-radio", ReversalShowAll, v => ReversalShowAll = v, () => ReversalShowAll,
                    new[] { ("待冲正", false), ("全部记录", true) }));
                AddQueryButtons(builder, 9, ReversalLoading, false);
            }
            else if (ActiveTab == "visit")
            {
                // vPersonalCode, which PersonalCodeField binds, is shared by the visit, diagnosis,
                // settlement, cost-detail, chronic-drug, cumulative and designated tabs, so a
                // person code typed on one stays filled after switching to another.
                AddSearchField(builder, 10, "时间范围:", DateRangeField(vBeginTime, v => vBeginTime = v, vEndTime, v => vEndTime = v));
                AddSearchField(builder, 11, "人员编号:", PersonalCodeField("width: 200px;"));
                AddSearchField(builder, 12, "医疗类别:", SelectField("width: 160px;", vMedType, v => vMedType = v, () => vMedType, VisitMedTypeOptions));
                AddQueryButtons(builder, 13, VisitLoading, true);
            }
            else if (ActiveTab == "diagnosis")
            {
                AddSearchField(builder, 14, "人员编号:", PersonalCodeField("width: 200px;"));
                // vHospitalNumber is also shared: it is the visit number here and the visit ID on
                // the settlement and cost-detail tabs.
                AddSearchField(builder, 15, "就诊编号:", TextField("请输入就诊编号", "width: 200px;", vHospitalNumber, v => vHospitalNumber = v, () => vHospitalNumber));
                AddQueryButtons(builder, 16, DiagnosisLoading, true);
            }
            else if (ActiveTab == "settlement")
            {
                // SettleIsStandard chooses between the two interface modes; the radio labels name
                // the interface numbers each mode uses.
                AddSearchField(builder, 17, "接口模式:", BoolRadioGroup("rounded-seg-radio", SettleIsStandard, v => SettleIsStandard = v, () => SettleIsStandard,
                    new[] { ("标准 5203", true), ("黑龙江 15203", false) }));
                AddSearchField(builder, 18, "人员编号:", PersonalCodeField("width: 180px;"));
                AddSearchField(builder, 19, "就诊ID:", TextField("请输入就诊ID", "width: 180px;", vHospitalNumber, v => vHospitalNumber = v, () => vHospitalNumber));
                // The settlement ID field shows only in standard mode. Switching to the other mode
                // hides it but leaves vSettlementNumber as it was.
                if (SettleIsStandard)
                {
                    AddSearchField(builder, 20, "结算ID:", TextField("请输入结算ID", "width: 180px;", vSettlementNumber, v => vSettlementNumber = v, () => vSettlementNumber));
                }
                AddQueryButtons(builder, 21, SettleLoading, true);
            }
            else if (ActiveTab == "cost-detail")
            {
                AddSearchField(builder, 22, "人员编号:", PersonalCodeField("width: 180px;"));
                AddSearchField(builder, 23, "就诊ID:", TextField("请输入就诊ID", "width: 180px;", vHospitalNumber, v => vHospitalNumber = v, () => vHospitalNumber));
                AddSearchField(builder, 24, "结算ID:", TextField("请输入结算ID", "width: 180px;", vSettlementNumber, v => vSettlementNumber = v, () => vSettlementNumber));
                AddQueryButtons(builder, 25, CostLoading, true);
            }
            else if (ActiveTab == "chronic-drug")
            {
                AddSearchField(builder, 26, "人员编号:", PersonalCodeField("width: 200px;"));
                // A null picker means the plain day picker; the value is formatted as a full date.
                AddSearchField(builder, 27, "开始日期:", DateField(null, "yyyy-MM-dd", vChronicStartTime, v => vChronicStartTime = v));
                AddQueryButtons(builder, 28, ChronicLoading, true);
            }
            else if (ActiveTab == "cumulative")
            {
                AddSearchField(builder, 29, "人员编号:", PersonalCodeField("width: 200px;"));
                // The "month" picker with a yyyy-MM format limits the choice to a year and month,
                // stored in vYearMonthDate as a DateTime.
                AddSearchField(builder, 30, "年月:", DateField("month", "yyyy-MM", vYearMonthDate, v => vYearMonthDate = v));
                AddQueryButtons(builder, 31, CumLoading, true);
            }
            else if (ActiveTab == "designated")
            {
                AddSearchField(builder, 32, "人员编号:", PersonalCodeField("width: 200px;"));
                AddSearchField(builder, 33, "业务申请类型:", SelectField("width: 220px;", vBizAppyType, v => vBizAppyType = v, () => vBizAppyType, BizAppyTypeOptions));
                AddQueryButtons(builder, 34, DesignatedLoading, true);
            }
        }

        /// <summary>
        /// Buttons exist only on the reversal tab and in the card-swipe detail view; every other
        /// state leaves the slot empty.
        /// </summary>
        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            if (ActiveTab == "reversal")
            {
                // A null selection counts as empty, so both row actions are disabled until at
                // least one row is ticked.
                var noRowSelected = ReversalSelectedRows == null || !ReversalSelectedRows.Any();

                builder.OpenComponent<AntDesign.Button>(0);
                builder.AddAttribute(1, "Danger", true);
                // The danger-styled reversal button spins while Reversing is true.
                builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReversalDoClick));
                builder.AddAttribute(3, "Disabled", noRowSelected);
                builder.AddAttribute(4, "Loading", Reversing);
                builder.AddAttribute(5, "ChildContent", TextContent("冲正"));
                builder.CloseComponent();

                builder.OpenComponent<AntDesign.Button>(6);
                builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReversalDeleteClick));
                builder.AddAttribute(8, "Disabled", noRowSelected);
                builder.AddAttribute(9, "ChildContent", TextContent("删除记录"));
                builder.CloseComponent();

                // Manual reversal is always enabled; it works from typed values, not from a
                // selected row.
                builder.OpenComponent<AntDesign.Button>(10);
                builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenManualReversalClick));
                builder.AddAttribute(12, "ChildContent", TextContent("手动冲正"));
                builder.CloseComponent();
            }
            else if (ActiveTab == "card-swipe-log" && LogDetailView)
            {
                // Detail bar: a back button, the sale number and three stat chips laid out in one
                // wrapping flex row.
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "yb-detail-bar");

                builder.OpenComponent<AntDesign.Button>(15);
                builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToLogClick));
                builder.AddAttribute(17, "ChildContent", TextContent("← 返回刷卡日志"));
                builder.CloseComponent();

                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "yb-detail-bar-title");
                builder.AddContent(20, "销售单号 ");
                // LogDetailSaleNo is added as text content, so it is encoded and not read as
                // markup.
                builder.AddContent(21, LogDetailSaleNo);
                builder.CloseElement();

                // The stats are passed in as strings; only the total gets a currency sign and N2
                // format.
                AddDetailStat(builder, 22, "yb-detail-stat", "品种 ", LogDetailKinds.ToString());
                AddDetailStat(builder, 23, "yb-detail-stat", "数量 ", LogDetailQty.ToString());
                // N2 always gives two decimals and uses the current culture's group separator, so
                // 1234.5 shows as "¥1,234.50" under a culture that groups with commas.
                AddDetailStat(builder, 24, "yb-detail-stat yb-detail-stat-amt", "实收 ", "¥" + LogDetailTotal.ToString("N2"));

                builder.CloseElement();
            }
        }

        /// <summary>
        /// The table for the active tab. The four log-based tabs build a BootstrapBlazor table
        /// through AddTable and lay LoadingOverlayMarkup over it while loading; the other tabs hand
        /// the slot to their own Render*Table fragment.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            if (ActiveTab == "sale-main")
            {
                // 160 is the minimum column width in pixels for this table.
                AddTable<YbSaleMainRow>(builder, 0, 160, SaleTableData, SaleMainColumns);
                if (SaleLoading)
                    builder.AddMarkupContent(1, LoadingOverlayMarkup);
            }
            else if (ActiveTab == "card-swipe-log")
            {
                // Summary mode lists the log rows, and OnLogRowClick handles a row click. The
                // wrapper's class starts the slide-in-left animation whenever this branch replaces
                // the detail view.
                if (!LogDetailView)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "yb-view-summary");
                    AddTable<YbBillLogEntity>(builder, 4, 180, LogTableData, CardSwipeLogColumns, onClickRow: OnLogRowClick);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "yb-view-detail");
                    // The detail view lists the sale lines in LogDetailData, with a custom empty
                    // text and striped rows.
                    AddTable<TradeSaleListEntity>(builder, 7, 200, LogDetailData, SaleDetailColumns,
                        emptyText: "该销售单号未查询到本地销售明细（可能为纯医保结算或单号未回写）", isStriped: true);
                    builder.CloseElement();
                }
                // One overlay covers both the list load and the detail load, so it also shows
                // while a clicked row's lines are fetched.
                if (LogLoading || LogDetailLoading)
                    builder.AddMarkupContent(8, LoadingOverlayMarkup);
            }
            else if (ActiveTab == "reversal-log")
            {
                AddTable<YbChongzhengLogEntity>(builder, 9, 200, ReversalLogTableData, ReversalLogColumns);
                if (ReversalLogLoading)
                    builder.AddMarkupContent(10, LoadingOverlayMarkup);
            }
            else if (ActiveTab == "reversal")
            {
                // Only this table binds row selection; the setter writes the table's choice back
                // to ReversalSelectedRows, which the buttons above read on the next render.
                AddTable<YbcalllogEntity>(builder, 11, 200, ReversalTableData, ReversalColumns,
                    selectedRows: ReversalSelectedRows, setSelectedRows: v => ReversalSelectedRows = v);
                if (ReversalLoading)
                    builder.AddMarkupContent(12, LoadingOverlayMarkup);
            }
            else if (ActiveTab == "visit")
                builder.AddContent(13, RenderVisitTable());
            else if (ActiveTab == "diagnosis")
                builder.AddContent(14, RenderDiagnosisTable());
            else if (ActiveTab == "settlement")
                builder.AddContent(15, RenderSettlementTable());
            else if (ActiveTab == "cost-detail")
                builder.AddContent(16, RenderCostDetailTable());
            else if (ActiveTab == "chronic-drug")
                builder.AddContent(17, RenderChronicDrugTable());
            else if (ActiveTab == "cumulative")
                builder.AddContent(18, RenderCumulativeTable());
            else if (ActiveTab == "designated")
                builder.AddContent(19, RenderDesignatedTable());
        }

        /// <summary>
        /// Pager for the active tab. The reversal and settlement tabs and the card-swipe detail
        /// view get none, so their tables show everything that was loaded.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            // Each pager is tied to its own PagerInfo and loader, so a page change reloads only
            // that tab's data.
            if (ActiveTab == "sale-main")
                AddPagination(builder, 0, SalePagerInfo, LoadSaleMain);
            else if (ActiveTab == "card-swipe-log" && !LogDetailView)
                AddPagination(builder, 1, LogPagerInfo, LoadCardSwipeLog);
            else if (ActiveTab == "reversal-log")
                AddPagination(builder, 2, ReversalLogPagerInfo, LoadReversalLog);
            else if (ActiveTab == "visit")
                AddPagination(builder, 3, VisitPagerInfo, LoadVisit);
            else if (ActiveTab == "diagnosis")
                AddPagination(builder, 4, DiagnosisPagerInfo, LoadDiagnosis);
            else if (ActiveTab == "cost-detail")
                AddPagination(builder, 5, CostPagerInfo, LoadCostDetail);
            else if (ActiveTab == "chronic-drug")
                AddPagination(builder, 6, ChronicPagerInfo, LoadChronicDrug);
            else if (ActiveTab == "cumulative")
                AddPagination(builder, 7, CumPagerInfo, LoadCumulative);
            else if (ActiveTab == "designated")
                AddPagination(builder, 8, DesignatedPagerInfo, LoadDesignated);
        }

        /// <summary>
        /// Body of the manual reversal modal: a help note and four inputs stacked with 12px gaps.
        /// </summary>
        private void BuildManualReversalForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:12px;");
            // The note is raw markup, and its escaped inner quotes must stay valid HTML.
            builder.AddMarkupContent(2, "<div style=\"color:#8c8c8c; font-size:12px; line-height:1.5;\">适用于 YbcallLog 表外的脏数据：医保中心已返回但本地未落库，手工填写\"原信息编号 / 原消息ID / 人员编号 / 参保区划\"调用 2601 撤销。</div>");
            // The red asterisk is only a visual marker built into the label markup; nothing in
            // these fields enforces the requirement.
            AddFormItem(builder, 3, "<span style=\"color:red;\">*</span> 原信息编号 (oinfno)",
                SelectField("width:100%;", vManualOinfno, v => vManualOinfno = v, () => vManualOinfno, ManualOinfnoOptions));
            AddFormItem(builder, 4, "<span style=\"color:red;\">*</span> 原消息ID (omsgid)",
                TextField("医保中心返回的原消息ID", null, vManualOmsgid, v => vManualOmsgid = v, () => vManualOmsgid));
            AddFormItem(builder, 5, "<span style=\"color:red;\">*</span> 人员编号 (psn_no)",
                TextField("参保人编号", null, vManualPsnNo, v => vManualPsnNo = v, () => vManualPsnNo));
            // Left empty, the region is meant to follow the current sign-in location, as the
            // placeholder tells the user.
            AddFormItem(builder, 6, "参保地区划 (insuplc_admdvs)",
                TextField("如 230100，留空则按当前签到地", null, vManualInsuplcAdmdvs, v => vManualInsuplcAdmdvs = v, () => vManualInsuplcAdmdvs));
            builder.CloseElement();
        }

        // ===== 表格列 =====

        private RenderFragment SaleMainColumns(YbSaleMainRow row) => builder =>
        {
            // A null width leaves the column without a Width attribute, so this column takes
            // whatever space the fixed-width ones leave.
            AddColumn<YbSaleMainRow, string>(builder, 0, "单据号", null, null, row.SaleNo, v => row.SaleNo = v, () => row.SaleNo);
            AddColumn<YbSaleMainRow, string>(builder, 1, "险种类型", 100, null, row.InsuType, v => row.InsuType = v, () => row.InsuType);
            // DealType is shown as a coloured tag; GetDealTypeColor and GetDealTypeText map the
            // integer to colour and caption.
            AddColumn<YbSaleMainRow, int>(builder, 2, "交易类型", 100, null, row.DealType, v => row.DealType = v, () => row.DealType,
                item => tb =>
                {
                    tb.OpenComponent<AntDesign.Tag>(0);
                    tb.AddAttribute(1, "Color", GetDealTypeColor(item.Row.DealType));
                    tb.AddAttribute(2, "ChildContent", TextContent(GetDealTypeText(item.Row.DealType)));
                    tb.CloseComponent();
                });
            AddColumn<YbSaleMainRow, int>(builder, 3, "支付方式", 80, null, row.PayType, v => row.PayType = v, () => row.PayType);
            AddColumn<YbSaleMainRow, string>(builder, 4, "人员编号", 140, null, row.PersonalCode, v => row.PersonalCode = v, () => row.PersonalCode);
            // The money columns are right-aligned and shown with two decimals through their
            // templates instead of the default formatting.
            AddColumn<YbSaleMainRow, decimal>(builder, 5, "总金额", 100, BootstrapBlazor.Components.Alignment.Right, row.DueAmt, v => row.DueAmt = v, () => row.DueAmt,
                item => tb => tb.AddContent(0, item.Row.DueAmt.ToString("N2")));
            AddColumn<YbSaleMainRow, decimal>(builder, 6, "统筹支付", 100, BootstrapBlazor.Components.Alignment.Right, row.SBPayAmt, v => row.SBPayAmt = v, () => row.SBPayAmt,
                item => tb => tb.AddContent(0, item.Row.SBPayAmt.ToString("N2")));
            AddColumn<YbSaleMainRow, decimal>(builder, 7, "个人支付", 100, BootstrapBlazor.Components.Alignment.Right, row.PerPayAmt, v => row.PerPayAmt = v, () => row.PerPayAmt,
                item => tb => tb.AddContent(0, item.Row.PerPayAmt.ToString("N2")));
            // Sale time is shown with seconds in a fixed pattern.
            AddColumn<YbSaleMainRow, DateTime>(builder, 8, "销售日期", 160, null, row.TrdTime, v => row.TrdTime = v, () => row.TrdTime,
                item => tb => tb.AddContent(0, item.Row.TrdTime.ToString("yyyy-MM-dd HH:mm:ss")));
            AddColumn<YbSaleMainRow, string>(builder, 9, "操作员", 100, null, row.OperName, v => row.OperName = v, () => row.OperName);
            AddColumn<YbSaleMainRow, string>(builder, 10, "就诊编号", 140, null, row.HospitalNumber, v => row.HospitalNumber = v, () => row.HospitalNumber);
            AddColumn<YbSaleMainRow, string>(builder, 11, "结算编号", 140, null, row.SettlementNumber, v => row.SettlementNumber = v, () => row.SettlementNumber);
        };

        /// <summary>
        /// Card-swipe log columns. The amounts are strings on this entity, so they are shown as
        /// received and only aligned right.
        /// </summary>
        private RenderFragment CardSwipeLogColumns(YbBillLogEntity row) => builder =>
        {
            var right = BootstrapBlazor.Components.Alignment.Right;
            // The running number needs a field to bind to, so it borrows setl_id. The template
            // ignores that value and computes index on page + 1 + (PageIndex − 1) × PageSize; on
            // page 3 with a page size of 20, the third row (index 2) shows 2 + 1 + 40 = 43.
            AddColumn<YbBillLogEntity, string>(builder, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center, row.setl_id, v => row.setl_id = v, () => row.setl_id,
                item => tb => tb.AddContent(0, LogTableData.IndexOf(item.Row) + 1 + (LogPagerInfo.PageIndex - 1) * LogPagerInfo.PageSize));
            AddColumn<YbBillLogEntity, string>(builder, 1, "结算ID", 160, null, row.setl_id, v => row.setl_id = v, () => row.setl_id);
            AddColumn<YbBillLogEntity, string>(builder, 2, "就诊ID", 160, null, row.mdtrt_id, v => row.mdtrt_id = v, () => row.mdtrt_id);
            AddColumn<YbBillLogEntity, string>(builder, 3, "人员编号", 140, null, row.psn_no, v => row.psn_no = v, () => row.psn_no);
            AddColumn<YbBillLogEntity, string>(builder, 4, "姓名", 100, null, row.psn_name, v => row.psn_name = v, () => row.psn_name);
            AddColumn<YbBillLogEntity, string>(builder, 5, "险种类型", 100, null, row.insutype, v => row.insutype = v, () => row.insutype);
            AddColumn<YbBillLogEntity, string>(builder, 6, "医疗费总额", 110, right, row.medfee_sumamt, v => row.medfee_sumamt = v, () => row.medfee_sumamt);
            AddColumn<YbBillLogEntity, string>(builder, 7, "基金支付", 100, right, row.fund_pay_sumamt, v => row.fund_pay_sumamt = v, () => row.fund_pay_sumamt);
            AddColumn<YbBillLogEntity, string>(builder, 8, "个人账户", 100, right, row.acct_pay, v => row.acct_pay = v, () => row.acct_pay);
            AddColumn<YbBillLogEntity, string>(builder, 9, "现金支付", 100, right, row.cash_payamt, v => row.cash_payamt = v, () => row.cash_payamt);
            AddColumn<YbBillLogEntity, string>(builder, 10, "结算时间", 160, null, row.setl_time, v => row.setl_time = v, () => row.setl_time);
            AddColumn<YbBillLogEntity, string>(builder, 11, "清算类型", 100, null, row.clr_type, v => row.clr_type = v, () => row.clr_type);
            AddColumn<YbBillLogEntity, string>(builder, 12, "参保地", 120, null, row.insuplc_admdvs, v => row.insuplc_admdvs = v, () => row.insuplc_admdvs);
            // An empty sale number is shown as "-"; an empty sale number is the case the detail
            // view's empty text describes.
            AddColumn<YbBillLogEntity, string>(builder, 13, "销售单号", null, null, row.SaleNo, v => row.SaleNo = v, () => row.SaleNo,
                item => tb => tb.AddContent(0, OrDash(item.Row.SaleNo)));
            // Action column bound to Id and pinned with isFixed so it stays visible while the
            // other columns scroll sideways.
            AddColumn<YbBillLogEntity, Guid>(builder, 14, "操作", 80, BootstrapBlazor.Components.Alignment.Center, row.Id, v => row.Id = v, () => row.Id,
                item => tb =>
                {
                    tb.OpenElement(0, "a");
                    tb.AddAttribute(1, "class", "btn-action-detail");
                    // Opens the sale detail for this row.
                    tb.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewSaleDetailClick(item.Row)));
                    // Stops the click reaching the row, so OnLogRowClick does not also fire when
                    // the link is used.
                    tb.AddEventStopPropagationAttribute(3, "onclick", true);
                    tb.AddContent(4, "查看明细");
                    tb.CloseElement();
                },
                isFixed: true);
        };

        /// <summary>
        /// Sale detail line columns. These rows are not paged, so the number column needs no page
        /// offset.
        /// </summary>
        private RenderFragment SaleDetailColumns(TradeSaleListEntity row) => builder =>
        {
            var center = BootstrapBlazor.Components.Alignment.Center;
            var right = BootstrapBlazor.Components.Alignment.Right;
            // Numbered from 1 by position in LogDetailData.
            AddColumn<TradeSaleListEntity, Guid>(builder, 0, "序号", 60, center, row.Id, v => row.Id = v, () => row.Id,
                item => tb => tb.AddContent(0, LogDetailData.IndexOf(item.Row) + 1));
            AddColumn<TradeSaleListEntity, string>(builder, 1, "商品编码", 130, null, row.GoodCode, v => row.GoodCode = v, () => row.GoodCode);
            AddColumn<TradeSaleListEntity, string>(builder, 2, "商品名称", null, null, row.GoodName, v => row.GoodName = v, () => row.GoodName,
                item => tb =>
                {
                    tb.OpenElement(0, "span");
                    tb.AddAttribute(1, "class", "yb-detail-goodsname");
                    tb.AddContent(2, OrDash(item.Row.GoodName));
                    tb.CloseElement();
                });
            AddColumn<TradeSaleListEntity, string>(builder, 3, "规格", 130, null, row.Spec, v => row.Spec = v, () => row.Spec,
                item => tb => tb.AddContent(0, OrDash(item.Row.Spec)));
            AddColumn<TradeSaleListEntity, string>(builder, 4, "批号", 120, null, row.BatchNo, v => row.BatchNo = v, () => row.BatchNo,
                item => tb => tb.AddContent(0, OrDash(item.Row.BatchNo)));
            // Unit cell: the unit text, then an orange tag when IsChaiLing is true.
            AddColumn<TradeSaleListEntity, string>(builder, 5, "单位", 110, center, row.TradingUnit, v => row.TradingUnit = v, () => row.TradingUnit,
                item => tb =>
                {
                    tb.OpenElement(0, "span");
                    tb.AddContent(1, OrDash(item.Row.TradingUnit));
                    tb.CloseElement();
                    if (item.Row.IsChaiLing)
                    {
                        tb.OpenComponent<AntDesign.Tag>(2);
                        tb.AddAttribute(3, "Color", "orange");
                        tb.AddAttribute(4, "ChildContent", TextContent("拆零"));
                        tb.CloseComponent();
                    }
                });
            // Quantity is wrapped in a span so the yb-detail-qty class can colour it.
            AddColumn<TradeSaleListEntity, int>(builder, 6, "数量", 90, center, row.Quantity, v => row.Quantity = v, () => row.Quantity,
                item => tb =>
                {
                    tb.OpenElement(0, "span");
                    tb.AddAttribute(1, "class", "yb-detail-qty");
                    tb.AddContent(2, item.Row.Quantity);
                    tb.CloseElement();
                });
            AddColumn<TradeSaleListEntity, decimal>(builder, 7, "原价", 100, right, row.SalePrice, v => row.SalePrice = v, () => row.SalePrice,
                item => tb => tb.AddContent(0, "¥" + item.Row.SalePrice.ToString("N2")));
            AddColumn<TradeSaleListEntity, decimal>(builder, 8, "实售单价", 110, right, row.Price, v => row.Price = v, () => row.Price,
                item => tb => tb.AddContent(0, "¥" + item.Row.Price.ToString("N2")));
            // The collected amount carries the bold red yb-detail-amt class.
            AddColumn<TradeSaleListEntity, decimal>(builder, 9, "实收金额", 120, right, row.TotalAmt, v => row.TotalAmt = v, () => row.TotalAmt,
                item => tb =>
                {
                    tb.OpenElement(0, "span");
                    tb.AddAttribute(1, "class", "yb-detail-amt");
                    tb.AddContent(2, "¥" + item.Row.TotalAmt.ToString("N2"));
                    tb.CloseElement();
                });
        };

        /// <summary>
        /// Reversal log columns; all values are strings and are shown as received.
        /// </summary>
        private RenderFragment ReversalLogColumns(YbChongzhengLogEntity row) => builder =>
        {
            var right = BootstrapBlazor.Components.Alignment.Right;
            AddColumn<YbChongzhengLogEntity, string>(builder, 0, "创建时间", 160, null, row.time, v => row.time = v, () => row.time);
            AddColumn<YbChongzhengLogEntity, string>(builder, 1, "人员编号", 120, null, row.psn_no, v => row.psn_no = v, () => row.psn_no);
            AddColumn<YbChongzhengLogEntity, string>(builder, 2, "姓名", 100, null, row.psn_name, v => row.psn_name = v, () => row.psn_name);
            // The message ID column has no width, so it takes the remaining space and long IDs are
            // not clipped.
            AddColumn<YbChongzhengLogEntity, string>(builder, 3, "消息ID", null, null, row.omsgid, v => row.omsgid = v, () => row.omsgid);
            AddColumn<YbChongzhengLogEntity, string>(builder, 4, "信息编号", 100, null, row.oinfno, v => row.oinfno = v, () => row.oinfno);
            AddColumn<YbChongzhengLogEntity, string>(builder, 5, "就诊ID", 140, null, row.mdtrt_id, v => row.mdtrt_id = v, () => row.mdtrt_id);
            AddColumn<YbChongzhengLogEntity, string>(builder, 6, "结算ID", 140, null, row.setl_id, v => row.setl_id = v, () => row.setl_id);
            AddColumn<YbChongzhengLogEntity, string>(builder, 7, "医疗费总额", 110, right, row.medfee_sumamt, v => row.medfee_sumamt = v, () => row.medfee_sumamt);
            AddColumn<YbChongzhengLogEntity, string>(builder, 8, "基金支付", 110, right, row.fund_pay_sumamt, v => row.fund_pay_sumamt = v, () => row.fund_pay_sumamt);
            AddColumn<YbChongzhengLogEntity, string>(builder, 9, "个人账户", 110, right, row.acct_pay, v => row.acct_pay = v, () => row.acct_pay);
            AddColumn<YbChongzhengLogEntity, string>(builder, 10, "现金支付", 110, right, row.cash_payamt, v => row.cash_payamt = v, () => row.cash_payamt);
            AddColumn<YbChongzhengLogEntity, string>(builder, 11, "参保地", 120, null, row.insuplc_admdvs, v => row.insuplc_admdvs = v, () => row.insuplc_admdvs);
        };

        /// <summary>
        /// Columns of the pending-reversal table, whose rows are selected for the reversal and
        /// delete buttons.
        /// </summary>
        private RenderFragment ReversalColumns(YbcalllogEntity row) => builder =>
        {
            AddColumn<YbcalllogEntity, string>(builder, 0, "人员编号", 120, null, row.PsnNo, v => row.PsnNo = v, () => row.PsnNo);
            AddColumn<YbcalllogEntity, string>(builder, 1, "原消息ID", null, null, row.Omsgid, v => row.Omsgid = v, () => row.Omsgid);
            AddColumn<YbcalllogEntity, string>(builder, 2, "原信息编号", 100, null, row.Oinfno, v => row.Oinfno = v, () => row.Oinfno);
            AddColumn<YbcalllogEntity, string>(builder, 3, "金额", 100, BootstrapBlazor.Components.Alignment.Right, row.Pric, v => row.Pric = v, () => row.Pric);
            AddColumn<YbcalllogEntity, string>(builder, 4, "时间", 160, null, row.Time, v => row.Time = v, () => row.Time);
            // State is a nullable int; a null state becomes 0 through GetValueOrDefault and falls
            // into the default arm.
            AddColumn<YbcalllogEntity, int?>(builder, 5, "状态", 100, null, row.State, v => row.State = v, () => row.State,
                item => tb =>
                {
                    // 1=待冲正，2=无需冲正，其余（含空）为未知
                    var (color, text) = item.Row.State.GetValueOrDefault() switch
                    {
                        1 => ("orange", "待冲正"),
                        2 => ("default", "无需冲正"),
                        _ => ("red", "未知"),
                    };
                    // The tag's colour and text come from the tuple chosen just above.
                    tb.OpenComponent<AntDesign.Tag>(0);
                    tb.AddAttribute(1, "Color", color);
                    tb.AddAttribute(2, "ChildContent", TextContent(text));
                    tb.CloseComponent();
                });
        };

        // ===== 布局辅助 =====

        private static RenderFragment TextContent(string text) => builder => builder.AddContent(0, text);

        /// <summary>
        /// Null or empty becomes "-"; a whitespace-only string is kept as it is.
        /// </summary>
        private static string OrDash(string? value) => string.IsNullOrEmpty(value) ? "-" : value;

        /// <summary>
        /// A labelled search field. The region gives the inner sequences 0–3 their own scope, so
        /// the helper can be called many times in one builder with one outer number each.
        /// </summary>
        private static void AddSearchField(RenderTreeBuilder builder, int sequence, string label, RenderFragment field)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-field");
            // The label is interpolated into raw markup, so callers must pass text that is safe as
            // HTML.
            builder.AddMarkupContent(2, $"<span class=\"search-field-label\">{label}</span>");
            builder.AddContent(3, field);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Stacked form row: a block label over the field. labelMarkup is raw markup, which is how
        /// the red asterisk gets in.
        /// </summary>
        private static void AddFormItem(RenderTreeBuilder builder, int sequence, string labelMarkup, RenderFragment field)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, $"<label style=\"display:block; margin-bottom:4px;\">{labelMarkup}</label>");
            builder.AddContent(2, field);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// One stat chip: a label followed by the value in bold; cssClass chooses the plain or the
        /// amount style.
        /// </summary>
        private static void AddDetailStat(RenderTreeBuilder builder, int sequence, string cssClass, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, label);
            builder.OpenElement(3, "b");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Search button plus an optional reset button. The reset button keeps sequences 5–7
        /// whether or not it is emitted, which keeps the diff stable when withReset differs between
        /// calls.
        /// </summary>
        private void AddQueryButtons(RenderTreeBuilder builder, int sequence, bool loading, bool withReset)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Button>(0);
            builder.AddAttribute(1, "Type", "primary");
            // Every tab's search button calls the same OnSearchClick.
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            // loading is the active tab's flag, so the button spins only while that tab is
            // loading.
            builder.AddAttribute(3, "Loading", loading);
            builder.AddAttribute(4, "ChildContent", TextContent("查询"));
            builder.CloseComponent();
            if (withReset)
            {
                builder.OpenComponent<AntDesign.Button>(5);
                builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
                builder.AddAttribute(7, "ChildContent", TextContent("重置"));
                builder.CloseComponent();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// The person-code input every tab uses, always bound to vPersonalCode; only the width
        /// changes.
        /// </summary>
        private RenderFragment PersonalCodeField(string style) =>
            TextField("请输入人员编号", style, vPersonalCode, v => vPersonalCode = v, () => vPersonalCode);

        /// <summary>
        /// A text input. value and setValue carry the data, and valueExpression tells the input
        /// which property it is bound to.
        /// </summary>
        private RenderFragment TextField(string placeholder, string? style, string? value, Action<string> setValue, Expression<Func<string>> valueExpression) => builder =>
        {
            builder.OpenComponent<AntDesign.Input<string>>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            // With a null style the attribute is left out, so the input keeps its own default
            // width, as in the modal form.
            if (style != null)
                builder.AddAttribute(2, "Style", style);
            builder.AddAttribute(3, "Value", value);
            // The setter runs on each value change and the component re-renders afterward through
            // the callback's receiver.
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        };

        /// <summary>
        /// Start and end are bound separately. OnChanged calls OnSearchClick, so choosing a range
        /// runs a search at once.
        /// </summary>
        private RenderFragment DateRangeField(DateTime? start, Action<DateTime?> setStart, DateTime? end, Action<DateTime?> setEnd) => builder =>
        {
            builder.OpenComponent<DateRangePicker>(0);
            builder.AddAttribute(1, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(2, "StartValue", start);
            builder.AddAttribute(3, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, setStart));
            builder.AddAttribute(4, "EndValue", end);
            builder.AddAttribute(5, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, setEnd));
            builder.CloseComponent();
        };

        /// <summary>
        /// A date input with a fixed 160px width. picker chooses the picker mode when it is given,
        /// and format sets the shown pattern.
        /// </summary>
        private RenderFragment DateField(string? picker, string format, DateTime? value, Action<DateTime?> setValue) => builder =>
        {
            builder.OpenComponent<EditableDatePicker<DateTime?>>(0);
            if (picker != null)
                builder.AddAttribute(1, "Picker", picker);
            builder.AddAttribute(2, "Format", format);
            builder.AddAttribute(3, "Style", "width: 160px;");
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
            builder.CloseComponent();
        };

        /// <summary>
        /// A dropdown over a fixed option list; the options are emitted inside the SelectOptions
        /// fragment, each sharing sequence 0–2 in the loop.
        /// </summary>
        private RenderFragment SelectField(string style, string? value, Action<string> setValue, Expression<Func<string>> valueExpression, (string Value, string Label)[] options) => builder =>
        {
            builder.OpenComponent<AntDesign.Select<string, string>>(0);
            builder.AddAttribute(1, "Style", style);
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.AddAttribute(5, "SelectOptions", (RenderFragment)(optionBuilder =>
            {
                foreach (var option in options)
                {
                    optionBuilder.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                    optionBuilder.AddAttribute(1, "Value", option.Value);
                    optionBuilder.AddAttribute(2, "Label", option.Label);
                    optionBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// A solid button-style radio group over a few bool choices; the chosen option's Value is
        /// written back through setValue.
        /// </summary>
        private RenderFragment BoolRadioGroup(string cssClass, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, (string Label, bool Value)[] options) => builder =>
        {
            builder.OpenComponent<AntDesign.RadioGroup<bool>>(0);
            builder.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
            builder.AddAttribute(2, "Class", cssClass);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(5, "ValueExpression", valueExpression);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(radioBuilder =>
            {
                foreach (var option in options)
                {
                    radioBuilder.OpenComponent<AntDesign.Radio<bool>>(0);
                    radioBuilder.AddAttribute(1, "RadioButton", true);
                    radioBuilder.AddAttribute(2, "Value", option.Value);
                    radioBuilder.AddAttribute(3, "ChildContent", TextContent(option.Label));
                    radioBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// A BootstrapBlazor table set up as a plain bordered list. Its own toolbar, search,
        /// buttons and pagination are off, because the page supplies the pager. Rows are
        /// virtualised in a fixed 600px-high box, and the optional settings are emitted only when
        /// the caller gives them.
        /// </summary>
        private void AddTable<TItem>(RenderTreeBuilder builder, int sequence, int columnMinWidth, IEnumerable<TItem> items, RenderFragment<TItem> columns,
            string emptyText = "未查询到相关数据", bool isStriped = false, Func<TItem, Task>? onClickRow = null,
            List<TItem>? selectedRows = null, Action<List<TItem>>? setSelectedRows = null) where TItem : class, new()
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.Table<TItem>>(0);
            builder.AddAttribute(1, "ColumnMinWidth", (int?)columnMinWidth);
            builder.AddAttribute(2, "Items", items);
            builder.AddAttribute(3, "IsBordered", true);
            // IsStriped is only emitted when true, so the table's default applies otherwise.
            if (isStriped)
                builder.AddAttribute(4, "IsStriped", true);
            builder.AddAttribute(5, "ShowEmpty", true);
            builder.AddAttribute(6, "EmptyText", emptyText);
            builder.AddAttribute(7, "IsMultipleSelect", false);
            builder.AddAttribute(8, "ShowToolbar", false);
            builder.AddAttribute(9, "ShowSearch", false);
            builder.AddAttribute(10, "ShowExtendButtons", false);
            builder.AddAttribute(11, "ShowDefaultButtons", false);
            builder.AddAttribute(12, "IsPagination", false);
            // Clicking a row selects it, which is how rows on the reversal tab are picked without
            // checkboxes.
            builder.AddAttribute(13, "ClickToSelect", true);
            if (onClickRow != null)
                builder.AddAttribute(14, "OnClickRowCallback", onClickRow);
            // Virtual scrolling renders only the rows in view, and it relies on the fixed Height
            // set next.
            builder.AddAttribute(15, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(16, "Height", (int?)600);
            // Selection is bound only when a setter is given; selectedRows alone is ignored.
            if (setSelectedRows != null)
            {
                builder.AddAttribute(17, "SelectedRows", selectedRows);
                builder.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<TItem>>(this, setSelectedRows));
            }
            builder.AddAttribute(19, "TableColumns", columns);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// One table column. field, setField and fieldExpression tell BootstrapBlazor which
        /// property the column is bound to, and the optional width, alignment, pin and template are
        /// emitted only when given.
        /// </summary>
        private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, BootstrapBlazor.Components.Alignment? align,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<TItem, TType>>? template = null, bool isFixed = false) where TItem : class, new()
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            // A null width leaves the attribute out, so the column takes remaining space.
            if (width.HasValue)
                builder.AddAttribute(2, "Width", width);
            if (isFixed)
                builder.AddAttribute(3, "Fixed", true);
            if (align.HasValue)
                builder.AddAttribute(4, "Align", align.Value);
            builder.AddAttribute(5, "Field", field);
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
                builder.AddAttribute(8, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// TotalCount is cast to int for the pager. Page index and size are written straight back
        /// into the given PagerInfo, and OnPageChanged then reloads with those values.
        /// </summary>
        private void AddPagination(RenderTreeBuilder builder, int sequence, Jalvanor.Erp.Models.PagerInfo pager, Func<Task> onPageChanged)
        {
            // Wrapped in a region like the other helpers, so each tab's pager keeps sequences 0–6
            // under its own outer number.
            builder.OpenRegion(sequence);
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", (int)pager.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, onPageChanged));
            builder.AddAttribute(3, "PageIndex", pager.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => pager.PageIndex = v));
            builder.AddAttribute(5, "PageSize", pager.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => pager.PageSize = v));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion
    }
}
