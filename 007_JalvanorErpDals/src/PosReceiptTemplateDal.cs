/*
 * Stores one receipt configuration per receipt type as JSON in ConfigJson and turns it back into
 * ReceiptConfigDto on read. GetConfig and GetAllTemplates both read through GetTemplate.
 * GetTemplate substitutes ReceiptConfigDto.CreateDefault when no enabled row exists, when the JSON
 * is blank or null, or when it fails to parse. SaveConfig is the write path, also used by
 * ResetToDefault. It updates the non-deleted row for the type or inserts one, and in both cases
 * leaves the row enabled.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.Entites;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>POS小票模板数据访问对象，封装模板库表的增删改查与配置读写。</summary>
    public class PosReceiptTemplateDal : BaseCommonDal<PosReceiptTemplateEntity>
    {
        /// <summary>
        /// Used only when reading: unknown JSON properties are skipped, and null values are not
        /// assigned, so those properties keep whatever value the DTO starts with.
        /// </summary>
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>获取指定票据类型当前启用的配置；不存在则返回该类型的默认配置。</summary>
        public ReceiptConfigDto GetConfig(string receiptType)
        {
            // 取模板记录，再在内存里反序列化
            var template = GetTemplate(receiptType);
            // 未配置时返回该类型的默认配置
            return template?.Config ?? ReceiptConfigDto.CreateDefault(receiptType);
        }

        /// <summary>获取指定票据类型的完整模板对象（含配置反序列化）。</summary>
        public PosReceiptTemplateDto GetTemplate(string receiptType)
        {
            // A blank type returns null; GetConfig then falls back to CreateDefault with that same
            // blank type.
            if (string.IsNullOrWhiteSpace(receiptType))
            {
                return null;
            }
            // 按票据类型查询未删除且启用的那一条
            var template = Orm.Select<PosReceiptTemplateEntity>()
                .Where(x => x.IsDeleted == false)
                .Where(x => x.ReceiptType == receiptType)
                .Where(x => x.IsEnabled == true)
                .ToOne<PosReceiptTemplateDto>();
            // Only enabled rows are selected, so a type whose row is disabled also lands here; the
            // default view built here is not saved.
            if (template == null)
            {
                // 不存在时返回该类型的默认模板视图
                return new PosReceiptTemplateDto
                {
                    ReceiptType = receiptType,
                    TemplateName = receiptType,
                    IsEnabled = true,
                    Config = ReceiptConfigDto.CreateDefault(receiptType)
                };
            }
            // 在内存里把 JSON 反序列化为配置对象
            template.Config = Deserialize(template.ConfigJson, receiptType);
            // The caller receives the row's columns plus the parsed Config, which is never null on
            // this path.
            return template;
        }

        /// <summary>获取全部启用的模板，供打印面板预览读取。</summary>
        public List<PosReceiptTemplateDto> GetAllTemplates()
        {
            var result = new List<PosReceiptTemplateDto>();
            // One entry per type in ConstDefinition.AllReceiptTypes, in that order, so the list
            // length matches that collection and types without an enabled row appear as defaults.
            foreach (var receiptType in ConstDefinition.AllReceiptTypes)
            {
                result.Add(GetTemplate(receiptType));
            }
            return result.ToList();
        }

        /// <summary>保存票据配置：存在则更新 ConfigJson，不存在则新增一条。</summary>
        public void SaveConfig(string receiptType, ReceiptConfigDto config, string templateName = null)
        {
            if (string.IsNullOrWhiteSpace(receiptType))
            {
                throw new ArgumentException("票据类型不能为空", nameof(receiptType));
            }
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // Serialized with default Newtonsoft settings, so null properties are written out;
            // JsonSettings skips them again on read.
            string json = JsonConvert.SerializeObject(config);
            // 查询该票据类型未删除的模板记录
            var mine = BaseCommonDal<PosReceiptTemplateEntity>.Orm.Select<PosReceiptTemplateEntity>()
                .Where(x => x.IsDeleted == false)
                .Where(x => x.ReceiptType == receiptType)
                .First();
            // The lookup ignores IsEnabled, so an existing disabled row is updated and re-enabled
            // rather than a second row being inserted; a new row takes receiptType as its name
            // when none is given.
            if (mine == null)
            {
                // 不存在时新增一条模板记录
                BaseCommonDal<PosReceiptTemplateEntity>.Orm.Insert(new PosReceiptTemplateEntity
                {
                    ReceiptType = receiptType,
                    TemplateName = string.IsNullOrWhiteSpace(templateName) ? receiptType : templateName,
                    ConfigJson = json,
                    IsEnabled = true
                }).ExecuteAffrows();
                // In the update below, SetIf touches TemplateName only when a name is given, so a
                // blank name keeps the stored one.
                return;
            }
            // 按主键更新配置、启用状态及（如有）模板名称
            BaseCommonDal<PosReceiptTemplateEntity>.Orm.Update<PosReceiptTemplateEntity>()
                .Set(x => x.ConfigJson, json)
                .Set(x => x.IsEnabled, true)
                .SetIf(!string.IsNullOrWhiteSpace(templateName), x => x.TemplateName, templateName)
                .Where(x => x.Id == mine.Id)
                .ExecuteAffrows();
        }

        /// <summary>将指定票据类型的配置恢复为默认。</summary>
        public void ResetToDefault(string receiptType)
        {
            if (string.IsNullOrWhiteSpace(receiptType))
            {
                throw new ArgumentException("票据类型不能为空", nameof(receiptType));
            }
            // No name is passed, so an existing row keeps its name, gets the default JSON and is
            // enabled.
            SaveConfig(receiptType, ReceiptConfigDto.CreateDefault(receiptType));
        }

        /// <summary>
        /// Never returns null: blank JSON, JSON that deserializes to null, and any parse exception
        /// all fall back to CreateDefault for the type.
        /// </summary>
        static ReceiptConfigDto Deserialize(string json, string receiptType)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return ReceiptConfigDto.CreateDefault(receiptType);
            }
            try
            {
                return JsonConvert.DeserializeObject<ReceiptConfigDto>(json, JsonSettings)
                    ?? ReceiptConfigDto.CreateDefault(receiptType);
            }
            catch
            {
                // 数据库中存在旧格式时，回退到内置默认值
                return ReceiptConfigDto.CreateDefault(receiptType);
            }
        }
    }
}
