/*
 * Queues one pending upload row for each report type that YbReportMapping assigns to an order
 * type, under the caller's unit of work. Report types already queued for the same bill code are
 * skipped, and the method returns the number of rows inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    public class YbReportEnqueueService : IYbReportEnqueueService
    {
        public int EnqueueIfNeeded(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType orderType,
            DateTime? billTime)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            // Only the bill number is required; no tenant takes part in the lookup or the rows.
            if (string.IsNullOrWhiteSpace(orderNo)) return 0;

            var reportTypes = YbReportMapping.Get(orderType);
            if (reportTypes == null || reportTypes.Count == 0) return 0;

            // 幂等：已有同单据号+同报表类型队列记录则不重复
            List<YbReportType> existing;
            // If reading the existing rows throws, the exception is swallowed and the list is
            // treated as empty, so every mapped report type is queued.
            try
            {
                existing = uow.Orm.Select<YbUploadQueueEntity>()
                    .Where(q => q.BillCode == orderNo)
                    .ToList(q => q.ReportType);
            }
            catch
            {
                existing = new List<YbReportType>();
            }

            var bt = billTime ?? DateTime.Now;
            // For example, a mapping with two report types, one of them already queued for this
            // bill, leaves one record. If both are already queued, 0 is returned before any
            // insert.
            var records = reportTypes
                .Where(rt => !existing.Contains(rt))
                .Select(rt => new YbUploadQueueEntity
                {
                    AreaCode = "HLJ",
                    OrderType = orderType,
                    ReportType = rt,
                    BillCode = orderNo,
                    BillTime = bt,
                    UploadStatus = "pending",
                    RetryCount = 0
                })
                .ToList();

            if (records.Count == 0) return 0;

            uow.Orm.Insert(records)
                .WithTransaction(uow.GetOrBeginTransaction(true))
                .ExecuteAffrows();

            return records.Count;
        }
    }
}
