/*
 * Runs in the background to obtain a tenant API secret for installations that hold a license but
 * have no secret stored. ExecuteAsync waits 60 seconds, then calls TryBootstrapAsync every 10
 * minutes until it returns true or the host stops. TryBootstrapAsync returns true when there is
 * nothing to do (no record, no license, secret already present) or after it saves the fetched
 * secret in protected form. An empty answer returns false and an exception is logged, and both
 * lead to another round. Each round resolves its DAL and API client from a fresh DI scope.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Crypto;
using Jalvanor.Erp.Licensing.Device;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// 老客户补齐 TenantApiSecret 的后台 BackgroundService。
///
/// 场景: 已经激活过(写入 RegEntpInfo)的 Client, 本地没有 TenantApiSecret。
///
/// 行为:
/// 1) 启动后 60s 跑一次
/// 2) 本地没有 TenantApiSecret → 带本地 License 文件 + 当前设备指纹向 Admin 拉取
/// 3) 加密后落 RegEntpInfo
/// 4) 成功(或无需补拿)后本后台服务退出
///
/// 失败处理:
/// - 无网络 / Admin 拒绝等 → 10 分钟重试一次循环; App 退出前都会继续尝试
/// </summary>
public class TenantApiSecretBootstrapService : BackgroundService
{
    /// <summary>
    /// Example: a host started at time 0 makes its first attempt at about 60s, and after a failed
    /// attempt waits 10 minutes from when that attempt ended.
    /// </summary>
    private static readonly TimeSpan InitialDelay = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(10);

    private readonly IServiceProvider _sp;
    private readonly ILogger<TenantApiSecretBootstrapService> _logger;

    public TenantApiSecretBootstrapService(
        IServiceProvider sp,
        ILogger<TenantApiSecretBootstrapService> logger)
    {
        _sp = sp;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Cancellation during the initial wait ends the service quietly, without any attempt.
            await Task.Delay(InitialDelay, stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Exceptions from an attempt are caught below, so one failure does not end the
                // loop.
                if (await TryBootstrapAsync(stoppingToken))
                {
                    // 本地拿到 TenantApiSecret, 或明确不需要补拿(未注册/未激活/已有): 退出后台 loop
                    break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "[TenantApiSecretBootstrap] 补齐失败, {Mins} 分钟后重试", RetryInterval.TotalMinutes);
            }

            try
            {
                // Cancellation during the retry wait breaks out at once instead of running another
                // attempt.
                await Task.Delay(RetryInterval, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// 返回 true 表示退出 loop (拿到 secret 或明确不需要);
    /// 返回 false 表示应该下一轮继续重试
    /// </summary>
    private async Task<bool> TryBootstrapAsync(CancellationToken ct)
    {
        // 每次重试新建 scope, 避免 BackgroundService 长驻 scope 内的 DbContext/连接泄漏。
        using var scope = _sp.CreateScope();
        // Both services belong to the scope created above and are released when the method
        // returns.
        var entpDal = scope.ServiceProvider.GetRequiredService<SysEntpInfoDal>();
        var licenseApi = scope.ServiceProvider.GetRequiredService<LicenseApiClient>();

        var entp = entpDal.GetRegEntpInfo();
        if (entp == null)
        {
            _logger.LogDebug("[TenantApiSecretBootstrap] 本地无 RegEntpInfo, 跳过");
            return true;
        }

        if (string.IsNullOrWhiteSpace(entp.LicenseFileContent))
        {
            _logger.LogDebug("[TenantApiSecretBootstrap] 未激活, 跳过");
            return true;
        }

        // An existing encrypted secret ends the loop without contacting the server.
        if (!string.IsNullOrWhiteSpace(entp.TenantApiSecretEncrypted))
        {
            _logger.LogDebug("[TenantApiSecretBootstrap] 本地已有 TenantApiSecret, 跳过");
            return true;
        }

        var fingerprint = SafeComputeFingerprint();
        _logger.LogInformation("[TenantApiSecretBootstrap] 本地缺 TenantApiSecret, 向 Admin 拉取...");

        // The stored license text is sent, together with the fingerprint, as proof for the fetch.
        var fetched = await licenseApi.FetchTenantApiSecretAsync(entp.LicenseFileContent, fingerprint);

        if (string.IsNullOrWhiteSpace(fetched.TenantApiSecret))
        {
            _logger.LogWarning("[TenantApiSecretBootstrap] Admin 返回空 TenantApiSecret");
            // Returning false here schedules another attempt after the ten-minute wait.
            return false;
        }

        // The null-forgiving operator relies on the blank check just above.
        var protectedStr = DataProtectionHelper.Protect(fetched.TenantApiSecret!);
        entpDal.SaveTenantApiSecret(protectedStr, fetched.Version, fingerprint);

        _logger.LogInformation(
            "[TenantApiSecretBootstrap] TenantApiSecret 补齐完成 (version={Version})",
            fetched.Version);

        return true;
    }

    /// <summary>
    /// If fingerprinting throws, a fixed placeholder string is sent so the fetch can still be
    /// attempted.
    /// </summary>
    private static string SafeComputeFingerprint()
    {
        try
        {
            return DeviceFingerprint.Compute();
        }
        catch
        {
            return "sha256:unknown";
        }
    }
}
