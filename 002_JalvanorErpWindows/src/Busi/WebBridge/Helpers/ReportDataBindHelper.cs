/*
 * Binds in-memory object lists to FastReport reports and locates localization and template files
 * under the application's startup folder. RegisterDataSource registers a list under a data source
 * name and gives unaliased columns a display alias, taken from a caller map or the property's
 * Description attribute. It then walks the report pages and attaches the source to the data band
 * with the given name, recursing into nested bands through BindDataBand. When an expected file is
 * absent, InitReportLanguage does nothing and GetTemplatePath returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FastReport;
using FastReport.Data;
using FastReport.Utils;
using SysPath = System.IO.Path;
using SysFile = System.IO.File;
using SysApp = System.Windows.Forms.Application;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Helpers
{
    /// <summary>
    /// FastReport 报表数据绑定帮助类
    /// </summary>
    public static class ReportDataBindHelper
    {
        /// <summary>
        /// 注册数据源绑定
        /// </summary>
        public static bool RegisterDataSource<T>(
            Report report,
            IEnumerable<T> data,
            string dtname,
            string bandname = "",
            string filter = "",
            bool startNewPage = false,
            Dictionary<string, string> aliases = null) where T : class
        {
            if (report == null)
                return false;

            var list = data as IList<T> ?? data.ToList();

            try
            {
                // Registration failures are reported as false rather than thrown.
                report.RegisterData(list, dtname);
            }
            catch (Exception)
            {
                return false;
            }

            // If no data source matches the name, or it has no columns, the method returns false
            // and binds no bands.
            var ds = report.Dictionary.DataSources.FindByName(dtname);
            if (ds == null)
                return false;

            ds.Enabled = true;

            if (ds.Columns == null || ds.Columns.Count == 0)
                return false;

            // Caller aliases go into a case-insensitive map, so a key "orderno" also matches a
            // column named "OrderNo"; of keys differing only in case, the later one wins.
            var aliasMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (aliases != null)
            {
                foreach (var kv in aliases)
                    aliasMap[kv.Key] = kv.Value;
            }

            foreach (Column col in ds.Columns)
            {
                // A column whose alias already differs from its name keeps it. Otherwise a caller
                // alias takes precedence over a Description attribute.
                if (!string.IsNullOrWhiteSpace(col.Alias) && col.Name != col.Alias)
                    continue;

                if (aliasMap.ContainsKey(col.Name))
                {
                    col.Alias = aliasMap[col.Name];
                    continue;
                }

                // Columns with no matching public property, or whose property lacks a Description
                // attribute, keep their current alias.
                var propInfo = GetPropertySafe(typeof(T), col.Name);
                if (propInfo != null)
                {
                    var descAttr = propInfo.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                    if (descAttr != null)
                        col.Alias = descAttr.Description;
                }
            }

            if (!string.IsNullOrWhiteSpace(bandname) && report.Pages != null && report.Pages.Count > 0)
            {
                foreach (var pageObj in report.Pages)
                {
                    if (!(pageObj is FastReport.ReportPage page) || page.Bands == null || page.Bands.Count == 0)
                        continue;

                    foreach (BandBase band in page.Bands)
                    {
                        // Only top-level bands whose class name is DataBand start the search, and
                        // BindDataBand then descends into their child bands.
                        if (band.ClassName == "DataBand")
                            BindDataBand(report, page, (DataBand)band, dtname, bandname, filter, startNewPage);
                    }
                }
            }

            return true;
        }

        private static void BindDataBand(
            Report report,
            ReportPage rpt,
            DataBand datband,
            string dtname,
            string bandname,
            string filter,
            bool startNewPage)
        {
            if (rpt == null || datband == null)
                return;

            // On a name match whose data source is found, the band is bound and its child bands
            // are not searched. The filter and start-new-page flag are set only when supplied, so
            // existing values are not cleared.
            if (datband.Name.Equals(bandname, StringComparison.OrdinalIgnoreCase))
            {
                var ds = report.GetDataSource(dtname);
                if (ds != null)
                {
                    datband.DataSource = ds;

                    if (!string.IsNullOrWhiteSpace(filter))
                        datband.Filter = filter;

                    if (startNewPage)
                        datband.StartNewPage = true;

                    return;
                }
            }

            if (datband.Bands != null && datband.Bands.Count > 0)
            {
                foreach (DataBand childBand in datband.Bands)
                {
                    BindDataBand(report, rpt, childBand, dtname, bandname, filter, startNewPage);
                }
            }
        }

        /// <summary>
        /// 安全地获取属性信息，避免 AmbiguousMatchException
        /// 在 .NET Framework 中，当反射找到具有相同名称但返回类型不同的多个成员时，
        /// 会抛出 System.Reflection.AmbiguousMatchException
        /// </summary>
        private static PropertyInfo GetPropertySafe(Type type, string name)
        {
            try
            {
                return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
            catch (AmbiguousMatchException)
            {
                // 如果出现模糊匹配，从当前类型起逐级只查找各类型自身声明的属性
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    // DeclaredOnly limits each lookup to one type, so a property redeclared in a
                    // derived type is found there before its base is checked.
                    var prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (prop != null)
                        return prop;
                }
                // If no type up to System.Object declares the property, the column gets no
                // attribute alias.
                return null;
            }
        }

        /// <summary>
        /// 初始化报表语言
        /// </summary>
        public static void InitReportLanguage(Report report)
        {
            try
            {
                if (report == null)
                    return;

                // The Simplified Chinese locale file is expected under
                // Resources/ReportTemplates/Localization in the startup folder. If it is absent,
                // the method returns without loading it, and any exception while loading is
                // swallowed.
                var defaultReportUri = SysPath.Combine(
                    SysApp.StartupPath,
                    "Resources", "ReportTemplates", "Localization", "Chinese (Simplified).frl");

                if (!SysFile.Exists(defaultReportUri))
                    return;

                Res.LoadLocale(defaultReportUri);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 获取报表模板路径（自动定位到软件所在目录下的 Resources/ReportTemplates 文件夹）
        /// </summary>
        /// <param name="templateFileName">模板文件名，如 "财务数据统计.frx"</param>
        public static string GetTemplatePath(string templateFileName)
        {
            var path = SysPath.Combine(
                SysApp.StartupPath,
                "Resources", "ReportTemplates", templateFileName);
            // Returns null rather than a path when the template file does not exist, so callers
            // must check before loading.
            return SysFile.Exists(path) ? path : null;
        }
    }

}
