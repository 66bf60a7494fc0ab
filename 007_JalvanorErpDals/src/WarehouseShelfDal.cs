/*
 * Queries and maintains shelf/location rows, each tied to a warehouse and a zone by string ids,
 * through the shared Orm from BaseDal. Every read and the soft delete go through UseTenant and
 * ignore rows flagged IsDeleted, so a deleted shelf disappears from lists, selection lookups, code
 * checks and counts. Shelf codes are unique only within a zone, since ExistsCode filters by
 * zoneId, so the same code may appear in two zones. Insert and Update do no checks of their own,
 * so callers check codes first.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 仓库货架/货位数据访问层
/// </summary>
public class WarehouseShelfDal : BaseDal
{
    /// <summary>
    /// 获取货架/货位列表（分页）
    /// </summary>
    public PageList<WarehouseShelfDto> GetShelfList(GetWarehouseShelfListParam input)
    {
        long total = 0;
        // Optional filters are ANDed on only when their parameter is set, so an empty param
        // returns every live shelf in the tenant scope.
        var query = Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false);

        // 关键字搜索
        if (!string.IsNullOrEmpty(input.Keyword))
        {
            // The keyword matches code or name, e.g. "R0" finds shelves R01 and R02.
            query = query.Where(a =>
                a.ShelfCode.Contains(input.Keyword) ||
                a.ShelfName.Contains(input.Keyword));
        }

        // 仓库ID筛选
        if (!string.IsNullOrEmpty(input.WarehouseId))
        {
            query = query.Where(a => a.WarehouseId == input.WarehouseId);
        }

        // 库区ID筛选
        if (!string.IsNullOrEmpty(input.ZoneId))
        {
            query = query.Where(a => a.ZoneId == input.ZoneId);
        }

        // 启用状态筛选
        if (input.IsActive.HasValue)
        {
            query = query.Where(a => a.IsActive == input.IsActive.Value);
        }

        // Sorts by SortOrder, then newest first among ties, before UsePage takes the page and
        // reports the total.
        var list = query.OrderBy(a => a.SortOrder)
                       .OrderByDescending(a => a.CreationTime)
                       .UsePage(input, out total)
                       .ToList<WarehouseShelfDto>();

        return new PageList<WarehouseShelfDto>(list, input) { TotalCount = total };
    }

    /// <summary>
    /// 根据库区ID获取启用的货架列表（用于选择）
    /// </summary>
    public List<WarehouseShelfDto> GetActiveShelvesByZone(BaseGetParam input, string zoneId)
    {
        var q = Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.IsActive == true);
        
        // A null or empty zoneId drops the zone filter and returns active shelves of every zone,
        // not an empty list.
        if (!string.IsNullOrEmpty(zoneId))
        {
            q = q.Where(a => a.ZoneId == zoneId);
        }
        
        return q.OrderBy(a => a.SortOrder).ToList<WarehouseShelfDto>();
    }

    /// <summary>
    /// 根据仓库ID获取启用的货架列表（用于选择）
    /// </summary>
    public List<WarehouseShelfDto> GetActiveShelvesByWarehouse(BaseGetParam input, string warehouseId)
    {
        // Unlike the zone variant, warehouseId is always applied. Rows are ordered by ZoneName so
        // shelves of one zone come out together, then by SortOrder within each zone.
        return Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false &&
                       a.IsActive == true &&
                       a.WarehouseId == warehouseId)
            .OrderBy(a => a.ZoneName)
            .OrderBy(a => a.SortOrder)
            .ToList<WarehouseShelfDto>();
    }

    /// <summary>
    /// 根据ID获取货架详情
    /// </summary>
    public WarehouseShelfEntity GetById(BaseGetParam input, Guid id)
    {
        return Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.Id == id && a.IsDeleted == false)
            .First();
    }

    /// <summary>
    /// 根据ID获取货架详情（DTO）
    /// </summary>
    public WarehouseShelfDto GetDtoById(BaseGetParam input, Guid id)
    {
        // This is the same lookup as GetById, but projected to the DTO. It returns null when no
        // live row has this id.
        return Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.Id == id && a.IsDeleted == false)
            .First<WarehouseShelfDto>();
    }

    /// <summary>
    /// 新增货架/货位
    /// </summary>
    public int Insert(WarehouseShelfEntity entity)
    {
        return Orm.Insert(entity).ExecuteAffrows();
    }

    /// <summary>
    /// 更新货架/货位
    /// </summary>
    public int Update(WarehouseShelfEntity entity)
    {
        // Keyed on the entity's primary key. Creator fields and TenantId are kept as stored, and
        // all other columns, including IsDeleted, ZoneId and WarehouseId, take the entity's
        // values.
        return Orm.Update<WarehouseShelfEntity>()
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
    /// 删除货架/货位（软删除）
    /// </summary>
    public int Delete(BaseGetParam input, Guid id)
    {
        // Flags the row without checking IsDeleted, so repeating a delete still reports 1. 0 means
        // no row with this id within UseTenant's scope.
        return Orm.Update<WarehouseShelfEntity>()
            .UseTenant(input)
            .Set(a => a.IsDeleted, true)
            .Where(a => a.Id == id)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 检查货架编码在同一库区内是否存在
    /// </summary>
    public bool ExistsCode(BaseGetParam input, string zoneId, string code, Guid? excludeId = null)
    {
        var query = Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.ZoneId == zoneId && a.ShelfCode == code);

        // When editing, pass the shelf's own id so its current code does not count against it. For
        // example, shelf S with code R01 in zone Z returns true only if another live shelf in Z
        // also has R01.
        if (excludeId.HasValue)
        {
            query = query.Where(a => a.Id != excludeId.Value);
        }

        return query.Any();
    }

    /// <summary>
    /// 统计指定库区的货架/货位数量
    /// </summary>
    public long CountByZone(BaseGetParam input, string zoneId)
    {
        // Only live shelves count, so a zone whose shelves are all soft-deleted gives 0.
        return Orm.Select<WarehouseShelfEntity>()
            .UseTenant(input)
            .Where(a => a.IsDeleted == false && a.ZoneId == zoneId)
            .Count();
    }
}
