/*
 * Covers members, the numbers that identify them, balance and points records, points plans, level
 * settings and summary statistics. Almost every method forwards its arguments unchanged to the
 * injected `MemberDal` and returns its result. The class keeps no state except that reference.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using System;

namespace Jalvanor.Erp.Blls
{
    public class MemberBll
    {
        private readonly MemberDal Dal;
        /// <summary>
        /// A null `dal` throws here, so the forwarding methods never check it.
        /// </summary>
        public MemberBll(MemberDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        /// <summary>
        /// Returns whatever code string the data layer produces for the given parameters.
        /// </summary>
        public string CreateMemberCode(CreateMemberCodeParam input)
        {
            return Dal.CreateMemberCode(input);
        }

        public MemberDto SaveMember(CreateMemberParam input)
        {
            return Dal.SaveMember(input);
        }

        public bool UpdateStateMember(MemberEntity entity)
        {
            return false;
        }

        public PageList<MemberDto> GetMemberList(GetMemberParam input)
        {
            return Dal.GetMemberList(input);
        }

        public bool CreateMemberBalanceRecord(CreateMemberBalanceRecordParam input)
        {
            return Dal.CreateMemberBalanceRecord(input);
        }
        public PageList<MemberBalanceRecordDto> GetMemberBalabceRecordList(GetMemberBalabceRecordParam input)
        {
            return Dal.GetMemberBalabceRecordList(input);
        }

        public bool ChangeMemberIntegral(CreateMemberIntegralRecordParam input)
        {
            return Dal.ChangeMemberIntegral(input);
        }
        public PageList<MemberIntegralRecordDto> GetMemberIntegralRecordList(GetMemberIntegralRecordParam input)
        {
            return Dal.GetMemberIntegralRecordList(input);
        }

        /// <summary>
        /// The namespace is written out in full because `Models.Params.Common` is not imported in
        /// this file.
        /// </summary>
        public PageList<MemberIntegralPlanDto> GetMemberIntegralPlanList(Models.Params.Common.BaseGetParam input)
        {
            return Dal.GetMemberIntegralPlanList(input);
        }

        public MemberIntegralPlanDto CreateMemberIntegralPlan(CreateMemberIntegralPlanParam input)
        {
            return Dal.CreateMemberIntegralPlan(input);
        }

        public MemberIntegralPlanDto UpdateMemberIntegralPlan(UpdateMemberIntegralPlanParam input)
        {
            return Dal.UpdateMemberIntegralPlan(input);
        }

        public bool DeleteMemberIntegralPlan(DeleteMemberIntegralPlanParam input)
        {
            return Dal.DeleteMemberIntegralPlan(input);
        }

        public MemberDto GetMemberById(Guid memberId)
        {
            return Dal.GetMemberById(memberId);
        }

        public MemberStatisticsDto GetMemberStatistics()
        {
            return Dal.GetMemberStatistics();
        }

        public System.Collections.Generic.List<MemberLevelConfigEntity> GetLevelConfigs()
        {
            return Dal.GetLevelConfigs();
        }

        /// <summary>
        /// The default `top` of 10 is applied here and always passed on, so a caller that leaves it
        /// out gets 10 recent records.
        /// </summary>
        public System.Collections.Generic.List<MemberBalanceRecordDto> GetRecentBalanceRecords(Guid memberId, int top = 10)
        {
            return Dal.GetRecentBalanceRecords(memberId, top);
        }

        public System.Collections.Generic.List<MemberIntegralRecordDto> GetRecentIntegralRecords(Guid memberId, int top = 10)
        {
            return Dal.GetRecentIntegralRecords(memberId, top);
        }
    }
}
