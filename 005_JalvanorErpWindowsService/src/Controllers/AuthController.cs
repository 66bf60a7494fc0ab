/*
 * Handles sign-in for a cookie-authenticated service by four routes: password, cashier PIN, a
 * six-digit time-based code, and a QR session confirmed from elsewhere. It also provides logout, a
 * session probe and an anonymous cashier list. Each login path refuses to sign in while no
 * enterprise registration is stored, then resolves the user through the account data layer. It
 * then builds the same seven claims, plus an optional merchant claim taken from the request items,
 * and issues a persistent cookie lasting 30 days. The time-based path keeps static replay and
 * failure counters shared by all requests under one lock. Login failures come back as 200
 * responses carrying Success false and a message, not as HTTP error codes.
 */
using Melvonor.Mis.Web.Authentication;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using QRCoder;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Controllers;

[ApiController]
[Route("api/auth")]
public class AuthController : ControllerBase
{
    private readonly SysUserAccountDal UserDal;
    private readonly SysEntpInfoDal EntpDal;
    private readonly QrLoginSessionStore QrStore;
    /// <summary>
    /// Supplies the tenant id that scopes password and PIN lookups and is written into the tenantId
    /// claim.
    /// </summary>
    private readonly ISystemContext SystemContext;

    /// <summary>
    /// One lock serialises every read and write of the two static dictionaries below; they are
    /// static because a controller instance lasts one request, while per-user counters must outlive
    /// it.
    /// </summary>
    private static readonly object TotpGuard = new();
    /// <summary>
    /// Keyed by user id string: the highest 30-second time step already accepted, so a code
    /// matching that step or an earlier one cannot sign in again.
    /// </summary>
    private static readonly Dictionary<string, long> TotpUsedSteps = new();
    /// <summary>
    /// Keyed by user id string: failed codes in the current run and the time the run began; Since
    /// is the anchor the lockout window is measured from.
    /// </summary>
    private static readonly Dictionary<string, (int Count, DateTime Since)> TotpFailures = new();
    private const int TotpMaxFailures = 5;
    /// <summary>
    /// Together with TotpMaxFailures, the fifth failure within 5 minutes of the run's first failure
    /// locks the account. For example, a run starting at 10:00 that reaches 5 failures by 10:03
    /// refuses codes until 10:05.
    /// </summary>
    private static readonly TimeSpan TotpLockout = TimeSpan.FromMinutes(5);

    /// <summary>Web Saas 多商户模式：把当前请求的商户 id 注入到登录 cookie，让中间件能识别</summary>
    private void AppendMerchantClaim(List<Claim> claims)
    {
        // The descriptor is read from the request's Items, placed there earlier in the pipeline. A
        // claim is added only when it is present and has a non-empty id, so other requests get no
        // merchantId claim.
        if (HttpContext.Items.TryGetValue("RalneliaSaasMerchant", out var merchObj)
            && merchObj is Jalvanor.Erp.Windows.Service.Services.Saas.MerchantDescriptor m
            && !string.IsNullOrEmpty(m.MerchantId))
        {
            claims.Add(new Claim("merchantId", m.MerchantId));
        }
    }

    public AuthController(
        QrLoginSessionStore qrStore,
        SysUserAccountDal userDal,
        SysEntpInfoDal entpDal,
        ISystemContext systemContext)
    {
        QrStore = qrStore;
        UserDal = userDal ?? throw new ArgumentNullException(nameof(userDal));
        EntpDal = entpDal ?? throw new ArgumentNullException(nameof(entpDal));
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
    }

    /// <summary>
    /// 若未注册企业，返回应显示的提示文案；已注册（或读取失败）返回 null。
    /// </summary>
    private string? GetUnregisteredBlockMessage()
    {
        // Any exception while reading the registration is swallowed and treated as registered, so
        // a failing read does not by itself block login.
        try
        {
            var reg = EntpDal.GetRegEntpInfo();
            // Registration counts as complete only when a record exists and both Mobile and
            // EntpName are non-blank.
            if (reg == null || string.IsNullOrWhiteSpace(reg.Mobile) || string.IsNullOrWhiteSpace(reg.EntpName))
                return "本机尚未注册企业，无法登录。请点击登录页的「注册企业」完成注册（注册后自动获得 30 天免费试用）。";
            return null;
        }
        catch
        {
            return null;
        }
    }

