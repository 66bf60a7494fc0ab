/*
 * Defines the data shapes the mobile client exchanges for inventory orders, scanning, count plans,
 * AI commands and expansion progress. It also defines a tenant-scoped controller whose GetRxLogs
 * endpoint lists prescription execution logs. GetRxLogs builds a FreeSql query filtered by tenant
 * and keyword, takes counts before any status filter, then applies the status filter, orders and
 * limits the rows. Each row goes through BuildRxLogDto, which uses MaskName for the patient name.
 * The result is wrapped in MobileApiResult, and failures are reported through its Code field
 * instead of the HTTP status.
 */
using FreeSql;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    #region 移动端数据模型
    /// <summary>
    /// Header of an inventory order as shown on mobile; string properties default to empty so they
    /// serialize as "" rather than null when unset.
    /// </summary>
    public class MobileInventoryMain
    {
        public string Id { get; set; } = "";
        public string OrderNo { get; set; } = "";
        public string InventoryType { get; set; } = "";
        public string ResponsiblePersonName { get; set; } = "";
        public int Status { get; set; }
        public string StatusName { get; set; } = "";
        public DateTime CreateTime { get; set; }
        public string Remark { get; set; } = "";
    }

    /// <summary>
    /// Pairs one order header with its line items; both default to empty instances, never null.
    /// </summary>
    public class MobileInventoryDetail
    {
        public MobileInventoryMain OrderInfo { get; set; } = new MobileInventoryMain();
        public List<MobileInventoryItem> Details { get; set; } = new List<MobileInventoryItem>();
    }

    /// <summary>
    /// One counted line, carrying the stored quantity (SystemQty) next to the entered one
    /// (ActualQty) and a flag for whether it has been counted.
    /// </summary>
    public class MobileInventoryItem
    {
        public string Id { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string GoodBarCode { get; set; } = "";
        public string Spec { get; set; } = "";
        public string Unit { get; set; } = "";
        public int SystemQty { get; set; }
        public int ActualQty { get; set; }
        public bool IsCounted { get; set; }
    }

    /// <summary>
    /// Goods record for mobile display, combining identity, pricing and current stock quantity.
    /// </summary>
    public class MobileGoodsInfo
    {
        public string Id { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string ProductName { get; set; } = "";
        public string GoodBarCode { get; set; } = "";
        public string Spec { get; set; } = "";
        public string Unit { get; set; } = "";
        public string Factory { get; set; } = "";
        public decimal SalePrice { get; set; }
        public int StockQuantity { get; set; }
    }

    /// <summary>
    /// Item and Candidates are both nullable, so a scan result can carry a single line, a candidate
    /// list, or neither, alongside its ResultType text.
    /// </summary>
    public class MobileScanResult
    {
        public string ResultType { get; set; } = "";
        public MobileInventoryItem? Item { get; set; }
        public List<MobileGoodsInfo>? Candidates { get; set; }
    }

    /// <summary>
    /// InventoryType defaults to "全盘" when the client omits it; the other fields default to empty
    /// strings.
    /// </summary>
    public class MobileCreateInventoryRequest
    {
        public string InventoryType { get; set; } = "全盘";
        public string ResponsiblePersonId { get; set; } = "";
        public string ResponsiblePersonName { get; set; } = "";
        public string Remark { get; set; } = "";
    }

    /// <summary>
    /// Reply to an inventory creation, returning the new Id together with IsAsyncExpansion and
    /// TotalGoods.
    /// </summary>
    public class MobileCreateInventoryResult
    {
        public string Id { get; set; } = "";
        public bool IsAsyncExpansion { get; set; }
        public int TotalGoods { get; set; }
    }

    public class MobileUpdateCountRequest
    {
        public string DetailId { get; set; } = "";
        public int ActualQty { get; set; }
    }

    /// <summary>
    /// Items starts as an empty list, so a body without items deserializes to zero entries instead
    /// of null.
    /// </summary>
    public class SubmitCountItemsRequest
    {
        public List<PlanCountItem> Items { get; set; } = new();
    }

    /// <summary>
    /// One counted entry for a plan, keyed by goods Guid and batch number, with the time it was
    /// scanned.
    /// </summary>
    public class PlanCountItem
    {
        public Guid GoodId { get; set; }
        public string BatchNo { get; set; } = "";
        public int ActualQty { get; set; }
        public DateTime ScannedAt { get; set; }
    }

    /// <summary>
    /// Summary of a count plan, with member and progress counters (CountedCount out of TotalCount).
    /// </summary>
    public class MobilePlanSummary
    {
        public Guid Id { get; set; }
        public string PlanName { get; set; } = "";
        public string Scope { get; set; } = "";
        public List<string> Categories { get; set; } = new();
        public string Status { get; set; } = "";
        public DateTime CreatedAt { get; set; }
        public int MembersCount { get; set; }
        public int CountedCount { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Free-text command plus optional context rows; CurrentDetails may be null.
    /// </summary>
    public class AiCommandRequest
    {
        public string Text { get; set; } = "";
        public List<AiGoodsContext>? CurrentDetails { get; set; }
    }

    public class AiGoodsContext
    {
        public int RowIndex { get; set; }
        public string? GoodCode { get; set; }
        public string? GoodName { get; set; }
    }

    /// <summary>
    /// Success defaults to false and ActionType to "Unknown" until set; the optional fields are
    /// filled according to the action.
    /// </summary>
    public class AiCommandResultDto
    {
        public bool Success { get; set; }
        public string ActionType { get; set; } = "Unknown";
        public MobileInventoryItem? Item { get; set; }
        public List<MobileGoodsInfo>? Candidates { get; set; }
        public string? FilterKey { get; set; }
        public string? DeletedItemId { get; set; }
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// Progress snapshot; Status defaults to "Unknown".
    /// </summary>
    public class ExpansionProgressDto
    {
        public string Status { get; set; } = "Unknown";
        public int Progress { get; set; }
        public int TotalCount { get; set; }
        public int InsertedCount { get; set; }
    }

    #endregion

    /// <summary>
    /// 移动端医药专属接口
    /// </summary>
    [ApiController]
    [Route("api/mobile/medical")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileMedicalController : ControllerBase
    {
        /// <summary>
        /// Supplies the TenantId that scopes every query in this controller.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        public MobileMedicalController(ICurrentUser currentUser)
        {
            // Fails at construction if the dependency is missing, so later code can dereference
            // CurrentUser without checks.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 电子处方核销台 - 处方执行流水列表
        /// - 来源：YbRxbillLogEntity，按当前租户 TenantId 过滤
        /// - 模糊搜索：患者姓名 / 处方号(hiRxno) / 单据号(SaleNo) / 主诊断名(maindiagName)
        /// - 状态过滤：all / linked（已核销，SaleNo 非空）/ unlinked（待核销，SaleNo 为空）
        /// - 返回分组计数：TotalCount / LinkedCount / UnlinkedCount（基于当前搜索条件）
        /// - 按 prscTime 倒序，最多返回 limit 条（默认 100，上限 500）
        /// </summary>
        [HttpGet("rx-logs")]
        public IActionResult GetRxLogs([FromQuery] string? kw, [FromQuery] string? status, [FromQuery] int limit = 100)
        {
            // Any exception becomes an HTTP 200 response whose body has Code 500 and the exception
            // message, so callers must inspect Code rather than the HTTP status.
            try
            {
                // Clamps the row limit: 0 or -5 becomes 100, 800 becomes 500, and 250 stays 250.
                if (limit <= 0) limit = 100;
                if (limit > 500) limit = 500;

                // 按当前租户过滤
                string tenantId = CurrentUser.TenantId ?? string.Empty;

                // 每次新建查询，避免 Where 在同一查询对象上累积
                ISelect<YbRxbillLogEntity> NewBaseQuery()
                {
                    // A null TenantId is replaced by an empty string before this filter, so only
                    // rows whose TenantId is empty would match.
                    var q = OrmDb.Instance.Fsql.Select<YbRxbillLogEntity>()
                        .Where(x => x.TenantId == tenantId);

                    // A keyword that is null or whitespace-only adds no filter; otherwise it is
                    // trimmed and matched as a substring against any of four nullable columns.
                    if (!string.IsNullOrWhiteSpace(kw))
                    {
                        var k = kw.Trim();
                        q = q.Where(x =>
                            (x.patnName != null && x.patnName.Contains(k)) ||
                            (x.hiRxno != null && x.hiRxno.Contains(k)) ||
                            (x.SaleNo != null && x.SaleNo.Contains(k)) ||
                            (x.maindiagName != null && x.maindiagName.Contains(k)));
                    }
                    return q;
                }

                var baseQ = NewBaseQuery();

                // 分组计数（各自独立查询）
                int totalCount = (int)baseQ.Count();
                // Both counts are taken before the status filter, so they reflect the keyword
                // search only; for example, 120 matches of which 45 have a SaleNo give linked 45
                // and unlinked 75.
                int linkedCount = (int)NewBaseQuery().Where(x => x.SaleNo != null && x.SaleNo != "").Count();
                // Unlinked is derived by subtraction, which matches the complementary condition
                // (SaleNo null or empty) without a third query.
                int unlinkedCount = totalCount - linkedCount;

                var listQ = baseQ;
                // Status is case- and space-insensitive (" Linked " → "linked"); null, "all" or
                // any unrecognized value leaves the list unfiltered.
                var normStatus = (status ?? string.Empty).Trim().ToLowerInvariant();
                switch (normStatus)
                {
                    case "linked":
                        listQ = listQ.Where(x => x.SaleNo != null && x.SaleNo != "");
                        break;
                    case "unlinked":
                        listQ = listQ.Where(x => x.SaleNo == null || x.SaleNo == "");
                        break;
                }

                // prscTime is a string column, so the database orders it as text; newest first
                // only holds if stored values share a sortable format.
                var rows = listQ
                    .OrderByDescending(x => x.prscTime)
                    .Take(limit)
                    .ToList();

                var list = rows.Select(BuildRxLogDto).ToList();

                // Successful results report Code 200 in the body alongside the list and the three
                // counts.
                return Ok(new MobileApiResult<MobileRxLogListResultDto>
                {
                    Code = 200,
                    Data = new MobileRxLogListResultDto
                    {
                        Items = list,
                        TotalCount = totalCount,
                        LinkedCount = linkedCount,
                        UnlinkedCount = unlinkedCount,
                    },
                });
            }
            catch (Exception ex) { return Ok(new MobileApiResult { Code = 500, Message = "查询电子处方失败: " + ex.Message }); }
        }

        /// <summary>组装核销台单行 DTO（姓名打码 / 性别→中文 / 状态着色 / medType→中文 / 时间格式化）。</summary>
        private static MobileRxLogItemDto BuildRxLogDto(YbRxbillLogEntity? e)
        {
            // The null-forgiving operator means a null row throws here; rows come from the query
            // above, which yields entities. A whitespace-only SaleNo counts as not yet verified.
            var hasSale = !string.IsNullOrWhiteSpace(e!.SaleNo);
            string statusText, statusColor, statusBg;
            if (hasSale)
            {
                statusText = "已核销";
                statusColor = "#047857";
                statusBg = "#D1FAE5";
            }
            else
            {
                statusText = "待核销";
                statusColor = "#B45309";
                statusBg = "#FEF3C7";
            }

            // 性别：gend("1"|"2") 输出"男"/"女"
            string gendText = (e.gend ?? string.Empty).Trim() switch
            {
                "1" => "男",
                "2" => "女",
                _ => string.IsNullOrWhiteSpace(e.gend) ? "—" : e.gend
            };

            // 患者摘要：打码姓名 · 性别 · 年龄；未登记姓名时显示占位文本
            string patnSummary;
            // Example: patnName "张三丰", gend "1", patnAge "45" gives "张*丰 · 男 · 45岁". Gender is
            // left out only when it is "—", so an unrecognized code such as "9" appears as is.
            if (!string.IsNullOrWhiteSpace(e.patnName))
            {
                var patnSummaryParts = new List<string>();
                patnSummaryParts.Add(MaskName(e.patnName));
                if (gendText != "—") patnSummaryParts.Add(gendText);
                if (!string.IsNullOrWhiteSpace(e.patnAge)) patnSummaryParts.Add(e.patnAge.Trim() + "岁");
                patnSummary = string.Join(" · ", patnSummaryParts);
            }
            else
            {
                patnSummary = "(未登记患者)";
            }

            // 处方类型（medType）
            string medTypeText = (e.medType ?? string.Empty).Trim() switch
            {
                "11" => "普通门诊",
                "12" => "门诊慢特病",
                "13" => "门诊大病",
                "14" => "门诊特药",
                "21" => "普通住院",
                "22" => "门诊统筹",
                "41" => "统筹门诊",
                "" => "—",
                _ => e.medType
            };

            // 处方时间：可解析时格式化到分钟级，否则原样输出
            string prscTimeText;
            // Parsing uses the server's current culture; a parsed time is reformatted down to
            // minutes (seconds dropped), unparsable text passes through unchanged, and blank
            // becomes "—".
            if (!string.IsNullOrWhiteSpace(e.prscTime) && DateTime.TryParse(e.prscTime, out var dt))
            {
                prscTimeText = dt.ToString("yyyy-MM-dd HH:mm");
            }
            else
            {
                prscTimeText = string.IsNullOrWhiteSpace(e.prscTime) ? "—" : e.prscTime;
            }

            // The DTO carries both the full and masked names. MedType keeps the raw code, while
            // MedTypeText holds the mapped label, or the raw code when it is not in the table, or
            // "—" when it is blank.
            return new MobileRxLogItemDto
            {
                Id = e.ID ?? string.Empty,
                PatientName = e.patnName ?? string.Empty,
                MaskedPatientName = string.IsNullOrWhiteSpace(e.patnName) ? string.Empty : MaskName(e.patnName!),
                PatientSummary = patnSummary,
                Gender = gendText,
                Age = e.patnAge ?? string.Empty,
                HiRxno = e.hiRxno ?? string.Empty,
                PrscTime = e.prscTime ?? string.Empty,
                PrscTimeText = prscTimeText,
                SaleNo = e.SaleNo ?? string.Empty,
                HasSaleNo = hasSale,
                StatusText = statusText,
                StatusColor = statusColor,
                StatusBg = statusBg,
                MedType = e.medType ?? string.Empty,
                MedTypeText = medTypeText,
                MainDiagName = e.maindiagName ?? string.Empty,
                DiseName = e.diseName ?? string.Empty,
                PharName = e.pharName ?? string.Empty,
                RxFixmedinsName = e.rx_fixmedins_name ?? string.Empty,
                TraceCode = e.rxTraceCode ?? string.Empty,
            };
        }

        /// <summary>姓名打码：1 字原样返回；2 字→首字 + "*"；3 字及以上→首字 + N-2 个 '*' + 末字。</summary>
        private static string MaskName(string name)
        {
            // Null or empty input yields an empty string rather than throwing.
            if (string.IsNullOrEmpty(name)) return string.Empty;
            if (name.Length == 1) return name;
            if (name.Length == 2) return name.Substring(0, 1) + "*";
            // Length counts UTF-16 code units. Example: "欧阳明月" (4) gives "欧" + "**" + "月", so only
            // the first and last characters stay visible.
            return name.Substring(0, 1) + new string('*', name.Length - 2) + name.Substring(name.Length - 1);
        }

    }

    /// <summary>
    /// Counts reflect the keyword filter for the tenant, while Items also reflects the status
    /// filter and is capped by limit, so Items.Count can be smaller than any count.
    /// </summary>
    public class MobileRxLogListResultDto
    {
        public int TotalCount { get; set; }
        public int LinkedCount { get; set; }
        public int UnlinkedCount { get; set; }
        public List<MobileRxLogItemDto> Items { get; set; } = new List<MobileRxLogItemDto>();
    }
}
