using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保字典表 (表:ybdictionary)
    /// </summary>
    [Table(Name = "qwx_s_ybdictionary")]
    public class YbDictionaryEntity
    {
        /// <summary>
        /// 字典键 (VARCHAR(64))
        /// </summary>
        [Column(Name = "key", StringLength = 64, IsPrimary = true)]
        [Description("字典键")]
        public String Key { get; set; }

        /// <summary>
        /// 字典值 (TEXT - JSON)
        /// </summary>
        [Column(Name = "value", DbType = "text", IsNullable = true)]
        [Description("字典值 (JSON)")]
        public String Value { get; set; }
    }
}
