/*
 * Serves the mobile flow that turns an upstream outbound bill from the traceability platform into
 * a local purchase-inbound or receiving draft. The client first lists or links suppliers and pages
 * through upstream bills. Match then loads one bill's detail and checks its sender against the
 * chosen local supplier. GenerateDraft repeats that load and applies the user's manual goods
 * choices by item index. It saves the drafts through the order DALs, and both endpoints share
 * RunBillMatchAsync so each draft is checked against a fresh copy of the bill. Every outcome,
 * including failures, is returned as HTTP 200 with a MobileApiResult whose Code (200, 400 or 500)
 * carries the real status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GoodsType = Jalvanor.Erp.Models.Common.Enums.GoodsType;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 手机端-「码上放心」阿里采销对接建单：
    /// 拉取上游出库单详情 → 匹配供货商 → 商品对照(逐项人工补全) → 生成采购入库单/收货单草稿。
    /// </summary>
    [ApiController]
    [Route("api/mobile/trace-import")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileTraceImportController : ControllerBase
    {
        #region 依赖注入

        /// <summary>
        /// The injected services are held for the controller's lifetime; the constructor rejects
        /// any null one, so a missing registration fails when the controller is built rather than
        /// inside an action.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        private readonly TraceCodeImportService TraceImportService;
        private readonly AliHealthBlazorApiService AliHealthApi;
        private readonly SupplierDal SupplierDalInstance;
        private readonly TradeBuyinDal BuyinDal;
        private readonly TradeTakeoverDal TakeoverDal;
        private readonly GoodsBaseinfoDal GoodsDal;
        private readonly DatalibDal DatalibDalInstance;
        private readonly ModelCreatorService ModelCreator;
        private readonly ILogger<MobileTraceImportController> Logger;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MobileTraceImportController(
            ICurrentUser currentUser,
            TraceCodeImportService traceImportService,
            AliHealthBlazorApiService aliHealthApi,
            SupplierDal supplierDal,
            TradeBuyinDal buyinDal,
            TradeTakeoverDal takeoverDal,
            GoodsBaseinfoDal goodsDal,
            DatalibDal datalibDal,
            ModelCreatorService modelCreator,
            ILogger<MobileTraceImportController> logger)
        {
            // Each assignment throws ArgumentNullException naming the parameter, so a
            // misconfigured container reports exactly which dependency was absent.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            TraceImportService = traceImportService ?? throw new ArgumentNullException(nameof(traceImportService));
            AliHealthApi = aliHealthApi ?? throw new ArgumentNullException(nameof(aliHealthApi));
            SupplierDalInstance = supplierDal ?? throw new ArgumentNullException(nameof(supplierDal));
            BuyinDal = buyinDal ?? throw new ArgumentNullException(nameof(buyinDal));
            TakeoverDal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
            GoodsDal = goodsDal ?? throw new ArgumentNullException(nameof(goodsDal));
            DatalibDalInstance = datalibDal ?? throw new ArgumentNullException(nameof(datalibDal));
            ModelCreator = modelCreator ?? throw new ArgumentNullException(nameof(modelCreator));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region 供货商

        /// <summary>
        /// 查询供货商列表（关键字指编码/简称/全称）
        /// </summary>
        [HttpGet("suppliers")]
        public IActionResult GetSuppliers([FromQuery] string keyword)
        {
            // Exceptions are caught and logged, and the client still gets HTTP 200 with Code 500,
            // so callers must read Code rather than the HTTP status.
            try
            {
                // Only the first page of up to 100 suppliers is requested; the filters below run
                // on that page, so fewer than 100 linked suppliers may come back even when more
                // exist.
                var param = ModelCreator.Create<GetSupplierParam>();
                param.Keyword = keyword?.Trim() ?? string.Empty;
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };

                // Drops deleted rows, rows in the OnlyStop status and rows whose status value is
                // -1. It then keeps only suppliers with a non-blank EntId or RefEntId. For
                // example, a supplier with EntId "" and RefEntId "R1" counts as linked.
                var items = (SupplierDalInstance.GetSupplierList(param)?.Values ?? new List<SupplierDto>())
                    .Where(s => !s.IsDeleted && s.DataStatus != SupplierStatus.OnlyStop && (int)s.DataStatus != -1)
                    .Select(s => new MobileTraceImportSupplier
                    {
                        Id = s.Id,
                        SupplierCode = s.SupplierCode ?? string.Empty,
                        SupplierName = s.SupplierName ?? string.Empty,
                        EntId = s.EntId ?? string.Empty,
                        RefEntId = s.RefEntId ?? string.Empty,
                        IsLinked = !string.IsNullOrWhiteSpace(s.EntId) || !string.IsNullOrWhiteSpace(s.RefEntId)
                    })
                    .Where(s => s.IsLinked)
                    .ToList();

                // Message is empty on success; the mobile client treats Code 200 as the success
                // signal.
                return Ok(new MobileApiResult<List<MobileTraceImportSupplier>> { Code = 200, Message = "", Data = items });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "码上放心导入-查询供货商列表失败 keyword={Keyword}", keyword);
                return Ok(new MobileApiResult { Code = 500, Message = "查询供货商失败，请稍后重试" });
            }
        }

        /// <summary>
        /// 查询供货商候选列表（不过滤是否已关联）
        /// </summary>
        [HttpGet("candidate-suppliers")]
        public IActionResult GetCandidateSuppliers([FromQuery] string keyword)
        {
            // Uses the same query and status filters as GetSuppliers but keeps unlinked suppliers
            // too, so the client can pick one to link via link-supplier.
            try
            {
                var param = ModelCreator.Create<GetSupplierParam>();
                param.Keyword = keyword?.Trim() ?? string.Empty;
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };
                // IsLinked is still computed per row so the client can tell which candidates
                // already carry a platform identifier.
                var items = (SupplierDalInstance.GetSupplierList(param)?.Values ?? new List<SupplierDto>())
                    .Where(s => !s.IsDeleted && s.DataStatus != SupplierStatus.OnlyStop && (int)s.DataStatus != -1)
                    .Select(s => new MobileTraceImportSupplier
                    {
                        Id = s.Id, SupplierCode = s.SupplierCode ?? string.Empty,
                        SupplierName = s.SupplierName ?? string.Empty,
                        EntId = s.EntId ?? string.Empty, RefEntId = s.RefEntId ?? string.Empty,
                        IsLinked = !string.IsNullOrWhiteSpace(s.EntId) || !string.IsNullOrWhiteSpace(s.RefEntId)
                    }).ToList();
                return Ok(new MobileApiResult<List<MobileTraceImportSupplier>> { Code = 200, Message = "", Data = items });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "码上放心导入-查询候选供货商失败 keyword={Keyword}", keyword);
                return Ok(new MobileApiResult { Code = 500, Message = "查询供货商失败，请稍后重试" });
            }
        }

        /// <summary>
        /// 把一个已有供货商关联到该出库单的发货企业（写 RefEntId + EntId）
        /// </summary>
        [HttpPost("link-supplier")]
        public IActionResult LinkSupplier([FromBody] MobileTraceImportLinkSupplierRequest request)
        {
            // Validation failures return Code 400 through Fail; only unexpected exceptions reach
            // the catch below and return 500 with the exception text.
            try
            {
                // A missing body, a non-GUID id or Guid.Empty all produce the same "choose a
                // supplier" message.
                if (request == null || !Guid.TryParse((request.SupplierId ?? string.Empty).Trim(), out var supplierId) || supplierId == Guid.Empty)
                    return Fail(400, "请选择要关联的供货商");
                // RefEntId is mandatory because it is the value written below; without it there is
                // nothing to link.
                if (string.IsNullOrWhiteSpace(request.FromRefUserId))
                    return Fail(400, "缺少发货企业平台标识，无法关联");
                // The supplier is loaded first so a stale id from the client yields a clear 400
                // instead of an update against a missing row.
                var supplier = SupplierDalInstance.GetSupplierById(supplierId);
                if (supplier == null) return Fail(400, "供货商不存在或已删除");
                // RefEntId always comes from FromRefUserId. EntId is null when FromUserId is
                // blank, and the response then falls back to the supplier's current EntId.
                var param = ModelCreator.Create<UpdateSupplierEntIdParam>();
                param.Id = supplierId.ToString();
                param.RefEntId = request.FromRefUserId.Trim();
                param.EntId = string.IsNullOrWhiteSpace(request.FromUserId) ? null : request.FromUserId.Trim();
                // The update goes through a dedicated param type, so only the identifier fields
                // are passed; the rest of the supplier record is not sent.
                SupplierDalInstance.UpdateSupplierRefEntId(param);
                // The returned row is built from the request values plus the loaded supplier; the
                // record is not re-read after the update.
                return Ok(new MobileApiResult<MobileTraceImportSupplier>
                {
                    Code = 200, Message = "",
                    Data = new MobileTraceImportSupplier
                    {
                        Id = supplierId, SupplierCode = supplier.SupplierCode ?? string.Empty,
                        SupplierName = supplier.SupplierName ?? string.Empty,
                        EntId = param.EntId ?? supplier.EntId ?? string.Empty,
                        RefEntId = param.RefEntId, IsLinked = true
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "码上放心导入-关联供货商失败 supplierId={SupplierId}", request?.SupplierId);
                // Unlike the list endpoints, the exception message is appended to the user-facing
                // text here.
                return Ok(new MobileApiResult { Code = 500, Message = "关联失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 快捷新增供货商：编码自动生成 + 名称取发货企业 + 关联平台标识，直接落库。
        /// </summary>
        [HttpPost("create-supplier")]
        public IActionResult CreateSupplierFromBill([FromBody] MobileTraceImportCreateSupplierRequest request)
        {
            // Name and platform identifier are both required before any code is generated, so a
            // rejected request does not consume a supplier code.
            try
            {
                // A null request becomes an empty name and is rejected by the next check, which
                // keeps the later request dereferences from running on null.
                var name = (request?.SupplierName ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(name)) return Fail(400, "发货企业名称为空，无法新建供货商");
                if (string.IsNullOrWhiteSpace(request?.FromRefUserId))
                    return Fail(400, "缺少发货企业平台标识，无法新建并关联");
                // The supplier code is allocated from the DAL before the record is built; the same
                // name fills SupplierName and CompanyName.
                var code = SupplierDalInstance.CreateSupplierCode(ModelCreator.Create<CreateSupplierCodeParam>());
                // EntId is set to an empty string when FromUserId is blank, whereas LinkSupplier
                // passes null in that case.
                var supplier = new SupplierDto
                {
                    Id = Guid.NewGuid(),
                    SupplierCode = code,
                    SupplierName = name,
                    CompanyName = name,
                    RefEntId = request.FromRefUserId.Trim(),
                    EntId = string.IsNullOrWhiteSpace(request.FromUserId) ? string.Empty : request.FromUserId.Trim()
                };
                // The new record is written immediately rather than left as a draft.
                var createParam = ModelCreator.Create<CreateSupplierParam>();
                createParam.Supplier = supplier;
                // The response prefers the values returned by SaveSupplier and falls back field by
                // field to the in-memory DTO when saved or a field is null.
                var saved = SupplierDalInstance.SaveSupplier(createParam);
                return Ok(new MobileApiResult<MobileTraceImportSupplier>
                {
                    Code = 200, Message = "",
                    Data = new MobileTraceImportSupplier
                    {
                        Id = saved?.Id ?? supplier.Id, SupplierCode = saved?.SupplierCode ?? code,
                        SupplierName = saved?.SupplierName ?? name,
                        EntId = saved?.EntId ?? supplier.EntId, RefEntId = saved?.RefEntId ?? supplier.RefEntId,
                        IsLinked = true
                    }
                });
            }
            catch (Exception ex)
            {
                // Logs the requested name so a failed creation can be traced to the bill's sender.
                Logger.LogError(ex, "码上放心导入-新建供货商失败 name={Name}", request?.SupplierName);
                return Ok(new MobileApiResult { Code = 500, Message = "新建失败: " + ex.Message });
            }
        }

        #endregion

        #region 按追溯信息快捷新增商品

        /// <summary>
        /// 按候选商品的追溯信息快捷新增商品（用户点选后调用）。
        /// forceCreate=true 时绕过重复检查直接新建。
        /// </summary>
        [HttpPost("create-goods")]
        public IActionResult CreateGoodsFromTrace([FromBody] MobileTraceImportCreateGoodsRequest request)
        {
            // Quick-create requires an approval number because that number drives both the
            // duplicate check and the goods-type inference.
            try
            {
                // The null-conditional reads let a missing body fall through to the 400 for an
                // empty approval number.
                var aprvno = (request?.ApprovalNo ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(aprvno))
                    return Fail(400, "该药品没有批准文号，无法快捷新增，请改用「选择」在商品资料里挑选");
                var goodName = (request?.GoodName ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(goodName)) return Fail(400, "商品名称为空，无法新建");

                // ForceCreate null or false both run the duplicate check; only an explicit true
                // skips it.
                if (request?.ForceCreate != true)
                {
                    // Looks up existing goods by the trimmed approval number, first page of 20,
                    // without images.
                    var checkParam = ModelCreator.Create<GetGoodsBaseinfoListParam>();
                    checkParam.Aprvno = aprvno;
                    checkParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20, TotalCount = 0 };
                    var checkList = GoodsDal.GetGoodsBaseinfoListNoImage(checkParam);
                    // When any goods already use this approval number nothing is created; the
                    // first hit is returned so the client can offer it instead.
                    var existing = checkList?.Values?.FirstOrDefault();
                    if (existing != null)
                    {
                        // ExistingCount is the larger of the reported total and the rows returned.
                        // For example, TotalCount 0 with 3 rows gives 3, and TotalCount 45 with 20
                        // rows gives 45.
                        var goodsTotalCount = checkList?.TotalCount ?? 0;
                        var count = (int)Math.Max(goodsTotalCount, (checkList?.Values?.Count ?? 0));
                        return Ok(new MobileApiResult<MobileTraceImportCreateGoodsResult>
                        {
                            Code = 200, Message = "",
                            Data = new MobileTraceImportCreateGoodsResult
                            {
                                IsExisting = true, ExistingCount = count,
                                Goods = new MobileTraceImportMatchedGoods
                                {
                                    GoodsId = existing.Id, GoodCode = existing.GoodCode ?? string.Empty,
                                    GoodName = existing.GoodName ?? string.Empty, Spec = existing.Spec ?? string.Empty
                                }
                            }
                        });
                    }
                }

                // Fixed defaults apply to every quick-created goods record: PackageQty 1 and
                // UsefulTimeLen 36. Type and unit are inferred when the upstream values are
                // missing.
                var newGoods = new GoodsBaseinfoDto
                {
                    GoodName = goodName,
                    ProductName = (request?.ProductName ?? string.Empty).Trim(),
                    Aprvno = aprvno,
                    Spec = (request?.PackageSpec ?? string.Empty).Trim(),
                    Factory = (request?.Manufacturer ?? string.Empty).Trim(),
                    GoodType = ResolveGoodType(request?.GoodType, aprvno),
                    Unit = ResolveUnit(request?.Unit, aprvno, request?.PackageSpec),
                    PackageQty = 1,
                    UsefulTimeLen = 36
                };

                // The goods code is allocated only after the duplicate check passes, so no code is
                // spent on a duplicate.
                var codeParam = ModelCreator.Create<CreateGoodCodeParam>();
                newGoods.GoodCode = GoodsDal.CreateGoodCode(codeParam);

                var param = ModelCreator.Create<CreateGoodsBaseinfoParam>();
                param.GoodsBaseinfo = newGoods;
                // SaveGoodsBaseinfo's returned record is preferred in the response. Missing fields
                // fall back to newGoods, whose Id may only be meaningful if the DTO sets one
                // itself.
                var saved = GoodsDal.SaveGoodsBaseinfo(param);

                return Ok(new MobileApiResult<MobileTraceImportCreateGoodsResult>
                {
                    Code = 200, Message = "",
                    Data = new MobileTraceImportCreateGoodsResult
                    {
                        IsExisting = false,
                        Goods = new MobileTraceImportMatchedGoods
                        {
                            GoodsId = saved?.Id ?? newGoods.Id,
                            GoodCode = saved?.GoodCode ?? newGoods.GoodCode ?? string.Empty,
                            GoodName = saved?.GoodName ?? newGoods.GoodName,
                            Spec = saved?.Spec ?? newGoods.Spec ?? string.Empty
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // The raw exception message is returned to the client as the error text.
                Logger.LogError(ex, "码上放心导入-快捷新增商品失败 aprvno={Aprvno}", request?.ApprovalNo);
                return Ok(new MobileApiResult { Code = 500, Message = ex.Message });
            }
        }

        /// <summary>优先用上游传的类型，否则按批准文号「准字」后一位推断。</summary>
        private static GoodsType ResolveGoodType(int? explicitType, string aprvno)
        {
            // An explicit upstream type wins only when it is a defined GoodsType value other than
            // 0. An undefined value such as 99, or 0, falls through to the approval-number rule.
            if (explicitType.HasValue && Enum.IsDefined(typeof(GoodsType), explicitType.Value) && explicitType.Value != 0)
                return (GoodsType)explicitType.Value;
            // Ordinal search for the marker; the character two positions after its start is the
            // category letter.
            var zhunIdx = aprvno.IndexOf("准字", StringComparison.Ordinal);
            // No marker, or a marker at the very end with no letter after it, defaults to Normal.
            // The bounds check keeps aprvno[zhunIdx + 2] from running past the string.
            if (zhunIdx < 0 || zhunIdx + 2 >= aprvno.Length) return GoodsType.Normal;
            // The letter is upper-cased first, so a lower-case letter maps the same way. For
            // example, "国药准字Z123" has the marker at index 2, so index 4 holds 'Z', giving TCM. 'B'
            // gives Medicine, and every other letter gives Normal.
            return char.ToUpperInvariant(aprvno[zhunIdx + 2]) switch
            {
                'H' or 'J' or 'S' => GoodsType.Normal,
                'Z' => GoodsType.TCM,
                'B' => GoodsType.Medicine,
                _ => GoodsType.Normal
            };
        }

        /// <summary>优先用上游单位，否则按规格推断。</summary>
        private static string ResolveUnit(string? explicitUnit, string aprvno, string? packageSpec)
        {
            // A non-blank upstream unit is used as-is after trimming; only a missing unit triggers
            // the spec-based guess.
            if (!string.IsNullOrWhiteSpace(explicitUnit)) return explicitUnit.Trim();
            var spec = packageSpec ?? string.Empty;
            // The checks run in this order, so a spec mentioning both bottle and stick units
            // returns the bottle unit. Anything matching none of the three falls back to the box
            // unit.
            if (spec.Contains("瓶")) return "瓶";
            if (spec.Contains("袋")) return "袋";
            if (spec.Contains("支")) return "支";
            return "盒";
        }

        #endregion

        #region 上游出库单

        /// <summary>
        /// 查询上游出库单（码上放心平台「采方单位依代码查出库单表头列表」）
        /// </summary>
        [HttpGet("upout-bills")]
        public async Task<IActionResult> GetUpOutBills(
            [FromQuery] string supplierId,
            [FromQuery] DateTime? startDate,
            [FromQuery] DateTime? endDate,
            [FromQuery] string billCode,
            [FromQuery] string status,
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 20)
        {
            // Errors from the upstream query come back as Code 400 with its message; only
            // exceptions produce 500.
            try
            {
                // An empty refEntId is passed when no valid supplier id is given, so the query is
                // not narrowed to one sender.
                var refEntId = string.Empty;
                // A blank, malformed or empty GUID skips supplier resolution rather than failing.
                if (Guid.TryParse((supplierId ?? string.Empty).Trim(), out var supId) && supId != Guid.Empty)
                {
                    var supplier = SupplierDalInstance.GetSupplierById(supId);
                    if (supplier == null) return Fail(400, "供货商不存在或已删除");
                    // The supplier's EntId, not its RefEntId, is what the upstream query receives,
                    // so a supplier linked only by RefEntId is rejected here.
                    if (string.IsNullOrWhiteSpace(supplier.EntId))
                        return Fail(400, $"供货商[{supplier.SupplierName}]未关联码上放心平台企业，请先在管理端【码上放心-往来单位查询】中匹配关联");
                    refEntId = supplier.EntId;
                }

                // The date range defaults to the last 30 days ending today when the client omits
                // either bound.
                var start = startDate ?? DateTime.Today.AddDays(-30);
                var end = endDate ?? DateTime.Today;
                // Out-of-range paging is reset rather than rejected. pageIndex 0 becomes 1, and
                // pageSize 0 or 500 becomes 20, not the 100 cap.
                if (pageIndex < 1) pageIndex = 1;
                if (pageSize < 1 || pageSize > 100) pageSize = 20;

                // The status filter is normalised before the call, so any value other than "1" or
                // "2" queries all statuses.
                var (bills, totalCount, queryError) = await TraceImportService.QueryUpOutBillsAsync(
                    start, end, billCode?.Trim() ?? string.Empty, NormalizeStatus(status), pageIndex, pageSize, refEntId);

                // A non-null queryError means the upstream call itself reported a problem; bills
                // and totalCount are not used in that case.
                if (queryError != null) return Fail(400, queryError);

                // Total is cast to int from the service's count; PageIndex and PageSize echo the
                // values after clamping.
                return Ok(new MobileApiResult<MobilePagedData<MobileTraceImportBill>>
                {
                    Code = 200, Message = "",
                    Data = new MobilePagedData<MobileTraceImportBill>
                    {
                        Items = MapBillRows(bills), Total = (int)totalCount,
                        PageIndex = pageIndex, PageSize = pageSize
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "码上放心导入-查询上游出库单失败 supplierId={SupplierId}", supplierId);
                return Ok(new MobileApiResult { Code = 500, Message = "查询上游出库单失败，请稍后重试" });
            }
        }

        #endregion

        #region 商品对照

        /// <summary>
        /// 拉取单据详情 + 供货商校验 + 商品对照（自动填充带批准文号/编码命中的商品）
        /// </summary>
        [HttpPost("match")]
        public async Task<IActionResult> Match([FromBody] MobileTraceImportMatchRequest request)
        {
            // Match is read-only. It loads the bill, reports the supplier check and lists items;
            // nothing is saved.
            try
            {
                // Only the bill code is validated here; the sender identifier is checked inside
                // RunBillMatchAsync.
                if (request == null || string.IsNullOrWhiteSpace(request.BillCode))
                    return Fail(400, "缺少出库单号");

                // A supplier resolution error does not stop Match. It is passed on and surfaces as
                // a failed supplier check, so the user still sees the item list.
                var (supplier, supplierResolveError) = await ResolveSupplierAsync(request.SupplierId, request.FromEntName, request.FromRefUserId);

                var ctx = await RunBillMatchAsync(
                    request.BillCode, request.FromRefUserId, request.ToRefUserId,
                    supplier, supplierResolveError);

                // Only errors from loading the bill itself abort the response; a supplier mismatch
                // is reported in SupplierCheck instead.
                if (ctx.Error != null) return Fail(400, ctx.Error);

                // Item Index values in the result are positions in ctx.Items and are what the
                // client sends back as manual matches to generate-draft.
                var itemVms = BuildMatchItemVms(ctx.Items);
                // AutoMatched and NeedManual split Total exactly, since each item either has
                // Matched or not. For example, 5 items with 3 matched give 3 and 2.
                var result = new MobileTraceImportMatchResult
                {
                    SupplierCheck = new MobileTraceImportSupplierCheck { Ok = ctx.SupplierOk, Message = ctx.SupplierMessage ?? string.Empty },
                    Items = itemVms,
                    Summary = new MobileTraceImportMatchSummary
                    {
                        Total = itemVms.Count,
                        AutoMatched = itemVms.Count(i => i.Matched != null),
                        NeedManual = itemVms.Count(i => i.Matched == null)
                    }
                };
                return Ok(new MobileApiResult<MobileTraceImportMatchResult> { Code = 200, Message = "", Data = result });
            }
            catch (Exception ex)
            {
                // Logs the bill code, which is the only request value this catch has for tracing.
                Logger.LogError(ex, "码上放心导入-商品对照失败 bill={BillCode}", request?.BillCode);
                return Ok(new MobileApiResult { Code = 500, Message = "商品对照失败，请稍后重试" });
            }
        }

        #endregion

        #region 生成单据草稿

        /// <summary>
        /// 生成草稿单据（入库单/收货单均落为「未确认」草稿状态）：
        /// 再次拉取详情 → 应用手机端人工对照结果 → 转为单据明细 → 保存草稿（随后可在单据确认页码上放心）。
        /// </summary>
        [HttpPost("generate-draft")]
        public async Task<IActionResult> GenerateDraft([FromBody] MobileTraceImportGenerateRequest request)
        {
            // Business rule violations thrown as InvalidOperationException map to 400 below; all
            // other exceptions map to 500.
            try
            {
                if (request == null || string.IsNullOrWhiteSpace(request.BillCode))
                    return Fail(400, "缺少出库单号");
                // The target is trimmed and lower-cased, so " BuyIn " selects the purchase-inbound
                // draft.
                var targetType = (request.TargetType ?? string.Empty).Trim().ToLowerInvariant();
                if (targetType != "buyin" && targetType != "takeover")
                    return Fail(400, "targetType 仅支持 buyin(入库单) / takeover(收货单)");

                // Unlike Match, an unresolved supplier stops generation here, since a draft needs
                // a supplier.
                var (supplier, supplierResolveError) = await ResolveSupplierAsync(request.SupplierId, request.FromEntName, request.FromRefUserId);
                // Every return path of ResolveSupplierAsync pairs a null error with a non-null
                // supplier, which is why supplier! below is non-null.
                if (supplierResolveError != null) return Fail(400, supplierResolveError);

                // The bill is loaded again instead of trusting the client's copy from Match, so
                // the draft is built from current upstream data.
                var ctx = await RunBillMatchAsync(
                    request.BillCode, request.FromRefUserId, request.ToRefUserId,
                    supplier, supplierResolveError);
                if (ctx.Error != null) return Fail(400, ctx.Error);
                // The bill's sender must resolve to the same local supplier; a mismatch blocks the
                // draft with the computed message or a default one.
                if (!ctx.SupplierOk) return Fail(400, string.IsNullOrEmpty(ctx.SupplierMessage) ? "供货商与出库单发货企业不一致" : ctx.SupplierMessage);
                if (ctx.Items.Count == 0) return Fail(400, "出库单内没有带追溯码的药品明细，无法生成单据");

                // Manual choices are applied by index onto this fresh item list, which assumes the
                // reload returns items in the same order Match showed.
                var manualError = ApplyManualMatches(ctx.Items, request.Matches);
                if (manualError != null) return Fail(400, manualError);

                // After manual matches, every item must have local goods; for example, 2 unmatched
                // items fail with a count of 2 and nothing is saved.
                var unmatched = ctx.Items.Count(m => m.MatchedGoods == null);
                if (unmatched > 0) return Fail(400, $"尚有 {unmatched} 项未完成商品对照");

                // DI-code mappings are saved before the draft, so they persist even if the draft
                // save below fails; SkipDICodePersist bypasses this step.
                PersistMappingsSafe(ctx.Items, request.SkipDICodePersist, request.BillCode);

                // Blank codes are dropped, and lookups are exact and case-sensitive (ordinal).
                var verifiedCodes = new HashSet<string>(
                    (request.VerifiedCodes ?? new List<string>()).Where(c => !string.IsNullOrWhiteSpace(c)), StringComparer.Ordinal);
                // Both branches return the new order number and id; the id is taken from the
                // draft's header.
                string orderNo, orderId;
                if (targetType == "buyin")
                    (orderNo, orderId) = await CreateBuyinDraftAsync(ctx.Items, supplier!, request.BillCode, verifiedCodes);
                else
                    (orderNo, orderId) = await CreateTakeoverDraftAsync(ctx.Items, supplier!, request.BillCode, verifiedCodes);

                return Ok(new MobileApiResult<MobileTraceImportDraftResult>
                {
                    Code = 200, Message = "",
                    Data = new MobileTraceImportDraftResult { OrderNo = orderNo, OrderId = orderId, TargetType = targetType }
                });
            }
            catch (InvalidOperationException bizEx)
            {
                // Expected business failures, such as a bill whose conversion yields no lines, are
                // shown to the user without logging.
                return Fail(400, bizEx.Message);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "码上放心导入-生成草稿失败 bill={BillCode} target={TargetType}", request?.BillCode, request?.TargetType);
                return Ok(new MobileApiResult { Code = 500, Message = "生成单据草稿失败，请稍后重试" });
            }
        }

        #endregion

        #region 私有方法

        /// <summary>解析本次操作使用的供货商：优先沿用手机端已选，否则用出库单发货企业反查一次平台源头。</summary>
        private async Task<(SupplierEntity? Supplier, string? Error)> ResolveSupplierAsync(string supplierId, string fromEntName, string? fromRefUserId)
        {
            // An explicit supplier id from the client takes precedence; the bill's sender is then
            // not used to find the supplier.
            if (Guid.TryParse((supplierId ?? string.Empty).Trim(), out var supId) && supId != Guid.Empty)
            {
                var supplier = SupplierDalInstance.GetSupplierById(supId);
                if (supplier == null) return (null, "供货商不存在或已删除");
                return (supplier, null);
            }
            // Without an explicit id, the sender name is required to look up a supplier by
            // platform identity.
            if (string.IsNullOrWhiteSpace(fromEntName))
                return (null, "未选择供货商，且该出库单未带发货企业信息，无法确定供货商；请在第一步选择供货商后重试");
            // The matched name returned alongside the id is not needed here and is discarded.
            var (supMatchId, _, supMatchError) = await TraceImportService.MatchSupplierAsync(fromEntName, fromRefUserId ?? string.Empty);
            if (supMatchError != null) return (null, supMatchError);
            // A null or non-GUID id from the match means no local supplier is linked to this
            // sender.
            if (!Guid.TryParse(supMatchId, out var supGuid))
                return (null, $"发货企业[{fromEntName}]未能反查到本地供货商，请先在供货商资料中新增并关联平台企业");
            // The id is re-read from the DAL so a deleted supplier is reported distinctly from an
            // unmatched one.
            var reversedSupplier = SupplierDalInstance.GetSupplierById(supGuid);
            if (reversedSupplier == null) return (null, $"发货企业[{fromEntName}]反查到的供货商不存在或已删除");
            return (reversedSupplier, null);
        }

        /// <summary>公共拉取详情 + 供货商支持 + 商品对照流程。</summary>
        private async Task<BillMatchContext> RunBillMatchAsync(
            string billCode, string? fromRefUserId, string? toRefUserId,
            SupplierEntity? supplier, string? supplierResolveError)
        {
            // The sender identifier is needed to fetch bill detail, so a missing one aborts before
            // any upstream call.
            if (string.IsNullOrWhiteSpace(fromRefUserId))
                return new BillMatchContext { Error = "该出库单缺少发货企业标识，无法拉取明细；请退回上一步重新查询后再选一次" };

            // The boolean match flag in the result is not read; success is judged only by
            // matchError.
            var (detail, items, matchOk, matchError) = await TraceImportService.LoadBillDetailAndMatchAsync(
                billCode, fromRefUserId, toRefUserId ?? string.Empty);
            if (matchError != null) return new BillMatchContext { Error = matchError };

            // A null item list becomes empty, so callers can count and index Items without null
            // checks.
            var ctx = new BillMatchContext { Items = items ?? new List<TraceCodeMatchItem>() };
            // With no resolved supplier the items are still returned, but SupplierOk is false and
            // carries the resolution error or a generic message.
            if (supplier == null)
            {
                ctx.SupplierOk = false;
                ctx.SupplierMessage = supplierResolveError ?? "未能确定本单对应的本地供货商";
                return ctx;
            }
            // The sender is taken from the loaded bill detail rather than from the request, so an
            // explicitly chosen supplier is checked against the bill itself.
            var (supMatchId, supMatchName, supMatchError) = await TraceImportService.MatchSupplierAsync(
                detail?.EntSendName ?? string.Empty, detail?.EntSendId ?? string.Empty);
            // A failure to match the sender is reported as a failed supplier check, not as a bill
            // load error.
            if (supMatchError != null)
            {
                ctx.SupplierOk = false;
                ctx.SupplierMessage = supMatchError;
                return ctx;
            }
            // Compared case-insensitively against the supplier's GUID text, so an upper-case id
            // from the match still counts as equal.
            if (string.Equals(supMatchId, supplier.Id.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                ctx.SupplierOk = true;
                ctx.SupplierMessage = string.Empty;
                ctx.MatchedSupplierName = supMatchName ?? string.Empty;
                return ctx;
            }
            // The message names the bill's sender, the local supplier it matched and the selected
            // one, so the user can see which differs.
            ctx.SupplierOk = false;
            ctx.SupplierMessage = $"出库单发货企业[{detail?.EntSendName}]匹配到本地供货商[{supMatchName}]，与所选供货商[{supplier.SupplierName}]不一致";
            return ctx;
        }

        /// <summary>将手机端人工对照结果应用到 match 项上（校验越界）。</summary>
        private string? ApplyManualMatches(List<TraceCodeMatchItem> items, List<MobileTraceImportManualMatch>? matches)
        {
            // A null list means no manual matches; null entries inside it are skipped.
            foreach (var manual in matches ?? new List<MobileTraceImportManualMatch>())
            {
                if (manual == null) continue;
                // Indices are zero-based, but the message shows them one-based. For example, Index
                // 5 with 3 items reports item 6, and the whole request stops at the first bad
                // entry.
                if (manual.Index < 0 || manual.Index >= items.Count)
                    return $"商品对照第 {manual.Index + 1} 项超出明细范围，请重新对照后再试";
                var item = items[manual.Index];
                // Items that already carry matched goods keep them, and a manual choice for such
                // an index is ignored.
                if (item.MatchedGoods == null)
                {
                    // The chosen goods must exist; a missing id stops processing and returns a
                    // one-based error for that item.
                    var goodsEntity = GoodsDal.GetGoodsBaseinfoById(manual.GoodsId);
                    if (goodsEntity == null)
                        return $"商品对照第 {manual.Index + 1} 项选择的本地商品不存在，请重新选择";
                    // The entity is converted to the DTO with Mapster before being attached to the
                    // match item.
                    var goodsDto = goodsEntity.Adapt<GoodsBaseinfoDto>();
                    TraceImportService.SetManualMatch(item, goodsDto);
                }
            }
            return null;
        }

        /// <summary>保存 DI 码与本地商品对照关系（失败不阻断建单）。</summary>
        private void PersistMappingsSafe(List<TraceCodeMatchItem> items, bool skip, string billCode)
        {
            // When skip is true nothing is saved or logged.
            if (skip) return;
            // Any exception is logged as a warning and swallowed, so mapping persistence never
            // stops draft generation.
            try { TraceImportService.PersistGoodsDICodeMappings(items); }
            catch (Exception ex) { Logger.LogWarning(ex, "码上放心导入-DI码对照关系保存失败(不阻断建单) bill={BillCode}", billCode); }
        }

        /// <summary>生成采购入库单草稿：构造表头/明细 → 同步码上提醒 → 保存。</summary>
        private async Task<(string OrderNo, string OrderId)> CreateBuyinDraftAsync(
            List<TraceCodeMatchItem> items, SupplierEntity supplier, string billCode,
            HashSet<string> verifiedCodes)
        {
            // The header comes from ModelCreator for the Buyin order type, and its OrderNo and Id
            // are used for every line and code below.
            var main = await ModelCreator.CreateOrderMainAsync<BuyinMainDto>(OrderType.Buyin);
            main.OrderTime = DateTime.Now;
            main.SupplierId = supplier.Id.ToString();
            main.SupplierName = supplier.SupplierName ?? string.Empty;
            // The current user fills purchaser, receiver, store manager and auditor; with no user
            // id these become empty strings.
            var userId = CurrentUser.Id?.ToString() ?? string.Empty;
            main.PurchaserId = userId;
            main.TakeoverId = userId;
            main.StoreManagerId = userId;
            main.AuditorId = userId;
            // The remark records the upstream bill code so the draft can be traced back to its
            // source.
            main.Remark = $"码上放心导入 · 源单 {billCode}";

            // An empty conversion throws InvalidOperationException, which GenerateDraft turns into
            // a 400 with this message.
            var details = TraceImportService.ConvertToBuyinDetails(items, main);
            if (details.Count == 0) throw new InvalidOperationException("出库单内没有可导入的商品明细");

            // Dictionary defaults are read once per draft and shared by all lines.
            var dictDefaults = LoadDictDefaults();
            // The header total is summed from the converter's line amounts before the loop below
            // sets each line to Quantity × Price.
            main.TotalAmt = details.Sum(d => d.TotalAmt);
            foreach (var d in details)
            {
                d.OrderNo = main.OrderNo;
                d.TenantId = CurrentUser.TenantId;
                d.SupplierId = main.SupplierId;
                // Line amount is quantity times unit price. For example, quantity 3 at price 12.50
                // gives 37.50; Quantity is cast to decimal for the product.
                d.TotalAmt = (decimal)d.Quantity * d.Price;
                // A blank trading unit falls back to the line's base unit, or an empty string when
                // that is null.
                if (string.IsNullOrWhiteSpace(d.TradingUnit)) d.TradingUnit = d.Unit ?? string.Empty;
                ApplyBuyinDictDefaults(d, dictDefaults);
                // Each line's trace codes are tied to this order and line id, and marked verified
                // when listed by the client.
                SyncMonCodes(d.MonCodeList, main.OrderNo, d.Id, verifiedCodes);
            }

            var createParam = ModelCreator.Create<CreateBuyinParam>();
            var info = ModelCreator.Create<BuyinInfoDto>();
            info.Main = main;
            info.Details = details;
            createParam.Info = info;
            // Header and lines are saved together in one save call on the Buyin DAL.
            await BuyinDal.SaveBuyinOrderAsync(createParam);
            return (main.OrderNo, main.Id.ToString());
        }

        /// <summary>生成采购收货单草稿。</summary>
        private async Task<(string OrderNo, string OrderId)> CreateTakeoverDraftAsync(
            List<TraceCodeMatchItem> items, SupplierEntity supplier, string billCode,
            HashSet<string> verifiedCodes)
        {
            // Mirrors the Buyin path for the Takeover order type. It sets no store manager and
            // does not back-fill the trading unit.
            var main = await ModelCreator.CreateOrderMainAsync<TakeoverMainDto>(OrderType.Takeover);
            main.OrderTime = DateTime.Now;
            main.SupplierId = supplier.Id.ToString();
            main.SupplierName = supplier.SupplierName ?? string.Empty;
            var userId = CurrentUser.Id?.ToString() ?? string.Empty;
            main.PurchaserId = userId;
            main.TakeoverId = userId;
            main.AuditorId = userId;
            main.Remark = $"码上放心导入 · 源单 {billCode}";

            // An empty conversion throws InvalidOperationException, reported by GenerateDraft as
            // 400.
            var details = TraceImportService.ConvertToTakeoverDetails(items, main);
            if (details.Count == 0) throw new InvalidOperationException("出库单内没有可导入的商品明细");

            var dictDefaults = LoadDictDefaults();
            // As in the Buyin path, the header total is taken before each line amount is
            // recomputed.
            main.TotalAmt = details.Sum(d => d.TotalAmt);
            foreach (var d in details)
            {
                d.OrderNo = main.OrderNo;
                d.TenantId = CurrentUser.TenantId;
                d.SupplierId = main.SupplierId;
                // The same Quantity × Price rule as the Buyin lines; for example, 2 × 8.00 gives
                // 16.00.
                d.TotalAmt = (decimal)d.Quantity * d.Price;
                ApplyTakeoverDictDefaults(d, dictDefaults);
                SyncMonCodes(d.MonCodeList, main.OrderNo, d.Id, verifiedCodes);
            }

            var createParam = ModelCreator.Create<CreateTakeoverParam>();
            var info = ModelCreator.Create<TakeoverInfoDto>();
            info.Main = main;
            info.Details = details;
            createParam.Info = info;
            // Header and lines are saved in one call on the Takeover DAL.
            await TakeoverDal.SaveTakeoverOrderAsync(createParam);
            return (main.OrderNo, main.Id.ToString());
        }

        /// <summary>补充子码的单据/行标识，并按「码上放心已校验」名单预置 IsVerify=true。</summary>
        private void SyncMonCodes(List<TradeMoncodeEntity>? monCodes, string orderNo, Guid listId, HashSet<string> verifiedCodes)
        {
            // A line without trace codes is left untouched.
            if (monCodes == null) return;
            foreach (var m in monCodes)
            {
                // Every code gets a fresh id, so codes converted from the upstream bill never
                // reuse an earlier id.
                m.Id = Guid.NewGuid();
                m.OrderNo = orderNo;
                m.ListId = listId.ToString();
                m.TenantId = CurrentUser.TenantId;
                // Code is the lookup key, falling back to MonCode when Code is null or empty. For
                // example, Code "" with MonCode "M1" looks up "M1".
                var key = string.IsNullOrEmpty(m.Code) ? m.MonCode : m.Code;
                // IsVerify is only ever set to true here; codes not in the list keep whatever
                // value the converter gave them.
                if (!string.IsNullOrEmpty(key) && verifiedCodes.Contains(key)) m.IsVerify = true;
            }
        }

        #region 字典默认值

        /// <summary>加载码上放心建单用的字典默认值快照。</summary>
        private MobileTraceImportDictDefaults LoadDictDefaults()
        {
            // The four dictionary types are read for the current tenant; each may be null when the
            // dictionary has no usable value.
            return new MobileTraceImportDictDefaults
            {
                PackCase = GetDictDefaultValue(ConstDefinition.DatalibPackCase),
                FaceCase = GetDictDefaultValue(ConstDefinition.DatalibFaceCase),
                QltyCase = GetDictDefaultValue(ConstDefinition.DatalibQltyCase),
                VerifyRst = GetDictDefaultValue(ConstDefinition.DatalibVerifyRst)
            };
        }

        /// <summary>读取某字典类型的默认值（IsDefault 优先，否则取第一项）；为空返回 null。</summary>
        private string? GetDictDefaultValue(string dataType)
        {
            // A null result from the DAL is treated as an empty dictionary.
            var datalibs = DatalibDalInstance.GetDatalibByType(CurrentUser.TenantId, dataType) ?? new List<DatalibEntity>();
            // An entry flagged IsDefault wins; otherwise the first entry is used.
            var d = datalibs.FirstOrDefault(d => d.IsDefault) ?? datalibs.FirstOrDefault();
            // A blank value on the chosen entry yields null, even if a later entry has a value.
            return d == null || string.IsNullOrWhiteSpace(d.Value) ? null : d.Value;
        }

        /// <summary>采购入库单：仅在行内未填写时使用字典默认值兜底（不覆盖已有值）。</summary>
        private static void ApplyBuyinDictDefaults(BuyinListDto detail, MobileTraceImportDictDefaults defaults)
        {
            // Only null or empty values take the default; a whitespace-only value is kept as-is.
            detail.PackCase = string.IsNullOrEmpty(detail.PackCase) ? defaults.PackCase : detail.PackCase;
            detail.FaceCase = string.IsNullOrEmpty(detail.FaceCase) ? defaults.FaceCase : detail.FaceCase;
            detail.QltyCase = string.IsNullOrEmpty(detail.QltyCase) ? defaults.QltyCase : detail.QltyCase;
            detail.VerifyRst = string.IsNullOrEmpty(detail.VerifyRst) ? defaults.VerifyRst : detail.VerifyRst;
        }

        /// <summary>收货单：仅在行内未填写时使用字典默认值兜底（不覆盖已有值）。</summary>
        private static void ApplyTakeoverDictDefaults(TakeoverListDto detail, MobileTraceImportDictDefaults defaults)
        {
            // Same fill rule as the Buyin lines: null or empty takes the default, and anything
            // else is kept.
            detail.PackCase = string.IsNullOrEmpty(detail.PackCase) ? defaults.PackCase : detail.PackCase;
            detail.FaceCase = string.IsNullOrEmpty(detail.FaceCase) ? defaults.FaceCase : detail.FaceCase;
            detail.QltyCase = string.IsNullOrEmpty(detail.QltyCase) ? defaults.QltyCase : detail.QltyCase;
            detail.VerifyRst = string.IsNullOrEmpty(detail.VerifyRst) ? defaults.VerifyRst : detail.VerifyRst;
        }

        #endregion

        /// <summary>将上游查询返回的字符串表头行映射为手机端 VM。</summary>
        private static List<MobileTraceImportBill> MapBillRows(List<UpOutBillRow> rows)
        {
            // A null row list yields an empty list, never null.
            var list = new List<MobileTraceImportBill>();
            if (rows == null) return list;
            foreach (var r in rows)
            {
                // Every string field is null-coalesced to empty so the client always receives
                // strings.
                list.Add(new MobileTraceImportBill
                {
                    BillCode = r.BillCode ?? string.Empty,
                    BillTime = r.BillTime ?? string.Empty,
                    FromEntName = r.FromEntName ?? string.Empty,
                    FromRefUserId = r.FromRefUserId ?? string.Empty,
                    ToRefUserId = r.ToRefUserId ?? string.Empty,
                    PhysicName = r.PhysicName ?? string.Empty,
                    ApprovalNo = r.ApprovalNo ?? string.Empty,
                    ProduceBatchNo = r.ProduceBatchNo ?? string.Empty,
                    CodeCount = ParseIntSafe(r.CodeCount),
                    Status = r.Status ?? string.Empty,
                    StatusText = r.Status == "2" ? "已确认" : "待确认"
                });
            }
            return list;
        }

        /// <summary>状态筛选：1-出库指令、2-出库确认，其他视为「全部」。</summary>
        private static string NormalizeStatus(string? status)
        {
            // Trims before checking, so " 2 " becomes "2"; "3" or null becomes empty, which means
            // all statuses.
            var s = (status ?? string.Empty).Trim();
            return s == "1" || s == "2" ? s : string.Empty;
        }

        /// <summary>将对照结果转换为手机端 VM（自动/需人工/歧义）。</summary>
        private static List<MobileTraceImportMatchItem> BuildMatchItemVms(List<TraceCodeMatchItem> items)
        {
            // The list has one entry per match item, in order, and its Index equals the item's
            // position.
            var list = new List<MobileTraceImportMatchItem>();
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // The first code's PrepnSpec supplies the displayed spec; with no codes Spec is
                // empty.
                var firstCode = item.CodeInfoList != null && item.CodeInfoList.Count > 0 ? item.CodeInfoList[0] : null;
                list.Add(new MobileTraceImportMatchItem
                {
                    Index = i,
                    PlatformName = string.IsNullOrWhiteSpace(item.PhysicName) ? item.ProdName ?? string.Empty : item.PhysicName,
                    ProdName = item.ProdName ?? string.Empty,
                    Manufacturer = item.ProductEntName ?? string.Empty,
                    Spec = firstCode?.PrepnSpec ?? string.Empty,
                    PackageSpec = item.PackageSpec ?? string.Empty,
                    ApprovalNo = item.ApprovalNo ?? string.Empty,
                    BatchNo = item.ProduceBatchNo ?? string.Empty,
                    ProduceDate = item.ProduceDate ?? string.Empty,
                    ValidEndDate = item.ValidEndDate ?? string.Empty,
                    CodeCount = ParseIntSafe(item.CodeCount),
                    Codes = (item.CodeInfoList ?? new List<CodeInfoItem>()).Select(c => new MobileTraceImportCodeItem
                    {
                        Code = c.Code ?? string.Empty,
                        CodeLevel = ParseIntSafe(c.CodeLevel),
                        PkgAmount = ParseIntSafe(c.PkgAmount)
                    }).ToList(),
                    MatchStatus = MapMatchStatus(item),
                    Matched = item.MatchedGoods == null ? null : new MobileTraceImportMatchedGoods
                    {
                        GoodsId = item.MatchedGoods.Id,
                        GoodCode = item.MatchedGoods.GoodCode ?? string.Empty,
                        GoodName = item.MatchedGoods.GoodName ?? string.Empty,
                        Spec = item.MatchedGoods.Spec ?? string.Empty
                    },
                    MatchRemark = item.MatchStatus ?? string.Empty
                });
            }
            return list;
        }

        /// <summary>
        /// Matched goods always map to "auto"; otherwise the service's duplicate status text maps
        /// to "ambiguous", and everything else needs manual matching.
        /// </summary>
        private static string MapMatchStatus(TraceCodeMatchItem item)
        {
            if (item.MatchedGoods != null) return "auto";
            if (item.MatchStatus == "存在重复项") return "ambiguous";
            return "manual_required";
        }

        /// <summary>
        /// Returns 0 for null, empty or non-integer text. For example, "12" gives 12, while "1.5"
        /// and "abc" give 0.
        /// </summary>
        private static int ParseIntSafe(string? text) => int.TryParse(text, out var n) ? n : 0;

        /// <summary>
        /// Wraps an error code and message in an HTTP 200 result, matching how the actions report
        /// failures; a null message becomes empty.
        /// </summary>
        private OkObjectResult Fail(int code, string message)
            => Ok(new MobileApiResult { Code = code, Message = message ?? string.Empty });

        /// <summary>单据对照中间上下文：详情明细 / 供货商校验结果等。</summary>
        private sealed class BillMatchContext
        {
            /// <summary>
            /// Items defaults to an empty list so error contexts can be returned without one.
            /// </summary>
            public List<TraceCodeMatchItem> Items { get; set; } = new();
            /// <summary>
            /// True only after the bill's sender matched the selected supplier; false on every
            /// other path.
            /// </summary>
            public bool SupplierOk { get; set; }
            /// <summary>
            /// Set only when the bill itself could not be loaded; callers stop on it before reading
            /// the other fields.
            /// </summary>
            public string? Error { get; set; }
            /// <summary>
            /// Explains a failed supplier check; empty when the check passed.
            /// </summary>
            public string SupplierMessage { get; set; } = string.Empty;
            /// <summary>
            /// Filled only on a successful supplier check, with the name the sender matched to.
            /// </summary>
            public string MatchedSupplierName { get; set; } = string.Empty;
        }

        #endregion
    }
}
