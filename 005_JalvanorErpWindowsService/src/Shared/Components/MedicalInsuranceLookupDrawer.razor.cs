/*
 * A two-step drawer for looking up medical insurance consumable records and handing one back to
 * its host component. OpenAsync resets every piece of state and runs a first search when a keyword
 * is given. SearchData and ChangePageAsync both go through LoadData, which queries NhsaLookup and
 * fills TableData and vTotalCount. Choosing a row asks the host's DiffRowsBuilder for comparison
 * rows and moves to step 2. Confirming sends the chosen row and the ticked field keys to
 * OnDrugSelected and closes the drawer. TotalPages and GetVisiblePages derive the pager from
 * vTotalCount and vPageSize.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Nhsa;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public partial class MedicalInsuranceLookupDrawer
    {
        private bool Visible = false;

        // 步骤 1：选择耗材；步骤 2：确认字段（逐行勾选底仓 ↔ 医保新值，「确认覆盖」才写入底仓）
        private int Step = 1;

        // 数据查询条件
        private string vKeyword = "";
        private string vFactory = "";

        // 查询结果
        private string vHint = "";

        // GoodType 固定医疗器械品种
        private string vGoodType = "YiLiaoQiXie";

        // 分页状态
        private int vPageNo = 1;
        private int vPageSize = 20;
        private bool Loading = false;
        /// <summary>
        /// Feeds TotalPages; every failed query resets it to 0, which collapses the pager to a
        /// single page.
        /// </summary>
        private int vTotalCount = 0;
        private List<MedicalInsuranceLookupResult> TableData = [];

        // 选中的耗材（步骤1的选择缓存，点「确认替换字段」后再回传给父组件）
        private MedicalInsuranceLookupResult? PickedRow;

        // 字段对照行（宿主构建，勾选交给面板内部维护）
        private List<SyncFieldDiffPanel.DiffRow> DiffRows = [];

        // 注入服务
        [Inject]
        private AppMessageService Message { get; set; } = default!;

        [Inject]
        private NhsaLookupService NhsaLookup { get; set; } = default!;

        // 参数：选择耗材后回调
        [Parameter]
        public EventCallback<MedicalLookupSelection> OnDrugSelected { get; set; }

        // 参数：宿主提供的「底仓 → 医保新值」字段对照构建器（每个宿主对应自己的实体/字段映射）
        [Parameter]
        public Func<MedicalInsuranceLookupResult, List<SyncFieldDiffPanel.DiffRow>>? DiffRowsBuilder { get; set; }


        // 方法：打开
        public async Task OpenAsync(string keyword, string goodType = "YiLiaoQiXie")
        {
            Visible = true;
            Step = 1;
            vKeyword = keyword ?? "";
            vFactory = "";
            // A blank or whitespace goodType falls back to the default kind instead of being sent
            // as-is.
            vGoodType = string.IsNullOrWhiteSpace(goodType) ? "YiLiaoQiXie" : goodType;
            vPageNo = 1;
            vPageSize = 20;
            vTotalCount = 0;
            TableData = [];
            vHint = "";
            PickedRow = null;
            DiffRows = [];
            // Renders the cleared drawer before the awaited search, so results from a previous
            // opening never show meanwhile.
            StateHasChanged();

            // With no keyword the drawer opens on an empty table and waits for the user, without
            // the warning SearchData would give.
            if (!string.IsNullOrWhiteSpace(vKeyword))
            {
                await LoadData();
            }
        }

        // 关闭
        private void OnCloseClick()
        {
            Visible = false;
        }

        // 返回步骤 1（重选耗材）
        private void OnBackClick()
        {
            // Clearing PickedRow makes OnConfirmReplaceAsync do nothing until a row is chosen
            // again; TableData is kept, so step 1 shows the last results.
            Step = 1;
            PickedRow = null;
            DiffRows = [];
        }

        // 搜索
        private async Task SearchData()
        {
            // 医保通用名与耗材企业只要一个非空即放行
            if (string.IsNullOrWhiteSpace(vKeyword) && string.IsNullOrWhiteSpace(vFactory))
            {
                await Message.Warning("请至少输入医保通用名或耗材企业");
                return;
            }
            // New criteria may yield fewer pages than the current page number, so the search
            // restarts at page 1.
            vPageNo = 1;
            await LoadData();
        }

        // 加载数据
        private async Task LoadData()
        {
            Loading = true;
            vHint = "";
            // Renders the loading state before the await so it is visible while the query runs.
            StateHasChanged();

            try
            {
                // 复合查询：医保通用名与耗材企业至少输入其一，两者都输入时按 AND 组合查询
                var vInput = new MedicalInsuranceLookupInput
                {
                    Keyword = (vKeyword ?? string.Empty).Trim(),
                    Factory = (vFactory ?? string.Empty).Trim(),
                    GoodType = vGoodType,
                    PageNo = vPageNo,
                    PageSize = vPageSize
                };

                var vResult = await NhsaLookup.SearchAsync(vInput);
                // A null result is treated like an empty page rather than throwing.
                TableData = vResult?.List ?? [];
                vTotalCount = vResult?.Total ?? 0;

                if (TableData.Count == 0)
                {
                    vHint = "未找到匹配的医保耗材数据，请尝试其他关键词";
                }
            }
            catch (TimeoutException)
            {
                // A timeout gets a retry warning instead of the generic error message.
                await Message.Warning("医保数据查询超时，请重试");
                TableData = [];
                vTotalCount = 0;
            }
            catch (Exception ex)
            {
                await Message.Error("查询失败: " + ex.Message);
                TableData = [];
                vTotalCount = 0;
            }
            finally
            {
                // Runs on success and on both failure paths, so the loading indicator is always
                // cleared.
                Loading = false;
                StateHasChanged();
            }
        }

        // 点击「选择」：进入步骤 2，展示「底仓现值 ↔ 医保新值」对照，确认后覆盖
        private async Task OnSelectClick(MedicalInsuranceLookupResult drug)
        {
            if (DiffRowsBuilder is null)
            {
                // The drawer stays on step 1 because there is nothing to compare against.
                await Message.Error("字段对照构建器未配置（DiffRowsBuilder），无法进入确认步骤");
                return;
            }

            PickedRow = drug;
            // A null list from the builder still enters step 2, with an empty comparison.
            DiffRows = DiffRowsBuilder(drug) ?? [];
            Step = 2;
        }

        // 用户在面板点「确认覆盖」：把选中行 + 勾选的行 key 回传给宿主，宿主自己 Map
        private async Task OnConfirmReplaceAsync(HashSet<string> picked)
        {
            if (PickedRow is null)
            {
                return;
            }

            await OnDrugSelected.InvokeAsync(new MedicalLookupSelection
            {
                Medical = PickedRow,
                PickedFields = picked ?? []
            });
            // The drawer closes only after the host callback finishes; if the callback throws, it
            // stays open.
            Visible = false;
            StateHasChanged();
        }

        // 总页数
        private int TotalPages => vPageSize > 0
            ? Math.Max(1, (int)Math.Ceiling((double)vTotalCount / vPageSize))
            : 1;

        // 切换页码
        private async Task ChangePageAsync(int page)
        {
            // Example: 45 records at 20 per page give 3 pages, so a request for page 5 loads page
            // 3; with 0 records only page 1 exists.
            var vNewPage = Math.Clamp(page, 1, TotalPages);
            // Re-selecting the current page triggers no reload.
            if (vNewPage == vPageNo)
            {
                return;
            }
            vPageNo = vNewPage;
            await LoadData();
        }

        // 计算可见页码（支持省略号）
        private IEnumerable<int?> GetVisiblePages()
        {
            // Seven or fewer pages are all listed, with no ellipsis.
            if (TotalPages <= 7)
            {
                return Enumerable.Range(1, TotalPages).Select(x => (int?)x);
            }

            var vCur = Math.Clamp(vPageNo, 1, TotalPages);
            // A null entry stands for an ellipsis; the first and last pages are always included.
            var vPages = new List<int?> { 1 };

            int vStart, vEnd;
            // With 10 pages: current 2 gives 1,2,3,4,…,10; current 9 gives 1,…,7,8,9,10; current 5
            // gives 1,…,4,5,6,…,10.
            if (vCur <= 3)
            {
                vStart = 2; vEnd = 4;
            }
            else if (vCur >= TotalPages - 2)
            {
                vStart = TotalPages - 3; vEnd = TotalPages - 1;
            }
            else
            {
                vStart = vCur - 1; vEnd = vCur + 1;
            }

            // An ellipsis is added only when pages between 1 and the window are skipped.
            if (vStart > 2)
            {
                vPages.Add(null);
            }

            for (int i = vStart; i <= vEnd; i++)
            {
                vPages.Add(i);
            }

            if (vEnd < TotalPages - 1)
            {
                vPages.Add(null);
            }

            vPages.Add(TotalPages);

            return vPages;
        }

        // 步骤指示器文案
        private static readonly List<string> StepDefs = ["选择耗材", "确认替换字段"];
    }
}
