/*
 * Offers download and add methods for goods, batches, stores, sales, sale payments and returns.
 * None of them reads its argument or reaches a data layer: each returns a new, empty list of its
 * element type. Callers therefore get zero items from every method here, whatever they pass in.
 */
using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	public class DataServiceBll
	{
		public List<GoodsBaseinfoEntity> DownloadGoods()
		{
			return new List<GoodsBaseinfoEntity>();
		}

		public List<GoodsBatchEntity> DownloadBatch()
		{
			return new List<GoodsBatchEntity>();
		}

		public List<StoreInformation> DownloadStore()
		{
			return new List<StoreInformation>();
		}

		public List<TradeSaleMainEntity> AddSaleMainList(List<TradeSaleMainEntity> input)
		{
			return new List<TradeSaleMainEntity>();
		}

		public List<TradeSaleListEntity> AddSaleList(List<TradeSaleListEntity> input)
		{
			return new List<TradeSaleListEntity>();
		}

		public List<TradeSaleMainPaymentEntity> AddSalePay(List<TradeSaleMainPaymentEntity> input)
		{
			return new List<TradeSaleMainPaymentEntity>();
		}

		public List<TradeRtninMainEntity> AddRtninMainList(List<TradeRtninMainEntity> input)
		{
			return new List<TradeRtninMainEntity>();
		}

		public List<TradeRtninListEntity> AddRtninList(List<TradeRtninListEntity> input)
		{
			return new List<TradeRtninListEntity>();
		}
	}
}
