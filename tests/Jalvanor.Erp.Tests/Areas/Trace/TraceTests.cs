/*
 * Drives the trace-code jobs against a local child process that plays the trace platform.
 * TracePlatformStandIn starts that process on a free port, waits until it accepts TCP connections,
 * and publishes its gateway URL in an environment variable. It also lets tests report packages so
 * their codes become known. TraceTests builds the normal-mode provider with the fixture's user,
 * refreshes the hosted system context, opens one scope and an ambient audit context, and saves the
 * platform settings. Each test then queues codes, through a POS sale or a direct code save, runs
 * TraceUploadProcessor or TraceDownloadProcessor, and checks the queue rows and stored codes.
 */
using System.Net.Sockets;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Jalvanor.Erp.Windows.Service.Services.SystemContext;
using Melvonor.Mis.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Trace;

/// <summary>The trace platform stand-in (stubs/TracePlatform) checking signatures with <see cref="Secret"/>.</summary>
public sealed class TracePlatformStandIn : IDisposable
{
    public const string Secret = "trace-secret";
    /// <summary>
    /// The port is picked before the child starts because it is needed both for the child's
    /// argument and for the gateway URL.
    /// </summary>
    public int Port { get; } = ChildProgram.FreePort();
    private readonly ChildProgram process;

    public TracePlatformStandIn()
    {
        process = new ChildProgram("stubs/TracePlatform", "TracePlatform", new Dictionary<string, string>(), $"--port={Port}", $"--app-secret={Secret}");
        // Polls every 200 ms. The exception filter swallows SocketException only before the
        // 30-second deadline; after that the exception propagates, so a child that never listens
        // fails the fixture instead of looping forever.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            // The first successful connect ends the wait, and the probe connection is disposed at
            // once.
            try { using var tcp = new TcpClient("127.0.0.1", Port); break; }
            catch (SocketException) when (DateTime.UtcNow < deadline) { }
        }
        // AliHealthBlazorApiService reads the gateway address from here on each call.
        Environment.SetEnvironmentVariable("QWX_ALIHEALTH_TOP_URL", $"http://127.0.0.1:{Port}/router/rest");
    }

    /// <summary>A manufacturer reports a package and its child codes (the codes become known/active).</summary>
    public void ReportPackage(string parent, params string[] childCodes)
    {
        using var http = new HttpClient();
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
            { ["parent_code"] = parent, ["child_codes"] = string.Join(',', childCodes), ["code_pack_level"] = "1",
              ["physic_name"] = "阿莫西林胶囊", ["batch_no"] = "B1", ["expire_date"] = "2027-12-31" });
        // Blocks on the POST. EnsureSuccessStatusCode throws on a non-2xx reply, so a rejected
        // report fails the test at the report rather than at a later assert. Child codes travel as
        // one comma-joined field.
        http.PostAsync($"http://127.0.0.1:{Port}/codes", form).Result.EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        // The gateway variable is cleared before the child stops, so later code does not keep
        // calling a dead address.
        Environment.SetEnvironmentVariable("QWX_ALIHEALTH_TOP_URL", null);
        process.Dispose();
    }
}

/// <summary>
/// The trace code jobs (upload, status, child code download) through the services RunNormalMode registers, the 码上放心 settings saved as the settings
/// pages save them (DataParamDal) into the program's own system context.
/// </summary>
[Collection("SalesSideDb")]
public sealed class TraceTests : IClassFixture<TracePlatformStandIn>, IDisposable
{
    private readonly SalesSideDb db;
    private readonly TracePlatformStandIn platform;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;
    /// <summary>
    /// An ambient audit context held for the test's lifetime, so saves made outside any HTTP
    /// request carry the fixture's user. Dispose releases it first, then the scope, then the
    /// provider.
    /// </summary>
    private readonly IDisposable audit;

    public TraceTests(SalesSideDb db, TracePlatformStandIn platform)
    {
        (this.db, this.platform) = (db, platform);
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ICurrentUser>(db.User);
        root = services.BuildServiceProvider();
        ((HostedSystemContext)root.GetRequiredService<ISystemContext>()).Refresh();
        scope = root.CreateScope();
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        SaveSettings(new()
        {
            ["AlibabaAppKey"] = "12345678", ["AlibabaAppSecret"] = TracePlatformStandIn.Secret, ["AlibabaRefEntId"] = "ENT-STORE",
            ["AlibabaEntId"] = "ENT-STORE", ["TraceUploadEnabled"] = "true", ["TraceUploadEnableXS"] = "true", ["TraceDownloadEnabled"] = "true",
        });
    }

