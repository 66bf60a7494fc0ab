/*
 * Maps one employee health check to qwx_gsp_staff_medical: date, institution, items, results,
 * fitness for work and the doctor's advice. Employee and department names are stored beside their
 * ids. Text fields default to empty strings, and MedicalDate defaults to the creation time.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 员工体检记录实体（员工健康管理重构，合并源使用）
/// </summary>
[Description("员工体检记录")]
[Table(Name = "qwx_gsp_staff_medical")]
public class GspStaffMedicalEntity : BaseEntity
{
    [Column(IsNullable = true)]
    public DateTime MedicalDate { get; set; } = DateTime.Now;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string EmployeeId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string EmployeeName { get; set; } = string.Empty;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string DeptId { get; set; } = string.Empty;

    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string DeptName { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string Position { get; set; } = string.Empty;

    /// <summary>
    /// This is the only nullable date in the entity, so null leaves the follow-up check unset,
    /// while MedicalDate always holds a value.
    /// </summary>
    public DateTime? NextMedicalDate { get; set; }

    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string MedicalInstitution { get; set; } = string.Empty;

    /// <summary>
    /// The item list and, below, the doctor's advice use text columns, without the length caps of
    /// the varchar fields.
    /// </summary>
    [Column(DbType = "text", IsNullable = true)]
    public string MedicalItems { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string MedicalResult { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string HealthStatus { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true. UnsuitableReason is free text that the entity neither requires nor clears
    /// when this flag changes.
    /// </summary>
    public bool IsSuitableForWork { get; set; } = true;

    [Column(DbType = "varchar(512)", IsNullable = true)]
    public string UnsuitableReason { get; set; } = string.Empty;

    [Column(DbType = "text", IsNullable = true)]
    public string DoctorAdvice { get; set; } = string.Empty;

    [Column(DbType = "varchar(512)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
