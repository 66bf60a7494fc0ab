/*
 * Writes timestamped entries to .log files in the Log folder beside the executable and can
 * optionally show a message box. Every writer goes through InitLog, which creates the folder and
 * file as needed and, once a file exceeds 1 MB, copies it to a dated file and starts it empty. The
 * one-argument DTransfer and RemoteBackup entry points first prune the folder with ClearFiles,
 * ClerarError and ClerarBackup, then delegate to the two-argument LogErrorBy. Each call opens,
 * writes, flushes and disposes its own writer, so no file stays open between calls.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Jalvanor.Erp.Utils
{
    /// <summary>
    /// 错误处理
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// 日志内容
        /// </summary>
        /// <param name="sMess">日志内容</param>       
        /// <param name="logFileName">文件名称</param>
        public static void LogErrorBy(string sMess, string logFileName)
        {
            // A null or empty name falls back to Error.log.
            if (string.IsNullOrEmpty(logFileName)) logFileName = "Error";
            StreamWriter sw = InitLog(logFileName);
            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.WriteLine(sMess);
            // Writing "\r\n" as a line leaves a gap of blank lines between entries.
            sw.WriteLine("\r\n");
            sw.Flush();
            sw.Dispose();
        }

        /// <summary>
        /// 日志内容
        /// </summary>
        /// <param name="sMess">日志内容</param>
        public static void LogErrorBy(string sMess)
        {
            string logFileName = string.Empty;
            string path = Application.StartupPath + "\\Log";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            ClearFiles(path); ClerarError(path); ClerarBackup(path);

            // The name gains today's date in yyyy-MM-dd form, so each day gets its own DTransfer
            // file.
            logFileName = "DTransfer" + DateTime.Now.ToString("yyyy-MM-dd");
            LogErrorBy(sMess, logFileName);
        }

        public static void LogErrorBy(string moduleName, string sMess, Exception ex, bool isAlert)
        {
            // Writes to the same daily file as the one-argument overload but skips pruning.
            StreamWriter sw = InitLog("DTransfer" + DateTime.Now.ToString("yyyy-MM-dd"));
            sw.WriteLine(moduleName + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.WriteLine("错误提示：" + sMess);
            if (ex != null)
            {
                sw.WriteLine("异常信息：\r\n" + ex.Message.ToString());
                sw.WriteLine("异常堆栈：\r\n" + ex.StackTrace);
            }
            sw.WriteLine("\r\n");
            sw.Flush();
            sw.Dispose();

            //显示警告框
            if (isAlert)
            {
                // The box appears only after the file is closed, so the entry is already on disk
                // while the modal dialog waits.
                MessageBox.Show(sMess);
            }
        }


        #region 专用于远程备份及恢复模块
        /// <summary>
        /// 日志内容
        /// </summary>
        /// <param name="sMess">日志内容</param>
        public static void LogErrorByBackup(string sMess)
        {
            string logFileName = string.Empty;
            string path = Application.StartupPath + "\\Log";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            ClearFiles(path); ClerarError(path); ClerarBackup(path);

            // Uses a fixed name. InitLog's size rollover produces the RemoteBackup_ dated copies
            // that ClerarBackup counts.
            logFileName = "RemoteBackup";
            LogErrorBy(sMess, logFileName);
        }

        public static void LogErrorByBackup(string moduleName, string sMess, Exception ex, bool isAlert)
        {
            StreamWriter sw = InitLog("RemoteBackup");
            sw.WriteLine(moduleName + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.WriteLine("错误提示：" + sMess);
            if (ex != null)
            {
                sw.WriteLine("异常信息：\r\n" + ex.Message.ToString());
                sw.WriteLine("异常堆栈：\r\n" + ex.StackTrace);
            }
            sw.WriteLine("\r\n");
            sw.Flush();
            sw.Dispose();

            //显示警告框
            if (isAlert)
            {
                MessageBox.Show(sMess);
            }
        }
        #endregion

        /// <summary>
        /// Both strings are computed once, when the class is first used, and are written at the top
        /// of every Error.log entry.
        /// </summary>
        static string Version = "程序集版本：" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        static string ProductVersion = "文件版本：" + Application.ProductVersion.ToString();
        public static void LogError(string moduleName, string sMess, Exception ex = null, bool isAlert = false)
        {
            StreamWriter sw = InitLog("Error");
            sw.WriteLine(Version);
            sw.WriteLine(ProductVersion);
            sw.WriteLine(moduleName + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.WriteLine("错误提示：" + sMess);
            if (ex != null)
            {
                sw.WriteLine("异常信息：\r\n" + ex.Message.ToString());
                sw.WriteLine("异常堆栈：\r\n" + ex.StackTrace);
            }
            sw.WriteLine("\r\n");
            sw.Flush();
            sw.Dispose();

            //显示警告框
            if (isAlert)
            {
                MessageBox.Show(sMess);
            }
        }

        /// <summary>
        /// 信息
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="log"></param>
        public static void LogInfo(string moduleName, string log)
        {
            // Info entries share Error.log with errors and differ only in their label.
            StreamWriter sw = InitLog("Error");
            sw.WriteLine(Version);
            sw.WriteLine(ProductVersion);
            sw.WriteLine(moduleName + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sw.WriteLine("程序日志：" + log);
            sw.WriteLine("\r\n");
            sw.Flush();
            sw.Dispose();
        }

        /// <summary>
        /// 医保接口日志记录
        /// </summary>
        /// <param name="infno"></param>
        /// <param name="input_sMess"></param>
        /// <param name="output_sMess"></param>
        public static void YBLog(string infno, string input_sMess = "", string output_sMess = "")
        {
            // Entries here have no trailing gap. When infno is given, a blank gap and the code
            // line open the entry.
            StreamWriter sw = InitLog("YBLog");
            if (!string.IsNullOrWhiteSpace(infno))
            {
                sw.WriteLine("\r\n");
                sw.WriteLine(infno);
            }

            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (!string.IsNullOrWhiteSpace(input_sMess))
            {
                sw.WriteLine("输入参数:" + input_sMess);
            }
            if (!string.IsNullOrWhiteSpace(output_sMess))
            {
                sw.WriteLine("输出参数:" + output_sMess);
            }
            sw.Flush();
            sw.Dispose();
        }

        /// <summary>
        /// 创建日志文件
        /// </summary>
        /// <param name="fileName"></param>
        private static StreamWriter InitLog(string fileName)
        {
            string path = Application.StartupPath + "\\Log";

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = path + "\\" + fileName + ".log";
            if (!File.Exists(path))
            {
                return File.CreateText(path);
            }
            else
            {
                FileInfo fileInfo = new FileInfo(path);
                // Size is checked before this write, so a file can exceed 1 MB by its last entry.
                // For example, a 1.1 MB Error.log is copied to Error_ plus today's date,
                // overwriting a copy made earlier that day, and a fresh file begins.
                if (fileInfo.Length > 1024 * 1024)
                {
                    //超过1M则备份其日志信息，并清空之
                    fileInfo.CopyTo(Application.StartupPath + "\\Log\\" + fileName + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", true);
                    File.Delete(path);
                    return File.CreateText(path);
                }
                else
                {
                    return File.AppendText(path);
                }
            }
        }

        #region 删除全部日志   一个月前的日志
        /// <summary>
        /// 删除日志文件 一个月前日志
        /// </summary>
        /// <param name="strPath">日志目录</param>
        private static void ClearFiles(String strPath)
        {
            var files = Directory.GetFiles(strPath);
            // Builds a path whose name carries the date one month ago. DTransfer files that sort
            // at or before it under string.Compare are deleted.
            string deleteBasePath = strPath + "\\DTransfer" + DateTime.Now.AddMonths(-1).Year.ToString() + "-" + DateTime.Now.AddMonths(-1).Month.ToString("00") + "-" + DateTime.Now.AddMonths(-1).Day.ToString("00");

            foreach (var file in files)
            {
                // GSP_DTransfer files are excluded even though their names contain DTransfer.
                if (file.Contains("DTransfer") && (!file.Contains("GSP_DTransfer")) && string.Compare(file, deleteBasePath) <= 0)
                {
                    File.Delete(file);
                }
            }
        }
        /// <summary>
        /// 删除日志文件 
        /// </summary>
        /// <param name="strPath">日志目录</param>
        private static void ClerarError(String strPath)
        {
            var files = Directory.GetFiles(strPath);

            int count = 0;
            foreach (var file in files)
            {
                if (file.Contains("Error_") && (file.Split('_').Length >= 1))
                {
                    count++;
                }
            }
            // Once ten or more Error_ copies exist, all of them are deleted at once, not just the
            // oldest.
            if (count >= 10)
            {
                foreach (var file in files)
                {
                    if (file.Contains("Error_"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same count-then-delete-all rule as ClerarError to RemoteBackup_ copies.
        /// </summary>
        private static void ClerarBackup(String strPath)
        {
            var files = Directory.GetFiles(strPath);

            int count = 0;
            foreach (var file in files)
            {
                if (file.Contains("RemoteBackup_") && (file.Split('_').Length >= 1))
                {
                    count++;
                }
            }
            if (count >= 10)
            {
                foreach (var file in files)
                {
                    if (file.Contains("RemoteBackup_"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
        #endregion
    }
}
