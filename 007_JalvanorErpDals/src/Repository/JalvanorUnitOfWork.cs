using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using FreeSql;

namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 事务与仓储的统一协调器（Unit of Work）。
    /// <para>
    /// 承载 FreeSql 事务：连接 <c>fsql</c> 是数据库级别的一个单例对象，
    /// 因此本 UOW 只能一次绑定一个 <see cref="FreeSql.IUnitOfWork"/>。事务的开启、提交与回滚只能从 UOW 出发，
    /// 并同步绑定到本 UOW 已创建的仓储（<see cref="IUnitOfWorkBindable"/>）。
    /// </para>
    /// <para><b>并发契约（FreeSql UOW）：</b></para>
    /// <para>
    /// UoW 并不是可以并联的事务域，每个仓储的并发调用均会抢占已经打开的 FreeSql 事务连接。只允许当前活跃的 UoW 串行化执行
    /// （FreeSql 官方文档 <b>Q5：是否支持 Task 并发执行？</b> 要求每个 Task 独立 UoW、且 Task 内禁止使用外部 UoW）。
    /// 需要并发时，请为每个并发任务获取独立的 UoW。
    /// </para>
    /// </summary>
    public class JalvanorUnitOfWork : IJalvanorUnitOfWork, IDisposable
    {
        private readonly IFreeSql Fsql;

        /// <summary>
        /// 当前活跃的 FreeSql 事务载体；无事务时为 null。是唯一的事务存在性判据。
        /// </summary>
        private FreeSql.IUnitOfWork Uow;

        /// <summary>
        /// 可重复启用的事务次数，仅作为计数器
        /// </summary>
        private int TxRefCount;

        /// <summary>
        /// 各层中有人标记回滚后为 true，最外层提交时会因为该标记强制回滚并抛出 <see cref="InvalidOperationException"/>
        /// </summary>
        private bool RollbackOnly;

        /// <summary>
        /// 工作单元已释放标记
        /// </summary>
        private bool Disposed;

        /// <summary>
        /// 当前事务下唯一生效的 ORM（有活动 <see cref="Uow"/> 时取其 <c>Orm</c>，否则使用构造时注入的 fsql）。
        /// </summary>
        public IFreeSql Orm => Uow?.Orm ?? Fsql;

        /// <summary>
        /// 当前活跃的 FreeSql 事务载体；无事务时为 null。供仓储 <c>IUnitOfWorkBindable.SetUnitOfWork</c> 绑定使用。
        /// </summary>
        public FreeSql.IUnitOfWork FreeSqlUnitOfWork => Uow;

        // 串行锁保证同一 UoW 内的事务操作依次执行。
        private readonly SemaphoreSlim TxLock = new SemaphoreSlim(1, 1);
        // 仓储实例按实体类型缓存。
        private readonly ConcurrentDictionary<Type, object> Repositories = new ConcurrentDictionary<Type, object>();

        public JalvanorUnitOfWork(IFreeSql fsql)
        {
            this.Fsql = fsql ?? throw new ArgumentNullException(nameof(fsql));
        }

        /// <summary>
        /// 获取类型化仓储，仓储共享本 UOW 的事务与 Orm；实例按类型缓存。
        /// </summary>
        /// <typeparam name="T">实体类型（需含无参构造）</typeparam>
        /// <returns></returns>
        public IRepositoryBase<T> GetRepository<T>() where T : class, new()
        {
            return (IRepositoryBase<T>)this.Repositories.GetOrAdd(typeof(T), _ =>
            {
                // Repositories are built without a unit-of-work reference; their transaction only
                // comes from SetUnitOfWork, so this UoW must push every Uow change to each cached
                // repository.
                var repo = new RepositoryBase<T>(this.Fsql, null);
                // A repository created mid-transaction would otherwise run outside the open
                // transaction until the next begin.
                if (this.Uow != null)
                    ((IUnitOfWorkBindable)repo).SetUnitOfWork(this.Uow);
                return repo;
            });
        }

        #region 事务工具函数

        /// <summary>
        /// 开始事务（同居所内可重复嵌套，内层提交只减计数）。
        /// </summary>
        public async Task BeginTransactionAsync()
        {
            ThrowIfDisposed();
            await this.TxLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Nested begin reuses the open transaction: two begins followed by one commit
                // leave the count at 1 and nothing written yet.
                if (this.Uow != null) //是否可以再嵌套一次事务
                {
                    this.TxRefCount++;
                    return;
                }

                this.Uow = this.Fsql.CreateUnitOfWork();
                this.TxRefCount = 1;
                // Clears any flag left over so a new outermost transaction never inherits a
                // rollback mark.
                this.RollbackOnly = false;
                // Binding happens under the lock so no repository sees a half-set transaction.
                foreach (var kv in this.Repositories)
                    if (kv.Value is IUnitOfWorkBindable bindable)
                        bindable.SetUnitOfWork(this.Uow);
            }
            finally
            {
                this.TxLock.Release();
            }
        }

        /// <summary>
        /// 提交：仅最后一层（计数=1）落库并清理 UOW；内层仅 --。
        /// 任意一层出现过 RollbackAsync 后 RollbackOnly 为 true，最后一层提交会强制回滚并抛异常，防止"内层标记回滚但外层仍提交"的隐蔽 bug。
        /// </summary>
        public async Task CommitAsync()
        {
            ThrowIfDisposed();
            await this.TxLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Commit without an open transaction is a no-op rather than an error.
                if (this.Uow == null) return;
                // Only the outermost level (count 1) reaches the database; inner commits just step
                // the count down.
                if (this.TxRefCount > 1)
                {
                    this.TxRefCount--;
                    return;
                }

                // An inner rollback poisons the whole transaction: the outer commit rolls back and
                // throws instead of persisting partial work.
                if (this.RollbackOnly)
                {
                    try { this.Uow.Rollback(); }
                    finally { this.DisposeActiveUowLocked(); }
                    // Thrown after cleanup so the caller sees the failure while the state is
                    // already reset.
                    throw new InvalidOperationException("事务已被内层回滚标记为 RollbackOnly，最外层不能再提交；已强制回滚。");
                }

                try { this.Uow.Commit(); }
                finally { this.DisposeActiveUowLocked(); }
            }
            finally
            {
                this.TxLock.Release();
            }
        }

        /// <summary>
        /// 回滚：最外层（计数=1）直接回滚并清理；内层只减计数并标记 RollbackOnly。
        /// 任意一层出现过 RollbackAsync 后 RollbackOnly 为 true，最后一层提交会强制回滚并抛异常，防止"内层标记回滚但外层仍提交"的隐蔽 bug。
        /// </summary>
        public async Task RollbackAsync()
        {
            ThrowIfDisposed();
            await this.TxLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (this.Uow == null) return;
                if (this.TxRefCount > 1)
                {
                    // Inner rollback cannot undo work alone; it lowers the count and marks the
                    // transaction so the outermost commit fails.
                    this.TxRefCount--;
                    this.RollbackOnly = true;
                    return;
                }

                try { this.Uow.Rollback(); }
                finally { this.DisposeActiveUowLocked(); }
                
            }
            finally
            {
                this.TxLock.Release();
            }
        }

        /// <summary>
        /// 释放当前事务载体并清理绑定。
        /// </summary>
        private void DisposeActiveUowLocked()
        {
            // Resets count and flag and unbinds every repository so later calls fall back to the
            // plain fsql.
            this.Uow?.Dispose();
            this.Uow = null;
            this.TxRefCount = 0;
            this.RollbackOnly = false;
            foreach (var kv in this.Repositories)
                if (kv.Value is IUnitOfWorkBindable bindable)
                    bindable.SetUnitOfWork(null);
        }

        /// <summary>
        /// 若工作单元已处置则抛出 <see cref="ObjectDisposedException"/>，禁止继续使用
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.Disposed)
                throw new ObjectDisposedException(nameof(JalvanorUnitOfWork));
        }

        #endregion

        #region 释放资源
        public void Dispose()
        {
            // Repeat Dispose calls return early.
            if (this.Disposed) return;
            // 等待 5s 防止任何未完成的事务链路仍在使用本 UoW（SemaphoreSlim.Dispose 与并发 Wait/Release 之间无任何同步，直接 Dispose 会抛干扰异常掩盖业务侧的真实异常）。
            // 用有界 Wait 阻塞等待 5s，让正在执行的事务链路有机会及时退出；锁拿不到也继续释放，避免死锁。
            var lockTaken = this.TxLock.Wait(TimeSpan.FromSeconds(5));
            try
            {
                // Rechecked after the wait in case another Dispose finished while this one was
                // blocked.
                if (this.Disposed) return;
                this.DisposeActiveUowLocked();
                this.Repositories.Clear();
                this.Disposed = true;
            }
            finally
            {
                // Release only when the wait succeeded, otherwise the semaphore count would exceed
                // its maximum of 1.
                if (lockTaken) this.TxLock.Release();
                this.TxLock.Dispose();
            }
        }
        #endregion
    }
}
