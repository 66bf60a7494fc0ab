/*
 * Carries one device maintenance record, combining its own fields with values read through an
 * attached device entity. Name, serial and model are stored in snapshot strings, and their display
 * properties fall back to Deviceinfo whenever the snapshot is empty. Writing a display property
 * writes the snapshot instead. The factory and purchase dates are read from Deviceinfo and ignore
 * writes, and FreeSql leaves every IsIgnore property out of column mapping.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_设备维修保养 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspDeviceMaintenanceDto : BaseDto
{
    /// <summary>
    /// 维保日期
    /// </summary>
    public DateTime? MaintenanceDate { get; set; }
    /// <summary>
    /// Stored device key; the display properties below read from Deviceinfo, not from this id.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>
    /// 设备名称
    /// </summary>
    [Description("设备名称")]
    [Column(IsIgnore = true)]
    public string DeviceName
    {
        // A non-empty snapshot wins: snapshot "Fridge A" returns "Fridge A" whatever the entity
        // holds, while an empty snapshot with entity name "Fridge" returns "Fridge". A null
        // Deviceinfo yields an empty string.
        get => string.IsNullOrEmpty(DeviceNameSnapshot) ? Deviceinfo?.DeviceName ?? string.Empty : DeviceNameSnapshot;
        // Null is stored as empty, so assigning null or empty switches the getter back to the
        // Deviceinfo fallback.
        set => DeviceNameSnapshot = value ?? string.Empty;
    }
    /// <summary>
    /// 设备编号
    /// </summary>
    [Description("设备编号")]
    [Column(IsIgnore = true)]
    public string DeviceSN
    {
        // Same snapshot-first rule as DeviceName, applied to the serial.
        get => string.IsNullOrEmpty(DeviceSNSnapshot) ? Deviceinfo?.DeviceSN ?? string.Empty : DeviceSNSnapshot;
        set => DeviceSNSnapshot = value ?? string.Empty;
    }
    /// <summary>
    /// 设备型号
    /// </summary>
    [Description("设备型号")]
    [Column(IsIgnore = true)]
    public string DeviceModel
    {
        // Same snapshot-first rule, applied to the model.
        get => string.IsNullOrEmpty(DeviceModelSnapshot) ? Deviceinfo?.DeviceModel ?? string.Empty : DeviceModelSnapshot;
        set => DeviceModelSnapshot = value ?? string.Empty;
    }
    /// <summary>
    /// 出厂日期
    /// </summary>
    [Description("出厂日期")]
    [Column(IsIgnore = true)]
    public DateTime? FactoryDate { get => Deviceinfo?.FactoryDate; set { } }
    /// <summary>
    /// 购买日期
    /// </summary>
    [Description("购买日期")]
    [Column(IsIgnore = true)]
    public DateTime? PurchaseDate { get => Deviceinfo?.PurchaseDate; set { } }

    /// <summary>
    /// 保养人员
    /// </summary>
    public string MaintenancePersonId { get; set; } = string.Empty;
    /// <summary>
    /// Unlike DeviceName, this carries no IsIgnore attribute, so FreeSql treats it as an ordinary
    /// mapped property.
    /// </summary>
    public string MaintenancePersonName { get; set; } = string.Empty;

    /// <summary>
    /// 维保内容
    /// </summary>
    public string MaintenanceContent { get; set; } = string.Empty;

    /// <summary>
    /// 发现的问题
    /// </summary>
    public string FoundProblems { get; set; } = string.Empty;

    /// <summary>
    /// 处理措施
    /// </summary>
    public string DisposalMeasures { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;

    #region 快照
    /// <summary>
    /// These are the mapped storage behind DeviceName, DeviceSN and DeviceModel.
    /// </summary>
    public string DeviceNameSnapshot { get; set; } = string.Empty;
    public string DeviceSNSnapshot { get; set; } = string.Empty;
    public string DeviceModelSnapshot { get; set; } = string.Empty;
    #endregion
    /// <summary>
    /// Starts as a new entity, so the getters' null checks matter only after null is assigned.
    /// </summary>
    [Column(IsIgnore = true)]
    public virtual GspDeviceEntity Deviceinfo { get; set; } = new();
}
