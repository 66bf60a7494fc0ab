/*
 * Pages the lines of stock-count documents for one tenant, each joined to its goods record. The
 * order number, when given, limits the lines to one document, and the keyword searches line and
 * goods fields.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
	public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
	{
		/// <summary>
		/// 盘点单明细（关联商品资料）：按盘点单号筛选，关键字匹配商品编码/名称/助记码/批号，按行号分页。
		/// </summary>
		public PageList<InventoryDetailDto> GetInventoryDetailList(BaseGetOrderMainParam input)
		{
			// The left join keeps lines whose goods record is missing; for those, only the goods
			// code and batch number can match the keyword.
			var list = Orm.Select<TradeInventoryDetailEntity, GoodsBaseinfoEntity>().UseTenant(input)
				.LeftJoin((d, g) => d.GoodCode == g.GoodCode && g.TenantId == d.TenantId)
				.WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, g) => d.OrderNo == input.OrderNo)
				.WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), (d, g) => d.GoodCode.Contains(input.Keyword)
					|| g.GoodName.Contains(input.Keyword) || g.DoCode.Contains(input.Keyword) || d.BatchNo.Contains(input.Keyword))
				.OrderBy((d, g) => d.Index)
				.UsePage(input, out var total)
				.ToList<InventoryDetailDto>();
			// TotalCount is the count before paging, taken from UsePage.
			return new PageList<InventoryDetailDto>(list, input) { TotalCount = total };
		}
	}
}
