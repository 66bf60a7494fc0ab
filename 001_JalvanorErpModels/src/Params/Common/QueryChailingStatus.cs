namespace Jalvanor.Erp.Models.Params.Common
{
    /// <summary>
    /// 查询拆零状态（明细与成本变更查询的拆零筛选）
    /// </summary>
    public enum QueryChailingStatus
    {
    }
}
