/*
 * Member repository with one extra synchronous call, RefundBalanceForReturn, which takes the
 * caller's FreeSql unit of work plus document, operator and point-of-sale details and returns a
 * decimal.
 */
using FreeSql;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Dals.Repository.Member
{
    /// <summary>
    /// 会员仓储。
    /// </summary>
    public interface IMemberRepository : IRepositoryBase<MemberEntity>
    {
        decimal RefundBalanceForReturn(IUnitOfWork uow, BaseParam input, string memberNo, decimal amount, string docNo, DateTime tradeTime, string operatorCode, string operatorName, string posCode);
    }
}
