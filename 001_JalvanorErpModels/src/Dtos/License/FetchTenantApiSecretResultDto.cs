namespace Jalvanor.Erp.Models.Dtos.License
{
    /// <summary>
    /// 取 API secret 结果
    /// </summary>
    public class FetchTenantApiSecretResultDto
    {
        /// <summary>商户专属密钥</summary>
        public string TenantApiSecret { get; set; } = string.Empty;

        /// <summary>版本号，默认 1</summary>
        public int Version { get; set; } = 1;
    }
}
