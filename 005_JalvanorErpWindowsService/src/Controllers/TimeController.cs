/*
 * All three routes return one payload built fresh on each call: status ok, the service's current
 * local time and the service name.
 */
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// 本地无鉴权接口，供用户壳探测。
/// 路由：/api/time、/api/time/health、/api/time/ping。
/// </summary>
[ApiController]
[Route("api/time")]
public class TimeController : ControllerBase
{
    private static object Payload() =>
        new { status = "ok", time = DateTime.Now, service = "Jalvanor.Erp.Windows.Service" };

    [HttpGet]
    public IActionResult GetTime() => Ok(Payload());

    [HttpGet("health")]
    public IActionResult GetHealth() => Ok(Payload());

    [HttpGet("ping")]
    public IActionResult GetPing() => Ok(Payload());
}
