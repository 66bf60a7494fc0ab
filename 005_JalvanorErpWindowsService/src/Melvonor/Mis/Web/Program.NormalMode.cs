/*
 * Starts the normal-mode web host and declares the services it runs with. RunNormalMode opens and
 * checks the database and updates its schema before any host exists, then builds a Kestrel host on
 * the service port with Serilog and AspectCore's proxying container, filling it through
 * AddNormalModeServices. After Build it hands the root provider and HTTP context accessor to the
 * static OrmDb, refreshes the shared system context, registers the account set and, in
 * multi-merchant mode, resumes unfinished merchant setups, all before the middleware pipeline is
 * assembled and Run blocks. One multi-merchant check governs the hub filter, the merchant
 * middleware and that startup recovery.
 */
using System;
using System.Text.Json;
using FreeSql;
using AspectCore.Extensions.DependencyInjection;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.DataPort;
using Jalvanor.Erp.Dals.DataPort.Providers;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Goods;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Dals.Repository.Member;
using Jalvanor.Erp.Dals.Repository.Promotion;
using Jalvanor.Erp.Dals.Repository.Supplier;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Dals.Tenant;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Licensing.Keys;
using Jalvanor.Erp.Licensing.Verifier;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.AdminService;
using Jalvanor.Erp.Windows.Service.Authentication;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Security;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.CurrentUser;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Services.License;
using Jalvanor.Erp.Windows.Service.Services.Logging;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Jalvanor.Erp.Windows.Service.Services.Medical;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Jalvanor.Erp.Windows.Service.Services.Saas;
using Jalvanor.Erp.Windows.Service.Services.SystemContext;
using Jalvanor.Erp.Windows.Service.Services.Tabs;
using Melvonor.Mis.Web.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Quartz;
using Serilog;

