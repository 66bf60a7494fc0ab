/*
 * Drives a QR-code login handshake through QrLoginSessionStore. The PC creates a session and polls
 * its status, while a phone authenticated with a Bearer token scans it, then confirms or cancels.
 * Confirm binds an active user account to the session. The next status poll returns that user and
 * removes the session, so a later poll reports expired. Every action answers HTTP 200 and signals
 * the outcome in MobileApiResult.Code, using 400, 401, 404 or 500 for failures.
 */
using Melvonor.Mis.Web.Authentication;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 二维码登录控制器
/// </summary>
[ApiController]
[Route("api/mobile/auth/qrlogin")]
public class QrLoginController : ControllerBase
{
    /// <summary>
    /// All five actions read and change sessions only through this store.
    /// </summary>
    private readonly QrLoginSessionStore SessionStore;

    public QrLoginController(QrLoginSessionStore sessionStore)
    {
        SessionStore = sessionStore;
    }

    /// <summary>
    /// 创建二维码登录会话（PC端调用）
    /// </summary>
    [HttpPost("create")]
    public IActionResult CreateSession()
    {
        try
        {
            var session = SessionStore.CreateSession();
            return Ok(new MobileApiResult<QrLoginCreateResult>
            {
                Code = 200,
                Message = "创建成功",
                Data = new QrLoginCreateResult
                {
                    SessionId = session.SessionId,
                    ExpiresAt = session.ExpiresAt
                }
            });
        }
        catch (Exception ex)
        {
            // Exceptions become code 500 in the body, with the exception message appended.
            return Ok(new MobileApiResult { Code = 500, Message = "创建失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 查询会话状态（PC端轮询）
    /// </summary>
    [HttpGet("status/{sessionId}")]
    public IActionResult GetStatus(string sessionId)
    {
        try
        {
            var session = SessionStore.GetSession(sessionId);
            // A session the store no longer returns is reported as expired, not as an error. This
            // includes a session already consumed by a confirmed poll.
            if (session == null)
            {
                return Ok(new MobileApiResult<QrLoginStatusResult>
                {
                    Code = 200,
                    Data = new QrLoginStatusResult { Status = "expired" }
                });
            }

            // The enum name is lowercased, so for example QrLoginStatus.Scanned becomes scanned.
            var result = new QrLoginStatusResult
            {
                Status = session.Status.ToString().ToLower()
            };

            // 如果已确认，返回用户信息，登录完成后清理会话
            if (session.Status == QrLoginStatus.Confirmed)
            {
                result.UserId = session.ConfirmedUserId;
                result.LoginName = session.ConfirmedLoginName;
                result.UserName = session.ConfirmedUserName;
                // Removing the session here makes the user data a one-time read. A second poll for
                // the same id finds no session and answers expired.
                SessionStore.RemoveSession(sessionId);
            }

            return Ok(new MobileApiResult<QrLoginStatusResult> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 手机扫描（手机端调用，需要认证）
    /// </summary>
    [HttpPost("scan/{sessionId}")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public IActionResult Scan(string sessionId)
    {
        try
        {
            var session = SessionStore.GetSession(sessionId);
            // A session that is returned but marked Expired is refused the same way as a missing
            // one.
            if (session == null || session.Status == QrLoginStatus.Expired)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "会话不存在或已过期" });
            }

            // TryUpdateStatus decides whether the move to Scanned is allowed, and a false result
            // becomes code 400.
            if (!SessionStore.TryUpdateStatus(sessionId, QrLoginStatus.Scanned))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "会话状态无效" });
            }

            return Ok(new MobileApiResult { Code = 200, Message = "扫描成功" });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "操作失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 手机确认登录（手机端调用，需要认证）
    /// </summary>
    [HttpPost("confirm/{sessionId}")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public IActionResult Confirm(string sessionId)
    {
        try
        {
            // 从Token获取用户ID
            var userId = User.FindFirst("userId")?.Value;

            // The userId claim from the Bearer token identifies the account. A missing claim
            // yields code 401 before the session is looked up.
            if (string.IsNullOrEmpty(userId))
            {
                return Ok(new MobileApiResult { Code = 401, Message = "未授权" });
            }

            var session = SessionStore.GetSession(sessionId);
            if (session == null || session.Status == QrLoginStatus.Expired)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "会话不存在或已过期" });
            }

            // The account must match the claim by Id, compared as a string, and must have State
            // set to true. Unknown or disabled users get code 404.
            var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                .Where(u => u.Id.ToString() == userId)
                .Where(u => u.State == true)
                .First();

            if (user == null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "用户不存在或已禁用" });
            }

            // The confirmed user's id, login name and user name are stored on the session, where
            // GetStatus hands them to the PC.
            if (!SessionStore.TryUpdateStatus(sessionId, QrLoginStatus.Confirmed, user.Id.ToString(), user.LoginName, user.UserName))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "会话状态无效，请重新扫描" });
            }

            return Ok(new MobileApiResult { Code = 200, Message = "确认成功" });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "操作失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 手机取消登录（手机端调用，需要认证）
    /// </summary>
    [HttpPost("cancel/{sessionId}")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public IActionResult Cancel(string sessionId)
    {
        try
        {
            var session = SessionStore.GetSession(sessionId);
            // Cancelling a missing session counts as success, so repeated cancels return the same
            // code 200.
            if (session == null)
            {
                return Ok(new MobileApiResult { Code = 200, Message = "会话已不存在" });
            }

            // The result of the status update is ignored and the session is removed either way. A
            // later PC poll therefore reports expired, not cancelled.
            SessionStore.TryUpdateStatus(sessionId, QrLoginStatus.Cancelled);
            SessionStore.RemoveSession(sessionId);

            return Ok(new MobileApiResult { Code = 200, Message = "已取消" });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "操作失败: " + ex.Message });
        }
    }
}

/// <summary>
/// 二维码登录会话创建结果
/// </summary>
public class QrLoginCreateResult
{
    /// <summary>
    /// 会话ID
    /// </summary>
    public string SessionId { get; set; } = "";

    /// <summary>
    /// 过期时间
    /// </summary>
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// 二维码登录状态结果
/// </summary>
public class QrLoginStatusResult
{
    /// <summary>
    /// 状态: pending/scanned/confirmed/cancelled/expired
    /// </summary>
    public string Status { get; set; } = "";

    /// <summary>
    /// 用户ID（确认后返回）
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// 登录名
    /// </summary>
    public string? LoginName { get; set; }

    /// <summary>
    /// 用户名
    /// </summary>
    public string? UserName { get; set; }
}
