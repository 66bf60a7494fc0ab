/*
 * Stores batches of Top billing entities through TaoBaoDal: one list of in/out reconciliation
 * records and one list of shelf-return detail records. Each method returns the Dal's success flag.
 */
using Jalvanor.Erp.Models.Top;
using System.Collections.Generic;
using Jalvanor.Erp.Dals;
using System;


namespace Jalvanor.Erp.Blls
{
    public class TaoBaoBll
    {
        private readonly TaoBaoDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public TaoBaoBll(TaoBaoDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        //存储新增的进出货对账管理
        public bool InsertTopBillChkInOutDoDomainList(List<TopBillChkInOutDoDomainEntity> list)
        {
            // The whole list goes to the Dal in one call; how null or empty lists are treated is
            // up to the Dal.
            return Dal.InsertTopBillChkInOutDoDomainList(list);
        }


        //存储新增的上架退货明细表
        public bool InsertTopBillUpOutDetailDoDomainList(List<TopBillUpOutDetailDoDomainEntity> list)
        {
            return Dal.InsertTopBillUpOutDetailDoDomainList(list);
        }

    }
}
