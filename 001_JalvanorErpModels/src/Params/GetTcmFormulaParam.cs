using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 中药方剂查询参数
    /// </summary>
    public class GetTcmFormulaParam : BaseGetParam
    {
        /// <summary>方剂名称</summary>
        public string FormulaName { get; set; } = string.Empty;

        /// <summary>购买人姓名</summary>
        public string BuyerName { get; set; } = string.Empty;

        /// <summary>会员ID</summary>
        public string MemberId { get; set; } = string.Empty;
    }
}
