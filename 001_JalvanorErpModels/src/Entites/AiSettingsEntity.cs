/*
 * Maps one row of AI provider settings to qwx_ai_settings via FreeSql, holding the provider,
 * endpoint and model, generation limits, system prompt, plugin list, embedding settings and a
 * free-form JSON extension. Unlike the other AI entities here, it does not implement ITenant, even
 * though it has a TenantId column.
 */
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites;

[Table(Name = "qwx_ai_settings")]
public class AiSettingsEntity
{
	[Column(IsPrimary = true)]
	public Guid Id { get; set; } = Guid.NewGuid();

	[Column(IsNullable = true)]
	public string TenantId { get; set; } = "";

	/// <summary>
	/// A new instance defaults Provider to "bailian", Temperature to 0.7 and MaxTokens to 4096.
	/// </summary>
	[Column(IsNullable = true)]
	public string Provider { get; set; } = "bailian";

	[Column(IsNullable = true)]
	public string ApiKey { get; set; } = "";

	[Column(IsNullable = true)]
	public string Endpoint { get; set; } = "";

	[Column(IsNullable = true)]
	public string Model { get; set; } = "";

	[Column(IsNullable = true)]
	public double Temperature { get; set; } = 0.7;

	[Column(IsNullable = true)]
	public int MaxTokens { get; set; } = 4096;

	[Column(IsNullable = true, StringLength = -1)]
	public string SystemPrompt { get; set; } = "";

	/// <summary>
	/// Unbounded text column; this mapping does not fix its format.
	/// </summary>
	[Column(IsNullable = true, StringLength = -1)]
	public string EnabledPlugins { get; set; } = "";

	[Column(IsNullable = true)]
	public string TavilyApiKey { get; set; } = "";

	[Column(IsNullable = true)]
	public string EmbeddingModel { get; set; } = "";

	[Column(IsNullable = true)]
	public string EmbeddingEndpoint { get; set; } = "";

	[Column(IsNullable = true)]
	public string EmbeddingApiKey { get; set; } = "";

	[Column(IsNullable = true, StringLength = -1)]
	public string ExtendedSettingsJson { get; set; } = "";

	/// <summary>
	/// Holds the time the object was built until something assigns it.
	/// </summary>
	[Column(IsNullable = true)]
	public DateTime LastModifiedTime { get; set; } = DateTime.Now;
}
