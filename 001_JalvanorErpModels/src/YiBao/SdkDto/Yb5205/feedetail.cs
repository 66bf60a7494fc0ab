namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205
{
    /// <summary>
    /// 5205 慢特病用药明细
    /// </summary>
    public class feedetail
    {
    }
}
