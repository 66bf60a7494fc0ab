/*
 * Inventory plan creation request; fields a client omits keep their empty defaults instead of
 * binding as null.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端创建盘点计划的请求（计划名、范围、分类）
    /// </summary>
    public class CreateInventoryPlanRequest
    {
        public string PlanName { get; set; } = "";
        public string Scope { get; set; } = "";
        public List<string> Categories { get; set; } = new();
    }
}
