/*
 * Request carrying an Id, an int MemberLevel and a Remark, plus the tenant and creator fields from
 * BaseParam.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

public class UpdateMemberLevelParam : BaseParam
{
	public Guid Id { get; set; }

	/// <summary>
	/// 会员等级(系统会员等级：0普通会员、1银卡会员、2金卡会员、3白金会员、4钻石会员、5黑钻会员)
	/// </summary>
	public int MemberLevel { get; set; }

	/// <summary>
	/// 备注
	/// </summary>
	public string Remark { get; set; } = string.Empty;
}
