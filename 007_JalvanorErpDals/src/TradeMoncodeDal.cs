/*
 * Reads and updates trace-code rows (TradeMoncodeEntity), their per-code summary rows
 * (TradeMoncodeMapEntity), and joined goods, buy-in order and supplier data through the Orm
 * inherited from BaseCommonDal. Most methods check blank tenant, order or code arguments first and
 * return an empty list, null or zero without querying. The destroy and return-out availability
 * queries load candidate rows, drop codes that also appear under other listed order types, and
 * keep the newest row per code. The trace list methods build a left-joined query, add optional
 * keyword, type and time filters, page it, and project into DTOs with empty-string defaults. The
 * usage and supplier lists then run extra queries to fill fields for the rows of the current page.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Data access for trace-code rows; each query filters its own tenant, either by an explicit
    /// tenantId argument or through UseTenant(input).
    /// </summary>
    public class TradeMoncodeDal : BaseCommonDal<TradeMoncodeEntity, TradeMoncodeDto>
    {
        public PageList<TradeMoncodeDto> GetTrdMoncodeList(BaseGetParam input)
        {
            // UsePage writes the real count into total while the constructor argument is
            // evaluated, which happens before the initializer reads total for TotalCount.
            long total = 0;
            return new PageList<TradeMoncodeDto>(
                Orm.Select<TradeMoncodeEntity>().UseTenant(input).UsePage(input, out total).ToList<TradeMoncodeDto>(), input)
            {
                TotalCount = total
            };
        }

        /// <summary>
        /// No blank-argument guard here. The results are ordered by GoodCode and then Code, so the
        /// codes of one goods item stay together.
        /// </summary>
        public List<TradeMoncodeEntity> GetMonCodesByOrderNo(string tenantId, string orderNo)
        {
            return Orm.Select<TradeMoncodeEntity>()
                .Where(m => m.TenantId == tenantId
                    && m.OrderNo == orderNo)
                .OrderBy(m => m.GoodCode)
                .OrderBy(m => m.Code)
                .ToList();
        }

		/// <summary>
		/// Narrows GetMonCodesByOrderNo to a single detail line (ListId) and orders the results by
		/// Code only.
		/// </summary>
		public List<TradeMoncodeEntity> GetMonCodesByListId(string tenantId, string orderNo, string listId)
		{
			return Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId
					&& m.OrderNo == orderNo
					&& m.ListId == listId)
				.OrderBy(m => m.Code)
				.ToList();
		}

		/// <summary>
		/// 查询某唯一码在某下载订单中已下载的子码。
		/// </summary>
		public List<TradeMoncodeEntity> GetDownloadedChildCodes(string tenantId, string orderNo, string parentCode)
		{
			// Any blank argument short-circuits to an empty list. Rows are matched on ParentCode,
			// not MonCode, and returned in MonCode order.
			if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo) || string.IsNullOrWhiteSpace(parentCode))
				return new List<TradeMoncodeEntity>();
			return Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId
					&& m.OrderNo == orderNo
					&& m.ParentCode == parentCode)
				.OrderBy(m => m.MonCode)
				.ToList();
		}

		public TradeMoncodeEntity GetOrderMonCode(string tenantId, string orderNo, string monCode)
		{
			// A blank argument returns null rather than throwing. First yields one matching row or
			// null, and no ordering decides which row comes back when several match.
			if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo) || string.IsNullOrWhiteSpace(monCode))
				return null;
			return Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId && m.OrderNo == orderNo && m.MonCode == monCode)
				.First();
		}

		/// <summary>
		/// Sets IsVerify on the order's rows whose Code, not MonCode, is in the list, and returns
		/// the number of rows the database reports as changed. tenantId and orderNo are not checked
		/// for blanks.
		/// </summary>
		public async Task<int> SetVerifyStatusAsync(string tenantId, string orderNo, IEnumerable<string> codes, bool isVerify)
		{
			if (codes == null)
				return 0;

			// Blank entries are dropped and duplicates removed, so ["A", " ", "A", "B"] becomes
			// ["A", "B"].
			var codeList = codes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();
			// Returns 0 without issuing an update when nothing usable remains.
			if (codeList.Count == 0)
				return 0;

			return await Orm.Update<TradeMoncodeEntity>()
				.Set(m => m.IsVerify, isVerify)
				.Where(m => m.TenantId == tenantId && m.OrderNo == orderNo && codeList.Contains(m.Code))
				.ExecuteAffrowsAsync();
		}

		/// <summary>
		/// 根据码查询码归属表
		/// </summary>
		public TradeMoncodeMapEntity GetMapByMonCode(string tenantId, string monCode)
		{
			// Only monCode is checked. tenantId goes into the filter as given, and First returns
			// null when no map row matches.
			if (string.IsNullOrWhiteSpace(monCode))
				return null;
			return Orm.Select<TradeMoncodeMapEntity>()
				.Where(m => m.TenantId == tenantId && m.MonCode == monCode)
				.First();
		}

		public List<TradeMoncodeEntity> GetAvailableCodesForDestroy(string tenantId, string goodCode, string batchNo, bool isChaiLing)
		{
			if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(goodCode) || string.IsNullOrWhiteSpace(batchNo))
				return new List<TradeMoncodeEntity>();

			// One database query loads every SYS-audited row for this tenant, goods item, batch
			// and IsChaiLing flag. All further filtering happens in memory.
			var entities = Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId)
				.Where(m => m.GoodCode == goodCode && m.BatchNo == batchNo && m.IsChaiLing == isChaiLing)
				.Where(m => m.AuditStatus == AuditStatus.SYS)
				.ToList();

			if (entities.Count == 0)
				return new List<TradeMoncodeEntity>();

			// MonCodes that appear on any OtherOUT, RTT014, SA007 or SA022 row of that set. Audit
			// status was already limited to SYS above.
			var outboundCodes = new HashSet<string>(
				entities.Where(m => m.OrderType == OrderType.OtherOUT || m.OrderType == OrderType.RTT014 || m.OrderType == OrderType.SA007 || m.OrderType == OrderType.SA022)
					.Select(m => m.MonCode));

			// Keeps RTT013, OtherIN and BP011 rows with a MonCode that is not in the set above,
			// then picks one row per MonCode by latest OrderTime. Example: code X has rows OtherIN
			// at t1 and RTT013 at t2 > t1 and no other types, so the t2 row is returned; code Y
			// has an RTT013 row and an SA007 row, so Y is left out.
			return entities
				.Where(m => (m.OrderType == OrderType.RTT013 || m.OrderType == OrderType.OtherIN || m.OrderType == OrderType.BP011)
					&& !string.IsNullOrEmpty(m.MonCode)
					&& !outboundCodes.Contains(m.MonCode))
				.GroupBy(m => m.MonCode)
				.Select(g => g.OrderByDescending(m => m.OrderTime).First())
				.OrderBy(m => m.MonCode)
				.ToList();
		}

		public List<TradeMoncodeEntity> GetAvailableCodesForRtnout(string tenantId, string sourceBuyinOrderNo, string sourceListId, string goodCode, string batchNo, string excludeRtnoutOrderNo = null)
		{
			// Requires tenant, source order and source line. goodCode and batchNo are not used by
			// the queries below.
			if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(sourceBuyinOrderNo) || string.IsNullOrWhiteSpace(sourceListId))
				return new List<TradeMoncodeEntity>();

			// Source rows are the SYS-audited RTT013 rows with IsChaiLing false on one source
			// detail line. Blank MonCodes are removed in memory after loading.
			var sourceEntries = Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId && m.OrderNo == sourceBuyinOrderNo && m.ListId == sourceListId
					&& m.OrderType == OrderType.RTT013 && m.AuditStatus == AuditStatus.SYS && m.IsChaiLing == false)
				.ToList()
				.Where(m => !string.IsNullOrEmpty(m.MonCode))
				.ToList();

			if (sourceEntries.Count == 0)
				return new List<TradeMoncodeEntity>();

			var monCodes = sourceEntries.Select(m => m.MonCode).Distinct().ToList();
			// A null exclusion becomes an empty string, so RTT014 rows are excluded only when
			// their OrderNo equals exc. Passing the current return order number keeps codes
			// already placed on that order available.
			var exc = excludeRtnoutOrderNo ?? string.Empty;
			// A code counts as occupied if it has an RTT014 row on another order, whatever its
			// audit status, or a SYS-audited SA007, OtherOUT or SA022 row. Only the MonCode column
			// is fetched.
			var occupiedCodes = new HashSet<string>(
				Orm.Select<TradeMoncodeEntity>()
					.Where(m => m.TenantId == tenantId)
					.Where(m => monCodes.Contains(m.MonCode))
					.Where(m =>
						(m.OrderType == OrderType.RTT014 && m.OrderNo != exc)
						|| ((m.OrderType == OrderType.SA007 || m.OrderType == OrderType.OtherOUT || m.OrderType == OrderType.SA022) && m.AuditStatus == AuditStatus.SYS)
					)
					.Distinct()
					.ToList(m => m.MonCode));

			// Example: source codes X and Y, with Y on RTT014 order R1. With exc = R1 both are
			// returned; with no exclusion only X is. The newest row per code is kept, as in the
			// destroy query.
			return sourceEntries
				.Where(m => !occupiedCodes.Contains(m.MonCode))
				.GroupBy(m => m.MonCode)
				.Select(g => g.OrderByDescending(m => m.OrderTime).First())
				.OrderBy(m => m.MonCode)
				.ToList();
		}

		public Dictionary<OrderType, int> GetMoncodeStatsByCode(string tenantId, string monCode)
		{
			var result = new Dictionary<OrderType, int>();
			if (string.IsNullOrWhiteSpace(monCode))
				return result;
			// The count happens in the database, grouped by OrderType over the code's SYS rows. An
			// order type with no rows is absent from the dictionary rather than set to zero.
			var rows = Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId && m.MonCode == monCode && m.AuditStatus == AuditStatus.SYS)
				.GroupBy(m => m.OrderType)
				.ToList(g => new { OrderType = g.Key, Count = g.Count() });
			foreach (var r in rows) result[r.OrderType] = r.Count;
			return result;
		}

		public PageList<TraceCodeMapListDto> GetTraceCodeMapList(GetTraceCodeParam input)
		{
			long total = 0;
			// Keyword null becomes empty and is trimmed, so a whitespace-only keyword adds no
			// filter.
			var kw = (input.Keyword ?? string.Empty).Trim();

			// Left join to goods within the same tenant. A map row without a goods match still
			// returns, which is why the projection checks gb == null.
			var query = Orm.Select<TradeMoncodeMapEntity, GoodsBaseinfoEntity>()
				.UseTenant(input)
				.LeftJoin((m, gb) => m.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId);

			if (!string.IsNullOrWhiteSpace(kw))
			{
				// Substring match on any of the four columns.
				query = query.Where((m, gb) =>
					m.MonCode.Contains(kw)
					|| m.GoodCode.Contains(kw)
					|| m.BatchNo.Contains(kw)
					|| gb.GoodName.Contains(kw));
			}

			// The goods-type filter is skipped when no type is given, when it is All, or when its
			// raw value is 999.
			if (input.GoodType.HasValue && input.GoodType.Value != GoodsType.All && (int)input.GoodType.Value != 999)
			{
				var gt = input.GoodType.Value;
				query = query.Where((m, gb) => (int)gb.GoodType == (int)gt);
			}

			// 最新操作单据类型
			if (input.LastOperationType.HasValue)
			{
				var ot = input.LastOperationType.Value;
				query = query.Where((m, gb) => m.LastOperationType == ot);
			}

			if (input.StartTime.HasValue)
			{
				var st = input.StartTime.Value;
				query = query.Where((m, gb) => m.LastOperationTime >= st);
			}
			if (input.EndTime.HasValue)
			{
				// The end bound is exclusive at midnight after EndTime's date, so an EndTime of
				// 15:30 on day D still includes rows from later on D.
				var et = input.EndTime.Value.Date.AddDays(1);
				query = query.Where((m, gb) => m.LastOperationTime < et);
			}

			// Newest LastOperationTime first, with CreationTime breaking ties.
			query = query.OrderByDescending((m, gb) => m.LastOperationTime)
				.OrderByDescending((m, gb) => m.CreationTime);

			// Paging runs before the projection, so total is the filtered count across all pages.
			var data = query.UsePage(input, out total)
				.ToList((m, gb) => new TraceCodeMapListDto
				{
					Id = m.Id,
					TenantId = m.TenantId,
					CreatorId = m.CreatorId ?? string.Empty,
					CreatorName = m.CreatorName ?? string.Empty,
					CreationTime = m.CreationTime,
					LastModifierId = m.LastModifierId ?? string.Empty,
					LastModificationTime = m.LastModificationTime,
					MonCode = m.MonCode ?? string.Empty,
					GoodCode = m.GoodCode ?? string.Empty,
					BatchNo = m.BatchNo ?? string.Empty,
					PackageSpec = m.PackageSpec ?? string.Empty,
					IsChaiLing = m.IsChaiLing,
					Code = m.Code ?? string.Empty,
					CodeLevel = m.CodeLevel ?? string.Empty,
					LastOperationType = m.LastOperationType,
					LastOperationTime = m.LastOperationTime,
					GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
					Spec = gb == null ? string.Empty : (gb.Spec ?? string.Empty),
					Factory = gb == null ? string.Empty : (gb.Factory ?? string.Empty),
					Unit = gb == null ? string.Empty : (gb.Unit ?? string.Empty),
					GoodType = gb == null ? GoodsType.All : gb.GoodType,
					Aprvno = gb == null ? string.Empty : (gb.Aprvno ?? string.Empty),
				});
			return new PageList<TraceCodeMapListDto>(data, input) { TotalCount = total };
		}

		/// <summary>
		/// 唯一码使用追溯流水列表（源自 TradeMoncodeEntity 单据粒度明细）
		/// </summary>
		public PageList<TraceCodeUsageListDto> GetTraceCodeUsageList(GetTraceCodeParam input)
		{
			long total = 0;
			var kw = (input.Keyword ?? string.Empty).Trim();

			// Same shape as GetTraceCodeMapList, but reads per-order TradeMoncodeEntity rows, so
			// one code yields one row per order it appears on.
			var query = Orm.Select<TradeMoncodeEntity, GoodsBaseinfoEntity>()
				.UseTenant(input)
				.LeftJoin((m, gb) => m.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId);

			if (!string.IsNullOrWhiteSpace(kw))
			{
				// Unlike the map list, the keyword here also matches OrderNo.
				query = query.Where((m, gb) =>
					m.MonCode.Contains(kw)
					|| m.OrderNo.Contains(kw)
					|| m.GoodCode.Contains(kw)
					|| m.BatchNo.Contains(kw)
					|| gb.GoodName.Contains(kw));
			}

			if (input.GoodType.HasValue && input.GoodType.Value != GoodsType.All && (int)input.GoodType.Value != 999)
			{
				var gt = input.GoodType.Value;
				query = query.Where((m, gb) => (int)gb.GoodType == (int)gt);
			}

			if (input.OrderType.HasValue)
			{
				var ot = input.OrderType.Value;
				// Compares through int casts on both sides.
				query = query.Where((m, _) => (int)m.OrderType == (int)ot);
			}

			if (input.StartTime.HasValue)
			{
				var st = input.StartTime.Value;
				// Time bounds here apply to OrderTime, not LastOperationTime. The end bound uses
				// the same exclusive next-midnight rule.
				query = query.Where((m, _) => m.OrderTime >= st);
			}

			if (input.EndTime.HasValue)
			{
				var et = input.EndTime.Value.Date.AddDays(1);
				query = query.Where((m, _) => m.OrderTime < et);
			}

			query = query
				.OrderByDescending((m, _) => m.OrderTime)
				.OrderByDescending((m, _) => m.CreationTime);

			var data = query.UsePage(input, out total)
				.ToList((m, gb) => new TraceCodeUsageListDto
				{
					Id = m.Id,
					TenantId = m.TenantId,
					CreatorId = m.CreatorId ?? string.Empty,
					CreatorName = m.CreatorName ?? string.Empty,
					CreationTime = m.CreationTime,
					LastModifierId = m.LastModifierId ?? string.Empty,
					LastModificationTime = m.LastModificationTime,
					OrderType = m.OrderType,
					OrderNo = m.OrderNo ?? string.Empty,
					OrderTime = m.OrderTime,
					ListId = m.ListId ?? string.Empty,
					GoodCode = m.GoodCode ?? string.Empty,
					BatchNo = m.BatchNo ?? string.Empty,
					MonCode = m.MonCode ?? string.Empty,
					Quantity = m.Quantity,
					AuditStatus = m.AuditStatus,
					IsVerify = m.IsVerify,
					IsChaiLing = m.IsChaiLing,
					PackageSpec = m.PackageSpec ?? string.Empty,
					ParentCode = m.ParentCode ?? string.Empty,
					GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
					Spec = gb == null ? string.Empty : (gb.Spec ?? string.Empty),
					Factory = gb == null ? string.Empty : (gb.Factory ?? string.Empty),
					Unit = gb == null ? string.Empty : (gb.Unit ?? string.Empty),
					GoodType = gb == null ? GoodsType.All : gb.GoodType,
				});
			// Runs on the current page only, adding one query for its parent codes.
			FillParentVerifyStatus(input, data);
			return new PageList<TraceCodeUsageListDto>(data, input) { TotalCount = total };
		}

		/// <summary>
		/// 按“父码+订单”关联附带父码的复核状态（忽略单据是否 SYS）。
		/// </summary>
		private void FillParentVerifyStatus(GetTraceCodeParam input, List<TraceCodeUsageListDto> list)
		{
			// Rows without a ParentCode are skipped and keep their default ParentIsVerify.
			var rows = list.Where(x => !string.IsNullOrEmpty(x.ParentCode)).ToList();
			if (rows.Count == 0)
				return;

			var orderNos = rows.Select(x => x.OrderNo).Distinct().ToList();
			var parentCodes = rows.Select(x => x.ParentCode).Distinct().ToList();

			// Loads RTT013 rows for every parent code in any of the page's orders. The query does
			// not check AuditStatus, and pairs from different orders are kept apart by the
			// dictionary key below.
			var parentMap = Orm.Select<TradeMoncodeEntity>()
				.UseTenant(input)
				.Where(p => p.OrderType == OrderType.RTT013 && orderNos.Contains(p.OrderNo) && parentCodes.Contains(p.MonCode))
				.ToList(p => new { p.OrderNo, p.MonCode, p.IsVerify });

			// Keyed by (OrderNo, MonCode) and merged with OR: if a pair has rows with IsVerify
			// false and true, the pair counts as verified.
			var dict = new Dictionary<(string, string), bool>();
			foreach (var row in parentMap)
			{
				var key = (row.OrderNo ?? string.Empty, row.MonCode ?? string.Empty);
				if (dict.TryGetValue(key, out var v))
					dict[key] = v || row.IsVerify;
				else
					dict[key] = row.IsVerify;
			}

			foreach (var item in rows)
			{
				// A pair with no parent row gives false. The DTO's OrderNo and ParentCode were
				// already turned into empty strings when null, so they line up with the
				// empty-string keys above.
				item.ParentIsVerify = dict.TryGetValue((item.OrderNo, item.ParentCode), out var v) && v;
			}
		}

		/// <summary>
		/// 激活查询已存在的码信息
		/// </summary>
		public List<DuplicateMonCodeDto> GetExistingMonCodeInfos(string tenantId, IEnumerable<string> monCodes, string excludeOrderNo = null)
		{
			// Looks up map rows for the given codes, with an optional order to exclude. A blank
			// tenant or null code list returns an empty list.
			if (string.IsNullOrWhiteSpace(tenantId) || monCodes == null)
				return new List<DuplicateMonCodeDto>();

			// Blank codes are dropped and duplicates removed before the IN filter. If none remain,
			// an empty list is returned without querying.
			var codeList = monCodes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();
			if (codeList.Count == 0)
				return new List<DuplicateMonCodeDto>();

			// The tenant is taken from the argument, not from UseTenant.
			var query = Orm.Select<TradeMoncodeMapEntity, GoodsBaseinfoEntity>()
				.LeftJoin((m, gb) => m.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
				.Where((m, gb) => m.TenantId == tenantId && codeList.Contains(m.MonCode));

			if (!string.IsNullOrWhiteSpace(excludeOrderNo))
			{
				query = query.Where((m, gb) => m.OrderNo != excludeOrderNo);
			}

			// Not paged. Results are sorted by newest LastOperationTime and then MonCode, with one
			// DTO per matching map row.
			var grp = query.OrderByDescending((m, gb) => m.LastOperationTime)
				.OrderBy((m, gb) => m.MonCode)
				.ToList((m, gb) => new DuplicateMonCodeDto
				{
					MonCode = m.MonCode ?? string.Empty,
					GoodCode = m.GoodCode ?? string.Empty,
					GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
					BatchNo = m.BatchNo ?? string.Empty,
					PackageSpec = m.PackageSpec ?? string.Empty,
					IsChaiLing = m.IsChaiLing,
					OrderNo = m.OrderNo ?? string.Empty,
					OrderTime = m.OrderTime,
					LastOperationType = m.LastOperationType,
					LastOperationTime = m.LastOperationTime,
				});

			return grp;
		}

		public PageList<TraceCodeMapListDto> GetTraceCodeMapListWithSupplier(GetTraceCodeParam input)
		{
			long total = 0;
			var kw = (input.Keyword ?? string.Empty).Trim();
			// The supplier keyword is kept apart from the general keyword and only filters
			// supplier names.
			var supKw = (input.SupplierKeyword ?? string.Empty).Trim();

			// Four-way left join: goods by GoodCode, buy-in main order by the map row's OrderNo,
			// and supplier by matching the order's SupplierId, parsed as a Guid, to the supplier
			// Id. All joins stay within the map row's tenant.
			var query = Orm
				.Select<TradeMoncodeMapEntity, GoodsBaseinfoEntity, TradeBuyinMainEntity, SupplierEntity>()
				.UseTenant(input)
				.LeftJoin((m, gb, bm, s) => m.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
				.LeftJoin((m, gb, bm, s) => m.OrderNo == bm.OrderNo && bm.TenantId == m.TenantId)
				.LeftJoin((m, gb, bm, s) => Guid.Parse(bm.SupplierId) == s.Id && s.TenantId == m.TenantId);

			if (!string.IsNullOrWhiteSpace(kw))
			{
				query = query.Where((m, gb, bm, s) =>
					m.MonCode.Contains(kw)
					|| m.GoodCode.Contains(kw)
					|| m.BatchNo.Contains(kw)
					|| gb.GoodName.Contains(kw));
			}

			if (!string.IsNullOrWhiteSpace(supKw))
			{
				// Filters on the joined supplier name, so rows with no supplier match can drop out
				// once a supplier keyword is given.
				query = query.Where((m, gb, bm, s) => s.SupplierName.Contains(supKw));
			}

			if (input.GoodType.HasValue && input.GoodType.Value != GoodsType.All && (int)input.GoodType.Value != 999)
			{
				var gt = input.GoodType.Value;
				query = query.Where((m, gb, bm, s) => (int)gb.GoodType == (int)gt);
			}

			// 最新操作单据类型
			if (input.LastOperationType.HasValue)
			{
				var ot = input.LastOperationType.Value;
				query = query.Where((m, gb, bm, s) => m.LastOperationType == ot);
			}

			if (input.StartTime.HasValue)
			{
				var st = input.StartTime.Value;
				query = query.Where((m, gb, bm, s) => m.LastOperationTime >= st);
			}
			if (input.EndTime.HasValue)
			{
				var et = input.EndTime.Value.Date.AddDays(1);
				query = query.Where((m, gb, bm, s) => m.LastOperationTime < et);
			}

			query = query.OrderByDescending((m, gb, bm, s) => m.LastOperationTime)
				.OrderByDescending((m, gb, bm, s) => m.CreationTime);

			// This projection does not set BuyinOrderNo, BuyinOrderTime or SupplierName. The block
			// after it fills them for the page.
			var data = query.UsePage(input, out total)
				.ToList((m, gb, bm, s) => new TraceCodeMapListDto
				{
					Id = m.Id,
					TenantId = m.TenantId,
					CreatorId = m.CreatorId ?? string.Empty,
					CreatorName = m.CreatorName ?? string.Empty,
					CreationTime = m.CreationTime,
					LastModifierId = m.LastModifierId ?? string.Empty,
					LastModificationTime = m.LastModificationTime,
					MonCode = m.MonCode ?? string.Empty,
					GoodCode = m.GoodCode ?? string.Empty,
					BatchNo = m.BatchNo ?? string.Empty,
					PackageSpec = m.PackageSpec ?? string.Empty,
					IsChaiLing = m.IsChaiLing,
					Code = m.Code ?? string.Empty,
					CodeLevel = m.CodeLevel ?? string.Empty,
					LastOperationType = m.LastOperationType,
					LastOperationTime = m.LastOperationTime,
					GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
					Spec = gb == null ? string.Empty : (gb.Spec ?? string.Empty),
					Factory = gb == null ? string.Empty : (gb.Factory ?? string.Empty),
					Unit = gb == null ? string.Empty : (gb.Unit ?? string.Empty),
					GoodType = gb == null ? GoodsType.All : gb.GoodType,
					Aprvno = gb == null ? string.Empty : (gb.Aprvno ?? string.Empty),
				});

			if (data.Count > 0)
			{
				var mapIds = data.Select(x => x.Id).ToList();

				// Reloads the page's map rows by Id to get their OrderNo, which the DTO does not
				// carry.
				var mapToOrderNo = Orm.Select<TradeMoncodeMapEntity>()
					.Where(x => mapIds.Contains(x.Id))
					.ToList()
					.ToDictionary(x => x.Id, x => x.OrderNo ?? string.Empty);

				var orderNos = mapToOrderNo.Values.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();

				var orderMap = new Dictionary<string, TradeBuyinMainEntity>();
				if (orderNos.Count > 0)
				{
					// Buy-in main orders are keyed by OrderNo. If two share a number, the later
					// one in the list overwrites the earlier.
					var orders = Orm.Select<TradeBuyinMainEntity>()
						.Where(x => orderNos.Contains(x.OrderNo) && x.TenantId == input.TenantId)
						.ToList();
					foreach (var order in orders)
					{
						orderMap[order.OrderNo] = order;
					}
				}

				var supplierIds = orderMap.Values
					.Where(x => !string.IsNullOrWhiteSpace(x.SupplierId))
					.Select(x => x.SupplierId)
					.Distinct()
					.ToList();

				var supplierMap = new Dictionary<string, string>();
				if (supplierIds.Count > 0)
				{
					// Suppliers are matched on the text form of their Guid Id, so an order's
					// SupplierId must equal that text to find a name.
					var suppliers = Orm.Select<SupplierEntity>()
						.Where(x => supplierIds.Contains(x.Id.ToString()) && x.TenantId == input.TenantId)
						.ToList();
					foreach (var supplier in suppliers)
					{
						supplierMap[supplier.Id.ToString()] = supplier.SupplierName ?? string.Empty;
					}
				}

				foreach (var item in data)
				{
					// Rows without an order number keep their buy-in and supplier fields unset.
					if (!mapToOrderNo.TryGetValue(item.Id, out var orderNo) || string.IsNullOrWhiteSpace(orderNo))
					{
						continue;
					}

					// BuyinOrderNo is set even when no main order is found. Time and supplier name
					// need that order.
					item.BuyinOrderNo = orderNo;
					if (orderMap.TryGetValue(orderNo, out var order))
					{
						item.BuyinOrderTime = order.OrderTime;
						if (!string.IsNullOrWhiteSpace(order.SupplierId) && supplierMap.TryGetValue(order.SupplierId, out var supplierName))
						{
							item.SupplierName = supplierName;
						}
					}
				}
			}

			return new PageList<TraceCodeMapListDto>(data, input) { TotalCount = total };
		}

		/// <summary>
		/// Counts codes per order for one order type, split into total and verified.
		/// </summary>
		public List<MoncodeOrderStatDto> GetOrderCodeStats(string tenantId, IEnumerable<string> orderNos, OrderType orderType)
		{
			if (string.IsNullOrWhiteSpace(tenantId) || orderNos == null)
			{
				return new List<MoncodeOrderStatDto>();
			}

			var orderNoList = orderNos
				.Where(o => !string.IsNullOrWhiteSpace(o))
				.Distinct()
				.ToList();
			if (orderNoList.Count == 0)
			{
				return new List<MoncodeOrderStatDto>();
			}

			// Grouped in the database by (OrderNo, IsVerify), so each order returns at most two
			// rows.
			var rows = Orm.Select<TradeMoncodeEntity>()
				.Where(m => m.TenantId == tenantId
					&& m.OrderType == orderType
					&& orderNoList.Contains(m.OrderNo))
				.GroupBy(m => new { m.OrderNo, m.IsVerify })
				.ToList(g => new
				{
					OrderNo = g.Key.OrderNo,
					IsVerify = g.Key.IsVerify,
					Count = g.Count()
				});

			// Merges the two rows of each order. Example: order X with (false, 3) and (true, 5)
			// gives Total 8 and Verified 5.
			var map = new Dictionary<string, MoncodeOrderStatDto>();
			foreach (var row in rows)
			{
				var key = row.OrderNo ?? string.Empty;
				if (!map.TryGetValue(key, out var stat))
				{
					stat = new MoncodeOrderStatDto { OrderNo = key };
					map[key] = stat;
				}

				stat.Total += row.Count;
				if (row.IsVerify)
				{
					stat.Verified += row.Count;
				}
			}

			// Orders with no rows of this type are absent from the result.
			return map.Values.ToList();
		}

		/// <summary>
		/// 按商品+批号查询码列表
		/// </summary>
		public List<TraceCodeMapListDto> GetTraceCodesByGoodsBatch(string tenantId, string goodCode, string batchNo)
		{
			// Only goodCode is checked. A blank batchNo lists every batch of the goods item.
			if (string.IsNullOrWhiteSpace(goodCode))
				return new List<TraceCodeMapListDto>();

			var query = Orm.Select<TradeMoncodeMapEntity, GoodsBaseinfoEntity>()
				.LeftJoin((m, gb) => m.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
				.Where((m, gb) => m.TenantId == tenantId && m.GoodCode == goodCode);

			if (!string.IsNullOrWhiteSpace(batchNo))
				query = query.Where((m, gb) => m.BatchNo == batchNo);

			// Not paged. Results are sorted by newest LastOperationTime and then MonCode, and
			// creator and modifier fields are left at their defaults.
			return query.OrderByDescending((m, gb) => m.LastOperationTime).OrderBy((m, gb) => m.MonCode)
				.ToList((m, gb) => new TraceCodeMapListDto
				{
					Id = m.Id,
					TenantId = m.TenantId,
					CreationTime = m.CreationTime,
					MonCode = m.MonCode ?? string.Empty,
					GoodCode = m.GoodCode ?? string.Empty,
					BatchNo = m.BatchNo ?? string.Empty,
					PackageSpec = m.PackageSpec ?? string.Empty,
					IsChaiLing = m.IsChaiLing,
					LastOperationType = m.LastOperationType,
					LastOperationTime = m.LastOperationTime,
					GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
					Spec = gb == null ? string.Empty : (gb.Spec ?? string.Empty),
					Factory = gb == null ? string.Empty : (gb.Factory ?? string.Empty),
					Unit = gb == null ? string.Empty : (gb.Unit ?? string.Empty),
				});
		}
	}
}
