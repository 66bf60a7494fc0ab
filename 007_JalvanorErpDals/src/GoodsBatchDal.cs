/*
 * Serves goods-batch lists, expiry and stock-level warnings, maintenance lists, a per-goods
 * movement summary and batch status changes, each scoped to the request's tenant through
 * UseTenant, except GetSellableBatches, which filters on CurrentUser. The batch lists share one
 * path: MatchGoodCodes turns a keyword or goods type into goods codes, the method narrows the
 * batch query with them, and ToBatchPage pages it and fills each row from its goods and supplier
 * records. The movement summary loads every matching change record, groups and pages it in memory.
 * Status changes run in one transaction with their log row.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 商品批次数据访问层：批次查询、效期/库存预警、养护批次、批次进销存小计、批次禁售。
    /// </summary>
    public class GoodsBatchDal : BaseDal
    {
        /// <summary>近效期预警的月数。</summary>
        private const int NearExpiryMonths = 6;

        /// <summary>
        /// Tenant source only for GetSellableBatches, which takes no request parameter to pass to
        /// UseTenant.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// A null user fails here, not later when a sellable-batch lookup reads TenantId.
        /// </summary>
        public GoodsBatchDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        #region 批次查询
        /// <summary>
        /// 批次分页列表。关键字匹配商品编码/名称/助记码/条码或批号；默认只含有库存的整件批次，
        /// ContainsZeroAndNegative / ContainsChailing 放开；起止时间按批次建档时间筛选。
        /// </summary>
        public PageList<GoodsBatchDto> GetGoodsBatchList(GetGoodsBatchinfoListParam input)
        {
            // Null codes means no goods filter at all; a non-null list, even an empty one,
            // restricts batches to those codes.
            var codes = MatchGoodCodes(input, input.Keyword, input.GoodType);
            // The keyword can also hit the batch number, so a batch whose goods code does not
            // match is still kept when its BatchNo contains the keyword. The start bound is
            // inclusive and the end bound exclusive, both on the raw creation time.
            var query = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .WhereIf(codes != null && string.IsNullOrWhiteSpace(input.Keyword), x => codes.Contains(x.GoodCode))
                .WhereIf(codes != null && !string.IsNullOrWhiteSpace(input.Keyword), x => codes.Contains(x.GoodCode) || x.BatchNo.Contains(input.Keyword))
                .WhereIf(!input.ContainsZeroAndNegative, x => x.StockQuantity > 0)
                .WhereIf(!input.ContainsChailing, x => x.IsChaiLing == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), x => x.SupplierId == input.SupplierId)
                .WhereIf(input.StartTime.HasValue, x => x.CreationTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.CreationTime < input.EndTime.Value);
            // Orders by goods code, then by expiry date within each code, so a goods item's
            // earliest-expiring batch comes first.
            return ToBatchPage(query.OrderBy(x => x.GoodCode).OrderBy(x => x.UsefulDate), input);
        }

        /// <summary>
        /// 已过期且仍有库存的批次。
        /// </summary>
        public PageList<GoodsBatchDto> GetGoodsBatchListForWaringExpire(GetGoodsBatchinfoListParam input)
        {
            // Midnight today is the cut-off: a batch with UsefulDate at midnight today is not
            // expired here and shows in the near-expiry list instead.
            var today = DateTime.Today;
            var codes = MatchGoodCodes(input, input.Keyword, input.GoodType);
            var query = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .WhereIf(codes != null, x => codes.Contains(x.GoodCode))
                .Where(x => x.StockQuantity > 0 && x.UsefulDate < today);
            return ToBatchPage(query.OrderBy(x => x.UsefulDate), input);
        }

        /// <summary>
        /// 未过期、但在近效期（今天起 6 个月内）到期且仍有库存的批次。
        /// </summary>
        public PageList<GoodsBatchDto> GetGoodsBatchListForWaringNear(GetGoodsBatchinfoListParam input)
        {
            var today = DateTime.Today;
            // The upper bound is inclusive, so a batch expiring exactly six months from today is
            // listed and one expiring a day later is not; AddMonths clamps to the last day of a
            // shorter month.
            var limit = today.AddMonths(NearExpiryMonths);
            var codes = MatchGoodCodes(input, input.Keyword, input.GoodType);
            var query = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .WhereIf(codes != null, x => codes.Contains(x.GoodCode))
                .Where(x => x.StockQuantity > 0 && x.UsefulDate >= today && x.UsefulDate <= limit);
            return ToBatchPage(query.OrderBy(x => x.UsefulDate), input);
        }

        /// <summary>
        /// 库存高于上限的商品（设置了上限的）。
        /// </summary>
        public PageList<GoodsBaseinfoDto> GetGoodsStockWaringMax(GetGoodsBatchinfoListParam input)
        {
            // A MaxStockQuantity of 0 means no limit, so such goods never appear; the comparison
            // is strict, e.g. with a limit of 100, stock 101 is listed and 100 is not. The keyword
            // here matches only code and name, not the wider MatchGoodCodes set.
            var list = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false && x.MaxStockQuantity > 0 && x.StockQuantity > x.MaxStockQuantity)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.GoodCode.Contains(input.Keyword) || x.GoodName.Contains(input.Keyword))
                .OrderBy(x => x.GoodCode)
                .UsePage(input, out var total)
                .ToList<GoodsBaseinfoDto>();
            return new PageList<GoodsBaseinfoDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 库存低于下限的商品（设置了下限的）。
        /// </summary>
        public PageList<GoodsBaseinfoDto> GetGoodsStockWaringMin(GetGoodsBatchinfoListParam input)
        {
            // A MinStockQuantity of 0 means no limit; with a limit of 5, stock 4 is listed and 5
            // is not, and negative stock is listed whenever a limit is set.
            var list = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false && x.MinStockQuantity > 0 && x.StockQuantity < x.MinStockQuantity)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.GoodCode.Contains(input.Keyword) || x.GoodName.Contains(input.Keyword))
                .OrderBy(x => x.GoodCode)
                .UsePage(input, out var total)
                .ToList<GoodsBaseinfoDto>();
            return new PageList<GoodsBaseinfoDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 待养护批次：普通养护取上次普通养护早于 LastCommonMTDate（或从未养护）的，重点养护同理，
        /// 效期养护取有效期早于 MinUsefulDate 的；未设的条件不参与。
        /// </summary>
        public PageList<GoodsBatchDto> GetGoodsBatchListForGspMt(GetGoodsBatchinfoLisForGspMttParam input)
        {
            // DateTime.MinValue marks an unset date condition; a batch never maintained (null
            // date) always counts as due for that maintenance type.
            var codes = MatchGoodCodes(input, input.Keyword, input.GoodType);
            var query = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .WhereIf(codes != null, x => codes.Contains(x.GoodCode))
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), x => x.GoodCode == input.GoodCode)
                .WhereIf(!input.ContainsZeroAndNegative, x => x.StockQuantity > 0)
                .WhereIf(input.LastCommonMTDate > DateTime.MinValue, x => x.CommonMTDate == null || x.CommonMTDate < input.LastCommonMTDate)
                .WhereIf(input.LastMajorMTDate > DateTime.MinValue, x => x.MajorMTDate == null || x.MajorMTDate < input.LastMajorMTDate)
                .WhereIf(input.MinUsefulDate > DateTime.MinValue, x => x.UsefulDate < input.MinUsefulDate);
            return ToBatchPage(query.OrderBy(x => x.GoodCode).OrderBy(x => x.UsefulDate), input);
        }

        /// <summary>
        /// 该商品该批号下启用且有库存的批次（整件与拆零）。
        /// </summary>
        public List<GoodsBatchEntity> GetSellableBatches(string goodCode, string batchNo)
        {
            // No IsChaiLing filter, so whole and split batches with the same number both come
            // back; disabled batches (Status false) and empty ones are skipped.
            return Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == goodCode && x.BatchNo == batchNo
                    && x.Status == true && x.StockQuantity > 0)
                .ToList();
        }

        /// <summary>
        /// Goods codes matching the keyword or goods type; null when neither filter is given.
        /// </summary>
        private List<string> MatchGoodCodes(BaseParam input, string keyword, GoodsType goodType)
        {
            // Both All and None end up as "no type filter".
            if (goodType == GoodsType.All) goodType = GoodsType.None; // All (the list param's default) filters nothing, as in the other DALs
            // Returns null only when neither filter applies; a keyword matching nothing yields an
            // empty list, which filters every batch out.
            if (string.IsNullOrWhiteSpace(keyword) && goodType == GoodsType.None) return null;
            return Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.GoodCode.Contains(keyword) || x.GoodName.Contains(keyword)
                    || x.DoCode.Contains(keyword) || x.GoodBarCode.Contains(keyword) || x.ProductName.Contains(keyword))
                .WhereIf(goodType != GoodsType.None, x => x.GoodType == goodType)
                .ToList(x => x.GoodCode);
        }

        /// <summary>
        /// Built once and shared by every instance; used only for mapping a batch onto a DTO
        /// already filled from its goods record.
        /// </summary>
        private static readonly TypeAdapterConfig BatchOverGoods = new Func<TypeAdapterConfig>(() =>
        {
            // The members the batch table never holds (GoodsBatchEntity) stay as the goods record gave them.
            var config = new TypeAdapterConfig();
            // Ignoring these members keeps the goods record's values, which the batch mapping
            // would otherwise overwrite.
            config.NewConfig<GoodsBatchEntity, GoodsBatchDto>().Ignore(x => x.GoodName, x => x.Factory, x => x.PackageSpec, x => x.GoodsUnit, x => x.SalePrice, x => x.ChaiLingSalePrice);
            return config;
        })();

        /// <summary>
        /// Pages the batch query and fills each row from its goods record first, then from the batch
        /// (the batch's Id, supplier, dates, stock and prices win); the trading unit follows the batch's split flag,
        /// the supplier name comes from the supplier record of the batch's SupplierId.
        /// </summary>
        private PageList<GoodsBatchDto> ToBatchPage(FreeSql.ISelect<GoodsBatchEntity> query, BaseGetParam input)
        {
            // Paging happens in the database first, so the goods and supplier lookups below cover
            // only this page's batches.
            var batches = query.UsePage(input, out var total).ToList();
            var codes = batches.Select(x => x.GoodCode).Distinct().ToList();
            // Skips the query when the page is empty; if a code has several goods rows, the first
            // one returned wins.
            var goods = codes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => codes.Contains(x.GoodCode)).ToList()
                .GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.First());
            // Supplier ids that are blank or not GUIDs are dropped here and give an empty supplier
            // name below.
            var supplierIds = batches.Select(x => Guid.TryParse(x.SupplierId, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).Distinct().ToList();
            var suppliers = supplierIds.Count == 0 ? new Dictionary<Guid, string>() : Orm.Select<SupplierEntity>().UseTenant(input)
                .Where(x => supplierIds.Contains(x.Id)).ToList(x => new { x.Id, x.SupplierName })
                .ToDictionary(x => x.Id, x => x.SupplierName);
            var list = batches.Select(b =>
            {
                // The DTO is first built from the goods record (or left blank when none exists),
                // then the batch's own fields are copied over it.
                var dto = b.Adapt(goods.TryGetValue(b.GoodCode, out var g) ? g.Adapt<GoodsBatchDto>() : new GoodsBatchDto(), BatchOverGoods);
                // With no goods record, g is null and the unit becomes empty.
                dto.GoodsUnit = (b.IsChaiLing ? g?.ChaiLingUnit : g?.Unit) ?? string.Empty; // 交易单位: the goods' unit, the split unit for a split pack
                dto.SupplierName = Guid.TryParse(b.SupplierId, out var sid) && suppliers.TryGetValue(sid, out var name) ? name : string.Empty; // 供货商: not a batch column
                return dto;
            }).ToList();
            return new PageList<GoodsBatchDto>(list, input) { TotalCount = total };
        }
        #endregion

        #region 批次进销存小计
        /// <summary>
        /// 按商品（整件/拆零分开）汇总期间内批次变动记录：购进、采购退出、销售、销售退入、损溢、销毁的数量与金额，
        /// 期初取期内首条记录的变动前库存，期末取末条的变动后库存。默认去掉期内无数量变动的行。
        /// </summary>
        public PageList<GoodsBatchRecordSubtotalDto> GetGoodBatchRecordSubtotal(BaseGetParam input, bool includeZeroChange = false)
        {
            var codes = MatchGoodCodes(input, input.Keyword, GoodsType.None);
            // All records in the range load without paging, in ascending time, so First and Last
            // in each group below are the earliest and latest. Unlike the batch list, the end
            // bound here is inclusive.
            var records = Orm.Select<GoodsBatchChangeRecordEntity>().UseTenant(input)
                .WhereIf(codes != null, x => codes.Contains(x.GoodCode))
                .WhereIf(input.StartTime.HasValue, x => x.OrderTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.OrderTime <= input.EndTime.Value)
                .OrderBy(x => x.OrderTime)
                .ToList();

            var allCodes = records.Select(x => x.GoodCode).Distinct().ToList();
            var goods = allCodes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => allCodes.Contains(x.GoodCode)).ToList()
                .GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.First());
            // Grouping by code and split flag gives a goods item with both whole and split
            // movements two rows.
            var rows = records.GroupBy(x => new { x.GoodCode, x.IsChaiLing }).Select(g =>
            {
                int Qty(OrderType t) => g.Where(x => x.OrderType == t).Sum(x => x.Quantity);
                decimal Amt(OrderType t) => g.Where(x => x.OrderType == t).Sum(x => x.TotalAmt);
                // Goods fields fill the row first; a code without a goods record gets a row with
                // only the values set below.
                var row = goods.TryGetValue(g.Key.GoodCode, out var baseinfo) ? baseinfo.Adapt<GoodsBatchRecordSubtotalDto>() : new GoodsBatchRecordSubtotalDto();
                row.GoodCode = g.Key.GoodCode;
                row.IsChaiLing = g.Key.IsChaiLing;
                row.BuyQuantity = Qty(OrderType.Buyin); row.BuyTotalAmt = Amt(OrderType.Buyin);
                row.RtnOutQuantity = Qty(OrderType.TC); row.RtnOutTotalAmt = Amt(OrderType.TC);
                row.SaleQuantity = Qty(OrderType.Saleout); row.SaleTotalAmt = Amt(OrderType.Saleout);
                row.RtnInQuantity = Qty(OrderType.Rtnin); row.RtnInTotalAmt = Amt(OrderType.Rtnin);
                row.LoQuantity = Qty(OrderType.SY); row.LoTotalAmt = Amt(OrderType.SY);
                row.XhQuantity = Qty(OrderType.XH); row.XhTotalAmt = Amt(OrderType.XH);
                // Opening and closing stock come from the period's own records, e.g. a purchase
                // with pre 10 / after 15 then a sale with pre 15 / after 12 gives opening 10 and
                // closing 12.
                row.FirstStockQuantity = g.First().PreQuantity;
                row.LastStockQuantity = g.Last().AfterQuantity;
                return row;
            })
            .Where(r => includeZeroChange || r.BuyQuantity != 0 || r.RtnOutQuantity != 0 || r.SaleQuantity != 0
                        || r.RtnInQuantity != 0 || r.LoQuantity != 0 || r.XhQuantity != 0)
            .OrderBy(r => r.GoodCode).ThenBy(r => r.IsChaiLing)
            .ToList();

            // Only quantities decide whether a row is kept, not amounts or order types outside the
            // six summed. Paging is in memory and PageIndex is 1-based: page 2 of size 20 skips 20
            // rows and takes 20.
            var pager = input.PagerInfo;
            // A missing pager or a non-positive index or size returns every row.
            var page = pager != null && pager.PageIndex > 0 && pager.PageSize > 0
                ? rows.Skip((pager.PageIndex - 1) * pager.PageSize).Take(pager.PageSize).ToList()
                : rows;
            // TotalCount counts all kept rows, not just this page.
            return new PageList<GoodsBatchRecordSubtotalDto>(page, input) { TotalCount = rows.Count };
        }
        #endregion

        #region 批次状态
        /// <summary>
        /// 启用/禁售批次，并记一条状态日志。
        /// </summary>
        public bool UpdateGoodBatchStatus(UpdateBatchStatusParam input)
        {
            var ok = false;
            // Lookup, update and log insert share one transaction, so a failed log insert does not
            // leave a status change without its log row.
            Orm.Transaction(() =>
            {
                // The tenant filter means an id from another tenant is treated as not found.
                var batch = Orm.Select<GoodsBatchEntity>().UseTenant(input).Where(x => x.Id == input.Id).First();
                // Leaves ok false and writes nothing when the batch is missing.
                if (batch == null) return;
                Orm.Update<GoodsBatchEntity>().UseTenant(input)
                    .Set(x => x.Status, input.Status)
                    .Where(x => x.Id == input.Id)
                    .ExecuteAffrows();
                // The log copies code, number and split flag from the stored batch; OperType
                // follows the new status and a null reason is stored as empty.
                Orm.Insert(new GoodsBatchStatusLogEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = input.TenantId,
                    CreatorId = input.CreatorId,
                    CreatorName = input.CreatorName,
                    CreationTime = DateTime.Now,
                    BatchId = batch.Id.ToString(),
                    GoodCode = batch.GoodCode,
                    BatchNo = batch.BatchNo,
                    IsChaiLing = batch.IsChaiLing,
                    NewStatus = input.Status,
                    OperType = input.Status ? "启用" : "禁售",
                    Reason = input.Reason ?? string.Empty
                }).ExecuteAffrows();
                // Set only after both writes, so the caller gets true only when the transaction
                // body ran to the end.
                ok = true;
            });
            return ok;
        }
        #endregion
    }
}
