/*
 * Imports an upstream drug-traceability outbound bill into local purchase documents.
 * QueryUpOutBillsAsync lists bills. MatchSupplierAsync resolves the sending company to one local
 * supplier by exact name and enterprise id. LoadBillDetailAndMatchAsync builds one
 * TraceCodeMatchItem per drug line and runs MatchLocalGoods on it, and SetManualMatch can override
 * the result afterwards. ConvertToTakeoverDetails or ConvertToBuyinDetails then turn the matched
 * items into order lines that carry every scanned code, and PersistGoodsDICodeMappings stores each
 * matched 7-character code prefix against its goods. The items are changed in place between these
 * calls, and every dictionary read or write is scoped by CurrentUser.TenantId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Mapster;
using Top.Api.Response;
using static Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse;

namespace Jalvanor.Erp.Windows.Service.Services.AliHealth
{
    /// <summary>
    /// Keeps no mutable state of its own: results live on the TraceCodeMatchItem and
    /// GoodsBaseinfoDto objects that callers pass in, which these methods change in place.
    /// </summary>
    public class TraceCodeImportService
    {
        private readonly AliHealthBlazorApiService ApiService;
        private readonly SupplierBll SupplierBllInstance;
        private readonly GoodsBaseinfoBll GoodsBll;
        private readonly ModelCreatorService ModelCreator;
        /// <summary>
        /// Supplies the TenantId that scopes every goods-dictionary lookup and upsert below.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public TraceCodeImportService(
            AliHealthBlazorApiService apiService,
            SupplierBll supplierBll,
            GoodsBaseinfoBll goodsBll,
            ModelCreatorService modelCreator,
            ICurrentUser currentUser)
        {
            ApiService = apiService;
            SupplierBllInstance = supplierBll;
            GoodsBll = goodsBll;
            ModelCreator = modelCreator;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// 根据赋码前 7 位 + 包装级别查 T_GOODS_DICODE 在用赋码 → 反查 GoodsId（不命中返 null）
        /// 委托给 GoodsBaseinfoBll.GetCurrentMappingGoodsId
        /// </summary>
        public Guid? GetCurrentMappingGoodsId(string diCode, int packageLevel)
        {
            // The tenant comes from the current user, so callers pass only the prefix and the
            // package level.
            return GoodsBll.GetCurrentMappingGoodsId(CurrentUser.TenantId, diCode, packageLevel);
        }

        /// <summary>
        /// 取某品种在用的所有赋码记录（用于"查看该品种赋码编号"下拉，可排除指定 DICode）
        /// </summary>
        public List<GoodsDICodeMappingItemDto> GetOtherDICodesForGoods(Guid goodsId, string excludeDICode)
        {
            return GoodsBll.GetOtherDICodesForGoods(CurrentUser.TenantId, goodsId, excludeDICode);
        }

        /// <summary>
        /// 复核通过后把"ApiDetailId 匹配到的本地品种 + 码上放心返的 code 前 7 位"持久化到 T_GOODS_DICODE
        ///
        /// 两类操作：
        /// 1. 新增/更新当前 (TenantId, GoodsId, DICode)：调 UpsertGoodsDICodes(replaceAll=false)
        /// 2. 换赋码场景：ClearOldGoods 策略时，把旧品种上"已不属于"这次匹配集合的赋码删掉
        ///    （重新读取本次匹配集合里每条的 PreviousGoodsId，对所有不重复的旧品种执行 UpsertGoodsDICodes(replaceAll=true)）
        /// </summary>
        public void PersistGoodsDICodeMappings(List<TraceCodeMatchItem> matchItems)
        {
            // A null or empty list is a no-op, and no dictionary call is made.
            if (matchItems == null || matchItems.Count == 0) return;
            // Null items, items with no matched goods or an empty goods Id, and items with a blank
            // trace code are dropped from both passes below.
            List<TraceCodeMatchItem> validItems = matchItems
                .Where(m => m?.MatchedGoods != null && !string.IsNullOrWhiteSpace(m.TraceCode) && m.MatchedGoods.Id != Guid.Empty)
                .ToList();
            // 1. 当前品种：累加（不清其它赋码）
            foreach (IGrouping<Guid, TraceCodeMatchItem> grp in validItems.GroupBy(m => m.MatchedGoods.Id))
            {
                // Grouping by goods gives one upsert per goods with all of its prefixes from this
                // import.
                List<GoodsDICodeMappingItemDto> items = grp.Select(BuildMappingItem).ToList();
                // replaceAll false adds or updates these prefixes and leaves the goods' other
                // existing prefixes in place.
                GoodsBll.UpsertGoodsDICodes(CurrentUser.TenantId, grp.Key, items, replaceAll: false);
            }
            // 2. 旧品种：换赋码场景，把当前 UI 集合里不再属于该品种的赋码删掉
            foreach (Guid oldGoodsId in validItems
                         .Where(m => m.SwapPolicy == DICodeSwapPolicy.ClearOldGoods && m.PreviousGoodsId.HasValue && m.PreviousGoodsId.Value != Guid.Empty && m.PreviousGoodsId.Value != m.MatchedGoods.Id)
                         .Select(m => m.PreviousGoodsId!.Value)
                         .Distinct()
                         .ToList())
            {
                // The keep list holds the valid items still matched to the old goods;
                // replaceAll then drops every other prefix from that goods, so an empty keep
                // list clears all of its prefixes.
                List<GoodsDICodeMappingItemDto> keep = validItems
                    .Where(m => m.MatchedGoods!.Id == oldGoodsId)
                    .Select(BuildMappingItem)
                    .ToList();
                // Example: item A was on goods X and is now matched to Y with ClearOldGoods, and
                // item B is still matched to X. Step 1 writes A's prefix to Y and B's prefix to X.
                // This call then replaces X's set with [B], so A's prefix no longer stays on X.
                GoodsBll.UpsertGoodsDICodes(CurrentUser.TenantId, oldGoodsId, keep, replaceAll: true);
            }
        }

        /// <summary>
        /// A code level or package amount of zero or less becomes 1, so CodeLevel 0 is stored as
        /// PackageLevel 1. The prefix is trimmed, and a null spec becomes an empty string.
        /// </summary>
        private static GoodsDICodeMappingItemDto BuildMappingItem(TraceCodeMatchItem m)
        {
            int idx = m.CodeLevel <= 0 ? 1 : m.CodeLevel;
            int qty = m.PkgAmount <= 0 ? 1 : m.PkgAmount;
            return new GoodsDICodeMappingItemDto
            {
                DICode = (m.TraceCode ?? string.Empty).Trim(),
                PackageLevel = idx,
                PackageQty = qty,
                PackageSpec = m.PackageSpec ?? string.Empty,
            };
        }

        /// <summary>
        /// 查询上游单据列表
        /// </summary>
        public async Task<(List<UpOutBillRow> Rows, long TotalCount, string ErrorMsg)> QueryUpOutBillsAsync(
            DateTime startDate,
            DateTime endDate,
            string billCode,
            string status,
            int page,
            int pageSize,
            string fromUserId = null)
        {
            // Passes straight through to the API service; fromUserId is optional and defaults to
            // null.
            return await ApiService.GetUpOutBillListAsync(startDate, endDate, billCode, status, page, pageSize, fromUserId);
        }

        /// <summary>
        /// 匹配供货商
        /// </summary>
        public async Task<(string SupplierId, string SupplierName, string ErrorMsg)> MatchSupplierAsync(string fromEntName, string fromRefUserId)
        {
            // A blank sender name returns an error before any supplier lookup.
            if (string.IsNullOrWhiteSpace(fromEntName))
            {
                return (null, null, "发货企业名称为空，无法匹配供货商");
            }

            try
            {
                // Runs the synchronous lookup on the thread pool; an exception inside it surfaces
                // at this await and is caught below.
                return await Task.Run<(string SupplierId, string SupplierName, string ErrorMsg)>(() =>
                {
                    GetSupplierParam searchParam = ModelCreator.Create<GetSupplierParam>();
                    searchParam.Keyword = fromEntName;
                    // The code does not treat the keyword search as exact: every branch below
                    // compares the name with == before accepting a supplier.
                    PageList<SupplierDto> supplierPage = SupplierBllInstance.GetSupplierListBySupplierName(searchParam);

                    // A null page or a null value list is reported as a failed query rather than
                    // as "no supplier".
                    if (supplierPage?.Values == null)
                    {
                        return (null, null, "查询供货商信息失败");
                    }

                    if (supplierPage.Values.Count == 0)
                    {
                        return (null, null, $"无供货商[{fromEntName}]的相关信息，请先在供货商资料中新增该供货商");
                    }

                    // A single hit must pass three checks in order: the exact name, a non-blank
                    // RefEntId, then a RefEntId equal to the upstream id. The first check that
                    // fails decides the message.
                    if (supplierPage.Values.Count == 1)
                    {
                        SupplierDto supplier = supplierPage.Values[0];

                        if (supplier.SupplierName != fromEntName)
                        {
                            return (null, null, $"供货商名称不一致：本地[{supplier.SupplierName}] vs 上游[{fromEntName}]");
                        }

                        if (string.IsNullOrWhiteSpace(supplier.RefEntId))
                        {
                            return (null, null, $"供货商[{fromEntName}]尚未关联码上放心企业标识(RefEntId)，请在供货商资料中补充");
                        }

                        if (supplier.RefEntId != fromRefUserId)
                        {
                            return (null, null, $"供货商[{fromEntName}]的码上放心企业标识不匹配：本地[{supplier.RefEntId}] vs 上游[{fromRefUserId}]");
                        }

                        return (supplier.Id.ToString(), supplier.SupplierName, null);
                    }

                    // With several hits, the first one whose name and RefEntId both equal the
                    // upstream values wins; list order decides between equal candidates.
                    SupplierDto firstMatch = supplierPage.Values.FirstOrDefault(s =>
                        s.SupplierName == fromEntName &&
                        s.RefEntId == fromRefUserId
                    );

                    if (firstMatch != null)
                    {
                        return (firstMatch.Id.ToString(), firstMatch.SupplierName, null);
                    }

                    return (null, null, $"存在多个供货商匹配[{fromEntName}]，但未找到码上放心企业标识完全一致的记录，请检查供货商资料");
                });
            }
            catch (Exception ex)
            {
                // Failures come back in the ErrorMsg slot instead of propagating, so callers check
                // that slot and not for exceptions.
                return (null, null, $"匹配供货商失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 加载单据明细并匹配本地字典（不含供货商）
        /// </summary>
        public async Task<(List<TraceCodeMatchItem> Items, bool AllMatched, string ErrorMsg)> LoadBillAndMatchAsync(string billCode, string fromUserId, string toUserId)
        {
            (BillUpOutDetailDtoDomain detail, List<TraceCodeMatchItem> items, bool allMatched, string errorMsg) = await LoadBillDetailAndMatchAsync(billCode, fromUserId, toUserId);
            // Same work as LoadBillDetailAndMatchAsync, but the raw bill detail is discarded.
            return (items, allMatched, errorMsg);
        }

        /// <summary>
        /// 加载单据明细并匹配本地字典（不含供货商）
        /// </summary>
        public async Task<(BillUpOutDetailDtoDomain Detail, List<TraceCodeMatchItem> Items, bool AllMatched, string ErrorMsg)> LoadBillDetailAndMatchAsync(string billCode, string fromUserId, string toUserId)
        {
            (BillUpOutDetailDtoDomain detail, string apiError) = await ApiService.GetUpOutBillDetailAsync(billCode, fromUserId, toUserId);

            if (detail == null)
            {
                // A missing detail yields null items and AllMatched false, with the API's error or
                // a default message.
                return (null, null, false, apiError ?? "获取单据明细失败");
            }

            if (detail.DrugInfosDtoList == null || detail.DrugInfosDtoList.Count == 0)
            {
                // A bill with no drugs counts as fully matched, with an empty list and no error.
                return (detail, new List<TraceCodeMatchItem>(), true, null);
            }

            List<TraceCodeMatchItem> items = new List<TraceCodeMatchItem>();
            bool allMatched = true;

            // The loop runs on a worker thread; items and allMatched are written only inside this
            // one delegate and read after the await.
            await Task.Run(() =>
            {
                foreach (DrugInfosDtoDomain drugInfo in detail.DrugInfosDtoList)
                {
                    if (drugInfo.CodeInfoListDtoList == null || drugInfo.CodeInfoListDtoList.Count == 0)
                    {
                        // Drugs with no codes are skipped entirely: they add no item and do not
                        // affect allMatched.
                        continue;
                    }

                    TraceCodeMatchItem item = new TraceCodeMatchItem
                    {
                        PhysicName = drugInfo.PhysicName,
                        ProdName = drugInfo.ProdName,
                        ApprovalNo = drugInfo.ApprovalNo,
                        ProduceBatchNo = drugInfo.ProduceBatchNo,
                        ProduceDate = drugInfo.ProduceDate,
                        ValidEndDate = drugInfo.ValidEndDate,
                        PackageSpec = drugInfo.PackageSpec,
                        LeastPkgAmount = drugInfo.LeastPkgAmount,
                        LeastPrepnAmount = drugInfo.LeastPrepnAmount,
                        ProductEntName = drugInfo.ProductEntName,
                        MatchStatus = DICodeStatus.None
                    };

                    CodeInfoListDtoDomain firstCode = drugInfo.CodeInfoListDtoList[0];
                    // Only the first code's 7-character prefix becomes the lookup key for the
                    // whole drug line; the other codes of the line are not compared against it.
                    item.TraceCode = firstCode.Code.SubstringSafe(0, 7);
                    // An unparseable level or amount leaves the item's CodeLevel or PkgAmount
                    // unchanged.
                    if (int.TryParse(firstCode.CodeLevel, out int codeLevel))
                    {
                        item.CodeLevel = codeLevel;
                    }
                    if (int.TryParse(firstCode.PkgAmount, out int pkgAmount))
                    {
                        item.PkgAmount = pkgAmount;
                    }

                    // CodeCount is the number of scanned codes as text; the Convert methods parse
                    // it into the line quantity, so 12 codes give Quantity 12.
                    item.CodeCount = drugInfo.CodeInfoListDtoList.Count.ToString();
                    // Every code is copied so that BuildMonCodeList can emit one code record per
                    // code later.
                    item.CodeInfoList = drugInfo.CodeInfoListDtoList.Select(c => new CodeInfoItem
                    {
                        Code = c.Code,
                        CodeLevel = c.CodeLevel,
                        PkgAmount = c.PkgAmount,
                        PrepnAmount = c.PrepnAmount,
                        PrepnSpec = c.PrepnSpec
                    }).ToList();

                    MatchLocalGoods(item);

                    // Only an exact single match counts; Approximate, MoreThanOne and None all
                    // make AllMatched false.
                    if (item.MatchStatus != DICodeStatus.One)
                    {
                        allMatched = false;
                    }

                    items.Add(item);
                }
            });

            return (detail, items, allMatched, null);
        }

        /// <summary>
        /// 匹配本地品种：先 GetGoodsBaseinfoByTraceCode 反向查询（码上放心皮码字段映射）
        /// 没命中 → GetGoodsBaseinfoByGoodsinfo 正向查询（本地字段）
        /// 没命中 → GetGoodsBaseinfoByAprvno 查询（批准文号）→ 用规格解析判定近似匹配
        /// </summary>
        private void MatchLocalGoods(TraceCodeMatchItem item)
        {
            // One parameter object is built here and reused by all three lookups below.
            GetGoodsBaseinfoParam param = ModelCreator.Create<GetGoodsBaseinfoParam>();
            param.Aprvno = item.ApprovalNo;
            param.DICode = item.TraceCode;
            param.PackageLevel = item.CodeLevel;
            // PackageQty is the integer quotient of the two amounts, so "100"/"10" gives 10 and
            // "25"/"10" gives 2. A zero or unparseable package amount gives 0.
            if (int.TryParse(item.LeastPrepnAmount, out int prepnAmount) &&
                int.TryParse(item.LeastPkgAmount, out int pkgAmount) && pkgAmount > 0)
            {
                param.PackageQty = prepnAmount / pkgAmount;
            }
            else
            {
                param.PackageQty = 0;
            }

            // First lookup, by code prefix and package data. An empty or null result falls through
            // to the next lookup.
            List<GoodsBaseinfoDto> goodsList = GoodsBll.GetGoodsBaseinfoByTraceCode(param);
            if (goodsList != null && goodsList.Count == 1)
            {
                GoodsBaseinfoDto matched = goodsList[0];
                item.MatchedGoods = matched;
                item.GoodCode = matched.GoodCode;
                // Stamping the prefix on the returned goods DTO lets it travel with the match into
                // the Convert methods and manual edits.
                matched.DICode = item.TraceCode;
                item.MatchStatus = DICodeStatus.One;
                return;
            }
            else if (goodsList != null && goodsList.Count >= 2)
            {
                // Several hits from the prefix lookup end matching here, without trying the later
                // lookups.
                item.MatchStatus = DICodeStatus.MoreThanOne;
                return;
            }

            // Second lookup, by local goods fields. Only exactly one hit is accepted; zero or
            // several hits both fall through to the approval-number branch.
            List<GoodsBaseinfoDto> goodsListByInfo = GoodsBll.GetGoodsBaseinfoByGoodsinfo(param);
            if (goodsListByInfo != null && goodsListByInfo.Count == 1)
            {
                GoodsBaseinfoDto matched = goodsListByInfo[0];
                item.MatchedGoods = matched;
                item.GoodCode = matched.GoodCode;
                matched.DICode = item.TraceCode;
                item.MatchStatus = DICodeStatus.One;
            }
            else if (!string.IsNullOrWhiteSpace(item.ApprovalNo))
            {
                List<GoodsBaseinfoDto> goodsListByAprvno = GoodsBll.GetGoodsBaseinfoByAprvno(param);
                if (goodsListByAprvno != null && goodsListByAprvno.Count > 0)
                {
                    var matchedList = goodsListByAprvno.Where(g =>
                    {
                        // Candidate units are the goods' unit, ChaiLingUnit and MinPrepUnit, with
                        // blank ones left out.
                        var units = new[] { g.Unit, g.ChaiLingUnit, g.MinPrepUnit }.Where(u => !string.IsNullOrWhiteSpace(u));
                        // A candidate is kept only when PackageSpecParser reports IsMatch for the
                        // upstream spec against that goods' quantity, spec and units.
                        return CommonUtils.PackageSpecParser.Match(item.PackageSpec, g.PackageQty, g.Spec, units).IsMatch;
                    }).ToList();

                    if (matchedList.Count == 1)
                    {
                        GoodsBaseinfoDto g = matchedList[0];
                        item.MatchedGoods = g;
                        item.GoodCode = g.GoodCode;
                        g.DICode = item.TraceCode;
                        // A single spec match is marked Approximate rather than One, so the bill
                        // still reports AllMatched false.
                        item.MatchStatus = DICodeStatus.Approximate;
                    }
                    else if (matchedList.Count >= 2)
                    {
                        item.MatchStatus = DICodeStatus.MoreThanOne;
                    }
                    else
                    {
                        item.MatchStatus = DICodeStatus.None;
                    }
                }
                else
                {
                    item.MatchStatus = DICodeStatus.None;
                }
            }
            else
            {
                item.MatchStatus = DICodeStatus.None;
            }
        }

        /// <summary>
        /// 手动设置匹配
        /// </summary>
        public void SetManualMatch(TraceCodeMatchItem item, GoodsBaseinfoDto goods)
        {
            // A null item or null goods is ignored, and the item's current match is left
            // unchanged.
            if (item == null || goods == null) return;
            
            item.MatchedGoods = goods;
            item.GoodCode = goods.GoodCode;
            goods.DICode = item.TraceCode;
            // Overrides any earlier status, including MoreThanOne or Approximate, with the
            // exact-match status.
            item.MatchStatus = DICodeStatus.One;
        }

        /// <summary>
        /// 将匹配结果转换为进货单明细
        /// </summary>
        public List<TakeoverListDto> ConvertToTakeoverDetails(List<TraceCodeMatchItem> matchItems, TakeoverMainDto mainModel)
        {
            // Null inputs give an empty list rather than an exception.
            if (matchItems == null || mainModel == null)
                return new List<TakeoverListDto>();

            List<TakeoverListDto> details = new List<TakeoverListDto>();

            foreach (TraceCodeMatchItem item in matchItems)
            {
                // Items without matched goods or a goods code produce no line.
                if (item.MatchedGoods == null || string.IsNullOrWhiteSpace(item.GoodCode))
                    continue;

                TakeoverListDto detail = ModelCreator.Create<TakeoverListDto>();
                detail.OrderNo = mainModel.OrderNo;
                detail.SupplierId = mainModel.SupplierId;
                detail.GoodCode = item.GoodCode;

                // Mapster copies same-named members from the goods onto the line, which would
                // include Id. The line's own Id is saved here and restored after the copy.
                var lineId = detail.Id;
                item.MatchedGoods.Adapt(detail);
                detail.Id = lineId;

                // Values set after the Adapt call override whatever the goods copy put into the
                // same members.
                detail.TradingUnit = item.MatchedGoods.Unit ?? string.Empty;

                // An unparseable CodeCount leaves Quantity and RecvQuantity as the created line
                // had them.
                if (int.TryParse(item.CodeCount, out int codeCount))
                {
                    detail.Quantity = codeCount;
                    detail.RecvQuantity = codeCount;
                }

                detail.BatchNo = item.ProduceBatchNo;

                // A parseable date sets both the DateTime and the raw text; an unparseable one
                // leaves both untouched.
                if (DateTime.TryParse(item.ProduceDate, out DateTime produceDate))
                {
                    detail.MftDate = produceDate;
                    detail.MftDateEx = item.ProduceDate;
                }

                if (DateTime.TryParse(item.ValidEndDate, out DateTime validEndDate))
                {
                    detail.UsefulDate = validEndDate;
                    detail.UsefulDateEx = item.ValidEndDate;
                }

                detail.Price = item.MatchedGoods.LastBuyinPrice;
                // The line total is quantity times the goods' last purchase price, so 12 × 3.5
                // gives 42.
                detail.TotalAmt = detail.Quantity * detail.Price;

                // The line's Id becomes the ListId that ties each code record to this order line.
                detail.MonCodeList = BuildMonCodeList(item, detail.Id.ToString(), mainModel.TenantId, mainModel.CreatorId, mainModel.CreatorName, mainModel.OrderNo, mainModel.OrderTime, OrderType.进货单);

                details.Add(detail);
            }

            return details;
        }

        /// <summary>
        /// 将匹配结果转换为采购单明细
        /// </summary>
        public List<BuyinListDto> ConvertToBuyinDetails(List<TraceCodeMatchItem> matchItems, BuyinMainDto mainModel)
        {
            // Mirrors ConvertToTakeoverDetails step for step, but produces purchase-order DTOs.
            if (matchItems == null || mainModel == null)
                return new List<BuyinListDto>();

            List<BuyinListDto> details = new List<BuyinListDto>();

            foreach (TraceCodeMatchItem item in matchItems)
            {
                if (item.MatchedGoods == null || string.IsNullOrWhiteSpace(item.GoodCode))
                    continue;

                BuyinListDto detail = ModelCreator.Create<BuyinListDto>();
                detail.OrderNo = mainModel.OrderNo;
                detail.SupplierId = mainModel.SupplierId;
                detail.GoodCode = item.GoodCode;

                var lineId = detail.Id;
                item.MatchedGoods.Adapt(detail);
                // Restores the line Id that the Mapster copy from the goods would otherwise
                // replace.
                detail.Id = lineId;

                detail.TradingUnit = item.MatchedGoods.Unit ?? string.Empty;

                if (int.TryParse(item.CodeCount, out int codeCount))
                {
                    detail.Quantity = codeCount;
                    detail.RecvQuantity = codeCount;
                }

                detail.BatchNo = item.ProduceBatchNo;

                if (DateTime.TryParse(item.ProduceDate, out DateTime produceDate))
                {
                    detail.MftDate = produceDate;
                    detail.MftDateEx = item.ProduceDate;
                }

                if (DateTime.TryParse(item.ValidEndDate, out DateTime validEndDate))
                {
                    detail.UsefulDate = validEndDate;
                    detail.UsefulDateEx = item.ValidEndDate;
                }

                detail.Price = item.MatchedGoods.LastBuyinPrice;
                detail.TotalAmt = detail.Quantity * detail.Price;

                // The only other difference from the takeover path is the order type stamped on
                // each code record.
                detail.MonCodeList = BuildMonCodeList(item, detail.Id.ToString(), mainModel.TenantId, mainModel.CreatorId, mainModel.CreatorName, mainModel.OrderNo, mainModel.OrderTime, OrderType.采购单);

                details.Add(detail);
            }

            return details;
        }

        /// <summary>
        /// 构建验证码列表
        /// </summary>
        private List<TradeMoncodeEntity> BuildMonCodeList(TraceCodeMatchItem item, string listId, string tenantId, string creatorId, string creatorName, string orderNo, DateTime orderTime, OrderType orderType)
        {
            // An item without copied codes produces no code records.
            if (item.CodeInfoList == null || item.CodeInfoList.Count == 0)
                return new List<TradeMoncodeEntity>();

            List<TradeMoncodeEntity> monCodes = new List<TradeMoncodeEntity>();

            foreach (CodeInfoItem code in item.CodeInfoList)
            {
                TradeMoncodeEntity monCode = ModelCreator.Create<TradeMoncodeEntity>();
                monCode.TenantId = tenantId;
                monCode.CreatorId = creatorId;
                monCode.CreatorName = creatorName;
                monCode.OrderType = orderType;
                monCode.OrderNo = orderNo;
                monCode.OrderTime = orderTime;
                monCode.ListId = listId;
                monCode.GoodCode = item.GoodCode;
                monCode.BatchNo = item.ProduceBatchNo;
                // The full scanned code is stored in both MonCode and Code.
                monCode.MonCode = code.Code;
                monCode.Code = code.Code;
                // An unparseable package amount gives quantity 0.
                monCode.Quantity = int.TryParse(code.PkgAmount, out int qty) ? qty : 0;
                monCode.PackageSpec = item.PackageSpec;
                // A parseable level is stored in integer form, so "03" becomes "3"; anything else
                // becomes "0".
                monCode.CodeLevel = int.TryParse(code.CodeLevel, out int level) ? level.ToString() : "0";
                monCode.PkgAmount = code.PkgAmount;
                monCode.PrepnAmount = code.PrepnAmount;
                monCode.PrepnSpec = code.PrepnSpec;

                monCodes.Add(monCode);
            }

            return monCodes;
        }

        private static class DICodeStatus
        {
            public static string None { get; } = "未赋码";
            public static string One { get; } = "已赋码";
            public static string MoreThanOne { get; } = "存在重复项";
            public static string Approximate { get; } = "近似匹配";
        }
    }
}
