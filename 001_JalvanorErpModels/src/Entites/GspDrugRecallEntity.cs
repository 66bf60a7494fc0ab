using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 药品召回记录
    /// </summary>
    [Description("药品召回记录")]
    [Table(Name = "qwx_gsp_drug_recall")]
    public class GspDrugRecallEntity : BaseEntity
    {
        /// <summary>
        /// 药品召回单号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("召回单号")]
        public string DRNo { get; set; } = string.Empty;
        /// <summary>
        /// 药品名称
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("药品名称")]
        public string DrugName { get; set; } = string.Empty;
        /// <summary>
        /// 规格
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("规格")]
        public string Style { get; set; } = string.Empty;
        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;
        /// <summary>
        /// 生产厂家
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("生产厂家")]
        public string Manufacturer { get; set; } = string.Empty;
        /// <summary>
        /// 召回原因
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("召回原因")]
        public string RecallReason { get; set; } = string.Empty;
        /// <summary>
        /// 召回数量
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("召回数量")]
        public string RecallQuantity { get; set; } = string.Empty;
        /// <summary>
        /// 召回范围
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("召回范围")]
        public string RecallScope { get; set; } = string.Empty;
        /// <summary>
        /// 处理措施
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("处理措施")]
        public string TreatmentMeasures { get; set; } = string.Empty;
        /// <summary>
        /// 召回结果
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("召回结果")]
        public string RecallResult { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// 召回日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("召回日期")]
        public DateTime RecallDate { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [Column(DbType = "varchar(50)", IsNullable = true)]
        [Description("单位")]
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// 召回级别
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("召回级别")]
        public string DRLevel { get; set; } = string.Empty;
        /// <summary>
        /// 召回方式
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("召回方式")]
        public string Methods { get; set; } = string.Empty;
    }
}
