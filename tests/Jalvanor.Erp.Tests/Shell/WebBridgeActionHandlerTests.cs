using Jalvanor.Erp.Windows.Busi.WebBridge;
using Newtonsoft.Json;
using Xunit;

namespace Jalvanor.Erp.Tests.Shell;

// The shell's bridge sources are compiled into this assembly (see the .csproj); IWin32Window comes from WinFormsShim.cs.
public class WebBridgeActionHandlerTests
{
    public class EchoInput { [JsonProperty("name")] public string Name { get; set; } }
    public class EchoResult { [JsonProperty("greeting")] public string Greeting { get; set; } }

    // Answers like a handler whose dialog the user closed (null) when the name is empty.
    private class EchoHandler : WebBridgeActionHandler<EchoInput, EchoResult>
    {
        public override string ActionName => "echo";
        protected override EchoResult Handle(EchoInput input, IShellHost owner) =>
            string.IsNullOrEmpty(input.Name) ? null : new EchoResult { Greeting = "你好 " + input.Name };
    }

    private static WebViewBridgeMessage RoundTrip(string payload)
    {
        // The page's message as MainWindow parses it, answered, then serialised back for __onShellMessage.
        var request = JsonConvert.DeserializeObject<WebViewBridgeMessage>(JsonConvert.SerializeObject(new { requestId = "r1", action = "echo", payload }));
        var answer = ((IWebBridgeActionHandler)new EchoHandler()).Handle(request, null);
        return JsonConvert.DeserializeObject<WebViewBridgeMessage>(JsonConvert.SerializeObject(answer));
    }

    [Fact]
    public void Good_payload_is_answered_with_the_result_under_the_same_request_id()
    {
        var answer = RoundTrip("{\"name\":\"张三\"}");

        Assert.True(answer.Success);
        Assert.Equal("r1", answer.RequestId);
        Assert.Equal("echo", answer.Action);
        Assert.Equal("你好 张三", JsonConvert.DeserializeObject<EchoResult>(answer.Payload).Greeting);
    }

    [Fact]
    public void Bad_payload_fails_with_the_parser_message()
    {
        var answer = RoundTrip("{name:");

        Assert.False(answer.Success);
        Assert.Equal("r1", answer.RequestId);
        Assert.False(string.IsNullOrEmpty(answer.Error));
        Assert.Equal("", answer.Payload);
    }

    [Fact]
    public void Cancelled_handler_fails_with_cancelled()
    {
        var answer = RoundTrip("{}");

        Assert.False(answer.Success);
        Assert.Equal("cancelled", answer.Error);
    }
}
