/*
 * Starts a licence server and a payment gateway as child processes on free loopback ports, shared
 * by every test of the class through the StandIns fixture. Each test then builds a
 * dependency-injection container over the shared sales-side database with the licensing and
 * payment services. Licence tests start from the registration stored in the constructor, may add a
 * licence signed with an RSA key made in memory, refresh enforcement, then check three things: the
 * status, the static read-only flag and whether a business DAL insert is refused. Payment tests
 * save merchant settings pointing at the gateway process, call payment, confirmation, query or the
 * compensation job, and read back the stored transaction. The constructor sets a process
 * environment variable and the read-only state is static, so Dispose resets both after each test.
 */
using System.Reflection;
using System.Security.Cryptography;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Licensing.Issuer;
using Jalvanor.Erp.Licensing.Keys;
using Jalvanor.Erp.Licensing.Verifier;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Services.License;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.LicensingPayments;

/// <summary>The licence server and payment gateway stand-ins, each a child process on a loopback port.</summary>
public sealed class StandIns : IAsyncLifetime
{
    /// <summary>
    /// Each URL gets a free port when the fixture is built. InitializeAsync parses the port back
    /// out with Uri and passes it to its child as --port.
    /// </summary>
    public string LicenseServerUrl { get; } = $"http://127.0.0.1:{ChildProgram.FreePort()}";
    public string GatewayUrl { get; } = $"http://127.0.0.1:{ChildProgram.FreePort()}";
    /// <summary>
    /// These stay null until InitializeAsync creates them. DisposeAsync uses null-conditional
    /// calls, so it still disposes whatever was created when a start fails part way.
    /// </summary>
    private ChildProgram licenseServer, gateway;

    public async Task InitializeAsync()
    {
        // Both children get an empty extra environment, and the port argument is the only argument
        // on their command lines.
        licenseServer = new ChildProgram("stubs/LicenseServer", "LicenseServer", new Dictionary<string, string>(), "--port=" + new Uri(LicenseServerUrl).Port);
        gateway = new ChildProgram("stubs/PaymentGateway", "PaymentGateway", new Dictionary<string, string>(), "--port=" + new Uri(GatewayUrl).Port);
        // Waits up to one minute for the gateway's public-key endpoint. ConfigurePaymentAsync
        // reads the same endpoint later to store the gateway key.
        await gateway.WaitForHttpAsync(GatewayUrl + "/public-key", TimeSpan.FromMinutes(1));
        // The licence server answers nothing with 200: wait until it answers at all.
        using var http = new HttpClient();
        // 240 tries 250 ms apart give the licence server about 60 seconds, matching the gateway's
        // wait. Any response, whatever its status, ends the loop; only a connection failure leads
        // to another try. When every try fails, the loop ends without throwing.
        for (var i = 0; i < 240; i++)
        {
            try { await http.GetAsync(LicenseServerUrl + "/api/license/public-keys"); return; }
            catch (HttpRequestException) { await Task.Delay(250); }
        }
    }

    /// <summary>
    /// Disposal is synchronous, so the method returns a completed task to fit the async signature
    /// of IAsyncLifetime.
    /// </summary>
    public Task DisposeAsync()
    {
        licenseServer?.Dispose();
        gateway?.Dispose();
        return Task.CompletedTask;
    }
}

/// <summary>
/// The licence status as LicenseEnforcementService computes it from the stored registration (through LicenseVerifierService,
/// with a key pair made here in memory handed to its key provider; no key the program would accept), the read-only hook it
/// drives, activation against the refusing licence server, and a payment through HuifuPayService against the gateway stand-in.
/// </summary>
[Collection("SalesSideDb")]
public sealed class LicensingPaymentsTests : IClassFixture<StandIns>, IDisposable
{
    /// <summary>
    /// The key id stored with each licence and looked up by TestKeys; any other kid finds no key.
    /// </summary>
    private const string Kid = "test-kid";
    /// <summary>
    /// Static, so one 2048-bit pair serves every test of the class: StoreLicence signs with its
    /// private half and TestKeys hands out its public half as PEM.
    /// </summary>
    private static readonly RSA Key = RSA.Create(2048);
    private readonly SalesSideDb db;
    private readonly StandIns standIns;
    private readonly ServiceProvider sp;

