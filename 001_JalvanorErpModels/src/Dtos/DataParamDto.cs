/*
 * Carries system configuration entries and wraps a list of them for typed lookup by code.
 * DataParamInfoDto keeps the list private and exposes settings as properties whose own names are
 * the codes they look up. Entp is read this way: its Value is stored as JSON text and deserialized
 * to a plain string.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 系统配置 Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class DataParamDto : BaseDto
    {
        /// <summary>
        /// 配置项编码
        /// </summary>
        [Description("配置项编码")]
        public string Code { get; set; }

        /// <summary>
        /// 配置名
        /// </summary>
        [Description("配置名")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 说明
        /// </summary>
        [Description("说明")]
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// 默认配置值
        /// </summary>
        [Description("默认配置值")]
        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// 配置值
        /// </summary>
        [Description("配置值")]
        public string Value { get; set; } = string.Empty;

        public bool IsValueChanged { get; set; } = false;

        /// <summary>
        /// 款台编号
        /// </summary>
        [Description("款台编号")]
        public string PosId { get; set; } = string.Empty;

        /// <summary>
        /// 值类型
        /// </summary>
        [Description("值类型")]
        public string ValueDataType { get; set; } = string.Empty;
    }

    /// <summary>
    /// 系统配置项信息
    /// </summary>
    public class DataParamInfoDto
    {
        private List<DataParamDto> DataParams { get; set; } = new List<DataParamDto>();

        public DataParamInfoDto() { }

        public DataParamInfoDto(List<DataParamDto> dataParams)
        {
            // A null list is replaced with an empty one, so later lookups find nothing instead of
            // throwing.
            DataParams = dataParams ?? new List<DataParamDto>();
        }

        /// <summary>
        /// Compares Code with exact, case-sensitive equality and takes the first match when codes
        /// repeat.
        /// </summary>
        private DataParamDto? GetDataParam(string code) => DataParams.FirstOrDefault(p => p.Code == code);

        /// <summary>
        /// 经营供应商的企业唯一Id。
        /// </summary>
        public string Entp
        {
            get
            {
                var data = GetDataParam(nameof(Entp));
                if (data == null) return string.Empty;
                // Value must hold a JSON string literal: a stored value of "ABC", quotes included,
                // yields ABC. When no entry has this code, the getter returns an empty string.
                return JsonConvert.DeserializeObject<string>(data.Value)!;
            }
        }
    }
}
