/*
 * Renders a right-side Ant Design drawer for editing the print template of one document module,
 * with a settings panel on the left and a live A4 preview on the right. Each time the drawer
 * opens, OnParametersSet calls LoadModule once. LoadModule fetches the catalog definition, the
 * saved config and a sample order, then merges the saved head fields and detail columns with the
 * catalog defaults into working state (HeadShow, WorkCols, SignText). Each control changes either
 * the draft Cfg directly or that working state, which is then copied back into Cfg, so the preview
 * always shows unsaved edits. Save, reset and print-test all run TemplateBll calls through
 * Task.Run; print-test saves first and then opens a print overlay on a URL built here.
 */
#nullable disable warnings

using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 单据模板编辑侧抽屉：左侧配置面板 + 右侧实时预览。
/// 组件不自己打开——由单据管理页持有 Visible，把 Module 传进来；关闭通过 OnClose 回调上抛。
/// 配置草稿（Cfg）是一份独立的 DocumentConfigDto，预览用的是它而不是已保存的配置。
/// </summary>
public class DocumentTemplateDrawer : ComponentBase
{
    /// <summary>
    /// CurrentUser supplies the printer name shown in the preview, Message shows toasts and the
    /// reset confirmation, DataService provides the default store name, and TemplateBll reads,
    /// saves and resets the stored config.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private DocumentPrintDataService DataService { get; set; }
    [Inject] private DocumentTemplateBll TemplateBll { get; set; }

    /// <summary>要配置的单据模块 key（DocumentModuleCatalog 里的 key）。</summary>
    [Parameter] public string Module { get; set; } = string.Empty;

    /// <summary>
    /// Owned by the parent. When it turns false, OnParametersSet clears LoadedModule so the next
    /// open reloads from storage.
    /// </summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>关闭抽屉的回调，由父组件负责把 Visible 置 false。</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Key of the module currently loaded into the working state. OnParametersSet compares it with
    /// Module so that repeated parameter sets while open do not wipe the draft; empty means a load
    /// is pending.
    /// </summary>
    private string LoadedModule = string.Empty;
    /// <summary>
    /// Stays null when the catalog has no entry for the key. The render then shows only the header
    /// and the "not supported" message instead of the settings and preview.
    /// </summary>
    private DocModuleDef ModuleDef;
    /// <summary>
    /// Draft being edited. LoadModule replaces it with whatever GetConfig returns, and the same
    /// instance goes to the preview and to SaveConfig.
    /// </summary>
    private DocumentConfigDto Cfg = new DocumentConfigDto();
    /// <summary>
    /// Built from the catalog on load; the preview is rendered only while this is non-null.
    /// </summary>
    private DocOrderData SampleOrder;
    /// <summary>
    /// Bound to the Loading state of the Save button.
    /// </summary>
    private bool Saving;
    /// <summary>
    /// Controls the print overlay, which is rendered outside the drawer; OnPrintTestClick sets it
    /// and OnPrintOverlayClose clears it.
    /// </summary>
    private bool ShowPrintOverlay;
    private string PrintOverlayUrl = string.Empty;
    /// <summary>
    /// Head-field key to visibility, used as the source of truth for the head checkboxes.
    /// SyncHeadToCfg turns it into Cfg.HeadFields in catalog order.
    /// </summary>
    private readonly Dictionary<string, bool> HeadShow = new Dictionary<string, bool>();
    /// <summary>
    /// One mutable entry per catalog column, in catalog order. The row controls capture and edit
    /// these objects in place, and SyncColumnsToCfg copies them into Cfg.Columns.
    /// </summary>
    private List<ColState> WorkCols = new List<ColState>();
    /// <summary>
    /// Sign slots as a single editable string joined with 、. It is parsed back into Cfg.SignSlots
    /// only when the input raises OnChange; ValueChanged just stores the raw text.
    /// </summary>
    private string SignText = string.Empty;

