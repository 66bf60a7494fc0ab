/*
 * Holds an import mapping template and converts its MappingJson between stored text and a
 * FieldMapping made of field-to-column pairs, per-field defaults and per-field value maps.
 * GetFullMapping reads two shapes. One is the wrapped form with fieldToColumn, fieldDefaults and
 * fieldValueMappings keys. The other is a flat object whose direction it infers from the caller's
 * valid field names. GetFieldToColumnMapping returns only the FieldToColumn part of that result.
 * SerializeMapping goes the other way and always writes the wrapped form with unusable entries
 * removed, so a template loaded from a flat object is saved back wrapped.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 数据导入映射模板 Dto。
    /// </summary>
    public class DataImportMappingTemplateDto
    {
        /// <summary>
        /// 模板名称。
        /// </summary>
        public string TemplateName { get; set; } = string.Empty;

        /// <summary>
        /// 适用的目标对象名（如 "GoodsInfo"）。
        /// </summary>
        public string TargetType { get; set; } = string.Empty;

        /// <summary>
        /// 列映射 JSON（字段 → Excel 表头列名）。
        /// </summary>
        public string MappingJson { get; set; } = string.Empty;

        /// <summary>
        /// 模板 Id。
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 描述 / 备用说明。
        /// </summary>
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// 是否为系统默认模板。
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// 使用次数（统计常用模板）。
        /// </summary>
        public int UseCount { get; set; }

        /// <summary>
        /// 最后使用时间。
        /// </summary>
        public DateTime? LastUsedTime { get; set; }

        /// <summary>
        /// 模板创建者的显示名。
        /// </summary>
        public string CreatorName { get; set; } = string.Empty;

        /// <summary>
        /// 创建时间。
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 该模板是否属于云库机构。
        /// </summary>
        public bool IsCloud { get; set; }

        /// <summary>
        /// 把 <see cref="MappingJson"/> 解析为 字段名 -> Excel 列名 字典。
        /// 注意：含 fieldToColumn 等子对象的新格式无法按此方式解析，此时返回 null。
        /// 需要完整信息（包括默认值）请调用 <see cref="GetFullMapping"/>。
        /// </summary>
        public Dictionary<string, string>? GetMapping()
        {
            // Null, empty or whitespace JSON yields null rather than an empty dictionary.
            if (string.IsNullOrWhiteSpace(MappingJson)) return null;
            try
            {
                // Works only for a flat object; nested object values, as in the wrapped form, make
                // deserialization throw, and the catch below turns that into null.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(MappingJson);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 便捷方法：返回字段名→列名字典。
        /// </summary>
        public Dictionary<string, string>? GetFieldToColumnMapping(ICollection<string> validFieldNames)
        {
            // Returns null whenever GetFullMapping does (empty, unparsable or non-object JSON),
            // and an empty dictionary for an empty JSON object.
            var full = GetFullMapping(validFieldNames);
            return full?.FieldToColumn;
        }

        /// <summary>
        /// 解析 <see cref="MappingJson"/> 为含默认值的 <see cref="FieldMapping"/>。
        /// </summary>
        /// <param name="validFieldNames">合法字段名集合，用于方向识别</param>
        /// <remarks>
        /// <para>
        /// 支持两种格式（向后兼容，方向自动识别）：
        /// </para>
        /// <para>
        /// <b>旧格式 A（字段名→Excel列名）：</b>
        /// <code>
        /// { "GoodCode": "编码", "GoodName": "名称" }
        /// </code>
        /// </para>
        /// <para>
        /// <b>旧格式 B（Excel列名→字段名）：</b>
        /// <code>
        /// { "编码": "GoodCode", "名称": "GoodName" }
        /// </code>
        /// </para>
        /// <para>
        /// <b>带默认值格式：</b>
        /// <code>
        /// { "fieldToColumn": { "GoodCode": "编码" }, "fieldDefaults": { "GoodCode": "ERP自动生成" } }
        /// </code>
        /// 若对象无 <c>fieldToColumn</c> / <c>fieldDefaults</c> / <c>fieldValueMappings</c> 键，整个对象视为旧格式。
        /// </para>
        /// </remarks>
        public FieldMapping? GetFullMapping(ICollection<string> validFieldNames)
        {
            if (string.IsNullOrWhiteSpace(MappingJson)) return null;
            JToken root;
            try
            {
                // The JSON is parsed as a generic token first, so the root shape can be checked
                // before choosing a format; malformed JSON returns null.
                root = JToken.Parse(MappingJson);
            }
            catch
            {
                return null;
            }

            var rootObj = root as JObject;
            // A root that is an array or a scalar is not a mapping, so it also returns null.
            if (rootObj == null) return null;

            // 尝试找 fieldToColumn / fieldDefaults / fieldValueMappings 子键（新格式）
            var fieldToColumnProp = rootObj.Properties().FirstOrDefault(p => string.Equals(p.Name, "fieldToColumn", StringComparison.OrdinalIgnoreCase));
            var fieldDefaultsProp = rootObj.Properties().FirstOrDefault(p => string.Equals(p.Name, "fieldDefaults", StringComparison.OrdinalIgnoreCase));
            var fieldValueMappingsProp = rootObj.Properties().FirstOrDefault(p => string.Equals(p.Name, "fieldValueMappings", StringComparison.OrdinalIgnoreCase));

            if (fieldToColumnProp != null || fieldDefaultsProp != null || fieldValueMappingsProp != null)
            {
                // 新格式
                var mapping = new FieldMapping();
                // A wrapper key whose value is not an object is skipped rather than rejected,
                // which leaves that part of the mapping empty.
                if (fieldToColumnProp?.Value is JObject fc)
                {
                    foreach (var p in fc.Properties())
                    {
                        // Values are stringified, so the number 5 becomes "5", a JSON null becomes
                        // an empty string, and a nested object is kept as its JSON text.
                        mapping.FieldToColumn[p.Name] = p.Value?.ToString() ?? string.Empty;
                    }
                }
                if (fieldDefaultsProp?.Value is JObject fd)
                {
                    foreach (var p in fd.Properties())
                    {
                        mapping.FieldDefaults[p.Name] = p.Value?.ToString() ?? string.Empty;
                    }
                }
                if (fieldValueMappingsProp?.Value is JObject fvm)
                {
                    foreach (var p in fvm.Properties())
                    {
                        // Only object-valued entries are taken. Each inner map matches source
                        // values without regard to case. An inner object with no entries is
                        // dropped, so no field gets an empty value map from this method.
                        if (p.Value is JObject inner)
                        {
                            var valueMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            foreach (var iv in inner.Properties())
                            {
                                valueMap[iv.Name] = iv.Value?.ToString() ?? string.Empty;
                            }
                            if (valueMap.Count > 0) mapping.FieldValueMappings[p.Name] = valueMap;
                        }
                    }
                }
                return mapping;
            }

            // 旧格式：整个对象便是字段→Excel列名，或 Excel列名→字段名
            var flat = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in rootObj.Properties())
            {
                // The flat copy is case-insensitive, so keys that differ only by case collapse
                // into the last one read.
                flat[p.Name] = p.Value?.ToString() ?? string.Empty;
            }
            // An empty object gives an empty mapping, not null, so callers can tell it apart from
            // unreadable JSON.
            if (flat.Count == 0) return new FieldMapping();

            // 按键与值命中合法字段名的数量识别方向
            var fieldNameSet = new HashSet<string>(validFieldNames, StringComparer.OrdinalIgnoreCase);
            // For example, with valid names {GoodCode, GoodName} and
            // {"Code":"GoodCode","Name":"GoodName"}, keys hit 0 and values hit 2, so the map is
            // reversed. A tie, including 0 to 0, keeps the keys as field names.
            var keyHitFull = flat.Keys.Count(k => fieldNameSet.Contains(k));
            var valueHitFull = flat.Values.Count(v => !string.IsNullOrEmpty(v) && fieldNameSet.Contains(v));

            var result = new FieldMapping();
            if (valueHitFull > keyHitFull)
            {
                // 旧格式 B：Excel列名→字段名，反转为 字段名→Excel列名
                foreach (var kv in flat)
                {
                    if (!string.IsNullOrEmpty(kv.Value))
                    {
                        // When several columns name the same field, the later one wins; entries
                        // with an empty field name are dropped.
                        result.FieldToColumn[kv.Value] = kv.Key;
                    }
                }
            }
            else
            {
                // 旧格式 A：字段名→Excel列名
                foreach (var kv in flat)
                {
                    // Keys are copied as written even when they are not valid field names, and
                    // empty column names are kept here; SerializeMapping drops the empty ones when
                    // saving.
                    result.FieldToColumn[kv.Key] = kv.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// 序列化完整 <see cref="FieldMapping"/> 为模板 JSON。
        /// 始终生成新格式（fieldToColumn / fieldDefaults / fieldValueMappings）。
        /// </summary>
        public static string SerializeMapping(FieldMapping? mapping)
        {
            // A null mapping becomes an empty JSON object, which GetFullMapping reads back as an
            // empty flat mapping.
            if (mapping == null) return "{}";

            // 仅保留有效的 字段→Excel列名，避免脏数据累积
            var cleanFieldToColumn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in mapping.FieldToColumn)
            {
                // Fields mapped to an empty column are removed here. Both filters below check
                // against this cleaned set rather than the raw input.
                if (!string.IsNullOrEmpty(kv.Value))
                {
                    cleanFieldToColumn[kv.Key] = kv.Value;
                }
            }

            // 默认值只保留对应字段映射为"默认值"标记的
            var cleanDefaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (mapping.FieldDefaults != null)
            {
                foreach (var kv in mapping.FieldDefaults)
                {
                    // A default is kept only when its field is still mapped to the $$DEFAULT$$
                    // marker, with exact case, and the default itself is non-empty. For example,
                    // GoodCode → $$DEFAULT$$ with default X is kept, while GoodCode → Code with
                    // default X is dropped.
                    if (cleanFieldToColumn.TryGetValue(kv.Key, out var excelCol)
                        && string.Equals(excelCol, "$$DEFAULT$$", StringComparison.Ordinal)
                        && !string.IsNullOrEmpty(kv.Value))
                    {
                        cleanDefaults[kv.Key] = kv.Value;
                    }
                }
            }

            // 值映射只保留对应字段仍在映射里、且不是"自动生成"/"默认值"的
            var cleanValueMappings = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (mapping.FieldValueMappings != null)
            {
                foreach (var kv in mapping.FieldValueMappings)
                {
                    // A value map is dropped when it is null or empty, when its field is no longer
                    // mapped, or when the field is mapped to either the $$AUTO_GENERATE$$ or the
                    // $$DEFAULT$$ marker.
                    if (kv.Value == null || kv.Value.Count == 0) continue;
                    if (!cleanFieldToColumn.TryGetValue(kv.Key, out var excelCol)) continue;
                    if (string.Equals(excelCol, "$$AUTO_GENERATE$$", StringComparison.Ordinal)) continue;
                    if (string.Equals(excelCol, "$$DEFAULT$$", StringComparison.Ordinal)) continue;
                    var cleanInner = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var iv in kv.Value)
                    {
                        // Empty source keys are dropped and null targets are stored as empty
                        // strings; a map left empty after this is not written.
                        if (!string.IsNullOrEmpty(iv.Key)) cleanInner[iv.Key] = iv.Value ?? string.Empty;
                    }
                    if (cleanInner.Count > 0) cleanValueMappings[kv.Key] = cleanInner;
                }
            }

            // All three keys are written even when their contents are empty, so reloading the
            // output always takes the wrapped-format branch.
            var wrapper = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["fieldToColumn"] = cleanFieldToColumn,
                ["fieldDefaults"] = cleanDefaults,
                ["fieldValueMappings"] = cleanValueMappings
            };
            return JsonConvert.SerializeObject(wrapper);
        }
    }
}
