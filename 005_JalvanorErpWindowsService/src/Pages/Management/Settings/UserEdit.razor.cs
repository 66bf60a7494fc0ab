/*
 * Backs a Blazor page that creates or edits a tenant's user account, including its roles and page
 * permissions. OnInitializedAsync loads the active roles. It then either loads the existing user
 * through LoadData, or fills defaults and asks the DAL for a generated code. After that,
 * RecalcInheritedPerms derives the read-only inherited set from the selected roles. Permissions
 * live in three hash sets: selected role IDs, IDs inherited from those roles, and extra IDs
 * granted directly; the group, page and select-all toggles change only the extra set. OnSaveClick
 * validates the form, writes the role and extra sets back as comma-separated strings, and saves a
 * copied DTO through the DAL.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

public partial class UserEdit: ComponentBase
{
    #region Injects

    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private SysRoleDal SysRoleDal { get; set; } = default!;
    [Inject] private SysUserAccountDal SysUserAccountDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    #endregion Injects

    #region Local Variables

    /// <summary>
    /// Loading starts true so the page shows its loading state until OnInitializedAsync finishes;
    /// Saving is raised only while OnSaveClick runs.
    /// </summary>
    private bool Loading = true;
    private bool Saving;
    /// <summary>
    /// Form is null when loading fails or the user is not found, and the save handler returns early
    /// in that case.
    /// </summary>
    private UserAccountDto? Form;
    private string ErrorMessage = "";
    /// <summary>
    /// Holds the plain-text password for a new user, starting at a fixed default; only the create
    /// path in OnSaveClick hashes it, and LoadData replaces it with a mask in edit mode.
    /// </summary>
    private string vPassword = "123456";

    /// <summary>所有可分配角色（启用状态）</summary>
    private List<SysRoleDto> AllRoles = [];

    /// <summary>已选中的角色 ID 集合</summary>
    private HashSet<string> SelectedRoleIds = [];

    /// <summary>角色继承权限 ID（只读，只显示）</summary>
    private HashSet<string> RoleInheritedPermIds = [];

    /// <summary>额外授予权限 ID（可编辑）</summary>
    private HashSet<string> ExtraPermIds = [];

    #endregion Local Variables

    #region Component Logic

    [Parameter]
    public string? Id { get; set; }

    private bool IsEdit => !string.IsNullOrEmpty(Id);

    protected override async Task OnInitializedAsync()
    {
        Loading = true;
        try
        {
            // Roles load first because RecalcInheritedPerms looks selected role IDs up in
            // AllRoles; a null result becomes an empty list.
            AllRoles = await Task.Run(() => SysRoleDal.GetAllActiveRoles(CurrentUser.TenantId)) ?? [];

            // Created before either branch so the new-user defaults have an object to write to;
            // LoadData replaces it with the mapped entity.
            Form = ModelCreator.Create<UserAccountDto>()!;

            if (IsEdit && Guid.TryParse(Id, out var guid))
            {
                await LoadData(guid);
            }
            else
            {
                Form.State = true;
                Form.IsManagement = true;
                Form.IsSaler = true;
                Form.Sex = 1;  // 默认性别：1=男
                // 新增时自动生成编码
                try
                {
                    var genParam = ModelCreator.Create<CreateUserCodeParam>()!;
                    var newCode = await Task.Run(() => SysUserAccountDal.CreateUserCode(genParam));
                    // Surrounding double quotes are trimmed from the returned code; a blank result
                    // leaves UserCode empty for manual entry.
                    if (!string.IsNullOrWhiteSpace(newCode))
                        Form.UserCode = newCode.Trim('"');
                }
                catch { /* 生成失败则保留空编码，用户可手动输入 */ }
            }

            // Runs after LoadData has filled SelectedRoleIds, so the inherited set matches the
            // stored roles; for a new user nothing is selected and the set stays empty.
            RecalcInheritedPerms();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"加载失败: {ex.Message}";
            Form = null;
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>重算角色继承权限（只读，显示用）</summary>
    private void RecalcInheritedPerms()
    {
        // Rebuilt from scratch each time, so deselecting a role also drops its permissions.
        // Example: role A with "p1,p2" and role B with "p2, p3" give {p1, p2, p3}, since entries
        // are trimmed and empty ones removed.
        RoleInheritedPermIds.Clear();
        foreach (var roleId in SelectedRoleIds)
        {
            // Roles are matched by the text of their Id, so a selected ID with no active role
            // behind it adds nothing.
            var role = AllRoles.FirstOrDefault(r => r.Id.ToString() == roleId);
            if (role is not null && !string.IsNullOrWhiteSpace(role.PermissionIds))
                foreach (var t in role.PermissionIds.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    RoleInheritedPermIds.Add(t.Trim());
        }
    }

    /// <summary>员工姓名失焦 → 拼音（登录账号）</summary>
    private void OnUserNameBlur()
    {
        if (Form is null) return;
        // Runs only for new users, so renaming an existing user never overwrites the login name;
        // if the pinyin comes back blank, the trimmed name itself is used.
        if (IsEdit) return;
        if (string.IsNullOrWhiteSpace(Form.UserName)) return;

        var name = Form.UserName.Trim();
        var py = CommonUtils.Ai.PinyinHelper.GetFullPinyin(name);
        Form.LoginName = string.IsNullOrWhiteSpace(py) ? name : py;
    }

    private async Task OnSaveClick()
    {
        if (Form is null) return;

        Saving = true;

        try
        {
            // Each failed check warns and returns, and the finally block still clears Saving.
            if (string.IsNullOrWhiteSpace(Form.UserCode))
            {
                await Message.Warning("员工编码不能为空！");
                return;
            }
            if (string.IsNullOrWhiteSpace(Form.UserName))
            {
                await Message.Warning("员工姓名不能为空！");
                return;
            }
            if (string.IsNullOrWhiteSpace(Form.LoginName))
            {
                await Message.Warning("登录账号不能为空！");
                return;
            }
            if (!IsEdit)
            {
                if (string.IsNullOrWhiteSpace(vPassword))
                {
                    await Message.Warning("登录密码不能为空！");
                    return;
                }
                // Stored as uppercase hex MD5 of the UTF-8 text; on update Form.Password is sent
                // exactly as it was loaded.
                Form.Password = Md5Hash(vPassword);
            }

            // 从活跃状态同步到DTO
            Form.RoleIds = SelectedRoleIds.Count > 0 ? string.Join(",", SelectedRoleIds) : "";
            Form.PermissionIds = ExtraPermIds.Count > 0 ? string.Join(",", ExtraPermIds) : "";

            CreateUserAccountParam param = ModelCreator.Create<CreateUserAccountParam>()!;

            // The DAL receives a freshly created DTO filled field by field, not the Form instance
            // bound to the page.
            var d = ModelCreator.Create<UserAccountDto>()!;
            CopyProperties(Form, d);
            param.UserAccount = d;

            var result = await Task.Run(() => SysUserAccountDal.SaveUserAccount(param));

            // Any non-null result counts as success and returns to the user list; null reports an
            // error and keeps the page open.
            if (result is not null)
            {
                await Message.Success(IsEdit ? "更新成功" : "创建成功");
                Navigation.NavigateTo("/management/settings/user");
            }
            else
            {
                await Message.Error("保存失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    private async Task OnResetPasswordClick()
    {
        try
        {
            // Acts only on a loaded existing user, sending the hash of the same fixed default
            // password for that user's Id.
            if (!IsEdit || Form is null) return;

            ResetUserPasswordParam param = ModelCreator.Create<ResetUserPasswordParam>()!;
            param.Id = Form.Id;
            param.NewPassword = Md5Hash("123456");

            var result = await Task.Run(() => SysUserAccountDal.ResetUserPassword(param));
            if (result)
            {
                await Message.Success("密码已重置为 123456");
            }
            else
            {
                await Message.Error("重置密码失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("重置密码失败: " + ex.Message);
        }
    }

    private void OnCancelClick()
    {
        Navigation.NavigateTo("/management/settings/user");
    }

    /// <summary>切换角色选中状态，并重算继承权限</summary>
    private void ToggleRole(string roleId, bool selected)
    {
        if (selected)
            SelectedRoleIds.Add(roleId);
        else
            SelectedRoleIds.Remove(roleId);

        RecalcInheritedPerms();
    }

    /// <summary>将页面 Code 转为作为权限 ID（页面本身也是一个可授权项）。</summary>
    private static string PageId(string code) => ConstDefinitionPermission.GetIdByCode(code);

    /// <summary>
    /// A leaf group has no page list, so it is treated as one page built from its own code, name
    /// and path.
    /// </summary>
    private static IEnumerable<MenuPageDef> PagesOf(MenuGroupDef g) =>
        g.IsLeaf ? new[] { new MenuPageDef(g.Code, g.Name, g.Path) } : g.Pages;

    /// <summary>该叶子页的权限码：页面本身 + 其声明的动作。</summary>
    private static IEnumerable<string> CodesOf(MenuPageDef p)
    {
        yield return p.Code;
        // Example: a page whose Actions flags match two catalog actions yields three codes, namely
        // its own code plus one ActionCode for each matching flag.
        foreach (var (action, _, _) in MenuPermissionCatalog.ActionDefs)
            if ((p.Actions & action) != 0)
                yield return MenuPermissionCatalog.ActionCode(p.Code, action);
    }

    /// <summary>目录组下所有可授权的权限码（各页面 + 动作）。</summary>
    private IEnumerable<string> CodesOf(MenuGroupDef g) => PagesOf(g).SelectMany(CodesOf);

    /// <summary>目录组"全选"态：该组下全部权限码均已授权（角色继承或额外）。</summary>
    private bool IsGroupAllChecked(MenuGroupDef g) =>
        CodesOf(g).All(c => { var i = PageId(c); return RoleInheritedPermIds.Contains(i) || ExtraPermIds.Contains(i); });

    /// <summary>目录组联动：仅增减未被角色继承的额外授权权限。</summary>
    private void ToggleGroup(MenuGroupDef g, bool check)
    {
        foreach (var c in CodesOf(g))
        {
            var id = PageId(c);
            // Inherited IDs are skipped in both directions, so unchecking a group never removes
            // role permissions and checking never copies them into the extra set.
            if (RoleInheritedPermIds.Contains(id)) continue;
            if (check) ExtraPermIds.Add(id);
            else ExtraPermIds.Remove(id);
        }
    }

    private void TogglePerm(string permId, bool check)
    {
        if (RoleInheritedPermIds.Contains(permId)) return;
        // Unlike the group and select-all handlers, single-permission toggles are also refused for
        // system users.
        if (Form?.IsSystemUser == true) return;
        if (check) ExtraPermIds.Add(permId);
        else ExtraPermIds.Remove(permId);
    }

    private void OnCheckedAllPerms()
    {
        // Adds every catalog code that roles do not already grant, across all groups.
        foreach (var g in MenuPermissionCatalog.Groups)
            foreach (var c in CodesOf(g))
            {
                var id = PageId(c);
                if (!RoleInheritedPermIds.Contains(id)) ExtraPermIds.Add(id);
            }
    }

    private void OnCancelAllPerms()
    {
        // Clears only the direct grants; role-inherited permissions stay shown as checked.
        ExtraPermIds.Clear();
    }

    private async Task LoadData(Guid id)
    {
        try
        {
            var entity = await Task.Run(() => SysUserAccountDal.GetUserById(id, CurrentUser.TenantId));

            if (entity is not null)
            {
                // Mapster builds a new DTO from the entity, replacing the one made in
                // OnInitializedAsync.
                Form = Mapster.TypeAdapter.Adapt<UserAccountDto>(entity);
                vPassword = "******"; // Show placeholder to indicate existing password

                // 解析角色ID为集合
                if (!string.IsNullOrWhiteSpace(Form.RoleIds))
                    SelectedRoleIds = Form.RoleIds
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => s.Length > 0)
                        .ToHashSet();

                if (!string.IsNullOrWhiteSpace(Form.PermissionIds))
                    ExtraPermIds = Form.PermissionIds
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => s.Length > 0)
                        .ToHashSet();
            }
            else
            {
                // A missing user is handled like a load failure: no form, only the message.
                ErrorMessage = "未找到用户信息";
                Form = null;
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"加载失败: {ex.Message}";
            Form = null;
        }
    }

    private static string Md5Hash(string input)
    {
        using var md5 = MD5.Create();
        var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Each byte becomes two uppercase hex digits with the dashes removed, so the 16-byte
        // digest gives a 32-character string.
        return BitConverter.ToString(bytes).Replace("-", "").ToUpper();
    }

    /// <summary>
    /// Copies only the listed properties; any other DTO property keeps the value the target got
    /// from ModelCreator.Create.
    /// </summary>
    private static void CopyProperties(UserAccountDto source, UserAccountDto target)
    {
        target.Id = source.Id;
        target.TenantId = source.TenantId;
        target.UserCode = source.UserCode;
        target.UserName = source.UserName;
        target.LoginName = source.LoginName;
        target.Password = source.Password;
        target.Sex = source.Sex;
        target.Birthday = source.Birthday;
        target.EntryTime = source.EntryTime;
        target.UserType = source.UserType;
        target.Phone = source.Phone;
        target.IDCardNo = source.IDCardNo;
        target.School = source.School;
        target.Major = source.Major;
        target.Qualification = source.Qualification;
        target.Address = source.Address;
        target.Remark = source.Remark;
        target.IsSystemUser = source.IsSystemUser;
        target.IsManagement = source.IsManagement;
        target.IsSaler = source.IsSaler;
        target.State = source.State;
        target.RoleIds = source.RoleIds;
        target.PermissionIds = source.PermissionIds;
        target.IsDoctor = source.IsDoctor;
        target.YBPharmacistCode = source.YBPharmacistCode;
        target.PharmacistRegistNo = source.PharmacistRegistNo;
        target.CreationTime = source.CreationTime;
        target.LastModificationTime = source.LastModificationTime;
    }
    #endregion
}
