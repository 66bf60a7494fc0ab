/*
 * Supplier query filters. The nullable IsSynced has three states: null, true and false.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetSupplierParam : BaseGetParam
    {
        public string? SupplierId { get; set; }

        /// <summary>
        /// 是否已同步 RefEntId（为空不筛选）
        /// </summary>
        public bool? IsSynced { get; set; }
    }
}
