using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Goods master search by code, name, barcode, registration number, factory and approval
    /// number. Every filter is nullable, and unused ones stay null.
    /// </summary>
    public class SearchGoodsBaseinfoParam : BaseGetParam
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string? GoodCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string? GoodName { get; set; }

        /// <summary>
        /// 条形码
        /// </summary>
        public string? GoodBarCode { get; set; }

        /// <summary>
        /// 登记证号
        /// </summary>
        public string? DoCode { get; set; }

        /// <summary>
        /// 厂家
        /// </summary>
        public string? Factory { get; set; }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string? AprvNo { get; set; }
    }
}
