using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 交班记录实体类
/// </summary>
[Table(Name = "qwx_account_changeshift_record")]
public class AccountChangeshiftRecordEntity : BaseEntity
{
	/// <summary>
	/// 开始时间
	/// </summary>
	[Column(DbType = "datetime", IsNullable = true)]
	[Description("开始时间")]
	public DateTime? BeginDate { get; set; }

	/// <summary>
	/// 收银机ID
	/// </summary>
	[Column(DbType = "int", IsNullable = true)]
	[Description("收银机ID")]
	public int? CashID { get; set; }

	/// <summary>
	/// 收银员ID
	/// </summary>
	[Description("收银员ID")]
	[Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = true)]
	public Guid CashierId { get; set; }

	/// <summary>
	/// 差异原因
	/// </summary>
	[Column(StringLength = 256, IsNullable = true)]
	[Description("差异原因")]
	public string DifReason { get; set; }

	/// <summary>
	/// 结束时间
	/// </summary>
	[Column(DbType = "datetime", IsNullable = true)]
	[Description("结束时间")]
	public DateTime? EndDate { get; set; }

	/// <summary>
	/// 记录时间
	/// </summary>
	[Column(DbType = "datetime", IsNullable = true)]
	[Description("记录时间")]
	public DateTime? RecordDate { get; set; }

	/// <summary>
	/// 款台编号
	/// </summary>
	[Column(DbType = "varchar(32)", IsNullable = true)]
	[Description("款台编号")]
	public string PosCode { get; set; } = string.Empty;

	/// <summary>
	/// 交班状态
	/// </summary>
	[Column(IsNullable = true)]
	[Description("交班状态")]
	public bool? ChangeShiftsType { get; set; } = false;

	/// <summary>
	/// 销售单数量
	/// </summary>
	[Column(IsNullable = true)]
	[Description("销售单数量")]
	public int SaleCount { get; set; } = 0;

	/// <summary>
	/// 退货单数量
	/// </summary>
	[Column(IsNullable = true)]
	[Description("退货单数量")]
	public int ReturnInCount { get; set; } = 0;

	/// <summary>
	/// 交班现金总金额
	/// </summary>
	[Column(DbType = "decimal(12,4)", IsNullable = true)]
	[Description("交班现金总金额")]
	public decimal? ShiftCashAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 交班差异总金额
	/// </summary>
	[Column(DbType = "decimal(12,4)", IsNullable = true)]
	[Description("交班差异总金额")]
	public decimal? ShiftDifferentAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 销售总金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("销售总金额")]
	public decimal? TotalSaleAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 销售金额非现金金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("销售金额非现金金额")]
	public decimal? TotalCardSaleAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 销售金额现金金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("销售金额现金金额")]
	public decimal? TotalCashSaleAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 总退货金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("总退货金额")]
	public decimal? TotalRtnInAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 退货现金金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("退货现金金额")]
	public decimal? TotalCashRtnInAmt { get; set; } = 0.0000M;

	/// <summary>
	/// 退货非现金金额
	/// </summary>
	[Column(DbType = "decimal(26,4)", IsNullable = true)]
	[Description("退货非现金金额")]
	public decimal? TotalCardRtnInAmt { get; set; } = 0.0000M;
}
