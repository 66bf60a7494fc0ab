/*
 * Computes text embeddings locally with an ONNX model when the model and vocabulary files are
 * present under the program directory. If either file is missing, the session stays null and
 * IsAvailable reports false. Each text is tokenized into vocabulary ids and wrapped in [CLS] and
 * [SEP]. It is then run through the model, and the output vector at the first token is scaled to
 * unit length.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// 本地 Embedding 模型（bge-small-zh-v1.5，ONNX）。模型与词表放在程序目录 AI-Embedding/bge-small-zh-v1.5/
/// （model.onnx、vocab.txt）；不存在时 IsAvailable 为 false，EmbeddingService 改走 API。
/// 分词按 BERT 规则：中文逐字，其余按 WordPiece 最长匹配；取 [CLS] 向量并归一化。
/// </summary>
public class LocalEmbeddingService
{
    /// <summary>
    /// The model's input limit. Embed keeps at most 510 text tokens so that [CLS] and [SEP] still
    /// fit.
    /// </summary>
    private const int MaxTokens = 512;
    private readonly InferenceSession? Session;
    private readonly Dictionary<string, long> Vocab = new();

    public LocalEmbeddingService()
    {
        var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AI-Embedding", "bge-small-zh-v1.5");
        var modelPath = Path.Combine(dir, "model.onnx");
        var vocabPath = Path.Combine(dir, "vocab.txt");
        if (!File.Exists(modelPath) || !File.Exists(vocabPath))
        {
            Console.WriteLine($"[LocalEmbedding] model not found, local embedding disabled. Path: {modelPath}");
            return;
        }
        var lines = File.ReadAllLines(vocabPath);
        // Each line's position is its token id. TryAdd keeps the first id when the same line
        // appears twice.
        for (var i = 0; i < lines.Length; i++) Vocab.TryAdd(lines[i], i);
        Session = new InferenceSession(modelPath);
    }

    public bool IsAvailable => Session is not null;

    public List<float[]> GetEmbeddings(List<string> texts) => texts.Select(Embed).ToList();

    private float[] Embed(string text)
    {
        // The vocabulary must contain [CLS], [SEP] and [UNK]; the dictionary indexer throws for a
        // missing key.
        var ids = new List<long> { Vocab["[CLS]"] };
        ids.AddRange(Tokenize(text).Take(MaxTokens - 2));
        ids.Add(Vocab["[SEP]"]);

        // A batch of one, so every input tensor has shape [1, token count].
        var shape = new[] { 1, ids.Count };
        // The attention mask is all ones and the token type ids are all zero. Inputs the model
        // does not declare are dropped, so a model without token_type_ids still runs.
        var inputs = new List<NamedOnnxValue>
        {
            NamedOnnxValue.CreateFromTensor("input_ids", new DenseTensor<long>(ids.ToArray(), shape)),
            NamedOnnxValue.CreateFromTensor("attention_mask", new DenseTensor<long>(Enumerable.Repeat(1L, ids.Count).ToArray(), shape)),
            NamedOnnxValue.CreateFromTensor("token_type_ids", new DenseTensor<long>(new long[ids.Count], shape))
        }.Where(i => Session!.InputMetadata.ContainsKey(i.Name)).ToList();

        using var results = Session!.Run(inputs);
        // The first output is read as [batch, token, dimension], and position 0, the [CLS] token,
        // is copied out.
        var hidden = results.First().AsTensor<float>();
        var vector = new float[hidden.Dimensions[2]];
        for (var d = 0; d < vector.Length; d++) vector[d] = hidden[0, 0, d];
        var norm = MathF.Sqrt(vector.Sum(v => v * v));
        // Divides by the Euclidean norm, so (3, 4) becomes (0.6, 0.8). An all-zero vector is
        // returned unchanged to avoid dividing by zero.
        return norm == 0 ? vector : vector.Select(v => v / norm).ToArray();
    }

    private IEnumerable<long> Tokenize(string text)
    {
        // Lowercases the text, then breaks words on whitespace, punctuation and characters from
        // U+4E00 to U+9FFF. The space appended to the text flushes the last word.
        var unk = Vocab["[UNK]"];
        var word = new System.Text.StringBuilder();
        foreach (var ch in text.ToLowerInvariant() + " ")
        {
            var isCjk = ch >= 0x4E00 && ch <= 0x9FFF;
            if (char.IsWhiteSpace(ch) || char.IsPunctuation(ch) || isCjk)
            {
                // Each completed word goes through WordPiece; an empty word yields nothing.
                foreach (var id in WordPiece(word.ToString(), unk)) yield return id;
                word.Clear();
                // Punctuation and CJK characters become tokens of their own, while whitespace only
                // ends the current word.
                if (!char.IsWhiteSpace(ch)) yield return Vocab.TryGetValue(ch.ToString(), out var id) ? id : unk;
            }
            else word.Append(ch);
        }
    }

    /// <summary>
    /// Greedy longest match: it tries the longest remaining substring first and adds the ## prefix
    /// to every piece after the first. If "play" and "##ing" are in the vocabulary, "playing"
    /// yields those two ids.
    /// </summary>
    private IEnumerable<long> WordPiece(string word, long unk)
    {
        var start = 0;
        while (start < word.Length)
        {
            var end = word.Length;
            long? found = null;
            for (; end > start; end--)
            {
                var piece = (start > 0 ? "##" : "") + word[start..end];
                if (Vocab.TryGetValue(piece, out var id)) { found = id; break; }
            }
            // If some remaining part matches nothing, the rest of the word becomes a single [UNK].
            // Pieces already yielded are kept.
            if (found is null) { yield return unk; yield break; }
            yield return found.Value;
            start = end;
        }
    }
}
