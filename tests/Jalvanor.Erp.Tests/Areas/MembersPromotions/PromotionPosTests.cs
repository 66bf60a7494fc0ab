/*
 * Checks that promotions saved through PromotionDal, or rows inserted as a combo page would write
 * them, reach the POS. The first four tests ask TradeSaleBll, built over MemberJobsTests.SaleDal,
 * for line, order and combo plans in the shared tenant, so they pick out results by their own
 * order numbers or goods codes. The last three use OwnTenant, which gives a new tenant and audit
 * context so that only its own promotions apply. They run PosPromotionService.ApplyPromotionsAsync
 * over a cart and check each line's price and tag and the gift rows it adds.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Services;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.MembersPromotions;

/// <summary>Each promotion kind saved through PromotionDal, then asked for by the POS (TradeSaleBll, with the params PosPromotionService builds).</summary>
[Collection("SalesSideDb")]
public class PromotionPosTests(SalesSideDb db)
{
    /// <summary>
    /// The dates run from yesterday to tomorrow, so a query at DateTime.Now falls inside them.
    /// </summary>
    private PromotionMainDto Plan(string name, bool memberOnly = false) => new()
    {
        PromotionName = name, IsExecute = true, IsMemberOnly = memberOnly,
        StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1),
    };

    /// <summary>Gift and combo goods are goods of the store: the POS reads their name and price with the plan.</summary>
    private void AddGoods(params string[] codes)
    {
        // Inserts one goods row per code at price 5, with no batch.
        foreach (var code in codes)
            OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "赠品" + code, Unit = "盒", SalePrice = 5m }).ExecuteAffrows();
    }

    /// <summary>
    /// Every call builds a new TradeSaleBll over a new TradeSaleDal with the database user.
    /// </summary>
    private TradeSaleBll Pos() => new(MemberJobsTests.SaleDal(db));

    /// <summary>
    /// OrderAmount is quantity times price; for example, 3 boxes at 10 give 30.
    /// </summary>
    private SaleGoodsPromotionResultDto AskForLine(string goodCode, int qty, decimal price, bool member = false) =>
        Pos().GetGoodsPromotionPlan(new GetSaleGoodsPromotionParam { TenantId = db.TenantId, GoodCode = goodCode, Quantity = qty, UnitPrice = price, OrderAmount = qty * price, IsMember = member, OrderTime = DateTime.Now });

    [Fact]
    public void GoodsPromotions_ApplyToTheLine_OnlyOnceTheirThresholdIsMet()
    {
        AddGoods("G6004");
        var dal = new PromotionDal(db.User);
        // A member-only special price on G6001: 8 normally and 7.5 for members.
        dal.CreateGoodsSpecialPricePromotion(new CreatePromotionGoodsSpecialPriceParam { TenantId = db.TenantId, Model = Plan("会员特价", memberOnly: true),
            Details = new List<PromotionGoodsSpecialPriceDetailDto> { new() { GoodCode = "G6001", PromotionPrice = 8m, MemberPromotionPrice = 7.5m } } });
        // The bulk-set page's single discount: every 3 boxes, 2 off.
        dal.CreateGoodsDiscountPromotion(new CreatePromotionGoodsDiscountParam { TenantId = db.TenantId, Model = Plan("满3减2"),
            Details = new List<PromotionGoodsDiscountDetailDto> { new() { GoodCode = "G6002", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, DiscountAmt = 2 } } });
        // Buying 2 of G6003 gives one G6004, the goods added above.
        dal.CreateGoodsGiftPromotion(new CreatePromotionGoodsGiftParam { TenantId = db.TenantId, Model = Plan("买2赠1"),
            Details = new List<PromotionGoodsGiftDetailDto> { new() { GoodCode = "G6003", PromotionBase = PromotionBase.按数量, ConsumptionStart = 2, GiftGoodCode = "G6004", GiftNumber = 1 } } });

        Assert.Empty(AskForLine("G6001", 1, 10m).GoodsSpecialPricePromotions);   // member-only, no member
        // With member set to true, the one plan comes back with the member price 7.5.
        Assert.Equal(7.5m, Assert.Single(AskForLine("G6001", 1, 10m, member: true).GoodsSpecialPricePromotions).MemberPromotionPrice);
        // 2 boxes are below the threshold of 3, so no discount applies; 3 boxes bring the 2 off.
        Assert.Empty(AskForLine("G6002", 2, 10m).GoodsDiscountPromotions);
        Assert.Equal(2m, Assert.Single(AskForLine("G6002", 3, 10m).GoodsDiscountPromotions).DiscountAmt);
        // 1 box is below the threshold of 2, so no gift applies; 2 boxes bring one G6004.
        Assert.Empty(AskForLine("G6003", 1, 10m).GoodsGiftPromotions);
        Assert.Equal("G6004", Assert.Single(AskForLine("G6003", 2, 10m).GoodsGiftPromotions).GiftGoodCode);
    }

    [Fact]
    public void SingleDiscountList_ShowsAndStartsThePlanTheBulkSetPageSaved()
    {
        var dal = new PromotionDal(db.User);
        var plan = Plan("批量满减");
        // The plan is saved stopped, so the list first shows IsExecute as false.
        plan.IsExecute = false;
        // The saved header carries the OrderNo that Row uses to pick this plan from the list.
        var saved = dal.CreateGoodsDiscountPromotion(new CreatePromotionGoodsDiscountParam { TenantId = db.TenantId, Model = plan,
            Details = new List<PromotionGoodsDiscountDetailDto> { new() { GoodCode = "G6010", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, DiscountAmt = 2 } } });
        // The 单商品满减 list asks for its rows, and starts a plan, under PromotionType.FixedPriceDiscount.
        PromotionMainDto Row() => Assert.Single(dal.GetPromotionsList(new GetPromotionParam { TenantId = db.TenantId, PromotionType = PromotionType.FixedPriceDiscount,
            PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 100 } }).Values, r => r.OrderNo == saved.OrderNo);
        Assert.False(Row().IsExecute);
        // Starts the plan under FixedPriceDiscount, the same type the list is queried with.
        dal.ExecPromotion(new SetPromotionExecStatusParam { TenantId = db.TenantId, OrderNo = saved.OrderNo, PromotionType = PromotionType.FixedPriceDiscount, IsExecute = true });
        Assert.True(Row().IsExecute);
    }

    [Fact]
    public void OrderPromotions_ApplyFromTheirMinimumOrderAmount()
    {
        AddGoods("G6005");
        var dal = new PromotionDal(db.User);
        // An order discount of 10 once an order reaches 100.
        var discount = dal.CreateOrderDiscountPromotion(new CreatePromotionOrderDiscountParam { TenantId = db.TenantId, Model = Plan("满100减10"),
            Details = new List<PromotionOrderDiscountDetailDto> { new() { MinOrderAmount = 100m, DiscountType = 2, DiscountAmount = 10m } } });
        var gift = dal.CreateOrderGiftPromotion(new CreatePromotionOrderGiftParam { TenantId = db.TenantId, Model = Plan("满200赠"),
            Details = new List<PromotionOrderGiftDetailDto> { new() { MinOrderAmount = 200m, GiftGoodCode = "G6005", GiftQuantity = 1 } } });
        SaleOrderPromotionResultDto Ask(decimal amount) =>
            Pos().GetOrderPromotionPlan(new GetSaleOrderPromotionParam { TenantId = db.TenantId, OrderAmount = amount, OrderTime = DateTime.Now });

        // The tenant's other order promotions (other tests share the database) are left aside.
        Assert.DoesNotContain(Ask(99m).OrderDiscountPromotions, p => p.OrderNo == discount.OrderNo);
        // 150 reaches the discount's minimum of 100 but not the gift's minimum of 200; 200 reaches
        // the gift.
        Assert.Equal(10m, Assert.Single(Ask(150m).OrderDiscountPromotions, p => p.OrderNo == discount.OrderNo).DiscountAmount);
        Assert.DoesNotContain(Ask(150m).OrderGiftPromotions, p => p.OrderNo == gift.OrderNo);
        Assert.Equal("G6005", Assert.Single(Ask(200m).OrderGiftPromotions, p => p.OrderNo == gift.OrderNo).GiftGoodCode);
    }

    [Fact]
    public void ComboPromotion_IsOfferedWithItsGoods_WhileExecuting()
    {
        // No page in the repository saves a combo (ComboList links to a combo-edit page it does not have): rows as that page would write them.
        AddGoods("G6006", "G6007");
        var fsql = OrmDb.Instance.Fsql;
        var main = new PromotionMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = "CX-COMBO1", PromotionName = "感冒组合", PromotionType = PromotionType.Combo,
            IsExecute = true, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1) };
        fsql.Insert(main).ExecuteAffrows();
        // Two group-detail rows link to the header by OrderNo and by PromotionId, the header Id as
        // text. Each holds one box, at 15 and at 9.
        foreach (var (code, price) in new[] { ("G6006", 15m), ("G6007", 9m) })
            fsql.Insert(new PromotionGoodsGroupDetailEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = main.OrderNo, PromotionId = main.Id.ToString(), GoodCode = code, PromotionNumber = 1, PromotionPrice = price }).ExecuteAffrows();
        List<SaleComboPromotionDto> Ask() => Pos().GetComboPromotionPlan(new GetSaleComboPromotionParam { TenantId = db.TenantId, OrderTime = DateTime.Now });

        // Picked by its fixed order number from whatever combos the shared tenant holds.
        var combo = Assert.Single(Ask(), c => c.OrderNo == "CX-COMBO1");
        // The codes are sorted before comparing, so the order in which the goods come back does
        // not matter.
        Assert.Equal(new[] { "G6006", "G6007" }, combo.Goods.Select(g => g.GoodCode).OrderBy(c => c));

        // The combo list's stop button (ExecPromotion) takes it off the POS.
        new PromotionDal(db.User).ExecPromotion(new SetPromotionExecStatusParam { TenantId = db.TenantId, OrderNo = main.OrderNo, PromotionType = PromotionType.Combo, IsExecute = false });
        // After ExecPromotion with IsExecute false, the combo is no longer returned.
        Assert.DoesNotContain(Ask(), c => c.OrderNo == "CX-COMBO1");
    }
    /// <summary>
    /// The POS's own pricing of the cart (PosPromotionService, as PosSaleSessionService.ApplyPromotionsAsync runs it), in a
    /// tenant of its own so that no other test's promotions reach the cart.
    /// </summary>
    private sealed class OwnTenant : IDisposable
    {
        /// <summary>
        /// A tenant id of "T" plus twelve hex digits, new for every OwnTenant.
        /// </summary>
        public readonly SalesSideDb.TestUser User = new("T" + Guid.NewGuid().ToString("N")[..12]);
        public readonly PosPromotionService Pos;
        public readonly PromotionDal Dal;
        private readonly IDisposable audit;

        public OwnTenant(SalesSideDb db)
        {
            // The audit context is pushed in the constructor and popped in Dispose, so each test's
            // using block bounds it.
            audit = AmbientAuditContext.Push(User.ToAuditContext());
            // The POS service runs over a TradeSaleBll whose sale DAL uses this tenant's user.
            Pos = new PosPromotionService(new TradeSaleBll(MemberJobsTests.SaleDal(db, User)), new ModelCreatorService(new BaseDal(), User));
            Dal = new PromotionDal(User);
        }

        public string Id => User.TenantId;

        /// <summary>A goods item of the store with one batch in stock (gift and combo queries read the goods; GetGiftBatchInfos the batch).</summary>
        public void Stock(string code)
        {
            var fsql = OrmDb.Instance.Fsql;
            fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = Id, GoodCode = code, GoodName = "赠品" + code, Unit = "盒", SalePrice = 5m }).ExecuteAffrows();
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = Id, GoodCode = code, BatchNo = "B" + code, StockQuantity = 10, CostPrice = 1m, Status = true,
                UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();
        }

        /// <summary>
        /// A cart line as the POS holds it before pricing, with Price equal to SalePrice until
        /// ApplyPromotionsAsync changes it.
        /// </summary>
        public SaleListDto Line(string code, int qty, decimal price) => new() { Id = Guid.NewGuid(), TenantId = Id, GoodCode = code, GoodName = code, Quantity = qty, SalePrice = price, Price = price };

        public void Dispose() => audit.Dispose();
    }

    [Fact]
    public async Task Pos_PricesEachLineByItsPromotion_AndAddsTheGiftLine()
    {
        using var t = new OwnTenant(db);
        // G7009 is the gift, and G7003 and G7004 are the combo goods; only these are stocked.
        foreach (var code in new[] { "G7009", "G7003", "G7004" }) t.Stock(code);
        t.Dal.CreateGoodsSpecialPricePromotion(new CreatePromotionGoodsSpecialPriceParam { TenantId = t.Id, Model = Plan("特价"),
            Details = new List<PromotionGoodsSpecialPriceDetailDto> { new() { GoodCode = "G7001", PromotionPrice = 8m } } });
        // G7002 carries both a 3-box discount of 2 and a 3-box gift, so its line gets both.
        t.Dal.CreateGoodsDiscountPromotion(new CreatePromotionGoodsDiscountParam { TenantId = t.Id, Model = Plan("满3减2"),
            Details = new List<PromotionGoodsDiscountDetailDto> { new() { GoodCode = "G7002", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, DiscountAmt = 2 } } });
        t.Dal.CreateGoodsGiftPromotion(new CreatePromotionGoodsGiftParam { TenantId = t.Id, Model = Plan("满3赠1"),
            Details = new List<PromotionGoodsGiftDetailDto> { new() { GoodCode = "G7002", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, GiftGoodCode = "G7009", GiftNumber = 1 } } });
        var combo = new PromotionMainEntity { Id = Guid.NewGuid(), TenantId = t.Id, OrderNo = "CX-COMBO7", PromotionName = "组合", PromotionType = PromotionType.Combo,
            IsExecute = true, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1) };
        OrmDb.Instance.Fsql.Insert(combo).ExecuteAffrows();
        foreach (var (code, price) in new[] { ("G7003", 10m), ("G7004", 9m) })
            OrmDb.Instance.Fsql.Insert(new PromotionGoodsGroupDetailEntity { Id = Guid.NewGuid(), TenantId = t.Id, OrderNo = combo.OrderNo, PromotionId = combo.Id.ToString(), GoodCode = code, PromotionNumber = 1, PromotionPrice = price }).ExecuteAffrows();
        // The cart: G7001 ×1 at 10, G7002 ×3 at 10, G7003 ×1 at 15, G7004 ×1 at 12.
        var lines = new List<SaleListDto> { t.Line("G7001", 1, 10m), t.Line("G7002", 3, 10m), t.Line("G7003", 1, 15m), t.Line("G7004", 1, 12m) };

        Assert.True(await t.Pos.ApplyPromotionsAsync(new SaleMainDto { TenantId = t.Id, OrderNo = "XS-P7" }, lines, null, false));

        Assert.Equal(("特价", 8m), (lines[0].PromotionTagText, lines[0].Price));
        // 3 boxes at 10 make 30, and 2 off gives 28 spread over the line, so Price times 3 rounds
        // to 28.
        Assert.Equal(("满减+赠", 28m), (lines[1].PromotionTagText, Math.Round(lines[1].Price * 3, 2)));
        // The combo price of 10 replaces 15 on G7003, with 5 recorded as the promotion discount.
        // G7004 goes from 12 to 9.
        Assert.Equal(("组合", 10m, 5m), (lines[2].PromotionTagText, lines[2].Price, lines[2].PromotionDiscount));
        Assert.Equal(("组合", 9m), (lines[3].PromotionTagText, lines[3].Price));
        var gift = Assert.Single(lines, PosSaleSessionService.IsGiftRow);
        // One gift row of G7009 at price 0, with the goods' sale price of 5 as its discount.
        Assert.Equal(("G7009", 1, 0m, 5m), (gift.GoodCode, gift.Quantity, gift.Price, gift.PromotionDiscount));
    }

    [Fact]
    public async Task Pos_TakesTheOrderDiscountOffEveryLine_AndAddsTheOrderGift()
    {
        using var t = new OwnTenant(db);
        t.Stock("G7019");
        // A rate of 90 from an order of 30, together with an order gift of two G7019 from the same
        // minimum.
        t.Dal.CreateOrderDiscountPromotion(new CreatePromotionOrderDiscountParam { TenantId = t.Id, Model = Plan("满30打9折"),
            Details = new List<PromotionOrderDiscountDetailDto> { new() { MinOrderAmount = 30m, DiscountType = 1, DiscountRate = 90m } } });
        t.Dal.CreateOrderGiftPromotion(new CreatePromotionOrderGiftParam { TenantId = t.Id, Model = Plan("满30赠2"),
            Details = new List<PromotionOrderGiftDetailDto> { new() { MinOrderAmount = 30m, GiftGoodCode = "G7019", GiftQuantity = 2 } } });
        var main = new SaleMainDto { TenantId = t.Id, OrderNo = "XS-P8" };
        // The cart total is 2×10 + 1×20 = 40, above the minimum of 30 for both plans.
        var lines = new List<SaleListDto> { t.Line("G7011", 2, 10m), t.Line("G7012", 1, 20m) };

        Assert.True(await t.Pos.ApplyPromotionsAsync(main, lines, null, false));

        Assert.Equal(90m, main.OrderDiscountRate);
        // 10 at a rate of 90 becomes 9, and 20 becomes 18. The first line's OrderDiscountAmt is 2,
        // one off for each of its 2 boxes.
        Assert.Equal((9m, 18m, 2m), (lines[0].Price, lines[1].Price, lines[0].OrderDiscountAmt));
        Assert.Equal("整单折", lines[1].PromotionTagText);
        var gift = Assert.Single(lines, PosSaleSessionService.IsGiftRow);
        // The order gift adds two G7019 at price 0.
        Assert.Equal(("G7019", 2, 0m), (gift.GoodCode, gift.Quantity, gift.Price));
    }

    [Fact]
    public async Task Pos_ItemAndOrderGiftsOfOneGoods_TakeNoBatchBeyondItsStock()
    {
        using var t = new OwnTenant(db);
        t.Stock("G7029"); // batch BG7029, 10 in stock; a later batch holds 5 more
        OrmDb.Instance.Fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = t.Id, GoodCode = "G7029", BatchNo = "B2G7029", StockQuantity = 5, CostPrice = 1m, Status = true,
            UsefulDate = DateTime.Today.AddYears(2), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();
        // The line gift asks for 8 and the order gift for 7 of the same goods: 15 in all, exactly
        // the 10 + 5 held in the two batches.
        t.Dal.CreateGoodsGiftPromotion(new CreatePromotionGoodsGiftParam { TenantId = t.Id, Model = Plan("满3赠8"),
            Details = new List<PromotionGoodsGiftDetailDto> { new() { GoodCode = "G7021", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, GiftGoodCode = "G7029", GiftNumber = 8 } } });
        t.Dal.CreateOrderGiftPromotion(new CreatePromotionOrderGiftParam { TenantId = t.Id, Model = Plan("满30赠7"),
            Details = new List<PromotionOrderGiftDetailDto> { new() { MinOrderAmount = 30m, GiftGoodCode = "G7029", GiftQuantity = 7 } } });
        var lines = new List<SaleListDto> { t.Line("G7021", 3, 12m) };

        // A cart of 3 at 12 totals 36, meeting both the 3-box threshold and the minimum of 30.
        Assert.True(await t.Pos.ApplyPromotionsAsync(new SaleMainDto { TenantId = t.Id, OrderNo = "XS-P9" }, lines, null, false));

        // Adds up the gift quantities per batch across all gift rows.
        var taken = lines.Where(PosSaleSessionService.IsGiftRow).GroupBy(g => g.BatchNo).ToDictionary(g => g.Key!, g => g.Sum(x => x.Quantity));
        // The first batch gives all of its 10 and the later batch the other 5, so neither batch is
        // drawn past its stock.
        Assert.Equal((10, 5), (taken.GetValueOrDefault("BG7029"), taken.GetValueOrDefault("B2G7029")));
    }
}
