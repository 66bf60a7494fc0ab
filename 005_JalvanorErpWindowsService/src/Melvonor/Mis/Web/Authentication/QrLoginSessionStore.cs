/*
 * Keeps QR-code login sessions in process memory. CreateSession issues a random id with a
 * 120-second lifetime, TryUpdateStatus moves the session forward, and GetSession reads its current
 * state. Status may only go Pending→Scanned→Confirmed, with Cancelled reachable from Pending or
 * Scanned. The confirming user's details are stored at the moment of confirmation. Expired entries
 * are dropped when read and by a timer sweep every 60 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading;

namespace Melvonor.Mis.Web.Authentication;

/// <summary>
/// 二维码登录会话状态
/// </summary>
public enum QrLoginStatus
{
    /// <summary>
    /// 等待扫码
    /// </summary>
    Pending,
    
    /// <summary>
    /// 已扫码，等待手机端确认
    /// </summary>
    Scanned,
    
    /// <summary>
    /// 已确认登录
    /// </summary>
    Confirmed,
    
    /// <summary>
    /// 已过期
    /// </summary>
    Expired,
    
    /// <summary>
    /// 手机端取消
    /// </summary>
    Cancelled
}

/// <summary>
/// 二维码登录会话
/// </summary>
public class QrLoginSession
{
    /// <summary>
    /// 会话ID
    /// </summary>
    public string SessionId { get; set; } = string.Empty;
    
    /// <summary>
    /// 当前状态
    /// </summary>
    public QrLoginStatus Status { get; set; }
    
    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// 过期时间
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    
    /// <summary>
    /// 确认后的用户ID
    /// </summary>
    public string? ConfirmedUserId { get; set; }
    
    /// <summary>
    /// 确认后的登录名
    /// </summary>
    public string? ConfirmedLoginName { get; set; }
    
    /// <summary>
    /// 确认后的用户名
    /// </summary>
    public string? ConfirmedUserName { get; set; }
}

/// <summary>
/// 二维码登录会话存储（内存实现）
/// 适用于单机部署场景
/// </summary>
public class QrLoginSessionStore : IDisposable
{
    /// <summary>
    /// Keyed by session id and shared between request threads and the timer callback.
    /// </summary>
    private readonly ConcurrentDictionary<string, QrLoginSession> Sessions = new();
    /// <summary>
    /// Kept in a field so Dispose can stop it; its first tick comes 60 seconds after construction.
    /// </summary>
    private readonly Timer CleanupTimer;
    private const int SessionTtlSeconds = 120; // 2分钟过期
    private const int CleanupIntervalSeconds = 60; // 每分钟清理一次
    
    public QrLoginSessionStore()
    {
        // 启动定时清理任务
        CleanupTimer = new Timer(CleanupExpiredSessions, null, 
            TimeSpan.FromSeconds(CleanupIntervalSeconds), 
            TimeSpan.FromSeconds(CleanupIntervalSeconds));
    }
    
    /// <summary>
    /// 创建新的登录会话
    /// </summary>
    public QrLoginSession CreateSession()
    {
        var sessionId = GenerateSessionId();
        var session = new QrLoginSession
        {
            SessionId = sessionId,
            Status = QrLoginStatus.Pending,
            CreatedAt = DateTime.Now,
            ExpiresAt = DateTime.Now.AddSeconds(SessionTtlSeconds)
        };
        
        Sessions[sessionId] = session;
        return session;
    }
    
    /// <summary>
    /// 获取会话信息
    /// </summary>
    public QrLoginSession? GetSession(string sessionId)
    {
        if (Sessions.TryGetValue(sessionId, out var session))
        {
            // 检查是否过期
            if (DateTime.Now > session.ExpiresAt)
            {
                session.Status = QrLoginStatus.Expired;
                Sessions.TryRemove(sessionId, out _);
                return new QrLoginSession { SessionId = sessionId, Status = QrLoginStatus.Expired };
            }
            return session;
        }
        return null;
    }
    
    /// <summary>
    /// 更新会话状态
    /// </summary>
    public bool TryUpdateStatus(string sessionId, QrLoginStatus newStatus, string? userId = null, string? loginName = null, string? userName = null)
    {
        // Returns false for unknown, removed or expired ids; an expired entry stays until
        // GetSession or the sweep removes it.
        if (!Sessions.TryGetValue(sessionId, out var session))
            return false;
            
        // 检查是否过期
        if (DateTime.Now > session.ExpiresAt)
            return false;
            
        // 状态流转检查
        var validTransition = (session.Status, newStatus) switch
        {
            (QrLoginStatus.Pending, QrLoginStatus.Scanned) => true,
            (QrLoginStatus.Pending, QrLoginStatus.Cancelled) => true,
            (QrLoginStatus.Scanned, QrLoginStatus.Confirmed) => true,
            (QrLoginStatus.Scanned, QrLoginStatus.Cancelled) => true,
            _ => false
        };
        
        if (!validTransition)
            return false;
            
        session.Status = newStatus;
        
        // 如果确认登录，记录用户信息
        if (newStatus == QrLoginStatus.Confirmed)
        {
            // User details are recorded only on confirmation; for other statuses the arguments are
            // ignored.
            session.ConfirmedUserId = userId;
            session.ConfirmedLoginName = loginName;
            session.ConfirmedUserName = userName;
        }
        
        return true;
    }
    
    /// <summary>
    /// 删除会话
    /// </summary>
    public void RemoveSession(string sessionId)
    {
        // Removing an id that is not present does nothing.
        Sessions.TryRemove(sessionId, out _);
    }
    
    /// <summary>
    /// 清理过期会话
    /// </summary>
    private void CleanupExpiredSessions(object? state)
    {
        // Runs on the timer's callback; it gathers expired keys first and removes them in a second
        // pass.
        var now = DateTime.Now;
        var expiredKeys = new System.Collections.Generic.List<string>();
        
        foreach (var kvp in Sessions)
        {
            if (now > kvp.Value.ExpiresAt)
            {
                expiredKeys.Add(kvp.Key);
            }
        }
        
        foreach (var key in expiredKeys)
        {
            Sessions.TryRemove(key, out _);
        }
    }
    
    /// <summary>
    /// 生成会话ID
    /// </summary>
    private static string GenerateSessionId()
    {
        var bytes = new byte[32];
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(bytes);
        // 32 bytes encode to 44 Base64 characters ending in one '='. Swapping + and / and trimming
        // the pad gives a 43-character id that is safe to use in a URL.
        return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_").TrimEnd('=');
    }
    
    public void Dispose()
    {
        // Stops the sweeps only; sessions still in the dictionary stay in memory.
        CleanupTimer?.Dispose();
    }
}
