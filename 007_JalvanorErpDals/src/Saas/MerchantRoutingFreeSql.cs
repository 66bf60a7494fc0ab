/*
 * Implements IFreeSql as a pass-through. Every property and method reads OrmDb.Instance.Fsql at
 * the moment of the call and forwards the call unchanged. Code holding this object therefore
 * reaches whatever instance that property returns at that moment, not one captured when the proxy
 * was built.
 */
using FreeSql;
using FreeSql.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals.Saas
{
    /// <summary>
    /// 路由代理（routing proxy）。
    /// 所有数据操作委托到 OrmDb.Instance.Fsql。
    /// </summary>
    public sealed class MerchantRoutingFreeSql : IFreeSql
    {
        /// <summary>
        /// Evaluated again on each access and never cached. The proxy keeps no state of its own.
        /// </summary>
        private static IFreeSql Target => OrmDb.Instance.Fsql;

        public IAdo Ado => Target.Ado;
        public IAop Aop => Target.Aop;
        public ICodeFirst CodeFirst => Target.CodeFirst;
        public IDbFirst DbFirst => Target.DbFirst;
        public GlobalFilter GlobalFilter => Target.GlobalFilter;

        /// <summary>
        /// These overloads differ only in the shape of the source. Each returns the target's
        /// builder, so later chained calls run against that instance.
        /// </summary>
        public IInsert<T1> Insert<T1>() where T1 : class => Target.Insert<T1>();
        public IInsert<T1> Insert<T1>(T1 source) where T1 : class => Target.Insert<T1>(source);
        public IInsert<T1> Insert<T1>(T1[] source) where T1 : class => Target.Insert<T1>(source);
        public IInsert<T1> Insert<T1>(List<T1> source) where T1 : class => Target.Insert<T1>(source);
        public IInsert<T1> Insert<T1>(IEnumerable<T1> source) where T1 : class => Target.Insert<T1>(source);
        public IInsertOrUpdate<T1> InsertOrUpdate<T1>() where T1 : class => Target.InsertOrUpdate<T1>();
        public IUpdate<T1> Update<T1>() where T1 : class => Target.Update<T1>();
        public IUpdate<T1> Update<T1>(object dywhere) where T1 : class => Target.Update<T1>(dywhere);
        public ISelect<T1> Select<T1>() where T1 : class => Target.Select<T1>();
        public ISelect<T1> Select<T1>(object dywhere) where T1 : class => Target.Select<T1>(dywhere);
        public IDelete<T1> Delete<T1>() where T1 : class => Target.Delete<T1>();
        public IDelete<T1> Delete<T1>(object dywhere) where T1 : class => Target.Delete<T1>(dywhere);
        public void Transaction(Action handler) => Target.Transaction(handler);
        public void Transaction(IsolationLevel isolationLevel, Action handler) => Target.Transaction(isolationLevel, handler);

        /// <summary>
        /// Empty: disposing the proxy, for example at the end of a using block, leaves the shared
        /// target open for every other caller.
        /// </summary>
        public void Dispose()
        {
            // 此代理不持有资源，不释放路由目标。
        }
    }
}
