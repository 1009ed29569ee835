/*
 * Declares opening a browser by URI, a market page by iOS app id, or an app by platform id.
 */
namespace Services
{
    public interface IExternalAppService
    {
        void OpenBrowser(string uri);
        void OpenMarket(string iosAppId);
        void OpenAppById(string platformSpecificAppId);
    }
}
