/*
 * Covers the user, role, POS-terminal and dictionary settings through the same DAL calls their
 * pages make, and through bUnit renders of RoleEdit and UserList. It also reads the saved data
 * back through the login, the effective-permission lookup and direct ORM selects. Each test makes
 * its own role, user, terminal or entry, with login names, codes or GUID suffixes no other test
 * uses. Counts are compared with what the shared database holds for the tenant, not with fixed
 * numbers.
 */
using System.Reflection;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Settings;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Settings;

/// <summary>
/// What the user, role and POS-terminal pages under /management/settings save, through the DALs they call,
/// and what the login (AuthController), the menu and PermView/PermissionGuard then read back.
/// </summary>
[Collection("SalesSideDb")]
public class UsersRolesSettingsTests(SalesSideDb db)
{
    /// <summary>
    /// Passwords reach the DAL already hashed as upper-case hex: the second is what every user made
    /// by RoleAndUser is given, the first is the value the reset test sets.
    /// </summary>
    private const string Md5Of123456 = "E10ADC3949BA59ABBE56E057F20F883E", Md5Of654321 = "C33367701511B4F6020EC61DED352059";

    /// <summary>
    /// A fresh unit of work over the shared ORM instance on each call, with a system context fixed
    /// to the fixture's tenant, so a test can take several DALs without sharing transaction state.
    /// </summary>
    private SysUserAccountDal Users()
    {
        var uow = new JalvanorUnitOfWork(OrmDb.Instance.Fsql);
        return new SysUserAccountDal(new SysUserAccountRepository(OrmDb.Instance.Fsql, uow), uow, new SalesSideDb.TestSystemContext(db.TenantId));
    }

    /// <summary>RoleEdit saves the ticked page and action ids; UserEdit gives the user the role (as the role ids, comma-joined).</summary>
    private (Guid RoleId, UserAccountDto User) RoleAndUser(string loginName, params string[] codes)
    {
        // PermissionIds is the comma-joined ids of the given codes, e.g. two codes give "id1,id2";
        // with no codes it is the empty string, a role with nothing ticked.
        var role = new SysRoleEntity { RoleCode = "R" + loginName, RoleName = "收银组", IsActive = true, PermissionIds = string.Join(",", codes.Select(ConstDefinitionPermission.GetIdByCode)) };
        new SysRoleDal().SaveRole(role, db.TenantId);
        // The role's id is read back by its code, which the loginName makes unique, so later steps
        // can link the user to it and toggle it.
        var roleId = OrmDb.Instance.Fsql.Select<SysRoleEntity>().Where(r => r.RoleCode == role.RoleCode).First().Id;
        var users = Users();
        var user = users.SaveUserAccount(new CreateUserAccountParam { TenantId = db.TenantId, UserAccount = new UserAccountDto { TenantId = db.TenantId,
            UserCode = users.CreateUserCode(new CreateUserCodeParam { TenantId = db.TenantId }), UserName = "李收银", LoginName = loginName, Password = Md5Of654321, State = true, RoleIds = roleId.ToString() } });
        // The caller gets the role's id and the saved user; the user's Id is what the permission,
        // reset and delete calls below take.
        return (roleId, user);
    }

    [Fact]
    public void RolePermissions_ReachTheUser_UntilTheRoleIsDisabled()
    {
        // The Edit action under the user page has its own permission code, which has to be granted
        // and read back separately from the page's own code.
        var edit = MenuPermissionCatalog.ActionCode("Settings.User", MenuAction.Edit);
        var (roleId, user) = RoleAndUser("li", "Settings.User", edit);
        var users = Users();

        var codes = users.GetEffectivePermissionCodes(user.Id, db.TenantId);
        Assert.Contains("Settings.User", codes);
        Assert.Contains(edit, codes);
        // Settings.Role was never ticked, so it must not leak in through the user or the role.
        Assert.DoesNotContain("Settings.Role", codes);

        new SysRoleDal().ToggleRoleState(roleId, false, db.TenantId);
        // Once the role is disabled its permissions no longer count, and the user's effective set
        // is just Dashboard.
        Assert.Equal(["Dashboard"], users.GetEffectivePermissionCodes(user.Id, db.TenantId));
    }

    /// <summary>
    /// A bUnit context that renders pages in the services RunNormalMode registers, pointed at the
    /// fixture's database.
    /// </summary>
    private sealed class Page(SalesSideDb db) : NormalModePageContext(db);

