/*
 * Runs a five-step import wizard as a Blazor component: pick a target type, load rows from an
 * uploaded spreadsheet or from a table in a saved database source, map target fields to source
 * columns, choose a conflict strategy and row filters, then run DataImportService.ExecuteAsync and
 * show the result. All wizard state lives in private fields. BuildRenderTree reads those fields to
 * decide which step to draw, and event handlers change them. OnFileSelected and OnLoadFromDbClick
 * fill Headers, Rows and an automatic Mapping, then apply the target's default template.
 * ApplyTemplate stores a snapshot that IsMappingDirty compares against, and that result decides
 * what the save-template card offers after an import. SelectTarget has to run before data is
 * loaded, because template application and the required-field check both read Fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort;

/// <summary>
/// 通用资料导入向导页面。
///
/// ★ 数据源：支持 Excel 文件，或从已保存的外部数据库源中选表加载
/// ★ 纯数据导入工具，不触发业务逻辑
/// </summary>
[Route("/management/data-port")]
[Route("/management/data-port/import")]
public class DataPortImportPage : ComponentBase
{
    // ── 向导与运行状态 ──
    private int CurrentStep;
    /// <summary>
    /// True while ExecuteAsync is running. It shows the busy overlay, hides the result step until
    /// the run ends, makes OnExecuteClick return early on a second click, and disables the Previous
    /// button.
    /// </summary>
    private bool Importing;
    /// <summary>
    /// Latest progress report from the import. The Progress callback assigns it and
    /// RenderBusyOverlay reads it. It is null before the first import and after a reset, and the
    /// overlay then shows 0 percent and a generic title.
    /// </summary>
    private ImportProgress? ImportProgressState;
    private string? UploadedFileName;
    /// <summary>
    /// Byte count taken from the parse result, not from the browser's file object. It is shown
    /// through FormatSize and sent as FileSize only when the source mode is File.
    /// </summary>
    private long UploadedFileSize;
    /// <summary>
    /// Comes from the parse result. It only adds a notice to the preview in File mode and does not
    /// stop the wizard from moving on.
    /// </summary>
    private bool IsDuplicateFile;
    /// <summary>
    /// Null means no database source is selected. The string bridge and CanLoadFromDb both treat
    /// Guid.Empty the same as null.
    /// </summary>
    private Guid? SelectedDataSourceId;
    private bool DbTablesLoading;
    private bool DbLoading;
    private bool DbTesting;
    private bool DbTruncated;
    /// <summary>
    /// Captured by AddComponentReferenceCapture during rendering, so it stays null until the first
    /// render has finished. OnNewDataSourceClick checks for that.
    /// </summary>
    private DataSourceEditModal? UcDataSourceModal;
    /// <summary>
    /// Set by ApplyTemplate, OnTemplateChanged and a successful save. It is sent as TemplateId with
    /// the import request and decides which local template the save card treats as current.
    /// </summary>
    private Guid? SelectedTemplateId;

    // ── 导入进度上报节流状态 ──
    // Progress<T> 回调在线程池线程触发，不能直接改 Blazor 状态也不能直接 StateHasChanged，
    // 必须通过 InvokeAsync（会把回调排进 Blazor 渲染线程的同步上下文）
    private int LastReportedPercent = -1;
    /// <summary>
    /// Used together with LastReportedPercent so the progress callback only requests a render when
    /// something visible changed. Starting the percent at -1 means the first report with a
    /// non-negative percent always renders.
    /// </summary>
    private string LastReportedPhase = string.Empty;

    // ── 导入对象与文件状态 ──
    private string SelectedTarget = string.Empty;
    /// <summary>
    /// Hash string returned by the file parser. HashShort shortens it for display, and it is sent
    /// as FileHash only in File mode.
    /// </summary>
    private string UploadedFileHash = string.Empty;

    // ── 数据状态 ──
    private List<string> Headers = new();
    /// <summary>
    /// One dictionary per source row, keyed by header. A header missing from a row shows as an
    /// empty cell in the preview.
    /// </summary>
    private List<Dictionary<string, string>> Rows = new();
    /// <summary>
    /// Optional per-column descriptions used as header tooltips and sub-labels. It is replaced on
    /// every load, and a null from the parser becomes an empty case-insensitive dictionary.
    /// </summary>
    private Dictionary<string, string> ColumnComments = new(StringComparer.OrdinalIgnoreCase);

    // ── 数据源 ──
    // 数据源 Tab：默认「文件」，切换「数据库」时显示数据源下拉 / 新建 / 测试 与选表区
    private string SourceMode = "File";
    /// <summary>
    /// Filled by LoadDataSourcesAsync when the user switches to Database mode. It is refreshed
    /// after a connection test, a table load or a save in the data-source modal.
    /// </summary>
    private List<DataImportDataSourceDto> DataSources = new();

    /// <summary>当前数据源下的「源数据表」清单（数据库源模式专用）— 用户从下拉里点选一张</summary>
    private List<DataSourceTableInfo> SourceTables = new();
    /// <summary>
    /// OnSourceTableSelected only lets through names that appear in SourceTables. The same name
    /// goes into the SQL text recorded with the import request.
    /// </summary>
    private string SelectedTableName = string.Empty;

    /// <summary>DB 加载结果截断消息（数据条数超过 50 万）</summary>
    private string DbTruncatedMessage = string.Empty;

    /// <summary>
    /// Display form of the hash. For example, a 64-character hash shows its first 12 characters
    /// plus an ellipsis. A value shorter than 12 characters, including an empty one, is returned
    /// unchanged.
    /// </summary>
    private string HashShort
    {
        get
        {
            if (UploadedFileHash.Length < 12)
            {
                return UploadedFileHash;
            }

            return UploadedFileHash.Substring(0, 12) + "…";
        }
    }

    /// <summary>
    /// FieldToColumn maps each target field to a source column name, to an empty string for
    /// unmapped, or to one of the marker strings. FieldMappingMatrix replaces the whole object
    /// through MappingChanged rather than editing it field by field.
    /// </summary>
    private FieldMapping Mapping = new();
    /// <summary>
    /// Field metadata for the selected target, loaded in SelectTarget. It drives the required-field
    /// check, the field counts in the template bar, the business-key tags and which fields
    /// ApplyTemplate fills.
    /// </summary>
    private List<ImportFieldMeta> Fields = new();
    private List<ImportRowFilterMeta> RowFilters = new();
    /// <summary>
    /// Checkbox state for each row filter, keyed case-insensitively by filter key. It is seeded
    /// from each filter's DefaultEnabled and copied into the import request.
    /// </summary>
    private Dictionary<string, bool> RowFilterValues = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts at UpsertSkip. The strategy step only lets the user pick UpsertSkip or AbortBatch,
    /// and OnResetClick sets it back to UpsertSkip.
    /// </summary>
    private ImportConflictStrategy Strategy = ImportConflictStrategy.UpsertSkip;
    /// <summary>
    /// Null until an import finishes. The result step only draws when this is set and no import is
    /// running.
    /// </summary>
    private ImportBatchResult? Result;

    // ── 映射模板 ──
    private List<DataImportMappingTemplateDto> Templates = new();
    /// <summary>
    /// Cleared whenever a target is selected. Only OnSyncCloudTemplatesClick fills it, using the
    /// current target type.
    /// </summary>
    private List<DataImportMappingTemplateDto> CloudTemplates = new();
    private string SaveTplName = string.Empty;
    private bool SaveTplIsDefault;
    /// <summary>
    /// Verb shown in the confirmation after saving. Save and update set it, and each new import run
    /// and OnResetClick put it back to the save wording.
    /// </summary>
    private string SavedTplActionText = "已保存为";
    private string SavedTplName = string.Empty;
    private bool SaveTplBusy;
    /// <summary>
    /// Set after a save or update succeeds, and cleared at the start of each import. While it is
    /// true, the save card shows only the confirmation line.
    /// </summary>
    private bool TemplateSavedThisRound;
    private bool CloudSyncBusy;
    /// <summary>
    /// Result text of the last cloud sync. It is cleared when a target is selected and when a new
    /// sync starts.
    /// </summary>
    private string? CloudSyncMsg;

    /// <summary>① 下拉时记录的「原始模板映射」快照，用于和当前 Mapping 比较判断是否有调整。</summary>
    private FieldMapping? AppliedTemplateSnapshot;

    /// <summary>
    /// ② 是否处于「另存为新模板」表单模式（候选 B 内联表单）。
    /// 默认 false：脏状态下显示「更新此模板 / 另存为新模板」两个按钮；
    /// 点击「另存为新模板」→ true：显示模板名输入 + 设为默认 + 保存按钮；
    /// 保存成功 / 取消 → false。
    /// </summary>
    private bool SaveAsNewMode;

    // ── 数据源下拉绑定（Guid? ↔ 字符串的中转变量） ────

    private string SelectedDataSourceIdStr
    {
        // Guid.Empty and null both map to an empty string, so the placeholder option stays
        // selected.
        get => SelectedDataSourceId.HasValue && SelectedDataSourceId.Value != Guid.Empty ? SelectedDataSourceId.Value.ToString() : string.Empty;
        // Both branches clear the table list, the chosen table and the truncation notice before
        // switching sources. A non-empty value that is not a valid Guid is ignored and leaves the
        // current state as it is.
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                SelectedDataSourceId = null;
                SourceTables = new List<DataSourceTableInfo>();
                SelectedTableName = string.Empty;
                ResetDbLoadResult();
            }
            else if (Guid.TryParse(value, out var gid))
            {
                SelectedDataSourceId = gid;
                SourceTables = new List<DataSourceTableInfo>();
                SelectedTableName = string.Empty;
                ResetDbLoadResult();
                // The call is not awaited because a property setter cannot await. LoadTablesAsync
                // calls StateHasChanged itself, both to show the spinner and to draw the tables it
                // gets back, and it catches its own errors.
                _ = LoadTablesAsync(gid);
            }
        }
    }

    /// <summary>
    /// Null when nothing is selected or when the selected id is not in DataSources yet, for example
    /// before the list has loaded. The database panel then stops after the source selector.
    /// </summary>
    private DataImportDataSourceDto? CurrentDataSource =>
        SelectedDataSourceId.HasValue
            ? DataSources.FirstOrDefault(x => x.Id == SelectedDataSourceId.Value)
            : null;

    /// <summary>
    /// Requires both a real source id and a non-blank table name. The load button and
    /// OnLoadFromDbClick both check it.
    /// </summary>
    private bool CanLoadFromDb => SelectedDataSourceId.HasValue
                                  && SelectedDataSourceId.Value != Guid.Empty
                                  && !string.IsNullOrWhiteSpace(SelectedTableName);

    /// <summary>
    /// Counts local and cloud templates together, so the template dropdown appears if either list
    /// has entries.
    /// </summary>
    private bool HasAnyTemplate => Templates.Count > 0 || CloudTemplates.Count > 0;

    /// <summary>
    /// 模板下拉框 @bind-Value 桥接用的字符串 Id（null ↔ ""）。
    /// </summary>
    private string SelectedTemplateIdStr
    {
        // Empty string when no template is selected, which matches the placeholder option's empty
        // value in the native select.
        get => SelectedTemplateId.HasValue && SelectedTemplateId.Value != Guid.Empty
            ? SelectedTemplateId.Value.ToString()
            : string.Empty;
        // An empty value only clears SelectedTemplateId and leaves Mapping and the snapshot alone.
        // A valid Guid goes through OnTemplateChanged, which also applies that template's mapping.
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                SelectedTemplateId = null;
            }
            else if (Guid.TryParse(value, out var gid))
            {
                OnTemplateChanged(gid);
            }
        }
    }

    /// <summary>
    /// 原生 select@onchange 同步选中模板 Id（绕开 Blazor Select 组件的双向绑定问题）。
    /// </summary>
    private void OnNativeTemplateSelectChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        // A null event value becomes an empty string, which clears the selected template.
        SelectedTemplateIdStr = e.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// 下一步按钮是否可用（按步骤判断）
    /// </summary>
    private bool CanNext => CurrentStep switch
    {
        0 => !string.IsNullOrEmpty(SelectedTarget),
        1 => Headers.Count > 0 && Rows.Count > 0,
        2 => HasAllRequiredMapped(),
        3 => true,
        _ => false
    };

    /// <summary>
    /// 检查所有必填字段是否已映射（列名或默认值都算）
    /// </summary>
    private bool HasAllRequiredMapped()
    {
        // Every required field needs a non-empty column. A default-value marker only counts when
        // its default is not blank: a required field set to the default marker with the default "
        // " returns false. A real column name is accepted without checking it against Headers.
        // With no required fields, All returns true.
        return Fields.Where(f => f.IsRequired).All(f =>
            Mapping.FieldToColumn.TryGetValue(f.FieldName, out var col) &&
            !string.IsNullOrEmpty(col) &&
            (!string.Equals(col, "$$DEFAULT$$", StringComparison.Ordinal)
             || (Mapping.FieldDefaults != null
                 && Mapping.FieldDefaults.TryGetValue(f.FieldName, out var dv)
                 && !string.IsNullOrWhiteSpace(dv))));
    }

    // ── 页面布局 ────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are written in by hand. Each region uses its own block so render diffs
        // stay stable, and loops reuse the same numbers for every iteration as Blazor allows.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "资料导入");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "dp-scroll");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "dp-page");
            content.AddMarkupContent(7, "<div class=\"dp-warning\"><span class=\"dp-warning-icon\">⚠</span>"
                                        + "<div><strong>纯数据导入工具</strong>：仅做字段校验 + 业务键去重 + 落表，"
                                        + "<strong>不触发任何业务逻辑</strong>（不加减库存、不触发审计单据、不触发医保对账）。"
                                        + "适用于初始化数据迁移或独立资料补录场景。</div></div>");
            // The step indicator is drawn above the step body on every step.
            RenderSteps(content);

            content.OpenElement(34, "div");
            content.AddAttribute(35, "class", "dp-step-body");
            if (CurrentStep == 0)
            {
                RenderTargetStep(content);
            }

            if (CurrentStep == 1)
            {
                RenderSourceStep(content);
            }

            if (CurrentStep == 2)
            {
                RenderMappingStep(content);
            }

            if (CurrentStep == 3)
            {
                RenderStrategyStep(content);
            }

            // Step 4 only draws the result once the import has finished and returned. While it
            // runs, the overlay added below covers the page.
            if (CurrentStep == 4 && !Importing && Result != null)
            {
                RenderResultStep(content, Result);
            }

            content.CloseElement();

            // The result step has no footer. Going back to the start is done through the banner's
            // OnReset callback.
            if (CurrentStep < 4)
            {
                RenderFooter(content);
            }

            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();

        // The data-source modal is rendered on every pass, whatever the step, so its reference is
        // captured before the Database tab needs it.
        builder.OpenComponent<DataSourceEditModal>(484);
        builder.AddAttribute(485, "OnSavedWithId", EventCallback.Factory.Create<Guid>(this, OnDataSourceSavedAsync));
        builder.AddComponentReferenceCapture(486, value => UcDataSourceModal = (DataSourceEditModal)value);
        builder.CloseComponent();

        // The overlay is added after the frame so its fixed-position layer sits over the whole
        // page.
        if (Importing)
        {
            RenderBusyOverlay(builder);
        }

        // The page's CSS is written out as an inline style block on every render.
        builder.AddMarkupContent(516, PageStyles);
    }

    private void RenderSteps(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "dp-steps");
        builder.OpenComponent<AntDesign.Steps>(10);
        builder.AddAttribute(11, "Current", CurrentStep);
        builder.AddAttribute(12, "Size", "small");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(steps =>
        {
            // Each step uses seq, seq+1 and seq+2. Callers space the numbers by 4 (14, 18, 22, …)
            // so the ranges never overlap.
            void Step(int seq, string title, string description)
            {
                steps.OpenComponent<AntDesign.Step>(seq);
                steps.AddAttribute(seq + 1, "Title", title);
                steps.AddAttribute(seq + 2, "Description", description);
                steps.CloseComponent();
            }

            Step(14, "选择目标", "选导入对象");
            Step(18, "载入数据", "Excel / 数据库");
            Step(22, "字段映射", "字段 ← 源列");
            Step(26, "冲突策略", "重复怎么办");
            Step(30, "执行导入", "查看结果");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses three sequence numbers starting at seq, so callers leave seq to seq+2 free.
    /// </summary>
    private static void RenderIconLabel(RenderTreeBuilder builder, int seq, string icon, string text)
    {
        builder.OpenComponent<AntDesign.Icon>(seq);
        builder.AddAttribute(seq + 1, "Type", icon);
        builder.CloseComponent();
        builder.AddMarkupContent(seq + 2, text);
    }

    private void RenderTargetStep(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(36, "<div class=\"dp-section-title\">选择要导入的资料类型</div>");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "dp-target-grid");
        // Draws one clickable card per entry in ImportTargetType.AllTargets. The key is both the
        // selection value and the small label under the name.
        foreach (var target in ImportTargetType.AllTargets)
        {
            // Copying the key to a local gives each click handler its own value.
            var targetKey = target.Key;
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "dp-target-card " + (SelectedTarget == targetKey ? "selected" : ""));
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTarget(targetKey)));
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "dp-target-name");
            builder.AddContent(44, target.Value);
            builder.CloseElement();
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "dp-target-key");
            builder.AddContent(48, targetKey);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSourceStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "pill-tab-nav dp-source-tab");
        builder.OpenElement(51, "button");
        builder.AddAttribute(52, "type", "button");
        // Two buttons switch the source mode. OnSourceModeChange ignores a click on the tab that
        // is already active.
        builder.AddAttribute(53, "class", SourceMode == "File" ? "pill-tab-btn active" : "pill-tab-btn");
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSourceModeChange("File")));
        builder.AddMarkupContent(55, "📄 Excel 文件");
        builder.CloseElement();
        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "type", "button");
        builder.AddAttribute(59, "class", SourceMode == "Database" ? "pill-tab-btn active" : "pill-tab-btn");
        builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSourceModeChange("Database")));
        builder.AddMarkupContent(61, "🗄 数据库源");
        builder.CloseElement();
        builder.CloseElement();

        // Any mode other than "File" draws the database panel.
        if (SourceMode == "File")
        {
            RenderFileSource(builder);
        }
        else
        {
            RenderDbSource(builder);
        }

        // The preview appears under either source once both headers and rows are loaded, which is
        // also the step-1 condition for Next.
        if (Headers.Count > 0 && Rows.Count > 0)
        {
            RenderPreview(builder);
        }
    }

    private void RenderFileSource(RenderTreeBuilder builder)
    {
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "dp-template-bar");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "dp-template-text");
        builder.AddMarkupContent(66, "📥 ");
        builder.AddContent(67, ImportTargetType.GetDisplayName(SelectedTarget));
        builder.AddMarkupContent(68, " 模板包含字段 ");
        builder.OpenElement(69, "strong");
        // Field counts come from the metadata loaded in SelectTarget.
        builder.AddContent(70, Fields.Count);
        builder.CloseElement();
        builder.AddMarkupContent(71, " 个，必填 ");
        builder.OpenElement(72, "strong");
        builder.AddContent(73, Fields.Count(f => f.IsRequired));
        builder.CloseElement();
        builder.AddMarkupContent(74, " 个");
        builder.CloseElement();
        builder.OpenComponent<AntDesign.Button>(76);
        builder.AddAttribute(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDownloadTemplateClick));
        builder.AddAttribute(78, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(79, "下载模板")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(80, "<div class=\"dp-section-title\">选择要导入的 Excel 文件</div>");
        builder.OpenElement(81, "label");
        builder.AddAttribute(82, "for", "dp-upload");
        // The label's for attribute points at the hidden InputFile's id, so clicking or dropping
        // on the zone opens or feeds the file input.
        builder.AddAttribute(83, "class", "dp-upload-zone " + (UploadedFileName != null ? "has-file" : ""));
        builder.AddAttribute(84, "style", "display:block;");
        builder.AddMarkupContent(85, "<div class=\"dp-upload-icon\">📎</div>");
        if (UploadedFileName == null)
        {
            builder.AddMarkupContent(86, "<div>点击或拖拽文件到此处上传</div>");
            builder.AddMarkupContent(87, "<div class=\"dp-upload-hint\">支持 .xlsx / .xls / .csv 格式，单文件最大 10MB</div>");
        }
        else
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "dp-upload-filename");
            builder.AddMarkupContent(90, "✓ ");
            builder.AddContent(91, UploadedFileName);
            builder.CloseElement();
            builder.AddMarkupContent(93, "<div class=\"dp-upload-hint\">点击重新选择文件</div>");
        }

        builder.CloseElement();
        // The input is hidden and reached through the label above. Its OnChange starts parsing in
        // OnFileSelected.
        builder.OpenComponent<InputFile>(95);
        builder.AddAttribute(96, "id", "dp-upload");
        builder.AddAttribute(97, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
        // The accept list only filters the browser's file picker. The 10 MB limit is enforced in
        // OnFileSelected.
        builder.AddAttribute(98, "accept", ".xlsx,.xls,.csv");
        builder.AddAttribute(99, "style", "display:none;");
        builder.CloseComponent();
    }

    private void RenderDbSource(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(100, "<div class=\"dp-section-title\">第 1 步：选择数据源</div>");
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "dp-db-source-row");
        builder.OpenElement(103, "select");
        builder.AddAttribute(104, "class", "dp-db-source-select");
        // Manual two-way binding. The value is formatted from the string bridge, the onchange
        // binder writes back through SelectedDataSourceIdStr's setter (which resets and reloads
        // tables), and SetUpdatesAttributeName lets Blazor track the value the browser changes.
        builder.AddAttribute(105, "value", BindConverter.FormatValue(SelectedDataSourceIdStr));
        builder.AddAttribute(106, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => SelectedDataSourceIdStr = value), SelectedDataSourceIdStr));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(107, "option");
        builder.AddAttribute(108, "value");
        builder.AddMarkupContent(109, "— 请选择已保存的数据源 —");
        builder.CloseElement();
        foreach (var source in DataSources)
        {
            builder.OpenElement(110, "option");
            builder.AddAttribute(111, "value", source.Id);
            builder.AddContent(112, DataSourceDbType.GetDisplayName(source.DbType));
            builder.AddContent(113, " | ");
            builder.AddContent(114, source.DataSourceName);
            // The use-count suffix only appears when the count is positive.
            builder.AddContent(116, source.UseCount > 0 ? $" (用 {source.UseCount} 次)" : "");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.OpenComponent<AntDesign.Button>(118);
        builder.AddAttribute(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewDataSourceClick));
        builder.AddAttribute(120, "Type", "default");
        builder.AddAttribute(121, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 122, "plus", " 新建数据源")));
        builder.CloseComponent();
        builder.CloseElement();

        // The rest of the panel needs a resolved source record. Without one, the method stops
        // after the selector row.
        var dataSource = CurrentDataSource;
        if (dataSource == null)
        {
            return;
        }

        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "dp-db-source-info");
        builder.OpenElement(127, "span");
        builder.AddAttribute(128, "class", "dp-db-source-info-name");
        builder.OpenComponent<AntDesign.Tag>(129);
        builder.AddAttribute(130, "Color", DbTypeColor(dataSource.DbType));
        builder.AddAttribute(131, "ChildContent", (RenderFragment)(b => b.AddContent(132, DataSourceDbType.GetDisplayName(dataSource.DbType))));
        builder.CloseComponent();
        builder.OpenElement(134, "strong");
        builder.AddContent(135, dataSource.DataSourceName);
        builder.CloseElement();
        builder.CloseElement();
        // The last-test line only shows when a test message exists. The full message goes into the
        // tooltip.
        if (!string.IsNullOrEmpty(dataSource.LastTestMessage))
        {
            builder.OpenElement(136, "span");
            builder.AddAttribute(137, "class", "dp-db-source-info-meta");
            builder.AddAttribute(138, "title", dataSource.LastTestMessage);
            builder.AddMarkupContent(139, "最近测试：");
            // A missing test time is shown as "-". The status symbol is chosen only for the
            // "Success" and "Failed" values.
            builder.AddContent(140, dataSource.LastTestTime?.ToString("MM-dd HH:mm") ?? "-");
            builder.AddContent(141, " ");
            builder.AddContent(142, dataSource.TestStatus == "Success" ? "✓" : dataSource.TestStatus == "Failed" ? "✗" : "");
            builder.CloseElement();
        }

        builder.OpenComponent<AntDesign.Button>(143);
        builder.AddAttribute(144, "Size", "small");
        builder.AddAttribute(145, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTestCurrentDsClick));
        builder.AddAttribute(146, "Loading", DbTesting);
        builder.AddAttribute(147, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 148, "experiment", " 测试连接")));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(152);
        builder.AddAttribute(153, "Size", "small");
        builder.AddAttribute(154, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReloadTablesClick));
        builder.AddAttribute(155, "Loading", DbTablesLoading);
        builder.AddAttribute(156, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 157, "reload", " 刷新表列表")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(160, "<div class=\"dp-section-title\" style=\"margin-top: 12px;\">第 2 步：选择源数据表</div>");
        // Shows one of three things: a spinner while tables load, a hint when the list is empty
        // (including after a load error), or the table selector.
        if (DbTablesLoading)
        {
            builder.AddMarkupContent(161, "<div class=\"dp-db-tables-empty\">⏳ 加载表列表中…</div>");
        }
        else if (SourceTables.Count == 0)
        {
            builder.AddMarkupContent(162, "<div class=\"dp-db-tables-empty\">未找到可用表（连接是否正常？库名是否正确？）</div>");
        }
        else
        {
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "dp-db-table-row");
            builder.OpenElement(165, "select");
            builder.AddAttribute(166, "class", "dp-db-source-select");
            builder.AddAttribute(167, "value", BindConverter.FormatValue(SelectedTableName));
            // The binder passes the chosen value through OnSourceTableSelected, which rejects
            // names that are not in the current list.
            builder.AddAttribute(168, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(OnSourceTableSelected), SelectedTableName));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(169, "option");
            builder.AddAttribute(170, "value");
            builder.AddMarkupContent(171, "— 请选择要导入的表 (");
            builder.AddContent(172, SourceTables.Count);
            builder.AddMarkupContent(173, ") —");
            builder.CloseElement();
            foreach (var table in SourceTables)
            {
                builder.OpenElement(174, "option");
                builder.AddAttribute(175, "value", table.TableName);
                builder.AddContent(176, table.TableName);
                // The estimated row count is only shown when it is positive.
                builder.AddContent(178, table.EstimatedRows > 0 ? $" (~{table.EstimatedRows:N0} 行)" : "");
                builder.AddContent(180, string.IsNullOrEmpty(table.TableComment) ? "" : " — " + table.TableComment);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.OpenComponent<AntDesign.Button>(182);
            builder.AddAttribute(183, "Type", "primary");
            builder.AddAttribute(184, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoadFromDbClick));
            builder.AddAttribute(185, "Loading", DbLoading);
            // The button is disabled while a load is running or when no valid source and table are
            // selected.
            builder.AddAttribute(186, "Disabled", !CanLoadFromDb || DbLoading);
            builder.AddAttribute(187, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 188, "download", " 加载数据预览")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(192, "<div class=\"dp-db-sql-hint\" style=\"margin-top:8px;\">"
                                          + "💡 系统将执行 <code>SELECT * FROM 选中表</code>，最多返回 <strong>50 万行</strong>。"
                                          + "列名建议与 Excel 模板表头一致（或在源库做 <code>VIEW</code> 重命名），可让映射模板跨 Excel/DB 复用。"
                                          + "</div>");
        }
    }

    /// <summary>
    /// Uses sequence numbers seq to seq+5. The label is inserted as markup and the value as text
    /// content.
    /// </summary>
    private static void RenderInfoItem(RenderTreeBuilder builder, int seq, string label, object value)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "dp-file-info-item");
        builder.AddMarkupContent(seq + 2, "<span class=\"dp-file-info-label\">" + label + "</span>");
        builder.OpenElement(seq + 3, "span");
        builder.AddAttribute(seq + 4, "class", "dp-file-info-value");
        builder.AddContent(seq + 5, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "dp-file-info");
        // File mode shows size and hash, and database mode shows the source name. The column and
        // row counts below appear for both.
        if (SourceMode == "File")
        {
            RenderInfoItem(builder, 195, "文件大小:", FormatSize(UploadedFileSize));
            RenderInfoItem(builder, 202, "SHA256:", HashShort);
        }
        else if (CurrentDataSource != null)
        {
            RenderInfoItem(builder, 208, "数据源:", CurrentDataSource.DataSourceName);
        }

        RenderInfoItem(builder, 214, "表头列数:", Headers.Count);
        RenderInfoItem(builder, 221, "数据行数:", Rows.Count);
        // The truncation line only appears after a database load whose result reported truncation.
        if (DbTruncated)
        {
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "dp-file-info-item");
            builder.AddAttribute(229, "style", "color:#ad4e00;");
            builder.AddMarkupContent(230, "<span class=\"dp-file-info-label\">⚠ 已截断:</span>");
            builder.OpenElement(231, "span");
            builder.AddAttribute(232, "class", "dp-file-info-value");
            builder.AddContent(233, DbTruncatedMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The duplicate-file notice is only a warning shown in File mode. It does not block the
        // next step.
        if (SourceMode == "File" && IsDuplicateFile)
        {
            builder.AddMarkupContent(234, "<div class=\"dp-warning\" style=\"margin-top: 12px;\"><span class=\"dp-warning-icon\">ℹ</span>"
                                          + "<div>该文件（按 SHA256）<strong>已经导入过</strong>，请确认是否要再次导入。</div></div>");
        }

        builder.AddMarkupContent(235, "<div class=\"dp-section-title\" style=\"margin-top: 16px;\">数据预览（前 5 行）</div>");
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "dp-preview-table");
        builder.OpenElement(238, "table");
        builder.OpenElement(239, "thead");
        builder.OpenElement(240, "tr");
        foreach (var header in Headers)
        {
            // A header with a non-blank comment shows that comment as a sub-label and tooltip.
            // Otherwise the header name is the tooltip.
            var hasComment = ColumnComments.TryGetValue(header, out var comment) && !string.IsNullOrWhiteSpace(comment);
            builder.OpenElement(241, "th");
            builder.AddAttribute(242, "title", hasComment ? comment! : header);
            builder.OpenElement(243, "div");
            builder.AddContent(244, header);
            builder.CloseElement();
            if (hasComment)
            {
                builder.OpenElement(245, "div");
                builder.AddAttribute(246, "class", "dp-preview-col-comment");
                builder.AddContent(247, comment);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(249, "tbody");
        // Only the first five rows are drawn, however many are loaded, which keeps the render tree
        // small even with 500,000 rows in memory.
        foreach (var row in Rows.Take(5))
        {
            builder.OpenElement(250, "tr");
            foreach (var header in Headers)
            {
                // A row without a value for a header shows an empty cell.
                var cell = row.TryGetValue(header, out var v) ? v : "";
                builder.OpenElement(251, "td");
                builder.AddAttribute(252, "title", cell);
                builder.AddContent(253, cell);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMappingStep(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(254, "<div class=\"dp-section-title\">字段映射</div>");
        builder.OpenElement(255, "div");
        builder.AddAttribute(256, "class", "dp-template-bar");
        // Without any templates, the bar switches to muted grey styling and shows a hint instead
        // of the count.
        builder.AddAttribute(257, "style", "gap:8px;" + (HasAnyTemplate ? "" : " background:#fafafa; border-color:#e8e8e8;"));
        builder.OpenElement(258, "div");
        builder.AddAttribute(259, "class", "dp-template-text");
        builder.AddAttribute(260, "style", "flex: 1 1 auto; min-width: 200px;" + (HasAnyTemplate ? "" : " color:#8c8c8c; font-size:12px;"));
        if (HasAnyTemplate)
        {
            builder.AddMarkupContent(261, "💾 共 ");
            builder.AddContent(262, Templates.Count + CloudTemplates.Count);
            builder.AddMarkupContent(263, " 个映射模板（云端 ");
            builder.AddContent(264, CloudTemplates.Count);
            builder.AddMarkupContent(265, " / 本地 ");
            builder.AddContent(266, Templates.Count);
            builder.AddMarkupContent(267, "），可一键应用");
        }
        else
        {
            builder.AddMarkupContent(268, "💡 暂无模板。可点「同步云端模板」拉取运营预置，或完成导入后把当前映射保存为模板。");
        }

        if (!string.IsNullOrEmpty(CloudSyncMsg))
        {
            builder.OpenElement(269, "span");
            builder.AddAttribute(270, "style", "margin-left:8px; color:#52c41a; font-size:12px;");
            builder.AddContent(271, CloudSyncMsg);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.OpenComponent<AntDesign.Button>(273);
        builder.AddAttribute(274, "Size", "small");
        builder.AddAttribute(275, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncCloudTemplatesClick));
        builder.AddAttribute(276, "Loading", CloudSyncBusy);
        builder.AddAttribute(277, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 278, "cloud-sync", " 同步云端模板")));
        builder.CloseComponent();

        // A native select with only an onchange handler and no bound value. The current choice is
        // shown by putting a selected attribute on the matching option.
        if (HasAnyTemplate)
        {
            builder.OpenElement(281, "select");
            builder.AddAttribute(282, "class", "dp-template-select");
            builder.AddAttribute(283, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNativeTemplateSelectChanged));
            builder.OpenElement(284, "option");
            builder.AddAttribute(285, "value");
            // The placeholder is marked selected when no template id is set, so clearing the
            // selection shows the placeholder again.
            builder.AddAttribute(286, "selected", string.IsNullOrEmpty(SelectedTemplateIdStr));
            builder.AddMarkupContent(287, "— 选择模板 —");
            builder.CloseElement();
            if (CloudTemplates.Count > 0)
            {
                builder.OpenElement(288, "optgroup");
                builder.AddAttribute(289, "label", "云端模板");
                foreach (var tpl in CloudTemplates)
                {
                    // Cloud templates are listed before local ones. Ids are compared as strings
                    // against the same ToString form the bridge property returns.
                    var tplId = tpl.Id.ToString();
                    builder.OpenElement(290, "option");
                    builder.AddAttribute(291, "value", tplId);
                    builder.AddAttribute(292, "selected", tplId == SelectedTemplateIdStr);
                    builder.AddContent(293, tpl.TemplateName);
                    builder.AddMarkupContent(294, "（云端）");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            if (Templates.Count > 0)
            {
                builder.OpenElement(295, "optgroup");
                builder.AddAttribute(296, "label", "我的模板");
                foreach (var tpl in Templates)
                {
                    var tplId = tpl.Id.ToString();
                    builder.OpenElement(297, "option");
                    builder.AddAttribute(298, "value", tplId);
                    builder.AddAttribute(299, "selected", tplId == SelectedTemplateIdStr);
                    // A star marks the local template flagged as default. That is the one
                    // OnFileSelected and OnLoadFromDbClick apply automatically.
                    builder.AddContent(300, tpl.IsDefault ? "★ " : "");
                    builder.AddContent(301, tpl.TemplateName);
                    builder.AddMarkupContent(302, "（用 ");
                    builder.AddContent(303, tpl.UseCount);
                    builder.AddMarkupContent(304, " 次）");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        // The matrix gets the headers, comments, fields, current Mapping and the loaded rows as
        // samples. It reports edits through MappingChanged, which replaces Mapping, so
        // IsMappingDirty sees the change.
        builder.OpenComponent<FieldMappingMatrix>(305);
        builder.AddAttribute(306, "Headers", Headers);
        builder.AddAttribute(307, "ColumnComments", ColumnComments);
        builder.AddAttribute(308, "Fields", Fields);
        builder.AddAttribute(309, "Mapping", Mapping);
        builder.AddAttribute(310, "SampleRows", Rows);
        builder.AddAttribute(311, "MappingChanged", EventCallback.Factory.Create<FieldMapping>(this, new Action<FieldMapping>(m => Mapping = m)));
        builder.CloseComponent();
    }

    private void RenderStrategyStep(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(312, "<div class=\"dp-section-title\">业务键命中已存在记录时如何处理？</div>");
        builder.OpenElement(313, "div");
        builder.AddAttribute(314, "class", "dp-section-title");
        builder.AddAttribute(315, "style", "font-weight: normal; font-size: 13px; color: #595959; margin-bottom: 16px;");
        builder.AddMarkupContent(316, "本目标的业务键：");
        // Fields flagged as business keys are shown as tags, since the strategy choices apply to
        // rows whose business key matches an existing record.
        foreach (var field in Fields.Where(x => x.IsBusinessKey))
        {
            builder.OpenComponent<AntDesign.Tag>(317);
            builder.AddAttribute(318, "Color", "blue");
            builder.AddAttribute(319, "ChildContent", (RenderFragment)(b => b.AddContent(320, field.DisplayName)));
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.OpenElement(321, "div");
        builder.AddAttribute(322, "class", "dp-strategy-grid");
        builder.OpenElement(323, "div");
        builder.AddAttribute(324, "class", "dp-strategy-card " + (Strategy == ImportConflictStrategy.UpsertSkip ? "selected" : ""));
        // Clicking a card sets Strategy, and the event causes a re-render that moves the selected
        // style.
        builder.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Strategy = ImportConflictStrategy.UpsertSkip));
        builder.AddMarkupContent(326, "<div class=\"dp-strategy-name\">⏭ 跳过已存在</div>");
        builder.AddMarkupContent(327, "<div class=\"dp-strategy-desc\">业务键已存在的记录不做任何修改，跳过该行；新记录正常新增。<br>适合<strong>增量补录</strong>场景。</div>");
        builder.CloseElement();
        // The overwrite option is static markup with no click handler, so it cannot be selected
        // here.
        builder.AddMarkupContent(329, "<div class=\"dp-strategy-card disabled\" title=\"该策略暂未开放，正在评估中\">"
                                      + "<div class=\"dp-strategy-name\">🔄 覆盖已存在 <span class=\"dp-strategy-badge\">暂未开放</span></div>"
                                      + "<div class=\"dp-strategy-desc\">业务键已存在的记录按 Excel 内容<strong>整行更新</strong>，新记录正常新增。<br>适合<strong>批量修改</strong>场景。</div></div>");
        builder.OpenElement(330, "div");
        builder.AddAttribute(331, "class", "dp-strategy-card " + (Strategy == ImportConflictStrategy.AbortBatch ? "selected" : ""));
        builder.AddAttribute(332, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Strategy = ImportConflictStrategy.AbortBatch));
        builder.AddMarkupContent(333, "<div class=\"dp-strategy-name\">🚫 整批中止</div>");
        builder.AddMarkupContent(334, "<div class=\"dp-strategy-desc\">发现任意一条业务键冲突 → 整批<strong>不写入任何数据</strong>。<br>适合<strong>初次导入</strong>且要求绝对干净的场景。</div>");
        builder.CloseElement();
        builder.CloseElement();

        // The options section only appears when the target defines row filters.
        if (RowFilters.Count > 0)
        {
            builder.AddMarkupContent(335, "<div class=\"dp-section-title\" style=\"margin-top: 24px;\">导入选项</div>");
            builder.OpenElement(336, "div");
            builder.AddAttribute(337, "class", "dp-row-filters");
            foreach (var filter in RowFilters)
            {
                var key = filter.Key;
                var isChecked = RowFilterValues.TryGetValue(key, out var enabled) && enabled;
                builder.OpenElement(338, "label");
                builder.AddAttribute(339, "class", "dp-row-filter-item");
                builder.AddAttribute(340, "title", filter.Description);
                builder.OpenElement(341, "input");
                builder.AddAttribute(342, "type", "checkbox");
                builder.AddAttribute(343, "checked", isChecked);
                // The key is captured per filter. A null event value counts as unchecked before
                // being stored in RowFilterValues.
                builder.AddAttribute(344, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(e => OnRowFilterChange(key, (bool)(e.Value ?? false)))));
                builder.CloseElement();
                builder.OpenElement(346, "span");
                builder.AddAttribute(347, "class", "dp-row-filter-label");
                builder.AddContent(348, filter.DisplayName);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(filter.Description))
                {
                    builder.OpenElement(349, "span");
                    builder.AddAttribute(350, "class", "dp-row-filter-desc");
                    builder.AddContent(351, filter.Description);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    private void RenderResultStep(RenderTreeBuilder builder, ImportBatchResult result)
    {
        builder.OpenComponent<ImportResultBanner>(352);
        builder.AddAttribute(353, "Result", result);
        builder.AddAttribute(354, "ShowResetButton", true);
        builder.AddAttribute(355, "OnViewDetail", EventCallback.Factory.Create<string>(this, OnViewBatchDetailClick));
        builder.AddAttribute(356, "OnReset", EventCallback.Factory.Create(this, OnResetClick));
        builder.CloseComponent();

        // The save-template card only appears when the run added or overwrote at least one row.
        if (result.SuccessCount > 0 || result.OverwriteCount > 0)
        {
            RenderSaveTemplateCard(builder);
        }

        if (result.FailedCount > 0)
        {
            builder.AddMarkupContent(444, "<div class=\"dp-section-title\" style=\"margin-top: 16px;\">失败行明细（前 20 条）</div>");
            builder.OpenElement(445, "div");
            builder.AddAttribute(446, "class", "dp-preview-table dp-error-table");
            builder.OpenElement(447, "table");
            builder.AddMarkupContent(448, "<thead><tr><th style=\"width: 80px;\">行号</th>"
                                          + "<th style=\"width: 140px;\">错误类型</th>"
                                          + "<th>错误信息</th></tr></thead>");
            builder.OpenElement(449, "tbody");
            // Lists at most the first 20 failed rows from the result, with their row index, error
            // type and message as the result gives them.
            foreach (var row in result.Rows.Where(x => x.Status == ImportRowStatus.Failed).Take(20))
            {
                builder.OpenElement(450, "tr");
                builder.OpenElement(451, "td");
                builder.AddContent(452, row.RowIndex);
                builder.CloseElement();
                builder.OpenElement(454, "td");
                builder.AddContent(455, row.ErrorType);
                builder.CloseElement();
                builder.OpenElement(457, "td");
                builder.AddAttribute(458, "class", "dp-error-msg");
                builder.AddContent(459, row.ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void RenderSaveTemplateCard(RenderTreeBuilder builder)
    {
        // Picks one of four views in this order: a confirmation after save or update, a note that
        // the local template was applied without changes, update and save-as-new buttons for a
        // changed local template, and otherwise the name form. Cloud templates are not in
        // Templates, so they always end up at the form.
        var hasTemplate = SelectedTemplateId.HasValue && SelectedTemplateId.Value != Guid.Empty;
        // Only local templates are searched, so a selected cloud template gives null here.
        var currentTpl = hasTemplate ? Templates.FirstOrDefault(t => t.Id == SelectedTemplateId!.Value) : null;
        var dirty = IsMappingDirty();

        builder.OpenElement(357, "div");
        builder.AddAttribute(358, "class", "dp-save-tpl-card");
        builder.AddAttribute(359, "style", "margin-top: 16px;");
        if (TemplateSavedThisRound)
        {
            builder.OpenElement(360, "div");
            builder.AddAttribute(361, "class", "dp-save-tpl-done");
            builder.AddMarkupContent(362, "✅ ");
            builder.AddContent(363, SavedTplActionText);
            builder.AddMarkupContent(364, " 模板「");
            builder.OpenElement(365, "strong");
            builder.AddContent(366, SavedTplName);
            builder.CloseElement();
            builder.AddMarkupContent(367, "」");
            builder.AddContent(368, SaveTplIsDefault ? "（默认模板）" : "");
            builder.CloseElement();
        }
        else if (hasTemplate && currentTpl != null && !currentTpl.IsCloud && !dirty && !SaveAsNewMode)
        {
            // Shown when the applied local template matches the snapshot and the user has not
            // opened the save-as-new form.
            builder.OpenElement(369, "div");
            builder.AddAttribute(370, "class", "dp-save-tpl-clean");
            builder.AddMarkupContent(371, "✅ 已应用模板「");
            builder.OpenElement(372, "strong");
            builder.AddContent(373, currentTpl.TemplateName);
            builder.CloseElement();
            builder.AddMarkupContent(374, "」 —— 本次未修改映射，无需另存");
            builder.CloseElement();
        }
        else if (hasTemplate && currentTpl != null && !currentTpl.IsCloud && !SaveAsNewMode)
        {
            // The name is copied to a local for the button label lambda below.
            var templateName = currentTpl.TemplateName;
            builder.OpenElement(375, "div");
            builder.AddAttribute(376, "class", "dp-save-tpl-header");
            builder.AddMarkupContent(377, "✏ 已应用模板「");
            builder.OpenElement(378, "strong");
            builder.AddContent(379, templateName);
            builder.CloseElement();
            builder.AddMarkupContent(380, "」，本次有调整 ");
            builder.AddMarkupContent(381, "<span class=\"dp-save-tpl-hint\">把调整同步回原模板，或另存为新模板</span>");
            builder.CloseElement();
            builder.OpenElement(383, "div");
            builder.AddAttribute(384, "class", "dp-save-tpl-actions");
            builder.OpenComponent<AntDesign.Button>(385);
            builder.AddAttribute(386, "Type", "primary");
            builder.AddAttribute(387, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpdateTemplateClick));
            builder.AddAttribute(388, "Loading", SaveTplBusy);
            builder.AddAttribute(389, "ChildContent", (RenderFragment)(b =>
            {
                RenderIconLabel(b, 390, "save", " 更新模板「");
                b.AddContent(393, templateName);
                b.AddMarkupContent(394, "」");
            }));
            builder.CloseComponent();
            builder.OpenComponent<AntDesign.Button>(396);
            builder.AddAttribute(397, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSwitchToSaveAsNewClick));
            builder.AddAttribute(398, "Disabled", SaveTplBusy);
            builder.AddAttribute(399, "ChildContent", (RenderFragment)(b => RenderIconLabel(b, 400, "copy", " 另存为新模板…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "dp-save-tpl-header");
            builder.AddMarkupContent(405, "💾 ");
            // The header wording depends on whether the form was opened through "save as new" or
            // appears because no local template applies.
            builder.AddContent(406, SaveAsNewMode ? "另存为新模板" : "把本次字段映射保存为模板？");
            builder.AddMarkupContent(408, " <span class=\"dp-save-tpl-hint\">下次导入同类型 Excel 时一键复用这套映射</span>");
            builder.CloseElement();
            builder.OpenElement(410, "div");
            builder.AddAttribute(411, "class", "dp-save-tpl-form");
            builder.OpenComponent<AntDesign.Input<string>>(412);
            builder.AddAttribute(413, "Placeholder", "输入模板名称，如：经销商A标准映射");
            builder.AddAttribute(414, "Style", "flex: 1 1 240px; min-width: 240px;");
            builder.AddAttribute(415, "MaxLength", 64);
            builder.AddAttribute(416, "Value", SaveTplName);
            builder.AddAttribute(417, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => SaveTplName = value)));
            // AntDesign's Input gets a ValueExpression next to Value and ValueChanged, as
            // component two-way binding expects.
            builder.AddAttribute(418, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => SaveTplName));
            builder.CloseComponent();
            builder.OpenElement(420, "label");
            builder.AddAttribute(421, "style", "display:flex; align-items:center; gap:4px; font-size:13px; color:#595959; cursor:pointer;");
            builder.OpenElement(422, "input");
            builder.AddAttribute(423, "type", "checkbox");
            // The checkbox is bound by hand: checked is formatted from SaveTplIsDefault and the
            // change binder writes the new bool back.
            builder.AddAttribute(424, "checked", BindConverter.FormatValue(SaveTplIsDefault));
            builder.AddAttribute(425, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => SaveTplIsDefault = value), SaveTplIsDefault));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(427, "span");
            builder.AddMarkupContent(428, "设为「");
            builder.AddContent(429, ImportTargetType.GetDisplayName(SelectedTarget));
            builder.AddMarkupContent(430, "」默认模板");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<AntDesign.Button>(432);
            builder.AddAttribute(433, "Type", "primary");
            builder.AddAttribute(434, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveTemplateClick));
            builder.AddAttribute(435, "Loading", SaveTplBusy);
            builder.AddAttribute(436, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(437, "保存为模板")));
            builder.CloseComponent();
            // Cancel only appears in save-as-new mode and returns to the update/save-as-new
            // buttons.
            if (SaveAsNewMode)
            {
                builder.OpenComponent<AntDesign.Button>(438);
                builder.AddAttribute(439, "Type", "link");
                builder.AddAttribute(440, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelSaveAsNewClick));
                builder.AddAttribute(441, "Disabled", SaveTplBusy);
                builder.AddAttribute(442, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(443, "取消")));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(460, "div");
        builder.AddAttribute(461, "class", "dp-step-footer");
        builder.OpenComponent<AntDesign.Button>(462);
        builder.AddAttribute(463, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrevClick));
        // Previous is disabled on the first step and while an import is running.
        builder.AddAttribute(464, "Disabled", CurrentStep == 0 || Importing);
        builder.AddAttribute(465, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(466, "上一步")));
        builder.CloseComponent();
        // Steps 0 to 2 show Next. Step 3 shows the start button, and PermView only displays it
        // under its "Import" action.
        if (CurrentStep < 3)
        {
            builder.OpenComponent<AntDesign.Button>(467);
            builder.AddAttribute(468, "Type", "primary");
            builder.AddAttribute(469, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextClick));
            builder.AddAttribute(470, "Disabled", !CanNext);
            builder.AddAttribute(471, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(472, "下一步")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PermView>(473);
            builder.AddAttribute(474, "Action", "Import");
            builder.AddAttribute(475, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(476);
                perm.AddAttribute(477, "Type", "primary");
                perm.AddAttribute(478, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExecuteClick));
                perm.AddAttribute(479, "Loading", Importing);
                // Step 3's CanNext is always true, so this disables the button only while an
                // import is running.
                perm.AddAttribute(480, "Disabled", !CanNext || Importing);
                perm.AddAttribute(481, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(482, "开始导入")));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderBusyOverlay(RenderTreeBuilder builder)
    {
        // Falls back to 0 percent until the first progress report arrives.
        var percent = ImportProgressState?.Percent ?? 0;

        builder.OpenElement(487, "div");
        builder.AddAttribute(488, "class", "dp-busy-overlay");
        builder.OpenElement(489, "div");
        builder.AddAttribute(490, "class", "dp-busy-card");
        builder.AddMarkupContent(491, "<div class=\"dp-busy-spinner\"></div>");
        builder.OpenElement(492, "div");
        builder.AddAttribute(493, "class", "dp-busy-title");
        builder.AddContent(494, string.IsNullOrEmpty(ImportProgressState?.Phase) ? "正在导入" : ImportProgressState!.Phase);
        // The done/total counter only appears once the progress report has a positive total.
        if (ImportProgressState != null && ImportProgressState.Total > 0)
        {
            builder.OpenElement(495, "span");
            builder.AddContent(496, ImportProgressState.Done.ToString("N0"));
            builder.AddContent(497, " / ");
            builder.AddContent(498, ImportProgressState.Total.ToString("N0"));
            builder.AddMarkupContent(499, " 条");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.OpenElement(501, "div");
        builder.AddAttribute(502, "class", "dp-busy-bar");
        builder.OpenElement(503, "div");
        builder.AddAttribute(504, "class", "dp-busy-bar-fill");
        // The bar width comes straight from the reported percent. For example, 37 gives
        // "width:37%;".
        builder.AddAttribute(505, "style", "width:" + percent + "%;");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(507, "div");
        builder.AddAttribute(508, "class", "dp-busy-hint");
        builder.AddAttribute(509, "style", "margin-top:8px;");
        builder.AddContent(510, percent);
        builder.AddMarkupContent(511, "% · 本次共 ");
        // Rows is still filled during the run and is only cleared in OnExecuteClick's finally
        // block, so this shows the full batch size.
        builder.AddContent(512, Rows.Count.ToString("N0"));
        builder.AddMarkupContent(513, " 条");
        builder.CloseElement();
        builder.AddMarkupContent(515, "<div class=\"dp-busy-hint\" style=\"margin-top:6px;\">大数据量导入需要一些时间，请耐心等待，<strong>切勿关闭或刷新页面</strong>。</div>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Page-scoped CSS that BuildRenderTree adds as raw markup on each render. The class names here
    /// match the ones used in the render methods.
    /// </summary>
    private const string PageStyles = @"<style>
    /* 滚动容器：占满 frame-content 剩余高度，溢出垂直滚动 */
    .dp-scroll { flex: 1; min-height: 0; overflow-y: auto; width: 100%; }
    .dp-page { padding: 20px 24px; max-width: 1200px; margin: 0 auto; }
    .dp-warning {
        display: flex; gap: 12px; padding: 12px 16px;
        background: #fff7e6; border: 1px solid #ffd591;
        border-radius: 6px; color: #ad4e00;
        margin-bottom: 20px; line-height: 1.6;
    }
    .dp-warning-icon { font-size: 18px; flex: 0 0 auto; }
    .dp-steps { padding: 8px 24px; background: #fff; border-radius: 6px; border: 1px solid #e8e8e8; margin-bottom: 20px; }
    .dp-step-body { background: #fff; border-radius: 6px; border: 1px solid #e8e8e8; padding: 24px; margin-bottom: 16px; min-height: 320px; }
    .dp-step-footer { display: flex; gap: 12px; justify-content: flex-end; padding: 16px 0; }

    .dp-target-grid { display: grid; grid-template-columns: repeat(4, 1fr); gap: 12px; }
    .dp-target-card {
        padding: 16px; border: 1px solid #e8e8e8; border-radius: 8px;
        cursor: pointer; transition: all 0.2s; background: #fff; text-align: center;
    }
    .dp-target-card:hover { border-color: #1890ff; transform: translateY(-2px); box-shadow: 0 4px 12px rgba(0,0,0,0.06); }
    .dp-target-card.selected { border-color: #1890ff; background: #e6f7ff; }
    .dp-target-name { font-size: 14px; font-weight: 600; color: #262626; }
    .dp-target-key { font-size: 11px; color: #8c8c8c; margin-top: 4px; }

    .dp-upload-zone {
        border: 2px dashed #d9d9d9; border-radius: 8px; padding: 40px; text-align: center;
        background: #fafafa; cursor: pointer; transition: all 0.2s;
    }
    .dp-upload-zone:hover { border-color: #1890ff; background: #e6f7ff; }
    .dp-upload-zone.has-file { background: #f6ffed; border-color: #52c41a; border-style: solid; }
    .dp-upload-icon { font-size: 36px; color: #1890ff; }
    .dp-upload-hint { font-size: 13px; color: #8c8c8c; margin-top: 8px; }
    .dp-upload-filename { font-size: 14px; font-weight: 500; color: #262626; margin-top: 6px; }
    .dp-file-info { display: flex; gap: 16px; flex-wrap: wrap; margin-top: 16px; padding: 12px; background: #f5f5f5; border-radius: 6px; font-size: 12px; }
    .dp-file-info-item { display: flex; gap: 4px; }
    .dp-file-info-label { color: #8c8c8c; }
    .dp-file-info-value { color: #262626; font-weight: 500; }

    .dp-template-bar { display: flex; align-items: center; justify-content: space-between; padding: 10px 14px; background: #f0f9ff; border: 1px solid #91d5ff; border-radius: 6px; margin-bottom: 16px; }
    .dp-template-text { font-size: 13px; color: #096dd9; }
    .dp-template-select {
        height: 32px; padding: 4px 8px;
        border: 1px solid #d9d9d9; border-radius: 4px;
        background: #fff; font-size: 13px; color: #262626;
        min-width: 240px; cursor: pointer;
        transition: border-color 0.2s;
    }
    .dp-template-select:hover { border-color: #1890ff; }
    .dp-template-select:focus { border-color: #1890ff; outline: none; box-shadow: 0 0 0 2px rgba(24,144,255,0.2); }

    .dp-section-title { font-size: 14px; font-weight: 600; color: #262626; margin-bottom: 12px; }
    .dp-strategy-grid { display: grid; grid-template-columns: repeat(3, 1fr); gap: 12px; }
    .dp-strategy-card { padding: 16px; border: 1px solid #e8e8e8; border-radius: 8px; cursor: pointer; transition: all 0.2s; background: #fff; }
    .dp-strategy-card:hover { border-color: #1890ff; }
    .dp-strategy-card.selected { border-color: #1890ff; background: #e6f7ff; }
    .dp-strategy-card.disabled {
        cursor: not-allowed; background: #f5f5f5; border-color: #d9d9d9; opacity: 0.55;
        position: relative;
    }
    .dp-strategy-card.disabled:hover { border-color: #d9d9d9; }
    .dp-strategy-card.disabled .dp-strategy-name,
    .dp-strategy-card.disabled .dp-strategy-desc { color: #8c8c8c; }
    .dp-row-filters {
        display: flex; flex-direction: column; gap: 10px;
        padding: 12px 16px; background: #fafafa; border: 1px solid #e8e8e8; border-radius: 6px;
    }
    .dp-row-filter-item {
        display: flex; align-items: center; gap: 8px; cursor: pointer; font-size: 13px; color: #262626;
    }
    .dp-row-filter-item input[type=""checkbox""] {
        cursor: pointer; width: 14px; height: 14px;
    }
    .dp-row-filter-label { font-weight: 500; }
    .dp-row-filter-desc { color: #8c8c8c; font-size: 12px; margin-left: 4px; }
    .dp-strategy-badge {
        display: inline-block; margin-left: 6px; padding: 1px 8px;
        font-size: 11px; font-weight: normal; line-height: 18px;
        background: #fafafa; color: #8c8c8c; border: 1px solid #d9d9d9; border-radius: 10px;
        vertical-align: middle;
    }
    .dp-strategy-name { font-size: 14px; font-weight: 600; color: #262626; }
    .dp-strategy-desc { font-size: 12px; color: #595959; margin-top: 6px; line-height: 1.5; }

    .dp-preview-table { max-height: 360px; overflow: auto; border: 1px solid #e8e8e8; border-radius: 6px; margin-top: 12px; background: #fff; }
    .dp-preview-table table { border-collapse: collapse; font-size: 12px; min-width: max-content; }
    .dp-preview-table th {
        background: #fafafa; padding: 8px 12px; border-right: 1px solid #f0f0f0; border-bottom: 1px solid #e8e8e8;
        text-align: left; font-weight: 600; color: #595959;
        position: sticky; top: 0; z-index: 1;
        white-space: nowrap; min-width: 90px;
    }
    .dp-preview-table td {
        padding: 6px 12px; border-right: 1px solid #f5f5f5; border-bottom: 1px solid #f0f0f0;
        color: #262626; white-space: nowrap;
        max-width: 240px; overflow: hidden; text-overflow: ellipsis;
    }
    .dp-preview-table tr:hover td { background: #fafafa; }
    .dp-preview-col-comment {
        font-size: 11px;
        font-weight: normal;
        color: #8c8c8c;
        margin-top: 2px;
        white-space: nowrap;
    }

    /* 结果页保存模板区 */
    .dp-save-tpl-card {
        background: #f0f9ff; border: 1px solid #91d5ff; border-radius: 6px;
        padding: 14px 16px;
    }
    .dp-save-tpl-header {
        font-size: 14px; font-weight: 600; color: #096dd9; margin-bottom: 10px;
        display: flex; align-items: center; gap: 8px; flex-wrap: wrap;
    }
    .dp-save-tpl-hint { font-size: 12px; font-weight: normal; color: #595959; }
    .dp-save-tpl-form { display: flex; gap: 10px; align-items: center; flex-wrap: wrap; }
    .dp-save-tpl-done { font-size: 13px; color: #389e0d; padding: 6px 0; }
    .dp-save-tpl-clean { font-size: 13px; color: #389e0d; padding: 6px 0; line-height: 1.5; }
    .dp-save-tpl-actions { display: flex; gap: 8px; align-items: center; flex-wrap: wrap; margin-top: 4px; }

    /* 全屏进度遮罩 */
    .dp-busy-overlay {
        position: fixed; inset: 0; z-index: 9999;
        background: rgba(0, 0, 0, 0.45);
        display: flex; align-items: center; justify-content: center;
        backdrop-filter: blur(2px);
    }
    .dp-busy-card {
        background: #fff; border-radius: 12px; padding: 28px 36px;
        box-shadow: 0 12px 40px rgba(0, 0, 0, 0.2);
        text-align: center; min-width: 320px; max-width: 480px;
    }
    .dp-busy-spinner {
        width: 44px; height: 44px; margin: 0 auto 18px;
        border: 4px solid #e6f7ff;
        border-top-color: #1890ff;
        border-radius: 50%;
        animation: dp-busy-spin 0.9s linear infinite;
    }
    @keyframes dp-busy-spin {
        from { transform: rotate(0deg); }
        to   { transform: rotate(360deg); }
    }
    .dp-busy-title { font-size: 16px; font-weight: 600; color: #262626; margin-bottom: 8px; }
    .dp-busy-hint { font-size: 12px; color: #595959; line-height: 1.6; }
    .dp-busy-bar {
        width: 100%; height: 10px; margin-top: 4px;
        background: #e6f7ff; border-radius: 6px; overflow: hidden;
    }
    .dp-busy-bar-fill {
        height: 100%; background: linear-gradient(90deg, #1890ff, #36cfc9);
        border-radius: 6px; transition: width 0.25s ease;
    }
    /* 横向滚动条更明显 */
    .dp-preview-table::-webkit-scrollbar { height: 10px; width: 10px; }
    .dp-preview-table::-webkit-scrollbar-thumb { background: #c1c1c1; border-radius: 5px; }
    .dp-preview-table::-webkit-scrollbar-thumb:hover { background: #a1a1a1; }
    .dp-preview-table::-webkit-scrollbar-track { background: #f5f5f5; }

    /* ── 数据源 Tab + DB 表单 ─────────────────────── */
    .dp-source-tab { margin-bottom: 16px; }

    .dp-db-source-row {
        display: flex; gap: 8px; align-items: center;
        padding: 10px 14px; background: #f0f9ff;
        border: 1px solid #91d5ff; border-radius: 6px;
        margin-bottom: 12px; flex-wrap: wrap;
    }
    .dp-db-source-select {
        flex: 1 1 220px; min-width: 220px;
        height: 32px; padding: 4px 10px;
        border: 1px solid #d9d9d9; border-radius: 4px;
        background: #fff; font-size: 13px; color: #262626;
        cursor: pointer;
        transition: border-color 0.2s;
    }
    .dp-db-source-select:hover { border-color: #1890ff; }
    .dp-db-source-select:focus { border-color: #1890ff; outline: none; box-shadow: 0 0 0 2px rgba(24,144,255,0.2); }
    .dp-db-link {
        color: #1890ff; font-size: 13px; text-decoration: none;
        display: inline-flex; align-items: center; gap: 4px;
        padding: 4px 8px;
    }
    .dp-db-link:hover { color: #096dd9; text-decoration: underline; }

    .dp-db-source-info {
        display: flex; gap: 12px; align-items: center; flex-wrap: wrap;
        padding: 8px 12px; background: #fafafa;
        border: 1px solid #f0f0f0; border-radius: 6px;
        margin-bottom: 12px;
    }
    .dp-db-source-info-name { display: inline-flex; align-items: center; gap: 6px; font-size: 13px; }
    .dp-db-source-info-meta { font-size: 12px; color: #8c8c8c; }

    .dp-db-sql-input {
        width: 100%;
        padding: 10px 14px;
        border: 1px solid #d9d9d9; border-radius: 6px;
        font-family: Consolas, 'Courier New', monospace; font-size: 13px;
        line-height: 1.55; color: #262626;
        background: #fafafa; resize: vertical;
        transition: border-color 0.2s, box-shadow 0.2s, background 0.2s;
    }
    .dp-db-sql-input:focus { outline: none; border-color: #1890ff; box-shadow: 0 0 0 2px rgba(24,144,255,0.2); background: #fff; }

    .dp-db-sql-hint {
        font-size: 12px; color: #595959;
        background: #fffbe6; border: 1px solid #ffe58f; border-radius: 4px;
        padding: 8px 12px; margin-top: 8px; line-height: 1.6;
    }
    .dp-db-sql-hint code { background: #fff; padding: 1px 5px; border-radius: 3px; font-size: 11px; color: #c41d7f; }

    .dp-db-actions { margin-top: 14px; display: flex; gap: 8px; justify-content: center; }

    .dp-db-table-row {
        display: flex; gap: 8px; align-items: center;
        padding: 10px 14px; background: #f6ffed;
        border: 1px solid #b7eb8f; border-radius: 6px;
        flex-wrap: wrap;
    }
    .dp-db-tables-empty {
        padding: 16px; background: #fafafa;
        border: 1px dashed #d9d9d9; border-radius: 6px;
        text-align: center; color: #8c8c8c; font-size: 13px;
    }

    /* 失败行明细表格：撑满宽度 + 错误信息列允许换行完整显示 */
    .dp-error-table table { width: 100%; min-width: 0; table-layout: fixed; }
    .dp-error-table th, .dp-error-table td { vertical-align: top; }
    .dp-error-table .dp-error-msg {
        max-width: none; white-space: normal; word-break: break-word;
        line-height: 1.55; padding: 8px 12px;
    }
</style>";

    // ── 事件 ────────────────────────────────────────────

    /// <summary>
    /// 选择导入对象类型
    /// </summary>
    private void SelectTarget(string targetKey)
    {
        // Only target-related metadata and cloud templates change here. Previously loaded Headers,
        // Rows and Mapping stay as they are when the user comes back to step 0 and picks another
        // target.
        SelectedTarget = targetKey;
        // 选定新目标类型后清空云端模板，由用户点「同步云端模板」按需拉取（按 TargetType 过滤）
        CloudTemplates = new List<DataImportMappingTemplateDto>();
        CloudSyncMsg = null;

        try
        {
            // If either metadata call throws, the error is shown and anything assigned before the
            // throw stays, so Fields may be new while RowFilters is still the old list.
            Fields = ImportService.GetFieldMetadata(targetKey);
            RowFilters = ImportService.GetRowFilters(targetKey);
            // 用元数据里的默认值初始化
            RowFilterValues = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in RowFilters)
            {
                RowFilterValues[f.Key] = f.DefaultEnabled;
            }
        }
        catch (Exception ex)
        {
            Message.Error($"加载字段元数据失败：{ex.Message}");
        }
    }

    /// <summary>
    /// 切换某个行级过滤复选框
    /// </summary>
    private void OnRowFilterChange(string key, bool enabled)
    {
        // Keys come from the current target's filter metadata, captured per checkbox while
        // rendering.
        RowFilterValues[key] = enabled;
    }

    /// <summary>
    /// 文件选择事件
    /// </summary>
    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            // A change event without a file returns without touching the current data.
            var file = e.File;
            if (file == null)
            {
                return;
            }

            // 10MB 限制
            const long maxSize = 10 * 1024 * 1024;
            // The limit is 10 × 1024 × 1024 = 10,485,760 bytes. The reported size is checked
            // first, and the same limit goes to OpenReadStream, which refuses to read past it.
            if (file.Size > maxSize)
            {
                await Message.Error("文件超过 10MB 上限");
                return;
            }

            // 重置
            Rows = new List<Dictionary<string, string>>();
            Headers = new List<string>();
            Result = null;

            // The stream is disposed when the method returns, after ParseAsync has read it.
            using var stream = file.OpenReadStream(maxSize);
            var parseResult = await ImportService.ParseAsync(stream, SelectedTarget, file.Name);

            Headers = parseResult.Headers;
            Rows = parseResult.Rows;
            // The parser may return no comments, so an empty case-insensitive dictionary takes
            // their place.
            ColumnComments = parseResult.ColumnComments ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            UploadedFileName = file.Name;
            UploadedFileSize = parseResult.FileSize;
            UploadedFileHash = parseResult.FileHash;
            IsDuplicateFile = parseResult.IsDuplicateFile;
            // The parser's automatic mapping replaces Mapping outright. Applying a default
            // template below can replace it again.
            Mapping = parseResult.AutoMapping;

            // 加载映射模板（每次都重新查询）
            Templates = await ImportService.GetImportTemplatesAsync(SelectedTarget);

            // 自动选中默认模板并应用其字段映射
            var defaultTpl = Templates.FirstOrDefault(t => t.IsDefault);
            // Only the first template flagged as default is applied. ApplyTemplate also sets
            // SelectedTemplateId and the dirty-check snapshot.
            if (defaultTpl != null)
            {
                ApplyTemplate(defaultTpl);
            }

            // The success message reports the total number of parsed rows, not just the five in
            // the preview.
            await Message.Info($"成功解析 {Rows.Count} 行数据");
        }
        catch (Exception ex)
        {
            await Message.Error($"文件解析失败：{ex.Message}");
        }
    }

    /// <summary>
    /// 切换「Excel 文件」/「数据库源」数据源模式
    /// </summary>
    private async Task OnSourceModeChange(string mode)
    {
        // Returning early keeps a click on the tab that is already active from wiping the loaded
        // data.
        if (SourceMode == mode)
        {
            return;
        }

        SourceMode = mode;
        // 清掉另一种模式的残留数据，避免切过去后还看到上一种的预览
        Headers = new List<string>();
        Rows = new List<Dictionary<string, string>>();
        ColumnComments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Mapping is reset together with the data, so the automatic mapping from the other source
        // does not carry over. The selected data source id and table name are kept.
        Mapping = new FieldMapping();
        UploadedFileName = null;
        UploadedFileSize = 0;
        UploadedFileHash = string.Empty;
        IsDuplicateFile = false;
        ResetDbLoadResult();

        if (mode == "Database")
        {
            // The source list is reloaded every time the user enters Database mode.
            await LoadDataSourcesAsync();
        }
    }

    /// <summary>
    /// 加载当前租户的数据源列表
    /// </summary>
    private async Task LoadDataSourcesAsync()
    {
        try
        {
            DataSources = await DsManager.GetListAsync(null);
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据源列表失败：{ex.Message}");
        }
    }

    /// <summary>
    /// 「+ 新建数据源」按钮：打开数据源编辑弹窗（新建模式）。
    /// </summary>
    private async Task OnNewDataSourceClick()
    {
        // The reference is null until the modal has been rendered once.
        if (UcDataSourceModal == null)
        {
            return;
        }

        await UcDataSourceModal.OpenForNewAsync();
    }

    /// <summary>
    /// 数据源弹窗保存成功回调 — 当前页刷新数据源列表并自动选中新建/修改项，
    /// 然后重新加载表清单。回调参数 newId 是保存后的数据源 Id。
    /// </summary>
    private async Task OnDataSourceSavedAsync(Guid newId)
    {
        // The list is reloaded before the id is selected so CurrentDataSource can resolve a newly
        // created source. StateHasChanged draws the selection before the table list finishes
        // loading.
        await LoadDataSourcesAsync();
        SelectedDataSourceId = newId;
        SourceTables = new List<DataSourceTableInfo>();
        SelectedTableName = string.Empty;
        StateHasChanged();
        await LoadTablesAsync(newId);
    }

    /// <summary>
    /// 加载指定数据源下的「源数据表」清单。
    /// 用户从下拉框里选一张表，再点「加载数据预览」按钮。
    /// </summary>
    private async Task LoadTablesAsync(Guid dataSourceId)
    {
        // The flag is set and the page re-rendered before the first await so the spinner shows.
        // That matters when this is started from the bridge setter without an event to trigger a
        // render.
        DbTablesLoading = true;
        SourceTables = new List<DataSourceTableInfo>();
        StateHasChanged();
        try
        {
            var tables = await DsManager.ListTablesAsync(dataSourceId, string.Empty, null, default);
            // The table list is only replaced when the call succeeds. After a failure it stays at
            // the empty list set above.
            SourceTables = tables;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载表列表失败：{ex.Message}");
        }
        finally
        {
            DbTablesLoading = false;
            // This final render is what shows the loaded tables when the method was started from a
            // property setter rather than awaited from an event handler.
            StateHasChanged();
        }
    }

    /// <summary>
    /// 「刷新表列表」按钮
    /// </summary>
    private async Task OnReloadTablesClick()
    {
        if (!SelectedDataSourceId.HasValue)
        {
            return;
        }

        await LoadTablesAsync(SelectedDataSourceId.Value);
    }

    /// <summary>
    /// 「测试连接」按钮（DB 模式专用）：用当前选中的数据源做一次连接检测。
    /// </summary>
    private async Task OnTestCurrentDsClick()
    {
        if (!SelectedDataSourceId.HasValue)
        {
            return;
        }

        // Blazor re-renders at the handler's first incomplete await, so the test button shows its
        // loading state while the test runs.
        DbTesting = true;
        try
        {
            var result = await DsManager.TestConnectionAsync(new TestDataSourceParam { Id = SelectedDataSourceId });
            if (result.Ok)
            {
                // The message includes the elapsed milliseconds, plus the server version when the
                // result has one.
                await Message.Success($"连接成功 ({result.ElapsedMs}ms){(string.IsNullOrEmpty(result.ServerVersion) ? "" : " — " + result.ServerVersion)}");
            }
            else
            {
                await Message.Error($"连接失败：{result.Message}");
            }
            // 测试后刷新数据源列表，让最近测试信息立即更新
            await LoadDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await Message.Error($"测试失败：{ex.Message}");
        }
        finally
        {
            DbTesting = false;
        }
    }

    /// <summary>
    /// 「加载数据预览」按钮：从选中的表读取最多 50 万行。
    /// </summary>
    private async Task OnLoadFromDbClick()
    {
        // The guard repeats the button's disabled condition for direct calls.
        if (!CanLoadFromDb || !SelectedDataSourceId.HasValue)
        {
            return;
        }

        // The previous result is cleared before loading so a failed load leaves an empty preview
        // and an empty truncation notice.
        DbLoading = true;
        ResetDbLoadResult();
        Rows = new List<Dictionary<string, string>>();
        Headers = new List<string>();
        Result = null;

        try
        {
            // 最多 50 万行；超过会截断并在 DbTruncatedMessage 中提示
            var parseResult = await ImportService.ParseFromTableAsync(
                SelectedTarget, SelectedDataSourceId.Value, SelectedTableName, 500000);

            Headers = parseResult.Headers;
            Rows = parseResult.Rows;
            ColumnComments = parseResult.ColumnComments ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Mapping = parseResult.AutoMapping;
            // These flags feed the truncation line in the preview.
            DbTruncated = parseResult.Truncated;
            DbTruncatedMessage = parseResult.TruncatedMessage;

            // 顺便刷新数据源列表（拿最新 LastExecTime / UseCount）
            DataSources = await DsManager.GetListAsync(null);

            // 加载映射模板
            Templates = await ImportService.GetImportTemplatesAsync(SelectedTarget);

            // The default template is applied the same way as after a file upload.
            var defaultTpl = Templates.FirstOrDefault(t => t.IsDefault);
            if (defaultTpl != null)
            {
                ApplyTemplate(defaultTpl);
            }

            // The "first 5 rows" note is only added when at least one row came back.
            await Message.Info($"成功从「{SelectedTableName}」加载 {Rows.Count} 行数据" +
                               (Rows.Count > 0 ? "（前 5 行已显示在下方）" : ""));
        }
        catch (Exception ex)
        {
            await Message.Error($"加载失败：{ex.Message}");
            // 失败时清空预览
            Headers = new List<string>();
            Rows = new List<Dictionary<string, string>>();
            ColumnComments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        finally
        {
            DbLoading = false;
        }
    }

    /// <summary>
    /// Clears the truncation state. It is called when the source selection changes, when the mode
    /// switches and before each database load.
    /// </summary>
    private void ResetDbLoadResult()
    {
        DbTruncated = false;
        DbTruncatedMessage = string.Empty;
    }

    /// <summary>
    /// 源数据表下拉选中：只接受当前表清单中存在的表名。
    /// </summary>
    private void OnSourceTableSelected(string value)
    {
        // Table names match case-sensitively. For example, "orders" against a listed "Orders"
        // fails and clears the selection, and an empty value also clears it.
        SelectedTableName = !string.IsNullOrEmpty(value)
                            && SourceTables.Any(t => string.Equals(t.TableName, value, StringComparison.Ordinal))
            ? value
            : string.Empty;
    }

    /// <summary>
    /// Picks the tag colour for a database type name. Null or unlisted types get "default".
    /// </summary>
    private static string DbTypeColor(string? dbType) => dbType switch
    {
        "MySql" => "blue",
        "SqlServer" => "geekblue",
        "Sqlite" => "purple",
        "MsAccess" => "orange",
        _ => "default"
    };

    /// <summary>
    /// 「下载模板」按钮：生成模板文件，转成 Base64 data URL 后通过 JS 触发浏览器下载。
    /// </summary>
    private async Task OnDownloadTemplateClick()
    {
        // Nothing happens without a target, since the template content depends on the target's
        // fields.
        if (string.IsNullOrEmpty(SelectedTarget))
        {
            return;
        }

        try
        {
            var bytes = ImportService.BuildTemplate(SelectedTarget);
            var fileName = $"{ImportTargetType.GetDisplayName(SelectedTarget)}-导入模板.xlsx";
            // The bytes are Base64-encoded into a data URL. A temporary anchor with a download
            // attribute is clicked through a script run by eval, so the browser saves the file
            // under the target's display name.
            var base64 = Convert.ToBase64String(bytes);
            const string mimeXlsx = "data:application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;base64,";
            var script = $"(function(){{var a=document.createElement('a');a.href='{mimeXlsx}{base64}';a.download='{fileName}';a.click();}})()";
            await JS.InvokeVoidAsync("eval", new object[] { script });
        }
        catch (Exception ex)
        {
            await Message.Error($"模板生成失败：{ex.Message}");
        }
    }

    /// <summary>
    /// 内部：模板下拉 / 云端下拉选中模板 → 应用映射到当前 Mapping 字段。
    /// </summary>
    private void OnTemplateChanged(Guid? id)
    {
        // The id is stored before the lookup. If it is found in neither local nor cloud templates,
        // the id stays set and Mapping is left unchanged.
        SelectedTemplateId = id;
        if (id.HasValue && id.Value != Guid.Empty)
        {
            // Local templates are searched before cloud ones, so a local template wins if both
            // lists contain the same id.
            var tpl = Templates.FirstOrDefault(t => t.Id == id.Value)
                      ?? CloudTemplates.FirstOrDefault(t => t.Id == id.Value);
            if (tpl != null)
            {
                ApplyTemplate(tpl);
            }
        }
    }

    /// <summary>
    /// 「同步云端模板」按钮：按当前 SelectedTarget（TargetType）过滤，只拉同类型的运营预置模板，不覆盖本地列表。
    /// </summary>
    private async Task OnSyncCloudTemplatesClick()
    {
        if (string.IsNullOrEmpty(SelectedTarget))
        {
            return;
        }

        CloudSyncBusy = true;
        CloudSyncMsg = null;
        try
        {
            // Only the cloud list is replaced. The local Templates list is not touched.
            CloudTemplates = await ImportService.GetCloudTemplatesAsync(SelectedTarget);
            CloudSyncMsg = CloudTemplates.Count > 0
                ? $"已同步 {CloudTemplates.Count} 个云端模板"
                : "云端暂无该类型模板";

            if (CloudTemplates.Count == 0)
            {
                await Message.Info($"云端暂无「{ImportTargetType.GetDisplayName(SelectedTarget)}」模板");
            }
        }
        catch (Exception ex)
        {
            // After a failed sync the cloud list is empty, so the dropdown can only show local
            // templates.
            CloudTemplates = new List<DataImportMappingTemplateDto>();
            await Message.Error($"同步云端模板失败：{ex.Message}");
        }
        finally
        {
            CloudSyncBusy = false;
        }
    }

    /// <summary>
    /// 应用模板：把模板映射按当前字段元数据转换到当前源列上。
    /// 当前源数据里找不到的列名视为「该字段当前映射为空」。
    /// </summary>
    private void ApplyTemplate(DataImportMappingTemplateDto tpl)
    {
        // Field names from the current target's metadata, matched case-insensitively, limit which
        // entries GetFullMapping returns.
        var validKeys = new HashSet<string>(
            Fields.Select(f => f.FieldName),
            StringComparer.OrdinalIgnoreCase);

        // 按当前目标类型的字段取出模板的完整映射
        var fullMapping = tpl.GetFullMapping(validKeys);
        // A null result leaves Mapping, the selected id and the snapshot as they were.
        if (fullMapping == null)
        {
            return;
        }

        // 现有源数据里有哪些列
        var existingHeaders = new HashSet<string>(Headers, StringComparer.OrdinalIgnoreCase);

        // 逐个字段转换：特殊标记按规则保留，真实列名必须在当前源列中存在
        var newMapping = new FieldMapping();
        // Each field in Fields gets an entry. Fields the template does not mention, or maps to an
        // empty value, get an empty string.
        foreach (var field in Fields)
        {
            if (fullMapping.FieldToColumn.TryGetValue(field.FieldName, out var rawMarker) && !string.IsNullOrEmpty(rawMarker))
            {
                // An auto-generate marker is kept only when the current field supports
                // auto-generation. Otherwise the field is left unmapped.
                if (string.Equals(rawMarker, "$$AUTO_GENERATE$$", StringComparison.Ordinal))
                {
                    // 模板字段记录了「自动生成」 → 当前字段还得支持才保留
                    newMapping.FieldToColumn[field.FieldName] = field.SupportsAutoGenerate ? rawMarker : string.Empty;
                }
                else if (string.Equals(rawMarker, "$$DEFAULT$$", StringComparison.Ordinal))
                {
                    // 模板字段记录了「默认值」 → 直接恢复对应的默认值字符串
                    newMapping.FieldToColumn[field.FieldName] = rawMarker;
                    if (fullMapping.FieldDefaults != null
                        && fullMapping.FieldDefaults.TryGetValue(field.FieldName, out var dv)
                        && !string.IsNullOrEmpty(dv))
                    {
                        newMapping.FieldDefaults[field.FieldName] = dv;
                    }
                }
                else if (existingHeaders.Contains(rawMarker))
                {
                    newMapping.FieldToColumn[field.FieldName] = rawMarker; // 已经是真实列名
                }
                else
                {
                    // A template column that is not among the current headers leaves the field
                    // unmapped instead of pointing at a missing column.
                    newMapping.FieldToColumn[field.FieldName] = string.Empty; // 当前源数据里没有这一列
                }
            }
            else
            {
                newMapping.FieldToColumn[field.FieldName] = string.Empty;
            }
        }

        // 值转换映射：只给映射到真实列的字段带上模板里的值转换规则
        if (fullMapping.FieldValueMappings != null && fullMapping.FieldValueMappings.Count > 0)
        {
            foreach (var fieldMeta in Fields)
            {
                if (!newMapping.FieldToColumn.TryGetValue(fieldMeta.FieldName, out var col)
                    || string.IsNullOrEmpty(col)
                    || string.Equals(col, "$$AUTO_GENERATE$$", StringComparison.Ordinal)
                    || string.Equals(col, "$$DEFAULT$$", StringComparison.Ordinal))
                {
                    continue;
                }

                if (!fullMapping.FieldValueMappings.TryGetValue(fieldMeta.FieldName, out var templateValueMap) || templateValueMap == null || templateValueMap.Count == 0)
                {
                    continue;
                }

                newMapping.FieldValueMappings[fieldMeta.FieldName] =
                    new Dictionary<string, string>(templateValueMap, StringComparer.OrdinalIgnoreCase);
            }
        }

        Mapping = newMapping;
        SelectedTemplateId = tpl.Id;

        // ② 模板应用后记录基线 — `IsMappingDirty()` 用此判断本次是否有调整
        AppliedTemplateSnapshot = CloneMapping(newMapping);

        // 云端模板第一次被选中时，自动把模板名带进保存表单（方便用户直接「另存为新模板」）
        if (tpl.IsCloud && string.IsNullOrWhiteSpace(SaveTplName))
        {
            SaveTplName = tpl.TemplateName;
        }
    }

    /// <summary>
    /// ② 当前 Mapping 是否相对于「下拉时选中的模板原始映射」发生了变化。
    /// 用于：
    ///   1. 保存映射子区块的标题文案（脏时改为「把本次字段映射保存为模板？」）
    ///   2. 是否显示「更新此模板 / 另存为新模板」两个按钮（脏且有基线）
    ///   3. 是否显示「✅ 已应用模板 X，本次未修改映射」纯文本（未修改且有基线）
    /// 判断策略：基线里所有非空 entry + 所有 value-mapping 组合若与当前 Mapping 不一致即 dirty。
    /// 当然 — 如果基线为 null（用户未选过任何模板）一律返回 true，让初次保存逻辑仍按「全新映射」处理。
    /// </summary>
    private bool IsMappingDirty()
    {
        // Without a snapshot no template has been applied, so the mapping counts as new and dirty.
        // A null Mapping is treated as clean.
        if (AppliedTemplateSnapshot == null)
        {
            return true;
        }

        if (Mapping == null)
        {
            return false;
        }

        // 列名映射：只比较 name 非空区段（空字符串代表未映射，跳过）
        var baseFields = AppliedTemplateSnapshot.FieldToColumn
            .Where(kv => !string.IsNullOrEmpty(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        var curFields = Mapping.FieldToColumn
            .Where(kv => !string.IsNullOrEmpty(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        if (baseFields.Count != curFields.Count)
        {
            return true;
        }

        foreach (var kv in baseFields)
        {
            if (!curFields.TryGetValue(kv.Key, out var col) || col != kv.Value)
            {
                return true;
            }
        }

        // 默认值（$$DEFAULT$$）— 映射已选 + 值不同
        var baseDefaultsKeys = baseFields
            .Where(kv => string.Equals(kv.Value, "$$DEFAULT$$", StringComparison.Ordinal))
            .Select(kv => kv.Key)
            .ToList();
        // The column maps already match here, so these fields hold the default marker on both
        // sides. Null or missing default values count as empty strings before comparing.
        foreach (var fieldKey in baseDefaultsKeys)
        {
            var baseVal = AppliedTemplateSnapshot.FieldDefaults != null
                          && AppliedTemplateSnapshot.FieldDefaults.TryGetValue(fieldKey, out var bv)
                ? (bv ?? string.Empty)
                : string.Empty;
            var curVal = Mapping.FieldDefaults != null
                         && Mapping.FieldDefaults.TryGetValue(fieldKey, out var cv)
                ? (cv ?? string.Empty)
                : string.Empty;
            if (baseVal != curVal)
            {
                return true;
            }
        }

        // 值转换映射：双向 key 对比（任意一边有差异 → dirty）
        if (!ValueMappingsEqual(Mapping.FieldValueMappings, AppliedTemplateSnapshot.FieldValueMappings))
        {
            return true;
        }

        return false;
    }

    private static bool ValueMappingsEqual(
        Dictionary<string, Dictionary<string, string>>? a,
        Dictionary<string, Dictionary<string, string>>? b)
    {
        // Both sides are normalised, then compared by field count, by inner count and entry by
        // entry. With equal counts, a one-way check is enough. For example {Status:{"1":"Active"}}
        // equals {Status:{"1":"Active","2":""}} because the empty entry is dropped.
        var da = NormalizeValueMappings(a);
        var db = NormalizeValueMappings(b);
        if (da.Count != db.Count)
        {
            return false;
        }

        foreach (var kv in da)
        {
            if (!db.TryGetValue(kv.Key, out var inner))
            {
                return false;
            }

            if (kv.Value.Count != inner.Count)
            {
                return false;
            }

            foreach (var iv in kv.Value)
            {
                if (!inner.TryGetValue(iv.Key, out var other) || other != iv.Value)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// 值转换映射的比较用副本：去掉空值条目，整个为空的字段省略。
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string>> NormalizeValueMappings(
        Dictionary<string, Dictionary<string, string>>? src)
    {
        // The result uses a case-insensitive comparer for field keys, and the inner dictionaries
        // are rebuilt the same way. A null source gives an empty result.
        var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        if (src == null)
        {
            return result;
        }

        foreach (var kv in src)
        {
            // A field with a null rule set is skipped, the same as one whose entries are all
            // empty.
            if (kv.Value == null)
            {
                continue;
            }

            var inner = kv.Value
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            if (inner.Count > 0)
            {
                result[kv.Key] = inner;
            }
        }

        return result;
    }

    private static FieldMapping CloneMapping(FieldMapping src)
    {
        // Copies each dictionary one level deep with case-insensitive comparers. A null
        // FieldDefaults becomes an empty dictionary, and a null inner value-mapping becomes an
        // empty one.
        var dst = new FieldMapping
        {
            FieldToColumn = new Dictionary<string, string>(src.FieldToColumn, StringComparer.OrdinalIgnoreCase),
            FieldDefaults = src.FieldDefaults != null
                ? new Dictionary<string, string>(src.FieldDefaults, StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        };

        if (src.FieldValueMappings != null)
        {
            foreach (var kv in src.FieldValueMappings)
            {
                dst.FieldValueMappings[kv.Key] = kv.Value != null
                    ? new Dictionary<string, string>(kv.Value, StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        return dst;
    }

    /// <summary>
    /// 「保存为模板」按钮：把当前 Mapping 保存为新模板。
    /// </summary>
    private async Task OnSaveTemplateClick()
    {
        // The name is trimmed before the checks and before saving. Checks run in order: name,
        // target, then at least one mapped entry.
        var name = SaveTplName?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            await Message.Warning("请先输入模板名称再保存");
            return;
        }

        if (string.IsNullOrEmpty(SelectedTarget))
        {
            await Message.Error("未选择导入对象");
            return;
        }

        // Marker values count as mapped entries here. A mapping made only of default or
        // auto-generate markers can still be saved.
        if (!Mapping.FieldToColumn.Any(kv => !string.IsNullOrEmpty(kv.Value)))
        {
            await Message.Warning("当前还没有任何映射列，无法保存");
            return;
        }

        SaveTplBusy = true;
        try
        {
            Guid savedId;
            // The inner try turns save or query failures into a message. The outer finally clears
            // the busy flag on every path, including the early return below.
            try
            {
                var tpl = new DataImportMappingTemplateDto
                {
                    TemplateName = name,
                    TargetType = SelectedTarget,
                    MappingJson = DataImportMappingTemplateDto.SerializeMapping(Mapping),
                    Remark = string.Empty,
                    IsDefault = SaveTplIsDefault,
                };
                savedId = await ImportService.SaveTemplateAsync(tpl);

                // 立即重查下拉并校验 savedId 在列表里
                Templates = await ImportService.GetImportTemplatesAsync(SelectedTarget);
                var saved = Templates.FirstOrDefault(t => t.Id == savedId);
                if (saved == null)
                {
                    await Message.Error($"模板已写入但重新查询不到（Id={savedId}），租户隔离可能仍有问题，请联系开发");
                    return;
                }

                SelectedTemplateId = savedId;
                SavedTplName = saved.TemplateName;
                SavedTplActionText = "已保存为";
                TemplateSavedThisRound = true;

                // 保存成功后把「已保存」模板当作基线（dirty 判断立即变为 false）
                AppliedTemplateSnapshot = CloneMapping(Mapping);
                SaveAsNewMode = false;
                await Message.Success($"模板「{saved.TemplateName}」已保存");
            }
            catch (Exception ex)
            {
                await Message.Error($"保存模板失败：{ex.GetType().Name} — {ex.Message}");
            }
        }
        finally
        {
            SaveTplBusy = false;
        }
    }

    /// <summary>
    /// ② 更新当前选中的模板
    /// - templateName / TargetType / Remark / IsDefault 保持原值（用户没动过这些）
    /// - 只把当前 Mapping 重写到 MappingJson 字段
    /// - 仅对非云端模板有意义（云端模板由平台统一管理）
    /// </summary>
    private async Task OnUpdateTemplateClick()
    {
        if (!SelectedTemplateId.HasValue || SelectedTemplateId.Value == Guid.Empty)
        {
            return;
        }

        // Only local templates can be updated. Cloud templates never appear in this list.
        var tpl = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId.Value);
        if (tpl == null)
        {
            await Message.Error("当前模板已不存在，请改用「另存为新模板」");
            return;
        }

        // Same rule as saving: at least one entry with a non-empty value, and markers count.
        if (!Mapping.FieldToColumn.Any(kv => !string.IsNullOrEmpty(kv.Value)))
        {
            await Message.Warning("当前还没有任何映射列，无法更新");
            return;
        }

        SaveTplBusy = true;
        try
        {
            // Name, target type, remark and default flag are copied from the listed template, and
            // the existing Id is passed along. Only the mapping JSON comes from the current
            // Mapping.
            var dto = new DataImportMappingTemplateDto
            {
                Id = tpl.Id,
                TemplateName = tpl.TemplateName,
                TargetType = tpl.TargetType,
                MappingJson = DataImportMappingTemplateDto.SerializeMapping(Mapping),
                Remark = tpl.Remark,
                IsDefault = tpl.IsDefault,
            };

            await ImportService.SaveTemplateAsync(dto);

            // 重新从 DB 查模板下拉
            Templates = await ImportService.GetImportTemplatesAsync(SelectedTarget);
            // The updated mapping becomes the baseline, so the card no longer counts as dirty.
            AppliedTemplateSnapshot = CloneMapping(Mapping);
            SavedTplName = tpl.TemplateName;
            // The template's default flag is copied so the confirmation shows the default suffix
            // correctly.
            SaveTplIsDefault = tpl.IsDefault;
            SavedTplActionText = "已更新";
            TemplateSavedThisRound = true;
            await Message.Success($"模板「{tpl.TemplateName}」已更新");
        }
        catch (Exception ex)
        {
            await Message.Error($"更新模板失败：{ex.Message}");
        }
        finally
        {
            SaveTplBusy = false;
        }
    }

    /// <summary>
    /// ② 另存为新模板（切换候选 B 内联表单）：显示名称输入 + 设为默认 + 保存按钮
    /// </summary>
    private void OnSwitchToSaveAsNewClick()
    {
        // Opening the form clears the name and default flag, so the new template does not start
        // with the old name.
        SaveAsNewMode = true;
        SaveTplName = string.Empty;
        SaveTplIsDefault = false;
    }

    /// <summary>
    /// ② 取消另存为新模板（回到「更新此模板 / 另存为新模板」按钮双子布局）
    /// </summary>
    private void OnCancelSaveAsNewClick()
    {
        // Cancelling clears the same fields, so reopening the form starts empty.
        SaveAsNewMode = false;
        SaveTplName = string.Empty;
        SaveTplIsDefault = false;
    }

    /// <summary>
    /// 执行导入
    /// </summary>
    private async Task OnExecuteClick()
    {
        // The Importing check stops a second run from starting while one is already running.
        if (Importing)
        {
            return;
        }

        // Without a target or rows nothing is started and the step stays where it is.
        if (string.IsNullOrEmpty(SelectedTarget) || Rows.Count == 0)
        {
            return;
        }

        Importing = true;
        // 立刻切到第 5 步，避免执行期间 CurrentStep 仍停在第 4 步。
        // 执行抛出异常时退回第 4 步并保留已载入数据，用户可调整后重试。
        CurrentStep = 4;
        // 每轮开始前重置保存模板区状态
        TemplateSavedThisRound = false;
        SavedTplName = string.Empty;
        SavedTplActionText = "已保存为";
        SaveTplName = string.Empty;
        SaveTplIsDefault = false;
        // 收起上次点开的「另存为新模板」表单
        SaveAsNewMode = false;

        // The total is the number of loaded rows. The starting report shows a preparing phase at 0
        // done.
        ImportProgressState = new ImportProgress { Done = 0, Total = Rows.Count, Phase = "准备中" };
        // Resetting the throttle state lets the first report of this run trigger a render.
        LastReportedPercent = -1;
        LastReportedPhase = string.Empty;
        StateHasChanged();
        // 让浏览器先把遮罩画出来再开始处理（否则用户体感不到遮罩出现）
        await Task.Yield();

        // The callback keeps the latest report but only requests a render when the percent or
        // phase changes. For example, a thousand reports at 42 percent in the same phase cause one
        // render.
        var progress = new Progress<ImportProgress>(p =>
        {
            ImportProgressState = p;

            // 节流：百分比或阶段真正变化才 InvokeAsync
            // Progress<T> 回调触发于线程池，中间 StateHasChanged 必须通过
            // Blazor 渲染线程调度
            if (p.Percent != LastReportedPercent || p.Phase != LastReportedPhase)
            {
                LastReportedPercent = p.Percent;
                LastReportedPhase = p.Phase;
                // The render request is queued through InvokeAsync and not awaited, so the import
                // is not held up by rendering.
                _ = InvokeAsync(StateHasChanged);
            }
        });

        // In Database mode the request carries the source name (or a fallback label), a zero size,
        // an empty hash and the SQL text built from the chosen table. In File mode it carries the
        // file name, size and hash. RowFilters is copied so later checkbox changes do not affect
        // it.
        var req = new DataImportService.ImportRequest
        {
            TargetType = SelectedTarget,
            FileName = SourceMode == "Database"
                ? CurrentDataSource?.DataSourceName ?? "（临时连接）"
                : UploadedFileName ?? string.Empty,
            FileSize = SourceMode == "Database" ? 0 : UploadedFileSize,
            FileHash = SourceMode == "Database" ? string.Empty : UploadedFileHash,
            Headers = Headers,
            Rows = Rows,
            Mapping = Mapping,
            Strategy = Strategy,
            TemplateId = SelectedTemplateId,
            RowFilters = new Dictionary<string, bool>(RowFilterValues, StringComparer.OrdinalIgnoreCase),
            // 数据源类型字段
            SourceType = SourceMode,
            DataSourceId = SourceMode == "Database" ? SelectedDataSourceId : null,
            DataSourceSql = SourceMode == "Database" ? ("SELECT * FROM " + SelectedTableName) : string.Empty,
        };

        try
        {
            // Task.Run moves the import off the component's context while the page keeps drawing
            // progress updates.
            Result = await Task.Run(() => ImportService.ExecuteAsync(req, progress));

            // Only a "Success" status gets a toast. Other statuses are shown by the result banner
            // alone.
            if (Result.Status == "Success")
            {
                await Message.Success($"导入完成：{Result.SuccessCount} 条新增 / {Result.OverwriteCount} 条覆盖");
            }

            // 批次记录生成后由结果卡片的「保存为映射模板」区承接保存表单
            // （有成功行时自动出现），不再额外弹对话框。
        }
        catch (Exception ex)
        {
            await Message.Error($"执行失败：{ex.Message}");
            // Going back to step 3 keeps Rows and Headers, because the clearing in finally only
            // happens when the step is still 4.
            CurrentStep = 3;
        }
        finally
        {
            Importing = false;
            // 释放大对象引用 → 让 GC 能尽快回收 Rows（10万行 × 字典列表 ~数百 MB）
            if (CurrentStep == 4)
            {
                Rows = new List<Dictionary<string, string>>();
                Headers = new List<string>();
            }
            // A final render draws the result step or the returned strategy step once the overlay
            // is gone.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Used only by OnDownloadTemplateClick to run the download script in the browser.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Shows the toast messages for errors, warnings and results throughout the page.
    /// </summary>
    [Inject]
    private AppMessageService Message { get; set; } = default!;

    /// <summary>
    /// Provides data-source listing, table listing and connection tests for the Database tab.
    /// </summary>
    [Inject]
    private DataSourceManagerService DsManager { get; set; } = default!;

    /// <summary>
    /// Provides target metadata, parsing, templates and the import run itself.
    /// </summary>
    [Inject]
    private DataImportService ImportService { get; set; } = default!;

    /// <summary>
    /// 导入结果横幅「查看批次详情」按钮回调：导航到批次详情页。
    /// </summary>
    private void OnViewBatchDetailClick(string batchId)
    {
        // The batch id from the result banner is inserted into the history route as given.
        Navigation.NavigateTo($"/management/data-port/history/{batchId}");
    }

    /// <summary>
    /// 导入结果横幅「重新开始」按钮：把向导整体重置为初始状态，回到第 1 步。
    /// </summary>
    private void OnResetClick()
    {
        // Returns the wizard to its starting state. CloudTemplates, CloudSyncMsg and DataSources
        // are not cleared here, and the cloud list is emptied the next time a target is selected.
        CurrentStep = 0;
        SelectedTarget = string.Empty;
        UploadedFileName = null;
        UploadedFileSize = 0;
        UploadedFileHash = string.Empty;
        IsDuplicateFile = false;
        Headers = new List<string>();
        Rows = new List<Dictionary<string, string>>();
        ColumnComments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Mapping = new FieldMapping();
        Fields = new List<ImportFieldMeta>();
        RowFilters = new List<ImportRowFilterMeta>();
        RowFilterValues = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        Strategy = ImportConflictStrategy.UpsertSkip;
        Result = null;
        ImportProgressState = null;
        LastReportedPercent = -1;
        LastReportedPhase = string.Empty;
        Templates = new List<DataImportMappingTemplateDto>();
        SelectedTemplateId = null;
        SaveTplName = string.Empty;
        SaveTplIsDefault = false;
        TemplateSavedThisRound = false;
        SavedTplName = string.Empty;
        SavedTplActionText = "已保存为";
        AppliedTemplateSnapshot = null;
        // reset 时也收起「另存为新模板」表单
        SaveAsNewMode = false;
        // Back in File mode, the data-source id and table list are cleared, so returning to the
        // Database tab starts from the placeholder.
        SourceMode = "File";
        SelectedDataSourceId = null;
        SourceTables = new List<DataSourceTableInfo>();
        SelectedTableName = string.Empty;
        DbTruncated = false;
        DbTruncatedMessage = string.Empty;
    }

    /// <summary>
    /// 「上一步」按钮
    /// </summary>
    private void OnPrevClick()
    {
        // Going back keeps all loaded data and mapping, so moving forward again needs no reload.
        if (CurrentStep > 0)
        {
            CurrentStep--;
        }
    }

    /// <summary>
    /// 「下一步」按钮
    /// </summary>
    private void OnNextClick()
    {
        // CanNext is checked again here. Next never goes past step 3, and step 4 is only reached
        // through OnExecuteClick.
        if (CanNext && CurrentStep < 3)
        {
            CurrentStep++;
        }
    }

    /// <summary>
    /// Picks a unit by size and formats with the current culture. For example, 500 gives "500 B",
    /// 1536 gives "1.5 KB" and 5,242,880 gives "5.00 MB".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes < 1024)
        {
            return bytes + " B";
        }

        if (bytes < 1024 * 1024)
        {
            return (bytes / 1024.0).ToString("0.0") + " KB";
        }

        return (bytes / 1024.0 / 1024.0).ToString("0.00") + " MB";
    }
}
