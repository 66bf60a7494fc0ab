using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;

namespace Jalvanor.Erp.Dals.Tenant
{
    /// <summary>
    /// 当前租户解析实现。
    ///
    /// ── 解析优先级 ────────────────────────────────────────────────
    /// 1. <see cref="AmbientAuditContext"/>.TenantId —— 环境上下文优先。
    ///    后台作业 / 异步任务均在此注入，须在解析 CurrentUser/SystemContext 之前短路。
    /// 2. <see cref="ICurrentUser"/>.TenantId —— HTTP 请求用户。
    ///    无请求上下文时访问可能抛异常，故用 try-catch 吞掉后回落第 3 级。
    /// 3. <see cref="ISystemContext"/>.TenantId —— 系统上下文中的租户 ID。
    ///
    /// ── 空值约定 ─────────────────────────────────────────────────
    /// 全 3 级都拿不到 → 返 **null**。
    /// </summary>
    public class CurrentTenant : ICurrentTenant
    {
        private readonly ICurrentUser CurrentUser;
        private readonly ISystemContext SystemContext;

        /// <summary>
        /// 构造（通过 DI 注入）。
        /// </summary>
        public CurrentTenant(ICurrentUser currentUser, ISystemContext systemContext)
        {
            // The dependencies are stored here but are only read lazily in Resolve, so a failure
            // while accessing them surfaces there, where it is caught.
            CurrentUser = currentUser;
            SystemContext = systemContext;
        }

        /// <inheritdoc />
        public string Id => Resolve();

        /// <inheritdoc />
        public bool IsAvailable => IsRealTenant(Resolve());

        /// <inheritdoc />
        public IDisposable Change(string tenantId)
        {
            // A null or empty tenantId is rejected, so a switch can never quietly resolve to "no
            // tenant".
            if (string.IsNullOrEmpty(tenantId))
                throw new ArgumentException("tenantId 不能为空，跨租户切换必须显式指定目标租户。", nameof(tenantId));

            // 变更型 AmbientAuditContext：沿用现有操作员身份（userId/userName），只改 TenantId。
            AuditContext baseCtx = AmbientAuditContext.Current;
            // Disposing the returned handle restores the previous context. The user fields are
            // copied from the current context, and they stay null when there is none.
            return AmbientAuditContext.Push(new AuditContext(
                baseCtx?.UserId,
                baseCtx?.UserName,
                tenantId));
        }

        // ====================================================================
        // 租户解析主流程
        // ====================================================================
        private string Resolve()
        {
            // ① 后台作业 / 异步回调环境上下文
            string ambient = Audit.AmbientAuditContext.Current?.TenantId;
            // An ambient value wins only when it is real. A null or all-zero Guid falls through to
            // the next source.
            if (IsRealTenant(ambient)) return ambient;

            // ② HTTP 请求上下文里的 CurrentUser
            // 无请求上下文时访问可能抛异常，吞掉后回落到 ③。
            try
            {
                // Reading this may throw outside a request, and that exception is swallowed here.
                string fromUser = CurrentUser.TenantId;
                if (IsRealTenant(fromUser)) return fromUser;
            }
            catch { /* 回落 ③ */ }

            // ③ SystemContext
            try
            {
                // This is the last source. Exceptions are swallowed, and an unusable value leads
                // to a null result.
                string fromJwt = SystemContext.TenantId;
                if (IsRealTenant(fromJwt)) return fromJwt;
            }
            catch { /* 同上容错 */ }

            // 全部 3 级取不到 → 返 null。
            return null;
        }

        /// <summary>
        /// 判定租户 ID 是否真实可用（非空 + 非全零 Guid）。
        /// </summary>
        private static bool IsRealTenant(string tid)
        {
            // A value equal to the all-zero Guid string is treated the same as an empty one.
            return !string.IsNullOrEmpty(tid)
                && tid != Guid.Empty.ToString();
        }
    }
}
