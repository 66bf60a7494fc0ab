/*
 * Stores a tenant's saved database source for data import: its database type, an encrypted
 * connection string, a default SQL query, and fields recording the latest connection test and how
 * often the source has been used.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

[Description("资料导入数据源")]
[Table(Name = "qwx_data_import_datasource")]
[Index("idx_dids_tenant_name", "TenantId,DataSourceName")]
public class DataImportDataSourceEntity : BaseEntity
{
    /// <summary>
    /// The index on TenantId and DataSourceName is not unique, so two sources in one tenant may
    /// share a name.
    /// </summary>
    [Description("数据源名称")]
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string DataSourceName { get; set; } = string.Empty;

    [Description("数据库类型")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string DbType { get; set; } = string.Empty;

    [Description("连接串加密")]
    [Column(DbType = "varchar(2048)", IsNullable = true)]
    public string ConnectionStringEncrypted { get; set; } = string.Empty;

    [Description("默认SQL")]
    [Column(DbType = "text", IsNullable = true)]
    public string DefaultSql { get; set; } = string.Empty;

    /// <summary>
    /// TestStatus starts as "Untested" while LastTestTime stays null, which marks a source that has
    /// never been tested.
    /// </summary>
    [Description("最近测试状态")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string TestStatus { get; set; } = "Untested";

    [Description("最近测试时间")]
    [Column(IsNullable = true)]
    public DateTime? LastTestTime { get; set; }

    [Description("最近测试消息")]
    [Column(DbType = "varchar(500)", IsNullable = true)]
    public string LastTestMessage { get; set; } = string.Empty;

    /// <summary>
    /// UseCount starts at 0, and LastUsedTime is null until a first use is written.
    /// </summary>
    [Description("使用次数")]
    [Column(IsNullable = true)]
    public int UseCount { get; set; }

    [Description("最近使用时间")]
    [Column(IsNullable = true)]
    public DateTime? LastUsedTime { get; set; }

    [Description("备注")]
    [Column(DbType = "varchar(256)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
