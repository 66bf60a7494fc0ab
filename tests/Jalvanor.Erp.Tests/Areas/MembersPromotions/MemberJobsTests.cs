/*
 * Drives member features against the shared sales-side database. A member is created through
 * MemberDal, charged, then pays by card through a POS sale saved by SaleDal, which
 * PromotionPosTests also uses. Balance decreases go through two components rendered with bUnit in
 * Pos, a context holding the normal-mode services, and the same context renders the POS
 * quick-register dialog. Points changes go through ChangeMemberIntegral and are read back as
 * totals and records. Each test makes its own member, order numbers or phone, because other tests
 * share the tenant.
 */
using System.Reflection;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Member;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Blls;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Shared;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.MembersPromotions;

/// <summary>Members: recharged on the charge page, paying by member card at the POS, points earned by a sale and adjusted, a phone quick-registered once.</summary>
[Collection("SalesSideDb")]
public class MemberJobsTests(SalesSideDb db)
{
    /// <summary>
    /// A proxy of BllTests.NotCalled, used only as the system context handed to
    /// TraceUploadEnqueueService when SaleDal builds a sale DAL.
    /// </summary>
    private static readonly ISystemContext NoSystem = DispatchProxy.Create<ISystemContext, BllTests.NotCalled>();

    /// <summary>
    /// Builds TradeSaleDal the way the sale path wires it, each repository over the shared Fsql
    /// instance with its own unit of work. user defaults to the database's user; OwnTenant passes
    /// its own user so sales and queries run in its tenant.
    /// </summary>
    internal static TradeSaleDal SaleDal(SalesSideDb db, ICurrentUser? user = null)
    {
        var fsql = OrmDb.Instance.Fsql;
        var status = new MoncodeStatusRepositoryService();
        return new TradeSaleDal(user ?? db.User, new GoodsBatchRepositoryService(new JalvanorUnitOfWork(fsql)), status,
            new MoncodeRepositoryService(status, new TraceUploadEnqueueService(NoSystem), new TraceDownloadEnqueueService()),
            new YbReportEnqueueService(), new MemberRepository(fsql, new JalvanorUnitOfWork(fsql)));
    }

