using System.Threading.Tasks;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 内置「原始返回值」面板，可嵌入到<b>调用接口</b>之后的任意追踪详情弹窗中。
/// 包含：
/// 1. <see cref="RawJson"/> 非空 → 自动 JSON 美化并以可折叠详情呈现，支持一键复制。
/// 2. 同时给出 <see cref="Error"/> → 顶部渲染红色错误横幅，便于排查接口失败原因。
///
/// <para><b>典型用法（Razor）</b>：</para>
/// <code>
///     &lt;TraceApiResultPanel RawJson="@LastApiResult?.RawJson" Error="@LastApiResult?.Error" /&gt;
/// </code>
///
/// <para><b>典型用法（C#）</b>：</para>
/// <code>
///     builder.OpenComponent&lt;TraceApiResultPanel&gt;(seq);
///     builder.AddAttribute(seq + 1, "RawJson", raw);
///     builder.AddAttribute(seq + 2, "Error", err);
///     builder.CloseComponent();
/// </code>
/// </summary>
public partial class TraceApiResultPanel : ComponentBase {
    /// <summary>接口原始响应体（JSON 字符串），为空时仅渲染错误横幅（如有）。</summary>
    [Parameter]
    public string? RawJson { get; set; }

    /// <summary>错误信息（接口反序列化失败 / 网络异常 / 响应 IsSuccess=false），非空时优先在最上方红色横幅展示。</summary>
    [Parameter]
    public string? Error { get; set; }

    /// <summary>默认是否展开（默认收起以免挤压关键字段）</summary>
    [Parameter]
    public bool DefaultOpen { get; set; }

    /// <summary>
    /// Recomputed on every render, so the JSON is parsed again each time the component renders;
    /// cache it in OnParametersSet if responses grow large.
    /// </summary>
    private string FormattedJson => TryPrettyPrint(RawJson);

    private static string TryPrettyPrint(string? json) {
        // Whitespace-only input also gets the placeholder, and the parse below never sees null.
        if (string.IsNullOrWhiteSpace(json)) return "(无响应内容)";
        try {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            return System.Text.Json.JsonSerializer.Serialize(doc, new System.Text.Json.JsonSerializerOptions {
                WriteIndented = true,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            });
        }
        catch {
            // 解析失败就原样输出（例如已经是文本/HTML/XML）
            return json!;
        }
    }

    private async Task OnCopyClick() {
        try {
            // Copies RawJson as received, not the indented text; null becomes an empty clipboard
            // write.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", RawJson ?? string.Empty);
            await Message.Success("已复制原始响应");
        }
        catch (System.Exception ex) {
            // Clipboard access can be refused by the browser, so failures surface as a message
            // instead of escaping the click handler.
            await Message.Error($"复制失败: {ex.Message}");
        }
    }
}
