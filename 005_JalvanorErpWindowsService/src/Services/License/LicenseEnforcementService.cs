namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Verifier;
using Jalvanor.Erp.Models.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// 把本地 License 的校验结果落到 <see cref="LicenseEnforcementState"/> (OrmDb 写业务表前据此拦截)。
///
/// 规则: 已有 License 但不可用 (到期 / 吊销 / 验签失败 / 设备不符 / 离线宽限超标 ...) → 只读, 原因取校验结果;
/// 尚无 License (GracePeriod: 未注册或授权尚未同步) 不拦截。
///
/// 后台: 启动即校验一次, 之后每 30 分钟与 License Server 同步一次授权; 同步成功记最近联网时间
/// (离线宽限据此计算), 然后重算。
/// </summary>
public class LicenseEnforcementService : BackgroundService
{
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(30);

    private readonly IServiceProvider _sp;
    private readonly ILogger<LicenseEnforcementService> _logger;

    public LicenseEnforcementService(IServiceProvider sp, ILogger<LicenseEnforcementService> logger)
    {
        _sp = sp;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await RefreshNowAsync();
                using var scope = _sp.CreateScope();
                if (await scope.ServiceProvider.GetRequiredService<LicenseSyncService>().TrySyncAsync())
                {
                    scope.ServiceProvider.GetRequiredService<SysEntpInfoDal>().UpdateLastSeenOnline(DateTime.UtcNow);
                    await RefreshNowAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[LicenseEnforcement] 授权检查失败, {Mins} 分钟后重试", Interval.TotalMinutes);
            }

            try
            {
                await Task.Delay(Interval, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>立即重新校验本地 License 并更新只读状态 (激活 / 同步成功后调用)。</summary>
    public async Task RefreshNowAsync()
    {
        using var scope = _sp.CreateScope();
        Apply(await scope.ServiceProvider.GetRequiredService<LicenseVerifierService>().ValidateAsync());
    }

    private static void Apply(LicenseValidationResult result)
    {
        var readOnly = !result.IsUsable && result.Status != LicenseValidationStatus.GracePeriod;
        LicenseEnforcementState.ReadOnlyReason = readOnly ? result.Reason : string.Empty;
        LicenseEnforcementState.IsReadOnly = readOnly;
    }
}
