/*
 * Answers goods batch queries through GoodsBatchDal. These cover full batch lists, expiry and
 * near-expiry warnings, the Max and Min stock warnings, GSP monitoring lists, batch record
 * subtotals and batch status updates. Every list query returns a page; the two stock warnings page
 * goods DTOs rather than batch DTOs.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class GoodsBatchBll
	{
		private readonly GoodsBatchDal Dal;

		public GoodsBatchBll(GoodsBatchDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		/// <summary>
		/// 所有商品批次信息
		/// </summary>
		public PageList<GoodsBatchDto> GetGoodsBatchList(GetGoodsBatchinfoListParam input)
		{
			return Dal.GetGoodsBatchList(input);
		}

		/// <summary>
		/// 返回到期预警批次信息
		/// </summary>
		public PageList<GoodsBatchDto> GetGoodsBatchListForWaringExpire(GetGoodsBatchinfoListParam input)
		{
			return Dal.GetGoodsBatchListForWaringExpire(input);
		}

		/// <summary>
		/// 返回近效预警批次信息
		/// </summary>
		public PageList<GoodsBatchDto> GetGoodsBatchListForWaringNear(GetGoodsBatchinfoListParam input)
		{
			return Dal.GetGoodsBatchListForWaringNear(input);
		}

		public PageList<GoodsBaseinfoDto> GetGoodsStockWaringMax(GetGoodsBatchinfoListParam input)
		{
			return Dal.GetGoodsStockWaringMax(input);
		}

		public PageList<GoodsBaseinfoDto> GetGoodsStockWaringMin(GetGoodsBatchinfoListParam input)
		{
			return Dal.GetGoodsStockWaringMin(input);
		}

		/// <summary>
		/// 返回GSP批次信息  (进销存监控模块)
		/// </summary>
		public PageList<GoodsBatchDto> GetGoodsBatchListForGspMt(GetGoodsBatchinfoLisForGspMttParam input)
		{
			return Dal.GetGoodsBatchListForGspMt(input);
		}

		/// <summary>
		/// includeZeroChange defaults to false and is passed on unchanged to the DAL.
		/// </summary>
		public PageList<GoodsBatchRecordSubtotalDto> GetGoodBatchRecordSubtotal(BaseGetParam input, bool includeZeroChange = false)
		{
			return Dal.GetGoodBatchRecordSubtotal(input, includeZeroChange);
		}

		/// <summary>
		/// This is the only virtual member here, so a derived class can replace the status update
		/// while the query methods cannot be overridden.
		/// </summary>
		public virtual bool UpdateGoodBatchStatus(UpdateBatchStatusParam input)
		{
			return Dal.UpdateGoodBatchStatus(input);
		}
	}
}
