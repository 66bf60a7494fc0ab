using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_培训计划Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspTrainingPlanDto : BaseDto
{
    /// <summary>
    /// 培训年份
    /// </summary>
    [Description("培训年份")]
    public DateTime PlanTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 年度培训计划
    /// </summary>
    [Description("计划名称")]
    public string PlanName { get; set; } = string.Empty;

    /// <summary>
    /// 授课人ID
    /// </summary>
    [Description("授课人ID")]
    public string InstructorId { get; set; } = string.Empty;

    /// <summary>
    /// 授课人姓名
    /// </summary>
    [Description("授课人姓名")]
    public string InstructorName { get; set; } = string.Empty;

    /// <summary>
    /// 授课人部门
    /// </summary>
    [Description("授课人部门")]
    public string InstructorDept { get; set; } = string.Empty;

    /// <summary>
    /// 授课方式: 授课/考试
    /// </summary>
    [Description("授课方式")]
    public string TeachingMethod { get; set; } = string.Empty;

    /// <summary>
    /// 培训对象
    /// </summary>
    [Description("培训对象")]
    public string PlannedRecipients { get; set; } = string.Empty;

    /// <summary>
    /// 计划总课时
    /// </summary>
    [Description("计划总课时")]
    public decimal PlannedHours{ get; set; }

    /// <summary>
    /// 地点
    /// </summary>
    [Description("计划培训地点")]
    public string PlannedLocation { get; set; } = string.Empty;

    /// <summary>
    /// 计划开始时间
    /// </summary>
    [Description("计划开始时间")]
    public DateTime? PlannedStartTime { get; set; }

    /// <summary>
    /// 计划结束时间
    /// </summary>
    [Description("计划结束时间")]
    public DateTime? PlannedEndTime { get; set; }

    /// <summary>
    /// 培训内容
    /// </summary>
    [Description("培训内容")]
    public string TrainingContent { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;
}
