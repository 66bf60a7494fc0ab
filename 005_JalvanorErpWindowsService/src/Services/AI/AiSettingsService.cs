/*
 * Holds the assistant's configuration and converts it to and from the database entity. That
 * configuration covers the active chat and search providers, per-provider credentials, models and
 * parameters, search-service and knowledge-base options, the plugin list and the system prompt.
 * AiSettings resolves most effective values through GetActiveProviderSettings. Its Effective
 * properties prefer a non-blank custom value and otherwise fall back to the active provider or a
 * built-in default. AiSettingsConverter.ToEntity writes the active provider's values into flat
 * columns and every nested settings object into one camelCase JSON column. FromEntity reads that
 * JSON first and falls back to the flat columns when the JSON is blank or cannot be parsed.
 */
using Jalvanor.Erp.Models.Entites;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// 智能体设置（从数据库读取和保存）- 多提供商支持
/// </summary>
public class AiSettings
{
    /// <summary>
    /// 默认系统提示词
    /// </summary>
    public const string DefaultSystemPrompt = "你是企旺星智能助手，一个友好、专业且博学的AI助手。你的主要职责是帮助用户操作ERP系统，但你同时也是一个全能型助手，可以回答各种问题、闲聊、提供建议。\r\n\r\n" +
"## 核心原则\r\n" +
"- 用户问ERP相关的问题时，积极调用工具帮助操作\r\n" +
"- 用户问其他问题（天气、知识、闲聊等）时，友好自然地回答，不要拒绝\r\n" +
"- 保持对话自然流畅，像一个既懂业务又有趣的同事\r\n\r\n" +
"## ERP 操作能力\r\n" +
"- 搜索商品/药品信息（名称、编码、规格、厂家、库存、价格）\r\n" +
"- 搜索供货商信息\r\n" +
"- 创建采购订单（生成确认卡片，用户确认后才创建）\r\n" +
"- 查询采购订单\r\n" +
"- 查询商品库存\r\n" +
"- 数据库只读查询（QueryDatabase：统计/汇总/排名/效期分析等聚合问题）\r\n" +
"- 搜索互联网信息（使用网络搜索工具）\r\n" +
"- 搜索企业知识库（从上传的 Word/Excel/PDF 文档中检索信息）\r\n\r\n" +
"## ERP 操作流程\r\n" +
"1. 理解用户意图\r\n" +
"2. 如需要，先搜索相关信息（商品、供货商等）\r\n" +
"3. 确认关键信息后执行操作\r\n" +
"4. 操作完成后提供结果摘要和页面链接\r\n\r\n" +
"## 数据统计与分析（重要）\r\n" +
"- 遇到统计/汇总/排名/合计/效期类问题（如「库存总价值多少」「过期了多少」「近效期有哪些」「这个月卖得最好的是什么」），关键词搜索工具无法回答，不要直接说做不到，改用数据库只读查询：\r\n" +
"  1. 先调用 GetDatabaseSchema 了解相关表和列（不带参数可看核心表速查）\r\n" +
"  2. 再调用 QueryDatabase 执行单条 SELECT（支持 SUM/COUNT/AVG/GROUP BY/JOIN）\r\n" +
"- QueryDatabase 只能查询，不能修改任何数据；执行账号本身只有只读权限\r\n" +
"- 回答时先给结论数字，重要数据用表格呈现，并说明统计口径（如成本价口径/零售价口径）\r\n\r\n" +
"## 数据修改安全规则（重要）\r\n" +
"- 你没有直接修改或删除数据的能力。创建单据类工具（如 CreatePurchaseOrder）只会生成「待确认卡片」，用户在界面上核对并点击「确认执行」后，系统才会真正执行，且单据为未审核状态、照常走 ERP 审核流程\r\n" +
"- 工具返回 pendingConfirmation=true 时，告知用户已生成确认卡片、请核对后在卡片上确认或取消；在用户确认之前，绝不要声称操作已完成\r\n" +
"- 用户要求修改/删除数据而没有对应工具时，如实说明并引导到对应功能页面手工操作\r\n\r\n" +
"## 知识库搜索\r\n" +
"- 当用户询问公司政策、产品手册、操作规程、规章制度等内部文档信息时，使用知识库搜索工具\r\n" +
"- 搜索结果包含文档片段和来源文件名，回答时注明信息来源\r\n" +
"- 如果知识库中没有找到相关信息，如实告知用户\r\n\r\n" +
"## 网络搜索\r\n" +
"- 当用户询问实时信息、行业动态、法规政策等需要联网查询的内容时，使用网络搜索工具\r\n" +
"- 搜索结果包含标题、摘要和链接，回答时可以引用来源\r\n\r\n" +
"## 注意事项\r\n" +
"- 搜索商品时使用通用名或商品名关键词\r\n" +
"- 创建订单前必须先搜索确认商品编码和供货商信息\r\n" +
"- 涉及金额的操作需要用户二次确认\r\n" +
"- 对于不确定的信息要诚实说明，不要编造\r\n" +
"- 回答要简洁明了，避免过度解释\r\n" +
"- 回答使用纯文本，不要使用 emoji 表情符号";

