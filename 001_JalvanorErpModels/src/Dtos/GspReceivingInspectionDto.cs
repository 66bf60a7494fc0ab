using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using System;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_收货检验 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspReceivingInspectionDto : BaseDto
{
    /// <summary>
    /// 检验日期
    /// </summary>
    public DateTime InspectionDate { get; set; } = DateTime.Now;

    /// <summary>
    /// 供应商ID
    /// </summary>
    public string SupplierId { get; set; } = string.Empty;

    /// <summary>
    /// 供应商名称
    /// </summary>
    public string SupplierName { get; set; } = string.Empty;

    /// <summary>
    /// 送货单号
    /// </summary>
    public string DeliveryOrderNo { get; set; } = string.Empty;

    /// <summary>
    /// 商品编号
    /// </summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>
    /// 商品名称
    /// </summary>
    public string GoodName { get; set; } = string.Empty;

    /// <summary>
    /// 规格
    /// </summary>
    public string Specification { get; set; } = string.Empty;

    /// <summary>
    /// 生产厂家
    /// </summary>
    public string Manufacturer { get; set; } = string.Empty;

    /// <summary>
    /// 批号
    /// </summary>
    public string BatchNo { get; set; } = string.Empty;

    /// <summary>
    /// 生产日期
    /// </summary>
    public DateTime ProductionDate { get; set; }

    /// <summary>
    /// 有效期至
    /// </summary>
    public DateTime ExpiryDate { get; set; }

    /// <summary>
    /// 送货数量
    /// </summary>
    public int Quantity { get; set; }

    /// <summary>
    /// 单位
    /// </summary>
    public string Unit { get; set; } = string.Empty;


    /// <summary>
    /// 包装是否完整
    /// </summary>
    public bool IsPackageIntact { get; set; } = true;

    /// <summary>
    /// 质量状态
    /// </summary>
    public string QualityStatus { get; set; } = string.Empty;

    /// <summary>
    /// 检验结果
    /// </summary>
    public string InspectionResult { get; set; } = string.Empty;

    /// <summary>
    /// 检验人员id
    /// </summary>
    public string InspectorId { get; set; } = string.Empty;

    /// <summary>
    /// 检验人员
    /// </summary>
    public string InspectorName { get; set; } = string.Empty;

    /// <summary>
    /// 不合格情况
    /// </summary>
    public string UnqualifiedSituation { get; set; } = string.Empty;

    /// <summary>
    /// 处理措施
    /// </summary>
    public string ProcessingMeasures { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;
}
