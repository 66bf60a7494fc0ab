/*
 * Binds a merchant database name to the current async flow and hands out one FreeSql instance per
 * such name. EnterScope checks that routing is enabled and that the name fits the expected
 * pattern, then stores it in an AsyncLocal and returns a restorer that puts back the previous name
 * when disposed. ResolveCurrentOrNull reads that name and builds or reuses the matching instance
 * from a process-wide dictionary. Scopes nest: disposing an inner scope brings back the outer
 * name.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Text.RegularExpressions;
using FreeSql;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// SaaS 多商户数据库路由（仅非 Windows + QWX_SAAS 生效）。
    /// 每个商户库名对应一个按需创建的 FreeSql 实例，当前异步上下文只记录库名。
    /// </summary>
    public static class MerchantDbRouter
    {
        /// <summary>是否启用商户路由。</summary>
        public static readonly bool Enabled = SaasModeDetector.IsMultiMerchant();

        /// <summary>当前异步上下文里绑定的商户库名；未命中作用域返回 null。</summary>
        public static string CurrentDbName
        {
            get
            {
                // When routing is disabled, this returns null even if a name was somehow stored.
                if (!Enabled) return null;
                return ScopeDbName.Value;
            }
        }

        // 每个商户库名维护一个进程级 FreeSql；AsyncLocal 只保存库名 → 多商户不会互相踩。
        private static readonly AsyncLocal<string> ScopeDbName = new AsyncLocal<string>();
        /// <summary>
        /// Keys are compared ordinally. Because the pattern only allows lowercase hex, names
        /// differing in case never map to the same entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<IFreeSql>> Instances =
            new ConcurrentDictionary<string, Lazy<IFreeSql>>(StringComparer.Ordinal);
        /// <summary>
        /// Accepts "qwx_db_" followed by exactly 32 lowercase hex digits. Uppercase hex, a shorter
        /// suffix or trailing text fails.
        /// </summary>
        private static readonly Regex DbNamePattern = new Regex(@"^qwx_db_[0-9a-f]{32}$", RegexOptions.Compiled);

        public static bool IsValidDbName(string dbName)
        {
            return !string.IsNullOrEmpty(dbName) && DbNamePattern.IsMatch(dbName);
        }

        /// <summary>
        /// 进入作用域：在当前异步上下文中绑定商户库名，释放返回的对象时恢复之前的库名。
        /// </summary>
        public static IDisposable EnterScope(string dbName)
        {
            if (!Enabled) throw new InvalidOperationException("MerchantDbRouter 仅在 SaaS 多商户模式（非 Windows + QWX_SAAS）下可用");
            if (!IsValidDbName(dbName)) throw new ArgumentException("非法商户库名: " + dbName);

            // The outer value is captured so that nested scopes unwind correctly when each
            // restorer is disposed in reverse order.
            string previous = ScopeDbName.Value;
            ScopeDbName.Value = dbName;
            return new ScopeRestorer(previous);
        }

        internal static IFreeSql ResolveCurrentOrNull()
        {
            string dbName = ScopeDbName.Value;
            if (string.IsNullOrEmpty(dbName)) return null;

            // If GetOrAdd races, it may create a second Lazy that is then discarded. Only the
            // stored Lazy is evaluated, and ExecutionAndPublication makes BuildMerchantFsql run
            // once per name.
            Lazy<IFreeSql> lazy = Instances.GetOrAdd(dbName, d => new Lazy<IFreeSql>(
                () => OrmDb.BuildMerchantFsql(d),
                LazyThreadSafetyMode.ExecutionAndPublication));
            return lazy.Value;
        }

        private sealed class ScopeRestorer : IDisposable
        {
            private readonly string Previous;
            private bool Disposed;

            public ScopeRestorer(string previous)
            {
                Previous = previous;
            }

            public void Dispose()
            {
                // Repeated Dispose calls are no-ops, so a second call cannot overwrite a value set
                // by a later scope.
                if (Disposed) return;
                Disposed = true;
                ScopeDbName.Value = Previous;
            }
        }
    }
}
