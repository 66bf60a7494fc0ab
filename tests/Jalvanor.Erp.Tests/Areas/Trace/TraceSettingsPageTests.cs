using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Trace;
using Jalvanor.Erp.Windows.Service.Quartz;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Trace;

/// <summary>码上放心设置 rendered in the services RunNormalMode registers, typed into and saved as a user does.</summary>
[Collection("SalesSideDb")]
public sealed class TraceSettingsPageTests : NormalModePageContext, IClassFixture<TracePlatformStandIn>
{
    private readonly TracePlatformStandIn platform;

    public TraceSettingsPageTests(SalesSideDb db, TracePlatformStandIn platform) : base(db) => this.platform = platform;

    [Fact]
    public async Task Keys_and_switches_saved_on_the_page_are_what_TraceUploadJob_reads_to_upload_a_sale()
    {
        var page = Render<TraceSettings>();
        // The first render shows defaults; a second render means the stored settings have arrived
        // and won't overwrite what is typed next.
        page.WaitForState(() => page.RenderCount > 1); // the stored values are loaded
        // An item is picked by its exact label text; Single throws if a label is missing or
        // repeated.
        AngleSharp.Dom.IElement Item(string label) => page.FindAll(".sp-item").Single(e => e.QuerySelector(".sp-item-label")!.TextContent == label);
        // A switch is clicked only when not already checked, since a click on a checked one would
        // turn it off.
        void SwitchOn(string label) { if (Item(label).QuerySelector(".ant-switch-checked") == null) Item(label).QuerySelector(".ant-switch")!.Click(); }
        void Type(string label, string text) { Item(label).QuerySelector("input")!.Input(text); Item(label).QuerySelector("input")!.Change(text); }
        Type("AppKey", "12345678");
        Type("AppSecret", TracePlatformStandIn.Secret);
        Type("RefEntId", "ENT-PAGE");
        Type("EntId", "ENT-PAGE");
        // The switches sit on the 上报设置 tab, so it is opened before they are looked for.
        page.FindAll(".sp-tab-btn").Single(b => b.TextContent == "上报设置").Click();
        SwitchOn("上报总开关");
        SwitchOn("自动上报");
        SwitchOn("销售");
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存设置").ClickAsync(new());

        // A sale's code, queued as the sale's save queues it (approved at once), then the job's run.
        using var scope = Services.CreateScope();
        // The ambient audit context carries the fixture user for the rest of the test, so the
        // writes below are stamped with its user and tenant.
        using var audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        // A 20-digit random code and an order number from the clock, e.g. 14:03:05.123 gives
        // "XS140305123".
        var (code, orderNo) = (string.Concat(Enumerable.Range(0, 20).Select(_ => Random.Shared.Next(10))), "XS" + DateTime.Now.ToString("HHmmssfff"));
        platform.ReportPackage(code + "P", code);
        var uow = scope.ServiceProvider.GetRequiredService<IJalvanorUnitOfWork>();
        await uow.BeginTransactionAsync();
        // The code is saved as a sale's would be, forced to Approved and replacing earlier codes
        // of the same order and type, inside the transaction begun just above.
        await scope.ServiceProvider.GetRequiredService<IMoncodeRepositoryService>().SaveAsync(uow.FreeSqlUnitOfWork,
            [new TradeMoncodeEntity { MonCode = code, Code = code, GoodCode = "T10001", BatchNo = "B1", CodeLevel = "1", Quantity = 1 }],
            new MoncodeSaveOptions { TenantId = db.TenantId, OrderNo = orderNo, OrderType = OrderType.Sale, OperationTime = DateTime.Now,
                DeleteMode = MoncodeDeleteMode.ByOrderAndType, ForceAuditStatus = AuditStatus.Approved });
        // Only after the commit is the row visible to the job, which uses its own database work.
        await uow.CommitAsync();

        await ActivatorUtilities.CreateInstance<TraceUploadJob>(scope.ServiceProvider).Execute(null!);

        // The job should have left exactly one queue row for the order; its status and sender id
        // come from the saved settings.
        var queued = Assert.Single(scope.ServiceProvider.GetRequiredService<TraceUploadQueueDal>().GetBillEntities(orderNo, db.TenantId));
        Assert.Equal(("success", "ENT-PAGE"), (queued.UploadStatus, queued.FromUserId));
    }

    /// <summary>往来单位查询: 「已同步」 then 查询 counts the suppliers bound to the platform (RefEntId), not every supplier.</summary>
    [Fact]
    public async Task SupplierQuery_SyncedFilter_CountsTheSyncedSuppliersOnly()
    {
        var suppliers = Services.GetRequiredService<SupplierDal>();
        var (bound, unbound) = (Guid.NewGuid(), Guid.NewGuid());
        suppliers.SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId, Supplier = new SupplierDto { Id = bound, TenantId = db.TenantId, SupplierCode = "TS9001", SupplierName = "渝北医药" } });
        suppliers.SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId, Supplier = new SupplierDto { Id = unbound, TenantId = db.TenantId, SupplierCode = "TS9002", SupplierName = "江北医药" } });
        suppliers.UpdateSupplierRefEntId(new UpdateSupplierEntIdParam { TenantId = db.TenantId, Id = bound.ToString(), RefEntId = "REF-TS9001", EntId = "ENT-TS9001" });
        // The expected total counts every tenant supplier with a non-empty RefEntId, so suppliers
        // other tests bound are included.
        var synced = OrmDb.Instance.Fsql.Select<SupplierEntity>().Where(x => x.TenantId == db.TenantId && x.RefEntId != null && x.RefEntId != "").Count();
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new()); // the sync select measures itself
        var page = Render<TraceSupplierQuery>();
        page.WaitForAssertion(() => Assert.Contains("总计", page.Markup));

        // The select's value is set through its ValueChanged callback on the renderer's dispatcher
        // instead of opening the dropdown.
        await page.InvokeAsync(() => page.FindComponent<AntDesign.Select<string, string>>().Instance.ValueChanged.InvokeAsync("synced"));
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "查询").ClickAsync(new());

        // The total line shows the count in the page's wording, e.g. 总计3条记录 when three suppliers
        // are bound.
        page.WaitForAssertion(() => Assert.Contains($"总计{synced}条记录", page.Markup));
    }
}
