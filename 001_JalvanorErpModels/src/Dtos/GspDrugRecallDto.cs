/*
 * Flat record of one drug recall built on BaseDto; its string fields have no defaults, so unset
 * ones stay null.
 */
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos;

public class GspDrugRecallDto : BaseDto
{
    public DateTime RecallDate { get; set; }
    public string DrugName { get; set; }
    public string BatchNo { get; set; }
    public string Manufacturer { get; set; }
    public string RecallReason { get; set; }
    /// <summary>
    /// Quantity is kept as text, not as a number.
    /// </summary>
    public string RecallQuantity { get; set; }
    public string RecallScope { get; set; }
    public string TreatmentMeasures { get; set; }
    public string RecallResult { get; set; }
    public string Remark { get; set; }
    public string DRNo { get; set; }
    public string Style { get; set; }
    public string Unit { get; set; }
    public string DRLevel { get; set; }
    public string Methods { get; set; }
}
