/*
 * Keeps one in-memory display snapshot per POS terminal for the customer-facing second screen, and
 * notifies that terminal's listeners whenever its snapshot is replaced. Every push method builds a
 * fresh ScreenDisplayData and routes it through PushData. PushData stores it under the trimmed POS
 * key, records that key as the latest push, and signals that key's listeners plus those registered
 * under the empty key. Payment and completion pushes read the current snapshot first, so item
 * details carry over from the transaction stage. SyncFromSession and SyncIdleWithPromotionsAsync
 * turn sale-session and database data into these pushes and swallow their own failures.
 */
using System.Collections.Concurrent;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 第二屏（顾客显示屏）服务 — 按 POS 终端隔离，保留各终端自己的内存显示状态。
/// 每台 POS 只订阅自己的更新。
/// </summary>
public class PosSecondScreenService
{
    private readonly ISystemContext SystemContext;
    /// <summary>
    /// Snapshots are replaced whole and never edited in place, so a reader holding an earlier
    /// object keeps a consistent view. Keys are always normalized before use.
    /// </summary>
    private readonly ConcurrentDictionary<string, ScreenDisplayData> DataByPos = new();
    /// <summary>
    /// A plain dictionary guarded by ListenerLock. Each value is a multicast delegate of every
    /// handler for one key, and the key is removed once its last handler is gone.
    /// </summary>
    private readonly Dictionary<string, Action> ListenersByPos = new();
    private readonly object ListenerLock = new();
    /// <summary>
    /// Volatile, so GetData on another thread sees the latest key written by PushData without
    /// taking a lock.
    /// </summary>
    private volatile string LastPushKey = string.Empty;

    public PosSecondScreenService(ISystemContext systemContext)
    {
        SystemContext = systemContext;
    }

    public string LastPushPosId => LastPushKey;

    /// <summary>
    /// Null and whitespace-only ids both collapse to the empty key, which stands for connections
    /// not bound to any terminal.
    /// </summary>
    private static string NormalizePos(string posId) => (posId ?? string.Empty).Trim();

    /// <summary>获取指定 POS 当前显示数据（posId 为空时退到最近推送的终端）</summary>
    public ScreenDisplayData GetData(string posId)
    {
        var key = NormalizePos(posId);
        // An exact match wins, including a snapshot pushed under the empty key itself.
        if (DataByPos.TryGetValue(key, out var data)) return data;
        // Only the empty key falls back to the latest push. An unknown non-empty id gets a default
        // snapshot, not another terminal's data.
        if (key.Length == 0)
        {
            var last = LastPushKey;
            if (last.Length > 0 && DataByPos.TryGetValue(last, out var lastData)) return lastData;
        }
        // A new default object is built on every miss and never cached, so a caller that mutates
        // it changes nothing that is stored.
        return new ScreenDisplayData();
    }

    /// <summary>订阅某 POS 的数据更新</summary>
    public void Subscribe(string posId, Action handler)
    {
        if (handler is null) return;
        var key = NormalizePos(posId);
        lock (ListenerLock)
        {
            ListenersByPos.TryGetValue(key, out var existing);
            // Delegate.Combine with a null existing value returns the handler alone. Subscribing
            // the same handler twice adds it twice, so it runs twice per change.
            ListenersByPos[key] = (Action)Delegate.Combine(existing, handler);
        }
    }

    /// <summary>取消订阅某 POS 的数据更新</summary>
    public void Unsubscribe(string posId, Action handler)
    {
        if (handler is null) return;
        var key = NormalizePos(posId);
        lock (ListenerLock)
        {
            if (!ListenersByPos.TryGetValue(key, out var existing)) return;
            // Delegate.Remove drops the last occurrence of the handler. A handler that was never
            // added leaves the list unchanged.
            var updated = (Action?)Delegate.Remove(existing, handler);
            // A null result means the list is now empty, so the key is removed rather than storing
            // null.
            if (updated is null) ListenersByPos.Remove(key);
            else ListenersByPos[key] = updated;
        }
    }

