using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Quality;

/// <summary>GSP quality records as the quality pages save, list and delete them (QualityViewDal), and the self-inspection the report is made from.</summary>
[Collection("SalesSideDb")]
public class QualityRecordsTests(SalesSideDb db)
{
    private QualityViewDal Dal => new(db.User);

    /// <summary>Temperature/humidity batch entry: the days already recorded are found again, and the list shows the rows.</summary>
    [Fact]
    public void Batch_entered_temperatures_are_listed_and_their_days_known()
    {
        var area = "阴凉区" + Guid.NewGuid().ToString("N")[..4];
        var days = Enumerable.Range(0, 3).Select(i => DateTime.Today.AddDays(-i)).ToList();
        Assert.Equal(3, Dal.BatchInsertTemperature(days.Select(d => new GspTemperatureEntity
        {
            Id = Guid.NewGuid(), TenantId = db.TenantId, RecordDate = d, StorageArea = area, MorningTemperature = 18, MorningHumidity = 50, AfternoonTemperature = 19, AfternoonHumidity = 55,
        }).ToList()));

        Assert.Equal(days.OrderBy(d => d), Dal.GetTemperatureRecordedDates(area, DateTime.Today.AddDays(-7), DateTime.Today).OrderBy(d => d));
        Assert.Equal(3, Dal.GetTemperatureList(area, null, null, 1, 20).Total);
    }

    /// <summary>Sanitation, after-sales and drug recall records: created, edited and deleted as the edit pages and lists do.</summary>
    [Fact]
    public void Records_are_created_edited_and_soft_deleted()
    {
        var check = new GspCleaningInspectionEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, InspectionDate = DateTime.Today, ProblemsFound = "货架积灰" };
        Dal.SaveEntity(check, false);
        check.ProblemsFound = "货架积灰已清理";
        Dal.SaveEntity(check, true);
        Assert.Equal("货架积灰已清理", Dal.GetCleaningInspectionById(check.Id).ProblemsFound);
        Assert.Single(Dal.GetCleaningInspectionList("已清理", null, null, 1, 20).Items);

        var after = new GspAfterserviceEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, EnterTime = DateTime.Now, ServiceID = "SH001", AfterServiceMessage = "顾客反映药品包装破损",
            GoodCode = "G001", PersonCharge = "李四", Phone = "13800000000", PurchaserName = "王五", SaleNo = "XS001" };
        Dal.SaveEntity(after, false);
        var recall = new GspDrugRecallEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, RecallDate = DateTime.Today };
        Dal.SaveEntity(recall, false);
        var listed = Dal.GetAfterServiceList("", null, null, 1, 20).Total;

        Assert.Equal(1, Dal.SoftDelete("GspAfterservice", after.Id));
        Assert.Equal(1, Dal.SoftDelete("GspDrugRecall", recall.Id));
        Assert.Equal(0, Dal.SoftDelete("NoSuchKind", check.Id));
        Assert.Equal(listed - 1, Dal.GetAfterServiceList("", null, null, 1, 20).Total);
        Assert.DoesNotContain(Dal.GetDrugRecallList("", null, null, 1, 20).Items, r => r.Id == recall.Id);
    }

    /// <summary>The self-inspection the report prints: days of the last 30 without readings raise the temperature item.</summary>
    [Fact]
    public void Self_inspection_reports_missing_temperature_days()
    {
        var result = new MobileSmartDal(db.User, new SalesSideDb.TestSystemContext(db.TenantId)).RunSelfInspection();
        var temperature = Assert.Single(result.Items, i => i.Category == "温湿度" && i.Severity != "Passed");
        Assert.StartsWith("温湿度记录缺失", temperature.Title);
        Assert.Equal(result.Critical + result.Warning + result.Info, result.TotalIssues);
    }
}