    // --- Password login ---
    [HttpPost("login")]
    public async Task<IActionResult> Login([FromBody] LoginRequest request)
    {
        try
        {
            // Registration is checked before input validation, so an unregistered machine shows
            // the registration message even for empty input.
            var block = GetUnregisteredBlockMessage();
            if (block != null)
                return Ok(new LoginResult { Success = false, Message = block });

            if (string.IsNullOrWhiteSpace(request.LoginName))
                return Ok(new LoginResult { Success = false, Message = "请输入账号" });
            if (string.IsNullOrWhiteSpace(request.Password))
                return Ok(new LoginResult { Success = false, Message = "请输入密码" });

            // Only the login name is trimmed; the password is passed exactly as sent.
            var param = new LoginParam
            {
                LoginName = request.LoginName.Trim(),
                Password = request.Password,
                TenantId = SystemContext.TenantId
            };

            // Null means no account matched this name and password within the tenant; the password
            // comparison itself happens inside the data layer.
            var user = UserDal.Login(param);
            if (user == null)
                return Ok(new LoginResult { Success = false, Message = "账号或密码错误" });
            if (!user.State)
                return Ok(new LoginResult { Success = false, Message = "账号已禁用" });

            // 读取企业信息返回给前端
            var entpInfo = EntpDal.GetRegEntpInfo();

            // Claim values are strings; the three flags are stored as bool.ToString()
            // ("True"/"False") and parsed back by GetSessionInfo.
            var claims = new List<Claim>
            {
                new("userId", user.Id.ToString()),
                new("loginName", user.LoginName ?? ""),
                new("userName", user.UserName ?? ""),
                new("tenantId", SystemContext.TenantId ?? ""),
                new("isSystemUser", user.IsSystemUser.ToString()),
                new("isManagement", user.IsManagement.ToString()),
                new("isSaler", user.IsSaler.ToString())
            };
            AppendMerchantClaim(claims);
            var principal = new ClaimsPrincipal(
                new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));

            // With no scheme given, the default sign-in scheme is used; IsPersistent plus
            // ExpiresUtc keeps the cookie across browser restarts for 30 days from now.
            await HttpContext.SignInAsync(principal, new AuthenticationProperties
            {
                IsPersistent = true,
                ExpiresUtc = DateTimeOffset.UtcNow.AddDays(30)
            });

            return Ok(new LoginResult { Success = true, User = user, EntpInfo = entpInfo });
        }
        catch (Exception ex)
        {
            // The exception message is placed in the response body rather than turned into an
            // error status.
            return Ok(new LoginResult { Success = false, Message = "登录失败: " + ex.Message });
        }
    }

    // --- PIN login ---
    [HttpPost("pin-login")]
    public async Task<IActionResult> PinLogin([FromBody] PinLoginRequest request)
    {
        try
        {
            var block = GetUnregisteredBlockMessage();
            if (block != null)
                return Ok(new LoginResult { Success = false, Message = block });

            if (string.IsNullOrWhiteSpace(request.LoginName))
                return Ok(new LoginResult { Success = false, Message = "请选择收银员" });
            if (string.IsNullOrWhiteSpace(request.Pin))
                return Ok(new LoginResult { Success = false, Message = "请输入密码" });

            // The PIN travels as Password through the same Login call, so it is verified exactly
            // as a password for that login name.
            var param = new LoginParam
            {
                LoginName = request.LoginName.Trim(),
                Password = request.Pin,
                TenantId = SystemContext.TenantId
            };

            var user = UserDal.Login(param);
            if (user == null)
                return Ok(new LoginResult { Success = false, Message = "密码错误" });
            if (!user.State)
                return Ok(new LoginResult { Success = false, Message = "账号已禁用" });
            // An extra gate beyond password login: only accounts flagged IsSaler may use PIN
            // login, and this is checked after the disabled check.
            if (!user.IsSaler)
                return Ok(new LoginResult { Success = false, Message = "该账号无收银权限" });

            var entpInfo = EntpDal.GetRegEntpInfo();

            var claims = new List<Claim>
            {
                new("userId", user.Id.ToString()),
                new("loginName", user.LoginName ?? ""),
                new("userName", user.UserName ?? ""),
                new("tenantId", SystemContext.TenantId ?? ""),
                new("isSystemUser", user.IsSystemUser.ToString()),
                new("isManagement", user.IsManagement.ToString()),
                new("isSaler", user.IsSaler.ToString())
            };
            AppendMerchantClaim(claims);
            var principal = new ClaimsPrincipal(
                new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));

            await HttpContext.SignInAsync(principal, new AuthenticationProperties
            {
                IsPersistent = true,
                ExpiresUtc = DateTimeOffset.UtcNow.AddDays(30)
            });

            return Ok(new LoginResult { Success = true, User = user, EntpInfo = entpInfo });
        }
        catch (Exception ex)
        {
            return Ok(new LoginResult { Success = false, Message = "登录失败: " + ex.Message });
        }
    }

    // --- TOTP login ---
    [HttpPost("totp-login")]
    public async Task<IActionResult> TotpLogin([FromBody] TotpLoginRequest request)
    {
        try
        {
            var block = GetUnregisteredBlockMessage();
            if (block != null)
                return Ok(new LoginResult { Success = false, Message = block });

            if (string.IsNullOrWhiteSpace(request.LoginName))
                return Ok(new LoginResult { Success = false, Message = "请输入账号" });
            // Length is checked on the raw string, so the code must be exactly six characters as
            // sent.
            if (string.IsNullOrWhiteSpace(request.TotpCode) || request.TotpCode.Length != 6)
                return Ok(new LoginResult { Success = false, Message = "请输入6位动态密码" });

            // 通过 loginName 查用户
            var user = UserDal.GetUserByLoginName(request.LoginName.Trim());
            if (user == null)
                return Ok(new LoginResult { Success = false, Message = "账号不存在或已禁用" });
            // TotpSecret holds the Base32 shared secret; without it no code can be verified.
            if (string.IsNullOrEmpty(user.TotpSecret))
                return Ok(new LoginResult { Success = false, Message = "该账号未在手机端登录过，无法使用动态密码" });

            // 校验 TOTP（OtpNet + RFC 6238 标准）
            var totpKey = user.Id.ToString();
            // The first lock only tests the lockout and is released before hashing, so
            // verification runs outside the lock.
            lock (TotpGuard)
            {
                // A lockout needs both at least 5 failures and a run younger than 5 minutes; once
                // 5 minutes pass from Since, the attempt goes through.
                if (TotpFailures.TryGetValue(totpKey, out var fail) && fail.Count >= TotpMaxFailures
                    && DateTime.UtcNow - fail.Since < TotpLockout)
                    return Ok(new LoginResult { Success = false, Message = "动态密码错误次数过多，请稍后再试" });
            }

            var secretBytes = OtpNet.Base32Encoding.ToBytes(user.TotpSecret);
            // 30-second steps, HMAC-SHA1 and six digits, as RFC 6238 describes.
            var totp = new OtpNet.Totp(secretBytes, step: 30, mode: OtpNet.OtpHashMode.Sha1, totpSize: 6);
            // Window (1, 1) accepts the previous, current and next step, and matchedStep receives
            // the step that matched. At Unix time 1,000,000,000 the current step is 33,333,333, so
            // codes for steps 33,333,332 through 33,333,334 pass.
            var isValid = totp.VerifyTotp(request.TotpCode.Trim(), out var matchedStep, new OtpNet.VerificationWindow(1, 1));

            // The second lock makes the replay test and the counter update one atomic step.
            lock (TotpGuard)
            {
                // A matched step no newer than the last accepted one is treated as invalid, so
                // resubmitting a used code counts as a failure.
                if (isValid && TotpUsedSteps.TryGetValue(totpKey, out var lastStep) && matchedStep <= lastStep)
                    isValid = false;
                if (isValid)
                {
                    // A success records the step and ends the failure run.
                    TotpUsedSteps[totpKey] = matchedStep;
                    TotpFailures.Remove(totpKey);
                }
                else if (TotpFailures.TryGetValue(totpKey, out var f) && DateTime.UtcNow - f.Since < TotpLockout)
                    TotpFailures[totpKey] = (f.Count + 1, f.Since);
                else
                    TotpFailures[totpKey] = (1, DateTime.UtcNow);
            }

            if (!isValid)
                return Ok(new LoginResult { Success = false, Message = "动态密码错误或已过期" });
            var entpInfo = EntpDal.GetRegEntpInfo();

            // 签发 Cookie（同密码登录）
            var claims = new List<Claim>
            {
                new("userId", user.Id.ToString()),
                new("loginName", user.LoginName ?? ""),
                new("userName", user.UserName ?? ""),
                new("tenantId", SystemContext.TenantId ?? ""),
                new("isSystemUser", user.IsSystemUser.ToString()),
                new("isManagement", user.IsManagement.ToString()),
                new("isSaler", user.IsSaler.ToString())
            };

            AppendMerchantClaim(claims);
            var principal = new ClaimsPrincipal(
                new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));

            await HttpContext.SignInAsync(principal, new AuthenticationProperties
            {
                IsPersistent = true,
                ExpiresUtc = DateTimeOffset.UtcNow.AddDays(30)
            });

            return Ok(new LoginResult { Success = true, User = user, EntpInfo = entpInfo });
        }
        catch (Exception ex)
        {
            return Ok(new LoginResult { Success = false, Message = "登录失败: " + ex.Message });
        }
    }

    // --- Logout ---
    [HttpPost("logout")]
    public async Task<IActionResult> Logout()
    {
        // Clears the cookie of the default scheme and reports success whether or not anyone was
        // signed in.
        await HttpContext.SignOutAsync();

        return Ok(new { success = true });
    }

    // --- Session check ---
    [HttpGet("session-info")]
    public IActionResult GetSessionInfo()
    {
        if (User?.Identity?.IsAuthenticated != true)
            return Ok(new SessionInfo { IsAuthenticated = false });

        // Values come from the cookie's claims, so they reflect the account as it was at sign-in;
        // a missing or unparsable flag reads as false.
        return Ok(new SessionInfo
        {
            IsAuthenticated = true,
            UserId = User.FindFirst("userId")?.Value,
            LoginName = User.FindFirst("loginName")?.Value,
            UserName = User.FindFirst("userName")?.Value,
            IsSystemUser = bool.TryParse(User.FindFirst("isSystemUser")?.Value, out var isSystemUser) && isSystemUser,
            IsManagement = bool.TryParse(User.FindFirst("isManagement")?.Value, out var isManagement) && isManagement,
            IsSaler = bool.TryParse(User.FindFirst("isSaler")?.Value, out var isSaler) && isSaler
        });
    }

    // ===== QR Login =====

    /// <summary>
    /// 创建 QR 登录会话，生成二维码，返回 base64 图片
    /// </summary>
    [HttpPost("qr-create")]
    [AllowAnonymous]
    public IActionResult QrCreate()
    {
        try
        {
            // The stored session's id is the only link between this page's polling and the
            // confirming side.
            var session = QrStore.CreateSession();
            // The payload is a fixed URI carrying the session id as its query value.
            var payload = $"melmevel://qr-login?session={session.SessionId}";

            string qrBase64;
            // The using blocks dispose the generator and QR data once the PNG bytes are taken; M
            // is the medium error-correction level.
            using (var qrGenerator = new QRCodeGenerator())
            using (var qrData = qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.M))
            using (var pngQr = new PngByteQRCode(qrData))
            {
                // 8 pixels per QR module.
                var pngBytes = pngQr.GetGraphic(8);
                // A data URI that can be used directly as an image source.
                qrBase64 = "data:image/png;base64," + Convert.ToBase64String(pngBytes);
            }

            return Ok(new QrCreateResult
            {
                Success = true,
                SessionId = session.SessionId,
                QrImageData = qrBase64,
                ExpiresAt = session.ExpiresAt
            });
        }
        catch (Exception ex)
        {
            return Ok(new QrCreateResult { Success = false, Message = "生成二维码失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 轮询 QR 会话状态。确认后设置 Cookie。
    /// </summary>
    [HttpGet("qr-status/{sessionId}")]
    [AllowAnonymous]
    public async Task<IActionResult> QrStatus(string sessionId)
    {
        try
        {
            // Null for an unknown or already removed session, which the client sees as Expired.
            var session = QrStore.GetSession(sessionId);
            if (session == null)
                return Ok(new QrStatusResult { Status = "Expired" });

            // Non-final states pass through as the enum name.
            var result = new QrStatusResult { Status = session.Status.ToString() };

            // The actual sign-in happens on this polling request, so the cookie lands in the
            // browser that is polling.
            if (session.Status == QrLoginStatus.Confirmed)
            {
                // A missing registration or a vanished user is reported only as Expired, not with
                // a reason.
                var block = GetUnregisteredBlockMessage();
                if (block != null)
                    return Ok(new QrStatusResult { Status = "Expired" });

                // 查用户
                var user = UserDal.GetUserByLoginName(session.ConfirmedLoginName ?? "");
                if (user == null)
                    return Ok(new QrStatusResult { Status = "Expired" });

                // 读取企业信息
                var entpInfo = EntpDal.GetRegEntpInfo();

                // 签发 Cookie
                var claims = new List<Claim>
                {
                    new("userId", user.Id.ToString()),
                    new("loginName", user.LoginName ?? ""),
                    new("userName", user.UserName ?? ""),
                    new("tenantId", SystemContext.TenantId ?? ""),
                    new("isSystemUser", user.IsSystemUser.ToString()),
                    new("isManagement", user.IsManagement.ToString()),
                    new("isSaler", user.IsSaler.ToString())
                };

                AppendMerchantClaim(claims);
                var principal = new ClaimsPrincipal(
                    new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));

                await HttpContext.SignInAsync(principal, new AuthenticationProperties
                {
                    IsPersistent = true,
                    ExpiresUtc = DateTimeOffset.UtcNow.AddDays(30)
                });
                result.UserName = user.UserName;
                result.IsSaler = user.IsSaler;
                result.IsManagement = user.IsManagement;

                // The session is removed after the cookie is issued, so the next poll gets Expired
                // and a confirmation signs in only once.
                QrStore.RemoveSession(sessionId);
            }
            else if (session.Status == QrLoginStatus.Expired)
            {
                result.Status = "Expired";
            }

            return Ok(result);
        }
        catch (Exception)
        {
            // Every exception is reported as Expired.
            return Ok(new QrStatusResult { Status = "Expired" });
        }
    }

    // ===== Cashier list for PIN login =====
    [HttpGet("cashiers")]
    [AllowAnonymous]
    public IActionResult GetCashiers()
    {
        try
        {
            // Anonymous, so the PIN screen can list cashiers before any sign-in.
            var list = UserDal.GetPosCashierList();
            // Only display name, login name and last shift time are exposed.
            var result = new List<CashierListItemDto>(list.Count);
            foreach (var u in list)
            {
                result.Add(new CashierListItemDto
                {
                    UserName = u.UserName,
                    LoginName = u.LoginName,
                    LastShiftTime = u.LastShiftTime
                });
            }
            return Ok(result);
        }
        catch (Exception)
        {
            // On error the list is empty rather than an error status.
            return Ok(new List<CashierListItemDto>());
        }
    }
}

// --- Request/Response models ---

public class CashierListItemDto
{
    public string UserName { get; set; } = string.Empty;
    public string LoginName { get; set; } = string.Empty;
    public DateTime? LastShiftTime { get; set; }
}

/// <summary>
/// Properties have no defaults; the login actions reject null or blank values before use.
/// </summary>
public class LoginRequest
{
    public string LoginName { get; set; }
    public string Password { get; set; }
}

public class PinLoginRequest
{
    public string LoginName { get; set; }
    public string Pin { get; set; }
}

/// <summary>
/// Empty defaults let a missing field fail the blank checks instead of arriving as null.
/// </summary>
public class TotpLoginRequest
{
    public string LoginName { get; set; } = string.Empty;
    public string TotpCode { get; set; } = string.Empty;
}

public class LoginResult
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public UserAccountDto? User { get; set; }
    public RegEntpInfoDto? EntpInfo { get; set; }
}

public class SessionInfo
{
    public bool IsAuthenticated { get; set; }
    public string? UserId { get; set; }
    public string? LoginName { get; set; }
    public string? UserName { get; set; }
    public bool IsSystemUser { get; set; }
    public bool IsManagement { get; set; }
    public bool IsSaler { get; set; }
}

public class QrCreateResult
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public string? SessionId { get; set; }
    public string? QrImageData { get; set; }
    /// <summary>
    /// When creation fails, this stays at DateTime's default.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
}

public class QrStatusResult
{
    /// <summary>
    /// Either a QrLoginStatus name or the literal "Expired".
    /// </summary>
    public string Status { get; set; }
    public string? UserName { get; set; }
    public bool IsManagement { get; set; }
    public bool IsSaler { get; set; }
}
