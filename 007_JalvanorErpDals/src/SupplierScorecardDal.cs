using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals
{
	/// <summary>
	/// 供货商评分 over the last EvalMonths months; a receipt within OnTimeThresholdDays of its order is on time.
	/// </summary>
	public class SupplierScorecardDal : BaseDal
	{
		public const int EvalMonths = 6;
		public const int OnTimeThresholdDays = 7;

		public SupplierScorecardDal()
		{
		}

		/// <summary>
		/// One row per supplier with approved purchase orders since EvalMonths months ago (keyword: supplier name or
		/// code), best first. Orders, amount and SKUs come from those orders; delivered = orders with an approved
		/// receipt, on time = its first one within OnTimeThresholdDays of the order; DeliveryScore = on time ÷ delivered
		/// × 100 (0 with nothing delivered); QualityScore = (1 − lines of the supplier's approved rejects ÷ lines of its
		/// approved receipts of the window) × 100 (100 with nothing received); PriceScore = 100 × the mean over its goods
		/// of the lowest unit price any supplier's order gave that goods in the window ÷ its own average unit price;
		/// ComplianceScore 100 while the supplier's LicenseExpiryDate is not past, else 0; OverallScore the mean of the
		/// four; Grade A ≥ 90, B ≥ 75, C ≥ 60, else D.
		/// </summary>
		public List<SupplierScorecardDto> GetScorecards(string tenantId, string keyword)
		{
			var from = DateTime.Today.AddMonths(-EvalMonths);
			var orders = Orm.Select<TradePurchaseMainEntity>().Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Approved && m.OrderTime >= from).ToList();
			var orderNos = orders.Select(o => o.OrderNo).ToList();
			var lines = orderNos.Count == 0 ? new List<TradePurchaseListEntity>() : Orm.Select<TradePurchaseListEntity>().Where(l => l.TenantId == tenantId && orderNos.Contains(l.OrderNo)).ToList();
			var lowest = lines.Where(l => l.Price > 0).GroupBy(l => l.GoodCode).ToDictionary(g => g.Key, g => g.Min(l => l.Price));
			var receipts = Orm.Select<TradeTakeoverMainEntity>().Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Approved && m.OrderTime >= from).ToList();
			var receiptNos = receipts.Select(r => r.OrderNo).ToList();
			var receivedLines = receiptNos.Count == 0 ? new List<string>() : Orm.Select<TradeTakeoverListEntity>().Where(l => l.TenantId == tenantId && receiptNos.Contains(l.OrderNo)).ToList(l => l.OrderNo);
			var rejects = Orm.Select<TradeRejectMainEntity>().Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Approved && m.OrderTime >= from).ToList();
			var rejectNos = rejects.Select(r => r.OrderNo).ToList();
			var rejectedLines = rejectNos.Count == 0 ? new List<string>() : Orm.Select<TradeRejectListEntity>().Where(l => l.TenantId == tenantId && rejectNos.Contains(l.OrderNo)).ToList(l => l.OrderNo);
			var suppliers = Orm.Select<SupplierEntity>().Where(s => s.TenantId == tenantId).ToList().ToDictionary(s => s.Id.ToString());

			return orders.GroupBy(o => o.SupplierId ?? "").Select(g =>
			{
				suppliers.TryGetValue(g.Key, out var s);
				var own = lines.Where(l => g.Any(o => o.OrderNo == l.OrderNo)).ToList();
				var delivered = g.Select(o => receipts.Where(r => r.PurchaseOrderNo == o.OrderNo).Min(r => (int?)(r.OrderTime.Date - o.OrderTime.Date).Days))
					.Where(days => days != null).ToList();
				var ownReceipts = receipts.Where(r => r.SupplierId == g.Key).Select(r => r.OrderNo).ToHashSet();
				var ownRejects = rejects.Where(r => r.SupplierId == g.Key).Select(r => r.OrderNo).ToHashSet();
				var dto = new SupplierScorecardDto
				{
					SupplierId = g.Key, SupplierName = s?.SupplierName ?? g.First().SupplierName, SupplierCode = s?.SupplierCode, ContactPerson = s?.ContactPerson,
					TotalOrderCount = g.Count(), TotalPurchaseAmount = g.Sum(o => o.TotalAmt), SkuCount = own.Select(l => l.GoodCode).Distinct().Count(),
					DeliveredCount = delivered.Count, OnTimeCount = delivered.Count(days => days <= OnTimeThresholdDays),
					TotalReceivedSkus = receivedLines.Count(ownReceipts.Contains), RejectedSkus = rejectedLines.Count(ownRejects.Contains),
					LicenseExpiryDate = s?.LicenseExpiryDate ?? default,
				};
				var ratios = own.Where(l => l.Price > 0).GroupBy(l => l.GoodCode).Select(p => lowest[p.Key] / p.Average(l => l.Price)).ToList();
				dto.DeliveryScore = dto.DeliveredCount > 0 ? Math.Round(100m * dto.OnTimeCount / dto.DeliveredCount, 1) : 0;
				dto.QualityScore = dto.TotalReceivedSkus > 0 ? Math.Round(100m * (1 - (decimal)dto.RejectedSkus / dto.TotalReceivedSkus), 1) : 100;
				dto.PriceScore = ratios.Count > 0 ? Math.Round(100 * ratios.Average(), 1) : 0;
				dto.LicenseDaysLeft = (dto.LicenseExpiryDate.Date - DateTime.Today).Days;
				dto.ComplianceScore = dto.LicenseDaysLeft >= 0 ? 100 : 0;
				dto.OverallScore = Math.Round((dto.DeliveryScore + dto.PriceScore + dto.QualityScore + dto.ComplianceScore) / 4, 1);
				dto.Grade = dto.OverallScore >= 90 ? "A" : dto.OverallScore >= 75 ? "B" : dto.OverallScore >= 60 ? "C" : "D";
				return dto;
			})
			.Where(d => string.IsNullOrWhiteSpace(keyword) || (d.SupplierName ?? "").Contains(keyword) || (d.SupplierCode ?? "").Contains(keyword))
			.OrderByDescending(d => d.OverallScore).ToList();
		}
	}
}
