using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端采购订单主表模型
/// </summary>
public class MobilePurchaseOrderMain
{
    /// <summary>订单ID</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>订单号</summary>
    public string OrderNo { get; set; } = string.Empty;

    /// <summary>订单日期</summary>
    public DateTime OrderTime { get; set; }

    /// <summary>供应商ID</summary>
    public string SupplierId { get; set; } = string.Empty;

    /// <summary>供应商名称</summary>
    public string SupplierName { get; set; } = string.Empty;

    /// <summary>采购员ID</summary>
    public string PurchaserId { get; set; } = string.Empty;

    /// <summary>采购员名称</summary>
    public string PurchaserName { get; set; } = string.Empty;

    /// <summary>审核状态</summary>
    public int AuditStatus { get; set; }

    /// <summary>审核状态名称</summary>
    public string AuditStatusName { get; set; } = string.Empty;

    /// <summary>总金额</summary>
    public decimal TotalAmt { get; set; }

    /// <summary>关联接货单号</summary>
    public string TakeoverOrderNo { get; set; } = string.Empty;

    /// <summary>关联入库单号</summary>
    public string BuyinOrderNo { get; set; } = string.Empty;

    /// <summary>关联退货单号</summary>
    public string RtnoutOrderNo { get; set; } = string.Empty;

    /// <summary>来源单据</summary>
    public string ExtractSourceOrder { get; set; } = string.Empty;

    /// <summary>备注</summary>
    public string Remark { get; set; } = string.Empty;

    /// <summary>审核备注</summary>
    public string AuditRemark { get; set; } = string.Empty;

    /// <summary>审核人</summary>
    public string AuditorName { get; set; } = string.Empty;

    /// <summary>审核时间</summary>
    public DateTime AuditTime { get; set; }

    /// <summary>明细数量</summary>
    public int DetailCount { get; set; }
}

/// <summary>
/// 移动端采购订单明细模型
/// </summary>
public class MobilePurchaseOrderDetail
{
    /// <summary>主表信息</summary>
    public MobilePurchaseOrderMain Main { get; set; } = new MobilePurchaseOrderMain();

    /// <summary>明细数据</summary>
    public List<MobilePurchaseOrderLine> Details { get; set; } = new List<MobilePurchaseOrderLine>();
}

/// <summary>
/// 移动端采购订单单行模型
/// </summary>
public class MobilePurchaseOrderLine
{
    /// <summary>明细ID</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>商品编码</summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>商品名称</summary>
    public string GoodName { get; set; } = string.Empty;

    /// <summary>规格</summary>
    public string Spec { get; set; } = string.Empty;

    /// <summary>单位</summary>
    public string Unit { get; set; } = string.Empty;

    /// <summary>生产厂商</summary>
    public string Factory { get; set; } = string.Empty;

    /// <summary>数量</summary>
    public int Quantity { get; set; }

    /// <summary>单价</summary>
    public decimal Price { get; set; }

    /// <summary>金额</summary>
    public decimal TotalAmt { get; set; }
}

/// <summary>
/// 移动端采购订单保存请求
/// </summary>
public class MobilePurchaseOrderSaveRequest
{
    /// <summary>订单号</summary>
    public string? OrderNo { get; set; }

    /// <summary>订单日期</summary>
    public DateTime? OrderTime { get; set; }

    /// <summary>供应商ID</summary>
    public string? SupplierId { get; set; }

    /// <summary>供应商名称</summary>
    public string? SupplierName { get; set; }

    /// <summary>采购员ID</summary>
    public string? PurchaserId { get; set; }

    /// <summary>采购员名称</summary>
    public string? PurchaserName { get; set; }

    /// <summary>备注</summary>
    public string? Remark { get; set; }

    /// <summary>明细数据</summary>
    public List<MobilePurchaseOrderSaveDetail> Details { get; set; } = new List<MobilePurchaseOrderSaveDetail>();
}

/// <summary>
/// 移动端采购订单保存结果
/// </summary>
public class MobilePurchaseOrderSaveResult
{
    /// <summary>订单号</summary>
    public string OrderNo { get; set; } = string.Empty;

    /// <summary>订单ID</summary>
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// 移动端采购订单审核请求
/// </summary>
public class MobilePurchaseOrderAuditRequest
{
    /// <summary>审核结果</summary>
    public int AuditStatus { get; set; }

    /// <summary>审核备注</summary>
    public string? AuditRemark { get; set; }
}

/// <summary>
/// 移动端采购订单审核结果
/// </summary>
public class MobilePurchaseOrderAuditResult
{
    /// <summary>订单号</summary>
    public string OrderNo { get; set; } = string.Empty;

    /// <summary>审核结果</summary>
    public int AuditStatus { get; set; }

    /// <summary>审核状态名称</summary>
    public string AuditStatusName { get; set; } = string.Empty;
}

/// <summary>
/// 移动端采购订单接收结果
/// </summary>
public class MobilePurchaseOrderTakeoverResult
{
    /// <summary>接收单号</summary>
    public string TakeoverOrderNo { get; set; } = string.Empty;

    /// <summary>接收单ID</summary>
    public string TakeoverId { get; set; } = string.Empty;
}
