/*
 * Enumerates four credential states that an Apple sign-in check can report.
 */
namespace Services
{
    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown
    }
}
