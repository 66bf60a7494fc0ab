/*
 * Classifies every goods record against the locally stored medical-insurance drug catalog and
 * returns a compliance summary with a list of items. Scan loads the catalog once into an in-memory
 * dictionary keyed by catalog code. It then loads the goods, optionally narrowed by keyword in the
 * query. Each good gets one of four statuses, judged by its uploaded project code first and its
 * static insurance code second. The status filter, sorting and item cap apply only to the returned
 * list, so the counts and the rate cover every loaded good. MapStatusLabel turns the status keys
 * into display labels.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 药店助手离线版：医保合规扫描数据访问
    ///
    /// 使用 FreeSql 同步 ToList + 进程内 Dictionary 查表。
    /// </summary>
    public class MobileMedicalComplianceDal : BaseDal
    {
        private readonly ICurrentUser CurrentUser;

        public MobileMedicalComplianceDal(ICurrentUser currentUser)
        {
            // A null user fails construction at once rather than at a later call.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 全量扫描所有 GoodsBaseinfoEntity, 按 ProjectCode(医保三目录编码)
        /// 与 Yb1301(中心药品目录)做对码, 输出每个商品的合规状态
        /// </summary>
        /// <param name="kw">关键字: 商品编码 / 名称 / 医保码 / 已上传码 / 目录名称</param>
        /// <param name="filter">all / matched / pending / notmapped / orphan</param>
        public MobileMedicalComplianceResultDto Scan(string kw, string filter)
        {
            // Rows with an empty catalog code are dropped, and a code that appears more than once
            // keeps only its first row, so each lookup below finds at most one entry.
            var fsql = OrmDb.Instance.Fsql;

            // 1) 从本地库一次性拉取医保中心药品目录到内存
            var catalogDict = fsql
                .Select<Yb1301Entity>()
                .ToList(e => new { e.med_list_codg, e.drug_prodname, e.drug_genname })
                .Where(c => !string.IsNullOrEmpty(c.med_list_codg))
                .GroupBy(c => c.med_list_codg)
                .ToDictionary(g => g.Key, g => g.First());

            // 2) 拉所有商品 (不做部门过滤)
            var q = fsql.Select<GoodsBaseinfoEntity>();
            // A null, empty or whitespace-only keyword applies no filter; otherwise a good matches
            // when any of the five code or name fields contains the trimmed keyword.
            if (!string.IsNullOrWhiteSpace(kw))
            {
                var k = kw.Trim();
                q = q.Where(g =>
                    g.GoodCode.Contains(k) ||
                    g.GoodName.Contains(k) ||
                    g.MedicalInsuranceCode.Contains(k) ||
                    g.ProjectCode.Contains(k) ||
                    g.MedicalInsuranceName.Contains(k));
            }
            // Every matching good is loaded into memory, with no department filter and no paging.
            var goodList = q.OrderBy(g => g.GoodCode).ToList();

            // 3) 在内存里按状态分类
            var matched = 0;
            var pending = 0;
            var notMapped = 0;
            var orphan = 0;
            var all = new List<MobileMedicalComplianceItemDto>(goodList.Count);

            foreach (var g in goodList)
            {
                // Null codes become empty and are trimmed, so a code of only spaces is treated as
                // missing.
                var staticCode = (g.MedicalInsuranceCode ?? string.Empty).Trim();
                var projectCode = (g.ProjectCode ?? string.Empty).Trim();
                string catalogName = string.Empty;
                string status;
                int severity;
                string text;

                // The project code takes precedence: a good that has both codes is judged by the
                // project code alone, so an uploaded code absent from the catalog gives OrphanCode
                // even when a static code exists.
                if (!string.IsNullOrEmpty(projectCode))
                {
                    if (catalogDict.TryGetValue(projectCode, out var cat))
                    {
                        status = "Matched";
                        severity = 0;
                        // The product name is preferred and the generic name is used only when the
                        // product name is null; an empty product name is kept as is.
                        catalogName = cat.drug_prodname ?? cat.drug_genname ?? string.Empty;
                        text = "已上传并在本地目录命中";
                        matched++;
                    }
                    else
                    {
                        status = "OrphanCode";
                        // Severity ranks the statuses for sorting: OrphanCode 3, PendingUpload 2,
                        // NotMapped 1, Matched 0.
                        severity = 3;
                        text = "已上传对码但本地目录查无此码, 请在 Web 端重新下载目录";
                        orphan++;
                    }
                }
                else if (!string.IsNullOrEmpty(staticCode))
                {
                    status = "PendingUpload";
                    severity = 2;
                    text = "已维护医保码但未完成对码上传, 请在 Web 端完成上传";
                    pending++;
                }
                else
                {
                    status = "NotMapped";
                    severity = 1;
                    text = "未维护医保标准代码, 无法参与医保结算";
                    notMapped++;
                }

                all.Add(new MobileMedicalComplianceItemDto
                {
                    GoodCode = g.GoodCode ?? string.Empty,
                    GoodName = g.GoodName ?? string.Empty,
                    Spec = g.Spec ?? string.Empty,
                    Unit = g.Unit ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    SalePrice = Math.Round(g.SalePrice, 2),
                    MedicalInsuranceCode = staticCode,
                    ProjectCode = projectCode,
                    MedicalInsuranceName = g.MedicalInsuranceName ?? string.Empty,
                    CatalogName = catalogName,
                    Status = status,
                    StatusLabel = MapStatusLabel(status),
                    Severity = severity,
                    IssueText = text,
                    IsMedicalInsuranceMapped = g.IsMedicalInsuranceMapped
                });
            }

            var total = goodList.Count;
            // The rate is a percentage rounded to two places; for example, 37 matched out of 120
            // gives 30.8333, which rounds to 30.83. With no goods it is 0, which avoids dividing
            // by zero.
            var rate = total > 0 ? Math.Round((decimal)matched / total * 100m, 2) : 0m;

            // 4) 按 filter 二次筛选 + 排序
            var fk = (filter ?? "all").Trim().ToLowerInvariant();
            // The filter is trimmed and case-insensitive, and null or any unrecognised value
            // returns all items.
            IEnumerable<MobileMedicalComplianceItemDto> view = fk switch
            {
                "matched" => all.Where(i => i.Status == "Matched"),
                "pending" => all.Where(i => i.Status == "PendingUpload"),
                "notmapped" => all.Where(i => i.Status == "NotMapped"),
                "orphan" => all.Where(i => i.Status == "OrphanCode"),
                _ => all
            };
            // Worst issues come first, ties are ordered by goods code, and at most 100 items are
            // returned.
            var list = view
                .OrderByDescending(i => i.Severity)
                .ThenBy(i => i.GoodCode)
                .Take(100)
                .ToList();

            // ScannedAt is the server's local time.
            return new MobileMedicalComplianceResultDto
            {
                TotalSku = total,
                MatchedCount = matched,
                PendingUploadCount = pending,
                NotMappedCount = notMapped,
                OrphanCodeCount = orphan,
                CatalogCount = catalogDict.Count,
                ComplianceRate = rate,
                ScannedAt = DateTime.Now,
                Items = list
            };
        }

        /// <summary>
        /// A status without a label is returned unchanged.
        /// </summary>
        private static string MapStatusLabel(string status)
        {
            return status switch
            {
                "Matched" => "合规",
                "PendingUpload" => "待上传",
                "NotMapped" => "未对码",
                "OrphanCode" => "目录缺失",
                _ => status
            };
        }
    }
}
