/*
 * Extends a buyin header with total and returned quantities and derives from them the remaining
 * amount, a fully-returned flag and a 0–100 return percentage; the setters of the derived values
 * ignore input.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 可退货入库单-主表
/// </summary>
[Table(DisableSyncStructure = true)]
public class BuyinReturnableMainDto : BuyinMainDto
{
    [Description("入库总数量")]
    public int TotalBuyinQuantity { get; set; }

    [Description("已退货数量")]
    public int ReturnedQuantity { get; set; }

    [Column(IsIgnore = true), Description("可退余量")]
    public int RemainingQuantity { get => TotalBuyinQuantity - ReturnedQuantity; set { } }

    [Column(IsIgnore = true), Description("是否已全退完")]
    public bool IsFullyReturned { get => TotalBuyinQuantity > 0 && ReturnedQuantity >= TotalBuyinQuantity; set { } }

    [Column(IsIgnore = true), Description("退货进度")]
    public int ReturnProgressPercent
    {
        get
        {
            if (TotalBuyinQuantity <= 0)
            {
                return 0;
            }
            // Computed in double and then truncated: 3 of 7 gives 42. 12 of 10 gives 120, which is
            // clamped to 100, and a zero or negative total returns 0 before any division.
            int percent = (int)((double)ReturnedQuantity * 100 / TotalBuyinQuantity);
            return percent < 0 ? 0 : (percent > 100 ? 100 : percent);
        }
        set { }
    }
}
