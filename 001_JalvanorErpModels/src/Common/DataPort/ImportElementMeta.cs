using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 业务表暴露给数据导入模块的字段元数据。
    /// 由具体业务表的 IDataImportTarget 实现里返回一组。
    /// </summary>
    public class ImportFieldMeta
    {
        /// <summary>目标业务表模型属性名（如 "FullName"），用于落库时反射赋值。</summary>
        public string FieldName { get; set; } = string.Empty;

        /// <summary>给用户看的字段名（如 "女性会员姓名"）。</summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// The target CLR type the source text is converted to before it is assigned to FieldName.
        /// </summary>
        public Type FieldType { get; set; } = typeof(string);

        /// <summary>
        /// A row whose value for this field is empty fails as ImportErrorType.RequiredMissing.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// The field or fields used to detect an existing record, which makes the
        /// ImportConflictStrategy apply.
        /// </summary>
        public bool IsBusinessKey { get; set; }

        public string Description { get; set; }
        public string Example { get; set; }

        /// <summary>字段别名（Excel 源列头候选名）。多个别名表示多个拼写方式都行。</summary>
        public List<string> Aliases { get; set; }

        /// <summary>
        /// 是否为枚举字段。对 Store性别/客户等级这类列，
        /// Excel 里可能是 男/女 或 M/F 或 0/1 各种拼写。
        /// </summary>
        public bool IsEnum { get; set; }

        /// <summary>
        /// 枚举映射：Excel 文本（trim 后）→ 这个枚举类型里的数值。
        /// 启用 IsEnum 时必须给。
        /// </summary>
        public Dictionary<string, int> EnumValues { get; set; }

        /// <summary>文本匹配不到时是否回退到枚举的默认值（0）。Store性别默认这种情况回退。</summary>
        public bool EnumFallbackToDefault { get; set; }

        /// <summary>字段是否支持"自动生成"—— 用户可在字段映射里勾选"字段类型"=自动生成，
        /// Excel 全行为此字段留空时由编排层触发后端调 SuperSequence 自动取号，
        /// 整批下所有行合并取同 ruleNo 的号（底层有跳号保护）。
        /// 典型：Member.CardNo（卡号一般应按会员资料异步取号与顺序递增）。</summary>
        public bool SupportsAutoGenerate { get; set; }

        /// <summary>字段是否禁止默认值填充（编排层检查）。
        /// 典型：Member.CardNo（卡号必须是全局唯一，不能集中到导入者默认门店下）。</summary>
        public bool DisallowDefaultValue { get; set; }
    }

    /// <summary>
    /// 前端通过此结构与后端交换：字段 ↔ Excel 列映射、未映射字段的默认值、枚举值映射。
    /// </summary>
    public class FieldMapping
    {
        /// <summary>Key：业务字段名（FieldName）；Value：源 Excel 列名。
        /// Value 允许两个特殊取值：<see cref="AutoGenerateToken"/> 表示整批 Excel 全部留空、
        /// 由后端调 SuperSequence 取指定 ruleNo 的号；
        /// <see cref="DefaultValueToken"/> 表示使用用户在 FieldDefaults 里配的默认值（该列不读 Excel）。</summary>
        public Dictionary<string, string> FieldToColumn { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>未映射字段（Key=业务字段名）的默认值。
        /// 当 FieldToColumn 里的值 = <see cref="DefaultValueToken"/> 时也从这里读。</summary>
        public Dictionary<string, string> FieldDefaults { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 按字段的枚举映射覆盖：Key=业务字段名，Value=(Excel 源值 trim 后 → 字段显示值)。
        /// 前端打开「枚举值映射」弹窗时，先从 <see cref="ImportFieldMeta.EnumValues"/> 预填，
        /// 用户改完后回传这里。后端 ResolveFieldValue 优先用它，回退到 Meta.EnumValues。
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> FieldValueMappings { get; set; }
            = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>拿到某字段的源值映射；可能返回 null（该字段用的是 Meta 默认）。</summary>
        public IReadOnlyDictionary<string, string> GetValueMap(string fieldName)
        {
            // A missing, null or empty per-field map all return null, which tells the caller to
            // fall back to ImportFieldMeta.EnumValues.
            if (FieldValueMappings != null && FieldValueMappings.TryGetValue(fieldName, out var m)
                && m != null && m.Count > 0)
                return m;
            return null;
        }

        /// <summary>字段是否配置为"自动生成"（整批留空时由后端调单号服务）。</summary>
        public const string AutoGenerateToken = "$$AUTO_GENERATE$$";
        /// <summary>
        /// The token must match exactly and case-sensitively. A field that is absent from
        /// FieldToColumn is never treated as auto-generate.
        /// </summary>
        public bool IsAutoGenerate(string fieldName)
            => FieldToColumn.TryGetValue(fieldName, out var v) && string.Equals(v, AutoGenerateToken, StringComparison.Ordinal);

        /// <summary>字段是否配置为"使用默认值"（不读 Excel 单元格，整批统一用 FieldDefaults）。</summary>
        public const string DefaultValueToken = "$$DEFAULT$$";
        /// <summary>
        /// Like IsAutoGenerate, this needs an exact ordinal match of the token.
        /// </summary>
        public bool IsUseDefault(string fieldName)
            => FieldToColumn.TryGetValue(fieldName, out var v) && string.Equals(v, DefaultValueToken, StringComparison.Ordinal);

        /// <summary>
        /// Never returns null. A missing dictionary, a missing key and a null value all give an
        /// empty string.
        /// </summary>
        public string GetDefaultText(string fieldName)
        {
            return FieldDefaults != null && FieldDefaults.TryGetValue(fieldName, out var v)
                ? (v ?? string.Empty) : string.Empty;
        }
    }
}
