/*
 * Stores and reads the records made when a cashier closes accounts and hands over a shift. Records
 * can be listed page by page, filtered on their end date and joined to the cashier's user account,
 * and the latest shift end or latest completed shift can be looked up. Create writes a record and
 * then stamps its EndDate on the cashier's account as LastShiftTime, which GetLastShiftTime reads
 * back. GetShiftStats totals one cashier's sales, returns, payments and refunds inside a time
 * window. Queries go through the inherited Orm, and only the latest-completed-shift lookup uses
 * the injected user's tenant.
 */
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Serilog;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 结账和交班记录
    /// </summary>
    public class AccountChangeshiftRecordDal : BaseCommonDal<AccountChangeshiftRecordEntity, AccountChangeshiftRecordDto>
    {
        /// <summary>
        /// Only GetLastCompletedShiftRecord reads this, taking its TenantId to limit records to the
        /// current tenant.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public AccountChangeshiftRecordDal(ICurrentUser currentUser )
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }
        public PageList<AccountChangeshiftRecordDto> GetAccountChangeshiftRecordList(BaseGetParam input)
        {
            long total = 0;
            // The left join keeps a record even when no user account matches its CashierId.
            var query = Orm.Select<AccountChangeshiftRecordEntity>()
                .UseTenant(input)
                .From<UserAccountEntity>()
                .LeftJoin((a, u) => a.CashierId == u.Id);

            // 前端传 StartTime/EndTime 代表"结账日期"筛选
            if (input.StartTime.HasValue)
            {
                // Both bounds are inclusive and both test EndDate, so with only StartTime set,
                // every record ending at or after it is returned.
                query = query.Where((a, u) => a.EndDate >= input.StartTime.Value);
            }

            if (input.EndTime.HasValue)
            {
                query = query.Where((a, u) => a.EndDate <= input.EndTime.Value);
            }

            // UsePage fills total through its out parameter, and that value is copied into
            // TotalCount on the returned page.
            var lists = query.UsePage(input, out total)
                .ToList((a, u) => new AccountChangeshiftRecordDto()
                {
                    CashierName = u.UserName,
                    CashierCode = u.UserCode
                });

            return new PageList<AccountChangeshiftRecordDto>(lists, input)
            {
                TotalCount = total
            };
        }


        /// <summary>
        /// 获取指定收银机最后一次交班时间
        /// </summary>
        public DateTime GetLastShiftEndTime(int cashierId, int cashRegisterId)
        {
            // Takes the row with the latest EndDate for the register; the cashierId argument takes
            // no part in the query.
            var lastRecord = Orm.Select<AccountChangeshiftRecordEntity>()
                .Where(x => x.CashID == cashRegisterId )
                .OrderByDescending(x => x.EndDate)
                .First();

            // With no record the result is midnight of the current day.
            return lastRecord?.EndDate ?? DateTime.Today; // 如果没有记录，默认今天
            
        }

        /// <summary>
        /// 根据用户ID获取其最后一次交班时间
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DateTime? GetLastShiftTime(Guid userId)
        {
            var user = Orm.Select<UserAccountEntity>()
            .Where(x => x.Id == userId)
            .First();

            // Null both when no account has this id and when the account has never handed over a
            // shift.
            return user?.LastShiftTime;
        }

        /// <summary>
        /// 获取最近一笔完成班次记录
        /// </summary>
        /// <param name="posCode">收银机编码（为空时返回任意收银机的最近记录）</param>
        public AccountChangeshiftRecordDto GetLastCompletedShiftRecord(string posCode = "")
        {
            // "__none__" selects records with a null or empty PosCode, a blank or whitespace
            // posCode applies no register filter, and any other value must match PosCode exactly.
            bool shiftNonePosCode = posCode == "__none__";
            bool hasPosCode = !shiftNonePosCode && !string.IsNullOrWhiteSpace(posCode);

            return Orm.Select<AccountChangeshiftRecordEntity>()
                .Where(a => a.TenantId == CurrentUser.TenantId)
                .From<UserAccountEntity>()
                .LeftJoin((a, u) => a.CashierId == u.Id)
                .Where((a, u) => a.ChangeShiftsType == true)
                .WhereIf(shiftNonePosCode, (a, u) => a.PosCode == null || a.PosCode == "")
                .WhereIf(hasPosCode, (a, u) => a.PosCode == posCode)
                .OrderByDescending((a, u) => a.EndDate)
                .First((a, u) => new AccountChangeshiftRecordDto()
                {
                    Id = a.Id,
                    CashierId = a.CashierId,
                    CashierName = u.UserName,
                    BeginDate = a.BeginDate,
                    EndDate = a.EndDate,
                    SaleCount = a.SaleCount,
                    ReturnInCount = a.ReturnInCount,
                    TotalSaleAmt = a.TotalSaleAmt,
                    TotalCashSaleAmt = a.TotalCashSaleAmt,
                    TotalRtnInAmt = a.TotalRtnInAmt,
                    ShiftCashAmt = a.ShiftCashAmt,
                    ShiftDifferentAmt = a.ShiftDifferentAmt,
                    DifReason = a.DifReason
                });
        }

        /// <summary>
        /// 添加交班记录
        /// </summary>
        /// <returns></returns>
        public new AccountChangeshiftRecordDto Create(CreateAccountChangeshiftRecordParam input)
        {
            // The cashier's LastShiftTime is set only after a record is returned. If no account
            // matches CashierId, the update changes zero rows and nothing reports it.
            var result = base.Create(input);

            // 如果成功创建了交班记录，更新用户的最后交班时间
            if (result != null)
            {
                Orm.Update<UserAccountEntity>()
                .Set(x => x.LastShiftTime, result.EndDate)
                .Where(x => x.Id == result.CashierId)
                .ExecuteAffrows();
            }

            return result;
        }

        public ShiftStatsDto GetShiftStats(DateTime startTime, DateTime endTime, int cashierId)
        {
            var stats = new ShiftStatsDto();

            // The sale and return tables and the payment table keep the cashier as a string, so
            // the id is converted once; the refund table compares OperID as an int.
            string cashierIdStr = cashierId.ToString();

            // Both ends of the window are inclusive, and the long count is cast to int.
            stats.TotalSaleCount = (int)Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.OrderTime >= startTime && x.OrderTime <= endTime && x.CashierId == cashierIdStr)
                .Count();

            stats.TotalReturnCount = (int)Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.OrderTime >= startTime && x.OrderTime <= endTime && x.CashierId == cashierIdStr)
                .Count();

            // Payment rows are loaded into memory once and split there by PayType: Cash rows go to
            // cash, Vip and Dhb rows go to the member-card total.
            var saleMainPayments = Orm.Select<TradeSaleMainPaymentEntity>()
                .Where(x => x.PayTime >= startTime && x.PayTime <= endTime  && x.OperCode == cashierIdStr)
                .ToList();

            decimal totalPaymentCash = (decimal)saleMainPayments
                .Where(x => x.PayType == PayType.Cash)
                .Sum(x => x.PayAmt);
            decimal totalPaymentMemberCard = (decimal)saleMainPayments
                .Where(x => x.PayType == PayType.Vip || x.PayType == PayType.Dhb)
                .Sum(x => x.PayAmt);

            var refunds = Orm.Select<TrdRtninpayEntity>()
                .Where(x => x.PayTime >= startTime && x.PayTime <= endTime && x.OperID == cashierId)
                .ToList();

            // A refund whose PayCode is neither "RMB" nor "DHB" and whose IsCard is not true falls
            // into neither subtotal but is still included in totalRefund.
            decimal totalRefundCash = refunds
                .Where(x => x.PayCode == "RMB") // 现金退款
                .Sum(x => x.PayAmt??0);
            // A refund with IsCard true and PayCode "RMB" is subtracted from the cash total only.
            decimal totalRefundMemberCard = refunds
                .Where(x => (x.IsCard == true || x.PayCode == "DHB") && x.PayCode != "RMB")
                .Sum(x => x.PayAmt ?? 0);

            // ========== 计算现金合计 ==========
            stats.TotalCash = totalPaymentCash-totalRefundCash;
            
            // ========== 计算储值卡合计 ==========
            stats.TotalCard = totalPaymentMemberCard- totalRefundMemberCard;

            // ========== 总计 = 现金合计 + 储值卡合计 ==========
            stats.TotalAmount = stats.TotalCash + stats.TotalCard;

            decimal totalPayment = (decimal)saleMainPayments
                .Sum(x => x.PayAmt);
            decimal totalRefund = (decimal)refunds
                .Sum(x => x.PayAmt ?? 0);

            // Replaces the cash-plus-card figure with all payments minus all refunds, so other pay
            // types count too. For example, cash 100, Vip 50, another type 20 and an RMB refund of
            // 10 gives 170 − 10 = 160, not 90 + 50 = 140.
            stats.TotalAmount = totalPayment - totalRefund;


            return stats;
        }
    }
}
