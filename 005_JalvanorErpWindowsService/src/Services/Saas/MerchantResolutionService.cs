/*
 * Maps a request to a merchant database descriptor and keeps merchant database schemas in step
 * with the running build. Resolve takes the merchant id from the authenticated claim, or from the
 * cookie for anonymous requests, checks its format and calls GetReadyDescriptor.
 * GetReadyDescriptor serves a 30-second cache or reads the registry, caching only ready merchants.
 * EnsureUpgradedForCurrentBuild compares the descriptor's AppStamp with the build stamp and, under
 * a per-merchant lock, reruns provisioning, records the new stamp and evicts the cache entry; a
 * failure blocks retries for five minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Serilog;

namespace Jalvanor.Erp.Windows.Service.Services.Saas;

/// <summary>
/// 商户解析 + 结果缓存 + 懒 schema 升级.
///
/// 已登录请求信任 claims 里的 merchantId; 商户状态与 DB 绑定关系
/// 在短时缓存里(<see cref="GetReadyDescriptor"/> 未命中时走一次注册表查询并缓存)。
/// </summary>
public class MerchantResolutionService
{
    private readonly SaasMerchantRegistryDal Registry;
    private readonly ISystemContext SystemContext;

    public MerchantResolutionService(SaasMerchantRegistryDal registry, ISystemContext systemContext)
    {
        Registry = registry ?? throw new ArgumentNullException(nameof(registry));
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
    }

    private sealed class CacheEntry
    {
        public readonly MerchantDescriptor Descriptor;
        public readonly DateTime ExpiresUtc;

        public CacheEntry(MerchantDescriptor descriptor, DateTime expiresUtc)
        {
            Descriptor = descriptor;
            ExpiresUtc = expiresUtc;
        }
    }

    /// <summary>
    /// Only lowercase hex is accepted; an uppercase id fails the check.
    /// </summary>
    private static readonly Regex MerchantIdPattern = new("^[0-9a-f]{32}$", RegexOptions.Compiled);
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// ReadyCache holds descriptors of ready merchants. UpgradeGates holds one lock object per
    /// merchant. FailedUpgradeUntil holds the time before which a failed upgrade is not retried.
    /// </summary>
    private readonly ConcurrentDictionary<string, CacheEntry> ReadyCache = new();
    private readonly ConcurrentDictionary<string, object> UpgradeGates = new();
    private readonly ConcurrentDictionary<string, DateTime> FailedUpgradeUntil = new();

    /// <summary>merchantId 是否为 32 位小写十六进制串。</summary>
    public static bool IsValidMerchantId(string? merchantId) =>
        !string.IsNullOrEmpty(merchantId) && MerchantIdPattern.IsMatch(merchantId);

    /// <summary>
    /// 身份解析: 已登录请求信任 claims.merchantId; cookie 仅在未登录时用。
    /// 无可用 merchantId 时返回 null(提供者回落母库)。
    ///
    /// <paramref name="authenticatedClaimInvalid"/>: 已登录但 claim 格式非法或商户不可用时为 true —
    /// 绝不回落 cookie/母库,调用方应 403。
    /// </summary>
    public MerchantDescriptor? Resolve(ClaimsPrincipal? user, string? cookieMerchantId, out bool authenticatedClaimInvalid)
    {
        authenticatedClaimInvalid = false;
        var authenticated = user?.Identity?.IsAuthenticated == true;
        string? id;
        if (authenticated)
        {
            // A missing claim returns null with the flag still false, and the cookie is not
            // consulted.
            id = user!.FindFirst("merchantId")?.Value;
            if (string.IsNullOrEmpty(id))
                return null;
        }
        else
        {
            id = cookieMerchantId;
            if (string.IsNullOrEmpty(id))
                return null;
        }

        if (!IsValidMerchantId(id))
        {
            // Only a malformed id from a logged-in user sets the flag; a malformed cookie id
            // simply returns null.
            authenticatedClaimInvalid = authenticated;
            return null;
        }

        var descriptor = GetReadyDescriptor(id!);
        if (descriptor == null)
        {
            // 已登录却查不到商户 → 调用方应拒绝; 未登录则回落母库。
            authenticatedClaimInvalid = authenticated;
            return null;
        }

        return descriptor;
    }

    /// <summary>
    /// 商户是否可解析(status=2 + 合法 DbName)。命中缓存直接返回, 否则查一次注册表并缓存成功结果。
    /// 返 null = 商户不存在/已停用/注册表查询失败 → 调用方视为不可用。
    /// </summary>
    public MerchantDescriptor? GetReadyDescriptor(string merchantId)
    {
        // Expired entries are bypassed rather than removed; a successful registry read below
        // overwrites them.
        if (ReadyCache.TryGetValue(merchantId, out var hit) && hit.ExpiresUtc > DateTime.UtcNow)
            return hit.Descriptor;

        SaasMerchantEntity? entity;
        try
        {
            entity = Registry.GetById(merchantId);
        }
        catch (Exception ex)
        {
            // 注册表临时不可用: 不缓存失败结果(下次请求重试), 拒绝本次。
            Log.Warning(ex, "[SaaS] 商户注册表查询失败: {Id}", merchantId);
            return null;
        }

        if (entity == null || entity.Status != 2 || !MerchantDbRouter.IsValidDbName(entity.DbName))
            return null; // 停用/未就绪 → 不缓存, 下次直接重查(状态变更即时生效)

        var desc = new MerchantDescriptor
        {
            MerchantId = entity.MerchantId,
            DbName = entity.DbName,
            ShopName = entity.ShopName,
            AppStamp = entity.AppStamp,
        };
        // The cached descriptor object is shared: every request within the 30 seconds gets this
        // same instance, which is why the upgrade below can update its AppStamp in place.
        ReadyCache[merchantId] = new CacheEntry(desc, DateTime.UtcNow.Add(CacheTtl));
        return desc;
    }

    /// <summary>
    /// 商户库懒 schema 升级: AppStamp ≠ 当前程序集戳 → 重跑建表与初始化 + 更新注册表 AppStamp。
    /// 每个商户一把锁; 升级失败后 5 分钟内不重试。
    /// </summary>
    public void EnsureUpgradedForCurrentBuild(MerchantDescriptor descriptor)
    {
        if (descriptor.AppStamp == SaasProvisioningHelpers.CurrentAppStamp)
            return;

        // GetOrAdd gives concurrent requests for one merchant the same gate object, so upgrades
        // for that merchant run one at a time while other merchants proceed.
        var gate = UpgradeGates.GetOrAdd(descriptor.MerchantId, _ => new object());
        lock (gate)
        {
            // Rechecked under the lock because a request that held it may already have set
            // AppStamp on this shared descriptor.
            if (descriptor.AppStamp == SaasProvisioningHelpers.CurrentAppStamp)
                return; // 另一个并发请求已升级完成

            // This registry call is outside any try, so a registry error here propagates to the
            // caller.
            var entity = Registry.GetById(descriptor.MerchantId);
            if (entity == null || entity.Status != 2) return;

            // 另一个进程可能已升级完成: 直接采纳, 跳过重复升级。
            if (entity.AppStamp == SaasProvisioningHelpers.CurrentAppStamp)
            {
                descriptor.AppStamp = entity.AppStamp;
                return;
            }

            // Checked after the registry read, so a stamp set by another process is still adopted
            // during the backoff.
            if (FailedUpgradeUntil.TryGetValue(descriptor.MerchantId, out var until) && DateTime.UtcNow < until)
                return; // 近期升级失败, 退避到期前不重试

            try
            {
                Log.Information("[SaaS] 商户库懒升级开始: {Db}", descriptor.DbName);
                SaasProvisioningHelpers.ProvisionMerchantDb(
                    descriptor.DbName, SystemContext,
                    progress: null,
                    tenantId: null);
                // The order matters. The registry stamp is written only after provisioning
                // succeeds, then the in-memory stamp is updated, and then the cache entry is
                // dropped so the next lookup reloads from the registry.
                Registry.TouchAppStamp(descriptor.MerchantId, SaasProvisioningHelpers.CurrentAppStamp);
                descriptor.AppStamp = SaasProvisioningHelpers.CurrentAppStamp;
                ReadyCache.TryRemove(descriptor.MerchantId, out _);
                Log.Information("[SaaS] 商户库懒升级完成: {Db}", descriptor.DbName);
            }
            catch (Exception ex)
            {
                // 退避 5 分钟, 防止每个请求反复触发失败的升级
                FailedUpgradeUntil[descriptor.MerchantId] = DateTime.UtcNow.AddMinutes(5);
                Log.Error(ex, "[SaaS] 商户库懒升级失败（5 分钟后重试）: {Db}", descriptor.DbName);
            }
        }
    }
}
