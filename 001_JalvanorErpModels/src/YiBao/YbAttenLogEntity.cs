/*
 * FreeSql entity for the qwx_trd_ybattenlog table. Each row logs one entry about a person,
 * identified by certificate number and name, with a code, a free-text message and the operator who
 * acted. Unlike the call-log entity, it has no tenant column.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    [Table(Name = "qwx_trd_ybattenlog")]
    public class YbAttenLogEntity
    {
        [Column(Name = "ID", StringLength = 36, IsPrimary = true)]
        [Description("主键")]
        public string Id { get; set; }

        [Column(Name = "cert_no", StringLength = 32, IsNullable = true)]
        [Description("身份证号")]
        public string cert_no { get; set; }

        [Column(Name = "name", StringLength = 64, IsNullable = true)]
        [Description("姓名")]
        public string name { get; set; }

        [Column(Name = "code", StringLength = 64, IsNullable = true)]
        [Description("编码")]
        public string code { get; set; }

        [Column(Name = "msg", DbType = "text", IsNullable = true)]
        [Description("消息/原因")]
        public string msg { get; set; }

        [Column(Name = "operId", StringLength = 64, IsNullable = true)]
        [Description("操作人ID")]
        public string operId { get; set; }

        [Column(Name = "operName", StringLength = 64, IsNullable = true)]
        [Description("操作人姓名")]
        public string operName { get; set; }

        /// <summary>
        /// operTime is stored as text of up to 32 characters, so its format is whatever the writer
        /// supplies.
        /// </summary>
        [Column(Name = "operTime", StringLength = 32, IsNullable = true)]
        [Description("操作时间")]
        public string operTime { get; set; }
    }
}
