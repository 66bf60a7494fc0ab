/*
 * Takes a document's tenant, number and type inside the caller's unit of work; billTime is
 * optional and defaults to null.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using System;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 单据入医保上报队列（按需）。
    /// </summary>
    public interface IYbReportEnqueueService
    {
        int EnqueueIfNeeded(IUnitOfWork uow, string tenantId, string orderNo, OrderType orderType, DateTime? billTime = null);
    }
}
