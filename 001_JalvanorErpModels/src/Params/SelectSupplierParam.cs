using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 选择供应商参数（确认选择哪些供应商的报价）
    /// </summary>
    public class SelectSupplierParam : BaseParam
    {
        /// <summary>
        /// 询价单号
        /// </summary>
        public string? OrderNo { get; set; }

        /// <summary>
        /// 选择的供应商列表（商品-供应商配对）
        /// </summary>
        public List<RfqSupplierSelection> Selections { get; set; } = new();
    }
}
