using System;

namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// 单条公钥
    /// 客户端持久化到 APP 目录，后续激活/心跳直接用 kid 找公钥验签
    /// </summary>
    public class PublicKeyDto
    {
        /// <summary>公钥编号（"k1" "k2"……）</summary>
        public string Kid { get; set; } = string.Empty;

        /// <summary>签名算法，默认 "RS256"</summary>
        public string Algorithm { get; set; } = "RS256";

        /// <summary>完整 PEM（含 BEGIN/END 头）</summary>
        public string Pem { get; set; } = string.Empty;

        /// <summary>密钥状态：active = 正常使用 / retired = 已弃用但旧授权码仍可验</summary>
        public string Status { get; set; } = "active";

        /// <summary>生效时间</summary>
        public DateTime ValidFrom { get; set; }

        /// <summary>过期时间</summary>
        public DateTime? ValidUntil { get; set; }
    }

    /// <summary>
    /// 公钥包装
    /// 客户端最简流程：拉一次缓存 → kid 查 pem → 用 pem 解 → 拼签名字节验签
    /// </summary>
    public class PublicKeyBundleDto
    {
        /// <summary>
        /// 托管公钥列表（含 active + retired + revoked）。
        /// retired 公钥绝不能从列表里删：删除会导致旧授权包 kid 查不到公钥，离线续期直接失败。
        /// </summary>
        public System.Collections.Generic.List<PublicKeyDto> Keys { get; set; } = new System.Collections.Generic.List<PublicKeyDto>();
    }
}
