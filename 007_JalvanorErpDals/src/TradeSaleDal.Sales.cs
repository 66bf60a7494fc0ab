/*
 * Paged read queries for the sales side: prescription registrations, sale lines with their goods
 * record, and sale orders each carrying their lines. GetSaleinfoList pages the main orders first,
 * then loads the lines of only those orders in one query built from SaleDetailQuery and groups
 * them in memory. HasStart and HasEnd decide whether the date bounds filter at all.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// 处方登记列表：关键字匹配销售单号/客户姓名/处方号，按登记时间倒序分页。
        /// </summary>
        public PageList<RcpforsaleDto> GetRcpforsaleList(GetRcpforsaleParam input)
        {
            // Keyword is ORed over sale order number, client name and prescription number. The
            // field filters that follow are ANDed on top of it: CfNo is matched exactly and the
            // other two by substring.
            var select = Orm.Select<TradeRcpforsaleEntity>().UseTenant(input)
                .Where(it => it.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.SaleOrderNo.Contains(input.Keyword)
                    || it.ClientName.Contains(input.Keyword) || it.CfNo.Contains(input.Keyword))
                .WhereIf(!string.IsNullOrWhiteSpace(input.SaleOrderNo), it => it.SaleOrderNo.Contains(input.SaleOrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.ClientName), it => it.ClientName.Contains(input.ClientName))
                .WhereIf(!string.IsNullOrWhiteSpace(input.CfNo), it => it.CfNo == input.CfNo)
                .WhereIf(HasStart(input), it => it.OrderTime >= input.StartTime)
                .WhereIf(HasEnd(input), it => it.OrderTime <= input.EndTime);
            // Rows are sorted newest registration first. UsePage applies the page from input and
            // hands back the filtered total.
            var list = select.OrderByDescending(it => it.OrderTime)
                .UsePage(input, out var total)
                .ToList<RcpforsaleDto>();
            // TotalCount is the full filtered count, not the number of rows in this page.
            return new PageList<RcpforsaleDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 销售明细（关联商品资料），按单号/商品/批号筛选，按行号排序分页。
        /// </summary>
        public PageList<SaleListDto> GetSaleDetailList(BaseGetOrderDetailParam input)
        {
            // Unlike the registration filters, order number, goods code and batch number all match
            // exactly here.
            var list = SaleDetailQuery(input)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, g) => d.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), (d, g) => d.GoodCode == input.GoodCode)
                .WhereIf(!string.IsNullOrWhiteSpace(input.BatchNo), (d, g) => d.BatchNo == input.BatchNo)
                .OrderBy((d, g) => d.Index)
                .UsePage(input, out var total)
                .ToList<SaleListDto>();
            return new PageList<SaleListDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 销售单查询（退货/重新下单用）：主单按单号模糊匹配与日期范围分页（同 GetSaleMainList），每单带全部明细。
        /// </summary>
        public PageList<SaleSearchInfoDto> GetSaleinfoList(BaseGetParam input)
        {
            // Deleted sale orders are excluded, and the keyword matches only the order number, by
            // substring.
            var select = Orm.Select<TradeSaleMainEntity>().UseTenant(input)
                .Where(it => it.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword))
                .WhereIf(HasStart(input), it => it.OrderTime >= input.StartTime)
                .WhereIf(HasEnd(input), it => it.OrderTime <= input.EndTime);
            var mains = select.OrderByDescending(it => it.OrderTime)
                .UsePage(input, out var total)
                .ToList<SaleSearchInfoDto>();

            var orderNos = mains.Select(it => it.OrderNo).ToList();
            // An empty page skips the line query instead of sending an empty order-number list.
            var details = orderNos.Count == 0
                ? new List<SaleListDto>()
                : SaleDetailQuery(input).Where((d, g) => orderNos.Contains(d.OrderNo))
                    .OrderBy((d, g) => d.Index).ToList<SaleListDto>();
            foreach (var main in mains)
            {
                // Lines were loaded sorted by Index and Where keeps that order, so each order's
                // Details stay in line order. An order with no lines gets an empty list.
                main.Details = details.Where(d => d.OrderNo == main.OrderNo).ToList();
            }
            return new PageList<SaleSearchInfoDto>(mains, input) { TotalCount = total };
        }

        /// <summary>
        /// Sale lines with their goods record (same tenant as the line).
        /// </summary>
        private ISelect<TradeSaleListEntity, GoodsBaseinfoEntity> SaleDetailQuery(BaseParam input)
            => Orm.Select<TradeSaleListEntity, GoodsBaseinfoEntity>().UseTenant(input)
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && g.TenantId == d.TenantId);

        /// <summary>
        /// Date range as GetSaleMainList reads it: an unset or minimum start, and an end that is
        /// unset, the minimum or the day after the minimum, do not filter.
        /// </summary>
        private static bool HasStart(BaseGetParam input)
            => input.StartTime != null && input.StartTime.Value != DateTime.MinValue;

        private static bool HasEnd(BaseGetParam input)
            => input.EndTime != null && input.EndTime.Value != DateTime.MinValue && input.EndTime.Value != DateTime.MinValue.Date.AddDays(1);
    }
}
