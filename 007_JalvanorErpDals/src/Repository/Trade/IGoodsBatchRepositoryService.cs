/*
 * One synchronous call that takes the caller's unit of work, a document's main entity and one of
 * its detail lines, plus the order type and audit status to record the line under.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 单据明细写入商品批次流水。
    /// </summary>
    public interface IGoodsBatchRepositoryService
    {
        /// <summary>
        /// Each call handles one line; TradeBuyinDal.AuditCore loops over an order's lines in Index
        /// order.
        /// </summary>
        void CreateGoodsBatchRecord<TOrderMainEntity, TOrderDetailEntity>(IUnitOfWork uow, BaseParam input, TOrderMainEntity main, TOrderDetailEntity detail, OrderType odtype, AuditStatus auditstatus)
            where TOrderMainEntity : BaseTradeMainEntity
            where TOrderDetailEntity : BaseEntity, ITradeGoodsBatchDetail;
    }
}
