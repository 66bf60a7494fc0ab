/*
 * Audit request for a takeover order: the base carries TakeoverMainDto, with the target
 * TakeoverStatus and the detail lines alongside; OrderList starts as an empty list.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class AuditTakeoverParam : BaseAuditParam<TakeoverMainDto>
    {
        /// <summary>
        /// 状态
        /// </summary>
        public TakeoverStatus TakeoverStatus { get; set; }

        /// <summary>
        /// 明细列表
        /// </summary>
        public List<TakeoverListDto> OrderList { get; set; } = new List<TakeoverListDto>();

        /// <summary>
        /// Defaults to true, so a payload that omits it is read as true.
        /// </summary>
        public bool AutoReject { get; set; } = true;
    }
}
