using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 清斗复核
    /// </summary>
    [Description("清斗复核记录")]
    [Table(Name = "qwx_gsp_clearing_review")]
    public class GspClearingReviewEntity : BaseEntity
    {
        /// <summary>
        /// 复核日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("复核日期")]
        public DateTime ReviewDate { get; set; }
        /// <summary>
        /// 药品名称
        /// </summary>

        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("药品名称")]
        public string DrugName { get; set; } = string.Empty;
        /// <summary>
        /// 批号
        /// </summary>

        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;
        /// <summary>
        /// 清斗人员Id
        /// </summary>

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("清斗人员Id")]
        public string ClearingPersonId { get; set; } = string.Empty;
        /// <summary>
        /// 清斗人员姓名
        /// </summary>

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("清斗人员姓名")]
        public string ClearingPersonName { get; set; } = string.Empty;
        /// <summary>
        /// 复核人员Id
        /// </summary>

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("复核人员Id")]
        public string ReviewPersonId { get; set; } = string.Empty;
        /// <summary>
        /// 复核人员姓名
        /// </summary>

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("复核人员姓名")]
        public string ReviewPersonName { get; set; } = string.Empty;
        /// <summary>
        /// 清斗结果
        /// </summary>

        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("清斗结果")]
        public string ClearingResult { get; set; } = string.Empty;
        /// <summary>
        /// 发现问题
        /// </summary>

        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("发现问题")]
        public string ProblemsFound { get; set; } = string.Empty;
        /// <summary>
        /// 处理措施
        /// </summary>

        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("处理措施")]
        public string TreatmentMeasures { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>

        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
    }
}
