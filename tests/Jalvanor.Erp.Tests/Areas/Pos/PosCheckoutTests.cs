using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Tests.Areas.LicensingPayments;
using Jalvanor.Erp.Tests.Areas.Medical;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Member;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Pos;

/// <summary>
/// PosCheckout's jobs through the services RunNormalMode registers (one scope for one cashier's circuit): the scan tender
/// charged through Huifu against the gateway stand-in and confirmed by hand, the member level's discount, the insurance settlement's handler.
/// </summary>
[Collection("SalesSideDb")]
public sealed class PosCheckoutTests : IClassFixture<StandIns>, IClassFixture<YbPlatformStandIn>, IDisposable
{
    private readonly SalesSideDb db;
    private readonly StandIns gateway;
    private readonly ShellStandIn shell;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;
    private readonly IDisposable audit;
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    public PosCheckoutTests(SalesSideDb db, StandIns gateway, YbPlatformStandIn platform)
    {
        (this.db, this.gateway) = (db, gateway);
        shell = new ShellStandIn(platform.Url);
        root = shell.NormalModeServices(db.User);
        scope = root.CreateScope();
        Get<IPosTerminalContext>().Set("POS-CK", "test-machine");
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    }

    public void Dispose()
    {
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>One item of <paramref name="price"/> in PosMain's cart, recalculated as PosCheckout opens.</summary>
    private async Task<PosSaleSessionService> Cart(decimal price, MemberDto? member = null)
    {
        var code = "K" + Random.Shared.Next(100000, 999999);
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "维生素C片", Unit = "瓶",
            GoodType = GoodsType.XiYao, SalePrice = price, LastBuyinPrice = 4m, StockQuantity = 5 };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = 5,
            CostPrice = 4m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        fsql.Insert(goods).ExecuteAffrows();
        fsql.Insert(batch).ExecuteAffrows();
        var session = Get<PosSaleSessionService>();
        await session.NewTransactionAsync();
        session.Member = member;
        session.AddDetail(Get<PosCartService>().BuildSaleDetail(goods, batch, false, member, session.Main!.OrderNo, null, null));
        session.RecalcSaleAmounts();
        return session;
    }

    /// <summary>The payment settings page's merchant settings (聚合支付 enabled), the gateway address pointing at the stand-in.</summary>
    private async Task EnableHuifu()
    {
        var (privateKey, publicKey) = HuifuSignature.GenerateMerchantKeyPair();
        using var http = new HttpClient();
        await Get<PayMerchantConfigDal>().SaveConfigAsync(new PayMerchantConfigEntity { Enabled = true, SysId = "6666000100000000", ProductId = "TEST",
            HuifuId = "6666000100000001", GatewayUrl = gateway.GatewayUrl, PrivateKey = PayCredentialProtector.Protect(privateKey), MerchPublicKey = publicKey,
            HuifuPublicKey = await http.GetStringAsync(gateway.GatewayUrl + "/public-key") });
    }

    /// <summary>A ¥20.00 item sold for cash, 会员价 on, to the member as the POS holds them; the saved sale's total.</summary>
    private async Task<decimal> TwentyYuanItemPaidBy(MemberDto posMember)
    {
        ProgramSettings.Save(scope.ServiceProvider, db.TenantId, new() { ["IsMemberPrice"] = "1" });
        Get<ISystemContext>().RefreshSettings();
        var session = await Cart(20m, posMember);
        session.SetCashExact();
        var checkout = Get<PosCheckoutService>();
        Assert.True(checkout.ConfirmPayment(session, PayType.Cash, string.Empty, 0m, string.Empty));
        Assert.True((await checkout.VerifyAndSaveOrderAsync(session)).success);
        var orderNo = session.Main!.OrderNo;
        return fsql.Select<TradeSaleMainEntity>().Where(m => m.OrderNo == orderNo).First().TotalAmt;
    }

