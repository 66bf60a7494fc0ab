using FreeSql;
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
    /// 药品养护单（主表 + 明细）
    /// </summary>
    public class GspMtOrderDal : BaseCommonDal<GspMtmainEntity, GspMtmainDto>
    {
        /// <summary>
        /// Saves the main record and its lines in one transaction. The edit page saves through
        /// this too, so an order number already stored is replaced: its main row and lines are
        /// removed first. Lines take the order number and tenant of the main record.
        /// </summary>
        public GspMtmainDto Create(CreateGspMtOrderParam input)
        {
            var main = input.Model.Adapt<GspMtmainEntity>();
            var entity = this.Create<GspMtmainEntity>(input);
            main.TenantId = entity.TenantId;
            main.CreatorId = entity.CreatorId;
            main.CreatorName = entity.CreatorName;
            main.CreationTime = entity.CreationTime;
            main.LastModifierId = entity.LastModifierId;
            if (main.Id == Guid.Empty) main.Id = Guid.NewGuid();

            var details = (input.Details ?? new()).Select((d, i) =>
            {
                var e = d.Adapt<GspMtlistEntity>();
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                e.TenantId = main.TenantId;
                e.CreatorId = main.CreatorId;
                e.CreatorName = main.CreatorName;
                e.CreationTime = main.CreationTime;
                e.OrderNo = main.OrderNo;
                e.Index = i + 1;
                return e;
            }).ToList();

            using (var uow = Orm.CreateUnitOfWork())
            {
                uow.Orm.Delete<GspMtlistEntity>().UseTenant(input).Where(x => x.OrderNo == main.OrderNo).ExecuteAffrows();
                uow.Orm.Delete<GspMtmainEntity>().UseTenant(input).Where(x => x.OrderNo == main.OrderNo || x.Id == main.Id).ExecuteAffrows();
                uow.Orm.Insert(main).ExecuteAffrows();
                if (details.Count > 0)
                {
                    uow.Orm.Insert(details).ExecuteAffrows();
                }
                uow.Commit();
            }
            var result = main.Adapt<GspMtmainDto>();
            result.Details = details.Adapt<System.Collections.Generic.List<GspMtlistDto>>();
            return result;
        }

        /// <summary>
        /// Removes the order with its lines; true when the main record was found.
        /// </summary>
        public override bool Delete(BaseDeleteParam input)
        {
            var main = Orm.Select<GspMtmainEntity>().UseTenant(input).Where(x => x.Id == input.Id).ToOne();
            if (main == null) return false;
            using (var uow = Orm.CreateUnitOfWork())
            {
                uow.Orm.Delete<GspMtlistEntity>().UseTenant(input).Where(x => x.OrderNo == main.OrderNo).ExecuteAffrows();
                uow.Orm.Delete<GspMtmainEntity>().UseTenant(input).Where(x => x.Id == main.Id).ExecuteAffrows();
                uow.Commit();
            }
            return true;
        }

        /// <summary>
        /// Main records only, newest first; the keyword matches order number or remark, the dates
        /// bound OrderTime inclusively.
        /// </summary>
        public PageList<GspMtmainDto> GetGspMtmainList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspMtmainEntity>().UseTenant(input).Where(x => x.IsDeleted == false)
                .WhereIf(input.StartTime.HasValue, x => x.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime.HasValue, x => x.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.OrderNo.Contains(input.Keyword) || x.Remark.Contains(input.Keyword))
                .UsePage(input, out totalCount)
                .UseOrderByDescendingDefault(x => x.OrderTime);
            return new PageList<GspMtmainDto>(exp.ToList<GspMtmainDto>(), input) { TotalCount = totalCount };
        }

        /// <summary>
        /// Lines of one order (or of all orders when no number is given), in line order, with the
        /// goods' name, spec, factory and unit read from the goods record.
        /// </summary>
        public PageList<GspMtlistDto> GetGspMtlistList(BaseGetOrderDetailParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspMtlistEntity>().UseTenant(input)
                .From<GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, g) => d.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), (d, g) => d.GoodCode == input.GoodCode)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), (d, g) => d.GoodCode.Contains(input.Keyword) || g.GoodName.Contains(input.Keyword) || d.BatchNo.Contains(input.Keyword))
                .UsePage(input, out totalCount)
                .OrderBy((d, g) => d.Index);
            var list = exp.ToList((d, g) => new GspMtlistDto
            {
                Id = d.Id, TenantId = d.TenantId, CreatorId = d.CreatorId, CreatorName = d.CreatorName, CreationTime = d.CreationTime,
                OrderNo = d.OrderNo, GoodCode = d.GoodCode, TradingUnit = d.TradingUnit, BatchNo = d.BatchNo, MftDate = d.MftDate, UsefulDate = d.UsefulDate,
                IsChaiLing = d.IsChaiLing, Quantity = d.Quantity, Price = d.Price, TotalAmt = d.TotalAmt, CostPrice = d.CostPrice, MftDateEx = d.MftDateEx,
                UsefulDateEx = d.UsefulDateEx, SupplierId = d.SupplierId, Index = d.Index, StockQuantity = d.StockQuantity, FaceQlty = d.FaceQlty,
                PackCase = d.PackCase, Quality = d.Quality, Result = d.Result, Solution = d.Solution, MTStyle = d.MTStyle, MTUseful = d.MTUseful,
                LastMTDate = d.LastMTDate, MTDate = d.MTDate, Remark = d.Remark,
                GoodName = g.GoodName, Factory = g.Factory, Spec = g.Spec, PackageSpec = g.PackageSpec, GoodsUnit = g.Unit
            });
            return new PageList<GspMtlistDto>(list, input) { TotalCount = totalCount };
        }
    }
}
