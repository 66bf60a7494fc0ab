/*
 * Writes and reads reversal log records through the shared FreeSql instance. Insert copies the SDK
 * model field by field into the storage entity and inserts it. ListByTimeRange returns one page of
 * records whose time lies strictly between the two bounds, newest first, together with the total
 * match count.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 重正日志 DAL（FreeSql）
    /// </summary>
    public class YbReversalLogDal
    {
        /// <summary>
        /// 插入一条重正日志
        /// </summary>
        public bool Insert(YbChongzhengLog model)
        {
            // A null model throws ArgumentNullException before any database work.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            var entity = new YbChongzhengLogEntity
            {
                ID = model.ID,
                psn_no = model.psn_no,
                omsgid = model.omsgid,
                oinfno = model.oinfno,
                time = model.time,
                psn_name = model.psn_name,
                cert_no = model.cert_no,
                setl_time = model.setl_time,
                setl_id = model.setl_id,
                mdtrt_id = model.mdtrt_id,
                medfee_sumamt = model.medfee_sumamt,
                fund_pay_sumamt = model.fund_pay_sumamt,
                acct_pay = model.acct_pay,
                cash_payamt = model.cash_payamt,
                psn_part_amt = model.psn_part_amt,
                psn_cash_pay = model.psn_cash_pay,
                insuplc_admdvs = model.insuplc_admdvs
            };

            int rows = OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows();
            // Returns true when the insert reports at least one affected row.
            return rows > 0;
        }
        /// <summary>
        /// 根据时间范围查询重正日志（开区间 > fromTime AND &lt; toTime），分页
        /// </summary>
        public (List<YbChongzhengLogEntity> list, long total) ListByTimeRange(
            DateTime fromTime, DateTime toTime, int pageIndex, int pageSize)
        {
            // Both bounds keep full seconds, so, unlike the bill-log queries, the lower bound is
            // not cut to the date.
            string fromStr = fromTime.ToString("yyyy-MM-dd HH:mm:ss");
            string toStr = toTime.ToString("yyyy-MM-dd HH:mm:ss");

            var query = OrmDb.Instance.Fsql.Select<YbChongzhengLogEntity>()
                .Where("time > ?fromStr AND time < ?toStr", new { fromStr, toStr });

            // The total is counted on the filtered query before ordering and paging, so it covers
            // every matching row, not just the page.
            long total = query.Count();
            var rows = query
                .OrderByDescending(x => x.time)
                .Page(pageIndex, pageSize)
                .ToList();

            return (rows, total);
        }
    }
}
