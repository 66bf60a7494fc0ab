namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1318
{
    /// <summary>
    /// 1318 查询结果行
    /// </summary>
    public class data
    {
    }
}
