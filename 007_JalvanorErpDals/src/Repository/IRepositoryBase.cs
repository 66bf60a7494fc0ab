/*
 * Generic data access for one entity type: a lookup by key, reads with an optional filter
 * expression, counts and existence checks, and inserts, updates and deletes that return an int.
 * Orm exposes the ORM these operations run on.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 仓储接口：单实体的查询与写操作，实现见 <see cref="RepositoryBase{T}"/>。
    /// </summary>
    /// <typeparam name="T">实体</typeparam>
    public interface IRepositoryBase<T> where T : class, new()
    {
        /// <summary>
        /// 当前生效的 ORM（有活动工作单元时为其 Orm）。
        /// </summary>
        IFreeSql Orm { get; }

        Task<T> GetAsync(object id);

        Task<List<T>> GetListAsync(Expression<Func<T, bool>> where = null);

        Task<T> FirstAsync(Expression<Func<T, bool>> where);

        Task<bool> AnyAsync(Expression<Func<T, bool>> where);

        Task<long> CountAsync(Expression<Func<T, bool>> where = null);

        Task<int> InsertAsync(T entity);

        Task<int> InsertRangeAsync(List<T> entities);

        Task<int> UpdateAsync(T entity);

        /// <summary>
        /// Overload of the entity update that takes a filter and a set expression instead of an
        /// entity.
        /// </summary>
        Task<int> UpdateAsync(Expression<Func<T, bool>> where, Expression<Func<T, T>> set);

        Task<int> DeleteAsync(object id);

        Task<int> DeleteAsync(Expression<Func<T, bool>> where);
    }
}
