/*
 * Checks that a replenishment suggestion names the supplier of the goods' last purchase-in batch,
 * and that the purchase order generated from it carries that name. It inserts one supplier, one
 * goods item under its warning stock and a batch that refers to the supplier by id. The
 * replenishment DAL then has to resolve that id to the supplier's name in the suggestion and in
 * the order remark.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Purchase;

/// <summary>The replenishment page's suggestion names the supplier of the goods' last purchase-in batch.</summary>
[Collection("SalesSideDb")]
public class ReplenishmentSupplierTests(SalesSideDb db)
{
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    [Fact]
    public async Task The_suggestion_and_its_generated_order_name_the_last_supplier()
    {
        var supplier = new SupplierEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = "R9001", SupplierName = "重药控股" };
        fsql.Insert(supplier).ExecuteAffrows();
        // The goods code is the first 8 hex characters of a fresh GUID. It is passed as the
        // keyword at the suggestion query, so Assert.Single sees only this test's row.
        var goods = Guid.NewGuid().ToString("N")[..8];
        // A stock of 1 against a warning level of 5 puts the goods below its warning stock.
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods, GoodName = "阿司匹林肠溶片", Unit = "盒", State = GoodsStatus.Normal, StockQuantity = 1, WarningStockQuantity = 5 }).ExecuteAffrows();
        // The batch a purchase-in left: it keeps the supplier's id, not its name.
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods, BatchNo = "A1", StockQuantity = 1, SupplierId = supplier.Id.ToString(), LastBuyinTime = DateTime.Now.AddDays(-3), Status = true }).ExecuteAffrows();
        var plan = new ReplenishmentDal(new JalvanorUnitOfWork(fsql));

        // The `item` read from the suggestion page is later passed unchanged to order generation.
        var item = Assert.Single(plan.GetReplenishmentSuggestionsPaged(db.TenantId, 3, "all", goods, true, new PagerInfo { PageIndex = 1, PageSize = 20 }).PageData);
        Assert.Equal((supplier.Id.ToString(), "重药控股"), (item.LastSupplierId, item.LastSupplierName));

        var result = await plan.GenerateAutoPurchaseOrdersAsync(new GenerateAutoPurchaseOrderParam { TenantId = db.TenantId, PurchaserId = db.User.Id.ToString(), Items = new() { item } });
        var orderNo = Assert.Single(result.OrderNos);
        // The generated order is looked up by the single order number returned, and its remark
        // must contain the supplier name resolved from the batch's id.
        Assert.Equal("智能补货-自动生成（供货商：重药控股）", fsql.Select<TradePurchaseMainEntity>().Where(m => m.OrderNo == orderNo).First().Remark);
    }
}
