/*
 * Per-user shift handover for mobile clients. GetCurrent summarises sales from the user's last
 * handover up to now, and Submit saves a new handover record over that same window. History pages
 * the saved records. All three queries are limited to the current user's tenant and string user
 * id. Each saved record's ShiftEnd becomes the next shift's start, which chains shifts together.
 * Failures and auth problems come back as HTTP 200, with the status (401, 400, 500) carried in the
 * body's Code field.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Common.Interfaces;
    using Jalvanor.Erp.Models.Entites;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// 移动端交接班接口
    /// 使用 JWT Bearer 认证
    /// </summary>
    [ApiController]
    [Route("api/mobile/handover")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileHandoverController : ControllerBase
    {
        /// <summary>
        /// Supplies Id, UserCode, UserName and TenantId; every query below is scoped by these.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Used only by Submit to persist a handover; reads go straight through OrmDb.
        /// </summary>
        private readonly MobileHandoverDal HandoverDal;

        public MobileHandoverController(ICurrentUser currentUser, MobileHandoverDal handoverDal)
        {
            // Both dependencies are required; a missing registration fails at construction instead
            // of inside an action.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            HandoverDal = handoverDal ?? throw new ArgumentNullException(nameof(handoverDal));
        }

        /// <summary>
        /// 获取当前汇总数据
        /// GET /api/mobile/handover/current
        /// </summary>
        [HttpGet("current")]
        public IActionResult GetCurrent()
        {
            try
            {
                // The id is turned into a string because handover UserId and sale CreatorId are
                // compared against it as strings.
                var userId = CurrentUser.Id?.ToString();
                var userCode = CurrentUser.UserCode ?? string.Empty;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                var tenantId = CurrentUser.TenantId;

                // 查找上一次交接班记录，用作本次班次的起点
                var lastHandover = OrmDb.Instance.Fsql.Select<ShiftHandoverEntity>()
                    .Where(h => h.TenantId == tenantId)
                    .Where(h => h.UserId == userId)
                    .OrderByDescending(h => h.ShiftEnd)
                    .First();

                var isFirstShift = lastHandover == null;
                // With no earlier handover the window falls back to the last 24 hours of local
                // time, e.g. a request at 10:00 starts from 10:00 the day before.
                var shiftStart = lastHandover?.ShiftEnd ?? DateTime.Now.AddHours(-24);
                var shiftEnd = DateTime.Now;

                // 统计班次内的销售记录
                // 有收银号按收银号过滤；无收银号则按 CreatorId 过滤（兼容老 PC 数据）
                var sales = OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                    .Where(s => s.TenantId == tenantId)
                    .Where(s => (userCode != string.Empty && s.CashierId == userCode) || ((s.CashierId == null || s.CashierId == string.Empty) && s.CreatorId == userId))
                    .Where(s => s.OrderTime >= shiftStart && s.OrderTime <= shiftEnd)
                    .ToList(s => new { s.TotalAmt, s.PayType });

                // 按支付方式分组统计
                decimal cashAmount = 0, cardAmount = 0, qrAmount = 0, otherAmount = 0;
                // Sales match on CashierId when the user has a code, or, only for rows whose
                // CashierId is null or empty, on CreatorId. Both window bounds are inclusive. Only
                // TotalAmt and PayType are fetched.
                foreach (var s in sales)
                {
                    // Any pay type other than Cash, Card and QR counts as other. Example: sales of
                    // 50 cash, 30 QR and 20 of another type give 50/0/30/20.
                    switch (s.PayType)
                    {
                        case PayType.Cash: cashAmount += s.TotalAmt; break;
                        case PayType.Card: cardAmount += s.TotalAmt; break;
                        case PayType.QR: qrAmount += s.TotalAmt; break;
                        default: otherAmount += s.TotalAmt; break;
                    }
                }

                // Equals the sum of every matched sale: 100 in the example above.
                var totalAmount = cashAmount + cardAmount + qrAmount + otherAmount;

                // IsFirstShift tells the client that the window is the 24-hour fallback rather
                // than a real previous handover.
                return Ok(new MobileApiResult<MobileHandoverSummary>
                {
                    Code = 200,
                    Data = new MobileHandoverSummary
                    {
                        UserId = userId,
                        ShiftStart = shiftStart,
                        ShiftEnd = shiftEnd,
                        OrderCount = sales.Count,
                        TotalAmount = totalAmount,
                        CashAmount = cashAmount,
                        CardAmount = cardAmount,
                        QrAmount = qrAmount,
                        OtherAmount = otherAmount,
                        IsFirstShift = isFirstShift
                    }
                });
            }
            catch (Exception ex)
            {
                // The exception message is passed through to the client in the body.
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 提交交接班
        /// POST /api/mobile/handover
        /// </summary>
        [HttpPost("")]
        public async Task<IActionResult> Submit([FromBody] MobileHandoverSubmitRequest req)
        {
            try
            {
                var userId = CurrentUser.Id?.ToString();
                var username = CurrentUser.UserName ?? string.Empty;
                // Id is also checked for null because Id.Value is read when saving.
                if (string.IsNullOrEmpty(userId) || CurrentUser.Id == null)
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // A missing or unparsable body binds to null and is rejected before any query
                // runs.
                if (req == null)
                    return Ok(new MobileApiResult { Code = 400, Message = "请求为空" });

                var tenantId = CurrentUser.TenantId;
                // 查找上一次交接班记录，用作本次班次的起点
                var lastHandover = OrmDb.Instance.Fsql.Select<ShiftHandoverEntity>()
                    .Where(h => h.TenantId == tenantId)
                    .Where(h => h.UserId == userId)
                    .OrderByDescending(h => h.ShiftEnd)
                    .First();

                // The window is recomputed on the server, the same way as in GetCurrent; the
                // client never supplies start or end.
                var shiftStart = lastHandover?.ShiftEnd ?? DateTime.Now.AddHours(-24);
                var shiftEnd = DateTime.Now;

                // 客户端传来的 OtherAmount 视为「其他支付方式合计」，写入 TotalAmount
                var otherAmount = req.OtherAmount;
                // The total comes from the client's figures, not from sales: 100 + 50 + 30 + 20
                // gives 200. OtherAmount has no field of its own on the entity and survives only
                // inside TotalAmount.
                var totalAmount = req.CashAmount + req.CardAmount + req.QrAmount + otherAmount;

                var entity = new ShiftHandoverEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    UserId = userId,
                    UserName = username,
                    ShiftStart = shiftStart,
                    ShiftEnd = shiftEnd,
                    CashAmount = req.CashAmount,
                    CardAmount = req.CardAmount,
                    QrAmount = req.QrAmount,
                    TotalAmount = totalAmount,
                    Remark = req.Remark
                };

                // Once saved, this record's ShiftEnd becomes the start for the next GetCurrent and
                // Submit of this user.
                await HandoverDal.SaveShiftAsync(entity, CurrentUser.Id.Value);

                // Returns the new record's id as a string in Data.
                return Ok(new MobileApiResult<string> { Code = 200, Message = "交接班成功", Data = entity.Id.ToString() });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "交接班失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 历史交接班记录
        /// GET /api/mobile/handover/history
        /// </summary>
        [HttpGet("history")]
        public IActionResult History([FromQuery] int pageIndex = 1, [FromQuery] int pageSize = 20)
        {
            try
            {
                var userId = CurrentUser.Id?.ToString();
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                var tenantId = CurrentUser.TenantId;
                // A separate query is built for the count so paging does not affect the total.
                var total = OrmDb.Instance.Fsql.Select<ShiftHandoverEntity>()
                    .Where(h => h.TenantId == tenantId)
                    .Where(h => h.UserId == userId);

                // Runs the count over all of the user's records in the tenant.
                var total2 = total.Count();

                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 and takes 20, newest
                // ShiftEnd first. Rows are loaded first and then mapped in memory, and null UserId
                // or UserName become "".
                var records = OrmDb.Instance.Fsql.Select<ShiftHandoverEntity>()
                    .Where(h => h.TenantId == tenantId)
                    .Where(h => h.UserId == userId)
                    .OrderByDescending(h => h.ShiftEnd)
                    .Skip((pageIndex - 1) * pageSize)
                    .Take(pageSize)
                    .ToList()
                    .Select(h => new MobileHandoverHistoryDto
                    {
                        Id = h.Id.ToString(),
                        UserId = h.UserId ?? "",
                        UserName = h.UserName ?? "",
                        ShiftStart = h.ShiftStart,
                        ShiftEnd = h.ShiftEnd,
                        CashAmount = h.CashAmount,
                        CardAmount = h.CardAmount,
                        QrAmount = h.QrAmount,
                        TotalAmount = h.TotalAmount,
                        Remark = h.Remark
                    }).ToList();

                // Total is the full record count, cast to int, alongside the requested paging
                // values as received.
                return Ok(new MobileApiResult<MobilePagedData<MobileHandoverHistoryDto>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileHandoverHistoryDto>
                    {
                        Items = records,
                        Total = (int)total2,
                        PageIndex = pageIndex,
                        PageSize = pageSize
                    }
                });
            }
            catch (Exception ex)
            {
                // Same body-level error pattern as the other actions.
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }
    }

    /// <summary>交接班汇总</summary>
    public class MobileHandoverSummary
    {
        public string UserId { get; set; } = "";
        /// <summary>
        /// Always set by GetCurrent even though it is declared nullable.
        /// </summary>
        public DateTime? ShiftStart { get; set; }
        public DateTime? ShiftEnd { get; set; }
        public int OrderCount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal CashAmount { get; set; }
        public decimal CardAmount { get; set; }
        public decimal QrAmount { get; set; }
        /// <summary>
        /// Exists only on the live summary; a submitted other amount is kept only through the
        /// stored total.
        /// </summary>
        public decimal OtherAmount { get; set; }
        /// <summary>
        /// True when no previous handover exists, meaning the window is the 24-hour fallback.
        /// </summary>
        public bool IsFirstShift { get; set; }
    }

    /// <summary>交接班提交</summary>
    public class MobileHandoverSubmitRequest
    {
        public decimal CashAmount { get; set; }
        public decimal CardAmount { get; set; }
        public decimal QrAmount { get; set; }
        /// <summary>
        /// Added into TotalAmount on submit; it is not stored separately.
        /// </summary>
        public decimal OtherAmount { get; set; }
        /// <summary>
        /// Optional; copied to the record as given.
        /// </summary>
        public string? Remark { get; set; }
    }

    /// <summary>交接班历史记录项</summary>
    public class MobileHandoverHistoryDto
    {
        public string Id { get; set; } = "";
        public string UserId { get; set; } = "";
        public string UserName { get; set; } = "";
        public DateTime? ShiftStart { get; set; }
        public DateTime? ShiftEnd { get; set; }
        public decimal CashAmount { get; set; }
        public decimal CardAmount { get; set; }
        public decimal QrAmount { get; set; }
        /// <summary>
        /// The client-submitted total, including other payment methods, not a recomputed sales sum.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public string? Remark { get; set; }
    }
}
