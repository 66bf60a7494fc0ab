/*
 * Blazor page, routed by hand-built render tree, that creates or edits one goods record of type
 * GoodsType.Qixie. OnInitializedAsync either loads an existing record by Id (redirecting to
 * another page when the stored type differs) or builds a blank form with defaults, optional
 * query-string prefill and a generated code. Every input writes straight into the shared `form`
 * and `MedicalInsurance` DTOs or the `DICodeItems` list, and the header switches between a
 * read-only summary and an editable card above six tabs. A lookup drawer builds comparison rows
 * through BuildMedicalDiffRows and copies picked values back through OnDrugSelected. OnSubmitClick
 * validates, saves the goods entity, then the Yibao record keyed by GoodCode, then the DI codes,
 * and finally reloads or navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{

    /// <summary>
    /// Without a route value the page is in create mode; with a GUID it is in edit mode, because
    /// IsEdit is simply Id.HasValue.
    /// </summary>
    [Route("/management/goods/edit-qixie")]
    [Route("/management/goods/edit-qixie/{Id:guid}")]
    public class GoodsEditQixie : ComponentBase
    {
        #region 依赖注入

        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; }
        /// <summary>
        /// Builds every fresh object this page needs: the create-mode form, the CreateGoodCodeParam
        /// and blank GoodsBaseinfoYibaoDto instances.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        /// <summary>
        /// Reads and saves the Yibao record, which is looked up and written by GoodCode rather than
        /// by goods Id.
        /// </summary>
        [Inject] private GoodsBaseinfoYibaoDal YibaoDal { get; set; }
        [Inject] private GoodsBaseinfoBll GoodsBaseinfoBll { get; set; }
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }

        #endregion

        #region 参数

        /// <summary>
        /// Route value for edit mode; it is also the target of the create-then-redirect flow, which
        /// appends ?saved=1.
        /// </summary>
        [Parameter]
        public Guid? Id { get; set; }

        /// <summary>是否使用跳转参数预填表单</summary>
        [Parameter, SupplyParameterFromQuery(Name = "loadFromNhsa")]
        public bool LoadFromNhsa { get; set; }

        /// <summary>预填医保器械分类代码（从国家医保器械分类清单页跳转）</summary>
        [Parameter, SupplyParameterFromQuery(Name = "deviceStdCode")]
        public string? PresetDeviceStdCode { get; set; }

        /// <summary>预填器械名称</summary>
        [Parameter, SupplyParameterFromQuery(Name = "goodName")]
        public string? PresetGoodName { get; set; }

        /// <summary>预填注册证号</summary>
        [Parameter, SupplyParameterFromQuery(Name = "aprvno")]
        public string? PresetAprvno { get; set; }

        /// <summary>预填规格</summary>
        [Parameter, SupplyParameterFromQuery(Name = "spec")]
        public string? PresetSpec { get; set; }

        /// <summary>预填型号</summary>
        [Parameter, SupplyParameterFromQuery(Name = "model")]
        public string? PresetModel { get; set; }

        /// <summary>预填生产厂家</summary>
        [Parameter, SupplyParameterFromQuery(Name = "factory")]
        public string? PresetFactory { get; set; }

        /// <summary>预填医保器械分类名称</summary>
        [Parameter, SupplyParameterFromQuery(Name = "prodCatName")]
        public string? PresetProdCatName { get; set; }

        #endregion

        #region 状态

        /// <summary>
        /// Starts as true so the first render shows only the spinner until OnInitializedAsync
        /// clears it in its finally block.
        /// </summary>
        private bool Loading = true;
        /// <summary>
        /// True only while OnSubmitClick is saving; it drives the save button's Loading state, the
        /// DI code editor's Disabled flag and the saving CSS class on the shell.
        /// </summary>
        private bool Saving;
        /// <summary>
        /// The one DTO every basic and tab input binds to. LoadDetail or create mode replaces it
        /// wholesale; the bindings survive because the render fragments are rebuilt on each render
        /// and read the field again.
        /// </summary>
        private GoodsBaseinfoDto form = new();
        /// <summary>
        /// Replaced by the DICodeTagEditor through ItemsChanged, and written to storage by
        /// UpsertGoodsDICodes against the saved goods Id.
        /// </summary>
        private List<GoodsDICodeMappingItemDto> DICodeItems = new();
        /// <summary>
        /// Kept apart from `form` and saved separately through YibaoDal, always with form.GoodCode
        /// copied in as its key.
        /// </summary>
        private GoodsBaseinfoYibaoDto MedicalInsurance = new();
        /// <summary>
        /// Must equal one of the TabItems keys, because RenderBody compares these literal strings;
        /// any other value renders the tab nav with no tab body.
        /// </summary>
        private string ActiveTab = "price";
        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree;
        /// OnSyncMedicalInsuranceClick does nothing while it is still null.
        /// </summary>
        private MedicalInsuranceLookupDrawer? UcMedicalInsuranceLookupDrawer;

        /// <summary>新增保存后跳转回来时携带 ?saved=1，OnAfterRenderAsync 中 show toast 一次。</summary>
        [Parameter, SupplyParameterFromQuery(Name = "saved")]
        public string? SavedFlag { get; set; }
        #endregion

        #region 计算属性

        /// <summary>当前是否为"编辑已有商品"模式（Id 链接带了 GUID）</summary>
        private bool IsEdit => Id.HasValue;

        /// <summary>页面标题（新增 / 编辑 + 中文类型）</summary>
        private string TitleText => (IsEdit ? "编辑" : "新增") + GoodsTypeExtensions.ToChineseName(GoodsType.Qixie);

        /// <summary>左侧状态文本（商品状态枚举 → 中文）</summary>
        private string StatusText => form.State switch
        {
            GoodsStatus.New => "新商品",
            GoodsStatus.InUse => "使用中",
            GoodsStatus.Disabled => "禁止使用",
            GoodsStatus.None => "不再使用",
            _ => "未知状态"
        };

        /// <summary>左侧状态标签样式</summary>
        private string StatusTagClass => form.State switch
        {
            GoodsStatus.New => "goodedit-summary-tag-primary",
            GoodsStatus.InUse => "goodedit-summary-tag-success",
            GoodsStatus.Disabled => "goodedit-summary-tag-danger",
            GoodsStatus.None => "goodedit-summary-tag-default",
            _ => "goodedit-summary-tag-default"
        };
        /// <summary>
        /// Chooses between the summary (false) and the editable basic-info card (true).
        /// OnInitializedAsync sets it to !IsEdit, and the collapse button exists only in edit mode,
        /// so create mode stays expanded.
        /// </summary>
        private bool IsHeaderEditMode = false;

        /// <summary>
        /// Both handlers only flip the flag; the Blazor event callback re-renders the component
        /// afterwards.
        /// </summary>
        private void OnExpandHeaderClick() => IsHeaderEditMode = true;
        private void OnCollapseHeaderClick() => IsHeaderEditMode = false;
        #endregion

        #region 页面布局

        /// <summary>
        /// Options for the type select. In create mode OnSubmitClick forces GoodsType.Qixie before
        /// saving, so a different choice only takes effect on an existing record.
        /// </summary>
        private static readonly (GoodsType Value, string Label)[] GoodsTypeOptions =
        {
            (GoodsType.Xiyao, "西药"),
            (GoodsType.Zhongchengyao, "中成药"),
            (GoodsType.Zhongyaoyinpian, "中药饮片"),
            (GoodsType.Zhongcaoyao, "中草药"),
            (GoodsType.Qixie, "医疗器械"),
            (GoodsType.Baojianpin, "保健品"),
            (GoodsType.Shipin, "食品"),
            (GoodsType.Huazhuangpin, "化妆品"),
            (GoodsType.Xiaoduyongpin, "消毒用品"),
            (GoodsType.Yiliaofuwu, "医疗服务"),
            (GoodsType.Qita, "其他"),
        };

        /// <summary>
        /// Order here is the order of the tab buttons. Each key must match a branch in RenderBody.
        /// </summary>
        private static readonly (string Key, string Text)[] TabItems =
        {
            ("price", "价格与效期"),
            ("package", "包装与拆零"),
            ("points", "积分设置"),
            ("stock", "库存信息"),
            ("factory", "注册与质量"),
            ("medical", "医保信息"),
        };

        /// <summary>
        /// Only three statuses can be picked. GoodsStatus.None still appears through StatusText,
        /// but a record in that state shows no active pill.
        /// </summary>
        private static readonly (GoodsStatus Value, string Text)[] StatusPills =
        {
            (GoodsStatus.InUse, "使用中"),
            (GoodsStatus.New, "新商品"),
            (GoodsStatus.Disabled, "禁止使用"),
        };

        /// <summary>
        /// Integer values written into form.DrugType by the device-class pill group; 0 is the first
        /// option.
        /// </summary>
        private static readonly (int Value, string Text)[] DeviceClassPills =
        {
            (0, "无"),
            (1, "Ⅰ"),
            (2, "Ⅱ"),
            (3, "Ⅲ"),
        };

        /// <summary>
        /// Shared by two fields, UsefulTimeUnit and UsefulAndMftTimeAccuracy, so both store one of
        /// these three strings.
        /// </summary>
        private static readonly (string Value, string Text)[] TimeUnitPills =
        {
            ("年", "年"),
            ("月", "月"),
            ("天", "天"),
        };

        /// <summary>
        /// Value and text are the same, so the stored string is exactly the label shown.
        /// </summary>
        private static readonly (string Value, string Text)[] StorageConditionPills =
        {
            ("常温", "常温"),
            ("阴凉", "阴凉"),
            ("冷藏", "冷藏"),
            ("冷冻", "冷冻"),
        };

        /// <summary>
        /// Same value-equals-label rule as the storage pills; the chosen string goes into
        /// form.MaintenanceMethod.
        /// </summary>
        private static readonly (string Value, string Text)[] MaintenanceMethodPills =
        {
            ("普通养护", "普通养护"),
            ("重点养护", "重点养护"),
        };

        /// <summary>
        /// Written by hand instead of Razor, so the sequence numbers are literal constants. Each
        /// one must stay tied to the same source position across renders, because the diff uses
        /// them to match old and new frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While loading, only a centered Spin is emitted, so none of the form fragments read
            // `form` yet.
            if (Loading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
                builder.OpenComponent<Spin>(2);
                builder.AddAttribute(3, "Size", "large");
                builder.AddAttribute(4, "Tip", "加载中...");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // EditPageLayout receives the header and body as two RenderFragment delegates
                // built from the methods below.
                builder.OpenComponent<EditPageLayout>(5);
                builder.AddAttribute(6, "MaxWidth", "1280px");
                builder.AddAttribute(7, "TitleContent", (RenderFragment)RenderTitle);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderBody);
                builder.CloseComponent();
            }

            // The drawer sits outside the if/else, so it exists in both states and its reference
            // can be captured even during loading.
            builder.OpenComponent<MedicalInsuranceLookupDrawer>(9);
            // The drawer calls this delegate with a lookup result to get comparison rows. The row
            // keys it returns are the same keys OnDrugSelected later tests in PickedFields.
            builder.AddAttribute(10, "DiffRowsBuilder", new Func<MedicalInsuranceLookupResult, List<SyncFieldDiffPanel.DiffRow>>(BuildMedicalDiffRows));
            builder.AddAttribute(11, "OnDrugSelected", EventCallback.Factory.Create<MedicalLookupSelection>(this, OnDrugSelected));
            // Stores the live drawer instance so the sync buttons can call OpenAsync on it.
            builder.AddComponentReferenceCapture(12, component => UcMedicalInsuranceLookupDrawer = (MedicalInsuranceLookupDrawer)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Header row: back button, title, a flex spacer, then the save button inside an AntDesign
        /// Space.
        /// </summary>
        private void RenderTitle(RenderTreeBuilder b)
        {
            b.OpenComponent<Button>(0);
            b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            b.AddAttribute(2, "Type", "text");
            b.AddAttribute(3, "Size", "large");
            b.AddAttribute(4, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(0,
                "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
            b.CloseComponent();

            b.OpenElement(5, "h2");
            b.AddAttribute(6, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
            b.AddContent(7, TitleText);
            b.CloseElement();

            // Flex-grow spacer that pushes the Space holding the save button to the right edge.
            b.AddMarkupContent(8, "<div style=\"flex:1;\"></div>");

            b.OpenComponent<Space>(9);
            b.AddAttribute(10, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<SpaceItem>(0);
                space.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(0);
                    item.AddAttribute(1, "Type", "primary");
                    // Shows the button spinner while Saving is true; this is the only visual
                    // feedback during a save.
                    item.AddAttribute(2, "Loading", Saving);
                    item.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClick));
                    item.AddAttribute(4, "ChildContent", TextContent("保存"));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }));
            b.CloseComponent();
        }

        /// <summary>
        /// Each sub-render sits inside its own region so the helper methods can restart their
        /// sequence numbers at 0 without clashing. Only the active tab is in the tree, but values
        /// from other tabs persist in `form`.
        /// </summary>
        private void RenderBody(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            // A trailing space is left when not saving; the class string still resolves to
            // goodedit-shell.
            b.AddAttribute(1, "class", "goodedit-shell " + (Saving ? "goodedit-form-saving" : ""));

            // The two header branches test opposite values of one flag, so exactly one of summary
            // or basic-info card renders.
            if (!IsHeaderEditMode)
            {
                b.OpenRegion(2);
                RenderSummary(b);
                b.CloseRegion();
            }
            if (IsHeaderEditMode)
            {
                b.OpenRegion(3);
                RenderBasicInfoCard(b);
                b.CloseRegion();
            }

            b.OpenRegion(4);
            RenderTabNav(b);
            b.CloseRegion();

            if (ActiveTab == "price")
            {
                b.OpenRegion(5);
                RenderPriceTab(b);
                b.CloseRegion();
            }
            if (ActiveTab == "package")
            {
                b.OpenRegion(6);
                RenderPackageTab(b);
                b.CloseRegion();
            }
            if (ActiveTab == "points")
            {
                b.OpenRegion(7);
                RenderPointsTab(b);
                b.CloseRegion();
            }
            if (ActiveTab == "stock")
            {
                b.OpenRegion(8);
                RenderStockTab(b);
                b.CloseRegion();
            }
            if (ActiveTab == "factory")
            {
                b.OpenRegion(9);
                RenderFactoryTab(b);
                b.CloseRegion();
            }
            if (ActiveTab == "medical")
            {
                b.OpenRegion(10);
                RenderMedicalTab(b);
                b.CloseRegion();
            }

            b.CloseElement();
        }

        /// <summary>收起态：商品摘要卡片</summary>
        private void RenderSummary(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-summary");

            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "goodedit-summary-main");

            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-summary-meta");
            // Values are typed as object so the string fields and the numeric StockQuantity can
            // share one loop; AddContent renders a null value as empty text.
            var metaItems = new (string Label, object? Value)[]
            {
                ("商品编码", form.GoodCode),
                ("类型", GoodsTypeExtensions.ToChineseName(form.GoodType)),
                ("快捷码", form.DoCode),
                ("当前库存", form.StockQuantity),
            };
            for (var i = 0; i < metaItems.Length; i++)
            {
                // A separator dot goes before every item except the first, so four items produce
                // three dots.
                if (i > 0)
                {
                    b.AddMarkupContent(6, "<span class=\"goodedit-summary-meta-dot\">·</span>");
                }
                b.OpenElement(7, "span");
                b.AddAttribute(8, "class", "goodedit-summary-meta-item");
                // The label goes in as raw markup; this is only safe to keep as markup while the
                // labels remain the constant strings above.
                b.AddMarkupContent(9, $"<span class=\"goodedit-summary-meta-label\">{metaItems[i].Label}</span> ");
                b.OpenElement(10, "strong");
                b.AddContent(11, metaItems[i].Value);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(12, "div");
            b.AddAttribute(13, "class", "goodedit-summary-title-row");
            b.OpenElement(14, "span");
            b.AddAttribute(15, "class", "goodedit-summary-name");
            b.AddContent(16, form.GoodName);
            b.CloseElement();
            // The second name appears only when ProductName is non-blank and differs from
            // GoodName, so an identical name is not shown twice.
            if (!string.IsNullOrWhiteSpace(form.ProductName) && form.ProductName != form.GoodName)
            {
                b.OpenElement(17, "span");
                b.AddAttribute(18, "class", "goodedit-summary-subname");
                b.AddContent(19, form.ProductName);
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", "goodedit-summary-tags");
            // Status and first-approval tags always render; the Aprvno and PackageSpec tags below
            // appear only when those fields are non-blank.
            RenderDotTag(b, 22, StatusTagClass, StatusText);
            RenderFirstApvTag(b, 23);
            if (!string.IsNullOrWhiteSpace(form.Aprvno))
            {
                RenderPlainTag(b, 24, form.Aprvno);
            }
            if (!string.IsNullOrWhiteSpace(form.PackageSpec))
            {
                RenderPlainTag(b, 25, form.PackageSpec);
            }
            b.CloseElement();

            b.CloseElement();

            b.OpenElement(26, "div");
            b.AddAttribute(27, "class", "goodedit-summary-actions");
            b.OpenElement(28, "div");
            b.AddAttribute(29, "class", "goodedit-summary-tools");
            // The same sync and first-approval buttons are rendered in the expanded card, so
            // either header state can open the lookup drawer.
            RenderSyncMedicalButton(b, 30);
            RenderFirstApvButton(b, 31);
            b.CloseElement();
            b.AddMarkupContent(32, "<div class=\"goodedit-summary-tools-divider\"></div>");
            b.OpenComponent<Button>(33);
            b.AddAttribute(34, "Type", "primary");
            b.AddAttribute(35, "Icon", IconType.Outline.Edit);
            // The only way out of the summary; it sets IsHeaderEditMode so RenderBody swaps in the
            // editable card.
            b.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExpandHeaderClick));
            b.AddAttribute(37, "ChildContent", TextContent("编辑"));
            b.CloseComponent();
            b.CloseElement();

            b.CloseElement();
        }

        /// <summary>展开态：基本信息编辑卡片</summary>
        private void RenderBasicInfoCard(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-card");

            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "goodedit-card-head");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-card-head-left");
            b.AddMarkupContent(6, "<div class=\"goodedit-card-title\">基本信息</div>");
            RenderFirstApvTag(b, 7);
            b.CloseElement();
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "goodedit-card-actions");
            RenderSyncMedicalButton(b, 10);
            RenderFirstApvButton(b, 11);
            // Collapse is offered only when editing an existing record; a new record has nothing
            // to summarize yet.
            if (IsEdit)
            {
                b.OpenComponent<Button>(12);
                b.AddAttribute(13, "Size", "small");
                b.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapseHeaderClick));
                b.AddAttribute(15, "Icon", IconType.Outline.Up);
                b.AddAttribute(16, "ChildContent", TextContent("收起"));
                b.CloseComponent();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(17, "div");
            b.AddAttribute(18, "class", "goodedit-card-body");
            b.OpenElement(19, "div");
            b.AddAttribute(20, "class", "goodedit-grid goodedit-grid--4");

            // Leaving the name field regenerates DoCode through OnGoodNameBlur; the required flag
            // only adds the marker span in RenderField.
            RenderField(b, 21, "器械名称",
                TextInput("请输入器械名称", form.GoodName, v => form.GoodName = v, () => form.GoodName, onBlur: OnGoodNameBlur),
                required: true);
            RenderField(b, 22, "通用名称",
                TextInput("请输入通用名", form.ProductName, v => form.ProductName = v, () => form.ProductName));
            // Locked in edit mode so the stored code, which also keys the Yibao record, cannot
            // change. MaxLength 8 matches the length check in OnSubmitClick.
            RenderField(b, 23, "商品编码",
                TextInput("自动生成", form.GoodCode, v => form.GoodCode = v, () => form.GoodCode, disabled: IsEdit, maxLength: 8));
            RenderField(b, 24, "商品类型", GoodsTypeSelect());

            RenderField(b, 25, "注册证号",
                TextInput("如：国械注准 20223010xxx", form.Aprvno, v => form.Aprvno = v, () => form.Aprvno));
            RenderField(b, 26, "生产厂家",
                TextInput("请输入生产厂家", form.Factory, v => form.Factory = v, () => form.Factory));
            RenderField(b, 27, "上市许可持有人",
                TextInput("请输入上市许可持有人", form.Holder, v => form.Holder = v, () => form.Holder));
            RenderField(b, 28, "生产地址",
                TextInput("请输入生产地址", form.FactoryAddress, v => form.FactoryAddress = v, () => form.FactoryAddress));

            RenderField(b, 29, "规格",
                TextInput("请输入规格", form.Spec, v => form.Spec = v, () => form.Spec));
            // This input edits form.Dosform. The create-mode prefill puts PresetModel into Spec,
            // not here.
            RenderField(b, 30, "型号",
                TextInput("请输入型号", form.Dosform, v => form.Dosform = v, () => form.Dosform));
            RenderField(b, 31, "主单位",
                PackUnitSelect("请选择主单位", form.Unit, v => form.Unit = v));
            RenderField(b, 32, "状态",
                PillGroup(form.State, StatusPills, v => form.State = v));

            RenderField(b, 33, "商品条码",
                TextInput("请输入商品条码", form.GoodBarCode, v => form.GoodBarCode = v, () => form.GoodBarCode));
            RenderField(b, 34, "快捷码",
                TextInput("拼音首字母", form.DoCode, v => form.DoCode = v, () => form.DoCode));
            // Read-only display; nothing on this page writes StockQuantity.
            RenderField(b, 35, "当前库存", c =>
            {
                c.OpenElement(0, "div");
                c.AddAttribute(1, "class", "goodedit-readonly-value");
                c.AddContent(2, form.StockQuantity);
                c.CloseElement();
            });
            RenderField(b, 36, "器械分类",
                PillGroup(form.DrugType, DeviceClassPills, v => form.DrugType = v));

            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderTabNav(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "sp-tab-nav");
            foreach (var tab in TabItems)
            {
                b.OpenElement(2, "button");
                b.AddAttribute(3, "class", PillTabCls(tab.Key));
                // The foreach variable is fresh on each iteration in C#, so every button's lambda
                // captures its own tab key.
                b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = tab.Key));
                b.AddContent(5, tab.Text);
                b.CloseElement();
            }
            b.CloseElement();
        }

        private void RenderPriceTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "价格与效期", "配置器械的价格信息及有效期设置。");

            RenderSubsection(b, 3, "价格信息");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--money");
            // Every MoneyInput is a decimal InputNumber with step 0.01, two decimal places and a
            // minimum of 0.
            RenderField(b, 6, "零售价",
                MoneyInput("0.00", form.SalePrice, v => form.SalePrice = v, () => form.SalePrice));
            RenderField(b, 7, "会员价",
                MoneyInput("0.00", form.MemberPrice, v => form.MemberPrice = v, () => form.MemberPrice));
            RenderField(b, 8, "最低售价",
                MoneyInput("0.00", form.MinSalePrice, v => form.MinSalePrice = v, () => form.MinSalePrice));
            RenderField(b, 9, "最新进价",
                MoneyInput("0.00", form.LastBuyinPrice, v => form.LastBuyinPrice = v, () => form.LastBuyinPrice));
            // Although it is shown on the price tab, this value is also reset to 0 when splitting
            // is switched off in OnIsAllowChaiLingChanged.
            RenderField(b, 10, "拆零最新进价",
                MoneyInput("0.00", form.LastChaiLingBuyinPrice, v => form.LastChaiLingBuyinPrice = v, () => form.LastChaiLingBuyinPrice));
            RenderField(b, 11, "限购数量",
                NumberInput("0", form.LimitQuantity, v => form.LimitQuantity = v, () => form.LimitQuantity));
            b.CloseElement();

            // Both headings go in one markup block whose span classes line them up over the five
            // fields in the grid below: three for shelf life, two for sales control.
            b.AddMarkupContent(12,
                "<div class=\"goodedit-subsection-row\"><div class=\"goodedit-span-3\"><div class=\"goodedit-subsection\">有效期</div></div>" +
                "<div class=\"goodedit-span-2\"><div class=\"goodedit-subsection\">销售控制</div></div></div>");
            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "goodedit-grid goodedit-grid--money");
            RenderField(b, 15, "有效期时长",
                NumberInput("时长", form.UsefulTimeLen, v => form.UsefulTimeLen = v, () => form.UsefulTimeLen));
            RenderField(b, 16, "有效期单位",
                PillGroup(form.UsefulTimeUnit, TimeUnitPills, v => form.UsefulTimeUnit = v));
            RenderField(b, 17, "生产/效期精度",
                PillGroup(form.UsefulAndMftTimeAccuracy, TimeUnitPills, v => form.UsefulAndMftTimeAccuracy = v));
            RenderField(b, 18, "允许临时调价",
                YesNoSwitch(form.IsAllowPosEditSalePrice, v => form.IsAllowPosEditSalePrice = v, () => form.IsAllowPosEditSalePrice));
            RenderField(b, 19, "允许调整折扣",
                YesNoSwitch(form.IsAllowPosEditDiscount, v => form.IsAllowPosEditDiscount = v, () => form.IsAllowPosEditDiscount));
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderPackageTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "包装与拆零", "配置器械的包装规格、UDI-DI 码以及拆零规则。");

            RenderSubsection(b, 3, "包装信息");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--money");
            RenderField(b, 6, "包装数量",
                NumberInput("包装数量", form.PackageQty, v => form.PackageQty = v, () => form.PackageQty));
            RenderField(b, 7, "最小制剂单位",
                TextInput("最小单位", form.MinPrepUnit, v => form.MinPrepUnit = v, () => form.MinPrepUnit));
            RenderField(b, 8, "包装规格",
                TextInput("如 50 片 × 24 板 / 盒", form.PackageSpec, v => form.PackageSpec = v, () => form.PackageSpec),
                cssClass: "goodedit-field goodedit-span-2");
            RenderField(b, 9, "商品品牌",
                TextInput("如鱼跃/欧姆龙", form.Brand, v => form.Brand = v, () => form.Brand));
            b.CloseElement();

            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "goodedit-grid goodedit-grid--money");
            b.AddAttribute(12, "style", "margin-top:8px;");
            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "goodedit-field goodedit-span-6");
            // Editor for the multiple DI codes; it hands back a whole new list, which replaces
            // DICodeItems.
            b.OpenComponent<DICodeTagEditor>(15);
            b.AddAttribute(16, "Label", "UDI-DI 码");
            b.AddAttribute(17, "Disabled", Saving);
            b.AddAttribute(18, "Items", DICodeItems);
            b.AddAttribute(19, "ItemsChanged", EventCallback.Factory.Create<List<GoodsDICodeMappingItemDto>>(this, v => DICodeItems = v));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();

            RenderSubsection(b, 20, "拆零管理");
            b.OpenElement(21, "div");
            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", "goodedit-inline-switch");
            b.AddMarkupContent(24, "<span class=\"goodedit-inline-switch-label\">允许拆零：</span>");
            b.OpenComponent<Switch>(25);
            b.AddAttribute(26, "Checked", form.IsAllowChaiLing);
            // Uses its own handler rather than YesNoSwitch, because turning splitting off must
            // also clear the related fields.
            b.AddAttribute(27, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnIsAllowChaiLingChanged));
            b.AddAttribute(28, "CheckedChildren", "是");
            b.AddAttribute(29, "UnCheckedChildren", "否");
            b.CloseComponent();
            b.CloseElement();

            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "goodedit-grid goodedit-grid--6");
            b.AddAttribute(32, "style", "margin-top:12px;");
            // The three split fields are disabled while IsAllowChaiLing is false, and the toggle
            // handler has already zeroed them.
            RenderField(b, 33, "拆零单位",
                PackUnitSelect("请选择拆零单位", form.ChaiLingUnit, v => form.ChaiLingUnit = v, disabled: !form.IsAllowChaiLing));
            RenderField(b, 34, "拆零转换比",
                NumberInput("转换比", form.ChaiLingRate, v => form.ChaiLingRate = v, () => form.ChaiLingRate, disabled: !form.IsAllowChaiLing));
            RenderField(b, 35, "拆零零售价",
                MoneyInput("0.00", form.ChaiLingSalePrice, v => form.ChaiLingSalePrice = v, () => form.ChaiLingSalePrice, disabled: !form.IsAllowChaiLing));
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderPointsTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "积分设置", "配置器械的销售提成规则、积分系数以及销售控制项。");

            RenderSubsection(b, 3, "积分与分类");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--4");
            RenderField(b, 6, "积分系数",
                MoneyInput("积分系数", form.PointRate, v => form.PointRate = v, () => form.PointRate));
            RenderField(b, 7, "ABC分类", c =>
            {
                c.OpenComponent<Select<string, string>>(0);
                c.AddAttribute(1, "Placeholder", "无");
                c.AddAttribute(2, "Style", "width:100%");
                c.AddAttribute(3, "Value", form.AbcClsfication);
                c.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => form.AbcClsfication = v));
                c.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => form.AbcClsfication));
                c.AddAttribute(6, "SelectOptions", (RenderFragment)(options =>
                {
                    // The empty string stands for no class; it is stored as-is in
                    // form.AbcClsfication.
                    foreach (var (value, label) in new[] { ("", "无"), ("A", "A类"), ("B", "B类"), ("C", "C类") })
                    {
                        options.OpenComponent<SelectOption<string, string>>(0);
                        options.AddAttribute(1, "Value", value);
                        options.AddAttribute(2, "Label", label);
                        options.CloseComponent();
                    }
                }));
                c.CloseComponent();
            });
            b.CloseElement();

            RenderSubsection(b, 8, "提成设置");
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "goodedit-inline-switch");
            b.AddMarkupContent(11, "<span class=\"goodedit-inline-switch-label\">是否使用提成：</span>");
            // YesNoSwitch returns a RenderFragment, so AddContent inserts the switch component in
            // place.
            b.AddContent(12, YesNoSwitch(form.IsUseCommission, v => form.IsUseCommission = v, () => form.IsUseCommission));
            b.CloseElement();

            b.OpenElement(13, "div");
            // The disabled modifier is only styling; the inputs are disabled through MoneyInput
            // and clicks are ignored in RenderCommissionCard.
            b.AddAttribute(14, "class", "goodedit-commission-cards " + (form.IsUseCommission ? "" : "goodedit-commission-cards--disabled"));
            // Three selectable cards, each bound to its own amount field. The card whose type
            // equals form.CommissionType gets the active class.
            RenderCommissionCard(b, 15, CommissionType.FixedAmount, "固定金额", "每件商品销售提固定金额", "元",
                form.CommissionFixedAmount, v => form.CommissionFixedAmount = v, () => form.CommissionFixedAmount);
            RenderCommissionCard(b, 16, CommissionType.SalesPriceRate, "按销售价格比例", "销售价 × 比例 = 提成金额", "%",
                form.CommissionSalesPriceRate, v => form.CommissionSalesPriceRate = v, () => form.CommissionSalesPriceRate);
            RenderCommissionCard(b, 17, CommissionType.ProfitRate, "按利润比例", "利润 × 比例 = 提成金额", "%",
                form.CommissionProfitRate, v => form.CommissionProfitRate = v, () => form.CommissionProfitRate);
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderStockTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "库存信息", "配置器械的库存预警上下限及默认存放货位。");

            RenderSubsection(b, 3, "库存设置");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--3");
            RenderField(b, 6, "库存上限",
                NumberInput("上限", form.MaxStockQuantity, v => form.MaxStockQuantity = v, () => form.MaxStockQuantity));
            RenderField(b, 7, "库存下限",
                NumberInput("下限", form.MinStockQuantity, v => form.MinStockQuantity = v, () => form.MinStockQuantity));
            RenderField(b, 8, "预警库存",
                NumberInput("预警值", form.WarningStockQuantity, v => form.WarningStockQuantity = v, () => form.WarningStockQuantity));
            b.CloseElement();

            RenderSubsection(b, 9, "默认货位");
            b.OpenElement(10, "div");
            b.AddMarkupContent(11, "<p class=\"goodedit-hint\">设置器械的默认存放货位，入库和盘点时将自动带入此货位（可在单据上修改）</p>");
            b.OpenComponent<WarehouseShelfCascader>(12);
            // OnSelected fills shelf and warehouse Ids and names, while ValueChanged updates only
            // DefaultShelfId from the cascader's string value.
            b.AddAttribute(13, "OnSelected", EventCallback.Factory.Create<WarehouseShelfDto>(this, OnDefaultShelfSelected));
            b.AddAttribute(14, "Value", form.DefaultShelfId);
            b.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => form.DefaultShelfId = v));
            b.CloseComponent();
            // The tag is keyed on the shelf name; if the warehouse name is missing, the tag reads
            // " / shelf".
            if (!string.IsNullOrEmpty(form.DefaultShelfName))
            {
                b.OpenElement(16, "div");
                b.AddAttribute(17, "style", "margin-top:12px;");
                b.OpenComponent<Tag>(18);
                b.AddAttribute(19, "Color", "blue");
                b.AddAttribute(20, "Style", "font-size:13px;padding:4px 12px;");
                b.AddAttribute(21, "ChildContent", (RenderFragment)(c =>
                {
                    c.AddContent(0, form.DefaultWarehouseName);
                    c.AddContent(1, " / ");
                    c.AddContent(2, form.DefaultShelfName);
                }));
                b.CloseComponent();
                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderFactoryTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "注册与质量", "维护器械的生产企业、注册信息及 GSP 质量管理。");

            RenderSubsection(b, 3, "许可与有效期");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--3");
            RenderField(b, 6, "生产许可证号",
                TextInput("如：苏药监械生产许 20210xxx 号", form.ManufacturerLicenseNo, v => form.ManufacturerLicenseNo = v, () => form.ManufacturerLicenseNo));
            RenderField(b, 7, "注册证有效期至", c =>
            {
                // Nullable DateTime, so clearing the picker stores null in AprvnoExpiryDate; no
                // ValueExpression is passed here.
                c.OpenComponent<EditableDatePicker<DateTime?>>(0);
                c.AddAttribute(1, "Style", "width:100%;");
                c.AddAttribute(2, "Format", "yyyy-MM-dd");
                c.AddAttribute(3, "Value", form.AprvnoExpiryDate);
                c.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => form.AprvnoExpiryDate = v));
                c.CloseComponent();
            });
            b.CloseElement();

            RenderSubsection(b, 8, "GSP 质量管理");
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "goodedit-grid goodedit-grid--3");
            RenderField(b, 11, "储存条件",
                PillGroup(form.StorageCondition, StorageConditionPills, v => form.StorageCondition = v));
            RenderField(b, 12, "养护方式",
                PillGroup(form.MaintenanceMethod, MaintenanceMethodPills, v => form.MaintenanceMethod = v));
            b.CloseElement();

            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "goodedit-grid goodedit-grid--3");
            RenderField(b, 15, "检测报告编号",
                TextInput("请输入检测报告编号", form.QualityReportNo, v => form.QualityReportNo = v, () => form.QualityReportNo));
            b.CloseElement();

            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "goodedit-grid goodedit-grid--1");
            RenderField(b, 18, "经营范围",
                TextAreaInput("请输入经营范围", form.BusinessScope, v => form.BusinessScope = v, () => form.BusinessScope));
            RenderField(b, 19, "质量标准",
                TextAreaInput("请输入质量标准", form.QltyStandard, v => form.QltyStandard = v, () => form.QltyStandard));
            b.CloseElement();

            b.CloseElement();
        }

        private void RenderMedicalTab(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-tab-card");
            RenderTabHead(b, 2, "医保信息", "维护器械的医保耗材编码、对码状态等医保相关信息。");

            RenderSubsection(b, 3, "医保对码信息");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "goodedit-grid goodedit-grid--3");
            // Every field on this tab binds to MedicalInsurance, not `form`; these values are
            // persisted through YibaoDal.Save.
            RenderField(b, 6, "已完成对码",
                YesNoSwitch(MedicalInsurance.IsMedicalInsuranceMapped, v => MedicalInsurance.IsMedicalInsuranceMapped = v, () => MedicalInsurance.IsMedicalInsuranceMapped),
                cssClass: "goodedit-field goodedit-span-3");
            RenderField(b, 7, "医保代码",
                TextInput("请输入医保代码", MedicalInsurance.MedicalInsuranceCode, v => MedicalInsurance.MedicalInsuranceCode = v, () => MedicalInsurance.MedicalInsuranceCode));
            RenderField(b, 8, "项目编码",
                TextInput("请输入项目编码", MedicalInsurance.ProjectCode, v => MedicalInsurance.ProjectCode = v, () => MedicalInsurance.ProjectCode));
            RenderField(b, 9, "医保品名",
                TextInput("请输入医保品名", MedicalInsurance.MedicalInsuranceName, v => MedicalInsurance.MedicalInsuranceName = v, () => MedicalInsurance.MedicalInsuranceName));
            RenderField(b, 10, "医保生产厂家",
                TextInput("请输入医保生产厂家", MedicalInsurance.MedicalInsuranceFactory, v => MedicalInsurance.MedicalInsuranceFactory = v, () => MedicalInsurance.MedicalInsuranceFactory),
                cssClass: "goodedit-field goodedit-span-3");
            b.CloseElement();

            b.CloseElement();
        }

        /// <summary>
        /// Renders one commission card. Clicking anywhere on it selects its CommissionType, but
        /// only while commissions are enabled.
        /// </summary>
        private void RenderCommissionCard(RenderTreeBuilder b, int seq, CommissionType type, string title, string desc, string unit,
            decimal value, Action<decimal> onChange, Expression<Func<decimal>> valueExpression)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-commission-card " + (form.CommissionType == type ? "active" : ""));
            b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (form.IsUseCommission)
                {
                    form.CommissionType = type;
                }
            }));
            // Title, description and unit are interpolated as raw markup; callers pass constant
            // strings.
            b.AddMarkupContent(3,
                "<div class=\"goodedit-commission-card-head\"><div class=\"goodedit-commission-card-radio\"></div>" +
                $"<div class=\"goodedit-commission-card-title\">{title}</div></div>");
            b.AddMarkupContent(4, $"<div class=\"goodedit-commission-card-desc\">{desc}</div>");
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "goodedit-commission-card-body");
            b.AddContent(7, MoneyInput("0.00", value, onChange, valueExpression, disabled: !form.IsUseCommission));
            b.AddMarkupContent(8, $"<span class=\"goodedit-commission-card-unit\">{unit}</span>");
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Wrapped in a region so it can be placed at any sequence number in both the summary and
        /// the card header.
        /// </summary>
        private void RenderSyncMedicalButton(RenderTreeBuilder b, int seq)
        {
            b.OpenRegion(seq);
            b.OpenComponent<Button>(0);
            b.AddAttribute(1, "Size", "small");
            b.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncMedicalInsuranceClick));
            b.AddAttribute(3, "Icon", IconType.Outline.Sync);
            b.AddAttribute(4, "ChildContent", TextContent("同步医保"));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Static and stateless: the button is always disabled and carries a tooltip, so it has no
        /// click handler.
        /// </summary>
        private static void RenderFirstApvButton(RenderTreeBuilder b, int seq)
        {
            b.OpenRegion(seq);
            b.OpenComponent<Tooltip>(0);
            b.AddAttribute(1, "Title", "开发中");
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<Button>(0);
                c.AddAttribute(1, "Size", "small");
                c.AddAttribute(2, "Disabled", true);
                c.AddAttribute(3, "Icon", IconType.Outline.Audit);
                c.AddAttribute(4, "ChildContent", TextContent("首营登记"));
                c.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Green success tag when IsFirstApvRegistered is true, warning tag otherwise, both through
        /// RenderDotTag.
        /// </summary>
        private void RenderFirstApvTag(RenderTreeBuilder b, int seq)
        {
            RenderDotTag(b, seq,
                form.IsFirstApvRegistered ? "goodedit-summary-tag-success" : "goodedit-summary-tag-warning",
                form.IsFirstApvRegistered ? "首营已登记" : "首营未登记");
        }

        private static void RenderDotTag(RenderTreeBuilder b, int seq, string tagClass, string text)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "goodedit-summary-tag " + tagClass);
            b.AddMarkupContent(2, "<span class=\"goodedit-summary-tag-dot\"></span>");
            b.AddContent(3, text);
            b.CloseElement();
            b.CloseRegion();
        }

        private static void RenderPlainTag(RenderTreeBuilder b, int seq, string text)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "goodedit-summary-tag goodedit-summary-tag-default");
            b.AddContent(2, text);
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Emits title and description as a single markup frame at the caller's sequence number.
        /// </summary>
        private static void RenderTabHead(RenderTreeBuilder b, int seq, string title, string desc)
        {
            b.AddMarkupContent(seq,
                $"<div class=\"goodedit-tab-card-head\"><div class=\"goodedit-tab-card-title\">{title}</div>" +
                $"<div class=\"goodedit-tab-card-desc\">{desc}</div></div>");
        }

        private static void RenderSubsection(RenderTreeBuilder b, int seq, string text)
        {
            b.AddMarkupContent(seq, $"<div class=\"goodedit-subsection\">{text}</div>");
        }

        /// <summary>
        /// Wraps a label and any RenderFragment body in a field div inside its own region. For
        /// example, required: true renders the ge-required span before the label text.
        /// </summary>
        private static void RenderField(RenderTreeBuilder b, int seq, string label, RenderFragment body,
            string cssClass = "goodedit-field", bool required = false)
        {
            b.OpenRegion(seq);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", cssClass);
            b.AddMarkupContent(2, required
                ? $"<label><span class=\"ge-required\"></span>{label}</label>"
                : $"<label>{label}</label>");
            b.AddContent(3, body);
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Plain-text child content for AntDesign buttons.
        /// </summary>
        private static RenderFragment TextContent(string text) => b => b.AddContent(0, text);

        /// <summary>
        /// Optional attributes are added only when a value is supplied, so the component's own
        /// defaults apply otherwise. Skipping sequence numbers on some renders is allowed because
        /// they stay constant per call site.
        /// </summary>
        private RenderFragment TextInput(string placeholder, string value, Action<string> onChange, Expression<Func<string>> valueExpression,
            Action? onBlur = null, bool? disabled = null, int? maxLength = null) => b =>
        {
            b.OpenComponent<Input<string>>(0);
            if (onBlur != null)
            {
                b.AddAttribute(1, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, onBlur));
            }
            b.AddAttribute(2, "Placeholder", placeholder);
            if (disabled.HasValue)
            {
                b.AddAttribute(3, "Disabled", disabled.Value);
            }
            if (maxLength.HasValue)
            {
                b.AddAttribute(4, "MaxLength", maxLength.Value);
            }
            b.AddAttribute(5, "Value", value);
            b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, onChange));
            b.AddAttribute(7, "ValueExpression", valueExpression);
            b.CloseComponent();
        };

        /// <summary>
        /// Two-row TextArea; the Rows attribute is an unsigned int, hence the 2u literal.
        /// </summary>
        private RenderFragment TextAreaInput(string placeholder, string value, Action<string> onChange, Expression<Func<string>> valueExpression) => b =>
        {
            b.OpenComponent<TextArea>(0);
            b.AddAttribute(1, "Placeholder", placeholder);
            b.AddAttribute(2, "Rows", 2u);
            b.AddAttribute(3, "Value", value);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, onChange));
            b.AddAttribute(5, "ValueExpression", valueExpression);
            b.CloseComponent();
        };

        /// <summary>
        /// Decimal specialization of NumberInput. For example, typing 12.345 is held to two decimal
        /// places by the Precision setting.
        /// </summary>
        private RenderFragment MoneyInput(string placeholder, decimal value, Action<decimal> onChange, Expression<Func<decimal>> valueExpression,
            bool? disabled = null)
            => NumberInput(placeholder, value, onChange, valueExpression, disabled, step: 0.01m, precision: 2);

        /// <summary>
        /// Min is default(T), which is 0 for the numeric types used here (int and decimal), so
        /// negative entries are blocked. Step and precision are set only when provided.
        /// </summary>
        private RenderFragment NumberInput<T>(string placeholder, T value, Action<T> onChange, Expression<Func<T>> valueExpression,
            bool? disabled = null, object? step = null, int? precision = null) => b =>
        {
            b.OpenComponent<InputNumber<T>>(0);
            b.AddAttribute(1, "Placeholder", placeholder);
            b.AddAttribute(2, "Style", "width:100%;");
            b.AddAttribute(3, "Min", default(T));
            if (step != null)
            {
                b.AddAttribute(4, "Step", step);
            }
            if (precision.HasValue)
            {
                b.AddAttribute(5, "Precision", precision.Value);
            }
            if (disabled.HasValue)
            {
                b.AddAttribute(6, "Disabled", disabled.Value);
            }
            b.AddAttribute(7, "Value", value);
            b.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create(this, onChange));
            b.AddAttribute(9, "ValueExpression", valueExpression);
            b.CloseComponent();
        };

        /// <summary>
        /// Binds Value/ValueChanged on the AntDesign Switch and labels the two states with the same
        /// texts as the split switch.
        /// </summary>
        private RenderFragment YesNoSwitch(bool value, Action<bool> onChange, Expression<Func<bool>> valueExpression) => b =>
        {
            b.OpenComponent<Switch>(0);
            b.AddAttribute(1, "CheckedChildren", "是");
            b.AddAttribute(2, "UnCheckedChildren", "否");
            b.AddAttribute(3, "Value", value);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, onChange));
            b.AddAttribute(5, "ValueExpression", valueExpression);
            b.CloseComponent();
        };

        /// <summary>
        /// Dictionary-backed select driven by the pack-unit constants; used for both the main unit
        /// and the split unit.
        /// </summary>
        private RenderFragment PackUnitSelect(string placeholder, string value, Action<string> onChange, bool? disabled = null) => b =>
        {
            b.OpenComponent<DictSelectWithManager>(0);
            b.AddAttribute(1, "DataType", ConstDefinition.DatalibPackUnit);
            b.AddAttribute(2, "DataTypeName", ConstDefinition.DatalibPackUnitName);
            b.AddAttribute(3, "Placeholder", placeholder);
            if (disabled.HasValue)
            {
                b.AddAttribute(4, "Disabled", disabled.Value);
            }
            b.AddAttribute(5, "Value", value);
            b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, onChange));
            b.CloseComponent();
        };

        /// <summary>
        /// Select over GoodsTypeOptions bound to form.GoodType; in create mode the choice is
        /// overridden at save.
        /// </summary>
        private RenderFragment GoodsTypeSelect() => b =>
        {
            b.OpenComponent<Select<GoodsType, string>>(0);
            b.AddAttribute(1, "Style", "width:100%; max-width:none;");
            b.AddAttribute(2, "Value", form.GoodType);
            b.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<GoodsType>(this, v => form.GoodType = v));
            b.AddAttribute(4, "ValueExpression", (Expression<Func<GoodsType>>)(() => form.GoodType));
            b.AddAttribute(5, "SelectOptions", (RenderFragment)(options =>
            {
                foreach (var option in GoodsTypeOptions)
                {
                    options.OpenComponent<SelectOption<GoodsType, string>>(0);
                    options.AddAttribute(1, "Value", option.Value);
                    options.AddAttribute(2, "Label", option.Label);
                    options.CloseComponent();
                }
            }));
            b.CloseComponent();
        };

        /// <summary>
        /// Renders one button per option, each with type=button so it never submits a form. The
        /// active one is found with the default equality comparer; for example, current "月" with
        /// TimeUnitPills marks the middle button. A null current matches nothing.
        /// </summary>
        private RenderFragment PillGroup<T>(T current, (T Value, string Text)[] options, Action<T> onPick) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "goodedit-pill-group");
            foreach (var option in options)
            {
                b.OpenElement(2, "button");
                b.AddAttribute(3, "type", "button");
                b.AddAttribute(4, "class", "goodedit-pill-item " + (EqualityComparer<T>.Default.Equals(current, option.Value) ? "active" : ""));
                b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onPick(option.Value)));
                b.AddContent(6, option.Text);
                b.CloseElement();
            }
            b.CloseElement();
        };

        #endregion

        #region 生命周期

        /// <summary>
        /// Runs once per component instance. Create and edit differ only in how `form` and
        /// MedicalInsurance are filled; Loading is cleared in finally even on the early return.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Loading = true;
            // New records open with the editable card; existing ones open on the summary.
            IsHeaderEditMode = !IsEdit;
            try
            {
                if (IsEdit)
                {
                    await LoadDetail();
                    // 编辑/查看：按实际类型跳转到对应专属页面
                    if (Id.HasValue &&
                        form.GoodType != GoodsType.Qixie &&
                        form.GoodType != GoodsType.None)
                    {
                        // Another goods type is sent to its own page with replace: true, so the
                        // back button does not return here; the return skips the rest, but finally
                        // still runs.
                        var target = GoodsRouteHelper.RouteOf(form.GoodType, form.Id);
                        Navigation.NavigateTo(target, forceLoad: false, replace: true);
                        return;
                    }
                }
                else
                {
                    // Create-mode defaults: a Qixie type, New status, and a shelf life of 36
                    // months with day-level date precision.
                    form = ModelCreator.Create<GoodsBaseinfoDto>();
                    form.GoodType = GoodsType.Qixie; // 入口固定为 "器械"
                    form.State = GoodsStatus.New;
                    form.UsefulTimeLen = 36;
                    form.UsefulTimeUnit = "月";
                    form.UsefulAndMftTimeAccuracy = "天";

                    // 预填从跳转参数
                    if (LoadFromNhsa)
                    {
                        // A preset name fills both GoodName and ProductName; a preset factory
                        // fills both Factory and Holder.
                        if (!string.IsNullOrWhiteSpace(PresetGoodName))
                        {
                            form.GoodName = PresetGoodName;
                            form.ProductName = PresetGoodName;
                        }
                        if (!string.IsNullOrWhiteSpace(PresetAprvno))
                            form.Aprvno = PresetAprvno;
                        if (!string.IsNullOrWhiteSpace(PresetSpec))
                            form.Spec = PresetSpec;
                        if (!string.IsNullOrWhiteSpace(PresetFactory))
                        {
                            form.Factory = PresetFactory;
                            form.Holder = PresetFactory;
                        }
                        // The model is appended to Spec instead of a separate field. For example,
                        // Spec "10ml" with model "A1" becomes "10ml / A1", a blank Spec becomes
                        // "A1", and nothing is appended if Spec already contains "A1".
                        if (!string.IsNullOrWhiteSpace(PresetModel) && !form.Spec.Contains(PresetModel))
                            form.Spec = string.IsNullOrWhiteSpace(form.Spec) ? PresetModel : form.Spec + " / " + PresetModel;
                        if (!string.IsNullOrWhiteSpace(PresetDeviceStdCode))
                            form.GbCode = PresetDeviceStdCode;
                    }

                    // A failed code generation does not stop the page; the user is told, and the
                    // empty-code check in OnSubmitClick blocks saving until a code is entered.
                    try
                    {
                        var codeParam = ModelCreator.Create<CreateGoodCodeParam>();
                        // The synchronous DAL call runs on a thread-pool thread through Task.Run,
                        // which is the pattern for every data call here.
                        form.GoodCode = await Task.Run(() => GoodsBaseinfoDal.CreateGoodCode(codeParam));
                    }
                    catch (Exception ex_)
                    {
                        await Message.Error("自动生成商品编码失败，请手动填写或重试: " + ex_.Message);
                    }

                    MedicalInsurance = ModelCreator.Create<GoodsBaseinfoYibaoDto>();
                }
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Handles the toast after a create. The new page is loaded with forceLoad, so this is its
        /// first render, and the flag is cleared first so the toast is not shown again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && SavedFlag == "1")
            {
                if (Id.HasValue)
                {
                    SavedFlag = null; // 防止反复 show
                    await Message.Success("添加成功");
                    // 显式 NavigateTo（forceLoad:false）走 SPA 客户端导航，
                    // 同时去掉 URL 上的 saved 参数。
                    Navigation.NavigateTo($"/management/goods/edit-qixie/{Id.Value}", forceLoad: false, replace: true);
                }
            }
        }
        #endregion

        #region 数据加载

        /// <summary>
        /// Loads the entity, maps it into a new form DTO, then loads DI codes by tenant and goods
        /// Id and the Yibao record by GoodCode. Any failure shows an error and navigates to the
        /// list. It is called at startup and after an expanded-mode save.
        /// </summary>
        private async Task LoadDetail()
        {
            try
            {
                var entity = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoById(Id!.Value));
                if (entity == null)
                {
                    await Message.Error("未找到对应商品，已返回列表");
                    Navigation.NavigateTo("/management/goods", forceLoad: false, replace: true);
                    return;
                }

                // Mapster builds a fresh DTO, so all bindings now point at the new instance on the
                // next render.
                form = entity.Adapt<GoodsBaseinfoDto>();

                // 1) 多 DI 码数据载入
                DICodeItems = await Task.Run(() =>
                    GoodsBaseinfoBll.GetDICodeMappings(CurrentUser.TenantId, form.Id));

                // 2) 医保对码数据载入
                var medEntity = await Task.Run(() => YibaoDal.GetByGoodCode(form.GoodCode));
                if (medEntity != null)
                {
                    // An existing Yibao record wins over the medical fields stored on the goods
                    // entity.
                    MedicalInsurance = medEntity.Adapt<GoodsBaseinfoYibaoDto>();
                }
                else
                {
                    // With no Yibao record, the DTO is seeded from the goods entity's own medical
                    // fields, so the tab still shows them and the next save creates the record
                    // under this GoodCode.
                    MedicalInsurance = ModelCreator.Create<GoodsBaseinfoYibaoDto>();
                    MedicalInsurance.GoodCode = form.GoodCode;
                    MedicalInsurance.MedicalInsuranceCode = form.MedicalInsuranceCode;
                    MedicalInsurance.ProjectCode = form.ProjectCode;
                    MedicalInsurance.MedicalInsuranceName = form.MedicalInsuranceName;
                    MedicalInsurance.MedicalInsuranceFactory = form.MedicalInsuranceFactory;
                    MedicalInsurance.IsMedicalInsuranceMapped = form.IsMedicalInsuranceMapped;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载商品详情失败，已返回列表: " + ex.Message);
                Navigation.NavigateTo("/management/goods", forceLoad: false, replace: true);
            }
        }
        #endregion

        #region 事件处理

        /// <summary>
        /// Overwrites DoCode on every blur, including a value the user typed by hand; the generated
        /// code is capped at 16 letters.
        /// </summary>
        private void OnGoodNameBlur()
        {
            form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName ?? string.Empty, 16);
        }

        /// <summary>
        /// Order matters: fill a missing DoCode, run the local checks, check for a duplicate code
        /// (create mode only), then save. For example, "12a" stops at the digit check and
        /// "123456789" stops at the length check.
        /// </summary>
        private async Task OnSubmitClick()
        {
            // 失焦时未触发的兜底：提交时如果快捷码仍为空，再用名称自动生成一次。
            if (!string.IsNullOrWhiteSpace(form.GoodName) && string.IsNullOrWhiteSpace(form.DoCode))
            {
                form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName, 16);
            }

            // ---------- 基本信息表单校验 ----------
            if (string.IsNullOrWhiteSpace(form.GoodCode))
            {
                await Message.Warning("请输入商品编码");
                return;
            }
            if (!form.GoodCode.All(char.IsDigit))
            {
                await Message.Warning("商品编码只允许输入数字");
                return;
            }
            if (form.GoodCode.Length > 8)
            {
                await Message.Warning("商品编码最多 8 位");
                return;
            }

            if (string.IsNullOrWhiteSpace(form.GoodName))
            {
                await Message.Warning("请输入商品名称");
                return;
            }

            // 新增商品：编码不可重复（编辑模式不检查，因为表单自带当前编码）
            if (!IsEdit)
            {
                // Skipped in edit mode because the code field is locked and already belongs to
                // this record.
                var exists = await Task.Run(() => GoodsBaseinfoDal.IsGoodCodeExists(form.GoodCode));
                if (exists)
                {
                    await Message.Warning($"商品编码【{form.GoodCode}】已存在，请更换商品编码");
                    return;
                }
            }

            // Set before the try so the finally block always resets it, whichever path fails.
            Saving = true;
            try
            {
                if (!IsEdit)
                {
                    // Create mode always stores this page's type, whatever the type select shows.
                    form.GoodType = GoodsType.Qixie;
                }

                // The flags are copied before saving because IsHeaderEditMode is changed later in
                // this method and the branch below must use the state at the time of the click.
                var wasEdit = IsEdit;
                var wasInHeaderEditMode = IsHeaderEditMode;
                Guid savedGoodsId;
                if (IsEdit && Id.HasValue)
                {
                    var entity = form.Adapt<GoodsBaseinfoEntity>();
                    await Task.Run(() => GoodsBaseinfoDal.UpdateGoodsBaseinfoEntity(entity));

                    // 保存医保对码信息
                    var miEntity = MedicalInsurance.Adapt<GoodsBaseinfoYibaoEntity>();
                    miEntity.GoodCode = form.GoodCode;
                    // The Yibao record is saved after the goods update, with GoodCode taken from
                    // the form so both records share one key.
                    await Task.Run(() => YibaoDal.Save(miEntity));

                    savedGoodsId = form.Id;
                    await Message.Success("更新成功");
                }
                else
                {
                    var entity = form.Adapt<GoodsBaseinfoEntity>();
                    // The new goods Id is read from the entity after the create call and used for
                    // the DI codes and the redirect.
                    await Task.Run(() => GoodsBaseinfoDal.CreateGoodsBaseinfoEntity(entity));

                    // 保存医保对码信息
                    var miEntity = MedicalInsurance.Adapt<GoodsBaseinfoYibaoEntity>();
                    miEntity.GoodCode = entity.GoodCode;
                    await Task.Run(() => YibaoDal.Save(miEntity));

                    savedGoodsId = entity.Id;
                }

                // 多 DI 码保存
                await Task.Run(() => GoodsBaseinfoBll.UpsertGoodsDICodes(
                    CurrentUser.TenantId, savedGoodsId, DICodeItems, true));

                // 保存成功后的导航策略：
                // - 编辑模式：停留当前页（除非编辑态被切换到收起态），让"连续精细化对照"成为可能，
                //   医保对照在主表单点同步按钮后只回填本地，保存能一起提交。
                // - 收起态编辑/新增：保留原有行为
                if (wasEdit)
                {
                    if (wasInHeaderEditMode)
                    {
                        // 从展开态保存：收起并刷新展示，保持在当前页
                        await LoadDetail();
                        IsHeaderEditMode = false;
                    }
                    else
                    {
                        // 在收起态保存：保留原有行为，回到商品列表
                        Navigation.NavigateTo("/management/goods", forceLoad: false, replace: false);
                    }
                }
                else
                {
                    // 新增器械：跳到对应商品编辑页并带上 saved=1 参数，让编辑页负责 toast
                    // 用整页刷新（forceLoad）而非 SignalR 再渲染。
                    Navigation.NavigateTo($"/management/goods/edit-qixie/{savedGoodsId}?saved=1", forceLoad: true);
                }
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// "允许拆零" 开关切换。切换为 false 时清空拆零相关字段，
        /// 避免出现"开关已关但仍有残留值"的诡异情况。
        /// </summary>
        private void OnIsAllowChaiLingChanged(bool value)
        {
            // Turning splitting off zeroes all split fields, including the split purchase price
            // shown on the price tab; turning it on leaves them as they are.
            form.IsAllowChaiLing = value;
            if (!value)
            {
                // 关闭拆零时清掉相关字段，确保入库数据干净
                form.ChaiLingUnit = string.Empty;
                form.ChaiLingRate = 0;
                form.ChaiLingSalePrice = 0m;
                form.LastChaiLingBuyinPrice = 0m;
            }
        }

        /// <summary>
        /// 医保对码「同步」按钮点击。打开抽屉，传入编辑页"器械名称"（为空时用注册证号）作为预填。
        /// </summary>
        private async Task OnSyncMedicalInsuranceClick()
        {
            // Search keyword: the trimmed name, or the trimmed Aprvno when the name is blank, or
            // an empty string when both are missing.
            var keyword = !string.IsNullOrWhiteSpace(form.GoodName)
                ? form.GoodName.Trim()
                : (form.Aprvno ?? string.Empty).Trim();
            if (UcMedicalInsuranceLookupDrawer != null)
            {
                // Passes the enum name of the current type as a string along with the keyword.
                await UcMedicalInsuranceLookupDrawer.OpenAsync(keyword, form.GoodType.ToString());
            }
        }

        /// <summary>根据返回的数据 + 当前表单值拼装字段对比行（含医保器械 3 个字段 + 本次顺带同步的通用字段）</summary>
        private List<SyncFieldDiffPanel.DiffRow> BuildMedicalDiffRows(Jalvanor.Erp.Models.Dtos.MedicalInsuranceLookupResult data)
        {
            // Keys starting with "mi:" target MedicalInsurance and keys starting with "form:"
            // target `form`. Nulls become "" so both sides compare as strings, and PackageQty is
            // compared through ToString.
            return new List<SyncFieldDiffPanel.DiffRow>
            {
                new() { Key = "mi:MedicalInsuranceCode",    Label = "医保代码",     LocalValue = MedicalInsurance.MedicalInsuranceCode ?? "",    RemoteValue = data.MedicalInsuranceCode ?? "" },
                new() { Key = "mi:MedicalInsuranceName",    Label = "医保品名",     LocalValue = MedicalInsurance.MedicalInsuranceName ?? "",    RemoteValue = data.MedicalInsuranceName ?? "" },
                new() { Key = "mi:MedicalInsuranceFactory", Label = "医保生产厂家", LocalValue = MedicalInsurance.MedicalInsuranceFactory ?? "", RemoteValue = data.MedicalInsuranceFactory ?? "" },
                // 本次顺带同步的通用字段（医保 API 已反查）
                new() { Key = "form:ProductName", Label = "通用名",     LocalValue = form.ProductName ?? "", RemoteValue = data.ProductName ?? "" },
                new() { Key = "form:Factory",     Label = "生产厂家",   LocalValue = form.Factory ?? "",     RemoteValue = data.Factory ?? "" },
                new() { Key = "form:Spec",        Label = "规格",       LocalValue = form.Spec ?? "",        RemoteValue = data.Spec ?? "" },
                new() { Key = "form:Aprvno",      Label = "注册证号",   LocalValue = form.Aprvno ?? "",      RemoteValue = data.Aprvno ?? "" },
                new() { Key = "form:Holder",      Label = "上市许可持有人", LocalValue = form.Holder ?? "",  RemoteValue = data.Holder ?? "" },
                new() { Key = "form:Unit",        Label = "包装单位",   LocalValue = form.Unit ?? "",         RemoteValue = data.Unit ?? "" },
                new() { Key = "form:PackageQty",  Label = "包装数量",   LocalValue = form.PackageQty.ToString(),    RemoteValue = data.PackageQty.ToString() },
                new() { Key = "form:PackageSpec", Label = "包装规格",   LocalValue = form.PackageSpec ?? "",  RemoteValue = data.PackageSpec ?? "" },
            };
        }

        /// <summary>抽屉回调：用户从抽屉选了行，按字段对比选中项回填</summary>
        private async Task OnDrugSelected(Jalvanor.Erp.Models.Dtos.MedicalLookupSelection sel)
        {
            // Nothing changes when there is no selection or no picked field; each field below is
            // copied only if its key was picked.
            if (sel is null) return;
            var data = sel.Medical;
            var fields = sel.PickedFields;
            if (fields == null || fields.Count == 0) return;

            // 医保器械特有 3 字段
            if (fields.Contains("mi:MedicalInsuranceCode"))    MedicalInsurance.MedicalInsuranceCode    = data.MedicalInsuranceCode ?? string.Empty;
            if (fields.Contains("mi:MedicalInsuranceName"))    MedicalInsurance.MedicalInsuranceName    = data.MedicalInsuranceName ?? string.Empty;
            if (fields.Contains("mi:MedicalInsuranceFactory")) MedicalInsurance.MedicalInsuranceFactory = data.MedicalInsuranceFactory ?? string.Empty;

            // 本次顺带同步的通用字段
            if (fields.Contains("form:ProductName"))
            {
                form.ProductName = data.ProductName ?? string.Empty;
                // 新增或空名称场景下联动名称 + 快捷码
                if (!IsEdit || string.IsNullOrWhiteSpace(form.GoodName))
                {
                    if (!string.IsNullOrWhiteSpace(form.ProductName))
                    {
                        form.GoodName = form.ProductName;
                        form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName, 16);
                    }
                }
            }
            if (fields.Contains("form:Factory"))    form.Factory    = data.Factory    ?? string.Empty;
            if (fields.Contains("form:Spec"))       form.Spec       = data.Spec       ?? string.Empty;
            if (fields.Contains("form:Aprvno"))     form.Aprvno     = data.Aprvno     ?? string.Empty;
            if (fields.Contains("form:Holder"))     form.Holder     = data.Holder     ?? string.Empty;
            if (fields.Contains("form:Unit"))       form.Unit       = data.Unit       ?? string.Empty;
            // The package quantity is copied only when it is zero or more.
            if (fields.Contains("form:PackageQty") && data.PackageQty >= 0) form.PackageQty = data.PackageQty;
            if (fields.Contains("form:PackageSpec")) form.PackageSpec = data.PackageSpec ?? string.Empty;

            // Renders the copied values before the toast is awaited; nothing is saved until
            // OnSubmitClick.
            StateHasChanged();
            // The count is the number of picked keys, not the number of values that actually
            // changed.
            await Message.Success($"医保信息已同步（已更新 {fields.Count} 个字段）");
        }

        private void OnBackClick()
        {
            // 返回商品列表
            Navigation.NavigateTo("/management/goods", forceLoad: false, replace: false);
        }

        /// <summary>
        /// Active tab button gets the extra "active" class; every other tab gets the base class
        /// only.
        /// </summary>
        private string PillTabCls(string tab) => ActiveTab == tab ? "sp-tab-btn active" : "sp-tab-btn";

        /// <summary>默认货位选择事件：同步选中的货位 Id / Name / 仓库 Id / 仓库名。</summary>
        private void OnDefaultShelfSelected(WarehouseShelfDto? shelf)
        {
            // A null selection clears all four shelf and warehouse fields; otherwise all four are
            // copied from the chosen shelf.
            if (shelf is not null)
            {
                form.DefaultShelfId = shelf.Id.ToString();
                form.DefaultShelfName = shelf.ShelfName;
                form.DefaultWarehouseId = shelf.WarehouseId;
                form.DefaultWarehouseName = shelf.WarehouseName;
            }
            else
            {
                form.DefaultShelfId = null;
                form.DefaultShelfName = null;
                form.DefaultWarehouseId = null;
                form.DefaultWarehouseName = null;
            }
        }
        #endregion
    }
}
