/*
 * Holds the in-memory state behind a tabbed page for browsing POS medical-insurance trade records:
 * which tab is active, each tab's filter inputs, its pager and the rows it currently shows. The
 * date ranges default to the start of the current month through the end of today via
 * DateInitService, except the chronic-illness start date, which is today minus three months, and
 * the year-month picker, which starts on the first day of the current month. Every pager starts at
 * page 1 with PagerInfo.DefaultListPageSize, and every table list starts empty, so each grid has
 * no rows until data is put into its list. The manual reversal fields form shared state:
 * MarkManualReversed reads vManualOmsgid at call time, trims it, and passes it with state code 2
 * to CallLogDal.UpdateState, returning that call's boolean result. vManualOmsgid starts as
 * string.Empty, so it has to be set before MarkManualReversed runs, or the trimmed empty string is
 * what gets passed.
 */
using System.Text.Json;
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205;
using SdkDto = Jalvanor.Erp.Models.YiBao.SdkDto;
using feedetail = Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205.feedetail;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Serilog;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// POS医保交易档案页
/// </summary>
public partial class YbPosTradeArchivePage
{
    #region ---------------- Tab切换 ----------------

    /// <summary>当前激活Tab</summary>
    private string ActiveTab = "sale-main";

    #endregion

    #region ---------------- Tab2: 销售单医保明细 ----------------

