namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 盘点明细状态
    /// </summary>
    public enum CountStatus
    {
        /// <summary>待盘</summary>
        Pending = 0,
        /// <summary>未盘（同 Pending）</summary>
        NotCounted = Pending,
        /// <summary>未盘（同 Pending）</summary>
        Uncounted = Pending,
        /// <summary>未盘（同 Pending）</summary>
        No = Pending,
        /// <summary>初始未盘（同 Pending）</summary>
        S0 = Pending,
        /// <summary>已盘</summary>
        Counted = 1,
        /// <summary>已盘（同 Counted）</summary>
        Yes = Counted,
        /// <summary>已盘（同 Counted）</summary>
        已盘 = Counted,
        /// <summary>漏盘：手工记为跳过</summary>
        ManualSkiped = 2,
        /// <summary>跳过（同 ManualSkiped）</summary>
        Skipped = ManualSkiped,
        /// <summary>漏盘：提交时由系统跳过</summary>
        ServerSkiped = 3,
        /// <summary>待调整：盘点当下批次数量与账面不一致的中间态</summary>
        PendingAdjust = 4,
        /// <summary>正常：无盈亏</summary>
        Normal = 5
    }
}
