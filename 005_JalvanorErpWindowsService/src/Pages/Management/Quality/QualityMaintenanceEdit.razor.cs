/*
 * Renders and runs one page that creates, edits, audits or shows a single 养护单, made of a header in
 * model and rows in details, built in code with RenderTreeBuilder. OnInitializedAsync either seeds
 * a new header with a generated order number or loads a stored header and its rows. The render
 * methods then read model, details and the v-prefixed toolbar fields on every render. The 调入 and
 * search actions query goods batches through GoodsBatchDal and append only rows not already
 * present, keyed on GoodCode, BatchNo and IsChaiLing. OnSaveClick checks the header and rows,
 * stamps the chosen style and date onto both, and sends them together to GspMtOrderDal.Create,
 * while EditMode from the route decides which fields are editable and which buttons appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using Mapster;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// The page answers under both the maintenance and drug-maintenance prefixes, with or without
    /// an Id segment. The back and save actions always return to the drug-maintenance list,
    /// whichever route opened the page.
    /// </summary>
    [Route("/management/quality/maintenance/edit/{EditMode}")]
    [Route("/management/quality/maintenance/edit/{EditMode}/{Id}")]
    [Route("/management/quality/drug-maintenance/edit/{EditMode}")]
    [Route("/management/quality/drug-maintenance/edit/{EditMode}/{Id}")]
    public class QualityMaintenanceEdit : ComponentBase
    {
        /// <summary>
        /// 编辑模式
        /// </summary>
        [Parameter] public string EditMode { get; set; } = "add"; // add/edit/audit/detail

        /// <summary>
        /// 养护单ID
        /// </summary>
        [Parameter] public string Id { get; set; }

        /// <summary>
        /// 只读模式（详情/审核）
        /// </summary>
        bool isReadOnly => EditMode == "audit" || EditMode == "detail";

        /// <summary>
        /// 审核模式
        /// </summary>
        bool isAuditMode => EditMode == "audit";

        /// <summary>
        /// 编辑模式
        /// </summary>
        bool isEdit => EditMode == "edit";

        /// <summary>
        /// 页面标题
        /// </summary>
        string pageTitle => EditMode switch
        {
            "add" => "新增药品养护单",
            "edit" => "编辑药品养护单",
            "audit" => "审核药品养护单",
            "detail" => "药品养护单详情",
            _ => "药品养护管理"
        };

        #region 服务注入
        /// <summary>
        /// ModelCreator.Create&lt;T&gt;() supplies the header seeded in add mode, each new row and
        /// each query or save parameter. The empty fallbacks in LoadOrder are built with new
        /// instead.
        /// </summary>
        [Inject] Services.ModelCreatorService ModelCreator { get; set; }
        /// <summary>
        /// GoodsBatchDal feeds both ways of adding rows: GetGoodsBatchListForGspMt for 调入 and
        /// GetGoodsBatchList for the keyword search.
        /// </summary>
        [Inject] Dals.GoodsBatchDal GoodsBatchDal { get; set; }
        /// <summary>
        /// QualityViewDal is used only to read the header by Id in LoadOrder.
        /// </summary>
        [Inject] Dals.QualityViewDal QualityViewDal { get; set; }
        /// <summary>
        /// GspMtOrderDal produces order numbers, loads rows by OrderNo and performs the final
        /// Create on save.
        /// </summary>
        [Inject] Dals.GspMtOrderDal GspMtOrderDal { get; set; }
        /// <summary>
        /// The modal service is used only for the audit confirmation box. The interval dialog is a
        /// separate Modal component declared in BuildRenderTree.
        /// </summary>
        [Inject] AntDesign.ModalService Modal { get; set; }
        /// <summary>
        /// Message shows the save-time warnings and the text of exceptions caught around each DAL
        /// call.
        /// </summary>
        [Inject] Services.AppMessageService Message { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        #endregion

        /// <summary>
        /// 主表数据
        /// </summary>
        private Models.Dtos.GspMtmainDto model = new();
        /// <summary>
        /// 明细数据
        /// </summary>
        private List<Models.Dtos.GspMtlistDto> details = new();
        /// <summary>
        /// 选中的明细
        /// </summary>
        private List<Models.Dtos.GspMtlistDto> DetailSelectedRows = new();

        /// <summary>
        /// 养护方式
        /// </summary>
        private string vMtStyle = "普通养护";

        /// <summary>
        /// 养护方式标签
        /// </summary>
        private string vMtLabel = "养护时间";

        /// <summary>
        /// 比较方向
        /// </summary>
        private string vMtDirection = "大于";

        /// <summary>
        /// 时间间隔
        /// </summary>
        private int vDateSpan = 3;

        /// <summary>
        /// 时间单位
        /// </summary>
        private string vTimeUnit = "个月";

        /// <summary>
        /// 商品类分类
        /// </summary>
        private string vGoodType = "全部";

        /// <summary>
        /// 商品查询条件
        /// </summary>
        private string vGoodSearch = "";

        /// <summary>
        /// 商品类分类选项
        /// </summary>
        private readonly string[] goodTypes = new[]
        {
            "全部", "西药", "中成药", "中药饮片", "中草药", "医疗器械", "保健品",
            "食品", "化妆品", "医疗服务", "消毒用品", "其它"
        };

        #region 页面布局
        /// <summary>
        /// The tree has two siblings: the EditPageLayout holding the title bar and body, and the
        /// expiry-interval modal. The modal stays in the tree and is shown or hidden only through
        /// dateSpanVisible.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Title and body are passed as RenderFragment delegates, so RenderTitle and RenderBody
            // run each time the layout renders those slots and always read the current field
            // values.
            builder.OpenComponent<Shared.Components.EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();

            // 效期间隔设置弹窗
            builder.OpenComponent<AntDesign.Modal>(3);
            builder.AddAttribute(4, "Title", "药品养护时间间隔");
            // Visible is read from dateSpanVisible on each render. ShowDateSpanDialog,
            // OnDateSpanOkClick and the cancel lambda open or close the dialog just by setting
            // that flag and letting the component re-render.
            builder.AddAttribute(5, "Visible", dateSpanVisible);
            builder.AddAttribute(6, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnDateSpanOkClick));
            // Cancel only hides the dialog, and a typed value stays in vDateSpanInput.
            // ShowDateSpanDialog overwrites it from vDateSpan the next time, so an abandoned edit
            // never reaches vDateSpan.
            builder.AddAttribute(7, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => dateSpanVisible = false));
            // The casts wrap the plain strings in the nullable OneOf<string, RenderFragment> type
            // before they are passed as OkText and CancelText.
            builder.AddAttribute(8, "OkText", (OneOf<string, RenderFragment>?)"确定");
            builder.AddAttribute(9, "CancelText", (OneOf<string, RenderFragment>?)"取消");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                // The dialog body is one flex row that reads as a sentence: the order date, 小于,
                // the month count, then a closing phrase.
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "flex items-center gap-4");
                content.AddMarkupContent(13, "<span>调入效期距离</span>");
                content.OpenComponent<Shared.Components.EditableDatePicker<DateTime>>(14);
                // The date shown is the header's OrderTime. It is disabled and has no change
                // callback, so the dialog shows the base date the interval counts from but cannot
                // alter it.
                content.AddAttribute(15, "Value", model.OrderTime);
                content.AddAttribute(16, "Format", "yyyy-MM-dd");
                content.AddAttribute(17, "Disabled", true);
                content.AddAttribute(18, "Style", "width:160px;");
                content.CloseComponent();
                content.AddMarkupContent(19, "<span>小于</span>");
                content.OpenComponent<AntDesign.InputNumber<int>>(20);
                // Min 0 bounds the staged interval at zero. With 0, the 有效期 query date equals
                // OrderTime itself.
                content.AddAttribute(21, "Min", 0);
                content.AddAttribute(22, "Style", "width:80px;");
                content.AddAttribute(23, "Value", vDateSpanInput);
                // Typing updates only vDateSpanInput. vDateSpan, which the toolbar text and the 调入
                // query read, changes only when OK is pressed.
                content.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vDateSpanInput = v));
                content.AddAttribute(25, "ValueExpression", (Expression<Func<int>>)(() => vDateSpanInput));
                content.CloseComponent();
                content.AddMarkupContent(26, "<span>个月的数据。</span>");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// 标题栏
        /// </summary>
        private void RenderTitle(RenderTreeBuilder builder)
        {
            // The left side of the header holds a text button with an inline arrow icon that runs
            // OnBackClick, then the title chosen by pageTitle and a fixed subtitle.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:12px;");
            builder.OpenComponent<AntDesign.Button>(2);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(4, "Type", "text");
            builder.AddAttribute(5, "Size", "large");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(7, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
            builder.CloseComponent();
            builder.OpenElement(8, "div");
            builder.OpenElement(9, "h2");
            builder.AddAttribute(10, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
            // pageTitle maps the four known EditMode values. Any other value shows the generic
            // "药品养护管理".
            builder.AddContent(11, pageTitle);
            builder.CloseElement();
            builder.AddMarkupContent(12, "<div style=\"font-size:13px; color:#999; margin-top:2px;\">记录药品养护检查情况</div>");
            builder.CloseElement();
            builder.CloseElement();

            // The right side is a Space holding the action buttons, and which buttons it holds
            // depends on EditMode.
            builder.OpenComponent<AntDesign.Space>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(space =>
            {
                // Save appears in add, edit and any unrecognised mode, because only audit and
                // detail count as read-only.
                if (!isReadOnly)
                {
                    RenderPermButton(space, 15, "Add|Edit", false, OnSaveClick, "保存");
                }
                // Audit mode is read-only, so this branch is the only way a button appears there,
                // and 保存 is absent.
                if (isAuditMode)
                {
                    // Audit pass gets danger styling, which RenderPermButton adds only when its
                    // danger argument is true.
                    RenderPermButton(space, 16, "Audit", true, OnAuditPassClick, "审核通过");
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// 带权限的操作按钮
        /// </summary>
        private void RenderPermButton(RenderTreeBuilder builder, int sequence, string action, bool danger, Func<Task> onClick, string text)
        {
            // OpenRegion gives this helper its own sequence-number space. Its inner numbers can
            // restart at 0 on each call while the two calls from RenderTitle, keyed 15 and 16,
            // stay distinct for Blazor's diffing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.SpaceItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                // The action string goes to Shared.Components.PermView and the button becomes its
                // ChildContent, so the button is rendered only where that component renders its
                // child content.
                item.OpenComponent<Shared.Components.PermView>(2);
                item.AddAttribute(3, "Action", action);
                item.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<AntDesign.Button>(5);
                    perm.AddAttribute(6, "Type", "primary");
                    // Danger is added only when requested, so the save button keeps the
                    // component's default for that parameter.
                    if (danger)
                    {
                        perm.AddAttribute(7, "Danger", true);
                    }
                    // onClick is a Func<Task>, so the callback awaits the async handler and Blazor
                    // re-renders the page once it completes.
                    perm.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                    perm.AddAttribute(9, "ChildContent", (RenderFragment)(label => label.AddContent(10, text)));
                    perm.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 页面主体
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            // 主单信息
            builder.OpenElement(0, "div");
            // The header card holds the order number, order time, operator and auditor fields in
            // one grid.
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\"></div><h4 class=\"edit-card-header-title\">主单信息</h4></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "edit-form-grid");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "edit-field");
            builder.AddMarkupContent(9, "<label>养护单号</label>");
            // The order number input is always disabled and read-only. Its value comes from
            // GenerateOrderNo in add mode or from LoadOrder, not from typing here.
            builder.OpenComponent<AntDesign.Input<string>>(10);
            builder.AddAttribute(11, "ReadOnly", true);
            builder.AddAttribute(12, "Disabled", true);
            builder.AddAttribute(13, "Style", "font-weight:bold; color:#e74c3c;");
            builder.AddAttribute(14, "Value", model.OrderNo);
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => model.OrderNo = v));
            builder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => model.OrderNo));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "edit-field");
            builder.AddMarkupContent(19, "<label>单据时间</label>");
            // Order time is editable outside audit and detail modes. It is the base date for the
            // 调入 window, and at save it is copied to MTDate on the header and on every row.
            builder.OpenComponent<Shared.Components.EditableDatePicker<DateTime>>(20);
            builder.AddAttribute(21, "Format", "yyyy-MM-dd HH:mm:ss");
            builder.AddAttribute(22, "Style", "width:100%; min-width:230px;");
            builder.AddAttribute(23, "Disabled", isReadOnly);
            builder.AddAttribute(24, "Value", model.OrderTime);
            builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => model.OrderTime = v));
            builder.CloseComponent();
            builder.CloseElement();

            // The operator field follows the general read-only rule, so it is locked in audit and
            // detail modes.
            RenderUserField(builder, 26, "养护责任人", "请选择养护责任人", isReadOnly, model.OperatorId, v => model.OperatorId = v);
            // The auditor field uses the opposite rule: it is enabled only in audit mode and
            // disabled while adding or editing.
            RenderUserField(builder, 27, "审核员", "请选择审核员", !isAuditMode, model.AuditorId, v => model.AuditorId = v);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // 调入条件
            if (!isReadOnly)
            {
                // The 调入 and search toolbar is left out entirely in audit and detail modes, so
                // rows cannot be added there.
                RenderToolbar(builder, 28);
            }

            // 养护明细
            RenderDetailTable(builder, 29);

            // 备注
            RenderRemark(builder, 30);
        }

        /// <summary>
        /// 人员选择字段
        /// </summary>
        private void RenderUserField(RenderTreeBuilder builder, int sequence, string label, string placeholder, bool disabled, string value, Action<string> valueChanged)
        {
            // Each user field sits in its own region keyed by the caller's sequence, 26 or 27, so
            // the two calls from RenderBody reuse the same inner numbers without clashing.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-field");
            builder.OpenElement(2, "label");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenComponent<Shared.Components.UserDropListSelector>(4);
            builder.AddAttribute(5, "Placeholder", placeholder);
            builder.AddAttribute(6, "Disabled", disabled);
            // The selector gets the current user value as EditValue and reports changes through
            // valueChanged. That callback writes straight into model.OperatorId or
            // model.AuditorId.
            builder.AddAttribute(7, "EditValue", value);
            builder.AddAttribute(8, "EditValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 调入条件工具栏
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder, int sequence)
        {
            // Builds the condition bar: style radios, a live description of the date window, the
            // expiry button, the category select, the 调入 button and the keyword search.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white border rounded-xl p-4 mb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex gap-4 items-center flex-wrap");

            builder.AddMarkupContent(4, "<span class=\"text-sm font-medium text-slate-700\">养护类型</span>");
            builder.OpenComponent<AntDesign.RadioGroup<string>>(5);
            // The group carries two callbacks. ValueChanged stores the raw choice in vMtStyle, and
            // OnChange runs OnMtStyleChange, which also resets the label, direction, span and unit
            // for that style.
            builder.AddAttribute(6, "OnChange", EventCallback.Factory.Create<string>(this, v => OnMtStyleChange(v)));
            builder.AddAttribute(7, "Value", vMtStyle);
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vMtStyle = v));
            builder.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => vMtStyle));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(group =>
            {
                RenderRadio(group, 11, "普通养护");
                RenderRadio(group, 12, "重点养护");
                RenderRadio(group, 13, "有效期");
            }));
            builder.CloseComponent();

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "text-sm text-slate-500 ml-4");
            // The description is built from the four fields OnMtStyleChange sets. For "重点养护" it
            // reads "养护时间 距单据时间大于 30 天".
            builder.AddContent(16, vMtLabel);
            builder.AddContent(17, " 距单据时间");
            builder.AddContent(18, vMtDirection);
            builder.AddContent(19, " ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "font-bold text-orange-500");
            builder.AddContent(22, vDateSpan);
            builder.CloseElement();
            builder.AddContent(23, " ");
            builder.AddContent(24, vTimeUnit);
            builder.CloseElement();

            // Only the expiry style gets a button that opens the interval dialog. The other two
            // styles keep the fixed spans set by OnMtStyleChange.
            if (vMtStyle == "有效期")
            {
                builder.OpenComponent<AntDesign.Button>(25);
                builder.AddAttribute(26, "Size", "small");
                builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDateSpanDialog));
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(label => label.AddContent(29, "设置效期")));
                builder.CloseComponent();
            }

            builder.AddMarkupContent(30, "<span class=\"text-sm font-medium text-slate-700 ml-8\">商品分类</span>");
            // The category select writes vGoodType from the goodTypes list, and "全部" serves as
            // both the default value and the placeholder.
            builder.OpenComponent<AntDesign.Select<string, string>>(31);
            builder.AddAttribute(32, "Style", "width:120px;");
            builder.AddAttribute(33, "Placeholder", "全部");
            builder.AddAttribute(34, "Value", vGoodType);
            builder.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGoodType = v));
            builder.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => vGoodType));
            builder.AddAttribute(37, "SelectOptions", (RenderFragment)(options =>
            {
                foreach (var goodType in goodTypes)
                {
                    options.OpenComponent<AntDesign.SelectOption<string, string>>(38);
                    options.AddAttribute(39, "Value", goodType);
                    options.AddAttribute(40, "Label", goodType);
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(41);
            builder.AddAttribute(42, "Type", "primary");
            // 调入 runs OnImportBatchClick, which builds its date condition from vMtStyle and
            // vDateSpan as they stand at click time.
            builder.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnImportBatchClick));
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(label => label.AddContent(45, "调入")));
            builder.CloseComponent();

            builder.AddMarkupContent(46, "<span class=\"text-sm font-medium text-slate-700 ml-4\">商品选择</span>");
            builder.OpenComponent<AntDesign.Input<string>>(47);
            builder.AddAttribute(48, "Placeholder", "请输入查询条件...");
            builder.AddAttribute(49, "Style", "width:200px;");
            // Pressing Enter in the box and clicking the search icon button both call
            // OnGoodSearchClick, so both paths share its blank-input check.
            builder.AddAttribute(50, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnGoodSearchClick));
            builder.AddAttribute(51, "Value", vGoodSearch);
            builder.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGoodSearch = v));
            builder.AddAttribute(53, "ValueExpression", (Expression<Func<string>>)(() => vGoodSearch));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(54);
            builder.AddAttribute(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoodSearchClick));
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(icon =>
            {
                icon.OpenComponent<AntDesign.Icon>(57);
                icon.AddAttribute(58, "Type", "search");
                icon.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 养护类型选项
        /// </summary>
        private void RenderRadio(RenderTreeBuilder builder, int sequence, string value)
        {
            // Each radio is wrapped in a region so the three calls can reuse sequences 0 to 3. The
            // label equals the value, which is also the string OnMtStyleChange and
            // OnImportBatchClick compare against.
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Radio<string>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddContent(3, value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 养护明细表格
        /// </summary>
        private void RenderDetailTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white border rounded-xl mb-4");
            builder.AddAttribute(2, "style", "min-height:300px;");
            builder.OpenComponent<BootstrapBlazor.Components.Table<Models.Dtos.GspMtlistDto>>(3);
            // Items is the details list itself. The add handlers replace details with a new list
            // after appending, so the table receives a new instance.
            builder.AddAttribute(4, "Items", (IEnumerable<Models.Dtos.GspMtlistDto>)details);
            builder.AddAttribute(5, "IsBordered", true);
            builder.AddAttribute(6, "ShowEmpty", true);
            builder.AddAttribute(7, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(8, "IsMultipleSelect", false);
            builder.AddAttribute(9, "ShowToolbar", false);
            builder.AddAttribute(10, "ShowSearch", false);
            builder.AddAttribute(11, "ShowExtendButtons", false);
            builder.AddAttribute(12, "ShowDefaultButtons", false);
            builder.AddAttribute(13, "IsPagination", false);
            builder.AddAttribute(14, "ClickToSelect", true);
            // Virtual scrolling with a fixed 42px row height and no pagination keeps every detail
            // row in one scrolling list.
            builder.AddAttribute(15, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(16, "RowHeight", 42f);
            // Selection is two-way bound: ClickToSelect lets a row click select it, and the table
            // writes the new selection back into DetailSelectedRows.
            builder.AddAttribute(17, "SelectedRows", DetailSelectedRows);
            builder.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<Models.Dtos.GspMtlistDto>>(this, v => DetailSelectedRows = v));
            // TableColumns is a template over a row context. Each RenderColumn call binds one
            // GspMtlistDto property through its value, setter and expression.
            builder.AddAttribute(19, "TableColumns", (RenderFragment<Models.Dtos.GspMtlistDto>)(context => columns =>
            {
                // The 序号 column is bound to Id, but its template shows the row's position in
                // details plus one. The first row reads 1, and the numbers follow the current list
                // order.
                RenderColumn(columns, 20, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                    BootstrapBlazor.Components.Alignment.Center,
                    item => cell => cell.AddContent(0, details.IndexOf(item.Row) + 1));
                RenderColumn(columns, 21, "商品编码", 120, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
                RenderColumn(columns, 22, "商品名称", 200, context.GoodName, v => context.GoodName = v, () => context.GoodName);
                // Bound to the IsChaiLing bool. It shows a red "是" tag when true and a
                // default-coloured "否" tag when false.
                RenderColumn(columns, 23, "是否拆零", 80, context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
                    template: item => cell =>
                    {
                        cell.OpenComponent<AntDesign.Tag>(0);
                        cell.AddAttribute(1, "Color", item.Row.IsChaiLing ? "red" : "default");
                        cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, item.Row.IsChaiLing ? "是" : "否")));
                        cell.CloseComponent();
                    });
                RenderColumn(columns, 24, "生产厂家", 200, context.Factory, v => context.Factory = v, () => context.Factory);
                RenderColumn(columns, 25, "规格", 120, context.Spec, v => context.Spec = v, () => context.Spec);
                RenderColumn(columns, 26, "包装规格", 120, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
                RenderColumn(columns, 27, "批号", 120, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
                // The date columns show their values through templates as yyyy-MM-dd, dropping the
                // time part.
                RenderColumn(columns, 28, "生产日期", 100, context.MftDate, v => context.MftDate = v, () => context.MftDate,
                    template: item => cell => cell.AddContent(0, item.Row.MftDate.ToString("yyyy-MM-dd")));
                RenderColumn(columns, 29, "有效期", 100, context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
                    template: item => cell => cell.AddContent(0, item.Row.UsefulDate.ToString("yyyy-MM-dd")));
                RenderColumn(columns, 30, "单位", 60, context.MTStyle, v => context.MTStyle = v, () => context.MTStyle,
                    template: item => cell => cell.AddContent(0, item.Row.GoodsUnit));
                // Stock and maintenance quantity are right-aligned. OnSaveClick rejects any row
                // whose 养护数量 is larger than its 当前数量.
                RenderColumn(columns, 31, "当前数量", 100, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity,
                    BootstrapBlazor.Components.Alignment.Right);
                RenderColumn(columns, 32, "养护数量", 100, context.Quantity, v => context.Quantity = v, () => context.Quantity,
                    BootstrapBlazor.Components.Alignment.Right);
                // The five assessment columns start with the values written by the add handlers:
                // 合格, 完好, 合格, 继续销售 and 通过.
                RenderColumn(columns, 33, "外观质量", 120, context.FaceQlty, v => context.FaceQlty = v, () => context.FaceQlty);
                RenderColumn(columns, 34, "包装情况", 120, context.PackCase, v => context.PackCase = v, () => context.PackCase);
                RenderColumn(columns, 35, "质量情况", 120, context.Quality, v => context.Quality = v, () => context.Quality);
                RenderColumn(columns, 36, "处理意见", 120, context.Solution, v => context.Solution = v, () => context.Solution);
                RenderColumn(columns, 37, "处理结果", 120, context.Result, v => context.Result = v, () => context.Result);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 表格列
        /// </summary>
        private void RenderColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            BootstrapBlazor.Components.Alignment? align = null,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<Models.Dtos.GspMtlistDto, TType>> template = null)
        {
            // A region per column, keyed by the caller's sequence 20 to 37, lets every column
            // share the same inner numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<Models.Dtos.GspMtlistDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // Align and Template are added only when supplied, so columns without them keep the
            // TableColumn defaults.
            if (align != null)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", field);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(6, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 备注
        /// </summary>
        private void RenderRemark(RenderTreeBuilder builder, int sequence)
        {
            // The remark card is a single-column grid with one text input bound to model.Remark.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-card");
            builder.AddMarkupContent(2, "<div class=\"edit-card-header\"><div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #f59e0b, #d97706);\"></div><h4 class=\"edit-card-header-title\">备注</h4></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "edit-card-body");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "edit-form-grid-1");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "edit-field");
            builder.AddMarkupContent(9, "<label>备注信息</label>");
            builder.OpenComponent<AntDesign.Input<string>>(10);
            builder.AddAttribute(11, "Placeholder", "请输入备注");
            // The remark input is disabled in audit and detail modes.
            builder.AddAttribute(12, "Disabled", isReadOnly);
            builder.AddAttribute(13, "Value", model.Remark);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, v => model.Remark = v));
            builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => model.Remark));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // 新增模式
            if (EditMode == "add")
            {
                // Add mode ignores any Id and seeds a new header: a fresh Guid, OrderTime and
                // MTDate set to now, style "普通养护" to match the toolbar's initial vMtStyle, the
                // order type, and an awaited order number. Other modes load only when Id parses as
                // a Guid. A blank or malformed Id leaves the model from the field initializer and
                // an empty details list.
                model = ModelCreator.Create<Models.Dtos.GspMtmainDto>();
                model.Id = Guid.NewGuid();
                model.OrderTime = DateTime.Now;
                model.MTDate = DateTime.Now;
                model.MTStyle = "普通养护";
                model.OrderType = Models.Common.Enums.OrderType.养护单;

                // 创建单据编号
                model.OrderNo = await GenerateOrderNo();
            }
            else if (!string.IsNullOrEmpty(Id) && Guid.TryParse(Id, out var id))
            {
                // 加载单据数据
                await LoadOrder(id);
            }
        }

        /// <summary>
        /// 创建单据编号
        /// </summary>
        private async Task<string> GenerateOrderNo()
        {
            // A failure here gives a fallback number instead of an exception, so add mode still
            // opens with a number when the DAL call throws or returns null.
            try
            {
                var orderNoParam = ModelCreator.Create<Models.Params.CreateOrdernoParam>();
                orderNoParam.OrderType = Models.Common.Enums.OrderType.养护单;
                // await binds tighter than ??, so a null result from CreateOrderNo also falls back
                // to "YH" plus a yyyyMMddHHmmss timestamp, a 16-character value. An empty string
                // is not null and is returned as is.
                return await Task.Run(() =>
                {
                    return GspMtOrderDal.CreateOrderNo(orderNoParam);
                }) ?? $"YH{DateTime.Now:yyyyMMddHHmmss}";
            }
            catch
            {
                // The catch builds the same timestamp form, so a number from this path looks just
                // like the null-result fallback.
                return $"YH{DateTime.Now:yyyyMMddHHmmss}";
            }
        }

        /// <summary>
        /// 加载单据数据
        /// </summary>
        private async Task LoadOrder(Guid id)
        {
            // Loads the header by Id, then its rows by the header's OrderNo. Both steps share one
            // try, so a failure in either shows a single error and leaves details as it was.
            try
            {
                var result = await Task.Run(() =>
                {
                    return QualityViewDal.GetMtmainDtoById(id);
                });

                // A null header is replaced by an empty DTO, so the render methods get an empty
                // DTO instead of null. The row query then runs with that DTO's OrderNo.
                model = result ?? new Models.Dtos.GspMtmainDto();
                // The stored style drives the toolbar state. For a stored "有效期", OnMtStyleChange
                // leaves vDateSpan at its field default of 3, because that branch does not set the
                // span.
                vMtStyle = model.MTStyle ?? "普通养护";
                OnMtStyleChange(vMtStyle);

                // 加载明细
                var detailParam = ModelCreator.Create<Models.Params.Common.BaseGetOrderDetailParam>();
                // Rows are matched by order number, not by the header Id.
                detailParam.OrderNo = model.OrderNo;
                var detailResult = await Task.Run(() =>
                {
                    return GspMtOrderDal.GetGspMtlistList(detailParam);
                });
                // A null result or null Values gives an empty list instead of null.
                details = detailResult?.Values ?? new();
            }
            catch (Exception ex)
            {
                // The exception's message is added to a fixed prefix and shown. The page keeps
                // whatever model and details it already had.
                await Message.Error("加载养护单失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 养护方式变更
        /// </summary>
        private void OnMtStyleChange(string value)
        {
            // Sets the style and, for the two maintenance styles, a fixed window, both using 大于:
            // "普通养护" gives 3 个月 and "重点养护" gives 30 天. A value outside the three known styles
            // changes only vMtStyle.
            vMtStyle = value;
            if (value == "普通养护")
            {
                vMtLabel = "养护时间";
                vMtDirection = "大于";
                vDateSpan = 3;
                vTimeUnit = "个月";
            }
            else if (value == "重点养护")
            {
                vMtLabel = "养护时间";
                vMtDirection = "大于";
                vDateSpan = 30;
                vTimeUnit = "天";
            }
            else if (value == "有效期")
            {
                // "有效期" switches the direction to 小于 and the unit to months but keeps the current
                // vDateSpan, which the 设置效期 dialog then changes. For example, coming from "重点养护"
                // the span stays 30 and reads as 30 个月.
                vMtLabel = "有效期";
                vMtDirection = "小于";
                vTimeUnit = "个月";
            }
        }

        /// <summary>
        /// 弹窗可见
        /// </summary>
        private bool dateSpanVisible = false;
        /// <summary>
        /// Staging value for the interval dialog. The number can be edited and then dropped without
        /// touching vDateSpan.
        /// </summary>
        private int vDateSpanInput = 0;

        private void ShowDateSpanDialog()
        {
            // Copies the current span in each time the dialog opens, so it starts from the live
            // value.
            vDateSpanInput = vDateSpan;
            dateSpanVisible = true;
        }

        private void OnDateSpanOkClick()
        {
            // Commits the staged value. The toolbar text picks it up on the next render and the 调入
            // query on its next click.
            vDateSpan = vDateSpanInput;
            dateSpanVisible = false;
        }

        /// <summary>
        /// 批量导入（调入）
        /// </summary>
        private async Task OnImportBatchClick()
        {
            // Builds a query window from the style and span, fetches matching batches, and appends
            // each one not already in details as a new row with default assessment text.
            try
            {
                var param = ModelCreator.Create<Models.Params.GetGoodsBatchinfoLisForGspMttParam>();
                // Only page 1 with a page size of 9999 is requested, so one 调入 returns at most
                // 9999 batches.
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 9999 };

                // 根据养护方式设置查询条件
                if (vMtStyle == "普通养护")
                {
                    // With vDateSpan 3, LastCommonMTDate is OrderTime three calendar months
                    // earlier. AddMonths clamps the day, so starting from a 31st it lands on the
                    // last day of a shorter month.
                    param.LastCommonMTDate = model.OrderTime.AddMonths(-vDateSpan);
                }
                else if (vMtStyle == "重点养护")
                {
                    // For "重点养护" the window is counted in days, for example 30 days before
                    // OrderTime, and only LastMajorMTDate is set.
                    param.LastMajorMTDate = model.OrderTime.AddDays(-vDateSpan);
                }
                else if (vMtStyle == "有效期")
                {
                    // The expiry style looks forward instead: MinUsefulDate is OrderTime plus
                    // vDateSpan months, for example 3 months after the order time.
                    param.MinUsefulDate = model.OrderTime.AddMonths(vDateSpan);
                }

                // If vMtStyle matches none of the three strings, no date field is set on param
                // before the query runs.
                var result = await Task.Run(() =>
                {
                    return GoodsBatchDal.GetGoodsBatchListForGspMt(param);
                });

                // A null result or null Values skips both the append and the re-render call, and
                // no message is shown.
                if (result?.Values != null)
                {
                    foreach (var batch in result.Values)
                    {
                        // 检查是否已存在相同商品
                        var exists = details.Any(d =>
                            d.GoodCode == batch.GoodCode &&
                            d.BatchNo == batch.BatchNo &&
                            d.IsChaiLing == batch.IsChaiLing);

                        // The key is GoodCode, BatchNo and IsChaiLing together, so one batch can
                        // appear once split and once unsplit. Each new row is added at once, so a
                        // repeat of the same key within one result is also skipped.
                        if (!exists)
                        {
                            // The build order matters. OrderNo and GoodCode are set first, Adapt
                            // then copies matching batch properties into the row, and the
                            // assignments after it set the batch fields and quantities to these
                            // values whatever the mapping copied.
                            var detail = ModelCreator.Create<Models.Dtos.GspMtlistDto>();
                            detail.Id = Guid.NewGuid();
                            detail.OrderNo = model.OrderNo;
                            detail.GoodCode = batch.GoodCode;
                            batch.Adapt(detail);
                            detail.IsChaiLing = batch.IsChaiLing;
                            detail.BatchNo = batch.BatchNo;
                            detail.MftDate = batch.MftDate;
                            detail.UsefulDate = batch.UsefulDate;
                            detail.StockQuantity = batch.StockQuantity;
                            // The maintenance quantity starts equal to stock, which is the largest
                            // value OnSaveClick accepts.
                            detail.Quantity = batch.StockQuantity;
                            // MTUseful records the span in force when the row was added. Later
                            // changes to vDateSpan do not update rows already in the list.
                            detail.MTUseful = vDateSpan;
                            // Each new row starts with these assessment values, which the table
                            // shows in its last five columns.
                            detail.FaceQlty = "合格";
                            detail.PackCase = "完好";
                            detail.Quality = "合格";
                            detail.Solution = "继续销售";
                            detail.Result = "通过";
                            details.Add(detail);
                        }
                    }

                    // 触发UI更新
                    details = new List<Models.Dtos.GspMtlistDto>(details);
                    // The list was rebuilt just above, so Items receives a new instance.
                    // StateHasChanged then queues a render of the longer table.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // Errors from building the query, the DAL call or the row mapping all end up here
                // and are shown with the 调入失败 prefix.
                await Message.Error("调入失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 商品查询
        /// </summary>
        private async Task OnGoodSearchClick()
        {
            // Blank or whitespace-only input returns without running a query or showing a message.
            if (string.IsNullOrWhiteSpace(vGoodSearch))
                return;

            try
            {
                var param = ModelCreator.Create<Models.Params.GetGoodsBatchinfoListParam>();
                // The keyword is trimmed and the result is capped at the first 50 batches. Unlike
                // 调入, no style, date window or category is applied.
                param.Keyword = vGoodSearch.Trim();
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 50 };
                var result = await Task.Run(() =>
                {
                    return GoodsBatchDal.GetGoodsBatchList(param);
                });

                if (result?.Values != null)
                {
                    foreach (var batch in result.Values)
                    {
                        // 检查是否已存在相同商品
                        var exists = details.Any(d =>
                            d.GoodCode == batch.GoodCode &&
                            d.BatchNo == batch.BatchNo &&
                            d.IsChaiLing == batch.IsChaiLing);

                        // Rows are built exactly as in OnImportBatchClick, with the same duplicate
                        // key, the same default values and MTUseful taken from the current
                        // vDateSpan.
                        if (!exists)
                        {
                            var detail = ModelCreator.Create<Models.Dtos.GspMtlistDto>();
                            detail.Id = Guid.NewGuid();
                            detail.OrderNo = model.OrderNo;
                            detail.GoodCode = batch.GoodCode;
                            batch.Adapt(detail);
                            detail.IsChaiLing = batch.IsChaiLing;
                            detail.BatchNo = batch.BatchNo;
                            detail.MftDate = batch.MftDate;
                            detail.UsefulDate = batch.UsefulDate;
                            detail.StockQuantity = batch.StockQuantity;
                            detail.Quantity = batch.StockQuantity;
                            detail.MTUseful = vDateSpan;
                            detail.FaceQlty = "合格";
                            detail.PackCase = "完好";
                            detail.Quality = "合格";
                            detail.Solution = "继续销售";
                            detail.Result = "通过";
                            details.Add(detail);
                        }
                    }

                    // 触发UI更新
                    details = new List<Models.Dtos.GspMtlistDto>(details);
                    // The box is cleared only after a result with Values, so a search that throws
                    // or returns no Values keeps the typed text.
                    vGoodSearch = "";
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                await Message.Error("搜索失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        private async Task OnSaveClick()
        {
            // 校验
            if (string.IsNullOrWhiteSpace(model.OrderNo))
            {
                // The checks run in order and stop at the first failure: order number, then order
                // time, then at least one row.
                await Message.Warning("单据编号不能为空");
                return;
            }
            // DateTime.MinValue, the default DateTime value, is treated here as an order time that
            // was never set.
            if (model.OrderTime == DateTime.MinValue)
            {
                await Message.Warning("单据创建时间不能为空");
                return;
            }
            if (details == null || details.Count == 0)
            {
                await Message.Warning("养护列表不能为空");
                return;
            }

            // 校验明细
            foreach (var detail in details)
            {
                // Rows are checked one by one. The first row whose quantity exceeds its stock
                // stops the save and names that row's GoodCode, for example quantity 12 against
                // stock 10.
                if (detail.Quantity > detail.StockQuantity)
                {
                    await Message.Warning("养护数量不得大于库存数量，问题商品编码：" + detail.GoodCode);
                    return;
                }
                // Style and date are stamped in the same loop, so rows before a failing one are
                // already changed when the save stops.
                detail.MTStyle = vMtStyle;
                detail.MTDate = model.OrderTime;
            }

            // The header gets the same style and date as the rows, tying MTDate to the order time
            // chosen in the header.
            model.MTStyle = vMtStyle;
            model.MTDate = model.OrderTime;

            try
            {
                // The header and the whole details list go out together in one parameter object to
                // a single Create call.
                var input = ModelCreator.Create<Models.Params.CreateGspMtOrderParam>();
                input.Model = model;
                input.Details = details;

                // 调用创建接口
                var result = await Task.Run(() =>
                {
                    return GspMtOrderDal.Create(input);
                });

                // Success is reported only when Create returns without throwing. The page then
                // leaves for the list, so nothing of the page state is kept.
                await Message.Success("保存成功");
                Navigation.NavigateTo("/management/quality/drug-maintenance");
            }
            catch (Exception ex)
            {
                // On failure the page stays, keeping model and details as edited, including the
                // styles and dates stamped above.
                await Message.Error("保存失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 审核通过
        /// </summary>
        private async Task OnAuditPassClick()
        {
            // The confirmation shows the current order number, and the result of ConfirmAsync
            // decides whether to go on. Cancelling returns with nothing changed.
            var confirmed = await Modal.ConfirmAsync(new AntDesign.ConfirmOptions
            {
                Title = "确认审核",
                Content = "确定要审核通过养护单【" + model.OrderNo + "】吗？",
                OkText = "确定",
                CancelText = "取消"
            });

            if (!confirmed)
                return;

            await Message.Info("审核功能开发中...");
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void OnBackClick()
        {
            // Leaves without saving or asking, so any edits on the page are dropped.
            Navigation.NavigateTo("/management/quality/drug-maintenance");
        }
    }
}
