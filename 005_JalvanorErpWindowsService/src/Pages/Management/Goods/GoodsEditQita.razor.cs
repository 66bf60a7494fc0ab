/*
 * Renders a create-or-edit page for goods records as a hand-built Blazor render tree, and only the
 * six goods types in AllowedTypes may be saved from it. OnInitializedAsync either loads an
 * existing record through LoadDetail or builds a new DTO with defaults and a generated code. Every
 * input writes straight into the shared `form` DTO, and the trace-code editor writes into
 * DICodeItems. OnSubmitClick validates the form, writes it through GoodsBaseinfoDal, upserts the
 * DI codes and then navigates. BuildRenderTree shows a spinner while Loading is true, then a
 * summary or header card, a tab strip and the panel for ActiveTab.
 */
using AntDesign;
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    /// <summary>
    /// With no segment the page creates a record. With a guid segment it edits that record. The
    /// :guid constraint means any other segment does not match this route.
    /// </summary>
    [Route("/management/goods/edit-qita")]
    [Route("/management/goods/edit-qita/{Id:guid}")]
    public class GoodsEditQita : ComponentBase
    {
        /// <summary>
        /// CurrentUser.TenantId scopes both the DI-code read in LoadDetail and the DI-code upsert
        /// in OnSubmitClick.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; } = default!;
        /// <summary>
        /// Builds the blank DTO for a new record and the parameter object for code generation.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Blls.GoodsBaseinfoBll GoodsBaseinfoBll { get; set; } = default!;
        /// <summary>
        /// Handles reading, code generation, the duplicate-code check, create and update. Every
        /// call to it is wrapped in Task.Run, so the synchronous DAL work runs on the thread pool.
        /// </summary>
        [Inject] private Dals.GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows only the spinner until OnInitializedAsync reaches its
    /// finally block.
    /// </summary>
    private bool Loading = true;
    /// <summary>
    /// Holds the whole record being edited. LoadDetail replaces it with a mapped copy of the
    /// database entity, and the new-record path replaces it with a ModelCreator instance. Every
    /// input setter writes into whichever instance is current.
    /// </summary>
    private GoodsBaseinfoDto form = new();
    private bool Saving;
    /// <summary>
    /// Chooses between the read-only summary (false) and the editable header card (true).
    /// RenderBody never renders both.
    /// </summary>
    private bool IsHeaderEditMode;
    /// <summary>
    /// Holds the trace identification codes for the record. LoadDetail fills it, DICodeTagEditor
    /// replaces it through ItemsChanged, and OnSubmitClick upserts it against the saved goods id.
    /// </summary>
    private List<GoodsDICodeMappingItemDto> DICodeItems = new();
    /// <summary>
    /// Must equal one of the Tabs keys. RenderBody compares it with string literals, so a value
    /// that matches none of them renders no panel.
    /// </summary>
    private string ActiveTab = "price";

    /// <summary>
    /// Acts as the gate for this page in three places. An edited record whose type is not in this
    /// set is redirected elsewhere. ResolveInitialType falls back to 保健品 when the preset type is
    /// not in it. OnSubmitClick refuses to save such a type, even though the type select offers
    /// eleven.
    /// </summary>
    private static readonly HashSet<GoodsType> AllowedTypes = new()
    {
        GoodsType.保健品,
        GoodsType.食品,
        GoodsType.化妆品,
        GoodsType.消毒用品,
        GoodsType.医疗服务,
        GoodsType.其他
    };

    /// <summary>
    /// The array order sets the order of the tab buttons. Each Key must match a literal checked in
    /// RenderBody.
    /// </summary>
    private static readonly (string Key, string Title)[] Tabs =
    {
        ("price", "价格与效期"),
        ("package", "包装与拆零"),
        ("points", "积分设置"),
        ("stock", "库存信息"),
        ("factory", "生产与质量")
    };

    /// <summary>
    /// Its presence alone switches the page into edit mode through IsEdit.
    /// </summary>
    [Parameter] public Guid? Id { get; set; }
    /// <summary>
    /// Read from ?type= and used only by ResolveInitialType when a new record is created.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "type")] public int? PresetType { get; set; }
    /// <summary>
    /// Set to "1" by the navigation that follows a successful create, and checked once in
    /// OnAfterRenderAsync.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "saved")] public string? SavedFlag { get; set; }
    private bool IsEdit => Id.HasValue;

    /// <summary>
    /// For example, when editing a 保健品 record, "编辑" is joined with the type's display name. If
    /// ToChineseName returns null or empty, the title falls back to the "商品" suffix.
    /// </summary>
    private string TitleText
    {
        get
        {
            var action = IsEdit ? "编辑" : "新增";
            var typeName = form.GoodType.ToChineseName();
            return !string.IsNullOrEmpty(typeName) ? $"{action}{typeName}" : $"{action}商品";
        }
    }

    /// <summary>
    /// Any state outside the four listed ones shows the unknown-status label.
    /// </summary>
    private string StatusText => form.State switch
    {
        GoodsStatus.DontUse => "不再使用",
        GoodsStatus.New => "新商品",
        GoodsStatus.Using => "使用中",
        GoodsStatus.BanUse => "禁止使用",
        _ => "未知状态"
    };

    /// <summary>
    /// Uses the same branches as StatusText, so the tag colour and the label always agree. An
    /// unknown state gets the default style.
    /// </summary>
    private string StatusTagClass => form.State switch
    {
        GoodsStatus.DontUse => "goodedit-summary-tag-default",
        GoodsStatus.New => "goodedit-summary-tag-primary",
        GoodsStatus.Using => "goodedit-summary-tag-success",
        GoodsStatus.BanUse => "goodedit-summary-tag-danger",
        _ => "goodedit-summary-tag-default"
    };

    /// <summary>
    /// Wired to the edit button on the summary card.
    /// </summary>
    private void OnExpandHeaderClick()
    {
        IsHeaderEditMode = true;
    }

    /// <summary>
    /// Wired to the collapse button that RenderHeaderCard shows only in edit mode.
    /// </summary>
    private void OnCollapseHeaderClick()
    {
        IsHeaderEditMode = false;
    }

    protected override async Task OnInitializedAsync()
    {
        // Set again here as well as at declaration so the spinner covers the whole initialisation.
        Loading = true;
        // A new record has nothing to summarise, so it opens directly in the editable header card.
        // An existing record opens collapsed.
        IsHeaderEditMode = !IsEdit;
        try
        {
            if (IsEdit)
            {
                // 编辑路径：服务端预取真实数据 + DICode 集合。
                if (Id != null)
                {
                    await LoadDetail();
                    // LoadDetail has just replaced `form`. A record of a type outside AllowedTypes
                    // belongs to a different edit page, so control leaves this one.
                    if (!AllowedTypes.Contains(form.GoodType))
                    {
                        var routeType = GoodsRouteHelper.RouteOf(form.GoodType, form.Id);
                        // replace: true swaps the history entry, so the browser back button does
                        // not return to this redirecting page.
                        Navigation.NavigateTo(routeType, replace: true);
                        return;
                    }
                }
            }
            else
            {
                // 新增路径
                form = ModelCreator.Create<GoodsBaseinfoDto>();
                // Takes the ?type= preset when it is valid and allowed, and otherwise uses 保健品.
                form.GoodType = ResolveInitialType();
                form.State = GoodsStatus.New;
                // A new record defaults to a 36 month validity period with day precision. The
                // units match the pill options in the price tab.
                form.UsefulTimeLen = 36;
                form.UsefulTimeUnit = "月";
                form.UsefulAndMftTimeAccuracy = "天";

                // A failure to generate the code is only reported. Initialisation continues and
                // the user can type a code by hand, which OnSubmitClick still validates.
                try
                {
                    var codeParam = ModelCreator.Create<CreateGoodCodeParam>();
                    form.GoodCode = await Task.Run(() => GoodsBaseinfoDal.CreateGoodCode(codeParam));
                }
                catch (Exception ex)
                {
                    await Message.Error("自动生成商品编码失败，请手动填写或重试: " + ex.Message);
                }
            }
        }
        finally
        {
            // Runs even when loading throws, so the spinner never stays on screen.
            Loading = false;
        }
    }

    /// <summary>
    /// Runs only after the full reload to ?saved=1 that follows a create. That reload builds a
    /// fresh component, so firstRender is true here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // 保存成功后，url 带 ?saved=1：留在当前页并 toast("添加成功")。
        if (firstRender && SavedFlag == "1" && Id != null)
        {
            // Clearing the flag before the await stops a second toast if another render happens
            // meanwhile.
            SavedFlag = null;
            await Message.Success("添加成功");
            // Rewrites the URL without the query and replaces the history entry, so reloading the
            // page does not repeat the success toast.
            Navigation.NavigateTo($"/management/goods/edit-qita/{Id}", replace: true);
        }
    }

    /// <summary>
    /// For example, ?type= with an int that is not a defined GoodsType, or a defined type outside
    /// AllowedTypes, both fall through to 保健品. Only a defined and allowed value is returned as is.
    /// </summary>
    private GoodsType ResolveInitialType()
    {
        if (PresetType.HasValue && Enum.IsDefined(typeof(GoodsType), PresetType.Value))
        {
            var t = (GoodsType)PresetType.Value;
            if (AllowedTypes.Contains(t)) return t;
        }
        return GoodsType.保健品;
    }

    /// <summary>
    /// Assumes Id is set, because `Id!.Value` would throw otherwise, and the catch below would turn
    /// that into the error-and-leave path. On a missing entity or any exception it reports the
    /// problem and navigates to the list, leaving `form` unchanged.
    /// </summary>
    private async Task LoadDetail()
    {
        try
        {
            var entity = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoById(Id!.Value));
            if (entity == null)
            {
                await Message.Error("未找到对应商品，已返回列表");
                Navigation.NavigateTo("/management/goods", replace: true);
                return;
            }
            // Mapster copies the entity into a new DTO instance. Edits on the page therefore
            // change only the DTO until OnSubmitClick maps it back.
            form = entity.Adapt<GoodsBaseinfoDto>();
            // The codes are fetched with the freshly mapped form.Id, so this call must come after
            // the Adapt line.
            DICodeItems = await Task.Run(() => GoodsBaseinfoBll.GetDICodeMappings(CurrentUser.TenantId, form.Id));
        }
        catch (Exception ex)
        {
            await Message.Error("加载商品详情失败，已返回列表: " + ex.Message);
            Navigation.NavigateTo("/management/goods", replace: true);
        }
    }

    /// <summary>商品名称失焦 → 自动生成拼音首字母快捷码。</summary>
    private void OnGoodNameBlur()
    {
        // Runs on every blur of the name input and overwrites any quick code the user typed. A
        // null name is treated as an empty string.
        form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName ?? string.Empty, 16);
    }

    /// <summary>
    /// Fills in a missing quick code first, then runs the checks in order and stops at the first
    /// failure with a warning. It checks the duplicate code for new records only, then saves,
    /// upserts DI codes and chooses where to go next.
    /// </summary>
    private async Task OnSubmitClick()
    {
        // 兜底：快捷码为空时按商品名称补算，保证落库快捷码和商品名一致。
        if (!string.IsNullOrWhiteSpace(form.GoodName) && string.IsNullOrWhiteSpace(form.DoCode))
        {
            form.DoCode = PinyinHelper.GetFirstLetters(form.GoodName, 16);
        }

        if (string.IsNullOrWhiteSpace(form.GoodCode))
        {
            await Message.Warning("请输入商品编码");
            return;
        }
        // For example, "12a" fails here and "00123" passes, because leading zeros are kept as
        // text.
        if (!form.GoodCode.All(char.IsDigit))
        {
            await Message.Warning("商品编码只允许输入数字");
            return;
        }
        // Matches the MaxLength 8 on the code input. For example, "123456789" has 9 characters and
        // is rejected.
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
        // The type select offers eleven types, so picking one outside AllowedTypes is caught here
        // rather than in the UI.
        if (!AllowedTypes.Contains(form.GoodType))
        {
            await Message.Warning("请选择商品类型");
            return;
        }

        // 新增：商品编码唯一性校验。
        if (!IsEdit)
        {
            var exists = await Task.Run(() => GoodsBaseinfoDal.IsGoodCodeExists(form.GoodCode));
            if (exists)
            {
                await Message.Warning($"商品编码【{form.GoodCode}】已存在，请更换商品编码");
                return;
            }
        }

        // Drives the save button spinner, disables DICodeTagEditor, adds the saving shell class
        // and disables DI-code edits during the writes.
        Saving = true;
        try
        {
            // Both flags are captured before any await, so the navigation choice below follows the
            // state at the moment the save started.
            var wasEdit = IsEdit;
            var wasInHeaderEditMode = IsHeaderEditMode;

            Guid savedGoodsId;
            if (IsEdit && Id != null)
            {
                // The DTO is mapped to a fresh entity for the update. The id reused afterwards is
                // the one the form already held.
                await Task.Run(() => GoodsBaseinfoDal.UpdateGoodsBaseinfoEntity(form.Adapt<GoodsBaseinfoEntity>()));
                savedGoodsId = form.Id;
                await Message.Success("更新成功");
            }
            else
            {
                var entity = form.Adapt<GoodsBaseinfoEntity>();
                await Task.Run(() => GoodsBaseinfoDal.CreateGoodsBaseinfoEntity(entity));
                // Read from the entity after the create call returns. Whatever Id that object
                // holds then is used for the DI codes and for the redirect URL.
                savedGoodsId = entity.Id;
            }

            // Runs after the goods row is written, because it needs the saved id. If it throws,
            // the goods row stays saved and the catch shows the save-failed message.
            await Task.Run(() => GoodsBaseinfoBll.UpsertGoodsDICodes(CurrentUser.TenantId, savedGoodsId, DICodeItems, true));

            if (wasEdit)
            {
                // An edit made from the expanded header card reloads from the database and
                // collapses back to the summary. An edit made with the header collapsed returns to
                // the list.
                if (wasInHeaderEditMode)
                {
                    await LoadDetail();
                    IsHeaderEditMode = false;
                }
                else
                {
                    Navigation.NavigateTo("/management/goods", replace: false);
                }
            }
            else
            {
                // The true argument forces a full page load onto the new record's edit URL.
                // OnAfterRenderAsync then shows the success toast because of ?saved=1.
                Navigation.NavigateTo($"/management/goods/edit-qita/{savedGoodsId}?saved=1", true);
            }
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            // Runs after success or failure, so the button and the DI-code editor are always
            // re-enabled.
            Saving = false;
        }
    }

    /// <summary>
    /// Every type change resets DrugType to 0, so a value chosen for the previous type is not kept.
    /// </summary>
    private void OnGoodTypeChanged(GoodsType type)
    {
        form.GoodType = type;
        form.DrugType = 0;
    }

    /// <summary>
    /// Turning the switch off clears the unit, rate, split sale price and last split buy-in price.
    /// Turning it back on leaves those cleared fields empty rather than restoring them.
    /// </summary>
    private void OnIsAllowChaiLingChanged(bool value)
    {
        form.IsAllowChaiLing = value;
        if (!value)
        {
            form.ChaiLingUnit = string.Empty;
            form.ChaiLingRate = 0;
            form.ChaiLingSalePrice = 0;
            form.LastChaiLingBuyinPrice = 0;
        }
    }

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/goods", replace: false);
    }

    /// <summary>
    /// For example, with ActiveTab "stock", only the stock button gets the "active" class.
    /// </summary>
    private string PillTabCls(string tab) => ActiveTab == tab ? "sp-tab-btn active" : "sp-tab-btn";

    /// <summary>
    /// A selected shelf copies its id as a string together with the names and the warehouse. A null
    /// selection clears all four fields together so they never disagree.
    /// </summary>
    private void OnDefaultShelfSelected(WarehouseShelfDto shelf)
    {
        if (shelf != null)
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

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so Blazor's diffing can match frames
    /// between renders. While Loading is true only the spinner is emitted and the method returns
    /// early.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Loading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex;align-items:center;justify-content:center;height:300px;");
            builder.OpenComponent<Spin>(2);
            builder.AddAttribute(3, "Size", "large");
            builder.AddAttribute(4, "Tip", "加载中...");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // The title and the body are passed as RenderFragment delegates, so EditPageLayout calls
        // them each time it renders and they read the current form state.
        builder.OpenComponent<EditPageLayout>(5);
        builder.AddAttribute(6, "MaxWidth", "1280px");
        builder.AddAttribute(7, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the back button, the title text, a flex:1 spacer that pushes the save button to the
    /// right, and the save button. The save button's Loading flag follows Saving.
    /// </summary>
    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
        builder.AddAttribute(2, "Type", "text");
        builder.AddAttribute(3, "Size", "large");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(icon => icon.AddMarkupContent(0, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
        builder.CloseComponent();
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
        builder.AddContent(7, TitleText);
        builder.CloseElement();
        builder.AddMarkupContent(8, "<div style=\"flex:1;\"></div>");
        builder.OpenComponent<Space>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(space =>
        {
            space.OpenComponent<SpaceItem>(0);
            space.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Button>(0);
                item.AddAttribute(1, "Type", "primary");
                item.AddAttribute(2, "Loading", Saving);
                item.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClick));
                item.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "保存")));
                item.CloseComponent();
            }));
            space.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The saving class is appended only while a save is running. Otherwise the class string
        // ends with a trailing space.
        builder.AddAttribute(1, "class", "goodedit-shell " + (Saving ? "goodedit-form-saving" : ""));
        // The summary and the header card are exclusive, and IsHeaderEditMode picks one of them.
        if (!IsHeaderEditMode)
        {
            builder.AddContent(2, (RenderFragment)RenderSummary);
        }
        if (IsHeaderEditMode)
        {
            builder.AddContent(3, (RenderFragment)RenderHeaderCard);
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sp-tab-nav");
        // Each loop iteration reuses sequence numbers 6 to 9, which Blazor accepts for repeated
        // frames. The foreach variable is fresh on each pass, so each button's lambda sets its own
        // tab key.
        foreach (var tab in Tabs)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", PillTabCls(tab.Key));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = tab.Key));
            builder.AddContent(9, tab.Title);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Only the active panel is rendered. Switching tabs discards the other panels' components,
        // but their values survive in `form`.
        if (ActiveTab == "price")
        {
            builder.AddContent(10, (RenderFragment)RenderPriceTab);
        }
        if (ActiveTab == "package")
        {
            builder.AddContent(11, (RenderFragment)RenderPackageTab);
        }
        if (ActiveTab == "points")
        {
            builder.AddContent(12, (RenderFragment)RenderPointsTab);
        }
        if (ActiveTab == "stock")
        {
            builder.AddContent(13, (RenderFragment)RenderStockTab);
        }
        if (ActiveTab == "factory")
        {
            builder.AddContent(14, (RenderFragment)RenderFactoryTab);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the record read-only: the code, type, quick code and stock, then the name, a status
    /// tag, the first-registration tag and optional tags, then the action buttons.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder builder)
    {
        const string dot = "<span class=\"goodedit-summary-meta-dot\">·</span>";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-summary");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "goodedit-summary-main");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-summary-meta");
        builder.AddContent(6, SummaryMetaItem("商品编码", form.GoodCode));
        builder.AddMarkupContent(7, dot);
        builder.AddContent(8, SummaryMetaItem("类型", form.GoodType.ToChineseName()));
        builder.AddMarkupContent(9, dot);
        builder.AddContent(10, SummaryMetaItem("快捷码", form.DoCode));
        builder.AddMarkupContent(11, dot);
        builder.AddContent(12, SummaryMetaItem("当前库存", form.StockQuantity));
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "goodedit-summary-title-row");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "goodedit-summary-name");
        builder.AddContent(17, form.GoodName);
        builder.CloseElement();
        // The generic name is shown beside the goods name only when it is non-blank and differs
        // from it, so identical names are not shown twice.
        if (!string.IsNullOrWhiteSpace(form.ProductName) && form.ProductName != form.GoodName)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "goodedit-summary-subname");
            builder.AddContent(20, form.ProductName);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "goodedit-summary-tags");
        builder.AddContent(23, SummaryTag(StatusTagClass, StatusText, true));
        builder.AddContent(24, FirstApvTag());
        // The approval number and package spec tags are shown only when they have content.
        if (!string.IsNullOrWhiteSpace(form.Aprvno))
        {
            builder.AddContent(25, SummaryTag("goodedit-summary-tag-default", form.Aprvno, false));
        }
        if (!string.IsNullOrWhiteSpace(form.PackageSpec))
        {
            builder.AddContent(26, SummaryTag("goodedit-summary-tag-default", form.PackageSpec, false));
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "goodedit-summary-actions");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "goodedit-summary-tools");
        // This button is always rendered disabled, with a tooltip, and has no click handler.
        builder.OpenComponent<Tooltip>(31);
        builder.AddAttribute(32, "Title", "开发中");
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<Button>(0);
            tip.AddAttribute(1, "Size", "small");
            tip.AddAttribute(2, "Disabled", true);
            tip.AddAttribute(3, "Icon", IconType.Outline.Audit);
            tip.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "首营登记")));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(34, "<div class=\"goodedit-summary-tools-divider\"></div>");
        // The only control here that changes state. It switches the page into the editable header
        // card.
        builder.OpenComponent<Button>(35);
        builder.AddAttribute(36, "Type", "primary");
        builder.AddAttribute(37, "Icon", IconType.Outline.Edit);
        builder.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExpandHeaderClick));
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "编辑")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the editable basic-info card. Its collapse button appears only for an existing
    /// record, because collapsing shows the summary of saved data.
    /// </summary>
    private void RenderHeaderCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "goodedit-card-head");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-card-head-left");
        builder.AddMarkupContent(6, "<div class=\"goodedit-card-title\">基本信息</div>");
        builder.AddContent(7, FirstApvTag());
        builder.CloseElement();
        if (IsEdit)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "goodedit-card-actions");
            builder.OpenComponent<Button>(10);
            builder.AddAttribute(11, "Size", "small");
            builder.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapseHeaderClick));
            builder.AddAttribute(13, "Icon", IconType.Outline.Up);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "收起")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "goodedit-card-body");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "goodedit-grid goodedit-grid--4");
        // The onBlur hook regenerates the quick code from the name each time the name field loses
        // focus.
        builder.AddContent(19, Field("商品名称", TextInput("请输入商品名称", form.GoodName, v => form.GoodName = v, () => form.GoodName, onBlur: OnGoodNameBlur), required: true));
        builder.AddContent(20, Field("通用名称", TextInput("请输入通用名", form.ProductName, v => form.ProductName = v, () => form.ProductName)));
        // The code is locked in edit mode, and the eight-character limit matches the check in
        // OnSubmitClick.
        builder.AddContent(21, Field("商品编码", TextInput("自动生成", form.GoodCode, v => form.GoodCode = v, () => form.GoodCode, disabled: IsEdit, maxLength: 8)));
        builder.AddContent(22, Field("商品类型", RenderGoodsTypeSelect, required: true));
        builder.AddContent(23, Field("批准文号", TextInput("如：国食健字 G…/国妆备字…", form.Aprvno, v => form.Aprvno = v, () => form.Aprvno)));
        builder.AddContent(24, Field("生产厂家", TextInput("请输入生产厂家", form.Factory, v => form.Factory = v, () => form.Factory)));
        builder.AddContent(25, Field("上市许可持有人", TextInput("请输入上市许可持有人", form.Holder, v => form.Holder = v, () => form.Holder)));
        builder.AddContent(26, Field("生产地址", TextInput("请输入生产地址", form.FactoryAddress, v => form.FactoryAddress = v, () => form.FactoryAddress)));
        builder.AddContent(27, Field("规格", TextInput("请输入规格", form.Spec, v => form.Spec = v, () => form.Spec)));
        builder.AddContent(28, Field("型号", TextInput("请输入型号", form.Dosform, v => form.Dosform = v, () => form.Dosform)));
        builder.AddContent(29, Field("主单位", PackUnitSelect("请选择主单位", form.Unit, v => form.Unit = v)));
        // Only three statuses are offered. A record in DontUse shows no active pill until the user
        // picks one.
        builder.AddContent(30, Field("状态", PillGroup(form.State, v => form.State = v,
            (GoodsStatus.Using, "使用中"),
            (GoodsStatus.New, "新商品"),
            (GoodsStatus.BanUse, "禁止使用"))));
        builder.AddContent(31, Field("商品条码", TextInput("请输入商品条码", form.GoodBarCode, v => form.GoodBarCode = v, () => form.GoodBarCode)));
        builder.AddContent(32, Field("快捷码", TextInput("拼音首字母", form.DoCode, v => form.DoCode = v, () => form.DoCode)));
        // The stock quantity is shown as plain text and has no setter, so this page cannot change
        // it.
        builder.AddContent(33, Field("当前库存", stock =>
        {
            stock.OpenElement(0, "div");
            stock.AddAttribute(1, "class", "goodedit-readonly-value");
            stock.AddContent(2, form.StockQuantity);
            stock.CloseElement();
        }));
        // Adds an empty field element after the stock value inside the four-column grid.
        builder.AddMarkupContent(34, "<div class=\"goodedit-field\"></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists eleven types, although only the AllowedTypes ones pass validation. ValueChanged goes
    /// through OnGoodTypeChanged so that DrugType is reset on every change.
    /// </summary>
    private void RenderGoodsTypeSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Select<GoodsType, string>>(0);
        builder.AddAttribute(1, "Value", form.GoodType);
        builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<GoodsType>(this, OnGoodTypeChanged));
        builder.AddAttribute(3, "Style", "width:100%; max-width:none;");
        builder.AddAttribute(4, "SelectOptions", SelectOptions<GoodsType>(
            (GoodsType.西药, "西药"),
            (GoodsType.中成药, "中成药"),
            (GoodsType.中药饮片, "中药饮片"),
            (GoodsType.中草药, "中草药"),
            (GoodsType.医疗器械, "医疗器械"),
            (GoodsType.保健品, "保健品"),
            (GoodsType.食品, "食品"),
            (GoodsType.化妆品, "化妆品"),
            (GoodsType.消毒用品, "消毒用品"),
            (GoodsType.医疗服务, "医疗服务"),
            (GoodsType.其他, "其他")));
        builder.CloseComponent();
    }

    /// <summary>
    /// All money fields use DecimalInput, which is floored at 0 and has two decimal places. The
    /// split buy-in price edited here is also cleared by OnIsAllowChaiLingChanged.
    /// </summary>
    private void RenderPriceTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-tab-card");
        builder.AddMarkupContent(2, TabCardHead("价格与效期", "配置商品的价格信息及有效期设置。"));
        builder.AddMarkupContent(3, Subsection("价格信息"));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-grid goodedit-grid--money");
        builder.AddContent(6, Field("零售价", DecimalInput("0.00", form.SalePrice, v => form.SalePrice = v, () => form.SalePrice)));
        builder.AddContent(7, Field("会员价", DecimalInput("0.00", form.MemberPrice, v => form.MemberPrice = v, () => form.MemberPrice)));
        builder.AddContent(8, Field("最低售价", DecimalInput("0.00", form.MinSalePrice, v => form.MinSalePrice = v, () => form.MinSalePrice)));
        builder.AddContent(9, Field("最新进价", DecimalInput("0.00", form.LastBuyinPrice, v => form.LastBuyinPrice = v, () => form.LastBuyinPrice)));
        builder.AddContent(10, Field("拆零最新进价", DecimalInput("0.00", form.LastChaiLingBuyinPrice, v => form.LastChaiLingBuyinPrice = v, () => form.LastChaiLingBuyinPrice)));
        builder.AddContent(11, Field("限购数量", IntInput("0", form.LimitQuantity, v => form.LimitQuantity = v, () => form.LimitQuantity)));
        builder.CloseElement();

        // Emits both subsection headings in one markup row, laid out by the span-3 and span-2
        // classes above the shared grid that follows.
        builder.AddMarkupContent(12, "<div class=\"goodedit-subsection-row\"><div class=\"goodedit-span-3\"><div class=\"goodedit-subsection\">有效期设置</div></div><div class=\"goodedit-span-2\"><div class=\"goodedit-subsection\">销售控制</div></div></div>");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "goodedit-grid goodedit-grid--money");
        builder.AddContent(15, Field("有效期时长", IntInput("时长", form.UsefulTimeLen, v => form.UsefulTimeLen = v, () => form.UsefulTimeLen)));
        // The pill values are the same strings stored in the DTO, so the "月" default for a new
        // record highlights the middle pill.
        builder.AddContent(16, Field("有效期单位", PillGroup(form.UsefulTimeUnit, v => form.UsefulTimeUnit = v, ("年", "年"), ("月", "月"), ("天", "天"))));
        builder.AddContent(17, Field("生产/效期精度", PillGroup(form.UsefulAndMftTimeAccuracy, v => form.UsefulAndMftTimeAccuracy = v, ("年", "年"), ("月", "月"), ("天", "天"))));
        builder.AddContent(18, Field("允许临时调价", YesNoSwitch(form.IsAllowPosEditSalePrice, v => form.IsAllowPosEditSalePrice = v, () => form.IsAllowPosEditSalePrice)));
        builder.AddContent(19, Field("允许调整折扣", YesNoSwitch(form.IsAllowPosEditDiscount, v => form.IsAllowPosEditDiscount = v, () => form.IsAllowPosEditDiscount)));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows package details and the DI-code editor, which is bound two-way to DICodeItems. It also
    /// holds the split-sale switch, whose three dependent inputs are disabled while the switch is
    /// off.
    /// </summary>
    private void RenderPackageTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-tab-card");
        builder.AddMarkupContent(2, TabCardHead("包装与拆零", "配置商品的包装规格、追溯标识码以及拆零规则。"));
        builder.AddMarkupContent(3, Subsection("包装信息"));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-grid goodedit-grid--money");
        builder.AddContent(6, Field("包装数量", IntInput("包装数量", form.PackageQty, v => form.PackageQty = v, () => form.PackageQty)));
        builder.AddContent(7, Field("最小制剂单位", TextInput("最小单位", form.MinPrepUnit, v => form.MinPrepUnit = v, () => form.MinPrepUnit)));
        builder.AddContent(8, Field("包装规格", TextInput("如 40 板 × 12 片 / 盒", form.PackageSpec, v => form.PackageSpec = v, () => form.PackageSpec), fieldClass: "goodedit-field goodedit-span-2"));
        builder.AddContent(9, Field("商品品牌", TextInput("请输入品牌", form.Brand, v => form.Brand = v, () => form.Brand)));
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "goodedit-grid goodedit-grid--money");
        builder.AddAttribute(12, "style", "margin-top:8px;");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "goodedit-field goodedit-span-6");
        builder.OpenComponent<DICodeTagEditor>(15);
        builder.AddAttribute(16, "Label", "追溯码标识码");
        builder.AddAttribute(17, "Disabled", Saving);
        builder.AddAttribute(18, "Items", DICodeItems);
        // The editor hands back a list and this callback replaces DICodeItems with it. The list
        // passed to the upsert is therefore whatever the editor last returned.
        builder.AddAttribute(19, "ItemsChanged", EventCallback.Factory.Create<List<GoodsDICodeMappingItemDto>>(this, value => DICodeItems = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(20, Subsection("拆零管理"));
        builder.OpenElement(21, "div");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "goodedit-inline-switch");
        builder.AddMarkupContent(24, "<span class=\"goodedit-inline-switch-label\">允许拆零：</span>");
        // This switch uses Checked/CheckedChanged and routes through OnIsAllowChaiLingChanged so
        // the dependent fields are cleared. YesNoSwitch binds Value/ValueChanged directly instead.
        builder.OpenComponent<Switch>(25);
        builder.AddAttribute(26, "Checked", form.IsAllowChaiLing);
        builder.AddAttribute(27, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnIsAllowChaiLingChanged));
        builder.AddAttribute(28, "CheckedChildren", "是");
        builder.AddAttribute(29, "UnCheckedChildren", "否");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "goodedit-grid goodedit-grid--6");
        builder.AddAttribute(32, "style", "margin-top:12px;");
        builder.AddContent(33, Field("拆零单位", PackUnitSelect("请选择拆零单位", form.ChaiLingUnit, v => form.ChaiLingUnit = v, disabled: !form.IsAllowChaiLing)));
        builder.AddContent(34, Field("拆零转换比", IntInput("转换比", form.ChaiLingRate, v => form.ChaiLingRate = v, () => form.ChaiLingRate, disabled: !form.IsAllowChaiLing)));
        builder.AddContent(35, Field("拆零零售价", DecimalInput("0.00", form.ChaiLingSalePrice, v => form.ChaiLingSalePrice = v, () => form.ChaiLingSalePrice, disabled: !form.IsAllowChaiLing)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Holds the point rate, the ABC class and the commission settings. The commission cards are
    /// shown greyed by a CSS class when commission is off, and their inputs and selection are
    /// blocked.
    /// </summary>
    private void RenderPointsTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-tab-card");
        builder.AddMarkupContent(2, TabCardHead("积分设置", "配置商品的销售提成规则、积分系数以及销售控制项。"));
        builder.AddMarkupContent(3, Subsection("积分与分类"));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-grid goodedit-grid--4");
        builder.AddContent(6, Field("积分系数", DecimalInput("积分系数", form.PointRate, v => form.PointRate = v, () => form.PointRate)));
        builder.AddContent(7, Field("ABC分类", abc =>
        {
            abc.OpenComponent<Select<string, string>>(0);
            abc.AddAttribute(1, "Placeholder", "无");
            abc.AddAttribute(2, "Style", "width:100%");
            abc.AddAttribute(3, "Value", form.AbcClsfication);
            abc.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => form.AbcClsfication = value));
            abc.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => form.AbcClsfication));
            // The empty-string option is the "无" choice, so clearing the class stores "" rather
            // than null.
            abc.AddAttribute(6, "SelectOptions", SelectOptions<string>(("", "无"), ("A", "A类"), ("B", "B类"), ("C", "C类")));
            abc.CloseComponent();
        }));
        builder.CloseElement();

        builder.AddMarkupContent(8, Subsection("提成设置"));
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "goodedit-inline-switch");
        builder.AddMarkupContent(11, "<span class=\"goodedit-inline-switch-label\">是否使用提成：</span>");
        // Switching commission off does not reset CommissionType or the three amounts, so they
        // reappear when it is switched back on.
        builder.AddContent(12, YesNoSwitch(form.IsUseCommission, v => form.IsUseCommission = v, () => form.IsUseCommission));
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "goodedit-commission-cards " + (form.IsUseCommission ? "" : "goodedit-commission-cards--disabled"));
        builder.AddContent(15, CommissionCard(CommissionType.FixedAmount, "固定金额", "每件商品销售提固定金额", form.CommissionFixedAmount, v => form.CommissionFixedAmount = v, () => form.CommissionFixedAmount, "元"));
        builder.AddContent(16, CommissionCard(CommissionType.SalesPriceRate, "按销售价格比例", "销售价 × 比例 = 提成金额", form.CommissionSalesPriceRate, v => form.CommissionSalesPriceRate = v, () => form.CommissionSalesPriceRate, "%"));
        builder.AddContent(17, CommissionCard(CommissionType.ProfitRate, "按利润比例", "利润 × 比例 = 提成金额", form.CommissionProfitRate, v => form.CommissionProfitRate = v, () => form.CommissionProfitRate, "%"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Holds the stock limits and the default shelf cascader. The cascader reports both the raw id
    /// through ValueChanged and the full shelf through OnSelected, and the latter also fills the
    /// names.
    /// </summary>
    private void RenderStockTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-tab-card");
        builder.AddMarkupContent(2, TabCardHead("库存信息", "配置商品的库存预警上下限及默认存放货位。"));
        builder.AddMarkupContent(3, Subsection("库存设置"));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-grid goodedit-grid--3");
        builder.AddContent(6, Field("库存上限", IntInput("上限", form.MaxStockQuantity, v => form.MaxStockQuantity = v, () => form.MaxStockQuantity)));
        builder.AddContent(7, Field("库存下限", IntInput("下限", form.MinStockQuantity, v => form.MinStockQuantity = v, () => form.MinStockQuantity)));
        builder.AddContent(8, Field("预警库存", IntInput("预警值", form.WarningStockQuantity, v => form.WarningStockQuantity = v, () => form.WarningStockQuantity)));
        builder.CloseElement();

        builder.AddMarkupContent(9, Subsection("默认货位"));
        builder.OpenElement(10, "div");
        builder.AddMarkupContent(11, "<p class=\"goodedit-hint\">设置商品的默认存放货位，入库和盘点时将自动带入此货位（可在单据上修改）</p>");
        builder.OpenComponent<WarehouseShelfCascader>(12);
        builder.AddAttribute(13, "OnSelected", EventCallback.Factory.Create<WarehouseShelfDto>(this, OnDefaultShelfSelected));
        builder.AddAttribute(14, "Value", form.DefaultShelfId);
        builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => form.DefaultShelfId = value));
        builder.CloseComponent();
        // The warehouse and shelf tag appears only once a shelf name is known, either from the
        // loaded record or from a selection.
        if (!string.IsNullOrEmpty(form.DefaultShelfName))
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "style", "margin-top:12px;");
            builder.OpenComponent<Tag>(18);
            builder.AddAttribute(19, "Color", "blue");
            builder.AddAttribute(20, "Style", "font-size:13px;padding:4px 12px;");
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(tag =>
            {
                tag.AddContent(0, form.DefaultWarehouseName);
                tag.AddContent(1, " / ");
                tag.AddContent(2, form.DefaultShelfName);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Holds licence data, the approval expiry date, the storage and maintenance pills, and the
    /// text areas for business scope and quality standard.
    /// </summary>
    private void RenderFactoryTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-tab-card");
        builder.AddMarkupContent(2, TabCardHead("生产与质量", "维护商品的生产企业、批文有效期、储存条件及 GSP 质量管理信息。"));
        builder.AddMarkupContent(3, Subsection("许可与有效期"));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "goodedit-grid goodedit-grid--3");
        builder.AddContent(6, Field("生产许可证号", TextInput("请输入生产许可证号", form.ManufacturerLicenseNo, v => form.ManufacturerLicenseNo = v, () => form.ManufacturerLicenseNo)));
        builder.AddContent(7, Field("批文号有效期", picker =>
        {
            // The date is nullable, so an empty picker stores null in AprvnoExpiryDate.
            picker.OpenComponent<EditableDatePicker<DateTime?>>(0);
            picker.AddAttribute(1, "Style", "width:100%;");
            picker.AddAttribute(2, "Format", "yyyy-MM-dd");
            picker.AddAttribute(3, "Value", form.AprvnoExpiryDate);
            picker.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => form.AprvnoExpiryDate = value));
            picker.CloseComponent();
        }));
        builder.CloseElement();

        builder.AddMarkupContent(8, Subsection("GSP 质量管理"));
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "goodedit-grid goodedit-grid--3");
        // The pill values are stored as these literal strings. A stored value that matches none of
        // them leaves every pill inactive.
        builder.AddContent(11, Field("储存条件", PillGroup(form.StorageCondition, v => form.StorageCondition = v, ("常温", "常温"), ("阴凉", "阴凉"), ("冷藏", "冷藏"), ("冷冻", "冷冻"))));
        builder.AddContent(12, Field("养护方式", PillGroup(form.MaintenanceMethod, v => form.MaintenanceMethod = v, ("普通养护", "普通养护"), ("重点养护", "重点养护"))));
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "goodedit-grid goodedit-grid--3");
        builder.AddContent(15, Field("检测报告编号", TextInput("请输入检测报告编号", form.QualityReportNo, v => form.QualityReportNo = v, () => form.QualityReportNo)));
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "goodedit-grid goodedit-grid--1");
        builder.AddContent(18, Field("经营范围", TextAreaInput("请输入经营范围", form.BusinessScope, v => form.BusinessScope = v, () => form.BusinessScope)));
        builder.AddContent(19, Field("质量标准", TextAreaInput("请输入质量标准", form.QltyStandard, v => form.QltyStandard = v, () => form.QltyStandard)));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Interpolates title and description into raw markup. Every caller in this class passes
    /// literal strings.
    /// </summary>
    private static string TabCardHead(string title, string description) =>
        $"<div class=\"goodedit-tab-card-head\"><div class=\"goodedit-tab-card-title\">{title}</div><div class=\"goodedit-tab-card-desc\">{description}</div></div>";

    private static string Subsection(string title) => $"<div class=\"goodedit-subsection\">{title}</div>";

    /// <summary>
    /// Wraps any fragment in a labelled field div. A required field gets an extra marker span
    /// before the label text, and fieldClass lets a caller widen the cell, as the package spec
    /// field does with span-2.
    /// </summary>
    private static RenderFragment Field(string label, RenderFragment content, bool required = false, string fieldClass = "goodedit-field") => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", fieldClass);
        builder.AddMarkupContent(2, required ? $"<label><span class=\"ge-required\"></span>{label}</label>" : $"<label>{label}</label>");
        builder.AddContent(3, content);
        builder.CloseElement();
    };

    /// <summary>
    /// The value is passed as object to AddContent, so numbers such as StockQuantity render as text
    /// and null renders nothing.
    /// </summary>
    private static RenderFragment SummaryMetaItem(string label, object? value) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "goodedit-summary-meta-item");
        builder.AddMarkupContent(2, $"<span class=\"goodedit-summary-meta-label\">{label}</span> ");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// withDot adds the leading dot span. Status and first-registration tags use it, and the plain
    /// approval-number and spec tags do not.
    /// </summary>
    private static RenderFragment SummaryTag(string tagClass, string? text, bool withDot) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "goodedit-summary-tag " + tagClass);
        if (withDot)
        {
            builder.AddMarkupContent(2, "<span class=\"goodedit-summary-tag-dot\"></span>");
        }
        builder.AddContent(3, text);
        builder.CloseElement();
    };

    /// <summary>
    /// Used by both the summary and the header card, so the first-registration state shows in
    /// either mode.
    /// </summary>
    private RenderFragment FirstApvTag() => SummaryTag(
        form.IsFirstApvRegistered ? "goodedit-summary-tag-success" : "goodedit-summary-tag-warning",
        form.IsFirstApvRegistered ? "首营已登记" : "首营未登记",
        true);

    /// <summary>
    /// Turns (value, label) pairs into SelectOption children. All options share sequence 0 inside
    /// the loop, as repeated frames allow.
    /// </summary>
    private static RenderFragment SelectOptions<TValue>(params (TValue Value, string Label)[] options) => builder =>
    {
        foreach (var option in options)
        {
            builder.OpenComponent<SelectOption<TValue, string>>(0);
            builder.AddAttribute(1, "Value", option.Value);
            builder.AddAttribute(2, "Label", option.Label);
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// The optional attributes are added only when an argument is supplied, so the Input's own
    /// defaults apply otherwise. Sequence numbers stay fixed even when a frame is skipped.
    /// </summary>
    private RenderFragment TextInput(string placeholder, string? value, Action<string> setter, Expression<Func<string>> expression, bool? disabled = null, int? maxLength = null, Action? onBlur = null) => builder =>
    {
        builder.OpenComponent<Input<string>>(0);
        if (onBlur != null)
        {
            // Wraps the plain Action in an EventCallback on this component, so a re-render follows
            // the blur handler.
            builder.AddAttribute(1, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, onBlur));
        }
        builder.AddAttribute(2, "Placeholder", placeholder);
        if (disabled.HasValue)
        {
            builder.AddAttribute(3, "Disabled", disabled.Value);
        }
        if (maxLength.HasValue)
        {
            builder.AddAttribute(4, "MaxLength", maxLength.Value);
        }
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(7, "ValueExpression", expression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Enforces a minimum of 0, a step of 0.01 and two decimal places on every money, rate and
    /// commission input.
    /// </summary>
    private RenderFragment DecimalInput(string placeholder, decimal value, Action<decimal> setter, Expression<Func<decimal>> expression, bool? disabled = null) => builder =>
    {
        builder.OpenComponent<InputNumber<decimal>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "Style", "width:100%;");
        builder.AddAttribute(3, "Min", 0m);
        builder.AddAttribute(4, "Step", 0.01m);
        builder.AddAttribute(5, "Precision", 2);
        if (disabled.HasValue)
        {
            builder.AddAttribute(6, "Disabled", disabled.Value);
        }
        builder.AddAttribute(7, "Value", value);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(9, "ValueExpression", expression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Has a minimum of 0 and no step or precision. It serves counts, stock limits, validity length
    /// and the split rate.
    /// </summary>
    private RenderFragment IntInput(string placeholder, int value, Action<int> setter, Expression<Func<int>> expression, bool? disabled = null) => builder =>
    {
        builder.OpenComponent<InputNumber<int>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "Style", "width:100%;");
        builder.AddAttribute(3, "Min", 0);
        if (disabled.HasValue)
        {
            builder.AddAttribute(4, "Disabled", disabled.Value);
        }
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(7, "ValueExpression", expression);
        builder.CloseComponent();
    };

    /// <summary>
    /// A two-row text area bound like TextInput, without the disabled, length or blur options.
    /// </summary>
    private RenderFragment TextAreaInput(string placeholder, string? value, Action<string> setter, Expression<Func<string>> expression) => builder =>
    {
        builder.OpenComponent<TextArea>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "Rows", 2u);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(5, "ValueExpression", expression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders a 是/否 switch bound through Value/ValueChanged with a ValueExpression.
    /// </summary>
    private RenderFragment YesNoSwitch(bool value, Action<bool> setter, Expression<Func<bool>> expression) => builder =>
    {
        builder.OpenComponent<Switch>(0);
        builder.AddAttribute(1, "CheckedChildren", "是");
        builder.AddAttribute(2, "UnCheckedChildren", "否");
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(5, "ValueExpression", expression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Pulls its options from the pack-unit dictionary named by ConstDefinition. It has no
    /// ValueExpression, unlike the other input helpers.
    /// </summary>
    private RenderFragment PackUnitSelect(string placeholder, string? value, Action<string> setter, bool? disabled = null) => builder =>
    {
        builder.OpenComponent<DictSelectWithManager>(0);
        builder.AddAttribute(1, "DataType", ConstDefinition.DatalibPackUnit);
        builder.AddAttribute(2, "DataTypeName", ConstDefinition.DatalibPackUnitName);
        builder.AddAttribute(3, "Placeholder", placeholder);
        if (disabled.HasValue)
        {
            builder.AddAttribute(4, "Disabled", disabled.Value);
        }
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders one button per option and marks active the one equal to `current` under the default
    /// comparer. For example, UsefulTimeUnit "天" makes the third pill active. type="button" stops a
    /// click from submitting any enclosing form.
    /// </summary>
    private RenderFragment PillGroup<T>(T current, Action<T> setter, params (T Value, string Text)[] options) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goodedit-pill-group");
        foreach (var option in options)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "goodedit-pill-item " + (EqualityComparer<T>.Default.Equals(current, option.Value) ? "active" : ""));
            // Each option is captured per iteration, so a click passes that pill's own value to
            // the setter.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setter(option.Value)));
            builder.AddContent(6, option.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The card is highlighted whenever CommissionType equals its type, even with commission off. A
    /// click changes CommissionType only while IsUseCommission is true, and the amount input is
    /// disabled otherwise.
    /// </summary>
    private RenderFragment CommissionCard(CommissionType type, string title, string description, decimal value, Action<decimal> setter, Expression<Func<decimal>> expression, string unit) => builder =>
    {
        builder.OpenElement(0, "div");
        // For example, with CommissionType ProfitRate, only the third card carries the "active"
        // class.
        builder.AddAttribute(1, "class", "goodedit-commission-card " + (form.CommissionType == type ? "active" : ""));
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            if (form.IsUseCommission)
            {
                form.CommissionType = type;
            }
        }));
        builder.AddMarkupContent(3, $"<div class=\"goodedit-commission-card-head\"><div class=\"goodedit-commission-card-radio\"></div><div class=\"goodedit-commission-card-title\">{title}</div></div>");
        builder.AddMarkupContent(4, $"<div class=\"goodedit-commission-card-desc\">{description}</div>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "goodedit-commission-card-body");
        builder.AddContent(7, DecimalInput("0.00", value, setter, expression, disabled: !form.IsUseCommission));
        // The unit is inserted after the input as markup. Callers pass "元" for the fixed amount
        // and "%" for both rate cards.
        builder.AddMarkupContent(8, $" <span class=\"goodedit-commission-card-unit\">{unit}</span>");
        builder.CloseElement();
        builder.CloseElement();
    };
}
}
