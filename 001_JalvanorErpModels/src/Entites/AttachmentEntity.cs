/*
 * Maps a file attachment row to qwx_base_attachment via FreeSql. BusiName, BusiId and BusiOrderNo
 * link the file to a business record. The row keeps the original name and extension, the local and
 * remote names and paths, the size, the MIME type and a StorageKey. Base fields come from
 * BaseEntity, tenant scoping from ITenant, and the class also implements IAttachmentContainer.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// The uk_busi_type_name index covers TenantId, BusiName, BusiId and BusiOrderNo in that order. The
/// false argument makes it non-unique, so several attachments may belong to the same business
/// record. Lookups that filter by tenant and then business type can use its leading columns.
/// </summary>
[Description("附件"), Serializable]
[Table(Name = "qwx_base_attachment")]
[Index("uk_busi_type_name", "TenantId, BusiName, BusiId, BusiOrderNo", false)]
public class AttachmentEntity : BaseEntity, IAttachmentContainer, ITenant
{
	/// <summary>
	/// 业务类型名称
	/// </summary>
	[Column(DbType = "varchar(64)", IsNullable = true)]
	[Description("业务类型名称")]
	public string BusiName { get; set; } = null!;

	/// <summary>
	/// 业务单据Id
	/// </summary>
	[Column(DbType = "varchar(64)", IsNullable = true)]
	[Description("业务单据Id")]
	public string? BusiId { get; set; }

	/// <summary>
	/// 业务单据编号
	/// </summary>
	[Column(DbType = "varchar(64)", IsNullable = true)]
	[Description("业务单据编号")]
	public string? BusiOrderNo { get; set; }

	/// <summary>
	/// 文件名称
	/// </summary>
	[Column(DbType = "varchar(128)", IsNullable = true)]
	[Description("原始文件名")]
	public string? FileName { get; set; }

	/// <summary>
	/// 文件的扩展名
	/// </summary>
	[Column(DbType = "varchar(20)", IsNullable = true)]
	[Description("文件扩展名")]
	public string? Extension { get; set; }

	/// <summary>
	/// 存储的文件名称，一般都是文件的id + ".xxx"
	/// </summary>
	[Column(DbType = "varchar(128)", IsNullable = true)]
	[Description("本地文件名")]
	public string? LocalFileName { get; set; }

	/// <summary>
	/// 本地文件存储路径，是一个相对路径
	/// </summary>
	[Column(DbType = "varchar(256)", IsNullable = true)]
	[Description("文件存储路径")]
	public string? LocalFileUrl { get; set; }

	/// <summary>
	/// 远程服务器文件保存名称
	/// </summary>
	[Column(DbType = "varchar(128)", IsNullable = true)]
	[Description("远程存储文件名")]
	public string? RemoteFileName { get; set; }

	/// <summary>
	/// 远程服务器文件保存完整路径，http url
	/// </summary>
	[Column(DbType = "varchar(256)", IsNullable = true)]
	[Description("远程存储文件路径")]
	public string? RemoteFileUrl { get; set; }

	/// <summary>
	/// 文件大小
	/// </summary>
	[Column(IsNullable = true)]
	[Description("文件大小")]
	public long FileSize { get; set; } = 0;

	/// <summary>
	/// 文件类型 如：application/x-jpg
	/// </summary>
	[Column(DbType = "varchar(128)", IsNullable = true)]
	[Description("MIME类型")]
	public string? ContentType { get; set; }

	/// <summary>
	/// LiteDB存储标识
	/// </summary>
	[Column(DbType = "varchar(256)", IsNullable = true)]
	[Description("LiteDB存储标识(核心)")]
	public string StorageKey { get; set; } = null!;
}