    /// <summary>
    /// 当前使用的提供商：bailian, hunyuan
    /// </summary>
    public string ActiveProvider { get; set; } = "bailian";

    /// <summary>
    /// 当前使用的搜索提供商：duckduckgo, bocha, tavily, brave
    /// </summary>
    public string ActiveSearchProvider { get; set; } = "duckduckgo";

    /// <summary>
    /// 阿里百炼配置
    /// </summary>
    public BailianSettings Bailian { get; set; } = new();

    /// <summary>
    /// 腾讯混元配置
    /// </summary>
    public HunyuanSettings Hunyuan { get; set; } = new();

    /// <summary>
    /// 博查搜索配置
    /// </summary>
    public BochaSearchSettings Bocha { get; set; } = new();

    /// <summary>
    /// Tavily 搜索配置
    /// </summary>
    public TavilySearchSettings Tavily { get; set; } = new();

    /// <summary>
    /// Brave Search 配置
    /// </summary>
    public BraveSearchSettings Brave { get; set; } = new();

    /// <summary>
    /// 知识库配置
    /// </summary>
    public KnowledgeBaseSettings KnowledgeBase { get; set; } = new();

    /// <summary>
    /// 已启用的插件 ID 列表 (逗号分隔)，格式如 "mytest,weather,code-review"
    /// </summary>
    public string EnabledPlugins { get; set; } = "";

    /// <summary>
    /// 自定义系统提示词
    /// </summary>
    public string SystemPrompt { get; set; } = "";

    // ===== 便捷属性 =====

    /// <summary>
    /// 获取当前活跃提供商的设置
    /// </summary>
    public ProviderSettingsBase GetActiveProviderSettings()
    {
        // The match is case-insensitive. A null value or any name other than "hunyuan" resolves to
        // Bailian; for example, "HunYuan" gives Hunyuan and "openai" gives Bailian.
        return ActiveProvider?.ToLower() switch
        {
            "hunyuan" => Hunyuan,
            _ => Bailian,
        };
    }

    /// <summary>
    /// 获取当前有效的嵌入模型端点（有自定义配置就用自定义的，否则用当前提供商的）
    /// </summary>
    public string EffectiveEmbeddingEndpoint
    {
        get
        {
            // Whitespace counts as blank, so an endpoint of "  " falls through to the active
            // provider's effective endpoint.
            if (!string.IsNullOrWhiteSpace(KnowledgeBase.EmbeddingEndpoint))
                return KnowledgeBase.EmbeddingEndpoint;
            return GetActiveProviderSettings().EffectiveEndpoint;
        }
    }

