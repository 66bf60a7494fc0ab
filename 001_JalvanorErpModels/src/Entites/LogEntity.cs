/*
 * Maps one operation log row to qwx_sys_log through FreeSql. Each row records the operator's id
 * and name, the time, the operation type, the module name, the input and output text, and a
 * remark.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// Only the Table attribute names the mapping here. These properties carry no Description
    /// attributes, unlike the neighbouring entities.
    /// </summary>
    [Table(Name = "qwx_sys_log")]
    public class LogEntity : BaseEntity
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string OperatorId { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OperatorName { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? OperatorTime { get; set; }
        /// <summary>
        /// 操作类型
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string OperType { get; set; } = string.Empty;

        /// <summary>
        /// 模块名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string MoudleName { get; set; } = string.Empty;

        /// <summary>
        /// Input text has to fit the 2048-character varchar column. It has no initializer, so it
        /// stays null unless assigned.
        /// </summary>
        [Column(DbType = "varchar(2048)", IsNullable = true)]
        public string Input { get; set; }
        /// <summary>
        /// Output has the same 2048-character limit and null default as Input. OperType, MoudleName
        /// and Remark start as empty strings instead.
        /// </summary>
        [Column(DbType = "varchar(2048)", IsNullable = true)]
        public string Output { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;
    }
}
