using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 门特诊对账系统 - POS终端交易流水 - 业务归档
/// 三层: 销售单(定点CRUD) → p_log(定点修正/作废) → n_log_detail(明细级只读)
/// 另含冲负单标记管理
/// </summary>
[Route("/management/yb/pos-trade-archive")]
public partial class YbPosTradeArchivePage : ComponentBase
{
    /// <summary>
    /// Each data set has its own loading flag, so one slow query marks only its own section busy
    /// and the others stay usable.
    /// </summary>
    private bool SaleLoading;
    private bool LogLoading;

    // 明细查看
    private bool LogDetailView;
    /// <summary>
    /// Kept apart from LogDetailView, so whether the detail view is shown and whether its rows are
    /// still loading are tracked separately.
    /// </summary>
    private bool LogDetailLoading;

    // ═══ 冲负单标记管理 ═══
    private bool ReversalLogLoading;
    /// <summary>重算日志日期滚动窗口 - 开始日期(null = 不限)</summary>
    private System.DateTime? ReversalLogStartDate;
    /// <summary>重算日志日期滚动窗口 - 结束日期(null = 不限)</summary>
    private System.DateTime? ReversalLogEndDate;
    /// <summary>
    /// Loading the reversal marks and running a reversal are two separate flags, so one can be true
    /// while the other is false.
    /// </summary>
    private bool ReversalLoading;
    private bool Reversing;
    /// <summary>冲负单标记 - 显示全部重算</summary>
    private bool ReversalShowAll;

    /// <summary>
    /// The manual reversal dialog's visibility is kept apart from ManualReversing, its own
    /// in-progress flag.
    /// </summary>
    private bool vManualModalVisible;
    private bool ManualReversing;

    // ═══ 就诊信息 ═══
    private bool VisitLoading;

    // ═══ 诊断信息 ═══
    private bool DiagnosisLoading;

    // ═══ 医保结算 ═══
    private bool SettleLoading;

    // ═══ 门特费用明细 ═══
    private bool CostLoading;

    // ═══ 单病种、门慢、门诊规定、药品用量 ═══
    private bool ChronicLoading;
    private bool CumLoading;
    private bool DesignatedLoading;
}
