/*
 * Turns product photos into 512-value feature vectors with an ONNX model and matches a query photo
 * against an in-memory index of stored vectors grouped by goods code. The constructor creates the
 * image folder and tries to load the model; if the model is missing or fails to load,
 * IsModelAvailable is false and ExtractFeature throws. LoadIndex or EnsureIndexLoaded fills the
 * index from database rows, AddToIndex and RemoveFromIndex keep it current, and Recognize reads
 * it. Extracted vectors are unit length, so matches are scored by a plain dot product. A second
 * group of methods stores image files per goods code under one root folder.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// One match from Recognize: Similarity is the best score among that goods code's stored images,
/// and ImageCount is how many vectors the code has in the index.
/// </summary>
public class RecognizeResult
{
    public string GoodCode { get; set; } = "";
    public string GoodName { get; set; } = "";
    public float Similarity { get; set; }
    public int ImageCount { get; set; }
}

public class ImageRecognitionService : IDisposable
{
    /// <summary>
    /// Null when no model could be loaded; IsModelAvailable and ExtractFeature both test it.
    /// </summary>
    private readonly InferenceSession? Session;
    private readonly string? InputName;
    private readonly string? OutputName;

    /// <summary>模型是否可用</summary>
    public bool IsModelAvailable => Session != null;

    /// <summary>图片存储根目录</summary>
    public string ImageStorageRoot { get; }

    /// <summary>特征索引：商品编码 → 该商品的所有特征向量 + 元数据</summary>
    private ConcurrentDictionary<string, List<FeatureEntry>> FeatureIndex = new();

    /// <summary>
    /// The image root comes from the working directory, but the model is searched first under the
    /// executable's base directory and then under the working directory; if neither has it the
    /// constructor returns early and Session stays null.
    /// </summary>
    public ImageRecognitionService()
    {
        // 服务器端固定相对路径：AI-Shitu/images
        var baseDir = Directory.GetCurrentDirectory();
        ImageStorageRoot = Path.Combine(baseDir, "AI-Shitu", "images");
        if (!Directory.Exists(ImageStorageRoot))
        {
            Directory.CreateDirectory(ImageStorageRoot);
        }

        // 模型路径：项目根目录（exe 所在目录）
        var exeDir = AppDomain.CurrentDomain.BaseDirectory;
        var modelPath = Path.Combine(exeDir, "AI-Shitu", "pp_shitu_v2_rec.onnx");

        // 如果 exe 目录下没有，尝试项目根目录
        if (!File.Exists(modelPath))
        {
            var rootDir = Directory.GetCurrentDirectory();
            var altPath = Path.Combine(rootDir, "AI-Shitu", "pp_shitu_v2_rec.onnx");
            if (File.Exists(altPath))
                modelPath = altPath;
            else
            {
                Console.WriteLine($"[ImageRecognition] ONNX model not found, image recognition disabled. Path: {modelPath}");
                return;
            }
        }

        try
        {
            // Inference uses one inter-op thread and at most two intra-op threads, so a machine
            // with 8 cores still gets 2.
            var sessionOptions = new Microsoft.ML.OnnxRuntime.SessionOptions
            {
                InterOpNumThreads = 1,
                IntraOpNumThreads = Environment.ProcessorCount > 2 ? 2 : 1,
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL
            };
            Session = new InferenceSession(modelPath, sessionOptions);
            // The model's first declared input name is kept for building the input tensor in
            // ExtractFeature.
            InputName = Session.InputMetadata.Keys.First();
            OutputName = Session.OutputMetadata.Keys.First();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ImageRecognition] Failed to load ONNX model, image recognition disabled: {ex.Message}");
            Session = null;
        }
    }

    /// <summary>特征索引是否已加载</summary>
    public bool IsIndexLoaded { get; private set; }

    /// <summary>确保特征索引已加载（首次访问时从数据库加载）</summary>
    public void EnsureIndexLoaded(GoodsImageFeatureDal dal, string tenantId)
    {
        // Once any LoadIndex call has finished, the database is not read here again, even for a
        // different tenantId.
        if (IsIndexLoaded)
            return;

        var features = dal.GetAllFeatures(tenantId);
        LoadIndex(features);
    }

    /// <summary>从数据库加载所有特征到内存索引</summary>
    public void LoadIndex(List<GoodsImageFeatureEntity> features)
    {
        // The new index is built in a local dictionary and swapped in with one assignment, so
        // Recognize sees either the old index or the complete new one; the in-place list.Add below
        // only touches lists not yet visible to readers.
        var newIndex = new ConcurrentDictionary<string, List<FeatureEntry>>();
        foreach (var f in features)
        {
            // Rows with an empty vector, JSON that deserializes to null, or a length other than
            // 512 are skipped without error; several rows for one goods code collect in one list.
            if (string.IsNullOrEmpty(f.FeatureVector)) continue;
            var vector = JsonSerializer.Deserialize<float[]>(f.FeatureVector);
            if (vector is null || vector.Length != 512) continue;

            var entry = new FeatureEntry(f.Id, f.GoodCode, f.GoodName, vector);
            newIndex.AddOrUpdate(
                f.GoodCode,
                _ => new List<FeatureEntry> { entry },
                (_, list) => { list.Add(entry); return list; });
        }
        FeatureIndex = newIndex;
        IsIndexLoaded = true;
    }

    /// <summary>增量添加一条特征到索引</summary>
    public void AddToIndex(GoodsImageFeatureEntity entity)
    {
        // Applies the same 512-length filter as LoadIndex, so an unusable row is dropped silently.
        if (string.IsNullOrEmpty(entity.FeatureVector)) return;
        var vector = JsonSerializer.Deserialize<float[]>(entity.FeatureVector);
        if (vector is null || vector.Length != 512) return;

        var entry = new FeatureEntry(entity.Id, entity.GoodCode, entity.GoodName, vector);
        // The update delegate builds a new List instead of changing the shared one, so concurrent
        // adds for the same goods code retry safely and a Recognize reading the old list is undisturbed.
        FeatureIndex.AddOrUpdate(
            entity.GoodCode,
            _ => new List<FeatureEntry> { entry },
            (_, list) => new List<FeatureEntry>(list) { entry });
    }

    /// <summary>从索引移除某商品的特征</summary>
    public void RemoveFromIndex(string goodCode)
    {
        // Only the in-memory entries go; image files and database rows are untouched.
        FeatureIndex.TryRemove(goodCode, out _);
    }

    /// <summary>提取图像特征向量（512维，已 L2 归一化）</summary>
    public float[] ExtractFeature(Stream imageStream)
    {
        // Needs both the session and the input name; the stream must hold an image that ImageSharp
        // can decode.
        if (Session is null || InputName is null)
            throw new InvalidOperationException("图像识别模型未加载，无法提取特征。请确认 ONNX 模型文件已部署。");

        using var image = Image.Load<Rgb24>(imageStream);

        // Resize 到 224x224
        image.Mutate(ctx => ctx.Resize(224, 224));

        // 归一化：PaddleClas 标准 ImageNet 归一化
        // value = (pixel / 255 - mean) / std
        var mean = new[] { 0.485f, 0.456f, 0.406f };
        var std = new[] { 0.229f, 0.224f, 0.225f };

        // Layout is batch, channel, height, width. Example: a red value of 255 becomes (1 - 0.485)
        // / 0.229 ≈ 2.249, and 0 becomes -0.485 / 0.229 ≈ -2.118.
        var tensor = new DenseTensor<float>(new[] { 1, 3, 224, 224 });
        image.ProcessPixelRows(accessor =>
        {
            for (int y = 0; y < 224; y++)
            {
                var row = accessor.GetRowSpan(y);
                for (int x = 0; x < 224; x++)
                {
                    var pixel = row[x];
                    tensor[0, 0, y, x] = (pixel.R / 255f - mean[0]) / std[0];
                    tensor[0, 1, y, x] = (pixel.G / 255f - mean[1]) / std[1];
                    tensor[0, 2, y, x] = (pixel.B / 255f - mean[2]) / std[2];
                }
            }
        });

        // ONNX 推理
        var inputs = new List<NamedOnnxValue>
        {
            NamedOnnxValue.CreateFromTensor(InputName, tensor)
        };

        using var results = Session.Run(inputs);
        // Only the first output is read and flattened; its length is not checked here, although
        // the index keeps only 512-length vectors.
        var outputTensor = results.First().AsEnumerable<float>().ToArray();

        // L2 归一化
        var norm = MathF.Sqrt(outputTensor.Sum(v => v * v));
        // An all-zero output is returned unchanged to avoid dividing by zero.
        if (norm > 0f)
        {
            for (int i = 0; i < outputTensor.Length; i++)
                outputTensor[i] /= norm;
        }

        return outputTensor;
    }

    /// <summary>在当前租户索引内识别，返回 Top-K 结果</summary>
    public List<RecognizeResult> Recognize(float[] queryVector, int topK = 5, float threshold = 0.5f)
    {
        var candidates = new List<RecognizeResult>();

        foreach (var (goodCode, entries) in FeatureIndex)
        {
            // Each goods code is scored by its best-matching image; because the maximum starts at
            // 0, a code whose images all score negative reports 0.
            float maxSim = 0f;
            foreach (var entry in entries)
            {
                var sim = CosineSimilarity(queryVector, entry.Vector);
                if (sim > maxSim) maxSim = sim;
            }

            // The threshold is inclusive: with the default 0.5, codes scoring 0.5 and 0.82 are
            // kept and 0.49 is dropped.
            if (maxSim >= threshold)
            {
                candidates.Add(new RecognizeResult
                {
                    GoodCode = goodCode,
                    GoodName = entries.FirstOrDefault()?.GoodName ?? "",
                    Similarity = maxSim,
                    ImageCount = entries.Count
                });
            }
        }

        // With topK 5 and 8 candidates, the best 5 come back in descending order; no candidates
        // gives an empty list.
        return candidates
            .OrderByDescending(r => r.Similarity)
            .Take(topK)
            .ToList();
    }

    /// <summary>获取索引统计信息</summary>
    public (int GoodCount, int ImageCount) GetIndexStats()
    {
        var goodCount = FeatureIndex.Count;
        // Counts vectors in the index, not files on disk.
        var imageCount = FeatureIndex.Values.Sum(v => v.Count);
        return (goodCount, imageCount);
    }

    #region 图片文件管理

    /// <summary>保存图片文件到存储目录</summary>
    public string SaveImageFile(string goodCode, string fileName, Stream imageStream)
    {
        // ResolveGoodDir throws before anything is written if the code leads outside the root.
        var goodDir = ResolveGoodDir(goodCode);
        if (!Directory.Exists(goodDir))
            Directory.CreateDirectory(goodDir);

        // Only the file-name part of the given name is kept, prefixed with local time to the
        // second, so one name saved twice within a second for one code maps to the same path and
        // FileMode.Create overwrites it.
        var storedFileName = $"{DateTime.Now:yyyyMMddHHmmss}_{Path.GetFileName(fileName)}";
        var filePath = Path.Combine(goodDir, storedFileName);

        using var fs = new FileStream(filePath, FileMode.Create);
        // Rewinds first because the stream may already have been read, for example by
        // ExtractFeature; this needs a seekable stream.
        imageStream.Position = 0;
        imageStream.CopyTo(fs);

        return filePath;
    }

    /// <summary>删除商品的所有图片文件</summary>
    public void DeleteGoodImages(string goodCode)
    {
        var goodDir = ResolveGoodDir(goodCode);
        if (Directory.Exists(goodDir))
            Directory.Delete(goodDir, recursive: true);
    }

    /// <summary>删除单张图片文件</summary>
    public void DeleteImageFile(string imagePath)
    {
        if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            File.Delete(imagePath);
    }

    /// <summary>获取商品的所有图片文件路径</summary>
    public List<string> GetGoodImageFiles(string goodCode)
    {
        var goodDir = ResolveGoodDir(goodCode);
        if (!Directory.Exists(goodDir))
            return new List<string>();

        // For files written by SaveImageFile, sorting by full path orders them by their timestamp
        // prefix, oldest first.
        return Directory.GetFiles(goodDir)
            .OrderBy(f => f)
            .ToList();
    }

    /// <summary>获取商品图片目录（限定在存储根目录内）</summary>
    private string ResolveGoodDir(string goodCode)
    {
        // The combined path is normalised and must start with the root plus a separator, compared
        // ignoring case; a code such as "..\x" that resolves outside the root, or one that
        // resolves to the root itself, throws ArgumentException.
        var root = Path.GetFullPath(ImageStorageRoot);
        var rootWithSep = root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar;
        var goodDir = Path.GetFullPath(Path.Combine(root, goodCode));
        if (!goodDir.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("商品编码无效", nameof(goodCode));
        return goodDir;
    }

    #endregion

    /// <summary>
    /// Assumes both vectors are already unit length, as ExtractFeature output is; the loop stops at
    /// the shorter length.
    /// </summary>
    private static float CosineSimilarity(float[] a, float[] b)
    {
        float dot = 0f;
        for (int i = 0; i < a.Length && i < b.Length; i++)
            dot += a[i] * b[i];
        return dot; // 已归一化，内积 = 余弦相似度
    }

    public void Dispose()
    {
        // The session is the only disposable field.
        Session?.Dispose();
    }

    /// <summary>
    /// Each row keeps its own GoodName; Recognize shows the name from a code's first entry.
    /// </summary>
    private record FeatureEntry(Guid Id, string GoodCode, string GoodName, float[] Vector);
}
