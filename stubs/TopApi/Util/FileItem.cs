// Stand-in for the Taobao TOP SDK (not served): a file sent as a multipart part of a request.
namespace Top.Api.Util
{
    public class FileItem
    {
        private readonly string fileName;
        private readonly byte[] content;

        public FileItem(string fileName, byte[] content)
        {
            this.fileName = fileName;
            this.content = content;
        }

        public string GetFileName() => fileName;
        public byte[] GetContent() => content;
    }
}
