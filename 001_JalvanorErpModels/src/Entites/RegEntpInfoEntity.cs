/*
 * Maps one tenant's enterprise registration record onto the qwx_sys_reg_entpinfo table through
 * FreeSql attributes, extending BaseEntity. It holds the admin-side enterprise link, the manager's
 * mobile number and a verification code with its expiry, licence and address details, registration
 * status, API secret and licence key metadata, the bound service provider, and the
 * medical-insurance and trace-code service end times. Nearly every column is nullable and every
 * string starts empty, so a new instance already has a value in each field.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 租户注册信息
    /// </summary>
    [Description("企业注册信息")]
    [Table(Name = "qwx_sys_reg_entpinfo")]
    public class RegEntpInfoEntity : BaseEntity
    {
        /// <summary>
        /// 直营绑定标记(特权)
        /// </summary>
        public const string PlatformDirectAgentId = "PLATFORM_DIRECT";
        /// <summary>
        /// Does nothing beyond the property initialisers, which leave every string empty, Id at
        /// Guid.Empty and TenantApiSecretVersion at 1.
        /// </summary>
        public RegEntpInfoEntity()
        {

        }

        /// <summary>
        /// Overrides the base Id so it is stored as a varchar(36) string and is marked as not the
        /// primary key. New instances keep Guid.Empty until a value is assigned, so two unsaved
        /// records carry the same Id.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = false, IsNullable = true)]
        public override Guid Id { get; set; } = Guid.Empty;


        [Description("Admin侧企业唯一Id")]
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public virtual string EntpInfoId { get; set; } = string.Empty;

        [Description("管理人员手机号码")]
        [Column(DbType = "varchar(20)", IsNullable = false)]
        public virtual string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// Stored as varchar(10), so an issued code can be at most ten characters long; its expiry
        /// is kept separately in VerifyCodeUsefulTime.
        /// </summary>
        [Description("验证码")]
        [Column(DbType = "varchar(10)", IsNullable = true)]        
        public virtual string VerifyCode { get; set; } = string.Empty;


        /// <summary>
        /// Set in code when the verification code is issued and stored as given.
        /// </summary>
        [Description("验证码有效期")]
        [Column(IsNullable = true)]
        public virtual DateTime? VerifyCodeUsefulTime { get; set; }


        [Description("企业名称")]
        [Column(DbType = "varchar(128)", IsNullable = true)]       
        public string EntpName { get; set; } = string.Empty;

        [Description("经营许可证号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string License { get; set; } = string.Empty;

        [Description("企业名称(精简)")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string EntpNameSimple { get; set; } = string.Empty;

        [Description("统一社会信用代码")]
        [Column(DbType = "varchar(32)", IsNullable = true)]        
        public string SocialCreditCode { get; set; } = string.Empty;

        [Description("企业注册地址")]
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string RegAddress { get; set; } = string.Empty;

        [Description("企业注册地-省")]
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string RegAddressProvince { get; set; } = string.Empty;

        [Description("企业注册地-市")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string RegAddressCity { get; set; } = string.Empty;

        [Description("企业注册地-区")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string RegAddressArea { get; set; } = string.Empty;

        [Description("企业注册地-行政编码")]
        [Column(DbType = "varchar(16)", IsNullable = true)]
        public string RegAddressAreaCode { get; set; } = string.Empty;

        [Description("企业法人代表")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string LegalRepresentative { get; set; } = string.Empty;

        [Description("企业负责人")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string Manager { get; set; } = string.Empty;

        [Description("企业质量负责人")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string QualityManager { get; set; } = string.Empty;

        [Description("企业经营方式")]
        [Column(DbType = "varchar(32)", IsNullable = true)]        
        public string OperateMode { get; set; } = string.Empty;

        [Description("联系人")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string ContactPerson { get; set; } = string.Empty;

        [Description("联系电话")]
        [Column(DbType = "varchar(18)", IsNullable = true)]        
        public string ContactPersonPhone { get; set; } = string.Empty;

        [Description("经营范围")]
        [Column(DbType = "text", IsNullable = true)]        
        public string BusinessScope { get; set; } = string.Empty;

        /// <summary>
        /// Non-nullable int that is 0 on a new instance; this class gives no names to its values.
        /// </summary>
        [Description("注册状态")]
        [Column(IsNullable = false)]
        public int RegStatus { get; set; }

        /// <summary>
        /// ServerTime = DateTimeKind.Local has FreeSql write the database server's local time into
        /// this column on insert instead of the value set in code.
        /// </summary>
        [Description("注册完成时间")]
        [Column(ServerTime = DateTimeKind.Local, IsNullable = true)]
        public virtual DateTime? RegCompletedTime { get; set; }

        [Description("授权文件内容")]
        [Column(DbType = "text", IsNullable = true)]        
        public string LicenseFileContent { get; set; } = string.Empty;

        /// <summary>
        /// LicenseApproveDate, LicenseUsefulDate and LicenseEndDate are plain datetime columns that
        /// stay null until set; this class enforces no order between them.
        /// </summary>
        [Description("许可证批准日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LicenseApproveDate { get; set; }

        [Description("许可证有效期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LicenseUsefulDate { get; set; }

        [Description("授权截止时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LicenseEndDate { get; set; }

        /// <summary>
        /// The class has no column for the plain secret, only this encrypted text of up to 1024
        /// characters; the version beside it starts at 1 on a new instance.
        /// </summary>
        [Description("租户API签名密钥(DPAPI加密)")]
        [Column(DbType = "varchar(1024)", IsNullable = true)]        
        public string TenantApiSecretEncrypted { get; set; } = string.Empty;

        [Description("TenantApiSecret版本号")]
        [Column(IsNullable = true)]        
        public int TenantApiSecretVersion { get; set; } = 1;

        [Description("机器指纹")]
        [Column(DbType = "varchar(128)", IsNullable = true)]        
        public string DeviceFingerprint { get; set; } = string.Empty;

        /// <summary>
        /// LicenseKid and LicenseJti are free strings of up to 32 and 64 characters; nothing here
        /// checks their format.
        /// </summary>
        [Description("License签名密钥版本")]
        [Column(DbType = "varchar(32)", IsNullable = true)]        
        public string LicenseKid { get; set; } = string.Empty;

        [Description("License唯一id")]
        [Column(DbType = "varchar(64)", IsNullable = true)]        
        public string LicenseJti { get; set; } = string.Empty;

        /// <summary>
        /// AgentId is capped at 36 characters, so the PlatformDirectAgentId constant
        /// ("PLATFORM_DIRECT", 15 characters) fits within it.
        /// </summary>
        [Description("绑定服务商Id")]
        [Column(DbType = "varchar(36)", IsNullable = true)]        
        public string AgentId { get; set; } = string.Empty;

        [Description("绑定服务商名称")]
        [Column(DbType = "varchar(128)", IsNullable = true)]        
        public string AgentName { get; set; } = string.Empty;

        /// <summary>
        /// Paired with YBEndTime in the same way IsTraceCode is paired with TraceCodeEndTime; as a
        /// non-nullable bool it reads false until set.
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsFixedMedical { get; set; }

        [Description("医保服务结束时间")]
        [Column(ServerTime = DateTimeKind.Local, IsNullable = true)]
        public DateTime? YBEndTime { get; set; }

        [Column(IsNullable = true)]        
        public bool IsTraceCode { get; set; }

        [Description("追溯码服务结束时间")]
        [Column(ServerTime = DateTimeKind.Local, IsNullable = true)]
        public DateTime? TraceCodeEndTime { get; set; }

        /// <summary>
        /// Plain datetime column with no ServerTime setting, so it holds whatever value code
        /// assigns.
        /// </summary>
        [Description("最近一次成功联网时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LastSeenOnline { get; set; }
    }
}
