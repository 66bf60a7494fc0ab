/*
 * Probes the MySQL server through the shared FreeSql instance, reading its version string plus the
 * uptime and connected-thread counters, into a DTO stamped with the probe time. Every exception is
 * caught and recorded as `Ok=false` with its message, so callers test `Ok` instead of catching.
 */
using System;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// DB 内核运行时状态数据通路（只读）。
    /// 封装 MySQL 版本 / uptime / 即时活动连接数查询，Service 不直接持有数据访问。
    /// </summary>
    public class DbRuntimeInfoDto
    {
        public string Version { get; set; }
        public long? Uptime { get; set; }
        public int? ThreadsConnected { get; set; }
        public DateTime ProbedAt { get; set; }
        public bool Ok { get; set; }
        public string Error { get; set; }
    }

    public class SystemStatusDal : BaseDal
    {
        /// <summary>异步读 DB 运行时状态。成功 Ok=true，失败 Ok=false + Error。永不抛。</summary>
        public async Task<DbRuntimeInfoDto> GetRuntimeInfoAsync()
        {
            var result = new DbRuntimeInfoDto { ProbedAt = DateTime.Now };
            try
            {
                // The version query and the status query run one after the other on separate round
                // trips.
                var ver = await OrmDb.Instance.Fsql.Ado.ExecuteScalarAsync("SELECT VERSION()");
                result.Version = ver?.ToString();
                var statusDt = await OrmDb.Instance.Fsql.Ado.ExecuteDataTableAsync(
                    "SHOW STATUS WHERE Variable_name IN ('Uptime','Threads_connected')");
                if (statusDt != null)
                {
                    foreach (System.Data.DataRow row in statusDt.Rows)
                    {
                        // Each status row is a name/value pair. A value that fails to parse leaves
                        // its field null, and `Ok` still becomes true.
                        var key = row[0]?.ToString();
                        var val = row[1]?.ToString();
                        if (key == "Uptime" && long.TryParse(val, out var up)) result.Uptime = up;
                        else if (key == "Threads_connected" && int.TryParse(val, out var tc)) result.ThreadsConnected = tc;
                    }
                }
                result.Ok = true;
            }
            catch (Exception ex)
            {
                // If the status query throws, `Version` may already hold the value read by the
                // first query.
                result.Ok = false;
                result.Error = ex.Message;
            }
            return result;
        }
    }
}
