/*
 * Downloads trace child codes on a schedule. It runs only when both the download switch and the
 * auto switch on the processor are on. It is then throttled by a configured interval tracked in a
 * static timestamp. Each permitted run pushes a System audit context, calls the processor's
 * DownloadAllAsync with null, and logs the summary only when something was downloaded, produced or
 * failed.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

/// <summary>
/// 追溯码子码自动下载任务：扫描待补货入库单的按需明细并补齐子码。
///
/// 实际间隔由配置 TraceDownloadIntervalSeconds 控制（默认 60s，最小 60s）。
/// </summary>
[DisallowConcurrentExecution]
public class TraceDownloadJob : IJob
{
	/// <summary>上次实际处理时间（UTC）—— 用于按配置间隔节流（静态持久：每次触发 new 一个 Job 实例）。</summary>
	private static DateTime LastRunUtc = DateTime.MinValue;

	private readonly TraceDownloadProcessor Processor;
	private readonly ISystemContext SystemContext;
	private readonly ILogger<TraceDownloadJob> Logger;

	public TraceDownloadJob(TraceDownloadProcessor processor, ISystemContext systemContext,
		ILogger<TraceDownloadJob> logger)
	{
		Processor = processor;
		SystemContext = systemContext;
		Logger = logger;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		try
		{
			if (!Processor.IsDownloadEnabled())
				return;

			if (!Processor.IsAutoEnabled())
				return;

			// 下载节拍：按配置间隔控制（最小 60 秒）
			var interval = SystemContext.Settings?.TraceDownloadIntervalSeconds ?? 60;
			if (interval < 60) interval = 60;
			// The extra second tolerates a trigger that fires slightly early. Example with
			// interval 60: a last run 59.5 s ago gives 60.5, which is not below 60, so the run
			// goes ahead.
			if ((DateTime.UtcNow - LastRunUtc).TotalSeconds + 1 < interval)
				return;
			// The timestamp is set before the download starts, so a run that throws still waits a
			// full interval before the next try.
			LastRunUtc = DateTime.UtcNow;

			var auditContext = new AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
			using var _ = AmbientAuditContext.Push(auditContext);

			var result = await Processor.DownloadAllAsync(null);
			if (result.Downloaded > 0 || result.ChildCodes > 0 || result.Failed > 0)
				Logger?.LogInformation("追溯码子码下载定时任务: {Summary}", result.Summary);
		}
		catch (Exception ex)
		{
			Logger?.LogError(ex, "追溯码子码下载定时任务执行异常");
		}
	}
}
