/*
 * Loads, converts, cancels and soft-deletes inventory check orders, and finds goods codes whose
 * check lines changed stock in the last 180 days. GetCheckDetail reads an order header and its
 * lines, and fills in the responsible person's and auditor's names. GetCheckDetailAsDto builds on
 * GetCheckDetail, turns the results into DTOs and adds goods master data and supplier names to
 * each line. CancelCheck and DeleteCheck write through ActiveTransaction, while every read here
 * uses Orm without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// 按最近 180 天盘点明细回溯差异，返回"有过差异"的商品编码去重集合。
        /// </summary>
        private List<string> GetDiscrepancyGoodCodes(string tenantId)
        {
            // Uses local time, so the window starts exactly 180 days before the current moment,
            // time of day included.
            var sinceDate = DateTime.Now.AddDays(-180);

            // AfterQuantity != PreQuantity 表示该明细产生了调账数
            var goodCodes = Orm
                .Select<TradeInventoryDetailEntity>()
                .Where(d =>
                    d.IsDeleted == false &&
                    d.TenantId == tenantId &&
                    d.AfterQuantity != d.PreQuantity &&
                    d.CreationTime >= sinceDate
                )
                .GroupBy(d => d.GoodCode)
                .ToList(g => g.Key);

            // Grouping by GoodCode returns each code once; with no matching lines the list is
            // empty.
            return goodCodes;
        }

        /// <summary>
        /// Sets the status to cancelled without checking whether the order exists or has been
        /// approved.
        /// </summary>
        public bool CancelCheck(Guid id)
        {
            Orm
                .Update<TradeInventoryMainEntity>()
                .Set(m => m.InventoryStatus, InventoryStatus.已取消)
                .Where(m => m.Id == id)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();
            // The affected-row count is discarded, so true is returned even when no order has this
            // id.
            return true;
        }

        public (TradeInventoryMainEntity, List<TradeInventoryDetailEntity>) GetCheckDetail(Guid id)
        {
            // The header query has no IsDeleted filter, so a soft-deleted order still loads.
            var mainEntity = Orm.Select<TradeInventoryMainEntity>()
                .Where(m => m.Id == id)
                .First();

            if (mainEntity == null)
            {
                // Returning an empty list rather than null lets callers iterate the lines without
                // a null check.
                return (null, new List<TradeInventoryDetailEntity>());
            }

            // 查询负责人姓名和审核人姓名
            if (!string.IsNullOrEmpty(mainEntity.ResponsiblePersonId) || !string.IsNullOrEmpty(mainEntity.AuditorId))
            {
                // Only non-empty ids are kept, and duplicates are dropped, so one query covers
                // both roles when the same user holds both.
                var userIds = new[] { mainEntity.ResponsiblePersonId, mainEntity.AuditorId }
                    .Where(uid => !string.IsNullOrEmpty(uid))
                    .Distinct()
                    .ToList();
                // User ids are stored as strings on the header, so the Guid key is compared as
                // text.
                var userInfos = Orm.Select<UserAccountEntity>()
                    .Where(a => userIds.Contains(a.Id.ToString()))
                    .ToList(a => new { a.Id, a.UserName });

                if (!string.IsNullOrEmpty(mainEntity.ResponsiblePersonId))
                {
                    // A user id that matches no account gives an empty name rather than null.
                    mainEntity.ResponsiblePersonName = userInfos
                        .FirstOrDefault(p => p.Id.ToString() == mainEntity.ResponsiblePersonId)?.UserName ?? "";
                }

                if (!string.IsNullOrEmpty(mainEntity.AuditorId))
                {
                    mainEntity.AuditorName = userInfos
                        .FirstOrDefault(p => p.Id.ToString() == mainEntity.AuditorId)?.UserName ?? "";
                }
            }

            // 查询明细列表
            var detailList = Orm.Select<TradeInventoryDetailEntity>()
                .Where(d => d.OrderNo == mainEntity.OrderNo && d.TenantId == mainEntity.TenantId && d.IsDeleted == false)
                .OrderBy(d => d.GoodCode)
                .ToList();

            // Lines are joined to the header by OrderNo and TenantId, not by the header id, and
            // come back sorted by GoodCode.
            return (mainEntity, detailList);
        }

        /// <summary>
        /// 获取盘点单明细（DTO 版本）。
        /// 内部调用 GetCheckDetail 加载数据，再按 GoodCode 批量补全：
        /// - 明细实体缺失、但主档俱全的字段：GoodName / Factory / FactoryAddress / Spec / PackageSpec /
        ///   Unit / ChaiLingUnit / GoodType / GoodsUnit / SupplierName（按 SupplierId 回填）
        /// - 默认值兜底：Round=0 → 1；LastModifyRound=0 → Round
        /// </summary>
        public (InventoryMainDto mainDto, List<InventoryDetailDto> detailList) GetCheckDetailAsDto(Guid id)
        {
            // A missing header makes GetCheckDetail return null, which is passed on below with an
            // empty DTO list.
            var (mainEntity, detailEntities) = GetCheckDetail(id);

            if (mainEntity == null)
            {
                return (null, new List<InventoryDetailDto>());
            }

            // 主档 Entity → DTO（Mapster 按同名属性映射）
            var mainDto = mainEntity.Adapt<InventoryMainDto>();

            // 批量补齐商品主档信息（GoodName / GoodType / Unit 等）
            var goodCodes = detailEntities
                .Select(d => d.GoodCode)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();

            // Lookups ignore case, so a line code "ab01" finds a goods record stored as "AB01".
            var goodBaseInfos = new Dictionary<string, GoodsBaseinfoEntity>(StringComparer.OrdinalIgnoreCase);
            if (goodCodes.Count > 0)
            {
                var goodEntities = Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => goodCodes.Contains(g.GoodCode) && g.TenantId == mainEntity.TenantId)
                    .ToList();
                foreach (var g in goodEntities)
                {
                    if (string.IsNullOrEmpty(g.GoodCode)) continue;
                    // If the tenant has several goods records with the same code, the first one
                    // returned is used.
                    if (!goodBaseInfos.ContainsKey(g.GoodCode))
                    {
                        goodBaseInfos[g.GoodCode] = g;
                    }
                }
            }

            // 批量补齐供应商名称（明细实体不保存 SupplierName）
            var supplierIds = detailEntities
                .Select(d => d.SupplierId)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToList();

            var supplierNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (supplierIds.Count > 0)
            {
                // The supplier Id is projected to a string so it can be matched against the string
                // SupplierId on the lines.
                var suppliers = Orm.Select<SupplierEntity>()
                    .Where(s => supplierIds.Contains(s.Id.ToString()) && s.TenantId == mainEntity.TenantId)
                    .ToList(s => new { Id = s.Id.ToString(), s.SupplierName });
                foreach (var s in suppliers)
                {
                    if (!string.IsNullOrEmpty(s.Id) && !supplierNameMap.ContainsKey(s.Id))
                    {
                        // A null supplier name is stored as empty, so a matched line gets ""
                        // rather than null.
                        supplierNameMap[s.Id] = s.SupplierName ?? string.Empty;
                    }
                }
            }

            // 合并并应用默认值兜底
            var detailList = new List<InventoryDetailDto>(detailEntities.Count);
            foreach (var entity in detailEntities)
            {
                var dto = entity.Adapt<InventoryDetailDto>();
                // The entity's Quantity is the difference, which Adapt wrote over the DTO's Quantity, an alias of AfterQuantity.
                dto.AfterQuantity = entity.AfterQuantity;

                // 默认值兜底
                if (dto.Round <= 0) dto.Round = 1;
                // For example, Round 0 with LastModifyRound 0 becomes 1 and 1, while Round 3 with
                // LastModifyRound 0 becomes 3 and 3.
                if (dto.LastModifyRound <= 0) dto.LastModifyRound = dto.Round;

                // 商品主档字段回填
                if (!string.IsNullOrEmpty(entity.GoodCode) &&
                    goodBaseInfos.TryGetValue(entity.GoodCode, out var good))
                {
                    // Runs only when a goods record was found; otherwise the DTO keeps whatever
                    // Adapt copied from the entity.
                    dto.GoodName = good.GoodName ?? string.Empty;
                    dto.Factory = good.Factory ?? string.Empty;
                    dto.FactoryAddress = good.FactoryAddress ?? string.Empty;
                    dto.Spec = good.Spec ?? string.Empty;
                    dto.PackageSpec = good.PackageSpec ?? string.Empty;
                    dto.Unit = good.Unit ?? string.Empty;
                    dto.ChaiLingUnit = good.ChaiLingUnit ?? string.Empty;
                    // GoodsUnit uses the split unit when the line is split, else the normal unit.
                    dto.GoodType = good.GoodType;
                    // GoodsUnit 由 IsChaiLing 派生
                    dto.GoodsUnit = entity.IsChaiLing ? (good.ChaiLingUnit ?? string.Empty) : (good.Unit ?? string.Empty);
                }

                // 供应商名称回填
                if (!string.IsNullOrEmpty(entity.SupplierId) &&
                    supplierNameMap.TryGetValue(entity.SupplierId, out var supplierName))
                {
                    // A supplier id with no match leaves SupplierName as Adapt set it.
                    dto.SupplierName = supplierName;
                }

                detailList.Add(dto);
            }

            return (mainDto, detailList);
        }

        /// <summary>
        /// A soft delete: only the header's IsDeleted flag is set, and its detail lines are left as
        /// they are.
        /// </summary>
        public bool DeleteCheck(Guid id)
        {
            var entity = Orm
                .Select<TradeInventoryMainEntity>()
                .Where(m => m.Id == id)
                .First();

            if (entity == null)
            {
                throw new Exception("盘点单不存在");
            }

            // Only an approved order is blocked, so cancelled or pending orders can still be
            // deleted.
            if (entity.AuditStatus == AuditStatus.审核通过)
            {
                throw new Exception("已审核通过的盘点单不能删除");
            }

            Orm
                .Update<TradeInventoryMainEntity>()
                .Set(m => m.IsDeleted, true)
                .Where(m => m.Id == id)
                .WithTransaction(this.ActiveTransaction)
                .ExecuteAffrows();

            // Failures come as exceptions, so a normal return is true.
            return true;
        }
    }
}
