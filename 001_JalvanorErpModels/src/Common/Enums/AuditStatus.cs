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
        全部 = All,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        Y = AuditSuccessed,
        /// <summary>已审核、生效的追溯码记录（同 AuditSuccessed）</summary>
        SYS = AuditSuccessed,
        /// <summary>待审核：重新盘点后的盘点单（同 UnAudit）</summary>
        Normal = UnAudit,
        /// <summary>待审核（同 UnAudit）</summary>
        Auditing = UnAudit,
        /// <summary>待审核（同 UnAudit）</summary>
        审核中 = UnAudit,
        /// <summary>审核通过（同 AuditSuccessed）</summary>
        Passed = AuditSuccessed,

        /// <summary>同 UnAudit</summary>
        NoAudit = UnAudit,
        /// <summary>同 UnAudit</summary>
        UnAudited = UnAudit,
        /// <summary>同 UnAudit</summary>
        Wait = UnAudit,
        /// <summary>同 UnAudit</summary>
        待审 = UnAudit,
        /// <summary>同 UnAudit</summary>
        NonAuditStatus = UnAudit,
        /// <summary>同 AuditSuccessed</summary>
        Ok = AuditSuccessed,
        /// <summary>同 AuditSuccessed</summary>
        通过 = AuditSuccessed,
        /// <summary>同 AuditFailed</summary>
        AuditedFail = AuditFailed,
        /// <summary>同 AuditFailed</summary>
        NoPass = AuditFailed,
        /// <summary>同 AuditFailed</summary>
        NotPass = AuditFailed,
        /// <summary>未通过（尚未审核，同 UnAudit）：采购退货单页面对此状态显示审核按钮</summary>
        UnPass = UnAudit,
        /// <summary>同 AuditFailed</summary>
        NonPassStatus = AuditFailed,
        /// <summary>同 All</summary>
        AllStatus = All,
        /// <summary>审核通过（同 AuditSuccessed；与 NonAuditStatus / NonPassStatus 成组）</summary>
        AuditStatus = AuditSuccessed,
        /// <summary>已审核（同 AuditSuccessed）</summary>
        Audit = AuditSuccessed,
        /// <summary>列表筛选“全部”（同 All）</summary>
        PendingAndAudited = All
    }
}
