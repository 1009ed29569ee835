/*
 * Declares system actions: quit, check for and open the settings app, and clear cookies.
 */
namespace Services
{
    public interface ISystemActionsService
    {
        void Quit();
        bool CanOpenSystemSettingsApp();
        void OpenSystemSettingsApp();

        void ClearCookies();
    }
}
