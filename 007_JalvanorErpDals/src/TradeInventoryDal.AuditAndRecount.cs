/*
 * Audits a stock-count order and recounts its batch stock, with every query scoped to the caller's
 * tenant. AuditInventoryAsync validates the request, checks that the stored order is still pending
 * and records the audit through AuditRepo. On a pass it also writes batch records for adjusted
 * lines, stamps the last-check time on those batches and thaws the order's snapshot, then re-reads
 * main and details as DTOs. RecountActual loads an order that has not passed and its details.
 * Inside WrapUowAsync's transaction it rewrites batch stock per detail, queues journal updates for
 * each touched batch, repoints child details' father codes and resets detail and main statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Exceptions;
using Jalvanor.Erp.Models.Common.Interfaces.SqlFunc;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Dals;

public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
{
    /// <summary>
    /// All validation happens before any database read, so a bad request throws before anything is
    /// written; the returned DTO is re-read from the database rather than built from input.
    /// </summary>
    public async Task<InventoryInfoDto> AuditInventoryAsync(AuditInventoryParam input)
    {
        #region Param Validate

        if (input == null)
            throw new ArgumentNullException(nameof(input), "审核参数不能为空");
        // The null-conditional also covers a missing Info, which therefore fails with the
        // main-order message.
        if (input.Info?.Main == null)
            throw new Exception("记录商品进出记录失败！无效的主单信息！");
        if (input.Info?.Details == null)
            throw new Exception("记录商品进出记录失败！无效的明细信息！");        
        // The auditor is checked on the incoming main order, not on the stored one.
        if (input.Info.Main.AuditorId == null)
            throw new Exception("记录商品进出记录失败！无效的审核人信息！");
        // Only Pass and Reject are accepted; any other status, including a reverse audit, is
        // refused here.
        if (input.AuditStatus != AuditStatus.Pass && input.AuditStatus != AuditStatus.Reject)
            throw new Exception("无效的审核状态。盘点单审核仅支持 通过 / 拒绝，不支持反审核。");

        var tenantId = input.TenantId;
        // orderNo comes from the input and drives the thaw and the detail reload, while the stored
        // order is matched by Id, so both must describe the same order.
        var orderNo = input.Info.Main.OrderNo;
		 
		#endregion Param Validate
		
		  #region ExitsMain
		
		var main_old = await FirstAsync(it => it.TenantId == tenantId &&
                                              it.Id == input.Info.Main.Id);

        if (main_old == null)
            throw new Exception($"记录商品进出记录失败！没有查询到相关的单据信息！");
        // Only a Pending order may be audited; once passed or rejected the result is final.
        if (main_old.AuditStatus != AuditStatus.Pending)
            throw new Exception("该盘点单已审核，审核结果不可更改。如需修正请重开一张盘点单纠正。");
		
		#endregion ExitsMain
		
        var uow = Uow.FreeSqlUnitOfWork;
        // The entity handed to the repositories is mapped from the incoming main order, not from
        // main_old.
        var main = MapToMainEntity(input.Info.Main);


        #region 审核

        // The audit is recorded for both Pass and Reject; everything after this is Pass-only.
        AuditRepo.Audit(uow,
            input,
            main,
            input.AuditStatus);

        #endregion 审核

        #region 生成商品批次

        if (input.AuditStatus == AuditStatus.Pass)
        {
            // With no details, batch records and check stamps are skipped but the thaw below still
            // runs.
            if (input.Info.Details.Count > 0)
            {
                //-- 盘点单只记录 “调盈 / 调亏” 行进批次台账；
                //-- PendingAdjust 是 盘点当下批次数量 ≠ 账面 的差异中间态，会在终态时被置 0，不进台账。
                foreach (var detail in input.Info.Details)
                {
                    // CreateGoodsBatchRecord is called once per qualifying detail row, so two rows
                    // for the same batch each produce a record.
                    if(detail.CountStatus!=CountStatus.PendingAdjust && detail.CountStatus != CountStatus.Normal)
                    {
                        GoodsBatchRepo.CreateGoodsBatchRecord(uow,
                            input,
                            main,
                            MapToDetailEntity(detail),
                            OrderType.InventoryCert,
                            input.AuditStatus);
                    }                    
                }
                // One timestamp is taken so every touched batch gets the same last-check time.
                var dtNow = DateTime.Now;
                // Same filter as the loop above, reduced to distinct (goods code, batch, split
                // flag) keys; a null BatchNo becomes an empty string, so it matches batches stored
                // with an empty batch number. Two lines for code A, batch X, not split, give one
                // key and one update.
                var batchKeys = input.Info.Details
                    .Where(d => d.CountStatus != CountStatus.PendingAdjust && d.CountStatus != CountStatus.Normal)
                    .Select(d => new { d.GoodCode, BatchNo = d.BatchNo ?? string.Empty, d.IsChaiLing })
                    .Distinct()
                    .ToList();

                foreach (var bk in batchKeys)
                {
                    // Updates every tenant batch row matching the key, not a single row.
                    await uow.Orm.Update<GoodsBatchEntity>()
                         .UseTenant(input)
                         .Set(b => b.LatelyChkTime, dtNow)
                         .Where(b => b.GoodCode == bk.GoodCode && b.BatchNo == bk.BatchNo && b.IsChaiLing == bk.IsChaiLing)
                         .ExecuteAffrowsAsync();   
                }
              
            }

            #region 如果批准，解冻商品批次

            // The snapshot is thawed only on a pass, after the batch writes.
            await SnapshotRepo.ThawAsync(orderNo, input);

            #endregion
        }
       
        #endregion

        #region Service
        // Main is re-read by Id and projected straight to the DTO, through Orm rather than
        // uow.Orm.
        var main_value = await Orm.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(it => it.Id == input.Info.Main.Id)
                .ToOneAsync<InventoryMainDto>();
        var details_value =await Orm.Select<TradeInventoryDetailEntity>()
                 .UseTenant(input)
                 .Where(it => it.OrderNo == orderNo)
                 .ToListAsync<InventoryDetailDto>();

        return new InventoryInfoDto()
        {
            Main = main_value,
            Details = details_value
        };
         #endregion
         
    }
    /// <summary>
    /// Missing orders raise NotFindException and passed orders are refused; pending or rejected
    /// ones proceed. Only the Id is returned.
    /// </summary>
    public async Task<InventoryMainDto> RecountActual(RecountOptions input)
    {
       
        //入口校验
		
        var main_old = await FirstAsync(it => it.TenantId == input.TenantId &&
                                      it.Id == input.Id);
        if (main_old == null)
            throw new NotFindException($"没有找到相关的单据信息！");
        if (main_old.AuditStatus == AuditStatus.Pass )
            throw new Exception("该盘点单已审核，审核结果不可更改。如需修正请重开一张盘点单纠正。");

        // Details are loaded once before the transaction, so updates made to detail rows inside
        // the loop do not change the items being iterated.
        var details_old = await Orm.Select<TradeInventoryDetailEntity>()
                .UseTenant(input)
                .Where(it => it.OrderNo == main_old.OrderNo)
                .ToListAsync();    
        // Queries and updates inside the lambda go through this captured Orm; only the Transaction
        // call uses the uow parameter.
        var orm = Orm ;
        // The lambda is synchronous, which is why the journal calls below are blocked on with
        // GetResult.
        await WrapUowAsync(uow => uow.Orm.Transaction(() =>
        {
         // Goods codes that have a (code, batch) group whose summed stock exceeds 1 and which
         // holds more than one row. Rows for A/X with stock 3 and 2 give sum 5 and count 2, so A
         // is included; a single row of 10 has count 1 and is not.
         var get_goodscode =orm.Select<GoodsBatchEntity>()
            .UseTenant(input)
            .GroupBy(g => new { g.GoodCode, g.BatchNo })
            .Having(g => Sql.Sum(g.Value.StockQuantity) >1 && Sql.Count(g.Key.BatchNo) >1)
            .OrderBy(g => g.Key.GoodCode)
            .ToList(g => g.Key.GoodCode);
        
         // Father codes of this order's details whose goods are in that list; used below both to
         // exclude children and to repoint them.
         var get_goodFatherCode = Orm.Select<TradeInventoryDetailEntity>()
            .UseTenant(input)
            .Where(it => it.OrderNo == main_old.OrderNo && get_goodscode.Contains(it.GoodCode))
            .Distinct()
            .ToList(g => g.GoodFatherCode);   

            // count starts at 1 and grows once per batch number handled in the first branch; after
            // that, goods in get_goodscode skip to the next detail at the check below.
            var count = 1;
            foreach (var detail_old in details_old)
            {              

                #region 先处理总账，按FatherCode，再批次，也按FatherCode匹配批次
                if (count == 1 && get_goodscode.Contains(detail_old.GoodCode))
                {                   
                    // This good's batch numbers that pass the same grouping test, in ascending
                    // order.
                    var get_batchNo = orm.Select<GoodsBatchEntity>()
                    .UseTenant(input)
                    .Where(it => it.GoodCode == detail_old.GoodCode)
                    .GroupBy(g => new { g.GoodCode, g.BatchNo })
                    .Having(g => Sql.Sum(g.Value.StockQuantity) >1 && Sql.Count(g.Key.BatchNo) > 1)
                    .OrderBy(g => g.Key.BatchNo)
                    .ToList(g => g.Key.BatchNo);

                    // updatevalue starts as the counted quantity and is consumed batch by batch.
                    var updatevalue = detail_old.AfterQuantity;

                    foreach (var batchNo in get_batchNo)
                    {
                        // count rises before the zero check, so even a batch number that ends the
                        // loop moves count off 1.
                        count = count + 1;
                         
                        if (updatevalue == 0)
                        {
                            break;
                        }                     
                      
                        // Rows are ordered top level first, then newest batch; because LINQ Select
                        // is lazy, the lambda below runs only for the row FirstOrDefault takes, so
                        // updatevalue changes once per batch number.
                        var batchList = orm.Select<GoodsBatchEntity, GoodsDictEntity>()
                            .InnerJoin((b, d) => b.GoodCode == d.Code)
                            .UseTenant(input)
                            .Where((b, d) => b.BatchNo == batchNo && b.GoodCode == detail_old.GoodCode)
                            .OrderByDescending((b, d) => d.Lev) // 层级数字越大越靠顶层（样例：Lv0 小分类 → Lv3 总分类）
                            .ThenByDescending((b, d) => b.BatchNo) // 同层级时最近生成的批次优先（BatchNo yyMMddHHmmss）                                    
                            .ToList((b, d) => new GoodsBatchEntity
                            {
                                Id = b.Id,
                                GoodCode = b.GoodCode,
                                BatchNo = b.BatchNo,
                                StockQuantity = b.StockQuantity,
                                CostPrice = b.CostPrice,
                                LastSalePrice = b.LastSalePrice,
                                AvgDailySales = b.AvgDailySales,
                                LatelyChkTime = b.LatelyChkTime
                            });

                        var batch = batchList
                             .Where(b => b.GoodCode == detail_old.GoodCode)
                            .Select(batch =>
                            {
                                var calQty = batch.StockQuantity;
                                // StockQuantity is written as the batch's stock, not a change to
                                // it: when updatevalue is non-negative the batch is zeroed; when
                                // negative it is left with minus updatevalue. Example: calQty 5,
                                // updatevalue 3 writes 0 and leaves updatevalue -2; calQty 5,
                                // updatevalue -2 writes 2 and leaves 0.
                                batch.StockQuantity = updatevalue >= 0 ?  0 : -1 * updatevalue;
                                updatevalue = updatevalue >= 0 ? updatevalue - calQty : 0;
                                return batch;
                            }).FirstOrDefault();
                        // A batch number with no matching batch row is passed over.
                        if (batch == null)
                        {
                            continue;
                        }              
                        // Only StockQuantity is written, keyed by the Id carried in the projected
                        // entity.
                        _ = orm.Update<GoodsBatchEntity>()
                            .UseTenant(input)
                            .SetSource(batch)
                            .UpdateColumns(m => new
                            {
                                m.StockQuantity
                            })
                            .ExecuteAffrows();
                        // One journal update per written batch; a null UserId throws here.
                        AutoGoodsJournalService.BatchUpdateJournalAsyncConcurrentGuarded(new BatchGoodsJournalBatchProcessingDto()
                        {
                            TenantId = input.TenantId,
                            UserId = input.UserId!.Value,
                            BatchJournals = new List<BatchGoodsJournalItemDto> { new BatchGoodsJournalItemDto {   
                                GoodsCode =batch.GoodCode, 
                                BatchNo=batch.BatchNo,
                                OrderType= OrderType.InventoryCert,
                                OrderNo =main_old.OrderNo,
                             } }
                        }, 0).GetAwaiter().GetResult();
                    }
                } 
                // Goods in get_goodscode skip the father handling once count has moved, including
                // the detail that just went through the first branch.
                if (count != 1 && get_goodscode.Contains(detail_old.GoodCode))
                {
                    continue;
                }
                #endregion

                #region 在单据分析父类的商品是否需要修改

                // Goods codes of this order's details whose father is this detail's good,
                // excluding those already listed in get_goodFatherCode.
                var get_goodfathercode = orm
                   .Select<TradeInventoryDetailEntity>()
                   .UseTenant(input)
                   .Where(it => it.OrderNo == main_old.OrderNo && it.GoodFatherCode == detail_old.GoodCode && (get_goodFatherCode.Contains(it.GoodCode)==false))
                   .Distinct()
                   .ToList(it => it.GoodCode);
                var father_updatevalue = detail_old.AfterQuantity;
                // Sum of all this good's batch stock minus (PreQuantity − OtherCalc −
                // AfterQuantity). Batches summing 10 with Pre 8, OtherCalc 1, After 5 give 10 − 2
                // = 8, later written to AfterQuantity and BreakageQty.
                var father_thisloss = orm.Select<GoodsBatchEntity, GoodsDictEntity>()
                   .InnerJoin((b, d) => b.GoodCode == d.Code)
                   .UseTenant(input)
                   .Where((b, d) => b.GoodCode == detail_old.GoodCode)
                   .OrderByDescending((b, d) => d.Lev) // 层级数字越大越靠顶层（样例：Lv0 小分类 → Lv3 总分类）
                   .ThenByDescending((b, d) => b.BatchNo) // 同层级时最近生成的批次优先（BatchNo yyMMddHHmmss）
                   .ToList((b, d) => new GoodsBatchEntity
                   {
                       Id = b.Id,
                       GoodCode = b.GoodCode,
                       BatchNo = b.BatchNo,
                       StockQuantity = b.StockQuantity,
                       CostPrice = b.CostPrice,
                       LastSalePrice = b.LastSalePrice,
                       AvgDailySales = b.AvgDailySales,
                       LatelyChkTime = b.LatelyChkTime
                   }).Sum(it => it.StockQuantity) - (detail_old.PreQuantity - detail_old.OtherCalc - detail_old.AfterQuantity);
                // The grouping test here also requires more than one GoodCode in the group, and
                // the good is dropped if it appears among its own children.
                var father_batchNo = orm.Select<GoodsBatchEntity>()
                             .UseTenant(input)
                            .Where(it => it.GoodCode == detail_old.GoodCode && get_goodfathercode.Contains(it.GoodCode)==false)
                            .GroupBy(g => new { g.GoodCode, g.BatchNo })
                            .Having(g => Sql.Sum(g.Value.StockQuantity) >1 && Sql.Count(g.Key.GoodCode) > 1 && Sql.Count(g.Key.BatchNo) > 1)
                            .OrderBy(g => g.Key.GoodCode)
                            .ThenBy(g => g.Key.BatchNo)
                            .ToList(g => g.Key.BatchNo);
                                         // Collects the good code of each batch processed; the
                                         // first entry drives the repointing below.
                                         var listfathercode = new List<string>() {};

                foreach (var batchNo in father_batchNo)
                {
                    // Stops once the counted quantity is fully consumed.
                    if (father_updatevalue == 0)
                    {
                        break;
                    }
                  
                    // The SQL filters only by batch number; the good-code filter is applied in
                    // memory below.
                    var batchList = orm.Select<GoodsBatchEntity, GoodsDictEntity>()
                                        .InnerJoin((b, d) => b.GoodCode == d.Code)
                                               .UseTenant(input)
                                        .Where((b, d) => b.BatchNo == batchNo)
                                        .OrderByDescending((b, d) => d.Lev) // 层级数字越大越靠顶层（样例：Lv0 小分类 → Lv3 总分类）
                                        .ThenByDescending((b, d) => b.BatchNo) // 同层级时最近生成的批次优先（BatchNo yyMMddHHmmss）                                    
                                        .ToList((b, d) => new GoodsBatchEntity
                                        {
                                            Id = b.Id,
                                            GoodCode = b.GoodCode,
                                            BatchNo = b.BatchNo,
                                            StockQuantity = b.StockQuantity,
                                            CostPrice = b.CostPrice,
                                            LastSalePrice = b.LastSalePrice,
                                            AvgDailySales = b.AvgDailySales,
                                            LatelyChkTime = b.LatelyChkTime
                                        });

                    var batch = batchList
                        .Where(b => b.GoodCode == detail_old.GoodCode)
                        .Select(batch =>
                        {
                            var calQty = batch.StockQuantity;
                            // When father_updatevalue is non-negative the batch gets minus its
                            // stock; when negative it gets minus its stock minus that value. Stock
                            // 4 with value 6 writes −4 and leaves 2; stock 4 with value −3 writes
                            // −1 and leaves 0.
                            batch.StockQuantity = father_updatevalue >= 0 ? -1 * calQty : -1 * calQty - father_updatevalue;
                            father_updatevalue = father_updatevalue >= 0 ? father_updatevalue - calQty : 0;
                            return batch;
                        }).FirstOrDefault();
               
                        _ = orm.Update<GoodsBatchEntity>()
                            .UseTenant(input)
                            .SetSource(batch)
                            .UpdateColumns(m => new
                            {
                                m.StockQuantity
                            })
                            .ExecuteAffrows();
                
                    // Queues a journal update for the batch just written, blocked on synchronously
                    // like the first branch.
                    AutoGoodsJournalService.BatchUpdateJournalAsyncConcurrentGuarded(new BatchGoodsJournalBatchProcessingDto()
                    {
                        TenantId = input.TenantId,
                        UserId = input.UserId!.Value,
                        BatchJournals = new List<BatchGoodsJournalItemDto> { new BatchGoodsJournalItemDto {   
                            GoodsCode =batch.GoodCode,      
                            BatchNo=batch.BatchNo,
                            OrderType= OrderType.InventoryCert,
                            OrderNo =main_old.OrderNo,
                        } }
                    }, 0).GetAwaiter().GetResult();
                  
                    listfathercode.Add(batch.GoodCode);
                }
                // With no batch processed the repointing is skipped, while the detail and main
                // status updates below still run.
                if (listfathercode.Count != 0)
                {
                    // Repoints details from get_goodFatherCode that currently name this good as
                    // their father.
                    _ = orm.Update<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Set(it => it.GoodFatherCode, listfathercode[0].ToString())
                    .Where(it => it.OrderNo == main_old.OrderNo && get_goodFatherCode.Contains(it.GoodCode) && it.GoodFatherCode == detail_old.GoodCode)
                    .ExecuteAffrows();
                    // Same repointing for the children found for this detail.
                    _ = orm.Update<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Set(it => it.GoodFatherCode, listfathercode[0].ToString())
                   .Where(it => it.OrderNo == main_old.OrderNo && get_goodfathercode.Contains(it.GoodCode) && it.GoodFatherCode == detail_old.GoodCode)
                   .ExecuteAffrows();
                }

                #endregion


               
                // Each detail is reset to Normal, with AfterQuantity and BreakageQty both set to
                // the recomputed quantity.
                _ = orm.Update<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Set(it => it.CountStatus, CountStatus.Normal)
                    .Set(it => it.AfterQuantity, father_thisloss)
                    .Set(it => it.BreakageQty, father_thisloss)
                    .Where(it => it.Id == detail_old.Id)
                    .ExecuteAffrows();
                // The main order's status is set on every detail iteration; with no details it is
                // never updated.
                _ = orm.Update<TradeInventoryMainEntity>()
                    .UseTenant(input)
                    .Set(it => it.AuditStatus, AuditStatus.Normal)
                    .Where(it => it.Id == input.Id)
                    .ExecuteAffrows();





            }
        }));

        return new InventoryMainDto { Id = input.Id };
    }

    /// <summary>
    /// Runs work inside this DAL's unit of work: begins (or nests in) its transaction, commits
    /// when work returns and rolls back when it throws, as [Transaction] does.
    /// </summary>
    private async Task WrapUowAsync(Action<FreeSql.IUnitOfWork> work)
    {
        // The transaction starts before work runs, so every write in work joins it.
        await Uow.BeginTransactionAsync();
        try
        {
            // work is a synchronous Action; anything it throws reaches the catch and rolls back.
            work(Uow.FreeSqlUnitOfWork);
            await Uow.CommitAsync();
        }
        catch
        {
            await Uow.RollbackAsync();
            // Rethrows the original exception after the rollback so callers still see the failure.
            throw;
        }
    }
}
