/*
 * Reads and writes the rows that place a goods batch (goods code plus batch number) on a warehouse
 * shelf, with IsPrimary marking the preferred shelf when one batch sits on several shelves. Most
 * reads are limited to the caller's tenant through UseTenant and skip rows whose IsDeleted is set,
 * and Delete only sets that flag. ResolveShelf picks one shelf for a batch by calling
 * GetPrimaryShelf, which falls back from the primary row to the newest row, and then
 * GetGoodsDefaultShelf. SetPrimary and SaveOrUpdate keep the primary flag and the
 * goods-batch-shelf key consistent when writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 批次上架关系数据访问层
    /// </summary>
    public class BatchShelfRelationDal : BaseDal
    {
        /// <summary>
        /// 获取批次上架分页列表
        /// </summary>
        public PageList<BatchShelfRelationDto> GetBatchShelfList(GetBatchShelfListParam input)
        {
            // Filled in by UsePage with the row count before paging, so the returned page can
            // report the full total.
            long totalCount = 0;
            var query = Orm.Select<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Where(a => a.IsDeleted == false);

            // 关键词搜索（商品编码、商品名称、批次号）
            if (!string.IsNullOrEmpty(input.Keyword))
            {
                // The keyword is matched as a substring in any of the three columns, while the
                // filters below compare for equality; every applied filter is combined with AND.
                query = query.Where(a => a.GoodCode.Contains(input.Keyword) ||
                                         a.GoodName.Contains(input.Keyword) ||
                                         a.BatchNo.Contains(input.Keyword));
            }

            // 商品编码筛选
            if (!string.IsNullOrEmpty(input.GoodCode))
            {
                query = query.Where(a => a.GoodCode == input.GoodCode);
            }

            // 批次号筛选
            if (!string.IsNullOrEmpty(input.BatchNo))
            {
                query = query.Where(a => a.BatchNo == input.BatchNo);
            }

            // 货架ID筛选
            if (!string.IsNullOrEmpty(input.ShelfId))
            {
                query = query.Where(a => a.ShelfId == input.ShelfId);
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

            // Sorting newest first happens before UsePage cuts out the requested page.
            var entities = query
                .OrderByDescending(a => a.CreationTime)
                .UsePage(input, out totalCount)
                .ToList<BatchShelfRelationDto>();

            // TotalCount is set after construction, so it holds the count across all pages, not
            // just this page's length.
            var dtoList = new PageList<BatchShelfRelationDto>(entities, input);
            dtoList.TotalCount = totalCount;
            return dtoList;
        }

        /// <summary>
        /// 按商品+批次查询批次上架列表（可能有多个货架）
        /// </summary>
        public List<BatchShelfRelationDto> GetByGoodAndBatch(BaseGetParam input, string goodCode, string batchNo)
        {
            var query = Orm.Select<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Where(a => a.IsDeleted == false);

            // An empty goodCode or batchNo drops that filter; with both empty, every live row of
            // the tenant is returned.
            if (!string.IsNullOrEmpty(goodCode))
            {
                query = query.Where(a => a.GoodCode == goodCode);
            }

            if (!string.IsNullOrEmpty(batchNo))
            {
                query = query.Where(a => a.BatchNo == batchNo);
            }

            // Primary rows come first, and rows of equal primary state are ordered newest first.
            return query.OrderByDescending(a => a.IsPrimary)
                .OrderByDescending(a => a.CreationTime)
                .ToList<BatchShelfRelationDto>();
        }

        /// <summary>
        /// 按商品+批次查询主货架
        /// </summary>
        public BatchShelfRelationDto GetPrimaryShelf(BaseGetParam input, string goodCode, string batchNo)
        {
            // Looks for a row flagged primary for exactly this goods and batch; empty arguments
            // are compared as given, not skipped.
            var primary = Orm.Select<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Where(a => a.IsDeleted == false &&
                            a.GoodCode == goodCode &&
                            a.BatchNo == batchNo &&
                            a.IsPrimary == true)
                .First<BatchShelfRelationDto>();

            // With no primary row, the newest live row for the same goods and batch is returned,
            // or null if there is none.
            if (primary != null)
            {
                return primary;
            }

            // 如果没有标记为主的，取第一条记录
            return Orm.Select<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Where(a => a.IsDeleted == false &&
                            a.GoodCode == goodCode &&
                            a.BatchNo == batchNo)
                .OrderByDescending(a => a.CreationTime)
                .First<BatchShelfRelationDto>();
        }

        /// <summary>
        /// 获取商品默认货架
        /// </summary>
        public WarehouseShelfDto GetGoodsDefaultShelf(BaseGetParam input, string goodCode)
        {
            // The goods record stores its default shelf as a string id, which is checked and
            // parsed before the shelf is read.
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(a => a.GoodCode == goodCode && a.IsDeleted == false)
                .First();

            if (goods == null || string.IsNullOrEmpty(goods.DefaultShelfId))
            {
                return null;
            }

            // A value that is not a Guid yields null rather than an exception, the same result as
            // having no default shelf.
            if (!Guid.TryParse(goods.DefaultShelfId, out var shelfId))
            {
                return null;
            }

            return Orm.Select<WarehouseShelfEntity>()
                .UseTenant(input)
                .Where(a => a.Id == shelfId && a.IsDeleted == false)
                .First<WarehouseShelfDto>();
        }

        /// <summary>
        /// 解析实际货架（按优先级：主货架 > 商品默认货架）
        /// </summary>
        public WarehouseShelfDto ResolveShelf(BaseGetParam input, string goodCode, string batchNo)
        {
            // 1. 优先查批次主货架
            var primary = GetPrimaryShelf(input, goodCode, batchNo);
            // The batch row carries shelf, zone and warehouse names, so the shelf DTO is built
            // from it without another query.
            if (primary != null)
            {
                // A ShelfId that cannot be parsed becomes Guid.Empty while the names are still
                // copied; for example ShelfId "abc" gives Id Guid.Empty.
                return new WarehouseShelfDto
                {
                    Id = Guid.TryParse(primary.ShelfId, out var sid) ? sid : Guid.Empty,
                    ShelfCode = primary.ShelfCode,
                    ShelfName = primary.ShelfName,
                    ZoneId = primary.ZoneId,
                    ZoneName = primary.ZoneName,
                    WarehouseId = primary.WarehouseId,
                    WarehouseName = primary.WarehouseName
                };
            }

            // 2. 其次取商品默认货架
            return GetGoodsDefaultShelf(input, goodCode);
        }

        /// <summary>
        /// 获取单个批次上架详情
        /// </summary>
        public BatchShelfRelationEntity GetById(BaseGetParam input, Guid id)
        {
            // Returns null when the id is unknown, soft-deleted or belongs to another tenant.
            return Orm.Select<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Where(a => a.Id == id && a.IsDeleted == false)
                .First();
        }

        /// <summary>
        /// 新增批次上架关系
        /// </summary>
        public int Insert(BatchShelfRelationEntity entity)
        {
            // Returns the number of inserted rows, 1 on success.
            return Orm.Insert<BatchShelfRelationEntity>(entity)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 更新批次上架关系
        /// </summary>
        public int Update(BatchShelfRelationEntity entity)
        {
            // Rows are matched by the entity's key; the creator fields and TenantId keep the
            // values written on insert.
            return Orm.Update<BatchShelfRelationEntity>()
                .SetSource(entity)
                .IgnoreColumns(a => new { a.CreatorId, a.CreatorName, a.CreationTime, a.TenantId })
                .ExecuteAffrows();
        }

        /// <summary>
        /// 新增或更新批次上架（按 商品+批次+货架 保证唯一）
        /// </summary>
        public void SaveOrUpdate(BatchShelfRelationEntity entity)
        {
            // The tenant comes from entity.TenantId rather than UseTenant, so the caller must set
            // it. An edited row (BatchShelfManage's 编辑, which may move the batch to another shelf)
            // is updated whole by its id; otherwise goods, batch and shelf together form the key.
            if (Orm.Select<BatchShelfRelationEntity>().Any(a => a.Id == entity.Id && a.IsDeleted == false && a.TenantId == entity.TenantId))
            {
                Update(entity);
                return;
            }
            // When the id is not found, an existing live row with the same goods, batch and shelf
            // is reused so that this key has no duplicate rows.
            var existing = Orm.Select<BatchShelfRelationEntity>()
                .Where(a => a.IsDeleted == false &&
                            a.TenantId == entity.TenantId &&
                            a.GoodCode == entity.GoodCode &&
                            a.BatchNo == entity.BatchNo &&
                            a.ShelfId == entity.ShelfId)
                .First();

            // Only quantity, primary flag and modifier data are copied onto the stored row; other
            // fields of the passed entity, including its Id, are not written.
            if (existing != null)
            {
                // 更新
                existing.Quantity = entity.Quantity;
                existing.IsPrimary = entity.IsPrimary;
                existing.LastModifierId = entity.LastModifierId;
                existing.LastModificationTime = DateTime.Now;

                // Unlike Update, this writes every column from the stored row, which keeps its
                // original creator and tenant values.
                Orm.Update<BatchShelfRelationEntity>()
                    .SetSource(existing)
                    .ExecuteAffrows();
            }
            else
            {
                // 新增
                Orm.Insert<BatchShelfRelationEntity>(entity)
                    .ExecuteAffrows();
            }
        }

        /// <summary>
        /// 删除批次上架关系（软删除）
        /// </summary>
        public int Delete(BaseGetParam input, Guid id)
        {
            // Soft delete; returns 0 when no row of this tenant has the id.
            return Orm.Update<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Set(a => a.IsDeleted, true)
                .Where(a => a.Id == id)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 设置主货架
        /// </summary>
        public void SetPrimary(BaseGetParam input, string goodCode, string batchNo, Guid shelfRelationId)
        {
            // 先将同批次的其他记录取消主标记
            Orm.Update<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Set(a => a.IsPrimary, false)
                .Where(a => a.IsDeleted == false &&
                            a.GoodCode == goodCode &&
                            a.BatchNo == batchNo)
                .ExecuteAffrows();

            // 设置指定记录为主货架
            Orm.Update<BatchShelfRelationEntity>()
                .UseTenant(input)
                .Set(a => a.IsPrimary, true)
                .Where(a => a.Id == shelfRelationId)
                .ExecuteAffrows();
        }
    }
}
