using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 询价单查询参数
    /// </summary>
    public class GetRfqListParam : BaseGetParam
    {
        /// <summary>
        /// 单号关键字（模糊匹配）
        /// </summary>
        public string? OrderNo { get; set; }
    }
}