    public void Dispose()
    {
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// Resolves from the single test scope, so repeated calls in one test get the same instance of
    /// any scoped service.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    private void SaveSettings(Dictionary<string, string> values) => ProgramSettings.Save(scope.ServiceProvider, db.TenantId, values);

    /// <summary>
    /// Each of the 32 GUID bytes is reduced modulo 10 to one digit, and the first 20 digits are
    /// kept. For example, bytes 31 and 160 give "1" and "0". The result is a fresh 20-digit code
    /// per call.
    /// </summary>
    private static string Code() => string.Concat(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Select(b => (b % 10).ToString()))[..20];

    /// <summary>Codes saved with an order as TradeSaleDal / the purchase receipt save them (approved at once: queued).</summary>
    private async Task<string> SaveOrderCodesAsync(OrderType type, string level, params string[] codes)
    {
        // The order number is the enum name plus the time of day to milliseconds. For example,
        // Sale at 14:30:15.123 gives "Sale143015123".
        var orderNo = type + DateTime.Now.ToString("HHmmssfff");
        var uow = Get<IJalvanorUnitOfWork>();
        // The codes are saved inside the unit of work's transaction and committed before
        // returning, so the jobs, which use their own connections, can see them.
        await uow.BeginTransactionAsync();
        await Get<IMoncodeRepositoryService>().SaveAsync(uow.FreeSqlUnitOfWork,
            codes.Select(c => new TradeMoncodeEntity { MonCode = c, Code = c, GoodCode = "T10001", BatchNo = "B1", CodeLevel = level, Quantity = 1 }).ToList(),
            new MoncodeSaveOptions { TenantId = db.TenantId, OrderNo = orderNo, OrderType = type, OperationTime = DateTime.Now,
                DeleteMode = MoncodeDeleteMode.ByOrderAndType, ForceAuditStatus = AuditStatus.Approved });
        await uow.CommitAsync();
        return orderNo;
    }

    /// <summary>
    /// Distinct statuses for all queue rows of the bill. A result of ["pending"] means every row is
    /// pending, however many rows there are.
    /// </summary>
    private List<string> UploadStatuses(string billCode) =>
        Get<TraceUploadQueueDal>().GetBillEntities(billCode, db.TenantId).Select(r => r.UploadStatus).Distinct().ToList();

    /// <summary>
    /// A POS sale as PosMain makes it: the scanned code goes on the cart line's MonCodeList (OnScanTraceCodeClick), then
    /// PosCheckoutService saves the order (SaleBll → TradeSaleDal, which queues the codes in the same transaction).
    /// </summary>
    private async Task<string> PosSaleAsync(params string[] codes)
    {
        // A fresh goods record and batch with 10 in stock are inserted directly. The goods code is
        // "T" plus 5 digits, so repeated runs do not collide on it.
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "T" + Code()[..5], GoodName = "阿莫西林胶囊",
            Unit = "盒", GoodType = GoodsType.XiYao, SalePrice = 12m, StockQuantity = 10 };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods.GoodCode, BatchNo = "B1", StockQuantity = 10,
            CostPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        OrmDb.Instance.Fsql.Insert(goods).ExecuteAffrows();
        OrmDb.Instance.Fsql.Insert(batch).ExecuteAffrows();
        // The terminal is set before the session starts its transaction.
        Get<IPosTerminalContext>().Set("POS-T17", "test-machine");
        var session = Get<PosSaleSessionService>();
        await session.NewTransactionAsync();
        var line = Get<PosCartService>().BuildSaleDetail(goods, batch, false, null, session.Main!.OrderNo, null, null);
        // One code per unit, so two codes give a quantity of 2 and, at 12 each, a total of 24.
        line.Quantity = codes.Length;
        // ListId ties each code to its cart line's Id.
        line.MonCodeList = codes.Select(c => new TradeMoncodeEntity { Id = Guid.NewGuid(), ListId = line.Id.ToString(), GoodCode = line.GoodCode,
            BatchNo = line.BatchNo, MonCode = c, Code = c, Quantity = 1, IsVerify = true }).ToList();
        session.AddDetail(line);
        // Promotions are applied and amounts recalculated before cash is entered, so the 100
        // received is checked against the final total (24 for two units).
        await session.ApplyPromotionsAsync();
        session.RecalcSaleAmounts();
        session.SetCashReceived(100m);
        var checkout = Get<PosCheckoutService>();
        // Payment must be confirmed before VerifyAndSaveOrderAsync saves the order and queues its
        // codes.
        Assert.True(checkout.ConfirmPayment(session, PayType.Cash, string.Empty, 0m, string.Empty));
        var (ok, error) = await checkout.VerifyAndSaveOrderAsync(session);
        Assert.True(ok, error);
        return session.Main.OrderNo;
    }

