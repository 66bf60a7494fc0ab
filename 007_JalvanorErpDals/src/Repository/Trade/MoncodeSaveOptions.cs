using System;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// `IMoncodeRepositoryService.SaveAsync` 的写入选项。
    ///
    /// <para>
    /// 删除模式：
    /// <list type="bullet">
    ///   <item><c>None</c>    —— 不清理旧数据，仅用于"只新增/upsert"场景</item>
    ///   <item><c>ByOrderNo</c> —— 先按 Tenant + OrderNo + OrderType 清理，再写入</item>
    /// </list>
    /// </para>
    /// </summary>
    public sealed class MoncodeSaveOptions
    {
        /// <summary>租户编号（必填）</summary>
        public string TenantId { get; set; }

        /// <summary>关联单据编号（入库单号/出库单号/调拨单号）（必填）</summary>
        public string OrderNo { get; set; }

        /// <summary>订单方向（必填）</summary>
        public OrderType OrderType { get; set; }

        /// <summary>
        /// 操作时间（必填，通常传当前时间）。
        /// 写回到每条 Moncode.OrderTime，并作为状态同步的操作时间。
        /// </summary>
        public DateTime OperationTime { get; set; }

        /// <summary>清理策略</summary>
        public MoncodeDeleteMode DeleteMode { get; set; }

        /// <summary>是否在本次入库的同时写入追溯码映射表（默认否）</summary>
        public bool WriteMap { get; set; } = false;

        /// <summary>
        /// 写入到 Moncode.AuditStatus 的审核状态覆盖值（默认 null = 保持写入对象原值）：
        /// <list type="bullet">
        ///   <item>editInCommon / 非审核场景 → 不传（null）或传 <c>AuditStatus.Pending</c></item>
        ///   <item>OrderReview（审核通过）→ 传 <c>AuditStatus.Approved</c></item>
        ///   <item>OrderRefuse / SelectRevoke（驳回 / 撤销）→ 传 <c>AuditStatus.Rejected</c></item>
        /// </list>
        /// 业务层按订单当前的 <c>Order.AuditStatus</c> 传入对应值。
        /// </summary>
        public AuditStatus? ForceAuditStatus { get; set; }

        /// <summary>
        /// 是否把本次写入的码的最后操作同步到状态表（默认是）。
        /// </summary>
        public bool SyncStatus { get; set; } = true;
    }
}
