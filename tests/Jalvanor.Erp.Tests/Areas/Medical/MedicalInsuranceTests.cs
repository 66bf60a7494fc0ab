/*
 * Runs the normal-mode medical-insurance flows end to end against a local platform process and a
 * fake desktop shell. YbPlatformStandIn starts the stubs/NhsaCatalog program on a free port,
 * publishes catalogue lines to it and reads back the request bodies it received for an interface
 * number. ShellStandIn takes the place of the JS runtime: it records every bridge message and
 * answers it, forwarding YbPost and YbDownLoad to the platform over HTTP. For 2102 it first writes
 * a call log through ShellDataApiController. Before each test, MedicalInsuranceTests builds a
 * service provider and scope from a fresh shell, pushes an audit context, makes sure a user
 * account row exists and saves 黑龙江 settings. The tests then drive IMedicalSiService, DALs or
 * rendered pages, and check the platform's received messages and the stored rows.
 */
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.HeiLongJiang;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Pages.Management.Goods;
using Jalvanor.Erp.Windows.Service.Pages.Pos;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Medical;
using Jalvanor.Erp.Windows.Service.Services.Nhsa;
using Jalvanor.Erp.Windows.Service.Services.SystemContext;
using Melvonor.Mis.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Medical;

/// <summary>The insurance platform stand-in (stubs/NhsaCatalog, POST /yb).</summary>
public sealed class YbPlatformStandIn : IDisposable
{
    /// <summary>
    /// Picked once per instance: the child's --port argument, Url and the tests' direct catalogue
    /// posts all use this value, so they reach the same process.
    /// </summary>
    public int Port { get; } = ChildProgram.FreePort();
    /// <summary>
    /// Owned by this fixture and stopped only by Dispose.
    /// </summary>
    private readonly ChildProgram process;

    /// <summary>
    /// Starts the platform process, then blocks until its port accepts a TCP connection, so the
    /// first test never posts to a port that is not yet listening.
    /// </summary>
    public YbPlatformStandIn()
    {
        process = new ChildProgram("stubs/NhsaCatalog", "NhsaCatalog", new Dictionary<string, string>(), $"--port={Port}");
        // The loop's third clause sleeps 200 ms after each failed attempt. A successful connect
        // breaks out. After 30 seconds the exception filter is false, so the SocketException
        // escapes and the constructor throws instead of polling forever.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            // The connection only proves the port is open and is disposed at once; no request is
            // sent.
            try { using var tcp = new TcpClient("127.0.0.1", Port); break; }
            catch (SocketException) when (DateTime.UtcNow < deadline) { }
        }
    }

    /// <summary>
    /// Base address of all interface traffic. ShellStandIn posts calls here, and the received and
    /// catalogue endpoints are sub-paths of it.
    /// </summary>
    public string Url => $"http://127.0.0.1:{Port}/yb";

    /// <summary>
    /// Returns the JSON array of request bodies the platform holds for one infno. The platform is
    /// shared by every test in the class, so callers either compare counts before and after, filter
    /// by a value they made unique, or take Last() as the call they just made.
    /// </summary>
    public JArray Received(string infno)
    {
        using var http = new HttpClient();
        // Blocks on .Result because every caller is a synchronous assertion step.
        return JArray.Parse(http.GetStringAsync($"{Url}/received?infno={infno}").Result);
    }

    /// <summary>Publishes catalogue lines on the platform (POST /yb/catalogue/{infno}).</summary>
    public void Publish(string infno, params string[] lines)
    {
        // Each argument becomes one newline-separated row of the posted body.
        // EnsureSuccessStatusCode fails the calling test at once when the platform refuses the
        // rows.
        using var http = new HttpClient();
        http.PostAsync($"{Url}/catalogue/{infno}", new StringContent(string.Join("\n", lines))).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Stops the child process. As a class fixture, this runs once after all tests of
    /// MedicalInsuranceTests.
    /// </summary>
    public void Dispose() => process.Dispose();
}

/// <summary>
/// Stands for the desktop shell at the far end of WebViewBridgeService (the web side is complete up to the bridge
/// message): it records each message and answers as the shell's province channel does (YbPostHandler → the
/// channel's Post to the platform over HTTP; for 2102 the channel first writes the call log through
/// api/shell-data/medical/yb-calllog, whose controller calls YbCallLogDal.Insert, and returns the msgid in para).
/// </summary>
public sealed class ShellStandIn(string platformUrl) : IJSRuntime
{
    /// <summary>
    /// Filled in call order with the action name and the parsed payload. Each test builds its own
    /// ShellStandIn, so a test's Single over this list counts only that test's bridge calls.
    /// </summary>
    public List<(string Action, JObject Payload)> Messages { get; } = new();

    /// <summary>POST api/shell-data/medical/yb-calllog with the body the shell's InsertYbCallLogRequest writes (Newtonsoft).</summary>
    public Func<string, ShellApiAck>? PostCallLog { get; set; }

    /// <summary>When set, rewrites the platform's answer (infno, answer) before the channel hands it back.</summary>
    public Func<string, string, string>? Answer { get; set; }

    /// <summary>The services RunNormalMode registers, this shell at the far end of the JS runtime, the signed-in user; the system context read.</summary>
    public ServiceProvider NormalModeServices(ICurrentUser user)
    {
        // Builds the container as normal mode does, with an empty configuration, so every
        // registration comes from Program.AddNormalModeServices.
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        // These come after Program's registrations, so GetRequiredService resolves the user and
        // this shell rather than anything registered earlier. The scoped IJSRuntime factory
        // returns this one instance in every scope, so all bridge traffic from any scope lands in
        // Messages.
        services.AddSingleton<ICurrentUser>(user).AddScoped<IJSRuntime>(_ => this);
        // The cast assumes the registered ISystemContext is a HostedSystemContext; otherwise it
        // throws. Refresh loads the context before any service reads it.
        var root = services.BuildServiceProvider();
        ((HostedSystemContext)root.GetRequiredService<ISystemContext>()).Refresh();
        // The caller owns the provider and must dispose it; MedicalInsuranceTests does so in
        // Dispose.
        return root;
    }

