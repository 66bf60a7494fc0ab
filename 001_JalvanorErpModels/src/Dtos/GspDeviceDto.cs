using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_设备登记 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspDeviceDto : BaseDto
{
    /// <summary>
    /// 登记日期
    /// </summary>
    [Description("登记日期")]
    public DateTime RegistrationDate { get; set; }

    /// <summary>
    /// 设备名称
    /// </summary>
    [Description("设备名称")]
    public string DeviceName { get; set; } = string.Empty;

    /// <summary>
    /// 设备编号
    /// </summary>
    [Description("设备编号")]
    public string DeviceSN { get; set; } = string.Empty;

    /// <summary>
    /// 设备型号
    /// </summary>
    [Description("设备型号")]
    public string DeviceModel { get; set; } = string.Empty;

    /// <summary>
    /// 生产厂家
    /// </summary>
    [Description("生产厂家")]
    public string Factory { get; set; } = string.Empty;

    /// <summary>
    /// 出厂日期
    /// </summary>
    [Description("出厂日期")]
    public DateTime? FactoryDate { get; set; }

    /// <summary>
    /// 购买日期
    /// </summary>
    [Description("购买日期")]
    public DateTime? PurchaseDate { get; set; }

    /// <summary>
    /// 使用部门
    /// </summary>
    [Description("使用部门")]
    public string UsageDepartment { get; set; } = string.Empty;

    /// <summary>
    /// 设备状态
    /// </summary>
    [Description("设备状态")]
    public string DeviceStatus { get; set; } = string.Empty;


    /// <summary>
    /// 负责人
    /// </summary>
    [Description("负责人员")]
    public string ResponsiblePersonId { get; set; } = string.Empty;
    /// <summary>
    /// 负责人
    /// </summary>
    [Description("负责人员")]
    [Column(IsIgnore = true)]
    public string ResponsiblePersonName { get; set; } = string.Empty;

    /// <summary>
    /// 检定周期
    /// </summary>
    [Description("检定周期")]
    public string CalibrationPeriod { get; set; } = string.Empty;

    /// <summary>
    /// 存放位置
    /// </summary>
    [Description("存放位置")]
    public string StoragePlace { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;
}