    /// <summary>销售单明细 - 开始日期</summary>
    private DateTime? SaleStartDate = DateInitService.GetMonthStart();
    /// <summary>销售单明细 - 结束日期</summary>
    private DateTime? SaleEndDate = DateInitService.GetTodayEnd();
    /// <summary>销售单明细 - 关键字</summary>
    private string SaleKeyword = "";
    /// <summary>销售单明细 - 分页</summary>
    private PagerInfo SalePagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };
    /// <summary>销售单明细 - 数据源</summary>
    private List<YbSaleMainRow> SaleTableData = [];

    #endregion

    #region ---------------- Tab3: 购药医保记录 ----------------

    /// <summary>购药医保记录 - 开始日期</summary>
    private DateTime? LogStartDate = DateInitService.GetMonthStart();
    /// <summary>购药医保记录 - 结束日期</summary>
    private DateTime? LogEndDate = DateInitService.GetTodayEnd();
    /// <summary>购药医保记录 - 个人编号</summary>
    private string LogPsnNo = "";
    /// <summary>购药医保记录 - 分页</summary>
    private PagerInfo LogPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };
    /// <summary>购药医保记录 - 主列表数据（按setl_id分组）</summary>
    private List<YbBillLogEntity> LogTableData = [];
    /// <summary>购药医保记录 - 当前展示的销售单号</summary>
    private string LogDetailSaleNo = "";
    /// <summary>购药医保记录 - 明细列表数据</summary>
    private List<TradeSaleListEntity> LogDetailData = [];

    #region ---------------- Tab7: 冲正交易日志 ----------------

    /// <summary>
    /// Pager for the reversal transaction log table; like the other pagers here it starts at page 1
    /// with PagerInfo.DefaultListPageSize. It is a separate instance from the pagers of the other
    /// tables, including the manual reversal candidate list, so changing the page of one table
    /// leaves the position of every other table unchanged.
    /// </summary>
    private PagerInfo ReversalLogPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
    /// <summary>
    /// Rows of the reversal log currently on screen, typed as YbChongzhengLogEntity. It starts as
    /// an empty collection rather than null, so the table can bind before any query runs and shows
    /// no rows. It is a different list from ReversalTableData, which holds YbcalllogEntity call-log
    /// rows for manual reversal, so filling one never changes the other.
    /// </summary>
    private List<YbChongzhengLogEntity> ReversalLogTableData = [];

    #endregion


    #region ---------------- 复用：手动冲正功能 ----------------

    /// <summary>获取需要冲正的交易列表（业务交易中已调用成功但未取消的）</summary>
    private List<YbcalllogEntity> ReversalTableData = [];
    /// <summary>选中的待冲正交易</summary>
    private List<YbcalllogEntity> ReversalSelectedRows = [];

    /// <summary>手动冲正 - 冲正信息</summary>
    private string vManualOinfno = "2102";
    /// <summary>手动冲正 - 交易流水号</summary>
    private string vManualOmsgid = string.Empty;
    /// <summary>手动冲正 - 个人编号</summary>
    private string vManualPsnNo = string.Empty;
    /// <summary>手动冲正 - 参保地</summary>
    private string vManualInsuplcAdmdvs = string.Empty;

    #endregion

    #endregion

    #region ---------------- Tab4: 就诊信息 ----------------

    /// <summary>Tab4 - 个人编号</summary>
    private string vPersonalCode = "";
    /// <summary>Tab4 - 住院/门诊号</summary>
    private string vHospitalNumber = "";
    /// <summary>Tab4 - 当 bizappytype=02 时结算号必填</summary>
    private string vSettlementNumber = "";
    /// <summary>Tab4 - 开始日期</summary>
    private DateTime? vBeginTime = DateInitService.GetMonthStart();
    /// <summary>Tab4 - 结束日期</summary>
    private DateTime? vEndTime = DateInitService.GetTodayEnd();
    /// <summary>Tab4 - 按本月查询</summary>
    private DateTime? vYearMonthDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
    /// <summary>Tab4 - 待遇类型</summary>
    private string vMedType = "41";
    /// <summary>Tab4 - 业务场景</summary>
    private string vBizAppyType = "01";

    /// <summary>Tab4 - 就诊信息表格数据</summary>
    private List<SdkDto.mdtrtinfo> VisitTableData = [];
    /// <summary>Tab4 - 就诊信息分页</summary>
    private PagerInfo VisitPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };
    /// <summary>Tab4 - 诊断信息表格数据</summary>
    private List<SdkDto.diseinfo> DiagnosisTableData = [];
    /// <summary>Tab4 - 诊断信息分页</summary>
    private PagerInfo DiagnosisPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };
    /// <summary>Tab4 - 结算信息 - 标准版数据</summary>
    private List<SdkDto.setlinfo> SettleStandardData = [];
    /// <summary>Tab4 - 结算信息 - 黑龙江版数据</summary>
    private List<SdkDto.setlinfo_15203> SettleHljData = [];
    /// <summary>Tab4 - 是否标准版</summary>
    private bool SettleIsStandard = true;

    #endregion

    #region ---------------- Tab5: 慢性病费用明细 ----------------

    /// <summary>Tab5 - 慢性病费用明细表格数据</summary>
    private List<DtoResult_5204> CostTableData = [];
    /// <summary>Tab5 - 慢性病费用明细分页</summary>
    private PagerInfo CostPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };

    #endregion

    #region ---------------- Tab6: 个人慢性病列表（5205）----------------

    /// <summary>Tab6 - 起始日期</summary>
    private DateTime? vChronicStartTime = DateTime.Today.AddMonths(-3);
    /// <summary>Tab6 - 个人慢病列表表格数据</summary>
    private List<feedetail> ChronicTableData = [];
    /// <summary>Tab6 - 个人慢病列表分页</summary>
    private PagerInfo ChronicPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };

    #endregion

    #region ---------------- Tab6 子面板1: 个人累计信息 ----------------

    /// <summary>Tab6 子面板 - 个人累计信息表格数据</summary>
    private List<SdkDto.cuminfo> CumTableData = [];
    /// <summary>Tab6 子面板 - 个人累计信息分页</summary>
    private PagerInfo CumPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };

    #endregion

    #region ---------------- Tab6 子面板2: 指定医药机构 ----------------

    /// <summary>Tab6 子面板 - 指定医药机构表格数据</summary>
    private List<SdkDto.psnfixmedin> DesignatedTableData = [];
    /// <summary>Tab6 子面板 - 指定医药机构分页</summary>
    private PagerInfo DesignatedPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };

    #endregion

    #region ---------------- Tab7: 业务交易日志 ----------------

    /// <summary>Tab7 – 标记为撤销状态</summary>
    private bool MarkManualReversed() => CallLogDal.UpdateState(vManualOmsgid.Trim(), 2);

    #endregion

}
