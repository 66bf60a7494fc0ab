/*
 * Returns the current tenant id, system info and global settings from ISystemContext to anonymous
 * callers. When security hardening is enabled, the real settings are replaced by a newly
 * constructed default settings object.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// 系统信息接口
/// </summary>
[ApiController]
[Route("api/system-info")]
[AllowAnonymous]
public class SystemInfoController : ControllerBase
{
    private readonly ISystemContext Ctx;
    private readonly SecurityHardeningOptions Options;

    public SystemInfoController(ISystemContext ctx, SecurityHardeningOptions options)
    {
        Ctx = ctx;
        Options = options;
    }

    [HttpGet]
    public ActionResult<ShellSystemInfoDto> Get()
    {
        return new ShellSystemInfoDto
        {
            TenantId = Ctx.TenantId,
            SystemInfo = Ctx.SystemInfo,
            Settings = Options.Enabled
                ? new Jalvanor.Erp.Models.Common.CommonGlobalSystemSetting()
                : Ctx.Settings
        };
    }
}
