/*
 * Update request that wraps a RegEntpInfoEntity in Model and also carries a RegEntpInfoDto.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params;

public class UpdateRegEntpInfoParam : BaseParam<RegEntpInfoEntity>
{
    public RegEntpInfoDto RegEntpInfo { get; set; }
}
