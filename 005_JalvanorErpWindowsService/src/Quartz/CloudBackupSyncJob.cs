/*
 * Calls CloudBackupService.SyncPendingAsync on a Quartz schedule, in the same shape as the
 * automatic backup job: a system audit context for the tenant, a new DI scope per run, and
 * failures logged as warnings instead of rethrown. DisallowConcurrentExecution keeps two syncs of
 * this job from running at once.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

[DisallowConcurrentExecution]
public class CloudBackupSyncJob : IJob
{
    public const string JobName = "CloudBackupSyncJob";
    public const string TriggerName = "cloud-backup-sync-trigger";

    private readonly IServiceProvider Sp;
    private readonly ISystemContext SystemContext;
    private readonly ILogger<CloudBackupSyncJob> Logger;

    public CloudBackupSyncJob(IServiceProvider sp, ISystemContext systemContext, ILogger<CloudBackupSyncJob> logger)
    {
        Sp = sp;
        SystemContext = systemContext;
        Logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        var auditContext = new Jalvanor.Erp.Models.Common.AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
        using var _ = AmbientAuditContext.Push(auditContext);
        try
        {
            // The scope, and anything scoped it created, is disposed at the end of each run.
            using var scope = Sp.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<CloudBackupService>();
            var result = await service.SyncPendingAsync(true, context.CancellationToken).ConfigureAwait(false);
            // Logged on every run that returns, whatever the result, unlike the automatic backup
            // job, which logs only runs that executed.
            Logger.LogInformation("[CloudBackupSyncJob] {Message}", result.Message);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[CloudBackupSyncJob] 执行失败");
        }
    }
}
