/*
 * Handles warehouse zones the same way the shelf layer handles shelves, one level up. Each zone
 * row carries a WarehouseId string, and lists, selection lookups, code checks and counts all run
 * through UseTenant and skip soft-deleted rows. Zone codes are unique only per warehouse, because
 * ExistsCode filters by warehouseId. Delete only sets IsDeleted on the zone itself, and
 * CountByWarehouse reports how many live zones a warehouse has.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 仓库库区数据访问层
/// </summary>
public class WarehouseZoneDal : BaseDal
{
    /// <summary>
    /// 获取库区列表（分页）
    /// </summary>
    public PageList<WarehouseZoneDto> GetZoneList(GetWarehouseZoneListParam input)
    {
        long total = 0;
        // Optional filters are ANDed on only when set. An empty param lists every live zone in the
        // tenant scope.
        var query = Orm.Select<WarehouseZoneEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false);

        // 关键字搜索
        if (!string.IsNullOrEmpty(input.Keyword))
        {
            // The keyword matches code or name, e.g. "C" finds zones whose code or name contains
            // C.
            query = query.Where(a =>
                a.ZoneCode.Contains(input.Keyword) ||
                a.ZoneName.Contains(input.Keyword));
        }

        // 仓库ID筛选
        if (!string.IsNullOrEmpty(input.WarehouseId))
        {
            query = query.Where(a => a.WarehouseId == input.WarehouseId);
        }

        // 存储类型筛选
        if (!string.IsNullOrEmpty(input.StorageType))
        {
            query = query.Where(a => a.StorageType == input.StorageType);
        }

        // 启用状态筛选
        if (input.IsActive.HasValue)
        {
            query = query.Where(a => a.IsActive == input.IsActive.Value);
        }

        // Sorts by SortOrder, newest first among ties, before UsePage, so the page and the total
        // come from the same filtered query.
        var list = query.OrderBy(a => a.SortOrder)
                       .OrderByDescending(a => a.CreationTime)
                       .UsePage(input, out total)
                       .ToList<WarehouseZoneDto>();

        return new PageList<WarehouseZoneDto>(list, input) { TotalCount = total };
    }

    /// <summary>
    /// 根据仓库ID获取启用的库区列表（用于选择）
    /// </summary>
    public List<WarehouseZoneDto> GetActiveZonesByWarehouse(BaseGetParam input, string warehouseId)
    {
        var q = Orm.Select<WarehouseZoneEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.IsActive == true);
        
        // A null or empty warehouseId returns active zones of all warehouses.
        if (!string.IsNullOrEmpty(warehouseId))
        {
            q = q.Where(a => a.WarehouseId == warehouseId);
        }
        
        return q.OrderBy(a => a.SortOrder).ToList<WarehouseZoneDto>();
    }

    /// <summary>
    /// 根据ID获取库区详情
    /// </summary>
    public WarehouseZoneEntity GetById(BaseGetParam input, Guid id)
    {
        // Returns null when the id is missing or the zone is soft-deleted.
        return Orm.Select<WarehouseZoneEntity>()
            .UseTenant(input)
            .Where(a => a.Id == id && a.IsDeleted == false)
            .First();
    }

    /// <summary>
    /// 新增库区
    /// </summary>
    public int Insert(WarehouseZoneEntity entity)
    {
        return Orm.Insert(entity).ExecuteAffrows();
    }

    /// <summary>
    /// 更新库区
    /// </summary>
    public int Update(WarehouseZoneEntity entity)
    {
        // Keyed on the entity's key. Creator fields and TenantId are preserved, and every other
        // column, including IsDeleted and WarehouseId, is taken from entity.
        return Orm.Update<WarehouseZoneEntity>()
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
    /// 删除库区（软删除）
    /// </summary>
    public int Delete(BaseGetParam input, Guid id)
    {
        // Does not filter on IsDeleted, so deleting twice still reports 1. 0 means no row with
        // this id in scope.
        return Orm.Update<WarehouseZoneEntity>()
            .UseTenant(input)
            .Set(a => a.IsDeleted, true)
            .Where(a => a.Id == id)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 检查库区编码在同一仓库内是否存在
    /// </summary>
    public bool ExistsCode(BaseGetParam input, string warehouseId, string code, Guid? excludeId = null)
    {
        var query = Orm.Select<WarehouseZoneEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.WarehouseId == warehouseId && a.ZoneCode == code);

        // When editing, pass the zone's own id, so a zone keeping code Z01 is a conflict only if
        // another live zone in the same warehouse has Z01.
        if (excludeId.HasValue)
        {
            query = query.Where(a => a.Id != excludeId.Value);
        }

        return query.Any();
    }

    /// <summary>
    /// 统计指定仓库的库区数量
    /// </summary>
    public long CountByWarehouse(BaseGetParam input, string warehouseId)
    {
        // Counts only non-deleted zones of the given warehouse.
        return Orm.Select<WarehouseZoneEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.WarehouseId == warehouseId)
            .Count();
    }
}
