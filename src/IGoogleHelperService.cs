/*
 * Declares async retrieval of a profile whose class declares no members.
 */
using System.Threading.Tasks;

namespace Services
{
    public interface IGoogleHelperService
    {
        Task<GoogleHelperUserProfile> GetProfile();
    }

    public class GoogleHelperUserProfile
    {
    }
}
