/*
 * Forwards stock change detail records to StockChangeDetailDal. It creates and deletes them and
 * runs two paged queries that return the same StockChangeDetailDto shape.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Blls
{
    public class StockChangeDetailBll
    {
        private readonly Dals.StockChangeDetailDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public StockChangeDetailBll(Dals.StockChangeDetailDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public StockChangeDetailDto Create(CreateStockChangeDetailParam input)
            => Dal.Create(input);

        public bool Delete(BaseDeleteParam input)
            => Dal.Delete(input);

        public PageList<StockChangeDetailDto> GetStockChangeDetailList(BaseGetParam input)
            => Dal.GetStockChangeDetailList(input);

        /// <summary>
        /// Takes the same BaseGetParam and returns the same DTO as GetStockChangeDetailList; which
        /// rows count as loss disposal is decided by the Dal's query.
        /// </summary>
        public PageList<StockChangeDetailDto> GetLossDisposalList(BaseGetParam input)
            => Dal.GetLossDisposalList(input);
    }
}
