/*
 * Exercises the quality-record DAL as the GSP pages use it, along with the mobile controller, the
 * 90-day compliance statistics, batch prohibition and the self-inspection report. Records are
 * saved through one generic SaveEntity, first with false and, after an edit, again with true on
 * the same Id. They are listed by keyword, two optional dates, page index and page size, and
 * removed by SoftDelete with a kind name. Tests keep their rows apart in the shared SalesSideDb by
 * putting GUID fragments in names, codes and areas, or they compare counts before and after. Many
 * entities are saved without a TenantId and rely on the audit context each instance pushes.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Mapster;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Quality;

/// <summary>GSP quality records as the quality pages save, list and delete them (QualityViewDal), and the self-inspection the report is made from.</summary>
/// <remarks>The pages set no tenant on what they save: the ORM fills it from the signed-in user's audit context, pushed here.</remarks>
[Collection("SalesSideDb")]
public sealed class QualityRecordsTests(SalesSideDb db) : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test runs inside its own pushed
    /// audit context. That context lets entities without a TenantId still be saved under the test
    /// user's tenant.
    /// </summary>
    private readonly IDisposable audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    /// <summary>
    /// A new DAL is created on each access, so nothing is carried between calls except what the
    /// database holds.
    /// </summary>
    private QualityViewDal Dal => new(db.User);
    /// <summary>
    /// Appends six hex characters of a new GUID, for example "冷藏柜" becomes "冷藏柜" plus something
    /// like "3fa2c1", so a keyword search matches only this test's record.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// Pops the audit context pushed at construction, once each test has finished.
    /// </summary>
    public void Dispose() => audit.Dispose();

    /// <summary>Temperature/humidity batch entry: the days already recorded are found again, and the list shows the rows.</summary>
    [Fact]
    public void Batch_entered_temperatures_are_listed_and_their_days_known()
    {
        // A random area suffix keeps the recorded dates and the list total to this test's three
        // rows.
        var area = "阴凉区" + Guid.NewGuid().ToString("N")[..4];
        // Builds today, yesterday and the day before, all inside the 7-day window queried below.
        var days = Enumerable.Range(0, 3).Select(i => DateTime.Today.AddDays(-i)).ToList();
        // The return value is the number of rows inserted, so 3 means all three days were stored.
        Assert.Equal(3, Dal.BatchInsertTemperature(days.Select(d => new GspTemperatureEntity
        {
            Id = Guid.NewGuid(), TenantId = db.TenantId, RecordDate = d, StorageArea = area, MorningTemperature = 18, MorningHumidity = 50, AfternoonTemperature = 19, AfternoonHumidity = 55,
        }).ToList()));

        // Both sides are sorted because the test does not rely on the order in which the dates are
        // returned.
        Assert.Equal(days.OrderBy(d => d), Dal.GetTemperatureRecordedDates(area, DateTime.Today.AddDays(-7), DateTime.Today).OrderBy(d => d));
        // With no date bounds, page 1 of size 20 reports a Total of 3, one for each day entered.
        Assert.Equal(3, Dal.GetTemperatureList(area, null, null, 1, 20).Total);
    }

    /// <summary>Sanitation, after-sales and drug recall records: created, edited and deleted as the edit pages and lists do.</summary>
    [Fact]
    public void Records_are_created_edited_and_soft_deleted()
    {
        var check = new GspCleaningInspectionEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, InspectionDate = DateTime.Today, ProblemsFound = "货架积灰" };
        // The record is first saved with false, then saved again with true after its text changes,
        // and the read-back shows the edited text on the same Id.
        Dal.SaveEntity(check, false);
        check.ProblemsFound = "货架积灰已清理";
        Dal.SaveEntity(check, true);
        Assert.Equal("货架积灰已清理", Dal.GetCleaningInspectionById(check.Id).ProblemsFound);
        // The keyword matches a substring of the edited text; Single expects no other cleaning
        // record in the database to contain it.
        Assert.Single(Dal.GetCleaningInspectionList("已清理", null, null, 1, 20).Items);

        var after = new GspAfterserviceEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, EnterTime = DateTime.Now, ServiceID = "SH001", AfterServiceMessage = "顾客反映药品包装破损",
            GoodCode = "G001", PersonCharge = "李四", Phone = "13800000000", PurchaserName = "王五", SaleNo = "XS001" };
        Dal.SaveEntity(after, false);
        var recall = new GspDrugRecallEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, RecallDate = DateTime.Today };
        Dal.SaveEntity(recall, false);
        // The count is taken after the inserts, with an empty keyword, so the check after deletion
        // holds whatever other rows exist.
        var listed = Dal.GetAfterServiceList("", null, null, 1, 20).Total;

        // SoftDelete takes a kind name and an id, and returns 1 when one row of that kind is
        // marked deleted.
        Assert.Equal(1, Dal.SoftDelete("GspAfterservice", after.Id));
        Assert.Equal(1, Dal.SoftDelete("GspDrugRecall", recall.Id));
        // An unknown kind name returns 0 even for an id that exists.
        Assert.Equal(0, Dal.SoftDelete("NoSuchKind", check.Id));
        // The soft-deleted record drops out of the list total, so the count is exactly one less
        // than before.
        Assert.Equal(listed - 1, Dal.GetAfterServiceList("", null, null, 1, 20).Total);
        Assert.DoesNotContain(Dal.GetDrugRecallList("", null, null, 1, 20).Items, r => r.Id == recall.Id);
    }

    /// <summary>The self-inspection the report prints: days of the last 30 without readings raise the temperature item.</summary>
    [Fact]
    public void Self_inspection_reports_missing_temperature_days()
    {
        // The self-inspection runs under a test system context for this test's tenant.
        var result = new MobileSmartDal(db.User, new SalesSideDb.TestSystemContext(db.TenantId)).RunSelfInspection();
        // Exactly one non-passed item is expected in the "温湿度" category.
        var temperature = Assert.Single(result.Items, i => i.Category == "温湿度" && i.Severity != "Passed");
        Assert.StartsWith("温湿度记录缺失", temperature.Title);
        // The total issue count must equal the sum of the critical, warning and info counts.
        Assert.Equal(result.Critical + result.Warning + result.Info, result.TotalIssues);
    }

    /// <summary>Devices (QualityEdit "device", the device-register list) and their maintenance (the extended edit's "device-maintenance").</summary>
    [Fact]
    public void Devices_and_their_maintenance_are_registered_and_listed()
    {
        var name = Unique("冷藏柜");
        // The device has no TenantId set, so the pushed audit context supplies it.
        var device = new GspDeviceEntity { Id = Guid.NewGuid(), RegistrationDate = DateTime.Today, DeviceName = name, DeviceModel = "BC-100", ResponsiblePersonId = db.User.Id.ToString() };
        Dal.SaveEntity(device, false);
        device.DeviceStatus = "停用";
        Dal.SaveEntity(device, true);
        // The register list comes from a separate DAL that filters by tenant and the unique device
        // name, and it must show the status saved by the edit.
        var listed = Assert.Single(new GspDeviceDal().GetGspDeviceList(new BaseGetParam { TenantId = db.TenantId, Keyword = name }).Values);
        Assert.Equal("停用", listed.DeviceStatus);

        var maint = new GspDeviceMaintenanceDto { Id = Guid.NewGuid(), DeviceId = device.Id.ToString(), DeviceNameSnapshot = name, MaintenanceDate = DateTime.Today, MaintenanceContent = "除霜" };
        // The DTO is mapped to the entity with Mapster, which copies properties by name, so Id and
        // DeviceId carry over.
        Dal.SaveEntity(maint.Adapt<GspDeviceMaintenanceEntity>(), false);
        Assert.Equal(device.Id.ToString(), Dal.GetDeviceMaintenanceById(maint.Id).DeviceId);
        Assert.Equal(1, Dal.GetDeviceMaintenanceList(name, null, null, 1, 20).Total);
        Assert.Equal(1, Dal.SoftDelete("GspDeviceMaintenance", maint.Id));
        // After the soft delete, the same keyword search finds no maintenance rows.
        Assert.Equal(0, Dal.GetDeviceMaintenanceList(name, null, null, 1, 20).Total);
    }

    /// <summary>Display/maintenance plans (QualityMaintplanEdit, the display-plan list): created, read back for edit, saved again, deleted.</summary>
    [Fact]
    public void Maintenance_plans_are_created_edited_and_deleted()
    {
        var plans = new GspMaintplanDal();
        // Create returns the stored plan, and its Id is used to read the plan back for editing.
        var plan = plans.Create(new CreateGspMaintplanParam { TenantId = db.TenantId, Model = new GspMaintplanDto { Id = Guid.NewGuid(), PlanCycle = 731, IsHumiture = true, CreateTime = DateTime.Today } });
        var loaded = plans.GetModelById(new BaseGetParam { TenantId = db.TenantId, Keyword = plan.Id.ToString() });
        loaded.IsAllPass = true;
        // Create is called again with the loaded model and its existing Id; the single list row
        // with IsAllPass set shows that the plan was saved over, not duplicated.
        plans.Create(new CreateGspMaintplanParam { TenantId = db.TenantId, Model = loaded });
        Assert.True(Assert.Single(plans.GetGspMaintplanList(new BaseGetParam { TenantId = db.TenantId, Keyword = "731" }).Values).IsAllPass);
        // Delete returns true when the plan is removed.
        Assert.True(plans.Delete(new BaseDeleteParam { TenantId = db.TenantId, Id = plan.Id }));
    }

    /// <summary>Staff: training plans (QualityEdit "training"), training records and medical checks (the extended edit's "staff-training"/"staff-exam");
    /// the 90-day compliance statistics count the trainee and the readings.</summary>
    [Fact]
    public void Training_and_medical_checks_are_kept_and_counted_in_the_90_day_statistics()
    {
        var home = new TradeHomeDal(db.User, new TraceUploadQueueDal(), new SalesSideDb.TestSystemContext(db.TenantId));
        // A snapshot of the statistics before inserting, so the assertions compare differences
        // rather than absolute counts.
        var before = home.GetGspComplianceStats90Days();
        var plan = new GspTrainingPlanEntity { Id = Guid.NewGuid(), PlanTime = DateTime.Today, PlanName = Unique("GSP法规培训") };
        Dal.SaveEntity(plan, false);
        Assert.Equal(plan.PlanName, Dal.GetTrainingPlanById(plan.Id).PlanName);
        Assert.Single(Dal.GetTrainingPlanList(plan.PlanName, null, null, 1, 20).Items);

        // A fresh trainee id ensures the record adds one newly trained person to the statistics.
        var record = new GspTrainingRecordDto { Id = Guid.NewGuid(), TrainingDate = DateTime.Today, PlanId = plan.Id.ToString(), PlanName = plan.PlanName, TrainingTraineesId = Guid.NewGuid().ToString(), TrainingTraineesName = Unique("张三") };
        Dal.SaveEntity(record.Adapt<GspTrainingRecordEntity>(), false);
        Assert.Contains(Dal.GetTrainingRecordList(record.TrainingTraineesName, null, null, 1, 20).Items, r => r.Id == record.Id);
        // A temperature reading for today adds one to the actual count of temperature records.
        Dal.SaveEntity(new GspTemperatureEntity { Id = Guid.NewGuid(), RecordDate = DateTime.Today, StorageArea = Unique("常温区"), MorningTemperature = 20 }, false);

        var after = home.GetGspComplianceStats90Days();
        Assert.Equal(before.StaffTrainedCount + 1, after.StaffTrainedCount);
        Assert.Equal(before.TempRecordActual + 1, after.TempRecordActual);
        // The expected number of temperature records is 180, whatever rows were added.
        Assert.Equal(180, after.TempRecordExpected);

        var checks = new GspBodycheckDal();
        // A medical check dated 400 days ago is created, found in the list by its unique user
        // name, and then deleted.
        var check = new GspBodycheckDto { Id = Guid.NewGuid(), UserName = Unique("员工"), CheckDate = DateTime.Today.AddDays(-400), Result = "合格" };
        checks.Create(new BaseParam<GspBodycheckDto> { TenantId = db.TenantId, Model = check });
        Assert.Contains(checks.GetGspBodycheckList(new BaseGetParam { TenantId = db.TenantId }).Values, c => c.UserName == check.UserName);
        Assert.True(checks.Delete(new BaseDeleteParam { TenantId = db.TenantId, Id = check.Id }));
    }

    /// <summary>Receiving records and defective drugs (one table, the defective list shows only 不合格), quality files with their goods name,
    /// bucket clearing/loading reviews and the 清斗/装斗 records: saved and listed as their pages do.</summary>
    [Fact]
    public void Receiving_defective_quality_file_and_bucket_records_are_listed()
    {
        var goods = Unique("G");
        // The goods row supplies the name that the quality-file list shows for a file saved with
        // only a goods code.
        OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), GoodCode = goods, GoodName = "当归饮片", Unit = "克" }).ExecuteAffrows();
        var batch = Unique("B");
        var received = new GspReceivingInspectionDto { Id = Guid.NewGuid(), InspectionDate = DateTime.Today, GoodCode = goods, GoodName = "当归饮片", BatchNo = batch, InspectionResult = "合格" };
        var defective = new GspReceivingInspectionDto { Id = Guid.NewGuid(), InspectionDate = DateTime.Today, GoodCode = goods, GoodName = "当归饮片", BatchNo = batch, InspectionResult = "不合格" };
        Dal.SaveEntity(received.Adapt<GspReceivingInspectionEntity>(), false);
        Dal.SaveEntity(defective.Adapt<GspReceivingInspectionEntity>(), false);
        // Both inspections share one batch number, so the receiving list counts 2 for that batch.
        Assert.Equal(2, Dal.GetReceivingInspectionList(batch, null, null, 1, 20).Total);
        // The defective list shows only the 不合格 inspection from the same table.
        Assert.Equal(defective.Id, Assert.Single(Dal.GetDefectiveDrugList(batch, null, null, 1, 20).Items).Id);

        var file = new GspQualityfilesDto { Id = Guid.NewGuid(), GoodCode = goods, Characters = "片状", RegisterDate = DateTime.Today };
        Dal.SaveEntity(file.Adapt<GspQualityfilesEntity>(), false);
        // The file sets no GoodName, yet the list row shows "当归饮片", taken from the goods row with
        // the same code.
        Assert.Equal("当归饮片", Assert.Single(Dal.GetQualityFilesList(goods, null, null, 1, 20).Items).GoodName);

        var clearing = new GspClearingReviewDto { Id = Guid.NewGuid(), ReviewDate = DateTime.Today, DrugName = "当归饮片", BatchNo = batch, ClearingResult = "合格" };
        Dal.SaveEntity(clearing.Adapt<GspClearingReviewEntity>(), false);
        var loading = new GspLoadingReviewDto { Id = Guid.NewGuid(), ReviewDate = DateTime.Today, DrugName = "当归饮片", BatchNo = batch, LoadingResult = "合格" };
        Dal.SaveEntity(loading.Adapt<GspLoadingReviewEntity>(), false);
        Assert.Equal(batch, Dal.GetClearingReviewById(clearing.Id).BatchNo);
        Assert.Equal(batch, Dal.GetLoadingReviewById(loading.Id).BatchNo);

        var clearup = new GspClearupbucketEntity { Id = Guid.NewGuid(), GoodCode = goods, BatchNo = batch, OrderTime = DateTime.Now, Quantity = 1, QualityStatus = "合格" };
        var dressup = new GspDressupbucketEntity { Id = Guid.NewGuid(), GoodCode = goods, GoodName = "当归饮片", BatchNo = batch, OrderTime = DateTime.Now, Quantity = 500, QualityStatus = "合格" };
        Dal.SaveEntity(clearup, false);
        Dal.SaveEntity(dressup, false);
        // Both bucket lists are searched by the unique batch number, and the loading list must
        // keep the quantity of 500.
        Assert.Equal(1, Dal.GetClearupbucketList(batch, null, null, 1, 20).Total);
        Assert.Equal(500, Assert.Single(Dal.GetDressupbucketList(batch, null, null, 1, 20).Items).Quantity);
    }

    /// <summary>Batch prohibition (QualityBatchProhibitionList): a batch stopped for sale shows so in the list, under its goods name, with the reason logged.</summary>
    [Fact]
    public void A_batch_is_prohibited_and_enabled_again()
    {
        var goods = Unique("G");
        var fsql = OrmDb.Instance.Fsql;
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), GoodCode = goods, GoodName = "板蓝根颗粒", Unit = "袋" }).ExecuteAffrows();
        // An enabled batch with a year of shelf life is stopped for sale below.
        var batch = new GoodsBatchEntity { Id = Guid.NewGuid(), GoodCode = goods, BatchNo = "P01", StockQuantity = 3, Status = true, UsefulDate = DateTime.Today.AddYears(1) };
        fsql.Insert(batch).ExecuteAffrows();
        var batches = new GoodsBatchDal(db.User);

        // Setting Status to false with a reason returns true.
        Assert.True(batches.UpdateGoodBatchStatus(new UpdateBatchStatusParam { TenantId = db.TenantId, Id = batch.Id, Status = false, Reason = "抽检不合格" }));
        // The batch list, searched by the unique goods code, shows the batch as disabled and joins
        // in the goods name.
        var row = Assert.Single(batches.GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = goods }).Values);
        Assert.False(row.Status);
        Assert.Equal("板蓝根颗粒", row.GoodName);
        // The status change writes a log row that refers to the batch by its id as a string, with
        // OperType "禁售".
        Assert.Equal("禁售", fsql.Select<GoodsBatchStatusLogEntity>().Where(l => l.BatchId == batch.Id.ToString()).ToOne().OperType);
        // Setting Status back to true enables the batch again in the list.
        batches.UpdateGoodBatchStatus(new UpdateBatchStatusParam { TenantId = db.TenantId, Id = batch.Id, Status = true, Reason = "复检合格" });
        Assert.True(Assert.Single(batches.GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = goods }).Values).Status);
    }

    /// <summary>MobileQualityController: a temperature reading posted, edited, listed and deleted; an abnormal one without measures refused.</summary>
    [Fact]
    public void Mobile_temperature_readings_are_recorded_through_the_controller()
    {
        // The controller is built directly from the test user and a mobile quality DAL, without a
        // web host.
        var api = new MobileQualityController(db.User, new MobileQualityDal(db.User));
        // This helper unwraps an OkObjectResult to MobileApiResult<T> and returns its Data; the
        // test fails if either type differs.
        static T Data<T>(IActionResult r) => Assert.IsType<MobileApiResult<T>>(Assert.IsType<OkObjectResult>(r).Value).Data;
        var area = Unique("冷库");

        // A refused reading still comes back as OkObjectResult; the refusal is the 400 Code inside
        // the result body.
        Assert.Equal(400, Assert.IsAssignableFrom<MobileApiResult>(((OkObjectResult)api.CreateTempHumidityV2(new MobileTempHumiditySaveParam { StorageArea = area, Temperature = 30, IsAbnormal = true })).Value).Code);
        // A successful create returns the new record's id as a string, which the edit, detail,
        // list and delete calls reuse.
        var id = Data<string>(api.CreateTempHumidityV2(new MobileTempHumiditySaveParam { StorageArea = area, TimeSlot = "Morning", Temperature = 5, Humidity = 50 }));
        api.UpdateTempHumidity(id, new MobileTempHumiditySaveParam { StorageArea = area, TimeSlot = "Morning", Temperature = 6, Humidity = 52 });
        // The detail shows the temperature after the edit, 6 rather than 5.
        Assert.Equal(6, Data<MobileTempHumidityDetailDto>(api.GetTempHumidityDetail(id)).Temperature);
        Assert.Contains(Data<List<MobileTempHumidityListItemDto>>(api.GetTempHumidityListV2(DateTime.Today)), t => t.Id == id);
        Assert.True(Data<bool>(api.DeleteTempHumidity(id)));
    }

    /// <summary>A reading saved from the phone is listed on the web's 温湿度记录 with the saving user as 记录人.</summary>
    [Fact]
    public void Phone_temperature_reading_is_listed_on_the_web_with_its_recorder()
    {
        var area = Unique("冷库");
        // The reading is saved straight through the mobile DAL, as the phone does.
        new MobileQualityDal(db.User).SaveTempHumidity(new MobileTempHumiditySaveParam { StorageArea = area, TimeSlot = "Morning", Temperature = 5, Humidity = 50 });
        // The web list, searched by the unique area, shows the saving user's name as the recorder.
        Assert.Equal(db.User.UserName, Assert.Single(Dal.GetTemperatureList(area, null, null, 1, 20).Items).RecorderName);
    }

    /// <summary>The GSP self-inspection PDF (MobileSmartController, as RunNormalMode builds it): made from a medical check entered, in Chinese, read back.</summary>
    [Fact]
    public void Self_inspection_report_is_a_pdf_with_the_findings_in_chinese()
    {
        // A medical check dated two years ago is entered before the report is made.
        new GspBodycheckDal().Create(new BaseParam<GspBodycheckDto> { TenantId = db.TenantId, Model = new GspBodycheckDto { Id = Guid.NewGuid(), UserName = Unique("店员"), CheckDate = DateTime.Today.AddYears(-2) } });
        var services = new ServiceCollection().AddLogging();
        // The container gets the normal-mode registrations, plus a system context for this tenant
        // and the test user as singletons.
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        using var root = services.BuildServiceProvider();
        using var scope = root.CreateScope();

        // ActivatorUtilities resolves the controller's constructor arguments from the scope, so
        // the controller is built from the registered services.
        var file = Assert.IsType<FileContentResult>(ActivatorUtilities.CreateInstance<MobileSmartController>(scope.ServiceProvider).DownloadReport());
        Assert.Equal("application/pdf", file.ContentType);
        // PdfPig opens the returned bytes, and the text of all pages is joined, so the Contains
        // checks pass only if the Chinese findings can be read back from the PDF.
        using var pdf = PdfDocument.Open(file.FileContents);
        var text = string.Concat(pdf.GetPages().Select(p => p.Text));
        Assert.Contains("员工体检已过期", text);
        Assert.Contains("温湿度", text);
    }
}
