/*
 * Extends a buyin detail row with a returned count, from which the remaining returnable quantity
 * and a fully-returned flag are computed against QualifiedQuantity.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 可退货入库单-明细
/// </summary>
[Table(DisableSyncStructure = true)]
public class BuyinReturnableDetailDto: BuyinListDto
{
    [Column(IsIgnore = true), Description("已退货数量")]
    public int ReturnedQuantity { get; set; }

    /// <summary>
    /// Not clamped: 10 qualified with 12 returned gives -2. The empty setter discards any
    /// assignment.
    /// </summary>
    [Column(IsIgnore = true), Description("可退余量")]
    public int RemainingQuantity { get => QualifiedQuantity - ReturnedQuantity; set { } }

    [Column(IsIgnore = true), Description("是否已全退完")]
    public bool IsFullyReturned { get => QualifiedQuantity > 0 && ReturnedQuantity >= QualifiedQuantity; set { } }
}
