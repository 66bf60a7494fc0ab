using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// CRL 文档（被吊销列表）
    /// </summary>
    public class CrlDto
    {
        /// <summary>CRL 摘要；客户端用它判断 CRL 是否变化</summary>
        public string Digest { get; set; } = string.Empty;

        /// <summary>被吊销条目列表</summary>
        public List<CrlEntryDto> Entries { get; set; } = new List<CrlEntryDto>();

        /// <summary>服务端生成 CRL 的时间（UTC）</summary>
        public DateTime GeneratedAt { get; set; }
    }

    /// <summary>
    /// CRL 里一条记录
    /// </summary>
    public class CrlEntryDto
    {
        /// <summary>被吊销的 License 唯一 ID</summary>
        public string Jti { get; set; } = string.Empty;

        /// <summary>原 License 的 TenantId（冗余，便于客户端对账）</summary>
        public string TenantId { get; set; } = string.Empty;

        /// <summary>吊销时间（服务端 UTC）</summary>
        public DateTime RevokedAt { get; set; }

        /// <summary>吊销原因（"客户要求退款" / "升级版替换"...）</summary>
        public string Reason { get; set; } = string.Empty;
    }
}
