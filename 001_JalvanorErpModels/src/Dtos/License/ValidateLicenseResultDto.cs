using System;

namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// 验证结果
    /// </summary>
    public class ValidateLicenseResultDto
    {
        /// <summary>是否有效（未被吊销 + 在有效期内）</summary>
        public bool IsValid { get; set; }

        /// <summary>是否已被吊销</summary>
        public bool IsRevoked { get; set; }

        /// <summary>拒绝原因（IsValid=false 时填）</summary>
        public string Reason { get; set; } = string.Empty;

        /// <summary>在有效期内时填的过期时间</summary>
        public DateTime? ExpiresAt { get; set; }
    }
}
