/*
 * Carries the connection settings of one data source as a flat set of mutable properties; strings
 * start empty rather than null, and charset, SSL mode, certificate trust, connect timeout and
 * Access provider start with fixed defaults.
 */
namespace Jalvanor.Erp.Models.Common.DataPort;

/// <summary>
/// 数据源连接配置公共字段。
/// <para>
/// AppDataSource.ConnectionConfig（加密 JSON）与模板导出包 DataSourceExportItem.Fields（明文）
/// 复用同一结构，避免两套并行定义漂移。Mongo 连接串拼接不在此类（IDataPortService 实现内部处理）。
/// </para>
/// </summary>
public class DataSourceConnectionFields
{
    public string Host { get; set; } = string.Empty;
    /// <summary>
    /// Port has no initialiser, so it stays 0 unless set.
    /// </summary>
    public int Port { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Database { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string Charset { get; set; } = "utf8mb4";
    public string SslMode { get; set; } = "none";
    public bool TrustServerCertificate { get; set; } = true;
    public int ConnectTimeout { get; set; } = 30;
    public string AccessProvider { get; set; } = "Microsoft.ACE.OLEDB.16.0";
}
