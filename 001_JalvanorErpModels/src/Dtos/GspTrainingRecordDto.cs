using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_培训记录Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspTrainingRecordDto : BaseDto
{
    /// <summary>
    /// 培训日期
    /// </summary>
    [Description("培训日期")]
    public DateTime TrainingDate { get; set; }=DateTime.Now;
    /// <summary>
    /// Id of the training plan this record belongs to; PlanName carries its display name.
    /// </summary>
    [Description("计划Id")]
    public string PlanId { get; set; } = string.Empty;
    /// <summary>
    /// 培训主题/课程名称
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
    /// 受培训人部门
    /// </summary>
    [Description("受培训人部门")]
    public string TrainingTraineesDept { get; set; } = string.Empty;
    /// <summary>
    /// 受培训人ID
    /// </summary>
    [Description("受培训人ID")]
    public string TrainingTraineesId { get; set; } = string.Empty;
    /// <summary>
    /// 受培训人姓名
    /// </summary>
    [Description("受培训人")]
    public string TrainingTraineesName { get; set; } = string.Empty;
    /// <summary>
    /// 授课方式:授课/考试
    /// </summary>
    [Description("授课方式")]
    public string TeachingMethod { get; set; } = string.Empty;
    /// <summary>
    /// 总课时
    /// </summary>
    [Description("总课时")]
    public decimal TrainingHours { get; set; }
    /// <summary>
    /// 考核结果
    /// </summary>
    [Description("考核结果")]
    public string TrainingResult { get; set; } = string.Empty;
    /// <summary>
    /// 地点
    /// </summary>
    [Description("培训地点")]
    public string TrainingLocation { get; set; } = string.Empty;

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
