using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// 激活结果（也是心跳接口拉新版 License 时的返回体）
    /// </summary>
    public class ActivateResultDto
    {
        /// <summary>License 原文 base64url(header.payload.signature)</summary>
        public string License { get; set; } = string.Empty;

        /// <summary>签名使用的公钥 kid</summary>
        public string Kid { get; set; } = string.Empty;

        /// <summary>License 唯一 ID</summary>
        public string Jti { get; set; } = string.Empty;

        /// <summary>授权给的租户 ID</summary>
        public string TenantId { get; set; } = string.Empty;

        /// <summary>药店/商户标识（用于定价系统 EntpInfoId）；历史授权可能为空</summary>
        public string EntpInfoId { get; set; } = string.Empty;

        /// <summary>产品名称，如"小翅膀零售版"</summary>
        public string ProductName { get; set; } = string.Empty;

        /// <summary>授权到期时间</summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>已授予的功能模块清单</summary>
        public List<string> Features { get; set; } = new List<string>();

        /// <summary>代理商 ID（手机客户端用这个区分调哪个运维域名）</summary>
        public string AgentId { get; set; } = string.Empty;

        /// <summary>商户所属代理商名称</summary>
        public string AgentName { get; set; } = string.Empty;

        /// <summary>代理商系统级公告（用于换号提示，无需登录查代理商）</summary>
        public string AgentNotice { get; set; } = string.Empty;

        /// <summary>
        /// 本商户专属 API secret 的当前版本（初始生成为 1，每次重置 +1）
        /// 用于三方对接；客户端侧随激活/心跳下传，本地缓存即可
        /// </summary>
        public int TenantApiSecretVersion { get; set; } = 1;

        /// <summary>
        /// 本商户专属 API secret（HMAC 三方对接用）
        /// 调用方拿到之后写进 appsettings.json 即可
        /// </summary>
        public string TenantApiSecret { get; set; } = string.Empty;
    }
}
