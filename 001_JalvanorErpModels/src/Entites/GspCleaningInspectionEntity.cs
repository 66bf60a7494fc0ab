using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 清洁卫生检查记录表 预计主要包含以下内容：
    /// 环境清洁、门窗清洁、设备清洁、货柜清洁、货物清洁、冷藏柜清洁
    /// </summary>
    [Description("清洁卫生检查记录")]
    [Table(Name = "qwx_gsp_cleaning_inspection")]
    public class GspCleaningInspectionEntity : BaseEntity
    {
        /// <summary>
        /// 环境清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsHuanJingCleaning { get; set; }
        /// <summary>
        /// 门窗清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsMenChuangCleaning { get; set; }
        /// <summary>
        /// 设备清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsSheBeiCleaning { get; set; }
        /// <summary>
        /// 货柜清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsHuoGuiCleaning { get; set; }
        /// <summary>
        /// 货物清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsGoodsCleaning { get; set; }
        /// <summary>
        /// 冷藏柜清洁
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsLengCangGuiCleaning { get; set; }
        /// <summary>
        /// 检查日期
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime InspectionDate { get; set; } = DateTime.Now;
        /// <summary>
        /// 驻点培训HR
        /// </summary>

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string InspectorId { get; set; } = string.Empty;
        /// <summary>
        /// 驻点培训姓名
        /// </summary>

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string InspectorName { get; set; } = string.Empty;
        /// <summary>
        /// 质量负责人HR
        /// </summary>

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string QualityManagerId { get; set; } = string.Empty;
        /// <summary>
        /// 质量负责人姓名
        /// </summary>

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string QualityManagerName { get; set; } = string.Empty;
        /// <summary>
        /// 处理人HR
        /// </summary>

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string ProcessorId { get; set; } = string.Empty;
        /// <summary>
        /// 处理人姓名
        /// </summary>

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ProcessorName { get; set; } = string.Empty;
        /// <summary>
        /// 发现问题描述
        /// </summary>

        [Column(DbType = "varchar(200)", IsNullable = true)]
        public string ProblemsFound { get; set; } = string.Empty;
        /// <summary>
        /// 处理时间
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? ProcessingTime { get; set; }
        /// <summary>
        /// 处理措施
        /// </summary>

        [Column(DbType = "varchar(200)", IsNullable = true)]
        public string ProcessingMeasures { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>

        [Column(DbType = "varchar(200)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;
    }
}
