using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_温湿度登记与调控 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspTemperatureDto : BaseDto
{
    /// <summary>
    /// 记录日期
    /// </summary>
    public DateTime RecordDate { get; set; } = DateTime.Now;

    /// <summary>
    /// 库区
    /// </summary>
    public string StorageArea { get; set; } = string.Empty;

    /// <summary>
    /// 上午调控时间
    /// </summary>
    public DateTime MorningCheckTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 上午温度(℃)
    /// </summary>
    public decimal? MorningTemperature { get; set; }

    /// <summary>
    /// 上午调控后温度(℃)
    /// </summary>
    public decimal? MorningAfterTemperature { get; set; }

    /// <summary>
    /// 上午湿度(%)
    /// </summary>
    public decimal? MorningHumidity { get; set; }

    /// <summary>
    /// 上午调控后湿度(%)
    /// </summary>
    public decimal? MorningAfterHumidity { get; set; }

    /// <summary>
    /// 上午处置措施
    /// </summary>
    public string MorningDisposalMeasures { get; set; } = string.Empty;

    /// <summary> 
    /// 下午调控时间
    /// </summary>
    public DateTime AfternoonCheckTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 下午温度(℃)
    /// </summary>
    public decimal? AfternoonTemperature { get; set; }

    /// <summary>
    /// 下午调控后温度(℃)
    /// </summary>
    public decimal? AfternoonAfterTemperature { get; set; }

    /// <summary>
    /// 下午湿度(%)
    /// </summary>
    public decimal? AfternoonHumidity { get; set; }

    /// <summary>
    /// 下午调控后湿度(%)
    /// </summary>
    public decimal? AfternoonAfterHumidity { get; set; }

    /// <summary>
    /// 下午处置措施
    /// </summary>
    public string AfternoonDisposalMeasures { get; set; } = string.Empty;

    /// <summary>
    /// 环境条件
    /// </summary>
    public string EnvironmentCondition { get; set; } = string.Empty;

    /// <summary>
    /// 记录人ID
    /// </summary>
    public string RecorderId { get; set; } = string.Empty;

    /// <summary>
    /// 记录人姓名
    /// </summary>
    public string RecorderName { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;
}
