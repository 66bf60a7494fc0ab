/*
 * Reads and writes promotion schemes: one main row per order number and type, with detail rows in
 * separate tables keyed by that order number. The five Create methods all go through
 * SavePromotion. In one transaction it inserts or rewrites the main row, then replaces its
 * details, using DeleteDetails to clear the old ones. DeletePromotion also calls DeleteDetails,
 * after soft-deleting the main row. Listing methods page either main rows or one detail table,
 * while the ByOrderNo reads return whole lists. Methods taking a param filter by that param's
 * tenant through UseTenant; the others take the tenant from the injected current user.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 促销方案数据访问层：促销主表（单号 + 促销类型）与各类明细（特价、单品折扣、单品赠品、整单满减、整单满赠）。
    /// 不带租户参数的方法按当前登录用户的租户隔离。
    /// </summary>
    public class PromotionDal : BaseDal
    {
        /// <summary>
        /// Supplies the tenant id for the methods that take no tenant parameter:
        /// GetPromotionMainList, DeletePromotion, SearchGoods and the ByOrderNo reads.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public PromotionDal(ICurrentUser currentUser)
        {
            // A null user fails here at construction, before any query reads its tenant id.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        #region 主表
        /// <summary>
        /// 促销方案分页：可按类型、关键字（单号/名称），起止时间与方案有效期有交集者入选（MinValue 表示不限）。
        /// </summary>
        public PageList<PromotionMainDto> GetPromotionsList(GetPromotionParam input)
        {
            // A missing bound becomes DateTime.MinValue, which the two date WhereIf calls below
            // treat as no bound.
            var start = input.StartTime ?? DateTime.MinValue;
            var end = input.EndTime ?? DateTime.MinValue;
            // The date criteria form an overlap test: a scheme qualifies when it is all-date or
            // its period touches the searched range. For example, a search from day 1 to day 10
            // keeps a scheme running day 5 to day 20 (EndDate 20 >= 1, StartDate 5 <= 10) and
            // drops one that ended on day 0. Results come newest order time first, and UsePage
            // also reports the unpaged total.
            var list = Orm.Select<PromotionMainEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false)
                .WhereIf(input.PromotionType.HasValue, x => x.PromotionType == input.PromotionType.Value)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), x => x.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.OrderNo.Contains(input.Keyword) || x.PromotionName.Contains(input.Keyword))
                .WhereIf(start > DateTime.MinValue, x => x.IsAllDate || x.EndDate >= start)
                .WhereIf(end > DateTime.MinValue, x => x.IsAllDate || x.StartDate <= end)
                .OrderByDescending(x => x.OrderTime)
                .UsePage(input, out var total)
                .ToList<PromotionMainDto>();
            // The page list carries the paging input and the unpaged total for the caller's pager.
            return new PageList<PromotionMainDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 促销总览分页。status：active 执行中、pending 未执行、expired 已过期（非长期且结束日早于今天），空为全部。
        /// </summary>
        public (List<PromotionMainDto>, long) GetPromotionMainList(string keyword, int? promotionType, string status, int pageIndex, int pageSize)
        {
            // Date-only cut-off: an EndDate at or after today's midnight is still current, and
            // anything earlier is expired.
            var today = DateTime.Today;
            // Count(out total) runs before paging, so total is the filtered count over all pages.
            // A status other than the three known values adds no status filter. All-date schemes
            // never count as expired; they fall under active or pending by IsExecute alone.
            var query = Orm.Select<PromotionMainEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.IsDeleted == false)
                .WhereIf(promotionType.HasValue, x => x.PromotionType == (PromotionType)promotionType.Value)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.OrderNo.Contains(keyword) || x.PromotionName.Contains(keyword))
                .WhereIf(status == "active", x => x.IsExecute && (x.IsAllDate || x.EndDate >= today))
                .WhereIf(status == "pending", x => !x.IsExecute && (x.IsAllDate || x.EndDate >= today))
                .WhereIf(status == "expired", x => !x.IsAllDate && x.EndDate < today)
                .OrderByDescending(x => x.OrderTime)
                .Count(out var total);
            // Page applies pageIndex and pageSize to the query that was already counted.
            return (query.Page(pageIndex, pageSize).ToList<PromotionMainDto>(), total);
        }

        /// <summary>
        /// 启用/停用促销方案（按单号与类型）。
        /// </summary>
        public PromotionMainDto ExecPromotion(SetPromotionExecStatusParam input)
        {
            // Updates every matching row of the tenant; without a PromotionType, all types sharing
            // the order number are switched together.
            Orm.Update<PromotionMainEntity>().UseTenant(input)
                .Set(x => x.IsExecute, input.IsExecute)
                .Where(x => x.OrderNo == input.OrderNo)
                .WhereIf(input.PromotionType.HasValue, x => x.PromotionType == input.PromotionType.Value)
                .ExecuteAffrows();
            // Re-reads after the update so the caller gets the stored state; when several rows
            // match, only one is returned.
            return Orm.Select<PromotionMainEntity>().UseTenant(input)
                .Where(x => x.OrderNo == input.OrderNo)
                .WhereIf(input.PromotionType.HasValue, x => x.PromotionType == input.PromotionType.Value)
                .ToOne<PromotionMainDto>();
        }

        /// <summary>
        /// 删除促销方案（主表软删除，明细删除）。
        /// </summary>
        public bool DeletePromotion(string orderNo, PromotionType promotionType)
        {
            // Wrapping the current user's tenant in a BaseParam lets it pass through the same
            // UseTenant filter the param-based methods use.
            var tenant = new BaseParam { TenantId = CurrentUser.TenantId };
            var ok = false;
            // The soft delete and the detail removal share one transaction, so both take effect or
            // neither does.
            Orm.Transaction(() =>
            {
                // ok records whether a main row with this order number and type was marked
                // deleted.
                ok = Orm.Update<PromotionMainEntity>().UseTenant(tenant)
                    .Set(x => x.IsDeleted, true)
                    .Where(x => x.OrderNo == orderNo && x.PromotionType == promotionType)
                    .ExecuteAffrows() > 0;
                // Details are removed by order number from every detail table, whatever the
                // promotion type.
                DeleteDetails(tenant, orderNo);
            });
            // Returns false when no main row matched, even though the detail delete still ran.
            return ok;
        }

        /// <summary>
        /// 促销选品：按编码/名称/助记码/条码找未删除的商品，最多 50 条。
        /// </summary>
        public List<GoodsBaseinfoEntity> SearchGoods(string keyword)
        {
            // A blank keyword returns an empty list without querying, instead of every product.
            if (string.IsNullOrWhiteSpace(keyword)) return new List<GoodsBaseinfoEntity>();
            // Matches the keyword as a substring of code, name, DoCode or barcode, ordered by code
            // and capped at 50 rows.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.IsDeleted == false)
                .Where(x => x.GoodCode.Contains(keyword) || x.GoodName.Contains(keyword) || x.DoCode.Contains(keyword) || x.GoodBarCode.Contains(keyword))
                .OrderBy(x => x.GoodCode)
                .Take(50)
                .ToList();
        }
        #endregion

        #region 保存
        /// <summary>
        /// Each Create method fixes the promotion type and passes a link callback that ties a new
        /// detail row to its main row; the goods-level ones also copy the main row's OrderType.
        /// </summary>
        public PromotionMainDto CreateGoodsSpecialPricePromotion(CreatePromotionGoodsSpecialPriceParam input)
            => SavePromotion<PromotionGoodsSpecialPriceDetailEntity, PromotionGoodsSpecialPriceDetailDto>(input, PromotionType.SingleSpecialOffer, input.Details,
                (d, m) => { d.PromotionId = m.Id.ToString(); d.OrderNo = m.OrderNo; d.OrderType = m.OrderType; });

        public PromotionMainDto CreateGoodsDiscountPromotion(CreatePromotionGoodsDiscountParam input)
            => SavePromotion<PromotionGoodsDiscountDetailEntity, PromotionGoodsDiscountDetailDto>(input, PromotionType.SingleDiscount, input.Details,
                (d, m) => { d.PromotionId = m.Id.ToString(); d.OrderNo = m.OrderNo; d.OrderType = m.OrderType; });

        public PromotionMainDto CreateGoodsGiftPromotion(CreatePromotionGoodsGiftParam input)
            => SavePromotion<PromotionGoodsGiftDetailEntity, PromotionGoodsGiftDetailDto>(input, PromotionType.SingleGift, input.Details,
                (d, m) => { d.PromotionId = m.Id.ToString(); d.OrderNo = m.OrderNo; d.OrderType = m.OrderType; });

        /// <summary>
        /// Order-level details receive the promotion id and order number but no OrderType.
        /// </summary>
        public PromotionMainDto CreateOrderDiscountPromotion(CreatePromotionOrderDiscountParam input)
            => SavePromotion<PromotionOrderDiscountDetailEntity, PromotionOrderDiscountDetailDto>(input, PromotionType.OrderDiscount, input.Details,
                (d, m) => { d.PromotionId = m.Id.ToString(); d.OrderNo = m.OrderNo; });

        public PromotionMainDto CreateOrderGiftPromotion(CreatePromotionOrderGiftParam input)
            => SavePromotion<PromotionOrderGiftDetailEntity, PromotionOrderGiftDetailDto>(input, PromotionType.OrderGift, input.Details,
                (d, m) => { d.PromotionId = m.Id.ToString(); d.OrderNo = m.OrderNo; });

        /// <summary>
        /// Saves the main row under the given type (a new promotion order number when none is set;
        /// an existing order number is rewritten) and replaces all its detail rows.
        /// </summary>
        private PromotionMainDto SavePromotion<TDetail, TDetailDto>(BaseParam<PromotionMainDto> input, PromotionType type,
            List<TDetailDto> details, Action<TDetail, PromotionMainEntity> link) where TDetail : BaseEntity
        {
            // A null Model throws before anything is written; otherwise the DTO is mapped onto a
            // new main entity.
            var main = (input.Model ?? throw new Exception("无效的促销方案")).Adapt<PromotionMainEntity>();
            // Type and document type come from the calling method, not from the input.
            main.PromotionType = type;
            main.OrderType = OrderType.ST0013;
            // A blank order number means a new scheme and gets a fresh ST0013 number for the input
            // tenant; a supplied number targets a scheme with that number.
            if (string.IsNullOrWhiteSpace(main.OrderNo))
                main.OrderNo = CreateOrderNo(new CreateOrdernoParam { OrderType = OrderType.ST0013, TenantId = input.TenantId });
            // An unset order time defaults to now.
            if (main.OrderTime == DateTime.MinValue) main.OrderTime = DateTime.Now;
            main.TenantId = input.TenantId;
            // OperatorId falls back to the creator id, then to an empty string.
            if (string.IsNullOrWhiteSpace(main.OperatorId)) main.OperatorId = input.CreatorId ?? string.Empty;

            // The main row and its details are written in one transaction, so a failure part-way
            // rolls back the main row change and the detail replacement together.
            Orm.Transaction(() =>
            {
                // Looks up a non-deleted main row of the tenant with this order number, of any
                // promotion type; Guid.Empty from this lookup is treated as no such row.
                var existingId = Orm.Select<PromotionMainEntity>().UseTenant(input)
                    .Where(x => x.OrderNo == main.OrderNo && x.IsDeleted == false).ToOne(x => x.Id);
                if (existingId != Guid.Empty)
                {
                    // Rewrite path: the row keeps its stored id and creation columns, every other
                    // column is overwritten from the input (including the type), and the old
                    // details are dropped before the new ones go in.
                    main.Id = existingId;
                    main.LastModifierId = input.CreatorId;
                    Orm.Update<PromotionMainEntity>().SetSource(main)
                        .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.CreatorName })
                        .ExecuteAffrows();
                    DeleteDetails(input, main.OrderNo);
                }
                else
                {
                    // Insert path: a supplied id is kept, otherwise a new one is drawn, and the
                    // creation audit fields come from the input.
                    if (main.Id == Guid.Empty) main.Id = Guid.NewGuid();
                    main.CreatorId = input.CreatorId;
                    main.CreatorName = input.CreatorName;
                    main.CreationTime = DateTime.Now;
                    Orm.Insert(main).ExecuteAffrows();
                }
                // Null details save a scheme with no detail rows. Each detail gets its own new id
                // and audit fields, is linked to the saved main row through the callback, and is
                // inserted one at a time.
                foreach (var dto in details ?? new List<TDetailDto>())
                {
                    var detail = dto.Adapt<TDetail>();
                    detail.Id = Guid.NewGuid();
                    detail.TenantId = input.TenantId;
                    detail.CreatorId = input.CreatorId;
                    detail.CreatorName = input.CreatorName;
                    detail.CreationTime = DateTime.Now;
                    link(detail, main);
                    Orm.Insert(detail).ExecuteAffrows();
                }
            });
            // Returns the main row as saved, including any generated order number and id.
            return main.Adapt<PromotionMainDto>();
        }

        /// <summary>
        /// Clears the order number's rows from six detail tables, the goods-group table among them;
        /// both the rewrite path and DeletePromotion rely on this.
        /// </summary>
        private void DeleteDetails(BaseParam tenant, string orderNo)
        {
            Orm.Delete<PromotionGoodsSpecialPriceDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
            Orm.Delete<PromotionGoodsDiscountDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
            Orm.Delete<PromotionGoodsGiftDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
            Orm.Delete<PromotionGoodsGroupDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
            Orm.Delete<PromotionOrderDiscountDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
            Orm.Delete<PromotionOrderGiftDetailEntity>().UseTenant(tenant).Where(x => x.OrderNo == orderNo).ExecuteAffrows();
        }
        #endregion

        #region 明细
        /// <summary>
        /// Each detail list pages one detail table through DetailPage, filtering by order number
        /// when one is given.
        /// </summary>
        public PageList<PromotionGoodsSpecialPriceDetailDto> GetPromotionGoodsSpecialPriceDetailList(GetPromotionParam input)
            => DetailPage<PromotionGoodsSpecialPriceDetailEntity, PromotionGoodsSpecialPriceDetailDto>(input, x => x.OrderNo == input.OrderNo);

        public PageList<PromotionGoodsDiscountDetailDto> GetPromotionGoodsDiscountDetailList(GetPromotionParam input)
            => DetailPage<PromotionGoodsDiscountDetailEntity, PromotionGoodsDiscountDetailDto>(input, x => x.OrderNo == input.OrderNo);

        public PageList<PromotionGoodsGiftDetailDto> GetPromotionGoodsGiftDetailList(GetPromotionParam input)
            => DetailPage<PromotionGoodsGiftDetailEntity, PromotionGoodsGiftDetailDto>(input, x => x.OrderNo == input.OrderNo);

        public PageList<PromotionOrderDiscountDetailDto> GetPromotionOrderDiscountDetailList(GetPromotionParam input)
            => DetailPage<PromotionOrderDiscountDetailEntity, PromotionOrderDiscountDetailDto>(input, x => x.OrderNo == input.OrderNo);

        public PageList<PromotionOrderGiftDetailDto> GetPromotionOrderGiftDetailList(GetPromotionParam input)
            => DetailPage<PromotionOrderGiftDetailEntity, PromotionOrderGiftDetailDto>(input, x => x.OrderNo == input.OrderNo);

        /// <summary>
        /// With a blank OrderNo the order filter is skipped, and all of the tenant's rows of that
        /// detail type are paged, oldest created first.
        /// </summary>
        private PageList<TDto> DetailPage<TEntity, TDto>(GetPromotionParam input, System.Linq.Expressions.Expression<Func<TEntity, bool>> byOrder)
            where TEntity : BaseEntity
        {
            var list = Orm.Select<TEntity>().UseTenant(input)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), byOrder)
                .OrderBy(x => x.CreationTime)
                .UsePage(input, out var total)
                .ToList<TDto>();
            return new PageList<TDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// Unpaged reads of one scheme's details for the current user's tenant; an unknown order
        /// number yields an empty list.
        /// </summary>
        public List<PromotionGoodsSpecialPriceDetailDto> GetSpecialPriceDetailsByOrderNo(string orderNo)
            => Orm.Select<PromotionGoodsSpecialPriceDetailEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.OrderNo == orderNo).ToList<PromotionGoodsSpecialPriceDetailDto>();

        public List<PromotionOrderDiscountDetailDto> GetOrderDiscountDetailsByOrderNo(string orderNo)
            => Orm.Select<PromotionOrderDiscountDetailEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.OrderNo == orderNo).ToList<PromotionOrderDiscountDetailDto>();

        public List<PromotionOrderGiftDetailDto> GetOrderGiftDetailsByOrderNo(string orderNo)
            => Orm.Select<PromotionOrderGiftDetailEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.OrderNo == orderNo).ToList<PromotionOrderGiftDetailDto>();
        #endregion
    }
}
