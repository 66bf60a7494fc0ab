/*
 * Runs a tool-enabled chat with an OpenAI-compatible model for one user. It keeps an in-memory
 * message history and saves each user and assistant message to a tenant-scoped chat session.
 * Settings come from the database or, failing that, from the injected options, and BuildChatClient
 * turns them into a function-invoking client and a tool list, optionally wrapping HTTP so
 * provider-specific fields are added to every request body. A turn starts with
 * SendMessageStreamingAsync, which saves the user message, compacts the history, inserts an intent
 * hint and knowledge-base context before the new message, and streams text while buffering every
 * update. The caller must then call SaveAssistantMessageAsync with the full text, which also folds
 * matched tool calls into history, or RollbackLastUserMessageAsync if the stream failed. Session
 * reads and deletes first check that the session belongs to the current user, and NewSession or
 * ClearHistory reset state so the next send creates a new session.
 */
using System;
using System.Collections.Generic;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OpenAI;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// ERP AI 对话服务
/// </summary>
public class ErpAiChatService
{
    /// <summary>
    /// Tool providers are only stored here; BuildTools turns their methods into AIFunction entries,
    /// so the model reaches them by function calling.
    /// </summary>
    private readonly ErpToolFunctions ToolFunctions;
    private readonly AiDataQueryPlugin DataQueryPluginInstance;
    private readonly WebSearchPlugin WebSearchPluginInstance;
    private readonly WebFetchPlugin WebFetchPluginInstance;
    private readonly AiMemoryPlugin MemoryPlugin;
    private readonly KnowledgeBasePlugin KnowledgeBasePluginInstance;
    private readonly KnowledgeBaseService KnowledgeBaseServiceInstance;
    private readonly Dals.AiChatDal ChatDal;
    private readonly ModelCreatorService ModelCreator;
    private readonly ILogger<ErpAiChatService> Logger;
    private readonly Models.Common.Interfaces.ICurrentUser CurrentUser;

    /// <summary>
    /// Replaced by ReloadSettings; BuildChatClient, CreateNewHistory, the streaming options and RAG
    /// lookup all read the current value.
    /// </summary>
    private AiSettings Settings;
    private IChatClient ChatClientInstance;
    /// <summary>
    /// Index 0 always holds the system prompt from CreateNewHistory, and CompactHistoryIfNeeded
    /// relies on that.
    /// </summary>
    private List<ChatMessage> ChatHistoryInstance;
    /// <summary>
    /// With a threshold of 30 and 10 kept, history is trimmed only once it holds 31 or more
    /// non-system messages, and it drops to about a dozen entries.
    /// </summary>
    private const int CompactThreshold = 30;
    private const int CompactKeepRecent = 10;

    /// <summary>最近保存的用户消息 ID (用于回滚孤儿消息)</summary>
    private Guid? LastUserMessageId;

    /// <summary>当前会话 ID</summary>
    public Guid? CurrentSessionId { get; private set; }

    /// <summary>注册给模型的工具列表 (BuildTools 后赋值)</summary>
    private List<AITool> ToolsList = [];

    /// <summary>
    /// 一轮真实流式中收到的工具调用往返更新 (FunctionCall / FunctionResult),
    /// 在轮次结束、保存最终助手回复时折叠进 ChatHistoryInstance。
    /// </summary>
    private readonly List<ChatResponseUpdate> PendingTurnUpdates = [];

    public ErpAiChatService(
        IOptions<AiSettings> settings,
        ErpToolFunctions toolFunctions,
        AiDataQueryPlugin dataQueryPlugin,
        WebSearchPlugin webSearchPlugin,
        WebFetchPlugin webFetchPlugin,
        AiMemoryPlugin memoryPlugin,
        KnowledgeBasePlugin knowledgeBasePlugin,
        KnowledgeBaseService knowledgeBaseService,
        Dals.AiChatDal chatDal,
        ModelCreatorService modelCreator,
        ILogger<ErpAiChatService> logger,
        Models.Common.Interfaces.ICurrentUser currentUser)
    {
        this.ToolFunctions = toolFunctions;
        this.DataQueryPluginInstance = dataQueryPlugin;
        this.WebSearchPluginInstance = webSearchPlugin;
        this.WebFetchPluginInstance = webFetchPlugin;
        this.MemoryPlugin = memoryPlugin;
        this.KnowledgeBasePluginInstance = knowledgeBasePlugin;
        this.KnowledgeBaseServiceInstance = knowledgeBaseService;
        this.ChatDal = chatDal;
        this.ModelCreator = modelCreator;
        this.Logger = logger;
        this.CurrentUser = currentUser;

        // Database settings win only if they load and pass validation; otherwise the options value
        // is used as given, without the key and endpoint check.
        this.Settings = this.LoadSettingsFromDb() ?? settings.Value;
        this.SyncSearchPluginSettings(this.Settings);
        this.ChatClientInstance = this.BuildChatClient(this.Settings);
        this.ChatHistoryInstance = this.CreateNewHistory();

        // Must run after the history exists, because it appends a user/assistant pair right after
        // the system prompt.
        this.InjectMemoryContext();
        this.KnowledgeBaseServiceInstance.UpdateSettings(this.Settings);
    }

