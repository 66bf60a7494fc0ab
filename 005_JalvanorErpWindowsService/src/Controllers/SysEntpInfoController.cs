/*
 * Exposes the enterprise registration record and the loaded system info. Pulling registration data
 * goes through AdminEntpInfoService, reading and updating the record goes through SysEntpInfoDal,
 * and system info comes from the shared ISystemContext. Every action catches any exception and
 * answers 500 with the exception message wrapped in ApiResult.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

[ApiController]
[Route("api/[controller]")]
/// <summary>企业注册信息</summary>
public class SysEntpInfoController : ControllerBase
{
    private readonly SysEntpInfoDal Dal;
    private readonly AdminEntpInfoService AdminEntpSvc;
    private readonly ISystemContext SystemContext;

    public SysEntpInfoController(
        AdminEntpInfoService adminEntpInfoService,
        SysEntpInfoDal dal,
        ISystemContext systemContext
    )
    {
        AdminEntpSvc = adminEntpInfoService;
        // The DAL and context are null-checked here, while the admin service is stored as given.
        Dal = dal ?? throw new ArgumentNullException(nameof(dal));
        SystemContext =
            systemContext ?? throw new ArgumentNullException(nameof(systemContext));
    }

    [HttpPost("pull-registered")]
    public async Task<IActionResult> PullRegistered([FromBody] PullRegisteredParam input)
    {
        try
        {
            var result = await AdminEntpSvc.PullRegisteredAsync(input);
            return Ok(result);
        }
        catch (Exception ex)
        {
            return StatusCode(500, new ApiResult<string>(ex.Message));
        }
    }

    [HttpGet("system-info")]
    public IActionResult GetSystemInfo()
    {
        try
        {
            var systemInfo = SystemContext.SystemInfo;
            // Null system info means the context has not been filled yet, and this is reported as
            // a 500 rather than an empty 200.
            if (systemInfo == null)
                return StatusCode(500, new ApiResult<string>("系统信息尚未初始化"));

            return Ok(systemInfo);
        }
        catch (Exception ex)
        {
            return StatusCode(500, new ApiResult<string>(ex.Message));
        }
    }

    [HttpGet("get")]
    public IActionResult Get()
    {
        try
        {
            var regInfo = Dal.GetRegEntpInfo();
            if (regInfo == null)
            {
                // No stored registration yields a 200 with an empty body, not a 404.
                return Ok(null);
            }

            // 只返回公开信息，不返回敏感信息
            var publicInfo = new EntpRegPublicDto
            {
                EntpName = regInfo.EntpName,
                Mobile = regInfo.Mobile,
                TenantId = regInfo.TenantId,
                SocialCreditCode = regInfo.SocialCreditCode,
                License = regInfo.License
            };

            return Ok(publicInfo);
        }
        catch (Exception ex)
        {
            return StatusCode(500, new ApiResult<string>(ex.Message));
        }
    }

    [HttpPost("update")]
    public IActionResult Update([FromBody] RegEntpInfoDto input)
    {
        try
        {
            // The DAL result is returned directly, and input is passed to it unchanged.
            var regInfo = Dal.Update(input);
            return Ok(regInfo);
        }
        catch (Exception ex)
        {
            return StatusCode(500, new ApiResult<string>(ex.Message));
        }
    }
}

/// <summary>公开的企业注册信息 DTO，不含敏感字段</summary>
public class EntpRegPublicDto
{
    /// <summary>
    /// Only these five fields of the registration record reach callers, and each starts as an empty
    /// string.
    /// </summary>
    public string EntpName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string SocialCreditCode { get; set; } = string.Empty;
    public string License { get; set; } = string.Empty;
}
