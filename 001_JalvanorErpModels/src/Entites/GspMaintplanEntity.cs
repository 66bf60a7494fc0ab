/*
 * Records one maintenance plan: when it was generated, its cycle, whether and when it fully
 * passed, and seven completion flags, one per GSP record kind (device registration, device
 * maintenance, drug quality file, drug maintenance, display checks, temperature and humidity,
 * near-expiry sales list). Every flag is a bool?, so each has three states: null when not yet
 * recorded, false, or true. The class does not derive IsAllPass from the seven flags; it holds
 * whatever value a caller sets.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// CreateTime is stored with the date column type, so only the day survives a save, while
    /// PassTime uses datetime and keeps the time. PlanCycle is an int? and stays null when no cycle
    /// is given.
    /// </summary>
    [Table(Name = "qwx_gsp_maintplan")]
    public class GspMaintplanEntity : BaseEntity
    {
        /// <summary>
        /// 是否全部通过
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否全部通过")]
        public bool? IsAllPass { get; set; }
        /// <summary>
        /// 养护计划完成时间
        /// </summary>
        [Column(IsNullable = true, DbType = "datetime")]
        [Description("养护计划完成时间")]
        public DateTime? PassTime { get; set; }
        /// <summary>
        /// 计划生成时间
        /// </summary>
        [Column(IsNullable = true, DbType = "date")]
        [Description("计划生成时间")]
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// 计划周期
        /// </summary>
        [Column(IsNullable = true, DbType = "int")]
        [Description("计划周期")]
        public int? PlanCycle { get; set; }
        /// <summary>
        /// 是否完成 仪器设备登记
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 仪器设备登记")]
        public bool? IsApparatusReg { get; set; }
        /// <summary>
        /// 是否完成 仪器设备养护
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 仪器设备养护")]
        public bool? IsApparatusMaint { get; set; }
        /// <summary>
        /// 是否完成 药品质量档案
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 药品质量档案")]
        public bool? IsDrugQualityArc { get; set; }
        /// <summary>
        /// 是否完成 药品养护管理
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 药品养护管理")]
        public bool? IsDrugMaint { get; set; }
        /// <summary>
        /// 是否完成 药品陈列与条件检查记录
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 药品陈列与条件检查记录")]
        public bool? IsDrugDisConQue { get; set; }
        /// <summary>
        /// 是否完成 药品陈列储存环境温湿度记录
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 药品陈列储存环境温湿度记录")]
        public bool? IsHumiture { get; set; }
        /// <summary>
        /// 是否完成 近效期药品催销表
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否完成 近效期药品催销表")]
        public bool? IsNearEffDrugTable { get; set; }
    }
}
