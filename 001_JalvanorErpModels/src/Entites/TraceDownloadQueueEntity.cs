using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
	/// <summary>
	/// 追溯码下载队列实体
	/// <para>
	/// 按父码（中箱/打包码）入队；
	/// 下载 worker 调 <c>querurelation</c> 查询该父码下绑定的商品子码。
	/// </para>
	/// </summary>
	[Table(Name = "qwx_trace_download_queue")]
	public class TraceDownloadQueueEntity
	{
		/// <summary>
		/// Key is a plain string with no default, so the caller must assign it before insert.
		/// </summary>
		[Description("主键ID")]
		[Column(DbType = "varchar(36)", IsPrimary = true)]
		public string Id { get; set; }

		/// <summary>
		/// Tenant column is varchar(64) here, wider than the 36 used by the other tenant-scoped
		/// tables.
		/// </summary>
		[Description("租户Id")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string TenantId { get; set; }

		/// <summary>
		/// 入库单号
		/// </summary>
		[Description("入库单号")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string OrderNo { get; set; }

		/// <summary>
		/// 单据编号 = 入库单号，按此整单幂等入队
		/// </summary>
		[Description("单据编号（同入库单号，按此整单幂等入队）")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string BillCode { get; set; }

		/// <summary>
		/// 父码（中箱/打包码）——<b>下载接口 <c>querurelation</c> 的查询参数</b>，
		/// 下载 worker 据此下载子码。
		/// </summary>
		[Description("父码（中箱/打包码）——querurelation 据此下载子码")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string ParentCode { get; set; }

		/// <summary>
		/// 商品编码（子码写入 map 时继承）
		/// </summary>
		[Description("商品编码（子码写入 map 时继承）")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string GoodCode { get; set; }

		/// <summary>
		/// 商品名称
		/// </summary>
		[Description("商品名称")]
		[Column(DbType = "varchar(200)", IsNullable = true)]
		public string GoodName { get; set; }

		/// <summary>
		/// 批号（子码写入 map 时继承）
		/// </summary>
		[Description("批号（子码写入 map 时继承）")]
		[Column(DbType = "varchar(64)", IsNullable = true)]
		public string BatchNo { get; set; }

		/// <summary>
		/// 父码所在交易明细ID，子码写入 map 时继承，便于回链入库明细。
		/// </summary>
		[Description("父码所在交易明细ID（子码写入 map 时继承，便于回链入库明细）")]
		[Column(DbType = "varchar(36)", IsNullable = true)]
		public string ListId { get; set; }

		/// <summary>
		/// 下载状态：pending=待下载 / success=已下载 / failed=失败
		/// </summary>
		[Description("下载状态：pending=待下载 / success=已下载 / failed=失败")]
		[Column(DbType = "varchar(20)", IsNullable = true)]
		public string DownloadStatus { get; set; } = "pending";

		/// <summary>
		/// 下载结果（成功子码数说明 / 最近一次失败原因）
		/// </summary>
		[Description("下载结果（成功子码数说明 / 最近一次失败原因）")]
		[Column(DbType = "text", IsNullable = true)]
		public string DownloadResult { get; set; }

		/// <summary>
		/// 本次下载并写入 map 的子码数量
		/// </summary>
		[Description("本次下载并写入 map 的子码数量")]
		[Column(IsNullable = true)]
		public int? ChildCount { get; set; } = 0;

		/// <summary>
		/// 最近一次下载尝试时间
		/// </summary>
		[Description("最近一次下载尝试时间")]
		[Column(IsNullable = true)]
		public DateTime? DownloadTime { get; set; }

		/// <summary>
		/// 单据时间（入库单时间）
		/// </summary>
		[Description("单据时间（入库单时间）")]
		[Column(IsNullable = true)]
		public DateTime? BillTime { get; set; }

		/// <summary>
		/// 药品类型：2=特药，3=普药
		/// </summary>
		[Description("药品类型：2=特药，3=普药")]
		[Column(IsNullable = true)]
		public int? PhysicType { get; set; } = 3;

		/// <summary>
		/// 业务订单类型（入库固定为 <c>OrderType.RK</c>）
		/// </summary>
		[Description("业务订单类型（固定 RK 采购入库）")]
		[Column(MapType = typeof(int), IsNullable = true)]
		public OrderType OrderType { get; set; } = OrderType.RK;

		/// <summary>
		/// 重试次数
		/// </summary>
		[Description("重试次数")]
		[Column(IsNullable = true)]
		public int? RetryCount { get; set; } = 0;

		/// <summary>
		/// 入队时间
		/// </summary>
		[Description("入队时间")]
		[Column(IsNullable = true)]
		public DateTime? CreationTime { get; set; }
	}
}
