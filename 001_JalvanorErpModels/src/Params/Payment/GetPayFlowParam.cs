using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params.Payment;

/// <summary>
/// 获取交易流水
/// </summary>
public class GetPayFlowParam : BaseGetParam
{
	/// <summary>
	/// 1-充值 2-消费 3退款
	/// </summary>
	public string TransStat { get; set; } = string.Empty;
}
