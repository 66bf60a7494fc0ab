/*
 * Returns paged quantity-change records for goods batch numbers by forwarding the query parameter
 * to GoodsBatchRecordDal. The only check is a null test on the DAL at construction.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class GoodsBatchRecordBll
	{
		private readonly GoodsBatchRecordDal Dal;

		public GoodsBatchRecordBll(GoodsBatchRecordDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		/// <summary>
		/// 获取商品批号数量变更记录明细
		/// </summary>
		public PageList<GoodsBatchRecordDto> GetGoodsBatchChangeRecordList(GetGoodsBatchRecordParam input)
		{
			return Dal.GetGoodsBatchChangeRecordList(input);
		}
	}
}
