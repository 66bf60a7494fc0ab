/*
 * One generic audit call for any main document entity that has audit fields; it takes the caller's
 * FreeSql unit of work and the target AuditStatus.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 单据审核状态与审核日志的写入。
    /// </summary>
    public interface IAuditLogRepository
    {
        void Audit<TEntity>(FreeSql.IUnitOfWork uow, BaseParam input, TEntity order, AuditStatus auditStatus) where TEntity : BaseTradeMainWithAuditEntity, new();
    }
}
