namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 可由 <see cref="JalvanorUnitOfWork"/> 绑定/解绑 FreeSql 事务的仓储。
    /// </summary>
    public interface IUnitOfWorkBindable
    {
        /// <summary>
        /// 绑定事务载体；传 null 表示解绑。
        /// </summary>
        void SetUnitOfWork(FreeSql.IUnitOfWork uow);
    }
}
