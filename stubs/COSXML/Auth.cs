// Stand-in for the Tencent COS SDK (not served): the key pair the requests are signed with.
namespace COSXML.Auth;

public class DefaultQCloudCredentialProvider
{
    public string SecretId { get; }
    public string SecretKey { get; }

    public DefaultQCloudCredentialProvider(string secretId, string secretKey, long keyDurationSecond)
    {
        SecretId = secretId;
        SecretKey = secretKey;
    }
}
