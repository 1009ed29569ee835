/*
 * Declares Apple sign-in: an availability flag, a credential-state lookup by user id, and an async
 * sign-in.
 */
using System.Threading.Tasks;

namespace Services
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);
        Task<AppleAccount> SignInAsync();
    }
}
