// Stand-in for the Tencent COS SDK (not served): the COS client, handing each call to the AWS S3 client (COS speaks
// the S3 protocol). Endpoint: env QWX_COS_ENDPOINT (e.g. a local S3-compatible stand-in, path-style addressing);
// unset, the COS region endpoint https://cos.{region}.myqcloud.com. As the SDK does with SetAppid, a bucket name
// without its "-{appid}" suffix gets it appended.
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using COSXML.Auth;
using COSXML.CosException;
using Cos = COSXML.Model;

namespace COSXML;

public class CosXmlServer
{
    private readonly CosXmlConfig config;
    private readonly AmazonS3Client client;

    public CosXmlServer(CosXmlConfig config, DefaultQCloudCredentialProvider credentials)
    {
        this.config = config;
        var endpoint = Environment.GetEnvironmentVariable("QWX_COS_ENDPOINT");
        // The SDK's separate connection and read-write timeouts become one S3 timeout, the larger
        // of the two: 5000 ms and 30000 ms give a 30 s timeout.
        var s3 = new AmazonS3Config
        {
            ServiceURL = string.IsNullOrWhiteSpace(endpoint)
                ? $"{(config.IsHttps ? "https" : "http")}://cos.{config.Region}.myqcloud.com"
                : endpoint,
            AuthenticationRegion = config.Region,
            ForcePathStyle = !string.IsNullOrWhiteSpace(endpoint),
            Timeout = TimeSpan.FromMilliseconds(Math.Max(config.ConnectionTimeoutMs, config.ReadWriteTimeoutMs)),
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED,
        };
        client = new AmazonS3Client(new BasicAWSCredentials(credentials.SecretId, credentials.SecretKey), s3);
    }

    /// <summary>
    /// These methods return nothing, unlike the SDK's, which return a result object
    /// (HeadBucketResult, PutObjectResult and so on) for each request.
    /// </summary>
    public void HeadBucket(Cos.Bucket.HeadBucketRequest request) =>
        Call(() => client.HeadBucketAsync(new HeadBucketRequest { BucketName = Bucket(request.Bucket) }));

    public void PutObject(Cos.Object.PutObjectRequest request) =>
        Call(() => client.PutObjectAsync(new PutObjectRequest
        {
            BucketName = Bucket(request.Bucket), Key = request.Key, FilePath = request.SrcPath, UseChunkEncoding = false
        }));

    public void GetObject(Cos.Object.GetObjectRequest request) => Call(async () =>
    {
        using var response = await client.GetObjectAsync(Bucket(request.Bucket), request.Key);
        await using var file = File.Create(Path.Combine(request.LocalDir, request.LocalFileName));
        await response.ResponseStream.CopyToAsync(file);
    });

    public void HeadObject(Cos.Object.HeadObjectRequest request) =>
        Call(() => client.GetObjectMetadataAsync(Bucket(request.Bucket), request.Key));

    private string Bucket(string bucket) =>
        string.IsNullOrEmpty(config.Appid) || bucket.EndsWith("-" + config.Appid) ? bucket : bucket + "-" + config.Appid;

    private static void Call(Func<Task> call)
    {
        try
        {
            call().GetAwaiter().GetResult();
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode != 0)
        {
            throw new CosServerException((int)ex.StatusCode, ex.ErrorCode, ex.Message, ex);
        }
        catch (AmazonClientException ex)
        {
            throw new CosClientException(ex.Message, ex);
        }
        catch (HttpRequestException ex)
        {
            throw new CosClientException(ex.Message, ex);
        }
    }
}
