/*
 * ORM entity for the qwx_trd_ybrxbilllog table, one row per prescription upload log. Attributes
 * fix each column's name and size. ID is the only primary key and the only column not marked
 * nullable, two columns use the text type for long content, and TenantId comes from ITenant.
 * Times, ages and codes are all kept as strings, so the database does no date or number checks.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保处方上传日志表 ORM实体类
    /// </summary>
    [Table(Name = "qwx_trd_ybrxbilllog")]
    public class YbRxbillLogEntity : ITenant
    {
        /// <summary>
        /// Sized to 36 characters, the length of a hyphenated GUID string; it has no initializer,
        /// so it is null until set.
        /// </summary>
        [Column(Name = "ID", IsPrimary = true, StringLength = 36)]
        [Description("主键")]
        public string ID { get; set; }

        [Column(Name = "patnName", IsNullable = true, StringLength = 128)]
        [Description("患者姓名")]
        public string patnName { get; set; }

        /// <summary>
        /// Age is text capped at 16 characters, so no numeric range applies.
        /// </summary>
        [Column(Name = "patnAge", IsNullable = true, StringLength = 16)]
        [Description("年龄")]
        public string patnAge { get; set; }

        [Column(Name = "gend", IsNullable = true, StringLength = 8)]
        [Description("性别")]
        public string gend { get; set; }

        [Column(Name = "hiRxno", IsNullable = true, StringLength = 64)]
        [Description("医保处方编号")]
        public string hiRxno { get; set; }

        /// <summary>
        /// The trace code column allows 256 characters, more than any other code column here.
        /// </summary>
        [Column(Name = "rxTraceCode", IsNullable = true, StringLength = 256)]
        [Description("追溯码")]
        public string rxTraceCode { get; set; }

        /// <summary>
        /// Prescription time is stored as text up to 32 characters, in whatever format the caller
        /// stores.
        /// </summary>
        [Column(Name = "prscTime", IsNullable = true, StringLength = 32)]
        [Description("开方时间")]
        public string prscTime { get; set; }

        [Column(Name = "rxFilePath", IsNullable = true, StringLength = 512)]
        [Description("处方文件路径")]
        public string rxFilePath { get; set; }

        /// <summary>
        /// The raw response is kept as text, the only unbounded column besides diseCondDscr, so
        /// long replies are not cut by a length cap.
        /// </summary>
        [Column(Name = "rxResponse", IsNullable = true, DbType = "text")]
        [Description("接口响应原文")]
        public string rxResponse { get; set; }

        [Column(Name = "rxChkBizSn", IsNullable = true, StringLength = 64)]
        [Description("审核业务流水号")]
        public string rxChkBizSn { get; set; }

        [Column(Name = "SaleNo", IsNullable = true, StringLength = 32)]
        [Description("销售单号")]
        public string SaleNo { get; set; }

        [Column(Name = "rx_fixmedins_code", IsNullable = true, StringLength = 64)]
        [Description("开方定点机构编码")]
        public string rx_fixmedins_code { get; set; }

        [Column(Name = "rx_fixmedins_name", IsNullable = true, StringLength = 128)]
        [Description("开方定点机构名称")]
        public string rx_fixmedins_name { get; set; }

        [Column(Name = "medType", IsNullable = true, StringLength = 16)]
        [Description("医疗类别")]
        public string medType { get; set; }

        [Column(Name = "maindiagCode", IsNullable = true, StringLength = 64)]
        [Description("主诊断代码")]
        public string maindiagCode { get; set; }

        [Column(Name = "maindiagName", IsNullable = true, StringLength = 128)]
        [Description("主诊断名称")]
        public string maindiagName { get; set; }

        [Column(Name = "diseCodg", IsNullable = true, StringLength = 64)]
        [Description("病种编码")]
        public string diseCodg { get; set; }

        [Column(Name = "diseName", IsNullable = true, StringLength = 128)]
        [Description("病种名称")]
        public string diseName { get; set; }

        [Column(Name = "diseCondDscr", IsNullable = true, DbType = "text")]
        [Description("病情描述")]
        public string diseCondDscr { get; set; }

        [Column(Name = "pharName", IsNullable = true, StringLength = 64)]
        [Description("药师姓名")]
        public string pharName { get; set; }

        [Column(Name = "pharCode", IsNullable = true, StringLength = 64)]
        [Description("药师编码")]
        public string pharCode { get; set; }

        [Column(Name = "pharCertno", IsNullable = true, StringLength = 32)]
        [Description("药师身份证号")]
        public string pharCertno { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null, so a new row carries an empty tenant until
        /// one is assigned. It is sized by DbType varchar(64) instead of StringLength.
        /// </summary>
        [Column(Name = "TenantId", IsNullable = true, DbType = "varchar(64)")]
        [Description("租户Id")]
        public string TenantId { get; set; } = string.Empty;
    }
}
