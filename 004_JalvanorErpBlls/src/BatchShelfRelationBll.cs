/*
 * Manages links between goods batches and warehouse shelves by forwarding to
 * BatchShelfRelationDal. Most calls take a BaseGetParam together with a goods code and batch
 * number to scope the lookup. A relation can be read, inserted, updated, saved or deleted, and
 * marked as primary. Shelves can also be looked up from the goods record alone or resolved from
 * both sources in one call.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
	public class BatchShelfRelationBll
	{
		private readonly BatchShelfRelationDal Dal;

		public BatchShelfRelationBll(BatchShelfRelationDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public PageList<BatchShelfRelationDto> GetBatchShelfList(GetBatchShelfListParam input)
		{
			return Dal.GetBatchShelfList(input);
		}

		/// <summary>
		/// Returns every relation for the goods code and batch number, while GetPrimaryShelf below
		/// returns a single DTO for the same pair.
		/// </summary>
		public List<BatchShelfRelationDto> GetByGoodAndBatch(BaseGetParam input, string goodCode, string batchNo)
		{
			return Dal.GetByGoodAndBatch(input, goodCode, batchNo);
		}

		public BatchShelfRelationDto GetPrimaryShelf(BaseGetParam input, string goodCode, string batchNo)
		{
			return Dal.GetPrimaryShelf(input, goodCode, batchNo);
		}

		/// <summary>
		/// 按商品编码取商品档案默认货位（倒序第一条，不依赖 BatchString）
		/// </summary>
		public WarehouseShelfDto GetGoodsDefaultShelf(BaseGetParam input, string goodCode)
		{
			return Dal.GetGoodsDefaultShelf(input, goodCode);
		}

		/// <summary>
		/// 优先返回批号绑定的主货位；没有则返回商品档案默认货位。
		/// </summary>
		public WarehouseShelfDto ResolveShelf(BaseGetParam input, string goodCode, string batchNo)
		{
			return Dal.ResolveShelf(input, goodCode, batchNo);
		}

		public BatchShelfRelationEntity GetById(BaseGetParam input, Guid id)
		{
			return Dal.GetById(input, id);
		}

		/// <summary>
		/// Insert, Update and Delete pass the DAL's int result back unchanged, while SaveOrUpdate
		/// and SetPrimary return nothing.
		/// </summary>
		public int Insert(BatchShelfRelationEntity entity)
		{
			return Dal.Insert(entity);
		}

		public int Update(BatchShelfRelationEntity entity)
		{
			return Dal.Update(entity);
		}

		public void SaveOrUpdate(BatchShelfRelationEntity entity)
		{
			Dal.SaveOrUpdate(entity);
		}

		public int Delete(BaseGetParam input, Guid id)
		{
			return Dal.Delete(input, id);
		}

		public void SetPrimary(BaseGetParam input, string goodCode, string batchNo, Guid shelfRelationId)
		{
			Dal.SetPrimary(input, goodCode, batchNo, shelfRelationId);
		}
	}
}
