namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// 上报费用明细
    /// </summary>
    public class YbFeeDetail
    {
    }

    /// <summary>
    /// 上报销售信息
    /// </summary>
    public class YbSelInfo
    {
    }

    /// <summary>
    /// 上报销售退货信息
    /// </summary>
    public class YbSelInfoR
    {
    }
}
