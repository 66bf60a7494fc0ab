/*
 * Holds mobile environment and hygiene inspection records: a list row, a detail that inherits it
 * and adds people, six cleaning flags and timestamps, a save request on BridgeRequestBase, and a
 * daily summary. In the summary, AllDone is read-only and computed as RecordedCount >=
 * PlannedCount. With PlannedCount at its default of 1, 0 recorded gives false, and 1 or 2 give
 * true.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.WebBridge;
namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>
/// 移动端环境卫生检查记录列表项（对应 doc/auto.md P5）
/// </summary>
public class MobileInspectionRecordListItemDto
{
    public string Id { get; set; } = string.Empty;
    public DateTime InspectionDate { get; set; }
    public string InspectorName { get; set; } = string.Empty;
    /// <summary>检查周期文案（checkYear / checkQuarter / checkMonth / checkWeek）</summary>
    public string InspectionTypeText { get; set; } = string.Empty;
    /// <summary>是否存在问题（不合格摘要非空即视为存疑项）</summary>
    public bool HasProblem { get; set; }
    /// <summary>
    /// HasProblem is stored on its own, and no code here derives it from ProblemsFound, so the two
    /// can disagree.
    /// </summary>
    public string ProblemsFound { get; set; } = string.Empty;
    public string ProcessingMeasures { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
}

/// <summary>
/// 移动端环境卫生检查记录详情（对应 doc/auto.md P5）
/// </summary>
public class MobileInspectionRecordDetailDto : MobileInspectionRecordListItemDto
{
    /// <summary>
    /// These Ids go with the name fields: InspectorName in the base class, and ProcessorName and
    /// QualityManagerName below.
    /// </summary>
    public string InspectorId { get; set; } = string.Empty;
    public string ProcessorId { get; set; } = string.Empty;
    public string ProcessorName { get; set; } = string.Empty;
    public string QualityManagerId { get; set; } = string.Empty;
    public string QualityManagerName { get; set; } = string.Empty;

    public bool IsHuanJingCleaning { get; set; }
    public bool IsMenChuangCleaning { get; set; }
    public bool IsSheBeiCleaning { get; set; }
    public bool IsHuoGuiCleaning { get; set; }
    public bool IsGoodsCleaning { get; set; }
    public bool IsLengCangGuiCleaning { get; set; }

    /// <summary>
    /// ProcessingTime is nullable while CreationTime is not, so an unset CreationTime reads as
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? ProcessingTime { get; set; }
    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端环境卫生检查记录新增/编辑参数（对应 doc/auto.md P5）
/// </summary>
public class MobileInspectionRecordSaveParam : BridgeRequestBase
{
    /// <summary>
    /// Id is nullable here, and the request has no inspector, processor or HasProblem fields; it
    /// carries only the date, the flags and the texts.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// DateTime.Now is taken in local time when the object is built, so an omitted date becomes the
    /// moment of construction.
    /// </summary>
    public DateTime InspectionDate { get; set; } = DateTime.Now;

    public bool IsHuanJingCleaning { get; set; }
    public bool IsMenChuangCleaning { get; set; }
    public bool IsSheBeiCleaning { get; set; }
    public bool IsHuoGuiCleaning { get; set; }
    public bool IsGoodsCleaning { get; set; }
    public bool IsLengCangGuiCleaning { get; set; }

    public string ProblemsFound { get; set; } = string.Empty;
    public string ProcessingMeasures { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
}

/// <summary>
/// 移动端环境卫生检查今日计划摘要（首页/列表顶部卡片，对应 doc/auto.md P5）
/// </summary>
public class MobileInspectionTodaySummaryDto
{
    /// <summary>今日计划次数（固定 1）</summary>
    public int PlannedCount { get; set; } = 1;

    /// <summary>今日已记录条数</summary>
    public int RecordedCount { get; set; }

    /// <summary>今日存疑条数（不合格等非空摘要）</summary>
    public int ProblemCount { get; set; }

    /// <summary>今日是否已全部完成</summary>
    public bool AllDone => RecordedCount >= PlannedCount;
}
