/*
 * Runs the automatic backup on a Quartz schedule. Each firing pushes a system audit context for
 * the service's tenant and resolves AutoBackupService from a new DI scope. It then asks that
 * service to run any backup that is due, and logs only when one actually ran.
 * DisallowConcurrentExecution stops a slow run from overlapping the next firing of this job.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

[DisallowConcurrentExecution]
public class AutoBackupJob : IJob
{
    public const string JobName = "AutoBackupJob";
    public const string TriggerName = "auto-backup-trigger";

    private readonly IServiceProvider Sp;
    private readonly ISystemContext SystemContext;
    private readonly ILogger<AutoBackupJob> Logger;

    public AutoBackupJob(IServiceProvider sp, ISystemContext systemContext, ILogger<AutoBackupJob> logger)
    {
        Sp = sp;
        SystemContext = systemContext;
        Logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        var auditContext = new Jalvanor.Erp.Models.Common.AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
        // Disposed when Execute returns, including after a caught failure.
        using var _ = AmbientAuditContext.Push(auditContext);
        try
        {
            using var scope = Sp.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<AutoBackupService>();
            var result = await service.RunDueBackupAsync(context.CancellationToken).ConfigureAwait(false);
            if (result.Executed)
            {
                Logger.LogInformation("[AutoBackupJob] {Message}", result.Message);
            }
        }
        catch (Exception ex)
        {
            // Not rethrown, so the scheduler sees a normal completion.
            Logger.LogWarning(ex, "[AutoBackupJob] 执行失败");
        }
    }
}
