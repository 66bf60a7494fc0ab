/*
 * Mobile dashboard shapes: an inventory overview of counts and stock value, to-do items with a
 * severity and a route for the client to open, devices due for maintenance, and save requests for
 * health-check and training records. The two save parameters extend BridgeRequestBase, and an
 * empty Id asks for a new record. Unlike the display rows, their strings have no initializer, so
 * they are null until set.
 */
using System;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>库存概览</summary>
public class MobileInventoryOverviewDto
{
    public int TotalSku { get; set; }
    public int TotalStockQty { get; set; }
    /// <summary>库存金额（按售价）</summary>
    public decimal TotalStockValue { get; set; }
    public int LowStockCount { get; set; }
    public int NearExpiryCount { get; set; }
    public int ExpiredCount { get; set; }
    public int SlowMovingCount { get; set; }
}

/// <summary>待办事项</summary>
public class MobileTodoItemDto
{
    /// <summary>PendingAudit / NearExpiry / LowStock ...</summary>
    public string TodoType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    /// <summary>Info / Warning / Danger</summary>
    public string Severity { get; set; } = string.Empty;
    /// <summary>
    /// RefId and RefNo start empty, so test for empty rather than null.
    /// </summary>
    public string RefId { get; set; } = string.Empty;
    public string RefNo { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    /// <summary>前端跳转路由</summary>
    public string Route { get; set; } = string.Empty;
}

/// <summary>到期待维护设备</summary>
public class MobileDeviceDueMaintenanceItemDto
{
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string DeviceSN { get; set; } = string.Empty;
    /// <summary>逾期天数；当天到期为 0</summary>
    public int OverdueDays { get; set; }
    /// <summary>
    /// NextMaintenanceDate is nullable, so an item may have no date even while OverdueDays holds a
    /// number.
    /// </summary>
    public DateTime? NextMaintenanceDate { get; set; }
    /// <summary>Overdue / DueToday</summary>
    public string MaintenanceStatus { get; set; } = string.Empty;
}

/// <summary>移动端健康体检保存参数</summary>
public class MobileBodycheckSaveParam : BridgeRequestBase
{
    /// <summary>记录 Id；为空新增</summary>
    public string Id { get; set; }
    public string UserID { get; set; }
    public string UserName { get; set; }
    public string Code { get; set; }
    public string Sex { get; set; }
    /// <summary>
    /// Age is an int, so an omitted age reads as 0, while CheckDate is nullable and stays null
    /// instead.
    /// </summary>
    public int Age { get; set; }
    public string IdentityCard { get; set; }
    public string WorkStyle { get; set; }
    public string Employer { get; set; }
    public DateTime? CheckDate { get; set; }
    public string CheckStyle { get; set; }
    public string Hospital { get; set; }
    /// <summary>
    /// Height, Weight and Kpa are strings, so they are kept as entered and are not checked as
    /// numbers here.
    /// </summary>
    public string Height { get; set; }
    public string Weight { get; set; }
    public string Kpa { get; set; }
    public string Result { get; set; }
    public string Other { get; set; }
}

/// <summary>移动端培训记录保存参数</summary>
public class MobileTrainingSaveParam : BridgeRequestBase
{
    /// <summary>记录 Id；为空新增</summary>
    public string Id { get; set; }
    /// <summary>
    /// TrainingDate is not nullable, so an unset date is DateTime.MinValue rather than null.
    /// </summary>
    public DateTime TrainingDate { get; set; }
    public string PlanId { get; set; }
    public string PlanName { get; set; }
    public string InstructorId { get; set; }
    public string InstructorName { get; set; }
    public string TrainingTraineesId { get; set; }
    public string TrainingTraineesName { get; set; }
    public string TrainingTraineesDept { get; set; }
    public string TeachingMethod { get; set; }
    /// <summary>
    /// TrainingHours is a decimal, so part hours fit.
    /// </summary>
    public decimal TrainingHours { get; set; }
    public string TrainingResult { get; set; }
    public string TrainingLocation { get; set; }
    public string TrainingContent { get; set; }
    public string Remark { get; set; }
}
