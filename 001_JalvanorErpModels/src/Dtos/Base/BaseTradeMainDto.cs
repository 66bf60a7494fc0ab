/*
 * Trade document header that adds a stored SupplierId and a SupplierName. SupplierName is excluded
 * from column mapping, so it must be filled separately.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos.Base
{
    [Table( DisableSyncStructure = true)]
    public class BaseTradeMainDto : BaseOrderMainDto, ISupplierDetail
    {
        /// <summary>
        /// 供应商Id
        /// </summary>
        [Description("供应商Id")]
        public virtual string SupplierId { get; set; }


        /// <summary>
        /// 供应商名称
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("供应商名称")]
        public virtual string SupplierName { get; set; }
    }
}
