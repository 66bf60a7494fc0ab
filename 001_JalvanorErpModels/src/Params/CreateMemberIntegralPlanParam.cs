/*
 * Create request carrying a MemberIntegralPlanEntity as BaseParam's generic model.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateMemberIntegralPlanParam : BaseParam<MemberIntegralPlanEntity>
    {
    }
}
