/*
 * Tests the inventory DALs against the shared test database. Each test seeds goods and batches
 * straight through FreeSql, makes the DAL call a page would make, and then reads batch stock back
 * with a direct query to see what moved. InventoryApiDal and TradeInventoryDal are built by hand
 * over one unit of work. InTransaction brackets the async save and audit calls so that their
 * writes are committed. The class is in the "SalesSideDb" collection, so xUnit runs its tests one
 * after another against the fixture's tenant and user.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Inventory;

/// <summary>
/// Inventory and stocktaking through the DALs the pages call (库存查询, 损益管理, 盘点单审核), stock checked before and after.
/// </summary>
[Collection("SalesSideDb")]
public class InventoryJobsTests(SalesSideDb db)
{
    /// <summary>
    /// Seeding and stock checks go through this instance directly, not through any DAL.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own unit of work. The
    /// repositories, the DALs and InTransaction all receive this same instance.
    /// </summary>
    private readonly JalvanorUnitOfWork uow = new(OrmDb.Instance.Fsql);

    /// <summary>
    /// The same unit of work goes into both the repository and the DAL, with the fixture's user and
    /// a batch repository service built over it.
    /// </summary>
    private InventoryApiDal ApiDal() => new(new InventoryApiRepository(fsql, uow), uow, db.User, new GoodsBatchRepositoryService(uow));

    /// <summary>A goods item (warning stock 5) with the given batches and their stock.</summary>
    private string AddGoods(string name, params (string batchNo, int stock)[] batches)
    {
        // "I" plus seven hex characters gives each test its own goods code in the shared database,
        // and lets keyword searches pick out only this test's rows.
        var code = "I" + Guid.NewGuid().ToString("N")[..7];
        // The goods total starts equal to the sum of its batches, for example 3 + 20 + 0 = 23, so
        // the goods and batch figures agree before any call.
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = name, Unit = "盒", GoodType = GoodsType.XiYao,
            State = GoodsStatus.Normal, WarningStockQuantity = 5, SalePrice = 12m, StockQuantity = batches.Sum(b => b.stock) }).ExecuteAffrows();
        // Each batch runs from a year ago to a year ahead, so none is expired, and each is costed
        // at 6 against a sale price of 12.
        foreach (var (batchNo, stock) in batches)
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = batchNo, StockQuantity = stock, CostPrice = 6m,
                Status = true, MftDate = DateTime.Today.AddYears(-1), UsefulDate = DateTime.Today.AddYears(1) }).ExecuteAffrows();
        return code;
    }

    /// <summary>What [Transaction] (TransactionAttribute, an AspectCore interceptor) wraps round the call: begin, call, commit.</summary>
    private async Task<T> InTransaction<T>(Func<Task<T>> call)
    {
        // If call throws, CommitAsync is never reached and the exception passes up to the test.
        await uow.BeginTransactionAsync();
        var result = await call();
        await uow.CommitAsync();
        return result;
    }

    /// <summary>
    /// Reads only the row whose IsChaiLing is false, which is the row AddGoods inserts; a split row
    /// with the same batch number is not read.
    /// </summary>
    private int Stock(string code, string batchNo) => fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == code && x.BatchNo == batchNo && x.IsChaiLing == false).First().StockQuantity;

    [Fact]
    public void StockQuery_ByGoodsAndBatch_WithLowAndOutOfStockTabs()
    {
        var code = AddGoods("氨溴索口服溶液", ("L1", 3), ("L2", 20), ("L3", 0));
        var dal = ApiDal();

        // The arguments are the name keyword, the tab, the page, the page size, the goods type,
        // the batch keyword and a trailing flag. With the flag false, L3 (stock 0) is left out, so
        // the total is 2.
        var (all, total) = dal.GetStockList("氨溴索", null, 1, 20, null, "", false);
        Assert.Equal(2, total);
        Assert.Equal(new[] { "L1", "L2" }, all.Select(x => x.BatchNo).OrderBy(x => x));
        Assert.All(all, x => Assert.Equal(("氨溴索口服溶液", "盒", 12m), (x.GoodName, x.GoodsUnit, x.SalePrice)));

        // Against the warning stock of 5, L1 (3) is "low", L2 (20) is "normal" and L3 (0) is
        // "out". The low query also passes the goods' own type, which still matches.
        Assert.Equal("L1", Assert.Single(dal.GetStockList(code, "low", 1, 20, (int)GoodsType.XiYao, "", false).Item1).BatchNo);
        Assert.Equal("L2", Assert.Single(dal.GetStockList(code, "normal", 1, 20, null, "", false).Item1).BatchNo);
        Assert.Equal("L3", Assert.Single(dal.GetStockList(code, "out", 1, 20, null, "", false).Item1).BatchNo);
        // With the trailing flag true, the zero-stock batch L3 is counted too, giving 3.
        Assert.Equal(3, dal.GetStockList(code, null, 1, 20, null, "", true).Item2);
        // The search is by batch number alone, so other goods in the database may also have an
        // "L2"; the result is narrowed to this code.
        Assert.Equal("L2", Assert.Single(dal.GetStockList("", null, 1, 20, null, "L2", false).Item1.Where(x => x.GoodCode == code)).BatchNo);
        // The goods are XiYao, so filtering by ZhongChengYao returns nothing.
        Assert.Empty(dal.GetStockList(code, null, 1, 20, (int)GoodsType.ZhongChengYao, "", false).Item1);
    }

    [Fact]
    public async Task LossReport_ListedPending_ThenApprovedLowersTheBatch()
    {
        var code = AddGoods("复方甘草片", ("S1", 10));
        var dal = ApiDal();

        // An "SY" sheet is saved with a quantity of 2. The list below shows it as -2, and the
        // batch stays at 10 until the sheet is approved.
        var id = await InTransaction(() => dal.SaveStockLossAsync(new StockLossSaveParam { TenantId = db.TenantId, Trdype = "SY", GoodCode = code, BatchNo = "S1", AllStcAdjQty = 2, AuditorId = db.User.Id.ToString() }));
        // The last argument limits the list to the "SY" and "BY" types, and the status argument
        // limits it to pending sheets.
        var pending = Assert.Single(dal.GetStockLossList(code, "", null, null, (int)AuditStatus.Pending, 1, 20, ["SY", "BY"]).Item1);
        Assert.Equal((id, -2, "复方甘草片"), (pending.Id, pending.AllStcAdjQty, pending.GoodName));
        Assert.Equal(10, Stock(code, "S1"));

        // Approval applies the -2 to batch S1, so 10 becomes 8.
        Assert.True(await InTransaction(() => dal.AuditStockLossAsync(id, AuditStatus.Approved, "破损")));
        Assert.Equal(8, Stock(code, "S1"));
        Assert.Empty(dal.GetStockLossList(code, "", null, null, (int)AuditStatus.Pending, 1, 20, ["SY", "BY"]).Item1);
        // After approval, the sheet turns up under type "SY", a date range of today, and the
        // approved status.
        Assert.Single(dal.GetStockLossList(code, "SY", DateTime.Today, DateTime.Today.AddDays(1), (int)AuditStatus.Approved, 1, 20, ["SY", "BY"]).Item1);
    }

    [Fact]
    public async Task LossReport_EditedToOverflowWhilePending_ApprovedRaisesTheBatch()
    {
        var code = AddGoods("板蓝根颗粒", ("S2", 10));
        var dal = ApiDal();
        // Sheet with no id creates a new sheet; passing the saved id makes the call an edit of
        // that same sheet.
        StockLossSaveParam Sheet(string type, Guid? id = null) => new() { TenantId = db.TenantId, Id = id, Trdype = type, GoodCode = code, BatchNo = "S2", AllStcAdjQty = 2, AuditorId = db.User.Id.ToString() };

        var id = await InTransaction(() => dal.SaveStockLossAsync(Sheet("SY")));
        // 损益管理's edit of the pending sheet: 报损 turned into 报溢.
        await InTransaction(() => dal.SaveStockLossAsync(Sheet("BY", id)));

        // The approved sheet raises the batch by 2, so 10 becomes 12 and not 8. The edit replaced
        // the sheet's type rather than adding a second sheet.
        Assert.True(await InTransaction(() => dal.AuditStockLossAsync(id, AuditStatus.Approved, "盘盈")));
        Assert.Equal(12, Stock(code, "S2"));
    }

    [Fact]
    public void CountSheet_Rejected_KeepsStock_AndCanStillBeApproved()
    {
        var code = AddGoods("阿莫西林胶囊", ("C1", 10));
        // TradeInventoryDal is built over the same fsql and unit of work, with an audit log
        // repository and a suspect query created without arguments.
        var dal = new TradeInventoryDal(new RepositoryBase<TradeInventoryMainEntity>(fsql, uow), new GoodsBatchRepositoryService(uow), new AuditLogRepository(),
            new InventorySnapshotRepository(uow, new RepositoryBase<TradeInventorySnapshotEntity>(fsql, uow)), new InventorySuspectQuery(), new RepositoryBase<TradeInventorySignatureEntity>(fsql, uow), uow);
        // The order number comes from BaseDal.CreateOrderNo for the Inventory order type, and the
        // auditor fields are filled on the sheet before it is saved.
        var main = new InventoryMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = new BaseDal().CreateOrderNo(new CreateOrdernoParam { TenantId = db.TenantId, OrderType = OrderType.Inventory }),
            OrderTime = DateTime.Now, ResponsiblePersonId = db.User.Id.ToString(), AuditorId = db.User.Id.ToString(), AuditorName = db.User.UserName, AuditTime = DateTime.Now };
        // The line records batch C1, which has 10 on the books, as counted at 7.
        var line = new InventoryDetailDto { GoodCode = code, BatchNo = "C1", TradingUnit = "盒", AfterQuantity = 7, CountStatus = CountStatus.已盘,
            MftDate = DateTime.Today.AddYears(-1), UsefulDate = DateTime.Today.AddYears(1) };
        var info = new InventoryInfoDto { Main = main, Details = new() { line } };
        // Saving the sheet does not change stock; the asserts after the reject step still read 10.
        dal.CreateInventoryMain(new CreateInventoryParam { TenantId = db.TenantId, Info = info });

        // 审核拒绝 (CheckEdit's reject button): the sheet is marked rejected and no stock moves.
        dal.AuditInventoryMain(new AuditInventoryParam { TenantId = db.TenantId, Info = info, AuditStatus = AuditStatus.Rejected });
        Assert.Equal(AuditStatus.Rejected, fsql.Select<TradeInventoryMainEntity>().Where(x => x.OrderNo == main.OrderNo).First().AuditStatus);
        Assert.Equal(10, Stock(code, "C1"));

        // The same sheet info, approved after the rejection, moves batch C1 from 10 to 7.
        dal.AuditInventoryMain(new AuditInventoryParam { TenantId = db.TenantId, Info = info, AuditStatus = AuditStatus.Approved });
        Assert.Equal(AuditStatus.Approved, fsql.Select<TradeInventoryMainEntity>().Where(x => x.OrderNo == main.OrderNo).First().AuditStatus);
        Assert.Equal(7, Stock(code, "C1"));
    }

    /// <summary>复核重算 (RecountActual) of a counted line whose batch number the goods keep on two rows (整件 and 拆零): no row is left below zero.</summary>
    [Fact]
    public async Task Recount_CountedLine_LeavesNoBatchBelowZero()
    {
        // Batch R1 gets a whole row holding 5 here, and a split row holding 2 on the next line.
        var code = AddGoods("布洛芬缓释胶囊", ("R1", 5));
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "R1", IsChaiLing = true, StockQuantity = 2, CostPrice = 6m, Status = true }).ExecuteAffrows();
        fsql.Insert(new GoodsDictEntity { TenantId = db.TenantId, Code = code }).ExecuteAffrows();
        // The sheet is inserted directly with a random "PD" number instead of going through
        // CreateOrderNo.
        var main = new TradeInventoryMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = "PD" + Guid.NewGuid().ToString("N")[..10], OrderTime = DateTime.Now };
        fsql.Insert(main).ExecuteAffrows();
        // The counted line records 7 on the books (5 + 2) and 3 found, so 4 has to come off rows
        // that hold 5 and 2.
        fsql.Insert(new TradeInventoryDetailEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = main.OrderNo, GoodCode = code, BatchNo = "R1", PreQuantity = 7, AfterQuantity = 3,
            CountStatus = CountStatus.已盘 }).ExecuteAffrows();
        var dal = new TradeInventoryDal(new RepositoryBase<TradeInventoryMainEntity>(fsql, uow), new GoodsBatchRepositoryService(uow), new AuditLogRepository(),
            new InventorySnapshotRepository(uow, new RepositoryBase<TradeInventorySnapshotEntity>(fsql, uow)), new InventorySuspectQuery(), new RepositoryBase<TradeInventorySignatureEntity>(fsql, uow), uow);

        // RecountActual is given only the tenant, the sheet id and the user.
        await dal.RecountActual(new RecountOptions { TenantId = db.TenantId, Id = main.Id, UserId = db.User.Id });

        // Both rows of the goods, whole and split, are checked; a failure message names the batch
        // and its stock.
        Assert.All(fsql.Select<GoodsBatchEntity>().Where(b => b.GoodCode == code).ToList(), b => Assert.True(b.StockQuantity >= 0, $"{b.BatchNo} {b.StockQuantity}"));
    }
}
