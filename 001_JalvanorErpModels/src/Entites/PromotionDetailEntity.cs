/*
 * Maps one row tying a promotion to a product, an order number and order type, and a promotion
 * batch.
 */
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// Each property is virtual and mapped to a nullable column; OrderType is stored as the enum's
/// integer value through MapType, so renumbering OrderType members changes what existing rows mean.
/// </summary>
[Table(Name = "qwx_base_promotion_detail")]
public class PromotionDetailEntity : BaseEntity
{
    public PromotionDetailEntity() { }

    /// <summary>
    /// 促销id
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public virtual string PromotionId { get; set; } = string.Empty;

    /// <summary>
    /// 商品Id
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public virtual string GoodCode { get; set; }

    /// <summary>
    /// 订单Id
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public virtual string OrderNo { get; set; }

    /// <summary>
    /// 订单类型
    /// </summary>
    [Column(MapType = typeof(int), IsNullable = true)]
    [Description("订单类型")]
    public virtual OrderType OrderType { get; set; }

    /// <summary>
    /// 促销批次
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public virtual string BatchNo { get; set; }
}
