/*
 * Provides a hand-built Blazor modal form that creates a goods record from trace-code data. A
 * caller passes prefill data to OpenAsync, which resets the form, guesses the category and main
 * unit from the approval number and package spec, shows the dialog, and looks up any stored record
 * with the same approval number. The user then either picks that existing record or saves a new
 * one. Saving validates the form, asks GoodsBaseinfoDal for a new goods code, stores the record
 * and raises OnGoodsCreated with the saved DTO. Both paths close the modal before the callback
 * runs.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 快捷新增商品组件（用于追溯码赋码流程中无本地档案时的新建）
    /// </summary>
    public class GoodsQuickAddModal : ComponentBase
    {
        /// <summary>
        /// CurrentUser is read only in OnSaveClick, for the tenant id sent with the goods-code
        /// request; GoodsBaseinfoDal serves both the duplicate lookup and the save.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;

        /// <summary>
        /// 保存成功后的回调，传入创建好的商品信息
        /// </summary>
        [Parameter]
        public EventCallback<GoodsBaseinfoDto> OnGoodsCreated { get; set; }

        /// <summary>
        /// Visible and Saving feed the modal's Visible and ConfirmLoading parameters, so every
        /// change needs a re-render to show. RowIndex is the caller's target row, and 0 means none.
        /// </summary>
        private bool Visible;
        private bool Saving;
        private int RowIndex;

        /// <summary>
        /// OpenAsync replaces this object on every open. The input callbacks write straight into
        /// it, and the same instance is handed to the save call.
        /// </summary>
        private GoodsBaseinfoDto GoodsForm = new GoodsBaseinfoDto();

        /// <summary>
        /// 追溯码来源展示（商品名/批次/批准文号）
        /// </summary>
        private bool SourceInfoVisible;
        /// <summary>
        /// These are set only by OpenAsync and shown read-only in the source bar. Editing the form
        /// fields below does not change them.
        /// </summary>
        private string SourceGoodName = string.Empty;
        private string SourceProductName = string.Empty;
        private string SourceApprovalNo = string.Empty;
        private string SourceBatchNo = string.Empty;

        /// <summary>
        /// 若输入的批准文号在系统中已存在，这里缓存命中的商品
        /// </summary>
        private GoodsBaseinfoDto? DuplicateGoods;

        /// <summary>
        /// 商品分类是否为系统推测值（用于标记"自动推断"提示）
        /// </summary>
        private bool IsCategoryInferred;

        /// <summary>
        /// With RowIndex 3 the title ends in "第 3 行" and the OK button says "保存并赋码到第 3 行"; 0 or a
        /// negative value gives the plain texts.
        /// </summary>
        private string ModalTitle => RowIndex > 0 ? $"快捷新增商品 → 赋码到第 {RowIndex} 行" : "快捷新增商品";
        private string SaveButtonText => RowIndex > 0 ? $"保存并赋码到第 {RowIndex} 行" : "保存";

        /// <summary>
        /// 商品分类下拉选项
        /// </summary>
        private static readonly (Models.Common.Enums.GoodsType Value, string Label)[] GoodTypeOptions =
        {
            (Models.Common.Enums.GoodsType.Pharmacy, "西药"),
            (Models.Common.Enums.GoodsType.ChinesePatent, "中成药"),
            (Models.Common.Enums.GoodsType.ChineseMedicine, "中药饮片"),
            (Models.Common.Enums.GoodsType.Chinesemedical, "中草药"),
            (Models.Common.Enums.GoodsType.MedicalDevice, "医疗器械"),
            (Models.Common.Enums.GoodsType.Healthcare, "保健品"),
            (Models.Common.Enums.GoodsType.Food, "食品"),
            (Models.Common.Enums.GoodsType.Cosmetics, "化妆品"),
            (Models.Common.Enums.GoodsType.Disinfectant, "消毒用品"),
            (Models.Common.Enums.GoodsType.Other, "其他"),
        };

        /// <summary>
        /// The sequence numbers are fixed literals so the renderer can diff frames by source
        /// position. BuildModalContent uses 11 to 185, and the trailing markup here continues at
        /// 186.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddAttribute(1, "Title", ModalTitle);
            builder.AddAttribute(2, "Visible", Visible);
            // The Width parameter is typed OneOf<string, double>, so the double is cast to that
            // type explicitly before it is passed as an attribute value.
            builder.AddAttribute(3, "Width", (OneOf<string, double>)600d);
            // The modal's OK button runs OnSaveClick and its cancel or close button runs
            // OnCancelClick. Since MaskClosable is false, clicking the backdrop does neither.
            builder.AddAttribute(4, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
            builder.AddAttribute(5, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
            builder.AddAttribute(6, "ConfirmLoading", Saving);
            builder.AddAttribute(7, "MaskClosable", false);
            // OkText and CancelText are nullable OneOf parameters, hence the casts around plain
            // strings.
            builder.AddAttribute(8, "OkText", (OneOf<string, RenderFragment>?)SaveButtonText);
            builder.AddAttribute(9, "CancelText", (OneOf<string, RenderFragment>?)"取消");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildModalContent);
            builder.CloseComponent();
            builder.AddMarkupContent(186, "\n\n");
            builder.AddMarkupContent(187, "<style>\n    .qa-source-bar {\n        padding: 8px 12px;\n        background: #f0f5ff;\n        border: 1px solid #adc6ff;\n        border-radius: 4px;\n        margin-bottom: 14px;\n        font-size: 13px;\n        color: #1d39c4;\n    }\n\n    .qa-duplicate-bar {\n        padding: 8px 12px;\n        background: #fffbe6;\n        border: 1px solid #ffe58f;\n        border-radius: 4px;\n        margin-bottom: 14px;\n        font-size: 13px;\n        color: #ad6800;\n        display: flex;\n        justify-content: space-between;\n        align-items: center;\n        gap: 12px;\n    }\n\n    .qa-form-grid {\n        display: flex;\n        flex-direction: column;\n        gap: 12px;\n    }\n\n    .qa-form-row {\n        display: flex;\n        flex-direction: column;\n        gap: 4px;\n    }\n\n    .qa-form-row-half {\n        display: grid;\n        grid-template-columns: 1fr 1fr;\n        gap: 12px;\n    }\n\n    .qa-label {\n        font-size: 13px;\n        color: #595959;\n    }\n\n    .qa-required::before {\n        content: '*';\n        color: #ff4d4f;\n        margin-right: 4px;\n    }\n\n    .qa-tip-row {\n        padding: 6px 0;\n        font-size: 12px;\n        color: #8c8c8c;\n    }\n</style>");
        }

        /// <summary>
        /// 弹窗内容：来源提示、重复提示与表单
        /// </summary>
        void BuildModalContent(RenderTreeBuilder builder)
        {
            // The bar appears only when OpenAsync received a non-blank goods name or common name.
            // The approval number or batch number alone does not show it.
            if (SourceInfoVisible)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "qa-source-bar");
                builder.OpenComponent<Icon>(13);
                builder.AddAttribute(14, "Type", "cloud-download");
                builder.AddAttribute(15, "Theme", "outline");
                builder.AddAttribute(16, "Style", "color:#1890ff; margin-right:6px;");
                builder.CloseComponent();
                builder.AddMarkupContent(17, "\n            ");
                builder.AddMarkupContent(18, "<span>来自追溯码 · </span>\n            ");
                builder.OpenElement(19, "b");
                builder.AddContent(20, SourceGoodName);
                builder.CloseElement();
                // The common name is shown only when it adds something, that is when it is
                // non-blank and differs from the goods name already printed in bold.
                if (!string.IsNullOrWhiteSpace(SourceProductName) && SourceProductName != SourceGoodName)
                {
                    builder.OpenElement(21, "span");
                    builder.AddAttribute(22, "style", "margin-left:8px; color:#595959;");
                    builder.AddMarkupContent(23, "通用名 ");
                    builder.AddContent(24, SourceProductName);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(SourceApprovalNo))
                {
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "style", "margin-left:10px; color:#8c8c8c;");
                    builder.AddContent(27, SourceApprovalNo);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(SourceBatchNo))
                {
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "style", "margin-left:10px; color:#8c8c8c;");
                    builder.AddMarkupContent(30, "批号 ");
                    builder.AddContent(31, SourceBatchNo);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // DuplicateGoods is set by DetectDuplicateAsync. While it holds a record, this bar
            // offers to use that record instead of creating a new one.
            if (DuplicateGoods != null)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "qa-duplicate-bar");
                builder.OpenElement(34, "div");
                builder.OpenComponent<Icon>(35);
                builder.AddAttribute(36, "Type", "warning");
                builder.AddAttribute(37, "Theme", "outline");
                builder.AddAttribute(38, "Style", "color:#faad14; margin-right:6px;");
                builder.CloseComponent();
                builder.AddMarkupContent(39, "\n                ");
                builder.AddMarkupContent(40, "<span>系统已存在批准文号一致的商品: </span>\n                ");
                builder.OpenElement(41, "b");
                builder.AddContent(42, DuplicateGoods.GoodName);
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n                ");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "style", "color:#8c8c8c; margin-left:6px;");
                builder.AddContent(46, DuplicateGoods.Spec);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(47, "\n            ");
                builder.OpenComponent<Button>(48);
                builder.AddAttribute(49, "Type", "primary");
                builder.AddAttribute(50, "Size", "small");
                builder.AddAttribute(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUseExistingClick));
                // The button's child content is a separate fragment with its own builder, so its
                // sequence numbers 53 to 56 only need to be stable within that fragment.
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.OpenComponent<Icon>(53);
                    buttonBuilder.AddAttribute(54, "Type", "check");
                    buttonBuilder.AddAttribute(55, "Theme", "outline");
                    buttonBuilder.CloseComponent();
                    buttonBuilder.AddMarkupContent(56, " 立即选用\n            ");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "qa-form-grid");

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "qa-form-row");
            builder.AddMarkupContent(61, "<label class=\"qa-label qa-required\">商品名称</label>\n            ");
            // Each AddTextInput call takes six sequence numbers starting at the one given (here 62
            // to 67). The getter expression lets the input identify the bound field.
            AddTextInput(builder, 62, "必填，厂家商品名/商标名，如 安来", GoodsForm.GoodName,
                value => GoodsForm.GoodName = value, () => GoodsForm.GoodName);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\n\n        ");

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "qa-form-row");
            builder.AddMarkupContent(70, "<label class=\"qa-label\">通用名称</label>\n            ");
            AddTextInput(builder, 71, "选填，药品通用名，如 厄贝沙坦片", GoodsForm.ProductName,
                value => GoodsForm.ProductName = value, () => GoodsForm.ProductName);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n\n        ");

            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "qa-form-row");
            builder.AddMarkupContent(79, "<label class=\"qa-label qa-required\">批准文号</label>\n            ");
            // This is the only text input with a blur handler. Leaving the field reruns the
            // duplicate check against whatever was typed.
            AddTextInput(builder, 80, "必填，如 国药准字H37020715", GoodsForm.Aprvno,
                value => GoodsForm.Aprvno = value, () => GoodsForm.Aprvno,
                EventCallback.Factory.Create<FocusEventArgs>(this, OnAprvnoBlurAsync));
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n\n        ");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "qa-form-row qa-form-row-half");
            builder.OpenElement(89, "div");
            builder.AddMarkupContent(90, "<label class=\"qa-label qa-required\">商品分类</label>\n                ");
            // The select's value type is the GoodsType enum and its item type is string. The
            // options come from GoodTypeOptions, which does not include GoodsType.None.
            builder.OpenComponent<Select<Models.Common.Enums.GoodsType, string>>(91);
            builder.AddAttribute(92, "Style", "width: 100%;");
            builder.AddAttribute(93, "Value", GoodsForm.GoodType);
            builder.AddAttribute(94, "ValueChanged", EventCallback.Factory.Create<Models.Common.Enums.GoodsType>(this, value => GoodsForm.GoodType = value));
            builder.AddAttribute(95, "ValueExpression", (Expression<Func<Models.Common.Enums.GoodsType>>)(() => GoodsForm.GoodType));
            builder.AddAttribute(96, "SelectOptions", (RenderFragment)(optionBuilder =>
            {
                // The loop reuses sequence 97 for every option. This is the normal pattern for a
                // loop, because each iteration comes from the same source position.
                foreach (var option in GoodTypeOptions)
                {
                    optionBuilder.OpenComponent<SelectOption<Models.Common.Enums.GoodsType, string>>(97);
                    optionBuilder.AddAttribute(98, "Value", option.Value);
                    optionBuilder.AddAttribute(99, "Label", option.Label);
                    optionBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            // The tag reflects the state set in OpenAsync. Choosing another category only sets
            // GoodType, so the tag stays visible after a manual change.
            if (IsCategoryInferred)
            {
                builder.OpenComponent<Tag>(136);
                builder.AddAttribute(137, "Color", "blue");
                builder.AddAttribute(138, "Style", "margin-top:4px;");
                builder.AddAttribute(139, "ChildContent", (RenderFragment)(tagBuilder =>
                {
                    tagBuilder.AddMarkupContent(140, "自动推断（可修改）");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(141, "\n            ");
            builder.OpenElement(142, "div");
            builder.AddMarkupContent(143, "<label class=\"qa-label qa-required\">主单位</label>\n                ");
            AddTextInput(builder, 144, "如 盒/瓶/支/克", GoodsForm.Unit,
                value => GoodsForm.Unit = value, () => GoodsForm.Unit);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(149, "\n\n        ");

            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "qa-form-row qa-form-row-half");
            builder.OpenElement(152, "div");
            builder.AddMarkupContent(153, "<label class=\"qa-label\">规格</label>\n                ");
            AddTextInput(builder, 154, "选填", GoodsForm.Spec,
                value => GoodsForm.Spec = value, () => GoodsForm.Spec);
            builder.CloseElement();
            builder.AddMarkupContent(159, "\n            ");
            builder.OpenElement(160, "div");
            builder.AddMarkupContent(161, "<label class=\"qa-label\">包装数量</label>\n                ");
            // Zero is accepted here but never stored: OnSaveClick turns any value of 0 or less
            // into 1.
            builder.OpenComponent<InputNumber<int>>(162);
            builder.AddAttribute(163, "Min", 0);
            builder.AddAttribute(164, "Style", "width: 100%;");
            builder.AddAttribute(165, "Value", GoodsForm.PackageQty);
            builder.AddAttribute(166, "ValueChanged", EventCallback.Factory.Create<int>(this, value => GoodsForm.PackageQty = value));
            builder.AddAttribute(167, "ValueExpression", (Expression<Func<int>>)(() => GoodsForm.PackageQty));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(168, "\n\n        ");

            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "qa-form-row");
            builder.AddMarkupContent(171, "<label class=\"qa-label\">生产厂家</label>\n            ");
            AddTextInput(builder, 172, "选填，来自追溯码企业资料", GoodsForm.Factory,
                value => GoodsForm.Factory = value, () => GoodsForm.Factory);
            builder.CloseElement();
            builder.AddMarkupContent(177, "\n\n        ");

            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "qa-form-row qa-tip-row");
            builder.OpenComponent<Icon>(180);
            builder.AddAttribute(181, "Type", "info-circle");
            builder.AddAttribute(182, "Theme", "outline");
            builder.AddAttribute(183, "Style", "color:#8c8c8c; margin-right:6px;");
            builder.CloseComponent();
            builder.AddMarkupContent(184, "\n            ");
            builder.AddMarkupContent(185, "<span>零售价 / 进价 留空，按 0 入库；可在 <b>商品资料 → 编辑</b> 中补充</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// 输出一个双向绑定的文本输入框
        /// </summary>
        void AddTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string value,
            Action<string> setValue, Expression<Func<string>> valueExpression, EventCallback<FocusEventArgs>? onBlur = null)
        {
            // OnBlur takes sequence+1 only when a handler is given. Skipping it leaves the other
            // attributes on the same numbers either way. Value, ValueChanged and ValueExpression
            // together form the usual two-way binding triple.
            builder.OpenComponent<Input<string>>(sequence);
            if (onBlur.HasValue)
            {
                builder.AddAttribute(sequence + 1, "OnBlur", onBlur.Value);
            }
            builder.AddAttribute(sequence + 2, "Placeholder", placeholder);
            builder.AddAttribute(sequence + 3, "Value", value);
            builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// 打开弹窗。可传入追溯码推断的默认字段。
        /// </summary>
        public async Task OpenAsync(QuickAddPrefillData? prefill)
        {
            // Every open resets the per-dialog state, including Saving and any duplicate warning
            // left over from a previous open.
            Visible = true;
            Saving = false;
            DuplicateGoods = null;
            IsCategoryInferred = false;
            // A null prefill gives RowIndex 0, blank source fields, no source bar and an empty
            // form apart from the defaults set below.
            RowIndex = prefill?.RowIndex ?? 0;

            // 记录追溯码来源信息，供顶部展示
            SourceGoodName = prefill?.GoodName ?? string.Empty;
            SourceProductName = prefill?.ProductName ?? string.Empty;
            SourceApprovalNo = prefill?.ApprovalNo ?? string.Empty;
            SourceBatchNo = prefill?.BatchNo ?? string.Empty;
            // The source bar is keyed on the names only, so prefill carrying just an approval
            // number fills the form but shows no bar.
            SourceInfoVisible = !string.IsNullOrWhiteSpace(SourceGoodName)
                || !string.IsNullOrWhiteSpace(SourceProductName);

            // 以追溯码返回的数据为默认值
            GoodsForm = new GoodsBaseinfoDto
            {
                GoodName = prefill?.GoodName ?? string.Empty,
                ProductName = prefill?.ProductName ?? string.Empty,
                Aprvno = prefill?.ApprovalNo ?? string.Empty,
                Spec = prefill?.PackageSpec ?? string.Empty,
                Factory = prefill?.Manufacturer ?? string.Empty,
                // 允许用户后续在弹窗中改，默认按批准文号和包装规格推断
                Unit = InferDefaultUnit(prefill?.ApprovalNo, prefill?.PackageSpec),
                PackageQty = 1,
                UsefulTimeLen = 36,
            };

            // 根据批准文号推断商品分类（国药准字H → 西药，Z → 中成药，B → 保健品）
            GoodsForm.GoodType = InferGoodType(prefill?.ApprovalNo);
            // The flag is computed before the fallback below, so a default Pharmacy chosen because
            // inference failed is not tagged as inferred.
            IsCategoryInferred = GoodsForm.GoodType != Models.Common.Enums.GoodsType.None;

            // 如果推断失败，提供一个默认的西药作为起点（用户可在下拉框中改）
            if (GoodsForm.GoodType == Models.Common.Enums.GoodsType.None)
            {
                // Example: an approval number without "准字", or with an unmapped letter after it,
                // ends up here and starts as Pharmacy.
                GoodsForm.GoodType = Models.Common.Enums.GoodsType.Pharmacy;
            }

            // The modal is rendered before the lookup starts, so it appears while the query runs.
            // InvokeAsync is used because callers may not be on the component's dispatcher.
            await InvokeAsync(StateHasChanged);

            // 若批准文号已预填，顺便做一次存在性检查
            if (!string.IsNullOrWhiteSpace(GoodsForm.Aprvno))
            {
                // This check runs only when the prefill supplied an approval number; otherwise the
                // first check happens on blur.
                await DetectDuplicateAsync(GoodsForm.Aprvno);
            }
        }

        /// <summary>
        /// 取消弹窗
        /// </summary>
        void OnCancelClick()
        {
            // Cancel only hides the dialog. The form keeps its values until the next OpenAsync
            // replaces them.
            Visible = false;
        }

        /// <summary>
        /// 批准文号失焦时检查系统内是否已存在。若存在，提示复用
        /// </summary>
        async Task OnAprvnoBlurAsync()
        {
            // Clearing the approval number removes a stale duplicate warning without querying.
            if (string.IsNullOrWhiteSpace(GoodsForm.Aprvno)) { DuplicateGoods = null; return; }
            await DetectDuplicateAsync(GoodsForm.Aprvno);
        }

        /// <summary>
        /// 使用已存在的商品（跳过新增，直接赋码）
        /// </summary>
        async Task OnUseExistingClick()
        {
            // This guard handles a click arriving after DuplicateGoods was cleared.
            if (DuplicateGoods == null) return;
            // The modal is hidden before the callback runs, and the callback receives the existing
            // record exactly as a newly created one would be delivered.
            Visible = false;
            await OnGoodsCreated.InvokeAsync(DuplicateGoods);
        }

        /// <summary>
        /// 保存商品
        /// </summary>
        async Task OnSaveClick()
        {
            // The checks run in order, and the first failure shows its warning and returns. Saving
            // is never set on these paths, so nothing needs resetting.
            if (string.IsNullOrWhiteSpace(GoodsForm.GoodName))
            {
                await Message.Warning("请填写商品名称"); return;
            }
            if (string.IsNullOrWhiteSpace(GoodsForm.Aprvno))
            {
                await Message.Warning("请填写批准文号"); return;
            }
            // None is not among the select options and OpenAsync replaces it with Pharmacy. This
            // check covers a form that reached saving some other way.
            if (GoodsForm.GoodType == Models.Common.Enums.GoodsType.None)
            {
                await Message.Warning("请选择商品分类"); return;
            }
            if (string.IsNullOrWhiteSpace(GoodsForm.Unit))
            {
                await Message.Warning("请填写主单位"); return;
            }

            try
            {
                // The explicit StateHasChanged shows the button's loading state before the first
                // await starts the DAL work.
                Saving = true;
                StateHasChanged();

                var codeParam = new CreateGoodCodeParam
                {
                    TenantId = CurrentUser.TenantId
                };

                // A new code is requested on every save attempt and overwrites the form's previous
                // code. The DAL calls run on the thread pool through Task.Run.
                GoodsForm.GoodCode = await Task.Run(() => GoodsBaseinfoDal.CreateGoodCode(codeParam));
                // Example: a package quantity left at 0 in the number input is stored as 1.
                if (GoodsForm.PackageQty <= 0) GoodsForm.PackageQty = 1;

                var createParam = new CreateGoodsBaseinfoParam { GoodsBaseinfo = GoodsForm };
                var entity = await Task.Run(() => GoodsBaseinfoDal.SaveGoodsBaseinfo(createParam));

                // Mapster copies the returned entity into a DTO, so the message and the callback
                // show the values as saved, including the generated code.
                var savedDto = Mapster.TypeAdapter.Adapt<GoodsBaseinfoDto>(entity);

                // The modal closes only after a successful save. On an exception it stays open
                // with the entered data so the user can retry.
                Visible = false;
                await Message.Success($"已新增商品: {savedDto.GoodName} ({savedDto.GoodCode})");
                await OnGoodsCreated.InvokeAsync(savedDto);
            }
            catch (Exception ex)
            {
                // Any exception from code generation, saving or mapping ends here. The user sees
                // its message and the form stays as it was.
                await Message.Error("新增失败: " + ex.Message);
            }
            finally
            {
                // This runs on both success and failure, so the OK button never stays in its
                // loading state.
                Saving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 后台检查批准文号是否已存在
        /// </summary>
        async Task DetectDuplicateAsync(string aprvno)
        {
            try
            {
                // Only one match matters here, so the page size is 1 and the first page is
                // requested.
                var param = new GetGoodsBaseinfoListParam
                {
                    Aprvno = aprvno,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1, TotalCount = 0 }
                };
                var list = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoListNoImage(param));
                // A null result, a null Values collection or an empty page all clear
                // DuplicateGoods, which hides the warning bar.
                DuplicateGoods = list?.Values?.FirstOrDefault();
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                // A failed lookup clears the warning, and saving a new record is still allowed.
                DuplicateGoods = null;
            }
        }

        /// <summary>
        /// 根据批准文号"准字"后的字母推断商品分类
        /// H/S/J → 西药，Z → 中成药，B → 保健品，其他无法推断
        /// </summary>
        static Models.Common.Enums.GoodsType InferGoodType(string? aprvno)
        {
            if (string.IsNullOrWhiteSpace(aprvno)) return Models.Common.Enums.GoodsType.None;

            // Example: in "国药准字H37020715" the marker starts at index 2, so the letter read at
            // index 4 is 'H' and the result is Pharmacy. The length check rejects a string that
            // ends at the marker, such as "国药准字".
            var idx = aprvno.IndexOf("准字", StringComparison.Ordinal);
            if (idx < 0 || idx + 2 >= aprvno.Length) return Models.Common.Enums.GoodsType.None;

            // Upper-casing means a lowercase letter such as 'z' after the marker maps the same as
            // 'Z'.
            var charType = char.ToUpperInvariant(aprvno[idx + 2]);
            return charType switch
            {
                'H' => Models.Common.Enums.GoodsType.Pharmacy,     // 国药准字H（化学药品）
                'Z' => Models.Common.Enums.GoodsType.ChinesePatent, // 国药准字Z（中成药）
                'S' => Models.Common.Enums.GoodsType.Pharmacy,     // 国药准字S（生物制品）
                'J' => Models.Common.Enums.GoodsType.Pharmacy,     // 进口药品
                'B' => Models.Common.Enums.GoodsType.Healthcare,   // 保健食品批准文号
                _ => Models.Common.Enums.GoodsType.None,
            };
        }

        /// <summary>
        /// 根据批准文号/包装规格推断主单位
        /// 中药饮片/中草药默认"克"，其他默认"盒"
        /// </summary>
        static string InferDefaultUnit(string? aprvno, string? packageSpec)
        {
            // The category comes from the same approval-number rule the form uses. Only when it is
            // one of the two herbal types does the unit default to grams.
            var type = InferGoodType(aprvno);
            if (type == Models.Common.Enums.GoodsType.ChineseMedicine || type == Models.Common.Enums.GoodsType.Chinesemedical)
            {
                return "克";
            }

            // 根据规格推断
            if (!string.IsNullOrWhiteSpace(packageSpec))
            {
                // The order decides ties: a spec containing both 瓶 and 袋 gives 瓶. A spec with none
                // of the three characters, for example "0.15g*12片", falls through to 盒.
                if (packageSpec.Contains("瓶")) return "瓶";
                if (packageSpec.Contains("袋")) return "袋";
                if (packageSpec.Contains("支")) return "支";
            }

            return "盒";
        }

        /// <summary>
        /// 快捷新增弹窗的预填数据
        /// </summary>
        public class QuickAddPrefillData
        {
            /// <summary>
            /// RowIndex is copied into the modal's RowIndex. A value above 0 puts that row number
            /// into the title and the save button text.
            /// </summary>
            public int RowIndex { get; set; }
            public string GoodName { get; set; }
            public string ProductName { get; set; }
            public string ApprovalNo { get; set; }
            public string BatchNo { get; set; }
            public string PackageSpec { get; set; }
            public string Manufacturer { get; set; }
        }
    }
}
