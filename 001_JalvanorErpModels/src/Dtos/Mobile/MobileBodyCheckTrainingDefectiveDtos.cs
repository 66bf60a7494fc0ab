/*
 * Holds mobile data for three areas. Staff health checks have a list row, a detail and an expiry
 * summary. Training records have a list row and a detail. Defective drug handling has a list row
 * and a list result with counts. Each detail inherits its list row, so every list field also
 * appears in the detail. No type here carries validation attributes, and none extends
 * BridgeRequestBase, although the namespace is imported.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.WebBridge;
namespace Jalvanor.Erp.Models.Dtos.Mobile;

#region 在岗体检

/// <summary>
/// 移动端在岗人员体检列表项（对应 doc/auto.md P3）
/// </summary>
public class MobileBodycheckListItemDto
{
    public string Id { get; set; } = string.Empty;
    public string UserID { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Sex { get; set; } = string.Empty;
    /// <summary>
    /// Age is an int defaulting to 0, so a missing age reads as 0, not null.
    /// </summary>
    public int Age { get; set; }
    public string WorkStyle { get; set; } = string.Empty;
    public string CheckStyle { get; set; } = string.Empty;
    public string Hospital { get; set; } = string.Empty;
    /// <summary>
    /// CheckDate, NextCheckDate and DaysToNext are all nullable. Nothing here computes DaysToNext
    /// from NextCheckDate or CheckStatus from either of them, so whoever fills the object must keep
    /// them consistent.
    /// </summary>
    public DateTime? CheckDate { get; set; }
    /// <summary>结论文案</summary>
    public string Result { get; set; } = string.Empty;
    /// <summary>体检结论：合格/不合格（供 IsPass）</summary>
    public bool IsPass { get; set; }
    /// <summary>
    /// CheckStatus below defaults to "Normal", so an item whose status is never set reads as valid
    /// even with no CheckDate.
    /// </summary>
    public DateTime? NextCheckDate { get; set; }

    /// <summary>下次体检剩余天数（用于到期提醒着色）</summary>
    public int? DaysToNext { get; set; }

    /// <summary>
    /// 有效状态：Normal=正常有效 / DueSoon=即将到期 / Overdue=已逾期 / NeverChecked=从未体检
    /// </summary>
    public string CheckStatus { get; set; } = "Normal";
}

/// <summary>
/// 移动端在岗人员体检详情（对应 doc/auto.md P3）
/// </summary>
public class MobileBodycheckDetailDto : MobileBodycheckListItemDto
{
    public string IdentityCard { get; set; } = string.Empty;
    public string Employer { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// Height, Weight and Kpa are strings, so their units and number format are whatever the
    /// producer writes; no parsing happens here.
    /// </summary>
    public string Height { get; set; } = string.Empty;
    public string Weight { get; set; } = string.Empty;
    public string Kpa { get; set; } = string.Empty;
    public string Other { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端在岗体检到期提醒摘要（P3.4）
/// </summary>
public class MobileBodycheckExpiringSummaryDto
{
    /// <summary>已逾期数</summary>
    public int OverdueCount { get; set; }

    /// <summary>即将到期数</summary>
    public int DueSoonCount { get; set; }

    /// <summary>从未体检数</summary>
    public int NeverCheckedCount { get; set; }
}
#endregion

#region 培训

/// <summary>
/// 移动端培训记录列表项（对应 doc/auto.md P3）
/// </summary>
public class MobileTrainingListItemDto
{
    public string Id { get; set; } = string.Empty;
    public string PlanName { get; set; } = string.Empty;
    public string InstructorName { get; set; } = string.Empty;
    public string TrainingTraineesName { get; set; } = string.Empty;
    public string TrainingTraineesDept { get; set; } = string.Empty;
    /// <summary>
    /// TrainingDate is non-nullable and reads DateTime.MinValue if unset.
    /// </summary>
    public DateTime TrainingDate { get; set; }
    /// <summary>
    /// TrainingHours is a decimal, so fractional values such as 1.5 are kept exactly.
    /// </summary>
    public decimal TrainingHours { get; set; }
    public string TeachingMethod { get; set; } = string.Empty;
    public string TrainingResult { get; set; } = string.Empty;
    public string TrainingLocation { get; set; } = string.Empty;
}

/// <summary>
/// 移动端培训记录详情（对应 doc/auto.md P3）
/// </summary>
public class MobileTrainingDetailDto : MobileTrainingListItemDto
{
    /// <summary>
    /// Each Id here pairs with a name in the base: PlanId with PlanName, InstructorId with
    /// InstructorName, and TrainingTraineesId with TrainingTraineesName.
    /// </summary>
    public string PlanId { get; set; } = string.Empty;
    public string InstructorId { get; set; } = string.Empty;
    public string TrainingTraineesId { get; set; } = string.Empty;
    public string TrainingContent { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}
#endregion

#region 不合格药品

/// <summary>
/// 移动端不合格药品处理记录列表项（对应 doc/auto.md P4）
/// </summary>
public class MobileDefectiveDrugListItemDto
{
    public string Id { get; set; } = string.Empty;
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Specification { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string Unit { get; set; } = string.Empty;
    /// <summary>
    /// ExpiryDate is nullable, but InspectionDate below is not and reads DateTime.MinValue if
    /// unset.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
    public string UnqualifiedSituation { get; set; } = string.Empty;
    public string ProcessingMeasures { get; set; } = string.Empty;
    public DateTime InspectionDate { get; set; }
    public string InspectorName { get; set; } = string.Empty;
    /// <summary>处理状态：Pending=待处理 Processed=已处理</summary>
    public string HandleStatus { get; set; } = "Pending";
    /// <summary>
    /// HandleStatus above starts as "Pending", so a row whose status is never set reads as pending.
    /// </summary>
    public string Remark { get; set; } = string.Empty;
}

/// <summary>
/// 移动端不合格药品处理记录列表结果（含统计）
/// </summary>
public class MobileDefectiveDrugListResultDto
{
    /// <summary>
    /// Items starts as an empty list, so it is not null unless it is replaced.
    /// </summary>
    public List<MobileDefectiveDrugListItemDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int ProcessedCount { get; set; }
    /// <summary>
    /// TotalCount, ProcessedCount, PendingCount and ThirtyDaysCount are set independently, and no
    /// code here ties them to Items.Count or to each other.
    /// </summary>
    public int PendingCount { get; set; }
    public int ThirtyDaysCount { get; set; }
}
#endregion
