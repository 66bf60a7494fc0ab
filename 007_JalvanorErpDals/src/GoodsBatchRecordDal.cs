/*
 * Returns one page of goods batch change records for the caller's filters, joined in memory with
 * goods and supplier details. An optional keyword is first resolved to a list of goods codes. That
 * list, together with the start and end times, narrows the record query, which is then paged and
 * sorted. The goods and suppliers referenced by the page are loaded with one query each into
 * dictionaries. Each record is then mapped to a DTO, with defaults filled in where no goods or
 * supplier row matches.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 商品批次记录 数据访问层
    /// </summary>
    public class GoodsBatchRecordDal
    {
        /// <summary>
        /// Reads OrmDb.Instance.Fsql again on every access, so every query below uses whatever
        /// instance that holder exposes at call time.
        /// </summary>
        protected static IFreeSql Orm => OrmDb.Instance.Fsql;

        /// <summary>
        /// Every query here goes through UseTenant(input), so the goods and supplier lookups are
        /// scoped the same way as the records they decorate.
        /// </summary>
        public PageList<GoodsBatchRecordDto> GetGoodsBatchChangeRecordList(GetGoodsBatchRecordParam input)
        {
            // Filled by UsePage through its out parameter. It stays 0 only on the early empty
            // return.
            long total = 0;

            // 若有关键词，根据商品名称/DoCode/商品编码模糊匹配商品编码集合
            List<string> keywordCodes = null;
            // A keyword made only of whitespace counts as no keyword, so no goods filter is
            // applied.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Any goods whose name, DoCode or GoodCode contains the keyword contributes its
                // GoodCode to the filter list.
                keywordCodes = Orm.Select<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .Where(gb => gb.GoodName.Contains(input.Keyword) ||
                                 gb.DoCode.Contains(input.Keyword) || gb.GoodCode.Contains(input.Keyword))
                    .ToList(gb => gb.GoodCode);

                // Null means there is no keyword filter, and an empty list means nothing matched.
                // In the second case the method returns an empty page at once, without querying
                // the records.
                if (keywordCodes.Count == 0)
                {
                    return new PageList<GoodsBatchRecordDto>(new List<GoodsBatchRecordDto>(), input) { TotalCount = 0 };
                }
            }

            // Filters are added only when present, so a request with no keyword and no times pages
            // through every record in scope.
            var q = Orm.Select<GoodsBatchChangeRecordEntity>().UseTenant(input);
            if (keywordCodes != null)
            {
                // The captured list's Contains is translated by FreeSql into a membership test on
                // GoodCode in the generated SQL.
                q = q.Where(record => keywordCodes.Contains(record.GoodCode));
            }
            // Both time bounds are inclusive, and either one may be null to leave that side open.
            if (input.StartTime != null)
            {
                q = q.Where(record => record.OrderTime >= input.StartTime);
            }
            if (input.EndTime != null)
            {
                q = q.Where(record => record.OrderTime <= input.EndTime);
            }

            // UseOrderBy(input) is chained ahead of the fixed sorts. Id descending breaks ties
            // between records with the same OrderTime, which keeps page boundaries stable.
            var entities = q.UsePage(input, out total).UseOrderBy(input)
                .OrderByDescending(record => record.OrderTime)
                .OrderByDescending(record => record.Id)
                .ToList();

            // 批量加载商品与供应商，避免 N+1
            var goodsMap = new Dictionary<string, GoodsBaseinfoEntity>(StringComparer.OrdinalIgnoreCase);
            // Keyed by the Guid's ToString form. Lookups ignore case, so an upper-case SupplierId
            // still matches. A SupplierId written in another Guid layout, such as with braces or
            // without hyphens, finds no key and gets an empty SupplierName.
            var supplierMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // An empty page skips both lookup queries.
            if (entities.Count > 0)
            {
                // Null and empty codes are dropped and duplicates removed, so records with codes
                // A, A, "" and B query goods for A and B only.
                var codes = entities.Where(r => !string.IsNullOrEmpty(r.GoodCode)).Select(r => r.GoodCode).Distinct().ToList();
                if (codes.Count > 0)
                {
                    foreach (var g in Orm.Select<GoodsBaseinfoEntity>()
                        .UseTenant(input)
                        .Where(x => codes.Contains(x.GoodCode))
                        .ToList())
                    {
                        // If two goods rows share a code, or have codes that differ only in case,
                        // the later row overwrites the earlier one.
                        goodsMap[g.GoodCode] = g;
                    }
                }

                // SupplierId is stored as a string. Null or unparseable values are dropped here,
                // so those records end up with an empty SupplierName.
                var supplierIds = entities.Select(r => r.SupplierId)
                    .Where(s => Guid.TryParse(s, out _))
                    .Select(s => Guid.Parse(s))
                    .Distinct().ToList();
                if (supplierIds.Count > 0)
                {
                    foreach (var s in Orm.Select<SupplierEntity>()
                        .UseTenant(input)
                        .Where(x => supplierIds.Contains(x.Id))
                        .ToList(x => new { x.Id, x.SupplierName }))
                    {
                        // A null SupplierName is stored as empty, so the DTO field is never null
                        // when a supplier matches.
                        supplierMap[s.Id.ToString()] = s.SupplierName ?? string.Empty;
                    }
                }
            }

            // Sized to the page so the list does not grow while records are added.
            var result = new List<GoodsBatchRecordDto>(entities.Count);
            foreach (var item in entities)
            {
                // g stays null when the record has no GoodCode or no goods row was loaded for it.
                // Every goods-derived field below then takes its fallback value.
                GoodsBaseinfoEntity g = null;
                if (!string.IsNullOrEmpty(item.GoodCode))
                {
                    goodsMap.TryGetValue(item.GoodCode, out g);
                }
                // A null SupplierId is looked up as an empty string. No Guid string key equals
                // that, so supplierName stays null and becomes empty.
                supplierMap.TryGetValue(item.SupplierId ?? string.Empty, out var supplierName);

                // Record fields are copied as they are, except that a null TradingUnit becomes
                // empty. Goods fields fall back to zero, false, empty, DateTime.MinValue, or the
                // literal defaults shown, such as UsefulTimeLen 36 and CommissionType cast from
                // -1.
                result.Add(new GoodsBatchRecordDto
                {
                    Id = item.Id,
                    GoodCode = item.GoodCode,
                    OrderNo = item.OrderNo,
                    BatchNo = item.BatchNo,
                    IsChaiLing = item.IsChaiLing,
                    TradingUnit = item.TradingUnit ?? string.Empty,
                    Quantity = item.Quantity,
                    Price = item.Price,
                    TotalAmt = item.TotalAmt,
                    CostPrice = item.CostPrice,
                    MftDate = item.MftDate,
                    UsefulDate = item.UsefulDate,
                    MftDateEx = item.MftDateEx,
                    UsefulDateEx = item.UsefulDateEx,
                    SupplierId = item.SupplierId,
                    Index = item.Index,
                    OrderType = item.OrderType,
                    OrderTime = item.OrderTime,
                    OrderListId = item.OrderListId,
                    PreQuantity = item.PreQuantity,
                    AfterQuantity = item.AfterQuantity,
                    PreCostPrice = item.PreCostPrice,
                    AfterCostPrice = item.AfterCostPrice,
                    PreCostTotalAmt = item.PreCostTotalAmt,
                    AfterCostTotalAmt = item.AfterCostTotalAmt,
                    SupplierName = supplierName ?? string.Empty,
                    GoodType = g?.GoodType ?? Models.Common.Enums.GoodsType.西药,
                    DrugType = g?.DrugType ?? 0,
                    GoodName = g?.GoodName ?? string.Empty,
                    ProductName = g?.ProductName ?? string.Empty,
                    GoodBarCode = g?.GoodBarCode ?? string.Empty,
                    Factory = g?.Factory ?? string.Empty,
                    FactoryAddress = g?.FactoryAddress ?? string.Empty,
                    DoCode = g?.DoCode ?? string.Empty,
                    Dosform = g?.Dosform ?? string.Empty,
                    Brand = g?.Brand ?? string.Empty,
                    Spec = g?.Spec ?? string.Empty,
                    MinPrepUnit = g?.MinPrepUnit ?? string.Empty,
                    PackageQty = g?.PackageQty ?? 0,
                    PackageSpec = g?.PackageSpec ?? string.Empty,
                    Aprvno = g?.Aprvno ?? string.Empty,
                    Holder = g?.Holder ?? string.Empty,
                    Unit = g?.Unit ?? string.Empty,
                    ChaiLingUnit = g?.ChaiLingUnit ?? string.Empty,
                    StockQuantity = g?.StockQuantity ?? 0,
                    ChaiLingStockQuantity = g?.ChaiLingStockQuantity ?? 0,
                    SalePrice = g?.SalePrice ?? decimal.Zero,
                    MemberPrice = g?.MemberPrice ?? decimal.Zero,
                    MinSalePrice = g?.MinSalePrice ?? decimal.Zero,
                    LastBuyinPrice = g?.LastBuyinPrice ?? decimal.Zero,
                    LastChaiLingBuyinPrice = g?.LastChaiLingBuyinPrice ?? decimal.Zero,
                    ChaiLingSalePrice = g?.ChaiLingSalePrice ?? decimal.Zero,
                    IsAllowChaiLing = g?.IsAllowChaiLing ?? false,
                    ChaiLingRate = g?.ChaiLingRate ?? 0,
                    LimitQuantity = g?.LimitQuantity ?? 0,
                    AbcClsfication = g?.AbcClsfication ?? string.Empty,
                    WarningStockQuantity = g?.WarningStockQuantity ?? 0,
                    IsFirstApvRegistered = g?.IsFirstApvRegistered ?? false,
                    IsAllowPosEditSalePrice = g?.IsAllowPosEditSalePrice ?? false,
                    IsAllowPosEditDiscount = g?.IsAllowPosEditDiscount ?? false,
                    IsImportedDrug = g?.IsImportedDrug ?? false,
                    UsefulTimeLen = g?.UsefulTimeLen ?? 36,
                    UsefulTimeUnit = g?.UsefulTimeUnit ?? "月",
                    UsefulAndMftTimeAccuracy = g?.UsefulAndMftTimeAccuracy ?? "日",
                    PointRate = g?.PointRate ?? decimal.Zero,
                    IsUseCommission = g?.IsUseCommission ?? false,
                    CommissionType = g?.CommissionType ?? (Models.Common.Enums.CommissionType)(-1),
                    CommissionFixedAmount = g?.CommissionFixedAmount ?? decimal.Zero,
                    CommissionSalesPriceRate = g?.CommissionSalesPriceRate ?? decimal.Zero,
                    CommissionProfitRate = g?.CommissionProfitRate ?? decimal.Zero,
                    BusinessScope = g?.BusinessScope ?? string.Empty,
                    StorageCondition = g?.StorageCondition ?? string.Empty,
                    ManufacturerLicenseNo = g?.ManufacturerLicenseNo ?? string.Empty,
                    MaintenanceMethod = g?.MaintenanceMethod ?? string.Empty,
                    AprvnoExpiryDate = g?.AprvnoExpiryDate ?? DateTime.MinValue,
                    GbCode = g?.GbCode ?? string.Empty,
                    StdCode = g?.StdCode ?? string.Empty,
                    DICode = g?.DICode ?? string.Empty,
                    QualityReportNo = g?.QualityReportNo ?? string.Empty,
                    MaxStockQuantity = g?.MaxStockQuantity ?? 0,
                    MinStockQuantity = g?.MinStockQuantity ?? 0,
                    MedicalInsuranceCode = g?.MedicalInsuranceCode ?? string.Empty,
                    MedicalInsuranceName = g?.MedicalInsuranceName ?? string.Empty,
                    MedicalInsuranceFactory = g?.MedicalInsuranceFactory ?? string.Empty,
                    MedicalInsurancePrescriptionCategory = g?.MedicalInsurancePrescriptionCategory ?? string.Empty,
                    MedicalInsuranceDrugCategory = g?.MedicalInsuranceDrugCategory ?? string.Empty,
                    IsMedicalInsuranceMapped = g?.IsMedicalInsuranceMapped ?? false,
                    ProjectCode = g?.ProjectCode ?? string.Empty,
                    IsFourCategoryDrug = g?.IsFourCategoryDrug ?? false,
                    IsRestrictedDrug = g?.IsRestrictedDrug ?? false,
                    EachDos = g?.EachDos ?? string.Empty,
                    EfccAtd = g?.EfccAtd ?? string.Empty,
                    ContraindicatedDrugs = g?.ContraindicatedDrugs ?? string.Empty,
                    Precautions = g?.Precautions ?? string.Empty,
                    IsStandardInfo = g?.IsStandardInfo ?? false,
                    SpecialGoodsType = g?.SpecialGoodsType ?? string.Empty,
                    GoodsState = g?.State ?? Models.Common.Enums.GoodsStatus.活跃
                });
            }

            // TotalCount comes from UsePage's count over the filtered query, not from
            // result.Count, so it spans all pages.
            return new PageList<GoodsBatchRecordDto>(result, input)
            {
                TotalCount = total
            };
        }
    }
}
