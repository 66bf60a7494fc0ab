using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 仪器设备登记
    /// </summary>
    [Description("仪器设备登记")]
    [Table(Name = "qwx_gsp_device")]
    public class GspDeviceEntity : BaseEntity
    {
        /// <summary>
        /// 登记日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("登记日期")]
        public DateTime RegistrationDate { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("设备名称")]
        public string DeviceName { get; set; } = string.Empty;
        /// <summary>
        /// 设备编号
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("设备编号")]
        public string DeviceSN { get; set; } = string.Empty;
        /// <summary>
        /// 设备型号
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("设备型号")]
        public string DeviceModel { get; set; } = string.Empty;
        /// <summary>
        /// 生产厂家
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("生产厂家")]
        public string Factory { get; set; } = string.Empty;
        /// <summary>
        /// 出厂日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("出厂日期")]
        public DateTime? FactoryDate { get; set; }
        /// <summary>
        /// 购买日期
        /// </summary>
        [Column(IsNullable = true)]
        [Description("购买日期")]
        public DateTime? PurchaseDate { get; set; }
        /// <summary>
        /// 使用部门
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("使用部门")]
        public string UsageDepartment { get; set; } = string.Empty;
        /// <summary>
        /// 设备状态
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("设备状态")]
        public string DeviceStatus { get; set; } = string.Empty;
        /// <summary>
        /// 负责人员
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("负责人员")]
        public string ResponsiblePersonId { get; set; } = string.Empty;
        /// <summary>
        /// 负责人员
        /// </summary>
        [Column(DbType = "varchar(100)", IsIgnore = true, IsNullable = true)]
        [Description("负责人员")]
        public string ResponsiblePersonName { get; set; } = string.Empty;
        /// <summary>
        /// 检定周期
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("检定周期")]
        public string CalibrationPeriod { get; set; } = string.Empty;
        /// <summary>
        /// 存放位置
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        [Description("存放位置")]
        public string StoragePlace { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
    }
}