    /// <summary>新增角色: ticking a page grants the page with all its actions.</summary>
    [Fact]
    public async Task TickingAPage_GrantsItsActions()
    {
        // Disposed asynchronously at the end of the test, with any components it rendered.
        await using var ctx = new Page(db);
        // The TextAreas measure themselves on first render; their reply type is internal to AntDesign.
        var info = typeof(AntDesign.TextArea).GetNestedType("TextAreaInfo", BindingFlags.NonPublic | BindingFlags.Public)!;
        // Setup<T> can't be called with T written out, so the one-type-parameter overload taking
        // (BunitJSInterop, InvocationMatcher, bool) is found by reflection, closed over
        // TextAreaInfo and invoked for every call whose identifier contains "TextArea".
        var handler = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", 1, [typeof(BunitJSInterop), typeof(InvocationMatcher), typeof(bool)])!.MakeGenericMethod(info)
            .Invoke(null, [ctx.JSInterop, (InvocationMatcher)(i => i.Identifier.Contains("TextArea")), false])!;
        // Each matched TextArea call then gets a default TextAreaInfo as its reply, so the first
        // render isn't left waiting on JS.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, [Activator.CreateInstance(info)]);
        var code = "RP" + Guid.NewGuid().ToString("N")[..6];
        var page = ctx.Render<RoleEdit>();
        // The form appears after the page has loaded asynchronously, so the test waits for the
        // name input before typing.
        page.WaitForAssertion(() => page.Find("input[placeholder='请输入角色名称']"));
        foreach (var (field, text) in new[] { ("请输入角色名称", "店员"), ("请输入角色编码", code) })
        {
            // Both input and change are raised, so the field's binding is updated whichever of the
            // two events it listens to.
            page.Find($"input[placeholder='{field}']").Input(text);
            page.Find($"input[placeholder='{field}']").Change(text);
        }
        // Only the checkbox in the 用户管理 page row is ticked; per the test's name this alone should
        // bring in the page's Edit action.
        page.FindAll(".re-perm-page-name").Single(p => p.TextContent.Trim().StartsWith("用户管理")).QuerySelector("input[type=checkbox]")!.Change(true);
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "保存").ClickAsync(new());

