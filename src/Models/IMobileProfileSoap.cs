/*
 * Declares async calls to create a profile credential from a profile ID and token, and to log out
 * a credential token.
 */
using DorriRix.Services.Models;
using System.Threading.Tasks;

namespace DorriRix.Models
{
    public interface IMobileProfileSoap
    {
        Task<ICreateProfileCredentialResponse> CreateCredential(string profileID, string token);
        Task<IMobileProfileLogoutResult> MobileProfileLogoutWS(string credentialToken);
    }
}
