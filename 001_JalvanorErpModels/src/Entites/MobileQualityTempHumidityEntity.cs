/*
 * Maps one temperature and humidity reading taken on a mobile device to a FreeSql table row, with
 * where it was taken, an optional photo link, who recorded it and when.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 移动端温湿度记录
/// </summary>
[Description("移动端温湿度记录")]
[Table(Name = "qwx_mobile_temp_humidity_log")]
public class MobileQualityTempHumidityEntity : BaseEntity
{
    /// <summary>
    /// Two decimal places, so a reading holds up to 999999.99; the unit is degrees Celsius per its
    /// description.
    /// </summary>
    [Column(DbType = "decimal(8,2)", IsNullable = true)]
    [Description("温度 (℃)")]
    public decimal Temperature { get; set; }

    [Column(DbType = "decimal(8,2)", IsNullable = true)]
    [Description("湿度 (%)")]
    public decimal Humidity { get; set; }

    [Column(DbType = "varchar(128)", IsNullable = true)]
    [Description("测量位置/库房")]
    public string Location { get; set; } = string.Empty;

    [Column(DbType = "varchar(512)", IsNullable = true)]
    [Description("照片 URL")]
    public string PhotoUrl { get; set; }

    /// <summary>
    /// Defaults to the local clock when the object is built, so the real measurement time must be
    /// set by the caller.
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("记录时间")]
    public DateTime RecordedAt { get; set; } = DateTime.Now;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("记录人Id")]
    public string RecorderId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("记录人姓名")]
    public string RecorderName { get; set; } = string.Empty;

    [Column(DbType = "varchar(512)", IsNullable = true)]
    [Description("备注")]
    public string Remark { get; set; }
}
