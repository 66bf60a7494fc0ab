namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 顾客副屏显示状态（决定 <see cref="ScreenDisplayData"/> 用哪种版式）。
/// </summary>
public enum ScreenDisplayState
{
    /// <summary>空闲（欢迎页）</summary>
    Idle,
    /// <summary>录入商品中</summary>
    Transaction,
    /// <summary>收款中</summary>
    Payment,
    /// <summary>交易完成</summary>
    Complete
}
