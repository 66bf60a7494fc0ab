/*
 * Buy-in creation payload extended with the audit status to apply; FreeSql structure sync is
 * disabled.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class AuditBuyinParam : CreateBuyinParam
    {
        /// <summary>
        /// 审核状态
        /// </summary>
        public AuditStatus AuditStatus { get; set; }
    }
}
