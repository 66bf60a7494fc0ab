/*
 * Audit request whose base carries a GspMtmainDto and which adds a GspMtlistDto detail list;
 * Details stays null unless supplied, and FreeSql structure sync is off.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class AuditGspMtOrderParam : BaseAuditParam<GspMtmainDto>
    {
        /// <summary>
        /// 机构列表
        /// </summary>
        public List<GspMtlistDto> Details { get; set; }
    }
}
