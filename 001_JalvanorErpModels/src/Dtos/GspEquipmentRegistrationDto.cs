/*
 * Flat record of one equipment registration built on BaseDto, with no mapping attributes.
 */
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos;

public class GspEquipmentRegistrationDto : BaseDto
{
    public DateTime RegistrationDate { get; set; }
    public string EquipmentName { get; set; }
    public string EquipmentModel { get; set; }
    public string Manufacturer { get; set; }
    /// <summary>
    /// Purchase date may be absent, while RegistrationDate is non-nullable.
    /// </summary>
    public DateTime? PurchaseDate { get; set; }
    public string UsageDepartment { get; set; }
    public string EquipmentStatus { get; set; }
    /// <summary>
    /// Only the responsible person's name is carried, with no id.
    /// </summary>
    public string ResponsiblePersonName { get; set; }
    public string CalibrationPeriod { get; set; }
    public string Remark { get; set; }
}
