/*
 * Renders a Blazor grid where each importable field is paired with a source column, an
 * automatic-generation sentinel or a default-value sentinel, and can optionally translate
 * individual source values into system values. BuildRenderTree walks the fields in OrderedFields
 * order, reads each field's current choice from Mapping.FieldToColumn, works out the row state
 * from it, and appends summary panels for unmapped required fields and unused columns. Mapping is
 * changed by four handlers: OnMappingChanged, SetDefaultText, SetValueMapTarget and ClearValueMap.
 * Each edits the parent's Mapping instance in place and then raises MappingChanged with that same
 * object. Which value-map editors are expanded is held only in ExpandedValueMaps, which the parent
 * never sees.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.DataPort;

/// <summary>
/// 字段映射矩阵组件：每行一个系统字段 ↔ 一个源数据列下拉，
/// 必填未映射时高亮提示。
/// </summary>
public class FieldMappingMatrix : ComponentBase
{
    /// <summary>
    /// 值映射编辑区最多采样的不同源值数（防超大表一次拖出几千个下拉）
    /// </summary>
    private const int ValueMapSampleLimit = 50;

    /// <summary>
    /// Excel/CSV 列名列表（源数据侧）
    /// </summary>
    [Parameter]
    public List<string> Headers { get; set; } = new();

    /// <summary>
    /// 全部可导入字段元数据
    /// </summary>
    [Parameter]
    public List<ImportFieldMeta> Fields { get; set; } = new();

    /// <summary>
    /// 当前映射（来自父组件，双向绑定）
    /// </summary>
    [Parameter]
    public FieldMapping Mapping { get; set; } = new();

    /// <summary>
    /// 变化回调
    /// </summary>
    [Parameter]
    public EventCallback<FieldMapping> MappingChanged { get; set; }

    /// <summary>
    /// 源列名 → 表格 COMMENT 映射，用于下拉项展示业务含义（好模糊匹配）
    /// </summary>
    [Parameter]
    public Dictionary<string, string>? ColumnComments { get; set; }

    /// <summary>
    /// 解析后样本行（源列名 → 原始值），用于"值映射"编辑区枚举不同源值；
    /// 无样本时可在该编辑区手动补行。
    /// </summary>
    [Parameter]
    public List<Dictionary<string, string>>? SampleRows { get; set; }

    /// <summary>
    /// 已展开"值映射"编辑区的字段名集合
    /// </summary>
    private readonly HashSet<string> ExpandedValueMaps = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The render tree is built by hand with fixed sequence numbers per source position, so every
    /// row produced by the foreach reuses the same numbers. Blazor therefore diffs rows by their
    /// order, because no key attribute is set on them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "field-mapping-matrix");
        // The header has four cells that line up with the grid-template-columns value "1fr 40px
        // 1fr 120px", which the style block gives to both the header and the rows; adding a column
        // means changing both.
        builder.AddMarkupContent(2, "<div class=\"mapping-header\"><div class=\"mapping-col-target\">🎯 系统字段</div>\r\n        <div class=\"mapping-col-arrow\"></div>\r\n        <div class=\"mapping-col-source\">📄 源数据列名 / 默认值</div>\r\n        <div class=\"mapping-col-status\">状态</div></div>");

        // OrderedFields puts required fields first, then business keys, then keeps the original
        // index order. For example, [A optional, B required, C optional business key, D required
        // business key] renders as D, B, C, A.
        foreach (var field in OrderedFields)
        {
            // A missing entry and an empty string are treated alike here: both mean no choice has
            // been made for the field.
            var column = Mapping.FieldToColumn.TryGetValue(field.FieldName, out var mapped) ? mapped : string.Empty;
            // Both sentinel strings are compared ordinally. They must match the option values
            // added in the dropdown below, and the exclusions in UnusedHeaders and
            // UnmappedRequired.
            bool isAutoGen = string.Equals(column, "$$AUTO_GENERATE$$", StringComparison.Ordinal);
            bool isUseDefault = string.Equals(column, "$$DEFAULT$$", StringComparison.Ordinal);
            // matched is also true for the two sentinels, so it means "some choice was made", not
            // "a real column was chosen".
            bool matched = !string.IsNullOrEmpty(column);
            string defaultText = isUseDefault ? GetDefaultText(field.FieldName) : string.Empty;
            // A field can have the default sentinel selected while its text is blank or
            // whitespace, which counts as no default at all.
            bool defaultMissing = isUseDefault && string.IsNullOrWhiteSpace(defaultText);
            // For example, a required field set to the default sentinel with empty text is
            // missing. A required field set to auto-generate counts as satisfied, because it is
            // matched and does not use the default.
            bool missingRequired = field.IsRequired && (!matched || defaultMissing);
            // The order of the checks sets priority: a missing required field gets the red class
            // even when it also uses the default sentinel, and auto-generate wins over the plain
            // matched style.
            string rowClass = missingRequired ? "mapping-row missing-required"
                : isAutoGen ? "mapping-row auto-generated"
                : isUseDefault ? "mapping-row use-default"
                : matched ? "mapping-row matched"
                : "mapping-row unmatched";

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", rowClass);

            // 左侧：系统字段
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mapping-col-target");
            if (field.IsRequired)
            {
                builder.AddMarkupContent(7, "<span class=\"field-required-mark\">*</span>");
            }
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "field-display-name");
            // The tooltip falls back to the internal field name when no description is given.
            builder.AddAttribute(10, "title", field.Description ?? field.FieldName);
            builder.AddContent(11, field.DisplayName);
            builder.CloseElement();
            // Business keys get a tag beside the name on every row. The status column shows a
            // second business-key tag only when a real column is mapped.
            if (field.IsBusinessKey)
            {
                builder.OpenComponent<AntDesign.Tag>(12);
                builder.AddAttribute(13, "Color", "blue");
                builder.AddAttribute(14, "Style", "margin-left:6px;");
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(16, "业务键")));
                builder.CloseComponent();
            }
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "field-type-hint");
            // FieldTypeLabel returns an empty string for types it does not list, so this span may
            // render empty.
            builder.AddContent(19, FieldTypeLabel(field));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\r\n            ");
            builder.AddMarkupContent(21, "<div class=\"mapping-col-arrow\">←</div>\r\n            ");

            // 中间：源数据列 / 默认值
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "mapping-col-source");
            // The dropdown is bound to the raw stored value. An empty string shows the
            // placeholder, and clearing the selection comes back through ValueChanged.
            builder.OpenComponent<AntDesign.Select<string, string>>(24);
            builder.AddAttribute(25, "Value", column);
            // The foreach variable is a fresh variable on each iteration, so each row's callback
            // captures and updates its own field name.
            builder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnMappingChanged(field.FieldName, val)));
            builder.AddAttribute(27, "Style", "width: 100%;");
            builder.AddAttribute(28, "AllowClear", true);
            builder.AddAttribute(29, "Placeholder", field.IsRequired ? "请选择源数据列（必填）" : "选择源数据列（留空 = 忽略）");
            // Options appear in a fixed order: the auto-generate sentinel if the field supports
            // it, then the default sentinel unless the field disallows defaults, then every source
            // header.
            builder.AddAttribute(30, "SelectOptions", (RenderFragment)(b2 =>
            {
                if (field.SupportsAutoGenerate)
                {
                    b2.OpenComponent<AntDesign.SelectOption<string, string>>(31);
                    b2.AddAttribute(32, "Value", "$$AUTO_GENERATE$$");
                    b2.AddAttribute(33, "Label", "🪄 [系统自动生成]");
                    b2.CloseComponent();
                }
                if (!field.DisallowDefaultValue)
                {
                    b2.OpenComponent<AntDesign.SelectOption<string, string>>(34);
                    b2.AddAttribute(35, "Value", "$$DEFAULT$$");
                    b2.AddAttribute(36, "Label", "✏ [使用默认值]");
                    b2.CloseComponent();
                }
                foreach (var header in Headers)
                {
                    // Only the label carries the column comment. The option value stays the bare
                    // header, so the comment text never reaches Mapping.
                    var label = BuildHeaderLabel(header);
                    b2.OpenComponent<AntDesign.SelectOption<string, string>>(37);
                    b2.AddAttribute(38, "Value", header);
                    b2.AddAttribute(39, "Label", label);
                    b2.CloseComponent();
                }
            }));
            builder.CloseComponent();

            if (isAutoGen)
            {
                builder.AddMarkupContent(40, "<div class=\"auto-gen-hint\">导入时按系统规则生成，自动避开已存在数据的冲突</div>");
            }

            if (isUseDefault)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "default-value-row");
                // RenderDefaultInput picks an editor from the field's type and is given the
                // current stored text so it can show it.
                builder.AddContent(43, RenderDefaultInput(field, defaultText));
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                    ");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "default-value-hint");
                // The hint wraps the field's display name in Chinese corner quotes, to say the
                // default applies to every imported row.
                builder.AddMarkupContent(47, "所有行的「");
                builder.AddContent(48, field.DisplayName);
                builder.AddMarkupContent(49, "」都将填入此默认值");
                builder.CloseElement();
            }

            // The toggle and editor are offered only for a real column. Enum fields always get
            // them; other fields get them only once they already hold at least one non-empty
            // translation.
            if (ShowValueMap(field, column, matched, isAutoGen, isUseDefault))
            {
                // mapCount counts only entries with a non-empty target, so saved entries with
                // empty targets do not show up in the "已配 N 项" text.
                int mapCount = ValueMapCount(field.FieldName);
                bool expanded = ExpandedValueMaps.Contains(field.FieldName);

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "value-map-toggle");
                // Toggling changes only local expansion state and raises nothing to the parent.
                // The re-render comes from Blazor handling the click event on this component.
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleValueMap(field.FieldName)));
                builder.OpenElement(53, "span");
                builder.AddMarkupContent(54, "⚙ 值映射");
                builder.AddContent(55, mapCount > 0 ? $"（已配 {mapCount} 项）" : "（把源值翻译成系统值）");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n                        ");
                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "value-map-caret");
                builder.AddContent(59, expanded ? "▲" : "▼");
                builder.CloseElement();
                builder.CloseElement();

                if (expanded)
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "value-map-editor");
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "value-map-hint");
                    builder.AddMarkupContent(64, "\r\n                                把源列「");
                    builder.OpenElement(65, "strong");
                    builder.AddContent(66, column);
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "」的取值翻译成系统值，命中不到的源值原样导入。\r\n");
                    // Without sample rows the editor still lists any source values already saved
                    // in the field's value map, and the hint says so.
                    if (SampleRows == null || SampleRows.Count == 0)
                    {
                        builder.AddMarkupContent(68, "<span>（暂无预览数据采样，可手动补行）</span>");
                    }
                    builder.CloseElement();

                    // GetDistinctSourceValues lists saved mapping keys first, then new trimmed
                    // sample values. Each entry gets its own target editor.
                    foreach (var srcValue in GetDistinctSourceValues(field, column))
                    {
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "value-map-pair");
                        builder.OpenElement(71, "span");
                        builder.AddAttribute(72, "class", "value-map-src");
                        builder.AddAttribute(73, "title", srcValue);
                        // An empty source value is shown as a placeholder label, but the key used
                        // for lookup and saving stays the empty string.
                        builder.AddContent(74, string.IsNullOrEmpty(srcValue) ? "(空值)" : srcValue);
                        builder.CloseElement();
                        builder.AddMarkupContent(75, "\r\n                                    ");
                        builder.AddMarkupContent(76, "<span class=\"value-map-arrow\">→</span>\r\n                                    ");
                        builder.OpenElement(77, "span");
                        builder.AddAttribute(78, "class", "value-map-target");
                        // RenderValueMapTarget reads the current target for this exact source
                        // value and writes changes back through SetValueMapTarget.
                        builder.AddContent(79, RenderValueMapTarget(field, srcValue));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // The clear link appears only when at least one entry has a non-empty target,
                    // matching the count shown on the toggle.
                    if (mapCount > 0)
                    {
                        builder.OpenElement(80, "div");
                        builder.AddAttribute(81, "class", "value-map-clear");
                        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearValueMap(field.FieldName)));
                        builder.AddMarkupContent(83, "清空本字段值映射");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(84, "\r\n            ");

            // 右侧：状态
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "mapping-col-status");
            // The status column checks the same conditions as the row class and in the same order,
            // so its tag and the row colour always agree.
            if (missingRequired)
            {
                builder.OpenComponent<AntDesign.Tag>(87);
                builder.AddAttribute(88, "Color", "red");
                // The red tag says the default is unfilled when the default sentinel is chosen,
                // and otherwise that the field is required.
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(b2 => b2.AddContent(90, isUseDefault ? "默认值未填" : "必填")));
                builder.CloseComponent();
            }
            else if (isAutoGen)
            {
                builder.OpenComponent<AntDesign.Tag>(91);
                builder.AddAttribute(92, "Color", "purple");
                builder.AddAttribute(93, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(94, "自动生成")));
                builder.CloseComponent();
            }
            else if (isUseDefault)
            {
                builder.OpenComponent<AntDesign.Tag>(95);
                builder.AddAttribute(96, "Color", "cyan");
                builder.AddAttribute(97, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(98, "默认值")));
                builder.CloseComponent();
            }
            else if (matched && field.IsBusinessKey)
            {
                // To reach this branch the row must be matched and neither sentinel may be chosen,
                // so a real column is mapped to a business-key field.
                builder.OpenComponent<AntDesign.Tag>(99);
                builder.AddAttribute(100, "Color", "blue");
                builder.AddAttribute(101, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(102, "业务键")));
                builder.CloseComponent();
            }
            else if (matched)
            {
                builder.OpenComponent<AntDesign.Tag>(103);
                builder.AddAttribute(104, "Color", "green");
                builder.AddAttribute(105, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(106, "已映射")));
                builder.CloseComponent();
            }
            else
            {
                // Only optional fields with no choice reach this branch; a required one would have
                // been caught as missing.
                builder.OpenComponent<AntDesign.Tag>(107);
                builder.AddAttribute(108, "Color", "default");
                builder.AddAttribute(109, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(110, "忽略此字段")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // UnmappedRequired builds a new list on every access, so it is computed twice here. It
        // flags a required field with no entry, an empty entry, or the default sentinel with blank
        // text, which is the same test as the per-row missingRequired.
        if (UnmappedRequired.Any())
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "mapping-warning");
            builder.OpenComponent<AntDesign.Icon>(113);
            builder.AddAttribute(114, "Type", "warning");
            builder.AddAttribute(115, "Theme", "outline");
            builder.CloseComponent();
            builder.AddMarkupContent(116, "\r\n            以下必填字段还未选择源数据列：\r\n");
            // As in the row loop, each tag's lambda captures its own f, so every tag shows its own
            // field's name.
            foreach (var f in UnmappedRequired)
            {
                builder.OpenComponent<AntDesign.Tag>(117);
                builder.AddAttribute(118, "Color", "red");
                builder.AddAttribute(119, "ChildContent", (RenderFragment)(b2 => b2.AddContent(120, f.DisplayName)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        // UnusedHeaders is also rebuilt on each access, and this block reads it four times.
        if (UnusedHeaders.Any())
        {
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "mapping-hint");
            builder.OpenComponent<AntDesign.Icon>(123);
            builder.AddAttribute(124, "Type", "info-circle");
            builder.AddAttribute(125, "Theme", "outline");
            builder.CloseComponent();
            builder.AddMarkupContent(126, "\r\n            源数据中有 ");
            builder.AddContent(127, UnusedHeaders.Count);
            builder.AddMarkupContent(128, " 个列未被任何字段使用（将被忽略）：\r\n            ");
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "unused-headers");
            // At most eight names are listed, joined with the Chinese enumeration comma. For
            // example, ten unused columns show the count 10, the first eight names and an
            // ellipsis.
            builder.AddContent(131, string.Join("、", UnusedHeaders.Take(8)));
            builder.AddContent(132, UnusedHeaders.Count > 8 ? "…" : "");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(133, "\r\n\r\n");
        // The style block is emitted as markup after the root element each time the component
        // renders. Its selectors must keep matching the class names set above.
        builder.AddMarkupContent(134, @"<style>
    .field-mapping-matrix {
        background: #fff;
        border-radius: 6px;
        border: 1px solid #e8e8e8;
        overflow: hidden;
    }
    .mapping-header {
        display: grid;
        grid-template-columns: 1fr 40px 1fr 120px;
        padding: 10px 16px;
        background: #fafafa;
        border-bottom: 1px solid #e8e8e8;
        font-weight: 600;
        font-size: 13px;
        color: #595959;
    }
    .mapping-row {
        display: grid;
        grid-template-columns: 1fr 40px 1fr 120px;
        padding: 8px 16px;
        align-items: center;
        border-bottom: 1px solid #f0f0f0;
        gap: 8px;
    }
    .mapping-row:last-child {
        border-bottom: 0;
    }
    .mapping-row.matched {
        background: #fff;
    }
    .mapping-row.unmatched {
        background: #fafafa;
    }
    .mapping-row.missing-required {
        background: #fff1f0;
    }
    .mapping-row.auto-generated {
        background: #f9f0ff;
    }
    .mapping-row.use-default {
        background: #e6fffb;
    }
    .auto-gen-hint {
        font-size: 11px;
        color: #722ed1;
        margin-top: 4px;
        line-height: 1.4;
    }
    .default-value-row {
        margin-top: 6px;
    }
    .default-value-hint {
        font-size: 11px;
        color: #08979c;
        margin-top: 4px;
        line-height: 1.4;
    }
    .field-type-hint {
        font-size: 11px;
        color: #8c8c8c;
        margin-left: 8px;
        font-weight: 400;
    }
    .mapping-col-target {
        font-weight: 500;
        color: #262626;
        display: flex;
        align-items: center;
        gap: 2px;
        flex-wrap: wrap;
    }
    .field-required-mark {
        color: #ff4d4f;
        font-weight: 700;
        margin-right: 2px;
    }
    .field-display-name {
        color: #262626;
    }
    .mapping-col-arrow {
        text-align: center;
        color: #bfbfbf;
        font-size: 16px;
    }
    .mapping-col-status {
        text-align: center;
    }
    .mapping-warning {
        padding: 12px 16px;
        background: #fff7e6;
        border-top: 1px solid #ffe58f;
        color: #d46b08;
        font-size: 13px;
        display: flex;
        align-items: center;
        gap: 8px;
        flex-wrap: wrap;
    }
    .mapping-hint {
        padding: 10px 16px;
        background: #f6ffed;
        border-top: 1px solid #d9f7be;
        color: #389e0d;
        font-size: 12px;
        display: flex;
        align-items: center;
        gap: 8px;
        flex-wrap: wrap;
    }
    .unused-headers {
        color: #595959;
    }

    /* 枚举/通用值映射编辑器 */
    .value-map-toggle {
        margin-top: 6px;
        font-size: 12px;
        color: #1890ff;
        cursor: pointer;
        user-select: none;
        display: inline-flex;
        align-items: center;
        gap: 4px;
    }
    .value-map-toggle:hover { color: #096dd9; text-decoration: underline; }
    .value-map-caret { font-size: 10px; }
    .value-map-editor {
        margin-top: 8px;
        padding: 10px 12px;
        background: #f6faff;
        border: 1px solid #d6e8ff;
        border-radius: 6px;
    }
    .value-map-hint { font-size: 11px; color: #8c8c8c; line-height: 1.5; margin-bottom: 8px; }
    .value-map-pair {
        display: grid;
        grid-template-columns: 1fr 18px 1.2fr;
        align-items: center;
        gap: 6px;
        margin-bottom: 6px;
    }
    .value-map-src {
        font-size: 12px; color: #262626;
        background: #fff; border: 1px solid #e8e8e8; border-radius: 4px;
        padding: 3px 8px; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;
    }
    .value-map-arrow { text-align: center; color: #bfbfbf; }
    .value-map-target { min-width: 0; }
    .value-map-clear {
        margin-top: 4px; font-size: 11px; color: #ff7875; cursor: pointer; user-select: none;
    }
    .value-map-clear:hover { color: #f5222d; text-decoration: underline; }
</style>");
    }

    /// <summary>
    /// If ColumnComments has a non-blank comment for the header, it is appended after an em dash;
    /// for example, header "cust_no" with comment "客户编号" becomes "cust_no — 客户编号". The lookup uses
    /// whatever comparer the caller's dictionary was built with.
    /// </summary>
    private string BuildHeaderLabel(string header)
    {
        if (ColumnComments != null && ColumnComments.TryGetValue(header, out var cmt) && !string.IsNullOrWhiteSpace(cmt))
        {
            return $"{header} — {cmt}";
        }
        return header;
    }

    /// <summary>
    /// 排序：必填优先 + 业务键紧跟，其余保持原顺序
    /// </summary>
    private IEnumerable<ImportFieldMeta> OrderedFields =>
        Fields.OrderByDescending(f => f.IsRequired)
              .ThenByDescending(f => f.IsBusinessKey)
              .ThenBy(f => Fields.IndexOf(f));

    /// <summary>
    /// 必填但未映射的字段（用于向导第1步"下一步"的校验）
    /// 已选择"使用默认值"且默认值非空时视为已完成，不再算未映射
    /// </summary>
    private List<ImportFieldMeta> UnmappedRequired =>
        Fields.Where(f => f.IsRequired)
              .Where(f => !Mapping.FieldToColumn.TryGetValue(f.FieldName, out var v)
                          || string.IsNullOrEmpty(v)
                          || (string.Equals(v, "$$DEFAULT$$", StringComparison.Ordinal)
                              && string.IsNullOrWhiteSpace(GetDefaultText(f.FieldName))))
              .ToList();

    /// <summary>
    /// 没有被任何字段使用的源数据列
    /// </summary>
    private List<string> UnusedHeaders
    {
        // Collects the real column names used in FieldToColumn, leaving out empty strings and both
        // sentinels, and compares them case-insensitively. For example, Headers [A, B, C] with
        // values {"a", "$$DEFAULT$$"} give the unused list [B, C].
        get
        {
            var used = new HashSet<string>(
                Mapping.FieldToColumn.Values.Where(v => !string.IsNullOrEmpty(v)
                                                       && v != "$$AUTO_GENERATE$$"
                                                       && v != "$$DEFAULT$$"),
                StringComparer.OrdinalIgnoreCase);
            return Headers.Where(h => !used.Contains(h)).ToList();
        }
    }

    /// <summary>
    /// A cleared dropdown can send null, which is stored as an empty string so the field stays
    /// present but unmapped. FieldValueMappings for the field is not touched here, so saved value
    /// translations remain when the user switches to another column.
    /// </summary>
    private async Task OnMappingChanged(string fieldName, string columnName)
    {
        Mapping.FieldToColumn[fieldName] = columnName ?? string.Empty;
        // 选择非默认值选项时，清空该字段之前录入的默认值文本，避免残留
        if (!string.Equals(columnName, "$$DEFAULT$$", StringComparison.Ordinal)
            && Mapping.FieldDefaults != null && Mapping.FieldDefaults.ContainsKey(fieldName))
        {
            Mapping.FieldDefaults.Remove(fieldName);
        }
        // The same Mapping instance that was just mutated is passed back, so the parent sees the
        // change even if it ignores the argument.
        await MappingChanged.InvokeAsync(Mapping);
    }

    /// <summary>
    /// Returns an empty string when there is no defaults dictionary, no entry, or a null entry, so
    /// callers only need a blank check.
    /// </summary>
    private string GetDefaultText(string fieldName)
    {
        if (Mapping.FieldDefaults == null) return string.Empty;
        return Mapping.FieldDefaults.TryGetValue(fieldName, out var v) ? (v ?? string.Empty) : string.Empty;
    }

    /// <summary>
    /// The defaults dictionary is created lazily with a case-insensitive comparer; a dictionary the
    /// parent supplied keeps its own comparer. A cleared editor stores an empty string rather than
    /// removing the entry, and the required-field checks treat that as missing.
    /// </summary>
    private async Task SetDefaultText(string fieldName, string? text)
    {
        Mapping.FieldDefaults ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Mapping.FieldDefaults[fieldName] = text ?? string.Empty;
        await MappingChanged.InvokeAsync(Mapping);
    }

    /// <summary>
    /// Nullable types are unwrapped first, so int? is labelled like int. The IsEnum flag is checked
    /// before the CLR type. Types not listed, such as byte, get no label.
    /// </summary>
    private static string FieldTypeLabel(ImportFieldMeta f)
    {
        var t = Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType;
        if (f.IsEnum || t.IsEnum) return "(枚举)";
        if (t == typeof(string)) return "(文本)";
        if (t == typeof(bool)) return "(是/否)";
        if (t == typeof(DateTime)) return "(日期)";
        if (t == typeof(int) || t == typeof(long) || t == typeof(short)) return "(整数)";
        if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) return "(数值)";
        if (t == typeof(Guid)) return "(GUID)";
        return string.Empty;
    }

    /// <summary>
    /// Uses the same type tests as FieldTypeLabel to choose an editor. Each editor writes back
    /// through SetDefaultText as a string, so FieldDefaults holds only text whatever the field
    /// type.
    /// </summary>
    private RenderFragment RenderDefaultInput(ImportFieldMeta field, string currentText)
    {
        return builder =>
        {
            var t = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
            var fieldName = field.FieldName;

            if (field.IsEnum || t.IsEnum)
            {
                // The enum default dropdown shows each entry's Key as its label but stores the
                // entry's Value formatted with the invariant culture, unlike the value-map
                // dropdown, which stores the Key.
                builder.OpenComponent<AntDesign.Select<string, string>>(0);
                builder.AddAttribute(1, "Value", currentText);
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string? v) => await SetDefaultText(fieldName, v)));
                builder.AddAttribute(3, "Style", "width: 100%;");
                builder.AddAttribute(4, "AllowClear", true);
                builder.AddAttribute(5, "Placeholder", "选择默认值");
                builder.AddAttribute(6, "SelectOptions", (RenderFragment)(b2 =>
                {
                    int seq = 0;
                    if (field.EnumValues != null)
                    {
                        foreach (var item in field.EnumValues)
                        {
                            b2.OpenComponent<AntDesign.SelectOption<string, string>>(seq++);
                            b2.AddAttribute(seq++, "Value", item.Value.ToString(CultureInfo.InvariantCulture));
                            b2.AddAttribute(seq++, "Label", item.Key);
                            b2.CloseComponent();
                        }
                    }
                }));
                builder.CloseComponent();
                return;
            }

            // Booleans are stored as the literal strings "true" and "false"; clearing the dropdown
            // sends null, which becomes an empty string.
            if (t == typeof(bool))
            {
                builder.OpenComponent<AntDesign.Select<string, string>>(0);
                builder.AddAttribute(1, "Value", currentText);
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string? v) => await SetDefaultText(fieldName, v)));
                builder.AddAttribute(3, "Style", "width: 100%;");
                builder.AddAttribute(4, "AllowClear", true);
                builder.AddAttribute(5, "Placeholder", "选择 是 / 否");
                builder.AddAttribute(6, "SelectOptions", (RenderFragment)(b2 =>
                {
                    int seq = 0;
                    b2.OpenComponent<AntDesign.SelectOption<string, string>>(seq++);
                    b2.AddAttribute(seq++, "Value", "true");
                    b2.AddAttribute(seq++, "Label", "是");
                    b2.CloseComponent();
                    b2.OpenComponent<AntDesign.SelectOption<string, string>>(seq++);
                    b2.AddAttribute(seq++, "Value", "false");
                    b2.AddAttribute(seq++, "Label", "否");
                    b2.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            if (t == typeof(DateTime))
            {
                DateTime? dt = null;
                // Stored text is parsed with the zh-CN culture and treated as local time. Text
                // that does not parse leaves the picker empty, but the stored text is kept until
                // the user picks a value.
                if (!string.IsNullOrWhiteSpace(currentText) && DateTime.TryParse(currentText, CultureInfo.GetCultureInfo("zh-CN"), DateTimeStyles.AssumeLocal, out var parsed))
                {
                    dt = parsed;
                }
                builder.OpenComponent<AntDesign.DatePicker<DateTime?>>(0);
                builder.AddAttribute(1, "Value", dt);
                // A chosen date is written back with the same pattern the picker displays;
                // clearing the picker stores an empty string.
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, async (DateTime? v) => await SetDefaultText(fieldName, v?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty)));
                builder.AddAttribute(3, "Format", "yyyy-MM-dd HH:mm:ss");
                builder.AddAttribute(4, "ShowTime", true);
                builder.AddAttribute(5, "InputReadOnly", false);
                builder.AddAttribute(6, "Style", "width: 100%;");
                builder.AddAttribute(7, "Placeholder", "选择默认日期");
                builder.CloseComponent();
                return;
            }

            // int, long and short all use a long-valued number box. Text is parsed with integer
            // style and the invariant culture, so "42" shows 42, while text that does not parse
            // shows an empty box.
            if (t == typeof(int) || t == typeof(long) || t == typeof(short))
            {
                long? num = null;
                if (!string.IsNullOrWhiteSpace(currentText) && long.TryParse(currentText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
                {
                    num = parsed;
                }
                builder.OpenComponent<AntDesign.InputNumber<long?>>(0);
                builder.AddAttribute(1, "Value", num);
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<long?>(this, async (long? v) => await SetDefaultText(fieldName, v?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)));
                builder.AddAttribute(3, "Style", "width: 100%;");
                builder.AddAttribute(4, "Placeholder", "输入默认整数");
                builder.CloseComponent();
                return;
            }

            // decimal, double and float all use a decimal-valued box. NumberStyles.Any with the
            // invariant culture accepts group separators, so stored "1,234.5" displays as 1234.5
            // and is written back as "1234.5" after an edit.
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float))
            {
                decimal? num = null;
                if (!string.IsNullOrWhiteSpace(currentText) && decimal.TryParse(currentText, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
                {
                    num = parsed;
                }
                builder.OpenComponent<AntDesign.InputNumber<decimal?>>(0);
                builder.AddAttribute(1, "Value", num);
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, async (decimal? v) => await SetDefaultText(fieldName, v?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)));
                builder.AddAttribute(3, "Style", "width: 100%;");
                builder.AddAttribute(4, "Placeholder", "输入默认数值");
                builder.CloseComponent();
                return;
            }

            // Strings, Guids and any type not matched above fall through to a plain text box. For
            // Guid only the placeholder changes; the input's format is not checked here.
            builder.OpenComponent<AntDesign.Input<string>>(0);
            builder.AddAttribute(1, "Value", currentText);
            builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string? v) => await SetDefaultText(fieldName, v ?? string.Empty)));
            builder.AddAttribute(3, "Style", "width: 100%;");
            builder.AddAttribute(4, "Placeholder", t == typeof(Guid) ? "输入 GUID" : "输入默认文本");
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// 是否显示该行的"值映射"可折叠编辑区：只在已选具体源列且非自动生成/非默认值的行出现。
    /// 枚举字段：一律出现值映射区。
    /// 非枚举字段：已有非空映射时才出现，避免给所有文本字段都挂一个用不着的入口。
    /// </summary>
    private bool ShowValueMap(ImportFieldMeta field, string column, bool matched, bool isAutoGen, bool isUseDefault)
    {
        // Only the IsEnum flag is tested, unlike FieldTypeLabel and RenderDefaultInput, which also
        // look at the CLR type; a field whose type is an enum but whose flag is false is treated
        // like text here.
        if (!matched || isAutoGen || isUseDefault) return false;
        return field.IsEnum || HasValueMap(field.FieldName);
    }

    private bool HasValueMap(string fieldName) => ValueMapCount(fieldName) > 0;

    /// <summary>
    /// For example, a saved map {"男": "Male", "未知": ""} gives a count of 1, because the empty
    /// target is not counted.
    /// </summary>
    private int ValueMapCount(string fieldName)
    {
        if (Mapping.FieldValueMappings != null
            && Mapping.FieldValueMappings.TryGetValue(fieldName, out var dict) && dict != null)
        {
            // 只计非空目标值（空目标值视为"清除该条映射"，不计入）
            return dict.Count(kv => !string.IsNullOrEmpty(kv.Value));
        }
        return 0;
    }

    private void ToggleValueMap(string fieldName)
    {
        // Remove returns false when the name is absent, so a single call either collapses or
        // expands the editor. Names are compared case-insensitively.
        if (!ExpandedValueMaps.Remove(fieldName)) ExpandedValueMaps.Add(fieldName);
    }

    /// <summary>
    /// Removes the field's whole value map, including entries with empty targets, and notifies the
    /// parent only when something was removed. Expansion state is left as is; a non-enum field then
    /// fails ShowValueMap, so its editor disappears.
    /// </summary>
    private async Task ClearValueMap(string fieldName)
    {
        if (Mapping.FieldValueMappings != null && Mapping.FieldValueMappings.Remove(fieldName))
            await MappingChanged.InvokeAsync(Mapping);
    }

    /// <summary>
    /// 此字段在当前映射下的候选源值：先取已保存的映射键(保留其上次匹配关系)，
    /// 再补样本列里出现但映射里还没有的新值。
    /// </summary>
    private List<string> GetDistinctSourceValues(ImportFieldMeta field, string column)
    {
        // seen removes duplicates with ordinal comparison while ordered keeps first-seen order.
        // Saved keys come first so earlier pairings stay at the top.
        var ordered = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        if (Mapping.FieldValueMappings != null && Mapping.FieldValueMappings.TryGetValue(field.FieldName, out var dict) && dict != null)
        {
            foreach (var key in dict.Keys)
            {
                if (seen.Add(key)) ordered.Add(key);
            }
        }

        // The cap is checked against the whole list, saved keys included, before each row. With 45
        // saved keys, at most five new sample values are added, and saved keys alone are never cut
        // short.
        if (SampleRows != null && !string.IsNullOrEmpty(column))
        {
            foreach (var row in SampleRows)
            {
                if (ordered.Count >= ValueMapSampleLimit) break;
                // Rows without this column are skipped. Values are trimmed and null becomes an
                // empty string, so " A " and "A" produce one entry.
                if (row.TryGetValue(column, out var raw))
                {
                    var v = (raw ?? string.Empty).Trim();
                    if (seen.Add(v)) ordered.Add(v);
                }
            }
        }

        return ordered;
    }

    /// <summary>
    /// 某源值当前配置的目标值，未配置时为空串
    /// </summary>
    private string GetValueMapTarget(string fieldName, string srcValue)
    {
        // The lookup uses the comparer of the stored inner dictionary. A stored null target is
        // returned as an empty string, which the editors show as unset.
        if (Mapping.FieldValueMappings != null
            && Mapping.FieldValueMappings.TryGetValue(fieldName, out var dict) && dict != null
            && dict.TryGetValue(srcValue, out var target))
        {
            return target ?? string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// 设置某源值的目标值；目标值为空时移除该条映射，字段映射清空后整体移除
    /// </summary>
    private async Task SetValueMapTarget(string fieldName, string srcValue, string target)
    {
        // The outer and inner dictionaries are created lazily, both case-insensitive, so source
        // values differing only in case share one entry in a dictionary created here.
        Mapping.FieldValueMappings ??= new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        if (!Mapping.FieldValueMappings.TryGetValue(fieldName, out var dict) || dict == null)
        {
            dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Mapping.FieldValueMappings[fieldName] = dict;
        }
        // An empty target deletes the entry instead of storing it. If that leaves the field's map
        // empty, the whole field entry is removed; for example, clearing the only pair {"M":
        // "Male"} removes the field, so a non-enum field's editor is then hidden.
        if (string.IsNullOrEmpty(target)) dict.Remove(srcValue);
        else dict[srcValue] = target;
        if (dict.Count == 0) Mapping.FieldValueMappings.Remove(fieldName);
        // The parent is notified on every call, even when removing an entry that was not there.
        await MappingChanged.InvokeAsync(Mapping);
    }

    /// <summary>
    /// 值映射目标编辑控件：枚举字段给下拉，其余给文本框
    /// </summary>
    private RenderFragment RenderValueMapTarget(ImportFieldMeta field, string srcValue)
    {
        return builder =>
        {
            var fieldName = field.FieldName;
            var current = GetValueMapTarget(fieldName, srcValue);

            // The dropdown is used only when the field is flagged as an enum and has at least one
            // value; an enum field with no values gets the text box below.
            if (field.IsEnum && field.EnumValues != null && field.EnumValues.Count > 0)
            {
                builder.OpenComponent<AntDesign.Select<string, string>>(0);
                builder.AddAttribute(1, "Value", current);
                builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string? v) => await SetValueMapTarget(fieldName, srcValue, v ?? string.Empty)));
                builder.AddAttribute(3, "Style", "width: 100%;");
                builder.AddAttribute(4, "AllowClear", true);
                builder.AddAttribute(5, "Placeholder", "选择目标值（留空=不翻译）");
                builder.AddAttribute(6, "SelectOptions", (RenderFragment)(b2 =>
                {
                    int seq = 0;
                    foreach (var item in field.EnumValues)
                    {
                        b2.OpenComponent<AntDesign.SelectOption<string, string>>(seq++);
                        // Each enum entry's Key serves as both the stored value and the label, so
                        // translations store names, while the default editor stores the entry's
                        // Value.
                        b2.AddAttribute(seq++, "Value", item.Key);
                        b2.AddAttribute(seq++, "Label", item.Key);
                        b2.CloseComponent();
                    }
                }));
                builder.CloseComponent();
                return;
            }

            // Any text typed here becomes the target as entered; an empty box removes the pair
            // through SetValueMapTarget.
            builder.OpenComponent<AntDesign.Input<string>>(0);
            builder.AddAttribute(1, "Value", current);
            builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string? v) => await SetValueMapTarget(fieldName, srcValue, v ?? string.Empty)));
            builder.AddAttribute(3, "Style", "width: 100%;");
            builder.AddAttribute(4, "Placeholder", "目标值（留空=不翻译）");
            builder.CloseComponent();
        };
    }
}
