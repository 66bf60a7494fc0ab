/*
 * Runs the data import, backup, cloud upload, printing and attachment features against the shared
 * test database by building their service objects by hand. A DI container is used only where the
 * code under test resolves its own dependencies: the cloud sync job, the print data service and
 * the HTTP client factory. Test rows carry the fixture's tenant id, so tenant-scoped queries in
 * the services see them. Random codes and GUID-based order numbers keep one run's rows apart from
 * another's. Two tests start local HTTP child programs and point the code at them through
 * environment variables, which are process-wide state shared with other tests.
 */
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.DataPort;
using Jalvanor.Erp.Dals.DataPort.Providers;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.AdminService;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Services.FileStorage;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.ShellApi;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using System.Net.Http.Json;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.DataPort;

/// <summary>
/// Data import, backup and printing as their pages call them: a goods Excel file imported through
/// DataImportService and the goods provider, listed in the history and reverted; a backup made with
/// mysqldump and restored over a change; a pending backup uploaded by CloudBackupSyncJob through the
/// COS client (stand-in handing on to S3) to the local bucket stand-in; a purchase order's A4 print data;
/// the import page's cloud templates synced from the cloud admin stand-in.
/// </summary>
[Collection("SalesSideDb")]
public class DataPortBackupPrintTests(SalesSideDb db)
{
    /// <summary>
    /// One FreeSql instance serves both the services and the tests' direct inserts and checks, so
    /// both see the same data.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    /// <summary>
    /// Builds a new import service for each call, with every repository sharing one new unit of
    /// work.
    /// </summary>
    private DataImportService ImportService()
    {
        var uow = new JalvanorUnitOfWork(fsql);
        // Local factory for repositories that all use the unit of work created above.
        IRepositoryBase<T> R<T>() where T : class, new() => new RepositoryBase<T>(fsql, uow);
        // An otherwise empty container, used only to get an IHttpClientFactory for the admin API
        // client.
        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // The registry holds only the goods provider, so these tests import only the goods target
        // type.
        return new DataImportService(
            new DataPortProviderRegistry(new IDataImportProvider[] { new GoodsImportProvider(R<GoodsBaseinfoEntity>(), db.User) }),
            new DataImportRecordDal(R<DataImportRecordEntity>(), db.User),
            new DataImportMappingTemplateDal(R<DataImportMappingTemplateEntity>(), db.User),
            db.User,
            new DataSourceManagerService(new DataImportDataSourceDal(R<DataImportDataSourceEntity>(), db.User),
                new DataPortCryptoService(DataProtectionProvider.Create("tests")), new DataSourceDbReader()),
            new CloudImportTemplateApi(new AdminDrugMatchApi(http, NullLogger<AdminDrugMatchApi>.Instance)));
    }

    /// <summary>The template the import page offers for download, filled in as a user would (row, header, value), then parsed and imported.</summary>
    internal static async Task<ImportBatchResult> ImportFilledTemplateAsync(DataImportService service, string targetType, string fileName, params (int row, string header, string value)[] cells)
    {
        // BuildTemplate returns xlsx bytes: sheet 1 with the field headers in row 1 and nothing
        // below them.
        using var book = new XLWorkbook(new MemoryStream(service.BuildTemplate(targetType)));
        var sheet = book.Worksheet(1);
        // Maps each trimmed header to its column. A required-field header such as "*商品编码" becomes
        // "商品编码". Two headers that trim to the same text make ToDictionary throw, and a header
        // name absent from the template makes the next line throw KeyNotFoundException.
        var headers = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString().Trim('*', ' '), c => c.Address.ColumnNumber);
        foreach (var (row, header, value) in cells) sheet.Cell(row, headers[header]).Value = value;
        var file = new MemoryStream();
        book.SaveAs(file);
        // SaveAs leaves the stream at its end, so it is rewound before ParseAsync reads it.
        file.Position = 0;

