/*
 * Serves two authenticated GET endpoints for a mobile purchasing screen: a summary of purchasing
 * to-dos and a supplier lookup. The summary first runs three DAL list queries with page size
 * RecentTodoCount, using each page's TotalCount as a pending-audit count and its Values as to-do
 * candidates. It then adds direct ORM counts over takeover, return, trace-code and upload-queue
 * tables. Every query is scoped by the current user's TenantId. Exceptions are logged and returned
 * as HTTP 200 with Code 500, so the client must check Code rather than the HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端采购链控制器：聚合「采购订单 / 采购入库 / 采购退货 / 接管单」四类业务的待办统计与快速入口。
    /// </summary>
    /// <remarks>
    /// 只读控制器：「待收货 / 待验收 / 待审核 / 待入库」四个待办计数均读自服务端。
    /// 错误统一返回 HTTP 200 + ApiResult，前端只根据 Code 判定成败、读取 Message 展示。
    /// </remarks>
    [ApiController]
    [Route("api/mobile/purchase-chain")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobilePurchaseChainController : ControllerBase
    {
        // 常量：默认近 N 条待办（各类单据合并后按时间倒序取前 N）
        private const int RecentTodoCount = 5;
        // 常量：供应商选择器默认/最大每页条数
        private const int SupplierDefaultPageSize = 50;
        /// <summary>
        /// Upper bound applied in GetSuppliers; a requested pageSize of 500 is reduced to 200.
        /// </summary>
        private const int SupplierMaxPageSize = 200;
        // 常量：追溯码上传队列待上传状态值
        private const string TraceUploadStatusPending = "pending";

        // 待办文案
        private const string StatusTextPendingAudit = "待审核";
        /// <summary>
        /// Status texts copied into each to-do's StatusText: pending audit for purchase orders,
        /// stock-ins and returns, and pending receive or pending inspect for takeover orders.
        /// </summary>
        private const string StatusTextPendingReceive = "待收货";
        private const string StatusTextPendingInspect = "待验收";

        /// <summary>
        /// Supplies the TenantId that scopes every query in this controller.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Read only in BuildTrace, for the trace-code switch.
        /// </summary>
        private readonly ISystemContext SystemContext;
        private readonly TradePurchaseDal PurchaseDal;
        private readonly TradeBuyinDal BuyinDal;
        private readonly TradeRtnoutDal RtnoutDal;
        private readonly SupplierDal SupplierDal;
        private readonly Microsoft.Extensions.Logging.ILogger<MobilePurchaseChainController> Logger;

        public MobilePurchaseChainController(ICurrentUser currentUser, ISystemContext systemContext, TradePurchaseDal purchaseDal, TradeBuyinDal buyinDal, TradeRtnoutDal rtnoutDal, SupplierDal supplierDal, Microsoft.Extensions.Logging.ILogger<MobilePurchaseChainController> logger)
        {
            // Each injected dependency is checked here, so a null one fails with
            // ArgumentNullException when the controller is constructed.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
            PurchaseDal = purchaseDal ?? throw new ArgumentNullException(nameof(purchaseDal));
            BuyinDal = buyinDal ?? throw new ArgumentNullException(nameof(buyinDal));
            RtnoutDal = rtnoutDal ?? throw new ArgumentNullException(nameof(rtnoutDal));
            SupplierDal = supplierDal ?? throw new ArgumentNullException(nameof(supplierDal));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>汇总数据（统计 + 角标 + 追溯 + 待办）。</summary>
        [HttpGet("summary")]
        public IActionResult GetSummary()
        {
            try
            {
                // Read once and passed to every helper so all counts and lists come from the same
                // tenant.
                var tenantId = CurrentUser.TenantId;

                // —— 采购订单 / 采购入库 / 采购退货：待审核数 ——
                var cgPage = PurchaseDal.GetPurchaseMainList(new GetPurchaseMainParam
                {
                    TenantId = tenantId,
                    AuditStatus = AuditStatus.待审核,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = RecentTodoCount }
                });
                // Each DAL list is requested as page 1 with PageSize = RecentTodoCount, so one
                // query per order kind yields both the full pending count (TotalCount) and up to
                // five rows for the to-do list.
                var rkPage = BuyinDal.GetBuyinMainList(new GetBuyinMainListParam
                {
                    TenantId = tenantId,
                    AuditStatus = AuditStatus.待审核,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = RecentTodoCount }
                });
                var tcPage = RtnoutDal.GetRtnoutMainList(new BaseGetOrderMainParam
                {
                    TenantId = tenantId,
                    AuditStatus = AuditStatus.待审核,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = RecentTodoCount }
                });
                // A null page counts as zero instead of failing the whole summary.
                var cgPendingAudit = (int)(cgPage?.TotalCount ?? 0);
                var rkPendingAudit = (int)(rkPage?.TotalCount ?? 0);
                var tcPendingAudit = (int)(tcPage?.TotalCount ?? 0);

                // —— 接管单：待收货 / 待验收 / 待审核 / 待入库 ——
                var (ssPendingReceive, ssPendingInspect, ssAuditPending, ssNoBuyinOrder) = CountTakeoverStates(tenantId);

                // The takeover counts come from independent queries, so one takeover row can
                // appear in several figures. A row in 收货 with 待审核 is counted in PendingInspect and
                // again inside PendingAudit. Example: 3 orders + 2 takeovers + 1 stock-in + 0
                // returns gives PendingAudit = 6.
                var stats = new MobilePurchaseChainStats
                {
                    // 待收货 = 开始处理；待验收 = 收货 且 待审核
                    PendingReceive = ssPendingReceive,
                    PendingInspect = ssPendingInspect,
                    // 待审核 = 采购订单/入库/退货的待审核 + 接管单 AuditStatus=待审核
                    PendingAudit = cgPendingAudit + ssAuditPending + rkPendingAudit + tcPendingAudit,
                    // 待入库 = 接管单 审核通过、未验收 且 未生成入库单
                    PendingStockIn = ssNoBuyinOrder
                };

                // TcMonthCount counts returns by order time in the current month regardless of
                // audit status, unlike the other badge values.
                var badges = new MobilePurchaseChainBadges
                {
                    CgPendingAudit = cgPendingAudit,
                    ShPendingInspect = ssPendingInspect,
                    RkPendingAudit = rkPendingAudit,
                    TcMonthCount = CountRtnoutThisMonth(tenantId)
                };

                // Runs its own queries only when trace codes are enabled.
                var trace = BuildTrace(tenantId);
                // The Values lists may be null here; BuildRecentTodos treats a null list as empty.
                var todos = BuildRecentTodos(tenantId, cgPage?.Values, rkPage?.Values, tcPage?.Values);

                var data = new MobilePurchaseChainSummary
                {
                    Stats = stats,
                    Badges = badges,
                    Trace = trace,
                    RecentTodos = todos
                };
                return Ok(new MobileApiResult<MobilePurchaseChainSummary> { Code = 200, Data = data });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mobile PurchaseChain GetSummary failed");
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 关键词模糊查询供应商（供移动端新建单据时选择供应商 + 供应商证件效期提示）。
        /// </summary>
        [HttpGet("suppliers")]
        public IActionResult GetSuppliers([FromQuery] string keyword, [FromQuery] int pageSize = SupplierDefaultPageSize)
        {
            try
            {
                // Out-of-range sizes are clamped, not rejected: 0 or -5 become 50 and 500 becomes
                // 200. Only the first page is ever returned.
                if (pageSize <= 0) pageSize = SupplierDefaultPageSize;
                if (pageSize > SupplierMaxPageSize) pageSize = SupplierMaxPageSize;

                var param = new GetSupplierParam
                {
                    TenantId = CurrentUser.TenantId,
                    Keyword = keyword?.Trim() ?? string.Empty,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = pageSize }
                };
                var page = SupplierDal.GetSupplierList(param);
                // A null page is returned as Code 200 with an empty list.
                var list = page?.Values ?? new List<SupplierDto>();
                var data = list.Select(MapSupplier).ToList();
                return Ok(new MobileApiResult<List<MobilePurchaseChainSupplier>> { Code = 200, Data = data });
            }
            catch (Exception ex)
            {
                // The keyword is logged as a structured property for failed lookups.
                Logger.LogError(ex, "Mobile PurchaseChain GetSuppliers failed: keyword={Keyword}", keyword);
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        #region Helpers

        /// <summary>统计接管单的 4 个待办数。</summary>
        private (int PendingReceive, int PendingInspect, int AuditPending, int NoBuyinOrder) CountTakeoverStates(string tenantId)
        {
            // Four separate COUNT queries on the same table, each with its own predicate. Pending
            // receive matches takeover status 开始处理 with any audit status.
            var pendingReceive = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId && t.TakeoverStatus == Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.开始处理)
                .Count();
            // Matches the same rows that LoadTakeoverTodos labels pending inspect.
            var pendingInspect = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId && t.TakeoverStatus == Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.收货 && t.AuditStatus == AuditStatus.待审核)
                .Count();
            var auditPending = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId && t.AuditStatus == AuditStatus.待审核)
                .Count();
            // Counts approved takeovers not yet in 验收 that have no stock-in order number. Null and
            // empty both count as missing, but a whitespace-only number does not.
            var noBuyinOrder = (int)OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId && t.AuditStatus == AuditStatus.审核通过 && t.TakeoverStatus != Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.验收 &&
                            (t.BuyinOrderNo == null || t.BuyinOrderNo == ""))
                .Count();
            return (pendingReceive, pendingInspect, auditPending, noBuyinOrder);
        }

        /// <summary>统计采购退货本月订单数（范围：本月 1 日凌晨起至下月 1 日前）。</summary>
        private int CountRtnoutThisMonth(string tenantId)
        {
            // Uses the server's local date. On any day of a month the range runs from that month's
            // first day at midnight up to, but excluding, the next month's first day. In December,
            // AddMonths rolls over into January of the next year.
            var now = DateTime.Today;
            var monthStart = new DateTime(now.Year, now.Month, 1);
            var nextMonthStart = monthStart.AddMonths(1);
            return (int)OrmDb.Instance.Fsql.Select<TradeRtnoutMainEntity>()
                .Where(t => t.TenantId == tenantId && t.OrderTime >= monthStart && t.OrderTime < nextMonthStart)
                .Count();
        }

        /// <summary>
        /// When the setting is off or Settings is null, returns Enabled = false with
        /// TodayImportedCodes 0 and PendingUpload null, and makes no query.
        /// </summary>
        private MobilePurchaseChainTrace BuildTrace(string tenantId)
        {
            var enabled = SystemContext.Settings?.IsUseAlibabaTraceCode ?? false;
            var res = new MobilePurchaseChainTrace { Enabled = enabled };
            if (!enabled) return res;

            var todayStart = DateTime.Today;
            var tomorrowStart = todayStart.AddDays(1);
            // Counts trace-code records tied to purchase stock-in orders created within today's
            // half-open range [today 00:00, tomorrow 00:00).
            res.TodayImportedCodes = (int)OrmDb.Instance.Fsql.Select<TradeMoncodeEntity>()
                .Where(m => m.TenantId == tenantId && m.OrderType == OrderType.采购入库单 && m.CreationTime >= todayStart && m.CreationTime < tomorrowStart)
                .Count();
            // The upload status must equal the literal "pending" exactly for a row to be counted.
            res.PendingUpload = (int)OrmDb.Instance.Fsql.Select<TraceUploadQueueEntity>()
                .Where(q => q.TenantId == tenantId && q.UploadStatus == TraceUploadStatusPending)
                .Count();
            return res;
        }

        /// <summary>
        /// Combines up to five rows from each of the three DAL pages with up to five takeover rows,
        /// giving at most 20 candidates. It then keeps the five with the latest Time.
        /// </summary>
        private List<MobilePurchaseChainTodo> BuildRecentTodos(string tenantId, List<PurchaseMainDto> cgItems, List<BuyinMainDto> rkItems, List<RtnoutMainDto> tcItems)
        {
            var list = new List<MobilePurchaseChainTodo>();

            foreach (var item in cgItems ?? new List<PurchaseMainDto>())
            {
                // Each source's amount is converted to decimal so all to-dos share one shape.
                list.Add(BuildTodo(OrderType.采购订单, item.OrderNo, item.SupplierName, StatusTextPendingAudit, (decimal)item.TotalAmt, item.OrderTime));
            }
            foreach (var item in rkItems ?? new List<BuyinMainDto>())
            {
                list.Add(BuildTodo(OrderType.采购入库单, item.OrderNo, item.SupplierName, StatusTextPendingAudit, (decimal)item.TotalAmt, item.OrderTime));
            }
            foreach (var item in tcItems ?? new List<RtnoutMainDto>())
            {
                list.Add(BuildTodo(OrderType.采购退货单, item.OrderNo, item.SupplierName, StatusTextPendingAudit, item.TotalAmt, item.OrderTime));
            }
            // —— 接管流程待办：待收货 / 待验收 ——
            list.AddRange(LoadTakeoverTodos(tenantId));

            // OrderByDescending is stable, so to-dos with equal Time keep their insertion order:
            // orders, stock-ins, returns, then takeovers.
            return list.OrderByDescending(t => t.Time).Take(RecentTodoCount).ToList();
        }

        /// <summary>
        /// Selects takeovers with the same two predicates as the pending receive and pending
        /// inspect counts, newest five by OrderTime. Supplier names are then resolved in a single
        /// batch query.
        /// </summary>
        private List<MobilePurchaseChainTodo> LoadTakeoverTodos(string tenantId)
        {
            // 接管单无供应商名称，按 SupplierId 批量补充，避免逐条查库。
            var items = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.TakeoverStatus == Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.开始处理 ||
                            (t.TakeoverStatus == Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.收货 && t.AuditStatus == AuditStatus.待审核))
                .OrderByDescending(t => t.OrderTime)
                .Take(RecentTodoCount)
                .ToList();

            // The IDs may contain nulls or duplicates; GetSupplierNames filters them.
            var supplierIds = items.Select(m => m.SupplierId).ToList();
            var supplierNames = GetSupplierNames(supplierIds);

            var list = new List<MobilePurchaseChainTodo>();
            foreach (var item in items)
            {
                // The query admits only two cases, so anything other than 开始处理 here is 收货 with
                // 待审核, shown as pending inspect.
                var statusText = item.TakeoverStatus == Jalvanor.Erp.Models.Common.Enums.TakeoverStatus.开始处理 ? StatusTextPendingReceive : StatusTextPendingInspect;
                // A missing supplier ID or an ID not found in the supplier table gives an empty
                // title.
                var supplierName = supplierNames.GetValueOrDefault(item.SupplierId ?? string.Empty, string.Empty);
                list.Add(BuildTodo(OrderType.接管单, item.OrderNo, supplierName, statusText, (decimal)item.TotalAmt, item.OrderTime));
            }
            return list;
        }

        /// <summary>
        /// Builds a map from the supplier ID string to its name. Null and empty IDs are dropped and
        /// duplicates removed. If no ID is left, it returns an empty map without querying. Matching
        /// uses Id.ToString(), so stored takeover IDs must have that exact text form. A null name
        /// is stored as an empty string.
        /// </summary>
        private static Dictionary<string, string> GetSupplierNames(List<string> supplierIds)
        {
            var result = new Dictionary<string, string>();
            var validIds = supplierIds.Where(s => !string.IsNullOrEmpty(s)).Select(s => s).Distinct().ToList();
            if (validIds.Count == 0) return result;

            var rows = OrmDb.Instance.Fsql.Select<SupplierEntity>()
                .Where(s => validIds.Contains(s.Id.ToString()))
                .ToList(s => new { Id = s.Id.ToString(), s.SupplierName });
            foreach (var r in rows)
            {
                result[r.Id] = r.SupplierName ?? string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Null order numbers and supplier names become empty strings. OrderType is sent as the
        /// enum member's name, for example "采购订单".
        /// </summary>
        private static MobilePurchaseChainTodo BuildTodo(OrderType orderType, string orderNo, string supplierName, string statusText, decimal amount, DateTime time)
        {
            return new MobilePurchaseChainTodo
            {
                OrderType = orderType.ToString(),
                OrderNo = orderNo ?? string.Empty,
                Title = supplierName ?? string.Empty,
                StatusText = statusText,
                Amount = amount,
                Time = time
            };
        }

        /// <summary>
        /// Maps a supplier row to the picker view. It adds a linked flag and, when an expiry date
        /// is present, licence display fields.
        /// </summary>
        private static MobilePurchaseChainSupplier MapSupplier(SupplierDto s)
        {
            var view = new MobilePurchaseChainSupplier
            {
                Id = s.Id.ToString(),
                SupplierName = s.SupplierName ?? string.Empty,
                EntId = s.EntId ?? string.Empty,
                RefEntId = s.RefEntId ?? string.Empty
            };
            // Whitespace-only IDs count as not linked.
            view.IsLinked = !string.IsNullOrWhiteSpace(view.EntId) || !string.IsNullOrWhiteSpace(view.RefEntId);
            // default(DateTime) is treated as "not filled": LicenseExpireDate and LicenseText then
            // stay null and Expired stays false. The text shows only year and month. Expired uses
            // a strict date comparison, so a licence expiring today is not yet expired.
            if (s.LicenseExpiryDate != default)
            {
                view.LicenseExpireDate = s.LicenseExpiryDate;
                view.LicenseText = $"经营许可证有效期至 {s.LicenseExpiryDate:yyyy-MM}";
                view.Expired = s.LicenseExpiryDate.Date < DateTime.Today;
            }
            return view;
        }

        #endregion
    }

    #region View Models

    /// <summary>移动端采购链 ⇄ 概览 视图模型集合。</summary>
    public class MobilePurchaseChainSummary
    {
        /// <summary>
        /// Sub-objects default to empty instances, so the serialized summary never has null
        /// sections.
        /// </summary>
        public MobilePurchaseChainStats Stats { get; set; } = new();
        public MobilePurchaseChainBadges Badges { get; set; } = new();
        public MobilePurchaseChainTrace Trace { get; set; } = new();
        public List<MobilePurchaseChainTodo> RecentTodos { get; set; } = new();
    }

    /// <summary>
    /// Filled in GetSummary; PendingAudit spans all four order kinds, while the other three come
    /// from takeover orders only.
    /// </summary>
    public class MobilePurchaseChainStats
    {
        public int PendingReceive { get; set; }
        public int PendingInspect { get; set; }
        public int PendingAudit { get; set; }
        public int PendingStockIn { get; set; }
    }

    /// <summary>
    /// Per-module badge numbers; the prefixes match the local variable prefixes used in GetSummary.
    /// </summary>
    public class MobilePurchaseChainBadges
    {
        public int CgPendingAudit { get; set; }
        public int ShPendingInspect { get; set; }
        public int RkPendingAudit { get; set; }
        public int TcMonthCount { get; set; }
    }

    public class MobilePurchaseChainTrace
    {
        public bool Enabled { get; set; }
        public int TodayImportedCodes { get; set; }
        /// <summary>
        /// Nullable so the client can tell "trace disabled" (null) apart from a real zero.
        /// </summary>
        public int? PendingUpload { get; set; }
    }

    /// <summary>
    /// One merged to-do row; Title holds the supplier name, and Time is the order time used for
    /// sorting.
    /// </summary>
    public class MobilePurchaseChainTodo
    {
        public string OrderType { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string StatusText { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>供应商简要信息（供移动端选择供应商 + 供应商证件效期提示使用）。</summary>
    public class MobilePurchaseChainSupplier
    {
        /// <summary>
        /// String form of the supplier's ID, made with ToString in MapSupplier.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public string EntId { get; set; } = string.Empty;
        public string RefEntId { get; set; } = string.Empty;
        /// <summary>是否已关联企业（EntId 或 RefEntId 非空）。</summary>
        public bool IsLinked { get; set; }
        /// <summary>经营许可证到期日（可空，未填写时为 null）。</summary>
        public DateTime? LicenseExpireDate { get; set; }
        /// <summary>
        /// 证件效期展示文案（仅当有效期已填写时才有值），例如：「经营许可证有效期至 2026-08」。
        /// </summary>
        public string? LicenseText { get; set; }
        /// <summary>是否已过期（仅当 LicenseExpireDate 非空且 LicenseExpireDate &lt; Today 时为 true）。</summary>
        public bool Expired { get; set; }
    }
    #endregion
}
