/*
 * Serves per-terminal POS settings from an in-memory cache backed by a database value, and
 * notifies that terminal's subscribers after each successful change. Reads load a terminal's JSON
 * lazily through a fresh DI scope. Updates copy the cached object, apply the caller's changes to
 * the copy, persist it, swap it into the cache and then notify. PosSettingsService binds these
 * calls to the POS id of the current terminal context.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// POS 设置存储（DB 作为持久化层，内存缓存 + pub/sub 通知所有 Blazor 组件）
///
/// 数据流：
///   写：UI 组件 → Update()  → 写 DB + 更新缓存 + 通知监听器
///   读：各组件挂载时 Get()  → 缓存命中 / DB 兜底
/// </summary>
public class PosSettingsStore
{
    public const string SettingCode = "PosTerminalSettings";
    private const string SettingName = "POS终端设置";
    
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly ISystemContext SystemContext;
    /// <summary>
    /// Cached instances are replaced on update and never edited in place, because Update works on a
    /// JSON copy.
    /// </summary>
    private readonly ConcurrentDictionary<string, PosTerminalSettings> Cache = new();
    private readonly Dictionary<string, Action> Subscribers = new();
    private readonly object SubscriberLock = new();

    public PosSettingsStore(IServiceScopeFactory scopeFactory, ISystemContext systemContext)
    {
        ScopeFactory = scopeFactory;
        SystemContext = systemContext;
    }

    private static string NormalizePos(string? posId) => (posId ?? string.Empty).Trim();

    /// <summary>获取当前设置（缓存优先）</summary>
    public PosTerminalSettings Get(string? posId)
    {
        // DB 不可用时返回默认值但不写入缓存，下次再从 DB 读取
        try { return Cache.GetOrAdd(NormalizePos(posId), LoadFromDb); }
        catch { return new PosTerminalSettings(); }
    }

    /// <summary>
    /// 更新设置：修改字段 → 写 DB → 更新缓存 → 通知全部订阅者。
    /// 任何组件都可以调用。
    /// </summary>
    public void Update(string? posId, Action<PosTerminalSettings> modifier)
    {
        if (modifier is null) return;
        var key = NormalizePos(posId);
        // GetOrAdd can run LoadFromDb more than once under concurrent first access. A database
        // failure here reaches the caller before anything is changed.
        var current = Cache.GetOrAdd(key, LoadFromDb);
        // The JSON round trip produces a deep copy, so the modifier cannot alter the instance
        // other readers already hold if saving then fails.
        var clone = JsonSerializer.Deserialize<PosTerminalSettings>(
            JsonSerializer.Serialize(current, JsonOpts)) ?? new PosTerminalSettings();
        modifier(clone);
        // Saving rethrows DB errors, so the cache and subscribers update only when persistence
        // succeeded.
        SaveToDb(key, clone);
        Cache[key] = clone;
        NotifyChanged(key);
    }

    /// <summary>组件订阅设置变更</summary>
    public void Subscribe(string? posId, Action handler)
    {
        if (handler is null) return;
        var key = NormalizePos(posId);
        lock (SubscriberLock)
        {
            Subscribers.TryGetValue(key, out var existing);
            // Null-combine yields the handler alone, and a duplicate subscription makes that
            // handler run twice per change.
            Subscribers[key] = (Action)Delegate.Combine(existing, handler);
        }
    }

    /// <summary>取消订阅</summary>
    public void Unsubscribe(string? posId, Action handler)
    {
        if (handler is null) return;
        var key = NormalizePos(posId);
        lock (SubscriberLock)
        {
            if (!Subscribers.TryGetValue(key, out var existing)) return;
            var updated = (Action?)Delegate.Remove(existing, handler);
            // Removing the last handler deletes the key rather than storing null.
            if (updated is null) Subscribers.Remove(key);
            else Subscribers[key] = updated;
        }
    }

    // ==================== 内部方法 ====================

    /// <summary>线程安全地通知所有订阅者（在锁外调用，避免死锁）</summary>
    private void NotifyChanged(string key)
    {
        Action? handler;
        lock (SubscriberLock)
        {
            Subscribers.TryGetValue(key, out handler);
        }
        // Subscriber exceptions are swallowed, so a failing subscriber cannot make Update throw
        // after the data is already saved.
        try { handler?.Invoke(); }
        catch { /* UI 组件可能已卸载，静默 */ }
    }

    /// <summary>从 DB 加载设置</summary>
    private PosTerminalSettings LoadFromDb(string posId)
    {
        try
        {
            string? json = null;
            RunInScope(dal =>
            {
                json = dal.GetPosSettingValue(SettingCode, posId);
            });

            // Blank or missing values give defaults. Only JsonException is caught here, so
            // database errors escape through GetOrAdd and nothing is cached.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Uses default serializer options; keys still match because every property carries
                // a JsonPropertyName.
                return JsonSerializer.Deserialize<PosTerminalSettings>(json) ?? new PosTerminalSettings();
            }
        }
        catch (JsonException) { /* 数据无法解析时用默认值 */ }
        return new PosTerminalSettings();
    }

    /// <summary>保存设置到 DB</summary>
    private void SaveToDb(string posId, PosTerminalSettings settings)
    {
        var json = JsonSerializer.Serialize(settings, JsonOpts);
        RunInScope(dal =>
        {
            dal.SavePosSettingValue(SettingCode, posId, SettingName, json);
        });
    }

    /// <summary>创建独立 DI scope 执行数据库操作，避免 scoped DAL 冲突</summary>
    private void RunInScope(Action<DataParamDal> action)
    {
        // A system audit context for the tenant is active for the duration of the action. Both
        // usings dispose in reverse order whether the action returns or throws.
        using var auditScope = AmbientAuditContext.Push(new AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId));
        using var scope = ScopeFactory.CreateScope();
        // Each call gets its own scope, so the scoped DAL is disposed along with it.
        var dal = scope.ServiceProvider.GetRequiredService<DataParamDal>();
        action(dal);
    }

    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = false };
}

/// <summary>
/// POS 设置服务 — Blazor Scoped，自动注入存储层 + POS ID
/// </summary>
public class PosSettingsService
{
    private readonly PosSettingsStore Store;
    private readonly IPosTerminalContext PosTerminal;

    public PosSettingsService(PosSettingsStore store, IPosTerminalContext posTerminal)
    {
        Store = store;
        PosTerminal = posTerminal;
    }

    /// <summary>
    /// Evaluated on every access, so each call uses the context's current id. A null context maps
    /// to the empty key.
    /// </summary>
    private string PosId => PosTerminal?.PosId ?? string.Empty;

    /// <summary>获取当前设置</summary>
    public PosTerminalSettings Current => Store.Get(PosId);

    /// <summary>修改设置并立即持久化 + 通知所有监听器</summary>
    public void Update(Action<PosTerminalSettings> modifier) => Store.Update(PosId, modifier);

    /// <summary>当前 POS 的设置变更通知</summary>
    public event Action OnChanged
    {
        // Remove resolves the POS id again, so unsubscribing must happen while the context reports
        // the same id it had at subscription.
        add => Store.Subscribe(PosId, value);
        remove => Store.Unsubscribe(PosId, value);
    }
}