    /// <summary>抽屉自己的样式。与 DocumentPrintView 那套共用类名（doc-a4 等）要保持一致，
    /// 预览区才能画出和真实打印一样的效果；这里额外加 .dtpld-* 命名空间避免污染页面其它部分。</summary>
    private const string DrawerCss =
        "\n" +
        ".dtpld-drawer .ant-drawer-content-wrapper{width:94% !important;}\n" +
        ".dtpld-drawer .ant-drawer-body{padding:0;height:100%;overflow:hidden;}\n" +
        ".dtpld-shell{height:100%;background:var(--bg-page,#f7f8f8);display:flex;flex-direction:column;overflow:hidden;}\n" +
        ".dtpld-header{flex:0 0 auto;display:flex;justify-content:space-between;align-items:center;padding:12px 18px;background:#fff;border-bottom:1px solid var(--border-card,#b9c8c3);}\n" +
        ".dtpld-title{font-size:15px;font-weight:600;}\n" +
        ".dtpld-actions{display:flex;gap:8px;}\n" +
        ".dtpld-body{flex:1;min-height:0;display:grid;grid-template-columns:380px minmax(0,1fr);gap:14px;padding:14px 18px;}\n" +
        ".dtpld-cfg{min-height:0;overflow-y:auto;display:flex;flex-direction:column;gap:12px;padding-right:4px;}\n" +
        ".dtpld-grp{background:#fff;border:1px solid var(--border-card,#b9c8c3);border-radius:8px;padding:12px 14px;flex:0 0 auto;}\n" +
        ".dtpld-grp-h{font-weight:600;font-size:13.5px;margin-bottom:8px;}\n" +
        ".dtpld-row{display:flex;align-items:center;gap:10px;margin:6px 0;}\n" +
        ".dtpld-lbl{width:58px;flex:0 0 58px;font-size:12.5px;color:#555;}\n" +
        ".dtpld-seg{display:inline-flex;border:1px solid #d9d9d9;border-radius:6px;overflow:hidden;}\n" +
        ".dtpld-seg button{border:none;background:#fff;padding:4px 12px;font-size:12.5px;cursor:pointer;border-right:1px solid #eee;}\n" +
        ".dtpld-seg button:last-child{border-right:none;}\n" +
        ".dtpld-seg button.on{background:#1677ff;color:#fff;}\n" +
        ".dtpld-grid2{display:grid;grid-template-columns:1fr 1fr;gap:2px 10px;}\n" +
        ".dtpld-col-item{display:flex;align-items:center;justify-content:space-between;gap:8px;padding:1px 0;}\n" +
        ".dtpld-col-item .ant-input-number{width:86px;}\n" +
        ".dtpld-hint{font-size:11.5px;color:#99a0aa;margin-top:4px;font-weight:400;}\n" +
        ".dtpld-preview{min-width:0;min-height:0;overflow:auto;background:#525659;border-radius:8px;padding:18px 0;}\n" +
        ".dtpld-zoom{zoom:0.62;}\n" +
        ".dtpld-empty{padding:80px 20px;text-align:center;color:#98a1ab;font-size:14px;}\n";

    /// <summary>
    /// The render tree is built by hand with fixed sequence numbers. Inside the two foreach loops
    /// the same numbers repeat for every item and no keys are set, so Blazor matches loop items by
    /// position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Drawer>(0);
        builder.AddAttribute(1, "Class", "dtpld-drawer");
        builder.AddAttribute(2, "Width", 1200);
        builder.AddAttribute(3, "Visible", Visible);
        builder.AddAttribute(4, "Placement", "right");
        // Closable and MaskClosable are off, so the drawer closes only through its OnClose or the
        // header Close button. Both go through OnCloseClick, which only raises OnClose to the
        // parent.
        builder.AddAttribute(5, "Closable", false);
        builder.AddAttribute(6, "MaskClosable", false);
        builder.AddAttribute(7, "OnClose", EventCallback.Factory.Create(this, OnCloseClick));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(9, "div");
            content.AddAttribute(10, "class", "dtpld-shell");

