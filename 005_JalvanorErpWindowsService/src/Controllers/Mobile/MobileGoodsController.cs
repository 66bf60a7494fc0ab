/*
 * Serves goods lookups for a mobile client over HTTP GET, with each query scoped to the tenant id
 * of the injected current user and run through OrmDb.Instance.Fsql. Each action maps entity rows
 * to mobile DTOs, replacing null strings with empty strings, and wraps the result in
 * MobileApiResult. Every action returns HTTP 200, so validation failures, missing rows and caught
 * exceptions are reported through the Code field (400, 404, 500, 501) and Message. The detail,
 * stock, trend and trace-code endpoints first load the goods row by barcode, code or id. They then
 * query batch, sale-line or trace-code tables by that row's GoodCode. The only state the actions
 * share is the injected user.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端商品接口（/api/mobile/goods/**）。
///
/// 设计：
/// - 复用 ASP.NET Core [Authorize]（JWT Bearer）验证 token + tenantId，无需额外依赖
/// - 复用 OrmDb.Instance.Fsql（直接读本机数据库）
/// - 返回格式：统一包装 MobileApiResult<T>，让 mobile 侧可以读到 code / message / data
/// </summary>
[ApiController]
[Route("api/mobile/goods")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileGoodsController : ControllerBase
{
    /// <summary>
    /// Supplies TenantId, which every database query below filters on, so one tenant never reads
    /// another tenant's goods.
    /// </summary>
    private readonly ICurrentUser CurrentUser;

    public MobileGoodsController(ICurrentUser currentUser)
    {
        // Failing at construction means the actions can read CurrentUser.TenantId without a null
        // check.
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
    }

    /// <summary>
    /// 条码查商品（PDA 扫码扣减库存场景用）
    /// GET /api/mobile/goods/barcode/{barcode}
    /// </summary>
    [HttpGet("barcode/{barcode}")]
    public IActionResult GetByBarcode(string barcode)
    {
        // The catch at the end turns any query or mapping exception into a Code 500 body, so the
        // client gets an HTTP 200 with the exception text instead of an error status.
        try
        {
            // An empty or whitespace barcode is rejected before any database call, with Code 400
            // inside an HTTP 200 response.
            if (string.IsNullOrWhiteSpace(barcode))
                return Ok(new MobileApiResult { Code = 400, Message = "条码不能为空" });

            var tenantId = CurrentUser.TenantId;
            // The trimmed input is matched against either the barcode column or the goods code
            // column, so scanning a code printed as the internal goods code also works; First
            // returns a single row or null.
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.GoodBarCode == barcode.Trim() || g.GoodCode == barcode.Trim())
                .First();

            // The 404 message echoes the raw, untrimmed input.
            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = $"未找到条码 {barcode} 对应的商品" });

            // Id is sent as a string, and null text columns become empty strings, so the client
            // never receives null for these fields.
            return Ok(new MobileApiResult<MobileGoodsInfo>
            {
                Code = 200,
                Data = new MobileGoodsInfo
                {
                    Id = goods.Id.ToString(),
                    GoodCode = goods.GoodCode ?? "",
                    GoodName = goods.GoodName ?? "",
                    ProductName = goods.ProductName ?? "",
                    GoodBarCode = goods.GoodBarCode ?? "",
                    Factory = goods.Factory ?? "",
                    Spec = goods.Spec ?? "",
                    Unit = goods.Unit ?? "",
                    SalePrice = goods.SalePrice,
                    StockQuantity = goods.StockQuantity,
                },
            });
        }
        catch (Exception ex)
        {
            // Exception text is passed through to the client message.
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 本地库商品增量同步（带 LastModified 过滤 + 分页）
    /// GET /api/mobile/goods/sync?since={serverTicks}&pageSize={n}
    /// </summary>
    [HttpGet("sync")]
    public IActionResult Sync([FromQuery] long since = 0, [FromQuery] int pageSize = 500)
    {
        try
        {
            // A page size of zero or below falls back to the default of 500, and anything above
            // 2000 is capped. For example, pageSize=5000 becomes 2000.
            if (pageSize <= 0) pageSize = 500;
            if (pageSize > 2000) pageSize = 2000;

            var tenantId = CurrentUser.TenantId;
            // since is a DateTime tick count read as local time; zero or a negative value means a
            // full sync, starting from 1900-01-01. A client normally passes back the
            // ServerTimestamp from its previous call.
            var sinceDt = since <= 0 ? new DateTime(1900, 1, 1) : new DateTime(since, DateTimeKind.Local);

            // The effective change time is LastModificationTime, or CreationTime when that is
            // null; rows strictly newer than since are ordered oldest first and cut at pageSize.
            // ToList runs the SQL before the in-memory projection, and IsDeleted is carried so the
            // client sees the flag.
            var items = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => (g.LastModificationTime ?? g.CreationTime) > sinceDt)
                .OrderBy(g => g.LastModificationTime ?? g.CreationTime)
                .Take(pageSize)
                .ToList()
                .Select(g => new MobileGoodsSyncDto
                {
                    Id = g.Id,
                    GoodCode = g.GoodCode ?? "",
                    BarCode = g.GoodBarCode ?? "",
                    Name = g.GoodName ?? "",
                    Spec = g.Spec ?? "",
                    Manufacturer = g.Factory ?? "",
                    RetailPrice = g.SalePrice,
                    StockQty = g.StockQuantity,
                    Category = g.GoodType.ToString(),
                    LastModified = g.LastModificationTime ?? g.CreationTime,
                    IsDeleted = g.IsDeleted,
                })
                .ToList();

            // The next cursor is the newest change time on this page, which is the last row
            // because of the ascending order. An empty page hands back the incoming since
            // unchanged, so repeated calls stay at the same position.
            var lastModified = items.Count > 0
                ? items.Max(x => x.LastModified).Ticks
                : since;

            // HasMore is true only when the page came back full. With pageSize 500 and exactly 500
            // rows remaining, HasMore is true and the next call returns an empty page with the
            // same timestamp.
            return Ok(new MobileApiResult<MobileSyncResult<MobileGoodsSyncDto>>
            {
                Code = 200,
                Data = new MobileSyncResult<MobileGoodsSyncDto>
                {
                    Items = items,
                    ServerTimestamp = lastModified,
                    HasMore = items.Count == pageSize,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"同步失败: {ex.Message}" });
        }
    }

    // ================================================================
    // GetById / Search / GetTraceCodes / GetSalesTrend
    // ================================================================

    /// <summary>
    /// 条码查商品详情（合并批次库存列表，GoodShowPage 用）
    ///
    /// 优先级：GoodBarCode 精确匹配 > GoodCode 精确匹配
    /// 批次列表额外返回 ExpireDate / Location
    /// GET /api/mobile/goods/bybarcode/{code}
    /// </summary>
    [HttpGet("bybarcode/{code}")]
    public IActionResult GetByBarcodeDetail(string code)
    {
        // As in the other actions, any exception ends in the Code 500 catch below.
        try
        {
            if (string.IsNullOrWhiteSpace(code))
                return Ok(new MobileApiResult { Code = 400, Message = "条码不能为空" });

            var tenantId = CurrentUser.TenantId;
            // The code is trimmed once and captured, so the query compares against the trimmed
            // value.
            var c = code.Trim();

            // A single OR query matches either the barcode or the goods code column and takes the
            // first row returned.
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.GoodBarCode == c || g.GoodCode == c)
                .First();

            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = $"未找到条码 {code} 对应的商品" });

            // DateTime.Today is local midnight, so a batch whose UsefulDate is today still counts
            // as unexpired; batches with no UsefulDate are kept too.
            var today = DateTime.Today;
            // Only batches with positive stock are listed, ordered by UsefulDate ascending, so the
            // batch that expires first comes first.
            var batches = OrmDb.Instance.Fsql
                .Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.GoodCode == goods.GoodCode)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate == null || b.UsefulDate >= today)
                .OrderBy(b => b.UsefulDate)
                .ToList();

            // Location is always null here, and CategoryName and Unit are left unset, unlike in
            // GetById.
            var dto = new MobileGoodsDetailDto
            {
                Id = goods.Id,
                GoodCode = goods.GoodCode ?? "",
                BarCode = goods.GoodBarCode ?? "",
                Name = goods.GoodName ?? "",
                Spec = goods.Spec ?? "",
                Manufacturer = goods.Factory ?? "",
                RetailPrice = goods.SalePrice,
                StockQty = goods.StockQuantity,
                Category = goods.GoodType.ToString(),
                LastModified = goods.LastModificationTime ?? goods.CreationTime,
                IsDeleted = goods.IsDeleted,
                Batches = batches.Select(b => new BatchStockItem
                {
                    BatchId = b.Id,
                    BatchNo = b.BatchNo ?? "",
                    ExpireDate = b.UsefulDate,
                    StockQty = b.StockQuantity,
                    Location = null,
                }).ToList(),
            };

            return Ok(new MobileApiResult<MobileGoodsDetailDto>
            {
                Code = 200,
                Data = dto,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 追溯码解析（暂未接入，固定返回 code=501）
    /// GET /api/mobile/goods/bytracecode/{code}
    /// </summary>
    [HttpGet("bytracecode/{code}")]
    public IActionResult GetByTraceCode(string code)
    {
        // Returns a fixed Code 501 for any input without touching the database.
        return Ok(new MobileApiResult { Code = 501, Message = "追溯码解析待 P1-M3 接入 AliHealth 服务实现" });
    }

    /// <summary>
    /// 商品批次库存列表（按效期升序，过滤已过期批次）
    /// GET /api/mobile/goods/stock/{goodId}
    /// </summary>
    [HttpGet("stock/{goodId}")]
    public IActionResult GetStock(Guid goodId)
    {
        try
        {
            // Same tenant-and-id lookup as GetById; a Guid that does not parse from the route is
            // handled by model binding before this body runs.
            var tenantId = CurrentUser.TenantId;
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.Id == goodId)
                .First();

            // An unknown id or another tenant's id both give Code 404.
            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在" });

            // Unlike the detail endpoints, this list has no StockQuantity > 0 filter, so unexpired
            // batches with zero stock are still returned.
            var today = DateTime.Today;
            // ToList runs the query first, and the projection to BatchStockItem then runs in
            // memory.
            var batches = OrmDb.Instance.Fsql
                .Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.GoodCode == goods.GoodCode)
                .Where(b => b.UsefulDate == null || b.UsefulDate >= today)
                .OrderBy(b => b.UsefulDate)
                .ToList()
                .Select(b => new BatchStockItem
                {
                    BatchId = b.Id,
                    BatchNo = b.BatchNo ?? "",
                    ExpireDate = b.UsefulDate,
                    StockQty = b.StockQuantity,
                    Location = null,
                })
                .ToList();

            return Ok(new MobileApiResult<List<BatchStockItem>>
            {
                Code = 200,
                Data = batches,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 按批号查批次库存（MobileGoodsSelectPage / MobileInboundPage 外部入库时用）
    /// GET /api/mobile/goods/batch-lookup?goodCode={code}&batchNo={batch}
    /// </summary>
    [HttpGet("batch-lookup")]
    public IActionResult LookupBatch(
        [FromQuery] string? goodCode,
        [FromQuery] string? batchNo)
    {
        try
        {
            // Both parameters are required; either one missing or blank gives Code 400.
            if (string.IsNullOrWhiteSpace(goodCode) || string.IsNullOrWhiteSpace(batchNo))
                return Ok(new MobileApiResult { Code = 400, Message = "商品编码 / 批号不能为空" });

            var tenantId = CurrentUser.TenantId;
            // Both inputs are trimmed so that stray whitespace from scanning or typing does not
            // break the exact match.
            var gc = goodCode.Trim();
            var bn = batchNo.Trim();

            // When several batch rows share the goods code and batch number, the most recently
            // modified one is returned.
            var batch = OrmDb.Instance.Fsql
                .Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.GoodCode == gc)
                .Where(b => b.BatchNo == bn)
                .OrderByDescending(b => b.LastModificationTime)
                .First();

            if (batch == null)
                return Ok(new MobileApiResult { Code = 404, Message = $"未在批次表中查到商品 {goodCode} 批号 {batchNo}" });

            // A MftDate equal to default(DateTime) is treated as unset and sent as null, while
            // ExpireDate is passed through as stored.
            return Ok(new MobileApiResult<BatchStockItem>
            {
                Code = 200,
                Data = new BatchStockItem
                {
                    BatchId = batch.Id,
                    BatchNo = batch.BatchNo ?? "",
                    ExpireDate = batch.UsefulDate,
                    MftDate = batch.MftDate == default ? null : batch.MftDate,
                    StockQty = batch.StockQuantity,
                    Location = null,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询批次失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 本地库关键字搜索（按名称 / 批准文号 / 条码 / 商品编码）
    /// GET /api/mobile/goods/search?keyword=xx&pageIndex=1&pageSize=20
    /// </summary>
    [HttpGet("search")]
    public IActionResult Search(
        [FromQuery] string? keyword,
        [FromQuery] int pageIndex = 1,
        [FromQuery] int pageSize = 20)
    {
        try
        {
            // A blank keyword is rejected rather than matching every row.
            if (string.IsNullOrWhiteSpace(keyword))
                return Ok(new MobileApiResult { Code = 400, Message = "请输入搜索关键字" });

            var tenantId = CurrentUser.TenantId;
            var kw = keyword.Trim();

            // Each of the five columns is substring-matched against the trimmed keyword, and a row
            // qualifies if any one of them contains it.
            var query = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g =>
                    g.GoodName.Contains(kw) ||
                    g.GoodCode.Contains(kw) ||
                    g.GoodBarCode.Contains(kw) ||
                    g.ProductName.Contains(kw) ||
                    g.Aprvno.Contains(kw));

            // The count runs on the unpaged query, so Total covers every match, not only the
            // current page.
            var total = query.Count();

            // pageIndex is 1-based and is used unclamped: pageIndex=3 with pageSize=20 skips 40
            // rows and takes 20, with the newest-created rows first.
            var items = query
                .OrderByDescending(g => g.CreationTime)
                .Skip((pageIndex - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // The long count is narrowed to int for Total, and PageIndex and PageSize echo the
            // request values.
            return Ok(new MobileApiResult<MobilePagedData<MobileGoodsInfo>>
            {
                Code = 200,
                Data = new MobilePagedData<MobileGoodsInfo>
                {
                    Items = items.Select(g => new MobileGoodsInfo
                    {
                        Id = g.Id.ToString(),
                        GoodCode = g.GoodCode ?? "",
                        GoodName = g.GoodName ?? "",
                        ProductName = g.ProductName ?? "",
                        GoodBarCode = g.GoodBarCode ?? "",
                        Factory = g.Factory ?? "",
                        Spec = g.Spec ?? "",
                        Unit = g.Unit ?? "",
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                    }).ToList(),
                    Total = (int)total,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"搜索失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// GUID 查商品详情（包含批次库存 / 库位 / 保质期）
    /// GET /api/mobile/goods/byid/{goodId}
    /// </summary>
    [HttpGet("byid/{goodId}")]
    public IActionResult GetById(Guid goodId)
    {
        try
        {
            // The goods row is loaded first because the batch query needs its GoodCode, not its
            // Id.
            var tenantId = CurrentUser.TenantId;
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.Id == goodId)
                .First();

            // An id from another tenant fails the tenant filter and gives the same 404 as a
            // missing id.
            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在" });

            var today = DateTime.Today;
            // Applies the same batch rules as the barcode detail endpoint: positive stock, not
            // expired as of local midnight, and earliest expiry first.
            var batches = OrmDb.Instance.Fsql
                .Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.GoodCode == goods.GoodCode)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate == null || b.UsefulDate >= today)
                .OrderBy(b => b.UsefulDate)
                .ToList();

            // Extends the barcode detail shape with CategoryName, built by BuildCategoryName, and
            // the goods Unit.
            var dto = new MobileGoodsDetailDto
            {
                Id = goods.Id,
                GoodCode = goods.GoodCode ?? "",
                BarCode = goods.GoodBarCode ?? "",
                Name = goods.GoodName ?? "",
                Spec = goods.Spec ?? "",
                Manufacturer = goods.Factory ?? "",
                RetailPrice = goods.SalePrice,
                StockQty = goods.StockQuantity,
                Category = goods.GoodType.ToString(),
                CategoryName = BuildCategoryName(goods),
                Unit = goods.Unit ?? "",
                LastModified = goods.LastModificationTime ?? goods.CreationTime,
                IsDeleted = goods.IsDeleted,
                Batches = batches.Select(b => new BatchStockItem
                {
                    BatchId = b.Id,
                    BatchNo = b.BatchNo ?? "",
                    ExpireDate = b.UsefulDate,
                    StockQty = b.StockQuantity,
                    Location = null,
                }).ToList(),
            };

            return Ok(new MobileApiResult<MobileGoodsDetailDto>
            {
                Code = 200,
                Data = dto,
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 商品近 30 天销售趋势 + 7 格柱状图数据（ProductDetailPage 顶部卡片用）
    /// GET /api/mobile/goods/sales-trend/{goodId}
    /// </summary>
    [HttpGet("sales-trend/{goodId}")]
    public IActionResult GetSalesTrend(Guid goodId)
    {
        try
        {
            // The goods row is needed for its GoodCode, which links it to sale lines, and for its
            // Unit.
            var tenantId = CurrentUser.TenantId;
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.Id == goodId)
                .First();

            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在" });

            var today = DateTime.Today;
            // Starting at today minus 59 days gives 60 calendar days including today, which covers
            // the current 30-day window plus the 30 days before it.
            var since = today.AddDays(-59d);  // 多拉一段用于计算"上 30 天"涨跌

            // 1) 取近 60 天 TradeSaleListEntity（销售行，创建时间 = 销售日）
            var rows = OrmDb.Instance.Fsql
                .Select<TradeSaleListEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => s.GoodCode == goods.GoodCode)
                .Where(s => s.CreationTime >= since)
                .ToList(s => new { s.CreationTime, s.Quantity });

            // 2) 30 天合计 + 上 30 天合计 → 涨跌幅 %
            var cur30Start = today.AddDays(-29d);
            // The current window runs from today minus 29 days through now, so it is 30 calendar
            // days including today. Quantities are widened to decimal before summing.
            decimal totalCur = rows.Where(r => r.CreationTime >= cur30Start).Sum(r => (decimal)r.Quantity);
            // The previous window is whatever remains of the fetched rows, which is days 59
            // through 30 before today.
            decimal totalPrev = rows.Where(r => r.CreationTime < cur30Start).Sum(r => (decimal)r.Quantity);
            // This is the percentage change from the previous window: previous 50 and current 65
            // gives (15 / 50) × 100 = 30. With no previous sales the result is 100 if anything
            // sold now, else 0. Math.Round uses banker's rounding, so 12.5 becomes 12.
            int changePercent = totalPrev > 0
                ? (int)Math.Round((totalCur - totalPrev) / totalPrev * 100m)
                : (totalCur > 0 ? 100 : 0);

            // 3) 近 28 天按 4 天分桶（将当前 30 天期望值调整到 28 天以适配 7 桶）
            var buckets = new List<decimal>(7);
            // The 7 buckets of 4 days each span 28 days starting at today minus 27 days. Sales
            // from 29 and 28 days ago count in Total30d but appear in no bar.
            var windowStart = today.AddDays(-27d);
            // Bars are ordered oldest bucket first, so the last bar is the most recent.
            for (int i = 0; i < 7; i++)
            {
                // Bucket i covers the half-open range [windowStart + 4i, windowStart + 4i + 4)
                // days. For i = 6 that is today minus 3 up to tomorrow's midnight, so today's
                // sales fall in the last bar.
                var bucketStart = windowStart.AddDays(i * 4);
                var bucketEnd = bucketStart.AddDays(4);
                // Each bucket re-scans the in-memory rows instead of the database, so the trend
                // costs one SQL query in total.
                var sum = rows.Where(r => r.CreationTime >= bucketStart
                                       && r.CreationTime < bucketEnd)
                              .Sum(r => (decimal)r.Quantity);
                // A bucket with no sales still adds 0, so Bars always has exactly 7 entries.
                buckets.Add(sum);
            }

            // DailyAvg divides by 30 and rounds to one decimal place: 65 / 30 = 2.1667 gives 2.2.
            return Ok(new MobileApiResult<MobileGoodsSalesTrendDto>
            {
                Code = 200,
                Data = new MobileGoodsSalesTrendDto
                {
                    Total30d = totalCur,
                    DailyAvg = Math.Round(totalCur / 30m, 1),
                    ChangePercent = changePercent,
                    Unit = goods.Unit ?? "",
                    Bars = buckets,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询销售趋势失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 商品采集过的追溯码（取最近 30 条，按时间倒序）
    /// GET /api/mobile/goods/trace-codes/{goodId}
    /// </summary>
    [HttpGet("trace-codes/{goodId}")]
    public IActionResult GetTraceCodes(Guid goodId)
    {
        try
        {
            // Trace-code rows are linked by GoodCode, so the goods row is resolved first.
            var tenantId = CurrentUser.TenantId;
            var goods = OrmDb.Instance.Fsql
                .Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.Id == goodId)
                .First();

            if (goods == null)
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在" });

            // 按 GoodCode 走 tradeorder_moncode_map；按最近操作时间倒序
            // 兼容 Excel 导入：LastOperationTime 为空时退到 OrderTime
            var baseQuery = OrmDb.Instance.Fsql
                .Select<TradeMoncodeMapEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.GoodCode == goods.GoodCode);
            // The count runs before Take, so Total can be larger than the at most 30 rows
            // returned.
            var total = (int)baseQuery.Count();

            // Null operation and order times are replaced with DateTime.MinValue, so undated rows
            // sort after dated ones in descending order.
            var rows = baseQuery
                .OrderByDescending(m => m.LastOperationTime ?? DateTime.MinValue)
                .OrderByDescending(m => m.OrderTime ?? DateTime.MinValue)
                .Take(30)
                .ToList();

            // OpCode is the enum member name, or an empty string when no operation was recorded,
            // and OpTime falls back to OrderTime.
            var items = rows.Select(m => new MobileGoodsTraceCodeRow
            {
                MonCode = m.MonCode ?? "",
                BatchNo = m.BatchNo ?? "",
                OpCode = m.LastOperationType?.ToString() ?? "",
                OpName = GetOrderTypeLabel(m.LastOperationType),
                OpTime = m.LastOperationTime ?? m.OrderTime,
            }).ToList();

            return Ok(new MobileApiResult<MobileGoodsTraceCodesDto>
            {
                Code = 200,
                Data = new MobileGoodsTraceCodesDto
                {
                    Total = total,
                    Items = items,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询追溯码失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 商品类别展示字符串：
    /// - 西药 / 中药：拼接 drug_type（OTC / 处方药 / 双轨），example "西药 · 处方药"
    /// - 器械：拼接 drug_type（Ⅰ/Ⅱ/Ⅲ类），example "器械 · Ⅲ类"
    /// - 其他：只返类型中文名
    /// </summary>
    private static string BuildCategoryName(GoodsBaseinfoEntity goods)
    {
        // The display name of the goods type comes from the ToChineseName extension; the sub-type
        // is decided by DrugType, and only for medicine and regular-device types.
        var typeName = goods.GoodType.ToChineseName();
        // The same DrugType number means different things per goods type: for medicines 1 means
        // prescription, for devices 1 means class Ⅰ. Unknown numbers give an empty sub-type.
        string subType = goods.GoodType switch
        {
            GoodsType.WesternMedicine or GoodsType.TraditionalChineseMedicine => goods.DrugType switch
            {
                0 => "OTC",
                1 => "处方药",
                2 => "双轨",
                _ => "",
            },
            GoodsType.DeviceRegular => goods.DrugType switch
            {
                1 => "Ⅰ类",
                2 => "Ⅱ类",
                3 => "Ⅲ类",
                _ => "",
            },
            _ => "",
        };
        // Only the non-empty parts are joined. A western medicine with DrugType 1 gives the type
        // name, " · ", then 处方药, and an empty type name returns the sub-type alone.
        return string.IsNullOrEmpty(typeName) ? subType
             : string.IsNullOrEmpty(subType) ? typeName
             : $"{typeName} · {subType}";
    }

    /// <summary>
    /// 追溯码最后操作类型 → 中文标签（拆零/外部入库/验收货/发货单 等）
    /// </summary>
    private static string GetOrderTypeLabel(OrderType? type)
    {
        // Unmapped enum values fall back to their member name, and a null type gives "已采集".
        return type switch
        {
            OrderType.CostStockIn => "入库",        // 外部入库/没有订单
            OrderType.StockOut => "销售",           // 销售出库
            OrderType.RestockIn => "销售退回",      // 销售退回
            OrderType.Purchasereturn => "采购退出",
            OrderType.Unpacking => "拆零",
            OrderType.Inventory => "盘点",
            OrderType.Demageassembly => "销毁",
            OrderType.Sendorder => "发货",
            OrderType.Rejectedorder => "发货退回",
            OrderType.Importmoncode => "数据导入",
            OrderType.Receivingorder => "收货",
            _ => type?.ToString() ?? "已采集",
        };
    }
}
