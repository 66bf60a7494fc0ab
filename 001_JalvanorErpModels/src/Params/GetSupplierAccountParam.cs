/*
 * Supplier account query that takes an exact Guid id, which may be null, and a name keyword that
 * defaults to an empty string rather than null.
 */
using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetSupplierAccountParam : BaseGetParam
    {
        /// <summary>
        /// 供应商ID（精确查询）
        /// </summary>
        public Guid? SupplierId { get; set; }

        /// <summary>
        /// 供应商名称（模糊搜索）
        /// </summary>
        public string SupplierKeyword { get; set; } = string.Empty;
    }
}
