/*
 * Certificate kinds numbered 0 to 4; the default value 0 is 居民身份证.
 */
namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 证件类型
    /// </summary>
    public enum CertType
    {
        居民身份证 = 0,
        社会保障卡 = 1,
        护照 = 2,
        军官证 = 3,
        其他证件 = 4
    }
}
