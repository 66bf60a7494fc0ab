/*
 * Finds which goods-level promotions apply to one sale line: special price, single-item discount
 * and single-item gift. Each kind is fetched by joining its detail rows to the promotion main
 * record, matched by parsed PromotionId or by OrderNo. SQL restricts the rows by goods code and
 * promotion type, and the loaded rows are then narrowed in memory with IsPromotionAvailable and
 * IsBatchMatched. Discount and gift rows must also pass the order-amount threshold and get a
 * positive trigger count from CalcTriggerTimes or CalcGiftTriggerTimes. GetGiftBatchInfos lists
 * the sellable batches of gift goods, so a chosen gift can be given a batch.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// 查询单个商品当前可生效的商品级促销：特价、单品满减、单品满赠。
        /// 时间/会员/周/月规则同整单促销（IsPromotionAvailable），启用批次效期的方案按批号匹配；
        /// 满减、满赠只返回本行已达到门槛（ConsumptionStart）且整单金额达到 ConsumptionAmt 的方案。
        /// </summary>
        public SaleGoodsPromotionResultDto GetGoodsPromotionPlan(GetSaleGoodsPromotionParam input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input), "无效的商品促销查询参数");
            }
            // An unset OrderTime (DateTime.MinValue) falls back to the current time. This one
            // moment is used for every availability check in all three queries, so they all judge
            // validity against the same instant.
            var now = input.OrderTime == DateTime.MinValue ? DateTime.Now : input.OrderTime;
            var goodCode = input.GoodCode ?? string.Empty;
            // The POS may show a batch as "批:xxx"; the prefix is not part of the batch number.
            var batchNo = (input.BatchNo ?? string.Empty).Replace("批:", string.Empty).Trim();
            // The line amount is used for amount-based thresholds: a unit price of 12.5 and a
            // quantity of 4 give 50. It is passed to CalcTriggerTimes and CalcGiftTriggerTimes
            // together with the raw quantity and the row's PromotionBase.
            var lineAmt = input.UnitPrice * input.Quantity;
            var result = new SaleGoodsPromotionResultDto();

            // The first ToList runs the SQL. The Where after it runs on the loaded DTOs, because
            // IsPromotionAvailable and IsBatchMatched are C# methods that read the joined main
            // record held in PromotionInfo. Special-price rows have no threshold, so availability
            // and batch are their only conditions.
            result.GoodsSpecialPricePromotions = Orm.Select<PromotionGoodsSpecialPriceDetailEntity, PromotionMainEntity>()
                .UseTenant(input)
                .LeftJoin((d, m) => Guid.Parse(d.PromotionId) == m.Id || d.OrderNo == m.OrderNo)
                .Where((d, m) => d.GoodCode == goodCode && m.PromotionType == PromotionType.SingleSpecialOffer)
                .ToList((d, m) => new PromotionGoodsSpecialPriceDetailDto
                {
                    Id = d.Id,
                    PromotionId = d.PromotionId,
                    OrderNo = d.OrderNo,
                    GoodCode = d.GoodCode,
                    BatchNo = d.BatchNo,
                    PromotionPrice = d.PromotionPrice,
                    MemberPromotionPrice = d.MemberPromotionPrice,
                    PromotionRate = d.PromotionRate,
                    MemberPromotionRate = d.MemberPromotionRate,
                    PromotionNumber = d.PromotionNumber,
                    CumulativeNumber = d.CumulativeNumber,
                    PromotionInfo = m
                })
                .Where(it => IsPromotionAvailable(it.PromotionInfo, now, input.IsMember)
                             && IsBatchMatched(it.PromotionInfo, it.BatchNo, batchNo))
                .ToList();

            // Besides availability and batch, a discount needs the whole-order amount to reach
            // ConsumptionAmt when ConsumptionAmt is above zero, and it needs at least one trigger
            // for this line. For example, ConsumptionAmt 100 with OrderAmount 80 drops the row,
            // while ConsumptionAmt 0 skips the order check and leaves only the trigger count.
            result.GoodsDiscountPromotions = Orm.Select<PromotionGoodsDiscountDetailEntity, PromotionMainEntity>()
                .UseTenant(input)
                .LeftJoin((d, m) => Guid.Parse(d.PromotionId) == m.Id || d.OrderNo == m.OrderNo)
                .Where((d, m) => d.GoodCode == goodCode && m.PromotionType == PromotionType.SingleDiscount)
                .ToList((d, m) => new PromotionGoodsDiscountDetailDto
                {
                    Id = d.Id,
                    PromotionId = d.PromotionId,
                    OrderNo = d.OrderNo,
                    GoodCode = d.GoodCode,
                    BatchNo = d.BatchNo,
                    PromotionBase = d.PromotionBase,
                    ConsumptionStart = d.ConsumptionStart,
                    ConsumptionAmt = d.ConsumptionAmt,
                    DiscountAmt = d.DiscountAmt,
                    MemberEffective = d.MemberEffective,
                    MemberPriceExcept = d.MemberPriceExcept,
                    SpecialOfferExcept = d.SpecialOfferExcept,
                    SalePriceExcept = d.SalePriceExcept,
                    PromotionInfo = m
                })
                .Where(it => IsPromotionAvailable(it.PromotionInfo, now, input.IsMember)
                             && IsBatchMatched(it.PromotionInfo, it.BatchNo, batchNo)
                             && (!(it.ConsumptionAmt > 0) || input.OrderAmount >= it.ConsumptionAmt)
                             && CalcTriggerTimes(it.PromotionBase, it.ConsumptionStart, input.Quantity, lineAmt) > 0)
                .ToList();

            // Gift goods are joined for the gift's name, unit and sale price.
            result.GoodsGiftPromotions = Orm.Select<PromotionGoodsGiftDetailEntity, PromotionMainEntity, GoodsBaseinfoEntity>()
                .UseTenant(input)
                .LeftJoin((d, m, g) => Guid.Parse(d.PromotionId) == m.Id || d.OrderNo == m.OrderNo)
                .LeftJoin((d, m, g) => d.GiftGoodCode == g.GoodCode)
                .Where((d, m, g) => d.GoodCode == goodCode && m.PromotionType == PromotionType.SingleGift)
                .ToList((d, m, g) => new PromotionGoodsGiftDetailDto
                {
                    Id = d.Id,
                    PromotionId = d.PromotionId,
                    OrderNo = d.OrderNo,
                    GoodCode = d.GoodCode,
                    BatchNo = d.BatchNo,
                    PromotionBase = d.PromotionBase,
                    ConsumptionStart = d.ConsumptionStart,
                    ConsumptionAmt = d.ConsumptionAmt,
                    GiftGoodCode = d.GiftGoodCode,
                    GiftNumber = d.GiftNumber,
                    GiftTotalNumber = d.GiftTotalNumber,
                    MemberEffective = d.MemberEffective,
                    MemberPriceExcept = d.MemberPriceExcept,
                    SpecialOfferExcept = d.SpecialOfferExcept,
                    SalePriceExcept = d.SalePriceExcept,
                    DiscountExcept = d.DiscountExcept,
                    GiftGoodName = g.GoodName ?? string.Empty,
                    GiftUnit = g.Unit ?? string.Empty,
                    GiftSalePrice = g.SalePrice,
                    PromotionName = m.PromotionName ?? string.Empty,
                    PromotionInfo = m
                })
                .Where(it => IsPromotionAvailable(it.PromotionInfo, now, input.IsMember)
                             && IsBatchMatched(it.PromotionInfo, it.BatchNo, batchNo)
                             && (!(it.ConsumptionAmt > 0) || input.OrderAmount >= it.ConsumptionAmt)
                             && CalcGiftTriggerTimes(it.PromotionBase, it.ConsumptionStart, input.Quantity, lineAmt) > 0)
                .ToList();

            // Rows matched by OrderNo rather than PromotionId get the joined main record's Id.
            foreach (var d in result.GoodsSpecialPricePromotions.Where(d => string.IsNullOrWhiteSpace(d.PromotionId)))
                d.PromotionId = d.PromotionInfo.Id.ToString();
            foreach (var d in result.GoodsDiscountPromotions.Where(d => string.IsNullOrWhiteSpace(d.PromotionId)))
                d.PromotionId = d.PromotionInfo.Id.ToString();
            foreach (var d in result.GoodsGiftPromotions.Where(d => string.IsNullOrWhiteSpace(d.PromotionId)))
                d.PromotionId = d.PromotionInfo.Id.ToString();

            // Each of the three lists comes from ToList, so a goods code with no promotions yields
            // empty lists, not nulls.
            return result;
        }

        /// <summary>
        /// 赠品可售批次：在库、启用、未过期、商品未删除且正常；整件批次在前，同类按效期先到先出。
        /// </summary>
        public List<GiftBatchInfoDto> GetGiftBatchInfos(List<string> giftCodes, BaseParam input)
        {
            // Null or empty gift codes return an empty list without touching the database.
            if (giftCodes == null || giftCodes.Count == 0)
            {
                return new List<GiftBatchInfoDto>();
            }
            // This is today's date at midnight, so a batch whose UsefulDate is today still passes
            // the UsefulDate >= today filter.
            var today = DateTime.Today;
            // Batches are joined to their goods record on code and tenant, and the inner join
            // drops batches whose goods record is missing. The two OrderBy calls sort by
            // IsChaiLing first, false before true, so whole-unit batches come first; within each
            // group the earliest UsefulDate comes first. For example, a whole batch expiring next
            // year is listed before a split batch expiring next month.
            return Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                .UseTenant(input)
                .InnerJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                .Where((b, g) => giftCodes.Contains(b.GoodCode)
                                 && b.Status == true
                                 && b.StockQuantity > 0
                                 && b.UsefulDate >= today
                                 && g.IsDeleted == false
                                 && g.State == EntityState.Normal)
                .OrderBy((b, g) => b.IsChaiLing)
                .OrderBy((b, g) => b.UsefulDate)
                .ToList((b, g) => new GiftBatchInfoDto
                {
                    GoodCode = b.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    BatchNo = b.BatchNo ?? string.Empty,
                    MftDate = b.MftDate,
                    UsefulDate = b.UsefulDate,
                    BatchStockQuantity = b.StockQuantity,
                    CostPrice = b.CostPrice,
                    SupplierId = b.SupplierId ?? string.Empty,
                    GoodsUnit = g.Unit ?? string.Empty,
                    GoodsSalePrice = g.SalePrice,
                    GoodsChaiLingUnit = g.ChaiLingUnit ?? string.Empty,
                    IsChaiLing = b.IsChaiLing,
                    GoodsChaiLingSalePrice = g.ChaiLingSalePrice
                });
        }
    }
}
