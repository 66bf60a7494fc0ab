/*
 * Replaces one product's image set with images from the drug-match API. It looks up image URLs by
 * approval number. Only when URLs come back does it clear the product's "yaojian" image rows,
 * feature rows, in-memory index entries and local image folder, and then download each URL. Each
 * download is saved to disk through the recognition service, turned into a feature vector that is
 * stored and indexed, and queued as an image row. The queued rows are inserted in one batch at the
 * end. Per-image failures are logged and counted rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.AdminService;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// 按批准文号同步药监库图片，下载并建立图像识别向量。
    /// 先删后同步，保证同一商品只保留一组药监库图片；单张图片下载或向量提取失败时只打日志。
    /// </summary>
    public class GoodsImageSyncService
    {
        private readonly AdminDrugMatchApi Api;
        private readonly GoodsBaseinfoImageDal ImageDal;
        private readonly GoodsImageFeatureDal FeatureDal;
        private readonly ImageRecognitionService Recognition;
        private readonly GoodsBaseinfoDal BaseinfoDal;
        private readonly ICurrentUser CurrentUser;
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<GoodsImageSyncService> Logger;

        public GoodsImageSyncService(
            AdminDrugMatchApi api,
            GoodsBaseinfoImageDal imageDal,
            GoodsImageFeatureDal featureDal,
            ImageRecognitionService recognition,
            GoodsBaseinfoDal baseinfoDal,
            ICurrentUser currentUser,
            IHttpClientFactory httpClientFactory,
            ILogger<GoodsImageSyncService> logger)
        {
            Api = api;
            ImageDal = imageDal;
            FeatureDal = featureDal;
            Recognition = recognition;
            BaseinfoDal = baseinfoDal;
            CurrentUser = currentUser;
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        public async Task<SyncImageResult> SyncImagesByApprovalAsync(string goodCode, string approvalNumber)
        {
            if (string.IsNullOrWhiteSpace(goodCode)) throw new ArgumentException("goodCode 不能为空", nameof(goodCode));
            if (string.IsNullOrWhiteSpace(approvalNumber)) throw new ArgumentException("approvalNumber 不能为空", nameof(approvalNumber));

            var match = await Api.MatchImageAsync(approvalNumber);
            // Returning here, before any deletion, leaves existing images and vectors untouched
            // when the API has nothing to offer.
            if (!match.Matched || match.ImageUrls.Count == 0)
            {
                return new SyncImageResult { Matched = false, Message = "没有匹配到相关的图片信息" };
            }

            // 商品名称缓存到 feature 表，识别时不必再回查 baseinfo
            var baseinfo = BaseinfoDal.GetByGoodCode(goodCode);
            // A missing product record leaves the cached name empty rather than failing the sync.
            var goodName = baseinfo?.GoodName ?? string.Empty;
            var tenantId = CurrentUser.TenantId;

            // 先清掉旧的药监同步图片（图库行 + 向量行 + 内存索引），保证同一 GoodCode 一次只保留一组
            ImageDal.DeleteByGoodCode(goodCode, "yaojian");
            FeatureDal.DeleteByGoodCode(tenantId, goodCode);
            Recognition.RemoveFromIndex(goodCode);

            // 删除本地药品的图片文件目录：后续下载会重新落盘
            Recognition.DeleteGoodImages(goodCode);

            var client = HttpClientFactory.CreateClient();
            // The 30-second timeout applies to each request made on this freshly created client.
            client.Timeout = TimeSpan.FromSeconds(30);

            int downloaded = 0, failed = 0, vectorGenerated = 0;
            var imagesToWrite = new List<GoodsBaseinfoImageEntity>();
            // The loop index i, not a count of successes, feeds both the file name and Sequence.
            // Blank URLs skipped by continue therefore leave gaps, and they are not counted as
            // failed.
            for (int i = 0; i < match.ImageUrls.Count; i++)
            {
                var url = (match.ImageUrls[i] ?? "").Trim();
                if (string.IsNullOrEmpty(url)) continue;
                try
                {
                    var bytes = await client.GetByteArrayAsync(url);
                    var ext = GuessExtension(url);
                    var hash = ComputeMd5Hex(bytes);
                    // For example, index 2, a hash starting a1b2c3d4 and extension .png give
                    // 2_a1b2c3d4.png.
                    var imageName = $"{i}_{hash.Substring(0, 8)}{ext}";

                    string savedPath;
                    // Saving and extraction each get their own MemoryStream over the same bytes,
                    // so each reader starts at position zero.
                    using (var ms = new MemoryStream(bytes))
                    {
                        savedPath = Recognition.SaveImageFile(goodCode, imageName, ms);
                    }

                    // The inner try keeps a failed extraction from discarding the download. The
                    // image row is still queued and counted as downloaded; only vectorGenerated
                    // stays lower.
                    try
                    {
                        using var ms = new MemoryStream(bytes);
                        var feature = Recognition.ExtractFeature(ms);
                        var entity = new GoodsImageFeatureEntity
                        {
                            Id = Guid.NewGuid(),
                            TenantId = tenantId,
                            GoodCode = goodCode,
                            GoodName = goodName,
                            FeatureVector = JsonSerializer.Serialize(feature),
                            ImagePath = savedPath,
                            CreatorId = (CurrentUser.Id?.ToString()) ?? string.Empty,
                            CreatorName = CurrentUser.UserName ?? string.Empty,
                            CreationTime = DateTime.Now,
                            LastModificationTime = DateTime.Now,
                        };
                        FeatureDal.AddFeature(entity);

                        // 同步追加到内存索引
                        Recognition.AddToIndex(entity);
                        vectorGenerated++;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "图片向量提取失败: Url={Url}", url);
                    }

                    imagesToWrite.Add(new GoodsBaseinfoImageEntity
                    {
                        GoodCode = goodCode,
                        ImageUrl = url,
                        ImageName = imageName,
                        Sequence = i,
                        Source = "yaojian"
                    });
                    downloaded++;
                }
                catch (Exception ex)
                {
                    // Any exception from fetching or saving the file lands here, so no image row
                    // is queued for that URL.
                    failed++;
                    Logger.LogWarning(ex, "下载图片失败: Url={Url}", url);
                }
            }

            if (imagesToWrite.Count > 0)
            {
                // If every URL was blank or failed, nothing is written to the image table.
                ImageDal.InsertBatch(imagesToWrite);
            }

            // Skipped blank URLs count toward neither total, so downloaded plus failed can be less
            // than the URL count.
            string msg = failed == 0
                ? $"同步成功：下载 {downloaded} 张图，生成 {vectorGenerated} 条识别向量"
                : $"同步完成：下载 {downloaded} 张成功 / {failed} 张失败，生成 {vectorGenerated} 条识别向量";

            return new SyncImageResult
            {
                Matched = true,
                Downloaded = downloaded,
                Failed = failed,
                VectorGenerated = vectorGenerated,
                Message = msg
            };
        }

        /// <summary>
        /// Reads the extension from the URL path only, ignoring any query string; a path /a/IMG.PNG
        /// gives .png. An unparsable URL, a path with no extension, or an extension longer than
        /// five characters including the dot falls back to .jpg.
        /// </summary>
        private static string GuessExtension(string url)
        {
            try
            {
                var uri = new Uri(url);
                var ext = Path.GetExtension(uri.AbsolutePath);
                if (!string.IsNullOrEmpty(ext) && ext.Length <= 5) return ext.ToLowerInvariant();
            }
            catch { }
            return ".jpg";
        }

        /// <summary>
        /// Returns the 16-byte MD5 digest as 32 lowercase hex characters; the caller uses its first
        /// 8 characters in the file name.
        /// </summary>
        private static string ComputeMd5Hex(byte[] bytes)
        {
            using var md5 = MD5.Create();
            var hash = md5.ComputeHash(bytes);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// 同步结果。
        /// </summary>
        public class SyncImageResult
        {
            /// <summary>
            /// False only when the API gave no match or no URLs; the counts then stay zero.
            /// </summary>
            public bool Matched { get; set; }
            public int Downloaded { get; set; }
            public int Failed { get; set; }
            public int VectorGenerated { get; set; }
            public string Message { get; set; } = string.Empty;
        }
    }
}
