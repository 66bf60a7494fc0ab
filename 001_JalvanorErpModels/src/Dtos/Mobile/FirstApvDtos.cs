/*
 * Carries mobile first-operation approval data for goods and suppliers. It has a list row and a
 * detail that inherits every list field and adds three audit stages, seven document flags and
 * creation info. It also has an audit request built on BridgeRequestBase and a set of pending
 * counts. IsPending and DisplayName are computed on each read from stored fields, so they are
 * never set directly and always follow the current values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.WebBridge;
namespace Jalvanor.Erp.Models.Dtos.Mobile;

/// <summary>
/// 移动端药品首营列表项（对应 doc/auto.md P7 列表字段）
/// </summary>
public class MobileFirstApvListItemDto
{
    /// <summary>
    /// Non-nullable strings in these types default to empty, so a row built without data reads
    /// blank rather than null.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string OrderNo { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }

    /// <summary>首营类型：Goods=药品 Supplier=供应商</summary>
    public string ApvType { get; set; } = "Goods";

    public string GoodCode { get; set; } = string.Empty;
    /// <summary>药品名称（供应商首营时为空）</summary>
    public string GoodName { get; set; } = string.Empty;
    /// <summary>
    /// For supplier records GoodName stays empty and DisplayName falls back to SupplierName: with
    /// GoodName "A" and SupplierName "B" it returns "A", and with GoodName "" it returns "B".
    /// </summary>
    public string SupplierId { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;

    public string RptPersonName { get; set; } = string.Empty;
    public DateTime? RptDate { get; set; }

    /// <summary>
    /// Starts as "Pending", so a new item reads as pending until another status is assigned.
    /// </summary>
    public string FirstApvStatus { get; set; } = "Pending";

    /// <summary>
    /// The match is exact and case-sensitive, so "pending" or a null status gives false.
    /// </summary>
    public bool IsPending => FirstApvStatus == "Pending";

    /// <summary>对象名称（药品名优先，回退供应商名）</summary>
    public string DisplayName => string.IsNullOrEmpty(GoodName) ? SupplierName : GoodName;
}

/// <summary>
/// 移动端药品首营详情（对应 doc/auto.md P7）
/// </summary>
public class MobileFirstApvDetailDto : MobileFirstApvListItemDto
{
    // 经营部审核
    public string BusinessManagerName { get; set; } = string.Empty;
    public DateTime? BusinessReportDate { get; set; }
    /// <summary>
    /// Each audit stage pairs a nullable date with a bool that defaults to false, so the bool alone
    /// reads the same before review and after a failed one.
    /// </summary>
    public bool IsBusinessAuditSuccess { get; set; }
    public string BusinessView { get; set; } = string.Empty;

    // 质量部审核
    public string QualityAuditPersonName { get; set; } = string.Empty;
    public DateTime? QualityAuditDate { get; set; }
    public bool IsQualityAuditSuccess { get; set; }
    public string QualityView { get; set; } = string.Empty;

    // 负责人审核
    public string ManagerPersonName { get; set; } = string.Empty;
    public DateTime? ManagerDate { get; set; }
    public bool IsManagerAuditSuccess { get; set; }
    public string ManagerView { get; set; } = string.Empty;

    // 资料具备标志位
    public bool IsYaopinShengChanPiJian { get; set; }
    public bool IsYaopinZhuCeBiaoZhun { get; set; }
    public bool IsYaopinZhiLiangBiaoZhun { get; set; }
    public bool IsYaopinJianCeBaoGao { get; set; }
    public bool IsYaopinHeGeZheng { get; set; }
    public bool IsYaopinBaoZhuangShuoMing { get; set; }
    public bool IsYaopinWuJiaPiWen { get; set; }

    public DateTime CreationTime { get; set; }
    public string CreatorName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端首营审核通过/退回参数（对应 doc/auto.md P7）
/// </summary>
public class MobileFirstApvAuditParam : BridgeRequestBase
{
    /// <summary>
    /// Under DataAnnotations validation, Required rejects null and empty strings by default, so the
    /// empty default fails until a real Id is set.
    /// </summary>
    [Required]
    public string Id { get; set; } = string.Empty;
    /// <summary>审核意见</summary>
    public string View { get; set; } = string.Empty;
}

/// <summary>
/// 移动端待处理首营数量摘要（对应 doc/auto.md P7 首页入口红点）
/// </summary>
public class MobileFirstApvPendingSummaryDto
{
    /// <summary>待处理总数</summary>
    public int PendingCount { get; set; }

    /// <summary>待处理药品首营数</summary>
    public int GoodsPendingCount { get; set; }

    /// <summary>待处理供应商首营数</summary>
    public int SupplierPendingCount { get; set; }
}
