/*
 * Sets or clears a merchant-number cookie and then redirects to /login, and only in SaaS
 * multi-merchant mode, where other modes get 404. Enter lowercases and trims the number and checks
 * its format with MerchantResolutionService. It then asks the resolver from the service provider
 * for a ready descriptor before writing the cookie. Failures return a small HTML page with a link
 * back to login instead of an error status.
 */
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Windows.Service.Services.Saas;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;

namespace Jalvanor.Erp.Windows.Service.Controllers
{
    /// <summary>
    /// 仅 SaaS 多商户模式可用的特殊入口：
    /// GET /api/saas/enter?m={商户编号}  ——按商户编号直入登录页
    /// GET /api/saas/exit                ——清除商户编号入口，回登录页
    /// </summary>
    [ApiController]
    [Route("api/saas")]
    public class SaasEntryController : ControllerBase
    {
        private readonly IServiceProvider AppServices;

        public SaasEntryController(IServiceProvider services)
        {
            AppServices = services;
        }

        [HttpGet("enter")]
        [AllowAnonymous]
        public IActionResult Enter([FromQuery] string? m)
        {
            if (!SaasModeDetector.IsMultiMerchant()) return NotFound();

            // "ABC…" and " abc… " both become the same lowercase id before validation and lookup.
            var merchantId = (m ?? string.Empty).Trim().ToLowerInvariant();
            if (!MerchantResolutionService.IsValidMerchantId(merchantId))
                return FailPage("商户编号格式不正确（应为 32 位字母数字）");

            var resolver = AppServices.GetService(typeof(MerchantResolutionService)) as MerchantResolutionService;
            // A resolver missing from the service provider and a merchant with no ready descriptor
            // both lead to the same failure page.
            if (resolver?.GetReadyDescriptor(merchantId) == null)
                return FailPage("商户不存在或尚未开通完成，请核对编号后重试");

            Response.Cookies.Append("ralnelia_merchant", merchantId, MerchantCookieOptions());
            return Redirect("/login");
        }

        [HttpGet("exit")]
        [AllowAnonymous]
        public IActionResult Exit()
        {
            if (!SaasModeDetector.IsMultiMerchant()) return NotFound();

            // Deletion passes the same options, so the cleared cookie has the same Path "/" as the
            // one Enter wrote.
            Response.Cookies.Delete("ralnelia_merchant", MerchantCookieOptions());
            return Redirect("/login");
        }

        /// <summary>
        /// SameSite=None + Secure，跨站跳转时也能带上该 Cookie。
        /// </summary>
        private static CookieOptions MerchantCookieOptions() => new CookieOptions
        {
            Path = "/",
            MaxAge = TimeSpan.FromDays(180),
            SameSite = SameSiteMode.None,
            Secure = true,
            HttpOnly = false
        };

        private ContentResult FailPage(string message)
        {
            // The message is HTML-encoded before it is inserted into the markup.
            var html = "<!DOCTYPE html><html lang=\"zh-CN\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">"
                + "<title>提示</title></head><body style=\"margin:0;display:flex;align-items:center;justify-content:center;min-height:100vh;"
                + "font-family:'Microsoft YaHei',system-ui,sans-serif;background:#f5f7fb;\"><div style=\"text-align:center;padding:32px 40px;"
                + "background:#fff;border:1px solid #e2e8f0;border-radius:12px;box-shadow:0 4px 16px rgba(15,23,42,.06);\">"
                + "<div style=\"font-size:15px;color:#334155;margin-bottom:18px;\">" + WebUtility.HtmlEncode(message) + "</div>"
                + "<a href=\"/login\" style=\"display:inline-block;padding:8px 22px;border-radius:8px;background:#2563eb;color:#fff;font-size:14px;"
                + "text-decoration:none;\">返回登录页</a></div></body></html>";
            // Returned with status 200 as a full HTML page, so the browser shows it directly.
            return Content(html, "text/html; charset=utf-8");
        }
    }
}
