/*
 * Carries one bulk batch-journal request: a single TenantId and UserId stand for every item in
 * BatchJournals, and each item names a goods batch and the typed order that changed it.
 */
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 批次商品流水的批量处理请求：同一租户、同一操作人的一组批次流水项。
    /// </summary>
    public class BatchGoodsJournalBatchProcessingDto
    {
        public string TenantId { get; set; }

        public Guid UserId { get; set; }

        /// <summary>
        /// Starts as an empty list, so items can be added at once; it is null only if something
        /// assigns null.
        /// </summary>
        public List<BatchGoodsJournalItemDto> BatchJournals { get; set; } = new List<BatchGoodsJournalItemDto>();
    }

    /// <summary>
    /// 一条批次流水：哪张单据（类型、单号）改动了哪个商品批次。
    /// </summary>
    public class BatchGoodsJournalItemDto
    {
        public string GoodsCode { get; set; }

        public string BatchNo { get; set; }

        public OrderType OrderType { get; set; }

        public string OrderNo { get; set; }
    }
}
