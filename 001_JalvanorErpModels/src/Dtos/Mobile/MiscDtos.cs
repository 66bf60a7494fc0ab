/*
 * Defines mobile pickup records for two kinds of issued clothing, each with a list row, a detail
 * that inherits it and adds operator ids and creation info, and a save request on
 * BridgeRequestBase. The two families match field for field. The only difference is that the
 * dressup list row adds nullable UsefulDate and MftDate, which its detail inherits but its save
 * request does not carry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.WebBridge;
namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>
/// 移动端洁净服领取记录列表项（对应 doc/auto.md P6）
/// </summary>
public class MobileClearupListItemDto
{
    public string Id { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    /// <summary>
    /// Quantity is a plain int with no range check here, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    public int Quantity { get; set; }
    public string QualityStatus { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    /// <summary>
    /// OperatorName and ReOperatorName are display names, and the detail adds the matching
    /// OperatorId and ReOperatorId.
    /// </summary>
    public string ReOperatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端洁净服领取记录详情
/// </summary>
public class MobileClearupDetailDto : MobileClearupListItemDto
{
    public string OperatorId { get; set; } = string.Empty;
    public string ReOperatorId { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端洁净服领取记录新增/编辑参数（对应 doc/auto.md P6）
/// </summary>
public class MobileClearupSaveParam : BridgeRequestBase
{
    /// <summary>
    /// Id is nullable. The request sends GoodCode without GoodName and ReOperatorId without
    /// OperatorId, and it adds Remark, which neither the list row nor the detail exposes.
    /// </summary>
    public string? Id { get; set; }
    /// <summary>
    /// This default is local time, fixed when the object is constructed.
    /// </summary>
    public DateTime OrderTime { get; set; } = DateTime.Now;
    public string GoodCode { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string QualityStatus { get; set; } = string.Empty;
    public string ReOperatorId { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
}

/// <summary>
/// 移动端工装领取记录列表项（对应 doc/auto.md P6）
/// </summary>
public class MobileDressupListItemDto
{
    public string Id { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string QualityStatus { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    public string ReOperatorName { get; set; } = string.Empty;
    /// <summary>
    /// Both dates are nullable and are absent from MobileDressupSaveParam.
    /// </summary>
    public DateTime? UsefulDate { get; set; }
    public DateTime? MftDate { get; set; }
}

/// <summary>
/// 移动端工装领取记录详情
/// </summary>
public class MobileDressupDetailDto : MobileDressupListItemDto
{
    public string OperatorId { get; set; } = string.Empty;
    public string ReOperatorId { get; set; } = string.Empty;
    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端工装领取记录新增/编辑参数（对应 doc/auto.md P6）
/// </summary>
public class MobileDressupSaveParam : BridgeRequestBase
{
    /// <summary>
    /// Same fields and defaults as MobileClearupSaveParam, including the local DateTime.Now default
    /// on OrderTime.
    /// </summary>
    public string? Id { get; set; }
    public DateTime OrderTime { get; set; } = DateTime.Now;
    public string GoodCode { get; set; } = string.Empty;
    public string BatchNo { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string QualityStatus { get; set; } = string.Empty;
    public string ReOperatorId { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
}
