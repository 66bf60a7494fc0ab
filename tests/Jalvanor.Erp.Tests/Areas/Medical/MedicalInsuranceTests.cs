using System.Net.Sockets;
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
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Pages.Pos;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Medical;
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
    public int Port { get; } = ChildProgram.FreePort();
    private readonly ChildProgram process;

    public YbPlatformStandIn()
    {
        process = new ChildProgram("stubs/NhsaCatalog", "NhsaCatalog", new Dictionary<string, string>(), $"--port={Port}");
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            try { using var tcp = new TcpClient("127.0.0.1", Port); break; }
            catch (SocketException) when (DateTime.UtcNow < deadline) { }
        }
    }

    public string Url => $"http://127.0.0.1:{Port}/yb";

    public JArray Received(string infno)
    {
        using var http = new HttpClient();
        return JArray.Parse(http.GetStringAsync($"{Url}/received?infno={infno}").Result);
    }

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
    public List<(string Action, JObject Payload)> Messages { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        if (identifier == "webviewBridge.isAvailable") return ValueTask.FromResult((TValue)(object)true);
        var action = (string)args![0]!;
        var payload = JObject.Parse((string)args[1]!);
        Messages.Add((action, payload));
        object result = action == BridgeActions.YbInitCardBus ? new YbInitCardBusBridgeResult { Success = true, ReturnValue = true, ParaJson = (string)payload["ParaJson"]! }
            : action == BridgeActions.YbIsEncryption ? new YbIsEncryptionBridgeResult { Success = true, Result = false }
            : action == BridgeActions.YbPrint ? new YbPrintBridgeResult { Success = true, ParaJson = (string)payload["ParaJson"]! } // the receipt
            : action == BridgeActions.YbPost ? Post(payload) : throw new NotSupportedException(action);
        var answer = JsonConvert.SerializeObject(new { success = true, payload = JsonConvert.SerializeObject(result) });
        return ValueTask.FromResult((TValue)(object)answer);
    }

    private YbPostBridgeResult Post(JObject req)
    {
        var para = JsonConvert.DeserializeObject<SiInterfaceParameter>((string)req["ParaJson"]!)!;
        var infno = (string)req["Infno"]!;
        var msgid = "H0001" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        para.infno = infno;
        if (infno == "2102")
        {
            new YbCallLogDal().Insert(new YbcallLog { state = 1, oinfno = infno, omsgid = msgid, psn_no = para.PersonalCode, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
            para.MSGID = msgid;
        }
        var body = new JObject { ["infno"] = infno, ["msgid"] = msgid, ["sign_no"] = (string)req["SignNo"], ["insuplc_admdvs"] = (string)req["InsuplcAdmdvs"], ["input"] = (string)req["InputJson"] };
        using var http = new HttpClient();
        var reply = http.PostAsync(platformUrl, new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        return new YbPostBridgeResult { Success = true, ReturnValue = reply, ParaJson = JsonConvert.SerializeObject(para) };
    }
}

/// <summary>Issue 16's jobs through the services RunNormalMode registers, the insurance settings saved as the settings page saves them.</summary>
[Collection("SalesSideDb")]
public sealed class MedicalInsuranceTests : IClassFixture<YbPlatformStandIn>, IDisposable
{
    private readonly SalesSideDb db;
    private readonly YbPlatformStandIn platform;
    private readonly ShellStandIn shell;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;
    private readonly IDisposable audit;

    public MedicalInsuranceTests(SalesSideDb db, YbPlatformStandIn platform)
    {
        (this.db, this.platform) = (db, platform);
        shell = new ShellStandIn(platform.Url);
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ICurrentUser>(db.User).AddScoped<IJSRuntime>(_ => shell);
        root = services.BuildServiceProvider();
        ((HostedSystemContext)root.GetRequiredService<ISystemContext>()).Refresh();
        scope = root.CreateScope();
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        var fsql = OrmDb.Instance.Fsql;
        if (!fsql.Select<UserAccountEntity>().Where(u => u.UserCode == db.User.UserCode).Any())
            fsql.Insert(new UserAccountEntity { UserCode = db.User.UserCode, UserName = db.User.UserName, TenantId = db.TenantId }).ExecuteAffrows();
        SaveSettings(new() { ["YbAreaName"] = "黑龙江", ["MedicalInstitutionID"] = "H23010000001", ["CountryMdtrtareaAdmvs"] = "230100" });
    }

    public void Dispose()
    {
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>Saved as MedicalInsuranceSettings saves them (DataParamDal), the built-in definitions put in first (see TraceTests).</summary>
    private void SaveSettings(Dictionary<string, string> values)
    {
        var fsql = OrmDb.Instance.Fsql;
        foreach (var param in DbConstDefinitionDataParam.AllDataParams.Where(p => values.ContainsKey(p.Code)))
            if (!fsql.Select<DataParamEntity>().Where(p => p.TenantId == db.TenantId && p.Code == param.Code).Any())
            {
                var row = Mapster.TypeAdapter.Adapt<DataParamEntity>(param);
                row.TenantId = db.TenantId;
                fsql.Insert(row).ExecuteAffrows();
            }
        Get<DataParamDal>().BatchSaveDataParams(db.TenantId, values);
        Get<ISystemContext>().RefreshSettings();
    }

    [Fact]
    public void Saved_area_chooses_the_province_service_and_an_empty_one_the_not_configured()
    {
        Assert.IsType<HeiLongJiangSiService>(Get<IMedicalSiServiceFactory>().Create());
        // Every area the page's 医保区域 list offers (the tenant's "YbArea" data, seeded) chooses a province service.
        var offered = Get<DatalibDal>().GetDatalibByType(db.TenantId, "YbArea").Select(a => a.Code).ToList();
        Assert.Equal(new[] { "黑龙江", "甘肃", "新疆兵团", "重庆", "四川" }, offered);
        foreach (var area in offered)
        {
            SaveSettings(new() { ["YbAreaName"] = area });
            Assert.IsNotType<NotConfiguredMedicalSiService>(Get<IMedicalSiServiceFactory>().Create());
        }

        SaveSettings(new() { ["YbAreaName"] = "" });
        Assert.IsType<NotConfiguredMedicalSiService>(Get<IMedicalSiServiceFactory>().Create());
    }

    [Fact]
    public void Sign_in_9001_goes_out_as_a_bridge_message_and_keeps_the_platforms_sign_no()
    {
        var para = new SiInterfaceParameter();
        var before = platform.Received("9001").Count;
        var signNo = Get<IMedicalSiService>().Login(ref para);

        Assert.Equal("", para.Error ?? "");
        var post = shell.Messages.Single(m => m.Action == BridgeActions.YbPost).Payload;
        Assert.Equal("9001", (string)post["Infno"]!);
        Assert.Equal(db.User.UserCode, (string)JObject.Parse((string)post["InputJson"]!)["signIn"]!["opter_no"]!);
        Assert.Equal(before + 1, platform.Received("9001").Count);
        Assert.False(string.IsNullOrEmpty(signNo));
        Assert.Equal(signNo, Get<YbSignInDal>().GetUserByCode(db.User.UserCode).SignNo);
    }

    [Fact]
    public void Settlement_and_its_reversal_are_kept_in_the_call_log_and_bill_log()
    {
        var si = Get<IMedicalSiService>();
        var saleNo = "XS" + DateTime.Now.ToString("HHmmssfff");
        var para = new SiInterfaceParameter { SaleNo = saleNo, PersonalCode = "P230100001", Name = "张三", mdtrt_cert_type = "01", insutype = "310", med_type = "41", IsUseMixedSettle = true, PrintModel = new YbSettlementPrintDto() }; // as PosYbSettlementHandler prepares it
        para.saleList = new() { new SaleInfo { Id = Guid.NewGuid(), GoodCode = "G1", ProjectCode = "XA01", SalePrice = 12.5m, Quantity = 2 } };

        si.CalcSaleDrugAmount(ref para);

        Assert.Equal("", para.Error ?? "");
        var bill = Get<YbBillLogDal>().Get(saleNo, para.SettlementNumber, 0);
        Assert.Equal("25.00", bill.medfee_sumamt);
        Assert.Equal("P230100001", bill.psn_no);
        var call = OrmDb.Instance.Fsql.Select<YbcalllogEntity>().Where(c => c.Oinfno == "2102").OrderByDescending(c => c.Time).First();
        Assert.Equal(0, call.State); // marked handled once the bill log is written

        var undo = new SiInterfaceParameter { SaleNo = saleNo, SettlementNumber = para.SettlementNumber, HospitalNumber = para.HospitalNumber, PersonalCode = para.PersonalCode };
        si.CalcSaleDrugAmountUnDo(ref undo);

        var reversal = Get<YbBillLogDal>().Get(saleNo, para.SettlementNumber, 1);
        Assert.Equal("-25.00", reversal.medfee_sumamt);
        Assert.Equal("P230100001", reversal.psn_no);
        // The platform reverses a settlement once: a second reversal is refused and nothing more is written.
        var again = new SiInterfaceParameter { SaleNo = saleNo, SettlementNumber = para.SettlementNumber, HospitalNumber = para.HospitalNumber };
        Assert.Throws<Exception>(() => si.CalcSaleDrugAmountUnDo(ref again));
    }

    [Fact]
    public async Task A_sale_of_insured_goods_is_queued_and_YiBaoJob_uploads_it_after_signing_in()
    {
        // Reporting as the HLJ report service needs it: the area's config row and the switches (sale records only).
        await Get<YbReportConfigDal>().SaveAsync(new YbReportConfigEntity { AreaCode = "HLJ", AreaName = "黑龙江", Enabled = true, Url = platform.Url, AppSecret = "0123456789abcdef" });
        SaveSettings(new() { ["YbReportEnabled"] = "1", ["YbReportAutoEnabled"] = "1", ["YbReportEnableSale"] = "1" });
        var code = "Y" + Random.Shared.Next(10000, 99999);
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒",
            GoodType = GoodsType.XiYao, SalePrice = 12m, StockQuantity = 5, MedicalInsuranceCode = "XJ01CAA040A001010104463" };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = 5,
            CostPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        OrmDb.Instance.Fsql.Insert(goods).ExecuteAffrows();
        OrmDb.Instance.Fsql.Insert(batch).ExecuteAffrows();

        // A cash sale at the till (PosMain → PosCheckout); saving it queues the bill for reporting.
        Get<IPosTerminalContext>().Set("POS-YB", "test-machine");
        var session = Get<PosSaleSessionService>();
        await session.NewTransactionAsync();
        session.AddDetail(Get<PosCartService>().BuildSaleDetail(goods, batch, false, null, session.Main!.OrderNo, null, null));
        session.RecalcSaleAmounts();
        session.SetCashReceived(20m);
        var checkout = Get<PosCheckoutService>();
        Assert.True(checkout.ConfirmPayment(session, PayType.Cash, string.Empty, 0m, string.Empty));
        var (saved, error) = await checkout.VerifyAndSaveOrderAsync(session);
        Assert.True(saved, error);
        checkout.PostSaleProcessing(session);
        var orderNo = session.LastCompletedOrderNo;
        var queued = OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.BillCode == orderNo && q.ReportType == YbReportType.Sale).First();
        Assert.Equal("pending", queued.UploadStatus);

        await ActivatorUtilities.CreateInstance<YiBaoJob>(scope.ServiceProvider).Execute(null!);

        Assert.Equal("success", OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.Id == queued.Id).First().UploadStatus);
        var sent = Assert.Single(platform.Received("3505"), m => (string?)m["input"]!["selinfo"]!["rtal_docno"] == orderNo);
        Assert.Equal(("XJ01CAA040A001010104463", code, "1", "2"), ((string)sent["input"]!["selinfo"]!["med_list_codg"]!, (string)sent["input"]!["selinfo"]!["fixmedins_hilist_id"]!,
            (string)sent["input"]!["selinfo"]!["sel_retn_cnt"]!, (string)sent["input"]!["selinfo"]!["mdtrt_setl_type"]!));
        Assert.False(string.IsNullOrEmpty((string?)sent["sign_no"])); // the sign_no the platform's 9001 reply issued
    }
}