    /// <summary>
    /// Forwards to the token overload with CancellationToken.None, so both IJSRuntime entry points
    /// share one path.
    /// </summary>
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    /// <summary>
    /// Any identifier other than the availability check is treated as a bridge send: args[0] is the
    /// action name and args[1] is the payload as a JSON string. With fewer arguments, the
    /// null-forgiving reads throw.
    /// </summary>
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        // Answering true makes the shell look present before any bridge message is sent.
        if (identifier == "webviewBridge.isAvailable") return ValueTask.FromResult((TValue)(object)true);
        var action = (string)args![0]!;
        var payload = JObject.Parse((string)args[1]!);
        // Recorded before the answer is built, so an action that then throws NotSupportedException
        // still appears in Messages.
        Messages.Add((action, payload));
        // YbInitCardBus and YbPrint echo the caller's ParaJson back unchanged. YbIsEncryption
        // reports no encryption. YbPost and YbDownLoad go to the platform. Any other action
        // throws.
        object result = action == BridgeActions.YbInitCardBus ? new YbInitCardBusBridgeResult { Success = true, ReturnValue = true, ParaJson = (string)payload["ParaJson"]! }
            : action == BridgeActions.YbIsEncryption ? new YbIsEncryptionBridgeResult { Success = true, Result = false }
            : action == BridgeActions.YbPrint ? new YbPrintBridgeResult { Success = true, ParaJson = (string)payload["ParaJson"]! } // the receipt
            : action == BridgeActions.YbPost ? Post(payload)
            : action == BridgeActions.YbDownLoad ? DownLoad(payload) : throw new NotSupportedException(action);
        // The result is serialized into a string and nested as payload inside an outer object, so
        // payload arrives as JSON text, not as a JSON object.
        var answer = JsonConvert.SerializeObject(new { success = true, payload = JsonConvert.SerializeObject(result) });
        // The double cast through object succeeds only when TValue is string or object; any other
        // TValue throws InvalidCastException.
        return ValueTask.FromResult((TValue)(object)answer);
    }

    private YbPostBridgeResult Post(JObject req)
    {
        // The caller's SiInterfaceParameter is rebuilt from ParaJson, so it can be changed here
        // and handed back in the result's ParaJson.
        var para = JsonConvert.DeserializeObject<SiInterfaceParameter>((string)req["ParaJson"]!)!;
        var infno = (string)req["Infno"]!;
        // "H0001" followed by local time to the millisecond, 17 digits in all. Two posts in the
        // same millisecond would share a message id.
        var msgid = "H0001" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        // Copied into para so the caller sees which interface answered.
        para.infno = infno;
        // Only settlement (2102) logs first. If the call-log acknowledgement is not Ok, the
        // exception stops the post before the platform sees the settlement.
        if (infno == "2102")
        {
            // PostCallLog must be set before any 2102 post; MedicalInsuranceTests sets it in its
            // constructor. The row is written with state 1, and the settlement test later expects
            // state 0 once the bill log exists.
            var ack = PostCallLog!(JsonConvert.SerializeObject(new YbcallLog { state = 1, oinfno = infno, omsgid = msgid, psn_no = para.PersonalCode, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }));
            if (!ack.Ok) throw new InvalidOperationException(ack.Error);
            // The logged message id goes back to the caller through ParaJson, so the caller can
            // match the log row.
            para.MSGID = msgid;
        }
        // The platform sees the same msgid that was logged. Its reply bytes are decoded as UTF-8
        // text.
        var answer = Encoding.UTF8.GetString(Send(req, msgid));
        // When Answer is null, or returns null, the platform's own text is passed on. Otherwise
        // the rewritten text replaces it.
        return new YbPostBridgeResult { Success = true, ReturnValue = Answer?.Invoke(infno, answer) ?? answer, ParaJson = JsonConvert.SerializeObject(para) };
    }

    /// <summary>As the HLJ channel's DownLoad: the platform's 9102 answer (the file) is saved, its path is the result.</summary>
    private YbDownLoadBridgeResult DownLoad(JObject req)
    {
        // A fresh message id is used with no call log; only 2102 posts are logged.
        var content = Send(req, "H0001" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        // The Guid in N format (32 hex digits) gives every download its own file, so repeated
        // downloads never overwrite each other.
        var path = Path.Combine(Path.GetTempPath(), $"ybdload_{Guid.NewGuid():N}.txt");
        File.WriteAllBytes(path, content);
        // ReturnValue is true only when the platform sent at least one byte. ParaJson is echoed
        // unchanged.
        return new YbDownLoadBridgeResult { Success = true, ReturnValue = content.Length > 0, Result = path, ParaJson = (string)req["ParaJson"]! };
    }

    private byte[] Send(JObject req, string msgid)
    {
        // Request fields map onto the platform's envelope. InputJson is set as a string value,
        // exactly as the service wrote it, not as a parsed object.
        var body = new JObject { ["infno"] = (string)req["Infno"], ["msgid"] = msgid, ["sign_no"] = (string)req["SignNo"], ["insuplc_admdvs"] = (string)req["InsuplcAdmdvs"], ["input"] = (string)req["InputJson"] };
        using var http = new HttpClient();
        // Blocks on both .Result calls. The response bytes are returned whatever the status code,
        // so an error body comes back to the caller as the answer.
        return http.PostAsync(platformUrl, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsByteArrayAsync().Result;
    }
}

/// <summary>The medical insurance jobs (sign-in, settlement and reversal, uploads, catalogue downloads) through the services RunNormalMode registers, the insurance settings saved as the settings page saves them.</summary>
[Collection("SalesSideDb")]
public sealed class MedicalInsuranceTests : IClassFixture<YbPlatformStandIn>, IDisposable
{
    /// <summary>
    /// Collection fixture shared with the other SalesSideDb tests, which run apart from this class.
    /// </summary>
    private readonly SalesSideDb db;
    /// <summary>
    /// Class fixture: one platform process serves every test here, so its received lists grow
    /// across tests.
    /// </summary>
    private readonly YbPlatformStandIn platform;
    /// <summary>
    /// Built fresh per test, so Messages, Answer and PostCallLog start empty.
    /// </summary>
    private readonly ShellStandIn shell;
    private readonly ServiceProvider root;
    /// <summary>
    /// Every Get&lt;T&gt; resolves from this scope, so a scoped service is the same instance across
    /// one test.
    /// </summary>
    private readonly IServiceScope scope;
    /// <summary>
    /// Handle returned by AmbientAuditContext.Push; disposing it pops the context.
    /// </summary>
    private readonly IDisposable audit;

    public MedicalInsuranceTests(SalesSideDb db, YbPlatformStandIn platform)
    {
        (this.db, this.platform) = (db, platform);
        // The shell posts to the shared platform URL, so bridge calls and the Received checks meet
        // at the same process.
        shell = new ShellStandIn(platform.Url);
        root = shell.NormalModeServices(db.User);
        scope = root.CreateScope();
        // The call log reaches the controller bound with the program's JSON options, as model binding reads the body.
        var json = root.GetRequiredService<Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Mvc.JsonOptions>>().Value.JsonSerializerOptions;
        // Each call builds a new controller from the test scope and passes the body deserialized
        // as a JsonElement with the program's options. It returns the action's Value, which holds
        // the ShellApiAck only when the action answers with a value.
        shell.PostCallLog = body => ActivatorUtilities.CreateInstance<ShellDataApiController>(scope.ServiceProvider)
            .InsertYbCallLog(System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement?>(body, json)).Value!;
        // Pushed for the whole test so every write made through the services runs under the user's
        // audit context; Dispose pops it first.
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        var fsql = OrmDb.Instance.Fsql;
        // Checked before inserting, so the shared database keeps a single account row for the user
        // however many test instances run.
        if (!fsql.Select<UserAccountEntity>().Where(u => u.UserCode == db.User.UserCode).Any())
            fsql.Insert(new UserAccountEntity { UserCode = db.User.UserCode, UserName = db.User.UserName, TenantId = db.TenantId }).ExecuteAffrows();
        // Every test starts from 黑龙江; the first fact checks that this area selects
        // HeiLongJiangSiService. Tests needing another area save over these keys.
        SaveSettings(new() { ["YbAreaName"] = "黑龙江", ["MedicalInstitutionID"] = "H23010000001", ["CountryMdtrtareaAdmvs"] = "230100" });
    }

    public void Dispose()
    {
        // Disposed in reverse order of creation: the audit context is popped, then the scope's
        // services are disposed, then the root that created the scope.
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// Throws when T is not registered. Scoped services resolve to the same instance for the whole
    /// test.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A cash sale at the till (PosMain → PosCheckout) of goods put in with their batch; saving it queues the bill for
    /// reporting. Its order number.
    /// </summary>
    internal static async Task<string> CashSaleAsync(IServiceProvider services, string terminal, GoodsBaseinfoEntity goods, GoodsBatchEntity batch)
    {
        // Upsert keyed on the entity, so a goods row a page saved earlier is not inserted twice.
        OrmDb.Instance.Fsql.InsertOrUpdate<GoodsBaseinfoEntity>().SetSource(goods).ExecuteAffrows(); // a goods item already saved stays as it is
        // The batch is always inserted, so each call needs a new batch Id; both callers pass
        // Guid.NewGuid().
        OrmDb.Instance.Fsql.Insert(batch).ExecuteAffrows();
        // The terminal is set before the transaction opens. Each test passes its own terminal code
        // (POS-YB, POS-YB42).
        services.GetRequiredService<IPosTerminalContext>().Set(terminal, "test-machine");
        var session = services.GetRequiredService<PosSaleSessionService>();
        // Creates session.Main; the detail built next takes its OrderNo, hence the null-forgiving
        // read.
        await session.NewTransactionAsync();
        session.AddDetail(services.GetRequiredService<PosCartService>().BuildSaleDetail(goods, batch, false, null, session.Main!.OrderNo, null, null));
        // Totals are recalculated before the cash is set, so the cash is compared with the line
        // just added.
        session.RecalcSaleAmounts();
        // 20 is more than the unit price of either caller's goods (12 and 9).
        session.SetCashReceived(20m);
        var checkout = services.GetRequiredService<PosCheckoutService>();
        // Cash payment with no extra references or amounts; a refusal fails the test here rather
        // than at save.
        Assert.True(checkout.ConfirmPayment(session, PayType.Cash, string.Empty, 0m, string.Empty));
        var (saved, error) = await checkout.VerifyAndSaveOrderAsync(session);
        // The save's error text is the assertion message, so a failed save shows its reason.
        Assert.True(saved, error);
        // Runs only after a successful save, following the till's order: confirm payment, save,
        // post-sale processing.
        checkout.PostSaleProcessing(session);
        // The order number of the sale just completed; callers look up its upload queue row and
        // platform message by it.
        return session.LastCompletedOrderNo;
    }

    /// <summary>Saved as MedicalInsuranceSettings saves them, then read again by the program's system context.</summary>
    private void SaveSettings(Dictionary<string, string> values)
    {
        // Written per tenant through the same ProgramSettings path the settings page uses; only
        // the keys given are passed.
        ProgramSettings.Save(scope.ServiceProvider, db.TenantId, values);
        // Reloads the context's settings, so services resolved afterwards in this scope see the
        // new values without a rebuilt provider.
        Get<ISystemContext>().RefreshSettings();
    }

    [Fact]
    public void Saved_area_chooses_the_province_service_and_an_empty_one_the_not_configured()
    {
        // The constructor's 黑龙江 setting is in force here.
        Assert.IsType<HeiLongJiangSiService>(Get<IMedicalSiServiceFactory>().Create());
        // Every area the page's 医保区域 list offers (the tenant's "YbArea" data, seeded) chooses a province service.
        var offered = Get<DatalibDal>().GetDatalibByType(db.TenantId, "YbArea").Select(a => a.Code).ToList();
        // The seeded list and its order are part of the check; an added or reordered area fails
        // it.
        Assert.Equal(new[] { "黑龙江", "甘肃", "新疆兵团", "重庆", "四川" }, offered);
        foreach (var area in offered)
        {
            // Only YbAreaName changes for each area; the factory is asked again after every save.
            SaveSettings(new() { ["YbAreaName"] = area });
            Assert.IsNotType<NotConfiguredMedicalSiService>(Get<IMedicalSiServiceFactory>().Create());
        }

        // An empty area name is the one case expected to fall back to
        // NotConfiguredMedicalSiService.
        SaveSettings(new() { ["YbAreaName"] = "" });
        Assert.IsType<NotConfiguredMedicalSiService>(Get<IMedicalSiServiceFactory>().Create());
    }

    [Fact]
    public void Sign_in_9001_goes_out_as_a_bridge_message_and_keeps_the_platforms_sign_no_until_sign_out_9002()
    {
        var para = new SiInterfaceParameter();
        // Taken before the call because the shared platform's 9001 list already holds earlier
        // tests' sign-ins.
        var before = platform.Received("9001").Count;
        // Login returns the sign_no and reports failure through para.Error, which is why Error is
        // checked rather than an exception.
        var signNo = Get<IMedicalSiService>().Login(ref para);

        // A null Error counts as success, just like an empty one.
        Assert.Equal("", para.Error ?? "");
        // Single proves the sign-in produced exactly one YbPost bridge message in this test.
        var post = shell.Messages.Single(m => m.Action == BridgeActions.YbPost).Payload;
        Assert.Equal("9001", (string)post["Infno"]!);
        // InputJson travels as a string inside the payload, so it is parsed separately to reach
        // signIn.opter_no.
        Assert.Equal(db.User.UserCode, (string)JObject.Parse((string)post["InputJson"]!)["signIn"]!["opter_no"]!);
        Assert.Equal(before + 1, platform.Received("9001").Count);
        Assert.False(string.IsNullOrEmpty(signNo));
        // The returned sign_no is also the one stored for the user by YbSignInDal.
        Assert.Equal(signNo, Get<YbSignInDal>().GetUserByCode(db.User.UserCode).SignNo);

        // 签退 (9002) with that sign_no, as YbPage9001 sends it; the platform ends a sign-in once.
        SiInterfaceParameter SignOut()
        {
            // The page sends infno 9001 with the sign_no; Logout is expected to put 9002 on the
            // wire, as the next check reads.
            var off = new SiInterfaceParameter();
            (off.Input.infno, off.Input.sign_no) = ("9001", signNo);
            Get<IMedicalSiService>().Logout(ref off);
            return off;
        }
        Assert.Equal("", SignOut().Error ?? "");
        // Confirms the platform received the same sign_no in signOut.
        Assert.Equal(signNo, (string)platform.Received("9002").Last()["input"]!["signOut"]!["sign_no"]!);
        // The same sign_no a second time must come back as an error.
        Assert.False(string.IsNullOrEmpty(SignOut().Error));
    }

    [Fact]
    public void The_100001_query_sends_the_person_visit_and_settlement_ids_and_reports_an_answer_without_items()
    {
        // As YbPage100001's 查询 prepares it.
        var para = new SiInterfaceParameter();
        // GetInformationRoute dispatches on Input.infno, so this alone selects the 100001 query.
        para.Input.infno = "100001";
        (para.Person.PersonalCode, para.Settlement.HospitalNumber, para.Settlement.SettlementNumber) = ("P230100006", "MD0001", "ST0001");
        Get<IMedicalSiService>().GetInformationRoute(ref para);

        Assert.Equal("100001", (string)shell.Messages.Single(m => m.Action == BridgeActions.YbPost).Payload["Infno"]!);
        var sent = platform.Received("100001").Last()["input"]!["data"]!;
        // The outgoing field names are mixed case (psn_No, mdtrt_Id, setl_Id); the check reads
        // them exactly as sent.
        Assert.Equal(("P230100006", "MD0001", "ST0001"), ((string)sent["psn_No"]!, (string)sent["mdtrt_Id"]!, (string)sent["setl_Id"]!));
        Assert.Contains("医保接口返回信息异常", para.Output.Error); // the stand-in answers an empty object, not the item list
    }

    [Fact]
    public void Settlement_and_its_reversal_are_kept_in_the_call_log_and_bill_log()
    {
        var si = Get<IMedicalSiService>();
        // "XS" plus the time to the millisecond keeps sale numbers apart between tests on the
        // shared database within one day.
        var saleNo = "XS" + DateTime.Now.ToString("HHmmssfff");
        var para = new SiInterfaceParameter { SaleNo = saleNo, PersonalCode = "P230100001", Name = "张三", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() }; // as PosYbSettlementHandler prepares it
        // One line of 12.5 × 2, so the settlement total is 25.00.
        para.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G1", ProjectCode = "XA01", SalePrice = 12.5m, Quantity = 2 } };

        // Goes out as 2102 through the shell, which writes the call log before posting.
        si.CalcSaleDrugAmount(ref para);

        Assert.Equal("", para.Error ?? "");
        // The last argument selects the row: 0 reads the settlement row, 1 the reversal row.
        var bill = Get<YbBillLogDal>().Get(saleNo, para.SettlementNumber, 0);
        // 12.5 × 2 = 25, stored as text with two decimals.
        Assert.Equal("25.00", bill.medfee_sumamt);
        Assert.Equal("P230100001", bill.psn_no);
        // The newest 2102 log by Time; the collection runs these tests one at a time, so no other
        // settlement lands in between.
        var call = OrmDb.Instance.Fsql.Select<YbcalllogEntity>().Where(c => c.Oinfno == "2102").OrderByDescending(c => c.Time).First();
        Assert.Equal(0, call.State); // marked handled once the bill log is written

        // Names the settlement and visit returned by the settlement call, with the person.
        var undo = new SiInterfaceParameter { SaleNo = saleNo, SettlementNumber = para.SettlementNumber, HospitalNumber = para.HospitalNumber, PersonalCode = para.PersonalCode };
        si.CalcSaleDrugAmountUnDo(ref undo);

        var reversal = Get<YbBillLogDal>().Get(saleNo, para.SettlementNumber, 1);
        // The reversal row mirrors the settlement with a negative total.
        Assert.Equal("-25.00", reversal.medfee_sumamt);
        Assert.Equal("P230100001", reversal.psn_no);
        // The platform reverses a settlement once: a second reversal is refused and nothing more is written.
        var again = new SiInterfaceParameter { SaleNo = saleNo, SettlementNumber = para.SettlementNumber, HospitalNumber = para.HospitalNumber };
        // Assert.Throws needs exactly System.Exception, not a subclass.
        Assert.Throws<Exception>(() => si.CalcSaleDrugAmountUnDo(ref again));
    }

    [Fact]
    public void A_settlement_answered_without_an_account_payment_is_kept_in_the_bill_log_and_reprints()
    {
        var si = Get<IMedicalSiService>();
        // acct_pay is left out of the 2102 answer (no personal account paid).
        shell.Answer = (infno, answer) => { var j = JObject.Parse(answer); if (infno == "2102") ((JObject)j["output"]!["setlinfo"]!).Remove("acct_pay"); return j.ToString(); };
        var para = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100007", Name = "孙八", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        // One line of 4 × 1, so the total is 4.00.
        para.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G7", ProjectCode = "XA07", SalePrice = 4m, Quantity = 1 } };

        si.CalcSaleDrugAmount(ref para);

        // With acct_pay missing, the settlement succeeds and Grzhzf on the print model is 0.
        Assert.Equal(("", 0m), (para.Error ?? "", para.PrintModel.Grzhzf));
        Assert.Equal("4.00", Get<YbBillLogDal>().Get(para.SaleNo, para.SettlementNumber, 0).medfee_sumamt);
        // 重打小票 reads the stored answer again.
        var reprint = new SiInterfaceParameter { SaleNo = para.SaleNo };
        // Only SaleNo is given; the stored answer must still produce Grzhzf 0 when read again.
        si.RePrint(ref reprint);
        Assert.Equal(("", 0m), (reprint.Error ?? "", reprint.PrintModel.Grzhzf));
    }

    [Fact]
    public void A_manual_reversal_2601_voids_the_settlement_once_and_logs_it()
    {
        var si = Get<IMedicalSiService>();
        var sale = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100003", Name = "王五", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        sale.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G3", ProjectCode = "XA03", SalePrice = 6m, Quantity = 1 } };
        // A 6 × 1 sale, so the reversal log should carry 6.00.
        si.CalcSaleDrugAmount(ref sale);
        // The settlement row's medins_setl_id is the message id the manual reversal names.
        var msgid = Get<YbBillLogDal>().Get(sale.SaleNo, sale.SettlementNumber, 0).medins_setl_id;

        // The archive's 手工冲正 form: original infno, message id and person number.
        SiInterfaceParameter Reverse()
        {
            var para = new SiInterfaceParameter { infno = "2102", MSGID = msgid, PersonalCode = "P230100003" };
            // ReversalTransaction reports the platform's answer in para.Error.
            si.ReversalTransaction(ref para);
            return para;
        }
        Assert.Equal("", Reverse().Error ?? "");
        var log = OrmDb.Instance.Fsql.Select<YbChongzhengLogEntity>().Where(l => l.omsgid == msgid).ToList();
        // Exactly one reversal log row for the message, with the settled total and person.
        Assert.Equal(("6.00", "P230100003"), (Assert.Single(log).medfee_sumamt, log[0].psn_no));
        // After a manual reversal the settlement row's YbProofState is 3.
        Assert.Equal(3, Get<YbBillLogDal>().Get(sale.SaleNo, sale.SettlementNumber, 0).YbProofState);

        Assert.Contains("已冲正", Reverse().Error); // the platform reverses a message once
        // The refused second reversal writes no further log row.
        Assert.Single(OrmDb.Instance.Fsql.Select<YbChongzhengLogEntity>().Where(l => l.omsgid == msgid).ToList());
    }

    [Fact]
    public void The_trade_archive_finds_the_visit_settlement_and_fee_lines_on_the_platform()
    {
        var si = Get<IMedicalSiService>();
        var sale = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100004", Name = "赵六", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        sale.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G4", ProjectCode = "XA04", SalePrice = 9.5m, Quantity = 2 } };
        // 9.5 × 2 = 19.00, the total the settlement queries expect.
        si.CalcSaleDrugAmount(ref sale);
        var bill = Get<YbBillLogDal>().Get(sale.SaleNo, sale.SettlementNumber, 0);

        // 就诊信息 (5201) by person and day, as YbPosTradeArchivePage asks.
        var visits = new SiInterfaceParameter { PersonalCode = "P230100004" };
        (visits.Input.infno, visits.TimeRange.StartTime, visits.TimeRange.EndTime) = ("5201", DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1));
        si.MedicalInfoQuery(ref visits);
        // Exactly one visit comes back for the person and day, and it is the one the settlement
        // created.
        Assert.Equal(bill.mdtrt_id, ((mdtrtinfo)Assert.Single(visits.listObject)).mdtrt_id);

        // 结算信息, standard (5203) and the province's own (5260), and 费用明细 (5204), by visit and settlement.
        SiInterfaceParameter Query(string infno, bool standard)
        {
            // The standard query names the settlement id. The province query leaves
            // SettlementNumber empty and sets IsStandard false, so it is found by visit only.
            var para = new SiInterfaceParameter { PersonalCode = "P230100004", HospitalNumber = bill.mdtrt_id, SettlementNumber = standard ? bill.setl_id : "", IsStandard = standard };
            para.Input.infno = infno;
            return para;
        }
        var standard = Query("5203", true);
        si.SettlementInfoQuery(ref standard);
        // Obj is formatted with two decimals so the 19 settled matches "19.00".
        Assert.Equal(("", "19.00"), (standard.Error ?? "", ((setlinfo)standard.Obj).medfee_sumamt.ToString("0.00")));
        var regional = Query("15203", false);
        si.SettlementInfoQuery(ref regional);
        // The province query answers a list, whose single entry carries the settlement id.
        Assert.Equal(bill.setl_id, ((setlinfo_15203)Assert.Single(regional.listObject)).setl_id);
        var fees = Query("5204", true);
        si.CostDetailQuery(ref fees);
        var line = (DtoResult_5204)Assert.Single(fees.listObject);
        // A single fee line with the project code and its 19.00 sum.
        Assert.Equal(("XA04", 19.00m), (line.hilist_code, line.det_item_fee_sumamt));
    }

    [Fact]
    public void The_visit_query_5201_by_visit_and_settlement_number_finds_the_visit()
    {
        var si = Get<IMedicalSiService>();
        var sale = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100008", Name = "周九", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        sale.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G8", ProjectCode = "XA08", SalePrice = 5m, Quantity = 1 } };
        si.CalcSaleDrugAmount(ref sale);
        var bill = Get<YbBillLogDal>().Get(sale.SaleNo, sale.SettlementNumber, 0);

        // Unlike the archive test, this visit query also names the visit and settlement numbers.
        var visits = new SiInterfaceParameter { PersonalCode = "P230100008", HospitalNumber = bill.mdtrt_id, SettlementNumber = bill.setl_id };
        (visits.Input.infno, visits.TimeRange.StartTime, visits.TimeRange.EndTime) = ("5201", DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1));
        si.MedicalInfoQuery(ref visits);

        // The outgoing 5201 carries the visit id given in HospitalNumber.
        Assert.Equal(bill.mdtrt_id, (string)platform.Received("5201").Last()["input"]!["data"]!["mdtrt_id"]!);
        Assert.Equal(bill.mdtrt_id, ((mdtrtinfo)Assert.Single(visits.listObject)).mdtrt_id);
    }

    [Fact]
    public void The_interface_test_page_posts_a_code_as_typed_and_cancels_a_settlement_once()
    {
        var si = Get<IMedicalSiService>();
        // med_type 14, where the other sales use 41; the comment below gives the reason.
        var sale = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100005", Name = "钱七", mdtrt_cert_type = "01", insutype = "310", med_type = "14", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        sale.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G5", ProjectCode = "XA05", SalePrice = 3m, Quantity = 1 } };
        si.CalcSaleDrugAmount(ref sale);
        var bill = Get<YbBillLogDal>().Get(sale.SaleNo, sale.SettlementNumber, 0);

        // 统一接口调用: the typed input goes out as it is, the answer comes back as text.
        var typed = si.DebugPostByInput("5203", JsonConvert.SerializeObject(new { data = new { setl_id = bill.setl_id, psn_no = "P230100005" } }), "", "");
        // 3 × 1 = 3.00 in the 5203 answer.
        Assert.Equal("3.00", (string)JObject.Parse(typed)["output"]!["setlinfo"]!["medfee_sumamt"]!);

        // 撤销结算 (2103) by settlement id: done once, then the platform's refusal is shown. (A 门诊慢特病 visit, cleared apart
        // from the 药店购药 the settlement centre's test reconciles: this cancel is not on the local books.)
        Assert.DoesNotContain("【错误】", si.DebugCancelSettlement2103(bill.setl_id, bill.mdtrt_id, "P230100005", "", ""));
        Assert.Contains("已撤销", si.DebugCancelSettlement2103(bill.setl_id, bill.mdtrt_id, "P230100005", "", ""));
    }

    [Fact]
    public void The_settlement_centre_reconciles_with_the_platform_and_applies_for_clearing()
    {
        var si = Get<IMedicalSiService>();
        // This sale also sets insuplc_admdvs, and at 8 × 3 it adds 24 to the month's type-41
        // bills.
        var sale = new SiInterfaceParameter { SaleNo = "XS" + DateTime.Now.ToString("HHmmssfff"), PersonalCode = "P230100002", Name = "李四", insuplc_admdvs = "230102", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() };
        sale.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G2", ProjectCode = "XA02", SalePrice = 8m, Quantity = 3 } };
        si.CalcSaleDrugAmount(ref sale);
        Assert.Equal("", sale.Error ?? "");

        // 对总账, as the page's row for clearing type 41 under 230100 (all insurance types): the month's bills it holds.
        var (start, end) = (new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today.AddDays(1).AddSeconds(-1));
        // The month's bills as the page reads them, kept to clearing type 41.
        var bills = Get<YbReconciliationDal>().ListBillLogsForReconciliation(start, end, string.Empty, false).Where(b => b.clr_type == "41").ToList();
        SiInterfaceParameter Reconcile(IEnumerable<YbBillLogEntity> sent)
        {
            // Only the period, clearing type and area code go in the query; the compared sums come
            // from the bills passed in.
            var para = new SiInterfaceParameter();
            (para.Input.infno, para.TimeRange.StartTime, para.TimeRange.EndTime, para.Settlement.ClrType, para.Person.SBJBJG) = ("3201", start, end, "41", "230100");
            // Only the four amounts each bill carries are sent.
            para.Output.YbBillLog = sent.Select(b => new YbBillLog { medfee_sumamt = b.medfee_sumamt, fund_pay_sumamt = b.fund_pay_sumamt, acct_pay = b.acct_pay, cash_payamt = b.cash_payamt }).ToList();
            // GetReconciliationPrice puts a list of stmtinfo in Output.Obj.
            si.GetReconciliationPrice(ref para);
            return para;
        }
        var balanced = Reconcile(bills);
        // stmt_rslt "0" means the sums agree, so this call is expected to have one entry.
        Assert.Equal(("", "0"), (balanced.Error ?? "", ((List<stmtinfo>)balanced.Output.Obj).Single().stmt_rslt));
        // The sale above guarantees at least one type-41 bill, so Skip(1) always drops a bill the
        // platform holds and the result turns to "1".
        Assert.Equal("1", ((List<stmtinfo>)Reconcile(bills.Skip(1)).Output.Obj).Single().stmt_rslt); // a bill the platform holds is missing

        // 提交清算申请 for the pending group, as the page hands it on; the group is then covered and leaves the list.
        var group = Get<YbReconciliationDal>().ListPendingGroupedByClrType(start, end, "2301").Single(g => g.ClrType == "41");
        // Carries the group's clearing type, period and visit count, with its summed amounts
        // below.
        var apply = new SiInterfaceParameter();
        (apply.Settlement.ClrType, apply.TimeRange.StartTime, apply.TimeRange.EndTime, apply.Output.recordCounts) = ("41", start, end, group.Psntime);
        // The group's decimal sums are passed as strings, as the page hands them on.
        apply.Output.YbBillLog = new() { new YbBillLog { medfee_sumamt = group.MedfeeSumamt.ToString(), fund_pay_sumamt = group.FundAppySum.ToString(), acct_pay = group.AcctPay.ToString(), cash_payamt = group.CashPayamt.ToString() } };
        // LiquidationApplication sends 3203 and sets apply.clr_appy_evt_id, which the next query
        // reads.
        si.LiquidationApplication(ref apply);

        Assert.Equal("", apply.Error ?? "");
        var stored = OrmDb.Instance.Fsql.Select<YbLiquidationApplyEntity>().Where(a => a.clr_appy_evt_id == apply.clr_appy_evt_id).First();
        // The stored application keeps the group's total and visit count and is not undone.
        Assert.Equal((group.MedfeeSumamt, group.Psntime.ToString(), false), (stored.medfee_sumamt, stored.psntime, stored.is_undo));
        // The amount the platform received equals the group total.
        Assert.Equal(group.MedfeeSumamt, (decimal)platform.Received("3203").Last()["input"]!["data"]!["medfee_sumamt"]!);
        // Once applied, the type-41 group is no longer listed as pending.
        Assert.DoesNotContain(Get<YbReconciliationDal>().ListPendingGroupedByClrType(start, end, "2301"), g => g.ClrType == "41");
    }

    [Fact]
    public async Task A_sale_of_insured_goods_is_queued_and_YiBaoJob_uploads_it_after_signing_in()
    {
        // Reporting as the HLJ report service needs it: the area's config row and the switches (sale records only).
        await Get<YbReportConfigDal>().SaveAsync(new YbReportConfigEntity { AreaCode = "HLJ", AreaName = "黑龙江", Enabled = true, Url = platform.Url, AppSecret = "0123456789abcdef" });
        // Turns on reporting, automatic reporting and sale records, and only those switches.
        SaveSettings(new() { ["YbReportEnabled"] = "1", ["YbReportAutoEnabled"] = "1", ["YbReportEnableSale"] = "1" });
        // A random code between Y10000 and Y99999 keeps this goods row apart from other runs.
        var code = "Y" + Random.Shared.Next(10000, 99999);
        // The MedicalInsuranceCode makes the goods insured, so the sale is queued for reporting.
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒",
            GoodType = GoodsType.XiYao, SalePrice = 12m, StockQuantity = 5, MedicalInsuranceCode = "XJ01CAA040A001010104463" };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = 5,
            CostPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };

        var orderNo = await CashSaleAsync(scope.ServiceProvider, "POS-YB", goods, batch);
        // The queue row is found by the order number and the Sale report type.
        var queued = OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.BillCode == orderNo && q.ReportType == YbReportType.Sale).First();
        Assert.Equal("pending", queued.UploadStatus);

        // The job is built from the test scope and run once, directly, with null! as its execution
        // context.
        await ActivatorUtilities.CreateInstance<YiBaoJob>(scope.ServiceProvider).Execute(null!);

        Assert.Equal("success", OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.Id == queued.Id).First().UploadStatus);
        // Filtered by order number because the shared platform holds other tests' 3505 messages;
        // exactly one must match.
        var sent = Assert.Single(platform.Received("3505"), m => (string?)m["input"]!["selinfo"]!["rtal_docno"] == orderNo);
        Assert.Equal(("XJ01CAA040A001010104463", code, "1", "2"), ((string)sent["input"]!["selinfo"]!["med_list_codg"]!, (string)sent["input"]!["selinfo"]!["fixmedins_hilist_id"]!,
            (string)sent["input"]!["selinfo"]!["sel_retn_cnt"]!, (string)sent["input"]!["selinfo"]!["mdtrt_setl_type"]!));
        Assert.False(string.IsNullOrEmpty((string?)sent["sign_no"])); // the sign_no the platform's 9001 reply issued

        // The stock trace archive's 销售 tab (3511) then lists the sale the platform holds for the goods item.
        var query = new SiInterfaceParameter { GoodCode = code };
        (query.Input.infno, query.TimeRange.StartTime, query.TimeRange.EndTime) = ("3511", DateTime.Today, DateTime.Today.AddDays(1));
        // The 3511 query by goods code over today.
        Get<IMedicalSiService>().SellInfoQuery(ref query);
        Assert.Equal("", query.Error ?? "");
        var row = (DtoOutput_3511)Assert.Single(query.listObject);
        // medinsListCodg holds the goods code, medListCodg the insurance code, and the count is 1.
        Assert.Equal((code, "XJ01CAA040A001010104463", 1m), (row.medinsListCodg, row.medListCodg, row.selRetnCnt));
    }

    /// <summary>
    /// Hosts page renders over the same database and normal-mode services.
    /// </summary>
    private sealed class PageHost(SalesSideDb db) : NormalModePageContext(db);

    [Fact]
    public async Task Goods_given_a_医保代码_on_the_goods_page_are_sold_as_insured_and_reported_3505()
    {
        await Get<YbReportConfigDal>().SaveAsync(new YbReportConfigEntity { AreaCode = "HLJ", AreaName = "黑龙江", Enabled = true, Url = platform.Url, AppSecret = "0123456789abcdef" });
        // Unlike the YiBaoJob test, automatic reporting stays off; the upload is started by hand
        // below.
        SaveSettings(new() { ["YbReportEnabled"] = "1", ["YbReportEnableSale"] = "1" });
        var dal = Get<GoodsBaseinfoDal>();
        var id = Guid.NewGuid();
        // The goods row starts with no insurance code; the page adds one.
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { Id = id, TenantId = db.TenantId, GoodCode = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId }), GoodName = "氨咖黄敏胶囊",
            Aprvno = "国药准字H44023594", Factory = "广州白云山", Spec = "24粒", Dosform = "胶囊剂", Unit = "盒", GoodType = GoodsType.XiYao, SalePrice = 9m, StockQuantity = 3 });
        // GoodsEdit: 医保信息 tab, 医保代码, 保存.
        using (var host = new PageHost(db))
        {
            var page = host.Render<GoodsEdit>(p => p.Add(e => e.Id, id));
            // The page loads asynchronously, so the tab button is waited for before clicking.
            page.WaitForState(() => page.FindAll("button").Any(b => b.TextContent == "医保信息"));
            page.FindAll("button").Single(b => b.TextContent == "医保信息").Click();
            var box = page.WaitForElement("input[placeholder='请输入医保代码']");
            // Input and Change both fire, so the value reaches the bound field whichever event the
            // box binds to.
            box.Input("XR05XAA052E001010104212");
            box.Change("XR05XAA052E001010104212");
            await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());
        }

        // Read back by id so the code saved through the page is on the goods given to the sale.
        var goods = dal.GetGoodsBaseinfoById(id); // as the POS search finds it
        var orderNo = await CashSaleAsync(scope.ServiceProvider, "POS-YB42", goods, new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods.GoodCode,
            BatchNo = "B" + goods.GoodCode, StockQuantity = 3, CostPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) });
        // With the true argument, the upload runs at once even though automatic reporting is off.
        await Get<Jalvanor.Erp.Windows.Service.Services.DataCollection.IMedicalDataCollectionService>().AutoUploadAsync(true); // 进销存上报 → 立即上报

        var sent = Assert.Single(platform.Received("3505"), m => (string?)m["input"]!["selinfo"]!["rtal_docno"] == orderNo);
        // The reported code is the one typed on the page.
        Assert.Equal("XR05XAA052E001010104212", (string)sent["input"]!["selinfo"]!["med_list_codg"]!);
    }

    [Fact]
    public async Task 同步医保_on_the_drug_and_device_pages_lists_the_catalogue_entry_of_the_goods_type()
    {
        // The catalogue (stubs/NhsaCatalog, POST /catalogue) holds an entry of each type, typed as the drawers default to.
        var tag = Guid.NewGuid().ToString("N")[..8];
        // Each pair holds the enum value searched with and the name the catalogue entry is typed
        // with.
        var types = new[] { (GoodsType.XiYao, "XiYao"), (GoodsType.YiLiaoQiXie, "YiLiaoQiXie") };
        // A fresh 8-hex-digit tag makes these entries the only ones the keyword finds.
        using (var http = new HttpClient())
            (await http.PostAsJsonAsync($"http://127.0.0.1:{platform.Port}/catalogue", types.Select(t => new MedicalInsuranceLookupResult
                { MedicalInsuranceCode = t.Item2 + tag, MedicalInsuranceName = "目录" + tag, GoodType = t.Item2 }))).EnsureSuccessStatusCode();
        // Set process-wide, so NhsaLookupService addresses the platform process.
        Environment.SetEnvironmentVariable("QWX_NHSA_URL", $"http://127.0.0.1:{platform.Port}");

        // GoodsEdit (药品) and GoodsEditQixie (器械) open their drawer with form.GoodType.ToString(); the drawer searches with it.
        foreach (var (type, name) in types)
        {
            // GoodType is sent as the enum's ToString(), as the drawers do.
            var found = await Get<NhsaLookupService>().SearchAsync(new MedicalInsuranceLookupInput { Keyword = tag, GoodType = type.ToString() });
            // Exactly one entry comes back per type, so the search keeps the other type's entry
            // out.
            Assert.Equal(name + tag, Assert.Single(found.List).MedicalInsuranceCode);
        }
    }

    [Fact]
    public async Task 选择_in_the_device_pages_同步医保_drawer_shows_the_comparison_at_once()
    {
        // The tag makes this the only catalogue entry the page can list.
        var tag = Guid.NewGuid().ToString("N")[..8];
        using (var http = new HttpClient())
            (await http.PostAsJsonAsync($"http://127.0.0.1:{platform.Port}/catalogue", new[] { new MedicalInsuranceLookupResult
                { MedicalInsuranceCode = "C" + tag, MedicalInsuranceName = "器械" + tag, GoodType = "YiLiaoQiXie" } })).EnsureSuccessStatusCode();
        Environment.SetEnvironmentVariable("QWX_NHSA_URL", $"http://127.0.0.1:{platform.Port}");

        // GoodsEditQixie: 器械名称, 医保信息 tab, 同步医保, then 选择 on the listed entry.
        using var host = new PageHost(db);
        // Any DomRect call gets an empty rect, so the type Select can render.
        host.JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new()); // the type Select measures itself
        // No Id is given, so the page opens for a new device.
        var page = host.Render<GoodsEditQixie>();
        // Each element is found and used in one renderer turn, as the page re-renders while it loads.
        Task Act(string selector, Func<AngleSharp.Dom.IElement, bool> pick, Action<AngleSharp.Dom.IElement> act)
        {
            // Waits until a matching element exists, then finds it again inside the dispatcher
            // call, so the element acted on belongs to the current render.
            page.WaitForState(() => page.FindAll(selector).Any(pick));
            return page.InvokeAsync(() => act(page.FindAll(selector).First(pick)));
        }
        // The name is typed and committed first, as the sync drawer searches with it.
        await Act("input[placeholder='请输入器械名称']", _ => true, e => e.Input("器械" + tag));
        await Act("input[placeholder='请输入器械名称']", _ => true, e => e.Change("器械" + tag));
        await Act("button", b => b.TextContent == "医保信息", e => e.Click());
        await Act("button", b => b.TextContent.Trim() == "同步医保", e => e.Click());
        await Act("a", a => a.TextContent == "选择", e => e.Click());
        // The comparison shows the chosen entry's code straight after 选择.
        Assert.Contains("C" + tag, page.Find(".mi-confirm-src").TextContent);
    }

    [Fact]
    public void 全部匹配_marks_the_unmatched_goods_with_a_code_as_matched()
    {
        // Random codes with M and N prefixes keep these rows apart from other runs.
        var codes = new[] { "M" + Random.Shared.Next(10000, 99999), "N" + Random.Shared.Next(10000, 99999) };
        foreach (var code in codes) // as the goods page keeps them, not matched yet
            OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoYibaoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, MedicalInsuranceCode = "X" + code }).ExecuteAffrows();

        // Runs over the stored rows, not over the two codes alone.
        Get<GoodsBaseinfoDal>().MatchAllMedicalCodes(); // 医保目录对照上传's 全部匹配

        var rows = OrmDb.Instance.Fsql.Select<GoodsBaseinfoYibaoEntity>().Where(y => codes.Contains(y.GoodCode)).ToList();
        // Both rows become mapped, and each ProjectCode takes the row's insurance code ("X" +
        // goods code).
        Assert.Equal(2, rows.Count(y => y.IsMedicalInsuranceMapped && y.ProjectCode == "X" + y.GoodCode));
    }

    [Fact]
    public void Goods_with_an_insurance_code_are_uploaded_3301_and_leave_the_pending_list()
    {
        var code = "C" + Random.Shared.Next(10000, 99999);
        // The goods row and its insurance row are joined by GoodCode.
        OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Unit = "盒", GoodType = GoodsType.XiYao, SalePrice = 15m }).ExecuteAffrows();
        OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoYibaoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, MedicalInsuranceCode = "XN02BEB071A001020100994" }).ExecuteAffrows();
        var dal = Get<GoodsBaseinfoDal>();

        // 上传到医保（全部）, as YbDownloadComparisonPage does it.
        var pending = dal.GetPendingUploadList();
        Assert.Contains(pending, g => g.GoodCode == code);
        var para = new SiInterfaceParameter();
        para.Input.infno = "3301";
        // Every pending goods is mapped to GoodsBaseinfoDto with Mapster and sent, not only the
        // one made here.
        para.GoodsBaseinfoList = pending.Select(x => Mapster.TypeAdapter.Adapt<GoodsBaseinfoDto>(x)).ToList();
        Get<IMedicalSiService>().UploadInformation(ref para);
        Assert.Equal("", para.Error ?? "");
        // Marks all uploaded codes; at least one row must change.
        Assert.True(dal.MarkMedicalUploadSuccessBatch(pending.Select(x => x.GoodCode)) > 0);

        // The goods is found in the data array by its goods code.
        var sent = platform.Received("3301").Last()["input"]!["data"]!.Single(d => (string?)d!["fixmedins_hilist_id"] == code)!;
        Assert.Equal(("XN02BEB071A001020100994", "101", "布洛芬缓释胶囊"), ((string)sent["med_list_codg"]!, (string)sent["list_type"]!, (string)sent["fixmedins_hilist_name"]!));
        Assert.DoesNotContain(dal.GetPendingUploadList(), g => g.GoodCode == code);
    }

    [Fact]
    public void A_catalogue_download_is_stored_with_its_version_and_the_next_asks_only_for_newer_rows()
    {
        // Two western-medicine rows as the platform's 1301 file lays them out (84+ tab-separated fields; 81-83 version).
        static string Row(string code, string name, string ver)
        {
            // Ninety-two empty fields, of which six are set; the rest stay empty.
            var f = Enumerable.Repeat("", 92).ToArray();
            (f[0], f[1], f[61], f[81], f[82], f[83]) = (code, name, "国药准字H19983011", "2026-12-01 08:00:00", ver, "西药" + ver);
            // Fields are tab-joined into one row, as the platform's file lays them out.
            return string.Join('\t', f);
        }
        // The code prefix lets the stored rows be found by StartsWith.
        var code = "XA" + Guid.NewGuid().ToString("N")[..8];
        // The two rows carry versions V…1 and V…2; the second is the newer.
        platform.Publish("1301", Row(code + "1", "阿莫西林胶囊", "V" + code + "1"), Row(code + "2", "头孢克肟片", "V" + code + "2"));
        var si = Get<IMedicalSiService>();

        var para = new SiInterfaceParameter();
        para.Input.infno = "1301"; // as YbDownloadAllPage's 下载 button
        si.GetInformationRoute(ref para);

        Assert.Equal("", para.Error ?? "");
        // Both published rows are counted.
        Assert.Equal(2, para.recordCounts);
        // Ordered by code, so the suffix-1 row comes first.
        var stored = OrmDb.Instance.Fsql.Select<Yb1301Entity>().Where(x => x.med_list_codg.StartsWith(code)).OrderBy(x => x.med_list_codg).ToList();
        Assert.Equal(new[] { "阿莫西林胶囊", "头孢克肟片" }, stored.Select(x => x.drug_prodname));
        // The stored version name is "西药" plus the last row's version, taken from column 83.
        Assert.Equal("西药V" + code + "2", Get<SYbdirectoryversionDal>().GetDirectoryVersion("西药中成药目录下载")); // the version name (col 83) is what 1301 sends as ver

        // The next download sends the stored version: the platform has nothing newer, nothing more is stored.
        var again = new SiInterfaceParameter();
        again.Input.infno = "1301";
        si.GetInformationRoute(ref again);
        // The second download stores nothing.
        Assert.Equal(0, again.recordCounts);
        // The second request carries the stored version name as ver.
        Assert.Equal("西药V" + code + "2", (string)platform.Received("1301").Last()["input"]!["data"]!["ver"]!);
    }

    [Fact]
    public void Manual_patient_entry_asks_1101_for_the_person_of_the_id_number_typed()
    {
        // The area switches to 重庆 for this test; the constructor restores 黑龙江 for the next.
        SaveSettings(new() { ["YbAreaName"] = "重庆", ["MedicalInstitutionID"] = "H50010500001", ["CountryMdtrtareaAdmvs"] = "500105" });
        // PosYbSettlementHandler's 无卡身份证 read: the number typed at the till in INumber.
        var para = new SiInterfaceParameter { IsUseFrmYBOP = true, OpCardType = OperType.NoCardInputIDCard, INumber = "500105199001011234" };
        // The hook applies to every infno and replaces output with an empty baseinfo and an empty
        // insuinfo list.
        shell.Answer = (infno, answer) => { var j = JObject.Parse(answer); j["output"] = new JObject { ["baseinfo"] = new JObject(), ["insuinfo"] = new JArray() }; return j.ToString(); }; // no such person
        // Created from the factory after the settings change, so the service chosen follows the 重庆
        // setting.
        Get<IMedicalSiServiceFactory>().Create().GetRemainAmount(ref para);

        var sent = platform.Received("1101").Last()["input"]!["data"]!;
        // Sent with cert type "02", with the typed number as both mdtrt_cert_no and certno.
        Assert.Equal(("02", "500105199001011234", "500105199001011234"), ((string)sent["mdtrt_cert_type"]!, (string)sent["mdtrt_cert_no"]!, (string)sent["certno"]!));
    }

    /// <summary>
    /// The services RunNormalMode registers, rendered as NormalModePageContext does, their outside calls through one handler:
    /// the admin server's go to its stand-in, and an insurance lookup naming the held approval number waits for Release.
    /// </summary>
    private sealed class HeldLookupHost : BunitContext
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps SetResult from running the held request's
        /// continuation inline on the test's thread.
        /// </summary>
        public TaskCompletionSource Release { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public HeldLookupHost(SalesSideDb db, int adminPort, string held)
        {
            // Loose mode answers unplanned JS calls with defaults instead of failing the render.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // The normal-mode services are registered straight into the bUnit container, and the
            // additions below come after them.
            Program.AddNormalModeServices(Services, new ConfigurationBuilder().Build());
            // The default-named HttpClient sends through Relay; only clients built under that name
            // are rerouted or held.
            Services.AddHttpClient(Microsoft.Extensions.Options.Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => new Relay(Release, adminPort, held));
            // Supplies the navigation manager, JS runtime, hosting environment and signed-in user
            // that pages resolve.
            Services.AddSingleton<Microsoft.AspNetCore.Components.NavigationManager>(new Bunit.TestDoubles.BunitNavigationManager(this)).AddSingleton(JSInterop.JSRuntime)
                .AddSingleton(Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder().Environment).AddSingleton<ICurrentUser>(db.User);
            ((HostedSystemContext)Services.GetRequiredService<ISystemContext>()).Refresh();
        }

        /// <summary>
        /// Wraps a real SocketsHttpHandler, so requests that are neither rerouted nor held go out
        /// unchanged.
        /// </summary>
        private sealed class Relay(TaskCompletionSource release, int adminPort, string held) : DelegatingHandler(new SocketsHttpHandler())
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            {
                // /api/drug/ requests go to the admin process with path and query kept. Any other
                // request whose body contains the held text waits for Release, or for
                // cancellation.
                if (request.RequestUri!.AbsolutePath.StartsWith("/api/drug/"))
                    request.RequestUri = new Uri($"http://127.0.0.1:{adminPort}{request.RequestUri.PathAndQuery}");
                else if (request.Content != null && (await request.Content.ReadAsStringAsync(ct)).Contains(held))
                    await release.Task.WaitAsync(ct);
                // Rerouted and released requests alike continue through the inner handler.
                return await base.SendAsync(request, ct);
            }
        }
    }

    [Fact]
    public async Task A_late_insurance_reply_for_the_variety_left_does_not_replace_the_packages_of_the_one_picked_next()
    {
        // A random four-digit tag keeps these drugs apart from other runs.
        var tag = Random.Shared.Next(1000, 9999).ToString();
        // The two approval numbers differ only in their last digit.
        var (first, second) = ($"国药准字H{tag}0001", $"国药准字H{tag}0002");
        var adminPort = ChildProgram.FreePort();
        using var admin = new ChildProgram("stubs/AdminCloud", "AdminCloud", new Dictionary<string, string>(), $"--port={adminPort}");
        // Waits until the admin process answers on the drug search path before seeding it.
        await admin.WaitForHttpAsync($"http://127.0.0.1:{adminPort}/api/drug/search-yaojian", TimeSpan.FromSeconds(30));
        using (var http = new HttpClient())
        {
            // Seeds both varieties under one product name at the admin process.
            foreach (var aprv in new[] { first, second }) // two varieties of one name at the regulator, each listed in the insurance catalogue
                (await http.PostAsJsonAsync($"http://127.0.0.1:{adminPort}/drug", new { productName = "竞速片" + tag, approvalNumber = aprv })).EnsureSuccessStatusCode();
            (await http.PostAsJsonAsync($"http://127.0.0.1:{platform.Port}/catalogue", new[] { first, second }.Select(a => new MedicalInsuranceLookupResult
                { MedicalInsuranceCode = "C" + a, MedicalInsuranceName = "竞速片" + tag, Aprvno = a, GoodType = "XiYao" }))).EnsureSuccessStatusCode();
        }
        // Set process-wide, so the insurance lookup goes to the platform process.
        Environment.SetEnvironmentVariable("QWX_NHSA_URL", $"http://127.0.0.1:{platform.Port}");

        // GoodsEdit's 新增标准药品信息 opens the drawer with the name; 选择 the first variety (its lookup held), 重选品种, 选择 the second.
        using var host = new HeldLookupHost(db, adminPort, first[^9..]); // the body escapes the Chinese part
        // The drawer is rendered on its own.
        var drawer = host.Render<Jalvanor.Erp.Windows.Service.Shared.Components.DrugUnifiedLookupDrawer>();
        // Opened inside the renderer with the shared name, so both varieties are listed.
        await drawer.InvokeAsync(() => drawer.Instance.OpenAsync("竞速片" + tag));
        // Each element is found and clicked in one renderer turn; the click's task ends with its handler.
        Task<Task> Pick(string aprv)
        {
            // The row is waited for, then found and clicked in one dispatcher call. The outer task
            // ends when the click starts; the inner one ends when its handler does.
            drawer.WaitForState(() => drawer.FindAll("tr").Any(r => r.TextContent.Contains(aprv)));
            return host.Renderer.Dispatcher.InvokeAsync<Task>(() => drawer.FindAll("tr").First(r => r.TextContent.Contains(aprv)).QuerySelector("a")!.ClickAsync(new()));
        }
        // Only the outer task is awaited; the handler stays parked on the held lookup.
        var firstLookup = await Pick(first);
        await drawer.InvokeAsync(() => drawer.FindAll("button").Single(b => b.TextContent.Contains("重选品种")).ClickAsync(new()));
        // The double await waits for the second click's handler to finish.
        await await Pick(second);
        // The second variety's packages are on screen before the first reply arrives.
        drawer.WaitForState(() => drawer.Markup.Contains("C" + second));

        // Releasing lets the first lookup's request through now that the second is shown.
        host.Release.SetResult(); // the first variety's reply comes late
        // Awaited so the late reply has been handled before the markup is checked.
        await firstLookup;
        Assert.Contains("C" + second, drawer.Markup);
        // The late reply must not bring back the first variety's code.
        Assert.DoesNotContain("C" + first, drawer.Markup);
    }

    [Fact]
    public void The_Chongqing_dictionary_query_1901_sends_the_area_code_of_the_settings()
    {
        // 重庆 again, so the factory below creates the 重庆 service.
        SaveSettings(new() { ["YbAreaName"] = "重庆", ["MedicalInstitutionID"] = "H50010500001", ["CountryMdtrtareaAdmvs"] = "500105" });
        var para = new SiInterfaceParameter { Type = "99" }; // as YbPage1201's 查询 with 99-其他查核
        // Set to 1201, as on the page; the check reads the platform's 1901 messages.
        para.Input.infno = "1201";
        // The hook replaces every answer's output with an empty list.
        shell.Answer = (infno, answer) => { var j = JObject.Parse(answer); j["output"] = new JObject { ["list"] = new JArray() }; return j.ToString(); }; // the platform's (empty) list
        Get<IMedicalSiServiceFactory>().Create().DictionaryQuery(ref para);

        var sent = platform.Received("1901").Last()["input"]!["data"]!;
        // The area code comes from the saved CountryMdtrtareaAdmvs, and the type is the one
        // chosen.
        Assert.Equal(("500105", "99"), ((string)sent["admdvs"]!, (string)sent["type"]!));
    }
}
