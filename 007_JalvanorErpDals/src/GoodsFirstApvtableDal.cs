/*
 * Lists goods for first-operation approval and saves the approval table for a goods item. The list
 * pages over goods, not approval tables, so goods without a table still appear. Each goods row
 * then has its newest non-deleted approval table mapped over it. Saving keeps one table per goods
 * code by overwriting any existing one. It also sets the goods item's registered flag from the
 * four audit results in the same transaction.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 商品首营审批表
    /// </summary>
    public class GoodsFirstApvtableDal : BaseCommonDal<GoodsFirstApvtableEntity, GoodsFirstApvtableDto>
    {
        /// <summary>
        /// 商品首营列表：每个商品一行，带其首营审批表内容。关键字匹配编码/名称/助记码/批准文号，
        /// 默认仅药品（西药、中成药、中药饮片、中草药），时间按商品建档时间。
        /// </summary>
        public PageList<GoodsFirstApvtableDto> GetGoodsFirstApvtableList(GetGoodsFirstApvtableParam input)
        {
            // Used only when no explicit goods type is given and IsYaoPinOnly is set. An explicit
            // type overrides this default.
            var drugTypes = new[] { GoodsType.XiYao, GoodsType.ZhongChengYao, GoodsType.ZhongYaoYinPian, GoodsType.ZhongCaoYao };
            var goods = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.GoodCode.Contains(input.Keyword) || x.GoodName.Contains(input.Keyword)
                    || x.DoCode.Contains(input.Keyword) || x.Aprvno.Contains(input.Keyword))
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), x => x.GoodCode == input.GoodCode)
                .WhereIf(input.GoodType.HasValue, x => x.GoodType == input.GoodType.Value)
                .WhereIf(!input.GoodType.HasValue && input.IsYaoPinOnly, x => drugTypes.Contains(x.GoodType))
                .WhereIf(input.StartTime.HasValue, x => x.CreationTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.CreationTime <= input.EndTime.Value)
                .OrderByDescending(x => x.CreationTime)
                .UsePage(input, out var total)
                .ToList();

            // Holds only this page's codes, so the approval lookup is limited to the page.
            var codes = goods.Select(x => x.GoodCode).ToList();
            // When a goods code has several approval tables, the newest by creation time is used.
            var apvs = codes.Count == 0 ? new System.Collections.Generic.Dictionary<string, GoodsFirstApvtableEntity>()
                : Orm.Select<GoodsFirstApvtableEntity>().UseTenant(input)
                    .Where(x => codes.Contains(x.GoodCode) && x.IsDeleted == false).ToList()
                    .GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.CreationTime).First());
            var list = goods.Select(g =>
            {
                // Goods fields are mapped first, and the approval table then overwrites any fields
                // it shares.
                var dto = g.Adapt<GoodsFirstApvtableDto>();
                if (apvs.TryGetValue(g.GoodCode, out var apv))
                {
                    apv.Adapt(dto);
                    dto.Id = g.Id; // the row stands for the goods item (the approval page opens it by goods id)
                }
                return dto;
            }).ToList();
            return new PageList<GoodsFirstApvtableDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 某商品的首营审批表；没有时为 null。
        /// </summary>
        public GoodsFirstApvtableDto GetGoodsFirstApvtableByGoodCode(GetGoodsFirstApvtableParam input)
        {
            // Returns the newest non-deleted table, or null when the goods item has none.
            return Orm.Select<GoodsFirstApvtableEntity>().UseTenant(input)
                .Where(x => x.GoodCode == input.GoodCode && x.IsDeleted == false)
                .OrderByDescending(x => x.CreationTime)
                .ToOne<GoodsFirstApvtableDto>();
        }

        /// <summary>
        /// 保存首营审批表：同一商品已有表时整表覆盖，否则新增；业务、质量、质量信誉、负责人四级审批均通过时
        /// 商品记为已首营登记。
        /// </summary>
        public override GoodsFirstApvtableDto Create(BaseParam<GoodsFirstApvtableDto> input)
        {
            // A null input or model and a blank goods code both throw before any write.
            var model = input?.Model ?? throw new Exception("无效的参数信息");
            if (string.IsNullOrWhiteSpace(model.GoodCode)) throw new Exception("商品编码不能为空");
            var entity = model.Adapt<GoodsFirstApvtableEntity>();
            // All four audit flags must be true. Any single false value stores false on the goods
            // item when it is saved.
            var registered = entity.IsBusinessAuditSuccess && entity.IsQualityAuditSuccess
                             && entity.IsQualityCreditAuditSuccess && entity.IsManagerAuditSuccess;
            Orm.Transaction(() =>
            {
                // An existing table is found by goods code. When none exists, the id read here is
                // Guid.Empty and the insert branch runs.
                var existingId = Orm.Select<GoodsFirstApvtableEntity>().UseTenant(input)
                    .Where(x => x.GoodCode == entity.GoodCode && x.IsDeleted == false)
                    .ToOne(x => x.Id);
                entity.TenantId = input.TenantId;
                if (existingId != Guid.Empty)
                {
                    entity.Id = existingId;
                    entity.LastModifierId = input.CreatorId;
                    // The whole entity overwrites the stored row except the creation columns, so
                    // the first creator and creation time are kept.
                    Orm.Update<GoodsFirstApvtableEntity>().UseTenant(input).SetSource(entity)
                        .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.CreatorName })
                        .ExecuteAffrows();
                }
                else
                {
                    entity.Id = Guid.NewGuid();
                    entity.CreatorId = input.CreatorId;
                    entity.CreatorName = input.CreatorName;
                    entity.CreationTime = DateTime.Now;
                    entity.OrderType = OrderType.SYSP;
                    // A table sent without an order time or order number gets the current time and
                    // a newly generated number.
                    if (entity.OrderTime == DateTime.MinValue) entity.OrderTime = DateTime.Now;
                    if (string.IsNullOrWhiteSpace(entity.OrderNo))
                        entity.OrderNo = CreateOrderNo(new CreateOrdernoParam { OrderType = OrderType.SYSP, TenantId = input.TenantId });
                    Orm.Insert(entity).ExecuteAffrows();
                }
                // Runs on every save, so the flag can be cleared as well as set.
                Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                    .Set(x => x.IsFirstApvRegistered, registered)
                    .Where(x => x.GoodCode == entity.GoodCode)
                    .ExecuteAffrows();
            });
            // Returns the saved entity, including the id and order number filled in above.
            return entity.Adapt<GoodsFirstApvtableDto>();
        }
    }
}
