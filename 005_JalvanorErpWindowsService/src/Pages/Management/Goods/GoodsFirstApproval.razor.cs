/*
 * Shows one good's base information and edits its first-approval record on a Blazor page built by
 * hand with RenderTreeBuilder rather than Razor markup. On initialisation the route Id is parsed
 * as a Guid, the good is loaded through GoodsBaseinfoDal, and its approval record is then fetched
 * by the good's code; if there is none, a new record is created. Either way, empty dates are
 * filled with the current time. Each rendered widget writes its value straight into the shared
 * Form object through a setter callback. Save sends the whole Form to
 * GoodsFirstApvtableDal.Create. Completing registration calls
 * GoodsBaseinfoDal.FirstApprovalApprove with Detail.Id and then returns to the list page.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using AntDesign.TableModels;
using OneOf;

#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    /// <summary>
    /// The Id segment arrives as a plain string; OnInitializedAsync accepts it only if it parses as
    /// a Guid, so any other value leaves the page showing empty defaults.
    /// </summary>
    [Route("/management/goods/first-approval/{Id}")]
    public class GoodsFirstApproval : ComponentBase
    {
        #region 注入
        /// <summary>
        /// Injected services are assigned by the framework before any lifecycle method runs; the
        /// null! initialisers only satisfy nullable analysis.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private GoodsFirstApvtableDal GoodsFirstApvtableDal { get; set; } = null!;
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = null!;
        [Inject] private ModalService Modal { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        #endregion

        #region 路由参数
        /// <summary>
        /// Route value bound from {Id}; it is read once, in OnInitializedAsync.
        /// </summary>
        [Parameter] public string? Id { get; set; }
        #endregion

        #region Property
        /// <summary>
        /// Read-only display data for the good, replaced by LoadData; its Id is the key passed to
        /// FirstApprovalApprove. Until loading finishes, the empty instance renders blank fields
        /// and an "awaiting approval" header.
        /// </summary>
        private GoodsBaseinfoDto Detail = new();
        /// <summary>
        /// The approval record being edited. Every checkbox, selector, date picker and input writes
        /// into this object, and OnSaveClick sends it whole.
        /// </summary>
        private GoodsFirstApvtableDto Form = new();
        /// <summary>
        /// True only while OnSaveClick is awaiting; it is bound to the save button's Loading state.
        /// </summary>
        private bool Saving;

        /// <summary>是否已收集全部资料</summary>
        private bool IsAllCollected =>
            Form.IsYaopinShengChanPiJian == true &&
            Form.IsYaopinZhuCeBiaoZhun == true &&
            Form.IsYaopinZhiLiangBiaoZhun == true &&
            Form.IsYaopinJianCeBaoGao == true &&
            Form.IsYaopinHeGeZheng == true &&
            Form.IsYaopinBaoZhuangShuoMing == true &&
            Form.IsYaopinWuJiaPiWen == true;

        /// <summary>已收集数量</summary>
        private int CollectedCount =>
            (Form.IsYaopinShengChanPiJian == true ? 1 : 0) +
            (Form.IsYaopinZhuCeBiaoZhun == true ? 1 : 0) +
            (Form.IsYaopinZhiLiangBiaoZhun == true ? 1 : 0) +
            (Form.IsYaopinJianCeBaoGao == true ? 1 : 0) +
            (Form.IsYaopinHeGeZheng == true ? 1 : 0) +
            (Form.IsYaopinBaoZhuangShuoMing == true ? 1 : 0) +
            (Form.IsYaopinWuJiaPiWen == true ? 1 : 0);
        #endregion

        #region 渲染
        /// <summary>
        /// Grey outline applied to the quick reject/approve buttons when they are not in their
        /// highlighted state.
        /// </summary>
        private const string DefaultButtonStyle = "color: #8c8c8c; border-color: #d9d9d9;";
        /// <summary>
        /// Green style used on the approve button once the row's success flag is set.
        /// </summary>
        private const string ApprovedButtonStyle = "color: #52c41a; border-color: #52c41a; background: #f6ffed;";
        private const string CardIconStyle = "color: #1677ff; font-size: 16px;";
        private const string DatePickerStyle = "width: 185px;";
        /// <summary>
        /// Display format for every date picker; it includes time because ShowTime is enabled.
        /// </summary>
        private const string DatePickerFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// AddApprovalRow compares a row's view text with this value to mark the reject button as
        /// danger; it must match the text SetApprovalView writes when rejecting.
        /// </summary>
        private const string RejectView = "不同意";

        /// <summary>
        /// Root render: the page content goes inside FrameContainer as its ChildContent, and the
        /// style block is emitted as a sibling after it on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            // The method group is cast to RenderFragment so the container receives BuildPage as
            // its child content.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildPage);
            builder.CloseComponent();
            builder.AddMarkupContent(2, PageStyle);
        }

        /// <summary>
        /// Centres the page at up to 1200px and stacks the header and the four cards in a fixed
        /// order. Each fragment has its own builder scope, so child sequence numbers restart at 0.
        /// </summary>
        private void BuildPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "max-width: 1200px; margin: 0 auto;");
            builder.AddAttribute(4, "class", "first-apv-page");
            builder.AddContent(5, (RenderFragment)BuildHeader);
            builder.AddContent(6, (RenderFragment)BuildBaseInfoCard);
            builder.AddContent(7, (RenderFragment)BuildReportCard);
            builder.AddContent(8, (RenderFragment)BuildDocumentCard);
            builder.AddContent(9, (RenderFragment)BuildApprovalCard);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Header row: a back-arrow button, the title, and a status tag that is green when
        /// Detail.IsFirstApvRegistered is set and orange otherwise. The action buttons are pushed
        /// to the right by space-between.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-page-header");
            builder.AddAttribute(2, "style", "justify-content:space-between;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "display: flex; align-items: center; gap: 12px;");
            builder.OpenComponent<Button>(5);
            // The arrow button shares OnBackClick with the cancel button, so it leaves without
            // saving.
            builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(7, "Type", "text");
            builder.AddAttribute(8, "Size", "large");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => AddIcon(content, 0, "arrow-left")));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "<h2>首营审批</h2>");
            builder.OpenComponent<Tag>(11);
            builder.AddAttribute(12, "Color", Detail.IsFirstApvRegistered ? "green" : "orange");
            builder.AddAttribute(13, "Style", "font-size: 13px; padding: 2px 12px;");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(0, Detail.IsFirstApvRegistered ? "已登记" : "待审批")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<Space>(15);
            // Space.Size is a OneOf type, so the string is cast explicitly to select the string
            // case.
            builder.AddAttribute(16, "Size", (OneOf<string, (string, string)>)"12");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)BuildHeaderActions);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Action buttons are cancel, save (wrapped in PermView with "Add|Edit") and
        /// complete-registration (wrapped in PermView with "Audit"). The sequence numbers 0, 2 and
        /// 4 stay distinct even when the last item is skipped, which keeps diffing stable.
        /// </summary>
        private void BuildHeaderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SpaceItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Button>(0);
                item.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                item.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "取消")));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SpaceItem>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<PermView>(0);
                item.AddAttribute(1, "Action", "Add|Edit");
                item.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<Button>(0);
                    perm.AddAttribute(1, "Type", "primary");
                    // The spinner appears while OnSaveClick runs, because Saving is set before its
                    // first await.
                    perm.AddAttribute(2, "Loading", Saving);
                    perm.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    perm.AddAttribute(4, "ChildContent", (RenderFragment)(content => AddIconText(content, 0, "save", "保存")));
                    perm.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            // Once the good is registered, the complete button is not rendered, so OnApproveClick
            // cannot be reached again from this page.
            if (!Detail.IsFirstApvRegistered)
            {
                builder.OpenComponent<SpaceItem>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<PermView>(0);
                    item.AddAttribute(1, "Action", "Audit");
                    item.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<Button>(0);
                        perm.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApproveClick));
                        perm.AddAttribute(2, "Type", "primary");
                        perm.AddAttribute(3, "ChildContent", (RenderFragment)(content => AddIconText(content, 0, "check-circle", "完成登记")));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Card of read-only good details: the code and name appear as tags in the header, and
        /// twelve AddField cells fill a four-column grid, giving three rows.
        /// </summary>
        private void BuildBaseInfoCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-card");
            builder.AddAttribute(2, "style", "margin-bottom: 16px;");
            AddCardHeader(builder, 3, "medicine-box", "商品基本信息", header =>
            {
                header.OpenComponent<Tag>(0);
                header.AddAttribute(1, "Color", "geekblue");
                header.AddAttribute(2, "Style", "margin-left: 6px; font-family: 'Cascadia Code', monospace; font-size: 12px;");
                header.AddAttribute(3, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, Detail.GoodCode)));
                header.CloseComponent();
                header.OpenComponent<Tag>(4);
                header.AddAttribute(5, "Color", "default");
                header.AddAttribute(6, "Style", "font-size: 13px; background: #f5f5f4; border-color: #d6d3d1; color: #44403c;");
                header.AddAttribute(7, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, Detail.GoodName)));
                header.CloseComponent();
            });

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "display: grid; grid-template-columns: repeat(4, 1fr); gap: 0;");
            AddField(builder, 6, "通用名", Detail.ProductName);
            AddField(builder, 7, "规格", Detail.Spec);
            AddField(builder, 8, "剂型", Detail.Dosform);
            AddField(builder, 9, "单位", Detail.Unit);
            AddField(builder, 10, "生产厂家", Detail.Factory);
            AddField(builder, 11, "生产地址", Detail.FactoryAddress);
            AddField(builder, 12, "批准文号", Detail.Aprvno);
            AddField(builder, 13, "上市许可持有人", Detail.Holder);
            AddField(builder, 14, "储存条件", Detail.StorageCondition);
            AddField(builder, 15, "经营范围", Detail.BusinessScope);
            // Shelf life is length and unit joined by a space; when both are null the
            // interpolation yields a single space, so the cell looks empty.
            AddField(builder, 16, "有效期", $"{Detail.UsefulTimeLen} {Detail.UsefulTimeUnit}");
            AddField(builder, 17, "生产许可证号", Detail.ManufacturerLicenseNo);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Reporting row: reporter selector, report date and source supplier. Each control writes
        /// back into Form through its ValueChanged lambda.
        /// </summary>
        private void BuildReportCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-card");
            builder.AddAttribute(2, "style", "margin-bottom: 16px;");
            AddCardHeader(builder, 3, "user", "填报信息");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "first-apv-report-row");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-item");
            builder.AddMarkupContent(8, "<label>填报人</label>");
            AddUserSelector(builder, 9, "选择填报人", Form.RptPersonId, v => Form.RptPersonId = v);
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-item");
            builder.AddMarkupContent(12, "<label>填报日期</label>");
            AddDatePicker(builder, 13, Form.RptDate, v => Form.RptDate = v);
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-item");
            builder.AddAttribute(16, "style", "flex: 1;");
            builder.AddMarkupContent(17, "<label>资料来源供货商</label>");
            // SupplierSelect takes the remaining width (flex: 1) and may be cleared, which passes
            // its cleared value into Form.SupplierId.
            builder.OpenComponent<SupplierSelect>(18);
            builder.AddAttribute(19, "AllowClear", true);
            builder.AddAttribute(20, "Value", Form.SupplierId);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Form.SupplierId = v));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Document checklist card: a collected/total counter in the header, an "all" toggle, seven
        /// per-document checkboxes, and a progress bar driven by CollectedCount.
        /// </summary>
        private void BuildDocumentCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-card");
            builder.AddAttribute(2, "style", "margin-bottom: 16px;");
            AddCardHeader(builder, 3, "folder-open", "资料收集情况", header =>
            {
                header.OpenElement(0, "span");
                header.AddAttribute(1, "style", "margin-left: auto; font-size: 13px; color: #8c8c8c;");
                header.AddContent(2, "已收集 ");
                header.AddContent(3, CollectedCount);
                // The denominator is a fixed 7, matching the seven flags summed by CollectedCount
                // and checked by IsAllCollected; adding a document means changing all three
                // places.
                header.AddContent(4, " / 7 项");
                header.CloseElement();
            });

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "display: flex; flex-wrap: wrap; gap: 10px; padding: 16px 24px; align-items: center;");
            builder.OpenElement(6, "div");
            // The "checked" class follows IsAllCollected, so the all tile lights up only when
            // every one of the seven flags is true.
            builder.AddAttribute(7, "class", "first-apv-doc-check first-apv-doc-all " + (IsAllCollected ? "checked" : ""));
            // A plain div receives the click through an EventCallback, so ToggleAll runs and the
            // component re-renders afterwards.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAll));
            AddIcon(builder, 9, IsAllCollected ? "check-square" : "border",
                "font-size: 14px; color: " + (IsAllCollected ? "#52c41a" : "#8c8c8c") + "; margin-right: 4px;");
            builder.AddMarkupContent(10, " <span>全部</span>");
            builder.CloseElement();
            builder.AddMarkupContent(11, "<div style=\"width: 1px; height: 24px; background: #e0e0e0;\"></div>");
            // Each call passes the current flag for display, a setter for changes, and an
            // expression naming the same Form property for the Checkbox's binding.
            AddDocCheck(builder, 12, "生产批件", Form.IsYaopinShengChanPiJian, v => Form.IsYaopinShengChanPiJian = v, () => Form.IsYaopinShengChanPiJian);
            AddDocCheck(builder, 13, "注册标准", Form.IsYaopinZhuCeBiaoZhun, v => Form.IsYaopinZhuCeBiaoZhun = v, () => Form.IsYaopinZhuCeBiaoZhun);
            AddDocCheck(builder, 14, "质量标准", Form.IsYaopinZhiLiangBiaoZhun, v => Form.IsYaopinZhiLiangBiaoZhun = v, () => Form.IsYaopinZhiLiangBiaoZhun);
            AddDocCheck(builder, 15, "检验报告", Form.IsYaopinJianCeBaoGao, v => Form.IsYaopinJianCeBaoGao = v, () => Form.IsYaopinJianCeBaoGao);
            AddDocCheck(builder, 16, "合格证", Form.IsYaopinHeGeZheng, v => Form.IsYaopinHeGeZheng = v, () => Form.IsYaopinHeGeZheng);
            AddDocCheck(builder, 17, "包装说明书", Form.IsYaopinBaoZhuangShuoMing, v => Form.IsYaopinBaoZhuangShuoMing = v, () => Form.IsYaopinBaoZhuangShuoMing);
            AddDocCheck(builder, 18, "物价批文", Form.IsYaopinWuJiaPiWen, v => Form.IsYaopinWuJiaPiWen = v, () => Form.IsYaopinWuJiaPiWen);
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "padding: 0 24px 12px;");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "background: #f0f0f0; border-radius: 4px; height: 4px; overflow: hidden;");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "style", "background: linear-gradient(90deg, #52c41a, #73d13d); height: 100%; border-radius: 4px; width: "
                + (CollectedCount * 100 / 7).ToString() + "%; transition: width 0.3s ease;");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Four approval steps in a fixed order, each bound to its own person, date, view and
        /// success fields on Form. Only the last row passes isLast = true, which removes its bottom
        /// border.
        /// </summary>
        private void BuildApprovalCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-card");
            builder.AddAttribute(2, "style", "margin-bottom: 24px;");
            AddCardHeader(builder, 3, "audit", "审批流程");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "padding: 16px 24px;");
            AddApprovalRow(builder, 6, "1", "采购负责人", "选择审批人", "审批意见", Form.IsBusinessAuditSuccess,
                Form.BusinessManagerId, v => Form.BusinessManagerId = v,
                Form.BusinessReportDate, v => Form.BusinessReportDate = v,
                Form.BusinessView, v => Form.BusinessView = v, () => Form.BusinessView,
                b => Form.IsBusinessAuditSuccess = b, false);
            AddApprovalRow(builder, 7, "2", "质量负责人", "选择审批人", "审批意见", Form.IsQualityAuditSuccess,
                Form.QualityAuditPersonId, v => Form.QualityAuditPersonId = v,
                Form.QualityAuditDate, v => Form.QualityAuditDate = v,
                Form.QualityView, v => Form.QualityView = v, () => Form.QualityView,
                b => Form.IsQualityAuditSuccess = b, false);
            AddApprovalRow(builder, 8, "3", "质量信誉考察", "选择考察人", "考察意见", Form.IsQualityCreditAuditSuccess,
                Form.QualityCreditPersonId, v => Form.QualityCreditPersonId = v,
                Form.QualityCreditDate, v => Form.QualityCreditDate = v,
                Form.QualityCreditView, v => Form.QualityCreditView = v, () => Form.QualityCreditView,
                b => Form.IsQualityCreditAuditSuccess = b, false);
            AddApprovalRow(builder, 9, "4", "企业负责人", "选择审批人", "审批意见", Form.IsManagerAuditSuccess,
                Form.ManagerPersonId, v => Form.ManagerPersonId = v,
                Form.ManagerDate, v => Form.ManagerDate = v,
                Form.ManagerView, v => Form.ManagerView = v, () => Form.ManagerView,
                b => Form.IsManagerAuditSuccess = b, true);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one approval step: a numbered dot, a label, a person selector, a date picker, a
        /// free-text view input, and quick reject/approve buttons. The completed flag colours the
        /// dot and the approve button. The reject highlight comes from the view text instead, so
        /// the two buttons read different sources.
        /// </summary>
        private void AddApprovalRow(RenderTreeBuilder builder, int sequence, string step, string label,
            string personPlaceholder, string viewPlaceholder, bool completed,
            string? personId, Action<string> setPersonId,
            DateTime? date, Action<DateTime?> setDate,
            string? view, Action<string> setView, Expression<Func<string>> viewExpression,
            Action<bool> setSuccess, bool isLast)
        {
            // A row counts as rejected only when its view text equals RejectView exactly. Typing
            // that text by hand has the same effect as clicking reject; any other text leaves the
            // button grey.
            var rejected = !string.IsNullOrEmpty(view) && view == RejectView;

            // The region gives each row its own sequence-number scope, so all four rows can reuse
            // the numbers 0 to 24 inside it.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-approval-row");
            // The extra style attribute is added only for the last row; the other rows keep the
            // class's bottom border and spacing.
            if (isLast)
            {
                builder.AddAttribute(2, "style", "border-bottom: none; padding-bottom: 0; margin-bottom: 0;");
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "first-apv-step-dot " + (completed ? "completed" : ""));
            builder.AddContent(5, step);
            builder.CloseElement();

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "first-apv-approval-label");
            builder.AddContent(8, label);
            builder.CloseElement();

            AddUserSelector(builder, 9, personPlaceholder, personId, setPersonId);
            AddDatePicker(builder, 10, date, setDate);
            AddInput(builder, 11, viewPlaceholder, view, setView, viewExpression);

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "first-apv-quick-btns");

            builder.OpenComponent<Button>(14);
            builder.AddAttribute(15, "Size", "small");
            // Reject writes the reject text into the view and sets the row's success flag to false
            // through the callbacks passed in.
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetApprovalView(setView, setSuccess, false)));
            builder.AddAttribute(17, "Danger", rejected);
            builder.AddAttribute(18, "Style", rejected ? "" : DefaultButtonStyle);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(0, "拒绝")));
            builder.CloseComponent();

            builder.OpenComponent<Button>(20);
            builder.AddAttribute(21, "Size", "small");
            // Approve writes the approve text and sets the success flag to true, which turns the
            // step dot and this button green on the next render.
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetApprovalView(setView, setSuccess, true)));
            builder.AddAttribute(23, "Style", completed ? ApprovedButtonStyle : DefaultButtonStyle);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, "通过")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one checklist tile. The value controls both the tile's "checked" class and the
        /// checkbox state, and a change calls onChanged, which sets the matching Form flag.
        /// </summary>
        private void AddDocCheck(RenderTreeBuilder builder, int sequence, string text, bool value,
            Action<bool> onChanged, Expression<Func<bool>> expression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-doc-check " + (value ? "checked" : ""));
            builder.OpenComponent<Checkbox>(2);
            builder.AddAttribute(3, "Checked", value);
            builder.AddAttribute(4, "CheckedChanged", EventCallback.Factory.Create(this, onChanged));
            // The expression identifies the bound Form property for the Checkbox, the usual
            // companion to a Checked/CheckedChanged pair in Blazor inputs.
            builder.AddAttribute(5, "CheckedExpression", expression);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps UserDropListSelector in a region so callers can place it at any single sequence
        /// slot; the selected value is written back through onChanged.
        /// </summary>
        private void AddUserSelector(RenderTreeBuilder builder, int sequence, string placeholder, string? value, Action<string> onChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<UserDropListSelector>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            builder.AddAttribute(2, "EditValue", value);
            builder.AddAttribute(3, "EditValueChanged", EventCallback.Factory.Create(this, onChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Date-and-time picker for a nullable DateTime. SetDefaultDates normally fills these, so
        /// they start at the load time unless a stored value exists.
        /// </summary>
        private void AddDatePicker(RenderTreeBuilder builder, int sequence, DateTime? value, Action<DateTime?> onChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<EditableDatePicker<DateTime?>>(0);
            builder.AddAttribute(1, "Style", DatePickerStyle);
            builder.AddAttribute(2, "Format", DatePickerFormat);
            builder.AddAttribute(3, "ShowTime", true);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Text input for an approval view. ValueExpression names the bound property, as with the
        /// checkboxes.
        /// </summary>
        private void AddInput(RenderTreeBuilder builder, int sequence, string placeholder, string? value,
            Action<string> onChanged, Expression<Func<string>> expression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Input<string>>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            builder.AddAttribute(2, "Style", "flex: 1; min-width: 120px;");
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
            builder.AddAttribute(5, "ValueExpression", expression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static helper for a card's title bar: an icon, a title and an optional extra fragment.
        /// The document card uses the extra slot for its counter, and the base-info card uses it
        /// for its code and name tags.
        /// </summary>
        private static void AddCardHeader(RenderTreeBuilder builder, int sequence, string icon, string title, RenderFragment? extra = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-card-header");
            AddIcon(builder, 2, icon, CardIconStyle);
            builder.OpenElement(3, "span");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.AddContent(5, extra);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static helper for one label/value cell in the base-info grid; a null value renders as an
        /// empty value span.
        /// </summary>
        private static void AddField(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-apv-field");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "first-apv-field-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "first-apv-field-value");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders an outline Icon; the Style attribute is added only when a style string is given,
        /// so callers without one get the component's default.
        /// </summary>
        private static void AddIcon(RenderTreeBuilder builder, int sequence, string type, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Icon>(0);
            builder.AddAttribute(1, "Type", type);
            builder.AddAttribute(2, "Theme", "outline");
            if (style != null)
            {
                builder.AddAttribute(3, "Style", style);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Icon followed by a space and a text span, used for button captions such as save and
        /// complete.
        /// </summary>
        private static void AddIconText(RenderTreeBuilder builder, int sequence, string icon, string text)
        {
            builder.OpenRegion(sequence);
            AddIcon(builder, 0, icon);
            builder.AddMarkupContent(1, " ");
            builder.OpenElement(2, "span");
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Page-scoped CSS for the first-apv-* classes used above. It also overrides the supplier
        /// lookup bar and the picker and input heights inside approval rows so that they line up at
        /// 32px.
        /// </summary>
        private const string PageStyle = @"<style>
    /* ---- 卡片 ---- */
    .first-apv-card {
        background: #fff;
        border: 1px solid #e8e8e8;
        border-radius: 8px;
        overflow: hidden;
    }
    .first-apv-card-header {
        display: flex; align-items: center; gap: 6px;
        padding: 12px 24px; background: #fafafa;
        border-bottom: 1px solid #f0f0f0;
        font-size: 15px; font-weight: 600; color: #262626;
    }

    /* ---- 字段 ---- */
    .first-apv-field {
        display: flex; flex-direction: column; gap: 3px;
        padding: 10px 24px; border-bottom: 1px solid #f5f5f5;
    }
    .first-apv-field-label { font-size: 12px; color: #8c8c8c; line-height: 1.4; }
    .first-apv-field-value { font-size: 13px; color: #262626; line-height: 1.5; }

    /* ---- 资料收集 ---- */
    .first-apv-doc-check {
        padding: 6px 12px; border-radius: 6px;
        background: #fafafa; border: 1.5px solid #e8e8e8;
        cursor: pointer; transition: all 0.2s ease;
        user-select: none; font-size: 13px;
    }
    .first-apv-doc-check:hover { border-color: #91caff; background: #f0f7ff; }
    .first-apv-doc-check.checked { background: #f6ffed; border-color: #b7eb8f; }
    .first-apv-doc-all {
        display: inline-flex; align-items: center;
        font-weight: 600; color: #595959;
    }
    .first-apv-doc-all.checked { color: #389e0d; }

    /* ---- 填报行 ---- */
    .first-apv-report-row {
        display: flex; align-items: flex-end; gap: 16px;
        padding: 16px 24px;
    }
    .first-apv-report-row .form-item {
        display: flex; flex-direction: column; gap: 4px;
    }
    .first-apv-report-row .form-item > label {
        font-size: 12px; color: #8c8c8c; line-height: 1; white-space: nowrap;
    }
    /* 供货商 lookup-bar 圆角统一 */
    .first-apv-page .lookup-bar {
        border-radius: 6px !important;
        height: 32px !important;
    }

    /* ---- 审批行 ---- */
    .first-apv-approval-row {
        display: flex; align-items: center; gap: 12px;
        padding: 12px 0; margin-bottom: 4px;
        border-bottom: 1px solid #f5f5f5;
    }
    .first-apv-approval-label {
        font-size: 13px; font-weight: 600; color: #262626;
        min-width: 85px; white-space: nowrap;
    }
    .first-apv-step-dot {
        width: 24px; height: 24px; min-width: 24px;
        border-radius: 50%; background: #d9d9d9;
        display: flex; align-items: center; justify-content: center;
        font-size: 11px; font-weight: 700; color: white;
    }
    .first-apv-step-dot.completed { background: #52c41a; }
    .first-apv-quick-btns {
        display: flex; gap: 4px; flex-shrink: 0;
    }

    /* 审批行中 DatePicker */
    .first-apv-approval-row .ant-picker {
        height: 32px !important;
        border-radius: 6px !important;
        width: 185px !important;
        min-width: 185px !important;
    }
    /* 审批行中 Input */
    .first-apv-approval-row .ant-input {
        height: 32px !important;
        border-radius: 6px !important;
    }
</style>";
        #endregion

        #region 生命周期
        /// <summary>
        /// Data loads only when Id is non-empty and a valid Guid. Otherwise Detail and Form keep
        /// their empty initial instances, and the page renders blank.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!string.IsNullOrEmpty(Id) && Guid.TryParse(Id, out var id))
            {
                await LoadData(id);
            }
        }
        #endregion

        #region 加载
        /// <summary>
        /// The two lookups run one after the other, because the approval record is found by the
        /// GoodCode of the base-info entity. Each blocking DAL call runs through Task.Run. If no
        /// entity is found, nothing changes. Any exception is shown in an error modal, and the
        /// existing Detail and Form stay as they were.
        /// </summary>
        private async Task LoadData(Guid id)
        {
            try
            {
                var entity = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoById(id));
                if (entity != null)
                {
                    // Mapster copies the entity into the display DTO; from here on the page reads
                    // Detail, not the entity.
                    Detail = entity.Adapt<GoodsBaseinfoDto>();

                    // The query parameter comes from ModelCreator and is then keyed by the good's
                    // code.
                    var param = ModelCreator.Create<GetGoodsFirstApvtableParam>();
                    param.GoodCode = entity.GoodCode;
                    var apv = await Task.Run(() => GoodsFirstApvtableDal.GetGoodsFirstApvtableByGoodCode(param));
                    if (apv != null)
                    {
                        // An existing record is used as loaded; only its null dates are filled, so
                        // stored dates are kept.
                        Form = apv;
                        // 默认日期为当天
                        SetDefaultDates();
                    }
                    else
                    {
                        // With no stored record, a fresh one is created and linked to the good by
                        // GoodCode, so a later save refers to this good.
                        Form = ModelCreator.Create<GoodsFirstApvtableDto>();
                        Form.GoodCode = entity.GoodCode;
                        SetDefaultDates();
                    }
                }
            }
            catch (Exception ex)
            {
                await Modal.ErrorAsync(new ConfirmOptions { Title = "加载失败", Content = ex.Message });
            }
        }

        /// <summary>
        /// Fills each null date with a single snapshot of the local current time, so all defaulted
        /// dates match. The ??= operator leaves any non-null date untouched.
        /// </summary>
        private void SetDefaultDates()
        {
            var today = DateTime.Now;
            Form.RptDate ??= today;
            Form.BusinessReportDate ??= today;
            Form.QualityAuditDate ??= today;
            Form.QualityCreditDate ??= today;
            Form.ManagerDate ??= today;
        }
        #endregion

        #region 交互
        /// <summary>
        /// If all seven flags are set, this clears them all; otherwise it sets them all. For
        /// example, with 5 of 7 collected, one click checks all seven, and a second click clears
        /// all seven.
        /// </summary>
        private void ToggleAll()
        {
            var next = !IsAllCollected;
            Form.IsYaopinShengChanPiJian = next;
            Form.IsYaopinZhuCeBiaoZhun = next;
            Form.IsYaopinZhiLiangBiaoZhun = next;
            Form.IsYaopinJianCeBaoGao = next;
            Form.IsYaopinHeGeZheng = next;
            Form.IsYaopinBaoZhuangShuoMing = next;
            Form.IsYaopinWuJiaPiWen = next;
        }

        /// <summary>
        /// Sets the view text and the success flag together so the two cannot disagree after a
        /// quick-button click. The reject text written here is the value RejectView compares
        /// against.
        /// </summary>
        private void SetApprovalView(Action<string> setView, Action<bool> setSuccess, bool approve)
        {
            setView(approve ? "同意" : "不同意");
            setSuccess(approve);
        }
        #endregion

        #region 保存
        /// <summary>
        /// Saving goes true before the first await so the button shows loading. The finally block
        /// resets it after success or failure. The whole Form is wrapped in a BaseParam built by
        /// ModelCreator and passed to GoodsFirstApvtableDal.Create. Errors appear in a modal, and
        /// the page stays open.
        /// </summary>
        private async Task OnSaveClick()
        {
            Saving = true;
            try
            {
                var saveParam = ModelCreator.Create<BaseParam<GoodsFirstApvtableDto>>();
                saveParam.Model = Form;
                await Task.Run(() => GoodsFirstApvtableDal.Create(saveParam));
                await Modal.SuccessAsync(new ConfirmOptions { Title = "操作成功", Content = "保存成功" });
            }
            catch (Exception ex)
            {
                await Modal.ErrorAsync(new ConfirmOptions { Title = "保存失败", Content = ex.Message });
            }
            finally { Saving = false; }
        }

        /// <summary>
        /// Asks for confirmation first; cancelling returns without any call. On confirm, only
        /// GoodsBaseinfoDal.FirstApprovalApprove is called with Detail.Id. Unsaved Form edits are
        /// not sent here, so the checklist and approval rows are stored only through the save
        /// button.
        /// </summary>
        private async Task OnApproveClick()
        {
            var confirmed = await Modal.ConfirmAsync(new ConfirmOptions
            {
                Title = "完成登记",
                Content = "确定将该商品标记为首营登记完成？",
                OkText = "确定",
                CancelText = "取消",
            });
            if (!confirmed) return;
            try
            {
                await Task.Run(() => GoodsBaseinfoDal.FirstApprovalApprove(Detail.Id));
                await Modal.SuccessAsync(new ConfirmOptions { Title = "操作成功", Content = "首营登记已完成" });
                // After success the page returns to the list route, so this page's header tag is
                // never redrawn as registered.
                Navigation.NavigateTo("/management/goods/first-approval", false, false);
            }
            catch (Exception ex)
            {
                await Modal.ErrorAsync(new ConfirmOptions { Title = "操作失败", Content = ex.Message });
            }
        }

        /// <summary>
        /// Shared by the back arrow and the cancel button. It navigates to the list without saving,
        /// so any edits made to Form are dropped.
        /// </summary>
        private void OnBackClick()
        {
            Navigation.NavigateTo("/management/goods/first-approval", false, false);
        }
        #endregion
    }
}
