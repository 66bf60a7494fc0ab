/*
 * Create request pairing a GspMtmainDto model with its GspMtlistDto details; Details has no
 * initialiser and stays null unless supplied; FreeSql sync is off.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateGspMtOrderParam : BaseParam<GspMtmainDto>
    {
        public override GspMtmainDto Model { get; set; }

        /// <summary>
        /// 机构列表
        /// </summary>
        public List<GspMtlistDto> Details { get; set; }
    }
}
