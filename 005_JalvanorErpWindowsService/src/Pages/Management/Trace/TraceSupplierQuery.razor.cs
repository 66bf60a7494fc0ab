/*
 * Lists local suppliers with keyword and sync-status filters and paging, and links each supplier
 * to a platform enterprise. BindingDataSource builds the query from the filter fields and the
 * shared pager, then fills the table. The match dialog is a sequence: OnMatchClick records the
 * target supplier and seeds the keyword, OnMatchSearchClick fetches candidates through ApiService,
 * and OnApplyMatchClick writes the chosen RefEntId/EntId back through SupplierDal and reloads the
 * list. The upload drawer is opened from a row and reloads the list once it saves.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.AspNetCore.Components;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

/// <summary>
/// 追溯码 - 往来单位查询模块
/// 只做两件事：
///   1. 从本地供货商表查询（复用 SupplierDal，不依赖上游平台）
///   2. 点击操作按钮把 RefEntId / EntId 绑定到本地供货商
/// </summary>
[Route("/management/trace/supplier-query")]
public partial class TraceSupplierQuery : ComponentBase
{
    #region 注入

    [Inject] private AliHealthBlazorApiService ApiService { get; set; } = null!;
    [Inject] private SupplierDal SupplierDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    #endregion

    #region 查询条件

    private string vKeyword = "";

    /// <summary>
    /// 是否已同步（本地有没有 RefEntId）
    /// </summary>
    private string vSyncFilter = "all";

    #endregion

    #region 列表数据

    private List<SupplierDto> TableData = [];
    /// <summary>
    /// The same instance goes into every query and receives TotalCount back, so page index and
    /// total persist across reloads.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
    private bool Loading = false;

    #endregion

    #region 匹配企业对话框状态

    private bool vMatchVisible = false;
    private bool vMatchLoading = false;
    private string vMatchKeyword = "";
    private List<MatchCandidate> MatchCandidates = [];
    /// <summary>
    /// Set when the dialog opens and cleared on apply or cancel; OnApplyMatchClick refuses to write
    /// while it is null.
    /// </summary>
    private SupplierDto? MatchTargetSupplier = null;

    #endregion

    #region 抽屉状态

    private bool vReportVisible = false;
    private SupplierDto? ReportSupplier = null;

    #endregion

    #region 生命周期

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    #endregion

    #region 数据加载

    private async Task BindingDataSource()
    {
        try
        {
            Loading = true;

            GetSupplierParam param = new GetSupplierParam
            {
                Keyword = vKeyword?.Trim() ?? "",
                PagerInfo = vPagerInfo,
                IsSynced = vSyncFilter == "synced" ? true : vSyncFilter == "not_synced" ? false : null
            };

            // The DAL call is synchronous, so it runs on a pool thread to keep the UI responsive
            // while it works.
            PageList<SupplierDto>? pageList = await Task.Run(() => { return SupplierDal.GetSupplierList(param); });

            // On a null result the table keeps its previous rows and total.
            if (pageList != null)
            {
                TableData = pageList.Values ?? [];
                // TotalCount counts the keyword and sync filter matches, as the DAL applies both
                // before paging.
                vPagerInfo.TotalCount = pageList.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // Loading is still reset in finally, and the earlier rows stay on screen.
            await Message.Error("加载供货商列表失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returns to the first page so a narrower filter cannot leave the pager past the last
        // page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vSyncFilter = "all";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    #endregion

    #region 匹配企业

    /// <summary>
    /// 从供货商行打开"匹配企业"对话框：默认用企业名（无则用供货商名）查询平台企业列表，
    /// 点击候选项把 RefEntId / EntId 直接写回本地供货商。
    /// </summary>
    private async Task OnMatchClick(SupplierDto item)
    {
        (bool isValid, string errorMessage) = ApiService.ValidateConfig();
        if (!isValid)
        {
            await Message.Warning(errorMessage);
            return;
        }

        MatchTargetSupplier = item;
        // A blank CompanyName falls back to SupplierName, for example "" and "Acme" give "Acme".
        vMatchKeyword = !string.IsNullOrWhiteSpace(item.CompanyName) ? item.CompanyName : item.SupplierName;
        // Clears candidates left over from a previously matched supplier.
        MatchCandidates = [];
        vMatchVisible = true;
        // 首次打开先清空 StateHasChanged 触发一次渲染，让对话框立即显示
        StateHasChanged();

        await OnMatchSearchClick();
    }

    private async Task OnMatchSearchClick()
    {
        // If both names were blank the dialog stays open and empty until a keyword is typed.
        if (string.IsNullOrWhiteSpace(vMatchKeyword))
        {
            await Message.Warning("请输入企业名称关键字");
            return;
        }

        try
        {
            vMatchLoading = true;
            // Renders before the await so the spinner shows while the platform call runs.
            StateHasChanged();

            (List<AlibabaAlihealthDrugLsydGetentinfolistResponse.TopEntInfoRespDtoDomain>? list, string? error) = await ApiService.GetEntInfoListAsync(vMatchKeyword.Trim());
            // A reported error wins over any list returned with it.
            if (error != null)
            {
                await Message.Error(error);
                MatchCandidates = [];
                return;
            }

            if (list == null || list.Count == 0)
            {
                await Message.Warning("未查询到匹配的企业，请尝试调整关键字");
                MatchCandidates = [];
                return;
            }

            MatchCandidates = list.Select(BuildCandidate).ToList();
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
            MatchCandidates = [];
        }
        finally
        {
            vMatchLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Asks for confirmation first; declining leaves the dialog and its candidates untouched.
    /// </summary>
    private async Task OnApplyMatchClick(MatchCandidate candidate)
    {
        if (MatchTargetSupplier == null)
        {
            await Message.Error("未指定目标供货商");
            return;
        }

        bool confirmed = await Message.ConfirmAsync(
            $"确定把 RefEntId「{candidate.RefEntId}」/ EntId「{candidate.EntId}」写回到供货商「{MatchTargetSupplier.SupplierName}」？",
            "请确认");
        if (!confirmed)
        {
            return;
        }

        try
        {
            // Any exception thrown by the update reaches the catch below.
            await Task.Run(() =>
            {
                return SupplierDal.UpdateSupplierRefEntId(new UpdateSupplierEntIdParam
                {
                    Id = MatchTargetSupplier.Id.ToString(),
                    RefEntId = candidate.RefEntId,
                    EntId = candidate.EntId
                });
            });

            await Message.Success($"已绑定到供货商「{MatchTargetSupplier.SupplierName}」");
            vMatchVisible = false;
            MatchTargetSupplier = null;
            // Reloads so the row reflects its new binding and sync state.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            // The dialog and its target are kept, so the user can pick again after a failure.
            await Message.Error("绑定失败: " + ex.Message);
        }
    }

    private void OnMatchCancel()
    {
        vMatchVisible = false;
        MatchTargetSupplier = null;
        MatchCandidates = [];
    }

    private static MatchCandidate BuildCandidate(AlibabaAlihealthDrugLsydGetentinfolistResponse.TopEntInfoRespDtoDomain x)
    {
        // Maps the audit code to a label and tag colour, for example 2 gives "未通过" in red; any
        // code other than 0, 1 or 2 gives "未知" with "default".
        var (status, color) = x.AuditStatus switch
        {
            1 => ("已通过", "green"),
            0 => ("审核中", "orange"),
            2 => ("未通过", "red"),
            _ => ("未知", "default")
        };

        // Joins the non-blank parts with no separator, so "A", null, "C" gives "AC".
        string region = string.Join("", new[] { x.ProvName, x.CityName, x.AreaName }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // Null platform fields become empty strings so the view and the write-back never receive
        // null.
        return new MatchCandidate
        {
            EntName = x.EntName ?? "",
            UniqueCode = x.UniqueCode ?? "",
            LicTypeName = x.LicTypeName ?? "",
            RegionDisplay = region,
            AuditStatusText = status,
            AuditStatusColor = color,
            RefEntId = x.RefEntId ?? "",
            EntId = x.EntId ?? ""
        };
    }

    #endregion

    /// <summary>
    /// 打开"上传信息"抽屉
    /// </summary>
    private async Task OnUploadClick(SupplierDto item)
    {
        (bool isValid, string errorMessage) = ApiService.ValidateConfig();
        if (!isValid)
        {
            await Message.Warning(errorMessage);
            return;
        }

        // The drawer reads the supplier it edits from this field.
        ReportSupplier = item;
        vReportVisible = true;
        StateHasChanged();
    }

    /// <summary>
    /// 维护资料保存后，刷新供货商列表
    /// </summary>
    private async Task OnReportSaved()
    {
        // Closes the drawer before reloading so the refreshed list is visible.
        vReportVisible = false;
        await BindingDataSource();
    }

    /// <summary>
    /// 候选企业（平台侧企业列表）
    /// </summary>
    public class MatchCandidate
    {
        public string EntName { get; set; } = "";
        public string UniqueCode { get; set; } = "";
        public string LicTypeName { get; set; } = "";
        public string RegionDisplay { get; set; } = "";
        public string AuditStatusText { get; set; } = "";
        /// <summary>
        /// Same fallback colour BuildCandidate uses for an unknown audit code.
        /// </summary>
        public string AuditStatusColor { get; set; } = "default";
        /// <summary>
        /// Together with EntId, this is the value pair OnApplyMatchClick writes back to the
        /// supplier.
        /// </summary>
        public string RefEntId { get; set; } = "";
        public string EntId { get; set; } = "";
    }
}
