/*
 * Runs the AI chat, knowledge-base, profit report and QR login flows against the service
 * collection that normal mode builds. The chat provider points at a loopback AI child process that
 * the fixture starts once per class. Each test instance builds its own root provider and one
 * scope, sets the POS terminal and pushes an ambient audit context, and Dispose unwinds these in
 * reverse. The named "Embedding" HTTP client gets a recording handler, so a test can check which
 * model each embeddings request named. The tests belong to the SalesSideDb collection, so xUnit
 * does not run them in parallel with other tests in it.
 */
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Melvonor.Mis.Web;
using Melvonor.Mis.Web.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.AiReports;

/// <summary>The AI stand-in (stubs/AiService) as a child process on a free loopback port.</summary>
public sealed class AiServiceStandIn : IDisposable
{
    /// <summary>
    /// The port is chosen once, when the fixture is built, and handed to the child as --port=, so
    /// the tests and the child agree on where to connect.
    /// </summary>
    public int Port { get; } = ChildProgram.FreePort();
    private readonly ChildProgram process;

    public AiServiceStandIn()
    {
        process = new ChildProgram("stubs/AiService", "AiService", new Dictionary<string, string>(), $"--port={Port}");
        // Polls with a TCP connect every 200 ms. The exception filter swallows a refused connect
        // only until the 30-second deadline; after that the SocketException escapes and the
        // fixture fails to construct.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            // A successful connect means the child is listening; the probe client is closed at
            // once and the constructor returns.
            try { using var tcp = new TcpClient("127.0.0.1", Port); return; }
            catch (SocketException) when (DateTime.UtcNow < deadline) { }
        }
    }

    public void Dispose() => process.Dispose();
}

/// <summary>
/// The AI chat, knowledge, report and QR login jobs through the services RunNormalMode registers (Program.AddNormalModeServices, the AI endpoint set
/// in configuration as appsettings would), one DI scope standing for one signed-in circuit.
/// </summary>
[Collection("SalesSideDb")]
public sealed class AiReportsMobileTests : IClassFixture<AiServiceStandIn>, IDisposable
{
    private readonly SalesSideDb db;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;
    private readonly IDisposable audit;
    /// <summary>
    /// Model names collected by ModelRecorder. xUnit builds a new class instance for each test, so
    /// each test starts with an empty list.
    /// </summary>
    private readonly List<string> embeddingModels = new();

