/*
 * FreeSql entity for the qwx_trd_ybacctmualid_calllog table, recording a treatment id, a
 * settlement id, the settlement time as text, a state code and the owning tenant through ITenant.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    [Table(Name = "qwx_trd_ybacctmualid_calllog")]
    public class YbAcctMualidCallLogEntity : ITenant
    {
        [Column(Name = "ID", StringLength = 36, IsPrimary = true)]
        [Description("主键")]
        public string Id { get; set; }

        [Column(Name = "mdtrtId", StringLength = 64, IsNullable = true)]
        [Description("就诊ID")]
        public string mdtrtId { get; set; }

        [Column(Name = "setlId", StringLength = 64, IsNullable = true)]
        [Description("结算ID")]
        public string setlId { get; set; }

        [Column(Name = "setltime", StringLength = 32, IsNullable = true)]
        [Description("结算时间")]
        public string setltime { get; set; }

        /// <summary>
        /// The column is mapped nullable but the property is a plain int, so a new entity is saved
        /// with 0, which the description gives as pending.
        /// </summary>
        [Column(Name = "state", DbType = "int", IsNullable = true)]
        [Description("状态 0-待冲正 1-已处理")]
        public int state { get; set; }

        [Column(Name = "TenantId", StringLength = 36, IsNullable = true)]
        [Description("租户(门店)ID")]
        public string TenantId { get; set; }
    }
}