    private MemberDto SaveMember(MemberDal memberDal, int level, string name) => memberDal.SaveMember(new CreateMemberParam { TenantId = db.TenantId,
        Member = new MemberDto { Id = Guid.NewGuid(), MemberLevel = level, MemberCode = memberDal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId }),
            MemberName = name, DiscountRate = 1m } });

    [Fact]
    public async Task ScanTender_WithHuifuEnabled_LeftProcessingByTheGateway_IsNotSavedAsPaid_NorChargedAgainByASecondPress()
    {
        await EnableHuifu();
        var session = await Cart(12.5m);
        var checkout = Get<PosCheckoutService>();

        // 确认收款 pressed twice, as the checkout page does it (its failure rolls the tenders back).
        for (var press = 0; press < 2; press++)
        {
            Assert.True(checkout.ConfirmPayment(session, PayType.Elec, "134567890123456789", 0m, string.Empty));
            var (saved, error) = await checkout.VerifyAndSaveOrderAsync(session);
            PosCheckoutService.RollbackPayment(session);
            Assert.False(saved);
            Assert.Contains("处理中", error);
            Assert.NotEmpty(checkout.ProcessingReqSeqId); // 人工确认收款 offered
        }

        var orderNo = session.Main!.OrderNo;
        Assert.False(fsql.Select<TradeSaleMainEntity>().Where(m => m.OrderNo == orderNo).Any());
        var flow = Assert.Single(fsql.Select<PayTransactionEntity>().Where(t => t.OrderNo == orderNo).ToList());
        Assert.Equal(("P", 12.5m), (flow.TransStat, flow.TransAmt));
    }

    [Fact]
    public async Task ScanTender_LeftProcessing_ThenTheCartChanged_IsChargedAgainForTheNewAmount()
    {
        await EnableHuifu();
        var session = await Cart(12.5m);
        var checkout = Get<PosCheckoutService>();
        Assert.True(checkout.ConfirmPayment(session, PayType.Elec, "134567890123456789", 0m, string.Empty));
        Assert.False((await checkout.VerifyAndSaveOrderAsync(session)).success);
        PosCheckoutService.RollbackPayment(session);

        // Esc back to PosMain, one more of the item, PosCheckout opened again and 确认收款 pressed on ¥25.00.
        await session.IncrementQuantityAsync(session.Details[0]);
        session.RecalcSaleAmounts();
        Assert.True(checkout.ConfirmPayment(session, PayType.Elec, "134567890123456789", 0m, string.Empty));
        Assert.False((await checkout.VerifyAndSaveOrderAsync(session)).success);

        var orderNo = session.Main!.OrderNo;
        var flows = fsql.Select<PayTransactionEntity>().Where(t => t.OrderNo == orderNo).OrderBy(t => t.ReqSeqId).ToList();
        Assert.Equal([("P", 12.5m), ("P", 25m)], flows.Select(t => (t.TransStat, t.TransAmt)));
        Assert.Equal(flows[1].ReqSeqId, checkout.ProcessingReqSeqId); // 人工确认收款 confirms the ¥25.00 charge
    }

    [Fact]
    public async Task ScanTender_LeftProcessing_ConfirmedByHandByTheCashier_IsSavedOnceWithoutChargingAgain_UnderTheMember()
    {
        await EnableHuifu();
        var member = Assert.Single(Get<MemberDal>().PosQuickSearchMember(SaveMember(Get<MemberDal>(), 1, "钱七").MemberCode)); // as the POS member search hands it on
        var session = await Cart(12.5m, member);
        var checkout = Get<PosCheckoutService>();
        Assert.True(checkout.ConfirmPayment(session, PayType.Elec, "134567890123456789", 0m, string.Empty));
        Assert.False((await checkout.VerifyAndSaveOrderAsync(session)).success);
        PosCheckoutService.RollbackPayment(session);

        // The checkout's 人工确认收款 (PosCheckout.OnManualConfirmAsync): the processing flow confirmed by hand, then the scan tender confirmed again.
        Assert.True(await Get<HuifuPayService>().ConfirmManuallyAsync(checkout.ProcessingReqSeqId));
        Assert.True(checkout.ConfirmPayment(session, PayType.Elec, "134567890123456789", 0m, string.Empty));
        Assert.True((await checkout.VerifyAndSaveOrderAsync(session)).success);

        var orderNo = session.Main!.OrderNo;
        Assert.Equal(member.MemberCode, Assert.Single(fsql.Select<TradeSaleMainEntity>().Where(m => m.OrderNo == orderNo).ToList()).MemberNo);
        var flow = Assert.Single(fsql.Select<PayTransactionEntity>().Where(t => t.OrderNo == orderNo).ToList());
        Assert.Equal(("S", true, 12.5m), (flow.TransStat, flow.IsManualConfirm, flow.TransAmt));
    }

    [Fact]
    public async Task MemberOfA95PercentLevel_PaysNineteenForATwentyYuanItem()
    {
        var memberDal = Get<MemberDal>();
        var member = SaveMember(memberDal, 3, "孙八");
        // The level page saves 0.95 for the level and puts it on the level's members.
        memberDal.SaveLevelConfigs([new MemberLevelConfigEntity { LevelCode = 3, LevelName = "银卡", DiscountRate = 0.95m }]);

        Assert.Equal(19m, await TwentyYuanItemPaidBy(Assert.Single(memberDal.PosQuickSearchMember(member.MemberCode))));
    }

    /// <summary>Pages rendered in the services RunNormalMode registers (bUnit).</summary>
    private sealed class Pages(SalesSideDb db) : NormalModePageContext(db);

    /// <summary>A new member saved on /management/member/edit after a click on the 银卡 card (no level configuration for it), as the POS finds them.</summary>
    private async Task<MemberDto> SavedAsSilverOnTheEditPage(string name, string? typedRate = null)
    {
        await using var pages = new Pages(db);
        pages.ComponentFactories.AddStub<AntDesign.TextArea>(); // 备注 measures itself through JS after rendering
        var page = pages.Render<MemberEdit>();
        page.WaitForState(() => page.Find("input[disabled]").GetAttribute("value") is { Length: > 0 }); // the new member's code
        page.Find(".member-level-card.level-silver").Click();
        page.Find("input[placeholder=请输入会员姓名]").Input(name);
        page.Find("input[placeholder=请输入会员姓名]").Change(name);
        if (typedRate != null)
        {
            AngleSharp.Dom.IElement Rate() => page.FindAll(".member-edit-field").Single(f => f.QuerySelector("label")!.TextContent == "折扣率").QuerySelector("input")!;
            Rate().Input(typedRate);
            Rate().Change(typedRate);
            Rate().Blur();
            page.WaitForAssertion(() => Assert.Equal(typedRate, Rate().GetAttribute("value"))); // the number box takes the typed value a moment later
        }
        await page.InvokeAsync(() => page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new()));
        return Assert.Single(Get<MemberDal>().PosQuickSearchMember(name));
    }

    [Fact]
    public async Task MemberSavedAsSilverOnTheEditPage_PaysNineteenForATwentyYuanItem_AndARateTypedAfterThePickIsKept()
    {
        Assert.Equal(19m, await TwentyYuanItemPaidBy(await SavedAsSilverOnTheEditPage("周九" + Random.Shared.Next(1000, 9999))));

        var typed = await SavedAsSilverOnTheEditPage("郑十" + Random.Shared.Next(1000, 9999), "0.80");
        Assert.Equal(0.80m, Get<MemberDal>().GetMemberEntityById(typed.Id).DiscountRate);
    }

    [Fact]
    public async Task MemberQuickRegisteredAtThePos_IsStoredWithoutDiscount_AndPaysFullPrice()
    {
        var member = await Get<PosSaleSessionService>().QuickRegisterMemberAsync("139" + Random.Shared.Next(10000000, 99999999), "吴十");

        Assert.Equal(1m, Get<MemberDal>().GetMemberEntityById(member.Id).DiscountRate);
        Assert.Equal(20m, await TwentyYuanItemPaidBy(member));
    }

    [Fact]
    public async Task InsuranceSettlement_SignsIn_ThenAsksTheShellToReadTheCard()
    {
        if (!fsql.Select<UserAccountEntity>().Where(u => u.UserCode == db.User.UserCode).Any())
            fsql.Insert(new UserAccountEntity { UserCode = db.User.UserCode, UserName = db.User.UserName, TenantId = db.TenantId }).ExecuteAffrows();
        ProgramSettings.Save(scope.ServiceProvider, db.TenantId, new() { ["YbAreaName"] = "黑龙江", ["MedicalInstitutionID"] = "H23010000001" });
        Get<ISystemContext>().RefreshSettings();
        var session = await Cart(20m);
        var yb = Get<PosYbSettlementHandler>();

        // PosCheckout?method=medical: 开始医保结算, then 读社保卡.
        await yb.StartPreSettleAsync(session.Main!.OrderNo, session.TotalPayable, session.Details, () => { });
        Assert.True(yb.YbOperateActive, yb.ErrorMessage);
        await yb.ReadCardAsync("SocialSecurityCard", string.Empty, () => { });

        Assert.Equal(BridgeActions.YbReadYBCardV2, shell.Messages.Last().Action);
        // The stand-in shell has no card reader: the read fails and the panel offers a retry from there.
        Assert.Equal((PosMedicalInsurancePanel.YbStep.ReadCard, true), (yb.FailedStep, yb.CanRetryFromFailed));
    }

    /// <summary>订单摘要's 追溯码 strip: a code on goods that need none does not stand in for a missing one, and a code scanned later shows.</summary>
    [Fact]
    public async Task OrderSummary_CountsOnlyCodesOnGoodsThatNeedOne_AndShowsACodeScannedLater()
    {
        var drug = new SaleListDto { GoodName = "维生素C片", GoodType = GoodsType.XiYao, Quantity = 1 };
        var details = new List<SaleListDto> { drug, new() { GoodName = "体温计", GoodType = GoodsType.YiLiaoQiXie, Quantity = 1, Remark = "[追溯码] 81000000000000000001" } };
        await using var pages = new BunitContext();
        var summary = pages.Render<PosOrderSummary>(ps => ps.Add(p => p.Details, details));
        summary.Render(ps => ps.Add(p => p.Details, details)); // PosCheckout redraws, e.g. as a tender tab is picked
        Assert.Equal("追溯码 0/1（缺 1 件）", summary.Find(".checkout-trace-strip span").TextContent);

        drug.Remark = "[追溯码] 81000000000000000002";
        summary.Render(ps => ps.Add(p => p.Details, details));

        Assert.Empty(summary.FindAll(".ci-trace-missing"));
    }
}
