/*
 * Wraps an intercepted method in begin, commit and rollback on the unit of work resolved from the
 * call's service provider, rethrowing the original failure.
 */
using System;
using System.Threading.Tasks;
using AspectCore.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvanor.Erp.Dals.Repository
{
    /// <summary>
    /// 事务拦截特性：标注在服务方法上，AOP 自动走 BeginTransaction/Commit/Rollback。
    /// 事务体覆盖整个业务（含 Service 层编排）；支持嵌套计数。
    /// 工作单元从 <c>context.ServiceProvider</c> 解析，本特性无需构造函数依赖。
    /// 主异常优先：回滚成功时重新抛出原始异常；若 Rollback 也抛出则聚合两个异常到 <see cref="AggregateException"/>。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class TransactionAttribute : AbstractInterceptorAttribute
    {
        public override async Task Invoke(AspectContext context, AspectDelegate next)
        {
            var uow = context.ServiceProvider.GetRequiredService<IJalvanorUnitOfWork>();
            await uow.BeginTransactionAsync();
            try
            {
                await next(context);
                // If CommitAsync throws on a RollbackOnly mark, the catch runs RollbackAsync,
                // which returns at once because the transaction is already cleared.
                await uow.CommitAsync();
            }
            catch (Exception primary)
            {
                try { await uow.RollbackAsync(); }
                catch (Exception inner)
                {
                    // Holds the business exception first and the rollback exception second.
                    throw new AggregateException(
                        "事务执行抛异常，回滚过程再次失败。InnerExceptions[0] 为原始业务异常，InnerExceptions[1] 为回滚异常。",
                        primary, inner);
                }
                throw;
            }
        }
    }
}
