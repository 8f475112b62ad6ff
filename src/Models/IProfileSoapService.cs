/*
 * Declares async calls to create a credential from a profile ID and stamp ID, and to fetch a
 * profile by credential.
 */
using DorriRix.Services.Models;
using System.Threading.Tasks;

namespace DorriRix.Models
{
    public interface IProfileSoapService
    {
        Task<ICreateProfileCredentialResponse> CreateCredential(string profileID, string stampID);
        Task<IProfile> GetProfile(string credential);
    }
}