    /// <summary>
    /// Saves a member under a code from CreateMemberCode and returns the saved DTO, whose Id and
    /// MemberCode the tests use.
    /// </summary>
    private MemberDto NewMember(MemberDal dal, string name) =>
        dal.SaveMember(new CreateMemberParam { TenantId = db.TenantId, Member = new MemberDto { Id = Guid.NewGuid(), MemberCode = dal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId }), MemberName = name } });

    /// <summary>A POS sale of one box paid wholly by member card, as the checkout saves it.</summary>
    private void PayByCard(string goodCode, string memberCode, decimal amount)
    {
        var fsql = OrmDb.Instance.Fsql;
        var batchNo = "B" + goodCode;
        // Goods and batch are inserted only the first time a code is used. A later sale of the
        // same code reuses that batch of 10, and the goods keep the price of the first call.
        if (!fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == goodCode).Any())
        {
            fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goodCode, GoodName = "维生素C片", Unit = "盒", GoodType = GoodsType.XiYao, SalePrice = amount, StockQuantity = 10 }).ExecuteAffrows();
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goodCode, BatchNo = batchNo, StockQuantity = 10, CostPrice = 1m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();
        }
        // Twelve hex digits from a new GUID keep each order number distinct in the shared
        // database.
        var orderNo = "XS" + Guid.NewGuid().ToString("N")[..12];
        var line = new SaleListDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, GoodCode = goodCode, BatchNo = batchNo, TradingUnit = "盒", Quantity = 1,
            SalePrice = amount, Price = amount, TotalAmt = amount, CostPrice = 1m, TotalCostAmt = 1m, GrossProfit = amount - 1m, MftDate = DateTime.Today.AddYears(-1), UsefulDate = DateTime.Today.AddYears(1) };
        // The whole amount is put on MemberCardPayAmt with PayType.MemberCard, so the sale draws
        // on the member's balance.
        var main = new SaleMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, OrderTime = DateTime.Now, PosCode = "POS-M", MemberNo = memberCode,
            TotalAmt = amount, TotalCostAmt = 1m, GrossProfit = amount - 1m, MemberCardPayAmt = amount, PayType = PayType.MemberCard };
        // The audit context stays pushed until the method returns, covering the save below.
        using var audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        SaleDal(db).CreateSaleInfo(new CreateSaleinfoParam { TenantId = db.TenantId, SaleInfo = new SaleInfoDto { Main = main, Details = new List<SaleListDto> { line } } });
    }

    [Fact]
    public void RechargedMember_PaysByCard_AndIsRefusedBeyondTheBalance()
    {
        var dal = new MemberDal(db.User);
        var member = NewMember(dal, "赵六");
        // The charge page: 100 paid in, recorded as a member charge.
        Assert.True(dal.CreateMemberBalanceRecord(new CreateMemberBalanceRecordParam { TenantId = db.TenantId,
            Model = new MemberBalanceRecordDto { MemberId = member.Id, RechargeAmt = 100, TotalAmt = 100, ChangeType = ChargeRecordType.MemberCharge, PayType = PayType.Cash } }));

        PayByCard("G5001", member.MemberCode, 40m);

        var after = dal.GetMemberEntityById(member.Id);
        // 100 charged minus 40 paid leaves 60, and the 40 counts as one consumption.
        Assert.Equal((60m, 40m, 1), (after.Balance, after.TotalConsumeAmt, after.ConsumeCount));
        var paid = Assert.Single(dal.GetRecentBalanceRecords(member.Id), r => r.ChangeType == ChargeRecordType.Sale);
        // The sale's balance record holds a change of -40, going from 100 to 60.
        Assert.Equal((ChargeRecordType.Sale, -40m, 100m, 60m), (paid.ChangeType, paid.TotalAmt, paid.PreAmt, paid.AfterAmt));

        // 80 on a 60 balance: the whole sale is refused and the balance stays.
        var ex = Assert.ThrowsAny<Exception>(() => PayByCard("G5001", member.MemberCode, 80m));
        // Any exception type passes, as long as its message carries the insufficient-balance text.
        Assert.Contains("余额不足", ex.Message);
        Assert.Equal(60m, dal.GetMemberEntityById(member.Id).Balance);
        // Only the charge and the first sale are recorded: the refused sale left no balance
        // record.
        Assert.Equal(2, dal.GetRecentBalanceRecords(member.Id).Count);
    }

    /// <summary>余额调整's 减少余额 by more than the balance: the balance stops at 0 and the record's change is what was taken.</summary>
    [Fact]
    public async Task BalanceDecreasedBeyondTheBalance_StopsAtZero()
    {
        var dal = new MemberDal(db.User);
        var member = NewMember(dal, "孙八");
        Assert.True(dal.CreateMemberBalanceRecord(new CreateMemberBalanceRecordParam { TenantId = db.TenantId,
            Model = new MemberBalanceRecordDto { MemberId = member.Id, RechargeAmt = 30, TotalAmt = 30, ChangeType = ChargeRecordType.MemberCharge, PayType = PayType.Cash } }));
        await using var page = new Pos(db);
        // The remark TextArea measures itself on first render; its reply type is internal to AntDesign.
        var info = typeof(AntDesign.TextArea).GetNestedType("TextAreaInfo", BindingFlags.NonPublic | BindingFlags.Public)!;
        // Calls bUnit's generic Setup<T>(matcher, isCatchAll) through reflection, because T is the
        // TextAreaInfo type found above. The matcher catches every JS call whose identifier
        // mentions TextArea.
        var handler = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", 1, [typeof(BunitJSInterop), typeof(InvocationMatcher), typeof(bool)])!.MakeGenericMethod(info)
            .Invoke(null, [page.JSInterop, (InvocationMatcher)(i => i.Identifier.Contains("TextArea")), false])!;
        // Completes those calls with a default TextAreaInfo, so the first render gets an answer.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, [Activator.CreateInstance(info)]);
        // The container is where the confirmation dialog appears when the drawer saves.
        var confirm = page.Render<AntDesign.AntContainer>();
        var drawer = page.Render<BalanceAdjustDrawer>(p => p.Add(x => x.Visible, true).Add(x => x.MemberId, member.Id));
        drawer.WaitForAssertion(() => Assert.Contains("减少余额", drawer.Markup));
        // Picks the decrease, then the -50 quick amount, then the correction reason; 50 is more
        // than the 30 balance.
        drawer.FindAll(".member-pill-btn").Single(b => b.TextContent.Contains("减少余额")).Click();
        drawer.FindAll(".recharge-amount-card").Single(c => c.TextContent.Trim() == "-50").Click();
        drawer.FindAll(".member-pill-btn").Single(b => b.TextContent == "纠错调整").Click();
        // The save click is not awaited yet, because it waits on the confirmation dialog. The
        // dialog is clicked next, and then the save task is awaited.
        var save = drawer.FindAll("button").Single(b => b.TextContent.Contains("确认调整余额")).ClickAsync(new());
        confirm.WaitForAssertion(() => confirm.FindAll("button").Single(b => b.TextContent.Trim() == "确认调整").Click());
        await save;

        Assert.Equal(0m, dal.GetMemberEntityById(member.Id).Balance);
        var taken = Assert.Single(dal.GetRecentBalanceRecords(member.Id), r => r.ChangeType == ChargeRecordType.Sys);
        // 30 before, -30 changed and 0 after: only what the balance held was taken, not the 50
        // asked for.
        Assert.Equal((30m, -30m, 0m), (taken.PreAmt, taken.TotalAmt, taken.AfterAmt));
    }

    [Fact]
    public async Task ResetBalance_DecreaseBeyondTheBalance_ChangesItOnlyDownToZero()
    {
        var dal = new MemberDal(db.User);
        var member = NewMember(dal, "钱七");
        Assert.True(dal.CreateMemberBalanceRecord(new CreateMemberBalanceRecordParam { TenantId = db.TenantId,
            Model = new MemberBalanceRecordDto { MemberId = member.Id, RechargeAmt = 30, TotalAmt = 30, ChangeType = ChargeRecordType.MemberCharge, PayType = PayType.Cash } }));

        // 余额调整: 减少余额 by the quick amount 50 on a balance of 30.
        await using var pages = new Pos(db);
        pages.ComponentFactories.AddStub<AntDesign.TextArea>(); // 调整原因 measures itself through JS after rendering
        var page = pages.Render<Jalvanor.Erp.Windows.Service.Pages.Management.Member.MemberResetBalance>(p => p.Add(x => x.MemberId, member.Id));
        // The danger-styled pill is clicked as the decrease button.
        await page.WaitForElement(".member-pill-btn.danger").ClickAsync(new());
        await page.FindAll(".recharge-amount-card").Single(c => c.TextContent.Trim() == "-50").ClickAsync(new());

        // 调整后 0.00 and 变化 -30.00, the change the record is saved with.
        Assert.Equal(new[] { "¥ 30.00", "¥ 0.00", "-30.00" }, page.FindAll(".member-adjust-preview-value").Select(v => v.TextContent.Trim()));
    }

    /// <summary>The POS's components rendered in the services RunNormalMode registers (bUnit).</summary>
    private sealed class Pos(SalesSideDb db) : NormalModePageContext(db);

    [Fact]
    public async Task PhoneQuickRegisteredAtThePos_IsRefusedASecondTime_AndNothingIsStored()
    {
        // An eight-digit random suffix makes it unlikely that an earlier run registered the phone.
        var phone = "137" + Random.Shared.Next(10000000, 99999999);
        await using var pos = new Pos(db);
        // PosMain's 快速注册会员 dialog: the phone typed, then 注册.
        async Task<string> Register()
        {
            // Each call renders a new dialog, so the second attempt keeps no state from the first.
            var dialog = pos.Render<PosQuickRegister>(p => p.Add(x => x.Visible, true));
            dialog.Find("input[type=tel]").Input(phone);
            await dialog.Find(".pos-btn-green").ClickAsync(new());
            // Returns the error text, or an empty string when no error element is shown.
            return dialog.FindAll(".qr-error").SingleOrDefault()?.TextContent ?? string.Empty;
        }

        Assert.Equal(string.Empty, await Register());
        Assert.Contains("该手机号已注册，请通过【查找会员】查询", await Register());
        // Only one member row carries the phone, because the refused attempt stored nothing.
        Assert.Equal(1, OrmDb.Instance.Fsql.Select<MemberEntity>().Where(m => m.Phone == phone).Count());
    }

    [Fact]
    public void PointsEarnedBySale_ThenAdjustedDown_KeepTotalsAndRecords()
    {
        var dal = new MemberDal(db.User);
        var member = NewMember(dal, "钱七");
        // As the POS books the points of a sale, then the reset-integral page takes 10 off.
        Assert.True(dal.ChangeMemberIntegral(new CreateMemberIntegralRecordParam { TenantId = db.TenantId,
            Model = new MemberIntegralRecordDto { MemberId = member.Id, ChangeIntegral = 30, ChangeType = IntegralRecordType.销售积分, BusiOrderNo = "XS-P1" } }));
        Assert.True(dal.ChangeMemberIntegral(new CreateMemberIntegralRecordParam { TenantId = db.TenantId,
            Model = new MemberIntegralRecordDto { MemberId = member.Id, ChangeIntegral = -10, ChangeType = IntegralRecordType.Adjust, Remark = "人工调整" } }));

        var after = dal.GetMemberEntityById(member.Id);
        // 30 earned minus 10 taken leaves 20 current points. The total stays at the 30 earned, and
        // the used points are the 10 taken.
        Assert.Equal((20m, 30m, 10m), (after.CurrIntegral, after.TotalIntegral, after.UsedIntegral));
        var records = dal.GetIntegralRecordListView(new MemberRecordListParam { MemberId = member.Id, PageIndex = 1, PageSize = 10 }).Values;
        Assert.Equal(2, records.Count);
        // The adjustment record runs from 30 to 20.
        Assert.Contains(records, r => r.ChangeType == IntegralRecordType.Adjust && r.PreIntegral == 30m && r.AfterIntegral == 20m);
    }
}
