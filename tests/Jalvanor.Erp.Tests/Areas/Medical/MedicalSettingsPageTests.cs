/*
 * Renders the medical-insurance settings section and the 4301, 1201 and 1202 insurance pages
 * inside NormalModePageContext, then drives them as a user would through buttons, inputs,
 * checkboxes and selects. Each test checks either the stored settings or the messages
 * YbPlatformStandIn records under each code. Pages that reach the platform go through ShellBridge,
 * which forwards every webviewBridge.call to a ShellStandIn pointed at the platform's Url. Goods
 * and batches are inserted directly through OrmDb under random codes, so this test's rows can be
 * told apart from rows left by other tests in the shared SalesSideDb collection. The last test
 * chains the settings form, a till sale and one YiBaoJob run through to the 3505 upload.
 */
using System.Reflection;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Settings;
using Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;
using Jalvanor.Erp.Windows.Service.Quartz;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Medical;

/// <summary>医保设置's 进销存上报 section rendered in the services RunNormalMode registers, filled in and saved as a user does.</summary>
[Collection("SalesSideDb")]
public sealed class MedicalSettingsPageTests : NormalModePageContext, IClassFixture<YbPlatformStandIn>
{
    /// <summary>
    /// One instance is shared by every test in the class through IClassFixture, so its received
    /// lists build up across tests; tests read Last() or compare against a count taken before the
    /// click.
    /// </summary>
    private readonly YbPlatformStandIn platform;

    public MedicalSettingsPageTests(SalesSideDb db, YbPlatformStandIn platform) : base(db)
    {
        this.platform = platform;
        // The form's rows and the area select measure the window and themselves after rendering.
        JSInterop.Setup<AntDesign.JsInterop.Window>(_ => true).SetResult(new());
        // Any DomRect request matches the always-true predicate and gets an empty rect.
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
    }

