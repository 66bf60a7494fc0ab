/*
 * Update request whose Model is a MemberIntegralPlanEntity; it adds no members of its own.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

public class UpdateMemberIntegralPlanParam : BaseParam<MemberIntegralPlanEntity>
{}
