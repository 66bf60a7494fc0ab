// Stand-in for the Tencent COS SDK (not served): the bucket/object requests the cloud backup makes.
namespace COSXML.Model.Bucket
{
    public class HeadBucketRequest
    {
        public string Bucket { get; }
        public HeadBucketRequest(string bucket) => Bucket = bucket;
    }
}

namespace COSXML.Model.Object
{
    /// <summary>
    /// Only the file-path form is kept; the SDK's PutObjectRequest can also take a byte array in
    /// place of a path.
    /// </summary>
    public class PutObjectRequest
    {
        public string Bucket { get; }
        public string Key { get; }
        public string SrcPath { get; }
        public PutObjectRequest(string bucket, string key, string srcPath) { Bucket = bucket; Key = key; SrcPath = srcPath; }
    }

    public class GetObjectRequest
    {
        public string Bucket { get; }
        public string Key { get; }
        public string LocalDir { get; }
        public string LocalFileName { get; }
        public GetObjectRequest(string bucket, string key, string localDir, string localFileName)
        {
            Bucket = bucket; Key = key; LocalDir = localDir; LocalFileName = localFileName;
        }
    }

    public class HeadObjectRequest
    {
        public string Bucket { get; }
        public string Key { get; }
        public HeadObjectRequest(string bucket, string key) { Bucket = bucket; Key = key; }
    }
}
