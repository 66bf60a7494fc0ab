/*
 * Reads retail sales records for the current user's tenant through the ORM: a paged list of sale
 * header rows, and all line items of one order. Both methods take the tenant id from CurrentUser
 * and use a left join, so a sale row is kept even when no cashier or goods record matches; the
 * joined fields are then empty. The list method adds each optional filter to the query before
 * counting, paging and projecting. The detail method fetches every line of one order number in a
 * single query.
 */
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// 分页查询零售销售记录（汇总行）
        /// </summary>
        public (List<TradeSaleMainEntity> List, long Total) GetSaleRecordList(
            string keyword, DateTime? startDate, DateTime? endDate,
            int page, int pageSize, string posCode = "")
        {
            // The zero is replaced by Count(out ...) below before it is returned.
            long tempTotal = 0;

            var tenantId = CurrentUser.TenantId;
            // A cashier matches on either the user code or the account's Guid id, and must belong
            // to the same tenant. Deleted header rows are excluded.
            var query = this.Orm.Select<TradeSaleMainEntity>()
                .Where(t => t.TenantId == tenantId && t.IsDeleted == false)
                .From<UserAccountEntity>()
                .LeftJoin((m, cashier) => (m.CashierId == cashier.UserCode || Guid.Parse(m.CashierId) == cashier.Id) && cashier.TenantId == m.TenantId);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var kw = keyword.Trim();
                // This is a substring match on the order number only, after trimming surrounding
                // spaces.
                query = query.Where((m,cashier) => m.OrderNo.Contains(kw));
            }

            if (!string.IsNullOrWhiteSpace(posCode))
            {
                // This marker value selects sales whose POS code is null or empty. Any other
                // non-blank value must match exactly. A blank posCode adds no filter.
                if (posCode == "__none__")
                {
                    query = query.Where((m, cashier) => m.PosCode == null || m.PosCode == "");
                }
                else
                {
                    query = query.Where((m, cashier) => m.PosCode == posCode);
                }
            }

            if (startDate.HasValue)
            {
                // The time of day is dropped, so the range starts at midnight of the start date.
                query = query.Where((m,cashier) => m.OrderTime >= startDate.Value.Date);
            }

            if (endDate.HasValue)
            {
                // The upper bound is the next midnight and is exclusive, so an end date of 15:30
                // still includes orders up to the end of that day.
                query = query.Where((m,cashier) => m.OrderTime < endDate.Value.Date.AddDays(1));
            }

            // Count(out) runs before Page, so tempTotal counts all filtered rows, not just this
            // page. Newest orders come first. A null PosCode is returned as an empty string.
            var result = query
                .OrderByDescending((m, cashier) => m.OrderTime)
                .Count(out tempTotal)
                .Page(page, pageSize)
                .ToList((m, cashier) => new TradeSaleMainEntity
                {
                    Id = m.Id,
                    OrderNo = m.OrderNo,
                    OrderTime = m.OrderTime,
                    OrderType = m.OrderType,
                    PayType = m.PayType ,
                    TotalSaleAmt = m.TotalSaleAmt,
                    TotalAmt = m.TotalAmt,
                    TotalDiscountAmt = m.TotalDiscountAmt,
                    MolingAmt = m.MolingAmt,
                    TotalDueAmt = m.TotalDueAmt,
                    OrderDiscountRate = m.OrderDiscountRate,    // 单据折扣
                    OrderDiscountAmt = m.OrderDiscountAmt,
                    TotalCostAmt = m.TotalCostAmt,
                    CommissionAmt = m.CommissionAmt,
                    CashPayAmt = m.CashPayAmt,
                    ChangeAmt = m.ChangeAmt,    //找零
                    ElecPayAmt = m.ElecPayAmt,  // 电子支付
                    MemberCardPayAmt = m.MemberCardPayAmt,  // 会员卡支付
                    MemberPointsDeductAmt = m.MemberPointsDeductAmt,    // 会员积分抵扣
                    YbPayAmt = m.YbPayAmt,      //医保支付
                    YbPerPayAmt = m.YbPerPayAmt,   //个人支付
                    GrossProfit = m.GrossProfit,
                    MemberNo = m.MemberNo,
                    CashierId = m.CashierId,
                    CashierName = cashier.UserName,
                    PosCode = m.PosCode ?? ""
                });
            return (result, tempTotal);
        }

        /// <summary>
        /// 查询某单号下的全部销售明细
        /// </summary>
        public List<TradeSaleListEntity> GetSaleRecordDetail(string orderNo)
        {
            var tenantId = CurrentUser.TenantId;
            // Detail rows are matched only by order number and tenant, without an IsDeleted check.
            // The goods join keeps a line even when its goods record is missing or deleted;
            // GoodName and Spec then become empty strings. Lines are sorted by goods code.
            return this.Orm.Select<TradeSaleListEntity>()
                .Where(d => d.OrderNo == orderNo && d.TenantId == tenantId)
                .From<GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && g.TenantId == tenantId && g.IsDeleted == false)
                .OrderBy((d, g) => d.GoodCode)
                .ToList((d, g) => new TradeSaleListEntity
                {
                    Id                   = d.Id,
                    TenantId             = d.TenantId,
                    CreatorId            = d.CreatorId,
                    CreatorName          = d.CreatorName,
                    CreationTime         = d.CreationTime,
                    LastModifierId       = d.LastModifierId,
                    LastModificationTime = d.LastModificationTime,
                    IsDeleted            = d.IsDeleted,

                    GoodCode    = d.GoodCode,
                    OrderNo     = d.OrderNo,
                    BatchNo     = d.BatchNo,
                    IsChaiLing  = d.IsChaiLing,
                    TradingUnit = d.TradingUnit,
                    Quantity    = d.Quantity,
                    SalePrice   = d.SalePrice,
                    Price       = d.Price,      // 进货成本价
                    TotalAmt    = d.TotalAmt,   // 本行实付
                    GoodName    = g != null ? (g.GoodName ?? "") : "",   // 商品名称
                    Spec        = g != null ? (g.Spec ?? "") : ""        // 规格
                });
        }
    }
}
