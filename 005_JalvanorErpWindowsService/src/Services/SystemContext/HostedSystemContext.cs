/*
 * Serves system info, tenant settings and enterprise info for whichever database is current. Every
 * member goes through CurrentBundle, which returns the master bundle when MerchantDbRouter has no
 * current database. Otherwise it returns a per-database bundle that is loaded lazily on first use.
 * The Refresh methods reload parts of the bundle the caller's scope selects, so they must run
 * inside the right merchant scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Concurrent;
namespace Jalvanor.Erp.Windows.Service.Services.SystemContext
{
    public class HostedSystemContext : ISystemContext
    {
        private readonly IServiceScopeFactory ScopeFactory;
        private readonly ContextBundle MasterBundle = new ContextBundle();
        /// <summary>
        /// Keyed by database name. Entries are created on demand and never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, ContextBundle> MerchantBundles = new ConcurrentDictionary<string, ContextBundle>();
        private ContextBundle CurrentBundle
        {
            get
            {
                var dbName = MerchantDbRouter.CurrentDbName;
                if (dbName == null) return MasterBundle;
                var bundle = MerchantBundles.GetOrAdd(dbName, _ => new ContextBundle());
                // The load's own queries ask for the tenant (tenant filter → current user → here): on the loading
                // thread they get the bundle as it stands, as the master bundle's reads do during Refresh.
                if (!bundle.Loaded && !System.Threading.Monitor.IsEntered(bundle))
                {
                    // Monitor is reentrant, so the IsEntered test above is what stops a nested
                    // access on the loading thread from calling LoadBundle again recursively.
                    // Other threads wait here and then find Loaded already set.
                    lock (bundle)
                    {
                        if (!bundle.Loaded)
                        {
                            LoadBundle(bundle, false);
                            // Loaded is set only when a tenant id came back, so a load that failed
                            // or found no system info row is tried again on the next access.
                            bundle.Loaded = !string.IsNullOrEmpty(bundle.SystemInfo?.TenantId);
                        }
                    }
                }
                return bundle;
            }
        }
        /// <summary>
        /// Falls back to Guid.Empty's string form while no tenant id is known.
        /// </summary>
        public string TenantId => CurrentBundle.SystemInfo?.TenantId ?? Guid.Empty.ToString();
        public SystemInfoDto SystemInfo => CurrentBundle.SystemInfo;
        public RegEntpInfoDto? EntpInfo => CurrentBundle.EntpInfo;
        public CommonGlobalSystemSetting Settings => CurrentBundle.Settings;
        public HostedSystemContext(IServiceScopeFactory scopeFactory) { ScopeFactory = scopeFactory; }
        public void Refresh()
        {
            var current = CurrentBundle;
            // The static definition classes hold a single tenant id for the whole process, so only
            // a master reload updates them.
            LoadBundle(current, ReferenceEquals(current, MasterBundle));
        }
        private void LoadBundle(ContextBundle bundle, bool syncDefinitionStatics)
        {
            // Exceptions are only written to the console, so callers never see a load failure. A
            // failure after SystemInfo is assigned leaves the old Settings next to the new
            // SystemInfo.
            try
            {
                var info = OrmDb.Instance.Fsql.Select<SystemInfoEntity>().Where(it => it.Id == Guid.Empty).ToOne<SystemInfoDto>();
                // When no row is found, SystemInfo and Settings keep their previous values, but
                // enterprise info is still reloaded below.
                if (info != null)
                {
                    bundle.SystemInfo = info;
                    bundle.Settings = LoadSettingsByTenant(info.TenantId);
                    if (syncDefinitionStatics)
                    {
                        DbConstDefinitionDatalib.TenantId = info.TenantId;
                        DbConstDefinitionDataParam.TenantId = info.TenantId;
                        ConstDefinitionPermission.TenantId = info.TenantId;
                        ConstDefinitionPrintTemplateAlicas.TenantId = info.TenantId;
                    }
                }
                bundle.EntpInfo = LoadEntpInfo(bundle.EntpInfo);
            }
            catch (Exception ex) { Console.WriteLine("[HostedSystemContext] Refresh failed: " + ex.Message); }
        }
        public void RefreshSettings()
        {
            try
            {
                var bundle = CurrentBundle;
                string? tenantId = bundle.SystemInfo?.TenantId;
                // Skips bundles that were never loaded, whose tenant id is empty or the Guid.Empty
                // default.
                if (string.IsNullOrEmpty(tenantId) || tenantId == Guid.Empty.ToString()) return;
                bundle.Settings = LoadSettingsByTenant(tenantId);
            }
            catch (Exception ex) { Console.WriteLine("[HostedSystemContext] RefreshSettings failed: " + ex.Message); }
        }
        public void RefreshEntpInfo()
        {
            try
            {
                var bundle = CurrentBundle;
                bundle.EntpInfo = LoadEntpInfo(bundle.EntpInfo);
            }
            catch (Exception ex) { Console.WriteLine("[HostedSystemContext] RefreshEntpInfo failed: " + ex.Message); }
        }
        private CommonGlobalSystemSetting LoadSettingsByTenant(string tenantId)
        {
            return new CommonGlobalSystemSetting(
                OrmDb.Instance.Fsql.Select<DataParamEntity>()
                    .Where(it => it.TenantId == tenantId)
                    .ToList<DataParamDto>());
        }
        /// <summary>
        /// Returns null when no SysEntpInfoDal is registered. When the DAL throws, it returns the
        /// previous value passed as fallback, so a transient error does not clear the cached info.
        /// </summary>
        private RegEntpInfoDto? LoadEntpInfo(RegEntpInfoDto? fallback)
        {
            using var scope = ScopeFactory.CreateScope();
            try
            {
                if (scope.ServiceProvider.GetService(typeof(SysEntpInfoDal)) is SysEntpInfoDal dal) return dal.GetRegEntpInfo();
                return null;
            }
            catch (Exception ex) { Console.WriteLine("[HostedSystemContext] LoadEntpInfo failed: " + ex.Message); return fallback; }
        }
        private sealed class ContextBundle
        {
            public SystemInfoDto SystemInfo = new SystemInfoDto();
            public CommonGlobalSystemSetting Settings = new CommonGlobalSystemSetting();
            public RegEntpInfoDto? EntpInfo;
            /// <summary>
            /// volatile, so the unlocked check in CurrentBundle sees the value written inside the
            /// lock.
            /// </summary>
            public volatile bool Loaded;
        }
    }
}
