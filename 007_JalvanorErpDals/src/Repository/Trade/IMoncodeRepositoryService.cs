/*
 * Calls for a document's trace code rows, each taking the caller's FreeSql unit of work: save in
 * async and sync forms with MoncodeSaveOptions, an audit status update and a delete keyed by
 * tenant and order number, and an append of downloaded child codes.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 追溯码流水的保存、审核状态同步与删除。
    /// </summary>
    public interface IMoncodeRepositoryService
    {
        Task SaveAsync(IUnitOfWork uow, IReadOnlyList<TradeMoncodeEntity> moncodes, MoncodeSaveOptions options);

        void Save(IUnitOfWork uow, IReadOnlyList<TradeMoncodeEntity> moncodes, MoncodeSaveOptions options);

        void UpdateAuditStatus(IUnitOfWork uow, string tenantId, string orderNo, OrderType orderType, AuditStatus status);

        Task DeleteByOrderAsync(IUnitOfWork uow, string tenantId, string orderNo, OrderType? orderType = null);

        Task<int> AppendDownloadedChildCodesAsync(IUnitOfWork uow, string tenantId, string orderNo, DateTime operationTime, IReadOnlyList<TradeMoncodeEntity> childMoncodes);
    }
}
