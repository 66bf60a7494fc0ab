/*
 * Counts six stock alerts for the current tenant, each with its own query: empty, warning-level,
 * expired and soon-expiring batches, plus goods under or over their stock bounds.
 */
using System;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Dals
{
	public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
	{
		/// <summary>
		/// The counts come from separate queries, so they can overlap; an expired batch may also be
		/// at warning level.
		/// </summary>
		public (int tooStock, int warning, int underStock, int overStock, int expired, int expiringSoon) GetWarningCounts()
		{
			string tenantId = CurrentUser.TenantId;
			int tooStock = (int)Orm.Select<GoodsBatchEntity>()
				.Where(b => b.TenantId == tenantId && b.Status == true && b.StockQuantity <= 0)
				.Count();

			// Each batch is compared with its own good's threshold, and a threshold of zero or
			// less turns the warning off.
			int warning = (int)Orm.Select<GoodsBatchEntity>()
				.Where(b => b.TenantId == tenantId && b.StockQuantity > 0 && b.Status == true)
				.From<GoodsBaseinfoEntity>()
				.LeftJoin((b, g) => b.GoodCode == g.GoodCode && g.TenantId == tenantId)
				.Where((b, g) => b.StockQuantity <= g.WarningStockQuantity && g.WarningStockQuantity > 0)
				.Count();

			// A min or max of zero means no bound, and these count goods, not batches.
			int underStock = (int)Orm.Select<GoodsBaseinfoEntity>()
				.Where(g => g.TenantId == tenantId && g.StockQuantity < g.MinStockQuantity && g.MinStockQuantity > 0)
				.Count();

			int overStock = (int)Orm.Select<GoodsBaseinfoEntity>()
				.Where(g => g.TenantId == tenantId && g.StockQuantity > g.MaxStockQuantity && g.MaxStockQuantity > 0)
				.Count();

			int expired = (int)Orm.Select<GoodsBatchEntity>()
				.Where(b => b.TenantId == tenantId && b.StockQuantity > 0 && b.UsefulDate < DateTime.Today)
				.Count();

			// The window runs from today through three months ahead, e.g. 10 March to 10 June;
			// earlier dates count as expired.
			int expiringSoon = (int)Orm.Select<GoodsBatchEntity>()
				.Where(b => b.TenantId == tenantId && b.StockQuantity > 0 && b.UsefulDate >= DateTime.Today && b.UsefulDate <= DateTime.Today.AddMonths(3))
				.Count();

			return (tooStock, warning, underStock, overStock, expired, expiringSoon);
		}
	}
}
