/*
 * Describes a points redemption plan in qwx_member_integral_plan. It holds the points needed, the
 * prize mode, the prize goods, name and quantity, the start and end times, monetary totals and
 * several behaviour flags.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_member_integral_plan")]
    public  class MemberIntegralPlanEntity:BaseEntity
    {
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PlanName { get; set; }
        /// <summary>
        /// IntegralQty is a single-precision float, unlike the decimal amounts, so fractional
        /// values may not round-trip exactly.
        /// </summary>
        [Column(DbType = "float(26,4)", IsNullable = true)]
        public float IntegralQty { get; set; }        
        /// <summary>
        /// PrizeMode is stored as an int through MapType.
        /// </summary>
        [Column(MapType =typeof(int), IsNullable = true)]
        public IntegralPrizeMode PrizeMode { get; set; } 
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string Content { get; set; } = string.Empty;
        /// <summary>
        /// GoodCode is declared virtual, so a subclass can override it.
        /// </summary>
        [Column( DbType= "varchar(36)", IsNullable = true)]
        public virtual  string GoodCode { get; set; } = string.Empty;
        /// <summary>
        /// PrizeEndTime and PrizeStartTime default to DateTime.MinValue rather than null.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime PrizeEndTime { get; set; } = DateTime.MinValue;
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime PrizeStartTime { get; set; } = DateTime.MinValue;
        /// <summary>
        /// IsChaiLing has no Column attribute, so FreeSql maps it by its default conventions;
        /// unset, it reads false.
        /// </summary>
        public bool IsChaiLing { get; set; }
        [Column(IsNullable = true)]
        public int Quantity { get; set; }
        [Column(IsNullable = true)]
        public bool IsSaveToSaleOrder { get; set; }
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string PrizeName { get; set; }
        /// <summary>
        /// PrizeTotalAmt and BlanceAmount keep four decimal places.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal PrizeTotalAmt { get; set; }
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal BlanceAmount { get; set; }
        [Column(IsNullable = true)]
        public bool IsAllowCheckoutDeduct { get; set; }
    }
}
