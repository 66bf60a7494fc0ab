/*
 * Stores one JSON-serialized print configuration per module name in non-deleted
 * DocumentTemplateEntity rows. GetConfig turns a row's JSON into a DocumentConfigDto and falls
 * back to an empty Dto. SaveConfig serializes a Dto and then inserts or updates that module's row,
 * and ResetToDefault goes through SaveConfig with an empty Dto.
 */
using System;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.Entites;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 单据打印模板 Dal（每模块一行，存 JSON）
    /// </summary>
    public class DocumentTemplateDal : BaseCommonDal<DocumentTemplateEntity>
    {
        /// <summary>
        /// Shared by reading and writing: null properties are left out of the stored JSON, and JSON
        /// members with no matching Dto property are skipped on read.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore, // 老数据里缺字段时跳过，不报错
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// 读取某模块的配置；没有就返回空 Dto
        /// </summary>
        public DocumentConfigDto GetConfig(string module)
        {
            if (string.IsNullOrWhiteSpace(module)) throw new ArgumentException("模块名不能为空", nameof(module));
            var entity = Orm.Select<DocumentTemplateEntity>()
                .Where(x => x.IsDeleted == false && x.Module == module)
                .ToOne();
            // With no matching row this passes null, so the caller gets an empty Dto rather than
            // null.
            return Deserialize(entity?.ConfigJson);
        }

        /// <summary>
        /// 保存某模块的配置。同一模块只保留一行（存在就更新，没有就新建）
        /// </summary>
        public void SaveConfig(string module, DocumentConfigDto config)
        {
            if (string.IsNullOrWhiteSpace(module)) throw new ArgumentException("模块名不能为空", nameof(module));
            if (config == null) throw new ArgumentNullException(nameof(config));

            var json = JsonConvert.SerializeObject(config, JsonSettings);

            var existing = Orm.Select<DocumentTemplateEntity>()
                .Where(x => x.IsDeleted == false && x.Module == module)
                .First();

            if (existing == null)
            {
                Orm.Insert(new DocumentTemplateEntity
                {
                    Module = module,
                    ConfigJson = json
                }).ExecuteAffrows();
            }
            else
            {
                // Only ConfigJson changes, keyed by the Id found above, so Module and other
                // columns keep their values.
                Orm.Update<DocumentTemplateEntity>()
                    .Where(x => x.Id == existing.Id)
                    .Set(x => x.ConfigJson, json)
                    .ExecuteAffrows();
            }
        }

        /// <summary>
        /// 重置为默认配置（保存一份空 Dto）
        /// </summary>
        public void ResetToDefault(string module)
        {
            SaveConfig(module, new DocumentConfigDto());
        }

        private static DocumentConfigDto Deserialize(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new DocumentConfigDto();
            try
            {
                // The JSON text "null" deserializes to null, hence the fallback to an empty Dto.
                return JsonConvert.DeserializeObject<DocumentConfigDto>(json, JsonSettings) ?? new DocumentConfigDto();
            }
            catch
            {
                // JSON 坏了就返回默认配置，别让一行脏数据拖垮整个打印
                return new DocumentConfigDto();
            }
        }
    }
}
