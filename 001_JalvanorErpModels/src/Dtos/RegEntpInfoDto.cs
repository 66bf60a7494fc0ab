using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 机构端授权Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RegEntpInfoDto : BaseDto
    {
        /// <summary>
        /// Overrides the base Id so that a new instance starts at Guid.Empty rather than any value
        /// BaseDto might assign. Code that needs a real Id must set it before the object is used as
        /// a key. The class is marked DisableSyncStructure, so FreeSql does not create or alter a
        /// table from it. The attribute and Description texts describe fields only and do not
        /// affect mapping.
        /// </summary>
        public override Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Admin侧企业唯一Id
        /// </summary>
        [Description("Admin侧企业唯一Id")]
        public string EntpInfoId { get; set; } = string.Empty;

        /// <summary>
        /// 管理人员手机号码
        /// </summary>
        [Description("管理人员手机号码")]
        public virtual string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// 验证码
        /// </summary>
        [Description("验证码")]
        public virtual string VerifyCode { get; set; } = string.Empty;

        /// <summary>
        /// 验证码有效期
        /// </summary>
        [Description("验证码有效期")]
        public virtual DateTime? VerifyCodeUsefulTime { get; set; }

        /// <summary>
        /// 企业名称
        /// </summary>
        [Description("企业名称")]
        public string EntpName { get; set; } = string.Empty;

        /// <summary>
        /// 经营许可证号
        /// </summary>
        [Description("经营许可证号")]
        public string License { get; set; } = string.Empty;


        /// <summary>
        /// 企业名称(精简)
        /// </summary>
        [Description("企业名称(精简)")]
        public string EntpNameSimple { get; set; } = string.Empty;


        //社会信用代码
        /// <summary>
        /// 统一社会信用代码
        /// </summary>
        [Description("统一社会信用代码")]
        public string SocialCreditCode { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地址
        /// </summary>
        [Description("企业注册地址")]
        public string RegAddress { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地-省
        /// </summary>
        [Description("企业注册地-省")]
        public string RegAddressProvince { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地-市
        /// </summary>
        [Description("企业注册地-市")]
        public string RegAddressCity { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地-区
        /// </summary>
        [Description("企业注册地-区")]
        public string RegAddressArea { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地-行政编码
        /// </summary>
        [Description("企业注册地-行政编码")]
        public string RegAddressAreaCode { get; set; } = string.Empty;

        /// <summary>
        /// 许可证批准日期
        /// </summary>
        [Description("许可证批准日期")]
        public DateTime? LicenseApproveDate { get; set; }

        /// <summary>
        /// 许可证有效期
        /// </summary>
        [Description("许可证有效期")]
        public DateTime? LicenseUsefulDate { get; set; }

        /// <summary>
        /// 授权截止时间
        /// </summary>
        [Description("授权截止时间")]
        public DateTime? LicenseEndDate { get; set; }

        /// <summary>
        /// 企业法人代表
        /// </summary>
        [Description("企业法人代表")]
        public string LegalRepresentative { get; set; } = string.Empty;

        /// <summary>
        /// 企业负责人
        /// </summary>
        [Description("企业负责人")]
        public string Manager { get; set; } = string.Empty;

        /// <summary>
        /// 企业质量负责人
        /// </summary>
        [Description("企业质量负责人")]
        public string QualityManager { get; set; } = string.Empty;

        /// <summary>
        /// 企业经营方式
        /// </summary>
        [Description("企业经营方式")]
        public string OperateMode { get; set; } = string.Empty;

        /// <summary>
        /// 联系人
        /// </summary>
        [Description("联系人")]
        public string ContactPerson { get; set; } = string.Empty;

        /// <summary>
        /// 联系电话
        /// </summary>
        [Description("联系电话")]
        public string ContactPersonPhone { get; set; } = string.Empty;

        /// <summary>
        /// 经营范围
        /// </summary>
        [Description("经营范围")]
        public string BusinessScope { get; set; } = string.Empty;

        /// <summary>
        /// 注册状态
        /// </summary>
        [Description("注册状态")]
        public int RegStatus { get; set; } = 0;

        /// <summary>
        /// 注册完成时间
        /// </summary>
        [Description("注册完成时间")]
        public DateTime? RegCompletedTime { get; set; }


        /// <summary>
        /// 授权文件内容
        /// </summary>
        [Description("授权文件内容")]
        public string LicenseFileContent { get; set; } = string.Empty;


        /// <summary>
        /// 租户API签名密钥(DPAPI加密)
        /// </summary>
        [Description("租户API签名密钥(DPAPI加密)")]
        public string TenantApiSecretEncrypted { get; set; } = string.Empty;
        /// <summary>
        /// TenantApiSecret版本号
        /// </summary>
        [Description("TenantApiSecret版本号")]
        public int TenantApiSecretVersion { get; set; } = 1;

        /// <summary>
        /// 机器指纹
        /// </summary>
        [Description("机器指纹")]
        public string DeviceFingerprint { get; set; } = string.Empty;
        /// <summary>
        /// License签名密钥版本
        /// </summary>
        [Description("License签名密钥版本")]
        public string LicenseKid { get; set; } = string.Empty;
        /// <summary>
        /// License唯一id
        /// </summary>
        [Description("License唯一id")]
        public string LicenseJti { get; set; } = string.Empty;

        /// <summary>
        /// 是否定点医药机构
        /// </summary>
        public bool IsFixedMedical { get; set; } = false;

        /// <summary>
        /// 医保服务结束时间
        /// </summary>
        [Description("医保服务结束时间")]
        public DateTime? YBEndTime { get; set; }

        /// <summary>
        /// 是否启用追溯码服务
        /// </summary>
        public bool IsTraceCode { get; set; } = false;
        /// <summary>
        /// 追溯码服务结束时间
        /// </summary>
        [Description("追溯码服务结束时间")]
        public DateTime? TraceCodeEndTime { get; set; }

        /// <summary>
        /// 绑定服务商Id
        /// </summary>
        [Description("绑定服务商Id")]
        public string AgentId { get; set; } = string.Empty;

        /// <summary>
        /// 绑定服务商名称
        /// </summary>
        [Description("绑定服务商名称")]
        public string AgentName { get; set; } = string.Empty;

        /// <summary>
        /// 最近一次成功联网时间(UTC)
        /// </summary>
        [Description("最近一次成功联网时间(UTC)")]
        public DateTime? LastSeenOnline { get; set; }

    }

}
