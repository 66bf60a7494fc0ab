/*
 * Serves the mobile member API: searching and reading members, recharging balance, adjusting
 * points, and listing balance/points history and points plans, each scoped to the caller's
 * TenantId from the injected ICurrentUser. Every action queries through the shared
 * OrmDb.Instance.Fsql, maps entities to mobile DTOs through private static builders, and wraps the
 * result in MobileApiResult. Every action returns HTTP 200, with the outcome in Code (200, 400,
 * 404 or 500) and any caught exception text in Message. Recharge runs its update, re-read and
 * ledger insert in one transaction, while AdjustPoints updates first and writes its ledger row on
 * a best-effort basis.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 会员相关 API
    /// - GET /api/mobile/member/search?kw=...     最近会员 Top 20 / 关键词搜索
    /// - GET /api/mobile/member/{id}              单个会员详情
    /// - POST /api/mobile/member/{id}/recharge    充值
    /// - GET /api/mobile/member/{id}/history      余额 / 积分变动历史（type=all|balance|integral）
    /// 鉴权：Bearer
    /// </summary>
    [ApiController]
    [Route("api/mobile/member")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileMemberController : ControllerBase
    {
        /// <summary>
        /// Source of the TenantId that scopes every query, and of the Id and UserName stamped on
        /// ledger rows as the operator.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public MobileMemberController(ICurrentUser currentUser)
        {
            // A null user fails construction, so the actions can dereference CurrentUser without
            // checks.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 会员搜索：kw 为空时返回最近消费 Top 20；有关键词按姓名/手机号/卡号模糊匹配
        /// </summary>
        [HttpGet("search")]
        public IActionResult Search([FromQuery] string kw, [FromQuery] int pageIndex = 1, [FromQuery] int pageSize = 20)
        {
            try
            {
                var tenantId = CurrentUser.TenantId;
                var query = OrmDb.Instance.Fsql.Select<MemberEntity>()
                    .Where(m => m.TenantId == tenantId);

                // A whitespace-only kw counts as empty, so the query keeps every member of the
                // tenant and the ordering below returns the most recent buyers first.
                if (!string.IsNullOrWhiteSpace(kw))
                {
                    var k = kw.Trim();
                    // A member matches when the trimmed keyword is a substring of any of these
                    // five fields; for example kw " 138 " becomes 138 and matches a phone or card
                    // number that contains it.
                    query = query.Where(m =>
                        m.Phone.Contains(k) ||
                        m.CardNo.Contains(k) ||
                        m.MemberName.Contains(k) ||
                        m.MemberCode.Contains(k) ||
                        m.MemberDoCode.Contains(k));
                }

                // The total is counted on the filtered query before paging, so the client can work
                // out the page count; it is cast to int in the response.
                var total = query.Count();
                // Paging arithmetic: pageIndex 3 with pageSize 20 skips 40 rows and takes rows 41
                // to 60. Rows are materialized with ToList before ToDto runs, so the mapping
                // happens in memory rather than being translated to SQL.
                var items = query
                    .OrderByDescending(m => m.LastBuyTime)
                    .Skip((pageIndex - 1) * pageSize)
                    .Take(pageSize)
                    .ToList()
                    .Select(ToDto)
                    .ToList();

                return Ok(new MobileApiResult<MobilePagedData<MobileMemberDto>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileMemberDto>
                    {
                        Items = items,
                        Total = (int)total,
                        PageIndex = pageIndex,
                        PageSize = pageSize
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures still return HTTP 200; the client must check for Code 500 and read the
                // exception text in Message.
                return Ok(new MobileApiResult { Code = 500, Message = "搜索失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 获取单个会员详情
        /// </summary>
        [HttpGet("{memberId}")]
        public IActionResult Get(Guid memberId)
        {
            try
            {
                var tenantId = CurrentUser.TenantId;
                // Both tenant and id must match, so an id that belongs to another tenant yields
                // null and the 404 branch.
                var m = OrmDb.Instance.Fsql.Select<MemberEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.Id == memberId)
                    .First();

                if (m == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "会员不存在" });
                }

                return Ok(new MobileApiResult<MobileMemberDto>
                {
                    Code = 200,
                    Data = ToDto(m)
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 会员充值
        /// 流程：直接更新余额 Balance += Amount + GiftAmount；
        ///      写一条 MemberBalanceChangeRecord 流水
        /// </summary>
        [HttpPost("{memberId}/recharge")]
        public IActionResult Recharge(Guid memberId, [FromBody] MobileRechargeRequest req)
        {
            try
            {
                // A null body or a zero or negative Amount is rejected before any database access.
                if (req == null || req.Amount <= 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "充值金额必须大于 0" });
                }

                var tenantId = CurrentUser.TenantId;
                var member = OrmDb.Instance.Fsql.Select<MemberEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.Id == memberId)
                    .First();

                if (member == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "会员不存在" });
                }

                // A missing gift counts as zero and a negative gift is clamped to zero, so
                // totalIncoming is never below Amount.
                var gift = req.GiftAmount ?? 0m;
                if (gift < 0) gift = 0;

                var totalIncoming = req.Amount + gift;
                // These starting values are overwritten inside the transaction; the closure
                // assigns them so the response reports the balance read back after the update.
                var newBalance = member.Balance;
                var balanceBefore = member.Balance;
                // One timestamp is shared by LastRechargeTime and the ledger row's TradeTime.
                var now = DateTime.Now;

                // The increment, the re-read and the ledger insert run in one transaction, so an
                // exception in any step rolls them back together and surfaces in the outer catch
                // as Code 500.
                OrmDb.Instance.Fsql.Transaction(() =>
                {
                    // 更新余额 + 最近充值时间
                    OrmDb.Instance.Fsql.Update<MemberEntity>()
                        .Set(x => x.Balance + totalIncoming)
                        .Set(x => x.LastRechargeTime, now)
                        .Where(x => x.Id == memberId)
                        .ExecuteAffrows();

                    // The balance is re-read after the increment instead of being computed from
                    // member.Balance, so the reported after-value is the stored value following
                    // this update.
                    newBalance = OrmDb.Instance.Fsql.Select<MemberEntity>()
                        .Where(x => x.Id == memberId)
                        .First(x => x.Balance);
                    // The before-balance is derived back from the new value: a stored 100, Amount
                    // 200 and gift 20 give totalIncoming 220, newBalance 320 and balanceBefore
                    // 100.
                    balanceBefore = newBalance - totalIncoming;

                    // 写流水
                    var changeRecord = new MemberBalanceChangeRecordEntity
                    {
                        Id = Guid.NewGuid(),
                        MemberId = memberId,
                        MemberCode = member.MemberCode ?? string.Empty,
                        MemberName = member.MemberName ?? string.Empty,
                        RechargeAmt = req.Amount,
                        GiftAmt = gift,
                        TotalAmt = totalIncoming,
                        PreAmt = balanceBefore,
                        AfterAmt = newBalance,
                        Remark = string.IsNullOrWhiteSpace(req.Remark) ? "手机端会员充值" : req.Remark,
                        SaleNo = string.Empty,
                        TradeTime = now,
                        ChangeType = ChargeRecordType.Charging,  // 充值
                        OperatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                        OperatorName = CurrentUser.UserName ?? string.Empty
                    };
                    // The ledger row keeps the recharge, gift and total amounts separately;
                    // BuildBalanceHistoryDto later reads TotalAmt for Charging rows.
                    OrmDb.Instance.Fsql.Insert(changeRecord).ExecuteAffrows();
                });

                // Amount in the response is the paid amount only, without the gift, while both
                // balance fields include the gift.
                return Ok(new MobileApiResult<MobileRechargeResult>
                {
                    Code = 200,
                    Message = "充值成功",
                    Data = new MobileRechargeResult
                    {
                        MemberId = memberId.ToString(),
                        BalanceBefore = balanceBefore,
                        BalanceAfter = newBalance,
                        Amount = req.Amount,
                        PayMethod = req.PayMethod
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "充值失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 获取会员变动历史（余额 + 积分）
        /// GET /api/mobile/member/{id}/history?type=all|balance|integral&limit=50
        /// </summary>
        [HttpGet("{memberId}/history")]
        public IActionResult GetHistory(Guid memberId, [FromQuery] string type = "all", [FromQuery] int limit = 50)
        {
            try
            {
                // Limit is clamped to 1 to 200, and zero or a negative value falls back to 50.
                if (limit <= 0) limit = 50;
                if (limit > 200) limit = 200;
                var tenantId = CurrentUser.TenantId;
                // Type is matched case-insensitively after trimming, and null means all; any other
                // value than all, balance or integral runs neither query and returns an empty
                // list.
                var kindFilter = (type ?? "all").Trim().ToLowerInvariant();

                var items = new List<MobileMemberHistoryItemDto>();
                int balanceCount = 0;
                int integralCount = 0;

                // ---- 余额变动 ----
                if (kindFilter == "all" || kindFilter == "balance")
                {
                    // Each source is fetched newest first and capped at limit on its own, so the
                    // merge below can pick the newest limit rows across both sources.
                    var rows = OrmDb.Instance.Fsql.Select<MemberBalanceChangeRecordEntity>()
                        .Where(x => x.TenantId == tenantId)
                        .Where(x => x.MemberId == memberId)
                        .OrderByDescending(x => x.TradeTime)
                        .Take(limit)
                        .ToList();
                    balanceCount = rows.Count;
                    items.AddRange(rows.Select(BuildBalanceHistoryDto));
                }

                // ---- 积分变动 ----
                if (kindFilter == "all" || kindFilter == "integral")
                {
                    // Integral rows are ordered by BusiOrderTime, which is also the time the DTO
                    // builder uses for them when it is set.
                    var rows = OrmDb.Instance.Fsql.Select<MemberIntegralChangeRecordEntity>()
                        .Where(x => x.TenantId == tenantId)
                        .Where(x => x.MemberId == memberId)
                        .OrderByDescending(x => x.BusiOrderTime)
                        .Take(limit)
                        .ToList();
                    integralCount = rows.Count;
                    items.AddRange(rows.Select(BuildIntegralHistoryDto));
                }

                // 按时间倒序，合并 & 截取
                var sorted = items
                    .OrderByDescending(x => x.TradeTime ?? DateTime.MinValue)
                    .Take(limit)
                    .ToList();

                // BalanceCount and IntegralCount are rows fetched before the merged cut, so their
                // sum can exceed TotalCount: with limit 50, 50 balance rows and 30 integral rows
                // merge to 80, and 50 are returned. Items with a null TradeTime sort last.
                return Ok(new MobileApiResult<MobileMemberHistoryResultDto>
                {
                    Code = 200,
                    Data = new MobileMemberHistoryResultDto
                    {
                        Items = sorted,
                        TotalCount = sorted.Count,
                        BalanceCount = balanceCount,
                        IntegralCount = integralCount
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询变动历史失败: " + ex.Message });
            }
        }

        /// <summary>
        /// ChangeType picks both the English RecordType code and the Chinese label, and any
        /// unlisted type falls to Other.
        /// </summary>
        private static MobileMemberHistoryItemDto BuildBalanceHistoryDto(MemberBalanceChangeRecordEntity e)
        {
            string kind, typeText;
            switch (e.ChangeType)
            {
                case ChargeRecordType.Charging:
                    kind = "Charging";
                    typeText = "充值";
                    break;
                case ChargeRecordType.Shopping:
                    kind = "Shopping";
                    typeText = "消费";
                    break;
                case ChargeRecordType.Modify:
                    kind = "Modify";
                    typeText = "人工调整";
                    break;
                default:
                    kind = "Other";
                    typeText = "系统";
                    break;
            }

            // Charging rows use TotalAmt when it is non-zero and otherwise the after-minus-before
            // difference; every other type uses the difference. Example: a Charging row with
            // TotalAmt 220 shows +¥220.00, and a Shopping row going from 200 to 170 gives -30,
            // shown as -¥30.00.
            var changeValue = e.TotalAmt != 0m ? e.TotalAmt : (e.AfterAmt - e.PreAmt);
            // 非充值类按前后余额差计算
            if (e.ChangeType != ChargeRecordType.Charging)
            {
                changeValue = e.AfterAmt - e.PreAmt;
            }

            // The sign is chosen here and the absolute value is formatted with two decimals, so a
            // zero change shows as +¥0.00.
            var changeText = changeValue >= 0 ? $"+¥{Math.Abs(changeValue):F2}" : $"-¥{Math.Abs(changeValue):F2}";

            // TradeTime falls back to CreationTime when it holds the default value, so the merged
            // history still has a time to sort on.
            return new MobileMemberHistoryItemDto
            {
                Id = e.Id.ToString(),
                Kind = "balance",
                KindLabel = "余额",
                TypeText = typeText,
                RecordType = kind,
                ChangeValue = changeValue,
                ChangeText = changeText,
                PreValue = e.PreAmt,
                AfterValue = e.AfterAmt,
                AfterText = $"¥{e.AfterAmt:F2}",
                TradeTime = e.TradeTime == default ? e.CreationTime : e.TradeTime,
                Remark = e.Remark ?? string.Empty,
                OperatorName = e.OperatorName ?? string.Empty,
                OrderNo = e.SaleNo ?? string.Empty
            };
        }

        /// <summary>
        /// Mirrors the balance builder for points rows, with its own labels for each
        /// IntegralRecordType.
        /// </summary>
        private static MobileMemberHistoryItemDto BuildIntegralHistoryDto(MemberIntegralChangeRecordEntity e)
        {
            string kind, typeText;
            switch (e.ChangeType)
            {
                case IntegralRecordType.Charging:
                    kind = "Charging";
                    typeText = "充值赠送";
                    break;
                case IntegralRecordType.Shopping:
                    kind = "Shopping";
                    typeText = "消费累积";
                    break;
                case IntegralRecordType.Modify:
                    kind = "Modify";
                    typeText = "人工调整";
                    break;
                default:
                    kind = "Other";
                    typeText = "系统";
                    break;
            }

            // Unlike balance rows, ChangeIntegral is used for every type whenever it is non-zero,
            // with the difference as fallback: ChangeIntegral 0 with 100 before and 80 after gives
            // -20, shown as -20 分. F0 rounds fractional points to whole numbers in the text.
            var changeValue = e.ChangeIntegral != 0m ? e.ChangeIntegral : (e.AfterIntegral - e.PreIntegral);
            var changeText = changeValue >= 0 ? $"+{Math.Abs(changeValue):F0} 分" : $"-{Math.Abs(changeValue):F0} 分";

            // The time is BusiOrderTime when set and CreationTime otherwise; OrderNo carries the
            // business order number.
            return new MobileMemberHistoryItemDto
            {
                Id = e.Id.ToString(),
                Kind = "integral",
                KindLabel = "积分",
                TypeText = typeText,
                RecordType = kind,
                ChangeValue = changeValue,
                ChangeText = changeText,
                PreValue = e.PreIntegral,
                AfterValue = e.AfterIntegral,
                AfterText = $"{e.AfterIntegral:F0} 分",
                TradeTime = e.BusiOrderTime ?? e.CreationTime,
                Remark = e.Remark ?? string.Empty,
                OperatorName = e.OperatorName ?? string.Empty,
                OrderNo = e.BusiOrderNo ?? string.Empty
            };
        }

        // ========================================================
        // GET /api/mobile/member/points/plans?kw=&status=&limit=100
        // 移动端积分方案列表（只读）
        // ========================================================
        [HttpGet("points/plans")]
        public IActionResult GetPointsPlans([FromQuery] string kw,
                                            [FromQuery] string status,
                                            [FromQuery] int limit = 100)
        {
            try
            {
                var tenantId = CurrentUser.TenantId;
                // A single now is used by the counts, the status filter and each DTO's status, so
                // all of them judge against the same instant.
                var now = DateTime.Now;

                // Soft-deleted plans are excluded; the keyword filter below narrows only this base
                // query.
                var baseQuery = OrmDb.Instance.Fsql.Select<MemberIntegralPlanEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false);

                if (!string.IsNullOrWhiteSpace(kw))
                {
                    var k = kw.Trim();
                    // A plan matches when the trimmed keyword is a substring of its name or
                    // content.
                    baseQuery = baseQuery.Where(x => x.PlanName.Contains(k) || x.Content.Contains(k));
                }

                // 统计
                var totalCount = (int)OrmDb.Instance.Fsql.Select<MemberIntegralPlanEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false).Count();
                // The summary counts use fresh queries over all non-deleted plans of the tenant
                // and ignore kw and status, so they describe the whole tenant rather than the
                // returned list. An unset bound is stored as DateTime.MinValue and treated as
                // open: active means the start is unset or reached and the end is unset or not yet
                // passed.
                var activeCount = (int)OrmDb.Instance.Fsql.Select<MemberIntegralPlanEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                    .Where(x => (x.PrizeStartTime == DateTime.MinValue || x.PrizeStartTime <= now) &&
                                (x.PrizeEndTime == DateTime.MinValue || x.PrizeEndTime >= now))
                    .Count();
                // A plan whose start is after now and whose end is before now is counted in both
                // upcoming and ended, and its DTO shows it as ended.
                var upcomingCount = (int)OrmDb.Instance.Fsql.Select<MemberIntegralPlanEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                    .Where(x => x.PrizeStartTime != DateTime.MinValue && x.PrizeStartTime > now)
                    .Count();
                var endedCount = (int)OrmDb.Instance.Fsql.Select<MemberIntegralPlanEntity>()
                    .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                    .Where(x => x.PrizeEndTime != DateTime.MinValue && x.PrizeEndTime < now)
                    .Count();

                // 状态筛选
                var q = baseQuery;
                // Status is trimmed and lowercased; an empty or unknown value applies no status
                // filter.
                switch ((status ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "active":
                        q = q.Where(x => (x.PrizeStartTime == DateTime.MinValue || x.PrizeStartTime <= now) &&
                                         (x.PrizeEndTime == DateTime.MinValue || x.PrizeEndTime >= now));
                        break;
                    case "upcoming":
                        q = q.Where(x => x.PrizeStartTime != DateTime.MinValue && x.PrizeStartTime > now);
                        break;
                    case "ended":
                        q = q.Where(x => x.PrizeEndTime != DateTime.MinValue && x.PrizeEndTime < now);
                        break;
                }

                // The newest plans by CreationTime come first, up to limit rows.
                var list = q.OrderByDescending(x => x.CreationTime)
                            .Take(limit)
                            .ToList();

                // 批量查商品名
                var goodCodes = list
                    .Where(x => x.PrizeMode == IntegralPrizeMode.ExchangeGoods && !string.IsNullOrWhiteSpace(x.GoodCode))
                    .Select(x => x.GoodCode.Trim())
                    .Distinct()
                    .ToList();
                // Goods names are fetched in one query for all exchange-goods plans on the page;
                // when there are no codes, the map stays empty and the query is skipped.
                var goodNameMap = new Dictionary<string, string>();
                if (goodCodes.Count > 0)
                {
                    var goodRows = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                        .Where(g => g.TenantId == tenantId && goodCodes.Contains(g.GoodCode))
                        .ToList(g => new { g.GoodCode, g.GoodName });
                    // Grouping by GoodCode keeps the first name when several goods rows share a
                    // code, so ToDictionary never meets a duplicate key; null names become empty
                    // strings.
                    goodNameMap = goodRows
                        .Where(x => !string.IsNullOrWhiteSpace(x.GoodCode))
                        .GroupBy(x => x.GoodCode)
                        .ToDictionary(g => g.Key, g => g.First().GoodName ?? string.Empty);
                }

                var dtoList = list.Select(x => BuildPointsPlanDto(x, now, goodNameMap)).ToList();

                return Ok(new MobileApiResult<MobilePointsPlanListResultDto>
                {
                    Code = 200,
                    Data = new MobilePointsPlanListResultDto
                    {
                        Items = dtoList,
                        TotalCount = totalCount,
                        ActiveCount = activeCount,
                        UpcomingCount = upcomingCount,
                        EndedCount = endedCount
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "查询积分方案失败: " + ex.Message });
            }
        }

        /// <summary>
        /// Display text and colours come from the dates and the prize mode. Ended is tested before
        /// upcoming, and a plan that is neither is shown as 进行中, including one with both bounds
        /// unset.
        /// </summary>
        private static MobilePointsPlanItemDto BuildPointsPlanDto(MemberIntegralPlanEntity e, DateTime now,
                                                                   Dictionary<string, string> goodNameMap)
        {
            // 状态计算：依据起止时间推算
            bool isEnded = e.PrizeEndTime != DateTime.MinValue && e.PrizeEndTime < now;
            bool isUpcoming = e.PrizeStartTime != DateTime.MinValue && e.PrizeStartTime > now;
            string statusText, statusColor, statusBg;
            if (isEnded) { statusText = "已结束"; statusColor = "#6B7280"; statusBg = "#F3F4F6"; }
            else if (isUpcoming) { statusText = "未开始"; statusColor = "#1D4ED8"; statusBg = "#DBEAFE"; }
            else { statusText = "进行中"; statusColor = "#047857"; statusBg = "#D1FAE5"; }

            // 奖品类型文案
            string prizeModeText = e.PrizeMode switch
            {
                IntegralPrizeMode.ExchangeGoods => "兑换商品",
                IntegralPrizeMode.ExchangeBalance => "兑换余额",
                IntegralPrizeMode.Other => "兑换奖品",
                _ => e.PrizeMode.ToString()
            };

            // 奖品详情文案
            string prizeDetail;
            // The detail depends on the mode: goods show name and quantity, balance shows the
            // amount with thousands separators and two decimals, and other shows the prize name or
            // a placeholder.
            switch (e.PrizeMode)
            {
                case IntegralPrizeMode.ExchangeGoods:
                    // The goods name comes from the map when the code is found there, and
                    // otherwise the code itself is shown, or — when it is null; for example code
                    // A01 with quantity 2 and no map entry gives "A01 × 2".
                    var goodNameText = (!string.IsNullOrWhiteSpace(e.GoodCode) && goodNameMap.TryGetValue(e.GoodCode, out var gn))
                                       ? gn : (e.GoodCode ?? "—");
                    prizeDetail = $"{goodNameText} × {e.Quantity}";
                    break;
                case IntegralPrizeMode.ExchangeBalance:
                    prizeDetail = $"¥ {e.BlanceAmount:N2}";
                    break;
                case IntegralPrizeMode.Other:
                    prizeDetail = string.IsNullOrWhiteSpace(e.PrizeName) ? "其它奖品" : e.PrizeName;
                    break;
                default:
                    prizeDetail = "—";
                    break;
            }

            // 有效期文案
            bool isLongTerm = (e.PrizeStartTime == DateTime.MinValue && e.PrizeEndTime == DateTime.MinValue);
            // The plan is 长期有效 only when both bounds are unset; with just one unset, that side
            // reads 不限, as in 不限 ~ followed by the end date.
            string dateRangeText;
            if (isLongTerm)
            {
                dateRangeText = "长期有效";
            }
            else
            {
                var start = e.PrizeStartTime == DateTime.MinValue ? "不限" : e.PrizeStartTime.ToString("yyyy-MM-dd");
                var end = e.PrizeEndTime == DateTime.MinValue ? "不限" : e.PrizeEndTime.ToString("yyyy-MM-dd");
                dateRangeText = $"{start} ~ {end}";
            }

            // Unset bounds are returned as null rather than DateTime.MinValue, and PrizeMode is
            // sent as its integer value next to its text.
            return new MobilePointsPlanItemDto
            {
                Id = e.Id.ToString(),
                PlanName = e.PlanName ?? "(未命名方案)",
                Content = e.Content ?? string.Empty,
                IntegralQty = e.IntegralQty,
                IntegralQtyText = $"{e.IntegralQty:N0} 分",
                PrizeMode = (int)e.PrizeMode,
                PrizeModeText = prizeModeText,
                PrizeDetail = prizeDetail,
                PrizeStartTime = e.PrizeStartTime == DateTime.MinValue ? (DateTime?)null : e.PrizeStartTime,
                PrizeEndTime = e.PrizeEndTime == DateTime.MinValue ? (DateTime?)null : e.PrizeEndTime,
                DateRangeText = dateRangeText,
                IsLongTerm = isLongTerm,
                StatusText = statusText,
                StatusColor = statusColor,
                StatusBg = statusBg,
                CreationTime = e.CreationTime
            };
        }

        /// <summary>
        /// 会员手动调整积分（+/- 分值，备注可选）
        /// - 同步更新会员的 CurrIntegral
        /// - 写一条 MemberIntegralChangeRecord（ChangeType=Modify，备注默认"手机端手动调整"）
        /// </summary>
        [HttpPost("{memberId}/adjust-points")]
        public IActionResult AdjustPoints(Guid memberId, [FromBody] MobileAdjustPointsRequest req)
        {
            try
            {
                // A null body or a zero Delta is rejected; Delta may be negative to deduct points.
                if (req == null || req.Delta == 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "调整积分不能为 0" });
                }

                var tenantId = CurrentUser.TenantId;
                var member = OrmDb.Instance.Fsql.Select<MemberEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.Id == memberId)
                    .First();

                if (member == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "会员不存在" });
                }

                var beforeCurr = member.CurrIntegral;
                var afterCurr = beforeCurr + req.Delta;
                // A deduction that would take points below zero is refused before any write: 30
                // current points with Delta -50 give -20 and return Code 400.
                if (afterCurr < 0)
                {
                    return Ok(new MobileApiResult { Code = 400, Message = "扣减后积分为负" });
                }

                // Writes the absolute value computed from the read above, not an increment, and
                // runs outside any transaction, so the member row stays updated even if the ledger
                // insert below fails.
                OrmDb.Instance.Fsql.Update<MemberEntity>()
                    .Set(x => x.CurrIntegral, afterCurr)
                    .Where(x => x.Id == memberId)
                    .ExecuteAffrows();

                // 写明细（尽力而为，不阻断主流程）
                try
                {
                    // The ledger insert has its own try, so a failure only logs to standard error
                    // and the call still reports success. Reason is checked with IsNullOrEmpty, so
                    // a whitespace-only reason is stored as given instead of the default remark.
                    var changeRecord = new MemberIntegralChangeRecordEntity
                    {
                        Id = Guid.NewGuid(),
                        MemberId = memberId,
                        MemberCode = member.MemberCode ?? string.Empty,
                        MemberName = member.MemberName ?? string.Empty,
                        ChangeIntegral = req.Delta,
                        PreIntegral = beforeCurr,
                        AfterIntegral = afterCurr,
                        ChangeType = IntegralRecordType.Modify,
                        BusiOrderNo = string.Empty,
                        BusiOrderTime = DateTime.Now,
                        OperatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                        OperatorName = CurrentUser.UserName ?? string.Empty,
                        Remark = string.IsNullOrEmpty(req.Reason) ? "手机端手动调整" : req.Reason
                    };
                    OrmDb.Instance.Fsql.Insert(changeRecord).ExecuteAffrows();
                }
                catch (Exception logEx)
                {
                    Console.Error.WriteLine("[AdjustPoints] write changerecord failed: " + logEx.Message);
                }

                return Ok(new MobileApiResult { Code = 200, Message = "积分调整成功" });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "调整失败: " + ex.Message });
            }
        }

        /// <summary>
        /// Flattens a member entity for the client and turns null strings into empty strings;
        /// numeric and time fields pass through unchanged.
        /// </summary>
        private static MobileMemberDto ToDto(MemberEntity m)
        {
            return new MobileMemberDto
            {
                Id = m.Id.ToString(),
                MemberCode = m.MemberCode ?? "",
                MemberName = m.MemberName ?? "",
                Phone = m.Phone ?? "",
                CardNo = m.CardNo ?? "",
                Balance = m.Balance,
                CurrIntegral = m.CurrIntegral,
                TotalIntegral = m.TotalIntegral,
                MemberLevel = m.MemberLevel,
                TotalConsumeAmt = m.TotalConsumeAmt,
                LastBuyTime = m.LastBuyTime,
                LastRechargeTime = m.LastRechargeTime
            };
        }
    }
}
