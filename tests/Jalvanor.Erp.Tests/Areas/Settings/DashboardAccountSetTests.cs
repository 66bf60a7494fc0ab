using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Melvonor.Mis.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Settings;

/// <summary>
/// The dashboard's stock figures through the DAL RunNormalMode registers for it, and a training account set made by the
/// provisioner child (--provision-account-set --training) as the account-set register lists it and the service reads it.
/// </summary>
[Collection("SalesSideDb")]
public sealed class DashboardAccountSetTests(SalesSideDb db)
{
    [Fact]
    public void DashboardStockOverview_CountsWhatTheDatabaseHolds()
    {
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        using var root = services.BuildServiceProvider();
        using var scope = root.CreateScope();
        var dal = scope.ServiceProvider.GetRequiredService<MobileDashboardDal>();
        var before = dal.GetInventoryOverview();

        // One enabled good below its minimum stock, never sold, with a batch near expiry and one expired.
        var fsql = OrmDb.Instance.Fsql;
        var code = "GD" + Guid.NewGuid().ToString("N")[..6]; // the goods code column is varchar(8)
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "维生素C片", Unit = "瓶",
            State = EGoodState.Enable, StockQuantity = 6, MinStockQuantity = 10, SalePrice = 2.5m }).ExecuteAffrows();
        foreach (var (days, qty) in new[] { (30, 5), (-1, 1) })
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "D" + days, StockQuantity = qty,
                CostPrice = 1m, Status = true, UsefulDate = DateTime.Today.AddDays(days), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();

        var after = dal.GetInventoryOverview();
        Assert.Equal((1, 6, 15m, 1, 1, 1, 1), (after.TotalSku - before.TotalSku, after.TotalStockQty - before.TotalStockQty,
            after.TotalStockValue - before.TotalStockValue, after.LowStockCount - before.LowStockCount, after.NearExpiryCount - before.NearExpiryCount,
            after.ExpiredCount - before.ExpiredCount, after.SlowMovingCount - before.SlowMovingCount));
    }

    [Fact]
    public void TrainingAccountSet_IsProvisionedAndListedAsTraining()
    {
        var dbName = "ralnelia_t" + Guid.NewGuid().ToString("N")[..10];
        var variables = new Dictionary<string, string>
        {
            ["QWX_DB_HOST"] = "127.0.0.1", ["QWX_DB_PORT"] = "3306", ["QWX_DB_NAME"] = db.DbName,
            ["QWX_DB_USER"] = "root", ["QWX_DB_PASSWORD"] = SalesSideDb.Password,
        };
        AccountSetRegistry.EnsureReady(db.DbName, db.TenantId); // as the service does at start (LoadAccountSet)
        try
        {
            using (var provisioner = new ChildProgram(RunningService.Project, RunningService.Assembly, variables,
                       AccountSetProvisioner.Flag, "--db=" + dbName, "--training", "--name=周末练习"))
                Assert.True(provisioner.WaitForExit(TimeSpan.FromMinutes(3)) == 0, provisioner.Output);

            var list = AccountSetRegistry.ListAll();
            var row = Assert.Single(list, r => r.DbName == dbName);
            Assert.Equal((AccountSetType.Training, AccountSetStatus.Ready, "周末练习"), (row.SetType, row.Status, row.DisplayName));
            // Formal sets first; the service started on this database (LoadAccountSet) reads it as a training set.
            Assert.True(list.FindLastIndex(r => r.SetType == AccountSetType.Formal) < list.FindIndex(r => r.SetType == AccountSetType.Training));
            Assert.Equal(AccountSetType.Training, AccountSetRegistry.TryGet(dbName).SetType);
        }
        finally
        {
            AccountSetRegistry.DeleteRow(db.DbName);
            AccountSetRegistry.DeleteRow(dbName);
            AccountSetRegistry.DropDatabase(dbName);
        }
    }
}
