namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5501A
{
    /// <summary>
    /// 5501A 查询结果行
    /// </summary>
    public class data
    {
    }
}
