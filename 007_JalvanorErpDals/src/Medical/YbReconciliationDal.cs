/*
 * Reads the local medical-insurance data used for reconciliation, all through the shared FreeSql
 * instance. The totals come from sale and return headers flagged IsYbSettlement. The bill-log
 * queries read the cached settlement log, filtered by settlement time, proof state, insuplc_admdvs
 * prefix, insurance type or visit ids. The pending-settlement query first collects the clr_type
 * values already covered by liquidation applications, then groups the remaining local bill rows
 * into YbPendingSettleGroup totals. ListSaleMain merges sales and returns in memory, then sorts
 * and pages them, and no method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;

namespace Jalvanor.Erp.Dals.Medical
{
    public class YbReconciliationDal
    {
        /// <summary>
        /// Counts sale headers marked IsYbSettlement from fromTime inclusive to toTime exclusive;
        /// the payment and fund totals below use the same filter, so all three describe one set of
        /// orders.
        /// </summary>
        public long GetSaleCount(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime < toTime)
                .Count();
        }

        public decimal GetSalePayment(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime < toTime)
                .Sum(x => x.TotalAmt);
        }

        public decimal GetSaleSBPayAmt(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime < toTime)
                .Sum(x => x.YbPayAmt);
        }

        /// <summary>
        /// Return-side counterpart of GetSaleCount, using the same half-open window over return
        /// headers.
        /// </summary>
        public long GetRtnInCount(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<TradeRtninMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime < toTime)
                .Count();
        }

        public decimal GetRtnInTotalAmt(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<TradeRtninMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime < toTime)
                .Sum(x => x.TotalAmt);
        }

        /// <summary>
        /// Runs five separate queries, one per field, over the same window; NetPayment is then
        /// derived in the summary, e.g. sales 1000 and returns 150 give 850.
        /// </summary>
        public YbReconciliationSummary GetSummary(DateTime fromTime, DateTime toTime)
        {
            return new YbReconciliationSummary
            {
                FromTime = fromTime,
                ToTime = toTime,
                SaleCount = GetSaleCount(fromTime, toTime),
                SalePayment = GetSalePayment(fromTime, toTime),
                SaleSBPayAmt = GetSaleSBPayAmt(fromTime, toTime),
                RtnInCount = GetRtnInCount(fromTime, toTime),
                RtnInTotalAmt = GetRtnInTotalAmt(fromTime, toTime),
            };
        }

        /// <summary>
        /// 本地医保结算缓存（YbBillLog）列表。
        /// - 默认（onlyUnproofed=false）返回 未登 + 已登 + 已失败（即 YbProofState IN (0,1,2)）；不含 3.失败-处理中。
        ///   未登行的报文相关字段可能为空，调用方应做空值处理。
        /// - onlyUnproofed=true（页面"对账发送"过滤勾选时使用）只返回 YbProofState=0 未登，给"发送登记"质检用。
        /// insutype：险种过滤，null/空 视为不过滤。
        /// </summary>
        public List<YbBillLogEntity> ListBillLogsForReconciliation(
            DateTime fromTime, DateTime toTime, string insutype = null, bool onlyUnproofed = false)
        {
            // The lower bound keeps only the date, so a fromTime of 14:30 is compared as that
            // day's 00:00:00, while the upper bound keeps the full time; both are passed to the
            // SQL as text parameters.
            string fromStr = fromTime.ToString("yyyy-MM-dd");
            string toStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Both bounds are exclusive, so a row settled exactly at toTime, or exactly at
            // midnight of the from date, is left out.
            var query = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
                .Where("setl_time > ?fromStr AND setl_time < ?toStr", new { fromStr, toStr });

            if (onlyUnproofed)
            {
                // A null proof state counts as not yet registered, so rows that were never given a
                // state are included here and in the default branch.
                query = query.Where(x => x.YbProofState == null || x.YbProofState == 0);
            }
            else
            {
                // Only states 0, 1 and 2 pass, so state 3 and any other value are dropped.
                query = query.Where(x => x.YbProofState == null || x.YbProofState == 0
                                         || x.YbProofState == 1 || x.YbProofState == 2);
            }

            // Null, whitespace or the all-types label 全部类型 mean no insurance-type filter.
            if (!string.IsNullOrWhiteSpace(insutype) && insutype != "全部类型")
            {
                query = query.Where(x => x.insutype == insutype);
            }

            return query.ToList();
        }

        /// <summary>
        /// 兼容别名：保留旧方法名供历史引用走兼容路径（默认行为已改为含失败三态，仍是新语义）。
        /// </summary>
        public List<YbBillLogEntity> ListCompletedLocal(DateTime fromTime, DateTime toTime, string insutype = null)
        {
            // Passes onlyUnproofed as false, so the results match the default call of
            // ListBillLogsForReconciliation.
            return ListBillLogsForReconciliation(fromTime, toTime, insutype, false);
        }

        /// <summary>
        /// 完成项·非本机构：未登 + 已登 + 已失败（YbProofState IN (0,1,2)），且非本机构（insuplc_admdvs[0..4] &lt;&gt; prefix）。
        /// 本方法只读本地缓存。
        /// </summary>
        public List<YbBillLogEntity> ListCompletedNonLocal(DateTime fromTime, DateTime toTime, string localAdmvsPrefix)
        {
            string fromStr = fromTime.ToString("yyyy-MM-dd");
            string toStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");
            // A null prefix falls back to the literal "0000"; the raw SQL compares the first four
            // characters of insuplc_admdvs with it, keeping only rows that differ.
            string prefix = localAdmvsPrefix ?? "0000";

            // The equality tests against 0, 1 and 2 do not match rows whose proof state is null,
            // unlike the default of ListBillLogsForReconciliation.
            return OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
                .Where("setl_time > ?fromStr AND setl_time < ?toStr", new { fromStr, toStr })
                .Where(x => x.YbProofState == 0 || x.YbProofState == 1 || x.YbProofState == 2)
                .Where("SUBSTRING(insuplc_admdvs,1,4) <> ?p", new { p = prefix })
                .ToList();
        }

        /// <summary>
        /// 待结算项：本机构的 YbBillLog（YbProofState IN (0,1,2)），按 clr_type 分组汇总，
        /// 排除已被 YbLiquidationApply（is_undo=0 AND is_YD=0）覆盖的 clr_type。
        /// </summary>
        public List<YbPendingSettleGroup> ListPendingGroupedByClrType(
            DateTime fromTime, DateTime toTime, string localAdmvsPrefix)
        {
            string billFromStr = fromTime.ToString("yyyy-MM-dd");
            string billToStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Appending and then trimming '%' leaves a prefix that does not end in '%' unchanged;
            // StartsWith then keeps only rows whose insuplc_admdvs begins with it.
            var admvsLike = ((localAdmvsPrefix ?? "0000") + "%").TrimEnd('%');
            // These bounds apply to the liquidation application period, which must lie entirely
            // inside the window: begndate on or after the from date, enddate on or before the full
            // to time.
            var fromDateOnly = fromTime.ToString("yyyy-MM-dd");
            var toDateOnly = toTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Only active applications count, with is_undo and is_YD both false; empty clr_type
            // values are dropped and duplicates removed in memory, so the list feeds the Contains
            // filter below.
            var coveredClrTypes = OrmDb.Instance.Fsql.Select<YbLiquidationApplyEntity>()
                .Where("begndate >= ?fromDateOnly AND enddate <= ?toDateOnly", new { fromDateOnly, toDateOnly })
                .Where(y => y.is_undo == false && y.is_YD == false)
                .ToList(y => y.clr_type)
                .Where(t => !string.IsNullOrEmpty(t))
                .Distinct()
                .ToList();

            // Unlike the other bill-log queries, this lower bound is inclusive. Rows whose
            // clr_type is in coveredClrTypes are excluded, and null proof states are not matched,
            // because only 0, 1 and 2 are tested.
            var billRows = OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
                .Where("setl_time >= ?fromStr AND setl_time < ?toStr", new { fromStr = billFromStr, toStr = billToStr })
                .Where(x => x.YbProofState == 0 || x.YbProofState == 1 || x.YbProofState == 2)
                .Where(x => x.insuplc_admdvs.StartsWith(admvsLike))
                .Where(x => !coveredClrTypes.Contains(x.clr_type))
                .ToList();

            // Grouping happens in memory, with a null clr_type grouped under an empty key. Each
            // group counts its rows and sums the text amount fields through ParseDec, e.g. "45.60"
            // and "12.40" give 58.00, while an unparsable value adds 0.
            return billRows
                .GroupBy(r => r.clr_type ?? "")
                .Select(g => new YbPendingSettleGroup
                {
                    ClrType = g.Key,
                    Psntime = g.Count(),
                    MedfeeSumamt = g.Sum(r => ParseDec(r.medfee_sumamt)),
                    FundAppySum = g.Sum(r => ParseDec(r.fund_pay_sumamt)),
                    AcctPay = g.Sum(r => ParseDec(r.acct_pay)),
                    CashPayamt = g.Sum(r => ParseDec(r.cash_payamt)),
                })
                .ToList();
        }

        /// <summary>
        /// 把 YbBillLog 中带字符串的 sum 字段（如 "45.60"）转 decimal；解析失败返回 0。
        /// </summary>
        private static decimal ParseDec(string s)
        {
            // Parses with the current culture's number format, and null or unparsable text yields
            // 0 instead of throwing.
            return decimal.TryParse(s, out var v) ? v : 0m;
        }

        /// <summary>
        /// 主动查询场景（5208 等）：按指定单据号列表批量获取本地已缓存的 YbBillLog。
        /// 仅取 refd_setl_flag=<paramref name="refdSetlFlag"/> 的行（5208 调用方传 1=退款单；
        /// 调用方如需取后端返回的原始待退款行可传 0）。
        /// </summary>
        public List<YbBillLogEntity> GetBillsByMdtrtIds(IEnumerable<string> mdtrtIds, int refdSetlFlag)
        {
            // A null input becomes an empty sequence; null or empty ids are dropped and duplicates
            // removed before the IN list is built.
            var ids = (mdtrtIds ?? Enumerable.Empty<string>()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            // Returns an empty list without querying when no usable id remains.
            if (ids.Count == 0) return new List<YbBillLogEntity>();

            return OrmDb.Instance.Fsql.Select<YbBillLogEntity>()
                .Where(x => ids.Contains(x.mdtrt_id))
                .Where(x => x.refd_setl_flag == refdSetlFlag)
                .ToList();
        }

        public (List<YbSaleMainRow> Rows, int Total) ListSaleMain(
            DateTime fromTime, DateTime toTime, string keyword, int pageIndex, int pageSize)
        {
            // An empty keyword after trimming means no keyword filter. Unlike the summary totals,
            // both time bounds here are inclusive.
            keyword = (keyword ?? string.Empty).Trim();

            var saleQuery = OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime <= toTime);
            var rtnQuery = OrmDb.Instance.Fsql.Select<TradeRtninMainEntity>()
                .Where(x => x.IsYbSettlement == true)
                .Where(x => x.OrderTime >= fromTime && x.OrderTime <= toTime);

            if (!string.IsNullOrEmpty(keyword))
            {
                // Matches the keyword anywhere in the order number or the insured person number.
                saleQuery = saleQuery.Where(x => x.OrderNo.Contains(keyword) || x.YbPsnNo.Contains(keyword));
                rtnQuery = rtnQuery.Where(x => x.OrderNo.Contains(keyword) || x.YbPsnNo.Contains(keyword));
            }

            // Every matching row of both tables is loaded, because paging happens only after the
            // two lists are merged and sorted.
            var sales = saleQuery.ToList();
            var rtns = rtnQuery.ToList();

            var merged = new List<YbSaleMainRow>(sales.Count + rtns.Count);
            foreach (var s in sales)
            {
                // Sales keep positive amounts and get DealType 1; InsuType is left empty.
                merged.Add(new YbSaleMainRow
                {
                    SaleNo = s.OrderNo ?? string.Empty,
                    TrdTime = s.OrderTime,
                    DealType = 1,
                    DueAmt = s.TotalAmt,
                    SBPayAmt = s.YbPayAmt,
                    PerPayAmt = s.YbPerPayAmt,
                    PayType = (int)s.PayType,
                    PersonalCode = s.YbPsnNo ?? string.Empty,
                    InsuType = string.Empty,
                    OperName = s.CashierName ?? string.Empty,
                    HospitalNumber = s.YbMdtrtId ?? string.Empty,
                    SettlementNumber = s.YbSetlId ?? string.Empty,
                });
            }
            foreach (var r in rtns)
            {
                // Returns get DealType 0 and negated amounts, e.g. a 30.00 return shows DueAmt
                // -30.00; OperName falls back to CashierName when it is empty.
                merged.Add(new YbSaleMainRow
                {
                    SaleNo = r.OrderNo ?? string.Empty,
                    TrdTime = r.OrderTime,
                    DealType = 0,
                    DueAmt = -r.TotalAmt,
                    SBPayAmt = -r.YbPayAmt,
                    PerPayAmt = -r.YbPerPayAmt,
                    PayType = (int)r.PayType,
                    PersonalCode = r.YbPsnNo ?? string.Empty,
                    InsuType = string.Empty,
                    OperName = !string.IsNullOrEmpty(r.OperName) ? r.OperName : (r.CashierName ?? string.Empty),
                    HospitalNumber = r.YbMdtrtId ?? string.Empty,
                    SettlementNumber = r.YbSetlId ?? string.Empty,
                });
            }
            // Puts the newest rows first across both tables; List.Sort is not stable, so rows with
            // equal times may come in any order.
            merged.Sort((a, b) => b.TrdTime.CompareTo(a.TrdTime));

            // The total counts the merged rows before paging, for the pager.
            int total = merged.Count;
            // pageIndex is 1-based: page 2 with size 20 skips 20 rows and takes the next 20. A
            // non-positive pageIndex gives a negative skip, which LINQ treats as zero.
            var page = merged
                .Skip((pageIndex - 1) * pageSize)
                .Take(pageSize)
                .ToList();
            return (page, total);
        }
    }
}
