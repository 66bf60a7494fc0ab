/*
 * Last-operation state of trace codes, in async and sync pairs that take the caller's unit of
 * work. Sync takes the order type and time to apply, while Recalc takes only the codes; every call
 * returns an int or a task of int.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 追溯码最后一次操作状态的同步与重算。
    /// </summary>
    public interface IMoncodeStatusRepositoryService
    {
        Task<int> SyncLastOperationAsync(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes, Models.Common.Enums.OrderType orderType, DateTime operationTime);

        int SyncLastOperation(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes, Models.Common.Enums.OrderType orderType, DateTime operationTime);

        Task<int> RecalcLastOperationAsync(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes);

        int RecalcLastOperation(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes);
    }
}
