namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb1316
{
    /// <summary>
    /// 1316 查询结果行
    /// </summary>
    public class data
    {
    }
}