    private void NotifyChanged(string key)
    {
        Action? handler;
        lock (ListenerLock)
        {
            // The handler is read under the lock but invoked after the lock is released, so a
            // listener can subscribe or unsubscribe during its callback without deadlocking.
            ListenersByPos.TryGetValue(key, out handler);
        }
        handler?.Invoke();
    }

    /// <summary>推送完整数据对象</summary>
    public void PushData(string posId, ScreenDisplayData data)
    {
        var key = NormalizePos(posId);
        // A null data argument is stored as a default snapshot, so GetData never returns null for
        // a stored key.
        DataByPos[key] = data ?? new ScreenDisplayData();
        LastPushKey = key;
        NotifyChanged(key);                 // 通知本终端的第二屏
        // Example: a push for "POS01" notifies the "POS01" listeners, then the empty-key
        // listeners. A push with an empty id notifies only once, because both keys are the same.
        if (key.Length > 0) NotifyChanged(string.Empty); // 同时通知未绑定 posId 的连接
    }

    /// <summary>设置为空闲状态</summary>
    public void SetIdle(string posId, string? storeName = null)
        => PushData(posId, new ScreenDisplayData { State = ScreenDisplayState.Idle, StoreName = storeName ?? GetData(posId).StoreName });

    /// <summary>推送交易数据（选药阶段）</summary>
    public void PushTransaction(string posId, List<ScreenItemDto> items, int itemCount,
        decimal totalQty, decimal totalAmount, decimal discountAmount, decimal payableAmount,
        string? memberName, decimal memberBalance, decimal memberPoints, decimal memberSavings,
        string? storeName = null)
    {
        // StoreName falls back to the snapshot already held for this terminal, so passing null
        // keeps the last known name. GetData runs before PushData replaces that snapshot.
        PushData(posId, new ScreenDisplayData
        {
            State = ScreenDisplayState.Transaction,
            StoreName = storeName ?? GetData(posId).StoreName,
            Items = items ?? new(),
            ItemCount = itemCount,
            TotalQuantity = totalQty,
            TotalAmount = totalAmount,
            DiscountAmount = discountAmount,
            PayableAmount = payableAmount,
            MemberName = memberName,
            MemberBalance = memberBalance,
            MemberPoints = memberPoints,
            MemberSavings = memberSavings
        });
    }

    /// <summary>推送支付状态</summary>
    public void PushPayment(string posId, string paymentMethod, decimal payableAmount, decimal paidAmount,
        string? qrCode = null, string? storeName = null)
    {
        // Read before PushData so the item list and totals from the transaction stage survive into
        // the payment view. The Items list is the same reference the previous snapshot held.
        var current = GetData(posId);
        PushData(posId, new ScreenDisplayData
        {
            State = ScreenDisplayState.Payment,
            StoreName = storeName ?? current.StoreName,
            PaymentMethod = paymentMethod,
            PayableAmount = payableAmount,
            PaidAmount = paidAmount,
            PaymentQrCode = qrCode,
            // 保留商品明细上下文
            Items = current.Items,
            ItemCount = current.ItemCount,
            TotalQuantity = current.TotalQuantity,
            TotalAmount = current.TotalAmount,
            DiscountAmount = current.DiscountAmount,
            MemberName = current.MemberName
        });
    }

