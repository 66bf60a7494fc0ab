using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 中药饮片处方主表（用于中药配方开方及续方）
    /// </summary>
    [Table(Name = "qwx_tcm_formula")]
    public class TcmFormulaEntity : BaseEntity
    {
        /// <summary>
        /// 处方名称（如「感冒方」）
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string FormulaName { get; set; }

        /// <summary>
        /// 购药人/患者姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string BuyerName { get; set; }

        /// <summary>
        /// 购药人身份证号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string BuyerIdNo { get; set; }

        /// <summary>
        /// 购药人手机号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string BuyerPhone { get; set; }

        /// <summary>
        /// 购药人性别（true=男，false=女）
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool BuyerGender { get; set; }

        /// <summary>
        /// 购药人年龄
        /// </summary>
        [Column(IsNullable = true)]
        public int BuyerAge { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string MemberId { get; set; }

        /// <summary>
        /// 医师姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DoctorName { get; set; }

        /// <summary>
        /// 医院名称
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string HospitalName { get; set; }

        /// <summary>
        /// 诊断
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string Diagnosis { get; set; }

        /// <summary>
        /// 审核药师姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ReviewPharmacist { get; set; }

        /// <summary>
        /// 调配药师姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DispensePharmacist { get; set; }

        /// <summary>
        /// 煎法（如「武火30分钟」）
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string DecoctMethod { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string Remark { get; set; }

        /// <summary>
        /// 使用次数
        /// </summary>
        [Column(IsNullable = true)]
        public int UsageCount { get; set; }

        /// <summary>
        /// 最后使用时间
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? LastUsedTime { get; set; }

        /// <summary>
        /// 默认剂数
        /// </summary>
        [Column(IsNullable = true)]
        public int DefaultDoseCount { get; set; } = 1;
    }
}
