/*
 * Declares a try-pattern conversion of any object into a requested result type.
 */
namespace Services
{
    public interface IDataMapper
    {
        bool TryMap<TResult>(object source, out TResult result);
    }
}
