/*
 * Maps one call log row to qwx_trd_ybcalllog, inheriting BaseEntity. It holds original interface
 * and message identifiers, price, person number, a nullable state and a time string.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保调用日志 (表:trd_ybcalllog)
    /// </summary>
    [Table(Name = "qwx_trd_ybcalllog")]
    public class YbcalllogEntity : BaseEntity
    {
        /// <summary>
        /// The string properties default to string.Empty, so a new entity writes empty text rather
        /// than NULL for any field it leaves unset.
        /// </summary>
        [Column(Name = "oinfno", DbType = "varchar(100)")]
        public string Oinfno { get; set; } = string.Empty;

        [Column(Name = "omsgid", DbType = "varchar(100)")]
        public string Omsgid { get; set; } = string.Empty;

        [Column(Name = "pric", DbType = "varchar(64)")]
        public string Pric { get; set; } = string.Empty;

        [Column(Name = "psn_no", DbType = "varchar(100)")]
        public string PsnNo { get; set; } = string.Empty;

        /// <summary>
        /// The only nullable value column, so an unknown state stays NULL and is not stored as 0.
        /// </summary>
        [Column(Name = "state")]
        public int? State { get; set; }

        /// <summary>
        /// The time is stored as varchar text, not datetime.
        /// </summary>
        [Column(Name = "time", DbType = "varchar(64)")]
        public string Time { get; set; } = string.Empty;
    }
}
