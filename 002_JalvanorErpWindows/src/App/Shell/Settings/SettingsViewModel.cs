/*
 * Backs a settings screen that sets this machine up as a host (local database and web service) or
 * a client (connecting to a host), loads saved configuration from registry-backed settings,
 * controls Windows services and checks connectivity, then writes the chosen settings back.
 * Initialize reads four registry sections in a fixed order, so later sections override earlier
 * ones, then fills the local IP list and the service status. Each long-running action sets Busy,
 * clears the status, runs its blocking work inside Task.Run, reports through SetStatus, and
 * usually refreshes service state afterwards. The startup wizard path is InitializeForStartup
 * followed by StartSystemAsync, which fills Result on success. Property setters also raise
 * notifications for the computed properties that depend on them, so bound views stay in sync.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.App.Shell.Services;
using Jalvanor.Erp.Windows.Busi.MySQL;
using Jalvanor.Erp.Windows.Busi.启动配置;
using Jalvanor.Erp.Windows.Busi.数据库连接配置;

namespace Jalvanor.Erp.Windows.App.Shell.Settings
{
    /// <summary>
    /// 一体化设置页的视图模型。
    /// 既服务于「运行时设置对话框」（有保存按钮），也服务于「首次启动引导」（给出「启动系统」按钮，
    /// 完成后产出 <see cref="Result"/> 供启动流程直接进入系统）。
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        #region 通用属性

        /// <summary>
        /// Backing fields; these initial values stay in effect whenever a registry section is
        /// missing or cannot be read during Initialize.
        /// </summary>
        private bool IsHostField = true;
        private bool DbServiceRunningField;
        private bool WebServiceRunningField;
        private string DbAddressField = "127.0.0.1";
        private string DbPortField = "5288";
        /// <summary>
        /// Both web and client ports are held as double and cast to int wherever they are used, so
        /// any fraction is dropped (5289.9 becomes 5289) before range checks.
        /// </summary>
        private double WebPortField = 5289;
        private string ClientAddressField = string.Empty;
        private double ClientPortField = 5289;
        private IpRowVm SelectedIpField;
        private bool BusyField;
        /// <summary>
        /// Used only to build AccessUrl. LoadLocalIps replaces it with the first non-blank local
        /// address, and nothing resets it to loopback afterwards.
        /// </summary>
        private string PrimaryIpField = "127.0.0.1";
        private bool StatusIsErrorField;
        private string StatusMessageField = string.Empty;
        private bool IsDeveloperModeField;
        /// <summary>
        /// Written only by StartSystemAsync after the health check and the startup-setting save
        /// both succeed, so Result stays null after any failed attempt.
        /// </summary>
        private StartupSettingDto StartupResultField;

        public bool IsHost
        {
            get => IsHostField;
            set
            {
                // IsClient, SaveButtonText and SaveTip are computed from this flag, so each of
                // them is re-raised whenever it changes.
                if (IsHostField == value) return;
                IsHostField = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsClient));
                RaisePropertyChanged(nameof(SaveButtonText));
                RaisePropertyChanged(nameof(SaveTip));
            }
        }

        public bool IsClient => !IsHostField;

        /// <summary>保存按钮文案：主机「保存配置」，分机「保存并连接」。</summary>
        public string SaveButtonText => IsHost ? "保存配置" : "保存并连接";

        public string SaveTip => IsHost
            ? "保存后需重启对应服务生效"
            : "分机模式下本机不安装数据库，仅连接主机";

        public bool DbServiceRunning
        {
            get => DbServiceRunningField;
            set
            {
                if (DbServiceRunningField == value) return;
                DbServiceRunningField = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(DbServiceSubText));
            }
        }

        /// <summary>
        /// Embeds DbPort, which is why the DbPort setter also raises this property.
        /// </summary>
        public string DbServiceSubText => DbServiceRunning ? $"正常运行中 · 端口 {DbPort}" : "尚未启动";

        public string DbAddress
        {
            get => DbAddressField;
            set { if (DbAddressField == value) return; DbAddressField = value; RaisePropertyChanged(); }
        }

        public string DbPort
        {
            get => DbPortField;
            set { if (DbPortField == value) return; DbPortField = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(DbServiceSubText)); }
        }

        public bool WebServiceRunning
        {
            get => WebServiceRunningField;
            set
            {
                if (WebServiceRunningField == value) return;
                WebServiceRunningField = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(WebServiceSubText));
            }
        }

        public string WebServiceSubText => WebServiceRunning ? "正常运行中 · 局域网分机由此接入" : "尚未启动 · 局域网分机由此接入";

        public double WebPort
        {
            get => WebPortField;
            // AccessUrl is built from this port, so it is re-raised together with WebPort.
            set { if (WebPortField == value) return; WebPortField = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(AccessUrl)); }
        }

        public string AccessUrl => $"http://{PrimaryIpField}:{(int)WebPort}";

        public string ClientAddress
        {
            get => ClientAddressField;
            set { if (ClientAddressField == value) return; ClientAddressField = value; RaisePropertyChanged(); }
        }

        public double ClientPort
        {
            get => ClientPortField;
            set { if (ClientPortField == value) return; ClientPortField = value; RaisePropertyChanged(); }
        }

        public ObservableCollection<IpRowVm> IpList { get; } = new ObservableCollection<IpRowVm>();

        public IpRowVm SelectedIp
        {
            get => SelectedIpField;
            // Compared by reference, so a freshly rebuilt row for the same address counts as a new
            // selection.
            set { if (ReferenceEquals(SelectedIpField, value)) return; SelectedIpField = value; RaisePropertyChanged(); }
        }

        public bool Busy
        {
            get => BusyField;
            // NotBusy is the inverse of this flag and is re-raised so that bindings to either one
            // update together.
            set { if (BusyField == value) return; BusyField = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(NotBusy)); }
        }

        /// <summary>为「启动系统」按钮提供与 Busy 相反的布尔绑定（按钮需要「非忙碌」才可点击）。</summary>
        public bool NotBusy => !BusyField;

        public string StatusMessage
        {
            get => StatusMessageField;
            // HasStatusMessage and StatusIsSuccess both depend on the message text, so they are
            // re-raised here as well as from the StatusIsError setter.
            set
            {
                if (StatusMessageField == value) return;
                StatusMessageField = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasStatusMessage));
                RaisePropertyChanged(nameof(StatusIsSuccess));
            }
        }

        public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

        /// <summary>状态消息是否为错误（视图用它把「失败」呈现为红色、常亮）。</summary>
        public bool StatusIsError
        {
            get => StatusIsErrorField;
            set
            {
                if (StatusIsErrorField == value) return;
                StatusIsErrorField = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(StatusIsSuccess));
            }
        }

        /// <summary>
        /// True only when there is a non-empty message and the error flag is clear. An empty
        /// message, as set at the start of every action, therefore shows neither success nor error.
        /// </summary>
        public bool StatusIsSuccess => HasStatusMessage && !StatusIsErrorField;

        /// <summary>
        /// 是否发生过写盘或服务变更。保存、固定 IP 与服务启停成功时置 true；<see cref="TestDbConnectionAsync"/>/<see cref="TestClientConnectionAsync"/> 只读校验不置位。
        /// </summary>
        public bool Changed { get; set; }

        public bool IsDeveloperMode
        {
            get => IsDeveloperModeField;
            set
            {
                if (IsDeveloperModeField == value) return;
                IsDeveloperModeField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 只把开发者模式开关写入注册表 <c>DeveloperSetting</c>（保留其余现有配置），并把 <see cref="Changed"/> 置 true。
        /// </summary>
        public void PersistDeveloperMode()
        {
            // The existing section is read first and only Enabled is changed, so other stored
            // developer fields are written back unchanged. On failure the status shows the error
            // and Changed is left as it was.
            try
            {
                var cfg = new RegistryConfig<DeveloperSettingDto>("DeveloperSetting").Value ?? new DeveloperSettingDto();
                cfg.Enabled = IsDeveloperMode;
                new RegistryConfig<DeveloperSettingDto>(cfg, "DeveloperSetting").Save();
                Changed = true;
            }
            catch (Exception ex)
            {
                SetStatus("保存开发者模式失败: " + ex.Message, isError: true);
            }
        }

        #endregion

        #region 启动向导模式

        /// <summary>
        /// 是否处于启动引导模式，由 <see cref="EnterStartupMode"/> 置位。
        /// </summary>
        public bool IsStartupMode { get; private set; }

        /// <summary>运行时（打开设置时）形态，与 <see cref="IsStartupMode"/> 相反。</summary>
        public bool IsRuntimeMode => !IsStartupMode;

        /// <summary><see cref="StartSystemAsync"/> 成功后填入。</summary>
        public StartupSettingDto Result => StartupResultField;

        /// <summary>顶部标题，启动模式下为「启动配置」。</summary>
        public string HeaderTitle => IsStartupMode ? "启动配置" : "系统设置";

        public string HeaderSubtitle => IsStartupMode
            ? "首次启动：选择运行模式并完成数据库/服务配置，然后点「启动系统」进入"
            : "选择本机的运行模式，并完成对应的服务与网络配置";

        /// <summary>
        /// 进入启动引导模式并刷新依赖它的绑定，顶部标题才能切换。
        /// </summary>
        public void EnterStartupMode()
        {
            // IsStartupMode has a plain private setter with no notification, so this method raises
            // it and every property derived from it by hand.
            IsStartupMode = true;
            RaisePropertyChanged(nameof(IsStartupMode));
            RaisePropertyChanged(nameof(IsRuntimeMode));
            RaisePropertyChanged(nameof(HeaderTitle));
            RaisePropertyChanged(nameof(HeaderSubtitle));
        }

        /// <summary>
        /// 启动向导：进入启动模式，加载现有配置，再按传入的启动配置回填运行模式与地址端口。
        /// </summary>
        public void InitializeForStartup(StartupSettingDto startup)
        {
            EnterStartupMode();
            // Runs after EnterStartupMode so that the stored registry values are loaded first. The
            // startup argument handled below then overrides them.
            Initialize();

            if (startup != null)
            {
                // Any mode other than Client is treated as host.
                IsHost = startup.Mode != StartupMode.Client;

                // 分机模式回填主机地址与端口，主机模式回填端口（地址由网卡 IP 得出）
                if (startup.Mode == StartupMode.Client
                    && Uri.TryCreate(startup.BackendBaseUrl, UriKind.Absolute, out var uri))
                {
                    ClientAddress = uri.Host;
                    ClientPort = uri.Port;
                }
                else if (startup.WebServicePort > 0)
                {
                    // Reached in host mode, and also in client mode when BackendBaseUrl is not a
                    // valid absolute URI. A zero or negative port leaves the loaded WebPort
                    // unchanged.
                    WebPort = startup.WebServicePort;
                }
            }
        }

        /// <summary>
        /// 保存配置后进入系统：校验服务可用，成功后写入 <see cref="Result"/> 并返回 true。
        /// 主机模式会先确保后端进程存活（必要时启动），分机模式只校验主机连通性。
        /// </summary>
        public async Task<bool> StartSystemAsync()
        {
            Busy = true;
            // Clears any earlier message so that a stale success or error is not left showing
            // during the new attempt.
            SetStatus(string.Empty, isError: false);
            try
            {
                var startup = BuildStartupSetting();
                // Null is returned only in client mode, when the host address or port cannot form
                // a URL.
                if (startup == null)
                {
                    SetStatus("请填写有效的服务地址与端口", isError: true);
                    return false;
                }

                if (startup.Mode == StartupMode.Host)
                {
                    // 先固化服务端配置，确保后端启动时使用的是最新端口
                    await Task.Run(() => PersistServerSetting(startup));

                    // The backend is started only when the web service is not both installed and
                    // running. ServerSetting has already been written with the new port before
                    // this check, and RefreshServiceStatus updates the tiles straight after the
                    // start attempt.
                    var hostInstalled = HostBootstrapper.IsServiceExists("MELMEVEL-SERVICE")
                        && HostBootstrapper.IsServiceRunning("MELMEVEL-SERVICE");
                    if (!hostInstalled)
                    {
                        SetStatus("Web 服务未运行，正在启动…", isError: false);
                        await Task.Run(() => HostBootstrapper.EnsureBackendProcessAlive(startup.WebServicePort, null));
                        // 立刻刷新状态，让主机侧 tile 即时变为「正常运行中」
                        RefreshServiceStatus();
                    }
                }

                SetStatus("正在验证服务连接…", isError: false);
                // In host mode BackendBaseUrl points at loopback, so this checks the local
                // service. In client mode it checks the remote host.
                var healthy = await Task.Run(() => HostBootstrapper.TestBackendHealth(startup.BackendBaseUrl));
                if (!healthy)
                {
                    var message = startup.Mode == StartupMode.Host
                        ? "无法连接本机 Web 服务，请先启动数据库与 Web 服务后重试"
                        : "无法连接主机服务，请检查主机地址与端口";
                    SetStatus(message, isError: true);
                    return false;
                }

                // StartupSetting is saved only after the health check passes. In host mode,
                // though, ServerSetting was already written earlier, even when this method ends up
                // returning false.
                await Task.Run(() => new RegistryConfig<StartupSettingDto>(startup, "StartupSetting").Save());

                StartupResultField = startup;
                SetStatus("配置就绪，正在进入系统…", isError: false);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above becomes a false result with the message
                // shown. The finally block clears Busy on every path.
                SetStatus("启动失败: " + ex.Message, isError: true);
                return false;
            }
            finally
            {
                Busy = false;
            }
        }

        private StartupSettingDto BuildStartupSetting()
        {
            // Starts from the stored startup section so that fields this page does not edit keep
            // their saved values.
            var startup = new RegistryConfig<StartupSettingDto>("StartupSetting").Value ?? new StartupSettingDto();

            if (IsHost)
            {
                // The port is truncated to int and then range-checked. A WebPort of 70000 is out
                // of range, so 5289 is used instead.
                var webPort = ParsePort(((int)WebPort).ToString(), 5289);
                startup.Mode = StartupMode.Host;
                startup.WebServicePort = webPort;
                // A DbPort text that does not parse, such as "abc", falls back to 5288.
                startup.MySqlPort = ParsePort(DbPort, 5288);
                startup.BackendBaseUrl = $"http://127.0.0.1:{webPort}";
                return startup;
            }

            // In client mode only Mode and BackendBaseUrl are replaced. Any stored WebServicePort
            // and MySqlPort are carried over untouched.
            var baseUrl = BuildClientBaseUrl();
            if (baseUrl == null)
            {
                return null;
            }

            startup.Mode = StartupMode.Client;
            startup.BackendBaseUrl = baseUrl;
            return startup;
        }

        private void PersistServerSetting(StartupSettingDto startup)
        {
            // Reads the existing server section, replaces only the two ports and saves it, so
            // other server fields keep their values. The startup's MySqlPort is used when it is
            // positive; otherwise DbPort is parsed again.
            var server = new RegistryConfig<ServerSettingDto>("ServerSetting").Value ?? new ServerSettingDto();
            server.ServicePort = startup.WebServicePort;
            server.MySqlPort = startup.MySqlPort > 0 ? startup.MySqlPort : ParsePort(DbPort, 5288);
            new RegistryConfig<ServerSettingDto>(server, "ServerSetting").Save();
        }

        #endregion

        #region 数据加载

        public void Initialize()
        {
            // Each section is read inside its own try block, so an unreadable section does not
            // stop the sections after it from loading.
            try
            {
                var db = new RegistryConfig<DbConnectionSettingDto>("DbConnectionSetting").Value;
                if (db != null)
                {
                    // This role can be overwritten by the startup section below, which is read
                    // later and takes precedence when present.
                    IsHost = db.IsServerPC;
                    if (!string.IsNullOrWhiteSpace(db.Host)) DbAddress = db.Host;
                    if (!string.IsNullOrWhiteSpace(db.Port)) DbPort = db.Port;
                }
            }
            catch { /* 读不到注册表时保留默认值 */ }

            try
            {
                var server = new RegistryConfig<ServerSettingDto>("ServerSetting").Value;
                if (server != null)
                {
                    if (server.ServicePort > 0) WebPort = server.ServicePort;
                    // Overrides the port taken from the database connection section above. For
                    // example, db Port "5288" with server MySqlPort 5300 leaves DbPort as "5300".
                    if (server.MySqlPort > 0) DbPort = server.MySqlPort.ToString();
                }
            }
            catch { /* 同上 */ }

            // 分机模式回填实际配置的主机地址与端口
            try
            {
                var startup = new RegistryConfig<StartupSettingDto>("StartupSetting").Value;
                if (startup != null)
                {
                    IsHost = startup.Mode != StartupMode.Client;
                    if (startup.Mode == StartupMode.Client
                        && Uri.TryCreate(startup.BackendBaseUrl, UriKind.Absolute, out var uri))
                    {
                        ClientAddress = uri.Host;
                        ClientPort = uri.Port;
                    }
                }
            }
            catch { /* 同上 */ }

            try
            {
                var dev = new RegistryConfig<DeveloperSettingDto>("DeveloperSetting").Value;
                // A missing section yields false, so the toggle is reset rather than left at its
                // previous value.
                IsDeveloperMode = dev?.Enabled ?? false;
            }
            catch { /* 同上 */ }

            LoadLocalIps();
            RefreshServiceStatus();
        }

        public void LoadLocalIps()
        {
            // The list is cleared before enumerating, so each call rebuilds it from scratch. If
            // enumeration throws part-way, the rows added before the failure remain.
            IpList.Clear();
            try
            {
                var first = true;
                foreach (var addr in NetworkConfigService.GetLocalIPv4Addresses())
                {
                    if (first)
                    {
                        // A blank first address leaves first set to true, so the next address gets
                        // its chance to become the primary one.
                        if (!string.IsNullOrWhiteSpace(addr?.IP))
                        {
                            PrimaryIpField = addr.IP;
                            first = false;
                            RaisePropertyChanged(nameof(AccessUrl));
                        }
                    }

                    // Rows are added even for null or blank entries; they show an empty IP and the
                    // dynamic status text.
                    IpList.Add(new IpRowVm
                    {
                        Source = addr,
                        IP = addr?.IP ?? string.Empty,
                        StatusText = addr != null && addr.IsLocked ? "已固定" : "动态"
                    });
                }
            }
            catch { /* 没有网卡时保留默认的 127.0.0.1 */ }
        }

        public void RefreshServiceStatus()
        {
            try
            {
                // The running check is made only after the service is known to exist. Any
                // exception from either check is reported as not running.
                DbServiceRunning = HostBootstrapper.IsServiceExists("MELMEVEL-MYSQL")
                                   && HostBootstrapper.IsServiceRunning("MELMEVEL-MYSQL");
            }
            catch { DbServiceRunning = false; }

            try
            {
                WebServiceRunning = HostBootstrapper.IsServiceExists("MELMEVEL-SERVICE")
                                    && HostBootstrapper.IsServiceRunning("MELMEVEL-SERVICE");
            }
            catch { WebServiceRunning = false; }
        }

        #endregion

        #region 服务控制

        public async Task<bool> StartDbServiceAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                // The parsed port falls back to 5288 when DbPort is invalid. The service status is
                // refreshed whether the result is Ok or not.
                var result = await MySqlInstallationService.InstallAsync(ParsePort(DbPort, 5288), null, CancellationToken.None);
                if (result.Ok)
                {
                    SetStatus("数据库服务已启动", isError: false);
                    Changed = true;
                }
                else
                {
                    SetStatus("启动数据库服务失败: " + (result.Error ?? "未知错误"), isError: true);
                }

                RefreshServiceStatus();
                return result.Ok;
            }
            catch (Exception ex)
            {
                SetStatus("启动数据库服务异常: " + ex.Message, isError: true);
                return false;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> StopDbServiceAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                var ok = false;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        // A service that is not installed counts as already stopped, so the method
                        // reports success.
                        if (!HostBootstrapper.IsServiceExists("MELMEVEL-MYSQL"))
                        {
                            ok = true;
                            return;
                        }

                        using (var controller = new System.ServiceProcess.ServiceController("MELMEVEL-MYSQL"))
                        {
                            // Stop is issued only when the service is not already stopped. If
                            // WaitForStatus does not reach Stopped within 30 seconds it throws,
                            // and that message is captured as the error.
                            if (controller.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                            {
                                controller.Stop();
                                controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped,
                                    TimeSpan.FromSeconds(30));
                            }
                            ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the worker are captured into locals instead of being
                        // rethrown, so the caller reports them through SetStatus. The method
                        // itself has no catch block.
                        error = ex.Message;
                    }
                });

                SetStatus(ok ? "数据库服务已停止" : "停止失败: " + (error ?? "未知错误"), isError: !ok);
                if (ok) Changed = true;
                RefreshServiceStatus();
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> StartWebServiceAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                // The same truncate-and-validate rule as BuildStartupSetting, so an out-of-range
                // WebPort starts the backend on 5289.
                var webPort = ParsePort(((int)WebPort).ToString(), 5289);
                var ok = false;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        HostBootstrapper.EnsureBackendProcessAlive(webPort, null);
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });
                SetStatus(ok ? "Web 服务已启动" : "启动失败: " + (error ?? "未知错误"), isError: !ok);
                if (ok) Changed = true;
                RefreshServiceStatus();
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> StopWebServiceAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                var ok = false;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        // Any exception from the stop call is recorded as the failure message.
                        // Otherwise the call counts as success.
                        HostBootstrapper.StopService(null);
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });
                SetStatus(ok ? "Web 服务已停止" : "停止失败: " + (error ?? "未知错误"), isError: !ok);
                if (ok) Changed = true;
                RefreshServiceStatus();
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> RemoveWebServiceAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                var ok = false;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        HostBootstrapper.UninstallService(null);
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });
                // On success the message asks for an application restart.
                SetStatus(ok ? "Web 服务已移除，请重新启动应用以重新注册" : "移除失败: " + (error ?? "未知错误"), isError: !ok);
                if (ok) Changed = true;
                RefreshServiceStatus();
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> TestDbConnectionAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                var ok = false;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        // Settings are built inside the worker from the current fields plus the
                        // stored password. Success means TestConnection returned without throwing.
                        MySqlConnectionTester.TestConnection(BuildDbSetting());
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });

                SetStatus(ok ? "连接成功，数据库已就绪。" : "连接失败: " + (error ?? "未知错误"), isError: !ok);
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task<bool> TestClientConnectionAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                var baseUrl = BuildClientBaseUrl();
                if (baseUrl == null)
                {
                    SetStatus("请填写有效的服务地址与端口", isError: true);
                    return false;
                }

                var ok = await Task.Run(() => HostBootstrapper.TestBackendHealth(baseUrl));
                // The message shows ClientAddress as typed, while the tested URL uses the trimmed
                // address.
                SetStatus(ok ? $"已连接到主机 {ClientAddress}:{(int)ClientPort}，服务正常。" : "连接失败，请检查主机地址与端口", isError: !ok);
                return ok;
            }
            finally
            {
                Busy = false;
            }
        }

        public bool LockSelectedIp()
        {
            var info = SelectedIp?.Source;
            // Returns false without setting any status when nothing is selected or the row has no
            // adapter info. A false result from LockIP likewise sets no message.
            if (info?.Info == null)
            {
                return false;
            }

            try
            {
                var ok = NetworkConfigService.LockIP(info.Info);
                if (ok)
                {
                    // Reloading replaces every row, so SelectedIp still points at a row object
                    // that is no longer in IpList.
                    LoadLocalIps();
                    Changed = true;
                }
                return ok;
            }
            catch (Exception ex)
            {
                SetStatus("固定 IP 失败: " + ex.Message, isError: true);
                return false;
            }
        }

        #endregion

        #region 保存

        public async Task<bool> SaveAsync()
        {
            Busy = true;
            SetStatus(string.Empty, isError: false);
            try
            {
                // The role chosen at click time selects the save path. Busy covers the whole save
                // and is cleared even if the save throws.
                return IsHost ? await SaveHostAsync() : await SaveClientAsync();
            }
            finally
            {
                Busy = false;
            }
        }

        private async Task<bool> SaveHostAsync()
        {
            var ok = false;
            string error = null;
            await Task.Run(() =>
            {
                try
                {
                    // Steps run in order: test, save db connection, save server, save startup. If
                    // a later save throws, the sections saved before it stay written and the
                    // method reports failure.
                    var dbSetting = BuildDbSetting();
                    // 先校验能否连上 MySQL，避免保存了一份根本连不上的配置
                    MySqlConnectionTester.TestConnection(dbSetting);

                    new RegistryConfig<DbConnectionSettingDto>(dbSetting, "DbConnectionSetting").Save();

                    var server = new RegistryConfig<ServerSettingDto>("ServerSetting").Value ?? new ServerSettingDto();
                    server.ServicePort = ParsePort(((int)WebPort).ToString(), 5289);
                    server.MySqlPort = ParsePort(DbPort, 5288);
                    new RegistryConfig<ServerSettingDto>(server, "ServerSetting").Save();

                    var startup = new RegistryConfig<StartupSettingDto>("StartupSetting").Value ?? new StartupSettingDto();
                    startup.Mode = StartupMode.Host;
                    // Startup port and loopback URL are taken from the server section just saved,
                    // so the two sections always agree after a successful save.
                    startup.WebServicePort = server.ServicePort;
                    startup.BackendBaseUrl = $"http://127.0.0.1:{server.ServicePort}";
                    new RegistryConfig<StartupSettingDto>(startup, "StartupSetting").Save();

                    ok = true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            });

            SetStatus(ok ? "配置已保存，重启服务后生效。" : "保存失败: " + (error ?? "未知错误"), isError: !ok);
            if (ok) Changed = true;
            return ok;
        }

        private async Task<bool> SaveClientAsync()
        {
            // Validation happens before any I/O, so an invalid address never reaches the health
            // check.
            var baseUrl = BuildClientBaseUrl();
            if (baseUrl == null)
            {
                SetStatus("请填写有效的服务地址与端口", isError: true);
                return false;
            }

            var ok = false;
            string error = null;
            await Task.Run(() =>
            {
                try
                {
                    // A failed health check sets a message instead of throwing, so nothing is
                    // written to the registry.
                    if (!HostBootstrapper.TestBackendHealth(baseUrl))
                    {
                        error = "无法连接主机服务，未保存";
                        return;
                    }

                    // Only StartupSetting is written in client mode. The database connection and
                    // server sections are left as they were.
                    var startup = new RegistryConfig<StartupSettingDto>("StartupSetting").Value ?? new StartupSettingDto();
                    startup.Mode = StartupMode.Client;
                    startup.BackendBaseUrl = baseUrl;
                    new RegistryConfig<StartupSettingDto>(startup, "StartupSetting").Save();
                    ok = true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            });

            SetStatus(ok ? $"已保存并连接到主机 {ClientAddress}:{(int)ClientPort}。" : "保存失败: " + (error ?? "未知错误"), isError: !ok);
            if (ok) Changed = true;
            return ok;
        }

        private DbConnectionSettingDto BuildDbSetting()
        {
            // Reads the stored section only to carry its password forward. All other values come
            // from the page fields.
            var existing = new RegistryConfig<DbConnectionSettingDto>("DbConnectionSetting").Value;
            return new DbConnectionSettingDto
            {
                IsServerPC = IsHost,
                Host = string.IsNullOrWhiteSpace(DbAddress) ? "127.0.0.1" : DbAddress.Trim(),
                Port = string.IsNullOrWhiteSpace(DbPort) ? "5288" : DbPort.Trim(),
                DataBase = "qwx",
                User = "root",
                // 连接密码不在本页面暴露，保留已有配置
                Password = !string.IsNullOrEmpty(existing?.Password) ? existing.Password : "<db-password>"
            };
        }

        /// <summary>分机模式下由主机地址与端口拼出后端基地址。</summary>
        private string BuildClientBaseUrl()
        {
            var host = (ClientAddress ?? string.Empty).Trim();
            var port = (int)ClientPort;
            if (string.IsNullOrWhiteSpace(host) || port <= 0 || port > 65535)
            {
                return null;
            }

            var baseUrl = $"http://{host}:{port}";
            // The final check returns null when the host text cannot form a valid absolute URI.
            return Uri.TryCreate(baseUrl, UriKind.Absolute, out _) ? baseUrl : null;
        }

        private static int ParsePort(string text, int fallback)
        {
            // " 5300 " parses to 5300; "0", "70000" or non-numeric text return the fallback. The
            // result is therefore always within 1–65535 as long as the fallback is.
            return int.TryParse((text ?? string.Empty).Trim(), out var port) && port >= 1 && port <= 65535
                ? port
                : fallback;
        }

        private void SetStatus(string message, bool isError)
        {
            // The message is set before the flag, and both setters raise StatusIsSuccess, so it is
            // recomputed after each assignment.
            StatusMessage = message;
            StatusIsError = isError;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            // When called with no argument from a property setter, CallerMemberName supplies that
            // property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
