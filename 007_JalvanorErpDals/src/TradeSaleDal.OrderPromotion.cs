/*
 * Builds the whole-order promotion plan for one sale order: the discount tiers and the gift offers
 * that apply to the given order time, member flag and amount. Both kinds of detail rows are loaded
 * with their promotion header through a tenant-scoped FreeSql join and projected into DTOs. The
 * candidates are then narrowed in memory by IsPromotionAvailable and by the order-amount
 * thresholds. Finally any blank PromotionId is filled in from the joined header before the result
 * is returned.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Exceptions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;
using Mapster;
using Serilog;
using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using static FreeSql.Internal.GlobalFilter;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// 查询本单当前可生效的整单促销方案。
        /// </summary>
        public SaleOrderPromotionResultDto GetOrderPromotionPlan(GetSaleOrderPromotionParam input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input), "无效的整单促销查询参数");
            }

            // An unset OrderTime (DateTime.MinValue) falls back to the current local time, so
            // callers can omit it and still be checked against today's promotion window.
            var now = input.OrderTime == DateTime.MinValue ? DateTime.Now : input.OrderTime;
            var result = new SaleOrderPromotionResultDto();

            // Loads every BodyDiscount detail for the tenant with no time or amount condition. A
            // detail matches its header either by PromotionId parsed as a Guid or by a shared
            // OrderNo.
            var discountPromotionEntities = Orm.Select<PromotionOrderDiscountDetailEntity, PromotionMainEntity>()
                .UseTenant(input)
                .LeftJoin((detail, main) => Guid.Parse(detail.PromotionId) == main.Id || detail.OrderNo == main.OrderNo)
                .Where((detail, main) => main.PromotionType == EnumPromotionType.BodyDiscount)
                .ToList((detail, main) => new PromotionOrderDiscountDetailDto
                {
                    Id = detail.Id,
                    PromotionId = detail.PromotionId,
                    OrderNo = detail.OrderNo,
                    MinOrderAmount = detail.MinOrderAmount,
                    MaxOrderAmount = detail.MaxOrderAmount,
                    DiscountRate = detail.DiscountRate,
                    MemberDiscountRate = detail.MemberDiscountRate,
                    DiscountType = detail.DiscountType,
                    DiscountAmount = detail.DiscountAmount,
                    PromotionInfo = main
                });

            // Gift details are also joined to goods by GiftGoodCode. When GiftTotalValue is zero
            // or negative, the value is computed as the gift's SalePrice times GiftQuantity, for
            // example 12.5 × 2 = 25.
            var giftPromotionEntities = Orm.Select<PromotionOrderGiftDetailEntity, PromotionMainEntity, GoodsBaseinfoEntity>()
                .UseTenant(input)
                .LeftJoin((detail, main, gift) => Guid.Parse(detail.PromotionId) == main.Id || detail.OrderNo == main.OrderNo)
                .LeftJoin((detail, main, gift) => detail.GiftGoodCode == gift.GoodCode)
                .Where((detail, main, gift) => main.PromotionType == EnumPromotionType.BodyContainGift)
                .ToList((detail, main, gift) => new PromotionOrderGiftDetailDto
                {
                    Id = detail.Id,
                    PromotionId = detail.PromotionId,
                    OrderNo = detail.OrderNo,
                    MinOrderAmount = detail.MinOrderAmount,
                    GiftGoodCode = detail.GiftGoodCode,
                    GiftQuantity = detail.GiftQuantity,
                    GiftTotalValue = detail.GiftTotalValue > 0
                        ? detail.GiftTotalValue
                        : gift.SalePrice * (detail.GiftQuantity),
                    PromotionInfo = main
                });

            // A bound of zero or less means no limit. For example, with Min 100 and Max 0, an
            // order of 150 passes and an order of 80 is dropped.
            result.OrderDiscountPromotions = discountPromotionEntities
                .Where(it => IsPromotionAvailable(it.PromotionInfo, now, input.IsMember))
                .Where(it => (it.MinOrderAmount <= 0 || input.OrderAmount >= it.MinOrderAmount)
                    && (it.MaxOrderAmount <= 0 || input.OrderAmount <= it.MaxOrderAmount))
                .ToList();

            // Gift offers have only a lower bound, and an offer is kept only if it names a gift
            // good and a positive quantity.
            result.OrderGiftPromotions = giftPromotionEntities
                .Where(it => IsPromotionAvailable(it.PromotionInfo, now, input.IsMember))
                .Where(it => it.MinOrderAmount <= 0 || input.OrderAmount >= it.MinOrderAmount)
                .Where(it => !string.IsNullOrWhiteSpace(it.GiftGoodCode) && it.GiftQuantity > 0)
                .ToList();

            // PromotionId 为空时，用 JOIN 得到的 PromotionInfo.Id 回填
            foreach (var d in result.OrderDiscountPromotions)
            {
                if (string.IsNullOrWhiteSpace(d.PromotionId) && d.PromotionInfo != null)
                {
                    d.PromotionId = d.PromotionInfo.Id.ToString();
                }
            }
            foreach (var g in result.OrderGiftPromotions)
            {
                if (string.IsNullOrWhiteSpace(g.PromotionId) && g.PromotionInfo != null)
                {
                    g.PromotionId = g.PromotionInfo.Id.ToString();
                }
            }

            // Either list may be empty, but neither is null.
            return result;
        }
    }
}
