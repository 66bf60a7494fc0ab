/*
 * Seeds goods and batches with direct inserts, saves POS sales through
 * TradeSaleDal.CreateSaleInfo, and checks what the sale lists, the till's daily report, the profit
 * analysis, the promotion plan and the gift batch list read back. Sell is the one write path for
 * sales: it builds a single cash line at 20 per box with cost 12 and pushes the fixture user as
 * the ambient audit context for the save. Tests that check totals use their own goods code or
 * till, so other tests' sales stay out of their sums.
 */
using System.Reflection;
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
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Blls;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

/// <summary>A POS sale saved through TradeSaleDal, then read back by the sale lists, the POS reports and the analysis reports.</summary>
[Collection("SalesSideDb")]
public class SaleReadAndReportTests(SalesSideDb db)
{
    /// <summary>
    /// Every call made on this context is routed to the Invoke of BllTests.NotCalled; it is handed
    /// only to the trace upload queue and TradeHomeDal.
    /// </summary>
    private static readonly ISystemContext NoSystem = DispatchProxy.Create<ISystemContext, BllTests.NotCalled>();

    /// <summary>
    /// Builds a new DAL on each call; the batch repository and the member repository each get their
    /// own JalvanorUnitOfWork on the same fsql.
    /// </summary>
    private TradeSaleDal SaleDal()
    {
        var fsql = OrmDb.Instance.Fsql;
        var status = new MoncodeStatusRepositoryService();
        return new TradeSaleDal(db.User, new GoodsBatchRepositoryService(new JalvanorUnitOfWork(fsql)), status,
            new MoncodeRepositoryService(status, new TraceUploadEnqueueService(NoSystem), new TraceDownloadEnqueueService()),
            new YbReportEnqueueService(), new MemberRepository(fsql, new JalvanorUnitOfWork(fsql)));
    }

