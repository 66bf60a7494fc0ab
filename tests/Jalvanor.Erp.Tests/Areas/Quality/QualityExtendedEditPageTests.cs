/*
 * Renders the quality pages with bUnit under the normal-mode services and the shared sales-side
 * database, and uses them as a user would. Each test first seeds rows marked with a random tag,
 * directly or through the DALs. It then clicks, types or navigates, and checks the markup, the JS
 * calls to the desktop shell bridge, or the rows read back from the database. AntDesign's layout
 * measurements and the text area are stubbed wherever a page's components call into JS after
 * rendering. Because the database is shared, every lookup filters on the tag or the test tenant
 * rather than on counts of all rows.
 */
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Quality;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Quality;

/// <summary>QualityExtendedEdit and the quality lists' 打印 rendered in the services RunNormalMode registers, used as a user does.</summary>
[Collection("SalesSideDb")]
public sealed class QualityExtendedEditPageTests : NormalModePageContext
{
    /// <summary>
    /// The database fixture goes to the base context, which exposes it as db and supplies Services,
    /// JSInterop and Render.
    /// </summary>
    public QualityExtendedEditPageTests(SalesSideDb db) : base(db) { }

    /// <summary>清洁卫生检查 and 仪器设备登记: 打印 hands the selected record to the desktop shell as PrintReport under the module's name.</summary>
    [Fact]
    public void Printing_a_sanitation_check_or_a_device_sends_the_selected_record_to_the_shell()
    {
        // The bridge reports itself available and every call returns an empty string, so 打印
        // reaches webviewBridge.call and bUnit records the call in Invocations.
        JSInterop.Setup<bool>("webviewBridge.isAvailable").SetResult(true);
        JSInterop.Setup<string>("webviewBridge.call", _ => true).SetResult("");
        var tag = Guid.NewGuid().ToString("N")[..8];
        var check = new GspCleaningInspectionEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, InspectionDate = DateTime.Today, ProcessingMeasures = "货架除尘" + tag };
        var device = new GspDeviceEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, RegistrationDate = DateTime.Today, DeviceName = "冷藏柜" + tag };
        Services.GetRequiredService<QualityViewDal>().SaveEntity(check, false);
        Services.GetRequiredService<QualityViewDal>().SaveEntity(device, false);

        // This renders the list, waits until the tagged record is shown, selects it and clicks 打印.
        // It then waits for a bridge call whose first argument is the PrintReport action and whose
        // second, deserialized from JSON, names the module and lists exactly this one id.
        void Print<TPage>(Guid id, string module) where TPage : IComponent
        {
            var page = Render<TPage>();
            page.WaitForAssertion(() => Assert.Contains(tag, page.Markup));
            // Single requires exactly one row or card with the tag; the selector covers both
            // layouts.
            page.FindAll("tbody tr, .table-row").Single(r => r.TextContent.Contains(tag)).Click(); // a row, or a card where the table lays out as cards
            page.FindAll("button").Single(b => b.TextContent.Trim() == "打印").Click();
            page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["webviewBridge.call"], i => (string?)i.Arguments[0] == BridgeActions.PrintReport
                && JsonConvert.DeserializeObject<PrintReportInput>((string)i.Arguments[1]!) is { } sent && sent.ModuleName == module && sent.DataIds.SequenceEqual(new[] { id.ToString() })));
        }
        Print<QualitySanitationList>(check.Id, ConstDefinition.PrintTemplateModuleCleaningInspection);
        Print<QualityDeviceList>(device.Id, ConstDefinition.PrintTemplateModuleDeviceRegister);
    }

    /// <summary>A staff medical check (员工体检记录's 新增, then 编辑): saved under the user's tenant, so the list shows it, and loaded back into the form.</summary>
    [Fact]
    public async Task A_medical_check_entered_on_the_page_is_listed_and_opens_again_for_edit()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        // This finds the single edit field whose label text equals the label exactly and returns
        // the element of the given tag inside it; Single throws while the field is absent.
        AngleSharp.Dom.IElement Field(IRenderedComponent<QualityExtendedEdit> page, string label, string tag = "input") =>
            page.FindAll(".edit-field").Single(f => f.QuerySelector("label")?.TextContent == label).QuerySelector(tag)!;
        // Both Input and Change are fired, so the value reaches the model whichever event the
        // field binds to.
        void Type(IRenderedComponent<QualityExtendedEdit> page, string label, string text) { Field(page, label).Input(text); Field(page, label).Change(text); }
        var hospital = "市人民医院" + Guid.NewGuid().ToString("N")[..6];

        // The page reads its kind from the current URI, so navigation happens before Render.
        nav.NavigateTo("/management/quality/staff-medical/edit");
        var page = Render<QualityExtendedEdit>();
        // WaitForAssertion retries until Field stops throwing, that is, until the form has
        // rendered.
        page.WaitForAssertion(() => Field(page, "医院"));
        Type(page, "医院", hospital);
        // The 乙型肝炎 field only appears after switching to the 化验及辅助检查 tab.
        page.FindAll("button").Single(b => b.TextContent == "化验及辅助检查").Click();
        page.WaitForAssertion(() => Field(page, "乙型肝炎"));
        Type(page, "乙型肝炎", "阴性");
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());
        // A successful save navigates back to the list route.
        Assert.EndsWith("/management/quality/staff-medical", nav.Uri);

        // This reads back through the DAL for the test tenant; Single with the unique hospital
        // name shows exactly one record was saved there.
        var saved = Assert.Single(Services.GetRequiredService<GspBodycheckDal>().GetGspBodycheckList(new BaseGetParam { TenantId = db.TenantId }).Values, c => c.Hospital == hospital);
        // The 乙型肝炎 entry is stored in HBsAg.
        Assert.Equal("阴性", saved.HBsAg);

        nav.NavigateTo($"/management/quality/staff-medical/edit/{saved.Id}");
        // For editing, the id is both in the route and passed as the Id parameter.
        var edit = Render<QualityExtendedEdit>(p => p.Add(e => e.Id, saved.Id.ToString()));
        edit.WaitForAssertion(() => Assert.Equal(hospital, Field(edit, "医院").GetAttribute("value")));
        Assert.Contains("编辑员工体检记录", edit.Markup);
    }

    /// <summary>员工体检记录's 查询 with a keyword lists only the checks of that staff member.</summary>
    [Fact]
    public void The_medical_check_list_is_filtered_by_the_keyword()
    {
        var tag = Guid.NewGuid().ToString("N")[..4];
        foreach (var name in new[] { "张" + tag, "李" + tag })
            Services.GetRequiredService<QualityViewDal>().SaveEntity(new GspBodycheckEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, CheckDate = DateTime.Today, UserName = name }, false);

        var page = Render<QualityStaffMedicalList>();
        // Waiting for the second name makes sure the list has loaded both records before the
        // filter is applied.
        page.WaitForAssertion(() => Assert.Contains("李" + tag, page.Markup));
        var keyword = page.Find("input[placeholder='请输入查询条件']");
        keyword.Input("张" + tag);
        keyword.Change("张" + tag);
        page.FindAll("button").Single(b => b.TextContent.Trim() == "查询").Click();
        // The 李 row disappearing shows the query ran; the 张 row must still be listed.
        page.WaitForAssertion(() => Assert.DoesNotContain("李" + tag, page.Markup));
        Assert.Contains("张" + tag, page.Markup);
    }

    /// <summary>收货及验收记录 and 批次启禁售's list: 查询 with a supplier chosen lists only that supplier's approved lines, or batches.</summary>
    [Fact]
    public void The_receiving_and_batch_status_lists_are_filtered_by_the_chosen_supplier()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        var fsql = OrmDb.Instance.Fsql;
        foreach (var name in new[] { "甲", "乙" })
        {
            // Two suppliers, 甲 and 乙, each with one approved buy-in, a line and a batch carrying
            // that supplier's id, so both lists show both batches before filtering.
            var supplier = Services.GetRequiredService<SupplierDal>().SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId,
                Supplier = new SupplierDto { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = name + tag, SupplierName = name + tag } });
            var orderNo = "RK" + name + tag;
            // The number starts with RK, as buy-in numbers do, and the main row is already
            // approved, which the receiving list requires.
            fsql.Insert(new TradeBuyinMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, SupplierId = supplier.Id.ToString(), AuditStatus = AuditStatus.Approved, OrderTime = DateTime.Now }).ExecuteAffrows();
            fsql.Insert(new TradeBuyinListEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, GoodCode = "G" + tag, BatchNo = "批" + name + tag, Quantity = 1 }).ExecuteAffrows();
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "G" + tag, BatchNo = "批" + name + tag, SupplierId = supplier.Id.ToString(), StockQuantity = 1 }).ExecuteAffrows();
        }

        // The supplier select measures itself after rendering and places its dropdown when opened.
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.Core.JsInterop.Modules.Components.OverlayPosition>(_ => true).SetResult(new());
        void ChooseSupplierAndSearch<TPage>() where TPage : IComponent
        {
            var page = Render<TPage>();
            // The 乙 batch being shown confirms the unfiltered list loaded first.
            page.WaitForAssertion(() => Assert.Contains("批乙" + tag, page.Markup));
            // Clicking the arrow opens the dropdown, whose options are then awaited before one is
            // picked.
            page.Find(".ant-select-arrow").Click();
            page.WaitForAssertion(() => Assert.Contains(page.FindAll(".ant-select-item-option"), o => o.TextContent.Trim() == "甲" + tag));
            page.FindAll(".ant-select-item-option").Single(o => o.TextContent.Trim() == "甲" + tag).Click();
            // This page's button reads 查 询 with a space, unlike the 查询 of the medical-check list.
            page.FindAll("button").Single(b => b.TextContent.Trim() == "查 询").Click();
            page.WaitForAssertion(() => Assert.DoesNotContain("批乙" + tag, page.Markup));
            Assert.Contains("批甲" + tag, page.Markup);
        }
        ChooseSupplierAndSearch<QualityReceivingList>();
        ChooseSupplierAndSearch<QualityBatchStatusList>();
    }

    /// <summary>售后服务记录's 质量负责人: the picked user is saved as the record's PersonCharge and shows again when it is opened.</summary>
    [Fact]
    public async Task The_after_service_quality_person_picked_is_saved_and_shown_again()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        // An active user under the test tenant, so the selector can offer it.
        var user = new UserAccountEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, UserCode = "Q" + tag, UserName = "质管员" + tag, LoginName = "q" + tag, State = true };
        OrmDb.Instance.Fsql.Insert(user).ExecuteAffrows();
        var record = new GspAfterserviceEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, ServiceID = tag, GoodCode = "G" + tag, PurchaserName = "张" + tag };
        Services.GetRequiredService<QualityViewDal>().SaveEntity(record, false);
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/management/quality/after-service/edit/{record.Id}");
        // The form's AntDesign parts measure themselves after rendering; the text area's JS answer is a type of its own: stubbed.
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        ComponentFactories.AddStub<AntDesign.TextArea>();

        var page = Render<QualityAfterServiceEdit>(p => p.Add(e => e.Id, record.Id.ToString()));
        page.WaitForAssertion(() => Assert.Contains("张" + tag, page.Markup));
        // The selector's EditValueChanged is invoked inside the renderer's dispatcher with the
        // user's id, as if the user had been picked from the list.
        await page.InvokeAsync(() => page.FindComponent<UserDropListSelector>().Instance.EditValueChanged.InvokeAsync(user.Id.ToString()));
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());
        // PersonCharge stores the user's name, not the id passed to the selector.
        Assert.Equal(user.UserName, OrmDb.Instance.Fsql.Select<GspAfterserviceEntity>().Where(x => x.Id == record.Id).First().PersonCharge);

        var again = Render<QualityAfterServiceEdit>(p => p.Add(e => e.Id, record.Id.ToString()));
        // On reopening, the selector's value is the user's id again, so the stored name is mapped
        // back to that user.
        again.WaitForAssertion(() => Assert.Equal(user.Id.ToString(), again.FindComponent<UserDropListSelector>().Instance.EditValue));
    }

    /// <summary>批次启禁售 loads and saves nothing, so its page offers no 保存.</summary>
    [Fact]
    public void Batch_prohibition_offers_no_save()
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("/management/quality/edit/batch-prohibition");
        var page = Render<QualityExtendedEdit>();
        // The title shows the page rendered for this kind before the absence of 保存 is checked.
        page.WaitForAssertion(() => Assert.Contains("新增批次启禁售", page.Markup));
        Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "保存");
    }

    /// <summary>The save checks no field, so the forms that had "*" marks (仪器设备; 药品, 批号) mark none.</summary>
    [Fact]
    public void No_field_is_marked_required()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        // The forms' selects and text areas measure themselves after rendering; the text areas' JS answer is a type of their own: stubbed.
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        ComponentFactories.AddStub<AntDesign.TextArea>();
        foreach (var (kind, label) in new[] { ("device-maintenance", "仪器设备"), ("defective-drug", "批号") })
        {
            nav.NavigateTo($"/management/quality/edit/{kind}");
            var page = Render<QualityExtendedEdit>();
            // Waiting for the exact label text confirms the form rendered with that label carrying
            // no mark; the next line checks that no label has one.
            page.WaitForAssertion(() => Assert.Contains(page.FindAll(".edit-field label"), l => l.TextContent == label));
            Assert.DoesNotContain(page.FindAll(".edit-field label"), l => l.TextContent.Contains('*'));
        }
    }
}
