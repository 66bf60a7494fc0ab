/*
 * Lists, reads and creates goods first-operation approval records by passing each request straight
 * to the data-access object given to the constructor. It holds no other state.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// 商品首营审批表
    /// </summary>
    public class GoodsFirstApvtableBll
    {
        private readonly GoodsFirstApvtableDal Dal;
        public GoodsFirstApvtableBll(GoodsFirstApvtableDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));
        public PageList<GoodsFirstApvtableDto> GetGoodsFirstApvtableList(GetGoodsFirstApvtableParam input)
        {
            return Dal.GetGoodsFirstApvtableList(input);
        }

        /// <summary>
        /// The single-record lookup takes the same parameter type as the list query, and `input` is
        /// forwarded to the data layer as it is.
        /// </summary>
        public GoodsFirstApvtableDto GetGoodsFirstApvtableByGoodCode(GetGoodsFirstApvtableParam input)
        {
            return Dal.GetGoodsFirstApvtableByGoodCode(input);
        }

        public GoodsFirstApvtableDto Create(BaseParam<GoodsFirstApvtableDto> input)
        {
            return Dal.Create(input);
        }
    }
}
