namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>
    /// 客显副屏控制命令
    /// </summary>
    public enum SecondScreenCommand
    {
        /// <summary>查询状态</summary>
        Get = 0,
        /// <summary>打开</summary>
        Open = 1,
        /// <summary>打开</summary>
        Launch = Open,
        /// <summary>关闭</summary>
        Close = 2,
        /// <summary>隐藏</summary>
        Hide = 3,
        /// <summary>切换显示</summary>
        Toggle = 4,
        /// <summary>交换屏幕</summary>
        Swap = 5
    }
}
