/*
 * InoutsaleCommon equals Retail, so both names parse to 1 and cannot be told apart.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 追溯上传接口
    /// </summary>
    public enum TraceUploadApi
    {
        None = 0,
        Retail = 1,
        InOutBill = 2,
        /// <summary>零售上传接口（同 Retail）</summary>
        InoutsaleCommon = Retail
    }
}
