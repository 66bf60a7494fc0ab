/*
 * Runs a three-step drawer for picking a drug. Step one is a paged search of the regulatory drug
 * library, step two is a choice among the insurance catalogue's package rows for the picked drug,
 * and step three is a field-by-field confirmation that is handed back through OnDrugSelected.
 * OpenAsync resets the state of every step and may start the first search itself. After that,
 * button clicks change Step and the lists the render methods read. Step 1 reads the three
 * conditions and the page fields, step 2 reads PickedVariety and Packages, and step 3 reads
 * PendingMedical and DiffRows, which the caller's DiffRowsBuilder fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.AdminService;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Nhsa;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 「从药监 + 医保库选品」统一抽屉 —— 用于新增标准药品信息。
///
/// 流程：先在药监库选定品种，再在医保目录里选定该品种的包装规格（或跳过，仅用药监信息），
/// 最后确认要替换的字段，通过 OnDrugSelected 交给调用方填表 —— 抽屉只选、不写库。
///
/// 选品种以药监为锚：医保目录里同一批准文号下会挂多条包装规格，
/// 而包装规格决定商品的医保代码，所以必须由用户自己选定与实际入库一致的那一条。
/// </summary>
public class DrugUnifiedLookupDrawer : ComponentBase
{
    public DrugUnifiedLookupDrawer()
    {
    }
    /// <summary>
    /// The first service shows popup messages. NhsaLookup serves the insurance catalogue search in
    /// step 2, and DrugMatchApi serves the paged regulatory search in step 1.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NhsaLookupService NhsaLookup { get; set; } = null!;
    [Inject] private AdminDrugMatchApi DrugMatchApi { get; set; } = null!;

    /// <summary>选定一个包装规格（或「仅用药监信息」）后的回调</summary>
    [Parameter] public EventCallback<DrugLookupSelection> OnDrugSelected { get; set; }

    /// <summary>
    /// 确认步骤用的字段对照构建器，由调用方传入，按本次选中的品种与包装规格生成对照行。
    /// 为空时抽屉无法进入确认步骤（不静默填表）。
    /// </summary>
    [Parameter] public Func<DrugLookupSelection, List<SyncFieldDiffPanel.DiffRow>>? DiffRowsBuilder { get; set; }

    // ── 抽屉控制 ─────────────────────────────────────────
    private bool Visible;
    /// <summary>
    /// Takes the values 1, 2 or 3. RenderBody treats any value other than 1 or 2 as the confirm
    /// step, and the header's back button is shown only when the value is above 1.
    /// </summary>
    private int Step = 1;

    // 品种查询条件 —— 通用名 / 批准文号 / 厂家，至少填一个才让搜
    private string vName = "";
    /// <summary>
    /// This condition is sent in normalized form, with all whitespace removed and letters
    /// uppercased, while the name and factory conditions are only trimmed. OpenAsync fills either
    /// this or vName from its keyword, and never vFactory.
    /// </summary>
    private string vAprvno = "";
    private string vFactory = "";
    /// <summary>
    /// 取值："XiYao" / "ZhongYao"，原样传给医保接口。
    /// </summary>
    private string vGoodType = "XiYao";
    /// <summary>
    /// An empty string hides the hint row. When set, it holds either the no-match notice or an
    /// exception message, and VarietyHintIsError selects the red style for the exception case.
    /// </summary>
    private string vVarietyHint = "";
    private bool VarietyHintIsError;
    /// <summary>
    /// True only while LoadVarietiesAsync awaits the API. It drives the spinner on the search
    /// button and the overlay over the variety table.
    /// </summary>
    private bool LoadingVariety;

    // ── 第一步：药监品种列表（服务端分页，一页一次请求）──
    private List<YaojianInfoDto> Varieties = new();
    /// <summary>
    /// A 1-based page number. ChangePageAsync clamps it into 1..TotalPages before a page is
    /// requested.
    /// </summary>
    private int vPageNo = 1;
    /// <summary>
    /// Also serves as the divisor in TotalPages: with 45 matches and 20 rows per page, the pager
    /// shows 3 pages.
    /// </summary>
    private int vPageSize = 20; // GridView PageSize=20

    // ── 第二步：已选品种 + 医保包装规格 ──────────────────
    private string vPackageError = "";
    /// <summary>
    /// Belongs to the request made for the current PickedVariety. A late reply for an earlier
    /// variety does not reset it.
    /// </summary>
    private bool LoadingPackage;
    /// <summary>
    /// Holds only the rows whose normalized approval number equals the picked variety's, sorted by
    /// Spec and then by PackageQty.
    /// </summary>
    private List<MedicalInsuranceLookupResult> Packages = new();

    // ── 第三步 ───────────────────────────────────────────
    private MedicalInsuranceLookupResult? PendingMedical;
    /// <summary>
    /// Built once each time the drawer enters step 3 and cleared when the user goes back to step 2.
    /// </summary>
    private List<SyncFieldDiffPanel.DiffRow> DiffRows = new();

    /// <summary>
    /// The order follows the Step values 1 to 3, because DrawerStepsHeader receives both this list
    /// and the current Step.
    /// </summary>
    private static readonly List<string> StepDefs = new() { "选择品种", "选择包装规格", "确认替换字段" };

    // ── 界面 ─────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The drawer hides its own close icon and ignores mask clicks, and its OnClose handler
        // does nothing. The only ways to close it are the header's close button and a confirmed
        // selection.
        builder.OpenComponent<AntDesign.Drawer>(0);
        builder.AddAttribute(1, "Visible", Visible);
        builder.AddAttribute(2, "Title", (OneOf.OneOf<RenderFragment, string>)" ");
        builder.AddAttribute(3, "Width", 1240);
        builder.AddAttribute(4, "Placement", "right");
        builder.AddAttribute(5, "Closable", false);
        builder.AddAttribute(6, "MaskClosable", false);
        builder.AddAttribute(7, "OnClose", EventCallback.Factory.Create(this, () => { }));
        builder.AddAttribute(8, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%; background:#fff;");
        // RenderBody is re-run on every render, so the body always follows the current Step.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
        // The style block is emitted beside the drawer as raw markup rather than inside the
        // drawer's content.
        builder.AddMarkupContent(10, StyleMarkup);
    }

    private void RenderBody(RenderTreeBuilder b)
    {
        // The root is a flex column. Each step's table wrapper takes the remaining height, so the
        // search bar and pager keep their own heights.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-root");

        // The header shows the step list with the current step highlighted. Its back and close
        // clicks go to OnBackClick and OnCloseClick.
        b.OpenComponent<DrawerStepsHeader>(2);
        b.AddAttribute(3, "Title", "新增标准药品信息");
        b.AddAttribute(4, "Steps", StepDefs);
        b.AddAttribute(5, "Current", Step);
        b.AddAttribute(6, "ShowBack", Step > 1);
        // The back text matters only while ShowBack is true: from step 2 the button returns to
        // variety choice, and from step 3 it returns to package choice.
        b.AddAttribute(7, "BackText", Step == 2 ? "重选品种" : "重选包装规格");
        b.AddAttribute(8, "OnBackClick", EventCallback.Factory.Create(this, OnBackClick));
        b.AddAttribute(9, "OnCloseClick", EventCallback.Factory.Create(this, OnCloseClick));
        b.CloseComponent();

        // Each step uses its own sequence number, so switching steps replaces the whole subtree
        // instead of diffing one step's markup against another's.
        if (Step == 1)
        {
            b.AddContent(10, (RenderFragment)RenderVarietyStep);
        }
        else if (Step == 2)
        {
            b.AddContent(11, (RenderFragment)RenderPackageStep);
        }
        else
        {
            b.AddContent(12, (RenderFragment)RenderConfirmStep);
        }

        b.CloseElement();
    }

    private void RenderVarietyStep(RenderTreeBuilder b)
    {
        // 三条件搜索栏
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-searchbar");
        // Each field binds through a setter lambda plus an expression that reads the same field.
        // Pressing Enter in any of the three fields runs SearchVarieties, the same as the button.
        RenderSearchField(b, 2, "药品通用名", "模糊匹配，如：阿莫西林", vName, v => vName = v, () => vName);
        RenderSearchField(b, 3, "批准文号", "模糊匹配，可只填片段，如：H1998", vAprvno, v => vAprvno = v, () => vAprvno);
        RenderSearchField(b, 4, "生产厂家", "模糊匹配，如：珠海联邦", vFactory, v => vFactory = v, () => vFactory);

        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "dlk-search-actions");
        b.OpenComponent<AntDesign.Button>(7);
        b.AddAttribute(8, "Type", "primary");
        // A search always restarts at page 1. While a request runs, the Loading flag shows a
        // spinner on the button.
        b.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchVarieties));
        b.AddAttribute(10, "Loading", LoadingVariety);
        b.AddAttribute(11, "Icon", "search");
        b.AddAttribute(12, "ChildContent", (RenderFragment)(cb => cb.AddMarkupContent(0, "搜索")));
        b.CloseComponent();
        b.OpenComponent<AntDesign.Button>(13);
        // Reset clears the conditions and the list but starts no request.
        b.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        b.AddAttribute(15, "ChildContent", (RenderFragment)(cb => cb.AddMarkupContent(0, "重置")));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();

        // The hint row is rendered only when there is hint text. The error class is added only for
        // exception messages.
        if (!string.IsNullOrEmpty(vVarietyHint))
        {
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "dlk-hint " + (VarietyHintIsError ? "error" : ""));
            b.AddContent(18, vVarietyHint);
            b.CloseElement();
        }

        // 品种表格
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "dlk-tablewrap");
        b.OpenComponent<BootstrapBlazor.Components.Table<YaojianInfoDto>>(21);
        // Varieties holds only the current server page. For that reason the table's own
        // pagination, toolbar and search are switched off, and the pager below does the paging.
        b.AddAttribute(22, "Items", (IEnumerable<YaojianInfoDto>)Varieties);
        b.AddAttribute(23, "ColumnMinWidth", (int?)180);
        b.AddAttribute(24, "IsBordered", true);
        b.AddAttribute(25, "ShowEmpty", true);
        b.AddAttribute(26, "EmptyText", "填写查询条件后点搜索");
        b.AddAttribute(27, "IsMultipleSelect", false);
        b.AddAttribute(28, "ShowToolbar", false);
        b.AddAttribute(29, "ShowSearch", false);
        b.AddAttribute(30, "ShowExtendButtons", false);
        b.AddAttribute(31, "ShowDefaultButtons", false);
        b.AddAttribute(32, "IsPagination", false);
        b.AddAttribute(33, "ClickToSelect", false);
        b.AddAttribute(34, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        b.AddAttribute(35, "Height", (int?)0);
        b.AddAttribute(36, "style", "height:100%;");
        b.AddAttribute(37, "TableColumns", (RenderFragment<YaojianInfoDto>)(context => cb =>
        {
            RenderColumn<YaojianInfoDto>(cb, 0, "药品通用名", null, context.ProductName, v => context.ProductName = v, () => context.ProductName,
                template: item => tb =>
                {
                    tb.OpenElement(0, "span");
                    tb.AddAttribute(1, "class", "dlk-strong");
                    tb.AddContent(2, item.Row.ProductName);
                    tb.CloseElement();
                });
            RenderColumn<YaojianInfoDto>(cb, 1, "剂型", 88, context.DosageForm, v => context.DosageForm = v, () => context.DosageForm);
            RenderColumn<YaojianInfoDto>(cb, 2, "规格", 160, context.Specification, v => context.Specification = v, () => context.Specification);
            RenderColumn<YaojianInfoDto>(cb, 3, "生产厂家", 220, context.Manufacturer, v => context.Manufacturer = v, () => context.Manufacturer,
                template: item => tb =>
                {
                    // Shows the license holder when the manufacturer is blank, and a dash when
                    // both are blank.
                    tb.AddContent(0, string.IsNullOrWhiteSpace(item.Row.Manufacturer) ? Dash(item.Row.LicenseHolder) : item.Row.Manufacturer);
                });
            RenderColumn<YaojianInfoDto>(cb, 4, "批准文号", 160, context.ApprovalNumber, v => context.ApprovalNumber = v, () => context.ApprovalNumber);
            RenderColumn<YaojianInfoDto>(cb, 5, "本位码", 150, context.DrugCode, v => context.DrugCode = v, () => context.DrugCode);
            RenderColumn<YaojianInfoDto>(cb, 6, "上市许可持有人", 200, context.LicenseHolder, v => context.LicenseHolder = v, () => context.LicenseHolder);
            // A pinned action column. The template replaces what the Id field would show with a
            // pick link that passes the row to OnVarietyPickedAsync.
            RenderColumn<YaojianInfoDto>(cb, 7, "操作", 86, context.Id, v => context.Id = v, () => context.Id, isFixed: true,
                template: item => tb =>
                {
                    tb.OpenElement(0, "a");
                    tb.AddAttribute(1, "class", "btn-action-edit");
                    tb.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnVarietyPickedAsync(item.Row)));
                    tb.AddMarkupContent(3, "选择");
                    tb.CloseElement();
                });
        }));
        b.CloseComponent();
        // The overlay sits inside the relatively positioned table wrapper, so it covers the old
        // rows while the next page loads.
        if (LoadingVariety)
        {
            b.AddMarkupContent(38, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\n                        <span>正在查询国家药监局药品数据...</span></div></div>");
        }
        b.CloseElement();

        // 分页条
        b.OpenElement(39, "div");
        b.AddAttribute(40, "class", "dlk-pager");
        b.OpenElement(41, "div");
        b.AddAttribute(42, "class", "dlk-pager-nav");
        // First and previous are disabled on page 1. ChangePageAsync would clamp the target page
        // in any case.
        RenderPageButton(b, 43, "dlk-page-btn", vPageNo <= 1, () => ChangePageAsync(1), "首页");
        RenderPageButton(b, 44, "dlk-page-btn", vPageNo <= 1, () => ChangePageAsync(vPageNo - 1), "上一页");
        // GetVisiblePages yields page numbers plus null gap markers. Each number becomes a button
        // and each null becomes an ellipsis.
        foreach (var pageButton in GetVisiblePages())
        {
            if (pageButton.HasValue)
            {
                int pg = pageButton.Value;
                RenderPageButton(b, 45, "dlk-page-btn " + (pg == vPageNo ? "active" : ""), false, () => ChangePageAsync(pg), pg.ToString());
            }
            else
            {
                b.AddMarkupContent(46, "<span class=\"dlk-page-ellipsis\">...</span>");
            }
        }
        // Next and last are disabled from TotalPages onward. This includes the zero-result case,
        // where TotalPages is still 1.
        RenderPageButton(b, 47, "dlk-page-btn", vPageNo >= TotalPages, () => ChangePageAsync(vPageNo + 1), "下一页");
        RenderPageButton(b, 48, "dlk-page-btn", vPageNo >= TotalPages, () => ChangePageAsync(TotalPages), "末页");
        b.CloseElement();
        b.OpenElement(49, "span");
        b.AddAttribute(50, "class", "dlk-pager-info");
        b.AddMarkupContent(51, "共 ");
        // Shows the server's TotalCount, not the number of rows on the current page.
        b.AddContent(52, vVarietyTotal);
        b.AddMarkupContent(53, " 个品种，");
        b.AddContent(54, TotalPages);
        b.AddMarkupContent(55, " 页");
        b.CloseElement();
        b.CloseElement();
    }

    private void RenderPackageStep(RenderTreeBuilder b)
    {
        // 已选品种卡
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-picked");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "dlk-picked-head");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "dlk-picked-name");
        // The null-conditional reads render nothing if no variety is set.
        b.AddContent(6, PickedVariety?.ProductName);
        b.OpenElement(7, "span");
        b.AddAttribute(8, "class", "dlk-chip");
        b.AddContent(9, PickedVariety?.DosageForm);
        b.CloseElement();
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "dlk-chip");
        b.AddContent(12, PickedVariety?.Specification);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "dlk-picked-fields");
        // Dash turns blank values into a dash, so empty card fields keep their height.
        RenderPickedField(b, 15, "批准文号", Dash(PickedVariety?.ApprovalNumber));
        RenderPickedField(b, 16, "生产厂家", Dash(PickedVariety?.Manufacturer));
        RenderPickedField(b, 17, "本位码", Dash(PickedVariety?.DrugCode));
        RenderPickedField(b, 18, "上市许可持有人", Dash(PickedVariety?.LicenseHolder));
        b.CloseElement();
        b.CloseElement();

        // 说明条
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "dlk-step2-bar");
        b.OpenElement(21, "span");
        b.AddAttribute(22, "class", "dlk-step2-tip");
        b.AddMarkupContent(23, "\n                该品种在医保目录下有 ");
        b.OpenElement(24, "b");
        // Counts the filtered list, so it shows 0 while the insurance request is still running.
        b.AddContent(25, Packages.Count);
        b.CloseElement();
        b.AddMarkupContent(26, " 个包装规格，请选择与实际入库");
        b.AddMarkupContent(27, "<b>一致</b>的一条 —— 它决定商品的医保代码\n            ");
        b.CloseElement();
        b.OpenComponent<AntDesign.Button>(28);
        b.AddAttribute(29, "Size", "small");
        // Passes null, the same as the empty-state button, so step 3 is entered without an
        // insurance row.
        b.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToConfirmAsync(null)));
        b.AddAttribute(31, "ChildContent", (RenderFragment)(cb => cb.AddMarkupContent(0, "跳过医保，仅用药监信息")));
        b.CloseComponent();
        b.CloseElement();

        // 包装规格表格 / 空状态
        b.OpenElement(32, "div");
        b.AddAttribute(33, "class", "dlk-tablewrap");
        // The empty state appears only after loading has finished. During loading, the table
        // renders with no rows under the overlay.
        if (!LoadingPackage && Packages.Count == 0)
        {
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "dlk-empty");
            b.AddMarkupContent(36, "<div class=\"dlk-empty-icon material-symbols-outlined\">inventory_2</div>\n                    ");
            b.AddMarkupContent(37, "<div class=\"dlk-empty-title\">医保目录里没有找到这个品种的包装规格</div>\n                    ");
            b.OpenElement(38, "div");
            b.AddAttribute(39, "class", "dlk-empty-desc");
            // Shows the stored error when one exists, otherwise a default explanation of why
            // nothing matched.
            b.AddContent(40, string.IsNullOrEmpty(vPackageError) ? "可能该药品未纳入医保目录，或医保侧登记的批准文号与药监不一致。" : vPackageError);
            b.CloseElement();
            b.OpenComponent<AntDesign.Button>(41);
            b.AddAttribute(42, "Type", "primary");
            b.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToConfirmAsync(null)));
            b.AddAttribute(44, "ChildContent", (RenderFragment)(cb => cb.AddMarkupContent(0, "仅用药监信息填入")));
            b.CloseComponent();
            b.CloseElement();
        }
        else
        {
            b.OpenComponent<BootstrapBlazor.Components.Table<MedicalInsuranceLookupResult>>(45);
            b.AddAttribute(46, "Items", (IEnumerable<MedicalInsuranceLookupResult>)Packages);
            b.AddAttribute(47, "ColumnMinWidth", (int?)170);
            b.AddAttribute(48, "IsBordered", true);
            b.AddAttribute(49, "ShowEmpty", false);
            b.AddAttribute(50, "IsMultipleSelect", false);
            b.AddAttribute(51, "ShowToolbar", false);
            b.AddAttribute(52, "ShowSearch", false);
            b.AddAttribute(53, "ShowExtendButtons", false);
            b.AddAttribute(54, "ShowDefaultButtons", false);
            b.AddAttribute(55, "IsPagination", false);
            b.AddAttribute(56, "ClickToSelect", false);
            b.AddAttribute(57, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            b.AddAttribute(58, "Height", (int?)0);
            b.AddAttribute(59, "style", "height:100%;");
            b.AddAttribute(60, "TableColumns", (RenderFragment<MedicalInsuranceLookupResult>)(context => cb =>
            {
                // A blank package spec is shown as a dash rather than an empty cell.
                RenderColumn<MedicalInsuranceLookupResult>(cb, 0, "包装规格", 160, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec,
                    template: item => tb =>
                    {
                        tb.OpenElement(0, "span");
                        tb.AddAttribute(1, "class", "dlk-pkg");
                        tb.AddContent(2, string.IsNullOrWhiteSpace(item.Row.PackageSpec) ? "—" : item.Row.PackageSpec);
                        tb.CloseElement();
                    });
                RenderColumn<MedicalInsuranceLookupResult>(cb, 1, "包装单位", 94, context.Unit, v => context.Unit = v, () => context.Unit);
                RenderColumn<MedicalInsuranceLookupResult>(cb, 2, "制剂单位", 94, context.MinPrepUnit, v => context.MinPrepUnit = v, () => context.MinPrepUnit);
                RenderColumn<MedicalInsuranceLookupResult>(cb, 3, "医保代码", 240, context.MedicalInsuranceCode, v => context.MedicalInsuranceCode = v, () => context.MedicalInsuranceCode,
                    template: item => tb =>
                    {
                        tb.OpenElement(0, "span");
                        tb.AddAttribute(1, "class", "dlk-code");
                        tb.AddContent(2, item.Row.MedicalInsuranceCode);
                        tb.CloseElement();
                    });
                RenderColumn<MedicalInsuranceLookupResult>(cb, 4, "甲乙类", 84, context.MedicalInsuranceDrugCategory, v => context.MedicalInsuranceDrugCategory = v, () => context.MedicalInsuranceDrugCategory,
                    template: item => tb =>
                    {
                        // The category 甲 is tagged green, 乙 blue, and any other non-empty value
                        // gets the default color. An empty category renders no tag.
                        string level = item.Row.MedicalInsuranceDrugCategory;
                        string color = level == "甲" ? "green" : level == "乙" ? "blue" : "default";
                        if (!string.IsNullOrEmpty(level))
                        {
                            tb.OpenComponent<AntDesign.Tag>(0);
                            tb.AddAttribute(1, "Color", color);
                            tb.AddAttribute(2, "Style", "margin:0;");
                            tb.AddAttribute(3, "ChildContent", (RenderFragment)(lb => lb.AddContent(0, level)));
                            tb.CloseComponent();
                        }
                    });
                RenderColumn<MedicalInsuranceLookupResult>(cb, 5, "处方分类", 102, context.MedicalInsurancePrescriptionCategory, v => context.MedicalInsurancePrescriptionCategory = v, () => context.MedicalInsurancePrescriptionCategory);
                RenderColumn<MedicalInsuranceLookupResult>(cb, 6, "医保品名", null, context.MedicalInsuranceName, v => context.MedicalInsuranceName = v, () => context.MedicalInsuranceName);
                RenderColumn<MedicalInsuranceLookupResult>(cb, 7, "规格", 160, context.Spec, v => context.Spec = v, () => context.Spec);
                // A pinned action column whose link passes that row to GoToConfirmAsync as the
                // chosen package.
                RenderColumn<MedicalInsuranceLookupResult>(cb, 8, "操作", 86, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno, isFixed: true,
                    template: item => tb =>
                    {
                        tb.OpenElement(0, "a");
                        tb.AddAttribute(1, "class", "btn-action-edit");
                        tb.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToConfirmAsync(item.Row)));
                        tb.AddMarkupContent(3, "选用");
                        tb.CloseElement();
                    });
            }));
            b.CloseComponent();
        }
        if (LoadingPackage)
        {
            b.AddMarkupContent(61, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\n                        <span>正在查询该品种的医保包装规格...</span></div></div>");
        }
        b.CloseElement();
    }

    /// <summary>
    /// Step 3 shows a summary of what will be written, followed by the caller-built diff panel.
    /// </summary>
    private void RenderConfirmStep(RenderTreeBuilder b)
    {
        // 写入来源条（品种 + 医保包装摘要）
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-confirm-src");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "dlk-confirm-name");
        b.AddContent(4, PickedVariety?.ProductName);
        b.CloseElement();
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", "dlk-chip");
        b.AddContent(7, Dash(PickedVariety?.ApprovalNumber));
        b.CloseElement();
        // The chips and scope label depend on whether a package was chosen. The scope switches to
        // the warning style when only regulatory data will be passed on.
        if (PendingMedical != null)
        {
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "dlk-chip");
            b.AddMarkupContent(10, "医保包装：");
            b.AddContent(11, string.IsNullOrWhiteSpace(PendingMedical.PackageSpec) ? "—" : PendingMedical.PackageSpec);
            b.CloseElement();
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "dlk-chip");
            b.AddContent(14, PendingMedical.MedicalInsuranceCode);
            b.CloseElement();
            b.AddMarkupContent(15, "<span class=\"dlk-confirm-scope\">药监 + 医保信息</span>");
        }
        else
        {
            b.AddMarkupContent(16, "<span class=\"dlk-confirm-scope warn\">未选医保包装 · 仅写入药监信息</span>");
        }
        b.CloseElement();

        // The panel receives the rows built for this selection and returns the set of row keys the
        // user ticked. That set becomes PickedFields.
        b.OpenComponent<SyncFieldDiffPanel>(17);
        b.AddAttribute(18, "Rows", DiffRows);
        b.AddAttribute(19, "ConfirmText", "确认覆盖");
        b.AddAttribute(20, "OnConfirm", EventCallback.Factory.Create<HashSet<string>>(this, OnConfirmReplaceAsync));
        b.CloseComponent();
    }

    private void RenderSearchField(RenderTreeBuilder b, int sequence, string label, string placeholder, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // The region gives the inner sequence numbers 0 to 8 their own numbering, so this helper
        // can be called several times with different outer sequence values.
        b.OpenRegion(sequence);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-field");
        // The label text is inserted as raw markup.
        b.AddMarkupContent(2, "<label>" + label + "</label>");
        b.OpenComponent<AntDesign.Input<string>>(3);
        b.AddAttribute(4, "Placeholder", placeholder);
        b.AddAttribute(5, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchVarieties));
        b.AddAttribute(6, "Value", value);
        b.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        b.AddAttribute(8, "ValueExpression", valueExpression);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    private void RenderColumn<TItem>(RenderTreeBuilder b, int sequence, string text, int? width, string? field,
        Action<string> setField, Expression<Func<string>> fieldExpression, bool isFixed = false,
        RenderFragment<TableColumnContext<TItem, string>>? template = null)
        where TItem : class, new()
    {
        // Uses the same region pattern as the other helpers. Width, Fixed and Template are added
        // only when supplied, so a column without them keeps the table's ColumnMinWidth and
        // default cell display.
        b.OpenRegion(sequence);
        b.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, string>>(0);
        b.AddAttribute(1, "Text", text);
        if (width.HasValue)
        {
            b.AddAttribute(2, "Width", width);
        }
        if (isFixed)
        {
            b.AddAttribute(3, "Fixed", true);
        }
        b.AddAttribute(4, "Field", field);
        b.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, setField));
        b.AddAttribute(6, "FieldExpression", fieldExpression);
        if (template != null)
        {
            b.AddAttribute(7, "Template", template);
        }
        b.CloseComponent();
        b.CloseRegion();
    }

    private void RenderPickedField(RenderTreeBuilder b, int sequence, string label, string value)
    {
        // The caller passes a value that has already been run through Dash.
        b.OpenRegion(sequence);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dlk-picked-field");
        b.AddMarkupContent(2, "<label>" + label + "</label>");
        b.OpenElement(3, "b");
        b.AddContent(4, value);
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    private void RenderPageButton(RenderTreeBuilder b, int sequence, string cssClass, bool disabled, Func<Task> onClick, string text)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", cssClass);
        b.AddAttribute(3, "disabled", disabled);
        // The handler returns a Task, so the click event waits for the page load to finish.
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(5, text);
        b.CloseElement();
        b.CloseRegion();
    }

    // ── 对外入口 ─────────────────────────────────────────

    /// <summary>
    /// 打开抽屉。keyword 若是类批准文号串（含「准字」「注准」或以「国药」「国械」开头）则作批准文号条件，
    /// 否则作通用名。goodType 取 "XiYao" / "ZhongYao"，原样传给医保接口。
    /// </summary>
    public async Task OpenAsync(string keyword, string goodType = "XiYao")
    {
        // Every open starts at step 1 with fresh conditions, lists and confirmation state, because
        // closing only hides the drawer and leaves the old values in place.
        Visible = true;
        Step = 1;
        // A blank goodType falls back to "XiYao".
        vGoodType = string.IsNullOrWhiteSpace(goodType) ? "XiYao" : goodType;

        var keywordTrimmed = (keyword ?? string.Empty).Trim();
        vName = "";
        vAprvno = "";
        vFactory = "";
        if (!string.IsNullOrEmpty(keywordTrimmed))
        {
            // The keyword fills exactly one condition. Text containing 准字 goes to the
            // approval-number field, and a plain name such as 阿莫西林 goes to vName.
            if (LooksLikeApprovalNumber(keywordTrimmed))
            {
                vAprvno = keywordTrimmed;
            }
            else
            {
                vName = keywordTrimmed;
            }
        }

        vPageNo = 1;
        vVarietyTotal = 0;
        Varieties = new List<YaojianInfoDto>();
        vVarietyHint = "";
        VarietyHintIsError = false;

        PickedVariety = null;
        Packages = new List<MedicalInsuranceLookupResult>();
        vPackageError = "";

        PendingMedical = null;
        DiffRows = new List<SyncFieldDiffPanel.DiffRow>();

        // The reset drawer is rendered before the search is awaited, so it opens without waiting
        // for the API.
        StateHasChanged();

        // 有现成条件就直接拉第一页，不让用户再点一次搜索。
        if (!string.IsNullOrEmpty(vName) || !string.IsNullOrEmpty(vAprvno))
        {
            // Because vFactory was just cleared, this runs exactly when the trimmed keyword is
            // non-empty. A whitespace-only keyword opens an empty list.
            await LoadVarietiesAsync();
        }
    }

    /// <summary>国家药监批准文号的典型形态（准字 / 注准 / 国药 / 国械）</summary>
    private static bool LooksLikeApprovalNumber(string text)
    {
        // Blank input never counts as an approval number.
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // These are plain substring and prefix tests, so a drug name that happens to contain 注准 is
        // also routed to the approval-number field.
        return text.Contains("准字")
               || text.Contains("注准")
               || text.StartsWith("国药")
               || text.StartsWith("国械");
    }

    // ── 抽屉工具栏 ───────────────────────────────────────

    private void OnCloseClick()
    {
        // Only hides the drawer. Conditions, lists and the picked variety stay until the next
        // OpenAsync.
        Visible = false;
    }

    /// <summary>重置 3 个查询条件、清品种列表（重置不触发搜索，留给用户逐条检查后再点「搜索」）</summary>
    private void OnResetClick()
    {
        // vGoodType is left as OpenAsync set it.
        vName = "";
        vAprvno = "";
        vFactory = "";
        vPageNo = 1;
        vVarietyTotal = 0;
        Varieties = new List<YaojianInfoDto>();
        vVarietyHint = "";
        VarietyHintIsError = false;
    }

    private void OnBackClick()
    {
        // Going from step 3 back to step 2 keeps Packages, so no new insurance request is sent.
        // Only the confirmation state is dropped.
        if (Step == 3)
        {
            Step = 2;
            PendingMedical = null;
            DiffRows = new List<SyncFieldDiffPanel.DiffRow>();
        }
        else
        {
            // Going from step 2 back to step 1 keeps the conditions, page and variety list.
            // Clearing PickedVariety also marks any insurance reply still in flight as stale.
            Step = 1;
            PickedVariety = null;
            Packages = new List<MedicalInsuranceLookupResult>();
            vPackageError = "";
        }
    }

    /// <summary>搜索按钮：固定从第 1 页开始拉（服务端分页）。</summary>
    private async Task SearchVarieties()
    {
        // A new search always starts at page 1, whatever page was shown before.
        vPageNo = 1;
        await LoadVarietiesAsync();
    }

    /// <summary>
    /// 第一步：服务端分页查第 vPageNo 页药监品种（多个条件取交集）。
    /// 返回含真实 TotalCount，分页条据此显示「共 N 个品种，X 页」。
    /// </summary>
    private async Task LoadVarietiesAsync()
    {
        var nameTrim = (vName ?? "").Trim();
        // For example, " h1998 0001 " is sent as "H19980001", while the name and factory are only
        // trimmed at the ends.
        var aprvNorm = Normalize(vAprvno);
        var factoryTrim = (vFactory ?? "").Trim();

        // 三条件至少填一个；同时填了就做交集
        if (nameTrim.Length == 0 && aprvNorm.Length == 0 && factoryTrim.Length == 0)
        {
            Varieties = new List<YaojianInfoDto>();
            vVarietyTotal = 0;
            vVarietyHint = "";
            VarietyHintIsError = false;
            await Message.Warning("请至少填写一个查询条件");
            return;
        }

        // The flags are set and rendered before the await, so the spinner and overlay appear at
        // once.
        LoadingVariety = true;
        vVarietyHint = "";
        VarietyHintIsError = false;
        StateHasChanged();
        try
        {
            var result = await DrugMatchApi.SearchYaojianAsync(
                nameTrim, aprvNorm, factoryTrim, vPageNo, vPageSize);
            // A null result leaves an empty list and a total of 0. An empty page sets the no-match
            // hint without error styling.
            Varieties = result?.Items ?? new List<YaojianInfoDto>();
            vVarietyTotal = result?.TotalCount ?? 0;
            if (Varieties.Count == 0)
            {
                vVarietyHint = "药监库未找到匹配的药品，请调整查询条件";
            }
        }
        catch (Exception ex)
        {
            // Any exception clears the list and total, and shows the message in the red hint
            // style.
            Varieties = new List<YaojianInfoDto>();
            vVarietyTotal = 0;
            vVarietyHint = "药监库查询失败：" + ex.Message;
            VarietyHintIsError = true;
        }
        finally
        {
            // Runs after success and after failure alike, so the loading state never sticks.
            LoadingVariety = false;
            StateHasChanged();
        }
    }

    // ── 第二步：选品种 → 查医保包装规格 ─────────────────────

    private YaojianInfoDto? PickedVariety;

    /// <summary>
    /// Clears the previous package list, error and loading flag before any early return, so step 2
    /// never shows packages left over from another variety. A reply that arrives after the user
    /// went back and picked another variety is dropped.
    /// </summary>
    private async Task OnVarietyPickedAsync(YaojianInfoDto variety)
    {
        // The step switches and the old packages are cleared before the approval-number check, so
        // step 2 opens at once even when no request will be sent.
        PickedVariety = variety;
        Step = 2;
        Packages = new List<MedicalInsuranceLookupResult>();
        vPackageError = "";
        LoadingPackage = false;

        // 药监行本身没有批准文号就没法往医保库定位，别发一条必然查不到的请求
        if (string.IsNullOrWhiteSpace(variety.ApprovalNumber))
        {
            // No request is made, and LoadingPackage stays false, so the empty state shows this
            // message right away.
            vPackageError = "该品种没有批准文号，无法定位医保目录中的包装规格。";
            return;
        }

        // Set and rendered before the await so the overlay appears while the insurance search
        // runs.
        LoadingPackage = true;
        StateHasChanged();
        try
        {
            // Only the first page of up to 100 fuzzy matches is requested, so only those rows
            // reach the exact approval-number filter below.
            MedicalInsuranceLookupListResult list;
            try
            {
                // keyword 传药监侧批准文号（只去首尾空白），其余空白差异靠下面的规范化比对拍平。
                list = await NhsaLookup.SearchAsync(new MedicalInsuranceLookupInput
                {
                    Keyword = variety.ApprovalNumber.Trim(),
                    GoodType = vGoodType,
                    PageNo = 1,
                    PageSize = 100
                });
                // 用户已返回另选品种：这条回复属于原品种，丢弃。
                if (PickedVariety != variety)
                {
                    // Leaving here still runs the outer finally, which renders without touching
                    // the current variety's loading flag.
                    return;
                }

                // 医保侧是模糊匹配，再在客户端按规范化后的批准文号精确比对一次。
                var target = Normalize(variety.ApprovalNumber);
                // The caller already excluded a blank approval number, so target is non-empty.
                // Rows with a blank Aprvno normalize to an empty string and never match.
                Packages = (list?.List ?? new List<MedicalInsuranceLookupResult>())
                    .Where(x => Normalize(x.Aprvno) == target)
                    // 按规格、再按包装数量升序
                    .OrderBy(x => x.Spec)
                    .ThenBy(x => x.PackageQty)
                    .ToList();
            }
            catch (Exception) when (PickedVariety != variety)
            {
                // 原品种的查询失败，同样不写到当前品种上。
            }
            catch (TimeoutException)
            {
                // 医保库超时单独给一个可重试的提示，品种列表不受影响。
                vPackageError = "医保库查询超时，可重新选择该品种再试一次。";
            }
            catch (Exception ex)
            {
                // The catch clauses are tried in order: a stale variety's failure is swallowed
                // first, a timeout for the current variety gets the retry hint, and any other
                // error shows its message here.
                vPackageError = "医保库查询失败：" + ex.Message;
            }
        }
        finally
        {
            // 加载状态归当前品种的查询所有，原品种的迟到回复不清除它。
            if (PickedVariety == variety)
            {
                // Cleared only when this request belongs to the variety still on screen.
                LoadingPackage = false;
            }
            // Renders in every case. A stale reply has left the current variety's state unchanged.
            StateHasChanged();
        }
    }

    private async Task GoToConfirmAsync(MedicalInsuranceLookupResult? package)
    {
        // Without a picked variety there is nothing to build rows for.
        if (PickedVariety is null)
        {
            return;
        }

        // With no builder, an error is shown and the drawer stays on step 2, so nothing reaches
        // the caller unconfirmed.
        if (DiffRowsBuilder is null)
        {
            await Message.Error("字段对照构建器未配置（DiffRowsBuilder），无法进入确认步骤");
            return;
        }

        PendingMedical = package;
        // The builder receives the same variety and package pair that OnConfirmReplaceAsync later
        // sends, without PickedFields. A null return becomes an empty list.
        DiffRows = DiffRowsBuilder(new DrugLookupSelection
        {
            Yaojian = PickedVariety,
            Medical = package
        }) ?? new List<SyncFieldDiffPanel.DiffRow>();
        // The step advances only after the rows are built. If the builder throws, the drawer stays
        // on step 2.
        Step = 3;
    }

    // ── 第三步：写回 ─────────────────────────────────────

    private async Task OnConfirmReplaceAsync(HashSet<string> picked)
    {
        // The confirm callback is not raised when no variety is picked.
        if (PickedVariety is null)
        {
            return;
        }

        // The caller receives the variety, the package (or null when insurance was skipped) and
        // the ticked field keys. A null set becomes an empty one.
        await OnDrugSelected.InvokeAsync(new DrugLookupSelection
        {
            Yaojian = PickedVariety,
            Medical = PendingMedical,
            // 只覆盖用户勾选的字段
            PickedFields = picked ?? new HashSet<string>()
        });

        // The drawer hides only after the callback completes. If the callback throws, this line is
        // not reached and step 3 stays open.
        Visible = false;
        StateHasChanged();
    }

    // ── 工具 ─────────────────────────────────────────────

    /// <summary>
    /// 比对用的规范化：去掉全部空白（含全角空格）+ 转大写。
    /// </summary>
    private static string Normalize(string? value)
    {
        // Null, empty and whitespace-only input all normalize to an empty string.
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
    }

    /// <summary>空值显示为「—」</summary>
    private static string Dash(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "—" : value;

    // ── 药监品种列表：服务端分页（一页一次请求）────────────
    /// <summary>药监库真实总条数（由 YaojianSearchResultDto.TotalCount 回填）</summary>
    private long vVarietyTotal = 0;

    /// <summary>
    /// Ceiling of total over page size, with a minimum of 1: 45 rows give 3 pages, 40 give 2, and 0
    /// give 1. A non-positive page size also yields 1.
    /// </summary>
    private int TotalPages
    {
        get
        {
            if (vPageSize > 0)
            {
                return Math.Max(1, (int)Math.Ceiling((double)vVarietyTotal / vPageSize));
            }

            return 1;
        }
    }

    /// <summary>
    /// 切页：设 vPageNo 后重新拉一页。
    /// </summary>
    private async Task ChangePageAsync(int page)
    {
        // For example, with TotalPages 3 a request for page 5 becomes page 3. A target equal to
        // the current page makes no request, so clicking the active page does nothing.
        var clamped = Math.Clamp(page, 1, TotalPages);
        if (clamped == vPageNo)
        {
            return;
        }

        vPageNo = clamped;
        await LoadVarietiesAsync();
    }

    /// <summary>
    /// 生成分页条页码按钮：总页数 ≤ 7 时全展开；否则逻辑 = 1 + 当前页 ± 1 + 最后一页
    /// （两端与中心间有间隔时插一个 <c>null</c> 作为省略占位）。
    /// 例：10 页 + 当前第 5 页 → [1, null, 4, 5, 6, null, 10]。
    /// </summary>
    private IEnumerable<int?> GetVisiblePages()
    {
        // Up to 7 pages are all listed. With zero results this yields just [1].
        if (TotalPages <= 7)
        {
            return Enumerable.Range(1, TotalPages).Select(x => (int?)x).ToList();
        }

        // The clamp keeps the window inside 1..TotalPages even if vPageNo is out of range.
        var current = Math.Clamp(vPageNo, 1, TotalPages);
        var pages = new List<int?> { 1 };

        int start, end;
        // The middle window is pages 2–4 near the start, the three pages before the last near the
        // end, and otherwise the current page plus one on each side.
        if (current <= 3)
        {
            start = 2; end = 4;
        }
        else if (current >= TotalPages - 2)
        {
            start = TotalPages - 3; end = TotalPages - 1;
        }
        else
        {
            start = current - 1; end = current + 1;
        }

        // A leading gap marker is added only when the window does not start at page 2. For
        // example, 10 pages with the current page 2 gives [1, 2, 3, 4, null, 10].
        if (start > 2)
        {
            pages.Add(null);
        }

        for (int p = start; p <= end; p++)
        {
            pages.Add(p);
        }

        // For example, 10 pages with the current page 9 gives [1, null, 7, 8, 9, 10], and 8 pages
        // with the current page 4 gives [1, null, 3, 4, 5, null, 8].
        if (end < TotalPages - 1)
        {
            pages.Add(null);
        }

        pages.Add(TotalPages);

        return pages;
    }

    /// <summary>
    /// A global style tag emitted with every render. Its rules are kept to this drawer only by the
    /// dlk- class prefix, and the pager, empty state and cards all depend on it.
    /// </summary>
    private const string StyleMarkup = @"<style>
    /* 抽屉整体字号比站内表格略大一档：这个抽屉是""照着抄进商品资料""的场景，
       批准文号 / 本位码 / 医保代码都是长串数字字母，字太小容易看串行。 */
    .dlk-root { flex:1; display:flex; flex-direction:column; min-height:0; font-size:14px; }
    .dlk-root table th, .dlk-root table td,
    .dlk-root .table-cell { font-size:13.5px; }
    .dlk-root .btn-action-edit { font-size:13.5px; }

    /* 顶栏 + 步骤指示样式在共享组件 DrawerStepsHeader 内（dsh- 前缀） */

    /* ── 三条件搜索栏 ── */
    .dlk-searchbar { display:grid; grid-template-columns:repeat(3, minmax(0,1fr)) auto; gap:12px 16px;
                     align-items:end; padding:14px 20px;
                     border-bottom:1px solid var(--border-light, #d7e0dd); flex-shrink:0; }
    .dlk-field { display:flex; flex-direction:column; gap:5px; min-width:0; }
    .dlk-field label { font-size:13px; color:#5a6a66; font-weight:500; }
    .dlk-search-actions { display:flex; gap:8px; }
    .dlk-hint { padding:8px 20px 0; font-size:13px; color:#8c8c8c; flex-shrink:0; }
    .dlk-hint.error { color:#d4380d; }

    /* ── 表格容器 ── */
    .dlk-tablewrap { flex:1; overflow:hidden; position:relative; }
    .dlk-strong { font-weight:600; color:#1a1a1a; }

    /* ── 第二步：已选品种卡 ── */
    .dlk-picked { padding:15px 20px; background:var(--bg-well, #eef2f0);
                  border-bottom:1px solid var(--border-card, #b9c8c3); flex-shrink:0; }
    .dlk-picked-head { display:flex; justify-content:space-between; align-items:flex-start; gap:16px; }
    .dlk-picked-name { font-size:19px; font-weight:700; color:#141414; display:flex; align-items:center;
                       gap:8px; flex-wrap:wrap; min-width:0; }
    .dlk-chip { display:inline-flex; align-items:center; height:24px; padding:0 9px; border-radius:4px;
                background:#fff; border:1px solid var(--border-card, #b9c8c3);
                font-size:13px; font-weight:500; color:#4a5a56; }
    .dlk-picked-fields { display:grid; grid-template-columns:repeat(4, minmax(0,1fr)); gap:6px 24px; margin-top:11px; }
    .dlk-picked-field { display:flex; flex-direction:column; min-width:0; }
    .dlk-picked-field label { font-size:12px; color:#8c8c8c; margin-bottom:1px; }
    .dlk-picked-field b { font-size:14px; font-weight:600; color:#1a1a1a;
                          overflow:hidden; text-overflow:ellipsis; white-space:nowrap; }

    /* ── 第二步：说明条 ── */
    .dlk-step2-bar { display:flex; justify-content:space-between; align-items:center; gap:16px;
                     padding:10px 20px; border-bottom:1px solid var(--border-light, #d7e0dd); flex-shrink:0; }
    .dlk-step2-tip { font-size:13px; color:#5a6a66; }
    .dlk-step2-tip b { color:#1677ff; }

    /* ── 第三步：写入来源条（品种 + 医保包装摘要）── */
    .dlk-confirm-src { display:flex; align-items:center; gap:8px; flex-wrap:wrap;
                       padding:11px 20px; background:var(--bg-well, #eef2f0);
                       border-bottom:1px solid var(--border-card, #b9c8c3); flex-shrink:0; }
    .dlk-confirm-name { font-size:16px; font-weight:700; color:#141414; margin-right:2px; }
    .dlk-confirm-scope { font-size:13px; color:#389e0d; margin-left:auto; white-space:nowrap; }
    .dlk-confirm-scope.warn { color:#d46b08; }

    /* 包装规格 = 第二步的核心信息，加重 */
    .dlk-pkg { font-size:15px; font-weight:700; color:#1677ff; }
    .dlk-code { font-family:Consolas, ""Courier New"", monospace; font-size:13px; color:#1a1a1a; }

    /* ── 空状态 ── */
    .dlk-empty { height:100%; display:flex; flex-direction:column; align-items:center; justify-content:center; gap:11px; }
    .dlk-empty-icon { font-size:46px; color:#bfbfbf; }
    .dlk-empty-title { font-size:16px; font-weight:600; color:#595959; }
    .dlk-empty-desc { font-size:13px; color:#8c8c8c; max-width:480px; text-align:center; line-height:1.6; }

    /* ── 分页 ── */
    .dlk-pager { display:flex; align-items:center; gap:8px; padding:9px 20px;
                 border-top:1px solid var(--border-light, #d7e0dd); flex-shrink:0; }
    .dlk-pager-nav { display:flex; align-items:center; gap:2px; }
    .dlk-page-btn { display:inline-flex; align-items:center; justify-content:center; min-width:30px; height:30px;
                    padding:0 7px; border:1px solid #d9d9d9; border-radius:4px; background:#fff;
                    font-size:13px; color:#595959; cursor:pointer; transition:all .15s; white-space:nowrap; }
    .dlk-page-btn:hover:not(:disabled):not(.active) { color:#1677ff; border-color:#1677ff; }
    .dlk-page-btn.active { color:#fff; background:#1677ff; border-color:#1677ff; }
    .dlk-page-btn:disabled { color:#d9d9d9; cursor:not-allowed; background:#f5f5f5; }
    .dlk-page-ellipsis { display:inline-flex; align-items:center; justify-content:center; width:30px; height:30px;
                         font-size:13px; color:#bfbfbf; }
    .dlk-pager-info { font-size:13px; color:#8c8c8c; white-space:nowrap; margin-left:4px; }
</style>";
}
