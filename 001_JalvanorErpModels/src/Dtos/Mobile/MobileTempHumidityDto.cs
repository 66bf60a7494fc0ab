/*
 * Temperature and humidity record data for the mobile client: a list item, a detail view that
 * inherits every list field and adds creation and recorder metadata, a save parameter that the PWA
 * posts, and a summary of today's records for the dashboard. Readings are nullable decimals
 * throughout, so an unrecorded value stays null instead of becoming a real reading of 0. The save
 * parameter extends BridgeRequestBase, so it carries whatever request fields that base type
 * defines alongside the record fields.
 */
using System;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    // ========================== 列表 / 详情 ==========================

    /// <summary>温湿度记录列表项（用于基础资料对照）</summary>
    public class MobileTempHumidityListItemDto
    {
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// RecordedAt is the time of the reading, not the row's creation time; the detail view
        /// carries CreationTime separately.
        /// </summary>
        public DateTime RecordedAt { get; set; }
        public string TimeSlot { get; set; } = string.Empty;
        /// <summary>
        /// The plain pair holds the morning reading and the After pair the afternoon one, matching
        /// the save parameter; null means that slot has no reading.
        /// </summary>
        public decimal? Temperature { get; set; }
        public decimal? Humidity { get; set; }
        public decimal? AfterTemperature { get; set; }
        public decimal? AfterHumidity { get; set; }
        public string StorageArea { get; set; } = string.Empty;
        public string DisposalMeasures { get; set; } = string.Empty;
        public string RecorderName { get; set; } = string.Empty;
        /// <summary>
        /// IsAbnormal is a stored flag; nothing in these types derives it from the readings.
        /// </summary>
        public bool IsAbnormal { get; set; }
        public string Remark { get; set; } = string.Empty;
    }

    /// <summary>温湿度记录详情</summary>
    public class MobileTempHumidityDetailDto : MobileTempHumidityListItemDto
    {
        /// <summary>
        /// CreationTime is not nullable, so it reads as DateTime.MinValue if never set.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public string EnvironmentCondition { get; set; } = string.Empty;
        public string CreatorName { get; set; } = string.Empty;
        /// <summary>
        /// Only the detail view exposes RecorderId; the list item carries RecorderName alone.
        /// </summary>
        public string RecorderId { get; set; } = string.Empty;
    }

    // ========================== 保存（PWA） ==========================

    /// <summary>温湿度记录保存入参（POST api/pms/mobile/temperature/save）</summary>
    public class MobileTempHumiditySaveParam : BridgeRequestBase
    {
        /// <summary>记录 ID（非空=更新；为空=新增）</summary>
        public string Id { get; set; }

        /// <summary>记录日期时间</summary>
        public DateTime RecordedAt { get; set; } = DateTime.Now;

        /// <summary>时段：上午 / 下午</summary>
        public string TimeSlot { get; set; } = string.Empty;

        /// <summary>存储区域</summary>
        public string StorageArea { get; set; } = string.Empty;

        /// <summary>上午干球温度（℃）</summary>
        public decimal? Temperature { get; set; }

        /// <summary>上午相对湿度（%）</summary>
        public decimal? Humidity { get; set; }

        /// <summary>下午干球温度（℃）</summary>
        public decimal? AfterTemperature { get; set; }

        /// <summary>下午相对湿度（%）</summary>
        public decimal? AfterHumidity { get; set; }

        /// <summary>处置措施（超标时需填写）</summary>
        public string DisposalMeasures { get; set; } = string.Empty;

        /// <summary>环境状况</summary>
        public string EnvironmentCondition { get; set; } = string.Empty;

        /// <summary>是否异常</summary>
        public bool IsAbnormal { get; set; }

        /// <summary>备注</summary>
        public string Remark { get; set; } = string.Empty;
    }

    // ========================== 今日概览 ==========================

    /// <summary>今日温湿度记录概览（仪表盘使用）</summary>
    public class MobileTempHumidityTodaySummaryDto
    {
        /// <summary>今日已记录条数</summary>
        public int RecordedCount { get; set; }

        /// <summary>计划记录总条数（硬编码 2：上午 + 下午）</summary>
        public int PlannedCount { get; set; } = 2;

        /// <summary>上午是否已记录</summary>
        public bool MorningDone { get; set; }

        /// <summary>下午是否已记录</summary>
        public bool AfternoonDone { get; set; }

        /// <summary>今日异常条数</summary>
        public int AbnormalCount { get; set; }

        /// <summary>待录入时段：上午 / 下午 / 已完成</summary>
        public string PendingSlots { get; set; } = string.Empty;
    }
}
