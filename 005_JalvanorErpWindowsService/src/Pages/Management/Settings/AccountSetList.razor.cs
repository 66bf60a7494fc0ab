using System.Diagnostics;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Microsoft.AspNetCore.Components;
using MySql.Data.MySqlClient;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// 账套管理: the sets of the account-set register (ralnelia_sys); a new set is made by the provisioner child, a set is
/// deleted with its database, and the desktop shell switches to one (SwitchAccountSet).
/// </summary>
public partial class AccountSetList : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private WebViewBridgeService Bridge { get; set; }

    private List<AccountSetVm> TableData = new();
    private string vName = string.Empty;
    private bool vTraining;
    private bool Creating;

    protected override async Task OnInitializedAsync() => await OnRefreshClick();

    /// <summary>The tenant's registered sets (the register is shared by the installations on the server); the one this service runs on (its connection's database) is marked running.</summary>
    public static List<AccountSetVm> LoadSets(string tenantId)
    {
        var running = RunningDbName();
        return AccountSetRegistry.ListAll().Where(r => r.TenantId == tenantId).Select(r => new AccountSetVm
        {
            DbName = r.DbName, DisplayName = r.DisplayName, IsTraining = r.SetType == AccountSetType.Training,
            Status = r.Status, CreationTime = r.CreationTime, IsRunning = r.DbName == running,
        }).ToList();
    }

    /// <summary>
    /// Makes a new set as the program does: itself run as the provisioner child (--provision-account-set) on a new
    /// ralnelia_ database under the given tenant; gives the database name and the child's exit code.
    /// </summary>
    public static async Task<(string DbName, int ExitCode)> ProvisionAsync(string displayName, bool training, string tenantId)
    {
        var dbName = "ralnelia_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        var dll = typeof(AccountSetProvisioner).Assembly.Location;
        var start = new ProcessStartInfo(Path.ChangeExtension(dll, OperatingSystem.IsWindows() ? ".exe" : null)) { UseShellExecute = false, CreateNoWindow = true };
        foreach (var arg in new[] { AccountSetProvisioner.Flag, "--db=" + dbName, "--name=" + displayName, "--tenant=" + tenantId })
            start.ArgumentList.Add(arg);
        if (training) start.ArgumentList.Add("--training");
        using var child = Process.Start(start)!;
        await child.WaitForExitAsync();
        return (dbName, child.ExitCode);
    }

    /// <summary>Drops the set's database (the register refuses names outside ralnelia_), then its register row.</summary>
    public static void DeleteSet(string dbName)
    {
        AccountSetRegistry.DropDatabase(dbName);
        AccountSetRegistry.DeleteRow(dbName);
    }

    private static string RunningDbName() => new MySqlConnectionStringBuilder(OrmDb.CurrentDbConnection).Database;

    private async Task OnRefreshClick()
    {
        try
        {
            TableData = await Task.Run(() => LoadSets(CurrentUser.TenantId));
        }
        catch (Exception ex)
        {
            await Message.Error("读取账套失败: " + ex.Message);
        }
    }

    private async Task OnCreateClick()
    {
        if (string.IsNullOrWhiteSpace(vName))
        {
            await Message.Warning("请输入账套名称");
            return;
        }
        Creating = true;
        try
        {
            var (dbName, exitCode) = await ProvisionAsync(vName.Trim(), vTraining, CurrentUser.TenantId);
            if (exitCode == AccountSetProvisioner.ExitOk)
                await Message.Success($"账套「{vName.Trim()}」已创建（{dbName}）");
            else
                await Message.Error(exitCode switch
                {
                    AccountSetProvisioner.ExitBadArguments => "非法账套库名",
                    AccountSetProvisioner.ExitServerUnreachable => "无法连接数据库服务",
                    AccountSetProvisioner.ExitProvisionFailed => "建库或装表失败",
                    _ => "建库子进程异常终止",
                } + $"（{dbName}）");
        }
        catch (Exception ex)
        {
            await Message.Error("新建账套失败: " + ex.Message);
        }
        finally
        {
            Creating = false;
        }
        await OnRefreshClick();
    }

    private async Task OnDeleteClick(AccountSetVm row)
    {
        try
        {
            await Task.Run(() => DeleteSet(row.DbName));
            await Message.Success($"已删除账套「{row.DisplayName}」");
        }
        catch (Exception ex)
        {
            await Message.Error("删除账套失败: " + ex.Message);
        }
        await OnRefreshClick();
    }

    /// <summary>
    /// The shell restarts the service on DbConnectionSetting and, should that fail, writes the previous database back;
    /// the target goes there first. Outside the desktop client the bridge's own message is shown.
    /// </summary>
    private async Task OnSwitchClick(AccountSetVm row)
    {
        try
        {
            if (!await Bridge.IsInWebView2Async())
                throw new WebViewBridgeNotAvailableException();
            if (OperatingSystem.IsWindows())
            {
                var setting = new RegistryConfig<DbConnectionSettingDto>("DbConnectionSetting");
                setting.Value.DataBase = row.DbName;
                setting.Save();
            }
            var result = await Bridge.CallAsync<SwitchAccountSetResult>(BridgeActions.SwitchAccountSet,
                new SwitchAccountSetInput { TargetDbName = row.DbName, TargetDisplayName = row.DisplayName, PreviousDbName = RunningDbName() });
            if (result?.Ok == true)
                await Message.Info($"正在切换到账套「{row.DisplayName}」，服务重启后回到登录页");
            else
                await Message.Error("切换账套失败: " + result?.Error);
        }
        catch (Exception ex)
        {
            await Message.Error(ex.Message);
        }
    }
}
