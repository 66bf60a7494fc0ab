/*
 * Builds the settlement-center page's render tree in code with RenderTreeBuilder, and the
 * ActiveTab string decides what appears. One method fills each ListPageLayout slot (tab bar,
 * search row, action buttons, extra summary, table, pager) and switches on the tab to emit that
 * tab's widgets. State such as dates, filters, loading flags, selected rows and table data lives
 * in the partial class's other members and is read at render time. Inputs and grids write back
 * through EventCallbacks created with this page as receiver, so each change re-renders the page.
 * The reconciliation tab shows either an aggregate grid or a per-group detail grid, chosen by
 * ReconDetailView and DetailViewRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbSettlementCenterPage : ComponentBase
    {
        /// <summary>
        /// Raw HTML laid over a grid while its tab's loading flag is set. BuildTableContent adds it
        /// after the grid, so it follows the grid in document order. The print stylesheet hides it
        /// by its outer class.
        /// </summary>
        private const string LoadingOverlay = "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>";

        /// <summary>
        /// Tab keys are the same strings that BuildSearchContent, BuildButtonContent,
        /// BuildTableContent and BuildPaginationContent compare ActiveTab against. Renaming a key
        /// here without changing those case labels leaves that tab rendering nothing. The array
        /// order is the button order in the tab bar.
        /// </summary>
        private static readonly (string Key, string Label)[] TabNavItems =
        {
            ("reconciliation", "对账查询"),
            ("pending", "待清算"),
            ("check-result", "核定结果"),
            ("completed", "已清算"),
            ("bill-detail", "结算明细"),
            ("settlement", "结算账单"),
            ("recon-log", "对账记录"),
        };

        /// <summary>
        /// Value/label pairs turned into options by BuildOptionSelect. They are shared by the
        /// check-result and bill-detail clearing-type filters. The selected Value string is what
        /// gets stored in CheckClrType or BillClrType.
        /// </summary>
        private static readonly (string Value, string Label)[] ClrTypeFilterItems =
        {
            ("", "全部"),
            ("11", "门诊"),
            ("21", "住院"),
            ("41", "药店购药"),
        };

        /// <summary>
        /// Insurance-type filter options shared by the completed and bill-detail tabs. The
        /// settlement tab uses its own InsutypeOptions source instead (see
        /// BuildSettleInsutypeSelect).
        /// </summary>
        private static readonly (string Value, string Label)[] InsutypeFilterItems =
        {
            ("", "全部类型"),
            ("310", "职工基本医疗保险"),
            ("390", "城乡居民基本医疗保险"),
        };

        /// <summary>
        /// Page stylesheet emitted as raw markup after the frame. It styles the
        /// local/center/difference cells, the grouping pills, the slide-in animations, and the
        /// three detail row colours, which apply only inside .recon-detail-grid and use !important.
        /// The print media query hides the tab bar, the loading overlay and the inline detail bar
        /// when the page is printed.
        /// </summary>
        private const string SettlementCenterStyle = "<style>\r\n    .yb-summary-bar {\r\n        display: flex;\r\n        gap: 24px;\r\n        padding: 10px 16px;\r\n        background: #f8fafc;\r\n        border-top: 1px solid #e2e8f0;\r\n        font-size: 13px;\r\n        color: #475569;\r\n    }\r\n    /* 对账查询：本地 / 中心 / 差额 三值并排单元格 */\r\n    .recon-cmp { display: flex; flex-direction: column; line-height: 1.35; }\r\n    .recon-local { color: #1f2937; }\r\n    .recon-center { color: #1890ff; font-size: 12px; }\r\n    .recon-diff-ok { color: #52c41a; font-size: 12px; }\r\n    .recon-diff-bad { color: #ff4d4f; font-weight: 600; font-size: 12px; }\r\n    .recon-proofed { margin-left: 4px; color: #52c41a; font-size: 12px; }\r\n    /* 分组维度切换（三个同样式圆角按钮，与查询/操作按钮风格统一；选中态统一蓝色） */\r\n    .recon-pill-group { display: inline-flex; gap: 8px; align-items: center; }\r\n    .recon-pill {\r\n        height: 32px; padding: 0 15px; font-size: 13px;\r\n        display: inline-flex; align-items: center;\r\n        border: 1px solid #d9d9d9; border-radius: 6px;\r\n        background: #fff; color: #595959;\r\n        cursor: pointer; user-select: none; transition: all .18s ease;\r\n    }\r\n    .recon-pill:hover { border-color: #69b1ff; color: #1677ff; }\r\n    .recon-pill.active { background: #e6f4ff; border-color: #1677ff; color: #1677ff; font-weight: 500; }\r\n    /* 行内操作：对总账 / 对明细 两个小按钮并排居中 */\r\n    .recon-row-actions { display: inline-flex; gap: 6px; align-items: center; justify-content: center; }\r\n    /* 数据区面板切换 + 滑动动画（总账 ⇄ 明细） */\r\n    @keyframes reconSlideInRight { from { transform: translateX(40px); opacity: 0; } to { transform: translateX(0); opacity: 1; } }\r\n    @keyframes reconSlideInLeft  { from { transform: translateX(-40px); opacity: 0; } to { transform: translateX(0); opacity: 1; } }\r\n    .recon-view-detail { animation: reconSlideInRight .3s ease; }\r\n    .recon-view-summary { animation: reconSlideInLeft .3s ease; }\r\n    /* 明细操作栏：并入列表按钮行（与多选/打印图标同一行），返回/标题/统计/设置按钮顺序左排 */\r\n    .recon-bar-inline { display: flex; align-items: center; gap: 10px; }\r\n    .recon-detail-bar-title { font-weight: 600; color: #1f2937; white-space: nowrap; overflow: hidden; text-overflow: ellipsis; max-width: 340px; }\r\n    .recon-stat { display: inline-flex; align-items: baseline; gap: 4px; padding: 2px 10px; font-size: 12px; line-height: 1.7; border-radius: 12px; background: #eef0f2; color: #595959; white-space: nowrap; }\r\n    .recon-stat b { font-weight: 600; font-size: 13px; }\r\n    .recon-stat-ok { background: #eaf9ea; color: #389e0d; }\r\n    .recon-stat-bad { background: #fff4e3; color: #d46b08; }\r\n    .recon-stat-miss { background: #eeeeee; color: #8c8c8c; }\r\n    /* 明细行底色（三态：已对平/未对平/相应数据不存在）*/\r\n    .recon-detail-grid tr.recon-drow-ok > td { background-color: #eaf9ea !important; }\r\n    .recon-detail-grid tr.recon-drow-bad > td { background-color: #fff7e0 !important; }\r\n    .recon-detail-grid tr.recon-drow-missing > td { background-color: #f0f0f0 !important; color: #999; }\r\n    /* 打印对账单：隐藏导航/加载遮罩/明细操作栏等非账单元素 */\r\n    @media print {\r\n        .sp-tab-nav, .dx-grid-loading-overlay, .recon-bar-inline { display: none !important; }\r\n    }\r\n</style>";

        /// <summary>
        /// Root of the tree: one FrameContainer whose child content is the page title, the tab bar
        /// and a ListPageLayout with five slot fragments, followed by the stylesheet. Sequence
        /// numbers inside the ChildContent lambda start their own numbering, because that lambda is
        /// a separate fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            // The lambda runs each time FrameContainer renders its child content, so every slot
            // below re-reads the page state on each render.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(2, "<div class=\"page-title\">医保对账清算</div>");
                // Method-group conversion to RenderFragment. BuildTabNav runs when the fragment is
                // rendered, not now.
                b.AddContent(3, (RenderFragment)BuildTabNav);
                // Each slot is a method group rendered later by ListPageLayout. Every slot method
                // switches on ActiveTab itself, so changing the tab re-renders all five.
                b.OpenComponent<ListPageLayout>(4);
                b.AddAttribute(5, "SearchContent", (RenderFragment)BuildSearchContent);
                b.AddAttribute(6, "ButtonContent", (RenderFragment)BuildButtonContent);
                b.AddAttribute(7, "ExtraContent", (RenderFragment)BuildExtraContent);
                b.AddAttribute(8, "TableContent", (RenderFragment)BuildTableContent);
                b.AddAttribute(9, "PaginationContent", (RenderFragment)BuildPaginationContent);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            // The style markup sits outside FrameContainer at sequence 10, after the component
            // closes. Its placement does not depend on what the layout renders.
            builder.AddMarkupContent(10, SettlementCenterStyle);
        }

        /// <summary>
        /// One button per TabNavItems entry. TabCls(key) gives the active or inactive class, and
        /// clicking calls OnSwitchTab with that entry's key.
        /// </summary>
        private void BuildTabNav(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "sp-tab-nav");
            b.AddAttribute(2, "style", "margin: 16px 16px 0 16px;");
            // Sequence numbers 3–6 repeat on every iteration. That is the normal pattern for
            // loops, and the diff matches the buttons by position.
            foreach (var (key, label) in TabNavItems)
            {
                b.OpenElement(3, "button");
                b.AddAttribute(4, "class", TabCls(key));
                // The foreach variable is a fresh variable on each iteration, so each lambda
                // captures its own key. The third button always switches to "completed", for
                // example.
                b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSwitchTab(key)));
                b.AddContent(6, label);
                b.CloseElement();
            }
            b.CloseElement();
        }

        /// <summary>
        /// Emits the search row for the active tab. Each tab gets its own filters and a query
        /// button whose spinner follows that tab's loading flag. Each case uses a separate range of
        /// sequence numbers (0–3, 4–5, 6–8 …), so on a tab change the diff replaces the previous
        /// tab's widgets instead of patching one component type with another.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder b)
        {
            switch (ActiveTab)
            {
                case "reconciliation":
                    // Picking a range fires OnChanged. For reconciliation that is
                    // OnQueryTotalClick, which is the same handler as the "query totals" button,
                    // so changing the dates re-runs the summary query.
                    b.AddContent(0, BuildSearchField("对账日期:", BuildDateRange(ReconStartDate, v => ReconStartDate = v, ReconEndDate, v => ReconEndDate = v, OnQueryTotalClick)));
                    // The pill group toggles the three grouping flags read by the reconciliation
                    // query. Toggling alone does not start a query in this code.
                    b.AddContent(1, BuildSearchField("分组维度:", BuildPillGroup));
                    b.AddContent(2, BuildButton("查询总账", OnQueryTotalClick, type: "primary", loading: ReconLoading));
                    // Printing is disabled until the summary query has produced at least one row.
                    // Any() needs ReconSummaryData to be non-null.
                    b.AddContent(3, BuildButton("打印对账单", OnPrintReconciliationClick, disabled: !ReconSummaryData.Any()));
                    break;
                case "pending":
                    b.AddContent(4, BuildSearchField("时间范围:", BuildDateRange(PendingStartDate, v => PendingStartDate = v, PendingEndDate, v => PendingEndDate = v, OnSearchClick)));
                    b.AddContent(5, BuildButton("查询", OnSearchClick, type: "primary", loading: PendingLoading));
                    break;
                case "check-result":
                    // Free-text year-month box; the placeholder shows the expected yyyyMM form.
                    // The code here does no parsing or validation.
                    b.AddContent(6, BuildSearchField("清算年月:", BuildTextInput("yyyyMM", "140px", CheckYearMonth, v => CheckYearMonth = v, () => CheckYearMonth)));
                    b.AddContent(7, BuildSearchField("清算类型:", BuildOptionSelect("清算类型", "140px", CheckClrType, v => CheckClrType = v, () => CheckClrType, ClrTypeFilterItems)));
                    b.AddContent(8, BuildButton("查询", OnSearchClick, type: "primary", loading: CheckLoading));
                    break;
                case "completed":
                    b.AddContent(9, BuildSearchField("时间范围:", BuildDateRange(CompletedStartDate, v => CompletedStartDate = v, CompletedEndDate, v => CompletedEndDate = v, OnSearchClick)));
                    b.AddContent(10, BuildSearchField("险种类型:", BuildOptionSelect("险种类型", "140px", CompletedInsutype, v => CompletedInsutype = v, () => CompletedInsutype, InsutypeFilterItems)));
                    // The local/non-local radio goes straight into the search row without a
                    // BuildSearchField label wrapper.
                    b.AddContent(11, (RenderFragment)BuildLocationTypeRadio);
                    b.AddContent(12, BuildButton("查询", OnSearchClick, type: "primary", loading: CompletedLoading));
                    b.AddContent(13, BuildButton("重置", OnResetClick));
                    break;
                case "bill-detail":
                    b.AddContent(14, BuildSearchField("日期范围:", BuildDateRange(BillStartDate, v => BillStartDate = v, BillEndDate, v => BillEndDate = v, OnSearchClick)));
                    b.AddContent(15, BuildSearchField("险种类型:", BuildOptionSelect("险种类型", "160px", BillInsutype, v => BillInsutype = v, () => BillInsutype, InsutypeFilterItems)));
                    b.AddContent(16, BuildSearchField("清算类型:", BuildOptionSelect("清算类型", "130px", BillClrType, v => BillClrType = v, () => BillClrType, ClrTypeFilterItems)));
                    b.AddContent(17, BuildButton("查询", OnSearchClick, type: "primary", loading: BillLoading));
                    b.AddContent(18, BuildButton("重置", OnResetClick));
                    break;
                case "settlement":
                    b.AddContent(19, BuildSearchField("日期范围:", BuildDateRange(SettleStartDate, v => SettleStartDate = v, SettleEndDate, v => SettleEndDate = v, OnSearchClick)));
                    b.AddContent(20, BuildSearchField("险种类型:", BuildSettleInsutypeSelect));
                    // Person-number text filter for the settlement tab. It is bound two-way to
                    // SettlePsnNo through BuildTextInput.
                    b.AddContent(21, BuildSearchField("人员编号:", BuildTextInput("请输入人员编号", "160px", SettlePsnNo, v => SettlePsnNo = v, () => SettlePsnNo)));
                    b.AddContent(22, BuildButton("查询", OnSearchClick, type: "primary", loading: SettleLoading));
                    b.AddContent(23, BuildButton("重置", OnResetClick));
                    break;
                case "recon-log":
                    b.AddContent(24, BuildSearchField("对账日期:", BuildDateRange(LogStartDate, v => LogStartDate = v, LogEndDate, v => LogEndDate = v, OnSearchClick)));
                    b.AddContent(25, BuildButton("查询", OnSearchClick, type: "primary", loading: LogLoading));
                    break;
            }
        }

        /// <summary>
        /// Three independent toggle pills. Each flips its own boolean, so any mix of the three
        /// groupings can be on at once, including none.
        /// </summary>
        private void BuildPillGroup(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-pill-group");
            b.AddContent(2, BuildPill("按清算类别", GroupByClrType, () => GroupByClrType = !GroupByClrType));
            b.AddContent(3, BuildPill("按参保险种", GroupByInsutype, () => GroupByInsutype = !GroupByInsutype));
            b.AddContent(4, BuildPill("按清算经办机构", GroupBySetlOptins, () => GroupBySetlOptins = !GroupBySetlOptins));
            b.CloseElement();
        }

        /// <summary>
        /// Returns a button fragment whose class comes from ReconPillCls(on). The pill's look
        /// therefore follows the flag value at render time, not the click.
        /// </summary>
        private RenderFragment BuildPill(string text, bool on, Action toggle) => b =>
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", ReconPillCls(on));
            // The toggle runs through an EventCallback with this page as receiver, so the page
            // re-renders after the flag flips and the pill's active class updates.
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            b.AddContent(4, text);
            b.CloseElement();
        };

        /// <summary>
        /// Solid button-style radio group bound two-way to CompletedLocationType through Value,
        /// ValueChanged and ValueExpression. ValueChanged writes the picked option's Value string
        /// ("local" or "nonlocal") into the field.
        /// </summary>
        private void BuildLocationTypeRadio(RenderTreeBuilder b)
        {
            b.OpenComponent<AntDesign.RadioGroup<string>>(0);
            b.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
            b.AddAttribute(2, "Class", "audit-status-radio");
            b.AddAttribute(3, "Value", CompletedLocationType);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => CompletedLocationType = v));
            // Bound inputs use this expression to identify which field they edit. It must point at
            // the same member that ValueChanged writes.
            b.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => CompletedLocationType));
            b.AddAttribute(6, "ChildContent", (RenderFragment)(r =>
            {
                r.AddContent(0, BuildRadio("local", "本地"));
                r.AddContent(1, BuildRadio("nonlocal", "异地"));
            }));
            b.CloseComponent();
        }

        /// <summary>
        /// One radio option. The Value string is what the group writes back when this option is
        /// picked, and text is only its caption.
        /// </summary>
        private static RenderFragment BuildRadio(string value, string text) => b =>
        {
            b.OpenComponent<AntDesign.Radio<string>>(0);
            b.AddAttribute(1, "RadioButton", true);
            b.AddAttribute(2, "Value", value);
            b.AddAttribute(3, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
            b.CloseComponent();
        };

        /// <summary>
        /// Select bound to InsutypeOptions, a list of InsutypeOption objects, rather than the
        /// shared filter tuples. The chosen value is written to SettleInsutype.
        /// </summary>
        private void BuildSettleInsutypeSelect(RenderTreeBuilder b)
        {
            b.OpenComponent<AntDesign.Select<string, InsutypeOption>>(0);
            b.AddAttribute(1, "DataSource", InsutypeOptions);
            // ValueName and LabelName pick properties of InsutypeOption by name. If those
            // properties are renamed, these strings must change to match.
            b.AddAttribute(2, "ValueName", "Value");
            b.AddAttribute(3, "LabelName", "Label");
            b.AddAttribute(4, "Style", "width: 160px;");
            b.AddAttribute(5, "Placeholder", "全部");
            b.AddAttribute(6, "AllowClear", true);
            b.AddAttribute(7, "Value", SettleInsutype);
            b.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SettleInsutype = v));
            b.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => SettleInsutype));
            b.CloseComponent();
        }

        /// <summary>
        /// Action buttons above the grid. The pending tab gets submit and undo buttons. The
        /// reconciliation tab, only while its detail view is open for a row, gets a bar with the
        /// group title, match statistics and proofed/unproofed buttons. Every other tab gets
        /// nothing.
        /// </summary>
        private void BuildButtonContent(RenderTreeBuilder b)
        {
            if (ActiveTab == "pending")
            {
                // Both buttons stay disabled when the selection is null or empty.
                // PendingSelectedRows is refreshed by the pending grid's SelectedRowsChanged, so
                // the buttons enable as soon as a row is picked.
                var noSelection = PendingSelectedRows == null || !PendingSelectedRows.Any();
                b.AddContent(0, BuildButton("提交清算申请", OnSubmitApplyClick, type: "primary", ghost: true, disabled: noSelection));
                b.AddContent(1, BuildButton("撤销清算", OnUndoApplyClick, danger: true, disabled: noSelection));
            }
            else if (ActiveTab == "reconciliation" && ReconDetailView && DetailViewRow != null)
            {
                // The detail comparison list of the row being viewed. Every statistic below counts
                // over it again on each render.
                var compare = DetailViewRow.DetailCompare;
                b.OpenElement(2, "div");
                b.AddAttribute(3, "class", "recon-bar-inline");
                // OnBackToSummaryClick is synchronous. Returning Task.CompletedTask adapts it to
                // the Func<Task> that BuildButton expects.
                b.AddContent(4, BuildButton("← 返回总账", () => { OnBackToSummaryClick(); return Task.CompletedTask; }));
                b.OpenElement(5, "span");
                b.AddAttribute(6, "class", "recon-detail-bar-title");
                b.AddContent(7, DetailViewRow.ClrTypeName);
                b.AddContent(8, " / ");
                b.AddContent(9, DetailViewRow.InsutypeName);
                b.AddContent(10, " · ");
                b.AddContent(11, DetailViewRow.SetlOptins);
                b.CloseElement();
                // HasLocal and HasCenter are counted separately, so a record present on both sides
                // adds to both counts. For example, 10 records with 8 local and 9 center can show
                // 8 and 9.
                b.AddContent(12, BuildStat("recon-stat", "本地", compare.Count(x => x.HasLocal)));
                b.AddContent(13, BuildStat("recon-stat", "医保", compare.Count(x => x.HasCenter)));
                // MatchState 1 is counted as balanced and 2 as unbalanced; the same row classes
                // colour the detail grid.
                b.AddContent(14, BuildStat("recon-stat recon-stat-ok", "已对平", compare.Count(x => x.MatchState == 1)));
                b.AddContent(15, BuildStat("recon-stat recon-stat-bad", "未对平", compare.Count(x => x.MatchState == 2)));
                // MatchState values 0 and 9 are both counted under "data missing". Any other value
                // falls into none of the three state counts.
                b.AddContent(16, BuildStat("recon-stat recon-stat-miss", "数据不存在", compare.Count(x => x.MatchState == 0 || x.MatchState == 9)));
                // These two buttons have no disabled state. Whatever their handlers act on is
                // decided in those handlers.
                b.AddContent(17, BuildButton("设置为已对平", OnSetProofedClick, type: "primary", ghost: true));
                b.AddContent(18, BuildButton("设置为未对平", OnSetUnproofedClick, danger: true));
                b.CloseElement();
            }
        }

        /// <summary>
        /// A rounded badge: the label, a space, then the count in bold. cssClass picks the neutral,
        /// ok, bad or missing colour.
        /// </summary>
        private static RenderFragment BuildStat(string cssClass, string label, int count) => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", cssClass);
            b.AddContent(2, label + " ");
            b.OpenElement(3, "b");
            b.AddContent(4, count);
            b.CloseElement();
            b.CloseElement();
        };

        /// <summary>
        /// Totals line shown only on the bill-detail tab, and only once BillAllData has rows. It
        /// counts the whole BillAllData list, not just the rows on screen.
        /// </summary>
        private void BuildExtraContent(RenderTreeBuilder b)
        {
            // The check runs in this order: other tabs return at once, and Any() needs BillAllData
            // to be non-null.
            if (ActiveTab != "bill-detail" || !BillAllData.Any()) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "display:flex; gap:24px; font-size:13px; color:#666; padding:0 16px;");
            // BillAllData.Count goes into the first badge, so 57 loaded rows show 57 followed by
            // the suffix.
            b.AddContent(2, BuildSummaryItem("b", "合计: ", BillAllData.Count.ToString(), suffix: " 条"));
            // "N2" formats with group separators and two decimals in the current culture, so
            // 12345.6 becomes "12,345.60" under an en-US culture.
            b.AddContent(3, BuildSummaryItem("b", "总金额: ", TotalMedfee.ToString("N2"), "color:#1890ff;"));
            b.AddContent(4, BuildSummaryItem("b", "基金支付: ", TotalFundPay.ToString("N2"), "color:#52c41a;"));
            b.AddContent(5, BuildSummaryItem("b", "个人账户: ", TotalAcctPay.ToString("N2")));
            b.AddContent(6, BuildSummaryItem("b", "现金: ", TotalCashPay.ToString("N2")));
            b.CloseElement();
        }

        /// <summary>
        /// Label text followed by the value wrapped in valueTag ("b" or "strong"). The inline style
        /// and trailing suffix are added only when given.
        /// </summary>
        private static RenderFragment BuildSummaryItem(string valueTag, string label, string value, string? style = null, string? suffix = null) => b =>
        {
            b.OpenElement(0, "span");
            b.AddContent(1, label);
            b.OpenElement(2, valueTag);
            // Style is attached to the value element, not the outer span, so only the number is
            // coloured.
            if (style != null) b.AddAttribute(3, "style", style);
            b.AddContent(4, value);
            b.CloseElement();
            if (suffix != null) b.AddContent(5, suffix);
            b.CloseElement();
        };

        /// <summary>
        /// Table slot: the active tab's grid, then the loading overlay when that tab's flag is set,
        /// plus the settlement totals bar when that tab has rows.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder b)
        {
            switch (ActiveTab)
            {
                case "reconciliation":
                    // The summary grid shows when the detail view is off. With the detail view on
                    // but no DetailViewRow, neither grid renders and only the overlay can appear.
                    if (!ReconDetailView) b.AddContent(0, (RenderFragment)BuildReconSummaryGrid);
                    else if (DetailViewRow != null) b.AddContent(1, (RenderFragment)BuildReconDetailGrid);
                    // The overlay comes after the grid, so it sits on top of whichever
                    // reconciliation grid is showing.
                    if (ReconLoading) b.AddMarkupContent(2, LoadingOverlay);
                    break;
                case "pending":
                    b.AddContent(3, (RenderFragment)BuildPendingGrid);
                    if (PendingLoading) b.AddMarkupContent(4, LoadingOverlay);
                    break;
                case "check-result":
                    b.AddContent(5, (RenderFragment)BuildCheckGrid);
                    if (CheckLoading) b.AddMarkupContent(6, LoadingOverlay);
                    break;
                case "completed":
                    b.AddContent(7, (RenderFragment)BuildCompletedGrid);
                    if (CompletedLoading) b.AddMarkupContent(8, LoadingOverlay);
                    break;
                case "bill-detail":
                    b.AddContent(9, (RenderFragment)BuildBillGrid);
                    if (BillLoading) b.AddMarkupContent(10, LoadingOverlay);
                    break;
                case "settlement":
                    b.AddContent(11, (RenderFragment)BuildSettleGrid);
                    if (SettleLoading) b.AddMarkupContent(12, LoadingOverlay);
                    // The page-totals bar is emitted only when the current settlement page holds
                    // at least one row.
                    if (SettleTableData.Count > 0) b.AddContent(13, (RenderFragment)BuildSettleSummaryBar);
                    break;
                case "recon-log":
                    b.AddContent(14, (RenderFragment)BuildLogGrid);
                    if (LogLoading) b.AddMarkupContent(15, LoadingOverlay);
                    break;
            }
        }

        /// <summary>
        /// Aggregate reconciliation grid, one row per group. The wrapping div's class plays the
        /// left slide-in animation when it is inserted again after returning from the detail view.
        /// </summary>
        private void BuildReconSummaryGrid(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-view-summary");
            // Arguments: rows, 180px minimum column width, empty-grid text, 600px height. The
            // column fragment receives ctx, the item the table passes in, and each column points
            // at one of its properties.
            b.AddContent(2, BuildGrid<ReconRowVm>(ReconSummaryData, 180, "未查询到相关数据，请点击「查询总账」", 600, ctx => c =>
            {
                // The result column shows the field through BuildStmtRsltCell instead of as plain
                // text.
                c.AddContent(0, BuildColumn<ReconRowVm, string>("对总账结果", ctx.StmtRslt, v => ctx.StmtRslt = v, () => ctx.StmtRslt, 130, template: item => t => BuildStmtRsltCell(t, item.Row)));
                c.AddContent(1, BuildColumn<ReconRowVm, string>("清算经办机构", ctx.SetlOptins, v => ctx.SetlOptins = v, () => ctx.SetlOptins, 130));
                c.AddContent(2, BuildColumn<ReconRowVm, string>("清算类别", ctx.ClrTypeName, v => ctx.ClrTypeName = v, () => ctx.ClrTypeName, 100));
                c.AddContent(3, BuildColumn<ReconRowVm, string>("险种", ctx.InsutypeName, v => ctx.InsutypeName = v, () => ctx.InsutypeName, 160));
                // The count column shows the local count with the center count under it (see
                // BuildCountCell).
                c.AddContent(4, BuildColumn<ReconRowVm, int>("笔数(本地/中心)", ctx.FixmedinsSetlCnt, v => ctx.FixmedinsSetlCnt = v, () => ctx.FixmedinsSetlCnt, 120, Alignment.Right, item => t => BuildCountCell(t, item.Row)));
                // Money columns pass local, center and difference values plus CenterLoaded to
                // RenderCmp, which draws the stacked comparison cell.
                c.AddContent(5, BuildColumn<ReconRowVm, decimal>("医疗费(本地/中心/差)", ctx.MedfeeSumamt, v => ctx.MedfeeSumamt = v, () => ctx.MedfeeSumamt, 160, Alignment.Right,
                    item => t => t.AddContent(0, RenderCmp(item.Row.MedfeeSumamt, item.Row.CenterMedfeeSumamt, item.Row.DiffMedfee, item.Row.CenterLoaded))));
                c.AddContent(6, BuildColumn<ReconRowVm, decimal>("基金支付(本地/中心/差)", ctx.FundPaySumamt, v => ctx.FundPaySumamt = v, () => ctx.FundPaySumamt, 170, Alignment.Right,
                    item => t => t.AddContent(0, RenderCmp(item.Row.FundPaySumamt, item.Row.CenterFundPaySumamt, item.Row.DiffFund, item.Row.CenterLoaded))));
                c.AddContent(7, BuildColumn<ReconRowVm, decimal>("个人账户(本地/中心/差)", ctx.AcctPay, v => ctx.AcctPay = v, () => ctx.AcctPay, 170, Alignment.Right,
                    item => t => t.AddContent(0, RenderCmp(item.Row.AcctPay, item.Row.CenterAcctPay, item.Row.DiffAcct, item.Row.CenterLoaded))));
                // Cash uses its own cell builder, which shows local and center values without a
                // difference line.
                c.AddContent(8, BuildColumn<ReconRowVm, decimal>("现金(本地/中心)", ctx.CashPayamt, v => ctx.CashPayamt = v, () => ctx.CashPayamt, 130, Alignment.Right, item => t => BuildCashCell(t, item.Row)));
                c.AddContent(9, BuildColumn<ReconRowVm, string>("对账说明", ctx.StmtRsltDscr, v => ctx.StmtRsltDscr = v, () => ctx.StmtRsltDscr));
                // The actions column is bound to DetailLoaded only so the column has a field; the
                // template replaces the value with row buttons. Fixed pins it while the grid
                // scrolls sideways.
                c.AddContent(10, BuildColumn<ReconRowVm, bool>("操作", ctx.DetailLoaded, v => ctx.DetailLoaded = v, () => ctx.DetailLoaded, 180, Alignment.Center, item => t => BuildRowActionsCell(t, item.Row), isFixed: true));
            }));
            b.CloseElement();
        }

        /// <summary>
        /// Result tag for a summary row: null means not yet reconciled, "0" means balanced, "E"
        /// means an exception, and any other value means unbalanced. Each branch uses its own
        /// sequence numbers.
        /// </summary>
        private static void BuildStmtRsltCell(RenderTreeBuilder b, ReconRowVm row)
        {
            // Before any totals check, the tag depends only on AlreadyProofed: green "proofed" or
            // a default "not reconciled".
            if (row.StmtRslt == null)
            {
                b.AddContent(0, row.AlreadyProofed ? BuildTag("green", "已对平") : BuildTag("default", "未对账"));
            }
            else if (row.StmtRslt == "0")
            {
                // A "0" result gets a green tag.
                b.AddContent(1, BuildTag("green", "平"));
                // A proofed-count note is added only when ProofedCount is above zero. With 3 it
                // reads the proofed label, then 3, then the unit, as three text nodes in one span.
                if (row.ProofedCount > 0)
                {
                    b.OpenElement(2, "span");
                    b.AddAttribute(3, "class", "recon-proofed");
                    b.AddContent(4, "已对平");
                    b.AddContent(5, row.ProofedCount);
                    b.AddContent(6, "笔");
                    b.CloseElement();
                }
            }
            else
            {
                // Every non-"0", non-null result other than "E" shows the red unbalanced tag.
                b.AddContent(7, row.StmtRslt == "E" ? BuildTag("orange", "异常") : BuildTag("red", "不平"));
            }
        }

        /// <summary>
        /// Stacked cell: the local count is always shown, and the center count appears under it
        /// only once center data is loaded.
        /// </summary>
        private static void BuildCountCell(RenderTreeBuilder b, ReconRowVm row)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-cmp");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "recon-local");
            b.AddContent(4, row.FixmedinsSetlCnt);
            b.CloseElement();
            // Until CenterLoaded is true the cell shows only the local number, whatever CenterCnt
            // holds.
            if (row.CenterLoaded)
            {
                b.OpenElement(5, "span");
                // The class depends on DiffCnt, not on comparing the two shown numbers. With
                // DiffCnt 0 the center count is plain blue; otherwise it is red and bold.
                b.AddAttribute(6, "class", row.DiffCnt == 0 ? "recon-center" : "recon-diff-bad");
                b.AddContent(7, row.CenterCnt);
                b.CloseElement();
            }
            b.CloseElement();
        }

        /// <summary>
        /// Same layout as the count cell, for cash amounts. The center value is always styled
        /// neutrally because no difference is checked here.
        /// </summary>
        private static void BuildCashCell(RenderTreeBuilder b, ReconRowVm row)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-cmp");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "recon-local");
            b.AddContent(4, row.CashPayamt.ToString("N2"));
            b.CloseElement();
            // The center cash line is shown only once CenterLoaded is true.
            if (row.CenterLoaded)
            {
                b.OpenElement(5, "span");
                b.AddAttribute(6, "class", "recon-center");
                b.AddContent(7, row.CenterCashPayamt.ToString("N2"));
                b.CloseElement();
            }
            b.CloseElement();
        }

        /// <summary>
        /// The row's two buttons: check this group's totals and check its details. Each handler
        /// receives the row itself.
        /// </summary>
        private void BuildRowActionsCell(RenderTreeBuilder b, ReconRowVm row)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-row-actions");
            // The loading state comes from flags on the row, so only the row being checked shows a
            // spinner while other rows stay clickable.
            b.AddContent(2, BuildButton("对总账", () => OnReconcileRowTotalClick(row), type: "primary", size: "small", ghost: true, loading: row.RowTotalLoading));
            // The detail button turns red when IsUnbalanced(row) is true, which marks the groups
            // whose details are worth checking.
            b.AddContent(3, BuildButton("对明细", () => OnReconcileRowDetailClick(row), size: "small", danger: IsUnbalanced(row), loading: row.RowDetailLoading));
            b.CloseElement();
        }

        /// <summary>
        /// Detail comparison grid for DetailViewRow, with slide-in from the right. Its inner div
        /// carries recon-detail-grid, so the stylesheet's row colours apply. The extra attribute
        /// sets SetRowClassFormatter to ReconDetailRowClass, which gives each row its ok, bad or
        /// missing class.
        /// </summary>
        private void BuildReconDetailGrid(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "recon-view-detail");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "recon-detail-grid");
            // The null-forgiving operator relies on BuildTableContent calling this only when
            // DetailViewRow is not null.
            b.AddContent(4, BuildGrid<ReconDetailVm>(DetailViewRow!.DetailCompare, 220, "无对比数据（该组本地与医保均无明细）", 540, ctx => c =>
            {
                // Untitled 44px column holding a hand-built checkbox bound to the record's
                // Selected flag.
                c.AddContent(0, BuildColumn<ReconDetailVm, bool>("", ctx.Selected, v => ctx.Selected = v, () => ctx.Selected, 44, Alignment.Center, d => t => BuildSelectCheckbox(t, d.Row)));
                // The result column shows ResultText instead of the numeric MatchState it is bound
                // to.
                c.AddContent(1, BuildColumn<ReconDetailVm, int>("对明细账结果", ctx.MatchState, v => ctx.MatchState = v, () => ctx.MatchState, 120, template: d => t => t.AddContent(0, d.Row.ResultText)));
                c.AddContent(2, BuildColumn<ReconDetailVm, string>("人员编号", ctx.PsnNo, v => ctx.PsnNo = v, () => ctx.PsnNo, 180));
                c.AddContent(3, BuildColumn<ReconDetailVm, string>("结算ID", ctx.SetlId, v => ctx.SetlId = v, () => ctx.SetlId, 180));
                c.AddContent(4, BuildColumn<ReconDetailVm, string>("就诊ID", ctx.MdtrtId, v => ctx.MdtrtId = v, () => ctx.MdtrtId, 120));
                // A record with no local side shows a dash instead of 0.00, so a missing local
                // record is not mistaken for a zero amount. The next three money columns do the
                // same.
                c.AddContent(5, BuildColumn<ReconDetailVm, decimal>("医疗费总额", ctx.LocalMedfee, v => ctx.LocalMedfee = v, () => ctx.LocalMedfee, 110, Alignment.Right,
                    d => t => t.AddContent(0, d.Row.HasLocal ? d.Row.LocalMedfee.ToString("N2") : "—")));
                c.AddContent(6, BuildColumn<ReconDetailVm, decimal>("基金支付总额", ctx.LocalFund, v => ctx.LocalFund = v, () => ctx.LocalFund, 110, Alignment.Right,
                    d => t => t.AddContent(0, d.Row.HasLocal ? d.Row.LocalFund.ToString("N2") : "—")));
                c.AddContent(7, BuildColumn<ReconDetailVm, decimal>("个人账户支出", ctx.LocalAcct, v => ctx.LocalAcct = v, () => ctx.LocalAcct, 110, Alignment.Right,
                    d => t => t.AddContent(0, d.Row.HasLocal ? d.Row.LocalAcct.ToString("N2") : "—")));
                c.AddContent(8, BuildColumn<ReconDetailVm, decimal>("现金支付金额", ctx.LocalCash, v => ctx.LocalCash = v, () => ctx.LocalCash, 110, Alignment.Right,
                    d => t => t.AddContent(0, d.Row.HasLocal ? d.Row.LocalCash.ToString("N2") : "—")));
                // Only the value 1 reads as yes; every other value reads as no.
                c.AddContent(9, BuildColumn<ReconDetailVm, int>("退费结算标志", ctx.RefdSetlFlag, v => ctx.RefdSetlFlag = v, () => ctx.RefdSetlFlag, 100, Alignment.Center,
                    d => t => t.AddContent(0, d.Row.RefdSetlFlag == 1 ? "是" : "否")));
                c.AddContent(10, BuildColumn<ReconDetailVm, string>("发送方报文ID", ctx.MedinsSetlId, v => ctx.MedinsSetlId = v, () => ctx.MedinsSetlId, 180));
                c.AddContent(11, BuildColumn<ReconDetailVm, string>("备注", ctx.Memo, v => ctx.Memo = v, () => ctx.Memo));
            }, g => g.AddAttribute(14, "SetRowClassFormatter", new Func<ReconDetailVm, string>(ReconDetailRowClass))));
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// A plain input checkbox with hand-written two-way binding on row.Selected. It writes into
        /// the view model object directly, not into a separate selection list.
        /// </summary>
        private void BuildSelectCheckbox(RenderTreeBuilder b, ReconDetailVm row)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "checkbox");
            // FormatValue keeps the bool. The renderer emits checked for true and omits it for
            // false.
            b.AddAttribute(2, "checked", BindConverter.FormatValue(row.Selected));
            // CreateBinder turns the change event's value into a bool and assigns it to
            // row.Selected. With this page as receiver, the page re-renders afterwards.
            b.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(v => row.Selected = v), row.Selected));
            // Tells the renderer that the browser itself changes "checked", so its copy of the
            // attribute stays in step with user clicks.
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
        }

        /// <summary>
        /// Pending-settlement grid. Its selection is bound two-way to PendingSelectedRows, which
        /// enables the submit and undo buttons.
        /// </summary>
        private void BuildPendingGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbPendingSettleRow>(PendingTableData, 120, "未查询到相关数据", 600, ctx => c =>
            {
                // The tag shows the raw ClrType code coloured by GetClrTypeColor. The name is in
                // the next column.
                c.AddContent(0, BuildColumn<YbPendingSettleRow, string>("清算类型", ctx.ClrType, v => ctx.ClrType = v, () => ctx.ClrType, 100,
                    template: item => t => t.AddContent(0, BuildTag(GetClrTypeColor(item.Row.ClrType), item.Row.ClrType))));
                c.AddContent(1, BuildColumn<YbPendingSettleRow, string>("清算类型名称", ctx.ClrTypeName, v => ctx.ClrTypeName = v, () => ctx.ClrTypeName));
                c.AddContent(2, BuildColumn<YbPendingSettleRow, string>("清算年月", ctx.Setlym, v => ctx.Setlym = v, () => ctx.Setlym, 100));
                c.AddContent(3, BuildColumn<YbPendingSettleRow, int>("人次", ctx.Psntime, v => ctx.Psntime = v, () => ctx.Psntime, 80, Alignment.Right));
                c.AddContent(4, BuildColumn<YbPendingSettleRow, decimal>("医疗费总额", ctx.MedfeeSumamt, v => ctx.MedfeeSumamt = v, () => ctx.MedfeeSumamt, 120, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.MedfeeSumamt.ToString("N2"))));
                c.AddContent(5, BuildColumn<YbPendingSettleRow, decimal>("基金申请总额", ctx.FundAppySum, v => ctx.FundAppySum = v, () => ctx.FundAppySum, 120, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.FundAppySum.ToString("N2"))));
                c.AddContent(6, BuildColumn<YbPendingSettleRow, decimal>("个人账户", ctx.AcctPay, v => ctx.AcctPay = v, () => ctx.AcctPay, 120, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.AcctPay.ToString("N2"))));
                c.AddContent(7, BuildColumn<YbPendingSettleRow, decimal>("现金支付", ctx.CashPayamt, v => ctx.CashPayamt = v, () => ctx.CashPayamt, 120, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.CashPayamt.ToString("N2"))));
            }, g =>
            {
                // Selection attributes use sequences 14–16. They fall between the fixed Height
                // (13) and TableColumns (20) attributes that BuildGrid adds, so sequence numbers
                // keep rising within the component frame.
                g.AddAttribute(14, "ClickToSelect", true);
                // SelectedRows in and SelectedRowsChanged out keep PendingSelectedRows and the
                // grid's selection in step.
                g.AddAttribute(15, "SelectedRows", PendingSelectedRows);
                g.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<YbPendingSettleRow>>(this, v => PendingSelectedRows = v));
            }));
        }

        /// <summary>
        /// Check-result grid. Rows can be clicked to select, but no selection is bound back to the
        /// page.
        /// </summary>
        private void BuildCheckGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbCheckResultRow>(CheckTableData, 200, "未查询到相关数据", 600, ctx => c =>
            {
                c.AddContent(0, BuildColumn<YbCheckResultRow, string>("清算类型", ctx.ClrType, v => ctx.ClrType = v, () => ctx.ClrType, 100,
                    template: item => t => t.AddContent(0, BuildTag(GetClrTypeColor(item.Row.ClrType), GetClrTypeName(item.Row.ClrType)))));
                c.AddContent(1, BuildColumn<YbCheckResultRow, string>("清算年月", ctx.Setlym, v => ctx.Setlym = v, () => ctx.Setlym, 100));
                // Counts and amounts in this grid are string fields shown as they are, with no N2
                // formatting.
                c.AddContent(2, BuildColumn<YbCheckResultRow, string>("结算笔数", ctx.FixmedinsSetlCnt, v => ctx.FixmedinsSetlCnt = v, () => ctx.FixmedinsSetlCnt, 100, Alignment.Right));
                c.AddContent(3, BuildColumn<YbCheckResultRow, string>("医疗费总额", ctx.MedfeeSumamt, v => ctx.MedfeeSumamt = v, () => ctx.MedfeeSumamt, 120, Alignment.Right));
                c.AddContent(4, BuildColumn<YbCheckResultRow, string>("基金支付总额", ctx.FundPaySumamt, v => ctx.FundPaySumamt = v, () => ctx.FundPaySumamt, 120, Alignment.Right));
                c.AddContent(5, BuildColumn<YbCheckResultRow, string>("个人账户", ctx.AcctPay, v => ctx.AcctPay = v, () => ctx.AcctPay, 120, Alignment.Right));
                c.AddContent(6, BuildColumn<YbCheckResultRow, string>("现金支付", ctx.CashPayamt, v => ctx.CashPayamt = v, () => ctx.CashPayamt, 120, Alignment.Right));
                c.AddContent(7, BuildColumn<YbCheckResultRow, string>("核定结果", ctx.CheckResult, v => ctx.CheckResult = v, () => ctx.CheckResult, 120, template: item => t =>
                {
                    // An empty or null result shows no tag at all.
                    if (!string.IsNullOrEmpty(item.Row.CheckResult))
                    {
                        // Only the exact string "通过" is green; any other non-empty result is red.
                        var color = item.Row.CheckResult == "通过" ? "green" : "red";
                        t.AddContent(0, BuildTag(color, item.Row.CheckResult));
                    }
                }));
                c.AddContent(8, BuildColumn<YbCheckResultRow, string>("备注", ctx.Remark, v => ctx.Remark = v, () => ctx.Remark));
            }, g => g.AddAttribute(14, "ClickToSelect", true)));
        }

        /// <summary>
        /// Completed-settlement grid. Its selection is bound two-way to CompletedSelectedRows.
        /// </summary>
        private void BuildCompletedGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbBillLogEntity>(CompletedTableData, 120, "未查询到相关数据", 600, ctx => c =>
            {
                c.AddContent(0, BuildColumn<YbBillLogEntity, string>("就诊ID", ctx.mdtrt_id, v => ctx.mdtrt_id = v, () => ctx.mdtrt_id, 140));
                c.AddContent(1, BuildColumn<YbBillLogEntity, string>("人员编号", ctx.psn_no, v => ctx.psn_no = v, () => ctx.psn_no, 120));
                c.AddContent(2, BuildColumn<YbBillLogEntity, string>("姓名", ctx.psn_name, v => ctx.psn_name = v, () => ctx.psn_name, 100));
                // The insurance type is shown as its raw value in a blue tag.
                c.AddContent(3, BuildColumn<YbBillLogEntity, string>("险种", ctx.insutype, v => ctx.insutype = v, () => ctx.insutype, 100,
                    template: item => t => t.AddContent(0, BuildTag("blue", item.Row.insutype))));
                c.AddContent(4, BuildColumn<YbBillLogEntity, string>("总金额", ctx.medfee_sumamt, v => ctx.medfee_sumamt = v, () => ctx.medfee_sumamt, 110, Alignment.Right));
                c.AddContent(5, BuildColumn<YbBillLogEntity, string>("基金支付", ctx.fund_pay_sumamt, v => ctx.fund_pay_sumamt = v, () => ctx.fund_pay_sumamt, 110, Alignment.Right));
                c.AddContent(6, BuildColumn<YbBillLogEntity, string>("个人账户", ctx.acct_pay, v => ctx.acct_pay = v, () => ctx.acct_pay, 110, Alignment.Right));
                c.AddContent(7, BuildColumn<YbBillLogEntity, string>("现金", ctx.cash_payamt, v => ctx.cash_payamt = v, () => ctx.cash_payamt, 110, Alignment.Right));
                c.AddContent(8, BuildColumn<YbBillLogEntity, string>("结算时间", ctx.setl_time, v => ctx.setl_time = v, () => ctx.setl_time, 160));
                c.AddContent(9, BuildColumn<YbBillLogEntity, string>("清算类型", ctx.clr_type, v => ctx.clr_type = v, () => ctx.clr_type, 100,
                    template: item => t => t.AddContent(0, BuildTag(GetClrTypeColor(item.Row.clr_type), GetClrTypeName(item.Row.clr_type)))));
                c.AddContent(10, BuildColumn<YbBillLogEntity, string>("参保地", ctx.insuplc_admdvs, v => ctx.insuplc_admdvs = v, () => ctx.insuplc_admdvs));
            }, g =>
            {
                // Same 14–16 selection attributes as the pending grid, writing to
                // CompletedSelectedRows.
                g.AddAttribute(14, "ClickToSelect", true);
                g.AddAttribute(15, "SelectedRows", CompletedSelectedRows);
                g.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<YbBillLogEntity>>(this, v => CompletedSelectedRows = v));
            }));
        }

        /// <summary>
        /// Bill-detail grid over BillTableData, with selection bound to BillSelectedRows and a
        /// serial-number column.
        /// </summary>
        private void BuildBillGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbBillLogEntity>(BillTableData, 120, "未查询到相关数据", 600, ctx => c =>
            {
                // The serial comes from the row's position in BillAllData, not in BillTableData. A
                // row at index 4 shows 5, and a row not found in BillAllData gets IndexOf −1 + 1,
                // which shows 0.
                c.AddContent(0, BuildColumn<YbBillLogEntity, string>("序号", ctx.setl_id, v => ctx.setl_id = v, () => ctx.setl_id, 60, Alignment.Center,
                    item => t => t.AddContent(0, BillAllData.IndexOf(item.Row) + 1)));
                c.AddContent(1, BuildColumn<YbBillLogEntity, string>("就诊ID", ctx.mdtrt_id, v => ctx.mdtrt_id = v, () => ctx.mdtrt_id, 140));
                c.AddContent(2, BuildColumn<YbBillLogEntity, string>("人员编号", ctx.psn_no, v => ctx.psn_no = v, () => ctx.psn_no, 120));
                c.AddContent(3, BuildColumn<YbBillLogEntity, string>("姓名", ctx.psn_name, v => ctx.psn_name = v, () => ctx.psn_name, 100));
                c.AddContent(4, BuildColumn<YbBillLogEntity, string>("总金额", ctx.medfee_sumamt, v => ctx.medfee_sumamt = v, () => ctx.medfee_sumamt, 110, Alignment.Right));
                c.AddContent(5, BuildColumn<YbBillLogEntity, string>("基金支付", ctx.fund_pay_sumamt, v => ctx.fund_pay_sumamt = v, () => ctx.fund_pay_sumamt, 110, Alignment.Right));
                c.AddContent(6, BuildColumn<YbBillLogEntity, string>("个人账户", ctx.acct_pay, v => ctx.acct_pay = v, () => ctx.acct_pay, 110, Alignment.Right));
                c.AddContent(7, BuildColumn<YbBillLogEntity, string>("现金", ctx.cash_payamt, v => ctx.cash_payamt = v, () => ctx.cash_payamt, 110, Alignment.Right));
                c.AddContent(8, BuildColumn<YbBillLogEntity, string>("结算时间", ctx.setl_time, v => ctx.setl_time = v, () => ctx.setl_time, 160));
                c.AddContent(9, BuildColumn<YbBillLogEntity, string>("参保地", ctx.insuplc_admdvs, v => ctx.insuplc_admdvs = v, () => ctx.insuplc_admdvs));
                c.AddContent(10, BuildColumn<YbBillLogEntity, string>("医疗类别", ctx.med_type, v => ctx.med_type = v, () => ctx.med_type, 100));
                c.AddContent(11, BuildColumn<YbBillLogEntity, string>("清算类型", ctx.clr_type, v => ctx.clr_type = v, () => ctx.clr_type, 100,
                    template: item => t => t.AddContent(0, BuildTag(GetClrTypeColor(item.Row.clr_type), GetClrTypeName(item.Row.clr_type)))));
                c.AddContent(12, BuildColumn<YbBillLogEntity, string>("险种", ctx.insutype, v => ctx.insutype = v, () => ctx.insutype, 80));
                // Proof state is a nullable int rendered by RenderProofState, which also receives
                // the null case.
                c.AddContent(13, BuildColumn<YbBillLogEntity, int?>("对账状态", ctx.YbProofState, v => ctx.YbProofState = v, () => ctx.YbProofState, 100,
                    template: item => t => t.AddContent(0, RenderProofState(item.Row.YbProofState))));
            }, g =>
            {
                // Selection attributes for this grid, writing to BillSelectedRows.
                g.AddAttribute(14, "ClickToSelect", true);
                g.AddAttribute(15, "SelectedRows", BillSelectedRows);
                g.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<YbBillLogEntity>>(this, v => BillSelectedRows = v));
            }));
        }

        /// <summary>
        /// Settlement-bill grid. Its serial numbers continue across pages, and its selection is
        /// bound to SettleSelectedRows.
        /// </summary>
        private void BuildSettleGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbBillLogEntity>(SettleTableData, 180, "未查询到相关数据", 600, ctx => c =>
            {
                // Serial = index within the page + 1 + (PageIndex − 1) × PageSize. On page 3 with
                // size 20, the third row is 2 + 1 + 40 = 43. This assumes PageIndex starts at 1.
                c.AddContent(0, BuildColumn<YbBillLogEntity, string>("序号", ctx.setl_id, v => ctx.setl_id = v, () => ctx.setl_id, 60, Alignment.Center,
                    item => t => t.AddContent(0, SettleTableData.IndexOf(item.Row) + 1 + (SettlePagerInfo.PageIndex - 1) * SettlePagerInfo.PageSize)));
                c.AddContent(1, BuildColumn<YbBillLogEntity, string>("就诊ID", ctx.mdtrt_id, v => ctx.mdtrt_id = v, () => ctx.mdtrt_id, 140));
                c.AddContent(2, BuildColumn<YbBillLogEntity, string>("人员编号", ctx.psn_no, v => ctx.psn_no = v, () => ctx.psn_no, 120));
                c.AddContent(3, BuildColumn<YbBillLogEntity, string>("姓名", ctx.psn_name, v => ctx.psn_name = v, () => ctx.psn_name, 100));
                c.AddContent(4, BuildColumn<YbBillLogEntity, string>("证件号", ctx.cert_no, v => ctx.cert_no = v, () => ctx.cert_no));
                c.AddContent(5, BuildColumn<YbBillLogEntity, string>("险种", ctx.insutype, v => ctx.insutype = v, () => ctx.insutype, 100));
                c.AddContent(6, BuildColumn<YbBillLogEntity, string>("清算类型", ctx.clr_type, v => ctx.clr_type = v, () => ctx.clr_type, 100, template: item => t =>
                {
                    // GetClrTypeDisplay returns the caption and colour together, unlike the
                    // separate name and colour helpers the other grids use.
                    var (text, color) = GetClrTypeDisplay(item.Row.clr_type);
                    t.AddContent(0, BuildTag(color, text));
                }));
                c.AddContent(7, BuildColumn<YbBillLogEntity, string>("总金额", ctx.medfee_sumamt, v => ctx.medfee_sumamt = v, () => ctx.medfee_sumamt, 100, Alignment.Right));
                c.AddContent(8, BuildColumn<YbBillLogEntity, string>("基金支付", ctx.fund_pay_sumamt, v => ctx.fund_pay_sumamt = v, () => ctx.fund_pay_sumamt, 100, Alignment.Right));
                c.AddContent(9, BuildColumn<YbBillLogEntity, string>("个人账户", ctx.acct_pay, v => ctx.acct_pay = v, () => ctx.acct_pay, 100, Alignment.Right));
                c.AddContent(10, BuildColumn<YbBillLogEntity, string>("现金", ctx.cash_payamt, v => ctx.cash_payamt = v, () => ctx.cash_payamt, 100, Alignment.Right));
                c.AddContent(11, BuildColumn<YbBillLogEntity, string>("结算时间", ctx.setl_time, v => ctx.setl_time = v, () => ctx.setl_time, 160));
                c.AddContent(12, BuildColumn<YbBillLogEntity, string>("参保地", ctx.insuplc_admdvs, v => ctx.insuplc_admdvs = v, () => ctx.insuplc_admdvs, 120));
                // A null flag counts as 0 through GetValueOrDefault and so shows the default "no"
                // tag; only 1 shows the red "yes".
                c.AddContent(13, BuildColumn<YbBillLogEntity, int?>("退费标志", ctx.refd_setl_flag, v => ctx.refd_setl_flag = v, () => ctx.refd_setl_flag, 80,
                    template: item => t => t.AddContent(0, item.Row.refd_setl_flag.GetValueOrDefault() == 1 ? BuildTag("red", "是") : BuildTag("default", "否"))));
            }, g =>
            {
                g.AddAttribute(14, "ClickToSelect", true);
                g.AddAttribute(15, "SelectedRows", SettleSelectedRows);
                g.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<YbBillLogEntity>>(this, v => SettleSelectedRows = v));
            }));
        }

        /// <summary>
        /// Totals bar for the settlement tab. Its labels and the Summary* values describe the rows
        /// on the current page.
        /// </summary>
        private void BuildSettleSummaryBar(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "yb-summary-bar");
            // The count is SettleTableData.Count, the number of rows on this page, not the pager's
            // total.
            b.AddContent(2, BuildSummaryItem("strong", "当前页: ", SettleTableData.Count.ToString(), suffix: " 条"));
            b.AddContent(3, BuildSummaryItem("strong", "页内总金额: ", SummaryMedfee.ToString("N2"), "color: #1890ff;"));
            b.AddContent(4, BuildSummaryItem("strong", "基金支付: ", SummaryFundPay.ToString("N2"), "color: #52c41a;"));
            b.AddContent(5, BuildSummaryItem("strong", "个人账户: ", SummaryAcctPay.ToString("N2")));
            b.AddContent(6, BuildSummaryItem("strong", "现金: ", SummaryCashPay.ToString("N2")));
            b.CloseElement();
        }

        /// <summary>
        /// Reconciliation log grid, striped, with no row selection.
        /// </summary>
        private void BuildLogGrid(RenderTreeBuilder b)
        {
            b.AddContent(0, BuildGrid<YbReconSessionEntity>(LogTableData, 200, "未查询到对账记录", 600, ctx => c =>
            {
                // Creation time is shown with a fixed 24-hour, culture-independent pattern.
                c.AddContent(0, BuildColumn<YbReconSessionEntity, DateTime>("对账时间", ctx.CreationTime, v => ctx.CreationTime = v, () => ctx.CreationTime, 160,
                    template: item => t => t.AddContent(0, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"))));
                c.AddContent(1, BuildColumn<YbReconSessionEntity, string>("对账人", ctx.CreatorName, v => ctx.CreatorName = v, () => ctx.CreatorName, 100));
                c.AddContent(2, BuildColumn<YbReconSessionEntity, string>("批次号", ctx.ReconBatchNo, v => ctx.ReconBatchNo = v, () => ctx.ReconBatchNo, 170));
                // Same "0" and "E" mapping as the summary result cell, except that null or any
                // other value shows red unbalanced; there is no not-reconciled state here.
                c.AddContent(3, BuildColumn<YbReconSessionEntity, string>("结论", ctx.StmtRslt, v => ctx.StmtRslt = v, () => ctx.StmtRslt, 80, template: item => t =>
                    t.AddContent(0, item.Row.StmtRslt == "0" ? BuildTag("green", "平")
                        : item.Row.StmtRslt == "E" ? BuildTag("orange", "异常")
                        : BuildTag("red", "不平"))));
                c.AddContent(4, BuildColumn<YbReconSessionEntity, string>("经办机构", ctx.SetlOptins, v => ctx.SetlOptins = v, () => ctx.SetlOptins, 120));
                c.AddContent(5, BuildColumn<YbReconSessionEntity, string>("清算类别", ctx.ClrTypeName, v => ctx.ClrTypeName = v, () => ctx.ClrTypeName, 100));
                c.AddContent(6, BuildColumn<YbReconSessionEntity, string>("险种", ctx.InsutypeName, v => ctx.InsutypeName = v, () => ctx.InsutypeName, 150));
                c.AddContent(7, BuildColumn<YbReconSessionEntity, decimal>("本地医疗费", ctx.LocalMedfee, v => ctx.LocalMedfee = v, () => ctx.LocalMedfee, 110, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.LocalMedfee.ToString("N2"))));
                c.AddContent(8, BuildColumn<YbReconSessionEntity, decimal>("中心医疗费", ctx.CenterMedfee, v => ctx.CenterMedfee = v, () => ctx.CenterMedfee, 110, Alignment.Right,
                    item => t => t.AddContent(0, item.Row.CenterMedfee.ToString("N2"))));
                c.AddContent(9, BuildColumn<YbReconSessionEntity, int>("已对平笔数", ctx.ProofedCount, v => ctx.ProofedCount = v, () => ctx.ProofedCount, 100, Alignment.Right));
                c.AddContent(10, BuildColumn<YbReconSessionEntity, string>("说明", ctx.StmtRsltDscr, v => ctx.StmtRsltDscr = v, () => ctx.StmtRsltDscr));
            }, g => g.AddAttribute(14, "IsStriped", true)));
        }

        /// <summary>
        /// Only the completed, bill-detail and settlement tabs get a pager. Each binds its own
        /// pager-info object and reload handler.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder b)
        {
            if (ActiveTab == "completed")
            {
                // TotalCount is cast to int for the pager's Total parameter.
                b.AddContent(0, BuildPager((int)CompletedPagerInfo.TotalCount, CompletedPagerInfo.PageIndex, v => CompletedPagerInfo.PageIndex = v,
                    CompletedPagerInfo.PageSize, v => CompletedPagerInfo.PageSize = v, OnCompletedPageChanged));
            }
            else if (ActiveTab == "bill-detail")
            {
                b.AddContent(1, BuildPager((int)BillPagerInfo.TotalCount, BillPagerInfo.PageIndex, v => BillPagerInfo.PageIndex = v,
                    BillPagerInfo.PageSize, v => BillPagerInfo.PageSize = v, OnBillPageChanged));
            }
            else if (ActiveTab == "settlement")
            {
                // The settlement pager calls LoadSettlement directly when the page changes, not a
                // tab-specific page-changed handler.
                b.AddContent(2, BuildPager((int)SettlePagerInfo.TotalCount, SettlePagerInfo.PageIndex, v => SettlePagerInfo.PageIndex = v,
                    SettlePagerInfo.PageSize, v => SettlePagerInfo.PageSize = v, LoadSettlement));
            }
        }

        /// <summary>
        /// Wraps ListPagePagination with two-way PageIndex and PageSize plus an OnPageChanged
        /// callback that runs the reload.
        /// </summary>
        private RenderFragment BuildPager(int total, int pageIndex, Action<int> pageIndexChanged, int pageSize, Action<int> pageSizeChanged, Func<Task> onPageChanged) => b =>
        {
            b.OpenComponent<ListPagePagination>(0);
            b.AddAttribute(1, "Total", total);
            b.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, onPageChanged));
            b.AddAttribute(3, "PageIndex", pageIndex);
            b.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, pageIndexChanged));
            b.AddAttribute(5, "PageSize", pageSize);
            b.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, pageSizeChanged));
            b.CloseComponent();
        };

        /// <summary>
        /// Labelled wrapper for one search control. The label goes into raw markup through string
        /// interpolation, so it must already be valid HTML text.
        /// </summary>
        private static RenderFragment BuildSearchField(string label, RenderFragment content) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "search-field");
            // AddMarkupContent does not encode its text; the labels passed here are fixed
            // literals.
            b.AddMarkupContent(2, $"<span class=\"search-field-label\">{label}</span>");
            b.AddContent(3, content);
            b.CloseElement();
        };

        /// <summary>
        /// Date range picker with separate two-way start and end values. OnChanged receives the
        /// tab's query handler.
        /// </summary>
        private RenderFragment BuildDateRange(DateTime? start, Action<DateTime?> startChanged, DateTime? end, Action<DateTime?> endChanged, Func<Task> onChanged) => b =>
        {
            b.OpenComponent<DateRangePicker>(0);
            // The picker's OnChanged runs the query, so picking a range reloads the tab without
            // pressing its query button.
            b.AddAttribute(1, "OnChanged", EventCallback.Factory.Create(this, onChanged));
            b.AddAttribute(2, "StartValue", start);
            b.AddAttribute(3, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, startChanged));
            b.AddAttribute(4, "EndValue", end);
            b.AddAttribute(5, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, endChanged));
            b.CloseComponent();
        };

        /// <summary>
        /// Text input bound two-way through Value, ValueChanged and ValueExpression. Width becomes
        /// an inline CSS width.
        /// </summary>
        private RenderFragment BuildTextInput(string placeholder, string width, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression) => b =>
        {
            b.OpenComponent<AntDesign.Input<string>>(0);
            b.AddAttribute(1, "Placeholder", placeholder);
            b.AddAttribute(2, "Style", $"width: {width};");
            b.AddAttribute(3, "Value", value);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            b.AddAttribute(5, "ValueExpression", valueExpression);
            b.CloseComponent();
        };

        /// <summary>
        /// String select whose options come from a (Value, Label) tuple array. The picked option's
        /// Value string is passed to valueChanged.
        /// </summary>
        private RenderFragment BuildOptionSelect(string placeholder, string width, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression, (string Value, string Label)[] options) => b =>
        {
            b.OpenComponent<AntDesign.Select<string, string>>(0);
            b.AddAttribute(1, "Placeholder", placeholder);
            b.AddAttribute(2, "Style", $"width: {width};");
            b.AddAttribute(3, "Value", value);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            b.AddAttribute(5, "ValueExpression", valueExpression);
            b.AddAttribute(6, "SelectOptions", (RenderFragment)(o =>
            {
                // Options keep their array order, and the sequence numbers repeat on each
                // iteration as usual for loops.
                foreach (var (optionValue, optionLabel) in options)
                {
                    o.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                    o.AddAttribute(1, "Value", optionValue);
                    o.AddAttribute(2, "Label", optionLabel);
                    o.CloseComponent();
                }
            }));
            b.CloseComponent();
        };

        /// <summary>
        /// Generic button factory. The optional flags map directly to the button's Ghost, Danger,
        /// Loading and Disabled parameters, and the click runs onClick with this page as receiver.
        /// </summary>
        private RenderFragment BuildButton(string text, Func<Task> onClick, string? type = null, string? size = null, bool ghost = false, bool danger = false, bool loading = false, bool disabled = false) => b =>
        {
            b.OpenComponent<AntDesign.Button>(0);
            // Type and Size are set only when given, so the component's own defaults apply
            // otherwise.
            if (type != null) b.AddAttribute(1, "Type", type);
            if (size != null) b.AddAttribute(2, "Size", size);
            b.AddAttribute(3, "Ghost", ghost);
            b.AddAttribute(4, "Danger", danger);
            b.AddAttribute(5, "Loading", loading);
            b.AddAttribute(6, "Disabled", disabled);
            // The EventCallback awaits onClick's task and then re-renders this page, so loading
            // flags the handler changes show up afterwards.
            b.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
            b.CloseComponent();
        };

        /// <summary>
        /// Coloured tag with text content. The colour string is passed to the Tag component as
        /// given.
        /// </summary>
        private static RenderFragment BuildTag(string color, string text) => b =>
        {
            b.OpenComponent<AntDesign.Tag>(0);
            b.AddAttribute(1, "Color", color);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
            b.CloseComponent();
        };

        /// <summary>
        /// Shared grid setup: bordered, with the table's own toolbar, search, buttons, paging and
        /// multi-select turned off, virtual scrolling, and a fixed height. TItem must be a class
        /// with a parameterless constructor, matching the constraint on Table&lt;TItem&gt;.
        /// </summary>
        private RenderFragment BuildGrid<TItem>(IEnumerable<TItem> items, int columnMinWidth, string emptyText, int height, RenderFragment<TItem> columns, Action<RenderTreeBuilder>? extraAttributes = null)
            where TItem : class, new() => b =>
        {
            b.OpenComponent<Table<TItem>>(0);
            // The width and the Height below are cast to int? to match the component's nullable
            // parameters.
            b.AddAttribute(1, "ColumnMinWidth", (int?)columnMinWidth);
            b.AddAttribute(2, "Items", items);
            b.AddAttribute(3, "IsBordered", true);
            b.AddAttribute(4, "ShowEmpty", true);
            b.AddAttribute(5, "EmptyText", emptyText);
            // No built-in multi-select checkbox column. Selection on the grids that use it comes
            // from ClickToSelect with SelectedRows.
            b.AddAttribute(6, "IsMultipleSelect", false);
            b.AddAttribute(7, "ShowToolbar", false);
            b.AddAttribute(8, "ShowSearch", false);
            b.AddAttribute(9, "ShowExtendButtons", false);
            b.AddAttribute(10, "ShowDefaultButtons", false);
            // The table does no paging itself. Tabs that page use the layout's pager and reload
            // their data through the pager callbacks.
            b.AddAttribute(11, "IsPagination", false);
            // Virtual mode renders only the rows visible within the fixed Height, which keeps
            // large result sets light.
            b.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
            b.AddAttribute(13, "Height", (int?)height);
            // Caller-specific attributes go here and must use sequences 14–19. That keeps them
            // after Height (13) and before TableColumns (20).
            extraAttributes?.Invoke(b);
            // The column fragment receives an item instance and emits one TableColumn per column.
            b.AddAttribute(20, "TableColumns", columns);
            b.CloseComponent();
        };

        /// <summary>
        /// One grid column bound to a property of the context item through Field, FieldChanged and
        /// FieldExpression. Width, Fixed, Align and Template are sent only when supplied, so the
        /// column's defaults apply otherwise.
        /// </summary>
        private RenderFragment BuildColumn<TItem, TType>(string text, TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            int? width = null, Alignment? align = null, RenderFragment<TableColumnContext<TItem, TType>>? template = null, bool isFixed = false)
            where TItem : class, new() => b =>
        {
            b.OpenComponent<TableColumn<TItem, TType>>(0);
            b.AddAttribute(1, "Text", text);
            // Width stays nullable here, so the column's own width default applies when no width
            // is given.
            if (width.HasValue) b.AddAttribute(2, "Width", width);
            if (isFixed) b.AddAttribute(3, "Fixed", true);
            if (align.HasValue) b.AddAttribute(4, "Align", align);
            // The expression, not the value, tells the table which property the column shows.
            // Field and FieldExpression must point at the same property.
            b.AddAttribute(5, "Field", field);
            b.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            b.AddAttribute(7, "FieldExpression", fieldExpression);
            // Without a template the column shows the field's value as is; with one, the template
            // draws the cell from the row item.
            if (template != null) b.AddAttribute(8, "Template", template);
            b.CloseComponent();
        };
    }
}
