/*
 * Create request carrying a GoodsFirstApvtableEntity as its model; the second constructor passes a
 * ready entity straight to the base.
 */
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateGoodsFirstApvtableParam : BaseParam<GoodsFirstApvtableEntity>
    {
        public CreateGoodsFirstApvtableParam()
        {

        }

        public CreateGoodsFirstApvtableParam(GoodsFirstApvtableEntity model) : base(model)
        {

        }
    }
}
