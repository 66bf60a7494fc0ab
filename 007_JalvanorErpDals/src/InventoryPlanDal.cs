/*
 * Stores and reads multi-person stocktake plans and their scanned line items, and turns a finished
 * plan into an inventory order with detail rows. A plan is created with members, users join by
 * appending their id to a comma-joined member string, and devices upload counted rows tied to the
 * plan by its id as text. SubmitPlanAsync then sums those rows per good code and batch, writes one
 * order header plus batched detail rows priced from goods base data, and marks the plan Submitted
 * with a link to the new order, so a repeat call returns that order instead of building another.
 */
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 盘点计划 Dal
    /// </summary>
    public class InventoryPlanDal : BaseDal<InventoryPlanEntity>
    {
        /// <summary>
        /// Repository for plan line items; SubmitItemsAsync inserts through it, while item reads go
        /// through Orm directly.
        /// </summary>
        private readonly IRepositoryBase<InventoryPlanItemEntity> ItemRepo;
        private readonly IJalvanorUnitOfWork Uow;
        /// <summary>
        /// Supplies the fallback member for a new plan and the tenant stamped on generated orders.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public InventoryPlanDal(IRepositoryBase<InventoryPlanEntity> repo,
                                IRepositoryBase<InventoryPlanItemEntity> itemRepo,
                                IJalvanorUnitOfWork uow,
                                ICurrentUser currentUser) : base(repo)
        {
            // Each dependency beyond the base repository is checked here, so a null one fails at
            // construction rather than on first use.
            ItemRepo = itemRepo ?? throw new ArgumentNullException(nameof(itemRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        #region 协议处理方法

        /// <summary>
        /// [pd] 获取用户参与的所有盘点计划
        /// </summary>
        public async Task<List<InventoryPlanDetailDto>> GetPlansForUserAsync(string userId)
        {
            // A null or empty user matches nothing, so an empty list is returned without querying.
            if (string.IsNullOrEmpty(userId))
                return new List<InventoryPlanDetailDto>();

            // Plans the user created or is listed in, newest first; soft-deleted plans are left
            // out.
            var plans = await Orm.Select<InventoryPlanEntity>()
                .Where(p => p.IsDeleted == false)
                .Where(p => p.CreatorId == userId || p.AssignedUserIds.Contains(userId))
                .OrderByDescending(p => p.CreationTime)
                .ToListAsync();

            // Returning here avoids an item query with an empty id list.
            if (plans.Count == 0)
                return new List<InventoryPlanDetailDto>();

            // Item rows store PlanId as text, so plan ids are turned into strings to fetch the
            // items of all plans in one query.
            var planIds = plans.Select(p => p.Id.ToString()).ToList();

            var items = await Orm.Select<InventoryPlanItemEntity>()
                .Where(i => planIds.Contains(i.PlanId) && i.IsDeleted == false)
                .ToListAsync();

            // Items are matched to plans in memory; a plan with no items still appears, with zero
            // counts.
            return plans.Select(p =>
            {
                var pItems = items.Where(i => i.PlanId == p.Id.ToString()).ToList();
                // Members come from splitting the comma-joined ids with empty entries removed, so
                // "a,,b," counts as 2 members and a null or empty string as 0.
                var members = string.IsNullOrEmpty(p.AssignedUserIds)
                    ? new List<string>() : p.AssignedUserIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Nulls become empty strings so callers get non-null text fields; CountedCount and
                // TotalCount both carry the number of uploaded item rows for the plan.
                return new InventoryPlanDetailDto
                {
                    Id = p.Id,
                    PlanName = p.PlanName ?? "",
                    Status = p.Status ?? "",
                    Scope = p.Scope ?? "",
                    Categories = string.IsNullOrEmpty(p.Categories)
                        ? new List<string>() : p.Categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                    MembersCount = members.Count,
                    CountedCount = pItems.Count,
                    TotalCount = pItems.Count,
                    CreatedAt = p.CreationTime,
                    CreatorId = p.CreatorId ?? "",
                    LinkedInventoryMainId = p.LinkedInventoryMainId ?? ""
                };
            }).ToList();
        }

        /// <summary>
        /// [pd-protocol] 获取盘点计划详情
        /// </summary>
        public async Task<InventoryPlanDetailDto> GetPlanDetailAsync(Guid planId)
        {
            // Soft-deleted plans count as missing; FirstAsync yields null when no row matches,
            // which the next check turns into a null result.
            var plan = await Orm.Select<InventoryPlanEntity>()
                .Where(p => p.Id == planId && p.IsDeleted == false)
                .FirstAsync();

            if (plan == null)
                return null;

            // Same mapping as GetPlansForUserAsync for a single plan, so a change to the DTO shape
            // in one place should be mirrored in the other.
            var items = await Orm.Select<InventoryPlanItemEntity>()
                .Where(i => i.PlanId == planId.ToString() && i.IsDeleted == false)
                .ToListAsync();

            var members = string.IsNullOrEmpty(plan.AssignedUserIds)
                ? new List<string>() : plan.AssignedUserIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            return new InventoryPlanDetailDto
            {
                Id = plan.Id,
                PlanName = plan.PlanName ?? "",
                Status = plan.Status ?? "",
                Scope = plan.Scope ?? "",
                Categories = string.IsNullOrEmpty(plan.Categories)
                    ? new List<string>() : plan.Categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                MembersCount = members.Count,
                CountedCount = items.Count,
                TotalCount = items.Count,
                CreatedAt = plan.CreationTime,
                CreatorId = plan.CreatorId ?? "",
                LinkedInventoryMainId = plan.LinkedInventoryMainId ?? ""
            };
        }

        /// <summary>
        /// [pd] 创建盘点计划
        /// </summary>
        [Transaction]
        public virtual async Task<Guid> CreatePlanAsync(CreateInventoryPlanInput input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));

            // Blank name becomes 盘点计划 and blank scope 全盘; with no assigned users the current user
            // becomes the only member, and if that id is also null the member string is empty.
            // Status starts as Running.
            var plan = new InventoryPlanEntity
            {
                Id = Guid.NewGuid(),
                PlanName = string.IsNullOrEmpty(input.PlanName) ? "盘点计划" : input.PlanName,
                Status = "Running",
                TargetWarehouseId = input.TargetWarehouseId ?? "",
                AssignedUserIds = input.AssignedUserIds != null && input.AssignedUserIds.Count > 0
                    ? string.Join(",", input.AssignedUserIds) : CurrentUser.Id?.ToString() ?? "",
                Scope = string.IsNullOrEmpty(input.Scope) ? "全盘" : input.Scope,
                Categories = input.Categories != null && input.Categories.Count > 0
                    ? string.Join(",", input.Categories) : "",
                Remark = input.Remark ?? "",
            };

            // The id is generated before insert, so it can be returned without reading the row
            // back.
            await Repo.InsertAsync(plan);
            return plan.Id;
        }

        /// <summary>
        /// [pd] 加入盘点计划（添加成员）
        /// </summary>
        [Transaction]
        public virtual async Task<bool> JoinPlanAsync(Guid planId, string userId)
        {
            if (string.IsNullOrEmpty(userId)) return false;

            var plan = await Repo.GetAsync(planId);
            // A missing or soft-deleted plan yields false, as distinct from the true returned when
            // the user is already a member.
            if (plan == null || plan.IsDeleted) return false;

            var members = string.IsNullOrEmpty(plan.AssignedUserIds)
                ? new List<string>() : plan.AssignedUserIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Joining twice reports success and skips the update.
            if (members.Contains(userId)) return true;

            members.Add(userId);
            // Example: "u1,u2" plus u3 is written back as "u1,u2,u3"; empty entries in the old
            // string are dropped by this rewrite.
            plan.AssignedUserIds = string.Join(",", members);
            await Repo.UpdateAsync(plan);
            return true;
        }

        /// <summary>
        /// [pd] 提交盘点明细（PDA 手机端上传）
        /// </summary>
        [Transaction]
        public virtual async Task<int> SubmitItemsAsync(Guid planId, string userId, string userName, List<PlanItemInput> items)
        {
            // An empty upload returns 0 before the plan is looked up, so no existence check is
            // made for it.
            if (items == null || items.Count == 0) return 0;

            var plan = await Repo.GetAsync(planId);
            // A non-empty upload against a missing or deleted plan throws instead of returning 0.
            if (plan == null || plan.IsDeleted)
                throw new InvalidOperationException("盘点计划不存在");

            // One timestamp serves the whole batch; items whose ScannedAt was left at
            // default(DateTime) get it, others keep the device time.
            var now = DateTime.Now;
            // Each input becomes its own row; rows for the same good and batch are not merged
            // here, summing happens at plan submission.
            var entities = items.Select(i => new InventoryPlanItemEntity
            {
                Id = Guid.NewGuid(),
                PlanId = planId.ToString(),
                UserId = userId ?? "",
                UserName = userName ?? "",
                GoodCode = i.GoodCode ?? "",
                BatchNo = i.BatchNo ?? "",
                ActualQty = i.ActualQty,
                ScannedAt = i.ScannedAt == default(DateTime) ? now : i.ScannedAt,
                LocationCode = i.LocationCode ?? "",
            }).ToList();

            await ItemRepo.InsertRangeAsync(entities);
            return entities.Count;
        }

        /// <summary>
        /// [pd] 提交盘点计划并生成对应的盘点单
        /// </summary>
        [Transaction]
        public virtual async Task<Guid?> SubmitPlanAsync(Guid planId)
        {
            var plan = await Repo.GetAsync(planId);
            if (plan == null || plan.IsDeleted)
                throw new InvalidOperationException("盘点计划不存在");

            // Submitted or closed plans return the linked order id, or null if no link was stored,
            // without building a new order; Guid.Parse throws if the stored link is not a valid
            // Guid.
            if (plan.Status == "Submitted" || plan.Status == "Closed")
            {
                return !string.IsNullOrEmpty(plan.LinkedInventoryMainId)
                    ? Guid.Parse(plan.LinkedInventoryMainId) : (Guid?)null;
            }

            // 1. 汇总所有明细
            var items = await Orm.Select<InventoryPlanItemEntity>()
                .Where(i => i.PlanId == planId.ToString() && i.IsDeleted == false)
                .ToListAsync();

            // 2. 按 GoodCode + BatchNo 聚合求和
            var grouped = items.GroupBy(i => new { i.GoodCode, i.BatchNo })
                               .Select(g => new
                               {
                                   GoodCode = g.Key.GoodCode,
                                   BatchNo = g.Key.BatchNo,
                                   ActualQty = g.Sum(x => x.ActualQty),
                               }).ToList();

            // 3. 生成盘点单主表
            var tenantId = CurrentUser.TenantId;
            // Order number is PDM, the local time to the second, then a random number from 100 to
            // 998, since the upper bound of Next is exclusive: PDM plus 14 time digits plus 3
            // digits.
            var invOrderNo = $"PDM{DateTime.Now:yyyyMMddHHmmss}{new Random().Next(100, 999)}";

            // The header starts in Reviewing status and unaudited, spans from plan creation to
            // now, and names the plan creator as responsible person.
            var main = new TradeInventoryMainEntity
            {
                Id = Guid.NewGuid(),
                OrderNo = invOrderNo,
                InventoryType = "分类",
                ResponsiblePersonId = plan.CreatorId ?? "",
                ResponsiblePersonName = "",
                InventoryStatus = Jalvanor.Erp.Models.Entites.InventoryStatus.Reviewing,
                InventoryStartTime = plan.CreationTime,
                InventoryEndTime = DateTime.Now,
                Remark = "多人协同盘点计划 " + plan.PlanName,

                TenantId = tenantId,
                OrderTime = DateTime.Now,
                SupplierId = "",
                AuditorId = "",
                AuditRemark = "",
                AuditStatus = Jalvanor.Erp.Models.Common.Enums.AuditStatus.Unaudited,
            };

            // The header is inserted even when no items exist, so a plan with no uploads still
            // gets an empty order.
            await Orm.Insert<TradeInventoryMainEntity>(main).ExecuteAffrowsAsync();

            // 4. 生成明细并插入
            if (grouped.Count > 0)
            {
                // Goods base data for all distinct codes is fetched in one query.
                var goodCodes = grouped.Select(g => g.GoodCode).Distinct().ToList();
                var goods = await Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => goodCodes.Contains(g.GoodCode))
                    .ToListAsync();
                // Grouping before ToDictionary keeps the first row when codes repeat, so
                // duplicates do not throw; null codes are keyed as empty string to match the
                // lookup below.
                var goodsMap = goods.GroupBy(g => g.GoodCode ?? "")
                                    .ToDictionary(g => g.Key, g => g.First());

                var details = grouped.Select((x, idx) =>
                {
                    // An unknown good leaves good null, so previous quantity and prices fall back
                    // to 0 and unit to empty.
                    goodsMap.TryGetValue(x.GoodCode ?? "", out var good);
                    // PreQuantity is the stock held in goods base data at submission,
                    // AfterQuantity the summed count; Index numbers rows from 1 in grouping order.
                    return new TradeInventoryDetailEntity
                    {
                        Id = Guid.NewGuid(),
                        OrderNo = main.OrderNo,
                        GoodCode = x.GoodCode ?? "",
                        BatchNo = x.BatchNo ?? "",
                        PreQuantity = good?.StockQuantity ?? 0,
                        AfterQuantity = x.ActualQty,
                        TenantId = tenantId,
                        Price = good?.LastBuyinPrice ?? 0,
                        TotalAmt = 0,
                        CostPrice = good?.LastBuyinPrice ?? 0,
                        SupplierId = "",
                        Index = idx + 1,
                        MftDateEx = "",
                        UsefulDateEx = "",
                        TradingUnit = good?.Unit ?? ""
                    };
                }).ToList();

                // Details are inserted in chunks of 500: for example 1,203 details become inserts
                // of 500, 500 and 203, as GetRange takes the smaller of 500 and what remains.
                const int BatchSize = 500;
                for (var i = 0; i < details.Count; i += BatchSize)
                {
                    var batch = details.GetRange(i, Math.Min(BatchSize, details.Count - i));
                    await Orm.Insert<TradeInventoryDetailEntity>(batch).ExecuteAffrowsAsync();
                }
            }

            // 5. 更新计划状态
            plan.Status = "Submitted";
            // Status and link are set only after the order is written, so the early return above
            // fires only for plans that reached this point.
            plan.SubmittedAt = DateTime.Now;
            plan.LinkedInventoryMainId = main.Id.ToString();
            await Repo.UpdateAsync(plan);

            return main.Id;
        }

        #endregion
    }

    /// <summary>
    /// Input for CreatePlanAsync; null or empty fields fall back to the defaults applied there.
    /// </summary>
    public class CreateInventoryPlanInput
    {
        public string PlanName { get; set; }
        public string TargetWarehouseId { get; set; }
        public string Scope { get; set; }
        public List<string> Categories { get; set; }
        /// <summary>
        /// Joined with commas into the plan's member string, so an id containing a comma would
        /// later be read back as two members.
        /// </summary>
        public List<string> AssignedUserIds { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// One scanned line from a device; several inputs for the same good and batch are summed when
    /// the plan is submitted.
    /// </summary>
    public class PlanItemInput
    {
        public string GoodCode { get; set; }
        public string BatchNo { get; set; }
        public int ActualQty { get; set; }
        /// <summary>
        /// Left at default, it is replaced by the server time at upload.
        /// </summary>
        public DateTime ScannedAt { get; set; }
        public string LocationCode { get; set; }
    }

    /// <summary>
    /// 盘点计划详情输出
    /// </summary>
    public class InventoryPlanDetailDto
    {
        public Guid Id { get; set; }
        public string PlanName { get; set; } = "";
        public string Status { get; set; } = "";
        public string Scope { get; set; } = "";
        public List<string> Categories { get; set; } = new List<string>();
        /// <summary>
        /// Number of non-empty entries in the plan's comma-joined member string.
        /// </summary>
        public int MembersCount { get; set; }
        public int CountedCount { get; set; }
        public int TotalCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatorId { get; set; } = "";
        /// <summary>
        /// 关联的盘点单ID（计划提交后生成）
        /// </summary>
        public string LinkedInventoryMainId { get; set; } = "";
    }
}
