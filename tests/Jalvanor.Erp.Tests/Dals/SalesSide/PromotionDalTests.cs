/*
 * Saves a single-goods special-price promotion through PromotionDal, then finds it in the list for
 * its promotion type and reads its detail line by order number.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository.Member;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

[Collection("SalesSideDb")]
public class PromotionDalTests(SalesSideDb db)
{
    [Fact]
    public void SpecialPrice_IsSaved_AndFoundForTheGoodsItem()
    {
        var dal = new PromotionDal(db.User);
        // The model sets no order number or Id; the test reads both from the returned main, and no
        // goods row is inserted for G0001.
        var main = dal.CreateGoodsSpecialPricePromotion(new CreatePromotionGoodsSpecialPriceParam
        {
            TenantId = db.TenantId,
            Model = new PromotionMainDto { PromotionName = "周末特价", IsExecute = true, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1) },
            Details = new List<PromotionGoodsSpecialPriceDetailDto> { new() { GoodCode = "G0001", PromotionPrice = 9.9m } }
        });

        var found = dal.GetPromotionsList(new GetPromotionParam { TenantId = db.TenantId, PromotionType = PromotionType.SingleSpecialOffer });
        Assert.Contains(found.Values, p => p.OrderNo == main.OrderNo && p.IsExecute);
        var detail = Assert.Single(dal.GetSpecialPriceDetailsByOrderNo(main.OrderNo));
        Assert.Equal("G0001", detail.GoodCode);
        // The detail stores the main's Guid Id as a string.
        Assert.Equal(main.Id.ToString(), detail.PromotionId);
    }
}
