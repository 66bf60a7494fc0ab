/*
 * Blazor code-behind for the per-tenant AI settings page. On initialization it builds a fixed list
 * of plugins, then loads the tenant's saved settings through the DAL, or copies the configured
 * defaults when nothing is saved. It then fills the model dropdown for the active provider. The
 * saved plugin list is mapped onto the plugins' Enabled flags on load and rebuilt from them on
 * save. Saving checks the active provider's API key, converts the settings to an entity, writes it
 * and passes the same settings to the chat service. Provider switching, model input mode and the
 * two-engine limit on web search are handled in memory until the user saves.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Jalvanor.Erp.Dals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.AI
{
    public partial class AiSettingsPage : ComponentBase
    {
        [Inject]
        private ICurrentUser CurrentUser { get; set; }
        [Inject]
        private IOptions<AiSettings> AiSettingsOptions { get; set; }
        [Inject]
        private KnowledgeBaseService KnowledgeBaseService { get; set; }
        [Inject]
        private ErpAiChatService AiChatService { get; set; }
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private AppMessageService Message { get; set; }
        /// <summary>
        /// The DAL is the only place settings are read from and written to; other services only
        /// receive the result.
        /// </summary>
        [Inject]
        private AiChatDal AiChatDal { get; set; }

        /// <summary>
        /// Starts true and is cleared once initialization finishes, even when loading failed,
        /// because LoadSettingsAsync reports errors itself instead of throwing.
        /// </summary>
        private bool Loading = true;
        private bool Saving = false;
        private string ActiveSearchEngine = "bocha";

        /// <summary>
        /// The whole object is replaced on load, so any binding to it should read it through this
        /// field and CurrentProvider rather than caching a reference.
        /// </summary>
        private AiSettings Settings = new();

        /// <summary>模型可选列表（含回显当前值，允许手输）</summary>
        private List<ModelOption> ModelOptions = new();

        /// <summary>模型选择：true=改用输入框手动输入模型</summary>
        private bool UseCustomModelInput = false;

        /// <summary>插件状态列表（UI 展示用）</summary>
        private List<PluginItem> AvailablePlugins = new();

        /// <summary>厂商卡片列表</summary>
        private static readonly List<ProviderCard> ProviderCards = new()
        {
            new("bailian",  "阿里云百炼", "一个 Key 直连 Qwen / DeepSeek / Kimi / GLM 等多家模型", true),
            new("hunyuan",  "腾讯混元",   "腾讯云大模型，OpenAI 兼容接入", false),
        };

        /// <summary>厂商卡片定义</summary>
        private sealed record ProviderCard(string Key, string Name, string Tagline, bool Recommended);

        /// <summary>模型下拉选项</summary>
        private class ModelOption
        {
            public string Value { get; set; } = "";
            public string Label { get; set; } = "";

            public ModelOption()
            {
            }

            public ModelOption(string value, string label)
            {
                Value = value;
                Label = label;
            }
        }

        /// <summary>插件项</summary>
        private class PluginItem
        {
            public string Key { get; set; } = "";
            public string Name { get; set; } = "";
            public string Description { get; set; } = "";
            public bool Enabled { get; set; } = true;
        }

        /// <summary>
        /// Plugins must exist before loading, because loading overwrites their Enabled flags. Model
        /// options are built after loading, so the saved model can be shown in the list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            InitAvailablePlugins();
            await LoadSettingsAsync();
            RebuildModelOptions();
            Loading = false;
        }

        /// <summary>初始化可选插件列表</summary>
        private void InitAvailablePlugins()
        {
            // Every plugin starts enabled; that state is kept when nothing is saved, when the
            // saved list is empty, or when it cannot be parsed.
            AvailablePlugins = new List<PluginItem>
            {
                new() { Key = "SearchGoods", Name = "搜索商品", Description = "搜索商品/药品信息（名称、编码、规格、厂家、库存、价格）", Enabled = true },
                new() { Key = "SearchSupplier", Name = "搜索供货商", Description = "搜索供货商信息（名称、联系人、联系电话）", Enabled = true },
                new() { Key = "CreatePurchaseOrder", Name = "创建采购单", Description = "创建采购订单（需要供货商和商品明细）", Enabled = true },
                new() { Key = "QueryPurchaseOrders", Name = "查询采购单", Description = "按关键词和日期范围查询采购订单", Enabled = true },
                new() { Key = "QueryInventory", Name = "查询库存", Description = "查询商品库存数量和价格信息", Enabled = true },
                new() { Key = "QueryDatabase", Name = "数据查询(只读SQL)", Description = "统计/汇总/排名/效期分析等聚合问题的只读数据库查询（独立只读账号执行，无法修改数据）", Enabled = true },
                new() { Key = "WebSearch", Name = "网络搜索", Description = "联网搜索信息（博查/Tavily/Brave/DuckDuckGo）", Enabled = true },
                new() { Key = "SearchKnowledgeBase", Name = "知识库搜索", Description = "从已上传的企业文档中搜索相关信息", Enabled = true },
            };
        }

        /// <summary>加载设置</summary>
        private async Task LoadSettingsAsync()
        {
            try
            {
                var tenantId = CurrentUser.TenantId;
                // The synchronous DAL call runs on a thread-pool thread so the component awaits it
                // instead of blocking.
                var entity = await Task.Run(() => AiChatDal.GetSettings(tenantId));

                // With no saved entity, the configured defaults are copied through a JSON
                // serialize/deserialize round trip, so edits on the page never touch the shared
                // options instance.
                if (entity != null)
                {
                    Settings = AiSettingsConverter.FromEntity(entity);

                    // 加载插件状态（定义插件逐一同步，QueryDatabase 兼容旧 "QueryDatabase:off" 写法）
                    if (!string.IsNullOrEmpty(entity.EnabledPlugins))
                    {
                        try
                        {
                            // The stored value is a JSON array of plugin keys. A plugin is enabled
                            // only if its key appears in it, except QueryDatabase, which stays
                            // enabled unless the marker "QueryDatabase:off" is present. For
                            // example, ["SearchGoods","WebSearch"] enables SearchGoods, WebSearch
                            // and QueryDatabase, and disables the rest.
                            var enabled = JsonSerializer.Deserialize<List<string>>(entity.EnabledPlugins);
                            if (enabled != null)
                            {
                                foreach (var plugin in AvailablePlugins)
                                {
                                    if (plugin.Key == "QueryDatabase")
                                    {
                                        plugin.Enabled = !enabled.Contains("QueryDatabase:off");
                                    }
                                    else
                                    {
                                        plugin.Enabled = enabled.Contains(plugin.Key);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
                else
                {
                    // 新租户 / 空库：从 appsettings.json（AiSettings section）加载兜底默认值
                    Settings = AiSettingsOptions.Value == null
                        ? new AiSettings()
                        : JsonSerializer.Deserialize<AiSettings>(JsonSerializer.Serialize(AiSettingsOptions.Value)) ?? new AiSettings();
                }

                // UI state is reset on every successful load: the first search-engine tab is
                // selected and the dropdown, not free text, is used for the model.
                ActiveSearchEngine = "bocha";
                UseCustomModelInput = false;
            }
            catch (Exception ex)
            {
                // On failure Settings keeps whatever it held before, which is the fresh default
                // instance during initialization.
                await Message.Error($"加载设置失败: {ex.Message}");
            }
        }

        /// <summary>保存设置</summary>
        private async Task OnSaveClick()
        {
            // Prevents a second save from starting while one is still pending.
            if (Saving) return;

            // Only the active provider's key is required; the other provider may be left without
            // one.
            if (string.IsNullOrWhiteSpace(Settings.GetActiveProviderSettings().ApiKey))
            {
                await Message.Warning($"请先填写 {CurrentProviderDisplayName} 的 API Key");
                return;
            }

            Saving = true;
            try
            {
                // The enabled keys plus an optional marker. Disabling WebSearch and QueryDatabase,
                // for example, stores the other six keys followed by "QueryDatabase:off". When
                // QueryDatabase is on, its plain key is stored but the loader ignores it.
                var enabled = AvailablePlugins.Where(p => p.Enabled).Select(p => p.Key).ToList();
                // 定义插件逐一同步；QueryDatabase 用 "QueryDatabase:off" 标记维持默认开启（兼容旧数据）
                if (AvailablePlugins.Any(p => p.Key == "QueryDatabase" && !p.Enabled))
                {
                    enabled.Add("QueryDatabase:off");
                }
                Settings.EnabledPlugins = JsonSerializer.Serialize(enabled);

                var entity = AiSettingsConverter.ToEntity(Settings);
                // The tenant is set after conversion, so the row is always written under the
                // current user's tenant.
                entity.TenantId = CurrentUser.TenantId;

                await Task.Run(() => AiChatDal.SaveSettings(entity));
                // Runs only after the database write returned; if saving throws, the chat service
                // keeps its previous settings.
                AiChatService.ReloadSettings(Settings);
                await Message.Success("设置保存成功");
            }
            catch (Exception ex)
            {
                await Message.Error($"保存失败: {ex.Message}");
            }
            finally
            {
                // Cleared in finally so a failed save does not leave the button locked.
                Saving = false;
            }
        }

        // ---------- 模型服务商：厂商切换 / 模型选择 ----------

        /// <summary>下拉/卡片选择厂商，立即生效并刷新模型候选（UI 交互保留）</summary>
        private void OnProviderSelectClick(string key)
        {
            // CurrentProviderKey maps any value other than "hunyuan" (compared case-insensitively)
            // to "bailian". Re-selecting the current provider is a no-op and keeps the
            // custom-input mode.
            if (CurrentProviderKey == key) return;
            Settings.ActiveProvider = key;
            UseCustomModelInput = false;
            RebuildModelOptions();
        }

        /// <summary>切换手动输入/下拉选择（UI 交互保留）</summary>
        private void OnToggleCustomModelClick()
        {
            UseCustomModelInput = !UseCustomModelInput;
            // Returning to the dropdown rebuilds the options, so a model typed by hand appears as
            // an extra "custom" entry.
            if (!UseCustomModelInput)
            {
                RebuildModelOptions();
            }
        }

        /// <summary>重建模型下拉选项：厂商候选 + 内置默认 + 当前配置已有值（回显兜底）</summary>
        private void RebuildModelOptions()
        {
            // The list holds the provider's candidates in order, then the current model. The
            // built-in default is only labelled when it is itself a candidate.
            var key = CurrentProviderKey;
            var builtIn = GetBuiltInModel(key);
            var candidates = GetProviderCandidates(key);

            var options = new List<ModelOption>();
            // Blank and duplicate values are skipped, so the first label for a value wins.
            static void Add(List<ModelOption> list, string value, string label)
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                if (list.Any(x => x.Value == value)) return;
                list.Add(new ModelOption(value, label));
            }

            foreach (var item in candidates)
            {
                Add(options, item, item == builtIn ? item + "（默认）" : item);
            }

            var currentModel = Settings.GetActiveProviderSettings().Model;
            // If the current model equals a candidate, the candidate label is kept and no custom
            // entry is added. A blank model adds nothing.
            Add(options, currentModel, currentModel + "（自定义）");

            ModelOptions = options;
        }

        // ---------- 厂商卡片辅助 ----------

        /// <summary>当前选中的服务商设置（用于动态绑定 API Key / 模型 / 端点等字段）</summary>
        private ProviderSettingsBase CurrentProvider =>
            Settings.GetActiveProviderSettings();

        /// <summary>当前选中服务商的内部 key（bailian / hunyuan）</summary>
        private string CurrentProviderKey =>
            Settings.ActiveProvider?.ToLower() == "hunyuan" ? "hunyuan" : "bailian";

        /// <summary>当前服务商的展示名称</summary>
        private string CurrentProviderDisplayName => GetProviderDisplayName(CurrentProviderKey);

        /// <summary>当前服务商是否允许手动输入模型 ID</summary>
        private bool CurrentAllowCustomModel => GetAllowCustomModel(CurrentProviderKey);

        /// <summary>当前服务商的内置默认 API 端点</summary>
        private string CurrentBuiltInEndpoint => GetBuiltInEndpoint(CurrentProviderKey);

        /// <summary>当前服务商的内置默认模型（仅作占位提示）</summary>
        private string CurrentBuiltInModel => GetBuiltInModel(CurrentProviderKey);

        /// <summary>模型字段说明文案</summary>
        private string ModelFieldDesc => CurrentAllowCustomModel
            ? "从列表选择或手动输入模型 ID，留空使用默认"
            : "从列表选择模型 ID";

        /// <summary>判断指定服务商是否已填写 API Key（用于卡片"已配置"指示）</summary>
        private bool IsProviderConfigured(string key)
        {
            // An unknown key is checked against Bailian's settings, through GetProviderSettings.
            var p = GetProviderSettings(key);
            return !string.IsNullOrWhiteSpace(p.ApiKey);
        }

        /// <summary>
        /// The match is exact and case-sensitive. Every key other than "hunyuan" resolves to
        /// Bailian, mirroring the fallback in the other lookups below.
        /// </summary>
        private ProviderSettingsBase GetProviderSettings(string key) => key switch
        {
            "hunyuan" => Settings.Hunyuan,
            _ => Settings.Bailian,
        };

        /// <summary>各厂商可选模型候选（提升体验的内置列表，可自定义输入）</summary>
        private static string[] GetProviderCandidates(string key) => key switch
        {
            "hunyuan" => HunyuanSettings.ModelCandidates,
            _ => BailianSettings.ModelCandidates,
        };

        /// <summary>各厂商是否允许手动输入模型 ID</summary>
        private static bool GetAllowCustomModel(string key) => key switch
        {
            "hunyuan" => HunyuanSettings.AllowCustomModel,
            _ => BailianSettings.AllowCustomModel,
        };

        /// <summary>各厂商内置默认 API 端点</summary>
        private static string GetBuiltInEndpoint(string key) => key switch
        {
            "hunyuan" => "https://api.hunyuan.cloud.tencent.com/v1",
            _ => "https://dashscope.aliyuncs.com/compatible-mode/v1",
        };

        /// <summary>各厂商内置默认模型</summary>
        private static string GetBuiltInModel(string key) => key switch
        {
            "hunyuan" => "hunyuan-turbos",
            _ => "qwen3.7-plus",
        };

        /// <summary>各厂商展示名称</summary>
        private static string GetProviderDisplayName(string key) => key switch
        {
            "hunyuan" => "腾讯混元",
            _ => "阿里云百炼",
        };

        // ---------- 联网搜索：多引擎（最多 2 个） UI 交互逻辑 ----------

        /// <summary>已启用的搜索引擎数量</summary>
        private int EnabledSearchEngineCount =>
            (Settings.Bocha.Enabled ? 1 : 0)
            + (Settings.Tavily.Enabled ? 1 : 0)
            + (Settings.Brave.Enabled ? 1 : 0);

        /// <summary>切换搜索引擎启用状态（最多同时启用 2 个）</summary>
        private async void OnSearchEngineToggleClick(string engine, bool enabled)
        {
            // The limit is checked only when enabling; disabling is always allowed. With Bocha and
            // Tavily on, enabling Brave shows the warning and changes nothing. The count includes
            // the engine being toggled, so re-enabling one that is already on while two are active
            // also warns.
            if (enabled && EnabledSearchEngineCount >= 2)
            {
                await Message.Warning("最多同时启用 2 个搜索引擎");
                return;
            }
            // An unrecognised engine name changes no flag but still triggers a re-render.
            switch (engine)
            {
                case "bocha":
                    Settings.Bocha.Enabled = enabled;
                    break;
                case "tavily":
                    Settings.Tavily.Enabled = enabled;
                    break;
                case "brave":
                    Settings.Brave.Enabled = enabled;
                    break;
            }
            // Requests a re-render after the flag changes.
            StateHasChanged();
        }

        /// <summary>重置系统提示词为默认值（留空即使用内置默认提示词）</summary>
        private void OnResetPromptClick()
        {
            // Only the in-memory value is cleared; it is stored when the user saves.
            Settings.SystemPrompt = "";
        }

        /// <summary>二级 Tab 按钮样式切换</summary>
        private string SubTabCls(string key, string current) => key == current ? "sub-tab-btn active" : "sub-tab-btn";
    }
}
