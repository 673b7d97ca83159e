/*
 * Typed keyed store: Save<T> writes a value under a KeysDict member and Get<T> reads it.
 */
namespace Portable
{
    public interface IDataAccess
    {
        void Save<T>(KeysDict key, T value);
        T Get<T>(KeysDict key);
    }

    public enum KeysDict
    {
        User,
        Settings,
        OrdersDateRange,
        OrdersFavoriteList,
        FirebaseToken,
    }
}
