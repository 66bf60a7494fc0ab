using System;

namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// 心跳结果
    /// </summary>
    public class HeartbeatResultDto
    {
        /// <summary>服务端当前 CRL 摘要（用于客户端对比是否变化）</summary>
        public string CrlDigest { get; set; } = string.Empty;

        /// <summary>is_revoked=1 时填给客户端显示</summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>服务端时间 UTC；客户端可以做 ±24h 检测</summary>
        public DateTime ServerTime { get; set; }

        /// <summary>
        /// 仅在换新授权码时非 null；
        /// 客户端收到后必须重新运行签验 + 入库 + 重算机器码
        /// </summary>
        public ActivateResultDto UpdatedLicense { get; set; }
    }
}
