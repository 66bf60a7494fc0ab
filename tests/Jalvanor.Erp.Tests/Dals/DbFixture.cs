using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

/// <summary>
/// One fresh MariaDB database for the DAL tests (Dals/Core, SalesSide, PurchaseSide): OrmDb is
/// pointed at it the way the program does (InitDbConnection, then a freshly built Instance with its
/// hooks and tenant filter), the schema and seed come from AutoUpdateDbInfoBll.AutoUpdate, and the
/// database is dropped afterwards. OrmDb is a process-wide singleton, so these tests share one
/// collection, which runs apart from the other OrmDb users (Blls).
/// </summary>
public sealed class SalesSideDb : IDisposable
{
    public static readonly string Password = Environment.GetEnvironmentVariable("QWX_TEST_DB_PASSWORD") ?? "root";
    public string DbName { get; } = "qwx_sales_" + Guid.NewGuid().ToString("N")[..12];
    public string TenantId { get; }
    public TestUser User { get; }

    public SalesSideDb()
    {
        Exec($"CREATE DATABASE `{DbName}` DEFAULT CHARACTER SET utf8mb4");
        Assert.True(OrmDb.InitDbConnection(new DbConnectionSettingDto { Host = "127.0.0.1", Port = "3306", DataBase = DbName, User = "root", Password = Password, SslMode = "Disabled" }));
        // InitDbConnection leaves an Instance another test class built in place: build it again.
        typeof(OrmDb).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
        new AutoUpdateDbInfoBll().AutoUpdate();
        // The fresh database holds the one system-info row AutoUpdate seeded (its key may not stay Guid.Empty under the ORM stand-in).
        TenantId = OrmDb.Instance.Fsql.Select<SystemInfoEntity>().Where(it => it.Id == Guid.Empty).First().TenantId;
        User = new TestUser(TenantId);
        // As RunNormalMode does (OrmDb.RootServices = app.Services): OrmDb takes the signed-in user's
        // tenant for its tenant filter and the audit fields of what it writes.
        OrmDb.RootServices = new ServiceCollection().AddScoped<ICurrentUser>(_ => User).BuildServiceProvider();
    }

    public void Dispose()
    {
        OrmDb.RootServices = null;
        Exec($"DROP DATABASE IF EXISTS `{DbName}`");
    }

    private static void Exec(string sql)
    {
        using var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={Password}");
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    /// <summary>The signed-in user the DALs read the tenant from.</summary>
    public sealed class TestUser(string tenantId) : ICurrentUser
    {
        public bool IsAuthenticated => true;
        public Guid? Id { get; } = Guid.NewGuid();
        public string LoginName => "admin";
        public string UserName => "管理员";
        public string UserCode => "00000001";
        public string TenantId => tenantId;
        public bool IsSystemUser => true;
        public bool IsManagement => true;
        public bool IsSaler => true;
        public string SignNo { get; set; }
        public UserAccountDto? Snapshot => null;
        public bool HasPermission(string permissionCode) => true;
        public AuditContext ToAuditContext() => new AuditContext(Id.ToString(), UserName, tenantId);
    }

    /// <summary>The system context the DALs and queue services read the tenant from.</summary>
    public sealed class TestSystemContext(string tenantId) : ISystemContext
    {
        public string TenantId => tenantId;
        public SystemInfoDto SystemInfo => null;
        public RegEntpInfoDto? EntpInfo => null;
        public CommonGlobalSystemSetting Settings => null;
        public void RefreshSettings() { }
        public void RefreshEntpInfo() { }
    }
}

[CollectionDefinition("SalesSideDb", DisableParallelization = true)]
public class SalesSideDbCollection : ICollectionFixture<SalesSideDb> { }
