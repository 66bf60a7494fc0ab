using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

/// <summary>
/// 按货号更新商品设置参数
/// </summary>
public class UpdateGoodsSettingsByAbcParam : BaseParam
{
	/// <summary>
	/// 货号
	/// </summary>
	public string Abc { get; set; } = string.Empty;

	/// <summary>
	/// 是否允许Pos设置销售价
	/// </summary>
	public bool? IsAllowPosEditSalePrice { get; set; }

	/// <summary>
	/// 是否允许Pos设置折扣
	/// </summary>
	public bool? IsAllowPosEditDiscount { get; set; }

	/// <summary>
	/// 是否启用提成
	/// </summary>
	public bool? IsUseCommission { get; set; }

	/// <summary>
	/// 提成类型
	/// </summary>
	public CommissionType? CommissionType { get; set; }

	/// <summary>
	/// 销售额比例(%)
	/// </summary>
	public decimal? CommissionSalesPriceRate { get; set; }

	/// <summary>
	/// 毛利比例(%)
	/// </summary>
	public decimal? CommissionProfitRate { get; set; }
}
