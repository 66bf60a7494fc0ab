/*
 * Runs the schema update a second time on the already seeded database. It then checks the seed's
 * counts and that the admin account logs in through SysUserAccountDal.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

[Collection("SalesSideDb")]
public class AutoUpdateDbInfoTests(SalesSideDb db)
{
    [Fact]
    public void FreshDatabase_IsBroughtUp_AndSeededAdminLogsIn()
    {
        // A second run changes nothing (seeding only fills what is absent).
        new AutoUpdateDbInfoBll().AutoUpdate();
        var fsql = OrmDb.Instance.Fsql;
        // Exactly one admin login and six built-in roles for the fixture's tenant; a rerun that
        // added rows would raise either count.
        Assert.Equal(1, fsql.Select<UserAccountEntity>().Where(x => x.LoginName == "admin").Count());
        Assert.Equal(6, fsql.Select<SysRoleEntity>().Where(x => x.TenantId == db.TenantId && x.IsBuiltIn).Count());

        var uow = new JalvanorUnitOfWork(fsql);
        var dal = new SysUserAccountDal(new SysUserAccountRepository(fsql, uow), uow, new NoSystemContext(db.TenantId));
        // The refused value below differs from this one only in its last character, and a wrong
        // password makes Login return null rather than throw.
        var user = dal.Login(new LoginParam { TenantId = db.TenantId, LoginName = "admin", Password = "E1DB6F0379E148A24BE84916D1457BD0" });
        Assert.NotNull(user);
        Assert.Null(dal.Login(new LoginParam { TenantId = db.TenantId, LoginName = "admin", Password = "E1C52139B8D8CDCF0BC5D431790DC9BD" }));
    }

    /// <summary>
    /// Answers only TenantId; the other members return null or do nothing.
    /// </summary>
    private sealed class NoSystemContext(string tenantId) : Jalvanor.Erp.Models.Common.Interfaces.ISystemContext
    {
        public string TenantId => tenantId;
        public Jalvanor.Erp.Models.Dtos.SystemInfoDto SystemInfo => null;
        public Jalvanor.Erp.Models.Dtos.RegEntpInfoDto? EntpInfo => null;
        public Jalvanor.Erp.Models.Common.CommonGlobalSystemSetting Settings => null;
        public void RefreshSettings() { }
        public void RefreshEntpInfo() { }
    }
}
