using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_员工健康体检 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspStaffMedicalDto : BaseDto
{
    /// <summary>
    /// 体检日期
    /// </summary>
    public DateTime MedicalDate { get; set; } = DateTime.Now;

    /// <summary>
    /// 员工ID
    /// </summary>
    public string EmployeeId { get; set; } = string.Empty;

    /// <summary>
    /// 员工姓名
    /// </summary>
    public string EmployeeName { get; set; } = string.Empty;

    /// <summary>
    /// 所属部门Id
    /// </summary>
    public string DeptId { get; set; } = string.Empty;
    /// <summary>
    /// 部门名称
    /// </summary>
    public string DeptName { get; set; } = string.Empty;

    /// <summary>
    /// 职务
    /// </summary>
    public string Position { get; set; } = string.Empty;

    /// <summary>
    /// 体检机构
    /// </summary>
    public string MedicalInstitution { get; set; } = string.Empty;

    /// <summary>
    /// 体检项目
    /// </summary>
    public string MedicalItems { get; set; } = string.Empty;

    /// <summary>
    /// 体检结果
    /// </summary>
    public string MedicalResult { get; set; } = string.Empty;

    /// <summary>
    /// 健康状况
    /// </summary>
    public string HealthStatus { get; set; } = string.Empty;

    /// <summary>
    /// 是否适合岗位
    /// </summary>
    public bool IsSuitableForWork { get; set; } = true;

    /// <summary>
    /// 不适合原因
    /// </summary>
    public string UnsuitableReason { get; set; } = string.Empty;

    /// <summary>
    /// 下次体检日期
    /// </summary>
    public DateTime? NextMedicalDate { get; set; }

    /// <summary>
    /// 医生建议
    /// </summary>
    public string DoctorAdvice { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;
}
