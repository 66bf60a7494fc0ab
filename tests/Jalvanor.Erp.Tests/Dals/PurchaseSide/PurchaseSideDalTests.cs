/*
 * Drives purchase-side documents through their DALs against the collection's shared database and
 * checks the rows they leave: a purchase order, a goods receipt and its approval, the book-in that
 * raises stock, the reject raised for unqualified goods, a return to supplier, and maintenance and
 * bucket records. Each test calls Dals() for its own set of DALs over one fresh unit of work. It
 * calls NewGoods() for a goods code no other test uses, so tests share the database without
 * reading each other's rows. ReceiveAndBookIn is the common setup. It saves a receipt, approves
 * it, then saves and approves the book-in, and the stock assertions depend on that order.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.PurchaseSide;

/// <summary>
/// Purchase and quality documents through their DALs on the database OrmDb is pointed at. OrmDb is
/// a process-wide singleton, so these tests share the sales-side collection and its fresh database.
/// </summary>
[Collection("SalesSideDb")]
public class PurchaseSideDalTests(SalesSideDb db)
{
    /// <summary>
    /// Read when xUnit builds the class for a test, after the fixture has pointed OrmDb at the
    /// fresh database and rebuilt its Instance, so every query here goes to that database.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;
    /// <summary>
    /// One supplier id per test instance, stamped on every document the test creates; no supplier
    /// row is written for it.
    /// </summary>
    private readonly string supplierId = Guid.NewGuid().ToString();

    /// <summary>
    /// Builds the five document DALs over a single JalvanorUnitOfWork: the local R&lt;T&gt; makes
    /// each repository on the same fsql and unit of work, and the takeover and return DALs get the
    /// same moncode service instance. Each call gives a new unit of work, so a test that calls it
    /// once keeps all its documents in one.
    /// </summary>
    private (TradePurchaseDal Po, TradeTakeoverDal To, TradeBuyinDal In, TradeRejectDal Rj, TradeRtnoutDal Out) Dals()
    {
        var uow = new JalvanorUnitOfWork(fsql);
        IRepositoryBase<T> R<T>() where T : class, new() => new RepositoryBase<T>(fsql, uow);
        // The trace upload queue is given a context that answers only TenantId; its other members
        // return null or do nothing.
        var moncodes = new MoncodeRepositoryService(new MoncodeStatusRepositoryService(), new TraceUploadEnqueueService(new NoSystemContext(db.TenantId)), new TraceDownloadEnqueueService());
        var audit = new AuditLogRepository();
        // Shared by the book-in and return DALs, the two whose approvals change batch stock in
        // these tests.
        var batch = new GoodsBatchRepositoryService(uow);
        return (new TradePurchaseDal(new PurchaseOrderRepository(fsql, uow, R<TradePurchaseListEntity>()), uow, audit),
            new TradeTakeoverDal(new TakeoverOrderRepository(fsql, uow, R<TradeTakeoverListEntity>(), R<TradeRejectMainEntity>(), R<TradeRejectListEntity>(), new MoncodeStatusRepositoryService(), moncodes), uow, audit, moncodes),
            new TradeBuyinDal(R<TradeBuyinMainEntity>(), R<TradeBuyinListEntity>(), uow, batch, audit),
            new TradeRejectDal(R<TradeRejectMainEntity>(), R<TradeRejectListEntity>(), uow, audit),
            new TradeRtnoutDal(R<TradeRtnoutMainEntity>(), R<TradeRtnoutListEntity>(), uow, batch, audit, moncodes));
    }

    private string NewGoods()
    {
        // Eight hex characters of a new Guid, so each call inserts a distinct goods row; the name
        // is fixed, and the listing tests read it back through the goods row.
        var code = Guid.NewGuid().ToString("N")[..8];
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒", State = GoodsStatus.Normal }).ExecuteAffrows();
        return code;
    }

    private string OrderNo(OrderType type) => new BaseDal().CreateOrderNo(new CreateOrdernoParam { TenantId = db.TenantId, OrderType = type });

    /// <summary>Receives 10 of a new goods item (2 of them unqualified when asked), approves the receipt, and books it in.</summary>
    private (string Goods, string Batch, string TakeoverNo) ReceiveAndBookIn((TradePurchaseDal Po, TradeTakeoverDal To, TradeBuyinDal In, TradeRejectDal Rj, TradeRtnoutDal Out) d, int unqualified = 0, TimeSpan timeOfDay = default)
    {
        // With unqualified = 2 the receipt line holds 10 received, 8 qualified and 2 unqualified,
        // and approval runs with AutoReject on. The book-in line then carries 8 at 5 each, 40 in
        // total. With the default 0, all 10 are booked in and AutoReject is off.
        var goods = NewGoods();
        var batchNo = "B" + Guid.NewGuid().ToString("N")[..6];
        // timeOfDay is added to both dates; the default zero keeps them at midnight, and the
        // book-in line copies these same values so receipt and book-in dates match exactly.
        var line = new TakeoverListDto { GoodCode = goods, BatchNo = batchNo, TradingUnit = "盒", Quantity = 10, RecvQuantity = 10, QualifiedQuantity = 10 - unqualified, UnQualifiedQuantity = unqualified, Price = 5m, TotalAmt = 50m, MftDate = DateTime.Today.AddMonths(-1) + timeOfDay, UsefulDate = DateTime.Today.AddYears(2) + timeOfDay };
        var to = new TakeoverMainDto { OrderNo = OrderNo(OrderType.Takeover), SupplierId = supplierId, OrderTime = DateTime.Now };
        d.To.SaveTakeoverOrder(new CreateTakeoverParam { TenantId = db.TenantId, Info = new TakeoverInfoDto { Main = to, Details = new() { line } } });
        // The approval is passed the same main and line objects that were just saved.
        d.To.AuditTakeover(new AuditTakeoverParam { TenantId = db.TenantId, Order = to, OrderList = new() { line }, AuditStatus = AuditStatus.Approved, TakeoverStatus = TakeoverStatus.Taken, AutoReject = unqualified > 0 });

        // TakeoverOrderNo ties the book-in to the receipt;
        // AcceptedReceipt_BookedIn_RaisesBatchAndGoodsStock checks that the receipt then shows a
        // book-in number.
        var buyin = new BuyinMainDto { OrderNo = OrderNo(OrderType.Buyin), SupplierId = supplierId, TakeoverOrderNo = to.OrderNo, OrderTime = DateTime.Now };
        var inLine = new BuyinListDto { GoodCode = goods, BatchNo = batchNo, TradingUnit = "盒", Quantity = 10 - unqualified, QualifiedQuantity = 10 - unqualified, Price = 5m, TotalAmt = 5m * (10 - unqualified), MftDate = line.MftDate, UsefulDate = line.UsefulDate };
        // The async save is waited on because the helper is synchronous; GetAwaiter().GetResult()
        // rethrows a failure as its own exception rather than wrapped in an AggregateException.
        d.In.SaveAndAuditBuyinAsync(new CreateBuyinParam { TenantId = db.TenantId, Info = new BuyinInfoDto { Main = buyin, Details = new() { inLine } } }, AuditStatus.Approved).GetAwaiter().GetResult();
        return (goods, batchNo, to.OrderNo);
    }

    /// <summary>
    /// Filtered by tenant, goods and batch; goods code and batch number are new per call, so this
    /// reads the batch the test itself booked in.
    /// </summary>
    private int Stock(string goods, string batchNo)
        => fsql.Select<GoodsBatchEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == goods && x.BatchNo == batchNo).ToOne().StockQuantity;

    [Fact]
    public void PurchaseOrder_IsSaved_AndListedWithItsLines()
    {
        var d = Dals();
        var goods = NewGoods();
        // The total of 36 is the single line's 3 × 12.
        var main = new PurchaseMainDto { OrderNo = OrderNo(OrderType.Purchase), SupplierId = supplierId, OrderTime = DateTime.Now, TotalAmt = 36m };
        d.Po.SavePurchaseOrder(new CreatePurchaseParam { TenantId = db.TenantId, Info = new PurchaseInfoDto { Main = main, Details = new() { new PurchaseListDto { GoodCode = goods, PurchaseQuantity = 3, Price = 12m, TotalAmt = 36m, TradingUnit = "盒" } } } });

        // The order was saved but never audited, so it is listed under Pending.
        var listed = d.Po.GetPurchaseMainList(new GetPurchaseMainParam { TenantId = db.TenantId, OrderNo = main.OrderNo, AuditStatus = AuditStatus.Pending });
        Assert.Equal(36m, Assert.Single(listed.Values).TotalAmt);
        var line = Assert.Single(d.Po.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = db.TenantId, OrderNo = main.OrderNo }).Values);
        // GoodName is not set on the saved line; it comes from the goods row NewGoods inserted.
        Assert.Equal((goods, 3, "阿莫西林胶囊"), (line.GoodCode, line.PurchaseQuantity, line.GoodName));
    }

    [Fact]
    public void AcceptedReceipt_BookedIn_RaisesBatchAndGoodsStock()
    {
        var d = Dals();
        var (goods, batchNo, takeoverNo) = ReceiveAndBookIn(d);

        // NewGoods leaves goods stock at its default, so after booking in 10 the batch and the
        // goods row both read 10, and exactly one batch change record ends at 10.
        Assert.Equal(10, Stock(goods, batchNo));
        Assert.Equal(10, fsql.Select<GoodsBaseinfoEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == goods).ToOne().StockQuantity);
        Assert.Equal(1, fsql.Select<GoodsBatchChangeRecordEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == goods && x.AfterQuantity == 10).Count());
        var receipt = Assert.Single(d.To.GetTakeoverMainList(new GetTakeoverMainParam { TenantId = db.TenantId, OrderNo = takeoverNo }).Values);
        Assert.False(string.IsNullOrEmpty(receipt.BuyinOrderNo));
    }

    [Fact]
    public void Receipt_WithDatesCarryingATimeOfDay_IsBookedIn()
    {
        var d = Dals();
        // A 9:30 time on both dates must not stop the book-in from finding and raising the batch.
        var (goods, batchNo, _) = ReceiveAndBookIn(d, timeOfDay: new TimeSpan(9, 30, 0));

        Assert.Equal(10, Stock(goods, batchNo));
    }

    [Fact]
    public void UnqualifiedGoods_OnAcceptance_AreRecordedAsAReject()
    {
        var d = Dals();
        var (goods, _, takeoverNo) = ReceiveAndBookIn(d, unqualified: 2);

        // Found with the receipt number as keyword; the reject holds only the 2 unqualified units.
        var reject = Assert.Single(d.Rj.GetRejectMainList(new GetRejectMainParam { TenantId = db.TenantId, Keyword = takeoverNo }).Values);
        var line = Assert.Single(d.Rj.GetRejectDetailList(new BaseGetOrderDetailParam { TenantId = db.TenantId, OrderNo = reject.OrderNo }).Values);
        Assert.Equal((goods, 2), (line.GoodCode, line.Quantity));
    }

    [Fact]
    public void ReturnToSupplier_LowersStock_AndRefusesToGoBelowZero()
    {
        var d = Dals();
        var (goods, batchNo, _) = ReceiveAndBookIn(d);
        RtnoutMainDto Return(int qty)
        {
            var main = new RtnoutMainDto { OrderNo = OrderNo(OrderType.Allin), SupplierId = supplierId, OrderTime = DateTime.Now, ReturnRsn = "破损" };
            var line = new RtnoutListDto { GoodCode = goods, BatchNo = batchNo, TradingUnit = "盒", Quantity = qty, Price = 5m, TotalAmt = 5m * qty, MftDate = DateTime.Today.AddMonths(-1), UsefulDate = DateTime.Today.AddYears(2) };
            // Saving leaves the return unapproved; stock moves only when AuditRtnout approves it.
            d.Out.SaveRtnoutOrder(new CreateRtnoutParam { TenantId = db.TenantId, Info = new RtnoutInfoDto { Main = main, Details = new() { line } } }).GetAwaiter().GetResult();
            return main;
        }

        // 10 were booked in and 4 are returned on approval, leaving 6.
        d.Out.AuditRtnout(new BaseAuditParam<RtnoutMainDto> { TenantId = db.TenantId, Order = Return(4), AuditStatus = AuditStatus.Approved });
        Assert.Equal(6, Stock(goods, batchNo));

        // 7 exceeds the 6 in stock: saving succeeds but approving throws. Assert.Throws<Exception>
        // demands exactly System.Exception, so a derived exception type fails it. Stock stays 6
        // and the return stays Pending, showing the refused approval changed nothing.
        var tooMany = Return(7);
        Assert.Throws<Exception>(() => d.Out.AuditRtnout(new BaseAuditParam<RtnoutMainDto> { TenantId = db.TenantId, Order = tooMany, AuditStatus = AuditStatus.Approved }));
        Assert.Equal(6, Stock(goods, batchNo));
        var stillPending = Assert.Single(d.Out.GetRtnoutMainList(new BaseGetOrderMainParam { TenantId = db.TenantId, OrderNo = tooMany.OrderNo }).Values);
        Assert.Equal(AuditStatus.Pending, stillPending.AuditStatus);
    }

    [Fact]
    public void MaintenanceOrder_AndBucketRecord_AreSaved_AndListed()
    {
        // These two DALs are built without a unit of work or user; batch B1 exists only as text on
        // the records, and no batch row is inserted for it.
        var goods = NewGoods();
        var mt = new GspMtOrderDal();
        var orderNo = OrderNo(OrderType.YH);
        mt.Create(new CreateGspMtOrderParam { TenantId = db.TenantId, Model = new GspMtmainDto { OrderNo = orderNo, OrderTime = DateTime.Now, MTStyle = "重点养护" }, Details = new() { new GspMtlistDto { GoodCode = goods, BatchNo = "B1", Quantity = 2, StockQuantity = 5 } } });
        // The keyword finds the maintenance order by its number here and the bucket record by
        // goods code below; the line's goods name comes from the goods row.
        Assert.Contains(mt.GetGspMtmainList(new BaseGetParam { TenantId = db.TenantId, Keyword = orderNo }).Values, x => x.OrderNo == orderNo);
        Assert.Equal("阿莫西林胶囊", Assert.Single(mt.GetGspMtlistList(new BaseGetOrderDetailParam { TenantId = db.TenantId, OrderNo = orderNo }).Values).GoodName);

        var bucket = new GspClearupbucketDal();
        bucket.Create(new CreateGspClearupbucketParam { TenantId = db.TenantId, Model = new GspClearupbucketDto { Id = Guid.NewGuid(), GoodCode = goods, BatchNo = "B1", OrderTime = DateTime.Now, Quantity = 1, QualityStatus = "合格" } });
        Assert.Single(bucket.GetGspClearupbucketList(new BaseGetParam { TenantId = db.TenantId, Keyword = goods }).Values);
    }

    /// <summary>
    /// Answers only TenantId; every other member returns null or does nothing.
    /// </summary>
    private sealed class NoSystemContext(string tenantId) : Jalvanor.Erp.Models.Common.Interfaces.ISystemContext
    {
        public string TenantId => tenantId;
        public SystemInfoDto SystemInfo => null;
        public RegEntpInfoDto? EntpInfo => null;
        public Jalvanor.Erp.Models.Common.CommonGlobalSystemSetting Settings => null;
        public void RefreshSettings() { }
        public void RefreshEntpInfo() { }
    }
}
