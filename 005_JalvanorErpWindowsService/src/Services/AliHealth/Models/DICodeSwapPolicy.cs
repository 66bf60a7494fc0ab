namespace Jalvanor.Erp.Windows.Service.Services.AliHealth.Models
{
    /// <summary>
    /// DI 码已绑定到其他商品时的换绑定策略（DICodeSwapConfirmModal 三选一的结果）
    /// </summary>
    public enum DICodeSwapPolicy
    {
        /// <summary>未换绑定（DI 码未绑定其他商品）</summary>
        None,
        /// <summary>只把这一个 DI 码从原商品移到新商品，原商品其他 DI 码保留</summary>
        SingleOnly,
        /// <summary>移到新商品并清空原商品全部 DI 绑定</summary>
        ClearOldGoods,
    }
}
