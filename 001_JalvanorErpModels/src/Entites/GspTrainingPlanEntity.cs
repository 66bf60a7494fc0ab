/*
 * Maps one entry of the yearly training plan to qwx_gsp_training_plan: name, instructor and
 * department, teaching method, audience, planned time window, hours, place and content.
 * GspTrainingRecordEntity carries a PlanId and its own copy of PlanName.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;
/// <summary>
/// 年度培训计划表
/// </summary>
[Description("年度培训计划")]
[Table(Name = "qwx_gsp_training_plan")]
public class GspTrainingPlanEntity : BaseEntity
{
    /// <summary>
    /// Although described as the training year, this is a full DateTime that defaults to the
    /// creation moment, so it also holds a date and time of day.
    /// </summary>
    [Column(IsNullable = true)]
    [Description("培训年份")]
    public DateTime PlanTime { get; set; } = DateTime.Now;

    [Column(DbType = "varchar(200)", IsNullable = true)]
    [Description("计划名称")]
    public string PlanName { get; set; } = string.Empty;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("授课人ID")]
    public string InstructorId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("授课人姓名")]
    public string InstructorName { get; set; } = string.Empty;

    [Column(DbType = "varchar(128)", IsNullable = true)]
    [Description("授课人部门")]
    public string InstructorDept { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("授课方式")]
    public string TeachingMethod { get; set; } = string.Empty;

    [Column(DbType = "varchar(200)", IsNullable = true)]
    [Description("培训对象")]
    public string PlannedRecipients { get; set; } = string.Empty;

    /// <summary>
    /// Start and end are nullable and held independently, and the entity does not check that the
    /// end falls after the start.
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("计划开始时间")]
    public DateTime? PlannedStartTime { get; set; }

    [Column(DbType = "datetime", IsNullable = true)]
    [Description("计划结束时间")]
    public DateTime? PlannedEndTime { get; set; }

    /// <summary>
    /// decimal(8,2) allows six digits before the point and two after, so 12.5 hours is stored as
    /// 12.50 and the largest value is 999999.99.
    /// </summary>
    [Column(DbType = "decimal(8,2)", IsNullable = true)]
    [Description("计划总课时")]
    public decimal PlannedHours { get; set; }

    [Column(DbType = "varchar(200)", IsNullable = true)]
    [Description("计划培训地点")]
    public string PlannedLocation { get; set; } = string.Empty;

    [Column(DbType = "varchar(1024)", IsNullable = true)]
    [Description("培训内容")]
    public string TrainingContent { get; set; } = string.Empty;

    [Column(DbType = "varchar(1000)", IsNullable = true)]
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;
}
