/*
 * Exercises batch-level DALs: a manual cost change and its record, the supplier name on the batch
 * list, and splitting whole packs into smaller units. AddGoodsWithBatch writes a goods row and its
 * single batch B001 straight through fsql. Each test uses its own goods code, so the shared
 * database holds one B001 per code.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

[Collection("SalesSideDb")]
public class GoodsBatchDalTests(SalesSideDb db)
{
    /// <summary>
    /// Stock goes on both the goods row and the batch row. A chaiLingRate above zero marks the
    /// goods as splittable at that rate, while zero turns splitting off.
    /// </summary>
    private GoodsBatchEntity AddGoodsWithBatch(string code, int stock, decimal cost, int chaiLingRate, string supplierId = null)
    {
        var fsql = OrmDb.Instance.Fsql;
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒", ChaiLingUnit = "粒",
            IsAllowChaiLing = chaiLingRate > 0, ChaiLingRate = chaiLingRate, StockQuantity = stock }).ExecuteAffrows();
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B001", StockQuantity = stock, CostPrice = cost,
            Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1), SupplierId = supplierId };
        fsql.Insert(batch).ExecuteAffrows();
        return batch;
    }

    [Fact]
    public void ManualCostChange_UpdatesBatch_AndRecordsTheChange()
    {
        AddGoodsWithBatch("G1001", 10, 12m, 0);
        var dal = new GoodsBatchCostChangeRecordDal();

        // Cost goes from 12 to 10.5; the record keeps both values, and its goods name is read from
        // the goods row.
        Assert.True(dal.ManualChangeCost(new ManualCostChangeParam { TenantId = db.TenantId, GoodCode = "G1001", BatchNo = "B001", NewCostPrice = 10.5m, ChangeReason = "供应商降价" }));

        Assert.Equal(10.5m, OrmDb.Instance.Fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == "G1001").First().CostPrice);
        var rec = Assert.Single(dal.GetCostChangeList(new GetCostChangeRecordListParam { TenantId = db.TenantId, GoodCode = "G1001" }).Values);
        Assert.Equal(12m, rec.PreCost);
        Assert.Equal(10.5m, rec.AfterCost);
        Assert.Equal("阿莫西林胶囊", rec.GoodName);
    }

    [Fact]
    public void BatchList_GivesEachBatchItsSuppliersName()
    {
        var supplier = new SupplierEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = "S1003", SupplierName = "国药控股" };
        OrmDb.Instance.Fsql.Insert(supplier).ExecuteAffrows();
        AddGoodsWithBatch("G1003", 10, 12m, 0, supplier.Id.ToString());

        // The batch stores the supplier's Guid as a string; the list resolves it to the supplier's
        // name.
        var row = Assert.Single(new GoodsBatchDal(db.User).GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = "G1003" }).Values);

        Assert.Equal("国药控股", row.SupplierName);
    }

    [Fact]
    public void SplitPack_MovesStockToTheSplitBatch_AndRefusesMoreThanInStock()
    {
        // 5 packs at rate 24 and cost 24. Asking to split 6 exceeds the 5 in stock and fails.
        // Splitting 2 leaves 3 whole packs and makes a split batch of 2 × 24 = 48 units costing 24
        // / 24 = 1 each.
        AddGoodsWithBatch("G1002", 5, 24m, 24);
        var dal = new GoodsChaiLingDal(db.User);

        Assert.False(dal.CreateChaiLing("G1002", "B001", DateTime.Now, 6, "", "tester", "", "", "").Success);
        var (ok, _) = dal.CreateChaiLing("G1002", "B001", DateTime.Now, 2, "", "tester", "", "", "");

        Assert.True(ok);
        var batches = OrmDb.Instance.Fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == "G1002").ToList();
        Assert.Equal(3, batches.Single(b => !b.IsChaiLing).StockQuantity);
        var split = batches.Single(b => b.IsChaiLing);
        Assert.Equal(48, split.StockQuantity);
        Assert.Equal(1m, split.CostPrice);
        // Only the successful split is listed; the refused one left no record.
        Assert.Single(dal.GetChaiLingList("G1002", null, null, 1, 20).Items);
    }
}