            // 顶部：标题 + 操作按钮
            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "dtpld-header");
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "dtpld-title");
            // The title shows the raw module key, not a display name.
            content.AddMarkupContent(15, "单据模板 · ");
            content.AddContent(16, Module);
            content.CloseElement();

            content.OpenElement(18, "div");
            content.AddAttribute(19, "class", "dtpld-actions");
            content.OpenComponent<Button>(20);
            content.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            content.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(23, "恢复默认")));
            content.CloseComponent();
            content.OpenComponent<Button>(25);
            content.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintTestClick));
            content.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(28, "打印测试页")));
            content.CloseComponent();
            // Only the Save button is wrapped in PermView with Action "Edit"; the reset,
            // print-test and close buttons sit outside it.
            content.OpenComponent<PermView>(30);
            content.AddAttribute(31, "Action", "Edit");
            content.AddAttribute(32, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<Button>(33);
                perm.AddAttribute(34, "Type", "primary");
                perm.AddAttribute(35, "Loading", Saving);
                perm.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                perm.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(38, "保存")));
                perm.CloseComponent();
            }));
            content.CloseComponent();
            content.OpenComponent<Button>(40);
            content.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            content.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(43, "关闭")));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            // Shown when the key has no catalog entry, including before the first load has run.
            if (ModuleDef == null)
            {
                content.OpenElement(44, "div");
                content.AddAttribute(45, "class", "dtpld-empty");
                content.AddMarkupContent(46, "模块「");
                content.AddContent(47, Module);
                content.AddMarkupContent(48, "」未接入单据打印");
                content.CloseElement();
            }
            else
            {
                content.OpenElement(49, "div");
                content.AddAttribute(50, "class", "dtpld-body");
                content.OpenElement(51, "div");
                content.AddAttribute(52, "class", "dtpld-cfg");

                // ---------------- 纸张与表格 ----------------
                content.OpenElement(53, "div");
                content.AddAttribute(54, "class", "dtpld-grp");
                content.AddMarkupContent(55, "<div class=\"dtpld-grp-h\">纸张与表格</div>");
                content.OpenElement(56, "div");
                content.AddAttribute(57, "class", "dtpld-row");
                content.AddMarkupContent(58, "<span class=\"dtpld-lbl\">纸张</span>");
                content.OpenElement(59, "div");
                content.AddAttribute(60, "class", "dtpld-seg");
                content.OpenElement(61, "button");
                // A null class makes Blazor omit the attribute, so only the button matching
                // Cfg.Paper gets "on". For example, Paper "a4l" highlights only the second button,
                // and an unknown value highlights none.
                content.AddAttribute(62, "class", Cfg.Paper == "a4p" ? "on" : null);
                // Set applies the assignment and then calls StateHasChanged, so the preview
                // redraws with the new paper size.
                content.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.Paper = "a4p")));
                content.AddMarkupContent(64, "A4 纵向");
                content.CloseElement();
                content.OpenElement(66, "button");
                content.AddAttribute(67, "class", Cfg.Paper == "a4l" ? "on" : null);
                content.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.Paper = "a4l")));
                content.AddMarkupContent(69, "A4 横向");
                content.CloseElement();
                content.OpenElement(71, "button");
                content.AddAttribute(72, "class", Cfg.Paper == "a5p" ? "on" : null);
                content.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.Paper = "a5p")));
                content.AddMarkupContent(74, "A5 纵向");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(76, "div");
                content.AddAttribute(77, "class", "dtpld-row");
                content.AddMarkupContent(78, "<span class=\"dtpld-lbl\">页边距</span>");
                content.OpenElement(79, "div");
                content.AddAttribute(80, "class", "dtpld-seg");
                content.OpenElement(81, "button");
                content.AddAttribute(82, "class", Cfg.MarginPreset == "narrow" ? "on" : null);
                content.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.MarginPreset = "narrow")));
                content.AddMarkupContent(84, "窄");
                content.CloseElement();
                content.OpenElement(86, "button");
                content.AddAttribute(87, "class", Cfg.MarginPreset == "normal" ? "on" : null);
                content.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.MarginPreset = "normal")));
                content.AddMarkupContent(89, "常规");
                content.CloseElement();
                content.OpenElement(91, "button");
                content.AddAttribute(92, "class", Cfg.MarginPreset == "wide" ? "on" : null);
                content.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.MarginPreset = "wide")));
                content.AddMarkupContent(94, "宽");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenComponent<RcptCheck>(96);
                content.AddAttribute(97, "Label", "表格斑马纹");
                content.AddAttribute(98, "Value", Cfg.Zebra);
                // Each checkbox writes its flag straight into the draft through Set, and the
                // preview picks it up on the next render.
                content.AddAttribute(99, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.Zebra = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(101);
                content.AddAttribute(102, "Label", "表格底部合计行");
                content.AddAttribute(103, "Value", Cfg.ShowTableTotalRow);
                content.AddAttribute(104, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.ShowTableTotalRow = v)));
                content.CloseComponent();
                content.CloseElement();

                // ---------------- 标题区 ----------------
                content.OpenElement(106, "div");
                content.AddAttribute(107, "class", "dtpld-grp");
                content.AddMarkupContent(108, "<div class=\"dtpld-grp-h\">标题区</div>");
                content.OpenComponent<RcptCheck>(109);
                content.AddAttribute(110, "Label", "显示门店名称");
                content.AddAttribute(111, "Value", Cfg.ShowStoreName);
                content.AddAttribute(112, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.ShowStoreName = v)));
                content.CloseComponent();
                content.OpenElement(114, "div");
                content.AddAttribute(115, "class", "dtpld-row");
                content.AddMarkupContent(116, "<span class=\"dtpld-lbl\">门店名称</span>");
                content.OpenComponent<Input<string>>(117);
                // The placeholder shows the service's store name, so an empty Cfg.StoreName still
                // shows what the default would be.
                content.AddAttribute(118, "Placeholder", DataService.StoreName);
                content.AddAttribute(119, "AllowClear", true);
                content.AddAttribute(120, "MaxLength", 300);
                // ValueChanged only writes Cfg.StoreName without re-rendering; the preview refresh
                // is requested from OnChange instead.
                content.AddAttribute(121, "OnChange", EventCallback.Factory.Create<string>(this, _ => StateHasChanged()));
                content.AddAttribute(122, "Value", Cfg.StoreName);
                content.AddAttribute(123, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Cfg.StoreName = value));
                content.AddAttribute(124, "ValueExpression", (Expression<Func<string>>)(() => Cfg.StoreName));
                content.CloseComponent();
                content.CloseElement();
                content.OpenElement(126, "div");
                content.AddAttribute(127, "class", "dtpld-row");
                content.AddMarkupContent(128, "<span class=\"dtpld-lbl\">单据标题</span>");
                content.OpenComponent<Input<string>>(129);
                // The placeholder is the catalog's default title for this module.
                content.AddAttribute(130, "Placeholder", ModuleDef?.DefaultTitle);
                content.AddAttribute(131, "AllowClear", true);
                content.AddAttribute(132, "MaxLength", 300);
                content.AddAttribute(133, "OnChange", EventCallback.Factory.Create<string>(this, _ => StateHasChanged()));
                content.AddAttribute(134, "Value", Cfg.Title);
                content.AddAttribute(135, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Cfg.Title = value));
                content.AddAttribute(136, "ValueExpression", (Expression<Func<string>>)(() => Cfg.Title));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(138, "<div class=\"dtpld-hint\">门店名称拼在单据标题前连成一行，如「测试门店入库单」</div>");
                content.CloseElement();

                // ---------------- 表头信息区 ----------------
                content.OpenElement(140, "div");
                content.AddAttribute(141, "class", "dtpld-grp");
                content.AddMarkupContent(142, "<div class=\"dtpld-grp-h\">表头信息区</div>");
                content.OpenElement(143, "div");
                content.AddAttribute(144, "class", "dtpld-row");
                content.AddMarkupContent(145, "<span class=\"dtpld-lbl\">列数</span>");
                content.OpenElement(146, "div");
                content.AddAttribute(147, "class", "dtpld-seg");
                content.OpenElement(148, "button");
                // Highlighting compares HeadColumns with 1, 2 and 3; a saved value outside these
                // leaves every button unhighlighted until one is clicked.
                content.AddAttribute(149, "class", Cfg.HeadColumns == 1 ? "on" : null);
                content.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.HeadColumns = 1)));
                content.AddMarkupContent(151, "1 列");
                content.CloseElement();
                content.OpenElement(153, "button");
                content.AddAttribute(154, "class", Cfg.HeadColumns == 2 ? "on" : null);
                content.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.HeadColumns = 2)));
                content.AddMarkupContent(156, "2 列");
                content.CloseElement();
                content.OpenElement(158, "button");
                content.AddAttribute(159, "class", Cfg.HeadColumns == 3 ? "on" : null);
                content.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.HeadColumns = 3)));
                content.AddMarkupContent(161, "3 列");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.OpenElement(163, "div");
                content.AddAttribute(164, "class", "dtpld-grid2");
                // One checkbox per catalog head field, in catalog order. The fallback empty list
                // covers a null ModuleDef, although this branch runs only when ModuleDef is
                // non-null.
                foreach (var field in ModuleDef?.HeadFields ?? new List<DocFieldDef>())
                {
                    // The key is copied into a local so each checkbox's callback toggles its own
                    // field.
                    var key = field.Key;
                    content.OpenComponent<RcptCheck>(165);
                    content.AddAttribute(166, "Label", field.Label);
                    // GetHeadShow returns false for any key missing from HeadShow.
                    content.AddAttribute(167, "Value", GetHeadShow(key));
                    content.AddAttribute(168, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => OnHeadFieldToggled(key, v)));
                    content.CloseComponent();
                }
                content.CloseElement();
                content.CloseElement();

                // ---------------- 明细列 ----------------
                content.OpenElement(170, "div");
                content.AddAttribute(171, "class", "dtpld-grp");
                content.AddMarkupContent(172, "<div class=\"dtpld-grp-h\">明细列 <span class=\"dtpld-hint\">勾选显示 · 宽度留空/0 = 自适应</span></div>");
                // Each row binds to its ColState object, and the callbacks capture that same
                // object so edits land on the right column.
                foreach (var col in WorkCols)
                {
                    content.OpenElement(173, "div");
                    content.AddAttribute(174, "class", "dtpld-col-item");
                    content.OpenComponent<RcptCheck>(175);
                    content.AddAttribute(176, "Label", col.Label);
                    content.AddAttribute(177, "Value", col.Show);
                    content.AddAttribute(178, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => OnColumnToggled(col, v)));
                    content.CloseComponent();
                    content.OpenComponent<InputNumber<int>>(180);
                    content.AddAttribute(181, "Min", 0);
                    // The width range is 0 to 400, where 0 means automatic width, as the group
                    // hint says.
                    content.AddAttribute(182, "Max", 400);
                    content.AddAttribute(183, "Size", "small");
                    content.AddAttribute(184, "Value", col.Width);
                    // A width change updates the ColState and rebuilds Cfg.Columns immediately.
                    content.AddAttribute(185, "ValueChanged", EventCallback.Factory.Create<int>(this, v => OnColumnWidthChanged(col, v)));
                    content.CloseComponent();
                    content.CloseElement();
                }
                content.CloseElement();

                // ---------------- 合计区 ----------------
                content.OpenElement(187, "div");
                content.AddAttribute(188, "class", "dtpld-grp");
                content.AddMarkupContent(189, "<div class=\"dtpld-grp-h\">合计区</div>");
                content.OpenElement(190, "div");
                content.AddAttribute(191, "class", "dtpld-grid2");
                content.OpenComponent<RcptCheck>(192);
                content.AddAttribute(193, "Label", "品种数");
                content.AddAttribute(194, "Value", Cfg.SumItemCount);
                content.AddAttribute(195, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.SumItemCount = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(197);
                content.AddAttribute(198, "Label", "总数量");
                content.AddAttribute(199, "Value", Cfg.SumTotalQuantity);
                content.AddAttribute(200, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.SumTotalQuantity = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(202);
                content.AddAttribute(203, "Label", "合计金额");
                content.AddAttribute(204, "Value", Cfg.SumTotalAmount);
                content.AddAttribute(205, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.SumTotalAmount = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(207);
                content.AddAttribute(208, "Label", "大写金额");
                content.AddAttribute(209, "Value", Cfg.SumAmountInWords);
                content.AddAttribute(210, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.SumAmountInWords = v)));
                content.CloseComponent();
                content.CloseElement();
                content.OpenElement(212, "div");
                content.AddAttribute(213, "class", "dtpld-row");
                content.AddMarkupContent(214, "<span class=\"dtpld-lbl\">对齐</span>");
                content.OpenElement(215, "div");
                content.AddAttribute(216, "class", "dtpld-seg");
                content.OpenElement(217, "button");
                // Same segmented pattern as paper and margin; the value string is stored in
                // Cfg.SumAlign unchanged.
                content.AddAttribute(218, "class", Cfg.SumAlign == "left" ? "on" : null);
                content.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.SumAlign = "left")));
                content.AddMarkupContent(220, "左");
                content.CloseElement();
                content.OpenElement(222, "button");
                content.AddAttribute(223, "class", Cfg.SumAlign == "center" ? "on" : null);
                content.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.SumAlign = "center")));
                content.AddMarkupContent(225, "中");
                content.CloseElement();
                content.OpenElement(227, "button");
                content.AddAttribute(228, "class", Cfg.SumAlign == "right" ? "on" : null);
                content.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Set(() => Cfg.SumAlign = "right")));
                content.AddMarkupContent(230, "右");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                // ---------------- 签字区 ----------------
                content.OpenElement(232, "div");
                content.AddAttribute(233, "class", "dtpld-grp");
                content.AddMarkupContent(234, "<div class=\"dtpld-grp-h\">签字区</div>");
                content.OpenComponent<RcptCheck>(235);
                content.AddAttribute(236, "Label", "显示签字区");
                content.AddAttribute(237, "Value", Cfg.ShowSignArea);
                content.AddAttribute(238, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.ShowSignArea = v)));
                content.CloseComponent();
                content.OpenElement(240, "div");
                content.AddAttribute(241, "class", "dtpld-row");
                content.AddMarkupContent(242, "<span class=\"dtpld-lbl\">签字栏</span>");
                content.OpenComponent<Input<string>>(243);
                content.AddAttribute(244, "Placeholder", "制单人、审核人、日期");
                content.AddAttribute(245, "AllowClear", true);
                content.AddAttribute(246, "MaxLength", 300);
                // OnChange parses SignText into Cfg.SignSlots and re-renders; ValueChanged on the
                // next attribute only keeps the raw text in SignText.
                content.AddAttribute(247, "OnChange", EventCallback.Factory.Create<string>(this, _ => OnSignTextChanged()));
                content.AddAttribute(248, "Value", SignText);
                content.AddAttribute(249, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SignText = value));
                content.AddAttribute(250, "ValueExpression", (Expression<Func<string>>)(() => SignText));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(252, "<div class=\"dtpld-hint\">顿号「、」分隔，可按当地药监口径自由增减</div>");
                content.CloseElement();

                // ---------------- 页脚区 ----------------
                content.OpenElement(254, "div");
                content.AddAttribute(255, "class", "dtpld-grp");
                content.AddMarkupContent(256, "<div class=\"dtpld-grp-h\">页脚区</div>");
                content.OpenElement(257, "div");
                content.AddAttribute(258, "class", "dtpld-grid2");
                content.OpenComponent<RcptCheck>(259);
                content.AddAttribute(260, "Label", "打印时间");
                content.AddAttribute(261, "Value", Cfg.FootPrintTime);
                content.AddAttribute(262, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.FootPrintTime = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(264);
                content.AddAttribute(265, "Label", "打印人");
                content.AddAttribute(266, "Value", Cfg.FootPrinter);
                content.AddAttribute(267, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.FootPrinter = v)));
                content.CloseComponent();
                content.OpenComponent<RcptCheck>(269);
                content.AddAttribute(270, "Label", "系统标识");
                content.AddAttribute(271, "Value", Cfg.FootBrand);
                content.AddAttribute(272, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Set(() => Cfg.FootBrand = v)));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(274, "<div class=\"dtpld-hint\">页码由浏览器打印对话框的「页眉和页脚」选项控制</div>");
                content.CloseElement();
                content.CloseElement();

                // ---------------- 右侧预览 ----------------
                content.OpenElement(276, "div");
                content.AddAttribute(277, "class", "dtpld-preview");
                content.OpenElement(278, "div");
                content.AddAttribute(279, "class", "dtpld-zoom");
                // The preview needs the sample order. Before a successful load it stays an empty
                // dark area.
                if (SampleOrder != null)
                {
                    content.OpenComponent<DocumentA4View>(280);
                    // The live draft is passed rather than the saved config, so every edit shows
                    // without saving.
                    content.AddAttribute(281, "Config", Cfg);
                    content.AddAttribute(282, "Module", ModuleDef);
                    content.AddAttribute(283, "Order", SampleOrder);
                    content.AddAttribute(284, "StoreName", DataService.StoreName);
                    content.AddAttribute(285, "PrinterName", CurrentUser?.UserName ?? string.Empty);
                    // The timestamp is formatted anew on each render, so it follows the current
                    // minute.
                    content.AddAttribute(286, "PrintTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                    content.CloseComponent();
                }
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();

        // The style block is emitted only while visible. Its doc-a4 rules mirror the real print
        // view so the scaled preview matches paper output, and the @media print part applies when
        // printing.
        if (Visible)
        {
            const string previewCss =
                "\n" +
                ".doc-a4{background:#fff;margin:0 auto 24px;box-shadow:0 2px 12px rgba(0,0,0,.35);color:#000;font-family:'SimSun','宋体',serif;box-sizing:border-box;}\n" +
                ".doc-a4.a4p{width:794px;min-height:1123px;padding:56px 62px;}\n" +
                ".doc-a4.a4l{width:1123px;min-height:794px;padding:46px 56px;}\n" +
                ".doc-a4.a5p{width:559px;min-height:794px;padding:38px 42px;}\n" +
                ".doc-a4.m-narrow{padding:30px 34px;}\n" +
                ".doc-a4.m-wide{padding:80px 92px;}\n" +
                ".doc-a4 .d-title{text-align:center;font-size:22px;font-family:'SimHei','黑体',sans-serif;font-weight:700;letter-spacing:6px;margin:0 0 4px;}\n" +
                ".doc-a4 .d-head{display:grid;gap:4px 18px;font-size:12.5px;margin:10px 0 8px;}\n" +
                ".doc-a4 .d-head b{font-weight:700;}\n" +
                ".doc-a4 table.d-tb{width:100%;border-collapse:collapse;font-size:12px;table-layout:fixed;}\n" +
                ".doc-a4 table.d-tb th{background:#f2f2f2;border:1px solid #333;padding:5px 4px;font-weight:700;word-break:break-all;}\n" +
                ".doc-a4 table.d-tb td{border:1px solid #333;padding:4px;text-align:center;word-break:break-all;}\n" +
                ".doc-a4 table.d-tb td.l{text-align:left;}\n" +
                ".doc-a4 table.d-tb td.r{text-align:right;}\n" +
                ".doc-a4 table.d-tb.zebra tbody tr:nth-child(even){background:#fafafa;}\n" +
                ".doc-a4 table.d-tb tfoot td{font-weight:700;background:#f7f7f7;}\n" +
                ".doc-a4 .d-sum{display:flex;gap:26px;font-size:12.5px;margin-top:10px;}\n" +
                ".doc-a4 .d-sum.left{justify-content:flex-start;}\n" +
                ".doc-a4 .d-sum.center{justify-content:center;}\n" +
                ".doc-a4 .d-sum.right{justify-content:flex-end;}\n" +
                ".doc-a4 .d-sign{display:flex;justify-content:space-between;flex-wrap:wrap;gap:10px;margin-top:34px;font-size:12.5px;}\n" +
                ".doc-a4 .d-foot{display:flex;justify-content:space-between;margin-top:26px;padding-top:6px;border-top:1px solid #999;font-size:10.5px;color:#555;}\n" +
                "@media print{\n" +
                "  body{background:#fff !important;}\n" +
                "  .doc-toolbar{display:none !important;}\n" +
                "  .doc-stage{background:#fff !important;padding:0 !important;min-height:0 !important;}\n" +
                "  .doc-a4{box-shadow:none;margin:0 auto;min-height:0;}\n" +
                "  .doc-a4:not(:last-child){page-break-after:always;}\n" +
                "  .doc-a4 table.d-tb th{-webkit-print-color-adjust:exact;print-color-adjust:exact;}\n" +
                "  .doc-a4 table.d-tb.zebra tbody tr:nth-child(even){-webkit-print-color-adjust:exact;print-color-adjust:exact;}\n" +
                "  .doc-a4 table.d-tb tfoot td{-webkit-print-color-adjust:exact;print-color-adjust:exact;}\n" +
                "  .doc-a4 tr{page-break-inside:avoid;}\n" +
                "}\n";
            // MarkupString inserts the text without HTML encoding; both parts are compile-time
            // constants.
            builder.AddContent(287, (MarkupString)("<style>" + previewCss + DrawerCss + "</style>"));
        }

        // The overlay stays in the render tree at all times and is shown or hidden only by
        // ShowPrintOverlay.
        builder.OpenComponent<DocPrintOverlay>(288);
        builder.AddAttribute(289, "Visible", ShowPrintOverlay);
        builder.AddAttribute(290, "Url", PrintOverlayUrl);
        builder.AddAttribute(291, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
        builder.CloseComponent();
    }

    /// <summary>
    /// Example: the parent opens with "X" while LoadedModule is "", so X loads. Later renders with
    /// the same parameters skip the load. Closing resets LoadedModule, so reopening reloads X and
    /// drops unsaved edits. Changing Module while open also triggers a reload.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!Visible)
        {
            // 关掉再开时可以重新从配置文件里装载
            LoadedModule = string.Empty;
            return;
        }
        if (LoadedModule == Module)
        {
            return;
        }
        LoadedModule = Module;
        LoadModule(Module);
    }

    /// <summary>
    /// Order matters. The catalog definition must be resolved before the config is read and merged,
    /// and the sync calls need ModuleDef and the freshly built WorkCols.
    /// </summary>
    private void LoadModule(string moduleKey)
    {
        try
        {
            // On a null result this returns early, leaving Cfg, SampleOrder, HeadShow and WorkCols
            // from any previous module untouched. The render then shows the empty message because
            // ModuleDef is null.
            ModuleDef = DocumentModuleCatalog.Get(moduleKey);
            if (ModuleDef == null)
            {
                return;
            }

            // Replaces the whole draft, so any earlier reference to the previous Cfg no longer
            // reaches the preview.
            Cfg = TemplateBll.GetConfig(moduleKey);
            SampleOrder = DocumentModuleCatalog.BuildSample(ModuleDef);

            // 表头字段：保存的名单为空（如"全不勾选"后 / 旧配置）就沿用目录默认值
            HeadShow.Clear();
            var storedHead = Cfg.HeadFields;
            foreach (var f in ModuleDef.HeadFields)
            {
                // Only a null stored list falls back to the catalog's DefaultShow; a non-null list
                // is read as membership. Example: stored ["a"] with catalog fields a and b gives
                // a=true and b=false, and a stored empty list hides every field.
                HeadShow[f.Key] = storedHead == null ? f.DefaultShow : storedHead.Contains(f.Key);
            }

            // 明细列表：保存的顺序 + 目录顺序可能不一致，保存里已不存在的列丢弃、新增的列补尾部
            var storedCols = Cfg.Columns;
            // Columns are rebuilt from the catalog in catalog order. Saved columns no longer in
            // the catalog are dropped, and catalog columns with no saved entry get their defaults.
            // Example: a saved width of -1 falls back to DefaultWidth, while a saved 0 stays 0,
            // meaning auto.
            WorkCols = ModuleDef.Columns
                .Select(def =>
                {
                    // If the saved list has duplicate keys, the first match wins.
                    var saved = storedCols?.FirstOrDefault(x => x.Key == def.Key);
                    return new ColState
                    {
                        Key = def.Key,
                        Label = def.Label,
                        Show = saved?.Show ?? def.DefaultShow,
                        Width = saved != null && saved.Width >= 0 ? saved.Width : def.DefaultWidth
                    };
                })
                .ToList();
            // Writing the merged state back at once means Cfg, the preview and a later save all
            // reflect the normalized columns and head fields, even if the user changes nothing.
            SyncColumnsToCfg();
            SyncHeadToCfg();

            // The resolver's slot list is joined with 、 so the text box round-trips through
            // OnSignTextChanged.
            SignText = string.Join("、", DocumentConfigResolver.ResolveSignSlots(Cfg, ModuleDef));
        }
        catch (Exception ex)
        {
            // Load failures only show an error message; the drawer stays open.
            Message.Error("加载模板配置失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Shared helper for the simple flag and option controls: it runs the mutation and then
    /// requests a re-render so the preview follows.
    /// </summary>
    private void Set(Action mutate)
    {
        mutate();
        StateHasChanged();
    }

    // ---------------- 表头字段 ----------------
    private bool GetHeadShow(string key) => HeadShow.TryGetValue(key, out var v) && v;

    /// <summary>
    /// Updates the map and then rebuilds Cfg.HeadFields, so the draft never lags behind the
    /// checkboxes.
    /// </summary>
    private void OnHeadFieldToggled(string key, bool value)
    {
        HeadShow[key] = value;
        SyncHeadToCfg();
        StateHasChanged();
    }

    /// <summary>
    /// Order comes from ModuleDef.HeadFields, not from click order. Example: catalog a, b, c, with
    /// c ticked and then a, gives ["a", "c"]. This requires ModuleDef to be non-null.
    /// </summary>
    private void SyncHeadToCfg()
    {
        // 按单据目录里的顺序写回：顺序由模块决定，不让用户改（参阅件均为"出库单："这种固定格式）
        Cfg.HeadFields = ModuleDef.HeadFields
            .Where(f => HeadShow.TryGetValue(f.Key, out var v) && v)
            .Select(f => f.Key)
            .ToList();
    }

    // ---------------- 明细列 ----------------
    private void OnColumnToggled(ColState col, bool value)
    {
        // Mutates the shared ColState that the row is bound to, then copies all columns back into
        // the draft.
        col.Show = value;
        SyncColumnsToCfg();
        StateHasChanged();
    }

    private void OnColumnWidthChanged(ColState col, int value)
    {
        // Stores the new width on the ColState, where 0 means auto, then rebuilds Cfg.Columns.
        col.Width = value;
        SyncColumnsToCfg();
        StateHasChanged();
    }

    /// <summary>
    /// Builds fresh DocColumnConfig objects each time, so Cfg.Columns shares no instances with
    /// WorkCols, and its order follows WorkCols, which is catalog order.
    /// </summary>
    private void SyncColumnsToCfg()
    {
        // 顺序固定按 DocumentModuleCatalog 里的定义顺序（这是"明细列顺序"——底层代码的目录顺序，
        // 不是页面上拖拽调整出来的）
        Cfg.Columns = WorkCols.Select(c => new DocColumnConfig { Key = c.Key, Show = c.Show, Width = c.Width }).ToList();
    }

    // ---------------- 签字区 ----------------
    private void OnSignTextChanged()
    {
        // Splits on 、 and on ASCII and full-width commas, trims each piece and drops blanks.
        // Example: "制单人、 审核人,,日期" becomes ["制单人", "审核人", "日期"], and null or empty text gives an
        // empty list.
        Cfg.SignSlots = (SignText ?? string.Empty)
            .Split(new[] { '、', ',', '，' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => x.Length > 0)
            .ToList();
        StateHasChanged();
    }

    // ---------------- 底部操作 ----------------
    private async Task OnSaveClick()
    {
        // Setting Saving before the first await lets the re-render at that await show the spinner.
        Saving = true;
        try
        {
            // The current key and draft reference are captured into locals so the background
            // delegate works with what was on screen at click time.
            var module = Module;
            var cfg = Cfg;
            // TemplateBll is synchronous, so it runs through Task.Run and the handler awaits it.
            await Task.Run(() => TemplateBll.SaveConfig(module, cfg));
            await Message.Success("保存成功");
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败：" + ex.Message);
        }
        finally
        {
            // Runs on success and on failure, and the re-render after the handler completes clears
            // the spinner.
            Saving = false;
        }
    }

    private async Task OnResetClick()
    {
        // Cancelling the confirmation leaves both storage and the draft untouched.
        if (!await Message.ConfirmAsync("确定把「" + Module + "」恢复为出厂默认版面吗？", "恢复默认", "确定", "取消", "primary"))
        {
            return;
        }
        try
        {
            var module = Module;
            // After the stored config is reset, LoadModule rereads it, which replaces the draft,
            // HeadShow, WorkCols and SignText so the panel shows the defaults.
            await Task.Run(() => TemplateBll.ResetToDefault(module));
            LoadModule(module);
            await Message.Success("已恢复默认");
        }
        catch (Exception ex)
        {
            await Message.Error("恢复默认失败：" + ex.Message);
        }
    }

    private async Task OnPrintTestClick()
    {
        // 先保存，再打开含样例单据的打印预览，方便确认改动
        try
        {
            var module = Module;
            var cfg = Cfg;
            // Any save failure returns before the overlay opens, so the test page is never shown
            // against an unsaved config.
            await Task.Run(() => TemplateBll.SaveConfig(module, cfg));
        }
        catch (Exception ex)
        {
            await Message.Error("保存配置失败，无法打印测试页：" + ex.Message);
            return;
        }
        // The module key goes through Uri.EscapeDataString so characters like & or spaces cannot
        // break the query. The embed and sample flags ask the page for the sample order, and the
        // _r value appended from DocPrintOverlay.Nonce makes each opening's URL differ.
        PrintOverlayUrl = "/management/print/doc-view?embed=1&sample=1&module=" + Uri.EscapeDataString(Module)
            + "&_r=" + DocPrintOverlay.Nonce();
        // The overlay appears when Blazor re-renders after this handler completes.
        ShowPrintOverlay = true;
    }

    private void OnPrintOverlayClose() => ShowPrintOverlay = false;

    /// <summary>
    /// Only notifies the parent; the drawer stays open until the parent sets Visible to false.
    /// </summary>
    private Task OnCloseClick() => OnClose.InvokeAsync();

    /// <summary>
    /// A mutable class rather than a struct, so the callbacks captured per row change the same
    /// instance held in WorkCols.
    /// </summary>
    private sealed class ColState
    {
        public string Key;
        public string Label;
        public bool Show;
        public int Width;
    }
}