        // PermissionIds is stored comma-joined, so it is split back into single ids before
        // checking.
        var saved = OrmDb.Instance.Fsql.Select<SysRoleEntity>().Where(r => r.RoleCode == code).First().PermissionIds.Split(',');
        Assert.Contains(ConstDefinitionPermission.GetIdByCode("Settings.User"), saved);
        Assert.Contains(ConstDefinitionPermission.GetIdByCode(MenuPermissionCatalog.ActionCode("Settings.User", MenuAction.Edit)), saved);
    }

    /// <summary>用户管理: 状态「禁用」 then 查 询 counts the disabled accounts, not every account.</summary>
    [Fact]
    public async Task StatusFilter_CountsTheDisabledUsersOnly()
    {
        var (_, user) = RoleAndUser("qian");
        Users().ToggleUserState(new ToggleUserStateParam { TenantId = db.TenantId, Id = user.Id, State = false });
        // The expected figure is every disabled account in the tenant, others' included, since
        // other tests leave disabled users in the shared database.
        var disabled = OrmDb.Instance.Fsql.Select<UserAccountEntity>().Where(u => u.TenantId == db.TenantId && !u.State).Count();
        await using var ctx = new Page(db);
        // The role select asks JS for its size; any DomRect call is answered with an empty rect.
        ctx.JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new()); // the role select measures itself
        var page = ctx.Render<UserList>();
        page.WaitForAssertion(() => page.Find(".stat-num"));

        page.FindAll(".audit-status-radio label").Single(l => l.TextContent.Trim() == "禁用").Click();
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "查 询").ClickAsync(new());

        // The figure changes only after the query's reply renders, hence waiting instead of a
        // single read.
        page.WaitForAssertion(() => Assert.Equal(disabled.ToString(), page.Find(".stat-num").TextContent.Trim()));
        // 李收银 is the name RoleAndUser gives, so the user disabled above is among the rows.
        Assert.Contains("李收银", page.Markup);
    }

    [Fact]
    public void ResetPasswordIs123456_AndARemovedUserCannotLogIn()
    {
        var (_, user) = RoleAndUser("zhao");
        var users = Users();
        // After the reset only the new hash logs in (State true); the creation password gives no
        // user at all.
        users.ResetUserPassword(new ResetUserPasswordParam { TenantId = db.TenantId, Id = user.Id, NewPassword = Md5Of123456 });
        Assert.True(users.Login(new LoginParam { TenantId = db.TenantId, LoginName = "zhao", Password = Md5Of123456 }).State);
        Assert.Null(users.Login(new LoginParam { TenantId = db.TenantId, LoginName = "zhao", Password = Md5Of654321 }));

        // UserList's 删除 marks the account deleted; the login (AuthController → Login) no longer finds it.
        Assert.True(users.DeleteUserAccount(new DeleteUserAccountParam { TenantId = db.TenantId, Id = user.Id }));
        // Deletion leaves a row that login lookups skip, so even the current password now finds
        // nothing.
        Assert.Null(users.Login(new LoginParam { TenantId = db.TenantId, LoginName = "zhao", Password = Md5Of123456 }));
    }

    [Fact]
    public void SystemAdmin_CannotBeRemovedOrReset()
    {
        // The seeded admin row is found by login name and the system-user flag; both calls on it
        // throw and leave it untouched.
        var admin = OrmDb.Instance.Fsql.Select<UserAccountEntity>().Where(u => u.LoginName == "admin" && u.IsSystemUser).First();
        var users = Users();
        Assert.Throws<InvalidOperationException>(() => users.DeleteUserAccount(new DeleteUserAccountParam { TenantId = db.TenantId, Id = admin.Id }));
        Assert.Throws<InvalidOperationException>(() => users.ResetUserPassword(new ResetUserPasswordParam { TenantId = db.TenantId, Id = admin.Id, NewPassword = Md5Of123456 }));
    }

    /// <summary>字典表设置 → 部门设置 → 新增字典项: the edit page saves a new entry (no id yet) and reads the saved one back.</summary>
    [Fact]
    public void NewDictionaryEntry_IsSavedAndReadBack()
    {
        var value = "质管部" + Guid.NewGuid().ToString("N")[..4];
        // No Id is given, so this goes down the create path of CreateOrUpdateDatalib; the value
        // carries a random suffix so repeated runs don't collide.
        var saved = new DatalibDal().CreateOrUpdateDatalib(new CreateDatalibParam { TenantId = db.TenantId,
            Datalib = new DatalibDto { TenantId = db.TenantId, DataType = "Dept", DataTypeName = "部门设置", Value = value, Code = value, AllowEdit = true, AllowDelete = true, ParentId = Guid.Empty } });
        Assert.Equal(("Dept", value), (saved.DataType, saved.Value));
        // The returned entry carries the id the save assigned.
        Assert.NotEqual(Guid.Empty, saved.Id);
    }

    [Fact]
    public void PosTerminal_IsRenumbered_ButNotOntoANumberInUse()
    {
        // Numbers start from the DAL's next suggestion, so they are above any number bound so far.
        var terminals = new PosTerminalDal();
        // Numbers and machines no other test's terminal holds in the shared database.
        var next = int.Parse(terminals.GetNextSuggestedPosId());
        // Three-digit, zero-padded numbers: if the suggestion is 7, No(0) is "007", No(1) "008",
        // No(2) "009".
        string No(int i) => (next + i).ToString("D3");
        var machine = "machine-" + Guid.NewGuid().ToString("N")[..8];
        var first = terminals.Bind(No(0), machine, "device-a", "前台", "");
        terminals.Bind(No(1), machine + "b", "device-b", "后台", "");

        // No(1) belongs to the second terminal, so renumbering the first onto it throws and
        // nothing changes.
        Assert.Throws<InvalidOperationException>(() => terminals.ChangePosId(first.Id, No(1)));
        // No(2) is free, so the change goes through and the machine's row now shows it.
        Assert.True(terminals.ChangePosId(first.Id, No(2)));
        Assert.Equal(No(2), terminals.GetByMachineGuid(machine).PosId);
        // 停用 unbinds the machine: its next POS login binds it again.
        terminals.SetEnabled(first.Id, false);
        // After disabling, looking up by machine finds no terminal, so the machine is no longer
        // bound.
        Assert.Null(terminals.GetByMachineGuid(machine));
    }
}
