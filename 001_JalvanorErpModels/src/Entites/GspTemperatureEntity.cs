using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 药品陈列储存环境温湿度记录实体
/// </summary>
[Description("药品陈列储存环境温湿度记录")]
[Table(Name = "qwx_gsp_temperature")]
public class GspTemperatureEntity : BaseEntity
{
    /// <summary>
    /// 记录日期
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime RecordDate { get; set; } = DateTime.Now;

    /// <summary>
    /// 储存区域
    /// </summary>
    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string StorageArea { get; set; } = string.Empty;

    /// <summary>
    /// 上午检查时间点
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime MorningCheckTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 上午未处理前温度(℃)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? MorningTemperature { get; set; }

    /// <summary>
    /// 上午处理后温度(℃)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? MorningAfterTemperature { get; set; }

    /// <summary>
    /// 上午未处理前湿度(%RH)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? MorningHumidity { get; set; }

    /// <summary>
    /// 上午处理后湿度(%RH)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? MorningAfterHumidity { get; set; }

    /// <summary>
    /// 处理措施
    /// </summary>
    [Column(DbType = "varchar(200)", IsNullable = true)]
    public string MorningDisposalMeasures { get; set; } = string.Empty;

    /// <summary>
    /// 下午检查时间点
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime AfternoonCheckTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 下午未处理前温度(℃)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? AfternoonTemperature { get; set; }

    /// <summary>
    /// 下午处理后温度(℃)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? AfternoonAfterTemperature { get; set; }

    /// <summary>
    /// 下午未处理前湿度(%RH)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? AfternoonHumidity { get; set; }

    /// <summary>
    /// 下午处理后湿度(%RH)
    /// </summary>
    [Column(DbType = "decimal(5,2)", IsNullable = true)]
    public decimal? AfternoonAfterHumidity { get; set; }

    /// <summary>
    /// 下午处理措施
    /// </summary>
    [Column(DbType = "varchar(200)", IsNullable = true)]
    public string AfternoonDisposalMeasures { get; set; } = string.Empty;

    /// <summary>
    /// 当日环境情况
    /// </summary>
    [Column(DbType = "varchar(200)", IsNullable = true)]
    public string EnvironmentCondition { get; set; } = string.Empty;

    /// <summary>
    /// 记录人ID
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string RecorderId { get; set; } = string.Empty;

    /// <summary>
    /// 记录人姓名
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string RecorderName { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    [Column(DbType = "varchar(200)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
