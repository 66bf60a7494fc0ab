namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 许可证请求参数(数据交换平台固定只有租户Id)
    /// </summary>
    public class EntpLicenseRequest
    {
        /// <summary>
        /// 租户Id
        /// </summary>
        public string TenantId { get; set; } = string.Empty;
    }
}