    public AiReportsMobileTests(SalesSideDb db, AiServiceStandIn ai)
    {
        this.db = db;
        // In-memory configuration selects "bailian" as the active provider and puts its endpoint
        // on the fixture's port, so provider calls reach the child process rather than any outside
        // host.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["AiSettings:ActiveProvider"] = "bailian",
            ["AiSettings:Bailian:Endpoint"] = $"http://127.0.0.1:{ai.Port}/v1",
            ["AiSettings:Bailian:ApiKey"] = "sk-test",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, config);
        // Registered after the normal-mode services, this adds the recording handler to the named
        // "Embedding" client on top of whatever that registration configured for it.
        services.AddHttpClient("Embedding").AddHttpMessageHandler(() => new ModelRecorder(embeddingModels));
        // Tenant and user come from the shared test database, so services resolved here read and
        // write that tenant's rows as that user.
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        root = services.BuildServiceProvider();
        scope = root.CreateScope();
        // Gives the scoped terminal context its two values before any test resolves POS services
        // from the same scope.
        Get<IPosTerminalContext>().Set("POS-AI", "test-machine");
        // The audit context stays pushed for the whole test, so writes made by the services carry
        // this user's audit data.
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    }

    public void Dispose()
    {
        // Teardown runs in reverse order of construction: audit context, then scope, then root
        // provider.
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// Everything resolves from the test's one scope, so repeated calls for a scoped service return
    /// the same instance within a test.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>Notes the model each embeddings request names on its way to the AI service.</summary>
    private sealed class ModelRecorder(List<string> models) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Parses the outgoing body as JSON and records its "model" property before passing the
            // request on; a body without that property throws and fails the test.
            models.Add(System.Text.Json.JsonDocument.Parse(await request.Content!.ReadAsStringAsync(ct)).RootElement.GetProperty("model").GetString()!);
            return await base.SendAsync(request, ct);
        }
    }

    [Fact]
    public async Task Chat_RoundTrip_AgainstTheAiService_IsStoredInItsSession()
    {
        // As AiAssistant sends: stream the reply, then save it.
        var chat = Get<ErpAiChatService>();
        var reply = new StringBuilder();
        // The streamed chunks are concatenated in order. The expected reply echoes the message
        // with its length, 13 characters: six, six and the full-width question mark.
        await foreach (var chunk in chat.SendMessageStreamingAsync("阿莫西林胶囊还有多少库存？")) reply.Append(chunk.Text);
        await chat.SaveAssistantMessageAsync(reply.ToString());

        Assert.Equal("已收到你的消息（13 字）：阿莫西林胶囊还有多少库存？", reply.ToString());
        // Reopened in another circuit: the session is the user's and holds both turns.
        using var other = root.CreateScope();
        // A second scope gets a fresh chat service, so finding the session and both turns there
        // shows they were persisted, not just held in the first scope's state.
        var reopened = other.ServiceProvider.GetRequiredService<ErpAiChatService>();
        Assert.Contains(await reopened.GetSessionsAsync(), s => s.Id == chat.CurrentSessionId);
        var messages = await reopened.GetSessionMessagesAsync(chat.CurrentSessionId!.Value);
        Assert.Equal(new[] { ("user", "阿莫西林胶囊还有多少库存？"), ("assistant", reply.ToString()) }, messages.Select(m => (m.Role, m.Content)));
    }

    [Fact]
    public async Task KnowledgeDocument_Uploaded_IsIndexed_AndFoundByAQuestion()
    {
        var kb = Get<KnowledgeBaseService>();
        // As KnowledgeBase's upload does: the file under the upload directory, a row with status 0, then the import.
        async Task<AiKnowledgeDocEntity> Upload(string fileName, string text)
        {
            // Each upload writes a uniquely named .md file under the service's upload directory
            // before the row that points at it is created.
            var path = Path.Combine(kb.UploadDirectory, Guid.NewGuid().ToString("N") + ".md");
            await File.WriteAllTextAsync(path, text);
            var doc = Get<ModelCreatorService>().Create<AiKnowledgeDocEntity>();
            (doc.FileName, doc.FileType, doc.FileSize, doc.StoragePath, doc.DocumentId, doc.Status) = (fileName, "md", text.Length, path, doc.Id.ToString(), 0);
            Get<AiKnowledgeDocDal>().AddDoc(doc);
            // The row is added with status 0 before the import runs; DocumentId reuses the row id
            // as text.
            await kb.ImportDocumentAsync(doc.Id, path, fileName);
            return doc;
        }
        var storage = await Upload("储存制度.md", "# 药品储存\n阿莫西林胶囊应密封，在阴凉干燥处储存，温度不超过20度。");
        var returns = await Upload("退货制度.md", "# 退货\n顾客退货须凭销售小票，拆零药品售出后不予退换。");
        try
        {
            // Status 2 on both rows is taken as indexed. Only this test's two rows are checked,
            // since the shared database may hold others.
            Assert.All(kb.GetDocList().Where(d => d.Id == storage.Id || d.Id == returns.Id), d => Assert.Equal(2, d.Status));
            // The best hit for a storage question must come from the storage document and carry
            // its passage, not the returns document's.
            var hit = (await kb.SearchAsync("阿莫西林胶囊怎么储存", 5, 0.3)).First();
            Assert.Equal("储存制度.md", hit.FileName);
            Assert.Contains("阴凉干燥处", hit.Content);
        }
        finally
        {
            // Deleting in finally removes both documents even when an assertion above fails.
            kb.DeleteDocument(storage.Id);
            kb.DeleteDocument(returns.Id);
        }
    }

    [Fact]
    public async Task KnowledgeDocument_IsIndexed_WithTheProvidersEmbeddingModel_WhenNoneIsSet()
    {
        // No embedding model on the AI settings page (the default): the document goes to 百炼's embeddings endpoint, which takes
        // only its embedding models, not the chat model qwen3.7-plus.
        var kb = Get<KnowledgeBaseService>();
        var path = Path.Combine(kb.UploadDirectory, Guid.NewGuid().ToString("N") + ".md");
        await File.WriteAllTextAsync(path, "# 养护\n在库药品每月养护检查一次。");
        var doc = Get<ModelCreatorService>().Create<AiKnowledgeDocEntity>();
        (doc.FileName, doc.FileType, doc.FileSize, doc.StoragePath, doc.DocumentId, doc.Status) = ("养护制度.md", "md", 20, path, doc.Id.ToString(), 0);
        Get<AiKnowledgeDocDal>().AddDoc(doc);
        try
        {
            await kb.ImportDocumentAsync(doc.Id, path, doc.FileName);
            // Distinct names across all recorded requests must be exactly the one embedding model,
            // so no request named any other model.
            Assert.Equal(new[] { "text-embedding-v4" }, embeddingModels.Distinct());
        }
        finally { kb.DeleteDocument(doc.Id); }
    }

    [Fact]
    public async Task SaleProfitReport_ShowsTheFiguresOfSalesCheckedOutAtThePos()
    {
        var fsql = OrmDb.Instance.Fsql;
        // Sale price 10, buy-in and batch cost 4, and 20 in stock. Inserted directly, with the
        // goods code R20001 keeping these figures apart in the report query.
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "R20001", GoodName = "维生素C片", Unit = "瓶",
            GoodType = GoodsType.XiYao, SalePrice = 10m, LastBuyinPrice = 4m, StockQuantity = 20 };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "R20001", BatchNo = "BR20001", StockQuantity = 20,
            CostPrice = 4m, LastBuyinPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        fsql.Insert(goods).ExecuteAffrows();
        fsql.Insert(batch).ExecuteAffrows();
        // Two cash sales at the till (PosMain → PosCheckout), 3 and 2 bottles.
        foreach (var qty in new[] { 3, 2 })
        {
            var session = Get<PosSaleSessionService>();
            // Each sale runs the till's order: new transaction, one detail per bottle, promotions,
            // recalculated amounts, exact cash, payment confirmation, then verify-and-save.
            await session.NewTransactionAsync();
            for (var i = 0; i < qty; i++)
                session.AddDetail(Get<PosCartService>().BuildSaleDetail(goods, batch, false, null, session.Main!.OrderNo, null, null));
            await session.ApplyPromotionsAsync();
            session.RecalcSaleAmounts();
            session.SetCashExact();
            var checkout = Get<PosCheckoutService>();
            // Confirmation must succeed before saving; a false return here would leave the sale
            // unsaved.
            Assert.True(checkout.ConfirmPayment(session, PayType.Cash, string.Empty, 0m, string.Empty));
            var (ok, error) = await checkout.VerifyAndSaveOrderAsync(session);
            Assert.True(ok, error);
        }

        // The 销售利润 page's query for this goods code over today.
        var (total, items) = Get<AnalysisDal>().GetSaleProfitList("R20001", 0, DateTime.Today, DateTime.Today, 1, 20);

        // Both sales fold into one report line for the goods code.
        Assert.Equal(1, total);
        // The page reads the rows by property name through a JSON round trip.
        var row = System.Text.Json.JsonSerializer.SerializeToElement(Assert.Single(items));
        decimal Figure(string name) => row.GetProperty(name).GetDecimal();
        // Traced: quantity 3+2=5, amount 5×10=50, cost 5×4=20, gross profit 50−20=30, and rate
        // 30/50 read as 60.
        Assert.Equal((5m, 50m, 20m, 30m, 60m), (Figure("SaleQty"), Figure("SaleAmt"), Figure("CostAmt"), Figure("GrossProfit"), Figure("GrossProfitRate")));
        // The phone's staff figures name the cashier: the till stores the user code as CashierId, and no name.
        Assert.Contains(Get<MobileDashboardDal>().GetStaffPerformance(1).Items, s => s.StaffId == db.User.UserCode && s.StaffName == "管理员");
    }

    [Fact]
    public void QrLogin_ConfirmedBeforeAScan_IsRefused_AndTheSessionStaysPending()
    {
        var store = Get<QrLoginSessionStore>();
        var session = store.CreateSession();

        // Confirm without a prior scan must still return an OK result, but its body carries code
        // 400.
        Assert.Equal(400, Body<MobileApiResult>(Phone(store, AddUser()).Confirm(session.SessionId)).Code);
        // The stored session must still be pending, so a later scan and confirm can still complete
        // it.
        Assert.Equal(QrLoginStatus.Pending, store.GetSession(session.SessionId)!.Status);
    }

    private UserAccountEntity AddUser()
    {
        // A random six-character suffix gives each call a distinct login name in the shared
        // database.
        var user = new UserAccountEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, LoginName = "qr-" + Guid.NewGuid().ToString("N")[..6], UserName = "扫码店员", State = true };
        OrmDb.Instance.Fsql.Insert(user).ExecuteAffrows();
        return user;
    }

    /// <summary>
    /// Builds the controller by hand. Its HTTP context's principal carries only a userId claim
    /// under the Bearer scheme, standing for the phone's authenticated user.
    /// </summary>
    private static QrLoginController Phone(QrLoginSessionStore store, UserAccountEntity user) => new(store)
    {
        ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext
            { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("userId", user.Id.ToString())], "Bearer")) } }
    };

    /// <summary>
    /// Fails unless the action returned an OkObjectResult whose value is of type T, and returns
    /// that value.
    /// </summary>
    private static T Body<T>(IActionResult result) => Assert.IsType<T>(Assert.IsType<OkObjectResult>(result).Value);
}
