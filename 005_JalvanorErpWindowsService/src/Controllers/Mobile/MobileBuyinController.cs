/*
 * Serves the mobile endpoints for purchase stock-in orders: paged list, detail, drafting a new
 * order from a purchase order or a receipt order, save, save-and-audit, and audit. Each action
 * builds DAL parameter objects scoped to the current user's tenant, calls the DALs directly, and
 * wraps the outcome in a MobileApiResult whose Code carries the real status while the HTTP
 * response is always 200 through Ok. Both save endpoints first run BuildSaveParamAsync, which
 * validates the request, assigns the order number and ids, recomputes amounts, fills defaults and
 * re-parents trace codes on the request object itself. Extract only returns an unsaved draft for
 * the client to edit and post back to save. Audit and both saves refuse orders already stored as
 * Pass or NoPass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mapster;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.InputParams;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端 API - 入库单控制器
///
/// 设计决策：
/// 1. Controller 直接注入 DAL，不走 BLL 层
/// 2. 入库单审核后即为终态：审核通过已入库入账、审核拒绝不可再编辑，不支持撤销/重复审核，
///    如出错只允许通过退货单红冲
/// 3. 保存 + 审核合一接口（save-and-audit），调 SaveAndAuditBuyinAsync
/// 4. 入库单列表接口直连 TradeMoncodeDal 聚合追溯码统计
/// </summary>
[ApiController]
[Route("api/mobile/buyin")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileBuyinController : ControllerBase
{
    /// <summary>
    /// 入库单终态说明
    /// </summary>
    private const string TerminalStateMessage = "入库单审核后即为终态，不支持撤销/重复审核，错单请通过退货单红冲";
    /// <summary>
    /// Supplies TenantId, Id and UserName; the tenant id scopes the DAL queries here and is stamped
    /// onto saved main rows, detail lines and trace codes.
    /// </summary>
    private readonly ICurrentUser CurrentUser;
    private readonly TradeBuyinDal BuyinDal;
    private readonly TradeTakeoverDal TakeoverDal;
    private readonly TradePurchaseDal PurchaseDal;
    private readonly TradeMoncodeDal MoncodeDal;
    private readonly BatchShelfRelationDal ShelfDal;
    private readonly DatalibDal DictDal;
    private readonly GoodsBaseinfoDal GoodsDal;
    private readonly SysUserAccountDal UserDal;
    /// <summary>
    /// Hands out order numbers: NewOrderAsync builds a whole draft main for Extract, and
    /// NextOrderNoAsync gives just a number when a save arrives without one.
    /// </summary>
    private readonly OrderNoService OrderNoSvc;
    private readonly ILogger<MobileBuyinController> Logger;

    /// <summary>
    /// All dependencies are required; a missing registration fails here with ArgumentNullException
    /// instead of at the first request that needs it.
    /// </summary>
    public MobileBuyinController(
        ICurrentUser currentUser,
        TradeBuyinDal buyinDal,
        TradeTakeoverDal takeoverDal,
        TradePurchaseDal purchaseDal,
        TradeMoncodeDal moncodeDal,
        BatchShelfRelationDal shelfDal,
        DatalibDal dictDal,
        GoodsBaseinfoDal goodsDal,
        SysUserAccountDal userDal,
        OrderNoService orderNoSvc,
        ILogger<MobileBuyinController> logger)
    {
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        BuyinDal = buyinDal ?? throw new ArgumentNullException(nameof(buyinDal));
        TakeoverDal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
        PurchaseDal = purchaseDal ?? throw new ArgumentNullException(nameof(purchaseDal));
        MoncodeDal = moncodeDal ?? throw new ArgumentNullException(nameof(moncodeDal));
        ShelfDal = shelfDal ?? throw new ArgumentNullException(nameof(shelfDal));
        DictDal = dictDal ?? throw new ArgumentNullException(nameof(dictDal));
        GoodsDal = goodsDal ?? throw new ArgumentNullException(nameof(goodsDal));
        UserDal = userDal ?? throw new ArgumentNullException(nameof(userDal));
        OrderNoSvc = orderNoSvc ?? throw new ArgumentNullException(nameof(orderNoSvc));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// 获取入库单列表（移动端适配）
    /// </summary>
    [HttpGet("list")]
    [HttpGet("/api/mobile/purchase/list")] // 兼容路由
    public IActionResult GetList(
        [FromQuery] string keyword,
        [FromQuery] DateTime? startDate,
        [FromQuery] DateTime? endDate,
        [FromQuery] int? auditStatus,
        [FromQuery] int pageIndex = 1,
        [FromQuery] int pageSize = 20)
    {
        // Any failure, including from the DAL, is logged and reported as Code 500 inside a 200
        // response, so clients must check Code rather than the HTTP status.
        try
        {
            // A null keyword becomes empty, and a missing auditStatus is sent as 99 cast to
            // AuditStatus; a supplied int is cast without a range check, so the DAL sees whatever
            // number the client sent.
            var param = new GetBuyinMainListParam
            {
                TenantId = CurrentUser.TenantId,
                Keyword = keyword ?? string.Empty,
                StartTime = startDate,
                EndTime = endDate,
                AuditStatus = (AuditStatus)(auditStatus ?? 99),
                PagerInfo = new PagerInfo
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };

            // Trace-code counts are fetched in one batch for just the order numbers on this page,
            // not per row.
            var page = BuyinDal.GetBuyinMainList(param);
            // If the stats call fails, LoadOrderCodeStats returns an empty map and every row shows
            // zero trace and verified codes instead of the list failing.
            var statMap = LoadOrderCodeStats(page.Values.Select(x => x.OrderNo));

            return Ok(new MobileApiResult<MobilePagedData<MobileBuyinMain>>
            {
                Code = 200,
                Data = new MobilePagedData<MobileBuyinMain>
                {
                    Items = page.Values.Select(x => MapMain(x, statMap)).ToList(),
                    Total = (int)page.TotalCount,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin GetList failed");
            return Ok(new MobileApiResult { Code = 500, Message = $"获取失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 获取入库单详情（主单 + 明细 + 每条明细的追溯码统计）
    /// </summary>
    [HttpGet("{orderNo}")]
    [HttpGet("/api/mobile/purchase/{orderNo}")] // 兼容路由
    public IActionResult GetDetail(string orderNo)
    {
        try
        {
            // Rejects a blank route value before any DAL call; the 400 still travels as a 200
            // response.
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
            }

            // Uses an exact OrderNo match so a looser DAL filter cannot return a different order's
            // header.
            var main = FindMainByOrderNo(orderNo);
            if (main is null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "单据不存在" });
            }

            // Reads only the first page of lines, so at most 500 lines reach the response and the
            // totals below.
            var detailParam = new GetBuyinDetailListParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = orderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 500 }
            };

            // A null page of values is treated as an order with no lines, giving an empty Lines
            // list and zero totals.
            var details = BuyinDal.GetBuyinDetailList(detailParam).Values ?? new List<BuyinListDto>();
            // Shelf names are keyed by detail Id, so a line with no stored shelf simply gets an
            // empty StorageLocation.
            var shelfNames = LoadShelfNames(details);

            var lines = new List<MobileBuyinLine>();
            int totalCodes = 0, verifiedCodes = 0;

            foreach (var d in details)
            {
                // A line with a null MonCodeList counts as zero codes; verified is the number of
                // codes with IsVerify set.
                var codeCount = d.MonCodeList?.Count ?? 0;
                var verifiedCount = d.MonCodeList?.Count(m => m.IsVerify) ?? 0;
                totalCodes += codeCount;
                verifiedCodes += verifiedCount;

                // UsefulDate of DateTime.MinValue is reported as null, and a stored TotalAmt of 0
                // or less is rebuilt from quantity times price, e.g. 0 with Quantity 3 and Price
                // 2.5 gives 7.5.
                lines.Add(new MobileBuyinLine
                {
                    Id = d.Id.ToString(),
                    GoodCode = d.GoodCode ?? string.Empty,
                    GoodName = d.GoodName ?? string.Empty,
                    Specification = d.Spec ?? string.Empty,
                    Unit = d.GoodsUnit ?? string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    ExpireDate = d.UsefulDate == DateTime.MinValue ? null : d.UsefulDate,
                    Quantity = d.Quantity,
                    Price = d.Price,
                    TotalAmt = d.TotalAmt > 0 ? d.TotalAmt : d.Quantity * d.Price,
                    ManufacturerName = d.Factory ?? string.Empty,
                    StorageLocation = shelfNames.GetValueOrDefault(d.Id, string.Empty),
                    TraceCodeCount = codeCount,
                    VerifiedCodeCount = verifiedCount
                });
            }

            // MapMain gets no stat map here, so its counts start at zero and are replaced by the
            // per-line sums, e.g. lines with 4/3 and 2/2 codes give 6 total and 5 verified.
            var mainView = MapMain(main, null);
            mainView.TraceCodeCount = totalCodes;
            mainView.VerifiedCodeCount = verifiedCodes;

            return Ok(new MobileApiResult<MobileBuyinDetail>
            {
                Code = 200,
                Data = new MobileBuyinDetail
                {
                    Main = mainView,
                    Lines = lines,
                    TraceSummary = new MobileBuyinTraceSummary
                    {
                        TotalCodes = totalCodes,
                        VerifiedCodes = verifiedCodes
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin GetDetail failed: orderNo={OrderNo}", orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = $"获取详情失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 按源单类型 + 单号提取明细（供移动端"按采购订单/收货单生成入库单"场景使用）
    /// </summary>
    [HttpGet("extract")]
    public async Task<IActionResult> Extract([FromQuery] string sourceType, [FromQuery] string orderNo)
    {
        try
        {
            // The source order number is required; sourceType is checked next.
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "源单号不能为空" });
            }

            // The type is trimmed and lower-cased so " CG " matches "cg"; anything other than cg
            // or takeover is refused.
            var type = (sourceType ?? string.Empty).Trim().ToLowerInvariant();
            if (type != "cg" && type != "takeover")
            {
                return Ok(new MobileApiResult { Code = 400, Message = "sourceType 仅支持 cg / takeover" });
            }

            var tenantId = CurrentUser.TenantId;
            var operatorId = CurrentUser.Id?.ToString() ?? string.Empty;
            // The draft main gets a fresh order number from the service; this action saves nothing
            // itself, so the draft exists only in the response until the client posts it to save.
            var main = await OrderNoSvc.NewOrderAsync<BuyinMainDto>(OrderType.Cg);
            main.TenantId = tenantId;
            main.OrderTime = DateTime.Now;
            // The current operator fills all four role ids, including auditor, so the draft is
            // complete even if the client edits none of them.
            main.PurchaserId = operatorId;
            main.TakeoverId = operatorId;
            main.StoreManagerId = operatorId;
            main.AuditorId = operatorId;

            // 明细由下面两个方法按源单填写
            var details = new List<BuyinListDto>();

            // Each helper fills main and details in place and returns an error result, or null on
            // success.
            if (type == "cg")
            {
                var purchaseError = ExtractFromPurchase(orderNo, main, details);
                if (purchaseError is not null) return Ok(purchaseError);
            }
            else
            {
                var takeoverError = ExtractFromTakeover(orderNo, main, details);
                if (takeoverError is not null) return Ok(takeoverError);
            }

            // 补齐字典字段
            ApplyDictDefaults(details);

            // The draft total is the sum of the copied line totals; save later discards it and
            // recomputes from quantity times price.
            main.ExtractSourceOrder = orderNo;
            main.TotalAmt = details.Sum(d => d.TotalAmt);

            return Ok(new MobileApiResult<BuyinInfoDto>
            {
                Code = 200,
                Data = new BuyinInfoDto { Main = main, Details = details }
            });
        }
        catch (InvalidOperationException ioe)
        {
            // Business-rule failures thrown as InvalidOperationException become a 400 with their
            // own message and are not logged.
            return Ok(new MobileApiResult { Code = 400, Message = ioe.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin Extract failed: sourceType={SourceType}, orderNo={OrderNo}", sourceType, orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = $"提取失败: {ex.Message}" });
        }
    }

    // 将采购订单按商品维度填充进 details
    private MobileApiResult? ExtractFromPurchase(string orderNo, BuyinMainDto main, List<BuyinListDto> details)
    {
        // Finds the purchase order header by exact number among the first 10 rows the query
        // returns; not finding it gives a 404 result.
        var purchaseMain = PurchaseDal.GetPurchaseMainList(new GetPurchaseMainParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 }
        }).Values.FirstOrDefault(x => x.OrderNo == orderNo);

        if (purchaseMain is null)
        {
            return new MobileApiResult { Code = 404, Message = "采购订单不存在" };
        }

        // 读取采购订单明细，转换成 BuyinListDto
        var poDetailParam = new GetPurchaseListParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 }
        };
        // Reads up to 9999 purchase lines in one page; a null page counts as no lines and yields a
        // 400 result.
        var poDetails = PurchaseDal.GetPurchaseDetailList(poDetailParam).Values
                        ?? new List<PurchaseListDto>();

        if (poDetails.Count == 0)
        {
            return new MobileApiResult { Code = 400, Message = "该采购订单无商品明细" };
        }

        // The draft is linked to the purchase order and any receipt-order link is cleared, so the
        // two sources never both appear on a draft.
        main.SupplierId = purchaseMain.SupplierId;
        main.SupplierName = purchaseMain.SupplierName ?? string.Empty;
        main.PurchaseOrderNo = purchaseMain.OrderNo;
        main.TakeoverOrderNo = null;

        // Keeps only the first line per GoodCode and skips lines with no code; later duplicates
        // are dropped, not summed, so lines A, B, A give two draft lines taken from the first A
        // and B.
        var seenGoodCodes = new HashSet<string>();
        foreach (var item in poDetails)
        {
            if (string.IsNullOrEmpty(item.GoodCode) || seenGoodCodes.Contains(item.GoodCode))
                continue;

            // Both received and qualified quantity start at the purchased quantity, and GoodsUnit
            // is copied from Unit because the purchase line is read for one unit only.
            details.Add(new BuyinListDto
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = main.OrderNo,
                SupplierId = purchaseMain.SupplierId,
                GoodCode = item.GoodCode,
                GoodName = item.GoodName,
                Spec = item.Spec,
                PackageSpec = item.PackageSpec,
                Factory = item.Factory,
                // 单位相关
                Unit = item.Unit,
                GoodsUnit = item.Unit,
                // 商品属性
                GoodType = item.GoodType,
                DrugType = item.DrugType,
                TradingUnit = item.TradingUnit,
                IsFirstApvRegistered = item.IsFirstApvRegistered,
                BusinessScope = item.BusinessScope,
                LastBuyinPrice = item.LastBuyinPrice,
                // 拆零
                ChaiLingUnit = item.ChaiLingUnit,
                IsAllowChaiLing = item.IsAllowChaiLing,
                ChaiLingRate = item.ChaiLingRate,
                LastChaiLingBuyinPrice = item.LastChaiLingBuyinPrice,
                // 数量/价格
                Price = item.Price,
                RecvQuantity = item.PurchaseQuantity,
                Quantity = item.PurchaseQuantity,
                TotalAmt = item.TotalAmt,
                // 批次
                BatchNo = item.BatchNo,
                MftDate = item.MftDate,
                UsefulDate = item.UsefulDate
            });
            seenGoodCodes.Add(item.GoodCode);
        }

        return null;
    }

    /// <summary>
    /// Same lookup, dedup and copy scheme as ExtractFromPurchase, but quantities, inspection
    /// results and trace codes come from the receipt order's lines.
    /// </summary>
    private MobileApiResult? ExtractFromTakeover(string orderNo, BuyinMainDto main, List<BuyinListDto> details)
    {
        var takeoverMain = TakeoverDal.GetTakeoverMainList(new GetTakeoverMainParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 }
        }).Values.FirstOrDefault(x => x.OrderNo == orderNo);

        if (takeoverMain is null)
        {
            return new MobileApiResult { Code = 404, Message = "收货单不存在" };
        }

        // 读取收货单明细，转换成 BuyinListDto（含 MonCodeList）
        var toDetailParam = new GetTakeoverDetailListParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 }
        };
        var toDetails = TakeoverDal.GetTakeoverDetailList(toDetailParam).Values
                        ?? new List<TakeoverListDto>();

        if (toDetails.Count == 0)
        {
            return new MobileApiResult { Code = 400, Message = "该收货单无商品明细" };
        }

        main.SupplierId = takeoverMain.SupplierId;
        main.SupplierName = takeoverMain.SupplierName ?? string.Empty;
        // Carries the receipt's own purchase order link, with a blank value stored as null.
        main.TakeoverOrderNo = takeoverMain.OrderNo;
        main.PurchaseOrderNo = string.IsNullOrWhiteSpace(takeoverMain.PurchaseOrderNo)
            ? null
            : takeoverMain.PurchaseOrderNo;

        var seenGoodCodes = new HashSet<string>();
        foreach (var item in toDetails)
        {
            if (string.IsNullOrEmpty(item.GoodCode) || seenGoodCodes.Contains(item.GoodCode))
                continue;

            // Only the first line per GoodCode is copied, as in the purchase path, together with
            // its trace codes.
            var buyinDetail = new BuyinListDto
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = main.OrderNo,
                SupplierId = takeoverMain.SupplierId,
                GoodCode = item.GoodCode,
                GoodName = item.GoodName,
                Spec = item.Spec,
                PackageSpec = item.PackageSpec,
                Factory = item.Factory,
                // 单位相关
                Unit = item.Unit,
                GoodsUnit = item.GoodsUnit,
                // 商品属性
                GoodType = item.GoodType,
                DrugType = item.DrugType,
                TradingUnit = item.TradingUnit,
                IsFirstApvRegistered = item.IsFirstApvRegistered,
                BusinessScope = item.BusinessScope,
                LastBuyinPrice = item.LastBuyinPrice,
                // 拆零
                ChaiLingUnit = item.ChaiLingUnit,
                IsAllowChaiLing = item.IsAllowChaiLing,
                ChaiLingRate = item.ChaiLingRate,
                LastChaiLingBuyinPrice = item.LastChaiLingBuyinPrice,
                // 数量/价格
                Price = item.Price,
                RecvQuantity = item.RecvQuantity,
                Quantity = item.Quantity,
                UnQualifiedQuantity = item.UnQualifiedQuantity,
                TotalAmt = item.TotalAmt,
                // 批次
                BatchNo = item.BatchNo,
                MftDate = item.MftDate,
                UsefulDate = item.UsefulDate,
                // 检测
                PackCase = item.PackCase,
                FaceCase = item.FaceCase,
                QltyCase = item.QltyCase,
                VerifyRst = item.VerifyRst
            };

            // 复制收货单追溯码，改挂到新入库单明细上
            if (item.MonCodeList != null && item.MonCodeList.Count > 0)
            {
                // Builds a list of new entities so the receipt's trace codes are copied, not
                // moved.
                var monCodes = new List<TradeMoncodeEntity>();
                foreach (var mon in item.MonCodeList)
                {
                    // Mapster builds a new TradeMoncodeEntity from each receipt code; it then gets
                    // a new Id and is re-pointed to the draft order with status Wait. ListId takes
                    // the new line's current Id, and BuildSaveParamAsync resets it from the line
                    // Id again on save.
                    var monCode = mon.Adapt<TradeMoncodeEntity>();
                    monCode.Id = Guid.NewGuid();
                    monCode.TenantId = CurrentUser.TenantId;
                    monCode.OrderType = OrderType.Cg;
                    monCode.OrderNo = main.OrderNo;
                    monCode.OrderTime = main.OrderTime;
                    monCode.ListId = buyinDetail.Id.ToString();
                    monCode.AuditStatus = AuditStatus.Wait;
                    monCodes.Add(monCode);
                }
                buyinDetail.MonCodeList = monCodes;
            }

            details.Add(buyinDetail);
            seenGoodCodes.Add(item.GoodCode);
        }

        return null;
    }

    /// <summary>
    /// 保存入库单（新增/更新，审核状态=待审核）
    /// </summary>
    [HttpPost("save")]
    public async Task<IActionResult> Save([FromBody] BuyinInfoDto body)
    {
        // Save stores the order as Wait; the audit endpoints are the only ones here that move it
        // to Pass or NoPass.
        try
        {
            (var param, var validationError) = await BuildSaveParamAsync(body);
            if (validationError is not null)
                return Ok(validationError);

            // BuildSaveParamAsync returns a non-null param whenever its error is null, which the
            // check above guarantees.
            var result = await BuyinDal.SaveBuyinOrderAsync(param!);
            return Ok(new MobileApiResult<MobileBuyinSaveResult>
            {
                Code = 200,
                Message = "保存成功",
                Data = new MobileBuyinSaveResult
                {
                    OrderNo = result.Main.OrderNo ?? string.Empty,
                    AuditStatus = (int)AuditStatus.Wait
                }
            });
        }
        catch (InvalidOperationException ioe)
        {
            // InvalidOperationException from validation or the DAL is a 400 and is not logged;
            // other exceptions are logged and become 500.
            return Ok(new MobileApiResult { Code = 400, Message = ioe.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin Save failed");
            return Ok(new MobileApiResult { Code = 500, Message = $"保存失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 保存并审核：入口强制走 SaveAndAudit 流程，确保所有表写入在同一 DbContext 事务内（所有写操作同一事务）
    /// </summary>
    [HttpPost("save-and-audit")]
    public async Task<IActionResult> SaveAndAudit([FromBody] BuyinInfoDto body)
    {
        // Runs the same validation and normalisation as Save, so an order stored as Pass or NoPass
        // is refused before any audit data is set.
        try
        {
            (var param, var validationError) = await BuildSaveParamAsync(body);
            if (validationError is not null)
                return Ok(validationError);

            // 确保 Main 上带审核人信息
            var mainEntity = param!.Info.Main;
            // The auditor is always the caller, overwriting any auditor the client put in the
            // body.
            mainEntity.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
            mainEntity.AuditorName = ResolveOperatorName();
            mainEntity.AuditTime = DateTime.Now;

            // Passing AuditStatus.Pass makes this path approve directly; it has no reject option.
            var result = await BuyinDal.SaveAndAuditBuyinAsync(param!, AuditStatus.Pass);
            return Ok(new MobileApiResult<MobileBuyinSaveResult>
            {
                Code = 200,
                Message = "审核通过，已入库入账",
                Data = new MobileBuyinSaveResult
                {
                    OrderNo = result.Main.OrderNo ?? string.Empty,
                    AuditStatus = (int)AuditStatus.Pass
                }
            });
        }
        catch (InvalidOperationException ioe)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ioe.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin SaveAndAudit failed");
            return Ok(new MobileApiResult { Code = 500, Message = $"操作失败: {ex.Message}" });
        }
    }

    /// <summary>
    /// 审核入库单（通过/拒绝）
    /// 入库单审核后即为终态，禁止撤销/重复审核。
    /// 先查主单 + 明细，把 Details 补齐后传给 DAL。
    /// </summary>
    [HttpPost("{orderNo}/audit")]
    public async Task<IActionResult> Audit(string orderNo, [FromBody] MobileBuyinAuditRequest request)
    {
        // Audits an order saved earlier as Wait, taking it to Pass or NoPass.
        try
        {
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
            }

            if (request is null)
            {
                return Ok(new MobileApiResult { Code = 400, Message = "参数不完整" });
            }

            // 入库单审核后即为终态，禁止任何撤销/重复审核
            if (request.AuditStatus == (int)AuditStatus.Wait)
            {
                // Asking for Wait would undo an audit, which the terminal-state rule forbids.
                return Ok(new MobileApiResult { Code = 400, Message = TerminalStateMessage });
            }

            // The int is cast unchecked, so only the explicit Pass or NoPass comparison keeps
            // other values out.
            var targetStatus = (AuditStatus)request.AuditStatus;
            if (targetStatus != AuditStatus.Pass && targetStatus != AuditStatus.NoPass)
            {
                return Ok(new MobileApiResult
                {
                    Code = 400,
                    Message = "无效的审核状态，仅支持 1=审核通过 / 2=审核拒绝"
                });
            }

            // 先查详情，把 DAL 要求的 Details 补齐，但同时拦截已通过的重复审核
            var searchParam = new GetBuyinMainListParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = orderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 }
            };
            // GetBuyinInfoList returns the header together with its Details, which the DAL audit
            // needs.
            var searchInfo = BuyinDal.GetBuyinInfoList(searchParam).Values?.FirstOrDefault();
            if (searchInfo is null)
            {
                return Ok(new MobileApiResult { Code = 404, Message = "入库单不存在" });
            }

            // 审核后即为终态，拦截重复审核
            if (searchInfo.AuditStatus == AuditStatus.Pass || searchInfo.AuditStatus == AuditStatus.NoPass)
            {
                // A stored Pass or NoPass blocks a second audit.
                return Ok(new MobileApiResult { Code = 400, Message = TerminalStateMessage });
            }

            if (searchInfo.Details == null || searchInfo.Details.Count == 0)
            {
                // An order with no lines cannot be audited.
                return Ok(new MobileApiResult { Code = 400, Message = "入库单明细为空，无法审核" });
            }

            // The audit fields are written onto the fetched header, which is then passed to the
            // DAL as Main.
            searchInfo.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
            searchInfo.AuditorName = ResolveOperatorName();
            searchInfo.AuditTime = DateTime.Now;
            searchInfo.AuditRemark = request.AuditRemark ?? string.Empty;

            // Creator fields record the caller; the target status travels separately from the
            // header's stored Wait status.
            var param = new AuditBuyinParam
            {
                TenantId = CurrentUser.TenantId,
                CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                CreatorName = ResolveOperatorName(),
                AuditStatus = targetStatus,
                Info = new BuyinInfoDto
                {
                    Main = searchInfo,
                    Details = searchInfo.Details
                }
            };

            // The DAL can throw InvalidOperationException or ArgumentException; both are turned
            // into 400 results below.
            await BuyinDal.AuditBuyinOrderAsync(param);

            return Ok(new MobileApiResult
            {
                Code = 200,
                Message = targetStatus == AuditStatus.Pass ? "审核通过，已入库入账" : "已审核拒绝"
            });
        }
        catch (InvalidOperationException ioe)
        {
            return Ok(new MobileApiResult { Code = 400, Message = ioe.Message });
        }
        catch (ArgumentException ae)
        {
            // Only this action maps ArgumentException to 400; in the other actions it falls
            // through to the 500 handler.
            return Ok(new MobileApiResult { Code = 400, Message = ae.Message });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "MobileBuyin Audit failed: orderNo={OrderNo}", orderNo);
            return Ok(new MobileApiResult { Code = 500, Message = $"审核失败: {ex.Message}" });
        }
    }

    // ==================== 私有方法 ====================

    // 校验并构造保存参数（单号生成、字段补齐、追溯码补齐）
    private async Task<(CreateBuyinParam? Param, MobileApiResult? Error)> BuildSaveParamAsync(BuyinInfoDto body)
    {
        // Returns either a param or an error, never both; checks run in order: main present,
        // supplier set, lines present, every quantity above zero.
        if (body?.Main is null)
        {
            return (null, new MobileApiResult { Code = 400, Message = "参数不完整：缺少主单信息" });
        }

        // 服务端校验关键字段
        if (string.IsNullOrWhiteSpace(body.Main.SupplierId))
        {
            return (null, new MobileApiResult { Code = 400, Message = "供货商不能为空" });
        }

        if (body.Details == null || body.Details.Count == 0)
        {
            return (null, new MobileApiResult { Code = 400, Message = "请添加入库商品明细" });
        }

        // Only the first offending line is named, so a client fixing several bad lines sees them
        // one at a time.
        var invalidDetail = body.Details.FirstOrDefault(d => d.Quantity <= 0);
        if (invalidDetail is not null)
        {
            return (null, new MobileApiResult { Code = 400, Message = $"商品【{invalidDetail.GoodName}】的合格数量必须大于0" });
        }

        // 补充租户/操作员
        var tenantId = CurrentUser.TenantId;
        // The request objects are changed in place and the whole body becomes Info, so every
        // normalisation below is what the DAL receives.
        var main = body.Main;

        // 识别是否为库里已有的单据（OrderNo 为空或库里没有 → 新单；否则视为对存量单的再次保存）
        var isEditingExisting = false;

        // 单号：有则沿用；无则生成
        if (string.IsNullOrWhiteSpace(main.OrderNo))
        {
            // A new order number means the order cannot exist yet, so isEditingExisting stays
            // false and no stored trace codes are loaded.
            main.OrderNo = await OrderNoSvc.NextOrderNoAsync(OrderType.Cg);
        }
        else
        {
            // 已审核的单禁止再编辑
            var existing = FindMainByOrderNo(main.OrderNo);
            // Pass and NoPass block editing. Any other stored status lets the save go ahead, and
            // the status is then reset to Wait further down.
            if (existing is not null && existing.AuditStatus == AuditStatus.Pass)
            {
                // A stored Pass blocks editing and the caller gets the terminal-state explanation.
                return (null, new MobileApiResult { Code = 400, Message = "该入库单已审核入账，不允许再编辑。" + TerminalStateMessage });
            }
            if (existing is not null && existing.AuditStatus == AuditStatus.NoPass)
            {
                // A stored NoPass likewise cannot be edited.
                return (null, new MobileApiResult { Code = 400, Message = "该入库单已审核拒绝，不允许再编辑。" + TerminalStateMessage });
            }
            // A client-supplied number that is not stored yet is saved as a new order under that
            // number.
            isEditingExisting = existing is not null;
        }

        // Tenant and order type always come from the server, whatever the client sent.
        main.TenantId = tenantId;
        main.OrderType = OrderType.Cg;

        // 单据 Id：保证非空
        if (main.Id == Guid.Empty)
        {
            // Assigns a main Id when the client sent none.
            main.Id = Guid.NewGuid();
        }

        // 单据日期
        if (main.OrderTime == default(DateTime) || main.OrderTime == DateTime.MinValue)
        {
            // A missing order date becomes now; it is also copied to every trace code below.
            main.OrderTime = DateTime.Now;
        }

        // 审核状态：保存时一律为待审核
        main.AuditStatus = AuditStatus.Wait;

        // 合计金额：按明细数量 × 单价实时计算
        var recalcTotal = body.Details.Sum(d => d.Quantity * d.Price);
        // The client's total is ignored; lines of 2 × 10 and 3 × 1.5 give 24.5.
        main.TotalAmt = recalcTotal;

        // 业务角色：注入默认操作员
        var operatorId = CurrentUser.Id?.ToString() ?? string.Empty;
        // Only blank role ids get the operator; AuditorId is left alone here and is set only by
        // the save-and-audit path.
        if (string.IsNullOrWhiteSpace(main.PurchaserId)) main.PurchaserId = operatorId;
        if (string.IsNullOrWhiteSpace(main.TakeoverId)) main.TakeoverId = operatorId;
        if (string.IsNullOrWhiteSpace(main.StoreManagerId)) main.StoreManagerId = operatorId;

        // 字典字段默认（包装/外观/质量/检测结果）
        ApplyDictDefaults(body.Details);

        // 为每条明细补齐 TenantId / OrderNo / ListId
        foreach (var detail in body.Details)
        {
            // The line Id is fixed before trace codes are processed because their ListId is taken
            // from it.
            if (detail.Id == Guid.Empty) detail.Id = Guid.NewGuid();

            // 编辑存量单：明细未带追溯码时，从库里按明细 Id 取回已有追溯码
            if (isEditingExisting && detail.MonCodeList == null)
            {
                // Only a null MonCodeList pulls the stored codes; an empty list is kept as sent,
                // so the line is saved with no codes.
                detail.MonCodeList = MoncodeDal.GetMonCodesByListId(tenantId, main.OrderNo, detail.Id.ToString());
            }

            // Lines inherit tenant, order number and supplier from the main, so a client cannot
            // mix them across lines.
            detail.TenantId = tenantId;
            detail.OrderNo = main.OrderNo;
            detail.SupplierId = main.SupplierId;
            // 明细金额按数量 × 单价重新计算
            detail.TotalAmt = detail.Quantity * detail.Price;

            // 当前端未设置 TradingUnit 时，按订单类型自动取单位：
            // 1. IsChaiLing=true（拆零）→ 用拆零单位 ChaiLingUnit
            // 2. 非拆零 → 优先用前端传入的 Unit；前端若未设置则从商品库回查，
            //    避免出现必填列"交易单位"为空的脏数据
            if (string.IsNullOrWhiteSpace(detail.TradingUnit))
            {
                // A split line uses ChaiLingUnit; other lines use Unit, and only a non-split line
                // with a GoodCode falls back to the goods record. A split line with no
                // ChaiLingUnit ends up with an empty TradingUnit.
                var autoUnit = detail.IsChaiLing ? detail.ChaiLingUnit : detail.Unit;
                if (string.IsNullOrWhiteSpace(autoUnit) && !detail.IsChaiLing && !string.IsNullOrWhiteSpace(detail.GoodCode))
                {
                    // One goods lookup per line that needs it; an unknown GoodCode gives an empty
                    // unit instead of failing.
                    var good = GoodsDal.GetEntityByGoodCode(detail.GoodCode);
                    autoUnit = good?.Unit ?? string.Empty;
                }
                // TradingUnit is never left null.
                detail.TradingUnit = autoUnit ?? string.Empty;
            }

            // ==================== 追溯码明细处理 ====================
            // 追溯码由前端在请求 JSON 的 Details[].MonCodeList 中提交
            // 需要补齐所有必要字段
            if (detail.MonCodeList != null && detail.MonCodeList.Count > 0)
            {
                // Every save gives each code a new Id, including codes loaded from storage above,
                // and ties it to this order, line, goods code and batch.
                foreach (var monCode in detail.MonCodeList)
                {
                    monCode.Id = Guid.NewGuid();
                    monCode.TenantId = tenantId;
                    monCode.OrderType = OrderType.Cg;
                    monCode.OrderNo = main.OrderNo;
                    monCode.OrderTime = main.OrderTime;
                    monCode.ListId = detail.Id.ToString();
                    monCode.GoodCode = detail.GoodCode;
                    monCode.BatchNo = detail.BatchNo;
                    // Code 为空时用追溯码补齐
                    if (string.IsNullOrWhiteSpace(monCode.Code))
                    {
                        // A blank Code is filled from MonCode, so the copied trace codes always
                        // have a code value.
                        monCode.Code = monCode.MonCode;
                    }
                }
                // 保留前端的追溯码数据，不清空
            }
        }

        // The normalised body is the payload; the creator is the caller, with the name resolved
        // through ResolveOperatorName.
        return (
            new CreateBuyinParam
            {
                TenantId = tenantId,
                CreatorId = operatorId,
                CreatorName = ResolveOperatorName(),
                Info = body
            },
            null);
    }

    /// <summary>
    /// Returns the header whose OrderNo matches exactly among the first 10 rows, or null; the save
    /// path treats null as a new order.
    /// </summary>
    private BuyinMainDto? FindMainByOrderNo(string orderNo)
    {
        var param = new GetBuyinMainListParam
        {
            TenantId = CurrentUser.TenantId,
            OrderNo = orderNo,
            PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 }
        };
        return BuyinDal.GetBuyinMainList(param).Values.FirstOrDefault(x => x.OrderNo == orderNo);
    }

    /// <summary>
    /// Builds an OrderNo-to-stats map; a failure is logged as a warning and the map comes back
    /// empty so callers show zero counts.
    /// </summary>
    private Dictionary<string, MoncodeOrderStatDto> LoadOrderCodeStats(IEnumerable<string> orderNos)
    {
        var result = new Dictionary<string, MoncodeOrderStatDto>();
        try
        {
            // One call covers all the order numbers passed in.
            var stats = MoncodeDal.GetOrderCodeStats(CurrentUser.TenantId, orderNos, OrderType.Cg);
            foreach (var stat in stats)
            {
                // If the DAL returns two rows for one order, the later one wins.
                result[stat.OrderNo] = stat;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "MobileBuyin LoadOrderCodeStats failed");
        }
        return result;
    }

    /// <summary>
    /// Makes one shelf query per line with a GoodCode, matching goods code and batch; a failure
    /// partway keeps the names already found.
    /// </summary>
    private Dictionary<Guid, string> LoadShelfNames(List<BuyinListDto> details)
    {
        var result = new Dictionary<Guid, string>();
        try
        {
            foreach (var d in details)
            {
                if (string.IsNullOrEmpty(d.GoodCode)) continue;

                var shelfParam = new GetBatchShelfListParam
                {
                    TenantId = CurrentUser.TenantId,
                    GoodCode = d.GoodCode,
                    BatchNo = d.BatchNo ?? string.Empty,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 }
                };
                var shelfs = ShelfDal.GetBatchShelfList(shelfParam).Values ?? new List<BatchShelfRelationDto>();
                if (shelfs.Count == 0) continue;

                // Prefers the primary shelf and otherwise takes the first row returned.
                var primary = shelfs.FirstOrDefault(r => r.IsPrimary) ?? shelfs[0];
                result[d.Id] = primary.ShelfName ?? string.Empty;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "MobileBuyin LoadShelfNames failed");
        }
        return result;
    }

    // 补齐明细字典字段：包装/外观/质量/检测结果若未传则取字典默认值
    private void ApplyDictDefaults(List<BuyinListDto> details)
    {
        // Each dictionary is read once per call and then applied to every line; only blank fields
        // are filled, so values sent by the client or the source order win.
        try
        {
            var tenantId = CurrentUser.TenantId;
            var packCases = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibPackCase) ?? new List<DatalibEntity>();
            var faceCases = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibFaceCase) ?? new List<DatalibEntity>();
            var qltyCases = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibQltyCase) ?? new List<DatalibEntity>();
            var verifyRsts = DictDal.GetDatalibByType(tenantId, ConstDefinition.DatalibVerifyRst) ?? new List<DatalibEntity>();

            foreach (var d in details)
            {
                if (string.IsNullOrEmpty(d.PackCase)) d.PackCase = PickDictDefault(packCases);
                if (string.IsNullOrEmpty(d.FaceCase)) d.FaceCase = PickDictDefault(faceCases);
                if (string.IsNullOrEmpty(d.QltyCase)) d.QltyCase = PickDictDefault(qltyCases);
                if (string.IsNullOrEmpty(d.VerifyRst)) d.VerifyRst = PickDictDefault(verifyRsts);
            }
        }
        catch (Exception ex)
        {
            // A failure leaves fields as they were, possibly with some lines already filled, and
            // the save or extract carries on.
            Logger.LogWarning(ex, "MobileBuyin ApplyDictDefaults failed");
        }
    }

    /// <summary>
    /// Picks the entry flagged IsDefault, else the first entry, else an empty string when the
    /// dictionary has no entries.
    /// </summary>
    private static string PickDictDefault(List<DatalibEntity> dict)
    {
        var item = dict.FirstOrDefault(d => d.IsDefault) ?? dict.FirstOrDefault();
        return item?.Value ?? string.Empty;
    }

    /// <summary>
    /// Uses the UserName already on CurrentUser first, then a lookup by user id; no id or a failing
    /// lookup gives an empty name rather than an error.
    /// </summary>
    private string ResolveOperatorName()
    {
        if (!string.IsNullOrWhiteSpace(CurrentUser.UserName))
            return CurrentUser.UserName;
        if (CurrentUser.Id == null)
            return string.Empty;
        try
        {
            return UserDal.GetUserById(CurrentUser.Id.Value, CurrentUser.TenantId)?.UserName ?? string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Without a stat map or an OrderNo the counts are zero; an AuditTime of DateTime.MinValue is
    /// reported as null.
    /// </summary>
    private static MobileBuyinMain MapMain(BuyinMainDto main, Dictionary<string, MoncodeOrderStatDto>? statMap)
    {
        MoncodeOrderStatDto? stat = null;
        if (statMap != null && main.OrderNo != null)
        {
            statMap.TryGetValue(main.OrderNo, out stat);
        }

        return new MobileBuyinMain
        {
            Id = main.Id.ToString(),
            OrderNo = main.OrderNo ?? string.Empty,
            OrderTime = main.OrderTime,
            TotalAmt = main.TotalAmt,
            SupplierId = main.SupplierId ?? string.Empty,
            SupplierName = main.SupplierName ?? string.Empty,
            PurchaserName = main.PurchaserName ?? string.Empty,
            AuditStatus = (int)main.AuditStatus,
            AuditStatusName = GetAuditStatusName(main.AuditStatus),
            Remark = main.Remark ?? string.Empty,
            AuditorName = main.AuditorName ?? string.Empty,
            AuditTime = main.AuditTime == DateTime.MinValue ? null : main.AuditTime,
            PurchaseOrderNo = main.PurchaseOrderNo ?? string.Empty,
            TakeoverOrderNo = main.TakeoverOrderNo ?? string.Empty,
            TraceCodeCount = stat?.Total ?? 0,
            VerifiedCodeCount = stat?.Verified ?? 0,
        };
    }

    /// <summary>
    /// Any status other than the three named ones, such as an unchecked cast from an int, shows the
    /// unknown label.
    /// </summary>
    private static string GetAuditStatusName(AuditStatus status) => status switch
    {
        AuditStatus.Wait => "待审核",
        AuditStatus.Pass => "已审核",
        AuditStatus.NoPass => "已拒绝",
        _ => "未知"
    };
}
