/*
 * Handles sales through TradeSaleDal: verifying and creating a sale, and paging
 * prescription-for-sale records, sale headers, sale details and sale search info. CreateSaleInfo
 * runs the Dal's verification first and creates the sale only when it passes. On failure it
 * returns the caller's own SaleInfo marked unsuccessful instead of throwing.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class SaleBll
    {
        private readonly TradeSaleDal Dal;
        private readonly GoodsBatchDal BatchDal;
        /// <summary>
        /// Both Dals are null-checked in parameter order, so if both are null the exception names
        /// "dal".
        /// </summary>
        public SaleBll(TradeSaleDal dal, GoodsBatchDal batchDal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); BatchDal = batchDal ?? throw new ArgumentNullException(nameof(batchDal)); }
        /// <summary>
        /// The same check CreateSaleInfo runs first, exposed so callers can validate a sale without
        /// creating it.
        /// </summary>
        public bool VerifySaleInfo(Models.Params.CreateSaleinfoParam input)
        {
            return Dal.VerifySaleInfo(input);
        }
        public SaleInfoDto CreateSaleInfo(Models.Params.CreateSaleinfoParam input)
        {
            if (!Dal.VerifySaleInfo(input))
            {
                // Failure is reported through the IsSuccessed flag on the input object itself,
                // which is changed in place and handed back; callers must read that flag rather
                // than expect an exception.
                input.SaleInfo.IsSuccessed = false;
                return input.SaleInfo;
            }
            // Reached only after verification passed; the DTO returned here comes from the Dal,
            // not from input.SaleInfo.
            return Dal.CreateSaleInfo(input);
        }
        public PageList<RcpforsaleDto> GetRcpforsaleList(GetRcpforsaleParam input)
        {
            return Dal.GetRcpforsaleList(input);
        }
        public PageList<SaleMainDto> GetSaleMainList(BaseGetParam input)
        {
            return Dal.GetSaleMainList(input);
        }
        public PageList<SaleListDto> GetSaleDetailList(BaseGetOrderDetailParam input)
        {
            return Dal.GetSaleDetailList(input);
        }
        public PageList<SaleSearchInfoDto> GetSaleinfoList(BaseGetParam input)
        {
            return Dal.GetSaleinfoList(input);
        }
    }
}
