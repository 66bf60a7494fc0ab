using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Lookup by barcode, names and packaging fields.
    /// </summary>
    public class GetGoodsBaseinfoParam : BaseGetParam
    {
        /// <summary>
        /// 国际条码
        /// </summary>
        public string DICode { get; set; }

        /// <summary>
        /// 商品名
        /// </summary>
        public string GoodName { get; set; }

        /// <summary>
        /// 产品名
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 换算比值
        /// </summary>
        public int PackageQty { get; set; }

        /// <summary>
        /// 价格倍数
        /// </summary>
        public int? PackageLevel { get; set; }

        /// <summary>
        /// 制剂单位
        /// </summary>
        public string MinPrepUnit { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 批准文号
        /// </summary>
        public string Aprvno { get; set; } = string.Empty;

        /// <summary>
        /// 包装单位单位
        /// </summary>
        public string Unit { get; set; } = string.Empty;
    }
}