    [Fact]
    public async Task PosSaleCodes_QueuedAtCheckout_AreUploadedByTheJob_AndTheirStatusConfirmed()
    {
        var (a, b) = (Code(), Code());
        // Both sale codes are reported as children of one package, so the platform treats them as
        // active and the upload can go through.
        platform.ReportPackage(Code(), a, b);
        var orderNo = await PosSaleAsync(a, b);
        Assert.Equal(["pending"], UploadStatuses(orderNo));

        var run = await root.GetRequiredService<TraceUploadProcessor>().UploadAllBillAsync();

        // Both codes belong to one bill, so one upload and one confirmed success are expected.
        Assert.Equal((1, 1), (run.Uploaded, run.ConfirmedSuccess));
        Assert.Equal(["success"], UploadStatuses(orderNo));
        var (status, _, error) = await Get<AliHealthBlazorApiService>().QueryBillStatusAsync(orderNo);
        Assert.Equal((TraceBillStatus.Success, (string?)null), (status, error));
    }

    [Fact]
    public async Task SaleCodes_NoneActiveYet_StayPendingAndAreNotSent()
    {
        // This code is never reported to the platform, so it is not active. The job must skip the
        // bill and leave it pending.
        var orderNo = await SaveOrderCodesAsync(OrderType.Sale, "1", Code());

        var run = await root.GetRequiredService<TraceUploadProcessor>().UploadAllBillAsync();

        Assert.Equal((0, 1), (run.Uploaded, run.Skipped));
        Assert.Equal(["pending"], UploadStatuses(orderNo));
    }

    [Fact]
    public async Task ReceiptParentCode_ChildCodesDownloadedByTheJob()
    {
        var (parent, c1, c2) = (Code(), Code(), Code());
        // The parent goes on a purchase receipt at code level 2. The download job then fetches its
        // two reported children.
        platform.ReportPackage(parent, c1, c2);
        var orderNo = await SaveOrderCodesAsync(OrderType.AtBuyin, "2", parent);

        var run = await root.GetRequiredService<TraceDownloadProcessor>().DownloadAllAsync();

        Assert.Equal((1, 2), (run.Downloaded, run.ChildCodes));
        // The downloaded children are stored under the same order with ParentCode set. Both lists
        // are sorted before comparing because their order is not fixed.
        var children = OrmDb.Instance.Fsql.Select<TradeMoncodeEntity>().Where(m => m.OrderNo == orderNo && m.ParentCode == parent).ToList(m => m.MonCode);
        Assert.Equal(new[] { c1, c2 }.Order(), children.Order());
    }

    [Fact]
    public async Task CodeDetailAndRelation_AsTheCodeDetailDrawerQueriesThem()
    {
        var (parent, child) = (Code(), Code());
        platform.ReportPackage(parent, child);
        var api = Get<AliHealthBlazorApiService>();

        var (detail, error) = await api.QueryCodeDetailAsync(child);
        // The detail is queried for the child code, and the relation for the parent.
        var (relations, relationError) = await api.QueryRelationAsync(parent);

        Assert.Equal((child, "阿莫西林胶囊", "B1", (string?)null), (detail.Code, detail.DrugName, detail.ProduceBatchNo, error));
        Assert.Null(relationError);
        Assert.Contains(Assert.Single(relations).CodeRelationList, r => r.Code == child && r.ParentCode == parent);
        // A code never reported returns no detail and a not-found message in error.
        Assert.Equal("未查询到码信息", (await api.QueryCodeDetailAsync(Code())).error);
    }

    [Fact]
    public async Task SignedRequest_WithTheWrongSecret_IsRefusedByThePlatform()
    {
        var parent = Code();
        platform.ReportPackage(parent, Code());
        // A correct signature first returns active with no error, so the later failure can only
        // come from the secret.
        Assert.Equal((true, (string?)null), await Get<AliHealthBlazorApiService>().QueryCodeActiveAsync(parent));

        // Only the secret is overwritten. The next call is expected to sign with it.
        SaveSettings(new() { ["AlibabaAppSecret"] = "wrong-secret" });
        var (_, error) = await Get<AliHealthBlazorApiService>().QueryCodeActiveAsync(parent);

        // Only the leading characters of the platform's refusal message are asserted.
        Assert.StartsWith("25", error);
    }
}
