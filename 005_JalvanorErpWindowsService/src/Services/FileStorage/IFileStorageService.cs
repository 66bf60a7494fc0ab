using System.IO;

namespace Jalvanor.Erp.Windows.Service.Services.FileStorage;

/// <summary>
/// 附件文件存储（按存储键保存、读取、删除文件）
/// </summary>
public interface IFileStorageService
{
    string Save(string storageKey, string fileName, Stream content);
    Stream? Get(string storageKey);
    bool Delete(string storageKey);
    (long TotalCount, long TotalBytes) GetStatistics();
}
