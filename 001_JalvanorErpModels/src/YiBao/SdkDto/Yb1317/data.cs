namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1317
{
    /// <summary>
    /// 1317 查询结果行
    /// </summary>
    public class data
    {
    }
}
