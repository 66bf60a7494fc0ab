namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 漏盘处理策略
    /// </summary>
    public enum SkipPolicyEnum
    {
        /// <summary>由系统记为跳过</summary>
        Skipped = 0,
        /// <summary>手工记为跳过</summary>
        BookAsSkip = 1
    }
}
