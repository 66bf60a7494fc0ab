using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.DataPort;

/// <summary>The backup page's scan of the backup folder (扫盘补回) adopts this database's backups only.</summary>
[Collection("SalesSideDb")]
public class BackupScanTests(SalesSideDb db)
{
    [Fact]
    public void The_scan_adopts_a_backup_of_this_database_and_leaves_another_databases_file()
    {
        var service = new DbBackupService(new DbBackupDal());
        Directory.CreateDirectory(service.BackupDirectory);
        // Backups are named <database>_<yyyyMMddHHmmss>.zip; the other database's name begins with this one's.
        var own = Path.Combine(service.BackupDirectory, db.DbName + "_20260105103000.zip");
        var other = Path.Combine(service.BackupDirectory, db.DbName + "_h5_20260105103000.zip");
        File.WriteAllText(own, "");
        File.WriteAllText(other, "");
        try
        {
            service.ReconcileMissingRecords(db.TenantId);

            var paths = new DbBackupDal().GetAllFilePaths();
            Assert.Contains(own, paths);
            Assert.DoesNotContain(other, paths);
        }
        finally
        {
            File.Delete(own);
            File.Delete(other);
        }
    }
}
