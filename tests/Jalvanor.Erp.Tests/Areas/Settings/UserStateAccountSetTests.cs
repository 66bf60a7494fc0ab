/*
 * Checks two settings flows against the shared SalesSide test database: user accounts disabled and
 * enabled through SysUserAccountDal, with AuthController sign-ins showing the effect, and account
 * sets provisioned, listed and deleted through AccountSetList on top of AccountSetRegistry. The
 * sign-in test builds its own provider from the normal-mode registrations and overrides the system
 * context and current user with the fixture's tenant and user. The account-set tests change
 * process environment variables and registry rows. Their finally blocks remove them again, so
 * later tests in the collection see neither.
 */
using System.Security.Cryptography;
using System.Text;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Pages.Management.Settings;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Settings;

/// <summary>
/// The user list's 禁用/启用 (SysUserAccountDal.ToggleUserState) against the login (AuthController) through the services
/// RunNormalMode registers, and the 账套管理 page's code: a set made by the provisioner child, listed, deleted and dropped; another tenant's set not listed.
/// </summary>
[Collection("SalesSideDb")]
public sealed class UserStateAccountSetTests(SalesSideDb db)
{
    [Fact]
    public async Task DisabledUser_IsRefusedAtSignIn_UntilEnabledAgain()
    {
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        // These singletons are added after AddNormalModeServices, and GetRequiredService returns
        // the last registration. ISystemContext and ICurrentUser therefore resolve to the
        // fixture's tenant and user rather than the hosted ones.
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        using var root = services.BuildServiceProvider();
        // One scope serves the whole test, so the DALs that save the user and the controllers that
        // sign in resolve scoped services from the same provider.
        using var scope = root.CreateScope();
        var sp = scope.ServiceProvider;
        // Registered (as pull-registered stores it); a user saved as UserEdit saves one.
        sp.GetRequiredService<SysEntpInfoDal>().UpsertFromAdmin(new RegEntpInfoDto { TenantId = db.TenantId, EntpName = "测试药店", Mobile = "13800000000", EntpInfoId = "entp-1" });
        var users = sp.GetRequiredService<SysUserAccountDal>();
        // The stored and submitted password is the uppercase hex MD5 of the plain text, a
        // 32-character string. Saving and signing in must use this same form for the comparison to
        // match.
        var md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("123456")));
        var user = users.SaveUserAccount(new CreateUserAccountParam { TenantId = db.TenantId, UserAccount = new UserAccountDto { Id = Guid.NewGuid(), TenantId = db.TenantId,
            UserCode = users.CreateUserCode(new CreateUserCodeParam { TenantId = db.TenantId }), UserName = "孙店员", LoginName = "sun", Password = md5, State = true } });
        // Builds a fresh AuthController on each call and unwraps an OkObjectResult. A refused
        // sign-in must therefore still come back as Ok with Success false, or the IsType assert
        // throws.
        async Task<LoginResult> Login()
        {
            var auth = ActivatorUtilities.CreateInstance<AuthController>(sp);
            auth.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = sp } };
            return (LoginResult)Assert.IsType<OkObjectResult>(await auth.Login(new LoginRequest { LoginName = "sun", Password = md5 })).Value;
        }

        Assert.True(users.ToggleUserState(new ToggleUserStateParam { TenantId = db.TenantId, Id = user.Id, State = false }));
        // The tuple calls Login twice, once for Success and once for Message, so the refusal has
        // to hold on a repeated attempt too.
        Assert.Equal((false, "账号已禁用"), ((await Login()).Success, (await Login()).Message));
        // Re-enabling the same row must let the next sign-in succeed with the unchanged password.
        Assert.True(users.ToggleUserState(new ToggleUserStateParam { TenantId = db.TenantId, Id = user.Id, State = true }));
        Assert.True((await Login()).Success);
    }

    [Fact]
    public async Task AccountSet_CreatedThroughThePage_IsListed_ThenDeletedWithItsDatabase()
    {
        // The provisioner child reads the connection as the service on Linux does, from the variables it inherits.
        var variables = new Dictionary<string, string>
        {
            ["QWX_DB_HOST"] = "127.0.0.1", ["QWX_DB_PORT"] = "3306", ["QWX_DB_NAME"] = db.DbName, ["QWX_DB_USER"] = "root", ["QWX_DB_PASSWORD"] = SalesSideDb.Password,
        };
        // The variables are set on this process before provisioning because the child process
        // inherits its environment. The finally block clears them so other tests do not pick them
        // up.
        foreach (var (key, value) in variables) Environment.SetEnvironmentVariable(key, value);
        AccountSetRegistry.EnsureReady(db.DbName, db.TenantId); // as the service does at start (LoadAccountSet)
        // dbName stays non-null only while a provisioned database may still exist. The finally
        // block uses that to decide whether to delete the row and drop the database.
        string dbName = null;
        try
        {
            (dbName, var exitCode) = await AccountSetList.ProvisionAsync("二号门店", false, db.TenantId);
            Assert.Equal(AccountSetProvisioner.ExitOk, exitCode);
            // Single with a predicate requires exactly one listed row for the new database name. A
            // duplicate registry row would fail here.
            var row = Assert.Single(AccountSetList.LoadSets(db.TenantId), r => r.DbName == dbName);
            // The new set is Ready but not running, because this process still runs on the
            // fixture's database.
            Assert.Equal(("二号门店", false, AccountSetStatus.Ready, false), (row.DisplayName, row.IsTraining, row.Status, row.IsRunning));

            // DeleteSet must remove both the registry row and the database. The next asserts check
            // each separately.
            AccountSetList.DeleteSet(dbName);
            Assert.DoesNotContain(AccountSetList.LoadSets(db.TenantId), r => r.DbName == dbName);
            using var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={SalesSideDb.Password}");
            conn.Open();
            using var schemata = new MySqlCommand("SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = @db", conn);
            schemata.Parameters.AddWithValue("@db", dbName);
            // The database counts as dropped only when information_schema has no schema of that
            // name. MySqlConnector returns COUNT(*) as a long, hence the conversion and the 0L.
            Assert.Equal(0L, Convert.ToInt64(schemata.ExecuteScalar()));
            // Cleared after the drop is confirmed so the finally block does not try to drop it a
            // second time.
            dbName = null;
        }
        finally
        {
            foreach (var key in variables.Keys) Environment.SetEnvironmentVariable(key, null);
            AccountSetRegistry.DeleteRow(db.DbName);
            if (dbName != null)
            {
                AccountSetRegistry.DeleteRow(dbName);
                AccountSetRegistry.DropDatabase(dbName);
            }
        }
    }

    /// <summary>账套管理 on a server shared with another installation: its set, registered for its own tenant, is not listed.</summary>
    [Fact]
    public void AccountSet_RegisteredForAnotherTenant_IsNotListed()
    {
        // A random suffix keeps the foreign set's name from clashing with real databases or with
        // earlier runs.
        var other = "ralnelia_o" + Guid.NewGuid().ToString("N")[..10];
        // As the service starts (LoadAccountSet), then as the other installation's provisioner child registers its set.
        AccountSetRegistry.EnsureReady(db.DbName, db.TenantId);
        // The random tenant id cannot equal the fixture's, so only tenant filtering can keep this
        // row out of the list.
        AccountSetRegistry.Upsert(new AccountSetRow { DbName = other, DisplayName = "他店账套", TenantId = Guid.NewGuid().ToString(), Status = AccountSetStatus.Ready });
        try
        {
            var sets = AccountSetList.LoadSets(db.TenantId);
            // The fixture's own database is listed and marked running, which shows that LoadSets
            // returned data at all and did not simply come back empty.
            Assert.Contains(sets, r => r.DbName == db.DbName && r.IsRunning);
            Assert.DoesNotContain(sets, r => r.DbName == other);
        }
        finally
        {
            AccountSetRegistry.DeleteRow(other);
            AccountSetRegistry.DeleteRow(db.DbName);
        }
    }
}
