/*
 * Declares showing a short text message through a single Show method.
 */
namespace Services
{
    public interface IToastService
    {
        void Show(string message);
    }
}
