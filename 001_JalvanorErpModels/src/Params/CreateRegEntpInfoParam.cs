/*
 * Carries a RegEntpInfoDto alongside the base's RegEntpInfoEntity model; these are two separate
 * properties.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateRegEntpInfoParam : BaseParam<RegEntpInfoEntity>
    {
        public RegEntpInfoDto RegEntpInfo { get; set; }
    }
}
