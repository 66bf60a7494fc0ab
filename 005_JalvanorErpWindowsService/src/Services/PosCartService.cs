/*
 * Builds and prices the point-of-sale cart. It identifies scanned codes, picks sellable batches
 * and reads the sale-policy settings, which each fall back to a fixed default if reading fails. It
 * then turns goods and batches into SaleListDto lines and sums up the cart. Trace-code lookups try
 * the mon-code map first and fall back to DI-code mappings. Pricing runs from BuildSaleDetail
 * through CalcMemberPrice and ValidateFavorablePrice. The methods that change existing lines write
 * Price and UITempPrice and then call session.RecalcDetail, so the session's totals follow each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreeSql;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Services
{
    public class PosCartService
    {
        /// <summary>
        /// Every data access in this class passes CurrentUser.TenantId, so lookups stay inside the
        /// current tenant.
        /// </summary>
        private readonly GoodsBaseinfoDal GoodsDal;
        private readonly TradeSaleDal SaleDal;
        private readonly GoodsTraceCodeMappingDal TraceCodeDal;
        private readonly TradeMoncodeDal MoncodeDal;
        private readonly PosDrugInteractionService InteractionService;
        private readonly ICurrentUser CurrentUser;
        private readonly ISystemContext SystemContext;

        public PosCartService(
            GoodsBaseinfoDal goodsDal,
            TradeSaleDal saleDal,
            GoodsTraceCodeMappingDal traceCodeDal,
            TradeMoncodeDal moncodeDal,
            PosDrugInteractionService interactionService,
            ICurrentUser currentUser,
            ISystemContext systemContext)
        {
            GoodsDal = goodsDal;
            SaleDal = saleDal;
            TraceCodeDal = traceCodeDal;
            MoncodeDal = moncodeDal;
            InteractionService = interactionService;
            CurrentUser = currentUser;
            SystemContext = systemContext;
        }

        /// <summary>
        /// Returns true only for 16 or more ASCII digits '0' to '9'. Full-width digits and other
        /// Unicode digits fail the range test.
        /// </summary>
        public static bool IsLikelyTraceCode(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;
            // A code of 16 digits or more counts as a trace code. IsLikelyDICode takes 4 to 15
            // digits, so no input satisfies both methods.
            if (input.Length < 16) return false;
            foreach (char c in input)
                if (c < '0' || c > '9') return false;
            return true;
        }

        public static bool IsLikelyDICode(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;
            if (input.Length < 4 || input.Length >= 16) return false;
            foreach (char c in input)
                if (c < '0' || c > '9') return false;
            return true;
        }

        /// <summary>
        /// Returns the good code mapped to a DI code, or null for blank input. The synchronous DAL
        /// call runs on the thread pool through Task.Run.
        /// </summary>
        public async Task<string?> TryMatchDICodeAsync(string diCode)
        {
            if (string.IsNullOrWhiteSpace(diCode)) return null;
            // The tenant id is read here, before Task.Run, so the lambda gets a local value
            // instead of reading CurrentUser on a worker thread.
            var tenantId = CurrentUser.TenantId;
            return await Task.Run(() => TraceCodeDal.FindGoodCodeByDICode(tenantId, diCode));
        }

        /// <summary>
        /// Resolves a full trace code in two stages. A map entry with a good code, whose goods row
        /// exists, yields a result whose warning comes from the code's audited history. Otherwise a
        /// TraceCodeDal match plus a DI-code mapping yields a result with a fixed warning. Returns
        /// null when neither stage finds goods.
        /// </summary>
        public async Task<TraceCodeMatchResult?> TryMatchTraceCodeAsync(string traceCode)
        {
            var tenantId = CurrentUser.TenantId;
            var mapEntry = await Task.Run(() => MoncodeDal.GetMapByMonCode(tenantId, traceCode));
            if (mapEntry != null && !string.IsNullOrEmpty(mapEntry.GoodCode))
            {
                var goods = await Task.Run(() => OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.GoodCode == mapEntry.GoodCode)
                    .ToOne());
                if (goods != null)
                {
                    var stats = await Task.Run(() => MoncodeDal.GetMoncodeStatsByCode(tenantId, traceCode));
                    return new TraceCodeMatchResult
                    {
                        Goods = goods,
                        TraceCode = traceCode,
                        BatchNo = mapEntry.BatchNo ?? string.Empty,
                        DICode = traceCode.Length >= 7 ? traceCode.Substring(0, 7) : traceCode,
                        PackageLevel = 1,
                        PackageQty = 1,
                        LastOperationType = mapEntry.LastOperationType,
                        WarningMessage = BuildTraceCodeWarning(stats, mapEntry.IsChaiLing),
                    };
                }
            }

            // Fallback stage. The match must carry a non-empty GoodName; otherwise the code counts
            // as unknown and null is returned.
            var matchResult = await Task.Run(() => TraceCodeDal.MatchTraceCode(tenantId, traceCode));
            if (matchResult == null || string.IsNullOrEmpty(matchResult.GoodName)) return null;

            var goods2 = await Task.Run(() =>
            {
                var diCode = traceCode.Length >= 7 ? traceCode.Substring(0, 7) : traceCode;
                var mappings = TraceCodeDal.GetMappingsByDICode(diCode, tenantId);
                if (mappings == null || mappings.Count == 0) return null;
                // Only the first mapping for the 7-character prefix is used, and its GoodsId must
                // parse as a Guid. An empty or unparsable id ends the lookup with null.
                var goodsId = mappings[0].GoodsId;
                if (string.IsNullOrEmpty(goodsId)) return null;
                if (Guid.TryParse(goodsId, out var guid))
                    return GoodsDal.GetGoodsBaseinfoById(guid);
                return null;
            });
            if (goods2 == null) return null;

            // Unlike the first stage, DICode and package data come from the TraceCodeDal match,
            // and BatchNo and LastOperationType stay empty.
            return new TraceCodeMatchResult
            {
                Goods = goods2,
                TraceCode = traceCode,
                BatchNo = string.Empty,
                DICode = matchResult.DICode,
                PackageLevel = matchResult.PackageLevel,
                PackageQty = matchResult.PackageQty,
                LastOperationType = null,
                WarningMessage = "该码无系统入库记录，按补码销售处理。",
            };
        }

        /// <summary>
        /// Turns per-order-type counts for a trace code into a warning, or null. The checks run in
        /// priority order, so a destroyed code is reported as destroyed even when it was also
        /// split. Example: in 1, sale 1 skips every specific case and returns the generic summary.
        /// </summary>
        private static string? BuildTraceCodeWarning(Dictionary<Jalvanor.Erp.Models.Common.Enums.OrderType, int>? stats, bool isChaiLingFlag)
        {
            // A null or empty dictionary yields a fixed message instead of null, so a code with no
            // counts still shows a warning.
            if (stats == null || stats.Count == 0)
                return "该码已在 map 表登记但暂无审核过的流水。";
            // A missing order type counts as 0 through TryGetValue.
            var inCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.采购入库, out var v1) ? v1 : 0;
            var saleCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.销售出库, out var v2) ? v2 : 0;
            var backCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.销售退回, out var v3) ? v3 : 0;
            var backPurchaseCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.采购退出, out var v4) ? v4 : 0;
            var chlCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.拆零, out var v5) ? v5 : 0;
            var destroyCount = stats.TryGetValue(Jalvanor.Erp.Models.Common.Enums.OrderType.销毁, out var v6) ? v6 : 0;
            // The only case with no warning is exactly one count of the type read into inCount,
            // with every other count at zero.
            if (inCount == 1 && saleCount == 0 && backCount == 0 && backPurchaseCount == 0 && chlCount == 0 && destroyCount == 0)
                return null;
            if (destroyCount > 0)
                return $"该码已销毁 {destroyCount} 次，不应再次销售。";
            // Example: 2 counts of the type read into backPurchaseCount against 1 inCount triggers
            // this message. Equal counts fall through to the later checks.
            if (backPurchaseCount > inCount)
                return $"该码已退给供应商（采购退出 {backPurchaseCount} 次 vs 入库 {inCount} 次），不应再销售。";
            // The split message is chosen when the split count is positive or the map entry's
            // IsChaiLing flag is set, even if the count is zero.
            if (chlCount > 0 || isChaiLingFlag)
                return $"该码已被拆零（CHL {chlCount} 次），是否继续按整码销售？";
            return $"该码在系统内：入库 {inCount} 次、销售 {saleCount} 次、退回 {backCount} 次，是否继续销售？";
        }

        /// <summary>
        /// Finds the first sellable whole-unit batch for a keyword and loads the full batch entity
        /// by its id. It returns null for blank input, no match or an empty batch id.
        /// </summary>
        public async Task<GoodsBatchEntity?> GetFirstBatchAsync(string goodCode)
        {
            if (string.IsNullOrWhiteSpace(goodCode)) return null;
            // PageSize 1 with TryExactBarcodeFirst makes this a single best-match lookup rather
            // than a listing.
            var result = await SaleDal.QuerySellableBatchesAsync(new PosSellableBatchQuery
            {
                Keyword = goodCode,
                IsChaiLing = false,
                PageIndex = 1,
                PageSize = 1,
                TryExactBarcodeFirst = true,
            });
            var match = result.Items.FirstOrDefault();
            return match == null ? null : GetBatchById(match.BatchId);
        }

        /// <summary>
        /// Guid.Empty returns null without a query. ToOne yields null when no row matches the
        /// tenant and id.
        /// </summary>
        public GoodsBatchEntity? GetBatchById(Guid batchId)
        {
            if (batchId == Guid.Empty) return null;
            var tenantId = CurrentUser.TenantId;
            return OrmDb.Instance.Fsql.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.Id == batchId)
                .ToOne();
        }

        /// <summary>
        /// A missing batch, or one whose UsefulDate is the DateTime default, returns a result with
        /// only NeedsAlert false and the other fields at their defaults.
        /// </summary>
        public ExpiryCheckResult CheckExpiry(GoodsBatchEntity? batch)
        {
            if (batch == null || batch.UsefulDate == default)
                return new ExpiryCheckResult { NeedsAlert = false };

            // Only calendar dates are compared. A batch expiring tomorrow gives 1; one expiring
            // today gives 0 and so counts as expired.
            var daysLeft = (batch.UsefulDate.Date - DateTime.Now.Date).Days;
            var isExpired = daysLeft <= 0;
            var globalAlertEnabled = IsNearExpiryAlertEnabled();
            // Expired batches also meet the threshold test, so with alerts on they are flagged as
            // well. Example: threshold 90, daysLeft 30 gives an alert; daysLeft 120 gives none.
            var needsAlert = globalAlertEnabled && daysLeft <= GetNearExpiryThresholdDays();
            return new ExpiryCheckResult
            {
                NeedsAlert = needsAlert,
                DaysLeft = daysLeft,
                IsExpired = isExpired,
                ShouldBlockSale = isExpired && IsExpiredDrugLocked(),
                BatchNo = batch.BatchNo ?? "---",
                UsefulDate = batch.UsefulDate,
            };
        }

        /// <summary>
        /// This and the following setting readers each return one Settings value. They fall back to
        /// a fixed default when SystemContext, Settings or the value is null, or when reading
        /// throws.
        /// </summary>
        public bool IsNearExpiryAlertEnabled()
        {
            try { return SystemContext?.Settings?.CloseUsefulDate ?? true; }
            catch { return true; }
        }

        /// <summary>
        /// A setting of zero or less falls back to 90 days, just as a missing or failing setting
        /// does.
        /// </summary>
        public int GetNearExpiryThresholdDays()
        {
            try
            {
                var v = SystemContext?.Settings?.DrgCloseUsefulTime ?? 0;
                return v > 0 ? v : 90;
            }
            catch { return 90; }
        }

        /// <summary>
        /// Returns the IsSaleExpiredDrug setting, defaulting to true.
        /// </summary>
        public bool IsExpiredDrugLocked()
        {
            try { return SystemContext?.Settings?.IsSaleExpiredDrug ?? true; }
            catch { return true; }
        }

        public bool IsNegativeStockSaleAllowed()
        {
            try { return SystemContext?.Settings?.SaleCanNgtvStk ?? false; }
            catch { return false; }
        }

        /// <summary>
        /// Returns the CanSaleRcpDrg setting, defaulting to false.
        /// </summary>
        public bool IsRxSaleBlocked()
        {
            try { return SystemContext?.Settings?.CanSaleRcpDrg ?? false; }
            catch { return false; }
        }

        public bool IsSalePromptEnabled()
        {
            try { return SystemContext?.Settings?.IsEnablePrompt ?? false; }
            catch { return false; }
        }

        public bool IsDrugInteractionCheckEnabled()
        {
            try { return SystemContext?.Settings?.IsCompatibilityGood ?? true; }
            catch { return true; }
        }

        public bool IsMemberPriceEnabled()
        {
            try { return SystemContext?.Settings?.IsMemberPrice ?? true; }
            catch { return true; }
        }

        public bool IsFavorableBuyInEnforced()
        {
            try { return SystemContext?.Settings?.SaleFavorableBuyIn ?? false; }
            catch { return false; }
        }

        /// <summary>
        /// Returns true when the price floor is off or the cost is not positive. Otherwise the
        /// price must be at least the cost; for example, 9.5 against a cost of 10 fails.
        /// </summary>
        public bool ValidateFavorablePrice(decimal newPrice, decimal costPrice)
        {
            if (!IsFavorableBuyInEnforced()) return true;
            if (costPrice <= 0) return true;
            return newPrice >= costPrice;
        }

        /// <summary>
        /// Matched as plain substrings of the goods name.
        /// </summary>
        public static readonly string[] SpecialDrugKeywords = { "麻黄", "伪麻", "含麻", "可待因", "曲马多", "复方甘草" };

        public static bool IsSpecialDrugName(string? goodName)
        {
            if (string.IsNullOrEmpty(goodName)) return false;
            foreach (var kw in SpecialDrugKeywords)
                if (goodName.Contains(kw)) return true;
            return false;
        }

        /// <summary>
        /// The name check runs only when the IsSpecialDrugType setting is on. A null Settings
        /// value, or an exception while reading the flag, returns false.
        /// </summary>
        public bool IsSpecialDrug(GoodsBaseinfoEntity? goods)
        {
            if (goods == null) return false;
            var s = SystemContext.Settings;
            if (s == null) return false;
            try
            {
                if (!s.IsSpecialDrugType) return false;
            }
            catch
            {
                return false;
            }
            return IsSpecialDrugName(goods.GoodName);
        }

        /// <summary>
        /// Passes the new goods and the current cart lines to PosDrugInteractionService unchanged.
        /// </summary>
        public List<DrugInteractionWarning> CheckDrugInteractions(GoodsBaseinfoEntity? goods, List<SaleListDto> cartDetails)
            => InteractionService.Check(goods, cartDetails);

        /// <summary>
        /// Creates a one-unit cart line. Mapster copies matching goods fields first, and the
        /// assignments after it set ids, unit, prices and totals. For split units the line uses the
        /// split price and unit, and member pricing does not apply.
        /// </summary>
        public SaleListDto BuildSaleDetail(GoodsBaseinfoEntity goods, GoodsBatchEntity? batch, bool useSplitUnit, MemberDto? member, string? orderNo, string? prescriptionRemark, string? specialDrugRemark)
        {
            var detail = Mapster.TypeAdapter.Adapt<SaleListDto>(goods);
            detail.Id = Guid.NewGuid();
            detail.TenantId = CurrentUser.TenantId;
            detail.OrderNo = orderNo;
            detail.GoodCode = goods.GoodCode;
            detail.IsChaiLing = useSplitUnit;

            var basePrice = useSplitUnit ? goods.ChaiLingSalePrice : goods.SalePrice;
            // Split-unit cost uses the last split purchase price when positive; otherwise the
            // whole-unit cost divided by ChaiLingRate, floored at 1 to avoid dividing by zero.
            // Example: LastBuyinPrice 30, rate 10 gives 3.
            var costPrice = useSplitUnit
                ? (goods.LastChaiLingBuyinPrice > 0 ? goods.LastChaiLingBuyinPrice : goods.LastBuyinPrice / Math.Max(1, goods.ChaiLingRate))
                : goods.LastBuyinPrice;

            detail.SalePrice = basePrice;
            detail.TradingUnit = useSplitUnit ? goods.ChaiLingUnit : goods.Unit;

            var finalPrice = CalcMemberPrice(basePrice, goods, member, useSplitUnit);
            detail.Price = finalPrice;
            detail.UITempPrice = finalPrice;
            detail.Quantity = 1;
            // For quantity 1, TotalSaleAmt holds the retail price and TotalAmt the charged price,
            // so their difference is the discount.
            detail.TotalSaleAmt = basePrice;
            detail.TotalAmt = finalPrice;
            detail.CostPrice = costPrice;
            detail.TotalCostAmt = costPrice;
            detail.GrossProfit = finalPrice - costPrice;

            if (batch != null)
            {
                detail.BatchNo = batch.BatchNo;
                detail.MftDate = batch.MftDate;
                detail.UsefulDate = batch.UsefulDate;
                // The batch's purchase price replaces the goods cost only for whole units. Split
                // lines keep the per-split cost computed above.
                if (!useSplitUnit)
                {
                    detail.CostPrice = batch.LastBuyinPrice;
                    detail.TotalCostAmt = batch.LastBuyinPrice;
                    detail.GrossProfit = finalPrice - batch.LastBuyinPrice;
                }
                detail.SupplierId = batch.SupplierId;
            }

            // Non-empty remarks are joined with a single space, prescription first. With none,
            // Remark keeps whatever Mapster copied.
            var remarkParts = new List<string>();
            if (!string.IsNullOrEmpty(prescriptionRemark)) remarkParts.Add(prescriptionRemark);
            if (!string.IsNullOrEmpty(specialDrugRemark)) remarkParts.Add(specialDrugRemark);
            if (remarkParts.Count > 0)
                detail.Remark = string.Join(" ", remarkParts);

            return detail;
        }

        /// <summary>
        /// Returns basePrice unchanged with no member, for split units or when member pricing is
        /// off. Otherwise it uses MemberPrice if positive, else SalePrice, discounted by
        /// DiscountRate, then raised to the cost floor.
        /// </summary>
        public decimal CalcMemberPrice(decimal basePrice, GoodsBaseinfoEntity goods, MemberDto? member, bool isChaiLing)
        {
            if (member == null) return basePrice;
            if (isChaiLing) return basePrice;
            if (!IsMemberPriceEnabled()) return basePrice;

            var mp = goods.MemberPrice > 0 ? goods.MemberPrice : goods.SalePrice;
            // The discount applies only when the chosen price equals basePrice, so a distinct
            // member price is not discounted again. Example: base 20, no member price, rate 85
            // gives 17.00.
            if (member.DiscountRate > 0 && member.DiscountRate < 100 && mp == basePrice)
                mp = Math.Round(basePrice * (member.DiscountRate / 100m), 2);

            // Failing the floor puts the price at LastBuyinPrice. Example: 17.00 against a cost of
            // 18 with the floor enforced gives 18.
            if (!ValidateFavorablePrice(mp, goods.LastBuyinPrice))
                mp = goods.LastBuyinPrice;

            return mp;
        }

        /// <summary>
        /// Applies member pricing to every session line but only ever lowers a price. The return
        /// value counts the lines whose lower candidate was raised to the cost floor, not the lines
        /// changed.
        /// </summary>
        public int ApplyMemberPriceToAllDetails(PosSaleSessionService session)
        {
            if (session.Member == null) return 0;
            var adjustedCount = 0;
            foreach (var detail in session.Details)
            {
                // Works from the line's own fields rather than the goods record, so it does not
                // check the split flag or the member-price setting as CalcMemberPrice does.
                var priceToUse = detail.MemberPrice > 0 ? detail.MemberPrice.Value : detail.SalePrice;
                if (session.Member.DiscountRate > 0 && session.Member.DiscountRate < 100 && priceToUse == detail.SalePrice)
                    priceToUse = Math.Round(detail.SalePrice * (session.Member.DiscountRate / 100m), 2);

                // A zero or negative candidate leaves the line untouched.
                if (priceToUse <= 0) continue;

                if (!ValidateFavorablePrice(priceToUse, detail.CostPrice))
                {
                    if (priceToUse < detail.Price) adjustedCount++;
                    priceToUse = detail.CostPrice;
                }

                // A candidate at or above the current price is skipped, so lines already priced
                // lower, such as manual discounts, are kept.
                if (priceToUse >= detail.Price) continue;

                detail.Price = priceToUse;
                detail.UITempPrice = priceToUse;
                session.RecalcDetail(detail);
            }
            return adjustedCount;
        }

        /// <summary>
        /// Raises each line whose Price is below its SalePrice back to SalePrice. Lines without a
        /// positive SalePrice are skipped.
        /// </summary>
        public void RevertToRetailPriceAllDetails(PosSaleSessionService session)
        {
            foreach (var detail in session.Details)
            {
                if (detail.SalePrice <= 0 || detail.SalePrice >= detail.Price) continue;
                detail.Price = detail.SalePrice;
                detail.UITempPrice = detail.SalePrice;
                session.RecalcDetail(detail);
            }
        }

        /// <summary>
        /// Builds the space-joined status text shown after adding a line.
        /// </summary>
        public string BuildAddFeedback(GoodsBaseinfoEntity goods, SaleListDto addedDetail, bool useSplitUnit, bool hasPrescription, bool hasSpecialDrug, GoodsBatchEntity? batch)
        {
            var parts = new List<string>();
            var splitHint = useSplitUnit ? $"(拆零/{addedDetail.TradingUnit})" : "";
            parts.Add($"+ {goods.GoodName}{splitHint} x1");
            if (hasPrescription) parts.Add("[处方已登记]");
            if (hasSpecialDrug) parts.Add("[特殊药品已登记]");

            if (batch != null && batch.UsefulDate != default)
            {
                var daysLeft = (batch.UsefulDate.Date - DateTime.Now.Date).Days;
                // This window is a fixed 90 days and does not read GetNearExpiryThresholdDays.
                // Expired batches, with daysLeft 0 or less, get no tag.
                if (daysLeft <= 90 && daysLeft > 0)
                    parts.Add($"[近效期{daysLeft}天]");
            }

            var promoTag = addedDetail.PromotionTagText;
            if (!string.IsNullOrWhiteSpace(promoTag))
                parts.Add($"[{promoTag}]");

            return string.Join(" ", parts);
        }

        /// <summary>
        /// Adds one whole-unit line per code that resolves to a sellable batch and an existing
        /// goods record. The try/catch makes any failing code count as skipped and lets the loop
        /// continue; the result is the number of lines added.
        /// </summary>
        public async Task<int> ReorderFromGoodCodesAsync(IEnumerable<string> goodCodes, PosSaleSessionService session)
        {
            var addedCount = 0;
            foreach (var goodCode in goodCodes)
            {
                try
                {
                    var dto = await SaleDal.QuerySellableBatchesAsync(new PosSellableBatchQuery
                    {
                        Keyword = goodCode,
                        IsChaiLing = false,
                        PageIndex = 1,
                        PageSize = 1,
                        TryExactBarcodeFirst = true,
                    });
                    var batchDto = dto.Items.FirstOrDefault();
                    if (batchDto == null) continue;
                    var goods = GoodsDal.GetByGoodCode(batchDto.GoodCode);
                    if (goods == null) continue;
                    var batch = GetBatchById(batchDto.BatchId);
                    // The session's current member and order number apply, so prices reflect the
                    // present sale rather than the earlier one.
                    var detail = BuildSaleDetail(goods, batch, false, session.Member, session.Main?.OrderNo, null, null);
                    detail.Quantity = 1;
                    detail.TotalAmt = detail.Price * detail.Quantity;
                    detail.TotalSaleAmt = detail.SalePrice * detail.Quantity;
                    detail.TotalCostAmt = detail.CostPrice * detail.Quantity;
                    detail.GrossProfit = detail.TotalAmt - detail.TotalCostAmt;
                    session.AddDetail(detail);
                    addedCount++;
                }
                catch { }
            }
            return addedCount;
        }

        /// <summary>
        /// Rebuilds lines from earlier order details, keeping each positive quantity or using 1.
        /// Failures are skipped as in ReorderFromGoodCodesAsync.
        /// </summary>
        public async Task<int> ReorderFromDetailsAsync(IEnumerable<SaleListDto> orderDetails, PosSaleSessionService session)
        {
            var addedCount = 0;
            foreach (var d in orderDetails)
            {
                try
                {
                    var batch = await GetFirstBatchAsync(d.GoodCode);
                    // The goods entity is built by Mapster from the old detail's fields, not read
                    // fresh, so prices and cost come from matching fields on that detail. Only the
                    // batch is looked up anew.
                    var goods = Mapster.TypeAdapter.Adapt<GoodsBaseinfoEntity>(d);
                    if (string.IsNullOrEmpty(goods.GoodCode)) continue;
                    var detail = BuildSaleDetail(goods, batch, false, session.Member, session.Main?.OrderNo, null, null);
                    detail.Quantity = d.Quantity > 0 ? d.Quantity : 1;
                    // Totals are recomputed for the final quantity, because BuildSaleDetail sets
                    // them for one unit. Example: price 12, cost 8, quantity 3 gives TotalAmt 36
                    // and GrossProfit 12.
                    detail.TotalAmt = detail.Price * detail.Quantity;
                    detail.TotalSaleAmt = detail.SalePrice * detail.Quantity;
                    detail.TotalCostAmt = detail.CostPrice * detail.Quantity;
                    detail.GrossProfit = detail.TotalAmt - detail.TotalCostAmt;
                    session.AddDetail(detail);
                    addedCount++;
                }
                catch { }
            }
            return addedCount;
        }

        /// <summary>
        /// Switches a line between whole and split units, recalculates cost and price, and has the
        /// session recompute the line.
        /// </summary>
        public void ToggleSplitUnit(SaleListDto item, MemberDto? member, PosSaleSessionService session)
        {
            var useSplit = !item.IsChaiLing;
            // Returning to whole units reads the current SalePrice from the goods record by code.
            // If the record is missing, it falls back to the line's SalePrice, which still holds
            // the split price at this point.
            var newBasePrice = useSplit ? item.ChaiLingSalePrice : (GoodsDal.GetByGoodCode(item.GoodCode)?.SalePrice ?? item.SalePrice);
            // Nullable cost fields default to 0 and a null rate to 1. Example: LastBuyinPrice 24,
            // no split cost, rate 12 gives a split cost of 2.
            var newCost = useSplit ? (item.LastChaiLingBuyinPrice > 0 ? item.LastChaiLingBuyinPrice.Value : (item.LastBuyinPrice ?? 0) / Math.Max(1, item.ChaiLingRate ?? 1)) : (item.LastBuyinPrice ?? 0);

            item.IsChaiLing = useSplit;
            item.SalePrice = newBasePrice;
            item.TradingUnit = useSplit ? item.ChaiLingUnit : item.Unit;
            item.CostPrice = newCost;

            // CalcMemberPrice needs a goods entity, so one is mapped from the line after its
            // fields have been updated.
            var goods = Mapster.TypeAdapter.Adapt<GoodsBaseinfoEntity>(item);
            var mPrice = CalcMemberPrice(newBasePrice, goods, member, useSplit);
            item.Price = mPrice;
            item.UITempPrice = mPrice;
            session.RecalcDetail(item);
        }

        /// <summary>
        /// Counts cart lines by category, unit, trace marker and expiry, and sums member savings. A
        /// null or empty list returns an all-zero insight.
        /// </summary>
        public CartInsight AnalyzeCart(List<SaleListDto>? details, MemberDto? member)
        {
            var insight = new CartInsight();
            if (details == null || details.Count == 0) return insight;

            foreach (var d in details)
            {
                if (Pages.Pos.Components.PosCategoryBadge.IsRxDrug(d.GoodType, d.DrugType))
                    insight.RxDrugCount++;

                if (Pages.Pos.Components.PosCategoryBadge.IsDrug(d.GoodType))
                {
                    // OTC is counted for drug goods whose DrugType is 0 or 2.
                    if (d.DrugType == 0 || d.DrugType == 2)
                        insight.OtcDrugCount++;
                }

                if (d.IsChaiLing)
                    insight.SplitUnitCount++;

                // A line counts as traced only when its Remark contains the trace-code marker
                // text.
                if (!string.IsNullOrEmpty(d.Remark) && d.Remark.Contains("[追溯码]"))
                    insight.TraceCodeCount++;

                if (d.GoodType == Jalvanor.Erp.Models.Common.Enums.GoodsType.消毒用品
                    || d.GoodType == Jalvanor.Erp.Models.Common.Enums.GoodsType.卫生材料
                    || d.GoodType == Jalvanor.Erp.Models.Common.Enums.GoodsType.特殊用药
                    || d.GoodType == Jalvanor.Erp.Models.Common.Enums.GoodsType.保健品)
                    insight.TraceRequiredCount++;

                if (d.UsefulDate != default)
                {
                    var daysLeft = (d.UsefulDate.Date - DateTime.Now.Date).Days;
                    // This uses the same fixed 90-day window as BuildAddFeedback, excluding
                    // expired lines.
                    if (daysLeft <= 90 && daysLeft > 0)
                        insight.NearExpiryCount++;
                }

                // Example: SalePrice 10, Price 8.5, quantity 2 adds 3.0. Lines priced above retail
                // do not reduce the total.
                if (member != null && d.SalePrice > d.Price)
                    insight.MemberSavings += (d.SalePrice - d.Price) * d.Quantity;
            }

            insight.TotalItems = details.Count;
            insight.TotalQuantity = details.Sum(d => d.Quantity);
            insight.HasMember = member != null;
            return insight;
        }
    }

    /// <summary>
    /// Result of CheckExpiry. DaysLeft is 0 or negative once the batch has expired.
    /// </summary>
    public class ExpiryCheckResult
    {
        public bool NeedsAlert { get; set; }
        public int DaysLeft { get; set; }
        public bool IsExpired { get; set; }
        public bool ShouldBlockSale { get; set; }
        public string BatchNo { get; set; } = "";
        public DateTime UsefulDate { get; set; }
    }

    /// <summary>
    /// Result of TryMatchTraceCodeAsync. A null WarningMessage means the code's counts raised no
    /// warning.
    /// </summary>
    public class TraceCodeMatchResult
    {
        public GoodsBaseinfoEntity? Goods { get; set; }
        public string TraceCode { get; set; } = "";
        public string DICode { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public int PackageLevel { get; set; }
        public int PackageQty { get; set; }
        public Jalvanor.Erp.Models.Common.Enums.OrderType? LastOperationType { get; set; }
        public string? WarningMessage { get; set; }
    }

    /// <summary>
    /// Cart summary filled by AnalyzeCart. The computed properties derive from the counts below.
    /// </summary>
    public class CartInsight
    {
        public int TotalItems { get; set; }
        public decimal TotalQuantity { get; set; }
        public int RxDrugCount { get; set; }
        public int OtcDrugCount { get; set; }
        public int SplitUnitCount { get; set; }
        public int NearExpiryCount { get; set; }
        public int TraceCodeCount { get; set; }
        public int TraceRequiredCount { get; set; }
        public decimal MemberSavings { get; set; }
        public bool HasMember { get; set; }
        /// <summary>
        /// Traced lines as a rounded percentage of trace-required lines. Example: 3 of 4 gives 75;
        /// with no required lines it is 100. TraceCodeCount includes marked lines of any type, so
        /// the rate can exceed 100.
        /// </summary>
        public int TraceComplianceRate
        {
            get
            {
                if (TraceRequiredCount <= 0) return 100;
                return (int)Math.Round((double)TraceCodeCount / TraceRequiredCount * 100.0);
            }
        }

        /// <summary>
        /// Member savings and the OTC count do not raise notices on their own.
        /// </summary>
        public bool HasNotices => RxDrugCount > 0 || SplitUnitCount > 0 || NearExpiryCount > 0 || TraceCodeCount > 0 || TraceRequiredCount > 0;
    }
}