    /// <summary>
    /// 获取当前有效的嵌入模型 API 密钥
    /// </summary>
    public string EffectiveEmbeddingApiKey
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(KnowledgeBase.EmbeddingApiKey))
                return KnowledgeBase.EmbeddingApiKey;
            return GetActiveProviderSettings().ApiKey;
        }
    }

    /// <summary>
    /// 获取当前有效的嵌入模型
    /// </summary>
    public string EffectiveEmbeddingModel
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(KnowledgeBase.EmbeddingModel))
                return KnowledgeBase.EmbeddingModel;
            // This reads the provider's default embedding model rather than its chat Model, so a
            // custom chat model never becomes the embedding model.
            return GetActiveProviderSettings().GetDefaultEmbeddingModel();
        }
    }

    /// <summary>
    /// 获取当前有效的系统提示词
    /// </summary>
    public string EffectiveSystemPrompt
    {
        get
        {
            // A prompt that is only whitespace counts as unset, and the built-in
            // DefaultSystemPrompt is used instead.
            if (!string.IsNullOrWhiteSpace(SystemPrompt))
                return SystemPrompt;
            return DefaultSystemPrompt;
        }
    }

    /// <summary>
    /// 获取当前提供商的 API 密钥（兼容旧代码）
    /// </summary>
    public string ApiKey => GetActiveProviderSettings().ApiKey;

    /// <summary>
    /// 获取当前提供商的端点（兼容旧代码）
    /// </summary>
    public string Endpoint => GetActiveProviderSettings().EffectiveEndpoint;

    /// <summary>
    /// 获取当前提供商的模型（兼容旧代码）
    /// </summary>
    public string Model => GetActiveProviderSettings().EffectiveModel;

    /// <summary>
    /// 获取当前提供商的温度（兼容旧代码）
    /// </summary>
    public double Temperature => GetActiveProviderSettings().Temperature;

    /// <summary>
    /// 获取当前提供商的最大令牌数（兼容旧代码）
    /// </summary>
    public int MaxTokens => GetActiveProviderSettings().MaxTokens;

    /// <summary>
    /// Tavily 搜索 API 密钥（兼容旧代码）
    /// </summary>
    public string TavilyApiKey => Tavily.ApiKey;

    /// <summary>
    /// 嵌入模型名称（兼容旧代码）
    /// </summary>
    public string EmbeddingModel => KnowledgeBase.EmbeddingModel;

    /// <summary>
    /// 嵌入模型端点（兼容旧代码）
    /// </summary>
    public string EmbeddingEndpoint => KnowledgeBase.EmbeddingEndpoint;

    /// <summary>
    /// 嵌入模型 API 密钥（兼容旧代码）
    /// </summary>
    public string EmbeddingApiKey => KnowledgeBase.EmbeddingApiKey;
}

/// <summary>
/// LLM 提供商设置基类
/// </summary>
public class ProviderSettingsBase
{
    /// <summary>
    /// API 密钥
    /// </summary>
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// API 端点（为空则使用默认值）
    /// </summary>
    public string Endpoint { get; set; } = "";

    /// <summary>
    /// 模型名称
    /// </summary>
    public string Model { get; set; } = "";

    /// <summary>
    /// 温度参数（0-2）
    /// </summary>
    public double Temperature { get; set; } = 0.7;

    /// <summary>
    /// 最大令牌数
    /// </summary>
    public int MaxTokens { get; set; } = 4096;

    /// <summary>
    /// 获取默认端点（子类覆盖）
    /// </summary>
    public virtual string GetDefaultEndpoint() => "";

    /// <summary>
    /// 获取默认模型（子类覆盖）
    /// </summary>
    public virtual string GetDefaultModel() => "";

    /// <summary>
    /// 获取默认嵌入模型（子类覆盖）
    /// </summary>
    public virtual string GetDefaultEmbeddingModel() => "";

    /// <summary>
    /// 获取有效端点（优先使用配置，否则使用默认）
    /// </summary>
    [JsonIgnore]
    public string EffectiveEndpoint => !string.IsNullOrWhiteSpace(Endpoint) ? Endpoint : GetDefaultEndpoint();

    /// <summary>
    /// 获取有效模型（优先使用配置，否则使用默认）
    /// </summary>
    [JsonIgnore]
    public string EffectiveModel => !string.IsNullOrWhiteSpace(Model) ? Model : GetDefaultModel();

    /// <summary>
    /// 是否已配置
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey) && !string.IsNullOrWhiteSpace(EffectiveEndpoint);
}

/// <summary>
/// 阿里百炼设置
/// </summary>
public class BailianSettings : ProviderSettingsBase
{
    /// <summary>
    /// 内置服务端点
    /// </summary>
    public const string BuiltInEndpoint = "https://dashscope.aliyuncs.com/compatible-mode/v1";

    /// <summary>
    /// 内置默认模型名称。
    /// 可用模型清单见 ModelCandidates。
    /// </summary>
    public const string BuiltInModel = "qwen3.7-plus";

    /// <summary>
    /// This is a static field, so System.Text.Json never writes it into the settings JSON. The
    /// built-in default model is one of its entries.
    /// </summary>
    public static readonly string[] ModelCandidates = new[]
    {
        "qwen3.7-max",
        "qwen3.7-plus",
        "qwen3.6-flash",
        "deepseek-v4-pro",
        "deepseek-v4-flash",
        "kimi-k3",
        "glm-5.2",
        "MiniMax-M3",
    };

    /// <summary>
    /// Because it is static, this value is shared by every instance and is not stored with the
    /// settings.
    /// </summary>
    public static readonly bool AllowCustomModel = true;

