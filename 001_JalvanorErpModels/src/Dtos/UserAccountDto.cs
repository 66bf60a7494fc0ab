/*
 * Holds one user account: identity and login fields, profile details, role and permission
 * assignments, insurance sign-in and pharmacist data, mobile sign-in settings and the last shift
 * time. It is a data-only type. FreeSql does not sync a table structure from it, and RoleNames is
 * excluded from column mapping.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class UserAccountDto : BaseDto
    {
        /// <summary>
        /// Overrides the base Id, so every constructed instance gets a fresh random Guid. Any value
        /// assigned afterwards, such as one loaded from storage, replaces it.
        /// </summary>
        public override Guid Id { get; set; } = Guid.NewGuid();

        [Description("用户编码")]
        public string UserCode { get; set; } = string.Empty;
        [Description("用户名称")]
        public string UserName { get; set; } = string.Empty;
        [Description("登录名")]
        public string LoginName { get; set; } = string.Empty;
        [Description("密码")]
        public string Password { get; set; } = string.Empty;
        [Description("性别")]
        public int Sex { get; set; } = 1;
        [Description("出生日期")]
        public DateTime Birthday { get; set; }
        public string UserType { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string IDCardNo { get; set; } = string.Empty;
        public string School { get; set; } = string.Empty;
        public string Major { get; set; } = string.Empty;
        public string Qualification { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// IsManagement, IsSaler and State below all default to true. A new account is therefore
        /// enabled with both flags on unless they are set otherwise.
        /// </summary>
        public bool IsManagement { get; set; } = true;
        public bool IsSaler { get; set; } = true;
        public DateTime EntryTime { get; set; }
        public int MaritalStatus { get; set; }
        [Description("是否系统管理员")]
        public bool IsSystemUser { get; set; }
        [Description("状态")]
        public bool State { get; set; } = true;
        public DateTime TokenUsefulTime { get; set; }
        public string Token { get; set; } = string.Empty;
        /// <summary>
        /// Role and permission ids are each held as a single string whose format is not defined in
        /// this class. RoleNames below is not mapped, so it is never loaded or saved.
        /// </summary>
        [Description("关联角色")]
        public string RoleIds { get; set; } = string.Empty;
        [Description("额外权限")]
        public string PermissionIds { get; set; } = string.Empty;
        [Column(IsIgnore = true)]
        public string RoleNames { get; set; } = string.Empty;
        [Description("医保签到号")]
        public string SignNo { get; set; }
        /// <summary>
        /// Stored as text rather than as a DateTime, so any expiry check needs parsing first.
        /// </summary>
        [Description("医保签到号有效期")]
        public string SignNoUsefulTime { get; set; }
        public int IsDoctor { get; set; } = 0;

        [Description("医保药师代码")]
        public string YBPharmacistCode { get; set; }
        [Description("医保药师注册证号")]
        public string PharmacistRegistNo { get; set; }
        [Description("移动端PIN码")]
        public string MobilePin { get; set; } = string.Empty;
        [Description("移动端TOTP密钥")]
        public string TotpSecret { get; set; } = string.Empty;
        [Description("移动端设备ID")]
        public string MobileDeviceId { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so null stands apart from any real time value.
        /// </summary>
        [Description("上次交班时间")]
        public DateTime? LastShiftTime { get; set; }
    }
}
