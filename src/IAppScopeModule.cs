/*
 * Declares a unit that adds its registrations to a given IAppScope.
 */
namespace Services
{
    public interface IAppScopeModule
    {
        void Register(IAppScope scope);
    }
}
