/*
 * Pages through batch cost change records and applies manual cost changes to a single batch. The
 * list query filters and pages the records first, then loads goods base info only for the goods
 * codes on that page and maps each record over its goods data. The manual change runs the batch
 * update and the record insert in one transaction, so a failure in either leaves neither stored.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 批次成本价变更记录：查询与手动调价。
    /// </summary>
    public class GoodsBatchCostChangeRecordDal : BaseDal
    {
        /// <summary>
        /// 成本变更记录分页；关键字匹配商品编码/批号/单号，时间按单据时间（含两端）。
        /// </summary>
        public PageList<GoodsBatchCostChangeRecordDto> GetCostChangeList(GetCostChangeRecordListParam input)
        {
            // Goods code, batch number and order number filters are exact matches, while the
            // keyword is a substring match over the same three columns. Both time bounds are
            // inclusive, and UsePage returns the filtered total before paging.
            var records = Orm.Select<GoodsBatchCostChangeRecordEntity>().UseTenant(input)
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), x => x.GoodCode == input.GoodCode)
                .WhereIf(!string.IsNullOrWhiteSpace(input.BatchNo), x => x.BatchNo == input.BatchNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), x => x.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), x => x.GoodCode.Contains(input.Keyword)
                    || x.BatchNo.Contains(input.Keyword) || x.OrderNo.Contains(input.Keyword))
                .WhereIf(input.StartTime.HasValue, x => x.OrderTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.OrderTime <= input.EndTime.Value)
                .OrderByDescending(x => x.OrderTime)
                .UsePage(input, out var total)
                .ToList();

            // Only the codes on the current page are looked up, so the goods query stays as small
            // as the page.
            var codes = records.Select(x => x.GoodCode).Distinct().ToList();
            // An empty page skips the database call. The grouping keeps the first row when a code
            // appears more than once, so the dictionary never throws on a duplicate key.
            var goods = codes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => codes.Contains(x.GoodCode)).ToList()
                .GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.First());
            var list = records.Select(r =>
            {
                // The goods fields are mapped into the DTO first and the record is then adapted
                // onto that same DTO, so a field present in both takes the record's value. A
                // record whose goods are not found gets only the record's own fields.
                var dto = goods.TryGetValue(r.GoodCode, out var g) ? g.Adapt<GoodsBatchCostChangeRecordDto>() : new GoodsBatchCostChangeRecordDto();
                return r.Adapt(dto);
            }).ToList();
            return new PageList<GoodsBatchCostChangeRecordDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 手动变更批次成本价：更新批次成本，并以一张成本价调价单号记一条手动变更记录。
        /// </summary>
        public bool ManualChangeCost(ManualCostChangeParam input)
        {
            // All three checks throw before any database work starts. A new cost price of zero
            // passes the check, and only negative prices are rejected.
            if (input == null || string.IsNullOrWhiteSpace(input.GoodCode)) throw new Exception("无效的参数信息");
            if (input.NewCostPrice < 0) throw new Exception("成本价不能为负数");
            if (string.IsNullOrWhiteSpace(input.ChangeReason)) throw new Exception("请填写变更原因");

            Orm.Transaction(() =>
            {
                // The batch is matched on goods code, batch number and the split flag together, so
                // the whole-unit and split batches of one batch number are kept apart. A missing
                // batch throws inside the transaction, which rolls it back.
                var batch = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                    .Where(x => x.GoodCode == input.GoodCode && x.BatchNo == input.BatchNo && x.IsChaiLing == input.IsChaiLing)
                    .First() ?? throw new Exception($"未找到批次：{input.GoodCode} / {input.BatchNo}");

                Orm.Update<GoodsBatchEntity>().UseTenant(input)
                    .Set(x => x.CostPrice, input.NewCostPrice)
                    .Where(x => x.Id == batch.Id)
                    .ExecuteAffrows();

                var record = Create<GoodsBatchCostChangeRecordEntity>(input);
                record.Id = Guid.NewGuid();
                record.GoodCode = batch.GoodCode;
                record.BatchNo = batch.BatchNo;
                record.IsChaiLing = batch.IsChaiLing;
                // PreCost comes from the batch read before the update, because the in-memory
                // entity still holds the old price.
                record.PreCost = batch.CostPrice;
                record.AfterCost = input.NewCostPrice;
                record.OrderType = OrderType.TradeJiagonghetong;
                // Each manual change gets its own newly generated order number for the current
                // tenant.
                record.OrderNo = CreateOrderNo(new CreateOrdernoParam { OrderType = OrderType.TradeJiagonghetong, TenantId = input.TenantId });
                record.OrderTime = DateTime.Now;
                record.ChangeType = CostChangeType.Manual;
                record.ChangeReason = input.ChangeReason;
                record.Remark = input.Remark ?? string.Empty;
                record.OperatorId = input.CreatorId;
                record.OperatorName = input.CreatorName;
                Orm.Insert(record).ExecuteAffrows();
            });
            // Any failure surfaces as an exception, so when the method returns it always returns
            // true.
            return true;
        }
    }
}
