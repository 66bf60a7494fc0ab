/*
 * Gives the model tools to save and recall memory entries scoped to the current tenant through
 * AiMemoryDal, and builds a memory text block for the prompt. SaveMemory inserts an entity and
 * then asks the DAL to evict old entries with a limit of 50. RecallMemory lists or searches up to
 * 10 entries and formats them with a type label and a date. BuildMemoryContext lists up to 10
 * entries under a 5000-character cap. Both reading paths touch the entries they use to refresh
 * their access time.
 */
using System.ComponentModel;
using System.Text;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// AI 持久化记忆插件。
/// 让 AI 能主动存储/查询跨会话信息（用户偏好、业务规则、纠错记录等）。
/// ChatDbGpt RecallMessageTool 思路：关键词匹配替代向量搜索。
/// </summary>
public class AiMemoryPlugin
{
    public AiMemoryPlugin(
        AiMemoryDal memoryDal,
        ModelCreatorService modelCreator,
        ILogger<AiMemoryPlugin> logger,
        ICurrentUser currentUser)
    {
        MemoryDal = memoryDal;
        ModelCreator = modelCreator;
        Logger = logger;
        CurrentUser = currentUser;
    }

    private readonly AiMemoryDal MemoryDal;
    private readonly ModelCreatorService ModelCreator;
    private readonly ILogger<AiMemoryPlugin> Logger;
    private readonly ICurrentUser CurrentUser;

    /// <summary>每次注入的最大记忆条数。</summary>
    private const int MaxInjectedMemories = 10;

    /// <summary>总注入字符上限。</summary>
    private const int MaxInjectedChars = 5000;

    [Description(
        "保存一条重要信息到跨会话记忆中。" +
        "当用户告诉你需要记住的偏好、习惯、业务规则、重要决策时使用。" +
        "例如: 用户说「记住我常用的供货商是XX」「以后默认用这个模板」「我的采购审批金额上限是5万」。")]
    public async Task<string> SaveMemory(
        [Description("要记住的信息内容（自然语言描述）")]
        string content,
        [Description("记忆类型: user_preference(用户偏好), business_context(业务上下文), correction(纠错记录)")]
        string memoryType = "business_context",
        [Description("重要性 0.0~1.0，默认0.5，越高越不容易被淘汰")]
        double importance = 0.5)
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            var entity = ModelCreator.Create<AiMemoryEntity>();
            entity.Content = content;
            // A null type falls back to business_context, and any other string is stored as given.
            // Importance is clamped to the range 0 to 1, so 1.7 becomes 1 and -0.2 becomes 0.
            entity.MemoryType = memoryType ?? "business_context";
            entity.Importance = Math.Clamp(importance, 0, 1);

            // The synchronous DAL calls run on the thread pool. Eviction runs after the insert, so
            // the new entry is included when the limit of 50 is applied.
            await Task.Run(() =>
            {
                MemoryDal.AddMemory(entity);
                MemoryDal.EvictOldMemories(tenantId, 50);
            });

            // The logged content is cut to 50 characters plus an ellipsis.
            Logger.LogInformation("记忆已保存: type={Type}, importance={Importance}, content=\"{Content}\"",
                entity.MemoryType, entity.Importance, content.Length > 50 ? content[..50] + "..." : content);

            return "已记住该信息，下次对话时会自动参考。";
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "保存记忆失败");
            return $"保存记忆失败: {ex.Message}";
        }
    }

    [Description(
        "查询之前保存的记忆。" +
        "当用户说「你还记得吗」「之前说过的XX」「我的偏好是什么」时使用。")]
    public async Task<string> RecallMemory(
        [Description("搜索关键词（为空则返回最近的记忆）")]
        string keyword = "")
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            // A blank keyword lists entries and any other keyword searches by it. Both calls are
            // limited to MaxInjectedMemories.
            var memories = string.IsNullOrWhiteSpace(keyword)
                ? await Task.Run(() => MemoryDal.GetMemories(tenantId, MaxInjectedMemories))
                : await Task.Run(() => MemoryDal.SearchMemories(tenantId, keyword, MaxInjectedMemories));

            if (memories == null || memories.Count == 0)
            {
                return "没有找到相关的记忆记录。";
            }

            // Touch 更新访问时间（找到即认为有用）
            foreach (var memory in memories)
            {
                // Touches are started without being awaited, so the reply is built without waiting
                // for them.
                _ = Task.Run(() => MemoryDal.TouchMemory(memory.Id));
            }

            var sb = new StringBuilder();
            sb.AppendLine($"找到 {memories.Count} 条相关记忆:");
            foreach (var m in memories)
            {
                // Any type other than user_preference and correction, including business_context
                // and unknown strings, gets the context label.
                var typeLabel = m.MemoryType switch
                {
                    "user_preference" => "偏好",
                    "correction" => "纠错",
                    _ => "上下文"
                };
                sb.AppendLine($"- [{typeLabel}] {m.Content} (保存于 {m.CreationTime:yyyy-MM-dd})");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "查询记忆失败");
            return $"查询记忆失败: {ex.Message}";
        }
    }

    /// <summary>
    /// 构建记忆注入上下文。
    /// 取前 N 条记忆，拼接为文本。
    /// </summary>
    public string? BuildMemoryContext()
    {
        try
        {
            var tenantId = CurrentUser.TenantId;

            // 直接同步调用
            var memories = MemoryDal.GetMemories(tenantId, MaxInjectedMemories);
            if (memories == null || memories.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.AppendLine("[跨会话记忆 - 以下是之前对话中保存的重要信息，请参考但不要主动提及:]");

            var totalChars = 0;
            var count = 0;
            foreach (var m in memories)
            {
                var line = $"- {m.Content}";
                // Stops at the first entry that would push the total past MaxInjectedChars; later,
                // shorter entries are not tried, and the header line is not counted. For example,
                // lines of 3000 and 2500 characters keep the first and stop at the second.
                if (totalChars + line.Length > MaxInjectedChars)
                {
                    break;
                }

                sb.AppendLine(line);
                totalChars += line.Length;
                count++;

                // Touch 更新访问时间
                MemoryDal.TouchMemory(m.Id);
            }

            // This is reached only when the first line alone exceeds the cap. Returning null
            // avoids a header with no entries under it.
            if (count == 0)
            {
                return null;
            }

            Logger.LogDebug("记忆注入: {Count} 条, {Chars} 字", count, totalChars);
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Any failure returns null, the same result as having no memories.
            Logger.LogWarning(ex, "构建记忆上下文失败");
            return null;
        }
    }
}
