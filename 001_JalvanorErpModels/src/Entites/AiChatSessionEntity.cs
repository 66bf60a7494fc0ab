/*
 * Maps one AI chat session row to qwx_ai_chat_session via FreeSql, scoped to a tenant through
 * ITenant, with its title, creator, deleted flag and last-message time.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Entites;

[Table(Name = "qwx_ai_chat_session")]
public class AiChatSessionEntity : ITenant
{
	[Column(IsPrimary = true)]
	public Guid Id { get; set; } = Guid.NewGuid();

	[Column(IsNullable = true)]
	public string TenantId { get; set; } = "";

	[Column(IsNullable = true)]
	public string Title { get; set; } = "";

	/// <summary>
	/// Null until a time is assigned to it.
	/// </summary>
	[Column(IsNullable = true)]
	public DateTime? LastMessageTime { get; set; }

	[Column(IsNullable = true)]
	public bool IsDeleted { get; set; }

	[Column(IsNullable = true)]
	public string? CreatorId { get; set; } = "";

	[Column(IsNullable = true)]
	public string? CreatorName { get; set; } = "";

	/// <summary>
	/// Takes local DateTime.Now when the object is built, not when the row is inserted.
	/// </summary>
	[Column(IsNullable = true)]
	public DateTime CreationTime { get; set; } = DateTime.Now;
}
