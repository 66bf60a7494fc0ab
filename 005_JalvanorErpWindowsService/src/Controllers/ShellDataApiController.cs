/*
 * Answers authorized requests under api/shell-data with the saved default print template for a
 * module, drawn from the current tenant or the system default. The constructor stores injected
 * services in readonly fields, and the action queries through Fsql, scoped by CurrentUser's
 * tenant.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

[ApiController]
[Route("api/shell-data")]
[Authorize]
public partial class ShellDataApiController : ControllerBase {
  private readonly IFreeSql Fsql;
  private readonly YbCallLogDal YbCallLogDal;
  private readonly ICurrentUser CurrentUser;
  private readonly ISystemContext SystemContext;
  private readonly PosReceiptTemplateBll ReceiptTemplateBll;
  private readonly ReceiptRenderService ReceiptRenderer;

  public ShellDataApiController(IFreeSql fsql, YbCallLogDal ybCallLogDal, ICurrentUser currentUser, ISystemContext systemContext, PosReceiptTemplateBll receiptTemplateBll, ReceiptRenderService receiptRenderer) {
    Fsql = fsql;
    YbCallLogDal = ybCallLogDal;
    CurrentUser = currentUser;
    SystemContext = systemContext;
    ReceiptTemplateBll = receiptTemplateBll;
    ReceiptRenderer = receiptRenderer;
  }

  // 页面模板允许是「租户自定义（当前租户）」或「系统默认（租户 ID 为空 Guid）」。
  private string[] TenantIds => new[] { Guid.Empty.ToString(), CurrentUser.TenantId ?? string.Empty };

  // 只读取桌面可复用的已保存页面模板默认值（当前租户或系统默认）。
  // 绝不自动创建；不存在时返回空，由壳沿用内置默认模板。
  [HttpGet("print/template-default")]
  public ActionResult<ShellPrintTemplateDto> GetDefaultPrintTemplate([FromQuery] ShellPrintTemplateInput input) {
    // A null query object or a blank ModuleName gets a 400 before any database read.
    if (string.IsNullOrWhiteSpace(input?.ModuleName)) return BadRequest(new ApiResult<string>("ModuleName 必填"));
    // If CurrentUser.TenantId is null, the second entry is an empty string, so only system
    // defaults can match.
    var tenantIds = TenantIds;
    // When both a tenant default and a system default match, the tenant's own template is preferred
    // over the system default.
    var systemTenantId = Guid.Empty.ToString();
    // Loads every non-deleted default row for the module across both tenant IDs, so more than one
    // row may come back.
    var entities = Fsql.Select<PrintTemplateSettingEntity>()
        .Where(x => tenantIds.Contains(x.TenantId))
        .Where(x => x.IsDeleted == false)
        .Where(x => x.ModuleName == input.ModuleName)
        .Where(x => x.IsDefault == true)
        .ToList();
    // Example: rows for the empty Guid and tenant "A" pick "A"; only a system row falls back to
    // it; no rows give null.
    var entity = entities.FirstOrDefault(x => x.TenantId != systemTenantId) ?? entities.FirstOrDefault();
    // A miss still returns success, with Found false and an empty file name.
    return new ShellPrintTemplateDto { Found = entity != null, TemplateFileName = entity?.TemplateFileName ?? string.Empty };
  }
}
