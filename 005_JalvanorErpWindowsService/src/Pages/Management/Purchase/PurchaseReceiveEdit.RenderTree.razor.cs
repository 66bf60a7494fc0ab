/*
 * Builds the purchase-receiving edit page directly with RenderTreeBuilder calls. The page is a
 * two-pane layout whose title, main body and right panel come from separate render methods, plus
 * drawers and modals for picking goods, importing trace codes, entering cold-chain transport data
 * and extracting lines from purchase orders. Inputs bind to OrdMain, to the row objects in
 * OrdList, or to the page's v-prefixed fields through ValueChanged callbacks, so edits land in
 * that shared state, where handlers such as OnSaveClick can read them. IsReadonly, IsEdit and
 * OrdMain.AuditStatus decide which buttons, editors and columns appear. Small helpers emit
 * repeated pieces and write at fixed offsets from a base sequence number, so callers space their
 * base numbers to keep those ranges apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    /// <summary>
    /// 采购收货编辑页
    /// </summary>
    public partial class PurchaseReceiveEdit : ComponentBase
    {
        /// <summary>
        /// Emits the layout first and then six sibling overlays. Each overlay gets its own block of
        /// ten sequence numbers (10, 20 … 70), so attributes can be added inside one block without
        /// renumbering the blocks after it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The three slots receive method groups cast to RenderFragment. They run whenever the
            // layout renders those slots, so they read OrdMain and the flags as they are at that
            // moment.
            builder.OpenComponent<EditPageLayoutMainBodyAndRightPanel>(0);
            builder.AddAttribute(1, "WrapperCssClass", "wide-content detail-fill");
            builder.AddAttribute(2, "Title", (RenderFragment)RenderTitle);
            builder.AddAttribute(3, "MainBody", (RenderFragment)RenderMainBody);
            builder.AddAttribute(4, "RightPanel", (RenderFragment)RenderRightPanel);
            builder.CloseComponent();

            // AddedGoodCodes is passed again on every render, and each picked item comes back one
            // at a time through OnSingleGoodsAdded. The reference capture stores the instance in
            // UcGoodsDrawerSelect, and the field is filled only once this render has been applied.
            builder.OpenComponent<GoodsDrawerSelect>(10);
            builder.AddAttribute(11, "AddedGoodCodes", AddedGoodCodes);
            builder.AddAttribute(12, "OnGoodsAdded", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnSingleGoodsAdded));
            builder.AddComponentReferenceCapture(13, component => UcGoodsDrawerSelect = (GoodsDrawerSelect)component);
            builder.CloseComponent();

            // The import drawer gets a fixed target type string. It hands its confirmed result to
            // OnTraceImportConfirmed, and its instance is kept in UcTraceImportDrawer.
            builder.OpenComponent<TraceCodeImportDrawer>(20);
            builder.AddAttribute(21, "ImportTargetType", "takeover");
            builder.AddAttribute(22, "OnImportConfirmed", EventCallback.Factory.Create<TraceCodeImportResult>(this, OnTraceImportConfirmed));
            builder.AddComponentReferenceCapture(23, component => UcTraceImportDrawer = (TraceCodeImportDrawer)component);
            builder.CloseComponent();

            // The detail drawer, the duplicate-confirm modal and the audit modal get no parameters
            // here. The page reaches them only through the captured reference fields.
            builder.OpenComponent<TraceCodeDetailDrawer>(30);
            builder.AddComponentReferenceCapture(31, component => UcTraceCodeDetailDrawer = (TraceCodeDetailDrawer)component);
            builder.CloseComponent();

            builder.OpenComponent<TraceCodeDuplicateConfirmModal>(40);
            builder.AddComponentReferenceCapture(41, component => UcTraceDuplicateModal = (TraceCodeDuplicateConfirmModal)component);
            builder.CloseComponent();

            builder.OpenComponent<AuditConfirmModal>(50);
            builder.AddComponentReferenceCapture(51, component => UcAuditConfirmModal = (AuditConfirmModal)component);
            builder.CloseComponent();

            // Closable and MaskClosable are off and no OnClose is supplied. ColdChainDrawerVisible
            // therefore changes only through the card-header button that sets it true and the two
            // buttons inside RenderColdChainBody that set it false.
            builder.OpenComponent<AntDesign.Drawer>(60);
            builder.AddAttribute(61, "Width", 480);
            builder.AddAttribute(62, "Visible", ColdChainDrawerVisible);
            builder.AddAttribute(63, "Closable", false);
            builder.AddAttribute(64, "MaskClosable", false);
            builder.AddAttribute(65, "WrapClassName", "cold-chain-drawer");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)RenderColdChainBody);
            builder.CloseComponent();

            // Unlike the cold-chain drawer, this one supplies OnClose, which clears
            // ExtractModalVisible. Its body style turns the content into a full-height flex column
            // holding the header, filter bar, table and footer that RenderExtractBody emits.
            builder.OpenComponent<AntDesign.Drawer>(70);
            builder.AddAttribute(71, "Width", 1080);
            builder.AddAttribute(72, "Visible", ExtractModalVisible);
            builder.AddAttribute(73, "Closable", false);
            builder.AddAttribute(74, "MaskClosable", false);
            builder.AddAttribute(75, "WrapClassName", "extract-picker-drawer");
            builder.AddAttribute(76, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%;");
            builder.AddAttribute(77, "OnClose", EventCallback.Factory.Create(this, () => { ExtractModalVisible = false; }));
            builder.AddAttribute(78, "ChildContent", (RenderFragment)RenderExtractBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// Title row: back button, page title and, for a loaded existing order, the audit and
        /// takeover status tags. The action buttons follow in a separate Space at sequence 20.
        /// </summary>
        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; align-items: center; gap: 12px;");
            builder.OpenComponent<AntDesign.Button>(2);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(4, "Type", "text");
            builder.AddAttribute(5, "Size", "large");
            // The button content is a literal inline SVG added as markup, so it is inserted
            // unencoded.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
            builder.CloseComponent();
            builder.OpenElement(7, "h2");
            builder.AddAttribute(8, "class", "page-title-edit");
            builder.AddContent(9, GetPageTitle());
            builder.CloseElement();
            // The tags need both IsEdit and a non-null OrdMain, so a new order shows neither
            // status tag.
            if (IsEdit && OrdMain != null)
            {
                builder.OpenComponent<AntDesign.Tag>(10);
                // The colour and the text of each tag both come from StatusTagHelper for the same
                // status value, so the two always describe the same state.
                builder.AddAttribute(11, "Color", StatusTagHelper.AuditStatusColor(OrdMain.AuditStatus));
                builder.AddAttribute(12, "Style", "margin:0;");
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(0, StatusTagHelper.AuditStatusText(OrdMain.AuditStatus))));
                builder.CloseComponent();
                builder.OpenComponent<AntDesign.Tag>(14);
                builder.AddAttribute(15, "Color", StatusTagHelper.TakeoverStatusColor(OrdMain.TakeoverStatus));
                builder.AddAttribute(16, "Style", "margin:0;");
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(0, StatusTagHelper.TakeoverStatusText(OrdMain.TakeoverStatus))));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenComponent<AntDesign.Space>(20);
            // The Space Size parameter is a OneOf type, so the string "12" is cast to that type to
            // match it.
            builder.AddAttribute(21, "Size", (OneOf.OneOf<string, (string, string)>)"12");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderTitleActions);
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses the buttons from IsReadonly, IsEdit and the audit status. For an editable
        /// pending order: cancel, save, approve, reject. For an editable, saved, approved order
        /// with a number: cancel, save, undo audit, generate inbound. A read-only approved order
        /// with a number shows only generate inbound, because that check sits outside the
        /// IsReadonly block.
        /// </summary>
        private void RenderTitleActions(RenderTreeBuilder builder)
        {
            if (!IsReadonly)
            {
                // Each AddSpaceItem writes at its base and base+1, so bases 0, 10 … 50 never
                // overlap.
                AddSpaceItem(builder, 0, item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                    item.AddAttribute(2, "ChildContent", TextContent("取消"));
                    item.CloseComponent();
                });
                // Save is wrapped in PermView with Action "Add|Edit", and approve, reject and undo
                // with "Audit". Cancel and generate inbound have no such wrapper.
                AddSpaceItem(builder, 10, PermViewContent("Add|Edit", item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "Type", "primary");
                    item.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    // Saving drives Loading on save, approve, reject and undo together, so all of
                    // them show progress during one operation.
                    item.AddAttribute(3, "Loading", Saving);
                    item.AddAttribute(4, "ChildContent", IconLabel("save", "保存"));
                    item.CloseComponent();
                }));
                // A pending order, new or saved, shows both audit buttons. Both call
                // OnSaveAndAuditClick and differ only in the target status captured by their
                // lambda.
                if (OrdMain.AuditStatus == AuditStatus.Pending)
                {
                    AddSpaceItem(builder, 20, PermViewContent("Audit", item =>
                    {
                        item.OpenComponent<AntDesign.Button>(0);
                        item.AddAttribute(1, "Type", "primary");
                        item.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveAndAuditClick(AuditStatus.Approved)));
                        item.AddAttribute(3, "Loading", Saving);
                        item.AddAttribute(4, "ChildContent", IconLabel("check", "审核通过"));
                        item.CloseComponent();
                    }));
                    AddSpaceItem(builder, 30, PermViewContent("Audit", item =>
                    {
                        item.OpenComponent<AntDesign.Button>(0);
                        item.AddAttribute(1, "Type", "primary");
                        item.AddAttribute(2, "Danger", true);
                        item.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveAndAuditClick(AuditStatus.Rejected)));
                        item.AddAttribute(4, "Loading", Saving);
                        item.AddAttribute(5, "ChildContent", IconLabel("close", "审核拒绝"));
                        item.CloseComponent();
                    }));
                }
                // Undo audit appears only for a saved order whose status has left Pending.
                if (IsEdit && OrdMain.AuditStatus != AuditStatus.Pending)
                {
                    AddSpaceItem(builder, 40, PermViewContent("Audit", item =>
                    {
                        item.OpenComponent<AntDesign.Button>(0);
                        item.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAuditRedoClick));
                        item.AddAttribute(2, "Loading", Saving);
                        item.AddAttribute(3, "ChildContent", IconLabel("undo", "撤销审核"));
                        item.CloseComponent();
                    }));
                }
            }
            // The null-conditional on OrderNo keeps this check from failing when OrdMain is null;
            // a missing or empty order number hides the button.
            if (IsEdit && !string.IsNullOrEmpty(OrdMain?.OrderNo) && OrdMain.AuditStatus == AuditStatus.Approved)
            {
                AddSpaceItem(builder, 50, item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateBuyinOrderClick));
                    item.AddAttribute(2, "ChildContent", IconLabel("branches", "生成入库单"));
                    item.CloseComponent();
                });
            }
        }

        /// <summary>
        /// The main column has two cards: receiving info with header tags and toggles, then goods
        /// details holding the line table. The first card uses sequences 0–141 and the second
        /// starts at 200, which leaves room to add fields to either card.
        /// </summary>
        private void RenderMainBody(RenderTreeBuilder builder)
        {
            // 收货信息
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "promo-v2-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "promo-v2-card-header");
            builder.AddAttribute(4, "style", "justify-content:space-between;");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "display:flex; align-items:center; gap:6px;");
            AddOutlineIcon(builder, 7, "profile");
            builder.AddMarkupContent(10, "<span>收货信息</span>");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "display:flex; align-items:center; gap:4px; margin-left:6px;");
            builder.OpenComponent<AntDesign.Tag>(13);
            builder.AddAttribute(14, "Color", "cyan");
            builder.AddAttribute(15, "Style", "margin:0;");
            // A fixed cyan tag naming the document type always shows. The order-number tag beside
            // it appears only once OrdMain has a number.
            builder.AddAttribute(16, "ChildContent", TextContent("采购收货"));
            builder.CloseComponent();
            if (!string.IsNullOrEmpty(OrdMain?.OrderNo))
            {
                builder.OpenComponent<AntDesign.Tag>(17);
                builder.AddAttribute(18, "Style", "margin:0;");
                builder.AddAttribute(19, "ChildContent", TextContent(OrdMain.OrderNo));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "style", "display:flex; align-items:center; gap:8px;");
            builder.OpenComponent<AntDesign.Button>(22);
            builder.AddAttribute(23, "Size", "small");
            // Opening the cold-chain drawer only flips the flag. The drawer's inputs read and
            // write OrdMain directly, so no data is loaded at this point.
            builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ColdChainDrawerVisible = true; }));
            builder.AddAttribute(25, "Icon", "car");
            builder.AddAttribute(26, "ChildContent", TextContent("冷链运输信息"));
            builder.CloseComponent();
            // Both toggle buttons call OnToggleRemarkClick but use different sequence numbers (27
            // and 32). Switching ShowRemark therefore replaces one button with the other rather
            // than patching the attributes of a single button.
            if (ShowRemark)
            {
                builder.OpenComponent<AntDesign.Button>(27);
                builder.AddAttribute(28, "Size", "small");
                builder.AddAttribute(29, "Icon", "up");
                builder.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleRemarkClick));
                builder.AddAttribute(31, "ChildContent", TextContent("收起"));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<AntDesign.Button>(32);
                builder.AddAttribute(33, "Type", "primary");
                builder.AddAttribute(34, "Icon", "edit");
                builder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleRemarkClick));
                builder.AddAttribute(36, "ChildContent", TextContent("编辑"));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "promo-v2-card-body");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "style", "display:flex; gap:12px; flex-wrap:wrap;");

            // OpenFormRow uses 50–53 and leaves the row div open, so the control starts at 54 and
            // the CloseElement after it ends the row. The same split repeats at 70/74, 90/94 and
            // 110/114.
            OpenFormRow(builder, 50, "width:320px; flex-shrink:0;", "<label>供货商 <span class=\"required\">*</span></label>");
            builder.OpenComponent<SupplierSelect>(54);
            builder.AddAttribute(55, "Title", "选择供货商");
            builder.AddAttribute(56, "AllowClear", true);
            builder.AddAttribute(57, "Disabled", IsReadonly);
            // A supplier choice is reported twice: OnSelected receives the whole SupplierDto, and
            // ValueChanged writes only the id into OrdMain.SupplierId.
            builder.AddAttribute(58, "OnSelected", EventCallback.Factory.Create<SupplierDto>(this, OnSupplierSelected));
            builder.AddAttribute(59, "Value", OrdMain.SupplierId);
            builder.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OrdMain.SupplierId = value));
            builder.CloseComponent();
            builder.CloseElement();

            OpenFormRow(builder, 70, "width:230px; flex-shrink:0;", "<label>收货日期</label>");
            // The receipt date binds to the page field vOrderTime, not directly to a property of
            // OrdMain.
            builder.OpenComponent<EditableDatePicker<DateTime?>>(74);
            builder.AddAttribute(75, "Style", "width:100%;");
            builder.AddAttribute(76, "Format", "yyyy-MM-dd");
            builder.AddAttribute(77, "Disabled", IsReadonly);
            builder.AddAttribute(78, "Value", vOrderTime);
            builder.AddAttribute(79, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vOrderTime = value));
            builder.CloseComponent();
            builder.CloseElement();

            OpenFormRow(builder, 90, "width:160px; flex-shrink:0;", "<label>收货员</label>");
            // AddUserSelector writes at 94–98, so the next row can start at 110 without overlap.
            AddUserSelector(builder, 94, "选择收货员", OrdMain.TakeoverId, value => OrdMain.TakeoverId = value);
            builder.CloseElement();

            OpenFormRow(builder, 110, "width:160px; flex-shrink:0;", "<label>复核员</label>");
            AddUserSelector(builder, 114, "选择复核员", OrdMain.AuditorId, value => OrdMain.AuditorId = value);
            builder.CloseElement();

            // Closes the wrapping flex container of the four fields, so the remark row below takes
            // the card's full width.
            builder.CloseElement();

            // The textarea renders only while ShowRemark is set. Hiding it leaves OrdMain.Remark
            // unchanged, and input is capped at 500 characters.
            if (ShowRemark)
            {
                OpenFormRow(builder, 130, "margin-top:12px;", "<label>备注</label>");
                builder.OpenComponent<AntDesign.TextArea>(134);
                builder.AddAttribute(135, "Placeholder", "请输入备注信息...");
                builder.AddAttribute(136, "Disabled", IsReadonly);
                builder.AddAttribute(137, "Rows", 1u);
                builder.AddAttribute(138, "MaxLength", 500);
                builder.AddAttribute(139, "Value", OrdMain.Remark);
                builder.AddAttribute(140, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OrdMain.Remark = value));
                // ValueExpression names OrdMain.Remark, so the input is tied to that property as
                // its edit field.
                builder.AddAttribute(141, "ValueExpression", (Expression<Func<string>>)(() => OrdMain.Remark));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // 商品明细
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "promo-v2-card");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "promo-v2-card-header");
            builder.AddAttribute(204, "style", "justify-content:space-between;");
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "style", "display:flex; align-items:center; gap:6px;");
            AddOutlineIcon(builder, 207, "unordered-list");
            builder.AddMarkupContent(210, "<span>商品明细</span>");
            builder.CloseElement();
            // The three import buttons appear only when the page is editable.
            if (!IsReadonly)
            {
                builder.OpenComponent<AntDesign.Space>(211);
                builder.AddAttribute(212, "Size", (OneOf.OneOf<string, (string, string)>)"8");
                builder.AddAttribute(213, "ChildContent", (RenderFragment)(space =>
                {
                    // Each AddSmallPrimaryButton writes at its base and base+1, so 0, 10 and 20
                    // stay distinct inside the Space fragment.
                    AddSmallPrimaryButton(space, 0, "pull-request", OnExtractFromPurchaseClick, "从采购订单提取");
                    AddSmallPrimaryButton(space, 10, "scan", OnOpenTraceImportClick, "码上放心导入");
                    AddSmallPrimaryButton(space, 20, "plus", OnOpenGoodsDrawerClick, "添加商品");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "promo-v2-card-body buyin-detail-wrapper");
            builder.AddAttribute(222, "style", "padding:0;");
            // The line table is bound to OrdList with the toolbar, search, paging and multi-select
            // turned off. TableColumns is a fragment that takes a row; RenderDetailColumns builds
            // the column set from it, and each cell template reads column.Row, so a cell edits
            // only its own line.
            builder.OpenComponent<BootstrapBlazor.Components.Table<TakeoverListDto>>(223);
            builder.AddAttribute(224, "Items", OrdList);
            builder.AddAttribute(225, "IsSort", "false");
            builder.AddAttribute(226, "IsBordered", true);
            builder.AddAttribute(227, "ShowEmpty", true);
            // The empty text names the two buttons that add lines.
            builder.AddAttribute(228, "EmptyText", "暂无商品，请点击右上角【添加商品】或【从采购订单提取】");
            builder.AddAttribute(229, "IsMultipleSelect", false);
            builder.AddAttribute(230, "ShowToolbar", false);
            builder.AddAttribute(231, "ShowSearch", false);
            builder.AddAttribute(232, "ShowExtendButtons", false);
            builder.AddAttribute(233, "ShowDefaultButtons", false);
            builder.AddAttribute(234, "IsPagination", false);
            builder.AddAttribute(235, "ClickToSelect", true);
            builder.AddAttribute(236, "TableColumns", (RenderFragment<TakeoverListDto>)(context => columns => RenderDetailColumns(columns, context)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Defines the detail columns. Bases step by ten because AddTableColumn writes from its
        /// base through base+8. Editable columns switch between an input and plain text on
        /// IsReadonly. The product column is always fixed, and the action column is fixed but added
        /// only when editable.
        /// </summary>
        private void RenderDetailColumns(RenderTreeBuilder builder, TakeoverListDto context)
        {
            AddTableColumn<TakeoverListDto, string>(builder, 0, "商品信息", 220, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
                template: column => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "promo-v2-goods-cell");
                    cell.AddAttribute(2, "style", "max-width:200px; overflow:hidden;");
                    cell.OpenElement(3, "div");
                    cell.AddAttribute(4, "class", "promo-v2-goods-avatar");
                    AddOutlineIcon(cell, 5, "medicine-box");
                    cell.CloseElement();
                    cell.OpenElement(10, "div");
                    cell.AddAttribute(11, "class", "promo-v2-goods-info");
                    cell.OpenElement(12, "span");
                    cell.AddAttribute(13, "class", "promo-v2-goods-name");
                    // Falls back to the goods code when the name is null; spec and manufacturer
                    // are separated by a literal middle dot.
                    cell.AddContent(14, column.Row.GoodName ?? column.Row.GoodCode);
                    cell.CloseElement();
                    cell.OpenElement(15, "span");
                    cell.AddAttribute(16, "class", "promo-v2-goods-spec");
                    cell.AddContent(17, column.Row.Spec);
                    cell.AddMarkupContent(18, " · ");
                    cell.AddContent(19, column.Row.Factory);
                    cell.CloseElement();
                    cell.CloseElement();
                    cell.CloseElement();
                }, isFixed: true);

            AddTableColumn<TakeoverListDto, string>(builder, 10, "单位", 55, context.GoodsUnit, value => context.GoodsUnit = value, () => context.GoodsUnit);

            // All three quantity columns use AddQuantityInput with a minimum of 0. Only qualified
            // quantity passes CalcDetailAmount as its change action; received and unqualified
            // quantities pass null, so editing them never calls it.
            AddTableColumn<TakeoverListDto, int>(builder, 20, "到货数量", 100, context.RecvQuantity, value => context.RecvQuantity = value, () => context.RecvQuantity,
                template: column => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "style", "min-width:80px;");
                    if (!IsReadonly)
                    {
                        AddQuantityInput(cell, 2, column.Row.RecvQuantity, value => column.Row.RecvQuantity = value, () => column.Row.RecvQuantity, null);
                    }
                    else
                    {
                        cell.AddContent(10, column.Row.RecvQuantity);
                    }
                    cell.CloseElement();
                });

            AddTableColumn<TakeoverListDto, int>(builder, 30, "合格数量", 100, context.Quantity, value => context.Quantity = value, () => context.Quantity,
                template: column => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "style", "min-width:80px;");
                    if (!IsReadonly)
                    {
                        // Changing the qualified quantity from 10 to 12 writes 12 to the row
                        // through ValueChanged and calls CalcDetailAmount with that row through
                        // OnChange.
                        AddQuantityInput(cell, 2, column.Row.Quantity, value => column.Row.Quantity = value, () => column.Row.Quantity, () => CalcDetailAmount(column.Row));
                    }
                    else
                    {
                        cell.AddContent(10, column.Row.Quantity);
                    }
                    cell.CloseElement();
                });

            AddTableColumn<TakeoverListDto, int>(builder, 40, "不合格", 90, context.UnQualifiedQuantity, value => context.UnQualifiedQuantity = value, () => context.UnQualifiedQuantity,
                template: column => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "style", "min-width:70px;");
                    if (!IsReadonly)
                    {
                        AddQuantityInput(cell, 2, column.Row.UnQualifiedQuantity, value => column.Row.UnQualifiedQuantity = value, () => column.Row.UnQualifiedQuantity, null);
                    }
                    else
                    {
                        cell.AddContent(10, column.Row.UnQualifiedQuantity);
                    }
                    cell.CloseElement();
                });

            AddTableColumn<TakeoverListDto, decimal?>(builder, 50, "上次进价", 100, context.LastBuyinPrice, value => context.LastBuyinPrice = value, () => context.LastBuyinPrice,
                template: column => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "style", "color:#8c8c8c;");
                    // A null last price shows "-"; otherwise it shows two decimals, for example
                    // 12.5 becomes "12.50".
                    cell.AddContent(2, column.Row.LastBuyinPrice?.ToString("F2") ?? "-");
                    cell.CloseElement();
                }, align: Alignment.Right);

            // The price editor has a minimum of 0 and shows its value through FormatPrice. Its
            // OnChange also calls CalcDetailAmount, so price and qualified quantity are the only
            // edits that call it. The read-only view shows ¥ and two decimals.
            AddTableColumn<TakeoverListDto, decimal>(builder, 60, "单价", 90, context.Price, value => context.Price = value, () => context.Price,
                template: column => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "style", "min-width:80px; width:100%; text-align:right;");
                    if (!IsReadonly)
                    {
                        cell.OpenComponent<AntDesign.InputNumber<decimal>>(2);
                        cell.AddAttribute(3, "Min", 0m);
                        cell.AddAttribute(4, "Formatter", (Func<decimal, string>)FormatPrice);
                        cell.AddAttribute(5, "Style", "width: 100%;");
                        cell.AddAttribute(6, "OnChange", EventCallback.Factory.Create<decimal>(this, _ => CalcDetailAmount(column.Row)));
                        cell.AddAttribute(7, "Value", column.Row.Price);
                        cell.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => column.Row.Price = value));
                        cell.AddAttribute(9, "ValueExpression", (Expression<Func<decimal>>)(() => column.Row.Price));
                        cell.CloseComponent();
                    }
                    else
                    {
                        cell.OpenElement(10, "span");
                        cell.AddMarkupContent(11, "¥");
                        cell.AddContent(12, column.Row.Price.ToString("F2"));
                        cell.CloseElement();
                    }
                    cell.CloseElement();
                });

            // The subtotal is display-only in both modes and shows TotalAmt with two decimals.
            AddTableColumn<TakeoverListDto, decimal>(builder, 70, "小计", 95, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
                template: column => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "style", "color: #cf1322; font-weight: 600; display:block; text-align:right; width:100%;");
                    cell.AddMarkupContent(2, "¥");
                    cell.AddContent(3, column.Row.TotalAmt.ToString("F2"));
                    cell.CloseElement();
                });

            // The batch column uses an early return: an input when editable, otherwise plain text.
            // The two branches use separate sequence numbers, 0–5 and 6.
            AddTableColumn<TakeoverListDto, string>(builder, 80, "批号", 100, context.BatchNo, value => context.BatchNo = value, () => context.BatchNo,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        cell.OpenComponent<AntDesign.Input<string>>(0);
                        cell.AddAttribute(1, "Placeholder", "批号");
                        cell.AddAttribute(2, "Style", "width: 100%");
                        cell.AddAttribute(3, "Value", column.Row.BatchNo);
                        cell.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => column.Row.BatchNo = value));
                        cell.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => column.Row.BatchNo));
                        cell.CloseComponent();
                        return;
                    }
                    cell.AddContent(6, column.Row.BatchNo);
                });

            // The manufacture date is a non-nullable DateTime, so the picker is typed DateTime and
            // the read-only text formats it as yyyy-MM-dd.
            AddTableColumn<TakeoverListDto, DateTime>(builder, 90, "生产日期", 160, context.MftDate, value => context.MftDate = value, () => context.MftDate,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        cell.OpenComponent<EditableDatePicker<DateTime>>(0);
                        cell.AddAttribute(1, "Style", "width: 100%");
                        cell.AddAttribute(2, "Format", "yyyy-MM-dd");
                        cell.AddAttribute(3, "Value", column.Row.MftDate);
                        cell.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => column.Row.MftDate = value));
                        cell.CloseComponent();
                        return;
                    }
                    cell.AddContent(5, column.Row.MftDate.ToString("yyyy-MM-dd"));
                });

            AddTableColumn<TakeoverListDto, DateTime>(builder, 100, "有效期至", 170, context.UsefulDate, value => context.UsefulDate = value, () => context.UsefulDate,
                template: column => cell =>
                {
                    // Days to expiry are measured from today at midnight. Below 0 counts as
                    // expired, below 90 gets an orange remaining-days note, below 180 a yellow
                    // note, and anything else gets none. A date 45 days ahead gives 45 and shows
                    // "剩45天" in orange; the int cast truncates, so 45.6 shows 45.
                    var daysLeft = (column.Row.UsefulDate - DateTime.Now.Date).TotalDays;
                    if (!IsReadonly)
                    {
                        cell.OpenElement(0, "div");
                        cell.OpenComponent<EditableDatePicker<DateTime>>(1);
                        cell.AddAttribute(2, "Style", "width: 100%");
                        cell.AddAttribute(3, "Format", "yyyy-MM-dd");
                        cell.AddAttribute(4, "Value", column.Row.UsefulDate);
                        cell.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => column.Row.UsefulDate = value));
                        cell.CloseComponent();
                        // Each band has its own sequence range (6, 7–11, 12–16), so moving from
                        // one band to another swaps whole frames.
                        if (daysLeft < 0)
                        {
                            cell.AddMarkupContent(6, "<div style=\"font-size:11px;color:#ff4d4f;\">已过期</div>");
                        }
                        else if (daysLeft < 90)
                        {
                            cell.OpenElement(7, "div");
                            cell.AddAttribute(8, "style", "font-size:11px;color:#fa8c16;");
                            cell.AddMarkupContent(9, "剩");
                            cell.AddContent(10, (int)daysLeft);
                            cell.AddMarkupContent(11, "天");
                            cell.CloseElement();
                        }
                        else if (daysLeft < 180)
                        {
                            cell.OpenElement(12, "div");
                            cell.AddAttribute(13, "style", "font-size:11px;color:#faad14;");
                            cell.AddMarkupContent(14, "剩");
                            cell.AddContent(15, (int)daysLeft);
                            cell.AddMarkupContent(16, "天");
                            cell.CloseElement();
                        }
                        cell.CloseElement();
                        return;
                    }
                    // Read-only view: the date text is red and bold when expired, orange when
                    // under 90 days, and unstyled otherwise. The expired branch returns after its
                    // tag, so a date never gets both tags. Between 90 and 180 days there is no
                    // marking here, unlike the editable view.
                    cell.OpenElement(20, "span");
                    cell.AddAttribute(21, "style", daysLeft < 0 ? "color:#ff4d4f;font-weight:700;" : daysLeft < 90 ? "color:#fa8c16;font-weight:600;" : "");
                    cell.AddContent(22, column.Row.UsefulDate.ToString("yyyy-MM-dd"));
                    cell.CloseElement();
                    if (daysLeft < 0)
                    {
                        cell.OpenComponent<AntDesign.Tag>(30);
                        cell.AddAttribute(31, "Color", "red");
                        cell.AddAttribute(32, "Style", "margin-left:4px;");
                        cell.AddAttribute(33, "ChildContent", TextContent("过期"));
                        cell.CloseComponent();
                        return;
                    }
                    if (daysLeft < 90)
                    {
                        cell.OpenComponent<AntDesign.Tag>(40);
                        cell.AddAttribute(41, "Color", "orange");
                        cell.AddAttribute(42, "Style", "margin-left:4px;");
                        cell.AddAttribute(43, "ChildContent", TextContent("近效"));
                        cell.CloseComponent();
                    }
                });

            AddTableColumn<TakeoverListDto, string>(builder, 110, "包装", 110, context.PackCase, value => context.PackCase = value, () => context.PackCase,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        // Packaging, appearance, quality and conclusion all use AddDictSelect,
                        // each with its own dictionary list; the conclusion select is slightly
                        // wider.
                        AddDictSelect(cell, 0, "width:100px", column.Row.PackCase, value => column.Row.PackCase = value, () => column.Row.PackCase, DictPackCase);
                        return;
                    }
                    cell.AddContent(10, column.Row.PackCase);
                });

            AddTableColumn<TakeoverListDto, string>(builder, 120, "外观", 110, context.FaceCase, value => context.FaceCase = value, () => context.FaceCase,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        AddDictSelect(cell, 0, "width:100px", column.Row.FaceCase, value => column.Row.FaceCase = value, () => column.Row.FaceCase, DictFaceCase);
                        return;
                    }
                    cell.AddContent(10, column.Row.FaceCase);
                });

            AddTableColumn<TakeoverListDto, string>(builder, 130, "质量", 110, context.QltyCase, value => context.QltyCase = value, () => context.QltyCase,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        AddDictSelect(cell, 0, "width:100px", column.Row.QltyCase, value => column.Row.QltyCase = value, () => column.Row.QltyCase, DictQltyCase);
                        return;
                    }
                    cell.AddContent(10, column.Row.QltyCase);
                });

            AddTableColumn<TakeoverListDto, string>(builder, 140, "验收结论", 120, context.VerifyRst, value => context.VerifyRst = value, () => context.VerifyRst,
                template: column => cell =>
                {
                    if (!IsReadonly)
                    {
                        AddDictSelect(cell, 0, "width:110px", column.Row.VerifyRst, value => column.Row.VerifyRst = value, () => column.Row.VerifyRst, DictVerifyRst);
                        return;
                    }
                    cell.AddContent(10, column.Row.VerifyRst);
                });

            // The delete column exists only when editable. Field binds to the row Id, while the
            // template shows a delete icon in its place.
            if (!IsReadonly)
            {
                AddTableColumn<TakeoverListDto, Guid>(builder, 150, "操作", 70, context.Id, value => context.Id = value, () => context.Id,
                    template: column => cell =>
                    {
                        cell.OpenElement(0, "a");
                        cell.AddAttribute(1, "class", "btn-action-delete");
                        cell.AddAttribute(2, "style", "display:flex; align-items:center; justify-content:center; font-size:20px;");
                        // The lambda captures column.Row, so OnRemoveDetailClick receives the
                        // exact line whose icon was clicked.
                        cell.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveDetailClick(column.Row)));
                        AddOutlineIcon(cell, 4, "delete");
                        cell.CloseElement();
                    }, isFixed: true);
            }
        }

        /// <summary>
        /// Right column: a linked-order card with the purchaser selector and the linked purchase
        /// number, then OrderSummaryCard fed with TotalAmount, SummaryKpis and the meta rows.
        /// </summary>
        private void RenderRightPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "promo-v2-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "promo-v2-card-header");
            AddOutlineIcon(builder, 4, "link");
            builder.AddMarkupContent(7, "<span>关联订单信息</span>");
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "promo-v2-card-body");

            // A null style makes OpenFormRow skip the style attribute; its offsets stay the same,
            // so the selector still starts at base+4.
            OpenFormRow(builder, 20, null, "<label>采购员</label>");
            AddUserSelector(builder, 24, "选择采购员", OrdMain.PurchaserId, value => OrdMain.PurchaserId = value);
            builder.CloseElement();

            OpenFormRow(builder, 30, null, "<label>关联采购单号</label>");
            builder.OpenComponent<AntDesign.Input<string>>(34);
            builder.AddAttribute(35, "Value", OrdMain.PurchaseOrderNo);
            builder.AddAttribute(36, "Placeholder", "关联的采购单号");
            // The purchase order number is disabled whatever IsReadonly is and has no
            // ValueChanged, so this input only displays it.
            builder.AddAttribute(37, "Disabled", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<OrderSummaryCard>(40);
            builder.AddAttribute(41, "Title", "收货信息汇总");
            builder.AddAttribute(42, "Amount", TotalAmount);
            builder.AddAttribute(43, "Kpis", SummaryKpis);
            builder.AddAttribute(44, "MetaRows", (RenderFragment)RenderSummaryMetaRows);
            builder.CloseComponent();
        }

        /// <summary>
        /// Creation time always shows. Last-modified shows for saved orders, with "--" when null.
        /// Auditor, audit time and audit remark show only once the status has left Pending. Bases
        /// step by ten because AddMetaRow writes from its base through base+7.
        /// </summary>
        private void RenderSummaryMetaRows(RenderTreeBuilder builder)
        {
            AddMetaRow(builder, 0, "创建时间", OrdMain.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"), "value");
            if (IsEdit)
            {
                AddMetaRow(builder, 10, "最后修改", OrdMain.LastModificationTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "--", "value");
            }
            if (IsEdit && OrdMain.AuditStatus != AuditStatus.Pending)
            {
                AddMetaRow(builder, 20, "审核人", OrdMain.AuditorName ?? "--", "value");
                // An AuditTime equal to default(DateTime) is treated as unset and shows "--";
                // other values are formatted without seconds.
                AddMetaRow(builder, 30, "审核时间", OrdMain.AuditTime == default ? "--" : OrdMain.AuditTime.ToString("yyyy-MM-dd HH:mm"), "value");
                // A blank or whitespace audit remark omits the row entirely; the "value wrap"
                // class is used only for this row.
                if (!string.IsNullOrWhiteSpace(OrdMain.AuditRemark))
                {
                    AddMetaRow(builder, 40, "审核意见", OrdMain.AuditRemark, "value wrap");
                }
            }
        }

        /// <summary>
        /// The header holds two small buttons that both only clear ColdChainDrawerVisible; field
        /// edits have already gone into OrdMain through ValueChanged. Paired fields sit in
        /// two-column grid rows, and every input is disabled through its helper when IsReadonly is
        /// set.
        /// </summary>
        private void RenderColdChainBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "TitleTemplate");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "display:flex; justify-content:space-between; align-items:center; width:100%;");
            builder.AddMarkupContent(3, "<span style=\"font-size:16px; font-weight:600;\">冷链运输信息</span>");
            builder.OpenComponent<AntDesign.Space>(4);
            builder.AddAttribute(5, "Size", (OneOf.OneOf<string, (string, string)>)"8");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(space =>
            {
                AddSpaceItem(space, 0, item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "Size", "small");
                    item.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ColdChainDrawerVisible = false; }));
                    item.AddAttribute(3, "ChildContent", TextContent("取消"));
                    item.CloseComponent();
                });
                AddSpaceItem(space, 10, item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "Type", "primary");
                    item.AddAttribute(2, "Size", "small");
                    item.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ColdChainDrawerVisible = false; }));
                    item.AddAttribute(4, "ChildContent", TextContent("保存"));
                    item.CloseComponent();
                });
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "display:flex; flex-direction:column; gap:12px; padding:8px 0;");

            // Blocks of 20 leave room for OpenFormRow's four numbers plus up to nine from the
            // helper. For example, 20–23 for the row, 24–28 for the text input, and the next block
            // at 40.
            OpenFormRow(builder, 20, null, "<label>随货同行单号</label>");
            AddTextInput(builder, 24, OrdMain.SuiHuoTongXingNo, value => OrdMain.SuiHuoTongXingNo = value, () => OrdMain.SuiHuoTongXingNo);
            builder.CloseElement();

            OpenFormRow(builder, 40, null, "<label>开票日期</label>");
            AddNullableDatePicker(builder, 44, OrdMain.KaiPiaoTime, value => OrdMain.KaiPiaoTime = value);
            builder.CloseElement();

            // OpenGridRow uses 60–61, so the first form row inside it starts at 62 and the date
            // picker at 66.
            OpenGridRow(builder, 60);
            OpenFormRow(builder, 62, null, "<label>启运日期</label>");
            AddNullableDatePicker(builder, 66, OrdMain.QiYunTime, value => OrdMain.QiYunTime = value);
            builder.CloseElement();
            OpenFormRow(builder, 80, null, "<label>到货日期</label>");
            AddNullableDatePicker(builder, 84, OrdMain.DaoHuoTime, value => OrdMain.DaoHuoTime = value);
            builder.CloseElement();
            builder.CloseElement();

            OpenGridRow(builder, 100);
            OpenFormRow(builder, 102, null, "<label>启运温度</label>");
            AddTextInput(builder, 106, OrdMain.QiYunTemp, value => OrdMain.QiYunTemp = value, () => OrdMain.QiYunTemp);
            builder.CloseElement();
            OpenFormRow(builder, 120, null, "<label>到货温度</label>");
            AddTextInput(builder, 124, OrdMain.DaoHuoTemp, value => OrdMain.DaoHuoTemp = value, () => OrdMain.DaoHuoTemp);
            builder.CloseElement();
            builder.CloseElement();

            OpenGridRow(builder, 140);
            OpenFormRow(builder, 142, null, "<label>启运湿度(%)</label>");
            // Humidity accepts 0 to 100 with two decimals and may stay empty.
            AddHumidityInput(builder, 146, OrdMain.QiYunHumidity, value => OrdMain.QiYunHumidity = value, () => OrdMain.QiYunHumidity);
            builder.CloseElement();
            OpenFormRow(builder, 160, null, "<label>到货湿度(%)</label>");
            AddHumidityInput(builder, 164, OrdMain.DaoHuoHumidity, value => OrdMain.DaoHuoHumidity = value, () => OrdMain.DaoHuoHumidity);
            builder.CloseElement();
            builder.CloseElement();

            OpenGridRow(builder, 180);
            OpenFormRow(builder, 182, null, "<label>途中最低温</label>");
            AddTextInput(builder, 186, OrdMain.TuZhongTempLow, value => OrdMain.TuZhongTempLow = value, () => OrdMain.TuZhongTempLow);
            builder.CloseElement();
            OpenFormRow(builder, 200, null, "<label>途中最高温</label>");
            AddTextInput(builder, 204, OrdMain.TuZhongTempHigh, value => OrdMain.TuZhongTempHigh = value, () => OrdMain.TuZhongTempHigh);
            builder.CloseElement();
            builder.CloseElement();

            OpenFormRow(builder, 220, null, "<label>运输工具</label>");
            AddTextInput(builder, 224, OrdMain.YunshuTool, value => OrdMain.YunshuTool = value, () => OrdMain.YunshuTool);
            builder.CloseElement();

            OpenFormRow(builder, 240, null, "<label>运输工具编号</label>");
            AddTextInput(builder, 244, OrdMain.YunshuToolNo, value => OrdMain.YunshuToolNo = value, () => OrdMain.YunshuToolNo);
            builder.CloseElement();

            OpenFormRow(builder, 260, null, "<label>启运地址</label>");
            AddTextInput(builder, 264, OrdMain.QiYunAddress, value => OrdMain.QiYunAddress = value, () => OrdMain.QiYunAddress);
            builder.CloseElement();

            OpenFormRow(builder, 280, null, "<label>到货地址</label>");
            AddTextInput(builder, 284, OrdMain.DaoHuoAddress, value => OrdMain.DaoHuoAddress = value, () => OrdMain.DaoHuoAddress);
            builder.CloseElement();

            OpenFormRow(builder, 300, null, "<label>运输密闭</label>");
            // Radio options arrive as params strings, and the chosen text itself is stored;
            // picking 未密闭 writes that string to IsYunshuMiBi.
            AddRadioGroup(builder, 304, OrdMain.IsYunshuMiBi, value => OrdMain.IsYunshuMiBi = value, () => OrdMain.IsYunshuMiBi, "密闭", "未密闭");
            builder.CloseElement();

            OpenFormRow(builder, 320, null, "<label>运输清洁</label>");
            // Cleanliness offers five options in the same way. Only the chosen option string is
            // written to IsYunshuQingJie.
            AddRadioGroup(builder, 324, OrdMain.IsYunshuQingJie, value => OrdMain.IsYunshuQingJie = value, () => OrdMain.IsYunshuQingJie, "清洁", "雨淋", "腐蚀", "污染", "其他不合格");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Extract picker: a header with a close button, a filter bar with keyword, date range,
        /// search and reset, a table of ExtractOrderList, a loading overlay and a totals footer.
        /// The search button and Enter in the keyword box both call LoadExtractOrders, while the
        /// filter inputs only set page fields.
        /// </summary>
        private void RenderExtractBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "extract-picker-header");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "extract-picker-title");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "extract-picker-title-icon");
            builder.OpenComponent<AntDesign.Icon>(6);
            builder.AddAttribute(7, "Type", "pull-request");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(8, "<span class=\"extract-picker-title-text\">从采购订单提取</span>");
            builder.AddMarkupContent(9, "<span class=\"extract-picker-title-hint\">仅显示已审核、未被提取的采购订单，选择后商品明细会填充到当前收货验收单</span>");
            builder.CloseElement();
            builder.OpenComponent<AntDesign.Button>(10);
            builder.AddAttribute(11, "Icon", "close");
            // The close button clears the same flag the drawer's OnClose clears, so both routes
            // end in the same state.
            builder.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ExtractModalVisible = false; }));
            builder.AddAttribute(13, "ChildContent", TextContent("关闭"));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "extract-picker-filter");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "filter-item");
            builder.AddMarkupContent(24, "<label>单号：</label>");
            builder.OpenComponent<AntDesign.Input<string>>(25);
            builder.AddAttribute(26, "Placeholder", "采购单号（支持模糊搜索）");
            builder.AddAttribute(27, "Style", "width: 220px;");
            builder.AddAttribute(28, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, LoadExtractOrders));
            builder.AddAttribute(29, "AllowClear", true);
            builder.AddAttribute(30, "Value", vExtractKeyword);
            builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vExtractKeyword = value));
            builder.AddAttribute(32, "ValueExpression", (Expression<Func<string>>)(() => vExtractKeyword));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "filter-item");
            builder.AddMarkupContent(42, "<label>采购日期：</label>");
            builder.OpenComponent<EditableDatePicker<DateTime?>>(43);
            builder.AddAttribute(44, "Style", "width: 140px;");
            builder.AddAttribute(45, "Format", "yyyy-MM-dd");
            builder.AddAttribute(46, "Placeholder", "开始日期");
            builder.AddAttribute(47, "Value", vExtractStartTime);
            builder.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vExtractStartTime = value));
            builder.CloseComponent();
            builder.AddMarkupContent(49, "<span style=\"color:#bfbfbf;\">~</span>");
            builder.OpenComponent<EditableDatePicker<DateTime?>>(50);
            builder.AddAttribute(51, "Style", "width: 140px;");
            builder.AddAttribute(52, "Format", "yyyy-MM-dd");
            builder.AddAttribute(53, "Placeholder", "结束日期");
            builder.AddAttribute(54, "Value", vExtractEndTime);
            builder.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vExtractEndTime = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "filter-actions");
            builder.OpenComponent<AntDesign.Button>(62);
            builder.AddAttribute(63, "Type", "primary");
            builder.AddAttribute(64, "Icon", "search");
            builder.AddAttribute(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadExtractOrders));
            builder.AddAttribute(66, "Loading", ExtractLoading);
            builder.AddAttribute(67, "ChildContent", TextContent("搜索"));
            builder.CloseComponent();
            builder.OpenComponent<AntDesign.Button>(68);
            builder.AddAttribute(69, "Icon", "reload");
            // Reset is handled by OnResetExtractFilterClick, separate from the search handler.
            builder.AddAttribute(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetExtractFilterClick));
            builder.AddAttribute(71, "ChildContent", TextContent("重置"));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "extract-picker-body");
            builder.OpenComponent<BootstrapBlazor.Components.Table<PurchaseSearchInfoDto>>(82);
            builder.AddAttribute(83, "ColumnMinWidth", 180);
            builder.AddAttribute(84, "Items", ExtractOrderList);
            builder.AddAttribute(85, "IsSort", "false");
            builder.AddAttribute(86, "IsBordered", true);
            builder.AddAttribute(87, "IsStriped", true);
            builder.AddAttribute(88, "ShowEmpty", true);
            builder.AddAttribute(89, "EmptyText", "暂无可提取的采购订单，请调整搜索条件后重试");
            builder.AddAttribute(90, "IsMultipleSelect", false);
            builder.AddAttribute(91, "ShowToolbar", false);
            builder.AddAttribute(92, "ShowSearch", false);
            builder.AddAttribute(93, "ShowExtendButtons", false);
            builder.AddAttribute(94, "ShowDefaultButtons", false);
            builder.AddAttribute(95, "IsPagination", false);
            builder.AddAttribute(96, "ClickToSelect", false);
            builder.AddAttribute(97, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(98, "Height", 0);
            builder.AddAttribute(99, "style", "height: 100%;");
            builder.AddAttribute(100, "TableColumns", (RenderFragment<PurchaseSearchInfoDto>)(context => columns => RenderExtractColumns(columns, context)));
            builder.CloseComponent();
            // While ExtractLoading is true, overlay markup is added after the table inside the
            // same body div; the search button's Loading uses the same flag.
            if (ExtractLoading)
            {
                builder.AddMarkupContent(101, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div> <span>加载中...</span></div></div>");
            }
            builder.CloseElement();

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "extract-picker-footer");
            builder.OpenElement(112, "span");
            builder.AddContent(113, "共 ");
            builder.OpenElement(114, "b");
            // Footer totals come from the current list. Two orders of 100.00 and 250.5, one with 3
            // detail lines and one with null Details, give 共 2, ¥350.50 and 合计品种 3, because null
            // Details counts as 0. N2 also adds group separators to larger sums.
            builder.AddContent(115, ExtractOrderList.Count);
            builder.CloseElement();
            builder.AddContent(116, " 条可提取订单");
            builder.CloseElement();
            builder.AddMarkupContent(117, "<span class=\"extract-picker-divider\">|</span>");
            builder.OpenElement(118, "span");
            builder.AddAttribute(119, "class", "amount-total");
            builder.AddContent(120, "合计金额 ");
            builder.OpenElement(121, "b");
            builder.AddMarkupContent(122, "¥");
            builder.AddContent(123, ExtractOrderList.Sum(p => p.TotalAmt).ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(124, "<span class=\"extract-picker-divider\">|</span>");
            builder.OpenElement(125, "span");
            builder.AddContent(126, "合计品种 ");
            builder.OpenElement(127, "b");
            builder.AddContent(128, ExtractOrderList.Sum(p => p.Details?.Count ?? 0));
            builder.CloseElement();
            builder.AddContent(129, " 个");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Both the 品种 / 数量 column and the 总金额 column bind Field to TotalAmt; their templates
        /// decide what appears. The supplier column passes a null width, so no Width is set. Only
        /// the fixed, centred 操作 column acts, handing its row to OnExtractOrderClick.
        /// </summary>
        private void RenderExtractColumns(RenderTreeBuilder builder, PurchaseSearchInfoDto context)
        {
            AddTableColumn<PurchaseSearchInfoDto, string>(builder, 0, "采购单号", 170, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo,
                template: column => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "extract-orderno-cell");
                    cell.AddContent(2, column.Row.OrderNo);
                    cell.CloseElement();
                });

            // The order date is shown as yyyy-MM-dd through an inline template.
            AddTableColumn<PurchaseSearchInfoDto, DateTime>(builder, 10, "采购日期", 105, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
                template: column => cell => cell.AddContent(0, column.Row.OrderTime.ToString("yyyy-MM-dd")));

            AddTableColumn<PurchaseSearchInfoDto, string>(builder, 20, "供货商", null, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);

            AddTableColumn<PurchaseSearchInfoDto, string>(builder, 30, "采购员", 85, context.PurchaserName, value => context.PurchaserName = value, () => context.PurchaserName);

            AddTableColumn<PurchaseSearchInfoDto, decimal>(builder, 40, "品种 / 数量", 100, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
                template: column => cell =>
                {
                    // Details with PurchaseQuantity 10 and 5 show "2 / 15", and null Details show
                    // "0 / 0". The "0.##" format drops trailing zeros, so 12.50 shows as 12.5.
                    var details = column.Row.Details;
                    var kindCount = details?.Count ?? 0;
                    var totalQuantity = details?.Sum(d => d.PurchaseQuantity) ?? 0;
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "extract-metric-count");
                    cell.AddContent(2, kindCount);
                    cell.CloseElement();
                    cell.AddMarkupContent(3, "<span class=\"extract-metric-divider\">/</span>");
                    cell.OpenElement(4, "span");
                    cell.AddAttribute(5, "class", "extract-metric-qty");
                    cell.AddContent(6, totalQuantity.ToString("0.##"));
                    cell.CloseElement();
                });

            AddTableColumn<PurchaseSearchInfoDto, decimal>(builder, 50, "总金额", 115, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
                template: column => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "extract-metric-amount");
                    cell.AddMarkupContent(2, "¥");
                    cell.AddContent(3, column.Row.TotalAmt.ToString("N2"));
                    cell.CloseElement();
                }, align: Alignment.Right);

            AddTableColumn<PurchaseSearchInfoDto, string>(builder, 60, "审核人", 85, context.AuditorName, value => context.AuditorName = value, () => context.AuditorName);

            AddTableColumn<PurchaseSearchInfoDto, string>(builder, 70, "备注", 160, context.Remark, value => context.Remark = value, () => context.Remark,
                template: column => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "extract-remark-cell");
                    cell.AddAttribute(2, "title", column.Row.Remark);
                    // Blank or whitespace remarks display an em dash, while the title attribute
                    // receives the raw remark.
                    cell.AddContent(3, string.IsNullOrWhiteSpace(column.Row.Remark) ? "—" : column.Row.Remark);
                    cell.CloseElement();
                });

            AddTableColumn<PurchaseSearchInfoDto, Guid>(builder, 80, "操作", 80, context.Id, value => context.Id = value, () => context.Id,
                template: column => cell =>
                {
                    cell.OpenElement(0, "a");
                    cell.AddAttribute(1, "class", "btn-action-extract");
                    // The anchor's onclick takes an EventCallback; the captured column.Row tells
                    // OnExtractOrderClick which order to pull lines from.
                    cell.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExtractOrderClick(column.Row)));
                    cell.AddMarkupContent(3, "提取");
                    cell.CloseElement();
                }, isFixed: true, align: Alignment.Center);
        }

        /// <summary>
        /// Emits one TableColumn at fixed offsets: +1 Text, +2 Fixed, +3 Width, +4 Align, +5 Field,
        /// +6 FieldChanged, +7 FieldExpression, +8 Template. Skipped optional attributes keep their
        /// offsets, so each call reserves nine numbers and bases must sit at least nine apart; the
        /// callers use ten.
        /// </summary>
        private void AddTableColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<TItem, TType>> template = null, bool isFixed = false, Alignment? align = null)
        {
            builder.OpenComponent<TableColumn<TItem, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            // A false isFixed, null width, null align or null template omits that attribute, so
            // the column keeps the component's defaults.
            if (isFixed)
            {
                builder.AddAttribute(sequence + 2, "Fixed", true);
            }
            if (width.HasValue)
            {
                builder.AddAttribute(sequence + 3, "Width", width.Value);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(sequence + 4, "Align", align.Value);
            }
            // Field, setter and expression all refer to the context row the table passes into
            // TableColumns, not to a row fixed at build time.
            builder.AddAttribute(sequence + 5, "Field", field);
            builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(sequence + 8, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Integer input with a minimum of 0, bound through Value, ValueChanged and
        /// ValueExpression. A null onChange adds no OnChange attribute and leaves offset +3 unused;
        /// a non-null one is called with no arguments, ignoring the new value.
        /// </summary>
        private void AddQuantityInput(RenderTreeBuilder builder, int sequence, int value, Action<int> setValue, Expression<Func<int>> valueExpression, Action onChange)
        {
            builder.OpenComponent<AntDesign.InputNumber<int>>(sequence);
            builder.AddAttribute(sequence + 1, "Min", 0);
            builder.AddAttribute(sequence + 2, "Style", "width: 100%;");
            if (onChange != null)
            {
                builder.AddAttribute(sequence + 3, "OnChange", EventCallback.Factory.Create<int>(this, _ => onChange()));
            }
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            builder.AddAttribute(sequence + 6, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Nullable decimal input from 0 to 100 with two decimals, disabled when read-only. The
        /// bounds are cast to decimal? so they match the component's type argument.
        /// </summary>
        private void AddHumidityInput(RenderTreeBuilder builder, int sequence, decimal? value, Action<decimal?> setValue, Expression<Func<decimal?>> valueExpression)
        {
            builder.OpenComponent<AntDesign.InputNumber<decimal?>>(sequence);
            builder.AddAttribute(sequence + 1, "Min", (decimal?)0m);
            builder.AddAttribute(sequence + 2, "Max", (decimal?)100m);
            builder.AddAttribute(sequence + 3, "Precision", 2);
            builder.AddAttribute(sequence + 4, "Style", "width: 100%;");
            builder.AddAttribute(sequence + 5, "Disabled", IsReadonly);
            builder.AddAttribute(sequence + 6, "Value", value);
            builder.AddAttribute(sequence + 7, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, setValue));
            builder.AddAttribute(sequence + 8, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Plain text input, disabled when read-only; all free-text cold-chain fields go through
        /// it.
        /// </summary>
        private void AddTextInput(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<AntDesign.Input<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Disabled", IsReadonly);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Nullable date picker formatted yyyy-MM-dd and disabled when read-only. Unlike the other
        /// helpers, it takes no value expression.
        /// </summary>
        private void AddNullableDatePicker(RenderTreeBuilder builder, int sequence, DateTime? value, Action<DateTime?> setValue)
        {
            builder.OpenComponent<EditableDatePicker<DateTime?>>(sequence);
            builder.AddAttribute(sequence + 1, "Style", "width: 100%");
            builder.AddAttribute(sequence + 2, "Disabled", IsReadonly);
            builder.AddAttribute(sequence + 3, "Format", "yyyy-MM-dd");
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Solid button-style radio group, disabled when read-only. Each option string is both the
        /// value and the label.
        /// </summary>
        private void AddRadioGroup(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression, params string[] options)
        {
            builder.OpenComponent<AntDesign.RadioGroup<string>>(sequence);
            builder.AddAttribute(sequence + 1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
            builder.AddAttribute(sequence + 2, "Class", "audit-status-radio");
            builder.AddAttribute(sequence + 3, "Disabled", IsReadonly);
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 6, "ValueExpression", valueExpression);
            builder.AddAttribute(sequence + 7, "ChildContent", (RenderFragment)(group =>
            {
                // The loop reuses sequence 0 for every radio, which Blazor accepts for frames
                // repeated by a loop. An empty options list renders an empty group.
                foreach (var option in options)
                {
                    group.OpenComponent<AntDesign.Radio<string>>(0);
                    group.AddAttribute(1, "RadioButton", true);
                    group.AddAttribute(2, "Value", option);
                    group.AddAttribute(3, "ChildContent", TextContent(option));
                    group.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// A clearable select in which each dictionary entry's Value serves as both the option
        /// value and its label, so the stored string is exactly what the user sees.
        /// </summary>
        private void AddDictSelect(RenderTreeBuilder builder, int sequence, string style, string value, Action<string> setValue, Expression<Func<string>> valueExpression, IEnumerable<DatalibEntity> options)
        {
            builder.OpenComponent<AntDesign.Select<string, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Style", style);
            builder.AddAttribute(sequence + 2, "AllowClear", true);
            builder.AddAttribute(sequence + 3, "Placeholder", "选择");
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 6, "ValueExpression", valueExpression);
            builder.AddAttribute(sequence + 7, "SelectOptions", (RenderFragment)(list =>
            {
                // Options are enumerated each time the select renders its option list, so the
                // dictionary passed in is read at that point.
                foreach (var option in options)
                {
                    list.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                    list.AddAttribute(1, "Value", option.Value);
                    list.AddAttribute(2, "Label", option.Value);
                    list.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps UserDropListSelector, whose binding pair is EditValue/EditValueChanged rather than
        /// Value/ValueChanged. It is disabled when read-only and writes from sequence through
        /// sequence+4.
        /// </summary>
        private void AddUserSelector(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> setValue)
        {
            builder.OpenComponent<UserDropListSelector>(sequence);
            builder.AddAttribute(sequence + 1, "Placeholder", placeholder);
            builder.AddAttribute(sequence + 2, "Disabled", IsReadonly);
            builder.AddAttribute(sequence + 3, "EditValue", value);
            builder.AddAttribute(sequence + 4, "EditValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Small primary icon button inside a SpaceItem. onClick is a Func&lt;Task&gt;, so the
        /// EventCallback awaits the handler's task.
        /// </summary>
        private void AddSmallPrimaryButton(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick, string text)
        {
            AddSpaceItem(builder, sequence, item =>
            {
                item.OpenComponent<AntDesign.Button>(0);
                item.AddAttribute(1, "Type", "primary");
                item.AddAttribute(2, "Size", "small");
                item.AddAttribute(3, "Icon", icon);
                item.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                item.AddAttribute(5, "ChildContent", TextContent(text));
                item.CloseComponent();
            });
        }

        /// <summary>
        /// Wraps content in a SpaceItem at sequence and sequence+1; callers step their bases by
        /// ten.
        /// </summary>
        private static void AddSpaceItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<AntDesign.SpaceItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment instead of writing immediately, so it can be nested as a SpaceItem's
        /// content. PermView receives the action string and the inner content unchanged.
        /// </summary>
        private static RenderFragment PermViewContent(string action, RenderFragment content) => builder =>
        {
            builder.OpenComponent<PermView>(0);
            builder.AddAttribute(1, "Action", action);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        };

        /// <summary>
        /// The icon takes sequences 0–2, because AddOutlineIcon writes three numbers, and the label
        /// span follows at 3–4.
        /// </summary>
        private static RenderFragment IconLabel(string iconType, string text) => builder =>
        {
            AddOutlineIcon(builder, 0, iconType);
            builder.OpenElement(3, "span");
            builder.AddContent(4, text);
            builder.CloseElement();
        };

        /// <summary>
        /// Writes a single text node; unlike AddMarkupContent, the string is rendered as text, not
        /// parsed as markup.
        /// </summary>
        private static RenderFragment TextContent(string text) => builder => builder.AddContent(0, text);

        /// <summary>
        /// Outline-themed icon written at sequence through sequence+2.
        /// </summary>
        private static void AddOutlineIcon(RenderTreeBuilder builder, int sequence, string iconType)
        {
            builder.OpenComponent<AntDesign.Icon>(sequence);
            builder.AddAttribute(sequence + 1, "Type", iconType);
            builder.AddAttribute(sequence + 2, "Theme", "outline");
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens a form-row div, writes the label as raw markup and leaves the div open. The caller
        /// adds the control starting at sequence+4 and must call CloseElement.
        /// </summary>
        private static void OpenFormRow(RenderTreeBuilder builder, int sequence, string style, string labelMarkup)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "promo-v2-form-row");
            if (style != null)
            {
                builder.AddAttribute(sequence + 2, "style", style);
            }
            builder.AddMarkupContent(sequence + 3, labelMarkup);
        }

        /// <summary>
        /// Opens a two-column grid div at sequence and sequence+1 and leaves it open; callers close
        /// it after adding two form rows.
        /// </summary>
        private static void OpenGridRow(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "style", "display:grid; grid-template-columns: 1fr 1fr; gap:12px;");
        }

        /// <summary>
        /// One label/value row written from sequence through sequence+7. valueClass lets the audit
        /// remark use "value wrap" while the other rows use "value".
        /// </summary>
        private static void AddMetaRow(RenderTreeBuilder builder, int sequence, string label, string value, string valueClass)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "osc-row");
            builder.OpenElement(sequence + 2, "span");
            builder.AddAttribute(sequence + 3, "class", "label");
            builder.AddContent(sequence + 4, label);
            builder.CloseElement();
            builder.OpenElement(sequence + 5, "span");
            builder.AddAttribute(sequence + 6, "class", valueClass);
            builder.AddContent(sequence + 7, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
