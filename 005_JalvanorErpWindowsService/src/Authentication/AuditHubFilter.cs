/*
 * Wraps every SignalR hub method call. For an authenticated caller it reads the userId, userName
 * and tenantId claims, using the system context's tenant when the tenant claim is missing or
 * empty, and pushes them as an AuditContext for the call. Unauthenticated calls run with nothing
 * pushed.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.AspNetCore.SignalR;

namespace Jalvanor.Erp.Windows.Service.Authentication
{
    /// <summary>
    /// SignalR Hub 级 IHubFilter：从 Hub Context 中解析当前用户身份，
    /// 推入 AmbientAuditContext 供审计上下文采集器消费。
    /// </summary>
    public class AuditHubFilter : IHubFilter
    {
        private readonly ISystemContext SystemContext;

        public AuditHubFilter(ISystemContext systemContext)
        {
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        }

        public async ValueTask<object?> InvokeMethodAsync(
            HubInvocationContext invocationContext,
            Func<HubInvocationContext, ValueTask<object?>> next)
        {
            var user = invocationContext.Context.User;
            if (user?.Identity?.IsAuthenticated == true)
            {
                var userId = user.FindFirst("userId")?.Value ?? string.Empty;
                var userName = user.FindFirst("userName")?.Value ?? string.Empty;
                var tenantId = user.FindFirst("tenantId")?.Value;
                if (string.IsNullOrEmpty(tenantId))
                {
                    tenantId = SystemContext.TenantId;
                }

                // The handle from Push is disposed only after the awaited hub method completes, so
                // the pushed context covers the whole call, including its asynchronous
                // continuations.
                using var _ = AmbientAuditContext.Push(
                    new AuditContext(userId, userName, tenantId ?? string.Empty));
                return await next(invocationContext);
            }

            return await next(invocationContext);
        }
    }
}
