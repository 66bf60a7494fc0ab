namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端 BI 报表数据访问
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
    }
}
