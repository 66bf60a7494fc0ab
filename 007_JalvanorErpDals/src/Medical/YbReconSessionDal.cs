/*
 * Stores and reads reconciliation session records through the shared FreeSql instance. InsertBatch
 * writes the whole list in one insert and returns the affected rows, or returns 0 without querying
 * when the list is null or empty. ListByTimeWindow returns sessions created within an inclusive
 * window, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.YiBao;

namespace Jalvanor.Erp.Dals.Medical
{
    public class YbReconSessionDal
    {
        public int InsertBatch(List<YbReconSessionEntity> sessions)
        {
            if (sessions == null || sessions.Count == 0) return 0;
            return OrmDb.Instance.Fsql.Insert(sessions).ExecuteAffrows();
        }

        public List<YbReconSessionEntity> ListByTimeWindow(DateTime fromTime, DateTime toTime)
        {
            return OrmDb.Instance.Fsql.Select<YbReconSessionEntity>()
                .Where(x => x.CreationTime >= fromTime && x.CreationTime <= toTime)
                .OrderByDescending(x => x.CreationTime)
                .ToList();
        }
    }
}
