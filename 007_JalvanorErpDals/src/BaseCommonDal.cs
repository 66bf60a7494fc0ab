using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Base of the single-table DALs: the static Orm of <see cref="BaseDal"/> plus delete by id.
    /// </summary>
    public class BaseCommonDal<TEntity> : BaseDal where TEntity : class, new()
    {
        /// <summary>
        /// Deletes the caller's tenant row whose primary key is input.Id; true when a row went.
        /// </summary>
        public virtual bool Delete(BaseDeleteParam input)
        {
            return Orm.Delete<TEntity>().UseTenant(input).WhereDynamic(input.Id).ExecuteAffrows() > 0;
        }
    }

    /// <summary>
    /// Adds create and get-by-id through the DTO type.
    /// </summary>
    public class BaseCommonDal<TEntity, TDto> : BaseCommonDal<TEntity> where TEntity : class, new() where TDto : class
    {
        /// <summary>
        /// Inserts input.Model as a new row, or saves over the row with its Id (the edit pages call Create for
        /// both), with tenant and creator taken from the request as <see cref="BaseDal.Create{T}"/> does, and returns the row as a DTO.
        /// </summary>
        public virtual TDto Create(BaseParam<TDto> input)
        {
            var entity = input.Model.Adapt<TEntity>();
            if (entity is ITenant tnt)
            {
                tnt.TenantId = input.TenantId;
            }
            if (entity is ICreator creator)
            {
                creator.CreatorId = input.CreatorId;
                creator.CreatorName = input.CreatorName;
                creator.CreationTime = DateTime.Now;
                creator.LastModifierId = input.LastModifierId;
            }
            Orm.InsertOrUpdate<TEntity>().SetSource(entity).ExecuteAffrows();
            return entity.Adapt<TDto>();
        }

        /// <summary>
        /// The id travels in input.Keyword; null when the caller's tenant has no such row.
        /// </summary>
        public virtual TDto GetModelById(BaseGetParam input)
        {
            return Orm.Select<TEntity>().UseTenant(input).WhereDynamic(input.Keyword).ToOne<TDto>();
        }
    }
}
