using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_装卸操作复核 实体Dto
/// </summary>
public class GspLoadingReviewDto : BaseDto
{
    /// <summary>
    /// 复核日期
    /// </summary>
    public DateTime ReviewDate { get; set; }

    /// <summary>
    /// 药品名称
    /// </summary>
    public string DrugName { get; set; }

    /// <summary>
    /// 商品批号
    /// </summary>
    public string BatchNo { get; set; }

    /// <summary>
    /// 装卸人员
    /// </summary>
    public string LoadingPersonId { get; set; } = string.Empty;
    /// <summary>
    /// Display name paired with LoadingPersonId.
    /// </summary>
    public string LoadingPersonName { get; set; } = string.Empty;

    /// <summary>
    /// 复核人员
    /// </summary>
    public string ReviewPersonId { get; set; } = string.Empty;
    /// <summary>
    /// Display name paired with ReviewPersonId.
    /// </summary>
    public string ReviewPersonName { get; set; } = string.Empty;

    /// <summary>
    /// 装卸结果
    /// </summary>
    public string LoadingResult { get; set; }

    /// <summary>
    /// 发现的问题
    /// </summary>
    public string ProblemsFound { get; set; }

    /// <summary>
    /// 处理措施
    /// </summary>
    public string TreatmentMeasures { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; }
}
