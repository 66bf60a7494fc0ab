/*
 * Request and result types sent over the web bridge for host-side actions: printing a shift
 * report, hiding or showing the second screen, installing the MySQL server, restarting the web
 * service, opening the settings window, and checking for or starting an update. Only the shift
 * report classes bind their properties to fixed camelCase JSON names through Newtonsoft
 * attributes. Results report their outcome through a boolean flag and an optional error string.
 * Several input classes have no members and act as typed request markers.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>交班报表（本地 SQLite → 第二屏打印 published.htm）</summary>
    public class PrintShiftReportInput
    {
        /// <summary>
        /// The wire name comes from the attribute string, not from the property name. Renaming the
        /// C# property keeps the JSON key, but changing the attribute string changes what callers
        /// must send.
        /// </summary>
        [JsonProperty("shiftStart")]
        public DateTime ShiftStart { get; set; }

        [JsonProperty("shiftEnd")]
        public DateTime ShiftEnd { get; set; }

        [JsonProperty("saleCount")]
        public int SaleCount { get; set; }

        [JsonProperty("totalSaleAmt")]
        public decimal TotalSaleAmt { get; set; }

        [JsonProperty("returnCount")]
        public int ReturnCount { get; set; }

        [JsonProperty("totalReturnAmt")]
        public decimal TotalReturnAmt { get; set; }

        /// <summary>
        /// NetSaleAmt is a plain field; nothing here computes it from TotalSaleAmt and
        /// TotalReturnAmt, so the sender must supply a matching value.
        /// </summary>
        [JsonProperty("netSaleAmt")]
        public decimal NetSaleAmt { get; set; }

        [JsonProperty("cashSaleAmt")]
        public decimal CashSaleAmt { get; set; }

        [JsonProperty("cashReturnAmt")]
        public decimal CashReturnAmt { get; set; }

        [JsonProperty("elecSaleAmt")]
        public decimal ElecSaleAmt { get; set; }

        [JsonProperty("elecReturnAmt")]
        public decimal ElecReturnAmt { get; set; }

        [JsonProperty("ybSaleAmt")]
        public decimal YbSaleAmt { get; set; }

        [JsonProperty("ybReturnAmt")]
        public decimal YbReturnAmt { get; set; }

        [JsonProperty("memberCardSaleAmt")]
        public decimal MemberCardSaleAmt { get; set; }

        [JsonProperty("memberCardReturnAmt")]
        public decimal MemberCardReturnAmt { get; set; }

        [JsonProperty("actualCash")]
        public decimal ActualCash { get; set; }

        /// <summary>
        /// CashDifference is not derived from ActualCash or the cash sale and return amounts; it is
        /// stored exactly as received.
        /// </summary>
        [JsonProperty("cashDifference")]
        public decimal CashDifference { get; set; }

        [JsonProperty("cashierName")]
        public string CashierName { get; set; } = string.Empty;

        /// <summary>
        /// PosId is text and defaults to empty, so an unset value still serializes as an empty
        /// string rather than null.
        /// </summary>
        [JsonProperty("posId")]
        public string PosId { get; set; } = string.Empty;

        /// <summary>差异原因（备注）</summary>
        [JsonProperty("diffReason")]
        public string DiffReason { get; set; } = string.Empty;
    }

    /// <summary>交班打印结果（WebService 专用接口：仅返回是否成功）</summary>
    public class PrintShiftReportResult
    {
        [JsonProperty("printed")]
        public bool Printed { get; set; }
    }

    /// <summary>第二屏控制请求（Web / Uno 共用）</summary>
    public class SecondScreenControlInput
    {
        /// <summary>Hide / Show / Toggle</summary>
        public SecondScreenCommand Command { get; set; }
    }

    /// <summary>第二屏控制结果</summary>
    public class SecondScreenControlResult
    {
        /// <summary>是否成功</summary>
        public bool Success { get; set; }

        /// <summary>当前打开的第二屏窗口数量</summary>
        public int ScreenCount { get; set; }

        /// <summary>第二屏当前是否可见</summary>
        public bool IsVisible { get; set; }

        /// <summary>错误信息（Success=false 时）</summary>
        public string? ErrorMessage { get; set; }
    }

    /// <summary>一键安装 MySQL 服务端（仅 WebService 进程执行 mysqld.exe --initialize + install）。</summary>
    public class InstallMySqlInput
    {
        /// <summary>可选：覆盖默认端口 3306。0 = 沿用现有配置（ini.MysqlPort）。</summary>
        public int MysqlPort { get; set; }
    }

    /// <summary>
    /// Log is a nullable text field kept apart from Error, so installer output can come back with
    /// either outcome.
    /// </summary>
    public class InstallMySqlResult
    {
        public bool Ok { get; set; }
        public string? Error { get; set; }
        public string? Log { get; set; }
    }

    /// <summary>
    /// No members: the type alone identifies the restart request.
    /// </summary>
    public class RestartWebServiceInput
    {
    }

    public class RestartWebServiceResult
    {
        /// <summary>
        /// Ok is false by default, so a result that was never filled in reads as a failure.
        /// </summary>
        public bool Ok { get; set; }
        public string? Error { get; set; }
    }

    /// <summary>打开设置窗口（Web 客户端通过 Bridge 调主机弹 UI）</summary>
    public class OpenSettingsInput : BridgeRequestBase
    {
        /// <summary>database=数据库配置, print=打印配置（省略 = database）</summary>
        public string Tab { get; set; } = "database";
    }

    /// <summary>打开设置窗口的结果</summary>
    public class OpenSettingsResult
    {
        /// <summary>
        /// Ok says whether the window call itself worked; Changed is a separate flag, so both must
        /// be read.
        /// </summary>
        public bool Ok { get; set; }
        /// <summary>用户是否点了"保存并重启" — 若是，调用方应该走 RestartJalvanor.bat</summary>
        public bool Changed { get; set; }
        public string? Error { get; set; }
    }

    /// <summary>检查更新请求 — host 上跑 UpdateService.CheckForUpdate</summary>
    public class CheckUpdateInput
    {
    }

    /// <summary>检查更新的结果</summary>
    public class CheckUpdateResult
    {
        public bool HasUpdate { get; set; }
        public string CurrentVersion { get; set; } = string.Empty;
        public string TargetVersion { get; set; } = string.Empty;
        public string ReleaseNotes { get; set; } = string.Empty;
        /// <summary>
        /// TotalSize is a long with no unit defined here; it is zero when no update data was filled
        /// in.
        /// </summary>
        public long TotalSize { get; set; }
        public string? Error { get; set; }
    }

    /// <summary>开始下载并安装更新的请求</summary>
    public class StartUpdateInput
    {
    }

    /// <summary>开始更新的结果（仅返回是否已启动；进度通过 UpdateProgressService 推送）</summary>
    public class StartUpdateResult
    {
        /// <summary>
        /// Started only means the update was launched; completion is not reported in this result.
        /// </summary>
        public bool Started { get; set; }
        public string? Error { get; set; }
    }
}
