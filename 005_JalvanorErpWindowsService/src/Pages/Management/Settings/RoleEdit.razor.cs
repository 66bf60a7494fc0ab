/*
 * Creates or edits a role and its permission set in a Blazor page. On init, an Id that parses as a
 * Guid loads the role through SysRoleDal, and a built-in role then has its fixed permissions
 * merged in. Any other Id starts a fresh DTO. The checkbox handlers change SelectedPermissionIds,
 * which holds ids resolved from permission codes, and FixedPermissionIds blocks removal of locked
 * ids. Saving joins the selection into one string, stamps times or tenant, and writes the mapped
 * entity before returning to the role list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

[Route("/management/settings/role/edit")]
[Route("/management/settings/role/edit/{Id}")]
public partial class RoleEdit : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private SysRoleDal SysRoleDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Only checks that Id is non-empty, not that it parses; saving uses it to choose between a
    /// modification time and tenant plus creation time.
    /// </summary>
    private bool IsEdit => !string.IsNullOrEmpty(Id);
    private bool Loading = true;
    private bool Saving;
    private SysRoleDto FormEntity = new() { IsActive = true };

    /// <summary>
    /// Holds permission ids rather than codes; it is read from and written back to the role's
    /// comma-separated PermissionIds.
    /// </summary>
    private HashSet<string> SelectedPermissionIds = new();

    // 内置角色固定授予的权限 id（右侧面板灰色锁定，保存时必带上）
    private HashSet<string> FixedPermissionIds = new();

    protected override async Task OnInitializedAsync()
    {
        Loading = true;
        try
        {
            // A non-empty Id that fails to parse falls into the new-role branch.
            if (IsEdit && Guid.TryParse(Id, out var id))
            {
                await LoadData(id);
                // Must follow LoadData, because it reads IsBuiltIn and RoleCode from the loaded
                // FormEntity and adds to the loaded selection.
                ApplyFixedPermissions();
            }
            else
            {
                FormEntity = ModelCreator.Create<SysRoleDto>();
                FormEntity.IsActive = true;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("初始化失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSaveClick()
    {
        // Ignores further clicks while a save is in progress.
        if (Saving) return;
        try
        {
            if (string.IsNullOrWhiteSpace(FormEntity.RoleName))
            {
                await Message.Warning("角色名称不能为空！");
                return;
            }
            if (string.IsNullOrWhiteSpace(FormEntity.RoleCode))
            {
                await Message.Warning("角色编码不能为空！");
                return;
            }

            Saving = true;
            // Re-renders so the saving state shows before the awaited work starts.
            StateHasChanged();

            // 保存时自动带上固定权限（防止用户取消固定项后保存丢失）
            foreach (var fixedId in FixedPermissionIds)
                SelectedPermissionIds.Add(fixedId);

            // The set cannot hold duplicates, so {a, b} becomes "a,b"; the order of ids in the
            // string follows the set's enumeration.
            FormEntity.PermissionIds = string.Join(",", SelectedPermissionIds);

            if (IsEdit)
                FormEntity.LastModificationTime = DateTime.Now;
            else
            {
                FormEntity.TenantId = CurrentUser.TenantId;
                FormEntity.CreationTime = DateTime.Now;
            }

            // Mapster maps the DTO to the entity. Navigation happens only if this completes, and
            // an exception leaves the user on the page with an error.
            await Task.Run(() => SysRoleDal.SaveRole(FormEntity.Adapt<SysRoleEntity>(), CurrentUser.TenantId));
            await Message.Success(IsEdit ? "更新成功" : "创建成功");
            Navigation.NavigateTo("/management/settings/role", false);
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

    private void OnCancelClick()
    {
        Navigation.NavigateTo("/management/settings/role", false);
    }

    // ─────────────────────────────────────────────────────────────
    //  权限面板（分组展开：一级/二级分组多选 + 页面多选 + 操作多选）
    // ─────────────────────────────────────────────────────────────

    // 内置角色固定权限：按角色编码查注册表得出，面板置灰锁定
    private void ApplyFixedPermissions()
    {
        // Clearing first means a role that is not built in ends with no fixed ids.
        FixedPermissionIds.Clear();
        if (FormEntity.IsBuiltIn && !string.IsNullOrEmpty(FormEntity.RoleCode))
        {
            // Replaces the set with the registry's result for this role code, then marks each of
            // those ids as selected.
            FixedPermissionIds = ConstDefinitionBuiltInRole.GetFixedPermissionIds(FormEntity.RoleCode);
            foreach (var fixedId in FixedPermissionIds)
                SelectedPermissionIds.Add(fixedId);
        }
    }

    private async Task LoadData(Guid id)
    {
        try
        {
            // If no role is found, FormEntity keeps its initial values. Errors are reported here
            // and not rethrown, so initialization still goes on to ApplyFixedPermissions.
            var entity = await Task.Run(() => SysRoleDal.GetRoleById(id, CurrentUser.TenantId));
            if (entity != null)
            {
                FormEntity = entity.Adapt<SysRoleDto>();
                // Empty pieces are dropped, so "a,,b" gives {a, b}.
                if (!string.IsNullOrEmpty(entity.PermissionIds))
                    SelectedPermissionIds = entity.PermissionIds.Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Turns a permission code into the id stored in the selection sets.
    /// </summary>
    private static string PageId(string code) => ConstDefinitionPermission.GetIdByCode(code);

    // 一个分组展开后的「页面」序列：二级分组 = 其 Pages，一级分组 = 自身作为虚拟页面
    private static IEnumerable<MenuPageDef> PagesOf(MenuGroupDef g) =>
        g.IsLeaf
            ? new[] { new MenuPageDef(g.Code, g.Name, g.Path, MenuAction.None, null) }
            : g.Pages;

    // 页面（含其操作）下的全部权限编码
    private static IEnumerable<string> CodesOf(MenuPageDef p)
    {
        // Yields the page code first, then one code per action flag set in p.Actions; a page with
        // two action flags yields three codes.
        yield return p.Code;
        foreach (var act in MenuPermissionCatalog.ActionDefs)
            if ((p.Actions & act.Action) != 0)
                yield return MenuPermissionCatalog.ActionCode(p.Code, act.Action);
    }

    private IEnumerable<string> CodesOf(MenuGroupDef g) => PagesOf(g).SelectMany(CodesOf);

    /// <summary>
    /// All is true for an empty sequence, so a non-leaf group with no pages reads as checked, and
    /// likewise as all fixed below.
    /// </summary>
    private bool IsGroupChecked(MenuGroupDef g)
        => CodesOf(g).All(c => SelectedPermissionIds.Contains(PageId(c)));

    private bool IsGroupAllFixed(MenuGroupDef g)
        => CodesOf(g).All(c => FixedPermissionIds.Contains(PageId(c)));

    private int GroupCheckedCount(MenuGroupDef g)
        => CodesOf(g).Count(c => SelectedPermissionIds.Contains(PageId(c)));

    private int GroupTotal(MenuGroupDef g) => CodesOf(g).Count();

    // 分组整体：二级=组下所有页面；一级=自身页面。固定权限不可取消。
    private void ToggleGroup(MenuGroupDef g, bool check)
    {
        foreach (var c in CodesOf(g))
        {
            var id = PageId(c);
            // On uncheck, fixed ids are skipped and stay selected.
            if (!check && FixedPermissionIds.Contains(id)) continue;
            if (check) SelectedPermissionIds.Add(id);
            else SelectedPermissionIds.Remove(id);
        }
    }

    // 页面整体：主权限 + 全部操作。取消时固定权限保留（保存会自动补回）。
    private void TogglePage(MenuPageDef p, bool check)
    {
        var id = PageId(p.Code);
        // If the page's own id is fixed, unchecking changes nothing, not even its non-fixed
        // actions.
        if (!check && FixedPermissionIds.Contains(id)) return;
        if (check)
            foreach (var c in CodesOf(p))
                SelectedPermissionIds.Add(PageId(c));
        else
        {
            SelectedPermissionIds.Remove(id);
            // Removes actions one by one so that fixed actions survive.
            foreach (var act in MenuPermissionCatalog.ActionDefs)
            {
                if ((p.Actions & act.Action) == 0) continue;
                var code = MenuPermissionCatalog.ActionCode(p.Code, act.Action);
                if (!FixedPermissionIds.Contains(PageId(code)))
                    SelectedPermissionIds.Remove(PageId(code));
            }
        }
    }

    // 单个操作项；勾选时自动勾选主页面权限（不可取消固定操作）
    private void ToggleAction(MenuPageDef p, MenuAction act, bool check)
    {
        var id = PageId(MenuPermissionCatalog.ActionCode(p.Code, act));
        if (!check && FixedPermissionIds.Contains(id)) return;
        if (check)
        {
            SelectedPermissionIds.Add(id);
            // Checking an action also selects its page, but unchecking an action leaves the page
            // selected.
            SelectedPermissionIds.Add(PageId(p.Code));
        }
        else
        {
            SelectedPermissionIds.Remove(id);
        }
    }

    // 全选：一级/二级分组 × 页面 × 操作
    private void OnCheckedAll()
    {
        // Adds every code of every catalog group; selected ids outside the catalog are kept.
        foreach (var g in MenuPermissionCatalog.Groups)
            foreach (var c in CodesOf(g))
                SelectedPermissionIds.Add(PageId(c));
    }

    private void OnCancelAll()
    {
        // Restores the fixed ids after clearing so locked items stay checked.
        SelectedPermissionIds.Clear();
        foreach (var fixedId in FixedPermissionIds)
            SelectedPermissionIds.Add(fixedId);
    }
}
