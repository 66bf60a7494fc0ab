/*
 * Keeps a per-tenant document knowledge base. ImportDocumentAsync extracts a file's text, splits
 * it into overlapping chunks and embeds them. It writes the chunks and vectors as JSON under the
 * upload directory and moves the document's status from 1 to 2, or to 3 on failure. SearchAsync
 * embeds the query with the same resolved settings, scores every chunk of every status-2 document
 * by cosine similarity and returns the best matches. Document records live in the database, while
 * chunks and vectors live on disk, keyed by DocumentId.
 */
using System.Text.Json;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>知识库检索命中的文档片段。</summary>
public class SearchHit
{
    public string DocumentId { get; set; } = "";
    public string FileName { get; set; } = "";
    public int ChunkIndex { get; set; }
    public string Content { get; set; } = "";
    /// <summary>
    /// Cosine similarity between the query vector and the chunk vector. SearchAsync only keeps
    /// values at or above the caller's minimum.
    /// </summary>
    public double Relevance { get; set; }
}

/// <summary>
/// 企业知识库：上传文档 → 提取文本 → 切片 → 向量化，检索时按余弦相似度返回片段。
/// 片段与向量存于上传目录下的 index/{DocumentId}.json。
/// 文档状态：0 待处理，1 索引中，2 已索引，3 失败。
/// </summary>
public class KnowledgeBaseService
{
    /// <summary>
    /// Lengths in characters. Consecutive chunks start 450 characters apart, so the last 50
    /// characters of one chunk also begin the next.
    /// </summary>
    private const int ChunkSize = 500;
    private const int ChunkOverlap = 50;

    private readonly EmbeddingService Embedding;
    private readonly AiKnowledgeDocDal DocDal;
    private readonly AiChatDal ChatDal;
    private readonly ICurrentUser CurrentUser;
    private readonly AiSettings DefaultSettings;
    private readonly ILogger<KnowledgeBaseService> Logger;
    /// <summary>
    /// Null until CurrentSettings first resolves it or UpdateSettings sets it.
    /// </summary>
    private AiSettings? Settings;

    /// <summary>
    /// Shape serialized to each index JSON file. Index is the chunk's position in the document,
    /// which is how GetExpandedContent finds neighbouring chunks.
    /// </summary>
    private sealed class StoredChunk
    {
        public int Index { get; set; }
        public string Text { get; set; } = "";
        public float[] Vector { get; set; } = [];
    }

    public KnowledgeBaseService(EmbeddingService embedding, AiKnowledgeDocDal docDal, AiChatDal chatDal,
        ICurrentUser currentUser, IOptions<AiSettings> settings, ILogger<KnowledgeBaseService> logger)
    {
        Embedding = embedding;
        DocDal = docDal;
        ChatDal = chatDal;
        CurrentUser = currentUser;
        DefaultSettings = settings.Value;
        Logger = logger;
    }

