/*
 * Reads retail sale headers and their line items through the shared FreeSql instance, filtering by
 * order number and handing the parameter object to the tenant and paging extensions.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class TradeRetailSaleDal
    {
        protected static IFreeSql Orm => OrmDb.Instance.Fsql;

        public PageList<TradeSaleMainEntity> GetSaleMainList(SaleRecordParam input)
        {
            long total = 0;
            // Both ends of the time range are inclusive, so an order stamped exactly at dtEnd is
            // kept.
            var select = Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.OrderTime >= input.dtStart && x.OrderTime <= input.dtEnd)
                ;

            // A null, empty or whitespace-only order number adds no filter.
            if(!string.IsNullOrWhiteSpace(input.OrderNo))
            {
                select = select.Where(x => x.OrderNo == input.OrderNo);
            }

            var model = select
                .UseTenant(input).UsePage(input, out total)
                .OrderByDescending(x => x.OrderTime)
                .ToList();

            // TotalCount is the count UsePage wrote to total, not the size of this page.
            return new PageList<TradeSaleMainEntity>(model, input) { TotalCount = total };
        }

        public List<TradeSaleListEntity> GetSaleDetailList(SaleRecordListParam input)
        {
            long total = 0;
            return Orm.Select<TradeSaleListEntity>().Where(x => x.OrderNo == input.OrderNo)
                .UseTenant(input).UsePage(input, out total)
                .ToList();
        }
    }
}
