using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.MembersPromotions;

/// <summary>Each promotion kind saved through PromotionDal, then asked for by the POS (TradeSaleBll, with the params PosPromotionService builds).</summary>
[Collection("SalesSideDb")]
public class PromotionPosTests(SalesSideDb db)
{
    private PromotionMainDto Plan(string name, bool memberOnly = false) => new()
    {
        PromotionName = name, IsExecute = true, IsMemberOnly = memberOnly,
        StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1),
    };

    /// <summary>Gift and combo goods are goods of the store: the POS reads their name and price with the plan.</summary>
    private void AddGoods(params string[] codes)
    {
        foreach (var code in codes)
            OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "赠品" + code, Unit = "盒", SalePrice = 5m }).ExecuteAffrows();
    }

    private TradeSaleBll Pos() => new(MemberJobsTests.SaleDal(db));

    private SaleGoodsPromotionResultDto AskForLine(string goodCode, int qty, decimal price, bool member = false) =>
        Pos().GetGoodsPromotionPlan(new GetSaleGoodsPromotionParam { TenantId = db.TenantId, GoodCode = goodCode, Quantity = qty, UnitPrice = price, OrderAmount = qty * price, IsMember = member, OrderTime = DateTime.Now });

    [Fact]
    public void GoodsPromotions_ApplyToTheLine_OnlyOnceTheirThresholdIsMet()
    {
        AddGoods("G6004");
        var dal = new PromotionDal(db.User);
        dal.CreateGoodsSpecialPricePromotion(new CreatePromotionGoodsSpecialPriceParam { TenantId = db.TenantId, Model = Plan("会员特价", memberOnly: true),
            Details = new List<PromotionGoodsSpecialPriceDetailDto> { new() { GoodCode = "G6001", PromotionPrice = 8m, MemberPromotionPrice = 7.5m } } });
        // The bulk-set page's single discount: every 3 boxes, 2 off.
        dal.CreateGoodsDiscountPromotion(new CreatePromotionGoodsDiscountParam { TenantId = db.TenantId, Model = Plan("满3减2"),
            Details = new List<PromotionGoodsDiscountDetailDto> { new() { GoodCode = "G6002", PromotionBase = PromotionBase.按数量, ConsumptionStart = 3, DiscountAmt = 2 } } });
        dal.CreateGoodsGiftPromotion(new CreatePromotionGoodsGiftParam { TenantId = db.TenantId, Model = Plan("买2赠1"),
            Details = new List<PromotionGoodsGiftDetailDto> { new() { GoodCode = "G6003", PromotionBase = PromotionBase.按数量, ConsumptionStart = 2, GiftGoodCode = "G6004", GiftNumber = 1 } } });

        Assert.Empty(AskForLine("G6001", 1, 10m).GoodsSpecialPricePromotions);   // member-only, no member
        Assert.Equal(7.5m, Assert.Single(AskForLine("G6001", 1, 10m, member: true).GoodsSpecialPricePromotions).MemberPromotionPrice);
        Assert.Empty(AskForLine("G6002", 2, 10m).GoodsDiscountPromotions);
        Assert.Equal(2m, Assert.Single(AskForLine("G6002", 3, 10m).GoodsDiscountPromotions).DiscountAmt);
        Assert.Empty(AskForLine("G6003", 1, 10m).GoodsGiftPromotions);
        Assert.Equal("G6004", Assert.Single(AskForLine("G6003", 2, 10m).GoodsGiftPromotions).GiftGoodCode);
    }

    [Fact]
    public void OrderPromotions_ApplyFromTheirMinimumOrderAmount()
    {
        AddGoods("G6005");
        var dal = new PromotionDal(db.User);
        var discount = dal.CreateOrderDiscountPromotion(new CreatePromotionOrderDiscountParam { TenantId = db.TenantId, Model = Plan("满100减10"),
            Details = new List<PromotionOrderDiscountDetailDto> { new() { MinOrderAmount = 100m, DiscountType = 2, DiscountAmount = 10m } } });
        var gift = dal.CreateOrderGiftPromotion(new CreatePromotionOrderGiftParam { TenantId = db.TenantId, Model = Plan("满200赠"),
            Details = new List<PromotionOrderGiftDetailDto> { new() { MinOrderAmount = 200m, GiftGoodCode = "G6005", GiftQuantity = 1 } } });
        SaleOrderPromotionResultDto Ask(decimal amount) =>
            Pos().GetOrderPromotionPlan(new GetSaleOrderPromotionParam { TenantId = db.TenantId, OrderAmount = amount, OrderTime = DateTime.Now });

        // The tenant's other order promotions (other tests share the database) are left aside.
        Assert.DoesNotContain(Ask(99m).OrderDiscountPromotions, p => p.OrderNo == discount.OrderNo);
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
        foreach (var (code, price) in new[] { ("G6006", 15m), ("G6007", 9m) })
            fsql.Insert(new PromotionGoodsGroupDetailEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = main.OrderNo, PromotionId = main.Id.ToString(), GoodCode = code, PromotionNumber = 1, PromotionPrice = price }).ExecuteAffrows();
        List<SaleComboPromotionDto> Ask() => Pos().GetComboPromotionPlan(new GetSaleComboPromotionParam { TenantId = db.TenantId, OrderTime = DateTime.Now });

        var combo = Assert.Single(Ask(), c => c.OrderNo == "CX-COMBO1");
        Assert.Equal(new[] { "G6006", "G6007" }, combo.Goods.Select(g => g.GoodCode).OrderBy(c => c));

        // The combo list's stop button (ExecPromotion) takes it off the POS.
        new PromotionDal(db.User).ExecPromotion(new SetPromotionExecStatusParam { TenantId = db.TenantId, OrderNo = main.OrderNo, PromotionType = PromotionType.Combo, IsExecute = false });
        Assert.DoesNotContain(Ask(), c => c.OrderNo == "CX-COMBO1");
    }
}
