/*
 * Credits a member's stored balance for a returned sale and logs the change as a balance-change
 * record, with both writes going through the unit of work the caller passes in. The constructor
 * only hands the ORM and the shared unit of work to the repository base.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common;
using System;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals.Repository.Member
{
    /// <inheritdoc cref="IMemberRepository"/>
    public class MemberRepository : RepositoryBase<MemberEntity>, IMemberRepository
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fsql">ORM工厂</param>
        /// <param name="jalvanorUow">统一工作单元</param>
        public MemberRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow)
            : base(fsql, jalvanorUow) { }

        #endregion

        /// <inheritdoc />
        public decimal RefundBalanceForReturn(
            IUnitOfWork uow,
            BaseParam input,
            string memberNo,
            decimal refundAmount,
            string returnOrderNo,
            DateTime tradeTime,
            string operatorId,
            string operatorName,
            string posCode)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            // A blank member code or a refund of zero or less is a no-op: nothing is written and 0
            // is returned.
            if (string.IsNullOrWhiteSpace(memberNo) || refundAmount <= 0) return 0m;

            var member = uow.Orm.Select<MemberEntity>()
                .UseTenant(input)
                .Where(it => it.MemberCode == memberNo && it.IsDeleted == false)
                .First();
            // If no undeleted member with that code exists in the tenant, 0 is also returned, so
            // callers can tell that no credit was applied.
            if (member == null) return 0m;

            // The increment runs in the database as Balance = Balance + refundAmount rather than
            // writing back the value read above.
            uow.Orm.Update<MemberEntity>()
                .UseTenant(input)
                .Set(it => it.Balance + refundAmount)
                .Where(it => it.Id == member.Id)
                .ExecuteAffrows();

            // The before and after amounts come from the balance read earlier. For example, a
            // balance of 50.00 and a refund of 12.50 give PreAmt 50.00, AfterAmt 62.50 and
            // TotalAmt 12.50, with recharge and gift amounts at 0.
            var changeRecord = new MemberBalanceChangeRecordEntity
            {
                MemberId = member.Id,
                MemberCode = member.MemberCode ?? string.Empty,
                MemberName = member.MemberName ?? string.Empty,
                RechargeAmt = 0m,
                GiftAmt = 0m,
                TotalAmt = refundAmount,
                PreAmt = member.Balance,
                AfterAmt = member.Balance + refundAmount,
                SaleNo = returnOrderNo,
                TradeTime = tradeTime,
                ChangeType = ChargeRecordType.Return,
                OperatorId = operatorId ?? string.Empty,
                OperatorName = operatorName ?? string.Empty,
                PosCode = posCode ?? string.Empty,
                Remark = $"退货返还会员卡余额 ¥{refundAmount:N2}（退货单 {returnOrderNo}）"
            };

            uow.Orm.Insert(changeRecord).ExecuteAffrows();

            // Returns the amount credited, which is the full refund.
            return refundAmount;
        }
    }
}