    /// <summary>上传文件保存目录。</summary>
    public string UploadDirectory
    {
        get
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "KnowledgeBase");
            // The index subfolder is created on every read, so IndexPath callers can write there
            // without checking that it exists.
            Directory.CreateDirectory(Path.Combine(dir, "index"));
            return dir;
        }
    }

    public void UpdateSettings(AiSettings settings) => Settings = settings;

    /// <summary>未经对话服务下发设置时，取数据库中的 AI 设置，没有则取配置文件。</summary>
    private AiSettings CurrentSettings
    {
        get
        {
            // Resolved only once: after the first lookup, from the tenant's database row or from
            // the configuration default, later calls reuse the cached value until UpdateSettings
            // replaces it.
            if (Settings is not null) return Settings;
            var entity = ChatDal.GetSettings(CurrentUser.TenantId);
            Settings = entity is null ? DefaultSettings : AiSettingsConverter.FromEntity(entity);
            return Settings;
        }
    }

    public List<AiKnowledgeDocEntity> GetDocList() => DocDal.GetDocList(CurrentUser.TenantId);

    /// <summary>提取、切片、向量化并保存索引，同时更新文档状态。</summary>
    public async Task ImportDocumentAsync(Guid docId, string filePath, string fileName)
    {
        var settings = CurrentSettings;
        var doc = DocDal.GetDoc(docId);
        // Status 1 marks the document as being indexed before the slow extraction and embedding
        // steps begin.
        DocDal.UpdateDocStatus(docId, 1);
        try
        {
            var chunks = SplitText(DocumentTextExtractor.ExtractText(filePath));
            // Empty text gives no chunks and skips the embedding call. The count check then
            // passes, and an empty index is stored with status 2 and zero chunks.
            var vectors = chunks.Count == 0 ? [] : await Embedding.GetEmbeddingsAsync(chunks, settings);
            // A count mismatch would pair vectors[i] with the wrong chunk, so it is raised as an
            // error. The catch below then records status 3.
            if (vectors.Count != chunks.Count)
                throw new InvalidOperationException("向量化失败：嵌入服务未返回有效向量");

            var stored = chunks.Select((t, i) => new StoredChunk { Index = i, Text = t, Vector = vectors[i] }).ToList();
            await File.WriteAllTextAsync(IndexPath(doc.DocumentId), JsonSerializer.Serialize(stored));
            DocDal.UpdateDocStatus(docId, 2, stored.Count);
            Logger.LogInformation("知识库文档已索引: {FileName}, {Count} 个片段", fileName, stored.Count);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "知识库文档索引失败: {FileName}", fileName);
            // Any failure from extraction, embedding or the file write is recorded as status 3
            // with the exception message and is not rethrown.
            DocDal.UpdateDocStatus(docId, 3, 0, ex.Message);
        }
    }

    /// <summary>删除文档记录、原文件与索引。</summary>
    public void DeleteDocument(Guid id)
    {
        var doc = DocDal.GetDoc(id);
        if (doc is not null)
        {
            // File.Delete does not throw for a missing file, so a document that was never indexed
            // can still be deleted.
            File.Delete(IndexPath(doc.DocumentId));
            if (!string.IsNullOrEmpty(doc.StoragePath)) File.Delete(doc.StoragePath);
        }
        // The record is deleted even when GetDoc returned null.
        DocDal.DeleteDoc(id);
    }

    /// <summary>在当前租户已索引的文档中检索与问题最相关的片段。</summary>
    public async Task<List<SearchHit>> SearchAsync(string query, int topK, double minRelevance, CancellationToken ct = default)
    {
        // Only status 2 (indexed) documents are searched. Pending, indexing and failed documents
        // are skipped.
        var docs = GetDocList().Where(d => d.Status == 2).ToList();
        // Returning early avoids an embedding call when there is nothing to search or no query.
        if (docs.Count == 0 || string.IsNullOrWhiteSpace(query)) return [];

        var queryVector = await Embedding.GetEmbeddingAsync(query, CurrentSettings, ct);
        var hits = new List<SearchHit>();
        foreach (var doc in docs)
        {
            foreach (var chunk in LoadChunks(doc.DocumentId))
            {
                // Every chunk of every indexed document is loaded and scored in memory, so the
                // cost grows with the total chunk count.
                var score = EmbeddingService.CosineSimilarity(queryVector, chunk.Vector);
                if (score >= minRelevance)
                    hits.Add(new SearchHit { DocumentId = doc.DocumentId, FileName = doc.FileName, ChunkIndex = chunk.Index, Content = chunk.Text, Relevance = score });
            }
        }
        // Filters first, then sorts and cuts. With topK 5 and eight chunks above the threshold,
        // the five highest scores are returned.
        return hits.OrderByDescending(h => h.Relevance).Take(topK).ToList();
    }

    /// <summary>返回命中片段连同前后若干片段的文本。</summary>
    public string GetExpandedContent(string documentId, int chunkIndex, int before, int after)
    {
        // Selects by the stored Index, not by list position. chunkIndex 4 with before 1 and after
        // 2 returns chunks 3 to 6 joined by newlines, and fewer chunks near the document's ends.
        var texts = LoadChunks(documentId)
            .Where(c => c.Index >= chunkIndex - before && c.Index <= chunkIndex + after)
            .OrderBy(c => c.Index)
            .Select(c => c.Text);
        return string.Join("\n", texts);
    }

    private string IndexPath(string documentId) => Path.Combine(UploadDirectory, "index", documentId + ".json");

    private List<StoredChunk> LoadChunks(string documentId)
    {
        var path = IndexPath(documentId);
        // A missing index file or a JSON null gives an empty list, so search and expansion treat
        // the document as having no chunks.
        return File.Exists(path) ? JsonSerializer.Deserialize<List<StoredChunk>>(File.ReadAllText(path)) ?? [] : [];
    }

    private static List<string> SplitText(string text)
    {
        var chunks = new List<string>();
        // Trimming first means text made only of whitespace produces no chunks.
        text = text.Trim();
        // For 1000 characters, chunks start at 0, 450 and 900, with lengths 500, 500 and 100. For
        // 500 characters, a single chunk is produced.
        for (var start = 0; start < text.Length; start += ChunkSize - ChunkOverlap)
        {
            chunks.Add(text.Substring(start, Math.Min(ChunkSize, text.Length - start)));
            // Without this break, text ending exactly on a chunk boundary, such as 950 characters,
            // would add a trailing chunk lying wholly inside the previous one.
            if (start + ChunkSize >= text.Length) break;
        }
        return chunks;
    }
}
