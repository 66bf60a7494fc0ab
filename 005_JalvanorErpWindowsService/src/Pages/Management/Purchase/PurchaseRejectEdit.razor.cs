/*
 * Provides a create/edit page for a purchase rejection order, made of one header record (OrdMain)
 * and its goods lines (OrdList), with the whole UI built in code through RenderTreeBuilder calls.
 * On initialisation it reads a `readonly` query flag, then either loads the existing order and its
 * lines through TradeRejectDal or creates a blank header stamped with the current time. Inputs
 * write straight into OrdMain and the row objects. Goods are added through a drawer and kept
 * unique by good code via AddedGoodCodes, and quantity or price edits recompute line and header
 * totals. Save validates, assigns an order number when missing, stamps every line with header data
 * and persists both parts. Save-and-audit adds a confirmation dialog and then an audit call.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// Two routes share the page: without an OrderNo segment it opens in create mode, and with one it
/// opens the existing order in edit mode.
/// </summary>
[Route("/management/purchase-reject/edit")]
[Route("/management/purchase-reject/edit/{OrderNo}")]
public class PurchaseRejectEdit : ComponentBase
{
    /// <summary>
    /// Bound from the route segment; IsEdit and both DAL lookups in LoadOrder depend on it.
    /// </summary>
    [Parameter] public string? OrderNo { get; set; }

    /// <summary>
    /// An empty string counts as create mode, the same as a missing segment.
    /// </summary>
    private bool IsEdit => !string.IsNullOrEmpty(OrderNo);
    /// <summary>
    /// Only ParseQueryParams sets this, and only to true. When set, the editors render as disabled
    /// or plain text, and the add button, delete column and save/audit buttons are replaced by a
    /// single close button.
    /// </summary>
    private bool IsReadonly;
    /// <summary>
    /// True while a save or save-and-audit is running. Every action button binds it to Loading.
    /// Both handlers reset it in their finally block, so it is cleared on validation early returns
    /// and on exceptions as well.
    /// </summary>
    private bool Saving;

    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private Jalvanor.Erp.Dals.TradeRejectDal TradeRejectDal { get; set; } = null!;
    [Inject] private AntDesign.ModalService ModalService { get; set; } = null!;
    [Inject] private AppMessageService MessageService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Starts as a blank instance so the first render, which can happen before OnInitializedAsync
    /// finishes awaiting, never dereferences null. BindingDataSource or LoadOrder replaces it.
    /// </summary>
    private RejectMainDto OrdMain = new RejectMainDto();
    /// <summary>
    /// The same list instance is handed to the table as Items, so adding or removing rows here and
    /// then calling StateHasChanged is enough to refresh the grid.
    /// </summary>
    private List<RejectListDto> OrdList = new();
    /// <summary>
    /// Holds the good codes currently present in OrdList. It is passed to the goods drawer and
    /// checked in OnRejectGoodsAdded to refuse duplicates. It is kept in step on add and remove and
    /// rebuilt from the loaded lines in LoadOrder.
    /// </summary>
    private HashSet<string> AddedGoodCodes = new();
    private DateTime? vBuyinTime;

    /// <summary>
    /// Recomputed on every read from the lines' stored TotalAmt. For example, lines of 3 × 2.50 =
    /// 7.50 and 1 × 4.00 = 4.00 give 11.50, and an empty list gives 0.
    /// </summary>
    private decimal TotalAmount => OrdList.Sum(d => d.TotalAmt);

    /// <summary>
    /// Builds a new list on each render. It holds the number of lines and the sum of
    /// UnQualifiedQuantity over all lines; for example, lines with 5 and 2 give "2" and "7".
    /// </summary>
    private List<OrderSummaryCard.KpiItem> SummaryKpis => new()
    {
        new() { Label = "商品种类", Value = OrdList.Count.ToString() },
        new() { Label = "不合格总量", Value = OrdList.Sum(d => d.UnQualifiedQuantity).ToString() }
    };

    /// <summary>
    /// Filled by component reference capture during render, so it stays null until the first render
    /// completes. The handlers that use it check for null first.
    /// </summary>
    private AuditConfirmModal? UcAuditConfirmModal;
    private GoodsDrawerSelect? UcGoodsDrawerSelect;

    /// <summary>
    /// Shared inline style that lays out two form fields side by side in equal-width columns with a
    /// 12px gap.
    /// </summary>
    private const string GridRowStyle = "display:grid; grid-template-columns: 1fr 1fr; gap:12px;";

    /// <summary>
    /// The root layout receives three fragments: title, main body and right panel. The audit dialog
    /// and the goods drawer are rendered as siblings after it. The integer passed to each builder
    /// call is the Blazor sequence number used to diff renders; each one must stay unique and tied
    /// to the same position in the code, so moving a call means keeping its number with it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditPageLayoutMainBodyAndRightPanel>(0);
        builder.AddAttribute(1, "Title", (RenderFragment)RenderTitle);
        builder.AddAttribute(82, "MainBody", (RenderFragment)RenderMainBody);
        builder.AddAttribute(387, "RightPanel", (RenderFragment)RenderRightPanel);
        builder.CloseComponent();
        builder.AddMarkupContent(418, "\r\n\r\n");
        builder.OpenComponent<AuditConfirmModal>(419);
        // Captures the dialog instance so OnSaveAndAuditClick can call ShowAsync on it.
        builder.AddComponentReferenceCapture(420, r => UcAuditConfirmModal = (AuditConfirmModal)r);
        builder.CloseComponent();
        builder.AddMarkupContent(421, "\r\n\r\n");
        builder.OpenComponent<GoodsDrawerSelect>(422);
        // Passes the current set each render, so the drawer also receives the new instance that
        // LoadOrder assigns.
        builder.AddAttribute(423, "AddedGoodCodes", AddedGoodCodes);
        // An EventCallback created with `this` as receiver, so the page re-renders after
        // OnRejectGoodsAdded runs, in addition to the explicit StateHasChanged inside it.
        builder.AddAttribute(424, "OnGoodsAdded", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnRejectGoodsAdded));
        builder.AddComponentReferenceCapture(425, r => UcGoodsDrawerSelect = (GoodsDrawerSelect)r);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the back button, a heading whose text depends on IsEdit, and, in edit mode only, a
    /// status tag. StatusTagHelper maps the order's AuditStatus to the tag's colour and text. The
    /// action buttons come from RenderTitleActions.
    /// </summary>
    private void RenderTitle(RenderTreeBuilder b)
    {
        b.OpenElement(2, "div");
        b.AddAttribute(3, "style", "display: flex; align-items: center; gap: 12px;");
        b.OpenComponent<AntDesign.Button>(4);
        b.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
        b.AddAttribute(6, "Type", "text");
        b.AddAttribute(7, "Size", "large");
        b.AddAttribute(8, "ChildContent", (RenderFragment)(c =>
            c.AddMarkupContent(9, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
        b.CloseComponent();
        b.AddMarkupContent(10, "\r\n");
        b.OpenElement(11, "h2");
        b.AddAttribute(12, "class", "page-title-edit");
        b.AddContent(13, IsEdit ? "编辑采购拒收单" : "新增采购拒收单");
        b.CloseElement();
        if (IsEdit && OrdMain is not null)
        {
            b.OpenComponent<AntDesign.Tag>(14);
            b.AddAttribute(15, "Color", StatusTagHelper.AuditStatusColor(OrdMain.AuditStatus));
            b.AddAttribute(16, "Style", "margin:0;");
            b.AddAttribute(17, "ChildContent", (RenderFragment)(c => c.AddContent(18, StatusTagHelper.AuditStatusText(OrdMain.AuditStatus))));
            b.CloseComponent();
        }
        b.CloseElement();
        b.AddMarkupContent(19, "\r\n");
        b.OpenComponent<AntDesign.Space>(20);
        // AntDesign Space takes its Size as a OneOf, so the plain string has to be converted
        // explicitly before it is passed as an attribute.
        b.AddAttribute(21, "Size", (OneOf.OneOf<string, (string, string)>)"12");
        b.AddAttribute(22, "ChildContent", (RenderFragment)RenderTitleActions);
        b.CloseComponent();
    }

    /// <summary>
    /// In readonly mode only a close button is rendered, followed by an early return. Otherwise it
    /// renders cancel and a save button wrapped in PermView with action "Add|Edit". Approve and
    /// reject buttons wrapped in PermView "Audit" are added only while the order is Pending.
    /// </summary>
    private void RenderTitleActions(RenderTreeBuilder b)
    {
        if (IsReadonly)
        {
            b.OpenComponent<AntDesign.SpaceItem>(76);
            b.AddAttribute(77, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<AntDesign.Button>(78);
                c.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                c.AddAttribute(80, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(81, "关闭")));
                c.CloseComponent();
            }));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<AntDesign.SpaceItem>(23);
        b.AddAttribute(24, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<AntDesign.Button>(25);
            c.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            c.AddAttribute(27, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(28, "取消")));
            c.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(29, "\r\n");
        b.OpenComponent<AntDesign.SpaceItem>(30);
        b.AddAttribute(31, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<PermView>(32);
            c.AddAttribute(33, "Action", "Add|Edit");
            c.AddAttribute(34, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(35);
                p.AddAttribute(36, "Type", "primary");
                p.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                // All three action buttons share the single Saving flag, so starting either
                // handler shows every button as loading.
                p.AddAttribute(38, "Loading", Saving);
                p.AddAttribute(39, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<AntDesign.Icon>(40);
                    t.AddAttribute(41, "Type", "save");
                    t.AddAttribute(42, "Theme", "outline");
                    t.CloseComponent();
                    t.AddMarkupContent(43, "\r\n");
                    t.AddMarkupContent(44, "<span>保存</span>");
                }));
                p.CloseComponent();
            }));
            c.CloseComponent();
        }));
        b.CloseComponent();

        // Orders in any status other than Pending stop here and offer only cancel and save.
        if (OrdMain.AuditStatus != AuditStatus.Pending) return;

        b.OpenComponent<AntDesign.SpaceItem>(45);
        b.AddAttribute(46, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<PermView>(47);
            c.AddAttribute(48, "Action", "Audit");
            c.AddAttribute(49, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(50);
                p.AddAttribute(51, "Style", "background:#52c41a; border-color:#52c41a; color:#fff;");
                // Approve and reject share OnSaveAndAuditClick; the lambda passes the target
                // status that will be sent to AuditReject.
                p.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveAndAuditClick(AuditStatus.Approved)));
                p.AddAttribute(53, "Loading", Saving);
                p.AddAttribute(54, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<AntDesign.Icon>(55);
                    t.AddAttribute(56, "Type", "check");
                    t.AddAttribute(57, "Theme", "outline");
                    t.CloseComponent();
                    t.AddMarkupContent(58, "\r\n");
                    t.AddMarkupContent(59, "<span>审核通过</span>");
                }));
                p.CloseComponent();
            }));
            c.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(60, "\r\n");
        b.OpenComponent<AntDesign.SpaceItem>(61);
        b.AddAttribute(62, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<PermView>(63);
            c.AddAttribute(64, "Action", "Audit");
            c.AddAttribute(65, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(66);
                p.AddAttribute(67, "Danger", true);
                p.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveAndAuditClick(AuditStatus.Rejected)));
                p.AddAttribute(69, "Loading", Saving);
                p.AddAttribute(70, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<AntDesign.Icon>(71);
                    t.AddAttribute(72, "Type", "close");
                    t.AddAttribute(73, "Theme", "outline");
                    t.CloseComponent();
                    t.AddMarkupContent(74, "\r\n");
                    t.AddMarkupContent(75, "<span>审核拒绝</span>");
                }));
                p.CloseComponent();
            }));
            c.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Renders two cards. The first holds the header fields, bound directly to OrdMain. The second
    /// holds the goods table over OrdList, with an add button when editable. Every editor's
    /// Disabled is tied to IsReadonly.
    /// </summary>
    private void RenderMainBody(RenderTreeBuilder b)
    {
        b.OpenElement(83, "div");
        b.AddAttribute(84, "class", "promo-v2-card");
        b.OpenElement(85, "div");
        b.AddAttribute(86, "class", "promo-v2-card-header");
        b.OpenComponent<AntDesign.Icon>(87);
        b.AddAttribute(88, "Type", "profile");
        b.AddAttribute(89, "Theme", "outline");
        b.CloseComponent();
        b.AddMarkupContent(90, "\r\n");
        b.AddMarkupContent(91, "<span>拒收信息</span>\r\n");
        b.OpenElement(92, "div");
        b.AddAttribute(93, "style", "display:flex; align-items:center; gap:4px; margin-left:12px;");
        b.OpenComponent<AntDesign.Tag>(94);
        b.AddAttribute(95, "Color", "red");
        b.AddAttribute(96, "Style", "margin:0;");
        b.AddAttribute(97, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(98, "采购拒收")));
        b.CloseComponent();
        // The order number tag appears only once OrdMain has a number: on load in edit mode, or
        // after a save has generated one.
        if (!string.IsNullOrEmpty(OrdMain?.OrderNo))
        {
            b.OpenComponent<AntDesign.Tag>(99);
            b.AddAttribute(100, "Style", "margin:0;");
            b.AddAttribute(101, "ChildContent", (RenderFragment)(c => c.AddContent(102, OrdMain.OrderNo)));
            b.CloseComponent();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(103, "\r\n");
        b.OpenElement(104, "div");
        b.AddAttribute(105, "class", "promo-v2-card-body");

        b.OpenElement(106, "div");
        b.AddAttribute(107, "style", GridRowStyle);
        b.OpenElement(108, "div");
        b.AddAttribute(109, "class", "promo-v2-form-row");
        b.AddMarkupContent(110, "<label>出库时间</label>\r\n");
        // Uses the non-nullable picker because OrderTime is a DateTime; BindingDataSource seeds it
        // with the current time for new orders.
        b.OpenComponent<EditableDatePicker<DateTime>>(111);
        b.AddAttribute(112, "Style", "width: 100%;");
        b.AddAttribute(113, "Format", "yyyy-MM-dd HH:mm:ss");
        b.AddAttribute(114, "Disabled", IsReadonly);
        b.AddAttribute(115, "Value", OrdMain.OrderTime);
        // Value and ValueChanged write directly into OrdMain without a working copy, so leaving
        // through cancel simply drops the edited in-memory object.
        b.AddAttribute(116, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => OrdMain.OrderTime = v));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(117, "\r\n");
        b.OpenElement(118, "div");
        b.AddAttribute(119, "class", "promo-v2-form-row");
        b.AddMarkupContent(120, "<label>收货单号</label>\r\n");
        b.OpenComponent<AntDesign.Input<string>>(121);
        b.AddAttribute(122, "Placeholder", "关联的收货单号");
        b.AddAttribute(123, "Disabled", IsReadonly);
        b.AddAttribute(124, "Value", OrdMain.TakeoverOrderNo);
        b.AddAttribute(125, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.TakeoverOrderNo = v));
        // Supplies the expression that identifies the bound property, as Blazor input components
        // expect alongside Value and ValueChanged.
        b.AddAttribute(126, "ValueExpression", (Expression<Func<string>>)(() => OrdMain.TakeoverOrderNo));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(127, "\r\n");

        b.OpenElement(128, "div");
        b.AddAttribute(129, "style", GridRowStyle);
        b.OpenElement(130, "div");
        b.AddAttribute(131, "class", "promo-v2-form-row");
        b.AddMarkupContent(132, "<label>操作员</label>\r\n");
        // UserDropListSelector binds through EditValue/EditValueChanged rather than
        // Value/ValueChanged, storing a user id string on OrdMain.
        b.OpenComponent<UserDropListSelector>(133);
        b.AddAttribute(134, "Placeholder", "选择操作员");
        b.AddAttribute(135, "Disabled", IsReadonly);
        b.AddAttribute(136, "EditValue", OrdMain.HandlerId);
        b.AddAttribute(137, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.HandlerId = v));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(138, "\r\n");
        b.OpenElement(139, "div");
        b.AddAttribute(140, "class", "promo-v2-form-row");
        b.AddMarkupContent(141, "<label>入库时间</label>\r\n");
        b.OpenComponent<EditableDatePicker<DateTime?>>(142);
        b.AddAttribute(143, "Style", "width: 100%;");
        b.AddAttribute(144, "Format", "yyyy-MM-dd HH:mm:ss");
        b.AddAttribute(145, "Disabled", IsReadonly);
        b.AddAttribute(146, "Value", vBuyinTime);
        b.AddAttribute(147, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vBuyinTime = v));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(148, "\r\n");

        b.OpenElement(149, "div");
        b.AddAttribute(150, "style", GridRowStyle);
        b.OpenElement(151, "div");
        b.AddAttribute(152, "class", "promo-v2-form-row");
        b.AddMarkupContent(153, "<label>原供货商</label>\r\n");
        b.OpenComponent<SupplierSelect>(154);
        b.AddAttribute(155, "Title", "选择供货商");
        b.AddAttribute(156, "AllowClear", true);
        b.AddAttribute(157, "Disabled", IsReadonly);
        // Only SupplierId is bound here. The save validation accepts the header when either
        // SupplierId or SupplierName is non-blank.
        b.AddAttribute(158, "Value", OrdMain.SupplierId);
        b.AddAttribute(159, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.SupplierId = v));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(160, "\r\n");
        b.OpenElement(161, "div");
        b.AddAttribute(162, "class", "promo-v2-form-row");
        b.AddMarkupContent(163, "<label>原采购员</label>\r\n");
        b.OpenComponent<UserDropListSelector>(164);
        b.AddAttribute(165, "Placeholder", "选择采购员");
        b.AddAttribute(166, "Disabled", IsReadonly);
        b.AddAttribute(167, "EditValue", OrdMain.PurchaserId);
        b.AddAttribute(168, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.PurchaserId = v));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(169, "\r\n");

        b.OpenElement(170, "div");
        b.AddAttribute(171, "style", GridRowStyle);
        b.OpenElement(172, "div");
        b.AddAttribute(173, "class", "promo-v2-form-row");
        b.AddMarkupContent(174, "<label>原收货员</label>\r\n");
        b.OpenComponent<UserDropListSelector>(175);
        b.AddAttribute(176, "Placeholder", "选择收货员");
        b.AddAttribute(177, "Disabled", IsReadonly);
        b.AddAttribute(178, "EditValue", OrdMain.TakeoverId);
        b.AddAttribute(179, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.TakeoverId = v));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(180, "\r\n");
        b.OpenElement(181, "div");
        b.AddAttribute(182, "class", "promo-v2-form-row");
        b.AddMarkupContent(183, "<label>原库管员(复核员)</label>\r\n");
        b.OpenComponent<UserDropListSelector>(184);
        b.AddAttribute(185, "Placeholder", "选择库管员");
        b.AddAttribute(186, "Disabled", IsReadonly);
        b.AddAttribute(187, "EditValue", OrdMain.RePsnId);
        b.AddAttribute(188, "EditValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.RePsnId = v));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(189, "\r\n");

        b.OpenElement(190, "div");
        b.AddAttribute(191, "class", "promo-v2-form-row");
        b.AddMarkupContent(192, "<label>备注</label>\r\n");
        b.OpenComponent<AntDesign.TextArea>(193);
        b.AddAttribute(194, "Placeholder", "请输入备注信息...");
        b.AddAttribute(195, "Disabled", IsReadonly);
        // TextArea takes Rows as an unsigned integer, hence the `u` suffix. Remarks are capped at
        // 500 characters by the input.
        b.AddAttribute(196, "Rows", 1u);
        b.AddAttribute(197, "MaxLength", 500);
        b.AddAttribute(198, "Value", OrdMain.Remark);
        b.AddAttribute(199, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OrdMain.Remark = v));
        b.AddAttribute(200, "ValueExpression", (Expression<Func<string>>)(() => OrdMain.Remark));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(201, "\r\n\r\n");

        b.OpenElement(202, "div");
        b.AddAttribute(203, "class", "promo-v2-card");
        b.OpenElement(204, "div");
        b.AddAttribute(205, "class", "promo-v2-card-header");
        b.AddAttribute(206, "style", "justify-content:space-between;");
        b.OpenElement(207, "div");
        b.AddAttribute(208, "style", "display:flex; align-items:center; gap:6px;");
        b.OpenComponent<AntDesign.Icon>(209);
        b.AddAttribute(210, "Type", "unordered-list");
        b.AddAttribute(211, "Theme", "outline");
        b.CloseComponent();
        b.AddMarkupContent(212, "\r\n");
        b.AddMarkupContent(213, "<span>拒收商品</span>");
        b.CloseElement();
        // The add button is omitted entirely in readonly mode, so no new goods can reach
        // OnRejectGoodsAdded.
        if (!IsReadonly)
        {
            b.OpenComponent<AntDesign.Button>(214);
            b.AddAttribute(215, "Type", "primary");
            b.AddAttribute(216, "Size", "small");
            b.AddAttribute(217, "Icon", "plus");
            b.AddAttribute(218, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddDetailClick));
            b.AddAttribute(219, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(220, "添加商品")));
            b.CloseComponent();
        }
        b.CloseElement();
        b.AddMarkupContent(221, "\r\n");
        b.OpenElement(222, "div");
        b.AddAttribute(223, "class", "promo-v2-card-body");
        b.AddAttribute(224, "style", "padding:0;");
        b.OpenComponent<BootstrapBlazor.Components.Table<RejectListDto>>(225);
        // The list itself is passed as Items; rows are edited in place by the column templates
        // rather than through table edit dialogs.
        b.AddAttribute(226, "Items", (IEnumerable<RejectListDto>)OrdList);
        b.AddAttribute(227, "IsSort", "false");
        b.AddAttribute(228, "IsBordered", true);
        b.AddAttribute(229, "ShowEmpty", true);
        b.AddAttribute(230, "EmptyText", "暂无拒收商品，请点击右上角添加商品按钮");
        b.AddAttribute(231, "IsMultipleSelect", false);
        b.AddAttribute(232, "ShowToolbar", false);
        b.AddAttribute(233, "ShowSearch", false);
        b.AddAttribute(234, "ShowExtendButtons", false);
        b.AddAttribute(235, "ShowDefaultButtons", false);
        b.AddAttribute(236, "IsPagination", false);
        b.AddAttribute(237, "ClickToSelect", true);
        // Each row is passed as context to RenderDetailColumns, which binds every column's Field
        // metadata to that row.
        b.AddAttribute(238, "TableColumns", (RenderFragment<RejectListDto>)(context => c => RenderDetailColumns(c, context)));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Every column declares Field, FieldChanged and FieldExpression against the row for
    /// BootstrapBlazor's column metadata, and a Template that renders the cell from item.Row. In
    /// readonly mode the templates show plain text and the action column is left out. Quantity and
    /// price editors call CalcDetailAmount so the line total stays derived.
    /// </summary>
    private void RenderDetailColumns(RenderTreeBuilder b, RejectListDto context)
    {
        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, string>>(239);
        b.AddAttribute(240, "Text", "商品信息");
        b.AddAttribute(241, "Field", context.GoodCode);
        b.AddAttribute(242, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.GoodCode = v));
        b.AddAttribute(243, "FieldExpression", (Expression<Func<string>>)(() => context.GoodCode));
        b.AddAttribute(244, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, string>>)(item => t =>
        {
            t.OpenElement(245, "div");
            t.AddAttribute(246, "class", "promo-v2-goods-cell");
            t.AddAttribute(247, "style", "max-width:200px; overflow:hidden;");
            t.OpenElement(248, "div");
            t.AddAttribute(249, "class", "promo-v2-goods-avatar");
            t.OpenComponent<AntDesign.Icon>(250);
            t.AddAttribute(251, "Type", "medicine-box");
            t.AddAttribute(252, "Theme", "outline");
            t.CloseComponent();
            t.CloseElement();
            t.AddMarkupContent(253, "\r\n");
            t.OpenElement(254, "div");
            t.AddAttribute(255, "class", "promo-v2-goods-info");
            t.OpenElement(256, "span");
            t.AddAttribute(257, "class", "promo-v2-goods-name");
            // Falls back to the good code when the name is null, so rows always show some
            // identifier.
            t.AddContent(258, item.Row.GoodName ?? item.Row.GoodCode);
            t.CloseElement();
            t.AddMarkupContent(259, "\r\n");
            t.OpenElement(260, "span");
            t.AddAttribute(261, "class", "promo-v2-goods-spec");
            t.AddContent(262, item.Row.Spec);
            t.AddMarkupContent(263, " · ");
            t.AddContent(264, item.Row.Factory);
            t.CloseElement();
            t.CloseElement();
            t.CloseElement();
        }));
        b.CloseComponent();
        b.AddMarkupContent(265, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, string>>(266);
        b.AddAttribute(267, "Text", "批号");
        b.AddAttribute(268, "Width", (int?)110);
        b.AddAttribute(269, "Field", context.BatchNo);
        b.AddAttribute(270, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.BatchNo = v));
        b.AddAttribute(271, "FieldExpression", (Expression<Func<string>>)(() => context.BatchNo));
        b.AddAttribute(272, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, string>>)(item => t =>
        {
            // In readonly mode the cell shows the stored text instead of an input.
            if (IsReadonly)
            {
                t.AddContent(279, item.Row.BatchNo);
                return;
            }
            t.OpenComponent<AntDesign.Input<string>>(273);
            t.AddAttribute(274, "Placeholder", "批号");
            t.AddAttribute(275, "Style", "width: 100px");
            t.AddAttribute(276, "Value", item.Row.BatchNo);
            t.AddAttribute(277, "ValueChanged", EventCallback.Factory.Create<string>(this, v => item.Row.BatchNo = v));
            t.AddAttribute(278, "ValueExpression", (Expression<Func<string>>)(() => item.Row.BatchNo));
            t.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(280, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, DateTime>>(281);
        b.AddAttribute(282, "Text", "生产日期");
        b.AddAttribute(283, "Width", (int?)160);
        b.AddAttribute(284, "Field", context.MftDate);
        b.AddAttribute(285, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, v => context.MftDate = v));
        b.AddAttribute(286, "FieldExpression", (Expression<Func<DateTime>>)(() => context.MftDate));
        b.AddAttribute(287, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, DateTime>>)(item => t =>
        {
            if (IsReadonly)
            {
                // Shown as a date only; a row whose MftDate was never set would display the
                // DateTime default value.
                t.AddContent(293, item.Row.MftDate.ToString("yyyy-MM-dd"));
                return;
            }
            t.OpenComponent<EditableDatePicker<DateTime>>(288);
            t.AddAttribute(289, "Style", "width:145px;");
            t.AddAttribute(290, "Format", "yyyy-MM-dd");
            t.AddAttribute(291, "Value", item.Row.MftDate);
            t.AddAttribute(292, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => item.Row.MftDate = v));
            t.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(294, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, DateTime>>(295);
        b.AddAttribute(296, "Text", "有效期");
        b.AddAttribute(297, "Width", (int?)160);
        b.AddAttribute(298, "Field", context.UsefulDate);
        b.AddAttribute(299, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, v => context.UsefulDate = v));
        b.AddAttribute(300, "FieldExpression", (Expression<Func<DateTime>>)(() => context.UsefulDate));
        b.AddAttribute(301, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, DateTime>>)(item => t =>
        {
            if (IsReadonly)
            {
                t.AddContent(307, item.Row.UsefulDate.ToString("yyyy-MM-dd"));
                return;
            }
            t.OpenComponent<EditableDatePicker<DateTime>>(302);
            t.AddAttribute(303, "Style", "width:145px;");
            t.AddAttribute(304, "Format", "yyyy-MM-dd");
            t.AddAttribute(305, "Value", item.Row.UsefulDate);
            t.AddAttribute(306, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => item.Row.UsefulDate = v));
            t.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(308, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, int>>(309);
        b.AddAttribute(310, "Text", "不合格数量");
        b.AddAttribute(311, "Width", (int?)100);
        b.AddAttribute(312, "Field", context.UnQualifiedQuantity);
        b.AddAttribute(313, "FieldChanged", EventCallback.Factory.Create<int>(this, v => context.UnQualifiedQuantity = v));
        b.AddAttribute(314, "FieldExpression", (Expression<Func<int>>)(() => context.UnQualifiedQuantity));
        b.AddAttribute(315, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, int>>)(item => t =>
        {
            if (IsReadonly)
            {
                t.AddContent(323, item.Row.UnQualifiedQuantity);
                return;
            }
            // Min 0 stops negative entry, but zero is still allowed here; OnSaveClick and
            // OnSaveAndAuditClick reject any line whose quantity is not above 0.
            t.OpenComponent<AntDesign.InputNumber<int>>(316);
            t.AddAttribute(317, "Min", 0);
            t.AddAttribute(318, "Style", "width: 80px;");
            // Recomputes this line's TotalAmt and the header total from the row's stored quantity
            // and price, then re-renders so the summary card follows.
            t.AddAttribute(319, "OnChange", EventCallback.Factory.Create<int>(this, _ => CalcDetailAmount(item.Row)));
            t.AddAttribute(320, "Value", item.Row.UnQualifiedQuantity);
            t.AddAttribute(321, "ValueChanged", EventCallback.Factory.Create<int>(this, v => item.Row.UnQualifiedQuantity = v));
            t.AddAttribute(322, "ValueExpression", (Expression<Func<int>>)(() => item.Row.UnQualifiedQuantity));
            t.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(324, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, decimal>>(325);
        b.AddAttribute(326, "Text", "单价");
        b.AddAttribute(327, "Width", (int?)100);
        b.AddAttribute(328, "Field", context.Price);
        b.AddAttribute(329, "FieldChanged", EventCallback.Factory.Create<decimal>(this, v => context.Price = v));
        b.AddAttribute(330, "FieldExpression", (Expression<Func<decimal>>)(() => context.Price));
        b.AddAttribute(331, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, decimal>>)(item => t =>
        {
            if (IsReadonly)
            {
                t.OpenElement(340, "span");
                t.AddContent(341, "¥");
                t.AddContent(342, item.Row.Price.ToString("F2"));
                t.CloseElement();
                return;
            }
            t.OpenComponent<AntDesign.InputNumber<decimal>>(332);
            // Prices cannot go below zero and step in cents. A change also goes through
            // CalcDetailAmount, so 4 units at 1.25 give a line total of 5.00.
            t.AddAttribute(333, "Min", 0m);
            t.AddAttribute(334, "Step", 0.01m);
            t.AddAttribute(335, "Style", "width: 90px;");
            t.AddAttribute(336, "OnChange", EventCallback.Factory.Create<decimal>(this, _ => CalcDetailAmount(item.Row)));
            t.AddAttribute(337, "Value", item.Row.Price);
            t.AddAttribute(338, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => item.Row.Price = v));
            t.AddAttribute(339, "ValueExpression", (Expression<Func<decimal>>)(() => item.Row.Price));
            t.CloseComponent();
        }));
        b.CloseComponent();
        b.AddMarkupContent(343, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, decimal>>(344);
        b.AddAttribute(345, "Text", "合计金额");
        b.AddAttribute(346, "Width", (int?)110);
        b.AddAttribute(347, "Field", context.TotalAmt);
        b.AddAttribute(348, "FieldChanged", EventCallback.Factory.Create<decimal>(this, v => context.TotalAmt = v));
        b.AddAttribute(349, "FieldExpression", (Expression<Func<decimal>>)(() => context.TotalAmt));
        // The total column is display-only in every mode, because the value is derived by
        // CalcDetailAmount; formatting with F2 turns 12.5 into ¥12.50.
        b.AddAttribute(350, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, decimal>>)(item => t =>
        {
            t.OpenElement(351, "span");
            t.AddAttribute(352, "style", "color: #cf1322; font-weight: 600; display:block; text-align:right; width:100%;");
            t.AddContent(353, "¥");
            t.AddContent(354, item.Row.TotalAmt.ToString("F2"));
            t.CloseElement();
        }));
        b.CloseComponent();
        b.AddMarkupContent(355, "\r\n");

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, string>>(356);
        b.AddAttribute(357, "Text", "不合格原因");
        b.AddAttribute(358, "Width", (int?)160);
        b.AddAttribute(359, "Field", context.UnqlfRsn);
        b.AddAttribute(360, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.UnqlfRsn = v));
        b.AddAttribute(361, "FieldExpression", (Expression<Func<string>>)(() => context.UnqlfRsn));
        b.AddAttribute(362, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, string>>)(item => t =>
        {
            if (IsReadonly)
            {
                t.AddContent(369, item.Row.UnqlfRsn);
                return;
            }
            t.OpenComponent<AntDesign.Input<string>>(363);
            t.AddAttribute(364, "Placeholder", "不合格原因");
            t.AddAttribute(365, "Style", "width:145px;");
            t.AddAttribute(366, "Value", item.Row.UnqlfRsn);
            t.AddAttribute(367, "ValueChanged", EventCallback.Factory.Create<string>(this, v => item.Row.UnqlfRsn = v));
            t.AddAttribute(368, "ValueExpression", (Expression<Func<string>>)(() => item.Row.UnqlfRsn));
            t.CloseComponent();
        }));
        b.CloseComponent();

        // The delete column exists only when editing is allowed.
        if (IsReadonly) return;

        b.OpenComponent<BootstrapBlazor.Components.TableColumn<RejectListDto, Guid>>(370);
        b.AddAttribute(371, "Text", "操作");
        b.AddAttribute(372, "Width", (int?)70);
        // Pinned so the delete button stays visible when the table scrolls horizontally.
        b.AddAttribute(373, "Fixed", true);
        b.AddAttribute(374, "Field", context.Id);
        b.AddAttribute(375, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
        b.AddAttribute(376, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        b.AddAttribute(377, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<RejectListDto, Guid>>)(item => t =>
        {
            t.OpenElement(378, "div");
            t.AddAttribute(379, "class", "action-btns");
            t.OpenElement(380, "a");
            t.AddAttribute(381, "class", "btn-action-delete");
            t.AddAttribute(382, "style", "display:flex; align-items:center; justify-content:center; font-size:20px;");
            // Passes the row object itself, and OnRemoveDetailClick removes it from OrdList by
            // reference.
            t.AddAttribute(383, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveDetailClick(item.Row)));
            t.OpenComponent<AntDesign.Icon>(384);
            t.AddAttribute(385, "Type", "delete");
            t.AddAttribute(386, "Theme", "outline");
            t.CloseComponent();
            t.CloseElement();
            t.CloseElement();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Feeds the summary card with the live TotalAmount and KPI list, plus the meta rows fragment;
    /// all three are recalculated on every render.
    /// </summary>
    private void RenderRightPanel(RenderTreeBuilder b)
    {
        b.OpenComponent<OrderSummaryCard>(388);
        b.AddAttribute(389, "Title", "拒收信息汇总");
        b.AddAttribute(390, "Amount", TotalAmount);
        b.AddAttribute(391, "Kpis", SummaryKpis);
        b.AddAttribute(392, "MetaRows", (RenderFragment)RenderMetaRows);
        b.CloseComponent();
    }

    /// <summary>
    /// Creation time is always shown. The auditor, audit time and optional audit remark rows appear
    /// only in edit mode for orders that are no longer Pending.
    /// </summary>
    private void RenderMetaRows(RenderTreeBuilder b)
    {
        b.OpenElement(393, "div");
        b.AddAttribute(394, "class", "osc-row");
        b.AddMarkupContent(395, "<span class=\"label\">创建时间</span>\n");
        b.OpenElement(396, "span");
        b.AddAttribute(397, "class", "value");
        b.AddContent(398, OrdMain.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"));
        b.CloseElement();
        b.CloseElement();

        if (!IsEdit || OrdMain.AuditStatus == AuditStatus.Pending) return;

        b.OpenElement(399, "div");
        b.AddAttribute(400, "class", "osc-row");
        b.AddMarkupContent(401, "<span class=\"label\">审核人</span>\n");
        b.OpenElement(402, "span");
        b.AddAttribute(403, "class", "value");
        // A null auditor name is shown as "--".
        b.AddContent(404, OrdMain.AuditorName ?? "--");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(405, "\n");
        b.OpenElement(406, "div");
        b.AddAttribute(407, "class", "osc-row");
        b.AddMarkupContent(408, "<span class=\"label\">审核时间</span>\n");
        b.OpenElement(409, "span");
        b.AddAttribute(410, "class", "value");
        // A default (unset) AuditTime is shown as "--" instead of the year-one date.
        b.AddContent(411, OrdMain.AuditTime != default ? OrdMain.AuditTime.ToString("yyyy-MM-dd HH:mm") : "--");
        b.CloseElement();
        b.CloseElement();
        // The audit remark row is skipped when the remark is null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(OrdMain.AuditRemark))
        {
            b.OpenElement(412, "div");
            b.AddAttribute(413, "class", "osc-row");
            b.AddMarkupContent(414, "<span class=\"label\">审核意见</span>\n");
            b.OpenElement(415, "span");
            b.AddAttribute(416, "class", "value wrap");
            b.AddContent(417, OrdMain.AuditRemark);
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// ParseQueryParams runs synchronously before the first await, so IsReadonly is already in
    /// effect for the first render, which can occur while data is still loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ParseQueryParams();
        await BindingDataSource();
    }

    private void ParseQueryParams()
    {
        // Only an exact value of "1" for `readonly` switches the page to readonly. A missing key
        // or any other value leaves the current setting unchanged.
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var queryString = QueryHelpers.ParseQuery(uri.Query);
        if (queryString.TryGetValue("readonly", out var roValue) && roValue == "1") IsReadonly = true;
    }

    /// <summary>
    /// In edit mode it delegates to LoadOrder. In create mode it builds a fresh header through
    /// ModelCreator and sets OrderTime to now. An exception here is reported as an error message,
    /// and the page stays with whatever data it had.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            if (IsEdit) await LoadOrder();
            else
            {
                OrdMain = ModelCreator.Create<RejectMainDto>();
                OrdMain.OrderTime = DateTime.Now;
            }
        }
        catch (Exception ex) { await MessageService.Error($"加载数据失败: {ex.Message}"); }
    }

    /// <summary>
    /// Fetches the header by OrderNo on a page of 10 and keeps the first match. If none is found, a
    /// blank header is substituted while the page stays in edit mode. Lines are then fetched on a
    /// single page of up to 9999 rows. The DAL calls run through Task.Run so the synchronous
    /// queries do not block the render thread. Failures are caught here, so BindingDataSource's own
    /// catch does not see them.
    /// </summary>
    private async Task LoadOrder()
    {
        try
        {
            var param = ModelCreator.Create<GetRejectMainParam>();
            param.OrderNo = OrderNo;
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };
            var result = await Task.Run(() => TradeRejectDal.GetRejectMainList(param));
            OrdMain = result?.Values?.FirstOrDefault() ?? ModelCreator.Create<RejectMainDto>();

            var detailParam = ModelCreator.Create<BaseGetOrderDetailParam>();
            detailParam.OrderNo = OrderNo;
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
            var detailResult = await Task.Run(() => TradeRejectDal.GetRejectDetailList(detailParam));
            OrdList = detailResult?.Values ?? new List<RejectListDto>();
            // Rebuilt from the loaded lines, skipping empty codes. Duplicate codes in the stored
            // lines collapse to one entry in the set.
            AddedGoodCodes = OrdList.Where(d => !string.IsNullOrEmpty(d.GoodCode)).Select(d => d.GoodCode!).ToHashSet();
        }
        catch (Exception ex) { await MessageService.Error($"加载拒收单失败: {ex.Message}"); }
    }

    /// <summary>
    /// The line total is quantity times price; for example, 3 × 2.50 gives 7.50. The header total
    /// is then resummed over every line, and the page re-renders so the summary card reflects both.
    /// </summary>
    private void CalcDetailAmount(RejectListDto d)
    {
        d.TotalAmt = d.UnQualifiedQuantity * d.Price;
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }

    /// <summary>
    /// The drawer reference is null until the first render completes, in which case the click does
    /// nothing.
    /// </summary>
    private async Task OnAddDetailClick()
    {
        if (UcGoodsDrawerSelect is not null) await UcGoodsDrawerSelect.OpenAsync();
    }

    /// <summary>
    /// Ignores null goods, goods without a code, and codes already in AddedGoodCodes. Otherwise it
    /// creates a new row through ModelCreator, copies the descriptive fields, and takes the price
    /// from LastBuyinPrice. The row's total is not computed here, so it keeps its created value
    /// until quantity or price is edited.
    /// </summary>
    private void OnRejectGoodsAdded(GoodsBaseinfoDto goods)
    {
        if (goods is null || string.IsNullOrEmpty(goods.GoodCode)) return;
        if (AddedGoodCodes.Contains(goods.GoodCode)) return;

        var item = ModelCreator.Create<RejectListDto>();
        // For a new order this may still be blank; the save handlers overwrite every line's
        // OrderNo with the header's number before persisting.
        item.OrderNo = OrdMain.OrderNo;
        item.GoodCode = goods.GoodCode;
        item.GoodName = goods.GoodName;
        item.Spec = goods.Spec;
        item.Factory = goods.Factory;
        item.TradingUnit = goods.Unit;
        item.Price = goods.LastBuyinPrice;
        OrdList.Add(item);
        AddedGoodCodes.Add(goods.GoodCode);
        StateHasChanged();
    }

    /// <summary>
    /// Asks for confirmation first, naming the goods by name or by code. After removal the code is
    /// released from AddedGoodCodes so the same goods can be added again, and the header total is
    /// resummed.
    /// </summary>
    private async Task OnRemoveDetailClick(RejectListDto item)
    {
        if (!await MessageService.ConfirmDeleteAsync($"确定删除「{item.GoodName ?? item.GoodCode}」？", "确认删除")) return;
        OrdList.Remove(item);
        if (!string.IsNullOrEmpty(item.GoodCode)) AddedGoodCodes.Remove(item.GoodCode);
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }
    /// <summary>
    /// Sets Saving and re-renders before the first await so the buttons show loading during
    /// validation. The checks run in order: supplier id or name present, at least one line, every
    /// line has a good code, every quantity above 0. The first failure shows a warning and returns.
    /// On success it generates the order number if missing, stamps each line, saves header and
    /// lines in one DAL call, and returns to the list page.
    /// </summary>
    private async Task OnSaveClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            if (string.IsNullOrWhiteSpace(OrdMain.SupplierId) && string.IsNullOrWhiteSpace(OrdMain.SupplierName))
            { await MessageService.Warning("供货商不能为空！"); return; }

            if (OrdList.Count == 0)
            { await MessageService.Warning("请添加拒收商品明细！"); return; }

            var emptyGood = OrdList.FirstOrDefault(d => string.IsNullOrWhiteSpace(d.GoodCode));
            if (emptyGood is not null)
            { await MessageService.Warning("存在未选择商品的明细行，请通过「添加商品」选择拒收的商品！"); return; }

            // Only the first offending line is reported, by its GoodName.
            var badQty = OrdList.FirstOrDefault(d => d.UnQualifiedQuantity <= 0);
            if (badQty is not null)
            { await MessageService.Warning($"商品【{badQty.GoodName}】的不合格数量必须大于0！"); return; }

            // A number is generated only when the header has none, so an existing order keeps its
            // number. If the save later throws, the generated number stays on OrdMain and is
            // reused on the next attempt.
            if (string.IsNullOrWhiteSpace(OrdMain.OrderNo))
                OrdMain.OrderNo = await ModelCreator.CreateOrderNoAsync(OrderType.PurchaseReject);

            OrdMain.TotalAmt = TotalAmount;
            // Each line gets the header's order number, the current user's tenant and the header
            // supplier, because lines added before the first save had no order number yet.
            foreach (var d in OrdList)
            {
                d.OrderNo = OrdMain.OrderNo;
                d.TenantId = CurrentUser.TenantId;
                d.SupplierId = OrdMain.SupplierId;
            }
            await Task.Run(() => TradeRejectDal.SaveRejectOrder(OrdMain, OrdList));
            
            // Navigation happens only after the save call returns. An exception instead shows an
            // error, and the page keeps all edits so the user can retry.
            await MessageService.Success("保存成功");
            NavigationManager.NavigateTo("/management/purchase-reject", forceLoad: false);
        }
        catch (Exception ex) { await MessageService.Error($"保存失败: {ex.Message}"); }
        finally { Saving = false; StateHasChanged(); }
    }

    /// <summary>
    /// Leaves without any confirmation; unsaved edits live only in this component and are
    /// discarded.
    /// </summary>
    private void OnBackClick() => NavigationManager.NavigateTo("/management/purchase-reject", forceLoad: false);

    /// <summary>
    /// Runs the same validation and order-number step as OnSaveClick, then asks for confirmation
    /// and an optional remark through the audit dialog. If the dialog is missing or cancelled, it
    /// returns without saving. Otherwise it stamps the audit fields and lines, saves the order, and
    /// then calls AuditReject with the header and the chosen status. These are two separate DAL
    /// calls, so an exception from AuditReject comes after the save has already completed.
    /// </summary>
    private async Task OnSaveAndAuditClick(AuditStatus status)
    {
        try
        {
            Saving = true;
            StateHasChanged();

            if (string.IsNullOrWhiteSpace(OrdMain.SupplierId) && string.IsNullOrWhiteSpace(OrdMain.SupplierName))
            { await MessageService.Warning("供货商不能为空！"); return; }

            if (OrdList.Count == 0)
            { await MessageService.Warning("请添加拒收商品明细！"); return; }

            var emptyGood = OrdList.FirstOrDefault(d => string.IsNullOrWhiteSpace(d.GoodCode));
            if (emptyGood is not null)
            { await MessageService.Warning("存在未选择商品的明细行，请通过「添加商品」选择拒收的商品！"); return; }

            var badQty = OrdList.FirstOrDefault(d => d.UnQualifiedQuantity <= 0);
            if (badQty is not null)
            { await MessageService.Warning($"商品【{badQty.GoodName}】的不合格数量必须大于0！"); return; }

            if (string.IsNullOrWhiteSpace(OrdMain.OrderNo))
                OrdMain.OrderNo = await ModelCreator.CreateOrderNoAsync(OrderType.PurchaseReject);

            // Any status other than Approved is labelled as a rejection in the dialog text and the
            // success message.
            var statusText = status == AuditStatus.Approved ? "审核通过" : "审核拒绝";
            if (UcAuditConfirmModal == null) return;
            var (ok, remark) = await UcAuditConfirmModal.ShowAsync("审核确认", $"确定要对拒收单【{OrdMain.OrderNo}】执行【{statusText}】操作吗？");
            if (!ok) return;

            // The remark returned by the dialog is stored on the header before saving, so it is
            // persisted with the order and shown later in the meta rows.
            OrdMain.AuditRemark = remark;
            // The auditor id is filled in only when it is empty, so an auditor id already present
            // on the loaded header is kept.
            if (string.IsNullOrWhiteSpace(OrdMain.AuditorId)) OrdMain.AuditorId = CurrentUser.Id.ToString() ?? OrdMain.CreatorId;
            OrdMain.AuditTime = DateTime.Now;
            OrdMain.TotalAmt = TotalAmount;
            foreach (var d in OrdList) { d.OrderNo = OrdMain.OrderNo; d.TenantId = CurrentUser.TenantId; d.SupplierId = OrdMain.SupplierId; }

            await Task.Run(() => TradeRejectDal.SaveRejectOrder(OrdMain, OrdList));

            // The audit parameter carries the saved header, including its order number and audit
            // fields, together with the target status chosen by the clicked button.
            var auditParam = ModelCreator.Create<Jalvanor.Erp.Models.Params.Common.BaseAuditParam<RejectMainDto>>();
            auditParam.Order = OrdMain;
            auditParam.AuditStatus = status;
            await Task.Run(() => TradeRejectDal.AuditReject(auditParam));

            await MessageService.Success(statusText);
            NavigationManager.NavigateTo("/management/purchase-reject", forceLoad: false);
        }
        catch (Exception ex) { await MessageService.Error($"操作失败: {ex.Message}"); }
        finally { Saving = false; StateHasChanged(); }
    }
}
