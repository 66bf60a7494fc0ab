using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Jalvanor.Erp.Tests.Web;

/// <summary>
/// A program of this solution, as the solution build left it in its project's bin/&lt;Configuration&gt;/net10.0,
/// run as a child process (`dotnet &lt;dll&gt; args`) with the given environment; QWX_* and MYSQL_* variables of the
/// test run are not passed on. Its last output lines are kept for failure messages; Dispose kills it.
/// </summary>
public sealed class ChildProgram : IDisposable
{
    private readonly Process process;
    private readonly ConcurrentQueue<string> tail = new();

    public ChildProgram(string projectFolder, string assemblyName, IDictionary<string, string> environment, params string[] args)
    {
        // The test assembly sits in tests/Jalvanor.Erp.Tests/bin/<Configuration>/<tfm>/.
        var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = testOutput.Parent!.Name;
        var root = testOutput.Parent.Parent!.Parent!.Parent!.Parent!.FullName;
        var dll = Path.Combine(root, projectFolder, "bin", configuration, testOutput.Name, assemblyName + ".dll");
        Assert.True(File.Exists(dll), $"{dll} is not built (the solution build makes it)");

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(dll)!,
        };
        start.ArgumentList.Add(dll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        foreach (var key in start.Environment.Keys.Where(k => k.StartsWith("QWX_") || k.StartsWith("MYSQL_")).ToList())
            start.Environment.Remove(key);
        foreach (var (key, value) in environment) start.Environment[key] = value;

        process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) => Keep(e.Data);
        process.ErrorDataReceived += (_, e) => Keep(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output => string.Join('\n', tail);

    public int WaitForExit(TimeSpan timeout)
    {
        Assert.True(process.WaitForExit(timeout), "still running after " + timeout + "\n" + Output);
        process.WaitForExit();
        return process.ExitCode;
    }

    /// <summary>Waits until GET url answers 200 (the program is listening), failing if the program ends first.</summary>
    public async Task WaitForHttpAsync(string url, TimeSpan timeout)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            Assert.False(process.HasExited, $"exited before answering {url}\n{Output}");
            try
            {
                if ((await http.GetAsync(url)).IsSuccessStatusCode) return;
            }
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
            await Task.Delay(250);
        }
        Assert.Fail($"no answer from {url} within {timeout}\n{Output}");
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        try
        {
            if (!process.HasExited) process.Kill(entireProcessTree: true);
            process.WaitForExit(10_000);
        }
        catch (InvalidOperationException) { }
        process.Dispose();
    }

    private void Keep(string? line)
    {
        if (line == null) return;
        tail.Enqueue(line);
        while (tail.Count > 200) tail.TryDequeue(out _);
    }
}
