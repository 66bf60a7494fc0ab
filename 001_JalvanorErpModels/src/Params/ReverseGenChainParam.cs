/*
 * Bundles the times and people for two stages: purchase-in, then takeover. The FreeSql attribute
 * with DisableSyncStructure = true stops FreeSql from syncing a table structure for this class.
 * Both order times default to midnight of the day the object is built. Every id and name defaults
 * to an empty string rather than null.
 */
using System;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// ReverseGenChain SP 参数包
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class ReverseGenChainParam
    {
        // 采购入库
        public DateTime PurchaseOrderTime { get; set; } = System.DateTime.Now.Date;
        public string PurchaserId { get; set; } = string.Empty;
        public string PurchaserName { get; set; } = string.Empty;
        public string PurchaseAuditorId { get; set; } = string.Empty;
        public string PurchaseAuditorName { get; set; } = string.Empty;

        // 验收
        public DateTime TakeoverOrderTime { get; set; } = System.DateTime.Now.Date;
        public string TakeoverId { get; set; } = string.Empty;
        public string TakeoverName { get; set; } = string.Empty;
        public string RePsnId { get; set; } = string.Empty;
        public string RePsnName { get; set; } = string.Empty;
        public string TakeoverAuditorId { get; set; } = string.Empty;
        public string TakeoverAuditorName { get; set; } = string.Empty;
    }
}
