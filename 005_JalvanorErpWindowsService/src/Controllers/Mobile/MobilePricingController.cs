/*
 * Serves the mobile cost-change list. It passes the range, keyword and type query values unchanged
 * to MobilePricingDal and wraps the list it returns in a Code 200 reply.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 成本情报接口 v2026-08-14: 手机端"成本情报"页
/// 数据查询由 MobilePricingDal 完成
/// </summary>
[ApiController]
[Route("api/mobile/pricing")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobilePricingController : ControllerBase
{
    private readonly MobilePricingDal PricingDal;

    public MobilePricingController(MobilePricingDal pricingDal)
    {
        PricingDal = pricingDal ?? throw new ArgumentNullException(nameof(pricingDal));
    }

    /// <summary>
    /// 获取成本变动列表
    /// </summary>
    [HttpGet("cost-changes")]
    public IActionResult GetCostChanges([FromQuery] string range = "30d", [FromQuery] string? kw = null, [FromQuery] string? type = null)
    {
        try
        {
            // range defaults to "30d" and kw and type may be null; how each value filters the list
            // is decided by the DAL.
            var result = PricingDal.GetCostChanges(range, kw, type);
            return Ok(new MobileApiResult<MobileCostChangeListResultDto> { Code = 200, Data = result });
        }
        catch (Exception ex)
        {
            // Errors are still sent as HTTP 200, with Code 500 and the exception message.
            return Ok(new MobileApiResult { Code = 500, Message = "查询失败: " + ex.Message });
        }
    }
}
