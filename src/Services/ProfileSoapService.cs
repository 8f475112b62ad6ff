/*
 * Makes two calls to the profile SOAP service at the shared endpoint. CreateCredential sends a
 * profile ID and a stamp ID and wraps the string reply. GetProfile sends a credential and returns
 * the ProfileResult that the XmlSerializer builds, as an IProfile.
 */
using DorriRix.Models;
using DorriRix.Services.Models;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DorriRix.Services
{
    [ServiceContract(Namespace = "http://tempuri.org/"), XmlSerializerFormat]
    public interface IProfileSoapContract
    {
        [OperationContract(Action = "http://tempuri.org/CreateProfileCredential")]
        Task<string> CreateProfileCredentialAsync(string profileId, string stampId);

        /// <summary>
        /// The reply is deserialized directly into ProfileResult, so the reply's element names must
        /// match its property names.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/GetProfile")]
        Task<ProfileResult> GetProfileAsync(string credential);
    }

    /// <summary>The profile service, at ServiceHelper.endpointAddress.</summary>
    public class ProfileSoapService : IProfileSoapService
    {
        public async Task<ICreateProfileCredentialResponse> CreateCredential(string profileID, string stampID)
        {
            string result = await SoapChannel.Call<IProfileSoapContract, string>(ServiceHelper.endpointAddress, c => c.CreateProfileCredentialAsync(profileID, stampID));
            return new CreateProfileCredentialResponse { CreateProfileCredentialResult = result };
        }

        public async Task<IProfile> GetProfile(string credential)
        {
            // Awaiting here turns the ProfileResult task into the IProfile that the interface
            // promises, since a Task of the class cannot be returned as a Task of the interface.
            return await SoapChannel.Call<IProfileSoapContract, ProfileResult>(ServiceHelper.endpointAddress, c => c.GetProfileAsync(credential));
        }
    }
}
