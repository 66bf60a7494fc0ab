using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建供应商参数模型
    /// </summary>
    public class CreateSupplierParam : BaseParam
    {
        /// <summary>
        /// 供应商信息
        /// </summary>
        public SupplierDto Supplier { get; set; }
    }
}
