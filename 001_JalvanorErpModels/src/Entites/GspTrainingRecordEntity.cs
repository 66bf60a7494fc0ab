/*
 * Maps one trainee's attendance at a training session to qwx_gsp_training_record: date, plan,
 * instructor, trainee and department, method, assessment result, hours, place and content. Names
 * are stored as text beside their ids, so each row keeps the names as they were when it was
 * written.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 员工培训记录表
/// </summary>
[Description("员工培训记录")]
[Table(Name = "qwx_gsp_training_record")]
public class GspTrainingRecordEntity : BaseEntity
{
    /// <summary>
    /// Defaults to the creation moment, including the time of day.
    /// </summary>
    [Column(IsNullable = true)]
    [Description("培训日期")]
    public DateTime TrainingDate { get; set; } = DateTime.Now;

    /// <summary>
    /// A varchar(40) text column with no foreign key attribute, so the mapper does not check that
    /// the plan exists. An empty string leaves the record unlinked.
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    [Description("计划Id")]
    public string PlanId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("计划名称")]
    public string PlanName { get; set; } = string.Empty;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("授课人ID")]
    public string InstructorId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("授课人姓名")]
    public string InstructorName { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("受培训人部门")]
    public string TrainingTraineesDept { get; set; } = string.Empty;

    /// <summary>
    /// Each row holds a single trainee id and name, so a session with several trainees is stored as
    /// several rows.
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("受培训人ID")]
    public string TrainingTraineesId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("受培训人")]
    public string TrainingTraineesName { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("授课方式")]
    public string TeachingMethod { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("考核结果")]
    public string TrainingResult { get; set; } = string.Empty;

    /// <summary>
    /// Same decimal(8,2) range as PlannedHours on the plan: two decimal places, at most 999999.99.
    /// </summary>
    [Column(DbType = "decimal(8,2)", IsNullable = true)]
    [Description("总课时")]
    public decimal TrainingHours { get; set; }

    [Column(DbType = "varchar(200)", IsNullable = true)]
    [Description("培训地点")]
    public string TrainingLocation { get; set; } = string.Empty;

    [Column(DbType = "varchar(1024)", IsNullable = true)]
    [Description("培训内容")]
    public string TrainingContent { get; set; } = string.Empty;

    [Column(DbType = "varchar(1000)", IsNullable = true)]
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;
}
