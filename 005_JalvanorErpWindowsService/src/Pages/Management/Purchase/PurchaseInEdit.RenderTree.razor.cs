/*
 * Builds the edit page for an inbound stock receipt as hand-written render-tree code. The page has
 * a title bar with save and audit buttons, a header form and an editable goods table bound to
 * OrdMain and OrdList, and a right panel with linked order numbers and a summary card. Beside
 * these sit pickers, drawers and modals that stay in the tree and open through boolean flags, or
 * are driven through component references captured into Uc* fields. Every callback is created with
 * this as receiver, so the page re-renders after the handler runs. Small helpers open a region per
 * widget, so each caller passes one sequence number and the helper numbers its own frames from
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

public partial class PurchaseInEdit : ComponentBase
{
    /// <summary>
    /// Loading overlay markup shared by both extract drawers. It is emitted raw after the table, in
    /// the same body element, and only while the matching loading flag is true, so the table stays
    /// in the tree while the overlay shows.
    /// </summary>
    private const string ExtractLoadingOverlay = "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>加载中...</span></div></div>";

    /// <summary>
    /// Root render: the layout component with three slot fragments, then the sibling pickers,
    /// drawers and modals. The AntDesign drawers read their Visible flag on every render, so a
    /// callback only has to set the flag; the re-render that follows the callback then shows or
    /// hides the drawer.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The slot fragments are method groups cast to RenderFragment. The layout invokes them
        // when it renders, so they read current page state each time rather than state from when
        // they were created.
        builder.OpenComponent<EditPageLayoutMainBodyAndRightPanel>(0);
        builder.AddAttribute(1, "WrapperCssClass", "wide-content detail-fill");
        builder.AddAttribute(2, "Title", (RenderFragment)RenderTitle);
        builder.AddAttribute(3, "MainBody", (RenderFragment)RenderMainBody);
        builder.AddAttribute(4, "RightPanel", (RenderFragment)RenderRightPanel);
        builder.CloseComponent();

        builder.OpenComponent<GoodsDrawerSelect>(5);
        // The current AddedGoodCodes value is handed to the goods picker on every render, and
        // OnSingleGoodsAdded receives each GoodsBaseinfoDto the picker reports.
        builder.AddAttribute(6, "AddedGoodCodes", AddedGoodCodes);
        builder.AddAttribute(7, "OnGoodsAdded", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnSingleGoodsAdded));
        // Reference capture assigns the child instance to UcGoodsDrawerSelect only after the child
        // has rendered. The field is null until then, so calls into the picker must come after the
        // first render.
        builder.AddComponentReferenceCapture(8, value => UcGoodsDrawerSelect = (GoodsDrawerSelect)value);
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Drawer>(9);
        builder.AddAttribute(10, "Width", 480);
        // This drawer gets no OnClose, and it is neither closable nor mask-closable. Only the two
        // buttons inside RenderColdChainDrawer set ColdChainDrawerVisible back to false.
        builder.AddAttribute(11, "Visible", ColdChainDrawerVisible);
        builder.AddAttribute(12, "Closable", false);
        builder.AddAttribute(13, "MaskClosable", false);
        builder.AddAttribute(14, "WrapClassName", "cold-chain-drawer");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderColdChainDrawer);
        builder.CloseComponent();

        builder.OpenComponent<TraceCodeImportDrawer>(16);
        // The import drawer receives the fixed target type string "buyin", and
        // OnTraceImportConfirmed receives the confirmed TraceCodeImportResult.
        builder.AddAttribute(17, "ImportTargetType", "buyin");
        builder.AddAttribute(18, "OnImportConfirmed", EventCallback.Factory.Create<TraceCodeImportResult>(this, OnTraceImportConfirmed));
        builder.AddComponentReferenceCapture(19, value => UcTraceImportDrawer = (TraceCodeImportDrawer)value);
        builder.CloseComponent();

        builder.OpenComponent<TraceCodeDetailDrawer>(20);
        // OnTraceCodesApplied receives the list of TraceCodeDetailItem values when the detail
        // drawer raises OnVerifyApplied.
        builder.AddAttribute(21, "OnVerifyApplied", EventCallback.Factory.Create<List<TraceCodeDetailItem>>(this, OnTraceCodesApplied));
        builder.AddComponentReferenceCapture(22, value => UcTraceCodeDetailDrawer = (TraceCodeDetailDrawer)value);
        builder.CloseComponent();

        // The duplicate-confirm and audit-confirm modals take no parameters. They are driven only
        // through the captured UcTraceDuplicateModal and UcAuditConfirmModal references.
        builder.OpenComponent<TraceCodeDuplicateConfirmModal>(23);
        builder.AddComponentReferenceCapture(24, value => UcTraceDuplicateModal = (TraceCodeDuplicateConfirmModal)value);
        builder.CloseComponent();

        builder.OpenComponent<AuditConfirmModal>(25);
        builder.AddComponentReferenceCapture(26, value => UcAuditConfirmModal = (AuditConfirmModal)value);
        builder.CloseComponent();

        builder.OpenComponent<ReverseGenChainModal>(27);
        // UserListForReverse is read again on each render and passed as the modal's user list.
        builder.AddAttribute(28, "UserList", UserListForReverse);
        builder.AddComponentReferenceCapture(29, value => UcReverseGenChainModal = (ReverseGenChainModal)value);
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Drawer>(30);
        builder.AddAttribute(31, "Width", 1080);
        builder.AddAttribute(32, "Visible", ExtractModalVisible);
        builder.AddAttribute(33, "Closable", false);
        builder.AddAttribute(34, "MaskClosable", false);
        builder.AddAttribute(35, "WrapClassName", "extract-picker-drawer");
        // The body style removes padding and makes the drawer body a full-height flex column, so
        // the header, filter, table body and footer stack vertically inside it.
        builder.AddAttribute(36, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%;");
        // Unlike the cold-chain drawer, each extract drawer has an OnClose that clears its own
        // flag. The close button built by AddExtractHeader clears the same flag, so both paths
        // hide the drawer.
        builder.AddAttribute(37, "OnClose", EventCallback.Factory.Create(this, () => ExtractModalVisible = false));
        builder.AddAttribute(38, "ChildContent", (RenderFragment)RenderExtractPurchaseDrawer);
        builder.CloseComponent();

        // Second extract drawer, with the same shape and width as the first but bound to
        // ExtractTakeoverModalVisible and RenderExtractTakeoverDrawer.
        builder.OpenComponent<AntDesign.Drawer>(39);
        builder.AddAttribute(40, "Width", 1080);
        builder.AddAttribute(41, "Visible", ExtractTakeoverModalVisible);
        builder.AddAttribute(42, "Closable", false);
        builder.AddAttribute(43, "MaskClosable", false);
        builder.AddAttribute(44, "WrapClassName", "extract-picker-drawer");
        builder.AddAttribute(45, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%;");
        builder.AddAttribute(46, "OnClose", EventCallback.Factory.Create(this, () => ExtractTakeoverModalVisible = false));
        builder.AddAttribute(47, "ChildContent", (RenderFragment)RenderExtractTakeoverDrawer);
        builder.CloseComponent();
    }

    /// <summary>
    /// Title slot: a back arrow, the text from GetPageTitle and, in edit mode, an audit-status tag;
    /// then a Space holding the action buttons.
    /// </summary>
    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; align-items: center; gap: 12px;");
        builder.OpenComponent<AntDesign.Button>(2);
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
        builder.AddAttribute(4, "Type", "text");
        builder.AddAttribute(5, "Size", "large");
        // The arrow icon is inline SVG markup, passed as the button's child content through
        // MarkupFragment.
        builder.AddAttribute(6, "ChildContent", MarkupFragment("<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>"));
        builder.CloseComponent();
        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "page-title-edit");
        builder.AddContent(9, GetPageTitle());
        builder.CloseElement();
        // The status tag needs both IsEdit and a non-null OrdMain. Its color and text both come
        // from StatusTagHelper for the same AuditStatus value.
        if (IsEdit && OrdMain != null)
        {
            builder.OpenComponent<AntDesign.Tag>(10);
            builder.AddAttribute(11, "Color", StatusTagHelper.AuditStatusColor(OrdMain.AuditStatus));
            builder.AddAttribute(12, "Style", "margin:0;");
            // The lambda child content reads OrdMain.AuditStatus when the tag renders, so a status
            // change shows on the next render without rebuilding the attribute.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(b => b.AddContent(0, StatusTagHelper.AuditStatusText(OrdMain.AuditStatus))));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<AntDesign.Space>(14);
        // Space.Size is typed OneOf<string,(string,string)>. AddAttribute takes object, so the
        // cast converts the string into the type the component declares before it is passed in.
        builder.AddAttribute(15, "Size", (OneOf.OneOf<string, (string, string)>)"12");
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(b =>
        {
            // In read-only mode the Space receives an empty child fragment, so no cancel, save or
            // audit button appears.
            if (IsReadonly)
            {
                return;
            }
            // Cancel and the back arrow both call OnBackClick, so they behave the same.
            AddSpaceItem(b, 0, b2 =>
            {
                b2.OpenComponent<AntDesign.Button>(0);
                b2.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                b2.AddAttribute(2, "ChildContent", MarkupFragment("取消"));
                b2.CloseComponent();
            });
            AddSpaceItem(b, 1, b2 =>
            {
                b2.OpenComponent<PermView>(0);
                // The save button is wrapped in PermView with the action string "Add|Edit". Its
                // Loading follows Saving, so it shows a spinner while a save runs.
                b2.AddAttribute(1, "Action", "Add|Edit");
                b2.AddAttribute(2, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<AntDesign.Button>(0);
                    b3.AddAttribute(1, "Type", "primary");
                    b3.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    b3.AddAttribute(3, "Loading", Saving);
                    b3.AddAttribute(4, "ChildContent", IconText("save", "保存"));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            });
            // The audit buttons render only while the order is Pending. Approve and reject keep
            // indexes 2 and 3, so their sequence numbers never shift.
            if (OrdMain.AuditStatus == AuditStatus.Pending)
            {
                AddSpaceItem(b, 2, AuditButton(AuditStatus.Approved, "check", "审核通过", false));
                AddSpaceItem(b, 3, AuditButton(AuditStatus.Rejected, "close", "审核拒绝", true));
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one audit button inside a PermView with the action string "Audit". The lambda
    /// captures status, so approve calls OnSaveAndAuditClick(Approved) and reject calls
    /// OnSaveAndAuditClick(Rejected). Both buttons share Saving with the save button, so all three
    /// show loading together.
    /// </summary>
    private RenderFragment AuditButton(AuditStatus status, string icon, string text, bool danger) => builder =>
    {
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", "Audit");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AntDesign.Button>(0);
            b.AddAttribute(1, "Type", "primary");
            // Danger is added only for the reject button. For approve, sequence 2 is simply
            // skipped, which the diff allows because sequence numbers only need to stay in
            // increasing order.
            if (danger)
            {
                b.AddAttribute(2, "Danger", true);
            }
            b.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveAndAuditClick(status)));
            b.AddAttribute(4, "Loading", Saving);
            b.AddAttribute(5, "ChildContent", IconText(icon, text));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Main body in two cards. The info card has type and number tags, a cold-chain button, a
    /// trace-code button, a remark toggle and the header form. The goods card has the tool buttons
    /// and the detail table over OrdList.
    /// </summary>
    private void RenderMainBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "promo-v2-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "promo-v2-card-header");
        builder.AddAttribute(4, "style", "justify-content:space-between;");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "style", "display:flex; align-items:center; gap:6px;");
        AddIcon(builder, 7, "profile");
        builder.AddMarkupContent(8, "<span>入库信息</span>");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "style", "display:flex; align-items:center; gap:4px; margin-left:6px;");
        builder.OpenComponent<AntDesign.Tag>(11);
        builder.AddAttribute(12, "Color", "blue");
        builder.AddAttribute(13, "Style", "margin:0;");
        builder.AddAttribute(14, "ChildContent", MarkupFragment("采购入库"));
        builder.CloseComponent();
        // The order-number tag renders only when OrdMain exists and OrderNo is non-empty, so a
        // document without a number shows only the fixed type tag.
        if (!string.IsNullOrEmpty(OrdMain?.OrderNo))
        {
            builder.OpenComponent<AntDesign.Tag>(15);
            builder.AddAttribute(16, "Style", "margin:0;");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(0, OrdMain.OrderNo)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "style", "display:flex; gap:8px; align-items:center;");
        builder.OpenComponent<AntDesign.Button>(20);
        builder.AddAttribute(21, "Size", "small");
        // The cold-chain button only sets ColdChainDrawerVisible to true; the re-render after the
        // callback opens the drawer.
        builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ColdChainDrawerVisible = true));
        builder.AddAttribute(23, "Icon", "car");
        builder.AddAttribute(24, "ChildContent", MarkupFragment("冷链运输信息"));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(25);
        builder.AddAttribute(26, "Size", "small");
        builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnViewAllTraceCodesClick));
        builder.AddAttribute(28, "Icon", "barcode");
        builder.AddAttribute(29, "ChildContent", MarkupFragment("追溯码信息"));
        builder.CloseComponent();
        // ShowRemark chooses what renders. When true, a collapse button shows and the remark text
        // area appears below the form. When false, an edit button shows and there is no text area.
        // Both buttons call OnToggleRemarkClick, and neither depends on IsReadonly.
        if (ShowRemark)
        {
            builder.OpenComponent<AntDesign.Button>(30);
            builder.AddAttribute(31, "Size", "small");
            builder.AddAttribute(32, "Icon", "up");
            builder.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleRemarkClick));
            builder.AddAttribute(34, "ChildContent", MarkupFragment("收起"));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<AntDesign.Button>(35);
            builder.AddAttribute(36, "Type", "primary");
            builder.AddAttribute(37, "Icon", "edit");
            builder.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleRemarkClick));
            builder.AddAttribute(39, "ChildContent", MarkupFragment("编辑"));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "promo-v2-card-body");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "style", "display:flex; gap:12px; flex-wrap:wrap;");
        // The header fields share one wrapping flex row. Each AddFormRow takes its own sequence
        // (44–47) and a fixed width. The supplier label is markup, so its required-mark span
        // renders as HTML.
        AddFormRow(builder, 44, "供货商 <span class=\"required\">*</span>", b =>
        {
            b.OpenComponent<SupplierSelect>(0);
            b.AddAttribute(1, "Title", "选择供货商");
            b.AddAttribute(2, "AllowClear", true);
            b.AddAttribute(3, "Disabled", IsReadonly);
            // SupplierSelect reports through two channels. OnSelected passes the whole SupplierDto
            // to OnSupplierSelected, while ValueChanged writes only the id string straight into
            // OrdMain.SupplierId.
            b.AddAttribute(4, "OnSelected", EventCallback.Factory.Create<SupplierDto>(this, OnSupplierSelected));
            b.AddAttribute(5, "Value", OrdMain.SupplierId);
            b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OrdMain.SupplierId = value));
            b.CloseComponent();
        }, "width:320px; flex-shrink:0;");
        // The receipt time binds to the vOrderTime field, not to OrdMain. The picker shows time,
        // uses a seconds format and never writes OrdMain itself.
        AddFormRow(builder, 45, "入库时间", b => AddDatePicker(b, 0, "width:100%;", "yyyy-MM-dd HH:mm:ss", vOrderTime, value => vOrderTime = value, disabled: IsReadonly, showTime: true), "width:230px; flex-shrink:0;");
        // The store-manager and auditor selectors go through AddUserSelector, which disables them
        // when IsReadonly. Each writes the chosen id straight into OrdMain.
        AddFormRow(builder, 46, "库管员", b => AddUserSelector(b, 0, "选择库管员", OrdMain.StoreManagerId, value => OrdMain.StoreManagerId = value), "width:160px; flex-shrink:0;");
        AddFormRow(builder, 47, "审核员", b => AddUserSelector(b, 0, "选择审核员", OrdMain.AuditorId, value => OrdMain.AuditorId = value), "width:160px; flex-shrink:0;");
        builder.CloseElement();
        if (ShowRemark)
        {
            AddFormRow(builder, 48, "备注", b =>
            {
                b.OpenComponent<AntDesign.TextArea>(0);
                b.AddAttribute(1, "Placeholder", "请输入备注信息...");
                b.AddAttribute(2, "Disabled", IsReadonly);
                // The u suffix passes a uint, the type this Rows parameter receives; a plain int
                // attribute would not match it. MaxLength caps the remark at 500 characters.
                b.AddAttribute(3, "Rows", 1u);
                b.AddAttribute(4, "MaxLength", 500);
                b.AddAttribute(5, "Value", OrdMain.Remark);
                b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OrdMain.Remark = value));
                b.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => OrdMain.Remark));
                b.CloseComponent();
            }, "margin-top:12px;");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "promo-v2-card");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "promo-v2-card-header");
        builder.AddAttribute(53, "style", "justify-content:space-between;");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "style", "display:flex; align-items:center; gap:6px;");
        AddIcon(builder, 56, "unordered-list");
        builder.AddMarkupContent(57, "<span>商品明细</span>");
        builder.CloseElement();
        // The four tool buttons render only when editable. Each is a DetailToolButton wired to its
        // own handler.
        if (!IsReadonly)
        {
            builder.OpenComponent<AntDesign.Space>(58);
            builder.AddAttribute(59, "Size", (OneOf.OneOf<string, (string, string)>)"8");
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(b =>
            {
                AddSpaceItem(b, 0, DetailToolButton("pull-request", "从采购订单提取", OnExtractFromPurchaseClick));
                AddSpaceItem(b, 1, DetailToolButton("pull-request", "从收货单提取", OnExtractFromTakeoverClick));
                AddSpaceItem(b, 2, DetailToolButton("scan", "码上放心导入", OnOpenTraceImportClick));
                AddSpaceItem(b, 3, DetailToolButton("plus", "添加商品", OnOpenGoodsDrawerClick));
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "promo-v2-card-body buyin-detail-wrapper");
        builder.AddAttribute(63, "style", "padding:0;");
        builder.OpenComponent<BootstrapBlazor.Components.Table<BuyinListDto>>(64);
        // The table takes OrdList directly, with no paging, search or toolbar. TableColumns is
        // RenderDetailColumns, which the table invokes with a row context to build its columns.
        builder.AddAttribute(65, "Items", OrdList);
        builder.AddAttribute(66, "IsSort", "false");
        builder.AddAttribute(67, "IsBordered", true);
        builder.AddAttribute(68, "ShowEmpty", true);
        // The empty text shows whenever OrdList has no rows.
        builder.AddAttribute(69, "EmptyText", "暂无商品，请点击右上角【添加商品】或【从采购订单提取】");
        builder.AddAttribute(70, "IsMultipleSelect", false);
        builder.AddAttribute(71, "ShowToolbar", false);
        builder.AddAttribute(72, "ShowSearch", false);
        builder.AddAttribute(73, "ShowExtendButtons", false);
        builder.AddAttribute(74, "ShowDefaultButtons", false);
        builder.AddAttribute(75, "IsPagination", false);
        builder.AddAttribute(76, "ClickToSelect", true);
        builder.AddAttribute(77, "TableColumns", (RenderFragment<BuyinListDto>)RenderDetailColumns);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Small primary tool button with an icon and a plain caption. Because onClick is a
    /// Func&lt;Task&gt;, the EventCallback awaits the handler and re-renders the page when the task
    /// completes.
    /// </summary>
    private RenderFragment DetailToolButton(string icon, string text, Func<Task> onClick) => builder =>
    {
        builder.OpenComponent<AntDesign.Button>(0);
        builder.AddAttribute(1, "Type", "primary");
        builder.AddAttribute(2, "Size", "small");
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "Icon", icon);
        builder.AddAttribute(5, "ChildContent", MarkupFragment(text));
        builder.CloseComponent();
    };

    /// <summary>
    /// Defines every detail column for a BuyinListDto. Each AddTableColumn call gets a fixed index
    /// from 0 to 17, plus a Field, a setter and an expression on the context item that tie the
    /// column to a property. The cell template reads item.Row. Editable cells switch on IsReadonly
    /// between an input widget and plain text.
    /// </summary>
    private RenderFragment RenderDetailColumns(BuyinListDto context) => builder =>
    {
        AddTableColumn<BuyinListDto, string>(builder, 0, "商品信息", 220, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "promo-v2-goods-cell");
            b.AddAttribute(2, "style", "max-width:200px; overflow:hidden;");
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "promo-v2-goods-avatar");
            AddIcon(b, 5, "medicine-box");
            b.CloseElement();
            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "promo-v2-goods-info");
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "promo-v2-goods-name");
            // The name falls back to GoodCode when GoodName is null. Spec and Factory are joined
            // by a middle dot even when one of them is empty.
            b.AddContent(10, item.Row.GoodName ?? item.Row.GoodCode);
            b.CloseElement();
            b.OpenElement(11, "span");
            b.AddAttribute(12, "class", "promo-v2-goods-spec");
            b.AddContent(13, item.Row.Spec);
            b.AddMarkupContent(14, " · ");
            b.AddContent(15, item.Row.Factory);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }, isFixed: true);

        AddTableColumn<BuyinListDto, string>(builder, 1, "包装规格", 90, context.PackageSpec, value => context.PackageSpec = value, () => context.PackageSpec);

        AddTableColumn<BuyinListDto, string>(builder, 2, "单位", 100, context.GoodsUnit, value => context.GoodsUnit = value, () => context.GoodsUnit, item => b =>
        {
            // The unit select appears only when the row is editable and CanSwitchChaiLingUnit
            // allows it. The value is "1" when IsChaiLing is true and "0" otherwise. Option "0" is
            // labelled with Unit, and option "1" with ChaiLingUnit plus a suffix.
            // OnRowUnitModeChanged receives the chosen string.
            if (!IsReadonly && CanSwitchChaiLingUnit(item.Row))
            {
                b.OpenComponent<AntDesign.Select<string, string>>(0);
                b.AddAttribute(1, "Value", item.Row.IsChaiLing ? "1" : "0");
                b.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, mode => OnRowUnitModeChanged(item.Row, mode)));
                b.AddAttribute(3, "Style", "width:100%;");
                b.AddAttribute(4, "SelectOptions", (RenderFragment)(b2 =>
                {
                    AddSelectOption(b2, 0, "0", item.Row.Unit);
                    AddSelectOption(b2, 1, "1", item.Row.ChaiLingUnit + "(拆零)");
                }));
                b.CloseComponent();
                return;
            }
            // Rows that are read-only or cannot switch show GetRowUnitText, plus an orange tag
            // when IsChaiLing is set.
            b.OpenElement(5, "span");
            b.AddContent(6, GetRowUnitText(item.Row));
            b.CloseElement();
            if (item.Row.IsChaiLing)
            {
                b.OpenComponent<AntDesign.Tag>(7);
                b.AddAttribute(8, "Color", "orange");
                b.AddAttribute(9, "Style", "margin-left:4px;");
                b.AddAttribute(10, "ChildContent", MarkupFragment("拆零"));
                b.CloseComponent();
            }
        });

        AddTableColumn<BuyinListDto, int>(builder, 3, "数量", 80, context.Quantity, value => context.Quantity = value, () => context.Quantity, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "min-width:72px;");
            if (!IsReadonly)
            {
                // The quantity input has a minimum of 0. Its OnChange runs CalcDetailAmount for
                // the row on every change, so amount logic runs right after a quantity edit.
                AddInputNumber(b, 2, 0, item.Row.Quantity, value => item.Row.Quantity = value, () => item.Row.Quantity, onChange: _ => CalcDetailAmount(item.Row));
            }
            else
            {
                b.AddContent(3, item.Row.Quantity);
            }
            b.CloseElement();
        });

        AddTableColumn<BuyinListDto, decimal>(builder, 4, "单价", 90, context.Price, value => context.Price = value, () => context.Price, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "min-width:80px; width:100%; text-align:right;");
            if (!IsReadonly)
            {
                // The minimum is decimal.Zero because InputNumber is generic over decimal here,
                // and min must share TValue with the value. FormatPrice formats the displayed
                // value. The read-only branch shows a currency sign and two decimals, so 12.5
                // renders as 12.50.
                AddInputNumber(b, 2, decimal.Zero, item.Row.Price, value => item.Row.Price = value, () => item.Row.Price, onChange: _ => CalcDetailAmount(item.Row), formatter: FormatPrice);
            }
            else
            {
                b.OpenElement(3, "span");
                b.AddMarkupContent(4, "¥");
                b.AddContent(5, item.Row.Price.ToString("F2"));
                b.CloseElement();
            }
            b.CloseElement();
        });

        AddTableColumn<BuyinListDto, string>(builder, 5, "批号", 100, context.BatchNo, value => context.BatchNo = value, () => context.BatchNo, item => b =>
        {
            if (!IsReadonly)
            {
                b.OpenComponent<AntDesign.Input<string>>(0);
                b.AddAttribute(1, "Placeholder", "批号");
                b.AddAttribute(2, "Style", "width: 100%");
                // The batch number is a free text input when editable, and raw text otherwise.
                b.AddAttribute(3, "Value", item.Row.BatchNo);
                b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Row.BatchNo = value));
                b.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => item.Row.BatchNo));
                b.CloseComponent();
                return;
            }
            b.AddContent(6, item.Row.BatchNo);
        });

        AddTableColumn<BuyinListDto, DateTime>(builder, 6, "生产日期", 160, context.MftDate, value => context.MftDate = value, () => context.MftDate, item => b =>
        {
            if (!IsReadonly)
            {
                // The production date uses EditableDatePicker<DateTime>, which is non-nullable, so
                // this cell cannot set MftDate to null. Read-only mode shows it as yyyy-MM-dd.
                b.OpenComponent<EditableDatePicker<DateTime>>(0);
                b.AddAttribute(1, "Style", "width: 100%");
                b.AddAttribute(2, "Format", "yyyy-MM-dd");
                b.AddAttribute(3, "Value", item.Row.MftDate);
                b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => item.Row.MftDate = value));
                b.CloseComponent();
                return;
            }
            b.AddContent(5, item.Row.MftDate.ToString("yyyy-MM-dd"));
        });

        AddTableColumn<BuyinListDto, DateTime>(builder, 7, "有效期至", 170, context.UsefulDate, value => context.UsefulDate = value, () => context.UsefulDate, item => b =>
        {
            // daysLeft is the fractional day difference between the expiry date and today at
            // midnight. Below 0 is red and bold, below 90 orange, below 180 yellow, and anything
            // else has no style. Example: an expiry 45 days from today gives 45 and lands in the
            // orange band. An expiry of today gives 0, which is not below 0, so it counts as near
            // expiry rather than expired.
            var daysLeft = (item.Row.UsefulDate - DateTime.Now.Date).TotalDays;
            var expiryStyle = daysLeft < 0d ? "color:#ff4d4f;font-weight:700;" : daysLeft < 90d ? "color:#fa8c16;font-weight:600;" : daysLeft < 180d ? "color:#faad14;" : "";
            if (!IsReadonly)
            {
                b.OpenElement(0, "div");
                b.OpenComponent<EditableDatePicker<DateTime>>(1);
                b.AddAttribute(2, "Style", "width: 100%");
                b.AddAttribute(3, "Format", "yyyy-MM-dd");
                b.AddAttribute(4, "Value", item.Row.UsefulDate);
                b.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => item.Row.UsefulDate = value));
                b.CloseComponent();
                // In edit mode the hint under the picker follows the same bands. The (int) cast
                // truncates toward zero, so 89.6 remaining days shows as 89.
                if (daysLeft < 0d)
                {
                    b.AddMarkupContent(6, "<div style=\"font-size:11px;color:#ff4d4f;\">已过期</div>");
                }
                else if (daysLeft < 90d)
                {
                    b.OpenElement(7, "div");
                    b.AddAttribute(8, "style", "font-size:11px;color:#fa8c16;");
                    b.AddMarkupContent(9, "剩");
                    b.AddContent(10, (int)daysLeft);
                    b.AddMarkupContent(11, "天");
                    b.CloseElement();
                }
                else if (daysLeft < 180d)
                {
                    b.OpenElement(12, "div");
                    b.AddAttribute(13, "style", "font-size:11px;color:#faad14;");
                    b.AddMarkupContent(14, "剩");
                    b.AddContent(15, (int)daysLeft);
                    b.AddMarkupContent(16, "天");
                    b.CloseElement();
                }
                b.CloseElement();
                return;
            }
            b.OpenElement(17, "span");
            b.AddAttribute(18, "style", expiryStyle);
            b.AddContent(19, item.Row.UsefulDate.ToString("yyyy-MM-dd"));
            b.CloseElement();
            // In read-only mode the date takes expiryStyle. An expired row then gets a red tag and
            // returns early, so it cannot also get the near-expiry tag. Under 90 days adds an
            // orange tag. The 90–180 band gets color only, with no tag.
            if (daysLeft < 0d)
            {
                b.OpenComponent<AntDesign.Tag>(20);
                b.AddAttribute(21, "Color", "red");
                b.AddAttribute(22, "Style", "margin-left:4px;");
                b.AddAttribute(23, "ChildContent", MarkupFragment("过期"));
                b.CloseComponent();
                return;
            }
            if (daysLeft < 90d)
            {
                b.OpenComponent<AntDesign.Tag>(24);
                b.AddAttribute(25, "Color", "orange");
                b.AddAttribute(26, "Style", "margin-left:4px;");
                b.AddAttribute(27, "ChildContent", MarkupFragment("近效"));
                b.CloseComponent();
            }
        });

        // The subtotal is display-only in both modes: right-aligned, with two decimals and a
        // currency sign.
        AddTableColumn<BuyinListDto, decimal>(builder, 8, "小计", 95, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "style", "color: #cf1322; font-weight: 600; display:block; text-align:right; width:100%;");
            b.AddMarkupContent(2, "¥");
            b.AddContent(3, item.Row.TotalAmt.ToString("F2"));
            b.CloseElement();
        });

        AddTableColumn<BuyinListDto, int>(builder, 9, "到货数量", 100, context.RecvQuantity, value => context.RecvQuantity = value, () => context.RecvQuantity, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "min-width:80px;");
            if (!IsReadonly)
            {
                // Received and unqualified quantities also have a minimum of 0 but no OnChange, so
                // editing them does not call CalcDetailAmount.
                AddInputNumber(b, 2, 0, item.Row.RecvQuantity, value => item.Row.RecvQuantity = value, () => item.Row.RecvQuantity);
            }
            else
            {
                b.AddContent(3, item.Row.RecvQuantity);
            }
            b.CloseElement();
        });

        AddTableColumn<BuyinListDto, int>(builder, 10, "不合格", 90, context.UnQualifiedQuantity, value => context.UnQualifiedQuantity = value, () => context.UnQualifiedQuantity, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "min-width:70px;");
            if (!IsReadonly)
            {
                AddInputNumber(b, 2, 0, item.Row.UnQualifiedQuantity, value => item.Row.UnQualifiedQuantity = value, () => item.Row.UnQualifiedQuantity);
            }
            else
            {
                b.AddContent(3, item.Row.UnQualifiedQuantity);
            }
            b.CloseElement();
        });

        AddTableColumn<BuyinListDto, decimal?>(builder, 11, "上次进价", 95, context.LastBuyinPrice, value => context.LastBuyinPrice = value, () => context.LastBuyinPrice, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "style", "color:#8c8c8c;");
            // A null last purchase price shows a dash; otherwise it shows two decimals, so 8
            // renders as 8.00.
            b.AddContent(2, item.Row.LastBuyinPrice?.ToString("F2") ?? "-");
            b.CloseElement();
        }, align: BootstrapBlazor.Components.Alignment.Right);

        AddTableColumn<BuyinListDto, string>(builder, 12, "货位", 140, context.ShelfName, value => context.ShelfName = value, () => context.ShelfName, item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "min-width:130px;");
            if (!IsReadonly)
            {
                b.OpenComponent<AntDesign.Select<string, string>>(2);
                // The shelf select's value comes from GetShelfIdForRow, and changes go to
                // OnShelfSelected rather than straight into ShelfName. The options list
                // AvailableShelves, with the id string as value and the shelf name as label.
                // OptionFilterProp "label" makes typing filter by name.
                b.AddAttribute(3, "Value", GetShelfIdForRow(item.Row));
                b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, shelfId => OnShelfSelected(item.Row, shelfId)));
                b.AddAttribute(5, "AllowClear", true);
                b.AddAttribute(6, "Placeholder", "选择货位");
                b.AddAttribute(7, "Style", "width:100%;");
                b.AddAttribute(8, "OptionFilterProp", "label");
                b.AddAttribute(9, "Filterable", "true");
                b.AddAttribute(10, "SelectOptions", (RenderFragment)(b2 =>
                {
                    // The loop passes sequence 0 on every pass. Each option still gets its own
                    // region from AddSelectOption, so repeats are allowed and the diff matches
                    // options by their position in the list.
                    foreach (WarehouseShelfDto shelf in AvailableShelves)
                    {
                        AddSelectOption(b2, 0, shelf.Id.ToString(), shelf.ShelfName);
                    }
                }));
                b.CloseComponent();
            }
            else
            {
                b.OpenElement(11, "span");
                // In read-only mode, placeholder text replaces an empty or null shelf name.
                b.AddContent(12, string.IsNullOrEmpty(item.Row.ShelfName) ? "未设置" : item.Row.ShelfName);
                b.CloseElement();
            }
            b.CloseElement();
        });

        // The four inspection columns reuse DictSelectTemplate. Each passes its own dictionary,
        // select width and row accessors for one string property.
        AddTableColumn(builder, 13, "包装", 110, context.PackCase, value => context.PackCase = value, () => context.PackCase,
            DictSelectTemplate(() => DictPackCase, "width:100px", row => row.PackCase, (row, value) => row.PackCase = value, row => () => row.PackCase));

        AddTableColumn(builder, 14, "外观", 110, context.FaceCase, value => context.FaceCase = value, () => context.FaceCase,
            DictSelectTemplate(() => DictFaceCase, "width:100px", row => row.FaceCase, (row, value) => row.FaceCase = value, row => () => row.FaceCase));

        AddTableColumn(builder, 15, "质量", 110, context.QltyCase, value => context.QltyCase = value, () => context.QltyCase,
            DictSelectTemplate(() => DictQltyCase, "width:100px", row => row.QltyCase, (row, value) => row.QltyCase = value, row => () => row.QltyCase));

        AddTableColumn(builder, 16, "验收结论", 120, context.VerifyRst, value => context.VerifyRst = value, () => context.VerifyRst,
            DictSelectTemplate(() => DictVerifyRst, "width:110px", row => row.VerifyRst, (row, value) => row.VerifyRst = value, row => () => row.VerifyRst));

        // The delete column exists only when editable. It is fixed and passes its row to
        // OnRemoveDetailClick.
        if (!IsReadonly)
        {
            AddTableColumn<BuyinListDto, Guid>(builder, 17, "操作", 70, context.Id, value => context.Id = value, () => context.Id, item => b =>
            {
                b.OpenElement(0, "a");
                b.AddAttribute(1, "class", "btn-action-delete");
                b.AddAttribute(2, "style", "display:flex; align-items:center; justify-content:center; font-size:20px;");
                b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveDetailClick(item.Row)));
                AddIcon(b, 4, "delete");
                b.CloseElement();
            }, isFixed: true);
        }
    };

    /// <summary>
    /// Builds a cell template for a string column chosen from a dictionary list. getValue, setValue
    /// and valueExpression take the row, because the row is known only when the template runs.
    /// options is a function, so the current dictionary is read on each render. In read-only mode
    /// the cell shows the raw value. Each entry's Value serves as both option value and label, so
    /// the stored string is exactly that Value.
    /// </summary>
    private RenderFragment<BootstrapBlazor.Components.TableColumnContext<BuyinListDto, string>> DictSelectTemplate(Func<IEnumerable<DatalibEntity>> options, string selectStyle, Func<BuyinListDto, string> getValue, Action<BuyinListDto, string> setValue, Func<BuyinListDto, Expression<Func<string>>> valueExpression)
        => item => builder =>
        {
            if (IsReadonly)
            {
                builder.AddContent(0, getValue(item.Row));
                return;
            }
            builder.OpenComponent<AntDesign.Select<string, string>>(1);
            builder.AddAttribute(2, "Style", selectStyle);
            builder.AddAttribute(3, "AllowClear", true);
            builder.AddAttribute(4, "Placeholder", "选择");
            builder.AddAttribute(5, "Value", getValue(item.Row));
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => setValue(item.Row, value)));
            builder.AddAttribute(7, "ValueExpression", valueExpression(item.Row));
            builder.AddAttribute(8, "SelectOptions", (RenderFragment)(b =>
            {
                foreach (DatalibEntity option in options())
                {
                    AddSelectOption(b, 0, option.Value, option.Value);
                }
            }));
            builder.CloseComponent();
        };

    /// <summary>
    /// Right panel. The first card holds the purchaser and receiver selectors and two display-only
    /// linked order numbers. Below it, OrderSummaryCard shows TotalAmount, SummaryKpis and the meta
    /// rows.
    /// </summary>
    private void RenderRightPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "promo-v2-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "promo-v2-card-header");
        AddIcon(builder, 4, "link");
        builder.AddMarkupContent(5, "<span>关联订单信息</span>");
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "promo-v2-card-body");
        AddFormRow(builder, 8, "采购员", b => AddUserSelector(b, 0, "选择采购员", OrdMain.PurchaserId, value => OrdMain.PurchaserId = value));
        AddFormRow(builder, 9, "收货员", b => AddUserSelector(b, 0, "选择收货员", OrdMain.TakeoverId, value => OrdMain.TakeoverId = value));
        // The linked order numbers use AddReadonlyInput, which has no ValueChanged, so they only
        // display what OrdMain holds.
        AddFormRow(builder, 10, "关联采购单号", b => AddReadonlyInput(b, 0, OrdMain.PurchaseOrderNo, "关联的采购单号"));
        AddFormRow(builder, 11, "关联收货单号", b => AddReadonlyInput(b, 0, OrdMain.TakeoverOrderNo, "关联的收货单号"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<OrderSummaryCard>(12);
        builder.AddAttribute(13, "Title", "入库信息汇总");
        builder.AddAttribute(14, "Amount", TotalAmount);
        builder.AddAttribute(15, "Kpis", SummaryKpis);
        builder.AddAttribute(16, "MetaRows", (RenderFragment)RenderSummaryMetaRows);
        builder.CloseComponent();
    }

    /// <summary>
    /// The creation time always shows. The last-modified row appears only in edit mode, with "--"
    /// when the value is null. Audit rows appear only in edit mode once the status has left
    /// Pending. An AuditTime equal to default(DateTime) counts as unset and shows "--". The audit
    /// remark row appears only when the remark has visible text, and it uses the wrapping value
    /// class.
    /// </summary>
    private void RenderSummaryMetaRows(RenderTreeBuilder builder)
    {
        AddMetaRow(builder, 0, "创建时间", OrdMain.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"));
        if (IsEdit)
        {
            AddMetaRow(builder, 1, "最后修改", OrdMain.LastModificationTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "--");
        }
        if (IsEdit && OrdMain.AuditStatus != AuditStatus.Pending)
        {
            AddMetaRow(builder, 2, "审核人", OrdMain.AuditorName ?? "--");
            AddMetaRow(builder, 3, "审核时间", OrdMain.AuditTime != default(DateTime) ? OrdMain.AuditTime.ToString("yyyy-MM-dd HH:mm") : "--");
            if (!string.IsNullOrWhiteSpace(OrdMain.AuditRemark))
            {
                AddMetaRow(builder, 4, "审核意见", OrdMain.AuditRemark, "value wrap");
            }
        }
    }

    /// <summary>
    /// Cold-chain drawer content: a title row with two buttons, then a column of fields. Every
    /// field writes into OrdMain as it changes, so both buttons only clear ColdChainDrawerVisible
    /// and neither one undoes edits.
    /// </summary>
    private void RenderColdChainDrawer(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "TitleTemplate");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display:flex; justify-content:space-between; align-items:center; width:100%;");
        builder.AddMarkupContent(3, "<span style=\"font-size:16px; font-weight:600;\">冷链运输信息</span>");
        builder.OpenComponent<AntDesign.Space>(4);
        builder.AddAttribute(5, "Size", (OneOf.OneOf<string, (string, string)>)"8");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b =>
        {
            AddSpaceItem(b, 0, b2 =>
            {
                b2.OpenComponent<AntDesign.Button>(0);
                b2.AddAttribute(1, "Size", "small");
                b2.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ColdChainDrawerVisible = false));
                b2.AddAttribute(3, "ChildContent", MarkupFragment("取消"));
                b2.CloseComponent();
            });
            AddSpaceItem(b, 1, b2 =>
            {
                b2.OpenComponent<AntDesign.Button>(0);
                b2.AddAttribute(1, "Type", "primary");
                b2.AddAttribute(2, "Size", "small");
                b2.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ColdChainDrawerVisible = false));
                b2.AddAttribute(4, "ChildContent", MarkupFragment("保存"));
                b2.CloseComponent();
            });
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "style", "display:flex; flex-direction:column; gap:12px; padding:8px 0;");
        AddFormRow(builder, 9, "随货同行单号", b => AddTextInput(b, 0, OrdMain.SuiHuoTongXingNo, value => OrdMain.SuiHuoTongXingNo = value, () => OrdMain.SuiHuoTongXingNo));
        // Dates pass disabled from IsReadonly to AddDatePicker, while the text fields use
        // AddTextInput, which reads IsReadonly itself.
        AddFormRow(builder, 10, "开票日期", b => AddDatePicker(b, 0, "width: 100%", "yyyy-MM-dd", OrdMain.KaiPiaoTime, value => OrdMain.KaiPiaoTime = value, disabled: IsReadonly));

        builder.OpenElement(11, "div");
        // Paired fields sit in two-column grids. Each grid takes its own sequence number, and the
        // rows inside it have their own numbers as well.
        builder.AddAttribute(12, "style", "display:grid; grid-template-columns: 1fr 1fr; gap:12px;");
        AddFormRow(builder, 13, "启运日期", b => AddDatePicker(b, 0, "width: 100%", "yyyy-MM-dd", OrdMain.QiYunTime, value => OrdMain.QiYunTime = value, disabled: IsReadonly));
        AddFormRow(builder, 14, "到货日期", b => AddDatePicker(b, 0, "width: 100%", "yyyy-MM-dd", OrdMain.DaoHuoTime, value => OrdMain.DaoHuoTime = value, disabled: IsReadonly));
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "style", "display:grid; grid-template-columns: 1fr 1fr; gap:12px;");
        AddFormRow(builder, 17, "启运温度", b => AddTextInput(b, 0, OrdMain.QiYunTemp, value => OrdMain.QiYunTemp = value, () => OrdMain.QiYunTemp));
        AddFormRow(builder, 18, "到货温度", b => AddTextInput(b, 0, OrdMain.DaoHuoTemp, value => OrdMain.DaoHuoTemp = value, () => OrdMain.DaoHuoTemp));
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "style", "display:grid; grid-template-columns: 1fr 1fr; gap:12px;");
        AddFormRow(builder, 21, "途中最低温", b => AddTextInput(b, 0, OrdMain.TuZhongTempLow, value => OrdMain.TuZhongTempLow = value, () => OrdMain.TuZhongTempLow));
        AddFormRow(builder, 22, "途中最高温", b => AddTextInput(b, 0, OrdMain.TuZhongTempHigh, value => OrdMain.TuZhongTempHigh = value, () => OrdMain.TuZhongTempHigh));
        builder.CloseElement();

        AddFormRow(builder, 23, "运输工具", b => AddTextInput(b, 0, OrdMain.YunshuTool, value => OrdMain.YunshuTool = value, () => OrdMain.YunshuTool));
        AddFormRow(builder, 24, "运输工具编号", b => AddTextInput(b, 0, OrdMain.YunshuToolNo, value => OrdMain.YunshuToolNo = value, () => OrdMain.YunshuToolNo));
        AddFormRow(builder, 25, "启运地址", b => AddTextInput(b, 0, OrdMain.QiYunAddress, value => OrdMain.QiYunAddress = value, () => OrdMain.QiYunAddress));
        AddFormRow(builder, 26, "到货地址", b => AddTextInput(b, 0, OrdMain.DaoHuoAddress, value => OrdMain.DaoHuoAddress = value, () => OrdMain.DaoHuoAddress));
        // The radio groups store the option text itself as the value, so IsYunshuMiBi and
        // IsYunshuQingJie end up holding one of the listed label strings.
        AddFormRow(builder, 27, "运输密闭", b => AddRadioGroup(b, 0, OrdMain.IsYunshuMiBi, value => OrdMain.IsYunshuMiBi = value, () => OrdMain.IsYunshuMiBi, "密闭", "未密闭"));
        AddFormRow(builder, 28, "运输清洁", b => AddRadioGroup(b, 0, OrdMain.IsYunshuQingJie, value => OrdMain.IsYunshuQingJie = value, () => OrdMain.IsYunshuQingJie, "清洁", "雨淋", "腐蚀", "污染", "其他不合格"));
        builder.CloseElement();
    }

    /// <summary>
    /// Purchase-order picker: header, filter row, a virtual-scroll table over ExtractOrderList with
    /// the overlay while ExtractLoading, and a footer of totals. The filter writes vExtractKeyword
    /// and the two dates. Search and Enter both call LoadExtractOrders.
    /// </summary>
    private void RenderExtractPurchaseDrawer(RenderTreeBuilder builder)
    {
        AddExtractHeader(builder, 0, "pull-request", "从采购订单提取", "仅显示已审核、未被提取的采购订单，选择后商品明细会填充到当前入库单", () => ExtractModalVisible = false);
        AddExtractFilter(builder, 1, "采购单号（支持模糊搜索）", "采购日期：",
            vExtractKeyword, value => vExtractKeyword = value, () => vExtractKeyword,
            vExtractStartTime, value => vExtractStartTime = value,
            vExtractEndTime, value => vExtractEndTime = value,
            LoadExtractOrders, OnResetExtractFilterClick, ExtractLoading);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "extract-picker-body");
        builder.OpenComponent<BootstrapBlazor.Components.Table<PurchaseSearchInfoDto>>(4);
        builder.AddAttribute(5, "ColumnMinWidth", 180);
        builder.AddAttribute(6, "Items", ExtractOrderList);
        builder.AddAttribute(7, "IsSort", "false");
        builder.AddAttribute(8, "IsBordered", true);
        builder.AddAttribute(9, "IsStriped", true);
        builder.AddAttribute(10, "ShowEmpty", true);
        builder.AddAttribute(11, "EmptyText", "暂无可提取的采购订单，请调整搜索条件后重试");
        builder.AddAttribute(12, "IsMultipleSelect", false);
        builder.AddAttribute(13, "ShowToolbar", false);
        builder.AddAttribute(14, "ShowSearch", false);
        builder.AddAttribute(15, "ShowExtendButtons", false);
        builder.AddAttribute(16, "ShowDefaultButtons", false);
        builder.AddAttribute(17, "IsPagination", false);
        builder.AddAttribute(18, "ClickToSelect", false);
        builder.AddAttribute(19, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        // The table uses virtual scrolling with Height 0 and an inline 100% height. Its container
        // is the extract-picker-body inside the flex-column drawer body set on the drawer above.
        builder.AddAttribute(20, "Height", 0);
        builder.AddAttribute(21, "style", "height: 100%;");
        builder.AddAttribute(22, "TableColumns", (RenderFragment<PurchaseSearchInfoDto>)RenderPurchaseColumns);
        builder.CloseComponent();
        if (ExtractLoading)
        {
            builder.AddMarkupContent(23, ExtractLoadingOverlay);
        }
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "extract-picker-footer");
        builder.OpenElement(26, "span");
        builder.AddMarkupContent(27, "共 ");
        builder.OpenElement(28, "b");
        // Footer figures are recomputed from ExtractOrderList on each render. They are the row
        // count, the sum of TotalAmt in N2 format (1234.5 shows as 1,234.50 under a culture that
        // groups with commas), and the sum of detail counts, where a null Details counts as 0.
        builder.AddContent(29, ExtractOrderList.Count);
        builder.CloseElement();
        builder.AddMarkupContent(30, " 条可提取订单");
        builder.CloseElement();
        builder.AddMarkupContent(31, "<span class=\"extract-picker-divider\">|</span>");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "amount-total");
        builder.AddMarkupContent(34, "合计金额 ");
        builder.OpenElement(35, "b");
        builder.AddMarkupContent(36, "¥");
        builder.AddContent(37, ExtractOrderList.Sum(p => p.TotalAmt).ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(38, "<span class=\"extract-picker-divider\">|</span>");
        builder.OpenElement(39, "span");
        builder.AddMarkupContent(40, "合计品种 ");
        builder.OpenElement(41, "b");
        builder.AddContent(42, ExtractOrderList.Sum(p => p.Details?.Count ?? 0));
        builder.CloseElement();
        builder.AddMarkupContent(43, " 个");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Columns for the purchase-order picker. Only the last column acts: it calls
    /// OnExtractOrderClick with its row.
    /// </summary>
    private RenderFragment RenderPurchaseColumns(PurchaseSearchInfoDto context) => builder =>
    {
        AddTableColumn<PurchaseSearchInfoDto, string>(builder, 0, "采购单号", 170, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-orderno-cell");
            b.AddContent(2, item.Row.OrderNo);
            b.CloseElement();
        });

        AddTableColumn<PurchaseSearchInfoDto, DateTime>(builder, 1, "采购日期", 105, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
            item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));

        // A null width omits the Width attribute, so the supplier column gets no set width.
        AddTableColumn<PurchaseSearchInfoDto, string>(builder, 2, "供货商", null, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);

        AddTableColumn<PurchaseSearchInfoDto, string>(builder, 3, "采购员", 85, context.PurchaserName, value => context.PurchaserName = value, () => context.PurchaserName);

        AddTableColumn<PurchaseSearchInfoDto, decimal>(builder, 4, "品种 / 数量", 100, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt, item => b =>
        {
            // This metric cell shows the number of detail lines and the summed PurchaseQuantity; a
            // null Details gives 0 for both. The "0.##" format drops trailing zeros, so 12.50
            // shows as 12.5 and 10 as 10.
            var details = item.Row.Details;
            var goodsCount = details?.Count ?? 0;
            var totalQuantity = details?.Sum(d => d.PurchaseQuantity) ?? 0;
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-metric-count");
            b.AddContent(2, goodsCount);
            b.CloseElement();
            b.AddMarkupContent(3, "<span class=\"extract-metric-divider\">/</span>");
            b.OpenElement(4, "span");
            b.AddAttribute(5, "class", "extract-metric-qty");
            b.AddContent(6, totalQuantity.ToString("0.##"));
            b.CloseElement();
        });

        AddTableColumn<PurchaseSearchInfoDto, decimal>(builder, 5, "总金额", 115, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-metric-amount");
            b.AddMarkupContent(2, "¥");
            b.AddContent(3, item.Row.TotalAmt.ToString("N2"));
            b.CloseElement();
        }, align: BootstrapBlazor.Components.Alignment.Right);

        AddTableColumn<PurchaseSearchInfoDto, string>(builder, 6, "审核人", 85, context.AuditorName, value => context.AuditorName = value, () => context.AuditorName);

        AddTableColumn<PurchaseSearchInfoDto, string>(builder, 7, "备注", 160, context.Remark, value => context.Remark = value, () => context.Remark, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-remark-cell");
            b.AddAttribute(2, "title", item.Row.Remark);
            b.AddContent(3, string.IsNullOrWhiteSpace(item.Row.Remark) ? "—" : item.Row.Remark);
            b.CloseElement();
        });

        AddTableColumn<PurchaseSearchInfoDto, Guid>(builder, 8, "操作", 80, context.Id, value => context.Id = value, () => context.Id, item => b =>
        {
            b.OpenElement(0, "a");
            b.AddAttribute(1, "class", "btn-action-extract");
            b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExtractOrderClick(item.Row)));
            b.AddMarkupContent(3, "提取");
            b.CloseElement();
        }, isFixed: true, align: BootstrapBlazor.Components.Alignment.Center);
    };

    /// <summary>
    /// Receipt picker with the same layout as the purchase picker, over ExtractTakeoverList. It has
    /// its own keyword, date range and loading flag, and searches through
    /// LoadExtractTakeoverOrders.
    /// </summary>
    private void RenderExtractTakeoverDrawer(RenderTreeBuilder builder)
    {
        AddExtractHeader(builder, 0, "inbox", "从收货验收单提取", "仅显示已审核的收货验收单，选择后商品明细及验收信息会填充到当前入库单", () => ExtractTakeoverModalVisible = false);
        AddExtractFilter(builder, 1, "收货单号（支持模糊搜索）", "收货日期：",
            vExtractTakeoverKeyword, value => vExtractTakeoverKeyword = value, () => vExtractTakeoverKeyword,
            vExtractTakeoverStartTime, value => vExtractTakeoverStartTime = value,
            vExtractTakeoverEndTime, value => vExtractTakeoverEndTime = value,
            LoadExtractTakeoverOrders, OnResetExtractTakeoverFilterClick, ExtractTakeoverLoading);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "extract-picker-body");
        builder.OpenComponent<BootstrapBlazor.Components.Table<TakeoverMainDto>>(4);
        builder.AddAttribute(5, "ColumnMinWidth", 180);
        builder.AddAttribute(6, "Items", ExtractTakeoverList);
        builder.AddAttribute(7, "IsSort", "false");
        builder.AddAttribute(8, "IsBordered", true);
        builder.AddAttribute(9, "IsStriped", true);
        builder.AddAttribute(10, "ShowEmpty", true);
        builder.AddAttribute(11, "EmptyText", "暂无可提取的已审核收货单，请调整搜索条件后重试");
        builder.AddAttribute(12, "IsMultipleSelect", false);
        builder.AddAttribute(13, "ShowToolbar", false);
        builder.AddAttribute(14, "ShowSearch", false);
        builder.AddAttribute(15, "ShowExtendButtons", false);
        builder.AddAttribute(16, "ShowDefaultButtons", false);
        builder.AddAttribute(17, "IsPagination", false);
        builder.AddAttribute(18, "ClickToSelect", false);
        builder.AddAttribute(19, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(20, "Height", 0);
        builder.AddAttribute(21, "style", "height: 100%;");
        builder.AddAttribute(22, "TableColumns", (RenderFragment<TakeoverMainDto>)RenderTakeoverColumns);
        builder.CloseComponent();
        if (ExtractTakeoverLoading)
        {
            builder.AddMarkupContent(23, ExtractLoadingOverlay);
        }
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "extract-picker-footer");
        builder.OpenElement(26, "span");
        builder.AddMarkupContent(27, "共 ");
        builder.OpenElement(28, "b");
        builder.AddContent(29, ExtractTakeoverList.Count);
        builder.CloseElement();
        builder.AddMarkupContent(30, " 条收货单");
        builder.CloseElement();
        builder.AddMarkupContent(31, "<span class=\"extract-picker-divider\">|</span>");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "amount-total");
        builder.AddMarkupContent(34, "合计金额 ");
        builder.OpenElement(35, "b");
        builder.AddMarkupContent(36, "¥");
        builder.AddContent(37, ExtractTakeoverList.Sum(t => t.TotalAmt).ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(38, "<span class=\"extract-picker-divider\">|</span>");
        builder.OpenElement(39, "span");
        builder.AddMarkupContent(40, "待入库 ");
        builder.OpenElement(41, "b");
        // The pending count counts rows whose BuyinOrderNo is null or empty, the same test the
        // status column uses for its pending tag.
        builder.AddContent(42, ExtractTakeoverList.Count(t => string.IsNullOrEmpty(t.BuyinOrderNo)));
        builder.CloseElement();
        builder.AddMarkupContent(43, " 条");
        builder.CloseElement();
        builder.CloseElement();
    }

    private RenderFragment RenderTakeoverColumns(TakeoverMainDto context) => builder =>
    {
        AddTableColumn<TakeoverMainDto, string>(builder, 0, "收货单号", 170, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-orderno-cell");
            b.AddContent(2, item.Row.OrderNo);
            b.CloseElement();
        });

        AddTableColumn<TakeoverMainDto, DateTime>(builder, 1, "收货日期", 105, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
            item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));

        AddTableColumn<TakeoverMainDto, string>(builder, 2, "供货商", null, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);

        AddTableColumn<TakeoverMainDto, string>(builder, 3, "收货员", 85, context.TakeoverName, value => context.TakeoverName = value, () => context.TakeoverName);

        AddTableColumn<TakeoverMainDto, string>(builder, 4, "采购员", 85, context.PurchaserName, value => context.PurchaserName = value, () => context.PurchaserName);

        AddTableColumn<TakeoverMainDto, string>(builder, 5, "关联采购单", 150, context.PurchaseOrderNo, value => context.PurchaseOrderNo = value, () => context.PurchaseOrderNo, item => b =>
        {
            // An empty linked purchase number shows a grey dash instead of the styled number.
            if (!string.IsNullOrEmpty(item.Row.PurchaseOrderNo))
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "extract-orderno-cell");
                b.AddContent(2, item.Row.PurchaseOrderNo);
                b.CloseElement();
                return;
            }
            b.AddMarkupContent(3, "<span style=\"color:#bfbfbf;\">—</span>");
        });

        AddTableColumn<TakeoverMainDto, decimal>(builder, 6, "总金额", 115, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt, item => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "extract-metric-amount");
            b.AddMarkupContent(2, "¥");
            b.AddContent(3, item.Row.TotalAmt.ToString("N2"));
            b.CloseElement();
        }, align: BootstrapBlazor.Components.Alignment.Right);

        AddTableColumn<TakeoverMainDto, string>(builder, 7, "入库状态", 90, context.BuyinOrderNo, value => context.BuyinOrderNo = value, () => context.BuyinOrderNo, item => b =>
        {
            // A row counts as stored when BuyinOrderNo has text, shown with a gold tag; otherwise
            // it gets a blue pending tag. The extract link renders in both states.
            var stored = !string.IsNullOrEmpty(item.Row.BuyinOrderNo);
            b.OpenComponent<AntDesign.Tag>(0);
            b.AddAttribute(1, "Color", stored ? "gold" : "blue");
            b.AddAttribute(2, "Style", "margin:0;");
            b.AddAttribute(3, "ChildContent", MarkupFragment(stored ? "已入库" : "待入库"));
            b.CloseComponent();
        }, align: BootstrapBlazor.Components.Alignment.Center);

        AddTableColumn<TakeoverMainDto, Guid>(builder, 8, "操作", 80, context.Id, value => context.Id = value, () => context.Id, item => b =>
        {
            b.OpenElement(0, "a");
            b.AddAttribute(1, "class", "btn-action-extract");
            b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExtractTakeoverClick(item.Row)));
            b.AddMarkupContent(3, "提取");
            b.CloseElement();
        }, isFixed: true, align: BootstrapBlazor.Components.Alignment.Center);
    };

    /// <summary>
    /// Header for an extract drawer, inside its own region. The icon is added with theme null, so
    /// no Theme attribute is set. Title and hint are interpolated into raw markup, so any HTML in
    /// them renders as HTML. The close button runs onClose.
    /// </summary>
    private void AddExtractHeader(RenderTreeBuilder builder, int sequence, string icon, string title, string hint, Action onClose)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "extract-picker-header");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "extract-picker-title");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "extract-picker-title-icon");
        AddIcon(builder, 6, icon, null);
        builder.CloseElement();
        builder.AddMarkupContent(7, $"<span class=\"extract-picker-title-text\">{title}</span>");
        builder.AddMarkupContent(8, $"<span class=\"extract-picker-title-hint\">{hint}</span>");
        builder.CloseElement();
        builder.OpenComponent<AntDesign.Button>(9);
        builder.AddAttribute(10, "Icon", "close");
        builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClose));
        builder.AddAttribute(12, "ChildContent", MarkupFragment("关闭"));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Filter row shared by both extract drawers. The caller passes each bound value with its
    /// setter, plus an expression for the keyword, so the helper holds no state. Enter in the
    /// keyword box and the search button both run onSearch. Only the search button shows loading,
    /// and reset runs onReset.
    /// </summary>
    private void AddExtractFilter(RenderTreeBuilder builder, int sequence, string keywordPlaceholder, string dateLabel,
        string keyword, Action<string> setKeyword, Expression<Func<string>> keywordExpression,
        DateTime? startTime, Action<DateTime?> setStartTime, DateTime? endTime, Action<DateTime?> setEndTime,
        Func<Task> onSearch, Func<Task> onReset, bool loading)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "extract-picker-filter");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "filter-item");
        builder.AddMarkupContent(4, "<label>单号：</label>");
        builder.OpenComponent<AntDesign.Input<string>>(5);
        builder.AddAttribute(6, "Placeholder", keywordPlaceholder);
        builder.AddAttribute(7, "Style", "width: 220px;");
        builder.AddAttribute(8, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, onSearch));
        builder.AddAttribute(9, "AllowClear", true);
        builder.AddAttribute(10, "Value", keyword);
        builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create(this, setKeyword));
        builder.AddAttribute(12, "ValueExpression", keywordExpression);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "filter-item");
        builder.AddMarkupContent(15, $"<label>{dateLabel}</label>");
        // These pickers pass no disabled value, so the Disabled attribute is omitted and the
        // filter dates stay editable even when the page is read-only.
        AddDatePicker(builder, 16, "width: 140px;", "yyyy-MM-dd", startTime, setStartTime, placeholder: "开始日期");
        builder.AddMarkupContent(17, "<span style=\"color:#bfbfbf;\">~</span>");
        AddDatePicker(builder, 18, "width: 140px;", "yyyy-MM-dd", endTime, setEndTime, placeholder: "结束日期");
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "filter-actions");
        builder.OpenComponent<AntDesign.Button>(21);
        builder.AddAttribute(22, "Type", "primary");
        builder.AddAttribute(23, "Icon", "search");
        builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onSearch));
        builder.AddAttribute(25, "Loading", loading);
        builder.AddAttribute(26, "ChildContent", MarkupFragment("搜索"));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(27);
        builder.AddAttribute(28, "Icon", "reload");
        builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onReset));
        builder.AddAttribute(30, "ChildContent", MarkupFragment("重置"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one BootstrapBlazor TableColumn. Field, FieldChanged and FieldExpression are always
    /// set, and the expression tells the table which property the column binds. Fixed, Width, Align
    /// and Template are added only when given, so omitted ones keep the column's defaults.
    /// </summary>
    private void AddTableColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<BootstrapBlazor.Components.TableColumnContext<TItem, TType>> template = null, bool isFixed = false, BootstrapBlazor.Components.Alignment? align = null)
    {
        // The region gives the column its own sequence scope, so the caller's index is the only
        // number it must keep unique and stable. Skipped optional attributes leave gaps but keep
        // the order.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        if (isFixed)
        {
            builder.AddAttribute(2, "Fixed", true);
        }
        if (width.HasValue)
        {
            builder.AddAttribute(3, "Width", width.Value);
        }
        if (align.HasValue)
        {
            builder.AddAttribute(4, "Align", align.Value);
        }
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic InputNumber wrapper. min and value share TValue, so callers pass 0 for int and
    /// decimal.Zero for decimal. ValueChanged writes back through setValue, and OnChange and
    /// Formatter are added only when supplied.
    /// </summary>
    private void AddInputNumber<TValue>(RenderTreeBuilder builder, int sequence, TValue min, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression,
        Action<TValue> onChange = null, Func<TValue, string> formatter = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.InputNumber<TValue>>(0);
        builder.AddAttribute(1, "Min", min);
        if (formatter != null)
        {
            builder.AddAttribute(2, "Formatter", formatter);
        }
        builder.AddAttribute(3, "Style", "width: 100%;");
        if (onChange != null)
        {
            builder.AddAttribute(4, "OnChange", EventCallback.Factory.Create(this, onChange));
        }
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Date picker over DateTime?, so it can show and write null. Disabled, Placeholder and
    /// ShowTime are emitted only when set; a null disabled leaves the picker's own default.
    /// </summary>
    private void AddDatePicker(RenderTreeBuilder builder, int sequence, string style, string format, DateTime? value, Action<DateTime?> setValue,
        bool? disabled = null, string placeholder = null, bool showTime = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<EditableDatePicker<DateTime?>>(0);
        builder.AddAttribute(1, "Style", style);
        if (showTime)
        {
            builder.AddAttribute(2, "ShowTime", true);
        }
        builder.AddAttribute(3, "Format", format);
        if (placeholder != null)
        {
            builder.AddAttribute(4, "Placeholder", placeholder);
        }
        if (disabled.HasValue)
        {
            builder.AddAttribute(5, "Disabled", disabled.Value);
        }
        builder.AddAttribute(6, "Value", value);
        builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// User selector bound through EditValue and EditValueChanged. It is disabled when IsReadonly
    /// and writes the chosen string through setValue.
    /// </summary>
    private void AddUserSelector(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<UserDropListSelector>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "Disabled", IsReadonly);
        builder.AddAttribute(3, "EditValue", value);
        builder.AddAttribute(4, "EditValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddTextInput(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Input<string>>(0);
        builder.AddAttribute(1, "Disabled", IsReadonly);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static, always disabled and without a change callback, so it only displays the value, or the
    /// placeholder when the value is empty.
    /// </summary>
    private static void AddReadonlyInput(RenderTreeBuilder builder, int sequence, string value, string placeholder)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Input<string>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "Placeholder", placeholder);
        builder.AddAttribute(3, "Disabled", true);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Radio group with the solid button style, disabled when IsReadonly. Each params string
    /// becomes one radio button whose value and caption are the same text.
    /// </summary>
    private void AddRadioGroup(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression, params string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.RadioGroup<string>>(0);
        builder.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(2, "Class", "audit-status-radio");
        builder.AddAttribute(3, "Disabled", IsReadonly);
        builder.AddAttribute(4, "Value", value);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(6, "ValueExpression", valueExpression);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var option in options)
            {
                b.OpenComponent<AntDesign.Radio<string>>(0);
                b.AddAttribute(1, "RadioButton", true);
                b.AddAttribute(2, "Value", option);
                b.AddAttribute(3, "ChildContent", MarkupFragment(option));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Form row with its class, an optional inline style, the label inserted as raw markup inside a
    /// label element, and then the content fragment.
    /// </summary>
    private static void AddFormRow(RenderTreeBuilder builder, int sequence, string labelMarkup, RenderFragment content, string style = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "promo-v2-form-row");
        if (style != null)
        {
            builder.AddAttribute(2, "style", style);
        }
        builder.AddMarkupContent(3, $"<label>{labelMarkup}</label>");
        builder.AddContent(4, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Summary meta row. The label is raw markup, and the value is encoded text in a span whose
    /// class is valueClass, which defaults to "value".
    /// </summary>
    private static void AddMetaRow(RenderTreeBuilder builder, int sequence, string label, string value, string valueClass = "value")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "osc-row");
        builder.AddMarkupContent(2, $"<span class=\"label\">{label}</span>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", valueClass);
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps content in a SpaceItem inside a region, so callers can number their items 0, 1, 2, 3
    /// without clashing with the item's inner frames.
    /// </summary>
    private static void AddSpaceItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.SpaceItem>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// One select option inside a region, with a string value and a string label.
    /// </summary>
    private static void AddSelectOption(RenderTreeBuilder builder, int sequence, string value, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.SelectOption<string, string>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "Label", label);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Icon with the outline theme by default; passing null for theme omits the Theme attribute
    /// entirely.
    /// </summary>
    private static void AddIcon(RenderTreeBuilder builder, int sequence, string type, string theme = "outline")
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Icon>(0);
        builder.AddAttribute(1, "Type", type);
        if (theme != null)
        {
            builder.AddAttribute(2, "Theme", theme);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Button content made of an icon followed by a text span. The text goes in as raw markup.
    /// </summary>
    private static RenderFragment IconText(string icon, string text) => builder =>
    {
        AddIcon(builder, 0, icon);
        builder.AddMarkupContent(1, $"<span>{text}</span>");
    };

    /// <summary>
    /// Fragment that emits the given string as raw markup at sequence 0. It is used for captions
    /// and fixed markup snippets.
    /// </summary>
    private static RenderFragment MarkupFragment(string markup) => builder => builder.AddMarkupContent(0, markup);
}
