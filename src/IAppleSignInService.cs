/*
 * Stands in for Apple sign-in where none is available: IsAvailable has no setter and stays false,
 * and both calls complete at once with the default credential state or a null account.
 * AppleAccount holds the six fields of a signed-in account, fixed at construction.
 */
namespace Services;

public class EmptyAppleSignInService : IAppleSignInService {
    public bool IsAvailable { get; }
    public Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId) {
        return Task.FromResult(default(AppleSignInCredentialState));
    }

    public Task<AppleAccount> SignInAsync() {
        return Task.FromResult<AppleAccount>(null);
    }
}

public class AppleAccount
{
    public string UserId { get; }
    public string Token { get; }
    public string Email { get; }
    public string FamilyName { get; }
    public string GivenName { get; }
    public string RealUserStatus { get; }
    public AppleAccount(string userId, string token, string email, string familyName, string givenName, string realUserStatus) {
        UserId = userId;
        Token = token;
        Email = email;
        FamilyName = familyName;
        GivenName = givenName;
        RealUserStatus = realUserStatus;
    }

    public override string ToString() =>
        $"AppleAccount({UserId}, {Token}, {Email}, {FamilyName}, {GivenName}, {RealUserStatus})";
}
