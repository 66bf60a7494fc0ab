/*
 * Exposes one bearer-authenticated GET endpoint that copies the trace-code feature switches from
 * the shared system settings and returns them to mobile clients as four booleans inside a result
 * envelope. A missing settings object yields all false. Any exception is logged and reported
 * through the envelope's own code.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

[ApiController]
[Route("api/mobile/config")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileConfigController : ControllerBase
{
    /// <summary>
    /// Both are injected, and the constructor rejects null for either, so GetFeatures uses them
    /// without checks.
    /// </summary>
    private readonly ISystemContext SystemContext;
    private readonly ILogger<MobileConfigController> Logger;

    public MobileConfigController(ISystemContext systemContext, ILogger<MobileConfigController> logger)
    {
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    [HttpGet("features")]
    public IActionResult GetFeatures()
    {
        try
        {
            var settings = SystemContext.Settings;
            // Each switch falls back to false when Settings is null, so absent settings give the
            // client four false flags rather than an error.
            var features = new MobileConfigFeatures
            {
                IsUseAlibabaTraceCode = settings?.IsUseAlibabaTraceCode ?? false,
                IsAllowUserInputTraceCode = settings?.IsAllowUserInputTraceCode ?? false,
                TraceUploadEnabled = settings?.TraceUploadEnabled ?? false,
                TraceUploadAutoEnabled = settings?.TraceUploadAutoEnabled ?? false
            };
            return Ok(new MobileApiResult<MobileConfigFeatures> { Code = 200, Message = "", Data = features });
        }
        catch (Exception e)
        {
            Logger.LogError(e, "读取手机端功能开关失败");
            // Failures still return HTTP 200, and only the envelope Code of 500 marks the error,
            // so clients must read Code rather than the HTTP status.
            return Ok(new MobileApiResult { Code = 500, Message = "读取功能开关失败，请稍后重试" });
        }
    }
}

/// <summary>
/// Response payload; each property takes its value from the setting of the same name.
/// </summary>
public class MobileConfigFeatures
{
    public bool IsUseAlibabaTraceCode { get; set; }
    public bool IsAllowUserInputTraceCode { get; set; }
    public bool TraceUploadEnabled { get; set; }
    public bool TraceUploadAutoEnabled { get; set; }
}
