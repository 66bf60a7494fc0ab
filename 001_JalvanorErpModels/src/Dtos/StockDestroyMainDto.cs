/*
 * Header of a stock destruction order. It extends the audited trade-header base with the total
 * destroyed amount, the store manager, the witness, the reason, method and location of
 * destruction, a remark and a source tag. Only the ids of the store manager and the witness are
 * stored; their names are not mapped to columns.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class StockDestroyMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// Overridden so that every new header starts as XH without the caller setting it.
        /// </summary>
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.XH;
        /// <summary>
        /// A plain stored value; it is not derived from the detail rows' TotalAmt when read.
        /// </summary>
        [Description("合计销毁金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 库管员Id
        /// </summary>
        [Description("库管员Id")]
        public string StoreManagerId { get; set; } = string.Empty;

        /// <summary>
        /// 库管员
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("库管员")]
        public string StoreManagerName { get; set; } = string.Empty;

        /// <summary>
        /// 销毁原因
        /// </summary>
        [Description("销毁原因")]
        public string DestroyReason { get; set; } = string.Empty;

        /// <summary>
        /// 销毁方式
        /// </summary>
        [Description("销毁方式")]
        public string DestroyMethod { get; set; } = string.Empty;

        /// <summary>
        /// 销毁地点
        /// </summary>
        [Description("销毁地点")]
        public string DestroyLocation { get; set; } = string.Empty;

        /// <summary>
        /// 监督人Id
        /// </summary>
        [Description("监督人Id")]
        public string WitnessId { get; set; } = string.Empty;
        /// <summary>
        /// 监督人
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("监督人")]
        public string WitnessName { get; set; } = string.Empty;

        /// <summary>
        /// Order-level free text, kept apart from each detail row's DetailReason.
        /// </summary>
        [Description("订单备注")]
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// 来源标识。SY=首营销毁单（用户拒绝入厂价后系统自动生成，不可撤销）。
        /// </summary>
        [Description("来源标识")]
        public string SourceTag { get; set; } = string.Empty;
    }
}
