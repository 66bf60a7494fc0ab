/*
 * Starts the service as a child process on a free port, passing only a port variable, and waits
 * for the setup status endpoint to answer. It then checks that the service reports itself not
 * installed and that the login page answers 503 Service Unavailable.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Jalvanor.Erp.Tests.Web;

public class SetupModeTests
{
    [Fact]
    public async Task Without_a_database_host_the_service_runs_setup_mode_serving_only_the_api()
    {
        var port = ChildProgram.FreePort();
        using var service = new ChildProgram(RunningService.Project, RunningService.Assembly,
            new Dictionary<string, string> { ["QWX_SERVICE_PORT"] = port.ToString() });
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        // Polls for up to one minute, using the status route as the readiness signal.
        await service.WaitForHttpAsync($"http://127.0.0.1:{port}/api/setup/status", TimeSpan.FromMinutes(1));

        var status = await http.GetFromJsonAsync<JsonObject>("/api/setup/status");
        Assert.False((bool)status["isInstalled"]);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await http.GetAsync("/login")).StatusCode);
    }
}
