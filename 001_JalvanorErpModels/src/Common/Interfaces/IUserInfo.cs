namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Marks a user record keyed by <typeparamref name="TKey"/>.
    /// </summary>
    public interface IUserInfo<TKey>
    {
    }
}