    [Fact]
    public async Task On_a_new_database_启用医保_loads_checked_and_a_save_keeps_it_on()
    {
        var page = Render<MedicalInsuranceSettings>();
        // Single throws unless exactly one checkbox wrapper is labelled 启用医保; the box counts as
        // checked when that wrapper holds an ant-checkbox-checked element.
        bool Checked() => page.FindAll(".ant-checkbox-wrapper").Single(e => e.TextContent.Trim() == "启用医保").QuerySelector(".ant-checkbox-checked") != null;
        page.WaitForState(Checked, TimeSpan.FromSeconds(10)); // the seeded "1", once the stored values are loaded

        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());
        var context = Services.GetRequiredService<ISystemContext>();
        // Settings is read only after RefreshSettings, so the assertion sees what the save stored
        // and not what the context held before.
        context.RefreshSettings();
        Assert.True(context.Settings.IsUseCountryYb);
    }

    /// <summary>A goods item (with its insurance row when it has a code, as the goods page keeps it) and its batches with stock.</summary>
    private string Goods(string? ybCode, params string[] batchNos)
    {
        // Next(10000, 99999) yields 10000 to 99998, giving codes such as R48213 that let
        // assertions pick out this test's rows.
        var code = "R" + Random.Shared.Next(10000, 99999);
        OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "氯雷他定片", Unit = "盒",
            Spec = "10mg*6片", Factory = "华润制药", GoodType = GoodsType.XiYao, SalePrice = 18m, StockQuantity = 7, DICode = "81234" }).ExecuteAffrows();
        // When ybCode is null, no insurance row is written, so the item acts as the self-pay goods
        // the 4301 list must leave out.
        if (ybCode != null)
            OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoYibaoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, MedicalInsuranceCode = ybCode }).ExecuteAffrows();
        foreach (var batchNo in batchNos)
            OrmDb.Instance.Fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = batchNo + code, StockQuantity = 7,
                CostPrice = 6m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();
        return code;
    }

    /// <summary>The 4301 page of a 黑龙江 institution, the desktop shell at the far end of the bridge, the user signed in (as YbPage9001 leaves the sign_no).</summary>
    private IRenderedComponent<YbPage4301> Render4301()
    {
        // The settings are saved for the test tenant, and the context is refreshed on the next
        // line so the page reads them when it renders.
        ProgramSettings.Save(Services, db.TenantId, new() { ["YbAreaName"] = "黑龙江", ["MedicalInstitutionID"] = "H23010000001" });
        Services.GetRequiredService<ISystemContext>().RefreshSettings();
        // Reporting the bridge as available is what leads the page to send its calls through
        // webviewBridge.call.
        JSInterop.Setup<bool>("webviewBridge.isAvailable").SetResult(true);
        JSInterop.AddInvocationHandler(new ShellBridge(new ShellStandIn(platform.Url)));
        // db.User is shared with the other tests, so each 4301 test sets a random sign number here
        // and clears it in its finally block.
        db.User.SignNo = "S4301" + Random.Shared.Next(10000, 99999);
        return Render<YbPage4301>();
    }

    /// <summary>
    /// Single throws unless exactly one button carries the given trimmed text.
    /// </summary>
    private static Task Click(IRenderedComponent<YbPage4301> page, string button) => page.FindAll("button").Single(b => b.TextContent.Trim() == button).ClickAsync(new());

    [Fact]
    public async Task The_4301_tab_lists_the_batches_with_an_insurance_code_and_reports_the_one_selected()
    {
        var code = Goods("XR06AXL034A001010101445", "B");
        var selfPay = Goods(null, "B");
        try
        {
            var page = Render4301();
            await Click(page, "查询批次");
            // The rows are queried again on every call because a re-render replaces the elements
            // found earlier.
            AngleSharp.Dom.IElement? Row() => page.FindAll("tbody tr").SingleOrDefault(r => r.TextContent.Contains("B" + code));
            page.WaitForState(() => Row() != null);
            var row = Row()!;
            Assert.Contains("XR06AXL034A001010101445", row.TextContent);
            Assert.Contains("10mg*6片", row.TextContent);
            Assert.Contains("是", row.TextContent); // trace-coded
            Assert.DoesNotContain(page.FindAll("tbody tr"), r => r.TextContent.Contains("B" + selfPay)); // self-pay: no insurance code
            await row.ClickAsync(new());
            await Click(page, "上报");

            // Single requires the last S3801 message to carry exactly one data line, namely the
            // single row that was selected.
            var sent = platform.Received("S3801").Last()["input"]!["data"]!.Single()!;
            // cnt is 7 because that is the StockQuantity Goods gives the batch.
            Assert.Equal(("XR06AXL034A001010101445", "氯雷他定片", 7, "盒"), ((string)sent["med_list_codg"]!, (string)sent["medins_list_name"]!, (int)sent["cnt"]!, (string)sent["spec"]!));
        }
        finally { db.User.SignNo = null!; }
    }

    [Fact]
    public async Task Two_batches_reported_at_4301_are_listed_to_withdraw_with_their_event_id_and_withdrawing_one_leaves_one()
    {
        // Both batches belong to one goods item and become B1 and B2 followed by the code.
        var code = Goods("XN02BEB003E002010100483", "B1", "B2");
        try
        {
            var page = Render4301();
            await Click(page, "查询批次");
            page.WaitForState(() => page.FindAll("tbody tr").Count(r => r.TextContent.Contains(code)) == 2);
            // The rows are found again before each click because selecting a row can re-render the
            // table.
            foreach (var i in new[] { 0, 1 })
                await page.FindAll("tbody tr").Where(r => r.TextContent.Contains(code)).ElementAt(i).ClickAsync(new());
            await Click(page, "上报");
            // These are the batch numbers exactly as they went out in the report, compared later
            // with the withdraw list.
            var sentBatches = platform.Received("S3801").Last()["input"]!["data"]!.Select(l => (string)l!["fixmedins_bchno"]!).ToList();

            await Click(page, "已申报撤回");
            List<AngleSharp.Dom.IElement> Rows() => page.FindAll("tbody tr").Where(r => r.TextContent.Contains(code)).ToList();
            page.WaitForState(() => Rows().Count == 2);
            var evtId = Rows()[0].QuerySelector("td:nth-child(2)")!.TextContent.Trim(); // after the selection box
            Assert.NotEmpty(evtId);
            // Both rows share one event id, which shows a single report filed both batches under
            // one event.
            Assert.All(Rows(), r => Assert.Contains(evtId, r.TextContent));
            Assert.Equal(sentBatches.Order(), Rows().Select(r => sentBatches.Single(b => r.TextContent.Contains(b))).Order()); // the batch numbers as filed

            // The first row is selected for withdrawal, and the wait that follows expects only the
            // other row to remain.
            await Rows()[0].ClickAsync(new());
            await Click(page, "撤回申报");
            page.WaitForState(() => Rows().Count == 1);
            // The S3802 message must carry exactly one line, holding the listed event id and the
            // batch that was withdrawn.
            var withdrawn = platform.Received("S3802").Last()["input"]!["data"]!.Single()!;
            Assert.Equal(evtId, (string)withdrawn["trac_appy_evt_id"]!);
            // The row left behind must be the batch that was not withdrawn.
            Assert.DoesNotContain((string)withdrawn["fixmedins_bchno"]!, Rows()[0].TextContent);
        }
        finally { db.User.SignNo = null!; }
    }

    /// <summary>A tab of 其它辅助查询 for a 黑龙江 institution, the desktop shell at the far end of the bridge.</summary>
    private IRenderedComponent<TPage> RenderQueryTab<TPage>() where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        // The settings match Render4301's, with CountryMdtrtareaAdmvs added; no sign number is set
        // for these tabs.
        ProgramSettings.Save(Services, db.TenantId, new() { ["YbAreaName"] = "黑龙江", ["MedicalInstitutionID"] = "H23010000001", ["CountryMdtrtareaAdmvs"] = "230100" });
        Services.GetRequiredService<ISystemContext>().RefreshSettings();
        JSInterop.Setup<bool>("webviewBridge.isAvailable").SetResult(true);
        JSInterop.AddInvocationHandler(new ShellBridge(new ShellStandIn(platform.Url)));
        return Render<TPage>();
    }

    [Fact]
    public async Task The_1201_tab_sends_the_dictionary_type_selected()
    {
        var page = RenderQueryTab<YbPage1201>();
        // The select's value is set through its ValueChanged callback, run on the renderer's
        // dispatcher by InvokeAsync, instead of opening the dropdown.
        await page.InvokeAsync(() => page.FindComponent<AntDesign.Select<string, string>>().Instance.ValueChanged.InvokeAsync("99"));
        // Earlier tests may already have sent 1901 to the shared platform, so the wait below looks
        // for a count above this one.
        var before = platform.Received("1901").Count;
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "查询").ClickAsync(new());

        page.WaitForState(() => platform.Received("1901").Count > before);
        Assert.Equal("99", (string?)platform.Received("1901").Last()["input"]!["data"]!["type"]);
    }

    [Fact]
    public async Task The_1202_tab_sends_the_institution_code_name_and_type_entered()
    {
        var page = RenderQueryTab<YbPage1202>();
        // Both input and change events are fired so that a binding on either event picks up the
        // text.
        void Type(int i, string text) { page.FindAll("input")[i].Input(text); page.FindAll("input")[i].Change(text); }
        Type(0, "H23010000002");
        Type(1, "道里药房");
        await page.InvokeAsync(() => page.FindComponent<AntDesign.Select<string, string>>().Instance.ValueChanged.InvokeAsync("2"));
        var before = platform.Received("1201").Count;
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "查询").ClickAsync(new());

        page.WaitForState(() => platform.Received("1201").Count > before);
        // The fields are read with null-conditional access, so a missing medinsinfo shows up as a
        // failed comparison and not as an exception.
        var sent = platform.Received("1201").Last()["input"]!["medinsinfo"];
        Assert.Equal(("H23010000002", "道里药房", "2"), ((string?)sent?["fixmedins_code"], (string?)sent?["fixmedins_name"], (string?)sent?["fixmedins_type"]));
    }

    /// <summary>The page's bridge calls (webviewBridge.call) answered by the shell stand-in.</summary>
    private sealed class ShellBridge(ShellStandIn shell) : JSRuntimeInvocationHandlerBase<string>(i => i.Identifier == "webviewBridge.call", false)
    {
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            // The call's identifier and arguments go to the shell unchanged, and its string result
            // becomes the page's answer.
            return shell.InvokeAsync<string>(invocation.Identifier, invocation.Arguments.ToArray()).AsTask();
        }
    }

    [Fact]
    public async Task Report_settings_saved_in_the_section_let_YiBaoJob_upload_a_queued_sale()
    {
        var page = Render<MedicalInsuranceSettings>();
        // A render count above one means the page has rendered again after its first pass, once
        // the stored values arrived.
        page.WaitForState(() => page.RenderCount > 1); // the stored values are loaded
        // The field is found by matching the form item's trimmed label text, and that item's first
        // input is returned.
        AngleSharp.Dom.IElement Field(string label) => page.FindAll(".ant-form-item").Single(e => e.QuerySelector(".ant-form-item-label")?.TextContent.Trim() == label).QuerySelector("input")!;
        void Type(string label, string text) { Field(label).Input(text); Field(label).Change(text); }
        AngleSharp.Dom.IElement Box(string text) => page.FindAll(".ant-checkbox-wrapper").Single(e => e.TextContent.Trim() == text);
        // The box is changed only when it is not already checked, so a box that loads checked is
        // never toggled off.
        void Check(string text) { if (Box(text).QuerySelector(".ant-checkbox-checked") == null) Box(text).QuerySelector("input")!.Change(true); }
        Type("医疗机构代码", "H23010000001");
        Type("统筹区编码", "230100");
        Check("上报总开关");
        Check("自动上报");
        Check("启用上报参数");
        Check("销售");
        // Pointing the report address at the platform's Url makes the job's uploads land in its
        // received lists.
        Type("上报接口地址", platform.Url);
        Type("商户秘钥", "0123456789abcdef");
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());

        // A cash sale of insured goods at the till (PosMain → PosCheckout), which queues the bill for reporting.
        using var scope = Services.CreateScope();
        // The audit context stays pushed for the sale and is disposed when the test ends.
        using var audit = AmbientAuditContext.Push(db.User.ToAuditContext());
        var code = "S" + Random.Shared.Next(10000, 99999);
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Unit = "盒",
            GoodType = GoodsType.XiYao, SalePrice = 15m, StockQuantity = 5, MedicalInsuranceCode = "XN02BEB003E002010100483" };
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B" + code, StockQuantity = 5,
            CostPrice = 5m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) };
        // The cash sale on till POS-YB27 returns the bill number that the queue row and the 3505
        // message are matched on.
        var orderNo = await MedicalInsuranceTests.CashSaleAsync(scope.ServiceProvider, "POS-YB27", goods, batch);

        // The job paces itself once a minute in a static field: another test's run of it must not hold this one back, nor this one theirs.
        var pace = typeof(YiBaoJob).GetField("LastRunUtc", BindingFlags.NonPublic | BindingFlags.Static)!;
        pace.SetValue(null, DateTime.MinValue);
        // The job is built from the scope's services and run once with a null job context.
        await ActivatorUtilities.CreateInstance<YiBaoJob>(scope.ServiceProvider).Execute(null!);
        pace.SetValue(null, DateTime.MinValue);

        // The queue row for this bill's Sale report must end with the status "success".
        Assert.Equal("success", OrmDb.Instance.Fsql.Select<YbUploadQueueEntity>().Where(q => q.BillCode == orderNo && q.ReportType == YbReportType.Sale).First().UploadStatus);
        // Exactly one 3505 message may name this bill, which rules out a duplicate upload.
        Assert.Single(platform.Received("3505"), m => (string?)m["input"]!["selinfo"]!["rtal_docno"] == orderNo);
    }
}
