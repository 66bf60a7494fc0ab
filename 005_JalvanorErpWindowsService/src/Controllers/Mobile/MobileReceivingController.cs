/*
 * Runs the mobile receiving workflow over HTTP for the current user's tenant. It lists and reads
 * receiving orders with their detail rows, goods and trace codes, and it moves an order through
 * receive, inspection, rejection, audit and stock-in. Every action takes the tenant from the
 * injected current user and finds the main order by tenant plus id or order number. The read
 * actions load supplier names, goods and item counts in batches into dictionaries, then build the
 * response through MapMain and MapDetail. Write actions refuse an order whose AuditStatus is
 * Audited, and StockIn also needs TakeoverStatus Taken, so the expected order of calls is confirm
 * or inspect, then stock-in or submit. Each action catches its own exceptions and answers HTTP
 * 200, with Code 400, 404 or 500 in the body to show the outcome.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端收货 API 控制器
    /// </summary>
    [ApiController]
    [Route("api/mobile/receiving")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileReceivingController : ControllerBase
    {
        /// <summary>
        /// Largest number of trace codes GetTraceCodes returns row by row. With 501 codes only the
        /// totals are sent and Truncated is set; with exactly 500, the totals and all 500 rows are
        /// sent.
        /// </summary>
        private const int TraceCodeItemLimit = 500;

        /// <summary>
        /// Source of TenantId, Id and UserName. The tenant id scopes every main-order lookup in
        /// this controller.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Used only by StockIn, for AuditTakeoverAsync, and by UploadTraceCodes, for
        /// UploadMobileTraceCodesAsync.
        /// </summary>
        private readonly TradeTakeoverDal TakeoverDal;
        /// <summary>
        /// Used only by GetTraceCodes, for per-order code statistics and code rows.
        /// </summary>
        private readonly TradeMoncodeDal MoncodeDal;
        private readonly ILogger<MobileReceivingController> Logger;

        /// <summary>
        /// All four dependencies are required. A null one throws ArgumentNullException when the
        /// controller is built, so the actions use the fields without null checks.
        /// </summary>
        public MobileReceivingController(
            ICurrentUser currentUser,
            TradeTakeoverDal takeoverDal,
            TradeMoncodeDal moncodeDal,
            ILogger<MobileReceivingController> logger)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            TakeoverDal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
            MoncodeDal = moncodeDal ?? throw new ArgumentNullException(nameof(moncodeDal));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region 列表查询

        /// <summary>
        /// 获取收货列表 (GET /api/mobile/receiving/list)
        /// </summary>
        [HttpGet("list")]
        public IActionResult GetList(
            [FromQuery] int? status,
            [FromQuery] string? keyword,
            [FromQuery] DateTime? startDate,
            [FromQuery] DateTime? endDate,
            [FromQuery] string? businessStatus,
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 20)
        {
            // Builds one filtered query, counts it, then fetches one page. A non-empty
            // businessStatus takes priority, and the raw status parameter is then ignored even if
            // businessStatus matches no case. pageIndex starts at 1: pageIndex 3 with pageSize 20
            // skips 40 rows and takes the next 20.
            try
            {
                string tenantId = CurrentUser.TenantId;

                var select = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId);

                // 业务状态派生筛选（手机端扫码待办分类）
                if (!string.IsNullOrEmpty(businessStatus))
                {
                    // A businessStatus value that matches no case adds no status filter. The list
                    // is then limited only by tenant, keyword and dates.
                    switch (businessStatus)
                    {
                        // Orders not yet received, whatever their audit state.
                        case "pending_receive":  // 待收货
                            select = select.Where(t => (int)t.TakeoverStatus == (int)TakeoverStatus.NotTaken);
                            break;
                        // Orders that are received but have no audit yet.
                        case "pending_inspect":  // 待验收
                            select = select.Where(t => (int)t.TakeoverStatus == (int)TakeoverStatus.Taken
                                                      && (int)t.AuditStatus == (int)AuditStatus.NoAudit);
                            break;
                        // pending_stockin and completed differ only in whether BuyinOrderNo is
                        // empty. Both need Audited and not RejectTaken, so an audited,
                        // non-rejected order falls into exactly one of them. GetPendingCounts
                        // repeats these conditions, so change both places together.
                        case "pending_stockin":  // 待入库（已审核 + 未拒收 + 未入库）
                            select = select.Where(t => (int)t.AuditStatus == (int)AuditStatus.Audited
                                                      && (int)t.TakeoverStatus != (int)TakeoverStatus.RejectTaken
                                                      && (t.BuyinOrderNo == null || t.BuyinOrderNo == ""));
                            break;
                        case "completed":        // 已完成（审核通过 + 已入库）
                            select = select.Where(t => (int)t.AuditStatus == (int)AuditStatus.Audited
                                                      && (int)t.TakeoverStatus != (int)TakeoverStatus.RejectTaken
                                                      && t.BuyinOrderNo != null && t.BuyinOrderNo != "");
                            break;
                        // Rejected orders are listed whatever their audit status.
                        case "rejected":         // 拒收退货
                            select = select.Where(t => (int)t.TakeoverStatus == (int)TakeoverStatus.RejectTaken);
                            break;
                    }
                }
                else if (status.HasValue)
                {
                    // Compares the raw number with the enum's integer value. A number that is not
                    // a defined status simply matches nothing.
                    select = select.Where(t => (int)t.TakeoverStatus == status.Value);
                }

                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // Substring match on the order number only. Supplier and goods names are not
                    // searched.
                    select = select.Where(t => t.OrderNo.Contains(keyword));
                }

                if (startDate.HasValue)
                {
                    // Inclusive lower bound on creation time.
                    select = select.Where(t => t.CreationTime >= startDate.Value);
                }

                if (endDate.HasValue)
                {
                    // Inclusive upper bound. An endDate that carries only a date, with midnight as
                    // its time, leaves out rows created later that same day.
                    select = select.Where(t => t.CreationTime <= endDate.Value);
                }

                // Counted before paging, so Total covers every matching row while Items holds only
                // the requested page. The count and the page are two separate queries.
                long total = select.Count();
                // Newest first, so page 1 holds the most recently created orders.
                var items = select
                    .OrderByDescending(t => t.CreationTime)
                    .Skip((pageIndex - 1) * pageSize)
                    .Take(pageSize)
                    .ToList();

                // 批量加载供应商名称和商品数量（解决 N+1）
                var supplierIds = items.Select(x => x.SupplierId).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                // The order stores SupplierId as a string, so the query turns the supplier's Id
                // into a string to match it. That string is also the key here.
                var supplierNames = new Dictionary<string, string>();
                if (supplierIds.Any())
                {
                    var suppliers = OrmDb.Instance.Fsql.Select<SupplierEntity>()
                        .Where(s => supplierIds.Contains(s.Id.ToString()))
                        .ToList(s => new {
                            Id = s.Id.ToString(),
                            SupplierName = s.SupplierName
                        });
                    // A null supplier name is stored as "", so the page shows a blank rather than
                    // a missing value.
                    foreach (var supplier in suppliers)
                    {
                        supplierNames[supplier.Id] = supplier.SupplierName ?? "";
                    }
                }

                // 批量加载商品数量（按单号统计）
                var itemCounts = LoadItemCounts(tenantId, items.Select(x => x.OrderNo));

                // A missing supplier or count falls back to "" and 0. A null SupplierId or OrderNo
                // is looked up under "", which is never a key because blank ids and order numbers
                // were dropped earlier. The long total is narrowed to int for the response.
                var result = new MobileApiResult<MobilePagedData<MobileReceivingMain>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileReceivingMain>
                    {
                        Items = items.Select(x => MapMain(x,
                            supplierNames.GetValueOrDefault(x.SupplierId ?? "", ""),
                            itemCounts.GetValueOrDefault(x.OrderNo ?? "", 0))).ToList(),
                        Total = (int)total,
                        PageIndex = pageIndex,
                        PageSize = pageSize
                    }
                };
                return Ok(result);
            }
            catch (Exception ex)
            {
                // The full exception goes to the log. The client gets the exception message in a
                // body with Code 500, while the HTTP status stays 200.
                Logger.LogError(ex, "Mobile GetList failed");
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        #endregion

        #region 详情查询

        /// <summary>
        /// 获取收货详情 (GET /api/mobile/receiving/{id})
        /// </summary>
        [HttpGet("{id}")]
        public IActionResult GetDetail(string id)
        {
            // Loads one order by tenant and id, then its detail rows, the goods behind them and
            // the supplier name. The header's ItemCount is the number of detail rows loaded.
            try
            {
                string tenantId = CurrentUser.TenantId;
                // The id is compared with the string form of Id instead of being parsed. Text that
                // matches no row therefore gives the 404 below, not a parse error.
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在" });
                }

                // Detail rows are linked to the header through the header's OrderNo. This
                // controller uses that link for every detail query.
                var details = OrmDb.Instance.Fsql.Select<TradeTakeoverListEntity>()
                    .Where(d => d.OrderNo == main.OrderNo)
                    .ToList();

                // 批量加载商品信息
                var goodCodes = details.Select(d => d.GoodCode).Distinct().Where(c => !string.IsNullOrEmpty(c)).ToList();
                // Keyed by GoodCode. MapDetail reads from it and leaves the goods fields blank for
                // codes that are not found.
                var goodsMap = new Dictionary<string, GoodsBaseinfoEntity>();

                if (goodCodes.Any())
                {
                    var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                        .Where(g => goodCodes.Contains(g.GoodCode))
                        .ToList();
                    foreach (var g in goods)
                    {
                        goodsMap[g.GoodCode] = g;
                    }
                }

                // 直接查供应商名称（避免重复IN查询）
                string supplierName = "";
                // One lookup by supplier id. First with a projection yields the name, or null when
                // no row matches, and null becomes "".
                if (!string.IsNullOrEmpty(main.SupplierId))
                {
                    supplierName = OrmDb.Instance.Fsql.Select<SupplierEntity>()
                        .Where(s => s.Id.ToString() == main.SupplierId)
                        .First(s => s.SupplierName) ?? "";
                }

                // Reuses MapMain with the count of loaded detail rows, and maps each row through
                // MapDetail against the same goods dictionary.
                var result = new MobileApiResult<MobileReceivingDetail>
                {
                    Code = 200,
                    Data = new MobileReceivingDetail
                    {
                        OrderInfo = MapMain(main, supplierName, details.Count),
                        Details = details.Select(d => MapDetail(d, goodsMap)).ToList()
                    }
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Logs the requested id with the error so a failing order can be found.
                Logger.LogError(ex, "Mobile GetDetail failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 获取收货明细列表 (GET /api/mobile/receiving/{id}/items)
        /// </summary>
        [HttpGet("{id}/items")]
        public IActionResult GetItems(string id)
        {
            // Runs the same tenant-scoped lookup and batch goods load as GetDetail. It returns
            // only the mapped detail rows, with no header and no supplier lookup.
            try
            {
                string tenantId = CurrentUser.TenantId;
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在" });
                }

                var details = OrmDb.Instance.Fsql.Select<TradeTakeoverListEntity>()
                    .Where(d => d.OrderNo == main.OrderNo)
                    .ToList();

                // 批量加载商品信息（避免N+1查询）
                var goodCodes = details.Select(d => d.GoodCode).Distinct().Where(c => !string.IsNullOrEmpty(c)).ToList();
                var goodsMap = new Dictionary<string, GoodsBaseinfoEntity>();

                if (goodCodes.Any())
                {
                    var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                        .Where(g => goodCodes.Contains(g.GoodCode))
                        .ToList();
                    foreach (var g in goods)
                    {
                        goodsMap[g.GoodCode] = g;
                    }
                }

                var result = new MobileApiResult<List<MobileReceivingItem>>
                {
                    Code = 200,
                    Data = details.Select(d => MapDetail(d, goodsMap)).ToList()
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                // The id in the log shows which order failed.
                Logger.LogError(ex, "Mobile GetItems failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 获取追溯码汇总及明细 (GET /api/mobile/receiving/{id}/trace-codes)
        /// </summary>
        [HttpGet("{id}/trace-codes")]
        public IActionResult GetTraceCodes(string id)
        {
            // Returns trace-code totals for one order. When the total is within
            // TraceCodeItemLimit, it also returns each code with its goods name.
            try
            {
                string tenantId = CurrentUser.TenantId;
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在" });
                }

                // A null OrderNo becomes "" so that both DAL calls get a non-null order number.
                string orderNo = main.OrderNo ?? string.Empty;
                // Statistics for this single order, narrowed to its OrderType. With no statistics
                // row, FirstOrDefault yields null and both totals become 0.
                var stat = MoncodeDal.GetOrderCodeStats(tenantId, new[] { orderNo }, main.OrderType).FirstOrDefault();
                var summary = new MobileReceivingTraceCodes
                {
                    Total = stat?.Total ?? 0,
                    Verified = stat?.Verified ?? 0
                };

                // Only Total is checked. For example, Total 800 gives Truncated true, an empty
                // Items list, and no query for the code rows.
                if (summary.Total > TraceCodeItemLimit)
                {
                    summary.Truncated = true;
                    return Ok(new MobileApiResult<MobileReceivingTraceCodes> { Code = 200, Data = summary });
                }

                // 加载明细（仅 ≤ 界限时）
                var monCodes = MoncodeDal.GetMonCodesByOrderNo(tenantId, orderNo)
                    .Where(m => m.OrderType == main.OrderType).ToList();
                // Code rows are fetched by order number and then filtered in memory on the
                // header's OrderType, to match the filter used for the statistics. Goods names are
                // then loaded in one batch.
                var goodNames = LoadGoodNames(monCodes.Select(m => m.GoodCode));
                // Null code fields become "". A code whose goods are not found gets an empty goods
                // name.
                foreach (var monCode in monCodes)
                {
                    summary.Items.Add(new MobileReceivingTraceCodeItem
                    {
                        MonCode = monCode.MonCode ?? string.Empty,
                        GoodName = goodNames.GetValueOrDefault(monCode.GoodCode ?? string.Empty, string.Empty),
                        BatchNo = monCode.BatchNo ?? string.Empty,
                        CodeLevel = monCode.CodeLevel ?? string.Empty,
                        IsVerify = monCode.IsVerify
                    });
                }

                return Ok(new MobileApiResult<MobileReceivingTraceCodes> { Code = 200, Data = summary });
            }
            catch (Exception ex)
            {
                // Logs the order id. The client receives the exception text with Code 500.
                Logger.LogError(ex, "Mobile GetTraceCodes failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 按单号批量统计商品行数
        /// </summary>
        private static Dictionary<string, int> LoadItemCounts(string tenantId, IEnumerable<string> orderNos)
        {
            // Counts detail rows per order number for the tenant in one grouped query. Blank and
            // duplicate order numbers are removed first. If none are left, an empty dictionary is
            // returned without a query.
            var result = new Dictionary<string, int>();
            var list = orderNos.Where(o => !string.IsNullOrWhiteSpace(o)).Distinct().ToList();
            if (list.Count == 0) return result;

            var rows = OrmDb.Instance.Fsql.Select<TradeTakeoverListEntity>()
                .Where(d => d.TenantId == tenantId && list.Contains(d.OrderNo))
                .GroupBy(d => new { d.OrderNo })
                .ToList(g => new { OrderNo = g.Key.OrderNo, Count = g.Count() });

            foreach (var row in rows)
            {
                // Orders with no detail rows get no entry. For orders A with 3 rows and B with
                // none, the result is {A: 3}, and callers read B as 0 through GetValueOrDefault.
                result[row.OrderNo ?? string.Empty] = row.Count;
            }

            return result;
        }

        /// <summary>
        /// Maps goods codes to goods names in one query. Empty and duplicate codes are removed
        /// first, and if none are left an empty dictionary is returned without a query.
        /// </summary>
        private static Dictionary<string, string> LoadGoodNames(IEnumerable<string> goodCodes)
        {
            var result = new Dictionary<string, string>();
            var list = goodCodes.Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            if (list.Count == 0) return result;

            var rows = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => list.Contains(g.GoodCode))
                .ToList(g => new { g.GoodCode, g.GoodName });
            foreach (var row in rows)
            {
                // A null name is stored as "". If two goods rows share a code, the later row's
                // name is the one kept.
                result[row.GoodCode] = row.GoodName ?? string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Turns a header entity into the mobile DTO. Null strings become "", Status is the enum's
        /// integer and StatusName comes from GetStatusName. The caller passes the supplier name and
        /// item count because the entity does not hold them.
        /// </summary>
        private MobileReceivingMain MapMain(TradeTakeoverMainEntity main, string supplierName, int itemCount)
        {
            return new MobileReceivingMain
            {
                Id = main.Id.ToString(),
                OrderNo = main.OrderNo ?? "",
                SupplierName = supplierName ?? "",
                SupplierId = main.SupplierId ?? "",
                TotalAmt = main.TotalAmt,
                Status = (int)main.TakeoverStatus,
                StatusName = GetStatusName(main.TakeoverStatus),
                OrderTime = main.OrderTime,
                Remark = main.Remark ?? "",
                // 关联单号
                PurchaseOrderNo = main.PurchaseOrderNo ?? "",
                BuyinOrderNo = main.BuyinOrderNo ?? "",
                RejectOrderNo = main.RejectOrderNo ?? "",
                ItemCount = itemCount
            };
        }

        /// <summary>
        /// Goods fields (Id, name, Spec, Unit) come from goodsMap and are blank when the code is
        /// missing. Quantities, price and batch come from the detail row itself, and UsefulDate is
        /// sent as ExpiryDate.
        /// </summary>
        private static MobileReceivingItem MapDetail(TradeTakeoverListEntity d, Dictionary<string, GoodsBaseinfoEntity> goodsMap)
        {
            // A null GoodCode is looked up as "", which callers never add as a key, so goods stays
            // null and the goods fields stay blank.
            goodsMap.TryGetValue(d.GoodCode ?? "", out var goods);

            return new MobileReceivingItem
            {
                Id = d.Id.ToString(),
                GoodId = goods?.Id.ToString() ?? string.Empty,
                GoodName = goods?.GoodName ?? "",
                GoodCode = d.GoodCode ?? "",
                Spec = goods?.Spec ?? "",
                Unit = goods?.Unit ?? "",
                Quantity = d.Quantity,
                PurchaseQuantity = d.PurchaseQuantity,
                RecvQuantity = d.RecvQuantity,
                QualifiedQuantity = d.QualifiedQuantity,
                UnQualifiedQuantity = d.UnQualifiedQuantity,
                Price = d.Price,
                BatchNo = d.BatchNo ?? "",
                ExpiryDate = d.UsefulDate
            };
        }

        #endregion

        #region 收货操作

        /// <summary>
        /// 快速确认收货 (POST /api/mobile/receiving/{id}/confirm)
        /// </summary>
        [HttpPost("{id}/confirm")]
        public IActionResult ConfirmReceive(string id, [FromBody] MobileConfirmReceiveRequest request)
        {
            // Marks the order Taken, then writes received quantities for the listed detail rows.
            // The header update and each detail update are separate statements, run in that order.
            try
            {
                string tenantId = CurrentUser.TenantId;

                // 安全防护：用TenantId过滤防止跨租户操作
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    // The same message covers an id that does not exist and one that belongs to
                    // another tenant, because the lookup is tenant-filtered.
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在或无权操作" });
                }

                // Once audited, the receiving status is frozen. The same guard appears in
                // SubmitInspection, Reject, StockIn and Submit.
                if (main.AuditStatus == AuditStatus.Audited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "该收货单已审核通过，不能再修改收货状态" });
                }

                // 更新主表收货状态（移动端约定：1=已接收(Taken)）
                OrmDb.Instance.Fsql.Update<TradeTakeoverMainEntity>()
                    .Set(t => t.TakeoverStatus, TakeoverStatus.Taken)
                    .Where(t => t.Id == main.Id)
                    .ExecuteAffrows();

                // 更新明细表实收数量
                if (request?.Items != null && request.Items.Count > 0)
                {
                    // An item whose DetailId is empty or not a Guid is skipped without any error.
                    // A RecvQuantity of zero or less leaves the stored value unchanged, so this
                    // endpoint cannot reset a quantity to 0.
                    foreach (var item in request.Items)
                    {
                        // 验证详情ID格式并确保属于该订单
                        if (!string.IsNullOrEmpty(item.DetailId) && Guid.TryParse(item.DetailId, out var detailGuid))
                        {
                            if (item.RecvQuantity > 0)
                            {
                                // The OrderNo condition limits the update to rows of this order; a
                                // detail id from another order updates zero rows and still reports
                                // success. The (int) cast drops any fractional part the request
                                // value carries, so 2.7 would be stored as 2.
                                OrmDb.Instance.Fsql.Update<TradeTakeoverListEntity>()
                                    .Set(d => d.RecvQuantity, (int)item.RecvQuantity)
                                    .Where(d => d.Id == detailGuid && d.OrderNo == main.OrderNo)
                                    .ExecuteAffrows();
                            }
                        }
                    }
                }

                return Ok(new MobileApiResult { Code = 200, Message = "收货确认成功" });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile ConfirmReceive failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "确认失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 提交验收 (POST /api/mobile/receiving/{id}/inspection)
        /// </summary>
        [HttpPost("{id}/inspection")]
        public IActionResult SubmitInspection(string id, [FromBody] MobileInspectionRequest request)
        {
            // Records the inspection result. Passed sets the header to Taken, otherwise to
            // RejectTaken. The header Remark is replaced by the request remark, or by "" when that
            // is null.
            try
            {
                string tenantId = CurrentUser.TenantId;

                // 安全防护：用TenantId过滤防止跨租户操作
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在或无权操作" });
                }

                if (main.AuditStatus == AuditStatus.Audited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "该收货单已审核通过，不能再修改验收结果" });
                }

                // 更新验收结果到主表（移动端约定：1=已验收(Taken)，2=拒收(RejectTaken)）
                TakeoverStatus takeoverStatus = request.Passed
                    ? TakeoverStatus.Taken
                    : TakeoverStatus.RejectTaken;

                OrmDb.Instance.Fsql.Update<TradeTakeoverMainEntity>()
                    .Set(t => t.TakeoverStatus, takeoverStatus)
                    .Set(t => t.Remark, request.Remark ?? "")
                    .Where(t => t.Id == main.Id)
                    .ExecuteAffrows();

                // 更新明细表验收数据
                if (request.Items?.Count > 0)
                {
                    foreach (var item in request.Items)
                    {
                        // 验证详情ID格式并确保属于该订单
                        if (!string.IsNullOrEmpty(item.DetailId) && Guid.TryParse(item.DetailId, out var detailGuid))
                        {
                            // Builds one update per detail row and sets only the fields the item
                            // supplies. Quantities are set only when greater than 0 and text
                            // fields only when not blank, so omitted values keep what is stored.
                            var updateDetail = OrmDb.Instance.Fsql.Update<TradeTakeoverListEntity>()
                                .Where(d => d.Id == detailGuid && d.OrderNo == main.OrderNo);

                            bool hasUpdates = false;

                            if (item.QualifiedQuantity > 0)
                            {
                                updateDetail = updateDetail.Set(d => d.QualifiedQuantity, (int)item.QualifiedQuantity);
                                hasUpdates = true;
                            }
                            if (item.UnQualifiedQuantity > 0)
                            {
                                updateDetail = updateDetail.Set(d => d.UnQualifiedQuantity, (int)item.UnQualifiedQuantity);
                                hasUpdates = true;
                            }
                            if (!string.IsNullOrWhiteSpace(item.PackCase))
                            {
                                updateDetail = updateDetail.Set(d => d.PackCase, item.PackCase);
                                hasUpdates = true;
                            }
                            if (!string.IsNullOrWhiteSpace(item.FaceCase))
                            {
                                updateDetail = updateDetail.Set(d => d.FaceCase, item.FaceCase);
                                hasUpdates = true;
                            }
                            if (!string.IsNullOrWhiteSpace(item.QltyCase))
                            {
                                updateDetail = updateDetail.Set(d => d.QltyCase, item.QltyCase);
                                hasUpdates = true;
                            }
                            if (!string.IsNullOrWhiteSpace(item.VerifyRst))
                            {
                                updateDetail = updateDetail.Set(d => d.VerifyRst, item.VerifyRst);
                                hasUpdates = true;
                            }
                            if (!string.IsNullOrWhiteSpace(item.UnqlfRsn))
                            {
                                updateDetail = updateDetail.Set(d => d.UnqlfRsn, item.UnqlfRsn);
                                hasUpdates = true;
                            }

                            // No statement is sent when nothing was set, for example for an item
                            // that carries only a DetailId.
                            if (hasUpdates)
                            {
                                updateDetail.ExecuteAffrows();
                            }
                        }
                    }
                }

                // The message reflects only the Passed flag, not how many detail rows were
                // actually changed.
                return Ok(new MobileApiResult
                {
                    Code = 200,
                    Message = request.Passed ? "验收通过" : "验收不通过"
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile SubmitInspection failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "提交失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 确认入库 (POST /api/mobile/receiving/{id}/stock-in)
        /// 走与电脑端相同的 AuditTakeoverAsync 路径
        /// </summary>
        [HttpPost("{id}/stock-in")]
        public async Task<IActionResult> StockIn(string id, [FromBody] MobileStockInRequest request)
        {
            // Audits the order through TakeoverDal.AuditTakeoverAsync. Before that, the order must
            // exist for the tenant, not be audited, be in TakeoverStatus Taken, and have at least
            // one detail row; each failed check returns its own 400 or 404.
            try
            {
                string tenantId = CurrentUser.TenantId;

                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在或无权操作" });
                }

                if (main.AuditStatus == AuditStatus.Audited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "该单据已审核入库，请勿重复操作" });
                }

                // 前置条件：必须先通过验收
                if (main.TakeoverStatus != TakeoverStatus.Taken)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "请先完成验收（TakeoverStatus 须为 Successed）" });
                }

                var details = OrmDb.Instance.Fsql.Select<TradeTakeoverListEntity>()
                    .Where(d => d.OrderNo == main.OrderNo)
                    .ToList();

                if (details.Count == 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "收货单明细为空，无法入库" });
                }

                // Mapster copies the header into the DTO, which is then stamped with the current
                // user as auditor, local server time and the request remark. A null user id or
                // name becomes "".
                var mainDto = Mapster.TypeAdapter.Adapt<TakeoverMainDto>(main);
                mainDto.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
                mainDto.AuditorName = CurrentUser.UserName ?? string.Empty;
                mainDto.AuditTime = DateTime.Now;
                mainDto.AuditRemark = request?.Remark ?? string.Empty;

                // Every detail row is sent to the audit call, not just the changed ones.
                var detailDtos = details.Select(d => Mapster.TypeAdapter.Adapt<TakeoverListDto>(d)).ToList();

                // Carries the target AuditStatus Audited and TakeoverStatus Taken, with AutoReject
                // off, together with the creator identity and the mapped header and rows.
                var param = new AuditTakeoverParam
                {
                    TenantId = tenantId,
                    CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                    CreatorName = CurrentUser.UserName ?? string.Empty,
                    Order = mainDto,
                    OrderList = detailDtos,
                    AuditStatus = AuditStatus.Audited,
                    TakeoverStatus = TakeoverStatus.Taken,
                    AutoReject = false
                };

                // Awaited so that a failure reaches the catch below before any success reply is
                // sent.
                await TakeoverDal.AuditTakeoverAsync(param);

                return Ok(new MobileApiResult
                {
                    Code = 200,
                    Message = "收货单已审核通过；库存入账请在电脑端生成入库单完成"
                });
            }
            catch (Exception ex)
            {
                // Unlike most actions here, the client gets a fixed message without the exception
                // text; the details are only in the log.
                Logger.LogError(ex, "Mobile StockIn failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "操作失败，请稍后重试" });
            }
        }

        /// <summary>
        /// 拒收处理 (POST /api/mobile/receiving/{id}/reject)
        /// </summary>
        [HttpPost("{id}/reject")]
        public IActionResult Reject(string id, [FromBody] MobileRejectRequest request)
        {
            // Sets the order to RejectTaken and, when a reason is given, replaces the Remark with
            // it. A null request leaves every candidate null, so only the status is changed.
            try
            {
                string tenantId = CurrentUser.TenantId;

                // 安全防护：用TenantId过滤防止跨租户操作
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && t.Id.ToString() == id)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在或无权操作" });
                }

                if (main.AuditStatus == AuditStatus.Audited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "该收货单已审核通过，不能再改为拒收" });
                }

                // Takes the first field that is not blank. For example, RejectReason "  " and
                // Reason "damaged" give "damaged".
                string rejectReason = FirstNonEmpty(request?.RejectReason, request?.Reason, request?.Remark);

                var updater = OrmDb.Instance.Fsql.Update<TradeTakeoverMainEntity>()
                    .Set(t => t.TakeoverStatus, TakeoverStatus.RejectTaken)
                    .Where(t => t.Id == main.Id);

                if (!string.IsNullOrWhiteSpace(rejectReason))
                {
                    updater = updater.Set(t => t.Remark, rejectReason);
                }

                updater.ExecuteAffrows();

                return Ok(new MobileApiResult { Code = 200, Message = "拒收处理成功" });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile Reject failed: id={Id}", id);
                return Ok(new MobileApiResult { Code = 500, Message = "拒收失败: " + ex.Message });
            }
        }

        /// <summary>
        /// Returns the first value that is not null, empty or whitespace, unchanged and untrimmed,
        /// or null when none qualifies.
        /// </summary>
        private static string? FirstNonEmpty(params string?[] values)
        {
            foreach (var v in values)
            {
                if (!string.IsNullOrWhiteSpace(v))
                    return v;
            }
            return null;
        }

        #endregion

        #region 统计查询

        /// <summary>
        /// 获取待办数量统计 (GET /api/mobile/receiving/pending-counts)
        /// </summary>
        [HttpGet("pending-counts")]
        public IActionResult GetPendingCounts()
        {
            // Runs three separate count queries, each tenant-scoped, with the same conditions as
            // the pending_receive, pending_inspect and pending_stockin list filters. With no other
            // list filters applied, each count therefore equals that list's Total. Each long count
            // is narrowed to int.
            try
            {
                string tenantId = CurrentUser.TenantId;
                // 查询"待收货"状态的数量
                var pendingReceive = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && (int)t.TakeoverStatus == (int)TakeoverStatus.NotTaken)
                    .Count();

                // 查询"待验收"状态的数量（已接收但未验收）
                var pendingInspect = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && (int)t.TakeoverStatus == (int)TakeoverStatus.Taken
                             && (int)t.AuditStatus == (int)AuditStatus.NoAudit)
                    .Count();

                // 查询"待入库"状态的数量（验收通过、已审核、未入库）
                var pendingStockIn = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId && (int)t.AuditStatus == (int)AuditStatus.Audited
                             && (int)t.TakeoverStatus != (int)TakeoverStatus.RejectTaken
                             && (t.BuyinOrderNo == null || t.BuyinOrderNo == ""))
                    .Count();

                var result = new MobileApiResult<MobilePendingCounts>
                {
                    Code = 200,
                    Data = new MobilePendingCounts
                    {
                        PendingReceive = pendingReceive,
                        PendingInspect = pendingInspect,
                        PendingStockIn = pendingStockIn
                    }
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile GetPendingCounts failed");
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        #endregion

        #region 追溯码和拍照

        /// <summary>
        /// 上传追溯码 (POST /api/mobile/receiving/{orderNo}/trace-codes)
        /// 注意：加 Authorize 后 HttpContext.User 已由鉴权中间件填充，CurrentUser 注入可直接用
        /// </summary>
        [HttpPost("{orderNo}/trace-codes")]
        public async Task<IActionResult> UploadTraceCodes(string orderNo, [FromBody] UploadTraceCodesRequest request)
        {
            // The route value here is an order number, not the header id used by the read actions.
            // After the basic checks, the DAL does the tenant-scoped order lookup and saves the
            // codes.
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo))
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
                }

                if (request?.Items == null || request.Items.Count == 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "无追溯码数据" });
                }

                string tenantId = CurrentUser.TenantId;
                // Only GoodId, BatchNo and TraceCode are passed to the DAL. Any other field on the
                // request items is not forwarded.
                var uploadItems = request.Items.Select(i => new MobileTraceCodeUploadItem
                {
                    GoodId = i.GoodId,
                    BatchNo = i.BatchNo,
                    TraceCode = i.TraceCode
                }).ToList();

                var saveResult = await TakeoverDal.UploadMobileTraceCodesAsync(tenantId, orderNo, uploadItems);
                // OrderFound false means no order with this number exists for the tenant, and it
                // is answered as 404.
                if (!saveResult.OrderFound)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在或无权操作" });
                }

                // DuplicateCount appears only in the message text, not in Data. PendingPersist is
                // always false from this endpoint.
                return Ok(new MobileApiResult<UploadTraceCodesResult>
                {
                    Code = 200,
                    Message = $"接收 {saveResult.ReceivedCount} 条，新保存 {saveResult.SavedCount}，重复跳过 {saveResult.DuplicateCount}，失败 {saveResult.FailedCount}",
                    Data = new UploadTraceCodesResult
                    {
                        ReceivedCount = saveResult.ReceivedCount,
                        SavedCount = saveResult.SavedCount,
                        FailedCount = saveResult.FailedCount,
                        PendingPersist = false
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile UploadTraceCodes failed: orderNo={OrderNo}", orderNo);
                return Ok(new MobileApiResult { Code = 500, Message = "上传失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 上传拍照 (POST /api/mobile/receiving/{orderNo}/photos)
        /// 注意：加 Authorize 后 HttpContext.User 已由鉴权中间件填充，CurrentUser 注入可直接用
        /// </summary>
        [HttpPost("{orderNo}/photos")]
        public async Task<IActionResult> UploadPhoto(string orderNo, IFormFile file)
        {
            // Saves one image under wwwroot/uploads/receiving, in a folder named from the cleaned
            // order number, with a random file name. It returns the relative URL, the file name
            // and the byte size.
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo))
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
                }

                // When the bound parameter is null, the first uploaded form file is used instead,
                // so an upload sent under a different field name is still accepted.
                if (file == null && Request.Form.Files.Count > 0)
                {
                    file = Request.Form.Files[0];
                }

                if (file == null || file.Length <= 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "未选择照片" });
                }

                // 限制文件大小 10MB
                if (file.Length > 10 * 1024 * 1024)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "照片超过 10MB" });
                }

                // 校验扩展名，拒绝可执行脚本上传
                var allowedExts = new[] { ".jpg", ".jpeg", ".png", ".webp" };
                // A name with no extension is treated as .jpg and passes the check. The check is
                // on the name only and ignores case, so "IMG.JPG" gives ".jpg".
                var ext = Path.GetExtension(file.FileName);
                if (string.IsNullOrEmpty(ext))
                {
                    ext = ".jpg";
                }
                if (!allowedExts.Contains(ext.ToLowerInvariant()))
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "仅支持 jpg/jpeg/png/webp" });
                }

                // 安全化 orderNo，防路径穿越
                var safeOrderNo = new string(orderNo.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
                // Keeps only letters, digits, '-' and '_', so "A/../B" becomes "AB". If nothing is
                // left the request is refused. Different order numbers can share a folder, for
                // example "SO 01" and "SO01".
                if (string.IsNullOrEmpty(safeOrderNo))
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "单号非法" });
                }

                // The root depends on the process's current directory at the time of the call.
                var projectRoot = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");
                var uploadDir = Path.Combine(projectRoot, "uploads", "receiving", safeOrderNo);

                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(uploadDir))
                {
                    Directory.CreateDirectory(uploadDir);
                }

                // Guid format "N" gives 32 hex digits with no hyphens. The client's file name is
                // thrown away and only the lowercased extension is kept.
                var fileName = $"{Guid.NewGuid():N}{ext.ToLowerInvariant()}";
                var filePath = Path.Combine(uploadDir, fileName);

                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await file.CopyToAsync(fs);
                }

                // The URL follows the folder layout under wwwroot, using the same cleaned order
                // number and generated file name.
                var url = $"/uploads/receiving/{safeOrderNo}/{fileName}";

                return Ok(new MobileApiResult<UploadPhotoResult>
                {
                    Code = 200,
                    Message = "上传成功",
                    Data = new UploadPhotoResult
                    {
                        Url = url,
                        FileName = fileName,
                        Size = file.Length
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile UploadPhoto failed: orderNo={OrderNo}", orderNo);
                return Ok(new MobileApiResult { Code = 500, Message = "上传失败: " + ex.Message });
            }
        }

        #endregion

        #region 提交收货

        /// <summary>
        /// 提交收货 (POST /api/mobile/receiving/{orderNo}/submit)
        /// </summary>
        [HttpPost("{orderNo}/submit")]
        public IActionResult Submit(string orderNo, [FromBody] SubmitReceivingRequest request)
        {
            // Sets AuditStatus for an order found by tenant and order number. Only the Audited and
            // NotAudited values are accepted from mobile.
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo))
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
                }

                // 手机端只允许"通过"/"不通过"两个动作
                var newAuditStatus = (AuditStatus)request.AuditStatus;
                // The integer is cast without checking that the enum defines it. Any value other
                // than these two, undefined ones included, is refused here.
                if (newAuditStatus != AuditStatus.Audited && newAuditStatus != AuditStatus.NotAudited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "手机端仅支持提交\"审核通过\"或\"审核不通过\"；撤销审核请在电脑端处理" });
                }

                string tenantId = CurrentUser.TenantId;

                // 安全防护：用TenantId过滤防止跨租户操作
                var main = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId)
                    .Where(t => t.OrderNo == orderNo)
                    .First();

                if (main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "收货单不存在" });
                }

                // Only an Audited order is blocked, so a NotAudited order can be submitted again,
                // for example later as Audited. The update then replaces Remark with the request
                // remark, or "" when that is null, and sets AuditTime to local server time;
                // TakeoverStatus is left as it is.
                if (main.AuditStatus == AuditStatus.Audited)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "该收货单已审核通过，不能重复提交或撤销" });
                }

                // 更新审核状态
                OrmDb.Instance.Fsql.Update<TradeTakeoverMainEntity>()
                    .Set(t => t.AuditStatus, newAuditStatus)
                    .Set(t => t.Remark, request.Remark ?? "")
                    .Set(t => t.AuditTime, DateTime.Now)
                    .Where(t => t.Id == main.Id)
                    .ExecuteAffrows();

                return Ok(new MobileApiResult { Code = 200, Message = "提交成功" });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile Submit failed: orderNo={OrderNo}", orderNo);
                // A fixed message goes to the client, and the exception text only to the log.
                return Ok(new MobileApiResult { Code = 500, Message = "提交失败，请稍后重试" });
            }
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// Gives the label MapMain sends as StatusName. Any status value not listed falls through
        /// to the fallback label.
        /// </summary>
        private string GetStatusName(TakeoverStatus status)
        {
            return status switch
            {
                TakeoverStatus.NotTaken => "待验收",
                TakeoverStatus.Taken => "验收通过",
                TakeoverStatus.RejectTaken => "验收失败",
                TakeoverStatus.Successed => "部分验收",
                _ => "未知"
            };
        }

        #endregion
    }
}
