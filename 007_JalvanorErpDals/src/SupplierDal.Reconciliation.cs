/*
 * Builds the supplier reconciliation page in memory. Matching suppliers and the tenant's approved
 * buy-ins, approved returns and payments in the period are loaded in four queries and grouped by
 * supplier. Each supplier becomes one row, and the rows are then filtered by status, summed and
 * paged. The summary is taken before paging, so it covers the whole filtered list.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
	public partial class SupplierDal
	{
		#region [对账付款]
		/// <summary>
		/// 供货商对账列表（对账付款页）。
		/// <para>1. 期间内已审核的采购入库单计入入库总额，已审核的采购退出单计入退货总额，付款记录计入已付。</para>
		/// <para>2. 净应付 = 入库 - 退货，待付 = 净应付 - 已付；只列出期间内有单据或付款的供货商。</para>
		/// <para>3. 账龄：有待付时自最后付款日（从未付款则自期间内首张入库单）起的天数，超过 60 天为逾期。</para>
		/// <para>4. 状态：1 有余额，2 逾期，3 已结清；statusFilter 0 为全部。汇总按筛选后的全部供货商计算。</para>
		/// </summary>
		public (List<ReconciliationSupplierDto> Items, long Total, ReconciliationSummaryDto Summary) GetReconciliationList(
			string tenantId, string keyword, int statusFilter, DateTime? start, DateTime? end, int pageIndex, int pageSize)
		{
			var suppliers = Orm.Select<SupplierEntity>()
				.Where(x => x.TenantId == tenantId && x.IsDeleted == false)
				.WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.SupplierName.Contains(keyword) || x.SupplierCode.Contains(keyword))
				.ToList();

			// A lookup returns an empty sequence for a supplier with no entries, so the loop below
			// needs no null checks.
			var buyins = Orm.Select<TradeBuyinMainEntity>()
				.Where(m => m.TenantId == tenantId && m.IsDeleted == false && m.AuditStatus == AuditStatus.Approved)
				.WhereIf(start.HasValue, m => m.OrderTime >= start.Value).WhereIf(end.HasValue, m => m.OrderTime <= end.Value)
				.ToList(m => new { m.SupplierId, m.TotalAmt, m.OrderTime })
				.ToLookup(m => m.SupplierId);
			var returns = Orm.Select<TradeRtnoutMainEntity>()
				.Where(m => m.TenantId == tenantId && m.IsDeleted == false && m.AuditStatus == AuditStatus.Approved)
				.WhereIf(start.HasValue, m => m.OrderTime >= start.Value).WhereIf(end.HasValue, m => m.OrderTime <= end.Value)
				.ToList(m => new { m.SupplierId, m.TotalAmt })
				.ToLookup(m => m.SupplierId);
			// Only history rows with a non-zero payment count as payments. This lookup is keyed by
			// the supplier Id itself, while the order lookups use its string form, which is why
			// the loop uses two key forms.
			var payments = Orm.Select<SupplierAccountHistoryEntity>()
				.Where(h => h.TenantId == tenantId && h.PaymentAmount != 0)
				.WhereIf(start.HasValue, h => h.TransactionDate >= start.Value).WhereIf(end.HasValue, h => h.TransactionDate <= end.Value)
				.ToList(h => new { h.SupplierId, h.PaymentAmount, h.TransactionDate })
				.ToLookup(h => h.SupplierId);

			var rows = new List<ReconciliationSupplierDto>();
			foreach (var s in suppliers)
			{
				var key = s.Id.ToString();
				var inList = buyins[key].ToList();
				var rtnList = returns[key].ToList();
				var payList = payments[s.Id].ToList();
				if (inList.Count == 0 && rtnList.Count == 0 && payList.Count == 0) continue;

				var row = new ReconciliationSupplierDto
				{
					SupplierId = s.Id,
					SupplierCode = s.SupplierCode,
					SupplierName = s.SupplierName,
					ContactPerson = s.ContactPerson,
					ContactPhone = s.ContactPersonPhone,
					BuyinTotal = inList.Sum(x => x.TotalAmt),
					BuyinCount = inList.Count,
					ReturnTotal = rtnList.Sum(x => x.TotalAmt),
					ReturnCount = rtnList.Count,
					PaidAmount = payList.Sum(x => x.PaymentAmount),
					LastBuyinDate = inList.Count > 0 ? inList.Max(x => x.OrderTime) : null,
					LastPaymentDate = payList.Count > 0 ? payList.Max(x => x.TransactionDate) : null
				};
				row.NetPayable = row.BuyinTotal - row.ReturnTotal;
				row.UnpaidAmount = row.NetPayable - row.PaidAmount;
				// Aging starts at the last payment, or else at the earliest buy-in; a supplier
				// with only returns has no start date and ages 0. Example: an unpaid 500 with the
				// last payment 75 days ago gives AgingDays 75 and Status 2.
				var agingFrom = row.LastPaymentDate ?? (inList.Count > 0 ? inList.Min(x => x.OrderTime) : (DateTime?)null);
				// Max(0, …) stops a start date in the future from giving negative days.
				row.AgingDays = row.UnpaidAmount > 0 && agingFrom.HasValue ? Math.Max(0, (DateTime.Today - agingFrom.Value.Date).Days) : 0;
				// A zero or negative balance, that is an overpayment, counts as settled.
				row.Status = row.UnpaidAmount <= 0 ? 3 : row.AgingDays > 60 ? 2 : 1;
				rows.Add(row);
			}

			// Filter 1 keeps every row with a balance, overdue rows included; any value other than
			// 1 to 3 keeps all rows.
			if (statusFilter == 1) rows = rows.Where(r => r.UnpaidAmount > 0).ToList();
			else if (statusFilter == 2) rows = rows.Where(r => r.Status == 2).ToList();
			else if (statusFilter == 3) rows = rows.Where(r => r.Status == 3).ToList();

			// TotalUnpaid adds only positive balances, so an overpaid supplier does not lower it.
			var summary = new ReconciliationSummaryDto
			{
				TotalPayable = rows.Sum(r => r.NetPayable),
				TotalPaid = rows.Sum(r => r.PaidAmount),
				TotalUnpaid = rows.Where(r => r.UnpaidAmount > 0).Sum(r => r.UnpaidAmount),
				OverdueAmount = rows.Where(r => r.Status == 2).Sum(r => r.UnpaidAmount),
				SupplierCount = rows.Count,
				OverdueSupplierCount = rows.Count(r => r.Status == 2)
			};

			// Pages are 1-based and any lower index is treated as 1. Example: page 3 with size 20
			// skips 40 rows and numbers the rest 41 to 60.
			var page = Math.Max(pageIndex, 1);
			var items = rows.OrderByDescending(r => r.UnpaidAmount).ThenBy(r => r.SupplierCode)
				.Skip((page - 1) * pageSize).Take(pageSize).ToList();
			for (var i = 0; i < items.Count; i++) items[i].RowNumber = (page - 1) * pageSize + i + 1;
			return (items, rows.Count, summary);
		}
		#endregion
	}
}
