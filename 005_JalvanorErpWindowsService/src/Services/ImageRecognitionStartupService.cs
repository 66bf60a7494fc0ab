/*
 * Fills the shared ImageRecognitionService index in the background shortly after the host starts,
 * so startup does not wait for the database query. StartAsync schedules the work and returns at
 * once; after a 5-second delay TryLoadIndex reads features through a new scope, using one tenant
 * when the system context supplies a tenant id and all tenants otherwise. Failures are only
 * logged; LoadIndex is then not called, so IsIndexLoaded stays false and EnsureIndexLoaded can
 * load the index later.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 图像识别服务启动初始化
/// 应用启动时自动将特征索引加载到内存
/// </summary>
public class ImageRecognitionStartupService : IHostedService
{
    private readonly IServiceProvider ServiceProvider;
    private readonly ImageRecognitionService RecognitionService;
    private readonly ILogger<ImageRecognitionStartupService> Logger;

    public ImageRecognitionStartupService(
        IServiceProvider serviceProvider,
        ImageRecognitionService recognitionService,
        ILogger<ImageRecognitionStartupService> logger)
    {
        ServiceProvider = serviceProvider;
        RecognitionService = recognitionService;
        Logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The task is not awaited, so a cancellation during the delay ends it without loading or
        // logging anything.
        _ = Task.Run(async () =>
        {
            await Task.Delay(5000, cancellationToken);
            await TryLoadIndex(cancellationToken);
        }, cancellationToken);

        return Task.CompletedTask;
    }

    private async Task TryLoadIndex(CancellationToken cancellationToken)
    {
        try
        {
            using var scope = ServiceProvider.CreateScope();
            var dal = scope.ServiceProvider.GetRequiredService<GoodsImageFeatureDal>();

            string? tenantId;
            try
            {
                // A failure resolving the context, or an empty tenant id, falls back to null,
                // which selects the all-tenants query.
                tenantId = scope.ServiceProvider.GetRequiredService<ISystemContext>().TenantId;
                if (string.IsNullOrEmpty(tenantId))
                    tenantId = null;
            }
            catch
            {
                tenantId = null;
            }

            var features = await Task.Run(() =>
                tenantId != null ? dal.GetAllFeatures(tenantId) : dal.GetAllFeaturesAllTenants(), cancellationToken);
            RecognitionService.LoadIndex(features);

            var (goodCount, imageCount) = RecognitionService.GetIndexStats();
            Logger.LogInformation("图像识别索引加载完成: {GoodCount} 个商品, {ImageCount} 张图片 (TenantId={TenantId})", goodCount, imageCount, tenantId ?? "ALL");
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "图像识别索引延迟加载失败，将在页面首次访问时重试");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
