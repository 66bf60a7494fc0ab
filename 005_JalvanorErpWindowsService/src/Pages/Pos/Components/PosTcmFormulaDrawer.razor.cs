/*
 * A hand-built Blazor drawer for recording and reusing herbal formulas at the point of sale. When
 * the parent makes it visible, the record tab is filled from the cart's herbal items, the member
 * and the current user. From there the form is either saved through `FormulaBll`, or saved, marked
 * as used and passed to the parent through `OnApply` with `RegisterRcp` set to true. The select
 * tab searches saved formulas; loading one replaces the form and item list, switches back to the
 * record tab and raises `OnApply` with `RegisterRcp` false. The fields `Form`, `Items`,
 * `DoseCount`, `AlertText` and the search state are shared across renders and handlers, and are
 * reset only when `Visible` turns from false to true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 中药方剂抽屉：录方 / 选方复用 两个 tab
/// </summary>
public class PosTcmFormulaDrawer : ComponentBase
{
    /// <summary>
    /// When false, `BuildRenderTree` emits nothing but all field state is kept; a change from false
    /// to true reseeds the form in `OnParametersSet`.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// 购物车中医药项（录方预填）
    /// </summary>
    [Parameter]
    public List<SaleListDto> CartTcmItems { get; set; } = new List<SaleListDto>();

    /// <summary>
    /// 初始剂数
    /// </summary>
    [Parameter]
    public int DefaultDose { get; set; } = 1;

    /// <summary>
    /// May be null. It supplies the buyer defaults and the member id used when a search is run with
    /// a blank keyword.
    /// </summary>
    [Parameter]
    public MemberDto Member { get; set; }

    /// <summary>
    /// Raised by every close and cancel button. The drawer never changes `Visible` itself, so the
    /// parent must hide it.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// 方剂应用回调。RegisterRcp=true 表示录方后直接按剂数登记销售；false 表示仅载入方剂到购物车。
    /// </summary>
    [Parameter]
    public EventCallback<TcmFormulaApplyArgs> OnApply { get; set; }

    #region 服务注入
    /// <summary>
    /// Its user name prefills both the review and the dispense pharmacist fields; a null user
    /// leaves them empty.
    /// </summary>
    [Inject]
    private ICurrentUser CurrentUser { get; set; }

    /// <summary>
    /// Every call to it is wrapped in `Task.Run`, so its synchronous work runs off the render call.
    /// </summary>
    [Inject]
    private TcmFormulaBll FormulaBll { get; set; }
    #endregion

    #region 状态
    /// <summary>录方 / 选方 tab</summary>
    private string ActiveTab = "record";

    /// <summary>当前录方单</summary>
    private TcmFormulaDto Form = new TcmFormulaDto();

    /// <summary>
    /// The editable herb list. It is kept apart from `Form.Items` while editing and is copied onto
    /// `Form` by `BuildFormulaDto` just before a save.
    /// </summary>
    private List<TcmFormulaItemDto> Items = new List<TcmFormulaItemDto>();

    /// <summary>
    /// Number of doses. It is shown in the table subtitle and the sell button, and is forced to at
    /// least 1 on seeding, validation and loading.
    /// </summary>
    private int DoseCount = 1;

    /// <summary>
    /// Disables both save buttons while a save is awaited. The register path resets it only on
    /// failure, because on success the parent is expected to close the drawer; the next opening
    /// resets it anyway.
    /// </summary>
    private bool Saving;

    /// <summary>
    /// One message line shared by validation, success and failure reports. It is cleared on
    /// opening, on validation and on switching to the select tab.
    /// </summary>
    private string AlertText = string.Empty;

    /// <summary>
    /// The `Visible` value seen on the previous parameter set, used to detect the moment the drawer
    /// opens.
    /// </summary>
    private bool WasVisible;
    #endregion

    #region 选方复用 tab 状态
    /// <summary>
    /// Written on every keystroke through `oninput`, so a search triggered by Enter sees the
    /// current text.
    /// </summary>
    private string SearchKeyword = string.Empty;
    private List<TcmFormulaDto> SearchResults = new List<TcmFormulaDto>();
    /// <summary>
    /// True once a search has run since opening. It picks the empty-list message and stops the
    /// select tab from querying again on every switch.
    /// </summary>
    private bool Searched;
    #endregion

    #region 渲染
    /// <summary>样式隔离属性</summary>
    private const string Scope = "b-1bxwtaglh8";

    /// <summary>单味药煎法选项（空值为“普通”）</summary>
    private static readonly string[] DecoctOptions = { "先煎", "后下", "包煎", "烊化", "冲服", "另煎" };

    /// <summary>
    /// Sequence numbers here and in the helpers are fixed per call site. Each helper opens its own
    /// region, so it can restart numbering at 0, and rows rendered in loops can reuse the same
    /// numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing at all is rendered while hidden, so the overlay and its dialog attributes exist
        // only when open.
        if (!Visible)
        {
            return;
        }

        // The outer overlay carries the dialog role; the inner div at sequence 6 holds the visible
        // drawer.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-drawer-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "中药方剂");
        // Adds the scope attribute with no value, so the scoped stylesheet's selectors match this
        // element; every element built below repeats it.
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tcm-drawer");
        builder.AddAttribute(8, Scope);

        RenderHead(builder, 9);

        // The alert box appears only while there is text, above whichever tab is active.
        if (!string.IsNullOrEmpty(AlertText))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tcm-alert");
            builder.AddAttribute(12, Scope);
            builder.AddContent(13, AlertText);
            builder.CloseElement();
        }

        // Any value other than "record" shows the select tab.
        if (ActiveTab == "record")
        {
            RenderRecordTab(builder, 14);
        }
        else
        {
            RenderSelectTab(builder, 15);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 标题 + tab 切换 + 关闭按钮
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder, int region)
    {
        // Wrapped in a region so its numbering starting at 0 cannot clash with the caller's
        // sequence numbers.
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-drawer-head");
        builder.AddAttribute(2, Scope);
        // Raw markup is not touched by the builder, so the scope attribute is written into each
        // tag by hand.
        builder.AddMarkupContent(3,
            "<div class=\"tcm-drawer-title\" b-1bxwtaglh8>" +
            "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-1bxwtaglh8>" +
            "<rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" b-1bxwtaglh8></rect>" +
            "<path d=\"M3 9h18M9 3v18\" b-1bxwtaglh8></path></svg>\n" +
            "                    中药方剂 · 抓药\n                </div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tcm-tabs");
        builder.AddAttribute(6, Scope);

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "tcm-tab " + (ActiveTab == "record" ? "active" : ""));
        // Switching to the record tab only flips the field; no data is reloaded.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ActiveTab = "record"; }));
        builder.AddAttribute(10, Scope);
        builder.AddMarkupContent(11, "录方");
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "tcm-tab " + (ActiveTab == "select" ? "active" : ""));
        // Switching to the select tab goes through `OnSwitchToSelect`, which may start a search.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchToSelect));
        builder.AddAttribute(15, Scope);
        builder.AddMarkupContent(16, "选方复用");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "tcm-drawer-close");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(20, "aria-label", "关闭");
        builder.AddAttribute(21, Scope);
        builder.AddMarkupContent(22, "✕");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 录方 tab：方剂信息 + 药味明细 + 底部按钮
    /// </summary>
    private void RenderRecordTab(RenderTreeBuilder builder, int region)
    {
        // The body holds the form grid and the herb table; the footer holds the cancel, save-only
        // and register-and-sell buttons.
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-drawer-body");
        builder.AddAttribute(2, Scope);
        builder.AddMarkupContent(3, "<div class=\"tcm-section-title\" b-1bxwtaglh8>方剂信息</div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tcm-form-grid");
        builder.AddAttribute(6, Scope);
        // The label is passed as markup so the required marker span renders as HTML.
        RenderTextField(builder, 7, "tcm-fi tcm-fi-wide", "方剂名称 <span class=\"req\" b-1bxwtaglh8>*</span>",
            Form.FormulaName, v => Form.FormulaName = v, "如：感冒清热方 / 张三 调理方");
        // The `min` attribute is only a browser hint; values below 1 are corrected in
        // `ValidateRecord`.
        RenderNumberField(builder, 8, "剂数(副)", "1", DoseCount, v => DoseCount = v);
        RenderTextField(builder, 9, "tcm-fi", "购药人", Form.BuyerName, v => Form.BuyerName = v, "购药人姓名");
        RenderGenderField(builder, 10);
        // Age is bound as an int with a browser minimum of 0.
        RenderNumberField(builder, 11, "年龄", "0", Form.BuyerAge, v => Form.BuyerAge = v);
        RenderTextField(builder, 12, "tcm-fi", "身份证号", Form.BuyerIdNo, v => Form.BuyerIdNo = v);
        RenderTextField(builder, 13, "tcm-fi", "联系方式", Form.BuyerPhone, v => Form.BuyerPhone = v);
        RenderTextField(builder, 14, "tcm-fi", "开方医师", Form.DoctorName, v => Form.DoctorName = v);
        RenderTextField(builder, 15, "tcm-fi", "开方医院", Form.HospitalName, v => Form.HospitalName = v);
        RenderTextField(builder, 16, "tcm-fi", "审方药师", Form.ReviewPharmacist, v => Form.ReviewPharmacist = v);
        RenderTextField(builder, 17, "tcm-fi", "调配药师", Form.DispensePharmacist, v => Form.DispensePharmacist = v);
        RenderTextField(builder, 18, "tcm-fi tcm-fi-wide", "临床诊断", Form.Diagnosis, v => Form.Diagnosis = v);
        RenderTextField(builder, 19, "tcm-fi tcm-fi-wide", "煎法/用法嘱托", Form.DecoctMethod, v => Form.DecoctMethod = v,
            "如：水煎服，日一剂分两次温服");
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tcm-section-title");
        builder.AddAttribute(22, Scope);
        builder.AddMarkupContent(23, "药味明细 ");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "tcm-sub");
        builder.AddAttribute(26, Scope);
        builder.AddMarkupContent(27, "（单剂用量 × ");
        // The subtitle explains quantities, for example 10 per dose × 7 doses = 70 sold. The
        // multiplication is not done here; `DoseCount` and the items are handed to `OnApply`.
        builder.AddContent(28, DoseCount);
        builder.AddMarkupContent(29, " 剂 = 实际销售数量）");
        builder.CloseElement();
        builder.CloseElement();

        // An empty list shows guidance text instead of the table; saving with it still fails in
        // `ValidateRecord`.
        if (Items.Count == 0)
        {
            builder.AddMarkupContent(30, "<div class=\"tcm-empty\" b-1bxwtaglh8>购物车暂无中药饮片/草药，请先在收银台添加，或在「选方复用」里载入历史方。</div>");
        }
        else
        {
            RenderItemTable(builder, 31);
        }
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "tcm-drawer-foot");
        builder.AddAttribute(34, Scope);

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "tcm-btn tcm-btn-ghost");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(38, Scope);
        builder.AddMarkupContent(39, "取消");
        builder.CloseElement();

        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "class", "tcm-btn tcm-btn-ghost");
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveOnlyClick));
        // Disabled while `Saving` is true, so a second click cannot start another save during the
        // await.
        builder.AddAttribute(43, "disabled", Saving);
        builder.AddAttribute(44, Scope);
        builder.AddMarkupContent(45, "仅保存方剂");
        builder.CloseElement();

        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "class", "tcm-btn tcm-btn-primary");
        builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRegisterAndSellClick));
        builder.AddAttribute(49, "disabled", Saving);
        builder.AddAttribute(50, Scope);
        builder.AddMarkupContent(51, "登记并按 ");
        builder.AddContent(52, DoseCount);
        builder.AddMarkupContent(53, " 剂销售");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 文本输入项（失焦时写回）
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int region, string cssClass, string labelMarkup,
        string value, Action<string> setter, string placeholder = null)
    {
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, Scope);
        // The label markup is joined into the tag text, with the scope attribute added by hand as
        // in the header.
        builder.AddMarkupContent(3, "<label b-1bxwtaglh8>" + labelMarkup + "</label>");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "autocomplete", "off");
        if (placeholder != null)
        {
            builder.AddAttribute(6, "placeholder", placeholder);
        }
        // These value, onchange and `SetUpdatesAttributeName` calls are the expanded form of a
        // bind. Because the event is onchange, the setter runs when the field is committed, not on
        // every keystroke.
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(9, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 数字输入项（失焦时写回）
    /// </summary>
    private void RenderNumberField(RenderTreeBuilder builder, int region, string label, string min,
        int value, Action<int> setter)
    {
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-fi");
        builder.AddAttribute(2, Scope);
        builder.AddMarkupContent(3, "<label b-1bxwtaglh8>" + label + "</label>");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "number");
        builder.AddAttribute(6, "min", min);
        // Formatting and parsing use the invariant culture, so the number text does not depend on
        // the machine's locale.
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(9, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 性别下拉：1=男 0=女
    /// </summary>
    private void RenderGenderField(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-fi");
        builder.AddAttribute(2, Scope);
        builder.AddMarkupContent(3, "<label b-1bxwtaglh8>性别</label>");
        builder.OpenElement(4, "select");
        // `BuyerGender` is a bool; true is shown as option "1" (男) and false as "0" (女).
        builder.AddAttribute(5, "value", Form.BuyerGender ? "1" : "0");
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Any value other than "1", including null, sets the gender to false.
            Form.BuyerGender = e.Value?.ToString() == "1";
        }));
        builder.AddAttribute(7, Scope);
        builder.OpenElement(8, "option");
        builder.AddAttribute(9, "value", "1");
        builder.AddAttribute(10, Scope);
        builder.AddMarkupContent(11, "男");
        builder.CloseElement();
        builder.OpenElement(12, "option");
        builder.AddAttribute(13, "value", "0");
        builder.AddAttribute(14, Scope);
        builder.AddMarkupContent(15, "女");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 药味明细表
    /// </summary>
    private void RenderItemTable(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "tcm-item-table");
        builder.AddAttribute(2, Scope);
        builder.AddMarkupContent(3,
            "<thead b-1bxwtaglh8><tr b-1bxwtaglh8><th b-1bxwtaglh8>#</th><th b-1bxwtaglh8>药名</th>" +
            "<th b-1bxwtaglh8>规格</th><th b-1bxwtaglh8>单剂用量</th><th b-1bxwtaglh8>单位</th>" +
            "<th b-1bxwtaglh8>煎法</th><th b-1bxwtaglh8></th></tr></thead>");
        builder.OpenElement(4, "tbody");
        builder.AddAttribute(5, Scope);
        // Every row is rendered with the same region sequence, 6. This works because each row
        // opens its own region.
        for (int i = 0; i < Items.Count; i++)
        {
            RenderItemRow(builder, 6, i);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The `idx` captured here is used by the quantity, decoction and delete handlers. Each writes
    /// through `Items[idx]` when the event fires.
    /// </summary>
    private void RenderItemRow(RenderTreeBuilder builder, int region, int idx)
    {
        var item = Items[idx];

        builder.OpenRegion(region);
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, Scope);

        builder.OpenElement(2, "td");
        builder.AddAttribute(3, Scope);
        // The row number is 1-based for display; `SortIndex` is set from the 0-based position in
        // `BuildFormulaDto`.
        builder.AddContent(4, idx + 1);
        builder.CloseElement();

        builder.OpenElement(5, "td");
        builder.AddAttribute(6, Scope);
        builder.AddContent(7, item.GoodName);
        builder.CloseElement();

        builder.OpenElement(8, "td");
        builder.AddAttribute(9, Scope);
        builder.AddContent(10, item.Spec);
        builder.CloseElement();

        builder.OpenElement(11, "td");
        builder.AddAttribute(12, Scope);
        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "number");
        builder.AddAttribute(15, "min", "1");
        builder.AddAttribute(16, "class", "tcm-qty");
        // Per-dose quantity is edited as an int, with a browser minimum of 1.
        builder.AddAttribute(17, "value", BindConverter.FormatValue(item.PerDoseQuantity, CultureInfo.InvariantCulture));
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => Items[idx].PerDoseQuantity = v,
            item.PerDoseQuantity, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(19, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "td");
        builder.AddAttribute(21, Scope);
        builder.AddContent(22, item.Unit);
        builder.CloseElement();

        builder.OpenElement(23, "td");
        builder.AddAttribute(24, Scope);
        builder.OpenElement(25, "select");
        // Binding the select to `DecoctNote` preselects the stored method. The first option stands
        // for the ordinary method, and the rest come from `DecoctOptions`.
        builder.AddAttribute(26, "value", BindConverter.FormatValue(item.DecoctNote));
        builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Items[idx].DecoctNote = v,
            item.DecoctNote));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(28, Scope);
        builder.OpenElement(29, "option");
        // A name-only attribute gives this option an empty value, which is what selecting 普通
        // writes back.
        builder.AddAttribute(30, "value");
        builder.AddAttribute(31, Scope);
        builder.AddMarkupContent(32, "普通");
        builder.CloseElement();
        foreach (var option in DecoctOptions)
        {
            builder.OpenElement(33, "option");
            builder.AddAttribute(34, "value", option);
            builder.AddAttribute(35, Scope);
            builder.AddContent(36, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(37, "td");
        builder.AddAttribute(38, Scope);
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "class", "tcm-item-del");
        // Deleting goes through `RemoveItem`, which ignores an index that is out of range.
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(idx)));
        builder.AddAttribute(42, "title", "删除");
        builder.AddAttribute(43, Scope);
        builder.AddMarkupContent(44, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 选方复用 tab：搜索 + 结果列表 + 底部按钮
    /// </summary>
    private void RenderSelectTab(RenderTreeBuilder builder, int region)
    {
        // The body shows a search row and either a results table or an empty message; the footer
        // has only a close button.
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tcm-drawer-body");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tcm-search-row");
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "autocomplete", "off");
        // Enter starts the same search as the query button.
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
        builder.AddAttribute(9, "placeholder", "按方剂名 / 购药人 搜索（留空显示当前购药人/最近常用方）");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(SearchKeyword));
        builder.AddAttribute(11, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => SearchKeyword = v, SearchKeyword));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(12, Scope);
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "tcm-btn tcm-btn-primary");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoSearch));
        builder.AddAttribute(16, Scope);
        builder.AddMarkupContent(17, "查询");
        builder.CloseElement();
        builder.CloseElement();

        // The empty message tells apart "not searched yet" from "searched, nothing found" through
        // `Searched`.
        if (SearchResults.Count == 0)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tcm-empty");
            builder.AddAttribute(20, Scope);
            builder.AddContent(21, Searched ? "未找到方剂记录" : "输入关键字查询，或留空查当前购药人/最近常用方");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(22, "table");
            builder.AddAttribute(23, "class", "tcm-item-table tcm-select-table");
            builder.AddAttribute(24, Scope);
            builder.AddMarkupContent(25,
                "<thead b-1bxwtaglh8><tr b-1bxwtaglh8><th b-1bxwtaglh8>方剂名</th><th b-1bxwtaglh8>购药人</th>" +
                "<th b-1bxwtaglh8>味数</th><th b-1bxwtaglh8>剂数</th><th b-1bxwtaglh8>最近使用</th>" +
                "<th b-1bxwtaglh8>次数</th><th b-1bxwtaglh8></th></tr></thead>");
            builder.OpenElement(26, "tbody");
            builder.AddAttribute(27, Scope);
            foreach (var d in SearchResults)
            {
                RenderResultRow(builder, 28, d);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "tcm-drawer-foot");
        builder.AddAttribute(31, Scope);
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "class", "tcm-btn tcm-btn-ghost");
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(35, Scope);
        builder.AddMarkupContent(36, "关闭");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderResultRow(RenderTreeBuilder builder, int region, TcmFormulaDto d)
    {
        // The id is turned into a string once per row, so each row's load button passes its own
        // formula.
        string fid = d.Id.ToString();

        builder.OpenRegion(region);
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, Scope);

        builder.OpenElement(2, "td");
        builder.AddAttribute(3, "class", "tcm-fname");
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, d.FormulaName);
        builder.CloseElement();

        builder.OpenElement(6, "td");
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, d.BuyerName);
        builder.CloseElement();

        builder.OpenElement(9, "td");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, d.ItemCount);
        builder.AddMarkupContent(12, " 味");
        builder.CloseElement();

        builder.OpenElement(13, "td");
        builder.AddAttribute(14, Scope);
        builder.AddContent(15, d.DefaultDoseCount);
        builder.CloseElement();

        builder.OpenElement(16, "td");
        builder.AddAttribute(17, Scope);
        // Shows the date of last use, or a dash when the formula has never been used.
        builder.AddContent(18, d.LastUsedTime.HasValue ? d.LastUsedTime.Value.ToString("yyyy-MM-dd") : "—");
        builder.CloseElement();

        builder.OpenElement(19, "td");
        builder.AddAttribute(20, Scope);
        builder.AddContent(21, d.UsageCount);
        builder.CloseElement();

        builder.OpenElement(22, "td");
        builder.AddAttribute(23, Scope);
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "tcm-btn tcm-btn-small tcm-btn-primary");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLoadFormulaClick(fid)));
        builder.AddAttribute(27, Scope);
        builder.AddMarkupContent(28, "载入");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }
    #endregion

    /// <summary>
    /// 打开时由购物车预填录方单
    /// </summary>
    protected override void OnParametersSet()
    {
        // Reseeds only on the change from hidden to visible. For example, false→true seeds and
        // resets the tabs; true→true, from a parent re-render, keeps the edits in progress;
        // true→false only records the new value.
        if (Visible && !WasVisible)
        {
            SeedFromCart();
            ActiveTab = "record";
            AlertText = string.Empty;
            SearchResults = new List<TcmFormulaDto>();
            Searched = false;
            SearchKeyword = string.Empty;
            Saving = false;
        }
        WasVisible = Visible;
    }

    /// <summary>
    /// 购物车中医药项 → 录方单预填
    /// </summary>
    private void SeedFromCart()
    {
        // A `DefaultDose` of 0 or less becomes 1.
        DoseCount = DefaultDose < 1 ? 1 : DefaultDose;
        Form = new TcmFormulaDto
        {
            BuyerName = Member?.MemberName ?? string.Empty,
            BuyerPhone = Member?.Phone ?? string.Empty,
            BuyerIdNo = Member?.CertNo ?? string.Empty,
            MemberId = Member?.Id.ToString() ?? string.Empty,
            ReviewPharmacist = CurrentUser?.UserName ?? string.Empty,
            DispensePharmacist = CurrentUser?.UserName ?? string.Empty,
            DefaultDoseCount = DoseCount,
        };
        // A null cart list gives an empty table. Per-dose quantity takes `RatioBaseQuantity` when
        // it is positive, otherwise `Quantity` clamped to at least 1. For example, ratio 10 gives
        // 10; ratio 0 with quantity 15 gives 15; ratio 0 with quantity 0 gives 1.
        Items = (CartTcmItems ?? new List<SaleListDto>()).Select(d => new TcmFormulaItemDto
        {
            GoodCode = d.GoodCode,
            GoodName = d.GoodName,
            Spec = d.Spec,
            Unit = d.GoodsUnit,
            PerDoseQuantity = d.RatioBaseQuantity > 0 ? d.RatioBaseQuantity : (d.Quantity < 1 ? 1 : d.Quantity),
        }).ToList();
    }

    /// <summary>
    /// The bounds check turns a click carrying a stale index into a no-op instead of an exception.
    /// </summary>
    private void RemoveItem(int idx)
    {
        if (idx >= 0 && idx < Items.Count)
        {
            Items.RemoveAt(idx);
        }
    }

    /// <summary>
    /// 录方校验
    /// </summary>
    private bool ValidateRecord()
    {
        // Clears any earlier message first. A blank or whitespace name and an empty item list each
        // stop with an alert, while a dose count below 1 is quietly set to 1 rather than rejected.
        AlertText = string.Empty;
        if (string.IsNullOrWhiteSpace(Form.FormulaName))
        {
            AlertText = "请填写方剂名称";
            return false;
        }
        if (Items.Count == 0)
        {
            AlertText = "方剂至少需要一味药";
            return false;
        }
        if (DoseCount < 1)
        {
            DoseCount = 1;
        }
        return true;
    }

    /// <summary>
    /// 把 Items 写回 Form
    /// </summary>
    private TcmFormulaDto BuildFormulaDto()
    {
        // Changes `Form` and the item objects in place and returns that same `Form`. Sort indexes
        // follow the current row order; for example, after removing the middle one of three herbs,
        // the remaining two get 0 and 1.
        Form.DefaultDoseCount = DoseCount;
        Form.Items = Items.Select((it, i) =>
        {
            it.SortIndex = i;
            return it;
        }).ToList();
        return Form;
    }

    /// <summary>
    /// Saves without raising `OnApply`, so the drawer stays open. A returned id that parses as a
    /// Guid is stored on `Form`, so later saves carry it; otherwise the previous id is kept. Errors
    /// end up in the alert line, and `Saving` is always reset.
    /// </summary>
    private async Task OnSaveOnlyClick()
    {
        if (!ValidateRecord())
        {
            return;
        }
        Saving = true;
        try
        {
            var dto = BuildFormulaDto();
            var id = await Task.Run(() => FormulaBll.SaveFormula(dto));
            Form.Id = Guid.TryParse(id, out var g) ? g : Form.Id;
            AlertText = "方剂已保存";
        }
        catch (Exception ex)
        {
            AlertText = $"保存失败: {ex.Message}";
        }
        finally
        {
            Saving = false;
        }
    }

    /// <summary>
    /// Saves first, then, only if the returned id parses as a Guid, sets it on the formula and
    /// records a use with the current dose count. `OnApply` is raised even when the id does not
    /// parse. An exception from the save, the use mark or the parent's handler is reported and
    /// re-enables the buttons.
    /// </summary>
    private async Task OnRegisterAndSellClick()
    {
        if (!ValidateRecord())
        {
            return;
        }
        Saving = true;
        try
        {
            var dto = BuildFormulaDto();
            var id = await Task.Run(() => FormulaBll.SaveFormula(dto));
            if (Guid.TryParse(id, out var g))
            {
                dto.Id = g;
                await Task.Run(() => FormulaBll.MarkFormulaUsed(id, DoseCount));
            }
            await OnApply.InvokeAsync(new TcmFormulaApplyArgs
            {
                Items = dto.Items,
                DoseCount = DoseCount,
                RegisterRcp = true,
                Formula = dto,
                CloseAfter = true,
            });
        }
        catch (Exception ex)
        {
            AlertText = $"登记销售失败: {ex.Message}";
            Saving = false;
        }
    }

    /// <summary>
    /// 切到选方 tab 时自动查询
    /// </summary>
    private async Task OnSwitchToSelect()
    {
        // Searches automatically only the first time the tab is shown after opening, because
        // opening resets `Searched` to false.
        ActiveTab = "select";
        AlertText = string.Empty;
        if (!Searched)
        {
            await DoSearch();
        }
    }

    /// <summary>
    /// Only the Enter key triggers a search; other keys just update the keyword through the input
    /// binding.
    /// </summary>
    private async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await DoSearch();
        }
    }

    private async Task DoSearch()
    {
        // Set before the query, so a failed search also shows the not-found message next to the
        // error. The keyword is trimmed, and the member id is sent only when the keyword is blank.
        // For example, "  " sends an empty keyword plus the member's id, while "感冒" sends no
        // member id.
        Searched = true;
        try
        {
            var param = new GetTcmFormulaParam
            {
                Keyword = SearchKeyword?.Trim() ?? string.Empty,
                MemberId = string.IsNullOrWhiteSpace(SearchKeyword) ? (Member?.Id.ToString() ?? string.Empty) : string.Empty,
            };
            SearchResults = await Task.Run(() => FormulaBll.GetReuseList(param));
        }
        catch (Exception ex)
        {
            AlertText = $"查询失败: {ex.Message}";
            SearchResults = new List<TcmFormulaDto>();
        }
    }

    /// <summary>
    /// 载入所选方剂
    /// </summary>
    private async Task OnLoadFormulaClick(string formulaId)
    {
        try
        {
            // A null result leaves the form unchanged. Otherwise the loaded formula replaces
            // `Form` and `Items`, discarding unsaved edits; the dose count is clamped to at least
            // 1 and the record tab is shown again.
            var dto = await Task.Run(() => FormulaBll.GetFormulaDetail(formulaId));
            if (dto == null)
            {
                AlertText = "方剂不存在";
                return;
            }
            // 载入为 Form
            Form = dto;
            Items = dto.Items ?? new List<TcmFormulaItemDto>();
            DoseCount = dto.DefaultDoseCount < 1 ? 1 : dto.DefaultDoseCount;
            ActiveTab = "record";
            AlertText = $"已载入方剂「{dto.FormulaName}」，可修改后登记销售";

            // Loading only fills the cart: `RegisterRcp` and `CloseAfter` are false, and the args
            // carry the same list instance the drawer goes on editing.
            await OnApply.InvokeAsync(new TcmFormulaApplyArgs
            {
                Items = Items,
                DoseCount = DoseCount,
                RegisterRcp = false,
                Formula = dto,
                CloseAfter = false,
            });
        }
        catch (Exception ex)
        {
            AlertText = $"载入失败: {ex.Message}";
        }
    }

    /// <summary>
    /// Only forwards to the parent; the drawer's state stays as it is until the next opening
    /// reseeds it.
    /// </summary>
    private async Task OnCloseClick()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// 方剂应用回调参数
    /// </summary>
    public class TcmFormulaApplyArgs
    {
        public List<TcmFormulaItemDto> Items { get; set; } = new List<TcmFormulaItemDto>();
        public int DoseCount { get; set; } = 1;
        /// <summary>
        /// True when the formula was saved for a registered sale; false when it was only loaded.
        /// </summary>
        public bool RegisterRcp { get; set; }
        public TcmFormulaDto Formula { get; set; }
        /// <summary>
        /// Defaults to true; the load path sets it to false so the drawer stays open for edits.
        /// </summary>
        public bool CloseAfter { get; set; } = true;
    }
}
