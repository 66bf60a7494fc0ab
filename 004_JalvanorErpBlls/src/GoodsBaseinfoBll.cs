/*
 * Manages goods records and the mapping between goods and trace DI codes at package levels, using
 * two DALs. GoodsTraceCodeMappingDal holds the per-level mapping rows, while GoodsBaseinfoDal
 * keeps goods data plus a comma-joined DI code column. UpsertGoodsDICodes writes the mapping first
 * and then rebuilds that column from the result. The other methods read mappings back, find the
 * goods bound to a code at a given level, or forward goods calls.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Blls
{
	public class GoodsBaseinfoBll
	{
		private readonly GoodsBaseinfoDal Dal;
		private readonly GoodsTraceCodeMappingDal MappingDal;

		public GoodsBaseinfoBll(GoodsBaseinfoDal dal, GoodsTraceCodeMappingDal mappingDal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
			MappingDal = mappingDal ?? throw new ArgumentNullException(nameof(mappingDal));
		}

		/// <summary>
		/// 批量保存商品追溯码映射
		/// </summary>
		/// <param name="tenantId">租户ID</param>
		/// <param name="goodsId">商品ID</param>
		/// <param name="items">映射项</param>
		/// <param name="replaceAll">true=全量替换,false=合并更新</param>
		public void UpsertGoodsDICodes(string tenantId, Guid goodsId, List<GoodsDICodeMappingItemDto> items, bool replaceAll)
		{
			if (string.IsNullOrWhiteSpace(tenantId))
			{
				throw new ArgumentException("租户ID不能为空", nameof(tenantId));
			}
			if (goodsId == Guid.Empty)
			{
				throw new ArgumentException("商品ID不能为空", nameof(goodsId));
			}

			// A null list is treated as empty; in replace mode that empty list goes to the DAL,
			// and the code column is written as an empty string.
			if (items == null)
			{
				items = new List<GoodsDICodeMappingItemDto>();
			}

			if (replaceAll)
			{
				MappingDal.ReplaceMappingsForGoods(tenantId, goodsId.ToString(), items);
			}
			else
			{
				MappingDal.MergeMappingsForGoods(tenantId, goodsId.ToString(), items);
			}

			// Null items and blank codes are skipped and the rest are trimmed; this sequence is
			// only evaluated when diCodeCache is built.
			IEnumerable<string> fromItems = items
				.Where(it => !string.IsNullOrWhiteSpace(it?.DICode))
				.Select(it => it.DICode.Trim());

			// In merge mode the existing column is read after the mapping write and split on
			// comma, pipe or semicolon, and its codes come before the new ones. Replace mode uses
			// only the new codes.
			IEnumerable<string> assembled = replaceAll
				? fromItems
				: (Dal.GetDICodeByGoodsId(tenantId, goodsId) ?? string.Empty)
					.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(s => s.Trim())
					.Where(s => s.Length > 0)
					.Concat(fromItems);

			// Duplicates are removed ignoring case, and at most 20 codes are kept. For example, an
			// existing "A1|b2;" merged with items " B2 " and "C3" gives A1, b2, B2, C3, and
			// "A1,b2,C3" is written.
			string diCodeCache = string.Join(",", assembled.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).Take(20));
			Dal.UpdateDICodeColumn(tenantId, goodsId, diCodeCache);
		}

		/// <summary>
		/// 查询商品追溯码映射（按层级返回）
		/// </summary>
		public List<GoodsDICodeMappingItemDto> GetDICodeMappings(string tenantId, Guid goodsId)
		{
			// GetMappingsByGoodsId takes the goods id string before the tenant id, the opposite
			// order to the Replace and Merge calls. Null codes and specs become empty strings.
			return MappingDal.GetMappingsByGoodsId(goodsId.ToString(), tenantId)
				.Select(r => new GoodsDICodeMappingItemDto
				{
					DICode = r.DICode ?? string.Empty,
					PackageLevel = r.PackageLevel,
					PackageQty = r.PackageQty,
					PackageSpec = r.PackageSpec ?? string.Empty
				})
				.ToList();
		}

		/// <summary>
		/// 查询某追溯码在指定包装层级当前绑定的商品ID（未指定层级时按 PackageLevel=1）
		/// </summary>
		public Guid? GetCurrentMappingGoodsId(string tenantId, string diCode, int packageLevel)
		{
			if (string.IsNullOrWhiteSpace(diCode))
			{
				return null;
			}

			// A level of zero or below is read as 1, so 0 and -2 both query level 1 while 3
			// queries level 3. Only the first row at that level counts.
			int level = packageLevel <= 0 ? 1 : packageLevel;
			var row = MappingDal.GetMappingsByDICode(diCode.Trim(), tenantId)
				.FirstOrDefault(x => x.PackageLevel == level);

			if (row == null || string.IsNullOrWhiteSpace(row.GoodsId))
			{
				return null;
			}

			// GoodsId is stored as a string, so a value that does not parse as a Guid also yields
			// null.
			return Guid.TryParse(row.GoodsId, out var gid) ? gid : (Guid?)null;
		}

		/// <summary>
		/// 当前商品在导出前须先清除的「其他层级」码（不含本次 exclude 的码）
		/// </summary>
		public List<GoodsDICodeMappingItemDto> GetOtherDICodesForGoods(string tenantId, Guid goodsId, string excludeDICode)
		{
			var all = GetDICodeMappings(tenantId, goodsId);
			// Both sides are trimmed and compared ignoring case. Mapped codes are never null here,
			// so a null or blank exclude drops only mappings with empty or whitespace codes.
			var exclude = (excludeDICode ?? string.Empty).Trim();
			return all.Where(m => !string.Equals(m.DICode?.Trim(), exclude, StringComparison.OrdinalIgnoreCase)).ToList();
		}

		public GoodsBaseinfoDto Create(CreateGoodBaseinfoParam input)
		{
			// Create binds to the generic BaseCommonDal<GoodsBaseinfoEntity, GoodsBaseinfoDto>
			// version and returns a DTO, while SaveGoodsBaseinfo below returns the entity.
			return ((BaseCommonDal<GoodsBaseinfoEntity, GoodsBaseinfoDto>)Dal).Create(input);
		}

		public bool Delete(BaseDeleteParam input)
		{
			return ((BaseCommonDal<GoodsBaseinfoEntity>)Dal).Delete(input);
		}

		public string CreateGoodCode(CreateGoodCodeParam input)
		{
			return Dal.CreateGoodCode(input);
		}

		public GoodsBaseinfoEntity SaveGoodsBaseinfo(CreateGoodsBaseinfoParam input)
		{
			return Dal.SaveGoodsBaseinfo(input);
		}

		public List<GoodsBaseinfoDto> UpdateGoodBaseinfoDICode(UpdateGoodBaseinfoDICodeParam input)
		{
			return Dal.UpdateGoodBaseinfoDICode(input);
		}

		public List<GoodsBaseinfoDto> UpdateGoodBaseinfoDICodeAndRemoveOther(UpdateGoodBaseinfoDICodeParam input)
		{
			return Dal.UpdateGoodBaseinfoDICodeAndRemoveOther(input);
		}

		public PageList<GoodsBaseinfoDto> GetGoodsBaseinfoListNoImage(GetGoodsBaseinfoListParam input)
		{
			return Dal.GetGoodsBaseinfoListNoImage(input);
		}

		public List<GoodsBaseinfoDto> GetGoodsBaseinfoByTraceCode(GetGoodsBaseinfoParam input)
		{
			return Dal.GetGoodsBaseinfoByTraceCode(input);
		}

		public List<GoodsBaseinfoDto> GetGoodsBaseinfoByGoodsinfo(GetGoodsBaseinfoParam input)
		{
			return Dal.GetGoodsBaseinfoByGoodsinfo(input);
		}

		public List<GoodsBaseinfoDto> GetGoodsBaseinfoByAprvno(GetGoodsBaseinfoParam input)
		{
			return Dal.GetGoodsBaseinfoByAprvno(input);
		}
	}
}