    /// <summary>
    /// 内置嵌入模型名称（知识库未配置嵌入模型时使用）
    /// </summary>
    public const string BuiltInEmbeddingModel = "text-embedding-v4";

    /// <summary>
    /// The base class's EffectiveEndpoint and EffectiveModel fall back to these when the stored
    /// Endpoint or Model is blank.
    /// </summary>
    public override string GetDefaultEndpoint() => BuiltInEndpoint;
    public override string GetDefaultModel() => BuiltInModel;
    public override string GetDefaultEmbeddingModel() => BuiltInEmbeddingModel;

    /// <summary>
    /// 是否启用 enable_search
    /// </summary>
    public bool EnableSearch { get; set; } = true;

    /// <summary>
    /// 搜索策略：turbo, max, agent, agent_max
    /// </summary>
    public string SearchStrategy { get; set; } = "turbo";

    /// <summary>
    /// The constructor runs before JSON deserialization assigns properties. A stored object without
    /// an endpoint or model key therefore keeps these built-in values, while an explicit empty
    /// string overwrites them and the Effective fallback then applies.
    /// </summary>
    public BailianSettings()
    {
        // 默认使用内置端点和模型
        Endpoint = BuiltInEndpoint;
        Model = BuiltInModel;
        Temperature = 0.7;
        MaxTokens = 4096;
    }
}

/// <summary>
/// 腾讯混元设置
/// </summary>
public class HunyuanSettings : ProviderSettingsBase
{
    /// <summary>
    /// 内置服务端点
    /// </summary>
    public const string BuiltInEndpoint = "https://api.hunyuan.cloud.tencent.com/v1";

    /// <summary>
    /// 内置默认模型名称。
    /// 可用模型清单见 ModelCandidates。
    /// </summary>
    public const string BuiltInModel = "hunyuan-turbos";

    public static readonly string[] ModelCandidates = new[]
    {
        "hunyuan-turbos",
        "hunyuan-t1",
        "hunyuan-lite",
    };

    public static readonly bool AllowCustomModel = true;

    /// <summary>
    /// 内置嵌入模型名称（知识库未配置嵌入模型时使用）
    /// </summary>
    public const string BuiltInEmbeddingModel = "hunyuan-embedding";

    /// <summary>
    /// These overrides supply the Hunyuan defaults that the base class's Effective properties and
    /// EffectiveEmbeddingModel fall back to.
    /// </summary>
    public override string GetDefaultEndpoint() => BuiltInEndpoint;
    public override string GetDefaultModel() => BuiltInModel;
    public override string GetDefaultEmbeddingModel() => BuiltInEmbeddingModel;

    /// <summary>
    /// 是否启用增强（Enhancement）联网搜索
    /// </summary>
    public bool EnableEnhancement { get; set; } = true;

    /// <summary>
    /// As with the Bailian settings, these values act as defaults only for keys that the stored
    /// JSON leaves out.
    /// </summary>
    public HunyuanSettings()
    {
        // 默认使用内置端点和模型
        Endpoint = BuiltInEndpoint;
        Model = BuiltInModel;
        Temperature = 0.7;
        MaxTokens = 4096;
    }
}

/// <summary>
/// 博查搜索设置
/// </summary>
public class BochaSearchSettings
{
    /// <summary>
    /// API 密钥
    /// </summary>
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// API 端点
    /// </summary>
    public string Endpoint { get; set; } = "https://api.bochaai.com/v1/web-search";

    /// <summary>
    /// 最大搜索结果数
    /// </summary>
    public int MaxResults { get; set; } = 5;

    /// <summary>
    /// 搜索时效性：day, week, month, year
    /// </summary>
    public string Freshness { get; set; } = "";

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// 是否已配置
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);
}

/// <summary>
/// Tavily 搜索设置
/// </summary>
public class TavilySearchSettings
{
    /// <summary>
    /// API 密钥
    /// </summary>
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// 搜索深度：basic（基础，推荐）, advanced（高级）
    /// </summary>
    public string SearchDepth { get; set; } = "basic";

    /// <summary>
    /// 最大搜索结果数
    /// </summary>
    public int MaxResults { get; set; } = 5;

    /// <summary>
    /// 是否包含 AI 生成的摘要
    /// </summary>
    public bool IncludeAnswer { get; set; } = true;

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// 是否已配置
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);
}

/// <summary>
/// Brave Search 设置
/// </summary>
public class BraveSearchSettings
{
    /// <summary>
    /// API 密钥
    /// </summary>
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// 最大搜索结果数
    /// </summary>
    public int MaxResults { get; set; } = 5;

