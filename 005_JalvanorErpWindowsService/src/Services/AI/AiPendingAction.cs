/*
 * Models data-changing actions proposed by the model that must wait for user confirmation, plus an
 * in-process store keyed by Guid that keeps them alive across requests. Each action carries a
 * 30-minute expiry by default. Get marks an expired Pending action as Expired. TryTransition moves
 * a Pending, unexpired action to a target status while holding a lock on the action object.
 * RevertToPending returns a Confirmed action to Pending. AiActionSnapshot copies the fields shown
 * to the user, and the payload classes describe the JSON that a purchase-order action carries.
 */
using System.Collections.Concurrent;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// AI 待确认的变更型操作（ChatDbGpt「确认后再执行」模式）。
/// AI 通过插件「登记」一个操作，生成确认卡片发给用户；
/// 用户确认后再执行（而非由 AI 直接执行）。
/// </summary>
public class AiPendingAction
{
    /// <summary>操作唯一标识（GUID）。</summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>操作类型（决定确认后的执行路径）。</summary>
    public string ActionType { get; set; } = "";

    /// <summary>卡片标题。</summary>
    public string Title { get; set; } = "";

    /// <summary>卡片上展示的摘要行（供用户核对）。</summary>
    public List<string> SummaryLines { get; set; } = [];

    /// <summary>执行所需的原始参数（JSON，确认后反序列化用）。</summary>
    public string PayloadJson { get; set; } = "";

    /// <summary>发起操作的用户 Id。</summary>
    public string CreatorUserId { get; set; } = "";

    /// <summary>发起操作的租户。</summary>
    public string TenantId { get; set; } = "";

    /// <summary>创建时间。</summary>
    public DateTime CreatedTime { get; set; } = DateTime.Now;

    /// <summary>过期时间。</summary>
    public DateTime ExpiresTime { get; set; } = DateTime.Now.Add(AiPendingActionStore.DefaultTtl);

    /// <summary>金额（有金额的操作填写）。</summary>
    public decimal? Amount { get; set; }

    /// <summary>操作状态。</summary>
    public AiPendingActionStatus Status { get; set; }

    /// <summary>执行结果文本。</summary>
    public string? ResultMessage { get; set; }

    /// <summary>业务页面链接。</summary>
    public PageLink? ResultLink { get; set; }
}

/// <summary>
/// 待确认操作的快照。
/// </summary>
public class AiActionSnapshot
{
    /// <summary>
    /// Holds the display fields of AiPendingAction without payload, creator, tenant or times. From
    /// copies SummaryLines into a new list, so later edits to the action's list do not change the
    /// snapshot.
    /// </summary>
    public Guid Id { get; set; }
    public string ActionType { get; set; } = "";
    public string Title { get; set; } = "";
    public List<string> SummaryLines { get; set; } = [];
    public decimal? Amount { get; set; }
    public AiPendingActionStatus Status { get; set; }
    public string? ResultMessage { get; set; }
    public PageLink? ResultLink { get; set; }

    /// <summary>从待确认操作对象拍摄快照。</summary>
    public static AiActionSnapshot From(AiPendingAction action) => new()
    {
        Id = action.Id,
        ActionType = action.ActionType,
        Title = action.Title,
        SummaryLines = [.. action.SummaryLines],
        Amount = action.Amount,
        Status = action.Status,
        ResultMessage = action.ResultMessage,
        ResultLink = action.ResultLink
    };
}

/// <summary>采购订单确认卡片的执行参数（确认后反序列化用）。</summary>
public class AiPurchasePayload
{
    public string SupplierId { get; set; } = "";
    public string SupplierName { get; set; } = "";
    public List<AiPurchasePayloadItem> Items { get; set; } = [];
}

/// <summary>采购订单一行明细的执行参数。</summary>
public class AiPurchasePayloadItem
{
    /// <summary>商品编码。</summary>
    public string GoodCode { get; set; } = "";
    public string GoodName { get; set; } = "";
    public int Quantity { get; set; }
    public decimal Price { get; set; }
    public string? BatchNo { get; set; }
    public string? Unit { get; set; }
    public string? Spec { get; set; }
}

/// <summary>
/// 待确认操作的存储（进程内 ConcurrentDictionary）。
/// 用户确认是异步操作，故必须用可跨请求存活的存储而非闭包。
/// </summary>
public class AiPendingActionStore
{
    /// <summary>默认过期时间。</summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromMinutes(30);

    /// <summary>过期超过该时长的记录在清理时丢弃。</summary>
    private static readonly TimeSpan SweepAfter = TimeSpan.FromHours(2);

    /// <summary>
    /// Entries are removed only by Sweep; confirming or expiring an action does not remove it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AiPendingAction> Actions = new();

    public void Register(AiPendingAction action)
    {
        // Cleanup runs on every registration instead of on a timer. Registering an Id that already
        // exists overwrites the stored action.
        Sweep();
        Actions[action.Id] = action;
    }

    /// <summary>取操作；不存在返回 null，过期则标记为 Expired。</summary>
    public AiPendingAction? Get(Guid id)
    {
        if (!Actions.TryGetValue(id, out var action))
        {
            return null;
        }

        // Locking the action instance serializes this status change with TryTransition and
        // RevertToPending on the same object.
        lock (action)
        {
            // Only Pending actions expire here; an action already Confirmed or finished keeps its
            // status after ExpiresTime.
            if (action.Status == AiPendingActionStatus.Pending && DateTime.Now > action.ExpiresTime)
            {
                action.Status = AiPendingActionStatus.Expired;
            }
        }

        return action;
    }

    /// <summary>将待确认操作转入目标状态（原子「排他转换」）。仅 Pending 可转换，已终态不变。</summary>
    /// <returns>true=转换成功；false=已过期或已被处理（不可再转换）。</returns>
    public bool TryTransition(AiPendingAction action, AiPendingActionStatus target)
    {
        lock (action)
        {
            // The check and the write happen under one lock, so if two confirmations race on the
            // same action, only the first one sees Pending and gets true.
            if (action.Status != AiPendingActionStatus.Pending)
            {
                return false;
            }

            // The action is marked Expired here as well, so a caller gets false even without
            // calling Get first.
            if (DateTime.Now > action.ExpiresTime)
            {
                action.Status = AiPendingActionStatus.Expired;
                return false;
            }

            action.Status = target;
            return true;
        }
    }

    /// <summary>将已确认的操作置回 Pending。</summary>
    public void RevertToPending(AiPendingAction action)
    {
        lock (action)
        {
            // Only Confirmed is reverted; any other status, such as Expired, stays as it is.
            if (action.Status == AiPendingActionStatus.Confirmed)
            {
                action.Status = AiPendingActionStatus.Pending;
            }
        }
    }

    /// <summary>惰性清理：丢弃过期极久仍未处理的记录，避免无限增长。</summary>
    private void Sweep()
    {
        // An entry is dropped once its ExpiresTime is more than two hours in the past, whatever
        // its status. With the default TTL, that is 2.5 hours after creation.
        var threshold = DateTime.Now - SweepAfter;
        // A ConcurrentDictionary can be enumerated while entries are removed from it without
        // throwing.
        foreach (var kv in Actions)
        {
            if (kv.Value.ExpiresTime < threshold)
            {
                Actions.TryRemove(kv.Key, out _);
            }
        }
    }
}
