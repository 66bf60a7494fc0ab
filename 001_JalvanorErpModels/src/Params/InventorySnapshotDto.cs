/*
 * Row shape for a frozen stock snapshot: good, optional batch, split-unit flag, quantity and cost
 * at freeze time. ThawedAt stays null until the snapshot is thawed.
 */
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点冻结快照DTO
    /// </summary>
    public class InventorySnapshotDto
    {
        public Guid Id { get; set; }
        public string OrderNo { get; set; } = string.Empty;
        public string GoodCode { get; set; } = string.Empty;
        public string? BatchNo { get; set; }
        public bool IsChaiLing { get; set; }
        public int SnapshotQty { get; set; }
        public decimal SnapshotCost { get; set; }
        public DateTime FrozenAt { get; set; }
        public DateTime? ThawedAt { get; set; }
    }
}
