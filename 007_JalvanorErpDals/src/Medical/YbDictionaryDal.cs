/*
 * Reads insurance dictionary entries from a key/value table and turns coded values into display
 * labels. GetLabel fetches the stored value for a dictionary type, parses it as a JSON list of
 * value/label pairs, and returns the label whose value matches.
 */
using System;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保字典 DAL；备案时查本地值
    /// </summary>
    public class YbDictionaryDal
    {
        /// <summary>按 Key 查字典 Value</summary>
        public string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            // First gives the first matching row, or null when there is none, which is returned as
            // an empty string.
            var src = OrmDb.Instance.Fsql.Select<YbDictionaryEntity>()
                .Where(x => x.Key == key).First();
            return src?.Value ?? string.Empty;
        }

        /// <summary>按字典类型 + 值反查中文说明（如 "yb_mdtrt_cert_type" + "01" → "身份证"）</summary>
        /// <param name="type">字典类型，如 yb_mdtrt_cert_type</param>
        /// <param name="key">值，如 01</param>
        /// <returns>命中返回 label，否则返回 key 本身</returns>
        public string GetLabel(string type, string key)
        {
            // Any failure, including malformed JSON, returns the key unchanged. So does a missing
            // type entry, an empty list or a value with no match.
            try
            {
                var raw = GetValue(type);
                if (string.IsNullOrWhiteSpace(raw))
                {
                    return key;
                }
                var list = JsonConvert.DeserializeObject<System.Collections.Generic.List<YBDictionary>>(raw);
                if (list == null || list.Count == 0)
                {
                    return key;
                }
                var hit = list.Find(x => x.value == key);
                return hit != null ? hit.label : key;
            }
            catch (System.Exception)
            {
                return key;
            }
        }
    }
}
