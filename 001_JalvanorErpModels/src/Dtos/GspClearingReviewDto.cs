using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// Unlike the sibling DTOs, this class has no Table attribute with DisableSyncStructure, so FreeSql
/// sync settings apply to it as they would to an entity. The text fields after the people fields
/// are nullable and may be null. The people fields default to an empty string.
/// </summary>
public class GspClearingReviewDto : BaseDto
{

    /// <summary>
    /// This has no default, so an unset ReviewDate is DateTime.MinValue rather than null.
    /// </summary>
    public DateTime ReviewDate { get; set; }

    /// <summary>
    /// 清查人Id
    /// </summary>
    [Description("清查人Id")]
    public string ClearingPersonId { get; set; } = "";
    /// <summary>
    /// 清查人
    /// </summary>
    [Description("清查人")]
    public string ClearingPersonName { get; set; } = "";

    /// <summary>
    /// 复核人Id
    /// </summary>
    [Description("复核人Id")]
    public string ReviewPersonId { get; set; } = "";

    /// <summary>
    /// 复核人
    /// </summary>
    [Description("复核人")]
    public string ReviewPersonName { get; set; } = "";

    /// <summary>
    /// 药品名
    /// </summary>
    public string? DrugName { get; set; }

    /// <summary>
    /// 批号
    /// </summary>
    public string? BatchNo { get; set; }

    /// <summary>
    /// 清场检查意见
    /// </summary>
    public string? ClearingResult { get; set; }


    /// <summary>
    /// 问题及处理措施
    /// </summary>
    public string? ProblemsFound { get; set; }

    /// <summary>
    /// 处理措施
    /// </summary>
    public string? TreatmentMeasures { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }
}
