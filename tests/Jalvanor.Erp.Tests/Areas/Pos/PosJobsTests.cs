/*
 * Drives the point-of-sale jobs (cash and member-balance sales, points exchange, returns,
 * suspended orders, shift handover, receipts, cashier switch and lock, and shell bridge calls)
 * through a hand-built DI container over the shared sales-side database. The constructor builds a
 * root provider and one scope, sets the till on the terminal context and pushes an ambient audit
 * context; Dispose releases them in reverse. Most tests follow the same path: AddGoods inserts
 * stock, Cart fills the scoped sale session, Save checks it out, then Stock and ReadBack look at
 * what reached the database. Component tests render single components in their own bUnit contexts,
 * some borrowing services from the scope, and ShellJsRuntime stands in for the browser when the
 * bridge is tested.
 */
using Bunit;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Goods;
using Jalvanor.Erp.Dals.Repository.Member;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Dals.Tenant;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Pages.Pos;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Medical;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;
using System.Text.Json;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Pos;

/// <summary>
/// The POS jobs through the services the pages call (PosMain → PosCheckout, PosReturn, PosShift), registered as RunNormalMode
/// registers them, one DI scope standing for one cashier's circuit on till <see cref="PosId"/>.
/// </summary>
[Collection("SalesSideDb")]
public sealed class PosJobsTests : IDisposable
{
    /// <summary>
    /// Shared fixture of the "SalesSideDb" collection; xUnit runs the tests of one collection one
    /// after another, so they never write to this database at the same moment.
    /// </summary>
    private readonly SalesSideDb db;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own till code, e.g. "POS-"
    /// plus the first six hex digits of a new Guid; shift summaries and the PosCode checks
    /// therefore see only that test's sales.
    /// </summary>
    private readonly string PosId = "POS-" + Guid.NewGuid().ToString("N")[..6];
    private readonly ServiceProvider root;
    /// <summary>
    /// The one scope every Get goes through, so each scoped service (session, checkout, DALs) is a
    /// single instance for the whole test.
    /// </summary>
    private readonly IServiceScope scope;
    private readonly IDisposable audit;
    /// <summary>
    /// The same instance the container registers below, so rows inserted directly and rows written
    /// by the DALs go to one database.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    public PosJobsTests(SalesSideDb db)
    {
        this.db = db;
        // Each POS service, DAL and repository the tested code resolves is listed by hand; if a
        // constructor needs a type that is not here, GetRequiredService throws when that service
        // is first resolved. The medical service is bound to NotConfiguredMedicalSiService, and
        // the system context to a test context fixed on the fixture's tenant.
        root = new ServiceCollection().AddLogging().AddHttpClient()
            .AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User)
            .AddScoped<IPosTerminalContext, PosTerminalContext>()
            .AddSingleton(OrmDb.Instance.Fsql).AddScoped<IJalvanorUnitOfWork, JalvanorUnitOfWork>().AddScoped(typeof(IRepositoryBase<>), typeof(RepositoryBase<>))
            .AddScoped<IGoodsBaseinfoRepository, GoodsBaseinfoRepository>().AddScoped<IGoodsBatchRepositoryService, GoodsBatchRepositoryService>()
            .AddScoped<IMemberRepository, MemberRepository>().AddScoped<IMoncodeRepositoryService, MoncodeRepositoryService>()
            .AddScoped<IMoncodeStatusRepositoryService, MoncodeStatusRepositoryService>().AddScoped<ITraceDownloadEnqueueService, TraceDownloadEnqueueService>()
            .AddScoped<ITraceUploadEnqueueService, TraceUploadEnqueueService>().AddScoped<IYbReportEnqueueService, YbReportEnqueueService>()
            .AddScoped<BaseDal>().AddScoped<TradeSaleDal>().AddScoped<GoodsBatchDal>().AddScoped<GoodsBaseinfoDal>().AddScoped<MemberDal>()
            .AddScoped<GoodsTraceCodeMappingDal>().AddScoped<TradeMoncodeDal>().AddScoped<Jalvanor.Erp.Dals.Medical.YbBillLogDal>()
            .AddScoped<TradeHomeDal>().AddScoped<TraceUploadQueueDal>().AddScoped<AccountChangeshiftRecordDal>()
            .AddScoped<ISysUserAccountRepository, SysUserAccountRepository>().AddScoped<SysUserAccountDal>()
            .AddScoped<PayMerchantConfigDal>().AddScoped<PayTransactionDal>().AddSingleton<HuifuApiClient>().AddScoped<HuifuPayService>()
            .AddScoped<SaleBll>().AddScoped<TradeSaleBll>().AddScoped<IMedicalSiService, NotConfiguredMedicalSiService>()
            .AddScoped<ModelCreatorService>().AddSingleton<PosDrugInteractionService>().AddScoped<PosCartService>().AddScoped<PosPromotionService>()
            .AddScoped<PosSaleSessionService>().AddScoped<PosCheckoutService>().AddScoped<PosReturnService>()
            .AddScoped<Jalvanor.Erp.Dals.Medical.YbCallLogDal>().AddScoped<PosReceiptTemplateDal>().AddScoped<PosReceiptTemplateBll>().AddSingleton<ReceiptRenderService>()
            .BuildServiceProvider();
        scope = root.CreateScope();
        // Set before any sale is built, so the saved order carries PosId as its PosCode, which the
        // cash sale and shift tests assert.
        Get<IPosTerminalContext>().Set(PosId, "test-machine");
        // As the program's audit hub filter does for a circuit: what the DALs write carries the signed-in user.
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    }

    public void Dispose()
    {
        // Released in the reverse order of creation: the audit context first, then the scoped
        // services, then the root.
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// Resolves through the scope rather than the root, so the session that Cart fills is the same
    /// object Save, the checkout service and the return service work with.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Inserts the goods and one active batch with the same stock, a cost of 4 and an expiry a year
    /// ahead; sales then lower this batch, which Stock reads back.
    /// </summary>
    private (GoodsBaseinfoEntity Goods, GoodsBatchEntity Batch) AddGoods(string code, decimal price, int stock)
    {
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒",
            GoodType = GoodsType.XiYao, SalePrice = price, LastBuyinPrice = 4m, StockQuantity = stock };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = stock,
            CostPrice = 4m, LastBuyinPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        fsql.Insert(goods).ExecuteAffrows();
        fsql.Insert(batch).ExecuteAffrows();
        return (goods, batch);
    }

    /// <summary>
    /// Reads the batch row fresh from the database; the entity returned by AddGoods keeps its
    /// inserted stock and does not change.
    /// </summary>
    private int Stock(GoodsBatchEntity batch) => fsql.Select<GoodsBatchEntity>().Where(x => x.Id == batch.Id).First().StockQuantity;

    /// <summary>The cashier scans the goods <paramref name="qty"/> times on PosMain, then PosCheckout recalculates the order.</summary>
    private async Task<PosSaleSessionService> Cart((GoodsBaseinfoEntity Goods, GoodsBatchEntity Batch) item, int qty, MemberDto? member = null)
    {
        var session = Get<PosSaleSessionService>();
        // Starts a new order first, so session.Main exists and its OrderNo can be stamped on each
        // detail.
        await session.NewTransactionAsync();
        session.Member = member;
        // One BuildSaleDetail per scan; the cash sale test reads back a single line of quantity 2
        // after two scans, so repeated scans of one batch end up as one line.
        for (var i = 0; i < qty; i++)
            session.AddDetail(Get<PosCartService>().BuildSaleDetail(item.Goods, item.Batch, false, member, session.Main!.OrderNo, null, null));
        // Promotions are applied before the totals are recalculated, so the payable amount
        // includes them.
        await session.ApplyPromotionsAsync();
        session.RecalcSaleAmounts();
        return session;
    }

    private async Task<string> Save(PosSaleSessionService session, PayType payType, decimal memberPay = 0m)
    {
        var checkout = Get<PosCheckoutService>();
        // Takes the whole payment as one tender of the given type; memberPay and the member's card
        // number matter only for member-card tenders, and with no member the card number is empty.
        Assert.True(checkout.ConfirmPayment(session, payType, string.Empty, memberPay, session.Member?.CardNo ?? string.Empty));
        var (ok, error) = await checkout.VerifyAndSaveOrderAsync(session);
        // The save's error text becomes the failure message, so a failing test shows why the order
        // was refused.
        Assert.True(ok, error);
        checkout.PostSaleProcessing(session);
        // The completed order number is read after PostSaleProcessing; the suspended sale test
        // compares it with the number the parked order had.
        return session.LastCompletedOrderNo;
    }

    /// <summary>The order as PosReturn finds it (SaleBll.GetSaleinfoList by order number).</summary>
    private SaleSearchInfoDto ReadBack(string orderNo)
    {
        // Built the way PosReturn builds it, then narrowed to this order number, page one of 20,
        // and a window from today to tomorrow that covers a sale made during the test.
        var param = Get<ModelCreatorService>().Create<BaseGetParam>();
        param.Keyword = orderNo;
        param.PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 20 };
        param.StartTime = DateTime.Today;
        param.EndTime = DateTime.Today.AddDays(1);
        // Assert.Single fails if the keyword matches no sale or more than one.
        return Assert.Single(Get<SaleBll>().GetSaleinfoList(param).Values);
    }

    /// <summary>
    /// Two scans at ¥12 make ¥24; ¥50 received gives ¥26 change, and the batch drops from 10 to 8.
    /// </summary>
    [Fact]
    public async Task CashSale_CheckedOut_LowersStock_AndIsReadBackWithItsChange()
    {
        var item = AddGoods("P10001", 12m, 10);
        var session = await Cart(item, 2);
        session.SetCashReceived(50m);

        var orderNo = await Save(session, PayType.Cash);

        Assert.Equal(8, Stock(item.Batch));
        var sale = ReadBack(orderNo);
        Assert.Equal((24m, 50m, 26m, PayType.Cash, PosId), (sale.TotalAmt, sale.CashPayAmt, sale.ChangeAmt, sale.PayType, sale.PosCode));
        Assert.Equal(2, Assert.Single(sale.Details).Quantity);
    }

    [Fact]
    public void NearExpiryBadge_CountsTheGoodsWithABatchDueWithinNinetyDays()
    {
        var item = AddGoods("P10009", 9m, 3);
        // Moves only this batch's expiry to 30 days ahead, inside the 90-day window; batches from
        // AddGoods otherwise expire a year ahead.
        fsql.Update<GoodsBatchEntity>().Set(x => x.UsefulDate, DateTime.Today.AddDays(30)).Where(x => x.Id == item.Batch.Id).ExecuteAffrows();
        // PosMain's 近效期 badge (its query names the batch table in SQL).
        Assert.Equal(1, Get<GoodsBaseinfoDal>().CountNearExpiryGoods(db.TenantId, 90));
    }

    [Fact]
    public async Task MemberBalanceSale_IsTakenOnceFromTheBalance_NotCountedAsElectronic()
    {
        var item = AddGoods("P10002", 15m, 10);
        var memberDal = Get<MemberDal>();
        // The member is saved with no balance; the recharge record below puts ¥100 on it.
        var member = memberDal.SaveMember(new CreateMemberParam { TenantId = db.TenantId, Member = new MemberDto { Id = Guid.NewGuid(),
            MemberCode = memberDal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId }), MemberName = "钱七", DiscountRate = 100 } });
        Assert.True(memberDal.CreateMemberBalanceRecord(new CreateMemberBalanceRecordParam { TenantId = db.TenantId,
            Model = new MemberBalanceRecordDto { MemberId = member.Id, RechargeAmt = 100, TotalAmt = 100, ChangeType = ChargeRecordType.MemberCharge, PayType = PayType.Cash } }));
        // PosMain's member search hands the member to the session.
        member = Assert.Single(memberDal.PosQuickSearchMember(member.MemberCode));

        var session = await Cart(item, 2, member);
        // Two items at ¥15 make ¥30, all of it paid from the card; the balance must go from 100 to
        // 70 exactly once and the electronic amount stays 0.
        var orderNo = await Save(session, PayType.MemberCard, 30m);

        var sale = ReadBack(orderNo);
        Assert.Equal((30m, 0m, PayType.MemberCard), (sale.MemberCardPayAmt, sale.ElecPayAmt, sale.PayType));
        Assert.Equal(70m, memberDal.GetMemberEntityById(member.Id).Balance);
        Assert.Equal(8, Stock(item.Batch));
    }

    [Fact]
    public async Task MemberCardSplit_WithAnAmountTypedAboveAShortBalance_TakesNoMoreThanTheBalance()
    {
        var session = await Cart(AddGoods("P10011", 15m, 10), 2); // ¥30.00 due, the card holds ¥20.00
        var payAmount = 0m;
        await using var pages = new BunitContext();
        // payAmount is captured from the panel's PayAmountChanged callback, so the value the
        // tender receives is what the panel reports for the typed text.
        var panel = pages.Render<Jalvanor.Erp.Windows.Service.Pages.Pos.Components.PosMemberCardPanel>(ps => ps
            .Add(p => p.MemberBalance, 20m).Add(p => p.RemainingPayable, session.RemainingPayable).Add(p => p.PayAmountChanged, (decimal v) => payAmount = v));

        // The cashier types 50 into 扣款金额, then presses 先扣 … 余额（剩余用其他方式）.
        panel.Find("input").Input("50");
        // With ¥50 typed, ¥20 on the card and ¥30 due, the tender is capped at the ¥20 balance and
        // switchToCash asks for the remaining ¥10 another way.
        Assert.True(PosCheckoutService.AddMemberCardTender(session, payAmount, out var switchToCash));

        Assert.Equal((20m, true), (Assert.Single(session.ConfirmedTenders).Amount, switchToCash));
    }

    [Fact]
    public async Task PointsExchange_ConfirmDoubleClicked_IsDoneOnce()
    {
        var memberDal = Get<MemberDal>();
        var member = memberDal.SaveMember(new CreateMemberParam { TenantId = db.TenantId, Member = new MemberDto { Id = Guid.NewGuid(),
            MemberCode = memberDal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId }), MemberName = "冯二", DiscountRate = 1m } });
        // 200 points are set directly; the plan below trades 100 points for ¥5 of balance, so one
        // exchange leaves 100 points and ¥5.
        fsql.Update<MemberEntity>().Set(m => m.CurrIntegral, 200m).Where(m => m.Id == member.Id).ExecuteAffrows();
        fsql.Insert(new MemberIntegralPlanEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, PlanName = "100积分换5元", PrizeName = "余额", IntegralQty = 100,
            PrizeMode = IntegralPrizeMode.Give, BlanceAmount = 5m, IsAllowCheckoutDeduct = true }).ExecuteAffrows();
        await using var pages = new BunitContext();
        // The panel's services are taken from the test scope, so the panel writes through the same
        // DAL and tenant the assertions read.
        pages.Services.AddSingleton(Get<ISystemContext>()).AddSingleton(Get<ICurrentUser>()).AddSingleton(memberDal);
        var panel = pages.Render<Jalvanor.Erp.Windows.Service.Pages.Pos.Components.PosPointsPanel>(ps => ps
            .Add(p => p.Member, Assert.Single(memberDal.PosQuickSearchMember(member.MemberCode))));
        // Waits for the panel to finish loading the plans before the confirm button is looked up.
        panel.WaitForState(() => panel.FindAll("button").Any(b => b.TextContent.Contains("确认兑换")));

        // The second click arrives before the disabled button reaches the browser.
        var confirm = panel.FindAll("button").Single(b => b.TextContent.Contains("确认兑换"));
        // Both clicks are started before either finishes; only one exchange may land, which the
        // point and balance check below proves.
        await Task.WhenAll(confirm.ClickAsync(new()), confirm.ClickAsync(new()));

        var saved = memberDal.GetMemberEntityById(member.Id);
        Assert.Equal((100m, 5m), (saved.CurrIntegral, saved.Balance));
    }

    [Fact]
    public async Task Return_OfACashSale_PutsTheStockBack_AndRefundsInCash()
    {
        var item = AddGoods("P10003", 10m, 5);
        var session = await Cart(item, 3);
        session.SetCashExact();
        // Three items at ¥10 paid exactly in cash; the batch goes from 5 to 2.
        var sale = ReadBack(await Save(session, PayType.Cash));

        // PosReturn's rows: the sold lines, one box taken back.
        var rows = sale.Details.Select(d => new ReturnItemViewModel { GoodCode = d.GoodCode, GoodName = d.GoodName, BatchNo = d.BatchNo, Price = d.Price,
            OriginalQty = d.Quantity, ReturnQty = 1, CostPrice = d.CostPrice, TradingUnit = d.TradingUnit, MftDate = d.MftDate, UsefulDate = d.UsefulDate }).ToList();
        // Each sold line becomes a return row with one unit taken back, copying price, batch and
        // dates from the sale.
        var result = await Get<PosReturnService>().CreateReturnOrderAsync(sale, rows, "顾客退货");

        Assert.True(result.Success);
        // One unit at ¥10 is refunded, all in cash as the sale was paid, and the batch goes back
        // from 2 to 3.
        Assert.Equal(10m, result.TotalRefund);
        Assert.Equal(("cash", 10m), (Assert.Single(result.RefundBreakdown).PayType, result.RefundBreakdown[0].Amount));
        Assert.Equal(3, Stock(item.Batch));
        // The returned quantities recorded against the original order add up to the one unit.
        Assert.Equal(1, Get<TradeSaleDal>().GetReturnedQtyByOriginalOrder(sale.OrderNo).Values.Sum());
    }

    [Fact]
    public async Task ShiftHandover_SumsTheCashiersTakingsOnTheTill_AndStartsTheNextShift()
    {
        // The cashier's account, whose LastShiftTime marks where the next shift starts.
        fsql.Insert(new UserAccountEntity { Id = db.User.Id!.Value, TenantId = db.TenantId, LoginName = "cashier-" + PosId, UserName = db.User.UserName }).ExecuteAffrows();
        var session = await Cart(AddGoods("P10004", 20m, 10), 1);
        // ¥100 is received for a ¥20 item; the expected cash below is the ¥20 taken, not the note
        // handed over.
        session.SetCashReceived(100m);
        await Save(session, PayType.Cash);

        // PosShift: the summary since the last handover, for this cashier on this till, then the handover record.
        var shiftDal = Get<AccountChangeshiftRecordDal>();
        // Rebuilds PosShift's query each time: from the last handover, or from midnight when there
        // is none, up to now, for this cashier on this till.
        TradeShiftSummaryDto Summary()
        {
            var param = Get<ModelCreatorService>().Create<GetTradeShiftSummaryParam>();
            param.StartTime = shiftDal.GetLastShiftTime(db.User.Id!.Value) ?? DateTime.Today;
            param.EndTime = DateTime.Now;
            param.CashierId = db.User.UserCode;
            param.PosCode = PosId;
            return Get<TradeHomeDal>().GetShiftSummary(param);
        }
        var summary = Summary();
        // One sale of ¥20, all of it cash.
        Assert.Equal((1, 20m, 20m), (summary.SaleCount, summary.TotalSaleAmt, summary.ShiftCashAmt));

        // The handover record copies the summary's totals, so the last completed record for the
        // till shows the ¥20 cash.
        var record = Get<ModelCreatorService>().Create<AccountChangeshiftRecordDto>();
        record.Id = Guid.NewGuid();
        record.CashierId = db.User.Id!.Value;
        record.PosCode = PosId;
        record.BeginDate = DateTime.Today;
        record.EndDate = record.RecordDate = DateTime.Now;
        record.ChangeShiftsType = true;
        record.SaleCount = summary.SaleCount;
        record.TotalSaleAmt = summary.TotalSaleAmt;
        record.ShiftCashAmt = summary.ShiftCashAmt;
        var create = Get<ModelCreatorService>().Create<CreateAccountChangeshiftRecordParam>();
        create.Model = record;
        // Saving the record is what moves the cashier's last shift time, so the next summary
        // starts after this sale.
        shiftDal.Create(create);

        Assert.Equal(20m, shiftDal.GetLastCompletedShiftRecord(PosId).ShiftCashAmt);
        // The next shift's summary starts at this handover (to the second the database keeps).
        Assert.Equal(record.EndDate!.Value, shiftDal.GetLastShiftTime(db.User.Id!.Value)!.Value, TimeSpan.FromSeconds(1));
    }

    /// <summary>The shift's 面额清点, result visible: a new system amount from the shift page redraws the difference.</summary>
    [Fact]
    public async Task CashCounter_GivenANewExpectedAmount_ShowsTheNewDifference()
    {
        await using var pages = new BunitContext();
        // The system expects ¥100 before anything is counted.
        var counter = pages.Render<Jalvanor.Erp.Windows.Service.Pages.Pos.Components.PosCashCounter>(ps => ps.Add(p => p.ExpectedAmount, 100m));
        counter.Find(".cc-blind-toggle").Click();
        counter.FindAll(".cc-count-input")[0].Input("1"); // one ¥100 note

        // Only the expected amount changes: one ¥100 note against ¥150 gives a difference of
        // ¥-50.00, which shows whether the difference is recalculated from the new parameter.
        counter.Render(ps => ps.Add(p => p.ExpectedAmount, 150m));

        Assert.Equal("¥-50.00", counter.Find(".cc-diff-result .cc-diff-value").TextContent.Trim());
    }

    /// <summary>PosMain's 配伍禁忌 dialog, open: a new list of as many warnings shows its own drug pairs.</summary>
    [Fact]
    public async Task DrugInteractionAlert_GivenANewListOfTheSameLength_ShowsItsDrugs()
    {
        await using var pages = new BunitContext();
        var alert = pages.Render<PosDrugInteractionAlert>();
        // The first list is rendered with the dialog visible, so the second render only swaps the
        // warnings for a list of the same length.
        alert.Render(ps => ps.Add(p => p.Visible, true).Add(p => p.Warnings, new List<DrugInteractionWarning> { new() { DrugA = "阿司匹林", DrugB = "华法林" } }));

        alert.Render(ps => ps.Add(p => p.Warnings, new List<DrugInteractionWarning> { new() { DrugA = "甲硝唑", DrugB = "头孢曲松" } }));

        Assert.Contains("甲硝唑", alert.Find(".dia-drugs").TextContent);
    }

    /// <summary>PosMain's 快速切换收银员: the right password signs the other cashier in through the browser's /api/auth/login, then the switch is reported.</summary>
    [Fact]
    public async Task CashierSwitch_WithTheRightPassword_SignsInThroughTheBrowser_AndReportsTheSwitch()
    {
        var loginName = "zhang-" + PosId;
        // The account is active and marked as a saler; the test types "123456" for it below.
        fsql.Insert(new UserAccountEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, LoginName = loginName, UserCode = PosId, UserName = "张三",
            Password = "E1DB6F0379E148A24BE84916D1457BD0", State = true, IsSaler = true }).ExecuteAffrows();
        await using var pages = new BunitContext();
        // Loose mode lets JS calls with no setup return defaults instead of failing the render.
        pages.JSInterop.Mode = JSRuntimeMode.Loose;
        // The fetch module's json call answers success, standing in for the browser's reply from
        // the sign-in endpoint.
        pages.JSInterop.SetupModule(i => i.Identifier == "fetch").Setup<JsonElement>("json").SetResult(JsonDocument.Parse("{\"success\":true}").RootElement);
        pages.Services.AddSingleton(Get<ISystemContext>()).AddSingleton(Get<ICurrentUser>()).AddSingleton(Get<ModelCreatorService>()).AddSingleton(Get<SysUserAccountDal>());
        UserAccountDto? switched = null;
        var panel = pages.Render<PosCashierSwitch>(ps => ps.Add(p => p.Visible, true).Add(p => p.OnSwitched, (UserAccountDto u) => switched = u));

        panel.Find("#switch-username").Input(loginName);
        panel.Find("#switch-password").Input("123456");
        await panel.Find(".switch-confirm-btn").ClickAsync(new());

        // Exactly one fetch must be made, and its first argument is the sign-in URL.
        Assert.Equal("/api/auth/login", Assert.Single(pages.JSInterop.Invocations["fetch"]).Arguments[0]);
        // OnSwitched receives the account that was typed in, which shows the switch was reported
        // after the sign-in.
        Assert.Equal(loginName, switched?.LoginName);
    }

    /// <summary>PosLock: the fifth wrong password signs out through the browser's /api/auth/logout, then goes to the sign-in.</summary>
    [Fact]
    public async Task Lock_FifthWrongPassword_SignsOutThroughTheBrowser_ThenGoesToSignIn()
    {
        await using var pages = new BunitContext();
        pages.JSInterop.Mode = JSRuntimeMode.Loose;
        // Only the system context and current user are borrowed; PosLock's other calls go to
        // bUnit's loose JS runtime and test navigation manager.
        pages.Services.AddSingleton(Get<ISystemContext>()).AddSingleton(Get<ICurrentUser>());
        var page = pages.Render<PosLock>();

        // Five wrong tries; a single logout fetch is expected, so the earlier four must not sign
        // out.
        for (var i = 0; i < 5; i++)
        {
            page.Find(".lock-password-input").Input("wrong");
            await page.Find(".lock-unlock-btn").ClickAsync(new());
        }

        Assert.Equal("/api/auth/logout", Assert.Single(pages.JSInterop.Invocations["fetch"]).Arguments[0]);
        // The navigation manager is bUnit's test double, so its Uri shows where the page
        // navigated.
        Assert.EndsWith("/pos/login", pages.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task SuspendedSale_IsKeptWhileAnotherIsSold_ThenResumedAndSaved()
    {
        var kept = AddGoods("P10005", 8m, 10);
        // Two items at ¥8 make ¥16 on the order that will be parked.
        var session = await Cart(kept, 2);
        var keptOrderNo = session.Main!.OrderNo;
        // PosMain 挂单: the cart is parked and a fresh order starts.
        await session.HangCurrentOrderAsync();
        Assert.Empty(session.Details);
        // Parking clears the cart and starts a fresh order with a different number.
        Assert.NotEqual(keptOrderNo, session.Main!.OrderNo);

        var other = AddGoods("P10006", 5m, 10);
        session.AddDetail(Get<PosCartService>().BuildSaleDetail(other.Goods, other.Batch, false, null, session.Main!.OrderNo, null, null));
        session.RecalcSaleAmounts();
        session.SetCashExact();
        // The other customer's sale takes one from its batch, 10 to 9, while the parked order
        // keeps its stock untouched.
        await Save(session, PayType.Cash);

        // 取回挂单, as PosMain does it: resume, promotions again, then checkout.
        await session.NewTransactionAsync();
        session.ResumeOrder(Assert.Single(session.HangOrders));
        await session.ApplyPromotionsAsync();
        session.RecalcSaleAmounts();
        session.SetCashExact();
        // The resumed order is saved under its original number, and only now does its batch go
        // from 10 to 8.
        Assert.Equal(keptOrderNo, await Save(session, PayType.Cash));

        Assert.Empty(session.HangOrders);
        Assert.Equal((8, 9), (Stock(kept.Batch), Stock(other.Batch)));
        Assert.Equal(16m, ReadBack(keptOrderNo).TotalAmt);
    }

    [Fact]
    public async Task SuspendedSale_WithABankCardTender_KeepsItForItsOwnResume_NotForTheNextCustomer()
    {
        var session = await Cart(AddGoods("P10010", 10m, 10), 2);
        // PosCheckout's 银行卡 tab takes 5 of the 20, then the cashier parks the order.
        session.AddTender(PayType.BankCard, 5m);
        await session.HangCurrentOrderAsync();
        // Parking leaves no tender or cash received behind for the next customer.
        Assert.Equal((0, 0m), (session.ConfirmedTenders.Count, session.CashReceived));

        session.ResumeOrder(Assert.Single(session.HangOrders));
        // Resuming brings the parked tender back, so ¥5 is already paid.
        Assert.Equal((PayType.BankCard, 5m), (Assert.Single(session.ConfirmedTenders).PayType, session.TotalPaidAmount));
    }

    [Fact]
    public async Task ReceiptRender_OfATwoItemCashSale_ListsBothLinesAndTheTakings()
    {
        var first = AddGoods("P10007", 12m, 10);
        var second = AddGoods("P10008", 3.5m, 10);
        var session = await Cart(first, 1);
        // Both goods share the name AddGoods gives them, which is why two receipt lines below
        // contain it.
        session.AddDetail(Get<PosCartService>().BuildSaleDetail(second.Goods, second.Batch, false, null, session.Main!.OrderNo, null, null));
        session.RecalcSaleAmounts();
        // ¥12 + ¥3.50 = ¥15.50 due; ¥20 received leaves ¥4.50 change, and both amounts are checked
        // in the receipt text.
        session.SetCashReceived(20m);
        var orderNo = await Save(session, PayType.Cash);
        Assert.Equal((9, 9), (Stock(first.Batch), Stock(second.Batch)));

        // What the shell fetches to print: GET api/shell-data/print/receipt-render?OrderNos=...
        var controller = ActivatorUtilities.CreateInstance<ShellDataApiController>(scope.ServiceProvider);
        var render = controller.GetReceiptRender(new ShellPrintByOrderNosInput { OrderNos = [orderNo] }).Value!;

        var text = string.Join("\n", render.Lines.Select(l => l.Text));
        Assert.Contains(orderNo, text);
        Assert.Equal(2, render.Lines.Count(l => l.Text.Contains("阿莫西林胶囊")));
        Assert.Contains("15.50", text);
        Assert.Contains("4.50", text);
        // An unknown order number gives a NotFound result instead of an empty receipt.
        Assert.IsType<Microsoft.AspNetCore.Mvc.NotFoundObjectResult>(controller.GetReceiptRender(new ShellPrintByOrderNosInput { OrderNos = ["NO-SUCH"] }).Result);
    }

    [Fact]
    public async Task BridgeRequest_AnsweredByTheShell_GivesItsResult()
    {
        // The reply carries the shell's answer with its payload as a JSON string, which the bridge
        // turns into the typed result.
        var js = new ShellJsRuntime(TimeSpan.FromSeconds(5)) { Reply = """{"requestId":"r1","action":"PrintPosReceipt","success":true,"payload":"{\"printed\":true}","error":""}""" };
        var result = await new WebViewBridgeService(js).CallAsync<PrintPosReceiptResult>(BridgeActions.PrintPosReceipt, new PrintPosReceiptInput { OrderNo = "XS001" });

        Assert.True(result!.Printed);
        // Sent holds the arguments of the last webviewBridge.call, so the order number must have
        // been passed to the shell.
        Assert.Contains("XS001", js.Sent);
    }

    [Fact]
    public async Task BridgeRequest_NeverAnswered_EndsAtTheInteropTimeout()
    {
        // No Reply is set, so the call stays pending until the 200 ms default timeout cancels it.
        var js = new ShellJsRuntime(TimeSpan.FromMilliseconds(200));
        // ThrowsAnyAsync also accepts types derived from OperationCanceledException, such as a
        // TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new WebViewBridgeService(js).CallAsync<PrintPosReceiptResult>(BridgeActions.PrintPosReceipt, new PrintPosReceiptInput { OrderNo = "XS002" }));
    }

    /// <summary>
    /// A circuit's JS runtime inside the shell: webviewBridge.isAvailable is true and webviewBridge.call resolves with
    /// <see cref="Reply"/> (the shell's message), or never when it is null, so the runtime's call timeout applies.
    /// </summary>
    private sealed class ShellJsRuntime : JSRuntime
    {
        /// <summary>
        /// The shell's message; null means webviewBridge.call is never answered.
        /// </summary>
        public string? Reply;
        public string Sent = string.Empty;

        /// <summary>
        /// DefaultAsyncTimeout applies to calls made without their own cancellation token, which is
        /// how the bridge timeout test ends.
        /// </summary>
        public ShellJsRuntime(TimeSpan timeout) => DefaultAsyncTimeout = timeout;

        protected override void BeginInvokeJS(long taskId, string identifier, string? argsJson, JSCallResultType resultType, long targetInstanceId)
        {
            // Only the bridge call is recorded; the availability check would otherwise overwrite
            // the captured arguments.
            if (identifier == "webviewBridge.call") Sent = argsJson ?? string.Empty;
            // The availability check always answers true; every other identifier gets the reply
            // serialized as a JSON string, or no answer at all.
            var result = identifier == "webviewBridge.isAvailable" ? "true" : Reply == null ? null : System.Text.Json.JsonSerializer.Serialize(Reply);
            // The array is the runtime's result format of task id, success flag and result;
            // passing it to EndInvokeJS completes the pending call with that result.
            if (result != null) DotNetDispatcher.EndInvokeJS(this, $"[{taskId},true,{result}]");
        }

        /// <summary>
        /// No .NET method is ever invoked from this fake JS side, so there is nothing to report
        /// back.
        /// </summary>
        protected override void EndInvokeDotNet(DotNetInvocationInfo invocationInfo, in DotNetInvocationResult invocationResult) { }
    }
}
