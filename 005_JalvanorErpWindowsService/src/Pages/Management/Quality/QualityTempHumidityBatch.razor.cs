/*
 * Renders a Blazor page for copying one storage area's daily temperature and humidity readings,
 * over a date range, into the system in a single batch. OnInitializedAsync picks a default range
 * and calls GenerateRowsAsync, which builds one BatchRow per day and locks any day the DAL already
 * reports as recorded. Every cell edit goes through SetVal, which marks its row Touched. Only
 * touched, unlocked rows are counted, coloured against the area's range and saved. OnSaveClick
 * validates the rows, asks for confirmation where needed, queries the recorded dates again,
 * inserts the remaining rows and returns to the list page.
 */
using System.Collections.Generic;
using System.Globalization;
using Jalvanor.Erp.Windows.Service.Services;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AntDesign;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 温湿度批量抄录 — 把纸质 GSP 记录本上"一天一行"的温湿度一次性录入
///
/// 表格第一列是日期, 日期范围内的每一天一行,
/// 保存后一次性写入库里。
/// </summary>
[Route("/management/quality/temp-humidity/batch")]
public class QualityTempHumidityBatch : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    /// <summary>
    /// The page makes three DAL calls: the last recorded date, the set of recorded dates in a
    /// range, and the batch insert. Each call is wrapped in Task.Run and awaited, and all of them
    /// are keyed by the storage area string.
    /// </summary>
    [Inject] private Jalvanor.Erp.Dals.QualityViewDal QualityViewDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// These are the options of the area select. The temperature range is never stored per entry.
    /// TempRange and TempRangeOf derive it from whether the text contains 冷藏 or 阴凉, so 冷藏柜 gets 2~8
    /// and 阴凉柜 gets 2~20. Any other entry, including the 常温库 label, falls back to 2~30.
    /// </summary>
    private static readonly string[] StorageAreas = new[]
    {
        "营业场所", "常温库 (0~30℃)", "阴凉库 (≤20℃)", "冷藏库 (2~8℃)",
        "阴凉柜", "冷藏柜"
    };

    // 可按环境状况判定超标的数值数据列 (措施文本列不参与)
    private static readonly string[] NumericCols = new[]
    {
        "mt", "mh", "mat", "mah",   // 上午 检查/实施后 温湿度
        "at", "ah", "aat", "aah"    // 下午 检查/实施后 温湿度
    };

    /// <summary>
    /// This stylesheet is emitted as markup at the start of every render. The thb-* classes are the
    /// ones the render code and CellTdClass assign. The second header row sticks at top:34px
    /// because the first header row is 34px high; if one height changes without the other, the two
    /// sticky rows overlap or leave a gap.
    /// </summary>
    private const string PageStyle = @"<style>
    /* ===== 参数条 ===== */
    .thb-params {
        display: flex;
        flex-wrap: wrap;
        align-items: flex-end;
        gap: 14px 20px;
        padding: 16px 20px;
    }
    .thb-param { display: flex; flex-direction: column; gap: 6px; }
    .thb-param > label { font-size: 13px; font-weight: 500; color: #595959; white-space: nowrap; }
    .thb-param > label .required { color: #ef4444; margin-right: 2px; }
    .thb-time-pair { display: flex; align-items: center; gap: 6px; }
    .thb-time-tag {
        font-size: 12px; color: #8c8c8c; background: var(--bg-well);
        border-radius: 4px; padding: 2px 6px; white-space: nowrap;
    }
    .thb-time {
        height: 32px; border: 1px solid var(--border-input); border-radius: 6px;
        padding: 0 8px; font-size: 13px; color: #262626; background: #fff; width: 96px;
    }
    .thb-time:focus { outline: none; border-color: #1890ff; box-shadow: 0 0 0 2px rgba(24,144,255,.15); }

    /* ===== 录入表格 ===== */
    .thb-wrap { overflow-x: auto; margin: 0 20px; border: 1px solid var(--border-card); border-radius: 8px; }
    .thb-table { width: 100%; border-collapse: separate; border-spacing: 0; table-layout: fixed; font-size: 13px; background: #fff; }
    .thb-table th {
        position: sticky; z-index: 6;
        background: var(--bg-well); color: #434343; font-weight: 500;
        border-bottom: 1px solid var(--border-card);
        padding: 0 6px; height: 34px; text-align: center; white-space: nowrap;
    }
    .thb-table thead tr:first-child th { top: 0; font-size: 13px; }
    .thb-table thead tr:last-child th { top: 34px; font-size: 12.5px; border-bottom-width: 2px; }
    .thb-th-date { z-index: 8 !important; }
    .thb-group-dot { display: inline-block; width: 8px; height: 8px; border-radius: 50%; margin-right: 6px; vertical-align: 1px; }
    .thb-table th.thb-th-group { border-left: 1px solid var(--border-card); }
    .thb-table td.thb-td-group { border-left: 1px solid var(--border-light); }

    .thb-table td { border-bottom: 1px solid var(--border-light); padding: 0; height: 38px; background: #fff; }
    .thb-table tbody tr:last-child td { border-bottom: none; }
    .thb-table tbody tr:hover td { background: #fafcff; }
    .thb-table tbody tr:focus-within td { background: #f0f7ff; }

    .thb-td-date {
        position: sticky; left: 0; z-index: 4;
        padding: 0 12px; white-space: nowrap;
        color: #262626; font-weight: 500;
        border-right: 1px solid var(--border-light);
    }
    .thb-table tbody tr:hover .thb-td-date { background: #fafcff; }
    .thb-table tbody tr:focus-within .thb-td-date { background: #f0f7ff; }
    .thb-week { font-size: 12px; color: #8c8c8c; font-weight: 400; margin-left: 6px; }
    .thb-week.weekend { color: #d97706; }

    .thb-cell {
        width: 100%; height: 38px; border: none; background: transparent;
        text-align: center; font-size: 13px; color: #262626; padding: 0 6px;
        font-variant-numeric: tabular-nums;
    }
    .thb-cell:focus { outline: 2px solid #1890ff; outline-offset: -2px; background: #fff; border-radius: 2px; }
    .thb-cell::placeholder { color: #d9d9d9; }
    .thb-cell-text { text-align: left; padding: 0 10px; }
    td.thb-danger { background: #fff1f0 !important; }
    td.thb-danger .thb-cell { color: #cf1322; font-weight: 500; }
    td.thb-out .thb-cell { color: #cf1322; }
    td.thb-okv .thb-cell { color: #389e0d; font-weight: 500; }

    .thb-row-locked td { background: var(--bg-well) !important; }
    .thb-locked-info { padding: 0 12px; font-size: 12.5px; color: #8c8c8c; }
    .thb-locked-info svg { vertical-align: -2px; margin-right: 4px; }

    .thb-fill-btn {
        display: inline-flex; align-items: center; justify-content: center;
        width: 18px; height: 18px; margin-left: 4px; vertical-align: -4px;
        border: none; border-radius: 4px; background: transparent; color: #bfbfbf; cursor: pointer; padding: 0;
    }
    .thb-fill-btn:hover { background: #e6f4ff; color: #1890ff; }

    /* 行状态 */
    .thb-status { display: inline-flex; align-items: center; gap: 5px; font-size: 12px; justify-content: center; width: 100%; }
    .thb-status-dot { width: 7px; height: 7px; border-radius: 50%; flex-shrink: 0; }
    .thb-status.blank { color: #bfbfbf; }
    .thb-status.blank .thb-status-dot { background: #d9d9d9; }
    .thb-status.ok { color: #389e0d; }
    .thb-status.ok .thb-status-dot { background: #52c41a; }
    .thb-status.over { color: #cf1322; }
    .thb-status.over .thb-status-dot { background: #f5222d; }
    .thb-status.locked { color: #8c8c8c; }

    /* ===== 底部汇总条 ===== */
    .thb-footer {
        position: sticky; bottom: 0; z-index: 9;
        display: flex; align-items: center; gap: 20px;
        margin: 12px 0 0; padding: 12px 20px;
        background: #fff; border-top: 1px solid var(--border-card);
        border-radius: 0 0 8px 8px;
        box-shadow: 0 -4px 12px rgba(0,0,0,.04);
    }
    .thb-footer-stat { font-size: 13px; color: #595959; }
    .thb-footer-stat b { font-size: 16px; font-weight: 600; color: #1890ff; margin: 0 2px; }
    .thb-footer-stat.over b { color: #cf1322; }
    .thb-footer-hint { font-size: 12px; color: #bfbfbf; }

    /* 空态 */
    .thb-empty {
        display: flex; flex-direction: column; align-items: center; justify-content: center;
        gap: 10px; padding: 56px 20px; color: #8c8c8c; font-size: 14px;
    }
    .thb-empty svg { color: #d9d9d9; }

    .thb-legend { display: flex; align-items: center; gap: 14px; font-size: 12.5px; color: #8c8c8c; }
    .thb-legend-chip { display: inline-block; width: 12px; height: 12px; border-radius: 3px; vertical-align: -1px; margin-right: 4px; }
</style>
";

    // 日期范围与记录人
    private DateTime? vStartDate;
    /// <summary>
    /// The end date holds today's last second (today + 1 day − 1 s) after defaulting or clamping.
    /// GenerateRowsAsync only reads its .Date, so the time part never changes which days are
    /// generated.
    /// </summary>
    private DateTime? vEndDate;
    /// <summary>
    /// The recorder id and name are two-way bound to UserPickerInput. At save only the name is
    /// required, and a null id is written as an empty string.
    /// </summary>
    private string? vRecorderId;
    private string? vRecorderName;

    // 按储存区域切换的基础参数
    private string vStorageArea = "营业场所";

    // 统一应用到每条记录的检查时间
    private TimeOnly vMorningTime = new(9, 0);
    /// <summary>
    /// The two check times apply to every saved row as Date + time. They also appear in the group
    /// headers. Changing them never regenerates rows; they are read only when rendering and in
    /// OnSaveClick.
    /// </summary>
    private TimeOnly vAfternoonTime = new(15, 0);

    // 当前录入表格
    private List<BatchRow> Rows = new();
    // 生成录入行时所用的区域 (保存时以此为准)
    private string GenArea = "营业场所";
    /// <summary>
    /// Saving makes a second save click return early, and it drives the Loading state of both save
    /// buttons. It is set only after validation and the confirm dialogs have passed.
    /// </summary>
    private bool Saving;
    /// <summary>
    /// Generating drives the Loading spinner on the regenerate button. It is reset in a finally
    /// block, so a failed generation does not leave the button spinning.
    /// </summary>
    private bool Generating;
    /// <summary>
    /// This is the inclusive day limit for one generation. A range whose end minus start, plus one,
    /// exceeds 92 days is cut so that it starts at end − 91 days.
    /// </summary>
    private const int MaxDays = 92;

    // 日期范围 (上次生成时的值, 用于用户弹窗确认取消后回退)
    private DateTime? GenStart;
    /// <summary>
    /// GenStart and GenEnd are copied from the picker values only after a successful
    /// GenerateRowsAsync. OnRangeChanged restores them when the user cancels, which puts the picker
    /// back on the range the rows were built from.
    /// </summary>
    private DateTime? GenEnd;

    // 表格包裹层, 用于滚动时同步冻结表头
    private ElementReference TableWrapRef;
    /// <summary>
    /// Module is set only when the import finished before disposal. DisposeAsync uses it to call
    /// detach and then release the module.
    /// </summary>
    private IJSObjectReference? Module;
    /// <summary>
    /// Disposed is set first thing in DisposeAsync. A JS import that completes later checks this
    /// flag and releases its own module reference.
    /// </summary>
    private bool Disposed;

    /// <summary>
    /// Each check group has 3 columns (temperature, humidity, measure), or 5 when the after-measure
    /// columns are shown. The afternoon header reuses this value because both groups have the same
    /// shape, and locked rows span twice this value.
    /// </summary>
    private int MorningColspan => vShowAfterCols ? 5 : 3;
    /// <summary>
    /// This switch only hides or shows the after-measure columns. Values already typed into those
    /// columns stay in the row, still count in IsRowOver and HasOverInGroup, and are still saved
    /// while hidden.
    /// </summary>
    private bool vShowAfterCols;

    /// <summary>可保存的行数: 未填写过的行跳过</summary>
    private int SavableCount => Rows.Count(r => !r.Exists && r.Touched);

    /// <summary>本次保存中会被跳过的行数 (当天已有记录)</summary>
    private int ExistingCount => Rows.Count(r => r.Exists);

    /// <summary>已填写且含超标数值的行数</summary>
    private int OverRowCount => Rows.Count(r => !r.Exists && r.Touched && IsRowOver(r));

    /// <summary>用户是否已经在表格里动手填过</summary>
    private bool HasUserInput => Rows.Any(r => !r.Exists && r.Touched);

    /// <summary>
    /// The render tree is built by hand. Each call site has a fixed sequence number, so Blazor's
    /// diff can match frames between renders, and frames inside loops reuse the same numbers on
    /// every iteration. EditPageLayout receives TitleContent (back button, title, save button) and
    /// ChildContent (parameter card, entry table card, footer).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence 0 re-adds the full stylesheet on each render. Because the markup text never
        // changes, the diff treats it as unchanged.
        __builder.AddMarkupContent(0, PageStyle);
        __builder.OpenComponent<EditPageLayout>(1);
        __builder.AddAttribute(2, "MaxWidth", "1240px");
        __builder.AddAttribute(3, "TitleContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "style", "display:flex; align-items:center; gap:12px;");
            __builder2.OpenComponent<AntDesign.Button>(6);
            // The back button navigates straight to the list page. Unlike the range, area and
            // regenerate controls, it asks for no confirmation when HasUserInput is true.
            __builder2.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            __builder2.AddAttribute(8, "Type", "text");
            __builder2.AddAttribute(9, "Size", "large");
            __builder2.AddAttribute(10, "ChildContent", (RenderFragment)(__builder3 =>
                __builder3.AddMarkupContent(11, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>")));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(12, "<div><h2 style=\"margin:0; font-size:20px; font-weight:600; color:#1a1a2e;\">批量抄录温湿度记录</h2>\n                <div style=\"font-size:13px; color:#999; margin-top:2px;\">按日期范围一天一行, 把纸质记录本上的温湿度一次性抄进系统</div></div>");
            __builder2.CloseElement();
            __builder2.OpenComponent<AntDesign.Space>(13);
            __builder2.AddAttribute(14, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<AntDesign.SpaceItem>(15);
                __builder3.AddAttribute(16, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    // The header save button is wrapped in PermView with Action "Add", the same
                    // wrapper the footer save button uses.
                    __builder4.OpenComponent<PermView>(17);
                    __builder4.AddAttribute(18, "Action", "Add");
                    __builder4.AddAttribute(19, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        __builder5.OpenComponent<AntDesign.Button>(20);
                        __builder5.AddAttribute(21, "Type", "primary");
                        __builder5.AddAttribute(22, "Loading", Saving);
                        __builder5.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                        // SavableCount counts unlocked rows that are Touched. A freshly generated
                        // table therefore keeps this button disabled until some cell's change
                        // event or a fill-down marks a row.
                        __builder5.AddAttribute(24, "Disabled", SavableCount == 0);
                        __builder5.AddAttribute(25, "ChildContent", (RenderFragment)(__builder6 =>
                            __builder6.AddContent(26, "批量保存")));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.AddAttribute(27, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // ---- 抄录参数 ----
            __builder2.OpenElement(28, "div");
            __builder2.AddAttribute(29, "class", "edit-card");
            __builder2.OpenElement(30, "div");
            __builder2.AddAttribute(31, "class", "edit-card-header");
            __builder2.AddMarkupContent(32, "<div class=\"edit-card-header-icon\"></div>");
            __builder2.AddMarkupContent(33, "<h4 class=\"edit-card-header-title\">抄录参数</h4>");
            __builder2.AddMarkupContent(34, "<div class=\"edit-card-header-hint\">更改日期范围或储存区域会重新生成下方录入行</div>");
            __builder2.OpenComponent<AntDesign.Button>(35);
            __builder2.AddAttribute(36, "Icon", "sync");
            // Regenerating rebuilds the table from the current picker and area values. It first
            // asks for confirmation through OnRegenerateClick whenever typed data would be lost.
            __builder2.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRegenerateClick));
            __builder2.AddAttribute(38, "Loading", Generating);
            __builder2.AddAttribute(39, "ChildContent", (RenderFragment)(__builder3 =>
                __builder3.AddContent(40, "重新生成")));
            __builder2.CloseComponent();
            __builder2.CloseElement();

            __builder2.OpenElement(41, "div");
            __builder2.AddAttribute(42, "class", "thb-params");

            __builder2.OpenElement(43, "div");
            __builder2.AddAttribute(44, "class", "thb-param");
            __builder2.AddMarkupContent(45, "<label><span class=\"required\">*</span>抄录日期范围</label>");
            __builder2.OpenComponent<DateRangePicker>(46);
            // StartValueChanged and EndValueChanged write straight into vStartDate and vEndDate.
            // OnChanged then decides whether to regenerate. If the user cancels, OnRangeChanged
            // overwrites both fields from GenStart and GenEnd.
            __builder2.AddAttribute(47, "OnChanged", EventCallback.Factory.Create(this, OnRangeChanged));
            __builder2.AddAttribute(48, "Style", "width:270px;");
            __builder2.AddAttribute(49, "StartValue", vStartDate);
            __builder2.AddAttribute(50, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
            __builder2.AddAttribute(51, "EndValue", vEndDate);
            __builder2.AddAttribute(52, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
            __builder2.CloseComponent();
            __builder2.CloseElement();

            __builder2.OpenElement(53, "div");
            __builder2.AddAttribute(54, "class", "thb-param");
            __builder2.AddMarkupContent(55, "<label><span class=\"required\">*</span>储存区域</label>");
            __builder2.OpenComponent<AntDesign.Select<string, string>>(56);
            __builder2.AddAttribute(57, "Value", vStorageArea);
            // The area is not bound directly. ValueChanged goes through OnAreaChanged so the
            // switch can be confirmed or rolled back. Until that handler returns, vStorageArea
            // already holds the new value.
            __builder2.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<string>(this, OnAreaChanged));
            __builder2.AddAttribute(59, "Style", "width:180px;");
            __builder2.AddAttribute(60, "SelectOptions", (RenderFragment)(__builder3 =>
            {
                foreach (var g in StorageAreas)
                {
                    __builder3.OpenComponent<AntDesign.SelectOption<string, string>>(61);
                    __builder3.AddAttribute(62, "Value", g);
                    __builder3.AddAttribute(63, "Label", g);
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();

            __builder2.OpenElement(64, "div");
            __builder2.AddAttribute(65, "class", "thb-param");
            __builder2.AddAttribute(66, "style", "min-width:220px;");
            __builder2.AddMarkupContent(67, "<label><span class=\"required\">*</span>记录人</label>");
            // UserPickerInput supplies both id and name. OnInitializedAsync pre-fills them from
            // the current user, and the user can replace them when recording on someone else's
            // behalf.
            __builder2.OpenComponent<UserPickerInput>(68);
            __builder2.AddAttribute(69, "IdValue", vRecorderId);
            __builder2.AddAttribute(70, "IdValueChanged", EventCallback.Factory.Create<string>(this, v => vRecorderId = v));
            __builder2.AddAttribute(71, "NameValue", vRecorderName);
            __builder2.AddAttribute(72, "NameValueChanged", EventCallback.Factory.Create<string>(this, v => vRecorderName = v));
            __builder2.AddAttribute(73, "Placeholder", "请选择记录人");
            __builder2.CloseComponent();
            __builder2.CloseElement();

            __builder2.OpenElement(74, "div");
            __builder2.AddAttribute(75, "class", "thb-param");
            __builder2.AddMarkupContent(76, "<label>检查时间 (统一应用到每天)</label>");
            __builder2.OpenElement(77, "div");
            __builder2.AddAttribute(78, "class", "thb-time-pair");
            __builder2.AddMarkupContent(79, "<span class=\"thb-time-tag\">上午</span>");
            __builder2.OpenElement(80, "input");
            __builder2.AddAttribute(81, "type", "time");
            __builder2.AddAttribute(82, "class", "thb-time");
            // The time inputs are formatted and parsed as HH:mm:ss in the invariant culture. The
            // binder writes the parsed TimeOnly back into vMorningTime or vAfternoonTime when the
            // input's change event fires.
            __builder2.AddAttribute(83, "value", BindConverter.FormatValue(vMorningTime, "HH:mm:ss", CultureInfo.InvariantCulture));
            __builder2.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, v => vMorningTime = v, vMorningTime, "HH:mm:ss", CultureInfo.InvariantCulture));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(85, "<span class=\"thb-time-tag\" style=\"margin-left:8px;\">下午</span>");
            __builder2.OpenElement(86, "input");
            __builder2.AddAttribute(87, "type", "time");
            __builder2.AddAttribute(88, "class", "thb-time");
            __builder2.AddAttribute(89, "value", BindConverter.FormatValue(vAfternoonTime, "HH:mm:ss", CultureInfo.InvariantCulture));
            __builder2.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, v => vAfternoonTime = v, vAfternoonTime, "HH:mm:ss", CultureInfo.InvariantCulture));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();

            // ---- 逐日录入 ----
            __builder2.OpenElement(91, "div");
            __builder2.AddAttribute(92, "class", "edit-card");
            __builder2.AddAttribute(93, "style", "margin-bottom:0;");
            __builder2.OpenElement(94, "div");
            __builder2.AddAttribute(95, "class", "edit-card-header");
            __builder2.AddMarkupContent(96, "<div class=\"edit-card-header-icon\" style=\"background: linear-gradient(135deg, #f59e0b, #d97706);\"></div>");
            __builder2.AddMarkupContent(97, "<h4 class=\"edit-card-header-title\">逐日录入</h4>");
            __builder2.OpenElement(98, "div");
            __builder2.AddAttribute(99, "style", "display:flex; align-items:center; gap:8px; margin-left:12px;");
            __builder2.OpenComponent<AntDesign.Switch>(100);
            __builder2.AddAttribute(101, "Size", "small");
            __builder2.AddAttribute(102, "Checked", vShowAfterCols);
            __builder2.AddAttribute(103, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => vShowAfterCols = v));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(104, "<span style=\"font-size:12.5px; color:#595959;\">显示\"实施后温湿度\"列</span>");
            __builder2.CloseElement();
            __builder2.OpenElement(105, "div");
            __builder2.AddAttribute(106, "class", "thb-legend");
            __builder2.AddAttribute(107, "style", "margin-left:auto;");
            __builder2.OpenElement(108, "span");
            __builder2.AddMarkupContent(109, "<span class=\"thb-legend-chip\" style=\"background:#fff1f0; border:1px solid #ffa39e;\"></span>超出 GSP 标准 (");
            __builder2.AddContent(110, GspRangeText);
            __builder2.AddContent(111, ")");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.OpenElement(112, "div");
            __builder2.AddAttribute(113, "style", "padding-top:12px;");
            __builder2.OpenElement(114, "div");
            __builder2.AddAttribute(115, "class", "thb-wrap");
            // The wrapper div is always rendered, even when there are no rows. TableWrapRef
            // therefore refers to a real element on first render, when OnAfterRenderAsync passes
            // it to the module's attach call.
            __builder2.AddElementReferenceCapture(116, r => TableWrapRef = r);
            // The empty state shows when the last generation found start later than end, or before
            // any generation has succeeded. A generation that throws keeps the previous Rows.
            if (Rows.Count == 0)
            {
                __builder2.AddMarkupContent(117, "<div class=\"thb-empty\"><svg width=\"44\" height=\"44\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\"><rect x=\"3\" y=\"4\" width=\"18\" height=\"18\" rx=\"2\"></rect><path d=\"M16 2v4M8 2v4M3 10h18\"></path></svg>\n                            <span>所选日期范围内没有可抄录的日期, 请调整上方参数</span></div>");
            }
            else
            {
                __builder2.OpenElement(118, "table");
                __builder2.AddAttribute(119, "class", "thb-table");
                // A minimum width of 1240px with the after-measure columns or 880px without them
                // makes the table scroll horizontally inside thb-wrap instead of squeezing its
                // cells.
                __builder2.AddAttribute(120, "style", "min-width:" + (vShowAfterCols ? "1240px" : "880px") + ";");

                __builder2.OpenElement(121, "colgroup");
                // The col order must match the body cells: date 128px, morning temperature and
                // humidity 92px, morning measure auto width, optional after columns, the same for
                // the afternoon, then status 82px. That gives 8 columns, or 12 with the after
                // columns.
                __builder2.AddMarkupContent(122, "<col style=\"width:128px;\"><col style=\"width:92px;\"><col style=\"width:92px;\"><col>");
                if (vShowAfterCols)
                {
                    __builder2.AddMarkupContent(123, "<col style=\"width:92px;\"><col style=\"width:92px;\">");
                }
                __builder2.AddMarkupContent(124, "<col style=\"width:92px;\"><col style=\"width:92px;\"><col>");
                if (vShowAfterCols)
                {
                    __builder2.AddMarkupContent(125, "<col style=\"width:92px;\"><col style=\"width:92px;\">");
                }
                __builder2.AddMarkupContent(126, "<col style=\"width:82px;\">");
                __builder2.CloseElement();

                __builder2.OpenElement(127, "thead");
                __builder2.OpenElement(128, "tr");
                // The date header and the status header span both header rows, so the second row
                // holds only the per-column headers with their fill-down buttons.
                __builder2.AddMarkupContent(129, "<th rowspan=\"2\" class=\"thb-th-date\">记录日期</th>");
                __builder2.OpenElement(130, "th");
                __builder2.AddAttribute(131, "colspan", MorningColspan);
                __builder2.AddMarkupContent(132, "<span class=\"thb-group-dot\" style=\"background:#f59e0b;\"></span>上午检查 (");
                __builder2.AddContent(133, vMorningTime.ToString("HH:mm"));
                __builder2.AddContent(134, ")");
                __builder2.CloseElement();
                __builder2.OpenElement(135, "th");
                // The afternoon header uses MorningColspan as well, because the afternoon group
                // has exactly the morning group's columns.
                __builder2.AddAttribute(136, "colspan", MorningColspan);
                __builder2.AddAttribute(137, "class", "thb-th-group");
                __builder2.AddMarkupContent(138, "<span class=\"thb-group-dot\" style=\"background:#6366f1;\"></span>下午检查 (");
                __builder2.AddContent(139, vAfternoonTime.ToString("HH:mm"));
                __builder2.AddContent(140, ")");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(141, "<th rowspan=\"2\" class=\"thb-th-group\">状态</th>");
                __builder2.CloseElement();
                __builder2.OpenElement(142, "tr");
                // Each Th receives the same column key as the matching Cell. Its fill-down button
                // therefore works on that key through GetVal and SetVal, including the text
                // measure columns mm and am.
                __builder2.AddContent(143, Th("温度℃", "mt"));
                __builder2.AddContent(144, Th("湿度%", "mh"));
                __builder2.AddContent(145, Th("异常处置措施", "mm"));
                if (vShowAfterCols)
                {
                    __builder2.AddContent(146, Th("实施后温", "mat"));
                    __builder2.AddContent(147, Th("实施后湿", "mah"));
                }
                __builder2.AddContent(148, Th("温度℃", "at"));
                __builder2.AddContent(149, Th("湿度%", "ah"));
                __builder2.AddContent(150, Th("异常处置措施", "am"));
                if (vShowAfterCols)
                {
                    __builder2.AddContent(151, Th("实施后温", "aat"));
                    __builder2.AddContent(152, Th("实施后湿", "aah"));
                }
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(153, "tbody");
                for (var i = 0; i < Rows.Count; i++)
                {
                    // row refers to the shared BatchRow object. Cell's change handler mutates it
                    // in place, so no lookup by index is needed on edit.
                    var row = Rows[i];
                    // idx is the row's position in Rows. Cell renders it as the data-r attribute,
                    // next to data-c for the column key.
                    var idx = i;
                    // A date that already has a record gets no inputs: one locked info cell plus
                    // the 已录 status. So nothing in that row can set Touched or be saved.
                    if (row.Exists)
                    {
                        __builder2.OpenElement(154, "tr");
                        __builder2.AddAttribute(155, "class", "thb-row-locked");
                        __builder2.OpenElement(156, "td");
                        __builder2.AddAttribute(157, "class", "thb-td-date");
                        __builder2.AddContent(158, row.Date.ToString("MM-dd"));
                        __builder2.OpenElement(159, "span");
                        __builder2.AddAttribute(160, "class", "thb-week " + (IsWeekend(row.Date) ? "weekend" : ""));
                        __builder2.AddContent(161, WeekText(row.Date));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.OpenElement(162, "td");
                        // With 3 columns per group this spans 6 columns, or 10 with 5 per group.
                        // Together with the date and status cells it fills the same 8 or 12
                        // columns as an editable row.
                        __builder2.AddAttribute(163, "colspan", MorningColspan * 2);
                        __builder2.AddAttribute(164, "class", "thb-locked-info");
                        __builder2.AddMarkupContent(165, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\"></rect><path d=\"M7 11V7a5 5 0 0110 0v4\"></path></svg>\n                                                当天已有记录, 自动跳过 — 如需修改请回列表页编辑");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(166, "<td class=\"thb-td-group\"><span class=\"thb-status locked\">已录</span></td>");
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(167, "tr");
                        __builder2.OpenElement(168, "td");
                        __builder2.AddAttribute(169, "class", "thb-td-date");
                        __builder2.AddContent(170, row.Date.ToString("MM-dd"));
                        __builder2.OpenElement(171, "span");
                        __builder2.AddAttribute(172, "class", "thb-week " + (IsWeekend(row.Date) ? "weekend" : ""));
                        __builder2.AddContent(173, WeekText(row.Date));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        // The last two arguments are whether the cell is numeric (decimal
                        // keyboard, length limit, range colouring) and whether it starts a column
                        // group (left border). Only the afternoon temperature cell starts a group.
                        __builder2.AddContent(174, Cell(row, idx, "mt", true, false));
                        __builder2.AddContent(175, Cell(row, idx, "mh", true, false));
                        __builder2.AddContent(176, Cell(row, idx, "mm", false, false));
                        if (vShowAfterCols)
                        {
                            __builder2.AddContent(177, Cell(row, idx, "mat", true, false));
                            __builder2.AddContent(178, Cell(row, idx, "mah", true, false));
                        }
                        // groupStart is true only here. This matches ThClass, which gives only the
                        // "at" header the group border, so the afternoon block is outlined in both
                        // the header and the body.
                        __builder2.AddContent(179, Cell(row, idx, "at", true, true));
                        __builder2.AddContent(180, Cell(row, idx, "ah", true, false));
                        __builder2.AddContent(181, Cell(row, idx, "am", false, false));
                        if (vShowAfterCols)
                        {
                            __builder2.AddContent(182, Cell(row, idx, "aat", true, false));
                            __builder2.AddContent(183, Cell(row, idx, "aah", true, false));
                        }
                        __builder2.OpenElement(184, "td");
                        __builder2.AddAttribute(185, "class", "thb-td-group");
                        __builder2.AddAttribute(186, "style", "text-align:center;");
                        // StatusTag shows 未填 until the row is Touched. After that it shows 超标 if
                        // any numeric cell in the row fails IsCellOver, otherwise 已填.
                        __builder2.AddContent(187, StatusTag(row));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();

            // ---- 底部汇总条 ----
            __builder2.OpenElement(188, "div");
            __builder2.AddAttribute(189, "class", "thb-footer");
            __builder2.OpenElement(190, "span");
            __builder2.AddAttribute(191, "class", "thb-footer-stat");
            __builder2.AddContent(192, "待保存 ");
            __builder2.OpenElement(193, "b");
            // The footer counts are recomputed from Rows on every render, so each cell change or
            // fill-down updates them straight away.
            __builder2.AddContent(194, SavableCount);
            __builder2.CloseElement();
            __builder2.AddContent(195, " 条");
            __builder2.CloseElement();
            // The locked-day count appears only when the range contains recorded days. Those days
            // are never part of SavableCount.
            if (ExistingCount > 0)
            {
                __builder2.OpenElement(196, "span");
                __builder2.AddAttribute(197, "class", "thb-footer-stat");
                __builder2.AddAttribute(198, "style", "color:#8c8c8c;");
                __builder2.AddContent(199, "已有记录 ");
                __builder2.AddContent(200, ExistingCount);
                __builder2.AddContent(201, " 天 (自动跳过)");
                __builder2.CloseElement();
            }
            // OverRowCount counts touched, unlocked rows with at least one failing numeric cell,
            // using the live area's range. Unparsable text counts as failing.
            if (OverRowCount > 0)
            {
                __builder2.OpenElement(202, "span");
                __builder2.AddAttribute(203, "class", "thb-footer-stat over");
                __builder2.AddContent(204, "超标 ");
                __builder2.OpenElement(205, "b");
                __builder2.AddContent(206, OverRowCount);
                __builder2.CloseElement();
                __builder2.AddContent(207, " 天");
                __builder2.CloseElement();
            }
            __builder2.AddMarkupContent(208, "<span class=\"thb-footer-hint\">绿色 = 正常, 红色 = 超出范围; 只保存填写过的天, 环境状况按数值自动判定</span>");
            __builder2.OpenElement(209, "div");
            __builder2.AddAttribute(210, "style", "margin-left:auto;");
            __builder2.OpenComponent<PermView>(211);
            __builder2.AddAttribute(212, "Action", "Add");
            __builder2.AddAttribute(213, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<AntDesign.Button>(214);
                __builder3.AddAttribute(215, "Type", "primary");
                __builder3.AddAttribute(216, "Loading", Saving);
                __builder3.AddAttribute(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                // The footer button shares Saving, SavableCount and OnSaveClick with the header
                // button. Either one starts the same save, and the Saving check stops a concurrent
                // second run.
                __builder3.AddAttribute(218, "Disabled", SavableCount == 0);
                __builder3.AddAttribute(219, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.AddContent(220, "批量保存");
                    // For example, with 4 touched unlocked rows the label reads 批量保存 (4 条). With
                    // none it is just 批量保存, and the button is disabled.
                    __builder4.AddContent(221, SavableCount > 0 ? $" ({SavableCount} 条)" : "");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Runs before the first render. It fills in the recorder, chooses a default start date and
    /// calls GenerateRowsAsync, so the table appears already filled with rows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // 帮别人建库时 当前操作员不是记录人本人, 页面内可修改记录人
        vRecorderId = CurrentUser.Id?.ToString();
        vRecorderName = CurrentUser.UserName;
        var today = DateTime.Today;

        // 起始日期: 当前区域已有记录的下一天, 没有记录就是今天往前 29 天
        DateTime start;
        try
        {
            // The query uses the initial area, 营业场所. For example, a last record three days ago
            // gives a start of two days ago, and a last record today gives tomorrow, which is then
            // clamped back to today.
            var last = await Task.Run(() => QualityViewDal.GetTemperatureLastRecordDate(vStorageArea));
            start = last == null ? today.AddDays(-29) : last.Value.Date.AddDays(1);
        }
        catch
        {
            // Any failure of the lookup falls back to the 30-day default (today − 29) instead of
            // stopping page initialisation.
            start = today.AddDays(-29);
        }

        // 最多补到今天, 且单次最多 92 天
        if (start > today) start = today;
        // A last record 200 days ago would give a start 199 days back. The clamp moves it to today
        // − 91, which is exactly 92 inclusive days ending today, the same limit as MaxDays.
        if (start < today.AddDays(-91)) start = today.AddDays(-91);

        vStartDate = start;
        // Setting the end to 23:59:59 today keeps the picker showing the whole day.
        // GenerateRowsAsync only uses the .Date part.
        vEndDate = today.Date.AddDays(1).AddSeconds(-1); // 截止到今天

        // This first generation also records GenArea, GenStart and GenEnd, which the change
        // handlers later fall back to.
        await GenerateRowsAsync();
    }

    /// <summary>
    /// Only the first render loads the JS module and attaches it to the table wrapper. Exceptions
    /// other than the three caught types propagate out of the method.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // The module is imported with the browser's dynamic import, called through
                // IJSRuntime. The await can finish after the component has already been disposed.
                var module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/temp-humidity-batch.js");

                // JS 导入常常慢半拍: 组件若在 await 回来之前已被销毁,
                // 这个引用就迟到了, 无人释放, Blazor 会记一条警告.
                // Dispose 再把迟到的引用自行释放掉, 就不会泄漏了.
                if (Disposed)
                {
                    // Disposal errors are swallowed here because the circuit may already be gone.
                    // The return skips the attach call on a disposed component.
                    try { await module.DisposeAsync(); } catch { }
                    return;
                }

                // Module is stored before attach, so DisposeAsync still sends detach and releases
                // the module even if attach throws a JSException.
                Module = module;
                // 滚动同步表头
                await module.InvokeVoidAsync("attach", TableWrapRef);
            }
            catch (ObjectDisposedException) { }   // 导入期间组件被销毁
            catch (JSDisconnectedException) { }   // 用户离开页面
            catch (JSException) { }               // 浏览器脚本环境异常, 不影响录入
        }
    }

    /// <summary>
    /// Disposed is set before any await, so an import still in flight sees it. Detach and module
    /// disposal each swallow their own exceptions, so a failed detach still lets the module be
    /// released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Disposed = true;
        if (Module != null)
        {
            // 解绑滚动监听, 防止组件销毁后浏览器端残留句柄
            try { await Module.InvokeVoidAsync("detach", TableWrapRef); } catch { }
            // The module is released after detach, because detach has to be called through this
            // same reference.
            try { await Module.DisposeAsync(); } catch { }
        }
    }

    /// <summary>按日期范围和区域重新生成录入行</summary>
    private async Task GenerateRowsAsync()
    {
        // Generating is set before the try, and the finally block always resets it, including on
        // the early return for an invalid range.
        Generating = true;
        try
        {
            // A missing start defaults to today − 29 and a missing end to today. Both are cut to
            // midnight, so the loop below steps through whole days.
            var today = DateTime.Today;
            var start = (vStartDate ?? today.AddDays(-29)).Date;
            var end = (vEndDate ?? today).Date;

            // 范围保护: 结束不能超过今天, 不能超过起始
            if (end > today)
            {
                // An end date after today is pulled back to today. vEndDate is rewritten as well,
                // so the picker shows the clamped value.
                end = today;
                vEndDate = today.Date.AddDays(1).AddSeconds(-1);
            }
            // An inverted range clears the table and leaves GenStart and GenEnd unchanged. A later
            // cancel in OnRangeChanged then restores the last valid range.
            if (start > end)
            {
                Rows = new List<BatchRow>();
                await Message.Warning("起始日期晚于结束日期, 请重新选择");
                return;
            }
            // The count is inclusive. A range of 120 days gives 119 + 1 = 120, which is over 92,
            // so start becomes end − 91, leaving exactly 92 rows, and the picker is updated to
            // match.
            if ((end - start).TotalDays + 1 > MaxDays)
            {
                start = end.AddDays(-(MaxDays - 1));
                vStartDate = start;
                await Message.Warning($"单次批量抄录最多 {MaxDays} 天, 已自动截取 {start:yyyy-MM-dd} 之后的范围");
            }

            // The area is copied into a local before the Task.Run lambda, so the query and the
            // rows it locks refer to the area as it was when generation started.
            var area = vStorageArea;
            // Lookups use exact DateTime equality against the loop's midnight dates. Only dates
            // that the DAL returns at midnight will lock a row.
            var existing = new HashSet<DateTime>(
                await Task.Run(() => QualityViewDal.GetTemperatureRecordedDates(area, start, end)));

            var list = new List<BatchRow>();
            // Every row starts with blank cells and with Touched false. Until the user edits a
            // row, it is neither saved nor counted.
            for (var d = start; d <= end; d = d.AddDays(1))
            {
                // Each row starts with blank cells and Touched false. Exists decides whether it
                // renders locked or editable.
                list.Add(new BatchRow
                {
                    Date = d,
                    Exists = existing.Contains(d)
                });
            }

            // Rows and the Gen* snapshot are replaced together only after the DAL call succeeds.
            // On an exception, both the old table and the old snapshot stay in place.
            Rows = list;
            // GenArea is the area the rows were checked against. OnSaveClick stores this value and
            // DeriveCondition judges by it, not by the select's current value.
            GenArea = vStorageArea;
            GenStart = vStartDate;
            GenEnd = vEndDate;
        }
        catch (Exception ex)
        {
            // Generation errors are shown to the user and not rethrown, so OnInitializedAsync and
            // the change handlers go on normally.
            await Message.Error("生成录入行失败: " + ex.Message);
        }
        finally
        {
            Generating = false;
        }
    }

    /// <summary>
    /// With no typed data the table is regenerated without asking. With data, a cancelled
    /// confirmation restores the range of the current rows and leaves them intact.
    /// </summary>
    private async Task OnRangeChanged()
    {
        if (HasUserInput && !await Message.ConfirmAsync(
                "更改日期范围会重新生成表格并清空已填写的内容, 确定继续吗？", "请确认", "确定", "取消"))
        {
            vStartDate = GenStart;
            vEndDate = GenEnd;
            return;
        }
        await GenerateRowsAsync();
    }

    /// <summary>
    /// vStorageArea is assigned before the early return and before the confirmation. While the
    /// dialog is open, TempRange and GspRangeText already reflect the new area, and a cancel puts
    /// the old value back.
    /// </summary>
    private async Task OnAreaChanged(string value)
    {
        var old = vStorageArea;
        vStorageArea = value;
        // Picking the area that is already selected neither asks nor regenerates, so typed data
        // stays.
        if (value == old) return;

        if (HasUserInput && !await Message.ConfirmAsync(
                "更改储存区域会重新生成表格并清空已填写的内容, 确定继续吗？", "请确认", "确定", "取消"))
        {
            vStorageArea = old;
            return;
        }
        await GenerateRowsAsync();
    }

    /// <summary>
    /// Confirmation is needed only when some unlocked row is Touched. Otherwise the rows are simply
    /// rebuilt, which also picks up dates recorded elsewhere since the last generation.
    /// </summary>
    private async Task OnRegenerateClick()
    {
        if (HasUserInput && !await Message.ConfirmAsync(
                "重新生成会清空已填写的内容, 确定继续吗？", "请确认", "确定", "取消"))
            return;
        await GenerateRowsAsync();
    }

    // ==========================================================
    // 录入格子
    // ==========================================================

    private RenderFragment Th(string label, string col) => __builder =>
    {
        __builder.OpenElement(0, "th");
        // Only the "at" header gets the group border class. All other headers get an empty class.
        __builder.AddAttribute(1, "class", ThClass(col));
        __builder.AddContent(2, label);
        __builder.OpenElement(3, "button");
        __builder.AddAttribute(4, "type", "button");
        __builder.AddAttribute(5, "class", "thb-fill-btn");
        __builder.AddAttribute(6, "title", "用本列已填的第一个值填充所有空白格");
        // Each header's fill-down button captures its own column key and passes it to
        // OnFillDownClick.
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFillDownClick(col)));
        __builder.AddMarkupContent(8, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M12 5v11M5 9l7 7 7-7\"></path><path d=\"M5 21h14\"></path></svg>");
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>单个可编辑格子 (数字宽松校验 + 越界红底)</summary>
    private RenderFragment Cell(BatchRow row, int idx, string col, bool numeric, bool groupStart) => __builder =>
    {
        __builder.OpenElement(0, "td");
        // The td class is recomputed on every render from the row's current value, so colouring
        // follows each committed change.
        __builder.AddAttribute(1, "class", CellTdClass(row, col, numeric, groupStart));
        __builder.OpenElement(2, "input");
        __builder.AddAttribute(3, "class", numeric ? "thb-cell" : "thb-cell thb-cell-text");
        // The value comes from the BatchRow string as typed, not from a parsed number, so invalid
        // text stays visible in the cell.
        __builder.AddAttribute(4, "value", GetVal(row, col));
        // The handler runs on the input's change event, when the edit is committed, not on each
        // keystroke. SetVal stores the text as-is and marks the row Touched.
        __builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this,
            (Microsoft.AspNetCore.Components.ChangeEventArgs e) => SetVal(row, col, e.Value?.ToString())));
        __builder.AddAttribute(6, "data-r", idx);
        __builder.AddAttribute(7, "data-c", col);
        __builder.AddAttribute(8, "inputmode", numeric ? "decimal" : "text");
        // Numeric cells accept at most 7 characters (for example -12.345), and measure text at
        // most 100.
        __builder.AddAttribute(9, "maxlength", numeric ? 7 : 100);
        __builder.AddAttribute(10, "placeholder", numeric ? "—" : "");
        __builder.AddAttribute(11, "autocomplete", "off");
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>行末状态标签 (未填/已填/超标)</summary>
    private RenderFragment StatusTag(BatchRow row) => __builder =>
    {
        // Rows become Touched only through SetVal, so an untouched row has no values and always
        // shows 未填.
        if (!row.Touched)
        {
            __builder.AddMarkupContent(0, "<span class=\"thb-status blank\"><span class=\"thb-status-dot\"></span>未填</span>");
        }
        else if (IsRowOver(row))
        {
            __builder.AddMarkupContent(1, "<span class=\"thb-status over\"><span class=\"thb-status-dot\"></span>超标</span>");
        }
        else
        {
            __builder.AddMarkupContent(2, "<span class=\"thb-status ok\"><span class=\"thb-status-dot\"></span>已填</span>");
        }
    };

    /// <summary>
    /// Only the afternoon temperature header starts a new group, matching groupStart in the body
    /// cells.
    /// </summary>
    private static string ThClass(string col) => col == "at" ? "thb-th-group" : string.Empty;

    /// <summary>
    /// Blank cells and text cells get only the group class. A non-blank numeric cell also gets a
    /// pass or fail class from IsCellOver, judged against the live area's range.
    /// </summary>
    private string CellTdClass(BatchRow row, string col, bool numeric, bool groupStart)
    {
        // The group border class comes first, so the value classes below are appended after it
        // with a leading space.
        var cls = groupStart ? "thb-td-group" : string.Empty;
        if (numeric && !string.IsNullOrWhiteSpace(GetVal(row, col)))
        {
            // Untouched rows get the lighter thb-out style, and only touched rows get the red
            // thb-danger background.
            if (IsCellOver(row, col)) cls += row.Touched ? " thb-danger" : " thb-out";
            else cls += " thb-okv";
        }
        // For example, mt = 9 in a 冷藏 area on a touched row returns " thb-danger". A value of 5
        // returns " thb-okv".
        return cls;
    }

    /// <summary>单元格列 -> 对应值 (列约定与表头 col 保持一致)</summary>
    private static string GetVal(BatchRow r, string col) => col switch
    {
        "mt" => r.MorningTemp,
        "mh" => r.MorningHum,
        "mm" => r.MorningMeasure,
        "mat" => r.MorningAfterTemp,
        "mah" => r.MorningAfterHum,
        "at" => r.AfternoonTemp,
        "ah" => r.AfternoonHum,
        "am" => r.AfternoonMeasure,
        "aat" => r.AfternoonAfterTemp,
        "aah" => r.AfternoonAfterHum,
        _ => string.Empty
    };

    /// <summary>
    /// SetVal is the single write path for cells, used both by typing and by fill-down. It marks
    /// the row Touched before the switch. Touched is only reset when rows are regenerated, so a row
    /// whose cells are cleared again stays savable.
    /// </summary>
    private static void SetVal(BatchRow r, string col, string? value)
    {
        // A null change value (an input with no value) is stored as an empty string, keeping the
        // BatchRow fields non-null.
        var v = value ?? string.Empty;
        // Touched is set even when the new text equals the old text or is empty, so any committed
        // change counts the row as filled.
        r.Touched = true;
        switch (col)
        {
            case "mt": r.MorningTemp = v; break;
            case "mh": r.MorningHum = v; break;
            case "mm": r.MorningMeasure = v; break;
            case "mat": r.MorningAfterTemp = v; break;
            case "mah": r.MorningAfterHum = v; break;
            case "at": r.AfternoonTemp = v; break;
            case "ah": r.AfternoonHum = v; break;
            case "am": r.AfternoonMeasure = v; break;
            case "aat": r.AfternoonAfterTemp = v; break;
            case "aah": r.AfternoonAfterHum = v; break;
        }
    }

    /// <summary>
    /// Fills blanks across the column from the first usable value. Because SetVal marks every row
    /// it writes as Touched, one fill-down can make every unlocked row savable at once.
    /// </summary>
    private async Task OnFillDownClick(string col)
    {
        // 取本列第一个已填的非 0 值
        var source = Rows.Where(r => !r.Exists)
            .Select(r => GetVal(r, col)).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v) && v.Trim() != "0");
        // For example, mt values "", "0", "18.5", "" give source "18.5". The comparison is on
        // text, so "0.0" is accepted as a source while "0" is skipped.
        if (string.IsNullOrWhiteSpace(source))
        {
            // A column with no usable value is left unchanged and only produces a warning.
            await Message.Warning("本列还没有已填的值, 请先在任意一行填写后再整列填充");
            return;
        }
        // Locked rows are skipped both when looking for the source and when filling.
        foreach (var r in Rows.Where(r => !r.Exists))
        {
            // Cells that already hold another value, including invalid text, are kept. Only blank
            // cells and cells with exactly "0" are overwritten.
            var cur = GetVal(r, col);
            if (string.IsNullOrWhiteSpace(cur) || cur.Trim() == "0")
                SetVal(r, col, source);
        }
    }

    // ==========================================================
    // GSP 判定
    // ==========================================================

    /// <summary>当前区域的温度标准区间</summary>
    private (decimal Min, decimal Max) TempRange =>
        vStorageArea.Contains("冷藏") ? (2, 8) : vStorageArea.Contains("阴凉") ? (2, 20) : (2, 30);

    /// <summary>
    /// This legend text reads the live area. For example, 阴凉库 gives 温度 2~20℃ · 湿度 35~75%.
    /// </summary>
    private string GspRangeText => $"温度 {TempRange.Min}~{TempRange.Max}℃ · 湿度 35~75%";

    /// <summary>单格数值是否超出 GSP 可记录 / 合规范围</summary>
    private bool IsCellOver(BatchRow r, string col)
    {
        // The text is parsed with decimal.TryParse using the current culture's number format, the
        // same way as in DeriveCondition, Num and the save validation.
        var text = GetVal(r, col);
        if (string.IsNullOrWhiteSpace(text)) return false;
        // Unparsable text counts as out of range, so it is coloured red, raises the row's 超标
        // status and counts toward the missing-measure warning.
        if (!decimal.TryParse(text.Trim(), out var v)) return true; // 不是数字直接算问题
        var isTemp = col is "mt" or "at" or "mat" or "aat";
        // Both bounds are inclusive. In a 冷藏 area 8 passes and 8.5 fails; humidity 35 and 75 pass,
        // 34.9 fails.
        return isTemp ? (v < TempRange.Min || v > TempRange.Max) : (v < 35 || v > 75);
    }

    /// <summary>该行任一数值格超标 (已有记录的行不标红)</summary>
    private bool IsRowOver(BatchRow r) => !r.Exists && NumericCols.Any(c => IsCellOver(r, c));

    // ==========================================================
    // 日期与公共小工具
    // ==========================================================

    private static bool IsWeekend(DateTime d) =>
        d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday;

    /// <summary>
    /// Any day not matched above falls to the default branch, which can only be Sunday.
    /// </summary>
    private static string WeekText(DateTime d) => d.DayOfWeek switch
    {
        DayOfWeek.Monday => "周一",
        DayOfWeek.Tuesday => "周二",
        DayOfWeek.Wednesday => "周三",
        DayOfWeek.Thursday => "周四",
        DayOfWeek.Friday => "周五",
        DayOfWeek.Saturday => "周六",
        _ => "周日"
    };

    /// <summary>
    /// The save runs in steps: guard, select rows, check the recorder, validate the recordable
    /// range, confirm any missing measures, build the entities, drop dates recorded in the
    /// meantime, insert and navigate. Every early return leaves the table as it is.
    /// </summary>
    private async Task OnSaveClick()
    {
        // The Saving guard covers only the build and insert phase, because Saving is set after the
        // validation and confirmation steps.
        if (Saving) return;

        // This is a snapshot of touched, unlocked rows in date order. Edits made while a dialog is
        // open do not change this list.
        var editable = Rows.Where(r => !r.Exists && r.Touched).ToList();
        if (editable.Count == 0)
        {
            await Message.Warning("还没有填写任何数据, 无法保存");
            return;
        }
        // Only the recorder name is required. The id may be empty and is then stored as an empty
        // string.
        if (string.IsNullOrWhiteSpace(vRecorderName))
        {
            await Message.Warning("请先选择记录人");
            return;
        }

        // 逐格数字校验 (宽松: 可为空, 非空须在可记录范围内)
        var errors = new List<string>();
        // These are hard limits on what can be recorded, separate from the area's range:
        // temperature −20~50℃ and humidity 0~100%. Values outside the area's range but within
        // these limits are allowed through.
        foreach (var r in editable)
        {
            foreach (var col in NumericCols)
            {
                var text = GetVal(r, col);
                // Blank cells are valid, so a row may be saved with only some readings filled in.
                // Blank readings become null through Num.
                if (string.IsNullOrWhiteSpace(text)) continue;
                // Each error is labelled with the date and column name, for example "03-05
                // 上午检查湿度".
                var label = $"{r.Date:MM-dd} {ColName(col)}";
                if (!decimal.TryParse(text.Trim(), out var v)) errors.Add($"{label}「{text.Trim()}」不是有效数字");
                else if ((col is "mt" or "at" or "mat" or "aat") && (v < -20 || v > 50)) errors.Add($"{label} {v} 超出可记录范围 (-20~50℃)");
                else if ((col is "mh" or "ah" or "mah" or "aah") && (v < 0 || v > 100)) errors.Add($"{label} {v} 超出可记录范围 (0~100%)");
            }
        }
        // Any error blocks the whole save. No rows are written and no further steps run.
        if (errors.Count > 0)
        {
            // For five errors, the first three are joined with "；" and " 等 5 处" is appended. Three
            // or fewer are listed without a count.
            var msg = string.Join("；", errors.Take(3)) + (errors.Count > 3 ? $" 等 {errors.Count} 处" : "");
            await Message.Error("请先修正以下数据: " + msg);
            return;
        }

        // 超标但没填措施的行: 允许保存, 只给一次警示确认
        var overNoMeasure = editable.Count(r =>
            (HasOverInGroup(r, true) && string.IsNullOrWhiteSpace(r.MorningMeasure)) ||
            (HasOverInGroup(r, false) && string.IsNullOrWhiteSpace(r.AfternoonMeasure)));
        // The count is per day: a day missing both morning and afternoon measures counts once.
        // Confirming saves those rows unchanged.
        if (overNoMeasure > 0 && !await Message.ConfirmAsync(
                $"有 {overNoMeasure} 天存在超出 GSP 标准的数值但未填写异常处置措施, 确定直接保存吗？",
                "超标提醒", "确定", "取消"))
            return;

        // Saving is set only after every check and dialog has passed, and the finally block always
        // clears it.
        Saving = true;
        try
        {
            // The TimeOnly values become TimeSpans so they can be added to each row's midnight
            // date. For example, a row dated 03-05 with 09:00 gives 03-05 09:00.
            var mTime = vMorningTime.ToTimeSpan();
            var aTime = vAfternoonTime.ToTimeSpan();
            // GenArea, not the select's current value, goes into StorageArea. The saved area is
            // always the one whose recorded dates locked the rows.
            var area = GenArea;

            // Every entity gets a new Guid. Unparsable numbers are impossible here after
            // validation, so Num only turns blanks into null. Measure text is trimmed.
            var list = editable.Select(r => new GspTemperatureEntity
            {
                Id = Guid.NewGuid(),
                RecordDate = r.Date + mTime,   // 以检查时间作基准, 供后续排序/查重
                StorageArea = area,

                MorningCheckTime = r.Date + mTime,
                MorningTemperature = Num(r.MorningTemp),
                MorningHumidity = Num(r.MorningHum),
                MorningAfterTemperature = Num(r.MorningAfterTemp),
                MorningAfterHumidity = Num(r.MorningAfterHum),
                MorningDisposalMeasures = r.MorningMeasure?.Trim() ?? string.Empty,

                AfternoonCheckTime = r.Date + aTime,
                AfternoonTemperature = Num(r.AfternoonTemp),
                AfternoonHumidity = Num(r.AfternoonHum),
                AfternoonAfterTemperature = Num(r.AfternoonAfterTemp),
                AfternoonAfterHumidity = Num(r.AfternoonAfterHum),
                AfternoonDisposalMeasures = r.AfternoonMeasure?.Trim() ?? string.Empty,

                EnvironmentCondition = DeriveCondition(r),
                RecorderId = vRecorderId ?? string.Empty,
                RecorderName = vRecorderName ?? string.Empty,
                Remark = string.Empty
            }).ToList();

            // ---- 写库前再查一次: 页面打开期间可能已有人录同一天, 见到就跳过 ----
            var minDate = list.Min(x => x.RecordDate).Date;
            // The second query covers only the span from the earliest to the latest row being
            // saved, which is enough to catch dates recorded since the rows were generated.
            var maxDate = list.Max(x => x.RecordDate).Date;
            // The query uses GenArea, the same area written into the entities, so duplicates are
            // judged per area.
            var recordedDates = await Task.Run(() => QualityViewDal.GetTemperatureRecordedDates(area, minDate, maxDate));

            var dupSet = new HashSet<DateTime>(recordedDates);
            // Rows are matched on the calendar date of RecordDate. RemoveAll returns how many rows
            // were dropped, and that number goes into the success message.
            var skipped = list.RemoveAll(x => dupSet.Contains(x.RecordDate.Date));

            // When every row turned out to be recorded already, nothing is inserted. Regenerating
            // the rows locks those dates, and it also discards what was typed for them.
            if (list.Count == 0)
            {
                await Message.Warning("所填日期刚刚都已被录入过记录, 本次没有可保存的数据");
                await GenerateRowsAsync(); // 刷新, 让已有天显示为锁定
                return;
            }

            // The insert count comes from the DAL and is shown as reported, so it can differ from
            // list.Count.
            var count = await Task.Run(() => QualityViewDal.BatchInsertTemperature(list));
            await Message.Success(skipped > 0
                ? $"已保存 {count} 条温湿度记录, 另有 {skipped} 天刚被他人录入已跳过"
                : $"已保存 {count} 条温湿度记录");
            // Navigation happens only after a successful insert. On failure the page and its data
            // stay for another try.
            Navigation.NavigateTo("/management/quality/temp-humidity");
        }
        catch (Exception ex)
        {
            // Any exception during building, the re-query or the insert is shown. The typed rows
            // remain, so the save can be repeated.
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    /// <summary>某行在某个时段 (上午/下午) 是否有超标数值</summary>
    private bool HasOverInGroup(BatchRow r, bool morning) =>
        (morning ? new[] { "mt", "mh", "mat", "mah" } : new[] { "at", "ah", "aat", "aah" })
        .Any(c => IsCellOver(r, c));

    /// <summary>根据该行数值推导环境状况 (偏高/偏低/正常)</summary>
    private string DeriveCondition(BatchRow r)
    {
        // Temperatures are checked before humidities, and in this column order. The first reading
        // out of range decides the result, so mt = 25 in a 冷藏 area gives 温度偏高 whatever the
        // humidity.
        var tempCols = new[] { "mt", "at", "mat", "aat" };
        var humCols = new[] { "mh", "ah", "mah", "aah" };
        foreach (var c in tempCols)
        {
            var s = GetVal(r, c);
            if (!string.IsNullOrWhiteSpace(s) && decimal.TryParse(s.Trim(), out var v))
            {
                // 用生成时锁定的区域判定, 避免保存时切换区域导致语义错位
                var range = TempRangeOf(GenArea);
                // GenArea's range is used here, while cell colouring uses the live area. After a
                // successful generation both hold the same value.
                if (v > range.Max) return "温度偏高";
                if (v < range.Min) return "温度偏低";
            }
        }
        foreach (var c in humCols)
        {
            var s = GetVal(r, c);
            if (!string.IsNullOrWhiteSpace(s) && decimal.TryParse(s.Trim(), out var v))
            {
                // Humidity is judged against the fixed 35~75 band for every area, and only when no
                // temperature reading fell outside its range.
                if (v > 75) return "湿度偏高";
                if (v < 35) return "湿度偏低";
            }
        }
        // A row with no parsable out-of-range value, including one where every reading is blank,
        // is stored as 正常.
        return "正常";
    }

    /// <summary>
    /// This is the parameterised form of TempRange. 冷藏 is tested before 阴凉, so an area whose text
    /// contains both would get the 2~8 range.
    /// </summary>
    private static (decimal Min, decimal Max) TempRangeOf(string area) =>
        area.Contains("冷藏") ? (2, 8) : area.Contains("阴凉") ? (2, 20) : (2, 30);

    /// <summary>
    /// Unknown keys fall back to the raw column key, so a key added to NumericCols without a name
    /// still produces a readable error.
    /// </summary>
    private static string ColName(string col) => col switch
    {
        "mt" => "上午检查温度",
        "mh" => "上午检查湿度",
        "mat" => "上午实施后温度",
        "mah" => "上午实施后湿度",
        "at" => "下午检查温度",
        "ah" => "下午检查湿度",
        "aat" => "下午实施后温度",
        "aah" => "下午实施后湿度",
        _ => col
    };

    /// <summary>
    /// Blank or unparsable text becomes null, not 0, so an empty reading is stored as no value.
    /// </summary>
    private static decimal? Num(string? text)
    {
        // Whitespace-only text is treated as blank, matching how the validation step skips it.
        if (string.IsNullOrWhiteSpace(text)) return null;
        // Text is trimmed before parsing, so " 18.5 " is stored as 18.5.
        return decimal.TryParse(text.Trim(), out var v) ? v : null;
    }

    /// <summary>
    /// Returns to the list page, the same route a successful save navigates to.
    /// </summary>
    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/quality/temp-humidity");
    }

    /// <summary>批量录入表格的一行 (一天)</summary>
    private class BatchRow
    {
        /// <summary>
        /// Date is always a midnight value from the generation loop. Save and duplicate checks rely
        /// on that when adding check times and comparing dates.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>该天当前储存区域已有记录, 保存时跳过并锁定</summary>
        public bool Exists { get; set; }
        /// <summary>用户是否在本行填过数据 (决定"空行跳过"与"只保存填写过的天")</summary>
        public bool Touched { get; set; }

        /// <summary>
        /// All values start empty on generated rows.
        /// </summary>
        public string MorningTemp { get; set; } = string.Empty;
        /// <summary>
        /// Readings are kept as raw strings until save, so invalid input can be shown, coloured and
        /// reported before being parsed by Num.
        /// </summary>
        public string MorningHum { get; set; } = string.Empty;
        public string MorningMeasure { get; set; } = string.Empty;
        public string MorningAfterTemp { get; set; } = string.Empty;
        public string MorningAfterHum { get; set; } = string.Empty;

        /// <summary>
        /// The afternoon fields mirror the morning ones one to one. GetVal and SetVal map them to
        /// the keys at, ah, am, aat and aah.
        /// </summary>
        public string AfternoonTemp { get; set; } = string.Empty;
        public string AfternoonHum { get; set; } = string.Empty;
        public string AfternoonMeasure { get; set; } = string.Empty;
        public string AfternoonAfterTemp { get; set; } = string.Empty;
        public string AfternoonAfterHum { get; set; } = string.Empty;
    }
}
