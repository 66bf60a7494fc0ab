/*
 * Update request that carries a GoodsFirstApvtableEntity as its Model, with tenant and creator
 * fields from BaseParam.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

public class UpdateGoodsFirstApvtableParam : BaseParam<GoodsFirstApvtableEntity>
{
	public UpdateGoodsFirstApvtableParam() { }
	public UpdateGoodsFirstApvtableParam(GoodsFirstApvtableEntity model) : base(model) { }
}
