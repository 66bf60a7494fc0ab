namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1312
{
    /// <summary>
    /// 1312 查询结果行
    /// </summary>
    public class data
    {
    }
}
