namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 批次变动记录的单据类型（按 OrderType 的取值比较）
    /// </summary>
    public enum OrderTypeEnum
    {
        /// <summary>盘点盈亏（盘点单 PD）</summary>
        CheckTPyk = Common.Enums.OrderType.PD
    }
}
