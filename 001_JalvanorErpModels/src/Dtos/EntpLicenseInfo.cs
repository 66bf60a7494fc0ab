using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 许可证信息
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class EntpLicenseInfo : BaseDto
    {
        /// <summary>
        /// 租户Id
        /// </summary>
        public override string TenantId { get; set; } = string.Empty;

        /// <summary>
        /// Admin侧企业唯一Id
        /// </summary>
        [Description("Admin侧企业唯一Id")]
        public string EntpInfoId { get; set; } = string.Empty;

        /// <summary>
        /// 管理人员手机号码
        /// </summary>
        [Description("管理人员手机号码")]
        public string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// 企业名称
        /// </summary>
        [Description("企业名称")]
        public string EntpName { get; set; } = string.Empty;

        /// <summary>
        /// 授权截止时间
        /// </summary>
        [Description("授权截止时间")]
        public DateTime LicenDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 经营许可证号
        /// </summary>
        [Description("经营许可证号")]
        public string License { get; set; } = string.Empty;

        /// <summary>
        /// 许可证批准日期
        /// </summary>
        [Description("许可证批准日期")]
        public DateTime? LicenseApproveDate { get; set; } = null;

        /// <summary>
        /// 许可证有效期
        /// </summary>
        [Description("许可证有效期")]
        public DateTime? LicenseUsefulDate { get; set; } = null;

        /// <summary>
        /// 企业名称(精简)
        /// </summary>
        [Description("企业名称(精简)")]
        public string EntpNameSimple { get; set; } = string.Empty;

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
        /// 租户全局 OpenApi 密钥
        /// </summary>
        public string TenantApiSecret { get; set; } = string.Empty;

        /// <summary>
        /// 租户全局 OpenApi 密钥版本
        /// </summary>
        public int TenantApiSecretVersion { get; set; } = 1;
    }
}