namespace Melvonor.Mis.Web
{
    public partial class Program
    {
        /// <summary>
        /// 正式模式：连接并升级数据库，启动 Blazor Server + Web API 宿主。
        /// </summary>
        private static void RunNormalMode(string[] args)
        {
            // The connection is opened and checked before the host exists because the schema
            // update runs straight after it, outside any container; a failed connection stops
            // startup with an exception naming host, port and database.
            var dbSetting = ResolveDbConnectionSetting();
            if (!OrmDb.InitDbConnection(dbSetting))
                throw new InvalidOperationException($"[Normal Mode] 无法连接数据库 {dbSetting.Host}:{dbSetting.Port}/{dbSetting.DataBase}");

            // 同步表结构并补齐基础数据（系统信息、字典、权限、内置角色、管理员）。
            new AutoUpdateDbInfoBll().AutoUpdate();

            // Content root is pinned to the executable's folder so content files resolve the same
            // whether the process is started from a console or by the service manager, whose
            // working directory is not the install folder.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            // UseWindowsService only takes effect when the service manager starts the process; run
            // from a console, the host behaves as an ordinary console app. UseSerilog replaces the
            // default logging providers.
            builder.Host.UseWindowsService().UseSerilog();
            // [Transaction] on the DAL methods is an AspectCore interceptor: the container builds the proxies
            builder.Host.UseServiceProviderFactory(new DynamicProxyServiceProviderFactory());
            // Serves wwwroot and the packages' _content from the build output as well as after publish.
            builder.WebHost.UseStaticWebAssets();
            // ListenAnyIP binds the service port on every network interface, so the site and the
            // API answer on the machine's network addresses, not only on localhost.
            builder.WebHost.ConfigureKestrel(options => options.ListenAnyIP(GetServicePort()));

            // Every registration has to happen here, before Build; once the provider is built the
            // service collection can no longer be changed.
            AddNormalModeServices(builder.Services, builder.Configuration);

            var app = builder.Build();
            // These static members can only be set after Build, since app.Services does not exist
            // before it; they give OrmDb the current HttpContext and the root container.
            OrmDb.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();
            OrmDb.RootServices = app.Services;

            // The cast relies on ISystemContext being registered as HostedSystemContext in
            // AddNormalModeServices; any other implementation would make this line throw
            // InvalidCastException.
            var systemContext = (HostedSystemContext)app.Services.GetRequiredService<ISystemContext>();
            // Refresh has to run before TenantId is read on the next line.
            systemContext.Refresh();
            // The account set is registered under the connected database name with the refreshed
            // tenant id; LoadAccountSet catches and logs its own failures, so startup goes on
            // either way.
            LoadAccountSet(dbSetting.DataBase, systemContext.TenantId);
            if (SaasModeDetector.IsMultiMerchant())
            {
                // The merchant register lives in the master database; registrations cut off by a restart wait for a new code.
                var registry = app.Services.GetRequiredService<SaasMerchantRegistryDal>();
                // The register table is ensured before unfinished registrations are read from it;
                // both calls go through the one singleton registry.
                registry.EnsureTableAndRecover();
                // The recovered list goes straight to ResumeUnfinished, which is called before the
                // pipeline is built and before Run starts accepting requests.
                app.Services.GetRequiredService<MerchantProvisioningService>().ResumeUnfinished(registry.RecoverUnfinishedForResume());
            }
            // Constructing the log service runs its retention cleanup once at start.
            app.Services.GetRequiredService<LogService>();

            // Registered first, so it sees each request before static files, routing and
            // authentication.
            app.UseSecurityHardeningEarly();
            // Serves wwwroot under the content root set above, together with the package assets
            // enabled by UseStaticWebAssets.
            app.UseStaticFiles();
            // The goods image library's thumbnails (GoodsImageRegister: /ai-thumb/{goodCode}/{file}) are the stored images.
            app.UseStaticFiles(new StaticFileOptions { RequestPath = "/ai-thumb",
                FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(app.Services.GetRequiredService<ImageRecognitionService>().ImageStorageRoot) });
            // Both static-file handlers sit ahead of routing, authentication and authorization, so
            // files under wwwroot and /ai-thumb are returned without a signed-in user; the
            // thumbnail root comes from the singleton ImageRecognitionService, resolved once here.
            app.UseRouting();
            // UseRouting comes first so endpoint metadata such as [Authorize] is known later;
            // authentication then sets HttpContext.User before the merchant middleware and
            // authorization run.
            app.UseAuthentication();
            // Placed after authentication: the resolver trusts the merchantId claim of a signed-in user.
            if (SaasModeDetector.IsMultiMerchant())
                app.UseMiddleware<MerchantResolutionMiddleware>();
            app.UseAuthorization();
            // The hardening gate runs after authorization, so it sees the authenticated user and
            // only requests that authorization let through.
            app.UseSecurityHardeningGate();

            app.MapControllers();
            app.MapBlazorHub();
            app.MapRazorPages();
            // Controllers, the Blazor hub and Razor pages are mapped as endpoints; any path none
            // of them match, such as a Blazor page route, goes to the /_Host page, and as a
            // fallback it has the lowest priority wherever it is mapped.
            app.MapFallbackToPage("/_Host");

            Log.Information("[Normal Mode] 服务已启动: http://localhost:{Port}/login", GetServicePort());
            // Run blocks the calling thread until the host shuts down, for example when the
            // Windows service is stopped.
            app.Run();
        }

        /// <summary>
        /// 登记当前运行库为账套并读出其类型（培训账套在界面上有标记）；系统库不可用时按正式账套运行。
        /// </summary>
        private static void LoadAccountSet(string dbName, string tenantId)
        {
            // Any exception from registering or reading the account set lands in the catch; if it
            // is thrown before the two assignments, the AccountSetContext values stay as they
            // were.
            try
            {
                AccountSetRegistry.EnsureReady(dbName, tenantId);
                var row = AccountSetRegistry.TryGet(dbName);
                // A missing row gives IsTrainingSet = false and an empty display name; only a row
                // whose SetType is Training marks the set as training.
                AccountSetContext.IsTrainingSet = row?.SetType == AccountSetType.Training;
                AccountSetContext.RunningDisplayName = row?.DisplayName ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[AccountSet] 账套登记库不可用，按正式账套运行");
            }
        }

