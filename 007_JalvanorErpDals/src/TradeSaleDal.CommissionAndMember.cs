/*
 * Computes sale commission per detail line and per order from each good's commission settings,
 * settles a member's balance and consumption stats for a sale, and lists sale headers page by page
 * with cashier and promoter names. CalcSaleCommission fills CommissionAmt on each detail first,
 * then sums those values into the main record. SettleMemberForSale runs every update and insert
 * through the supplied unit of work, so member changes commit or roll back with the sale.
 * GetSaleMainList only reads, through the tenant-filtered Orm.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals;

public partial class TradeSaleDal : BaseDal
{
    /// <summary>
    /// 复用 <see cref="CommissionFormula"/> 的统一计算公式计算整单和各明细行佣金。
    /// </summary>
    private void CalcSaleCommission(CreateSaleinfoParam input, TradeSaleMainEntity main,
        List<TradeSaleListEntity> details)
    {
        // With no details, main.CommissionAmt keeps whatever value it already had.
        if (details == null || details.Count == 0) return;

        // Distinct codes let a single query fetch every good the order needs.
        var goodCodes = details.Where(d => !string.IsNullOrEmpty(d.GoodCode)).Select(d => d.GoodCode!).Distinct()
            .ToList();
        if (goodCodes.Count == 0) return;

        var goodList = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input).Where(g => goodCodes.Contains(g.GoodCode))
            .ToList(g => new
            {
                GoodCode = g.GoodCode ?? string.Empty,
                IsUseCommission = g.IsUseCommission,
                g.CommissionType,
                CommissionFixedAmount = g.CommissionFixedAmount,
                CommissionSalesPriceRate = g.CommissionSalesPriceRate,
                CommissionProfitRate = g.CommissionProfitRate
            });
        // Grouping before ToDictionary keeps the first row when a code appears twice, where a
        // plain ToDictionary would throw on the duplicate key.
        var goodMap = goodList.GroupBy(x => x.GoodCode).ToDictionary(x => x.Key, x => x.First());

        foreach (var d in details)
        {
            // The line amount passed to the formula is TotalAmt minus MolingAmt, e.g. 100 - 0.5 =
            // 99.5.
            var dAfterDiscount = d.TotalAmt - d.MolingAmt;
            // A line whose good is not found gets zero, which also clears any earlier value.
            if (!goodMap.TryGetValue(d.GoodCode ?? string.Empty, out var good))
            {
                d.CommissionAmt = 0;
                continue;
            }

            d.CommissionAmt = CommissionFormula.Line(
                good.IsUseCommission, good.CommissionType,
                good.CommissionFixedAmount, good.CommissionSalesPriceRate, good.CommissionProfitRate,
                (decimal)d.Quantity, dAfterDiscount, d.TotalCostAmt);
        }

        // The order total is the sum of line values, zero lines included.
        main.CommissionAmt = details.Sum(d => d.CommissionAmt);
    }

    /// <summary>
    /// 在销售单落库事务内一并结算会员：扣余额 + 累计消费 + 消费次数 + 最后消费时间 + 写流水。
    /// </summary>
    private void SettleMemberForSale(IUnitOfWork uow, CreateSaleinfoParam input, TradeSaleMainEntity main)
    {
        // Sales without a member number change no member data.
        if (main == null || string.IsNullOrWhiteSpace(main.MemberNo)) return; // 非会员销售，跳过

        var member = uow.Orm.Select<MemberEntity>().UseTenant(input)
            .Where(it => it.MemberCode == main.MemberNo && it.IsDeleted == false).First();
        var cardPay = main.MemberCardPayAmt;

        // A missing member is an error only when the card was used to pay; otherwise the sale goes
        // on without updating any stats.
        if (member == null)
        {
            if (cardPay > 0)
                throw new Exception($"会员卡支付失败：未找到会员 [{main.MemberNo}]，请重新选择会员后结算！");
            return;
        }

        var nowTime = (DateTime?)main.OrderTime;

        if (cardPay > 0)
        {
            // 会员卡（余额）支付：先按表达式扣余额，再累加消费，同一更新内带出 balance>=cardPay 保证并发不超扣
            var aff = uow.Orm.Update<MemberEntity>().UseTenant(input)
                .Set(it => it.Balance - cardPay)
                .Set(it => it.TotalConsumeAmt + main.TotalAmt)
                .Set(it => it.ConsumeCount + 1)
                .Set(it => it.LastBuyTime, nowTime)
                .Where(it => it.Id == member.Id && it.Balance >= cardPay)
                .ExecuteAffrows();
            // The Balance >= cardPay guard in the WHERE makes the update touch no row when the
            // balance is short, including after a concurrent spend; throwing rolls back the whole
            // sale. The message shows the balance read earlier, which may differ from the current
            // row.
            if (aff != 1) throw new Exception($"会员卡支付失败：会员 [{member.MemberName}] 余额不足（当前余额 ¥{member.Balance:N2}，需支付 ¥{cardPay:N2}）！");

            // Pre and after amounts come from the balance read before the update, e.g. 200 read
            // and 50 paid gives PreAmt 200, AfterAmt 150, TotalAmt -50.
            var record = new MemberBalanceChangeRecordEntity
            {
                MemberId = member.Id,
                MemberCode = member.MemberCode ?? string.Empty,
                MemberName = member.MemberName ?? string.Empty,
                RechargeAmt = 0,
                GiftAmt = 0,
                TotalAmt = -cardPay,
                PreAmt = member.Balance,
                AfterAmt = member.Balance - cardPay,
                SaleNo = main.OrderNo,
                TradeTime = main.OrderTime,
                ChangeType = ChargeRecordType.Sale,
                OperatorId = CurrentUser.UserCode ?? string.Empty,
                OperatorName = CurrentUser.UserName ?? string.Empty,
                PosCode = main.PosCode ?? string.Empty,
                Remark = $"POS会员卡(余额)支付 ¥{cardPay:N2}"
            };
            uow.Orm.Insert(record).ExecuteAffrows();
            // Returning here stops the stats update below from counting this sale a second time.
            return;
        }

        // 非会员卡（微信/支付宝/现金/转账等）销售：消费次数与累计消费照常增加
        uow.Orm.Update<MemberEntity>().UseTenant(input)
            .Set(it => it.TotalConsumeAmt + main.TotalAmt)
            .Set(it => it.ConsumeCount + 1)
            .Set(it => it.LastBuyTime, nowTime)
            .Where(it => it.Id == member.Id)
            .ExecuteAffrows();
    }

    public PageList<SaleMainDto> GetSaleMainList(BaseGetParam input)
    {
        long totalCount = 0;

        // The cashier matches by either UserCode or user Id within the same tenant; the promoter
        // matches by Id.
        var select = Orm.Select<TradeSaleMainEntity>().UseTenant(input)
            .OrderByDescending(it => it.OrderTime)
            .From<UserAccountEntity, UserAccountEntity>()
            .LeftJoin((order, cashier, promoter) => (order.CashierId == cashier.UserCode||Guid.Parse(order.CashierId)==cashier.Id)&&cashier.TenantId==order.TenantId)
            .LeftJoin((order, cashier, promoter) => Guid.Parse(order.PromoterId) == promoter.Id);

        // 未删除数据
        select = select
             .Where((order, cashier, promoter) => order.IsDeleted == false);

        // Keyword filtering is a substring match on OrderNo only.
        if (!string.IsNullOrWhiteSpace(input.Keyword))
        {
            select = select
                .Where((order, cashier, promoter) => order.OrderNo.Contains(input.Keyword));
             
        }

        // 日期范围筛选：未传或为最小值时不限制
        if (input.StartTime != null && input.StartTime.Value != DateTime.MinValue)
            select = select.Where((order, cashier, promoter) => order.OrderTime >= input.StartTime);
        // The end date is also ignored when it equals the day after DateTime.MinValue.
        if (input.EndTime != null && input.EndTime.Value != DateTime.MinValue && input.EndTime.Value != DateTime.MinValue.Date.AddDays(1))
            select = select.Where((order, cashier, promoter) => order.OrderTime <= input.EndTime);

        // UsePage applies paging and outputs the total row count for the filtered query.
        var selectPage = select.UsePage(input, out totalCount);
        
        // Cashier and promoter names come from the joined users and stay null when no user
        // matches.
        List<SaleMainDto> result = selectPage.ToList(((order, cashier, promoter) => new SaleMainDto
        {
            CashierName=cashier.UserName,
            PromoterName=promoter.UserName
        }));

        // TotalCount is the count from UsePage, not the size of this page.
        return new PageList<SaleMainDto>(result, input) { TotalCount = totalCount};
    }
}
