/*
 * Calibration main record extended with its detail rows.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_设备校准 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspMtmainDto : GspMtmainEntity
{
    /// <summary>
    /// Has no initializer, so Details is null until assigned.
    /// </summary>
    public List<GspMtlistDto> Details { get; set; }
}
