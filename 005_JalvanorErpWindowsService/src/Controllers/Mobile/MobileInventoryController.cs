/*
 * Serves the mobile stocktaking HTTP API. It covers two kinds of record. Inventory orders are a
 * main row plus detail rows linked by order number, and most order endpoints read and write them
 * through the shared OrmDb.Instance.Fsql instance. Plans are handled by InventoryPlanDal, and the
 * endpoints here only map its results. The usual order flow is create, then fill quantities
 * through scan, update-count or ai-command, then submit. Once an order leaves Draft or Counting,
 * UpdateCount, AiCommand and adding new scan rows refuse to change it. A large full-inventory
 * order is filled by a Quartz job, and clients poll expansion-progress to follow it. The action
 * methods report results only through Ok, so the outcome travels in the body's Code field.
 */
using FreeSql;

using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Quartz;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 手机盘点 API
/// </summary>
[ApiController]
[Route("api/mobile/inventory")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileInventoryController : ControllerBase
{
    /// <summary>
    /// Source of the tenant id that scopes the order and goods queries, and of the user id and name
    /// that Create and the plan endpoints record.
    /// </summary>
    private readonly ICurrentUser CurrentUser;
    private readonly ILogger<MobileInventoryController> Logger;
    /// <summary>
    /// Used here only for SearchGoodsForInventoryAsync, the keyword and trace-code search shared by
    /// scan, search, ai-command and trace lookup.
    /// </summary>
    private readonly GoodsBaseinfoDal GoodsBaseinfoDal;
    /// <summary>
    /// Owns plan storage; the plan endpoints pass requests through and map what it returns.
    /// </summary>
    private readonly InventoryPlanDal InventoryPlanDal;

    public MobileInventoryController(ICurrentUser currentUser, ILogger<MobileInventoryController> logger, GoodsBaseinfoDal goodsBaseinfoDal, InventoryPlanDal inventoryPlanDal)
    {
        // Null checks make a missing registration fail when the controller is built, not later
        // inside an action.
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        GoodsBaseinfoDal = goodsBaseinfoDal ?? throw new ArgumentNullException(nameof(goodsBaseinfoDal));
        InventoryPlanDal = inventoryPlanDal ?? throw new ArgumentNullException(nameof(inventoryPlanDal));
    }

    /// <summary>
    /// 获取盘点单列表
    /// </summary>
    [HttpGet("list")]
    public IActionResult GetList(
        [FromQuery] int? status,
        [FromQuery] string? keyword,
        [FromQuery] int pageIndex = 1,
        [FromQuery] int pageSize = 20)
    {
        // Any exception becomes a Code 500 body carrying the exception message; this method does
        // not log it.
        try
        {
            var tenantId = CurrentUser.TenantId;

            // The query starts tenant-scoped, and each optional filter below is appended only when
            // the client supplies it.
            var q = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.TenantId == tenantId);

            if (status.HasValue)
            {
                // The enum is cast to int, so the client filters with the same number it receives
                // back in Status.
                q = q.Where(m => (int)m.InventoryStatus == status.Value);
            }

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Keyword is an untrimmed substring match on the order number only.
                q = q.Where(m => m.OrderNo.Contains(keyword));
            }

            // Count runs on the filtered query before paging, so Total covers every matching
            // order, not just this page.
            var total = q.Count();
            // Newest first. With pageIndex 3 and pageSize 20, Skip is (3-1)*20 = 40, so rows 41 to
            // 60 come back. Unlike GetItems, these parameters are not clamped.
            var list = q
                .OrderByDescending(m => m.CreationTime)
                .Skip((pageIndex - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Status carries the raw enum value and StatusName carries its display text from
            // GetStatusName. Null text fields become empty strings for the client.
            return Ok(new MobileApiResult<MobilePagedData<MobileInventoryMain>>
            {
                Code = 200,
                Data = new MobilePagedData<MobileInventoryMain>
                {
                    Items = list.Select(x => new MobileInventoryMain
                    {
                        Id = x.Id.ToString(),
                        OrderNo = x.OrderNo ?? "",
                        InventoryType = x.InventoryType ?? "",
                        ResponsiblePersonName = x.ResponsiblePersonName ?? "",
                        Status = (int)x.InventoryStatus,
                        StatusName = GetStatusName(x.InventoryStatus),
                        CreateTime = x.CreationTime,
                        Remark = x.Remark ?? "",
                    }).ToList(),
                    Total = (int)total,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"获取失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取盘点单详情
    /// </summary>
    [HttpGet("{id}")]
    public IActionResult GetDetail(string id)
    {
        // Reads one order header without its detail rows.
        try
        {
            var tenantId = CurrentUser.TenantId;
            // The id is matched against the string form of the stored Guid, so it is never parsed.
            // Any unmatched text, including an order of another tenant, ends in the 404 below.
            var main = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .First();

            if (main == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });
            }

            return Ok(new MobileApiResult<MobileInventoryMain>
            {
                Code = 200,
                Data = new MobileInventoryMain
                {
                    Id = main.Id.ToString(),
                    OrderNo = main.OrderNo ?? "",
                    InventoryType = main.InventoryType ?? "",
                    ResponsiblePersonName = main.ResponsiblePersonName ?? "",
                    Status = (int)main.InventoryStatus,
                    StatusName = GetStatusName(main.InventoryStatus),
                    CreateTime = main.CreationTime,
                    Remark = main.Remark ?? "",
                },
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"获取失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取盘点单明细（分页）
    /// </summary>
    [HttpGet("{id}/items")]
    public async Task<IActionResult> GetItems(string id,
        [FromQuery] int pageIndex = 1,
        [FromQuery] int pageSize = 50,
        [FromQuery] string? keyword = null,
        [FromQuery] string? categoryCode = null,
        [FromQuery] string? warehouseId = null,
        [FromQuery] string? filterStatus = null)
    {
        try
        {
            // Clamps paging: pageIndex 0 becomes 1, pageSize 0 becomes 50, and pageSize 500
            // becomes 200.
            if (pageIndex < 1) pageIndex = 1;
            if (pageSize < 1) pageSize = 50;
            if (pageSize > 200) pageSize = 200;

            var tenantId = CurrentUser.TenantId;
            // The header is loaded first to confirm the tenant and to obtain OrderNo, the only
            // link to the detail rows.
            var main = await OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .FirstAsync();

            if (main == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });
            }

            // Left join, so a detail whose goods record is missing still appears, with null goods
            // columns that the mapping turns into empty text.
            var query = OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity, GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .Where((d, g) => d.OrderNo == main.OrderNo);

            if (!string.IsNullOrWhiteSpace(warehouseId))
            {
                // Exact match on the detail's own warehouse id.
                query = query.Where((d, g) => d.WarehouseId == warehouseId);
            }

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The trimmed keyword matches in three ways: a prefix of the goods code, a
                // substring of the name, or the whole barcode. For example, "123" matches code
                // "12345" but only barcode "123".
                var kw = keyword.Trim();
                query = query.Where((d, g) =>
                    d.GoodCode!.StartsWith(kw)
                    || (g.GoodName != null && g.GoodName.Contains(kw))
                    || (g.GoodBarCode != null && g.GoodBarCode == kw));
            }

            if (!string.IsNullOrWhiteSpace(categoryCode))
            {
                // categoryCode is compared to GoodType as an integer. Text that does not parse
                // adds no filter at all, so it does not narrow the result.
                if (int.TryParse(categoryCode, out var goodType))
                {
                    query = query.Where((d, g) => (int)g.GoodType == goodType);
                }
            }

            // Trimmed and lower-cased, so "Counted " works. Null or unrecognised values leave the
            // query unfiltered.
            switch (filterStatus?.Trim().ToLowerInvariant())
            {
                case "counted":
                    // Counted means a quantity above zero, not the CountStatus flag. A row
                    // deliberately counted as 0 therefore lists as uncounted.
                    query = query.Where((d, g) => d.AfterQuantity > 0);
                    break;
                case "uncounted":
                    query = query.Where((d, g) => d.AfterQuantity == 0);
                    break;
                case "difference":
                    // Difference compares actual to book quantity. A row with book 10 and actual 8
                    // is included, and so is an untouched row with book 5 and actual 0, since 0
                    // differs from 5.
                    query = query.Where((d, g) => d.AfterQuantity != d.PreQuantity);
                    break;
            }

            // Ordering by Index keeps row positions stable across pages. Count(out total) is taken
            // before Page, so total is the filtered count across all pages.
            var q = query
                .OrderBy((d, g) => d.Index)
                .Count(out var total)
                .Page(pageIndex, pageSize);

            // Projects the whole detail entity plus selected goods columns; Factory is fetched but
            // not copied into the item below.
            var details = await q.ToListAsync((d, g) => new
            {
                Detail = d,
                GoodName = g.GoodName,
                GoodBarCode = g.GoodBarCode,
                Spec = g.Spec,
                Unit = g.Unit,
                Factory = g.Factory,
            });

            // The mapping fills null goods fields from the left join with empty strings.
            var result = details.Select(r => new MobileInventoryItem
            {
                Id = r.Detail.Id.ToString(),
                GoodCode = r.Detail.GoodCode ?? "",
                GoodName = r.GoodName ?? "",
                GoodBarCode = r.GoodBarCode ?? "",
                Spec = r.Spec ?? "",
                Unit = r.Unit ?? r.Detail.TradingUnit ?? "",
                SystemQty = r.Detail.PreQuantity,
                ActualQty = r.Detail.AfterQuantity,
                IsCounted = r.Detail.AfterQuantity > 0,
            }).ToList();

            return Ok(new MobileApiResult<MobilePagedData<MobileInventoryItem>>
            {
                Code = 200,
                Data = new MobilePagedData<MobileInventoryItem>
                {
                    Total = (int)total,
                    Items = result,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                },
            });
        }
        catch (Exception ex)
        {
            // Logs the order id with the exception before returning the Code 500 body.
            Logger.LogError(ex, "MobileInventory.GetItems failed. Id={Id}", id);
            return Ok(new MobileApiResult { Code = 500, Message = $"获取失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取盘点单详情（含明细，旧接口）
    /// </summary>
    [HttpGet("_legacy/{id}")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public IActionResult GetDetailLegacy(string id)
    {
        // Older endpoint that returns the header and every detail row in one response, without
        // paging or filters.
        try
        {
            var tenantId = CurrentUser.TenantId;
            var main = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .First();

            if (main == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });
            }

            // Loads all detail rows of the order; the tenant was checked on the header above.
            var details = OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                .Where(d => d.OrderNo == main.OrderNo)
                .ToList();

            // Collects distinct non-empty goods codes so the goods records come back in one IN
            // query instead of one query per row.
            var goodCodes = details
                .Select(d => d.GoodCode)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList()!;

            var goodsMap = new Dictionary<string, GoodsBaseinfoEntity>();
            // With no codes the goods query is skipped and the map stays empty.
            if (goodCodes.Any())
            {
                var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId)
                    .Where(g => goodCodes.Contains(g.GoodCode!))
                    .ToList();
                foreach (var g in goods)
                {
                    // Keyed by goods code; if two goods records share a code, the later one
                    // overwrites the earlier.
                    goodsMap[g.GoodCode!] = g;
                }
            }

            var result = new MobileInventoryDetail
            {
                OrderInfo = new MobileInventoryMain
                {
                    Id = main.Id.ToString(),
                    OrderNo = main.OrderNo ?? "",
                    InventoryType = main.InventoryType ?? "",
                    ResponsiblePersonName = main.ResponsiblePersonName ?? "",
                    Status = (int)main.InventoryStatus,
                    StatusName = GetStatusName(main.InventoryStatus),
                    CreateTime = main.CreationTime,
                    Remark = main.Remark ?? "",
                },
                Details = details.Select(d =>
                {
                    // A null code looks up "" and misses, leaving g null, so the row is returned
                    // with empty goods fields.
                    goodsMap.TryGetValue(d.GoodCode ?? "", out var g);
                    // Unlike GetItems, Unit has no fallback to the detail's own unit, and
                    // IsCounted is left at its default.
                    return new MobileInventoryItem
                    {
                        Id = d.Id.ToString(),
                        GoodCode = d.GoodCode ?? "",
                        GoodName = g?.GoodName ?? "",
                        GoodBarCode = g?.GoodBarCode ?? "",
                        Spec = g?.Spec ?? "",
                        Unit = g?.Unit ?? "",
                        SystemQty = d.PreQuantity,
                        ActualQty = d.AfterQuantity,
                    };
                }).ToList(),
            };

            return Ok(new MobileApiResult<MobileInventoryDetail> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            // Any exception here becomes a Code 500 body carrying the message, without logging.
            return Ok(new MobileApiResult { Code = 500, Message = $"获取失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 创建盘点单（全盘导入全部商品档案）
    /// </summary>
    [HttpPost("create")]
    public async Task<IActionResult> Create([FromBody] MobileCreateInventoryRequest request,
        [FromServices] ISchedulerFactory schedulerFactory)
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            // Order number is "PD", then the 14-digit local time to the second, then
            // Random.Next(100, 999). That gives 100 to 998, since the upper bound is exclusive.
            // Two orders in the same second differ only in that part.
            var orderNo = $"PD{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";
            // An anonymous caller yields an empty user id rather than null.
            var userId = CurrentUser.Id?.ToString() ?? "";
            // The responsible person defaults to the caller when the request leaves it blank; the
            // name falls back the same way.
            var responsiblePersonId = string.IsNullOrEmpty(request.ResponsiblePersonId) ? userId : request.ResponsiblePersonId;
            var responsiblePersonName = !string.IsNullOrEmpty(request.ResponsiblePersonName)
                ? request.ResponsiblePersonName
                : (CurrentUser.UserName ?? "");

            // New orders start directly in Counting with audit Pending, so quantities can be
            // entered at once. Supplier and auditor fields are stored as empty strings, not null.
            var entity = new TradeInventoryMainEntity
            {
                Id = Guid.NewGuid(),
                OrderNo = orderNo,
                InventoryType = string.IsNullOrEmpty(request.InventoryType) ? "全盘" : request.InventoryType,
                ResponsiblePersonId = responsiblePersonId,
                ResponsiblePersonName = responsiblePersonName,
                InventoryStatus = InventoryStatus.Counting,
                InventoryStartTime = DateTime.Now,
                Remark = request.Remark ?? "",
                TenantId = tenantId,
                OrderTime = DateTime.Now,
                SupplierId = "",
                AuditorId = "",
                AuditRemark = "",
                AuditStatus = Models.Common.Enums.AuditStatus.Pending,
            };

            // The id is kept before saving because it is needed after the transaction for the job
            // data and the response.
            var newId = entity.Id;
            // Full inventory depends on the type text. A request that omits InventoryType is
            // defaulted to it above, so omitting the type creates a full inventory.
            var isFullInventory = entity.InventoryType == "全盘";

            // 全盘单：判断是否走后台分发
            var totalGoods = 0L;
            if (isFullInventory)
            {
                // Counts non-deleted goods of the tenant to choose between inline and background
                // filling; other inventory types skip the query and keep 0.
                totalGoods = await OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.IsDeleted == false)
                    .CountAsync();
            }

            // The threshold is strictly greater than 1000: 1000 goods are filled inline, while
            // 1001 go to the background job.
            var isAsyncExpansion = isFullInventory && totalGoods > 1000;
            if (isAsyncExpansion)
            {
                // Pending and 0 are saved with the header, so the progress endpoint has a value to
                // report before the job runs.
                entity.ExpansionStatus = "Pending";
                entity.ExpansionProgress = 0;
            }

            List<TradeInventoryDetailEntity>? detailEntities = null;
            // Inline branch, used only for full inventories of up to 1000 goods; other types get
            // no detail rows from this method.
            if (isFullInventory && !isAsyncExpansion)
            {
                // 同步分支：1000 行以下，直接一次性查询+插入
                var goods = await OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.IsDeleted == false)
                    .ToListAsync();

                // With no goods the list stays null and only the header is inserted.
                if (goods.Count > 0)
                {
                    // Each row snapshots the current stock as the book quantity and starts with
                    // actual 0. Index runs 1, 2, 3 in load order, and both prices take
                    // LastBuyinPrice.
                    detailEntities = goods.Select((g, idx) => new TradeInventoryDetailEntity
                    {
                        Id = Guid.NewGuid(),
                        OrderNo = orderNo,
                        GoodCode = g.GoodCode ?? "",
                        BatchNo = "",
                        PreQuantity = g.StockQuantity,
                        AfterQuantity = 0,
                        TenantId = tenantId,
                        Price = g.LastBuyinPrice,
                        TotalAmt = 0,
                        CostPrice = g.LastBuyinPrice,
                        SupplierId = "",
                        Index = idx + 1,
                        MftDateEx = "",
                        UsefulDateEx = "",
                        TradingUnit = g.Unit ?? "",
                        WarehouseId = g.DefaultWarehouseId ?? "",
                    }).ToList();
                }
            }

            // One unit of work so the header and its rows are committed together or not at all.
            using var uow = OrmDb.Instance.Fsql.CreateUnitOfWork();

            try
            {
                // The header goes in first, inside the transaction the unit of work starts.
                await uow.Orm.Insert(entity).WithTransaction(uow.GetOrBeginTransaction()).ExecuteAffrowsAsync();

                if (detailEntities != null && detailEntities.Count > 0)
                {
                    // Inserts in batches of 500 on the same transaction: 950 rows become one batch
                    // of 500 and one of 450.
                    foreach (var chunk in detailEntities.Chunk(500))
                    {
                        await uow.Orm.Insert(chunk).WithTransaction(uow.GetOrBeginTransaction()).ExecuteAffrowsAsync();
                    }
                }

                // Commit happens before any job is scheduled, so the job can find the header.
                uow.Commit();
            }
            catch
            {
                // Rolls back, then rethrows to the outer catch, which logs and returns Code 500.
                uow.Rollback();
                throw;
            }

            // 走后台分发：派发 InventoryFullExpansionJob
            if (isAsyncExpansion)
            {
                // Scheduling happens only after the commit. The job data carries the main id,
                // tenant and order number, which the job needs to fill the rows.
                try
                {
                    var scheduler = await schedulerFactory.GetScheduler();
                    // The trigger targets an existing job key, so Quartz needs a job already
                    // stored under that name. The trigger identity is derived from the main id,
                    // which makes it unique per order.
                    var trigger = TriggerBuilder.Create()
                        .ForJob(new JobKey("InventoryFullExpansionJob"))
                        .WithIdentity($"inv-expansion-{newId}")
                        .UsingJobData("MainId", newId.ToString())
                        .UsingJobData("TenantId", tenantId)
                        .UsingJobData("OrderNo", orderNo)
                        .StartNow()
                        .Build();
                    await scheduler.ScheduleJob(trigger);
                }
                catch (Exception schedEx)
                {
                    // A scheduling failure does not fail the request. The header is marked Failed,
                    // and the response below still reports success with IsAsyncExpansion true.
                    Logger.LogError(schedEx, "Schedule InventoryFullExpansionJob failed. MainId={MainId}", newId);
                    await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
                        .Set(m => m.ExpansionStatus, "Failed")
                        .Where(m => m.Id == newId)
                        .ExecuteAffrowsAsync();
                }
            }

            // TotalGoods is the counted goods when filled in the background, the inserted row
            // count when filled inline, and 0 for non-full types.
            return Ok(new MobileApiResult<MobileCreateInventoryResult>
            {
                Code = 200,
                Message = isAsyncExpansion ? "主单已建，商品较多正在后台展开" : "创建成功",
                Data = new MobileCreateInventoryResult
                {
                    Id = newId.ToString(),
                    TotalGoods = isAsyncExpansion ? (int)totalGoods : (detailEntities?.Count ?? 0),
                    IsAsyncExpansion = isAsyncExpansion,
                },
            });
        }
        catch (Exception ex)
        {
            // Logs the tenant with the exception; the client sees Code 500 with the message and
            // null data.
            Logger.LogError(ex, "MobileInventory.Create failed. TenantId={TenantId}", CurrentUser.TenantId);
            return Ok(new MobileApiResult<MobileCreateInventoryResult>
            {
                Code = 500,
                Message = $"创建盘点单失败：{ex.Message}",
                Data = null,
            });
        }
    }

    /// <summary>
    /// 更新盘点明细实盘数量
    /// </summary>
    [HttpPost("update-count")]
    public IActionResult UpdateCount([FromBody] MobileUpdateCountRequest request)
    {
        try
        {
            // The detail id must parse as a Guid; anything else gets Code 400 before any query.
            if (!Guid.TryParse(request.DetailId, out var detailGuid))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "无效的明细ID" });
            }

            var tenantId = CurrentUser.TenantId;
            // Tenant-scoped lookup, so details of other tenants answer 404.
            var detail = OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                .Where(d => d.Id == detailGuid && d.TenantId == tenantId)
                .First();

            if (detail == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点明细不存在" });
            }

            // The header is found through the detail's order number so its status can be checked.
            var main = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.OrderNo == detail.OrderNo && m.TenantId == tenantId)
                .First();

            // Edits are allowed only in Draft or Counting. When no header matches, the check is
            // skipped and the update still runs.
            if (main != null && main.InventoryStatus != InventoryStatus.Draft && main.InventoryStatus != InventoryStatus.Counting)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "该盘点单已提交或已审核，不能再修改实盘数量" });
            }

            // Writes the quantity as sent, 0 included, and sets CountStatus to Counted.
            OrmDb.Instance.Fsql.Update<TradeInventoryDetailEntity>()
                .Set(d => d.AfterQuantity, request.ActualQty)
                .Set(d => d.CountStatus, CountStatus.Counted)
                .Where(d => d.Id == detailGuid && d.TenantId == tenantId)
                .ExecuteAffrows();

            // Code 200 with a plain message; no data is returned.
            return Ok(new MobileApiResult { Code = 200, Message = "更新成功" });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.UpdateCount failed.");
            // The client gets a generic message while the exception goes to the log.
            return Ok(new MobileApiResult { Code = 500, Message = "更新失败，请稍后重试" });
        }
    }

    /// <summary>
    /// 提交盘点单
    /// </summary>
    [HttpPost("{id}/submit")]
    public IActionResult Submit(string id)
    {
        try
        {
            // Unlike the read endpoints, submit parses the id as a Guid and answers 400 when it is
            // not one.
            if (!Guid.TryParse(id, out var mainGuid))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "无效的单据ID" });
            }

            var tenantId = CurrentUser.TenantId;
            // Tenant-scoped lookup of the header by its parsed Guid.
            var main = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id == mainGuid && m.TenantId == tenantId)
                .First();

            if (main == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });
            }

            // Only Draft or Counting can be submitted; a second submit gets Code 400.
            if (main.InventoryStatus != InventoryStatus.Draft && main.InventoryStatus != InventoryStatus.Counting)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "该盘点单已提交或已审核，无需重复提交" });
            }

            // Moving to Submitted is what closes the order: UpdateCount, adding new scan rows and
            // the modifying AI actions check for this state.
            OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
                .Set(m => m.InventoryStatus, InventoryStatus.Submitted)
                .Where(m => m.Id == mainGuid && m.TenantId == tenantId)
                .ExecuteAffrows();

            return Ok(new MobileApiResult { Code = 200, Message = "提交成功" });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.Submit failed.");
            // Generic failure message for the client; the exception itself goes to the log.
            return Ok(new MobileApiResult { Code = 500, Message = "提交失败，请稍后重试" });
        }
    }

    /// <summary>
    /// 扫码匹配商品（支持精确匹配和模糊搜索）
    /// </summary>
    [HttpGet("{id}/scan")]
    public async Task<IActionResult> ScanForInventory(string id, [FromQuery] string barcode)
    {
        try
        {
            // A blank barcode is rejected before any lookup.
            if (string.IsNullOrWhiteSpace(barcode))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "条码不能为空" });
            }

            var tenantId = CurrentUser.TenantId;
            // The trimmed code is used for every lookup step below.
            var code = barcode.Trim();

            // The id is matched as text against the stored Guid, as in GetDetail.
            var main = OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .First();

            if (main == null)
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });

            // 匹配顺序：
            // 1. 20位及以上纯数字（追溯码）反查
            // 2. 条码（GoodBarCode）或商品编码（GoodCode）精确匹配
            // 3. 名称/编码模糊搜索
            GoodsBaseinfoEntity? goods = null;

            // 步骤1：追溯码反查（20位及以上纯数字）
            if (code.Length >= 20 && System.Text.RegularExpressions.Regex.IsMatch(code, @"^\d+$"))
            {
                // Trace-code step for codes of 20 or more digits, with up to 5 results. One match
                // is used directly, several return a candidate list, and none falls through to the
                // exact match.
                var traceMatches = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(code, 5);
                if (traceMatches.Count == 1)
                {
                    goods = traceMatches[0];
                }
                else if (traceMatches.Count > 1)
                {
                    // 追溯码反查到多个候选，返回候选清单让用户确认
                    var candidates = traceMatches.Select(g => new MobileGoodsInfo
                    {
                        Id = g.Id.ToString(),
                        GoodCode = g.GoodCode ?? "",
                        GoodName = g.GoodName ?? "",
                        ProductName = g.ProductName ?? "",
                        GoodBarCode = g.GoodBarCode ?? "",
                        Spec = g.Spec ?? "",
                        Unit = g.Unit ?? "",
                        Factory = g.Factory ?? "",
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                    }).ToList();
                    // Code 2001 marks a candidate list, so the client can tell it apart from a
                    // match (200) and a miss (404). Nothing is written to the order.
                    return Ok(new MobileApiResult<MobileScanResult>
                    {
                        Code = 2001, // 多结果标记
                        Message = $"追溯码匹配到 {traceMatches.Count} 个候选商品，请选择",
                        Data = new MobileScanResult
                        {
                            ResultType = "multiple",
                            Candidates = candidates,
                        },
                    });
                }
            }

            // 步骤2：精确匹配（条码或编码）
            if (goods == null)
            {
                // Exact match on barcode or goods code within the tenant; if several records
                // match, First takes one of them.
                goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId)
                    .Where(g => g.GoodBarCode == code || g.GoodCode == code)
                    .First();
            }

            // 步骤3：模糊搜索（名称/编码）
            if (goods == null)
            {
                // Keyword search with up to 10 results. None returns not_found, several return
                // candidates, and exactly one goes on to be added.
                var fuzzyMatches = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(code, 10);

                if (fuzzyMatches.Count == 0)
                {
                    return Ok(new MobileApiResult<MobileScanResult>
                    {
                        Code = 404,
                        Message = "未找到商品，请检查编码或切换搜索方式",
                        Data = new MobileScanResult { ResultType = "not_found" },
                    });
                }

                if (fuzzyMatches.Count > 1)
                {
                    var candidates = fuzzyMatches.Select(g => new MobileGoodsInfo
                    {
                        Id = g.Id.ToString(),
                        GoodCode = g.GoodCode ?? "",
                        GoodName = g.GoodName ?? "",
                        ProductName = g.ProductName ?? "",
                        GoodBarCode = g.GoodBarCode ?? "",
                        Spec = g.Spec ?? "",
                        Unit = g.Unit ?? "",
                        Factory = g.Factory ?? "",
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                    }).ToList();

                    return Ok(new MobileApiResult<MobileScanResult>
                    {
                        Code = 2001,
                        Message = $"找到 {fuzzyMatches.Count} 个候选商品，请选择",
                        Data = new MobileScanResult
                        {
                            ResultType = "multiple",
                            Candidates = candidates,
                        },
                    });
                }

                goods = fuzzyMatches[0]; // 唯一匹配，继续后续添加流程
            }

            // 先查本单是否已存在该商品（去重）
            var existing = OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                .Where(d => d.OrderNo == main.OrderNo && d.GoodCode == goods.GoodCode)
                .First();

            // Deduplicates on order number and goods code. A row that already exists is returned
            // unchanged, even after submit, because the status check below applies only to adding.
            if (existing == null)
            {
                // New rows may be added only in Draft or Counting.
                if (main.InventoryStatus != InventoryStatus.Draft && main.InventoryStatus != InventoryStatus.Counting)
                    return Ok(new MobileApiResult { Code = 400, Message = "该盘点单已提交或已审核，不能再添加商品" });

                // 不存在则新增明细
                var maxIndex = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                    .Where(d => d.OrderNo == main.OrderNo)
                    .MaxAsync(d => (int?)d.Index);

                // Index is one past the current highest, so an empty order gets 1. The row is
                // flagged Counted while its quantity is still 0, so GetItems shows it as uncounted
                // until a quantity is entered.
                existing = new TradeInventoryDetailEntity
                {
                    Id = Guid.NewGuid(),
                    OrderNo = main.OrderNo!,
                    GoodCode = goods.GoodCode ?? "",
                    BatchNo = "",
                    PreQuantity = goods.StockQuantity,
                    AfterQuantity = 0,
                    TenantId = tenantId,
                    Price = goods.LastBuyinPrice,
                    TotalAmt = 0,
                    CostPrice = goods.LastBuyinPrice,
                    SupplierId = "",
                    Index = (maxIndex ?? 0) + 1,
                    MftDateEx = "",
                    UsefulDateEx = "",
                    TradingUnit = goods.Unit ?? "",
                    CountStatus = CountStatus.Counted,
                };
                OrmDb.Instance.Fsql.Insert(existing).ExecuteAffrows();
            }

            // Response row built from the goods record and the detail, whether the detail was
            // found or just created.
            var detail = new MobileInventoryItem
            {
                Id = existing.Id.ToString(),
                GoodCode = goods.GoodCode ?? "",
                GoodName = goods.GoodName ?? "",
                GoodBarCode = goods.GoodBarCode ?? "",
                Spec = goods.Spec ?? "",
                Unit = goods.Unit ?? "",
                SystemQty = existing.PreQuantity,
                ActualQty = existing.AfterQuantity,
            };

            return Ok(new MobileApiResult<MobileScanResult>
            {
                Code = 200,
                Data = new MobileScanResult { ResultType = "matched", Item = detail },
            });
        }
        catch (Exception ex)
        {
            // Logs both the order id and the scanned text with the exception.
            Logger.LogError(ex, "MobileInventory.ScanForInventory failed. Id={Id}, barcode={Barcode}", id, barcode);
            return Ok(new MobileApiResult { Code = 500, Message = $"扫码失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 手动搜索商品（用于商品搜索功能，支持名称/编码/条码模糊搜索）
    /// </summary>
    [HttpGet("goods/search")]
    public async Task<IActionResult> SearchGoods(
        [FromQuery] string keyword,
        [FromQuery] int limit = 20)
    {
        try
        {
            // A blank keyword gives an empty successful list rather than an error, so
            // search-as-you-type clients can clear results.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return Ok(new MobileApiResult<List<MobileGoodsInfo>> { Code = 200, Data = new List<MobileGoodsInfo>() });
            }

            // The limit is passed through unchanged.
            var goods = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(keyword, limit);

            var result = goods.Select(g => new MobileGoodsInfo
            {
                Id = g.Id.ToString(),
                GoodCode = g.GoodCode ?? "",
                GoodName = g.GoodName ?? "",
                ProductName = g.ProductName ?? "",
                GoodBarCode = g.GoodBarCode ?? "",
                Spec = g.Spec ?? "",
                Unit = g.Unit ?? "",
                Factory = g.Factory ?? "",
                SalePrice = g.SalePrice,
                StockQuantity = g.StockQuantity,
            }).ToList();

            return Ok(new MobileApiResult<List<MobileGoodsInfo>> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.SearchGoods failed. keyword={Keyword}", keyword);
            // Even on failure Data is an empty list, so the client can bind the same shape.
            return Ok(new MobileApiResult<List<MobileGoodsInfo>> { Code = 500, Message = $"搜索失败: {ex.Message}", Data = new List<MobileGoodsInfo>() });
        }
    }

    /// <summary>
    /// 根据条码/编码查询商品（老接口，保持兼容）
    /// </summary>
    [HttpGet("goods/barcode/{barcode}")]
    public IActionResult GetGoodsByBarcode(string barcode)
    {
        try
        {
            var tenantId = CurrentUser.TenantId;

            // The barcode is used untrimmed and exactly, with no trace-code or fuzzy step and no
            // link to any order.
            var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.GoodBarCode == barcode || g.GoodCode == barcode)
                .First();

            if (goods == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在" });
            }

            var result = new MobileGoodsInfo
            {
                Id = goods.Id.ToString(),
                GoodCode = goods.GoodCode ?? "",
                GoodName = goods.GoodName ?? "",
                ProductName = goods.ProductName ?? "",
                GoodBarCode = goods.GoodBarCode ?? "",
                Spec = goods.Spec ?? "",
                Unit = goods.Unit ?? "",
                Factory = goods.Factory ?? "",
                SalePrice = goods.SalePrice,
                StockQuantity = goods.StockQuantity,
            };

            return Ok(new MobileApiResult<MobileGoodsInfo> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// AI 指令接口：解析自然语言并执行（添加商品/改实盘/恢复账面/移除商品/切换筛选）。
    /// </summary>
    [HttpPost("{id}/ai-command")]
    public async Task<IActionResult> AiCommand(string id, [FromBody] AiCommandRequest request)
    {
        // Checked before the try block: a missing body or blank text returns 400 with a result
        // DTO, so the client always gets an ActionType.
        if (request == null || string.IsNullOrWhiteSpace(request.Text))
            return Ok(new MobileApiResult<AiCommandResultDto> { Code = 400, Message = "指令为空", Data = new AiCommandResultDto { Success = false, Message = "指令为空", ActionType = "Unknown" } });

        try
        {
            var tenantId = CurrentUser.TenantId;
            // Tenant-scoped header lookup; the id is compared as text.
            var main = await OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .FirstAsync();
            if (main == null)
                return Ok(new MobileApiResult<AiCommandResultDto> { Code = 404, Message = "盘点单不存在", Data = new AiCommandResultDto { Success = false, Message = "盘点单不存在", ActionType = "Unknown" } });

            // The client's current rows (position, code, name) are given to the parser so it can
            // resolve references such as a row number; a null list becomes empty.
            var parser = new InventoryAiCommandParser();
            var goodsCtx = (request.CurrentDetails ?? new List<AiGoodsContext>())
                .Select(c => new InventoryAiGoodsContext { RowIndex = c.RowIndex, GoodCode = c.GoodCode, GoodName = c.GoodName })
                .ToList();
            var action = parser.Parse(request.Text, goodsCtx);

            // The pattern groups the four actions that change rows, and the status test applies
            // only to them. Filter and unrecognised actions still answer on submitted orders.
            if (action.Type is InventoryAiActionType.AddGoods or InventoryAiActionType.UpdateActualQty or InventoryAiActionType.ActuToBook or InventoryAiActionType.DeleteItem
                && main.InventoryStatus != InventoryStatus.Draft && main.InventoryStatus != InventoryStatus.Counting)
                return Ok(new MobileApiResult<AiCommandResultDto> { Code = 400, Message = "该盘点单已提交或已审核，不能再修改", Data = new AiCommandResultDto { Success = false, Message = "该盘点单已提交或已审核，不能再修改", ActionType = action.Type.ToString() } });

            switch (action.Type)
            {
                case InventoryAiActionType.AddGoods:
                {
                    // The parser's own error text is shown when it found no goods name.
                    if (string.IsNullOrEmpty(action.GoodsKeyword))
                        return Ok(new MobileApiResult<AiCommandResultDto> { Code = 200, Data = new AiCommandResultDto { Success = false, Message = action.ErrorMessage ?? "未识别到商品名", ActionType = action.Type.ToString() } });

                    // Searches up to 5 goods for the parsed name.
                    var matches = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(action.GoodsKeyword, 5);
                    if (matches.Count == 0)
                        return Ok(new MobileApiResult<AiCommandResultDto> { Code = 200, Data = new AiCommandResultDto { Success = false, Message = $"未找到 \"{action.GoodsKeyword}\" 相关商品", ActionType = action.Type.ToString() } });

                    // Several matches write nothing; the candidates go back with Success false,
                    // and the client adds the chosen one by hand.
                    if (matches.Count > 1)
                    {
                        var candidates = matches.Select(g => new MobileGoodsInfo
                        {
                            Id = g.Id.ToString(),
                            GoodCode = g.GoodCode ?? "",
                            GoodName = g.GoodName ?? "",
                            ProductName = g.ProductName ?? "",
                            GoodBarCode = g.GoodBarCode ?? "",
                            Spec = g.Spec ?? "",
                            Unit = g.Unit ?? "",
                            Factory = g.Factory ?? "",
                            SalePrice = g.SalePrice,
                            StockQuantity = g.StockQuantity,
                        }).ToList();
                        return Ok(new MobileApiResult<AiCommandResultDto>
                        {
                            Code = 200,
                            Data = new AiCommandResultDto
                            {
                                Success = false,
                                Message = $"找到 {matches.Count} 个候选，请选择后手动添加",
                                ActionType = action.Type.ToString(),
                                Candidates = candidates,
                            },
                        });
                    }

                    // Exactly one match: the same dedup rule as scanning, by order number and
                    // goods code.
                    var goods = matches[0];
                    // 复用 Scan 逻辑：去重
                    var existing = OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                        .Where(d => d.OrderNo == main.OrderNo && d.GoodCode == goods.GoodCode)
                        .First();
                    // A missing quantity is treated as 0.
                    var newQty = action.Quantity ?? 0;
                    if (existing == null)
                    {
                        // The new row is Counted only when a positive quantity came with the
                        // command; otherwise it waits as Uncounted.
                        existing = new TradeInventoryDetailEntity
                        {
                            Id = Guid.NewGuid(),
                            OrderNo = main.OrderNo!,
                            GoodCode = goods.GoodCode ?? "",
                            BatchNo = "",
                            PreQuantity = goods.StockQuantity,
                            AfterQuantity = newQty,
                            TenantId = tenantId,
                            Price = goods.LastBuyinPrice,
                            TotalAmt = 0,
                            CostPrice = goods.LastBuyinPrice,
                            SupplierId = "",
                            Index = 0,
                            MftDateEx = "",
                            UsefulDateEx = "",
                            TradingUnit = goods.Unit ?? "",
                            CountStatus = newQty > 0 ? CountStatus.Counted : CountStatus.Uncounted,
                        };
                        await OrmDb.Instance.Fsql.Insert(existing).ExecuteAffrowsAsync();
                    }
                    else if (newQty > 0)
                    {
                        // An existing row is updated only for a positive quantity; with 0 it is
                        // left as it was and simply returned.
                        await OrmDb.Instance.Fsql.Update<TradeInventoryDetailEntity>()
                            .Set(d => d.AfterQuantity, newQty)
                            .Set(d => d.CountStatus, CountStatus.Counted)
                            .Where(d => d.Id == existing.Id)
                            .ExecuteAffrowsAsync();
                        // The local copy is updated so the response shows the new value without a
                        // re-read.
                        existing.AfterQuantity = newQty;
                    }

                    var item = new MobileInventoryItem
                    {
                        Id = existing.Id.ToString(),
                        GoodCode = goods.GoodCode ?? "",
                        GoodName = goods.GoodName ?? "",
                        GoodBarCode = goods.GoodBarCode ?? "",
                        Spec = goods.Spec ?? "",
                        Unit = goods.Unit ?? "",
                        SystemQty = existing.PreQuantity,
                        ActualQty = existing.AfterQuantity,
                    };
                    // The message differs depending on whether a quantity was recorded or still
                    // needs to be entered.
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = true,
                            Message = newQty > 0 ? $"已添加 {goods.GoodName}，实盘 {newQty}" : $"已添加 {goods.GoodName}，请录入实盘数量",
                            ActionType = action.Type.ToString(),
                            Item = item,
                        },
                    });
                }

                case InventoryAiActionType.UpdateActualQty:
                {
                    // A quantity is required; otherwise the parser's error or a default message is
                    // returned.
                    if (!action.Quantity.HasValue)
                        return Ok(new MobileApiResult<AiCommandResultDto> { Code = 200, Data = new AiCommandResultDto { Success = false, Message = action.ErrorMessage ?? "无法解析数量", ActionType = action.Type.ToString() } });

                    // 按行号查；行号从 1 开始，对应按 Index 排序后的位置
                    TradeInventoryDetailEntity? target = null;
                    // Row numbers are 1-based over the Index order. RowIndex 3 picks rows[2]; 0 or
                    // a number past the end leaves target null, and the keyword is tried next.
                    if (action.RowIndex != null)
                    {
                        // Loads every row of the order to pick one by position.
                        var rows = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                            .Where(d => d.OrderNo == main.OrderNo)
                            .OrderBy(d => d.Index)
                            .ToListAsync();
                        var idx = action.RowIndex!.Value - 1;
                        if (idx >= 0 && idx < rows.Count)
                            target = rows[idx];
                    }
                    if (target == null && !string.IsNullOrEmpty(action.GoodsKeyword))
                    {
                        // Keyword match on goods code, exact or as a substring; the first matching
                        // row is used.
                        target = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                            .Where(d => d.OrderNo == main.OrderNo && (d.GoodCode == action.GoodsKeyword || d.GoodCode.Contains(action.GoodsKeyword!)))
                            .FirstAsync();
                    }
                    // The message cites the row number even when the keyword lookup was the one
                    // that failed.
                    if (target == null)
                        return Ok(new MobileApiResult<AiCommandResultDto> { Code = 200, Data = new AiCommandResultDto { Success = false, Message = $"行号 {action.RowIndex} 超出范围或未找到商品", ActionType = action.Type.ToString() } });

                    // Sets the quantity and marks the row Counted.
                    await OrmDb.Instance.Fsql.Update<TradeInventoryDetailEntity>()
                        .Set(d => d.AfterQuantity, action.Quantity!.Value)
                        .Set(d => d.CountStatus, CountStatus.Counted)
                        .Where(d => d.Id == target.Id)
                        .ExecuteAffrowsAsync();
                    target.AfterQuantity = action.Quantity!.Value;

                    // Only code and quantities are filled; name, barcode and spec are left at
                    // their defaults.
                    var item = new MobileInventoryItem
                    {
                        Id = target.Id.ToString(),
                        GoodCode = target.GoodCode ?? "",
                        SystemQty = target.PreQuantity,
                        ActualQty = target.AfterQuantity,
                    };
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = true,
                            Message = $"已将 {target.GoodCode} 实盘设为 {action.Quantity}",
                            ActionType = action.Type.ToString(),
                            Item = item,
                        },
                    });
                }

                case InventoryAiActionType.ActuToBook:
                {
                    // One raw SQL statement over all non-deleted rows of this order and tenant
                    // copies the book quantity into the actual quantity. The affected count is
                    // reported in the message.
                    var by = await OrmDb.Instance.Fsql.Ado.ExecuteNonQueryAsync(
    "UPDATE qwx_trd_inventorylist SET AfterQuantity = PreQuantity, CountStatus = 1 WHERE OrderNo = ?orderNo AND TenantId = ?tenantId AND IsDeleted = 0",
    new { orderNo = main.OrderNo!, tenantId });
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = true,
                            Message = $"已将所有商品实盘数量设为账面数量（{by} 条）",
                            ActionType = action.Type.ToString(),
                        },
                    });
                }

                case InventoryAiActionType.DeleteItem:
                {
                    // Rows are resolved as in the update action, except the keyword fallback uses
                    // only a substring match on the goods code.
                    TradeInventoryDetailEntity? delTarget = null;
                    if (action.RowIndex != null)
                    {
                        var rows = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                            .Where(d => d.OrderNo == main.OrderNo)
                            .OrderBy(d => d.Index)
                            .ToListAsync();
                        var idx = action.RowIndex!.Value - 1;
                        if (idx >= 0 && idx < rows.Count)
                            delTarget = rows[idx];
                    }
                    if (delTarget == null && !string.IsNullOrEmpty(action.GoodsKeyword))
                    {
                        delTarget = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                            .Where(d => d.OrderNo == main.OrderNo && d.GoodCode.Contains(action.GoodsKeyword!))
                            .FirstAsync();
                    }
                    // If neither the row number nor the keyword finds a row, the parser's error or
                    // a default message comes back with Success false.
                    if (delTarget == null)
                        return Ok(new MobileApiResult<AiCommandResultDto> { Code = 200, Data = new AiCommandResultDto { Success = false, Message = action.ErrorMessage ?? "未找到匹配的商品", ActionType = action.Type.ToString() } });

                    // Soft delete: the row is flagged IsDeleted rather than removed.
                    await OrmDb.Instance.Fsql.Update<TradeInventoryDetailEntity>()
                        .Set(d => d.IsDeleted, true)
                        .Where(d => d.Id == delTarget.Id)
                        .ExecuteAffrowsAsync();

                    // DeletedItemId lets the client drop the row from its list without reloading.
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = true,
                            Message = $"已移除商品 {delTarget.GoodCode}",
                            ActionType = action.Type.ToString(),
                            DeletedItemId = delTarget.Id.ToString(),
                        },
                    });
                }

                // No database work; the parsed filter key is echoed so the client can switch its
                // own view.
                case InventoryAiActionType.Filter:
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = true,
                            Message = $"已切换筛选: {action.FilterKey}",
                            ActionType = action.Type.ToString(),
                            FilterKey = action.FilterKey,
                        },
                    });

                // Unrecognised commands answer Code 200 with Success false and the parser's
                // message when it has one.
                default:
                    return Ok(new MobileApiResult<AiCommandResultDto>
                    {
                        Code = 200,
                        Data = new AiCommandResultDto
                        {
                            Success = false,
                            Message = action.ErrorMessage ?? "未识别的指令",
                            ActionType = action.Type.ToString(),
                        },
                    });
            }
        }
        catch (Exception ex)
        {
            // request?.Text keeps the log call from throwing when building the log line.
            Logger.LogError(ex, "MobileInventory.AiCommand failed. Id={Id}, Text={Text}", id, request?.Text);
            // Failure is returned in the DTO shape with ActionType "Error", so clients can handle
            // it like the other outcomes.
            return Ok(new MobileApiResult<AiCommandResultDto> { Code = 500, Message = $"执行失败: {ex.Message}", Data = new AiCommandResultDto { Success = false, Message = ex.Message, ActionType = "Error" } });
        }
    }

    /// <summary>
    /// 根据追溯码查询商品
    /// </summary>
    [HttpGet("trace/{traceCode}")]
    public async Task<IActionResult> QueryByTraceCode(string traceCode, [FromServices] AliHealthBlazorApiService aliHealthApi)
    {
        try
        {
            // A blank trace code is rejected before any lookup.
            if (string.IsNullOrWhiteSpace(traceCode))
                return Ok(new MobileApiResult { Code = 400, Message = "追溯码不能为空" });

            var code = traceCode.Trim();

            // 步骤1：本地追溯码搜索
            var traceMatches = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(code, 5);
            // Any local hit answers at once, and when several match only the first is returned.
            if (traceMatches.Count > 0)
            {
                var g = traceMatches[0];
                return Ok(new MobileApiResult<MobileGoodsInfo>
                {
                    Code = 200,
                    Data = new MobileGoodsInfo
                    {
                        Id = g.Id.ToString(),
                        GoodCode = g.GoodCode ?? "",
                        GoodName = g.GoodName ?? "",
                        ProductName = g.ProductName ?? "",
                        GoodBarCode = g.GoodBarCode ?? "",
                        Spec = g.Spec ?? "",
                        Unit = g.Unit ?? "",
                        Factory = g.Factory ?? "",
                        SalePrice = g.SalePrice,
                        StockQuantity = g.StockQuantity,
                    }
                });
            }

            // 步骤2：本地没匹配到 → 调云端码上放心反查
            if (!aliHealthApi.ValidateConfig().ok)
            {
                // Without a valid cloud configuration the lookup ends with 404 here.
                return Ok(new MobileApiResult { Code = 404, Message = "追溯码反查暂未接入（码上放心未配置）" });
            }

            // Either a null detail or a non-empty error counts as a miss.
            var (detail, error) = await aliHealthApi.QueryCodeDetailAsync(code);
            if (detail == null || !string.IsNullOrEmpty(error))
            {
                return Ok(new MobileApiResult { Code = 404, Message = "追溯码未找到: " + (error ?? "无详情") });
            }

            // The drug name from the cloud result becomes a local search keyword, and the first of
            // up to 5 matches is returned.
            if (!string.IsNullOrWhiteSpace(detail.DrugName))
            {
                // 用云端返回的药名再去本地模糊搜索一次
                var drugNameMatches = await GoodsBaseinfoDal.SearchGoodsForInventoryAsync(detail.DrugName, 5);
                if (drugNameMatches.Count > 0)
                {
                    var g = drugNameMatches[0];
                    return Ok(new MobileApiResult<MobileGoodsInfo>
                    {
                        Code = 200,
                        Data = new MobileGoodsInfo
                        {
                            Id = g.Id.ToString(),
                            GoodCode = g.GoodCode ?? "",
                            GoodName = g.GoodName ?? "",
                            ProductName = g.ProductName ?? "",
                            GoodBarCode = g.GoodBarCode ?? "",
                            Spec = g.Spec ?? "",
                            Unit = g.Unit ?? "",
                            Factory = g.Factory ?? "",
                            SalePrice = g.SalePrice,
                            StockQuantity = g.StockQuantity,
                        }
                    });
                }
            }

            // 云端有数据但本地无匹配商品 → 返回 404
            return Ok(new MobileApiResult { Code = 404, Message = $"码上放心返回商品: {detail.DrugName}（本地无此商品）" });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.QueryByTraceCode failed. traceCode={TraceCode}", traceCode);
            // Logs the trace code with the exception before returning Code 500.
            return Ok(new MobileApiResult { Code = 500, Message = $"追溯码查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取盘点单的全盘展开进度
    /// </summary>
    [HttpGet("{id}/expansion-progress")]
    public async Task<IActionResult> GetExpansionProgress(string id)
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            var main = await OrmDb.Instance.Fsql.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id.ToString() == id && m.TenantId == tenantId)
                .FirstAsync();

            if (main == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "盘点单不存在" });
            }

            // Counts the detail rows written so far for this order; for an order filled inline
            // this is simply its row count.
            var insertedCount = (int)await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                .Where(d => d.OrderNo == main.OrderNo && d.TenantId == tenantId)
                .CountAsync();

            // Progress and Status are read from the header. Create sets ExpansionStatus only on
            // the background branch, and a null value is reported as "Unknown".
            return Ok(new MobileApiResult<ExpansionProgressDto>
            {
                Code = 200,
                Data = new ExpansionProgressDto
                {
                    Progress = main.ExpansionProgress,
                    Status = main.ExpansionStatus ?? "Unknown",
                    InsertedCount = insertedCount,
                },
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.GetExpansionProgress failed. Id={Id}", id);
            return Ok(new MobileApiResult { Code = 500, Message = $"查询失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取当前用户可见的盘点计划
    /// </summary>
    [HttpGet("plans")]
    public async Task<IActionResult> GetPlans()
    {
        try
        {
            // An anonymous caller passes an empty user id to the plan query.
            var userId = CurrentUser.Id?.ToString() ?? "";
            var plans = await InventoryPlanDal.GetPlansForUserAsync(userId);

            // Internal statuses are mapped to the client's draft, active and finished words
            // through MapPlanStatus.
            var result = plans.Select(p => new MobilePlanSummary
            {
                Id = p.Id,
                PlanName = p.PlanName,
                Scope = p.Scope,
                Categories = p.Categories,
                CreatedAt = p.CreatedAt,
                Status = MapPlanStatus(p.Status),
                MembersCount = p.MembersCount,
                CountedCount = p.CountedCount,
                TotalCount = p.TotalCount,
            }).ToList();

            return Ok(new MobileApiResult<List<MobilePlanSummary>> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.GetPlans failed.");
            return Ok(new MobileApiResult { Code = 500, Message = $"获取计划失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 创建盘点计划（当前用户为盘点员）
    /// </summary>
    [HttpPost("plans")]
    public async Task<IActionResult> CreatePlan([FromBody] CreateInventoryPlanRequest req)
    {
        try
        {
            // A missing body returns 400 before anything is created.
            if (req == null)
                return Ok(new MobileApiResult { Code = 400, Message = "参数为空" });

            // The caller becomes the only assigned counter of the new plan.
            var planId = await InventoryPlanDal.CreatePlanAsync(new CreateInventoryPlanInput
            {
                PlanName = req.PlanName,
                Scope = req.Scope,
                Categories = req.Categories,
                AssignedUserIds = new List<string> { CurrentUser.Id?.ToString() ?? "" },
            });

            // The plan is re-read to get its counts and status. If the read returns null, a
            // minimal summary with status "active" is sent instead.
            var created = await InventoryPlanDal.GetPlanDetailAsync(planId);
            return Ok(new MobileApiResult<MobilePlanSummary>
            {
                Code = 200,
                Data = created != null
                    ? new MobilePlanSummary
                    {
                        Id = created.Id,
                        PlanName = created.PlanName,
                        Scope = created.Scope,
                        Categories = created.Categories,
                        CreatedAt = created.CreatedAt,
                        Status = MapPlanStatus(created.Status),
                        MembersCount = created.MembersCount,
                        CountedCount = created.CountedCount,
                        TotalCount = created.TotalCount,
                    }
                    : new MobilePlanSummary { Id = planId, PlanName = req.PlanName, Status = "active" }
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.CreatePlan failed.");
            return Ok(new MobileApiResult { Code = 500, Message = "创建计划失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 加入盘点计划
    /// </summary>
    [HttpPost("plans/{planId}/join")]
    public async Task<IActionResult> JoinPlan(Guid planId)
    {
        try
        {
            // The DAL's false result is reported as 404, whether the plan is missing or closed.
            var ok = await InventoryPlanDal.JoinPlanAsync(planId, CurrentUser.Id?.ToString() ?? "");
            return Ok(new MobileApiResult { Code = ok ? 200 : 404, Message = ok ? "已加入计划" : "计划不存在或已关闭" });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.JoinPlan failed. planId={PlanId}", planId);
            return Ok(new MobileApiResult { Code = 500, Message = "加入失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 提交扫码盘点项（按计划累计写入）。
    /// </summary>
    [HttpPost("plans/{planId}/items")]
    public async Task<IActionResult> SubmitPlanItems(Guid planId, [FromBody] SubmitCountItemsRequest req)
    {
        try
        {
            // A missing body or an empty item list is rejected before any lookup.
            if (req == null || req.Items == null || req.Items.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "未提供盘点项" });

            var userId = CurrentUser.Id?.ToString() ?? "";
            var userName = CurrentUser.UserName ?? "";
            // Converts client goods ids into goods codes, dropping and counting items with no
            // matching goods.
            var sourceItems = ResolveGoodCodes(req.Items, out var unresolvedCount);

            // If nothing resolves, nothing is written and Code 400 is returned.
            if (sourceItems.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "所有盘点项都无法匹配到商品档案，请检查后重试" });

            // Data is the number of rows the DAL reports inserted. Skipped items are mentioned
            // only in the message.
            var inserted = await InventoryPlanDal.SubmitItemsAsync(planId, userId, userName, sourceItems);
            return Ok(new MobileApiResult<int>
            {
                Code = 200,
                Message = unresolvedCount > 0
                    ? $"已提交 {inserted} 条；{unresolvedCount} 条因匹配不到商品档案被跳过"
                    : $"已提交 {inserted} 条",
                Data = inserted,
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.SubmitPlanItems failed. planId={PlanId}", planId);
            return Ok(new MobileApiResult { Code = 500, Message = "提交失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 本地草稿方式提交扫码盘点项。
    /// 用当前登录身份自动创建一个 Scope=本地盘点 的计划，
    /// 再复用 InventoryPlanDal.SubmitItemsAsync 写入。
    /// </summary>
    [HttpPost("local-count")]
    public async Task<IActionResult> SubmitLocalCount([FromBody] SubmitCountItemsRequest req)
    {
        try
        {
            if (req == null || req.Items == null || req.Items.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "未提供盘点项" });

            var userId = CurrentUser.Id?.ToString() ?? "";
            var userName = CurrentUser.UserName ?? "";

            // A new plan is created on each call. It is named with month, day and time, marked
            // with the local scope, and assigned to the caller.
            var planId = await InventoryPlanDal.CreatePlanAsync(new CreateInventoryPlanInput
            {
                PlanName = $"手机本地盘点 {DateTime.Now:MM-dd HH:mm}",
                Scope = "本地盘点",
                AssignedUserIds = new List<string> { userId },
            });

            // Same resolution as SubmitPlanItems; the new plan's id is then used for the insert.
            var sourceItems = ResolveGoodCodes(req.Items, out var unresolvedCount);
            if (sourceItems.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "所有盘点项都无法匹配到商品档案，请检查后重试" });

            var inserted = await InventoryPlanDal.SubmitItemsAsync(planId, userId, userName, sourceItems);

            var message = unresolvedCount > 0
                ? $"已收录 {inserted} 条到临时盘点计划；{unresolvedCount} 条因匹配不到商品档案被跳过"
                : $"已收录 {inserted} 条到临时盘点计划";

            return Ok(new MobileApiResult<int>
            {
                Code = 200,
                Message = message,
                Data = inserted,
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.SubmitLocalCount failed.");
            // Generic failure message for the client; the exception goes to the log.
            return Ok(new MobileApiResult { Code = 500, Message = "提交失败，请稍后重试" });
        }
    }

    /// <summary>
    /// 把客户端提交的 GoodId 换成 GoodCode。
    /// 匹配不到（未删除的）商品档案的项直接跳过（不入库），并计入 unresolvedCount。
    /// </summary>
    private List<PlanItemInput> ResolveGoodCodes(List<PlanCountItem> items, out int unresolvedCount)
    {
        // The out count is reset first so every return path reports a defined value.
        unresolvedCount = 0;
        var result = new List<PlanItemInput>();

        if (items == null || items.Count == 0)
            return result;

        // Distinct non-empty ids in string form allow one IN query even when the same goods item
        // is scanned many times.
        var ids = items
            .Where(i => i.GoodId != Guid.Empty)
            .Select(i => i.GoodId.ToString())
            .Distinct()
            .ToList();

        // The comparer ignores case, so an id in upper or lower case maps to the same key.
        var goodCodeById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (ids.Count > 0)
        {
            // Only non-deleted goods are loaded, and only the id and code columns.
            var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => ids.Contains(g.Id.ToString()))
                .Where(g => g.IsDeleted == false)
                .ToList(g => new { Id = g.Id, g.GoodCode });
            foreach (var g in goods)
            {
                // Goods with an empty code are left out of the map, so their items count as
                // unresolved.
                if (!string.IsNullOrEmpty(g.GoodCode))
                    goodCodeById[g.Id.ToString()] = g.GoodCode!;
            }
        }

        foreach (var item in items)
        {
            // Each input item is resolved on its own. Three scans of one product give three rows,
            // since items are not merged.
            if (item.GoodId != Guid.Empty && goodCodeById.TryGetValue(item.GoodId.ToString(), out var code))
            {
                result.Add(new PlanItemInput
                {
                    GoodCode = code,
                    BatchNo = item.BatchNo,
                    ActualQty = item.ActualQty,
                    ScannedAt = item.ScannedAt,
                });
            }
            else
            {
                // Example: of three items, one with an empty GoodId and one with an unknown id,
                // only one is returned and unresolvedCount ends at 2.
                unresolvedCount++;
            }
        }

        return result;
    }

    /// <summary>
    /// 提交盘点计划（状态 active → submitted）
    /// </summary>
    [HttpPost("plans/{planId}/submit")]
    public async Task<IActionResult> SubmitPlan(Guid planId)
    {
        try
        {
            // A null main id is reported as a closed plan, still with Code 200 and empty Data.
            var mainId = await InventoryPlanDal.SubmitPlanAsync(planId);
            return Ok(new MobileApiResult<string>
            {
                Code = 200,
                Message = mainId != null ? "计划已提交为正式盘点单" : "计划已关闭",
                Data = mainId?.ToString() ?? ""
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileInventory.SubmitPlan failed. planId={PlanId}", planId);
            return Ok(new MobileApiResult { Code = 500, Message = "提交失败: " + ex.Message });
        }
    }

    /// <summary>将内部计划状态映射为客户端字符串</summary>
    private static string MapPlanStatus(string? internalStatus) => internalStatus switch
    {
        "Draft" => "draft",
        "Running" => "active",
        "Submitted" => "finished",
        "Closed" => "finished",
        _ => internalStatus?.ToLowerInvariant() ?? ""
    };


    /// <summary>
    /// Display names for order states, used by the list and detail endpoints; any value not listed
    /// shows "未知".
    /// </summary>
    private string GetStatusName(InventoryStatus status)
    {
        return status switch
        {
            InventoryStatus.Draft => "草稿",
            InventoryStatus.Counting => "盘点中",
            InventoryStatus.Submitted => "待审核",
            InventoryStatus.Approved => "已审核",
            InventoryStatus.Completed => "已完成",
            InventoryStatus.Cancelled => "已取消",
            _ => "未知",
        };
    }
}
