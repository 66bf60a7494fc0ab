using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.App.Shell.Settings;

/// <summary>
/// 一体化设置窗：运行时从壳打开（按 tab 选页，「保存」写配置），或首次启动时作为启动向导
/// （「启动系统」成功后 DialogResult=true，<see cref="Result"/> 为要进入的启动配置）。逻辑都在 <see cref="SettingsViewModel"/>。
/// </summary>
public partial class SettingsWindow : Window {
    private readonly SettingsViewModel Vm = new SettingsViewModel();

    /// <summary>运行时设置对话框，打开名为 tab 的页（database / network / developer；其它值为第一页）。</summary>
    public SettingsWindow(string tab) {
        InitializeComponent();
        DataContext = this.Vm;
        this.Vm.Initialize();
        this.Tabs.SelectedItem = this.Tabs.Items.OfType<TabItem>().FirstOrDefault(t => string.Equals((string)t.Tag, tab, StringComparison.OrdinalIgnoreCase))
                                 ?? this.Tabs.Items[0];
    }

    /// <summary>首次启动向导：以传入的启动配置回填。</summary>
    public SettingsWindow(StartupSettingDto startup) {
        InitializeComponent();
        DataContext = this.Vm;
        this.Vm.InitializeForStartup(startup);
    }

    public StartupSettingDto Result => this.Vm.Result;

    /// <summary>是否写过配置或启停过服务。</summary>
    public bool Changed => this.Vm.Changed;

    private void OnClientChecked(object sender, RoutedEventArgs e) => this.Vm.IsHost = false;

    private async void OnStartSystem(object sender, RoutedEventArgs e) {
        if (await this.Vm.StartSystemAsync()) DialogResult = true;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) {
        // 启动向导关闭即放弃启动；运行时关闭视为确认，调用方再看 Changed。
        DialogResult = !this.Vm.IsStartupMode;
    }

    private async void OnSave(object sender, RoutedEventArgs e) => await this.Vm.SaveAsync();

    private async void OnStartDb(object sender, RoutedEventArgs e) => await this.Vm.StartDbServiceAsync();

    private async void OnStopDb(object sender, RoutedEventArgs e) => await this.Vm.StopDbServiceAsync();

    private async void OnTestDb(object sender, RoutedEventArgs e) => await this.Vm.TestDbConnectionAsync();

    private async void OnStartWeb(object sender, RoutedEventArgs e) => await this.Vm.StartWebServiceAsync();

    private async void OnStopWeb(object sender, RoutedEventArgs e) => await this.Vm.StopWebServiceAsync();

    private async void OnRemoveWeb(object sender, RoutedEventArgs e) => await this.Vm.RemoveWebServiceAsync();

    private async void OnTestClient(object sender, RoutedEventArgs e) => await this.Vm.TestClientConnectionAsync();

    private void OnLockIp(object sender, RoutedEventArgs e) => this.Vm.LockSelectedIp();

    private void OnReloadIps(object sender, RoutedEventArgs e) => this.Vm.LoadLocalIps();

    private void OnDeveloperModeClick(object sender, RoutedEventArgs e) => this.Vm.PersistDeveloperMode();
}
