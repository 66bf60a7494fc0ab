/*
 * Reads and writes payment transactions through the inherited Repo and Orm, and refund records
 * through RefundRepo and Orm. Every read excludes rows flagged IsDeleted. Inserts and updates go
 * through the repositories as whole entities, while reads build FreeSql queries. The two pending
 * queries match status "P", "I" or empty. The two page queries map the filter value "U" to an
 * empty status and "P" to "P" or "I". Refund rows link back to a transaction by OrgReqSeqId, and
 * GetRefundedAmountAsync totals them through that key.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Payment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>支付交易数据访问（含退款）。</summary>
    public class PayTransactionDal : BaseDal<PayTransactionEntity>
    {
        /// <summary>
        /// Second repository, so one DAL serves both the transaction and refund tables; the
        /// constructor rejects null so later calls can use it unchecked.
        /// </summary>
        private readonly IRepositoryBase<PayRefundEntity> RefundRepo;

        /// <summary>构造函数，由IoC自动注入。</summary>
        public PayTransactionDal(IRepositoryBase<PayTransactionEntity> repo,
            IRepositoryBase<PayRefundEntity> refundRepo) : base(repo)
        {
            RefundRepo = refundRepo ?? throw new ArgumentNullException(nameof(refundRepo));
        }

        #region 支付交易

        /// <summary>插入支付交易记录。</summary>
        public virtual Task<int> CreateAsync(PayTransactionEntity entity)
        {
            // Null is rejected up front, so the caller gets ArgumentNullException naming the
            // parameter rather than a failure inside the repository.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            return Repo.InsertAsync(entity);
        }

        /// <summary>按主键全量更新支付交易记录。</summary>
        public virtual Task<int> SaveAsync(PayTransactionEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Every mapped column is written from the entity, so pass a fully loaded row;
            // properties left at their defaults would overwrite the stored values.
            return Repo.UpdateAsync(entity);
        }

        /// <summary>按本系统请求流水号查询（回调对账用）。</summary>
        public virtual Task<PayTransactionEntity> GetByReqSeqIdAsync(string reqSeqId)
        {
            // A blank id returns a completed null task without touching the database, so callers
            // handle blank and unmatched ids with the same null check.
            if (string.IsNullOrWhiteSpace(reqSeqId))
            {
                return Task.FromResult<PayTransactionEntity>(null);
            }
            return Repo.FirstAsync(a => a.ReqSeqId == reqSeqId && a.IsDeleted == false);
        }

        /// <summary>按订单号查询全部支付尝试，用于终态汇总与二维码复用。</summary>
        public virtual Task<List<PayTransactionEntity>> GetByOrderNoAsync(string orderNo)
        {
            // A blank order number yields an empty list rather than null, so callers can iterate
            // the result directly.
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Task.FromResult(new List<PayTransactionEntity>());
            }
            // Oldest attempt first, so the last element is the most recent attempt for the order.
            return Orm.Select<PayTransactionEntity>()
                .Where(a => a.OrderNo == orderNo && a.IsDeleted == false)
                .OrderBy(a => a.CreationTime)
                .ToListAsync();
        }

        /// <summary>按订单号查询已成功的交易，供状态流跳转使用。</summary>
        public virtual Task<PayTransactionEntity> GetSuccessByOrderNoAsync(string orderNo,
            bool includeManualConfirm = false)
        {
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Task.FromResult<PayTransactionEntity>(null);
            }
            // Only non-deleted rows with status "S" for this order are candidates.
            var query = Orm.Select<PayTransactionEntity>()
                .Where(a => a.OrderNo == orderNo && a.IsDeleted == false && a.TransStat == "S");
            // By default rows flagged IsManualConfirm are dropped; pass true to let a manually
            // confirmed success be returned too.
            if (includeManualConfirm == false)
            {
                query = query.Where(a => a.IsManualConfirm == false);
            }
            // When an order has several matches the newest one wins; the result is null when none
            // match.
            return query.OrderByDescending(a => a.CreationTime).FirstAsync();
        }

        /// <summary>取当前订单的下一个支付尝试序号。</summary>
        public virtual async Task<int> GetNextAttemptNoAsync(string orderNo)
        {
            // A blank order number is treated as having no prior attempts, so the first number, 1,
            // is returned.
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return 1;
            }
            // Counts the non-deleted attempts and adds one: an order with two attempts gets 3, and
            // soft-deleted attempts are not counted.
            long count = await Orm.Select<PayTransactionEntity>()
                .Where(a => a.OrderNo == orderNo && a.IsDeleted == false)
                .CountAsync()
                .ConfigureAwait(false);
            return (int)count + 1;
        }

        /// <summary>按创建时间范围查询未终态的支付交易（查询巡检 Job 用）。</summary>
        public virtual Task<List<PayTransactionEntity>> GetPendingAsync(DateTime createdAfter,
            DateTime createdBefore, int maxCount = 50)
        {
            // Both time bounds are inclusive; rows with status "P", "I" or empty are returned
            // newest first, capped at maxCount (default 50), so matching rows past the cap are
            // left out of this call.
            return Orm.Select<PayTransactionEntity>()
                .Where(a => a.IsDeleted == false)
                .Where(a => a.CreationTime >= createdAfter && a.CreationTime <= createdBefore)
                .Where(a => a.TransStat == "P" || a.TransStat == "I" || a.TransStat == string.Empty)
                .OrderByDescending(a => a.CreationTime)
                .Take(maxCount)
                .ToListAsync();
        }

        #endregion

        #region 查询巡检（未终态）

        /// <summary>按创建时间范围查询未终态的退款记录（查询巡检 Job 用）。</summary>
        public virtual Task<List<PayRefundEntity>> GetPendingRefundsAsync(DateTime createdAfter,
            DateTime createdBefore, int maxCount = 50)
        {
            // Same filter, order and cap as GetPendingAsync, applied to the refund table.
            return Orm.Select<PayRefundEntity>()
                .Where(a => a.IsDeleted == false)
                .Where(a => a.CreationTime >= createdAfter && a.CreationTime <= createdBefore)
                .Where(a => a.TransStat == "P" || a.TransStat == "I" || a.TransStat == string.Empty)
                .OrderByDescending(a => a.CreationTime)
                .Take(maxCount)
                .ToListAsync();
        }

        #endregion

        #region 退款

        /// <summary>按本系统请求流水（退款）查询。</summary>
        public virtual Task<PayRefundEntity> GetRefundByReqSeqIdAsync(string reqSeqId)
        {
            // Same blank-id short-circuit as GetByReqSeqIdAsync, but the lookup goes through
            // RefundRepo.
            if (string.IsNullOrWhiteSpace(reqSeqId))
            {
                return Task.FromResult<PayRefundEntity>(null);
            }
            return RefundRepo.FirstAsync(a => a.ReqSeqId == reqSeqId && a.IsDeleted == false);
        }

        /// <summary>支付流水分页查询（支付交易）。</summary>
        public virtual Task<List<PayTransactionEntity>> GetTransactionPage(
            GetPayFlowParam input, out long total)
        {
            // Filters are stacked one by one, and each optional criterion is added only when the
            // parameter supplies it; both time bounds are inclusive.
            var query = Orm.Select<PayTransactionEntity>()
                .Where(a => a.IsDeleted == false);

            if (input.StartTime.HasValue)
            {
                query = query.Where(a => a.CreationTime >= input.StartTime.Value);
            }

            if (input.EndTime.HasValue)
            {
                query = query.Where(a => a.CreationTime <= input.EndTime.Value);
            }

            query = ApplyStatFilter(query, input.TransStat);

            if (string.IsNullOrWhiteSpace(input.Keyword) == false)
            {
                // The keyword is trimmed and then substring-matched against the order number,
                // request serial or HfSeqId; a match on any one of them is enough.
                string kw = input.Keyword.Trim();
                query = query.Where(a => a.OrderNo.Contains(kw) || a.ReqSeqId.Contains(kw) ||
                    a.HfSeqId.Contains(kw));
            }

            // UsePage is called after every filter, so the total it reports reflects the filtered
            // query; the rows come back newest first.
            return query
                .UsePage(input, out total)
                .OrderByDescending(a => a.CreationTime)
                .ToListAsync();
        }

        /// <summary>支付流水退款查询。</summary>
        public virtual Task<List<PayRefundEntity>> GetRefundPage(GetPayFlowParam input, out long total)
        {
            // Refund counterpart of GetTransactionPage; the keyword is matched against OrgOrderNo
            // instead of HfSeqId.
            var query = Orm.Select<PayRefundEntity>()
                .Where(a => a.IsDeleted == false);

            if (input.StartTime.HasValue)
            {
                query = query.Where(a => a.CreationTime >= input.StartTime.Value);
            }

            if (input.EndTime.HasValue)
            {
                query = query.Where(a => a.CreationTime <= input.EndTime.Value);
            }

            // Same status mapping as ApplyStatFilter, written inline because that helper only
            // accepts transaction queries.
            if (input.TransStat == "U")
            {
                query = query.Where(a => a.TransStat == string.Empty);
            }
            else if (input.TransStat == "P")
            {
                query = query.Where(a => a.TransStat == "P" || a.TransStat == "I");
            }
            else if (string.IsNullOrWhiteSpace(input.TransStat) == false)
            {
                query = query.Where(a => a.TransStat == input.TransStat);
            }

            if (string.IsNullOrWhiteSpace(input.Keyword) == false)
            {
                string kw = input.Keyword.Trim();
                query = query.Where(a => a.OrderNo.Contains(kw) || a.OrgOrderNo.Contains(kw) ||
                    a.ReqSeqId.Contains(kw));
            }

            return query
                .UsePage(input, out total)
                .OrderByDescending(a => a.CreationTime)
                .ToListAsync();
        }

        /// <summary>应用交易状态筛选。</summary>
        static ISelect<PayTransactionEntity> ApplyStatFilter(ISelect<PayTransactionEntity> query,
            string stat)
        {
            // "U" selects rows whose status is the empty string.
            if (stat == "U")
            {
                return query.Where(a => a.TransStat == string.Empty);
            }
            // "P" is widened to also match "I".
            if (stat == "P")
            {
                return query.Where(a => a.TransStat == "P" || a.TransStat == "I");
            }
            // Any other non-blank value must match exactly; a null or blank value adds no status
            // filter.
            if (string.IsNullOrWhiteSpace(stat) == false)
            {
                return query.Where(a => a.TransStat == stat);
            }
            return query;
        }

        /// <summary>插入退款记录。</summary>
        public virtual Task<int> CreateRefundAsync(PayRefundEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            return RefundRepo.InsertAsync(entity);
        }

        /// <summary>按主键全量更新退款记录。</summary>
        public virtual Task<int> SaveRefundAsync(PayRefundEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Whole-row update by key on the refund table, with the same contract as SaveAsync.
            return RefundRepo.UpdateAsync(entity);
        }

        /// <summary>查询某笔原交易的全部退款记录。</summary>
        public virtual Task<List<PayRefundEntity>> GetRefundsByOrgReqSeqIdAsync(string orgReqSeqId)
        {
            // A blank original serial gives an empty list rather than null.
            if (string.IsNullOrWhiteSpace(orgReqSeqId))
            {
                return Task.FromResult(new List<PayRefundEntity>());
            }
            // Oldest refund first, across every status.
            return Orm.Select<PayRefundEntity>()
                .Where(a => a.OrgReqSeqId == orgReqSeqId && a.IsDeleted == false)
                .OrderBy(a => a.CreationTime)
                .ToListAsync();
        }

        /// <summary>统计某笔原交易已退金额（成功+处理中累加，用于退款上限校验）。</summary>
        public virtual async Task<decimal> GetRefundedAmountAsync(string orgReqSeqId)
        {
            // Reuses GetRefundsByOrgReqSeqIdAsync, so a blank serial gives an empty list and a
            // total of 0.
            List<PayRefundEntity> refunds = await GetRefundsByOrgReqSeqIdAsync(orgReqSeqId)
                .ConfigureAwait(false);
            // Every status except "F" counts, including blank, "P" and "I": refunds of 30 "S", 20
            // "P" and 50 "F" sum to 50.
            return refunds.Where(a => a.TransStat != "F").Sum(a => a.OrdAmt);
        }

        /// <summary>按商户订单号查询全部退款记录。</summary>
        public virtual Task<List<PayRefundEntity>> GetRefundsByOrderNoAsync(string orderNo)
        {
            // A blank order number gives an empty list; otherwise all of the order's refunds come
            // back oldest first.
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                return Task.FromResult(new List<PayRefundEntity>());
            }
            return Orm.Select<PayRefundEntity>()
                .Where(a => a.OrderNo == orderNo && a.IsDeleted == false)
                .OrderBy(a => a.CreationTime)
                .ToListAsync();
        }

        #endregion
    }
}
