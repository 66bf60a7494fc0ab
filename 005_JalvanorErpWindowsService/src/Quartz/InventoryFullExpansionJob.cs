/*
 * Fills an inventory count order with one detail row per non-deleted goods item of the tenant.
 * Each row's pre-quantity comes from current stock, and its price and cost come from the last
 * purchase price. The main id, tenant and order number come from the merged job data map. The main
 * record's ExpansionStatus and ExpansionProgress show how far the run has got: Running at 0, then
 * a progress update after each 500-row chunk, capped at 99, then Completed at 100 or Failed. All
 * database access goes through the shared OrmDb instance.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

[DisallowConcurrentExecution]
public class InventoryFullExpansionJob : IJob
{
	/// <summary>
	/// These keys must match the names used when the job's data map is filled at scheduling time.
	/// </summary>
	public const string KeyMainId = "MainId";
	public const string KeyTenantId = "TenantId";
	public const string KeyOrderNo = "OrderNo";

	private readonly IServiceProvider Sp;
	private readonly ILogger<InventoryFullExpansionJob> Logger;

	public InventoryFullExpansionJob(IServiceProvider sp, ILogger<InventoryFullExpansionJob> logger)
	{
		Sp = sp;
		Logger = logger;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		var data = context.MergedJobDataMap;
		var mainIdStr = data.GetString(KeyMainId);
		var tenantId = data.GetString(KeyTenantId);
		var orderNo = data.GetString(KeyOrderNo);

		// All three values are required. Without them the job cannot target a main record, so it
		// only logs and returns, and no status is written.
		if (string.IsNullOrEmpty(mainIdStr) || string.IsNullOrEmpty(tenantId) || string.IsNullOrEmpty(orderNo))
		{
			Logger.LogError("InventoryFullExpansionJob missing args. MainId={MainId} TenantId={TenantId} OrderNo={OrderNo}", mainIdStr, tenantId, orderNo);
			return;
		}

		// 后台 job 没有 HTTP 上下文，推一份 System 身份的审计上下文
		var auditContext = new AuditContext(Guid.Empty.ToString(), "System", tenantId);
		using var _ = Jalvanor.Erp.Dals.Audit.AmbientAuditContext.Push(auditContext);

		try
		{
			// 状态锁：标记执行中
			await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
				.Set(m => m.ExpansionStatus, "Running")
				.Set(m => m.ExpansionProgress, 0)
				.Where(m => m.Id.ToString() == mainIdStr)
				.ExecuteAffrowsAsync();

			// Every matching goods item is loaded into memory at once. Its count is the total that
			// progress and completion are measured against.
			var goods = await OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
				.Where(g => g.TenantId == tenantId && g.IsDeleted == false)
				.ToListAsync();

			var total = goods.Count;
			// An empty catalogue finishes at once as Completed/100. This also avoids dividing by
			// zero in the progress formula below.
			if (total == 0)
			{
				await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
					.Set(m => m.ExpansionStatus, "Completed")
					.Set(m => m.ExpansionProgress, 100)
					.Where(m => m.Id.ToString() == mainIdStr)
					.ExecuteAffrowsAsync();
				return;
			}

			int inserted = 0;
			// Line numbering runs on across chunks: the first chunk gets 1–500 and the second
			// starts at 501. Numbers are assigned when the chunk is built, so a chunk that fails
			// to insert still uses up its range.
			int index = 1;
			const int chunkSize = 500;

			// 分批事务插入：每 500 条一次事务，更新一次进度
			foreach (var chunk in goods.Chunk(chunkSize))
			{
				// Counted quantity and total amount start at zero, and batch, supplier and date
				// fields start empty.
				var entities = chunk.Select(g => new TradeInventoryDetailEntity
				{
					Id            = Guid.NewGuid(),
					OrderNo       = orderNo,
					GoodCode      = g.GoodCode ?? "",
					BatchNo       = "",
					PreQuantity   = g.StockQuantity,
					AfterQuantity = 0,
					TenantId      = tenantId,
					Price         = g.LastBuyinPrice,
					TotalAmt      = 0,
					CostPrice     = g.LastBuyinPrice,
					SupplierId    = "",
					Index         = index++,
					MftDateEx     = "",
					UsefulDateEx  = "",
					TradingUnit   = g.Unit ?? "",
				}).ToList();

				// Each chunk of 500 has its own unit of work; a failed chunk is rolled back and
				// logged, and the job carries on with the next one. The final state is Completed
				// only when every goods item got its row, Failed otherwise.
				using var uow = OrmDb.Instance.Fsql.CreateUnitOfWork();
				try
				{
					await uow.Orm.Insert(entities)
						.WithTransaction(uow.GetOrBeginTransaction())
						.ExecuteAffrowsAsync();
					uow.Commit();
					inserted += entities.Count;
				}
				catch (Exception chunkEx)
				{
					uow.Rollback();
					Logger.LogError(chunkEx, "InventoryFullExpansionJob chunk insert failed. MainId={MainId}", mainIdStr);
				}

				// Progress is measured by rows actually inserted. Example with total 1200: 500
				// rows give 41, 1000 give 83, and 1200 give 100, which is capped to 99. Only the
				// final update sets 100. The long cast keeps inserted*100 from overflowing int.
				var progress = Math.Min(99, (int)((long)inserted * 100 / total));
				await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
					.Set(m => m.ExpansionProgress, progress)
					.Where(m => m.Id.ToString() == mainIdStr)
					.ExecuteAffrowsAsync();
			}

			// A failed chunk leaves the count Failed at the progress its inserted rows reached.
			await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
				.Set(m => m.ExpansionStatus, inserted == total ? "Completed" : "Failed")
				.SetIf(inserted == total, m => m.ExpansionProgress, 100)
				.Where(m => m.Id.ToString() == mainIdStr)
				.ExecuteAffrowsAsync();

			// This is logged whether the final status was Completed or Failed. Inserted/Total
			// shows which one it was.
			Logger.LogInformation("InventoryFullExpansionJob completed. MainId={MainId} Inserted={Inserted}/{Total}", mainIdStr, inserted, total);
		}
		catch (Exception ex)
		{
			// An exception outside the chunk handling, such as the first status update or the
			// goods query, ends the run. The record is then marked Failed and its progress is left
			// where it was.
			Logger.LogError(ex, "InventoryFullExpansionJob failed. MainId={MainId}", mainIdStr);
			// The fallback status update has its own catch, so a second database failure is
			// swallowed and the job never throws to the scheduler.
			try
			{
				await OrmDb.Instance.Fsql.Update<TradeInventoryMainEntity>()
					.Set(m => m.ExpansionStatus, "Failed")
					.Where(m => m.Id.ToString() == mainIdStr)
					.ExecuteAffrowsAsync();
			}
			catch
			{
			}
		}
	}
}
