/*
 * Data shapes the mobile client gets for the device ledger: a list item, a detail view and a
 * maintenance record item. The detail type inherits every list-item property and adds dates, a
 * remark and a maintenance history list, so code that fills the list fields serves both shapes.
 * Maintenance items repeat the device name and SN next to DeviceId, so a record can be shown
 * without a separate device lookup.
 */
using System;
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    // ========================== 列表 / 详情 ==========================

    /// <summary>设备台账列表项</summary>
    public class MobileDeviceListItemDto
    {
        /// <summary>
        /// Each string property starts as string.Empty, so an item whose fields are never assigned
        /// serializes empty text rather than null.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string DeviceSN { get; set; } = string.Empty;
        public string DeviceModel { get; set; } = string.Empty;
        public string Factory { get; set; } = string.Empty;
        public string UsageDepartment { get; set; } = string.Empty;
        /// <summary>
        /// DeviceStatus is free text and separate from MaintenanceStatus below, which starts as
        /// "Normal" when nothing sets it.
        /// </summary>
        public string DeviceStatus { get; set; } = string.Empty;
        public string ResponsiblePersonName { get; set; } = string.Empty;
        /// <summary>
        /// CalibrationPeriod is kept as a string; no code here parses it into days or dates.
        /// </summary>
        public string CalibrationPeriod { get; set; } = string.Empty;
        public string StoragePlace { get; set; } = string.Empty;

        /// <summary>保养状态：Normal 正常 / DueSoon 即将到期 / Overdue 已逾期 / NotSet 未保养</summary>
        public string MaintenanceStatus { get; set; } = "Normal";

        /// <summary>最近保养日期</summary>
        public DateTime? LastMaintenanceDate { get; set; }

        /// <summary>下次保养到期日（LastMaintenanceDate + 保养周期，前端在卡片角标显示）</summary>
        public DateTime? NextMaintenanceDate { get; set; }

        /// <summary>距下次保养天数（负数 = 已逾期）</summary>
        public int? DaysToNextMaintenance { get; set; }
    }

    /// <summary>设备台账详情（包含保养记录摘要）</summary>
    public class MobileDeviceDetailDto : MobileDeviceListItemDto
    {
        /// <summary>
        /// RegistrationDate is not nullable, so an unset value comes out as DateTime.MinValue,
        /// while FactoryDate and PurchaseDate stay null when unknown.
        /// </summary>
        public DateTime RegistrationDate { get; set; }
        public DateTime? FactoryDate { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public string Remark { get; set; } = string.Empty;

        /// <summary>最近的保养历史（按日期倒序）</summary>
        public List<MobileDeviceMaintenanceItemDto> MaintenanceHistory { get; set; } = new List<MobileDeviceMaintenanceItemDto>();
    }

    /// <summary>设备维修保养记录项</summary>
    public class MobileDeviceMaintenanceItemDto
    {
        public string Id { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string DeviceSN { get; set; } = string.Empty;
        /// <summary>
        /// MaintenanceDate is nullable even on a saved record, so consumers sorting or displaying
        /// history must handle null.
        /// </summary>
        public DateTime? MaintenanceDate { get; set; }
        public string MaintenancePersonName { get; set; } = string.Empty;
        public string MaintenanceContent { get; set; } = string.Empty;
        public string FoundProblems { get; set; } = string.Empty;
        public string DisposalMeasures { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }
}
