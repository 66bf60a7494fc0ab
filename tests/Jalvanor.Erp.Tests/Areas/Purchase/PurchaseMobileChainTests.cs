/*
 * Drives the purchase chain through the mobile controllers: approved purchase order, receipt,
 * receiving, buy-in, return and the shell's print data, checking batch stock after each step. The
 * constructor registers the normal-mode services plus a test system context and the shared
 * database's user, opens one scope and pushes an ambient audit context, then inserts a goods row
 * under a random code. Every controller or DAL comes from that one scope through Make, so scoped
 * services are shared across all the steps of a test. Ok and Code unwrap the body of the
 * OkObjectResult. Stock reads the batch stock for this test's goods, and Dispose releases the
 * audit context, scope and provider in reverse order.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Purchase;

/// <summary>
/// The purchase chain as the phone drives it: the mobile purchase-order, receiving, buy-in and return controllers built
/// from the services RunNormalMode registers (one DI scope for one signed-in request), the batch stock at each step,
/// and the shell's print data for the documents it made.
/// </summary>
[Collection("SalesSideDb")]
public sealed class PurchaseMobileChainTests : IDisposable
{
    private readonly SalesSideDb db;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;
    private readonly IDisposable audit;
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;
    /// <summary>
    /// A random 8-character goods code keeps this test's rows apart from other tests that share the
    /// collection database; Stock filters on it.
    /// </summary>
    private readonly string goods = Guid.NewGuid().ToString("N")[..8];

    public PurchaseMobileChainTests(SalesSideDb db)
    {
        this.db = db;
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        // These are registered after the normal-mode services, so resolving either interface
        // yields these instances, bound to the test tenant and user.
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        root = services.BuildServiceProvider();
        // A single scope stands for one signed-in request; every controller made in a test
        // resolves its scoped dependencies from it.
        scope = root.CreateScope();
        // The returned handle is kept and disposed first in Dispose, so the audit context lives as
        // long as the test instance.
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        // The controllers need a goods row under this code; the other fields are the minimum the
        // chain uses (name, unit, normal status).
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods, GoodName = "阿莫西林胶囊", Unit = "盒", State = GoodsStatus.Normal }).ExecuteAffrows();
    }

    public void Dispose()
    {
        audit.Dispose();
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// ActivatorUtilities builds the type even when it is not registered itself, taking its
    /// constructor arguments from the scope's provider.
    /// </summary>
    private T Make<T>() => ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);

    /// <summary>
    /// The mobile API answers through OkObjectResult even on failure, with the status in the body's
    /// Code. This asserts both the wrapper and Code 200 and shows Message when it fails.
    /// </summary>
    private static T Ok<T>(IActionResult result) where T : MobileApiResult
    {
        var body = Assert.IsType<T>(Assert.IsType<OkObjectResult>(result).Value);
        Assert.True(body.Code == 200, body.Message);
        return body;
    }

    /// <summary>
    /// Unlike Ok, this does not insist on 200; the tests use it to read the 400 that a refused step
    /// returns in the body.
    /// </summary>
    private static int Code(IActionResult result) => Assert.IsAssignableFrom<MobileApiResult>(Assert.IsType<OkObjectResult>(result).Value).Code;

    /// <summary>
    /// This returns null when no batch row exists at all, which the tests use to tell a batch that
    /// was never stocked in apart from one at zero.
    /// </summary>
    private int? Stock(string batchNo)
        => fsql.Select<GoodsBatchEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == goods && x.BatchNo == batchNo).ToOne()?.StockQuantity;

    /// <summary>An approved purchase order of 10 boxes and the receipt generated from it; returns the receipt's number and id.</summary>
    private async Task<(string PoNo, string ToNo, string ToId)> OrderAndReceipt(MobilePurchaseOrderController po)
    {
        // One line of 10 boxes at 8 each, from a supplier with a fresh random id.
        var poNo = Ok<MobileApiResult<MobilePurchaseOrderSaveResult>>(await po.Save(new MobilePurchaseOrderSaveRequest
        {
            SupplierId = Guid.NewGuid().ToString(), SupplierName = "国药控股",
            Details = new() { new MobilePurchaseOrderSaveDetail { GoodCode = goods, GoodName = "阿莫西林胶囊", Unit = "盒", Quantity = 10, Price = 8m } },
        })).Data!.OrderNo;
        Ok<MobileApiResult<MobilePurchaseOrderAuditResult>>(await po.Audit(poNo, new MobilePurchaseOrderAuditRequest { AuditStatus = (int)AuditStatus.Approved }));
        var toNo = Ok<MobileApiResult<MobilePurchaseOrderTakeoverResult>>(await po.GenerateTakeover(poNo)).Data!.TakeoverOrderNo;
        // The receiving controller takes the receipt's id rather than its number, so the id is
        // read back from the table by tenant and number.
        var toId = fsql.Select<TradeTakeoverMainEntity>().Where(t => t.TenantId == db.TenantId && t.OrderNo == toNo).ToOne().Id.ToString();
        return (poNo, toNo, toId);
    }

    [Fact]
    public async Task Order_receipt_buyin_and_return_through_the_mobile_api_move_the_stock_and_print()
    {
        // Each test uses its own batch number, so Stock never sees another test's batch for the
        // same goods.
        const string batchNo = "M2401";
        var (poNo, toNo, toId) = await OrderAndReceipt(Make<MobilePurchaseOrderController>());

        // Receiving: received in full, inspected and passed, then audited ("stock-in"); the stock waits for the buy-in.
        var recv = Make<MobileReceivingController>();
        // Single asserts the receipt has exactly the one line generated from the 10-box order; its
        // Id addresses the receive and inspection items.
        var line = Assert.Single(Ok<MobileApiResult<List<MobileReceivingItem>>>(recv.GetItems(toId)).Data!);
        Ok<MobileApiResult>(recv.ConfirmReceive(toId, new MobileConfirmReceiveRequest { Items = new() { new MobileConfirmReceiveItem { DetailId = line.Id, RecvQuantity = 10 } } }));
        Ok<MobileApiResult>(recv.SubmitInspection(toId, new MobileInspectionRequest { Passed = true, Items = new() { new MobileInspectionItem { DetailId = line.Id, QualifiedQuantity = 10 } } }));
        Ok<MobileApiResult>(await recv.StockIn(toId, new MobileStockInRequest()));
        // Stock-in on the receipt creates no batch row yet; stock arrives only with the approved
        // buy-in below.
        Assert.Null(Stock(batchNo));

        // Buy-in extracted from the receipt, the batch entered on the phone, saved and approved: +10.
        var buyinCtl = Make<MobileBuyinController>();
        var draft = Ok<MobileApiResult<BuyinInfoDto>>(await buyinCtl.Extract("takeover", toNo)).Data!;
        // The extracted draft carries the order number through from the purchase order, and one
        // line with the full 10 boxes.
        Assert.Equal((poNo, 10), (draft.Main.PurchaseOrderNo, Assert.Single(draft.Details).Quantity));
        // The phone must supply batch and dates. Manufacture is two months back and expiry two
        // years ahead, and every draft line gets the same values.
        foreach (var d in draft.Details) (d.BatchNo, d.MftDate, d.UsefulDate) = (batchNo, DateTime.Today.AddMonths(-2), DateTime.Today.AddYears(2));
        var buyinNo = Ok<MobileApiResult<MobileBuyinSaveResult>>(await buyinCtl.SaveAndAudit(draft)).Data!.OrderNo;
        Assert.StartsWith("RK", buyinNo); // a buy-in's number, as the pages number it
        // SaveAndAudit both saves and approves, so the batch row now exists with 10.
        Assert.Equal(10, Stock(batchNo));

        // Return of 4 from the returnable lines of that buy-in, saved, then approved: -4.
        var rtn = Make<MobileRtnoutController>();
        var src = Assert.Single(Ok<MobileApiResult<List<MobileRtnoutReturnableDetail>>>(rtn.GetReturnableDetails(buyinNo)).Data!);
        var rtnNo = Ok<MobileApiResult<MobileRtnoutSaveResult>>(await rtn.Save(new MobileRtnoutSaveRequest
        {
            Main = new MobileRtnoutSaveMain { BuyinOrderNo = buyinNo, ReturnRsn = "包装破损" },
            Details = new() { new MobileRtnoutSaveDetail { SourceBuyinListId = src.Id, GoodCode = goods, Quantity = 4 } },
        })).Data!.OrderNo;
        // Saving the return alone leaves stock at 10; only its approval below deducts.
        Assert.Equal(10, Stock(batchNo));
        Ok<MobileApiResult>(await rtn.Audit(rtnNo, new MobileRtnoutAuditRequest { AuditStatus = (int)AuditStatus.Approved }));
        // The approval deducts the 4 returned: 10 − 4 = 6.
        Assert.Equal(6, Stock(batchNo));
        // The returnable quantity of the buy-in line also drops to 6, so a further return is
        // limited to what is left.
        Assert.Equal(6, Assert.Single(Ok<MobileApiResult<List<MobileRtnoutReturnableDetail>>>(rtn.GetReturnableDetails(buyinNo)).Data!).RemainingQuantity);

        // The shell's print data for each document: its main row and its line.
        var shell = Make<ShellDataApiController>();
        // Each query adds a number that matches nothing; the Single asserts below show it
        // contributes no rows.
        ShellPrintByOrderNosInput Nos(string no) => new() { OrderNos = new() { no, "NO-SUCH" } };
        // The print endpoints take their DAL as an argument, made here from the same scope.
        var poPrint = shell.GetPurchasePrint(Nos(poNo), Make<TradePurchaseDal>()).Value!;
        Assert.Equal((poNo, 10), (Assert.Single(poPrint.Main).OrderNo, Assert.Single(poPrint.Detail).PurchaseQuantity));
        Assert.Equal(toNo, Assert.Single(shell.GetTakeoverPrint(Nos(toNo), Make<TradeTakeoverDal>()).Value!.Main).OrderNo);
        Assert.Equal(batchNo, Assert.Single(shell.GetBuyinPrint(Nos(buyinNo), Make<TradeBuyinDal>()).Value!.Detail).BatchNo);
        Assert.Equal(4, Assert.Single(shell.GetRtnoutPrint(Nos(rtnNo), Make<TradeRtnoutDal>()).Value!.Detail).Quantity);
    }

    [Fact]
    public async Task Buyin_rejected_on_the_phone_cannot_be_approved_into_stock_afterwards()
    {
        const string batchNo = "M2402";
        var (_, toNo, toId) = await OrderAndReceipt(Make<MobilePurchaseOrderController>());
        var recv = Make<MobileReceivingController>();
        var line = Assert.Single(Ok<MobileApiResult<List<MobileReceivingItem>>>(recv.GetItems(toId)).Data!);
        Ok<MobileApiResult>(recv.ConfirmReceive(toId, new MobileConfirmReceiveRequest { Items = new() { new MobileConfirmReceiveItem { DetailId = line.Id, RecvQuantity = 10 } } }));
        Ok<MobileApiResult>(recv.SubmitInspection(toId, new MobileInspectionRequest { Passed = true, Items = new() { new MobileInspectionItem { DetailId = line.Id, QualifiedQuantity = 10 } } }));
        Ok<MobileApiResult>(await recv.StockIn(toId, new MobileStockInRequest()));
        var buyinCtl = Make<MobileBuyinController>();
        var draft = Ok<MobileApiResult<BuyinInfoDto>>(await buyinCtl.Extract("takeover", toNo)).Data!;
        foreach (var d in draft.Details) (d.BatchNo, d.MftDate, d.UsefulDate) = (batchNo, DateTime.Today.AddMonths(-2), DateTime.Today.AddYears(2));
        // This time Save without approval, so the buy-in stays open for the audits below and no
        // stock moves.
        var buyinNo = Ok<MobileApiResult<MobileBuyinSaveResult>>(await buyinCtl.Save(draft)).Data!.OrderNo;

        // Rejecting is accepted (Ok asserts 200).
        Ok<MobileApiResult>(await buyinCtl.Audit(buyinNo, new MobileBuyinAuditRequest { AuditStatus = (int)AuditStatus.NoPass }));

        // A rejected buy-in is final: a later approval is refused and nothing is stocked in.
        Assert.Equal(400, Code(await buyinCtl.Audit(buyinNo, new MobileBuyinAuditRequest { AuditStatus = (int)AuditStatus.Pass })));
        // No batch row exists for this buy-in's batch: the refused approval stocked nothing in.
        Assert.Null(Stock(batchNo));
    }

    [Fact]
    public async Task Audited_receipt_keeps_its_inspection_result_when_failed_on_the_phone_afterwards()
    {
        var (_, _, toId) = await OrderAndReceipt(Make<MobilePurchaseOrderController>());
        var recv = Make<MobileReceivingController>();
        // Passed with no item lines, which the endpoint accepts; the stock-in then audits the
        // receipt.
        Ok<MobileApiResult>(recv.SubmitInspection(toId, new MobileInspectionRequest { Passed = true }));
        Ok<MobileApiResult>(await recv.StockIn(toId, new MobileStockInRequest()));

        // Failing the inspection after stock-in is refused with 400.
        Assert.Equal(400, Code(recv.SubmitInspection(toId, new MobileInspectionRequest { Passed = false })));
        // The receipt keeps Taken, so the refused call changed nothing.
        Assert.Equal(TakeoverStatus.Taken, fsql.Select<TradeTakeoverMainEntity>().Where(t => t.Id.ToString() == toId).ToOne().TakeoverStatus);
    }

    [Fact]
    public async Task Receipt_rejected_on_the_phone_cannot_be_stocked_in()
    {
        var po = Make<MobilePurchaseOrderController>();
        var (poNo, _, toId) = await OrderAndReceipt(po);
        // A second receipt from the same, already converted order is refused with 400.
        Assert.Equal(400, Code(await po.GenerateTakeover(poNo)));
        var recv = Make<MobileReceivingController>();

        Ok<MobileApiResult>(recv.Reject(toId, new MobileRejectRequest { RejectReason = "外包装破损" }));

        var main = fsql.Select<TradeTakeoverMainEntity>().Where(t => t.Id.ToString() == toId).ToOne();
        // The rejection sets the RejectTaken status and stores the reason in Remark.
        Assert.Equal((TakeoverStatus.RejectTaken, "外包装破损"), (main.TakeoverStatus, main.Remark));
        // A rejected receipt can no longer be stocked in.
        Assert.Equal(400, Code(await recv.StockIn(toId, new MobileStockInRequest())));
    }
}