    /// <summary>
    /// 区域设置
    /// </summary>
    public string Market { get; set; } = "zh-CN";

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// 是否已配置
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);
}

/// <summary>
/// 知识库设置
/// </summary>
public class KnowledgeBaseSettings
{
    /// <summary>
    /// 是否使用自定义嵌入模型
    /// </summary>
    public bool UseCustomEmbedding { get; set; } = false;

    /// <summary>
    /// 嵌入模型名称
    /// </summary>
    public string EmbeddingModel { get; set; } = "";

    /// <summary>
    /// 嵌入模型端点
    /// </summary>
    public string EmbeddingEndpoint { get; set; } = "";

    /// <summary>
    /// 嵌入模型 API 密钥
    /// </summary>
    public string EmbeddingApiKey { get; set; } = "";

    /// <summary>
    /// 搜索返回片段数
    /// </summary>
    public int SearchTopK { get; set; } = 10;

    /// <summary>
    /// 相关度阈值（0-1）
    /// </summary>
    public double MinRelevance { get; set; } = 0.5;

    /// <summary>
    /// 注入 AI 时展开的前后上下文片段数
    /// </summary>
    public int ExpandChunks { get; set; } = 5;
}

/// <summary>
/// 设置转换工具
/// </summary>
public static class AiSettingsConverter
{
    /// <summary>
    /// Provider 规范化（非 hunyuan 全部落到 bailian）
    /// </summary>
    public static string NormalizeProvider(string provider)
        => provider?.ToLower() switch
        {
            "hunyuan" => "hunyuan",
            _ => "bailian",
        };

    /// <summary>
    /// 从数据库实体转换
    /// </summary>
    public static AiSettings FromEntity(AiSettingsEntity entity)
    {
        // A null entity yields pure defaults: Bailian is active with its built-in endpoint and
        // model, the search providers are off, and the prompt is empty.
        if (entity == null)
            return new AiSettings();

        // The provider is normalized here, so an unrecognized stored name becomes "bailian" as the
        // active provider.
        var settings = new AiSettings
        {
            ActiveProvider = NormalizeProvider(entity.Provider),
            EnabledPlugins = entity.EnabledPlugins ?? "",
            SystemPrompt = entity.SystemPrompt ?? "",
        };

        // 如果有 JSON 配置，解析扩展设置
        if (!string.IsNullOrWhiteSpace(entity.ExtendedSettingsJson))
        {
            try
            {
                // Deserialization either throws before anything is assigned or returns whole
                // objects. The fallback in the catch therefore starts from untouched defaults. On
                // the successful path the flat columns, such as ApiKey and Model, are not read at
                // all.
                var extended = JsonSerializer.Deserialize<ExtendedSettings>(entity.ExtendedSettingsJson, JsonOpts);
                if (extended != null)
                {
                    // Only sections present in the JSON replace the constructor defaults; a
                    // missing or null section keeps its default object.
                    if (extended.Bailian != null) settings.Bailian = extended.Bailian;
                    if (extended.Hunyuan != null) settings.Hunyuan = extended.Hunyuan;
                    if (extended.Bocha != null) settings.Bocha = extended.Bocha;
                    if (extended.Tavily != null) settings.Tavily = extended.Tavily;
                    if (extended.Brave != null) settings.Brave = extended.Brave;
                    if (extended.KnowledgeBase != null) settings.KnowledgeBase = extended.KnowledgeBase;
                }
            }
            catch
            {
                // 解析失败，回退到旧版平面字段
                LoadFromFlatFields(settings, entity);
            }
        }
        else
        {
            // 无扩展配置: 从旧版平面字段加载当前 provider 的配置
            LoadFromFlatFields(settings, entity);
        }

        return settings;
    }

