/*
 * Serves the mobile API for purchase orders: paged listing with per-order line counts,
 * header-plus-lines detail, create or edit, audit transitions, deletion, and generating a
 * goods-receipt (takeover) order from an approved purchase. Each action validates input first and
 * loads the stored header through LoadMainByOrderNo. It then checks the audit status the operation
 * requires before handing a filled parameter object to TradePurchaseDal or TradeTakeoverDal. Save
 * and GenerateTakeover obtain fresh order numbers from OrderNoService. Operator names come from
 * ResolveOperatorName, which caches its answer in a field for the lifetime of the controller
 * instance.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// Every response these actions build is an HTTP 200 whose MobileApiResult.Code carries the outcome
/// (200, 400, 404 or 500), so clients must read Code rather than the HTTP status. Every query and
/// write is scoped to CurrentUser.TenantId.
/// </summary>
[ApiController]
[Route("api/mobile/purchase-order")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobilePurchaseOrderController : ControllerBase
{
    private readonly ICurrentUser CurrentUser;
    private readonly TradePurchaseDal PurchaseDal;
    private readonly TradeTakeoverDal TakeoverDal;
    private readonly DatalibDal DictDal;
    private readonly SysUserAccountDal UserDal;
    private readonly OrderNoService OrderNoSvc;
    private readonly ILogger<MobilePurchaseOrderController> Logger;

    /// <summary>
    /// Holds the resolved operator name once ResolveOperatorName has run, including an empty string
    /// when no name could be found, so later calls in the same instance skip the user lookup.
    /// </summary>
    private string? OperatorNameCache;

    public MobilePurchaseOrderController(
        ICurrentUser currentUser,
        TradePurchaseDal purchaseDal,
        TradeTakeoverDal takeoverDal,
        DatalibDal dictDal,
        SysUserAccountDal userDal,
        OrderNoService orderNoService,
        ILogger<MobilePurchaseOrderController> logger)
    {
        // Each dependency is checked here so a missing registration fails at construction rather
        // than partway through a request.
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        PurchaseDal = purchaseDal ?? throw new ArgumentNullException(nameof(purchaseDal));
        TakeoverDal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
        DictDal = dictDal ?? throw new ArgumentNullException(nameof(dictDal));
        UserDal = userDal ?? throw new ArgumentNullException(nameof(userDal));
        OrderNoSvc = orderNoService ?? throw new ArgumentNullException(nameof(orderNoService));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// GET /api/mobile/purchase-order/list
    /// 查询参数 keyword / startDate / endDate / auditStatus / pageIndex / pageSize，
    /// 返回 MobileApiResult 包裹的分页结果，含每张主单的明细行数量。
    /// </summary>
    [HttpGet("list")]
    public IActionResult GetList(
        [FromQuery] string? keyword,
        [FromQuery] DateTime? startDate,
        [FromQuery] DateTime? endDate,
        [FromQuery] int auditStatus = 99,
        [FromQuery] int pageIndex = 1,
        [FromQuery] int pageSize = 20)
    {
        try
        {
            // Any integer casts to the enum without error, so the explicit check below is what
            // rejects values outside the four accepted filters; the message lists them as 0, 1, 2
            // and 99.
            var filterStatus = (AuditStatus)auditStatus;
            if (filterStatus != AuditStatus.NonAuditStatus
                && filterStatus != AuditStatus.AuditStatus
                && filterStatus != AuditStatus.NonPassStatus
                && filterStatus != AuditStatus.AllStatus)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "无效的审核状态过滤（0=待审核 1=已审核 2=审核拒绝 99=全部）" });
            }

            DateTime? end = endDate;
            // A date sent with no time part means the whole day, so midnight is stretched to one
            // tick before the next midnight; an end value with any non-zero time is used as given.
            if (end.HasValue && end.Value.TimeOfDay == TimeSpan.Zero)
            {
                end = end.Value.Date.AddDays(1).AddTicks(-1);
            }

            var queryParam = new GetPurchaseMainParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = keyword?.Trim() ?? string.Empty,
                StartTime = startDate,
                EndTime = end,
                AuditStatus = filterStatus,
                PagerInfo = new PagerInfo { PageIndex = pageIndex, PageSize = pageSize },
            };

            var pageResult = PurchaseDal.GetPurchaseMainList(queryParam);
            // A null page result is treated as an empty page, which yields an empty item list and
            // a Total of 0.
            var rows = pageResult?.Values ?? [];

            var orderNos = rows.Select(x => x.OrderNo).ToList();
            // Line counts come from one grouped query for the whole page rather than one query per
            // order.
            var detailCounts = GetDetailCounts(orderNos);

            // An order with no detail rows, or with a null order number, is absent from the counts
            // dictionary and gets a count of 0.
            var items = rows.Select(x => MapMain(x, detailCounts.GetValueOrDefault(x.OrderNo ?? string.Empty, 0))).ToList();

            return Ok(new MobileApiResult<MobilePagedData<MobilePurchaseOrderMain>>
            {
                Code = 200,
                Data = new MobilePagedData<MobilePurchaseOrderMain>
                {
                    Items = items,
                    Total = (int)(pageResult?.TotalCount ?? 0),
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                }
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder GetList failed");
            return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 批量统计多张采购主单的明细行数量（按租户和单号分组计数）。
    /// </summary>
    private Dictionary<string, int> GetDetailCounts(List<string> orderNos)
    {
        // Returns order number to line count for the current tenant; an order with no lines is
        // left out rather than stored as 0.
        var result = new Dictionary<string, int>();
        // Empty or null numbers are dropped and duplicates collapsed; if nothing remains, the
        // empty dictionary is returned without querying.
        var validNos = orderNos.Where(o => !string.IsNullOrEmpty(o)).Distinct().ToList();
        if (validNos.Count == 0)
            return result;

        var tenantId = CurrentUser.TenantId;
        // Queries the FreeSql instance directly, grouping detail rows by OrderNo and counting each
        // group, instead of going through TradePurchaseDal.
        var countRows = OrmDb.Instance.Fsql
            .Select<TradePurchaseListEntity>()
            .Where(d => d.TenantId == tenantId && validNos.Contains(d.OrderNo))
            .GroupBy(d => d.OrderNo)
            .ToList(g => new { OrderNo = g.Key, Cnt = g.Count() });

        foreach (var row in countRows)
        {
            result[row.OrderNo] = row.Cnt;
        }
        return result;
    }

    /// <summary>
    /// GET api/mobile/purchase-order/{orderNo} 采购订单主单 + 商品明细
    /// </summary>
    [HttpGet("{orderNo}")]
    public IActionResult GetDetail(string orderNo)
    {
        try
        {
            // A whitespace-only order number is rejected here before any database access.
            if (string.IsNullOrWhiteSpace(orderNo))
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });

            var main = LoadMainByOrderNo(orderNo);
            if (main == null)
                return Ok(new MobileApiResult { Code = 404, Message = "采购订单不存在" });

            // At most 500 lines are loaded, and the header's DetailCount is the number actually
            // loaded, so an order with more lines reports the capped count.
            var details = LoadDetailsByOrderNo(orderNo, 500);

            return Ok(new MobileApiResult<MobilePurchaseOrderDetail>
            {
                Code = 200,
                Data = new MobilePurchaseOrderDetail
                {
                    Main = MapMain(main, details.Count),
                    Details = details.Select(MapDetailLine).ToList(),
                }
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder GetDetail failed: orderNo={OrderNo}", orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
        }
    }

    /// <summary>
    /// POST api/mobile/purchase-order/save（新增 / 编辑）
    /// 新增：orderNo 为空时生成新单号
    /// 编辑：orderNo 非空；已审核单拒绝编辑
    /// 每次调用整体重算 TotalAmt
    /// </summary>
    [HttpPost("save")]
    public async Task<IActionResult> Save([FromBody] MobilePurchaseOrderSaveRequest request)
    {
        try
        {
            // Validation runs in order (request, supplier, presence of lines, then each line) and
            // stops at the first failure, so the client sees one error at a time.
            if (request == null)
                return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });
            if (string.IsNullOrWhiteSpace(request.SupplierId))
                return Ok(new MobileApiResult { Code = 400, Message = "供货商不能为空" });
            if (request.Details == null || request.Details.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "请添加商品明细" });

            foreach (var d in request.Details)
            {
                if (string.IsNullOrWhiteSpace(d.GoodCode))
                    return Ok(new MobileApiResult { Code = 400, Message = "存在商品编码为空的明细行" });
                // Quantity must be strictly positive but a price of 0 is allowed; the error names
                // the goods by GoodName, falling back to GoodCode.
                if (d.Quantity <= 0)
                    return Ok(new MobileApiResult { Code = 400, Message = $"商品【{FirstText(d.GoodName, d.GoodCode)}】的采购数量必须大于0" });
                if (d.Price < 0)
                    return Ok(new MobileApiResult { Code = 400, Message = $"商品【{FirstText(d.GoodName, d.GoodCode)}】的单价不能为负数" });
            }

            // 防止重复添加同一商品。
            var dupGroup = request.Details
                .GroupBy(d => d.GoodCode.Trim())
                .FirstOrDefault(g => g.Count() > 1);
            if (dupGroup != null)
                return Ok(new MobileApiResult { Code = 400, Message = $"商品【{dupGroup.Key}】重复添加，请合并数量后重试" });

            PurchaseMainDto main;
            // The presence of a non-blank OrderNo is what selects edit over create.
            var isEdit = !string.IsNullOrWhiteSpace(request.OrderNo);

            if (isEdit)
            {
                var existing = LoadMainByOrderNo(request.OrderNo!.Trim());
                if (existing == null)
                    return Ok(new MobileApiResult { Code = 404, Message = "采购订单不存在" });
                // Only an approved order is locked; pending and rejected orders can both be
                // edited.
                if (existing.AuditStatus == AuditStatus.AuditStatus)
                    return Ok(new MobileApiResult { Code = 400, Message = "已审核单据不可编辑，请先撤销审核" });
                main = existing;
            }
            else
            {
                // A new header comes from OrderNoService with a generated number for the purchase
                // order type; its OrderNo and Id are what the response returns.
                main = await OrderNoSvc.NewOrderAsync<PurchaseMainDto>(OrderType.StoreInPurchaseOrder);
            }

            main.TenantId = CurrentUser.TenantId;
            main.SupplierId = request.SupplierId.Trim();
            main.SupplierName = request.SupplierName ?? string.Empty;
            // Without an explicit purchaser, the current user's id is used, or an empty string
            // when there is none.
            main.PurchaserId = !string.IsNullOrWhiteSpace(request.PurchaserId)
                ? request.PurchaserId.Trim()
                : (CurrentUser.Id?.ToString() ?? string.Empty);
            main.PurchaserName = request.PurchaserName ?? string.Empty;
            main.Remark = request.Remark ?? string.Empty;
            // OrderTime is overwritten only when the client sends a real value; otherwise the
            // edited order keeps its stored time and a new order keeps whatever NewOrderAsync set.
            if (request.OrderTime.HasValue && request.OrderTime.Value != DateTime.MinValue)
            {
                main.OrderTime = request.OrderTime.Value;
            }

            var details = new List<PurchaseListDto>();
            var idx = 0;
            foreach (var d in request.Details)
            {
                idx++;
                var detail = new PurchaseListDto();
                // A line keeps its id only when the client sends a parseable GUID; any other value
                // is ignored and the line keeps the id PurchaseListDto gives it by default.
                if (!string.IsNullOrWhiteSpace(d.Id) && Guid.TryParse(d.Id, out var dGuid))
                    detail.Id = dGuid;

                detail.TenantId = CurrentUser.TenantId;
                // Lines take OrderNo and SupplierId from the header, so on create they carry the
                // newly generated number.
                detail.OrderNo = main.OrderNo;
                detail.SupplierId = main.SupplierId;
                detail.GoodCode = d.GoodCode.Trim();
                detail.GoodName = d.GoodName ?? string.Empty;
                detail.Spec = d.Spec ?? string.Empty;
                detail.Unit = d.Unit ?? string.Empty;
                // TradingUnit gets the same value as Unit; MapDetailLine later prefers TradingUnit
                // when reading lines back.
                detail.TradingUnit = d.Unit ?? string.Empty;
                detail.Price = d.Price;
                detail.PurchaseQuantity = d.Quantity;
                // Line total is quantity times price, for example 3 × 2.5 = 7.5; Index numbers
                // lines from 1 in request order.
                detail.TotalAmt = d.Quantity * d.Price;
                detail.Index = idx;

                details.Add(detail);
            }

            // The header total is always recomputed from these lines; any total already stored on
            // an edited order is discarded.
            main.TotalAmt = details.Sum(d => d.TotalAmt);

            var createParam = new CreatePurchaseParam
            {
                TenantId = CurrentUser.TenantId,
                CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                CreatorName = ResolveOperatorName(),
                Info = new PurchaseInfoDto
                {
                    Main = main,
                    Details = details,
                },
            };

            // Header and lines go to the data layer together in one call.
            await PurchaseDal.SavePurchaseOrderAsync(createParam);

            return Ok(new MobileApiResult<MobilePurchaseOrderSaveResult>
            {
                Code = 200,
                Message = "保存成功",
                Data = new MobilePurchaseOrderSaveResult
                {
                    OrderNo = main.OrderNo ?? string.Empty,
                    Id = main.Id.ToString(),
                }
            });
        }
        catch (InvalidOperationException ex)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ex.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder Save failed: orderNo={OrderNo}", request?.OrderNo);
            return Ok(new MobileApiResult { Code = 500, Message = "保存失败: " + ex.Message });
        }
    }

    /// <summary>
    /// POST api/mobile/purchase-order/{orderNo}/audit
    /// 审核操作：AuditStatus = 0(撤销) / 1(审核通过) / 2(审核拒绝)
    /// 审核拒绝时 AuditRemark 必须非空。
    /// </summary>
    [HttpPost("{orderNo}/audit")]
    public async Task<IActionResult> Audit(string orderNo, [FromBody] MobilePurchaseOrderAuditRequest request)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(orderNo))
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
            if (request == null)
                return Ok(new MobileApiResult { Code = 400, Message = "请求参数不能为空" });
            // Only 0, 1 and 2 are accepted here; the 99 "all" value valid in GetList is rejected.
            if (request.AuditStatus != (int)AuditStatus.NonAuditStatus
                && request.AuditStatus != (int)AuditStatus.AuditStatus
                && request.AuditStatus != (int)AuditStatus.NonPassStatus)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "无效的审核状态（0=撤销审核 1=审核通过 2=审核拒绝）" });
            }

            var targetStatus = (AuditStatus)request.AuditStatus;
            // Rejection needs a non-blank remark; approval and revocation accept an empty one.
            if (targetStatus == AuditStatus.NonPassStatus && string.IsNullOrWhiteSpace(request.AuditRemark))
                return Ok(new MobileApiResult { Code = 400, Message = "审核拒绝时必须填写审核意见" });

            var main = LoadMainByOrderNo(orderNo);
            if (main == null)
                return Ok(new MobileApiResult { Code = 404, Message = "采购订单不存在" });

            // Requesting the current status is refused, with a separate message when the target is
            // the pending status (nothing to revoke).
            if (main.AuditStatus == targetStatus)
            {
                var hint = targetStatus == AuditStatus.NonAuditStatus ? "该单据尚未审核，无需撤销" : "该单据已处于该审核状态，请勿重复操作";
                return Ok(new MobileApiResult { Code = 400, Message = hint });
            }

            // Approved to rejected must go through revocation first; all other changes between the
            // three statuses are allowed.
            if (main.AuditStatus == AuditStatus.AuditStatus && targetStatus == AuditStatus.NonPassStatus)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "已审核通过的单据不能直接改为审核拒绝，请先撤销审核" });
            }

            // The remark is replaced on every transition, so revocation clears it unless the
            // client sends one.
            main.AuditRemark = request.AuditRemark ?? string.Empty;
            // Auditor, name and time are set only when approving or rejecting; revocation leaves
            // the previous auditor values on the header. With no current user id, the order's
            // creator id is used as auditor.
            if (targetStatus != AuditStatus.NonAuditStatus)
            {
                main.AuditorId = CurrentUser.Id?.ToString() ?? main.CreatorId;
                main.AuditorName = ResolveOperatorName();
                main.AuditTime = DateTime.Now;
            }

            // ResolveOperatorName is called twice in this action; the second call returns the
            // cached value.
            var auditParam = new BaseAuditParam<PurchaseMainDto>
            {
                TenantId = CurrentUser.TenantId,
                CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                CreatorName = ResolveOperatorName(),
                Order = main,
                AuditStatus = targetStatus,
            };

            await PurchaseDal.AuditPurchaseAsync(auditParam);

            // The success message follows the target status, and every other value reads as a
            // successful revocation.
            var statusMessage = targetStatus switch
            {
                AuditStatus.AuditStatus => "审核通过",
                AuditStatus.NonPassStatus => "审核拒绝",
                _ => "撤销审核成功",
            };

            return Ok(new MobileApiResult<MobilePurchaseOrderAuditResult>
            {
                Code = 200,
                Message = statusMessage,
                Data = new MobilePurchaseOrderAuditResult
                {
                    OrderNo = orderNo,
                    AuditStatus = (int)targetStatus,
                    AuditStatusName = GetAuditStatusName(targetStatus),
                }
            });
        }
        catch (InvalidOperationException ex)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ex.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder Audit failed: orderNo={OrderNo}, status={Status}",
                orderNo, request?.AuditStatus);
            return Ok(new MobileApiResult { Code = 500, Message = "审核失败: " + ex.Message });
        }
    }

    /// <summary>
    /// POST api/mobile/purchase-order/{orderNo}/delete
    /// 删除整张采购订单，仅允许 AuditStatus=0（待审核），其余状态拒绝。
    /// </summary>
    [HttpPost("{orderNo}/delete")]
    public async Task<IActionResult> Delete(string orderNo)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(orderNo))
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });

            var main = LoadMainByOrderNo(orderNo);
            if (main == null)
                return Ok(new MobileApiResult { Code = 404, Message = "采购订单不存在" });

            // Only pending orders can be deleted; approved and rejected ones are both refused.
            if (main.AuditStatus != AuditStatus.NonAuditStatus)
                return Ok(new MobileApiResult { Code = 400, Message = "已审核的采购订单不允许删除，请先撤销审核" });

            await PurchaseDal.DeletePurchaseOrderAsync(CurrentUser.TenantId, orderNo);

            return Ok(new MobileApiResult
            {
                Code = 200,
                Message = "删除成功",
            });
        }
        catch (InvalidOperationException ex)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ex.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder Delete failed: orderNo={OrderNo}", orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = "删除失败: " + ex.Message });
        }
    }

    /// <summary>
    /// POST api/mobile/purchase-order/{orderNo}/generate-takeover
    /// 根据已审核的采购订单生成收货单（仅允许 AuditStatus=1，且尚未生成过收货单）。
    /// 同一商品只保留首条明细行。
    /// </summary>
    [HttpPost("{orderNo}/generate-takeover")]
    public async Task<IActionResult> GenerateTakeover(string orderNo)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(orderNo))
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });

            var purchase = LoadMainByOrderNo(orderNo);
            if (purchase == null)
                return Ok(new MobileApiResult { Code = 404, Message = "采购订单不存在" });

            // A takeover order can be generated only from an approved purchase.
            if (purchase.AuditStatus != AuditStatus.AuditStatus)
                return Ok(new MobileApiResult { Code = 400, Message = "仅已审核通过的采购订单可生成收货单" });

            // A non-blank TakeoverOrderNo on the purchase marks that a takeover order already
            // exists, which blocks generating a second one.
            if (!string.IsNullOrWhiteSpace(purchase.TakeoverOrderNo))
                return Ok(new MobileApiResult { Code = 400, Message = "该采购订单已生成收货单 " + purchase.TakeoverOrderNo });

            // Up to 9999 lines are read here, far more than the 500 in GetDetail.
            var purchaseDetails = LoadDetailsByOrderNo(orderNo, 9999);
            if (purchaseDetails.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "该采购订单无商品明细" });

            var operatorId = CurrentUser.Id?.ToString() ?? string.Empty;
            // The current user's id fills the purchaser, takeover and auditor fields of the new
            // header.
            var shMain = await OrderNoSvc.NewOrderAsync<TakeoverMainDto>(OrderType.StoreInTakeoverOrder);
            shMain.TenantId = CurrentUser.TenantId;
            shMain.OrderTime = DateTime.Now;
            shMain.PurchaserId = operatorId;
            shMain.TakeoverId = operatorId;
            shMain.AuditorId = operatorId;
            shMain.SupplierId = purchase.SupplierId;
            shMain.SupplierName = purchase.SupplierName ?? string.Empty;
            shMain.PurchaseOrderNo = purchase.OrderNo;

            // 字典默认值
            var tenantId = CurrentUser.TenantId;
            // Each option list is fetched once before the loop and shared by all lines; a null
            // result becomes an empty list.
            var packCase = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibPackCase) ?? [];
            var faceCase = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibFaceCase) ?? [];
            var qltyCase = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibQltyCase) ?? [];
            var verifyRst = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibVerifyRst) ?? [];

            var details = new List<TakeoverListDto>();
            // Lines with a GoodCode already seen are skipped, case-sensitively, so codes A, B, A
            // produce two takeover lines: the first A and B.
            var seenGoodCodes = new HashSet<string>();
            foreach (var purDetail in purchaseDetails)
            {
                // 同一商品只取首行
                if (seenGoodCodes.Contains(purDetail.GoodCode))
                    continue;

                var takeoverDetail = new TakeoverListDto();
                takeoverDetail.TenantId = CurrentUser.TenantId;
                takeoverDetail.OrderNo = shMain.OrderNo;
                takeoverDetail.SupplierId = purchase.SupplierId;
                takeoverDetail.GoodCode = purDetail.GoodCode;
                // Mapster copies matching properties from the purchase line onto the takeover
                // line; the assignments after it then set the unit, price, quantities, total and
                // batch data explicitly.
                purDetail.Adapt(takeoverDetail);
                takeoverDetail.TradingUnit = purDetail.TradingUnit;
                takeoverDetail.Price = purDetail.Price;
                // Received and ordered quantities both start at the purchased quantity.
                takeoverDetail.RecvQuantity = purDetail.PurchaseQuantity;
                takeoverDetail.Quantity = purDetail.PurchaseQuantity;
                takeoverDetail.TotalAmt = purDetail.TotalAmt;
                takeoverDetail.BatchNo = purDetail.BatchNo;
                takeoverDetail.MftDate = purDetail.MftDate;
                takeoverDetail.UsefulDate = purDetail.UsefulDate;

                // 字典默认值（仅在为空时填充）
                ApplyTakeoverDictDefaults(takeoverDetail, packCase, faceCase, qltyCase, verifyRst);

                details.Add(takeoverDetail);
                seenGoodCodes.Add(purDetail.GoodCode);
            }

            // The header total is summed from the copied line totals, before the loop below sets
            // each line's TotalAmt to Quantity × Price.
            shMain.TotalAmt = details.Sum(d => d.TotalAmt);

            // Each line is re-stamped with the new order number, tenant and supplier from the
            // header.
            foreach (var d in details)
            {
                d.OrderNo = shMain.OrderNo;
                d.TenantId = CurrentUser.TenantId;
                d.SupplierId = shMain.SupplierId;
                d.TotalAmt = d.Quantity * d.Price;
            }

            var takeoverParam = new CreateTakeoverParam
            {
                TenantId = CurrentUser.TenantId,
                CreatorId = operatorId,
                CreatorName = ResolveOperatorName(),
                Info = new TakeoverInfoDto
                {
                    Main = shMain,
                    Details = details,
                },
            };

            // The header and lines are saved together through the takeover data layer.
            await TakeoverDal.SaveTakeoverOrderAsync(takeoverParam);

            return Ok(new MobileApiResult<MobilePurchaseOrderTakeoverResult>
            {
                Code = 200,
                Message = "已生成收货单 " + shMain.OrderNo,
                Data = new MobilePurchaseOrderTakeoverResult
                {
                    TakeoverOrderNo = shMain.OrderNo ?? string.Empty,
                    TakeoverId = shMain.Id.ToString(),
                }
            });
        }
        catch (InvalidOperationException ex)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ex.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mobile PurchaseOrder GenerateTakeover failed: orderNo={OrderNo}", orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = "生成收货单失败: " + ex.Message });
        }
    }

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------
    private PurchaseMainDto? LoadMainByOrderNo(string orderNo)
    {
        // GetList passes its free-text keyword through this same OrderNo field, so the results are
        // filtered below to an exact, case-sensitive match, and only the first 10 rows are
        // checked.
        var queryParam = new GetPurchaseMainParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 },
        };
        var pageResult = PurchaseDal.GetPurchaseMainList(queryParam);
        return pageResult?.Values?.FirstOrDefault(x => x.OrderNo == orderNo);
    }

    /// <summary>
    /// Returns only lines whose OrderNo equals the requested number exactly; pageSize caps how many
    /// are read.
    /// </summary>
    private List<PurchaseListDto> LoadDetailsByOrderNo(string orderNo, int pageSize)
    {
        var queryParam = new GetPurchaseListParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = pageSize },
        };
        var result = PurchaseDal.GetPurchaseDetailList(queryParam);
        return (result?.Values ?? []).Where(d => d.OrderNo == orderNo).ToList();
    }

    /// <summary>
    /// Null strings become empty strings, and the status is sent both as its integer value and as a
    /// display name.
    /// </summary>
    private MobilePurchaseOrderMain MapMain(PurchaseMainDto x, int detailCount) => new()
    {
        Id = x.Id.ToString(),
        OrderNo = x.OrderNo ?? string.Empty,
        OrderTime = x.OrderTime,
        SupplierId = x.SupplierId ?? string.Empty,
        SupplierName = x.SupplierName ?? string.Empty,
        PurchaserId = x.PurchaserId ?? string.Empty,
        PurchaserName = x.PurchaserName ?? string.Empty,
        AuditStatus = (int)x.AuditStatus,
        AuditStatusName = GetAuditStatusName(x.AuditStatus),
        TotalAmt = x.TotalAmt,
        DetailCount = detailCount,
        TakeoverOrderNo = x.TakeoverOrderNo ?? string.Empty,
        BuyinOrderNo = x.BuyinOrderNo ?? string.Empty,
        RtnoutOrderNo = x.RtnoutOrderNo ?? string.Empty,
        ExtractSourceOrder = x.ExtractSourceOrder ?? string.Empty,
        Remark = x.Remark ?? string.Empty,
        AuditRemark = x.AuditRemark ?? string.Empty,
        AuditorName = x.AuditorName ?? string.Empty,
        AuditTime = x.AuditTime,
    };

    /// <summary>
    /// The stored total is used when positive; otherwise it is derived, for example 0 stored with
    /// quantity 4 and price 1.5 gives 6.
    /// </summary>
    private static MobilePurchaseOrderLine MapDetailLine(PurchaseListDto d) => new()
    {
        Id = d.Id.ToString(),
        GoodCode = d.GoodCode ?? string.Empty,
        GoodName = d.GoodName ?? string.Empty,
        Spec = d.Spec ?? string.Empty,
        Unit = FirstText(d.TradingUnit, d.Unit),
        Quantity = d.PurchaseQuantity,
        Price = d.Price,
        TotalAmt = d.TotalAmt > 0 ? d.TotalAmt : d.PurchaseQuantity * d.Price,
        Factory = d.Factory ?? string.Empty,
    };

    /// <summary>
    /// For each of the four fields left empty, it takes the Value of the first entry marked
    /// IsDefault, otherwise the first entry's Value; with an empty list the field stays null.
    /// </summary>
    private static void ApplyTakeoverDictDefaults(
        TakeoverListDto detail,
        List<DatalibEntity> packCase,
        List<DatalibEntity> faceCase,
        List<DatalibEntity> qltyCase,
        List<DatalibEntity> verifyRst)
    {
        if (string.IsNullOrEmpty(detail.PackCase))
            detail.PackCase = packCase.FirstOrDefault(d => d.IsDefault)?.Value ?? packCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.FaceCase))
            detail.FaceCase = faceCase.FirstOrDefault(d => d.IsDefault)?.Value ?? faceCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.QltyCase))
            detail.QltyCase = qltyCase.FirstOrDefault(d => d.IsDefault)?.Value ?? qltyCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.VerifyRst))
            detail.VerifyRst = verifyRst.FirstOrDefault(d => d.IsDefault)?.Value ?? verifyRst.FirstOrDefault()?.Value;
    }

    /// <summary>
    /// Order of lookup: cached value, then the current user's UserName, then a lookup by id in the
    /// user table. With no id, or if the lookup fails (logged as a warning), an empty string is
    /// cached and returned, so a failure is not retried in this instance.
    /// </summary>
    private string ResolveOperatorName()
    {
        if (OperatorNameCache != null)
            return OperatorNameCache;

        if (!string.IsNullOrWhiteSpace(CurrentUser.UserName))
        {
            OperatorNameCache = CurrentUser.UserName;
            return OperatorNameCache;
        }

        var id = CurrentUser.Id;
        if (id == null)
        {
            OperatorNameCache = string.Empty;
            return OperatorNameCache;
        }

        try
        {
            var user = UserDal.GetUserById(id.Value, CurrentUser.TenantId);
            OperatorNameCache = user?.UserName ?? string.Empty;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Mobile PurchaseOrder ResolveOperatorName failed: userId={UserId}", id);
            OperatorNameCache = string.Empty;
        }
        return OperatorNameCache;
    }

    /// <summary>
    /// Any status other than the three named ones, such as the 99 "all" filter value, maps to the
    /// unknown label.
    /// </summary>
    private static string GetAuditStatusName(AuditStatus status)
    {
        return status switch
        {
            AuditStatus.NonAuditStatus => "待审核",
            AuditStatus.AuditStatus => "已审核",
            AuditStatus.NonPassStatus => "审核拒绝",
            _ => "未知",
        };
    }

    /// <summary>
    /// Returns the first argument that is not null or whitespace, otherwise an empty string, so
    /// callers never get null.
    /// </summary>
    private static string FirstText(string? first, string? second)
    {
        if (!string.IsNullOrWhiteSpace(first))
            return first;
        if (!string.IsNullOrWhiteSpace(second))
            return second;
        return string.Empty;
    }
}
