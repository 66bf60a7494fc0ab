/*
 * Maintains dictionary entries (DatalibEntity) grouped by DataType per tenant, with IndexNo
 * ordering, a default entry per type, and AllowEdit and AllowDelete flags checked before changing
 * a row. The methods taking a param object scope queries through UseTenant, while the ones taking
 * a tenantId string filter on TenantId directly. CreateOrUpdateDatalib and UpdateDefault write and
 * then read the row back by Id, so callers get the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    public class DatalibDal : BaseCommonDal<DatalibEntity>
    {
        public PageList<DatalibDto> GetDatalibList(BaseGetParam input)
        {
            long totalCount;
            // The Keyword field of the paging parameter carries the DataType to list, not a
            // free-text search; rows are ordered by IndexNo.
            var entity = Orm.Select<DatalibEntity>()
                .UseTenant(input).Where(it => it.DataType == input.Keyword).UsePage(input, out totalCount).UseOrderBy(input, false)
                .OrderBy(it => it.IndexNo).ToList<DatalibDto>();

            var dtoList = new PageList<DatalibDto>(entity, input);
            dtoList.TotalCount = totalCount;
            return dtoList;
        }
        /// <summary>
        /// 保存或更新字典数据
        /// 先判断数据是否已存在，如果存在则更新，否则新增
        /// </summary>
        public DatalibEntity CreateOrUpdateDatalib(CreateDatalibParam input)
        {
            if (input?.Datalib == null)
                throw new ArgumentNullException("字典信息不能为空");

            // 根据主键Id判断记录是否已存在
            bool exists = Orm.Select<DatalibEntity>().UseTenant(input).Any(it => it.Id == input.Datalib.Id);

            if (exists)
            {
                // 已存在则更新
                var datalibEntity = Orm.Select<DatalibEntity>().UseTenant(input).Where(it => it.Id == input.Datalib.Id).ToOne();
                // Entries with AllowEdit off are rejected with an exception naming the entry's
                // Value, before anything is written.
                if (!datalibEntity.AllowEdit)
                {
                    throw new Exception("当前项：" + datalibEntity.Value + ",不允许修改");
                }
                Orm.Update<DatalibEntity>().UseTenant(input)
                    .SetSource(input.Datalib.Adapt<DatalibEntity>())
                    .Where(it => it.Id == input.Datalib.Id).ExecuteAffrows();
            }
            else
            {
                // 不存在则新增（a new entry's key is given on insert, to the copy: it is read back by that key）
                var entity = input.Datalib.Adapt<DatalibEntity>();
                Orm.Insert(entity).ExecuteAffrows();
                input.Datalib.Id = entity.Id;
            }
            // Read back by Id after either branch, so the result reflects what is stored in the
            // database.
            return Orm.Select<DatalibEntity>().UseTenant(input).Where(it => it.Id == input.Datalib.Id).ToOne();
        }

        /// <summary>
        /// 删除字典详情
        /// </summary>
        public bool DeleteDatalib(BaseDeleteParam input)
        {
            try
            {
                // A missing Id is not an error: nothing is deleted and true is returned.
                if (Orm.Select<DatalibEntity>().UseTenant(input).Any(it => it.Id == input.Id))
                {
                    var datalibEntity= Orm.Select<DatalibEntity>().UseTenant(input).Where(it => it.Id == input.Id).ToOne();
                    // Entries with AllowDelete off throw here; the catch below wraps this
                    // exception too, so its message gets the prefix.
                    if (datalibEntity!=null &&!datalibEntity.AllowDelete)
                    {
                        throw new Exception($"数据{datalibEntity.Code}：" + datalibEntity.Value+ $"不允许删除！");
                    }
                    Orm.Delete<DatalibEntity>().UseTenant(input).Where(it => it.Id == input.Id).ExecuteAffrows();
                }
                return true;
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception.
                throw new Exception(" 删除字典数据失败. DatalibDal.DeleteDatalib,详细信息： " + e.Message, e);
            }
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        public DatalibDto UpdateDefault(CreateDatalibDefautParam input)
        {
            if (input == null || input?.Id == null)
                throw new ArgumentNullException("字典信息不能为空");

            // The entry must exist before the default flag is moved; the Id is checked, not the
            // DataType.
            if (!Orm.Select<DatalibEntity>().UseTenant(input).Any(it => it.Id == input.Id))
            {
                throw new Exception("字典数据不存在！");
            }
            //重设目标数据类型下的所有数据的默认选项为False
            Orm.Update<DatalibEntity>().UseTenant(input).Set(it => it.IsDefault == false).Where(it => it.DataType == input.DatalibType&&it.TenantId==input.TenantId).ExecuteAffrows();
            //设置新的默认项
            Orm.Update<DatalibEntity>().UseTenant(input).Set(it => it.IsDefault == true).Where(it => it.Id == input.Id).ExecuteAffrows();

            // The first update clears IsDefault for every entry of the given type in this tenant
            // and the second sets it on the chosen Id; in that order, at most that entry ends up
            // flagged.
            return Orm.Select<DatalibEntity>().UseTenant(input).Where(it => it.Id == input.Id).ToOne<DatalibDto>();
        }

        /// <summary>
        /// 按租户和类型获取字典选项（全量，用于字典维护页）
        /// </summary>
        public List<DatalibEntity> GetDatalibByType(string tenantId, string dataType)
        {
            // Returns all live entries of one type, ordered by IndexNo.
            return Orm.Select<DatalibEntity>()
                .Where(x => x.TenantId == tenantId && x.DataType == dataType && x.IsDeleted == false)
                .OrderBy(x => x.IndexNo)
                .ToList();
        }

        /// <summary>
        /// 获取租户下所有不重复的字典类型（作为 DataType 下拉选项）
        /// </summary>
        public List<string> GetDictionaryTypes(string tenantId)
        {
            // Distinct in the query removes duplicate types; blank types are then dropped and the
            // rest sorted alphabetically in memory.
            var list = Orm.Select<DatalibEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .Distinct()
                .ToList(x => x.DataType);
            return list
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }

        /// <summary>
        /// 按 Id 获取字典阅读项
        /// </summary>
        public DatalibEntity GetDatalibById(Guid id, string tenantId)
        {
            // Returns null when the id does not exist in the given tenant; soft-deleted rows are
            // not filtered here.
            return Orm.Select<DatalibEntity>()
                .Where(x => x.Id == id && x.TenantId == tenantId)
                .First();
        }

        /// <summary>
        /// 保存或更新字典阅读项
        /// </summary>
        public void SaveDatalib(DatalibEntity entity, string tenantId)
        {
            // A non-empty Id means an update, which only touches rows in the given tenant and
            // keeps the creation and tenant columns.
            if (entity.Id != Guid.Empty)
            {
                entity.LastModificationTime = DateTime.Now;
                Orm.Update<DatalibEntity>()
                    .SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId })
                    .Where(x => x.TenantId == tenantId)
                    .ExecuteAffrows();
            }
            else
            {
                // New entries take the tenant from the argument, overwriting any TenantId already
                // on the entity.
                entity.TenantId = tenantId;
                entity.CreationTime = DateTime.Now;
                Orm.Insert(entity).ExecuteAffrows();
            }
        }


    }
}
