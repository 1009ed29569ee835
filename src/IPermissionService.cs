/*
 * Declares permission checks and requests for accounts, location, camera and SMS reading. Only the
 * camera checks are asynchronous, and only the camera adds a can-request query.
 */
using System.Threading.Tasks;

namespace Services
{
    public interface IPermissionService
    {
        bool HasGetAccountsPermission();
        Task RequestGetAccountsPermission();
        bool HasLocationPermission();
        Task RequestLocationPermission();
        Task<bool> HasCameraPermissionAsync();
        Task<bool> CanRequestCameraPermissionAsync();
        Task RequestCameraPermissionAsync();
        bool HasReadSmsPermission();
        Task RequestReadSmsPermission();
    }
}
