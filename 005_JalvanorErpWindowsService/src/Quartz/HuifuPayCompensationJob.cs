/*
 * Each run asks the payment provider about payment and refund transactions still pending in the
 * local store, and only counts and logs what it learns. The run pushes a System audit context for
 * the current tenant, opens a DI scope to resolve the pay service and the transaction DAL, and
 * exits if the service reports itself disabled. It then queries up to 50 payments and up to 50
 * refunds created between three days and two minutes ago. A failed single query is logged and
 * skipped. Cancellation ends the run between items. Any other exception is caught and logged, so
 * nothing reaches the scheduler.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Payment;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Jalvanor.Erp.Windows.Service.Quartz;

/// <summary>
/// 汇付补偿主动查询 Job。覆盖两类残单：
///   1. pending 支付单：是否实际已支付——发现后仅写 Warning 日志，人工核对；
///   2. pending 退款单：是否退款失败——发现后仅写 Warning 日志，需要人工补退。
/// context.CancellationToken 透传到汇付调用；每次执行开启审计上下文。
/// </summary>
[DisallowConcurrentExecution]
public class HuifuPayCompensationJob : IJob
{
	public const string JobName = "HuifuPayCompensationJob";
	public const string TriggerName = "huifu-pay-compensation-trigger";

	private readonly IServiceProvider Sp;
	private readonly ISystemContext SystemContext;
	private readonly ILogger<HuifuPayCompensationJob> Logger;

	public HuifuPayCompensationJob(
		IServiceProvider sp,
		ISystemContext systemContext,
		ILogger<HuifuPayCompensationJob> logger)
	{
		Sp = sp;
		SystemContext = systemContext;
		Logger = logger;
	}

	public async Task Execute(IJobExecutionContext context)
	{
		var auditContext = new AuditContext(Guid.Empty.ToString(), "System", SystemContext.TenantId);
		using var _ = AmbientAuditContext.Push(auditContext);

		try
		{
			// The scope lives for this run only, so scoped services resolved from it are disposed
			// when Execute returns.
			using var scope = Sp.CreateScope();
			var payService = scope.ServiceProvider.GetRequiredService<HuifuPayService>();
			var transactionDal = scope.ServiceProvider.GetRequiredService<PayTransactionDal>();

			if (!await payService.IsEnabledAsync().ConfigureAwait(false))
				return;

			// Example: a run at 12:00 covers rows created from 12:00 three days earlier up to
			// 11:58 today. Both bounds use local time.
			var createdAfter = DateTime.Now.AddDays(-3);
			var createdBefore = DateTime.Now.AddMinutes(-2);

			// ── 1. pending 支付单：补查是否已扣款（仅 Warning 日志，人工核对）───
			var pendingTxns = await transactionDal.GetPendingAsync(createdAfter, createdBefore, 50).ConfigureAwait(false);
			int resolvedPays = 0;

			foreach (var tx in pendingTxns)
			{
				if (context.CancellationToken.IsCancellationRequested) return;
				try
				{
					var r = await payService.QueryAsync(tx.ReqSeqId, tx.ReqDate, context.CancellationToken).ConfigureAwait(false);
					// Only a terminal answer (success or failed) counts as resolved. Any other
					// status leaves the row pending, so a later run picks it up again while it is
					// still inside the window.
					if (r.IsSuccess || r.IsFailed)
					{
						resolvedPays++;
						if (r.IsSuccess)
						{
							// A payment that turns out to be paid is reported only as a warning
							// for someone to check by hand.
							Logger.LogWarning("[汇付补偿] 补查发现支付成功：order={Order} req_seq_id={Seq} amount={Amount}，请到支付流水页核对该单是否已成交",
								tx.OrderNo, tx.ReqSeqId, tx.TransAmt);
						}
					}
				}
				catch (Exception ex)
				{
					// The catch is per item, so one failing provider call does not stop the rest
					// of the batch.
					Logger.LogWarning(ex, "[汇付补偿] 补查支付流水失败 req_seq_id={Seq}", tx.ReqSeqId);
				}
			}

			// ── 2. pending 退款单：补查是否退款失败（仅 Warning 日志）─────────────────
			var pendingRefunds = await transactionDal.GetPendingRefundsAsync(createdAfter, createdBefore, 50).ConfigureAwait(false);
			int resolvedRefunds = 0;

			foreach (var refund in pendingRefunds)
			{
				if (context.CancellationToken.IsCancellationRequested) return;
				try
				{
					var r = await payService.RefundQueryAsync(refund.ReqSeqId, context.CancellationToken).ConfigureAwait(false);
					if (r.IsSuccess || r.IsFailed)
					{
						resolvedRefunds++;
						// For refunds the case to report is the opposite one: a failed refund
						// needs a manual re-refund.
						if (r.IsFailed)
						{
							Logger.LogWarning("[汇付补偿] 补查发现退款失败：refund_order={Order} req_seq_id={Seq} amount={Amount}，需要人工补退",
								refund.OrderNo, refund.ReqSeqId, refund.OrdAmt);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogWarning(ex, "[汇付补偿] 补查退款流水失败 req_seq_id={Seq}", refund.ReqSeqId);
				}
			}

			// The summary is written only when at least one item reached a terminal status, which
			// keeps idle runs out of the log.
			if (resolvedPays > 0 || resolvedRefunds > 0)
			{
				Logger.LogInformation("[汇付补偿] 本轮收口 支付 {Pays} 笔 / 退款 {Refunds} 笔（待查支付 {PendingPays}、待查退款 {PendingRefunds}）",
					resolvedPays, resolvedRefunds, pendingTxns.Count, pendingRefunds.Count);
			}
		}
		catch (Exception ex)
		{
			// This catches setup failures, such as resolving services, the enabled check or
			// loading the pending lists, and logs them as a warning instead of rethrowing.
			Logger.LogWarning(ex, "[HuifuPayCompensationJob] 执行失败");
		}
	}
}
