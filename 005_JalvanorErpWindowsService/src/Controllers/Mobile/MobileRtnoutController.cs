/*
 * Serves the mobile return-out (goods returned to the supplier) order screens: listing, detail,
 * picking an approved receipt and its returnable lines, saving, auditing and deleting. The client
 * first calls returnable-buyins and returnable-details to choose a source receipt, its lines and
 * candidate trace codes. It then posts to save. Save copies the header from that receipt, checks
 * each requested quantity against the line's remaining quantity and matches any submitted codes
 * against the codes still available. Audit either rejects the order or reloads its codes, re-saves
 * and approves it. Every query is scoped to CurrentUser.TenantId, and each handler returns HTTP
 * 200 with the real status in MobileApiResult.Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 内部配送小程序 - 退货出库单
    ///
    /// 业务语义：
    ///   - 退货必须从一张已审核的入库单发起（源单追溯），不允许自由退货。
    ///   - 退货数量由用户手动输入，必须大于 0。
    ///   - 商品与批号必须来源于源入库单（不可修改）。
    ///   - 退货单审核即终态，无反审；错单走红冲。
    ///
    /// 接口清单：
    ///   GET  /api/mobile/rtnout/list                      — 退货出库单列表
    ///   GET  /api/mobile/rtnout/{orderNo}                 — 退货出库单详情（含明细与追溯码）
    ///   GET  /api/mobile/rtnout/returnable-buyins         — 可退入库单清单（用于"选择入库单"弹窗）
    ///   GET  /api/mobile/rtnout/returnable-details        — 某张入库单的可退明细（用于"源入库单"下拉）
    ///   POST /api/mobile/rtnout/save                      — 保存退货单（new 时服务端自动生成 orderNo）
    ///   POST /api/mobile/rtnout/{orderNo}/audit           — 审核／审核拒绝
    ///   POST /api/mobile/rtnout/{orderNo}/delete          — 删除（仅待审核）
    /// </summary>
    [ApiController]
    [Route("api/mobile/rtnout")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileRtnoutController : ControllerBase
    {
        private readonly ICurrentUser CurrentUser;
        private readonly TradeRtnoutDal RtnoutDal;
        private readonly TradeBuyinDal BuyinDal;
        /// <summary>
        /// Source of trace codes: per-order lookups for counting and grouping, and per-line
        /// candidate lookups for save and for the returnable-details list.
        /// </summary>
        private readonly TradeMoncodeDal MoncodeDal;
        private readonly SysUserAccountDal UserDal;
        private readonly ModelCreatorService ModelCreator;
        private readonly ILogger<MobileRtnoutController> Logger;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MobileRtnoutController(
            ICurrentUser currentUser,
            TradeRtnoutDal rtnoutDal,
            TradeBuyinDal buyinDal,
            TradeMoncodeDal moncodeDal,
            SysUserAccountDal userDal,
            ModelCreatorService modelCreator,
            ILogger<MobileRtnoutController> logger)
        {
            // Each dependency is checked for null here, so a missing registration fails when the
            // controller is built rather than partway through a request.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            RtnoutDal = rtnoutDal ?? throw new ArgumentNullException(nameof(rtnoutDal));
            BuyinDal = buyinDal ?? throw new ArgumentNullException(nameof(buyinDal));
            MoncodeDal = moncodeDal ?? throw new ArgumentNullException(nameof(moncodeDal));
            UserDal = userDal ?? throw new ArgumentNullException(nameof(userDal));
            ModelCreator = modelCreator ?? throw new ArgumentNullException(nameof(modelCreator));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// GET /api/mobile/rtnout/list  — 退货出库单列表
        /// </summary>
        [HttpGet("list")]
        public IActionResult GetList(
            [FromQuery] string? keyword = null,
            [FromQuery] int auditStatus = 99,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null,
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 20)
        {
            try
            {
                // 99 is accepted alongside the three AuditStatus values and is passed through the
                // same cast into the query parameter. Any other value is rejected before the DAL
                // is called.
                if (auditStatus != 99
                    && auditStatus != (int)AuditStatus.Pending
                    && auditStatus != (int)AuditStatus.Approved
                    && auditStatus != (int)AuditStatus.Rejected)
                {
                    // Validation failures still return HTTP 200; the client must read the 400 in
                    // the body's Code.
                    return Ok(Fail(400, "auditStatus 仅支持 0(待审核)/1(已审核)/2(审核拒绝)/99(全部)"));
                }

                // The tenant always comes from the authenticated user, never from the query
                // string, so one tenant cannot list another tenant's orders through this endpoint.
                var p = new BaseGetOrderMainParam
                {
                    TenantId = CurrentUser.TenantId,
                    AuditStatus = (AuditStatus)auditStatus,
                    PagerInfo = new PagerInfo { PageIndex = pageIndex, PageSize = pageSize },
                };

                // A keyword is used only as an order-number filter after trimming; blank or
                // whitespace keywords add no filter.
                if (!string.IsNullOrWhiteSpace(keyword)) p.OrderNo = keyword.Trim();
                if (startDate.HasValue) p.StartTime = startDate.Value;
                // Moves the end bound to the last second of the given day, so a date sent with any
                // time of day still includes every order made on that day.
                if (endDate.HasValue) p.EndTime = endDate.Value.Date.AddDays(1).AddSeconds(-1);

                var pageList = RtnoutDal.GetRtnoutMainList(p);
                // A null page result is treated as an empty list, so the loops below and the
                // operator lookup run on zero rows without throwing.
                var rows = pageList?.Values ?? new List<RtnoutMainDto>();
                // Operator ids are resolved once for the whole page, so a name shared by several
                // rows costs one user lookup.
                var operatorNames = ResolveOperatorNames(rows);

                var items = new List<MobileRtnoutMain>();
                foreach (var row in rows)
                {
                    // One trace-code query per row. A null order number reaches CountTcCodes,
                    // which returns 0 for it.
                    var codeCount = CountTcCodes(row.OrderNo!);
                    items.Add(BuildMainVm(row, codeCount, operatorNames));
                }

                return Ok(new MobileApiResult<MobilePagedData<MobileRtnoutMain>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileRtnoutMain>
                    {
                        Items = items,
                        Total = (int)(pageList?.TotalCount ?? 0),
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                    },
                });
            }
            catch (Exception e)
            {
                // Unexpected failures are logged and returned as code 500 with the exception
                // message in the body.
                Logger.LogError(e, "Mobile Rtnout GetList failed");
                return Ok(Fail(500, "获取退货单列表失败: " + e.Message));
            }
        }

        /// <summary>
        /// GET /api/mobile/rtnout/{orderNo}  — 退货出库单详情（含明细和追溯码）
        /// </summary>
        [HttpGet("{orderNo}")]
        public IActionResult GetDetail(string orderNo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo)) return Ok(Fail(400, "单号不能为空"));

                // The lookup trims the order number, and it returns null both when nothing matches
                // and when the DAL returns no page.
                var main = LoadMainByOrderNo(orderNo);
                if (main == null) return Ok(Fail(404, "退货单不存在"));

                // The detail query reads one page of up to 500 lines for this order.
                var detailParam = new BaseGetOrderDetailParam
                {
                    TenantId = CurrentUser.TenantId,
                    OrderNo = orderNo,
                    PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 500 },
                };
                var list = RtnoutDal.GetRtnoutDetailList(detailParam)?.Values ?? new List<RtnoutListDto>();
                // Codes are grouped by ListId, which AttachMonCodes sets to the detail line's Id,
                // so each group lines up with one detail row.
                var codesByList = LoadTcCodesGroupedByListId(orderNo);
                // The header count is the number of distinct codes across all lines; the per-line
                // counts built below are plain list counts.
                var codeCount = codesByList.Values.SelectMany(v => v).Select(c => c.MonCode).Distinct().Count();

                // A single-element list is passed so the same id-to-name resolution as the list
                // endpoint fills the operator name.
                var operatorNames = ResolveOperatorNames(new List<RtnoutMainDto> { main });
                var detailLines = new List<MobileRtnoutDetailLine>();
                foreach (var d in list) detailLines.Add(BuildDetailLineVm(d, codesByList));

                return Ok(new MobileApiResult<MobileRtnoutDetailResult>
                {
                    Code = 200,
                    Data = new MobileRtnoutDetailResult
                    {
                        Main = BuildMainVm(main, codeCount, operatorNames),
                        Details = detailLines,
                    },
                });
            }
            catch (Exception e)
            {
                // The order number is logged as a structured property so the failing order can be
                // found in the logs.
                Logger.LogError(e, "Mobile Rtnout GetDetail failed: orderNo={OrderNo}", orderNo);
                return Ok(Fail(500, "获取退货单详情失败: " + e.Message));
            }
        }

        /// <summary>
        /// GET /api/mobile/rtnout/returnable-buyins  — 可退入库单清单（"选择入库单"弹窗数据源）
        /// </summary>
        [HttpGet("returnable-buyins")]
        public IActionResult GetReturnableBuyins(
            [FromQuery] string? keyword = null,
            [FromQuery] bool onlyUnreturned = true,
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 20)
        {
            try
            {
                // onlyUnreturned is handed to the DAL unchanged; this controller does no filtering
                // of its own on returned quantities.
                var p = new GetReturnableBuyinParam
                {
                    TenantId = CurrentUser.TenantId,
                    OnlyUnreturned = onlyUnreturned,
                    PagerInfo = new PagerInfo { PageIndex = pageIndex, PageSize = pageSize },
                };
                // The keyword filters by receipt order number after trimming; blank keywords are
                // ignored.
                if (!string.IsNullOrWhiteSpace(keyword)) p.OrderNo = keyword.Trim();

                var pageList = BuyinDal.GetReturnableBuyinList(p);
                var rows = pageList?.Values ?? new List<BuyinReturnableMainDto>();

                // Each DAL row is mapped to the client shape; no extra queries are made per
                // receipt here.
                var items = rows.Select(BuildReturnableBuyinVm).ToList();
                return Ok(new MobileApiResult<MobilePagedData<MobileRtnoutReturnableBuyin>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileRtnoutReturnableBuyin>
                    {
                        Items = items,
                        Total = (int)(pageList?.TotalCount ?? 0),
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                    },
                });
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Mobile Rtnout GetReturnableBuyins failed");
                return Ok(Fail(500, "获取可退入库单失败: " + e.Message));
            }
        }

        /// <summary>
        /// GET /api/mobile/rtnout/returnable-details  — 某张入库单的可退明细（"源入库单"下拉数据源）
        /// </summary>
        [HttpGet("returnable-details")]
        public IActionResult GetReturnableDetails([FromQuery] string? buyinOrderNo = null)
        {
            try
            {
                // The receipt number is required. It is trimmed both for the DAL query and for
                // each per-line code lookup below.
                if (string.IsNullOrWhiteSpace(buyinOrderNo)) return Ok(Fail(400, "buyinOrderNo 不能为空"));

                var p = new GetReturnableBuyinDetailParam
                {
                    TenantId = CurrentUser.TenantId,
                    BuyinOrderNo = buyinOrderNo.Trim(),
                };
                var details = BuyinDal.GetReturnableDetailsByOrderNo(p) ?? new List<BuyinReturnableDetailDto>();

                var items = new List<MobileRtnoutReturnableDetail>();
                foreach (var d in details)
                {
                    var vm = BuildReturnableDetailVm(d);
                    // Candidate trace codes are fetched only for lines that still have quantity to
                    // return, so fully returned lines leave SourceCodes at the view model's
                    // default.
                    if (!d.IsFullyReturned)
                    {
                        // One code query per open line. A failure there is logged inside
                        // LoadSourceCodes and yields an empty list instead of failing the whole
                        // response.
                        vm.SourceCodes = LoadSourceCodes(buyinOrderNo.Trim(), d);
                    }
                    items.Add(vm);
                }

                return Ok(new MobileApiResult<List<MobileRtnoutReturnableDetail>>
                {
                    Code = 200,
                    Data = items,
                });
            }
            catch (ArgumentException e)
            {
                // ArgumentException is reported as a 400 with its own message and is not logged,
                // unlike other exceptions.
                return Ok(Fail(400, e.Message));
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Mobile Rtnout GetReturnableDetails failed: buyinOrderNo={BuyinOrderNo}", buyinOrderNo);
                return Ok(Fail(500, "获取可退明细失败: " + e.Message));
            }
        }

        /// <summary>
        /// POST /api/mobile/rtnout/save  — 保存退货出库单
        ///
        /// main.orderNo 缺省或为空 -> 新增  |  传入已存在的 orderNo -> 编辑
        /// details[].monCodes 提供时追溯码数量必须等于退货数量；
        /// detail.sourceBuyinListId 必填，必须指向源入库单的明细。
        /// </summary>
        [HttpPost("save")]
        public async Task<IActionResult> Save([FromBody] MobileRtnoutSaveRequest? request)
        {
            // Starts as the client's order number, or an empty string, so the catch block has
            // something to log even if validation or number generation fails.
            string? orderNoForLog = request?.Main?.OrderNo ?? string.Empty;
            try
            {
                // Structural checks run before any database access. A returned message means the
                // request is rejected as a whole.
                var validationError = ValidateSaveRequest(request);
                if (validationError != null)
                    return Ok(Fail(400, validationError));

                var req = request!; // ValidateSaveRequest 已确保非 null
                var tenantId = CurrentUser.TenantId;

                // ---- 1. 决定走新增还是编辑 ----
                var editOrderNo = req.Main.OrderNo?.Trim();
                // A non-blank order number means edit; blank or missing means create. Unknown
                // numbers are refused rather than created, so clients cannot choose their own
                // order numbers.
                bool isEdit = !string.IsNullOrEmpty(editOrderNo);
                RtnoutMainDto main;
                if (isEdit)
                {
                    var loaded = LoadMainByOrderNo(editOrderNo!);
                    if (loaded == null) return Ok(Fail(404, "退货单【" + editOrderNo + "】不存在（新增时请不要传 orderNo，单号由服务端生成）"));
                    // Only Approved orders are locked. Pending and Rejected orders can be edited
                    // and saved again.
                    if (loaded.AuditStatus == AuditStatus.Approved)
                        return Ok(Fail(400, "退货单审核后即为终态，不支持修改，错单请通过红冲处理"));
                    main = loaded;
                }
                else
                {
                    // 新增走 ModelCreator 生成单号
                    main = await ModelCreator.CreateOrderMainAsync<RtnoutMainDto>(OrderType.Rtn);
                    // A new order starts with no auditor; the id is filled only when SaveAndAudit
                    // or the audit endpoint approves it.
                    main.AuditorId = string.Empty;
                }
                // From here on, the log carries the generated or loaded order number instead of
                // the client's value.
                orderNoForLog = main.OrderNo;

                // ---- 2. 校验源入库单（必须存在且已审核） ----
                var sourceBuyin = LoadReturnableBuyin(req.Main.BuyinOrderNo!.Trim());
                // LoadReturnableBuyin returns null when no listed returnable receipt has exactly
                // this number, so any such number stops the save here.
                if (sourceBuyin == null)
                {
                    return Ok(Fail(400, "源入库单【" + req.Main.BuyinOrderNo + "】不存在或未审核通过，不允许退货"));
                }

                // ---- 3. 抬头带出源入库单（不可改） ----
                main.BuyinOrderNo = sourceBuyin.OrderNo;
                // Supplier, people and linked order numbers are copied from the source receipt on
                // every save, replacing whatever the stored order held, so the header cannot drift
                // from its source.
                main.SupplierId = sourceBuyin.SupplierId;
                main.SupplierName = sourceBuyin.SupplierName;
                main.PurchaserId = sourceBuyin.PurchaserId;
                main.TakeoverId = sourceBuyin.TakeoverId;
                main.StoreManagerId = sourceBuyin.StoreManagerId;
                main.PurchaseOrderNo = sourceBuyin.PurchaseOrderNo;
                main.TakeoverOrderNo = sourceBuyin.TakeoverOrderNo;
                // TenantId is reset from the current user so an edited order is saved under the
                // caller's tenant.
                main.TenantId = tenantId;
                // When no time is sent, the order keeps the time set at creation or the value
                // already stored.
                if (req.Main.OrderTime.HasValue) main.OrderTime = req.Main.OrderTime.Value;
                // Null reason and remark are stored as empty strings, so an edit that omits them
                // clears any earlier text.
                main.ReturnRsn = req.Main.ReturnRsn ?? string.Empty;
                main.Remark = req.Main.Remark ?? string.Empty;

                // ---- 4. 退货人 ----
                if (!string.IsNullOrWhiteSpace(req.Main.OperatorId))
                    main.RtnOperatorId = req.Main.OperatorId;
                else if (string.IsNullOrWhiteSpace(main.RtnOperatorId))
                    main.RtnOperatorId = CurrentUser.Id?.ToString() ?? string.Empty;

                // ---- 5. 加载源入库单可退明细（与源入库单 listId 一一校对） ----
                var sourceDetailParam = new GetReturnableBuyinDetailParam
                {
                    TenantId = tenantId,
                    BuyinOrderNo = main.BuyinOrderNo,
                };
                // The source lines are fetched again here rather than taken from the client, so
                // the remaining quantities used below come from the server.
                var sourceDetails = BuyinDal.GetReturnableDetailsByOrderNo(sourceDetailParam) ?? new List<BuyinReturnableDetailDto>();
                var sourceDetailIndex = new Dictionary<string, BuyinReturnableDetailDto>();
                // Keys use the default Guid string format (lowercase, hyphenated) and ordinal
                // comparison, so a client id in another format does not match and the line is
                // rejected below.
                foreach (var sd in sourceDetails) sourceDetailIndex[sd.Id.ToString()] = sd;

                // 编辑时本单原有数量已计入源明细的已退数量，校验可退数量时需加回
                var ownQuantities = new Dictionary<string, decimal>();
                // On edit, this order's stored quantities per source line are added back. For
                // example, a line with 10 remaining, of which this order already took 4, allows up
                // to 14 here.
                if (isEdit)
                {
                    foreach (var od in LoadDetailsForAudit(editOrderNo!))
                    {
                        var ownKey = od.SourceBuyinListId ?? string.Empty;
                        ownQuantities.TryGetValue(ownKey, out var ownPrev);
                        // Stored lines are summed per source line, so two old lines of 2 each
                        // against the same source line add back 4.
                        ownQuantities[ownKey] = ownPrev + (decimal)od.RtnoutQuantity;
                    }
                }
                // Running totals per source line, so several request lines pointing at the same
                // source line are checked together.
                var requestedQuantities = new Dictionary<string, decimal>();

                // ---- 6. 构建明细 ----
                var builtDetails = new List<RtnoutListDto>();
                int idx = 0;
                foreach (var line in req.Details!)
                {
                    idx++;
                    // A trimmed id that is not among this receipt's returnable lines fails the
                    // whole save; nothing is written for earlier lines.
                    if (!sourceDetailIndex.TryGetValue(line.SourceBuyinListId!.Trim(), out var src))
                    {
                        return Ok(Fail(400, $"商品【{line.GoodName ?? line.GoodCode}】的源入库明细不属于入库单【{main.BuyinOrderNo}】"));
                    }

                    var srcKey = src.Id.ToString();
                    requestedQuantities.TryGetValue(srcKey, out var requestedPrev);
                    // Example: remaining 10, own 4, two request lines of 8 and 7 against one
                    // source line. The first gives 8 (allowed); the second gives 15 > 14 and is
                    // rejected.
                    var requestedTotal = requestedPrev + (decimal)line.Quantity;
                    requestedQuantities[srcKey] = requestedTotal;
                    ownQuantities.TryGetValue(srcKey, out var ownQty);
                    if (requestedTotal > (decimal)src.RemainingQuantity + ownQty)
                    {
                        return Ok(Fail(400, $"商品【{src.GoodName ?? src.GoodCode}】的退货数量超过源入库明细的可退数量"));
                    }

                    // idx is 1-based and follows request order, so saved lines are numbered 1, 2,
                    // 3 as submitted.
                    var d = BuildSaveDetail(main, line, src, idx);

                    // A code mismatch or a failed code lookup stops the save with that message;
                    // codes are checked after the quantity check passes.
                    var tcError = AttachMonCodes(main, d, line, src);
                    if (tcError != null) return Ok(Fail(400, tcError));

                    builtDetails.Add(d);
                }

                // The header total is the sum of each line's quantity × price as computed in
                // BuildSaveDetail.
                main.TotalAmt = builtDetails.Sum(d => d.TotalAmt);

                // Audit fields are set before saving, so the stored header already shows Approved
                // and the auditor when AuditRtnout runs afterwards.
                if (req.SaveAndAudit)
                {
                    main.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
                    main.AuditorName = ResolveCurrentUserName();
                    main.AuditTime = DateTime.Now;
                    main.AuditRemark = string.Empty;
                    main.AuditStatus = AuditStatus.Approved;
                }

                var param = new CreateRtnoutParam
                {
                    TenantId = tenantId,
                    Info = new RtnoutInfoDto { Main = main, Details = builtDetails },
                };
                // Header and all built lines go to the DAL in one call, only after every line has
                // passed its checks.
                await RtnoutDal.SaveRtnoutOrder(param);

                if (req.SaveAndAudit)
                {
                    var auditParam = new BaseAuditParam<RtnoutMainDto>
                    {
                        TenantId = tenantId,
                        Order = main,
                        AuditStatus = AuditStatus.Approved,
                    };
                    // Only after a successful save is the audit step called with Approved,
                    // matching what the audit endpoint does after its own save.
                    RtnoutDal.AuditRtnout(auditParam);
                }

                return Ok(new MobileApiResult<MobileRtnoutSaveResult>
                {
                    Code = 200,
                    Message = req.SaveAndAudit ? "保存并审核成功" : "保存成功",
                    Data = new MobileRtnoutSaveResult
                    {
                        OrderNo = main.OrderNo ?? string.Empty,
                        AuditStatus = (int)main.AuditStatus,
                        AuditStatusName = GetAuditStatusName(main.AuditStatus),
                    },
                });
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout Save failed: orderNo={OrderNo}", orderNoForLog);
                // Any exception, including failures in save or audit, is logged as a warning and
                // returned as 400 with the raw message.
                return Ok(Fail(400, e.Message));
            }
        }

        /// <summary>
        /// POST /api/mobile/rtnout/{orderNo}/audit  — 审核／审核拒绝
        /// 审核通过时从库里回填追溯码并重新保存明细。
        /// </summary>
        [HttpPost("{orderNo}/audit")]
        public async Task<IActionResult> Audit(string orderNo, [FromBody] MobileRtnoutAuditRequest? request)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo)) return Ok(Fail(400, "单号不能为空"));
                if (request == null) return Ok(Fail(400, "无效的请求参数"));
                // Pending is refused explicitly so clients get the no-undo message instead of the
                // generic value error.
                if (request.AuditStatus == (int)AuditStatus.Pending)
                    return Ok(Fail(400, "退货单审核后即为终态，不支持撤销，错单请通过红冲/正向补单处理"));
                if (request.AuditStatus != (int)AuditStatus.Approved && request.AuditStatus != (int)AuditStatus.Rejected)
                    return Ok(Fail(400, "auditStatus 仅支持 1(审核通过)/2(审核拒绝)"));

                var main = LoadMainByOrderNo(orderNo);
                if (main == null) return Ok(Fail(404, "退货单不存在"));
                // Only Approved blocks auditing. A Rejected order can be audited again, either
                // approved or rejected.
                if (main.AuditStatus == AuditStatus.Approved)
                    return Ok(Fail(400, "该退货单已审核通过；退货单审核后即为终态，不支持撤销或重复审核"));

                var targetStatus = (AuditStatus)request.AuditStatus;
                var tenantId = CurrentUser.TenantId;
                main.TenantId = tenantId;
                // The auditor fields come from the caller, with a name lookup when the token
                // carries no user name.
                main.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
                main.AuditorName = ResolveCurrentUserName();
                main.AuditTime = DateTime.Now;
                main.AuditRemark = request.AuditRemark ?? string.Empty;
                main.AuditStatus = targetStatus;

                // 审核通过 -> 回填追溯码后重新保存明细
                if (targetStatus == AuditStatus.Approved)
                {
                    // Reads up to 9999 stored lines. An order with none cannot be approved, though
                    // it can still be rejected.
                    var details = LoadDetailsForAudit(orderNo);
                    if (details.Count == 0) return Ok(Fail(400, "退货单明细为空，无法审核"));

                    // Codes are reloaded from storage by detail Id, so lines saved without codes
                    // still go to the re-save with whatever codes are on record.
                    BackfillMonCodes(orderNo, details);

                    var saveParam = new CreateRtnoutParam
                    {
                        TenantId = tenantId,
                        Info = new RtnoutInfoDto { Main = main, Details = details },
                    };
                    // The re-save writes the updated audit fields and the refreshed code lists
                    // before AuditRtnout runs.
                    await RtnoutDal.SaveRtnoutOrder(saveParam);
                }

                var auditParam = new BaseAuditParam<RtnoutMainDto>
                {
                    TenantId = tenantId,
                    Order = main,
                    AuditStatus = targetStatus,
                };
                // Rejection skips the re-save and goes straight here with the updated header
                // fields.
                RtnoutDal.AuditRtnout(auditParam);

                return Ok(new MobileApiResult
                {
                    Code = 200,
                    Message = targetStatus == AuditStatus.Approved ? "审核通过" : "审核拒绝",
                });
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout Audit failed: orderNo={OrderNo}", orderNo);
                return Ok(Fail(400, e.Message));
            }
        }

        /// <summary>
        /// POST /api/mobile/rtnout/{orderNo}/delete  — 删除（仅待审核）
        /// </summary>
        [HttpPost("{orderNo}/delete")]
        public IActionResult Delete(string orderNo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(orderNo)) return Ok(Fail(400, "单号不能为空"));

                var main = LoadMainByOrderNo(orderNo);
                if (main == null) return Ok(Fail(404, "退货单不存在"));

                // Approved orders get their own message pointing to red reversal; the next check
                // then covers Rejected and any other status.
                if (main.AuditStatus == AuditStatus.Approved)
                    return Ok(Fail(400, "退货单审核后即为终态，不支持删除，错单请通过红冲处理"));

                if (main.AuditStatus != AuditStatus.Pending)
                    return Ok(Fail(400, "仅待审核状态的退货单可以删除"));

                // Deletion is scoped by the caller's tenant and the order number exactly as given
                // in the route.
                RtnoutDal.DeleteRtnoutOrder(CurrentUser.TenantId, orderNo);
                return Ok(new MobileApiResult { Code = 200, Message = "删除成功" });
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout Delete failed: orderNo={OrderNo}", orderNo);
                return Ok(Fail(400, e.Message));
            }
        }

        #region Helpers

        /// <summary>
        /// Reads a single-row page filtered by the trimmed number and takes the first row, or null
        /// when the page is empty or missing.
        /// </summary>
        private RtnoutMainDto? LoadMainByOrderNo(string orderNo)
        {
            var p = new BaseGetOrderMainParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = orderNo.Trim(),
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 },
            };
            var pageList = RtnoutDal.GetRtnoutMainList(p);
            return pageList?.Values?.FirstOrDefault();
        }

        /// <summary>
        /// Reads up to 9999 lines for the order in one page. It is used both to add back this
        /// order's own quantities on edit and to load lines for approval.
        /// </summary>
        private List<RtnoutListDto> LoadDetailsForAudit(string orderNo)
        {
            var p = new BaseGetOrderDetailParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = orderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 },
            };
            return RtnoutDal.GetRtnoutDetailList(p)?.Values ?? new List<RtnoutListDto>();
        }

        /// <summary>
        /// 加载源入库单（按单号精确匹配）
        /// </summary>
        private BuyinReturnableMainDto? LoadReturnableBuyin(string buyinOrderNo)
        {
            // The DAL query is filtered by number but read five rows at most; the exact equality
            // check below picks the one whose number matches exactly.
            var p = new GetReturnableBuyinParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = buyinOrderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 5 },
            };
            var list = BuyinDal.GetReturnableBuyinList(p)?.Values ?? new List<BuyinReturnableMainDto>();
            return list.FirstOrDefault(r => r.OrderNo == buyinOrderNo);
        }

        /// <summary>
        /// 入参校验：master 必须 + buyinOrderNo 必填 + details 至少一条 + 每条 sourceBuyinListId 必填
        /// </summary>
        private static string? ValidateSaveRequest(MobileRtnoutSaveRequest? request)
        {
            // Checks run in order and stop at the first failure: missing header, no lines, no
            // source receipt, then per line a null entry, missing source line id or a quantity of
            // 0 or less.
            if (request?.Main == null) return "无效的请求参数";
            if (request.Details == null || request.Details.Count == 0) return "退货明细不能为空";
            if (string.IsNullOrWhiteSpace(request.Main.BuyinOrderNo))
                return "必须先选择一张已审核的入库单作为退货源（buyinOrderNo 必填）";

            foreach (var line in request.Details)
            {
                if (line == null) return "退货明细存在空行";
                if (string.IsNullOrWhiteSpace(line.SourceBuyinListId))
                    return $"商品【{line.GoodName ?? line.GoodCode}】缺少源入库明细追溯（sourceBuyinListId 必填）";
                if (line.Quantity <= 0)
                    return $"商品【{line.GoodName ?? line.GoodCode}】的退货数量必须大于 0";
            }

            return null;
        }

        /// <summary>
        /// 单条明细构建：商品/批号/价格继承自源入库明细
        /// </summary>
        private static RtnoutListDto BuildSaveDetail(
            RtnoutMainDto main,
            MobileRtnoutSaveDetail line,
            BuyinReturnableDetailDto src,
            int index)
        {
            var qty = line.Quantity;
            // A price of 0 or below falls back to the source price. For example, quantity 3 with
            // price 0 and source price 12.5 gives a line total of 37.5.
            var price = line.Price > 0 ? line.Price : src.Price;          // 客户端可改价，缺省带源价

            // Each save creates a fresh Id per line, so lines saved earlier for the same order are
            // not reused by Id.
            var d = new RtnoutListDto
            {
                Id = Guid.NewGuid(),
                OrderNo = main.OrderNo,
                TenantId = main.TenantId,
                SourceBuyinListId = src.Id.ToString(),
                GoodCode = src.GoodCode ?? string.Empty,
                BatchNo = src.BatchNo ?? string.Empty,
                IsChaiLing = src.IsChaiLing,
                TradingUnit = src.TradingUnit ?? string.Empty,
                Price = price,
                CostPrice = src.CostPrice,
                MftDate = src.MftDate,
                UsefulDate = src.UsefulDate,
                MftDateEx = src.MftDateEx,
                UsefulDateEx = src.UsefulDateEx,
                SupplierId = main.SupplierId,
                Index = index,
                PurchaseQuantity = src.PurchaseQuantity,
                RecvQuantity = src.RecvQuantity,
                QualifiedQuantity = src.QualifiedQuantity,
                UnQualifiedQuantity = src.UnQualifiedQuantity,
                RtnoutQuantity = qty,
                TotalAmt = (decimal)qty * price,
            };
            return d;
        }

        /// <summary>
        /// 校验追溯码数量 == 退货数量，并挂到明细上
        /// </summary>
        private string? AttachMonCodes(
            RtnoutMainDto main,
            RtnoutListDto detail,
            MobileRtnoutSaveDetail line,
            BuyinReturnableDetailDto src)
        {
            // Blank entries are dropped and the rest trimmed and de-duplicated, so [" A", "A",
            // "B"] counts as 2 codes.
            var codes = (line.MonCodes ?? new List<string>())
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Select(c => c.Trim())
                .Distinct()
                .ToList();

            // codes=[] 表示直接保存无码
            if (codes.Count == 0)
            {
                // No codes means the line is saved with an empty code list and no code lookup is
                // made.
                detail.MonCodeList = new List<TradeMoncodeEntity>();
                return null;
            }

            // When codes are given, their distinct count must equal the return quantity exactly; 2
            // codes for a quantity of 3 is rejected.
            if (codes.Count != detail.RtnoutQuantity)
            {
                return $"商品【{src.GoodName ?? src.GoodCode}】已选 {codes.Count} 个追溯码，但退货数量为 {detail.RtnoutQuantity}，请重新选码或调整数量";
            }

            // 查询源单 listId + goodCode + batchNo 下本单可挂的候选码，再和客户端码做匹配
            List<TradeMoncodeEntity> available;
            try
            {
                // Candidates are looked up by receipt, source line, goods code and batch, with
                // this return order's number also passed in.
                available = MoncodeDal.GetAvailableCodesForRtnout(
                    CurrentUser.TenantId,
                    main.BuyinOrderNo,
                    detail.SourceBuyinListId,
                    detail.GoodCode ?? string.Empty,
                    detail.BatchNo ?? string.Empty,
                    main.OrderNo) ?? new List<TradeMoncodeEntity>();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Mobile Rtnout 查询源单可退追溯码失败: buyinOrderNo={BuyinOrderNo}, listId={ListId}",
                    main.BuyinOrderNo, detail.SourceBuyinListId);
                // A lookup failure is logged with the receipt and line, and reported as a retry
                // message instead of an exception, so Save answers with a 400.
                return "查询源入库单追溯码失败，请稍后重试";
            }

            var availableIndex = new Dictionary<string, TradeMoncodeEntity>();
            foreach (var t in available)
            {
                if (t == null || string.IsNullOrEmpty(t.MonCode)) continue;
                // The first entity wins for a repeated code; null entries and blank codes are
                // skipped.
                if (!availableIndex.ContainsKey(t.MonCode)) availableIndex[t.MonCode] = t;
            }

            var matchedCodes = new List<TradeMoncodeEntity>();
            foreach (var c in codes)
            {
                // Every submitted code must be among the candidates, otherwise the whole save
                // stops with that code in the message.
                if (!availableIndex.TryGetValue(c, out var t))
                {
                    return $"追溯码【{c}】不在源入库单可退码范围内（未入库或已被其他单据占用），请重新选码";
                }
                // New entities are built from the candidate's fields, so only these copied values,
                // unverified and tied to this line, are stored.
                matchedCodes.Add(new TradeMoncodeEntity
                {
                    MonCode = t.MonCode ?? string.Empty,
                    GoodCode = t.GoodCode ?? string.Empty,
                    BatchNo = t.BatchNo ?? string.Empty,
                    PackageSpec = t.PackageSpec ?? string.Empty,
                    Code = t.Code ?? string.Empty,
                    CodeLevel = t.CodeLevel ?? string.Empty,
                    IsChaiLing = t.IsChaiLing,
                    Quantity = t.Quantity,
                    IsVerify = false,
                    ListId = detail.Id.ToString(),
                });
            }

            detail.MonCodeList = matchedCodes;
            return null;
        }

        /// <summary>
        /// GET /api/mobile/rtnout/list 用：按 orderNo 统计追溯码条数（无 MonCodeList 信息，需再查）
        /// </summary>
        private int CountTcCodes(string orderNo)
        {
            if (string.IsNullOrWhiteSpace(orderNo)) return 0;
            try
            {
                // Codes are fetched per order and filtered to return-type records with a code,
                // then counted distinctly.
                var codes = MoncodeDal.GetMonCodesByOrderNo(CurrentUser.TenantId, orderNo);
                if (codes == null || codes.Count == 0) return 0;
                return codes
                    .Where(c => c != null && c.OrderType == OrderType.Rtn && !string.IsNullOrEmpty(c.MonCode))
                    .Select(c => c.MonCode)
                    .Distinct()
                    .Count();
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout 统计追溯码失败: orderNo={OrderNo}", orderNo);
                // A failed count is logged and shown as 0, so one bad row does not fail the whole
                // list.
                return 0;
            }
        }

        /// <summary>
        /// 加载该订单下所有追溯码，按 ListId 分组，用于详情接口
        /// </summary>
        private Dictionary<string, List<TradeMoncodeEntity>> LoadTcCodesGroupedByListId(string orderNo)
        {
            try
            {
                // Only return-type records with a non-empty code are kept. Codes with no ListId
                // are grouped under the empty-string key.
                var codes = MoncodeDal.GetMonCodesByOrderNo(CurrentUser.TenantId, orderNo) ?? new List<TradeMoncodeEntity>();
                return codes
                    .Where(c => c != null && c.OrderType == OrderType.Rtn && !string.IsNullOrEmpty(c.MonCode))
                    .GroupBy(c => c.ListId ?? string.Empty)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout 加载追溯码分组失败: orderNo={OrderNo}", orderNo);
                // On failure an empty map is returned, so the detail view shows no codes and
                // BackfillMonCodes keeps each line's existing list.
                return new Dictionary<string, List<TradeMoncodeEntity>>();
            }
        }

        /// <summary>
        /// 审核通过前刷新 details 的 MonCodeList（从库里读，避免客户端没传 monCodes）
        /// </summary>
        private void BackfillMonCodes(string orderNo, List<RtnoutListDto> details)
        {
            var codesByList = LoadTcCodesGroupedByListId(orderNo);
            foreach (var d in details)
            {
                // A line with stored codes gets them; a line with none keeps its current list, or
                // gets an empty list if it had none.
                if (codesByList.TryGetValue(d.Id.ToString(), out var codes))
                    d.MonCodeList = codes;
                else if (d.MonCodeList == null)
                    d.MonCodeList = new List<TradeMoncodeEntity>();
            }
        }

        /// <summary>
        /// 反查当前操作人的真实姓名（CurrentUser.UserName 可能为空）
        /// </summary>
        private string ResolveCurrentUserName()
        {
            // The token's user name is used first; otherwise the user is looked up by id. No id,
            // no user found, or a lookup error all give an empty string.
            if (!string.IsNullOrWhiteSpace(CurrentUser.UserName)) return CurrentUser.UserName;
            var uid = CurrentUser.Id;
            if (!uid.HasValue) return string.Empty;
            try
            {
                var u = UserDal.GetUserById(uid.Value, CurrentUser.TenantId);
                return u?.UserName ?? string.Empty;
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout 反查当前用户名失败: userId={UserId}", uid);
                return string.Empty;
            }
        }

        /// <summary>
        /// 解析经手人 ID -> 姓名（按 ID 去重后逐个查询）
        /// </summary>
        private Dictionary<string, string> ResolveOperatorNames(List<RtnoutMainDto> rows)
        {
            var dict = new Dictionary<string, string>();
            // Blank ids are dropped and duplicates removed before any lookup, so each distinct
            // operator is queried once.
            var ids = rows.Select(r => r.RtnOperatorId).Where(id => !string.IsNullOrWhiteSpace(id)).Distinct().ToList();
            foreach (var id in ids)
            {
                // Ids that are not Guids are skipped and get no name here; BuildMainVm then falls
                // back to the creator name.
                if (!Guid.TryParse(id, out var guid)) continue;
                try
                {
                    var u = UserDal.GetUserById(guid, CurrentUser.TenantId);
                    if (u != null && !string.IsNullOrEmpty(u.UserName)) dict[id] = u.UserName;
                }
                catch (Exception e)
                {
                    // A failed lookup is logged and skipped, so one bad id leaves only that
                    // operator unnamed.
                    Logger.LogWarning(e, "Mobile Rtnout 反查经手人失败: userId={UserId}", id);
                }
            }
            return dict;
        }

        private static MobileRtnoutMain BuildMainVm(
            RtnoutMainDto main,
            int codeCount,
            Dictionary<string, string> operatorNames)
        {
            // Name fallback order: the stored operator name, then the name resolved from the id,
            // then the creator's name, else empty.
            var operatorName = main.RtnOperatorName ?? string.Empty;
            if (string.IsNullOrEmpty(operatorName)
                && !string.IsNullOrEmpty(main.RtnOperatorId)
                && operatorNames.TryGetValue(main.RtnOperatorId!, out var resolved))
                operatorName = resolved;
            if (string.IsNullOrEmpty(operatorName)) operatorName = main.CreatorName ?? string.Empty;

            return new MobileRtnoutMain
            {
                Id = main.Id.ToString(),
                OrderNo = main.OrderNo ?? string.Empty,
                OrderTime = main.OrderTime,
                SupplierId = main.SupplierId ?? string.Empty,
                SupplierName = main.SupplierName ?? string.Empty,
                BuyinOrderNo = main.BuyinOrderNo ?? string.Empty,
                ReturnRsn = main.ReturnRsn ?? string.Empty,
                OperatorName = operatorName,
                AuditStatus = (int)main.AuditStatus,
                AuditStatusName = GetAuditStatusName(main.AuditStatus),
                AuditTime = main.AuditTime,
                AuditRemark = main.AuditRemark ?? string.Empty,
                Remark = main.Remark ?? string.Empty,
                TotalAmt = main.TotalAmt,
                CodeCount = codeCount,
            };
        }

        private static MobileRtnoutDetailLine BuildDetailLineVm(
            RtnoutListDto detail,
            Dictionary<string, List<TradeMoncodeEntity>> codesByList)
        {
            // The line's own code list is used when it is not empty; otherwise the count comes
            // from the group keyed by this line's Id.
            int codeCount = detail.MonCodeList?.Count ?? 0;
            if (codeCount == 0 && codesByList.TryGetValue(detail.Id.ToString(), out var codes))
                codeCount = codes.Count;

            // The display unit falls back to TradingUnit when Unit is empty.
            var unit = detail.Unit;
            if (string.IsNullOrEmpty(unit)) unit = detail.TradingUnit ?? string.Empty;

            return new MobileRtnoutDetailLine
            {
                Id = detail.Id.ToString(),
                GoodCode = detail.GoodCode ?? string.Empty,
                GoodName = detail.GoodName ?? string.Empty,
                Spec = detail.Spec ?? string.Empty,
                Unit = unit,
                BatchNo = detail.BatchNo ?? string.Empty,
                ExpireDate = detail.UsefulDate,
                Quantity = detail.RtnoutQuantity,
                Price = detail.Price,
                TotalAmt = detail.TotalAmt,
                SourceBuyinListId = detail.SourceBuyinListId ?? string.Empty,
                MonCodeCount = codeCount,
            };
        }

        private static MobileRtnoutReturnableBuyin BuildReturnableBuyinVm(BuyinReturnableMainDto main)
        {
            // Return progress figures are copied from the DAL row as is; nothing is recomputed
            // here.
            return new MobileRtnoutReturnableBuyin
            {
                OrderNo = main.OrderNo ?? string.Empty,
                OrderTime = main.OrderTime,
                SupplierId = main.SupplierId ?? string.Empty,
                SupplierName = main.SupplierName ?? string.Empty,
                StoreManagerName = main.StoreManagerName ?? string.Empty,
                AuditStatus = (int)main.AuditStatus,
                AuditStatusName = GetAuditStatusName(main.AuditStatus),
                TotalAmt = main.TotalAmt,
                TotalBuyinQuantity = main.TotalBuyinQuantity,
                ReturnedQuantity = main.ReturnedQuantity,
                RemainingQuantity = main.RemainingQuantity,
                IsFullyReturned = main.IsFullyReturned,
                ReturnProgressPercent = main.ReturnProgressPercent,
            };
        }

        private static MobileRtnoutReturnableDetail BuildReturnableDetailVm(BuyinReturnableDetailDto detail)
        {
            // Same unit fallback as the order detail lines, so both views show a unit when only
            // TradingUnit is set.
            var unit = detail.Unit;
            if (string.IsNullOrEmpty(unit)) unit = detail.TradingUnit ?? string.Empty;

            return new MobileRtnoutReturnableDetail
            {
                Id = detail.Id.ToString(),
                GoodCode = detail.GoodCode ?? string.Empty,
                GoodName = detail.GoodName ?? string.Empty,
                Spec = detail.Spec ?? string.Empty,
                Unit = unit,
                BatchNo = detail.BatchNo ?? string.Empty,
                ExpireDate = detail.UsefulDate,
                Price = detail.Price,
                QualifiedQuantity = detail.QualifiedQuantity,
                ReturnedQuantity = detail.ReturnedQuantity,
                RemainingQuantity = detail.RemainingQuantity,
                IsFullyReturned = detail.IsFullyReturned,
            };
        }

        /// <summary>
        /// 加载该源入库明细可选用的追溯码（仅当还有可退数量时查）
        /// 用于客户端"从入库流水带回"时勾选
        /// </summary>
        private List<MobileRtnoutSourceCode> LoadSourceCodes(string buyinOrderNo, BuyinReturnableDetailDto detail)
        {
            try
            {
                // Unlike AttachMonCodes, this lookup passes null in place of a return order
                // number.
                var list = MoncodeDal.GetAvailableCodesForRtnout(
                    CurrentUser.TenantId,
                    buyinOrderNo,
                    detail.Id.ToString(),
                    detail.GoodCode ?? string.Empty,
                    detail.BatchNo ?? string.Empty,
                    null) ?? new List<TradeMoncodeEntity>();

                // Null entries and blank codes are dropped; only the code, its level and PkgAmount
                // are sent to the client.
                return list
                    .Where(c => c != null && !string.IsNullOrEmpty(c.MonCode))
                    .Select(c => new MobileRtnoutSourceCode
                    {
                        MonCode = c.MonCode ?? string.Empty,
                        CodeLevel = c.CodeLevel ?? string.Empty,
                        PkgAmount = c.PkgAmount ?? string.Empty,
                    })
                    .ToList();
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Mobile Rtnout 查询源单可选码失败: buyinOrderNo={BuyinOrderNo}, listId={ListId}",
                    buyinOrderNo, detail.Id);
                // Failures are logged with the receipt and line id and turn into an empty list for
                // that line only.
                return new List<MobileRtnoutSourceCode>();
            }
        }

        private static string GetAuditStatusName(AuditStatus status)
        {
            // Any status outside the three known values is shown as the unknown label rather than
            // throwing.
            return status switch
            {
                AuditStatus.Pending => "待审核",
                AuditStatus.Approved => "已审核",
                AuditStatus.Rejected => "审核拒绝",
                _ => "未知"
            };
        }

        /// <summary>
        /// Builds the error body used throughout; callers wrap it in Ok, so the HTTP status stays
        /// 200 and the code travels in the body.
        /// </summary>
        private static MobileApiResult Fail(int code, string message)
        {
            return new MobileApiResult { Code = code, Message = message };
        }

        #endregion
    }
}
