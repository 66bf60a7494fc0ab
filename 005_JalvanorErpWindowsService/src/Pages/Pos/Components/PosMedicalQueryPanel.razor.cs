/*
 * Backs a point-of-sale panel with two tabs: a medical-insurance card read that shows the holder's
 * details and account balances, and a list of card-swipe bill logs. A card read first requires the
 * current user's sign number. It then calls the insurance service on a background thread and maps
 * the filled-in parameter object into view models. The records tab loads logs from the data layer
 * for a date range, automatically on the first switch to it. Both flows set a loading flag and
 * re-render before and after the background work, so progress and results appear promptly.
 */
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosMedicalQueryPanel
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private YbBillLogDal BillLogDal { get; set; } = null!;
    [Inject] private IMedicalSiService Si { get; set; } = null!;

    /// <summary>tab：balance（医保余额查询）/ records（医保刷卡记录）</summary>
    private string ActiveTab = "balance";

    // ===== 余额查询 tab =====
    private bool Reading;
    private string ReadError = string.Empty;
    private BalanceVm? Info;

    // ===== 刷卡记录 tab =====
    private DateTime vStartDate = new(DateTime.Now.Year, DateTime.Now.Month, 1);
    /// <summary>
    /// Together with vStartDate, the default range runs from the first day of the current month to
    /// today.
    /// </summary>
    private DateTime vEndDate = DateTime.Today;
    private bool RecLoading;
    private bool RecordsLoaded;
    private List<YbBillLogEntity> Records = new();

    private async Task OnCloseClick() => await OnClose.InvokeAsync();

    private async Task OnReadClick(OperType type)
    {
        // Without a sign number no card read is attempted, and Info is cleared so an earlier
        // result is not shown beside the error.
        if (string.IsNullOrWhiteSpace(CurrentUser.SignNo))
        {
            ReadError = "未完成医保签到，请先在收银主页执行医保签到后再查询。";
            Info = null;
            return;
        }

        // Earlier results and errors are cleared before reading, so only the outcome of this read
        // is displayed.
        Reading = true;
        ReadError = string.Empty;
        Info = null;
        // 进入读卡前先把"读取医保信息…"加载提示刷出来，用户才看得到反馈
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter
            {
                OpCardType = type,
                IsUseFrmYBOP = true,
            };
            // 签到号由系统维护（随登录注入），不由用户输入
            para.Input.sign_no = CurrentUser.SignNo;

            // ISiInterfaceUtility.GetRemainAmount 读医保信息并给 para 赋值，返回值（余额）此处不使用。
            await Task.Run(() => Si.GetRemainAmount(ref para));

            // The service reports failure through Output.Error rather than by throwing. Returning
            // here leaves Info null, and the finally block still clears Reading.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                ReadError = para.Output.Error;
                return;
            }

            // 页面展示全部取自 para：人员信息取自 para.baseinfo，
            // 参保险种与个人账户余额取自 para.insuinfos。
            var vm = new BalanceVm
            {
                Name = para.baseinfo?.psn_name ?? para.Name ?? string.Empty,
                Sex = para.baseinfo?.gend ?? para.Sex ?? string.Empty,
                Age = para.baseinfo?.age ?? para.Age ?? string.Empty,
                CertNo = para.baseinfo?.certno ?? para.certno ?? string.Empty,
                PsnNo = para.baseinfo?.psn_no ?? para.PersonalCode ?? string.Empty,
            };
            // The person fields above prefer baseinfo, then para's own properties, then an empty
            // string. A null insuinfos gives an empty Insurances list instead of an exception.
            foreach (var i in para.insuinfos ?? new List<insuinfo>())
            {
                vm.Insurances.Add(new InsVm
                {
                    Insutype = i.insutype ?? string.Empty,
                    Insuplc = i.insuplc_admdvs ?? string.Empty,
                    Balance = i.balc,
                });
            }
            // Info is assigned only after mapping completes, so a failure partway through never
            // shows partial data.
            Info = vm;
        }
        catch (Exception ex)
        {
            // Read failures appear inline through ReadError, whereas LoadRecords reports its
            // failures through the message service.
            ReadError = "读取医保信息异常：" + ex.Message;
        }
        finally
        {
            Reading = false;
            // 后台 Task.Run 之后 Blazor 可能不会自动重渲染，显式刷新确保结果立即显示
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>切到"医保刷卡记录"tab，并在首次进入时自动查询（默认本月）。</summary>
    private async Task OnSwitchRecordsTab()
    {
        ActiveTab = "records";
        // RecordsLoaded is set only after a successful load, so a failed first load is retried on
        // the next switch to this tab.
        if (!RecordsLoaded) await LoadRecords();
    }

    private async Task LoadRecords()
    {
        RecLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var from = vStartDate.Date;
            // The upper bound is midnight after the end day, so the range passed to the query
            // covers the whole end day.
            var to = vEndDate.Date.AddDays(1);
            var list = await Task.Run(() => BillLogDal.ListBillDetail(from, to));
            Records = list ?? new List<YbBillLogEntity>();
            RecordsLoaded = true;
        }
        catch (Exception ex)
        {
            // On failure, Records keeps its previous contents and RecordsLoaded is left unchanged.
            await Message.Error("查询医保刷卡记录失败：" + ex.Message);
        }
        finally
        {
            RecLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Gender code 1 maps to male and 2 to female; any other value, including null, gives an empty
    /// string.
    /// </summary>
    private static string SexText(string? g) => g switch { "1" => "男", "2" => "女", _ => string.Empty };

    /// <summary>
    /// Unlisted codes are shown with the raw code, and a null or empty code gets the generic
    /// insurance label.
    /// </summary>
    private static string InsutypeText(string? t) => t switch
    {
        "310" => "职工医保",
        "390" => "城乡居民",
        "320" => "公务员医疗补助",
        "330" => "大额医疗",
        "340" => "离休",
        _ => string.IsNullOrEmpty(t) ? "医保" : $"险种 {t}",
    };

    /// <summary>
    /// A parseable value is formatted to two decimals with group separators in the current culture,
    /// for example "1234.5" becomes "1,234.50". Null or empty gives "0.00", and unparseable text is
    /// returned unchanged.
    /// </summary>
    private static string Money(string? s)
        => decimal.TryParse(s, out var d) ? d.ToString("N2") : (string.IsNullOrEmpty(s) ? "0.00" : s!);

    /// <summary>退费行判定：medfee_sumamt 为负数。</summary>
    private static bool IsRefundRow(YbBillLogEntity r)
        => decimal.TryParse(r.medfee_sumamt, out var v) && v < 0;

    /// <summary>
    /// Holds the result of one card read, filled only from the service's output.
    /// </summary>
    private class BalanceVm
    {
        public string Name = string.Empty;
        public string Sex = string.Empty;
        public string Age = string.Empty;
        public string CertNo = string.Empty;
        public string PsnNo = string.Empty;
        public List<InsVm> Insurances = new();
    }

    private class InsVm
    {
        public string Insutype = string.Empty;
        public string Insuplc = string.Empty;
        /// <summary>
        /// Copied straight from balc, with no parsing.
        /// </summary>
        public decimal Balance;
    }
}
