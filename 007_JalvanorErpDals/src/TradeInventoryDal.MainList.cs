/*
 * Builds one page of inventory order headers for the caller's tenant, newest order time first,
 * optionally bounded by start and end times. Each row's responsible person name comes from a
 * left-joined user account.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using FreeSql.Internal;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
	public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
	{
		public PageList<InventoryMainDto> GetInventoryMainList(BaseGetOrderMainParam input)
		{
			var totalCount = 0L;
			// The left join matches the responsible person id, parsed as a Guid, to the user id,
			// so orders with no matching user are still listed.
			var select = Orm.Select<TradeInventoryMainEntity>().UseTenant(input).From<UserAccountEntity>(null)
				.LeftJoin((main, user) => Guid.Parse(main.ResponsiblePersonId) == user.Id);
			if(input.StartTime != null && input.StartTime != DateTime.MinValue)
				select = select.Where((main, user) => main.OrderTime >= input.StartTime);
			// An end time of DateTime.MinValue, or exactly one day after it, counts as unset and
			// adds no upper bound.
			if(input.EndTime != null && input.EndTime != DateTime.MinValue && input.EndTime != DateTime.MinValue.Date.AddDays(1))
				select = select.Where((main, user) => main.OrderTime <= input.EndTime);
			// UsePage fills totalCount with the filtered row count, which is copied onto the
			// returned page.
			var list = select
				.UsePage(input, out totalCount)
				.OrderByDescending((main,user) => main.OrderTime)
				.ToList((main, user) => new InventoryMainDto() { ResponsiblePersonName = user.UserName });
			return new PageList<InventoryMainDto>(list, input) { TotalCount = totalCount };
		}
	}
}
