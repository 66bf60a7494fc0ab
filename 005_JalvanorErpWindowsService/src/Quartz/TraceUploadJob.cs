/*
 * Uploads trace data on a schedule. It proceeds only when the upload switch, the auto switch and
 * at least one business type are enabled on the processor. It is then throttled by a configured
 * interval kept in a static timestamp. That field is separate from the download job's, so the two
 * throttle independently. A permitted run pushes a System audit context, calls UploadAllBillAsync
 * with null, and logs when anything was uploaded, failed or confirmed.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

/// <summary>
/// 追溯码上报自动任务：在上报与自动开关及至少一类业务开启时，批量上报单据并确认待确认的提交。
///
/// 实际间隔由配置 TraceUploadIntervalSeconds 控制（默认 60s，最小 60s）。
/// </summary>
[DisallowConcurrentExecution]
public class TraceUploadJob : IJob
{
	/// <summary>上次实际处理时间（UTC）—— 用于按配置间隔节流（静态持久：每次触发 new 一个 Job 实例）。</summary>
	private static DateTime LastRunUtc = DateTime.MinValue;

	private readonly TraceUploadProcessor Processor;
	private readonly ISystemContext SystemContext;
	private readonly ILogger<TraceUploadJob> Logger;

	public TraceUploadJob(TraceUploadProcessor processor, ISystemContext systemContext,
		ILogger<TraceUploadJob> logger)
	{
		Processor = processor;
		SystemContext = systemContext;
		Logger = logger;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		try
		{
			if (!Processor.IsUploadEnabled())
				return;

			if (!Processor.IsAutoEnabled())
				return;

			if (!Processor.AnyTypeEnabled())
				return;

			// 上报节拍：按配置间隔控制（最小 60 秒）
			var interval = SystemContext.Settings?.TraceUploadIntervalSeconds ?? 60;
			if (interval < 60) interval = 60;
			// The +1 lets a trigger that arrives a fraction early still count. Example: interval
			// 60 and last run 59.3 s ago gives 60.3, which is not below 60, so it runs.
			if ((DateTime.UtcNow - LastRunUtc).TotalSeconds + 1 < interval)
				return;
			// Stamped before uploading, so a failed run is not retried until the interval has
			// passed again.
			LastRunUtc = DateTime.UtcNow;

			var auditContext = new AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
			using var _ = AmbientAuditContext.Push(auditContext);

			var result = await Processor.UploadAllBillAsync(null);
			// Confirmation counts are checked too, so a run that only confirmed earlier
			// submissions is still logged.
			if (result.Uploaded > 0 || result.Failed > 0 || result.ConfirmedSuccess > 0 || result.ConfirmedFailed > 0)
				Logger?.LogInformation("追溯码上报定时任务: {Summary}", result.Summary);
		}
		catch (Exception ex)
		{
			Logger?.LogError(ex, "追溯码上报定时任务执行异常");
		}
	}
}