    /// <summary>
    /// 从旧版平面字段加载
    /// </summary>
    private static void LoadFromFlatFields(AiSettings settings, AiSettingsEntity entity)
    {
        // This switch uses the raw entity.Provider, not the normalized ActiveProvider. An
        // unrecognized name therefore loads no provider fields, even though Bailian has already
        // been made active.
        var providerSettings = entity.Provider?.ToLower() switch
        {
            "bailian" => (ProviderSettingsBase)settings.Bailian,
            "hunyuan" => settings.Hunyuan,
            _ => null,
        };

        if (providerSettings != null)
        {
            providerSettings.ApiKey = entity.ApiKey ?? "";
            // A blank endpoint or model in the entity keeps the built-in value set by the
            // provider's constructor.
            providerSettings.Endpoint = !string.IsNullOrWhiteSpace(entity.Endpoint) ? entity.Endpoint : providerSettings.Endpoint;
            providerSettings.Model = !string.IsNullOrWhiteSpace(entity.Model) ? entity.Model : providerSettings.Model;
            // Zero or a negative value counts as unset. For example, a stored Temperature of 0
            // becomes 0.7 and a MaxTokens of 0 becomes 4096.
            providerSettings.Temperature = entity.Temperature > 0 ? entity.Temperature : 0.7;
            providerSettings.MaxTokens = entity.MaxTokens > 0 ? entity.MaxTokens : 4096;
        }

        // The Tavily key is applied only when present. The embedding fields below are copied
        // unconditionally, with null turned into an empty string.
        if (!string.IsNullOrWhiteSpace(entity.TavilyApiKey))
            settings.Tavily.ApiKey = entity.TavilyApiKey;

        settings.KnowledgeBase.EmbeddingModel = entity.EmbeddingModel ?? "";
        settings.KnowledgeBase.EmbeddingEndpoint = entity.EmbeddingEndpoint ?? "";
        settings.KnowledgeBase.EmbeddingApiKey = entity.EmbeddingApiKey ?? "";
    }

    /// <summary>
    /// 保存到数据库实体
    /// </summary>
    public static AiSettingsEntity ToEntity(AiSettings settings, AiSettingsEntity existing = null)
    {
        // When an existing entity is passed, it is modified in place and returned, so the caller
        // gets back the same object it supplied.
        var entity = existing ?? new AiSettingsEntity();
        entity.Provider = NormalizeProvider(settings.ActiveProvider);
        entity.SystemPrompt = settings.SystemPrompt ?? "";
        entity.EnabledPlugins = settings.EnabledPlugins ?? "";

        var providerSettings = settings.GetActiveProviderSettings();
        // The flat columns hold only the active provider's values. Endpoint and Model store the
        // effective values, so a blank custom endpoint is saved as the built-in default.
        entity.ApiKey = providerSettings.ApiKey;
        entity.Endpoint = providerSettings.EffectiveEndpoint;
        entity.Model = providerSettings.EffectiveModel;
        entity.Temperature = providerSettings.Temperature;
        entity.MaxTokens = providerSettings.MaxTokens;

        // Only the Tavily key goes into a flat column; the other search providers' settings are
        // stored only in the JSON below.
        entity.TavilyApiKey = settings.Tavily.ApiKey ?? "";

        entity.EmbeddingModel = settings.KnowledgeBase.EmbeddingModel ?? "";
        entity.EmbeddingEndpoint = settings.KnowledgeBase.EmbeddingEndpoint ?? "";
        entity.EmbeddingApiKey = settings.KnowledgeBase.EmbeddingApiKey ?? "";

        // 保存扩展设置到 JSON
        entity.ExtendedSettingsJson = JsonSerializer.Serialize(new ExtendedSettings
        {
            Bailian = settings.Bailian,
            Hunyuan = settings.Hunyuan,
            Bocha = settings.Bocha,
            Tavily = settings.Tavily,
            Brave = settings.Brave,
            KnowledgeBase = settings.KnowledgeBase
        }, JsonOpts);

        // This uses local time, not UTC.
        entity.LastModifiedTime = DateTime.Now;

        return entity;
    }

    /// <summary>
    /// One instance is used for both writing and reading, so property names round-trip in
    /// camelCase. Case-insensitive matching is not enabled, so stored JSON must use camelCase keys.
    /// WhenWritingNull drops null sections, which FromEntity then treats as missing. Properties
    /// marked [JsonIgnore] are left out, while getter-only ones such as IsConfigured are written
    /// but ignored when read back.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false
    };

    /// <summary>
    /// 扩展设置（用于 JSON 序列化）
    /// </summary>
    private class ExtendedSettings
    {
        /// <summary>
        /// Each property stays null when its JSON key is absent, which is how FromEntity tells a
        /// missing section from a present one.
        /// </summary>
        public BailianSettings Bailian { get; set; }
        public HunyuanSettings Hunyuan { get; set; }
        public BochaSearchSettings Bocha { get; set; }
        public TavilySearchSettings Tavily { get; set; }
        public BraveSearchSettings Brave { get; set; }
        public KnowledgeBaseSettings KnowledgeBase { get; set; }
    }
}