    /// <summary>推送完成状态</summary>
    public void PushComplete(string posId, decimal totalPaid, decimal changeAmount, decimal pointsEarned,
        string? memberName, decimal totalSavings = 0.0m, string? storeName = null,
        decimal ybFundPayAmount = 0m, decimal ybAccountPayAmount = 0m, decimal ybCashPayAmount = 0m)
    {
        // Payable and paid are both set to totalPaid. PaymentMethod is copied from the prior
        // snapshot, so it is filled only when a payment push came before this one.
        var current = GetData(posId);
        PushData(posId, new ScreenDisplayData
        {
            State = ScreenDisplayState.Complete,
            StoreName = storeName ?? current.StoreName,
            PayableAmount = totalPaid,
            PaidAmount = totalPaid,
            ChangeAmount = changeAmount,
            PointsEarned = pointsEarned,
            MemberName = memberName,
            TotalSavings = totalSavings,
            YbFundPayAmount = ybFundPayAmount,
            YbAccountPayAmount = ybAccountPayAmount,
            YbCashPayAmount = ybCashPayAmount,
            // 保留商品明细上下文（供交易完成页面复用）
            Items = current.Items,
            ItemCount = current.ItemCount,
            TotalQuantity = current.TotalQuantity,
            DiscountAmount = current.DiscountAmount,
            PaymentMethod = current.PaymentMethod
        });
    }

    /// <summary>推送促销信息（空闲状态附带促销）</summary>
    public void SetIdleWithPromotions(string posId, List<ScreenPromotionDto>? promotions, string? storeName = null,
        ScreenStoreStatsDto? stats = null)
        => PushData(posId, new ScreenDisplayData
        {
            State = ScreenDisplayState.Idle,
            StoreName = storeName ?? GetData(posId).StoreName,
            Promotions = promotions ?? new(),
            StoreStats = stats
        });

    /// <summary>从销售会话同步交易数据到第二屏</summary>
    public void SyncFromSession(string posId, PosSaleSessionService session, decimal memberSavings, Func<Task> loadIdleAsync)
    {
        // Any exception while reading the session or pushing is swallowed, which leaves the
        // previous snapshot on screen.
        try
        {
            if (session.Details.Count == 0)
            {
                // An empty cart hands off to the idle loader without awaiting it. The returned
                // task is discarded, so its failures are not observed here.
                _ = loadIdleAsync();
                return;
            }

            var items = new List<ScreenItemDto>();
            // Marks the last detail row as the most recently added one. For example, with three
            // rows only Index 3 gets IsLatest.
            var latestIndex = session.Details.Count - 1;
            for (int i = 0; i < session.Details.Count; i++)
            {
                var d = session.Details[i];
                // Index is 1-based. HasMemberPrice needs a member on the session and a charged
                // price below SalePrice, for example Price 8.50 against SalePrice 10.00 with a
                // member attached.
                items.Add(new ScreenItemDto
                {
                    Index = i + 1,
                    GoodName = d.GoodName,
                    Spec = d.Spec,
                    Quantity = (decimal)d.Quantity,
                    Unit = d.TradingUnit,
                    Price = d.Price,
                    Amount = d.TotalAmt,
                    HasPromotion = !string.IsNullOrWhiteSpace(d.PromotionTagText),
                    HasMemberPrice = session.Member is not null && d.Price < d.SalePrice,
                    IsYbCovered = !string.IsNullOrEmpty(d.MedicalInsuranceCode),
                    IsLatest = i == latestIndex
                });
            }

            // The store name comes from system info, not from the snapshot. With no member, the
            // name is sent as null and balance and points as zero.
            PushTransaction(posId, items, session.ItemCount, session.TotalQuantity,
                session.TotalSaleAmount, session.TotalDiscountAmount, session.TotalDueAmount,
                session.Member?.MemberName,
                session.Member?.Balance ?? 0.0m,
                session.Member?.CurrIntegral ?? 0.0m,
                memberSavings,
                this.SystemContext.SystemInfo?.Name);
        }
        catch
        {
            // 静默失败
        }
    }