        /// <summary>正式模式的全部服务注册（页面、组件、控制器、作业注入的类型）。</summary>
        public static void AddNormalModeServices(IServiceCollection services, IConfiguration configuration)
        {
            // ── 框架 ──
            services.AddRazorPages();
            // The merchant filter is added only in multi-merchant mode and then always ahead of
            // the audit filter; the audit filter is added in both modes.
            services.AddServerSideBlazor().AddHubOptions(options =>
            {
                // The merchant filter wraps the audit filter so the audit context reads the merchant's tenant.
                if (SaasModeDetector.IsMultiMerchant()) options.AddFilter<MerchantHubFilter>();
                options.AddFilter<AuditHubFilter>();
            });
            services.AddAntDesign();
            services.AddBootstrapBlazor();
            // The models are compiled with nullable annotations; their plain string members stay optional in request bodies.
            services.AddControllers(o => o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true).AddJsonOptions(options =>
            {
                // Request bodies match properties case-insensitively and responses use camelCase
                // names, so PlanName is written as planName, and a body with planname or PlanName
                // binds to it.
                options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            });
            services.AddHttpContextAccessor();
            services.AddHttpClient();
            services.AddDataProtection();
            services.AddSecurityHardening(configuration);
            services.Configure<AiSettings>(configuration.GetSection("AiSettings"));

            // ── 认证：Web 端 Cookie（AuthController 登录），移动端 JWT（租户级密钥） ──
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(options => { options.LoginPath = "/login"; options.Cookie.Name = "QiWangXing.Auth"; })
                .AddJwtBearer(options => options.MapInboundClaims = false);
            // Cookie is the default scheme, so an [Authorize] without a named scheme checks the
            // cookie and JWT bearer applies only where that scheme is named; MapInboundClaims =
            // false keeps token claim names such as sub as written. The validation parameters get
            // the resolver from the container, matching its singleton registration below, and the
            // signing key is chosen per token from its issuer. A token must carry
            // JwtService.MobileAudience, and its lifetime is checked by the parameters' default.
            services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
                .Configure<TenantJwtKeyResolver>((options, resolver) => options.TokenValidationParameters = new TokenValidationParameters
                {
                    // The issuer carries the tenant id; the resolver accepts only the local tenant's issuer.
                    ValidateIssuer = false,
                    ValidAudience = JwtService.MobileAudience,
                    IssuerSigningKeyResolver = (token, securityToken, kid, parameters) => resolver.Resolve(securityToken.Issuer)
                });
            services.AddAuthorization();
            // Scoped, so each Blazor circuit gets its own authentication state provider.
            services.AddScoped<AuthenticationStateProvider, BlazorAuthenticationStateProvider>();
            services.AddSingleton<TenantJwtKeyResolver>();
            services.AddScoped<JwtService>();
            // A single QrLoginSessionStore instance serves every request and circuit for the life
            // of the process.
            services.AddSingleton<QrLoginSessionStore>();

            // ── 上下文 ──
            services.AddSingleton<ISystemContext, HostedSystemContext>();
            // The ISystemContext above is a singleton shared by the whole process, while the
            // current user, tenant and POS terminal contexts are scoped, resolved per request or
            // per Blazor circuit.
            services.AddScoped<ICurrentUser, HttpContextCurrentUser>();
            services.AddScoped<ICurrentTenant, CurrentTenant>();
            services.AddScoped<IPosTerminalContext, PosTerminalContext>();
            services.AddSingleton<IDeveloperModeService, DeveloperModeService>();

            // ── 在线客户端计数（授权人数） ──
            services.AddSingleton<ActiveClientRegistry>();
            // ActiveClientRegistry is one instance for the process, while CircuitClientState and
            // the CircuitHandler are created per circuit; Blazor Server calls every registered
            // CircuitHandler when a circuit opens and closes.
            services.AddScoped<CircuitClientState>();
            services.AddScoped<CircuitHandler, ActiveClientCircuitHandler>();
            // A hub filter added by type is taken from the container when registered, so this one
            // AuditHubFilter instance wraps every hub invocation.
            services.AddSingleton<AuditHubFilter>();

            // ── SaaS 多商户 ──
            services.AddSingleton<SaasMerchantRegistryDal>();
            // The merchant services are registered in both modes; only multi-merchant mode
            // resolves the registry and provisioning service at startup and adds the hub filter
            // and the middleware.
            services.AddSingleton<MerchantResolutionService>();
            services.AddSingleton<MerchantHubFilter>();
            services.AddSingleton<MerchantProvisioningService>();

            // ── ORM / 仓储 ──
            services.AddSingleton<IFreeSql>(_ => new MerchantRoutingFreeSql()); // a factory: the proxy factory cannot inspect a type outside any namespace
            // The IFreeSql above is a singleton, so every scope shares one ORM instance, while the
            // unit of work is scoped to one request or circuit.
            services.AddScoped<IJalvanorUnitOfWork, JalvanorUnitOfWork>();
            // Open generic: any IRepositoryBase<T> is served by RepositoryBase<T> with the same T.
            services.AddScoped(typeof(IRepositoryBase<>), typeof(RepositoryBase<>));
            services.AddScoped<IAuditLogRepository, AuditLogRepository>();
            services.AddScoped<IGoodsBaseinfoRepository, GoodsBaseinfoRepository>();
            services.AddScoped<IGoodsBatchRepositoryService, GoodsBatchRepositoryService>();
            services.AddScoped<IInventoryApiRepository, InventoryApiRepository>();
            services.AddScoped<IInventoryCorrectionRepositoryService, InventoryCorrectionRepositoryService>();
            services.AddScoped<IInventorySnapshotRepository, InventorySnapshotRepository>();
            services.AddScoped<IInventorySuspectQuery, InventorySuspectQuery>();
            services.AddScoped<IInventoryResultSplitter, NoopInventoryResultSplitter>();
            services.AddScoped<IMemberRepository, MemberRepository>();
            services.AddScoped<IMoncodeRepositoryService, MoncodeRepositoryService>();
            services.AddScoped<IMoncodeStatusRepositoryService, MoncodeStatusRepositoryService>();
            services.AddScoped<IPromotionRepository, PromotionRepository>();
            services.AddScoped<IRfqRepository, RfqRepository>();
            services.AddScoped<ISupplierRepository, SupplierRepository>();
            services.AddScoped<ISysUserAccountRepository, SysUserAccountRepository>();
            services.AddScoped<ITraceDownloadEnqueueService, TraceDownloadEnqueueService>();
            services.AddScoped<ITraceUploadEnqueueService, TraceUploadEnqueueService>();
            services.AddScoped<IYbReportEnqueueService, YbReportEnqueueService>();
            // These three repositories are registered as their own types; RfqRepository is also
            // registered above under IRfqRepository, and the two registrations give separate
            // instances within one scope.
            services.AddScoped<PurchaseOrderRepository>();
            services.AddScoped<TakeoverOrderRepository>();
            services.AddScoped<RfqRepository>();

            // ── DAL ──
            services.AddScoped<BaseDal>();
            // Every DAL is scoped, so one instance serves a request or a Blazor circuit;
            // controllers such as the print endpoints take them through [FromServices].
            services.AddScoped<AccountChangeshiftRecordDal>();
            services.AddScoped<AdminDal>();
            services.AddScoped<AiChatDal>();
            services.AddScoped<AiKnowledgeDocDal>();
            services.AddScoped<AiMemoryDal>();
            services.AddScoped<AnalysisDal>();
            services.AddScoped<AttachmentDal>();
            services.AddScoped<BatchShelfRelationDal>();
            services.AddScoped<DataParamDal>();
            services.AddScoped<DatalibDal>();
            services.AddScoped<DbBackupDal>();
            services.AddScoped<DocumentTemplateDal>();
            services.AddScoped<GoodsBaseinfoDal>();
            services.AddScoped<GoodsBaseinfoImageDal>();
            services.AddScoped<GoodsBaseinfoYaojianDal>();
            services.AddScoped<GoodsBaseinfoYibaoDal>();
            services.AddScoped<GoodsBatchCostChangeRecordDal>();
            services.AddScoped<GoodsBatchDal>();
            services.AddScoped<GoodsBatchRecordDal>();
            services.AddScoped<GoodsChaiLingDal>();
            services.AddScoped<GoodsFirstApvtableDal>();
            services.AddScoped<GoodsImageFeatureDal>();
            services.AddScoped<GoodsTraceCodeMappingDal>();
            services.AddScoped<GridviewConfigDal>();
            services.AddScoped<GspBodycheckDal>();
            services.AddScoped<GspCleaningInspectionDal>();
            services.AddScoped<GspClearupbucketDal>();
            services.AddScoped<GspDeviceDal>();
            services.AddScoped<GspDeviceMaintenanceDal>();
            services.AddScoped<GspDressupbucketDal>();
            services.AddScoped<GspMaintplanDal>();
            services.AddScoped<GspMtOrderDal>();
            services.AddScoped<GspTemperatureDal>();
            services.AddScoped<GspTrainingPlanDal>();
            services.AddScoped<GspTrainingRecordDal>();
            services.AddScoped<InventoryApiDal>();
            services.AddScoped<InventoryCorrectionDal>();
            services.AddScoped<InventoryPlanDal>();
            services.AddScoped<LocalLicenseRevocationDal>();
            services.AddScoped<LocalSigningKeyCacheDal>();
            services.AddScoped<MemberDal>();
            services.AddScoped<MobileDashboardDal>();
            services.AddScoped<MobileHandoverDal>();
            services.AddScoped<MobileMedicalComplianceDal>();
            services.AddScoped<MobilePricingDal>();
            services.AddScoped<MobileQualityDal>();
            services.AddScoped<MobileSmartDal>();
            services.AddScoped<MobileOcrDal>();
            services.AddScoped<PayMerchantConfigDal>();
            services.AddScoped<PayTransactionDal>();
            services.AddScoped<PosReceiptTemplateDal>();
            services.AddScoped<PosTerminalDal>();
            services.AddScoped<PrintSettingDal>();
            services.AddScoped<PromotionDal>();
            services.AddScoped<PurchaseAgreementDal>();
            services.AddScoped<PurchaseAnalyticsDal>();
            services.AddScoped<PurchaseAnomalyDal>();
            services.AddScoped<PurchaseBudgetDal>();
            services.AddScoped<QualityViewDal>();
            services.AddScoped<ReplenishmentDal>();
            services.AddScoped<SYbdirectoryversionDal>();
            services.AddScoped<ShortageRegistrationDal>();
            services.AddScoped<StockChangeDetailDal>();
            services.AddScoped<SupplierDal>();
            services.AddScoped<SupplierScorecardDal>();
            services.AddScoped<SysEntpInfoDal>();
            services.AddScoped<SysRoleDal>();
            services.AddScoped<SysUserAccountDal>();
            services.AddScoped<TaoBaoDal>();
            services.AddScoped<TcmFormulaDal>();
            services.AddScoped<TraceDownloadQueueDal>();
            services.AddScoped<TraceUploadQueueDal>();
            services.AddScoped<TradeBuyinDal>();
            services.AddScoped<TradeHomeDal>();
            services.AddScoped<TradeInventoryDal>();
            services.AddScoped<TradeMoncodeDal>();
            services.AddScoped<TradePurchaseDal>();
            services.AddScoped<TradeRejectDal>();
            services.AddScoped<TradeRfqDal>();
            services.AddScoped<TradeRtnoutDal>();
            services.AddScoped<TradeSaleDal>();
            services.AddScoped<TradeStockDestroyDal>();
            services.AddScoped<TradeTakeoverDal>();
            services.AddScoped<WarehouseDal>();
            services.AddScoped<WarehouseShelfDal>();
            services.AddScoped<WarehouseZoneDal>();
            services.AddScoped<YbUploadQueueDal>();
            services.AddScoped<YbReportConfigDal>();
            services.AddScoped<YbReportQueryDal>();
            services.AddScoped<Yb1301Dal>();
            services.AddScoped<Yb1302Dal>();
            services.AddScoped<Yb1306Dal>();
            services.AddScoped<Yb1309Dal>();
            services.AddScoped<Yb2503Dal>();
            services.AddScoped<YbAdmdvsDal>();
            services.AddScoped<YbAttenLogDal>();
            services.AddScoped<YbBillLogDal>();
            services.AddScoped<YbCallLogDal>();
            services.AddScoped<YbDictionaryDal>();
            services.AddScoped<YbLiquidationApplyDal>();
            services.AddScoped<YbMonCodeDal>();
            services.AddScoped<YbReconSessionDal>();
            services.AddScoped<YbReconciliationDal>();
            services.AddScoped<YbReversalLogDal>();
            services.AddScoped<YbRxBillLogDal>();
            services.AddScoped<YbSignInDal>();
            services.AddScoped<DataImportDataSourceDal>();
            services.AddScoped<DataImportMappingTemplateDal>();
            services.AddScoped<DataImportRecordDal>();

            // ── BLL ──
            services.AddScoped<BatchShelfRelationBll>();
            services.AddScoped<DocumentTemplateBll>();
            services.AddScoped<GoodsBaseinfoBll>();
            services.AddScoped<GoodsChaiLingBll>();
            services.AddScoped<PosReceiptTemplateBll>();
            services.AddScoped<SaleBll>();
            services.AddScoped<SupplierBll>();
            services.AddScoped<TcmFormulaBll>();

            // ── 采购 / 收货验收 / 入库 / 拒收 / 退货 ──
            services.AddScoped<TradeBuyinBll>();

            // ── 数据导入 / 导出 ──
            services.AddScoped<IDataImportProvider, BatchInventoryImportProvider>();
            // IDataImportProvider has nine registrations: injecting
            // IEnumerable<IDataImportProvider> yields all nine in registration order, while asking
            // for a single IDataImportProvider gives the last one, SupplierImportProvider.
            services.AddScoped<IDataImportProvider, GoodsImportProvider>();
            services.AddScoped<IDataImportProvider, MedicalBillLogImportProvider>();
            services.AddScoped<IDataImportProvider, MemberImportProvider>();
            services.AddScoped<IDataImportProvider, PurchaseDetailImportProvider>();
            services.AddScoped<IDataImportProvider, PurchaseMainImportProvider>();
            services.AddScoped<IDataImportProvider, SaleDetailImportProvider>();
            services.AddScoped<IDataImportProvider, SaleMainImportProvider>();
            services.AddScoped<IDataImportProvider, SupplierImportProvider>();
            services.AddScoped<DataPortProviderRegistry>();
            services.AddScoped<DataSourceManagerService>();
            services.AddSingleton<DataPortCryptoService>();
            services.AddSingleton<DataSourceDbReader>();
            services.AddSingleton<DataExportService>();
            services.AddSingleton<CloudImportTemplateApi>();
            services.AddScoped<DataImportService>();

            // ── 界面服务（每个连接一份） ──
            services.AddScoped<AppMessageService>();
            // UI services are scoped, so each Blazor circuit, one per browser tab, gets its own
            // tab manager, message service and order-number service.
            services.AddScoped<DateInitService>();
            services.AddScoped<ModelCreatorService>();
            services.AddScoped<TabManagerService>();
            services.AddScoped<OrderNoService>();
            services.AddScoped<WebViewBridgeService>();

            // ── 智慧药房 POS ──
            services.AddScoped<PosDialogCoordinator>();
            services.AddScoped<PosSearchService>();
            services.AddScoped<PosSettingsService>();
            services.AddScoped<PosThemeService>();
            // The POS singletons here are shared by every terminal and circuit in the process,
            // while the cart, checkout, promotion, return and session services are scoped to one
            // circuit.
            services.AddSingleton<PosDrugInteractionService>();
            services.AddSingleton<PosSettingsStore>();
            services.AddSingleton<PosShiftNotesService>();
            services.AddSingleton<PosTraceUploadService>();
            services.AddSingleton<ReceiptRenderService>();
            services.AddScoped<PosTerminalService>();
            services.AddScoped<TradeSaleBll>();
            services.AddScoped<PosCartService>();
            services.AddScoped<PosCheckoutService>();
            services.AddScoped<PosPromotionService>();
            services.AddScoped<PosReturnService>();
            services.AddScoped<PosSaleSessionService>();
            services.AddSingleton<PosSecondScreenService>();
            // ── 医保：按系统设置的医保地区选择实现 ──
            // The province services reach the card readers through the desktop shell's bridge; an unknown
            // area gets NotConfiguredMedicalSiService from the factory.
            services.AddScoped<Jalvanor.Erp.Medical.Abstractions.SDK.IMedicalSiChannel, BridgedSiChannel>();
            // IMedicalSiChannel resolves to BridgedSiChannel, and the factory is scoped as well.
            services.AddScoped<IMedicalSiServiceFactory, MedicalSiServiceFactory>();
            // The delegate runs once per scope, the first time something in that scope needs the
            // service, and the registered type is Create's declared return type; the
            // implementation chosen then stays fixed for that request or circuit.
            services.AddScoped(sp => sp.GetRequiredService<IMedicalSiServiceFactory>().Create());
            // Transient: each resolution builds a new PosYbSettlementHandler.
            services.AddTransient<PosYbSettlementHandler>();
            // The data collection service is a singleton, and IMedicalDataReportService is bound
            // to the HeiLongJiang report service in every scope.
            services.AddSingleton<Jalvanor.Erp.Windows.Service.Services.DataCollection.IMedicalDataCollectionService, Jalvanor.Erp.Windows.Service.Services.DataCollection.MedicalDataCollectionService>();
            services.AddScoped<Jalvanor.Erp.Windows.Service.Services.DataCollection.IMedicalDataReportService, Jalvanor.Erp.Windows.Service.Services.DataCollection.HeiLongJiang.HeiLongJiangDataReportService>();
            services.AddSingleton<Jalvanor.Erp.Windows.Service.Services.Nhsa.NhsaLookupService>();

            // ── 码上放心（追溯码） ──
            services.AddScoped<AliHealthBlazorApiService>();
            services.AddScoped<TraceCodeImportService>();
            // The trace download and upload processors are singletons shared by the whole process.
            services.AddSingleton<TraceDownloadProcessor>();
            services.AddSingleton<TraceUploadProcessor>();

            // ── 商品图片 / 药监库 ──
            services.AddSingleton<AdminDrugMatchApi>();
            // Singleton, so resolving it from app.Services in RunNormalMode yields the same
            // instance the rest of the app uses.
            services.AddSingleton<ImageRecognitionService>();
            services.AddScoped<GoodsImageSyncService>();
            services.AddScoped<GoodsYaojianSyncService>();
            services.AddSingleton<Jalvanor.Erp.Windows.Service.Services.FileStorage.IFileStorageService, Jalvanor.Erp.Windows.Service.Services.FileStorage.LiteDbFileStorageService>();

            // ── 海报 ──
            services.AddSingleton<PosterComplianceService>();
            services.AddSingleton<PosterRenderService>();
            services.AddSingleton<CloudPosterTemplateApi>();

            // ── 支付 ──
            services.AddSingleton<Jalvanor.Erp.Windows.Service.Services.Payment.HuifuApiClient>();
            services.AddScoped<Jalvanor.Erp.Windows.Service.Services.Payment.HuifuPayService>();
            services.AddSingleton<AdminHuifuOnboardApi>();

            // ── AI ──
            services.AddSingleton<AiReadonlyDbService>();
            services.AddScoped<AiDataQueryPlugin>();
            services.AddScoped<AiMemoryPlugin>();
            services.AddSingleton<AiPendingActionStore>();
            services.AddScoped<AiActionExecutor>();
            services.AddScoped<ErpToolFunctions>();
            services.AddSingleton<BochaSearchConnector>();
            services.AddScoped<WebSearchPlugin>();
            services.AddScoped<WebFetchPlugin>();
            services.AddSingleton<LocalEmbeddingService>();
            services.AddScoped<EmbeddingService>();
            services.AddScoped<KnowledgeBaseService>();
            services.AddScoped<KnowledgeBasePlugin>();
            services.AddScoped<ErpAiChatService>();
            // IOcrService resolves to UnconfiguredOcrService for the whole process.
            services.AddSingleton<Jalvanor.Erp.Windows.Service.Services.Ocr.IOcrService, Jalvanor.Erp.Windows.Service.Services.Ocr.UnconfiguredOcrService>();

            // ── 企业注册 / 授权 ──
            services.AddScoped<AdminEntpInfoService>();
            services.AddScoped<IPublicKeyProvider, LocalCachedPublicKeyProvider>();
            // DbRevocationChecker is registered under IRevocationChecker and again as itself; the
            // two give different instances within one scope.
            services.AddScoped<IRevocationChecker, DbRevocationChecker>();
            services.AddScoped<DbRevocationChecker>();
            services.AddScoped<LicenseVerifierService>();
            services.AddScoped<LicenseSyncService>();
            services.AddScoped<PublicKeySyncService>();
            services.AddScoped<TrialActivationService>();
            services.AddScoped<LicenseApiClient>();
            services.AddScoped<LicenseActivationService>();
            // Singleton, and the hosted-service registration below resolves this same instance, so
            // the object injected elsewhere in the app is the one the host starts and stops.
            services.AddSingleton<LicenseEnforcementService>();

            // ── 备份 ──
            services.AddScoped<DbBackupService>();
            services.AddScoped<AutoBackupService>();
            services.AddScoped<CloudBackupService>();
            services.AddSingleton<ICloudBackupProvider, TencentCosBackupProvider>();

            // ── 打印 / 单据模板 ──
            services.AddScoped<PrintBridgeService>();
            services.AddScoped<DocumentPrintDataService>();

            // ── 日志 ──
            services.AddSingleton<LogService>();

            // ── 后台服务与作业（各作业的触发计划由其业务模块配置） ──
            services.AddHostedService<ImageRecognitionStartupService>();
            // Hosted services start in registration order, so these three start before the Quartz
            // hosted service added at the end.
            services.AddHostedService<TenantApiSecretBootstrapService>();
            // A factory is used so the host runs the registered singleton;
            // AddHostedService<LicenseEnforcementService>() would build a second instance.
            services.AddHostedService(sp => sp.GetRequiredService<LicenseEnforcementService>());
            services.AddQuartz(quartz =>
            {
                // The trigger finds its job by key, so AutoBackupJob.JobName has to equal the
                // identity nameof(AutoBackupJob) given here, or the trigger has no job to fire.
                quartz.AddJob<AutoBackupJob>(job => job.WithIdentity(nameof(AutoBackupJob)).StoreDurably());
                // The backup job checks every 5 minutes whether today's backup is due (AutoBackupService decides);
                // the cloud sync job uploads pending backups when automatic upload is on (5 minutes is the interval's floor).
                quartz.AddTrigger(trigger => trigger.ForJob(AutoBackupJob.JobName).WithIdentity(AutoBackupJob.TriggerName)
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInMinutes(5).RepeatForever()));
                // Job and trigger both use JobName here, so the two keys cannot drift apart.
                quartz.AddJob<CloudBackupSyncJob>(job => job.WithIdentity(CloudBackupSyncJob.JobName).StoreDurably());
                quartz.AddTrigger(trigger => trigger.ForJob(CloudBackupSyncJob.JobName).WithIdentity(CloudBackupSyncJob.TriggerName)
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInMinutes(5).RepeatForever()));
                // InventoryFullExpansionJob gets no trigger in this method; StoreDurably keeps a
                // job without triggers in the scheduler, so it runs only when something triggers
                // it by its key.
                quartz.AddJob<InventoryFullExpansionJob>(job => job.WithIdentity(nameof(InventoryFullExpansionJob)).StoreDurably());
                // The trace-code jobs keep their own pace (TraceUploadIntervalSeconds / TraceDownloadIntervalSeconds, at
                // least 60 s), so they are fired every 60 s.
                quartz.AddJob<TraceUploadJob>(job => job.WithIdentity(nameof(TraceUploadJob)).StoreDurably());
                // Keys come from nameof, e.g. job TraceUploadJob with trigger
                // TraceUploadJobTrigger; a 60-second interval means 1,440 firings a day.
                quartz.AddTrigger(trigger => trigger.ForJob(nameof(TraceUploadJob)).WithIdentity(nameof(TraceUploadJob) + "Trigger")
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInSeconds(60).RepeatForever()));
                quartz.AddJob<TraceDownloadJob>(job => job.WithIdentity(nameof(TraceDownloadJob)).StoreDurably());
                quartz.AddTrigger(trigger => trigger.ForJob(nameof(TraceDownloadJob)).WithIdentity(nameof(TraceDownloadJob) + "Trigger")
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInSeconds(60).RepeatForever()));
                // YiBaoJob keeps its own pace (YbReportIntervalSeconds, at least 60 s), so it is fired every 60 s.
                quartz.AddJob<YiBaoJob>(job => job.WithIdentity(nameof(YiBaoJob)).StoreDurably());
                quartz.AddTrigger(trigger => trigger.ForJob(nameof(YiBaoJob)).WithIdentity(nameof(YiBaoJob) + "Trigger")
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInSeconds(60).RepeatForever()));
                // Pending payments and refunds are re-queried every 5 minutes (the job skips the last 2 minutes).
                quartz.AddJob<HuifuPayCompensationJob>(job => job.WithIdentity(HuifuPayCompensationJob.JobName).StoreDurably());
                // StartNow with a 5-minute repeating interval fires at startup and then every 5
                // minutes, 288 times a day; both backup triggers follow the same pattern.
                quartz.AddTrigger(trigger => trigger.ForJob(HuifuPayCompensationJob.JobName).WithIdentity(HuifuPayCompensationJob.TriggerName)
                    .StartNow().WithSimpleSchedule(schedule => schedule.WithIntervalInMinutes(5).RepeatForever()));
            });
            // WaitForJobsToComplete makes shutdown wait for running jobs to finish before the host
            // stops.
            services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
        }
    }
}
