/*
 * Shows one supplier's first-approval record, lets staff fill in the approval views, and then
 * approve, reject or only save them. The class builds its render tree by hand: a shared page
 * layout gets three fragments (title bar, main body, right panel), and each fragment reads the
 * same component state. OnInitializedAsync loads the supplier through SupplierDal, maps it into
 * SupplierForm, and copies its nine approval fields into ApprovalForm. The inputs edit
 * ApprovalForm only. The three action handlers send its views and flags back through SupplierDal,
 * with the Saving flag putting the buttons into their loading state while a call runs. Until
 * loading finishes, SupplierForm is null, so every fragment checks it before reading supplier
 * data.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

/// <summary>
/// The guid constraint means only a path whose last segment parses as a Guid reaches this page, and
/// that value binds to Id.
/// </summary>
[Route("/management/supplier/first-approval/edit/{Id:guid}")]
public class SupplierFirstApprovalEdit : ComponentBase
{
    /// <summary>
    /// Key of the supplier being approved. Set from the route before OnInitializedAsync runs, then
    /// passed unchanged to every SupplierDal call in this class.
    /// </summary>
    [Parameter] public Guid Id { get; set; }
    /// <summary>
    /// Data access for the page: the initial load and the three approval writes. Each call here is
    /// wrapped in Task.Run, so its methods are invoked as synchronous calls on a pool thread.
    /// </summary>
    [Inject] private Jalvanor.Erp.Dals.SupplierDal SupplierDal { get; set; }
    /// <summary>
    /// Shows the success and error toasts after loading and after each action. Its calls are
    /// awaited before the page navigates away.
    /// </summary>
    [Inject] private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Read-only copy of the supplier, mapped from the loaded entity. Null until loading completes,
    /// and null for good when no entity is found; the title buttons, the tabs and the right-panel
    /// tags all depend on it being non-null.
    /// </summary>
    private SupplierDto? SupplierForm;
    /// <summary>
    /// True while an approve, reject or save call is in flight. It is bound to the Loading
    /// attribute of all three action buttons, so one flag covers every action.
    /// </summary>
    private bool Saving;
    /// <summary>
    /// Editable approval state that all inputs bind to and that the action handlers read. It is
    /// seeded once from SupplierForm and lives outside the inputs, so switching tabs and rendering
    /// the form again keeps any edits.
    /// </summary>
    private ApprovalFormModel ApprovalForm = new();
    /// <summary>
    /// Selected tab key: "1" shows the supplier detail cards and "2" shows the approval form. Any
    /// other value would render neither panel, since BuildMainBody compares against exactly these
    /// two strings.
    /// </summary>
    private string ActiveTab = "1";

    /// <summary>
    /// Passes three render fragments to the layout component instead of markup. Each fragment is a
    /// method that is called again on every render, so each one always reads the current state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers identify each frame's source position for Blazor's diffing. Keep every
        // number fixed to its call site and unique within its builder; reusing or shuffling them
        // makes the renderer match the wrong frames and rebuild subtrees.
        builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.EditPageLayoutMainBodyAndRightPanel>(0);
        builder.AddAttribute(1, "Title", (RenderFragment)BuildTitle);
        // The sequence numbers 57 and 369 continue from where BuildTitle and BuildMainBody end
        // their own numbering, so each number in the class appears at only one call site.
        builder.AddAttribute(57, "MainBody", (RenderFragment)BuildMainBody);
        builder.AddAttribute(369, "RightPanel", (RenderFragment)BuildRightPanel);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the header: a back button, the heading with the supplier name, a flexible spacer, and
    /// the action buttons. The action buttons appear only after the supplier has loaded.
    /// </summary>
    private void BuildTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(2);
        // Icon-only back button. It uses the same handler as the Cancel button below, so both
        // leave the page without saving.
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(4, "Type", "text");
        builder.AddAttribute(5, "Size", "large");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(7, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n        ");
        builder.OpenElement(9, "h2");
        builder.AddAttribute(10, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
        builder.AddMarkupContent(11, "首营审批 - ");
        // Before loading, or when the supplier has no name, the heading shows only its fixed
        // prefix and no null is passed to AddContent.
        builder.AddContent(12, SupplierForm?.SupplierName ?? "");
        builder.CloseElement();
        // The empty flex:1 div takes up the free width, which pushes the Space group of buttons to
        // the right end of the header.
        builder.AddMarkupContent(13, "\r\n        <div style=\"flex:1;\"></div>");
        // The action buttons are only rendered once a supplier is loaded, so none of the handlers
        // can fire while SupplierForm is null.
        if (SupplierForm != null)
        {
            builder.OpenComponent<Space>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<SpaceItem>(16);
                space.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(18);
                    // Cancel sits outside any PermView wrapper, unlike the three buttons after it.
                    item.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
                    item.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(21, "取消")));
                    item.CloseComponent();
                }));
                space.CloseComponent();
                space.AddMarkupContent(22, "\r\n                ");
                space.OpenComponent<SpaceItem>(23);
                space.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    // Each of the three action buttons is wrapped in its own PermView with Action
                    // set to "Audit"; the Cancel button is the only one left unwrapped.
                    item.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(25);
                    item.AddAttribute(26, "Action", "Audit");
                    item.AddAttribute(27, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<Button>(28);
                        // Saves the views without changing approval state; see OnSaveClick.
                        perm.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                        // All three action buttons read the same Saving flag, so a running save,
                        // approve or reject shows all of them as loading at once.
                        perm.AddAttribute(30, "Loading", Saving);
                        perm.AddAttribute(31, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(32, "仅保存意见")));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
                space.AddMarkupContent(33, "\r\n                ");
                space.OpenComponent<SpaceItem>(34);
                space.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(36);
                    item.AddAttribute(37, "Action", "Audit");
                    item.AddAttribute(38, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<Button>(39);
                        perm.AddAttribute(40, "Type", "primary");
                        // The primary button, which calls ApproveSupplier through OnApproveClick
                        // and then returns to the list.
                        perm.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApproveClick));
                        perm.AddAttribute(42, "Loading", Saving);
                        perm.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(44, "通过审批")));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
                space.AddMarkupContent(45, "\r\n                ");
                space.OpenComponent<SpaceItem>(46);
                space.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(48);
                    item.AddAttribute(49, "Action", "Audit");
                    item.AddAttribute(50, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<Button>(51);
                        // Danger styling marks the reject action. It sends the same six form
                        // values as approve, but through RejectSupplier.
                        perm.AddAttribute(52, "Danger", true);
                        perm.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRejectClick));
                        perm.AddAttribute(54, "Loading", Saving);
                        perm.AddAttribute(55, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(56, "拒绝")));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders a placeholder until the supplier is loaded, then a two-button tab bar and the panel
    /// for ActiveTab. The tab bar is plain HTML buttons, not a tab component, so the selected tab
    /// exists only in the ActiveTab field.
    /// </summary>
    private void BuildMainBody(RenderTreeBuilder builder)
    {
        // Covers both the wait for OnInitializedAsync and the case where no supplier was found. In
        // the second case SupplierForm stays null, so this text stays on screen.
        if (SupplierForm == null)
        {
            builder.AddMarkupContent(368, "<div style=\"text-align: center; color: #d9d9d9; padding: 32px;\">加载中...</div>");
            return;
        }

        // PillTabCls adds the "active" class to the button whose key equals ActiveTab.
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "pill-tab-nav");
        builder.AddAttribute(60, "style", "margin-bottom:12px;");
        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", PillTabCls("1"));
        // Clicking only assigns ActiveTab. Because the callback is created with this component as
        // its receiver, Blazor re-renders the component afterwards and the other panel replaces
        // the current one.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = "1"));
        builder.AddMarkupContent(64, "供货商信息");
        builder.CloseElement();
        builder.AddMarkupContent(65, "\r\n                ");
        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "class", PillTabCls("2"));
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = "2"));
        builder.AddMarkupContent(69, "审批操作");
        builder.CloseElement();
        builder.CloseElement();

        // Four read-only cards: main information, basic information, business scope, and
        // certification. Each field is a label above a value.
        if (ActiveTab == "1")
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "promo-v2-card");
            builder.AddAttribute(72, "style", "margin-bottom:12px;");
            builder.AddMarkupContent(73, "<div class=\"promo-v2-card-header\">主要信息</div>\r\n                    ");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "promo-v2-card-body");
            builder.OpenElement(76, "div");
            // Three equal columns, so the six fields of this card fill two rows.
            builder.AddAttribute(77, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; padding:16px 20px;");
            builder.OpenElement(78, "div");
            builder.AddMarkupContent(79, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">供货商编码</label>\r\n                                ");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "style", "font-size: 13px; color: #1a1a2e;");
            // Every text field falls back to "-" when it is null, so empty values still take up a
            // grid cell and the layout stays aligned.
            builder.AddContent(82, SupplierForm.SupplierCode ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n                            ");
            builder.OpenElement(84, "div");
            builder.AddMarkupContent(85, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">供货商名称</label>\r\n                                ");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(88, SupplierForm.SupplierName ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n                            ");
            builder.OpenElement(90, "div");
            builder.AddMarkupContent(91, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">供货单位简码</label>\r\n                                ");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(94, SupplierForm.SupplierDoCode ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n                            ");
            builder.OpenElement(96, "div");
            builder.AddMarkupContent(97, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">经营许可证号</label>\r\n                                ");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(100, SupplierForm.BusinessLicenseNumber ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(101, "\r\n                            ");
            builder.OpenElement(102, "div");
            builder.AddMarkupContent(103, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">供货商类型</label>\r\n                                ");
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(106, SupplierForm.SupplierType ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(107, "\r\n                            ");
            builder.OpenElement(108, "div");
            builder.AddMarkupContent(109, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">资料状态</label>\r\n                                ");
            // DataStatus is shown as a coloured tag. Colour and text come from GetStatusColor and
            // GetStatusText; the right panel uses the same pair for the same field.
            builder.OpenComponent<Tag>(110);
            builder.AddAttribute(111, "Color", GetStatusColor(SupplierForm.DataStatus));
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(tag => tag.AddContent(113, GetStatusText(SupplierForm.DataStatus))));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "promo-v2-card");
            builder.AddAttribute(116, "style", "margin-bottom:12px;");
            builder.AddMarkupContent(117, "<div class=\"promo-v2-card-header\">基本信息</div>\r\n                    ");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "promo-v2-card-body");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; padding:16px 20px;");
            builder.OpenElement(122, "div");
            builder.AddMarkupContent(123, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">统一社会信用代码</label>\r\n                                ");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "style", "font-size: 13px; color: #1a1a2e;");
            // CocialCreditCode is the DTO member's name as it stands. Renaming it here would also
            // require the DTO to change.
            builder.AddContent(126, SupplierForm.CocialCreditCode ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(127, "\r\n                            ");
            builder.OpenElement(128, "div");
            builder.AddMarkupContent(129, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">经济性质</label>\r\n                                ");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(132, SupplierForm.EconomicNature ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(133, "\r\n                            ");
            builder.OpenElement(134, "div");
            builder.AddMarkupContent(135, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">注册资金</label>\r\n                                ");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(138, SupplierForm.RegisteredCapital ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(139, "\r\n                            ");
            builder.OpenElement(140, "div");
            builder.AddMarkupContent(141, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业法人代表</label>\r\n                                ");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(144, SupplierForm.LegalRepresentative ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(145, "\r\n                            ");
            builder.OpenElement(146, "div");
            builder.AddMarkupContent(147, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业负责人</label>\r\n                                ");
            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(150, SupplierForm.Manager ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(151, "\r\n                            ");
            builder.OpenElement(152, "div");
            builder.AddMarkupContent(153, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">质量负责人</label>\r\n                                ");
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(156, SupplierForm.QualityManager ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(157, "\r\n                            ");
            builder.OpenElement(158, "div");
            builder.AddMarkupContent(159, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业注册地址</label>\r\n                                ");
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(162, SupplierForm.CompanyRegisterAddress ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(163, "\r\n                            ");
            builder.OpenElement(164, "div");
            builder.AddMarkupContent(165, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">联系人(业务员)</label>\r\n                                ");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(168, SupplierForm.ContactSalesperson ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(169, "\r\n                            ");
            builder.OpenElement(170, "div");
            builder.AddMarkupContent(171, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">业务员联系方式</label>\r\n                                ");
            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(174, SupplierForm.SalespersonContactMethod ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(175, "\r\n                            ");
            builder.OpenElement(176, "div");
            builder.AddMarkupContent(177, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业联系人</label>\r\n                                ");
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(180, SupplierForm.ContactPerson ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(181, "\r\n                            ");
            builder.OpenElement(182, "div");
            builder.AddMarkupContent(183, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业联系电话</label>\r\n                                ");
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(186, SupplierForm.ContactPersonPhone ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(187, "\r\n                            ");
            builder.OpenElement(188, "div");
            builder.AddMarkupContent(189, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">企业经营方式</label>\r\n                                ");
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(192, SupplierForm.CompanyOperationMode ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(193, "\r\n                            ");
            builder.OpenElement(194, "div");
            builder.AddMarkupContent(195, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">开户行</label>\r\n                                ");
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(198, SupplierForm.BankName ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(199, "\r\n                            ");
            builder.OpenElement(200, "div");
            builder.AddMarkupContent(201, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">银行账号</label>\r\n                                ");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(204, SupplierForm.BankAccount ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "promo-v2-card");
            builder.AddAttribute(207, "style", "margin-bottom:12px;");
            builder.AddMarkupContent(208, "<div class=\"promo-v2-card-header\">经营范围</div>\r\n                    ");
            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "promo-v2-card-body");
            builder.OpenElement(211, "div");
            // Single column, because the scope texts can be long and each gets the full card
            // width.
            builder.AddAttribute(212, "style", "display: grid; grid-template-columns: repeat(1, 1fr); gap: 16px; padding:16px 20px;");
            builder.OpenElement(213, "div");
            builder.AddMarkupContent(214, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">经营范围</label>\r\n                                ");
            builder.OpenElement(215, "div");
            builder.AddAttribute(216, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(217, SupplierForm.BusinessScope ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(218, "\r\n                            ");
            builder.OpenElement(219, "div");
            builder.AddMarkupContent(220, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">其它经营范围</label>\r\n                                ");
            builder.OpenElement(221, "div");
            builder.AddAttribute(222, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(223, SupplierForm.BusinessScopeOther ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(224, "div");
            builder.AddAttribute(225, "class", "promo-v2-card");
            builder.AddMarkupContent(226, "<div class=\"promo-v2-card-header\">认证信息</div>\r\n                    ");
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "promo-v2-card-body");
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; padding:16px 20px;");
            builder.OpenElement(231, "div");
            builder.AddMarkupContent(232, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">GSP认证情况</label>\r\n                                ");
            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(235, SupplierForm.GSPCertify ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(236, "\r\n                            ");
            builder.OpenElement(237, "div");
            builder.AddMarkupContent(238, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">通过GSP</label>\r\n                                ");
            builder.OpenComponent<Tag>(239);
            // Boolean certificate flags are shown as tags instead of text: green with the yes
            // label when true, the default colour with the no label when false.
            builder.AddAttribute(240, "Color", SupplierForm.IsPostGSP ? "green" : "default");
            builder.AddAttribute(241, "ChildContent", (RenderFragment)(tag => tag.AddContent(242, SupplierForm.IsPostGSP ? "是" : "否")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(243, "\r\n                            ");
            builder.OpenElement(244, "div");
            builder.AddMarkupContent(245, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">GMP认证情况</label>\r\n                                ");
            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "style", "font-size: 13px; color: #1a1a2e;");
            builder.AddContent(248, SupplierForm.GMPCertify ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(249, "\r\n                            ");
            builder.OpenElement(250, "div");
            builder.AddMarkupContent(251, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">通过GMP</label>\r\n                                ");
            builder.OpenComponent<Tag>(252);
            builder.AddAttribute(253, "Color", SupplierForm.IsPostGMP ? "green" : "default");
            builder.AddAttribute(254, "ChildContent", (RenderFragment)(tag => tag.AddContent(255, SupplierForm.IsPostGMP ? "是" : "否")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(256, "\r\n                            ");
            builder.OpenElement(257, "div");
            builder.AddMarkupContent(258, "<label style=\"display: block; font-size: 13px; font-weight: 500; color: #8c8c8c; margin-bottom: 4px;\">是否通过首营审批</label>\r\n                                ");
            builder.OpenComponent<Tag>(259);
            // This flag uses orange rather than the default colour for false. The right panel
            // reads the same field but shows a different false label.
            builder.AddAttribute(260, "Color", SupplierForm.IsFirstApv ? "green" : "orange");
            builder.AddAttribute(261, "ChildContent", (RenderFragment)(tag => tag.AddContent(262, SupplierForm.IsFirstApv ? "已通过" : "未通过")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The approval tab. Its Form and inputs are built only while this tab is selected, but
        // their values live in ApprovalForm, so leaving and returning keeps them.
        if (ActiveTab == "2")
        {
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "promo-v2-card");
            builder.AddMarkupContent(265, "<div class=\"promo-v2-card-header\">审批意见填写</div>\r\n                    ");
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "promo-v2-card-body");
            builder.AddAttribute(268, "style", "padding:16px 20px;");
            // An AntDesign Form with vertical layout, so each label sits above its input. No
            // submit handler is attached; saving happens only through the header buttons.
            builder.OpenComponent<Form<ApprovalFormModel>>(269);
            // The same object the inputs write to and the handlers read, so the Form and this
            // component always see the same values.
            builder.AddAttribute(270, "Model", ApprovalForm);
            builder.AddAttribute(271, "Layout", "vertical");
            // The template ignores its context argument and returns BuildApprovalForm, which binds
            // straight to the ApprovalForm field. This works because that field is also the Form's
            // Model.
            builder.AddAttribute(272, "ChildContent", (RenderFragment<ApprovalFormModel>)(context => BuildApprovalForm));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Three identical sections (business, quality, manager), each with a name input, a view text
    /// area and a pass/fail switch, laid out in a three-column grid. The bindings are written out
    /// by hand, so each input needs a matching Value, ValueChanged and ValueExpression trio.
    /// </summary>
    private void BuildApprovalForm(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(273, "<h4 style=\"font-size: 13px; font-weight: bold; color: #262626; margin-bottom: 16px; padding-bottom: 8px; border-bottom: 1px solid #e8e8e8;\">业务部门审批</h4>\r\n                            ");
        builder.OpenElement(274, "div");
        builder.AddAttribute(275, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; margin-bottom: 24px;");
        builder.OpenComponent<FormItem>(276);
        builder.AddAttribute(277, "Label", "采购负责人");
        builder.AddAttribute(278, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Input<string>>(279);
            item.AddAttribute(280, "Placeholder", "请输入");
            // Binding by hand: Value supplies the current text, and ValueChanged writes the new
            // text back into ApprovalForm.
            item.AddAttribute(281, "Value", ApprovalForm.BusinessManagerName);
            // The callback targets this component, so each keystroke that commits a value makes
            // the page render again. This is why the right-panel tags follow the switches live.
            item.AddAttribute(282, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.BusinessManagerName = value));
            // ValueExpression names the bound property so the form can identify the field. It has
            // to point to the same property that Value and ValueChanged use.
            item.AddAttribute(283, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.BusinessManagerName));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(284, "\r\n                                ");
        builder.OpenComponent<FormItem>(285);
        builder.AddAttribute(286, "Label", "审批意见");
        builder.AddAttribute(287, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TextArea>(288);
            // Blazor assigns attribute values to parameters without converting numbers, so the
            // unsigned literal matches the type of the text area's Rows parameter; a plain int
            // would not be accepted there.
            item.AddAttribute(289, "Rows", 2u);
            item.AddAttribute(290, "Placeholder", "请输入审批意见");
            item.AddAttribute(291, "Value", ApprovalForm.BusinessView);
            item.AddAttribute(292, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.BusinessView = value));
            item.AddAttribute(293, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.BusinessView));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(294, "\r\n                                ");
        builder.OpenComponent<FormItem>(295);
        builder.AddAttribute(296, "Label", "业务部门审批");
        builder.AddAttribute(297, "ChildContent", (RenderFragment)(item =>
        {
            // Toggle for the business department result, with labels for the checked and unchecked
            // states. Its value is the same flag that the right panel's business tag reads.
            item.OpenComponent<Switch>(298);
            item.AddAttribute(299, "CheckedChildren", "通过");
            item.AddAttribute(300, "UnCheckedChildren", "不通过");
            item.AddAttribute(301, "Value", ApprovalForm.IsBusinessAuditSuccess);
            item.AddAttribute(302, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ApprovalForm.IsBusinessAuditSuccess = value));
            item.AddAttribute(303, "ValueExpression", (Expression<Func<bool>>)(() => ApprovalForm.IsBusinessAuditSuccess));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(304, "\r\n\r\n                            \r\n                            ");

        // Same structure as the business section, bound to the quality fields of ApprovalForm.
        builder.AddMarkupContent(305, "<h4 style=\"font-size: 13px; font-weight: bold; color: #262626; margin-bottom: 16px; padding-bottom: 8px; border-bottom: 1px solid #e8e8e8;\">质量管理部门审批</h4>\r\n                            ");
        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; margin-bottom: 24px;");
        builder.OpenComponent<FormItem>(308);
        builder.AddAttribute(309, "Label", "质量管理负责人");
        builder.AddAttribute(310, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Input<string>>(311);
            item.AddAttribute(312, "Placeholder", "请输入");
            item.AddAttribute(313, "Value", ApprovalForm.QualityAuditPersonName);
            item.AddAttribute(314, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.QualityAuditPersonName = value));
            item.AddAttribute(315, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.QualityAuditPersonName));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(316, "\r\n                                ");
        builder.OpenComponent<FormItem>(317);
        builder.AddAttribute(318, "Label", "审批意见");
        builder.AddAttribute(319, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TextArea>(320);
            item.AddAttribute(321, "Rows", 2u);
            item.AddAttribute(322, "Placeholder", "请输入审批意见");
            item.AddAttribute(323, "Value", ApprovalForm.QualityView);
            item.AddAttribute(324, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.QualityView = value));
            item.AddAttribute(325, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.QualityView));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(326, "\r\n                                ");
        builder.OpenComponent<FormItem>(327);
        builder.AddAttribute(328, "Label", "质量部门审批");
        builder.AddAttribute(329, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Switch>(330);
            item.AddAttribute(331, "CheckedChildren", "通过");
            item.AddAttribute(332, "UnCheckedChildren", "不通过");
            item.AddAttribute(333, "Value", ApprovalForm.IsQualityAuditSuccess);
            item.AddAttribute(334, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ApprovalForm.IsQualityAuditSuccess = value));
            item.AddAttribute(335, "ValueExpression", (Expression<Func<bool>>)(() => ApprovalForm.IsQualityAuditSuccess));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(336, "\r\n\r\n                            \r\n                            ");

        // Same structure again, bound to the manager fields. It is the last section, and its
        // closing div ends the form body.
        builder.AddMarkupContent(337, "<h4 style=\"font-size: 13px; font-weight: bold; color: #262626; margin-bottom: 16px; padding-bottom: 8px; border-bottom: 1px solid #e8e8e8;\">企业负责人审批</h4>\r\n                            ");
        builder.OpenElement(338, "div");
        builder.AddAttribute(339, "style", "display: grid; grid-template-columns: repeat(3, 1fr); gap: 24px; margin-bottom: 24px;");
        builder.OpenComponent<FormItem>(340);
        builder.AddAttribute(341, "Label", "企业负责人");
        builder.AddAttribute(342, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Input<string>>(343);
            item.AddAttribute(344, "Placeholder", "请输入");
            item.AddAttribute(345, "Value", ApprovalForm.ManagerPersonName);
            item.AddAttribute(346, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.ManagerPersonName = value));
            item.AddAttribute(347, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.ManagerPersonName));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(348, "\r\n                                ");
        builder.OpenComponent<FormItem>(349);
        builder.AddAttribute(350, "Label", "审批意见");
        builder.AddAttribute(351, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TextArea>(352);
            item.AddAttribute(353, "Rows", 2u);
            item.AddAttribute(354, "Placeholder", "请输入审批意见");
            item.AddAttribute(355, "Value", ApprovalForm.ManagerView);
            item.AddAttribute(356, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ApprovalForm.ManagerView = value));
            item.AddAttribute(357, "ValueExpression", (Expression<Func<string>>)(() => ApprovalForm.ManagerView));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(358, "\r\n                                ");
        builder.OpenComponent<FormItem>(359);
        builder.AddAttribute(360, "Label", "企业负责人审批");
        builder.AddAttribute(361, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Switch>(362);
            item.AddAttribute(363, "CheckedChildren", "通过");
            item.AddAttribute(364, "UnCheckedChildren", "不通过");
            item.AddAttribute(365, "Value", ApprovalForm.IsManagerAuditSuccess);
            item.AddAttribute(366, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ApprovalForm.IsManagerAuditSuccess = value));
            item.AddAttribute(367, "ValueExpression", (Expression<Func<bool>>)(() => ApprovalForm.IsManagerAuditSuccess));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Status card for the side column. The card frame always renders; its tags appear only after
    /// loading.
    /// </summary>
    private void BuildRightPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(370, "div");
        builder.AddAttribute(371, "class", "promo-v2-card");
        builder.AddMarkupContent(372, "<div class=\"promo-v2-card-header\">审批状态</div>\r\n            ");
        builder.OpenElement(373, "div");
        builder.AddAttribute(374, "class", "promo-v2-card-body");
        builder.AddAttribute(375, "style", "padding:16px;");
        // Without a loaded supplier the card body stays empty, so neither DataStatus nor
        // IsFirstApv is read while SupplierForm is null.
        if (SupplierForm != null)
        {
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "style", "display:flex;flex-direction:column;gap:12px;");
            builder.OpenElement(378, "div");
            builder.AddMarkupContent(379, "<div style=\"font-size:12px;color:#8c8c8c;margin-bottom:4px;\">首营审批</div>\r\n                            ");
            builder.OpenComponent<Tag>(380);
            // Same IsFirstApv flag as on the certification card, but with the pending label
            // instead of the not-passed label when it is false.
            builder.AddAttribute(381, "Color", SupplierForm.IsFirstApv ? "green" : "orange");
            builder.AddAttribute(382, "ChildContent", (RenderFragment)(tag => tag.AddContent(383, SupplierForm.IsFirstApv ? "已通过" : "待审批")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(384, "\r\n                        ");
            builder.OpenElement(385, "div");
            builder.AddMarkupContent(386, "<div style=\"font-size:12px;color:#8c8c8c;margin-bottom:4px;\">业务部门</div>\r\n                            ");
            builder.OpenComponent<Tag>(387);
            // These three tags read ApprovalForm, not SupplierForm. They follow the switches as
            // soon as they are toggled, before anything is saved.
            builder.AddAttribute(388, "Color", ApprovalForm.IsBusinessAuditSuccess ? "green" : "default");
            builder.AddAttribute(389, "ChildContent", (RenderFragment)(tag => tag.AddContent(390, ApprovalForm.IsBusinessAuditSuccess ? "通过" : "未通过")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(391, "\r\n                        ");
            builder.OpenElement(392, "div");
            builder.AddMarkupContent(393, "<div style=\"font-size:12px;color:#8c8c8c;margin-bottom:4px;\">质量部门</div>\r\n                            ");
            builder.OpenComponent<Tag>(394);
            builder.AddAttribute(395, "Color", ApprovalForm.IsQualityAuditSuccess ? "green" : "default");
            builder.AddAttribute(396, "ChildContent", (RenderFragment)(tag => tag.AddContent(397, ApprovalForm.IsQualityAuditSuccess ? "通过" : "未通过")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(398, "\r\n                        ");
            builder.OpenElement(399, "div");
            builder.AddMarkupContent(400, "<div style=\"font-size:12px;color:#8c8c8c;margin-bottom:4px;\">企业负责人</div>\r\n                            ");
            builder.OpenComponent<Tag>(401);
            builder.AddAttribute(402, "Color", ApprovalForm.IsManagerAuditSuccess ? "green" : "default");
            builder.AddAttribute(403, "ChildContent", (RenderFragment)(tag => tag.AddContent(404, ApprovalForm.IsManagerAuditSuccess ? "通过" : "未通过")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(405, "\r\n                        ");
            builder.OpenElement(406, "div");
            builder.AddMarkupContent(407, "<div style=\"font-size:12px;color:#8c8c8c;margin-bottom:4px;\">资料状态</div>\r\n                            ");
            builder.OpenComponent<Tag>(408);
            // Same colour and text mapping as the main information card, so both places always
            // agree for a given status.
            builder.AddAttribute(409, "Color", GetStatusColor(SupplierForm.DataStatus));
            builder.AddAttribute(410, "ChildContent", (RenderFragment)(tag => tag.AddContent(411, GetStatusText(SupplierForm.DataStatus))));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once, after Id is set. The first render happens while the awaited load is still
    /// pending, which is why every fragment handles a null SupplierForm.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The data access call runs on a pool thread, so the synchronous lookup does not block
            // the render thread; its exceptions come back through the await and are caught below.
            var entity = await Task.Run(() => SupplierDal.GetSupplierById(Id));
            // Mapster maps the entity onto a new SupplierDto. A null entity leaves SupplierForm
            // null, with no error message and no redirect.
            SupplierForm = entity != null ? Mapster.TypeAdapter.Adapt<SupplierDto>(entity) : null;
            // The nine approval fields are copied into ApprovalForm, so edits change only the form
            // model. SupplierForm keeps the loaded values, and the detail cards keep showing them.
            if (SupplierForm != null)
            {
                ApprovalForm.BusinessManagerName = SupplierForm.BusinessManagerName;
                ApprovalForm.BusinessView = SupplierForm.BusinessView;
                ApprovalForm.IsBusinessAuditSuccess = SupplierForm.IsBusinessAuditSuccess;
                ApprovalForm.QualityAuditPersonName = SupplierForm.QualityAuditPersonName;
                ApprovalForm.QualityView = SupplierForm.QualityView;
                ApprovalForm.IsQualityAuditSuccess = SupplierForm.IsQualityAuditSuccess;
                ApprovalForm.ManagerPersonName = SupplierForm.ManagerPersonName;
                ApprovalForm.ManagerView = SupplierForm.ManagerView;
                ApprovalForm.IsManagerAuditSuccess = SupplierForm.IsManagerAuditSuccess;
            }
        }
        catch (Exception ex)
        {
            // A failed load shows the exception text, then returns to the first-approval list
            // instead of leaving a page that can never load.
            await Message.Error("加载详情失败: " + ex.Message);
            // The second and third arguments are forceLoad and replace, both false: a client-side
            // navigation that adds a new history entry.
            Navigation.NavigateTo("/management/supplier/first-approval", false, false);
        }
    }

    /// <summary>
    /// Maps a status to a tag colour, for example Used to green and BanUse to red. Any enum value
    /// not listed here falls to "default".
    /// </summary>
    private string GetStatusColor(Jalvanor.Erp.Models.Common.Enums.SupplierStatus status) => status switch
    {
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.Used => "green",
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.NotUse => "orange",
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.BanUse => "red",
        _ => "default"
    };
    /// <summary>
    /// Text for the same statuses as GetStatusColor. Unlisted values show the unknown label, so a
    /// new enum member never throws here.
    /// </summary>
    private string GetStatusText(Jalvanor.Erp.Models.Common.Enums.SupplierStatus status) => status switch
    {
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.Used => "使用中",
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.NotUse => "未审核",
        Jalvanor.Erp.Models.Common.Enums.SupplierStatus.BanUse => "禁止使用",
        _ => "未知"
    };

    /// <summary>
    /// Sends the three views and three pass flags to ApproveSupplier. On success it shows a message
    /// and leaves for the list; on failure it stays on the page with the error shown.
    /// </summary>
    private async Task OnApproveClick()
    {
        // Set before the first await. Blazor renders once when the handler yields at Task.Run, so
        // the buttons show as loading during the call.
        Saving = true;
        try
        {
            // Arguments go in business, quality, manager order, each view followed by its flag.
            // The three methods called by these handlers all take the same order, so it must be
            // kept when editing any of them.
            await Task.Run(() => SupplierDal.ApproveSupplier(Id,
                ApprovalForm.BusinessView, ApprovalForm.IsBusinessAuditSuccess,
                ApprovalForm.QualityView, ApprovalForm.IsQualityAuditSuccess,
                ApprovalForm.ManagerView, ApprovalForm.IsManagerAuditSuccess));
            await Message.Success("审批通过");
            // Navigation happens only after the success message has been awaited, so the toast is
            // shown before the page changes.
            Navigation.NavigateTo("/management/supplier/first-approval", false, false);
        }
        catch (Exception ex) { await Message.Error("审批失败: " + ex.Message); }
        finally { Saving = false; }
    }

    /// <summary>
    /// Same flow as OnApproveClick, except that it calls RejectSupplier and uses its own success
    /// and error texts.
    /// </summary>
    private async Task OnRejectClick()
    {
        Saving = true;
        try
        {
            // The same six values in the same order as for approve; only the data access method
            // differs.
            await Task.Run(() => SupplierDal.RejectSupplier(Id,
                ApprovalForm.BusinessView, ApprovalForm.IsBusinessAuditSuccess,
                ApprovalForm.QualityView, ApprovalForm.IsQualityAuditSuccess,
                ApprovalForm.ManagerView, ApprovalForm.IsManagerAuditSuccess));
            await Message.Success("已拒绝");
            Navigation.NavigateTo("/management/supplier/first-approval", false, false);
        }
        catch (Exception ex) { await Message.Error("操作失败: " + ex.Message); }
        finally { Saving = false; }
    }

    /// <summary>
    /// Writes the current views and flags through SaveSupplierApprovalViews but stays on the page,
    /// so the user can go on editing or approve afterwards.
    /// </summary>
    private async Task OnSaveClick()
    {
        Saving = true;
        try
        {
            await Task.Run(() => SupplierDal.SaveSupplierApprovalViews(Id,
                ApprovalForm.BusinessView, ApprovalForm.IsBusinessAuditSuccess,
                ApprovalForm.QualityView, ApprovalForm.IsQualityAuditSuccess,
                ApprovalForm.ManagerView, ApprovalForm.IsManagerAuditSuccess));
            // No navigation after saving. The finally block clears Saving and the buttons become
            // usable again.
            await Message.Success("保存成功");
        }
        catch (Exception ex) { await Message.Error("保存失败: " + ex.Message); }
        finally { Saving = false; }
    }

    /// <summary>
    /// Leaves without writing anything. Unsaved edits in ApprovalForm are lost with the component.
    /// </summary>
    private void OnCancelClick() => Navigation.NavigateTo("/management/supplier/first-approval", false, false);

    /// <summary>
    /// Example: with ActiveTab "2", PillTabCls("1") returns "pill-tab-btn" and PillTabCls("2")
    /// returns "pill-tab-btn active".
    /// </summary>
    private string PillTabCls(string tab) => ActiveTab == tab ? "pill-tab-btn active" : "pill-tab-btn";

    /// <summary>
    /// Form model holding a name, a view and a pass flag for each of the three approval sections.
    /// It is seeded from SupplierForm in OnInitializedAsync and is the only object the inputs
    /// change.
    /// </summary>
    private class ApprovalFormModel
    {
        /// <summary>
        /// String members start as empty strings, so before loading the inputs bind to text, not
        /// null. The copy in OnInitializedAsync replaces these defaults with whatever the DTO
        /// holds.
        /// </summary>
        public string BusinessManagerName { get; set; } = "";
        public string BusinessView { get; set; } = "";
        /// <summary>
        /// Pass flags default to false, so the switches start in the unchecked state and the
        /// right-panel tags show the not-passed state until a value is loaded or toggled.
        /// </summary>
        public bool IsBusinessAuditSuccess { get; set; }
        public string QualityAuditPersonName { get; set; } = "";
        public string QualityView { get; set; } = "";
        public bool IsQualityAuditSuccess { get; set; }
        public string ManagerPersonName { get; set; } = "";
        public string ManagerView { get; set; } = "";
        public bool IsManagerAuditSuccess { get; set; }
    }
}
