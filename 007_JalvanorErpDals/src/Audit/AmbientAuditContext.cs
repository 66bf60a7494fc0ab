/*
 * Keeps an audit context in an AsyncLocal, so each async flow sees the value pushed on its own
 * path. Push swaps in a new value and returns a scope whose disposal puts back the value that was
 * current at push time.
 */
using Jalvanor.Erp.Models.Common;
using System;
using System.Threading;

namespace Jalvanor.Erp.Dals.Audit
{
    /// <summary>
    /// 环境审计上下文：后台作业 / 异步任务用 <c>using (AmbientAuditContext.Push(...))</c> 指定操作人与租户，
    /// 随异步流向下传递；释放时恢复进入前的上下文。
    /// </summary>
    public static class AmbientAuditContext
    {
        private static readonly AsyncLocal<AuditContext> Holder = new AsyncLocal<AuditContext>();

        /// <summary>
        /// 当前推入的上下文；未推入时为 null。
        /// </summary>
        public static AuditContext Current => Holder.Value;

        public static IDisposable Push(AuditContext context)
        {
            var previous = Holder.Value;
            Holder.Value = context;
            return new Scope(previous);
        }

        private sealed class Scope : IDisposable
        {
            private readonly AuditContext Previous;
            private bool Disposed;

            public Scope(AuditContext previous) => Previous = previous;

            public void Dispose()
            {
                // A second Dispose returns here, so the restore runs only once and cannot
                // overwrite a context pushed after it.
                if (Disposed) return;
                Disposed = true;
                Holder.Value = Previous;
            }
        }
    }
}
