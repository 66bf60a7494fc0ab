/*
 * Runs the medical-insurance inventory data upload on a schedule. It stops at once when settings
 * are missing, when the platform switch is off or when the store's auto-upload switch is off. It
 * then applies the same interval throttle as the trace jobs, kept in this class's own static
 * timestamp. A permitted run pushes a System audit context, calls AutoUploadAsync(false), and logs
 * the result message only when something was uploaded or failed. Any exception is logged and not
 * rethrown.
 */
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.DataCollection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

/// <summary>
/// 医保进销存数据上报自动任务。
///
/// 实际间隔由配置 YbReportIntervalSeconds 控制（最小 60 秒）。
/// </summary>
[DisallowConcurrentExecution]
public class YiBaoJob : IJob
{
	/// <summary>上次实际处理时间（UTC）—— 用于按配置间隔限流。静态持久：每次触发 new 一个实例。</summary>
	private static DateTime LastRunUtc = DateTime.MinValue;

	private readonly IMedicalDataCollectionService DataCollection;
	private readonly ISystemContext SystemContext;
	private readonly ILogger<YiBaoJob> Logger;

	public YiBaoJob(
		IMedicalDataCollectionService dataCollection,
		ISystemContext systemContext,
		ILogger<YiBaoJob> logger)
	{
		DataCollection = dataCollection;
		SystemContext = systemContext;
		Logger = logger;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		try
		{
			var settings = SystemContext.Settings;
			if (settings == null) return;

			// ① 平台总闸
			if (!settings.YbReportEnabled) return;

			// ② 门店是否开启自动上传
			if (!settings.YbReportAutoEnabled) return;

			// ③ 上传节拍：按配置间隔控制（最小 60 秒）
			var interval = settings.YbReportIntervalSeconds;
			// Unlike the trace jobs there is no default value here: the configured seconds are
			// used directly, and anything under 60, including an unset 0, becomes 60.
			if (interval < 60) interval = 60;
			// Example with interval 120: a last run 119.2 s ago gives 120.2, which is not below
			// 120, so the upload runs.
			if ((DateTime.UtcNow - LastRunUtc).TotalSeconds + 1 < interval)
				return;
			// The stamp is written before the upload, so an exception still holds off the next
			// attempt for one interval.
			LastRunUtc = DateTime.UtcNow;

			// ④ 后台任务无 HTTP 上下文：推一份系统身份审计上下文
			var auditContext = new AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
			using var _ = AmbientAuditContext.Push(auditContext);

			var result = await DataCollection.AutoUploadAsync(false);
			// If the result is null, both lifted comparisons are false, so nothing is logged and
			// the null-forgiving access is never reached.
			if (result?.Uploaded > 0 || result?.Failed > 0)
				Logger?.LogInformation("医保进销存上报定时任务: {Message}", result!.Message);
		}
		catch (Exception ex)
		{
			Logger?.LogError(ex, "医保进销存上报定时任务执行异常");
		}
	}
}
