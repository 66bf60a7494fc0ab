/*
 * Appends one batch change record per journal item after batch stock has already been changed. The
 * new quantity comes from current stock and the old one from the newest existing record. Items run
 * one after another, a per-key semaphore serialises work on the same tenant, goods and batch, and
 * a failed item is retried before its exception surfaces.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 批次商品流水：单据直接改写了批次库存之后（如 TradeInventoryDal.RecountActual 的复核重算），
/// 为每一项在批次变更记录里补一条流水：变更前数量取该批次上一条流水的 AfterQuantity（没有则 0），
/// 变更后数量取批次现在的库存。同一租户同一商品批次的调用依次执行，两个写入方不会读到同一个“变更前”。
/// </summary>
public static class AutoGoodsJournalService
{
    /// <summary>
    /// Keyed by tenant|goods|batch. GetOrAdd gives every caller for a key the same one-slot
    /// semaphore, so the read-then-insert for that key never overlaps inside this process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Guards = new();

    /// <summary>
    /// Writes one journal record per item under that batch's guard; a failed item is tried again up
    /// to retryCount more times before the error goes to the caller.
    /// </summary>
    public static async Task BatchUpdateJournalAsyncConcurrentGuarded(BatchGoodsJournalBatchProcessingDto input, int retryCount)
    {
        var orm = OrmDb.Instance.Fsql;
        foreach (var item in input.BatchJournals)
        {
            var guard = Guards.GetOrAdd($"{input.TenantId}|{item.GoodsCode}|{item.BatchNo}", _ => new SemaphoreSlim(1, 1));
            // The loop has no exit condition: it ends by break on success, or by the exception
            // escaping once the catch filter is false. With retryCount 2, attempts 0, 1 and 2 run,
            // which is three tries in all.
            for (var attempt = 0; ; attempt++)
            {
                await guard.WaitAsync();
                try
                {
                    // Sums every matching batch row in memory; with no matching row the sum is 0.
                    var after = orm.Select<GoodsBatchEntity>()
                        .Where(b => b.TenantId == input.TenantId && b.GoodCode == item.GoodsCode && b.BatchNo == item.BatchNo)
                        .ToList().Sum(b => b.StockQuantity);
                    // First returns null when the batch has no live record yet, so pre falls back
                    // to 0. For example, pre 10 and after 7 give Quantity -3.
                    var pre = orm.Select<GoodsBatchChangeRecordEntity>()
                        .Where(r => r.TenantId == input.TenantId && r.GoodCode == item.GoodsCode && r.BatchNo == item.BatchNo && !r.IsDeleted)
                        .OrderByDescending(r => r.CreationTime)
                        .First()?.AfterQuantity ?? 0;
                    var now = DateTime.Now;
                    await orm.Insert(new GoodsBatchChangeRecordEntity
                    {
                        TenantId = input.TenantId,
                        CreatorId = input.UserId.ToString(),
                        CreationTime = now,
                        LastModificationTime = now,
                        GoodCode = item.GoodsCode,
                        BatchNo = item.BatchNo,
                        OrderType = item.OrderType,
                        OrderNo = item.OrderNo,
                        OrderTime = now,
                        PreQuantity = pre,
                        AfterQuantity = after,
                        Quantity = after - pre
                    }).ExecuteAffrowsAsync();
                    break;
                }
                catch when (attempt < retryCount)
                {
                }
                finally
                {
                    // Released on success and on failure, before the next attempt waits again.
                    guard.Release();
                }
            }
        }
    }
}
