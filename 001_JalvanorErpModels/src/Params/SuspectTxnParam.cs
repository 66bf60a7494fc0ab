/*
 * SuspectTxnDto describes one transaction flagged on a count sheet: good, optional batch, time,
 * type, order number and quantity. DetectSuspectParam names the sheet and can narrow the search to
 * one good by code. A null GoodCode sets no such limit.
 */
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 疑似未入账流水查询结果
    /// </summary>
    public class SuspectTxnDto
    {
        public Guid InventoryId { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string? BatchNo { get; set; }
        public DateTime TxnTime { get; set; }
        public string TxnType { get; set; } = string.Empty;
        public string TxnOrderNo { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? Remark { get; set; }
    }

    /// <summary>
    /// 盘点核心版 · 疑似未入账探测参数
    /// </summary>
    public class DetectSuspectParam : BaseParam
    {
        [Description("盘点主单Id")]
        public Guid MainId { get; set; }

        [Description("指定商品(可选)")]
        public string? GoodCode { get; set; }
    }
}