    /// <summary>
    /// Registered as the IPublicKeyProvider instead of the program's own provider. It returns the
    /// public key for Kid and null for any other id, so verification can only succeed for licences
    /// signed by Key.
    /// </summary>
    private sealed class TestKeys : IPublicKeyProvider
    {
        public SigningPublicKey? TryGet(string kid) => kid == Kid ? new SigningPublicKey { Kid = Kid, Pem = Key.ExportSubjectPublicKeyInfoPem() } : null;
    }

    /// <summary>Only the cancellation token is read by the job.</summary>
    public class JobContext : DispatchProxy
    {
        /// <summary>
        /// Any member of IJobExecutionContext other than the CancellationToken getter throws
        /// NotSupportedException with its name, so a test fails at once if the job reads more of
        /// the context.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
            => targetMethod.Name == "get_CancellationToken" ? CancellationToken.None : throw new NotSupportedException(targetMethod.Name);
    }

    public LicensingPaymentsTests(SalesSideDb db, StandIns standIns)
    {
        this.db = db;
        this.standIns = standIns;
        // Gives the licence server variable the child server's address before the container is
        // built; Dispose sets it back to null.
        Environment.SetEnvironmentVariable("QWX_LICENSE_SERVER_URL", standIns.LicenseServerUrl);
        // LicenseEnforcementService and HuifuApiClient are singletons, and the DALs and most
        // services are scoped. Scoped services resolved from the root provider live until sp is
        // disposed, so the payment tests open explicit scopes to get fresh instances per call.
        var services = new ServiceCollection().AddLogging().AddHttpClient()
            .AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User)
            .AddSingleton(OrmDb.Instance.Fsql).AddScoped<IJalvanorUnitOfWork, JalvanorUnitOfWork>().AddScoped(typeof(IRepositoryBase<>), typeof(RepositoryBase<>))
            .AddScoped<SysEntpInfoDal>().AddScoped<LocalLicenseRevocationDal>().AddScoped<LocalSigningKeyCacheDal>()
            .AddScoped<PayMerchantConfigDal>().AddScoped<PayTransactionDal>()
            .AddScoped<IPublicKeyProvider, TestKeys>().AddScoped<DbRevocationChecker>().AddScoped<LicenseApiClient>().AddScoped<PublicKeySyncService>()
            .AddScoped<LicenseSyncService>().AddScoped<LicenseVerifierService>().AddScoped<LicenseActivationService>().AddSingleton<LicenseEnforcementService>()
            .AddSingleton<HuifuApiClient>().AddScoped<HuifuPayService>().AddTransient<HuifuPayCompensationJob>();
        sp = services.BuildServiceProvider();
        // Registered (as pull-registered stores it), no licence yet.
        sp.GetRequiredService<SysEntpInfoDal>().UpsertFromAdmin(new RegEntpInfoDto { TenantId = db.TenantId, EntpName = "测试药店", Mobile = "13800000000", EntpInfoId = "entp-1" });
    }

    public void Dispose()
    {
        // LicenseEnforcementState is static and shared by the whole process, so an expired-licence
        // test would otherwise leave later tests read-only.
        LicenseEnforcementState.IsReadOnly = false;
        LicenseEnforcementState.ReadOnlyReason = string.Empty;
        Environment.SetEnvironmentVariable("QWX_LICENSE_SERVER_URL", null);
        sp.Dispose();
    }

    /// <summary>Stores a licence signed with the in-memory key, as the activation saves it.</summary>
    private void StoreLicence(int durationDays)
    {
        // The claims use the tenant and the enterprise id "entp-1" that the constructor
        // registered. durationDays feeds both the claims and the stored expiry, so 365 gives a
        // licence valid for a year and -1 one that expired a day ago.
        var claims = LicenseIssuer.BuildClaims(db.TenantId, "entp-1", "测试药店", "cust-1", "prod-1", "ERP", new List<string> { "pos" },
            5, "sha256:test-device", "test-pc", "none", 0, durationDays, "CODE-1");
        // Signs the claims with the in-memory private key under Kid, which is the only id TestKeys
        // resolves.
        var jws = new LicenseIssuer(Key.ExportRSAPrivateKeyPem(), Kid).Sign(claims);
        // Saved with the same kid, token id and device hash as the claims, with the expiry set
        // durationDays from now.
        sp.GetRequiredService<SysEntpInfoDal>().SaveActivationResult(jws, Kid, claims.JwtId, DateTime.Now.AddDays(durationDays), "sha256:test-device");
    }

    /// <summary>
    /// Refreshes the shared enforcement state first, then validates once more through the verifier.
    /// The returned status and reason are what the tests compare with the flag and with the refusal
    /// message.
    /// </summary>
    private async Task<LicenseValidationResult> RefreshAsync()
    {
        await sp.GetRequiredService<LicenseEnforcementService>().RefreshNowAsync();
        return sp.GetRequiredService<LicenseVerifierService>().ValidateOnce();
    }

    /// <summary>
    /// Every call makes a fresh Id and a code of "L" plus six hex digits, so repeated inserts into
    /// the shared database use different codes.
    /// </summary>
    private WarehouseEntity Warehouse() => new() { Id = Guid.NewGuid(), TenantId = db.TenantId, WarehouseCode = "L" + Guid.NewGuid().ToString("N")[..6], WarehouseName = "授权测试仓" };

    [Fact]
    public async Task Registered_without_licence_is_the_grace_period_and_not_read_only()
    {
        // The constructor stored only the registration and no licence content, which the test
        // expects to count as the grace period.
        Assert.Equal(LicenseValidationStatus.GracePeriod, (await RefreshAsync()).Status);
        Assert.False(LicenseEnforcementState.IsReadOnly);
    }

    [Fact]
    public async Task Valid_licence_keeps_business_writes_open()
    {
        StoreLicence(365);

        Assert.Equal(LicenseValidationStatus.Valid, (await RefreshAsync()).Status);
        Assert.False(LicenseEnforcementState.IsReadOnly);
        // While the flag is false, an insert through a business DAL reports one affected row.
        Assert.Equal(1, new WarehouseDal().Insert(Warehouse()));
    }

    [Fact]
    public async Task Expired_licence_turns_read_only_and_the_DAL_write_is_refused()
    {
        StoreLicence(-1);

        var result = await RefreshAsync();

        Assert.Equal(LicenseValidationStatus.Expired, result.Status);
        Assert.True(LicenseEnforcementState.IsReadOnly);
        // The refusal's message must equal the reason the verifier returned for the expired
        // licence.
        var refused = Assert.Throws<LicenseReadOnlyException>(() => new WarehouseDal().Insert(Warehouse()));
        Assert.Equal(result.Reason, refused.Message);
        // Settings and system tables stay writable.
        Assert.Equal(1, sp.GetRequiredService<SysEntpInfoDal>().UpdateLastSeenOnline(DateTime.UtcNow));
    }

    [Fact]
    public async Task Activation_code_refused_by_the_licence_server_stores_nothing()
    {
        // The test expects any activation code to be refused with InvalidOperationException
        // carrying the fixed refusal text.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => sp.GetRequiredService<LicenseActivationService>().ActivateAsync("abcd1234efgh5678"));

        Assert.Equal("授权服务器拒绝激活该激活码", error.Message);
        // The stored registration must still have an empty licence after the refused activation.
        Assert.True(string.IsNullOrEmpty(sp.GetRequiredService<SysEntpInfoDal>().GetRegEntpInfo().LicenseFileContent));
    }

    /// <summary>The merchant settings as the payment settings page saves them, the gateway address pointing at the stand-in.</summary>
    private async Task ConfigurePaymentAsync()
    {
        // Used only to fetch the gateway's public key, which is saved as HuifuPublicKey.
        using var http = new HttpClient();
        // Every call makes a fresh merchant key pair. The private half is stored through
        // PayCredentialProtector.Protect and the public half as MerchPublicKey.
        var (privateKey, publicKey) = HuifuSignature.GenerateMerchantKeyPair();
        await sp.GetRequiredService<PayMerchantConfigDal>().SaveConfigAsync(new PayMerchantConfigEntity
        {
            Enabled = true, SysId = "6666000100000000", ProductId = "TEST", HuifuId = "6666000100000001", GatewayUrl = standIns.GatewayUrl,
            PrivateKey = PayCredentialProtector.Protect(privateKey), MerchPublicKey = publicKey,
            HuifuPublicKey = await http.GetStringAsync(standIns.GatewayUrl + "/public-key"),
        });
    }

    [Fact]
    public async Task Payment_answered_pending_by_the_gateway_stays_unpaid_and_is_recorded()
    {
        await ConfigurePaymentAsync();
        using var scope = sp.CreateScope();

        // Pays order XS900001 for 12.5 with a payment code at terminal POS01. The test expects the
        // gateway process to answer it as still processing.
        var result = await scope.ServiceProvider.GetRequiredService<HuifuPayService>().MicropayAsync("XS900001", 12.5m, "134567890123456789", "POS01");

        Assert.True(result.IsProcessing);
        Assert.False(result.IsSuccess);
        var flow = await scope.ServiceProvider.GetRequiredService<PayTransactionDal>().GetByReqSeqIdAsync(result.ReqSeqId);
        // The stored flow keeps the order number, status "P" and the amount 12.5.
        Assert.Equal(("XS900001", "P", 12.5m), (flow.OrderNo, flow.TransStat, flow.TransAmt));
        // No successful transaction exists for the order, so the sale does not count as paid.
        Assert.Null(await scope.ServiceProvider.GetRequiredService<PayTransactionDal>().GetSuccessByOrderNoAsync("XS900001", true));
    }

    [Fact]
    public async Task A_confirmed_payment_stays_paid_when_a_later_query_cannot_reach_the_gateway()
    {
        await ConfigurePaymentAsync();
        Jalvanor.Erp.Models.Dtos.Payment.HuifuPayResultDto paid;
        using (var scope = sp.CreateScope())
        {
            var pay = scope.ServiceProvider.GetRequiredService<HuifuPayService>();
            paid = await pay.MicropayAsync("XS900003", 6m, "134567890123456789", "POS01");
            Assert.True(await pay.ConfirmManuallyAsync(paid.ReqSeqId)); // 人工确认收款
        }
        // The gateway is then out of reach.
        OrmDb.Instance.Fsql.Update<PayMerchantConfigEntity>().Set(c => c.GatewayUrl, $"http://127.0.0.1:{ChildProgram.FreePort()}").Where(c => c.HuifuId == "6666000100000001").ExecuteAffrows();

        using (var scope = sp.CreateScope())
        {
            // The failed query comes back as unknown. The manually confirmed success record is
            // still found for the order.
            Assert.True((await scope.ServiceProvider.GetRequiredService<HuifuPayService>().QueryAsync(paid.ReqSeqId, paid.ReqDate)).IsUnknown);
            Assert.NotNull(await scope.ServiceProvider.GetRequiredService<PayTransactionDal>().GetSuccessByOrderNoAsync("XS900003", true));
        }
    }

    [Fact]
    public async Task Compensation_job_requeries_a_pending_payment_which_stays_unpaid()
    {
        await ConfigurePaymentAsync();
        // The micropay runs in its own scope, which is disposed before the job runs.
        using (var scope = sp.CreateScope())
            await scope.ServiceProvider.GetRequiredService<HuifuPayService>().MicropayAsync("XS900002", 8m, "134567890123456789", "POS01");
        // The job leaves the last two minutes alone: the payment was asked for ten minutes ago.
        OrmDb.Instance.Fsql.Update<PayTransactionEntity>().Set(t => t.CreationTime, DateTime.Now.AddMinutes(-10)).Where(t => t.OrderNo == "XS900002").ExecuteAffrows();

        // The proxy supplies the IJobExecutionContext the job needs. The job itself is transient
        // and resolved from the root provider.
        await sp.GetRequiredService<HuifuPayCompensationJob>().Execute(DispatchProxy.Create<IJobExecutionContext, JobContext>());

        var flow = OrmDb.Instance.Fsql.Select<PayTransactionEntity>().Where(t => t.OrderNo == "XS900002").First();
        // LastQueryTime being set shows the job queried this row. The status staying "P" shows the
        // pending answer did not mark it paid.
        Assert.NotNull(flow.LastQueryTime);
        Assert.Equal("P", flow.TransStat);
    }
}
