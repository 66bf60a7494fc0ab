using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 统一工作单元，实现见 <see cref="JalvanorUnitOfWork"/>：嵌套计数的事务与按类型缓存的仓储。
    /// </summary>
    public interface IJalvanorUnitOfWork
    {
        /// <summary>
        /// 当前事务下生效的 ORM（无事务时为注入的 fsql）。
        /// </summary>
        IFreeSql Orm { get; }

        /// <summary>
        /// 当前活跃的 FreeSql 事务载体；无事务时为 null。
        /// </summary>
        FreeSql.IUnitOfWork FreeSqlUnitOfWork { get; }

        IRepositoryBase<T> GetRepository<T>() where T : class, new();

        Task BeginTransactionAsync();

        Task CommitAsync();

        Task RollbackAsync();
    }
}
