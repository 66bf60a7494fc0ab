namespace Jalvanor.Erp.Models.VOs
{
    /// <summary>
    /// Marks an API response that carries data of type <typeparamref name="T"/>.
    /// </summary>
    public interface IStandardApiResponse<T>
    {
    }
}
