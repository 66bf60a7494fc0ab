/*
 * Backs an admin settings page. On initialization it fills runtime diagnostics, reads the tenant's
 * stored database version and starts a "SELECT 1" probe against the shared ORM instance. Button
 * handlers write the version through AdminDal, test a MySQL connection built from the host, port,
 * user, password and database fields, force a garbage collection, or only show an info message.
 * Blocking work runs inside Task.Run, and each long action sets its own loading flag and calls
 * StateHasChanged before and after the work.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    public partial class AdminTools
    {
        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private AdminDal AdminDal { get; set; }
        [Inject] private ModalService Modal { get; set; }
        [Inject] private AppMessageService Message { get; set; }

        /// <summary>
        /// Tenant database version. LoadDbVersion reads it, and both version handlers write it back
        /// with a floor of 0.
        /// </summary>
        private int vDbVersion;

        /// <summary>
        /// Connection-test inputs, which OnTestConnectionClick splices verbatim into its MySQL
        /// connection string.
        /// </summary>
        private string vHost = "127.0.0.1";
        private string vPort = "8806";
        private string vDatabase = "";
        private string vUser = "root";
        private string vPassword = "";

        private bool DbVersionLoading;
        private bool AutoUpdateLoading;
        private bool TestConnLoading;
        /// <summary>
        /// Null means no test result yet. Each test resets it to null before running.
        /// </summary>
        private bool? ConnTestResult;
        private bool IsConnected;
        private bool ImportGoodsLoading;
        private bool CacheLoading;

        private string DiagDotNetVersion = "";
        private string DiagOsDescription = "";
        private string DiagProcessMemory = "";
        private string DiagUptime = "";
        private string DiagFreeSqlVersion = "";
        /// <summary>
        /// Stays null until the CheckDbConnection probe finishes.
        /// </summary>
        private bool? DiagDbConnected;

        protected override async Task OnInitializedAsync()
        {
            // CheckDbConnection is started without await, so initialization can end before the
            // probe does. The probe re-renders on its own through InvokeAsync.
            LoadDiagnostics();
            await LoadDbVersion();
            CheckDbConnection();
        }

        private void LoadDiagnostics()
        {
            DiagDotNetVersion = RuntimeInformation.FrameworkDescription;
            DiagOsDescription = RuntimeInformation.OSDescription;

            var process = Process.GetCurrentProcess();
            // Converts bytes to MB. For example, 157286400 / 1024 / 1024 = 150.0, shown as "150.0
            // MB".
            var memMB = process.WorkingSet64 / 1024.0 / 1024.0;
            DiagProcessMemory = $"{memMB:N1} MB";

            var uptime = DateTime.Now - process.StartTime;
            // From one hour up, the display shows truncated total hours plus the minute part, so
            // 25.5 hours becomes "25h 30m". Under an hour it shows minutes and seconds, such as
            // "4m 12s".
            if (uptime.TotalHours >= 1)
                DiagUptime = $"{(int)uptime.TotalHours}h {uptime.Minutes}m";
            else
                DiagUptime = $"{uptime.Minutes}m {uptime.Seconds}s";

            try
            {
                // Reports the version of the assembly that defines the Fsql object's runtime type.
                // A missing version or any exception gives "unknown".
                var fsqlAsm = Jalvanor.Erp.Dals.OrmDb.Instance.Fsql.GetType().Assembly;
                var name = fsqlAsm.GetName();
                DiagFreeSqlVersion = name.Version?.ToString() ?? "unknown";
            }
            catch { DiagFreeSqlVersion = "unknown"; }
        }

        private async Task CheckDbConnection()
        {
            try
            {
                // The inner catch turns any query failure into false. The outer catch covers
                // failures around the task itself. Both paths update the flag and re-render
                // through the component dispatcher.
                var connected = await Task.Run(() =>
                {
                    try
                    {
                        Jalvanor.Erp.Dals.OrmDb.Instance.Fsql.Ado.ExecuteScalar("SELECT 1");
                        return true;
                    }
                    catch { return false; }
                });
                DiagDbConnected = connected;
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                DiagDbConnected = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task LoadDbVersion()
        {
            try
            {
                // GetSystemInfo runs on a pool thread. A null result or any exception leaves
                // vDbVersion unchanged, so it stays 0 if it was never loaded.
                var info = await Task.Run(() =>
                {
                    var tenantId = CurrentUser.TenantId;
                    return AdminDal.GetSystemInfo(tenantId);
                });
                if (info != null)
                    vDbVersion = info.DbVersion;
            }
            catch { }
        }

        private async Task OnSetDbVersionClick()
        {
            try
            {
                DbVersionLoading = true;
                StateHasChanged();

                // Negative input is clamped, so -3 is saved as 0. Zero and positive values pass
                // through unchanged.
                int version = vDbVersion < 0 ? 0 : vDbVersion;

                await Task.Run(() =>
                {
                    var tenantId = CurrentUser.TenantId;
                    AdminDal.SetDbVersion(version, tenantId);
                });

                await Message.Success("数据库版本号已更新");
            }
            catch (Exception ex)
            {
                await Message.Error("设置失败: " + ex.Message);
            }
            finally
            {
                DbVersionLoading = false;
                StateHasChanged();
            }
        }

        private async Task OnAutoUpdateClick()
        {
            try
            {
                AutoUpdateLoading = true;
                StateHasChanged();

                // Uses the same clamp and the same SetDbVersion call as OnSetDbVersionClick. Only
                // the loading flag and the messages differ.
                int version = vDbVersion < 0 ? 0 : vDbVersion;
                await Task.Run(() =>
                {
                    var tenantId = CurrentUser.TenantId;
                    AdminDal.SetDbVersion(version, tenantId);
                });

                await Message.Success("数据库更新执行完成");
            }
            catch (Exception ex)
            {
                await Message.Error("执行失败: " + ex.Message);
            }
            finally
            {
                AutoUpdateLoading = false;
                StateHasChanged();
            }
        }

        private async Task OnRebuildIndexClick()
        {
            // Shows an info message and does nothing else.
            await Message.Info("该功能开发中，敬请期待");
        }

        private async Task OnTestConnectionClick()
        {
            try
            {
                TestConnLoading = true;
                // Clearing the result before the render hides the previous outcome while the new
                // test runs.
                ConnTestResult = null;
                StateHasChanged();

                var connStr = $"Data Source={vHost};Port={vPort};User ID={vUser};Password={vPassword};Initial Catalog={vDatabase};Charset=utf8;SslMode=none;Max pool size=10;";
                var success = await Task.Run(() =>
                {
                    try
                    {
                        // Builds a separate FreeSql instance just for this test, and the using
                        // statement disposes it. Any failure while building or querying yields
                        // false instead of an exception.
                        using var fsql = new FreeSql.FreeSqlBuilder()
                            .UseConnectionString(FreeSql.DataType.MySql, connStr)
                            .Build();
                        fsql.Ado.ExecuteScalar("SELECT 1");
                        return true;
                    }
                    catch { return false; }
                });

                ConnTestResult = success;
                // IsConnected always mirrors the outcome of the latest test.
                IsConnected = success;
            }
            catch
            {
                ConnTestResult = false;
                IsConnected = false;
            }
            finally
            {
                TestConnLoading = false;
                StateHasChanged();
            }
        }

        private async Task OnImportGoodsClick()
        {
            try
            {
                ImportGoodsLoading = true;
                StateHasChanged();
                // The loading flag wraps only a message. The finally block still clears it if the
                // message call throws.
                await Message.Info("商品资料导入功能请到客户端执行（需要直连源数据库）");
            }
            finally
            {
                ImportGoodsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// This handler and the next two only show an info message.
        /// </summary>
        private async Task OnImportSupplierClick()
        {
            await Message.Info("供货商资料导入功能请到客户端执行（需要直连源数据库）");
        }

        private async Task OnImportStockClick()
        {
            await Message.Info("库存信息导入功能请到客户端执行（需要直连源数据库）");
        }

        private async Task OnImportSettingClick()
        {
            await Message.Info("配置信息导入功能请到客户端执行（需要直连源数据库）");
        }

        private async Task OnClearCacheClick()
        {
            try
            {
                // If the dialog is cancelled, nothing else happens and no flag changes.
                var confirmed = await Modal.ConfirmAsync(new ConfirmOptions()
                {
                    Title = "确认操作",
                    Content = "确定要清除系统缓存吗？此操作将触发 GC 回收。",
                    OkText = "确定清除",
                    CancelText = "取消",
                });

                if (confirmed)
                {
                    CacheLoading = true;
                    StateHasChanged();

                    await Task.Run(() =>
                    {
                        // Runs a full blocking collection and waits for finalizers off the render
                        // thread. Afterwards the memory diagnostic is re-read, so the page shows
                        // the working set after collection.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    });

                    var memMB = Process.GetCurrentProcess().WorkingSet64 / 1024.0 / 1024.0;
                    DiagProcessMemory = $"{memMB:N1} MB";
                    // There is no finally block, so the catch also resets CacheLoading when an
                    // error occurs.
                    CacheLoading = false;
                    await Message.Success("系统缓存已清除");
                }
            }
            catch (Exception ex)
            {
                CacheLoading = false;
                await Message.Error("清除缓存失败: " + ex.Message);
            }
        }

        private async Task OnClearOrmCacheClick()
        {
            // Shows an info message only.
            await Message.Info("ORM 缓存清除功能开发中，敬请期待");
        }
    }
}
