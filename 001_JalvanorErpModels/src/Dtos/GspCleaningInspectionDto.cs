using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// This is a cleaning inspection record and is excluded from FreeSql table sync. InspectionDate
/// defaults to DateTime.Now, which is local time, at the moment the object is created, not when it
/// is saved. The six bool checks default to false, meaning not passed. Name and Id strings default
/// to an empty string, not null.
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspCleaningInspectionDto : BaseDto
{
    /// <summary>
    /// 检查日期
    /// </summary>
    [Description("检查日期")]
    public DateTime InspectionDate { get; set; } = DateTime.Now;

    /// <summary>
    /// 检查人Id
    /// </summary>
    [Description("检查人Id")]
    public string InspectorId { get; set; } = "";
   /// <summary>
   /// 检查人
   /// </summary>
    [Description("检查人")]
    public string InspectorName { get; set; } = "";

    /// <summary>
    /// 质量负责人Id
    /// </summary>
    [Description("质量负责人Id")]
    public string QualityManagerId { get; set; } = "";
    /// <summary>
    /// 质量负责人
    /// </summary>
    [Description("质量负责人")]
    public string QualityManagerName { get; set; } = "";

    /// <summary>
    /// 处理人签名ID
    /// </summary>
    [Description("处理人Id")]
    public string ProcessorId { get; set; } = "";

    /// <summary>
    /// 处理人签名
    /// </summary>
    [Description("处理人")]
    public string ProcessorName { get; set; } = "";

    /// <summary>
    /// 环境清洁
    /// 庭院无杂物，道路整洁，绿化地带无杂草
    /// </summary>
    public bool IsHuanJingCleaning { get; set; }

    /// <summary>
    /// 门窗清洁
    /// 门窗无破损，玻璃清洁
    /// </summary>
    public bool IsMenChuangCleaning { get; set; }

    /// <summary>
    /// 设备清场
    /// 工作台、称量室设备、冷藏设备整洁
    /// </summary>
    public bool IsSheBeiCleaning { get; set; }

    /// <summary>
    /// 药品存放
    /// 货架、冷藏柜无灰尘污垢，无缺失
    /// </summary>
    public bool IsHuoGuiCleaning { get; set; }

    /// <summary>
    /// 药品存放
    /// 药品整齐放置，无杂物，无潮湿异味
    /// </summary>
    public bool IsGoodsCleaning { get; set; }

    /// <summary>
    /// 冷藏柜内部
    /// 药冷藏柜内无异味、油垢、无杂物
    /// </summary>
    public bool IsLengCangGuiCleaning { get; set; }

    /// <summary>
    /// 问题及处理措施
    /// </summary>
    public string ProblemsFound { get; set; } = "";

    /// <summary>
    /// 处理措施
    /// </summary>
    public string ProcessingMeasures { get; set; } = "";

    /// <summary>
    /// 处理时间
    /// </summary>
    public DateTime? ProcessingTime { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = "";
}
