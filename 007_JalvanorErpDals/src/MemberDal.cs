/*
 * Reads and writes member profiles, their balance and integral ledgers, integral exchange plans
 * and level configurations. Each balance or integral change runs inside a database transaction. It
 * reads the member, applies the change to the stored totals as an increment done in SQL, and
 * inserts a ledger row whose before and after values come from the member as just read.
 * Integral-to-balance exchange chains both changes in one transaction. Some methods scope to the
 * tenant through the parameter object via UseTenant, and others filter on the current user's
 * tenant directly. Saving level configurations also pushes each level's discount rate onto its
 * members.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 会员数据访问层：会员档案、余额与积分流水、积分兑换方案、会员等级。
    /// 不带租户参数的方法按当前登录用户的租户隔离。
    /// </summary>
    public class MemberDal : BaseDal
    {
        /// <summary>
        /// Injected user context. Its TenantId scopes every query that does not take a tenant from
        /// its parameter object, and its Id and UserName stamp level configurations.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public MemberDal(ICurrentUser currentUser)
        {
            // A null user is rejected here, so the TenantId property below can dereference it
            // without checks.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// Read on every access, so each query uses the current user's tenant at call time.
        /// </summary>
        private string TenantId => CurrentUser.TenantId;

        #region 会员档案
        /// <summary>
        /// 新会员编码：租户内最大数字编码 + 1，补足 8 位。
        /// </summary>
        public string CreateMemberCode(CreateMemberCodeParam input)
        {
            // All codes of the tenant are loaded with no IsDeleted filter, so soft-deleted
            // members' codes still count toward the maximum.
            var codes = Orm.Select<MemberEntity>().UseTenant(input).ToList(x => x.MemberCode);
            // Codes that are not whole numbers count as 0, and a tenant with no members yields 0.
            // For example, codes 00000012 and A1 give 12, so the new code is 00000013.
            var max = codes.Select(c => long.TryParse(c, out var n) ? n : 0L).DefaultIfEmpty(0L).Max();
            // PadLeft only pads, so a number longer than eight digits is returned at its full
            // length.
            return (max + 1).ToString().PadLeft(8, '0');
        }

        /// <summary>
        /// 保存会员：租户内已有该 Id 时更新，否则新增；编码与手机号在租户内不可重复；折扣率按传入的保存。
        /// </summary>
        public MemberDto SaveMember(CreateMemberParam input)
        {
            // Only the nested Member is saved; a null input and a null Member raise the same
            // error.
            var dto = input?.Member ?? throw new Exception("无效的参数信息");
            if (string.IsNullOrWhiteSpace(dto.MemberCode)) throw new Exception("会员编码不能为空");

            var entity = dto.Adapt<MemberEntity>();
            // The existence check has no IsDeleted filter, so an Id that matches a soft-deleted
            // member updates that row instead of inserting a new one.
            var exists = Orm.Select<MemberEntity>().UseTenant(input).Where(x => x.Id == entity.Id).Any();
            // The member itself and soft-deleted members are left out of the duplicate check. A
            // member therefore keeps its own code on update, and a deleted member's code can be
            // reused.
            if (Orm.Select<MemberEntity>().UseTenant(input)
                .Where(x => x.Id != entity.Id && x.MemberCode == entity.MemberCode && x.IsDeleted == false).Any())
            {
                throw new Exception("会员编码:" + entity.MemberCode + " 已经被占用！");
            }
            // A blank phone skips the duplicate check, so any number of members may have no phone.
            if (!string.IsNullOrWhiteSpace(entity.Phone) && Orm.Select<MemberEntity>().UseTenant(input)
                .Where(x => x.Id != entity.Id && x.Phone == entity.Phone && x.IsDeleted == false).Any())
            {
                throw new Exception("手机号:" + entity.Phone + " 已经被占用！");
            }
            if (exists)
            {
                // On update the creation columns are left out, so the original creator and
                // creation time survive. The caller's CreatorId is recorded as the last modifier.
                entity.TenantId = input.TenantId;
                entity.LastModifierId = input.CreatorId;
                Orm.Update<MemberEntity>().SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.CreatorName })
                    .ExecuteAffrows();
            }
            else
            {
                // A caller-supplied Id is kept on insert; only an empty Id gets a new Guid.
                if (entity.Id == Guid.Empty) entity.Id = Guid.NewGuid();
                entity.TenantId = input.TenantId;
                entity.CreatorId = input.CreatorId;
                entity.CreatorName = input.CreatorName;
                entity.CreationTime = DateTime.Now;
                Orm.Insert(entity).ExecuteAffrows();
            }
            return entity.Adapt<MemberDto>();
        }

        /// <summary>
        /// 删除会员（软删除）。
        /// </summary>
        public bool DeleteMember(DeleteMemberParam input)
        {
            // Soft delete: the row stays and only IsDeleted is set. The result is true when at
            // least one row was updated.
            return Orm.Update<MemberEntity>().UseTenant(input)
                .Set(x => x.IsDeleted, true)
                .Where(x => x.Id == input.Id)
                .ExecuteAffrows() > 0;
        }

        /// <summary>
        /// 会员分页列表：关键字匹配编码/姓名/快捷码/电话/卡号，可按等级筛选。
        /// </summary>
        public PageList<MemberDto> GetMemberList(GetMemberParam input)
        {
            // The parameter carries two keyword properties: KeyWord is used unless it is blank, in
            // which case Keyword is used.
            var keyword = string.IsNullOrWhiteSpace(input.KeyWord) ? input.Keyword : input.KeyWord;
            var list = Orm.Select<MemberEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.MemberCode.Contains(keyword) || x.MemberName.Contains(keyword)
                    || x.MemberDoCode.Contains(keyword) || x.Phone.Contains(keyword) || x.CardNo.Contains(keyword))
                .WhereIf(input.MemberLevel.HasValue, x => x.MemberLevel == input.MemberLevel.Value)
                .OrderByDescending(x => x.CreationTime)
                .UsePage(input, out var total)
                .ToList<MemberDto>();
            return new PageList<MemberDto>(list, input) { TotalCount = total };
        }

        public MemberDto GetMemberById(Guid memberId)
        {
            // Returns null when no row matches, when the member belongs to another tenant, or when
            // it is soft-deleted.
            return GetMemberEntityById(memberId)?.Adapt<MemberDto>();
        }

        public MemberEntity GetMemberEntityById(Guid memberId)
        {
            return Orm.Select<MemberEntity>()
                .Where(x => x.Id == memberId && x.TenantId == TenantId && x.IsDeleted == false)
                .First();
        }

        /// <summary>
        /// 收银台快速查找：编码/卡号/电话精确或姓名/快捷码模糊，最多 20 条。
        /// </summary>
        public List<MemberDto> PosQuickSearchMember(string keyword)
        {
            if (string.IsNullOrWhiteSpace(keyword)) return new List<MemberDto>();
            // A blank keyword returns an empty list without a query. Otherwise member code and
            // card number must equal the trimmed keyword, while phone, name and MemberDoCode only
            // need to contain it. Results are ordered by code and capped at 20.
            keyword = keyword.Trim();
            var members = Orm.Select<MemberEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false)
                .Where(x => x.MemberCode == keyword || x.CardNo == keyword || x.Phone.Contains(keyword)
                    || x.MemberName.Contains(keyword) || x.MemberDoCode.Contains(keyword))
                .OrderBy(x => x.MemberCode)
                .Take(20)
                .ToList<MemberDto>();
            // Stored as the member pages write it (0.95 = 95%); the POS reads a percentage (95).
            members.ForEach(m => m.DiscountRate *= 100);
            return members;
        }

        public MemberStatisticsDto GetMemberStatistics()
        {
            // All non-deleted members of the tenant are loaded with only the five fields needed,
            // and every figure is computed in memory.
            var members = Orm.Select<MemberEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false)
                .ToList(x => new { x.CreationTime, x.LastBuyTime, x.Balance, x.GiftBalance, x.MemberLevel });
            // MonthNewCount counts members created on or after the first day of the current month.
            var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // 活跃：近 90 天有消费
            var activeSince = DateTime.Today.AddDays(-90);
            // LevelDistribution maps each MemberLevel value to its member count; a level with no
            // members has no entry.
            return new MemberStatisticsDto
            {
                TotalCount = members.Count,
                MonthNewCount = members.Count(x => x.CreationTime >= monthStart),
                ActiveCount = members.Count(x => x.LastBuyTime >= activeSince),
                TotalBalance = members.Sum(x => x.Balance),
                TotalGiftBalance = members.Sum(x => x.GiftBalance),
                LevelDistribution = members.GroupBy(x => x.MemberLevel).ToDictionary(g => g.Key, g => g.Count())
            };
        }
        #endregion

        #region 余额
        /// <summary>
        /// 记一笔余额变动：会员余额加上 TotalAmt（可为负），变动前后金额以库中余额为准。
        /// </summary>
        public bool CreateMemberBalanceRecord(CreateMemberBalanceRecordParam input)
        {
            // ok is set only as the last step inside the transaction, so a missing member makes
            // the method return false with nothing written.
            var model = input?.Model ?? throw new Exception("无效的参数信息");
            var ok = false;
            Orm.Transaction(() =>
            {
                // The member is read inside the transaction, so the balance used for PreAmt is the
                // one the update starts from.
                var member = Orm.Select<MemberEntity>().UseTenant(input)
                    .Where(x => x.Id == model.MemberId && x.IsDeleted == false).First();
                if (member == null) return;
                var now = DateTime.Now;
                // The balance is increased in SQL by TotalAmt, which may be negative.
                // LastRechargeTime moves only when RechargeAmt is positive.
                Orm.Update<MemberEntity>().UseTenant(input)
                    .Set(x => x.Balance + model.TotalAmt)
                    .SetIf(model.RechargeAmt > 0, x => x.LastRechargeTime, now)
                    .Where(x => x.Id == member.Id)
                    .ExecuteAffrows();

                var record = model.Adapt<MemberBalanceChangeRecordEntity>();
                record.Id = Guid.NewGuid();
                record.TenantId = input.TenantId;
                record.CreatorId = input.CreatorId;
                record.CreatorName = input.CreatorName;
                record.CreationTime = now;
                record.MemberCode = member.MemberCode;
                record.MemberName = member.MemberName;
                // Before and after come from the balance read above, not from the input. For
                // example, a stored balance of 100 and a TotalAmt of -30 give PreAmt 100 and
                // AfterAmt 70.
                record.PreAmt = member.Balance;
                record.AfterAmt = member.Balance + model.TotalAmt;
                // When the caller leaves TradeTime unset, it gets the same timestamp as the
                // record's creation time.
                if (record.TradeTime == DateTime.MinValue) record.TradeTime = now;
                Orm.Insert(record).ExecuteAffrows();
                ok = true;
            });
            return ok;
        }

        public PageList<MemberBalanceRecordDto> GetMemberBalabceRecordList(GetMemberBalabceRecordParam input)
        {
            // The end bound is inclusive on TradeTime exactly as given. The list view below
            // instead extends it to cover the whole end day.
            var list = Orm.Select<MemberBalanceChangeRecordEntity>().UseTenant(input)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.MemberCode.Contains(input.Keyword) || x.MemberName.Contains(input.Keyword))
                .WhereIf(input.StartTime.HasValue, x => x.TradeTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.TradeTime <= input.EndTime.Value)
                .OrderByDescending(x => x.TradeTime)
                .UsePage(input, out var total)
                .ToList<MemberBalanceRecordDto>();
            return new PageList<MemberBalanceRecordDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 余额流水查询页：可按会员、关键字、类型、日期（含结束日当天）筛选。
        /// </summary>
        public PageList<MemberBalanceRecordDto> GetBalanceRecordListView(MemberRecordListParam input)
        {
            // The end date becomes the next midnight and is compared with <, so every time on the
            // end day is included. For example, an end date at 15:00 becomes 00:00 of the
            // following day. The start date is likewise cut to its midnight.
            var end = input.EndDate?.Date.AddDays(1);
            var query = Orm.Select<MemberBalanceChangeRecordEntity>()
                .Where(x => x.TenantId == TenantId)
                .WhereIf(input.MemberId.HasValue, x => x.MemberId == input.MemberId.Value)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.MemberCode.Contains(input.Keyword) || x.MemberName.Contains(input.Keyword))
                .WhereIf(input.ChangeType.HasValue, x => x.ChangeType == (ChargeRecordType)input.ChangeType.Value)
                .WhereIf(input.StartDate.HasValue, x => x.TradeTime >= input.StartDate.Value.Date)
                .WhereIf(end.HasValue, x => x.TradeTime < end.Value)
                .OrderByDescending(x => x.TradeTime)
                .Count(out var total);
            // Count runs on the full filtered query before Page, so total covers all matching
            // rows. The page metadata is copied from the input by hand.
            var list = query.Page(input.PageIndex, input.PageSize).ToList<MemberBalanceRecordDto>();
            return new PageList<MemberBalanceRecordDto>(list) { TotalCount = total, PageIndex = input.PageIndex, PageSize = input.PageSize };
        }

        public List<MemberBalanceRecordDto> GetRecentBalanceRecords(Guid memberId, int top = 10)
        {
            // Newest by TradeTime first; top defaults to 10.
            return Orm.Select<MemberBalanceChangeRecordEntity>()
                .Where(x => x.TenantId == TenantId && x.MemberId == memberId)
                .OrderByDescending(x => x.TradeTime)
                .Take(top)
                .ToList<MemberBalanceRecordDto>();
        }
        #endregion

        #region 积分
        /// <summary>
        /// 记一笔积分变动：现有积分加上 ChangeIntegral；增加计入累计积分，扣减计入已兑积分。
        /// </summary>
        public bool ChangeMemberIntegral(CreateMemberIntegralRecordParam input)
        {
            var model = input?.Model ?? throw new Exception("无效的参数信息");
            var ok = false;
            // The member update and the ledger insert share one transaction, so a failing insert
            // also undoes the integral change.
            Orm.Transaction(() => ok = ApplyIntegralChange(input, model));
            return ok;
        }

        private bool ApplyIntegralChange(BaseParam input, MemberIntegralRecordDto model)
        {
            // The tenant comes from the parameter and falls back to the current user's when it is
            // null. Both ChangeMemberIntegral and ExchangeIntegralToBalance call this inside their
            // own transaction.
            var member = Orm.Select<MemberEntity>()
                .Where(x => x.Id == model.MemberId && x.TenantId == (input.TenantId ?? TenantId) && x.IsDeleted == false).First();
            if (member == null) return false;
            var change = model.ChangeIntegral;
            // CurrIntegral always moves by change. A gain is also added to TotalIntegral, and a
            // spend adds its magnitude to UsedIntegral. For example, change -50 lowers
            // CurrIntegral by 50 and raises UsedIntegral by 50, while change 0 leaves all three as
            // they were.
            Orm.Update<MemberEntity>()
                .Set(x => x.CurrIntegral + change)
                .SetIf(change > 0, x => x.TotalIntegral + change)
                .SetIf(change < 0, x => x.UsedIntegral - change)
                .Where(x => x.Id == member.Id)
                .ExecuteAffrows();

            var record = model.Adapt<MemberIntegralChangeRecordEntity>();
            record.Id = Guid.NewGuid();
            // The ledger row takes the member's tenant and the caller's creator fields. Its before
            // and after integrals come from the member read above.
            record.TenantId = member.TenantId;
            record.CreatorId = input.CreatorId;
            record.CreatorName = input.CreatorName;
            record.CreationTime = DateTime.Now;
            record.MemberCode = member.MemberCode;
            record.MemberName = member.MemberName;
            record.PreIntegral = member.CurrIntegral;
            record.AfterIntegral = member.CurrIntegral + change;
            // A BusiOrderTime supplied by the caller is kept; otherwise it is set to now.
            record.BusiOrderTime ??= DateTime.Now;
            Orm.Insert(record).ExecuteAffrows();
            return true;
        }

        /// <summary>
        /// 积分兑换余额：同一事务内扣积分、加余额，并各记一笔流水。积分不足时不兑换。
        /// </summary>
        public bool ExchangeIntegralToBalance(ExchangeIntegralToBalanceParam input)
        {
            // A null input or a cost of zero or less returns false before any read.
            if (input == null || input.IntegralCost <= 0) return false;
            var ok = false;
            Orm.Transaction(() =>
            {
                var member = Orm.Select<MemberEntity>()
                    .Where(x => x.Id == input.MemberId && x.TenantId == (input.TenantId ?? TenantId) && x.IsDeleted == false).First();
                // The integral balance is checked here because ApplyIntegralChange does not check
                // it. For example, CurrIntegral 500, cost 200 and BalanceGain 20 on a balance of
                // 100 end with 300 integral, UsedIntegral up by 200 and a balance of 120.
                if (member == null || member.CurrIntegral < input.IntegralCost) return;
                var remark = $"积分兑换：{input.PlanName} × {input.ExchangeTimes}";
                // ApplyIntegralChange reads the member again inside the same transaction, so its
                // ledger row shows the integral before the deduction. The shared remark names the
                // plan and the number of times it was exchanged.
                ApplyIntegralChange(input, new MemberIntegralRecordDto
                {
                    MemberId = member.Id,
                    ChangeIntegral = -input.IntegralCost,
                    ChangeType = IntegralRecordType.会员兑换,
                    BusiOrderNo = input.BusiOrderNo,
                    OperatorId = input.OperatorId,
                    OperatorName = input.OperatorName,
                    Remark = remark
                });
                Orm.Update<MemberEntity>()
                    .Set(x => x.Balance + input.BalanceGain)
                    .Set(x => x.LastConversionTime, DateTime.Now)
                    .Where(x => x.Id == member.Id)
                    .ExecuteAffrows();
                // The balance ledger row records the whole gain as both GiftAmt and TotalAmt, with
                // ChangeType Charging. Its PreAmt and AfterAmt come from the member read before
                // the balance update.
                Orm.Insert(new MemberBalanceChangeRecordEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = member.TenantId,
                    CreatorId = input.CreatorId,
                    CreatorName = input.CreatorName,
                    CreationTime = DateTime.Now,
                    MemberId = member.Id,
                    MemberCode = member.MemberCode,
                    MemberName = member.MemberName,
                    GiftAmt = input.BalanceGain,
                    TotalAmt = input.BalanceGain,
                    PreAmt = member.Balance,
                    AfterAmt = member.Balance + input.BalanceGain,
                    TradeTime = DateTime.Now,
                    SaleNo = input.BusiOrderNo,
                    ChangeType = ChargeRecordType.Charging,
                    OperatorId = input.OperatorId,
                    OperatorName = input.OperatorName,
                    Remark = remark
                }).ExecuteAffrows();
                ok = true;
            });
            return ok;
        }

        public PageList<MemberIntegralRecordDto> GetMemberIntegralRecordList(GetMemberIntegralRecordParam input)
        {
            // Dates filter on BusiOrderTime and are inclusive, while rows are ordered by
            // CreationTime.
            var list = Orm.Select<MemberIntegralChangeRecordEntity>().UseTenant(input)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.MemberCode.Contains(input.Keyword) || x.MemberName.Contains(input.Keyword))
                .WhereIf(input.StartTime.HasValue, x => x.BusiOrderTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.BusiOrderTime <= input.EndTime.Value)
                .OrderByDescending(x => x.CreationTime)
                .UsePage(input, out var total)
                .ToList<MemberIntegralRecordDto>();
            return new PageList<MemberIntegralRecordDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 积分流水查询页：筛选同余额流水。
        /// </summary>
        public PageList<MemberIntegralRecordDto> GetIntegralRecordListView(MemberRecordListParam input)
        {
            // The end date is handled as in the balance view: it becomes the next midnight and is
            // compared with <, so the whole end day is included.
            var end = input.EndDate?.Date.AddDays(1);
            var query = Orm.Select<MemberIntegralChangeRecordEntity>()
                .Where(x => x.TenantId == TenantId)
                .WhereIf(input.MemberId.HasValue, x => x.MemberId == input.MemberId.Value)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.MemberCode.Contains(input.Keyword) || x.MemberName.Contains(input.Keyword))
                .WhereIf(input.ChangeType.HasValue, x => x.ChangeType == (IntegralRecordType)input.ChangeType.Value)
                .WhereIf(input.StartDate.HasValue, x => x.BusiOrderTime >= input.StartDate.Value.Date)
                .WhereIf(end.HasValue, x => x.BusiOrderTime < end.Value)
                .OrderByDescending(x => x.CreationTime)
                .Count(out var total);
            var list = query.Page(input.PageIndex, input.PageSize).ToList<MemberIntegralRecordDto>();
            return new PageList<MemberIntegralRecordDto>(list) { TotalCount = total, PageIndex = input.PageIndex, PageSize = input.PageSize };
        }

        public List<MemberIntegralRecordDto> GetRecentIntegralRecords(Guid memberId, int top = 10)
        {
            // Newest by CreationTime first; top defaults to 10.
            return Orm.Select<MemberIntegralChangeRecordEntity>()
                .Where(x => x.TenantId == TenantId && x.MemberId == memberId)
                .OrderByDescending(x => x.CreationTime)
                .Take(top)
                .ToList<MemberIntegralRecordDto>();
        }
        #endregion

        #region 积分兑换方案
        public PageList<MemberIntegralPlanDto> GetMemberIntegralPlanList(BaseGetParam input)
        {
            var list = Orm.Select<MemberIntegralPlanEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.PlanName.Contains(input.Keyword))
                .OrderByDescending(x => x.CreationTime)
                .UsePage(input, out var total)
                .ToList<MemberIntegralPlanDto>();
            // Goods details are filled using the tenant from the parameter, whereas the paged
            // variant below uses the current user's tenant.
            return new PageList<MemberIntegralPlanDto>(FillPlanGoods(list, input.TenantId), input) { TotalCount = total };
        }

        /// <summary>
        /// 兑换方案分页（按方案名模糊），附带商品资料。
        /// </summary>
        public PageList<MemberIntegralPlanDto> GetIntegralPlanListPaged(MemberIntegralPlanListParam input)
        {
            var query = Orm.Select<MemberIntegralPlanEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.PlanName), x => x.PlanName.Contains(input.PlanName))
                .OrderByDescending(x => x.CreationTime)
                .Count(out var total);
            var list = query.Page(input.PageIndex, input.PageSize).ToList<MemberIntegralPlanDto>();
            return new PageList<MemberIntegralPlanDto>(FillPlanGoods(list, TenantId)) { TotalCount = total, PageIndex = input.PageIndex, PageSize = input.PageSize };
        }

        /// <summary>
        /// Copies name, spec, unit, maker and prices of the goods item a plan names onto the plan.
        /// </summary>
        private List<MemberIntegralPlanDto> FillPlanGoods(List<MemberIntegralPlanDto> plans, string tenantId)
        {
            // Blank goods codes are skipped and duplicates removed. When none remain, the list is
            // returned as it is without a query.
            var codes = plans.Where(p => !string.IsNullOrWhiteSpace(p.GoodCode)).Select(p => p.GoodCode).Distinct().ToList();
            if (codes.Count == 0) return plans;
            // Several goods rows with one code resolve to the first, so the dictionary cannot fail
            // on a repeated key.
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && codes.Contains(x.GoodCode))
                .ToList()
                .GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.First());
            foreach (var plan in plans)
            {
                // A plan with no code, or whose goods record is missing, keeps its own fields. The
                // list is modified in place and returned.
                if (plan.GoodCode == null || !goods.TryGetValue(plan.GoodCode, out var g)) continue;
                plan.GoodName = g.GoodName;
                plan.ProductName = g.ProductName;
                plan.Spec = g.Spec;
                plan.Unit = g.Unit;
                plan.Factory = g.Factory;
                plan.SalePrice = g.SalePrice;
                plan.ChaiLingUnit = g.ChaiLingUnit;
                plan.ChaiLingSalePrice = g.ChaiLingSalePrice;
            }
            return plans;
        }

        public MemberIntegralPlanEntity GetIntegralPlanEntityById(Guid id)
        {
            // There is no IsDeleted filter here, so a soft-deleted plan is still returned.
            return Orm.Select<MemberIntegralPlanEntity>().Where(x => x.Id == id && x.TenantId == TenantId).First();
        }

        public MemberIntegralPlanDto CreateMemberIntegralPlan(CreateMemberIntegralPlanParam input)
        {
            // Model is the entity itself, so the Id and audit fields set below are written onto
            // the caller's object.
            var entity = input.Model ?? throw new Exception("无效的参数信息");
            if (entity.Id == Guid.Empty) entity.Id = Guid.NewGuid();
            entity.TenantId = input.TenantId;
            entity.CreatorId = input.CreatorId;
            entity.CreatorName = input.CreatorName;
            entity.CreationTime = DateTime.Now;
            Orm.Insert(entity).ExecuteAffrows();
            return entity.Adapt<MemberIntegralPlanDto>();
        }

        public MemberIntegralPlanDto UpdateMemberIntegralPlan(UpdateMemberIntegralPlanParam input)
        {
            var entity = input.Model ?? throw new Exception("无效的参数信息");
            entity.TenantId = input.TenantId;
            // Creation columns are excluded from the update so the original creator survives, and
            // the caller's CreatorId becomes the last modifier.
            entity.LastModifierId = input.CreatorId;
            Orm.Update<MemberIntegralPlanEntity>().UseTenant(input).SetSource(entity)
                .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.CreatorName })
                .ExecuteAffrows();
            return entity.Adapt<MemberIntegralPlanDto>();
        }

        public bool DeleteMemberIntegralPlan(DeleteMemberIntegralPlanParam input)
        {
            // A null or empty Ids list returns false without touching the database. Plans are
            // deleted physically, not soft-deleted like members.
            var ids = input.Ids ?? new List<Guid>();
            if (ids.Count == 0) return false;
            return Orm.Delete<MemberIntegralPlanEntity>().UseTenant(input).Where(x => ids.Contains(x.Id)).ExecuteAffrows() > 0;
        }
        #endregion

        #region 会员等级
        /// <summary>
        /// 启用中的等级配置，按等级代码排序。
        /// </summary>
        public List<MemberLevelConfigEntity> GetLevelConfigs()
        {
            // Only enabled, non-deleted configs are returned; GetAllLevelConfigs below also
            // includes disabled ones.
            return Orm.Select<MemberLevelConfigEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false && x.IsEnabled)
                .OrderBy(x => x.LevelCode)
                .ToList();
        }

        public List<MemberLevelConfigEntity> GetAllLevelConfigs()
        {
            return Orm.Select<MemberLevelConfigEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false)
                .OrderBy(x => x.LevelCode)
                .ToList();
        }

        /// <summary>
        /// 按等级代码保存配置（有则更新，无则新增），并把各等级折扣率同步到该等级的全部会员。
        /// </summary>
        public void SaveLevelConfigs(List<MemberLevelConfigEntity> configs)
        {
            // A null list does nothing. All saves and member updates share one transaction, so a
            // failure part way rolls back every level.
            if (configs == null) return;
            Orm.Transaction(() =>
            {
                foreach (var config in configs)
                {
                    // ToOne yields Guid.Empty when no live config has this level code, which
                    // selects the insert branch. Earlier inserts are visible within the same
                    // transaction. A level code repeated in the list therefore updates the row
                    // written for its first occurrence, so the last entry wins.
                    var existingId = Orm.Select<MemberLevelConfigEntity>()
                        .Where(x => x.TenantId == TenantId && x.LevelCode == config.LevelCode && x.IsDeleted == false)
                        .ToOne(x => x.Id);
                    config.TenantId = TenantId;
                    if (existingId != Guid.Empty)
                    {
                        config.Id = existingId;
                        // The current user's Id is stored as text; a null Id leaves the field
                        // null.
                        config.LastModifierId = CurrentUser.Id?.ToString();
                        Orm.Update<MemberLevelConfigEntity>().SetSource(config)
                            .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.CreatorName })
                            .ExecuteAffrows();
                    }
                    else
                    {
                        config.Id = Guid.NewGuid();
                        config.CreatorId = CurrentUser.Id?.ToString();
                        config.CreatorName = CurrentUser.UserName;
                        config.CreationTime = DateTime.Now;
                        Orm.Insert(config).ExecuteAffrows();
                    }
                    // Every member of the tenant at this level gets the config's discount rate,
                    // soft-deleted members included, whether the config was updated or inserted.
                    Orm.Update<MemberEntity>()
                        .Set(x => x.DiscountRate, config.DiscountRate)
                        .Where(x => x.TenantId == TenantId && x.MemberLevel == config.LevelCode)
                        .ExecuteAffrows();
                }
            });
        }

        /// <summary>
        /// 调整会员等级；该等级有配置时折扣率随之更新。
        /// </summary>
        public bool UpdateMemberLevel(UpdateMemberLevelParam input)
        {
            // A blank tenant in the parameter falls back to the current user's tenant.
            var tenantId = string.IsNullOrWhiteSpace(input.TenantId) ? TenantId : input.TenantId;
            var config = Orm.Select<MemberLevelConfigEntity>()
                .Where(x => x.TenantId == tenantId && x.LevelCode == input.MemberLevel && x.IsDeleted == false)
                .First();
            // When the new level has no config, the discount rate is left as it was and the 0 is
            // never written. The result is true when a non-deleted member with this Id in the
            // tenant was updated.
            return Orm.Update<MemberEntity>()
                .Set(x => x.MemberLevel, input.MemberLevel)
                .SetIf(config != null, x => x.DiscountRate, config == null ? 0m : config.DiscountRate)
                .Where(x => x.Id == input.Id && x.TenantId == tenantId && x.IsDeleted == false)
                .ExecuteAffrows() > 0;
        }
        #endregion
    }
}
