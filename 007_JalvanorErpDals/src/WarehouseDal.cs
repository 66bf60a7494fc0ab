/*
 * Reads and writes warehouse rows through the shared Orm from BaseDal, passing the caller's
 * parameter to UseTenant on reads and soft deletes. Reads skip rows with IsDeleted set, and Delete
 * only sets that flag, so removed warehouses stay in the table but drop out of lists, lookups and
 * code checks. Insert and Update do not check codes, so callers run ExistsCode before writing.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 仓库数据访问层
/// </summary>
public class WarehouseDal : BaseDal
{
    /// <summary>
    /// 获取仓库列表（分页）
    /// </summary>
    public PageList<WarehouseDto> GetWarehouseList(GetWarehouseListParam input)
    {
        // UsePage fills this through its out parameter, and it becomes the page's TotalCount.
        long total = 0;
        var query = Orm.Select<WarehouseEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false);

        // 关键字搜索
        if (!string.IsNullOrEmpty(input.Keyword))
        {
            // One keyword matches code, name or manager, so "A1" finds any warehouse with A1 in
            // any of those three columns.
            query = query.Where(a =>
                a.WarehouseCode.Contains(input.Keyword) ||
                a.WarehouseName.Contains(input.Keyword) ||
                a.Manager.Contains(input.Keyword));
        }

        // 仓库类型筛选
        if (!string.IsNullOrEmpty(input.WarehouseType))
        {
            query = query.Where(a => a.WarehouseType == input.WarehouseType);
        }

        // 启用状态筛选
        if (input.IsActive.HasValue)
        {
            query = query.Where(a => a.IsActive == input.IsActive.Value);
        }

        // 母公司筛选
        if (!string.IsNullOrEmpty(input.StoreId))
        {
            query = query.Where(a => a.StoreId == input.StoreId);
        }

        // Sorts by SortOrder, then newest first among equal SortOrder values, before UsePage cuts
        // out the page.
        var list = query.OrderBy(a => a.SortOrder)
                       .OrderByDescending(a => a.CreationTime)
                       .UsePage(input, out total)
                       .ToList<WarehouseDto>();

        return new PageList<WarehouseDto>(list, input) { TotalCount = total };
    }

    /// <summary>
    /// 获取所有启用的仓库（用于选择）
    /// </summary>
    public List<WarehouseDto> GetActiveWarehouses(BaseGetParam input)
    {
        return Orm.Select<WarehouseEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.IsActive == true)
            .OrderBy(a => a.SortOrder)
            .ToList<WarehouseDto>();
    }

    /// <summary>
    /// 根据ID获取仓库详情
    /// </summary>
    public WarehouseEntity GetById(BaseGetParam input, Guid id)
    {
        // Returns null when no non-deleted row has this id.
        return Orm.Select<WarehouseEntity>()
            .UseTenant(input)
            .Where(a => a.Id == id && a.IsDeleted == false)
            .First();
    }

    /// <summary>
    /// 新增仓库
    /// </summary>
    public int Insert(WarehouseEntity entity)
    {
        return Orm.Insert(entity).ExecuteAffrows();
    }

    /// <summary>
    /// 更新仓库
    /// </summary>
    public int Update(WarehouseEntity entity)
    {
        // Matches the row by the entity's key. Creator fields and TenantId keep their stored
        // values, and every other column, IsDeleted included, is overwritten from entity.
        return Orm.Update<WarehouseEntity>()
            .SetSource(entity)
            .IgnoreColumns(a => new
            {
                a.CreatorId,
                a.CreatorName,
                a.CreationTime,
                a.TenantId
            })
            .ExecuteAffrows();
    }

    /// <summary>
    /// 删除仓库（软删除）
    /// </summary>
    public int Delete(BaseGetParam input, Guid id)
    {
        // The filter is only on id, so an already deleted row still counts as affected. 0 means no
        // row with this id within the UseTenant scope.
        return Orm.Update<WarehouseEntity>()
            .UseTenant(input)
            .Set(a => a.IsDeleted, true)
            .Where(a => a.Id == id)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 检查仓库编码是否存在（用于校验唯一性）
    /// </summary>
    public bool ExistsCode(BaseGetParam input, string code, Guid? excludeId = null)
    {
        var query = Orm.Select<WarehouseEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.WarehouseCode == code);

        // When editing, pass the record's own id so its unchanged code is not reported as a
        // duplicate. For example, warehouse X keeping code W01 returns false unless another live
        // row holds W01.
        if (excludeId.HasValue)
        {
            query = query.Where(a => a.Id != excludeId.Value);
        }

        return query.Any();
    }
}
