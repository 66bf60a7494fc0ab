/*
 * Lets a user browse medical-insurance catalogue data by tab key, taking rows from one of three
 * sources chosen by the active key: an in-memory snapshot of the last download, paged SQL queries
 * against local tables, or paged calls through the injected Si service. ActiveTab, the search
 * fields and vPagerInfo are shared by every path. Switching tab or resetting clears the rows and
 * the pager, and BindingDataSource then dispatches to LoadBrowseSnapshotPage, LoadFromLocalDb or
 * LoadFromApi. OnDownloadClick asks the service for the active catalogue, then either fills the
 * snapshot from its result or re-queries the local tables. The Loading and Downloading flags wrap
 * each long step, with a re-render before and after it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Dals;
using Newtonsoft.Json;
using Jalvanor.Erp.Windows.Service.Services;
using FreeSql;
using Microsoft.AspNetCore.Components;
using System.Data;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbDownloadAllPage : ComponentBase
    {
        /// <summary>
        /// Tab keys double as the interface number sent in para.Input.infno, and the labels are
        /// what the download success message shows; OnDownloadClick looks the label up with First,
        /// so a key without an entry here would throw there.
        /// </summary>
        private static readonly (string Key, string Label)[] Tabs = new (string, string)[]
        {
            ("1301", "西药中成药"),
            ("1302", "中药饮片"),
            ("1303", "医疗机构制剂"),
            ("1304", "民族药品"),
            ("1305", "医疗服务项目"),
            ("1306", "医用耗材"),
            ("1307", "疾病与诊断"),
            ("1309", "门诊慢特病种"),
            ("1312", "医保目录信息"),
            ("1314", "中医疾病"),
            ("1315", "中医症候"),
            ("1316", "目录匹配信息"),
            ("1317", "机构目录匹配"),
            ("1318", "限价信息"),
            ("1319", "先自付比例"),
            ("7209", "电子处方药品"),
        };

        /// <summary>
        /// The three sets decide the data path. LocalDbTabs and BrowseOnlyTabs share no key, and
        /// each DownloadTabs key is in exactly one of them, so a download always ends in either a
        /// snapshot refresh or a local-table reload. Keys in none of the sets, such as 1312 or
        /// 7209, go through LoadFromApi.
        /// </summary>
        private static readonly HashSet<string> LocalDbTabs = new() { "1301", "1302", "1306", "1309" };
        private static readonly HashSet<string> DownloadTabs = new() { "1301", "1302", "1303", "1305", "1306", "1307", "1309", "1314", "1315" };
        private static readonly HashSet<string> BrowseOnlyTabs = new() { "1303", "1305", "1307", "1314", "1315" };

        /// <summary>
        /// Starts on 1301, which is a local-table tab, so the first render queries the database
        /// without any tab click.
        /// </summary>
        private string ActiveTab = "1301";
        /// <summary>
        /// Holds the whole result of the last download of a browse-only tab; paging slices it in
        /// memory and never calls the service again. It is emptied on tab switch and reset, so a
        /// browse-only tab shows nothing until it is downloaded again.
        /// </summary>
        private List<DirItem> BrowseSnapshot = new();

        // 通用查询参数
        private string vKeyword = "";
        /// <summary>
        /// The start and end dates filter only the local-table queries for 1301, 1302 and 1309;
        /// vUpdateTime and the code and name fields feed only the service query, and vKeyword only
        /// the 1306 and 1309 tables.
        /// </summary>
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        private DateTime? vUpdateTime;
        private string vMedInsCode = "";
        private string vGoodName = "";
        private string vGoodCode = "";

        private bool Loading, Downloading;
        /// <summary>
        /// TotalCount drives the pager and is rewritten by whichever loader runs last.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

        private List<DirItem> TableData = new();
        private List<RxItem> RxTableData = new();

        private bool HasDownloadButton => DownloadTabs.Contains(ActiveTab);
        private bool IsLocalDb => LocalDbTabs.Contains(ActiveTab);
        private bool IsBrowseOnly => BrowseOnlyTabs.Contains(ActiveTab);

        protected override async Task OnInitializedAsync()
        {
            ResetSearchFields();
            await BindingDataSource();
        }

        /// <summary>
        /// Local-table tabs reload at once; browse-only and service tabs only re-render with empty
        /// rows, so they show data only after a download or a search.
        /// </summary>
        private async Task SwitchTab(string key)
        {
            if (ActiveTab == key) return;
            ActiveTab = key;
            ResetSearchFields();
            TableData = new List<DirItem>();
            RxTableData = new List<RxItem>();
            BrowseSnapshot = new List<DirItem>();
            vPagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = PagerInfo.DefaultListPageSize,
                TotalCount = 0
            };

            if (IsLocalDb)
            {
                await BindingDataSource();
            }
            else
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task OnSearchClick()
        {
            // A new search restarts at page 1, because the old page index may lie beyond the new
            // result count.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnResetClick()
        {
            ResetSearchFields();
            TableData = new List<DirItem>();
            RxTableData = new List<RxItem>();
            BrowseSnapshot = new List<DirItem>();
            vPagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = PagerInfo.DefaultListPageSize,
                TotalCount = 0
            };
        }

        private void ResetSearchFields()
        {
            vStartDate = DateInitService.GetMonthStart();
            vEndDate = DateInitService.GetTodayEnd();
            vUpdateTime = null;
            vKeyword = "";
            vMedInsCode = "";
            vGoodName = "";
            vGoodCode = "";
        }

        /// <summary>
        /// IsBrowseOnly is tested before IsLocalDb; the sets do not overlap, so the order changes
        /// nothing today. Any exception from a loader becomes an error message, and the finally
        /// block clears Loading even then.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                if (IsBrowseOnly) { LoadBrowseSnapshotPage(); }
                else if (IsLocalDb) { await LoadFromLocalDb(); }
                else { await LoadFromApi(); }
            }
            catch (Exception ex)
            {
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        [Inject]
        private ICurrentUser CurrentUser { get; set; } = default!;

        [Inject]
        private IMedicalSiService Si { get; set; } = default!;

        [Inject]
        private AppMessageService Message { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        private async Task LoadFromApi()
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = ActiveTab;
            para.Input.sign_no = this.CurrentUser.SignNo;

            // A null update time is sent as an empty string rather than left unset, and the same
            // goes for the three text filters below.
            para.Input.updt_time = vUpdateTime?.ToString("yyyy-MM-dd") ?? string.Empty;
            para.Query.hilist_code = vMedInsCode ?? string.Empty;
            para.Query.GoodName = vGoodName ?? string.Empty;
            para.Query.GoodCode = vGoodCode ?? string.Empty;
            // Paging is passed through, so the service returns one page and recordCounts carries
            // the full total.
            para.Query.page_num = vPagerInfo.PageIndex;
            para.Query.page_size = vPagerInfo.PageSize;

            await Task.Run(() =>
            {
                // para is passed by ref, and its Output is read only after the task finishes. An
                // error reported in Output.Error stops here and leaves the previous rows in place.
                // No GetData member exists: GetInformationRoute answers the catalogue queries by para.infno (1304, 1312,
                // 1316-1319), RxcircDrugQuery the electronic-prescription drugs (7209, para.Obj).
                if (ActiveTab == "7209") Si.RxcircDrugQuery(ref para); else Si.GetInformationRoute(ref para);
            });

            // An exception thrown inside the Task.Run is not caught here and reaches the catch in
            // BindingDataSource.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }

            if (ActiveTab == "7209")
            {
                // 电子处方药品 - 封装数据
                if (para.Output.Obj != null)
                {
                    // Obj is turned into JSON and back to map its untyped shape onto RxResult7209;
                    // the total falls back to recordCounts when no Total is obtained.
                    var result = JsonConvert.DeserializeObject<RxResult7209>(JsonConvert.SerializeObject(para.Output.Obj));
                    RxTableData = result?.List ?? new List<RxItem>();
                    vPagerInfo.TotalCount = result?.Total ?? para.Output.recordCounts;
                }
                else if (para.Output.listObject is List<object> list)
                {
                    var json = JsonConvert.SerializeObject(list);
                    RxTableData = JsonConvert.DeserializeObject<List<RxItem>>(json) ?? new List<RxItem>();
                    vPagerInfo.TotalCount = para.Output.recordCounts;
                }
                else
                {
                    RxTableData = new List<RxItem>();
                    vPagerInfo.TotalCount = 0;
                }
            }
            else
            {
                // Only a List<object> result is read; any other shape, or null, clears the table
                // rather than keeping stale rows.
                if (para.Output.listObject is List<object> list)
                {
                    var json = JsonConvert.SerializeObject(list);
                    TableData = JsonConvert.DeserializeObject<List<DirItem>>(json) ?? new List<DirItem>();
                }
                else
                {
                    TableData = new List<DirItem>();
                }
                vPagerInfo.TotalCount = para.Output.recordCounts;
            }
        }

        // 加载本地数据库
        private async Task LoadFromLocalDb()
        {
            // Each local tab maps to its own table and filter: dates on updt_time for 1301 and
            // 1302, the keyword on three name and code columns for 1306, and both for 1309.
            var (table, where) = ActiveTab switch
            {
                "1301" => ("qwx_ybgood_western", BuildDateRangeQuery("updt_time")),
                "1302" => ("qwx_ybgood_yinpian", BuildDateRangeQuery("updt_time")),
                "1306" => ("qwx_ybgood_consumables", BuildKeywordQuery("med_list_codg", "drug_prodname", "drug_genname")),
                "1309" => ("qwx_ybgood_opspdise", BuildOpspdiseQuery()),
                _ => ("", "")
            };

            var fsql = OrmDb.Instance.Fsql;
            var whereClause = string.IsNullOrEmpty(where) ? "" : $" where {where}";
            // Results are newest first by updt_time, except for 1306, which gets no ORDER BY.
            var orderBy = ActiveTab == "1306" ? "" : " order by updt_time desc";
            // The keyword is always wrapped in % for a LIKE match and bound as @keyword, even when
            // the filter does not use it; an empty keyword gives "%%".
            var parms = new { keyword = $"%{vKeyword}%" };

            // A separate count query with the same filter gives the pager its total before the
            // page itself is fetched.
            var count = await Task.Run(() =>
                System.Convert.ToInt32(fsql.Ado.ExecuteScalar($"select count(1) from {table}{whereClause}", parms)));
            vPagerInfo.TotalCount = count;

            // The LIMIT offset is (PageIndex - 1) * PageSize: page 3 with a size of 20 gives
            // "limit 40,20", rows 41 to 60.
            var dt = await Task.Run(() =>
                fsql.Ado.ExecuteDataTable(
                    $"select * from {table}{whereClause}{orderBy} limit {(vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize},{vPagerInfo.PageSize}", parms));

            TableData = new List<DirItem>();
            if (dt != null)
            {
                foreach (DataRow item in dt.Rows)
                {
                    var dto = new DirItem();
                    foreach (DataColumn col in dt.Columns)
                    {
                        // A DBNull cell turns into an empty string through ToString, so every
                        // mapped DirItem field is a string and never null.
                        var val = item[col]?.ToString() ?? "";
                        // Columns not named below are skipped, so one loop serves all four tables,
                        // and each fills only the fields its columns match.
                        switch (col.ColumnName)
                        {
                            case "med_list_codg": dto.MedListCodg = val; break;
                            case "drug_prodname": dto.DrugProdname = val; break;
                            case "drug_genname": dto.DrugGenname = val; break;
                            case "reg_name": dto.RegName = val; break;
                            case "genname_codg": dto.GennameCodg = val; break;
                            case "chemname": dto.Chemname = val; break;
                            case "alis": dto.Alis = val; break;
                            case "gbcode": dto.Gbcode = val; break;
                            case "dosform": dto.Dosform = val; break;
                            case "drug_dosform_name": dto.DrugDosformName = val; break;
                            case "drug_category": dto.DrugCategory = val; break;
                            case "drug_categoryname": dto.DrugCategoryname = val; break;
                            case "spec": dto.Spec = val; break;
                            case "each_dos": dto.EachDos = val; break;
                            case "used_frqu": dto.UsedFrqu = val; break;
                            case "used_mtd": dto.UsedMtd = val; break;
                            case "prodplac_type": dto.ProdplacType = val; break;
                            case "prodplac_name": dto.ProdplacName = val; break;
                            case "otc_flag": dto.OtcFlag = val; break;
                            case "pacmatl": dto.Pacmatl = val; break;
                            case "pacspec": dto.Pacspec = val; break;
                            case "pac_cnt": dto.PacCnt = val; break;
                            case "efcc_atd": dto.EfccAtd = val; break;
                            case "min_pac_cnt": dto.MinPacCnt = val; break;
                            case "min_pacunt": dto.MinPacunt = val; break;
                            case "min_prepunt": dto.MinPrepunt = val; break;
                            case "drug_jytype": dto.DrugJytype = val; break;
                            case "drug_expy": dto.DrugExpy = val; break;
                            case "vali_flag": dto.ValiFlag = val; break;
                            case "pinyin": dto.Pinyin = val; break;
                            case "factory": dto.Factory = val; break;
                            case "aprvno": dto.Aprvno = val; break;
                            case "aprvno_expy": dto.AprvnoExpy = val; break;
                            case "updt_time": dto.UpdtTime = val; break;
                            case "ver": dto.Ver = val; break;
                            case "ver_name": dto.VerName = val; break;
                            case "mlms_name": dto.MlmsName = val; break;
                            case "product_model": dto.ProductModel = val; break;
                            case "pacunt": dto.Pacunt = val; break;
                            case "prod_expy": dto.ProdExpy = val; break;
                            case "registno": dto.Registno = val; break;
                            case "regist_expy": dto.RegistExpy = val; break;
                            case "factory_address": dto.FactoryAddress = val; break;
                            case "opsp_dise_code": dto.OpspDiseCode = val; break;
                            case "opsp_dise_name": dto.OpspDiseName = val; break;
                            case "opsp_dise_bigname": dto.OpspDiseBigName = val; break;
                            case "opsp_dise_smallname": dto.OpspDiseSmallName = val; break;
                            case "admdvs": dto.Admdvs = val; break;
                            case "dise_content": dto.DiseContent = val; break;
                        }
                    }
                    TableData.Add(dto);
                }
            }
        }

        // 构建查询条件
        private string BuildDateRangeQuery(string field)
        {
            if (vStartDate.HasValue && vEndDate.HasValue)
            {
                // The end bound is exclusive and set to midnight after the end date, so rows from
                // any time on that last day still match. An end value of the current day at its
                // last second gives a bound of midnight of the next day.
                return $"{field} >= '{vStartDate:yyyy-MM-dd}' and {field} < '{vEndDate.Value.Date.AddDays(1):yyyy-MM-dd}'";
            }
            // If either date is null, the range filter is dropped and the whole table is counted
            // and paged.
            return "";
        }

        private string BuildKeywordQuery(params string[] fields)
        {
            // A blank or whitespace-only keyword adds no filter; otherwise each field becomes a
            // LIKE test on @keyword, and the tests are joined with OR and wrapped in brackets so
            // that they stay one term.
            if (string.IsNullOrWhiteSpace(vKeyword)) return "";
            var conditions = string.Join(" or ", fields.Select(f => $"{f} like @keyword"));
            return $"({conditions})";
        }

        /// <summary>
        /// The date range and keyword conditions are joined with AND, and either one may be
        /// missing; with neither, the empty result means no WHERE clause at all.
        /// </summary>
        private string BuildOpspdiseQuery()
        {
            var sb = new List<string>();
            if (vStartDate.HasValue && vEndDate.HasValue)
            {
                sb.Add($"updt_time >= '{vStartDate:yyyy-MM-dd}' and updt_time < '{vEndDate.Value.Date.AddDays(1):yyyy-MM-dd}'");
            }
            if (!string.IsNullOrWhiteSpace(vKeyword))
            {
                sb.Add("(opsp_dise_code like @keyword or opsp_dise_name like @keyword)");
            }
            return sb.Count > 0 ? string.Join(" and ", sb) : "";
        }

        private async Task OnDownloadClick()
        {
            Downloading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // Only infno and sign number are sent, so a download ignores the search fields and
                // paging.
                var para = new SiInterfaceParameter();
                para.Input.infno = ActiveTab;
                para.Input.sign_no = this.CurrentUser.SignNo;

                await Task.Run(() =>
                {
                    // GetInformationRoute downloads the DownloadTabs catalogues (130x → 9102 file) by para.infno and stores them.
                    Si.GetInformationRoute(ref para);
                });

                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("下载失败: " + para.Output.Error);
                    return;
                }

                var tabName = Tabs.First(t => t.Key == ActiveTab).Label;
                // Browse-only tabs have no local table, so the downloaded list itself becomes the
                // snapshot, and its row count goes into the success message.
                if (IsBrowseOnly)
                {
                    BrowseSnapshot = new List<DirItem>();
                    if (para.Output.listObject is List<object> list)
                    {
                        var json = JsonConvert.SerializeObject(list);
                        BrowseSnapshot = JsonConvert.DeserializeObject<List<DirItem>>(json) ?? new List<DirItem>();
                    }
                    // The page index goes back to 1 before slicing, because the new snapshot may
                    // be shorter than the old one.
                    vPagerInfo.PageIndex = 1;
                    LoadBrowseSnapshotPage();
                    await Message.Success($"{tabName}目录下载完成，共 {BrowseSnapshot.Count} 条");
                }
                else
                {
                    await Message.Success($"{tabName}目录下载完成");
                    vPagerInfo.PageIndex = 1;
                    // Local-table tabs reload through BindingDataSource, which also sets Loading
                    // while Downloading is still true.
                    await BindingDataSource();
                }
            }
            catch (Exception ex)
            {
                await Message.Error("下载失败: " + ex.Message);
            }
            finally
            {
                Downloading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private void LoadBrowseSnapshotPage()
        {
            // TotalCount is the snapshot size, and Skip and Take cut the current page from it.
            // With 45 rows, a page size of 20 and page 3, skip is 40 and the page holds 5 rows; a
            // page past the end gives an empty table.
            vPagerInfo.TotalCount = BrowseSnapshot.Count;
            var skip = (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize;
            TableData = BrowseSnapshot.Skip(skip).Take(vPagerInfo.PageSize).ToList();
        }
    }
}
