using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 单据审核日志记录
/// </summary>
[Description("审核记录"), Table(Name = "qwx_log_auditlog")]
public class AuditLogEntity : BaseEntity, IOrderAuditLog
{
	/// <summary>
	/// 单据编号
	/// </summary>
	[Description("单据编号")]
	[Column(DbType = "varchar(36)", IsNullable = true)]
	public string? OrderNo { get; set; }

	/// <summary>
	/// 订单类型
	/// </summary>
	[Description("订单类型")]
	[Column(MapType = typeof(int), IsNullable = true)]
	public OrderType OrderType { get; set; }

	/// <summary>
	/// 供应商Id
	/// </summary>
	[Description("供应商Id")]
	[Column(DbType = "varchar(36)", IsNullable = true)]
	public virtual string? SupplierId { get; set; }

	/// <summary>
	/// 供应商名称
	/// </summary>
	[Description("供应商名称")]
	[Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
	public virtual string SupplierName { get; set; } = null!;

	/// <summary>
	/// 审核人Id
	/// </summary>
	[Description("审核人Id")]
	[Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
	public string? AuditorId { get; set; }

	/// <summary>
	/// 审核人姓名
	/// </summary>
	[Description("审核人")]
	[Column(DbType = "varchar(64)", MapType = typeof(string), IsIgnore = true, IsNullable = true)]
	public string? AuditorName { get; set; }

	/// <summary>
	/// 单据单据审核时间
	/// </summary>
	[Description("审核时间")]
	public DateTime AuditTime { get; set; }

	/// <summary>
	/// 单据单据审核意见
	/// </summary>
	[Description("审核意见")]
	[Column(DbType = "varchar(64)", IsNullable = true)]
	public string? AuditRemark { get; set; }

	/// <summary>
	/// 审核状态
	/// </summary>
	[Description("单据审核状态")]
	[Column(MapType = typeof(int), IsNullable = true)]
	public AuditStatus AuditStatus { get; set; }

	/// <summary>
	/// 单据订单时间，用于订单查询
	/// </summary>
	[Description("订单时间")]
	public DateTime OrderTime { get; set; } = DateTime.Now;
}
