using System;
using System.IO;
using System.Text;

namespace Jalvanor.Erp.Windows.App.Shell.Diagnostics
{
    /// <summary>
    /// 壳诊断日志：启动、看门狗、崩溃、心跳等事件按天写入 &lt;exe&gt;\Log\ShellDiag_yyyyMMdd.log。
    /// 在崩溃过滤器和首次机会异常里也会调用，所以任何写入失败都静默吞掉。
    /// </summary>
    public static class ShellDiagLog
    {
        private static readonly object WriteLock = new object();

        public static void Write(string category, string message)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{category}] (T{Environment.CurrentManagedThreadId}) {message}{Environment.NewLine}";
                lock (WriteLock)
                {
                    File.AppendAllText(Path.Combine(dir, $"ShellDiag_{DateTime.Now:yyyyMMdd}.log"), line, Encoding.UTF8);
                }
            }
            catch
            {
                // 诊断日志绝不能影响主流程
            }
        }
    }
}
