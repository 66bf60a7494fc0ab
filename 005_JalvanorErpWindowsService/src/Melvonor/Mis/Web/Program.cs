/*
 * Decides at startup how the process runs: as a one-shot database provisioning child that exits
 * with a code, as a minimal setup web service, or in normal mode. Main first sets up logging and
 * the global Mapster and QuestPDF settings. It then checks for provisioner arguments, and only
 * after that merges server settings: from the registry on Windows, or from environment variables
 * and the command line on Linux. Finally it branches on whether a local MySQL service, or an
 * environment database connection, can be found. On Linux the merged settings are cached in
 * LinuxServerSetting so GetServicePort can reuse them without re-parsing arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Mapster;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using System.Text.Json;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Http;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Jalvanor.Erp.Dals;
using QuestPDF;
 

namespace Melvonor.Mis.Web
{
    public partial class Program
    {
        /// <summary>
        /// Linux 下合并后的服务端设置（容器无注册表），供 <see cref="GetServicePort"/> 使用。
        /// </summary>
        private static ServerSettingDto? LinuxServerSetting;

        public static void Main(string[] args)
        {
            // Logging is configured before any other step so that every branch, including the
            // provisioner child, writes to the same console and file sinks.
            ConfigureSerilog();

            // 全局 Mapster 黑名单：以下同名成员在两方向都跳过默认映射。
            TypeAdapterConfig.GlobalSettings.Default.Settings.ShouldMapMember.Add((member, side) => member.Name switch
            {
                "BusiId" or "BusiOrderNo" or "GoodsBaseinfo" or "GoodsUnit" or "MonCodeList" => false,
                _ => true
            });

            // QuestPDF Community 授权声明。
            Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

            // ── 建库/授权子进程模式（Setup 模式的子进程入口）──────────────────
            // 直连 MySQL，不启动 HTTP 服务。
            if (AccountSetProvisioner.IsRequested(args))
            {
                // Any exception from changing the console encoding is swallowed, so provisioning
                // still runs when the encoding cannot be set.
                try { Console.OutputEncoding = System.Text.Encoding.UTF8; } catch { }
                // Setup 子进程：目标 DB 还没建好，不构建 DI/HTTP 上下文；
                // 建库/装表的目标连接参数由 ResolveDbConnectionSetting 解析。
                var provisionerExit = 4;
                // The child reports Run's return value, or 4 whenever Run or
                // ResolveDbConnectionSetting throws, since the catch resets the code.
                try
                {
                    provisionerExit = AccountSetProvisioner.Run(args, ResolveDbConnectionSetting());
                }
                catch (Exception ex)
                {
                    Serilog.Log.Fatal(ex, "[AccountSet] 建库子进程异常终止");
                    Console.Error.WriteLine($"[失败] 建库子进程异常终止：{ex.Message}");
                    provisionerExit = 4;
                }
                finally
                {
                    // Flushing in finally writes buffered log events out before Environment.Exit
                    // ends the process, because Exit skips the usual host disposal.
                    Serilog.Log.CloseAndFlush();
                }
                Environment.Exit(provisionerExit);
                return;
            }

            // ServerSetting 必须在 Setup/Normal Mode 分流之前加载并同步。
            var serverSetting = LoadAndMergeServerSetting(args);

            // Server settings are already merged at this point, so on Windows both branches see
            // registry values updated by --port and --mysql-port.
            if (IsMySqlServiceInstalled())
            {
                RunNormalMode(args);
                return;
            }

            Serilog.Log.Information("[Bootstrap] 未检测到本机 MySQL 服务，进入 Setup Mode");
            RunSetupMode(args, serverSetting);
        }

        /// <summary>
        /// 统一日志接线 — 必须先于一切输出调用（包括 Setup Mode 分支）！
        /// </summary>
        private static void ConfigureSerilog()
        {
            // Logs go under AppContext.BaseDirectory rather than the current directory, so their
            // location does not depend on how the process was started.
            string logDirectory = Path.Combine(AppContext.BaseDirectory, "Logs");
            Directory.CreateDirectory(logDirectory);

            // Microsoft namespaces are raised to Warning, but hosting lifetime events stay at
            // Information so start and stop messages still appear. The file sink rolls monthly
            // (log-yyyyMM.txt), caps each file at 1 GiB and keeps 24 files. Setting shared lets
            // more than one process append to the same file.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.Hosting.Lifetime", Serilog.Events.LogEventLevel.Information)
                .Enrich.FromLogContext()
                .WriteTo.Console(outputTemplate:
                    "{Timestamp:HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(
                    Path.Combine(logDirectory, "log-.txt"),
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1_073_741_824,
                    shared: true,
                    rollingInterval: RollingInterval.Month,
                    retainedFileCountLimit: 24)
                .CreateLogger();
        }

        /// <summary>
        /// 探测本机是否已注册 MySQL 服务 —— Setup 模式与 Normal 模式的唯一分流依据。
        ///
        /// • Windows：<see cref="ServiceController.GetServices()"/> 命名匹配 MELMEVEL-MYSQL；
        /// • Linux：环境变量中能解析出数据库连接即视为已就绪。
        /// 异常一律按"未安装"判定。
        /// </summary>
        private static bool IsMySqlServiceInstalled()
        {
            // Any exception while enumerating services yields false, which sends the process into
            // Setup Mode instead of failing startup.
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    return ServiceController.GetServices()
                        .Any(s => string.Equals(s.ServiceName, "MELMEVEL-MYSQL", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    return false;
                }
            }

            // On other systems readiness is judged only by whether a database host resolves from
            // the environment; no connection is attempted.
            return TryResolveDbConnectionFromEnvironment() != null;
        }

        /// <summary>
        /// 解析管控 DB 连接 —— Normal Mode 与 Setup Mode 子进程共用。
        ///
        /// • Windows：优先读 RegistryConfig&lt;DbConnectionSettingDto&gt;，
        ///   空时按本机 MySQL 服务约定（root/127.0.0.1 + ServerSetting 端口）生成并保存。
        /// • Linux：只读环境变量（QWX_DB_HOST/QWX_DB_PORT/QWX_DB_PASSWORD；兼容微信云托管 MySQL 注入的
        ///   MYSQL_ADDRESS/MYSQL_USERNAME/MYSQL_PASSWORD）。
        /// </summary>
        private static DbConnectionSettingDto ResolveDbConnectionSetting()
        {
            if (OperatingSystem.IsWindows())
            {
                var registry = new RegistryConfig<DbConnectionSettingDto>("DbConnectionSetting");
                var saved = registry.Value;
                // A saved setting is accepted only when Host, Port and DataBase are non-blank.
                // User and Password are not checked.
                if (saved != null
                    && !string.IsNullOrWhiteSpace(saved.Host)
                    && !string.IsNullOrWhiteSpace(saved.Port)
                    && !string.IsNullOrWhiteSpace(saved.DataBase))
                {
                    return saved;
                }

                // 注册表为空：按 root + 127.0.0.1 + ServerSetting.MySqlPort 的本机约定生成默认配置。
                var serverSetting = new RegistryConfig<ServerSettingDto>("ServerSetting").Value ?? new ServerSettingDto();
                // Example: a missing registry value or a MySqlPort of 0 gives port "5288"; a
                // MySqlPort of 3307 gives "3307".
                var mysqlPort = serverSetting.MySqlPort > 0 ? serverSetting.MySqlPort : 5288;
                Console.WriteLine($"[Normal Mode] DbConnectionSetting 缺失，按本机 MySQL 服务约定生成默认配置 (port={mysqlPort})");
                var synthesized = new DbConnectionSettingDto
                {
                    IsServerPC = true,
                    Host = "127.0.0.1",
                    Port = mysqlPort.ToString(),
                    DataBase = "qwx",
                    User = "root",
                    Password = OrmDb.Password,
                };
                // Saving means the next call returns this value from the registry check above
                // instead of building it again.
                new RegistryConfig<DbConnectionSettingDto>(synthesized, "DbConnectionSetting").Save();
                return synthesized;
            }

            // Unlike TryResolveDbConnectionFromEnvironment, a missing host is an error here. In
            // the provisioner child this exception is caught in Main and ends the process with
            // code 4.
            return TryResolveDbConnectionFromEnvironment()
                   ?? throw new InvalidOperationException(
                       "Linux 容器缺少数据库连接环境变量：请设置 QWX_DB_HOST + QWX_DB_PASSWORD"
                       + "（或使用微信云托管 MySQL 自动注入的 MYSQL_ADDRESS / MYSQL_USERNAME / MYSQL_PASSWORD）。");
        }

        /// <summary>
        /// Builds a connection from environment variables field by field, with each QWX_ variable
        /// taking precedence over its MYSQL_ counterpart. It returns null only when no host can be
        /// found.
        /// </summary>
        private static DbConnectionSettingDto? TryResolveDbConnectionFromEnvironment()
        {
            var host = EnvText("QWX_DB_HOST");
            var port = EnvText("QWX_DB_PORT");

            // 微信云托管内置 MySQL：平台自动注入 MYSQL_ADDRESS（host:port）/ MYSQL_USERNAME / MYSQL_PASSWORD。
            if (host == null)
            {
                var mysqlAddress = EnvText("MYSQL_ADDRESS");
                if (mysqlAddress != null)
                {
                    var sep = mysqlAddress.LastIndexOf(':');
                    if (sep > 0)
                    {
                        host = mysqlAddress[..sep];
                        // An explicit QWX_DB_PORT wins over the port embedded in MYSQL_ADDRESS.
                        if (port == null) port = mysqlAddress[(sep + 1)..];
                    }
                    else
                    {
                        // With no colon, or a colon at index 0, the whole value becomes the host
                        // and the port falls back to QWX_DB_PORT or 3306.
                        host = mysqlAddress;
                    }
                }
            }

            if (host == null) return null;

            // Defaults when nothing is set: port 3306, database qwx, user root, an empty password
            // and SslMode Disabled.
            return new DbConnectionSettingDto
            {
                IsServerPC = true,
                Host = host,
                Port = port ?? "3306",
                DataBase = EnvText("QWX_DB_NAME") ?? EnvText("MYSQL_DATABASE") ?? "qwx",
                User = EnvText("QWX_DB_USER") ?? EnvText("MYSQL_USERNAME") ?? "root",
                Password = EnvText("QWX_DB_PASSWORD") ?? EnvText("MYSQL_PASSWORD") ?? string.Empty,
                SslMode = EnvText("QWX_DB_SSLMODE") ?? "Disabled",
            };
        }

        /// <summary>读取并规范化环境变量 — 去首尾空白，空白值视为未设置。</summary>
        internal static string? EnvText(string name)
        {
            // Example: "  db  " returns "db", while "" or "   " returns null, so callers can chain
            // with ??.
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// 加载 ServerSettingDto（服务端口 + MySQL 端口）并同步到注册表 —— Setup 模式与 Normal 模式唯一接入点。
        ///
        /// • 加载顺序：注册表 ServerSetting → 命令行 --port / --mysql-port 覆盖 → 缺失时使用 ServerSettingDto 默认值；
        /// • Windows：有变化或注册表为空时把合并后的设置回写到注册表；
        /// • Linux：容器无 Registry，只做环境变量/命令行合并；
        /// • 返回值：最终生效的服务端设置，供 RunSetupMode 直接使用。
        /// </summary>
        private static ServerSettingDto LoadAndMergeServerSetting(string[] args)
        {
#pragma warning disable CA1416
            if (OperatingSystem.IsWindows())
            {
                var srvReg = new RegistryConfig<ServerSettingDto>("ServerSetting");
                var s = srvReg.Value ?? new ServerSettingDto();
                var dirty = false;

                // A null args array is treated as empty. Later arguments override earlier ones, so
                // "--port=80 --port=90" ends at 90. Values that are non-numeric or not positive
                // are ignored.
                foreach (var arg in args ?? Array.Empty<string>())
                {
                    if (arg.StartsWith("--port=", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(arg["--port=".Length..], out var cliPort) && cliPort > 0)
                    {
                        // Only real changes set dirty, so restarting with the same arguments does
                        // not rewrite the registry.
                        if (s.ServicePort != cliPort) { s.ServicePort = cliPort; dirty = true; }
                        continue;
                    }
                    if (arg.StartsWith("--mysql-port=", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(arg["--mysql-port=".Length..], out var cliMysql) && cliMysql > 0)
                    {
                        if (s.MySqlPort != cliMysql) { s.MySqlPort = cliMysql; dirty = true; }
                    }
                }

                // An empty registry is also written, so the first run saves the defaults along
                // with any overrides.
                if (dirty || srvReg.Value == null)
                {
                    new RegistryConfig<ServerSettingDto>(s, "ServerSetting").Save();
                    Console.WriteLine($"[Bootstrap] ServerSetting 已更新: ServicePort={s.ServicePort}, MySqlPort={s.MySqlPort}");
                }
                else
                {
                    Console.WriteLine($"[Bootstrap] ServerSetting: ServicePort={s.ServicePort}, MySqlPort={s.MySqlPort}");
                }

                return s;
            }
#pragma warning restore CA1416
            // Linux：容器内无 Registry（Normal/Setup 共用）；只做命令行 + 默认值合并并缓存供 GetServicePort 用
            {
                // On Linux the port comes from the environment and a positive --port overrides it.
                // --mysql-port is not read, and MySqlAutoInstall is forced to false.
                var linuxSrv = new ServerSettingDto { ServicePort = ResolveLinuxServicePort(), MySqlAutoInstall = false };
                foreach (var arg in args ?? Array.Empty<string>())
                    if (arg.StartsWith("--port=", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(arg["--port=".Length..], out var p) && p > 0)
                        linuxSrv.ServicePort = p;
                // The static cache is what GetServicePort later reads on non-Windows systems.
                LinuxServerSetting = linuxSrv;
                Console.WriteLine($"[Bootstrap] (Linux) ServerSetting: ServicePort={linuxSrv.ServicePort}");
                return linuxSrv;
            }
        }

        /// <summary>
        /// Linux 容器监听端口解析：
        /// 容器平台通过环境变量注入监听端口（QWX_SERVICE_PORT，其次 PORT），
        /// 均未设置或无效时使用 80 端口。
        /// </summary>
        private static int ResolveLinuxServicePort()
        {
            var raw = Environment.GetEnvironmentVariable("QWX_SERVICE_PORT");
            if (string.IsNullOrWhiteSpace(raw))
                raw = Environment.GetEnvironmentVariable("PORT");
            // Example: PORT="8080" gives 8080, while "abc" or "0" gives 80. If QWX_SERVICE_PORT is
            // set but invalid, PORT is not consulted and 80 is returned.
            return int.TryParse(raw, out var port) && port > 0 ? port : 80;
        }

        /// <summary>
        /// Hosts only the controllers, listening on every interface at ServicePort. Every non-API
        /// path answers 503.
        /// </summary>
        private static void RunSetupMode(string[] args, ServerSettingDto serverSetting)
        {
            Console.WriteLine($"[Setup Mode] 未检测到本机 MySQL 服务，启动极简服务 (port={serverSetting.ServicePort})...");

            var setupBuilder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });

            // UseWindowsService only takes effect when the process is started by the service
            // control manager. UseSerilog sends framework logs through the static logger
            // configured in ConfigureSerilog.
            setupBuilder.Host.UseWindowsService()
                            .UseSerilog();

            setupBuilder.Services.AddControllers()
                .AddJsonOptions(options =>
                {
                    // Incoming JSON matches property names case-insensitively, and output uses
                    // camelCase.
                    options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                    options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                });

            setupBuilder.WebHost.ConfigureKestrel(options =>
            {
                options.ListenAnyIP(serverSetting.ServicePort);
            });

            var app = setupBuilder.Build();
            // The exception detail page is enabled in Setup Mode only in the Development environment.
            if (app.Environment.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // 全局异常日志：Setup Mode 下的未处理异常可追溯
            app.Use(async (ctx, next) =>
            {
                // The exception is rethrown after logging so outer handlers, such as the developer
                // page, still see it.
                try { await next(); }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "[Setup Mode] Unhandled exception on {Method} {Path}", ctx.Request.Method, ctx.Request.Path);
                    throw;
                }
            });

            app.UseRouting();
            app.MapControllers();

            // This middleware runs after routing has matched. Requests under /api/ continue to the
            // controller endpoints; every other path receives a plain-text 503.
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value ?? string.Empty;
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                {
                    await next();
                    return;
                }

                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync("Setup Mode：MySQL 尚未安装。请通过企旺星壳完成初始化。");
            });

            Console.WriteLine($"[Setup Mode] 极简服务已启动: http://localhost:{serverSetting.ServicePort}/api/setup/status");
            app.Run();
        }

        /// <summary>
        /// 获取服务端口（Windows 读注册表；Linux 读合并后的环境变量/命令行设置）
        /// </summary>
        private static int GetServicePort()
        {
#pragma warning disable CA1416
            // On Windows the registry is read afresh on each call, and 5289 is returned when
            // ServerSetting is missing or its port is not positive.
            if (OperatingSystem.IsWindows())
            {
                var srvReg = new RegistryConfig<ServerSettingDto>("ServerSetting");
                if (srvReg.Value is not null && srvReg.Value.ServicePort > 0)
                    return srvReg.Value.ServicePort;
                // 注册表未配置时的默认服务端口
                return 5289;
            }
#pragma warning restore CA1416

            // The cached Linux setting includes any --port override. If LoadAndMergeServerSetting
            // has not run, only the environment port is used.
            return LinuxServerSetting?.ServicePort ?? ResolveLinuxServicePort();
        }
    }
}
