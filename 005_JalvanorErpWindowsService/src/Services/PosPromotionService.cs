/*
 * Prices a point-of-sale basket against promotion rules from TradeSaleBll. It rewrites each sale
 * row's price, discount and tag fields in place and appends free gift rows. ApplyPromotionsAsync
 * runs a fixed sequence: per row it resets promotion fields, derives a member base price, keeps
 * the better of a special-price and a line reduction candidate, and separately adds a goods gift.
 * It then applies an order-level discount and gift, turns the collected gift combos into gift rows
 * drawn from stock batches, and finally applies multi-goods combo prices. A case-insensitive gift
 * stock map is shared across these steps, so each granted gift lowers the stock seen by later rows
 * and by the order gift.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// Holds no per-basket state between calls; each call builds its own stock map and gift combo
    /// list, so the two injected dependencies are the only shared members.
    /// </summary>
    public class PosPromotionService
    {
        /// <summary>
        /// Compared with the rule's DiscountType in CalcOrderDiscountRate; only rules of this type
        /// have DiscountAmount turned into an equivalent rate.
        /// </summary>
        private const int OrderDiscountTypeAmountOff = 2;

        /// <summary>
        /// Source of every promotion plan and of gift batch and stock data; all lookups in this
        /// class go through it.
        /// </summary>
        private readonly TradeSaleBll TradeSaleBll;
        /// <summary>
        /// Used once per ApplyPromotionsAsync call to create a GetPromotionParam whose tenant and
        /// creator values are copied into each plan query.
        /// </summary>
        private readonly ModelCreatorService ModelCreator;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException at
        /// construction instead of failing later in a query.
        /// </summary>
        public PosPromotionService(
            TradeSaleBll tradeSaleBll,
            ModelCreatorService modelCreator)
        {
            TradeSaleBll = tradeSaleBll ?? throw new ArgumentNullException(nameof(tradeSaleBll));
            ModelCreator = modelCreator
                           ?? throw new ArgumentNullException(nameof(modelCreator));
        }

        /// <summary>
        /// Completes synchronously and returns true when any line, order, gift or combo promotion
        /// changed the basket. The steps depend on their order: line prices feed the order total,
        /// the order discount scales the line prices held in UITempPrice, gift combos from line and
        /// order rules become rows only after both are known, and combo pricing runs last on rows
        /// still without a tag.
        /// </summary>
        public Task<bool> ApplyPromotionsAsync(
            SaleMainDto main,
            List<SaleListDto> details,
            MemberDto? member,
            bool memberPriceEnabled)
        {
            // Null input, or a basket holding only gift rows, leaves nothing to price and reports
            // false.
            if (main == null || details == null)
            {
                return Task.FromResult(false);
            }

            // Gift rows already in the list are dropped so they are rebuilt from the current rules
            // instead of accumulating across repeated calls.
            details.RemoveAll(PosSaleSessionService.IsGiftRow);
            if (details.Count == 0)
            {
                return Task.FromResult(false);
            }

            // The order rate is reset to the no-discount value 100 so the order discount step
            // treats the order as not yet discounted.
            main.OrderDiscountRate = 100;
            // Membership counts as present when either a member object is given or the order
            // carries a member number; only the member object, however, unlocks member base prices
            // in CalcMemberBasePrice.
            bool hasMember =
                member != null || !string.IsNullOrWhiteSpace(main.MemberNo);
            // One timestamp is shared by every plan query so all rules are judged at the same
            // moment.
            DateTime now = DateTime.Now;
            GetPromotionParam scopeParam = ModelCreator.Create<GetPromotionParam>();
            bool applied = false;

            List<PromotionGiftComboDto> giftCombos = new List<PromotionGiftComboDto>();
            // Keyed case-insensitively; filled lazily by EnsureGiftStockMap and reduced by
            // DeductGiftStock as gifts are granted, so a gift given for one row lowers the stock
            // available to later rows and to the order gift.
            Dictionary<string, int> giftStockMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // The order amount sent with every line query is the sum of member base prices times
            // quantity, computed before any row is rewritten so each row sees the same figure.
            // Example: rows 2 × 10.00 and 1 × 5.00 with no member price give 25.00.
            decimal orderCheckAmt = details.Sum(d =>
            {
                decimal retailPrice = d.SalePrice > 0 ? d.SalePrice : d.Price;
                return CalcMemberBasePrice(
                    d,
                    member,
                    memberPriceEnabled,
                    retailPrice) * d.Quantity;
            });

            foreach (SaleListDto detail in details)
            {
                ResetPromotion(detail);

                // When SalePrice is not positive, Price is taken as the retail price and copied
                // into SalePrice, so a repeated call reads retail from SalePrice even after Price
                // has been overwritten with a promotional price.
                decimal retailPrice =
                    detail.SalePrice > 0 ? detail.SalePrice : detail.Price;
                if (detail.SalePrice <= 0)
                {
                    detail.SalePrice = retailPrice;
                }
                decimal basePrice = CalcMemberBasePrice(
                    detail,
                    member,
                    memberPriceEnabled,
                    retailPrice);

                // Price and UITempPrice start at the base price and change only if a candidate is
                // picked; UITempPrice is the pre-order-discount price that ApplyOrderPromotions
                // scales.
                detail.Price = basePrice;
                detail.UITempPrice = basePrice;

                GetSaleGoodsPromotionParam param = new GetSaleGoodsPromotionParam
                {
                    GoodCode = detail.GoodCode ?? string.Empty,
                    BatchNo = detail.BatchNo ?? string.Empty,
                    Quantity = detail.Quantity,
                    UnitPrice = basePrice,
                    OrderAmount = orderCheckAmt,
                    IsMember = hasMember,
                    OrderTime = now,
                    TenantId = scopeParam.TenantId,
                    CreatorId = scopeParam.CreatorId,
                    CreatorName = scopeParam.CreatorName
                };

                // A null plan is replaced by an empty result so the builders below, which return
                // null for null or empty lists, simply find nothing.
                SaleGoodsPromotionResultDto goodsPromotionResultDto =
                    TradeSaleBll.GetGoodsPromotionPlan(param) ??
                    new SaleGoodsPromotionResultDto();
                var resultGoodsGiftPromotions = goodsPromotionResultDto.GoodsGiftPromotions;
                // Stock for every gift code offered to this row is loaded before the gift
                // candidate is built, since GetGiftStock reports 0 for codes not in the map.
                if ((resultGoodsGiftPromotions?.Count ?? 0) > 0)
                {
                    EnsureGiftStockMap(
                        giftStockMap,
                        resultGoodsGiftPromotions.Select(p => p.GiftGoodCode).ToList(),
                        scopeParam);
                }
                var resultGoodsSpecialPricePromotions = goodsPromotionResultDto.GoodsSpecialPricePromotions;
                var resultGoodsDiscountPromotions = goodsPromotionResultDto.GoodsDiscountPromotions;
                var resultFullGiftPromotions = goodsPromotionResultDto.GoodsGiftPromotions;

                List<PromotionCandidate> candidates = new List<PromotionCandidate>();

                PromotionCandidate specialCandidate = BuildSpecialPriceCandidate(
                    detail,
                    resultGoodsSpecialPricePromotions,
                    hasMember,
                    basePrice);
                if (specialCandidate != null)
                {
                    candidates.Add(specialCandidate);
                }

                // The reduction builder is told whether a special-price candidate exists, so rules
                // flagged SpecialOfferExcept are dropped even if the special price does not end up
                // being picked.
                PromotionCandidate discountCandidate = BuildGoodsDiscountCandidate(
                    detail,
                    resultGoodsDiscountPromotions,
                    basePrice,
                    hasMember,
                    specialCandidate != null);
                if (discountCandidate != null)
                {
                    candidates.Add(discountCandidate);
                }

                // Only one price promotion applies per row: the larger total benefit wins, and on
                // equal benefit the higher Priority (special price 30 over reduction 20). Example:
                // special benefit 8.00 against reduction 10.00 picks the reduction.
                PromotionCandidate picked = candidates
                    .OrderByDescending(c => c.BenefitAmt)
                    .ThenByDescending(c => c.Priority)
                    .FirstOrDefault();

                if (picked != null)
                {
                    detail.PromotionId = picked.PromotionId;
                    detail.PromotionDiscount = picked.PerUnitDiscount;
                    detail.Price = picked.TargetUnitPrice;
                    detail.UITempPrice = picked.TargetUnitPrice;
                    detail.PromotionTagText = picked.TagText;
                    detail.PromotionTagType = picked.TagType;
                    applied = true;
                }

                // The gift is judged separately from the pick and can stack with it; its exclusion
                // flags look at whether special or reduction candidates existed, not at which one
                // won.
                PromotionCandidate giftCandidate = BuildGoodsGiftCandidate(
                    detail,
                    resultFullGiftPromotions,
                    basePrice,
                    hasMember,
                    specialCandidate != null,
                    discountCandidate != null,
                    giftStockMap);
                if (giftCandidate?.GiftCombo != null)
                {
                    giftCombos.Add(giftCandidate.GiftCombo);
                    // Stock is reserved at once so a later row with the same gift code cannot be
                    // granted units already promised here.
                    DeductGiftStock(
                        giftStockMap,
                        giftCandidate.GiftCombo.GiftGoodCode,
                        giftCandidate.GiftCombo.GiftQuantity);
                    // With a picked price promotion the row keeps that PromotionId and the gift is
                    // marked by appending to its tag text and tag type; otherwise the gift's
                    // promotion becomes the row's promotion.
                    if (picked != null)
                    {
                        detail.PromotionTagText = picked.TagText + "+赠";
                        detail.PromotionTagType = picked.TagType + "|GOODS_GIFT";
                    }
                    else
                    {
                        detail.PromotionId = giftCandidate.PromotionId;
                        detail.PromotionTagText = "满赠";
                        detail.PromotionTagType = "GOODS_GIFT";
                    }
                    applied = true;
                }
            }

            // Runs after all rows are priced because the order total is the sum of the new row
            // prices; it may add an order gift combo and reduce the shared stock map.
            applied |= ApplyOrderPromotions(
                main,
                details,
                scopeParam,
                hasMember,
                now,
                giftCombos,
                giftStockMap);
            // Gift rows are created only after line and order gifts are both collected, so batches
            // are split across all combos in one pass.
            if (giftCombos.Count > 0)
            {
                SyncGiftDetails(
                    details,
                    giftCombos,
                    scopeParam,
                    main.OrderNo);
            }

            // Combo pricing comes last and matches only rows with no tag text, so rows with a
            // line-promotion tag or a gift tag are skipped; when an order discount was applied,
            // every row is tagged and no combo can match.
            applied |= ApplyComboPromotions(details, scopeParam, hasMember, now);

            return Task.FromResult(applied);
        }

        /// <summary>
        /// 清空清单行上的促销/优惠瞬态字段，确保每次结算从零开始计算。
        /// </summary>
        private static void ResetPromotion(SaleListDto detail)
        {
            detail.PromotionId = string.Empty;
            detail.PromotionDiscount = 0;
            detail.PromotionDiscountAmt = 0;
            // 100 is the no-discount rate, matching the order rate reset in ApplyPromotionsAsync.
            detail.OrderDiscountRate = 100;
            detail.OrderDiscountAmt = 0;
            detail.PromotionTagText = string.Empty;
            detail.PromotionTagType = string.Empty;
            detail.ComboPromotionId = string.Empty;
        }

        /// <summary>
        /// Fetches combo rules for the whole order and prices each rule whose every goods code is
        /// found on a qualifying row; returns true if at least one rule matched.
        /// </summary>
        private bool ApplyComboPromotions(
            List<SaleListDto> details,
            BaseParam scopeParam,
            bool hasMember,
            DateTime now)
        {
            GetSaleComboPromotionParam comboParam = new GetSaleComboPromotionParam
            {
                IsMember = hasMember,
                OrderTime = now,
                TenantId = scopeParam.TenantId,
                CreatorId = scopeParam.CreatorId,
                CreatorName = scopeParam.CreatorName
            };

            List<SaleComboPromotionDto> combos =
                TradeSaleBll.GetComboPromotionPlan(comboParam) ??
                new List<SaleComboPromotionDto>();
            if (combos.Count == 0)
            {
                return false;
            }

            bool applied = false;
            foreach (SaleComboPromotionDto combo in combos)
            {
                // A combo needs at least two goods; rules with fewer are ignored.
                if (combo.Goods == null || combo.Goods.Count < 2)
                {
                    continue;
                }

                List<(SaleListDto Detail, decimal Price)> hitList =
                    new List<(SaleListDto Detail, decimal Price)>();
                bool fullHit = true;
                foreach (SaleComboGoodsDto g in combo.Goods)
                {
                    // A row qualifies only if it is not a gift row, its code matches
                    // case-insensitively, it is not already in a combo, it has no tag from another
                    // promotion and its quantity reaches the rule's PromotionNumber; the first
                    // such row is used.
                    SaleListDto hit = details.FirstOrDefault(d =>
                        !PosSaleSessionService.IsGiftRow(d) &&
                        string.Equals(
                            d.GoodCode,
                            g.GoodCode,
                            StringComparison.OrdinalIgnoreCase) &&
                        string.IsNullOrEmpty(d.ComboPromotionId) &&
                        string.IsNullOrWhiteSpace(d.PromotionTagText) &&
                        d.Quantity >= g.PromotionNumber);
                    // Matching is all-or-nothing: one missing goods abandons the rule before any
                    // row changes, because rows are only collected in hitList and rewritten after
                    // the loop.
                    if (hit == null)
                    {
                        fullHit = false;
                        break;
                    }

                    hitList.Add((hit, g.PromotionPrice));
                }

                if (!fullHit)
                {
                    continue;
                }

                // The combo price replaces the price of the whole row, whatever its quantity
                // beyond PromotionNumber, and the discount is measured against the retail price in
                // SalePrice. Example: SalePrice 15.00 and combo price 12.00 give PromotionDiscount
                // 3.00; a combo price above retail gives 0.
                foreach ((SaleListDto Detail, decimal Price) item in hitList)
                {
                    SaleListDto d = item.Detail;
                    decimal comboPrice = item.Price;
                    decimal baseMemberRetail =
                        d.SalePrice > 0 ? d.SalePrice : d.Price;
                    d.Price = comboPrice;
                    d.UITempPrice = comboPrice;
                    d.PromotionDiscount =
                        Math.Max(0, baseMemberRetail - comboPrice);
                    d.PromotionId = combo.PromotionId;
                    d.PromotionTagText = "组合";
                    d.PromotionTagType = "GOODS_COMBO";
                    // Setting ComboPromotionId takes the row out of matching for every later rule
                    // in the list.
                    d.ComboPromotionId = combo.PromotionId;
                }

                applied = true;
            }

            return applied;
        }

        /// <summary>
        /// Returns the cheapest special price below the base price as a candidate, or null when no
        /// rule lowers the price or the base price is not positive.
        /// </summary>
        private PromotionCandidate BuildSpecialPriceCandidate(
            SaleListDto detail,
            List<PromotionGoodsSpecialPriceDetailDto> list,
            bool hasMember,
            decimal basePrice)
        {
            if (list == null || list.Count == 0 || basePrice <= 0)
            {
                return null;
            }

            // Each rule's price comes from CalcSpecialPrice; rules with no price or one not below
            // basePrice are discarded, and the lowest remaining price wins.
            var best = list
                .Select(p => new
                {
                    Promo = p,
                    Price = CalcSpecialPrice(p, basePrice, hasMember)
                })
                .Where(x => x.Price.HasValue && x.Price.Value < basePrice)
                .OrderBy(x => x.Price.Value)
                .FirstOrDefault();

            if (best == null)
            {
                return null;
            }

            // A positive PromotionNumber caps how many units get the special price; the rest stay
            // at basePrice.
            int actualQty = detail.Quantity;
            if (best.Promo.PromotionNumber > 0 &&
                detail.Quantity > best.Promo.PromotionNumber)
            {
                actualQty = best.Promo.PromotionNumber;
            }

            // The line is priced as a blend and expressed as an average unit price. Example: base
            // 10.00, special 6.00, quantity 5, limit 2: total 6×2 + 10×3 = 42.00, average 8.40,
            // per-unit discount 1.60, benefit 8.00.
            decimal specialTotal =
                best.Price.Value * actualQty +
                basePrice * (detail.Quantity - actualQty);
            // A zero quantity falls back to basePrice, which makes the benefit zero and the
            // candidate null.
            decimal avgPrice = detail.Quantity > 0
                ? specialTotal / detail.Quantity
                : basePrice;
            decimal perUnitDiscount =
                Math.Max(0, basePrice - avgPrice);

            decimal benefit = perUnitDiscount * detail.Quantity;
            if (benefit <= 0)
            {
                return null;
            }

            // The tag shows the limit only when the quantity actually exceeds it.
            string tagText =
                best.Promo.PromotionNumber > 0 &&
                detail.Quantity > best.Promo.PromotionNumber
                    ? $"特价(限{best.Promo.PromotionNumber})"
                    : "特价";

            return new PromotionCandidate
            {
                PromotionId = best.Promo.PromotionId,
                PerUnitDiscount = perUnitDiscount,
                TargetUnitPrice = avgPrice,
                BenefitAmt = benefit,
                Priority = 30,
                TagText = tagText,
                TagType = "SPECIAL_PRICE"
            };
        }

        /// <summary>
        /// Builds a line reduction candidate from the rule with the largest reduction, after
        /// dropping rules excluded by membership, by an existing special-price candidate, or by the
        /// plain sale-price case.
        /// </summary>
        private PromotionCandidate BuildGoodsDiscountCandidate(
            SaleListDto detail,
            List<PromotionGoodsDiscountDetailDto> list,
            decimal basePrice,
            bool hasMember,
            bool hasSpecial)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }

            decimal lineBaseAmt = basePrice * detail.Quantity;
            if (lineBaseAmt <= 0 || detail.Quantity <= 0)
            {
                return null;
            }

            // The plain sale-price case means neither membership nor a special-price candidate;
            // rules with SalePriceExcept apply only when one of those is present.
            bool isSalePriceScene = !hasMember && !hasSpecial;
            // Each rule fires once per full ConsumptionStart step, counted in units for ByCount
            // and in line amount otherwise; the reduction is DiscountAmt times that count, capped
            // at the line amount so the line never goes negative.
            var best = list
                .Where(p => !p.MemberPriceExcept || !hasMember)
                .Where(p => !p.SpecialOfferExcept || !hasSpecial)
                .Where(p => !p.SalePriceExcept || !isSalePriceScene)
                .Select(p => new
                {
                    Promo = p,
                    TriggerTimes = CalcTriggerTimes(
                        p.PromotionBase,
                        p.ConsumptionStart,
                        detail.Quantity,
                        lineBaseAmt)
                })
                .Where(x => x.TriggerTimes > 0 && x.Promo.DiscountAmt > 0)
                .Select(x => new
                {
                    x.Promo,
                    DiscountAmt = Math.Min(
                        lineBaseAmt,
                        x.Promo.DiscountAmt * x.TriggerTimes)
                })
                .Where(x => x.DiscountAmt > 0)
                .OrderByDescending(x => x.DiscountAmt)
                .FirstOrDefault();

            if (best == null)
            {
                return null;
            }

            decimal targetLineAmt =
                Math.Max(0, lineBaseAmt - best.DiscountAmt);
            decimal targetUnitPrice = targetLineAmt / detail.Quantity;
            decimal perUnitDiscount =
                Math.Max(0, best.DiscountAmt / detail.Quantity);

            return new PromotionCandidate
            {
                PromotionId = best.Promo.PromotionId,
                PerUnitDiscount = perUnitDiscount,
                TargetUnitPrice = targetUnitPrice,
                BenefitAmt = best.DiscountAmt,
                Priority = 20,
                TagText = "满减",
                TagType = "GOODS_REDUCE"
            };
        }

        /// <summary>
        /// Builds a goods gift candidate; it is never ranked against price candidates, and the
        /// caller uses only its GiftCombo and PromotionId.
        /// </summary>
        private PromotionCandidate BuildGoodsGiftCandidate(
            SaleListDto detail,
            List<PromotionGoodsGiftDetailDto> list,
            decimal basePrice,
            bool hasMember,
            bool hasSpecial,
            bool hasDiscount,
            Dictionary<string, int> giftStockMap)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }

            decimal lineBaseAmt = basePrice * detail.Quantity;
            if (lineBaseAmt <= 0 || detail.Quantity <= 0)
            {
                return null;
            }

            // Gift rules need a trigger, a positive GiftNumber and a gift code. The quantity is
            // trigger count × GiftNumber, capped by a positive GiftTotalNumber, and a rule is kept
            // only if mapped stock covers the full quantity. Highest gift value wins, then larger
            // quantity. Example: count-based start 3, quantity 7, GiftNumber 1 gives 2 gifts, or 1
            // if GiftTotalNumber is 1.
            var best = list
                .Where(p => !p.MemberPriceExcept || !hasMember)
                .Where(p => !p.SpecialOfferExcept || !hasSpecial)
                .Where(p => !p.DiscountExcept || !hasDiscount)
                .Select(p => new
                {
                    Promo = p,
                    TriggerTimes = CalcGiftTriggerTimes(
                        p.PromotionBase,
                        p.ConsumptionStart,
                        detail.Quantity,
                        lineBaseAmt)
                })
                .Where(x => x.TriggerTimes > 0 &&
                            x.Promo.GiftNumber > 0 &&
                            !string.IsNullOrWhiteSpace(x.Promo.GiftGoodCode))
                .Select(x => new
                {
                    x.Promo,
                    GiftQty = x.Promo.GiftTotalNumber > 0
                        ? Math.Min(
                            x.TriggerTimes * x.Promo.GiftNumber,
                            x.Promo.GiftTotalNumber)
                        : x.TriggerTimes * x.Promo.GiftNumber,
                    GiftPrice = x.Promo.GiftSalePrice,
                    AvailableStock = GetGiftStock(
                        giftStockMap,
                        x.Promo.GiftGoodCode)
                })
                .Where(x => x.GiftQty > 0 && x.AvailableStock >= x.GiftQty)
                .Select(x => new
                {
                    x.Promo,
                    x.GiftQty,
                    BenefitAmt = x.GiftQty * x.GiftPrice
                })
                .OrderByDescending(x => x.BenefitAmt)
                .ThenByDescending(x => x.GiftQty)
                .FirstOrDefault();

            if (best == null)
            {
                return null;
            }

            // TargetUnitPrice equals basePrice and PerUnitDiscount is 0 because a gift leaves the
            // row price unchanged; the saving is recorded on the combo as its gift value.
            return new PromotionCandidate
            {
                PromotionId = best.Promo.PromotionId,
                PerUnitDiscount = 0,
                TargetUnitPrice = basePrice,
                BenefitAmt = Math.Max(0, best.BenefitAmt),
                Priority = 10,
                TagText = "满赠",
                TagType = "GOODS_GIFT",
                GiftCombo = new PromotionGiftComboDto
                {
                    PromotionId = best.Promo.PromotionId,
                    PromotionName = best.Promo.PromotionName ?? string.Empty,
                    SourceGoodCode = detail.GoodCode ?? string.Empty,
                    SourceGoodName = detail.GoodName ?? string.Empty,
                    GiftGoodCode = best.Promo.GiftGoodCode,
                    GiftGoodName = best.Promo.GiftGoodName ?? string.Empty,
                    GiftQuantity = best.GiftQty,
                    GiftValueAmt = Math.Max(0, best.BenefitAmt)
                }
            };
        }

        /// <summary>
        /// Applies at most one order discount and at most one order gift, judged on the order total
        /// after line promotions; gift rows are not in details at this point, so they do not count
        /// toward the total.
        /// </summary>
        private bool ApplyOrderPromotions(
            SaleMainDto main,
            List<SaleListDto> details,
            BaseParam scopeParam,
            bool hasMember,
            DateTime now,
            List<PromotionGiftComboDto> combos,
            Dictionary<string, int> giftStockMap)
        {
            // Uses Price, which now holds each row's line-promotion price; a non-positive total
            // skips both the order discount and the order gift.
            decimal totalSaleAmt = details.Sum(d => d.Price * d.Quantity);
            if (totalSaleAmt <= 0)
            {
                return false;
            }

            GetSaleOrderPromotionParam orderParam = new GetSaleOrderPromotionParam
            {
                OrderAmount = totalSaleAmt,
                IsMember = hasMember,
                OrderTime = now,
                TenantId = scopeParam.TenantId,
                CreatorId = scopeParam.CreatorId,
                CreatorName = scopeParam.CreatorName
            };

            SaleOrderPromotionResultDto orderPromotionResult =
                TradeSaleBll.GetOrderPromotionPlan(orderParam);
            if (orderPromotionResult == null)
            {
                return false;
            }

            bool applied = false;

            if ((orderPromotionResult.OrderDiscountPromotions?.Count ?? 0) > 0)
            {
                // Only an order still at a no-discount rate (0 or 100) can take an order discount;
                // ApplyPromotionsAsync sets it to 100 beforehand.
                bool currentFull =
                    main.OrderDiscountRate == 0 ||
                    main.OrderDiscountRate == 100;
                if (currentFull)
                {
                    // Rules are turned into rates by CalcOrderDiscountRate; rates outside the open
                    // range 0 to 100 mean no discount, and the lowest rate, which is the deepest
                    // discount, wins.
                    var bestOrderDiscount = orderPromotionResult
                        .OrderDiscountPromotions
                        .Select(p => new
                        {
                            Rule = p,
                            Rate = CalcOrderDiscountRate(
                                p,
                                totalSaleAmt,
                                hasMember)
                        })
                        .Where(x => x.Rate > 0 && x.Rate < 100)
                        .OrderBy(x => x.Rate)
                        .FirstOrDefault();

                    if (bestOrderDiscount != null)
                    {
                        decimal factor = bestOrderDiscount.Rate / 100m;
                        main.OrderDiscountRate = bestOrderDiscount.Rate;
                        main.PromotionId = bestOrderDiscount.Rule.PromotionId;
                        // The order rate scales UITempPrice, the line-promotion price, so order
                        // and line discounts compound. Example: rate 90, UITempPrice 16.00,
                        // quantity 2: Price 14.40 and OrderDiscountAmt 3.20.
                        foreach (SaleListDto detail in details.Where(d =>
                                     !PosSaleSessionService.IsGiftRow(d)))
                        {
                            detail.Price = detail.UITempPrice * factor;
                            detail.OrderDiscountRate = bestOrderDiscount.Rate;
                            detail.OrderDiscountAmt =
                                detail.UITempPrice * detail.Quantity *
                                (1 - factor);
                            // Rows that already carry a line-promotion tag keep it; only untagged
                            // rows receive the order-discount tag.
                            if (string.IsNullOrWhiteSpace(detail.PromotionTagText))
                            {
                                detail.PromotionTagText = "整单折";
                                detail.PromotionTagType = "ORDER_DISCOUNT";
                            }
                        }
                        applied = true;
                    }
                }
            }

            // 整单赠必须做库存校验：若赠品无批次或库存不足，与商品满赠一致直接放弃。
            if ((orderPromotionResult.OrderGiftPromotions?.Count ?? 0) > 0)
            {
                // Gift codes already loaded for line gifts are not queried again, and stock
                // already reserved by line gifts stays deducted.
                EnsureGiftStockMap(
                    giftStockMap,
                    orderPromotionResult.OrderGiftPromotions
                        .Select(p => p.GiftGoodCode)
                        .ToList(),
                    scopeParam);
                // The order gift with the highest total value whose full quantity is in stock
                // wins, with ties going to the larger quantity.
                var bestGift = orderPromotionResult.OrderGiftPromotions
                    .Where(it =>
                        !string.IsNullOrWhiteSpace(it.GiftGoodCode) &&
                        it.GiftQuantity > 0)
                    .Where(it => GetGiftStock(giftStockMap, it.GiftGoodCode) >=
                                 it.GiftQuantity)
                    .OrderByDescending(it => it.GiftTotalValue)
                    .ThenByDescending(it => it.GiftQuantity)
                    .FirstOrDefault();

                if (bestGift != null)
                {
                    // An order gift has no source row: SourceGoodCode is empty, so SyncGiftDetails
                    // finds no source and CreateGiftDetail takes tenant and creator ids from
                    // scopeParam.
                    combos.Add(new PromotionGiftComboDto
                    {
                        PromotionId = bestGift.PromotionId,
                        PromotionName =
                            bestGift.PromotionName ?? string.Empty,
                        SourceGoodCode = string.Empty,
                        SourceGoodName = "整单促销",
                        GiftGoodCode = bestGift.GiftGoodCode,
                        GiftGoodName = string.Empty,
                        GiftQuantity = bestGift.GiftQuantity,
                        GiftValueAmt = bestGift.GiftTotalValue
                    });
                    DeductGiftStock(
                        giftStockMap,
                        bestGift.GiftGoodCode,
                        bestGift.GiftQuantity);
                    applied = true;
                }
            }

            return applied;
        }

        /// <summary>
        /// Converts an order discount rule to a percentage rate where 100 means full price. The
        /// member rate is used when the customer counts as a member and the rule has one. For
        /// amount-off rules the amount becomes an equivalent rate and the lower of the two applies.
        /// Example: total 200.00 and amount 30.00 give 85; with a rate of 90 the result is 85.
        /// </summary>
        private decimal CalcOrderDiscountRate(
            PromotionOrderDiscountDetailDto promo,
            decimal totalSaleAmt,
            bool hasMember)
        {
            decimal rate = hasMember && promo.MemberDiscountRate > 0
                ? promo.MemberDiscountRate
                : promo.DiscountRate;

            if (promo.DiscountType == OrderDiscountTypeAmountOff &&
                promo.DiscountAmount > 0 &&
                totalSaleAmt > 0)
            {
                decimal amountRate =
                    (totalSaleAmt - promo.DiscountAmount) / totalSaleAmt * 100m;
                // An amount larger than the total would give a negative rate; it is floored at 0,
                // and a final rate of 0 is returned as 100, meaning no discount.
                amountRate = Math.Max(0, amountRate);
                rate = rate <= 0
                    ? amountRate
                    : Math.Min(rate, amountRate);
            }

            return rate <= 0 ? 100 : rate;
        }

        /// <summary>
        /// Turns gift combos into gift rows drawn from stock batches, and rewrites each combo's
        /// quantity and value to what was actually placed.
        /// </summary>
        private void SyncGiftDetails(
            List<SaleListDto> details,
            List<PromotionGiftComboDto> combos,
            BaseParam scopeParam,
            string orderNo)
        {
            List<string> giftCodes = combos
                .Where(c =>
                    !string.IsNullOrWhiteSpace(c.GiftGoodCode) &&
                    c.GiftQuantity > 0)
                .Select(c => c.GiftGoodCode)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (giftCodes.Count == 0)
            {
                return;
            }

            // When no batch data comes back, no rows are added and combo quantities stay as they
            // were.
            List<GiftBatchInfoDto> batches = TradeSaleBll.GetGiftBatchInfos(
                giftCodes,
                scopeParam);
            if (batches == null || batches.Count == 0)
            {
                return;
            }

            // Maps each goods code to the first non-gift row with that code, so a gift row can
            // copy tenant and creator data from the row that earned it.
            Dictionary<string, SaleListDto> sourceMap = details
                .Where(d =>
                    !PosSaleSessionService.IsGiftRow(d) &&
                    !string.IsNullOrWhiteSpace(d.GoodCode))
                .GroupBy(d => d.GoodCode, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.First(),
                    StringComparer.OrdinalIgnoreCase);
            // Keyed by batch object reference rather than by value, so units taken from a batch
            // for one combo reduce what that same batch offers to the next combo.
            Dictionary<GiftBatchInfoDto, int> batchUsed =
                new Dictionary<GiftBatchInfoDto, int>(ReferenceEqualityComparer.Instance);

            foreach (PromotionGiftComboDto combo in combos)
            {
                if (combo == null ||
                    string.IsNullOrWhiteSpace(combo.GiftGoodCode) ||
                    combo.GiftQuantity <= 0)
                {
                    continue;
                }

                List<GiftBatchInfoDto> giftBatches = batches
                    .Where(b => string.Equals(
                        b.GoodCode,
                        combo.GiftGoodCode,
                        StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (giftBatches.Count == 0)
                {
                    continue;
                }

                sourceMap.TryGetValue(
                    combo.SourceGoodCode ?? string.Empty,
                    out SaleListDto sourceDetail);
                int remainQty = combo.GiftQuantity;
                int realized = 0;
                // The combo value uses the first matching batch's unit price, the split-unit price
                // when IsChaiLing is set, even if later batches supply some of the units.
                decimal firstUnitPrice = giftBatches[0].IsChaiLing
                    ? giftBatches[0].GoodsChaiLingSalePrice
                    : giftBatches[0].GoodsSalePrice;
                // Batches are consumed in the order TradeSaleBll returned them, each producing its
                // own gift row. Example: 5 needed, batch A with 3 free, batch B with 4: rows of 3
                // and 2, and B is recorded as 2 used.
                foreach (GiftBatchInfoDto batch in giftBatches)
                {
                    if (remainQty <= 0)
                    {
                        break;
                    }

                    batchUsed.TryGetValue(batch, out int used);
                    int stock = Math.Max(0, batch.BatchStockQuantity - used);
                    if (stock <= 0)
                    {
                        continue;
                    }

                    int takeQty = Math.Min(remainQty, stock);
                    if (takeQty <= 0)
                    {
                        continue;
                    }

                    details.Add(CreateGiftDetail(
                        sourceDetail,
                        batch,
                        combo,
                        takeQty,
                        scopeParam,
                        orderNo));
                    batchUsed[batch] = used + takeQty;
                    realized += takeQty;
                    remainQty -= takeQty;
                }

                // If batches run short, the combo shrinks to the realized quantity, which may be
                // 0; no row is added for the shortfall.
                combo.GiftQuantity = realized;
                combo.GiftValueAmt = Math.Max(0, firstUnitPrice * realized);
            }
        }

        /// <summary>
        /// Builds one zero-priced gift row for a batch; the batch's selling price is kept in
        /// SalePrice and also set as PromotionDiscount, so the whole value shows as promotion
        /// discount.
        /// </summary>
        private SaleListDto CreateGiftDetail(
            SaleListDto sourceDetail,
            GiftBatchInfoDto batch,
            PromotionGiftComboDto combo,
            int qty,
            BaseParam scopeParam,
            string orderNo)
        {
            decimal unitPrice = batch.IsChaiLing
                ? batch.GoodsChaiLingSalePrice
                : batch.GoodsSalePrice;

            // Remark records the promotion id and the source goods code, which is empty for order
            // gifts.
            SaleListDto giftDetail = new SaleListDto
            {
                Id = Guid.NewGuid(),
                OrderNo = orderNo ?? sourceDetail?.OrderNo,
                GoodCode = batch.GoodCode,
                GoodName = batch.GoodName,
                BatchNo = batch.BatchNo,
                IsChaiLing = batch.IsChaiLing,
                TradingUnit = batch.IsChaiLing
                    ? batch.GoodsChaiLingUnit
                    : batch.GoodsUnit,
                Unit = batch.GoodsUnit,
                ChaiLingUnit = batch.GoodsChaiLingUnit,
                Quantity = qty,
                MftDate = batch.MftDate,
                UsefulDate = batch.UsefulDate,
                SupplierId = batch.SupplierId,
                CostPrice = batch.CostPrice,
                SalePrice = unitPrice,
                Price = 0,
                UITempPrice = 0,
                PromotionId = combo.PromotionId,
                PromotionDiscount = unitPrice,
                PromotionTagText = "赠",
                PromotionTagType = "GIFT_ITEM",
                Remark = $"PROMO_GIFT|{combo.PromotionId}|SRC:{combo.SourceGoodCode}"
            };
            // Tenant and creator ids come from the source row when there is one, else from
            // scopeParam, else the new row's defaults; the creator name has no scopeParam
            // fallback.
            giftDetail.TenantId = sourceDetail?.TenantId ??
                                  scopeParam?.TenantId ??
                                  giftDetail.TenantId;
            giftDetail.CreatorId = sourceDetail?.CreatorId ??
                                   scopeParam?.CreatorId ??
                                   giftDetail.CreatorId;
            giftDetail.CreatorName = sourceDetail?.CreatorName ?? giftDetail.CreatorName;

            return giftDetail;
        }

        /// <summary>
        /// Returns the unit price a member pays, or retailPrice when no member object is given,
        /// member pricing is off, the retail price is not positive, or the row is sold in
        /// IsChaiLing units.
        /// </summary>
        private static decimal CalcMemberBasePrice(
            SaleListDto detail,
            MemberDto member,
            bool memberPriceEnabled,
            decimal retailPrice)
        {
            if (member == null ||
                !memberPriceEnabled ||
                retailPrice <= 0)
            {
                return retailPrice;
            }

            if (detail.IsChaiLing)
            {
                return retailPrice;
            }

            // A positive row MemberPrice wins; otherwise a member DiscountRate between 0 and 100
            // is applied to the retail price and rounded to two places. Example: retail 12.50 and
            // rate 88 give 11.00.
            decimal memberPrice = detail.MemberPrice > 0
                ? detail.MemberPrice.Value
                : retailPrice;
            if (member.DiscountRate > 0 &&
                member.DiscountRate < 100 &&
                memberPrice == retailPrice)
            {
                memberPrice = Math.Round(
                    retailPrice * (member.DiscountRate / 100m),
                    2);
            }

            // A member price that is not positive or not below retail is ignored, so the member
            // never pays more than retail.
            if (memberPrice <= 0 || memberPrice >= retailPrice)
            {
                return retailPrice;
            }

            return memberPrice;
        }

        /// <summary>
        /// Collects up to three possible special prices: the member fixed price (members only), the
        /// fixed price, and a price from the percentage rate rounded to four places; returns null
        /// when none exists.
        /// </summary>
        private static decimal? CalcSpecialPrice(
            PromotionGoodsSpecialPriceDetailDto promo,
            decimal basePrice,
            bool hasMember)
        {
            List<decimal> calculated = new List<decimal>();

            if (hasMember && promo.MemberPromotionPrice > 0)
            {
                calculated.Add(promo.MemberPromotionPrice);
            }
            if (promo.PromotionPrice > 0)
            {
                calculated.Add(promo.PromotionPrice);
            }

            decimal discount = hasMember && promo.MemberPromotionRate > 0
                ? promo.MemberPromotionRate
                : promo.PromotionRate;
            if (discount > 0 && discount < 100)
            {
                calculated.Add(Math.Round(basePrice * discount / 100, 4));
            }

            if (calculated.Count == 0)
            {
                return null;
            }

            // Only an explicit false for IsUseMinPromotionPrice selects the first collected price;
            // a null PromotionInfo or true takes the lowest. Example: base 10.00, price 7.00, rate
            // 80: list [7.00, 8.00], and both modes give 7.00.
            return promo.PromotionInfo?.IsUseMinPromotionPrice == false
                ? calculated.First()
                : calculated.Min();
        }

        private static int CalcTriggerTimes(
            PromotionBase promotionBase,
            decimal consumptionStart,
            int quantity,
            decimal lineAmt)
        {
            if (consumptionStart <= 0)
            {
                return 0;
            }

            return promotionBase == PromotionBase.ByCount
                ? (int)Math.Floor(quantity / consumptionStart)
                : (int)Math.Floor(lineAmt / consumptionStart);
        }

        /// <summary>
        /// Differs from CalcTriggerTimes only for a non-positive threshold: a gift rule without a
        /// threshold fires once for any positive quantity.
        /// </summary>
        private static int CalcGiftTriggerTimes(
            PromotionBase promotionBase,
            decimal consumptionStart,
            int quantity,
            decimal lineAmt)
        {
            if (consumptionStart <= 0)
            {
                return quantity > 0 ? 1 : 0;
            }

            return promotionBase == PromotionBase.ByCount
                ? (int)Math.Floor(quantity / consumptionStart)
                : (int)Math.Floor(lineAmt / consumptionStart);
        }

        /// <summary>
        /// 满赠选赠品前按赠品编码批量读库存：按批次累加 BatchStockQuantity。
        /// </summary>
        private void EnsureGiftStockMap(
            Dictionary<string, int> giftStockMap,
            List<string> giftCodes,
            BaseParam scopeParam)
        {
            // Missing scopeParam or codes skip the load, so those gifts then read as 0 stock and
            // are not offered.
            if (giftCodes == null || giftCodes.Count == 0 || scopeParam == null)
            {
                return;
            }

            // Only codes not yet in the map are queried, so each code is looked up at most once
            // per ApplyPromotionsAsync call.
            List<string> needQueryCodes = giftCodes
                .Where(c => !string.IsNullOrWhiteSpace(c) &&
                            !giftStockMap.ContainsKey(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (needQueryCodes.Count == 0)
            {
                return;
            }

            List<GiftBatchInfoDto> batches = TradeSaleBll.GetGiftBatchInfos(
                needQueryCodes,
                scopeParam);
            foreach (string code in needQueryCodes)
            {
                // Every queried code gets an entry, 0 when no batch matches, which keeps it from
                // being queried again; negative batch stock counts as 0.
                giftStockMap[code] = batches
                    .Where(b => string.Equals(
                        b.GoodCode,
                        code,
                        StringComparison.OrdinalIgnoreCase))
                    .Sum(b => Math.Max(0, b.BatchStockQuantity));
            }
        }

        /// <summary>
        /// Unknown or blank codes read as 0, which makes any gift that needs them ineligible.
        /// </summary>
        private static int GetGiftStock(
            Dictionary<string, int> giftStockMap,
            string giftGoodCode)
        {
            if (giftStockMap == null || string.IsNullOrWhiteSpace(giftGoodCode))
            {
                return 0;
            }

            return giftStockMap.TryGetValue(giftGoodCode, out int stock)
                ? stock
                : 0;
        }

        /// <summary>
        /// Codes not in the map stay absent, and stock never drops below 0.
        /// </summary>
        private static void DeductGiftStock(
            Dictionary<string, int> giftStockMap,
            string giftGoodCode,
            int deduct)
        {
            if (giftStockMap == null ||
                string.IsNullOrWhiteSpace(giftGoodCode) ||
                deduct <= 0)
            {
                return;
            }

            if (giftStockMap.TryGetValue(giftGoodCode, out int stock))
            {
                giftStockMap[giftGoodCode] = Math.Max(0, stock - deduct);
            }
        }

        /// <summary>
        /// Carries one promotion option for a row; ApplyPromotionsAsync ranks price options by
        /// BenefitAmt then Priority, while gift options carry their GiftCombo.
        /// </summary>
        private class PromotionCandidate
        {
            public string PromotionId { get; set; } = string.Empty;
            public decimal PerUnitDiscount { get; set; }
            /// <summary>
            /// Unit price after the promotion, already averaged for quantity-limited special
            /// prices.
            /// </summary>
            public decimal TargetUnitPrice { get; set; }
            /// <summary>
            /// Total saving for the whole row, used as the primary ranking key.
            /// </summary>
            public decimal BenefitAmt { get; set; }
            /// <summary>
            /// Tie-breaker only; the builders use 30 for special price, 20 for reduction and 10 for
            /// gift.
            /// </summary>
            public int Priority { get; set; }
            public string TagText { get; set; } = string.Empty;
            public string TagType { get; set; } = string.Empty;
            /// <summary>
            /// Set only by BuildGoodsGiftCandidate; null for price candidates.
            /// </summary>
            public PromotionGiftComboDto GiftCombo { get; set; }
        }
    }
}
