/*
 * Display rows for the mobile security pages: self-inspection findings with a severity and a route
 * to the page that handles them, trace-code alerts with a handled flag, and cost-price change
 * records for one goods batch. Every string starts empty, and nothing is derived inside these
 * types.
 */
using System;

namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>本机自查结果项</summary>
public class SelfInspectionItemDto
{
    public string Category { get; set; } = string.Empty;
    /// <summary>Info / Warning / Critical</summary>
    public string Severity { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Suggestion { get; set; } = string.Empty;
    /// <summary>处理页面路由</summary>
    public string Route { get; set; } = string.Empty;
    public int Count { get; set; }
}

/// <summary>追溯码告警项</summary>
public class TraceAlertItemDto
{
    public string Id { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    /// <summary>追溯码</summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// AlertType holds the raw type and AlertTypeText its display label; both are set on their own,
    /// so they must be filled together.
    /// </summary>
    public string AlertType { get; set; } = string.Empty;
    public string AlertTypeText { get; set; } = string.Empty;
    public string Context { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string ContentText { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    /// <summary>
    /// IsHandled defaults to false, so a new alert starts unhandled.
    /// </summary>
    public bool IsHandled { get; set; }
    public string Severity { get; set; } = string.Empty;
}

/// <summary>成本价变更记录项</summary>
public class MobileCostChangeItemDto
{
    public string Id { get; set; } = string.Empty;
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    public bool IsChaiLing { get; set; }
    /// <summary>
    /// PreCost, AfterCost, DiffCost, ChangePercent and Direction are all stored and none is
    /// computed, so the caller keeps them consistent with one another.
    /// </summary>
    public decimal PreCost { get; set; }
    public decimal AfterCost { get; set; }
    public decimal DiffCost { get; set; }
    /// <summary>变动百分比（%）</summary>
    public decimal ChangePercent { get; set; }
    /// <summary>Up / Down / Flat</summary>
    public string Direction { get; set; } = string.Empty;
    /// <summary>
    /// ChangeType pairs with ChangeTypeLabel the same way AlertType pairs with AlertTypeText.
    /// </summary>
    public string ChangeType { get; set; } = string.Empty;
    public string ChangeTypeLabel { get; set; } = string.Empty;
    public string ChangeReason { get; set; } = string.Empty;
    public string OrderNo { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }
    public string Remark { get; set; } = string.Empty;
}
