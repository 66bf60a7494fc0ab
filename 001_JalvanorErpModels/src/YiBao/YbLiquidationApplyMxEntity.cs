/*
 * Maps detail rows to qwx_trd_ybliquidationapply_ydmx. Each row ties a settlement, visit and
 * person to a clearing application through clr_appy_evt_id and records apply_state.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 清算异动明细实体 (表:qwx_trd_ybliquidationapply_ydmx)
    /// </summary>    
    [Table(Name = "qwx_trd_ybliquidationapply_ydmx")]
    public class YbLiquidationApplyMxEntity : BaseEntity
    {
        /// <summary>
        /// Explicitly not a primary key and nullable.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true, IsPrimary = false)]
        public string ID { get; set; }

        /// <summary>
        /// Matches YbLiquidationApplyEntity.clr_appy_evt_id, grouping many detail rows under one
        /// application.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_appy_evt_id { get; set; }

        /// <summary>
        /// setl_id, mdtrt_id and psn_no are nullable text, so a detail row can exist without them.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string setl_id { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string mdtrt_id { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string psn_no { get; set; }
        /// <summary>
        /// 1:申请驳回 2：申请撤销
        /// </summary>
        public int apply_state { get; set; }
    }
}
