/*
 * Tests of the purchase chain that call the data-access classes directly, built over the one
 * shared ORM instance, and render the analysis and scorecard pages in a bUnit host. Every test
 * builds its own set of DALs on a fresh unit of work and makes its own goods codes, so rows left
 * by other tests in the shared SalesSideDb collection do not mix with its own. The chain only
 * works in order: the order is saved and approved, then the receipt, then the purchase-in, and
 * only then the return. Batch stock is read straight from the database after each step. The
 * analysis tests find their own rows through a supplier tag or a date range that no other test
 * uses.
 */
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;
using Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Purchase;

/// <summary>
/// The purchase chain as the purchase pages and the mobile purchase-order / receiving / buy-in / return
/// controllers call it: order → receipt and acceptance (extracted from the order) → purchase-in (from the
/// receipt) → return (from the returnable purchase-ins), with the batch stock at each step; a reject
/// entered on its page; an order generated from the replenishment plan; what 采购分析, 供货商评分 and ABC分类 make of them.
/// </summary>
[Collection("SalesSideDb")]
public class PurchaseChainTests(SalesSideDb db)
{
    /// <summary>
    /// The shared ORM instance. Tests insert goods, adjust stock and read batch rows with it
    /// directly, around the DALs.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own supplier
    /// id. Queries filtered by SupplierId, as in the plan test, then see only that test's orders.
    /// </summary>
    private readonly string supplierId = Guid.NewGuid().ToString();

    /// <summary>
    /// Host for the pages that need the services RunNormalMode registers, the same setup the POS
    /// tests use.
    /// </summary>
    private sealed class PageHost(SalesSideDb db) : NormalModePageContext(db);

    /// <summary>
    /// The six DALs one test needs, built together so they share a single unit of work.
    /// </summary>
    private sealed record Set(TradePurchaseDal Po, TradeTakeoverDal To, TradeBuyinDal In, TradeRejectDal Rj, TradeRtnoutDal Out, ReplenishmentDal Plan);

    /// <summary>
    /// Builds the DALs by hand instead of resolving them, so each test gets its own fresh unit of
    /// work.
    /// </summary>
    private Set Dals()
    {
        // Every repository, the batch service and every DAL below receive this same unit of work.
        var uow = new JalvanorUnitOfWork(fsql);
        // Local factory for generic repositories bound to the shared ORM and unit of work.
        IRepositoryBase<T> R<T>() where T : class, new() => new RepositoryBase<T>(fsql, uow);
        // The trace-code service needed by the receipt and return DALs, with its upload queue
        // given a test system context for this tenant.
        var moncodes = new MoncodeRepositoryService(new MoncodeStatusRepositoryService(), new TraceUploadEnqueueService(new SalesSideDb.TestSystemContext(db.TenantId)), new TraceDownloadEnqueueService());
        var audit = new AuditLogRepository();
        // The batch service is handed to the purchase-in and return DALs. That is how those two
        // steps, and no others here, change batch stock.
        var batch = new GoodsBatchRepositoryService(uow);
        // The arguments are in the record's order: Po, To, In, Rj, Out, Plan.
        return new Set(new TradePurchaseDal(new PurchaseOrderRepository(fsql, uow, R<TradePurchaseListEntity>()), uow, audit),
            new TradeTakeoverDal(new TakeoverOrderRepository(fsql, uow, R<TradeTakeoverListEntity>(), R<TradeRejectMainEntity>(), R<TradeRejectListEntity>(), new MoncodeStatusRepositoryService(), moncodes), uow, audit, moncodes),
            new TradeBuyinDal(R<TradeBuyinMainEntity>(), R<TradeBuyinListEntity>(), uow, batch, audit),
            new TradeRejectDal(R<TradeRejectMainEntity>(), R<TradeRejectListEntity>(), uow, audit),
            new TradeRtnoutDal(R<TradeRtnoutMainEntity>(), R<TradeRtnoutListEntity>(), uow, batch, audit, moncodes),
            new ReplenishmentDal(uow));
    }

