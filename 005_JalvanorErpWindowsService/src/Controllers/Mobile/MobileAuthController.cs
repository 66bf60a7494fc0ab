/*
 * Handles the mobile client's sign-in and some read-only store, print and staff views, answering
 * every action with HTTP 200 and a MobileApiResult whose Code carries the outcome. The PIN, TOTP
 * and password logins each find a user and then call IssueLoginResult, which stores a new refresh
 * token, its expiry and a TOTP secret on the user row and returns them with a JWT. Refresh finds
 * the user by that stored token and reissues, so each refresh token works once. Logout and
 * ChangePassword set the revoked flag that Refresh checks. PIN failures are counted in a static
 * in-memory map.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Melvonor.Mis.Web.Authentication;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 小程序/手机认证接口
    /// 直接查询 OrmDb(FreeSql) 数据库。
    /// </summary>
    [ApiController]
    [Route("api/mobile/auth")]
    public class MobileAuthController : ControllerBase
    {
        /// <summary>
        /// Used only by IssueLoginResult, to sign the access token and produce the refresh token
        /// string. It is not null-checked, so a missing service surfaces as an exception inside a
        /// login try block and ends as a Code 500 reply.
        /// </summary>
        private readonly JwtService JwtServiceInstance;
        /// <summary>
        /// Supplies TenantId, which scopes most user queries. It also supplies EntpInfo and
        /// SystemInfo for the store view and the login and profile replies.
        /// </summary>
        private readonly ISystemContext SystemContextInstance;
        /// <summary>
        /// Only GetPrintSettings reads through this DAL.
        /// </summary>
        private readonly DataParamDal DataParamDalInstance;
        /// <summary>
        /// May be null. Only LoginByPin writes to it, through a null-conditional call.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<MobileAuthController> Logger;

        /// <summary>刷新token有效天数(用完即换发新 refresh token,滑动续期)</summary>
        private const int RefreshTokenValidDays = 30;

        /// <summary>
        /// Guards every read and write of PinFailures. Both fields are static, so one map is shared
        /// by all requests even though a new controller instance is created for each request.
        /// </summary>
        private static readonly object PinGuard = new();
        /// <summary>
        /// Keyed by the stored user Id string. Count is the number of failures in the current
        /// window, and Since is the UTC time of that window's first failure. Entries live only in
        /// process memory, so a restart clears every count. An entry is removed only by a
        /// successful PIN login.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, (int Count, DateTime Since)> PinFailures = new();
        /// <summary>
        /// Works with PinLockout: the fifth failure within five minutes of the window's first
        /// failure locks the account. The lock lasts until five minutes after that first failure,
        /// not after the latest one.
        /// </summary>
        private const int PinMaxFailures = 5;
        private static readonly TimeSpan PinLockout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Only systemContext and dataParamDal are rejected when null; jwtService and logger are
        /// stored as given.
        /// </summary>
        public MobileAuthController(
            JwtService jwtService,
            ISystemContext systemContext,
            DataParamDal dataParamDal,
            Microsoft.Extensions.Logging.ILogger<MobileAuthController> logger)
        {
            JwtServiceInstance = jwtService;
            SystemContextInstance = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
            DataParamDalInstance = dataParamDal ?? throw new ArgumentNullException(nameof(dataParamDal));
            Logger = logger;
        }

        /// <summary>加载指定 userId 且仍在使用中的用户,未命中返 null。</summary>
        private UserAccountEntity? LoadActiveUser(string? userId)
        {
            // A null or empty id returns null without querying. Callers turn that into a 404, or
            // into a 403 in GetEmployees.
            if (string.IsNullOrEmpty(userId)) return null;
            // The stored Id is rendered as a string and compared with the caller's text. The user
            // must also belong to the current tenant, have State true and not be soft-deleted.
            // First yields null when no row matches.
            return OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                .Where(u => u.Id.ToString() == userId)
                .Where(u => u.TenantId == SystemContextInstance.TenantId)
                .Where(u => u.State == true)
                .Where(u => u.IsDeleted == false)
                .First();
        }

        /// <summary>PIN 登录(主要方式)</summary>
        [HttpPost("login/pin")]
        public IActionResult LoginByPin([FromBody] MobilePinLoginRequest request)
        {
            try
            {
                // Both fields are required before any lookup, so an incomplete request never
                // touches the database or the failure counter.
                if (string.IsNullOrEmpty(request.UserId) || string.IsNullOrEmpty(request.Pin))
                    return Ok(new MobileApiResult { Code = 400, Message = "用户ID和PIN码不能为空" });

                var user = LoadActiveUser(request.UserId);
                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在或已停用" });

                // The counter key comes from the stored Id rather than from the request text, so
                // any id text that resolves to the same row shares one counter.
                var pinKey = user.Id.ToString();
                lock (PinGuard)
                {
                    // The lock is checked before the PIN is compared, so while locked even the
                    // correct PIN gets Code 429. Example: failures at 10:00, 10:01, 10:02, 10:03
                    // and 10:04 leave Count 5 with Since 10:00, and requests are refused until
                    // 10:05. After 10:05 the window test fails and the attempt is judged normally.
                    if (PinFailures.TryGetValue(pinKey, out var fail) && fail.Count >= PinMaxFailures
                        && DateTime.UtcNow - fail.Since < PinLockout)
                        return Ok(new MobileApiResult { Code = 429, Message = "PIN码错误次数过多，请稍后再试" });
                }

                // A user with no stored PIN can never pass, whatever the request sends. The
                // comparison is exact ordinal string equality.
                var isValid = !string.IsNullOrEmpty(user.MobilePin) && user.MobilePin == request.Pin;
                lock (PinGuard)
                {
                    // A success clears the entry. A failure inside the window keeps the original
                    // Since and adds one. A failure with no entry, or after the window has run
                    // out, starts a new window at Count 1. Continuing the example, a failure at
                    // 10:06 resets the entry to (1, 10:06).
                    if (isValid)
                        PinFailures.Remove(pinKey);
                    else if (PinFailures.TryGetValue(pinKey, out var f) && DateTime.UtcNow - f.Since < PinLockout)
                        PinFailures[pinKey] = (f.Count + 1, f.Since);
                    else
                        PinFailures[pinKey] = (1, DateTime.UtcNow);
                }

                if (!isValid)
                    return Ok(new MobileApiResult { Code = 401, Message = "PIN码错误" });

                return IssueLoginResult(user);
            }
            catch (Exception ex)
            {
                // Only this endpoint logs the exception, and its reply carries a fixed message
                // instead of the exception text.
                Logger?.LogError(ex, "MobileAuth.LoginByPin failed.");
                return Ok(new MobileApiResult { Code = 500, Message = "登录失败，请稍后重试" });
            }
        }

        /// <summary>扫码 + TOTP 验证码登录</summary>
        [HttpPost("login/totp")]
        public IActionResult LoginByTotp([FromBody] MobileTotpLoginRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.UserId) || string.IsNullOrEmpty(request.Code))
                    return Ok(new MobileApiResult { Code = 400, Message = "参数不完整" });

                var user = LoadActiveUser(request.UserId);
                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在或已停用" });

                // A user with no stored secret cannot use TOTP login until BindDevice or any
                // successful login has saved one.
                if (string.IsNullOrEmpty(user.TotpSecret))
                    return Ok(new MobileApiResult { Code = 400, Message = "该用户未设置TOTP密钥" });

                // The stored secret is Base32 text. Malformed text throws inside ToBytes and ends
                // as Code 500 through the catch.
                var totp = new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(user.TotpSecret));
                // A window of one step on each side accepts a code from the previous, current or
                // next time step. This tolerates small clock differences between the phone and the
                // server. The matched step number is discarded.
                if (!totp.VerifyTotp(request.Code, out long _, new OtpNet.VerificationWindow(1, 1)))
                    return Ok(new MobileApiResult { Code = 401, Message = "验证码错误或已过期" });

                return IssueLoginResult(user);
            }
            catch (Exception ex)
            {
                // Any failure, including a bad stored secret or a database error, is reported as
                // Code 500 with the exception message appended.
                return Ok(new MobileApiResult { Code = 500, Message = "登录失败: " + ex.Message });
            }
        }

        /// <summary>账号+密码登录</summary>
        [HttpPost("login/password")]
        public IActionResult LoginByPassword([FromBody] MobilePasswordLoginRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.LoginName) || string.IsNullOrEmpty(request.Password))
                    return Ok(new MobileApiResult { Code = 400, Message = "账号和密码不能为空" });

                // The password is matched inside the query by plain equality with whatever the
                // client sends, so the client must send it in its stored form. ChangePassword
                // stores uppercase 32-character MD5 hex. The only other conditions are tenant and
                // State.
                var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.LoginName == request.LoginName && u.Password == request.Password)
                    .Where(u => u.TenantId == SystemContextInstance.TenantId)
                    .Where(u => u.State == true)
                    .First();

                if (user == null)
                    return Ok(new MobileApiResult { Code = 401, Message = "账号或密码错误" });

                return IssueLoginResult(user);
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "登录失败: " + ex.Message });
            }
        }

        /// <summary>刷新Token(滑动续期:每次刷新都换发新 refresh token + 延 30 天)</summary>
        [HttpPost("refresh")]
        public IActionResult Refresh([FromBody] MobileRefreshRequest request)
        {
            try
            {
                // The null-conditional covers a null request object as well as a blank token.
                if (string.IsNullOrWhiteSpace(request?.RefreshToken))
                    return Ok(new MobileApiResult { Code = 400, Message = "RefreshToken 不能为空" });

                // The user is found by the refresh token value alone, with no tenant condition.
                // IssueLoginResult overwrites this column on every issue, so a token already used
                // to refresh no longer matches any row and gets Code 401.
                var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.MobileRefreshToken == request.RefreshToken)
                    .Where(u => u.State == true)
                    .Where(u => u.IsDeleted == false)
                    .First();

                if (user == null)
                    return Ok(new MobileApiResult { Code = 401, Message = "RefreshToken 无效或账号已停用" });

                if (user.MobileRefreshTokenRevoked == true)
                    return Ok(new MobileApiResult { Code = 401, Message = "RefreshToken 已吊销" });

                // A missing expiry counts as expired. Expiry is compared with local DateTime.Now,
                // the same clock IssueLoginResult uses when it writes the value.
                if (!user.MobileRefreshTokenExpireAt.HasValue || user.MobileRefreshTokenExpireAt.Value < DateTime.Now)
                    return Ok(new MobileApiResult { Code = 401, Message = "RefreshToken 已过期" });

                // 滑动续期: 发新 token(access + refresh,新 refresh 重新计时 30 天)
                return IssueLoginResult(user);
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "刷新失败: " + ex.Message });
            }
        }

        /// <summary>登出 — 吊销 refresh token,之后调 refresh 会 401 强制重登</summary>
        [HttpPost("logout")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult Logout()
        {
            try
            {
                // Either claim spelling is accepted. The id comes from the bearer token, never
                // from the request body.
                var userId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // Only the revoked flag changes; the stored token and its expiry stay as they are.
                // Nothing here affects the access token already issued. The next successful login
                // clears the flag again in IssueLoginResult.
                OrmDb.Instance.Fsql.Update<UserAccountEntity>()
                    .Set(u => u.MobileRefreshTokenRevoked, true)
                    .Where(u => u.Id.ToString() == userId)
                    .ExecuteAffrows();

                // Code 200 is returned whether or not a row was updated, because the affected-row
                // count is not checked.
                return Ok(new MobileApiResult { Code = 200, Message = "已登出" });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "登出失败: " + ex.Message });
            }
        }

        /// <summary>绑定小程序设备</summary>
        [HttpPost("bind-device")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult BindDevice([FromBody] MobileBindDeviceRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request?.DeviceId))
                    return Ok(new MobileApiResult { Code = 400, Message = "参数不完整" });

                var userId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // request.UserId is optional. When given, it must equal the token's id ignoring
                // case, so a device can only be bound to the signed-in account.
                if (!string.IsNullOrEmpty(request.UserId)
                    && !string.Equals(request.UserId, userId, StringComparison.OrdinalIgnoreCase))
                    return Ok(new MobileApiResult { Code = 403, Message = "只能绑定当前登录账号" });

                var user = LoadActiveUser(userId);
                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在或已停用" });

                // Twenty random bytes encode to 32 Base32 characters (20 × 8 / 5). A new secret is
                // generated on every call and replaces any existing one, so codes built from the
                // old secret stop verifying in LoginByTotp.
                var secret = OtpNet.Base32Encoding.ToString(OtpNet.KeyGeneration.GenerateRandomKey(20));

                OrmDb.Instance.Fsql.Update<UserAccountEntity>()
                    .Set(u => u.TotpSecret, secret)
                    .Set(u => u.MobileDeviceId, request.DeviceId)
                    .Where(u => u.Id == user.Id)
                    .ExecuteAffrows();

                // The new secret is returned so the device can start producing codes for
                // LoginByTotp.
                return Ok(new MobileApiResult<MobileBindResult>
                {
                    Code = 200,
                    Message = "绑定成功",
                    Data = new MobileBindResult
                    {
                        TotpSecret = secret,
                        UserId = user.Id.ToString(),
                        UserName = user.UserName,
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "绑定失败: " + ex.Message });
            }
        }

        /// <summary>生成扫码绑定二维码</summary>
        [HttpGet("qr-code/{userId}")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult GenerateQrCode(string userId)
        {
            try
            {
                // The route id decides both the lookup and the QR text. This query has no tenant,
                // State or IsDeleted condition.
                var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.Id.ToString() == userId)
                    .First();

                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在" });

                var serverIp = GetLocalIpAddress();
                // Pipe-separated fields: the server's IPv4 address, the port literal 5000, the
                // route userId and the tenant. For example, address A, user U and tenant T give
                // "A|5000|U|T".
                var qrContent = $"{serverIp}|5000|{userId}|{SystemContextInstance.TenantId}";

                return Ok(new MobileApiResult<MobileQrCodeData>
                {
                    Code = 200,
                    Data = new MobileQrCodeData
                    {
                        QrContent = qrContent,
                        ServerIp = serverIp,
                        ServerPort = 5000,
                        UserId = userId,
                        TenantId = SystemContextInstance.TenantId,
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "生成失败: " + ex.Message });
            }
        }

        /// <summary>获取门店信息（供手机端显示）</summary>
        [HttpGet("store-info")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult GetStoreInfo()
        {
            try
            {
                var entpInfo = SystemContextInstance.EntpInfo;
                if (entpInfo == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "企业信息尚未注册" });

                // Blank parts are dropped before joining with single spaces. Province P, a blank
                // city and area R give "P R"; three blank parts give an empty string.
                var region = string.Join(" ", new[] {
                    entpInfo.RegAddressProvince,
                    entpInfo.RegAddressCity,
                    entpInfo.RegAddressArea
                }.Where(s => !string.IsNullOrWhiteSpace(s)));

                // LicenseEndTime is filled from LicenseEndDate, Region is the joined string above,
                // and TenantId comes from the system context.
                return Ok(new MobileApiResult<MobileStoreInfo>
                {
                    Code = 200,
                    Data = new MobileStoreInfo
                    {
                        EntpName = entpInfo.EntpName,
                        EntpNameSimple = entpInfo.EntpNameSimple,
                        License = entpInfo.License,
                        SocialCreditCode = entpInfo.SocialCreditCode,
                        RegAddress = entpInfo.RegAddress,
                        Region = region,
                        LegalRepresentative = entpInfo.LegalRepresentative,
                        Manager = entpInfo.Manager,
                        QualityManager = entpInfo.QualityManager,
                        OperateMode = entpInfo.OperateMode,
                        ContactPerson = entpInfo.ContactPerson,
                        ContactPersonPhone = entpInfo.ContactPersonPhone,
                        BusinessScope = entpInfo.BusinessScope,
                        LicenseApproveDate = entpInfo.LicenseApproveDate,
                        LicenseUsefulDate = entpInfo.LicenseUsefulDate,
                        IsFixedMedical = entpInfo.IsFixedMedical,
                        IsTraceCode = entpInfo.IsTraceCode,
                        YBEndTime = entpInfo.YBEndTime,
                        TraceCodeEndTime = entpInfo.TraceCodeEndTime,
                        LicenseEndTime = entpInfo.LicenseEndDate,
                        TenantId = SystemContextInstance.TenantId,
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "获取门店信息失败: " + ex.Message });
            }
        }

        /// <summary>获取打印/小票相关设置(供手机端在设置-本店设置中展示)</summary>
        [HttpGet("print-settings")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult GetPrintSettings()
        {
            try
            {
                var tenantId = SystemContextInstance.TenantId;
                // These are the tenant data-parameter codes read here. The last one feeds
                // PrtUpSpan, even though its name has the Is prefix.
                var codes = new[] { "IsPrintName", "IsPrintDetail", "IsPayListType", "IsPrtUpSpan" };
                var list = DataParamDalInstance.GetDataParamsByCodes(tenantId, codes);
                // ToDictionary throws on a repeated or null Code, and the catch turns that into
                // Code 500. A null Value becomes an empty string, which Get then treats as
                // missing.
                var map = list.ToDictionary(x => x.Code!, x => x.Value ?? "");

                // A missing or empty value yields the fallback.
                string Get(string code, string fallback = "") => map.TryGetValue(code, out var v) && !string.IsNullOrEmpty(v) ? v : fallback;
                // Only "1", or "true" in any letter case, counts as true. Missing values, "0",
                // "yes" and everything else give false.
                bool GetBool(string code) => Get(code) == "1" || string.Equals(Get(code), "true", StringComparison.OrdinalIgnoreCase);
                // A missing value falls back to the fallback's text, which parses back to the
                // fallback. Unparsable text such as "2a" also gives the fallback, while "3" gives
                // 3.
                int GetInt(string code, int fallback = 0) => int.TryParse(Get(code, fallback.ToString()), out var v) ? v : fallback;

                // 默认打印模板
                var defaultTemplates = OrmDb.Instance.Fsql.Select<PrintTemplateSettingEntity>()
                    .Where(t => t.TenantId == tenantId && t.IsDefault == true)
                    .OrderBy(t => t.ModuleName)
                    .ToList();

                // Default templates arrive ordered by ModuleName. Null names and file names are
                // sent as empty strings.
                return Ok(new MobileApiResult<MobilePrintSettings>
                {
                    Code = 200,
                    Data = new MobilePrintSettings
                    {
                        IsPrintName = GetBool("IsPrintName"),
                        IsPrintDetail = GetBool("IsPrintDetail"),
                        IsPayListType = GetBool("IsPayListType"),
                        PrtUpSpan = GetInt("IsPrtUpSpan"),
                        DefaultTemplates = defaultTemplates.Select(t => new MobilePrintTemplateItem
                        {
                            ModuleName = t.ModuleName ?? "",
                            TemplateName = t.TemplateName ?? "",
                            TemplateFileName = t.TemplateFileName ?? "",
                        }).ToList(),
                        TenantId = tenantId,
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "获取打印设置失败: " + ex.Message });
            }
        }

        /// <summary>获取当前登录用户资料</summary>
        [HttpGet("profile")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult GetProfile()
        {
            try
            {
                var userId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // The user is found by the token's id only, with no tenant, State or IsDeleted
                // condition.
                var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.Id.ToString() == userId)
                    .First();

                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在" });

                // RoleName uses TranslateUserType, whose labels differ from those of
                // TranslateUserTypeLabel used by GetEmployees. The same user can therefore show
                // different labels in the two views.
                var roleName = TranslateUserType(user.UserType, user.IsManagement);
                var storeName = SystemContextInstance.SystemInfo?.Name ?? string.Empty;
                // A missing LastShiftTime becomes DateTime.MinValue rather than null, and that
                // shift time is what is reported as the last login time.
                var lastLogin = user.LastShiftTime ?? DateTime.MinValue;

                return Ok(new MobileApiResult<MobileUserProfile>
                {
                    Code = 200,
                    Data = new MobileUserProfile
                    {
                        UserId = user.Id.ToString(),
                        UserName = user.UserName ?? "",
                        LoginName = user.LoginName ?? "",
                        Phone = user.Phone ?? "",
                        UserType = user.UserType ?? "",
                        IsManagement = user.IsManagement,
                        IsSaler = user.IsSaler,
                        RoleName = roleName,
                        StoreName = storeName,
                        LastLoginTime = lastLogin,
                    }
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }

        /// <summary>账号类型 → 中文显示</summary>
        private static string TranslateUserType(string? userType, bool isManagement)
        {
            // A blank type falls back on isManagement: the administrator label when it is set, the
            // clerk label otherwise. A non-blank type never consults isManagement.
            if (string.IsNullOrWhiteSpace(userType))
                return isManagement ? "管理员" : "店员";

            // Matching is case-insensitive on the trimmed text. Management and Admin share one
            // label, and three spellings map to the clerk label. An unknown type is returned
            // trimmed but untranslated, so " Driver " becomes "Driver".
            var t = userType.Trim();
            if (t.Equals("Management", StringComparison.OrdinalIgnoreCase)) return "管理员";
            if (t.Equals("Manager", StringComparison.OrdinalIgnoreCase)) return "店长";
            if (t.Equals("Admin", StringComparison.OrdinalIgnoreCase)) return "管理员";
            if (t.Equals("Cashier", StringComparison.OrdinalIgnoreCase)) return "收银员";
            if (t.Equals("Sales", StringComparison.OrdinalIgnoreCase)
                || t.Equals("Saler", StringComparison.OrdinalIgnoreCase)
                || t.Equals("Salesman", StringComparison.OrdinalIgnoreCase)) return "店员";
            if (t.Equals("Pharmacist", StringComparison.OrdinalIgnoreCase)) return "药师";
            return t;
        }

        /// <summary>设置PIN码</summary>
        [HttpPost("set-pin")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult SetPin([FromBody] MobileSetPinRequest request)
        {
            try
            {
                // The PIN must be exactly six characters, each passing char.IsDigit, which accepts
                // any Unicode decimal digit and not only 0 to 9. LoginByPin later compares the
                // stored PIN by exact string equality.
                if (string.IsNullOrEmpty(request.Pin) || request.Pin.Length != 6 || !request.Pin.All(char.IsDigit))
                    return Ok(new MobileApiResult { Code = 400, Message = "PIN码必须为6位数字" });

                var userId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // The new PIN replaces the old one without asking for it. The in-memory failure
                // counter is left alone, so an active lockout still runs out on its own clock.
                OrmDb.Instance.Fsql.Update<UserAccountEntity>()
                    .Set(u => u.MobilePin, request.Pin)
                    .Where(u => u.Id.ToString() == userId)
                    .ExecuteAffrows();

                return Ok(new MobileApiResult { Code = 200, Message = "PIN码设置成功" });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "设置失败: " + ex.Message });
            }
        }

        /// <summary>修改登录密码(我的页面)。
        /// 客户端必须先用 SecurityExtensions.TranslateMd5() 在前端把明文密码转 MD5 大写(32 位 hex)再传上来,
        /// 后端不再二次哈希。对 OldPassword 也要求是 32 位 hex。
        /// 校验: 旧密码 = 数据库当前密码(不区分大小写);新密码需 32 位 hex,且必须与旧密码不同。
        /// 通过后写库 + 吊销 refresh token,强制用户重新登录。</summary>
        [HttpPost("change-password")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult ChangePassword([FromBody] MobileChangePasswordRequest request)
        {
            try
            {
                if (request == null || string.IsNullOrEmpty(request.OldPassword) || string.IsNullOrEmpty(request.NewPassword))
                    return Ok(new MobileApiResult { Code = 400, Message = "旧密码和新密码均不能为空" });

                // 客户端必须先 TranslateMd5() 转 32 位 hex,不是 hex 则直接拒绝。
                if (!IsValidMd5Hex(request.OldPassword) || !IsValidMd5Hex(request.NewPassword))
                    return Ok(new MobileApiResult { Code = 400, Message = "密码格式错误 (需 32 位 MD5)，请升级客户端" });

                // The comparison ignores case, so the same hash in a different case counts as
                // unchanged.
                if (string.Equals(request.OldPassword, request.NewPassword, StringComparison.OrdinalIgnoreCase))
                    return Ok(new MobileApiResult { Code = 400, Message = "新密码不能与旧密码相同" });

                var userId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                if (string.IsNullOrEmpty(userId))
                    return Ok(new MobileApiResult { Code = 401, Message = "未授权" });

                // The user is found by the token's id only, with no tenant or State condition.
                var user = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.Id.ToString() == userId)
                    .First();
                if (user == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "用户不存在" });

                // The stored password is compared ignoring case, so a hash saved in lowercase
                // still matches an uppercase old password.
                if (!string.Equals(user.Password, request.OldPassword, StringComparison.OrdinalIgnoreCase))
                    return Ok(new MobileApiResult { Code = 401, Message = "旧密码错误" });

                // 新密码强制大写 (与 TranslateMd5 对齐)
                var newPasswordToSave = request.NewPassword.ToUpperInvariant();

                // Password and revoked flag change in one update. A later Refresh answers 401
                // until the user logs in again, and that login clears the flag.
                OrmDb.Instance.Fsql.Update<UserAccountEntity>()
                    .Set(u => u.Password, newPasswordToSave)
                    .Set(u => u.MobileRefreshTokenRevoked, true)
                    .Where(u => u.Id == user.Id)
                    .ExecuteAffrows();

                return Ok(new MobileApiResult { Code = 200, Message = "密码修改成功, 请重新登录" });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "修改失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 判断字符串是否合法 MD5 32 位大写/小写 hex.
        /// 用于 change-password 入参校验,确保 old/new 密码都是客户端 TranslateMd5() 后的 hex 格式.
        /// </summary>
        private static bool IsValidMd5Hex(string s)
        {
            // Null, empty or any length other than 32 fails before the character scan.
            if (string.IsNullOrEmpty(s) || s.Length != Md5HexLength)
                return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // The explicit ranges accept only ASCII 0-9, A-F and a-f, so a 32-character string
                // containing one 'g' fails.
                bool isHex = (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
                if (!isHex) return false;
            }
            return true;
        }

        /// <summary>MD5 hex 固定为 32 位.</summary>
        private const int Md5HexLength = 32;

        /// <summary>获取员工列表(管理员-员工管理页面)</summary>
        [HttpGet("employees")]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        public IActionResult GetEmployees()
        {
            try
            {
                var tenantId = SystemContextInstance.TenantId;

                // The caller must resolve through LoadActiveUser, meaning active, not deleted and
                // in the current tenant, and must have IsManagement. A missing claim also ends in
                // 403, because LoadActiveUser returns null for it.
                var callerId = User.FindFirst("userId")?.Value ?? User.FindFirst("UserId")?.Value;
                var caller = LoadActiveUser(callerId);
                if (caller == null || !caller.IsManagement)
                    return Ok(new MobileApiResult { Code = 403, Message = "无权限" });

                // Disabled accounts are included. The two ordering calls put State true rows first
                // and then order by UserCode.
                var users = OrmDb.Instance.Fsql.Select<UserAccountEntity>()
                    .Where(u => u.TenantId == tenantId)
                    .Where(u => u.IsDeleted == false)
                    .OrderByDescending(u => u.State)
                    .OrderBy(u => u.UserCode)
                    .ToList();

                // With no users, zero counts and an empty list are returned without querying
                // roles.
                if (users == null || users.Count == 0)
                {
                    return Ok(new MobileApiResult<MobileEmployeeListResult>
                    {
                        Code = 200,
                        Data = new MobileEmployeeListResult
                        {
                            TenantId = tenantId,
                            TotalCount = 0,
                            ActiveCount = 0,
                            ManagementCount = 0,
                            SalerCount = 0,
                            Items = new System.Collections.Generic.List<MobileEmployeeListItem>(),
                        },
                    });
                }

                // 拉所有相关角色绑定 + 角色定义,按 UserId 聚合成 roleName 列表
                var userIds = users.Select(u => u.Id.ToString()).ToList();
                // Role bindings keep ids as strings and are matched here against u.Id.ToString().
                // The lookups below normalise both sides with NormalizeGuid, so differing GUID
                // text formats still pair up.
                var allUserRoles = OrmDb.Instance.Fsql.Select<SysUserRoleEntity>()
                    .Where(r => r.TenantId == tenantId)
                    .Where(r => userIds.Contains(r.UserId))
                    .ToList();

                var roleIds = allUserRoles.Select(r => r.RoleId).Distinct().ToList();
                // ToDictionary throws if two roles normalise to the same key, which ends as Code
                // 500.
                var roleDict = OrmDb.Instance.Fsql.Select<SysRoleEntity>()
                    .Where(r => r.TenantId == tenantId)
                    .Where(r => roleIds.Contains(r.Id.ToString()))
                    .ToList()
                    .ToDictionary(r => NormalizeGuid(r.Id.ToString()), r => r.RoleName ?? "");

                // For each user, role ids with no matching role or with a blank name are dropped,
                // and repeated names appear once. Example: bindings to R1, R1 and an unknown R9,
                // where R1 is named X, give ["X"].
                var userRoleMap = allUserRoles
                    .GroupBy(r => NormalizeGuid(r.UserId))
                    .ToDictionary(
                        g => g.Key,
                        g => g
                            .Select(r => roleDict.TryGetValue(NormalizeGuid(r.RoleId), out var n) ? n : "")
                            .Where(n => !string.IsNullOrWhiteSpace(n))
                            .Distinct()
                            .ToList());

                var items = users.Select(u =>
                {
                    var idStr = u.Id.ToString();
                    // A user with no bindings gets null roles here. That becomes an empty Roles
                    // list and a RolesText equal to the type label.
                    userRoleMap.TryGetValue(NormalizeGuid(idStr), out var roles);
                    var typeLabel = TranslateUserTypeLabel(u.UserType, u.IsManagement);
                    return new MobileEmployeeListItem
                    {
                        UserId = idStr,
                        UserCode = u.UserCode ?? "",
                        UserName = u.UserName ?? "",
                        LoginName = u.LoginName ?? "",
                        Phone = u.Phone ?? "",
                        UserType = u.UserType ?? "",
                        UserTypeLabel = typeLabel,
                        IsManagement = u.IsManagement,
                        IsSaler = u.IsSaler,
                        State = u.State,
                        Roles = roles ?? new System.Collections.Generic.List<string>(),
                        RolesText = roles != null && roles.Count > 0
                            ? string.Join(" · ", roles)
                            : typeLabel,
                    };
                }).ToList();

                // SalerCount excludes salers who are also management, so ManagementCount plus
                // SalerCount never exceeds TotalCount.
                return Ok(new MobileApiResult<MobileEmployeeListResult>
                {
                    Code = 200,
                    Data = new MobileEmployeeListResult
                    {
                        TenantId = tenantId,
                        TotalCount = items.Count,
                        ActiveCount = items.Count(i => i.State),
                        ManagementCount = items.Count(i => i.IsManagement),
                        SalerCount = items.Count(i => i.IsSaler && !i.IsManagement),
                        Items = items,
                    },
                });
            }
            catch (Exception ex)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "获取员工列表失败: " + ex.Message });
            }
        }

        // ==========================================
        // 辅助方法
        // ==========================================

        /// <summary>签发登录/刷新响应(access + refresh + totp secret)。
        /// 滑动续期策略: 每次登录/刷新都生成新 refresh token 并替换 DB 中旧值,
        /// 同时刷新 30 天过期时间。旧 refresh token 自然失效, 降低被窃取的泄露窗口。</summary>
        private IActionResult IssueLoginResult(UserAccountEntity user)
        {
            // The access token, refresh token and both expiry times are created fresh for every
            // login and every refresh.
            var token = JwtServiceInstance.GenerateToken(user.LoginName, user.Id.ToString(), user.UserName);
            var refreshToken = JwtServiceInstance.GenerateRefreshToken();
            // Example: a token issued on day D is valid until D+30. Refreshing on day D+10
            // replaces it with one valid until D+40, and the old token then matches no row.
            var refreshExpireAt = DateTime.Now.AddDays(RefreshTokenValidDays);

            var totpSecret = user.TotpSecret;
            // An existing secret is kept, so logging in leaves enrolled authenticators working. A
            // missing secret is created the same way as in BindDevice and saved in the same
            // update.
            if (string.IsNullOrWhiteSpace(totpSecret))
            {
                totpSecret = OtpNet.Base32Encoding.ToString(
                    OtpNet.KeyGeneration.GenerateRandomKey(20));
            }

            // Writing the new token and clearing the revoked flag in one step has two effects.
            // Revocation by Logout or ChangePassword lasts only until the next successful login,
            // and the previous refresh token can no longer be used.
            OrmDb.Instance.Fsql.Update<UserAccountEntity>()
                .Set(u => u.MobileRefreshToken, refreshToken)
                .Set(u => u.MobileRefreshTokenExpireAt, refreshExpireAt)
                .Set(u => u.MobileRefreshTokenRevoked, false)
                .Set(u => u.TotpSecret, totpSecret)
                .Where(u => u.Id == user.Id)
                .ExecuteAffrows();

            // ExpiresAt is computed here as seven days from now; it is not read from the generated
            // token.
            return Ok(new MobileApiResult<MobileLoginResult>
            {
                Code = 200,
                Message = "登录成功",
                Data = new MobileLoginResult
                {
                    Token = token,
                    RefreshToken = refreshToken,
                    RefreshTokenExpireAt = refreshExpireAt,
                    UserId = user.Id.ToString(),
                    UserName = user.UserName ?? "",
                    LoginName = user.LoginName ?? "",
                    TotpSecret = totpSecret,
                    UserType = user.UserType ?? "",
                    IsManagement = user.IsManagement,
                    TenantId = user.TenantId,
                    StoreName = SystemContextInstance.SystemInfo?.Name ?? string.Empty,
                    ExpiresAt = DateTime.Now.AddDays(7),
                }
            });
        }

        /// <summary>
        /// Returns the first IPv4 address that the local host name resolves to. If there is no IPv4
        /// entry, or any DNS error occurs, it returns the loopback address.
        /// </summary>
        private string GetLocalIpAddress()
        {
            try
            {
                var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                var ip = host.AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                return ip?.ToString() ?? "127.0.0.1";
            }
            catch
            {
                return "127.0.0.1";
            }
        }

        /// <summary>角色相关 GUID 比对时统一大小写 + 大括号 + 短横,避免不同 ORM 输出格式不一致导致匹配失败。</summary>
        internal static string NormalizeGuid(string? raw)
        {
            // Example: "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}" and
            // "3f2504e04f8911d39a0c0305e82c3301" both become
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301". Non-GUID text is only trimmed and
            // lowercased, and blank input gives an empty string.
            if (string.IsNullOrWhiteSpace(raw)) return string.Empty;
            var trimmed = raw.Trim();
            if (!Guid.TryParse(trimmed, out var g))
                return trimmed.ToLowerInvariant();
            return g.ToString("D"); // 小写 + 短横
        }

        /// <summary>把后端 UserType 字符串翻译为手机端可读中文。</summary>
        internal static string TranslateUserTypeLabel(string? t, bool isMgmt)
        {
            // This differs from TranslateUserType in two ways. Management and Salesman are not
            // recognised and come back trimmed but unchanged, and a blank type with isMgmt gives
            // the store-manager label instead of the administrator label.
            if (!string.IsNullOrWhiteSpace(t))
            {
                var trimmed = t.Trim();
                if (trimmed.Equals("Manager", StringComparison.OrdinalIgnoreCase)) return "店长";
                if (trimmed.Equals("Admin", StringComparison.OrdinalIgnoreCase)) return "管理员";
                if (trimmed.Equals("Cashier", StringComparison.OrdinalIgnoreCase)) return "收银员";
                if (trimmed.Equals("Sales", StringComparison.OrdinalIgnoreCase)
                    || trimmed.Equals("Saler", StringComparison.OrdinalIgnoreCase)) return "店员";
                if (trimmed.Equals("Pharmacist", StringComparison.OrdinalIgnoreCase)) return "药师";
                return trimmed;
            }
            return isMgmt ? "店长" : "店员";
        }
    }
}