    /// <summary>
    /// Returns null in three cases (no row for the tenant, an active provider without API key or
    /// endpoint, or any exception), so the constructor falls back to configured defaults.
    /// </summary>
    private AiSettings? LoadSettingsFromDb()
    {
        try
        {
            var tenantId = this.CurrentUser.TenantId;
            var entity = this.ChatDal.GetSettings(tenantId);
            if (entity is null)
            {
                Logger.LogWarning("数据库中未找到 AI 设置 (TenantId={TenantId})，将使用默认配置", tenantId);
                return null;
            }

            Logger.LogInformation("从数据库加载 AI 设置: Provider={Provider}, HasExtJson={HasExt}, FlatApiKey={HasFlatKey}",
                entity.Provider,
                !string.IsNullOrWhiteSpace(entity.ExtendedSettingsJson),
                !string.IsNullOrWhiteSpace(entity.ApiKey));

            var settings = AiSettingsConverter.FromEntity(entity);

            var activeProvider = settings.GetActiveProviderSettings();
            // A blank key or endpoint means the stored settings can't reach a model, so they are
            // rejected as a whole rather than partly used.
            if (string.IsNullOrWhiteSpace(activeProvider.ApiKey) || string.IsNullOrWhiteSpace(activeProvider.EffectiveEndpoint))
            {
                Logger.LogWarning("数据库 AI 设置验证失败: Provider={Provider}, HasApiKey={HasKey}, Endpoint={Endpoint}",
                    settings.ActiveProvider, !string.IsNullOrWhiteSpace(activeProvider.ApiKey), activeProvider.EffectiveEndpoint);
                return null;
            }

            Logger.LogInformation("AI 设置加载成功: Provider={Provider}, Model={Model}, Endpoint={Endpoint}, ApiKeyPrefix={Prefix}",
                settings.ActiveProvider, activeProvider.EffectiveModel, activeProvider.EffectiveEndpoint,
                activeProvider.ApiKey?.Length > 8 ? activeProvider.ApiKey[..3] + "***" : "(短)");

            return settings;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "从数据库加载 AI 设置失败，使用默认配置");
            return null;
        }
    }

    /// <summary>
    /// Pushes the three search-engine sections into the shared search plugin so its WebSearch tool
    /// uses the same settings as the chat client.
    /// </summary>
    private void SyncSearchPluginSettings(AiSettings settings)
    {
        this.WebSearchPluginInstance.UpdateSearchSettings(
            settings.Bocha,
            settings.Tavily,
            settings.Brave);
    }

    /// <summary>
    /// Builds a fresh one-element list; the turn, load and reset methods all start from this so the
    /// system prompt always sits first.
    /// </summary>
    private List<ChatMessage> CreateNewHistory()
    {
        return new List<ChatMessage>
        {
            new(ChatRole.System, this.Settings.EffectiveSystemPrompt)
        };
    }

    /// <summary>构建 ChatClient</summary>
    private IChatClient BuildChatClient(AiSettings settings)
    {
        // Side effects matter here: besides returning the client, this also rebuilds ToolsList, so
        // every reload re-evaluates which tools are registered.
        var activeProvider = settings.GetActiveProviderSettings();
        Logger.LogInformation("构建 ChatClient: Provider={Provider}, Model={Model}, Endpoint={Endpoint}",
            settings.ActiveProvider, activeProvider.EffectiveModel, activeProvider.EffectiveEndpoint);

        // 仅当前默认 Provider 注入专属 body (百炼用 enable_search;hunyuan 用 enable_enhancement)
        var extraBody = this.BuildActiveProviderExtraBody(settings);

        // 需要注入请求体时由 ProviderBodyRewriteHandler 包装 HttpClient
        HttpMessageHandler? rewriteHandler = null;
        // An empty or null extra body means the plain HttpClient is used and requests go out
        // unchanged.
        if (extraBody is not null && extraBody.Count > 0)
        {
            rewriteHandler = new ProviderBodyRewriteHandler(
                settings.ActiveProvider ?? string.Empty,
                extraBody,
                this.Logger,
                null);
            this.Logger.LogInformation("已启用 {Provider} 请求体注入: {Keys}",
                settings.ActiveProvider,
                string.Join(",", extraBody.Keys));
        }

        // The HttpClient timeout and the client's NetworkTimeout are both set to five minutes so
        // long tool-using turns aren't cut short by either layer.
        var httpClient = rewriteHandler is null ? new HttpClient() : new HttpClient(rewriteHandler);
        httpClient.Timeout = TimeSpan.FromMinutes(5);

        var openAiOptions = new OpenAIClientOptions
        {
            Endpoint = new Uri(activeProvider.EffectiveEndpoint),
            NetworkTimeout = TimeSpan.FromMinutes(5),
            Transport = new HttpClientPipelineTransport(httpClient)
        };

        // A single space stands in for a missing key so the credential can still be built;
        // SendMessageStreamingAsync refuses to send before a blank key would reach the provider.
        var credential = new ApiKeyCredential(string.IsNullOrWhiteSpace(activeProvider.ApiKey) ? " " : activeProvider.ApiKey);
        var client = new OpenAI.Chat.ChatClient(activeProvider.EffectiveModel, credential, openAiOptions)
            .AsIChatClient()
            .AsBuilder()
            .UseFunctionInvocation()
            .Build();

        // UseFunctionInvocation above lets the client execute tool calls itself; the tools are
        // handed over per request through ChatOptions in SendMessageStreamingAsync.
        this.ToolsList = this.BuildTools(settings);

        return client;
    }

    /// <summary>
    /// A null plugin set (blank, invalid or null JSON) enables every tool. With ["SearchGoods"],
    /// for example, all five business tools plus both database tools and the memory tools are
    /// registered, but not web search or the knowledge base.
    /// </summary>
    private List<AITool> BuildTools(AiSettings settings)
    {
        var tools = new List<AITool>();

        // 解析启用的插件列表
        var enabledPlugins = ParseEnabledPlugins(settings.EnabledPlugins);

        // 业务工具
        var businessTools = new[] { "SearchGoods", "SearchSupplier", "CreatePurchaseOrder", "QueryPurchaseOrders", "QueryInventory" };
        // The business tools are all-or-none: naming any one of the five registers all five.
        if (enabledPlugins is null || businessTools.Any(enabledPlugins.Contains))
        {
            tools.Add(AIFunctionFactory.Create(this.ToolFunctions.SearchGoods));
            tools.Add(AIFunctionFactory.Create(this.ToolFunctions.SearchSupplier));
            tools.Add(AIFunctionFactory.Create(this.ToolFunctions.CreatePurchaseOrder));
            tools.Add(AIFunctionFactory.Create(this.ToolFunctions.QueryPurchaseOrders));
            tools.Add(AIFunctionFactory.Create(this.ToolFunctions.QueryInventory));
        }

        // 数据库查询（特殊键值 QueryDatabase:off 表示关闭）
        if (enabledPlugins is null || !enabledPlugins.Contains("QueryDatabase:off"))
        {
            // Unlike the other groups, the database tools are opt-out: they stay on unless the
            // list holds the exact string QueryDatabase:off.
            tools.Add(AIFunctionFactory.Create(this.DataQueryPluginInstance.QueryDatabase));
            tools.Add(AIFunctionFactory.Create(this.DataQueryPluginInstance.GetDatabaseSchema));
        }

        // 联网搜索：注册 WebSearch + WebFetch
        this.AddSearchTools(tools, settings, enabledPlugins);

        // 知识库
        if (enabledPlugins is null || enabledPlugins.Contains("SearchKnowledgeBase"))
        {
            // Knowledge-base search as a tool is separate from the automatic RAG injection, which
            // runs every turn regardless of this setting.
            tools.Add(AIFunctionFactory.Create(this.KnowledgeBasePluginInstance.SearchKnowledgeBase));
        }

        // 记忆工具（始终启用）
        tools.Add(AIFunctionFactory.Create(this.MemoryPlugin.SaveMemory));
        // SaveMemory and RecallMemory are added even when the plugin list disables everything
        // else.
        tools.Add(AIFunctionFactory.Create(this.MemoryPlugin.RecallMemory));

        this.Logger.LogInformation("AI 工具注册完成: {Count} 个 ({Names})",
            tools.Count,
            string.Join(",", tools.OfType<AIFunction>().Select(t => t.Name)));

        return tools;
    }

    /// <summary>
    /// Returns early only when an explicit list leaves out WebSearch. In every other case both
    /// WebSearch and FetchWebPage are registered, whatever the provider's built-in search setting.
    /// </summary>
    private void AddSearchTools(List<AITool> tools, AiSettings settings, HashSet<string>? enabledPlugins)
    {
        if (enabledPlugins is not null && !enabledPlugins.Contains("WebSearch"))
            return;

        // A null provider lowercases to null, so it takes the non-hunyuan branch, as does every
        // provider name other than hunyuan.
        var activeProvider = settings.ActiveProvider?.ToLower();

        // 模型原生联网状态
        var hunyuanNativeEnhancement = false;
        if (activeProvider == "hunyuan")
        {
            hunyuanNativeEnhancement = settings.Hunyuan.EnableEnhancement;
            if (hunyuanNativeEnhancement)
                this.Logger.LogInformation("腾讯混元搜索增强已启用 (enable_enhancement)");
        }
        else
        {
            // 百炼原生联网
            if (settings.Bailian.EnableSearch)
            {
                this.Logger.LogInformation("阿里云百炼原生联网已启用 (strategy={Strategy})", settings.Bailian.SearchStrategy);
            }
        }

        // 不管模型有没有原生联网都注册外部搜索工具 WebSearch + WebFetch
        var nativeEnhancement = activeProvider == "hunyuan" ? hunyuanNativeEnhancement : settings.Bailian.EnableSearch;
        // The native flag only changes logging here; the request-body fields for it come from
        // BuildActiveProviderExtraBody.
        if (nativeEnhancement)
        {
            this.Logger.LogInformation("模型原生联网已启用，但仍注册外部搜索插件作为可靠搜索通道");
        }

        // Search settings are pushed again so GetActiveSearchEngine, logged below, reflects the
        // settings this tool list was built from.
        this.SyncSearchPluginSettings(settings);
        tools.Add(AIFunctionFactory.Create(this.WebSearchPluginInstance.WebSearch));
        tools.Add(AIFunctionFactory.Create(this.WebFetchPluginInstance.FetchWebPage));
        this.Logger.LogInformation("已注册外部搜索插件 (引擎={Engine}) + WebFetch", this.WebSearchPluginInstance.GetActiveSearchEngine());
    }

    /// <summary>
    /// Null means "no restriction" to callers, so malformed JSON quietly enables every tool instead
    /// of disabling them. Duplicate names collapse in the set.
    /// </summary>
    private static HashSet<string>? ParseEnabledPlugins(string? enabledPluginsJson)
    {
        if (string.IsNullOrWhiteSpace(enabledPluginsJson)) return null;
        try
        {
            var list = JsonSerializer.Deserialize<List<string>>(enabledPluginsJson);
            return list is null ? null : new HashSet<string>(list);
        }
        catch
        {
            return null;
        }
    }

    // ------------------------------------------------------------------ 公开方法

    /// <summary>重新加载配置并重建客户端</summary>
    public void ReloadSettings(AiSettings newSettings)
    {
        // The order matters: search settings are synced before the client is rebuilt so the new
        // tool list sees them. History and the current session are kept, so the next turn
        // continues with the new model.
        this.Settings = newSettings;
        this.SyncSearchPluginSettings(this.Settings);
        this.ChatClientInstance = this.BuildChatClient(this.Settings);
        this.KnowledgeBaseServiceInstance.UpdateSettings(newSettings);
    }

    /// <summary>获取当前设置</summary>
    public AiSettings GetCurrentSettings() => this.Settings;

    /// <summary>
    /// 为当前激活的 Provider 构建需要动态注入到每个请求体的字段。
    /// 仅影响当前默认厂商的对话请求。
    /// </summary>
    /// <remarks>
    /// <para>百炼：enable_search（可附带 search_options.search_strategy）</para>
    /// <para>混元：enable_enhancement</para>
    /// </remarks>
    private Dictionary<string, object?>? BuildActiveProviderExtraBody(AiSettings settings)
    {
        // The comparison is case-insensitive; any other or missing provider, not only the Bailian
        // one, gets the Bailian body, which is empty unless its search flag is on.
        if (settings.ActiveProvider?.ToLower() == "hunyuan")
        {
            return this.BuildHunyuanExtraBody(settings.Hunyuan);
        }

        return this.BuildBailianExtraBody(settings.Bailian);
    }

    /// <summary>百炼 Provider 的 extra_body：联网搜索</summary>
    private Dictionary<string, object?>? BuildBailianExtraBody(BailianSettings bailian)
    {
        // With EnableSearch on and a strategy S, the body is {"enable_search": true,
        // "search_options": {"search_strategy": S}}; with no strategy only enable_search is sent.
        var body = new Dictionary<string, object?>();

        if (bailian.EnableSearch)
        {
            body["enable_search"] = true;
            if (!string.IsNullOrWhiteSpace(bailian.SearchStrategy))
            {
                body["search_options"] = new Dictionary<string, object?>
                {
                    ["search_strategy"] = bailian.SearchStrategy
                };
            }
        }

        // Null rather than an empty map, so BuildChatClient skips the rewrite handler entirely.
        return body.Count > 0 ? body : null;
    }

    /// <summary>混元 Provider 的 extra_body：基础搜索增强</summary>
    private Dictionary<string, object?>? BuildHunyuanExtraBody(HunyuanSettings hunyuan)
    {
        var body = new Dictionary<string, object?>();
        if (hunyuan.EnableEnhancement)
        {
            body["enable_enhancement"] = true;
        }

        // Returns {"enable_enhancement": true} when the flag is on, otherwise null.
        return body.Count > 0 ? body : null;
    }

    // ------------------------------------------------------------------ 历史管理

    /// <summary>发送消息并流式响应</summary>
    public async IAsyncEnumerable<StreamingChatChunk> SendMessageStreamingAsync(
        string userMessage,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Being an async iterator, nothing here runs until the caller enumerates. A missing key
        // yields one explanatory chunk and stops before touching history, the database or the
        // session.
        if (string.IsNullOrWhiteSpace(this.Settings.GetActiveProviderSettings().ApiKey))
        {
            yield return new StreamingChatChunk { Text = "尚未配置 API Key，请先前往「AI 设置」页选择模型厂商并填写 API Key。", IsComplete = false };
            yield break;
        }

        // The user message goes into history before the session and database work, so the hint and
        // RAG steps below can insert before it at Count - 1.
        this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.User, userMessage));

        // 首次发送时创建会话
        await this.EnsureSessionCreatedAsync(userMessage);

        // 保存用户消息
        var userMsgId = await this.SaveMessageToDbAsync("user", userMessage);

        // 记录本轮保存的 User 消息 ID 作为"孤儿"标记 (发送后未完成时回滚)
        this.LastUserMessageId = userMsgId;

        // 清空生成的链接
        this.ToolFunctions.GeneratedLinks.Clear();

        // 清空待确认操作
        this.ToolFunctions.PendingActions.Clear();

        // ---- 对话历史管理：压缩过长的历史 ----
        this.CompactHistoryIfNeeded();

        // ---- 智能意图路由：分析用户意图，如果匹配固定模式则注入引导 ----
        this.InjectIntentHint(userMessage);

        // ---- RAG：自动搜索知识库，将相关片段注入上下文 ----
        await this.InjectKnowledgeBaseContextAsync(userMessage, cancellationToken);

        // ---- 真流式: 用 GetStreamingResponseAsync 逐帧 yield ----
        // 工具调用往返暂存于 PendingTurnUpdates, 保存助手回复时折叠回历史
        var options = new ChatOptions
        {
            Temperature = (float)this.Settings.Temperature,
            MaxOutputTokens = this.Settings.MaxTokens,
        };

        // ToolsList may be empty, for example before it is built, and then no tools or tool mode
        // are sent at all.
        if (this.ToolsList is { Count: > 0 })
        {
            options.Tools = this.ToolsList;
            options.ToolMode = ChatToolMode.Auto;
        }

        // Updates from any previous unfinished turn are dropped, so only this turn's tool round
        // trips can be folded later.
        this.PendingTurnUpdates.Clear();
        await using var enumerator = this.ChatClientInstance
            .GetStreamingResponseAsync(this.ChatHistoryInstance, options, cancellationToken)
            .GetAsyncEnumerator();

        // The function-invoking client runs tool calls inside this stream, so tool calls and
        // results arrive as updates between text frames.
        while (await enumerator.MoveNextAsync())
        {
            var update = enumerator.Current;
            // Every update is buffered, including text-less tool call and result updates;
            // SaveAssistantMessageAsync later folds the tool parts into history.
            this.PendingTurnUpdates.Add(update);

            // 只向 UI 发送可见的 Text chunk
            if (string.IsNullOrEmpty(update.Text)) continue;
            // IsComplete is never set here; the end of the enumeration marks completion, after
            // which the caller saves or rolls back.
            yield return new StreamingChatChunk { Text = update.Text, IsComplete = false };
        }
    }

    /// <summary>
    /// 历史压缩：当对话消息数超过阈值时，丢弃旧消息并在开头添加摘要标记
    /// </summary>
    private void CompactHistoryIfNeeded()
    {
        // Example: 32 entries give 31 messages, which is over 30, so the history is compacted.
        // Stale hint and RAG messages from the previous turn still count, since they are removed
        // only after this step.
        var messageCount = this.ChatHistoryInstance.Count - 1; // 减去 system prompt
        if (messageCount <= CompactThreshold) return;

        this.Logger.LogInformation("对话历史压缩: {Count} 条 → 保留最近 {Keep} 条",
            messageCount, CompactKeepRecent);

        // 保留 System Prompt
        var systemPrompt = this.ChatHistoryInstance[0];

        // 简化策略：保留最近 N 条消息，在前面添加一条系统级摘要
        var keepCount = CompactKeepRecent;
        // With 31 messages and 10 kept, the prefix reports 21 removed.
        var removedCount = messageCount - keepCount;
        var prefixText = $"[系统提示: 之前有 {removedCount} 条对话历史已被压缩以节省上下文空间。如需了解之前的对话内容，请用户重新描述。]";

        var recentMessages = new List<ChatMessage>();
        // The loop takes the last 10 entries, indices 22 to 31 in the example; the i > 0 guard
        // keeps the system prompt out if fewer entries exist.
        for (var i = this.ChatHistoryInstance.Count - keepCount; i < this.ChatHistoryInstance.Count; i++)
        {
            if (i > 0) recentMessages.Add(this.ChatHistoryInstance[i]);
        }

        // 确保工具调用配对完整（不保留 orphaned FunctionResult）
        while (recentMessages.Count > 0 && recentMessages[0].Contents.Any(c => c is FunctionResultContent))
        {
            // A kept window that starts with tool results whose calls were cut off would be an
            // invalid sequence for the model, so such leading messages are dropped until the first
            // message has none.
            recentMessages.RemoveAt(0);
        }

        // 重建历史：system + 摘要 + 最近消息
        this.ChatHistoryInstance.Clear();
        this.ChatHistoryInstance.Add(systemPrompt);
        // The compaction notice is sent as a user message right after the system prompt, so the
        // model is told earlier context is gone.
        this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.User, prefixText));
        foreach (var msg in recentMessages)
        {
            this.ChatHistoryInstance.Add(msg);
        }
    }

    /// <summary>
    /// 智能意图路由：分析用户输入，如果匹配已知意图模式，注入路由引导
    /// </summary>
    private const string IntentHintMarker = "[INTENT_ROUTING_HINT]";

    /// <summary>
    /// Old hints are removed first so at most one hint exists at a time. A new hint is inserted
    /// just before the last entry, the user message added this turn, and RAG context inserted
    /// afterwards lands between hint and message.
    /// </summary>
    private void InjectIntentHint(string userMessage)
    {
        // 先从历史中移除上一轮可能残留的意图提示 (防止叠加)
        for (var i = this.ChatHistoryInstance.Count - 1; i >= 0; i--)
        {
            // Matching is by text prefix, so any message whose text begins with the marker is
            // removed, whatever its role.
            if (this.ChatHistoryInstance[i].Text?.StartsWith(IntentHintMarker) == true)
                this.ChatHistoryInstance.RemoveAt(i);
        }

        // 命中路由规则时，把引导插入到最后一条 user 消息之前
        var hint = IntentRouter.TryRoute(userMessage);
        if (hint is null)
            return;

        var hintMessage = new ChatMessage(ChatRole.User, $"{IntentHintMarker}\n{hint}");
        // Count - 1 is the just-added user message, so the hint precedes it; the guard only
        // matters for an empty list.
        var insertIndex = this.ChatHistoryInstance.Count - 1;
        if (insertIndex >= 0)
            this.ChatHistoryInstance.Insert(insertIndex, hintMessage);

        this.Logger.LogDebug("意图路由命中: {Hint}", hint);
    }

    /// <summary>
    /// RAG：自动搜索企业知识库，将相关片段注入对话上下文
    /// </summary>
    private const string RagContextMarker = "[RAG_KNOWLEDGE_BASE_CONTEXT]";

    /// <summary>
    /// Stale RAG context from the previous turn is removed before the search, so even a failed or
    /// empty search leaves no outdated context behind.
    /// </summary>
    private async Task InjectKnowledgeBaseContextAsync(string userMessage, CancellationToken ct)
    {
        // 移除上一轮残留的 RAG 上下文
        for (var i = this.ChatHistoryInstance.Count - 1; i >= 0; i--)
        {
            if (this.ChatHistoryInstance[i].Text?.StartsWith(RagContextMarker) == true)
                this.ChatHistoryInstance.RemoveAt(i);
        }

        // Any search failure, including cancellation, is logged and swallowed, so the turn
        // proceeds without knowledge-base context.
        try
        {
            var kbSettings = this.Settings.KnowledgeBase;
            var results = await this.KnowledgeBaseServiceInstance.SearchAsync(
                userMessage, kbSettings.SearchTopK, kbSettings.MinRelevance, ct);

            if (results is null || results.Count == 0)
            {
                this.Logger.LogDebug("RAG: 知识库未命中相关内容: {Query}", userMessage);
                return;
            }

            // 按关键词匹配度重排，再按相关度排序
            var keywords = ExtractKeywords(userMessage);
            // Hits are ranked first by how many extracted keywords occur in their text, ignoring
            // case, then by relevance, and at most five are kept. A hit matching two keywords
            // outranks a more relevant hit matching one.
            var reranked = results
                .Select(r => new { Hit = r, KeywordScore = keywords.Count(kw => r.Content.Contains(kw, StringComparison.OrdinalIgnoreCase)) })
                .OrderByDescending(x => x.KeywordScore)
                .ThenByDescending(x => x.Hit.Relevance)
                .Take(5)
                .Select(x => x.Hit)
                .ToList();

            // Take on a non-empty list can't give zero items here, so this only returns early on
            // an empty result.
            if (reranked.Count == 0) return;

            // 构建 RAG 上下文 (向量片段 + 自动扩展相邻chunk确保上下文完整)
            var sb = new StringBuilder();
            sb.AppendLine(RagContextMarker);
            sb.AppendLine("[以下是从企业知识库中检索到的相关文档片段，请基于这些内容回答用户问题。回答时注明信息来源文件名。如果内容与问题无关请忽略。]");
            sb.AppendLine();

            var expand = kbSettings.ExpandChunks;
            // Holds documentId:chunkIndex keys already emitted, inside an expanded window or as a
            // hit, so overlapping hits don't repeat text.
            var coveredSet = new HashSet<string>();

            foreach (var r in reranked)
            {
                // The check happens before expansion; with expand = 1, a hit on chunk 4 marks 3, 4
                // and 5, so a later hit on chunk 5 is skipped but one on chunk 6 is emitted.
                var key = $"{r.DocumentId}:{r.ChunkIndex}";
                if (coveredSet.Contains(key)) continue;
                coveredSet.Add(key);

                var expanded = this.KnowledgeBaseServiceInstance.GetExpandedContent(r.DocumentId, r.ChunkIndex, expand, expand);
                sb.AppendLine($"--- 来源: {r.FileName} ---");
                sb.AppendLine(expanded);
                sb.AppendLine();

                // Coverage keys may include negative or past-the-end indexes; they are only used
                // for lookups, so that has no effect.
                for (var i = -expand; i <= expand; i++)
                    coveredSet.Add($"{r.DocumentId}:{r.ChunkIndex + i}");
            }

            // 作为独立的 User 消息插入到最后一条 user 消息之前
            var ragMessage = new ChatMessage(ChatRole.User, sb.ToString());
            // Inserted at Count - 1, just before the user message and after any intent hint.
            var insertIndex = this.ChatHistoryInstance.Count - 1;
            if (insertIndex >= 0)
                this.ChatHistoryInstance.Insert(insertIndex, ragMessage);

            this.Logger.LogInformation("RAG 上下文注入: {Count} 条结果 (关键词: [{Keywords}])",
                reranked.Count, string.Join(",", keywords));
        }
        catch (Exception ex)
        {
            this.Logger.LogWarning(ex, "RAG 知识库搜索失败，跳过");
        }
    }

    /// <summary>从查询中提取关键词 (英文单词/数字/中文2字以上)</summary>
    private static List<string> ExtractKeywords(string query)
    {
        // Example: "SKU123库存有多少" yields "123", "SKU" and "库存"; 有, 多 and 少 are stop characters, and
        // each break ends the current Chinese run.
        var keywords = new List<string>();

        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(query, @"\d{2,}"))
            keywords.Add(m.Value);

        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(query, @"[A-Za-z]{2,}"))
            keywords.Add(m.Value);

        // Stop words are checked one character at a time, so each character of a listed word is a
        // stop character on its own.
        var stopChars = "的了是在有和与或等中什么怎么如何哪些哪个为什么多少请帮我你他她它吗呢吧这那一些可以能会个";
        var chineseSegments = new StringBuilder();
        foreach (var ch in query)
        {
            // Only characters in the CJK range U+4E00 to U+9FFF extend a segment; punctuation,
            // spaces, letters and digits end it, and runs shorter than two are dropped.
            if (ch >= 0x4E00 && ch <= 0x9FFF && !stopChars.Contains(ch))
                chineseSegments.Append(ch);
            else if (chineseSegments.Length > 0)
            {
                var seg = chineseSegments.ToString();
                if (seg.Length >= 2) keywords.Add(seg);
                chineseSegments.Clear();
            }
        }
        // Flushes the last run when the query ends inside a Chinese segment.
        if (chineseSegments.Length >= 2)
            keywords.Add(chineseSegments.ToString());

        // Distinct keeps first occurrences in order: digits, then Latin words, then Chinese runs.
        return keywords.Distinct().ToList();
    }

    /// <summary>保存助手完整回复（由调用者在获得完整文本后调用）</summary>
    public async Task SaveAssistantMessageAsync(string fullResponseText,
        List<PageLink>? links = null,
        List<AiPendingAction>? actions = null)
    {
        // 真流式 (SendMessageStreamingAsync) 会把工具调用往返以 ChatResponseUpdate
        // (FunctionCall/FunctionResult) 形式积累在 PendingTurnUpdates 里, 在保存
        // 最终助手回复时折叠回历史, 供后续轮次保留工具调用记忆.
        try
        {
            // Nothing is folded for a turn without buffered updates, such as one rolled back or
            // never streamed.
            if (this.PendingTurnUpdates.Count > 0)
            {
                // 折叠前校验 — 仅当 FunctionCall 与 FunctionResult 完整配对时才折叠。
                // 孤立的工具调用消息可能被服务端校验拒绝, 导致后续整轮请求失败。
                var updateResponse = this.PendingTurnUpdates.ToChatResponse();
                var candidates = new List<ChatMessage>();
                foreach (var msg in updateResponse.Messages)
                {
                    var kept = msg.Contents
                        .Where(c => c is FunctionCallContent || c is FunctionResultContent)
                        .ToList();
                    if (kept.Count > 0)
                        candidates.Add(new ChatMessage(msg.Role, kept));
                }

                // Calls and results are matched by CallId: calls {a, b} with results {a} are
                // skipped, while {a, b} with {a, b} are folded in order.
                var callIds = candidates
                    .SelectMany(m => m.Contents)
                    .OfType<FunctionCallContent>()
                    .Select(c => c.CallId)
                    .ToHashSet();
                var resultIds = candidates
                    .SelectMany(m => m.Contents)
                    .OfType<FunctionResultContent>()
                    .Select(c => c.CallId)
                    .ToHashSet();

                // A turn with no tool contents at all matches neither branch and is left silently
                // unfolded.
                if (callIds.Count > 0 && callIds.SetEquals(resultIds))
                {
                    // 调用与结果一一对应, 折叠安全
                    foreach (var msg in candidates)
                        this.ChatHistoryInstance.Add(msg);
                }
                else if (callIds.Count > 0 || resultIds.Count > 0)
                {
                    // 配对不完整 → 跳过折叠, 避免给下一轮请求带入非法消息集
                    this.Logger.LogDebug("跳过折叠不完整的工具调用往返 (调用 {CallCount} / 结果 {ResultCount})",
                        callIds.Count, resultIds.Count);
                }
            }
        }
        catch (Exception ex)
        {
            this.Logger.LogDebug(ex, "折叠工具调用往返消息失败 (忽略, 仅影响后续轮次的工具结果可见性)");
        }
        finally
        {
            // Cleared on every path, so a failed fold never leaks into the next turn.
            this.PendingTurnUpdates.Clear();
        }

        // 最终助手回复 (折叠完工具往返后) 总是入历史
        this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.Assistant, fullResponseText));
        // The assistant text is saved even when folding failed; links and actions go with it as
        // JSON columns.
        await this.SaveMessageToDbAsync("assistant", fullResponseText, links, actions);
        // Clearing the marker after a successful save makes a later RollbackLastUserMessageAsync
        // call a no-op for this turn.
        this.LastUserMessageId = null; // 流式成功, 清除孤儿标记
    }

    /// <summary>
    /// 发送失败时回滚本轮已保存的 user 消息
    /// 避免 DB 里残留孤儿 user 消息
    /// 仅当 SaveMessageToDbAsync 真正写过 user 消息时才触发
    /// </summary>
    public async Task RollbackLastUserMessageAsync()
    {
        // 流式失败意味着本次请求作废, 工具调用结果不应留在历史里
        this.PendingTurnUpdates.Clear();

        // A null marker occurs when no session was created, the user save failed, or this turn was
        // already saved or rolled back; then neither the database nor history changes.
        if (!this.LastUserMessageId.HasValue) return;
        var idToRollback = this.LastUserMessageId.Value;
        this.LastUserMessageId = null;

        try
        {
            // The delete goes straight through the shared ORM instance rather than ChatDal and
            // removes at most the one row with that id.
            await Task.Run(() =>
            {
                Dals.OrmDb.Instance.Fsql.Delete<Models.Entites.AiChatMessageEntity>()
                    .Where(m => m.Id == idToRollback).ExecuteAffrows();
            });

            // 同步回滚 ChatHistory 中的最后一条 user 消息
            for (var i = this.ChatHistoryInstance.Count - 1; i >= 0; i--)
            {
                // Removes the last User-role entry, which is this turn's message because the hint
                // and RAG messages are inserted before it. It runs only after the delete succeeds.
                if (this.ChatHistoryInstance[i].Role == ChatRole.User)
                {
                    this.ChatHistoryInstance.RemoveAt(i);
                    break;
                }
            }
            Logger.LogInformation("[AI Chat] 已回滚孤儿 user 消息 {Id} (流式失败)", idToRollback);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[AI Chat] 回滚 user 消息 {Id} 失败 (可忽略, 仅历史多一条)", idToRollback);
        }
    }

    /// <summary>确保会话已创建（首次发送时自动创建）</summary>
    private async Task EnsureSessionCreatedAsync(string firstMessage)
    {
        // Only the first send of a session creates a row; later sends reuse CurrentSessionId.
        if (this.CurrentSessionId is not null) return;

        var tenantId = this.CurrentUser.TenantId;
        var session = this.ModelCreator.Create<Models.Entites.AiChatSessionEntity>();
        // The title is the first message, cut to 50 characters plus "..." when longer, so a
        // 60-character message becomes 53 characters.
        session.Title = firstMessage.Length > 50 ? firstMessage[..50] + "..." : firstMessage;
        session.LastMessageTime = DateTime.Now;

        await Task.Run(() => this.ChatDal.CreateSession(session));

        // The id is read after CreateSession returns, so a failed create leaves CurrentSessionId
        // null and SaveMessageToDbAsync then skips saving.
        this.CurrentSessionId = session.Id;
    }

    /// <summary>保存消息到数据库，返回 messageId 用于记录孤儿消息以便故障回滚</summary>
    private async Task<Guid?> SaveMessageToDbAsync(string role, string content,
        List<PageLink>? links = null,
        List<AiPendingAction>? actions = null)
    {
        // Without a session nothing is written and null is returned, which also disables rollback
        // for that turn.
        if (this.CurrentSessionId is null) return null;

        try
        {
            var message = this.ModelCreator.Create<Models.Entites.AiChatMessageEntity>();
            message.SessionId = this.CurrentSessionId.Value;
            message.Role = role;
            message.Content = content;

            // Empty lists are treated like null and leave the JSON columns unset.
            if (links is not null && links.Count > 0)
            {
                message.LinksJson = JsonSerializer.Serialize(links);
            }

            if (actions is not null && actions.Count > 0)
            {
                message.ActionsJson = JsonSerializer.Serialize(
                    actions.Select(AiActionSnapshot.From).ToList());
            }

            // Adding the message and touching the session's last-message time run in one
            // background task, one after the other.
            await Task.Run(() =>
            {
                this.ChatDal.AddMessage(message);
                this.ChatDal.UpdateLastMessageTime(this.CurrentSessionId.Value, DateTime.Now);
            });

            // The id is returned only after both writes succeed; any failure is logged and gives
            // null, so saving never throws to the caller.
            return message.Id;
        }
        catch (Exception ex)
        {
            this.Logger.LogWarning(ex, "保存消息到数据库失败");
            return null;
        }
    }

    // ------------------------------------------------------------------ 会话所有权校验

    /// <summary>校验会话存在且归属当前登录用户 (租户一致 + 创建人本人), 否则抛异常。
    /// AI 会话按创建人隔离: 非本人会话一律不可见/不可操作 (与组织无关)</summary>
    private void EnsureSessionOwned(Models.Entites.AiChatSessionEntity? session)
    {
        // Deleted sessions are treated as missing, so both cases give the same error.
        if (session is null || session.IsDeleted)
        {
            throw new InvalidOperationException("会话不存在或已删除");
        }

        // An absent user id becomes an empty string, which ownerOk treats as never matching, so a
        // user without an id is denied every session.
        var userId = this.CurrentUser.Id?.ToString() ?? "";
        var tenantOk = string.Equals(session.TenantId, this.CurrentUser.TenantId, StringComparison.OrdinalIgnoreCase);
        // Tenant and creator are compared case-insensitively as strings; both must match, and
        // organisation membership is not considered.
        var ownerOk = !string.IsNullOrEmpty(userId)
            && string.Equals(session.CreatorId, userId, StringComparison.OrdinalIgnoreCase);
        if (!tenantOk || !ownerOk)
        {
            throw new InvalidOperationException("无权访问该会话（会话历史仅创建人本人可打开）");
        }
    }

    // ------------------------------------------------------------------ 会话历史

    /// <summary>加载指定会话</summary>
    public async Task LoadSessionAsync(Guid sessionId)
    {
        // Ownership is checked before any message is read, so a foreign session throws and the
        // current history stays untouched.
        var sess = await Task.Run(() => this.ChatDal.GetSession(sessionId));
        this.EnsureSessionOwned(sess);
        var messages = await Task.Run(() => this.ChatDal.GetMessages(sessionId));

        // The pending buffer is cleared with the history so tool updates from the previous session
        // can't be folded into this one.
        this.ChatHistoryInstance = this.CreateNewHistory();
        this.PendingTurnUpdates.Clear();

        // Only user and assistant rows are replayed as plain text; rows with any other role are
        // skipped.
        foreach (var msg in messages)
        {
            if (msg.Role == "user")
                this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.User, msg.Content));
            else if (msg.Role == "assistant")
                this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.Assistant, msg.Content));
        }

        // Set last, so a failed load leaves the previous session active.
        this.CurrentSessionId = sessionId;
    }

    /// <summary>获取所有会话列表 (按当前登录用户隔离:仅当前用户自己的会话)</summary>
    public async Task<List<Models.Entites.AiChatSessionEntity>> GetSessionsAsync()
    {
        var tenantId = this.CurrentUser.TenantId;
        var userId = this.CurrentUser.Id?.ToString() ?? "";
        var creatorId = userId;
        // Without a user id an empty list is returned instead of querying with a blank creator.
        if (string.IsNullOrEmpty(creatorId))
            return [];
        return await Task.Run(() => this.ChatDal.GetSessionList(tenantId, creatorId));
    }

    /// <summary>获取会话的消息列表</summary>
    public async Task<List<Models.Entites.AiChatMessageEntity>> GetSessionMessagesAsync(Guid sessionId)
    {
        // Same ownership check as LoadSessionAsync, but the messages are returned as entities and
        // the in-memory history is left alone.
        var sess = await Task.Run(() => this.ChatDal.GetSession(sessionId));
        this.EnsureSessionOwned(sess);
        return await Task.Run(() => this.ChatDal.GetMessages(sessionId));
    }

    /// <summary>删除会话</summary>
    public async Task DeleteSessionAsync(Guid sessionId)
    {
        // The session must pass the ownership check before ChatDal deletes it.
        var sess = await Task.Run(() => this.ChatDal.GetSession(sessionId));
        this.EnsureSessionOwned(sess);
        await Task.Run(() => this.ChatDal.DeleteSession(sessionId));
    }

    /// <summary>清空历史（开启新会话）</summary>
    public void ClearHistory()
    {
        // History is reset before the memory pair is added, so the memory always comes right after
        // the system prompt.
        this.ChatHistoryInstance = this.CreateNewHistory();
        this.PendingTurnUpdates.Clear();
        this.CurrentSessionId = null;
        this.InjectMemoryContext();
    }

    /// <summary>获取最近一次对话中生成的操作链接</summary>
    public List<PageLink> GetGeneratedLinks() => this.ToolFunctions.GeneratedLinks;

    /// <summary>获取待确认的操作列表</summary>
    public List<AiPendingAction> GetPendingActions() => this.ToolFunctions.PendingActions;

    /// <summary>开启新会话</summary>
    public void NewSession()
    {
        // Same reset as ClearHistory in a different order; the null session id makes the next send
        // create a new session row.
        this.CurrentSessionId = null;
        this.ChatHistoryInstance = this.CreateNewHistory();
        this.PendingTurnUpdates.Clear();
        this.InjectMemoryContext();
    }

    /// <summary>将长期记忆注入到对话上下文</summary>
    private void InjectMemoryContext()
    {
        try
        {
            // Failures here are logged and ignored, so a broken memory store never prevents a new
            // history.
            var memoryContext = this.MemoryPlugin.BuildMemoryContext();
            if (!string.IsNullOrWhiteSpace(memoryContext))
            {
                // The memory text goes in as a user message followed by a fixed assistant
                // acknowledgement, giving the model a complete exchange before the first real
                // question.
                this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.User, memoryContext));
                this.ChatHistoryInstance.Add(new ChatMessage(ChatRole.Assistant, "好的，我已了解这些信息，会在后续对话中参考。"));
            }
        }
        catch (Exception ex)
        {
            this.Logger.LogWarning(ex, "注入记忆上下文失败");
        }
    }
}
