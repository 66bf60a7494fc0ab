/*
 * Maps an uploaded knowledge document to qwx_ai_knowledge_doc via FreeSql, recording its file
 * name, type, storage path and size, along with a chunk count, an int Status and any error text;
 * ITenant and ICreator supply the tenant and audit fields.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Entites;

[Table(Name = "qwx_ai_knowledge_doc")]
public class AiKnowledgeDocEntity : ITenant, ICreator
{
	[Column(IsPrimary = true)]
	public Guid Id { get; set; } = Guid.NewGuid();

	[Column(IsNullable = true)]
	public string TenantId { get; set; } = "";

	[Column(IsNullable = true)]
	public string FileName { get; set; } = "";

	/// <summary>
	/// FileType is limited to a 20-character column, and StoragePath below to 500 characters.
	/// </summary>
	[Column(IsNullable = true, StringLength = 20)]
	public string FileType { get; set; } = "";

	[Column(IsNullable = true, StringLength = 500)]
	public string StoragePath { get; set; } = "";

	[Column(IsNullable = true)]
	public long FileSize { get; set; }

	[Column(IsNullable = true, StringLength = 100)]
	public string DocumentId { get; set; } = "";

	[Column(IsNullable = true)]
	public int ChunkCount { get; set; }

	/// <summary>
	/// Stored as a bare int; no enum is attached to it in this mapping.
	/// </summary>
	[Column(IsNullable = true)]
	public int Status { get; set; }

	/// <summary>
	/// StringLength -1 gives an unbounded column, so long error text fits.
	/// </summary>
	[Column(IsNullable = true, StringLength = -1)]
	public string ErrorMessage { get; set; } = "";

	[Column(IsNullable = true)]
	public string CreatorId { get; set; } = "";

	[Column(IsNullable = true)]
	public string CreatorName { get; set; } = "";

	[Column(IsNullable = true)]
	public DateTime CreationTime { get; set; } = DateTime.Now;

	[Column(IsNullable = true)]
	public DateTime? LastModificationTime { get; set; }

	[Column(IsNullable = true)]
	public string LastModifierId { get; set; } = "";
}
