using System;
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>
/// 移动端设备维护保存参数（对应 doc/auto.md P1）
/// </summary>
public class MobileDeviceMaintenanceSaveParam : BridgeRequestBase
{
    /// <summary>设备档案 Id，必填</summary>
    [Required]
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>维护日期（登记表「维护日期/时间」）</summary>
    public DateTime MaintenanceDate { get; set; } = DateTime.Now;

    /// <summary>本机维护内容 / 操作摘要</summary>
    public string MaintenanceContent { get; set; } = string.Empty;

    /// <summary>本机发现问题</summary>
    public string FoundProblems { get; set; } = string.Empty;

    /// <summary>处理措施（无问题时可写「目测正常，无问题」）</summary>
    public string DisposalMeasures { get; set; } = string.Empty;

    /// <summary>备注</summary>
    public string Remark { get; set; } = string.Empty;
}