    /// <summary>加载促销信息并附带到空闲状态</summary>
    public async Task SyncIdleWithPromotionsAsync(string posId, Jalvanor.Erp.Dals.PromotionDal promotionDal, Jalvanor.Erp.Dals.TradeHomeDal tradeHomeDal, ModelCreatorService modelCreator)
    {
        // Any failure outside the two inner guarded sections falls back to a plain idle screen,
        // using the system name or the built-in default name.
        try
        {
            var storeName = this.SystemContext.SystemInfo?.Name ?? "企旺星药房";
            var promotions = new List<ScreenPromotionDto>();

            // 从促销数据库加载生效中的促销活动
            var param = modelCreator.Create<Jalvanor.Erp.Models.Params.GetPromotionParam>();
            // Only the first page of ten promotions is fetched. Filtering happens in memory
            // afterwards, so fewer than ten can remain.
            param.PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 10 };
            // The DAL call is synchronous, so it runs on the thread pool. Any exception it throws
            // becomes a null result, which means no promotions are shown.
            var result = await Task.Run(() =>
            {
                try { return promotionDal.GetPromotionsList(param); }
                catch { return null; }
            });

            if (result?.Values is not null)
            {
                foreach (var p in result.Values)
                {
                    // Keeps only promotions whose audit passed and whose start and end dates
                    // bracket the current local time.
                    if (p.AuditStatus != Models.Common.Enums.AuditStatus.Passed) continue;
                    if (p.EndDate < DateTime.Now) continue;
                    if (p.StartDate > DateTime.Now) continue;

                    // Promotion types not listed here get a generic tag.
                    var typeTag = p.PromotionType switch
                    {
                        Models.Common.Enums.PromotionType.SpecialOffer => "特价",
                        Models.Common.Enums.PromotionType.BuyNGetToGift => "满赠",
                        Models.Common.Enums.PromotionType.FullDiscount => "满减/折扣",
                        Models.Common.Enums.PromotionType.Combination => "组合",
                        Models.Common.Enums.PromotionType.BillDiscount => "整单折",
                        Models.Common.Enums.PromotionType.BillGift => "整单赠",
                        _ => "促销"
                    };
                    // End dates in year 2090 or later show a long-term label instead of a date
                    // range.
                    var dateText = p.EndDate.Year < 2090
                        ? $"活动时间：{p.StartDate:yyyy-MM-dd} ~ {p.EndDate:yyyy-MM-dd}"
                        : "长期有效";

                    promotions.Add(new ScreenPromotionDto
                    {
                        Title = !string.IsNullOrWhiteSpace(p.PromotionName) ? p.PromotionName : "促销活动",
                        Description = dateText,
                        TypeTag = typeTag
                    });
                    // Caps the list at five entries even though up to ten were fetched.
                    if (promotions.Count >= 5) break;
                }
            }

            // 加载当日营业数据（按当前登录的 POS 终端隔离）
            ScreenStoreStatsDto? stats = null;
            try
            {
                // An empty POS id queries stats under a placeholder code instead of an empty
                // string.
                var statsPosCode = string.IsNullOrEmpty(posId) ? "__none__" : posId;
                var todayStats = await Task.Run(() => tradeHomeDal.GetPosTodayStats(this.SystemContext.TenantId, false, statsPosCode));
                if (todayStats is not null)
                {
                    var hour = DateTime.Now.Hour;
                    // Hour bands are before 9, 9 to 13, 14 to 17, and 18 or later. For example,
                    // 15:30 gives hour 15 and the third label.
                    var shift = hour < 9 ? "早班营业中" : hour < 14 ? "上午营业中" : hour < 18 ? "下午营业中" : "晚班营业中";
                    // The weekday name in DateLabel follows the current thread culture.
                    stats = new ScreenStoreStatsDto
                    {
                        TodayCustomerCount = todayStats.OrderCount,
                        TodayItemKinds = todayStats.OrderCount > 0 ? todayStats.OrderCount : 0,
                        DateLabel = DateTime.Now.ToString("M月d日 dddd"),
                        StatusHint = shift
                    };
                }
            }
            catch
            {
            }

            // Stats stay null if the stats query throws or returns nothing, and the idle screen is
            // still pushed with its promotions.
            SetIdleWithPromotions(posId, promotions, storeName, stats);
        }
        catch
        {
            // SetIdle carries no promotions or stats, so this fallback screen shows only the store
            // name.
            SetIdle(posId, this.SystemContext.SystemInfo?.Name ?? "企旺星药房");
        }
    }
}
