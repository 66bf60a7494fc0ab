/*
 * Reads, creates, updates, soft-deletes and summarizes shortage registrations, and fills each
 * listed registration's register name from the user accounts. Each list method builds a
 * tenant-scoped, not-deleted query, optionally narrows it by date, keyword or status, counts the
 * matches and then pages them. A second query loads the matching user accounts in one round trip.
 * The first list method and the create, update and user-list methods take the tenant from
 * CurrentUser; the other methods take it as a parameter.
 */
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 库存/锁定查询DAL
/// 每个方法创建独立的查询条件，避免表达式条件复用导致乘法连接
/// </summary>
public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
{
    #region 缺货登记

    /// <summary>
    /// 获取缺货登记列表（按日期筛选）
    /// </summary>
    public (List<TradeShortageRegistrationEntity> Items, long Total) GetShortageList(DateTime? startDate, DateTime? endDate, int page, int pageSize)
    {
        long total = 0;
        string tenantId = CurrentUser.TenantId;

        // 每个方法创建独立的条件，不复用表达式
        var query = Orm.Select<TradeShortageRegistrationEntity>()
            .Where(s => s.TenantId == tenantId && s.IsDeleted == false);
        // The start bound uses only the date part, so a start of 3 May 14:20 still includes
        // registrations from 3 May 00:00.
        if (startDate.HasValue)
            query = query.Where(s => s.RegistrationDate >= startDate.Value.Date);
        // Adding one day to the date part makes the end date inclusive: an end of 10 May 15:30
        // becomes "< 11 May 00:00", which keeps all of 10 May.
        if (endDate.HasValue)
            query = query.Where(s => s.RegistrationDate < endDate.Value.Date.AddDays(1));

        // Count runs on the filtered query before Page, so total is the full match count rather
        // than the size of the returned page.
        var items = query.OrderByDescending(s => s.RegistrationDate)
            .Count(out total)
            .Page(page, pageSize)
            .ToList();

        // RegisterId is stored as text, so distinct non-empty ids are collected first and resolved
        // in one user query rather than one query per row.
        var registerIds = items
            .Where(x => !string.IsNullOrEmpty(x.RegisterId))
            .Select(x => x.RegisterId).Distinct().ToList();
        if (registerIds.Any())
        {
            var users = Orm.Select<UserAccountEntity>()
                .Where(u => registerIds.Contains(u.Id.ToString())).ToList();
            foreach (var item in items)
            {
                // Ids are compared as strings; a registration whose id matches no user keeps its
                // RegisterName unchanged.
                var user = users.FirstOrDefault(u => u.Id.ToString() == item.RegisterId);
                if (user != null) item.RegisterName = user.UserName ?? string.Empty;
            }
        }

        return (items, total);
    }

    /// <summary>
    /// 新增缺货登记
    /// </summary>
    public bool CreateShortage(TradeShortageRegistrationEntity entity)
    {
        string tenantId = CurrentUser.TenantId;
        entity.Id = Guid.NewGuid();
        entity.TenantId = tenantId;
        // The order number is "QH" followed by the local time to the second.
        entity.OrderNo = $"QH{DateTime.Now:yyyyMMddHHmmss}";
        entity.RegistrationDate = DateTime.Now;
        // Without a current user id, the all-zero Guid string is stored as the register and
        // creator.
        entity.RegisterId = CurrentUser.Id?.ToString() ?? Guid.Empty.ToString();
        entity.CreationTime = DateTime.Now;
        entity.CreatorId = CurrentUser.Id?.ToString() ?? Guid.Empty.ToString();
        // The insert joins ActiveTransaction, so it commits or rolls back with that transaction;
        // the method returns true whatever ExecuteAffrows reports.
        Orm.Insert(entity).WithTransaction(ActiveTransaction).ExecuteAffrows();
        return true;
    }

    /// <summary>
    /// 更新缺货登记
    /// </summary>
    public bool UpdateShortage(TradeShortageRegistrationEntity entity)
    {
        string tenantId = CurrentUser.TenantId;
        // Every listed column is overwritten from the entity, including RegistrationDate and
        // RegisterId, so the caller must send their current values. TenantId, OrderNo, creator
        // fields and IsDeleted are left as stored.
        Orm.Update<TradeShortageRegistrationEntity>()
            .Set(s => s.GoodCode, entity.GoodCode)
            .Set(s => s.GoodName, entity.GoodName)
            .Set(s => s.Spec, entity.Spec)
            .Set(s => s.Brand, entity.Brand)
            .Set(s => s.Factory, entity.Factory)
            .Set(s => s.RequestQuantity, entity.RequestQuantity)
            .Set(s => s.Requester, entity.Requester)
            .Set(s => s.RequesterContact, entity.RequesterContact)
            .Set(s => s.RegistrationDate, entity.RegistrationDate)
            .Set(s => s.RegisterId, entity.RegisterId)
            .Set(s => s.ProcessStatus, entity.ProcessStatus)
            .Set(s => s.Remark, entity.Remark)
            .Where(s => s.TenantId == tenantId && s.Id == entity.Id)
            .WithTransaction(ActiveTransaction)
            .ExecuteAffrows();
        return true;
    }

    /// <summary>
    /// 获取所有用户列表（用于登记人选择）
    /// </summary>
    public List<object> GetShortageUsers()
    {
        string tenantId = CurrentUser.TenantId;
        // The rows are projected to anonymous objects that carry the Id as a string, matching how
        // RegisterId is stored.
        return Orm.Select<UserAccountEntity>()
            .Where(u => u.TenantId == tenantId && u.IsDeleted == false)
            .ToList<object>(u => new { Id = u.Id.ToString(), Name = u.UserName });
    }

    /// <summary>
    /// 获取缺货登记列表（支持分页、关键词搜索、状态筛选、日期筛选）
    /// </summary>
    public (List<TradeShortageRegistrationEntity> Items, long Total) GetShortageListV2(string tenantId, DateTime? startDate, DateTime? endDate, string keyword, string processStatus, int page, int pageSize)
    {
        long total = 0;
        // Same filtering as GetShortageList, but the tenant comes from the argument instead of
        // CurrentUser.
        var query = Orm.Select<TradeShortageRegistrationEntity>()
            .Where(s => s.TenantId == tenantId && s.IsDeleted == false);
        if (startDate.HasValue)
            query = query.Where(s => s.RegistrationDate >= startDate.Value.Date);
        if (endDate.HasValue)
            query = query.Where(s => s.RegistrationDate < endDate.Value.Date.AddDays(1));
        // The keyword is matched as a substring of the goods name, the goods code or the
        // requester, joined with OR.
        if (!string.IsNullOrWhiteSpace(keyword))
            query = query.Where(s => s.GoodName.Contains(keyword) || s.GoodCode.Contains(keyword) || s.Requester.Contains(keyword));
        // The status must match exactly; a blank status applies no status filter.
        if (!string.IsNullOrWhiteSpace(processStatus))
            query = query.Where(s => s.ProcessStatus == processStatus);

        var items = query.OrderByDescending(s => s.RegistrationDate)
            .Count(out total)
            .Page(page, pageSize)
            .ToList();

        // 填充登记人姓名
        var registerIds = items
            .Where(x => !string.IsNullOrEmpty(x.RegisterId))
            .Select(x => x.RegisterId)
            .Distinct()
            .ToList();
        if (registerIds.Any())
        {
            var users = Orm.Select<UserAccountEntity>()
                .Where(u => registerIds.Contains(u.Id.ToString()))
                .ToList();

            foreach (var item in items)
            {
                var user = users.FirstOrDefault(u => u.Id.ToString() == item.RegisterId);
                if (user != null)
                {
                    item.RegisterName = user.UserName ?? string.Empty;
                }
            }
        }

        return (items, total);
    }

    /// <summary>
    /// 删除缺货登记记录（软删除）
    /// </summary>
    public bool DeleteShortage(string tenantId, Guid id)
    {
        // This is a soft delete, so the row stays and the list and stats queries skip it through
        // their IsDeleted filter.
        var affected = Orm.Update<TradeShortageRegistrationEntity>()
            .Set(s => s.IsDeleted, true)
            .Where(s => s.TenantId == tenantId && s.Id == id)
            .ExecuteAffrows();
        return affected > 0;
    }

    /// <summary>
    /// 批量更新缺货登记业务状态
    /// </summary>
    public int BatchUpdateShortageStatus(string tenantId, List<Guid> ids, string newStatus)
    {
        // Returns the number of rows updated; rows are not checked for IsDeleted, so soft-deleted
        // ones are also updated.
        return Orm.Update<TradeShortageRegistrationEntity>()
            .Set(s => s.ProcessStatus, newStatus)
            .Where(s => s.TenantId == tenantId && ids.Contains(s.Id))
            .ExecuteAffrows();
    }

    /// <summary>
    /// 获取缺货登记统计信息
    /// </summary>
    public (int PendingCount, int PurchasedPendingCount, int CompletedCount, int TotalCount) GetShortageStats(string tenantId)
    {
        // Only the status column is fetched, for registrations from one month before today's
        // midnight onward.
        var items = Orm.Select<TradeShortageRegistrationEntity>()
            .Where(s => s.TenantId == tenantId && s.IsDeleted == false)
            .Where(s => s.RegistrationDate >= DateTime.Today.AddMonths(-1))
            .ToList(s => s.ProcessStatus);

        // An empty or null status counts as pending together with 未采购, so the three counts can add
        // up to less than TotalCount when other statuses exist.
        return (
            items.Count(s => string.IsNullOrEmpty(s) || s == "未采购"),
            items.Count(s => s == "已采购"),
            items.Count(s => s == "已完结"),
            items.Count
        );
    }

    #endregion
}
