/*
 * Maps one POS counter per row, linking a counter number to the machine and local device it runs
 * on, with an alias, an enabled switch and a last-active time.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// POS款台（双向绑定单一真源）
/// </summary>
[Table(Name = "ralnelia_pos_terminal")]
[Index("uk_pos_terminal_tenant_posid", "TenantId,PosId", true)]
[Index("ix_pos_terminal_machineguid", "TenantId,MachineGuid", false)]
public class PosTerminalEntity : BaseEntity
{
    /// <summary>
    /// At most three characters, and unique per tenant through uk_pos_terminal_tenant_posid, so one
    /// tenant cannot hold two rows with the same counter number.
    /// </summary>
    [Column(DbType = "varchar(3)", IsNullable = true)]
    [Description("款台编号")]
    public string PosId { get; set; } = string.Empty;

    /// <summary>
    /// Indexed with the tenant but not unique, so lookups by machine are indexed and several
    /// counters may share one machine GUID.
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("机器GUID")]
    public string MachineGuid { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("本地设备GUID")]
    public string DeviceGuid { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("机器名")]
    public string MachineName { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("款台别名")]
    public string Alias { get; set; } = string.Empty;

    [Column(DbType = "tinyint(1)", IsNullable = true)]
    [Description("是否启用")]
    public bool IsEnabled { get; set; } = true;

    [Column(IsNullable = true)]
    [Description("最近活跃时间")]
    public DateTime? LastActiveTime { get; set; }
}
