namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304
{
    /// <summary>
    /// 1304 查询结果行
    /// </summary>
    public class data
    {
    }
}
