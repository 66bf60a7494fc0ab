namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 盘点单状态（按整数存储）
    /// </summary>
    public enum InventoryStatus
    {
        /// <summary>草稿</summary>
        Draft = 0,
        /// <summary>未开始（同 Draft）</summary>
        NotStart = Draft,
        /// <summary>新建（同 Draft）</summary>
        C1 = Draft,
        /// <summary>盘点中</summary>
        Counting = 1,
        /// <summary>盘点中</summary>
        InProgress = Counting,
        /// <summary>盘点中</summary>
        Progress = Counting,
        /// <summary>已发布盘点</summary>
        CountPublished = Counting,
        /// <summary>已发布扫码盘点</summary>
        BarcodePublished = Counting,
        /// <summary>已冻结</summary>
        Locked = 2,
        /// <summary>盘点暂停</summary>
        CountHalted = Locked,
        /// <summary>扫码盘点暂停</summary>
        BarcodeHalted = Locked,
        /// <summary>待审核</summary>
        Submitted = 3,
        /// <summary>审核中</summary>
        Reviewing = Submitted,
        /// <summary>盘点结束</summary>
        CountEnded = Submitted,
        /// <summary>扫码盘点结束</summary>
        BarcodeCounted = Submitted,
        /// <summary>待复盘</summary>
        WaitingRecount = 4,
        /// <summary>已审核</summary>
        Approved = 5,
        /// <summary>已完成</summary>
        Completed = 6,
        /// <summary>已完成</summary>
        InventoryCompleted = Completed,
        /// <summary>已取消</summary>
        Cancelled = 7,
        /// <summary>已取消</summary>
        已取消 = Cancelled
    }
}
