namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 追溯码写入前的清理策略，见 <see cref="MoncodeSaveOptions"/>。
    /// </summary>
    public enum MoncodeDeleteMode
    {
        /// <summary>不清理旧数据，仅新增/upsert</summary>
        None = 0,

        /// <summary>先按 Tenant + OrderNo + OrderType 清理，再写入</summary>
        ByOrderNo = 1,

        /// <summary>同 <see cref="ByOrderNo"/>：按单号与单据类型清理</summary>
        ByOrderAndType = ByOrderNo,
    }
}
