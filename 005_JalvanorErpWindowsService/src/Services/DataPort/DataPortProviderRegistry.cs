/*
 * Indexes every injected import provider by its TargetType, ignoring case, and answers lookups by
 * that key. The dictionary is built once in the constructor, which throws if two providers share a
 * TargetType.
 */
using Jalvanor.Erp.Dals.DataPort;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort;

public class DataPortProviderRegistry
{
    private readonly Dictionary<string, IDataImportProvider> ImportProviders;

    public DataPortProviderRegistry(IEnumerable<IDataImportProvider> importProviders)
    {
        ImportProviders = importProviders.ToDictionary(
            p => p.TargetType,
            StringComparer.OrdinalIgnoreCase);
    }

    public IDataImportProvider GetImportProvider(string targetType)
    {
        if (string.IsNullOrWhiteSpace(targetType))
            throw new ArgumentException("targetType 不能为空", nameof(targetType));
        // An unknown type throws rather than returning null; HasImportProvider lets callers check
        // first without an exception.
        if (!ImportProviders.TryGetValue(targetType, out var p))
            throw new InvalidOperationException($"未找到 TargetType={targetType} 的导入 Provider");
        return p;
    }

    /// <summary>
    /// Builds a new list copy on every access.
    /// </summary>
    public IReadOnlyList<IDataImportProvider> AllImportProviders => ImportProviders.Values.ToList();

    public bool HasImportProvider(string targetType) =>
        !string.IsNullOrWhiteSpace(targetType) && ImportProviders.ContainsKey(targetType);
}
