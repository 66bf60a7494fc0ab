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
        All = 99,

        /// <summary>未审核（同 UnAudit）</summary>
        Pending = UnAudit,
        /// <summary>未审核（同 UnAudit）</summary>
        NotAudited = UnAudit,
        /// <summary>未审核（同 UnAudit）</summary>
        Unaudited = UnAudit,
        /// <summary>待审核（同 UnAudit）</summary>
        待审核 = UnAudit,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        Approved = AuditSuccessed,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        Aproved = AuditSuccessed,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        Audited = AuditSuccessed,
        /// <summary>审核通过（同 AuditSuccessed）</summary>
        Pass = AuditSuccessed,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        已审核 = AuditSuccessed,
        /// <summary>审核通过（同 AuditSuccessed）</summary>
        审核通过 = AuditSuccessed,
        /// <summary>审核失败（同 AuditFailed）</summary>
        Reject = AuditFailed,
        /// <summary>审核失败（同 AuditFailed）</summary>
        Rejected = AuditFailed,
        /// <summary>全部（同 All）</summary>
        全部 = All
    }
}
