using System.Reflection;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Settings;
using Jalvanor.Erp.Windows.Service.Quartz;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Medical;

/// <summary>医保设置's 进销存上报 section (issue 27) rendered in the services RunNormalMode registers, filled in and saved as a user does.</summary>
[Collection("SalesSideDb")]
public sealed class MedicalSettingsPageTests : NormalModePageContext, IClassFixture<YbPlatformStandIn>
{
    private readonly YbPlatformStandIn platform;

    public MedicalSettingsPageTests(SalesSideDb db, YbPlatformStandIn platform) : base(db)
    {
        this.platform = platform;
        // The form's rows and the area select measure the window and themselves after rendering.
        JSInterop.Setup<AntDesign.JsInterop.Window>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
    }

    [Fact]
    public async Task Report_settings_saved_in_the_section_let_YiBaoJob_upload_a_queued_sale()
    {
        var page = Render<MedicalInsuranceSettings>();
        page.WaitForState(() => page.RenderCount > 1); // the stored values are loaded
        AngleSharp.Dom.IElement Field(string label) => page.FindAll(".ant-form-item").Single(e => e.QuerySelector(".ant-form-item-label")?.TextContent.Trim() == label).QuerySelector("input")!;
        void Type(string label, string text) { Field(label).Input(text); Field(label).Change(text); }
        AngleSharp.Dom.IElement Box(string text) => page.FindAll(".ant-checkbox-wrapper").Single(e => e.TextContent.Trim() == text);
        void Check(string text) { if (Box(text).QuerySelector(".ant-checkbox-checked") == null) Box(text).QuerySelector("input")!.Change(true); }
        Type("医疗机构代码", "H23010000001");
        Type("统筹区编码", "230100");
        Check("上报总开关");
        Check("自动上报");
        Check("启用上报参数");
        Check("销售");
        Type("上报接口地址", platform.Url);
        Type("商户秘钥", "0123456789abcdef");
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());

        // A cash sale of insured goods at the till (PosMain → PosCheckout), which queues the bill for reporting.
        using var scope = Services.CreateScope();
        using var audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        var code = "S" + Random.Shared.Next(10000, 99999);
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Unit = "盒",
            GoodType = GoodsType.XiYao, SalePrice = 15m, StockQuantity = 5, MedicalInsuranceCode = "XN02BEB003E002010100483" };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = 5,
            CostPrice = 5m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        var orderNo = await MedicalInsuranceTests.CashSaleAsync(scope.ServiceProvider, "POS-YB27", goods, batch);

        // The job paces itself once a minute in a static field: another test's run of it must not hold this one back, nor this one theirs.
        var pace = typeof(YiBaoJob).GetField("LastRunUtc", BindingFlags.NonPublic | BindingFlags.Static)!;
        pace.SetValue(null, DateTime.MinValue);
        await ActivatorUtilities.CreateInstance<YiBaoJob>(scope.ServiceProvider).Execute(null!);
        pace.SetValue(null, DateTime.MinValue);

        Assert.Equal("success", OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.BillCode == orderNo && q.ReportType == YbReportType.Sale).First().UploadStatus);
        Assert.Single(platform.Received("3505"), m => (string?)m["input"]!["selinfo"]!["rtal_docno"] == orderNo);
    }
}
