namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1319
{
    /// <summary>
    /// 1319 查询结果行
    /// </summary>
    public class data
    {
    }
}
