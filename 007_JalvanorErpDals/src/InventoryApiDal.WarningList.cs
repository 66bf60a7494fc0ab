/*
 * Produces one page of inventory warnings for the current tenant, picking one of six queries by
 * the warningType string. Four read stock batches left-joined to goods base info on goods code and
 * tenant: expired and near-expire batches that still hold stock, and active batches that are out
 * of stock or low on stock. The other two read goods base info alone and compare its stock with a
 * configured maximum or minimum. Every branch applies optional substring filters, counts matches
 * before paging, and projects rows into anonymous objects with nulls replaced by empty strings or
 * zero.
 */
namespace Jalvanor.Erp.Dals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FreeSql;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Entites;

    /// <summary>
    /// 库存预警数据访问层
    /// </summary>
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// 获取预警列表
        /// </summary>
        public (int total, List<object> items) GetWarningList(string warningType, string goodName,
            string factory, string batchNo, string aprvno, int monthDiff, int pageIndex, int pageSize)
        {
            // FreeSql's Count(out ...) writes a long, so the total is kept as a long here and
            // narrowed to int only on return. Count runs on the filtered query before Page, so it
            // counts every match, not just the current page.
            long total = 0;
            List<object> items = new List<object>();
            // Read once so every branch filters on the same tenant. The batch branches also put
            // TenantId into the join condition, so a base info row from another tenant with the
            // same goods code never attaches to a batch.
            var tenantId = CurrentUser.TenantId;

            // Dispatch uses exact, case-sensitive string equality. Anything matching none of the
            // five named values falls through to the stock-min branch, including null or a
            // differently cased name. In the batch branches g can be null because of the left
            // join, which is why each projection guards it. The goodName and factory filters test
            // g's columns, so supplying either one drops batches that have no base info row.
            // Expired rows get a negative DaysToExpire: a batch whose useful date was three days
            // ago yields -3.
            if (warningType == "expired")
            {
                // 已过期: UsefulDate < Today
                items = Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                    .LeftJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                    .Where((b, g) => b.TenantId == tenantId && b.StockQuantity > 0 && b.UsefulDate < DateTime.Today)
                    .WhereIf(!string.IsNullOrEmpty(goodName), (b, g) => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), (b, g) => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(batchNo), (b, g) => b.BatchNo.Contains(batchNo))
                    .OrderBy((b, g) => b.UsefulDate)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList<object>((b, g) => new
                    {
                        GoodCode = b.GoodCode ?? string.Empty,
                        GoodName = g == null ? string.Empty : (g.GoodName ?? string.Empty),
                        MftDate = (DateTime?)b.MftDate,
                        UsefulDate = (DateTime?)b.UsefulDate,
                        BatchNo = b.BatchNo ?? string.Empty,
                        Factory = g == null ? string.Empty : (g.Factory ?? string.Empty),
                        PackageSpec = g == null ? string.Empty : (g.PackageSpec ?? string.Empty),
                        StockQuantity = (decimal)b.StockQuantity,
                        GoodsUnit = g == null ? string.Empty : (b.IsChaiLing ? (g.ChaiLingUnit ?? string.Empty) : (g.Unit ?? string.Empty)),
                        IsChaiLing = b.IsChaiLing,
                        SalePrice = g == null ? 0m : g.SalePrice,
                        ChaiLingSalePrice = g == null ? 0m : g.ChaiLingSalePrice,
                        CostPrice = b.CostPrice,
                        DaysToExpire = (int)(b.UsefulDate.Date - DateTime.Today).TotalDays
                    });
            }
            else if (warningType == "near-expire")
            {
                // 近效期: Today <= UsefulDate <= Today + monthDiff
                var expireDate = DateTime.Today.AddMonths(monthDiff);
                // expireDate is today moved forward by monthDiff calendar months, and both ends of
                // the window are inclusive. With monthDiff 3, a batch expiring today (DaysToExpire
                // 0) appears, and so does one whose UsefulDate falls at midnight three months
                // ahead. A batch dated yesterday belongs to the expired branch instead. A negative
                // monthDiff puts expireDate before today, so the range is empty. The out and low
                // branches below ignore dates and require Status true. Low also needs
                // g.WarningStockQuantity above zero: a batch with stock 3 against a warning level
                // of 10 is listed, but a batch with no base info row is not.
                items = Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                    .LeftJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                    .Where((b, g) => b.TenantId == tenantId && b.StockQuantity > 0 && b.UsefulDate >= DateTime.Today && b.UsefulDate <= expireDate)
                    .WhereIf(!string.IsNullOrEmpty(goodName), (b, g) => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), (b, g) => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(batchNo), (b, g) => b.BatchNo.Contains(batchNo))
                    .OrderBy((b, g) => b.UsefulDate)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList<object>((b, g) => new
                    {
                        GoodCode = b.GoodCode ?? string.Empty,
                        GoodName = g == null ? string.Empty : (g.GoodName ?? string.Empty),
                        MftDate = (DateTime?)b.MftDate,
                        UsefulDate = (DateTime?)b.UsefulDate,
                        BatchNo = b.BatchNo ?? string.Empty,
                        Factory = g == null ? string.Empty : (g.Factory ?? string.Empty),
                        PackageSpec = g == null ? string.Empty : (g.PackageSpec ?? string.Empty),
                        StockQuantity = (decimal)b.StockQuantity,
                        GoodsUnit = g == null ? string.Empty : (b.IsChaiLing ? (g.ChaiLingUnit ?? string.Empty) : (g.Unit ?? string.Empty)),
                        IsChaiLing = b.IsChaiLing,
                        SalePrice = g == null ? 0m : g.SalePrice,
                        ChaiLingSalePrice = g == null ? 0m : g.ChaiLingSalePrice,
                        CostPrice = b.CostPrice,
                        DaysToExpire = (int)(b.UsefulDate.Date - DateTime.Today).TotalDays
                    });
            }
            else if (warningType == "out")
            {
                // 缺货: 有批次但单批库存 <= 0
                items = Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                    .LeftJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                    .Where((b, g) => b.TenantId == tenantId && b.Status == true && b.StockQuantity <= 0)
                    .WhereIf(!string.IsNullOrEmpty(goodName), (b, g) => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), (b, g) => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(batchNo), (b, g) => b.BatchNo.Contains(batchNo))
                    .OrderBy((b, g) => b.GoodCode)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList<object>((b, g) => new
                    {
                        GoodCode = b.GoodCode ?? string.Empty,
                        GoodName = g == null ? string.Empty : (g.GoodName ?? string.Empty),
                        BatchNo = b.BatchNo ?? string.Empty,
                        MftDate = (DateTime?)b.MftDate,
                        UsefulDate = (DateTime?)b.UsefulDate,
                        Factory = g == null ? string.Empty : (g.Factory ?? string.Empty),
                        PackageSpec = g == null ? string.Empty : (g.PackageSpec ?? string.Empty),
                        StockQuantity = (decimal)b.StockQuantity,
                        WarningStockQuantity = g == null ? 0m : (decimal)g.WarningStockQuantity,
                        GoodsUnit = g == null ? string.Empty : (b.IsChaiLing ? (g.ChaiLingUnit ?? string.Empty) : (g.Unit ?? string.Empty)),
                        IsChaiLing = b.IsChaiLing,
                        SalePrice = g == null ? 0m : g.SalePrice,
                        ChaiLingSalePrice = g == null ? 0m : g.ChaiLingSalePrice,
                        CostPrice = b.CostPrice
                    });
            }
            else if (warningType == "low")
            {
                // 库存不足: 库存 > 0 且 <= WarningStockQuantity
                items = Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                    .LeftJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                    .Where((b, g) => b.TenantId == tenantId && b.Status == true && b.StockQuantity > 0 && b.StockQuantity <= g.WarningStockQuantity && g.WarningStockQuantity > 0)
                    .WhereIf(!string.IsNullOrEmpty(goodName), (b, g) => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), (b, g) => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(batchNo), (b, g) => b.BatchNo.Contains(batchNo))
                    .OrderBy((b, g) => b.StockQuantity)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList<object>((b, g) => new
                    {
                        GoodCode = b.GoodCode ?? string.Empty,
                        GoodName = g == null ? string.Empty : (g.GoodName ?? string.Empty),
                        BatchNo = b.BatchNo ?? string.Empty,
                        MftDate = (DateTime?)b.MftDate,
                        UsefulDate = (DateTime?)b.UsefulDate,
                        Factory = g == null ? string.Empty : (g.Factory ?? string.Empty),
                        PackageSpec = g == null ? string.Empty : (g.PackageSpec ?? string.Empty),
                        StockQuantity = (decimal)b.StockQuantity,
                        WarningStockQuantity = g == null ? 0m : (decimal)g.WarningStockQuantity,
                        GoodsUnit = g == null ? string.Empty : (b.IsChaiLing ? (g.ChaiLingUnit ?? string.Empty) : (g.Unit ?? string.Empty)),
                        IsChaiLing = b.IsChaiLing,
                        SalePrice = g == null ? 0m : g.SalePrice,
                        ChaiLingSalePrice = g == null ? 0m : g.ChaiLingSalePrice,
                        CostPrice = b.CostPrice
                    });
            }
            else if (warningType == "stock-max")
            {
                // 高于最大库存: GoodsBaseinfoEntity.StockQuantity > MaxStockQuantity
                items = Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.StockQuantity > g.MaxStockQuantity && g.MaxStockQuantity > 0)
                    .WhereIf(!string.IsNullOrEmpty(goodName), g => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), g => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(aprvno), g => g.Aprvno.Contains(aprvno))
                    .OrderByDescending(g => g.StockQuantity - g.MaxStockQuantity)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList(g => new
                    {
                        GoodType = g.GoodType,
                        GoodCode = g.GoodCode ?? string.Empty,
                        GoodName = g.GoodName ?? string.Empty,
                        Aprvno = g.Aprvno ?? string.Empty,
                        Factory = g.Factory ?? string.Empty,
                        PackageSpec = g.PackageSpec ?? string.Empty,
                        Dosform = g.Dosform ?? string.Empty,
                        Unit = g.Unit ?? string.Empty,
                        SalePrice = g.SalePrice,
                        StockQuantity = (decimal)g.StockQuantity,
                        ChaiLingStockQuantity = (decimal)g.ChaiLingStockQuantity,
                        MaxStockQuantity = (decimal)g.MaxStockQuantity,
                        OverStock = (decimal)(g.StockQuantity - g.MaxStockQuantity),
                        LastBuyinPrice = g.LastBuyinPrice,
                        Holder = g.Holder ?? string.Empty
                    })
                    .Select(g => (object)new
                    {
                        // ToChineseName runs in the in-memory Select, after the first ToList has
                        // fetched the page with GoodType still holding its raw enum value. That
                        // keeps the extension method out of the expression FreeSql translates.
                        // OverStock is stock minus the maximum: stock 120 against a maximum of 100
                        // gives 20, and rows are ordered by that excess, largest first. Goods
                        // whose maximum is zero or less are excluded, so an unset maximum never
                        // counts as exceeded. This branch filters on aprvno, and batchNo is not
                        // used.
                        GoodType = g.GoodType.ToChineseName(),
                        GoodCode = g.GoodCode,
                        GoodName = g.GoodName,
                        Aprvno = g.Aprvno,
                        Factory = g.Factory,
                        PackageSpec = g.PackageSpec,
                        Dosform = g.Dosform,
                        Unit = g.Unit,
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                        ChaiLingStockQuantity = g.ChaiLingStockQuantity,
                        MaxStockQuantity = g.MaxStockQuantity,
                        OverStock = g.OverStock,
                        LastBuyinPrice = g.LastBuyinPrice,
                        Holder = g.Holder
                    })
                    .ToList();
            }
            else // "stock-min"
            {
                // 低于最小库存: GoodsBaseinfoEntity.StockQuantity < MinStockQuantity
                items = Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.StockQuantity < g.MinStockQuantity && g.MinStockQuantity > 0)
                    .WhereIf(!string.IsNullOrEmpty(goodName), g => g.GoodName.Contains(goodName))
                    .WhereIf(!string.IsNullOrEmpty(factory), g => g.Factory.Contains(factory))
                    .WhereIf(!string.IsNullOrEmpty(aprvno), g => g.Aprvno.Contains(aprvno))
                    .OrderBy(g => g.StockQuantity - g.MinStockQuantity)
                    .Count(out total)
                    .Page(pageIndex, pageSize)
                    .ToList(g => new
                    {
                        GoodType = g.GoodType,
                        GoodCode = g.GoodCode ?? string.Empty,
                        GoodName = g.GoodName ?? string.Empty,
                        Aprvno = g.Aprvno ?? string.Empty,
                        Factory = g.Factory ?? string.Empty,
                        PackageSpec = g.PackageSpec ?? string.Empty,
                        Dosform = g.Dosform ?? string.Empty,
                        Unit = g.Unit ?? string.Empty,
                        SalePrice = g.SalePrice,
                        StockQuantity = (decimal)g.StockQuantity,
                        ChaiLingStockQuantity = (decimal)g.ChaiLingStockQuantity,
                        MinStockQuantity = (decimal)g.MinStockQuantity,
                        ShortageQty = (decimal)(g.MinStockQuantity - g.StockQuantity),
                        LastBuyinPrice = g.LastBuyinPrice,
                        Holder = g.Holder ?? string.Empty
                    })
                    .Select(g => (object)new
                    {
                        // This mirrors the stock-max branch. ShortageQty is the minimum minus
                        // stock, so stock 10 against a minimum of 50 gives 40. Ordering ascending
                        // by stock minus minimum (-40 in that example) lists the largest shortage
                        // first. A minimum of zero or less excludes the goods, so goods without a
                        // minimum are never reported. As in stock-max, aprvno is applied as a
                        // filter and batchNo is ignored.
                        GoodType = g.GoodType.ToChineseName(),
                        GoodCode = g.GoodCode,
                        GoodName = g.GoodName,
                        Aprvno = g.Aprvno,
                        Factory = g.Factory,
                        PackageSpec = g.PackageSpec,
                        Dosform = g.Dosform,
                        Unit = g.Unit,
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                        ChaiLingStockQuantity = g.ChaiLingStockQuantity,
                        MinStockQuantity = g.MinStockQuantity,
                        ShortageQty = g.ShortageQty,
                        LastBuyinPrice = g.LastBuyinPrice,
                        Holder = g.Holder
                    })
                    .ToList();
            }

            // The long count is narrowed to int for the tuple. items holds only the requested
            // page, so total can be larger than items.Count.
            return ((int)total, items);
        }
    }
}
