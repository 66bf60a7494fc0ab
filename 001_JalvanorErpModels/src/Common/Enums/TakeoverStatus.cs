namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 收货验收状态（按整数存储）
    /// </summary>
    public enum TakeoverStatus
    {
        /// <summary>待验收</summary>
        NotTaken = 0,
        /// <summary>待验收</summary>
        待验收 = NotTaken,
        /// <summary>待收货</summary>
        开始处理 = NotTaken,
        /// <summary>已收货待验收</summary>
        收货 = NotTaken,
        /// <summary>验收中</summary>
        验收 = NotTaken,
        /// <summary>验收通过</summary>
        Taken = 1,
        /// <summary>验收通过</summary>
        Approved = Taken,
        /// <summary>验收通过待上架</summary>
        待上架 = Taken,
        /// <summary>验收失败</summary>
        RejectTaken = 2,
        /// <summary>验收不通过</summary>
        Rejected = RejectTaken,
        /// <summary>部分验收</summary>
        Successed = 3,
        /// <summary>部分验收</summary>
        Partial = Successed
    }
}
