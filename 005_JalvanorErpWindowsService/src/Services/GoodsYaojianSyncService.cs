/*
 * Brings local medicine records in line with the drug-match API. Single lookups pass an approval
 * number straight to the API, and SaveYaojianRecord stores a returned DTO as a local record for a
 * product. The bulk path loads XiYao and ZhongChengYao goods and deduplicates their approval
 * numbers. It then queries the API in batches of 400. For each product whose number has exactly
 * one match with a record, it overwrites differing fields, writes the product back and saves the
 * record. Progress runs 0–30 while matching and 30–100 while applying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.AdminService;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services
{
    public class GoodsYaojianSyncService
    {
        private readonly AdminDrugMatchApi Api;
        private readonly GoodsBaseinfoYaojianDal YaojianDal;
        private readonly GoodsBaseinfoDal BaseinfoDal;
        private readonly ILogger<GoodsYaojianSyncService> Logger;

        public GoodsYaojianSyncService(
            AdminDrugMatchApi api,
            GoodsBaseinfoYaojianDal yaojianDal,
            GoodsBaseinfoDal baseinfoDal,
            ILogger<GoodsYaojianSyncService> logger)
        {
            Api = api;
            YaojianDal = yaojianDal;
            BaseinfoDal = baseinfoDal;
            Logger = logger;
        }

        /// <summary>
        /// No validation is done here; the approval number goes to the API as given.
        /// </summary>
        public Task<YaojianInfoDto> MatchByApprovalAsync(string approvalNumber)
        {
            return Api.MatchYaojianAsync(approvalNumber);
        }

        /// <summary>
        /// src must be non-null because its members are read directly. Fields the DTO does not
        /// supply are stored as empty strings, and every record is tagged admin_yaojian.
        /// </summary>
        public void SaveYaojianRecord(string goodCode, YaojianInfoDto src)
        {
            if (string.IsNullOrWhiteSpace(goodCode))
                throw new ArgumentException("goodCode 不能为空", nameof(goodCode));

            var entity = new GoodsBaseinfoYaojianEntity
            {
                GoodCode = goodCode,
                ExternalDrugId = string.Empty,
                ApprovalNumber = src.ApprovalNumber ?? string.Empty,
                DrugName = src.ProductName ?? string.Empty,
                GoodsName = string.Empty,
                ProdCorpName = src.Manufacturer ?? string.Empty,
                Form = src.DosageForm ?? string.Empty,
                Standard = src.Specification ?? string.Empty,
                PackageNorm = string.Empty,
                BarCode = string.Empty,
                IfOtc = string.Empty,
                IfBaseDrug = string.Empty,
                LogoPic = string.Empty,
                SyncSource = "admin_yaojian",
            };

            YaojianDal.Save(entity);
        }

        /// <summary>
        /// 一键同步药品信息。
        /// 按批准文号分批查询 Admin 端药监库，唯一命中时把药监库的数据顶到本地商品详情上（药监库优先），命中多条则跳过。
        /// 范围为商品类型 XiYao / ZhongChengYao，并按商品 APRVNO 去重，避免重复请求。
        /// </summary>
        public async Task<BulkYaojianSyncResult> BulkSyncDrugInfoAsync(
            Func<BulkYaojianSyncProgress, Task>? onProgress = null,
            CancellationToken ct = default)
        {
            var result = new BulkYaojianSyncResult();
            await ReportAsync(onProgress, 0, "正在加载西药 / 中成药商品…");

            // Only these two goods types are loaded; products of other types are never touched by
            // the bulk sync.
            var goods = BaseinfoDal.GetGoodsEntitiesByTypes(new[] { GoodsType.XiYao, GoodsType.ZhongChengYao });
            // Total counts every loaded product, including those without an approval number.
            result.Total = goods.Count;
            if (goods.Count == 0)
            {
                await ReportAsync(onProgress, 100, "没有西药 / 中成药商品");
                return result;
            }

            // 按批准文号去重（OrdinalIgnoreCase，忽略大小写及前后空格），只查一次药监库
            var approvals = goods
                .Select(g => g.Aprvno?.Trim())
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // 分批调用 Admin 的批量匹配接口，结果合并到以批准文号为键的字典
            const int chunkSize = 400;
            // Keys are trimmed approval numbers compared case-insensitively, the same way the
            // apply loop looks them up. A later item with the same key overwrites an earlier one.
            var matchMap = new Dictionary<string, YaojianBatchMatchItemDto>(StringComparer.OrdinalIgnoreCase);
            // Ceiling division: 401 numbers give (401 + 399) / 400 = 2 batches. No numbers give 0
            // batches, and every product then counts as NoApproval.
            var chunkTotal = (approvals.Count + chunkSize - 1) / chunkSize;
            for (int ci = 0; ci < chunkTotal; ci++)
            {
                // Cancellation is checked before each batch and each product, outside the
                // per-product try, so it propagates as an exception. Products already written stay
                // updated.
                ct.ThrowIfCancellationRequested();
                var chunk = approvals.Skip(ci * chunkSize).Take(chunkSize).ToList();
                var resp = await Api.MatchYaojianBatchAsync(chunk);
                foreach (var it in resp.Items)
                {
                    if (string.IsNullOrWhiteSpace(it.ApprovalNumber)) continue;
                    matchMap[it.ApprovalNumber.Trim()] = it;
                }
                // Matching fills the first 30 percent; with 3 batches the reports are 10, 20 and
                // 30.
                var mp = chunkTotal == 0 ? 30 : (int)((ci + 1) * 30.0 / chunkTotal);
                await ReportAsync(onProgress, mp, $"正在匹配药监库（{ci + 1}/{chunkTotal} 批）…");
            }

            int processed = 0;
            foreach (var g in goods)
            {
                ct.ThrowIfCancellationRequested();
                processed++;
                try
                {
                    var aprvno = g.Aprvno?.Trim();
                    if (string.IsNullOrWhiteSpace(aprvno))
                    {
                        result.NoApproval++;
                        continue;
                    }

                    // A number absent from the response, or one with zero matches, counts as
                    // SkippedNone.
                    if (!matchMap.TryGetValue(aprvno, out var match) || match.MatchCount == 0)
                    {
                        result.SkippedNone++;
                        continue;
                    }

                    if (match.MatchCount > 1)
                    {
                        result.SkippedMultiple++;   // 精确匹配不止一次，按规则不采用
                        continue;
                    }

                    // A single match without a record is treated the same as no match.
                    if (match.Record == null)
                    {
                        result.SkippedNone++;
                        continue;
                    }

                    // The product row is written before the record. If saving the record throws,
                    // the product stays updated but is tallied as Failed, not Replaced.
                    if (ApplyYaojianToEntity(g, match.Record) > 0)
                    {
                        BaseinfoDal.UpdateGoodsBaseinfoEntity(g);
                        SaveYaojianRecord(g.GoodCode, match.Record);
                        result.Replaced++;
                    }
                    else
                    {
                        result.Unchanged++;
                    }
                }
                catch (Exception ex)
                {
                    result.Failed++;
                    // Failed counts every error, but only the first 20 messages are kept.
                    if (result.Errors.Count < 20)
                        result.Errors.Add($"{g.GoodCode} {g.GoodName}：{ex.Message}");
                    Logger.LogWarning(ex, "一键同步药品信息失败 GoodCode={GoodCode}", g.GoodCode);
                }

                // With 50 products, 20 processed gives 30 + 28 = 58 and 50 gives 100, which the
                // final report repeats.
                if (processed % 20 == 0 || processed == goods.Count)
                {
                    var pct = 30 + (int)(processed * 70.0 / goods.Count);
                    await ReportAsync(onProgress, pct, $"正在应用 {processed}/{goods.Count}…");
                }
            }

            await ReportAsync(onProgress, 100, "完成");
            return result;
        }

        /// <summary>把药监库数据覆盖到本地商品实体（仅在有差异时）；名称为空时用药监库名称填充。
        /// 返回非零表示有改动，由调用方负责写回。</summary>
        private static int ApplyYaojianToEntity(GoodsBaseinfoEntity e, YaojianInfoDto src)
        {
            // Six fields are checked in a fixed order, and each change adds 1. The entity is
            // modified in place whether or not the caller writes it back. ProductName is set first
            // so the name fallback below can use the remote name.
            var changed = 0;
            changed += SetIfRemoteNotEmpty(src.ProductName, e.ProductName ?? string.Empty, v => e.ProductName = v);
            changed += SetIfRemoteNotEmpty(src.Manufacturer, e.Factory ?? string.Empty, v => e.Factory = v);
            changed += SetIfRemoteNotEmpty(src.LicenseHolder, e.Holder ?? string.Empty, v => e.Holder = v);
            changed += SetIfRemoteNotEmpty(src.DosageForm, e.Dosform ?? string.Empty, v => e.Dosform = v);
            changed += SetIfRemoteNotEmpty(src.Specification, e.Spec ?? string.Empty, v => e.Spec = v);
            changed += SetIfRemoteNotEmpty(src.DrugCode, e.GbCode ?? string.Empty, v => e.GbCode = v);

            // 本地无名称时，直接用药监库返回的名称补上，并同步生成拼音首字母
            if (string.IsNullOrWhiteSpace(e.GoodName) && !string.IsNullOrWhiteSpace(e.ProductName))
            {
                e.GoodName = e.ProductName!;
                e.DoCode = PinyinHelper.GetFirstLetters(e.GoodName, 16);
                changed++;
            }
            return changed;
        }

        /// <summary>用药监库非空的值覆盖当前值（药监库优先）；返回 1 表示改动、0 表示未改。</summary>
        private static int SetIfRemoteNotEmpty(string? remote, string current, Action<string> setter)
        {
            if (string.IsNullOrWhiteSpace(remote)) return 0;    // 药监库无数据则保留原值
            // Only the remote value is trimmed, and the comparison is ordinal. A remote " 10mg "
            // against a current "10mg" is no change, but against "10MG" or "10mg " it replaces the
            // value.
            var v = remote!.Trim();
            if (string.Equals(v, current ?? string.Empty, StringComparison.Ordinal)) return 0;
            setter(v);
            return 1;
        }

        /// <summary>
        /// A null callback yields a completed task, so callers can always await.
        /// </summary>
        private static Task ReportAsync(Func<BulkYaojianSyncProgress, Task>? onProgress, int percent, string message)
        {
            return onProgress != null
                ? onProgress(new BulkYaojianSyncProgress { Percent = percent, Message = message })
                : Task.CompletedTask;
        }
    }

    /// <summary>一键同步药品信息的进度载荷（服务端 → 界面）。</summary>
    public class BulkYaojianSyncProgress
    {
        /// <summary>0~100，驱动界面进度条。</summary>
        public int Percent { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// 一键同步药品信息结果汇总。
    /// 只有"命中 1 条"且药监库字段有差异才更新商品，
    /// 命中多条则跳过。
    /// </summary>
    public class BulkYaojianSyncResult
    {
        /// <summary>
        /// On return, every product lands in exactly one of Replaced, Unchanged, SkippedMultiple,
        /// SkippedNone, NoApproval or Failed, so those six sum to Total.
        /// </summary>
        public int Total { get; set; }
        public int Replaced { get; set; }
        public int Unchanged { get; set; }
        public int SkippedMultiple { get; set; }
        public int SkippedNone { get; set; }
        public int NoApproval { get; set; }
        public int Failed { get; set; }
        public List<string> Errors { get; set; } = new();
    }
}
