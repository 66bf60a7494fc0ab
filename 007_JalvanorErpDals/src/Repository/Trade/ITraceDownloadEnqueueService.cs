/*
 * Takes a document's trace code rows, with its tenant, number and type, inside the caller's unit
 * of work and returns an int count.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 单据追溯码入下载队列（按需）。
    /// </summary>
    public interface ITraceDownloadEnqueueService
    {
        int EnqueueIfNeeded(IUnitOfWork uow, string tenantId, string orderNo, OrderType orderType, IReadOnlyList<TradeMoncodeEntity> moncodes);
    }
}
