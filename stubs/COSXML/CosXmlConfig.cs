// Stand-in for the Tencent COS SDK (not served): the client settings the cloud backup builds.
namespace COSXML;

public sealed class CosXmlConfig
{
    public bool IsHttps { get; private set; }
    public string Region { get; private set; } = string.Empty;
    public string Appid { get; private set; } = string.Empty;
    public int ConnectionTimeoutMs { get; private set; }
    public int ReadWriteTimeoutMs { get; private set; }

    public sealed class Builder
    {
        private readonly CosXmlConfig config = new();
        public Builder IsHttps(bool isHttps) { config.IsHttps = isHttps; return this; }
        public Builder SetRegion(string region) { config.Region = region; return this; }
        public Builder SetAppid(string appid) { config.Appid = appid; return this; }
        public Builder SetConnectionTimeoutMs(int ms) { config.ConnectionTimeoutMs = ms; return this; }
        public Builder SetReadWriteTimeoutMs(int ms) { config.ReadWriteTimeoutMs = ms; return this; }
        /// <summary>
        /// SetDebugLog is ignored here, while the SDK's builder uses it to turn its debug logging
        /// on or off.
        /// </summary>
        public Builder SetDebugLog(bool debug) => this;
        public CosXmlConfig Build() => config;
    }
}
