/*
 * Stores one maintenance entry for a registered device, linked by DeviceId, and copies the
 * device's name, number and model into snapshot columns when it is written. The read-only
 * DeviceName, DeviceSN and DeviceModel properties return the snapshot when it is non-empty and
 * otherwise fall back to the attached Deviceinfo, then to an empty string. For example, a
 * DeviceNameSnapshot of "" with Deviceinfo.DeviceName "Fridge A" yields "Fridge A", while a
 * snapshot of "Fridge B" yields "Fridge B" whatever Deviceinfo holds. FactoryDate and PurchaseDate
 * have no snapshot and come only from Deviceinfo. None of these derived properties is a column.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;


namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 仪器设备养护记录
    /// </summary>
    [Description("仪器设备养护记录")]
    [Table(Name = "qwx_gsp_device_maintenance")]
    public class GspDeviceMaintenanceEntity : BaseEntity
    {
        /// <summary>
        /// 养护日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? MaintenanceDate { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        [Column(DbType = "varchar(40)", IsNullable = true)]
        public string DeviceId { get; set; } = string.Empty;
        /// <summary>
        /// 养护人Id
        /// </summary>
        [Column(DbType = "varchar(40)", IsNullable = true)]
        public string MaintenancePersonId { get; set; } = string.Empty;
        /// <summary>
        /// 养护人-取值用户姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string MaintenancePersonName { get; set; } = string.Empty;
        /// <summary>
        /// 设备名称-快照值（防止设备删除后显示为空）
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string DeviceNameSnapshot { get; set; } = string.Empty;
        /// <summary>
        /// 设备编号快照
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DeviceSNSnapshot { get; set; } = string.Empty;
        /// <summary>
        /// 设备型号快照
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DeviceModelSnapshot { get; set; } = string.Empty;
        /// <summary>
        /// 养护内容
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string MaintenanceContent { get; set; } = string.Empty;
        /// <summary>
        /// 发现问题
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string FoundProblems { get; set; } = string.Empty;
        /// <summary>
        /// 处理措施
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string DisposalMeasures { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// 设备名称-取值仪器设备档案中设备名称
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("设备名称")]
        public string DeviceName { get { return string.IsNullOrEmpty(DeviceNameSnapshot) ? (Deviceinfo?.DeviceName ?? string.Empty) : DeviceNameSnapshot; } }
        /// <summary>
        /// 设备编号-取值仪器设备档案中设备编号
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("设备编号")]
        public string DeviceSN { get { return string.IsNullOrEmpty(DeviceSNSnapshot) ? (Deviceinfo?.DeviceSN ?? string.Empty) : DeviceSNSnapshot; } }
        /// <summary>
        /// 设备型号-取值仪器设备档案中设备型号
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("设备型号")]
        public string DeviceModel { get { return string.IsNullOrEmpty(DeviceModelSnapshot) ? (Deviceinfo?.DeviceModel ?? string.Empty) : DeviceModelSnapshot; } }
        /// <summary>
        /// 出厂日期-取值仪器设备档案中出厂日期
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("出厂日期")]
        public DateTime? FactoryDate { get { return Deviceinfo?.FactoryDate; } }
        /// <summary>
        /// 购买日期-取值仪器设备档案中购买日期
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("购买日期")]
        public DateTime? PurchaseDate { get { return Deviceinfo?.PurchaseDate; } }
        /// <summary>
        /// Not mapped to a column, so it is never filled from the database on its own; it starts as
        /// a blank GspDeviceEntity. Unless a caller assigns the device loaded for DeviceId, every
        /// fallback above reads that blank object, giving empty strings and null dates. Because it
        /// is non-null from the start, the null-conditional reads only matter if it is later set to
        /// null.
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public virtual GspDeviceEntity Deviceinfo { get; set; } = new GspDeviceEntity();
    }
}
