/*
 * Declares fluent registration options: expose as an interface, or skip disposal.
 */
namespace Services
{
    public interface IRegistrationBuilder
    {
        IRegistrationBuilder AsInterface<TInterface>();
        IRegistrationBuilder DoNotDispose();
    }
}
