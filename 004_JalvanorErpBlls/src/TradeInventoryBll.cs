/*
 * Forwards inventory-count orders to TradeInventoryDal. It pages headers and details, saves a
 * header, audits and deletes. SaveInventoryMain maps to the Dal's CreateInventoryMain, and the
 * save, audit and delete calls return the Dal's result unchanged.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
namespace Jalvanor.Erp.Blls
{
    public class TradeInventoryBll
    {
        private readonly Dals.TradeInventoryDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public TradeInventoryBll(Dals.TradeInventoryDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        /// <summary>
        /// Header and detail lists both take BaseGetOrderMainParam, so the same filter object can
        /// drive either query.
        /// </summary>
        public PageList<InventoryMainDto> GetInventoryMainList(BaseGetOrderMainParam input)
            => Dal.GetInventoryMainList(input);

        /// <summary>
        /// 保存盘点主单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public InventoryMainDto SaveInventoryMain(CreateInventoryParam input)
            => Dal.CreateInventoryMain(input);

        /// <summary>
        /// Pages count lines; which rows belong to which count is decided by the Dal from the
        /// BaseGetOrderMainParam passed in.
        /// </summary>
        public PageList<InventoryDetailDto> GetInventoryDetailList(BaseGetOrderMainParam input)
            => Dal.GetInventoryDetailList(input);

        /// <summary>
        /// 盘点单审核
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public InventoryInfoDto AuditInventoryMain(AuditInventoryParam input)
            => Dal.AuditInventoryMain(input);

        /// <summary>
        /// Returns the Dal's bool result as-is; no check on the count's state is made in this layer
        /// before the call.
        /// </summary>
        public bool DeleteInventoryMain(BaseDeleteParam input)
            => Dal.DeleteInventoryMain(input);
    }
}
