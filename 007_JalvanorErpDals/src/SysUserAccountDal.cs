/*
 * Reads and writes user accounts through FreeSql. It generates sequential user codes, saves
 * accounts with duplicate checks, lists them with filters and paging, looks them up for login,
 * soft-deletes them, toggles their state, resets passwords and records sign-in and sign-out
 * stamps. It also works out a user's effective permission codes from the user's own permission ids
 * and those of the user's roles, both stored as comma-separated strings. Most queries take the
 * tenant from the parameter object through UseTenant(input). A few filter on an explicit tenantId
 * argument or on SystemContext.TenantId instead. Every insert and update runs inside the unit of
 * work's transaction through ActiveTransaction. Delete, disable and password reset call
 * EnsureNotSystemUser before updating.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    public class SysUserAccountDal: BaseDal<UserAccountEntity>
    {
        private readonly ISysUserAccountRepository Repository;
        private readonly IJalvanorUnitOfWork Uow;
        private readonly ISystemContext SystemContext;
        public SysUserAccountDal(ISysUserAccountRepository repo, IJalvanorUnitOfWork uow, ISystemContext systemContext) : base(repo)
        {
            // All three dependencies are required; a null for any of them fails construction at
            // once rather than at the first query.
            Repository = repo ?? throw new ArgumentNullException(nameof(repo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        }
        /// <summary>
        /// Evaluated on each access. It yields null when the unit of work or its FreeSql unit of
        /// work is missing; otherwise GetOrBeginTransaction returns the current transaction,
        /// starting one on first use, so writes in one unit of work share it.
        /// </summary>
        private DbTransaction ActiveTransaction => Uow?.FreeSqlUnitOfWork?.GetOrBeginTransaction();
        /// <summary>
        /// 生成用户编号
        /// </summary>
        /// <param name="input">CreateUserCodeParam</param>
        /// <returns>用户编号</returns>
        public string CreateUserCode(CreateUserCodeParam input)
        {
            // The maximum is taken over codes left-padded with zeros to 8 characters, so the
            // string maximum follows numeric order for codes up to 8 digits: "12" becomes
            // "00000012", which sorts above "00000009".
            var code = Orm.Select<UserAccountEntity>().UseTenant(input).Max(x => x.UserCode.PadLeft(8, '0'));
            // With no rows in the tenant, the maximum is null or empty, so it is treated as 0 and
            // the first code becomes "00000001".
            if (string.IsNullOrWhiteSpace(code))
            {
                code = "0";
            }
            var total = 0L;
            // Numeric maximum: "00000041" parses to 41, and the next code is "00000042".
            if (long.TryParse(code, out total))
            {
                return (total + 1).ToString().PadLeft(8, '0');
            }
            else
            {
                // When the maximum is not a number, the next code is the tenant's row count plus
                // one instead: 5 rows give "00000006".
                total = Orm.Select<UserAccountEntity>().UseTenant(input).Count();
                return (total + 1).ToString().PadLeft(8, '0');
            }
        }
        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <param name="input">CreateUserAccountParam</param>
        /// <returns>UserAccountDto</returns>
        public UserAccountDto SaveUserAccount(CreateUserAccountParam input)
        {
            // Throws when either the parameter or its UserAccount is null.
            var userAccountDto = input?.UserAccount;
            if (userAccountDto == null)
            {
                throw new Exception("SaveUserAccount Error：无效的输入信息！");
                }
            var userAccountEntity = userAccountDto.Adapt<UserAccountEntity>();
            var isExecute = false;
            // Whether the mapped Id already exists in the tenant decides update or insert, so a
            // caller-supplied Id that is not yet stored leads to an insert.
            if (Orm.Select<UserAccountEntity>().UseTenant(input).Where(x => x.Id == userAccountEntity.Id).Any())
            {
                // On update, the duplicate checks for user code and login name exclude the record
                // itself, so saving an unchanged account passes.
                if (Orm.Select<UserAccountEntity>().UseTenant(input).Where(x => x.UserCode == userAccountEntity.UserCode && x.Id != userAccountEntity.Id).Any())
                {
                    throw new Exception("SaveUserAccount Error：用户编号重复！请重新设置用户编号！");
                }
                if (Orm.Select<UserAccountEntity>().UseTenant(input).Where(x => x.LoginName == userAccountEntity.LoginName && x.Id != userAccountEntity.Id).Any())
                {
                    throw new Exception("SaveUserAccount Error：登录账号重复！请重新设置登录账号！");
                }
                // SetSource with Id as the key writes every mapped column of the entity to the row
                // with that Id.
                isExecute = Orm.Update<UserAccountEntity>().SetSource(new List<UserAccountEntity> { userAccountEntity }, it => new {it.Id }).WithTransaction(ActiveTransaction).ExecuteAffrows() > 0;
                }
            else
            {
                // On insert, any existing row in the tenant with the same user code or login name
                // rejects the save.
                if (Orm.Select<UserAccountEntity>().UseTenant(input).Where(x => x.UserCode == userAccountEntity.UserCode).Any())
                {
                    throw new Exception("SaveUserAccount Error：用户编号重复！请重新设置用户编号！");
                }
                if (Orm.Select<UserAccountEntity>().UseTenant(input).Where(x => x.LoginName == userAccountEntity.LoginName).Any())
                {
                    throw new Exception("SaveUserAccount Error：登录账号重复！请重新设置登录账号！");
                    }
                isExecute = Orm.Insert(userAccountEntity).WithTransaction(ActiveTransaction).ExecuteAffrows() > 0;
                }
            // Returns the caller's own DTO, not a re-read of the row, when at least one row was
            // affected; otherwise it returns null.
            return isExecute ? userAccountDto : null;
        }
        /// <summary>
        /// 获取UserAccountList
        /// </summary>
        /// <param name="input">PageParam</param>
        /// <returns>List<UserAccountDto></returns>
        public PageList<UserAccountDto> GetUserAccountList(GetUserAccountParam input)
        {
            var total = 0L;
            var select = Orm.Select<UserAccountEntity>().UseTenant(input);
            // Keyword matches exactly either the Id as text or the user code; the filters that
            // follow are ANDed on top.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                select = select.Where(it => it.Id.ToString() == input.Keyword || it.UserCode == input.Keyword);
            }
            if (!string.IsNullOrWhiteSpace(input.UserCode))
            {
                select = select.Where(it => it.UserCode == input.UserCode);
                }
            if (!string.IsNullOrWhiteSpace(input.UserId))
            {
                select = select.Where(it => it.Id.ToString() == input.UserId);
                }
            if (input.RoleId.HasValue)
            {
                // RoleIds is stored as a single string, so this is a substring match on the role
                // Guid text within it.
                var roleId = input.RoleId.Value.ToString();
                select = select.Where(it => it.RoleIds.Contains(roleId));
            }
            if (input.State.HasValue)
            {
                select = select.Where(it => it.State == input.State.Value);
            }
            // UsePage fills total with the count of the filtered rows before paging, so TotalCount
            // reflects all matches, not just this page.
            var dataList = select.UsePage(input, out total).ToList<UserAccountDto>();
            return new PageList<UserAccountDto>(dataList, input) { TotalCount = total };
            }
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="input">LoginParam</param>
        /// <returns>UserAccountDto</returns>
        public UserAccountDto Login(LoginParam input)
        {
            // Accepts either the user code or the login name in input.LoginName and excludes
            // soft-deleted rows, but does not check State. The password is compared directly with
            // the stored value, and ToOne yields the first match or null.
            return Orm.Select<UserAccountEntity>().UseTenant(input)
                .Where(it => it.IsDeleted == false)
                .Where(it => it.UserCode == input.LoginName || it.LoginName == input.LoginName)
                .Where(it => it.Password == input.Password)
                .ToOne<UserAccountDto>();
                }
        /// <summary>
        /// 统一认证入口: 同时校验租户(UseTenant 由 input.TenantId 拼接)、
        /// 软删标记(IsDeleted=false) 与启用状态(State=true)
        /// </summary>
        /// <param name="input">LoginParam(含 TenantId/LoginName/Password)</param>
        /// <returns>命中则返回 UserAccountDto,否则 null</returns>
        public UserAccountDto AuthenticateUser(LoginParam input)
        {
            // Unlike Login, this matches on login name only, not user code, and also requires
            // State to be true.
            var result = Orm.Select<UserAccountEntity>().Where(it => it.LoginName == input.LoginName && it.Password == input.Password)
                .Where(x => x.State == true)
                .Where(x => x.IsDeleted == false)
                .UseTenant(input)
                .ToList<UserAccountDto>();
            // An empty result returns null; otherwise the first matching account is returned.
            if (result == null || result.Count == 0)
            {
                return null;
            }
            return result.FirstOrDefault();
        }
        /// <summary>
        /// 根据登录名获取用户（不校验密码，用于3DES密码登录的前置查询）
        /// </summary>
        /// <param name="loginName">登录名</param>
        /// <returns>UserAccountDto，不存在时返回null</returns>
        public UserAccountDto GetUserByLoginName(string loginName)
        {
            // The tenant comes from SystemContext rather than from a request parameter. No
            // password is checked here, so the caller must verify the credential itself.
            return Orm.Select<UserAccountEntity>()
                .Where(it => it.IsDeleted == false)
                .Where(it => it.LoginName == loginName)
                .Where(it => it.State == true)
                .Where(it => it.TenantId == SystemContext.TenantId)
                .ToOne<UserAccountDto>();
        }
        /// <summary>
        /// 汇总用户直连权限与角色权限（去 IsDeleted / 停启用角色）；
        /// 用户侧与角色侧 PermissionIds(逗号串) 均经 ConstDefinitionPermission.GetCodeById 转为权限代码，
        /// 再与固有页 Dashboard 合并为最终代码字符串集合。
        /// </summary>
        public HashSet<string> GetEffectivePermissionCodes(Guid userId, string tenantId)
        {
            // Ordinal comparison, seeded with "Dashboard", so even a missing user gets
            // {"Dashboard"}.
            var codes = new HashSet<string>(StringComparer.Ordinal) { "Dashboard" };
            var user = Orm.Select<UserAccountEntity>()
                .Where(x => x.Id == userId && x.TenantId == tenantId && x.IsDeleted == false)
                .First();
            if (user == null) return codes;
            // Raw ids are collected case-insensitively, so an id granted both directly and through
            // a role is mapped only once.
            var rawTokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AppendCsvIds(rawTokens, user.PermissionIds);
            // Role ids that are not valid, non-empty Guids are dropped. When none remain, the role
            // query is skipped.
            var roleGuids = ParseCsvGuids(user.RoleIds);
            if (roleGuids.Any())
            {
                // Only roles in the same tenant that are neither deleted nor inactive contribute
                // permissions.
                var roles = Orm.Select<SysRoleEntity>()
                    .Where(r => roleGuids.Contains(r.Id) && r.TenantId == tenantId && r.IsDeleted == false && r.IsActive)
                    .ToList();
                foreach (var role in roles)
                    AppendCsvIds(rawTokens, role.PermissionIds);
            }
            foreach (var token in rawTokens)
            {
                // Ids that GetCodeById maps to null or empty are discarded.
                var code = ConstDefinitionPermission.GetCodeById(token);
                if (!string.IsNullOrEmpty(code))
                    codes.Add(code);
            }
            return codes;
        }
        /// <summary>
        /// Splits on commas, trims, and skips blanks: " a, ,b,a" adds "a" and "b".
        /// </summary>
        private static void AppendCsvIds(HashSet<string> target, string commaIds)
        {
            if (string.IsNullOrWhiteSpace(commaIds)) return;
            foreach (var raw in commaIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var t = raw.Trim();
                if (t.Length > 0) target.Add(t);
            }
        }
        /// <summary>
        /// Keeps the order and any duplicates of valid Guids; Guid.Empty and text that does not
        /// parse are skipped.
        /// </summary>
        private static List<Guid> ParseCsvGuids(string commaIds)
        {
            var list = new List<Guid>();
            if (string.IsNullOrWhiteSpace(commaIds)) return list;
            foreach (var raw in commaIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Guid.TryParse(raw.Trim(), out var g) && g != Guid.Empty) list.Add(g);
            }
            return list;
        }
        /// <summary>
        /// 获取POS收银人列表（使用 SystemContext.TenantId 过滤，避免依赖请求参数）
        /// </summary>
        /// <returns>List<UserAccountDto></returns>
        public List<UserAccountDto> GetPosCashierList()
        {
            // Lists active, non-deleted salers of the current tenant, most recent shift first;
            // LastShiftTime is stamped by UpdateUserSign on sign-out.
            return Orm.Select<UserAccountEntity>()
                .Where(it => it.IsDeleted == false)
                .Where(it => it.State == true)
                .Where(it => it.IsSaler == true)
                .Where(it => it.TenantId == SystemContext.TenantId)
                .OrderByDescending(it => it.LastShiftTime)
                .ToList<UserAccountDto>();
                }

        /// <summary>
        /// 获取用户缓存
        /// </summary>
        /// <param name="input">BaseParam</param>
        /// <returns>List<UserAccountDto></returns>
        public List<UserAccountDto> GetUserCacheList(BaseParam input)
            {
            // Applies no filter beyond the tenant, so deleted and disabled accounts are included.
            return Orm.Select<UserAccountEntity>().UseTenant(input).ToList<UserAccountDto>();
            }

        /// <summary>
        /// 删除用户账户（软删除）
        /// </summary>
        /// <param name="input">DeleteUserAccountParam</param>
        /// <returns>是否成功</returns>
        public bool DeleteUserAccount(DeleteUserAccountParam input)
        {
            if (input == null || input.Id == Guid.Empty)
            {
                throw new Exception("DeleteUserAccount Error: 无效的用户ID！");
          }
          // The system-user check runs before the update, so a protected account throws instead of
          // being marked deleted.
          EnsureNotSystemUser(input, input.Id, "删除");
          // Soft delete only sets IsDeleted. The method returns false when no row with that Id
          // exists in the tenant.
          var result = Orm.Update<UserAccountEntity>()
              .Set(x => x.IsDeleted, true)
              .UseTenant(input)
              .Where(x => x.Id == input.Id)
              .WithTransaction(ActiveTransaction)
              .ExecuteAffrows() > 0;
          return result;
      }

        /// <summary>
        /// 切换用户状态（启用/停用）
        /// </summary>
        /// <param name="input">ToggleUserStateParam</param>
        /// <returns>是否成功</returns>
        public bool ToggleUserState(ToggleUserStateParam input)
        {
            if (input == null || input.Id == Guid.Empty)
            {
                throw new Exception("ToggleUserState Error: 无效的用户ID！");
            }
            // Only setting a state other than true is guarded, so a system user can still be
            // re-enabled.
            if (input.State != true)
            {
                EnsureNotSystemUser(input, input.Id, "停用");
            }
            var result = Orm.Update<UserAccountEntity>()
                .Set(x => x.State, input.State)
                .UseTenant(input)
                .Where(x => x.Id == input.Id)
                .WithTransaction(ActiveTransaction)
                .ExecuteAffrows() > 0;
            return result;
        }

        /// <summary>
        /// 重置用户密码
        /// </summary>
        /// <param name="input">ResetUserPasswordParam</param>
        /// <returns>是否成功</returns>
        public bool ResetUserPassword(ResetUserPasswordParam input)
        {
            if (input == null || input.Id == Guid.Empty)
            {
                throw new Exception("ResetUserPassword Error: 无效的用户ID！");
            }
            EnsureNotSystemUser(input, input.Id, "重置密码");
            // An empty NewPassword falls back to a fixed stored value; the value is written as
            // given.
            var defaultPassword = string.IsNullOrEmpty(input.NewPassword) ? "4D24A55F3F551949F51CAD0618ABEA53" : input.NewPassword;
            var result = Orm.Update<UserAccountEntity>()
                .Set(x => x.Password, defaultPassword)
                .UseTenant(input)
                .Where(x => x.Id == input.Id)
                .WithTransaction(ActiveTransaction)
                .ExecuteAffrows() > 0;
            return result;
        }

        /// <summary>
        /// Looks up the account within the input's tenant. When none is found it returns without
        /// error, and the following update then affects no rows.
        /// </summary>
        private void EnsureNotSystemUser(BaseParam input, Guid userId, string actionName)
      {
          var user = Orm.Select<UserAccountEntity>()
              .UseTenant(input)
              .Where(x => x.Id == userId)
              .First();
          // Throws InvalidOperationException naming the account and the attempted action.
          if (user != null && user.IsSystemUser)
          {
              throw new InvalidOperationException($"系统管理员账号「{user.UserName}」不允许{actionName}！");
          }
      }
        /// <summary>
        /// 根据ID获取用户
        /// </summary>
        /// <param name="id">用户ID</param>
        /// <returns>UserAccountEntity</returns>
        public UserAccountEntity GetUserById(Guid id, string tenantId)
        {
            // Does not filter on IsDeleted, so soft-deleted accounts are returned too; the result
            // is null when nothing matches.
            var user = Orm.Select<UserAccountEntity>()
                         .Where(x => x.Id == id && x.TenantId == tenantId)
                         .First();
            return user;
        }

        /// <summary>
        /// 保存用户（新增或更新）
        /// </summary>
        /// <param name="entity">用户实体</param>
        public void SaveUser(UserAccountEntity entity, string tenantId)
        {
            // A non-empty Id means update. CreationTime, CreatorId, TenantId and Password keep
            // their stored values, and the tenantId argument is not used on this path.
            if (entity.Id != Guid.Empty)
            {
                entity.LastModificationTime = DateTime.Now;
                Orm.Update<UserAccountEntity>()
                    .SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId, x.Password })
                    .WithTransaction(ActiveTransaction)
                    .ExecuteAffrows();
            }
            else
            {
                // On insert the tenant and creation time are set here, overwriting whatever the
                // entity carried.
                entity.TenantId = tenantId;
                entity.CreationTime = DateTime.Now;
                Orm.Insert(entity)
                  .WithTransaction(ActiveTransaction)
                  .ExecuteAffrows();
            }
        }

        /// <summary>
        /// 获取当前用户信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <returns>UserAccountEntity</returns>
        public UserAccountEntity GetCurrentUser(Guid userId, string tenantId)
        {
            var user = Orm.Select<UserAccountEntity>()
                         .Where(x => x.TenantId == tenantId && x.Id == userId)
                         .First();
            return user;
        }

        /// <summary>
        /// 更新用户签名信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="isSignIn">是否签入</param>
        /// <param name="signNo">签名号</param>
        public void UpdateUserSign(Guid userId, bool isSignIn, string signNo)
        {
            // Filters by Id only, with no tenant condition.
            var update = Orm.Update<UserAccountEntity>().Where(x => x.Id == userId);
            if (isSignIn)
            {
                // Sign-in stores the sign number and its time as text in "yyyy-MM-dd HH:mm:ss"
                // form.
                update.Set(x => x.SignNo, signNo)
                      .Set(x => x.SignNoUsefulTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // Sign-out clears the sign number and stamps LastShiftTime, which drives the
                // cashier ordering.
                update.Set(x => x.SignNo, "")
                      .Set(x => x.LastShiftTime, DateTime.Now);
            }
            // The Set calls above are applied to this same update builder before it runs in the
            // active transaction.
            update.WithTransaction(ActiveTransaction)
                  .ExecuteAffrows();
        }
    }
}