    private void AddGoods(string code, int stock, DateTime usefulDate, bool chaiLing = false)
    {
        var fsql = OrmDb.Instance.Fsql;
        // The goods row is inserted only with the first batch of a code, so its stock and prices
        // come from that first call; every call adds a batch.
        if (!fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == code).Any())
            fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Spec = "0.3g*20粒", Unit = "盒", ChaiLingUnit = "粒",
                GoodType = GoodsType.XiYao, SalePrice = 20m, ChaiLingSalePrice = 1.2m, StockQuantity = stock }).ExecuteAffrows();
        // The batch number is B plus the expiry as yyMMdd, with C added for a split batch. An
        // expiry one year out gives the batch number Sell puts on its line, and batches of one
        // code differ as long as their expiry or kind differs.
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + usefulDate.ToString("yyMMdd") + (chaiLing ? "C" : ""),
            IsChaiLing = chaiLing, StockQuantity = stock, CostPrice = 12m, Status = true, UsefulDate = usefulDate, MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();
    }

    private string Sell(string code, int qty, string posCode, RcpforsaleDto rcp = null)
    {
        var orderNo = "XS" + Guid.NewGuid().ToString("N")[..12];
        // For qty 3 the line comes to 60 total, 36 cost and 24 gross profit; the main copies these
        // and takes the whole 60 in cash.
        var line = new SaleListDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, GoodCode = code, BatchNo = "B" + DateTime.Today.AddYears(1).ToString("yyMMdd"),
            TradingUnit = "盒", Quantity = qty, SalePrice = 20m, Price = 20m, TotalAmt = 20m * qty, CostPrice = 12m, TotalCostAmt = 12m * qty, GrossProfit = 8m * qty,
            MftDate = DateTime.Today.AddYears(-1), UsefulDate = DateTime.Today.AddYears(1) };
        var main = new SaleMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, OrderTime = DateTime.Now, PosCode = posCode,
            TotalAmt = line.TotalAmt, TotalCostAmt = line.TotalCostAmt, GrossProfit = line.GrossProfit, CashPayAmt = line.TotalAmt, PayType = PayType.Cash };
        // The request's signed-in user, as the web host hands it to the ORM hooks.
        using var audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        SaleDal().CreateSaleInfo(new CreateSaleinfoParam { TenantId = db.TenantId, SaleInfo = new SaleInfoDto { Main = main, Details = new List<SaleListDto> { line }, RcpInfo = rcp } });
        // The audit context pushed above is disposed when Sell returns, so it covers only this
        // save.
        return orderNo;
    }

    [Fact]
    public void SavedSale_IsReadBack_WithLinesGoodsAndPrescription()
    {
        AddGoods("G3001", 50, DateTime.Today.AddYears(1));
        var rcp = new RcpforsaleDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderTime = DateTime.Now, ClientName = "王五", CfNo = "CF3001" };
        // 2 boxes at 20 give the 40 checked below; name and spec on the read line come from the
        // goods row.
        var orderNo = Sell("G3001", 2, "POS-R", rcp);
        var dal = SaleDal();

        var sale = Assert.Single(dal.GetSaleinfoList(new BaseGetParam { TenantId = db.TenantId, Keyword = orderNo }).Values);
        Assert.Equal(40m, sale.TotalAmt);
        var line = Assert.Single(sale.Details);
        Assert.Equal(("布洛芬缓释胶囊", "0.3g*20粒", 2), (line.GoodName, line.Spec, line.Quantity));
        Assert.Equal("G3001", Assert.Single(dal.GetSaleDetailList(new BaseGetOrderDetailParam { TenantId = db.TenantId, OrderNo = orderNo }).Values).GoodCode);
        Assert.Equal("王五", Assert.Single(dal.GetRcpforsaleList(new GetRcpforsaleParam { TenantId = db.TenantId, CfNo = "CF3001" }).Values).ClientName);
    }

    [Fact]
    public void PosDailyReport_SumsTheTillsSales_ByHourCategoryAndGoods()
    {
        AddGoods("G3002", 50, DateTime.Today.AddYears(1));
        var pos = "POS-" + Guid.NewGuid().ToString("N")[..8]; // a till no other test sells on
        // Two sales on one till, of 3 and 1 boxes, give 2 orders, 4 × 20 = 80 sold, 4 × 8 = 32
        // profit and 80 in cash. All of it is one goods code in one category, which makes that
        // category 100 percent.
        Sell("G3002", 3, pos);
        Sell("G3002", 1, pos);
        var home = new TradeHomeDal(db.User, new TraceUploadQueueDal(), NoSystem);

        var report = home.GetPosDailyReport(DateTime.Today, pos);

        Assert.Equal((2, 80m, 32m, 80m), (report.SaleCount, report.SaleAmount, report.GrossProfit, report.CashAmount));
        Assert.Equal(2, report.HourlyCount.Sum());
        var top = Assert.Single(report.TopGoods);
        Assert.Equal(("G3002", 4, 80m), (top.GoodCode, top.Quantity, top.Amount));
        Assert.Equal(100m, Assert.Single(report.CategorySales).Pct);
        // All of the till's sales fall today, so the 80 lands at index 6 of the weekly amounts and
        // one active day is counted.
        Assert.Equal((80m, 1), (report.WeeklyNetAmounts[6], report.WeeklyActiveDays));
        Assert.Equal(2, home.GetPosTodayStats(db.TenantId, false, pos).OrderCount);
    }

    [Fact]
    public void SaleProfit_NetsReturnsAgainstSales()
    {
        AddGoods("G3003", 50, DateTime.Today.AddYears(1));
        // 3 boxes are sold, then a return of 1 is written straight to the return tables with the
        // sale's order number in Remark. The profit row nets them: 3 − 1 = 2 sold, 60 − 20 = 40
        // amount, 24 − 8 = 16 gross profit.
        var orderNo = Sell("G3003", 3, "POS-P");
        var rtnNo = "TR" + Guid.NewGuid().ToString("N")[..12];
        var fsql = OrmDb.Instance.Fsql;
        fsql.Insert(new TradeRtninMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = rtnNo, OrderTime = DateTime.Now, TotalAmt = 20m, Remark = orderNo }).ExecuteAffrows();
        fsql.Insert(new TradeRtninListEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = rtnNo, GoodCode = "G3003", Quantity = 1, TotalAmt = 20m, TotalCostAmt = 12m, GrossProfit = 8m }).ExecuteAffrows();

        var (total, items) = new AnalysisDal(db.User).GetSaleProfitList("G3003", 0, DateTime.Today, DateTime.Today, 1, 20);

        Assert.Equal(1, total);
        // The row is read by property name through JSON, so renaming SaleQty, SaleAmt, ReturnQty
        // or GrossProfit breaks this test.
        var row = System.Text.Json.JsonSerializer.SerializeToElement(Assert.Single(items));
        Assert.Equal((2m, 40m, 1m, 16m), (row.GetProperty("SaleQty").GetDecimal(), row.GetProperty("SaleAmt").GetDecimal(),
            row.GetProperty("ReturnQty").GetDecimal(), row.GetProperty("GrossProfit").GetDecimal()));
    }

    [Fact]
    public void GoodsPromotionPlan_OffersTheSpecialPrice_AndOnlyReductionsWhoseThresholdIsMet()
    {
        var code = "G" + Guid.NewGuid().ToString("N")[..8]; // goods no other test's promotion names
        var promo = new PromotionDal(db.User);
        var model = new PromotionMainDto { PromotionName = "单品促销", IsExecute = true, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1) };
        promo.CreateGoodsSpecialPricePromotion(new CreatePromotionGoodsSpecialPriceParam { TenantId = db.TenantId, Model = model,
            Details = new List<PromotionGoodsSpecialPriceDetailDto> { new() { GoodCode = code, PromotionPrice = 15m } } });
        // Two count-based reductions for the same goods: 5 off from 2 units and 20 off from 5
        // units. At 3 units only the first threshold is met.
        promo.CreateGoodsDiscountPromotion(new CreatePromotionGoodsDiscountParam { TenantId = db.TenantId, Model = model,
            Details = new List<PromotionGoodsDiscountDetailDto>
            {
                new() { GoodCode = code, PromotionBase = PromotionBase.ByCount, ConsumptionStart = 2, DiscountAmt = 5m },
                new() { GoodCode = code, PromotionBase = PromotionBase.ByCount, ConsumptionStart = 5, DiscountAmt = 20m }
            } });

        // OrderAmount 60 is the 3 units at 20.
        var plan = SaleDal().GetGoodsPromotionPlan(new GetSaleGoodsPromotionParam { TenantId = db.TenantId, GoodCode = code, Quantity = 3, UnitPrice = 20m, OrderAmount = 60m });

        Assert.Equal(15m, Assert.Single(plan.GoodsSpecialPricePromotions).PromotionPrice);
        Assert.Equal(5m, Assert.Single(plan.GoodsDiscountPromotions).DiscountAmt);
    }

    [Fact]
    public void GiftBatches_LeaveOutExpiredBatches_AndListWholeUnitsFirstByExpiry()
    {
        // Four batches of one goods: split with 6 months left, whole with 2 years, whole with 3
        // months, and whole expired yesterday. The expired batch is left out, whole batches come
        // first by nearest expiry, and the split batch comes last.
        AddGoods("G3005", 5, DateTime.Today.AddMonths(6), chaiLing: true);
        AddGoods("G3005", 5, DateTime.Today.AddYears(2));
        AddGoods("G3005", 5, DateTime.Today.AddMonths(3));
        AddGoods("G3005", 5, DateTime.Today.AddDays(-1));

        var batches = SaleDal().GetGiftBatchInfos(new List<string> { "G3005" }, new BaseParam { TenantId = db.TenantId });

        Assert.Equal(new[] { (false, DateTime.Today.AddMonths(3)), (false, DateTime.Today.AddYears(2)), (true, DateTime.Today.AddMonths(6)) },
            batches.Select(b => (b.IsChaiLing, b.UsefulDate.Date)).ToArray());
    }
}