        // The parsed hash, size, headers, rows and auto-mapping are passed to ExecuteAsync
        // unchanged. The cells reach their fields only if the template headers auto-map to them.
        var parsed = await service.ParseAsync(file, targetType, fileName);
        return await service.ExecuteAsync(new DataImportService.ImportRequest
        {
            TargetType = targetType, FileName = fileName, FileHash = parsed.FileHash, FileSize = parsed.FileSize,
            Headers = parsed.Headers, Rows = parsed.Rows, Mapping = parsed.AutoMapping, Strategy = ImportConflictStrategy.UpsertSkip
        });
    }

    [Fact]
    public async Task A_goods_excel_is_imported_listed_in_the_history_and_reverted()
    {
        var service = ImportService();
        // A six-digit code, from 100000 to 999999, so a goods row left by an earlier run is
        // unlikely to share it.
        var code = Random.Shared.Next(100000, 999999).ToString();

        // Row 2 is the first data row under the header row. The three cells fill code, name and
        // main unit.
        var result = await ImportFilledTemplateAsync(service, ImportTargetType.Goods, "goods.xlsx", (2, "商品编码", code), (2, "商品名称", "阿莫西林胶囊"), (2, "主单位", "盒"));
        Assert.Equal(1, result.SuccessCount);
        Assert.True(fsql.Select<GoodsBaseinfoEntity>().Any(g => g.GoodCode == code && g.TenantId == db.TenantId));

        // No filters, page 1 of 20, so the new batch is expected among the newest 20.
        var (items, _) = await service.GetBatchListAsync(ImportTargetType.Goods, null, null, null, 1, 20);
        Assert.Contains(items, b => b.BatchId == result.BatchId && b.FileName == "goods.xlsx");

        // Reverting removes the rows the batch inserted. One imported row gives a DeletedCount of
        // 1, and the check below finds the code gone.
        var revert = await service.RevertBatchAsync(new RevertBatchParam { BatchId = result.BatchId, Reason = "test" });
        Assert.Equal(1, revert.DeletedCount);
        Assert.False(fsql.Select<GoodsBaseinfoEntity>().Any(g => g.GoodCode == code && g.TenantId == db.TenantId));
    }

    [Fact]
    public async Task A_mapping_template_exported_is_imported_back_beside_the_original()
    {
        var service = ImportService();
        // A random suffix keeps the template name apart from those saved by earlier runs.
        var name = "经销商A" + Random.Shared.Next(1000, 9999);
        // Saved as the import wizard saves it (fieldToColumn / fieldDefaults object).
        var mapping = DataImportMappingTemplateDto.SerializeMapping(new FieldMapping { FieldToColumn = { ["GoodCode"] = "编码" } });
        var id = await service.SaveTemplateAsync(new DataImportMappingTemplateDto { TemplateName = name, TargetType = ImportTargetType.Goods, MappingJson = mapping });

        // The result is nullable, and the null-forgiving operator assumes the saved id is found.
        var (bytes, fileName) = (await service.ExportTemplateAsync(id))!.Value;
        Assert.EndsWith(".json", fileName);
        // Importing the exported JSON creates a second template and returns its new id. The
        // original stays in place.
        var copy = await service.ImportTemplateAsync(new MemoryStream(bytes));

        var templates = await service.GetTemplatesAsync(ImportTargetType.Goods);
        var imported = Assert.Single(templates, t => t.Id == copy);
        // The copy keeps the original name followed by the "（导入" marker, while its mapping JSON
        // stays identical.
        Assert.StartsWith(name + "（导入", imported.TemplateName);
        Assert.Equal(mapping, imported.MappingJson);
        Assert.Contains(templates, t => t.Id == id && t.TemplateName == name);
    }

    [Fact]
    public async Task Cloud_templates_synced_on_the_import_page_come_from_the_admin_server()
    {
        // ChildProgram starts the AdminCloud program on a free port. The using statement stops it
        // when the test ends.
        var port = ChildProgram.FreePort();
        using var admin = new ChildProgram("stubs/AdminCloud", "AdminCloud", new Dictionary<string, string>(), $"--port={port}");
        // Waits up to 30 seconds for the list endpoint to answer before anything is posted to it.
        await admin.WaitForHttpAsync($"http://127.0.0.1:{port}/api/import-template/list", TimeSpan.FromSeconds(30));
        // CloudImportTemplateApi reads the address once, on its first call; no other test calls it.
        Environment.SetEnvironmentVariable("QWX_ADMIN_CLOUD_URL", $"http://127.0.0.1:{port}");
        var id = Guid.NewGuid();
        var mapping = DataImportMappingTemplateDto.SerializeMapping(new FieldMapping { FieldToColumn = { ["GoodCode"] = "商品编号" } });
        // Posts one goods template straight into the admin program, as the server-side data the
        // page will fetch.
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"http://127.0.0.1:{port}/import-template",
            new { id, templateName = "海典商品导出", targetType = ImportTargetType.Goods, mappingJson = mapping })).EnsureSuccessStatusCode();

        // What 「同步云端模板」 (OnSyncCloudTemplatesClick) puts into the page's cloud template list.
        var cloud = Assert.Single(await ImportService().GetCloudTemplatesAsync(ImportTargetType.Goods));
        // A tuple comparison checks all five fields at once: cloud templates come back with
        // IsCloud true and CreatorName "云端模板".
        Assert.Equal((id, "海典商品导出", mapping, true, "云端模板"), (cloud.Id, cloud.TemplateName, cloud.MappingJson, cloud.IsCloud, cloud.CreatorName));
        // Only a goods template was posted, so the member query returns none.
        Assert.Empty(await ImportService().GetCloudTemplatesAsync(ImportTargetType.Member));
    }

    [Fact]
    public async Task Goods_exported_from_the_list_read_back_as_an_import_file()
    {
        var service = ImportService();
        var goods = new List<GoodsBaseinfoDto> { new() { GoodCode = "700001", GoodName = "板蓝根颗粒", Unit = "袋" } };

        // The export uses the import service's own goods field metadata, so its headers are ones
        // ParseAsync can auto-map.
        var bytes = new DataExportService().ExportToExcel("商品资料", goods, service.GetFieldMetadata(ImportTargetType.Goods));

        var parsed = await service.ParseAsync(new MemoryStream(bytes), ImportTargetType.Goods, "商品资料.xlsx");
        var row = Assert.Single(parsed.Rows);
        // Each parsed row is indexed by the column that the auto-mapping assigned to the field.
        Assert.Equal("板蓝根颗粒", row[parsed.AutoMapping.FieldToColumn["GoodName"]]);
        Assert.Equal("700001", row[parsed.AutoMapping.FieldToColumn["GoodCode"]]);
    }

    [Fact]
    public async Task A_data_source_password_with_a_semicolon_reads_back_whole_in_the_edit_form()
    {
        // A semicolon separates key=value pairs in a connection string. A password "pw;x=1" split
        // there would lose its tail, so reading back the whole value checks it is stored as one
        // field.
        var sources = DataSources();
        var id = await sources.SaveAsync(new SaveDataSourceParam { DataSourceName = "旧版 ERP", DbType = DataSourceDbType.MySql,
            Fields = new DataSourceConnectionFields { Host = "127.0.0.1", UserId = "erp", Password = "pw;x=1", Database = "old_erp" } });

        // GetForEditAsync returns null for an unknown id. The id here was just saved.
        var fields = (await sources.GetForEditAsync(id))!.Fields;
        Assert.Equal(("erp", "pw;x=1", "old_erp"), (fields.UserId, fields.Password, fields.Database));
    }

    [Fact]
    public async Task A_data_source_query_runs_a_select_and_refuses_one_that_writes_into()
    {
        var sources = DataSources();
        // Connects to this test database as root, with the fixture's password.
        var id = await sources.SaveAsync(new SaveDataSourceParam { DataSourceName = "本库", DbType = DataSourceDbType.MySql,
            Fields = new DataSourceConnectionFields { Host = "127.0.0.1", Port = 3306, UserId = "root", Password = SalesSideDb.Password, Database = db.DbName } });

        // A plain SELECT returns one header, the "n" alias.
        var read = await sources.RunQueryAsync(new RunDataSourceQueryParam { Id = id, Sql = "SELECT COUNT(*) AS n FROM qwx_goods_baseinfo" });
        Assert.Equal("n", Assert.Single(read.Headers));
        // A random temp path that no earlier file can occupy.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        // A SELECT that writes through INTO OUTFILE must throw InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            sources.RunQueryAsync(new RunDataSourceQueryParam { Id = id, Sql = $"SELECT GoodCode FROM qwx_goods_baseinfo INTO OUTFILE '{file}'" }));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task A_backup_restored_takes_back_a_change_made_after_it()
    {
        var backupDal = new DbBackupDal();
        var service = new DbBackupService(backupDal);
        var id = Guid.NewGuid();
        // The goods row is named "备份前" before the backup. The short code uses the start of the
        // row's GUID.
        fsql.Insert(new GoodsBaseinfoEntity { Id = id, TenantId = db.TenantId, GoodCode = "B" + id.ToString("N")[..6], GoodName = "备份前", Unit = "盒" }).ExecuteAffrows();

        // Dumps the database to a zip and writes a backup record for it, returning that record.
        var record = await service.CreateBackupWithRecordAsync(db.TenantId, "手动备份", "test");
        try
        {
            Assert.EndsWith(".zip", record.BackupFilePatch);
            // The dumped database is the fixture's own, so the restore below overwrites this test
            // data.
            Assert.Equal(db.DbName, service.GetDatabaseName());
            // The change made after the dump, which the restore must undo.
            fsql.Update<GoodsBaseinfoEntity>().Set(g => g.GoodName, "备份后").Where(g => g.Id == id).ExecuteAffrows();

            await service.RestoreBackupAsync(record.BackupFilePatch);

            Assert.Equal("备份前", fsql.Select<GoodsBaseinfoEntity>().Where(g => g.Id == id).First().GoodName);
            // The dump was taken before its own record was written: the restore drops that row and the scan of the
            // backup folder puts it back.
            Assert.DoesNotContain(record.BackupFilePatch, backupDal.GetAllFilePaths());
            // Returns how many records the scan added: at least one, because this backup's own
            // record was dropped by the restore.
            Assert.True(service.ReconcileMissingRecords(db.TenantId) >= 1);
            Assert.Contains(record.BackupFilePatch, backupDal.GetAllFilePaths());
        }
        finally
        {
            // Removes the zip even when an assertion fails, so backups do not pile up in the
            // backup folder.
            service.DeleteBackupFile(record.BackupFilePatch);
        }
    }

    [Fact]
    public async Task The_cloud_sync_job_uploads_a_pending_backup_to_the_bucket()
    {
        var port = ChildProgram.FreePort();
        // The bucket directory is also where the backup file is written, so the upload copies a
        // file into a folder beneath it.
        var bucketDir = Directory.CreateTempSubdirectory("cos-").FullName;
        using var cos = new ChildProgram("stubs/CosServer", "CosServer", new Dictionary<string, string>(), $"--port={port}", $"--dir={bucketDir}");
        // The COS provider sends its requests to this local endpoint. The finally block clears it
        // so later tests do not inherit it.
        Environment.SetEnvironmentVariable("QWX_COS_ENDPOINT", $"http://127.0.0.1:{port}");
        var file = Path.Combine(bucketDir, "qwx_backup.zip");
        await File.WriteAllTextAsync(file, "backup");
        try
        {
            // Registers the services the sync job resolves. Singleton user, tenant and system
            // context give each scope the fixture's tenant.
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<ICurrentUser>(db.User)
                .AddSingleton<ICurrentTenant>(new Tenant(db.TenantId))
                .AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId))
                .AddScoped<DataParamDal>().AddScoped<DbBackupDal>().AddScoped<DbBackupService>()
                .AddScoped<CloudBackupService>()
                .AddSingleton<ICloudBackupProvider, TencentCosBackupProvider>()
                .BuildServiceProvider();
            // The config is saved in its own scope, which is disposed before the job runs and
            // opens its scopes.
            using (var scope = services.CreateScope())
            {
                var cloud = scope.ServiceProvider.GetRequiredService<CloudBackupService>();
                cloud.SaveConfig(new CloudBackupConfig { AppId = "1250000000", SecretId = "id", SecretKey = "key", Bucket = "qwx", AutoUploadEnabled = true });
            }
            // A record with a file path and no cloud status set, which the job then picks up.
            var record = new DbBackupDal().InsertRecord(new DbBackupRecordEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, BackupTime = new DateTime(2026, 3, 5), BackupType = "手动备份", BackupFilePatch = file });

            // The job gets the root provider and a minimal job context.
            await new CloudBackupSyncJob(services, new SalesSideDb.TestSystemContext(db.TenantId), NullLogger<CloudBackupSyncJob>.Instance)
                .Execute(new JobContext());

            var uploaded = new DbBackupDal().GetById(record.Id, db.TenantId);
            Assert.Equal(CloudSyncStatus.Success, uploaded.CloudStatus);
            // The object key is "backups/", the tenant id, the record's BackupTime as yyyyMM, and
            // the file name.
            Assert.Equal($"backups/{db.TenantId}/202603/qwx_backup.zip", uploaded.CloudObjectKey);
            // The bucket directory is named bucket-AppId, here "qwx" plus "-1250000000", and the
            // object key is the path beneath it.
            Assert.Equal("backup", await File.ReadAllTextAsync(Path.Combine(bucketDir, "qwx-1250000000", uploaded.CloudObjectKey)));
        }
        finally
        {
            // Resets the endpoint even if the upload or an assertion failed.
            Environment.SetEnvironmentVariable("QWX_COS_ENDPOINT", null);
        }
    }

    [Fact]
    public void A_purchase_orders_print_data_has_its_head_rows_and_totals()
    {
        var orderNo = "CG" + Guid.NewGuid().ToString("N")[..10];
        // The tenant's "admin" account. Its Id is stored as the purchaser, and the print data
        // resolves it back to its UserName.
        var admin = fsql.Select<UserAccountEntity>().Where(u => u.TenantId == db.TenantId && u.LoginName == "admin").ToOne();
        fsql.Insert(new TradePurchaseMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, OrderTime = new DateTime(2026, 8, 1), TotalAmt = 37.5m, PurchaserId = admin.Id.ToString() }).ExecuteAffrows();
        // One line of 3 × 12.5 = 37.5, matching the head's TotalAmt.
        fsql.Insert(new TradePurchaseListEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, GoodCode = "000001", PurchaseQuantity = 3, Price = 12.5m, TotalAmt = 37.5m }).ExecuteAffrows();
        // DocumentPrintDataService resolves TradePurchaseDal from this provider, and the factory
        // builds it with PurchaseDal.
        var services = new ServiceCollection().AddScoped<TradePurchaseDal>(_ => PurchaseDal()).BuildServiceProvider();

        // Two order numbers are passed, and "missing" has no order.
        var data = new DocumentPrintDataService(db.User, new SalesSideDb.TestSystemContext(db.TenantId), services)
            .Load(ConstDefinition.PrintTemplateModulePurchase, new List<string> { orderNo, "missing" });

        // The order number with no order is left out of the result instead of failing the load.
        var order = Assert.Single(data);
        Assert.Equal(orderNo, order.HeadValues["OrderNo"]);
        // Dates are printed as yyyy-MM-dd and amounts with two decimals: 37.5 prints as "37.50"
        // and 12.5 as "12.50".
        Assert.Equal("2026-08-01", order.HeadValues["OrderTime"]);
        Assert.Equal(admin.UserName, order.HeadValues["PurchaserName"]);
        Assert.Equal("37.50", order.ColumnTotals["Amount"]);
        Assert.Equal("12.50", Assert.Single(order.Rows)["Price"]);
    }

    [Fact]
    public void A_sale_receipt_renders_its_goods_and_total()
    {
        var orderNo = "XS" + Guid.NewGuid().ToString("N")[..10];
        var goodCode = "R" + Guid.NewGuid().ToString("N")[..6];
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goodCode, GoodName = "布洛芬缓释胶囊", Unit = "盒" }).ExecuteAffrows();
        // Amounts agree: 2 × 12.5 = 25 sold, 30 paid in cash, 5 change.
        fsql.Insert(new TradeSaleMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, OrderTime = new DateTime(2026, 8, 2), CashierId = db.User.UserCode, TotalSaleAmt = 25m, TotalAmt = 25m, CashPayAmt = 30m, ChangeAmt = 5m }).ExecuteAffrows();
        fsql.Insert(new TradeSaleListEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = orderNo, GoodCode = goodCode, Quantity = 2, Price = 12.5m, SalePrice = 12.5m, TotalAmt = 25m }).ExecuteAffrows();
        var context = new SalesSideDb.TestSystemContext(db.TenantId);
        var controller = new ShellDataApiController(fsql, new YbCallLogDal(), db.User, context,
            new PosReceiptTemplateBll(new PosReceiptTemplateDal()), new ReceiptRenderService(context));

        // A found order comes back in ActionResult.Value.
        var render = controller.GetReceiptRender(new ShellPrintByOrderNosInput { OrderNos = new List<string> { orderNo } }).Value;

        var text = string.Join("\n", render.Lines.Select(l => l.Text));
        Assert.Contains(orderNo, text);
        Assert.Contains("布洛芬缓释胶囊", text);
        Assert.Contains("25.00", text);
        // An order number with no order returns NotFoundObjectResult in Result instead of a Value.
        Assert.IsType<NotFoundObjectResult>(controller.GetReceiptRender(new ShellPrintByOrderNosInput { OrderNos = new List<string> { "missing" } }).Result);
    }

    [Fact]
    public void An_attachment_uploaded_is_listed_and_downloaded()
    {
        // The file storage is disposed when the test ends.
        using var storage = new LiteDbFileStorageService(NullLogger<LiteDbFileStorageService>.Instance);
        var files = new FileController(storage);
        var bytes = "处方扫描件"u8.ToArray();
        // FormFile's ContentType setter writes into Headers, so Headers must be set before
        // ContentType in the initializer.
        var form = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "rx.txt") { Headers = new HeaderDictionary(), ContentType = "text/plain" };

        var upload = Assert.IsType<OkObjectResult>(files.Upload(form, "attachments")).Value!;
        // Upload returns an anonymous object, so its storageKey property is read through
        // reflection.
        var storageKey = (string)upload.GetType().GetProperty("storageKey")!.GetValue(upload)!;
        // The row the attachment page writes beside the stored file.
        fsql.Insert(new AttachmentEntity { TenantId = db.TenantId, FileName = "rx.txt", Extension = ".txt", StorageKey = storageKey, FileSize = bytes.Length }).ExecuteAffrows();

        // The keyword "rx" matches the FileName "rx.txt", and this tenant holds a single such row.
        var listed = new AttachmentDal().GetAttachmentPageList(new GetAttachmentPageListParam { TenantId = db.TenantId, Keyword = "rx", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } });
        var row = Assert.Single(listed.Values);
        // Downloads by the key read from the listed row, so the DB row and the stored file must
        // agree.
        var download = Assert.IsType<FileStreamResult>(files.Download(row.StorageKey));
        Assert.Equal("text/plain", download.ContentType);
        using var read = new MemoryStream();
        download.FileStream.CopyTo(read);
        Assert.Equal(bytes, read.ToArray());
        // A key that was never stored returns NotFoundObjectResult.
        Assert.IsType<NotFoundObjectResult>(files.Download("attachments/none.txt"));
    }

    /// <summary>
    /// A data source service with its own unit of work and the same crypto setup that ImportService
    /// uses.
    /// </summary>
    private DataSourceManagerService DataSources() =>
        new(new DataImportDataSourceDal(new RepositoryBase<DataImportDataSourceEntity>(fsql, new JalvanorUnitOfWork(fsql)), db.User),
            new DataPortCryptoService(DataProtectionProvider.Create("tests")), new DataSourceDbReader());

    private TradePurchaseDal PurchaseDal()
    {
        var uow = new JalvanorUnitOfWork(fsql);
        // The order repository and the line repository share one unit of work.
        return new TradePurchaseDal(new PurchaseOrderRepository(fsql, uow, new RepositoryBase<TradePurchaseListEntity>(fsql, uow)), uow, new AuditLogRepository());
    }

    /// <summary>
    /// Fixed tenant whose Id is the constructor argument.
    /// </summary>
    private sealed class Tenant(string id) : ICurrentTenant
    {
        public string Id => id;
    }

    /// <summary>
    /// The job context the sync job runs with. It holds no data: Get returns null, Put does
    /// nothing, MergedJobDataMap is a new empty map on each read, and several members are null.
    /// </summary>
    private sealed class JobContext : IJobExecutionContext
    {
        public CancellationToken CancellationToken => CancellationToken.None;
        public IScheduler Scheduler => null!;
        public ITrigger Trigger => null!;
        public ICalendar? Calendar => null;
        public bool Recovering => false;
        public TriggerKey RecoveringTriggerKey => null!;
        public int RefireCount => 0;
        public JobDataMap MergedJobDataMap => new();
        public IJobDetail JobDetail => null!;
        public IJob JobInstance => null!;
        public DateTimeOffset FireTimeUtc => DateTimeOffset.UtcNow;
        public DateTimeOffset? ScheduledFireTimeUtc => null;
        public DateTimeOffset? PreviousFireTimeUtc => null;
        public DateTimeOffset? NextFireTimeUtc => null;
        public string FireInstanceId => "test";
        public object? Result { get; set; }
        public TimeSpan JobRunTime => TimeSpan.Zero;
        public void Put(object key, object objectValue) { }
        public object? Get(object key) => null;
    }
}
