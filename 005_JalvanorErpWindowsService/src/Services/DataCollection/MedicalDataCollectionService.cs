/*
 * Gates medical inventory data reporting behind a fixed series of checks, then hands the work to a
 * region-specific IMedicalDataReportService resolved from a fresh DI scope. Both public methods
 * run the checks in the same order: developer mode or training account set, then tenant id, then
 * the YbReportEnabled switch in system settings. The first failing check returns a result without
 * touching any handler. AutoUploadAsync always picks the handler whose AreaCode is "HLJ", while
 * ReportSingleAsync loads a queue row and matches the handler by that row's AreaCode.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;

namespace Jalvanor.Erp.Windows.Service.Services.DataCollection;

/// <summary>
/// 医保进销存数据采集上报服务。
/// 本服务只负责：
///   1. 前置检查（开发者模式 / 培训测试账套 / 租户上下文 / 上报总开关）
///   2. 委派给对应地区的上报处理器执行上报
/// </summary>
public class MedicalDataCollectionService : IMedicalDataCollectionService
{
    private readonly IDeveloperModeService DeveloperMode;
    /// <summary>
    /// Holding a scope factory instead of the handlers lets each call resolve handlers and the
    /// queue DAL in its own scope, which is disposed when the call ends.
    /// </summary>
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly ISystemContext SystemContext;
    private readonly ILogger<MedicalDataCollectionService> Logger;

    /// <summary>
    /// 构造
    /// </summary>
    /// <param name="developerMode">开发者模式判定服务</param>
    /// <param name="scopeFactory">DI scope 工厂（保证调用方不持有跨 scope 的服务瞬态实例）</param>
    /// <param name="systemContext">系统上下文（租户与系统设置）</param>
    /// <param name="logger">日志</param>
    public MedicalDataCollectionService(
        IDeveloperModeService developerMode,
        IServiceScopeFactory scopeFactory,
        ISystemContext systemContext,
        ILogger<MedicalDataCollectionService> logger)
    {
        DeveloperMode = developerMode;
        ScopeFactory = scopeFactory;
        SystemContext = systemContext;
        Logger = logger;
    }

    /// <summary>
    /// 自动上报：开发者模式 / 培训测试账套 / 总开关未开时直接 Skipped；
    /// 否则交给已注册的地区上报处理器执行。
    /// </summary>
    /// <param name="manualTrigger">true=手动触发的立即上报；false=定时器自动上报（默认）</param>
    public async Task<DataCollectionUploadResult> AutoUploadAsync(bool manualTrigger = false)
    {
        // Every early exit returns this object with zero counts; only the handler path returns a
        // result built elsewhere.
        var result = new DataCollectionUploadResult();

        // 开发者模式 / 培训测试账套：必须在此终止，避免把测试数据上报出去
        if (DeveloperMode.IsEnabled || AccountSetContext.IsTrainingSet)
        {
            // When both conditions hold, the message names developer mode because it is tested
            // first.
            var reason = DeveloperMode.IsEnabled ? "开发者模式已开启" : "当前为培训测试账套";
            result.Skipped = true;
            result.Message = $"{reason}，已终止医保进销存数据上传。";
            Logger?.LogInformation("医保进销存上传已跳过：{Reason}。", reason);
            return result;
        }

        // 无租户上下文时跳过
        if (string.IsNullOrWhiteSpace(SystemContext.TenantId))
        {
            // Unlike the other early exits, Skipped stays false here, so callers see only the
            // message and zero counts.
            result.Message = "无租户上下文，已跳过。";
            return result;
        }

        // 总开关
        var sys = SystemContext.Settings;
        // Comparing against true treats a null Settings object and a false switch the same way, so
        // both skip.
        if (sys?.YbReportEnabled != true)
        {
            result.Skipped = true;
            result.Message = "医保进销存上报总开关未开启。";
            return result;
        }

        try
        {
            // Because of the using declaration, the scope stays alive across the awaited handler
            // call and is disposed after it completes or throws.
            using var scope = ScopeFactory.CreateScope();
            // All registered report services are enumerated and the first with a matching AreaCode
            // wins; later registrations with the same code are ignored.
            var handler = scope.ServiceProvider.GetServices<IMedicalDataReportService>()
                .FirstOrDefault(s => s.AreaCode == "HLJ");
            if (handler == null)
            {
                result.Message = "未注册对应地区的上报处理器。";
                return result;
            }
            // The handler's result is returned unchanged, so its counts and message are what the
            // caller sees.
            return await handler.AutoUpload(manualTrigger);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and turned into a message-only result rather than rethrown, so
            // schedulers calling this never see a fault.
            Logger?.LogError(ex, "医保进销存上报执行异常");
            result.Message = "医保进销存上报执行异常：" + ex.Message;
            return result;
        }
    }

    /// <summary>
    /// 按队列行的 AreaCode 匹配地区处理器执行单行立即上报
    /// </summary>
    public async Task<DataCollectionUploadResult> ReportSingleAsync(Guid rowId)
    {
        var result = new DataCollectionUploadResult();

        // 开发者模式 / 培训测试账套：避免测试数据被立即上报
        if (DeveloperMode.IsEnabled || AccountSetContext.IsTrainingSet)
        {
            var reason = DeveloperMode.IsEnabled ? "开发者模式已开启" : "当前为培训测试账套";
            result.Skipped = true;
            result.Message = $"{reason}，已终止医保进销存数据上传。";
            Logger?.LogInformation("医保进销存单行上报已跳过：{Reason}。", reason);
            return result;
        }

        // 无租户上下文时跳过
        if (string.IsNullOrWhiteSpace(SystemContext.TenantId))
        {
            result.Message = "无租户上下文，已跳过。";
            return result;
        }

        // 总开关
        var sys = SystemContext.Settings;
        if (sys?.YbReportEnabled != true)
        {
            result.Skipped = true;
            result.Message = "医保进销存上报总开关未开启。";
            return result;
        }

        try
        {
            using var scope = ScopeFactory.CreateScope();
            // GetRequiredService throws if the DAL is not registered; that exception lands in the
            // catch below like any other.
            var row = await scope.ServiceProvider.GetRequiredService<Jalvanor.Erp.Dals.YbUploadQueueDal>().GetByIdAsync(rowId);
            if (row == null)
            {
                result.Message = "上报记录不存在或已删除。";
                return result;
            }

            var handler = scope.ServiceProvider.GetServices<IMedicalDataReportService>()
                .FirstOrDefault(s => s.AreaCode == row.AreaCode);
            if (handler == null)
            {
                result.Message = $"未注册对应地区（{row.AreaCode}）的上报处理器。";
                return result;
            }
            // The whole row object is passed on, so the handler does not reload it by id.
            return await handler.ReportSingleAsync(row);
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "医保进销存单行上报执行异常");
            result.Message = "医保进销存单行上报执行异常：" + ex.Message;
            return result;
        }
    }

}
