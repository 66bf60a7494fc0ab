namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 会员积分规则列表查询参数
    /// </summary>
    public class MemberIntegralPlanListParam
    {
        /// <summary>
        /// 积分规则名称查询
        /// </summary>
        public string PlanName { get; set; } = "";

        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; } = 1;

        /// <summary>
        /// 每页数量
        /// </summary>
        public int PageSize { get; set; } = 20;
    }
}