    /// <summary>
    /// A goods row with an 8-hex-character code taken from a new GUID. It has no batch row, so
    /// Stock returns null for it until a purchase-in creates one.
    /// </summary>
    private string NewGoods()
    {
        var code = Guid.NewGuid().ToString("N")[..8];
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Unit = "盒", State = GoodsStatus.Normal }).ExecuteAffrows();
        return code;
    }

    /// <summary>
    /// A document number of the given type for this tenant, produced by BaseDal as the pages
    /// request it.
    /// </summary>
    private string OrderNo(OrderType type) => new BaseDal().CreateOrderNo(new CreateOrdernoParam { TenantId = db.TenantId, OrderType = type });

    /// <summary>
    /// ToOne yields null when no batch row matches. Null therefore means the batch does not exist
    /// yet, which is distinct from a batch whose stock is zero.
    /// </summary>
    private int? Stock(string goods, string batchNo)
        => fsql.Select<GoodsBatchEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == goods && x.BatchNo == batchNo).ToOne()?.StockQuantity;

    /// <summary>
    /// Traces one batch through the chain. Its stock is null after the order and still null after
    /// the receipt, becomes 10 after the purchase-in and 6 after 4 are returned.
    /// </summary>
    [Fact]
    public async Task Order_receipt_purchase_in_and_return_move_the_batch_stock()
    {
        var d = Dals();
        var goods = NewGoods();
        var batchNo = "B" + Guid.NewGuid().ToString("N")[..6];

        // Order (mobile purchase-order save + audit): no stock yet.
        var po = new PurchaseMainDto { OrderNo = OrderNo(OrderType.Purchase), SupplierId = supplierId, OrderTime = DateTime.Now, TotalAmt = 80m };
        // An order of 10 at 8 each, so the line totals 80 and matches the main's TotalAmt.
        await d.Po.SavePurchaseOrderAsync(new CreatePurchaseParam { TenantId = db.TenantId, Info = new PurchaseInfoDto { Main = po, Details = new() { new PurchaseListDto { GoodCode = goods, PurchaseQuantity = 10, Price = 8m, TotalAmt = 80m, TradingUnit = "盒" } } } });
        // Approval is what lets the receipt below be extracted from this order.
        await d.Po.AuditPurchaseAsync(new BaseAuditParam<PurchaseMainDto> { TenantId = db.TenantId, Order = po, AuditStatus = AuditStatus.Approved });
        Assert.Null(Stock(goods, batchNo));

        // Receipt extracted from the order's lines (PurchaseReceiveEdit.OnExtractOrderClick), accepted.
        var poLine = Assert.Single(d.Po.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = db.TenantId, OrderNo = po.OrderNo }).Values);
        // The receipt line copies the ordered quantity, unit, price and total from the stored
        // order line, as extraction does. It adds the batch number and the dates the later steps
        // reuse.
        var recv = new TakeoverListDto { GoodCode = poLine.GoodCode, BatchNo = batchNo, TradingUnit = poLine.TradingUnit, Quantity = poLine.PurchaseQuantity, RecvQuantity = poLine.PurchaseQuantity, QualifiedQuantity = poLine.PurchaseQuantity, Price = poLine.Price, TotalAmt = poLine.TotalAmt, MftDate = DateTime.Today.AddMonths(-1), UsefulDate = DateTime.Today.AddYears(2) };
        var to = new TakeoverMainDto { OrderNo = OrderNo(OrderType.Takeover), SupplierId = supplierId, PurchaseOrderNo = po.OrderNo, OrderTime = DateTime.Now };
        var toParam = new CreateTakeoverParam { TenantId = db.TenantId, Info = new TakeoverInfoDto { Main = to, Details = new() { recv } } };
        d.To.SaveTakeoverOrder(toParam);
        d.To.SaveTakeoverOrder(toParam); // 审核通过 on the page saves the stored receipt again first
        d.To.AuditTakeover(new AuditTakeoverParam { TenantId = db.TenantId, Order = to, OrderList = new() { recv }, AuditStatus = AuditStatus.Approved, TakeoverStatus = TakeoverStatus.Taken });
        // Even an approved receipt leaves batch stock untouched.
        Assert.Null(Stock(goods, batchNo));

        // Purchase-in from the approved receipt (the extract list offers approved receipts only), saved and approved.
        Assert.Contains(d.To.GetTakeoverMainList(new GetTakeoverMainParam { TenantId = db.TenantId, OrderNo = to.OrderNo, AuditStatus = AuditStatus.Approved }).Values, t => t.OrderNo == to.OrderNo);
        // The purchase-in refers to both the receipt and the order it came from.
        var buyin = new BuyinMainDto { OrderNo = OrderNo(OrderType.Buyin), SupplierId = supplierId, TakeoverOrderNo = to.OrderNo, PurchaseOrderNo = po.OrderNo, OrderTime = DateTime.Now };
        var inLine = new BuyinListDto { GoodCode = goods, BatchNo = batchNo, TradingUnit = "盒", Quantity = 10, QualifiedQuantity = 10, Price = 8m, TotalAmt = 80m, MftDate = recv.MftDate, UsefulDate = recv.UsefulDate };
        // Saving and approving in one call creates the batch row with the 10 qualified units.
        await d.In.SaveAndAuditBuyinAsync(new CreateBuyinParam { TenantId = db.TenantId, Info = new BuyinInfoDto { Main = buyin, Details = new() { inLine } } }, AuditStatus.Approved);
        Assert.Equal(10, Stock(goods, batchNo));

        // Return started from the returnable purchase-ins (mobile rtnout returnable-buyins / returnable-details), approved.
        var returnable = Assert.Single(d.In.GetReturnableBuyinList(new GetReturnableBuyinParam { TenantId = db.TenantId, OrderNo = buyin.OrderNo, OnlyUnreturned = true }).Values);
        // Nothing has been returned yet, so all 10 units remain returnable.
        Assert.Equal(10, returnable.RemainingQuantity);
        // The single purchase-in line. Its Id becomes the return line's source below.
        var src = Assert.Single(d.In.GetReturnableDetailsByOrderNo(new GetReturnableBuyinDetailParam { TenantId = db.TenantId, BuyinOrderNo = buyin.OrderNo }));
        var rtn = new RtnoutMainDto { OrderNo = OrderNo(OrderType.Allin), SupplierId = supplierId, BuyinOrderNo = buyin.OrderNo, OrderTime = DateTime.Now, ReturnRsn = "近效期" };
        // SourceBuyinListId ties the return to the purchase-in line. That link is what makes its
        // remaining quantity drop from 10 to 6 once 4 are returned.
        var rtnLine = new RtnoutListDto { GoodCode = goods, BatchNo = batchNo, TradingUnit = "盒", Quantity = 4, Price = 8m, TotalAmt = 32m, SourceBuyinListId = src.Id.ToString(), MftDate = recv.MftDate, UsefulDate = recv.UsefulDate };
        await d.Out.SaveRtnoutOrder(new CreateRtnoutParam { TenantId = db.TenantId, Info = new RtnoutInfoDto { Main = rtn, Details = new() { rtnLine } } });
        // The stock only moves once the return is approved.
        d.Out.AuditRtnout(new BaseAuditParam<RtnoutMainDto> { TenantId = db.TenantId, Order = rtn, AuditStatus = AuditStatus.Approved });

        // 10 bought in − 4 returned = 6, both in the batch and in what remains returnable.
        Assert.Equal(6, Stock(goods, batchNo));
        Assert.Equal(6, Assert.Single(d.In.GetReturnableDetailsByOrderNo(new GetReturnableBuyinDetailParam { TenantId = db.TenantId, BuyinOrderNo = buyin.OrderNo })).RemainingQuantity);
    }

    /// <summary>
    /// The reject is saved as Pending, then approved. The list must show it as Approved with its
    /// one line of 3 units.
    /// </summary>
    [Fact]
    public void Reject_entered_on_its_page_is_saved_and_approved()
    {
        var d = Dals();
        var goods = NewGoods();
        var main = new RejectMainDto { OrderNo = OrderNo(OrderType.PurchaseReject), SupplierId = supplierId, OrderTime = DateTime.Now, AuditStatus = AuditStatus.Pending };
        // SaveRejectOrder takes the main and its lines directly rather than a param object, and
        // reports success as a bool.
        Assert.True(d.Rj.SaveRejectOrder(main, new List<RejectListDto> { new() { GoodCode = goods, BatchNo = "R1", TradingUnit = "盒", Quantity = 3, Price = 6m, TotalAmt = 18m } }));

        d.Rj.AuditReject(new BaseAuditParam<RejectMainDto> { TenantId = db.TenantId, Order = main, AuditStatus = AuditStatus.Approved });

        var listed = Assert.Single(d.Rj.GetRejectMainList(new GetRejectMainParam { TenantId = db.TenantId, OrderNo = main.OrderNo }).Values);
        Assert.Equal(AuditStatus.Approved, listed.AuditStatus);
        var line = Assert.Single(d.Rj.GetRejectDetailList(new BaseGetOrderDetailParam { TenantId = db.TenantId, OrderNo = main.OrderNo }).Values);
        Assert.Equal((goods, 3), (line.GoodCode, line.Quantity));
    }

    /// <summary>
    /// Only item a carries a last supplier. The query filtered by this test's supplierId therefore
    /// finds a's pending order alone.
    /// </summary>
    [Fact]
    public async Task Plan_generates_one_pending_order_per_last_supplier()
    {
        var d = Dals();
        var (a, b) = (NewGoods(), NewGoods());
        var items = new List<ReplenishmentSuggestionDto>
        {
            new() { GoodCode = a, GoodName = "A", Unit = "盒", LastBuyinPrice = 2m, LastSupplierId = supplierId, LastSupplierName = "甲", SuggestedOrderQty = 5 },
            new() { GoodCode = b, GoodName = "B", Unit = "盒", LastBuyinPrice = 3m, SuggestedOrderQty = 2 },
        };

        // b has no LastSupplierId. The assertions below read only the order under a's supplier.
        var result = await d.Plan.GenerateAutoPurchaseOrdersAsync(new GenerateAutoPurchaseOrderParam { TenantId = db.TenantId, PurchaserId = db.User.Id.ToString(), Items = items });

        Assert.Equal(2, result.CreatedCount);
        var withSupplier = Assert.Single(d.Po.GetPurchaseMainList(new GetPurchaseMainParam { TenantId = db.TenantId, SupplierId = supplierId, AuditStatus = AuditStatus.Pending }).Values);
        var line = Assert.Single(d.Po.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = db.TenantId, OrderNo = withSupplier.OrderNo }).Values);
        // 5 units at the last buy-in price of 2 give a line total of 10.
        Assert.Equal((a, 5, 10m), (line.GoodCode, line.PurchaseQuantity, line.TotalAmt));
    }

    [Fact]
    public async Task Replenishment_page_suggests_up_to_the_warning_stock_less_the_approved_open_orders_and_generates_that_order()
    {
        var d = Dals();
        var goods = NewGoods();
        // Stock and warning stock are set on the goods row itself, not on a batch: 3 on hand,
        // warning at 8.
        fsql.Update<GoodsBaseinfoEntity>().Set(g => g.StockQuantity, 3).Set(g => g.WarningStockQuantity, 8).Where(g => g.TenantId == db.TenantId && g.GoodCode == goods).ExecuteAffrows();
        // A purchase order with a price of 1, so each line's total equals its quantity. It is
        // approved only when asked.
        async Task Order(int qty, bool approve)
        {
            var po = new PurchaseMainDto { OrderNo = OrderNo(OrderType.Purchase), SupplierId = supplierId, OrderTime = DateTime.Now };
            await d.Po.SavePurchaseOrderAsync(new CreatePurchaseParam { TenantId = db.TenantId, Info = new PurchaseInfoDto { Main = po, Details = new() { new PurchaseListDto { GoodCode = goods, PurchaseQuantity = qty, Price = 1m, TotalAmt = qty } } } });
            if (approve) await d.Po.AuditPurchaseAsync(new BaseAuditParam<PurchaseMainDto> { TenantId = db.TenantId, Order = po, AuditStatus = AuditStatus.Approved });
        }
        await Order(2, approve: true);   // in transit
        await Order(4, approve: false);  // not yet approved: not in transit

        // The page's list (3-day cycle, no sales): safety = warning stock 8 = reorder point; 8 − 3 − 2 = 3.
        var item = Assert.Single(d.Plan.GetReplenishmentSuggestionsPaged(db.TenantId, 3, "all", goods, true, new PagerInfo { PageIndex = 1, PageSize = 20 }).PageData);
        // The approved order of 2 is the in-transit quantity, while the unapproved 4 is ignored.
        // The suggestion is therefore 8 − 3 − 2 = 3.
        Assert.Equal((2, 8, 3, "Warning"), (item.InTransitQty, item.SafetyStock, item.SuggestedOrderQty, item.Urgency));

        // 一键生成采购单 with the listed suggestions: one pending order of 3.
        var result = await d.Plan.GenerateAutoPurchaseOrdersAsync(new GenerateAutoPurchaseOrderParam { TenantId = db.TenantId, PurchaserId = db.User.Id.ToString(), Items = new() { item } });
        // One listed item yields exactly one order, and its line carries the suggested 3.
        var line = Assert.Single(d.Po.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = db.TenantId, OrderNo = Assert.Single(result.OrderNos) }).Values);
        Assert.Equal((goods, 3), (line.GoodCode, line.PurchaseQuantity));
    }

    /// <summary>
    /// Saves and approves a purchase-in of 10 units whose line total is the given amount, e.g. 80
    /// gives a price of 8. The batch number is random, and the manufacture and expiry dates are
    /// placed one month before and two years after the given time.
    /// </summary>
    private Task PurchaseIn(Set d, string goods, decimal amount, DateTime time)
        => d.In.SaveAndAuditBuyinAsync(new CreateBuyinParam { TenantId = db.TenantId, Info = new BuyinInfoDto { Main = new BuyinMainDto { OrderNo = OrderNo(OrderType.Buyin), SupplierId = supplierId, OrderTime = time }, Details = new() { new BuyinListDto { GoodCode = goods, BatchNo = "A" + Guid.NewGuid().ToString("N")[..6], TradingUnit = "盒", Quantity = 10, QualifiedQuantity = 10, Price = amount / 10, TotalAmt = amount, MftDate = time.Date.AddMonths(-1), UsefulDate = time.Date.AddYears(2) } } } }, AuditStatus.Approved);

    [Fact]
    public async Task Purchase_analysis_page_renders_the_rows_of_two_purchases()
    {
        var d = Dals();
        var (a, b) = (NewGoods(), NewGoods());
        await PurchaseIn(d, a, 80m, DateTime.Now);
        await PurchaseIn(d, b, 30m, DateTime.Now);

        // The page runs in the RunNormalMode services, so it reads the rows just written through
        // the shared ORM.
        using var host = new PageHost(db);
        var page = host.Render<PurchaseAnalysisList>();

        // Retries until both new goods codes appear, because the page loads its rows
        // asynchronously. The markup is passed as the failure message.
        page.WaitForAssertion(() => Assert.True(page.Markup.Contains(a) && page.Markup.Contains(b), page.Markup));
        Assert.Contains("¥80.00", page.Markup);   // 进货金额, beside 平均单价 8.0000
    }

    [Fact]
    public async Task Purchase_analysis_export_sends_the_workbook_to_the_browser()
    {
        await PurchaseIn(Dals(), NewGoods(), 80m, DateTime.Now);

        using var host = new PageHost(db);
        // Wrapped in BootstrapBlazorRoot because the export button's handling needs the root's
        // services to run.
        var root = host.Render<BootstrapBlazor.Components.BootstrapBlazorRoot>(p => p.AddChildContent<PurchaseAnalysisList>());   // as App hosts every page
        await root.FindAll("button").First(b => b.TextContent.Trim() == "导出").ClickAsync(new());

        // The JS runtime is in loose mode, so the download call is recorded without any setup. Its
        // first argument is the file name, which must start with 采购分析_.
        root.WaitForAssertion(() => Assert.StartsWith("采购分析_", (string)Assert.Single(host.JSInterop.Invocations, i => i.Identifier == "downloadFileFromStream").Arguments[0]!));
    }

    [Fact]
    public async Task Scorecard_scores_two_suppliers_from_their_orders_receipts_and_rejects()
    {
        var d = Dals();
        using var host = new PageHost(db);
        // A short random suffix on every supplier name. GetScorecards filters on it, so only these
        // three suppliers are scored.
        var tag = Guid.NewGuid().ToString("N")[..6];
        SupplierDto Supplier(string name, DateTime licence) => host.Services.GetRequiredService<SupplierDal>().SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId,
            Supplier = new SupplierDto { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = name + tag, SupplierName = name + tag, LicenseExpiryDate = licence } });
        // default leaves 丙 with no licence date at all, as opposed to an expired one.
        var (good, bad, unset) = (Supplier("甲", DateTime.Today.AddYears(1)), Supplier("乙", DateTime.Today.AddDays(-1)), Supplier("丙", default));   // 丙: 许可证有效期 cleared on the supplier page
        var (g1, g2) = (NewGoods(), NewGoods());
        // An approved order of 10 at the price, dated days ago, received today (one receipt line per goods).
        async Task<string> OrderAndReceive(SupplierDto s, string goods, decimal price, int daysAgo)
        {
            // The order is dated daysAgo back, while the receipt below is dated now. The gap
            // between the two is what makes an order late.
            var po = new PurchaseMainDto { OrderNo = OrderNo(OrderType.Purchase), SupplierId = s.Id.ToString(), OrderTime = DateTime.Now.AddDays(-daysAgo), TotalAmt = 10 * price };
            await d.Po.SavePurchaseOrderAsync(new CreatePurchaseParam { TenantId = db.TenantId, Info = new PurchaseInfoDto { Main = po, Details = new() { new PurchaseListDto { GoodCode = goods, PurchaseQuantity = 10, Price = price, TotalAmt = 10 * price, TradingUnit = "盒" } } } });
            await d.Po.AuditPurchaseAsync(new BaseAuditParam<PurchaseMainDto> { TenantId = db.TenantId, Order = po, AuditStatus = AuditStatus.Approved });
            // Every receipt uses batch S1 with all 10 units received and qualified.
            var line = new TakeoverListDto { GoodCode = goods, BatchNo = "S1", TradingUnit = "盒", Quantity = 10, RecvQuantity = 10, QualifiedQuantity = 10, Price = price, TotalAmt = 10 * price, MftDate = DateTime.Today.AddMonths(-1), UsefulDate = DateTime.Today.AddYears(2) };
            var to = new TakeoverMainDto { OrderNo = OrderNo(OrderType.Takeover), SupplierId = s.Id.ToString(), PurchaseOrderNo = po.OrderNo, OrderTime = DateTime.Now };
            d.To.SaveTakeoverOrder(new CreateTakeoverParam { TenantId = db.TenantId, Info = new TakeoverInfoDto { Main = to, Details = new() { line } } });
            d.To.AuditTakeover(new AuditTakeoverParam { TenantId = db.TenantId, Order = to, OrderList = new() { line }, AuditStatus = AuditStatus.Approved, TakeoverStatus = TakeoverStatus.Taken });
            return to.OrderNo;
        }
        await OrderAndReceive(good, g1, 8m, 0);
        // 乙 pays 10 for g1 against 甲's 8. That sets 乙's g1 price score to 8/10 = 80, which
        // averages with g2's 100 to give 90.
        var late = await OrderAndReceive(bad, g1, 10m, 10);   // 10 days after the order: late
        await OrderAndReceive(bad, g2, 5m, 0);
        // 丙 matches 乙's price of 5 on g2, so both score 100 on that goods.
        await OrderAndReceive(unset, g2, 5m, 0);
        // 乙's late goods rejected on the reject page.
        var reject = new RejectMainDto { OrderNo = OrderNo(OrderType.PurchaseReject), SupplierId = bad.Id.ToString(), TakeoverOrderNo = late, OrderTime = DateTime.Now, AuditStatus = AuditStatus.Pending };
        // 2 of the 10 g1 units from 乙's late receipt are rejected. This makes 1 of 乙's 2 received
        // lines rejected, for a quality score of 50.
        d.Rj.SaveRejectOrder(reject, new List<RejectListDto> { new() { GoodCode = g1, BatchNo = "S1", TradingUnit = "盒", Quantity = 2, Price = 10m, TotalAmt = 20m } });
        d.Rj.AuditReject(new BaseAuditParam<RejectMainDto> { TenantId = db.TenantId, Order = reject, AuditStatus = AuditStatus.Approved });

        // The overall scores in the assertion are the mean of the four scores. 丙 gets
        // (100+100+100+0)/4 = 75 and 乙 gets (50+90+50+0)/4 = 47.5. The grades expected for them
        // are B and D, with 100 expected to grade A.
        var rows = host.Services.GetRequiredService<SupplierScorecardDal>().GetScorecards(db.TenantId, tag);

        // 甲: on time, the lowest price, nothing rejected, licence valid. 乙: 1 of 2 on time; 8/10 and 5/5 → 90; 1 of 2 lines rejected; licence expired yesterday. 丙: all 100 but no licence date.
        Assert.Equal(new[] { (good.SupplierName, 1, 80m, 1, 1, 1, 100m, 100m, 1, 0, 100m, 100m, 100m, "A"), (unset.SupplierName, 1, 50m, 1, 1, 1, 100m, 100m, 1, 0, 100m, 0m, 75m, "B"), (bad.SupplierName, 2, 150m, 2, 2, 1, 50m, 90m, 2, 1, 50m, 0m, 47.5m, "D") },
            rows.Select(r => (r.SupplierName, r.TotalOrderCount, r.TotalPurchaseAmount, r.SkuCount, r.DeliveredCount, r.OnTimeCount, r.DeliveryScore, r.PriceScore, r.TotalReceivedSkus, r.RejectedSkus, r.QualityScore, r.ComplianceScore, r.OverallScore, r.Grade)));
        // rows[2] is 乙, whose licence expired yesterday, so one day is overdue.
        Assert.Equal(-1, rows[2].LicenseDaysLeft);
        // The page shows 丙's 许可证有效期 and 剩余天数 blank, beside 合规得分 0.
        var page = host.Render<SupplierScorecard>();
        // Cells 14 to 16 of 丙's row: both licence cells blank, and the compliance score shown as
        // 0.0.
        page.WaitForAssertion(() => Assert.Equal(new[] { "", "", "0.0" }, page.FindAll("tbody tr").Single(tr => tr.TextContent.Contains(unset.SupplierName)).QuerySelectorAll("td").Skip(13).Take(3).Select(td => td.TextContent.Trim())));
    }

    [Fact]
    public async Task Abc_analysis_classes_three_goods_by_their_purchase_in_amount()
    {
        var d = Dals();
        var (a, b, c) = (NewGoods(), NewGoods(), NewGoods());
        // The date lies far from the current date, so only these three purchase-ins fall in the
        // one-day range queried below.
        var day = new DateTime(2001, 2, 10, 9, 0, 0);   // a range no other test buys in
        await PurchaseIn(d, b, 200m, day);
        await PurchaseIn(d, a, 700m, day);
        await PurchaseIn(d, c, 100m, day);

        // Queries the range from day.Date to the following midnight.
        var rows = new PurchaseAnalyticsDal().GetAbcAnalysis(db.TenantId, day.Date, day.Date.AddDays(1));

        // The goods are bought in as b, a, c but come back sorted by amount. Their cumulative
        // shares of the 1000 total are 700 → 70, +200 → 90, +100 → 100, classed A, B and C.
        Assert.Equal(new[] { (a, 70m, "A"), (b, 90m, "B"), (c, 100m, "C") }, rows.Select(r => (r.GoodCode, r.CumulativeShare, r.AbcClass)));
    }
}
