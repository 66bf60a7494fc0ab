namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 审核状态
    /// </summary>
    public enum AuditStatus
    {
        /// <summary>
        /// 未审核
        /// </summary>
        UnAudit = 0, 
        /// <summary>
        /// 已审核
        /// </summary>
        AuditSuccessed = 1,
        /// <summary>
        /// 审核失败
        /// </summary>
        AuditFailed = 2,

        /// <summary>
        /// 全部
        /// 
        /// </summary>
        All = 99



    }
}
