/*
 * Generic CRUD over one entity type that picks its ORM on each call. A unit of work bound through
 * SetUnitOfWork wins, then the one given to the constructor, then plain fsql. Reads only go
 * through that ORM, while inserts, updates and deletes also attach the unit of work's transaction.
 * JalvanorUnitOfWork builds these with a null second argument and rebinds them on every begin and
 * teardown, so the choice can change between calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FreeSql;

namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 仓储基类：持有构造时注入的 <c>fsql</c>（未绑定事务时使用）以及可选的 <see cref="IJalvanorUnitOfWork"/>（有事务时使用）。
    /// Orm 访问语义：有活动 UOW 时使用 UOW 的 <c>uow.Orm</c>，否则使用 fsql。
    /// </summary>
    /// <typeparam name="T">实体</typeparam>
    public class RepositoryBase<T> : IRepositoryBase<T>, IUnitOfWorkBindable where T : class, new()
    {
        /// <summary>
        /// Fallback ORM used whenever no unit of work is active; never null after construction.
        /// </summary>
        private readonly IFreeSql Fsql;
        /// <summary>
        /// Optional; read live on each call, and consulted only while ExplicitUow is null.
        /// </summary>
        private readonly IJalvanorUnitOfWork JalvanorUow;
        /// <summary>
        /// Written only through SetUnitOfWork; JalvanorUnitOfWork resets it to null when it
        /// commits, rolls back or is disposed.
        /// </summary>
        private FreeSql.IUnitOfWork ExplicitUow;

        /// <summary>
        /// 当前仓储生效的 FreeSql 事务载体（显式绑定优先，其次取 <see cref="JalvanorUow"/>）；无事务时为 null。
        /// </summary>
        private FreeSql.IUnitOfWork ActiveUow => this.ExplicitUow ?? this.JalvanorUow?.FreeSqlUnitOfWork;

        /// <summary>
        /// 当前生效的 ORM（有活动 UOW 时为 <c>ActiveUow.Orm</c>，否则为构造时注入的 fsql）。
        /// </summary>
        public IFreeSql Orm => this.ActiveUow?.Orm ?? this.Fsql;

        /// <summary>
        /// 构造仓储；<paramref name="jalvanorUow"/> 可为 null（无事务时直接使用 fsql）。
        /// </summary>
        public RepositoryBase(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow)
        {
            // Rejecting a missing fsql here guarantees Orm always has something to fall back to.
            this.Fsql = fsql ?? throw new ArgumentNullException(nameof(fsql));
            this.JalvanorUow = jalvanorUow;
        }

        /// <summary>
        /// Set by the owning JalvanorUnitOfWork; null means fall back to the injected unit of work,
        /// then to fsql.
        /// </summary>
        void IUnitOfWorkBindable.SetUnitOfWork(FreeSql.IUnitOfWork uow) => this.ExplicitUow = uow;

        /// <summary>
        /// 根据主键查询单行。
        /// </summary>
        public async Task<T> GetAsync(object id)
        {
            // WhereDynamic turns the key object into the primary-key filter; ToOneAsync yields
            // null when no row matches.
            if (id == null) throw new ArgumentNullException(nameof(id));
            return await this.Orm.Select<T>().WhereDynamic(id).ToOneAsync();
        }

        /// <summary>
        /// 按条件查询列表（<paramref name="where"/> 为 null 时查询全部）。
        /// </summary>
        public async Task<List<T>> GetListAsync(Expression<Func<T, bool>> where = null)
        {
            var select = this.Orm.Select<T>();
            // A null filter leaves the select unconstrained, returning every row.
            if (where != null) select = select.Where(where);
            return await select.ToListAsync();
        }

        /// <summary>
        /// 按条件返回第一条，无匹配返回 null。
        /// </summary>
        public async Task<T> FirstAsync(Expression<Func<T, bool>> where)
        {
            // Unlike GetListAsync, the filter is mandatory here.
            if (where == null) throw new ArgumentNullException(nameof(where));
            return await this.Orm.Select<T>().Where(where).ToOneAsync();
        }

        /// <summary>
        /// 判断是否存在匹配行。
        /// </summary>
        public async Task<bool> AnyAsync(Expression<Func<T, bool>> where)
        {
            if (where == null) throw new ArgumentNullException(nameof(where));
            return await this.Orm.Select<T>().Where(where).AnyAsync();
        }

        /// <summary>
        /// 按条件统计行数（<paramref name="where"/> 为 null 时统计全部）。
        /// </summary>
        public async Task<long> CountAsync(Expression<Func<T, bool>> where = null)
        {
            // Same optional-filter pattern as GetListAsync, so a null filter counts the whole
            // table.
            var select = this.Orm.Select<T>();
            if (where != null) select = select.Where(where);
            return await select.CountAsync();
        }

        /// <summary>
        /// 插入单行。
        /// </summary>
        public async Task<int> InsertAsync(T entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            var insert = this.Orm.Insert<T>(entity);
            // Beyond using ActiveUow.Orm, the command is tied to the unit of work's transaction;
            // GetOrBeginTransaction opens it on the first write if only reads have happened so
            // far.
            if (this.ActiveUow != null) insert = insert.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await insert.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 批量插入；返回影响行数（空列表返回 0）。
        /// </summary>
        public async Task<int> InsertRangeAsync(List<T> entities)
        {
            if (entities == null) throw new ArgumentNullException(nameof(entities));
            // An empty list returns 0 without touching the database.
            if (entities.Count == 0) return 0;
            var insert = this.Orm.Insert<T>(entities);
            if (this.ActiveUow != null) insert = insert.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await insert.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 按主键更新整个实体。
        /// </summary>
        public async Task<int> UpdateAsync(T entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            // SetSource matches the row by the entity's primary key and writes its columns.
            var update = this.Orm.Update<T>().SetSource(entity);
            if (this.ActiveUow != null) update = update.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await update.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 按条件批量更新，<paramref name="set"/> 指定更新字段。
        /// </summary>
        public async Task<int> UpdateAsync(Expression<Func<T, bool>> where, Expression<Func<T, T>> set)
        {
            if (where == null) throw new ArgumentNullException(nameof(where));
            if (set == null) throw new ArgumentNullException(nameof(set));
            // Only members assigned in set are written, to every row matching where; with three
            // matches the result is 3.
            var update = this.Orm.Update<T>().Set(set).Where(where);
            if (this.ActiveUow != null) update = update.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await update.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 按主键删除单行。
        /// </summary>
        public async Task<int> DeleteAsync(object id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            var delete = this.Orm.Delete<T>().WhereDynamic(id);
            if (this.ActiveUow != null) delete = delete.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await delete.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 按条件批量删除。
        /// </summary>
        public async Task<int> DeleteAsync(Expression<Func<T, bool>> where)
        {
            if (where == null) throw new ArgumentNullException(nameof(where));
            // Every matching row is removed, inside the active transaction when one exists.
            var delete = this.Orm.Delete<T>().Where(where);
            if (this.ActiveUow != null) delete = delete.WithTransaction(this.ActiveUow.GetOrBeginTransaction());
            return await delete.ExecuteAffrowsAsync();
        }

        /// <summary>
        /// 执行非查询 SQL（原生 ADO）；<paramref name="parms"/> 为匿名对象参数。
        /// 有活动 UOW 时通过 UOW 的 <c>Orm</c> 执行。
        /// </summary>
        public async Task<int> ExecuteSqlAsync(string sql, object parms = null)
        {
            // The statement runs through Orm.Ado with no WithTransaction, so joining the
            // transaction rests on ActiveUow.Orm alone.
            if (string.IsNullOrWhiteSpace(sql)) throw new ArgumentNullException(nameof(sql));
            return await this.Orm.Ado.ExecuteNonQueryAsync(sql, parms);
        }
    }
}
